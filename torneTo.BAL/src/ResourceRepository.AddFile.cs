/*
 * Adds a file of a given type under a parent folder in source control, optionally tied to a work
 * item, and records it in the source-control item directory. Server settings are read first to
 * build an ScItemDirectoryUpdationModel, which drives the existence check and, after a successful
 * add, the directory update. Empty content may be filled from a type-specific template stream
 * before the branch on withWorkItem: one branch creates or loads a work item, saves it and names
 * the file with its id; the other may reshape the content and adds the file by stream or by
 * content id. Both branches then write indexing metadata when the type has a repository, build the
 * returned ScFileItem, update the directory and may check the file out. Every failure surfaces as
 * a WebFaultException carrying ExceptionDetails.
 */
using torneTo.BAL.Models;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using torneTo.Web.WordImport;
using MongoDB.Bson;
using Newtonsoft.Json;
using SFUtility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using System.Web;
using torneTo.BAL.Repositories;

namespace torneTo.BAL
{
    public partial class ResourceRepository : IDisposable
    {
        #region "ManageFile Public APIs"

        /// <summary>
        /// AddFile to Folder.
        /// </summary>

        public ScFileItem AddFile(string name, string parFolder, string type, Stream content, string workItemType = "", string prefix = "", bool checkoutFile = false, bool withWorkItem = false, string workItemId = "", string templateName = "", string areaPath = "", string accessTokenKey = "", string description = "", string tags = "", bool createContent = true, Guid contentId = new Guid(), bool getTemplateFileContent = false)
        {
            DebugLogger.LogDebug("ResourceRepository.AddFile::Start withWorkItem= " + withWorkItem.ToString());
            Utility.Log(LogLevel.Debug, "ResourceRepository.AddFile::Start");
            // Stays null unless one of the two add branches completes; the only other exit that
            // returns it is the missing-root case below.
            ScFileItem tResult = null;

            if (mSourceControl == null)
            {
                DebugLogger.LogDebug("ResourceRepository.AddFile:: mSourceControl=null");
            }
            // Without an active root directory the method returns null instead of throwing, so
            // callers must treat a null result as "nothing added".
            if (mSourceControl.ActiveRootDirectory == null)
            {
                Utility.Log(LogLevel.Debug, "sourceControl.ActiveRootDirectory is null");
                Utility.Log(LogLevel.Debug, "ResourceRepository.AddFile::End");
                return tResult;
            }
            if (mPersistenceServer == null)
            {
                DebugLogger.LogDebug("ResourceRepository.AddFile:: mPersistenceServer == null");
            }
            if (mPersistenceServer.ServerSettings == null)
            {
                DebugLogger.LogDebug("ResourceRepository.AddFile:: mPersistenceServer.ServerSettings == null");
            }
            if (mPersistenceServer.ServerSettings.Settings == null)
            {
                DebugLogger.LogDebug("ResourceRepository.AddFile:: mPersistenceServer.ServerSettings.Settings == null");
            }
            // A null setting value becomes an empty string here; tfsteamName is used much later to
            // choose the team recorded with the indexing metadata.
            string tfsServerUri = (mPersistenceServer.ServerSettings.Settings["SetServerUri"] ?? string.Empty).ToString();
            string tfsProjectUri = (mPersistenceServer.ServerSettings.Settings["SetProjectUri"] ?? string.Empty).ToString();
            string tfsteamName = (mPersistenceServer.ServerSettings.Settings["connectedteamfolder"] ?? string.Empty).ToString();
            DebugLogger.LogDebug("ResourceRepository.AddFile:: PARAM_SERVER_SETTINGS_SERVER_URI= " + tfsServerUri + " TFSProjectUri= " + tfsProjectUri + " TeamName= " + tfsteamName);
            // Unlike the three lines above, there is no null fallback here, and this runs outside
            // the try block below, so a null project name throws straight to the caller.
            string tfsProjectName = mPersistenceServer.ServerSettings.Settings["SetProjectName"].ToString();
            string collectionName;
            string collectionId;
            DebugLogger.LogDebug("ResourceRepository.AddFile:: before scItemDirectoryUpdationModel");
            ScItemDirectoryUpdationModel scItemDirectoryUpdationModel;

            try
            {
                // ScItemMetaFileInfo starts as a bare name/type stub for the existence check and
                // is replaced by the full ScFileItem before the directory update. GitRepoName gets
                // a null collection name when the key is absent or its value is null.
                scItemDirectoryUpdationModel = new ScItemDirectoryUpdationModel
                {
                    ScItemMetaFileInfo = new ScFileItem { Name = name, FileType = type },
                    ParentServerPath = parFolder,
                    TFSServerUri = mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString(),
                    TFSProjectUri = mPersistenceServer.ServerSettings.Settings["SetProjectUri"].ToString(),
                    TeamName = (mPersistenceServer.ServerSettings.Settings["connectedteamfolder"] ?? string.Empty).ToString(),
                    GitRepoName = CommonUtility.GetGitProjectBasedRepoName(tfsProjectName, (mPersistenceServer.ServerSettings.Settings.ContainsKey("collectionName") && mPersistenceServer.ServerSettings.Settings["collectionName"] != null ? mPersistenceServer.ServerSettings.Settings["collectionName"].ToString() : null), (mPersistenceServer.ServerSettings.Settings["collectionId"]).ToString()),
                    FileType = type,
                    ScFolderName = mSourceControl.ActiveRootDirectory.Name
                };
                // These repeat the lookups made inside the model and keep them in locals for team
                // lookup and indexing, where collectionId must parse as a Guid.
                collectionName = (mPersistenceServer.ServerSettings.Settings.ContainsKey("collectionName") && mPersistenceServer.ServerSettings.Settings["collectionName"] != null ? mPersistenceServer.ServerSettings.Settings["collectionName"].ToString() : null);
                collectionId = (mPersistenceServer.ServerSettings.Settings["collectionId"]).ToString();
            }
            catch (Exception ex)
            {
                // Logs and rethrows the original exception, so a settings problem reaches the
                // caller unchanged and nothing has been added yet.
                DebugLogger.LogDebug("ResourceRepository.AddFile:: ScItemDirectoryUpdationModel error " + ex);
                throw;
            }
            //Also, check if work item exists and have some mapped files.
            OperationResult fileExistsResult = mSourceControl.IsScItemAlreadyExist(scItemDirectoryUpdationModel);

            // A failed existence check stops the add as a failure (OperationFailed), not as
            // "already exists". Tag is cast to bool unguarded, so on a non-failed result it must
            // hold a boolean, or the cast throws.
            if (fileExistsResult.OperationStatus == OperationStatusTypes.Failed || (bool)fileExistsResult.Tag)
            {
                // Picks OperationFailed details when the existence check itself failed and
                // FileAlreadyExists otherwise; both are sent with HTTP 500.
                bool existCheckFailed = fileExistsResult.OperationStatus == OperationStatusTypes.Failed;
                DebugLogger.LogDebug("ResourceRepository.AddFile:: fileExistsResult.OperationStatus == Failed");
                Utility.Log(LogLevel.Error, string.Format("{0} already exists", name));
                throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = existCheckFailed ? string.Format("Failed to add {0} on server", name) : string.Format("{0} already exists", name), Status = existCheckFailed ? ErrorCodes.OperationFailed : ErrorCodes.FileAlreadyExists }, HttpStatusCode.InternalServerError);
            }
            //Check if it is a folder
            string actualParentPath = GetServerPath(parFolder);
            // actualParentPath is the server form of parFolder; the folder lookup below uses it,
            // and a miss makes folder null because of the "as" cast.
            Utility.Log(LogLevel.Debug, "ResourceRepository.AddFile::Parent folder path is! " + actualParentPath);
            OperationResult result = null;
            // A null folder, whether the path was not found or is not a folder, is only acted on
            // inside each branch; in the work-item branch that happens after the work item has
            // been saved.
            ISourceControlFolder folder = mSourceControl.ActiveRootDirectory.Get(actualParentPath) as ISourceControlFolder;
            DebugLogger.LogDebug("ResourceRepository.AddFile:: after ActiveRootDirectory");

