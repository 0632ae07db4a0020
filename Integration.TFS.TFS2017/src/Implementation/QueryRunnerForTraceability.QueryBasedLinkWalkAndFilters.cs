/*
 * Builds the nested rows of a horizontal traceability matrix from the flat link list of a query
 * result. WalkLinksForHorizontalMatrixForQuerybased starts at source id 0 or at a given work item.
 * A filtering delegate turns each link target into a HorizontalMatrixWIModel, and the walk
 * recurses into each accepted child until the level count reaches zero. The configured field list
 * works as an ordered chain of tiers: GetFilterdWITypeListForQuryBasedType trims it to the entries
 * after the current item's label, and GetWIBasedLinkTypeFiltersForQueryBasedType turns it into a
 * map from label to allowed link types. One visited list is shared across the whole recursion. The
 * two WiType-keyed helpers do the same trimming and mapping for HorizontalMatrixCustomField lists.
 */
using torneTo.Web.Common;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.VisualStudio.Services.Common;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class QueryRunnerForTraceability : QueryRunner
    {
        #region HorizontalMatrix
        /// <summary>
        /// Returns the children of current, each with its own links filled by recursion. When
        /// current is null, the top-level items of the query are returned instead: those whose
        /// links have SourceId 0. A negative level is decremented by nothing and never reaches 0,
        /// so the depth is unbounded.
        /// </summary>
        private HorizontalMatrixDataSource WalkLinksForHorizontalMatrixForQuerybased(List<WorkItemLinkInfo> workItemLinks, List<HorizontalMatrixQueryBasedTypeField> hmCustomFields, HorizontalMatrixWIModel current, HorizontalMatrixDataSource wiCache, int level, HorizontalMatrixDataSource traversaDictionary = null, WorkItemCollection collection = null, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {

            HorizontalMatrixDataSource returnLinks = new HorizontalMatrixDataSource();
            // The first caller normally passes null, and the same list instance is then handed
            // down to every recursive call so all branches see the same visited items.
            if (traversaDictionary == null)
            {

                traversaDictionary = new HorizontalMatrixDataSource();
            }
            List<HorizontalMatrixWIModel> children;


            if (current != null)
            {
                // An item counts as visited when both its id and its wiType (which may be a query
                // label) match an earlier one.
                HorizontalMatrixWIModel existingModel = traversaDictionary.Find(model => model.id == current.id && model.wiType == current.wiType);

                if (existingModel == null) //To Avoid Infinit Loop
                {
                    traversaDictionary.Add(current);
                }
                else
                {
                    // A revisited item reuses the links already recorded on its first occurrence
                    // instead of being walked again.
                    return existingModel.links;
                }


            }

            // Turns one link into a child model, or null when the link is rejected. level is
            // captured as a variable, not as a value, so the level stamped on a child is whatever
            // the variable holds when the delegate runs.
            DelegateForHorizontalMatrixFilterForQueryBased dele = new DelegateForHorizontalMatrixFilterForQueryBased((workItemLinks2, linkInfo2, customFieldList) =>
            {
                HorizontalMatrixWIModel filteredModel = null;
                WorkItemLinkTypeEnd linktypeEnd = null;
                bool filterAllowed = false;
                string linkType = string.Empty;
                string linkRefName = string.Empty;
                string wiType = string.Empty;
                Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem wi = null;


                if (filteredModel == null)
                {
                    // The preloaded collection is scanned first so that the store is only queried
                    // for targets it lacks.
                    if (collection != null && collection.Count > 0)
                    {

                        foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem wiInCollection in collection)//Fast
                        {
                            if (wiInCollection.Id == linkInfo2.TargetId)
                            {
                                wi = wiInCollection;
                                break;
                            }
                        }
                    }
                    if (wi == null)
                    {

                        wi = WorkItemStore.GetWorkItem(linkInfo2.TargetId);
                        DebugLogger.LogInfo("###WorkItemStore.GetWorkItem");
                    }
                    // The type name is replaced by the QueryLabel of the first configured field
                    // whose WorkItemIds contain this id, so later lookups are keyed by query
                    // label.
                    wiType = wi.Type.Name;
                    #region WI_TYPE to QueryLabel Change
                    foreach (HorizontalMatrixQueryBasedTypeField matrixField in customFieldList)
                    {
                        int findIndex = matrixField.WorkItemIds.FindIndex(x => x == wi.Id);
                        if (findIndex > -1)
                        {
                            wiType = matrixField.QueryLabel;
                            break;
                        }
                    }
                    #endregion
                }

                #region WI Base Filter Apply
                // A link with LinkTypeId 0 has no link type end to look up and passes the filter
                // on this ground alone.
                filterAllowed = linkInfo2.LinkTypeId == 0;


                if (linkInfo2.LinkTypeId != 0)
                {
                    try
                    {
                        // A failed lookup is logged and leaves linktypeEnd null, so no link-type
                        // filter is applied and filterAllowed stays false.
                        linktypeEnd = WorkItemStore.WorkItemLinkTypes.LinkTypeEnds.GetById(linkInfo2.LinkTypeId);

                    }
                    catch (Exception ex) { DebugLogger.LogError(ex); }
                }
                Dictionary<string, List<string>> wiBasedLinkFilters = GetWIBasedLinkTypeFiltersForQueryBasedType(customFieldList, true);
                // With a real link type, the link is kept only when its label appears in the
                // filter map. A label with no entry, or with an empty list, leaves filterAllowed
                // false and drops the link.
                if (linktypeEnd != null && wiBasedLinkFilters != null && wiBasedLinkFilters.Count > 0 && wiBasedLinkFilters.ContainsKey(wiType))
                {
                    List<string> linkTypes = wiBasedLinkFilters[wiType];
                    if (linkTypes != null && linkTypes.Count > 0)
                    {
                        // Example: the map holds Test Case -> [Tests]. A link whose ImmutableName
                        // is Tests is accepted, while Related is rejected, unless the list holds
                        // the allow-all constant.
                        bool checkLinkTypeForEach = linkTypes.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL);
                        filterAllowed = checkLinkTypeForEach;
                        linkType = linktypeEnd.Name;
                        linkRefName = linktypeEnd.ImmutableName;
                        if (!checkLinkTypeForEach)
                        {
                            string currentLinkType = linktypeEnd.ImmutableName;
                            filterAllowed = linkTypes.Contains(currentLinkType);
                        }
                    }
                }
                #endregion

                //Convert WI
                if (filteredModel == null)
                {
                    HorizontalMatrixQueryBasedTypeField matchedCustomField = null;
                    // linkRefName is set only when the link-type filter ran, so links with
                    // LinkTypeId 0 match on the label alone.
                    if (string.IsNullOrEmpty(linkRefName))
                    {

                        matchedCustomField = customFieldList.FirstOrDefault(x => string.Equals(x.QueryLabel, wiType, StringComparison.InvariantCultureIgnoreCase));
                    }
                    else
                    {
                        // Among fields with the same label, the first one that also admits this
                        // link type supplies the columns for the conversion.
                        matchedCustomField = customFieldList.FirstOrDefault(x => string.Equals(x.QueryLabel, wiType, StringComparison.InvariantCultureIgnoreCase) && (x.LinkTypes.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL) || x.LinkTypes.Contains(linkRefName)));
                    }
                    if (matchedCustomField != null)
                    {
                        filteredModel = ConvertToHorizontalMatrixWIModelQuerybasedType(wi, matchedCustomField, dateTimeFormat, tzoffset, isTimeStampShow);

                    }
                }
                else if (filterAllowed && !string.IsNullOrEmpty(filteredModel.linkType))
                {
                    filteredModel = CreateCopy(filteredModel, 0, null);
                }

                #region Filter Not allowed
                // The link is removed from the copy that the child calls receive, which shortens
                // the list they scan. The list being enumerated at the call site is a different
                // list, so the removal does not disturb that enumeration.
                if (filterAllowed && filteredModel != null)
                {
                    workItemLinks2.Remove(linkInfo2);
                    filteredModel.level = level;
                    filteredModel.linkType = linkType;
                    filteredModel.linkRefName = linkRefName;
                }
                else
                {
                    // A target that passed the filter but matched no field is dropped here too.
                    filteredModel = null;
                }
                #endregion

                return filteredModel;
            });
            // Depth budget: level 1 yields items with empty links, and level 2 yields items plus
            // one tier of children.
            if (level == 0)
            {
                return new HorizontalMatrixDataSource();
            }
            // Worked example: a root call with level 2 sets level and childLevel to 1. Each child
            // call then gets 1, goes down to 0, builds its own children and passes them 0, and
            // those calls return empty.
            level = level > 0 ? level - 1 : level;
            int currentId = 0;
            List<HorizontalMatrixQueryBasedTypeField> customFields = hmCustomFields;
            if (current != null)
            {
                currentId = Convert.ToInt32(current.id);
                // Children of a non-root item may only use the field entries after the one
                // matching the item's own label and link, so each tier moves along the configured
                // chain.
                customFields = GetFilterdWITypeListForQuryBasedType(current, hmCustomFields);
            }
            int childLevel = level;
            // The post-increment result is assigned back, so level keeps its value for a non-root
            // item and becomes 0 for the root. This is the level the delegate writes onto the
            // children.
            level = (currentId != 0) ? level++ : 0;
            // The original list is enumerated below while the delegate removes accepted links from
            // this copy.
            List<WorkItemLinkInfo> workItemLinksForChildren = new List<WorkItemLinkInfo>(workItemLinks);
            children = workItemLinks.Where(linkInfo => linkInfo.SourceId == currentId).Select(linkInfo => dele.Invoke(workItemLinksForChildren, linkInfo, customFields)).ToList();
            // Rejected links produce null from the delegate and are dropped here.
            children = children.Where(x => x != null).ToList();
            if (children != null && children.Count > 0)
            {
                HorizontalMatrixWIModel child = null;
                for (int i = 0; i < children.Count; i++)
                {
                    child = children[i];
                    List<HorizontalMatrixQueryBasedTypeField> childCustomField = hmCustomFields;
                    // The full field list is passed down, and each call trims it again for its own
                    // children from the child's label.
                    child.links = WalkLinksForHorizontalMatrixForQuerybased(workItemLinksForChildren, childCustomField, child, wiCache, childLevel, traversaDictionary, collection: collection, dateTimeFormat: dateTimeFormat, tzoffset: tzoffset, isTimeStampShow: isTimeStampShow);
                }
            }

            returnLinks.AddRange(children);

            return returnLinks;
        }
        /// <summary>
        /// Returns the fields that come after the first entry matching currentWI's WiType and link.
        /// An empty list is returned when currentWI or the fields are missing. The whole list is
        /// returned, copied, when nothing matches.
        /// </summary>
        private List<HorizontalMatrixCustomField> GetFilterdWITypeList(HorizontalMatrixWIModel currentWI, List<HorizontalMatrixCustomField> hmCustomFields)
        {
            List<HorizontalMatrixCustomField> newList = new List<HorizontalMatrixCustomField>();
            if (currentWI == null || hmCustomFields == null || hmCustomFields.Count == 0)
            {
                return newList;
            }
            // GetRange makes a shallow copy of the list, so RemoveRange below leaves the caller's
            // list intact.
            newList = hmCustomFields.GetRange(0, hmCustomFields.Count);
            #region New Approch using dynamic LinkTypeMapping
            string wiType = currentWI.wiType;
            string linkType = currentWI.linkRefName;
            int findIndex = -1;
            // When the item carries no link reference, only the type has to match.
            if (string.IsNullOrEmpty(linkType))
            {
                findIndex = newList.FindIndex(x => x.WiType == wiType);
            }
            else
            {
                // An entry with null LinkTypes accepts any link type.
                findIndex = newList.FindIndex(x => x.WiType == wiType && (x.LinkTypes == null || (x.LinkTypes.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL) || x.LinkTypes.Contains(linkType))));
            }
            if (findIndex > -1)
            {
                // Example: entries [Req, Bug, Test] with current type Bug leave [Test].
                newList.RemoveRange(0, (findIndex + 1));
            }
            #endregion

            return newList;
        }
        /// <summary>
        /// Same trimming as GetFilterdWITypeList, but it matches on QueryLabel.
        /// </summary>
        private List<HorizontalMatrixQueryBasedTypeField> GetFilterdWITypeListForQuryBasedType(HorizontalMatrixWIModel currentWI, List<HorizontalMatrixQueryBasedTypeField> hmCustomFields)
        {
            List<HorizontalMatrixQueryBasedTypeField> newList = new List<HorizontalMatrixQueryBasedTypeField>();
            if (currentWI == null || hmCustomFields == null || hmCustomFields.Count == 0)
            {
                return newList;
            }
            newList = hmCustomFields.GetRange(0, hmCustomFields.Count);
            #region New Approch using dynamic LinkTypeMapping
            string wiType = currentWI.wiType;
            string linkType = currentWI.linkRefName;
            int findIndex = -1;
            if (string.IsNullOrEmpty(linkType))
            {
                findIndex = newList.FindIndex(x => x.QueryLabel == wiType);
            }
            else
            {
                // The first entry with this label that also accepts the item's link type marks the
                // cut point.
                findIndex = newList.FindIndex(x => x.QueryLabel == wiType && (x.LinkTypes == null || (x.LinkTypes.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL) || x.LinkTypes.Contains(linkType))));
            }
            if (findIndex > -1)
            {
                newList.RemoveRange(0, (findIndex + 1));
            }
            #endregion
            return newList;
        }
        /// <summary>
        /// Maps each WiType to the link types allowed for it, merged from every entry of that type.
        /// With includeFirstIndex false, entry 0 does not start a key of its own, and a list of one
        /// entry gives an empty map.
        /// </summary>
        private Dictionary<string, List<string>> GetWIBasedLinkTypeFilters(List<HorizontalMatrixCustomField> hmCustomFields, bool includeFirstIndex)
        {
            Dictionary<string, List<string>> dictWILinkType = new Dictionary<string, List<string>>();
            try
            {

            if (hmCustomFields == null || hmCustomFields.Count == 0)
            {
                return dictWILinkType;
            }
            if (!includeFirstIndex && hmCustomFields.Count == 1)
            {
                return dictWILinkType;
            }
            int startIndex = includeFirstIndex ? 0 : 1;
            for (int i = startIndex; i < hmCustomFields.Count; i++)
            {
                    try
                    {
                        List<string> listWILinkType = new List<string>();
                        string wiType = hmCustomFields[i].WiType;
                        // A type seen earlier in the loop was already merged from all its entries.
                        if (dictWILinkType.ContainsKey(wiType))
                        {
                            continue;
                        }
                        #region Enum WI Filters
                        // The search covers the whole list, so entry 0 still adds its link types
                        // to a matching type even when it was skipped as a starting point.
                        List<HorizontalMatrixCustomField> hmCustomFields4WI = hmCustomFields.FindAll(x => x.WiType == wiType).ToList();
                        if (hmCustomFields4WI != null && hmCustomFields4WI.Count > 0)
                        {
                            List<List<string>> linkTypesForWILists = hmCustomFields4WI.Select(wi => wi.LinkTypes).ToList();
                            if (linkTypesForWILists != null && linkTypesForWILists.Count > 0)
                            {
                                // An entry with null LinkTypes counts as allow-all.
                                List<string> linkTypesAll = linkTypesForWILists.SelectMany(x => (IEnumerable<string>)x ?? new[] { CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL }).ToList();
                                // Example: (Bug, [Tests]) and (Bug, [Related]) give Bug -> [Tests,
                                // Related]. Adding (Bug, null), or having only empty lists, gives
                                // Bug -> [allow-all].
                                if (linkTypesAll == null || linkTypesAll.Count == 0 || linkTypesAll.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL))
                                {
                                    listWILinkType.Add(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL);
                                }
                                else
                                {
                                    listWILinkType = linkTypesAll.Distinct().ToList();
                                }
                            }
                        }

                        #endregion
                        // If an entry throws before this line, the error is logged and no key is
                        // added, so a later entry of the same type builds the key again.
                        dictWILinkType.Add(wiType, listWILinkType);
                    }
                    catch (Exception ex) { DebugLogger.LogError(ex + "QueryRunnerForTraceability.GetWIBasedLinkTypeFilters() In Loop"); }

                    }
            }
            catch(Exception ex) { DebugLogger.LogError(ex + "QueryRunnerForTraceability.GetWIBasedLinkTypeFilters()"); }
            // An error outside the loop is logged, and the map built so far is returned.
            return dictWILinkType;
        }
        /// <summary>
        /// Same merge as GetWIBasedLinkTypeFilters, keyed by QueryLabel. The walk calls it with
        /// includeFirstIndex true, so every label in the trimmed list gets an entry.
        /// </summary>
        private Dictionary<string, List<string>> GetWIBasedLinkTypeFiltersForQueryBasedType(List<HorizontalMatrixQueryBasedTypeField> hmCustomFields, bool includeFirstIndex)
        {
            Dictionary<string, List<string>> dictWILinkType = new Dictionary<string, List<string>>();
            try
            {
                if (hmCustomFields == null || hmCustomFields.Count == 0)
                {
                    return dictWILinkType;
                }
                if (!includeFirstIndex && hmCustomFields.Count == 1)
                {
                    return dictWILinkType;
                }
                int startIndex = includeFirstIndex ? 0 : 1;
                for (int i = startIndex; i < hmCustomFields.Count; i++)
                {
                    try
                    {
                        List<string> listWILinkType = new List<string>();
                        string wiType = hmCustomFields[i].QueryLabel;
                        if (dictWILinkType.ContainsKey(wiType))
                        {
                            continue;
                        }
                        #region Enum WI Filters
                        // Entries sharing a label are merged, so the label's link types are the
                        // union across all of them.
                        List<HorizontalMatrixQueryBasedTypeField> hmCustomFields4WI = hmCustomFields.FindAll(x => x.QueryLabel == wiType).ToList();
                        if (hmCustomFields4WI != null && hmCustomFields4WI.Count > 0)
                        {
                            List<List<string>> linkTypesForWILists = hmCustomFields4WI.Select(wi => wi.LinkTypes).ToList();
                            if (linkTypesForWILists != null && linkTypesForWILists.Count > 0)
                            {
                                List<string> linkTypesAll = linkTypesForWILists.SelectMany(x => (IEnumerable<string>)x ?? new[] { CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL }).ToList();
                                if (linkTypesAll == null || linkTypesAll.Count == 0 || linkTypesAll.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL))
                                {
                                    listWILinkType.Add(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL);
                                }
                                else
                                {
                                    listWILinkType = linkTypesAll.Distinct().ToList();
                                }
                            }
                        }

                        #endregion
                        dictWILinkType.Add(wiType, listWILinkType);
                    }
                    catch (Exception ex) { DebugLogger.LogError(ex + "QueryRunnerForTraceability.GetWIBasedLinkTypeFilters() In Loop"); }

                }
            }
            catch (Exception ex) { DebugLogger.LogError(ex + "QueryRunnerForTraceability.GetWIBasedLinkTypeFilters()"); }
            // A label missing from this map makes the walk reject any link to that label that has
            // a real link type.
            return dictWILinkType;
        }
        #endregion
    }
}
