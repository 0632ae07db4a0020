/*
 * Rolls work items back to earlier revisions and turns work items into smart-report HTML or work
 * item info collections, all through the persistence server held in mPersistenceServer.
 * ProcessRollBackCore pairs each current element with its requested revision, copies fields
 * between them, batch-saves the current elements and reduces the per-item save results to one
 * status. GetSmartReportHtmlByWorkItemIds formats the id list and date settings and passes them to
 * GetSmartReportHtmlByQueryString. That method loads elements through the test API or through
 * batched parallel queries, can tally test-plan counts via GetCount, refreshes every element and
 * renders the HTML. The GetWorkItems overloads load elements by ids or by query and convert them
 * into WorkItemInfoCollection objects, returning null when nothing is found.
 */
using System;
using System.Net;
using System.Linq;
using System.ServiceModel.Web;
using System.Collections.Generic;
using torneTo.Web.Persistence;
using torneTo.Web.Common;
using System.Globalization;
using System.Text;
using System.Web;
using System.Threading.Tasks;

namespace torneTo.BAL
{
    public partial class ProjectRepository
    {
        /// <summary>
        /// Process roll back
        /// </summary>
        /// <param name="workItemWithRev">work item with rev</param>
        /// <param name="rollbackWorkItem">roll back work item</param>
        /// <param name="accessTokenKey">access token key</param>
        /// <param name="referenceNameDictionary">refernce name Dictionary</param>
        /// <returns>operation list of result</returns>
        private OperationResult[] ProcessRollBackCore(Dictionary<int, int> workItemWithRev, RollbackWorkItem rollbackWorkItem, string accessTokenKey, Dictionary<string, List<string>> referenceNameDictionary)
        {
            DebugLogger.LogStart(nameof(ProjectRepository), nameof(ProcessRollBackCore));
            StringBuilder sbErrors = new StringBuilder();
            StringBuilder sbWarnings = new StringBuilder();
            // results starts as an empty array and is replaced only when a requested revision
            // equals the current one or when something is saved, so with no elements to roll back
            // the caller gets zero results.
            OperationResult[] results = new OperationResult[0];
            var result = new OperationResult(OperationStatusTypes.Failed);
            // Keys and Values of one Dictionary enumerate in the same order, so fieldWiIds[i] and
            // revs[i] describe the same work item, which GetItems relies on. Example: {101:3,
            // 102:5} gives ids [101,102] and revs [3,5].
            var fieldWiIds = workItemWithRev.Keys.ToArray();
            var wiIDs = fieldWiIds.ToList();
            var revs = workItemWithRev.Values.ToArray();
            IServerElementBase[] targetWorkItems = null;
            // Current state of each work item; these are the elements that get modified and saved.
            var currentHistoryServerElements = this.mPersistenceServer.ServerElements.Get(fieldWiIds, true, false, false);
            // The elements as they were at the requested revisions; the lookup below finds each
            // one by the position of its id in wiIDs, so this array is read as being in the same
            // order as fieldWiIds.
            targetWorkItems = this.mPersistenceServer.ServerElements.GetItems(fieldWiIds, revs, true, true);
            WAStatusCode additionalResults = WAStatusCode.Success;
            //contains "document" current work item, "element" revision work items
            var workItemsByRevisionLookup = currentHistoryServerElements.Cast<IServerElement>().
                Select(swi =>
                {
                    // A default pair has a null Key, which the Where below drops, so work items
                    // that are null or already at the requested revision never reach the copy or
                    // save steps.
                    KeyValuePair<IServerElement, IServerElement> pair_swi_witems = new KeyValuePair<IServerElement, IServerElement>();
                    if (swi != null)
                    {                        
                        var swRev = workItemWithRev[swi.Id];
                        // Example: item 101 is at revision 7 and the rollback asks for 3, so it is
                        // paired with its revision-3 element; item 102 is at 5 and the rollback
                        // asks for 5, so it is skipped and recorded as RevisionNotChanged.
                        if (swi.Revision != swRev)
                        {
                            var currentWiElement = targetWorkItems[wiIDs.IndexOf(swi.Id)] as IServerElement;
                            pair_swi_witems = new KeyValuePair<IServerElement, IServerElement>(swi, currentWiElement);
                        }
                        else
                        {
                            var failedStatusResults = new List<OperationResult>()
                                             {
                                                 new OperationResult(OperationStatusTypes.Failed,
                                                 WAStatusCode.RevisionNotChanged.ToString())
                                             };
                            // This sets results for the whole call, so it survives only if nothing
                            // is saved afterwards; once any item is batch-saved, the save status
                            // replaces it.
                            results = failedStatusResults.ToArray();
                        }
                    }
                    return pair_swi_witems;
                })
                .Where(t => t.Key != null)
                .ToDictionary(kv => kv.Key, kv => kv.Value);
            // Only the two known rollback types copy fields; any other value leaves the paired
            // elements untouched, yet they are still batch-saved below. The comparison is
            // case-sensitive under the current culture.
            if (string.Compare(rollbackWorkItem.TypeOfRollback, CONST_ROLLBACK_TYPEOFROLLBACK_ALLFIELDS, StringComparison.CurrentCulture) == 0)
            {
                foreach (var kv in workItemsByRevisionLookup)
                {                    
                    var revItem = kv.Key;
                    var dstWitem = kv.Value;
                    // The revision element is passed first and the current element third.
                    // additionalResults is overwritten on each pass, so after the loop it holds
                    // only the status of the last item copied.
                    additionalResults = BalCommonUtility.CopyWorkItemsFields(dstWitem, mPersistenceServer, revItem, sbErrors, string.Empty, string.Empty, sbWarnings, accessTokenKey, false, dstWitem.AreaPath, dstWitem.IterationPath);
                    BaselineRepository.ValidateFields(revItem, sbErrors);
                    //update history field
                    revItem.History = rollbackWorkItem.ReasonForRollback;
                }
            }
            else if (string.Compare(rollbackWorkItem.TypeOfRollback, CONST_ROLLBACK_TYPEOFROLLBACK_RICHTEXTFIELDS, StringComparison.CurrentCulture) == 0)
            {
                List<string> references = new List<string>();
                foreach (var kv in workItemsByRevisionLookup)
                {
                    var revItem = kv.Key;
                    var dstWitem = kv.Value;
                    // The rich-text field list is cached per work item type in the caller's
                    // referenceNameDictionary, so later items of the same type, and later calls
                    // sharing the dictionary, reuse the first list and skip
                    // GetServerElementHtmlPropertyReferences.
                    if (referenceNameDictionary.ContainsKey(dstWitem.Type))
                    {
                        references = referenceNameDictionary[dstWitem.Type];
                    }
                    else
                    {
                        references = BalCommonUtility.GetServerElementHtmlPropertyReferences(dstWitem);
                        // Title is appended to the HTML field references, so a rich-text rollback
                        // also restores the title; because the list is cached, Title is added once
                        // per type.
                        references.Add(WorkItemSystemReferenceNames.Title);
                        referenceNameDictionary.Add(dstWitem.Type, references);
                    }
                    // Same copy as the all-fields branch, but restricted to the fields in
                    // references.
                    additionalResults = BalCommonUtility.CopyWorkItemsFields(dstWitem, mPersistenceServer, revItem, sbErrors, string.Empty, string.Empty, sbWarnings, accessTokenKey, false, dstWitem.AreaPath, dstWitem.IterationPath, references);
                    BaselineRepository.ValidateFields(revItem, sbErrors);
                    revItem.History = rollbackWorkItem.ReasonForRollback;
                }
            }

            // With an empty lookup nothing is saved, and the earlier results are returned: either
            // an empty array or the RevisionNotChanged result.
            if (workItemsByRevisionLookup.Count > 0)
            {
                //get list of  documents to save
                var wItemToSave = workItemsByRevisionLookup.Keys.ToList();
                results = mPersistenceServer.ServerElements.BatchSave(wItemToSave);
                // The per-item save results are reduced to one result. Mixed success and failure
                // gives a single Success with ItemRollbackedPartially, and all failures give a
                // single Failed with ItemsRollbackFailed.
                if (results.ToList().Any(x => x.OperationStatus == OperationStatusTypes.Failed))
                {
                    if (results.ToList().Any(x => x.OperationStatus == OperationStatusTypes.Success))
                    {
                        //some items succeeded, others failed.
                        var successStatusResult = new List<OperationResult>()
                                             {
                                                 new OperationResult(OperationStatusTypes.Success, WAStatusCode.ItemRollbackedPartially.ToString())
                                             };
                        results = successStatusResult.ToArray();
                    }
                    else
                    {
                        //there has no succeeded items, needed to find out error message
                        var successStatusResult = new List<OperationResult>()
                                             {
                                                 new OperationResult(OperationStatusTypes.Failed, WAStatusCode.ItemsRollbackFailed.ToString())
                                             };
                        results = successStatusResult.ToArray();
                    }
                }
                else
                {
                    //this not critical but let's see some additional status message
                    List<OperationResult> successStatusResult = new List<OperationResult>();
                    // With no failed saves, the status still reports RichTextImageRenamingError if
                    // the last field copy returned it, while the save itself counts as successful.
                    if(additionalResults == WAStatusCode.RichTextImageRenamingError)
                    {
                        successStatusResult.Add(new OperationResult(OperationStatusTypes.Success, WAStatusCode.RichTextImageRenamingError.ToString()));
                    }
                    else
                    {
                        successStatusResult.Add(new OperationResult(OperationStatusTypes.Success, WAStatusCode.Success.ToString()));
                    }
                    results = successStatusResult.ToArray();
                }
            }
            DebugLogger.LogEnd(nameof(ProjectRepository), nameof(ProcessRollBackCore));
            return results;
        }

