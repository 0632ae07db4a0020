/*
 * Builds SmartDocs reports, report HTML and export documents from stored SmartDocs files and
 * server work items. GetSmartDocsReport loads a file's section tree, or rebuilds it from an opened
 * version through ConvertSmartDocSectionToSmartDocsMetaInfo and
 * MapSmartDoccSectionOnSmartDocsMeta. GenerateHMSmartReportDatasource fetches work items in
 * parallel batches and may swap in virtual test items through MergeLists and ReplaceElements. It
 * then renders HTML, waits for any review signature it started earlier, and can turn the HTML into
 * document bytes. UpdateSectionProperties writes a section title back to its work item.
 * RemoveSection removes sections from a file, rebuilds the flat section list and checks the file
 * back in.
 */
using Aspose.Words.Tables;
using HtmlAgilityPack;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using Integration.Mongo;
using MongoDB.Bson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SFUtility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// Repository class for all SmartDocs opertaions
    /// </summary>
    public partial class SmartDocsRepository : IDisposable, ISaveAsTemplateComponent, IVersionManagement, ICopyFile, IRollback, IIndexableMongoMeta
    {
        /// <summary>
        /// Gets the SmartDocs report of the given file.
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="isVersionOpened"></param>
        /// <param name="openedversionId"></param>
        /// <returns></returns>
        public SmartDocsReport GetSmartDocsReport(string filepath, bool isVersionOpened = false, string openedversionId = "")
        {
            // Stays null when the file or its meta info cannot be loaded, when serialization
            // yields nothing, or when any step throws, so callers must handle a null report.
            SmartDocsReport smartDocMetaProperties = null;

            DebugLogger.LogStart("SmartDocsRepository", "GetSmartDocsReport");
            try
            {
                string smartDocsReportJson = string.Empty;
                // The second argument is passed as false here, and RemoveSection passes the same
                // value.
                SmartDocsFile smartDocFileModel = GetSmartDocFileModel(filepath, false);
                if (smartDocFileModel != null && smartDocFileModel.SmartDocsMetaInfo != null)
                {
                    // The root id is passed down so that parent paths of nested sections can be
                    // rebuilt relative to this file's root.
                    string rootId = smartDocFileModel.SmartDocsMetaInfo.Id.ToString();
                    if (isVersionOpened)
                    {
                        //If the SmartDocs version is opened
                        DebugLogger.LogInfo("SmartDocsRepository - GetSmartDocsReport -- isVersionOpened = true");
                        // The report for an opened version is built from that version's stored
                        // section tree, not from the file's current meta info.
                        SmartDocsSection metaDataRelatedTo_OpenedVersion = GetDocumentVersionContent(filepath, openedversionId, null);
                        smartDocsReportJson = CommonUtility.Serialize<SmartDocsMetaInfo>(ConvertSmartDocSectionToSmartDocsMetaInfo(metaDataRelatedTo_OpenedVersion, rootId));
                    }
                    else
                    {
                        //If the version is not opened
                        SmartDocsSectionCollection deletedSections = new SmartDocsSectionCollection();
                        // Collects sections whose type is missing from the template into
                        // deletedSections, so they can be dropped from the report.
                        GetSmartDocSectionInfosTypeNotExitInTemplate(smartDocFileModel.SmartDocsMetaInfo, rootId, ref deletedSections);
                        if (deletedSections.Count > 0)
                        {
                            SmartDocsMetaInfo parentMetaInfo = null;
                            SmartDocsMetaInfo deletedSectionNode = null;
                            foreach (var deletedSec in deletedSections)
                            {
                                // Each deleted section is removed from its parent's Children list,
                                // which changes the loaded model in place before it is serialized.
                                // A section whose node or parent cannot be found is skipped.
                                deletedSectionNode = FindMetaInfoItem(deletedSec, smartDocFileModel.SmartDocsMetaInfo);
                                if (deletedSectionNode != null)
                                {
                                    parentMetaInfo = FindParent(deletedSec, smartDocFileModel.SmartDocsMetaInfo);
                                    if (parentMetaInfo != null && parentMetaInfo.Children != null && parentMetaInfo.Children.Count > 0)
                                    {
                                        parentMetaInfo.Children.Remove(deletedSectionNode);
                                    }
                                }
                            }
                        }


                        // The tree is serialized as SmartDocsMetaInfo and then deserialized as
                        // SmartDocsReport, so the JSON round trip maps matching property names
                        // from one type onto the other.
                        smartDocsReportJson = CommonUtility.Serialize<SmartDocsMetaInfo>(smartDocFileModel.SmartDocsMetaInfo);
                    }

                    if (string.IsNullOrEmpty(smartDocsReportJson))
                    {
                        DebugLogger.LogInfo("SmartDocsRepository - GetSmartDocsReport -- smartDocMetaInfo is null");
                    }
                    else
                        smartDocMetaProperties = JsonConvert.DeserializeObject<SmartDocsReport>(smartDocsReportJson);

                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the method returns whatever report was
                // built before the failure, usually null.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("SmartDocsRepository", "GetSmartDocsReport");

            return smartDocMetaProperties;
        }

        /// <summary>
        /// Converts Smart Doc Section To Smart Docs Meta Info.
        /// </summary>
        private SmartDocsMetaInfo ConvertSmartDocSectionToSmartDocsMetaInfo(SmartDocsSection section, string rootItemId)
        {
            // Walks the section tree depth first. Each child is converted by a recursive call and
            // appended to its parent's Children, which MapSmartDoccSectionOnSmartDocsMeta has
            // already set to an empty list.
            DebugLogger.LogStart("SmartDocsRepository", "ConvertSmartDocSectionToSmartDocsMetaInfo");

            // A null section gives an empty SmartDocsMetaInfo rather than null. If a child throws,
            // the error is logged and the node as built so far is returned with its remaining
            // children left out.
            SmartDocsMetaInfo metaInfo = new SmartDocsMetaInfo();

            try
            {
                if (section != null)
                {
                    metaInfo = MapSmartDoccSectionOnSmartDocsMeta(section, rootItemId);
                    if (section.Childrens != null && section.Childrens.Count > 0)
                    {
                        foreach (SmartDocsSection child in section.Childrens)
                        {
                            SmartDocsMetaInfo childmetInfo = ConvertSmartDocSectionToSmartDocsMetaInfo(child, rootItemId);
                            metaInfo.Children.Add(childmetInfo);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.Message);
            }

            DebugLogger.LogEnd("SmartDocsRepository", "ConvertSmartDocSectionToSmartDocsMetaInfo");
            return metaInfo;
        }

        /// <summary>
        /// Maps Smart Doc Section On Smart Docs Meta.
        /// </summary>
        private SmartDocsMetaInfo MapSmartDoccSectionOnSmartDocsMeta(SmartDocsSection smartDocsSection, string rootItemId)
        {
            DebugLogger.LogStart("SmartDocsRepository", "MapSmartDoccSectionOnSmartDocsMeta");
            // Copies the section's fields one for one. IsWiTypeChangeExistInTemplate goes into
            // WorkItemTypeExistInTemplate, and Children starts empty so the caller can add to it.
            SmartDocsMetaInfo metaInfo = new SmartDocsMetaInfo()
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
                UpdateId = smartDocsSection.UpdateId,
                IsGhostLink = smartDocsSection.IsGhostLink,
                IsWiTypeChange = smartDocsSection.IsWiTypeChange,
                WorkItemTypeExistInTemplate = smartDocsSection.IsWiTypeChangeExistInTemplate

            };
            // Sections with a positive ParentId get a parent path made compatible with the root
            // id. Sections with ParentId zero or less keep their stored ParentPath unchanged.
            metaInfo.ParentPath = smartDocsSection.ParentId > 0 ? GetCompatibleParentPath(smartDocsSection.ParentPath, rootItemId) : smartDocsSection.ParentPath;

            DebugLogger.LogEnd("SmartDocsRepository", "MapSmartDoccSectionOnSmartDocsMeta");
            return metaInfo;
        }

        /// <summary>
        /// Keeps only elements whose Id is in QueryworkitemIds and filters the children of each
        /// kept element recursively. For ids [1, 2, 3] and a query list of [1, 3], the result is
        /// [1, 3], with each kept element's children filtered the same way.
        /// </summary>
        private static IServerElementBase[] filter(IServerElementBase[] serverElements, List<int> QueryworkitemIds)
        {
            List<int> workItemsToBeRemoved = new List<int>();

            for (int i = 0; i < serverElements.Length; i++)
            {
                var serverElement = serverElements[i] as IServerElement;
                if (QueryworkitemIds.Contains(serverElement.Id))
                {
                    if (serverElement.Children.Length > 0)
                    {
                        var updatedChild = filter(serverElement.Children, QueryworkitemIds);
                        serverElement.Children = updatedChild;
                    }
                }
                else
                {
                    workItemsToBeRemoved.Add(serverElement.Id);
                }
            }

            foreach (var item in workItemsToBeRemoved)
            {
                // Rebuilds the array once for each removed id. Elements are removed by Id, so
                // every element that shares a removed Id is dropped.
                serverElements = serverElements.Where(val => val.Id != item).ToArray();
            }

            return serverElements;
        }

        /// <summary>
        /// Replaces each element in place with the virtual element that has the same Id, keeping
        /// list order and length. ToDictionary throws if two virtual elements share an Id.
        /// </summary>
        public static void ReplaceTestPlanElements(List<IServerElement> elements, List<IServerElement> virtualWorkItemDefinitionelements)
        {
            var virtualDict = virtualWorkItemDefinitionelements.ToDictionary(v => v.Id, v => v);

            for (int i = 0; i < elements.Count; i++)
            {
                if (virtualDict.TryGetValue(elements[i].Id, out var virtualElement))
                {
                    elements[i] = virtualElement;
                }
            }
        }
        /// <summary>
        /// Replaces elements in place by matching TemporaryId and never adds or removes entries.
        /// Null lists are logged and ignored, and any exception is logged and swallowed.
        /// </summary>
        public static void ReplaceElements(List<IServerElement> elements, List<IServerElement> virtualElements)
        {
            try
            {
                if (elements == null || virtualElements == null)
                {
                    DebugLogger.LogInfo("Elements or virtualElements cannot be null");
                    return;
                }

                var virtualDict = new Dictionary<int, IServerElement>();
                foreach (var virtualElement in virtualElements)
                {
                    // When several virtual elements share a TemporaryId, only the first one is
                    // used.
                    if (!virtualDict.ContainsKey(virtualElement.TemporaryId))
                    {
                        virtualDict.Add(virtualElement.TemporaryId, virtualElement);
                    }
                }

                for (int i = 0; i < elements.Count; i++)
                {
                    if (virtualDict.TryGetValue(elements[i].TemporaryId, out var virtualElement))
                    {
                        elements[i] = virtualElement;
                    }
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }
        /// <summary>
        /// Like ReplaceElements, but also appends any virtual element that matched nothing. For
        /// elements with TemporaryIds [5, 7] and virtual elements [7, 9], the result is [5, virtual
        /// 7, virtual 9].
        /// </summary>
        public static void MergeLists(List<IServerElement> elements, List<IServerElement> virtualElements)
        {
            try
            {
                if(elements == null || virtualElements == null)
                {
                    DebugLogger.LogDebug("Elements or virtualElements cannot be null");
                    return;
                }

                // Convert the list to a dictionary for quick lookup
                var virtualDict = new Dictionary<int, IServerElement>();
                foreach (var virtualElement in virtualElements)
                {
                    if (!virtualDict.ContainsKey(virtualElement.TemporaryId))
                    {
                        virtualDict.Add(virtualElement.TemporaryId, virtualElement);
                    }
                }

                // Update the elements list with virtual elements
                for (int i = 0; i < elements.Count; i++)
                {
                    if (virtualDict.TryGetValue(elements[i].TemporaryId, out var virtualElement))
                    {
                        // The removal uses elements[i].TemporaryId after the replacement. That is
                        // the virtual element's key, which equals the matched key, so the entry is
                        // removed as intended and is not appended again.
                        elements[i] = virtualElement;
                        // Remove the virtual element from the dictionary as it's already updated
                        virtualDict.Remove(elements[i].TemporaryId);
                    }
                }

                // Add the remaining virtual elements to the list
                elements.AddRange(virtualDict.Values); 
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

        }
        /// <summary>
        /// Runs the whole export pipeline: start the signature lookup, load version data, fetch
        /// work items, add virtual test items, build the data source, render HTML and, unless only
        /// HTML is requested, download images and build the document bytes.
        /// </summary>
        public static ExportFileResult GenerateHMSmartReportDatasource(IPersistenceServer persistenceServer, SmartReportParamCollection workItemInfos, float tzoffset = 0)
        {
            // isSuccess starts false and is set to true only on the branch that falls back to
            // virtualElements.
            bool isSuccess = false;
            DebugLogger.LogStart("SmartDocsRepository", "GenerateHMSmartReportDatasource");
            ExportFilePathResult filePathResult = new ExportFilePathResult();
            IServerElementBase[] serverElements = null;
            FileType fileType = FileType.Html;
            List<IServerElementBase> listServerElements = new List<IServerElementBase>();
            Stopwatch stopWatch = new Stopwatch();
            List<IServerElement> elements = null;
            List<IServerElement> virtualElements = null;
            Dictionary<int, Dictionary<string, string>> versions = null;
            ConfigureParameterField configureParams = null;
            SmartReportUtility smartReportUtility = new SmartReportUtility(persistenceServer);
            VirtualWorkItemDefinition virtualWorkItemDefinition = null;
            // The tokenkey request header is passed to ReviewRepository, so this method needs a
            // current HTTP request.
            string tokenKeyHeaderValue = HttpContext.Current.Request.Headers["tokenkey"];
            var reviewRepository=new ReviewRepository(persistenceServer, tokenKeyHeaderValue);
            ReviewReportApprovalSignature responseSignature = null;
            //used for adding signature if revicewId is valid
            Task<ReviewReportApprovalSignature> approvalSignatureTask = null;
            int parsedReviewId;
            // The signature lookup starts only for a ReviewId that parses to a positive integer.
            // It runs while the work items are being fetched and is awaited just before HTML
            // rendering.
            if (workItemInfos != null && !string.IsNullOrEmpty(workItemInfos.ReviewId) && Int32.TryParse(workItemInfos.ReviewId, out parsedReviewId) && parsedReviewId > 0)
            { 
                approvalSignatureTask = new Task<ReviewReportApprovalSignature>(() =>
                    {
                        // The task blocks on the async call's Result inside its own worker, then
                        // stores the value in responseSignature and returns it.
                        responseSignature = reviewRepository.GetReviewApprovalSignatureForReport(workItemInfos).Result;
                        return responseSignature;
                    });
                approvalSignatureTask.Start();
            }

            if (workItemInfos.IsVersionOpened && !string.IsNullOrEmpty(workItemInfos.OpenedVersionId) && !string.IsNullOrEmpty(workItemInfos.FilePath))
            {
                // When an opened version is requested, a separate repository converts the version
                // content. That call can change fileType and configureParams through ref, and both
                // are used later when the data source is built.
                SmartDocsRepository smartDocsRepository = new SmartDocsRepository(persistenceServer, fileType.ToString(), null);
                versions = smartDocsRepository.ConvertVersionContentToServerElement(smartDocsRepository, workItemInfos, ref fileType, ref configureParams);
            }

            var allWorkitems = workItemInfos.AllWorkItemIDs;
            // GetRange(0, 1) throws on an empty list, so AllWorkItemIDs must hold at least one id.
            // This first item is fetched on its own so it can be placed ahead of any virtual
            // items.
            var firstWorkitem = allWorkitems.GetRange(0, 1);
            IServerElementBase[] firstElement = persistenceServer.ServerElements.Get(firstWorkitem.ToArray(), true, true, false, null, false, true);
            var firstItemDetails = firstElement[0];

            var workItemReportRevisions = workItemInfos.AllWorkItemRevisions;

            // The hierarchy from the report part is narrowed to its test plan children before it
            // is checked for test API support.
            virtualWorkItemDefinition = smartReportUtility.GetWorkItemHirarchyFromReportPart(workItemInfos.ReportFilePath, false, workItemInfos.TestConfigurationIdsList);
            virtualWorkItemDefinition = virtualWorkItemDefinition.GetTestPlanChildren();
            if (virtualWorkItemDefinition != null && workItemInfos.IsAllowedTestApiWork && BalCommonUtility.IsValidationForTestApi(persistenceServer, virtualWorkItemDefinition))
            {
                IServerElementBase[] virtualServerElements = persistenceServer.ServerElements.GetVirtualItems(virtualWorkItemDefinition, allWorkitems).ToArray<IServerElementBase>();

                serverElements = virtualServerElements;

                // Builds virtualElements as the first work item followed by every virtual item.
                // For example, one first element and four virtual items give an array of five.
                IServerElementBase[] virtualServerElementsArrayCast = new IServerElementBase[serverElements.Length + firstElement.Length];
                Array.Copy(firstElement, virtualServerElementsArrayCast, firstElement.Length);
                Array.Copy(serverElements, 0, virtualServerElementsArrayCast, firstElement.Length, serverElements.Length);
                virtualElements = virtualServerElementsArrayCast.Cast<IServerElement>().ToList();
            }


            stopWatch.Start();
            if (workItemReportRevisions != null && workItemReportRevisions.Count > 0)
            {
                // When revisions are given, items are fetched in one batched call that pairs each
                // id with its revision, and the parallel path below is skipped.
                elements = persistenceServer.ServerElements.GetItemsInBatchAsync(allWorkitems.ToArray(), workItemReportRevisions.ToArray(), true, true, true).Result;
            }
            else
            {
                //divide the items into about 20 batches and pull them in parallel
                int chunkSize = allWorkitems.Count / 20;

                // Integer division gives zero for fewer than 20 items, so all items then go into
                // one batch. For 45 items the chunk size is 2, which gives 23 batches: 22 of two
                // items and one of one.
                if (chunkSize <= 0) { chunkSize = allWorkitems.Count; };

                int noOfEntities = allWorkitems.Count;

                var workitemsByBatch = new List<int[]>();

                for (var i = 0; i < noOfEntities; i += chunkSize)
                {
                    // Math.Min trims the last batch to the items that remain, so GetRange never
                    // reads past the end of the list.
                    var workitemlist = allWorkitems.GetRange(i, Math.Min(chunkSize, allWorkitems.Count - i));
                    workitemsByBatch.Add(workitemlist.ToArray());
                }
                var tasksList = new List<Task>();


                for (int i = 0; i < workitemsByBatch.Count; i++)
                {
                    var serverElementsToGet = workitemsByBatch[i];
                    // Tasks are created but not started here. RunTaskPool below runs them with a
                    // limit of 20 passed to it.
                    Task task = new Task(() =>
                    {
                       
                        var fetchedElements = persistenceServer.ServerElements.Get(serverElementsToGet, true, true, true, null, false, true);
                        // The lock is needed because batches finish concurrently and List is not
                        // thread safe. Results are appended in the order batches complete, not in
                        // input order.
                        lock (listServerElements)
                        {
                            listServerElements.AddRange(fetchedElements);
                        }
                        return;
                    });

                    tasksList.Add(task);
                }

                CommonUtility.RunTaskPool(tasksList, 20).Wait();

                serverElements = listServerElements.ToArray();

                if (serverElements != null && serverElements.Length > 0)
                {
                    elements = serverElements.Cast<IServerElement>().ToList();
                }
                
            }

            // If nothing was fetched, the virtual elements become the element list. They may be
            // null, in which case no data source is built.
            if (elements == null)
            {
                isSuccess = true;
                elements = virtualElements;
            }
            else if (isSuccess)
            {
                ReplaceElements(elements, virtualElements);
            }
            stopWatch.Stop();

            Utility.Log(LogLevel.Info, String.Format("Time taken From Tfs Lib to get work items is: {0}min:{1}sec:{2}mil", stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds, stopWatch.Elapsed.Milliseconds));
            SmartReportDataSource dataSource = null;
            stopWatch.Restart();
            // dataSource stays null when no elements are available, and that null is then passed
            // on to HTML rendering.
            if (elements != null && elements.Count > 0)
            {
                string tokenKey = System.Web.HttpContext.Current.Request.Headers["tokenkey"];
                string projectId = persistenceServer.ConnectedProjectId(tokenKey);
                string collectionId = (persistenceServer.ServerSettings.Settings["collectionId"]).ToString();
                string collectionName = (persistenceServer.ServerSettings.Settings["collectionName"]).ToString();

                // Project configure parameters are loaded only when no version is opened and the
                // version conversion did not already supply them.
                if (!workItemInfos.IsVersionOpened && configureParams == null)
                {
                    configureParams = BalCommonUtility.GetConfigureParamProjectField(projectId, collectionId, collectionName);
                }

                // Repeats the test API check from above. When it passes, the virtual items are
                // added to the work item list and then merged into the elements.
                if (virtualWorkItemDefinition != null && workItemInfos.IsAllowedTestApiWork && BalCommonUtility.IsValidationForTestApi(persistenceServer, virtualWorkItemDefinition))
                {
                    smartReportUtility.InsertVirualWiInWorkItemInfos(virtualElements, workItemInfos.WorkItemList);
                    MergeLists(elements, virtualElements);
                    ReplaceElements(elements, virtualElements);
                }
                bool isRevisionedBasedReport = workItemInfos.isRevisionedBasedReport;
                dataSource = smartReportUtility.GenerateSmartReportDatasource(elements, workItemInfos.WorkItemList, workItemInfos.DefaultWorkItemURL, workItemInfos.ReportFilePath, false, configureParams, tzoffset, versions, fileType, false, isRevisionedBasedReport);

            }
            stopWatch.Stop();

            Utility.Log(LogLevel.Info, String.Format("Time taken From Tfs Lib to getDataSource is: {0}min:{1}sec:{2}mil", stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds, stopWatch.Elapsed.Milliseconds));


            stopWatch.Restart();

            // Waits for the signature lookup started at the beginning. If no task was started,
            // responseSignature stays null.
            if (approvalSignatureTask != null)
            { 
                approvalSignatureTask.Wait();
                responseSignature = approvalSignatureTask.Result;
            }

            string html = smartReportUtility.GetSmartReportHtmlFormat(dataSource, FileType.Html, workItemInfos.ReportFilePath, workItemInfos.CssFilePath, responseSignature: responseSignature, addSignature: Convert.ToBoolean(workItemInfos.AddSignature), serverElements: elements);
            stopWatch.Stop();

            Utility.Log(LogLevel.Info, String.Format("Time taken From sfHtml is: {0}min:{1}sec:{2}mil", stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds, stopWatch.Elapsed.Milliseconds));

            // When only HTML is requested, the method returns here, skipping image download,
            // document generation and FilesPath.
            if (workItemInfos.GetHtml)
            {
                return new ExportFileResult() { Success = true, Html = html };
            }

            ImageHandler imageHandler = new ImageHandler(persistenceServer);


            stopWatch.Restart();

            // The fresh GUID names this export's temporary images, so RemoveTempImages can clean
            // up only this export's images once the document is built.
            string guiId = Guid.NewGuid().ToString();
            string downloadWorkItemImageHtml = imageHandler.EditWorkItemImageHtml(html, false, true, guiId, false, "");
            stopWatch.Stop();

            Utility.Log(LogLevel.Info, String.Format("Time taken From downloadImages is: {0}min:{1}sec:{2}mil", stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds, stopWatch.Elapsed.Milliseconds));

            stopWatch.Restart();
            byte[] chunksBytes = BalCommonUtility.GenerateDocumentFromChunksHtml(downloadWorkItemImageHtml, filePathResult, persistenceServer); //Converts the generated Html to Chunks and combines all the converted chunks and returns the bytes.
            stopWatch.Stop();
            imageHandler.RemoveTempImages(guiId);

            Utility.Log(LogLevel.Info, String.Format("Time taken From GenerateDocumentFromChunksHtml is: {0}min:{1}sec:{2}mil", stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds, stopWatch.Elapsed.Milliseconds));

            var exportFileResult = new ExportFileResult();
            exportFileResult.FileBytes = chunksBytes;
            exportFileResult.Success = true;
            exportFileResult.FilesPath = filePathResult;
            exportFileResult.Html = html;

            DebugLogger.LogEnd("SmartDocsRepository", "GenerateHMSmartReportDatasource");

            return exportFileResult;
        }

        /// <summary>
        /// Update Section properties.
        /// </summary>
        /// <param name="smartDocsSection"></param>
        public WAStatusCode UpdateSectionProperties(SmartDocsSection smartDocsSection)
        {
            // Only the section's Title is written back, to the server element whose Id matches the
            // section.
            DebugLogger.LogStart("SmartDocsRepository", "UpdateSectionProperties");
            long ticks = DateTime.Now.Ticks;

            try
            {
                // The update runs only when mResourceRepository is set. In every other case the
                // method returns OperationFailed.
                if (mResourceRepository != null)
                {
                    int[] idlist = { smartDocsSection.Id };
                    var iListData = mPersistenceServer.ServerElements.Get(idlist);
                    if (iListData != null && iListData.Count() > 0)
                    {
                        var tempwi = iListData[0] as IServerElement;

                        if (tempwi != null)
                        {
                            tempwi.Title = smartDocsSection.Title;
                            var saveResult = tempwi.Save(true);
                            if (saveResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                // A successful save returns OK at once, so the timing and end logs
                                // below run only when the update did not succeed.
                                return WAStatusCode.OK;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            ticks = DateTime.Now.Ticks - ticks;
            // The elapsed ticks are read as a DateTime so its Minute, Second and Millisecond parts
            // can be logged. Whole hours are not shown.
            DebugLogger.LogInfo("***Time taken to perform update section title: " +
                new DateTime(ticks).Minute.ToString() + "mins and " +
                new DateTime(ticks).Second.ToString() + "secs and " +
                new DateTime(ticks).Millisecond.ToString() + " milliseconds.");

            DebugLogger.LogEnd("SmartDocsRepository", "UpdateSectionProperties");
            return WAStatusCode.OperationFailed;
        }

        /// <summary>
        /// Splits the list.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="locations">The locations.</param>
        /// <param name="nSize">Size of the n.</param>
        /// <returns></returns>
        public static IEnumerable<List<T>> SplitList<T>(List<T> locations, int nSize = 100)
        {
            // Yields the list lazily in slices of nSize, so nSize must be positive. For 250 items
            // and the default of 100, the slices have 100, 100 and 50 items.
            for (int i = 0; i < locations.Count; i += nSize)
            {
                yield return locations.GetRange(i, Math.Min(nSize, locations.Count - i));
            }
        }

        /// <summary>
        /// Removes the section.
        /// </summary>
        /// <param name="sectionForRemoveUniqueIds">The section for remove unique ids.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="displayPropertiesKey">The display properties key.</param>
        /// <param name="tzoffset">The tzoffset.</param>
        /// <returns></returns>
        public SmartDocsResult RemoveSection(string sectionForRemoveUniqueIds, string filePath, string displayPropertiesKey, float tzoffset)
        {
            DebugLogger.LogStart("SmartDocsRepository", "RemoveSection");
            long ticks = DateTime.Now.Ticks;
            SmartDocsResult smartDocsResult = new SmartDocsResult();

            try
            {
                // If the file cannot be loaded, or the removal reports no change, an empty result
                // is returned and the file is not checked in.
                SmartDocsFile smartDocsFile = GetSmartDocFileModel(filePath, false);
                if (smartDocsFile != null)
                {
                    SmartDocsMetaInfoCollection removedSections = new SmartDocsMetaInfoCollection();
                    SmartDocsMetaInfoCollection updatedSiblings = new SmartDocsMetaInfoCollection();

                    // The removal edits smartDocsFile in place and fills removedSections and
                    // updatedSiblings, which this method does not use afterwards.
                    if (RemoveSectionIntoDocument(smartDocsFile, sectionForRemoveUniqueIds, ref removedSections, ref updatedSiblings))
                    {
                        string redisId = string.Empty;
                        bool metaInfoUpdated = false;
                        bool isWiTypeChanged = false;

                        // Rebuilds the flat section list from the updated tree and caches its
                        // display properties. redisId receives the new cache key, which is
                        // returned to the caller.
                        SmartDocsSectionCollection smartDocsSectionCollection = GetSmartDocsSectionFlatCollection(smartDocsFile.SmartDocsMetaInfo, smartDocsFile.Template, ref redisId, ref metaInfoUpdated,
                            ref isWiTypeChanged, cacheDisplayProperties: true, tzoffset: tzoffset);

                        smartDocsResult.SmartDocsSectionCollection = smartDocsSectionCollection;
                        smartDocsResult.SmartdocDisplayPropertiesRedisKey = redisId;

                        // The file is checked in only after the flat collection has been rebuilt
                        // from the changed tree.
                        CheckInSmartDocsFile(smartDocsFile, filePath, false);

                        // The caller's old display properties key is removed from the cache, since
                        // the new key from redisId replaces it.
                        removeDisplayPropFromRedis(displayPropertiesKey);

                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the result may be empty or only partly
                // filled.
                DebugLogger.LogError(ex);
            }

            ticks = DateTime.Now.Ticks - ticks;
            DebugLogger.LogInfo("***Time taken to perform Remove section: " +
                new DateTime(ticks).Minute.ToString() + "mins and " +
                new DateTime(ticks).Second.ToString() + "secs and " +
                new DateTime(ticks).Millisecond.ToString() + " milliseconds.");

            DebugLogger.LogEnd("SmartDocsRepository", "RemoveSection");
            return smartDocsResult;
        }
    }
}
