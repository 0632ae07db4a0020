/*
 * Part of SmartDocsRepository. It moves a document section out one level in the meta-info tree and
 * relinks its work items, and it moves an item inside a list. It loads work-item colour mappings
 * from the Redis cache, falling back to an XML file, and checks a serialized document into a
 * resource repository. It also copies property values between server elements, resolves a project
 * id from an access token, and builds a section tree from a document's meta info for saving as a
 * template. The methods share mPersistenceServer and the resource repositories. Most of them log
 * start and end, catch every exception and return a default such as false, 0, null or an empty
 * collection.
 */
using System.Text;
using System.Collections.Generic;
using torneTo.Web.Persistence;
using System.IO;
using System;
using System.Linq;
using torneTo.Web.Common;
using System.Web;
using System.Xml;
using Newtonsoft.Json;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.BAL.Models.SmartDocs;

namespace torneTo.BAL.Repositories
{
    public partial class SmartDocsRepository : IDisposable, ISaveAsTemplateComponent, IRollback, ICopyFile, IVersionManagement, IIndexableMongoMeta
    {
        #region "Copy Section"
        /// <summary>
        /// Outdents a section by detaching the old section's meta info from its parent and
        /// attaching it, via AddNewChildInOutdent, under the parent of the new section at the new
        /// section's index. It then moves work-item links, choosing one of two paths by whether the
        /// template has WIMappings. Only the first entry of each section collection is used. The
        /// result is true only when every step succeeds. Once the entry is removed from its old
        /// parent it stays removed, even when a later step leaves the result false. updatedSiblings
        /// gathers every meta info whose position data changed, for the caller.
        /// </summary>
        private bool OutdentSectionIntoDocument(SmartDocsFile smartDocsFile, SmartDocsIdentOutdentSectionInfo smartDocsSectionCollection, ref SmartDocsMetaInfoCollection updatedSiblings)
        {
            DebugLogger.LogStart("SmartDocsRepository", "OutdentSectionIntoDocument");
            bool status = false;
            try
            {
                // FirstOrDefault gives null when a collection is empty. Later steps check for null
                // before they use either section.
                SmartDocsSection smartDocsNewSection = smartDocsSectionCollection.SmartDocsNewSection.FirstOrDefault();
                SmartDocsSection smartDocsOldSection = smartDocsSectionCollection.SmartDocsOldSection.FirstOrDefault();

                SmartDocsMetaInfo smartDocsMetaInfo = smartDocsFile.SmartDocsMetaInfo;
                SmartDocsTemplate template = smartDocsFile.Template;

                SmartDocsMetaInfo oldSectionParent = FindParent(smartDocsOldSection, smartDocsMetaInfo);

                if (oldSectionParent != null)
                {
                    // The null check inside the predicate makes Find return null instead of
                    // throwing when there is no old section.
                    SmartDocsMetaInfo oldSectionMetaInfo = oldSectionParent.Children.Find(
                    delegate (SmartDocsMetaInfo child)
                    {
                        return smartDocsOldSection != null && child.Id == smartDocsOldSection.Id;
                    });


                    if (oldSectionMetaInfo != null)
                    {
                        // The entry was taken from this same Children list, so Remove normally
                        // succeeds. Nothing else runs when it returns false.
                        if (oldSectionParent.Children.Remove(oldSectionMetaInfo))
                        {
                            SmartDocsMetaInfo newSectionParent = FindParent(smartDocsNewSection, smartDocsMetaInfo);
                            //attempting to create new section
                            if (newSectionParent != null && smartDocsNewSection != null)
                            {
                                // The index is copied before the child is added so that the moved
                                // entry takes the position the new section asks for.
                                oldSectionMetaInfo.Index = smartDocsNewSection.Index;

                                SmartDocsMetaInfo newMetaInfoItem = AddNewChildInOutdent(oldSectionMetaInfo, newSectionParent, smartDocsNewSection);

                                if (newMetaInfoItem != null)
                                {

                                    // Without WIMappings the links follow the template hierarchy
                                    // directly. Only the basic template type is handled on this
                                    // path.
                                    if (template.WIMappings == null || template.WIMappings.Count == 0)
                                    {

                                        // The template data item is looked up from the moved
                                        // entry's ParentTypePath. Its TemplateType decides whether
                                        // this path goes on at all.
                                        SmartDocsTemplateDataItem templateDataItem = GetChildrenHierarchy(oldSectionMetaInfo.ParentTypePath, smartDocsFile.Template, null, "", mPersistenceServer.GetWorkitemTypes(null));

                                        // For any other template type status stays false, although
                                        // the tree has already been changed above.
                                        if (templateDataItem.TemplateType == CONST_TEMPLATE_BASIC_TYPE)
                                        {
                                            // The && short-circuits, so the old link is always
                                            // removed first. A new link is made only when that
                                            // removal succeeds and the new parent is not a ghost
                                            // link.
                                            if (RemoveWorkItemLink(smartDocsOldSection, oldSectionMetaInfo) && !newSectionParent.IsGhostLink)
                                            {
                                                CreateLinkBetweenWorkItems(smartDocsNewSection, smartDocsMetaInfo, template, newMetaInfoItem);
                                            }
                                            // Order matters here. The moved item is recorded
                                            // first, then the siblings of the old parent, the
                                            // moved item and the new parent, so each level's
                                            // updated entries end up in updatedSiblings.
                                            updatedSiblings.Add(newMetaInfoItem);
                                            UpdateSiblingsMetaInfo(oldSectionParent, ref updatedSiblings);
                                            UpdateSiblingsMetaInfo(newMetaInfoItem, ref updatedSiblings);
                                            UpdateSiblingsMetaInfo(newSectionParent, ref updatedSiblings);
                                            status = true;
                                        }

                                    }
                                    else
                                    {
                                        // The whole tree is flattened once so that
                                        // FindNonGhostParent can search it for both the old and
                                        // the new parent.
                                        List<SmartDocsMetaInfo> metaInfoLists = new List<SmartDocsMetaInfo>();
                                        SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(smartDocsFile.SmartDocsMetaInfo, ref metaInfoLists);

                                        if (!oldSectionMetaInfo.IsGhostLink)
                                        {
                                            // Ghost-link entries carry no link of their own. The
                                            // old link is removed against the ancestor that
                                            // FindNonGhostParent returns, and only when one is
                                            // found.
                                            SmartDocsMetaInfo nonGhostLinkOldParent = FindNonGhostParent(oldSectionParent, metaInfoLists, template);
                                            if (nonGhostLinkOldParent != null)
                                                RemoveWorkItemLink(smartDocsOldSection, oldSectionMetaInfo, nonGhostLinkOldParent);
                                        }

                                        // The same rule applies on the new side. A link is created
                                        // only for a non-ghost moved item that has a non-ghost
                                        // ancestor.
                                        if (!newMetaInfoItem.IsGhostLink)
                                        {
                                            SmartDocsMetaInfo nonGhostLinkNewParent = FindNonGhostParent(newSectionParent, metaInfoLists, template);
                                            if (nonGhostLinkNewParent != null)
                                                CreateLinkBetweenWorkItems(smartDocsNewSection, smartDocsMetaInfo, template, newMetaInfoItem, nonGhostLinkNewParent);
                                        }

                                        // The moved item and all its descendants are collected,
                                        // and their server elements are fetched in one call for
                                        // the sibling update below.
                                        List<SmartDocsMetaInfo> updatedMetaInfos = new List<SmartDocsMetaInfo>();
                                        SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(newMetaInfoItem, ref updatedMetaInfos);
                                        int[] metaIdArray = updatedMetaInfos.Select(o => o.Id).ToArray();
                                        var updatedServerElements = mPersistenceServer.ServerElements.Get(metaIdArray);

                                        updatedSiblings.Add(newMetaInfoItem);
                                        UpdateSiblingsMetaInfo(oldSectionParent, ref updatedSiblings);
                                        List<SmartDocsHierarchyLinks> updatedSmartDocsHierarchyLinks = new List<SmartDocsHierarchyLinks>();
                                        // This overload also gets the template, the fetched
                                        // elements and the flattened tree. It fills
                                        // updatedSmartDocsHierarchyLinks with hierarchy-link
                                        // changes for the moved subtree.
                                        UpdateSiblingsMetaInfo(newMetaInfoItem, ref updatedSiblings, true, template, updatedServerElements, metaInfoLists, updatedSmartDocsHierarchyLinks);
                                        if (updatedSmartDocsHierarchyLinks.Count > 0)
                                        {
                                            // Hierarchy links are applied against the new
                                            // section's file path, and only when the sibling
                                            // update produced any.
                                            PerformSmartDocsHierarchyLinksOperation(updatedSmartDocsHierarchyLinks, smartDocsNewSection.FilePath);

                                        }
                                        UpdateSiblingsMetaInfo(newSectionParent, ref updatedSiblings);

                                        status = true;

                                    }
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
            DebugLogger.LogEnd("SmartDocsRepository", "OutdentSectionIntoDocument");
            return status;
        }

        #endregion

        #region Move Item In List
        /// <summary>
        /// This methods help to move in List
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sourceIndex">It define from index List</param>
        /// <param name="targetIndex">It define to index of the list</param>
        public List<T> MoveItem<T>(List<T> list, int sourceIndex, int targetIndex)
        {
            // The list is changed in place and also returned. targetIndex refers to positions
            // after the removal. Example: [a,b,c] with source 0 and target 1 becomes [b,a,c]; with
            // target 5 the target is clamped to 2, giving [b,c,a]. A source out of range or a
            // negative target throws ArgumentOutOfRangeException.
            T itemSource = list[sourceIndex];
            list.RemoveAt(sourceIndex);
            if (targetIndex > list.Count)
                targetIndex = list.Count;
            list.Insert(targetIndex, itemSource);
            return list;
        }
        #endregion

        /// <summary>
        /// This function for loading colormappingxml from redis cache or xml file colorCodeMapping.xml
        /// </summary>
        public Dictionary<string, string> LoadColorCodeMappingXml()
        {
            DebugLogger.LogStart("SmartDocsRepository", "LoadColorCodeMappingXml");
            Dictionary<string, string> colorMappings = new Dictionary<string, string>();

            try
            {
                // The cached JSON dictionary is used whenever the key exists, so the XML file is
                // read only on a cache miss.
                if (RedisHelper.KeyExist(KEY_COLOR_CODE_MAPPING_XML))
                    colorMappings = JsonConvert.DeserializeObject<Dictionary<string, string>>(RedisHelper.LoadFromCache(KEY_COLOR_CODE_MAPPING_XML));
                else
                {
                    // This needs a current HTTP request. Without one, the exception is caught and
                    // an empty dictionary is returned.
                    string colorCodeMappingXmlPath = HttpContext.Current.Server.MapPath("~/App_Data/ColorCodeMapping.xml");
                    var document = new XmlDocument();
                    // With no resolver set, external DTDs or entities referenced by the file are
                    // not fetched while loading.
                    document.XmlResolver = null;
                    document.Load(colorCodeMappingXmlPath);

                    // Each WorkItemColor element gives one pair, from its wiName and wiColorCode
                    // attributes.
                    XmlNodeList workItemColorNodeList = document.GetElementsByTagName("WorkItemColor");

                    if (workItemColorNodeList.Count > 0)
                    {
                        foreach (XmlNode workItemColorNode in workItemColorNodeList)
                        {
                            XmlAttributeCollection attributeCollection = workItemColorNode.Attributes;
                            if (attributeCollection != null)
                            {
                                // A missing attribute makes GetNamedItem return null and .Value
                                // throw. The outer catch then ends the loop, returns the pairs
                                // read so far and skips the cache write.
                                string wiName = attributeCollection.GetNamedItem("wiName").Value;
                                string wiColorCode = attributeCollection.GetNamedItem("wiColorCode").Value;
                                // On duplicate names the first element wins. Entries with an empty
                                // name are ignored.
                                if (!colorMappings.ContainsKey(wiName) && !string.IsNullOrEmpty(wiName))
                                    colorMappings.Add(wiName, wiColorCode);
                            }
                        }
                    }

                    // Only a non-empty result is cached, so a file with no usable entries is
                    // re-read on every call. A cached result is served for twelve days, and file
                    // edits are not picked up before it expires.
                    if (colorMappings.Count > 0)
                    {
                        RedisHelper.SaveInCache(KEY_COLOR_CODE_MAPPING_XML, JsonConvert.SerializeObject(colorMappings), TimeSpan.FromDays(12));
                    }
                }
                
            }
            catch(Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("SmartDocsRepository", "LoadColorCodeMappingXml");
            return colorMappings;
        }

        

        #region "Private Functions"

        /// <summary>
        /// Serializes the whole SmartDocsFile as indented JSON in UTF-8. It checks the text into
        /// the secondary repository when isChangeProject is set, and into the primary one
        /// otherwise. It returns the repository's id, or 0 when anything throws.
        /// </summary>
        private int CheckInSmartDocsFile(SmartDocsFile smartDocsFile, string filepath, bool isChangeProject = false)
        {
            DebugLogger.LogStart("SmartDocsRepository", "CheckInSmartDocsFile");
            int id = 0;
            try
            {
                string documentData = JsonConvert.SerializeObject(smartDocsFile, Newtonsoft.Json.Formatting.Indented);
                // The stream lives only for the CheckInFile call and is disposed right after it
                // returns.
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(documentData)))
                {
                    if (isChangeProject)
                    {
                        id = mSecondaryResourceRepository.CheckInFile(filepath, stream, FileType.SmartDocs.ToString(), false);
                    }
                    else
                    {
                        id = mResourceRepository.CheckInFile(filepath, stream, FileType.SmartDocs.ToString(), false);
                    }

                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "CheckInSmartDocsFile");

            return id;
        }

        /// <summary>
        /// Writes template default values onto a server element's matching properties. Area-path
        /// and iteration-path values are resolved through the resource repository when an access
        /// token key is given. Properties missing from the element are skipped. Both path
        /// collections are created once per call and passed by ref to every lookup.
        /// </summary>
        private void SetTemplateDefaultProperties(IServerElement serverElement, SmartDocspropCollection propCollection, string accessTokenKey)
        {
            DebugLogger.LogStart("SmartDocsRepository", "SetTemplateDefaultProperties");
            if (serverElement != null && propCollection != null)
            {
                WrapperCollection<ISCNode> collectionAreaPath = new WrapperCollection<ISCNode>();
                WrapperCollection<ISCNode> collectionIterationPath = new WrapperCollection<ISCNode>();

                foreach (SmartDocsProp propItem in propCollection)
                {
                    // The try is per property, so one failing value is logged and the remaining
                    // properties are still applied.
                    try
                    {
                        if (serverElement.Properties.Contains(propItem.name))
                        {
                            var serverElemPropItem = serverElement.Properties[propItem.name];
                            if (serverElemPropItem != null)
                            {
                                // Path resolution happens only with a non-empty token. Without
                                // one, area and iteration paths fall through to the plain copy
                                // below.
                                if (!string.IsNullOrEmpty(accessTokenKey) && serverElemPropItem.ReferenceName == CONST_WI_FIELD_SYSTEM_AREA_PATH)
                                {
                                    string areaPath = mResourceRepository.GetAreaPath(propItem.value, accessTokenKey, ref collectionAreaPath);
                                    // When the area path cannot be resolved, the value is set only
                                    // if it equals the connected project name exactly
                                    // (case-sensitive). Otherwise the property keeps its current
                                    // value.
                                    if (string.IsNullOrEmpty(areaPath))
                                    {
                                        string projName = mPersistenceServer.GetConnectedProjectName("");
                                        if (!string.IsNullOrEmpty(projName))
                                        {
                                            if (string.Compare(projName, propItem.value, StringComparison.InvariantCulture) == 0)
                                            {
                                                serverElemPropItem.Value = projName;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        serverElemPropItem.Value = areaPath;
                                    }
                                }
                                else if (!string.IsNullOrEmpty(accessTokenKey) && serverElemPropItem.ReferenceName == "System.IterationPath")
                                {
                                    string iterationPath = mResourceRepository.GetIterationPath(propItem.value, accessTokenKey, ref collectionIterationPath);
                                    // An unresolved iteration path leaves the property unchanged
                                    // rather than writing the raw template value.
                                    if (!string.IsNullOrEmpty(iterationPath))
                                    {
                                        serverElemPropItem.Value = iterationPath;
                                    }
                                }
                                else
                                {
                                    // All other properties, and path properties when no token is
                                    // given, take the template value as it is.
                                    serverElemPropItem.Value = propItem.value;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                    }
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "SetTemplateDefaultProperties");
        }

        /// <summary>
        /// Copies every parent property onto the child property with the same reference name. The
        /// title is the only exception, so the child keeps its own title. Properties the child
        /// lacks are skipped.
        /// </summary>
        private void SetParentServerElemPropIntoChild(IServerElement childServerElement, IServerElement pServerElement)
        {
            DebugLogger.LogStart("SmartDocsRepository", "SetParentServerElemPropIntoChild");
            try
            {
                for (int k = 0; k < pServerElement.Properties.Count; k++)
                {
                    IServerElementProperty pProp = pServerElement.Properties[k];
                    if (childServerElement.Properties.Contains(pProp.ReferenceName))
                    {
                        var ppProp = childServerElement.Properties[pProp.ReferenceName];
                        // for not update system.title in the document
                        if ((ppProp != null) && (pProp != null) && (pProp.ReferenceName != CONST__WI_FIELD_SYSTEM_TITLE))
                        {
                            ppProp.Value = pProp.Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("SmartDocsRepository", "SetParentServerElemPropIntoChild");
            }
            DebugLogger.LogEnd("SmartDocsRepository", "SetParentServerElemPropIntoChild");
        }

        /// <summary>
        /// Copies only the properties named in propCollection, and only when both elements have
        /// them. An exception stops the copy at that point and leaves earlier values written.
        /// </summary>
        private void SetSelectedParentServerElemPropIntoChild(IServerElement childServerElement, IServerElement pServerElement, SmartDocDisplayPropsCollection propCollection)
        {

            try
            {
                foreach (SmartDocDisplayProps propItem in propCollection)
                {
                    if (childServerElement.Properties.Contains(propItem.Name) && pServerElement.Properties.Contains(propItem.Name))
                    {
                        var ppProp = childServerElement.Properties[propItem.Name];
                        var pProp = pServerElement.Properties[propItem.Name];
                        if ((ppProp != null) && (pProp != null))
                        {
                            ppProp.Value = pProp.Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }

        public void Dispose()
        {
        }


        #endregion


        /// <summary>
        /// Get the projectid from the access token in the request headers, or from the given
        /// key when there is no current request
        /// </summary>
        private string GetProjectIdFromAccessToken(string accessTokenKey)
        {
            // A current request always takes precedence. Its "tokenkey" header is used even when
            // it is missing, and then accessTokenKey is ignored and an empty string is returned.
            // accessTokenKey is used only outside a request. An empty key also yields an empty
            // string.
            DebugLogger.LogStart("SmartDocsRepository", "GetProjectIdFromAccessToken");
            string projId = string.Empty;
            try
            {
                string connectionKey = string.Empty;
                if (HttpContext.Current != null)
                {
                    connectionKey = HttpContext.Current.Request.Headers["tokenkey"];
                }
                else if (!string.IsNullOrEmpty(accessTokenKey))
                {
                    connectionKey = accessTokenKey;
                }

                if (!string.IsNullOrEmpty(connectionKey))
                {
                    projId = mPersistenceServer.ConnectedProjectId(connectionKey);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetProjectIdFromAccessToken");
            return projId;
        }

        #region Save as template section

        /// <summary>
        /// Builds the save-as-template section tree. It flattens the meta info and fetches all
        /// server elements at once, then prunes entries reported as deleted from the tree. Next it
        /// builds the root section from the root element's properties and description, then
        /// recurses into each child. It returns null when the root element is not found or anything
        /// throws. It may add a type to the caller's workItemTypes list.
        /// </summary>
        private SmartDocsSection GenerateSaveAsTemplateModelFromMetaInfo(SmartDocsFile smartDocsFile, List<string> workItemTypes, bool embedImages = true)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GenerateSaveAsTemplateModelFromMetaInfo");
            SmartDocsSection rootSection = null;
            try
            {
                List<SmartDocsMetaInfo> metaInfoLists = new List<SmartDocsMetaInfo>();
                SmartDocsMetaInfo rootMetaInfo = smartDocsFile.SmartDocsMetaInfo;
                SmartDocsTemplate template = smartDocsFile.Template;
                SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(rootMetaInfo, ref metaInfoLists);
                if (metaInfoLists.Count > 0)
                {
                    // Distinct ensures an id that appears several times in the tree is fetched
                    // only once.
                    var metaArray = metaInfoLists.Select(meta => meta.Id).Distinct().ToArray();
                    var serverElements = mPersistenceServer.ServerElements.Get(metaArray);

                    //Setting ServerElement root if exist
                    IServerElement rootServerElement = serverElements.ToList().Find(ele => ele != null && ele.Id == rootMetaInfo.Id) as IServerElement;

                    var deletedItemsList = GetDeletedItemsListFromMetaInfo(metaInfoLists, serverElements, template);
                    if (deletedItemsList != null && deletedItemsList.Count > 0)
                    {
                        SmartDocsMetaInfo item = null;
                        SmartDocsMetaInfo parentItem = null;
                        foreach (var sectionItem in deletedItemsList)
                        {
                            // parentItem holds the deleted entry itself and item holds its parent.
                            // The entry is removed from the parent's children and
                            // UpdateSiblingsMetaInfo runs on that parent. The change collection it
                            // fills is discarded.
                            parentItem = FindMetaInfoItem(sectionItem, rootMetaInfo);
                            if (parentItem != null)
                            {
                                item = FindParent(sectionItem, rootMetaInfo);
                                if (item != null)
                                {
                                    if (item.Children != null && item.Children.Count > 0)
                                    {
                                        item.Children.Remove(parentItem);
                                        SmartDocsMetaInfoCollection children = new SmartDocsMetaInfoCollection();
                                        UpdateSiblingsMetaInfo(item, ref children);
                                    }
                                }
                            }
                        }
                    }

                    bool isExist = false;
                    // This is built from the flattened list taken before pruning, so it still
                    // includes the deleted entries.
                    var metaInfoWithLinks = GetTestCaseDetailCollectionFromMetaInfosCollection(metaInfoLists);
                    if (rootServerElement != null)
                    {
                        string description = string.Empty;

                        if (workItemTypes != null && !workItemTypes.Contains(rootMetaInfo.Type))
                        {
                            workItemTypes.Add(rootServerElement.Type);
                        }

                        // The root's display props and numbering come from the template node
                        // matching the root's ParentTypePath. With no node, the properties
                        // collection stays empty.
                        SmartDocsTemplateDataItem templateDataItemRoot = GetChildrenHierarchy(rootMetaInfo.ParentTypePath, template, null, "");
                        WorkItemPropertiesCollection propertiesCollection = new WorkItemPropertiesCollection();
                        WorkItemPropertiesCollection linkedWorkitemsPropertiesCollection = new WorkItemPropertiesCollection();

                        if (templateDataItemRoot != null)
                        {
                            propertiesCollection = GetWorkItemProperties(rootServerElement, templateDataItemRoot.displayProps, embedImages, templateDataItemRoot.displayPropsNumbering, ref linkedWorkitemsPropertiesCollection, null, metaInfoWithLinks, null, null);
                        }
                        // A description found among the display props is used first. Otherwise the
                        // element's own Description is used.
                        for (int counter = 0; counter < propertiesCollection.Count; counter++)
                        {
                            WorkItemProperties properties = propertiesCollection[counter];
                            if (properties.ReferenceName == CONST_WORK_ITEMS_DESCRIPTION_REF_NAME)
                            {
                                isExist = true;
                                description = properties.PropertyValue;
                                break;
                            }
                        }
                        if (!isExist)
                        {
                            // Images are embedded only when the configuration state and the
                            // embedImages argument are both true. The non-short-circuit &
                            // evaluates both.
                            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.EmbedImages) & embedImages)
                            {
                                // A null or empty description is passed through unchanged. Only
                                // non-empty HTML goes through image extraction.
                                description = string.IsNullOrEmpty(rootServerElement.Description) ? rootServerElement.Description : ExtractAndReplaceImagePathFromHtmlString(rootServerElement.Description);
                            }
                            else
                            {
                                description = rootServerElement.Description;
                            }
                        }
                        // Diagram content is added to the properties before the section is
                        // created, so it ends up in the root section's Properties.
                        SetModuleContentIntoTemplate(rootMetaInfo, propertiesCollection);

                        rootSection = CreateSmartDocsSection(description, rootMetaInfo, rootServerElement, propertiesCollection);

                        foreach (var meta in rootMetaInfo.Children)
                        {
                            GenerateSmartDocsSectionHierarchy(meta, serverElements, rootSection, template, workItemTypes, embedImages, metaInfoWithLinks);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("SmartDocsRepository", "GenerateSaveAsTemplateModelFromMetaInfo");
            return rootSection;
        }
        

        /// <summary>
        /// Applies only when the root's RefName exactly equals the diagram reference constant. It
        /// then reads the item's content through a new MDRAssetDocs resource repository and appends
        /// it as one property whose name and reference name are that constant. Empty content adds
        /// nothing.
        /// </summary>
        private void SetModuleContentIntoTemplate(SmartDocsMetaInfo rootMetaInfo, WorkItemPropertiesCollection workItemPropertiesCollection)
        {

            if (!string.IsNullOrEmpty(rootMetaInfo.RefName) && String.Compare(rootMetaInfo.RefName, CONST_MR_DIAGRAM_REF, StringComparison.InvariantCulture) == 0)
            {
                var fileType = FileType.MDRAssetDocs.ToString();
                var resRepo = new ResourceRepository(mPersistenceServer, fileType);
                var mdrContent = GetScItemContent(rootMetaInfo.Id, resRepo, fileType);
                if (mdrContent.Length > 0)
                {
                    WorkItemProperties mdrProperty = new WorkItemProperties
                    {
                        PropertyName = CONST_MR_DIAGRAM_REF,
                        PropertyValue = mdrContent,
                        ReferenceName = CONST_MR_DIAGRAM_REF
                    };
                    workItemPropertiesCollection.Add(mdrProperty);
                }
            }
        }


        /// <summary>
        /// Takes position, hierarchy, type and link fields from the meta info, and title and
        /// revision from the server element. The description and properties are passed in by the
        /// caller.
        /// </summary>
        private static SmartDocsSection CreateSmartDocsSection(string description, SmartDocsMetaInfo rootMetaInfo, IServerElement rootServerElement, WorkItemPropertiesCollection workItemPropertiesCollection)
        {
            return new SmartDocsSection
            {
                Id = rootMetaInfo.Id,
                Description = description,
                Index = rootMetaInfo.Index,
                ParentPath = rootMetaInfo.ParentPath,
                Title = rootServerElement.Title,
                Type = rootMetaInfo.Type,
                IndentString = rootMetaInfo.IndentString,
                Level = rootMetaInfo.Level,
                ParentIndex = rootMetaInfo.ParentIndex,
                ParentTypePath = rootMetaInfo.ParentTypePath,
                LinkType = rootMetaInfo.LinkType,
                TypeGuid = rootMetaInfo.TypeGuid,
                Properties = workItemPropertiesCollection,
                RefName = rootMetaInfo.RefName,
                RevisionId = rootServerElement.Revision,
                IsGhostLink = rootMetaInfo.IsGhostLink
            };
        }

        #endregion

    }
}
