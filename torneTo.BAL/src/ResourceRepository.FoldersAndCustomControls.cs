/*
 * Part of the resource repository that covers folders, file status, work-item description images
 * and custom-control XML, all through the shared mSourceControl and mPersistenceServer fields.
 * GetFileStatus turns a work item id or relative path into a full server path and reads its
 * checkout state and latest changeset. AddFolder creates a folder either on the local disk under a
 * template folder or on the source-control server, followed by a meta-file update;
 * CreateNestedFolders walks a slash path and calls AddFolder once per segment. The two description
 * savers build an HTML img tag in MakeDescriptionWithImage and merge it into the element's
 * description. The custom-control methods read and merge one XML file inside a given folder.
 */
using HtmlAgilityPack;
using torneTo.BAL.Repositories;
using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using torneTo.Web.Persistence;
using System.Xml;
using System.Xml.Linq;

namespace torneTo.BAL
{
    /// <summary>
    /// Provide all the methods that are responsible to user's resources.
    /// </summary>
    public partial class ResourceRepository : IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Method used for get File Status.
        /// </summary>
        /// <param name="item">WorkItem id or path of the item
        /// If withWorkItem is true then "item" should be item id else should be item path</param>
        /// <param name="withWorkItem">Flag to decide whether "item" parameter is workitem id or path </param>
        /// <param name="type">Type should be Module type string, which will be used in case of Git</param>
        /// <returns>Returns the status of the file, or null if it could not be determined.</returns>
        public ScItemStatus GetFileStatus(string item, string type, bool withWorkItem = false)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.GetFileStatus:Start");
            ScItemStatus scItemStatus = null;
            // Stays -1 when no source-control item is found at the resolved server path, so
            // callers see -1 rather than a real changeset id.
            int latestChangeSetId = -1;
            string strPath = item;

