/*
 * Private helpers of ProjectRepository that build a project-id search filter, walk child links of
 * work items into a nested parameter tree, load work items by id and revision, save elements in
 * parallel batches of 100, and flatten id lists from nested report params and source-control
 * folders. GetLinksHierarchyRecursive drives the tree walk: it loads items through
 * GetWorkItemsTask, gets each item's child links through GetWorkItemLinkInfoCollection and
 * ConvertWorkItemLinksToLinkInfoCollection, and recurses on them. All levels of that walk share
 * one StringBuilder of visited ids and one level counter. Several helpers append into lists the
 * caller passes in instead of returning new ones.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Mongo;
using torneTo.Web.Persistence;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace torneTo.BAL
{
    /// <summary>
    /// Class for handling Project related database requests
    /// </summary>
    public partial class ProjectRepository
    {
        #region methods

        /// <summary>
        /// Method to prepare search param to configure seach path for project
        /// </summary>
        /// <param name="projectId">Id of the project</param>
        /// <returns>Search param to get project details</returns>
        private List<ISearchPart> GetSearchPathProjectConfigureParams(Guid projectId)
        {
            #region log start

            DebugLogger.LogStart("ProjectRepository",
              "GetSearchPathProjectConfigureParams");

            #endregion

            // The filter holds a single equality condition on projectId, with its value typed as
            // Guid.
            List<ISearchPart> arrSearchParam = new List<ISearchPart>();
            arrSearchParam.Add(new SearchParam { Name = "projectId", Operator = OperatorInParam.Equals, Value = projectId, TypeofValue = typeof(Guid) });


            #region log end

            DebugLogger.LogEnd("ProjectRepository",
                "GetSearchPathProjectConfigureParams");

            #endregion

            return arrSearchParam;
        }

        /// <summary>
        /// Recursive method to traverse the link hierarchy
        /// </summary>
        /// <param name="linkedIds">array of work item ids</param>
        /// <param name="parentParam">Get parameter for parent work item</param>
        /// <param name="levelCount">Count of total levels</param>
        private void GetLinksHierarchyRecursive(int[] linkedIds, int[] linkedRevisions, WorkItemInfoCollection workItemInfos, GetWorkItemParameters parentParam, ref int levelCount,int parentId, StringBuilder cateredIds, DateTime fileCreationTime, string module)
        {
            // Recursion stops once the level counter passes 8. The counter goes up before each
            // child recurses and down after it, so the cap is on depth along the current branch.
            if (levelCount > 8)
            {
                return;
            }

            // Child parameters found at this level; at the end they become the parent's
            // ListForGetWorkItem, replacing whatever list it held before.
            ReportWorkItemParametersCollection workItemParamCollection = new ReportWorkItemParametersCollection();
            
            GetWorkItemParameters childWorkItemParam = null;
            // Result blocks the current thread until the fetch completes, so the whole walk runs
            // synchronously.
            IServerElementBase[] tmpWorkItemDetailsColl = GetWorkItemsTask(linkedIds, linkedRevisions).Result.Cast<IServerElementBase>().ToArray();

            foreach (IServerElement tempWorkItem in tmpWorkItemDetailsColl)
            {
                if (tempWorkItem != null)
                {
                    // Visited check: splitting the dash-joined string and matching whole entries
                    // keeps id 12 from matching "123"; for "5-12-" the split gives 5, 12 and an
                    // empty entry, so 12 is skipped and 1 is not.
                    string cateringIdsAsString = cateredIds.ToString();
                    if (!cateringIdsAsString.Split('-').Contains(tempWorkItem.Id.ToString()))
                    {
                        childWorkItemParam = new GetWorkItemParameters();
                        childWorkItemParam.WorkItemId = tempWorkItem.Id.ToString();
                        childWorkItemParam.RevisionId = tempWorkItem.Revision.ToString();
                        // The id is recorded before recursing, so a link cycle that leads back to
                        // this item stops here instead of looping.
                        cateredIds.Append(tempWorkItem.Id.ToString()).Append("-");
                        workItemParamCollection.Add(childWorkItemParam);
                        int[] updatedWorkItemIds = null;
                        int[] updatedWorkItemRevisionIds = null;

                        List<LinkInfo> childIdCollection = GetWorkItemLinkInfoCollection(tempWorkItem, fileCreationTime, module);
                        if (childIdCollection.Count > 0)
                        {
                            // Each qualifying link takes two slots, so the arrays are twice the
                            // link count; slots left over when links are filtered out stay 0, e.g.
                            // 3 links with 1 qualifying give 6 entries ending in four zeros.
                            updatedWorkItemIds = new int[childIdCollection.Count * 2];
                            updatedWorkItemRevisionIds = new int[childIdCollection.Count * 2];
                            int index = 0;
                            for (int childIndex = 0; childIndex < childIdCollection.Count; childIndex++)
                            {
                                LinkInfo link = childIdCollection[childIndex];
                                // Links back to the item we came from are skipped, as are targets
                                // absent from workItemInfos; the Find below uses the same
                                // predicate, so it finds a match.
                                if (link.RelatedWorkItemId != parentId && workItemInfos.Exists(item => item.WorkItemId == link.RelatedWorkItemId))
                                {
                                    updatedWorkItemIds[index] = link.RelatedWorkItemId;
                                    WorkItemInfo workItem = workItemInfos.Find(item => item.WorkItemId == link.RelatedWorkItemId);
                                    updatedWorkItemRevisionIds[index] = workItem.RevisionNumber;
                                    index++;
                                    // The same target is queued a second time with the next
                                    // revision number, so both revisions are fetched in the child
                                    // call.
                                    updatedWorkItemIds[index] = link.RelatedWorkItemId;
                                    updatedWorkItemRevisionIds[index] = workItem.RevisionNumber + 1;
                                    index++;
                                }
                            }
                        }

                        // The length check is true whenever the item had any child link, even if
                        // none passed the filter above.
                        if ((updatedWorkItemIds != null) && updatedWorkItemIds.Length > 0)
                        {
                            // levelCount is shared by reference; raising it before the call and
                            // lowering it after keeps it equal to the current branch depth for the
                            // cap at the top.
                            levelCount += 1;
                            // childWorkItemParam is passed as the parent, so the recursive call
                            // fills its ListForGetWorkItem, nesting the tree one level deeper.
                            GetLinksHierarchyRecursive(updatedWorkItemIds, updatedWorkItemRevisionIds, workItemInfos, childWorkItemParam, ref levelCount, tempWorkItem.Id, cateredIds, fileCreationTime, module);
                            levelCount -= 1;
                        }
                    }
                }
            }

            parentParam.ListForGetWorkItem = workItemParamCollection;
        }

        /// <summary>
        /// Remove the root object from the colleciton
        /// </summary>
        /// <param name="cateredIds">List of cateroed Ids</param>
        /// <param name="paramCollection">Work item collection</param>
        private void DeleteRootObject(string cateredIds, ReportWorkItemParametersCollection paramCollection)
        {
            // Only top-level entries are inspected; nested lists are left as they are.
            foreach (GetWorkItemParameters param in paramCollection)
            {
                // RemoveEmptyEntries drops the empty piece after the trailing dash; the split
                // gives the same result for every entry.
                string[] arrayOfString = cateredIds.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                // An entry qualifies when it has no children, whether its list is null or empty; a
                // matching entry stays in the collection with blank ids and a null list rather
                // than being removed.
                if ((param.ListForGetWorkItem != null && param.ListForGetWorkItem.Count == 0)
                    || param.ListForGetWorkItem == null)
                {
                    if (arrayOfString.Contains(param.WorkItemId))
                    {
                        param.WorkItemId = string.Empty;
                        param.RevisionId = string.Empty;
                        param.ListForGetWorkItem = null;
                    }
                }
            }
        }

        /// <summary>
        /// The result is Success with a list of the loaded elements, or Failed carrying the
        /// exception when anything throws, such as a revision list shorter than the id list.
        /// </summary>
        private OperationResult GetCoreWorkItems(List<int> workItemIds, List<int> workItemRevIds = null)
        {
            OperationResult opResult = new OperationResult(OperationStatusTypes.Failed, null);
            try
            {
                List<object> workItemDetails = new List<object>();
                
                List<IServerElement> elements = new List<IServerElement>();
                if (workItemRevIds == null)
                {
                    // Without revisions, all ids go to the server in one bulk call; elements that
                    // are not IServerElement become null in the list.
                    IServerElementBase[] serverElements = mPersistenceServer.ServerElements.Get(workItemIds.ToArray(), true, true, true, null, true, true);

                    for (int i = 0; i < serverElements.Length; i++)
                    {
                        elements.Add(serverElements[i] as IServerElement);
                    }
                }
                else
                {
                    // With revisions, the two lists are read in step by index.
                    for (int i = 0; i < workItemIds.Count; i++)
                    {
                        var wiId = workItemIds[i];
                        // Non-positive ids add nothing, so in this branch the result list can be
                        // shorter than the input and no longer lines up with it.
                        if (wiId <= 0)
                            continue;

                        var wiRevId = workItemRevIds[i];
                        IServerElement serverElement = null;
                        // A positive revision fetches that exact revision; zero or negative falls
                        // back to a single-id bulk fetch.
                        if (wiRevId > 0)
                            serverElement = mPersistenceServer.ServerElements.Get(wiId, wiRevId, true, true) as IServerElement;
                        else
                        {
                            var wiArray = mPersistenceServer.ServerElements.Get(new[] { wiId }, true, true, true, null, true, true);
                            if (wiArray != null)
                                serverElement = wiArray[0] as IServerElement;
                        }
                        elements.Add(serverElement);
                    }
                }

                IServerElementBase[] serverElementBases = elements.ToArray();

               if (serverElementBases != null)
                {
                    foreach (IServerElement element in elements)
                    {
                        workItemDetails.Add(element);
                    }
                }

                opResult = new OperationResult(OperationStatusTypes.Success, workItemDetails);
            }
            catch (Exception ex)
            {
                opResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            return opResult;
        }


        /// <summary>
        /// Method to get work item link collection
        /// </summary>
        /// <param name="workItem">workitem param</param>
        /// <returns></returns>
        private List<LinkInfo> GetWorkItemLinkInfoCollection(IServerElement workItem, DateTime fileCreationTime, string module)
        {
            // DateTime.MaxValue means "now": current links are read; any other time reads the link
            // history so the state at that time can be rebuilt.
            IServerElementLinkCollection workItemLinksColl = null;
            if (fileCreationTime == DateTime.MaxValue)
            {
                workItemLinksColl = workItem.WorkItemLinks;
            }
            else
            {
                workItemLinksColl = workItem.WorkItemHisotry;
            }

            return ConvertWorkItemLinksToLinkInfoCollection(workItemLinksColl, fileCreationTime, module);
        }

        /// <summary>
        /// Method to convert from Workitem collection to link coll
        /// </summary>
        /// <param name="linkCollection">collection of work item links</param>
        /// <returns></returns>
        private List<LinkInfo> ConvertWorkItemLinksToLinkInfoCollection(IServerElementLinkCollection linkCollection, DateTime fileCreationTime, string module)
        {
            List<LinkInfo> linkInfos = new List<LinkInfo>();
            IServerElementLink link = null;
            
            for (int linkIndex = 0; linkIndex < linkCollection.Count; linkIndex++)
            {
                link = linkCollection[linkIndex];
                // Only links named "child", compared case-insensitively, are kept; other link
                // types are ignored.
                if (link != null && link.Name.ToLower().Equals("child"))
                {
                    int added = 0;
                    if (fileCreationTime == DateTime.MaxValue)
                    {
                        added = DateTime.Compare(link.AddedDateUtc, fileCreationTime);
                    }
                    else
                    {
                        added = DateTime.Compare(link.AddedDateUtc, fileCreationTime.AddMinutes(3));
                    }

                    // In current mode a link is kept only when RemovedBy equals the literal below;
                    // every other link is skipped.
                    if (fileCreationTime == DateTime.MaxValue)
                    {
                        if (link.RemovedBy != "TFS Everyone")
                            continue;
                    }
                    else
                    {
                        // In history mode a link is kept when it was added no more than 3 minutes
                        // after the file time and removed after it; for a 10:00 file, added 10:02
                        // and removed 11:00 is kept, while added 10:04 or removed 09:59 is
                        // skipped.
                        if (added > 0 || link.RemovedDateUTc <= fileCreationTime)
                            continue;
                    }

                    LinkInfo info = new LinkInfo();
                    info.LinkType = link.Name;
                    info.RelatedWorkItemId = link.TargetId;
                    linkInfos.Add(info);
                }
            }
            return linkInfos;
        }

        /// <summary>
        /// An empty input creates no tasks and returns an empty list.
        /// </summary>
        private List<OperationResult> SaveBatchInChunks(List<IServerElement> serverElements, bool shouldGetUpdateId = true)
        {
            List<OperationResult> operationResults = new List<OperationResult>();
            List<List<IServerElement>> listOfServerElements = new List<List<IServerElement>>();

            int batchSize = 100;
            int totalItems = serverElements.Count;

            // Splits into chunks of at most 100; 250 elements give chunks of 100, 100 and 50.
            for (int i = 0; i < totalItems; i += batchSize)
            {
                // Add the chunk of work items to the list
                listOfServerElements.Add(serverElements.GetRange(i, Math.Min(batchSize, serverElements.Count - i)));
            }


            List<Task<OperationResult[]>> tasks = new List<Task<OperationResult[]>>();
            foreach (var serverElementsToSave in listOfServerElements)
            {
                // Each task captures its own chunk, since a foreach variable is new on every
                // iteration; every task starts at once, so all chunks save concurrently.
                Task<OperationResult[]> tempTask = new Task<OperationResult[]>(() =>
                {
                    return mPersistenceServer.ServerElements.BatchSave(serverElementsToSave, shouldGetUpdateId);
                });
                tempTask.Start();
                tasks.Add(tempTask);
            }

            Task[] taskArray = tasks.ToArray();
            // Blocks until every chunk finishes; if any save throws, WaitAll raises an
            // AggregateException out of this method.
            Task.WaitAll(taskArray);

            // Results are concatenated in chunk order, not completion order, so they follow the
            // order of the input elements.
            foreach (Task<OperationResult[]> task in tasks)
            {
                operationResults.AddRange(task.Result);
            }

            return operationResults;
        }

        /// <summary>
        /// Method to collect work item and revision ids from smart report params
        /// </summary>
        /// <param name="workItemDetailCollection">smart report params</param>
        /// <param name="ids">list receiving the work item ids</param>
        /// <param name="revIds">list receiving the revision ids</param>
        private void GetWorkItemAndRevisionIds(List<SmartReportParam> workItemDetailCollection, List<int> ids, List<int> revIds)
        {
            // Depth-first, parent before its links, so ids and revIds grow together and stay
            // aligned by index.
            foreach (SmartReportParam param in workItemDetailCollection)
            {
                ids.Add(param.WorkItemId);
                revIds.Add(param.WorkItemRevisionId);

                if (param.Links != null && param.Links.Count > 0)
                {
                    GetWorkItemAndRevisionIds(param.Links, ids,revIds);
                }
            }
        }

        private void GetListOfScFileItemIds(List<int> ids, ScItemCollection scCollection)
        {
            DebugLogger.LogDebug($"ProjectRepository.GetListOfScFileItemIds:: Start");
            foreach(ScItem item in scCollection)
            {
                // File items add their id only when it parses as an int; non-numeric ids are
                // skipped without error.
                if(item is ScFileItem)
                {
                    int intValue;
                    bool success = int.TryParse(item.id, out intValue);
                    if (success)
                    {
                        ids.Add(intValue);
                    }
                }
                else if(item is ScFolderItem)
                {
                    // Folders recurse into their children, appending to the same ids list, so
                    // nested file ids come out depth-first.
                    var fi = item as ScFolderItem;
                    if(fi != null && fi.Children != null && fi.Children.Count > 0)
                    {
                        GetListOfScFileItemIds(ids, fi.Children);
                    }
                }
            }
            DebugLogger.LogDebug($"ProjectRepository.GetListOfScFileItemIds:: End");
        }
        #endregion methods
    }
}
