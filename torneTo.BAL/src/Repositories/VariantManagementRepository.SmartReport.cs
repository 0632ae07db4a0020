/*
 * Builds a variant-management smart report and reads smart docs reports from stored JSON files.
 * For the report, it turns the stored version package into one parameter tree, flattens it and
 * groups it by revision. It fetches the server elements for each group, either by revision in one
 * batch or by id in parallel batches. SmartReportUtility then turns them into a data source and
 * HTML, which is returned as HTML or as generated document bytes. For the smart docs report, it
 * loads the file through mResourceRepository or mSecondaryResourceRepository and serializes either
 * the current meta info tree, pruned of nodes whose type is not in the template, or a stored
 * version's section tree. The tree helpers locate items and parents by comparing parent paths that
 * GetCompatibleParentPath rewrites to start with the root item id.
 */
using HtmlAgilityPack;
using torneTo.BAL.Models.VariantManagement;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Web;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
namespace torneTo.BAL.Repositories
{
    public partial class VariantManagementRepository : IContentModel, ISaveAsTemplateComponent, IVersionManagement, IRollback, IIndexableMongoMeta, ISyncToSourceControl
    {
        /// <summary>
        /// Generate smart report Data source
        /// </summary>
        /// <param name="persistenceServer">persistenceServer</param>
        /// <param name="workItemInfos">workItemInfos</param>
        /// <param name="tzoffset">tzoffset</param>
        /// <returns>workItemInfos</returns>
        public ExportFileResult GenerateHMSmartReportDatasource(IPersistenceServer persistenceServer, SmartReportParamCollection workItemInfos, float tzoffset = 0)
        {
            DebugLogger.LogStart("VariantManagementRepository", "GenerateHMSmartReportDatasource");
            List<int> wiIDs = new List<int>();
            ExportFilePathResult exportFilePathResult = new ExportFilePathResult();
            IServerElementBase[] serverElements = null;
            var fileType = FileType.VaraintsSmartReport;
            List<IServerElementBase> listServerElements = new List<IServerElementBase>();
            ExportFileResult exportFileResultModel = new ExportFileResult();
            List<IServerElement> lstWIModelAsFullServerElement = new List<IServerElement>();
            List<IServerElement> serverElement = null;
            Dictionary<int, Dictionary<string, string>> dictGlobalVariables = null;
            SmartReportUtility smartReport = new SmartReportUtility(persistenceServer);
            // HttpContext.Current must be set, so this method has to run on a request thread; the
            // tokenkey header is read here and again before the data source is built.
            string tokenKey = HttpContext.Current.Request.Headers["tokenkey"];
            ReviewRepository reviewRepository = new ReviewRepository(persistenceServer, tokenKey);
            ReviewReportApprovalSignature reviewReportApprovalSignature = null;
            Task<ReviewReportApprovalSignature> waitFetchServerElement = null;
            List<SmartReportParam> workItemList = new List<SmartReportParam>();

            // When Variant selection happens during smart report generation from UI, then add selection version graph(package) to workitemlist here for processing.
            var selectionVersion = VariantManagementUtility.ConvertVersionPackageToSmartReport(GetVersionPackageContentFromRepository(workItemInfos.FilePath, mResourceRepository));
            // The version package stored at workItemInfos.FilePath, read through
            // mResourceRepository, is converted into one SmartReportParam tree; it is the only
            // entry in workItemList, and only that root is flattened below.
            workItemList.Add(selectionVersion);

            // flatlstParams is filled by reference with every node of the hierarchy;
            // AllWorkItemRevisions is reassigned on each pass of the loop.
            List<SmartReportParam> flatlstParams = new List<SmartReportParam>();
            List<int> AllWorkItemRevisions = new List<int>();

            //Flatten the entire params list.            
            GetSmartReportParamFlatListFromHirarchy(workItemList[0], ref flatlstParams);

            //Determine the distinct combinations.
            var selectionsParams = GetDistinctList(flatlstParams);

            // Each group shares one WorkItemRevisionId, so all its params take the same fetch
            // path. For example, params (id 5, rev 2), (id 7, rev 2), (id 5, rev 0) give a group
            // [5, 7] fetched by revision and a group [5] fetched by id.
            foreach (var lstSelectionParams in selectionsParams)
            {
                //Get distinct combination from lstSelectionParams
                List<SmartReportParam> lstSmartReportParams = new List<SmartReportParam>();

                //Group the params by workItemId and take the first value             
                var selectedParams = lstSelectionParams.GroupBy(param => param.WorkItemId).Select(group => group.First()).ToList();

                // GroupBy keeps groups in first-seen order, so when a work item id repeats within
                // a revision group its first occurrence in flattened order is kept.
                lstSmartReportParams = selectedParams;

                //Determine all the work items to be considered for html generation.
                wiIDs = lstSmartReportParams.Select(item => item.WorkItemId).ToList();

                // Ids and revisions are projected from the same list, so index i of both arrays
                // refers to the same param when they are sent to the batch fetch.
                AllWorkItemRevisions = lstSmartReportParams.Select(item => item.WorkItemRevisionId).ToList();

                // A group with no revision above zero, such as the rev 0 group in the example,
                // sets revisions to null and goes to the id-only batched fetch.
                if (!AllWorkItemRevisions.Any(value => value > 0))
                {
                    AllWorkItemRevisions = null;
                }

                // workItemInfos is overwritten on every pass, so after the loop its id and
                // revision lists describe the last group only; WorkItemList stays the single root
                // list used by the data source step.
                workItemInfos.WorkItemList = workItemList;
                workItemInfos.AllWorkItemIDs = wiIDs;
                workItemInfos.AllWorkItemRevisions = AllWorkItemRevisions;
                var serverElementIds = workItemInfos.AllWorkItemIDs;
                var serverElementRevisionIds = workItemInfos.AllWorkItemRevisions;

                if (serverElementRevisionIds != null && serverElementRevisionIds.Count > 0)
                {
                    // .Result blocks until the async batch completes; a failure surfaces as an
                    // AggregateException and ends the method.
                    serverElement = persistenceServer.ServerElements.GetItemsInBatchAsync(serverElementIds.ToArray(), serverElementRevisionIds.ToArray(), true, true, true).Result;
                }
                else
                {
                    // Integer division aims at about twenty batches. With 45 ids the size is 2,
                    // giving 23 groups with one id in the last; with fewer than 20 ids the size
                    // would be 0 and is replaced by the count, so one batch holds them all. With
                    // no ids it stays 0, but the loop below does not run.
                    var batchSize = serverElementIds.Count / 20;

                    if (batchSize == 0)
                    {
                        batchSize = serverElementIds.Count;
                    }

                    var totalSize = serverElementIds.Count;
                    var serverElementsGroups = new List<int[]>();

                    for (var i = 0; i < totalSize; i = i + batchSize)
                    {
                        // Math.Min trims the final range so GetRange never reads past the end of
                        // the list.
                        var serverElementsGroup = serverElementIds.GetRange(i, Math.Min(batchSize, serverElementIds.Count - i));
                        serverElementsGroups.Add(serverElementsGroup.ToArray());
                    }

                    var tasks = new List<Task>();

                    for (int j = 0; j < serverElementsGroups.Count; j++)
                    {
                        // Copying the group into a variable declared inside the loop gives each
                        // lambda its own array; capturing j directly would let the tasks read its
                        // later value.
                        var serverElementsToGet = serverElementsGroups[j];

                        // new Task does not start the work; the tasks are handed unstarted to
                        // CommonUtility.RunTaskPool, and the Wait below blocks this thread until
                        // that returns.
                        var task = new Task(() =>
                        {
                            var fetchedServerElements = persistenceServer.ServerElements.Get(serverElementsToGet, true, true, true, null, true, true);
                            // Several tasks add to the same List at once and List is not
                            // thread-safe, so the lock serialises the AddRange calls; element
                            // order follows task completion, not id order.
                            lock (listServerElements)
                            {
                                listServerElements.AddRange(fetchedServerElements);
                            }
                        });

                        tasks.Add(task);
                    }

                    CommonUtility.RunTaskPool(tasks, 20).Wait();
                    serverElements = listServerElements.ToArray();

                    if (serverElements != null && serverElements.Length > 0)
                    {
                        // Cast throws InvalidCastException if any fetched element does not
                        // implement IServerElement.
                        serverElement = serverElements.Cast<IServerElement>().ToList();
                    }
                }

                // serverElement keeps its value from the previous iteration if nothing is fetched
                // here. On the first iteration an empty result leaves it null, and nothing is added.
                if (serverElement != null)
                {
                    lstWIModelAsFullServerElement.AddRange(serverElement);
                }
            }

            SmartReportDataSource smartReportDataSource = null;
            // Without any fetched elements no data source is built, and null is passed on to the
            // HTML step.
            if (lstWIModelAsFullServerElement != null && lstWIModelAsFullServerElement.Count > 0)
            {
                var token = HttpContext.Current.Request.Headers["tokenkey"];
                var projectId = persistenceServer.ConnectedProjectId(token);
                var collectionId = persistenceServer.ServerSettings.Settings["collectionId"].ToString();
                var collectionName = persistenceServer.ServerSettings.Settings["collectionName"].ToString();
                // The project id for the request token and the collection id and name from server
                // settings select the configured parameter field handed to the data source
                // builder.
                var configureParamField = BalCommonUtility.GetConfigureParamProjectField(projectId, collectionId, collectionName);
                smartReportDataSource = smartReport.GenerateSmartReportDatasource(lstWIModelAsFullServerElement, workItemInfos.WorkItemList, workItemInfos.DefaultWorkItemURL, workItemInfos.ReportFilePath, false, configureParamField, tzoffset, dictGlobalVariables, fileType, false, true);
            }

            // The approval signature given to the HTML step is the task's result when a signature
            // task is set and null otherwise.
            if (waitFetchServerElement != null)
            {
                //Wait for server element fetching complete
                waitFetchServerElement.Wait();
                reviewReportApprovalSignature = waitFetchServerElement.Result;
            }

            // The HTML step receives FileType.VariantManagement, while the data source was built
            // with fileType; AddSignature is converted with Convert.ToBoolean before being passed.
            string htmlReportContent = string.Empty;

            //Generate html from prepared datasource
            htmlReportContent = smartReport.GetSmartReportHtmlFormat(smartReportDataSource, FileType.VariantManagement, workItemInfos.ReportFilePath, workItemInfos.CssFilePath, false, reviewReportApprovalSignature, Convert.ToBoolean(workItemInfos.AddSignature), lstWIModelAsFullServerElement);

            // With GetHtml set the caller gets only the HTML, and no document or temporary images
            // are produced.
            if (workItemInfos.GetHtml)
            {
                return new ExportFileResult
                {
                    Success = true,
                    Html = htmlReportContent
                };
            }
            else
            {
                ImageHandler imageHandle = new ImageHandler(persistenceServer);
                // The same guid is passed to EditWorkItemImageHtml and RemoveTempImages, tying the
                // cleanup to the images prepared for this call.
                string uniqueRandomGuid = Guid.NewGuid().ToString();

                // exportFilePathResult, created empty at the start, is handed to the document
                // generator and then returned as FilesPath alongside the file bytes and HTML.
                var file = BalCommonUtility.GenerateDocumentFromChunksHtml(imageHandle.EditWorkItemImageHtml(htmlReportContent, false, true, uniqueRandomGuid, false, ""), exportFilePathResult, persistenceServer);
                imageHandle.RemoveTempImages(uniqueRandomGuid);

                ExportFileResult exportFileResult = new ExportFileResult();
                exportFileResult.FileBytes = file;
                exportFileResult.Success = true;
                exportFileResult.FilesPath = exportFilePathResult;
                exportFileResult.Html = htmlReportContent;

                DebugLogger.LogEnd("VariantManagementRepository", "GenerateHMSmartReportDatasource");
                return exportFileResult;
            }
        }