            // Without source control the method only logs and returns null; it does not throw.
            if (!mSourceControl.IsSourceControl)
            {
                Utility.Log(LogLevel.Warn, "Persistance Server is Null.");
            }
            else
            {
                IServerElement element = null;
                // In work-item mode "item" is a key into ServerElements, and the element is
                // fetched only to confirm that it still exists.
                if (withWorkItem)
                {
                    element = mPersistenceServer.ServerElements[strPath] as IServerElement;
                }

                // A missing element is logged and the method falls through to the end, returning
                // null.
                if (element == null && withWorkItem)
                {
                    Utility.Log(LogLevel.Error, string.Format("{0} not found.Either it is deleted or renamed", "Server Element(" + strPath + ")"));
                }
                else
                {
                    if (withWorkItem)
                    {


                        // The collection is searched by work item id so that the id can be
                        // replaced by the item's relative server path before the lookups below.
                        ScItemCollection scItemCollection = this.GetScItemCollection(type, true, true, false, false,false);
                        ScItem scItem = FindScItemByWorkItemId(strPath, scItemCollection);
                        if (scItem == null)
                        {
                            Utility.Log(LogLevel.Error, string.Format("{0} not found.Either it is deleted or renamed", strPath));
                            Utility.Log(LogLevel.Error, "ResourceRepository.GetFileStatus::End");
                            return scItemStatus;
                        }
                        item = scItem.RelServerPath;
                    }
                    // An exception already recorded on the source-control object ends the call
                    // with null before any server path is built.
                    if (mSourceControl.LastException != null)
                    {
                        Utility.Log(LogLevel.Warn, "sourceControl.LastException::" + mSourceControl.LastException.Message);
                        Utility.Log(LogLevel.Error, "ResourceRepository.GetFileStatus::End");
                        return scItemStatus;
                    }

                    if (mSourceControl.ActiveRootDirectory == null)
                    {
                        Utility.Log(LogLevel.Warn, "sourceControl.ActiveRootDirectory is null");
                        Utility.Log(LogLevel.Error, "ResourceRepository.GetFileStatus::End");
                        return scItemStatus;
                    }

                    string serverPath;
                    // The relative path is appended with no separator added between the two parts,
                    // so "item" must carry its own leading separator.
                    serverPath = mSourceControl.ServerPath + item;

                    // Unlike the other not-found cases, which return null, an unknown server path
                    // raises a fault with status ResourceNotFound, sent as HTTP 500.
                    if (!mSourceControl.ActiveRootDirectory.IsServerItem(serverPath, true))
                    {
                        Utility.Log(LogLevel.Warn, string.Format("{0} not found.Either it is deleted or renamed", serverPath));
                        throw new WebFaultException<ExceptionDetails>(
                             new ExceptionDetails
                             {
                                 Status = (int)WAStatusCode.ResourceNotFound
                             },
                            HttpStatusCode.InternalServerError
                           );
                    }

                    ISourceControlItemStatus status = mSourceControl.ActiveRootDirectory.GetFileStatus(serverPath);

                    // The item is looked up by server path first, and Get is the fallback when
                    // that lookup returns null.
                    ISourceControlItem sourceControlItem = mSourceControl.ActiveRootDirectory.GetByServerPath(serverPath) ??
                        mSourceControl.ActiveRootDirectory.Get(serverPath);
                    if (sourceControlItem == null)
                        sourceControlItem = mSourceControl.ActiveRootDirectory.Get(serverPath) as ISourceControlFile;

                    if (sourceControlItem != null)
                    {
                        // The item is read as a file so that its latest changeset id can be copied
                        // into the result.
                        latestChangeSetId = ((ISourceControlFile)sourceControlItem).LatestChangeSetID;
                    }

                    // Two flags come from one status value: CheckedOut means checked out to the
                    // current user, and CheckedOutToOther means checked out to someone else.
                    scItemStatus = new ScItemStatus
                    {
                        IsCheckedOut = status.ItemStatus == ItemStatuses.CheckedOut,
                        CheckedoutBy = status.CheckedOutBy,
                        IsCheckedByOther = status.ItemStatus == ItemStatuses.CheckedOutToOther,
                        LatestChangeSetID = latestChangeSetId
                    };
                }
            }
            Utility.Log(LogLevel.Error, "ResourceRepository.GetFileStatus::End");
            return scItemStatus;
        }

        /// <summary>
        /// Method used for adding a folder in Template or Library folder path.
        /// If the folder is added in Template folder then isTemplateFolder flag needs to be setted as true
        /// If the folder is added in Library folder then isTemplateFolder flag needs to be setted as false
        /// </summary>
        /// <param name="folderName">Folder name </param>
        /// <param name="parentFolder">Parent Folder Path</param>
        /// <param name="type">Type( Text,Graphics,Tabular. e.t.c) </param>
        /// <param name="waitForTFVCFolderCreation">Type ( Indicating that the folder creation need to be in sync mode)</param>
        /// <param name="isTemplateFolder">Type ( Indicating that the folder operation is for Template folders)</param>
        /// <returns>Returns ScFolderItem object</returns>
        public ScFolderItem AddFolder(string folderName, string parentFolder, string type, bool waitForTFVCFolderCreation = false, bool isTemplateFolder = false)
        {
            Utility.Log(LogLevel.Error, "ResourceRepository.AddFolder::Start");
            ScFolderItem scFolder = null;
            // An absent collectionName setting becomes an empty string; both branches below use
            // this value.
            var collectionName = (mPersistenceServer.ServerSettings.Settings["collectionName"] ?? string.Empty).ToString();

            // The template branch works only on the local disk and makes no source-control call.
            if (isTemplateFolder)
            {
                FileType fileType;
                // If "type" does not parse as a FileType, nothing is created and null is returned
                // without an error.
                if (Enum.TryParse(type, out fileType))
                {
                    var tfsServerUri = mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();

                    var myMetaFolderName = CommonUtility.GetMyMetaTemplateFolderPath(fileType);

                    var folderBaseName = CommonUtility.GetServerCompatibleFolderName(tfsServerUri, collectionName, myMetaFolderName);

                    // The local base is "<meta folder>\<server-compatible name>", so each server
                    // and collection pair gets its own folder under the meta template folder.
                    string localPath = String.Format("{0}\\{1}", myMetaFolderName, folderBaseName);

                    string relPath = CommonUtility.GetPathWithoutRootName(parentFolder);

                    // For example, a base of "M\B", a relPath of "x" and a folderName of "y" give
                    // "M\B\x\y".
                    string fullPath = String.Format("{0}\\{1}\\{2}", localPath, relPath, folderName);

                    // Both paths are resolved to absolute form and given exactly one trailing
                    // separator, so the prefix test cannot match a sibling such as "M\B2" when the
                    // base is "M\B". Any ".." in relPath or folderName that climbs out of the base
                    // fails the test and raises InvalidInputParameters.
                    string baseFullPath = Path.GetFullPath(localPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    string resolvedFullPath = Path.GetFullPath(fullPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    if (!resolvedFullPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
                    {
                        Utility.Log(LogLevel.Error, "ResourceRepository.AddFolder::End");
                        throw new CustomWebServiceException(WAStatusCode.InvalidInputParameters, "Invalid in parameters");
                    }


                    // An existing directory is reported with status FolderAlreadyExists rather
                    // than reused.
                    if (Directory.Exists(fullPath))
                    {
                        Utility.Log(LogLevel.Error, "Folder already exists");
                        ExceptionDetails exceptionDetails = new ExceptionDetails();
                        exceptionDetails.Details = string.Format("{0} already exists", folderName);
                        exceptionDetails.Status = (int)WAStatusCode.FolderAlreadyExists;
                        Utility.Log(LogLevel.Error, "ResourceRepository.AddFolder::End");
                        throw new WebFaultException<ExceptionDetails>(
                             exceptionDetails,
                            HttpStatusCode.InternalServerError
                           );
                    }
                    
                        Directory.CreateDirectory(fullPath);
                    

                    // The returned path joins the parent as given with a forward slash: "/Lib" and
                    // "New" give "/Lib/New".
                    scFolder = new ScFolderItem
                    {
                        Name = folderName,
                        Children = new ScItemCollection(),
                        RelServerPath = string.Format("{0}/{1}", parentFolder, folderName)
                    };
                }
            }
            else
            {
                // The server branch needs both names and an active root directory; otherwise it
                // raises InvalidInputParameters from the else branch at the end.
                if (!string.IsNullOrEmpty(folderName) &&
                !string.IsNullOrEmpty(parentFolder) &&
                mSourceControl.IsSourceControl && mSourceControl.ActiveRootDirectory != null
                )
                {

                    var projectName = (mPersistenceServer.ServerSettings.Settings["SetProjectName"]).ToString();
                    var collectionId = (mPersistenceServer.ServerSettings.Settings["collectionId"]).ToString();

                    // At first this model holds only the folder name. It is used for the existence
                    // check, and after creation its ScItemMetaFileInfo is swapped for the full
                    // item before the meta-file update.
                    ScItemDirectoryUpdationModel metaFileInfo = new ScItemDirectoryUpdationModel()
                    {
                        ScItemMetaFileInfo = new ScFolderItem { Name = folderName },
                        ParentServerPath = parentFolder,
                        TFSServerUri = mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString(),
                        TFSProjectUri = mPersistenceServer.ServerSettings.Settings["SetProjectUri"].ToString(),
                        TeamName = (mPersistenceServer.ServerSettings.Settings["connectedteamfolder"] ?? string.Empty).ToString(),
                        GitRepoName = CommonUtility.GetGitProjectBasedRepoName(projectName,collectionName,collectionId),
                        FileType = type,
                        ScFolderName = mSourceControl.ActiveRootDirectory.Name
                    };
                    OperationResult existResult = mSourceControl.IsScItemAlreadyExist(metaFileInfo);
                    // Because of short-circuit evaluation, Tag is cast to bool only when the check
                    // did not fail. A true Tag means the folder already exists.
                    if (existResult.OperationStatus == OperationStatusTypes.Failed ||
                        (bool)existResult.Tag
                        )
                    {
                        if (existResult.OperationStatus == OperationStatusTypes.Failed)
                        {
                            Utility.Log(LogLevel.Error, "Folder not exists");
                        }
                        else if (((bool)existResult.Tag))
                        {
                            Utility.Log(LogLevel.Error, "Folder already exists");
                        }
                        // A failed check maps to FolderCreationFailed with "Failed to add X on
                        // server"; an existing folder maps to FolderAlreadyExists.
                        bool existCheckFailed = existResult.OperationStatus == OperationStatusTypes.Failed;
                        ExceptionDetails exceptionDetails = new ExceptionDetails();
                        exceptionDetails.Details = existCheckFailed ? string.Format("Failed to add {0} on server", folderName) : string.Format("{0} already exists", folderName);
                        exceptionDetails.Status = (int)(existCheckFailed ? WAStatusCode.FolderCreationFailed : WAStatusCode.FolderAlreadyExists);
                        Utility.Log(LogLevel.Error, "ResourceRepository.AddFolder::End");
                        throw new WebFaultException<ExceptionDetails>(
                             exceptionDetails,
                            HttpStatusCode.InternalServerError
                           );
                    }
                    
                    string serverItemFullPath = GetServerPath(parentFolder);
                    // The name gets a leading slash so it can be appended directly: "New" becomes
                    // "/New". From here on, messages show the slash-prefixed name.
                    folderName = folderName.StartsWith("/") ? folderName : "/" + folderName;
                    string completePath = serverItemFullPath + folderName;
                    if (mSourceControl.ActiveRootDirectory == null)
                    {
                        Utility.Log(LogLevel.Error, "sourceControl.ActiveRootDirectory is null");
                        return scFolder;
                    }
                    // This is a second existence check, made directly against the root directory
                    // on the full server path.
                    if (mSourceControl.ActiveRootDirectory.IsServerItem(completePath, false))
                    {
                        ExceptionDetails exceptionDetails = new ExceptionDetails();
                        exceptionDetails.Details = string.Format("{0} already exists", folderName);
                        exceptionDetails.Status = (int)WAStatusCode.FolderAlreadyExists;
                        Utility.Log(LogLevel.Error, "ResourceRepository.AddFolder::End");
                        throw new WebFaultException<ExceptionDetails>(
                             exceptionDetails,
                            HttpStatusCode.InternalServerError
                           );
                    }


                    // The leading slash is dropped so that the collection-relative path is, for
                    // example, "Lib" + "/New" = "Lib/New".
                    if (parentFolder.StartsWith("/"))
                    {
                        parentFolder = parentFolder.Remove(0,1);
                    }

                    var collectionRelativePath = parentFolder + folderName;
                    // When waitForTFVCFolderCreation is true, that value is passed here;
                    // CreateNestedFolders passes true so that each parent is ready before its
                    // child is added.
                    OperationResult createFolderResult = mSourceControl.ActiveRootDirectory.CreateFolderByServerPath(completePath, collectionRelativePath, waitForTFVCFolderCreation);
                    if (createFolderResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // On success, Tag holds the created folder, and its name, path,
                        // description and tags fill the result.
                        ISourceControlFolder folder = createFolderResult.Tag as ISourceControlFolder;
                        TfsUserInfo tfsUserInfo = mPersistenceServer.TfsLoggedInUserInfo;
                        scFolder = new ScFolderItem
                        {
                            Name = folder.Name,
                            RelServerPath = GetRelativePath(folder.Path, false),
                            Description = folder.Description,
                            Tags = folder.Tags,
                            CreatedBy = tfsUserInfo.AccountName,
                            CreatedByName = tfsUserInfo.DisplayName,
                            CreatedDate = CommonUtility.ConvertDateTimeToLocal(DateTime.UtcNow)
                        };

                        // The full item, with creator and date, replaces the name-only item so
                        // that the meta file records every field.
                        metaFileInfo.ScItemMetaFileInfo = scFolder;

                        // If the meta-file update fails, the fault is raised after the folder has
                        // already been created on the server.
                        if (mSourceControl.UpdateScItemDirectory(metaFileInfo, ScItemDirectoryUpdationAction.Add).OperationStatus != OperationStatusTypes.Success)
                        {
                            Utility.Log(LogLevel.Warn, string.Format("Failed to update meta file for {0}", folderName));
                            throw new WebFaultException<ExceptionDetails>(
                                 new ExceptionDetails
                                 {
                                     Details = string.Format("Failed to update meta file for {0}", folderName),
                                     Status = (int)WAStatusCode.FolderCreationFailed
                                 },
                                HttpStatusCode.InternalServerError
                               );
                        }

                        if (type == FileType.VariantManagement.ToString())
                        {
                            VariantManagementRepository MnRepo = new VariantManagementRepository(mPersistenceServer);
                        }
                    }
                    else
                    {
                        // The server's message and any exception object are logged before the
                        // FolderCreationFailed fault is raised.
                        Utility.Log(LogLevel.Warn, createFolderResult.Message);
                        if (createFolderResult.ExceptionObject != null)
                        {
                            Utility.Log(LogLevel.Warn, createFolderResult.ExceptionObject);
                        }
                        throw new WebFaultException<ExceptionDetails>(
                             new ExceptionDetails
                             {
                                 Details = string.Format("Failed to add {0} on server", folderName),
                                 Status = (int)WAStatusCode.FolderCreationFailed
                             },
                            HttpStatusCode.InternalServerError
                           );
                    }

                }
                else
                {
                    throw new CustomWebServiceException(WAStatusCode.InvalidInputParameters, "Invalid in parameters");
                }
            }
            Utility.Log(LogLevel.Error, "ResourceRepository.AddFolder::End");
            return scFolder;
        }

        /// <summary>
        /// Method used for creating a nested folder in entire Library folder or Template folders path
        /// If the folder is added in Template folder then module needs to be passed as empty
        /// If the folder is added in Library folder then module needs to be passed as appropriate Library module type
        /// </summary>
        /// <param name="folderPath">Folder name with nested path# </param>
        /// <param name="module">Library module type# </param>
        /// <returns>Returns Operation result object</returns>
        public OperationResult CreateNestedFolders(string folderPath, string module)
        {
            DebugLogger.LogStart("ResourceRepository", "CreateNestedFolders");
            // The result starts as Failed and stays that way during the loop; the catch block
            // below depends on this.
            OperationResult createFolderOperation = new OperationResult(OperationStatusTypes.Failed);
            // A path of length 0 or 1, such as "" or "/", returns Success with the path unchanged,
            // and nothing is created.
            if (folderPath.Length > 1)
            {
                if (folderPath.StartsWith("/"))
                {
                    folderPath = folderPath.Remove(0, 1);
                }
                string parentFolder = "/";
                ScFolderItem scFolder = null;
                // AddFolder is called with isTemplateFolder left false, so every segment goes
                // through the server branch. An empty segment, as in "a//b" or "a/", reaches
                // AddFolder's input check and raises an exception that the catch below does not
                // handle.
                foreach (string folder in folderPath.Split('/'))
                {
                    try
                    {
                        // Creation waits for each folder so that the next segment can use it as
                        // its parent.
                        scFolder = AddFolder(folder, parentFolder, module, true);
                    }
                    catch (WebFaultException<ExceptionDetails> ex)
                    {
                        // The integer status in the fault is turned back into the enum so it can
                        // be compared.
                        var status = (WAStatusCode)Enum.Parse(typeof(WAStatusCode), ex.Detail.Status.ToString());
                        // FolderAlreadyExists is tolerated, so ancestors that already exist are
                        // skipped. Because the result is still Failed at this point, any other
                        // status stops the walk with FolderCreationFailed.
                        if (!(status.Equals(WAStatusCode.FolderAlreadyExists))
                            &&
                            (createFolderOperation.OperationStatus == OperationStatusTypes.Failed)
                            )
                        {
                            ExceptionDetails exceptionDetails = new ExceptionDetails();
                            exceptionDetails.Details = createFolderOperation.Message;
                            exceptionDetails.Status = (int)WAStatusCode.FolderCreationFailed;
                            DebugLogger.LogEnd("ResourceRepository", "CreateNestedFolders");
                            throw new WebFaultException<ExceptionDetails>(
                                 exceptionDetails,
                                HttpStatusCode.InternalServerError
                               );
                        }
                    }
                    // The parent grows one segment per pass. For "a/b/c": "a" is added under "/",
                    // then "b" under "/a", then "c" under "/a/b".
                    if (parentFolder == "/") { parentFolder = "/" + folder; }
                    else
                    {
                        parentFolder = parentFolder + "/" + folder;
                    }
                }
                // scFolder holds the last segment that was actually created. If every segment
                // already existed, Tag is the path with its leading slash removed.
                if (scFolder != null) folderPath = scFolder.Name;
                createFolderOperation = new OperationResult(OperationStatusTypes.Success, folderPath);
            }
            else
            {
                createFolderOperation = new OperationResult(OperationStatusTypes.Success, folderPath);
            }
            DebugLogger.LogEnd("ResourceRepository", "CreateNestedFolders");
            return createFolderOperation;
        }

        /// <summary>
        /// Method used for checking whether the folder is already present in the server
        /// </summary>
        /// <param name="folderName">Folder name </param>
        /// <param name="parentFolder">Parent Folder Path</param>
        /// <param name="type">Type( Text,Graphics,Tabular. e.t.c) </param>
        /// <returns>Returns boolean status</returns>
        public bool CheckFolderAlreadyExist(string folderName, string parentFolder, string type)
        {
            Utility.Log(LogLevel.Error, "ResourceRepository.CheckFolderAlreadyExist::Start");
            bool folderalreadyexists = false;
            // The input rules match AddFolder's server branch: empty names or a missing root
            // directory raise InvalidInputParameters instead of returning false.
            if (!string.IsNullOrEmpty(folderName) &&
           !string.IsNullOrEmpty(parentFolder) &&
           mSourceControl.IsSourceControl && mSourceControl.ActiveRootDirectory != null
           )
            {
                string serverItemFullPath = GetServerPath(parentFolder);

                // The full path is built in the same way as in AddFolder, so both methods test the
                // same server path.
                folderName = folderName.StartsWith("/") ? folderName : "/" + folderName;
                string completePath = serverItemFullPath + folderName;
                if (mSourceControl.ActiveRootDirectory == null)
                {
                    folderalreadyexists = false;
                }
                // True only when an item exists at exactly that server path.
                if (mSourceControl.ActiveRootDirectory.IsServerItem(completePath, false))
                {
                    folderalreadyexists = true;
                }
            }
            else
            {
                throw new CustomWebServiceException(WAStatusCode.InvalidInputParameters, "Invalid in parameters");
            }
            Utility.Log(LogLevel.Error, "ResourceRepository.CheckFolderAlreadyExist::End");
            return folderalreadyexists;
        }

        /// <summary>
        /// SaveAsImage.
        /// </summary>
        /// <param name="imageStream">Image Stream.</param>
        /// <param name="wId">WorkItem id.</param>
        /// <param name="itemName">itemName</param>
        public void SaveAsImage(Stream imageStream, string wId, string itemName)
        {
            Utility.Log(LogLevel.Error, "ResourceRepository.SaveMockupAsImage::Start");
            try
            {
                // Without source control the method only logs, and the description is left as it
                // is.
                if (!mSourceControl.IsSourceControl)
                {
                    Utility.Log(LogLevel.Warn, "Persistance Server is Null.");
                }
                else
                {

                    IServerElement element = mPersistenceServer.ServerElements[wId] as IServerElement;

                    if (element == null)
                    {
                        Utility.Log(LogLevel.Error, string.Format("{0} not found.Either it is deleted or renamed", "Server Element(" + wId + ")"));
                    }
                    else
                    {
                        // The element is synced before its description is read, so the merge
                        // builds on the current server value.
                        element.SyncToLatest();

                        string oldDesc = string.Empty;

                        // With that credential key present and the configuration state set, the
                        // image is uploaded and written through element.Description. Otherwise the
                        // System.Description field is used and the image is saved to a temp file.
                        if (mPersistenceServer.ServerSettings.ServerCredential.Items.ContainsKey("CreoAuthAccessToken") && CommonUtility.HasConfigurationState(ConfigurationStateFields.DESC_TO_ENG_CHNAGE_ENABLED))
                        {
                            oldDesc = element.Description;
                            string newDescription = MakeDescriptionWithImage(oldDesc, itemName, imageStream, true);
                            element.Description = newDescription;
                            element.Save(true);
                        }
                        else
                        {
                            // If the element has no description field, nothing is saved.
                            IServerElementProperty field = element.Properties["System.Description"];
                            if (field != null)
                            {
                                oldDesc = field.Value.ToString();
                                string newDescription = MakeDescriptionWithImage(oldDesc, itemName, imageStream, false);
                                field.Value = newDescription;
                                element.Save(true);
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Every exception is logged and swallowed, so the caller gets no sign of failure.
                DebugLogger.LogError(ex);
            }
            Utility.Log(LogLevel.Error, "ResourceRepository.SaveMockupAsImage::End");
        }

        /// <summary>
        /// Builds an img tag with id "saveAsImg" and merges it into oldDesc. An earlier image with
        /// that id is replaced in place; otherwise the new content is put in front. If no tag could
        /// be built, oldDesc is returned unchanged. The optional tags and description text are used
        /// only on the upload route.
        /// </summary>
        private string MakeDescriptionWithImage(string oldDesc, string itemName, Stream imageStream, bool isVso, string startTag="",string endTag="", string description = "")
        {
            // Only the name part of itemName is taken (a folder part of either separator is dropped), so the
            // image is written in the temp folder itself.
            string path = Path.GetTempPath() + "\\" + Path.GetFileName(itemName?.Replace('\\', '/')) + CONST_PNG_EXTENSION;
            Uri imgUri;
            string newDesc = string.Empty;
            Image img;
            string imgName;
            OperationResult result;
            string imgUrl;
            Image image;
            if (isVso)
            {
                // The image is decoded so that its width and height can be written into the tag.
                img = Image.FromStream(imageStream);
                imgName = itemName + ".Png";
                result = mPersistenceServer.UploadFileToTfsServer(imageStream, imgName);

                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    imgUrl = result.Tag as string;

                    // If the upload fails or Tag is not a string, newDesc stays empty and oldDesc
                    // is returned as it was.
                    if(imgUrl != null)
                    {
                        imgUri = new Uri(imgUrl);
                        newDesc = "<img id=\"saveAsImg\" src=\""
                                + imgUri + "\" width=\"" + img.Width.ToString() + "\" height=\"" + img.Height.ToString() + "\" class=\"img-responsive\" />";
                        if (!string.IsNullOrEmpty(description)) {
                            // With a description, the result is the start tag, a paragraph with
                            // the text, the img tag, a break and the end tag. For example,
                            // "<div>", "Step" and "</div>" give " <div><p>Step</p><img
                            // …/></br></div>".
                            newDesc = string.Format(" {0}<p>{1}</p>{2}</br>{3}", startTag,description,newDesc,endTag);
                        }
                    }
                }
            }
            else
            {
                image = Image.FromStream(imageStream);
                image.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                imgUri = new Uri(path);
                newDesc = "<img alt=\"Embedded Image\" id=\"saveAsImg\" src=\""
                            + imgUri + "\" width=\"" + image.Width.ToString() + "\" height=\"" + image.Height.ToString() + "\" class=\"img-responsive\" />";
            }

            // Merge rules: no new tag returns oldDesc, an empty oldDesc returns the new tag alone,
            // and otherwise the new tag goes into the existing HTML.
            if (string.IsNullOrEmpty(newDesc))
            {
                return oldDesc;
            }
            else if (string.IsNullOrEmpty(oldDesc))
            {
                return newDesc;
            }
            else
            {
                HtmlNode currentnode = null;
                HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
                doc.LoadHtml(oldDesc);
                // Only the first img with id saveAsImg is replaced, so the rest of the
                // description's HTML is kept.
                HtmlNodeCollection imgNodes = doc.DocumentNode.SelectNodes("//img[@id=\"saveAsImg\"]");

                if (imgNodes != null)
                {
                    foreach (HtmlNode imgNode in imgNodes)
                    {
                        if (imgNode.Id == "saveAsImg")
                        {
                            currentnode = imgNode;
                            break;
                        }
                    }
                }

                if (currentnode != null)
                {
                    var node = HtmlNode.CreateNode(newDesc);
                    currentnode.ParentNode.ReplaceChild(node, currentnode);
                    return doc.DocumentNode.InnerHtml;
                }
                else
                {
                    // With no earlier saved image, the new tag is put in front of the old
                    // description.
                    return newDesc + oldDesc;
                }
            }
        }

        /// <summary>
        /// Save Use Case Steps And Image
        /// </summary>
        /// <param name="imageStream"></param>
        /// <param name="imageDescription"></param>
        /// <param name="wId"></param>
        /// <param name="fileType"></param>
        /// <param name="fileName"></param>
         public void SaveDescAndImageinWiDescription(Stream imageStream, string imageDescription, string wId, string fileType, string fileName,string startTag,string endTag,bool maintainOldDescription)
        {
            Utility.Log(LogLevel.Error, "ResourceRepository.SaveUseCaseStepsAndImage::Start");
            try
            {
                if (!mSourceControl.IsSourceControl)
                {
                    Utility.Log(LogLevel.Warn, "Persistance Server is Null.");
                }
                else
                {
                    int aid;
                    // A wId that is not a number leaves aid at 0, and that is the id looked up.
                    int.TryParse(wId, out aid);
                    int[] itemIds = { aid };

                    IServerElement element = null;
                    var ret = mPersistenceServer.ServerElements.Get(itemIds);
                    // Only the first returned element is used; a null or empty result is logged as
                    // not found.
                    if (ret != null && ret.Length != 0) element = ret[0] as IServerElement;

                    if (element == null)
                    {
                        Utility.Log(LogLevel.Error, string.Format("{0} not found.Either it is deleted or renamed", "Server Element(" + wId + ")"));
                    }
                    else
                    {
                        string oldDesc = string.Empty;
                        string newDescription = string.Empty;
                        // Only the credential key decides the route here; there is no
                        // configuration-state check as in SaveAsImage.
                        if (mPersistenceServer.ServerSettings.ServerCredential.Items.ContainsKey("CreoAuthAccessToken"))
                        {
                            // With maintainOldDescription the current description is kept and any
                            // earlier saveAsImg image is replaced. Without it, a fresh description
                            // is built from the image, the text and the wrapping tags, and the
                            // existing one is discarded.
                            if (maintainOldDescription)
                            {
                                oldDesc = element.Description;
                                newDescription = MakeDescriptionWithImage(oldDesc, fileName, imageStream, true);

                            }
                            else
                            {
                                newDescription = MakeDescriptionWithImage(string.Empty, fileName, imageStream, true,startTag,endTag,imageDescription);
                            }
                            // An empty result, such as a failed upload with no old description
                            // kept, leaves the element unsaved.
                            if (!string.IsNullOrEmpty(newDescription))
                            {
                                element.Description = newDescription;
                                element.Save(true);
                            }
                        }
                        else
                        {
                            IServerElementProperty field = element.Properties["System.Description"];
                            if (field != null)
                            {
                                if (maintainOldDescription)
                                {
                                    oldDesc = field.Value.ToString();
                                    newDescription = MakeDescriptionWithImage(oldDesc, fileName, imageStream, false);
                                }
                                else
                                {
                                    // On the field route, a fresh description comes from the
                                    // shared helper instead of MakeDescriptionWithImage.
                                    newDescription = CommonUtility.GenerateWiDescriptionWithSnapshotAndDesc(fileName, imageStream, imageDescription,startTag,endTag, false, false, null);
                                }
                                if (!string.IsNullOrEmpty(newDescription))
                                {
                                    field.Value = newDescription;
                                    element.Save(true);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, as in SaveAsImage.
                DebugLogger.LogError(ex);
            }
            Utility.Log(LogLevel.Error, "ResourceRepository.SaveUseCaseStepsAndImage::End");
        }

        /// <summary>
        /// SaveAsCustomControls.
        /// </summary>
        /// <param name="customControlsXmlStream">customControlsXmlStream </param>
        /// <param name="folderPath">folderPath</param>
        /// <param name="controlGroupName">controlGroupName</param>
        /// <param name="controlID">controlID</param>
        /// <param name="isReplace">isReplace</param>
        /// <returns>Returns Stream.</returns>
        public Stream SaveAsCustomControls(Stream customControlsXmlStream, string folderPath, string controlGroupName, string controlID, bool isReplace)
        {
            Utility.Log(LogLevel.Error, "ResourceRepository.SaveAsCustomControls :: Start");
            Stream fileStream = null;
            try
            {

                if (!mSourceControl.IsSourceControl)
                {
                    Utility.Log(LogLevel.Warn, "Persistance Server is Null.");
                }
                else
                {
                    // The target folder is created if it is missing, so both the merge branch and
                    // the new-file branch can write into it.
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }
                    // The folder path and file name are joined with no separator added.
                    string customControlsXmlFilePath = folderPath + CONST_CUSTOM_CONTROLS_FILE_NAME;
                    // An existing file is merged node by node. When there is no file, the incoming
                    // XML is saved as the whole file.
                    if (File.Exists(customControlsXmlFilePath))
                    {
                        XmlNode customControl = null;

                        XmlDocument xDoc = new XmlDocument();
                        xDoc.Load(customControlsXmlFilePath);
                        XmlElement rootNode = xDoc.DocumentElement;

                        if (rootNode != null)
                        {

                            // The group is found by its name attribute. ToXPathLiteral quotes the
                            // name so that quotes inside it do not break the query. If no group
                            // matches, the file is left unchanged.
                            XmlNode controlGroup = rootNode.SelectSingleNode("//ControlGroup[@name=" + CommonUtility.ToXPathLiteral(controlGroupName) + "]");

                            if (controlGroup != null)
                            {
                                XmlDocument xmlDoc = new XmlDocument();
                                // With no resolver, external references such as a DTD in the
                                // incoming XML are not fetched while loading.
                                xmlDoc.XmlResolver = null;
                                xmlDoc.Load(customControlsXmlStream);
                                if (xmlDoc.DocumentElement != null)
                                {
                                    // The incoming root is imported into xDoc because a node can
                                    // only be inserted into the document that owns it.
                                    customControl = xDoc.ImportNode(xmlDoc.DocumentElement, true);
                                }


                                if (customControl != null)
                                {
                                    // The query starts with "//", so it searches from the document
                                    // root and repeats the group-name filter to limit matches to
                                    // the same group.
                                    XmlNode nodeExists = controlGroup.SelectSingleNode("//ControlGroup[@name=" + CommonUtility.ToXPathLiteral(controlGroupName) + "]//Control[@id=" + CommonUtility.ToXPathLiteral(controlID) + "]");
                                    // A new control id is appended. An existing one is replaced
                                    // only when isReplace is set; otherwise it stays as it is,
                                    // though the file is still saved.
                                    if (nodeExists == null)
                                    {
                                        controlGroup.AppendChild(customControl);
                                    }
                                    else if (isReplace)
                                    {
                                        controlGroup.ReplaceChild(customControl, nodeExists);
                                    }
                                    xDoc.Save(customControlsXmlFilePath);

                                }
                            }


                        }
                    }
                    else
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(customControlsXmlStream);
                        xmlDoc.Save(customControlsXmlFilePath);
                    }

                    // The returned stream is open on the saved file, and the caller must dispose
                    // it. The method returns null without source control or after a logged
                    // exception.
                    fileStream = new StreamReader(customControlsXmlFilePath).BaseStream;
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            Utility.Log(LogLevel.Error, "ResourceRepository.SaveAsCustomControls :: End");
            return fileStream;
        }

        /// <summary>
        /// GetCustomControls.
        /// </summary>
        /// <param name="folderPath">folderPath </param>
        /// <returns>Returns Stream.</returns>
        public Stream GetCustomControls(string folderPath)
        {
            Utility.Log(LogLevel.Error, "ResourceRepository.GetCustomControls :: Start");
            Stream fileStream = null;
            try
            {

                if (!mSourceControl.IsSourceControl)
                {
                    Utility.Log(LogLevel.Warn, "Persistance Server is Null.");
                }
                else
                {
                    // Returns null when the file is absent, when there is no source control, or
                    // after a logged exception. A returned stream must be disposed by the caller.
                    if (File.Exists(folderPath + CONST_CUSTOM_CONTROLS_FILE_NAME))
                    {
                        fileStream = new StreamReader(folderPath + CONST_CUSTOM_CONTROLS_FILE_NAME).BaseStream;
                    }
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            Utility.Log(LogLevel.Error, "ResourceRepository.GetCustomControls :: End");
            return fileStream;
        }

        /// <summary>
        /// IsCustomControlXmlAlreadyExists.
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        public bool IsCustomControlXmlAlreadyExists(string folderPath)
        {
            Utility.Log(LogLevel.Error, "ResourceRepository.IsCustomControlXmlAlreadyExists :: Start");
            bool isCustomControlXmlAlreadyExists = false;
            try
            {

                if (!mSourceControl.IsSourceControl)
                {
                    Utility.Log(LogLevel.Warn, "Persistance Server is Null.");
                }
                else
                {
                    // Only the presence of the file is checked; its content is not read. Any
                    // exception results in false.
                    if (File.Exists(folderPath + CONST_CUSTOM_CONTROLS_FILE_NAME))
                    {
                        isCustomControlXmlAlreadyExists = true;
                    }
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            Utility.Log(LogLevel.Error, "ResourceRepository.IsCustomControlXmlAlreadyExists :: End");
            return isCustomControlXmlAlreadyExists;
        }
        #endregion Public Methods
    }
}
