/*
 * Methods of the WIProject partial class that rebuild a work item's links from its revision
 * history, page through that history with the work item tracking REST client, turn test suites
 * into a tree of ItemHierarchy nodes, release the project's state on Dispose, and pass test
 * management and query calls on to query runner objects. GetLinkBetweenUpdateIds and
 * GetParticularUpdatedLinksbyUpdateId both rely on GetWorkItemIdLinkByRelations to turn each
 * relation into a (target id, link type, comment) tuple. The update list they replay is the kind
 * that GetUpdateIdBatchWise returns, so its order matters. Each public wrapper builds a new query
 * runner from _project, _teamProjectCollection and this on every call, so nothing is cached here
 * between calls and the wrappers need a live, undisposed instance.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using Integration.TFS;
using Integration.TFS.Utility;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Core.WebApi;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi;
using Microsoft.VisualStudio.Services.WebApi;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class WIProject : IWIProject, IDisposable
    {
        #region Private members

        /// <summary>
        /// Replays the given updates in list order to get the links a work item has after all of
        /// them. Each added relation appends an entry and each removed relation deletes the first
        /// entry with the same target id and link type. For example, update 1 adds a "Related" link
        /// to item 7 and update 3 removes it, so the result has no entry for item 7. A link added
        /// again after being removed comes back with the revision data of the later update.
        /// </summary>
        private WorkItemUpdateIdCollection GetLinkBetweenUpdateIds(Tuple<int, int, int> workItemInfo, List<WorkItemUpdate> workItemUpdates)
        {
            DebugLogger.LogStart(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);   
            List<WorkItemUpdateIdLinkCollection> objLinkCollection = new List<WorkItemUpdateIdLinkCollection>();
            WorkItemUpdateIdCollection objWorkItemUpdateIds = new WorkItemUpdateIdCollection();
            try
            {
                // Item1 of the tuple becomes the work item id and Item2 becomes the update id; the
                // link list is attached only after the loop finishes.
                objWorkItemUpdateIds.WorkItemId = workItemInfo.Item1;
                objWorkItemUpdateIds.WorkItemUpdateId = workItemInfo.Item2;
                // A null or empty update list is not an error: the result still carries the ids,
                // with an empty link collection.
                if (workItemUpdates != null && workItemUpdates.Count > 0)
                {
                    // Updates are applied strictly in list order, so the list must be
                    // chronological; if a removal came before its addition, the link would wrongly
                    // stay in the result.
                    for (var i = 0; i < workItemUpdates.Count; i++)
                    {
                        WorkItemUpdate workItemUpdate = workItemUpdates[i];
                        // A failure while reading one update is logged and the loop moves on to
                        // the next update, so one malformed revision does not drop the links found
                        // in the others.
                        try
                        {
                            if (workItemUpdate != null && workItemUpdate.Relations != null)
                            {
                                // set the added links on the basis of the updated WI id
                                if (workItemUpdate.Relations.Added != null)
                                {
                                    foreach (var workItemIdUpdateLink in workItemUpdate.Relations.Added)
                                    {
                                        // Each relation has its own try block, so a relation that
                                        // GetWorkItemIdLinkByRelations cannot read (for example a
                                        // non-string attribute value that fails the cast) is
                                        // logged and skipped while its siblings are still
                                        // processed.
                                        try
                                        {
                                            WorkItemUpdateIdLinkCollection objLinkCollForUpdID = new WorkItemUpdateIdLinkCollection();
                                            var workItemIdLink = GetWorkItemIdLinkByRelations(workItemIdUpdateLink);
                                            // A null tuple means the relation is an attachment, a
                                            // hyperlink or has no Rel or Url, so no link entry is
                                            // made for it.
                                            if (workItemIdLink != null)
                                            {
                                                objLinkCollForUpdID.WorkItemId = workItemIdLink.Item1;
                                                objLinkCollForUpdID.LinkType = workItemIdLink.Item2;
                                                // Only this replay copies the relation's comment
                                                // into the entry; the single-update variant below
                                                // leaves Comment unset.
                                                objLinkCollForUpdID.Comment = workItemIdLink.Item3;
                                                // RevisedBy may be missing on an update, so the
                                                // revising identity is copied only when present and
                                                // the entry's fields otherwise keep their defaults.
                                                if (workItemUpdate.RevisedBy?.DisplayName != null)
                                                    objLinkCollForUpdID.LinkTypeRevisedByDisplayName = workItemUpdate.RevisedBy.DisplayName;

                                                if (workItemUpdate.RevisedBy?.Id != null)
                                                    objLinkCollForUpdID.LinkTypeRevisedById = workItemUpdate.RevisedBy.Id.ToString();

                                                // The entry records when and by whom the link was
                                                // added, taken from the update that carried the
                                                // addition.
                                                objLinkCollForUpdID.LinkTypeRevisedDate = workItemUpdate.RevisedDate;
                                                objLinkCollection.Add(objLinkCollForUpdID);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            DebugLogger.LogError(ex);
                                        }
                                    }
                                }
                                // remove the deleted links from the if it is present on the basis of the work item id updated
                                if (workItemUpdate.Relations.Removed != null)
                                {
                                    foreach (var workItemIdUpdateLinkRemoved in workItemUpdate.Relations.Removed)
                                    {
                                        try
                                        {
                                            var workItemIdLink = GetWorkItemIdLinkByRelations(workItemIdUpdateLinkRemoved);
                                            if (workItemIdLink != null)
                                            {
                                                // FirstOrDefault gives null when no earlier entry
                                                // matches, and List.Remove(null) then returns false
                                                // without change, because only non-null entries are
                                                // ever added. With duplicates, for example two
                                                // additions of the same id and type, one removal
                                                // deletes only the first of them.
                                                objLinkCollection.Remove(objLinkCollection.FirstOrDefault(x => x.WorkItemId == workItemIdLink.Item1 && x.LinkType == workItemIdLink.Item2));
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            DebugLogger.LogError(ex);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex);
                        }
                    }
                }
            }
            catch (TeamFoundationServerUnauthorizedException tfUnAuthorizedEx)
            {
                // An authorization failure is logged and rethrown unchanged by the bare throw, so
                // callers can tell it apart from other errors.
                DebugLogger.LogError(tfUnAuthorizedEx);
                DebugLogger.LogEnd(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
                throw;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
            // The collection is attached only on normal completion; if the outer catch rethrows,
            // the caller gets no result.
            objWorkItemUpdateIds.WorkItemUpdateIdLinkCollection = objLinkCollection;
            DebugLogger.LogEnd(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            return objWorkItemUpdateIds;
        }

        /// <summary>
        /// Works out the link changes made by one update alone. Removals here can only cancel links
        /// that the same update added, because the list starts empty. Unlike
        /// GetLinkBetweenUpdateIds it writes no start or end log entries and does not copy the
        /// relation comment.
        /// </summary>
        private WorkItemUpdateIdCollection GetParticularUpdatedLinksbyUpdateId(Tuple<int, int> workItemInfo, WorkItemUpdate workItemUpdate)
        {
            List<WorkItemUpdateIdLinkCollection> objLinkCollection = new List<WorkItemUpdateIdLinkCollection>();
            WorkItemUpdateIdCollection objWorkItemUpdateIds = new WorkItemUpdateIdCollection();
            try
            {
                // Item1 is the work item id and Item2 the update id; both are set even when
                // workItemUpdate is null, giving an empty link collection.
                objWorkItemUpdateIds.WorkItemId = workItemInfo.Item1;
                objWorkItemUpdateIds.WorkItemUpdateId = workItemInfo.Item2;

                // This inner try catches anything thrown while walking the relations, so in
                // practice the outer catch clauses here see little beyond failures in setting the
                // two ids.
                try
                {
                    if (workItemUpdate != null && workItemUpdate.Relations != null)
                    {
                        // set the added links on the basis of the updated WI id
                        if (workItemUpdate.Relations.Added != null)
                        {
                            foreach (var workItemIdUpdateLink in workItemUpdate.Relations.Added)
                            {
                                try
                                {
                                    WorkItemUpdateIdLinkCollection objLinkCollForUpdID = new WorkItemUpdateIdLinkCollection();
                                    var workItemIdLink = GetWorkItemIdLinkByRelations(workItemIdUpdateLink);
                                    // A null tuple (attachment, hyperlink or a relation without
                                    // Rel or Url) adds nothing.
                                    if (workItemIdLink != null)
                                    {
                                        objLinkCollForUpdID.WorkItemId = workItemIdLink.Item1;
                                        objLinkCollForUpdID.LinkType = workItemIdLink.Item2;
                                        if(workItemUpdate.RevisedBy?.DisplayName != null)
                                            objLinkCollForUpdID.LinkTypeRevisedByDisplayName = workItemUpdate.RevisedBy.DisplayName;
                                        if(workItemUpdate.RevisedBy?.Id != null)
                                            objLinkCollForUpdID.LinkTypeRevisedById = workItemUpdate.RevisedBy.Id.ToString();
                                        objLinkCollForUpdID.LinkTypeRevisedDate = workItemUpdate.RevisedDate;
                                        objLinkCollection.Add(objLinkCollForUpdID);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    DebugLogger.LogError(ex);
                                }
                            }
                        }
                        // remove the deleted links from the if it is present on the basis of the work item id updated
                        if (workItemUpdate.Relations.Removed != null)
                        {
                            foreach (var workItemIdUpdateLinkRemoved in workItemUpdate.Relations.Removed)
                            {
                                try
                                {
                                    var workItemIdLink = GetWorkItemIdLinkByRelations(workItemIdUpdateLinkRemoved);
                                    if (workItemIdLink != null)
                                    {
                                        // A removed relation that was not added in this same
                                        // update finds no match, and Remove(null) leaves the list
                                        // unchanged.
                                        objLinkCollection.Remove(objLinkCollection.FirstOrDefault(x => x.WorkItemId == workItemIdLink.Item1 && x.LinkType == workItemIdLink.Item2));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    DebugLogger.LogError(ex);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                }
            }
            catch (TeamFoundationServerUnauthorizedException tfUnAuthorizedEx)
            {
                // As in the history replay, an authorization failure is rethrown with a bare
                // throw, which keeps its original stack.
                DebugLogger.LogError(tfUnAuthorizedEx);
                throw;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }
            objWorkItemUpdateIds.WorkItemUpdateIdLinkCollection = objLinkCollection;
            return objWorkItemUpdateIds;
        }

        /// <summary>
        /// Turns one relation into a (target work item id, link type name, comment) tuple, or
        /// returns null when the relation should not count as a work item link.
        /// </summary>
        private Tuple<int, string,string> GetWorkItemIdLinkByRelations(WorkItemRelation workItemRelation)
        {
            // Relations of type "AttachedFile" or "Hyperlink", and any relation with no Rel or no
            // Url, are filtered out here, so callers only ever see links to other items.
            if (workItemRelation != null && workItemRelation.Rel != null && workItemRelation.Rel != "AttachedFile" &&
                workItemRelation.Rel != "Hyperlink" && workItemRelation.Url != null)
            {
                // The target id is the text after the last slash of the Url: for
                // ".../workItems/42" the index points just past that slash and the substring is
                // "42". A Url with no slash gives LastIndexOf of -1, so the index is 0 and the
                // whole Url is parsed.
                int intIndex = workItemRelation.Url.LastIndexOf("/") + 1;
                int intWorkItemId = -1;
                try
                {
                    // A non-numeric tail makes Convert.ToInt32 throw; the empty catch swallows it
                    // and the id stays -1, so the tuple is still returned, with -1 as the target
                    // id.
                    intWorkItemId = Convert.ToInt32(workItemRelation.Url.Substring(intIndex, workItemRelation.Url.Length - intIndex));
                }
                catch (Exception) { }
                object linkType = null;
                // The link type comes from the "name" attribute and falls back to "Unknown".
                // Reading Attributes throws if it is null, and callers catch that per relation.
                if (!workItemRelation.Attributes.TryGetValue("name", out linkType))
                {
                    linkType = "Unknown";
                }
                object comments = null;
                // A missing "comment" attribute yields an empty string rather than null, so
                // Comment is never null when this tuple is used.
                if (!workItemRelation.Attributes.TryGetValue("comment", out comments))
                {
                    comments = string.Empty;
                }
                // Both attribute values are cast to string, so a value of another type throws
                // InvalidCastException, which the calling loop logs before skipping that relation.
                return new Tuple<int, string,string>(intWorkItemId, (string)linkType, (string)comments);
            }
            return null;
        }

        /// <summary>
        /// Pages through all updates of one work item in the given project,
        /// CONST_WORK_ITEM_UPDATE_ID_FETCH_LEVEL at a time. It returns null when the item has no
        /// updates or the first request fails. If a later page fails, the exception is rethrown
        /// so an incomplete list is never returned.
        /// </summary>
        private List<WorkItemUpdate> GetUpdateIdBatchWise(WorkItemTrackingHttpClient workItemTrackingHttpClient, Guid projectId, int workItemId)
        {
            DebugLogger.LogStart(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);

            // Page size for each request; with N as the page size, a work item with 2.5N updates
            // is fetched at skip 0, N and 2N, and then one more request at 3N returns an empty
            // page and stops the loop.
            int batchSize = CONST_WORK_ITEM_UPDATE_ID_FETCH_LEVEL;
            bool moreRecords = true;
            int skip = 0;
            List<WorkItemUpdate> combinedWorkItemUpdateList = null;

            try
            {
                while (moreRecords)
                {
                    // Update the batch that we want fetched
                    var adoWorkItemUpdate
                        = workItemTrackingHttpClient.GetUpdatesAsync( projectId, workItemId, batchSize, skip).Result;

                    DebugLogger.LogInfo("adoWorkItemUpdate.Count = " + adoWorkItemUpdate.Count);
                    // Only an empty page ends the loop. A short last page still advances skip and
                    // leads to one more request, which then comes back empty.
                    if (adoWorkItemUpdate.Count == 0)
                    {
                        moreRecords = false;
                    }
                    else
                    {
                        if (combinedWorkItemUpdateList == null)
                        {
                            // The first page's list object itself becomes the combined list, and
                            // later pages are appended to it with AddRange.
                            combinedWorkItemUpdateList = adoWorkItemUpdate;
                        }
                        else
                        {
                            combinedWorkItemUpdateList.AddRange(adoWorkItemUpdate);
                        }
                        // skip grows by the page size and not by the count actually returned,
                        // which keeps the offsets aligned with the server's paging.
                        skip = skip + batchSize;
                    }

                }
            }
            catch (Exception ex)
            {
                // A failure of the first request is swallowed and gives null. A failure of a
                // later page is rethrown, so a partial list is never returned as complete.
                DebugLogger.LogError(ex);
                if (combinedWorkItemUpdateList != null)
                {
                    DebugLogger.LogEnd(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
                    throw;
                }
            }
            DebugLogger.LogEnd(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            return combinedWorkItemUpdateList;
        }

        /// <summary>
        /// Does the same paging as the overload above, but without a project id and starting from
        /// the caller's skip. This lets a caller fetch only the updates after a known count. A skip
        /// at or beyond the number of updates gives an empty first page and so returns null, the
        /// same as a failed first request.
        /// </summary>
        private List<WorkItemUpdate> GetUpdateIdBatchWise(WorkItemTrackingHttpClient workItemTrackingHttpClient, int workItemId, int skip)
        {
            DebugLogger.LogStart(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);

            int batchSize = CONST_WORK_ITEM_UPDATE_ID_FETCH_LEVEL;
            bool moreRecords = true;
            List<WorkItemUpdate> combinedWorkItemUpdateList = null;

            try
            {
                while (moreRecords)
                {
                    // Update the batch that we want fetched
                    var adoWorkItemUpdate
                        = workItemTrackingHttpClient.GetUpdatesAsync(workItemId, batchSize, skip).Result;

                    // Unlike the project-scoped overload, page counts are not logged here.
                    if (adoWorkItemUpdate.Count == 0)
                    {
                        moreRecords = false;
                    }
                    else
                    {
                        if (combinedWorkItemUpdateList == null)
                        {
                            combinedWorkItemUpdateList = adoWorkItemUpdate;
                        }
                        else
                        {
                            combinedWorkItemUpdateList.AddRange(adoWorkItemUpdate);
                        }
                        // Offsets advance from the caller's starting skip: starting at 5 with page
                        // size N, later requests use 5+N, 5+2N and so on.
                        skip = skip + batchSize;
                    }
                }
            }
            catch (Exception ex)
            {
                // As in the other overload, a failure of a later page is rethrown.
                DebugLogger.LogError(ex);
                if (combinedWorkItemUpdateList != null)
                {
                    DebugLogger.LogEnd(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
                    throw;
                }
            }
            DebugLogger.LogEnd(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            // Null means that no update was found from the starting skip or that the very first
            // request failed; a non-null list holds every page up to the first empty one.
            return combinedWorkItemUpdateList;
        }

        #endregion

        #region Public members

        /// <summary>
        /// Standard dispose pattern: the managed clean-up runs with disposing set to true and the
        /// finalizer is then suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false nothing is released, since every field here is managed; derived
        /// classes can override this to add their own clean-up and should call the base.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // After this, the wrapper methods below can no longer be used, because they all
                // read _project and _teamProjectCollection to build their query runners.
                _project = null;
                _isDeleted = false;
                _cultureInformation = null;
                _teamProjectCollection = null;
             
                _testManagementProject = null;
                // String fields are reset to empty rather than null, so any code that reads them
                // after disposal sees empty text and not a null reference.
                _portalUri = string.Empty;
                _portalType = string.Empty;
                _processGuidance = string.Empty;
                _processGuidanceType = string.Empty;
                _reportFolder = string.Empty;
                _nativeProcessTemplate = null;
                mNativeProcessTemplateTask = null;
                _teamRoomUrl = string.Empty;
                _teamRoomUrlTask = null;
                _testManagementWebApiClient = null;
                // This is the only field that is disposed rather than just dropped; it is called
                // without a null check, so it must be set before Dispose runs.
                mTaskWorkItemTypesRest.Dispose();
                mTypeBasedFormLayout = null;
            }
        }

        /// <summary>
        /// This method take object of WIField.Property and convert into UserInfo object if property is type of IdentityRef.
        /// </summary>
        /// <param name="property">WIField.Property</param>
        /// <param name="tfsUserInfo">Out params which helps to get the information regarding TFS USer</param>
        /// <returns>Return weather input property is a type of IdentityRef or not</returns>
        public bool GetTfsUserByWIFieldProperty(object property, out TfsUserInfo tfsUserInfo)
        {
            tfsUserInfo = null;
            bool result = false;

            // Any value that is not an IdentityRef, including null, returns false and leaves
            // tfsUserInfo null, so callers must check the result before using the out value.
            if (null == property || !(property is IdentityRef))
            {
                return result;
            }

            IdentityRef tfsUserRef = property as IdentityRef;

            result = true;
            // EmailAddress is filled from the identity's UniqueName, since IdentityRef carries no
            // separate mail field in this mapping.
            tfsUserInfo = new TfsUserInfo()
            {
                DisplayName = tfsUserRef.DisplayName,
                EmailAddress = tfsUserRef.UniqueName,
                Id = tfsUserRef.Id,
            };

            return result;
        }

        /// <summary>
        /// Builds the full suite tree of one plan: each suite the runner returns becomes a root
        /// node with parentId 0, and its descendants are attached recursively beneath it.
        /// </summary>
        public List<ItemHierarchy> GetSuitesAsTreeViewByPlanId(int planId)
        {
            var queryRunner = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            var suitesByPlanId = queryRunner.GetSuitesAsTreeViewByPlanId(planId, true);

            List<ItemHierarchy> itemHierarchyRoot = new List<ItemHierarchy>();
            foreach (var suite in suitesByPlanId)
            {
                var itemHierarchy = ConvertTestSuiteToItemHierarchy(suite);
                // A root node's path is just its own name; descendants extend it with a backslash,
                // so a root "Plan A" with child "Smoke" and grandchild "Login" gives "Plan
                // A\Smoke\Login".
                itemHierarchy.path = suite.Name;
                List<ItemHierarchy> itemHierarchyList = ConvertTestSuiteAndItsChildrenToItemHierarchy(suite, suite.Name);
                itemHierarchy.children = itemHierarchyList;

                // hasChildren is set only when at least one child was converted; otherwise it
                // keeps its default value, while children is still an empty list rather than null.
                if (itemHierarchyList != null && itemHierarchyList.Count > 0)
                {
                    itemHierarchy.hasChildren = true;
                }
                itemHierarchyRoot.Add(itemHierarchy);
            }
            return itemHierarchyRoot;
        }

        /// <summary>
        /// Maps a suite's id, name and type onto a new node; path, children and hasChildren are
        /// left for the caller to fill in. parentId defaults to 0, which is how root suites are
        /// marked.
        /// </summary>
        private ItemHierarchy ConvertTestSuiteToItemHierarchy(Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite childSuite, int parentId = 0)
        {
            var itemHierarachy = new ItemHierarchy()
            {
                id = childSuite.Id,
                title = childSuite.Name,
                parentId = parentId,
                itemType = childSuite.SuiteType.ToString(),
            };
            return itemHierarachy;
        }

        /// <summary>
        /// Depth-first conversion of a suite's descendants. Each child gets the parent suite's Id
        /// as parentId and a path built from parentPath, then its own children are converted before
        /// moving to its next sibling. Recursion depth equals the nesting depth of the suites.
        /// </summary>
        private List<ItemHierarchy> ConvertTestSuiteAndItsChildrenToItemHierarchy(Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite suite, string parentPath)
        {
            List<ItemHierarchy> itemHierarchyList = new List<ItemHierarchy>();
            // Children are read only when HasChildren is set, so a suite without that flag yields
            // an empty list even if its Children collection holds items.
            if (suite.HasChildren)
            {
                foreach (var childSuite in suite.Children)
                {

                    var itemHierarchyObject = ConvertTestSuiteToItemHierarchy(childSuite, suite.Id);
                    // The path is built from the parent's full path, not its name, so each node
                    // carries its whole chain from the root.
                    itemHierarchyObject.path = parentPath + "\\" + childSuite.Name;
                    itemHierarchyList.Add(itemHierarchyObject);

                    // The recursive call receives this child's path, so grandchildren extend it by
                    // one more backslash-separated name.
                    List<ItemHierarchy> childSuiteList = ConvertTestSuiteAndItsChildrenToItemHierarchy(childSuite, itemHierarchyObject.path);
                    itemHierarchyObject.children = childSuiteList;

                    if (childSuiteList != null && childSuiteList.Count > 0)
                    {
                        itemHierarchyObject.hasChildren = true;
                    }
                }
            }
            return itemHierarchyList;
        }

        /// <summary>
        /// This method take Plan ids and fetch all the suite associate with those plans.
        /// </summary>
        /// <param name="planIds">Plan ids to get suites</param>
        public OperationResult GetSuitesByPlanId(List<int> planIds)
        {
            OperationResult operationResult = null;
            // Each wrapper below builds a new QueryRunnerForTestManagementProject from the
            // project's collection, project name, this instance and the collection's credentials,
            // and returns whatever the runner gives back.
            var queryRunner = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            operationResult = queryRunner.GetSuitesByPlanId(planIds);
            return operationResult;
        }

        /// <summary>
        /// Like the other wrappers it only passes the call on, adding start and end log lines
        /// around the runner call.
        /// </summary>
        public OperationResult GetSuitesByPlanSuiteIds(int planId, List<int> suiteIds)
        {
            DebugLogger.LogInfo("WIProject.GetSuitesByPlanSuiteIds() - Start");
            var queryRunner = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            var operationResult = queryRunner.GetSuitesByPlanSuiteIds(planId, suiteIds);
            DebugLogger.LogInfo("WIProject.GetSuitesByPlanSuiteIds() - End");
            return operationResult;
        }

        /// <summary>
        /// This method take testcase Ids and return all the testcase results associated with it.
        /// </summary>
        /// <param name="tcIds">Test case Id to get testcase results</param>
        public IList<TestCaseResult> GetTestResultsByTestCaseIds(List<int> tcIds)
        {
            IList<TestCaseResult> tcResults = null;
            // The results come straight from the runner; this method adds no filtering, ordering
            // or null handling.
            var queryRunner = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            tcResults = queryRunner.GetTestResultsByTestCaseIds(tcIds);
            return tcResults;
        }

        /// <summary>
        /// This method take testcase point meta informations and return all the testcase results associated with it.
        /// </summary>
        /// <param name="infos">Test points meta infromation</param>
        public IList<TestCaseResult> GetTestResultsByTestPointMetaInfos(List<TestPointMetaInfo> infos)
        {
            IList<TestCaseResult> tcResults = null;
            // The test point details are passed on unchanged, so any validation of the list is
            // left to the runner.
            var queryRunner = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            tcResults = queryRunner.GetTestResultsByTestPointMetaInfos(infos);
            return tcResults;
        }

        /// <summary>
        /// This method take Plan ids and fetch all the suite associate with those plans.
        /// </summary>
        /// <param name="planIds">Plan ids to get suites</param>
        public OperationResult GetSuitesByPlanIdByTestManagementClient(List<int> planIds)
        {
            OperationResult operationResult = null;
            var queryRunner = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            // Same inputs as GetSuitesByPlanId, but calls the runner's
            // GetSuitesByPlanIdByTestManagementClient instead.
            operationResult = queryRunner.GetSuitesByPlanIdByTestManagementClient(planIds);
            return operationResult;
        }

        /// <summary>
        /// This method take query string and fetch all the work items which is associated with this query
        /// </summary>
        /// <param name="queryString">queryString to execute</param>
        public List<IWorkItem> RunFlatQuery(string queryString, bool shouldGetUpdateID = true)
        {
            List<IWorkItem> wiItems = null;
            // Flat queries use QueryRunner rather than the test management runner, with null as
            // its last constructor argument; shouldGetUpdateID is passed through unchanged.
            var queryRunner = new QueryRunner(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials, null);
            wiItems = queryRunner.RunFlatQuery(queryString, shouldGetUpdateID);
            return wiItems;
        }

        /// <summary>
        /// Runs the query through the traceability runner and returns client object model work
        /// items, not the IWorkItem wrappers that RunFlatQuery returns.
        /// </summary>
        public List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem> RunFlatQueryTrace(string queryString)
        {
            List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem> wiItems = null;
            var queryRunner = new QueryRunnerForTraceability(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            wiItems = queryRunner.RunFlatQuery(queryString);
            return wiItems;
        }

        /// <summary>
        /// Passes the WIQL text, its variable values and the id list together to the traceability
        /// runner and returns its WorkItemCollection unchanged.
        /// </summary>
        public WorkItemCollection RunFlatQueryWithIds(string wiql, Dictionary<string, string> variables, List<int> lstIds)
        {
            WorkItemCollection wiItems = null;
            var queryRunner = new QueryRunnerForTraceability(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            wiItems = queryRunner.RunFlatQuery(wiql, variables, lstIds);
            return wiItems;
        }

        /// <summary>
        /// This method take testsuite Id's and return all the Suit Entries associated with it.
        /// </summary>
        /// <param name="suiteIds">Suite Id to get Suits Entries</param>
        public List<Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.SuiteEntry> GetSuiteEntriesBySuiteIds(List<int> suiteIds)
        {
            List<Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.SuiteEntry> suiteEntries = null;
            var queryRunner = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            // The runner does the lookup; the suite id list is passed on as given.
            suiteEntries = queryRunner.GetSuiteEntriesBySuiteIds(suiteIds);
            return suiteEntries;
        }

        /// <summary>
        /// This method take testcase meta infromation and return all the associate suits with it.
        /// </summary>
        /// <param name="testcaseIds">tes tcase Ids</param>
        public IDictionary<Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite, List<int>> GetSuitesByTestcaseIds(List<int> testcaseIds)
        {
            IDictionary<Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite, List<int>> suitesByTestCaseids = null;
            var queryRunner = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            // The map goes from suite to the test case ids found in it, as built by the runner.
            suitesByTestCaseids = queryRunner.GetSuitesByTestcaseIds(testcaseIds);
            return suitesByTestCaseids;
        }

        /// <summary>
        /// This method take the run, result and attachment ids and return the AttachmentInfo
        /// object which helps to get the attachement content.
        /// </summary>
        /// <param name="runId">Test run id</param>
        /// <param name="resultId">Test result id</param>
        /// <param name="attachmentId">Attachment id</param>
        public AttachmentInfo GetTestResultAttachmentContent(int runId, int resultId, int attachmentId)
        {
            AttachmentInfo attachmentInfo = null;
            var queryRunner = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            // The three ids together identify one attachment of one result of one run; they are
            // passed through unchanged.
            attachmentInfo = queryRunner.GetTestResultAttachmentContent(runId, resultId, attachmentId);
            return attachmentInfo;
        }

        /// <summary>
        /// This method take testcase Ids as a input and return the test points on the 
        /// basis of that.
        /// </summary>
        /// <param name="testcaseIds">test case Ids</param>
        public List<Microsoft.TeamFoundation.TestManagement.WebApi.TestPoint> GetTestPointsPageWise(List<int> testcaseIds)
        {
            List<Microsoft.TeamFoundation.TestManagement.WebApi.TestPoint> points = null;
            var queryRunner = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            // Paging, if any, is done inside the runner; this method makes one call and returns
            // the combined list.
            points = queryRunner.GetTestPointsPageWise(testcaseIds);
            return points;
        }

        /// <summary>
        /// This method take pairs of PlanId and TestSuitId as a input and return the test points on the 
        /// basis of that.
        /// </summary>
        /// <param name="pairs">KeyValuePair which contain planid which is Key and Value as testsuit</param>
        public List<Microsoft.TeamFoundation.TestManagement.WebApi.TestPoint> GetTestPointsByPlanIdAndSuiteId(List<KeyValuePair<int, int>> pairs)
        {
            List<Microsoft.TeamFoundation.TestManagement.WebApi.TestPoint> points = null;
            var queryRunner = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            // Each pair is passed as given, with the plan id as Key and the suite id as Value.
            points = queryRunner.GetTestPointsByPlanIdAndSuiteId(pairs);
            return points;
        }
        /// <summary>
        /// This method take PlanSuitExpand Params object which contain PlanId, SuitId and expandparams as a input and return the test points on the 
        /// basis of that.
        /// </summary>
        /// <param name="pairs">PlanSuitExpand Tuple object which contain PlanId, SuitId and expand params</param>
        public OperationResult GetTestPointsByPlanClientByPlanIdAndSuiteId(List<Tuple<int, int, string>> pairs)
        {
            OperationResult points = null;
            DebugLogger.LogInfo("WIProject.GetTestPointsByPlanClientByPlanIdAndSuiteId() Start");
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            var queryRunner = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            // The runner's second argument is always null from this method; each tuple holds plan
            // id, suite id and an expand string.
            points = queryRunner.GetTestPointsByPlanClientByPlanIdAndSuiteId(pairs, null);
            stopWatch.Stop();
            // The log shows only the Minutes, Seconds and Milliseconds parts of the elapsed time,
            // so 75.5 seconds is logged as "1:15:500", and hours are not shown.
            DebugLogger.LogDebug(string.Format("Time taken to GetTestPointsByPlanClientByPlanIdAndSuiteId is {0}:{1}:{2} min:secs:mil ", stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds, stopWatch.Elapsed.Milliseconds));
            DebugLogger.LogInfo("WIProject.GetTestPointsByPlanClientByPlanIdAndSuiteId() End");
            return points;
        }

        public List<Tuple<int, int, List<int>>> GetTestCasesByPlanSuiteId(List<KeyValuePair<int, int>> pairs)
        {
            List<Tuple<int, int, List<int>>> planSuitTestcases = null;
            var queryRunner = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            // Each returned tuple holds a plan id, a suite id and the test case ids found in that
            // suite.
            planSuitTestcases = queryRunner.GetTestCasesByPlanSuiteId(pairs);
            return planSuitTestcases;
        }

        /// <summary>
        /// This method pass the Plan and Suite Id which is part of URI to this function
        /// and generate test case meta infromation object.
        /// </summary>
        /// <param name="pairs">key value pair which contain PlanId as a key and TestSuitId as a valu pair</param>
        public TestCaseMetaInformation GetTestCaseMetaInformationByPlanSuiteId(List<KeyValuePair<int, int>> pairs)
        {
            TestCaseMetaInformation testCaseMetaInfo = null;
            var queryRunner = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            // The plan and suite pairs are passed through and the runner builds the meta
            // information object.
            testCaseMetaInfo = queryRunner.GetTestCaseMetaInformationByPlanSuiteId(pairs);
            return testCaseMetaInfo;
        }

        /// <summary>
        /// This method copy the test plan as per following option.
        /// If value of overWriteExistingSuite is true then the copied suite will overwrite the sute which is present there.
        /// If value of mapOldTestPointToNewTestPointResults is true then map the test points on results of from old to latest test point.
        /// </summary>
        /// <param name="copyTestPlanParam">Copy Test Plan params object</param>
        public OperationResult CopyTestPlan(CopyTestPlanParam copyTestPlanParam)
        {
            OperationResult operationResult = null;
            var queryRunner = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            // All copy options in copyTestPlanParam are handled by the runner; this method adds no
            // checks of its own before passing the request on.
            operationResult = queryRunner.CopyTestPlan(copyTestPlanParam);
            return operationResult;
        }

        #endregion

    }
}