        /// <summary>
        /// Get Count value
        /// </summary>
        /// <param name="serverElements">server element base</param>
        /// <param name="testPlanInfo">test plan info</param>
        private void GetCount(IServerElementBase[] serverElements, List<KeyValuePair<string, int>> testPlanInfo)
        {
            // Tallies test-plan statistics from loaded elements and replaces the contents of
            // testPlanInfo with four pairs: Total TC, TC Executed, TC Approved and TC Not
            // Approved. Any exception, including a null testPlanInfo reaching Clear, is logged and
            // swallowed, and one thrown before Clear leaves testPlanInfo unchanged.
            DebugLogger.LogStart(nameof(ProjectRepository), nameof(GetCount));
            try
            {
                int testCaseCount = 0, testExcutedCount = 0, testApprovedCount = 0, testNotApprovedCount = 0;
                // Distinct test case ids seen on test point elements. It keeps approval counts to
                // one per test case when several test points share that test case.
                List<string> testCaseCollection = new List<string>();
                foreach (IServerElement serverElement in serverElements)
                {
                    for (int i = 0, countIndex = serverElement.Properties.Count; i < countIndex; i++)
                    {
                        IServerElementProperty property = serverElement.Properties[i];
                        // Both the current and the old work-item-type property names are accepted.
                        if (property.Name == BalCommonUtility.WorkItemReferenceNames.WorkItemType || property.Name == BalCommonUtility.WorkItemReferenceNames.WorkItemTypeOld)
                        {
                            // For a test point the whole property list is scanned again from the
                            // start, not only the properties after the type property.
                            if (property.Value.ToString() == WorkItemTypeConstatnts.TestPoint)
                            {
                                for (int countInner = 0; countInner < countIndex; countInner++)
                                {
                                    IServerElementProperty innerProperty = serverElement.Properties[countInner];
                                    if (innerProperty.Name == "Test Case Id")
                                    {
                                        // Approval is counted once per distinct test case id,
                                        // taken from this test point's resolved-by value. A test
                                        // point with no resolved-by property adds to neither
                                        // approval count.
                                        if (!testCaseCollection.Contains(innerProperty.Value?.ToString()))
                                        {
                                            testCaseCollection.Add(innerProperty.Value?.ToString());
                                            if (serverElement.Properties.Contains(ProjectConstantData.CONST_TEST_SUITE_FIELD_RESOLVEDBY))
                                            {
                                                if (string.IsNullOrEmpty(serverElement.Properties[ProjectConstantData.CONST_TEST_SUITE_FIELD_RESOLVEDBY].Value?.ToString()))
                                                {
                                                    testNotApprovedCount++;
                                                }
                                                else
                                                {
                                                    testApprovedCount++;
                                                }
                                            }
                                        }
                                    }
                                    else if (innerProperty.Name == ProjectConstantData.CONST_TESTPLAN_FIELD_OUTCOME)
                                    {
                                        var outCome = innerProperty.Value?.ToString();
                                        // Outcome is counted for every test point, with no
                                        // deduplication by test case. Two test points of case 55
                                        // with outcomes Passed and Active add 1 executed, while
                                        // approval for case 55 is counted once. An empty outcome,
                                        // or Active in any letter case, does not count as
                                        // executed.
                                        if (!string.IsNullOrEmpty(outCome) && string.Compare(outCome, "Active", true, CultureInfo.CurrentCulture) != 0)
                                        {
                                            testExcutedCount++;
                                        }
                                    }
                                }
                                // Skips the test case check below, whose type test cannot match a
                                // value that was just found to be a test point.
                                continue;
                            }
                        }
                        if (property.Name == BalCommonUtility.WorkItemReferenceNames.WorkItemType || property.Name == BalCommonUtility.WorkItemReferenceNames.WorkItemTypeOld)
                        {
                            // A test case element counts itself and its first resolved-by
                            // property; the break stops the scan after that first match.
                            if (property.Value.ToString() == CONST_TEST_CASE_WI_TYPE)
                            {
                                testCaseCount++;
                                for (int countInner = 0; countInner < countIndex; countInner++)
                                {
                                    IServerElementProperty innerProperty = serverElement.Properties[countInner];
                                    if (innerProperty.Name == ProjectConstantData.CONST_TEST_SUITE_FIELD_RESOLVEDBY)
                                    {
                                        if (string.IsNullOrEmpty(innerProperty.Value?.ToString()))
                                        {
                                            testNotApprovedCount++;
                                            break;
                                        }
                                        else
                                        {
                                            testApprovedCount++;
                                            break;
                                        }
                                    }                                
                                }
                            }
                        }
                    }
                }
                // When test points with a Test Case Id were seen, their distinct id count replaces
                // the count of test case elements. Test case elements therefore add to Total TC
                // only when no such test point is in the set.
                if (testCaseCollection.Count > 0)
                {
                    testCaseCount = testCaseCollection.Count;
                }

                var countList = new List<KeyValuePair<string, int>>()
                {
                new KeyValuePair<string, int>("Total TC", testCaseCount),
                new KeyValuePair<string, int>("TC Executed", testExcutedCount),
                new KeyValuePair<string, int>("TC Approved", testApprovedCount),
                new KeyValuePair<string, int>("TC Not Approved", testNotApprovedCount)
                };
                // Clear then AddRange refill the caller's own list object, which is how the counts
                // reach the caller.
                testPlanInfo.Clear();
                testPlanInfo.AddRange(countList);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(nameof(ProjectRepository), nameof(GetCount));
        }

        /// <summary>
        /// Loads the elements to report on and renders them to HTML. An empty workItemIds string
        /// selects the hierarchy path, which can fill testPlanInfo and orders query results by
        /// stack rank or backlog priority. A non-empty string selects the path that runs queryText
        /// once per batch. In both paths the string is only tested, and the ids to fetch come from
        /// workItemIdCollection. Any failure other than a WebFaultException becomes a
        /// WebFaultException with status InvalidWorkItems and HTTP 500.
        /// </summary>
        public string GetSmartReportHtmlByQueryString(IList<int> workItemIdCollection, string queryText, string reportPath, string cssPath, string workItemUrl, bool isAllowedTestApiWork, bool isSkipTestCase, string workItemIds = null, float tzoffset = 0, DateTimePatternInfo dateTimeFormatInfo = null, List<KeyValuePair<string, int>> testPlanInfo = null, string testConfiguration = null, string component = null)
        {
            DebugLogger.LogDebug("ProjectRepository.GetSmartReportHtmlByQueryString:: Start");
            var smartReportUtility = new SmartReportUtility(mPersistenceServer);
            string htmlResult = string.Empty;
            int batchCount = 19;

            // Example: 500 ids with this component, in any letter case, give one batch of 500;
            // 2500 ids, or any other component, give batches of 19.
            if (workItemIdCollection.Count < 2000 && string.Compare("torneToVstsBacklogsSmartReport", component, true, CultureInfo.CurrentCulture) == 0)
            {
                //It will be fetch by wiql
                batchCount = workItemIdCollection.Count;
            }

            //Split entire work items into batch with 19 count. It was analyized, 19 is the optimum number that will fetch testcase and plan type works from TFS.
            var workItemIdBatches = CommonUtility.SplitList(workItemIdCollection.ToList(), batchCount);
            // Shared by both branches; only the branch that runs fills it.
            List<Task<List<IServerElementBase>>> taskList = new List<Task<List<IServerElementBase>>>();
            try
            {
                IServerElementBase[] serverElements;

                if (string.IsNullOrEmpty(workItemIds))
                {
                    var workitemTreeDefinition = smartReportUtility.GetWorkItemHirarchyFromReportPart(reportPath, true, testConfiguration);

                    // The test API is used only when the report definition exists, the caller
                    // allows it and the server-side validation passes; otherwise the ids are
                    // fetched by query.
                    if ((workitemTreeDefinition != null) && isAllowedTestApiWork && BalCommonUtility.IsValidationForTestApi(this.mPersistenceServer, workitemTreeDefinition))
                    {
                        serverElements = mPersistenceServer.ServerElements.GetVirtualItems(workitemTreeDefinition, workItemIdCollection.ToList(), isSkipTestCase, dateTimeFormatInfo).ToArray();
                        // Counts are gathered only here; on every other path testPlanInfo is left
                        // as passed.
                        GetCount(serverElements, testPlanInfo);
                    }
                    else
                    {
                        // The token comes from the current HTTP request, so this path needs a live
                        // HttpContext.
                        var tokenKey = System.Web.HttpContext.Current.Request.Headers["tokenkey"];
                        var workItemFields = mPersistenceServer.GetWorkitemFields(tokenKey);
                        var orderBy = string.Empty;
                        // Whichever of the stack rank or backlog priority fields comes first in
                        // the field list sets the ordering. With neither present, orderBy stays
                        // empty and @OrderBy is replaced by nothing.
                        foreach (var item in workItemFields)
                        {
                            if (item.ReferenceName == CONST_FIELD_STACK_RANK_REFERENCE)
                            {
                                orderBy = string.Format("{0} [{1}]", "ORDER BY", CONST_FIELD_STACK_RANK_REFERENCE);
                                break;
                            }
                            else if (item.ReferenceName == CONST_FIELD_BACKLOG_PRIORITY_REFERENCE)
                            {
                                orderBy = string.Format("{0} [{1}]", "ORDER BY", CONST_FIELD_BACKLOG_PRIORITY_REFERENCE);
                                break;
                            }
                        }

                        foreach (List<int> ints in workItemIdBatches)
                        {
                            //Create task for each batch
                            Task<List<IServerElementBase>> backlogItems = new Task<List<IServerElementBase>>(() =>
                            {
                                // Each task captures its own batch, because a foreach variable is
                                // new on every iteration in current C#. Example: batch [4,9,12]
                                // puts "4,9,12" in place of @Ids.
                                var splittedResult = string.Join(",", ints);
                                var wiql = CONST_WORK_ITEM_TREE_QUERY_WITH_IDS.Replace("@Ids", string.Format("{0}", splittedResult));
                                wiql = wiql.Replace("@OrderBy", string.Format("{0}", orderBy));
                                return this.mPersistenceServer.ServerElements.GetByQuery(wiql, false, true, 0, false).ToList();
                            });
                            taskList.Add(backlogItems);
                        }
                        // The tasks were created with new Task and not started, so none runs until
                        // RunTaskPool receives them, with 20 as its second argument; Wait blocks
                        // this thread until that work completes.
                        CommonUtility.RunTaskPool(taskList, 20).Wait();
                        List<IServerElementBase> workitemResult = new List<IServerElementBase>();
                        // Results are appended in batch order, not completion order. A batch whose
                        // query threw rethrows when Result is read, and the error ends in the
                        // general catch below.
                        foreach (Task<List<IServerElementBase>> item in taskList)
                        {
                            var result = item.Result;
                            if (result != null && result.Count > 0)
                            {
                                workitemResult.AddRange(result);
                            }
                        }
                        serverElements = workitemResult.ToArray();
                    }
                }
                else
                {
                    // This path passes no test configuration; GetVirtualItems below gets
                    // isSkipTestCase false and no date format, and GetCount is not called.
                    var workitemTreeDefinition = smartReportUtility.GetWorkItemHirarchyFromReportPart(reportPath, true, null);

                    if ((workitemTreeDefinition != null) && isAllowedTestApiWork && BalCommonUtility.IsValidationForTestApi(this.mPersistenceServer, workitemTreeDefinition))
                    {
                        serverElements = mPersistenceServer.ServerElements.GetVirtualItems(workitemTreeDefinition, workItemIdCollection.ToList(), false, null).ToArray();
                    }
                    else
                    {
                        foreach (List<int> ints in workItemIdBatches)
                        {
                            //Create task for each batch
                            Task<List<IServerElementBase>> backlogItems = new Task<List<IServerElementBase>>(() => {
                                var splittedResult = string.Join(",", ints);
                                // queryText is run once per batch, with that batch's ids joined by
                                // commas, for example "4,9,12".
                                return this.mPersistenceServer.ServerElements.GetByQuery(queryText, splittedResult, false).ToList();
                            });
                            taskList.Add(backlogItems);
                        }
                        CommonUtility.RunTaskPool(taskList, 20).Wait();
                        List<IServerElementBase> workitemResult = new List<IServerElementBase>();
                        foreach (Task<List<IServerElementBase>> item in taskList)
                        {
                            var result = item.Result;
                            if (result != null && result.Count > 0)
                            {
                                workitemResult.AddRange(result);
                            }
                        }
                        serverElements = workitemResult.ToArray();
                    }
                }

                List<Task> taskListRelations = new List<Task>();
                // Refresh every loaded element in parallel batches.
                foreach (var element in serverElements)
                {
                    // Null entries are skipped, and every refresh finishes before
                    // GetSmartSectionHtml runs.
                    if (element != null)
                    {
                        Task task = new Task(() =>
                        {
                            element.Refresh();
                            return;
                        });
                        taskListRelations.Add(task);
                    }
                }
                CommonUtility.RunTaskPool(taskListRelations, 20).Wait();
                // tzoffset goes to the renderer here; dateTimeFormatInfo is used only by the
                // hierarchy path's GetVirtualItems call.
                htmlResult = smartReportUtility.GetSmartSectionHtml(smartReportUtility, reportPath, cssPath, serverElements, workItemUrl, FileType.Html, false, false, tzoffset);
            }
            catch (WebFaultException<ExceptionDetails> ExceptionDetails)
            {
                //log exceptions
                DebugLogger.LogError(ExceptionDetails);
                // An existing web fault is logged and passed on with its own status.
                throw ExceptionDetails;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                var exceptionDetails = new ExceptionDetails();
                // Every other failure reaches the client as InvalidWorkItems with HTTP 500,
                // whatever its cause.
                exceptionDetails.Status = (int)WAStatusCode.InvalidWorkItems;

                DebugLogger.LogDebug("ProjectRepository.GetSmartReportHtmlByQueryString::End");
                throw new WebFaultException<ExceptionDetails>(
                            exceptionDetails,
                            System.Net.HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogDebug("ProjectRepository.GetSmartReportHtmlByQueryString:: End");
            return htmlResult;
        }

        /// <summary>
        /// Runs one query for the whole report, with no batching or parallel tasks. queryText runs
        /// alone when workItemIds is null or empty, and otherwise with workItemIds as its id
        /// argument; the result is rendered to HTML with no time zone offset. Web faults pass
        /// through unchanged, and any other exception becomes an HTTP 500 fault with status
        /// InvalidWorkItems.
        /// </summary>
        public string GetSmartReportHtmlByWorkItemId(string queryText, string reportPath, string cssPath, string workItemUrl,string workItemIds = null)
        {
            DebugLogger.LogDebug("ProjectRepository.GetSmartReportHtmlByQueryString:: Start");
            string htmlResult = string.Empty;
            try
            {
                IServerElementBase[] serverElements;
                if (string.IsNullOrEmpty(workItemIds))
                {
                    serverElements = mPersistenceServer.ServerElements.GetByQuery(queryText, false, true);
                }
                else
                {
                    serverElements = mPersistenceServer.ServerElements.GetByQuery(queryText, workItemIds, false);
                }
                var smartReportUtility = new SmartReportUtility(mPersistenceServer);
                htmlResult = smartReportUtility.GetSmartSectionHtml(smartReportUtility, reportPath, cssPath, serverElements, workItemUrl, FileType.Html, false);
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                throw;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                var exceptionDetails = new ExceptionDetails();
                exceptionDetails.Status = (int)WAStatusCode.InvalidWorkItems;

                DebugLogger.LogDebug("ProjectRepository.GetSmartReportHtmlByQueryString::End");
                throw new WebFaultException<ExceptionDetails>(
                            exceptionDetails,
                            System.Net.HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogDebug("ProjectRepository.GetSmartReportHtmlByQueryString:: End");
            return htmlResult;
        }

        /// <summary>
        /// To get the smart report(GenerateReportFromWorkItems) for the selected work item Ids
        /// </summary>
        /// <param name="workItemIds"> work item ids as ilt of int </param>
        /// <param name="reportPath"> report of path </param>
        /// <param name="cssPath"> cssPath </param>
        /// <param name="workItemUrl"> work Item url </param>
        /// <param name="wiql"> work item </param>
        /// <param name="isAllowedTestApiWork"> allowed test api work item or not  </param>
        /// <param name="isSkipTestCase"> skip test case info </param>
        /// <param name="testPlanInfo"> test plan info</param>
        /// <param name="tzoffset"> tzoffset value </param>
        /// <returns> result as html </returns>
        public string GetSmartReportHtmlByWorkItemIds(IList<int> workItemIds, string reportPath, string cssPath, string workItemUrl, string wiql, bool isAllowedTestApiWork, bool isSkipTestCase, float tzoffset,List<KeyValuePair<string, int>> testPlanInfo,string testConfiguration=null, string component = null)
        {
            // Reads the token from the current request and connects the persistence server with
            // it, then builds the date format from the server's collection settings; a missing or
            // null setting throws here, before any report work starts.
            DebugLogger.LogDebug("ProjectRepository.GetSmartReportHtmlByWorkItemIds:: Start");
            var tokenKey = HttpContext.Current.Request.Headers["tokenkey"];
            this.mPersistenceServer.ConnectedProjectId(tokenKey);
            var collectionId = this.mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
            var collectionName = this.mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
            DateTimePatternInfo dateTimeFormatInfo = new DateTimePatternInfo(collectionId, collectionName, tzoffset);
            string ids = string.Empty;
            // Example: ids [4, 9, 12] become "4, 9, 12"; an empty list leaves ids as an empty
            // string.
            if (workItemIds.Count > 0)
            {
                ids += workItemIds[0].ToString();
                for (int i = 1; i < workItemIds.Count; i++)
                {
                    ids = ids + ", " + workItemIds[i].ToString();
                }
            }
            string smartResult = string.Empty;
            string queryText = string.Empty;
            // With wiql, the non-empty ids string sends GetSmartReportHtmlByQueryString to its
            // query path, which runs wiql per batch with no date format and no testPlanInfo, so no
            // counts are gathered. With an empty id list ids is empty, so the hierarchy path is
            // taken even when wiql is given.
            if (!string.IsNullOrEmpty(wiql))
            {
                queryText = wiql;
                smartResult = GetSmartReportHtmlByQueryString(workItemIds, queryText, reportPath, cssPath, workItemUrl, isAllowedTestApiWork, isSkipTestCase, ids, tzoffset, null,null, testConfiguration, component);
            }
            else
            {
                // Without wiql, null ids selects the hierarchy path, which receives the date
                // format built above and the caller's testPlanInfo to fill with counts.
                smartResult = GetSmartReportHtmlByQueryString(workItemIds, queryText, reportPath, cssPath, workItemUrl, isAllowedTestApiWork, isSkipTestCase, null, tzoffset, dateTimeFormatInfo,testPlanInfo,testConfiguration, component);
            }
            DebugLogger.LogDebug("ProjectRepository.GetSmartReportHtmlByWorkItemIds:: End");
            return smartResult;
        }

        /// <summary>
        /// Loads the work items by id, adds the children of each loaded element and renders them
        /// with FileType.Default. An empty id list returns an empty string without calling the
        /// server.
        /// </summary>
        public string GetSmartReportHtmlByWorkItemId(IList<int> workItemIds, string reportPath, string cssPath, string workItemUrl)
        {
            DebugLogger.LogDebug("ProjectRepository.GetSmartReportHtmlByWorkItemId:: Start");
            string smartResult = string.Empty;
            if (workItemIds.Count > 0)
            {
                var serverElements = this.mPersistenceServer.ServerElements.Get(workItemIds.ToArray(), true, true, false);
                foreach (var serverElement in serverElements)
                {
                    (serverElement as IServerElement).AddWorkItemChildren(true, true);
                }
                var smartReportUtility = new SmartReportUtility(mPersistenceServer);
                smartResult = smartReportUtility.GetSmartSectionHtml(smartReportUtility, reportPath, cssPath, serverElements, workItemUrl, FileType.Default, true);
            }
            DebugLogger.LogDebug("ProjectRepository.GetSmartReportHtmlByWorkItemId:: End");
            return smartResult;
        }

        /// <summary>
        /// Apis used for many services (UpdateWorkItemInfo, TestCaseExecution, Diff service, etc), take a look where it is 
        /// used in the whole code.
        /// </summary>
        public WorkItemInfoCollection GetWorkItems(IList<int> workItemIds, bool withPagesInfo = false)
        {

            // A null id list returns null, and so does a load that returns null or no elements,
            // which is also logged. An exception is logged and swallowed: thrown while loading it
            // yields null, and thrown during conversion it yields the collection already created,
            // possibly partly filled.
            if (workItemIds == null)
            {
                // empty server element Info not possible, so null    
                return null;
            }
            WorkItemInfoCollection serverElementInfo = null;
            try
            {
                var serverElements = mPersistenceServer.ServerElements.Get(workItemIds.ToArray(), true, true, false);

                if (serverElements == null || serverElements.Length <= 0)
                {
                    DebugLogger.LogError("Server element is Null");
                    return null;
                }

                serverElementInfo = new WorkItemInfoCollection();
                // Conversion runs at the LayoutInfo fetch level, and withPagesInfo is passed
                // through.
                BalCommonUtility.ConvertToWorkItemInfo(serverElements, serverElementInfo, fetchLevel: ServerElementFetchLevel.LayoutInfo, withPagesInfo: withPagesInfo);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return serverElementInfo;
        }

        /// <summary>
        /// API added for Work Items for backlog rendering
        /// </summary>
        public WorkItemInfoCollection GetWorkItems(string queryString, bool useCacheUpdates = true)
        {
            // Same null rules and exception handling as the id overload, but elements are loaded
            // by query, with useCacheUpdates passed through to GetByQuery.
            if (string.IsNullOrEmpty(queryString))
            {
                // empty server element Info not possible, so null    
                return null;
            }
            WorkItemInfoCollection serverElementInfo = null;
            try
            {
                var serverElements = mPersistenceServer.ServerElements.GetByQuery(queryString, true, true, 0, true, useCacheUpdates);

                if (serverElements == null || serverElements.Length <= 0)
                {
                    DebugLogger.LogError("Server element is Null");
                    return null;
                }

                serverElementInfo = new WorkItemInfoCollection();
                var assignedToNames = new List<string>();
                // Assigned-to display names are gathered first so the matching server users can be
                // looked up in one call and handed to the conversion.
                BalCommonUtility.GetAssignedToNamesFromWorkitems(serverElements, assignedToNames);


                var tfsUsers = mPersistenceServer.GetTfsUsersByDisplayNames(assignedToNames.ToArray());
                BalCommonUtility.ConvertToWorkItemInfo(serverElements, serverElementInfo, tfsUsers, fetchLevel: ServerElementFetchLevel.LayoutInfo);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return serverElementInfo;
        }
    }
}
