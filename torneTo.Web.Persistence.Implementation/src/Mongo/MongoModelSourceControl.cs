/*
 * Presents a Mongo-stored folder tree of models through the ISourceControl interface, scoped to
 * one project, an optional team and a working folder. GetSourceControlItems must run first. It
 * calls SetRootFolder, which takes a per-project lock, finds or creates the project, team and
 * working folders, and stores the deepest one in mRootFolder. ServerPath, path trimming, existence
 * checks and file lookups all build on that root path. Reads go through
 * IMongoModelSourceController and become ScFileItem and ScFolderItem objects, with
 * MongoSourceController resolving modifier names. Directory updates are answered with success
 * results without calling the store.
 */
using System;
using System.Collections.Generic;

using torneTo.Web.Common;
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence.Implementation.TFS;

using Integration.Mongo.SourceControl;
using Integration.TFS.Utility;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using System.Linq;

using System.Web;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    /// <summary>
    /// Subclasses supply the working folder, meta file and root item names by overriding the
    /// virtual properties further down.
    /// </summary>
    internal class MongoModelSourceControl : ISourceControl, IBlobPersistence
    {
        #region Private Members
        /// <summary>
        /// Store for the model folder tree; it receives the working folder name in the constructor
        /// and the working folder path from SetRootFolder, and answers every lookup and creation.
        /// </summary>
        private IMongoModelSourceController mSourceController;
        /// <summary>
        /// Used here only to resolve ModifiedBy ids into user account and display names in
        /// GetScItem.
        /// </summary>
        private MongoSourceController mongoSourceController;
        /// <summary>
        /// Null until SetRootFolder succeeds; ServerPath, IsScItemAlreadyExist and GetFile
        /// dereference it, so GetSourceControlItems has to be called before them.
        /// </summary>
        private ISourceControlFolder mRootFolder;
        private TfsFileCommonLockingManager mFileCommonLockingManager;
        private TfsUserInfo mUserInfo;

        private ScItemMetaInfoDataReader mScItemMetaInfoDataReader;

        private string mCollectionName = string.Empty;
        private string mCollectionId = string.Empty;
        private string mProjectName = string.Empty;
        private string mProjectId = string.Empty;
        private string mScItemMetaFileServerPath = string.Empty;
        private string mRootServerPath = string.Empty;
        private string mAppFolderName = string.Empty;

        /// <summary>
        /// Empty means no team level: the working folder then sits directly under the project
        /// folder.
        /// </summary>
        protected string mTeamName = string.Empty;

        protected string mTeamGuid = string.Empty;

        /// <summary>
        /// Built per project in the constructor, for example project Alpha gives
        /// MongoSourceControl.SetRootFolder.Alpha, and interned at lock time so every instance for
        /// that project shares one lock.
        /// </summary>
        private string LOCK_ROOT_FOLDER = string.Empty;
        #endregion

        #region Constructor

        /// <summary>
        /// Stores scope values and builds the locking manager only; no folder is read or created
        /// until SetRootFolder runs.
        /// </summary>
        public MongoModelSourceControl(TfsUserInfo userInfo, Guid projectId, string projectName, string projectUri, string rootServerPath, string teamName, string teamGuid, string appFolderName, string collectionName, string collectionId, IMongoModelSourceController modelSourceController, MongoSourceController mongoSourceController)
        {
                DebugLogger.LogStart(nameof(MongoModelSourceControl), nameof(MongoModelSourceControl));
                mSourceController = modelSourceController;
                this.mongoSourceController = mongoSourceController;
                // WorkingFolderName is virtual, so the controller receives a subclass override
                // when there is one; this base class supplies an empty name.
                mSourceController.SetWorkingFolderName(WorkingFolderName);
                mProjectName = projectName;
                mProjectId = projectId.ToString();
                mUserInfo = userInfo;
                mRootServerPath = rootServerPath;
                mTeamName = teamName;
                mTeamGuid = teamGuid;
                mCollectionName = collectionName;
                mCollectionId = collectionId;
                mAppFolderName = appFolderName;
                // The locking manager is scoped by account, project URI, team, project and
                // collection, and is handed to every root folder wrapper this instance creates.
                mFileCommonLockingManager = new TfsFileCommonLockingManager(userInfo.AccountName, projectUri, teamName, projectName, collectionName, collectionId);
                LOCK_ROOT_FOLDER = string.Format("MongoSourceControl.SetRootFolder.{0}", mProjectName);
                DebugLogger.LogEnd(nameof(MongoModelSourceControl), nameof(MongoModelSourceControl));
            
        }

        #endregion Constructor

        #region Private Method

        /// <summary>
        /// Resolves the chain project folder, then team folder if a team is set, then working
        /// folder, creating missing levels. It wraps the deepest folder reached as mRootFolder and
        /// reports its server path to the controller. When no folder is reached, mRootFolder keeps
        /// its previous value.
        /// </summary>
        private void SetRootFolder()
        {
                DebugLogger.LogStart(nameof(MongoModelSourceControl), nameof(SetRootFolder));

                // Make sure SetRootFolder operation is thread safe
                OperationResult rootFolderCreationResult = null;

                // string.Intern returns one shared object per distinct text, so two instances for
                // the same project wait on each other here while different projects do not block.
                lock (string.Intern(LOCK_ROOT_FOLDER))
                {
                    IMongoModelSCFolder currentProjectSourceControlFolder = mSourceController.GetProjectFolder();
                    IMongoModelSCFolder workingFolder = null;
                    // No project folder yet: CreateRootFolders builds the whole chain in one call
                    // and its Tag is taken as the working folder; on failure mRootFolder is left
                    // untouched.
                    if (currentProjectSourceControlFolder == null)
                    {
                        // this case indicates the mongo data not present, need to create new
                        rootFolderCreationResult = mSourceController.CreateRootFolders(this.mProjectName, this.mTeamName, this.WorkingFolderName);
                        if (rootFolderCreationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            workingFolder = rootFolderCreationResult.Tag as IMongoModelSCFolder;
                            mRootFolder = new MongoModelSourceControlFolder(mSourceController, workingFolder, mFileCommonLockingManager, mUserInfo.AccountName, mAppFolderName);
                            mSourceController.SetWorkingFolderPath(workingFolder.ServerPath);
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(mTeamName))
                        {
                            //if we need to give team scoping, we find the team folder first and check for the working folder, if team does not exist we create new
                            //we will not use the regex, a team name can be guid like in case of jira project
                            IMongoModelSCFolder teamFolder =
                            (currentProjectSourceControlFolder.Childern.Find(folder => folder.Name == mTeamName)) as IMongoModelSCFolder;
                            if (teamFolder == null)
                            {
                                //team folder not exist
                                DebugLogger.LogInfo("Team folder not found. Creating team folder." + this.mTeamName);
                                // If team folder creation fails, workingFolder stays null, the
                                // working-folder step below is skipped and mRootFolder is not set.
                                rootFolderCreationResult = mSourceController.CreateTeamFolder(currentProjectSourceControlFolder);
                                if (rootFolderCreationResult.OperationStatus == OperationStatusTypes.Success)
                                {
                                    workingFolder = rootFolderCreationResult.Tag as IMongoModelSCFolder;
                                }
                            }
                            else
                            {
                                //team folder exist
                                DebugLogger.LogInfo("setting team folder as root folder." + teamFolder.Name + ", " + teamFolder.ServerPath);
                                workingFolder = teamFolder;
                            }
                        }
                        else
                        {
                            //without team scoping the project folder is the current root folder
                            workingFolder = currentProjectSourceControlFolder;
                        }

                        // Skipped when the working folder name is empty, as in this base class, so
                        // the team or project folder itself becomes the root.
                        if (workingFolder != null && !string.IsNullOrEmpty(this.WorkingFolderName))
                        {
                            IMongoModelSCFolder workingFolderDir =
                            (workingFolder.Childern.Find(folder => folder.Name == this.WorkingFolderName)) as IMongoModelSCFolder;
                            if (workingFolderDir == null)
                            {
                                //working folder not exist
                                DebugLogger.LogInfo("Working folder not found. Creating working folder." + this.WorkingFolderName);
                                // If this creation fails, workingFolder still holds the team or
                                // project folder, and that parent becomes the root.
                                rootFolderCreationResult = mSourceController.CreateWorkingFolder(workingFolder);
                                if (rootFolderCreationResult.OperationStatus == OperationStatusTypes.Success)
                                {
                                    workingFolder = rootFolderCreationResult.Tag as IMongoModelSCFolder;
                                }
                            }
                            else
                            {
                                //working folder exist
                                DebugLogger.LogInfo("setting working folder as root folder." + workingFolderDir.Name + ", " + workingFolderDir.ServerPath);
                                workingFolder = workingFolderDir;
                            }
                        }
                        if (workingFolder != null)
                        {
                            mRootFolder = new MongoModelSourceControlFolder(mSourceController, workingFolder, mFileCommonLockingManager, mUserInfo.AccountName, mAppFolderName);
                            mSourceController.SetWorkingFolderPath(workingFolder.ServerPath);
                        }
                    }
                }

                DebugLogger.LogEnd(nameof(MongoModelSourceControl), nameof(SetRootFolder));
            
        }
        /// <summary>
        /// Get Sc item with out root folder path
        /// </summary>
        /// <param name="serverPath">path</param>
        /// <returns>Path with out root path</returns>
        private string GetPathWithOutRootPath(string serverPath)
        {
                DebugLogger.LogStart(nameof(MongoModelSourceControl), nameof(GetPathWithOutRootPath));
                string pathWithOutRootFolder = string.Empty;
                // Drops as many leading characters as the root path has, without comparing them.
                // For root /P/W and /P/W/A/f.vm the result is /A/f.vm. A path shorter than the
                // root makes Substring throw.
                int rootPathLength = ServerPath.Length;
                pathWithOutRootFolder = serverPath.Substring(rootPathLength);
                DebugLogger.LogEnd(nameof(MongoModelSourceControl), nameof(GetPathWithOutRootPath));
                return pathWithOutRootFolder;
        }

        /// <summary>
        /// Converts one stored item into its ScItem form, recursing through folder children so that
        /// a folder yields its whole subtree; an item that is neither file nor folder gives null.
        /// </summary>
        private ScItem GetScItem(IMongoModelSCItem item)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControl), nameof(GetScItem));
            ScItem scItem = null;

            if (item is IMongoModelSCFile)
            {
                IMongoModelSCFile file = (IMongoModelSCFile)item;

                ScFileItem fileItem = new ScFileItem();
                fileItem.Name = file.Name;
                fileItem.FileType = file.FileType;
                fileItem.RelServerPath = GetPathWithOutRootPath(file.ServerPath);
                fileItem.FileGuid = file.ItemId;
                fileItem.FileContentGuid = file.FileContentId;
                fileItem.IsDeleted = file.IsDeleted;
                fileItem.CreatedBy = file.CreatedBy;
                fileItem.CreatedDate = CommonUtility.ConvertDateTimeToLocal(file.CreatedDate);
                // Checkout fields are always set to not checked out here, whatever the stored file
                // holds.
                fileItem.IsCheckedOut = false;
                fileItem.Status = new ScItemStatus() { CheckedoutBy = string.Empty, IsCheckedOut = false, IsCheckedByOther = false };
                fileItem.Description = file.Description;
                fileItem.Tags = file.Tags;
                fileItem.Template = file.Template;
                fileItem.IsLocked = file.IsLocked;
                scItem = fileItem;
                // ModifiedBy holds a user id as Guid text; other text makes new Guid throw
                // FormatException, Guid.Empty skips the lookup, and an unknown user leaves the
                // ModifiedBy fields unset.
                if (!string.IsNullOrEmpty(file.ModifiedBy))
                {
                    Guid modifiedByObjectId = new Guid(file.ModifiedBy);
                    if (modifiedByObjectId != Guid.Empty)
                    {
                        User modifiedBy = mongoSourceController.GetUser(modifiedByObjectId);
                        if (modifiedBy != null)
                        {
                            scItem.ModifiedBy = modifiedBy.AccountName;
                            scItem.ModifiedByName = modifiedBy.DisplayName;
                        }
                    }
                }
                // The modified date is set even when no modifying user was resolved.
                scItem.ModifiedDate = CommonUtility.ConvertDateTimeToLocal(file.ModifiedDate);
            }
            else if (item is IMongoModelSCFolder)
            {
                IMongoModelSCFolder folder = (IMongoModelSCFolder)item;
                ScItemCollection childernScItems = new ScItemCollection();

                foreach (IMongoModelSCItem childItem in folder.Childern)
                {
                    // One recursive call per child, so recursion depth equals the folder nesting
                    // depth.
                    childernScItems.Add(GetScItem(childItem));
                }

                ScFolderItem folderItem = new ScFolderItem();
                folderItem.Name = folder.Name;
                folderItem.RelServerPath = GetPathWithOutRootPath(folder.ServerPath);
                folderItem.Children = childernScItems;
                folderItem.IsDeleted = folder.IsDeleted;
                folderItem.CreatedBy = folder.CreatedBy;
                folderItem.CreatedDate = CommonUtility.ConvertDateTimeToLocal(folder.CreatedDate);
                folderItem.Description = folder.Description;
                folderItem.Tags = folder.Tags;
                scItem = folderItem;
            }
            DebugLogger.LogEnd(nameof(MongoModelSourceControl), nameof(GetScItem));
            return scItem;
        }

        /// <summary>
        /// Get source control server path
        /// </summary>
        /// <returns>Server path of the working folder</returns>
        protected virtual string GetSourceControlServerPath(string rootDirectory)
        {
            // Joins root, optional team and working folder with slashes: root /P, team T and
            // working folder W give /P/T/W; without a team, /P/W; with an empty working folder
            // name the result ends in a slash.
            return rootDirectory + (string.IsNullOrEmpty(mTeamName) ? string.Empty : ("/" + mTeamName)) + "/" + WorkingFolderName;
        }
        #endregion Private Method

        #region Abstract Methods

        /// <summary>
        /// Working folder name
        /// </summary>
        internal virtual string WorkingFolderName
        {
            // The base returns empty; with that value SetRootFolder stops at the team or project
            // folder.
            get { return string.Empty; }
        }

        /// <summary>
        /// Item file name
        /// </summary>
        internal virtual string ScItemMetaFile
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Root directory name
        /// </summary>
        internal virtual string RootScItemName
        {
            get { return string.Empty; }
        }

        
        #endregion Abstract Methods

        #region ISourceControl Members

        /// <summary>
        /// Is source control
        /// </summary>
        /// <returns>Integration status</returns>
        public bool IsSourceControl
        {
            get { return true; }
        }

        /// <summary>
        /// Active root directory
        /// </summary>
        /// <returns>Root directory</returns>
        public ISourceControlFolder ActiveRootDirectory
        {
            get { return mRootFolder; }
        }

        /// <summary>
        /// Last exception
        /// </summary>
        /// <returns>Exception</returns>
        public Exception LastException
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Server path
        /// </summary>
        /// <returns>Server path</returns>
        public string ServerPath
        {
            // Throws NullReferenceException until SetRootFolder has assigned mRootFolder.
            get { return mRootFolder.Path; }
        }

        /// <summary>
        /// Source control type
        /// </summary>
        /// <returns>Source control type</returns>
        public SourceControlTypes SourceControlType
        {
            get { return SourceControlTypes.MongoDB; }
        }

        /// <summary>
        /// Get collection
        /// </summary>
        /// <param name="scItemDirectoryUpdationModel">Updated Folder Model Contains Information about the model user requested to create/rename/delete</param>
        /// <param name="withCreatedInfo">With information about user created information</param>
        /// <param name="withWorkItem">With work item information</param>
        /// <param name="folderFileFromServer">Folder and file need to read from server</param>
        /// <param name="isDeleted">is deleted is true then collection return all deleted item as well</param>
        /// <param name="withModifiedInfo">new/modified Info for latest updated artifact</param>
        /// <returns>Collection</returns>
        public ScItemCollection GetScItemCollection(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel, bool withCreatedInfo, bool withWorkItem, bool folderFileFromServer, bool isDeleted, bool withModifiedInfo)
        {
                DebugLogger.LogStart(nameof(MongoModelSourceControl), nameof(GetScItemCollection));
                ScItemCollection scItems = new ScItemCollection();
                // Only the root path and isDeleted reach the controller; the updation model and
                // the other flags do not affect the result.
                List<IMongoModelSCItem> scItemCollection = mSourceController.GetScItemCollection(ServerPath, isDeleted);
                if (scItemCollection != null)
                {
                    foreach (IMongoModelSCItem item in scItemCollection)
                    {
                        ScItem scItem = GetScItem(item);
                        // A null from GetScItem, for an item that is neither file nor folder, is
                        // added as is.
                        scItems.Add(scItem);

                    }
                }
                DebugLogger.LogEnd(nameof(MongoModelSourceControl), nameof(GetScItemCollection));
                return scItems;
            
        }

        /// <summary>
        /// Get source control items
        /// </summary>
        /// <param name="accessTokenKey">Azure devops key</param>
        /// <returns>Operation result</returns>
        public OperationResult GetSourceControlItems(string accessTokenKey = null)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControl), nameof(GetSourceControlItems));
            OperationResult opResult = null;
            try
            {
                // Resolves the folder chain again on every call; success only checks that
                // mRootFolder is set afterwards, so a root from an earlier call survives a refresh
                // that created nothing.
                SetRootFolder();
                opResult = new OperationResult(mRootFolder != null ? OperationStatusTypes.Success : OperationStatusTypes.Failed, mRootFolder);
            }
            catch (Exception e)
            {
                // Exceptions from folder lookup or creation are returned inside the result rather
                // than thrown.
                opResult = new OperationResult(OperationStatusTypes.Failed, null, e);
            }
            DebugLogger.LogEnd(nameof(MongoModelSourceControl), nameof(GetSourceControlItems));
            return opResult;
        }

        /// <summary>
        /// Is Item Already exist
        /// </summary>
        /// <param name="scItemDirectoryUpdationModel">Updated Folder Model Contains Information about the model user requested to check already exist or not</param>
        /// <returns>Operation result</returns>
        public OperationResult IsScItemAlreadyExist(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControl), nameof(IsScItemAlreadyExist));
            // Failed is returned only for a null model; otherwise the result is Success carrying
            // the existence flag as its value.
            OperationResult opResult = new OperationResult(OperationStatusTypes.Failed);
            if (scItemDirectoryUpdationModel != null)
            {
                // A parent of / means the root itself; other parents are appended, so root /P/W
                // with parent /A gives /P/W/A.
                string parentServerPath = mRootFolder.Path + ((scItemDirectoryUpdationModel.ParentServerPath == "/") ? string.Empty : scItemDirectoryUpdationModel.ParentServerPath);
                // Files are checked under their name plus the VariantManagement extension from
                // CommonUtility; folders under the bare name.
                string name = scItemDirectoryUpdationModel.ScItemMetaFileInfo.IsFolder ? scItemDirectoryUpdationModel.ScItemMetaFileInfo.Name : scItemDirectoryUpdationModel.ScItemMetaFileInfo.Name + CommonUtility.GetFileExtension("VariantManagement");
                bool isFile = !(scItemDirectoryUpdationModel.ScItemMetaFileInfo.IsFolder);
                bool isExist = mSourceController.IsScItemAlreadyExist(name, parentServerPath, isFile);
                opResult = new OperationResult(OperationStatusTypes.Success, isExist);
            }
            DebugLogger.LogEnd(nameof(MongoModelSourceControl), nameof(IsScItemAlreadyExist));
            return opResult;
        }

        /// <summary>
        /// Update Item collection
        /// </summary>
        /// <param name="scItemDirectoryUpdationModel">Updated Folder Model Contains Information about the model user requested to create/rename/delete</param>
        /// <param name="scItemDirectoryUpdationAction">Directory Creation Action</param>
        /// <returns>Operation result</returns>
        public OperationResult UpdateScItemDirectory(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel, ScItemDirectoryUpdationAction scItemDirectoryUpdationAction)
        {
                DebugLogger.LogStart(nameof(MongoModelSourceControl), nameof(UpdateScItemDirectory));
                OperationResult operationResult = null;
                // No case here touches the store: each known action returns Success with its job
                // result marked successful, and an action not listed returns null.
                switch (scItemDirectoryUpdationAction)
                {
                    case ScItemDirectoryUpdationAction.Add:
                        operationResult = new OperationResult(OperationStatusTypes.Success);
                        break;
                    case ScItemDirectoryUpdationAction.Rename:
                        operationResult = new OperationResult(OperationStatusTypes.Success, new RenameJobResult() { IsOperationSuccess = true });
                        break;
                    case ScItemDirectoryUpdationAction.Delete:
                        operationResult = new OperationResult(OperationStatusTypes.Success) { Message = WAStatusCode.FileDeletedSuccess.ToString() };
                        break;
                    case ScItemDirectoryUpdationAction.Update:
                        operationResult = new OperationResult(OperationStatusTypes.Success, new UpdateJobResult() { IsOperationSuccess = true });
                        break;
                    case ScItemDirectoryUpdationAction.Move:
                        MoveJobResult result = new MoveJobResult() { IsOperationSuccess = true };
                        operationResult = new OperationResult(OperationStatusTypes.Success, result);
                        operationResult.Message = WAStatusCode.ConciliationSessionSuccessMessageMove.ToString();
                        break;
                    case ScItemDirectoryUpdationAction.Copy:
                        CopyJobResult copyResult = new CopyJobResult() { IsOperationSuccess = true };
                        operationResult = new OperationResult(OperationStatusTypes.Success, copyResult);
                        operationResult.Message = WAStatusCode.ConciliationSessionSuccessMessageCopy.ToString();

                        break;
                    default:
                        break;
                }
                DebugLogger.LogEnd(nameof(MongoModelSourceControl), nameof(UpdateScItemDirectory));
                return operationResult;
            
        }

        #endregion ISourceControl Members

        /// <summary>
        /// Succeeds when the working folder holds a file of that name.
        /// </summary>
        public OperationResult GetFile(string fileName)
        {
            // The path is built before the try block, so with no root folder set the exception
            // escapes instead of becoming a Failed result.
            string filePath = ServerPath + "/" + fileName;
            try
            {
                // Success carries no message; the Failed result's message names the full server
                // path that was tried.
                return mSourceController.GetFileByServerPath(filePath) == null
                    ? new OperationResult(OperationStatusTypes.Failed, string.Format("File not found at server path: '{0}'", filePath))
                    : OperationResult.SuccessWithNoMessage;
            }
            catch (Exception ex)
            {
                return new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
        }

        /// <summary>
        /// Version packages live in their own model store, so they are not moved between modules.
        /// </summary>
        public OperationResult MoveSourceControlItemsToAnotherModule(ISourceControl fromSourceControl, ISourceControl toSourceControl, string fileExtension = "")
        {
            // Returns NotSupported for any source and target source controls and extension,
            // without reading them.
            return new OperationResult(OperationStatusTypes.NotSupported, "Model items are not moved between modules.");
        }
    }
}
