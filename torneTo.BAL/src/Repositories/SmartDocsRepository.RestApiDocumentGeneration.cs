/*
 * Creates and updates SmartDocs documents requested through the REST API, pairing a stored
 * template with a tree of server work items and saving the result as a SmartDocs file. Creation
 * finds the named template, fetches every requested work item, checks their types against the
 * template, then hands off to DocumentGenerationCore, which calls DocumentGeneration to build the
 * root meta info and serializes it into a new file. Update reads an existing file, appends the
 * requested items under its saved root and checks the file back in. Both paths collect
 * root-to-child pairs in a dictionary through CreateDocumentSubItems, then create the server links
 * on a background task, so links may still be added after the method has returned. Errors are
 * mostly thrown as WebFaultException carrying an ErrorType status, all with HTTP 500.
 */
using System;
using System.IO;
using System.ServiceModel.Web;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using Newtonsoft.Json;
using System.Text;
using System.Threading.Tasks;

namespace torneTo.BAL.Repositories
{
    public partial class SmartDocsRepository :
    ISaveAsTemplateComponent,
    IVersionManagement,
    ICopyFile,
    IRollback,
    IDisposable,
    IIndexableMongoMeta
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="documentDetails"></param>
        /// <param name="wiType"></param>
        /// <returns></returns>
        public OperationResult CreateNewSmartDocsDocument(DocumentDetailsRestApi documentDetails, string wiType = null)
        {
            DebugLogger.LogStart(nameof(SmartDocsRepository), nameof(CreateNewSmartDocsDocument));
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                #region code to create nested folders and check if file already exist
                // Folders are created before the existence check, so a request that fails later
                // may still leave the folder path in place.
                mResourceRepository.CreateNestedFolders(documentDetails.Folder, FileType.SmartDocs.ToString());
                // A file with the same name in the target folder stops creation before any
                // template or server work is done.
                if (CheckFileAlreadyExist(documentDetails))
                {
                    throw new WebFaultException<ExceptionDetails>(
                    new ExceptionDetails
                    {
                        Details = string.Format("{0} already exists", documentDetails.DocName),
                        Status = (int)ErrorType.Smartdoc_FileAlreadyExists
                    },
                    HttpStatusCode.InternalServerError);
                }
                #endregion

                #region Code to get file content of .smt file

                TemplateFile smartTemplateFile = null;
                // Templates are searched in three categories in a fixed order, "My Meta
                // Templates", then the basic category, then "Document Templates", and the first
                // exact name match wins; for example, a template named "Spec" in both the first
                // and third category resolves to the one in "My Meta Templates".
                TemplateFileCollection smartDocsTemplateSubCategoryFile = mResourceRepository.GetTemplateFiles(FileType.SmartDocs, "My Meta Templates");

                #region My Meta Templates
                if (smartDocsTemplateSubCategoryFile != null && smartDocsTemplateSubCategoryFile.Count > 0)
                {
                    // Matching is an exact, case-sensitive, culture-aware name comparison, so
                    // "spec" does not match a template named "Spec".
                    smartTemplateFile = smartDocsTemplateSubCategoryFile.Find(file => string.Compare(file.Name, documentDetails.TemplateName, StringComparison.CurrentCulture) == 0);
                }
                #endregion
                #region Basic SmartDocs Template
                // Later categories are searched only when no earlier one produced a match.
                if (smartTemplateFile == null)
                {
                    smartDocsTemplateSubCategoryFile = mResourceRepository.GetTemplateFiles(FileType.SmartDocs, CONST_TEMPLATE_BASIC_TYPE);
                    if (smartDocsTemplateSubCategoryFile != null && smartDocsTemplateSubCategoryFile.Count > 0)
                    {
                        smartTemplateFile = smartDocsTemplateSubCategoryFile.Find(file => string.Compare(file.Name, documentDetails.TemplateName, StringComparison.CurrentCulture) == 0);
                    }
                }
                #endregion
                #region Document Templates
                if (smartTemplateFile == null)
                {
                    smartDocsTemplateSubCategoryFile = mResourceRepository.GetTemplateFiles(FileType.SmartDocs, "Document Templates");
                    if (smartDocsTemplateSubCategoryFile != null && smartDocsTemplateSubCategoryFile.Count > 0)
                    {
                        smartTemplateFile = smartDocsTemplateSubCategoryFile.Find(file => string.Compare(file.Name, documentDetails.TemplateName, StringComparison.CurrentCulture) == 0);
                    }
                }
                #endregion
                // Only reached when none of the three categories has the template, which is
                // reported with the WorkItemNotFound status rather than a template-specific one.
                if (smartTemplateFile == null)
                {
                    throw new WebFaultException<ExceptionDetails>(
                    new ExceptionDetails
                    {
                        Details = string.Format("{0} not found.Either it is deleted or renamed", documentDetails.TemplateName),
                        Status = (int)ErrorType.Smartdoc_WorkItemNotFound
                    },
                    HttpStatusCode.InternalServerError);
                }

                // The template file content is a whole SmartDocsFile, of which only the Template
                // part is used for the new document.
                SmartDocsTemplate smartDocsTemplate = CommonUtility.Deserialize<SmartDocsFile>(smartTemplateFile.FileContent).Template;
                #endregion

                #region Code to get the work item types in template

                List<string> lstOfTemplateWorkItemTypes = null;
                // With automatic root creation the type list is built without the wiType override;
                // otherwise wiType is forwarded so an overridden root type is accepted by
                // TemplateValidation.
                if (documentDetails.AutoRootCreation == true)
                {
                    lstOfTemplateWorkItemTypes = GetWorkItemTypesFromTemplate(smartDocsTemplate, null);
                }
                else
                {
                    lstOfTemplateWorkItemTypes = GetWorkItemTypesFromTemplate(smartDocsTemplate, wiType);
                }
                #endregion

                List<int> lstOfWorkItemIds = new List<int>();
                // Without automatic root creation the first WorkItemDetails entry is taken as the
                // root by DocumentGeneration, so a request with two or more top-level entries is
                // rejected; with automatic root creation several top-level entries are allowed and
                // all become children of the new root.
                if (documentDetails.AutoRootCreation == false && documentDetails.WorkItemDetails.Count > 1)
                {
                    throw new Exception("Multiple roots cannot be set.");
                }
                // A new document has no existing root, so 0 is passed as the root id to the
                // duplicate check.
                int rootId = 0;
                var validateDuplicateResult = ValidateDuplicateWorkItems(documentDetails.WorkItemDetails, rootId);
                // A Success status from ValidateDuplicateWorkItems signals that a duplicate was
                // found, and its Message and Tag become the fault details.
                if (validateDuplicateResult.OperationStatus == OperationStatusTypes.Success)
                {
                    throw new WebFaultException<ExceptionDetails>(
                    new ExceptionDetails
                    {
                        Details = validateDuplicateResult.Message,
                        Status = (int)validateDuplicateResult.Tag
                    },
                    HttpStatusCode.InternalServerError);
                }
                // Each top-level entry is handed the shared list so ids from the whole request end
                // up in one list.
                foreach (var wi in documentDetails.WorkItemDetails)
                {
                    GetWorkItemIds(wi, lstOfWorkItemIds);
                }
                // Duplicates are removed so the count comparison below is against distinct ids;
                // for example ids 5, 7, 7 become 5, 7 and two fetched elements are required.
                List<int> newlstOfWorkItemIds = lstOfWorkItemIds.Distinct().ToList();

                #region Code to get all workitem from server and check type
                var lstFetchedElements = mPersistenceServer.ServerElements.Get(newlstOfWorkItemIds.ToArray(), true, true, true, null, false, true);
                // The server may return null slots for ids it cannot resolve, and these are
                // dropped so the count reflects only found items.
                lstFetchedElements = lstFetchedElements.ToList().FindAll(item => item != null).ToArray();
                // Every distinct id must resolve; with ids 5 and 7 and only item 5 returned, the
                // counts are 1 and 2 and the not-found fault lists the missing ids.
                if (lstFetchedElements.Count() > 0 && lstFetchedElements.Count() == newlstOfWorkItemIds.Count)
                {
                    // The fetched items must be of types the template allows before any document
                    // content is generated.
                    if (TemplateValidation(lstFetchedElements, lstOfTemplateWorkItemTypes))
                    {
                        operationResult = DocumentGenerationCore(documentDetails, lstFetchedElements, smartDocsTemplate, wiType);
                    }
                    else
                    {
                        throw new WebFaultException<ExceptionDetails>(
                        new ExceptionDetails
                        {
                            Details = "Template not compatible with current Project.",
                            Status = (int)ErrorType.Smartdoc_WorkItemNotFound
                        },
                        HttpStatusCode.InternalServerError);

                    }
                }
                else
                {
                    throw new WebFaultException<ExceptionDetails>(
                    new ExceptionDetails
                    {
                        Details = "WorkItem(s) " + GetNotFoundWorkItemList(newlstOfWorkItemIds, lstFetchedElements) + " are not found on server.",
                        Status = (int)ErrorType.Smartdoc_WorkItemNotFound
                    },
                    HttpStatusCode.InternalServerError);
                }
                #endregion
            }
            catch (Exception exception)
            {
                // Rethrows every failure, so callers see the WebFaultException or other exception
                // from inside the block.
                throw exception;
            }
            // Only reached when no exception was thrown.
            DebugLogger.LogEnd(nameof(SmartDocsRepository),nameof(CreateNewSmartDocsDocument));
            return operationResult;

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="documentDetails"></param>
        /// <param name="wiType"></param>
        /// <returns></returns>
        public OperationResult UpdateSmartDocsDocument(DocumentDetailsRestApi documentDetails, string wiType = null)
        {
            DebugLogger.LogStart(nameof(SmartDocsRepository), nameof(UpdateSmartDocsDocument));
            // Update always applies template link rules, unlike creation, which takes the flag
            // from the request.
            bool isTemplateRuleEnable = true;
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed, "Unable to update provided file. See error log for more detail.");
            string fileServerPath = string.Empty;
            // The root folder "/" gets no extra separator; for example folder "/Specs" with name
            // "Plan" gives "/Specs/Plan" plus the SmartDocs extension, while folder "/" gives
            // "/Plan" plus the extension.
            if (documentDetails.Folder == "/")
            {
                fileServerPath = string.Format("/{0}{1}", documentDetails.DocName, SmartDocsRepository.CONST_SMART_DOC_EXTENSION);
            }
            else
            {
                fileServerPath = string.Format("{0}/{1}{2}", documentDetails.Folder, documentDetails.DocName, SmartDocsRepository.CONST_SMART_DOC_EXTENSION);
            }
            // A null result means the file could not be loaded and leads to the Failed result at
            // the end.
            SmartDocsFile smartDocsFile = this.GetSmartDocFileModel(fileServerPath, false);
            SmartDocsMetaInfo rootMetaInfo = new SmartDocsMetaInfo();
            if (smartDocsFile != null)
            {
                rootMetaInfo = smartDocsFile.SmartDocsMetaInfo;
                // Root is without directly children because child link will be reassign at last. 
                rootMetaInfo.Children = null;

                // The template stored inside the document is used, not a fresh copy from the
                // template categories.
                SmartDocsTemplate smartDocsTemplate = smartDocsFile.Template;
                #region Code to get the work item types in template
                List<string> lstOfTemplateWorkItemTypes = null;
                // The wiType override is always forwarded here, since the root already exists in
                // the document.
                lstOfTemplateWorkItemTypes = GetWorkItemTypesFromTemplate(smartDocsTemplate, wiType);
                #endregion

                List<int> lstOfWorkItemIds = new List<int>();
                // The stored root id is passed so the check can compare the new items against the
                // existing root.
                var validateDuplicateResult = ValidateDuplicateWorkItems(documentDetails.WorkItemDetails, rootMetaInfo.Id);
                if (validateDuplicateResult.OperationStatus == OperationStatusTypes.Success)
                {
                    throw new WebFaultException<ExceptionDetails>(
                    new ExceptionDetails
                    {
                        Details = validateDuplicateResult.Message,
                        Status = (int)validateDuplicateResult.Tag
                    },
                    HttpStatusCode.InternalServerError);
                }

                foreach (var wi in documentDetails.WorkItemDetails)
                {
                    GetWorkItemIds(wi, lstOfWorkItemIds);
                }
                //Insert root id at first level
                lstOfWorkItemIds.Insert(0, rootMetaInfo.Id); // it will fetch root Id at first.
                List<int> newlstOfWorkItemIds = lstOfWorkItemIds.Distinct().ToList();

                #region Code to get all workitem from server and check type
                // The last flag depends on IsDalvoRoAPIModeShowLoginDialog here, while document
                // creation always passes false.
                var lstFetchedElements = mPersistenceServer.ServerElements.Get(newlstOfWorkItemIds.ToArray(), true, true, true, null, !this.IsDalvoRoAPIModeShowLoginDialog, true);
                lstFetchedElements = lstFetchedElements.ToList().FindAll(item => item != null).ToArray();
                // The root id was placed first in the requested id list, and the first non-null
                // fetched element is used as the single key under which all link pairs are
                // collected.
                var serverElement = lstFetchedElements.Length > 0 ? lstFetchedElements[0] as IServerElement : null;
                // As in creation, every distinct id, including the root, must be found on the
                // server.
                if (lstFetchedElements.Count() > 0 && lstFetchedElements.Count() == newlstOfWorkItemIds.Count)
                {
                    if (TemplateValidation(lstFetchedElements, lstOfTemplateWorkItemTypes))
                    {
                        try
                        {
                            Dictionary<IServerElement, Dictionary<IServerElement, DataTemplateLinkInfo>> linksDictionary = new Dictionary<IServerElement, Dictionary<IServerElement, DataTemplateLinkInfo>>();
                            // Each requested entry is expanded under the root meta info, and
                            // CreateDocumentSubItems records in the dictionary the link rules for
                            // each pair that needs a server link.
                            foreach (WorkItemRestApi wi in documentDetails.WorkItemDetails)
                            {
                                if (!linksDictionary.ContainsKey(serverElement))
                                {
                                    linksDictionary.Add(serverElement, new Dictionary<IServerElement, DataTemplateLinkInfo>());
                                }
                                CreateDocumentSubItems(rootMetaInfo, lstFetchedElements, wi, smartDocsTemplate, ref linksDictionary, isTemplateRuleEnable);
                            }
                            // Links are created on a background task that is not awaited, so the
                            // method returns and the file is checked in before links exist, and
                            // link failures are only logged.
                            Task.Run(() =>
                            {
                                try
                                {
                                    foreach (var rootKey in linksDictionary)
                                    {
                                        foreach (var childKey in rootKey.Value)
                                        {
                                            bool isLinkCreated = false;

                                            DataTemplateLinkInfo currentTemplateLinkInfo = childKey.Value;
                                            if (currentTemplateLinkInfo != null)
                                            {
                                                #region childLinks
                                                // Child link types are tried in order, only when
                                                // template rules are on, and the first one that
                                                // succeeds ends the search for this pair.
                                                if (isTemplateRuleEnable && currentTemplateLinkInfo.childLinks != null && currentTemplateLinkInfo.childLinks.Count > 0)
                                                {
                                                    foreach (string childLink in currentTemplateLinkInfo.childLinks)
                                                    {
                                                        if (AddLinkedWorkItem(rootKey.Key, childKey.Key, childLink).OperationStatus == OperationStatusTypes.Success)
                                                        {
                                                            isLinkCreated = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                                #endregion

                                                #region alternative links
                                                // Alternative link types come from one
                                                // comma-separated string and are tried in order only
                                                // when no child link was created.
                                                if (isTemplateRuleEnable && !string.IsNullOrEmpty(currentTemplateLinkInfo.alternativeLinks) && isLinkCreated == false)
                                                {
                                                    var alternativeLinks = currentTemplateLinkInfo.alternativeLinks.Split(',');
                                                    if (alternativeLinks != null)
                                                    {
                                                        foreach (string link in alternativeLinks)
                                                        {
                                                            var result = AddLinkedWorkItem(rootKey.Key, childKey.Key, link);
                                                            if (result.OperationStatus == OperationStatusTypes.Success)
                                                            {
                                                                isLinkCreated = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                                #endregion

                                                #region defaultLink
                                                // The default link is tried regardless of the rule
                                                // flag when nothing earlier succeeded, and its
                                                // result is not checked.
                                                if (!string.IsNullOrEmpty(currentTemplateLinkInfo.defaultLink) && isLinkCreated == false)
                                                {
                                                    AddLinkedWorkItem(rootKey.Key, childKey.Key, currentTemplateLinkInfo.defaultLink);
                                                }
                                                #endregion
                                            }
                                        }
                                    }
                                }
                                catch(Exception ex)
                                {
                                    DebugLogger.LogError(ex);
                                }
                            });
                            // The children built under the root meta info are written into the
                            // file model before it is saved.
                            smartDocsFile.SmartDocsMetaInfo.Children = rootMetaInfo.Children;
                            // The file is checked in at the same path it was read from.
                            this.CheckInSmartDocsFile(smartDocsFile, fileServerPath, false);
                            // The success message carries the file path.
                            operationResult = new OperationResult(OperationStatusTypes.Success, fileServerPath);
                        }
                        catch (Exception exception)
                        {
                            DebugLogger.LogError(exception);
                            // Any failure while building items or checking in is logged and
                            // rethrown as CreateSmartdocFailed with the original message.
                            throw new WebFaultException<ExceptionDetails>(
                            new ExceptionDetails
                            {
                                Details = exception.Message,
                                Status = (int)ErrorType.Smartdoc_CreateSmartdocFailed
                            },
                            HttpStatusCode.InternalServerError);
                        }
                    }
                    else
                    {
                        throw new WebFaultException<ExceptionDetails>(
                        new ExceptionDetails
                        {
                            Details = "Template not compatible with current Project.",
                            Status = (int)ErrorType.Smartdoc_EditIncompatibleTemplate
                        },
                        HttpStatusCode.InternalServerError);

                    }
                }
                else
                {
                    // Reports the requested ids that did not resolve on the server.
                    throw new WebFaultException<ExceptionDetails>(
                    new ExceptionDetails
                    {
                        Details = "WorkItem(s) " + GetNotFoundWorkItemList(newlstOfWorkItemIds, lstFetchedElements) + " are not found on server.",
                        Status = (int)ErrorType.Smartdoc_WorkItemNotFound
                    },
                    HttpStatusCode.InternalServerError);
                }
                #endregion
            }
            else
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, "Unable to find Smart Doc file: " + fileServerPath);
            }
            DebugLogger.LogEnd(nameof(SmartDocsRepository), nameof(UpdateSmartDocsDocument));
            return operationResult;
        }

        /// <summary>
        /// Builds the root meta info tree, serializes it with the template as indented JSON and
        /// adds it as a new SmartDocs file; returns Failed when no root was built or the file could
        /// not be added.
        /// </summary>
        private OperationResult DocumentGenerationCore(DocumentDetailsRestApi documentDetails, IServerElementBase[] serverElementBases, SmartDocsTemplate smartDocsTemplate, string wiType = null)
        {
            OperationResult updateResult = new OperationResult(OperationStatusTypes.Failed);
            SmartDocsMetaInfo rootSmartElement = DocumentGeneration(serverElementBases, documentDetails, smartDocsTemplate, wiType);
            if (rootSmartElement != null)
            {
                // The saved file holds both the template and the generated tree, which is the
                // shape UpdateSmartDocsDocument reads back.
                string jsonSerialize = JsonConvert.SerializeObject(new SmartDocsFile() { Template = smartDocsTemplate, SmartDocsMetaInfo = rootSmartElement }, Formatting.Indented);
                using (MemoryStream input = new MemoryStream(Encoding.UTF8.GetBytes(jsonSerialize)))
                {
                    var scFileItem = mResourceRepository.AddFile(documentDetails.DocName, documentDetails.Folder, FileType.SmartDocs.ToString(), input);
                    if (scFileItem != null)
                    {
                        // When the root was created automatically the caller did not supply it, so
                        // its new id is appended to the path in the success message; for example a
                        // path "/Specs/Plan" with new root 812 gives "/Specs/Plan and
                        // rootWorkitem: 812".
                        if (documentDetails.AutoRootCreation)
                        {
                            string metaData = string.Format("{0} and rootWorkitem: {1}", scFileItem.RelServerPath, rootSmartElement.Id);
                            updateResult = new OperationResult(OperationStatusTypes.Success, metaData);
                        }
                        else
                        {
                            updateResult = new OperationResult(OperationStatusTypes.Success, scFileItem.RelServerPath);
                        }
                    }
                }
            }
            return updateResult;
        }

        /// <summary>
        /// Resolves or creates the root work item, checks its type against the template, builds the
        /// root meta info and its children, and starts background link creation; returns the root
        /// meta info, or throws if the root cannot be resolved or does not fit the template.
        /// </summary>
        private SmartDocsMetaInfo DocumentGeneration(IServerElementBase[] serverElementBases, DocumentDetailsRestApi documentDetails, SmartDocsTemplate smartDocsTemplate, string wiType = null)
        {
            SmartDocsMetaInfo rootSmartElementMetaInfo = null;
            IServerElement rootSmartElementServer = null;

            try
            {
                var lstWorkItemDetails = documentDetails.WorkItemDetails;
                var autoRootCreation = documentDetails.AutoRootCreation;
                var isTemplateRuleEnable = documentDetails.IsTemplateRuleEnable;
                string rootTypeOfWorkItem = null;
                // An explicit wiType overrides the template's root type; for example template root
                // "Epic" with wiType "Feature" makes "Feature" the root type.
                if (string.IsNullOrEmpty(wiType))
                {
                    rootTypeOfWorkItem = smartDocsTemplate.RootWI;
                }
                else
                {
                    rootTypeOfWorkItem = wiType;
                }
                if (autoRootCreation)
                {
                    // Automatic creation requires the template to define a root type even when
                    // wiType supplies one.
                    if (string.IsNullOrEmpty(smartDocsTemplate.RootWI))
                    {
                        throw new WebFaultException<ExceptionDetails>(
                        new ExceptionDetails
                        {
                            Details = "Root type of workitem is not define in template.",
                            Status = (int)ErrorType.Smartdoc_RootCreationFailed
                        },
                        HttpStatusCode.InternalServerError);
                    }
                    OperationResult result = new OperationResult(OperationStatusTypes.Failed);
                    // A new server work item of the resolved root type is created, titled with the
                    // document name and saved before it is used as the root.
                    result = mPersistenceServer.ServerElements.Create(rootTypeOfWorkItem);
                    if (result.OperationStatus == OperationStatusTypes.Success)
                    {
                        rootSmartElementServer = result.Tag as IServerElement;
                        if (rootSmartElementServer != null)
                        {
                            rootSmartElementServer.Title = documentDetails.DocName;
                            rootSmartElementServer.Save(true);
                        }
                    }
                    else
                    {
                        throw new WebFaultException<ExceptionDetails>(
                        new ExceptionDetails
                        {
                            Details = "Root workitem creation failed.",
                            Status = (int)ErrorType.Smartdoc_RootCreationFailed
                        },
                        HttpStatusCode.InternalServerError);
                    }
                }
                else
                {
                    // Without automatic creation, the root is the fetched element whose id equals
                    // the first WorkItemDetails entry, and a miss leaves it null and leads to the
                    // RootWorkitemNotFound fault.
                    rootSmartElementServer = serverElementBases.ToList().Find(ele => ele.Id == lstWorkItemDetails[0].Id) as IServerElement;
                }
                if (rootSmartElementServer != null)
                {
                    // The root sits at level 0 with no parent, and its link type is taken from the
                    // first requested entry.
                    rootSmartElementMetaInfo = new SmartDocsMetaInfo()
                    {
                        UniqueId = Guid.NewGuid().ToString(),
                        Id = rootSmartElementServer.Id,
                        Type = rootSmartElementServer.Type,
                        LinkType = lstWorkItemDetails[0].LinkType,
                        ParentId = 0,
                        ParentPath = string.Empty,
                        Index = 0,
                        ParentIndex = 0,
                        IndentString = string.Empty,
                        Level = 0,
                        ParentTypePath = "/"
                    };
                    if (smartDocsTemplate != null)
                    {
                        #region root
                        // With template rules on, a template lacking a root type is rejected even
                        // for an existing root.
                        if (isTemplateRuleEnable && string.IsNullOrEmpty(smartDocsTemplate.RootWI))
                        {
                            throw new WebFaultException<ExceptionDetails>(
                            new ExceptionDetails
                            {
                                Details = "Root type of workitem is not define in template.",
                                Status = (int)ErrorType.Smartdoc_RootCreationFailed
                            },
                            HttpStatusCode.InternalServerError);
                        }
                        // The root type must equal either the template root type or the resolved
                        // root type; with template root "Epic" and wiType "Feature", a root of
                        // type "Feature" passes and one of type "Story" throws.
                        if (isTemplateRuleEnable && (string.Compare(smartDocsTemplate.RootWI, rootSmartElementServer.Type, StringComparison.InvariantCulture) != 0) 
                                                 && string.Compare(rootTypeOfWorkItem, rootSmartElementServer.Type, StringComparison.InvariantCulture) != 0)
                        {
                            throw new WebFaultException<ExceptionDetails>(
                            new ExceptionDetails
                            {
                                Details = "Different Root type is define in template.",
                                Status = (int)ErrorType.Smartdoc_RootCreationFailed
                            },
                            HttpStatusCode.InternalServerError);
                        }
                        #endregion
                    }

                    // while autoRootCreation is true so rootworkitem will not be added in WorkitemDetails so link 
                    // alternative links will not be add correctly, so add root manually.
                    if (autoRootCreation == true)
                    {
                        // Each requested entry is copied with its parent set to the new root's id,
                        // keeping its type, link type, new flag, title and nested links.
                        List<WorkItemRestApi> workItemRestApis = new List<WorkItemRestApi>();
                        foreach (var link in lstWorkItemDetails)
                        {
                            WorkItemRestApi workItemRestApi = new WorkItemRestApi();
                            workItemRestApi.Id = link.Id;
                            workItemRestApi.LinkType = link.LinkType;
                            workItemRestApi.ParentId = rootSmartElementMetaInfo.Id;    // Assigning the root id
                            workItemRestApi.Type = link.Type;
                            workItemRestApi.IsNew = link.IsNew;
                            workItemRestApi.Links = link.Links;
                            workItemRestApi.Title = link.Title;

                            workItemRestApis.Add(workItemRestApi);
                        }
                        // The copies replace the first entry's Links, so the children processed
                        // below are every requested entry, including the first.
                        lstWorkItemDetails[0].Links = workItemRestApis;
                    }

                    // Without any children no subitems are built and no link task is started, and
                    // the root meta info is returned alone.
                    if (lstWorkItemDetails[0].Links != null && lstWorkItemDetails[0].Links.Count > 0)
                    {
                        // All pairs are collected under the root element as the single key.
                        Dictionary<IServerElement, Dictionary<IServerElement, DataTemplateLinkInfo>> linksDictionary = new Dictionary<IServerElement, Dictionary<IServerElement, DataTemplateLinkInfo>>();                        
                        foreach (WorkItemRestApi wi in lstWorkItemDetails[0].Links)
                        {
                            if (!linksDictionary.ContainsKey(rootSmartElementServer))
                            {
                                linksDictionary.Add(rootSmartElementServer, new Dictionary<IServerElement, DataTemplateLinkInfo>());
                            }
                            CreateDocumentSubItems(rootSmartElementMetaInfo, serverElementBases, wi, smartDocsTemplate, ref linksDictionary, isTemplateRuleEnable);
                        }

                        // Link creation runs on a background task that is not awaited, so the file
                        // may be saved before links exist, and failures are only logged.
                        Task.Run(() => {
                            try {
                                DebugLogger.LogInfo("MR API Links creation Task started.");
                                foreach (var rootKey in linksDictionary)
                                {
                                    foreach (var childKey in rootKey.Value)
                                    {
                                        bool isLinkCreated = false;

                                        DataTemplateLinkInfo currentTemplateLinkInfo = childKey.Value;
                                        if (currentTemplateLinkInfo != null)
                                        {
                                            #region Check Already Exist

                                            // Every candidate link type for the pair, child,
                                            // alternative and default, is gathered so an existing
                                            // link of any of them is detected before adding
                                            // another.
                                            List<String> allLinkTypeList = new List<string>();

                                            //Search For child links
                                            if (currentTemplateLinkInfo.childLinks != null && currentTemplateLinkInfo.childLinks.Count > 0)
                                            {
                                                allLinkTypeList.AddRange(currentTemplateLinkInfo.childLinks);
                                            }

                                            //search for Alternate links
                                            if (!string.IsNullOrEmpty(currentTemplateLinkInfo.alternativeLinks))
                                            {
                                               string[] alternativeLinksArray = currentTemplateLinkInfo.alternativeLinks.Split(',');
                                                allLinkTypeList.AddRange(alternativeLinksArray);
                                            }

                                            //search for Parent links    
                                            if (!string.IsNullOrEmpty(currentTemplateLinkInfo.defaultLink))
                                            {
                                                allLinkTypeList.Add(currentTemplateLinkInfo.defaultLink);
                                            }

                                            //Get all distinct links type
                                            allLinkTypeList = allLinkTypeList.Distinct().ToList();

                                            //check
                                            var existingLinkType = IsWorkItemsAlreadyLinked(rootKey.Key, childKey.Key, allLinkTypeList).Tag as string;

                                            // An empty or null result means the two items have no
                                            // link of any candidate type yet.
                                            if (String.IsNullOrEmpty(existingLinkType))
                                            {
                                                #region isTemplateRuleEnable && childLinks

                                                // Child link types are tried in order while template
                                                // rules are on, and the first success stops the
                                                // search.
                                                if (isTemplateRuleEnable && currentTemplateLinkInfo.childLinks != null && currentTemplateLinkInfo.childLinks.Count > 0)
                                                {
                                                    foreach (string childLink in currentTemplateLinkInfo.childLinks)
                                                    {
                                                        if (AddLinkedWorkItem(rootKey.Key, childKey.Key, childLink).OperationStatus == OperationStatusTypes.Success)
                                                        {
                                                            isLinkCreated = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                                #endregion

                                                #region isTemplateRuleEnable && alternative links

                                                // Alternative types are tried only when template
                                                // rules are on and no child link succeeded.
                                                if (isTemplateRuleEnable && !string.IsNullOrEmpty(currentTemplateLinkInfo.alternativeLinks) && isLinkCreated == false)
                                                {
                                                    var alternativeLinks = currentTemplateLinkInfo.alternativeLinks.Split(',');
                                                    if (alternativeLinks != null)
                                                    {
                                                        foreach (string link in alternativeLinks)
                                                        {
                                                            var result = AddLinkedWorkItem(rootKey.Key, childKey.Key, link);
                                                            if (result.OperationStatus == OperationStatusTypes.Success)
                                                            {
                                                                isLinkCreated = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                                #endregion

                                                #region defaultLink
                                                // The default link is the last attempt and is tried
                                                // even with template rules off; its result is not
                                                // checked.
                                                if (!string.IsNullOrEmpty(currentTemplateLinkInfo.defaultLink) && isLinkCreated == false)
                                                {
                                                    AddLinkedWorkItem(rootKey.Key, childKey.Key, currentTemplateLinkInfo.defaultLink);
                                                }
                                                #endregion
                                            }
                                            else
                                            {
                                                // An existing link of a candidate type leaves the
                                                // pair unchanged.
                                                DebugLogger.LogInfo("Link between " + rootKey.Key.Id + " and " + childKey.Key.Id + " already exist. LinkType : " + existingLinkType);
                                            }
                                            #endregion
                                        }
                                    }
                                }
                            }
                            catch(Exception ex) {
                                DebugLogger.LogError(ex);
                            }
                            DebugLogger.LogInfo("MR API Links creation Task Completed.");
                        });
                    }
                }
                else
                {
                    // Reached when the root could not be created or found among the fetched
                    // elements.
                    throw new WebFaultException<ExceptionDetails>(
                   new ExceptionDetails
                   {
                       Details = "Root workitem not found.",
                       Status = (int)ErrorType.Smartdoc_RootWorkitemNotFound
                   },
                   HttpStatusCode.InternalServerError);
                }
            }
            catch (Exception exception)
            {
                // Failures are logged here and then rethrown to the caller.
                DebugLogger.LogError(exception);
                throw exception;
            }
            return rootSmartElementMetaInfo;
        }
    }
}
