/*
 * Handles follow-up work for smart document files: removing indexed Mongo metadata for documents
 * whose link modules hold no links, finishing a file after it is added or copied, and resolving
 * area and iteration paths for work items and templates. AfterAddFile takes one of two paths. With
 * no new path and a non-empty flat meta list, it opens the first listed server element, applies
 * template defaults and best-fit paths, then saves it. Otherwise it gives the copy a new document
 * GUID, rewrites each version's content and checks the copy in. Best-fit resolution runs
 * SetBestFitAreaAndIterationPath, then the Set and GetBestFit helpers, then mResourceRepository,
 * which receives node collections by ref. Those same collections then drive
 * UpdateTemplateProperties across the template tree before UpdateSmartDocsFile checks the template
 * in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MongoDB.Bson;
using Newtonsoft.Json;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Mongo;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation.Mongo;

namespace torneTo.BAL.Repositories
{
    public partial class SmartDocsRepository : IDisposable, ISaveAsTemplateComponent, IVersionManagement, ICopyFile, IRollback, IIndexableMongoMeta
    {
        #region Templates

        #region _Workitem repository Related methods
        /// <summary>
        /// Finds live meta files in the given projects whose LinkModules is set but carries no
        /// actual links, and deletes their indexable Mongo meta. The result starts as Success and
        /// is only replaced by the delete call, so an exception anywhere in the body is logged and
        /// Success is still returned.
        /// </summary>
        public OperationResult BeforeBackwardCompatibilityHandling(List<Guid> projectIds)
        {
            DebugLogger.LogStart("SmartDocsRepository", "BeforeBackwardCompatibilityHandling");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            try
            {
                List<string> mandatoryFields = new List<string>();
                List<Guid> fileIds = new List<Guid>();
                // The search list alternates conditions and AND connectors, so the query reads
                // projectId IN projectIds AND isDeleted == false AND LinkModules != null; adding a
                // condition needs its own SearchOperator before it.
                List<ISearchPart> params_list = new List<ISearchPart>();
                params_list.Add(new SearchParam()
                {
                    Name = "projectId",
                    Operator = OperatorInParam.IN,
                    Value = projectIds,
                    TypeofValue = typeof(List<Guid>)
                });
                params_list.Add(new SearchOperator()
                {
                    OperatorBtwClauses = OperatorBtwClause.AND
                });
                params_list.Add(new SearchParam()
                {
                    Name = "isDeleted",
                    Value = false,
                    Operator = OperatorInParam.EQUAL_TO,
                    TypeofValue = typeof(bool)
                });
                params_list.Add(new SearchOperator()
                {
                    OperatorBtwClauses = OperatorBtwClause.AND
                });
                // Comparing against BsonNull.Value excludes documents where LinkModules is stored
                // as null, so every document returned has a LinkModules object.
                params_list.Add(new SearchParam()
                {
                    Name = "metaModel.LinkModules",
                    Value = BsonNull.Value,
                    Operator = OperatorInParam.NOT_EQUAL,
                    TypeofValue = typeof(BsonNull)
                });
                var documentsToChange = MongoSearchHelper.FindMetaFiles<MetaFile<SmartDocsFile>>
                    ("SmartDocsMetaFiles", params_list, mandatoryFields);
                // A file is collected when its ModuleList is null or empty, or when no module has
                // any LinkInfo entry. For example, two modules with zero LinkInfo each are
                // collected, while one module holding three LinkInfo entries causes the file to be
                // skipped.
                foreach (var documentToChange in documentsToChange)
                {
                    //Get document where Linkmodules object have object with blank contents.
                    if (documentToChange.MetaModel.LinkModules.ModuleList != null)
                    {
                        if (documentToChange.MetaModel.LinkModules.ModuleList.Any(m => m.LinkInfo.Count > 0))
                        {
                            continue;
                        }
                    }
                    fileIds.Add(documentToChange.FileId);
                }
                
                DebugLogger.LogInfo("fileIds count found in LinkModules is: " + fileIds.Count.ToString());
                // Called even when no ids were collected, with Guid.Empty as the first argument
                // and the collected file ids.
                result = DeleteIndexableMongoMeta(Guid.Empty, fileIds, false);
            }
            catch(Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "BeforeBackwardCompatibilityHandling");
            return result;
        }
        /// <summary>
        /// Runs after a smart document file is stored. newFileRelServerPath decides the path: empty
        /// means the file at fileItem.RelServerPath is updated in place, and non-empty means a copy
        /// at that path is re-keyed and checked in. Exceptions are logged by message and not
        /// rethrown, so callers cannot see failures.
        /// </summary>
        public void AfterAddFile(ScFileItem fileItem, string accessTokenKey = "", string newFileRelServerPath = "")
        {

            DebugLogger.LogStart("SmartDocsRepository", "AfterAddFile");
            try
            {
                OperationResult result = new OperationResult(OperationStatusTypes.Success);
                SmartDocsFile smartDocFileModel = GetSmartDocFileModel(fileItem.RelServerPath, false);
                // The else branch is also reached when newFileRelServerPath is empty but the flat
                // meta list is null or empty; it then looks up a model for the empty path.
                if (string.IsNullOrEmpty(newFileRelServerPath) && smartDocFileModel != null && smartDocFileModel.SmartDocsMetaInfoFlatList != null
                    && smartDocFileModel.SmartDocsMetaInfoFlatList.Count > 0)
                {
                    // Set child properties value
                    if (smartDocFileModel != null)
                    {
                        // Only the first flat-list entry is used, and its Id must be positive to
                        // count as an existing server element.
                        SmartDocsMetaInfo metaInfo = smartDocFileModel.SmartDocsMetaInfoFlatList[0];
                        if (metaInfo != null && metaInfo.Id > 0)
                        {
                            int[] elemIds = { metaInfo.Id };
                            IServerElementBase[] elements = mPersistenceServer.ServerElements.Get(elemIds, true, true, true, useCacheUpdates: false);
                            if (elements != null && elements.Length > 0)
                            {
                                IServerElement childServerElement = elements[0] as IServerElement;
                                if (childServerElement != null)
                                {
                                    // The element is partially opened before its properties are
                                    // read or written, and nothing is persisted until Save below,
                                    // after all property changes.
                                    childServerElement.PartialOpen();
                                    if (smartDocFileModel.Template != null && smartDocFileModel.Template.props != null && smartDocFileModel.Template.props.Count > 0)
                                    {
                                        // Template defaults are written before best-fit
                                        // resolution, so the best-fit step reads the element's
                                        // area and iteration values after those defaults are
                                        // applied.
                                        SetTemplateDefaultProperties(childServerElement, smartDocFileModel.Template.props, string.Empty);
                                    }
                                    //get childs area and iteration path.                                
                                    SetBestFitAreaAndIterationPath(fileItem.RelServerPath, accessTokenKey, smartDocFileModel, childServerElement);
                                    // Best-fit resolution writes the element's IterationPath but
                                    // not its AreaPath, so the area comes from the file model
                                    // here, after the template was updated.
                                    childServerElement.AreaPath = smartDocFileModel.AreaPath;
                                    childServerElement.Save();
                                }
                            }
                        }
                    }
                }
                else  if (smartDocFileModel != null)
                {
                    SmartDocsFile newFileRelServerPathModel = GetSmartDocFileModel(newFileRelServerPath, false);
                    if (newFileRelServerPathModel != null)
                    {
                        // The copy gets a fresh document GUID. User-defined properties stored
                        // under the source GUID are moved to it first, so the copied model and its
                        // properties share the new id.
                        string copyDocumentId = Guid.NewGuid().ToString();
                        GetAndUpdateUserDefinedProperties(smartDocFileModel.DocumentGuid, copyDocumentId);
                        newFileRelServerPathModel.DocumentGuid = copyDocumentId;

                        // Copy version data!! and file contents
                        if (newFileRelServerPathModel.FileVersions!=null &&
                            newFileRelServerPathModel.FileVersions.Versions != null && 
                            newFileRelServerPathModel.FileVersions.Versions.Count > 0 )
                        {
                            // A single resource repository of version type serves every version in
                            // the loop.
                            ResourceRepository resourceRepository = new ResourceRepository(mPersistenceServer, FileType.SMARTDOCSVERSION.ToString());
                            foreach (VersionMeta version in newFileRelServerPathModel.FileVersions.Versions)
                            {
                                // Each version's content is read from the new path by its current
                                // id, serialized to indented JSON and written out as a new version
                                // file.
                                var docVersionData = GetDocumentVersionContent(newFileRelServerPath, version.VersionId);

                                string data = JsonConvert.SerializeObject(docVersionData, Formatting.Indented);
                                byte[] contents = Encoding.UTF8.GetBytes(data);
                                string versionFilePath = GenerateAndAddVersionFileContent(contents, newFileRelServerPathModel, resourceRepository);
                                DebugLogger.LogDebug("Version File Path " + versionFilePath);

                                //In case of root file, FileVersions would not be null, but values in fileversion are null. If that is the case don't proceed
                                if (!string.IsNullOrEmpty(versionFilePath))
                                {
                                    // The changeset of the new version file becomes the version's
                                    // id. FileName is overwritten on each pass, so with three
                                    // versions it ends up holding the third version file's path.
                                    string changeSetId = resourceRepository.GetLatestChangesetIdBySourceControl(versionFilePath);
                                    DebugLogger.LogDebug("ChangesetId " + changeSetId);
                                    newFileRelServerPathModel.FileVersions.FileName = versionFilePath;

                                    //Changing UserDefinedProperties
                                    GetAndUpdateUserDefinedProperties(version.VersionId, changeSetId);

                                    version.VersionId = changeSetId;
                                }
                            }
                        }

                        //Checkin SmartDocs template refrence
                        CheckInSmartDocsFile(newFileRelServerPathModel, newFileRelServerPath);
                    }

                }
            }
            catch(Exception ex)
            {
                DebugLogger.LogError(ex.Message);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "AfterAddFile");
        }
        /// <summary>
        /// Resolves the element's iteration and area paths and applies them to the file's template.
        /// DefaultAreaPath is the resolved area or, if none, the project name. DefaultIterationPath
        /// is always the project name. A null or empty filePath becomes empty, which makes the
        /// template update skip the check-in. Errors are logged, not rethrown.
        /// </summary>
        private void SetBestFitAreaAndIterationPath(string filePath, string accessTokenKey, SmartDocsFile smartDocsFile, IServerElement serverElement)
        {
            DebugLogger.LogEnd("SmartDocsRepository", "SetBestFitAreaAndIterationPath");
            try
            {
                string areaPath = string.Empty;
                string iterationPath = string.Empty;
                WrapperCollection<ISCNode> areaNodes = new WrapperCollection<ISCNode>();
                WrapperCollection<ISCNode> iterationNodes = new WrapperCollection<ISCNode>();
                // The returned iteration value is the element's IterationPath, which already falls
                // back to the project name when the property exists but could not be resolved.
                iterationPath = SetBestFitIterationPath(accessTokenKey, serverElement, ref iterationNodes);
                areaPath = SetBestFitAreaPath(accessTokenKey, serverElement, ref areaNodes);
                SmartDocsAreaAndIterationPathModel properties = new SmartDocsAreaAndIterationPathModel()
                {
                    AreaPath = areaPath,
                    DefaultAreaPath = !string.IsNullOrEmpty(areaPath) ? areaPath : serverElement.ProjectName,
                    DefaultIterationPath = serverElement.ProjectName,
                    FilePath = string.IsNullOrEmpty(filePath) ? string.Empty : filePath,
                    IterationPath = iterationPath,
                    SmartDocsFile = smartDocsFile
                };
                // The node collections filled during resolution are passed on so that template
                // values can be mapped against the same nodes.
                UpdateAreaAndIterationPathValueInTemplate(properties, areaNodes, iterationNodes);
            }
            catch(Exception ex)
            {
                DebugLogger.LogError(ex.Message);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "SetBestFitAreaAndIterationPath");
        }
        /// <summary>
        /// Returns an empty string without calling the resource repository when the input path is
        /// empty. Otherwise it returns the repository's best match, and areaNodes is passed by ref
        /// so the repository can fill or replace it.
        /// </summary>
        private string GetBestFitAreaPath(string accessTokenKey, string areaPath, ref WrapperCollection<ISCNode> areaNodes)
        {
            DebugLogger.LogStart("SmartDocsRepository", "SetBestFitAreaPath");
            string areaPathName = string.Empty;
            if (!string.IsNullOrEmpty(areaPath))
            {
                areaPathName = mResourceRepository.GetAreaPath(areaPath, accessTokenKey, ref areaNodes);
            }
            if (string.IsNullOrEmpty(areaPathName))
            {
                DebugLogger.LogInfo("Area Path is empty");
            }
            else
            {
                DebugLogger.LogInfo("Area Path best fit value found");
            }
            DebugLogger.LogEnd("SmartDocsRepository", "SetBestFitAreaPath");
            return areaPathName;
        }
        /// <summary>
        /// Works like GetBestFitAreaPath but for iteration paths; callers pass their iteration node
        /// collection through the areaNodes parameter.
        /// </summary>
        private string GetBestFitIterationPath(string accessTokenKey, string iterationPath, ref WrapperCollection<ISCNode> areaNodes)
        {
            DebugLogger.LogStart("SmartDocsRepository", "SetBestFitAreaPath");
            string updatedBestFitIterationPath = string.Empty;
            if (!string.IsNullOrEmpty(iterationPath))
            {
                updatedBestFitIterationPath = mResourceRepository.GetIterationPath(iterationPath, accessTokenKey, ref areaNodes);
            }
            if (string.IsNullOrEmpty(updatedBestFitIterationPath))
            {
                DebugLogger.LogInfo("Area Path is empty");
            }
            else
            {
                DebugLogger.LogInfo("Area Path best fit value found");
            }
            DebugLogger.LogEnd("SmartDocsRepository", "SetBestFitAreaPath");
            return updatedBestFitIterationPath;
        }
        /// <summary>
        /// Reads the element's area path field and resolves it. The result is empty when the field
        /// is missing, empty or unmatched. Unlike the iteration counterpart, it never writes to the
        /// element.
        /// </summary>
        private string SetBestFitAreaPath(string accessTokenKey, IServerElement serverElement, ref WrapperCollection<ISCNode> areaNodes)
        {
            DebugLogger.LogStart("SmartDocsRepository", "SetBestFitAreaPath");
            string originalAreaPath = string.Empty;
            string areaPath = string.Empty;
            IServerElementProperty areaPathProperty = serverElement.Properties[CONST_WI_FIELD_SYSTEM_AREA_PATH];
            if (areaPathProperty != null)
            {
                DebugLogger.LogInfo("Area Path Field found");
                originalAreaPath = areaPathProperty.Value.ToString();
                if (!string.IsNullOrEmpty(originalAreaPath))
                {
                    areaPath = GetBestFitAreaPath(accessTokenKey, originalAreaPath, ref areaNodes);
                }
                if (string.IsNullOrEmpty(originalAreaPath))
                {
                    DebugLogger.LogInfo("Area Path is empty");
                }
                else
                {
                    DebugLogger.LogInfo("Area Path best fit value found");
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "SetBestFitAreaPath");
            return areaPath;
        }
        /// <summary>
        /// Resolves the element's iteration path field and writes the result back to the element,
        /// falling back to the project name when nothing matches; for example, an unmatched value
        /// leaves IterationPath equal to ProjectName. If the field is missing, the element's
        /// existing IterationPath is returned unchanged.
        /// </summary>
        private string SetBestFitIterationPath(string accessTokenKey, IServerElement serverElement, ref WrapperCollection<ISCNode> iterationNodes)
        {
            DebugLogger.LogStart("SmartDocsRepository", "SetBestFitIterationPath");
            string originalIterationPath = string.Empty;
            string iterationPath = string.Empty;
            IServerElementProperty iterationPathProperty = serverElement.Properties["System.IterationPath"];
            if (iterationPathProperty != null)
            {
                DebugLogger.LogInfo("Iteration Path Field found");
                originalIterationPath = iterationPathProperty.Value.ToString();
                if (!string.IsNullOrEmpty(originalIterationPath))
                {
                    iterationPath = GetBestFitIterationPath(accessTokenKey, originalIterationPath, ref iterationNodes);
                }
                if (string.IsNullOrEmpty(iterationPath))
                {
                    DebugLogger.LogInfo("Iteration Path is empty");
                    serverElement.IterationPath = serverElement.ProjectName;
                }
                else
                {
                    DebugLogger.LogInfo("Iteration Path best fit value found");
                    serverElement.IterationPath = iterationPath;
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "SetBestFitIterationPath");
            return serverElement.IterationPath;
        }

        /// <summary>
        /// Remaps area and iteration values in the template's top-level props and throughout every
        /// WIMappings tree, then checks the whole file in. Each null or empty level is skipped
        /// silently, and errors are logged rather than rethrown.
        /// </summary>
        private void UpdateAreaAndIterationPathValueInTemplate(SmartDocsAreaAndIterationPathModel smartDocsAreaAndIterationPathModel,
            WrapperCollection<ISCNode> areaNodes, WrapperCollection<ISCNode> iterationNodes)
        {
            DebugLogger.LogStart("SmartDocsRepository", "UpdateAreaAndIterationPathValueInTemplate");
            try
            {
                if (smartDocsAreaAndIterationPathModel != null)
                {
                    if (smartDocsAreaAndIterationPathModel.SmartDocsFile != null)
                    {
                        if (smartDocsAreaAndIterationPathModel.SmartDocsFile.Template != null)
                        {
                            if (smartDocsAreaAndIterationPathModel.SmartDocsFile.Template.props != null && smartDocsAreaAndIterationPathModel.SmartDocsFile.Template.props.Count > 0)
                            {
                                smartDocsAreaAndIterationPathModel.SmartDocsFile.Template.props = UpdateTemplateProperties(smartDocsAreaAndIterationPathModel.SmartDocsFile.Template.props,
                                    smartDocsAreaAndIterationPathModel.DefaultIterationPath, smartDocsAreaAndIterationPathModel.DefaultAreaPath, areaNodes, iterationNodes);
                            }
                            if (smartDocsAreaAndIterationPathModel.SmartDocsFile.Template.WIMappings != null &&
                                smartDocsAreaAndIterationPathModel.SmartDocsFile.Template.WIMappings.Count > 0)
                            {
                                foreach (SmartDocsTemplateItem smartDocsTemplateItem in smartDocsAreaAndIterationPathModel.SmartDocsFile.Template.WIMappings)
                                {
                                    UpdateAreaAndIteartionPathPropertiesInTemplate(smartDocsAreaAndIterationPathModel.DefaultIterationPath, smartDocsAreaAndIterationPathModel.DefaultAreaPath,
                                        areaNodes, iterationNodes, smartDocsTemplateItem);
                                }
                            }
                            // An empty FilePath means the in-memory template changes are never
                            // persisted.
                            if (string.IsNullOrEmpty(smartDocsAreaAndIterationPathModel.FilePath))
                            {
                                DebugLogger.LogInfo("File Path is empty : Unable to update Smart Docs file");
                            }
                            else
                            {
                                UpdateSmartDocsFile(smartDocsAreaAndIterationPathModel.SmartDocsFile, smartDocsAreaAndIterationPathModel.FilePath);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.Message);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "UpdateAreaAndIterationPathValueInTemplate");

        }
        /// <summary>
        /// Walks a template item and its links depth first, remapping props at each level, so
        /// nested link items at any depth get the same defaults and node collections.
        /// </summary>
        private void UpdateAreaAndIteartionPathPropertiesInTemplate(string defaultIterationPath, string defaultAreaPath, WrapperCollection<ISCNode> areaNodes,
            WrapperCollection<ISCNode> iterationNodes, SmartDocsTemplateItem smartDocsTemplate)
        {
            DebugLogger.LogStart("SmartDocsRepository", "UpdateAreaAndIteartionPathPropertiesInTemplate");
            if (smartDocsTemplate.props != null && smartDocsTemplate.props.Count > 0)
            {
                smartDocsTemplate.props = UpdateTemplateProperties(smartDocsTemplate.props, defaultIterationPath, defaultAreaPath, areaNodes, iterationNodes);
            }
            if (smartDocsTemplate.links != null && smartDocsTemplate.links.Count > 0)
            {
                foreach (SmartDocsTemplateItem linkItem in smartDocsTemplate.links)
                {
                    UpdateAreaAndIteartionPathPropertiesInTemplate(defaultIterationPath, defaultAreaPath, areaNodes, iterationNodes, linkItem);
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "UpdateAreaAndIteartionPathPropertiesInTemplate");
        }
        /// <summary>
        /// Serializes the whole model to indented JSON and checks it in as a UTF-8 stream. A result
        /// of -1 or less is only logged, so callers cannot tell whether the check-in succeeded.
        /// </summary>
        private void UpdateSmartDocsFile(SmartDocsFile smartDocsFile, string filePath)
        {
            DebugLogger.LogStart("SmartDocsRepository", "UpdateSmartDocsFile");
            string fileContentsToBeCheckedIn = JsonConvert.SerializeObject(smartDocsFile, Formatting.Indented);
            using (MemoryStream inputStream = new MemoryStream(Encoding.UTF8.GetBytes(fileContentsToBeCheckedIn)))
            {
                if (mResourceRepository.CheckInFile(filePath, inputStream, FileType.SmartDocs.ToString()) > -1)
                {
                    DebugLogger.LogInfo("Template updated Successfully");
                }
                else
                {
                    DebugLogger.LogInfo("Unable to update Template");
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "UpdateSmartDocsFile");
        }
        /// <summary>
        /// Edits the collection in place and returns the same instance. Only the first property
        /// matching each reference name is changed. Each value is mapped through the node
        /// collection, and an empty mapping falls back to the given default; for example, an
        /// unmatched iteration value becomes DefaultIterationPath, the project name.
        /// </summary>
        private SmartDocspropCollection UpdateTemplateProperties(SmartDocspropCollection templateProperties, string defaultIterationPath, string defaultAreaPath,
            WrapperCollection<ISCNode> areaNodes, WrapperCollection<ISCNode> iterationNodes)
        {
            DebugLogger.LogStart("SmartDocsRepository", "UpdateSmartDocsFile");
            if (templateProperties != null && templateProperties.Count > 0)
            {
                int index = templateProperties.FindIndex(x => x.referenceName == "System.IterationPath");
                if (index > -1)
                {
                    string childIterationPath = mResourceRepository.SetDefaultAreaAndIterationPath(templateProperties[index].value, iterationNodes);
                    if (string.IsNullOrEmpty(childIterationPath))
                    {
                        DebugLogger.LogInfo("childIterationPath is Empty");
                        childIterationPath = defaultIterationPath;
                    }
                    DebugLogger.LogInfo("childIterationPath is " + childIterationPath);
                    templateProperties[index].value = childIterationPath;
                }
                index = templateProperties.FindIndex(x => x.referenceName == CONST_WI_FIELD_SYSTEM_AREA_PATH);
                if (index > -1)
                {
                    string childAreaPath = mResourceRepository.SetDefaultAreaAndIterationPath(templateProperties[index].value, areaNodes);
                    if (string.IsNullOrEmpty(childAreaPath))
                    {
                        DebugLogger.LogInfo("childAreaPath is Empty");
                        childAreaPath = defaultAreaPath;
                    }
                    DebugLogger.LogInfo("childAreaPath is " + childAreaPath);
                    templateProperties[index].value = childAreaPath;
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "UpdateSmartDocsFile");
            return templateProperties;
        }
        /// <summary>
        /// Copies the template's iteration and area values onto a newly created element, resolving
        /// each through the resource repository with fresh node collections. A field is written
        /// only when it resolves to a non-empty path and the element has that property. The
        /// template collection itself is returned unchanged.
        /// </summary>
        private SmartDocspropCollection UpdateWorkItemFieldsByDocsProperties(SmartDocspropCollection templateProperties, string accessTokenKey, IServerElement createdServerElement, bool getPropertyByName)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetAreaAndIterationPathTemplateValue");
            WrapperCollection<ISCNode> areaNodes = new WrapperCollection<ISCNode>();
            WrapperCollection<ISCNode> iterationNodes = new WrapperCollection<ISCNode>();
            string childAreaPath = string.Empty;
            string childIterationPath = string.Empty;
            IServerElementProperty serverElementProperty = null;
            int iterationPathIndex = -1;
            int areaPathIndex = -1;
            if (templateProperties != null && templateProperties.Count > 0)
            {
                // getPropertyByName selects the lookup key: true matches the display name
                // "Iteration Path", false matches the reference name "System.IterationPath". The
                // same choice applies to the area lookup below.
                if (getPropertyByName)
                {
                    iterationPathIndex = templateProperties.FindIndex(x => x.name == "Iteration Path");
                }
                else
                {
                    iterationPathIndex = templateProperties.FindIndex(x => x.referenceName == "System.IterationPath");
                }
                if (iterationPathIndex > -1)
                {
                    childIterationPath = mResourceRepository.GetIterationPath(templateProperties[iterationPathIndex].value, accessTokenKey, ref iterationNodes);
                    if (!string.IsNullOrEmpty(childIterationPath))
                    {
                        serverElementProperty = createdServerElement.Properties["System.IterationPath"];
                        if (serverElementProperty != null)
                        {
                            serverElementProperty.Value = childIterationPath;
                        }
                    }
                }
                if (getPropertyByName)
                {
                    areaPathIndex = templateProperties.FindIndex(x => x.name == "Area Path");
                }
                else
                {
                    areaPathIndex = templateProperties.FindIndex(x => x.referenceName == CONST_WI_FIELD_SYSTEM_AREA_PATH);
                }
                if (areaPathIndex > -1)
                {
                    childAreaPath = mResourceRepository.GetAreaPath(templateProperties[areaPathIndex].value, accessTokenKey, ref areaNodes);
                    if (!string.IsNullOrEmpty(childAreaPath))
                    {
                        serverElementProperty = createdServerElement.Properties[CONST_WI_FIELD_SYSTEM_AREA_PATH];
                        if (serverElementProperty != null)
                        {
                            serverElementProperty.Value = childAreaPath;
                        }
                    }
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetAreaAndIterationPathTemplateValue");
            return templateProperties;
        }
        /// <summary>
        /// The collection only decides which fields are inherited; the values come from the parent
        /// element and are resolved again before being written to the child. The collection is
        /// returned unchanged.
        /// </summary>
        private SmartDocDisplayPropsCollection UpdateInheritPropertiesCollection(SmartDocDisplayPropsCollection smartDocDisplayPropsCollection,
            string accessTokenKey, IServerElement createdServerElement, IServerElement parentServerElement)
        {
            DebugLogger.LogStart("SmartDocsRepository", "UpdateInheritPropertiesCollection");
            WrapperCollection<ISCNode> areaNodes = new WrapperCollection<ISCNode>();
            WrapperCollection<ISCNode> iterationNodes = new WrapperCollection<ISCNode>();
            string childAreaPath = string.Empty;
            string childIterationPath = string.Empty;
            IServerElementProperty updateByServerElementProperty = null;
            IServerElementProperty updateToServerElementProperty = null;
            if (smartDocDisplayPropsCollection != null && smartDocDisplayPropsCollection.Count > 0)
            {
                int index = smartDocDisplayPropsCollection.FindIndex(x => x.ReferenceName == "System.IterationPath");
                if (index > -1)
                {
                    updateByServerElementProperty = parentServerElement.Properties["System.IterationPath"];
                    // Parents with a missing or empty field are skipped, so the child keeps its
                    // current value.
                    if (updateByServerElementProperty != null && !string.IsNullOrEmpty(updateByServerElementProperty.Value.ToString()))
                    {
                        childIterationPath = mResourceRepository.GetIterationPath(updateByServerElementProperty.Value.ToString(), accessTokenKey, ref iterationNodes);
                        if (!string.IsNullOrEmpty(childIterationPath))
                        {
                            updateToServerElementProperty = createdServerElement.Properties["System.IterationPath"];
                            if (updateToServerElementProperty != null)
                            {
                                updateToServerElementProperty.Value = childIterationPath;
                            }
                        }
                    }
                }
                // Area inheritance follows the same rule as iteration, using the area field
                // constant for lookup on both parent and child.
                index = smartDocDisplayPropsCollection.FindIndex(x => x.ReferenceName == CONST_WI_FIELD_SYSTEM_AREA_PATH);
                if (index > -1)
                {
                    updateByServerElementProperty = parentServerElement.Properties[CONST_WI_FIELD_SYSTEM_AREA_PATH];
                    if (updateByServerElementProperty != null && !string.IsNullOrEmpty(updateByServerElementProperty.Value.ToString()))
                    {
                        childAreaPath = mResourceRepository.GetAreaPath(updateByServerElementProperty.Value.ToString(), accessTokenKey, ref areaNodes);
                        if (!string.IsNullOrEmpty(childAreaPath))
                        {
                            updateToServerElementProperty = createdServerElement.Properties[CONST_WI_FIELD_SYSTEM_AREA_PATH];
                            if (updateToServerElementProperty != null)
                            {
                                updateToServerElementProperty.Value = childAreaPath;
                            }
                        }
                    }
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "UpdateInheritPropertiesCollection");
            return smartDocDisplayPropsCollection;
        }

        #endregion
        #endregion
    }
}
