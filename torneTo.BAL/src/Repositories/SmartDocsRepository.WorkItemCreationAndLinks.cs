/*
 * Creates a work item on the persistence server for a document section, fills it from the section
 * and its matching template item, saves it, and then links it to a parent work item. It also
 * copies work item links, hyperlinks and attachments from one work item to another, and builds
 * flat section collections from a tree of meta info. In NewWorkItemCreation the save must succeed
 * before any link is made, because AddLinkedWorkItem links the parent to the new item's Id and
 * then saves the parent. The methods share mPersistenceServer, and where isChangeProject is set
 * they use mSecondaryPersistenceServer instead. The flat collection builders start work item type,
 * server element and test case loads as parallel tasks, and they can cache display properties in
 * Redis in the background under a new GUID key.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel.Web;
using System.Web;
using System.Net;
using System.Threading.Tasks;
using System.IO;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using Aspose.Words;
using GemBox.Document;
using Aspose.Words.Drawing;
using Aspose.Words.Tables;
using System.Xml.Serialization;
using System.ComponentModel;
using torneTo.Web.Common.Interfaces;
using static System.Net.Mime.MediaTypeNames;

namespace torneTo.BAL.Repositories
{
    public partial class SmartDocsRepository : IDisposable, ISaveAsTemplateComponent, IVersionManagement, ICopyFile, IRollback, Web.Common.Interfaces.Mongo.IIndexableMongoMeta
    {
        #region Methods
        /// <summary>
        /// Returns true only when a link from the first parent element to the new work item was
        /// created. On a successful save it writes the new Id into both newChild and
        /// smartDocsSection, and it writes the chosen link type into newChild.LinkType.
        /// WebFaultException is passed on to the caller; any other exception is logged, and the
        /// method then returns whatever isLinked held at that point.
        /// </summary>
        private bool NewWorkItemCreation(SmartDocsSection smartDocsSection,
            SmartDocsTemplate template,
            IServerElementBase[] parentServerElements,
            SmartDocsMetaInfo newChild,
            bool isNonGhostParentExist,
            string areaPath,
            bool isBasicTemplate = false)
        {
            // Stays false on every path that creates no link, including a failed creation, a null
            // Tag and a ghost link.
            bool isLinked = false;
            try
            {
                string workitemType = smartDocsSection.Type;
                // Filled only when an area path is passed in, so the server's default area path
                // can be put back if the save rejects the given one.
                string sourceAreaPath = "";
                // Only sections whose RefName equals the diagram constant get their type remapped
                // through GetDiagramMappingWorkItemType. All other sections keep their own Type.
                if (String.Compare(smartDocsSection.RefName, CONST_MR_DIAGRAM_REF, StringComparison.InvariantCulture) == 0)
                {
                    workitemType = GetDiagramMappingWorkItemType(smartDocsSection.RefName, smartDocsSection.Type);
                }
                // Fetched once and reused below, both to correct the type's casing and as input to
                // GetChildrenHierarchy.
                ICollection<string> validWorkItemPropertyList = mPersistenceServer.GetWorkitemTypes(null);
                if (validWorkItemPropertyList != null && validWorkItemPropertyList.Count > 0)
                {
                    try
                    {
                        // The match ignores case, and the server's own spelling replaces the
                        // requested one; for example "user story" becomes "User Story" if the
                        // server lists it that way. A type with no match is passed to Create
                        // unchanged, and an exception during matching is logged while the type is
                        // left as it was.
                        if (validWorkItemPropertyList.Any(type => string.Compare(type.ToLower(), workitemType.ToLower(), StringComparison.InvariantCulture) == 0))
                        {
                            string result = validWorkItemPropertyList.ToList().First(x => x.ToLower() == workitemType.ToLower());

                            if (!string.IsNullOrEmpty(result))
                            {
                                workitemType = result;
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                        DebugLogger.LogError(ex);
                    }               
                 }
                // On success, the new element is carried in the result's Tag.
                OperationResult createNewWorkItemResult = mPersistenceServer.ServerElements.Create(workitemType);

                if (createNewWorkItemResult.OperationStatus == OperationStatusTypes.Success)
                {
                    SmartDocsTemplateItem tmpTemplItem = null;
                    Dictionary<string, string> dicColorCodeMapping = LoadColorCodeMappingXml();
                    // If Tag is not an IServerElement, no fields are set and nothing is saved, so
                    // the method returns false without an Id.
                    var newWorkitem = createNewWorkItemResult.Tag as IServerElement;
                    if (newWorkitem != null)
                    {
                        newWorkitem.Title = smartDocsSection.Title;
                        newWorkitem.Description = smartDocsSection.Description;
                        mPersistenceServer.SetTeamFieldValue(newWorkitem);

                        // An empty or null areaPath leaves the area path the server assigned.
                        if (!string.IsNullOrEmpty(areaPath))
                        {
                            sourceAreaPath = newWorkitem.AreaPath;
                            newWorkitem.AreaPath = areaPath;
                        }
                        if (template != null)
                        {
                            // Looks up the template item by the section's parent type path and
                            // type GUID. With no template, tmpTemplItem stays null and no template
                            // properties are applied.
                            tmpTemplItem = GetChildrenHierarchy(smartDocsSection.ParentTypePath, template, dicColorCodeMapping, smartDocsSection.TypeGuid, validWorkItemPropertyList);
                        }
                        if (tmpTemplItem != null)
                        {
                            // The token is read from the current request's headers, so this must
                            // run on the request thread. It is handed to the property-setting
                            // helpers below.
                            string tokenValue = HttpContext.Current.Request.Headers["tokenkey"];
                            // Inheriting branch. Parent properties are copied first. Template
                            // defaults are applied after them, and only when
                            // preferDefaultPropOverInheritParentWiProp is set, so in that case the
                            // defaults overwrite inherited values for the same fields.
                            if (tmpTemplItem.isInheritParentWiProp)
                            {
                                if (tmpTemplItem.inheritParentItemPropsCollection != null && tmpTemplItem.inheritParentItemPropsCollection.Count > 0)
                                {
                                    IServerElement parentServerElement = null;
                                    // Only the first entry of parentServerElements is used, both
                                    // here and when linking below.
                                    if (parentServerElements != null && parentServerElements.Length > 0 && parentServerElements[0] != null)
                                    {
                                        parentServerElement = parentServerElements[0] as IServerElement;
                                    }
                                    if (parentServerElement != null)
                                    {
                                        SetSelectedParentServerElemPropIntoChild(newWorkitem, parentServerElement, tmpTemplItem.inheritParentItemPropsCollection);
                                        UpdateInheritPropertiesCollection(tmpTemplItem.inheritParentItemPropsCollection, tokenValue, newWorkitem, parentServerElement);
                                    }
                                    else
                                    {
                                        DebugLogger.LogInfo("***Parent Server Element not found, so inherited properties not set in child.");
                                    }
                                }

                                if (tmpTemplItem.preferDefaultPropOverInheritParentWiProp && tmpTemplItem.props != null && tmpTemplItem.props.Count > 0)
                                {
                                    SetTemplateDefaultProperties(newWorkitem, tmpTemplItem.props, tokenValue);

                                    UpdateWorkItemFieldsByDocsProperties(tmpTemplItem.props, tokenValue, newWorkitem, true);
                                }
                            }
                            else if (!isBasicTemplate && tmpTemplItem.props != null && tmpTemplItem.props.Count > 0)
                            {
                                SetTemplateDefaultProperties(newWorkitem, tmpTemplItem.props, tokenValue);

                                UpdateWorkItemFieldsByDocsProperties(tmpTemplItem.props, tokenValue, newWorkitem, false);
                            }
                        }

                        ////Setting default assigned to user on work item create - Start
                        if (newWorkitem.Properties["System.AssignedTo"] != null && string.IsNullOrEmpty(newWorkitem.Properties["System.AssignedTo"].Value.ToString()))
                        {
                            string tfsLoggedInUserName = mPersistenceServer.TfsLoggedInUserInfo.DisplayName;
                            newWorkitem.Properties["System.AssignedTo"].Value = tfsLoggedInUserName;
                        }
                        ////Setting default assigned to user on work item create - End

                        OperationResult saveWorkItemResult = newWorkitem.Save();

                        // On failure the Tag holds the fields that could not be saved. If the area
                        // path is among them, the default area path is restored when one was
                        // remembered, and the save is retried once; a second failure becomes a
                        // Forbidden fault with status 186. Any other unsaved field, or a missing
                        // Tag, raises the same fault at once. A Tag holding an empty collection
                        // raises nothing here and is handled by the failure check further down.
                        if (saveWorkItemResult.OperationStatus == OperationStatusTypes.Failed)
                        {
                            if (saveWorkItemResult.Tag != null)
                            {
                                ICollection<IServerElementProperty> colUnsavedFieldsDetails = (ICollection<IServerElementProperty>)saveWorkItemResult.Tag;

                                if (colUnsavedFieldsDetails != null && colUnsavedFieldsDetails.Count > 0)
                                {
                                    // Matched by reference name, so only the area path field
                                    // triggers the retry.
                                    var areaPathField = colUnsavedFieldsDetails.FirstOrDefault(x => x.ReferenceName == CONST_WI_FIELD_SYSTEM_AREA_PATH);
                                    if (areaPathField != null)
                                    {
                                        if (!string.IsNullOrEmpty(sourceAreaPath))
                                        {
                                            newWorkitem.AreaPath = sourceAreaPath;
                                        }
                                        saveWorkItemResult = newWorkitem.Save();
                                        DebugLogger.LogInfo("Default Area Path set : " + sourceAreaPath);
                                        if (saveWorkItemResult.OperationStatus == OperationStatusTypes.Failed)
                                        {
                                            throw new WebFaultException<ExceptionDetails>(new ExceptionDetails
                                            {
                                                Details = "A work item cannot be created/updated because it has required field(s) where default values are not allowed.",
                                                Status = 186
                                            }, HttpStatusCode.Forbidden);
                                        }
                                    }
                                    else
                                    {
                                        DebugLogger.LogError("Unable to save because it has required field(s)");

                                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails
                                        {
                                            Details = "A work item cannot be created/updated because it has required field(s) where default values are not allowed.",
                                            Status = 186
                                        }, HttpStatusCode.Forbidden);
                                    }
                                }
                            }
                            else
                            {
                                throw new WebFaultException<ExceptionDetails>(new ExceptionDetails
                                {
                                    Details = "A work item cannot be created/updated because it has required field(s) where default values are not allowed.",
                                    Status = 186
                                }, HttpStatusCode.Forbidden);
                            }
                        }

                        // Linking needs the saved item's Id, so it happens only after a successful
                        // save.
                        if (saveWorkItemResult.OperationStatus == OperationStatusTypes.Success)//create link only when WI created is success 
                        {
                            if (parentServerElements != null && parentServerElements.Length > 0 && parentServerElements[0] != null)
                            {
                                IServerElement parentServerElement = parentServerElements[0] as IServerElement;

                                // No link is made for a ghost-link section, or when the caller
                                // reports that no non-ghost parent exists. In those cases isLinked
                                // stays false even though the item was created.
                                if ((parentServerElement != null) && (!smartDocsSection.IsGhostLink) && (isNonGhostParentExist))
                                {
                                    // The same hierarchy lookup as above is done again here, so
                                    // that link types are read even when no template properties
                                    // were applied.
                                    SmartDocsTemplateItem docsTemplItem = GetChildrenHierarchy(smartDocsSection.ParentTypePath, template, dicColorCodeMapping, smartDocsSection.TypeGuid, validWorkItemPropertyList);
                                    if (docsTemplItem != null)
                                    {
                                        if ((docsTemplItem.linkTypes != null) && (docsTemplItem.linkTypes.Count > 0))
                                        {
                                            // The template item's link types are tried in order,
                                            // and the first one that succeeds wins. For example,
                                            // with ["A","B"], if A fails and B succeeds, LinkType
                                            // becomes "B" and the loop stops.
                                            foreach (var linkType in docsTemplItem.linkTypes)
                                            {
                                                if (AddLinkedWorkItem(parentServerElement, newWorkitem, linkType).OperationStatus == OperationStatusTypes.Success)
                                                {
                                                    newChild.LinkType = linkType;
                                                    isLinked = true;
                                                    break;
                                                }
                                            }
                                        }
                                        // Falls back to the template's alternate link types only
                                        // when none of the item's own link types produced a link.
                                        if (!isLinked && template != null && !string.IsNullOrEmpty(template.AlternateLinkType))
                                        {
                                            isLinked = CreateDefaultTypeLinks(template, newChild, parentServerElement, newWorkitem);
                                        }
                                    }
                                    else
                                    {
                                        //create default link for doc file created alone
                                        if (template != null && !string.IsNullOrEmpty(template.AlternateLinkType))
                                        {
                                            isLinked = CreateDefaultTypeLinks(template, newChild, parentServerElement, newWorkitem);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                DebugLogger.LogInfo("***Parent Server Element not found, so parent is not linked with child. Id = " + newWorkitem.Id.ToString());
                            }
                        }
                        // Reached only when a failed save was not already turned into a fault
                        // above, such as a Tag holding an empty collection. It throws a 500 fault
                        // with status 218 when the server gave a message; otherwise execution
                        // continues with the unsaved item.
                        if (saveWorkItemResult.OperationStatus == OperationStatusTypes.Failed)
                        {
                            DebugLogger.LogInfo("*** Work Item save operation failed.");
                            if (saveWorkItemResult.ExceptionObject != null && saveWorkItemResult.ExceptionObject.Message != null)
                            {
                                throw new WebFaultException<ExceptionDetails>(new ExceptionDetails
                                {
                                    Details = saveWorkItemResult.ExceptionObject.Message,
                                    Status = 218
                                }, HttpStatusCode.InternalServerError);
                            }
                        }

                        int wiId = newWorkitem.Id;
                        // A section with a RefName also gets a diagram file, named from the title
                        // and the new Id and bound to the work item. The section's previous Id is
                        // passed, because it is overwritten only after this call.
                        if (!string.IsNullOrEmpty(smartDocsSection.RefName))
                        {
                            string diagramName = string.Format(CONST_DIAGRAM_NAME_FORMAT, smartDocsSection.Title, wiId); 
                            CreateDiagramFileAndBindWithWorkItem(diagramName, workitemType, smartDocsSection.Id, wiId, "", areaPath, false);
                        }
                        // Both the meta info node and the section receive the new Id, so callers
                        // that hold either object see it.
                        newChild.Id = wiId;
                        smartDocsSection.Id = wiId;
                    }
                }
                else if (createNewWorkItemResult.OperationStatus == OperationStatusTypes.Failed)
                {
                    // Only a creation failure whose message starts with that code prefix becomes a
                    // 500 fault with status 274. Other creation failures return false with no
                    // fault and no Id.
                    if (createNewWorkItemResult.ExceptionObject != null && !string.IsNullOrEmpty(createNewWorkItemResult.ExceptionObject.Message))
                    {
                        string msg = createNewWorkItemResult.ExceptionObject.Message;

                        if (!string.IsNullOrEmpty(msg) && msg.StartsWith("TF201077"))
                        {
                            throw new WebFaultException<ExceptionDetails>(new ExceptionDetails
                            {
                                Details = msg,
                                Status = 274
                            }, HttpStatusCode.InternalServerError);
                        }
                    }
                }
            }
            catch (WebFaultException<ExceptionDetails> webFaultException)
            {
                // Rethrown so the HTTP fault reaches the caller, instead of being logged and
                // swallowed by the general handler below.
                throw webFaultException;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return isLinked;
        }

        /// <summary>
        /// Links the created element to serverElement using template.AlternateLinkType, which may
        /// be a comma-separated list tried in order; the first link type that succeeds is recorded
        /// in newChild, if one is given. For example, "Related,Child" tries "Related" first.
        /// Entries are used exactly as split, without trimming. Exceptions are logged and give
        /// false.
        /// </summary>
        private bool CreateDefaultTypeLinks(SmartDocsTemplate template, SmartDocsMetaInfo newChild, IServerElement serverElement, IServerElement createdServerElement)
        {
            bool isLinked = false;
            try
            {
                string templateLinkType = template.AlternateLinkType;
                if (templateLinkType.Contains(','))
                {
                    string[] alternateLinkTypes = templateLinkType.Split(',');
                    if (alternateLinkTypes.Count() > 0)
                    {
                        foreach (var linkType in alternateLinkTypes)
                        {
                            if (AddLinkedWorkItem(serverElement, createdServerElement, linkType).OperationStatus == OperationStatusTypes.Success)
                            {
                                if (newChild != null)
                                {
                                    newChild.LinkType = linkType;
                                }
                                isLinked = true;
                                break;
                            }
                        }
                    }
                }
                else if (AddLinkedWorkItem(serverElement, createdServerElement, templateLinkType).OperationStatus == OperationStatusTypes.Success)
                {
                    if (newChild != null)
                    {
                        newChild.LinkType = templateLinkType;
                    }
                    isLinked = true;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return isLinked;
        }

        /// <summary>
        /// The link is created on serverElement and points to the created element's Id.
        /// serverElement is saved only when creating the link succeeded, so the result is either
        /// the link failure or the save result.
        /// </summary>
        private OperationResult AddLinkedWorkItem(IServerElement serverElement, IServerElement createdServerElement, string linkType)
        {
            int[] linkIds = new int[] { createdServerElement.Id };
            OperationResult opResult = serverElement.CreateLinkToExistingWorkItem(linkIds, linkType, null);
            if (opResult.OperationStatus == OperationStatusTypes.Success)
            {
                opResult = serverElement.Save();
            }
            return opResult;
        }

        /// <summary>
        /// Copies serverElement's work item links onto createdServerElement, and starts hyperlink
        /// copying as a separate task. The task is awaited only when there are work item links to
        /// copy; otherwise it may still be running when this method returns. The result starts as
        /// Failed, so a source with no work item links returns Failed, and exceptions are logged
        /// rather than thrown.
        /// </summary>
        private OperationResult AddExistingLinkInWorkItems(IServerElement serverElement, IServerElement createdServerElement)
        {
            DebugLogger.LogStart("SmartDocsRepository", "AddExistingLinkInWorkItems");
            OperationResult opResult = new OperationResult(OperationStatusTypes.Failed);
            string workItemLinkName = string.Empty;
            try
            {

                Task hyperLinkTaskInstance = null;
                //Starting a separate thread to add hyperlinks in Work Items if Hyper Link Present
                hyperLinkTaskInstance = AddHyperLinksInWorkItems(serverElement, createdServerElement);
                if (serverElement != null && serverElement.WorkItemLinks != null && serverElement.WorkItemLinks.Count > 0)
                {
                    if (hyperLinkTaskInstance != null)
                    {
                        // Waiting first keeps the hyperlink task and the loop below from working
                        // on and saving the created element at the same time.
                        hyperLinkTaskInstance.Wait();
                    }

                    for (int i = 0; i < serverElement.WorkItemLinks.Count; i++)
                    {
                        try
                        {
                            // Each link is copied by its target Id and its name.
                            int[] workItemIdstoLink = new int[] { serverElement.WorkItemLinks[i].TargetId };
                            workItemLinkName = serverElement.WorkItemLinks[i].Name;
                            //This is added to ignore linking user folder as web parent 
                            if (!string.IsNullOrEmpty(workItemLinkName) 
                                && string.Compare(serverElement.WorkItemLinks[i].RemovedBy, "TFS Everyone", StringComparison.InvariantCulture) == 0
                                )
                            {
                                opResult = createdServerElement.CreateLinkToExistingWorkItem(workItemIdstoLink, workItemLinkName, null);

                                // If a link of the child type cannot be created, the same target
                                // is linked again with the related link type instead.
                                if (opResult.OperationStatus == OperationStatusTypes.Failed
                                    && string.Compare(workItemLinkName, CONST_CHILD_WI_LINK_TYPE, StringComparison.InvariantCulture) == 0)
                                {
                                    opResult = createdServerElement.CreateLinkToExistingWorkItem(workItemIdstoLink, CONST_RELATED_WI_LINK_TYPE, null);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // One failing link is logged by its source Id, and the loop moves on
                            // to the next link.
                            DebugLogger.LogError("Link is not created against workitem " + serverElement.WorkItemLinks[i].SourceId);
                            DebugLogger.LogInfo(ex.Message);
                        }
                    }

                    // Only the last attempted link decides whether to save. For example, with
                    // three links where the first two succeed and the third is skipped by the
                    // filter, opResult still holds the second link's Success, so the item is
                    // saved. If the last attempted link fails, nothing is saved.
                    if (opResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        opResult = createdServerElement.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.Message);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "AddExistingLinkInWorkItems");
            return opResult;
        }

        /// <summary>
        /// Builds and starts a task that copies each hyperlink's location and comment onto
        /// createdServerElement. After the loop it saves the element once, even if some hyperlinks
        /// failed. Exceptions inside the task are logged and not rethrown, so waiting on it does
        /// not throw. The end log line is written before the task starts, so it does not mark the
        /// end of the copying.
        /// </summary>
        private Task AddHyperLinksInWorkItems(IServerElement serverElement, IServerElement createdServerElement)
        {
            DebugLogger.LogStart("SmartDocsRepository", "AddHyperLinksInWorkItems");
            Task hyperLinkTask = new Task(() =>
            {
                try
                {
                    // The hyperlink collection is read only when the count shows at least one
                    // hyperlink.
                    if (serverElement.HyperLinkCount > 0)
                    {
                        List<IServerElementHyperLink> hyperlinks = serverElement.Links.GetHyperLinkCollection();
                        if (hyperlinks != null)
                        {
                            foreach (IServerElementHyperLink hyperlink in hyperlinks)
                            {
                                OperationResult opr = createdServerElement.Links.AddHyperlinkLinkInWorkItem(createdServerElement.Id, hyperlink.Location, hyperlink.Comment);
                                if (opr.OperationStatus == OperationStatusTypes.Failed)
                                {
                                    DebugLogger.LogInfo("Unable to add Hyper link " + hyperlink.Location);
                                }
                            }
                            createdServerElement.Save();

                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex.Message);
                }
                return;
            });
            DebugLogger.LogEnd("SmartDocsRepository", "AddHyperLinksInWorkItems");
            hyperLinkTask.Start();
            return hyperLinkTask;
        }

        /// <summary>
        /// Asks serverElement whether it already links to the created element's Id through any of
        /// the given link types, and returns the server's result as it is.
        /// </summary>
        private OperationResult IsWorkItemsAlreadyLinked(IServerElement serverElement, IServerElement createdServerElement, List<string> linkTypes)
        {
            DebugLogger.LogStart("SmartDocsRepository", "IsWorkItemsAlreadyLinked");
            int iTargetWorkitemId = createdServerElement.Id;
            OperationResult opResult = serverElement.IsLinkedToExistingWorkItem(iTargetWorkitemId, linkTypes);
            DebugLogger.LogEnd("SmartDocsRepository", "IsWorkItemsAlreadyLinked");
            return opResult;
        }

        /// <summary>
        /// Copies each attachment by downloading it to a temp folder and then attaching the local
        /// file to newWorkItem. The count is read once before the loop, and null entries are
        /// skipped. A failed download, a failed attach or an exception affects only that one
        /// attachment: it is logged and the loop continues.
        /// </summary>
        private void CopyAttachments(IServerElement srcWorkItem, IServerElement newWorkItem, bool isChangeProject)
        {
            DebugLogger.LogStart("SmartDocsRepository", "CopyAttachments");

            string attachmentName = string.Empty;
            for (int i = srcWorkItem.Attachments.Count, index = 0; index < i; index++)
            {
                try
                {
                    var attachment = srcWorkItem.Attachments[index];
                    if (attachment == null)
                    {
                        continue;
                    }

                    attachmentName = attachment.Name;
                    // The folder path is worked out again for each attachment from the temp
                    // download folder, and the folder is created if it does not exist.
                    string tempDownloadFolderPath = CommonUtility.GetUniqueDownloadFolderPath(CommonUtility.GetTempDownloadFolder());
                    if (!Directory.Exists(tempDownloadFolderPath))
                    {
                        Directory.CreateDirectory(tempDownloadFolderPath);
                    }
                    string newfileDownloadPath = Path.Combine(tempDownloadFolderPath, attachment.Name);
                    // The download URI is derived from the attachment URI by replacing
                    // "FileID=<Id>" with "FileNameGuid=<FileGuid>". For example, "...FileID=42"
                    // becomes "...FileNameGuid=" followed by that attachment's GUID.
                    Uri newfileUri = new Uri(attachment.Uri.ToString().Replace("FileID=" + attachment.Id, "FileNameGuid=" + attachment.FileGuid));

                    OperationResult downloadStatus = DownloadFileFromTfsServer(newfileUri, newfileDownloadPath, isChangeProject);
                    if (downloadStatus.OperationStatus == OperationStatusTypes.Success)
                    {
                        // The copy is only tried after a successful download, since it reads the
                        // file from newfileDownloadPath.
                        OperationResult copyAttachmentStatus = newWorkItem.CopyAttachmentTo(newfileDownloadPath, newWorkItem);
                        if (copyAttachmentStatus.OperationStatus == OperationStatusTypes.Success)
                        {
                            DebugLogger.LogError(string.Format("'{0}' attachment copied", attachmentName));
                        }
                        else
                        {
                            DebugLogger.LogError(string.Format("Failed to copy'{0}' attachment", attachmentName));
                            DebugLogger.LogError(string.Format(copyAttachmentStatus.Message));
                        }
                    }
                    else
                    {
                        DebugLogger.LogError(string.Format("Failed to download'{0}' attachment", attachmentName));
                        DebugLogger.LogError(string.Format(downloadStatus.Message));
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(string.Format("Failed to copy'{0}' attachment", attachmentName));
                    DebugLogger.LogError(ex.Message);
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "CopyAttachments");
        }

        /// <summary>
        /// When isChangeProject is set, the file is fetched through mSecondaryPersistenceServer;
        /// otherwise it is fetched through mPersistenceServer. The server's result is returned
        /// unchanged.
        /// </summary>
        private OperationResult DownloadFileFromTfsServer(Uri fileUri, string downloadPath, bool isChangeProject)
        {
            DebugLogger.LogStart("SmartDocsRepository", "DownloadFileFromTfsServer");
            OperationResult opr = new OperationResult(OperationStatusTypes.Failed);

            //Checkout - File Issue fix: While checking out serverelement bases object, downloading file from new tfs server obj
            if (isChangeProject)
            {
                opr = mSecondaryPersistenceServer.DownloadFileFromTfsServer(fileUri, downloadPath);
            }
            else
            {
                opr = mPersistenceServer.DownloadFileFromTfsServer(fileUri, downloadPath);
            }

            DebugLogger.LogEnd("SmartDocsRepository", "DownloadFileFromTfsServer");
            return opr;
        }

        /// <summary>
        /// Flattens the meta info tree and builds a section collection from it. Work item types and
        /// server elements are loaded in parallel unless the caller supplies them, and test case
        /// details are always loaded in parallel. A null meta info, an empty tree or an exception
        /// returns null. The ref flags are only ever set to true here, so callers must initialise
        /// them.
        /// </summary>
        public SmartDocsSectionCollection GetSmartDocsSectionFlatCollection(SmartDocsMetaInfo smartDocsMetaInfo, SmartDocsTemplate smartDocsTemplate, ref string displayPropertiesRedisKey,
            ref bool metaInfoUpdated, ref bool isWiTypeChanged,bool cacheDisplayProperties = true, bool isReadOnly = false,
            bool getLatestRevision = true, ICollection<string> workItemTypes = null, bool checkWiTypeChange = false, float tzoffset = 0, bool isChangeProject = false, SmartDocDisplayPropsCollection listcolumnRefNames = null, bool shouldGetUpdateID = false, IServerElementBase[] serverElementBases = null)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetSmartDocsSectionFlatCollection");
            SmartDocsSectionCollection smartDocsSections = null;
            try
            {
                if (smartDocsMetaInfo != null)
                {
                    List<SmartDocsMetaInfo> smartDocsMetaInfoList = new List<SmartDocsMetaInfo>();
                    SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(smartDocsMetaInfo, ref smartDocsMetaInfoList);
                    if (smartDocsMetaInfoList.Count > 0)
                    {
                        Task<ICollection<string>> workItemTypesTask = null;
                        Task<IServerElementBase[]> serverElementBaseTask = null;

                        // isChangeProject decides which server the work item types come from.
                        if (workItemTypes == null)//-- To Avoid the extra DB fetching when calling from Save as method
                        {
                            workItemTypesTask = new Task<ICollection<string>>(() =>
                            {
                                return isChangeProject ? mSecondaryPersistenceServer.GetWorkitemTypes(null) : mPersistenceServer.GetWorkitemTypes(null);
                            });
                            workItemTypesTask.Start();
                        }
                        if (serverElementBases == null)//-- To Avoid the extra DB fetching when calling from Copy Selected with Children method
                        {
                            serverElementBaseTask = new Task<IServerElementBase[]>(() =>
                            {
                                // Ids are de-duplicated. Revision Ids are used only when the
                                // latest revision is not wanted, and only positive ones are kept.
                                int[] arrIds = smartDocsMetaInfoList.Select(meta => meta.Id).Distinct().ToArray();
                                int[] arrRevIds = getLatestRevision ? null : smartDocsMetaInfoList.Where(meta => meta.RevisionId > 0).Select(meta => meta.RevisionId).ToArray();
                                return GetMetaInfoToServerElementBase(arrIds, getLatestRevision, arrRevIds,false, shouldGetUpdateID);
                            });
                            serverElementBaseTask.Start();
                        }

                        TestCaseDetailedCollection testCaseDetailedCollection = null;
                        // Started in every case. Whether its result is awaited here or in the
                        // background cache task depends on cacheDisplayProperties.
                        Task<TestCaseDetailedCollection> testCaseDetailedCollectionTask = new Task<TestCaseDetailedCollection>(() =>
                        {
                            return GetTestCaseDetailCollectionFromMetaInfosCollection(smartDocsMetaInfoList);
                        });
                        testCaseDetailedCollectionTask.Start();

                        if (workItemTypesTask != null)
                        {
                            // Blocks until the types are loaded; the server element task keeps
                            // running in the meantime.
                            workItemTypes = workItemTypesTask.Result;
                        }

                        if (serverElementBaseTask != null)
                        {
                            serverElementBases = serverElementBaseTask.Result;
                        }

                        // If any meta info's work item type has changed, both ref flags are set
                        // and the tree is updated in place before the sections are generated.
                        if (checkWiTypeChange)
                        {
                            List<SmartDocsMetaInfo> updateMetaInfoList = CheckWorkItemTypeChangeAndGetUpdateMetaInfoList(smartDocsMetaInfoList, serverElementBases, smartDocsTemplate);
                            if (updateMetaInfoList != null && updateMetaInfoList.Count > 0)
                            {
                                isWiTypeChanged = true;
                                metaInfoUpdated = true;
                                UpdateSmartDocsMetaInfoCollectionRecursivelyForChangeType(smartDocsMetaInfo, updateMetaInfoList);
                            }
                        }

                        // Test case details are awaited here only when not caching. When caching,
                        // they stay null for generation, and the background task awaits them, so
                        // generation does not wait for them.
                        if (!cacheDisplayProperties && testCaseDetailedCollectionTask != null)
                        {
                            testCaseDetailedCollection = testCaseDetailedCollectionTask.Result;
                        }
                        // The sections are built from the flat list with the loaded elements and
                        // types. !cacheDisplayProperties and the test case details are passed
                        // along together.
                        smartDocsSections = GenerateSmartDocsSectionCollection(smartDocsMetaInfoList, serverElementBases, smartDocsTemplate, workItemTypes, isReadOnly, !cacheDisplayProperties, testCaseDetailedCollection, true, tzoffset);

                        if (cacheDisplayProperties && smartDocsSections != null && smartDocsSections.Count > 0)
                        {
                            // The key is returned through the ref parameter before the cache write
                            // runs, so the cached data may not yet be present when the caller
                            // first uses it.
                            string displayPropertiesRedisGuid = System.Guid.NewGuid().ToString();
                            displayPropertiesRedisKey = displayPropertiesRedisGuid;
                            // The token is read on the request thread, because HttpContext.Current
                            // is not normally available inside Task.Run.
                            string accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
                            Task.Run(() =>
                            {
                                if (testCaseDetailedCollectionTask != null)
                                {
                                    testCaseDetailedCollection = testCaseDetailedCollectionTask.Result;
                                }
                                CacheDisplayPropertiesInRedis(displayPropertiesRedisGuid, smartDocsSections, serverElementBases, testCaseDetailedCollection, accessTokenKey, tzoffset,listcolumnRefNames);
                            });
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetSmartDocsSectionFlatCollection");
            return smartDocsSections;
        }

        /// <summary>
        /// Overload for callers that already hold the server elements. It loads the types
        /// synchronously if they are missing, passes no test case details and forwards
        /// reviewItemInfos. Display properties are cached only when there is more than one section,
        /// unlike the other overload, which caches when there is at least one. It caches with an
        /// empty token and without column ref names.
        /// </summary>
        public SmartDocsSectionCollection GetSmartDocsSectionFlatCollection(SmartDocsMetaInfo smartDocsMetaInfo,
            IServerElementBase[] serverElementBases, SmartDocsTemplate smartDocsTemplate, ref string displayPropertiesRedisKey, bool cacheDisplayProperties = true,
            bool isReadOnly = false, bool getLatestRevision = true,ICollection<string> workItemTypes = null, float tzoffset = 0, List<ReviewItemInfo> reviewItemInfos = null)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetSmartDocsSectionFlatCollection");
            SmartDocsSectionCollection smartDocsSections = null;
            try
            {
                if (smartDocsMetaInfo != null)
                {
                    List<SmartDocsMetaInfo> smartDocsMetaInfoList = new List<SmartDocsMetaInfo>();
                    // The tree is flattened into the same list shape the other overload uses.
                    SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(smartDocsMetaInfo, ref smartDocsMetaInfoList);
                    if (smartDocsMetaInfoList.Count > 0)
                    {
                        if (workItemTypes == null)//-- To Avoid the extra DB fetching when calling from Save as method
                        {
                            // Read from mPersistenceServer only, because this overload has no
                            // change-project option.
                            workItemTypes = mPersistenceServer.GetWorkitemTypes(null);
                        }


                        smartDocsSections = GenerateSmartDocsSectionCollection(smartDocsMetaInfoList, serverElementBases, smartDocsTemplate, workItemTypes, isReadOnly, !cacheDisplayProperties, null, true, tzoffset, reviewItemInfos);

                        if (cacheDisplayProperties && smartDocsSections != null && smartDocsSections.Count > 1)
                        {
                            string displayPropertiesRedisGuid = System.Guid.NewGuid().ToString();
                            displayPropertiesRedisKey = displayPropertiesRedisGuid;
                            // Runs in the background; the key goes back to the caller at once, and
                            // any failure in the cache write is not seen here.
                            Task.Run(() =>
                            {
                                CacheDisplayPropertiesInRedis(displayPropertiesRedisGuid, smartDocsSections, serverElementBases, null, string.Empty, tzoffset);
                            });
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged, and the sections built so far, or null, are returned.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetSmartDocsSectionFlatCollection");
            return smartDocsSections;
        }      
        #endregion
    }
}
