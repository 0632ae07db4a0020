/*
 * Serves baselines to the toolkit's search, count and file-explorer hooks, and supplies fixed
 * results for the file and work-item hook interfaces. Baselines are looked up in AllBaselines,
 * keyed first by account (server URL plus collection) and then by project (project URI plus team
 * name). When that entry is missing, the search and the file-collection paths either start a fresh
 * fetch or wait on a background job whose id is cached in Redis under TokenKey +
 * ALL_BASELINES_JOB_ID, then read the job's serialized collection. GetAllBaselinesJob writes that
 * serialized collection under tokenKey + ALL_BASELINES_JOB with a 24-hour expiry. The
 * folder-explorer hook pair hands BaselineInfoCollection out and stores the populated list back,
 * and GetItemsCount counts through FilesAndFolderCollection.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;

namespace torneTo.Web.UI.RequirementToolKit.Controllers
{
    public partial class BaselineController : BaseController, ISearchableComponent, ICountableComponent, IFileManagement, IWIManagment,
        IJobManagement, ISmartReportGenerator, IProjectConnection,IBaselineComponent, ICopyWorkItem
    {

        #region Commmon Methods For Baseline Inventory
        /// <summary>
        /// Matches searchItem against the names of the current account's and project's baselines,
        /// ignoring case, and sorts each hit into one of three tiers: exact, prefix or substring.
        /// Any exception is logged and the collection gathered so far is returned, which is empty
        /// when the failure comes before the final AddRange. The method contains no await, so it
        /// runs synchronously to completion.
        /// </summary>
        public async Task<SearchItemCollection> SearchByTitle(string searchItem, string searchableComponemtName)
        {
            DebugLogger.LogDebug("BaselineController.SearchByTitle() :: Start");
            SearchItemCollection searchItemCollection = new SearchItemCollection();
            List<SearchItem> searchItems = new List<SearchItem>();
            List<SearchItem> searchRelatedItems = new List<SearchItem>();
            List<SearchItem> searchSimilarItems = new List<SearchItem>();

            // These two strings are the keys into AllBaselines. FilesAndFolderCollection builds
            // them the same way, so both paths read the same entry. With an empty TeamName,
            // projectName is just ProjectUri.
            string acctName = TfsServerURL + "/" + ProjectCollectionName;
            string projectName = ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName);
            try
            {
                // Loading runs only when the nested entry for this account and project is missing.
                if (AllBaselines == null || !AllBaselines.ContainsKey(acctName) || !AllBaselines[acctName].ContainsKey(projectName))
                {
                    // When no background job id is cached, the baselines are fetched directly.
                    // Otherwise the result of the running job is awaited.
                    if (!RedisHelper.KeyExist(this.TokenKey + ALL_BASELINES_JOB_ID))
                    {
                        GetBaselinesInfo();
                    }
                    else
                    {
                        ScItemCollection tempscitemCollection = null;
                        // Only a job that ends in Succeeded has its serialized collection read.
                        // The job id key is then removed, so later calls no longer see a pending
                        // job.
                        if (JobManager.WaitWhileSucceeded(RedisHelper.LoadFromCache(this.TokenKey + ALL_BASELINES_JOB_ID)) == JobStates.Succeeded)
                        {
                            tempscitemCollection = JsonConvert.DeserializeObject<ScItemCollection>(RedisHelper.LoadFromCache(this.TokenKey + ALL_BASELINES_JOB));
                            RedisHelper.RemoveFromCache(this.TokenKey + ALL_BASELINES_JOB_ID);
                        }
                        // Only a non-null result replaces BaselineInfoCollection. A null one
                        // leaves the kept collection as it was.
                        if (tempscitemCollection == null)
                        {
                            tempscitemCollection = new ScItemCollection();
                        }
                        else
                        {
                            BaselineInfoCollection = tempscitemCollection;
                        }
                    }
                }

                // The lookup is repeated after loading. If the entry is still absent, nothing is
                // matched and the result is empty.
                if (AllBaselines != null && AllBaselines.ContainsKey(acctName) && AllBaselines[acctName].ContainsKey(projectName))
                {
                    foreach (ScItem baselineInfo in AllBaselines[acctName][projectName])
                    {
                        // The checks are ordered so that each name lands in exactly one tier. For
                        // the term "rel", a baseline named "Rel" is exact, "Release 2" is prefix
                        // and "Pre-release" is substring.
                        if (string.Equals(baselineInfo.Name, searchItem, StringComparison.CurrentCultureIgnoreCase))
                        {
                            searchItems.Add(GetSearchItem(baselineInfo, searchableComponemtName));
                        }
                        else if (baselineInfo.Name.ToLower().StartsWith(searchItem.ToLower()))
                        {
                            searchRelatedItems.Add(GetSearchItem(baselineInfo, searchableComponemtName));
                        }
                        else if (baselineInfo.Name.ToLower().Contains(searchItem.ToLower()))
                        {
                            searchSimilarItems.Add(GetSearchItem(baselineInfo, searchableComponemtName));
                        }
                        // The total is checked after every baseline, so the scan stops as soon as
                        // ten matches have been collected. The tenth match is kept and the
                        // remaining baselines are not examined.
                        if (searchItems.Count + searchRelatedItems.Count + searchSimilarItems.Count > 9)
                        {
                            break;
                        }
                    }

                    // The prefix and substring tiers are reversed, so within each tier later
                    // baselines come first. The result lists exact matches, then substring
                    // matches, then prefix matches.
                    searchRelatedItems.Reverse();
                    searchSimilarItems.Reverse();

                    SearchItemCollection tempCollection = new SearchItemCollection();
                    tempCollection.AddRange(searchItems);
                    tempCollection.AddRange(searchSimilarItems);
                    tempCollection.AddRange(searchRelatedItems);
                    searchItemCollection.AddRange(tempCollection);
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("BaselineController.SearchByTitle() :: End");
            return searchItemCollection;
        }

        /// <summary>
        /// Maps a baseline to a search hit. Its relative server path serves as both the link and
        /// the id, and the component name becomes the subtitle under the title.
        /// </summary>
        private SearchItem GetSearchItem(ScItem baselineInfo, string searchableComponemtName)
        {
            SearchItem searchItem = new SearchItem()
            {
                ItemUrl = baselineInfo.RelServerPath,
                SubTitle = searchableComponemtName,
                Title = baselineInfo.Name,
                Id = baselineInfo.RelServerPath,
                ImageUrl = "/Content/Icons/baselining.ico"
            };
            return searchItem;
        }

        /// <summary>
        /// From here on, most hooks return a fixed result. Some return Success and others Continue,
        /// and the caller receives exactly that status.
        /// </summary>
        public OperationResult BeforeCreateFile(string fileName, string fileType, string parentPath)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterCreateFile(ScItem scFileItem, string fileType, string parentPath)
        {
            return new OperationResult(OperationStatusTypes.Continue);
        }

        public OperationResult BeforeGetFile()
        {
            return new OperationResult(OperationStatusTypes.Success);

        }

        public OperationResult AfterGetFile()
        {
            return new OperationResult(OperationStatusTypes.Success);

        }

        public OperationResult BeforeEditFile()
        {
            return new OperationResult(OperationStatusTypes.Success);

        }

        public OperationResult AfterEditFile(string fileServerPath, ScItemStatus scItemStatus)
        {
            return new OperationResult(OperationStatusTypes.Success);

        }

        public OperationResult BeforeSaveFile()
        {
            return new OperationResult(OperationStatusTypes.Success);

        }

        public OperationResult AfterSaveFile()
        {
            return new OperationResult(OperationStatusTypes.Success);

        }

        public OperationResult BeforeCheckInFile()
        {
            return new OperationResult(OperationStatusTypes.Success);

        }

        public OperationResult AfterCheckInFile(string fileServerPath, ScItemStatus scItemStatus)
        {
            return new OperationResult(OperationStatusTypes.Success);

        }

        public OperationResult BeforeSilentFileUpdate()
        {
            return new OperationResult(OperationStatusTypes.Success);

        }

        public OperationResult AfterSilentFileUpdate()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Returns the kept BaselineInfoCollection as the result's data with Success. The Continue
        /// result created first is not the one returned.
        /// </summary>
        public OperationResult BeforePopulateFolderExplorer()
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Continue);

            ScItemCollection tempscitemCollection = BaselineInfoCollection;
            return new OperationResult(OperationStatusTypes.Success, tempscitemCollection);
        }

        /// <summary>
        /// Stores the populated list as BaselineInfoCollection and returns Continue. A null
        /// collection leaves the previously kept list unchanged.
        /// </summary>
        public OperationResult AfterPopulateFolderExplorer(ScItemCollection scItemCollection)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Continue);
            if (scItemCollection != null)
            {
                BaselineInfoCollection = scItemCollection;
            }
            return operationResult;
        }

        public OperationResult BeforePopulateDraftExplorer()
        {
            return new OperationResult(OperationStatusTypes.Success);

        }

        public OperationResult AfterPopulateDraftExplorer()
        {
            return new OperationResult(OperationStatusTypes.Success);

        }

        public OperationResult BeforeDiscardCheckout()
        {
            return new OperationResult(OperationStatusTypes.Continue);
        }

        public OperationResult AfterDiscardCheckout(string serverPath, ScItemStatus scItemStatus)
        {
            return new OperationResult(OperationStatusTypes.Continue);
        }

        /// <summary>
        /// Builds the baseline file collection from the same AllBaselines entry that SearchByTitle
        /// uses. When the entry is missing, it fetches synchronously through
        /// FileManagementController or blocks until the cached job finishes. Both calls block the
        /// calling thread.
        /// </summary>
        public ScItemCollection FilesAndFolderCollection
        {
            get
            {
                string acctName = TfsServerURL + "/" + ProjectCollectionName;
                string projectName = ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName);
                if (AllBaselines == null || !AllBaselines.ContainsKey(acctName) || !AllBaselines[acctName].ContainsKey(projectName))
                {
                    // The helper controller shares this controller's ControllerContext, so it runs
                    // with the same request and user.
                    FileManagementController controller = new FileManagementController();
                    string fileType = FileType.Baselining.ToString();
                    controller.ControllerContext = ControllerContext;
                    if (!RedisHelper.KeyExist(this.TokenKey + ALL_BASELINES_JOB_ID))
                    {
                        // Fetched fresh through the file-management controller, which shares this
                        // controller's context. Its AfterPopulateFolderExplorer hook keeps the list
                        // as BaselineInfoCollection.
                        var result = controller.GetFoldersAndFilesCollection(fileType, ComponentName.torneToWebBaseline.ToString(), false, false, false, false, false, "").Result;
                    }
                    else
                    {
                        // Unlike SearchByTitle, this path leaves the job id key in Redis after
                        // reading the job's result.
                        string jobId = RedisHelper.LoadFromCache(this.TokenKey + ALL_BASELINES_JOB_ID);
                        ScItemCollection tempscitemCollection = null;
                        if (JobManager.WaitWhileSucceeded(jobId) == JobStates.Succeeded)
                        {
                            // TypeNameHandling.Objects matches the settings GetAllBaselinesJob
                            // uses to serialize, so the embedded type names are read back when
                            // deserializing.
                            var jsonSerializerSettings = new JsonSerializerSettings
                            {
                                TypeNameHandling = TypeNameHandling.Objects
                            };
                            tempscitemCollection = JsonConvert.DeserializeObject<ScItemCollection>(RedisHelper.LoadFromCache(this.TokenKey + ALL_BASELINES_JOB), jsonSerializerSettings);
                        }
                        // A null result is replaced by an empty local collection without touching
                        // BaselineInfoCollection. Only a real result is kept.
                        if (tempscitemCollection == null)
                        {
                            tempscitemCollection = new ScItemCollection();
                        }
                        else
                        {
                            BaselineInfoCollection = tempscitemCollection;
                        }
                    }
                }
                // Without an entry under this account and project, the list is the one kept as
                // BaselineInfoCollection (under its own key); an empty collection when none is kept.
                if (AllBaselines != null && AllBaselines.ContainsKey(acctName) && AllBaselines[acctName].ContainsKey(projectName))
                {
                    // Both branches pass the "All" argument to GetFileCollection. They differ only
                    // in which source collection is used.
                    return GetFileCollection(AllBaselines[acctName][projectName], "All");
                }
                else
                {
                    return GetFileCollection(BaselineInfoCollection, "All");
                }
            }
        }

        public OperationResult BeforeAddNewFolder()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Records the new folder under its server path through AddScitemInSession, then returns
        /// Success with a confirmation message.
        /// </summary>
        public OperationResult AfterAddNewFolder(ScItem folder, string folderServerPath, ScItemType type)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            AddScitemInSession(folder, folderServerPath);
            operationResult.Message = "Folder created successfully";
            return operationResult;
        }

        /// <summary>
        /// Passes fileContent back unchanged as the result data.
        /// </summary>
        public OperationResult BeforeSaveFileAsTemplate(string fileContent, bool overrideTemplate)
        {
            return new OperationResult(OperationStatusTypes.Success, fileContent);
        }

        public OperationResult AfterSaveFileAsTemplate()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult DeleteScItemFromSession(string workItemId)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterCopyCompleted(string data, string result)
        {
            return new OperationResult(OperationStatusTypes.Success);

        }

        /// <summary>
        /// The blank template content is an empty JSON object.
        /// </summary>
        public OperationResult GetBlankTemplateFileContent()
        {
            string json = "{}";
            return new OperationResult(OperationStatusTypes.Success, json);
        }

        public OperationResult BeforeCreateWorkItem(string wiType, string wiTitle, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterCreateWorkItem(WorkItemInfo workItemInfo, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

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
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterCreateLinkedWorkItem(string wId, string linkedWid, string linkType, WorkItemInfo workItemInfo, LinkInfoCollection linkInfoCollection)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeCreateLinkToExistingWorkItem(List<int> workitemIds, string workitemId)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Does no work beyond the debug logging and always returns Success.
        /// </summary>
        public OperationResult AfterCreateLinkToExistingWorkItem(LinkedWorkItemCollectionModel workItemCollection,
            string linkType, string wId)
        {
            DebugLogger.LogDebug("TraceabilityController.AfterCreateLinkToExistingWorkItem: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("TraceabilityController.AfterCreateLinkToExistingWorkItem: End");
            return operationResult;
        }

        public OperationResult BeforeDeleteLinkBetweenWorkItems()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Logs start and end only, and returns Success whatever the link arguments are.
        /// </summary>
        public OperationResult AfterDeleteLinkBetweenWorkItems(string wId, List<int> linkedWid, string linkType)
        {
            DebugLogger.LogDebug("TraceabilityController.AfterDeleteLinkBetweenWorkItems: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("TraceabilityController.AfterDeleteLinkBetweenWorkItems: End");
            return operationResult;
        }

        public OperationResult BeforeGetAllLinkedWorkItemsWithPage(string wId)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterGetAllLinkedWorkItemsWithPage(AllLinkInfoParam allLinkInfoParam)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeGetWorkItemByIds(List<int> workItemIds, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// The hooks that run after a lookup by ids, by title, by query or by create date feed
        /// their results to UpdateFoundWorkItemsCollection. The lookups by revisions, by query
        /// string and by single revision do not.
        /// </summary>
        public OperationResult AfterGetWorkItemByIds(WorkItemInfoCollection workItemCollection, string customdata)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            UpdateFoundWorkItemsCollection(workItemCollection);
            return operationResult;
        }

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
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterGetWorkItemByTitle(WorkItemInfoCollection workItemInfoCollection)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            UpdateFoundWorkItemsCollection(workItemInfoCollection);
            return operationResult;
        }

        public OperationResult BeforeGetWorkItemsByQuery(string queryGuid)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterGetWorkItemsByQuery(WorkItemInfoCollection workItemInfoCollection)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            UpdateFoundWorkItemsCollection(workItemInfoCollection);
            return operationResult;
        }

        /// <summary>
        /// Accepts any query string and returns Success, whatever its content.
        /// </summary>
        public OperationResult BeforeGetWorkItemsByQueryString(string queryString)
        {

            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterGetWorkItemsByQueryString(WorkItemInfoCollection workItemInfoCollection)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeGetWorkItemByCreateDate()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterGetWorkItemByCreateDate(WorkItemInfoCollection workItemInfoCollection)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            UpdateFoundWorkItemsCollection(workItemInfoCollection);
            return operationResult;
        }

        public OperationResult BeforeGetWorkItemByRevision()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterGetWorkItemByRevision(WorkItemInfo workItemInfo)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// The new modifier hides an inherited member with the same signature. A call made through
        /// a BaseController-typed reference therefore runs the inherited version, not this one. The
        /// same holds for the other hooks marked new below.
        /// </summary>
        public new OperationResult BeforePublishUserStory()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public new OperationResult AfterPublishUserStory()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public new OperationResult BeforePublishUseCase()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public new OperationResult AfterPublishUseCase(WorkItemInfo workItemInfo)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public new OperationResult BeforeCreateTestCase()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public new OperationResult AfterCreateTestCase()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public new OperationResult BeforeGetWorkitemQueryType()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public new OperationResult AfterGetWorkitemQueryType()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// The hyperlink hooks return Success and leave the work item untouched.
        /// </summary>
        public OperationResult BeforeAddHyperlinkToWorkItem()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterAddHyperlinkToWorkItem()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        #endregion

        /// <summary>
        /// Runs the count on a Task.Factory.StartNew task. It reads FilesAndFolderCollection there,
        /// which may block on a fetch or a job wait, and reports the number of items that
        /// GetFileCollection returned.
        /// </summary>
        public async Task<CountableComponentResult> GetItemsCount(string customData)
        {
            return await Task<CountableComponentResult>.Factory.StartNew(() =>
            {
                DebugLogger.LogDebug("BaselineController.GetItemsCount() :: Start");
                CountableComponentResult countableComponentResult = new CountableComponentResult();
                ScItemCollection scItemCollection = FilesAndFolderCollection;
                countableComponentResult.Count = scItemCollection.Count;
                DebugLogger.LogDebug("BaselineController.GetItemsCount() :: End");
                return countableComponentResult;
            });
        }

        /// <summary>
        /// Builds the whole baseline folder hierarchy through a FileManagementController that
        /// shares this controller's context. It serializes the result with embedded type names and
        /// caches it under tokenKey + ALL_BASELINES_JOB for 24 hours. On an exception the error is
        /// logged and nothing is cached.
        /// </summary>
        public void GetAllBaselinesJob(string fileType, string tokenKey)
        {
            DebugLogger.LogDebug("BaselineController.GetAllBaselinesJob() : Start");
            var Start = DateTime.Now.Ticks;

            try
            {
                ScItemCollection baselines = new ScItemCollection();
                FileManagementController controller = new FileManagementController();
                controller.ControllerContext = this.ControllerContext;
                // Blocks on Result until the hierarchy task finishes.
                baselines = controller.GetAllFolderExplorerHierarchyTask(fileType, tokenKey, true, false, false, false, "").Result;
                var jsonSerializerSettings = new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Objects
                };
                RedisHelper.SaveInCache(tokenKey + ALL_BASELINES_JOB, JsonConvert.SerializeObject(baselines, jsonSerializerSettings), TimeSpan.FromHours(24));
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            // The elapsed ticks are wrapped in a DateTime only to read its minute, second and
            // millisecond parts. For example, 755,000,000 ticks (75.5 seconds) is logged as 1 min
            // 15 secs 500 millisec. Whole hours are not printed, so a run of 61 minutes reads as 1
            // min.
            Start = DateTime.Now.Ticks - Start;
            var timeTaken = new DateTime(Start);
            var timeElapsed = "Time taken to GetAllBaselinesJob is: " + timeTaken.Minute + " mins " + timeTaken.Second + " secs " + timeTaken.Millisecond + " millisec.";
            DebugLogger.LogInfo(timeElapsed);
            DebugLogger.LogDebug("BaselineController.GetAllBaselinesJob() : End");

        }

    }
}