            SmartDocsTemplate template = null;

            // Enum.Parse is case-sensitive and throws ArgumentException when type names no
            // FileType member; this runs after the existence check.
            FileType fileType = (FileType)Enum.Parse(typeof(FileType), type);
            // A null component means the type has no template support, so empty content stays
            // empty and no template object is read.
            ISaveAsTemplateComponent saveAsTemplateComponent = BalFactory.GetSaveAsTemplateComponent(mPersistenceServer, fileType);
            // Example: content.Length 0 with getTemplateFileContent false swaps in the template
            // stream but parses nothing; with both set, the same stream becomes the content and is
            // also parsed for the template object.
            if ((content.Length == 0 || getTemplateFileContent) && saveAsTemplateComponent != null)
            {
                //user do not have any ppt template and hence providing default ppt template
                Stream templateFileContent = saveAsTemplateComponent.GetTemplateFileContent(templateName, areaPath, null, false);

                if (templateFileContent != null)
                {
                    // Content supplied by the caller is kept; the template stream then serves only
                    // to read the template object.
                    if (content.Length == 0)
                    {
                        content = templateFileContent;
                    }
                    if (getTemplateFileContent)
                    {
                        // The reader leaves templateFileContent open: content may have just been
                        // set to that same stream, which the Position reset below and every later
                        // read still use.
                        using (StreamReader reader = new StreamReader(templateFileContent, System.Text.Encoding.UTF8, true, 1024, true))
                        {
                            var templateContent = reader.ReadToEnd();
                            if (!(string.IsNullOrEmpty(templateContent)))
                            {
                                // Only the Template part of the parsed SmartDocsFile is kept; it
                                // is passed to folder.AddFile in both branches, but not on the
                                // add-by-content-id path.
                                template = (JsonConvert.DeserializeObject<SmartDocsFile>(templateContent)).Template;
                            }
                        }
                    }
                }
            }
            // Rewinds whichever stream is now the content, since the reader above may have read it
            // to the end; content.Length and this reset both need a seekable stream.
            content.Position = 0;

