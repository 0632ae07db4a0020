/*
 * Converts Team Foundation work items, link lists, revision trees and nested metadata trees into
 * traceability models and horizontal matrix data sources. Flat conversions map each work item's
 * standard fields into a model and fill its custom field pairs through GetHorizontalCustomFields,
 * optionally filtering by work item type, explicit id list or link state. Two recursive paths
 * build hierarchies: one walks a SmartDocsMetaInfo tree against an ordered list of matrix rows and
 * collects accepted ids into a caller-owned list, and the other walks revision tree nodes and
 * records each work item's revision in a caller-owned dictionary. Custom field extraction also
 * adds test case ids to the shared mTestCaseIDForTestResult list when a test result column is
 * requested but the work item has no such field.
 */
using System;
using System.Net;
using System.Linq;
using torneTo.Web.Common;
using Torrarix.TfsClients.Api;
using System.Collections.Generic;
using System.Data;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.TestManagement.Client;



namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class QueryRunnerForTraceability : QueryRunner
    {
        /// <summary>
        /// Credentials held by the runner as a plain auto-property; none of the conversions in this
        /// part read it.
        /// </summary>
        public System.Net.ICredentials mCredentials
        {
            get;
            set;
        }

        /// <summary>
        /// Wrapper to hold WorkItem revisions
        /// </summary>
        private partial class QueryOutput
        {
            /// <summary>
            /// List of WorkItem Revisions
            /// </summary>
            public WorkItemCollection WorkItemCollection { get; set; }

            /// <summary>
            /// List of WorkItemLinkInfo
            /// </summary>
            public List<WorkItemLinkInfo> WorkItemLinkInfos { get; set; }

            /// <summary>
            /// Converted Revision list as hierarchy based on links
            /// </summary>
            public HorizontalMatrixDataSource MatrixDataSource { get; set; }
        }

        /// <summary>
        /// Helper method to convert a list of tfs WorkItem link infos into a TraceabilityWILinkCollection
        /// </summary>
        /// <param name="wiLinks">List of WorkItemLinkInfo</param>
        /// <returns></returns>
        private TraceabilityWILinkCollection ConvertToTraceabilityWiLinkCollection(List<WorkItemLinkInfo> wiLinks, List<WorkItemLinkTypeEnd> tfsLinkTypeEndList)
        {
            // Null or empty input in either list yields an empty collection rather than null, so
            // callers can iterate the result without a null check.
            if (wiLinks == null || wiLinks.Count == 0 || tfsLinkTypeEndList == null || tfsLinkTypeEndList.Count == 0)
                return new TraceabilityWILinkCollection();

            TraceabilityWILinkCollection traceabilityWILinkCollection = new TraceabilityWILinkCollection();

            WorkItemLinkTypeEnd tfsLinkTypeEnd = null;

            // Each link's LinkTypeId is looked up by Id among the supplied link type ends, and the
            // first end that matches is used. For example, a link with LinkTypeId 2 and ends with
            // ids 1 and 2 takes end 2's Name as linkTitle and its topology as linkType. Links
            // whose type has no matching end are skipped.
            for (int i = 0; i < wiLinks.Count; i++)
            {
                // The try is inside the loop, so a failure on one link is logged and the remaining
                // links are still converted; the result can therefore be partial.
                try
                {
                    tfsLinkTypeEnd = tfsLinkTypeEndList.FirstOrDefault(x => x.Id == wiLinks[i].LinkTypeId);

                    if (tfsLinkTypeEnd == null)
                        continue;

                    // The stored id is the link's TargetId, meaning the work item at the other end
                    // of the link, not the source item.
                    traceabilityWILinkCollection.Add(new TraceabilityWILink()
                    {
                        id = wiLinks[i].TargetId,
                        linkTitle = tfsLinkTypeEnd.Name,
                        linkType = tfsLinkTypeEnd.LinkType.LinkTopology.ToString()
                    });
                }
                catch (Exception ex)
                {
                    Helper.Log(LogLevel.Error, ex);
                }
            }
            return traceabilityWILinkCollection;
        }

        /// <summary>
        /// Helper method to convert a tfs WorkItem object into a TraceabilityWIModel
        /// </summary>
        /// <param name="workItem">WorkItem object</param>
        /// <returns></returns>
        public static TraceabilityWIModel ConvertToTraceabilityWIModel(Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem workItem, bool traverseLinks)
        {
            // A null work item gives null rather than an empty model.
            if (workItem == null)
                return null;

            // links starts as an empty collection, so the model's links are never null even when
            // traverseLinks is false and the link conversion below is skipped.
            TraceabilityWIModel traceabilityWIModel = new TraceabilityWIModel()
            {
                wiType = workItem.Type.Name,
                areaPath = workItem.AreaPath,
                iteration = workItem.IterationPath,
                id = workItem.Id,
                title = workItem.Title,
                state = workItem.State,
                links = new TraceabilityWILinkCollection()
            };

            /// convert to links only if need to traverse next level.
            if (traceabilityWIModel != null && traverseLinks)
            {
                //convert links of work item to specific format
                traceabilityWIModel.links = ConvertToTraceabilityWiLinkCollection(workItem.WorkItemLinks);
            }
            // Links are converted only one level deep: target ids are stored, and the target work
            // items are not converted here.
            return traceabilityWIModel;
        }

        /// <summary>                           
        /// Helper method to convert a tfs WorkItem collection into a TraceabilityWIModelCollection
        /// </summary>
        /// <param name="workItems">WorkItemCollection</param>
        /// <returns></returns>
        public static TraceabilityWIModelCollection ConvertToTraceabilityWIModel(WorkItemCollection workItems, bool traverseLinks)
        {
            // Null or empty input returns an empty collection, not null.
            if (workItems == null || workItems.Count == 0)
                return new TraceabilityWIModelCollection();

            TraceabilityWIModelCollection traceabilityWIModels = new TraceabilityWIModelCollection();

            //loop tfs workitems and add traceabilityWIModel into tracebilityWIModelCollection
            for (int i = 0; i < workItems.Count; i++)
            {
                // Every item is converted with the same traverseLinks flag, and the output keeps
                // the input order.
                traceabilityWIModels.Add(ConvertToTraceabilityWIModel(workItems[i], traverseLinks));
            }
            return traceabilityWIModels;
        }

        /// <summary>
        /// Helper method to convert a tfs WorkItem link collection into a TraceabilityWILinkCollection
        /// </summary>
        /// <param name="links">WorkItemLinkCollection</param>
        /// <returns></returns>
        public static TraceabilityWILinkCollection ConvertToTraceabilityWiLinkCollection(WorkItemLinkCollection links)
        {
            // Null or empty link collections give an empty result.
            if (links == null || links.Count == 0)
                return new TraceabilityWILinkCollection();

            TraceabilityWILinkCollection traceabilityWILinkCollection = new TraceabilityWILinkCollection();

            // A link is kept only when RemovedBy is null or empty, or exactly equals
            // CONST_TFS_WI_REMOVEDBY_DEFAULT_CHECK (an ordinal, case-sensitive comparison); any
            // other RemovedBy value excludes the link.
            for (int i = 0; i < links.Count; i++)
            {
                //if removed by has some valud we can exclude that item
                if (string.IsNullOrEmpty(links[i].RemovedBy) || string.Equals(links[i].RemovedBy, CONST_TFS_WI_REMOVEDBY_DEFAULT_CHECK))
                {
                    // linkTitle comes from the link end's Name, and linkType is the string form of
                    // that end's link type topology.
                    traceabilityWILinkCollection.Add(new TraceabilityWILink()
                    {
                        id = links[i].TargetId,
                        linkTitle = links[i].LinkTypeEnd.Name,
                        linkType = links[i].LinkTypeEnd.LinkType.LinkTopology.ToString()
                    });
                }
            }
            return traceabilityWILinkCollection;
        }

        /// <summary>
        /// Recursively matches a metadata tree against hmCustomRows, an ordered list of matrix
        /// levels, and returns null on invalid input or a top-level type mismatch. Otherwise it
        /// returns a collection holding zero or one model, whose links hold matching descendants.
        /// Each accepted node's id is appended to allWiIds in pre-order, so the caller's list grows
        /// across the whole recursion.
        /// </summary>
        private static HorizontalMatrixDataSource ConvertToHorizontalMatrixDataSource(SmartDocsMetaInfo smartDocItem, List<HorizontalMatrixCustomField> hmCustomRows, ref List<int> allWiIds, Dictionary<string, string> linkTypesDic, bool isTopLevel = false)
        {
            if ((hmCustomRows == null || hmCustomRows.Count == 0) || smartDocItem == null)
                return null;

            // At the top level, the item's type must equal the first row's WiType, ignoring case.
            // Otherwise the method logs and returns null instead of an empty collection.
            if (isTopLevel && hmCustomRows[0] != null)
            {
                //in case of top level item type need to be same
                if (!string.Equals(hmCustomRows[0].WiType, smartDocItem.Type, StringComparison.OrdinalIgnoreCase))
                {
                    DebugLogger.LogDebug($"ConvertToHorizontalMatrixWIModel type rootitem is not same hmType:smartDocType {hmCustomRows[0].WiType}:{smartDocItem.Type}");
                    return null;
                }
            }

            string hmType = "";
            HorizontalMatrixDataSource horizontalMatrixDataSource = new HorizontalMatrixDataSource();
            int rowIndex = 0;
            HorizontalMatrixWIModel horizontalMatrixWIModel = null;
            bool linkFilterCheckPassed = false;
            string linkRefName = string.Empty;

            try
            {
                // The top-level item is pinned to row 0 and bypasses link-type filtering, because
                // it was not reached through a link.
                if (isTopLevel)
                {
                    hmType = hmCustomRows[0].WiType;
                    rowIndex = 0;
                    linkFilterCheckPassed = true;
                }
                else
                {
                    //has to fetch rowindex so that above levels are skipped. Normaly search will be done in top most level
                    rowIndex = hmCustomRows.FindIndex(x => string.Equals(x.WiType, smartDocItem.Type, StringComparison.OrdinalIgnoreCase)
                        && (x.LinkTypes == null || x.LinkTypes.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL) || x.LinkTypesAsName.Contains(smartDocItem.LinkType)));

                    //check wi type is matching
                    if (rowIndex > -1)
                    {
                        // rowIndex is the first row whose type matches the item, ignoring case,
                        // and whose link filter is null, contains the allow-all marker, or lists
                        // the item's link type by name. Rows are searched from the start, so
                        // levels can be skipped. With rows [Epic, Feature, Story], an Epic's
                        // children are matched against [Feature, Story], and a Story child lands
                        // at index 1. When nothing matches, rowIndex is -1 and the node is
                        // dropped.
                        hmType = hmCustomRows[rowIndex].WiType;
                        linkFilterCheckPassed = true;

                        //linkValue Translation to hash
                        if (!string.IsNullOrEmpty(smartDocItem.LinkType) && linkTypesDic != null && linkTypesDic.ContainsValue(smartDocItem.LinkType))
                        {
                            // This is a reverse lookup by value. The first dictionary key whose
                            // value equals the link type becomes linkRefName, and the
                            // ContainsValue check above guarantees that such a key exists.
                            linkRefName = linkTypesDic.FirstOrDefault(x => x.Value == smartDocItem.LinkType).Key;
                        }
                    }
                }

                // This also repeats the type comparison. For child items the FindIndex predicate
                // already ensured it, and for top-level items the earlier check did.
                if (linkFilterCheckPassed && !string.IsNullOrEmpty(hmType) && string.Equals(smartDocItem.Type, hmType, StringComparison.OrdinalIgnoreCase))
                {
                    horizontalMatrixWIModel = new HorizontalMatrixWIModel() { id = smartDocItem.Id, wiType = smartDocItem.Type, linkRefName = linkRefName, linkType = smartDocItem.LinkType, level = smartDocItem.Level };
                    // The id is added before the children are visited, so allWiIds lists parents
                    // ahead of their descendants.
                    allWiIds.Add(horizontalMatrixWIModel.id);

                    //proceess hm child only they are less then total hm customfields rows and child count is more then 0
                    if ((rowIndex + 1) < hmCustomRows.Count && smartDocItem.Children != null && smartDocItem.Children.Count > 0)
                    {
                        //get only child hm customfields reference.
                        List<HorizontalMatrixCustomField> childHMCustomRows = new List<HorizontalMatrixCustomField>();
                        // Children are matched only against rows after the matched row. For
                        // example, rowIndex 0 with 3 rows gives GetRange(1, 2). When the matched
                        // row is the last one, the condition above is false and the children are
                        // not visited.
                        childHMCustomRows.AddRange(hmCustomRows.GetRange((rowIndex + 1), (hmCustomRows.Count - (rowIndex + 1))));

                        horizontalMatrixWIModel.links = new HorizontalMatrixDataSource();
                        SmartDocsMetaInfo item = null;
                        HorizontalMatrixDataSource tempHMColl = null;

                        for (int i = 0; i < smartDocItem.Children.Count; i++)
                        {
                            item = smartDocItem.Children[i];
                            tempHMColl = null;
                            if (item != null && !string.IsNullOrEmpty(item.Type))
                            {
                                // Children recurse with isTopLevel left false, so they go through
                                // row lookup and link filtering. Null children and children with
                                // an empty Type are skipped.
                                tempHMColl = ConvertToHorizontalMatrixDataSource(item, childHMCustomRows, ref allWiIds, linkTypesDic);
                                if (tempHMColl != null && tempHMColl.Count > 0)
                                {
                                    // A child's result holds at most one model. Empty results are
                                    // not added, so a child with no matching row is dropped along
                                    // with its whole subtree.
                                    horizontalMatrixWIModel.links.AddRange(tempHMColl);
                                }
                            }
                        }
                    }

                    horizontalMatrixDataSource.Add(horizontalMatrixWIModel);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, and whatever was built so far is returned;
                // this may be an empty collection.
                DebugLogger.LogError(ex);
            }
            // When the type or link filter fails, an empty collection is returned here, unlike the
            // early exits, which return null.
            return horizontalMatrixDataSource;
        }

        /// <summary>
        /// This is half of a mutual recursion with the RevTreeNode overload of
        /// ConvertToHorizontalMatrixWIModel, which calls back here for each node's Children. Null
        /// input returns an empty collection.
        /// </summary>
        private HorizontalMatrixDataSource ConvertToHorizontalMatrixDataSource(List<torneTo.Web.Common.Entities.RevisionLink.RevTreeNode> wiTreeHierarchy, ref Dictionary<int, int> wiRevList, Dictionary<string, string> linkTypesDic)
        {
            if (wiTreeHierarchy == null || wiTreeHierarchy.Count == 0)
                return new HorizontalMatrixDataSource();

            //create output object
            HorizontalMatrixDataSource horizontalMatrixDataSource = new HorizontalMatrixDataSource();
            torneTo.Web.Common.Entities.RevisionLink.RevTreeNode wiNode = null;
            for (int i = 0; i < wiTreeHierarchy.Count; i++)
            {
                wiNode = wiTreeHierarchy[i];
                // Nodes without work item info or with an id of 0 or less are skipped, along with
                // their subtrees.
                if (wiNode != null && wiNode.WorkItemInfo != null && wiNode.WorkItemInfo.WorkItemId > 0)
                {
                    var match = ConvertToHorizontalMatrixWIModel(wiNode, ref wiRevList, linkTypesDic);
                    if (match != null)
                    {
                        horizontalMatrixDataSource.Add(match);
                    }
                }
            }
            return horizontalMatrixDataSource;
        }

        private HorizontalMatrixWIModel ConvertToHorizontalMatrixWIModel(torneTo.Web.Common.Entities.RevisionLink.RevTreeNode wiNode, ref Dictionary<int, int> wiRevList, Dictionary<string, string> linkTypesDic)
        {
            // Invalid nodes return null, and the caller above then leaves them out.
            if (wiNode == null || wiNode.WorkItemInfo == null || wiNode.WorkItemInfo.WorkItemId <= 0)
                return null;

            HorizontalMatrixWIModel horizontalMatrixWIModel = null;

            int wiID = wiNode.WorkItemInfo.WorkItemId;
            // Live items get -1 for both revision and update id. Otherwise the node's stored
            // revision and update id are kept.
            var wiRev = wiNode.WorkItemInfo.IsLive ? -1 : wiNode.WorkItemInfo.WorkItemRev;
            var wiUpdateId = wiNode.WorkItemInfo.IsLive ? -1 : wiNode.WorkItemInfo.WorkItemUpdateId;

            string linkRefName = string.Empty;
            //linkValue Translation to hash
            if (!string.IsNullOrEmpty(wiNode.LinkType) && linkTypesDic != null && linkTypesDic.ContainsValue(wiNode.LinkType))
            {
                // Same reverse value-to-key lookup as in the metadata conversion; linkRefName
                // stays empty when the link type is not a value in the dictionary.
                linkRefName = linkTypesDic.FirstOrDefault(x => x.Value == wiNode.LinkType).Key;
            }

            try
            {
                horizontalMatrixWIModel = new HorizontalMatrixWIModel
                {
                    id = wiID,
                    revisionId = wiRev,
                    updateId = wiUpdateId,
                    linkType = wiNode.LinkType,
                    wiType = wiNode.WorkItemInfo.Type,
                    linkRefName = linkRefName
                };

                // The title is read from the "Title" entry of FieldValues and also stored as the
                // only custom field, under CONST_SYSTEM_TITLE. When FieldValues is null, neither
                // title nor customFields is set.
                if (wiNode.WorkItemInfo.FieldValues != null)
                {
                    string systemTitleWIField = "Title";
                    string titleValue = wiNode.WorkItemInfo.FieldValues.GetFieldValue(systemTitleWIField);
                    horizontalMatrixWIModel.title = titleValue;
                    horizontalMatrixWIModel.customFields = new List<Tuple<string, string>>()
                    {
                        new Tuple<string, string>(CONST_SYSTEM_TITLE, titleValue)
                    };
                }

                // The first revision recorded for an id wins. For example, if id 42 appears at
                // revision 3 and later at revision 5, the dictionary keeps 3 and the later
                // occurrence is only logged. After this step, the node's children are converted
                // recursively into links.
                if (wiRevList.ContainsKey(wiID))
                {
                    DebugLogger.LogDebug($"wiID already exist in dic wiID:revID - {wiID}:{wiRev}");
                }
                else
                {
                    wiRevList.Add(wiID, wiRev);
                }

                //build next level
                horizontalMatrixWIModel.links = ConvertToHorizontalMatrixDataSource(wiNode.Children, ref wiRevList, linkTypesDic);
            }
            catch (Exception ex)
            {
                // On an exception the model may be partly filled, for example without links, and
                // it is still returned rather than null.
                DebugLogger.LogDebug($"ConvertToHorizontalMatrixWIModel wiID:revID - {wiID}:{wiRev}");
                DebugLogger.LogError(ex);
            }
            return horizontalMatrixWIModel;
        }

        /// <summary>
        /// Helper method to convert a tfs WorkItem revision collection into a HorizontalMatrixDataSource
        /// </summary>
        /// <param name="workItems">WorkItem revision collection</param>
        /// <returns></returns>
        public HorizontalMatrixDataSource ConvertToHorizontalMatrixDataSource(WorkItemCollection workItems, HorizontalMatrixCustomField hmCustomField, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            // A null field definition, a null collection or an empty collection each give an empty
            // result.
            if (hmCustomField == null || workItems == null || workItems.Count == 0)
                return new HorizontalMatrixDataSource();

            //create output object
            HorizontalMatrixDataSource horizontalMatrixDataSource = new HorizontalMatrixDataSource();

            //filter the actual data with satisfy our needs.
            var filteredData = (from item in workItems.Cast<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem>()
                                select item
                                 ).Where(wi => string.Equals(wi.Type.Name, hmCustomField.WiType, StringComparison.CurrentCultureIgnoreCase)).ToList();


            // filteredData holds the items whose type name equals hmCustomField.WiType under a
            // current-culture, case-insensitive comparison. The per-item conversion repeats that
            // type check, and any null result is skipped.
            for (int i = 0; i < filteredData.Count; i++)
            {
                //convert on custom field basis
                var match = ConvertToHorizontalMatrixWIModel(filteredData[i], hmCustomField, dateTimeFormat, tzoffset, isTimeStampShow);
                if (match != null)
                {
                    horizontalMatrixDataSource.Add(match);
                }
            }
            return horizontalMatrixDataSource;
        }

        /// <summary>
        /// Helper method to convert a tfs WorkItem revision collection into a HorizontalMatrixDataSource
        /// </summary>
        /// <param name="workItems">WorkItem revision collection</param>
        /// <returns></returns>
        public HorizontalMatrixDataSource ConvertToHorizontalMatrixQueryBasedTypeDataSource(WorkItemCollection workItems, HorizontalMatrixQueryBasedTypeField hmCustomField)
        {
            // Null or empty input gives an empty collection.
            if (hmCustomField == null || workItems == null || workItems.Count == 0)
                return new HorizontalMatrixDataSource();

            List <Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem> filteredData = new List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem>();

            //create output object
            HorizontalMatrixDataSource horizontalMatrixDataSource = new HorizontalMatrixDataSource();

            //filter the actual data with satisfy our needs.
            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem item in workItems)
            {
                // An item is kept when its Id appears in WorkItemIds, and the break stops at the
                // first hit, so each item is added at most once. The output order follows
                // workItems, not WorkItemIds.
                foreach (int id in hmCustomField.WorkItemIds)
                {
                    if(id == item.Id)
                    {
                        filteredData.Add(item);
                        break;
                    }
                }
            }

            // Each kept item is converted through the query-based overload, which labels its type
            // with the query label.
            for (int i = 0; i < filteredData.Count; i++)
            {
                //convert on custom field basis
                var match = ConvertToHorizontalMatrixWIModelQuerybasedType(filteredData[i], hmCustomField);
                if (match != null)
                {
                    horizontalMatrixDataSource.Add(match);
                }
            }
            return horizontalMatrixDataSource;
        }
        /// <summary>
        /// Helper method to convert a tfs WorkItem revision collection into a HorizontalMatrixDataSource
        /// </summary>
        /// <param name="workItems">WorkItem revision collection</param>
        /// <returns></returns>
        public HorizontalMatrixDataSource ConvertToHorizontalMatrixDataSource(WorkItemCollection workItems)
        {
            // Null or empty input returns an empty collection.
            if (workItems == null || workItems.Count == 0)
                return new HorizontalMatrixDataSource();

            HorizontalMatrixDataSource horizontalMatrixDataSource = new HorizontalMatrixDataSource();

            for (int i = 0; i < workItems.Count; i++)
            {
                // This call resolves to the overload with no matrix field, so no type filter is
                // applied and the default fields are the id and the title.
                horizontalMatrixDataSource.Add(ConvertToHorizontalMatrixWIModel(workItems[i]));
            }
            return horizontalMatrixDataSource;
        }

        public HorizontalMatrixDataSource ConvertToHorizontalMatrixDataSource(List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem> workItems)
        {
            // Same conversion as the WorkItemCollection overload, for a plain list; null or empty
            // input returns an empty collection.
            if (workItems == null || workItems.Count == 0)
                return new HorizontalMatrixDataSource();

            //create output object
            HorizontalMatrixDataSource horizontalMatrixDataSource = new HorizontalMatrixDataSource();
            for (int i = 0; i < workItems.Count; i++)
            {
                // Uses the same overload as above, with no type filter and the default id and
                // title fields.
                horizontalMatrixDataSource.Add(ConvertToHorizontalMatrixWIModel(workItems[i]));
            }
            return horizontalMatrixDataSource;
        }

        /// <summary>
        /// Helper method to convert into HorizontalMatrixWIModel
        /// </summary>
        /// <param name="workItem"></param>
        /// <returns></returns>
        public HorizontalMatrixWIModel ConvertToHorizontalMatrixWIModel(Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem workItem, List<string> customFields, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            // Null input returns null.
            if (workItem == null)
                return null;

            HorizontalMatrixWIModel res = new HorizontalMatrixWIModel()
            {
                wiType = workItem.Type.Name,
                id = workItem.Id,
                title = workItem.Title,
                state = workItem.State,
                areaPath = workItem.AreaPath,
                iteration = workItem.IterationPath,
                //Initilize if links are null
                links = new HorizontalMatrixDataSource(),
            };

            // With no field list given, six standard system fields are extracted: id, state,
            // title, area path, iteration path and work item type.
            if (customFields == null)
            {
                customFields = new List<string>()
                {
                    "System.Id", "System.State", CONST_SYSTEM_TITLE, "System.AreaPath", "System.IterationPath", "System.WorkItemType"
                };
            }

            // Each requested reference name becomes one name/value pair, or is left out according
            // to the rules in GetHorizontalCustomFields.
            res.customFields = GetHorizontalCustomFields(workItem, customFields, dateTimeFormat, tzoffset, isTimeStampShow);
            
            return res;
        }

        /// <summary>
        /// Helper method to convert into HorizontalMatrixWIModel
        /// </summary>
        /// <param name="workItem"></param>
        /// <returns></returns>
        public HorizontalMatrixWIModel ConvertToHorizontalMatrixWIModel(Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem workItem, HorizontalMatrixCustomField hmCustomField = null, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            if (workItem == null)
                return null;

            if (hmCustomField != null)
            {
                // When a matrix field is given, a work item of a different type, compared
                // case-insensitively under the current culture, gives null.
                if (string.Compare(workItem.Type.Name, hmCustomField.WiType, StringComparison.CurrentCultureIgnoreCase) != 0)
                    return null;
            }

            // uid is taken from the work item's TemporaryId, and links start empty.
            HorizontalMatrixWIModel res = new HorizontalMatrixWIModel()
            {
                wiType = workItem.Type.Name,
                id = workItem.Id,
                title = workItem.Title,
                state = workItem.State,
                areaPath = workItem.AreaPath,
                iteration = workItem.IterationPath,
                uid = workItem.TemporaryId,
                //Initilize if links are null
                links = new HorizontalMatrixDataSource(),
            };

            List<string> customFields = new List<string>()
                {
                    "System.Id", CONST_SYSTEM_TITLE
                };

            // When hmCustomField is given, its CustomFields are used as they are. A null or empty
            // list there yields no custom fields, because GetHorizontalCustomFields returns an
            // empty list in that case.
            res.customFields = GetHorizontalCustomFields(workItem, (hmCustomField != null) ? hmCustomField.CustomFields : customFields, dateTimeFormat, tzoffset, isTimeStampShow);

            return res;
        }

        /// <summary>
        /// Helper method to convert into HorizontalMatrixWIModel
        /// </summary>
        /// <param name="workItem"></param>
        /// <returns></returns>
        public HorizontalMatrixWIModel ConvertToHorizontalMatrixWIModel(IWorkItem workItem, HorizontalMatrixCustomField hmCustomField,  string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            // This overload needs hmCustomField. A missing field definition or a type mismatch
            // gives null, and links is not set on this model.
            if (workItem == null || hmCustomField == null || string.Compare(workItem.Type, hmCustomField.WiType, StringComparison.CurrentCultureIgnoreCase) != 0)
                return null;


            HorizontalMatrixWIModel res = new HorizontalMatrixWIModel()
            {
                wiType = workItem.Type,
                id = workItem.Id,
                title = workItem.Title,
                state = workItem.State,
                areaPath = workItem.AreaPath,
                iteration = workItem.IterationPath,
                uid = workItem.TemporaryId,
                revisionId = workItem.Rev                
            };

            List<string> customFields = new List<string>()
                {
                    "System.Id", CONST_SYSTEM_TITLE
                };

            // Unlike the WorkItem overload, this one falls back to id and title when the
            // configured CustomFields list is empty.
            if (hmCustomField.CustomFields != null && hmCustomField.CustomFields.Count > 0)
            {
                customFields = hmCustomField.CustomFields;
            }



            res.customFields = GetHorizontalCustomFields(workItem, customFields, dateTimeFormat, tzoffset, isTimeStampShow);


            return res;
        }

        /// <summary>
        /// Query-based conversion: the model's wiType is the query label, not the work item's real
        /// type.
        /// </summary>
        public HorizontalMatrixWIModel ConvertToHorizontalMatrixWIModelQuerybasedType(Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem workItem, HorizontalMatrixQueryBasedTypeField hmCustomField = null, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            if (workItem == null)
                return null;

            HorizontalMatrixWIModel res = new HorizontalMatrixWIModel()
            {
                wiType = hmCustomField.QueryLabel,
                id = workItem.Id,
                title = workItem.Title,
                state = workItem.State,
                areaPath = workItem.AreaPath,
                iteration = workItem.IterationPath,
                //Initilize if links are null
                links = new HorizontalMatrixDataSource(),
            };

            List<string> customFields = new List<string>()
                {
                    "System.Id", CONST_SYSTEM_TITLE
                };

            // The configured CustomFields list is used whenever hmCustomField is given; otherwise
            // the fields are id and title.
            res.customFields = GetHorizontalCustomFields(workItem, (hmCustomField != null) ? hmCustomField.CustomFields : customFields, dateTimeFormat, tzoffset, isTimeStampShow);

            return res;
        }

        /// <summary>
        /// Produces one (name, value) pair per requested reference name, in request order, and
        /// returns an empty list for null or empty input. Found fields are keyed by field.Name.
        /// Missing fields are keyed by the requested reference name with an empty value.
        /// </summary>
        public List<Tuple<string, string>> GetHorizontalCustomFields(Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem workItem, List<string> lstRefrenceName, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            List<Tuple<string, string>> customFields = new List<Tuple<string, string>>();

            string result = string.Empty;
            if (lstRefrenceName == null || lstRefrenceName.Count == 0)
                return customFields;

            foreach (var item in lstRefrenceName)
            {
                try
                {
                    Microsoft.TeamFoundation.WorkItemTracking.Client.Field field = null;

                    try
                    {
                        // A failing field lookup is swallowed, so an unknown reference name is
                        // handled as a missing field instead of aborting the loop.
                        field = workItem.Fields[item];
                    }
                    catch
                    {
                    }

                    if (field == null)
                    {
                        string outputString = String.Empty;
                        // When a Test Case asks for the test result column and has no such field,
                        // its id is added once to the shared mTestCaseIDForTestResult list.
                        if (string.Equals(workItem.Type.Name, CONST_WI_TYPE_TESTCASE, StringComparison.OrdinalIgnoreCase) && string.Equals(item, CONST_HORIZONTALMATRIX_TESTRESULT, StringComparison.OrdinalIgnoreCase) && mTestCaseIDForTestResult.Contains(workItem.Id) == false)
                        {
                            mTestCaseIDForTestResult.Add(workItem.Id);
                        }

                        // There is a comma separated link comment issue in the Horizontal Matrix
                        if (item != LinkComment)
                        {
                            customFields.Add(new Tuple<string, string>(item, outputString));
                        }
                        continue;
                    }

                    // If Value is null this throws, and the outer catch then skips the field
                    // without adding any pair.
                    var outputValue = field.Value.ToString();

                    // Dates are reformatted only when a format is supplied, the field type is
                    // DateTime and the value is not empty. Whether UTC handling applies is decided
                    // from the parsed value's DateTimeKind.
                    if (dateTimeFormat != null)
                    {
                        //TFS2015 datetime type and check if value is not empty
                        if (field.FieldDefinition.FieldType.ToString() == "DateTime" && !string.IsNullOrEmpty(outputValue))
                        {
                            var dt = Convert.ToDateTime(field.Value);
                            bool shouldApplyUtcDateTimeFormat = CommonUtility.GetIsDateToUtcApplyValue(dt.Kind);
                            outputValue = CommonUtility.GetFormattedDateTimePattern(dt, dateTimeFormat, tzoffset, shouldApplyUtcDateTimeFormat, isTimeStampShow);
                        }
                    }

                    // The pair uses the field's Name, not the reference name requested, so the key
                    // can differ from the input string.
                    var outputItemName = field.Name;
                    var output = new Tuple<string, string>(outputItemName, outputValue);
                    customFields.Add(output);
                }
                catch (Exception)
                {
                    continue;
                }
            }
            return customFields;
        }

        /// <summary>
        /// Same rules as the WorkItem overload, but for IWorkItem: the type is compared as a
        /// string, and a missing test result field on a Test Case is recorded in the same shared
        /// list.
        /// </summary>
        public List<Tuple<string, string>> GetHorizontalCustomFields(IWorkItem workItem, List<string> lstRefrenceName, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            List<Tuple<string, string>> customFields = new List<Tuple<string, string>>();

            string result = string.Empty;
            if (lstRefrenceName == null || lstRefrenceName.Count == 0)
                return customFields;

            foreach (var item in lstRefrenceName)
            {
                try
                {
                    IField field = null;

                    try
                    {
                        // A lookup failure is swallowed, so the field is treated as missing.
                        field = workItem.Fields[item];
                    }
                    catch
                    {
                    }


                    if (field == null)
                    {
                        string outputString = String.Empty;
                        if (string.Equals(workItem.Type, CONST_WI_TYPE_TESTCASE, StringComparison.OrdinalIgnoreCase) && string.Equals(item, CONST_HORIZONTALMATRIX_TESTRESULT, StringComparison.OrdinalIgnoreCase) && mTestCaseIDForTestResult.Contains(workItem.Id) == false)
                        {
                            mTestCaseIDForTestResult.Add(workItem.Id);
                        }

                        // There is a comma separated link comment issue in the Horizontal Matrix
                        if (item != LinkComment)
                        {
                            customFields.Add(new Tuple<string, string>(item, outputString));
                        }
                        continue;
                    }

                    // A null Value throws here, and the outer catch then skips the field with no
                    // pair.
                    var outputValue = field.Value.ToString();

                    // Date detection relies on the FieldDataType string equalling "DateTime"
                    // rather than on a typed field definition.
                    if (dateTimeFormat != null)
                    {
                        //TFS2013 doesnt have datatype as DateTime so need to chec string.
                        if (!string.IsNullOrEmpty(field.FieldDataType) && field.FieldDataType == "DateTime" && !string.IsNullOrEmpty(outputValue))
                        {
                            var dt = Convert.ToDateTime(field.Value);
                            bool shouldApplyUtcDateTimeFormat = CommonUtility.GetIsDateToUtcApplyValue(dt.Kind);
                            outputValue = CommonUtility.GetFormattedDateTimePattern(dt, dateTimeFormat, tzoffset, shouldApplyUtcDateTimeFormat, isTimeStampShow);
                        }
                    }

                    var outputItemName = field.Name;
                    var output = new Tuple<string, string>(outputItemName, outputValue);
                    customFields.Add(output);
                }
                catch (Exception)
                {
                    continue;
                }
            }
            return customFields;
        }

        /// <summary>
        /// Helper method to convert a tfs WorkItem link collection into a HorizontalMatrixDataSource
        /// </summary>
        /// <param name="links">WorkItemLinkCollection</param>
        /// <returns></returns>
        public static HorizontalMatrixDataSource ConvertToHorizontalWiLinkCollection(WorkItemLinkCollection links)
        {
            // Applies the same RemovedBy filter as the traceability link conversion. Each
            // resulting model carries only the target id and the link end's Name, stored as
            // linkType. Null or empty input gives an empty collection.
            if (links == null || links.Count == 0)
                return new HorizontalMatrixDataSource();

            //create output object
            HorizontalMatrixDataSource horizontalMatrixDataSource = new HorizontalMatrixDataSource();
            for (int i = 0; i < links.Count; i++)
            {
                //if removed by has some valud we can exclude that item
                if (string.IsNullOrEmpty(links[i].RemovedBy) || string.Equals(links[i].RemovedBy, CONST_TFS_WI_REMOVEDBY_DEFAULT_CHECK))
                {
                    // No type, title or custom fields are filled here, only the id and the link
                    // end name.
                    horizontalMatrixDataSource.Add(new HorizontalMatrixWIModel()
                    {
                        id = links[i].TargetId,
                        linkType = links[i].LinkTypeEnd.Name
                    });
                }
            }

            return horizontalMatrixDataSource;
        }
    }
}
