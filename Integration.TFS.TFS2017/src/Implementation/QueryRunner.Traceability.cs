/*
 * Fills test result values into a nested horizontal matrix, rebuilds linked work items from stored
 * query outputs, flattens traceability trees and converts TFS work items into traceability models.
 * Test results come from the shared TestResultFetchedData map, keyed by work item id, and are
 * pushed down the matrix level by level; GetFilteredTestResultList narrows the custom field list
 * at each level. ProcessLinks swaps each link for a subtree built by GetWorkItemFromQueryOutput,
 * which picks a matching QueryOutput and clones part of it through CreateCopy. CreateCopy and
 * ProcessLinks trim the remaining type sequence with GetFilterdWITypeList. The converters resolve
 * link type ends through WorkItemStore once per call and then attach each item's outgoing links by
 * source id.
 */
using torneTo.Web.Common;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Integration.TFS.TFS2017.Implementation {
    // Custom code for Traceability query
    internal partial class QueryRunnerForTraceability : QueryRunner {

        #region Private members
        /*
         * Recurssive method to set test result in dataset custom fields
         */
        HorizontalMatrixDataSource SetTestResultFieldInDataSource(HorizontalMatrixDataSource dataSource, List<HorizontalMatrixCustomField> hmCustomFields) {

            // Any missing input returns the data source untouched; the recursive call below also
            // lands here when GetFilteredTestResultList hands back null for a deeper level.
            if (dataSource == null || dataSource.Count == 0 || TestResultFetchedData == null || TestResultFetchedData.Count == 0 || hmCustomFields == null || hmCustomFields.Count == 0) {
                return dataSource;
            }

            //Check if hmCustomfield list contain Test Result field

            int indexOfTestResult = hmCustomFields.FindIndex(x => string.Equals(x.WiType, CONST_WI_TYPE_TESTCASE, StringComparison.OrdinalIgnoreCase) && (x.CustomFields.Contains(CONST_HORIZONTALMATRIX_TESTRESULT)));

            // Test results are written only when some Test Case entry in the field configuration
            // asks for the test result column.
            if (indexOfTestResult < 0) {
                return dataSource;
            }

            List<HorizontalMatrixWIModel> currWI = null;
            List<int> keys = TestResultFetchedData.Keys.ToList();
            int count = TestResultFetchedData.Count;
            Tuple<string, string> testResultTuple = null;

            // Walks the fetched results, not the data source, so each id is looked up once;
            // FindAll catches every row that repeats the same id at this level.
            for (int i = 0; i < count; i++) {
                try {
                    int id = keys[i];

                    currWI = dataSource.FindAll(x => x.id == id);

                    if (currWI == null || currWI.Count == 0) {
                        continue;
                    }

                    // The tuple is appended, not replaced, so rows at this level get one more
                    // custom field entry per call.
                    testResultTuple = new Tuple<string, string>(CONST_HORIZONTALMATRIX_TESTRESULT, TestResultFetchedData[id]);

                    currWI.ForEach(x => {
                        x.customFields.Add(testResultTuple);
                    });

                } catch (Exception ex) {
                    Helper.Log(LogLevel.Fatal, ex);
                }
            }

            // Second pass: descends into each row's links with a field list cut down to the types
            // after this row's type, e.g. Requirement followed by Test Case yields only the Test
            // Case entry for the children.
            for (int i = 0; i < dataSource.Count; i++) {

                HorizontalMatrixWIModel wi = dataSource[i];

                if (wi != null && wi.links != null && wi.links.Count != 0) {
                    List<HorizontalMatrixCustomField> filteredCustomFields = GetFilteredTestResultList(hmCustomFields, wi.wiType);
                    wi.links = SetTestResultFieldInDataSource(wi.links, filteredCustomFields);
                }
            }
            return dataSource;
        }

        /// <summary>
        /// Query based variant: unlike the method above it overwrites an existing test result tuple
        /// instead of adding one, and it passes the same unfiltered field list to every level;
        /// index is only increased on each recursion.
        /// </summary>
        HorizontalMatrixDataSource SetTestResultFieldInDataSourceForQueryBasedType(HorizontalMatrixDataSource dataSource, List<HorizontalMatrixQueryBasedTypeField> hmCustomFields, int index) {

            DebugLogger.LogInfo($"QueryRunnerForTraceability.{nameof(SetTestResultFieldInDataSourceForQueryBasedType)}() Start");
            if (dataSource == null || dataSource.Count == 0 || TestResultFetchedData == null || TestResultFetchedData.Count == 0 || hmCustomFields == null || hmCustomFields.Count == 0) {
                DebugLogger.LogInfo($"QueryRunnerForTraceability.{nameof(SetTestResultFieldInDataSourceForQueryBasedType)}() End");
                return dataSource;
            }

            try{
                //Check if hmCustomfield list contain Test Result field

                int indexOfTestResult = hmCustomFields.FindIndex(x => (x.CustomFields.Contains(CONST_HORIZONTALMATRIX_TESTRESULT)));

                // No configured field mentions the test result column, so nothing is written at
                // this level or below.
                if (indexOfTestResult < 0) {
                    return dataSource;
                }
                foreach (var wi in dataSource) {
                    try {
                        if (TestResultFetchedData.ContainsKey(wi.id)) {
                            // Only the first tuple whose key matches exactly (ordinal, case
                            // sensitive) is replaced; if a row has no such tuple, nothing is added
                            // for it.
                            for (int cust = 0; cust < wi.customFields.Count; cust++) {
                                if (wi.customFields[cust].Item1 == CONST_HORIZONTALMATRIX_TESTRESULT) {
                                    Tuple<string, string> testResultTuple = new Tuple<string, string>(CONST_HORIZONTALMATRIX_TESTRESULT, TestResultFetchedData[wi.id]);
                                    wi.customFields[cust] = testResultTuple;
                                    break;
                                }
                            }
                        }
                        // Recursion goes into links whether or not this row had a result, because
                        // a child may have one even when its parent does not.
                        if (wi.links != null && wi.links.Count != 0) {
                            wi.links = SetTestResultFieldInDataSourceForQueryBasedType(wi.links, hmCustomFields, index + 1);
                        }
                    } catch (Exception ex) {
                        // The inner catch skips just this row; the outer catch covers the
                        // FindIndex step.
                        DebugLogger.LogError(ex);
                    }
                }
            } catch (Exception ex) {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogInfo($"QueryRunnerForTraceability.{nameof(SetTestResultFieldInDataSourceForQueryBasedType)}() End");
            return dataSource;
        }

        /*
         * Recurssive method to update work item section from actual query
         */
        void ProcessLinks(List<string> workItemTypes, List<QueryOutput> queryOutputs, HorizontalMatrixDataSource horizontalDS, List<WorkItemLinkType> linkTypes) {
            DebugLogger.LogInfo($"QueryRunnerForTraceability.ProcessLinks() Start");
            try {
                if (horizontalDS == null) {
                    return;
                }
                // Starting value only; it is recomputed for each linked item from a fresh copy of
                // workItemTypes, because GetFilterdWITypeList removes entries from the list it is
                // given.
                List<string> localWorkItemTypes = new List<string>(workItemTypes);

                for (int i = 0; i < horizontalDS.Count; i++) {
                    HorizontalMatrixWIModel wi = horizontalDS[i];
                    if (wi != null && wi.id > 0) {
                        //Once we have all dependent Work Item available, we have to process parts when user expanding dependent links for specifc WI
                        //in this case parts have to replaced with dependent
                        if (wi.links != null && wi.links.Count != 0) {

                            //Setting  dependent side WI, considering TFS max limit 200 Id, we are processing it in pair of 10 WI
                            int count = wi.links.Count;
                            // Links are split into slices of at most ten, e.g. 23 links give
                            // ranges (0,10), (10,10) and (20,3); GetRange returns separate lists,
                            // so removing from and adding to wi.links below does not disturb the
                            // loops.
                            List<List<HorizontalMatrixWIModel>> wiLinkPairList = new List<List<HorizontalMatrixWIModel>>();
                            int wiLinkPairListItemCount = 10;

                            for (int iter = 0; iter < count; iter += wiLinkPairListItemCount) {
                                wiLinkPairList.Add(wi.links.GetRange(iter, Math.Min(wiLinkPairListItemCount, wi.links.Count - iter)));
                            }

                            foreach (var workItemsSet in wiLinkPairList) {
                                foreach (HorizontalMatrixWIModel linkedWI in workItemsSet) {
                                    if ((linkedWI != null) && (linkedWI.id > 0)) {

                                        // Remaining types after the linked item's own type, e.g.
                                        // [Requirement, Test Case, Test Result] with a Test Case
                                        // link leaves [Test Result].
                                        localWorkItemTypes = GetFilterdWITypeList(linkedWI.wiType, new List<string>(workItemTypes));
                                        HorizontalMatrixWIModel newWI = GetWorkItemFromQueryOutput(linkedWI, queryOutputs, localWorkItemTypes, linkTypes);
                                        if ((newWI != null) && (newWI.id > 0)) {
                                            // The rebuilt item keeps the custom fields already on
                                            // the old link, including any test result tuple set
                                            // earlier.
                                            newWI.customFields = linkedWI.customFields;
                                            // The old link is removed and the new one appended, so
                                            // each replaced link moves to the end of wi.links; a
                                            // null result leaves the original link in place.
                                            wi.links.Remove(linkedWI);
                                            wi.links.Add(newWI);
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            } catch (Exception ex) {
                DebugLogger.LogError($"{ex} @ QueryRunnerForTraceability.{nameof(ProcessLinks)}()");
            }
            DebugLogger.LogInfo($"QueryRunnerForTraceability.ProcessLinks() End");
        }

        /*
         * Create HorizontalMatrixWIModel object from query output
         */
        HorizontalMatrixWIModel GetWorkItemFromQueryOutput(HorizontalMatrixWIModel wiModel, List<QueryOutput> queryOutputs, List<string> filteredTypes, List<WorkItemLinkType> linkTypes) {

            // No types remain to expand, so only the item and its direct links are copied, and
            // those links get no children of their own.
            if (filteredTypes.Count == 0) {
                //copy this item and return after
                HorizontalMatrixWIModel copyModel = CreateCopy(wiModel, 1);
                return copyModel;
            }
            
            // The flag is read from the first output alone, so queryOutputs must not be empty once
            // this point is reached.
            bool isSpecificWorkItems = queryOutputs[0].IsSpecificWorkItems;
            
            bool isTreeQuery = false;
            // Check query type
            if (wiModel.linkType == "vLink") {
                //we are are getting wiToWi link recursions
                isTreeQuery = true;
            }

            //Sensitive to QueryType
            QueryOutput newQOutput = null;
            // Tree query links are matched on uid, others on id. The first try wants an output
            // whose type sequence is the item's own type plus every remaining type.
            if (isTreeQuery) {
                newQOutput = queryOutputs.FirstOrDefault(v => v.SourceWorkItemIDs != null && v.SourceWorkItemIDs.Contains(wiModel.uid) && (v.WorkItemTypes.Count == (filteredTypes.Count + 1)));
            } else {
                newQOutput = queryOutputs.FirstOrDefault(v => v.SourceWorkItemIDs != null && v.SourceWorkItemIDs.Contains(wiModel.id) && (v.WorkItemTypes.Count == (filteredTypes.Count + 1)));
            }

            // In case of dynamic query(such as top level direct and indirect child) we cannot get exact sequence of filtered WI types(such as TestCase Run TestCase).
            // Hence need to iterate from higher order sequence(TestCase Run TestCase) towards lower order (TestCase)
            if (newQOutput == null) {
                // Fallback from longest to shortest sequence, e.g. three remaining types try
                // counts 3, 2 and then 1, taking the first output that holds the item.
                for (int i = filteredTypes.Count; i > 0; i--) {
                    if (isTreeQuery) {
                        newQOutput = queryOutputs.FirstOrDefault(v => v.SourceWorkItemIDs != null && v.SourceWorkItemIDs.Contains(wiModel.uid) && (v.WorkItemTypes.Count == i));
                    } else {
                        newQOutput = queryOutputs.FirstOrDefault(v => v.SourceWorkItemIDs != null && v.SourceWorkItemIDs.Contains(wiModel.id) && (v.WorkItemTypes.Count == i));
                    }
                    if (newQOutput != null) {
                        break;
                    }
                }
            }

            //If we didn't found query output then return itself
            if (newQOutput == null) {
                //make copy of this item and return after
                int maxDepthOfInvestigation = filteredTypes.Count(t => t == wiModel.wiType);
                List<string> newWITypes = null;
                // With no output found, the default depth is how often the item's own type appears
                // among the remaining types, zero if it does not appear; for specific work item
                // queries the full remaining depth is used and the copy is limited to the
                // remaining types.
                if (isSpecificWorkItems) {
                    maxDepthOfInvestigation = filteredTypes.Count;
                    newWITypes = filteredTypes;
                }
                HorizontalMatrixWIModel copyModel = CreateCopy(wiModel, maxDepthOfInvestigation, newWITypes);
                return copyModel;
            }

            var datasource = newQOutput.LinkedMatrixDataSource;
            // An output without a linked data source gives a one level copy of the incoming item.
            if (datasource == null) {
                HorizontalMatrixWIModel copyModel = CreateCopy(wiModel, 1);
                return copyModel;
            }

            //get item
            HorizontalMatrixWIModel newWI = datasource.Find(w => w != null && w.id == wiModel.id);
            //Updating links type for copied item so it will under query node link
            //ex. in test plan query, test cases can be part of Test Suite/Run and Test section
            //so we should show them under specific section
            
            if (isTreeQuery) {
                // For tree queries the lookup by uid replaces the id match found above, since the
                // same id can appear under several parents.
                newWI = datasource.Find(w => w != null && w.uid == wiModel.uid);
            }

            // Copies the caller's link type and reference name onto the item held in the stored
            // query output, so the copy appears under the same link section as the item it
            // replaces.
            if (newWI != null) {
                newWI.linkType = wiModel.linkType;
                newWI.linkRefName = wiModel.linkRefName;
            }
            // Copies as many levels as there are remaining types; CreateCopy returns null when the
            // item was not found.
            HorizontalMatrixWIModel copyWI = CreateCopy(newWI, filteredTypes.Count);
            return copyWI;
        }

        /*
         * To create copy of WI model from already fetched one
         */
        private HorizontalMatrixWIModel CreateCopy(HorizontalMatrixWIModel wi, int copyLevel, List<string> linksWIType = null) {

            // CreateCopy clones a node and up to copyLevel levels of links below it; a null node
            // gives null, which callers treat as not found.
            if (wi == null) {
                return null;
            }

            // Scalar fields are copied and customFields gets a new list, so adding tuples to the
            // copy does not touch the source; links always start empty.
            HorizontalMatrixWIModel newWI = new HorizontalMatrixWIModel {
                id = wi.id,
                title = wi.title,
                areaPath = wi.areaPath,
                iteration = wi.iteration,
                state = wi.state,
                priority = wi.priority,
                assignedTo = wi.assignedTo,
                wiType = wi.wiType,
                linkRefName = wi.linkRefName,
                level = wi.level,
                customFields = new List<Tuple<string, string>>(wi.customFields),
                linkType = wi.linkType,
                uid = wi.uid,
                links = new HorizontalMatrixDataSource()
            };

            // Level zero ends the recursion, so a copy made with level 1 has its direct links,
            // each with no links of its own.
            if (copyLevel == 0) {
                return newWI;
            }

            int nextCopyLevel = copyLevel - 1;
            List<HorizontalMatrixWIModel> newLinks = new List<HorizontalMatrixWIModel>();

            int count = wi.links == null ? 0 : wi.links.Count;
            HorizontalMatrixWIModel link = null;
            // A null type list copies every non-null link; otherwise only links whose type is
            // listed are copied.
            bool isDefaultCopy = (linksWIType == null);
            List<string> newLinksWIType = null;

            for (int iter = 0; iter < count; iter++) {
                link = wi.links[iter];
                if (link != null) {
                    if (isDefaultCopy || linksWIType.Contains(link.wiType)) {
                        // Each kept link passes on only the types after its own type, e.g. [Test
                        // Case, Test Result] with a Test Case link gives [Test Result], so each
                        // level narrows the filter.
                        if (!isDefaultCopy && linksWIType.Contains(link.wiType)) {
                            newLinksWIType = new List<string>(linksWIType);
                            newLinksWIType = GetFilterdWITypeList(link.wiType, newLinksWIType);
                        }

                        HorizontalMatrixWIModel newLink = CreateCopy(link, nextCopyLevel, newLinksWIType);
                        newLinks.Add(newLink);
                    }
                }
            }
            newWI.links.AddRange(newLinks);
            return newWI;
        }

        /**
       * Method to update filtered list of required WI according to last selected
       */
        List<string> GetFilterdWITypeList(String filteredTill, List<string> wiTypes) {

            // An empty or missing type, or an empty list, gives a new empty list, which callers
            // read as nothing left to expand.
            if (String.IsNullOrEmpty(filteredTill) || wiTypes == null || wiTypes.Count == 0) {
                return new List<string>();
            }
            //Remove items till last selected
            if (wiTypes.Contains(filteredTill)) {
                // Removes the matched type and everything before it in place, e.g. [A, B, C] with
                // B leaves [C]; a type not in the list leaves it whole.
                int index = wiTypes.IndexOf(filteredTill);
                wiTypes.RemoveRange(0, index + 1);
            }

            return wiTypes;
        }

        /*
         * Method to get list of Custom fields including only Test Result field for part of selected WI
         */
        List<HorizontalMatrixCustomField> GetFilteredTestResultList(List<HorizontalMatrixCustomField> hmCustomFields, string currentWiType) {

            List<HorizontalMatrixCustomField> filteredCustomFields = null;

            // Returns null, not an empty list, on missing input so the recursive setter stops at
            // the next level.
            if (String.IsNullOrEmpty(currentWiType)  || hmCustomFields == null || hmCustomFields.Count == 0) {
                return filteredCustomFields;
            }
            //Check is test result available in hotmatrix custom field, otherwise no need to show test result for tesc case
            int itemIndextest = hmCustomFields.FindIndex(x => string.Equals(x.WiType, CONST_WI_TYPE_TESTCASE, StringComparison.OrdinalIgnoreCase) && (x.CustomFields.Contains(CONST_HORIZONTALMATRIX_TESTRESULT, StringComparer.OrdinalIgnoreCase)));

            // Without a Test Case entry that asks for test results, no level below needs a result
            // either.
            if (itemIndextest == -1) {
                return filteredCustomFields;
            }


            // The matching below is case insensitive and uses the first entry for the given type.
            int itemIndex = hmCustomFields.FindIndex(x => string.Equals(x.WiType, currentWiType, StringComparison.OrdinalIgnoreCase));
            int maxLength = hmCustomFields.Count - 1;

            // The result is every entry after the current type, e.g. four entries with the type at
            // index 1 give maxLength 3 and GetRange(2, 2). The last entry or an unknown type gives
            // null.
            if (itemIndex > -1 && itemIndex < maxLength) {

                filteredCustomFields = hmCustomFields.GetRange(itemIndex + 1, maxLength - itemIndex);

            }

            return filteredCustomFields;
        }

        List<HorizontalMatrixCustomField> GetFilteredTestResultListFroQueryBasedType(List<HorizontalMatrixQueryBasedTypeField> hmCustomFields, string currentWiType) {

            List<HorizontalMatrixCustomField> filteredCustomFields = null;

            if (String.IsNullOrEmpty(currentWiType) || hmCustomFields == null || hmCustomFields.Count == 0) {
                return filteredCustomFields;
            }
            int itemIndextest = hmCustomFields.FindIndex(x => x.CustomFields.Contains(CONST_HORIZONTALMATRIX_TESTRESULT, StringComparer.OrdinalIgnoreCase));

            return filteredCustomFields;
        }

        // Create flat data source
        static TraceabilityWIModelCollection GetFlatTraceabilityWIModel(TraceabilityWIModelCollection wiCol, int index, int level) {
            // GetFlatTraceabilityWIModel runs pre-order: each node is followed by its whole
            // subtree before its next sibling.
            if (wiCol == null || wiCol.Count == 0) {
                return new TraceabilityWIModelCollection();
            }
            TraceabilityWIModelCollection wiWiModelFlat = new TraceabilityWIModelCollection();
            for (int i = 0; i < wiCol.Count; i++) {
                if (wiCol[i] != null) {
                    index = wiWiModelFlat.Count == 0 ? index : wiWiModelFlat.Count;
                    wiWiModelFlat.AddRange(GetFlatTraceabilityWIModel(wiCol[i], index, level));
                }

            }
            return wiWiModelFlat;
        }
        static TraceabilityWIModelCollection GetFlatTraceabilityWIModel(TraceabilityWIModel wi, int index, int level) {
            if (wi == null) {
                return new TraceabilityWIModelCollection();
            }
            TraceabilityWIModelCollection wiWiModelFlat = new TraceabilityWIModelCollection();
            // Sets depth on the item itself. Example: root A with children B and C, and B with
            // child D, gives A(0), B(1), D(2), C(1).
            wi.level = level;
            wiWiModelFlat.Add(wi);
            wiWiModelFlat.AddRange(GetFlatTraceabilityWIModel(wi.childrens, wiWiModelFlat.Count, level + 1));
            return wiWiModelFlat;
        }

        /*
         * Conversion of TFS object model to contract object model
         */
        public static TraceabilityWIModelCollection ConvertToTraceabilityWIModel(List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem> workItems, bool traverseLinks) {

            // Each item is converted by the single item overload with the same traverseLinks flag,
            // in input order.
            if (workItems == null || workItems.Count == 0) {
                return new TraceabilityWIModelCollection();
            }

            TraceabilityWIModelCollection wiCol = new TraceabilityWIModelCollection();

            for (int i = 0; i < workItems.Count; i++) {
                wiCol.Add(ConvertToTraceabilityWIModel(workItems[i], traverseLinks));
            }
            return wiCol;
        }
        TraceabilityWIModelCollection ConvertToTraceabilityWIModel(List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem> workItems, List<WorkItemLinkInfo> wiLinkInfo) {

            if (workItems == null || workItems.Count == 0) {
                return new TraceabilityWIModelCollection();
            }

            TraceabilityWIModelCollection wiCol = new TraceabilityWIModelCollection();

            // Converting link(link based on source) details in LinkRef map
            bool hasLinkInfo = wiLinkInfo != null && wiLinkInfo.Count > 0;
            // Link type ends are resolved once per distinct link type id, not once per link, and
            // duplicates of the same end are skipped.
            List<WorkItemLinkTypeEnd> linkTypeIds = new List<WorkItemLinkTypeEnd>();
            if (hasLinkInfo) {
                // Converting link(link based on source) details in LinkRef map
                List<int> linkedIds = wiLinkInfo.Select(x => x.LinkTypeId).ToList();
                linkedIds = linkedIds.Distinct().ToList();
                WorkItemLinkTypeEnd linkInfo = null;
                for (int i = 0; i < linkedIds.Count; i++) {
                    // Looks up each id in the store's link type ends; a null result is left out of
                    // the list.
                    linkInfo = WorkItemStore.WorkItemLinkTypes.LinkTypeEnds.GetById(linkedIds[i]);
                    if (linkInfo != null && !linkTypeIds.Contains(linkInfo)) {
                        linkTypeIds.Add(linkInfo);
                    }
                }
            }

            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem workItem in workItems) {
                if (workItem != null) {
                    try {
                        TraceabilityWIModel wiModel = new TraceabilityWIModel {
                            wiType = workItem.Type.Name,
                            areaPath = workItem.AreaPath,
                            iteration = workItem.IterationPath,
                            id = workItem.Id,
                            title = workItem.Title,
                            state = workItem.State,
                            links = new TraceabilityWILinkCollection()
                        };
                        // Only links whose source is this item are attached; without link info
                        // each item keeps the empty link collection set above.
                        if (hasLinkInfo) {

                            // Build link collection
                            List<WorkItemLinkInfo> links = wiLinkInfo.FindAll(x => x.SourceId == wiModel.id);
                            wiModel.links = this.ConvertToTraceabilityWiLinkCollection(links, linkTypeIds);

                        }
                        wiCol.Add(wiModel);
                    } catch (Exception ex) {
                        Helper.Log(LogLevel.Fatal, ex);
                    }
                }
            }
            return wiCol;
        }

        /// <summary>
        /// Same conversion for REST client work items: values come from the Fields dictionary by
        /// reference name, and a missing field or a null id throws inside the try and drops that
        /// item.
        /// </summary>
        TraceabilityWIModelCollection ConvertToTraceabilityWIModelForWebApi(List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem> workItems, List<WorkItemLinkInfo> wiLinkInfo) {

            if (workItems == null || workItems.Count == 0) {
                return new TraceabilityWIModelCollection();
            }

            TraceabilityWIModelCollection wiCol = new TraceabilityWIModelCollection();

            // Converting link(link based on source) details in LinkRef map
            bool hasLinkInfo = wiLinkInfo != null && wiLinkInfo.Count > 0;
            List<WorkItemLinkTypeEnd> linkTypeIds = new List<WorkItemLinkTypeEnd>();
            if (hasLinkInfo) {
                // Converting link(link based on source) details in LinkRef map
                List<int> linkedIds = wiLinkInfo.Select(x => x.LinkTypeId).ToList();
                linkedIds = linkedIds.Distinct().ToList();
                WorkItemLinkTypeEnd linkInfo = null;
                for (int i = 0; i < linkedIds.Count; i++) {
                    linkInfo = WorkItemStore.WorkItemLinkTypes.LinkTypeEnds.GetById(linkedIds[i]);
                    if (linkInfo != null && !linkTypeIds.Contains(linkInfo)) {
                        linkTypeIds.Add(linkInfo);
                    }
                }
            }

            foreach (Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem workItem in workItems) {
                if (workItem != null) {
                    try {
                        // Each field is cast straight to string or int, so a value of another type
                        // also throws and the item is skipped.
                        TraceabilityWIModel wiModel = new TraceabilityWIModel {
                            wiType = (string)workItem.Fields["System.WorkItemType"],
                            areaPath = (string)workItem.Fields["System.AreaPath"],
                            iteration = (string)workItem.Fields["System.IterationPath"],
                            id = (int)workItem.Id,
                            title = (string)workItem.Fields[CONST_SYSTEM_TITLE],
                            state = (string)workItem.Fields["System.State"],
                            links = new TraceabilityWILinkCollection()
                        };
                        if (hasLinkInfo) {

                            // Build link collection
                            List<WorkItemLinkInfo> links = wiLinkInfo.FindAll(x => x.SourceId == wiModel.id);
                            wiModel.links = this.ConvertToTraceabilityWiLinkCollection(links, linkTypeIds);

                        }
                        wiCol.Add(wiModel);
                    } catch (Exception ex) {
                        Helper.Log(LogLevel.Fatal, ex);
                    }
                }
            }
            return wiCol;
        }
        #endregion
    }
}
