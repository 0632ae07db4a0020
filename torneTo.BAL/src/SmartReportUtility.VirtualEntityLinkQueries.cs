/*
 * Finds the work items linked to a smart report's virtual-entity parent items and loads the
 * configured field values of those linked items. The revision-based
 * QueryVirtualEntityLinkedWorkItem overload drives the process. It first runs the list overload
 * for the plain parent IDs, which uses a WIQL link query on current state. It then looks up links
 * by update ID, then by pinned revision, merges all target IDs, and runs one flat WIQL item query.
 * That query turns each returned item into a SmartReportData row with one PropertyPair per
 * configured property. Results are kept in shared fields, not returned: mVirtualEntityWILinkInfo,
 * mVirtualEntityLinkedWI, mVirtualEntityWIUpdateIdList and mVirtualLinkedManualWIUpdateIds. Later
 * steps add to what earlier steps stored in these fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using torneTo.Web.Common;
using torneTo.Web.Persistence;

using SFUtility;

namespace torneTo.BAL
{
    //Smart Report Query
    internal partial class SmartReportUtility
    {
        #region Private/Protected/Internal Methods

        //runs single flat query to get linked workitem data
        private List<SmartReportData> RunFlatQueryToGetLinkedWIInfo(List<int> wiIDs, smartReportLinkedWorkitem linkedWIProperty)
        {
            // Null is returned for missing input, but an empty list is returned when the query
            // finds nothing, so callers must check for both.
            if (wiIDs == null || wiIDs.Count == 0 || linkedWIProperty == null || linkedWIProperty.properties == null || linkedWIProperty.properties.Count == 0)
            {
                return null;
            }
            DebugLogger.LogStart("SmartReportUtility", "RunFlatQueryToGetLinkedWIInfo");
            // Joining a one-element array just yields workItemType itself, which may already hold
            // several comma-separated types. A null workItemType becomes an empty string here.
            var workItemType = string.Join(",", new string[] { linkedWIProperty.workItemType });

            // Split does not trim, so "Bug, Task" gives " Task" with a leading space, and that
            // value is quoted as is.
            List<string> workItemTypeStr = workItemType.Split(',').ToList<string>();
            if (workItemTypeStr != null && workItemTypeStr.Count > 0)
            {
                // Duplicates are removed and the list is sorted, so "Task,Bug,Task" becomes
                // "'Bug','Task'" after ToWiqlStringList.
                workItemTypeStr = workItemTypeStr.Distinct().ToList();
                workItemTypeStr.Sort();
                workItemType = ToWiqlStringList(workItemTypeStr);

                //skip workitemtype in clause for any or if only any is in the workitemtype values to be evaluated
                //lets not have query becomes unnecessarily complex and takes time for IN clause
                if (workItemTypeStr.Contains(SmartReportServerElementHierarchy.CONST_TYPE_ANY))
                {
                    // Any occurrence of CONST_TYPE_ANY drops the type filter entirely, even when
                    // concrete types are listed next to it.
                    workItemType = string.Empty;
                }
            }

            string wiTypeClause = string.Empty;
            List<SmartReportData> linkResultsInfo = new List<SmartReportData>();
            if (!string.IsNullOrEmpty(workItemType))
            {
                wiTypeClause = string.Format(" AND [System.WorkItemType] In ({0})", workItemType);
            }

            // For wiIDs [5,9] and type 'Bug', the query appended to CONST_QUERYSTRING_WORKITEM
            // reads "([System.Id] In (5,9)  AND [System.WorkItemType] In ('Bug')) ORDER BY
            // [System.Id]".
            var query = string.Format(@"{0} ([System.Id] In ({1}) {2}) ORDER BY [System.Id]",
                        CONST_QUERYSTRING_WORKITEM, string.Join(",", wiIDs), wiTypeClause);

            Stopwatch sw = new Stopwatch();
            sw.Start();
            IServerElementBase[] elementArray = mPersistenceServer.ServerElements.GetByQuery(query, true, true);
            sw.Stop();

            // Rows are built in the order the server returns the elements, and elements that are
            // not IServerElement are skipped.
            if (elementArray != null && elementArray.Count() > 0)
            {
                IServerElement info = null;
                SmartReportData resultInfo = null;
                string value = string.Empty;
                // The keys of the properties dictionary are the field names to read; only the keys
                // are used here, not the values.
                List<string> keys = linkedWIProperty.properties.Keys.ToList<string>();
                if (keys != null && keys.Count > 0)
                {
                    for (int i = 0; i < elementArray.Count(); i++)
                    {
                        info = elementArray[i] as IServerElement;
                        if (info != null)
                        {
                            resultInfo = new SmartReportData();
                            resultInfo.WorkItemId = info.Id;
                            resultInfo.WorkItemType = info.Type;
                            resultInfo.Properties = new List<PropertyPair>();
                            foreach (string columnName in keys)
                            {
                                if (!string.IsNullOrEmpty(columnName))
                                {
                                    // A field read that throws leaves value empty. The
                                    // PropertyPair is still added, so every row carries a pair for
                                    // each non-empty key in the same order.
                                    try
                                    {
                                        value = string.Empty;
                                        if (info[columnName] != null)
                                        {
                                            // The field value is converted to a string and passed
                                            // through EditWorkItemImageHtml before it is stored.
                                            value = EditWorkItemImageHtml(info[columnName].ToString());
                                        }
                                    }
                                    catch (Exception innerEx)
                                    {
                                    }
                                    // value is reset at the top of each key's iteration, so a
                                    // failed read never carries the previous column's value into
                                    // this pair.
                                    resultInfo.Properties.Add(new PropertyPair() { Name = columnName, Value = value });
                                }
                            }
                            linkResultsInfo.Add(resultInfo);
                        }
                    }
                }
            }
            DebugLogger.LogEnd("SmartReportUtility", "RunFlatQueryToGetLinkedWIInfo");
            return linkResultsInfo;
        }

        //builds a quoted, comma separated WIQL literal list with embedded quotes doubled
        private static string ToWiqlStringList(IEnumerable<string> values)
        {
            // Each value is wrapped in single quotes, and embedded quotes are doubled. For
            // example, ["Bug", "O'Neil", null] becomes "'Bug','O''Neil',''". An empty sequence
            // yields "''".
            return string.Format("'{0}'", string.Join("','", values.Select(v => (v ?? string.Empty).Replace("'", "''"))));
        }

        #endregion

        #region VE Linked Query Methods

        /// <summary>
        /// This will return linked WI for only passed WIIDs not revision based
        /// </summary>
        /// <param name="wiIDs"></param>
        /// <param name="virtualEntityLinkedWIProperty"></param>
        /// <returns></returns>
        private List<int> QueryVirtualEntityLinkedWorkItem(List<int> wiIDs, smartReportLinkedWorkitem virtualEntityLinkedWIProperty)
        {
            // Returns the distinct, sorted target IDs of links found for the passed parent IDs, or
            // null when nothing is found. As side effects it sets mVirtualEntityWILinkInfo and, on
            // success, mVirtualEntityLinkedWI.
            List<int> linkedWIIds = null;
            if (wiIDs == null || wiIDs.Count == 0 || virtualEntityLinkedWIProperty == null || virtualEntityLinkedWIProperty.properties == null || virtualEntityLinkedWIProperty.properties.Count == 0)
            {
                return linkedWIIds;
            }
            DebugLogger.LogStart("SmartReportUtility", "QueryVirtualEntityLinkedWorkItem");
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // Link type and work item type strings are normalised the same way as in
            // RunFlatQueryToGetLinkedWIInfo: split on commas, made distinct, sorted and quoted.
            string workItemType = string.Join(",", new string[] { virtualEntityLinkedWIProperty.workItemType });

            List<string> workItemTypeStr = workItemType.Split(',').ToList<string>();
            if (workItemTypeStr != null && workItemTypeStr.Count > 0)
            {
                workItemTypeStr = workItemTypeStr.Distinct().ToList();
                workItemTypeStr.Sort();
                workItemType = ToWiqlStringList(workItemTypeStr);

                //skip workitemtype in clause for any or if only any is in the workitemtype values to be evaluated
                //lets not have query becomes unnecessarily complex and takes time for IN clause
                if (workItemTypeStr.Contains(SmartReportServerElementHierarchy.CONST_TYPE_ANY))
                {
                    workItemType = string.Empty;
                }
            }

            string linkType = string.Join(",", new string[] { virtualEntityLinkedWIProperty.linkType });
            List<string> linkTypeStr = linkType.Split(',').ToList<string>();
            if (linkTypeStr != null && linkTypeStr.Count > 0)
            {
                linkTypeStr = linkTypeStr.Distinct().ToList();
                linkTypeStr.Sort();
                linkType = ToWiqlStringList(linkTypeStr);

                //skip linktype in clause for any or if only any is in the linktype values to be evaluated
                //lets not have query becomes unnecessarily complex and takes time for IN clause
                if (linkTypeStr.Contains(SmartReportServerElementHierarchy.CONST_TYPE_ANY))
                {
                    linkType = string.Empty;
                }
            }

            // With wiIDs [3,7] and link types 'A','B', the clause becomes " [Source].[System.Id]
            // In (3,7) AND [System.Links.LinkType] In ('A','B')". The target type filter is
            // appended only when one remains.
            string linkWhereClause = string.Format(" [Source].[System.Id] In ({0})", string.Join(",", wiIDs));
            if (!string.IsNullOrEmpty(linkType))
            {
                linkWhereClause = string.Format("{0} AND [System.Links.LinkType] In ({1})", linkWhereClause, linkType);
            }

            if (!string.IsNullOrEmpty(workItemType))
            {
                linkWhereClause = string.Format("{0} AND [Target].[System.WorkItemType] In ({1})", linkWhereClause, workItemType);
            }

            // The WIQL mode(MustContain) limits results to source items that actually have a
            // matching link.
            string query = string.Format("{0} ({1}) ORDER BY [System.Id] mode(MustContain)", CONST_QUERYSTRING_WORKITEM_LINKS,
                 linkWhereClause);
            // The link details are read from OperationResult.Tag. Any other status or Tag type
            // leaves linkedWIIds null.
            OperationResult linkedWorkItemInfoResult = mPersistenceServer.ServerElements.GetWorkItemLinkInfo(query);
            bool success = false;
            if (linkedWorkItemInfoResult != null && linkedWorkItemInfoResult.OperationStatus == OperationStatusTypes.Success)
            {
                List<IServerElementLinkDetail> linkResultsInfo = linkedWorkItemInfoResult.Tag as List<IServerElementLinkDetail>;
                if (linkResultsInfo != null && linkResultsInfo.Count > 0)
                {
                    // Link entries whose SourceId is not positive are dropped. The kept list
                    // replaces mVirtualEntityWILinkInfo, and the revision-based overload later
                    // appends to it.
                    mVirtualEntityWILinkInfo = linkResultsInfo.FindAll(x => x != null && x.SourceId > 0);
                    // Several parents can link to the same target, so target IDs are made distinct
                    // and sorted, for example [8,4,8] becomes [4,8].
                    linkedWIIds = mVirtualEntityWILinkInfo.Select(x => x.TargetId).ToList<int>();
                    linkedWIIds = linkedWIIds.Distinct().ToList();
                    linkedWIIds.Sort();
                    success = true;
                }
            }
            if (success)
            {
                // The flat item query runs only when links were found. Otherwise
                // mVirtualEntityLinkedWI keeps whatever value it held before this call.
                mVirtualEntityLinkedWI = RunFlatQueryToGetLinkedWIInfo(linkedWIIds, virtualEntityLinkedWIProperty);
            }
            stopwatch.Stop();
            DebugLogger.LogDebug(string.Format("Time taken to get QueryVirtualEntityLinkedWorkItem is : {0}", stopwatch.Elapsed));
            DebugLogger.LogEnd("SmartReportUtility", "QueryVirtualEntityLinkedWorkItem");

            return linkedWIIds;
        }

        /// <summary>
        /// This wil return linked WIs for virtual entity specified property revision based
        /// </summary>
        /// <param name="reportHierarchy"></param>
        /// <param name="wiUpdateIdDic"></param>
        private void QueryVirtualEntityLinkedWorkItem(SmartReportServerElementHierarchy reportHierarchy, Dictionary<int,
            System.Tuple<int, int>> wiUpdateIdDic)
        {
            if (reportHierarchy == null)
            {
                return;
            }

            DebugLogger.LogStart("SmartReportUtility", "QueryVirtualEntityLinkedWorkItem");
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // mVirtualEntityLinkedWI is cleared first, so the list overload called next starts the
            // report's linked data from scratch.
            mVirtualEntityLinkedWI = null;
            Dictionary<int, int> wiRevBasedIDs = reportHierarchy.AllVirtualEntityLinkedWIRevParentIDs;
            smartReportLinkedWorkitem virtualEntityLinkedWIProperty = reportHierarchy.AllVirtualEntityLinkedWIProperty;
            List<Tuple<int, int>> wiUpdateIds = reportHierarchy.AllVirtualEntityLinkedWIUpdateParentIDs;
            // This call runs on current state and fills mVirtualEntityWILinkInfo and
            // mVirtualEntityLinkedWI. Its IDs are merged further down.
            List<int> linkedWithoutRevWIIDs = QueryVirtualEntityLinkedWorkItem(reportHierarchy.AllVirtualEntityLinkedWIParentIDs,
                virtualEntityLinkedWIProperty);
            bool recordManuallyUpdatedWIInfo = false;
            mVirtualLinkedManualWIUpdateIds = null;
            // Returning here keeps the non-revision results already stored by the call above.
            if (virtualEntityLinkedWIProperty == null || virtualEntityLinkedWIProperty.properties == null || virtualEntityLinkedWIProperty.properties.Count == 0)
            {
                return;
            }

            // With neither revision-pinned parents nor update-ID parents from the hierarchy,
            // nothing further is queried. wiUpdateIdDic is ignored in this case.
            if ((wiRevBasedIDs == null || wiRevBasedIDs.Count == 0) && 
                (wiUpdateIds == null || wiUpdateIds.Count == 0))
            {
                return;
            }
            List<int> linkedWIIDs = null;
            // The update-ID list is built from wiUpdateIdDic only when the hierarchy supplies
            // none.
            if (wiUpdateIds == null || wiUpdateIds.Count == 0)
            {
                if (wiUpdateIdDic != null && wiUpdateIdDic.Count > 0)
                {
                    wiUpdateIds = new List<Tuple<int, int>>();
                    Tuple<int, int> temp = null;
                    foreach (KeyValuePair<int, Tuple<int, int>> pair in wiUpdateIdDic)
                    {
                        // Only pairs with a positive key and a positive Item2 are used.
                        // recordManuallyUpdatedWIInfo is set for every pair iterated, including
                        // skipped ones.
                        if (pair.Key > 0 && pair.Value != null && pair.Value.Item2 > 0)
                        {
                            // For wiUpdateIdDic {12: (4, 6)} and wiRevBasedIDs {12: 3, 15: 2},
                            // this yields wiUpdateIds [(12, 6)] and leaves wiRevBasedIDs as {15:
                            // 2}. Item 12 is then queried by update ID only.
                            temp = Tuple.Create(pair.Key, pair.Value.Item2);
                            wiUpdateIds.Add(temp);
                            if (wiRevBasedIDs != null && wiRevBasedIDs.Count > 0 && wiRevBasedIDs.ContainsKey(pair.Key))
                            {
                                // The removal changes the dictionary object taken from
                                // reportHierarchy, not a local copy.
                                wiRevBasedIDs.Remove(pair.Key);
                            }
                        }
                        recordManuallyUpdatedWIInfo = true;
                    }
                }
            }
            // Update-ID lookup runs before the revision lookup, because the revision call extends
            // the list returned here through its ref parameter.
            linkedWIIDs = GetVirtualEntityLinkedWorkItemIds(wiUpdateIds, virtualEntityLinkedWIProperty);
            if (linkedWIIDs != null && linkedWIIDs.Count > 0 && recordManuallyUpdatedWIInfo)
            {
                // The caller's dictionary is kept only when it supplied the update IDs and those
                // update IDs produced at least one linked item.
                mVirtualLinkedManualWIUpdateIds = wiUpdateIdDic;
            }
            // Revision-pinned targets are appended to linkedWIIDs. The returned link details are
            // merged into mVirtualEntityWILinkInfo below.
            List<IServerElementLinkDetail> revBasedLinks = GetVirtualEntityLinkedWorkItemIds(wiRevBasedIDs, virtualEntityLinkedWIProperty,
                ref linkedWIIDs);
            // The union with the non-revision IDs happens only when both lists are non-empty.
            // Union also drops duplicates, so [4,8] with [8,9] gives [4,8,9].
            if (linkedWIIDs != null && linkedWIIDs.Count > 0 && linkedWithoutRevWIIDs != null
                && linkedWithoutRevWIIDs.Count > 0)
            {
                linkedWithoutRevWIIDs.Sort();
                linkedWIIDs.Sort();
                linkedWIIDs = linkedWIIDs.Distinct().ToList();
                linkedWIIDs = linkedWIIDs.Union(linkedWithoutRevWIIDs).ToList();
            }
            if (linkedWIIDs != null && linkedWIIDs.Count > 0)
            {
                linkedWIIDs.Sort();
                linkedWIIDs = linkedWIIDs.Distinct().ToList();
            }
            if (revBasedLinks != null && revBasedLinks.Count > 0)
            {
                // Revision-based links either become the link list or are appended when not
                // already present, according to the equality of IServerElementLinkDetail.
                if (mVirtualEntityWILinkInfo == null || mVirtualEntityWILinkInfo.Count == 0)
                {
                    mVirtualEntityWILinkInfo = revBasedLinks;
                }
                else
                {
                    foreach (IServerElementLinkDetail info in revBasedLinks)
                    {
                        if (info != null && !mVirtualEntityWILinkInfo.Contains(info))
                        {
                            mVirtualEntityWILinkInfo.Add(info);
                        }
                    }
                }
            }
            // This returns null when linkedWIIDs is null or empty, so the merge below is skipped.
            List<SmartReportData> wiData = RunFlatQueryToGetLinkedWIInfo(linkedWIIDs, virtualEntityLinkedWIProperty);
            if (wiData != null && wiData.Count > 0)
            {
                if (mVirtualEntityLinkedWI == null)
                {
                    mVirtualEntityLinkedWI = wiData;
                }
                else
                {
                    foreach (SmartReportData info in wiData)
                    {
                        // A row is added only when no existing row matches on WorkItemId,
                        // RevisionId and UpdateId. This keeps rows loaded by the earlier
                        // non-revision query from being duplicated.
                        if (info != null &&
                            mVirtualEntityLinkedWI.FirstOrDefault(x => x.WorkItemId == info.WorkItemId
                            && x.RevisionId == info.RevisionId && x.UpdateId == info.UpdateId) == null)
                        {
                            mVirtualEntityLinkedWI.Add(info);
                        }
                    }
                }
            }
            sw.Stop();
            DebugLogger.LogDebug(string.Format("Time taken to get QueryVirtualEntityLinkedWorkItem with update/revision ID is : {0}", sw.Elapsed));
            DebugLogger.LogEnd("SmartReportUtility", "QueryVirtualEntityLinkedWorkItem");
        }

        /// <summary>
        /// Looks up the links of each parent as of its pinned revision. It returns the link details
        /// kept after filtering, and it adds their distinct target IDs to linkedWIIDs in sorted
        /// order.
        /// </summary>
        private List<IServerElementLinkDetail> GetVirtualEntityLinkedWorkItemIds(Dictionary<int, int> wiRevBasedIDs, smartReportLinkedWorkitem virtualEntityLinkedWIProperty,
            ref List<int> linkedWIIDs)
        {
            if (wiRevBasedIDs == null || wiRevBasedIDs.Count == 0 || virtualEntityLinkedWIProperty == null || virtualEntityLinkedWIProperty.properties == null || virtualEntityLinkedWIProperty.properties.Count == 0)
            {
                return null;
            }
            DebugLogger.LogStart("SmartReportUtility", "GetVirtualEntityLinkedWorkItemIds Rev based");
            // Dictionary Keys and Values enumerate in matching order, so wiIds[i] and wiRevIds[i]
            // describe the same item when they are passed as parallel arrays.
            List<int> wiIds = wiRevBasedIDs.Keys.ToList<int>();
            List<int> wiRevIds = wiRevBasedIDs.Values.ToList<int>();
            List<IServerElementLinkDetail> links = new List<IServerElementLinkDetail>();
            string linkType = string.Join(",", new string[] { virtualEntityLinkedWIProperty.linkType });
            List<string> linkTypeStr = linkType.Split(',').ToList<string>();
            if (linkTypeStr != null && linkTypeStr.Count > 0)
            {
                linkTypeStr = linkTypeStr.Distinct().ToList();
                linkTypeStr.Sort();
                // Here the quoted string only signals whether a type filter applies. The actual
                // filtering below compares against linkTypeStr entries without quotes.
                linkType = string.Format("'{0}'", string.Join("','", linkTypeStr));

                //skip linktype in clause for any or if only any is in the linktype values to be evaluated
                if (linkTypeStr.Contains(SmartReportServerElementHierarchy.CONST_TYPE_ANY))
                {
                    linkType = string.Empty;
                }
            }
            Int32[] toWIRevIds = wiRevIds.ToArray();
            Stopwatch sw = new Stopwatch();
            sw.Start();
            OperationResult linkedWorkItemInfoResult = mPersistenceServer.ServerElements.GetWorkItemLinks(wiIds.ToArray(), toWIRevIds);
            if (linkedWorkItemInfoResult != null && linkedWorkItemInfoResult.OperationStatus == OperationStatusTypes.Success)
            {
                // linkedWIIDs is created on a successful call even if no links pass the filter, so
                // the caller can receive an empty list instead of null.
                if (linkedWIIDs == null)
                {
                    linkedWIIDs = new List<int>();
                }
                List<IServerElementLinkDetail> linkResultsLinks = linkedWorkItemInfoResult.Tag as List<IServerElementLinkDetail>;
                if (linkResultsLinks != null && linkResultsLinks.Count > 0)
                {
                    IServerElementLinkDetail linkInfo = null;
                    for (int i = 0; i < linkResultsLinks.Count; i++)
                    {
                        linkInfo = linkResultsLinks[i];
                        // Entries with a SourceId of zero are skipped, as in the WIQL-based
                        // lookup.
                        if (linkInfo != null && linkInfo.SourceId != 0)
                        {
                            // When no type filter applies, every link is kept. Otherwise
                            // LinkTypeReferenceName must exactly equal one of the configured
                            // values, using the case-sensitive comparison of List.Contains.
                            if (string.IsNullOrEmpty(linkType) || linkTypeStr.Contains(linkInfo.LinkTypeReferenceName))
                            {
                                links.Add(linkInfo);
                                // Each target is added only once, however many parents link to it.
                                if (!linkedWIIDs.Contains(linkInfo.TargetId))
                                {
                                    linkedWIIDs.Add(linkInfo.TargetId);
                                }
                            }
                        }
                    }
                    linkedWIIDs.Sort();
                }
            }
            sw.Stop();
            DebugLogger.LogDebug(string.Format("Time taken to get GetVirtualEntityLinkedWorkItemIds Rev based is : {0}", sw.Elapsed));
            DebugLogger.LogEnd("SmartReportUtility", "GetVirtualEntityLinkedWorkItemIds Rev based");
            // Returns an empty list when the service call fails, and null only on the early return
            // for missing input.
            return links;
        }

        /// <summary>
        /// Looks up links per (work item ID, update ID) pair. It returns the distinct, sorted IDs
        /// of linked items and stores the filtered update entries in mVirtualEntityWIUpdateIdList.
        /// </summary>
        private List<int> GetVirtualEntityLinkedWorkItemIds(List<Tuple<int,int>> wiUpdateIds, smartReportLinkedWorkitem virtualEntityLinkedWIProperty)
        {
            // The field is cleared up front, so it stays null on early return or when an exception
            // is caught below.
            mVirtualEntityWIUpdateIdList = null;
            List<int> linkedWIIDs = new List<int>();
            if (wiUpdateIds == null || wiUpdateIds.Count == 0 ||
                virtualEntityLinkedWIProperty == null || virtualEntityLinkedWIProperty.properties == null ||
                virtualEntityLinkedWIProperty.properties.Count == 0)
            {
                return linkedWIIDs;
            }
            DebugLogger.LogStart("SmartReportUtility", "GetVirtualEntityLinkedWorkItemIds with updateids");
            // Item1 is the work item ID and Item2 the update ID, so [(12, 6)] gives wiIds [12] and
            // wiUpdateIdsOnly [6].
            List<int> wiIds = wiUpdateIds.Select(x => x.Item1).ToList<int>();
            List<int> wiUpdateIdsOnly = wiUpdateIds.Select(x => x.Item2).ToList<int>();
            if (wiIds == null || wiIds.Count == 0 || wiUpdateIds == null || wiUpdateIdsOnly.Count == 0)
            {
                DebugLogger.LogDebug("no WIID or UpdateID exist");
                DebugLogger.LogEnd("SmartReportUtility", "QueryVirtualEntityLinkedWorkItemUpdateId");
                return linkedWIIDs;
            }
            string linkType = string.Join(",", new string[] { virtualEntityLinkedWIProperty.linkType });
            List<string> linkTypes = linkType.Split(',').ToList<string>();
            if (linkTypes != null && linkTypes.Count > 0)
            {
                linkTypes = linkTypes.Distinct().ToList();
                linkTypes.Sort();
                // As in the revision-based lookup, this quoted string serves only as a flag for
                // whether the type filter is active.
                linkType = string.Format("'{0}'", string.Join("','", linkTypes));

                //skip linktype in clause for any or if only any is in the linktype values to be evaluated
                if (linkTypes.Contains(SmartReportServerElementHierarchy.CONST_TYPE_ANY))
                {
                    linkType = string.Empty;
                }
            }
            List<WorkItemUpdateIdCollection> updateIdLinksCollection = null;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {
                // A null result makes the loop's Count access throw. That exception is caught and
                // logged below, and the IDs gathered so far are returned.
                updateIdLinksCollection = mPersistenceServer.ServerElements.GetWorkItemLinksByUpdateId(wiUpdateIds);
                //filter only valid params to get data and bind stuff
                List<WorkItemUpdateIdLinkCollection> linkResultsLinks = null;
                List<WorkItemUpdateIdLinkCollection> linkResultsInfo = null;
                List<WorkItemUpdateIdCollection> manyToMayLinkWIUpdatesCollection = new List<WorkItemUpdateIdCollection>();
                for (int j = 0; j < updateIdLinksCollection.Count; j++)
                {
                    //no links found
                    if (updateIdLinksCollection[j] == null || updateIdLinksCollection[j].WorkItemUpdateId <= 0 || 
                        updateIdLinksCollection[j].WorkItemUpdateIdLinkCollection == null
                        || updateIdLinksCollection[j].WorkItemUpdateIdLinkCollection.Count == 0)
                    {
                        continue;
                    }
                    linkResultsLinks = updateIdLinksCollection[j].WorkItemUpdateIdLinkCollection;
                    linkResultsInfo = new List<WorkItemUpdateIdLinkCollection>();
                    WorkItemUpdateIdLinkCollection linkInfo = null;
                    // Link type definitions are used to turn each configured reference name into
                    // its display name, matched without regard to case. Link entries here may
                    // carry either form.
                    List<LinkTypeInfo> allLinkTypeInfo = mPersistenceServer.ServerElements.GetAllLinkTypesDefinition();
                    List<string> linkTypesDefinition = new List<string>();
                    if (allLinkTypeInfo != null && allLinkTypeInfo.Count > 0)
                    {
                        LinkTypeInfo info = null;
                        for (int i = 0; i < linkTypes.Count; i++)
                        {
                            //TFS link type use system.hierarchypreverse aq System.Parent
                            info = allLinkTypeInfo.FirstOrDefault(x => string.Equals(x.ReferenceName, linkTypes[i],
                                StringComparison.InvariantCultureIgnoreCase));
                            // For example, a configured reference name "X.Ref" whose definition
                            // has display name "X Name" adds "X Name", so a link whose LinkType is
                            // "X Name" passes the filter below.
                            if (info != null && !linkTypesDefinition.Contains(info.Name))
                            {
                                linkTypesDefinition.Add(info.Name);
                            }
                        }
                    }
                    for (int i = 0; i < linkResultsLinks.Count; i++)
                    {
                        linkInfo = linkResultsLinks[i];
                        if (linkInfo != null && linkInfo.WorkItemId != 0)
                        {
                            // Every link passes only when no display names were mapped and the
                            // any-flag emptied linkType. Otherwise the link's LinkType must equal
                            // a mapped display name or one of the raw configured values.
                            if (((linkTypesDefinition == null || linkTypesDefinition.Count == 0) && string.IsNullOrEmpty(linkType)) ||
                                    //TFS link type use system.hierarchypreverse aq System.Parent
                                    ((linkTypesDefinition != null && linkTypesDefinition.Count > 0 && linkTypesDefinition.Contains(linkInfo.LinkType)) || 
                                    (linkTypes.Contains(linkInfo.LinkType))))
                            {
                                linkResultsInfo.Add(linkInfo);

                                if (!linkedWIIDs.Contains(linkInfo.WorkItemId))
                                {
                                    linkedWIIDs.Add(linkInfo.WorkItemId);
                                }
                                // The entry's link collection is replaced by the filtered list. It
                                // is reassigned on each match, so it ends up holding all matching
                                // links of that entry.
                                updateIdLinksCollection[j].WorkItemUpdateIdLinkCollection = linkResultsInfo;
                                linkedWIIDs.Sort();
                                // The entry is added once per matching link, so an entry with
                                // several matching links appears that many times in the stored
                                // list.
                                manyToMayLinkWIUpdatesCollection.Add(updateIdLinksCollection[j]);
                            }
                        }
                    }
                }
                mVirtualEntityWIUpdateIdList = manyToMayLinkWIUpdatesCollection;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            sw.Stop();
            DebugLogger.LogDebug(string.Format("Time taken to get GetVirtualEntityLinkedWorkItemIds with updateids of count:{1} is : {0}", 
                sw.Elapsed, wiUpdateIds.Count));
            DebugLogger.LogEnd("SmartReportUtility", "GetVirtualEntityLinkedWorkItemIds with updateids");
            return linkedWIIDs;
        }

        /// <summary>
        /// Loads field rows for the given linked item IDs straight into mVirtualEntityLinkedWI,
        /// using the same per-column reading as RunFlatQueryToGetLinkedWIInfo. Here the type filter
        /// comes before the ID filter.
        /// </summary>
        private void RunQueryForLinkWorkItems(List<int> linkedWIIDs, smartReportLinkedWorkitem virtualEntityLinkedWIProperty)
        {
            DebugLogger.LogStart("SmartReportUtility", "QueryVirtualEntityLinkedWorkItem");
            // With no IDs, nothing is queried and mVirtualEntityLinkedWI keeps its previous value.
            if (linkedWIIDs == null || linkedWIIDs.Count == 0)
            {
                DebugLogger.LogDebug("linked WI Ids is null or empty");
                DebugLogger.LogEnd("SmartReportUtility", "QueryVirtualEntityLinkedWorkItem");
                return;
            }

            // virtualEntityLinkedWIProperty is used without a null check, so callers must pass a
            // non-null value.
            string workItemType = string.Join(",", new string[] { virtualEntityLinkedWIProperty.workItemType });
            List<string> workItemTypeStr = workItemType.Split(',').ToList<string>();
            if (workItemTypeStr != null && workItemTypeStr.Count > 0)
            {
                workItemTypeStr = workItemTypeStr.Distinct().ToList();
                workItemTypeStr.Sort();
                workItemType = ToWiqlStringList(workItemTypeStr);

                //skip workitemtype in clause for any or if only any is in the workitemtype values to be evaluated
                //lets not have query becomes unnecessarily complex and takes time for IN clause
                if (workItemTypeStr.Contains(SmartReportServerElementHierarchy.CONST_TYPE_ANY))
                {
                    workItemType = string.Empty;
                }
            }

            string wiTypeClause = string.Empty;
            if (!string.IsNullOrEmpty(workItemType))
            {
                // With types 'Bug','Task' and IDs [4,8], the query tail becomes "
                // ([System.WorkItemType] In ('Bug','Task')) AND  ([System.Id] In (4,8)) ORDER BY
                // [System.Id]".
                wiTypeClause = string.Format(" ([System.WorkItemType] In ({0})) AND ", workItemType);
            }

            var query = string.Format(@"{0} {1} ([System.Id] In ({2})) ORDER BY [System.Id]",
                        CONST_QUERYSTRING_WORKITEM, wiTypeClause, string.Join(",", linkedWIIDs));

            Stopwatch sw = new Stopwatch();
            sw.Start();
            IServerElementBase[] elementArray = mPersistenceServer.ServerElements.GetByQuery(query, true, true);
            sw.Stop();

            if (elementArray != null && elementArray.Count() > 0)
            {
                // mVirtualEntityLinkedWI is replaced only when the query returns elements, and
                // earlier rows are discarded rather than merged.
                mVirtualEntityLinkedWI = new List<SmartReportData>();
                IServerElement info = null;
                SmartReportData resultInfo = null;
                string value = string.Empty;
                List<string> keys = virtualEntityLinkedWIProperty.properties.Keys.ToList<string>();
                if (keys != null && keys.Count > 0)
                {
                    for (int i = 0; i < elementArray.Count(); i++)
                    {
                        info = elementArray[i] as IServerElement;
                        if (info != null)
                        {
                            resultInfo = new SmartReportData();
                            resultInfo.WorkItemId = info.Id;
                            resultInfo.WorkItemType = info.Type;
                            resultInfo.Properties = new List<PropertyPair>();
                            foreach (string columnName in keys)
                            {
                                if (!string.IsNullOrEmpty(columnName))
                                {
                                    try
                                    {
                                        value = string.Empty;
                                        // A failed or null field read yields an empty value, and
                                        // the pair is still added, so every row lists the same
                                        // columns.
                                        if (info[columnName] != null)
                                        {
                                            value = EditWorkItemImageHtml(info[columnName].ToString());
                                        }
                                    }
                                    catch (Exception innerEx)
                                    {
                                    }
                                    resultInfo.Properties.Add(new PropertyPair() { Name = columnName, Value = value });
                                }
                            }
                            mVirtualEntityLinkedWI.Add(resultInfo);
                        }
                    }
                }
            }
            DebugLogger.LogEnd("SmartReportUtility", "QueryVirtualEntityLinkedWorkItem");
        }

        #endregion
    }
}
