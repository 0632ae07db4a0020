/*
 * Turns a flat list of work item report entries into a tree, then prunes it, removes duplicates
 * and enriches it. CreateHierarchyAccordingToRelationship nests top-level items under the
 * top-level items that link to them. ReadjustHierarchyToFilterValues then builds a new tree of
 * shallow copies holding only the items that pass ApplyFilter against a type-keyed configuration
 * tree, and lifts passing descendants of failing items to the top. RemoveDuplicateLinks drops
 * repeats at every level and orders Test Step Run entries by iteration and step. The other helpers
 * remove root entries that also appear nested, test link-type configuration, query server links
 * among ids, and run enrichment steps in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using SFUtility;
using System.Diagnostics;
using System.Collections.Concurrent;
using HtmlAgilityPack;

namespace torneTo.BAL
{
    /// <summary>
    /// Provides utilities for processing and building smart report data structures,
    /// including hierarchy manipulation, filtering, de-duplication, and enrichment
    /// with test results, shared steps and virtual entity links.
    /// </summary>
    internal partial class SmartReportUtility
    {
        /// <summary>
        /// This method will structure the smart report data source based on the relationship link names defined for WI
        /// </summary>
        private SmartReportDataSource CreateHierarchyAccordingToRelationship(SmartReportDataSource dataSource)
        {
            DebugLogger.LogStart(nameof(SmartReportUtility), nameof(CreateHierarchyAccordingToRelationship));
            // The result is a new list, but it holds the same SmartReportData objects as the
            // input, so the nesting below changes the Links of the caller's objects.
            SmartReportDataSource smartReportDataSource = new SmartReportDataSource();
            for (int indexCounter = 0; indexCounter < dataSource.Count; indexCounter++)
            {
                SmartReportData s = dataSource[indexCounter];
                // Null entries are dropped here because the id lookups in the lambdas below read
                // WorkItemId from every entry of fullSource.
                if (s != null)
                {
                    smartReportDataSource.Add(s);
                }
            }
            // This second pass walks the original list, not the copy, so every item's links are
            // examined even after earlier passes removed items from the copy as nested children.
            for (int indexCounter = 0; indexCounter < dataSource.Count; indexCounter++)
            {
                SmartReportData sourceData = dataSource[indexCounter];
                if (sourceData != null && sourceData.Links != null && sourceData.Links.Count > 0)
                {
                    CreateHierarchyAccordingToRelationshipIteratively(sourceData.Links, smartReportDataSource, sourceData.WorkItemId);
                }
            }
            DebugLogger.LogEnd(nameof(SmartReportUtility), nameof(CreateHierarchyAccordingToRelationship));
            return smartReportDataSource;
        }

        /// <summary>
        /// For each direct child that is also a top-level entry of fullSource (matched by
        /// WorkItemId), puts that top-level object in the parent's link slot and removes it from
        /// the top level, so the child brings along the links it already holds. Example: top level
        /// [A, B] with A linking B becomes [A], and A's link slot holds the top-level B. If the
        /// parent itself was already nested and is no longer at the top level, nothing happens. The
        /// method does one pass over direct children and does not recurse.
        /// </summary>
        private void CreateHierarchyAccordingToRelationshipIteratively(SmartReportDataSource childrenDataSource, SmartReportDataSource fullSource, int parentId)
        {
            DebugLogger.LogStart(nameof(SmartReportUtility), nameof(CreateHierarchyAccordingToRelationshipIteratively));

            try
            {
                for (int indexCounter = 0; indexCounter < childrenDataSource.Count; indexCounter++)
                {
                    SmartReportData smartData = childrenDataSource[indexCounter];
                    if (smartData != null)
                    {
                        // Children that are not present at the top level are left in the link list
                        // as they are.
                        int childIndex = fullSource.FindIndex(item => item.WorkItemId.Equals(smartData.WorkItemId));
                        if (childIndex > -1)
                        {
                            // The parent is found again by id on each pass because RemoveAt below
                            // shifts positions in fullSource.
                            int parentIndex = fullSource.FindIndex(item => item.WorkItemId.Equals(parentId));
                            if (parentIndex > -1)
                            {
                                SmartReportData parent = fullSource[parentIndex];
                                if (parent.Links.Contains(smartData))
                                {
                                    // The slot is located by WorkItemId, so the replacement lands
                                    // on the first link with that id.
                                    int parentLinkIndex = parent.Links.FindIndex(item => item.WorkItemId.Equals(smartData.WorkItemId));

                                    SmartReportData source = fullSource[childIndex];
                                    if (parentLinkIndex > -1 && source != null)
                                    {
                                        parent.Links[parentLinkIndex] = source;
                                        // Removing the entry here keeps a nested item from also
                                        // being listed at the top level.
                                        fullSource.RemoveAt(childIndex);
                                    }
                                }
                            }
                        }
                    }
                }
                DebugLogger.LogEnd(nameof(SmartReportUtility), nameof(CreateHierarchyAccordingToRelationshipIteratively));
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed. Links after the failing one stay
                // unprocessed, and the caller still uses the partly nested fullSource.
                DebugLogger.LogError(e);
                DebugLogger.LogEnd(nameof(SmartReportUtility), nameof(CreateHierarchyAccordingToRelationshipIteratively));
            }

        }

        /// <summary>
        /// This method will readjust the relationship hierarchy according to the filter value specified.
        /// </summary>
        private void ReadjustHierarchyToFilterValues(SmartReportDataSource smartReportDataSource, List<XMLStrct> xmlWIHierarchy, SmartReportDataSource finalizedSmartReportDataSource)
        {
            // Builds finalizedSmartReportDataSource from scratch instead of editing the input.
            // Each kept item is a new SmartReportData with the same WorkItemId, WorkItemType and
            // Properties reference, and it gets Links only when passing children are attached.
            DebugLogger.LogStart(nameof(SmartReportUtility), nameof(ReadjustHierarchyToFilterValues));
            for (int indexCounter = 0; indexCounter < smartReportDataSource.Count; indexCounter++)
            {
                SmartReportData smartReportData = smartReportDataSource[indexCounter];
                if (smartReportData != null)
                {
                    string wiType;
                    SmartReportData parentData;

                    wiType = string.Empty;
                    wiType = smartReportData.WorkItemType;
                    parentData = new SmartReportData();

                    // The configuration entry is chosen by a case-insensitive type match, with a
                    // fallback to the CONST_TYPE_ANY entry. Items whose type matches neither are
                    // dropped together with their whole subtree.
                    XMLStrct xmlParentWiNode = xmlWIHierarchy.FirstOrDefault(x => String.Equals(x.workItemType, wiType, StringComparison.InvariantCultureIgnoreCase));
                    if (xmlParentWiNode == null)
                    {
                        xmlParentWiNode = xmlWIHierarchy.FirstOrDefault(x => String.Equals(x.workItemType, CONST_TYPE_ANY, StringComparison.InvariantCultureIgnoreCase));
                    }
                    if (xmlParentWiNode != null)
                    {
                        // A failing item is left out, but its links are searched with a null root,
                        // so descendants that pass the same configuration entry are promoted to
                        // the top level instead of being lost.
                        if (!ApplyFilter(xmlParentWiNode, smartReportData))
                        {
                            if (smartReportData.Links != null && smartReportData.Links.Count > 0)
                            {
                                ReadjustHierarchyToFilterValuesIteratively(smartReportData.Links, xmlParentWiNode, finalizedSmartReportDataSource, null);
                            }
                        }
                        else
                        {
                            // Only the first top-level occurrence of a WorkItemId is kept; a later
                            // duplicate and its subtree are skipped.
                            if (finalizedSmartReportDataSource.FindIndex(item => item.WorkItemId.Equals(smartReportData.WorkItemId)) == -1)
                            {
                                parentData.WorkItemId = smartReportData.WorkItemId;
                                parentData.WorkItemType = smartReportData.WorkItemType;
                                parentData.Properties = smartReportData.Properties;

                                if (smartReportData.Links != null && smartReportData.Links.Count > 0)
                                {
                                    // Children are attached before parentData is added, and
                                    // because parentData is passed as root they go into its Links
                                    // rather than to the top level.
                                    ReadjustHierarchyToFilterValuesIteratively(smartReportData.Links, xmlParentWiNode, finalizedSmartReportDataSource, parentData);
                                }
                                finalizedSmartReportDataSource.Add(parentData);
                            }
                        }
                    }
                }
            }
            DebugLogger.LogEnd(nameof(SmartReportUtility), nameof(ReadjustHierarchyToFilterValues));
        }

        /// <summary>
        /// The rootReportData argument decides the mode. With a root, each child is matched against
        /// the links of the current entry, which list its allowed child types, and passing children
        /// are nested under the root. With null, children are tested against the same entry as
        /// their failing parent, and passing ones go to the top level.
        /// </summary>
        private void ReadjustHierarchyToFilterValuesIteratively(SmartReportDataSource smartReportDataSource, XMLStrct xmlWiHierarchy, SmartReportDataSource finalizedSmartReportDataSource, SmartReportData rootReportData)
        {
            DebugLogger.LogStart(nameof(SmartReportUtility), nameof(ReadjustHierarchyToFilterValuesIteratively));

            for (int indexCounter = 0; indexCounter < smartReportDataSource.Count; indexCounter++)
            {
                SmartReportData smartReportData = smartReportDataSource[indexCounter];
                if (smartReportData != null)
                {
                    XMLStrct xmlParentWiNode = null;

                    SmartReportData childData;
                    String wiType;

                    childData = new SmartReportData();
                    wiType = string.Empty;
                    wiType = smartReportData.WorkItemType;

                    if (rootReportData != null)
                    {
                        // An entry without child definitions allows no children, so the whole
                        // subtree below this item is skipped.
                        if (xmlWiHierarchy.links.Count == 0)
                        {
                            continue;
                        }
                        XMLStrct matchedXmlWiNode = xmlWiHierarchy.links.FirstOrDefault(x => String.Equals(x.workItemType, wiType, StringComparison.InvariantCultureIgnoreCase));
                        if (matchedXmlWiNode == null)
                        {
                            matchedXmlWiNode = xmlWiHierarchy.links.FirstOrDefault(x => String.Equals(x.workItemType, CONST_TYPE_ANY, StringComparison.InvariantCultureIgnoreCase));
                        }
                        // When there is no child definition for this type and none for
                        // CONST_TYPE_ANY, the item and everything below it are left out.
                        if (matchedXmlWiNode == null)
                        {
                            continue;
                        }
                        xmlParentWiNode = matchedXmlWiNode;
                    }
                    else
                    {
                        xmlParentWiNode = xmlWiHierarchy;
                    }

                    if (!ApplyFilter(xmlParentWiNode, smartReportData))
                    {
                        if (smartReportData.Links != null && smartReportData.Links.Count > 0)
                        {
                            ReadjustHierarchyToFilterValuesIteratively(smartReportData.Links, xmlParentWiNode, finalizedSmartReportDataSource, rootReportData);
                        }
                    }
                    else
                    {
                        // This is a shallow copy: Properties is shared with the source item, and
                        // Links starts empty so that only filtered children are attached later.
                        childData = new SmartReportData
                        {
                            WorkItemId = smartReportData.WorkItemId,
                            WorkItemType = smartReportData.WorkItemType,
                            Properties = smartReportData.Properties,
                        };

                        if (rootReportData != null)
                        {
                            if (rootReportData.Links == null)
                            {
                                rootReportData.Links = new SmartReportDataSource();
                            }

                            rootReportData.Links.Add(childData);
                        }
                        else
                        {
                            // Placement at the top level is de-duplicated by WorkItemId, but
                            // nesting under a root is not.
                            if (finalizedSmartReportDataSource.FindIndex(item => item.WorkItemId.Equals(childData.WorkItemId)) == -1)
                            {
                                finalizedSmartReportDataSource.Add(childData);
                            }
                        }
                    }
                    // When the item passed, its children are visited with the new copy as root and
                    // with the matched entry, so the next level is checked against that entry's
                    // child definitions.
                    if (smartReportData.Links != null && smartReportData.Links.Count > 0)
                    {
                        ReadjustHierarchyToFilterValuesIteratively(smartReportData.Links, xmlParentWiNode,
                            finalizedSmartReportDataSource, childData);
                    }
                }
            }
            DebugLogger.LogEnd(nameof(SmartReportUtility), nameof(ReadjustHierarchyToFilterValuesIteratively));
        }

        /// <summary>
        /// Description: This function will be used to return results without duplication for same type item
        /// </summary>
        public static SmartReportDataSource RemoveDuplicateLinks(SmartReportDataSource source)
        {
            // Null or empty input is returned as the same reference. Otherwise a new list keeps
            // the first occurrence of each item, as judged by ContainsSmartReportData, in input
            // order. Kept items have their Links replaced by a de-duplicated list, which changes
            // the input objects; dropped duplicates are discarded together with their links.
            DebugLogger.LogStart(nameof(SmartReportUtility), nameof(RemoveDuplicateLinks));
            SmartReportDataSource notDuplicateSmartReport = new SmartReportDataSource();
            try
            {
                if (source == null || source.Count == 0)
                {
                    return source;
                }
                foreach (SmartReportData data in source)
                {
                    if (!ContainsSmartReportData(notDuplicateSmartReport, data))
                    {
                        notDuplicateSmartReport.Add(data);
                        if (data.Links != null && data.Links.Count > 0)
                        {
                            data.Links = RemoveDuplicateLinks(data.Links);
                            // Ordering runs only when this level holds at least one Test Step Run,
                            // and ApplyTestStepRunOrdering also walks every level nested below it.
                            if (data.Links != null
                                && data.Links.Any(l => string.Equals(l.WorkItemType, "Test Step Run", StringComparison.OrdinalIgnoreCase)))
                            {
                                ApplyTestStepRunOrdering(data.Links);
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the list built so far is returned, so later items are missing
                // instead of the call failing.
                DebugLogger.LogDebug(ex);
            }
            DebugLogger.LogEnd(nameof(SmartReportUtility), nameof(RemoveDuplicateLinks));
            return notDuplicateSmartReport;
        }

        /// <summary>
        /// Applies ordering to Test Step Run items using Iteration Id and Step Id properties.
        /// </summary>
        /// <param name="dataSource">The smart report data source to order</param>
        private static void ApplyTestStepRunOrdering(SmartReportDataSource dataSource)
        {
            // Sorts only the Test Step Run entries among themselves and writes them back into the
            // slots they already held, so entries of other types keep their positions. Example:
            // slots [run iteration 2 step 1, other item, run iteration 1 step 3] become [iteration
            // 1 step 3, other item, iteration 2 step 1].
            try
            {
                if (dataSource == null || dataSource.Count == 0)
                {
                    return;
                }

                // Create a list to store Test Step Run items and their original indices
                var testStepRunItems = new List<int>();
                var itemsToOrder = new List<SmartReportData>();

                // Find all Test Step Run items
                for (int i = 0; i < dataSource.Count; i++)
                {
                    // The type match here ignores case, unlike the exact match in
                    // ContainsSmartReportData.
                    if (string.Equals(dataSource[i].WorkItemType, "Test Step Run", StringComparison.OrdinalIgnoreCase))
                    {
                        testStepRunItems.Add(i);
                        itemsToOrder.Add(dataSource[i]);
                    }
                }

                // Order the Test Step Run items by iteration and step ID
                var orderedItems = itemsToOrder.OrderBy(obj => GetIteration(obj)).ThenBy(obj => GetStepId(obj)).ToList();

                // Replace the original items with ordered ones
                for (int i = 0; i < testStepRunItems.Count; i++)
                {
                    // Slot i receives the i-th item of the ordering. OrderBy and ThenBy are
                    // stable, so runs with equal iteration and step keep their earlier relative
                    // order. Runs with missing or unparsable values count as 0 and move to the
                    // front.
                    dataSource[testStepRunItems[i]] = orderedItems[i];
                }

                // Recursively apply ordering to nested Links
                foreach (SmartReportData data in dataSource)
                {
                    // Every nested level is ordered as well, whether or not RemoveDuplicateLinks
                    // reaches it.
                    if (data.Links != null && data.Links.Count > 0)
                    {
                        ApplyTestStepRunOrdering(data.Links);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, and the list stays in whatever state it had reached.
                DebugLogger.LogError(ex, "unable to sort Test Step Run in SmartReportDataSource");
            }
        }


        /// <summary>
        /// Gets the iteration value from the Properties list or returns zero if not found.
        /// </summary>
        /// <param name="data">The SmartReportData object</param>
        /// <returns>Integer value of the Iteration or zero if not found</returns>
        private static int GetIteration(SmartReportData data)
        {
            // The first property in list order named Iteration or IterationId, in any letter case,
            // is used. Null data, null Properties, a missing property or a value that int.TryParse
            // rejects all give 0.
            var iterationProp = data?.Properties?.FirstOrDefault(p =>
                string.Equals(p.Name, "Iteration", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(p.Name, "IterationId", StringComparison.OrdinalIgnoreCase));

            if (iterationProp != null && int.TryParse(iterationProp.Value, out int value))
            {
                return value;
            }
            return 0;
        }

        /// <summary>
        /// Gets the Step ID value from the Properties list or returns zero if not found.
        /// </summary>
        /// <param name="data">The SmartReportData object</param>
        /// <returns>Double value of the Step ID or zero if not found</returns>
        private static double GetStepId(SmartReportData data)
        {
            // Parsed as a double so that numeric order applies: "2" sorts before "10", and "1.1"
            // before "1.2". Parsing follows the current culture's number format, and a missing
            // property or a failed parse gives 0.
            var stepIdProp = data?.Properties?.FirstOrDefault(p =>
                string.Equals(p.Name, "Step ID", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(p.Name, "StepId", StringComparison.OrdinalIgnoreCase));

            if (stepIdProp != null && double.TryParse(stepIdProp.Value, out double value))
            {
                return value;
            }
            return 0;
        }

        /// <summary>
        /// Description: This function would be used to check list contains the item or not.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private static bool ContainsSmartReportData(SmartReportDataSource source, SmartReportData data)
        {
            // Linear scan, so de-duplicating n items takes on the order of n squared comparisons.
            // A match needs an equal WorkItemId and an exactly equal, case-sensitive WorkItemType;
            // null data or a null type never matches.
            DebugLogger.LogStart(nameof(SmartReportUtility), nameof(ContainsSmartReportData));
            try
            {
                foreach (SmartReportData itemData in source)
                {
                    if (data != null && data.WorkItemType != null && itemData != null && itemData.WorkItemId == data.WorkItemId && itemData.WorkItemType == data.WorkItemType)
                    {
                        // Test Step Run entries count as duplicates only when both carry a
                        // non-empty property named exactly IterationId with the same text.
                        // Example: two runs with id 5 and IterationId "1" and "2" are both kept,
                        // and so are two runs where either one lacks the property.
                        if (data.WorkItemType.Equals("Test Step Run", StringComparison.OrdinalIgnoreCase))
                        {
                            var itemIterationId = itemData.Properties?.FirstOrDefault(p => p.Name == "IterationId")?.Value;
                            var dataIterationId = data.Properties?.FirstOrDefault(p => p.Name == "IterationId")?.Value;
                            if (string.IsNullOrEmpty(itemIterationId) || string.IsNullOrEmpty(dataIterationId) || !(itemIterationId == dataIterationId))
                            {
                            }
                            else
                            {
                                return true;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(nameof(SmartReportUtility), nameof(ContainsSmartReportData));
            return false;
        }

        /// <summary>
        /// This method will readjust the relationship hierarchy to remove root duplicate items.
        /// </summary>
        private void ReadjustHierarchyToRemoveRootDuplicateItems(SmartReportDataSource smartReportDataSource, SmartReportDataSource finalizedSmartReportDataSource)
        {
            // Removes from finalizedSmartReportDataSource every entry whose WorkItemId occurs
            // anywhere below a top-level item of smartReportDataSource, at any depth, so an item
            // shown nested is not also listed at the root. Only descendants are checked; the
            // top-level items themselves are not.
            DebugLogger.LogStart(nameof(SmartReportUtility), nameof(ReadjustHierarchyToRemoveRootDuplicateItems));
            for (int indexCounter = 0; indexCounter < smartReportDataSource.Count; indexCounter++)
            {
                SmartReportData smartReportData = smartReportDataSource[indexCounter];
                if (smartReportData != null)
                {
                    if (smartReportData.Links != null && smartReportData.Links.Count > 0)
                    {
                        ReadjustHierarchyToRemoveRootDuplicateItemsIteratively(smartReportData.Links, finalizedSmartReportDataSource);
                    }
                }
            }
            DebugLogger.LogEnd(nameof(SmartReportUtility), nameof(ReadjustHierarchyToRemoveRootDuplicateItems));
        }
        private void ReadjustHierarchyToRemoveRootDuplicateItemsIteratively(SmartReportDataSource smartReportDataSource, SmartReportDataSource finalizedSmartReportDataSource)
        {
            for (int indexCounter = 0; indexCounter < smartReportDataSource.Count; indexCounter++)
            {
                SmartReportData smartReportData = smartReportDataSource[indexCounter];
                if (smartReportData != null)
                {
                    // FindIndex returns only the first match, so each nested occurrence removes at
                    // most one top-level entry.
                    int dataIndex = finalizedSmartReportDataSource.FindIndex(item => item.WorkItemId.Equals(smartReportData.WorkItemId));
                    if (dataIndex > -1)
                    {
                        finalizedSmartReportDataSource.RemoveAt(dataIndex);
                    }

                    if (smartReportData.Links != null && smartReportData.Links.Count > 0)
                    {
                        ReadjustHierarchyToRemoveRootDuplicateItemsIteratively(smartReportData.Links, finalizedSmartReportDataSource);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when every configuration entry defines exactly one link type equal to
        /// defaultLinkTypeFilter, ignoring case, checked through all nested links. At the outermost
        /// call the first entry, the parent, is exempt from this check, but its nested links are
        /// still examined. A null or empty list, or an empty filter, counts as true, which also
        /// ends the recursion at entries without links.
        /// </summary>
        private bool IsDefaultLinkDefinedOnly(List<XMLStrct> xmlHierarchy, string defaultLinkTypeFilter, bool isInnerHierarchy = false)
        {
            if (xmlHierarchy == null || xmlHierarchy.Count == 0
                || string.IsNullOrEmpty(defaultLinkTypeFilter))
            {
                return true;
            }

            bool areParentItemsDefaultLink = true;
            if (isInnerHierarchy)
            {
                // Any entry with null link types, more than one link type, or a different first
                // link type makes the result false.
                areParentItemsDefaultLink = (xmlHierarchy.FindIndex(x => x.linkTypes == null || x.linkTypes.Count > 1
                                                                              || !string.Equals(x.linkTypes[0], defaultLinkTypeFilter, StringComparison.OrdinalIgnoreCase)) == -1);
            }
            else
            {
                var xmlHierarchyItems = new List<XMLStrct>();
                xmlHierarchyItems.AddRange(xmlHierarchy);
                //fetch all link items except parent always.
                xmlHierarchyItems.RemoveAt(0);
                if (xmlHierarchyItems != null & xmlHierarchyItems.Count > 0)
                {
                    areParentItemsDefaultLink = (xmlHierarchyItems.FindIndex(x => x.linkTypes == null || x.linkTypes.Count > 1
                                                                               || !string.Equals(x.linkTypes[0], defaultLinkTypeFilter, StringComparison.OrdinalIgnoreCase)) == -1);
                }
            }

            // The nested levels are checked only when this level passes. Each entry's links are
            // checked as an inner level, where no entry is exempt.
            if (areParentItemsDefaultLink)
            {
                for (int count = 0; count < xmlHierarchy.Count; count++)
                {
                    areParentItemsDefaultLink = IsDefaultLinkDefinedOnly(xmlHierarchy[count].links, defaultLinkTypeFilter, true);
                    if (!areParentItemsDefaultLink)
                    {
                        break;
                    }
                }
            }
            return areParentItemsDefaultLink;
        }

        /// <summary>
        /// Returns null for empty input, when the server call does not succeed, and when Tag is not
        /// a List of IServerElementLinkDetail, because of the as cast.
        /// </summary>
        private List<IServerElementLinkDetail> QueryForLinkTypeFilter(List<int> wiIds)
        {
            if (wiIds == null || wiIds.Count == 0)
            {
                return null;
            }

            List<IServerElementLinkDetail> linkTypes = null;
            // Sorts the caller's list in place, and Distinct then yields a new list in that sorted
            // order. Example: [7, 3, 7] leaves the caller holding [3, 7, 7], and the query uses
            // 3,7.
            wiIds.Sort();
            wiIds = wiIds.Distinct().ToList();
            // The same id list fills both conditions, so only links whose source and target are
            // both in the set are returned, ordered by source id.
            String WORKITEM_QUERY = string.Format("{0} ( [Source].[System.Id] In ({1}) AND [Target].[System.Id] In ({1})) ORDER BY [Source].[System.Id] ",
                                        SmartReportUtility.CONST_QUERYSTRING_WORKITEM_LINKS, string.Join(",", wiIds));

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            var opResult = mPersistenceServer.ServerElements.GetWorkItemLinkInfo(WORKITEM_QUERY);
            if (opResult.OperationStatus == OperationStatusTypes.Success)
            {
                linkTypes = opResult.Tag as List<IServerElementLinkDetail>;
            }
            else
            {
                DebugLogger.LogError(opResult.Message);
                DebugLogger.LogError(opResult.ExceptionObject);
            }
            stopWatch.Stop();
            // The elapsed time is logged whether or not the call succeeded.
            DebugLogger.LogDebug($"Time taken to {nameof(mPersistenceServer.ServerElements.GetWorkItemLinkInfo)} is : {stopWatch.Elapsed}");
            return linkTypes;
        }

        /// <summary>
        /// Sets and calls custom validations.
        /// eg: Get Test Result Properties and Set the properties.
        ///     Get Shared Steps Properties and Set the properties.
        /// </summary>
        /// <param name="smartReportDataSource"></param>
        /// <returns></returns>
        private SmartReportDataSource SetCustomProperties(SmartReportDataSource smartReportDataSource)
        {
            // The enrichment steps run in a fixed order, each passing its result to the next, and
            // each runs only when its configuration is present.
            DebugLogger.LogStart(nameof(SmartReportUtility), nameof(SetCustomProperties));

            // Null or empty input is returned unchanged, and no step runs.
            if (smartReportDataSource == null || smartReportDataSource.Count == 0)
            {
                DebugLogger.LogEnd(nameof(SmartReportUtility), nameof(SetCustomProperties));
                return smartReportDataSource;
            }

            if (TestCaseFormat != null && TestCaseFormat.Count > 0)
            {
                smartReportDataSource = SetTestResultProperties(smartReportDataSource);
            }

            if (SharedStepsFormat != null && SharedStepsFormat.Count > 0)
            {
                smartReportDataSource = SetSharedStepsProperties(smartReportDataSource);
            }

            // The virtual entity step runs when either the flag is set or linked work items are
            // recorded.
            if (mIsVirtualEntityWIExist || (mVirtualEntityLinkedWI != null && mVirtualEntityLinkedWI.Count > 0))
            {
                smartReportDataSource = SetVirtualEntityLinkedWIProperties(smartReportDataSource);
            }

            DebugLogger.LogEnd(nameof(SmartReportUtility), nameof(SetCustomProperties));
            return smartReportDataSource;
        }
    }
}
