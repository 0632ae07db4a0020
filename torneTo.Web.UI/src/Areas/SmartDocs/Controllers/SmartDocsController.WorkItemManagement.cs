/*
 * Supplies the SmartDocs controller's side of a set of hook contracts: template saving, copy
 * completion, work item create, link, query and publish operations, and title search. Most
 * Before/After hooks only log and return a Success result with no payload, so they leave the
 * operation around them unchanged. Template preparation rewrites the serialized file before it is
 * stored. The copy hook and the search both work on the shared SmartDocsFolderAndFileCollection
 * property, and two link hooks pass linked work item models through SetColorCodeValue. Search
 * fills that property from a cached background job result when it is still null, so later calls
 * can reuse it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.Utilities;
using Newtonsoft.Json;

namespace torneTo.Web.UI.Areas.SmartDocs.Controllers
{
    public partial class SmartDocsController : BaseController, IFileManagement, ISearchableComponent, IWIManagment, ICountableComponent,
        IJobManagement, ISmartReportGenerator, IBaselineComponent, ISaveAsTemplateComponent, IVersionable, ICopyable, IRollbackable
    {
        #region [ ISaveAsTemplate implementation ]

        /// <summary>
        /// Turns serialized SmartDocs file JSON into the content to be saved as a template: it
        /// drops the meta info, settles the template GUID and returns the re-serialized JSON as the
        /// result data. Null or empty input is passed straight back as Success. Any failure while
        /// reading or rewriting the JSON yields Failed with the exception message instead of
        /// throwing.
        /// </summary>
        public OperationResult BeforeSaveFileAsTemplate(string fileContent, bool overrideTemplate)
        {
            // Starts as Failed, but every branch below replaces it, so the caller gets the
            // rewritten content, the untouched input or the error message.
            var result = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogDebug("SmartDocsController.BeforeSaveFileAsTemplate(): Start");
            if (!String.IsNullOrEmpty(fileContent))
            {
                try
                {
                    // A JSON literal null deserializes to a null object, and a file without a
                    // Template object leaves Template null; both fail on the member access below
                    // and land in the catch as Failed.
                    var scDocsFile = JsonConvert.DeserializeObject<SmartDocsFile>(fileContent);
                    // Meta info is set to null so it is not written into the template JSON
                    // produced below.
                    scDocsFile.SmartDocsMetaInfo = null;
                    // With overrideTemplate the existing GUID is kept as is, and a new one is
                    // generated only when the file has none. Example: a TemplateGuid of "abc"
                    // stays "abc", while an empty or null TemplateGuid gets a fresh GUID.
                    if (overrideTemplate)
                    {
                        if (string.IsNullOrEmpty(scDocsFile.Template.TemplateGuid))
                        {
                            scDocsFile.Template.TemplateGuid = System.Guid.NewGuid().ToString();
                        }
                    }
                    else
                    {
                        // Without override a new GUID always replaces whatever the file carried,
                        // so the saved template gets an identity distinct from its source even
                        // when the source already had a GUID.
                        scDocsFile.Template.TemplateGuid = System.Guid.NewGuid().ToString();
                    }

                    // The result carries this indented, rewritten string as its data, not the
                    // input text.
                    var fileContentWithoutMetaInfo = JsonConvert.SerializeObject(scDocsFile, Formatting.Indented);
                    result = new OperationResult(OperationStatusTypes.Success, fileContentWithoutMetaInfo);
                    // The telemetry event is sent through Application Insights only after
                    // serialization has succeeded, so failed or empty saves are not counted.
                    MvcApplication.AppInsights.TrackEvent("SmartDocDesigner", new Dictionary<string, string> { { "Module", "Save SmartDocDesigner Template" } });
                }
                catch (Exception ex)
                {
                    // Exceptions from deserialization, a missing Template or serialization become
                    // a Failed result carrying ex.Message and are logged, so nothing propagates to
                    // the caller.
                    result = new OperationResult(OperationStatusTypes.Failed, ex.Message);
                    DebugLogger.LogError(ex);
                }
            }
            else
            {
                // Empty or null content is returned unchanged with Success, skipping
                // deserialization, the GUID step and telemetry.
                result = new OperationResult(OperationStatusTypes.Success, fileContent);
            }

            DebugLogger.LogDebug("SmartDocsController.BeforeSaveFileAsTemplate(): End");
            return result;
        }

        /// <summary>
        /// Post-save hook with no work to do; it only reports Success.
        /// </summary>
        public OperationResult AfterSaveFileAsTemplate()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        #endregion

        /// <summary>
        /// Reports Success without reading or changing any session or collection state for the
        /// given id.
        /// </summary>
        public OperationResult DeleteScItemFromSession(string workItemId)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        /// <summary>
        /// Applies the outcome of a copy to the folder and file collection by handing it, with the
        /// SmartDocs session key, to AfterCopyOperationCommpleted and returning that helper's
        /// result. Errors are caught and reported as Failed with the exception message.
        /// </summary>
        public OperationResult AfterCopyCompleted(string data, string result)
        {
            DebugLogger.LogDebug("SmartDocsController.AfterCopyCompleted(): Start");

            var opResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // The property is read once into a local, so the helper works on that one instance
                // and the same instance is written back afterwards.
                var scItemCollection = SmartDocsFolderAndFileCollection;

                opResult = AfterCopyOperationCommpleted(data, result, SESSION_SMARTDOCS_FOLDER_AND_FILE_SESSION,
                    scItemCollection);
                // Writing back through the property runs its setter after the helper has finished;
                // when the helper throws, this line is skipped and the property is not reassigned.
                SmartDocsFolderAndFileCollection = scItemCollection;
            }
            catch (Exception ex)
            {
                // On failure the original copy data is wrapped in a JsonResult from the base
                // controller and returned as the result data, with the exception text in Message.
                var js = base.Json(data);
                opResult = new OperationResult(OperationStatusTypes.Failed, js)
                {
                    Message = ex.Message
                };
            }
            DebugLogger.LogDebug("SmartDocsController.AfterCopyCompleted(): End");
            return opResult;
        }
        /// <summary>
        /// Returns a Failed result with no content on every call; no blank template content is
        /// built here.
        /// </summary>
        public OperationResult GetBlankTemplateFileContent()
        {
            DebugLogger.LogDebug("SmartDocsController.GetBlankTemplateFileContent(): Start");
            var result = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogDebug("SmartDocsController.GetBlankTemplateFileContent(): End");
            return result;
        }

        /// <summary>
        /// Like most Before/After work item hooks below, this only logs start and end and returns
        /// Success with no data; the wiType, wiTitle and customData arguments are not read.
        /// </summary>
        public OperationResult BeforeCreateWorkItem(string wiType, string wiTitle, string customData)
        {
            DebugLogger.LogDebug("SmartDocsController.BeforeCreateWorkItem() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);

            DebugLogger.LogDebug("SmartDocsController.BeforeCreateWorkItem() :: End");
            return result;
        }
 
        public OperationResult AfterCreateWorkItem(WorkItemInfo workItemInfo, string customData)
        {
            DebugLogger.LogDebug("SmartDocsController.AfterCreateWorkItem() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.AfterCreateWorkItem() :: End");
            return result;
        }

        /// <summary>
        /// The mapping variants of the create hooks return Success directly, without logging.
        /// </summary>
        public OperationResult BeforeCreateWorkItemFromWorkItemMapping(string wiType, string wiTitle, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterCreateWorkItemFromWorkItemMapping(WorkItemInfo workItemInfo, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeCreateLinkedWorkItem(string wiType, string wiTitle, string linkType, string workitemId)
        {
            DebugLogger.LogDebug("SmartDocsController.BeforeCreateLinkedWorkItem() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforeCreateLinkedWorkItem() :: End");
            return result;
        }

        /// <summary>
        /// Receives the ids, link type, work item info and link collection but returns Success
        /// without using any of them.
        /// </summary>
        public OperationResult AfterCreateLinkedWorkItem(string wId, string linkedWid, string linkType, WorkItemInfo workItemInfo, LinkInfoCollection linkInfoCollection)
        {
            DebugLogger.LogDebug("SmartDocsController.AfterCreateLinkedWorkItem() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.AfterCreateLinkedWorkItem() :: End");
            return result;
        }

        public OperationResult BeforeCreateLinkToExistingWorkItem(List<int> workitemIds, string workitemId)
        {
            DebugLogger.LogDebug("SmartDocsController.BeforeCreateLinkToExistingWorkItem() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforeCreateLinkToExistingWorkItem() :: End");
            return result;
        }

        /// <summary>
        /// Adjusts the linked work items in place rather than building new ones: each item gets the
        /// requested link type and is then passed through SetColorCodeValue. The returned result
        /// carries no data, so the caller sees the changes only through the collection instance it
        /// passed in.
        /// </summary>
        public OperationResult AfterCreateLinkToExistingWorkItem(LinkedWorkItemCollectionModel workItemCollection, string linkType, string wId)
        {
            DebugLogger.LogDebug("SmartDocsController.AfterCreateLinkToExistingWorkItem() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            // A null collection is skipped and still yields Success; an empty one simply runs no
            // iterations.
            if (workItemCollection != null)
                foreach (var workItem in workItemCollection)
                {
                    workItem.LinkType = linkType;
                    SetColorCodeValue(workItem);
                }
            DebugLogger.LogDebug("SmartDocsController.AfterCreateLinkToExistingWorkItem() :: End");
            return result;
        }

        public OperationResult BeforeDeleteLinkBetweenWorkItems()
        {
            DebugLogger.LogDebug("SmartDocsController.BeforeDeleteLinkBetweenWorkItems() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforeDeleteLinkBetweenWorkItems() :: End");
            return result;
        }

        public OperationResult AfterDeleteLinkBetweenWorkItems(string wId, List<int> linkedWid, string linkType)
        {
            DebugLogger.LogDebug("SmartDocsController.AfterDeleteLinkBetweenWorkItems() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.AfterDeleteLinkBetweenWorkItems() :: End");
            return result;
        }

        public OperationResult BeforeGetAllLinkedWorkItemsWithPage(string wId)
        {
            DebugLogger.LogDebug("SmartDocsController.BeforeGetAllLinkedWorkItemsWithPage() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforeGetAllLinkedWorkItemsWithPage() :: End");
            return result;
        }

        /// <summary>
        /// Converts raw link records into LinkedWorkItemModel objects. The link type comes from the
        /// link itself, while id, title, type, state and revision come from the linked work item
        /// info. The built collection is returned as result data only when both the parameter and
        /// its LinkInfoCollection are non-null; otherwise Success comes back with no data.
        /// </summary>
        public OperationResult AfterGetAllLinkedWorkItemsWithPage(AllLinkInfoParam allLinkInfoParam)
        {
            DebugLogger.LogDebug("SmartDocsController.AfterGetAllLinkedWorkItemsWithPage() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            var linkedWiCollection = new LinkedWorkItemCollectionModel();
            // An empty LinkInfoCollection passes this check and gives Success with an empty
            // collection, unlike the no-data result for a null parameter or null collection.
            if (allLinkInfoParam != null && allLinkInfoParam.LinkInfoCollection != null)
            {
                foreach (var linkInfo in allLinkInfoParam.LinkInfoCollection)
                {
                    // A link whose LinkedWorkItemInfo is null throws here, and this method has no
                    // catch, so the exception reaches the caller.
                    LinkedWorkItemModel linkedWorkItemModel = new LinkedWorkItemModel
                    {
                        WorkItemId = linkInfo.LinkedWorkItemInfo.WorkItemId,
                        WorkItemTitle = linkInfo.LinkedWorkItemInfo.WorkItemTitle,
                        WorkItemType = linkInfo.LinkedWorkItemInfo.WorkItemType,
                        LinkType = linkInfo.LinkType,
                        State = linkInfo.LinkedWorkItemInfo.State,
                        RevisionNumber = linkInfo.LinkedWorkItemInfo.RevisionNumber
                    };
                    // Each model goes through SetColorCodeValue before it is added, the same step
                    // the link-to-existing hook applies to its items.
                    SetColorCodeValue(linkedWorkItemModel);
                    linkedWiCollection.Add(linkedWorkItemModel);
                }
                // The result is rebuilt with the collection as data only after the loop completes,
                // so an exception mid-loop returns nothing rather than a partial list.
                result = new OperationResult(OperationStatusTypes.Success, linkedWiCollection);
            }
            DebugLogger.LogDebug("SmartDocsController.AfterGetAllLinkedWorkItemsWithPage() :: End");
            return result;
        }

        public OperationResult BeforeGetWorkItemByIds(List<int> workItemIds, string customData)
        {
            DebugLogger.LogDebug("SmartDocsController.BeforeGetWorkItemByIds() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforeGetWorkItemByIds() :: End");
            return result;
        }

        /// <summary>
        /// The fetched work items are neither inspected nor changed; the hook is a pass-through
        /// Success.
        /// </summary>
        public OperationResult AfterGetWorkItemByIds(WorkItemInfoCollection workItemCollection, string customdata)
        {
            DebugLogger.LogDebug("SmartDocsController.AfterGetWorkItemByIds() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.AfterGetWorkItemByIds() :: End");
            return result;
        }

        /// <summary>
        /// Like the mapping hooks, the revision hooks return Success directly without logging and
        /// ignore the id and revision lists.
        /// </summary>
        public OperationResult BeforeGetWorkItemByRevisions(List<int> workItemIds, List<int> revisions, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterGetWorkItemByRevisions(WorkItemInfoCollection workItemCollection, string customdata)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeGetWorkItemByTitle(string title)
        {
            DebugLogger.LogDebug("SmartDocsController.BeforeGetWorkItemByTitle() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforeGetWorkItemByTitle() :: End");
            return result;
        }

        public OperationResult AfterGetWorkItemByTitle(WorkItemInfoCollection workItemInfoCollection)
        {
            DebugLogger.LogDebug("SmartDocsController.AfterGetWorkItemByTitle() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.AfterGetWorkItemByTitle() :: End");
            return result;
        }

        public OperationResult BeforeGetWorkItemsByQuery(string queryGuid)
        {
            DebugLogger.LogDebug("SmartDocsController.BeforeGetWorkItemsByQuery() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforeGetWorkItemsByQuery() :: End");
            return result;
        }

        public OperationResult AfterGetWorkItemsByQuery(WorkItemInfoCollection workItemInfoCollection)
        {
            DebugLogger.LogDebug("SmartDocsController.AfterGetWorkItemsByQuery() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.AfterGetWorkItemsByQuery() :: End");
            return result;
        }

        public OperationResult BeforeGetWorkItemsByQueryString(string queryString)
        {
            DebugLogger.LogDebug("SmartDocsController.BeforeGetWorkItemsByQueryString() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforeGetWorkItemsByQueryString() :: End");
            return result;
        }

        public OperationResult AfterGetWorkItemsByQueryString(WorkItemInfoCollection workItemInfoCollection)
        {
            DebugLogger.LogDebug("SmartDocsController.AfterGetWorkItemsByQueryString() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.AfterGetWorkItemsByQueryString() :: End");
            return result;
        }

        public OperationResult BeforeGetWorkItemByCreateDate()
        {
            DebugLogger.LogDebug("SmartDocsController.BeforeGetWorkItemByCreateDate() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforeGetWorkItemByCreateDate() :: End");
            return result;
        }

        public OperationResult AfterGetWorkItemByCreateDate(WorkItemInfoCollection workItemInfoCollection)
        {
            DebugLogger.LogDebug("SmartDocsController.AfterGetWorkItemByCreateDate() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.AfterGetWorkItemByCreateDate() :: End");
            return result;
        }

        public OperationResult BeforeGetWorkItemByRevision()
        {
            DebugLogger.LogDebug("SmartDocsController.BeforeGetWorkItemByRevision() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforeGetWorkItemByRevision() :: End");
            return result;
        }

        public OperationResult AfterGetWorkItemByRevision(WorkItemInfo workItemInfo)
        {
            DebugLogger.LogDebug("SmartDocsController.AfterGetWorkItemByRevision() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.AfterGetWorkItemByRevision() :: End");
            return result;
        }

        /// <summary>
        /// Publishing and test case hooks follow the same log-and-succeed pattern with no payload.
        /// </summary>
        public OperationResult BeforePublishUserStory()
        {
            DebugLogger.LogDebug("SmartDocsController.BeforePublishUserStory() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforePublishUserStory() :: End");
            return result;
        }

        public OperationResult AfterPublishUserStory()
        {
            DebugLogger.LogDebug("SmartDocsController.AfterPublishUserStory() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.AfterPublishUserStory() :: End");
            return result;
        }

        public OperationResult BeforePublishUseCase()
        {
            DebugLogger.LogDebug("SmartDocsController.BeforePublishUseCase() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforePublishUseCase() :: End");
            return result;
        }

        /// <summary>
        /// Receives the published work item info but does not read it.
        /// </summary>
        public OperationResult AfterPublishUseCase(WorkItemInfo workItemInfo)
        {
            DebugLogger.LogDebug("SmartDocsController.AfterPublishUseCase() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.AfterPublishUseCase() :: End");
            return result;
        }

        public OperationResult BeforeCreateTestCase()
        {
            DebugLogger.LogDebug("SmartDocsController.BeforeCreateTestCase() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforeCreateTestCase() :: End");
            return result;
        }

        public OperationResult AfterCreateTestCase()
        {
            DebugLogger.LogDebug("SmartDocsController.AfterCreateTestCase() :: Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.AfterCreateTestCase() :: End");
            return result;
        }

        /// <summary>
        /// The query type, hyperlink and query count hooks take no arguments and return Success
        /// without logging.
        /// </summary>
        public OperationResult BeforeGetWorkitemQueryType()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterGetWorkitemQueryType()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeAddHyperlinkToWorkItem()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterAddHyperlinkToWorkItem()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeGetQueryWorkItemsCount()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterGetQueryWorkItemsCount()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        #region [ ISearchableComponent interface implementation ]
        /// <summary>
        /// Finds up to ten SmartDocs files and folders whose names match the search text, loading
        /// the folder and file collection first if it is not yet in memory. Matches are grouped as
        /// exact, prefix and substring, and each item lands only in the first group it fits. The
        /// body contains no await, so it runs synchronously and returns a completed task. Any
        /// exception is logged and yields an empty collection.
        /// </summary>
        public async Task<SearchItemCollection> SearchByTitle(string searchItem, string searchableComponemtName)
        {
            DebugLogger.LogDebug("SmartDocsController.SearchByTitle() :: Start");

            // Results are copied into returnCollection only at the end of the try block, which is
            // why an exception anywhere earlier leaves it empty.
            var returnCollection = new SearchItemCollection();
            // Three buckets keep the match kinds apart so they can be ordered independently when
            // combined.
            List<SearchItem> equalSearchItemColl = new List<SearchItem>();
            List<SearchItem> startWithSearchItemColl = new List<SearchItem>();
            List<SearchItem> subStringSearchItemColl = new List<SearchItem>();
            try
            {
                // Loading happens only while the collection is null; once set, later searches use
                // it directly.
                if (SmartDocsFolderAndFileCollection == null)
                {
                    // When the job id key for this token is absent, GetSmartDocsFilesAndFolder is
                    // called instead of reading a job result. The null check further down covers
                    // the case where that call leaves the property unset.
                    if (!RedisHelper.KeyExist(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTDOCS_JOB_ID)) 
                    {
                        GetSmartDocsFilesAndFolder();
                    }
                    else
                    {
                        ScItemCollection cacheData = null;
                        // The cached job id is handed to JobManager.WaitWhileSucceeded. Only a
                        // Succeeded state lets the result be read; any other state leaves
                        // cacheData null, so nothing is assigned.
                        if (JobManager.WaitWhileSucceeded(RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTDOCS_JOB_ID)) == JobStates.Succeeded)
                        {
                            // The job result is stored under a different key from the job id.
                            // TypeNameHandling.All makes Json.NET use the type names stored in the
                            // JSON, so items come back as the concrete types recorded there rather
                            // than as the declared element type.
                            cacheData = JsonConvert.DeserializeObject<ScItemCollection>(RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTDOCS_JOB), new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });
                            // Only the job id key is removed after a successful read, so the next
                            // search with a null collection takes the direct-load branch instead
                            // of waiting on the same job again.
                            RedisHelper.RemoveFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTDOCS_JOB_ID);
                        }
                          
                        // A null result, from a job that did not succeed or a null payload, leaves
                        // the property untouched; only a non-null collection is stored.
                        if (cacheData == null)
                            cacheData = new ScItemCollection();
                        else
                            this.SmartDocsFolderAndFileCollection = cacheData;

                    }
                }
                if (SmartDocsFolderAndFileCollection != null)
                {
                    // Items are searched in the order GetFlatCollection returns them, and that
                    // order decides which ten matches are kept.
                    foreach (var scItem in SmartDocsFolderAndFileCollection.GetFlatCollection())
                    {
                        // The exact comparison uses current-culture ignore-case, while the prefix
                        // and substring tests lower-case both strings with the current culture. A
                        // null searchItem, or an item whose Name is null, throws at the ToLower
                        // calls and ends in the catch with an empty result.
                        if (string.Equals(scItem.Name, searchItem, StringComparison.CurrentCultureIgnoreCase))
                        {
                            equalSearchItemColl.Add(GetSearchItem(scItem, searchableComponemtName));
                        }
                        else if (scItem.Name.ToLower().StartsWith(searchItem.ToLower()))
                        {
                            // An empty searchItem matches every non-empty name as a prefix, so the
                            // first ten such items all land in this bucket.
                            startWithSearchItemColl.Add(GetSearchItem(scItem, searchableComponemtName));
                        }
                        else if (scItem.Name.ToLower().Contains(searchItem.ToLower()))
                        {
                            subStringSearchItemColl.Add(GetSearchItem(scItem, searchableComponemtName));
                        }

                        // The cap is checked after each item, so the loop stops as soon as the
                        // tenth match is recorded. Example: with 25 matching items, only the first
                        // ten in flat order are kept and the other fifteen are never examined.
                        if (equalSearchItemColl.Count + startWithSearchItemColl.Count + subStringSearchItemColl.Count > 9)
                        {
                            break;
                        }
                    }
                    // The prefix and substring groups are reversed, so within each the item found
                    // last comes first; exact matches keep their found order.
                    startWithSearchItemColl.Reverse();
                    subStringSearchItemColl.Reverse();
                    //Combine all collection after reversing
                    var sortedSearchCollection = new SearchItemCollection();
                    // The combined order is exact, then substring, then prefix. Example: searching
                    // "plan" over Plan, Plan A, My Plan, Plan B, Old Plan gives Plan, Old Plan, My
                    // Plan, Plan B, Plan A.
                    sortedSearchCollection.AddRange(equalSearchItemColl);
                    sortedSearchCollection.AddRange(subStringSearchItemColl);
                    sortedSearchCollection.AddRange(startWithSearchItemColl);
                    returnCollection.AddRange(sortedSearchCollection);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller gets the same empty collection as
                // for a search with no matches.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("SmartDocsController.SearchByTitle() :: End");
            return returnCollection;
        }
        #endregion
    }
}