            if (withWorkItem)
            {
                if (string.IsNullOrEmpty(workItemId))
                {
                    // An empty workItemId means a new element of workItemType is created;
                    // otherwise the existing element with that id is loaded.
                    result = mPersistenceServer.ServerElements.Create(workItemType);
                }
                else
                {
                    int eleId;
                    // The TryParse result is not checked, so a non-numeric id such as "abc" leaves
                    // eleId at 0 and Get is called with { 0 }.
                    int.TryParse(workItemId, out eleId);
                    int[] ids = { eleId };

                    var elementBases = mPersistenceServer.ServerElements.Get(ids);
                    // Only the first returned element is used; a null or empty result becomes a
                    // Failed result, which ends in the generic failure fault at the bottom of this
                    // branch.
                    if (elementBases != null && elementBases.Count() > 0)
                    {
                        result = new OperationResult(OperationStatusTypes.Success, elementBases[0]);
                    }
                    else
                    {
                        result = new OperationResult(OperationStatusTypes.Failed);
                    }
                }
                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    DebugLogger.LogDebug("ResourceRepository.AddFile:: result.OperationStatus is Success!");
                    string tempPrefix = prefix;
                    // Only newly created elements are renamed, for example prefix "REQ-" and name
                    // "Spec" give "REQ-Spec"; a loaded work item keeps its existing name.
                    IServerElement serverElement = result.Tag as IServerElement;
                    if (string.IsNullOrEmpty(workItemId))
                    {
                        serverElement.Name = tempPrefix + name;
                    }

                    // The team field is set on every element, while the area path is overwritten
                    // only when the caller passed one.
                    mPersistenceServer.SetTeamFieldValue(serverElement);
                     
                    if (!string.IsNullOrEmpty(areaPath))
                    { 
                        serverElement.AreaPath = areaPath;
                    }
                    // result now holds the save outcome, which the checks below inspect before the
                    // file is added.
                    result = serverElement.Save(new Dictionary<string, object>());
                    DebugLogger.LogDebug("ResourceRepository.AddFile:: after serverElement.Save!");
                    // A failed save with ExceptionDetails in Tag is rethrown as a fault. Without
                    // details, it is logged and fails the add as well, unless the status is
                    // InvalidFieldValue, which is turned into a 403 just below.
                    if (result.OperationStatus != OperationStatusTypes.Success)
                    {
                        DebugLogger.LogDebug("ResourceRepository.AddFile:: result.OperationStatus is fail!");
                        var exceptionObj = result.Tag as ExceptionDetails;
                        if (exceptionObj != null)
                        {
                            DebugLogger.LogError(exceptionObj);
                            throw new WebFaultException<ExceptionDetails>(exceptionObj, HttpStatusCode.InternalServerError);
                        }
                        else
                            Utility.Log(LogLevel.Error, result.Message);
                        // Any other non-success status without ExceptionDetails ends here with a
                        // generic OperationFailed fault.
                        if (result.OperationStatus != OperationStatusTypes.ValidationFailure)
                        {
                            throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = string.Format("Failed to add {0} on server", name), Status = ErrorCodes.OperationFailed }, HttpStatusCode.InternalServerError);
                        }
                    }
                    // This check runs after successful saves too, but only ValidationFailure
                    // matches, and it gets here only when the save returned no ExceptionDetails.
                    if (result.OperationStatus == OperationStatusTypes.ValidationFailure)
                    {
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = "Work item can not be created due to invalid field value. To change work item type, refer to mapping file", Status = ErrorCodes.InvalidValueSpecified }, HttpStatusCode.Forbidden);
                    }
                    //Meta Data file name should be unique, include filename and id.
                    var fileName = GetFileName(name, CommonUtility.GetFileExtension(type), serverElement.Id.ToString(), true);

                    if (folder != null)
                    {
                        //Add template file.
                        result = folder.AddFile(content, fileName, templateName, description, tags, template);
                        DebugLogger.LogDebug("ResourceRepository.AddFile:: after folder.AddFile");
                        if (result.OperationStatus == OperationStatusTypes.Success)
                        {
                            DebugLogger.LogDebug("ResourceRepository.AddFile:: operationResult.OperationStatus is Success");
                            // The Tag of a successful add is used as the ISourceControlFile whose
                            // path, dates, status and guid fill the returned item.
                            var controlFile = result.Tag as ISourceControlFile;
                            if (controlFile == null)
                            {
                                DebugLogger.LogDebug("ResourceRepository.AddFile:: controlFile is null");
                            }
                            
                            // The connected project id is looked up with accessTokenKey and must
                            // parse as a Guid for the indexing call below.
                            var tfsProjectId = mPersistenceServer.ConnectedProjectId(accessTokenKey);

                            // Indexing metadata is written only for file types for which the
                            // factory returns a repository.
                            IIndexableMongoMeta repo = BalFactory.GetIndexableRepo(mPersistenceServer, fileType);
                            if (repo != null)
                            {
                                Guid teamGuid = Guid.Empty;
                                string teamName = string.Empty;
                                // An empty or non-Guid team setting leaves teamGuid empty, so the
                                // default team is chosen; otherwise the team whose TeamId matches
                                // the setting is used.
                                Guid.TryParse(tfsteamName, out teamGuid);
                                TfsTeamCollection tfsTeamDetailsList = mPersistenceServer.GetTeamCollection(Guid.Parse(collectionId), tfsProjectId, tfsProjectName);
                                TfsTeam tfsTeamDet = new TfsTeam();

                                if (teamGuid == Guid.Empty || tfsteamName == "")
                                {
                                    tfsTeamDet = tfsTeamDetailsList.Find(t => t.IsDefaultTeam);
                                }
                                else
                                {
                                    tfsTeamDet = tfsTeamDetailsList.Find(t => t.TeamId == teamGuid);
                                }
                                teamGuid = tfsTeamDet.TeamId;
                                teamName = tfsTeamDet.Name;

                                // Records collection, project, team and the new file's guid
                                // together with the content stream in the indexable store.
                                repo.AddIndexableMongoMeta(Guid.Parse(collectionId), collectionName, Guid.Parse(tfsProjectId), tfsProjectName, teamGuid, teamName, controlFile.FileGuid, content);
                            }

                            var createdBy = controlFile.FileCreatedBy;
                            DebugLogger.LogDebug("ResourceRepository.AddFile:: createdBy is " + createdBy);
                            var myDateTimeCreate = controlFile.FileCreationDateTime;
                            // Only the creation time is converted to UTC before formatting; the
                            // update time below is formatted as it comes. The invariant culture
                            // gives month/day/year hours:minutes:seconds text.
                            myDateTimeCreate = myDateTimeCreate.ToUniversalTime();
                            var createdDate = myDateTimeCreate.ToString(CultureInfo.InvariantCulture);
                            DebugLogger.LogDebug("ResourceRepository.AddFile:: createdDate is " + createdDate);
                            var modifiedByName = "";
                           
                            var myDateTimeUpdate = controlFile.LatestUpdateDateTime;
                            var modifiedDate = myDateTimeUpdate.ToString(CultureInfo.InvariantCulture);

                            // FileId comes from the work item id; ModifiedBy repeats the creator
                            // because the file is new, and Description and Tags are read back from
                            // the stored file rather than taken from the parameters.
                            var fileItem = new ScFileItem
                            {
                                Name = name,
                                FileType = type,
                                IsCheckedOut = controlFile.Status.ItemStatus == ItemStatuses.CheckedOut || controlFile.Status.ItemStatus == ItemStatuses.CheckedOut,
                                RelServerPath = GetRelativePath(controlFile.Path, true),
                                FileId = Convert.ToUInt32(serverElement.Id),
                                Status = new ScItemStatus
                                {
                                    IsCheckedOut = controlFile.Status.ItemStatus == ItemStatuses.CheckedOut,
                                    CheckedoutBy = controlFile.Status.CheckedOutBy,
                                    IsCheckedByOther = controlFile.Status.ItemStatus == ItemStatuses.CheckedOut
                                },
                                CreatedBy = createdBy,
                                CreatedDate = createdDate,
                                Description = controlFile.Description,
                                Tags = controlFile.Tags,
                                Template=controlFile.Template,
                                ModifiedBy = createdBy,
                                ModifiedByName = modifiedByName,
                                ModifiedDate = modifiedDate
                            };
                            tResult = fileItem;
                            DebugLogger.LogDebug("ResourceRepository.AddFile:: after fileItem object");
                            //Update files information.
                            scItemDirectoryUpdationModel.ScItemMetaFileInfo = tResult;
                            // The directory now receives the full item in place of the name/type
                            // stub; a failure here throws after both the work item and the file
                            // exist.
                            OperationResult scItemDirectoryResult = mSourceControl.UpdateScItemDirectory(scItemDirectoryUpdationModel, ScItemDirectoryUpdationAction.Add);
                            if (scItemDirectoryResult.OperationStatus != OperationStatusTypes.Success)
                            {
                                DebugLogger.LogDebug("ResourceRepository.AddFile:: scItemDirectoryResult.OperationStatus is Fail ");
                                Utility.Log(LogLevel.Error, string.Format("Failed to update meta file for {0}", name));
                                throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = string.Format("Failed to update meta file for {0}", name), Status = ErrorCodes.OperationFailed }, HttpStatusCode.InternalServerError);
                            }
                            if (checkoutFile)
                            {
                                DebugLogger.LogDebug("ResourceRepository.AddFile:: checkoutFile is true ");

                                // Status is re-read by work item id with true as the third
                                // argument only when the checkout succeeds; a failed checkout
                                // keeps the status built above.
                                if (CheckOutFile(controlFile, scItemDirectoryUpdationModel))
                                {
                                    tResult.Status = GetFileStatus(tResult.FileId.ToString(), type, true);
                                    // IsCheckedOut is true when the file is checked out by the
                                    // current user or by anyone else.
                                    tResult.IsCheckedOut = tResult.Status.IsCheckedOut || tResult.Status.IsCheckedByOther;
                                }
                            }
                        }
                        else
                        {
                            DebugLogger.LogDebug("ResourceRepository.AddFile:: operationResult.OperationStatus is failed");
                            // The log prefers the exception message, then the result message, and
                            // falls back to the bare "AddFile Failed." text.
                            Utility.Log(LogLevel.Error, result.ExceptionObject == null ? (string.IsNullOrEmpty(result.Message) ? "AddFile Failed." : "AddFile Failed." + result.Message) : (string.IsNullOrEmpty(result.ExceptionObject.Message) ? "AddFile Failed." : "AddFile Failed." + result.ExceptionObject.Message));
                            throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = string.Format("Failed to add {0} on server", fileName), Status = ErrorCodes.OperationFailed }, HttpStatusCode.InternalServerError);
                        }

                    }
                    else
                    {
                        Utility.Log(LogLevel.Debug, string.Format("{0} not found.Either it is deleted or renamed", actualParentPath));
                        // Reached when the parent path did not resolve to a folder; the work item
                        // saved above is not undone.
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = string.Format("{0} not found.Either it is deleted or renamed", actualParentPath), Status = ErrorCodes.OperationFailed }, HttpStatusCode.InternalServerError);
                    }
                }
                else
                {
                    DebugLogger.LogDebug("ResourceRepository.AddFile:: result.OperationStatus is Fail!");
                    // The logged message varies, but the fault sent to the caller always has the
                    // same generic details.
                    var failMsg = "Failed to add diagram on server";
                    if (result.ExceptionObject != null)
                        failMsg += result.ExceptionObject.Message;
                    else
                        failMsg = result.Message;
                    Utility.Log(LogLevel.Error, failMsg);
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = string.Format("Failed to add {0} on server", name), Status = ErrorCodes.OperationFailed }, HttpStatusCode.InternalServerError);
                }

            }
            else
            {
                DebugLogger.LogDebug("ResourceRepository.AddFile:: withWorkItem is false");
                // Without a work item the file name carries no id, and the call passes false where
                // the work-item branch passes true.
                var fileName = GetFileName(name, CommonUtility.GetFileExtension(type), "", false);
                if (folder != null)
                {
                    //Pass it to content model component.
                    IContentModel contentModelComponent = BalFactory.GetContentModelComponent(mPersistenceServer, fileType, mTypeMapping);
                    if (contentModelComponent != null && createContent)
                    {
                        // The component may return a different stream built from the name, parent
                        // folder and template; a null return aborts the add with a fault.
                        content = contentModelComponent.GetContentModel(name, parFolder, templateName, content);
                        if (content == null)
                        {
                            DebugLogger.LogInfo("content is null");
                            throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = string.Format("Failed to add {0} on server", name), Status = ErrorCodes.OperationFailed }, HttpStatusCode.InternalServerError);
                        }
                    }



                    // The preset Failed result is always replaced by one of the two AddFile calls
                    // below.
                    result = new OperationResult(OperationStatusTypes.Failed);
                    DebugLogger.LogDebug("ResourceRepository.AddFile:: before folder.AddFile");
                    // createContent true stores the stream and template object; false adds the
                    // file from contentId, so content and the parsed template are not passed.
                    if (createContent)
                    {
                        result = folder.AddFile(content, fileName, templateName, description, tags, template);
                    }
                    else
                    {
                        result = folder.AddFile(contentId, fileName, templateName, description, tags);
                    }
                    DebugLogger.LogDebug("ResourceRepository.AddFile:: after folder.AddFile");
                    if (result.OperationStatus == OperationStatusTypes.Success)
                    {
                        DebugLogger.LogDebug("ResourceRepository.AddFile:: operationResult.OperationStatus is Success");
                        // As in the work-item branch, the Tag is used as the added
                        // ISourceControlFile for every field of the returned item.
                        var diagramControlFile = result.Tag as ISourceControlFile;

                        if (diagramControlFile == null)
                        {
                            DebugLogger.LogDebug("ResourceRepository.AddFile:: controlFile is null");
                        }
                        var createdBy = diagramControlFile.FileCreatedBy;
                        DebugLogger.LogDebug("ResourceRepository.AddFile:: createdBy is " + createdBy);
                        var myDateTimeCreate = diagramControlFile.FileCreationDateTime;
                        myDateTimeCreate = myDateTimeCreate.ToUniversalTime();
                        var createdDate = myDateTimeCreate.ToString(CultureInfo.InvariantCulture);
                        DebugLogger.LogDebug("ResourceRepository.AddFile:: createdDate is " + createdDate);
                        var modifiedByName = "";
                        var myDateTimeUpdate = diagramControlFile.LatestUpdateDateTime;
                        var modifiedDate = myDateTimeUpdate.ToString(CultureInfo.InvariantCulture);

                        var tfsProjectId = mPersistenceServer.ConnectedProjectId(accessTokenKey);

                        // Team selection and indexing follow the same rules as in the work-item
                        // branch, using this file's guid and the possibly reshaped content.
                        IIndexableMongoMeta repo = BalFactory.GetIndexableRepo(mPersistenceServer, fileType);
                        if (repo != null)
                        {
                            Guid teamGuid = Guid.Empty;
                            string teamName = string.Empty;
                            Guid.TryParse(tfsteamName, out teamGuid);
                            TfsTeamCollection tfsTeamDetailsList = mPersistenceServer.GetTeamCollection(Guid.Parse(collectionId), tfsProjectId, tfsProjectName);
                            TfsTeam tfsTeamDet = new TfsTeam();

                            if (teamGuid == Guid.Empty || tfsteamName == "")
                            {
                                tfsTeamDet = tfsTeamDetailsList.Find(t => t.IsDefaultTeam);
                            }
                            else
                            {
                                tfsTeamDet = tfsTeamDetailsList.Find(t => t.TeamId == teamGuid);
                            }
                            teamGuid = tfsTeamDet.TeamId;
                            teamName = tfsTeamDet.Name;

                            repo.AddIndexableMongoMeta(Guid.Parse(collectionId), collectionName, Guid.Parse(tfsProjectId), tfsProjectName, teamGuid, teamName, diagramControlFile.FileGuid, content);
                        }

                        // FileId is 0 because no work item exists; this item also carries FileGuid
                        // and FileContentGuid, and Description and Tags come from the parameters.
                        var fileItem = new ScFileItem
                        {
                            Name = name,
                            FileType = type,
                            FileGuid = diagramControlFile.FileGuid,
                            FileContentGuid = diagramControlFile.FileContentGuid,
                            IsCheckedOut = diagramControlFile.Status.ItemStatus == ItemStatuses.CheckedOut || diagramControlFile.Status.ItemStatus == ItemStatuses.CheckedOut,
                            RelServerPath = GetRelativePath(diagramControlFile.Path, true),
                            FileId = Convert.ToUInt32(0),
                            Status = new ScItemStatus
                            {
                                IsCheckedOut = diagramControlFile.Status.ItemStatus == ItemStatuses.CheckedOut,
                                CheckedoutBy = diagramControlFile.Status.CheckedOutBy,
                                IsCheckedByOther = diagramControlFile.Status.ItemStatus == ItemStatuses.CheckedOut
                            },
                            CreatedBy = createdBy,
                            CreatedDate = createdDate,
                            Description = description,
                            Tags = tags,
                            Template=diagramControlFile.Template,
                            ModifiedBy = createdBy,
                            ModifiedByName = modifiedByName,
                            ModifiedDate = modifiedDate
                        };
                        tResult = fileItem;

                        //Update files information.
                        scItemDirectoryUpdationModel.ScItemMetaFileInfo = tResult;
                        // The update result is checked only after the hooks below, so AfterAddFile
                        // runs even when the directory update failed.
                        var directoryUpdateResult = mSourceControl.UpdateScItemDirectory(scItemDirectoryUpdationModel, ScItemDirectoryUpdationAction.Add);
                        if (saveAsTemplateComponent != null)
                        {
                            saveAsTemplateComponent.AfterAddFile(tResult, accessTokenKey);
                        }
                        // PDOC files also run the variant management hook, but only when the type
                        // has a template component.
                        if(saveAsTemplateComponent != null && fileType == FileType.PDOC)
                        {
                            VariantManagementRepository variantManagementRepository = new VariantManagementRepository(mPersistenceServer);
                            variantManagementRepository.AfterAddFile(tResult);
                        }
                        if (directoryUpdateResult.OperationStatus != OperationStatusTypes.Success)
                        {
                            Utility.Log(LogLevel.Error, string.Format("Failed to update meta file for {0}", name));
                            var exceptionDetails = new ExceptionDetails { Details = string.Format("Failed to update meta file for {0}", name), Status = ErrorCodes.OperationFailed };
                            // Only for a Diagram in API application mode with the
                            // CONTAINS_DIAGRAM_REDIS_ADD_EXCEPTION configuration state is a failed
                            // directory update logged and tolerated; every other case throws HTTP
                            // 500.
                            if (fileType == FileType.Diagram && scItemDirectoryUpdationModel != null && scItemDirectoryUpdationModel.ScItemMetaFileInfo != null && string.Compare(CommonUtility.MR4DevOpsApplicationMode, APPLICATIONMODE.API.ToString(), StringComparison.CurrentCultureIgnoreCase) == 0 && CommonUtility.HasConfigurationState(ConfigurationStateFields.CONTAINS_DIAGRAM_REDIS_ADD_EXCEPTION))
                            {
                                Utility.Log(LogLevel.Error, string.Format("Unable to add ScItem in redis. : ", name));
                            }
                            else
                            {
                                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                            }
                        }
                        if (checkoutFile)
                        {
                            DebugLogger.LogDebug("ResourceRepository.AddFile:: checkoutFile is true ");
                            // Unlike the work-item branch, the status here is re-read by relative
                            // server path when checkout succeeds.
                            if (CheckOutFile(diagramControlFile, scItemDirectoryUpdationModel))
                            {
                                tResult.Status = GetFileStatus(tResult.RelServerPath, type);
                                tResult.IsCheckedOut = tResult.Status.IsCheckedOut || tResult.Status.IsCheckedByOther;
                            }
                        }
                    }
                    else
                    {
                        // Same message choice as in the work-item branch: exception message, then
                        // result message, then the bare text.
                        Utility.Log(LogLevel.Error, result.ExceptionObject == null ? (string.IsNullOrEmpty(result.Message) ? "AddFile Failed." : "AddFile Failed." + result.Message) : (string.IsNullOrEmpty(result.ExceptionObject.Message) ? "AddFile Failed." : "AddFile Failed." + result.ExceptionObject.Message));
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = string.Format("Failed to add {0} on server", fileName), Status = ErrorCodes.OperationFailed }, HttpStatusCode.InternalServerError);
                    }

                }
                else
                {
                    Utility.Log(LogLevel.Debug, string.Format("{0} not found.Either it is deleted or renamed", actualParentPath));
                    // In this branch a missing folder is reported before anything is added or
                    // indexed.
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = string.Format("{0} not found.Either it is deleted or renamed", actualParentPath), Status = ErrorCodes.OperationFailed }, HttpStatusCode.InternalServerError);
                }
            }
            Utility.Log(LogLevel.Debug, "ResourceRepository.AddFile::End");
            // Both branches either set tResult or throw, so this returns the new item; the only
            // null return is the early exit for a missing root directory.
            return tResult;
        }

        #endregion

    }
}
