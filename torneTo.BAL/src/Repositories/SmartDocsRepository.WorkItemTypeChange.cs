/*
 * Finds work items whose type on the server differs from the type stored in their document meta
 * info, then rewrites that entry and the entries below it. Two entry points share the logic: one
 * matches a flat meta info list against many server elements, the other matches a list of child
 * entries against a single server element. When the template has no WI mappings, an unrelated
 * path-rewriting helper updates the type. Otherwise the parent's template hierarchy is looked up,
 * and UpdateChangeItemTypeMetaInfoAndThierChildren walks the subtree, or the subtree is flagged as
 * missing from the template. Each method logs and swallows exceptions and returns the changed
 * entries gathered so far.
 */
using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTo.BAL.Repositories
{
    public partial class SmartDocsRepository : IDisposable, Web.Common.Interfaces.ISaveAsTemplateComponent, Web.Common.Interfaces.IVersionManagement, Web.Common.Interfaces.ICopyFile, Web.Common.Interfaces.IRollback, Web.Common.Interfaces.Mongo.IIndexableMongoMeta
    {
        /// <summary>
        /// Applies a type change to one entry and its subtree, appending each touched entry to
        /// updatedItemsMetaInfo. A null template item means the entry has no place in the template.
        /// The entry and what the utility collects under it are then only flagged
        /// WorkItemTypeExistInTemplate = false. Otherwise the entry takes its type, type guid and a
        /// rewritten ParentTypePath from the template item. Each child is then matched to its own
        /// template item before the recursive call.
        /// </summary>
        private void UpdateChangeItemTypeMetaInfoAndThierChildren(
            SmartDocsMetaInfo changedItemMetaInfo,
            SmartDocsMetaInfo changedItemParentMetaInfo,
            SmartDocsTemplateItem changeTypeTemplateHirarchy,
            string newType,
            int newTypeIndexInPath,
            ref List<SmartDocsMetaInfo> updatedItemsMetaInfo)
        {
            DebugLogger.LogStart("SmartDocsRepository", "UpdateChangeItemTypeMetaInfoAndThierChildren");
            try
            {
                // A null entry is ignored and adds nothing to the list.
                if (changedItemMetaInfo != null)
                {
                    if (changeTypeTemplateHirarchy == null)
                    {
                        List<SmartDocsMetaInfo> childInfos = new List<SmartDocsMetaInfo>();
                        // The utility fills childInfos from the entry's subtree. Each collected
                        // entry is flagged and added, with no change to its type, guid or path.
                        SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(changedItemMetaInfo, ref childInfos);
                        foreach (SmartDocsMetaInfo childInfo in childInfos)
                        {
                            childInfo.WorkItemTypeExistInTemplate = false;
                            updatedItemsMetaInfo.Add(childInfo);
                        }
                    }
                    else
                    {
                        // Replaces the segment at newTypeIndexInPath with the new type. For
                        // example, "A/B/C" with index 2 and newType "D" gives "A/B/D". The same
                        // index is passed down unchanged, so in a descendant's longer path the
                        // segment at that same depth is overwritten. An index past the segment
                        // count throws, and the catch below logs it.
                        List<string> parentItemsTypePath = changedItemMetaInfo.ParentTypePath.Split(new char[] { '/' }).ToList();
                        parentItemsTypePath[newTypeIndexInPath] = newType;
                        string updatedChangedItemParentTypePath = String.Join("/", parentItemsTypePath);

                        // The entry inherits the parent's flag, so an entry under a parent missing
                        // from the template is also marked missing, even though a template item
                        // matched it. On recursion the parent is the entry just updated, so the
                        // flag flows down the subtree. A null parent throws here and lands in the
                        // catch.
                        if (changedItemParentMetaInfo.WorkItemTypeExistInTemplate)
                        {
                            changedItemMetaInfo.WorkItemTypeExistInTemplate = true;
                        }
                        else
                        {
                            changedItemMetaInfo.WorkItemTypeExistInTemplate = false;
                        }
                        // Type and TypeGuid come from the template item rather than from newType.
                        // When the caller matched that item ignoring case, the template's spelling
                        // of the type is stored.
                        changedItemMetaInfo.TypeGuid = changeTypeTemplateHirarchy.wiTypeGuid;
                        changedItemMetaInfo.ParentTypePath = updatedChangedItemParentTypePath;
                        changedItemMetaInfo.Type = changeTypeTemplateHirarchy.wiType;
                        // The entry is added before its children are visited, so the duplicate
                        // check below already sees it.
                        updatedItemsMetaInfo.Add(changedItemMetaInfo);

                        if (changedItemMetaInfo.Children != null && changedItemMetaInfo.Children.Count > 0)
                        {
                            SmartDocsTemplateItem childTypeTemplateHirarchy = null;
                            foreach (SmartDocsMetaInfo child in changedItemMetaInfo.Children)
                            {
                                // Reset for each child so that a template item found for one
                                // sibling is not reused for the next.
                                childTypeTemplateHirarchy = null;

                                // Skips children whose UniqueId is already in the list, whether
                                // added in this walk or by an earlier call sharing the same list.
                                // This keeps a repeated entry from being processed twice.
                                if (updatedItemsMetaInfo.Find(ite => ite.UniqueId == child.UniqueId) == null)
                                {

                                    if (changeTypeTemplateHirarchy != null)
                                    {
                                        if (changeTypeTemplateHirarchy.links.Count > 0)
                                        {
                                            // Matches the child's type against the template item's
                                            // links with a case-sensitive comparison. A recursive
                                            // template item may contain its own type, so a child
                                            // of the same type as its parent reuses the parent's
                                            // template item.
                                            childTypeTemplateHirarchy = changeTypeTemplateHirarchy.links.Find(temp => temp.wiType == child.Type);
                                            if (childTypeTemplateHirarchy == null && changeTypeTemplateHirarchy.isRecursive && child.Type == changeTypeTemplateHirarchy.wiType)
                                            {
                                                childTypeTemplateHirarchy = changeTypeTemplateHirarchy;
                                            }
                                        }
                                        else if (changeTypeTemplateHirarchy.isRecursive && child.Type == changeTypeTemplateHirarchy.wiType)
                                        {
                                            // Without links, only this recursive self-match can
                                            // place the child.
                                            childTypeTemplateHirarchy = changeTypeTemplateHirarchy;
                                        }
                                    }
                                    // A child left with a null template item goes into the
                                    // flagging branch at the top of the recursive call.
                                    UpdateChangeItemTypeMetaInfoAndThierChildren(child, changedItemMetaInfo, childTypeTemplateHirarchy, newType, newTypeIndexInPath, ref updatedItemsMetaInfo);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Any exception stops the walk. Entries already appended stay in
                // updatedItemsMetaInfo, and fields already changed are not reverted.
                DebugLogger.LogError(err);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "UpdateChangeItemTypeMetaInfoAndThierChildren");
        }

        /// <summary>
        /// Compares each entry of the flat list with the server element of the same Id. Where the
        /// stored type differs, ignoring case, the entry and its subtree are updated. Changed
        /// entries are written back into smartDocsMetaInfos by UniqueId, so later iterations and
        /// parent lookups see them. Returns the entries to update, which is empty when either input
        /// is empty.
        /// </summary>
        private List<SmartDocsMetaInfo> CheckWorkItemTypeChangeAndGetUpdateMetaInfoList(List<SmartDocsMetaInfo> smartDocsMetaInfos, Web.Persistence.IServerElementBase[] serverElementBases, SmartDocsTemplate smartDocsTemplate)
        {
            DebugLogger.LogStart("SmartDocsRepository", "CheckWorkItemTypeChangeAndGetUpdateMetaInfoList");
            List<SmartDocsMetaInfo> smartDocsMetaInfosToBeUpdate = new List<SmartDocsMetaInfo>();
            try
            {
                // Either input being empty returns the empty list.
                if (smartDocsMetaInfos.Count > 0 && serverElementBases.Count() > 0)
                {

                    // Holds indexes of entries to skip. It is filled when an entry has no server
                    // element, so that entry's descendants are not examined on their own.
                    List<int> updatedMetaInfoIndex = new List<int>();
                    long startTime = DateTime.Now.Ticks;
                    for (int i = 0; i < smartDocsMetaInfos.Count; i++)
                    {
                        // A skipped index is removed once the loop reaches it. Only indexes after
                        // i are reached later; indexes below i that were added stay in the list
                        // and are never looked at again.
                        if (updatedMetaInfoIndex.Count > 0 && updatedMetaInfoIndex.Contains(i))
                        {
                            updatedMetaInfoIndex.Remove(i);
                        }
                        else
                        {
                            SmartDocsMetaInfo metaInfo = smartDocsMetaInfos[i];
                            // Matches by Id, ignoring null slots; the first match wins. A new list
                            // is built from the array on every iteration.
                            Web.Persistence.IServerElementBase getRelatedServerElement = serverElementBases.ToList().Find(ele => ele != null && ele.Id == metaInfo.Id);

                            // An entry without a server element makes its subtree be skipped. For
                            // example, if index 3 has no server element and its descendants sit at
                            // indexes 4 and 7, both are recorded. Iterations 4 and 7 then only
                            // remove them from the skip list.
                            if (getRelatedServerElement == null && metaInfo.Children != null && metaInfo.Children.Count > 0)
                            {
                                List<SmartDocsMetaInfo> childInfos = new List<SmartDocsMetaInfo>();
                                SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(metaInfo, ref childInfos);
                                foreach (SmartDocsMetaInfo info in childInfos)
                                {
                                    int childIndex = smartDocsMetaInfos.FindIndex(x => x.UniqueId == info.UniqueId);
                                    // Descendants not present in the flat list (index -1) and
                                    // indexes already recorded are ignored.
                                    if (childIndex > -1 && !updatedMetaInfoIndex.Contains(childIndex))
                                    {
                                        updatedMetaInfoIndex.Add(childIndex);
                                    }
                                }
                            }

                            if (getRelatedServerElement != null)
                            {
                                // Only IServerElement instances are type-checked, and entries with
                                // the diagram reference name are never checked.
                                if (getRelatedServerElement is Web.Persistence.IServerElement && metaInfo.RefName != CONST_MR_DIAGRAM_REF)
                                {
                                    var serverElement = getRelatedServerElement as Web.Persistence.IServerElement;
                                    // The comparison ignores case, so a stored type that differs
                                    // only in case is not treated as a change.
                                    if (serverElement.Type.ToLower() != metaInfo.Type.ToLower())
                                    {
                                        // Set as soon as a difference is seen, even in branches
                                        // below that change nothing else, such as when no parent
                                        // entry is found.
                                        metaInfo.ChangedWorkItemTypeId = serverElement.Id;
                                        // Without WI mappings, the type is replaced and paths are
                                        // rewritten by
                                        // UpdateChangeTypeMetaInfoAndThierChildrenParentTypePath,
                                        // without consulting the template hierarchy.
                                        if (smartDocsTemplate.WIMappings == null || smartDocsTemplate.WIMappings.Count == 0)
                                        {
                                            // Gives the index of the last ParentTypePath segment:
                                            // "A/B/C" splits into three segments, giving 2.
                                            int parentTypeIndex = metaInfo.ParentTypePath.Split(new char[] { '/' }).ToList().Count - 1;
                                            metaInfo.IsWiTypeChange = true;
                                            metaInfo.Type = serverElement.Type;
                                            List<SmartDocsMetaInfo> updatedMetaInfos = new List<SmartDocsMetaInfo>();
                                            this.UpdateChangeTypeMetaInfoAndThierChildrenParentTypePath(metaInfo, serverElement.Type, parentTypeIndex, ref updatedMetaInfos);
                                            smartDocsMetaInfosToBeUpdate.AddRange(updatedMetaInfos);
                                            foreach (SmartDocsMetaInfo info in updatedMetaInfos)
                                            {
                                                int childUpdatedIndex = smartDocsMetaInfos.FindIndex(x => x.UniqueId == info.UniqueId);
                                                if (childUpdatedIndex > -1)
                                                {
                                                    // Writes each returned entry back at the index
                                                    // holding the same UniqueId, so the flat list holds
                                                    // what the helper produced.
                                                    smartDocsMetaInfos[childUpdatedIndex] = info;
                                                }
                                            }
                                            updatedMetaInfos = null;
                                        }
                                        else
                                        {
                                            // The parent is found by its Id and by its own
                                            // ParentPath, which GetParentItemParentPath derives
                                            // from the child's ParentPath. If the same Id occurs
                                            // more than once, the path selects the one at this
                                            // position.
                                            String parentItemParentPath = GetParentItemParentPath(metaInfo.ParentPath);
                                            SmartDocsMetaInfo metaInfoParent = smartDocsMetaInfos.Find(item => item.Id == metaInfo.ParentId && item.ParentPath == parentItemParentPath);
                                            // Without a matching parent, nothing beyond
                                            // ChangedWorkItemTypeId is changed and the entry is
                                            // not returned.
                                            if (metaInfoParent != null)
                                            {
                                                // Looks up the template item that describes the
                                                // parent's allowed children, from the parent's type
                                                // path and type guid.
                                                SmartDocsTemplateDataItem parentTemplateHirarchy = GetChildrenHierarchy(metaInfoParent.ParentTypePath, smartDocsTemplate, null, metaInfoParent.TypeGuid);
                                                if (parentTemplateHirarchy != null && parentTemplateHirarchy.links.Count > 0)
                                                {
                                                    // Finds the link whose type equals the server type,
                                                    // ignoring case.
                                                    SmartDocsTemplateItem serverElementTypeHirarchy = parentTemplateHirarchy.links.Find(item => item.wiType.ToLower() == serverElement.Type.ToLower());
                                                    if (serverElementTypeHirarchy == null)
                                                    {
                                                        // No link fits, but a recursive parent template of
                                                        // the same type (compared case-sensitively here) can
                                                        // still hold the entry. In that case the parent's
                                                        // own template item drives the walk.
                                                        if (parentTemplateHirarchy.isRecursive && parentTemplateHirarchy.wiType == serverElement.Type)
                                                        {
                                                            int parentTypeIndex = metaInfo.ParentTypePath.Split(new char[] { '/' }).ToList().Count - 1;
                                                            metaInfo.IsWiTypeChange = true;
                                                            List<SmartDocsMetaInfo> updatedMetaInfos = new List<SmartDocsMetaInfo>();
                                                            // The walk sets Type and TypeGuid from the template
                                                            // item, which is why Type is not assigned in this
                                                            // branch.
                                                            this.UpdateChangeItemTypeMetaInfoAndThierChildren(metaInfo, metaInfoParent, parentTemplateHirarchy, serverElement.Type, parentTypeIndex, ref updatedMetaInfos);
                                                            smartDocsMetaInfosToBeUpdate.AddRange(updatedMetaInfos);
                                                            foreach (SmartDocsMetaInfo info in updatedMetaInfos)
                                                            {
                                                                int childUpdatedIndex = smartDocsMetaInfos.FindIndex(x => x.UniqueId == info.UniqueId);
                                                                if (childUpdatedIndex > -1)
                                                                {
                                                                    smartDocsMetaInfos[childUpdatedIndex] = info;
                                                                }
                                                            }
                                                            updatedMetaInfos = null;
                                                        }
                                                        else
                                                        {
                                                            // The new type has no place under this parent. Only
                                                            // the type is changed, and everything the utility
                                                            // collects from the entry is flagged as missing from
                                                            // the template; the path and guid are left as they
                                                            // are.
                                                            metaInfo.IsWiTypeChange = true;
                                                            metaInfo.Type = serverElement.Type;
                                                            List<SmartDocsMetaInfo> childsList = new List<SmartDocsMetaInfo>();
                                                            SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(metaInfo, ref childsList);
                                                            foreach (SmartDocsMetaInfo info in childsList)
                                                            {
                                                                int childUpdatedIndex = smartDocsMetaInfos.FindIndex(x => x.UniqueId == info.UniqueId);
                                                                if (childUpdatedIndex > -1)
                                                                {
                                                                    // The flag is set on the entry found in the flat
                                                                    // list by UniqueId, and that same entry is what gets
                                                                    // added to the result.
                                                                    SmartDocsMetaInfo childMetaInfo = smartDocsMetaInfos[childUpdatedIndex];
                                                                    childMetaInfo.WorkItemTypeExistInTemplate = false;
                                                                    smartDocsMetaInfos[childUpdatedIndex] = childMetaInfo;
                                                                    smartDocsMetaInfosToBeUpdate.Add(childMetaInfo);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A link matched, so its template item drives the
                                                        // walk, and its own links are used to place the
                                                        // entry's descendants.
                                                        int parentTypeIndex = metaInfo.ParentTypePath.Split(new char[] { '/' }).ToList().Count - 1;
                                                        metaInfo.IsWiTypeChange = true;
                                                        List<SmartDocsMetaInfo> updatedMetaInfos = new List<SmartDocsMetaInfo>();
                                                        this.UpdateChangeItemTypeMetaInfoAndThierChildren(metaInfo, metaInfoParent, serverElementTypeHirarchy, serverElement.Type, parentTypeIndex, ref updatedMetaInfos);
                                                        smartDocsMetaInfosToBeUpdate.AddRange(updatedMetaInfos);
                                                        foreach (SmartDocsMetaInfo info in updatedMetaInfos)
                                                        {
                                                            int childUpdatedIndex = smartDocsMetaInfos.FindIndex(x => x.UniqueId == info.UniqueId);
                                                            if (childUpdatedIndex > -1)
                                                            {
                                                                smartDocsMetaInfos[childUpdatedIndex] = info;
                                                            }
                                                        }
                                                        updatedMetaInfos = null;
                                                    }
                                                }
                                                else if (parentTemplateHirarchy != null && parentTemplateHirarchy.isRecursive)
                                                {
                                                    // The parent template has no links but is recursive,
                                                    // so only a server type equal to the parent's own
                                                    // type (case-sensitive) fits.
                                                    if (parentTemplateHirarchy.wiType == serverElement.Type)
                                                    {
                                                        int parentTypeIndex = metaInfo.ParentTypePath.Split(new char[] { '/' }).ToList().Count - 1;
                                                        metaInfo.IsWiTypeChange = true;
                                                        List<SmartDocsMetaInfo> updatedMetaInfos = new List<SmartDocsMetaInfo>();
                                                        this.UpdateChangeItemTypeMetaInfoAndThierChildren(metaInfo, metaInfoParent, parentTemplateHirarchy, serverElement.Type, parentTypeIndex, ref updatedMetaInfos);
                                                        smartDocsMetaInfosToBeUpdate.AddRange(updatedMetaInfos);
                                                        foreach (SmartDocsMetaInfo info in updatedMetaInfos)
                                                        {
                                                            int childUpdatedIndex = smartDocsMetaInfos.FindIndex(x => x.UniqueId == info.UniqueId);
                                                            if (childUpdatedIndex > -1)
                                                            {
                                                                smartDocsMetaInfos[childUpdatedIndex] = info;
                                                            }
                                                        }
                                                        updatedMetaInfos = null;
                                                    }
                                                    else
                                                    {
                                                        // Otherwise the entry gets the same flagging as when
                                                        // no link matches.
                                                        metaInfo.IsWiTypeChange = true;
                                                        metaInfo.Type = serverElement.Type;
                                                        List<SmartDocsMetaInfo> childsList = new List<SmartDocsMetaInfo>();
                                                        SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(metaInfo, ref childsList);
                                                        foreach (SmartDocsMetaInfo info in childsList)
                                                        {
                                                            int childUpdatedIndex = smartDocsMetaInfos.FindIndex(x => x.UniqueId == info.UniqueId);
                                                            if (childUpdatedIndex > -1)
                                                            {
                                                                SmartDocsMetaInfo childMetaInfo = smartDocsMetaInfos[childUpdatedIndex];
                                                                childMetaInfo.WorkItemTypeExistInTemplate = false;
                                                                smartDocsMetaInfos[childUpdatedIndex] = childMetaInfo;
                                                                smartDocsMetaInfosToBeUpdate.Add(childMetaInfo);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The elapsed ticks are read as a DateTime counted from DateTime.MinValue, and
                    // only its minute, second and millisecond parts are logged. For example, 90.5
                    // seconds logs as 1 mins and 30 secs and 500 milliseconds.
                    long time = (DateTime.Now.Ticks - startTime);
                    DebugLogger.LogInfo("***Time taken to perform for loop for SmartDocsMetaInfo: " + new DateTime(time).Minute.ToString() + "mins and " + new DateTime(time).Second.ToString() + "secs and " + new DateTime(time).Millisecond.ToString() + " milliseconds.");
                }
            }
            catch (Exception err)
            {
                // Any exception ends the loop. Entries collected so far are still returned, and
                // changes already made to the flat list remain.
                DebugLogger.LogError(err);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "CheckWorkItemTypeChangeAndGetUpdateMetaInfoList");
            return smartDocsMetaInfosToBeUpdate;
        }

        /// <summary>
        /// Applies the same type-change handling as
        /// CheckWorkItemTypeChangeAndGetUpdateMetaInfoList, but every entry in childMetaInfos is
        /// compared with the single given server element. Parents are searched in parentMetaInfo.
        /// Neither list is written back to and no subtree skipping is done; changed entries are
        /// only returned. Returns an empty list when either list is empty or serverElement is null.
        /// </summary>
        private List<SmartDocsMetaInfo> UpdateWorkItemTypeChangedMetaInfosAndGetUpdateMetaInfoList(List<SmartDocsMetaInfo> parentMetaInfo, List<SmartDocsMetaInfo> childMetaInfos, Web.Persistence.IServerElement serverElement, SmartDocsTemplate smartDocsTemplate)
        {
            DebugLogger.LogStart("SmartDocsRepository", "UpdateWorkItemTypeChangedMetaInfosAndGetUpdateMetaInfoList");
            List<SmartDocsMetaInfo> smartDocsMetaInfosToBeUpdate = new List<SmartDocsMetaInfo>();
            try
            {
                if (parentMetaInfo.Count > 0 && childMetaInfos.Count > 0 && serverElement != null)
                {
                    long startTime = DateTime.Now.Ticks;
                    for (int i = 0; i < childMetaInfos.Count; i++)
                    {
                        SmartDocsMetaInfo metaInfo = childMetaInfos[i];
                        // Null entries and diagram entries are skipped. Unlike the other method,
                        // the type comparison here is case-sensitive, so a difference in case
                        // alone counts as a change.
                        if (metaInfo != null && metaInfo.RefName != CONST_MR_DIAGRAM_REF && serverElement.Type != metaInfo.Type)
                        {
                            // Every changed entry gets the same Id, that of the single server
                            // element.
                            metaInfo.ChangedWorkItemTypeId = serverElement.Id;
                            if (smartDocsTemplate.WIMappings == null || smartDocsTemplate.WIMappings.Count == 0)
                            {

                                int parentTypeIndex = metaInfo.ParentTypePath.Split(new char[] { '/' }).ToList().Count - 1;
                                metaInfo.IsWiTypeChange = true;
                                metaInfo.Type = serverElement.Type;
                                List<SmartDocsMetaInfo> updatedMetaInfos = new List<SmartDocsMetaInfo>();
                                this.UpdateChangeTypeMetaInfoAndThierChildrenParentTypePath(metaInfo, serverElement.Type, parentTypeIndex, ref updatedMetaInfos);
                                smartDocsMetaInfosToBeUpdate.AddRange(updatedMetaInfos);
                                updatedMetaInfos = null;
                            }
                            else
                            {
                                String parentItemParentPath = GetParentItemParentPath(metaInfo.ParentPath);
                                // The parent is looked up in parentMetaInfo, not in
                                // childMetaInfos, using the same Id and derived-path match as in
                                // the other method.
                                SmartDocsMetaInfo metaInfoParent = parentMetaInfo.Find(item => item.Id == metaInfo.ParentId && item.ParentPath == parentItemParentPath);
                                if (metaInfoParent != null)
                                {
                                    SmartDocsTemplateDataItem parentTemplateHirarchy = GetChildrenHierarchy(metaInfoParent.ParentTypePath, smartDocsTemplate, null, metaInfoParent.TypeGuid);
                                    if (parentTemplateHirarchy != null && parentTemplateHirarchy.links.Count > 0)
                                    {
                                        // Finds the link whose type equals the server type,
                                        // ignoring case, as in the other method.
                                        SmartDocsTemplateItem serverElementTypeHirarchy = parentTemplateHirarchy.links.Find(item => item.wiType.ToLower() == serverElement.Type.ToLower());
                                        if (serverElementTypeHirarchy == null)
                                        {
                                            if (parentTemplateHirarchy.isRecursive && parentTemplateHirarchy.wiType == serverElement.Type)
                                            {
                                                int parentTypeIndex = metaInfo.ParentTypePath.Split(new char[] { '/' }).ToList().Count - 1;
                                                metaInfo.IsWiTypeChange = true;
                                                List<SmartDocsMetaInfo> updatedMetaInfos = new List<SmartDocsMetaInfo>();
                                                this.UpdateChangeItemTypeMetaInfoAndThierChildren(metaInfo, metaInfoParent, parentTemplateHirarchy, serverElement.Type, parentTypeIndex, ref updatedMetaInfos);
                                                smartDocsMetaInfosToBeUpdate.AddRange(updatedMetaInfos);
                                                updatedMetaInfos = null;
                                            }
                                            else
                                            {
                                                metaInfo.IsWiTypeChange = true;
                                                metaInfo.Type = serverElement.Type;
                                                List<SmartDocsMetaInfo> childsList = new List<SmartDocsMetaInfo>();
                                                SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(metaInfo, ref childsList);
                                                foreach (SmartDocsMetaInfo info in childsList)
                                                {
                                                    // The collected entries themselves are flagged and
                                                    // returned, with no lookup in either list.
                                                    info.WorkItemTypeExistInTemplate = false;
                                                    smartDocsMetaInfosToBeUpdate.Add(info);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            int parentTypeIndex = metaInfo.ParentTypePath.Split(new char[] { '/' }).ToList().Count - 1;
                                            metaInfo.IsWiTypeChange = true;
                                            List<SmartDocsMetaInfo> updatedMetaInfos = new List<SmartDocsMetaInfo>();
                                            this.UpdateChangeItemTypeMetaInfoAndThierChildren(metaInfo, metaInfoParent, serverElementTypeHirarchy, serverElement.Type, parentTypeIndex, ref updatedMetaInfos);
                                            smartDocsMetaInfosToBeUpdate.AddRange(updatedMetaInfos);
                                            updatedMetaInfos = null;
                                        }
                                    }
                                    else if (parentTemplateHirarchy != null && parentTemplateHirarchy.isRecursive)
                                    {
                                        // With a recursive parent template that has no links, only
                                        // a server type equal to the parent's own type, compared
                                        // case-sensitively, lets the walk run.
                                        if (parentTemplateHirarchy.wiType == serverElement.Type)
                                        {
                                            int parentTypeIndex = metaInfo.ParentTypePath.Split(new char[] { '/' }).ToList().Count - 1;
                                            metaInfo.IsWiTypeChange = true;
                                            List<SmartDocsMetaInfo> updatedMetaInfos = new List<SmartDocsMetaInfo>();
                                            this.UpdateChangeItemTypeMetaInfoAndThierChildren(metaInfo, metaInfoParent, parentTemplateHirarchy, serverElement.Type, parentTypeIndex, ref updatedMetaInfos);
                                            smartDocsMetaInfosToBeUpdate.AddRange(updatedMetaInfos);
                                            updatedMetaInfos = null;
                                        }
                                        else
                                        {
                                            // Otherwise only the type changes, and the subtree is
                                            // flagged as missing from the template.
                                            metaInfo.IsWiTypeChange = true;
                                            metaInfo.Type = serverElement.Type;
                                            List<SmartDocsMetaInfo> childsList = new List<SmartDocsMetaInfo>();
                                            SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(metaInfo, ref childsList);
                                            foreach (SmartDocsMetaInfo info in childsList)
                                            {
                                                info.WorkItemTypeExistInTemplate = false;
                                                smartDocsMetaInfosToBeUpdate.Add(info);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Logs only the minute, second and millisecond parts of the elapsed time, as
                    // in the other method.
                    long time = (DateTime.Now.Ticks - startTime);
                    DebugLogger.LogInfo("***Time taken to perform for loop for SmartDocsMetaInfo: " + new DateTime(time).Minute.ToString() + "mins and " + new DateTime(time).Second.ToString() + "secs and " + new DateTime(time).Millisecond.ToString() + " milliseconds.");
                }
            }
            catch (Exception err)
            {
                // Any exception ends the loop, and entries collected before it are still returned.
                DebugLogger.LogError(err);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "UpdateWorkItemTypeChangedMetaInfosAndGetUpdateMetaInfoList");
            return smartDocsMetaInfosToBeUpdate;
        }
    }
}