        /// <summary>
        /// Get Distinct List
        /// </summary>
        private List<List<SmartReportParam>> GetDistinctList(List<SmartReportParam> flatlstParams)
        {
            DebugLogger.LogStart("VariantManagementRepository", "GetDistinctList");
            // Groups by revision only, not by work item id, keeping groups in the order their
            // revision first appears; narrowing to one param per id happens in the caller.
            List<List<SmartReportParam>> variantsSelectionlstparams = flatlstParams.GroupBy(param => param.WorkItemRevisionId).Select(group => group.ToList()).ToList();
            DebugLogger.LogEnd("VariantManagementRepository", "GetDistinctList");
            return variantsSelectionlstparams;
        }

        /// <summary>
        /// Fills missing Properties on sections from a cached list of UpdateWorkItemInfo stored
        /// under key. A section is filled only when it has no properties, has a SectionHierarchy
        /// with displayProps, and the list holds an entry whose WorkItemId equals the section Id;
        /// other qualifying sections are queued for a recursive retry. Sections are changed in
        /// place.
        /// </summary>
        private void FillSectionsDisplayProperties(string key, SmartDocsSectionCollection smartDocsSections)
        {
            DebugLogger.LogStart("VariantManagementRepository", "FillSectionsDisplayProperties");

            SmartDocsSectionCollection reAssignedSmartDocsSections = new SmartDocsSectionCollection();

            // Nothing happens when the key is absent or the collection is null or empty.
            if (RedisHelper.KeyExist(key) && smartDocsSections != null && smartDocsSections.Count > 0)
            {
                List<UpdateWorkItemInfo> updateWorkItemInfos = CommonUtility.Deserialize<List<UpdateWorkItemInfo>>(RedisHelper.LoadFromCache(key));

                if (updateWorkItemInfos != null && updateWorkItemInfos.Count > 0)
                {
                    for (var i = 0; i < smartDocsSections.Count; i++)
                    {
                        var section = smartDocsSections[i];
                        // Sections that already carry properties are left as they are.
                        if (section.Properties == null || section.Properties.Count <= 0)
                        {
                            if (section.SectionHierarchy != null && section.SectionHierarchy.displayProps != null)
                            {
                                // Find returns the first cached entry with this id, so later
                                // entries with the same id are ignored.
                                var workItemInfo = updateWorkItemInfos.Find(prop => prop.WorkItemId == section.Id);
                                if (workItemInfo != null)
                                {
                                    reAssignedSmartDocsSections.Remove(section);
                                    section.Properties = workItemInfo.WorkItemProperty;
                                }
                                else if (!reAssignedSmartDocsSections.Contains(section))
                                {
                                    // Contains keeps a section object from being queued twice.
                                    reAssignedSmartDocsSections.Add(section);
                                }
                            }
                        }
                    }

                    // The method recurses on the unmatched sections while reading the same cache
                    // entry. The recursion stops once a call leaves every given section unmatched.
                    if (reAssignedSmartDocsSections.Count > 0 && reAssignedSmartDocsSections.Count < smartDocsSections.Count)
                    {
                        FillSectionsDisplayProperties(key, reAssignedSmartDocsSections);
                    }
                }
            }

            DebugLogger.LogEnd("VariantManagementRepository", "FillSectionsDisplayProperties");
        }

