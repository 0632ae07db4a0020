/*
 * Turns a stored document model into a tree of display sections filled from live server elements,
 * reads that stored model back as JSON, and copies edited section values onto server elements. To
 * build a tree, GenerateVersionContentModelFromMetaInfo flattens the meta info tree, fetches the
 * matching elements in one call and builds the root section. It then hands the same element array,
 * work item type list, template and test case collection down to
 * GenerateVersionContentSectionHierarchy, which recurses through the children.
 * GenerateSmartDocsSectionHierarchy is a second recursive builder that also resolves descriptions
 * and can embed images. The isChangeProject flag switches reads to the secondary server and
 * repository. SetWorkItemValues and SetDisplayFieldsValue write values the other way, clearing
 * DateTime fields when the value is blank.
 */
using Aspose.Words;
using Aspose.Words.Fields;
using Aspose.Words.Lists;
using Azure.AI.OpenAI;
using System;
using System.IO;
using System.Linq;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using Newtonsoft.Json;
using System.Collections.Generic;
using torneTo.Web.Common.Interfaces;
using System.Xml.XPath;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Azure;
using System.Data;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// Smart docs repository class
    /// </summary>
    public partial class SmartDocsRepository : IDisposable, ISaveAsTemplateComponent, IVersionManagement, ICopyFile, IRollback, Web.Common.Interfaces.Mongo.IIndexableMongoMeta
    {
        /// <summary>
        /// This method should be called to create the serialized data model Object from the existing SmartDocsSection Binding Data
        /// </summary>
        /// <param name="smartDocsFile"></param>
        /// <returns></returns>
        private SmartDocsSection GenerateVersionContentModelFromMetaInfo(SmartDocsFile smartDocsFile, List<string> workItemTypes, string accessTokenKey, bool isChangeProject, IServerElementBase[] serverElementBases = null)
        {
            // Any exception inside the try is logged and swallowed. The caller gets null if the
            // failure happens before the root section is assigned, and otherwise gets the root as
            // far as it was built.
            DebugLogger.LogStart("SmartDocsRepository", "GenerateVersionContentModelFromMetaInfo");
            SmartDocsSection smartDocsSection = null;
            try
            {
                // The recursive helper fills this list through ref with the meta info nodes
                // reachable from the root. If it stays empty, nothing is built and the method
                // returns null.
                List<SmartDocsMetaInfo> smartDocsMetaInfos = new List<SmartDocsMetaInfo>();
                SmartDocsMetaInfo rootMetaInfo = smartDocsFile.SmartDocsMetaInfo;
                SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(rootMetaInfo, ref smartDocsMetaInfos);
                if (smartDocsMetaInfos.Count > 0)
                {
                    // Duplicate ids are requested only once, so an element that appears under two
                    // parents is fetched a single time; for example, ids 5, 7, 5 become 5, 7.
                    var serverElementIds = smartDocsMetaInfos.Select((meta) => { return meta.Id; }).Distinct().ToArray();
                    // Callers can pass elements they already fetched. The fetch runs only when
                    // none were supplied, and isChangeProject chooses the secondary persistence
                    // server instead of the primary one.
                    if (serverElementBases == null)
                    {
                         if(isChangeProject)
                        {
                            serverElementBases = mSecondaryPersistenceServer.ServerElements.Get(serverElementIds, true, true, true);
                        }
                        else
                        {
                            serverElementBases = mPersistenceServer.ServerElements.Get(serverElementIds, true, true, true);
                        } 
                    }
                    // Null entries in the fetched array are skipped. If the root id is not found,
                    // element is null and the method returns null without building any children.
                    var rootServerElement = serverElementBases.ToList().Find(ele => ele != null && ele.Id == rootMetaInfo.Id);
                    var element = rootServerElement as IServerElement;
                    // This collection is built once from every collected meta info node and shared
                    // by all recursive calls, so children do not rebuild it.
                    TestCaseDetailedCollection testCaseDetailedCollection = GetTestCaseDetailCollectionFromMetaInfosCollection(smartDocsMetaInfos);
                    if (element != null)
                    {
                        string description = element.Description;
                        // workItemTypes is shared across the whole tree and collects each element
                        // type once; a null list turns this bookkeeping off.
                        if (workItemTypes != null && !workItemTypes.Contains(element.Type))
                        {
                            workItemTypes.Add(element.Type);
                        }
                        // The template entry for the root is found by its type path and TypeGuid.
                        // When there is none, workItemProperties stays an empty collection.
                        SmartDocsTemplateDataItem dataitem = GetChildrenHierarchy(rootMetaInfo.ParentTypePath, smartDocsFile.Template, null, rootMetaInfo.TypeGuid);
                        WorkItemPropertiesCollection workItemProperties = new WorkItemPropertiesCollection();
                        WorkItemPropertiesCollection systemTagFields = new WorkItemPropertiesCollection();
                        if (dataitem != null)
                        {
                            workItemProperties = GetWorkItemProperties(element, dataitem.displayProps, false, dataitem.displayPropsNumbering, ref systemTagFields, null, testCaseDetailedCollection);
                        }
                        string projectId = string.Empty;
                        // Both settings are read from the primary server even when isChangeProject
                        // is set. If a key holds null, ToString throws, and the outer catch makes
                        // the method return null.
                        var projectIdkey = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                        var projectName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                        ConfigureParameterField configureProjectIdField = new ConfigureParameterField();
                        // With isChangeProject set, projectId stays empty and the configure field
                        // keeps its freshly constructed state. The empty projectId is also what
                        // every child call receives.
                        if (!isChangeProject)
                        {
                             projectId = GetProjectIdFromAccessToken(accessTokenKey);
                            configureProjectIdField = BalCommonUtility.GetConfigureParamProjectField(projectId, projectIdkey, projectName);
                        }
                        PropertyPair wiConfigureValuePair = null;
                        if (configureProjectIdField != null && configureProjectIdField.ConfigureFieldRefName != null)
                        {
                            // The configured field is looked up on the root element, and its
                            // OriginalValue is stored as text under the field's reference name so
                            // the section carries it.
                            IServerElementProperty workItemConfigureProperty = rootServerElement.Properties[configureProjectIdField.ConfigureFieldRefName];
                            if (workItemConfigureProperty != null)
                            {
                                wiConfigureValuePair = new PropertyPair() { Name = configureProjectIdField.ConfigureFieldRefName, Value = workItemConfigureProperty.OriginalValue.ToString() };
                            }
                        }

                        // The stored meta info flag is the starting value. If it is false, a
                        // case-insensitive match between the template entry's wiType and the
                        // element's type turns it on; for example, "Bug" and "bug" both lower to
                        // "bug" and match.
                        bool isWorkItemTypeExistsInTemplate = rootMetaInfo.WorkItemTypeExistInTemplate;

                        if (dataitem != null && !String.IsNullOrEmpty(dataitem.wiType) && !rootMetaInfo.WorkItemTypeExistInTemplate)
                        {
                            if (String.Compare(dataitem.wiType.ToLower(), element.Type.ToLower(), StringComparison.CurrentCulture) == 0)
                            {
                                isWorkItemTypeExistsInTemplate = true;
                            }
                        }

                        // Layout fields are copied from the meta info and content fields from the
                        // live element. When the type does not match the template, the title
                        // becomes the fixed not-in-template message and Properties is null.
                        smartDocsSection = new SmartDocsSection
                        {
                            UniqueId = rootMetaInfo.UniqueId,
                            Id = rootMetaInfo.Id,
                            Description = description,
                            Index = rootMetaInfo.Index,
                            ParentPath = rootMetaInfo.ParentPath,
                            Title = isWorkItemTypeExistsInTemplate ? element.Title : CONST_WORKITEM_NOT_EXIST_IN_META_TEMPLATE_MSG,
                            Type = rootMetaInfo.Type,
                            IndentString = rootMetaInfo.IndentString,
                            Level = rootMetaInfo.Level,
                            ParentIndex = rootMetaInfo.ParentIndex,
                            ParentTypePath = rootMetaInfo.ParentTypePath,
                            LinkType = rootMetaInfo.LinkType,
                            HeadingLevelClass = GetHeadingLevelClassName(rootMetaInfo.Level),
                            IsReadOnly = true,
                            Properties = isWorkItemTypeExistsInTemplate ? workItemProperties : null,
                            RefName = (rootMetaInfo.RefName),
                            TypeGuid = rootMetaInfo.TypeGuid,
                            ParentId = rootMetaInfo.ParentId,
                            RevisionId = element.Revision,
                            IsWiTypeChange = (rootMetaInfo.IsWiTypeChange),
                            IsWiTypeChangeExistInTemplate = (rootMetaInfo.WorkItemTypeExistInTemplate),
                            WiConfigureValuePair = wiConfigureValuePair

                        };
                        // Each child is attached under this section by the recursive call. All
                        // children reuse the element array fetched above, so no further server
                        // fetch happens.
                        if (rootMetaInfo.Children != null && rootMetaInfo.Children.Count > 0)
                        {
                            foreach (var child in rootMetaInfo.Children)
                            {
                                GenerateVersionContentSectionHierarchy(child, serverElementBases, smartDocsSection, workItemTypes, smartDocsFile.Template, testCaseDetailedCollection,projectId, isChangeProject);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GenerateSaveAsTemplateModelFromMetaInfo");
            return smartDocsSection;
        }


        /// <summary>
        /// This method generates the SmartDocs File Model Structure From the Persistence File
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private SmartDocsFile GetSmartDocFileModel(string filePath, bool isChangeProject = false)
        {
            // This is a variant of GetSmartDocFile that catches and logs any read or
            // deserialization error and returns null instead of throwing.
            DebugLogger.LogStart("SmartDocsRepository", "GetSmartDocFileModel");
            SmartDocsFile smartDocsFile = null;
            try
            {
                // The secondary repository is used only for a change of project. If the chosen
                // repository is not set, the result is null.
                if(isChangeProject)
                {
                    if (mSecondaryResourceRepository != null)
                    {
                        smartDocsFile = GetSmartDocFileFromRepository(filePath, smartDocsFile, mSecondaryResourceRepository);
                    }
                }
                else
                {
                    if (mResourceRepository != null)
                    {
                        smartDocsFile = GetSmartDocFileFromRepository(filePath, smartDocsFile, mResourceRepository);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetSmartDocFileModel");
            return smartDocsFile;
        }

        /// <summary>
        /// This method generates the SmartDocs File Model Structure From the Persistence File
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public SmartDocsFile GetSmartDocFile(string filePath, bool isChangeProject = false)
        {
            // Unlike GetSmartDocFileModel, this has no try/catch, so read and JSON errors reach
            // the caller.
            DebugLogger.LogStart("SmartDocsRepository", "GetSmartDocFile");
            DebugLogger.LogInfo("filePath: " + filePath);
            SmartDocsFile smartDocsFile = null;
            if (isChangeProject)
            {
                if (mSecondaryResourceRepository != null)
                {
                    smartDocsFile = GetSmartDocFileFromRepository(filePath, smartDocsFile, mSecondaryResourceRepository);
                }
            }
            else
            {
                if (mResourceRepository != null)
                {
                    smartDocsFile = GetSmartDocFileFromRepository(filePath, smartDocsFile, mResourceRepository);
                }
            }

            // A missing file or missing meta info is only logged. The value is still returned, so
            // callers must check it for null themselves.
            if (smartDocsFile == null || smartDocsFile.SmartDocsMetaInfo == null)
            {
                DebugLogger.LogDebug("smartDocsFile or SmartDocsMetaInfo is null");
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetSmartDocFile");
            return smartDocsFile;
        }

        /// <summary>
        /// If the stream is null or the content is empty, the smartDocsFile argument is returned
        /// unchanged; both callers pass null, so they receive null in that case.
        /// </summary>
        private SmartDocsFile GetSmartDocFileFromRepository(string filePath, SmartDocsFile smartDocsFile, ResourceRepository resourceRepository)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetSmartDocFileModel");
            String data = string.Empty;
            // The file is requested as the SmartDocs file type. The whole stream is read into one
            // string, and both the reader and the stream are disposed before deserialization.
            using (var contentStream = resourceRepository.GetFile(filePath, FileType.SmartDocs.ToString(), false))
            {
                if (contentStream != null)
                {
                    using (StreamReader reader = new StreamReader(contentStream))
                    {
                        data = reader.ReadToEnd();
                    }
                }
            }
            if (!String.IsNullOrEmpty(data))
            {
                // The JSON text is mapped onto SmartDocsFile by Newtonsoft. Invalid JSON throws
                // here.
                smartDocsFile = JsonConvert.DeserializeObject<SmartDocsFile>(data);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetSmartDocFileModel");
            return smartDocsFile;
        }

        /// <summary>
        /// This method is used to create the SmartDocs Section Object
        /// </summary>
        /// <param name="smartDocsMetaInfos"></param>
        /// <param name="serverElementBases"></param>
        /// <param name="section"></param>
        /// <param name="embedImages"></param>
        /// <param name="testCaseDetailedCollection"></param>
        /// <returns></returns>
        private SmartDocsSection GenerateSmartDocsSectionHierarchy(SmartDocsMetaInfo smartDocsMetaInfos, IServerElementBase[] serverElementBases, SmartDocsSection section, SmartDocsTemplate smartDocsTemplate, List<string> workItemTypes, bool embedImages = true, TestCaseDetailedCollection testCaseDetailedCollection = null)
        {
            // This returns the parent section passed in, not the new one; the new section is only
            // reachable through parent.Childrens. With a null parent, the built section is not
            // reachable from the return value, although its children are still built under it.
            DebugLogger.LogStart("SmartDocsRepository", "GenerateSmartDocsSectionHierarchy");
            try
            {
                // If the array is empty, nothing is built. A null array makes Count() throw, and
                // that exception is logged by the catch.
                if (smartDocsMetaInfos != null && serverElementBases.Count() > 0)
                {
                    // If no element has this node's id, the node and its whole subtree are left
                    // out of the tree.
                    var serverElement = serverElementBases.ToList().Find(ele => ele != null && ele.Id == smartDocsMetaInfos.Id) as IServerElement;
                    if (serverElement != null)
                    {
                        string description = string.Empty;
                        bool isDescriptionExistInTemplate = false;
                        // Here the template entry is looked up with an empty TypeGuid, unlike the
                        // version-content builders, which pass the node's TypeGuid.
                        SmartDocsTemplateDataItem dataitem = GetChildrenHierarchy(smartDocsMetaInfos.ParentTypePath, smartDocsTemplate, null, "");
                        WorkItemPropertiesCollection workItemProperties = new WorkItemPropertiesCollection();
                        WorkItemPropertiesCollection systemTagFields = new WorkItemPropertiesCollection();
                        if (dataitem != null)
                        {
                            workItemProperties = GetWorkItemProperties(serverElement, dataitem.displayProps, embedImages, dataitem.displayPropsNumbering, ref systemTagFields, null, testCaseDetailedCollection);
                        }

                        //description tag from the template
                        for (int i = 0; i < workItemProperties.Count; i++)
                        {
                            WorkItemProperties property = workItemProperties[i];
                            if (property.ReferenceName == CONST_WORK_ITEMS_DESCRIPTION_REF_NAME)
                            {
                                isDescriptionExistInTemplate = true;
                                description = property.PropertyValue;
                                break;
                            }
                        }
                        if (!isDescriptionExistInTemplate)
                        {
                            // The single & evaluates both operands, so the configuration lookup
                            // runs even when embedImages is false. Image processing happens only
                            // when both are true.
                            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.EmbedImages) & embedImages)
                            {
                                // A null or empty description is passed through as it is. Only
                                // non-empty HTML is sent through the image path extraction.
                                description = string.IsNullOrEmpty(serverElement.Description) ? serverElement.Description : ExtractAndReplaceImagePathFromHtmlString(serverElement.Description);
                            }

                            else
                            {
                                description = serverElement.Description;
                            }
                        }

                        // This runs before the section is created, so any change it makes to
                        // workItemProperties is already present when CreateSmartDocsSection builds
                        // the section.
                        SetModuleContentIntoTemplate(smartDocsMetaInfos, workItemProperties);
                        SmartDocsSection section1 = CreateSmartDocsSection(description, smartDocsMetaInfos, serverElement, workItemProperties);
                        if (workItemTypes != null && !workItemTypes.Contains(smartDocsMetaInfos.Type))
                        {
                            workItemTypes.Add(serverElement.Type);
                        }
                        if (section != null)
                        {
                            // The child collection is created lazily on the first child, so a
                            // section with no children keeps Childrens null.
                            if (section.Childrens == null)
                            {
                                section.Childrens = new SmartDocsSectionCollection();
                            }
                            section.Childrens.Add(section1);
                        }
                        // The recursion passes the new section as the parent, so grandchildren
                        // attach under it. It also passes the same shared arguments on.
                        if (smartDocsMetaInfos.Children != null && smartDocsMetaInfos.Children.Count > 0)
                        {
                            foreach (var child in smartDocsMetaInfos.Children)
                            {
                                GenerateSmartDocsSectionHierarchy(child, serverElementBases, section1, smartDocsTemplate, workItemTypes, embedImages, testCaseDetailedCollection);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GenerateSmartDocsSectionHierarchy");
            return section;
        }

        private SmartDocsSection GenerateVersionContentSectionHierarchy(SmartDocsMetaInfo smartDocsMetaInfos, IServerElementBase[] serverElementBases, SmartDocsSection section, List<string> workItemTypes, SmartDocsTemplate template, TestCaseDetailedCollection testCaseDetailedCollection, string projectId, bool isChangeProject = false)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GenerateSmartDocsSectionHierarchy");
            try
            {
                // These settings are read again on every recursive call. A missing key throws, and
                // the catch then skips this node and its subtree.
                var projectIdkey = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                var projectName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                ConfigureParameterField configureProjectIdField = new ConfigureParameterField();
                // The projectId given by the root is reused for every node. For a change of
                // project, the configure field keeps its default state, as it does at the root.
                if (!isChangeProject)
                {
                    configureProjectIdField = BalCommonUtility.GetConfigureParamProjectField(projectId, projectIdkey, projectName);
                }
                PropertyPair wiConfigureValuePair = null;
                if (smartDocsMetaInfos != null && serverElementBases.Count() > 0)
                {
                    // A node whose element is not in the prefetched array is skipped together with
                    // all of its descendants.
                    var serverElement = serverElementBases.ToList().Find(ele => ele != null && ele.Id == smartDocsMetaInfos.Id) as IServerElement;
                    if (serverElement != null)
                    {
                        // The configured project field's original value is captured per node, the
                        // same way as for the root.
                        if (configureProjectIdField != null && configureProjectIdField.ConfigureFieldRefName != null)
                        {
                            IServerElementProperty workItemConfigureProperty = serverElement.Properties[configureProjectIdField.ConfigureFieldRefName];
                            if (workItemConfigureProperty != null)
                            {
                                wiConfigureValuePair = new PropertyPair() { Name = configureProjectIdField.ConfigureFieldRefName, Value = workItemConfigureProperty.OriginalValue.ToString() };
                            }
                        }


                        SmartDocsTemplateDataItem dataitem = GetChildrenHierarchy(smartDocsMetaInfos.ParentTypePath, template, null, smartDocsMetaInfos.TypeGuid);
                        WorkItemPropertiesCollection workItemProperties = new WorkItemPropertiesCollection();
                        WorkItemPropertiesCollection systemTagFields = new WorkItemPropertiesCollection();
                        bool isWorkItemTypeExistsInTemplate = smartDocsMetaInfos.WorkItemTypeExistInTemplate;
                        // Unlike the root, properties are fetched only when the stored flag is
                        // set. A node that qualifies only through the wiType match gets an empty
                        // property collection, not null.
                        if (dataitem != null && smartDocsMetaInfos.WorkItemTypeExistInTemplate)
                        {
                            workItemProperties = GetWorkItemProperties(serverElement, dataitem.displayProps, false, dataitem.displayPropsNumbering, ref systemTagFields, null, testCaseDetailedCollection);
                        }
                        else if (dataitem != null && !String.IsNullOrEmpty(dataitem.wiType) && !smartDocsMetaInfos.WorkItemTypeExistInTemplate)
                        {
                            // Both types are lowered before comparison, so only spelling matters,
                            // not case.
                            if (String.Compare(dataitem.wiType.ToLower(), serverElement.Type.ToLower(), StringComparison.CurrentCulture) == 0)
                            {
                                isWorkItemTypeExistsInTemplate = true;
                            }
                        }

                        // When the type is not in the template, the description is blanked as well
                        // as the title and properties.
                        var description = isWorkItemTypeExistsInTemplate ? serverElement.Description : String.Empty;
                        var section1 = new SmartDocsSection
                        {
                            UniqueId = smartDocsMetaInfos.UniqueId,
                            Description = description,
                            Index = smartDocsMetaInfos.Index,
                            Title = isWorkItemTypeExistsInTemplate ? serverElement.Title : CONST_WORKITEM_NOT_EXIST_IN_META_TEMPLATE_MSG,
                            Type = smartDocsMetaInfos.Type,
                            IndentString = smartDocsMetaInfos.IndentString,
                            Level = smartDocsMetaInfos.Level,
                            ParentIndex = smartDocsMetaInfos.ParentIndex,
                            ParentTypePath = smartDocsMetaInfos.ParentTypePath,
                            LinkType = smartDocsMetaInfos.LinkType,
                            Id = smartDocsMetaInfos.Id,
                            ParentPath = smartDocsMetaInfos.ParentPath,
                            HeadingLevelClass = GetHeadingLevelClassName(smartDocsMetaInfos.Level),
                            IsReadOnly = true,
                            Properties = isWorkItemTypeExistsInTemplate ? workItemProperties : null,
                            RefName = (smartDocsMetaInfos.RefName),
                            TypeGuid = smartDocsMetaInfos.TypeGuid,
                            ParentId = smartDocsMetaInfos.ParentId,
                            RevisionId = serverElement.Revision,
                            IsWiTypeChange = (smartDocsMetaInfos.IsWiTypeChange),
                            IsWiTypeChangeExistInTemplate = (smartDocsMetaInfos.WorkItemTypeExistInTemplate),
                            WiConfigureValuePair = wiConfigureValuePair

                        };
                        // The element's type, not the meta info type, is what is checked and added
                        // here.
                        if (workItemTypes != null && !workItemTypes.Contains(serverElement.Type))
                        {
                            workItemTypes.Add(serverElement.Type);
                        }
                        if (section != null)
                        {
                            if (section.Childrens == null)
                            {
                                section.Childrens = new SmartDocsSectionCollection();
                            }
                            section.Childrens.Add(section1);
                        }
                        if (smartDocsMetaInfos.Children != null && smartDocsMetaInfos.Children.Count > 0)
                        {
                            foreach (var child in smartDocsMetaInfos.Children)
                            {
                                GenerateVersionContentSectionHierarchy(child, serverElementBases, section1, workItemTypes, template, testCaseDetailedCollection,projectId,isChangeProject);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GenerateSmartDocsSectionHierarchy");
            // As in the other builder, the parent is returned. The new section is reachable only
            // through its Childrens.
            return section;
        }

        /// <summary>
        /// Gets the Smart Docs File model based on the version
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        private SmartDocsFile GetPreviousSmartDocFileModel(string filePath, string version)
        {
            // This reads the given version from the primary repository only. It returns null when
            // that repository is unset or the content is empty, and read or JSON errors propagate.
            DebugLogger.LogStart("SmartDocsRepository", "GetPreviousSmartDocFileModel");
            SmartDocsFile smartDocsFile = null;
            if (mResourceRepository != null)
            {
                String data = string.Empty;
                using (var contentStream = mResourceRepository.GetPreviousVersionFile(filePath, FileType.SmartDocs.ToString(), false, version))
                {
                    if (contentStream != null)
                    {
                        using (StreamReader reader = new StreamReader(contentStream))
                        {
                            data = reader.ReadToEnd();
                        }
                    }
                }
                if (!String.IsNullOrEmpty(data))
                {
                    smartDocsFile = JsonConvert.DeserializeObject<SmartDocsFile>(data);
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetPreviousSmartDocFileModel");
            return smartDocsFile;
        }

        /// <summary>
        /// This generic form takes the file type and repository as arguments, so it can load
        /// previous versions of other models.
        /// </summary>
        private T GetPreviousSmartDocFileModel<T>(string filePath, string version, string fileType, ResourceRepository repository)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetPreviousSmartDocFileModel");
            // The result starts as a default-constructed instance, so empty content yields an
            // empty T rather than null. T must have a public parameterless constructor, or this
            // call throws.
            T returnModel = Activator.CreateInstance<T>();
            if (mResourceRepository != null)
            {
                String data = string.Empty;
                using (var contentStream = repository.GetPreviousVersionFile(filePath, fileType, false, version))
                {
                    if (contentStream != null)
                    {
                        using (StreamReader reader = new StreamReader(contentStream))
                        {
                            data = reader.ReadToEnd();
                        }
                    }
                }
                if (!String.IsNullOrEmpty(data))
                {
                    // The data is deserialized into T only when content was read; otherwise the
                    // default instance from above is returned.
                    returnModel = JsonConvert.DeserializeObject<T>(data);
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetPreviousSmartDocFileModel");
            return returnModel;
        }




        /// <summary>
        /// Create Smart Docs Meta Info
        /// </summary>
        /// <param name="smartDocsMetaInfos"></param>
        /// <param name="childSection"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        static SmartDocsMetaInfo CreateSmartDocsMetaInfo(SmartDocsMetaInfo smartDocsMetaInfos, SmartDocsSection childSection, int id)
        {
            // A new meta node is made for a child section under the given parent meta node. It
            // gets a fresh random UniqueId, and Children is null, so the caller must fill it in.
            // ParentPath adds the parent's id to the parent's path: a parent with Id 12 and no
            // path gives "/12", and a parent with path "/3" and Id 12 gives "/3/12".
            return new SmartDocsMetaInfo
            {
                UniqueId = Guid.NewGuid().ToString(),
                Id = id,
                LinkType = childSection.LinkType,
                IndentString = childSection.IndentString,
                Index = childSection.Index,
                Level = childSection.Level,
                ParentId = smartDocsMetaInfos.Id,
                ParentPath = string.IsNullOrEmpty(smartDocsMetaInfos.ParentPath) ? "/" + smartDocsMetaInfos.Id.ToString() : (smartDocsMetaInfos.ParentPath + "/" + smartDocsMetaInfos.Id.ToString()),
                Children = null,
                ParentIndex = childSection.ParentIndex,
                ParentTypePath = childSection.ParentTypePath,
                Type = childSection.Type,
                TypeGuid = childSection.TypeGuid,
                RefName = (childSection.RefName),
                IsGhostLink = childSection.IsGhostLink
            };
        }
        /// <summary>
        /// Set WorkItem Values
        /// </summary>
        /// <param name="childSection"></param>
        /// <param name="template"></param>
        /// <param name="loadColorCodeMappingXml"></param>
        /// <param name="childServerElement"></param>
        /// <param name="workitemTypes"></param>
        private void SetWorkItemValues(SmartDocsSection childSection, SmartDocsTemplate template, Dictionary<string, string> loadColorCodeMappingXml, IServerElement childServerElement, ICollection<string> workitemTypes)
        {
            // The title is copied first and unconditionally, so it is applied even when there is
            // no template or no matching entry.
            childServerElement.Title = childSection.Title;
            SmartDocsTemplateDataItem datitem = null;
            if (template != null)
            {
                // The template entry is found by the section's type path and TypeGuid, with the
                // color code mapping and workitemTypes also passed to the lookup.
                datitem = GetChildrenHierarchy(childSection.ParentTypePath, template, loadColorCodeMappingXml, childSection.TypeGuid, workitemTypes);
            }
            if (datitem != null && datitem.props != null && datitem.props.Count > 0)
            {
                // One try surrounds the whole loop, so the first failing property stops the
                // assignment of every property after it.
                try
                {
                    foreach (SmartDocsProp property in datitem.props)
                    {
                        // Template properties are matched by name, and names the element does not
                        // have are skipped.
                        if (childServerElement.Properties.Contains(property.name))
                        {
                            IServerElementProperty serverElementPropertyWIT = childServerElement.Properties[property.name];
                            if (serverElementPropertyWIT != null)
                            {
                                // A blank value for a DateTime field clears it to null rather than
                                // assigning the blank text. Every other value is assigned as it
                                // stands.
                                if (serverElementPropertyWIT.FieldType == "DateTime" && string.IsNullOrWhiteSpace(property.value))
                                {
                                    serverElementPropertyWIT.Value = null;
                                }
                                else
                                {
                                    serverElementPropertyWIT.Value = property.value;
                                }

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




        /// <summary>
        /// Set Display Fields values
        /// </summary>
        /// <param name="childSection"></param>
        /// <param name="childServerElement"></param>
        /// <param name="oldServerElement"></param>
        private void SetDisplayFieldsValue(SmartDocsSection childSection, IServerElement childServerElement, IServerElementBase oldServerElement = null, ICollection<IServerElementProperty> invalidProperties = null, bool skipStateFieldValFromUpdate = false)
        {


            // Nothing is written when the section has no properties. The admin-panel read-only
            // list is fetched once per call, and only when there is something to write.
            if (childSection.Properties != null && childSection.Properties.Count > 0)
            {
                Feature readOnlyFieldsFromAdminPanel = CommonUtility.GetReadOnlyFieldsFromAdminPanelReadOnlySection(mPersistenceServer.ServerSettings.Settings["collectionId"] as String);
                foreach (WorkItemProperties property in childSection.Properties)
                {
                    // Each property has its own try, so a failure on one is logged and the
                    // remaining properties are still written.
                    try
                    {


                        // Diagram references and read-only properties are never written back.
                        // State and area path are skipped only when the caller sets
                        // skipStateFieldValFromUpdate.
                        if (property.PropertyName == CONST_MR_DIAGRAM_REF || property.ReferenceName == CONST_MR_DIAGRAM_REF || property.IsReadOnly ||
    (skipStateFieldValFromUpdate && property.ReferenceName == CONST_WI_FIELD_SYSTEM_STATE) || (skipStateFieldValFromUpdate && property.ReferenceName == CONST_WI_FIELD_SYSTEM_AREA_PATH))
                        {
                            DebugLogger.LogInfo("SetDisplayFieldsValue Continue : old WorkItemId = " + oldServerElement?.Id.ToString() + " Property Name = " + property.ReferenceName);
                            continue;
                        }

                        // Properties that have a reference name are matched by it. Those without
                        // one fall through to the PropertyName branch below.
                        if (!String.IsNullOrEmpty(property.ReferenceName))
                        {
                            if (childServerElement.Properties.Contains(property.ReferenceName))
                            {
                                IServerElementProperty serverElementProperty = childServerElement.Properties[property.ReferenceName];

                                // Fields in the admin panel's read-only section are left
                                // untouched, and so are fields the element reports as not
                                // editable.
                                if (!IsFieldExistsInReadOnlySectionFromAdminPanel(serverElementProperty, childServerElement, readOnlyFieldsFromAdminPanel))
                                {
                                    if (!serverElementProperty.IsEditable)
                                    {
                                        DebugLogger.LogInfo("SetDisplayFieldsValue Continue : new WorkItemId = " + childServerElement.Id.ToString() + " Property Name = " + property.ReferenceName + "Is not editable");
                                        continue;
                                    }

                                    if (serverElementProperty != null)
                                    {
                                        // Elements of the test case type go to a dedicated setter,
                                        // which also gets the old element. The type comparison is
                                        // culture-aware and case-sensitive.
                                        if (String.Compare(childServerElement.Type, CONST_TEST_CASE_TYPE, StringComparison.CurrentCulture) == 0)
                                        {
                                            SetDisplayPropertiesOfTestCaseWorkitem(childSection, serverElementProperty, property, childServerElement, oldServerElement);
                                        }
                                        else
                                        {
                                            DebugLogger.LogInfo("SetDisplayFieldsValue value : serverElementProperty.Value = " + serverElementProperty.Value?.ToString() + "property.PropertyValue =  " + property.PropertyValue + " serverElementProperty.IsEditable " + serverElementProperty.IsEditable.ToString());
                                            // A blank value for a DateTime field clears it to null
                                            // instead of writing the blank string.
                                            if (serverElementProperty.FieldType == "DateTime" && string.IsNullOrWhiteSpace(property.PropertyValue))
                                            {
                                                serverElementProperty.Value = null;
                                            }
                                            else
                                            {
                                                serverElementProperty.Value = property.PropertyValue;
                                            }


                                        }
                                    }
                                }
                            }
                        }
                        else if (!String.IsNullOrEmpty(property.PropertyName) && childServerElement.Properties.Contains(property.PropertyName))
                        {
                            // This branch matches by display name for properties that have no
                            // reference name. It applies no editability or admin read-only check
                            // before writing.
                            IServerElementProperty systemTagFieldProperty = childServerElement.Properties[property.PropertyName];
                            if (systemTagFieldProperty != null)
                            {
                                // The same DateTime rule applies: a blank value clears the field
                                // to null.
                                if (systemTagFieldProperty.FieldType == "DateTime" && string.IsNullOrWhiteSpace(property.PropertyValue))
                                {
                                    systemTagFieldProperty.Value = null;
                                }
                                else
                                {
                                    systemTagFieldProperty.Value = property.PropertyValue;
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
        }

    }
}
