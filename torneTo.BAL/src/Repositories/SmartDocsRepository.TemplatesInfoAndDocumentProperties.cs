/*
 * Resolves which template each smart doc file was built from, links reviews into a smart doc's
 * module links, and gathers document properties from the persistence server and from cached
 * section data. GetTemplatesInfo reads each file's model and searches four template collections by
 * template guid, using FindTemplateInCollection to walk nested folders. BindReviewWithSmartDocs
 * loads a smart doc, adds a review entry under a module, and checks the file back in.
 * GetRootWIProperties picks the current element, a stored revision, or version-stored values, then
 * merges them with caller-supplied properties through the two Add helpers.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.SmartDocs;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace torneTo.BAL.Repositories
{
    public partial class SmartDocsRepository : IDisposable, ISaveAsTemplateComponent, IVersionManagement, ICopyFile, IRollback, IIndexableMongoMeta
    {
        /// <summary>
        /// Returns the template info of the given smart doc files
        /// </summary>
        public List<SmartDoctemplateInfo> GetTemplatesInfo(List<string> filePaths)
        {
            // The four collections are loaded once, before any task starts, and are then only read
            // from every chunk task.
            TemplateFileCollection basictemplateFileCollection;
            TemplateFileCollection metaTemplatefileCollection;
            TemplateFileCollection documentTemplateFileCollection;
            TemplateFileCollection recycleBinTemplateFileCollection;

            // An empty list is returned when mResourceRepository is null. Any exception that
            // reaches the catch below is logged, and the list comes back holding only the entries
            // added before the failure.
            DebugLogger.LogDebug("SmartDocsRepository.GetTemplatesInfo::Start");

            //Templates collection to be returned to user
            List<SmartDoctemplateInfo> templateFiles = new List<SmartDoctemplateInfo>();
            // A null filePaths throws inside this try, so the caller gets an empty list instead of
            // an exception.
            try
            {
                // The search order is basic, meta, document, then recycle bin templates. The first
                // collection holding the guid wins, so a template in two collections is reported
                // from the earlier one.
                if (mResourceRepository != null)
                {
                    //Get all Meta template collections
                    metaTemplatefileCollection = mResourceRepository.GetTemplateFiles(FileType.Template, "My Meta Templates");

                    //Get all basic/simple template folders to find the template by guid
                    basictemplateFileCollection = mResourceRepository.GetTemplateFiles(FileType.Template, CONST_TEMPLATE_BASIC_TYPE);

                    //Get all document templates to check whether the passed template is a Document Template
                    documentTemplateFileCollection = mResourceRepository.GetTemplateFiles(FileType.Template, "Document Templates");

                    //Get all recycle bin templates, templates in recycle bin can be considered as deleted and not to deliver.
                    recycleBinTemplateFileCollection = mResourceRepository.GetTemplateFiles(FileType.Template, "Recycle Bin");


                    // Paths are split into groups of five, and each group becomes one task. For
                    // example, 12 paths give chunks of 5, 5 and 2, because the last range is
                    // Math.Min(5, 12 - 10) = 2.
                    int chunkSize = 5;
                    int totalItems = filePaths.Count;
                    List<string[]> documentPathsChunks = new List<string[]>();
                    List<Task> tasks = new List<Task>();
                    // Divide the itemsToProcess into chunks of size 'chunkSize'
                    for (int i = 0; i < totalItems; i += chunkSize)
                    {
                        // GetRange is given a start and a count, not an end index, so the count is
                        // cut down for the last, shorter chunk.
                        var chunk = filePaths.ToList().GetRange(i, Math.Min(chunkSize, totalItems - i));
                        documentPathsChunks.Add(chunk.ToArray());
                    }
                    for (int chunkIndex = 0; chunkIndex < documentPathsChunks.Count; chunkIndex++)
                    {
                        // paths is declared inside the loop, so each lambda captures its own chunk
                        // array rather than a shared loop variable.
                        string[] paths = documentPathsChunks[chunkIndex];
                        // The task is only created here and not started; it runs when handed to
                        // CommonUtility.RunTaskPool below.
                        Task til = new Task(() =>
                        {
                            // Process the current chunk
                            for (int currentIndex = 0; currentIndex < paths.Length; currentIndex++)
                            {
                                var filePath = paths[currentIndex];
                                // The model is read without the second flag set. A file with no
                                // model, no template or an empty guid adds no entry at all, so the
                                // result can be shorter than filePaths.
                                var templateGuid = GetSmartDocFileModel(filePath, false)?.Template?.TemplateGuid;
                                if (!string.IsNullOrEmpty(templateGuid))
                                {
                                    SmartDoctemplateInfo templateInfo = null;

                                    //Finding the template in basic templates
                                    templateInfo = FindTemplateInCollection(basictemplateFileCollection, templateGuid);

                                    //Finding th templte in meta templates
                                    if (templateInfo == null)
                                        templateInfo = FindTemplateInCollection(metaTemplatefileCollection, templateGuid);

                                    //Finding the template in Document Templates
                                    if (templateInfo == null)
                                    {
                                        // A template found only in the Document Templates
                                        // collection is marked as a document template here. This
                                        // holds even when its own content has no
                                        // SaveAsTemplateData.
                                        templateInfo = FindTemplateInCollection(documentTemplateFileCollection, templateGuid);

                                        if (templateInfo != null)
                                            templateInfo.IsDocumentTemplate = true;
                                    }

                                    //Finding the template in Recycle Bin Templates
                                    if (templateInfo == null)
                                        templateInfo = FindTemplateInCollection(recycleBinTemplateFileCollection, templateGuid);


                                    if (templateInfo != null)
                                    {
                                        // The display fields always come from the smart doc file
                                        // itself, not from the matched template.
                                        ScItem item = mResourceRepository.GetScItem(filePath, FileType.Template.ToString());
                                        templateInfo.FileName = item.Name;
                                        templateInfo.ImageUrl = item.imageUrl;
                                        templateInfo.RelServerPath = item.RelServerPath;
                                        templateInfo.IsExistInPhysicalFolder = true;
                                        // List<T> is not safe for concurrent writes, and several
                                        // chunk tasks add to templateFiles at once, so every Add
                                        // is done under this lock.
                                        lock (templateFiles)
                                        {
                                            templateFiles.Add(templateInfo);
                                        }
                                    }
                                    else
                                    {
                                        // The guid is kept, but the file is reported with a fixed
                                        // name and IsExistInPhysicalFolder set to false. Callers
                                        // can tell a missing template from a found one this way.
                                        ScItem item = mResourceRepository.GetScItem(filePath, FileType.Template.ToString());
                                        SmartDoctemplateInfo unknownTemplateInfo = new SmartDoctemplateInfo()
                                        {
                                            FileName = item.Name,
                                            ImageUrl = item.imageUrl,
                                            RelServerPath = item.RelServerPath,
                                            TemplateName = "Template does not exist.",
                                            TemplateGuid = templateGuid,
                                            IsExistInPhysicalFolder = false
                                        };
                                        lock (templateFiles)
                                        {
                                            templateFiles.Add(unknownTemplateInfo);
                                        }
                                    }
                                }
                            }
                        });
                        tasks.Add(til);
                    }
                    // At most 20 chunk tasks run at a time, and the call blocks until all of them
                    // finish. The results are added by several threads, so the order of
                    // templateFiles does not follow the order of filePaths.
                    CommonUtility.RunTaskPool(tasks, 20).Wait();
                }
            }
            catch (Exception ex)
            {
                // Failures inside a single FindTemplateInCollection call are logged there and only
                // make that lookup return null.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("SmartDocsRepository.GetTemplatesInfo::End");

            return templateFiles;
        }

        /// <summary>
        /// Finds a Template in collection using its Guid
        /// </summary>
        private SmartDoctemplateInfo FindTemplateInCollection(TemplateFileCollection basictemplateFileCollection, string templateGuid)
        {
            // The search is depth first over the collection in list order and returns the first
            // entry whose template guid matches.
            SmartDoctemplateInfo smartDoctemplateInfo = null;
            try
            {
                // The collection is cast to List<TemplateFile>, and the cast throws if it is
                // anything else. That exception is caught below, and the method returns null.
                foreach (TemplateFile templateFile in (List<TemplateFile>)basictemplateFileCollection)
                {
                    // Entries with content are treated as templates and are never searched as
                    // folders. Only entries with empty content that are TemplateFolder instances
                    // are walked into.
                    if (!string.IsNullOrEmpty(templateFile.FileContent))
                    {
                        // Every template file met before a match is deserialized in full, so the
                        // cost grows with the number and size of templates scanned.
                        SmartDocsFile smartDocsFile = JsonConvert.DeserializeObject<SmartDocsFile>(templateFile.FileContent);

                        // string.Compare with no options compares with the current culture and is
                        // case-sensitive; any nonzero result means no match.
                        if (string.Compare(smartDocsFile.Template.TemplateGuid, templateGuid) != 0)
                            continue;

                        // Recycle bin templates get the "[Recycle Bin] " prefix on their name.
                        // IsDocumentTemplate reflects only whether the template content carries
                        // SaveAsTemplateData.
                        smartDoctemplateInfo = new SmartDoctemplateInfo()
                        {
                            TemplateGuid = smartDocsFile.Template.TemplateGuid,
                            TemplateName = templateFile.IsRecycleTemplate ? "[Recycle Bin] " + templateFile.Name : templateFile.Name,
                            IsDocumentTemplate = smartDocsFile.SaveAsTemplateData != null ? true : false,
                        };
                        return smartDoctemplateInfo;
                    }
                    else if (templateFile is TemplateFolder)
                    {
                        TemplateFolder templateFolder = (TemplateFolder)templateFile;
                        // Folders are searched recursively through their Children. A match deep in
                        // a folder ends the whole search at once, and no later sibling is looked
                        // at.
                        smartDoctemplateInfo = FindTemplateInCollection(templateFolder.Children, templateGuid);
                        if (smartDoctemplateInfo != null)
                            return smartDoctemplateInfo;
                    }
                }
            }
            catch (Exception ex)
            {
                // An error in any entry, such as content that is not valid SmartDocsFile JSON,
                // stops the scan of this level. The method then returns null.
                DebugLogger.LogError(ex);
            }

            return smartDoctemplateInfo;
        }
        /// <summary>
        /// Reads the file as JSON and returns Success with the deserialized SmartDocsFile as data.
        /// A null stream, empty content or a null mResourceRepository leaves the default Failed
        /// result with no exception, while a thrown error gives Failed carrying that exception.
        /// </summary>
        private OperationResult GetSmartDocFileModelWithStatus(string filePath)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetSmartDocFileModelWithStatus");
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            SmartDocsFile smartDocsFile = null;
            try
            {
                if (this.mResourceRepository != null)
                {
                    string jsonContent = string.Empty;
                    // The whole stream is read into a string before deserializing. Both the reader
                    // and the stream are disposed before the JSON is parsed.
                    using (Stream stream = this.mResourceRepository.GetFile(filePath, FileType.Template.ToString()))
                    {
                        if (stream != null)
                        {
                            using (StreamReader sr = new StreamReader(stream))
                            {
                                jsonContent = sr.ReadToEnd();
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(jsonContent))
                    {
                        smartDocsFile = JsonConvert.DeserializeObject<SmartDocsFile>(jsonContent);
                        result = new OperationResult(OperationStatusTypes.Success, smartDocsFile);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetSmartDocFileModelWithStatus");
            return result;
        }

        /// <summary>
        /// Adds a review link under the module named componentName and saves the file by checking
        /// it in. A missing file or any exception gives Failed, and the exception is only logged.
        /// </summary>
        public OperationResult BindReviewWithSmartDocs(VersionMeta versionMeta, string relServerPath, int reviewId, string reviewTitle, bool reviewAssignedToMe, string componentName)
        {
            DebugLogger.LogInfo("SmartDocsRepository.BindReviewWithSmartDocs():: Start");
            // The result turns to Success only once the check-in below gives a changeset id.
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // This overload of GetSmartDocFileModel is called without the second argument used
                // elsewhere in this class.
                SmartDocsFile smartDocsFile = GetSmartDocFileModel(relServerPath);
                ModuleInfo moduleInfo = null;
                if (smartDocsFile != null)
                {
                    //Link the Review to respective Smart Docs   
                    string versionId = versionMeta.VersionId;
                    // A null versionMeta throws here. The exception is caught below, and the
                    // result stays Failed.
                    string createdDate = versionMeta.CreatedDate;
                    // Four key/value pairs are stored per review. reviewItemUrl names the tree
                    // view to open: the assigned-to-me tree when reviewAssignedToMe is true,
                    // otherwise the my-reviews tree.
                    List<LinkMetaInfo> reviewInfo = new List<LinkMetaInfo>()
                    {
                        new LinkMetaInfo(){Key = CONST_VERSION_ID, Value = versionId},
                        new LinkMetaInfo(){Key = CONST_CREATED_DATE, Value = createdDate},
                        new LinkMetaInfo(){Key = "reviewItemUrl", Value = reviewAssignedToMe ? "rvmAssignedToTreeview" : "rvmMyReviewsTreeview"},
                        new LinkMetaInfo(){Key = "reviewTitle", Value = reviewTitle},
                    };
                    // The module is matched by exact name. If LinkModules or its list is missing
                    // or empty, a new LinkModules is built holding only this module.
                    if (smartDocsFile.LinkModules != null && smartDocsFile.LinkModules.ModuleList != null && smartDocsFile.LinkModules.ModuleList.Count > 0)
                    {
                        moduleInfo = smartDocsFile.LinkModules.ModuleList.FirstOrDefault(m => { return m.ModuleName == componentName; });
                        if (moduleInfo == null)
                        {
                            moduleInfo = new ModuleInfo
                            {
                                ModuleName = componentName
                            };
                            smartDocsFile.LinkModules.ModuleList.Add(moduleInfo);
                        }
                    }
                    else
                    {
                        moduleInfo = new ModuleInfo
                        {
                            ModuleName = componentName
                        };
                        smartDocsFile.LinkModules = new LinkModules() { ModuleList = new List<ModuleInfo>() { moduleInfo } };
                    }


                    // LinkInfo is keyed by the review id as a string, so each review is linked at
                    // most once per module.
                    if (moduleInfo.LinkInfo == null)
                        moduleInfo.LinkInfo = new Dictionary<string, List<LinkMetaInfo>>();
                    // If the review is already linked, its stored version id, date and title are
                    // left unchanged. The file is still checked in again below.
                    if (!moduleInfo.LinkInfo.ContainsKey(reviewId.ToString()))
                    {
                        moduleInfo.LinkInfo.Add(reviewId.ToString(), reviewInfo);
                    }

                    // Success depends on the check-in returning a value above zero. A zero or
                    // negative result keeps Failed even though the model was changed in memory.
                    if (CheckInSmartDocsFile(smartDocsFile, relServerPath, false) > 0)
                    {
                        result = new OperationResult(OperationStatusTypes.Success);
                    }

                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogInfo("SmartDocsRepository.BindReviewWithSmartDocs():: End");
            return result;
        }


        /// <summary>
        /// guids is a JSON array of unique ids, and displayPropertiesKey names a Redis entry
        /// holding a serialized list of UpdateWorkItemInfo.
        /// </summary>
        public UpdateWorkItemCollection GetSectionsDisplayProperties(string guids, string displayPropertiesKey)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetSectionsDisplayProperties");
            UpdateWorkItemCollection UWICollection = new UpdateWorkItemCollection();

            try
            {
                // Invalid JSON in guids throws here. The exception is logged, and an empty
                // collection is returned.
                string[] workingItemInstanceGuids = JsonConvert.DeserializeObject<string[]>(guids);

                // A missing cache key is not an error; it simply yields an empty collection.
                if (RedisHelper.KeyExist(displayPropertiesKey))
                {
                    var redisResponse = CommonUtility.Deserialize<List<UpdateWorkItemInfo>>(RedisHelper.LoadFromCache(displayPropertiesKey));
                    if (redisResponse != null && redisResponse.Count > 0)
                    {
                        // Output follows the order of the requested guids, not the cached order.
                        // Each guid contributes at most the first cached item with that UniqueId,
                        // and guids with no match are skipped. For example, guids [b, x, a] with
                        // cache [a, b] return [b, a].
                        for (int index = 0; index < workingItemInstanceGuids.Length; index++)
                        {
                            string guid = workingItemInstanceGuids[index];
                            UpdateWorkItemInfo updateWorkItemInfo = redisResponse.Find((UpdateWorkItemInfo prop) =>
                            {
                                return prop.UniqueId == guid;
                            });
                            if (updateWorkItemInfo != null)
                            {
                                UWICollection.Add(updateWorkItemInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetSectionsDisplayProperties");
            return UWICollection;
        }

        /// <summary>
        /// Values are fetched only when WithValue is set; otherwise the method returns null. No
        /// exception is caught here, so errors reach the caller.
        /// </summary>
        public DocumentPropertyModelCollection GetSystemDefinedProperties(DocumentDefinedPropertiesRequestModel documentDefinedPropertiesRequestModel)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetSystemDefinedProperties");
            // The document property feature is read from admin settings for the collection id
            // taken from the server settings. Its ConfigField decides which system properties are
            // selected.
            Feature feature = CommonUtility.GetDocumentPropetiesFromAdminSettings(this.mPersistenceServer.ServerSettings.Settings["collectionId"] as string);
            DocumentPropertyModelCollection documentPropertyModelCollection = null;
            if (documentDefinedPropertiesRequestModel.WithValue)
            {
                documentPropertyModelCollection = this.GetSystemDefinedSelectedPropertiesValues(documentDefinedPropertiesRequestModel, feature.ConfigField);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetSystemDefinedProperties");
            return documentPropertyModelCollection;
        }

        /// <summary>
        /// Returns null when the file, version or element cannot be found. Otherwise it returns the
        /// caller's user-defined properties merged with the element's non-HTML properties.
        /// </summary>
        public DocumentPropertyModelCollection GetRootWIProperties(DocumentDefinedPropertiesRequestModel documentDefinedPropertiesRequestModel, DocumentPropertyModelCollection udpCollection)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetRootWIProperties");
            DocumentPropertyModelCollection result = null;
            // With no VersionId, the current state of the document's root element is used. Its id
            // comes from SmartDocsMetaInfo.Id in the file model.
            if (string.IsNullOrEmpty(documentDefinedPropertiesRequestModel.VersionId))
            {
                SmartDocsFile smartDocsFile = GetSmartDocFileModel(documentDefinedPropertiesRequestModel.FilePath, false);
                if (smartDocsFile != null)
                {
                    SmartDocsMetaInfo smartDocsMetaInfo = smartDocsFile.SmartDocsMetaInfo;
                    IServerElementBase[] serverelementResult = this.mPersistenceServer.ServerElements.Get(new int[] { smartDocsMetaInfo.Id }, true, true, true, null, false, true);
                    if (serverelementResult != null)
                    {
                        // Only the first element of the returned array is used, since exactly one
                        // id is requested.
                        IServerElement serverElement = serverelementResult[0] as IServerElement;
                        if (serverElement != null)
                        {
                            result = this.AddDocumentTypedWIProperties(serverElement, udpCollection);
                        }
                    }
                }
            }
            else
            {
                SmartDocsSection documentVersionContent = GetDocumentVersionContent(documentDefinedPropertiesRequestModel.FilePath, documentDefinedPropertiesRequestModel.VersionId, null);
                if (documentVersionContent != null)
                {
                    // A version with a positive RevisionId is read from that stored revision of
                    // the element. Otherwise the current element is loaded, and the values saved
                    // in the version content are used instead of the live ones.
                    if (documentVersionContent.RevisionId > 0)
                    {
                        IServerElementBase revisionElementBase = this.mPersistenceServer.ServerElements.Get(documentVersionContent.Id, documentVersionContent.RevisionId, true,true);
                        if (revisionElementBase != null)
                        {
                            IServerElement revisionElement = revisionElementBase as IServerElement;
                            if (revisionElement != null)
                            {
                                result = this.AddDocumentTypedWIProperties(revisionElement, udpCollection);
                            }
                        }
                    }
                    else
                    {
                        IServerElementBase[] serverelementResult = this.mPersistenceServer.ServerElements.Get(new int[] { documentVersionContent.Id }, true, true, true, null, false, true);
                        if (serverelementResult != null)
                        {
                            IServerElement serverElement = serverelementResult[0] as IServerElement;
                            if (serverElement != null)
                            {
                                result = this.AddDocumentTypedWIVersionProperties(serverElement, documentVersionContent, udpCollection);
                            }
                        }
                    }
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetRootWIProperties");
            return result;
        }
        /// <summary>
        /// Builds the property list from udpCollection's properties when it has any, or from a new
        /// empty list, and then appends each server element property that has a value and is not
        /// HTML.
        /// </summary>
        private DocumentPropertyModelCollection AddDocumentTypedWIProperties(IServerElement serverElement, DocumentPropertyModelCollection udpCollection)
        {
            DebugLogger.LogStart("SmartDocsRepository", "AddDocumentTypedWIProperties");
            DocumentPropertyModelCollection documentPropertyModelCollection = new DocumentPropertyModelCollection();
            try
            {
                if (udpCollection != null && udpCollection.DocumentProperties != null && udpCollection.DocumentProperties.Count > 0)
                {
                    // The caller's property list object is reused here and appended to below, not
                    // copied into a new list.
                    documentPropertyModelCollection.DocumentProperties = udpCollection.DocumentProperties;
                }
                if (documentPropertyModelCollection.DocumentProperties == null)
                {
                    documentPropertyModelCollection.DocumentProperties = new DocumentPropertyModels();
                }
                if (serverElement != null && serverElement.Properties != null && serverElement.Properties.Count > 0)
                {
                    IServerElementPropertyCollection properties = serverElement.Properties;
                    for (int i = 0; i < properties.Count; i++)
                    {
                        IServerElementProperty serverElementProperty = properties[i];
                        if (serverElementProperty != null)
                        {
                            DebugLogger.LogInfo($"Property Reference Name {serverElementProperty.ReferenceName}");
                            if (serverElementProperty.Value != null && !serverElementProperty.IsHtml)
                            {
                                bool nameAlreadyAdded = false;
                                // A name may already be present from the caller's list or an
                                // earlier property. A new entry is still appended, but it keeps
                                // the earlier value. For example, an existing Title of "Draft" and
                                // an element Title of "Spec" add a second Title entry with value
                                // "Draft".
                                DocumentPropertyModel addedProperty = documentPropertyModelCollection.DocumentProperties.Find((DocumentPropertyModel x) => x.PropertyName == serverElementProperty.Name);
                                if (documentPropertyModelCollection.DocumentProperties.Exists((DocumentPropertyModel x) => x.PropertyName == serverElementProperty.Name))
                                {
                                    nameAlreadyAdded = true;
                                }
                                // Every appended entry gets PropertyScope View, whatever the scope
                                // of an earlier entry with the same name.
                                documentPropertyModelCollection.DocumentProperties.Add(new DocumentPropertyModel
                                {
                                    PropertyName = serverElementProperty.Name,
                                    PropertyRefName = serverElementProperty.ReferenceName,
                                    PropertyValue = (nameAlreadyAdded ? addedProperty.PropertyValue : serverElementProperty.Value.ToString()),
                                    PropertyScope = DocPropertyScope.View
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "AddDocumentTypedWIProperties");
            return documentPropertyModelCollection;
        }

        /// <summary>
        /// Same merge as AddDocumentTypedWIProperties, except that the properties come from the
        /// values stored in the version section. The live server element is used only to find each
        /// property by reference name and check whether it is HTML.
        /// </summary>
        private DocumentPropertyModelCollection AddDocumentTypedWIVersionProperties(IServerElement serverElement, SmartDocsSection smartDocsSection, DocumentPropertyModelCollection udpCollection)
        {
            DebugLogger.LogStart("SmartDocsRepository", "AddDocumentTypedWIVersionProperties");
            DocumentPropertyModelCollection documentPropertyModelCollection = new DocumentPropertyModelCollection();
            try
            {
                if (udpCollection != null && udpCollection.DocumentProperties != null && udpCollection.DocumentProperties.Count > 0)
                {
                    documentPropertyModelCollection.DocumentProperties = udpCollection.DocumentProperties;
                }
                if (documentPropertyModelCollection.DocumentProperties == null)
                {
                    documentPropertyModelCollection.DocumentProperties = new DocumentPropertyModels();
                }
                // Only properties recorded in the section are considered. A section with no stored
                // properties returns just the caller's properties or an empty list.
                if (smartDocsSection.Properties != null && smartDocsSection.Properties.Count > 0)
                {
                    IServerElementPropertyCollection properties = serverElement.Properties;
                    foreach (WorkItemProperties p in (List<WorkItemProperties>)smartDocsSection.Properties)
                    {
                        try
                        {
                            if (p != null)
                            {
                                DebugLogger.LogInfo($"Property Reference Name {p.ReferenceName}");
                                // A stored property with no matching element property by reference
                                // name is skipped, so fields no longer on the element are dropped.
                                IServerElementProperty serverElementProperty = properties[p.ReferenceName];
                                if (serverElementProperty != null)
                                {
                                    // Null stored values and HTML properties are skipped, matching
                                    // the filter used for the current element.
                                    if (p.PropertyValue == null || serverElementProperty.IsHtml)
                                    {
                                        continue;
                                    }
                                    bool nameAlreadyAdded = false;
                                    // The duplicate check uses the element's display name, but the
                                    // entry added below takes its name and reference name from the
                                    // stored property.
                                    DocumentPropertyModel addedProperty = documentPropertyModelCollection.DocumentProperties.Find((DocumentPropertyModel x) => x.PropertyName == serverElementProperty.Name);
                                    if (documentPropertyModelCollection.DocumentProperties.Exists((DocumentPropertyModel x) => x.PropertyName == serverElementProperty.Name))
                                    {
                                        nameAlreadyAdded = true;
                                    }
                                    documentPropertyModelCollection.DocumentProperties.Add(new DocumentPropertyModel
                                    {
                                        PropertyName = p.PropertyName,
                                        PropertyRefName = p.ReferenceName,
                                        PropertyValue = (nameAlreadyAdded ? addedProperty.PropertyValue : p.PropertyValue.ToString()),
                                        PropertyScope = DocPropertyScope.View
                                    });
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Each property has its own try, so a failure on one is logged with
                            // its reference name and the remaining properties are still processed.
                            DebugLogger.LogInfo($"Property Reference Name {p.ReferenceName}");
                            DebugLogger.LogError(e);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "AddDocumentTypedWIVersionProperties");
            return documentPropertyModelCollection;
        }


    }
}