        /// <summary>
        /// Get Smart docs report
        /// </summary>
        public SmartDocsReport GetSmartDocsReport(string filepath, bool isVersionOpened = false, string openedversionId = "")
        {
            // Returns null when the file cannot be read, has no meta info, or any step throws.
            // This includes the VersionNotFound fault from GetDocumentVersionContent, which is
            // caught and logged here rather than reaching the caller.
            DebugLogger.LogStart("VariantManagementRepository", "GetSmartDocsReport");
            SmartDocsReport smartDocsReport = null;

            try
            {
                string smartDocMetaInfo = string.Empty;
                SmartDocsFile smartDocFile = GetSmartDocFileModel(filepath, false);

                if ((smartDocFile != null) && (smartDocFile.SmartDocsMetaInfo != null))
                {
                    // The root id is used to normalize parent paths in both branches below.
                    var rootItemId = smartDocFile.SmartDocsMetaInfo.Id.ToString();
                    if (isVersionOpened)
                    {
                        DebugLogger.LogInfo("VariantManagementRepository - GetSmartDocsReport -- isVersionOpened = true");
                        // Passing null makes GetDocumentVersionContent read the file again instead
                        // of reusing smartDocFile; the version's section tree is then converted to
                        // meta info.
                        var rootSection = GetDocumentVersionContent(filepath, openedversionId, null);
                        smartDocMetaInfo = CommonUtility.Serialize(ConvertSmartDocSectionToSmartDocsMetaInfo(rootSection, rootItemId));
                    }
                    else
                    {
                        SmartDocsSectionCollection elementNotExitInTemplate = new SmartDocsSectionCollection();
                        // Collects a read-only section for every node in the current tree whose
                        // work item type is not in the template.
                        GetSmartDocSectionInfosTypeNotExitInTemplate(smartDocFile.SmartDocsMetaInfo, rootItemId, ref elementNotExitInTemplate);

                        if (elementNotExitInTemplate.Count > 0)
                        {
                            SmartDocsMetaInfo parentMetaInfo = null;
                            SmartDocsMetaInfo smartDocsInfoItem = null;

                            // Each collected node is located in the tree and removed from its
                            // parent's Children, taking its subtree with it, so the serialized
                            // report leaves those nodes out. A node whose item or parent is not
                            // found stays in place.
                            foreach (var section in elementNotExitInTemplate)
                            {
                                //find meta info item
                                smartDocsInfoItem = FindMetaInfoItem(section, smartDocFile.SmartDocsMetaInfo);

                                if (smartDocsInfoItem != null)
                                {
                                    //find parent
                                    parentMetaInfo = FindParent(section, smartDocFile.SmartDocsMetaInfo);
                                    if (parentMetaInfo != null && parentMetaInfo.Children != null && parentMetaInfo.Children.Count > 0)
                                    {
                                        parentMetaInfo.Children.Remove(smartDocsInfoItem);
                                    }
                                }
                            }
                        }

                        smartDocMetaInfo = CommonUtility.Serialize(smartDocFile.SmartDocsMetaInfo);
                    }

                    if (string.IsNullOrEmpty(smartDocMetaInfo))
                    {
                        DebugLogger.LogInfo("VariantManagementRepository - GetSmartDocsReport -- smartDocMetaInfo is null");
                    }
                    else
                    {
                        // Serializing and then deserializing maps the meta info onto
                        // SmartDocsReport by JSON property names; Json.NET ignores fields with no
                        // matching member by default.
                        smartDocsReport = JsonConvert.DeserializeObject<SmartDocsReport>(smartDocMetaInfo);
                    }
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("VariantManagementRepository", "GetSmartDocsReport");
            return smartDocsReport;
        }

        /// <summary>
        /// Get smart docs section metainfo whether exist in template or not
        /// </summary>
        private void GetSmartDocSectionInfosTypeNotExitInTemplate(SmartDocsMetaInfo metaInfo, string rootItemId, ref SmartDocsSectionCollection collection)
        {
            try
            {
                // Walks the tree depth first, parent before children, appending to the shared
                // collection; a null node ends that branch.
                if (metaInfo != null)
                {
                    //Current element type not exist in template - mark read only
                    if (!metaInfo.WorkItemTypeExistInTemplate)
                    {
                        // The section copies the node's identity and position fields, with empty
                        // Title and Description and IsReadOnly set. LastChildId is the UniqueId of
                        // the last child, or "0" when Children is null or empty. ParentPath is
                        // normalized against the root id only when ParentId is above zero.
                        SmartDocsSection itemtoBeAdded = new SmartDocsSection()
                        {
                            UniqueId = metaInfo.UniqueId,
                            Id = metaInfo.Id,
                            Description = String.Empty,
                            Index = metaInfo.Index,
                            ParentId = metaInfo.ParentId,
                            ParentPath = (metaInfo.ParentId > 0) ? GetCompatibleParentPath(metaInfo.ParentPath, rootItemId) : metaInfo.ParentPath,
                            Title = string.Empty,
                            Type = metaInfo.Type,
                            IndentString = metaInfo.IndentString,
                            Level = metaInfo.Level,
                            LastChildId = (metaInfo.Children == null) ? "0" : (metaInfo.Children.Count > 0) ? metaInfo.Children[metaInfo.Children.Count - 1].UniqueId : "0",
                            ParentIndex = metaInfo.ParentIndex,
                            ParentTypePath = metaInfo.ParentTypePath,
                            SectionHierarchy = null,
                            HeadingLevelClass = GetHeadingLevelClassName(metaInfo.Level),
                            IsReadOnly = true,
                            TypeGuid = metaInfo.TypeGuid,
                            RefName = metaInfo.RefName,
                            Properties = null,
                            RevisionId = metaInfo.RevisionId,
                            IsGhostLink = metaInfo.IsGhostLink,
                            IsWiTypeChange = metaInfo.IsWiTypeChange,
                            IsWiTypeChangeExistInTemplate = metaInfo.WorkItemTypeExistInTemplate,
                        };
                        collection.Add(itemtoBeAdded);
                    }

                    if (metaInfo.Children != null && metaInfo.Children.Count > 0)
                    {
                        foreach (var child in metaInfo.Children)
                        {
                            GetSmartDocSectionInfosTypeNotExitInTemplate(child, rootItemId, ref collection);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and stops only this node's remaining work; the caller
                // goes on with its next child.
                DebugLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Get Document version content
        /// </summary>
        private SmartDocsSection GetDocumentVersionContent(string filePath, string versionId, SmartDocsFile smartDocsFile = null)
        {
            DebugLogger.LogStart("VariantManagementRepository", "GetDocumentVersionContent");
            SmartDocsSection smartDocVersionContent = null;

            // A supplied file model avoids reading the file again.
            SmartDocsFile smartDocsFileModel = smartDocsFile ?? GetSmartDocFileModel(filePath, false);
            if (smartDocsFileModel != null && smartDocsFileModel.FileVersions is FileVersion versionCollection && versionCollection.Versions != null)
            {
                // Only a non-deleted VersionMeta with a matching id is loaded. Anything else
                // raises a fault with status VersionNotFound. If the file or its version
                // collection is missing, null is returned instead.
                if (versionCollection.Versions.Find(ver => ver is VersionMeta && ver.VersionId == versionId && !ver.IsDeleted) is VersionMeta)
                {
                    // The version is read through a new repository for the SmartDocs file type,
                    // looked up by the stored FileName rather than filePath.
                    ResourceRepository resourceRepository = new ResourceRepository(mPersistenceServer, FileType.SmartDocs.ToString(), null, null);
                    smartDocVersionContent = GetPreviousSmartDocFileModel<SmartDocsSection>(smartDocsFileModel.FileVersions.FileName, versionId, FileType.SmartDocs.ToString(), resourceRepository);
                }
                else
                {
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)WAStatusCode.VersionNotFound, Details = CONST_VERSION_NOT_FOUND_OR_DELETED }, HttpStatusCode.InternalServerError);
                }
            }

            DebugLogger.LogEnd("VariantManagementRepository", "GetDocumentVersionContent");
            return smartDocVersionContent;
        }

        /// <summary>
        /// Get smart docs file model
        /// </summary>
        private SmartDocsFile GetSmartDocFileModel(string filePath, bool isChangeProject = false)
        {
            DebugLogger.LogStart("VariantManagementRepository", "GetSmartDocFileModel");
            SmartDocsFile smartDocFile = null;

            try
            {

                // isChangeProject selects the secondary repository; when the chosen repository is
                // null or the read throws, null is returned.
                if (isChangeProject)
                {
                    if (mSecondaryResourceRepository != null)
                    {
                        smartDocFile = GetSmartDocFileFromRepository(filePath, smartDocFile, mSecondaryResourceRepository);
                    }
                }
                else
                {
                    if (mResourceRepository != null)
                    {
                        smartDocFile = GetSmartDocFileFromRepository(filePath, smartDocFile, mResourceRepository);

                    }
                }


            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("VariantManagementRepository", "GetSmartDocFileModel");
            return smartDocFile;
        }
        /// <summary>
        /// Get item parent path
        /// </summary>
        private string GetParentItemParentPath(string itemParentPath)
        {
            DebugLogger.LogStart("VariantManagementRepository", "GetParentItemParentPath");
            string parentPath = string.Empty;
            try
            {
                // Drops the last segment, so "/10/20/30" gives "/10/20". With no "/" LastIndexOf
                // returns -1, Remove throws and the catch leaves an empty string; a null path ends
                // the same way.
                int lastIndex = itemParentPath.LastIndexOf("/");
                parentPath = itemParentPath.Remove(lastIndex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VariantManagementRepository", "GetParentItemParentPath");
            return parentPath;
        }

        /// <summary>
        /// Convert smartDocSectionfrom to smartDocsMeta
        /// </summary>
        private SmartDocsMetaInfo ConvertSmartDocSectionToSmartDocsMetaInfo(SmartDocsSection section, string rootItemId)
        {
            DebugLogger.LogStart("VariantManagementRepository", "ConvertSmartDocSectionToSmartDocsMetaInfo");
            SmartDocsMetaInfo smartDocsMeta = new SmartDocsMetaInfo();
            try
            {
                // A null section yields an empty SmartDocsMetaInfo rather than null.
                if (section != null)
                {
                    smartDocsMeta = MapSmartDoccSectionOnSmartDocsMeta(section, rootItemId);

                    // Children are converted recursively and appended in order;
                    // MapSmartDoccSectionOnSmartDocsMeta has already created the Children list.
                    if ((section.Childrens != null) && (section.Childrens.Count > 0))
                    {
                        foreach (var childSection in section.Childrens)
                        {
                            SmartDocsMetaInfo childMetaInfo = ConvertSmartDocSectionToSmartDocsMetaInfo(childSection, rootItemId);
                            smartDocsMeta.Children.Add(childMetaInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception only the message is logged, and the partly built node is
                // returned.
                DebugLogger.LogError(ex.Message);
            }
            DebugLogger.LogEnd("VariantManagementRepository", "ConvertSmartDocSectionToSmartDocsMetaInfo");
            return smartDocsMeta;
        }

        /// <summary>
        /// Find MetaInfo Item
        /// </summary>
        private SmartDocsMetaInfo FindMetaInfoItem(SmartDocsSection smartDocsSection, SmartDocsMetaInfo smartDocsMetaInfo)
        {
            DebugLogger.LogStart("VariantManagementRepository", "FindMetaInfoItem");
            SmartDocsMetaInfo metaInfoItem = null;

            // The node passed in is checked first, by Id only.
            if (smartDocsMetaInfo.Id == smartDocsSection.Id)
            {
                return smartDocsMetaInfo;
            }

            if (smartDocsMetaInfo.Children != null && smartDocsMetaInfo.Children.Count > 0)
            {
                //Get closest item within same parten
                var matchedMetaInfo = smartDocsMetaInfo.Children.Find(meta => meta.Id == smartDocsSection.Id && meta.ParentPath == smartDocsSection.ParentPath);

                // A direct child must match both Id and the raw ParentPath, with no normalization.
                if (matchedMetaInfo != null)
                {
                    return matchedMetaInfo;
                }

                // The deeper search runs only when the node has children; a childless node that
                // does not match gives null.
                metaInfoItem = FindItemRecursively(smartDocsSection, smartDocsMetaInfo);
            }

            DebugLogger.LogEnd("VariantManagementRepository", "FindMetaInfoItem");
            return metaInfoItem;
        }

        /// <summary>
        /// Find parent
        /// </summary>
        private SmartDocsMetaInfo FindParent(SmartDocsSection smartDocsSection, SmartDocsMetaInfo smartDocsMetaInfo)
        {
            DebugLogger.LogStart("VariantManagementRepository", "FindParent");
            SmartDocsMetaInfo parent = null;
            // rootItemId is the id of the node passed in, which GetSmartDocsReport supplies as the
            // tree root.
            string rootItemId = smartDocsMetaInfo.Id.ToString();
            // The parent is expected at the section's ParentPath minus its last segment. For
            // example, a section with ParentId 30 and ParentPath "/100/20/30" matches a node with
            // Id 30 whose normalized ParentPath is "/100/20".
            var parentItemParentPath = GetParentItemParentPath(smartDocsSection.ParentPath);

            if (smartDocsMetaInfo.Id == smartDocsSection.ParentId
                && GetCompatibleParentPath(smartDocsMetaInfo.ParentPath, rootItemId) == parentItemParentPath)
            {
                return smartDocsMetaInfo;
            }

            if (smartDocsMetaInfo.Children != null && smartDocsMetaInfo.Children.Count > 0)
            {
                //Get closest item within same parten
                var matchedMetaInfo = smartDocsMetaInfo.Children.Find(meta => meta.Id == smartDocsSection.ParentId && GetCompatibleParentPath(meta.ParentPath, rootItemId) == parentItemParentPath);

                if (matchedMetaInfo != null)
                {
                    return matchedMetaInfo;
                }

                // FindParentRecursively receives the trimmed path and root id so deeper nodes are
                // compared the same way.
                parent = FindParentRecursively(smartDocsSection, smartDocsMetaInfo, parentItemParentPath, rootItemId);

            }
            DebugLogger.LogEnd("VariantManagementRepository", "FindParent");
            return parent;
        }

        /// <summary>
        /// Get smart docs file from repository
        /// </summary>
        private SmartDocsFile GetSmartDocFileFromRepository(string filePath, SmartDocsFile smartDocFile, ResourceRepository resourceRepository)
        {
            DebugLogger.LogStart("VariantManagementRepository", "GetSmartDocFileModel");
            // Get file from repository
            var jsonStr = string.Empty;
            // The file is read under FileType.VariantManagement; a null stream or empty content
            // returns the passed smartDocFile unchanged.
            using (var respStream = resourceRepository.GetFile(filePath, FileType.VariantManagement.ToString(), false))
            {
                if (respStream != null)
                {
                    using (var respStreamReader = new StreamReader(respStream))
                    {
                        jsonStr = respStreamReader.ReadToEnd();
                    }
                }
            }

            if (!string.IsNullOrEmpty(jsonStr))
            {
                smartDocFile = JsonConvert.DeserializeObject<SmartDocsFile>(jsonStr);
            }
            DebugLogger.LogEnd("VariantManagementRepository", "GetSmartDocFileModel");
            return smartDocFile;
        }

        /// <summary>
        /// map smart doc section to smart docs meta
        /// </summary>
        private SmartDocsMetaInfo MapSmartDoccSectionOnSmartDocsMeta(SmartDocsSection smartDocsSection, string rootItemId)
        {
            DebugLogger.LogStart("VariantManagementRepository", "MapSmartDoccSectionOnSmartDocsMeta");
            // Children starts as an empty list so the conversion can append to it.
            // WorkItemTypeExistInTemplate is taken from IsWiTypeChangeExistInTemplate, the reverse
            // of the mapping used when building read-only sections.
            SmartDocsMetaInfo smartDocsMeta = new SmartDocsMetaInfo()
            {
                Children = new List<SmartDocsMetaInfo>(),
                TypeGuid = smartDocsSection.TypeGuid,
                LinkType = smartDocsSection.LinkType,
                UniqueId = smartDocsSection.UniqueId,
                Id = smartDocsSection.Id,
                Index = smartDocsSection.Index,
                Level = smartDocsSection.Level,
                ParentId = smartDocsSection.ParentId,
                Type = smartDocsSection.Type,
                IndentString = smartDocsSection.IndentString,
                ParentIndex = smartDocsSection.ParentIndex,
                RefName = smartDocsSection.RefName,
                ParentTypePath = smartDocsSection.ParentTypePath,
                RevisionId = smartDocsSection.RevisionId,
                IsGhostLink = smartDocsSection.IsGhostLink,
                IsWiTypeChange = smartDocsSection.IsWiTypeChange,
                WorkItemTypeExistInTemplate = smartDocsSection.IsWiTypeChangeExistInTemplate
            };
            // As in the read-only sections, only a ParentId above zero triggers normalization.
            smartDocsMeta.ParentPath = (smartDocsSection.ParentId > 0) ? GetCompatibleParentPath(smartDocsSection.ParentPath, rootItemId) : smartDocsSection.ParentPath;
            DebugLogger.LogEnd("VariantManagementRepository", "MapSmartDoccSectionOnSmartDocsMeta");
            return smartDocsMeta;
        }

        /// <summary>
        ///  get compatible parent path
        /// </summary>
        private string GetCompatibleParentPath(string parentPath, string rootItemId)
        {
            // Makes a parent path start with the root item id. With root "100", a null or empty
            // path is returned as is, and a one-character path becomes "/100".
            string parentPathParam = parentPath;

            if (!string.IsNullOrEmpty(parentPathParam))
            {
                if (parentPathParam.Length > 1)
                {
                    string[] split = parentPathParam.Split('/');

                    if (split.Length > 0)
                    {
                        // An empty second piece, as in "//5", means nothing follows the leading
                        // slash, so the root is inserted there and the result is "/100/5".
                        if (string.IsNullOrEmpty(split[1]))
                        {
                            parentPathParam = parentPathParam.Insert(1, rootItemId);
                        }
                        else if (split[1] != rootItemId)
                        {
                            // A path led by another id, such as "/20/30", gets "/100" prefixed and
                            // its last segment dropped, giving "/100/20"; a path already led by
                            // "/100" is unchanged.
                            parentPathParam = parentPathParam.Insert(0, "/" + rootItemId);
                            int lastIndex = parentPathParam.LastIndexOf("/");
                            parentPathParam = parentPathParam.Remove(lastIndex);
                        }
                    }
                }
                else
                {
                    parentPathParam = "/" + rootItemId;
                }
            }

            return parentPathParam;
        }
    }
}
