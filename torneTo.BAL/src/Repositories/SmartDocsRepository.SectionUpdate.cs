/*
 * Adds sections to a SmartDocs document's meta-info tree and to the persistence server's work
 * items. UpdateSectionIntoDocument flattens the existing tree, finds each incoming section's
 * parent node and hands it to UpdateSectionMetaInfo. That method numbers the new node, creates
 * work items for new sections and recurses into child sections. Sections that are not new are
 * collected and linked later, on a background task, by CreatingLinksForExistingWorkItems. Linking
 * climbs the tree with FindNonGhostParent to pass over nodes whose template entries are ghost
 * links. CreateLinkBetweenWorkItems and CreateLinkBetweenParentChild then either reuse an existing
 * link of an allowed type or add one.
 */
#pragma warning disable

namespace torneTo.BAL.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using System.Collections.Concurrent;

    using System.ServiceModel;
    using System.ServiceModel.Web;
    using torneTo.Web.Common;
    using torneTo.Web.Common.Interfaces;
    using torneTo.Web.Persistence;
    using MessagePack;
    using Newtonsoft.Json;
    using MongoDB.Bson;
    using System.Linq;

    /// <summary>
    /// Class for managing SmartDocs
    /// </summary>
    public partial class SmartDocsRepository : IDisposable, ISaveAsTemplateComponent, IVersionManagement, ICopyFile, IRollback, torneTo.Web.Common.Interfaces.Mongo.IIndexableMongoMeta
    {
        #region Private Methods

        /// <summary>
        /// Update Section into Work Item and set properties
        /// </summary>
        /// <param name="smartDocsSection">SmartDocsSection entry</param>
        /// <returns>SmartDocsSection node that has been updated correctly into Work Item</returns>
        private bool UpdateSectionIntoWorkItem(SmartDocsSection smartDocsSection)
        {
            DebugLogger.LogStart("SmartDocsRepository", "UpdateSectionIntoWorkItem");

            bool status = false;

            try
            {
                // Only new sections are handled here; a null or existing section falls through and
                // returns false without touching the server.
                if (smartDocsSection != null && smartDocsSection.IsNew)
                {
                    int[] ids = new int[] { smartDocsSection.ParentId };
                    // The parent is looked up first so that no work item is created when the
                    // parent id is unknown on the server.
                    var parent = mPersistenceServer.ServerElements.Get(ids);
                    if (parent.Count() > 0)
                    {
                        var creationResult = mPersistenceServer.ServerElements.Create(smartDocsSection.Type);
                        if (creationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            var resultServerElement = creationResult.Tag as IServerElement;
                            if (resultServerElement != null)
                            {
                                resultServerElement.Title = smartDocsSection.Title;
                                resultServerElement.Description = smartDocsSection.Description;

                                // for SPS Migration
                                mPersistenceServer.SetTeamFieldValue(resultServerElement);

                                // This save must succeed before linking, because the child link on
                                // the parent uses the Id the server assigned to the new element.
                                var saveResult = resultServerElement.Save(true);

                                if (saveResult.OperationStatus == OperationStatusTypes.Success)
                                {
                                    var serverElement = parent[0] as IServerElement;
                                    if (serverElement != null)
                                    {
                                        // The link is recorded on the parent, not the child, so
                                        // the parent must be saved again. If this second save
                                        // fails, the method returns false, but the new element
                                        // created above stays saved on the server.
                                        serverElement.Links.AddLinkedWorkItem(resultServerElement.Id, CONST_CHILD_WI_LINK_TYPE, string.Empty);
                                        var linkResult = serverElement.Save(true);

                                        if (linkResult.OperationStatus == OperationStatusTypes.Success)
                                        {
                                            status = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure along the chain is logged and leaves status false, so callers see
                // one boolean rather than an exception.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("SmartDocsRepository", "UpdateSectionIntoWorkItem");

            return status;
        }

        /// <summary>
        /// Update Section into Document
        /// </summary>
        /// <param name="smartDocsFile">Smartdocs File</param>
        /// <param name="smartDocsSectionCollection">SmartDocsSection Collection</param>
        /// <returns>SmartDocsMetaInfo node that has been updated correctly into Meta Info</returns>
        private SmartDocsSectionCollection UpdateSectionIntoDocument(SmartDocsFile smartDocsFile, SmartDocsSectionCollection smartDocsSectionCollection, ICollection<string> workitemTypes, bool isReArrange, string areaPath)
        {
            DebugLogger.LogStart("SmartDocsRepository", "UpdateSectionIntoDocument");

            bool status = false;
            // Holds only the sections whose meta info was attached successfully. This collection
            // is the return value, so a section that fails is silently left out.
            SmartDocsSectionCollection newEntryCollection = new SmartDocsSectionCollection();
            SmartDocsFile newSmartDocsFile = new SmartDocsFile();
            // Filled by UpdateSectionMetaInfo with sections that are not new, each paired with the
            // meta node built for it. The pairs are linked after the loop. A section added twice
            // would make Dictionary.Add throw inside UpdateSectionMetaInfo.
            Dictionary<SmartDocsSection, SmartDocsMetaInfo> existingWorkItems = new Dictionary<SmartDocsSection, SmartDocsMetaInfo>();
            newSmartDocsFile.Template = smartDocsFile.Template;

            try
            {
                List<SmartDocsMetaInfo> smartDocsMetaInfosFlatList = new List<SmartDocsMetaInfo>();
                // The flat list is built once, before the loop. Nodes added during the loop are
                // attached to the tree but are not searched here.
                SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(smartDocsFile.SmartDocsMetaInfo, ref smartDocsMetaInfosFlatList);
                foreach (SmartDocsSection newEntry in smartDocsSectionCollection)
                {
                    if (newEntry != null)
                    {
                        SmartDocsMetaInfo rootMetaInfo = smartDocsFile.SmartDocsMetaInfo;
                        if (rootMetaInfo != null)
                        {
                            string parentItemParentPath = GetParentItemParentPath(newEntry.ParentPath);
                            // The parent must match both the section's ParentId and its parent
                            // path, because one work item id can appear at several places in the
                            // tree. The first flattened entry's Id is passed to
                            // GetCompatibleParentPath. If the flat list is empty, Find returns
                            // null without ever evaluating that index.
                            SmartDocsMetaInfo parentMetaInfo = smartDocsMetaInfosFlatList.Find(meta => (meta.Id == newEntry.ParentId && GetCompatibleParentPath(meta.ParentPath, smartDocsMetaInfosFlatList[0].Id.ToString()) == parentItemParentPath));
                            if (parentMetaInfo == null)
                            {
                                // find the parent from Meta Info and update the Meta if the node is added newly
                                parentMetaInfo = FindParent(newEntry, rootMetaInfo);
                            }

                            // Reset for each entry so that a success from an earlier entry cannot
                            // mark this one as added.
                            status = false;
                            if (parentMetaInfo != null)
                            {
                                // update the Meta under the found parent if the node is added newly
                                status = UpdateSectionMetaInfo(newEntry, parentMetaInfo, smartDocsFile.Template, workitemTypes, existingWorkItems, isReArrange, smartDocsMetaInfosFlatList, areaPath);
                            }

                            if (status)
                            {
                                smartDocsFile.SmartDocsMetaInfo = rootMetaInfo;
                                newEntryCollection.Add(newEntry);
                            }
                        }
                    }
                }

                // Creates links for existing Work Items
                if (existingWorkItems.Count > 0)
                {
                    // Runs only when at least one existing section was collected. Link creation is
                    // started in the background, so this method returns before those links exist.
                    CreatingLinksForExistingWorkItems(smartDocsFile, smartDocsSectionCollection, existingWorkItems);
                }
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                // Web faults are passed on to the caller. Every other exception is logged, and the
                // entries added so far are still returned.
                throw ex;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("SmartDocsRepository", "UpdateSectionIntoDocument");

            return newEntryCollection;
        }

        private void CreatingLinksForExistingWorkItems(SmartDocsFile smartDocsFile, SmartDocsSectionCollection smartDocsSectionCollection, Dictionary<SmartDocsSection, SmartDocsMetaInfo> existingWorkItems)
        {
            // The work runs on a started Task that is neither returned nor awaited, so exceptions
            // are caught and logged inside the delegate.
            Task newTask = new Task(() =>
            {
                DebugLogger.LogStart("SmartDocsRepository", "CreatingLinksForExistingWorkItems");
                try
                {
                    // In SmartDoc, Parent data is crucial and in case if the parent data is nonexistant due to
                    // add a section from a source template and then added the section to the sprecific location in the Artifact.
                    // The new section and its grand parent are ghost link enabled and has its realtionship with its grand parent item.

                    List<SmartDocsMetaInfo> smartDocsMetaInfosFlatListNew = new List<SmartDocsMetaInfo>();
                    // The tree is flattened again here so that the search includes the nodes
                    // UpdateSectionIntoDocument has just attached.
                    SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(smartDocsFile.SmartDocsMetaInfo, ref smartDocsMetaInfosFlatListNew);
                    foreach (var existingWorkItem in existingWorkItems)
                    {
                        SmartDocsMetaInfo nonGhostParent = null;
                        // Sections whose meta node is itself a ghost link get no server link.
                        if (existingWorkItem.Key != null && existingWorkItem.Value != null && !existingWorkItem.Value.IsGhostLink)
                        {
                            string parentItemParentPath = GetParentItemParentPath(existingWorkItem.Value.ParentPath);
                            // Unlike the lookup in UpdateSectionIntoDocument, this one compares
                            // ParentPath exactly rather than through GetCompatibleParentPath.
                            SmartDocsMetaInfo parentMetaInfo = smartDocsMetaInfosFlatListNew.Find(meta => (meta.Id == existingWorkItem.Value.ParentId && meta.ParentPath == parentItemParentPath));
                            nonGhostParent = FindNonGhostParent(parentMetaInfo, smartDocsMetaInfosFlatListNew, smartDocsFile.Template);
                            if (nonGhostParent != null)
                            {
                                CreateLinkBetweenWorkItems(existingWorkItem.Key, smartDocsFile.SmartDocsMetaInfo, smartDocsFile.Template, existingWorkItem.Value, nonGhostParent);
                            }
                        }
                    }

                    // The file is checked in once, after all links. The first section's FilePath
                    // is used; the collection cannot be empty here, because existingWorkItems was
                    // filled from it.
                    CheckInSmartDocsFile(smartDocsFile, smartDocsSectionCollection[0].FilePath, false);
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                }

                DebugLogger.LogEnd("SmartDocsRepository", "CreatingLinksForExistingWorkItems");
            });
            newTask.Start();
        }

        /// <summary>
        /// Counts the dot-separated parts of an indent string, so "2.1.4" gives 3 and "" gives 1.
        /// Only null gives -1, because Split always returns at least one element.
        /// </summary>
        private int GetLevelFromIndentString(string indentString)
        {
            int level = -1;

            if (indentString != null)
            {
                char[] splitValue = { '.' };
                string[] splittedValues = indentString.Split(splitValue);
                if (splittedValues.Length > 0)
                {
                    level = splittedValues.Length;
                }
            }

            return level;
        }
        /// <summary>
        /// Update Section into Meta Info
        /// </summary>
        /// <param name="smartDocsSection">SmartDocsSection entry</param>
        /// <param name="smartDocsMetaInfo">SmartDocsMetaInfo node</param>
        /// <param name="workitemTypes">
        /// To fetch the properly cased type
        /// </param>
        /// <returns>SmartDocsMetaInfo node that has been updated correctly into Meta Info</returns>
        private bool UpdateSectionMetaInfo(SmartDocsSection smartDocsSection, SmartDocsMetaInfo smartDocsMetaInfo, SmartDocsTemplate template, ICollection<string> workItemTypes, Dictionary<SmartDocsSection, SmartDocsMetaInfo> existingWorkItems = null, bool isRearrange = false, List<SmartDocsMetaInfo> smartDocsMetaInfoFlatList = null, string areaPath = null)
        {
            DebugLogger.LogStart("SmartDocsRepository", "UpdateSectionMetaInfo");

            bool status = false;

            try
            {
                int index;

                // The new node's index is one past the current child count: a null or empty list
                // gives 1, and three children give 4.
                if (smartDocsMetaInfo.Children == null)
                {
                    index = 1;
                }
                else
                {
                    index = smartDocsMetaInfo.Children.Count;
                    if (index == 0)
                    {
                        index = 1;
                    }
                    else
                    {
                        index += 1;
                    }
                }

                // For example, a parent with IndentString "2.1" and three children gives "2.1.4".
                // A parent without an indent string gives just "4".
                string indentString = (smartDocsMetaInfo.IndentString == null) ? index.ToString() : smartDocsMetaInfo.IndentString + "." + index.ToString();

                // Replaces the section's type with the server's spelling when a match is found;
                // otherwise the section's own type is kept.
                string serverType = GetServerTypeFromWorkItemTypes(smartDocsSection.Type, workItemTypes);

                if (!string.IsNullOrEmpty(serverType))
                {
                    smartDocsSection.Type = serverType;
                }

                // A section with ParentIndex 0 is numbered as a top-level node, Level 1 with a
                // plain index. Otherwise Level is the depth of the computed indent string, so
                // "2.1.4" gives Level 3.
                SmartDocsMetaInfo newChild = new SmartDocsMetaInfo
                {
                    UniqueId = Guid.NewGuid().ToString(),
                    Id = smartDocsSection.Id,
                    ParentId = smartDocsSection.ParentId,
                    ParentPath = smartDocsSection.ParentPath,
                    Index = index,
                    IndentString = (smartDocsSection.ParentIndex == 0) ? index.ToString() : indentString,
                    ParentIndex = smartDocsSection.ParentIndex,
                    Level = (smartDocsSection.ParentIndex == 0) ? 1 : GetLevelFromIndentString(indentString),
                    ParentTypePath = smartDocsSection.ParentTypePath,
                    Type = smartDocsSection.Type,
                    TypeGuid = smartDocsSection.TypeGuid,
                    RefName = smartDocsSection.RefName,
                    IsGhostLink = smartDocsSection.IsGhostLink
                };

                if (smartDocsSection.IsNew)
                {
                    IServerElementBase[] parentChildElement = null;
                    // Looks up the template entry for the parent's type path. If this returns
                    // null, reading TemplateType throws, and the general catch leaves status
                    // false.
                    SmartDocsTemplateDataItem templateItem = GetChildrenHierarchy(smartDocsMetaInfo.ParentTypePath, template, null, "", mPersistenceServer.GetWorkitemTypes(null));
                    bool isUpdated = false;
                    if (templateItem.TemplateType == CONST_TEMPLATE_BASIC_TYPE)
                    {
                        //For the newly added workitem also need to get the workitems to establish the link
                        int[] ids = new int[] { smartDocsSection.ParentId };
                        // In the basic-template case, the section's direct parent is fetched with
                        // its related elements, and the work item is created only if that parent
                        // exists on the server.
                        parentChildElement = mPersistenceServer.ServerElements.Get(ids, true, true, true);
                        if (parentChildElement.Any() && parentChildElement[0] != null)
                        {
                            //This template configured with Basic template and WordDocSectionLink is added as child of Smart Doc Section then the Updated status for the link will be true.
                            if (FindNonGhostParent(smartDocsMetaInfo, smartDocsMetaInfoFlatList, template) != null)
                            {
                                isUpdated = true;
                            }
                            NewWorkItemCreation(smartDocsSection, template, parentChildElement, newChild, isUpdated, areaPath, true);
                            status = true;
                        }
                    }
                    else
                    {
                        // In other templates, the elements are fetched for the nearest non-ghost
                        // ancestor instead. If there is none, parentChildElement stays null and
                        // isUpdated false, yet creation still runs and status becomes true.
                        SmartDocsMetaInfo nonGhostParent = FindNonGhostParent(smartDocsMetaInfo, smartDocsMetaInfoFlatList, template);
                        if (nonGhostParent != null)
                        {
                            int[] ids = new int[] { nonGhostParent.Id };
                            parentChildElement = mPersistenceServer.ServerElements.Get(ids, true, true, true);
                            isUpdated = true;
                        }
                        NewWorkItemCreation(smartDocsSection, template, parentChildElement, newChild, isUpdated, areaPath);
                        status = true;
                    }
                }
                else
                {
                    // Sections that are not new only get a meta node here. Their server links are
                    // created later from this dictionary.
                    if (existingWorkItems != null)
                    {
                        existingWorkItems.Add(smartDocsSection, newChild);
                    }
                    status = true;
                }

                if (smartDocsMetaInfo.Children == null)
                {
                    smartDocsMetaInfo.Children = new List<SmartDocsMetaInfo>();
                }

                // The node is attached only on success, so a new section whose basic-template
                // parent is missing on the server leaves the tree unchanged.
                if (status)
                {
                    smartDocsMetaInfo.Children.Add(newChild);

                    // If the existing node is to be arranged at that time
                    if (isRearrange)
                    {
                        SmartDocsMetaInfoCollection parentMetaInfoChildrens = new SmartDocsMetaInfoCollection();
                        // Moves the just-appended last child to the section's requested one-based
                        // position. For example, Index 2 with five children moves the node from
                        // position 4 to position 1. The siblings' meta info is then refreshed.
                        MoveItem(smartDocsMetaInfo.Children, smartDocsMetaInfo.Children.Count - 1, smartDocsSection.Index - 1);
                        if (smartDocsMetaInfo.Children != null)
                        {
                            UpdateSiblingsMetaInfo(smartDocsMetaInfo, ref parentMetaInfoChildrens);
                        }
                    }
                }

                if (smartDocsSection.Childrens != null && smartDocsSection.Childrens.Count > 0)
                {
                    foreach (SmartDocsSection childrenSection in smartDocsSection.Childrens)
                    {
                        // Child sections hang under newChild whether or not it was attached. Their
                        // results are ignored, and areaPath is not passed, so children get its
                        // default of null.
                        UpdateSectionMetaInfo(childrenSection, newChild, template, workItemTypes, existingWorkItems, isRearrange, smartDocsMetaInfoFlatList);
                    }
                }
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("SmartDocsRepository", "UpdateSectionMetaInfo");

            return status;
        }

        private SmartDocsMetaInfo FindNonGhostParent(SmartDocsMetaInfo parentMetaInfo, List<SmartDocsMetaInfo> smartDocMetaInfoFlatList, SmartDocsTemplate template)
        {
            DebugLogger.LogStart("SmartDocsRepository", "FindNonGhostParent");
            //This check is to verify that any Smart Doc Links is a part of Template. Configuring 'IsGhostLink' property value inside template is not considered.
            SmartDocsMetaInfo nonGhostParent = null;
            // A parent that is not the root is accepted as it is when the template has no
            // work-item mappings to check against.
            if (parentMetaInfo != null && parentMetaInfo.ParentId != 0)
            {
                if (template.WIMappings == null || template.WIMappings.Count == 0)
                {
                    nonGhostParent = parentMetaInfo;
                }
            }
            if (nonGhostParent == null && parentMetaInfo != null)
            {
                // The root node is recognised by type path "/" with ParentId 0. It is accepted
                // directly unless the template itself is marked as a ghost link.
                if (parentMetaInfo.ParentTypePath == "/" && parentMetaInfo.ParentId == 0 && !template.isGhostLink)
                {
                    nonGhostParent = parentMetaInfo;
                }
                else
                {
                    if (parentMetaInfo.ParentId != 0)
                    {
                        // The climb is capped at the flat list's length, so a loop in the parent
                        // references cannot make it run forever. It stops with null when a parent
                        // lookup fails.
                        for (int timeCounter = 0; timeCounter < smartDocMetaInfoFlatList.Count; timeCounter++)
                        {
                            if (parentMetaInfo == null)
                            {
                                break;
                            }

                            if (parentMetaInfo.ParentTypePath == "/" && parentMetaInfo.ParentId == 0 && !template.isGhostLink)
                            {
                                nonGhostParent = parentMetaInfo;
                                break;
                            }
                            else
                            {
                                // Refreshes the node from the flat list when an equal entry
                                // exists, then accepts it if its TypeGuid maps to a template item
                                // that is not a ghost link.
                                parentMetaInfo = smartDocMetaInfoFlatList.Find(meta => (meta.Id == parentMetaInfo.Id && meta.ParentPath == parentMetaInfo.ParentPath)) ?? parentMetaInfo;
                                SmartDocsTemplateItem smartDocsTemplateItem = FindTemplateItemByTypeGuid(parentMetaInfo.TypeGuid, template.WIMappings);
                                if (smartDocsTemplateItem != null && !smartDocsTemplateItem.isGhostLink)
                                {
                                    nonGhostParent = parentMetaInfo;
                                    DebugLogger.LogEnd("SmartDocsRepository", "FindNonGhostParent");
                                    break;
                                }
                            }

                            string parentPath = GetParentItemParentPath(parentMetaInfo.ParentPath);
                            // Steps up one level: the parent is matched by this node's ParentId
                            // and by this node's parent path trimmed by one step.
                            parentMetaInfo = smartDocMetaInfoFlatList.Find(meta => (meta.Id == parentMetaInfo.ParentId && meta.ParentPath == parentPath));
                        }
                    }
                }
            }

            return nonGhostParent;
        }

        /// <summary>
        /// Depth-first search of the template mappings and their nested links. It returns the first
        /// entry whose wiTypeGuid matches and which is not a ghost link, or null.
        /// </summary>
        private SmartDocsTemplateItem FindTemplateItemByTypeGuid(string typeGuid, List<SmartDocsTemplateItem> templateItems)
        {
            SmartDocsTemplateItem templateItem = null;
            foreach (SmartDocsTemplateItem item in templateItems)
            {
                if (item.wiTypeGuid == typeGuid && !item.isGhostLink)
                {
                    templateItem = item;
                }
                else if (item.links != null && item.links.Count > 0)
                {
                    templateItem = FindTemplateItemByTypeGuid(typeGuid, item.links);
                }

                if (templateItem != null)
                {
                    break;
                }
            }
            return templateItem;
        }

        private bool CreateLinkBetweenWorkItems(SmartDocsSection smartDocsSection, SmartDocsMetaInfo smartDocsMetaInfo, SmartDocsTemplate template, SmartDocsMetaInfo newChild, SmartDocsMetaInfo nonGhostParent = null, IServerElementBase[] parentChildElement = null, ICollection<string> workitemTypes = null)
        {
            bool isUpdated = false;
            SmartDocsTemplateItem childTemplateItem = null;

            // When no elements are supplied, the parent id (the non-ghost ancestor if given,
            // otherwise the section's ParentId) and the child id are fetched together.
            if (parentChildElement == null)
            {
                int[] ids;
                if (nonGhostParent != null)
                {
                    ids = new int[] { nonGhostParent.Id, smartDocsSection.Id };
                }
                else
                {
                    ids = new int[] { smartDocsSection.ParentId, smartDocsSection.Id };
                }

                parentChildElement = mPersistenceServer.ServerElements.Get(ids, true, true, true);
            }

            if (parentChildElement.Any() && parentChildElement[0] != null)
            {
                // The first entry is used as the parent and the second as the child, the order in
                // which the ids are listed.
                IServerElement parentElement = parentChildElement[0] as IServerElement;
                IServerElement childElement = parentChildElement[1] as IServerElement;

                if (workitemTypes == null)
                {
                    workitemTypes = mPersistenceServer.GetWorkitemTypes(null);
                }
                // The template item is resolved from the section's parent type path and its own
                // TypeGuid. It supplies the link types allowed between parent and child.
                childTemplateItem = GetChildrenHierarchy(smartDocsSection.ParentTypePath, template, null, smartDocsSection.TypeGuid, workitemTypes);
                isUpdated = CreateLinkBetweenParentChild(template, newChild, childTemplateItem, parentElement, childElement, isUpdated);
            }

            return isUpdated;
        }
        private bool CreateLinkBetweenParentChild(SmartDocsTemplate template, SmartDocsMetaInfo newChild, SmartDocsTemplateItem parentTemplateItem, IServerElement parentElement, IServerElement childElement, bool isUpdated)
        {
            // Candidate link types, in order: the template item's own types, then the template's
            // AlternateLinkType. "Related,Parent" adds two entries, split on commas without
            // trimming.
            List<string> linkTypes = new List<string>();

            if (parentTemplateItem != null)
            {
                if (parentTemplateItem.linkTypes != null && parentTemplateItem.linkTypes.Count > 0)
                {
                    linkTypes.AddRange(parentTemplateItem.linkTypes);
                }

                if (template != null && !string.IsNullOrEmpty(template.AlternateLinkType))
                {
                    string alternateLinkType = template.AlternateLinkType;
                    if (alternateLinkType.Contains(','))
                    {
                        List<string> splitLinkTypes = alternateLinkType.Split(',').ToList();
                        linkTypes.AddRange(splitLinkTypes);
                    }
                    else
                    {
                        linkTypes.Add(alternateLinkType);
                    }
                }

                // Checks whether the parent linked workitems exists based on link type and get the link type.
                string linkType = (this.IsWorkItemsAlreadyLinked(parentElement, childElement, linkTypes).Tag as string);

                if (!string.IsNullOrEmpty(linkType))
                {
                    // Parent-child relationship has been already established
                    newChild.LinkType = linkType;
                    isUpdated = true;
                }
                else
                {
                    if (parentTemplateItem.linkTypes != null && parentTemplateItem.linkTypes.Count > 0 && parentElement != null && childElement != null)
                    {
                        // Only the template item's own link types are tried when adding a link.
                        // The first one the server accepts is kept and the rest are skipped.
                        foreach (string linkTypeString in parentTemplateItem.linkTypes)
                        {
                            if (AddLinkedWorkItem(parentElement, childElement, linkTypeString).OperationStatus == OperationStatusTypes.Success)
                            {
                                newChild.LinkType = linkTypeString;
                                isUpdated = true;
                                break;
                            }
                        }
                    }

                    //Create link in case no linktypes are configured in template. 
                    if (!isUpdated && template != null && !string.IsNullOrEmpty(template.AlternateLinkType))
                    {
                        // The alternate link types are used to add a link only when none of the
                        // configured types could be added.
                        isUpdated = CreateDefaultTypeLinks(template, newChild, parentElement, childElement);
                    }
                }
            }

            // When parentTemplateItem is null, the incoming isUpdated value is returned unchanged.
            return isUpdated;
        }

        #endregion Private Methods
    }
}
