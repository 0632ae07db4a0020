/*
 * Builds the hierarchical data source for a horizontal traceability matrix from a chain of work
 * item queries, one QueryOutput per level, and turns work items into HorizontalMatrixWIModel rows
 * with display-ready field values. The first RunQueryForHorizontal runs each level's query in
 * order, putting the ids of matching work items found so far into the next query's @ids text. The
 * second overload does not run queries; it splits an already fetched list of work items and link
 * infos into levels. Both then walk the levels from last to first, link the rows with
 * WalkLinksForHorizontalMatrix and ProcessLinks, and return the first level's
 * LinkedMatrixDataSource. The conversion helpers below build each row's field list and render test
 * step attachments, test parameters, result details and DateTime values as HTML or formatted text.
 */
#region Using
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.TestManagement.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;

using WI = Microsoft.TeamFoundation.WorkItemTracking.Client;
using System.Diagnostics;
using Microsoft.VisualStudio.Services.WebApi;
#endregion

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class QueryRunnerForTraceability : QueryRunner
    {
        /// <summary>
        /// queryOutputs, hmCustomFields and queries line up by position: entry n of hmCustomFields
        /// gives the work item type for level n, and queries[n] is overwritten with that level's
        /// resolved text. Returns null when no level ran, when queryOutputs is empty or when the
        /// first level found no work items, and these early returns skip the test result step at
        /// the end. Any other exception is logged, and the method goes on with an empty data
        /// source.
        /// </summary>
        private HorizontalMatrixDataSource RunQueryForHorizontal(List<string> queries, List<HorizontalMatrixCustomField> hmCustomFields, List<QueryOutput> queryOutputs, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            DebugLogger.LogStart("QueryRunnerForTraceability", "RunQueryForHorizontal");
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            // Only queries is checked here; a null queryOutputs throws inside the try below and is
            // logged rather than thrown to the caller.
            if (queries == null)
            {
                throw new ArgumentNullException();
            }
            List<WI.WorkItemCollection> wiCollection = new List<WI.WorkItemCollection>();

            HorizontalMatrixDataSource flatDataSource2 = new HorizontalMatrixDataSource();
            try
            {
                // Refreshes the work item store's cache before any Query is built against that
                // store.
                WIProject.LocalWIProject.Store.RefreshCache();
                Dictionary<string, string> queryEditorContext = new Dictionary<string, string>();

                // The same context, carrying the local project name, is passed to every Query and
                // to RunFlatQuery.
                queryEditorContext.Add("project", this.WIProject.LocalWIProject.Name);



                bool isLinkQuery = false;
                bool isTreeQuery = false;
                int index = 0;

                foreach (QueryOutput qOutput in queryOutputs)
                {
                    string query = qOutput.QueryString;

                    // Every level after the first is rewritten from the results of the levels
                    // already run: each work item of this level's type in any earlier collection
                    // joins the @ids list. For example, if levels 0 and 1 both returned item 12 of
                    // that type and level 0 also returned item 30, the text for level 2 gets
                    // "12,30".
                    if (index > 0)
                    {
                        // The type is read from hmCustomFields at the same position, so that list
                        // needs at least as many entries as queryOutputs.
                        string witype = hmCustomFields[index].WiType;
                        List<int> ids = new List<int>();
                        foreach (WI.WorkItemCollection workItems in wiCollection)
                        {
                            // Get all the wi id of required type
                            List<int> workItemids = workItems.Cast<WI.WorkItem>().Select(wi => wi.Type.Name == witype ? wi.Id : 0).Where(id => id != default(int)).ToList();
                            ids.AddRange(workItemids);
                        }

                        // When no earlier item has this type, the query is blanked, and the empty
                        // check below skips the level without running it, so its
                        // QueryForWorkItemType and WorkItemCollection are not set here.
                        if (ids.Count == 0)
                        {
                            queries[index] = string.Empty;
                        }
                        else
                        {
                            // Duplicates are removed from the substituted text, so an item reached
                            // through two earlier levels appears there once.
                            List<int> distinctIds = ids.Distinct().ToList();
                            // Convert the the list to array/strings
                            string idsString = string.Join(",", distinctIds);
                            // replace the @ids text in the hierarchical query with the wi ids
                            queries[index] = query.Replace("@ids", idsString);
                            // The substitution starts from qOutput.QueryString, which keeps the
                            // @ids placeholder, not from the incoming queries entry;
                            // UpdatedQueryString records the result.
                            qOutput.UpdatedQueryString = queries[index];
                            // Update the query output wi so that it can be consumed to fetch traceability links
                            qOutput.SourceWorkItemIDs = ids;
                        }
                    }


                    // Level 0 runs its queries entry unchanged; each later level runs the
                    // substituted text, or nothing when it is empty.
                    string finalQuery = queries[index];
                    if (string.IsNullOrEmpty(finalQuery))
                    {
                        index++;
                        continue;
                    }
                    // The Query is kept on the output because the reverse pass below reads
                    // IsLinkQuery and IsTreeQuery from it.
                    Query query1 = new Query(this.WIProject.LocalWIProject.Store, finalQuery, queryEditorContext);
                    // pass the query to queryoutput to be consumed by Export matrix
                    qOutput.QueryForWorkItemType = query1;
                    isLinkQuery = query1.IsLinkQuery;
                    isTreeQuery = query1.IsTreeQuery;
                    // Link and tree queries return link pairs, so the distinct non-zero target ids
                    // are fetched as full work items through RunFlatQuery with the same text, and
                    // the pairs are kept for WalkLinksForHorizontalMatrix.
                    if (isLinkQuery || isTreeQuery)
                    {
                        // Run the linked query and return WorkItemLinkInfo
                        List<WorkItemLinkInfo> workItemLinkInfos = query1.RunLinkQuery().ToList();
                        // Get the distinct target Id
                        List<int> targetIds = workItemLinkInfos.Select(wli => wli.TargetId).Where(id => id != default(int)).Distinct().ToList();
                        // run the flat query to get all the target work items returned by the query
                        WI.WorkItemCollection workItemCollection1 = RunFlatQuery(finalQuery, queryEditorContext, targetIds);

                        qOutput.WorkItemCollection = workItemCollection1;
                        qOutput.WorkItemLinkInfos = workItemLinkInfos;
                    }
                    else
                    {
                        // Get the WI for the non link queries
                        WI.WorkItemCollection workItemCollection1 = query1.RunQuery();
                        qOutput.WorkItemCollection = workItemCollection1;
                    }
                    // Each level that actually ran adds its collection, which lets later levels
                    // draw their @ids from it; an empty wiCollection therefore means no query ran
                    // at all.
                    wiCollection.Add(qOutput.WorkItemCollection);
                    index++;
                }
                QueryOutput queryOutput = queryOutputs.FirstOrDefault();
                if (wiCollection.Count <= 0)
                {
                    return null;
                }

                if (queryOutput == null)
                {
                    return null;
                }

                WI.WorkItemCollection workItemCollection = queryOutput.WorkItemCollection;
                // The link types are copied once and shared by every ProcessLinks call in the
                // reverse pass.
                List<WI.WorkItemLinkType> workItemLinkTypes = new List<WI.WorkItemLinkType>(WorkItemStore.WorkItemLinkTypes);
                if (workItemCollection == null || workItemCollection.Count <= 0)
                {
                    return null;
                }
                //iterate from the last query as the child items need to be added to the flat data source first
                for (int i = queryOutputs.Count - 1; i >= 0; i--)
                {
                    // Because level 0 is handled last, its LinkedMatrixDataSource is the one read
                    // after this loop; levels without a collection are skipped.
                    QueryOutput queryOutput1 = queryOutputs[i];
                    WI.WorkItemCollection workItemCollection1 = queryOutput1.WorkItemCollection;
                    if (workItemCollection1 != null)
                    {
                        HorizontalMatrixDataSource dataSource = new HorizontalMatrixDataSource();
                        // Maps each work item type of this level to the distinct custom field
                        // names of all its hmCustomFields entries, skipping empty type names. For
                        // example, two Bug entries with fields [A, B] and [B, C] give Bug -> [A,
                        // B, C], and the union list receives A, B, B, C.
                        Dictionary<string, List<string>> witDisplayColumns = new Dictionary<string, List<string>>();
                        List<string> unionOfDisplayColumnsForHM = new List<string>();
                        for (int x = 0; x < queryOutput1.HmCustomFields.Count; x++)
                        {
                            string workItemTypeForDataSource = queryOutput1.HmCustomFields[x].WiType;
                            if (!string.IsNullOrEmpty(workItemTypeForDataSource) && !witDisplayColumns.ContainsKey(workItemTypeForDataSource))
                            {

                                List<string> distinctColumns = queryOutput1.HmCustomFields.FindAll(x1 => String.Equals(x1.WiType, workItemTypeForDataSource)).SelectMany(x1 => x1.CustomFields).ToList<string>();
                                witDisplayColumns.Add(workItemTypeForDataSource, distinctColumns.Distinct().ToList());
                                //Do the union of all the columns of the display columns
                                unionOfDisplayColumnsForHM.AddRange(distinctColumns);
                            }
                        }

                        // Each work item becomes a row with the columns configured for its type,
                        // or with null columns when the type has no entry.
                        for (int x = 0; x < workItemCollection1.Count; x++)
                        {

                            try
                            {
                                // Work items from a project other than the local project get no
                                // row.
                                if (workItemCollection1[x].Project.Id == WIProject.LocalWIProject.Id)
                                {
                                    List<string> columns = null;
                                    string workItemTypeForDataSource = workItemCollection1[x].Type.Name;
                                    WI.WorkItem wi = workItemCollection1[x];
                                    // The type lookup ignores case, and a default KeyValuePair,
                                    // whose key is null, means no configured type matched.
                                    KeyValuePair<string, List<string>> kvp = witDisplayColumns.FirstOrDefault(kvp1 => kvp1.Key.Equals(workItemTypeForDataSource, StringComparison.OrdinalIgnoreCase));
                                    if (!kvp.Equals(default(KeyValuePair<string, List<string>>)))
                                    {
                                        columns = kvp.Value;
                                    }
                                    HorizontalMatrixWIModel horizontalMatrixWIModel = ConvertToHorizontalMatrixWIModel(workItemCollection1[x], columns, dateTimeFormat, tzoffset, isTimeStampShow);
                                    // On a match the row's type is set to the spelling used in
                                    // hmCustomFields, so rows carry the configured name even when
                                    // the item's casing differs.
                                    if (!kvp.Equals(default(KeyValuePair<string, List<string>>)))
                                    {
                                        horizontalMatrixWIModel.wiType = kvp.Key;
                                    }
                                    dataSource.Add(horizontalMatrixWIModel);

                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // A link query that is not also a tree query counts as link-only; this
                        // decides both the early exit below and the value passed to
                        // WalkLinksForHorizontalMatrix.
                        bool isLinkQueryOnly = queryOutput1.QueryForWorkItemType.IsLinkQuery && !queryOutput1.QueryForWorkItemType.IsTreeQuery;
                        // index is 0, this means that there is only one query for hierarchical, so no need to do the linked query
                        if (queryOutputs.Count <= 1 && !isLinkQueryOnly)
                        {
                            // With at most one output this level is also the last one handled, so
                            // stopping here leaves the plain, unlinked rows as the result.
                            queryOutput1.LinkedMatrixDataSource = dataSource;
                            break;
                        }

                        // Rows are linked from this level's WorkItemLinkInfos, passing -1 for
                        // link-only queries and 2 otherwise, along with the level's own
                        // collection.
                        dataSource = WalkLinksForHorizontalMatrix(queryOutput1.WorkItemLinkInfos, queryOutput1.HmCustomFields, null, dataSource, isLinkQueryOnly ? -1 : 2, null, dateTimeFormat, tzoffset, true, workItemCollection1);
                        queryOutput1.LinkedMatrixDataSource = dataSource;
                        //Process the parent work items for the sibling links
                        ProcessLinks(queryOutput1.WorkItemTypes, queryOutputs, dataSource, workItemLinkTypes);
                        Stopwatch sw1 = new Stopwatch();
                        sw1.Start();
                        // Receives the union of this level's display columns built above; its run
                        // time is logged on its own.
                        UpdateLinkComment(dataSource, workItemCollection1, unionOfDisplayColumnsForHM);
                        sw1.Stop();
                        DebugLogger.LogInfo($"UpdateLinkComment Time: {sw1.Elapsed.Minutes}:{sw1.Elapsed.Seconds}:{sw1.Elapsed.Milliseconds}");
                    }
                }
                // Only level 0's linked rows are returned; the other levels' sources are reachable
                // only through their own QueryOutput.
                flatDataSource2 = queryOutput.LinkedMatrixDataSource;



            }
            catch (Exception ex)
            {
                // After logging, execution still reaches the test result step with whatever
                // flatDataSource2 holds.
                Helper.Log(LogLevel.Error, ex);

            }
            Stopwatch sw3 = new Stopwatch();
            sw3.Start();
            // Runs on every path that gets this far, including after a caught error, and the log
            // reports the count in mTestCaseIDForTestResult with the elapsed time.
            flatDataSource2 = SetTestResultFieldInDataSource(flatDataSource2, hmCustomFields);
            sw3.Stop();
            Helper.Log(LogLevel.Debug, $"Time taken to TestCaseResult of work item count {mTestCaseIDForTestResult.Count} is {sw3.Elapsed.Minutes}:{sw3.Elapsed.Seconds}:{sw3.Elapsed.Milliseconds} min:secs:mil ");

            sw.Stop();
            DebugLogger.LogInfo($"Time taken to RunQueryForHorizontal is {sw.Elapsed.Minutes} minutes {sw.Elapsed.Seconds} seconds");
            DebugLogger.LogEnd("QueryRunnerForTraceability", "RunQueryForHorizontal");
            return flatDataSource2;
        }

        /// <summary>
        /// Follows the query-based overload but takes work items and link infos already fetched and
        /// assigns them to levels by type instead of running queries, matching links by TemporaryId
        /// rather than Id. It neither filters by project nor sets test result fields. The null
        /// returns cover the same empty cases, and exceptions are logged with the empty data source
        /// returned.
        /// </summary>
        private HorizontalMatrixDataSource RunQueryForHorizontal(List<string> queries, List<HorizontalMatrixCustomField> hmCustomFields, List<QueryOutput> queryOutputs, List<IWorkItem> workItems, List<WorkItemLinkInfo> infos, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            if (queries == null)
            {
                throw new ArgumentNullException();
            }
            List<IWorkItem> wiCollection = new List<IWorkItem>();

            HorizontalMatrixDataSource flatDataSource2 = new HorizontalMatrixDataSource();
            try
            {
                WIProject.LocalWIProject.Store.RefreshCache();
                Dictionary<string, string> queryEditorContext = new Dictionary<string, string>();

                queryEditorContext.Add("project", this.WIProject.LocalWIProject.Name);

                List<int> ids = new List<int>();
                // iteration starts at -1 and is incremented first, so it equals qOutput's position
                // and indexes hmCustomFields in step with queryOutputs.
                int iteration = -1;

                foreach (QueryOutput qOutput in queryOutputs)
                {
                    iteration++;

                    // Matching is an exact, case-sensitive comparison with the level's WiType;
                    // levels that share a type each receive the same items.
                    List<IWorkItem> workItems2 = workItems.FindAll(x => x.Type == hmCustomFields[iteration].WiType);
                    ids.AddRange(workItems2.Select(x => x.TemporaryId));
                    qOutput.SourceWorkItemIDs = ids;
                    qOutput.WorkItems = workItems2;
                    wiCollection.AddRange(workItems2);

                    // Get all the WorkItemLinkInfo for the work items returned by the batch call

                    if (workItems2.Count == 0)
                    {
                        // A level without items still gets an empty, non-null link list, and the
                        // null check below covers the rest, so every output this loop reaches ends
                        // with WorkItemLinkInfos set.
                        qOutput.WorkItemLinkInfos = new List<WorkItemLinkInfo>();
                    }

                    foreach (IWorkItem workItem in workItems2)
                    {
                        // Each item collects both the links where it is the source and those where
                        // it is the target, so a link between two items of the same level is added
                        // twice; the Distinct in the reverse pass removes such repeats.
                        List<WorkItemLinkInfo> infos2 = infos.FindAll(x => x.SourceId == workItem.TemporaryId);

                        if (qOutput.WorkItemLinkInfos == null)
                        {
                            qOutput.WorkItemLinkInfos = new List<WorkItemLinkInfo>();
                        }
                        if (infos2.Count > 0)
                        {
                            infos2 = infos2.Distinct().ToList();
                            qOutput.WorkItemLinkInfos.AddRange(infos2);

                        }
                        List<WorkItemLinkInfo> infos3 = infos.FindAll(x => x.TargetId == workItem.TemporaryId);
                        if (infos3.Count > 0)
                        {
                            infos3 = infos3.Distinct().ToList();
                            qOutput.WorkItemLinkInfos.AddRange(infos3);
                        }
                    }

                }
                // Returns null when no supplied work item matched any level's type, when
                // queryOutputs is empty or when level 0 matched nothing.
                if (wiCollection.Count <= 0)
                {
                    return null;
                }

                QueryOutput queryOutput = queryOutputs.FirstOrDefault();
                if (queryOutput == null)
                {
                    return null;
                }

                List<IWorkItem> workItemCollection = queryOutput.WorkItems;
                List<WI.WorkItemLinkType> workItemLinkTypes = new List<WI.WorkItemLinkType>(WorkItemStore.WorkItemLinkTypes);
                if (workItemCollection == null || workItemCollection.Count <= 0)
                {
                    return null;
                }

                    // One data source holds a row for every supplied work item, whether or not it
                    // matched a level, each with an empty link type, and every level below starts
                    // from this same instance.
                    HorizontalMatrixDataSource dataSource = new HorizontalMatrixDataSource();

                foreach (IWorkItem workItem in workItems)
                { 
                    dataSource.Add(ConvertToHorizontalMatrixWIModel(workItem, dateTimeFormat, tzoffset, isTimeStampShow, ""));
                }
                //iterate from the last query as the child items need to be added to the flat data source first
                for (int i = queryOutputs.Count - 1; i >= 0; i--)
                {
                    QueryOutput queryOutput1 = queryOutputs[i];
                    List<IWorkItem> workItemCollection1 = queryOutput1.WorkItems;
                    if (workItemCollection1 != null)
                    {
                        HorizontalMatrixDataSource dataSource2 = dataSource;
                        // Drops the repeats left by collecting links from both ends;
                        // WorkItemLinkInfos is non-null here for each output the first loop
                        // reached.
                        queryOutput1.WorkItemLinkInfos = queryOutput1.WorkItemLinkInfos.Distinct().ToList();
                        // Here the early exit depends on the number of hmCustomFields entries, not
                        // on the number of outputs or on the kind of query.
                        if (hmCustomFields.Count <= 1)
                        {
                            queryOutput1.LinkedMatrixDataSource = dataSource2;
                            break;
                        }

                        // Always passes -1, and forwards isTimeStampShow where the query-based
                        // overload passes true.
                        dataSource2 = WalkLinksForHorizontalMatrix(queryOutput1.WorkItemLinkInfos, queryOutput1.HmCustomFields, null, dataSource2, -1, null, dateTimeFormat, tzoffset, isTimeStampShow);
                        queryOutput1.LinkedMatrixDataSource = dataSource2;
                        //Process the parent work items for the sibling links
                        ProcessLinks(queryOutput1.WorkItemTypes, queryOutputs, dataSource2, workItemLinkTypes);
                    }
                }
                // The result is whatever WalkLinksForHorizontalMatrix returned for level 0, or the
                // shared source itself when the early exit was taken.
                flatDataSource2 = queryOutput.LinkedMatrixDataSource;


            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);

            }
            return flatDataSource2;
        }


        /// <summary>
        /// This method converts the TFS sdk work item data to a collection of the HorizontalMatrixWIModel
        /// </summary>
        /// <param name="workItems"></param>
        /// <param name="dateTimeFormat"></param>
        /// <param name="tzoffset"></param>
        /// <param name="isTimeStampShow"></param>
        /// <returns></returns>
        private HorizontalMatrixDataSource ConvertWorkItemsToHMDatasource(List<IWorkItem> workItems, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            // Builds two levels only: each item and its direct Children, whose rows keep the empty
            // links source they were created with. If a conversion throws, the rows added so far
            // are returned.
            HorizontalMatrixDataSource horizontalMatrixDS = new HorizontalMatrixDataSource();
            try
            {
                foreach (IWorkItem witem in workItems)
                {
                    HorizontalMatrixWIModel hmWorkItem = ConvertToHorizontalMatrixWIModel(witem, dateTimeFormat, tzoffset, isTimeStampShow, "");
                    if (witem.Children != null && witem.Children.Count > 0)
                    {
                        HorizontalMatrixDataSource hmDSLink = new HorizontalMatrixDataSource();
                        foreach (IWorkItem witemChild in witem.Children)
                        {
                            HorizontalMatrixWIModel hmChildWIModel = ConvertToHorizontalMatrixWIModel(witemChild, dateTimeFormat, tzoffset, isTimeStampShow, "");
                            hmDSLink.Add(hmChildWIModel);
                        }
                        // Replaces the empty links source created by
                        // ConvertToHorizontalMatrixWIModel; items without children keep that empty
                        // source.
                        hmWorkItem.links = hmDSLink;
                    }
                    horizontalMatrixDS.Add(hmWorkItem);
                }
            }
            catch(Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return horizontalMatrixDS;

        }

        /// <summary>
        /// This method converts the TFS sdk work item data to a collection of the HorizontalMatrixWIModel
        /// </summary>
        /// <param name="workItems"></param>
        /// <param name="dateTimeFormat"></param>
        /// <param name="tzoffset"></param>
        /// <param name="isTimeStampShow"></param>
        /// <returns></returns>
        public HorizontalMatrixDataSource ConvertWorkItemsForTestRecurssive(WrapperCollection<IWorkItem> workItems, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            // Converts the whole Children tree depth first and marks every row with link type
            // vLink; recursion ends at a null or empty Children collection, which yields an empty
            // source.
            HorizontalMatrixDataSource horizontalMatrixDS = new HorizontalMatrixDataSource();
            try
            {
                if (workItems != null && workItems.Count > 0)
                {
                    foreach (IWorkItem workItem in workItems)
                    {
                        HorizontalMatrixWIModel model = ConvertToHorizontalMatrixWIModel(workItem, dateTimeFormat, tzoffset, isTimeStampShow, "vLink");
                        // The recursive result replaces the empty links source, so a leaf ends
                        // with an empty, non-null links.
                        model.links = ConvertWorkItemsForTestRecurssive(workItem.Children, dateTimeFormat, tzoffset, isTimeStampShow);
                        horizontalMatrixDS.Add(model);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception at any depth is logged in that call, which returns the rows built
                // so far, so the parent still receives a partial subtree.
                DebugLogger.LogError(ex);
            }
            return horizontalMatrixDS;

        }

        /// <summary>
        /// This method converts the work item to horizontal matrix workitem
        /// </summary>
        /// <param name="workItem"></param>
        /// <param name="dateTimeFormat"></param>
        /// <param name="tzoffset"></param>
        /// <param name="isTimeStampShow"></param>
        /// <param name="linkType"></param>
        /// <returns></returns>
        public HorizontalMatrixWIModel ConvertToHorizontalMatrixWIModel(IWorkItem workItem, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true, string linkType = "")
        {
            // A null work item yields null rather than a row.
            if (workItem == null)
            {
                return null;
            }
            HorizontalMatrixWIModel hmWorkItem = new HorizontalMatrixWIModel();
            hmWorkItem.wiType = workItem.Type;
            hmWorkItem.id = workItem.Id;
            hmWorkItem.title = workItem.Title;
            hmWorkItem.state = workItem.State;
            // uid takes TemporaryId, the value the fetched-items overload uses to match link
            // infos, while id keeps Id.
            hmWorkItem.uid = workItem.TemporaryId;
            // links starts empty and non-null so callers can fill or replace it.
            hmWorkItem.links = new HorizontalMatrixDataSource();
            List<string> tempColumns = new List<string>()
            {
                "System.Id",
                CONST_SYSTEM_TITLE
            };
            // customFields holds one entry per field in the item's field order, with values
            // rendered by GetHorizontalCustomFields.
            hmWorkItem.customFields = GetHorizontalCustomFields(workItem, dateTimeFormat, tzoffset, isTimeStampShow);
            // An empty linkType leaves the model's own default linkType in place.
            if (!string.IsNullOrEmpty(linkType))
            {
                hmWorkItem.linkType = linkType;
            }
            return hmWorkItem;
        }

        /// <summary>
        /// Returns one (name, value) pair per field. A field whose processing throws is logged and
        /// left out, while a failure in the attachment or parameter formatting keeps the raw value.
        /// Only two kinds of item get special handling: the type Test Step Run and the type in
        /// CONST_HORIZONTALMATRIX_TESTRESULT.
        /// </summary>
        private List<Tuple<string, string>> GetHorizontalCustomFields(IWorkItem workItem, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            List<Tuple<string, string>> result = new List<Tuple<string, string>>();
            try
            {
                bool isWorkItemTestStepRun = false;
                bool isTestSuite = false;
                if (workItem.Type == "Test Step Run")
                {
                    isWorkItemTestStepRun = true;
                }
                else if (workItem.Type == CONST_HORIZONTALMATRIX_TESTRESULT)
                {
                    isTestSuite = true;
                }
                for (int i = 0; i < workItem.Fields.Count; i++)
                {
                    try
                    {
                        IField field = workItem.Fields[i];
                        string stringValue = string.Empty;
                        // A null value becomes an empty string, which also keeps the DateTime
                        // branch below from running.
                        if (field.Value != null)
                        {
                            stringValue = field.Value.ToString();
                        }
                        try
                        {
                            if (isWorkItemTestStepRun)
                            {
                                if (field.Name == "Attachment")
                                {
                                    if (!string.IsNullOrEmpty(stringValue))
                                    {
                                        string template = String.Empty;
                                        string url = String.Empty;
                                        string strAttachments = stringValue;
                                        string attachment = String.Empty;
                                        // Reads the src of each img tag in the attachment HTML;
                                        // each pair's first item becomes the link text and its
                                        // second the href.
                                        List<Tuple<string, string>> fileAttachment2 = CommonUtility.GetAllTagsFromHTML(strAttachments, "//img", "src");
                                        attachment = string.Empty;
                                        foreach (Tuple<string, string> fa in fileAttachment2)
                                        {
                                            string name = fa.Item1;
                                            url = fa.Item2;
                                            // URL and name are HTML-encoded before they go into
                                            // the anchor, and anchors are joined with <br>, so two
                                            // images give two links on separate lines.
                                            template = "<a target=\"_blank\" href='" + WebUtility.HtmlEncode(url) + "'>" + WebUtility.HtmlEncode(name) + "</a>";

                                            if (String.IsNullOrEmpty(attachment))
                                            {
                                                attachment += template;
                                            }
                                            else
                                            {
                                                attachment = attachment + "<br>" + template;
                                            }
                                        }
                                        // If the HTML has no img tags, the value becomes empty
                                        // even though the field had text.
                                        stringValue = attachment;
                                    }
                                }
                                else if (field.Name == "Test Parameters")
                                {
                                    // Test step run parameters use their own formatter; result
                                    // parameters go through SetParameterFormatForTestResults
                                    // below.
                                    stringValue = SetParameterFormatForTestStepRun(stringValue);
                                }
                            }
                            else if (isTestSuite)
                            {
                                if (field.Name == "Test Parameters")
                                {
                                    stringValue = SetParameterFormatForTestResults(stringValue);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A formatting failure here is logged and the field keeps the
                            // unformatted string.
                            DebugLogger.LogError(ex);
                        }
                        // Details is handled outside the inner try; AddValueInTemplate catches its
                        // own errors and then returns the value unchanged.
                        if (isTestSuite && field.Name == "Details")
                        {
                            stringValue = AddValueInTemplate(stringValue, dateTimeFormat, tzoffset, isTimeStampShow);
                        }
                        // A DateTime field is reformatted only when a format is given and the
                        // value is non-empty; Convert.ToDateTime reads the raw field.Value, and a
                        // failure drops the field through the outer catch.
                        if (dateTimeFormat != null && field.FieldDataType == "DateTime" && !string.IsNullOrEmpty(stringValue))
                        {
                            DateTime dateTime = Convert.ToDateTime(field.Value);
                            bool DateToUtcApply = CommonUtility.GetIsDateToUtcApplyValue(dateTime.Kind);
                            stringValue = CommonUtility.GetFormattedDateTimePattern(dateTime, dateTimeFormat, tzoffset, DateToUtcApply, isTimeStampShow);
                        }
                        Tuple<string, string> tupple = new Tuple<string, string>(field.Name, stringValue);
                        result.Add(tupple);
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                    }
                }
            }
            catch(Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return result;
        }

        private string AddValueInTemplate(string val, string dateTimeFormat, float tzoffset, bool isTimeStampShow)
        {
            try
            {
                if (!String.IsNullOrEmpty(val))
                {
                    string str = String.Empty; string result = String.Empty;
                    List<Tuple<string, string>> details = CommonUtility.Deserialize<List<Tuple<string, string>>>(val);
                    // Within a block the first two values fill the bold heading, the third Start
                    // Time, the fourth Duration, the fifth Comments and the sixth Attachments.
                    string template1 = "<b>Iteration @item1 @item2</b>, Duration: @item4,<br>Start Time: @item3<br>Comments: @item5<br>Attachments: @item6";
                    int iCounter = 0;
                    int rowCount = 5;
                    str = template1;
                    // With seven pairs or fewer only one block can close, and its heading reads
                    // Test followed by the second value, so the first value does not appear.
                    if (details.Count <= 7)
                    {
                        str = str.Replace("Iteration @item1", "Test");
                    }
                    for (int r = 0; r < details.Count; r++)
                    {
                        iCounter++;
                        Tuple<string, string> tpl = details[r];
                        string colName = tpl.Item1; string colValue = tpl.Item2;

                        if (colName == "Start Date" && dateTimeFormat != null)
                        {
                            DateTime dateTime = Convert.ToDateTime(colValue);
                            bool DateToUtcApply = CommonUtility.GetIsDateToUtcApplyValue(dateTime.Kind);
                            colValue = CommonUtility.GetFormattedDateTimePattern(dateTime, dateTimeFormat, tzoffset, DateToUtcApply, isTimeStampShow);
                        }
                        string displayValue = colName == "Attachment" ? colValue : WebUtility.HtmlEncode(colValue);
                        // iCounter runs from 1 to 6 within a block; every value except an
                        // Attachment is HTML-encoded, since attachment values are already HTML.
                        str = str.Replace("@item" + iCounter.ToString(), displayValue);
                        // An empty comment or attachment also removes its label and the line break
                        // before it.
                        if (String.IsNullOrEmpty(colValue))
                        {
                            if (colName == "Comment")
                            {
                                str = str.Replace("<br>Comments: ", "");
                            }
                            else if (colName == "Attachment")
                            {
                                str = str.Replace("<br>Attachments: ", "");
                            }
                        }
                        // A block closes after the pair at r = 5, 11, 17 and so on, and closed
                        // blocks are joined with <br>. For example, 12 pairs close at r = 5 and r
                        // = 11 and give two blocks.
                        if (r == rowCount)
                        {
                            rowCount = rowCount + 6;
                            iCounter = 0;
                            if (String.IsNullOrEmpty(result))
                            {
                                result = str;
                            }
                            else
                            {
                                result = result + "<br>" + str;
                            }
                            str = template1;
                        }
                    }
                    val = result;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return val;
        }

        /// <summary>
        /// Turns serialized test parameters, a list of (name, values) pairs, into one HTML line per
        /// parameter, with names and values HTML-encoded. For example [("Browser", ["Edge",
        /// "Chrome"]), ("User", ["a"])] gives "Browser = Edge, Chrome&lt;br&gt;User = a". There is
        /// no try here, so a deserialize failure reaches the caller's catch, which keeps the raw
        /// text.
        /// </summary>
        private string SetParameterFormatForTestResults(string val)
        {
            if (!String.IsNullOrEmpty(val))
            {
                // Deserialize Test Parameten colum wise
                List<Tuple<string, List<string>>> details = CommonUtility.Deserialize<List<Tuple<string, List<string>>>>(val);
                string result = string.Empty;
                foreach (Tuple<string, List<string>> tpl in details)
                {
                    string row = string.Empty;
                    foreach (string item in tpl.Item2)
                    {
                        if (string.IsNullOrEmpty(row))
                        {
                            row = WebUtility.HtmlEncode(item);
                        }
                        else
                        {
                            row = row + ", " + WebUtility.HtmlEncode(item);
                        }
                    }
                    if (string.IsNullOrEmpty(result))
                    {
                        result = WebUtility.HtmlEncode(tpl.Item1) + " = " + row;
                    }
                    else
                    {
                        result = result + "<br>" + WebUtility.HtmlEncode(tpl.Item1) + " = " + row;
                    }
                }
                val = result;
            }
            // Null or empty input comes back unchanged.
            return val;
        }

    }
}
