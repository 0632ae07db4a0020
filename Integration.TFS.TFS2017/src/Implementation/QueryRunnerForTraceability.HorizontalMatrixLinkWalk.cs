/*
 * Builds the nested rows of a traceability horizontal matrix by following work item links outward
 * from source items, recursively. Both overloads do the same walk: take the links whose SourceId
 * is the current item, pass each one through a local delegate that finds the target, checks the
 * link type against the column's per-type filters and stamps level and link names on it, then
 * recurse into each kept target and store the result in its links. The first overload takes its
 * inputs from a QueryOutput and finds targets only in the cached model list. The second takes
 * lists directly and can load targets missing from the cache, converting them with date and
 * time-zone options. Across one walk, every call shares the same traversaDictionary and the same
 * cached models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrarix.TfsClients.Api;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using System.Net.Http;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using torneTo.Web.Common;
using System.Data;
using Microsoft.TeamFoundation.Core.WebApi;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.WebApi;
using Microsoft.VisualStudio.Services.WebApi.Patch;
using Microsoft.VisualStudio.Services.WebApi.Patch.Json;

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class QueryRunnerForTraceability : QueryRunner
    {
        /// <summary>
        /// Returns null when the current item's type has no configured column, when no source item
        /// matches at the root, or when no link survives the filter. It returns an empty source
        /// when level is 0, and otherwise a source whose items each carry their own subtree in
        /// links.
        /// </summary>
        private HorizontalMatrixDataSource WalkLinksForHorizontalMatrix(
            QueryOutput queryOutput,
            HorizontalMatrixWIModel current,
            Dictionary<int, HorizontalMatrixWIModel> traversaDictionary,
            int level,
            bool applyToAllWorkitems = true,
            List<IWorkItem> wiList = null)
        {
            var workItemLinks = queryOutput.WorkItemLinkInfos;
            var hmCustomFields = queryOutput.HmCustomFields;
            var wiCache = queryOutput.LinkedMatrixDataSource;
            var specificWIIDs = queryOutput.LinkedWorkItemIDs;

            // Only one of the two column lists is in use: a null HmCustomFields means query-based
            // columns (QueryLabel) drive the walk instead of per-type columns.
            var customFields = hmCustomFields;
            var customFieldsForQueryBasedType = queryOutput.HorizontalMatrixQueryBasedTypeFields;

            var currentId = 0;
            if (traversaDictionary == null)
            {
                traversaDictionary = new Dictionary<int, HorizontalMatrixWIModel>();
            }
            if (current != null)
            {
                currentId = Convert.ToInt32(current.id);
                // These early returns come before the level check, so an item whose type has no
                // matching column gets null links rather than an empty source.
                if (hmCustomFields == null)
                {
                    customFieldsForQueryBasedType = GetFilterdWITypeListForQuryBasedType(current, customFieldsForQueryBasedType);
                    if (customFieldsForQueryBasedType == null || customFieldsForQueryBasedType.Count == 0)
                    {
                        return null;
                    }
                }
                else
                {
                    customFields = GetFilterdWITypeList(current, hmCustomFields);
                    if (customFields == null || customFields.Count == 0)
                    {
                        return null;
                    }
                }
                // Keyed by id; this overload only records visited items and never reads the
                // dictionary back to stop a walk.
                if (!traversaDictionary.ContainsKey(current.id))
                {
                    traversaDictionary.Add(current.id, current);
                }
            }
            // The lambda captures level, which is decremented below before the first Invoke, so
            // targets are stamped with the decremented value. Example: a call with level 3 and a
            // non-null current tags its targets 2 and passes 3 to their walks.
            var dele = new DelegateForHorizontalMatrixQueryBasedTypeFilter((workItemLinks2, linkInfo2, customFieldList, customFieldListForQuery) =>
            {
                HorizontalMatrixWIModel target = null;
                var targetWIType = string.Empty;
                foreach (HorizontalMatrixWIModel wi in wiCache)
                {
                    if (wi != null)
                    {
                        if (wi.id == linkInfo2.TargetId)
                        {
                            // With applyToAllWorkitems set, a cached item whose id is not in
                            // LinkedWorkItemIDs ends the search with target still null, so the
                            // link is dropped.
                            if (applyToAllWorkitems && !specificWIIDs.Contains(wi.id))
                            {
                                break;
                            }
                            target = wi;
                            targetWIType = target.wiType;
                            break;
                        }
                    }
                }

                // A link with no type id is allowed unless a filter below overrides it; any typed
                // link starts out rejected.
                var bAllowLink = linkInfo2.LinkTypeId == 0;
                var linkRefName = string.Empty;
                var linkName = string.Empty;

                WorkItemLinkTypeEnd linkType = null;
                if (linkInfo2.LinkTypeId != 0)
                {
                    try
                    {
                        // A failed lookup is swallowed, leaving linkType null; the typed link then
                        // stays rejected because the filter block below needs a link type.
                        linkType = WorkItemStore.WorkItemLinkTypes.LinkTypeEnds.GetById(linkInfo2.LinkTypeId);
                    }
                    catch
                    {
                    }
                }

                // The filter map is keyed by target work item type. The query-based variant is
                // used when no per-type column list was chosen.
                Dictionary<string, List<string>> dictLinkTypeFilters;
                if (customFieldList == null)
                {
                    dictLinkTypeFilters = GetWIBasedLinkTypeFiltersForQueryBasedType(customFieldListForQuery, true);
                }
                else
                {
                    dictLinkTypeFilters = GetWIBasedLinkTypeFilters(customFieldList, true);
                }

                // The key lookup here is case-sensitive, unlike in the second overload. A target
                // type missing from the map keeps the initial decision.
                if (linkType != null && dictLinkTypeFilters != null && dictLinkTypeFilters.Count > 0 &&
                    dictLinkTypeFilters.ContainsKey(targetWIType))
                {
                    var linkTypes = dictLinkTypeFilters[targetWIType];
                    if (linkTypes != null && linkTypes.Count > 0)
                    {
                        // The allow-all entry accepts any link type for this target type;
                        // otherwise the link's ImmutableName must be listed.
                        var allowAll = linkTypes.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL);
                        bAllowLink = allowAll;
                        linkName = linkType.Name;
                        linkRefName = linkType.ImmutableName;

                        if (!allowAll)
                        {
                            var wiLinkTypeName = linkType.ImmutableName;
                            bAllowLink = linkTypes.Contains(wiLinkTypeName);
                        }
                    }
                }

                if (target != null && bAllowLink)
                {
                    // A cached model that already has a link type or children has been placed
                    // elsewhere in the tree, so it is copied rather than overwritten.
                    if (!string.IsNullOrEmpty(target.linkType) || (target.links != null && target.links.Count > 0))
                    {
                        target = CreateCopy(target, 0, null);
                    }
                }

                if (target != null && bAllowLink)
                {
                    // The link is removed from the children's copy, not from workItemLinks, which
                    // the caller is still enumerating. Descendants receive that copy, so they no
                    // longer see it.
                    workItemLinks2.Remove(linkInfo2);
                    target.level = level;
                    target.linkType = linkName;
                    target.linkRefName = linkRefName;
                }
                else
                {
                    target = null;
                }

                return target;
            });

            // Depth guard: a call entered with level 0 contributes an empty source and walks no
            // further.
            if (level == 0)
            {
                return new HorizontalMatrixDataSource();
            }

            if (level > 0)
            {
                level--;
            }

            List<HorizontalMatrixWIModel> wiModelList;

            // With no current item (the root call), the level is forced to 0, so the root's
            // children are walked with level 1.
            if (currentId == 0)
            {
                level = 0;
            }

            // Shared by every child of this call; each kept link is removed from it so no
            // descendant follows that link again.
            var workItemLinksForChildren = new List<WorkItemLinkInfo>(workItemLinks);

            wiModelList = null;

            // Root of the walk: the starting rows are the cached items listed in SourceWorkItemIDs
            // whose type equals the first column's type (compared ignoring case).
            if (current == null && traversaDictionary.Count == 0)
            {
                var wiType = string.Empty;

                if (queryOutput.HmCustomFields == null)
                {
                    wiType = queryOutput.HorizontalMatrixQueryBasedTypeFields[0].QueryLabel;
                }
                else
                {
                    wiType = queryOutput.HmCustomFields[0].WiType;
                }
                wiModelList = wiCache.FindAll(wi =>
                {
                    return
                    queryOutput.SourceWorkItemIDs.Contains(wi.id) && 
                    string.Compare(wiType, wi.wiType, StringComparison.CurrentCultureIgnoreCase) == 0;
                });

                if (wiModelList == null || wiModelList.Count == 0)
                {
                    return null;
                }
                // Overwrites the caller's SourceWorkItemIDs with only the ids that matched, in
                // cache order.
                queryOutput.SourceWorkItemIDs = wiModelList.Select(wi => wi.id).ToList<int>();
            }
            else
            {

                // Both branches give the same call; the delegate picks the filter source itself
                // from whichever list is non-null.
                if (customFields == null)
                {
                    wiModelList = workItemLinks.Where(linkInfo => linkInfo.SourceId == currentId).Select
                        (linkInfo => dele.Invoke(workItemLinksForChildren, linkInfo, customFields, customFieldsForQueryBasedType)).ToList();
                }
                else
                {
                    wiModelList = workItemLinks.Where(linkInfo => linkInfo.SourceId == currentId).Select
                        (linkInfo => dele.Invoke(workItemLinksForChildren, linkInfo, customFields, customFieldsForQueryBasedType)).ToList();
                }
            }

            // Rejected links yield null from the delegate and are dropped here; an empty result
            // then becomes null.
            if (wiModelList != null && wiModelList.Count > 0)
            {
                wiModelList.RemoveAll(x => x == null);
            }
            if (wiModelList == null || wiModelList.Count == 0)
            {
                return null;
            }

            HorizontalMatrixWIModel item = null;

            // This is a fresh QueryOutput per call, carrying only the shared lists, the links left
            // for the children and the column set chosen for `current`. SourceWorkItemIDs and the
            // other fields are not passed down.
            var queryPara = new QueryOutput();
            queryPara.LinkedWorkItemIDs = queryOutput.LinkedWorkItemIDs;
            queryPara.IsSpecificWorkItems = queryOutput.IsSpecificWorkItems;
            queryPara.LinkedMatrixDataSource = queryOutput.LinkedMatrixDataSource;
            queryPara.WorkItemLinkInfos = workItemLinksForChildren;
            // Children receive the columns already narrowed for the current item, not the full
            // list.
            if (customFields == null)
            {
                queryPara.HorizontalMatrixQueryBasedTypeFields = queryOutput.HorizontalMatrixQueryBasedTypeFields;
            }
            else
            {
                queryPara.HmCustomFields = customFields;
            }
            for (int i = 0; i < wiModelList.Count; i++)
            {
                item = wiModelList[i];
                if (item != null)
                {
                    // Each child is walked with level + 1, which undoes this call's decrement, so
                    // the level passed down stays the same for every generation.
                    item.links = WalkLinksForHorizontalMatrix(
                        queryPara, item, traversaDictionary, level + 1, applyToAllWorkitems, wiList);
                }
            }

            var datasource = new HorizontalMatrixDataSource();
            datasource.AddRange(wiModelList);

            return datasource;
        }

        /// <summary>
        /// Matches cached models and recorded visits by uid rather than id. Any exception at this
        /// level is logged, and whatever itemsSource holds at that point is returned, which is
        /// empty if the failure came before the final AddRange.
        /// </summary>
        private HorizontalMatrixDataSource WalkLinksForHorizontalMatrix(
            List<WorkItemLinkInfo> workItemLinks,
            List<HorizontalMatrixCustomField> hmCustomFields,
            HorizontalMatrixWIModel current,
            HorizontalMatrixDataSource wiCache,
            int level,
            Dictionary<int, HorizontalMatrixWIModel> traversaDictionary = null,
            string dateTimeFormat = null,
            float tzoffset = 0,
            bool isTimeStampShow = true,
            WorkItemCollection workItemCollection = null)
        {

            if (traversaDictionary == null)
            {
                traversaDictionary = new Dictionary<int, HorizontalMatrixWIModel>();
            }
            if (current != null)
            {
                // A uid reached again is not walked a second time; it gets the links already
                // stored on the first model seen with that uid.
                if (traversaDictionary.ContainsKey(current.uid))
                {
                    return traversaDictionary[current.uid].links;
                }
                traversaDictionary.Add(current.uid, current);
            }

            var dele = new DelegateForHorizontalMatrixFilter((workItemLinks2, linkInfo2, customFieldList) =>
            {
                HorizontalMatrixWIModel target = null;
                Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem targetWi = null;
                var targetWIType = string.Empty;
                // First looks for the target in the cache. If it is not there, the target is taken
                // from workItemCollection by Id or, failing that, loaded from WorkItemStore; if
                // both fail, the link is dropped by returning null.
                foreach (HorizontalMatrixWIModel wi in wiCache)
                {
                    if (wi != null)
                    {
                        if (wi.uid == linkInfo2.TargetId)
                        {
                            target = wi;
                            targetWIType = target.wiType;
                            break;
                        }
                    }
                }
                if (target == null)
                {
                    try
                    {
                        if (workItemCollection != null && workItemCollection.Count >0)
                        {
                            for (var iNum = 0; iNum < workItemCollection.Count; iNum++)
                            {
                                if (linkInfo2.TargetId == workItemCollection[iNum].Id)
                                {
                                    targetWi = workItemCollection[iNum];
                                    break;
                                }
                            }
                        }

                        if (targetWi == null)
                        {
                            targetWi = WorkItemStore.GetWorkItem(linkInfo2.TargetId);
                            DebugLogger.LogInfo("### get work item from Azure");
                        }
                        
                    }
                    catch (Exception e)
                    {
                        DebugLogger.LogError(e);
                    }
                    if (targetWi == null)
                    {
                        return null;
                    }
                    // For a target loaded this way, its type is read from the work item itself,
                    // because no cached model exists for it.
                    targetWIType = targetWi.Type.Name;
                }

                var bAllowLink = linkInfo2.LinkTypeId == 0;
                var linkRefName = string.Empty;
                var linkName = string.Empty;

                WorkItemLinkTypeEnd linkType = null;
                if (linkInfo2.LinkTypeId != 0)
                {
                    try
                    {
                        linkType = WorkItemStore.WorkItemLinkTypes.LinkTypeEnds.GetById(linkInfo2.LinkTypeId);
                    }
                    catch
                    {
                    }
                }

                // Unlike the first overload, the column list is not checked for being empty before
                // use.
                var dictLinkTypeFilters = GetWIBasedLinkTypeFilters(customFieldList, true);

                // Keys are matched ignoring case, and the link types of every key equal to the
                // target type under that rule are merged into one list.
                if (linkType != null && dictLinkTypeFilters != null && dictLinkTypeFilters.Count > 0 &&
                    dictLinkTypeFilters.Keys.Any(key => key.Equals(targetWIType, StringComparison.OrdinalIgnoreCase)))
                {
                    var linkTypes = new List<string>();
                    foreach (var key in dictLinkTypeFilters)
                    {
                        if (key.Key.Equals(targetWIType, StringComparison.OrdinalIgnoreCase))
                        {
                            linkTypes.AddRange(key.Value);
                        }
                    }
                    if (linkTypes != null && linkTypes.Count > 0)
                    {
                        var allowAll = linkTypes.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL);
                        bAllowLink = allowAll;
                        linkName = linkType.Name;
                        linkRefName = linkType.ImmutableName;

                        if (!allowAll)
                        {
                            var wiLinkTypeName = linkType.ImmutableName;
                            bAllowLink = linkTypes.Contains(wiLinkTypeName);
                        }
                    }
                }

                if (target == null)
                {
                    HorizontalMatrixCustomField targetColumn = null;

                    // For a loaded target, the column chosen is the first whose type matches. When
                    // a link type is known, that column must also accept this link type or allow
                    // all.
                    if (string.IsNullOrEmpty(linkRefName))
                    {
                        targetColumn = customFieldList.FirstOrDefault(x => string.Equals(x.WiType, targetWIType, StringComparison.InvariantCultureIgnoreCase));
                    }
                    else
                    {
                        targetColumn = customFieldList.FirstOrDefault(x => string.Equals(x.WiType, targetWIType, StringComparison.InvariantCultureIgnoreCase)
                        && (x.LinkTypes.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL) || x.LinkTypes.Contains(linkRefName))
                        );
                    }

                    target = ConvertToHorizontalMatrixWIModel(targetWi, targetColumn, dateTimeFormat, tzoffset, isTimeStampShow);
                    if (targetColumn != null)
                    {
                        // Replaces the type with the column's own spelling, so later
                        // case-sensitive comparisons see the configured name.
                        target.wiType = targetColumn.WiType;
                    }
                }
                else
                {
                    // Only cached models that already carry a link type are copied here; a freshly
                    // converted target is used as it is.
                    if (bAllowLink && !string.IsNullOrEmpty(target.linkType))
                    {
                        target = CreateCopy(target, 0, null);
                    }
                }

                // Links without a resolvable type still get a display name and reference name,
                // "vLink" and "VirtualLink".
                if (string.IsNullOrEmpty(linkName))
                {
                    linkName = "vLink";
                }

                if (string.IsNullOrEmpty(linkRefName))
                {
                    linkRefName = "VirtualLink";
                }

                // A rejected target is discarded even after it was loaded or converted.
                if (bAllowLink)
                {
                    workItemLinks2.Remove(linkInfo2);
                    target.level = level;
                    target.linkType = linkName;
                    target.linkRefName = linkRefName;
                }
                else
                {
                    target = null;
                }

                return target;
            });

            HorizontalMatrixDataSource itemsSource = new HorizontalMatrixDataSource();
            try
            {
                if (level == 0)
                {
                    return new HorizontalMatrixDataSource();
                }

                if (level > 0)
                {
                    level--;
                }

                var currentId = 0;
                // The columns are narrowed to the current item's type only for filtering its own
                // links; each child below is given the unnarrowed hmCustomFields and narrows them
                // again for itself.
                var customFields = hmCustomFields;
                if (current != null)
                {
                    currentId = Convert.ToInt32(current.uid);
                    customFields = GetFilterdWITypeList(current, hmCustomFields);
                }

                // Same level handling as the first overload: the root call is forced to 0, so its
                // children are entered with 1.
                if (currentId == 0)
                {
                    level = 0;
                }

                var workItemLinksForChildren = new List<WorkItemLinkInfo>(workItemLinks);

                // Evaluated at once by ToList, so all of this call's kept links are removed from
                // workItemLinksForChildren before any child is walked.
                var currentNode = workItemLinks.Where(linkInfo => linkInfo.SourceId == currentId).Select
                    (linkInfo => dele.Invoke(workItemLinksForChildren, linkInfo, customFields)).ToList();

                if (currentNode != null && currentNode.Count > 0)
                {
                    currentNode.RemoveAll(x => x == null);
                    HorizontalMatrixWIModel item = null;

                    for (int i = 0; i < currentNode.Count; i++)
                    {
                        item = currentNode[i];
                        if (item != null)
                        {
                            var queryHmCustomFields = hmCustomFields;
                            // Children share this call's reduced link list, the visited dictionary
                            // and the formatting options; an exception inside a child is caught
                            // there and leaves that child with an empty source.
                            item.links = WalkLinksForHorizontalMatrix(workItemLinksForChildren, queryHmCustomFields, item, wiCache, level + 1, traversaDictionary, dateTimeFormat, tzoffset, isTimeStampShow, workItemCollection);
                        }
                    }
                }

                // Reached only when nothing above threw, so a failure at this level returns the
                // empty source created before the try.
                itemsSource.AddRange(currentNode);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            return itemsSource;
        }
    }
}
