/*
 * Removes sections from a document's outline tree and moves a section under a new parent, then
 * renumbers the affected nodes and keeps work item links in step with the tree; two helpers read
 * and clear section display properties kept in a Redis cache. Removal starts at
 * RemoveSectionIntoDocument, which finds each node by UniqueId, detaches it with its whole subtree
 * and renumbers the remaining siblings through UpdateSiblingsMetaInfo and MigrationPart. Indenting
 * starts at IndentSectionIntoDocument, which detaches the node, attaches a rebuilt copy through
 * AddNewChild, removes or creates work item links and renumbers both the old parent's and the
 * moved node's subtrees. The tree is changed in place, and the methods here only add to the ref
 * collections removedSections and updatedSiblings, so callers read them after the top-level call
 * returns.
 */
using torneTo.BAL.Models;
using torneTo.BAL.Models.SmartDocs;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using MongoDB.Bson;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Aspose.Words;
using Aspose.Words.Tables;
using HtmlAgilityPack;

namespace torneTo.BAL.Repositories
{
    public partial class SmartDocsRepository : IDisposable, ISaveAsTemplateComponent, IVersionManagement, ICopyFile, IRollback, IIndexableMongoMeta
    {
        /// <summary>
        /// Copies cached work item properties onto sections that have no properties yet but do have
        /// display props in their hierarchy, matching a cached UpdateWorkItemInfo by WorkItemId
        /// against the section's Id. Nothing happens unless the Redis key exists and the collection
        /// is non-empty; sections that already hold properties, or that lack displayProps, are left
        /// alone.
        /// </summary>
        private void FillSectionsDisplayProperties(string key, SmartDocsSectionCollection smartDocsSections)
        {
            DebugLogger.LogStart(typeof(SmartDocsRepository).Name, MethodInfo.GetCurrentMethod().Name);

            // Holds the sections that found no cached entry; it is local, so each recursive call
            // starts with an empty list.
            SmartDocsSectionCollection groupedList = new SmartDocsSectionCollection();
            if (RedisHelper.KeyExist(key) && smartDocsSections != null && smartDocsSections.Count > 0)
            {
                // The cache entry is deserialized into a list of UpdateWorkItemInfo; a null or
                // empty result skips the whole pass.
                var cachedList = RedisHelper.LoadFromCache(key);
                var serializedList = CommonUtility.Deserialize<List<UpdateWorkItemInfo>>(cachedList);

                if (serializedList != null && serializedList.Count > 0)
                {
                    for (int sectionIndex = 0; sectionIndex < smartDocsSections.Count; sectionIndex++)
                    {
                        var section = smartDocsSections[sectionIndex];
                        if (section.Properties == null || section.Properties.Count <= 0)
                        {
                            if (section.SectionHierarchy != null && section.SectionHierarchy.displayProps != null)
                            {
                                // Find returns the first cached entry whose WorkItemId equals the
                                // section Id, so duplicate cache entries after it are ignored.
                                var existingProp = serializedList.Find(prop => prop.WorkItemId == section.Id);

                                // A match sets the section's properties; a miss queues the
                                // section, once only, for another pass.
                                if (existingProp != null)
                                {
                                    groupedList.Remove(section);
                                    section.Properties = existingProp.WorkItemProperty;
                                }
                                else if (!groupedList.Contains(section))
                                {
                                    groupedList.Add(section);
                                }
                            }
                        }
                    }

                    // Recurses only on the unmatched subset, and only when it is smaller than the
                    // input, so each call works on fewer sections and the recursion ends. Example:
                    // 5 sections with 2 unmatched lead to a second call on those 2; if both miss
                    // again, its pending list holds 2 of 2 and no further call is made.
                    if (groupedList.Count > 0 && groupedList.Count < smartDocsSections.Count)
                    {
                        FillSectionsDisplayProperties(key, groupedList);
                    }
                }
            }
            DebugLogger.LogEnd(typeof(SmartDocsRepository).Name, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Deletes the cached display properties for the key; the existence check makes the call do
        /// nothing when the key is absent.
        /// </summary>
        private void removeDisplayPropFromRedis(string displayPropertiesKey)
        {
            if (RedisHelper.KeyExist(displayPropertiesKey))
            {
                RedisHelper.RemoveFromCache(displayPropertiesKey);
            }
        }
        /// <summary>
        /// Detaches one node from its parent and records it, together with every descendant, in
        /// removedSections, then renumbers the parent's remaining children into updatedSiblings.
        /// Returns true once the node is detached; null arguments leave both collections untouched
        /// and return false, and exceptions are logged rather than thrown.
        /// </summary>
        private bool RemoveSectionMetaInfo(SmartDocsMetaInfo childMetaInfoForRemove, SmartDocsMetaInfo smartDocsMetaInfo, ref SmartDocsMetaInfoCollection removedSections, ref SmartDocsMetaInfoCollection updatedSiblings)
        {
            DebugLogger.LogStart(typeof(SmartDocsRepository).Name, MethodInfo.GetCurrentMethod().Name);
            bool isSuccessful = false;
            try
            {
                if (childMetaInfoForRemove != null && smartDocsMetaInfo != null)
                {
                    // The node goes in first, so removedSections lists it before its descendants,
                    // in depth-first order.
                    removedSections.Add(childMetaInfoForRemove);

                    if (childMetaInfoForRemove.Children != null && childMetaInfoForRemove.Children.Count > 0)
                    {
                        FindAllChildrenRecursively(childMetaInfoForRemove, ref removedSections);
                    }

                    // The node is detached only after its subtree is recorded, while its Children
                    // are still read through it.
                    smartDocsMetaInfo.Children.Remove(childMetaInfoForRemove);
                    isSuccessful = true;
                }

                if (isSuccessful)
                {
                    // Runs in non-migration mode, which reaches MigrationPart and rewrites Index
                    // and IndentString for the siblings left behind. Example: removing "2.2" from
                    // "2.1", "2.2", "2.3" renumbers the last one to "2.2".
                    UpdateSiblingsMetaInfo(smartDocsMetaInfo, ref updatedSiblings);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(typeof(SmartDocsRepository).Name, MethodInfo.GetCurrentMethod().Name);
            return isSuccessful;
        }
        /// <summary>
        /// Renumbers every descendant of the given node and appends each one to updatedSiblings.
        /// Without doMigration it only delegates to MigrationPart; with doMigration it also
        /// re-reads each child's ghost flag and TypeGuid from the template and queues link removals
        /// and creations into hierarchyLinks, which the caller runs afterwards. The optional
        /// arguments are used only in migration mode. An exception is logged and ends the pass, so
        /// nodes not yet reached keep their old numbering.
        /// </summary>
        private void UpdateSiblingsMetaInfo(SmartDocsMetaInfo newChildMetaInfo, ref SmartDocsMetaInfoCollection updatedSiblings,
            bool doMigration = false, SmartDocsTemplate template = null, IServerElementBase[] parentChildElement = null,
            List<SmartDocsMetaInfo> smartDocsMetaInfoFlatList = null, List<SmartDocsHierarchyLinks> hierarchyLinks = null)
        {
            DebugLogger.LogStart(typeof(SmartDocsRepository).Name, MethodInfo.GetCurrentMethod().Name);
            try
            {
                // IndentSectionIntoDocument sets doMigration only for the moved subtree, and only
                // for templates that have work item mappings.
                if (doMigration)
                {
                    if (newChildMetaInfo.Children != null && newChildMetaInfo.Children.Count > 0
                        && newChildMetaInfo != null && newChildMetaInfo.Children != null && newChildMetaInfo.Children.Count > 0)
                    {
                        int index = 1;
                        // Fetches the template data item for the parent's type path and type GUID;
                        // its links list gives, per child work item type, the ghost flag and type
                        // GUID that child should carry.
                        SmartDocsTemplateDataItem outDataItem = GetChildrenHierarchy(newChildMetaInfo.ParentTypePath, template, null, newChildMetaInfo.TypeGuid);

                        foreach (SmartDocsMetaInfo child in newChildMetaInfo.Children)
                        {
                            // A child whose type is not in links is checked against the recursive
                            // case below; if neither case applies, its ghost flag and TypeGuid
                            // stay as they were and only its numbering changes.
                            var item = outDataItem.links.Find(m => m.wiType == child.Type);
                            if (item != null)
                            {
                                // Link work happens only when the ghost state flips. Because the
                                // old and new flags differ, exactly one of the two blocks below
                                // runs: becoming a ghost queues a Remove, ceasing to be one queues
                                // a Create.
                                if (child.IsGhostLink != item.isGhostLink)
                                {
                                    // The parent's server element is taken from the preloaded
                                    // array by Id; it is null if that element was not loaded.
                                    IServerElement parentWi = parentChildElement.ToList().Find(wi => wi.Id == newChildMetaInfo.Id) as IServerElement;
                                    if (item.isGhostLink)
                                    {// Remove the link from WI as it becomes ghost.
                                        hierarchyLinks.Add(new SmartDocsHierarchyLinks
                                        {
                                            LinkOperation = SmartDocsHierarchyLinkOp.Remove,
                                            ParentServerElement = parentWi,
                                            ChildServerElement = null,
                                            ChildMetaInfo = child,
                                            DataItem = null
                                        });
                                    }

                                    if (child.IsGhostLink)
                                    {// Create new link as the WI becomes non-ghost.
                                        // The new link goes to the node FindNonGhostParent
                                        // returns, not necessarily the direct parent, and that
                                        // node's element is fetched from the server; no Create is
                                        // queued when it returns null.
                                        var newParentWi = FindNonGhostParent(newChildMetaInfo, smartDocsMetaInfoFlatList, template);
                                        if (newParentWi != null)
                                        {
                                            parentWi = mPersistenceServer.ServerElements.Get(new int[] { newParentWi.Id }, true, true, true, null, false, true)[0] as IServerElement;
                                            IServerElement childWi = parentChildElement.ToList().Find(wi => wi.Id == child.Id) as IServerElement;
                                            hierarchyLinks.Add(new SmartDocsHierarchyLinks
                                            {
                                                LinkOperation = SmartDocsHierarchyLinkOp.Create,
                                                ParentServerElement = parentWi,
                                                ChildServerElement = childWi,
                                                ChildMetaInfo = child,
                                                DataItem = outDataItem
                                            });
                                        }
                                    }
                                }
                                // The flags are overwritten only after the comparison above, so
                                // the old value decides which operation is queued; the recursive
                                // call further down then receives this child with its new ghost
                                // state as the parent.
                                child.IsGhostLink = item.isGhostLink;
                                child.TypeGuid = item.wiTypeGuid;
                            }
                            else if (outDataItem.isRecursive && outDataItem.wiType == newChildMetaInfo.Type)
                            {
                                // Same flip logic as above, taken from the data item; since the
                                // two flags differ, child.IsGhostLink == false means the data item
                                // now marks the child as a ghost.
                                if (child.IsGhostLink != outDataItem.isGhostLink)
                                {
                                    IServerElement parentWi = parentChildElement.ToList().Find(wi => wi.Id == newChildMetaInfo.Id) as IServerElement;
                                    if (child.IsGhostLink == false)
                                    {// Remove the link from WI as it becomes ghost.
                                        hierarchyLinks.Add(new SmartDocsHierarchyLinks
                                        {
                                            LinkOperation = SmartDocsHierarchyLinkOp.Remove,
                                            ParentServerElement = parentWi,
                                            ChildServerElement = null,
                                            ChildMetaInfo = child,
                                            DataItem = null
                                        });
                                    }

                                    if (outDataItem.isGhostLink == false)
                                    {// Create new link as the WI becomes non-ghost.
                                        var newParentWi = FindNonGhostParent(newChildMetaInfo, smartDocsMetaInfoFlatList, template);
                                        if (newParentWi != null)
                                        {
                                            parentWi = mPersistenceServer.ServerElements.Get(new int[] { newParentWi.Id }, true, true, true, null, false, true)[0] as IServerElement;
                                            IServerElement childWi = parentChildElement.ToList().Find(wi => wi.Id == child.Id) as IServerElement;
                                            hierarchyLinks.Add(new SmartDocsHierarchyLinks
                                            {
                                                LinkOperation = SmartDocsHierarchyLinkOp.Create,
                                                ParentServerElement = parentWi,
                                                ChildServerElement = childWi,
                                                ChildMetaInfo = child,
                                                DataItem = outDataItem
                                            });
                                        }
                                    }
                                }
                                child.IsGhostLink = outDataItem.isGhostLink;
                                child.TypeGuid = outDataItem.wiTypeGuid;
                            }
                            // Numbering is the parent's outline string plus the 1-based position:
                            // a parent "3.2" gives its children "3.2.1", "3.2.2", and a parent
                            // with an empty string gives "1", "2". Level is one more than the
                            // parent's.
                            child.IndentString = string.IsNullOrEmpty(newChildMetaInfo.IndentString) ? index.ToString() : newChildMetaInfo.IndentString + "." + index.ToString();
                            child.Index = index;
                            child.Level = newChildMetaInfo.Level + 1;
                            child.ParentTypePath = newChildMetaInfo.ParentTypePath + "/" + child.Type;
                            // ParentPath chains ancestor Ids: a parent with Id 42 and ParentPath
                            // "/7" gives "/7/42"; with no ParentPath it gives "/42".
                            child.ParentPath = string.IsNullOrEmpty(newChildMetaInfo.ParentPath) ? ("/" + newChildMetaInfo.Id.ToString()) : (newChildMetaInfo.ParentPath + "/" + newChildMetaInfo.Id.ToString());
                            // as the children mirmics the parent so if current WI might not be in the template that does not affect anything.
                            child.WorkItemTypeExistInTemplate = true;
                            index++;
                            updatedSiblings.Add(child);
                            if (child.Children != null && child.Children.Count > 0)
                            {
                                // The same hierarchyLinks and flat list are passed down, so link
                                // operations for the whole moved subtree collect in one list.
                                UpdateSiblingsMetaInfo(child, ref updatedSiblings, doMigration, template, parentChildElement, smartDocsMetaInfoFlatList, hierarchyLinks);
                            }
                        }
                    }
                }
                else
                {
                    // MigrationPart calls back into this method for grandchildren, so the two
                    // methods alternate down the tree.
                    MigrationPart(newChildMetaInfo, ref updatedSiblings);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(typeof(SmartDocsRepository).Name, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Renumbers the children of parentMetaInfo in list order, setting Index from 1,
        /// IndentString, Level, ParentTypePath and ParentPath, and recurses for any child with
        /// children. Unlike migration mode it leaves ghost flags, TypeGuid and
        /// WorkItemTypeExistInTemplate unchanged; a null parent or empty Children does nothing.
        /// </summary>
        private void MigrationPart(SmartDocsMetaInfo parentMetaInfo, ref SmartDocsMetaInfoCollection updatedSiblings)
        {
            if (parentMetaInfo != null && parentMetaInfo.Children != null && parentMetaInfo.Children.Count > 0)
            {
                int index = 1;
                foreach (SmartDocsMetaInfo child in parentMetaInfo.Children)
                {
                    child.IndentString = string.IsNullOrEmpty(parentMetaInfo.IndentString) ? index.ToString() : parentMetaInfo.IndentString + "." + index.ToString();
                    child.Index = index;
                    child.Level = parentMetaInfo.Level + 1;
                    // ParentTypePath appends the child's own type, so a child of type "Task" under
                    // a parent path "/Epic" gets "/Epic/Task".
                    child.ParentTypePath = parentMetaInfo.ParentTypePath + "/" + child.Type;
                    child.ParentPath = string.IsNullOrEmpty(parentMetaInfo.ParentPath) ? "/" + parentMetaInfo.Id.ToString() : parentMetaInfo.ParentPath + "/" + parentMetaInfo.Id.ToString();
                    index++;
                    updatedSiblings.Add(child);
                    if (child.Children != null && child.Children.Count > 0)
                    {
                        UpdateSiblingsMetaInfo(child, ref updatedSiblings);
                    }
                }
            }
        }

        /// <summary>
        /// Same renumbering as MigrationPart, applied to SmartDocsSection nodes through their
        /// Childrens list and recursing into itself; an exception is logged and the nodes not yet
        /// reached keep their old values.
        /// </summary>
        private void UpdateSiblingsSectionInfo(SmartDocsSection parentSection, ref SmartDocsSectionCollection updatedSiblings)
        {
            try
            {
                if (parentSection != null && parentSection.Childrens != null && parentSection.Childrens.Count > 0)
                {
                    int index = 1;
                    foreach (SmartDocsSection child in parentSection.Childrens)
                    {
                        child.IndentString = string.IsNullOrEmpty(parentSection.IndentString) ? index.ToString() : parentSection.IndentString + "." + index.ToString();
                        child.Index = index;
                        child.Level = parentSection.Level + 1;
                        child.ParentTypePath = parentSection.ParentTypePath + "/" + child.Type;
                        child.ParentPath = string.IsNullOrEmpty(parentSection.ParentPath) ? "/" + parentSection.Id.ToString() : parentSection.ParentPath + "/" + parentSection.Id.ToString();
                        index++;
                        updatedSiblings.Add(child);
                        if (child.Childrens != null && child.Childrens.Count > 0)
                        {
                            UpdateSiblingsSectionInfo(child, ref updatedSiblings);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Appends every descendant of child to removedSections in pre-order, each node before its
        /// own children. The caller checks child.Children before calling, nested calls are guarded
        /// the same way, and on an exception the nodes already added stay in the collection.
        /// </summary>
        private void FindAllChildrenRecursively(SmartDocsMetaInfo child, ref SmartDocsMetaInfoCollection removedSections)
        {
            try
            {
                foreach (var innerChild in child.Children)
                {
                    removedSections.Add(innerChild);
                    if (innerChild.Children != null && innerChild.Children.Count > 0)
                    {
                        FindAllChildrenRecursively(innerChild, ref removedSections);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Removes each section whose UniqueId appears in the JSON string array, checking the
        /// root's direct children first and searching deeper only on a miss. The returned flag is
        /// reassigned by each id's removal attempt rather than combined across ids; removed nodes
        /// and renumbered siblings accumulate in the ref collections across all ids.
        /// </summary>
        private bool RemoveSectionIntoDocument(SmartDocsFile smartDocsFile, string sectionForRemoveUniqueIds, ref SmartDocsMetaInfoCollection removedSections, ref SmartDocsMetaInfoCollection updatedSiblings)
        {
            DebugLogger.LogStart("SmartDocsRepository", "UpdateSectionIntoDocument");
            bool isUpdated = false;
            try
            {
                // A null result or invalid JSON ends in the catch below, and the method returns
                // false; a null smartDocsFile or an empty id only skips that id.
                var uniqueIds = JsonConvert.DeserializeObject<string[]>(sectionForRemoveUniqueIds);
                for (int counter = 0; counter < uniqueIds.Length; counter++)
                {
                    var uniqueId = uniqueIds[counter];
                    if (smartDocsFile != null && !string.IsNullOrEmpty(uniqueId))
                    {
                        var sdDocument = smartDocsFile.SmartDocsMetaInfo;
                        if (sdDocument != null)
                        {
                            if (sdDocument.Children != null && sdDocument.Children.Count > 0)
                            {
                                // Only the root's direct children are checked on this path.
                                var childForRemove = sdDocument.Children.Find(meta => meta.UniqueId == uniqueId);

                                if (childForRemove != null)
                                {
                                    isUpdated = RemoveSectionMetaInfo(childForRemove, sdDocument, ref removedSections, ref updatedSiblings);
                                }
                                else
                                {
                                    // The current flag is passed by ref into the deep search, so a
                                    // true left from an earlier id is kept when this id is not
                                    // found.
                                    isUpdated = RemoveSectionMetaInfoRecursively(uniqueId, sdDocument, ref isUpdated, ref removedSections, ref updatedSiblings);
                                }
                            }

                            if (isUpdated)
                            {
                                smartDocsFile.SmartDocsMetaInfo = sdDocument;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "UpdateSectionIntoDocument");
            return isUpdated;
        }

        /// <summary>
        /// Depth-first search below smartDocsMetaInfo for the node with the given UniqueId; a match
        /// is removed through RemoveSectionMetaInfo together with its direct parent, so that
        /// parent's remaining children are renumbered. isUpdated is both the ref input and the
        /// return value.
        /// </summary>
        private bool RemoveSectionMetaInfoRecursively(string uniqueIdForRemoveSection, SmartDocsMetaInfo smartDocsMetaInfo, ref bool isUpdated, ref SmartDocsMetaInfoCollection removedSections, ref SmartDocsMetaInfoCollection updatedSiblings)
        {
            DebugLogger.LogStart("SmartDocsRepository", "UpdateSectionMetaInfoRecursively");
            try
            {
                if (smartDocsMetaInfo != null && smartDocsMetaInfo.Children != null && smartDocsMetaInfo.Children.Count > 0)
                {
                    foreach (var childMetaInfo in smartDocsMetaInfo.Children)
                    {
                        if (childMetaInfo.UniqueId == uniqueIdForRemoveSection)
                        {
                            isUpdated = RemoveSectionMetaInfo(childMetaInfo, smartDocsMetaInfo, ref removedSections, ref updatedSiblings);
                        }
                        else
                        {
                            // A deeper call returns the ref value it received, so a branch with no
                            // match writes back the same flag and does not reset it.
                            isUpdated = RemoveSectionMetaInfoRecursively(uniqueIdForRemoveSection, childMetaInfo, ref isUpdated, ref removedSections, ref updatedSiblings);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "UpdateSectionMetaInfoRecursively");
            return isUpdated;
        }
        /// <summary>
        /// Moves the section described by the first old and new section entries: detaches the node
        /// from its current parent, appends a rebuilt copy to the parent found for the new section,
        /// and updates work item links and numbering. Returns true once the copy is attached; if a
        /// parent or the node is not found, or an exception is logged, it returns false.
        /// </summary>
        private bool IndentSectionIntoDocument(SmartDocsFile smartDocsFile, SmartDocsIdentOutdentSectionInfo smartDocsSectionCollection, ref SmartDocsMetaInfoCollection updatedSiblings)
        {
            DebugLogger.LogStart("SmartDocsRepository", "UpdateSectionIntoDocument");
            bool isUpdated = false;
            try
            {
                // Only the first entry of each list is used; an empty list gives null, which is
                // passed on to FindParent as it is.
                SmartDocsSection smartDocsNewSection = smartDocsSectionCollection.SmartDocsNewSection.FirstOrDefault();
                SmartDocsSection smartDocsOldSection = smartDocsSectionCollection.SmartDocsOldSection.FirstOrDefault();
                SmartDocsMetaInfo smartDocsMetaInfo = smartDocsFile.SmartDocsMetaInfo;
                SmartDocsTemplate smartDocsTemplate = smartDocsFile.Template;

                SmartDocsMetaInfo oldParent = FindParent(smartDocsOldSection, smartDocsMetaInfo);
                if (oldParent != null)
                {
                    // The node is matched by work item Id, not by UniqueId.
                    SmartDocsMetaInfo oldChild = oldParent.Children.Find(child => smartDocsOldSection != null && child.Id == smartDocsOldSection.Id);
                    if (oldChild != null)
                    {
                        // The node is detached before FindParent runs for the new section, so that
                        // lookup receives a tree without the moved node.
                        if (oldParent.Children.Remove(oldChild))
                        {
                            var outdentParent = FindParent(smartDocsNewSection, smartDocsMetaInfo);

                            if (outdentParent != null)
                            {
                                // Both are set on the old node before AddNewChild reads its Type,
                                // and GetChildrenHierarchy below reads this ParentTypePath.
                                oldChild.ParentTypePath = smartDocsNewSection.ParentTypePath;
                                oldChild.Type = smartDocsNewSection.Type;

                                // AddNewChild appends the copy as the last child of the new parent
                                // and hands it the moved node's Children list, so the subtree
                                // moves with it without being rebuilt node by node.
                                SmartDocsMetaInfo newSectionInfo = AddNewChild(oldChild, outdentParent, smartDocsNewSection);

                                if (newSectionInfo != null)
                                {
                                    // Without work item mappings, links and numbering are handled
                                    // only when the hierarchy for the new type path reports the
                                    // basic template type; for any other type nothing below runs,
                                    // but the method still returns true.
                                    if (smartDocsTemplate.WIMappings == null || smartDocsTemplate.WIMappings.Count == 0)
                                    {
                                        if (GetChildrenHierarchy(oldChild.ParentTypePath, smartDocsFile.Template, null, "", mPersistenceServer.GetWorkitemTypes(null, false, false)).TemplateType == CONST_TEMPLATE_BASIC_TYPE)
                                        {
                                            // A new link is created only after the old link was
                                            // removed, and only if the new parent is not a ghost.
                                            if (RemoveWorkItemLink(smartDocsOldSection, oldChild))
                                            {
                                                if (!outdentParent.IsGhostLink)
                                                {//if the new parent does not turn into a ghost Wi add the link.
                                                    CreateLinkBetweenWorkItems(smartDocsNewSection, smartDocsMetaInfo, smartDocsTemplate, newSectionInfo);
                                                }
                                            }

                                            // The moved node is recorded first, then the old
                                            // parent's remaining children are renumbered, then the
                                            // moved node's subtree under its new numbering.
                                            updatedSiblings.Add(newSectionInfo);
                                            UpdateSiblingsMetaInfo(oldParent, ref updatedSiblings);
                                            UpdateSiblingsMetaInfo(newSectionInfo, ref updatedSiblings);
                                        }
                                    }
                                    else
                                    {// Handle WI movement for templates with work item mappings.
                                        // the new parents might be converted to ghosts if previously it was not ghost, so this code block checks some 
                                        // special scenario and clean the link between WIs.
                                        var sdSectionInfoCollection = new List<SmartDocsMetaInfo>();
                                        // The flat list is built after the move, so
                                        // FindNonGhostParent receives the tree's new shape for
                                        // both the old and the new parent.
                                        SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(smartDocsFile.SmartDocsMetaInfo, ref sdSectionInfoCollection);

                                        if (oldChild.IsGhostLink == false)
                                        {//moved WI is not a ghost so it might have a link with its nearest non-ghost parent.
                                            var oldNonGhostParent = FindNonGhostParent(oldParent, sdSectionInfoCollection, smartDocsTemplate);
                                            if (oldNonGhostParent != null)
                                            {
                                                RemoveWorkItemLink(smartDocsOldSection, oldChild, oldNonGhostParent);
                                            }
                                        }

                                        if (newSectionInfo.IsGhostLink == false)
                                        {//moved WI is not a ghost so link it to the nearest non-ghost ancestor of the new parent.
                                            var newNonGhostParent = FindNonGhostParent(outdentParent, sdSectionInfoCollection, smartDocsTemplate);
                                            if (newNonGhostParent != null)
                                            {
                                                CreateLinkBetweenWorkItems(smartDocsNewSection, smartDocsMetaInfo, smartDocsTemplate, newSectionInfo, newNonGhostParent);
                                            }
                                        }

                                        updatedSiblings.Add(newSectionInfo);
                                        UpdateSiblingsMetaInfo(oldParent, ref updatedSiblings);

                                        var newSectionInfoCollection = new List<SmartDocsMetaInfo>();
                                        SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(newSectionInfo, ref newSectionInfoCollection);
                                        // Every work item in the moved subtree, the moved node
                                        // included, is loaded in one server call so migration mode
                                        // can match parent and child elements by Id.
                                        int[] workItemIds = newSectionInfoCollection.Select(o => o.Id).ToArray();
                                        IServerElementBase[] serverElements = mPersistenceServer.ServerElements.Get(workItemIds, true, true, true, null, false, true);
                                        var hierarchyLinks = new List<SmartDocsHierarchyLinks>();
                                        // Migration mode re-derives ghost state and type GUIDs for
                                        // the whole moved subtree and queues link changes, which
                                        // are then applied together against the new section's file
                                        // path.
                                        UpdateSiblingsMetaInfo(newSectionInfo, ref updatedSiblings, true, smartDocsTemplate, serverElements, sdSectionInfoCollection, hierarchyLinks);
                                        if (hierarchyLinks.Count > 0)
                                        {
                                            PerformSmartDocsHierarchyLinksOperation(hierarchyLinks, smartDocsNewSection.FilePath);
                                        }
                                    }

                                    // Set whether or not any link or renumbering branch ran, as
                                    // long as the copy was attached.
                                    isUpdated = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "UpdateSectionIntoDocument");
            return isUpdated;
        }

        /// <summary>
        /// Builds a node for the moved item as the last child of newParent and returns it.
        /// UniqueId, Id, Type, IsWiTypeChange and the Children list come from the moved node;
        /// TypeGuid, IsGhostLink, RefName and RevisionId come from the new section. Returns null
        /// after logging an exception, for example when newParent is null.
        /// </summary>
        private SmartDocsMetaInfo AddNewChild(SmartDocsMetaInfo smartDocsMetaInfo, SmartDocsMetaInfo newParent, SmartDocsSection smartDocsNewSection)
        {
            DebugLogger.LogStart(typeof(SmartDocsRepository).Name, MethodInfo.GetCurrentMethod().Name);
            try
            {
                // The position is one past the current child count: 3 existing children give index
                // 4, and a null or empty list gives 1.
                int index;
                if (newParent.Children == null)
                {
                    index = 1;
                }
                else
                {
                    index = newParent.Children.Count;

                    if (index == 0)
                    {
                        index = 1;
                    }
                    else
                    {
                        index = index + 1;
                    }
                }

                // Under a parent with IndentString "2" and index 4 this is "2.4"; a parent whose
                // Index is 0 ignores it and uses "4" with Level 1.
                var indentString = newParent.IndentString + "." + index.ToString();

                // ParentPath always appends the parent Id; a parent with no ParentPath and Id 7
                // gives "/7", because C# string concatenation treats null as empty.
                SmartDocsMetaInfo sectionMetaInfo = new SmartDocsMetaInfo()
                {
                    UniqueId = smartDocsMetaInfo.UniqueId,
                    Id = smartDocsMetaInfo.Id,
                    ParentId = newParent.Id,
                    ParentPath = newParent.ParentPath + "/" + newParent.Id.ToString(),
                    Index = index,
                    IndentString = newParent.Index == 0 ? index.ToString() : indentString,
                    ParentIndex = newParent.Index,
                    Level = newParent.Index == 0 ? 1 : GetLevelFromIndentString(indentString),
                    Children = smartDocsMetaInfo.Children,
                    ParentTypePath = newParent.ParentTypePath + "/" + smartDocsMetaInfo.Type,
                    Type = smartDocsMetaInfo.Type,
                    TypeGuid = smartDocsNewSection.TypeGuid,
                    IsGhostLink = smartDocsNewSection.IsGhostLink,
                    RefName = smartDocsNewSection.RefName,
                    RevisionId = smartDocsNewSection.RevisionId,
                    IsWiTypeChange = smartDocsMetaInfo.IsWiTypeChange,
                    // as the children mirmics the parent so if current WI might not be in the template that does not affect anything.
                    WorkItemTypeExistInTemplate = true
                };

                if (newParent.Children == null)
                {
                    newParent.Children = new List<SmartDocsMetaInfo>();
                }
                // Appended rather than inserted, so the moved node always lands after its new
                // siblings; the caller renumbers afterwards.
                newParent.Children.Add(sectionMetaInfo);
                return sectionMetaInfo;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(typeof(SmartDocsRepository).Name, MethodInfo.GetCurrentMethod().Name);
            return null;
        }

        /// <summary>
        /// Variant of AddNewChild that keeps the moved node's own Index and inserts the copy at
        /// that position instead of appending; ParentTypePath comes from the new section and
        /// ParentPath is the new parent's ParentPath as it is.
        /// </summary>
        private SmartDocsMetaInfo AddNewChildInOutdent(SmartDocsMetaInfo smartDocsMetaInfo, SmartDocsMetaInfo newParent, SmartDocsSection smartDocsNewSection)
        {
            DebugLogger.LogStart(typeof(SmartDocsRepository).Name, MethodInfo.GetCurrentMethod().Name);
            try
            {
                // Example: a parent "1.3" and Index 2 give "1.3.2"; a parent whose Index is 0
                // gives "2" with Level 1.
                var indentString = newParent.IndentString + "." + smartDocsMetaInfo.Index.ToString();

                SmartDocsMetaInfo sectionMetaInfo = new SmartDocsMetaInfo()
                {
                    UniqueId = smartDocsMetaInfo.UniqueId,
                    Id = smartDocsMetaInfo.Id,
                    ParentId = newParent.Id,
                    ParentPath = newParent.ParentPath,
                    Index = smartDocsMetaInfo.Index,
                    IndentString = newParent.Index == 0 ? smartDocsMetaInfo.Index.ToString() : indentString,
                    ParentIndex = newParent.Index,
                    Level = newParent.Index == 0 ? 1 : GetLevelFromIndentString(indentString),
                    Children = smartDocsMetaInfo.Children,
                    ParentTypePath = smartDocsNewSection.ParentTypePath,
                    Type = smartDocsMetaInfo.Type,
                    TypeGuid = smartDocsNewSection.TypeGuid,
                    IsGhostLink = smartDocsNewSection.IsGhostLink,
                    RefName = smartDocsNewSection.RefName,
                    RevisionId = smartDocsNewSection.RevisionId,
                    IsWiTypeChange = smartDocsMetaInfo.IsWiTypeChange,
                    // as the children mirmics the parent so if current WI might not be in the template that does not affect anything.
                    WorkItemTypeExistInTemplate = true
                };

                if (newParent.Children == null)
                {
                    newParent.Children = new List<SmartDocsMetaInfo>();
                }
                // List.Insert is zero-based, so Index 2 places the copy in the third slot, after
                // two existing children; an Index greater than the child count throws, which is
                // logged and makes the method return null.
                newParent.Children.Insert(smartDocsMetaInfo.Index, sectionMetaInfo);

                return sectionMetaInfo;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(typeof(SmartDocsRepository).Name, MethodInfo.GetCurrentMethod().Name);
            return null;
        }
    }
}
