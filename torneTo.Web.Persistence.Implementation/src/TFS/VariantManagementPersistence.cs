/*
 * Keeps variant-management version packages and their package-to-package links in the store
 * through RevModelController, then mirrors each changed package into source control as a
 * serialized file. Each public method builds a controller from the logged-in user and collection
 * id and runs the store operation. On success it reloads the affected package and hands it to
 * SyncRevVersionPackageIntoSourceControl, while delete and rename go straight to source control.
 * Source-control work runs only when RapidScData was supplied and the auto-sync app setting is
 * true. That work is queued as background tasks on one shared scheduler, and each task writes its
 * paths and content into the single shared mRapidScData before calling Git or TFVC.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Torrarix.TfsClients.Api;
using torneTo.Web.Persistence.Interfaces;
using torneTo.Web.Common;

using torneTo.Web.Persistence.Implementation.Mongo;
using Integration.Mongo.RevisionLink;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Mongo;
using Integration.Mongo;

using torneTo.Web.Common.Entities.Variant_Management;
using System.Threading;
using System.Threading.Tasks;
using Integration.TFS.Common;
using System.Configuration;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// An instance is bound to one project, collection and user at construction. Per operation, the
    /// methods change only the path and content fields of mRapidScData, not these bindings.
    /// </summary>
    class VariantManagementPersistence : IVariantManagementPersistence
    {
        #region Fields
        private Guid mProjectGuid;
        /// <summary>
        /// Shared request object for every source-control call. Each queued task overwrites its
        /// ServerPath, NewServerPath and Content right before the call, so a value read later
        /// belongs to whichever task ran last. Null turns off all source-control syncing.
        /// </summary>
        private RapidScData mRapidScData;
        /// <summary>
        /// Created only when mRapidScData is non-null, with a level of 1. Every background task in
        /// this class is started on it, and each start sits behind the same mRapidScData null
        /// check, so it is never used while null.
        /// </summary>
        LimitedConcurrencyLevelTaskScheduler mSourceControlTasksScheduler;

        private string mAppFolderName;
        /// <summary>
        /// Package working folder name. GetPackageServerPath appends "FF" to it to form the meta
        /// collection name, and GetSourceControlServerPath uses it in the Git path.
        /// </summary>
        private const string CONST_VARIANT_MANAGEMENT_WORKING_FOLDER_NAME = "RevVersionPackage";
        private const string CONST_VARIANT_META_INFO_ENCRYPTION_ENABLED_CONFIGURATION = "VariantManagement.AutoSync.Encryption.Enabled";
        private const string CONST_VARIANT_MANAGEMENT_AUTO_SYNC_ENABLED = "VariantManagement.MongoDBToTFS.AutoSync.Enabled";

        internal static string CONST_RESOURCE_CHECKED_OUT_TO_OTHER = "Can not perform save/update {0}. {1} is checked out by {2}";

        private TfsUserInfo mLoggedInUserInfo;

        private bool? _isEncryptionEnabled = null;
        /// <summary>
        /// Reads the appSettings key once and caches it in this instance. A missing key, or a value
        /// Boolean.TryParse rejects (anything but true/false, case-insensitive), caches false, so
        /// after the first read it never returns null.
        /// </summary>
        private bool? IsEncryptionEnabled
        {
            get
            {
                if (!_isEncryptionEnabled.HasValue)
                {
                    bool encryptionEnabled;
                    if (Boolean.TryParse(ConfigurationManager.AppSettings[CONST_VARIANT_META_INFO_ENCRYPTION_ENABLED_CONFIGURATION], out encryptionEnabled))
                    {
                        _isEncryptionEnabled = encryptionEnabled;
                    }
                    else
                    {
                        _isEncryptionEnabled = false;
                    }
                }
                return _isEncryptionEnabled;
            }
        }
        private bool? _isAutoSyncEnabled = null;
        /// <summary>
        /// Same lazy, cached read as IsEncryptionEnabled, for the auto-sync key. It is false unless
        /// the setting parses as true, and when false none of the source-control branches below
        /// run.
        /// </summary>
        private bool? IsAutoSyncEnabled
        {
            get
            {
                if (!_isAutoSyncEnabled.HasValue)
                {
                    bool encryptionEnabled;
                    if (Boolean.TryParse(ConfigurationManager.AppSettings[CONST_VARIANT_MANAGEMENT_AUTO_SYNC_ENABLED], out encryptionEnabled))
                    {
                        _isAutoSyncEnabled = encryptionEnabled;
                    }
                    else
                    {
                        _isAutoSyncEnabled = false;
                    }
                }
                return _isAutoSyncEnabled;
            }
        }

        private string mCollectionId = string.Empty;
        private string mTeamName = string.Empty;
        private string mRootDir = string.Empty;

        #endregion

        /// <summary>
        /// Stores identity and paths without validating them; collection_Id is parsed as a Guid
        /// only when a method runs. A null rapidScData yields an instance that only works against
        /// the store.
        /// </summary>
        public VariantManagementPersistence(Guid projectGuid, RapidScData rapidScData, string appFolderName, TfsUserInfo tfsUserInfo, string teamName, string rootDir, string collection_Id)
        {
            DebugLogger.LogStart("VariantManagementPersistence", "VariantManagementPersistence()");
            this.mProjectGuid = projectGuid;
            this.mRapidScData = rapidScData;
            this.mAppFolderName = appFolderName;
            this.mLoggedInUserInfo = tfsUserInfo;

            this.mTeamName = teamName;
            this.mRootDir = rootDir;
            this.mCollectionId = collection_Id;

            if (this.mRapidScData != null)
            {
                this.mSourceControlTasksScheduler = new LimitedConcurrencyLevelTaskScheduler(1);
            }

            DebugLogger.LogEnd("VariantManagementPersistence", "VariantManagementPersistence()");
        }

        #region Version Package

        /// <summary>
        /// Loads the package whose id is the file item's content Guid and, if found, mirrors it as
        /// a new file: isUpdate is false, so AddFile runs rather than UpdateFile. The returned
        /// result is the store lookup, not the source-control outcome, which finishes later on the
        /// scheduler. A null fileItem throws inside the try and comes back as Failed.
        /// </summary>
        public OperationResult AddPackage(ScFileItem fileItem)
        {
            DebugLogger.LogStart("VariantManagementPersistence", "AddPackage");
            OperationResult operationResult = null;
            // Guid.Parse runs before the try, so an empty or non-Guid collection id throws
            // FormatException to the caller instead of returning Failed. The same holds in every
            // public method below.
            RevModelController revModelController = new RevModelController(this.mLoggedInUserInfo, Guid.Parse(mCollectionId));

            try
            {
                operationResult = revModelController.GetVersionPackage(null, null, fileItem.FileContentGuid.ToString());
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    RevVersionPackage versionPackage = operationResult.Tag as RevVersionPackage;

                    List<RevPackageToPackageLink> linkedPackageCollection = new List<RevPackageToPackageLink>();

                    VariantManagementSourceControlFile vmSourceControlFile = new VariantManagementSourceControlFile();
                    vmSourceControlFile.RevVersionPackageInfo = versionPackage;
                    vmSourceControlFile.RevVersionPackageLinkInfoCollection = linkedPackageCollection;

                    SyncRevVersionPackageIntoSourceControl(versionPackage, revModelController, false);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogEnd("VariantManagementPersistence", "AddPackage");
            return operationResult;
        }

        /// <summary>
        /// Touches only source control, not the store. With sync on, it queues a task that deletes
        /// a file or, when isFile is false, a folder at the mapped path. The returned result stays
        /// null unless building the controller or queuing the task throws; the delete outcome is
        /// only logged.
        /// </summary>
        public OperationResult DeletePackage(string relServerPath, bool isFile, Common.Entities.JobManagement.DeleteJobData deleteJobData)
        {
            DebugLogger.LogStart("VariantManagementPersistence", "DelePackage");
            OperationResult operationResult = null;
            RevModelController revModelController = new RevModelController(this.mLoggedInUserInfo, Guid.Parse(mCollectionId));
            try
            {
                if (this.mRapidScData != null)
                {
                    if (this.IsAutoSyncEnabled.GetValueOrDefault())
                    {
                        // The lambda runs later on the scheduler, so exceptions from the factory,
                        // the path mapping or the delete call are not caught by the catch below.
                        Task.Factory.StartNew(() =>
                        {
                            // Git is chosen when GITRepoName is non-empty, TFVC otherwise; every
                            // task in this class uses the same rule.
                            IRapidSourceControl rapidSourceControl = RapidSourceControlFactory.GetInstance(!String.IsNullOrEmpty(mRapidScData.GITRepoName) ? RapidSourceControlTypes.Git : RapidSourceControlTypes.Tfvc);

                            // relServerPath only goes through GetTfsVcCompatibleServerPath here,
                            // without the mRootDir prefix that the sync task adds for TFVC.
                            this.mRapidScData.ServerPath = GetTfsVcCompatibleServerPath(relServerPath);
                            OperationResult opResult = null;
                            if (isFile)
                            {
                                opResult = rapidSourceControl.DeleteFile(this.mRapidScData);

                                DebugLogger.LogDebug(string.Format("Rapid SC.DeleteFile Result: {0}", opResult.OperationStatus));
                            }
                            else
                            {
                                opResult = rapidSourceControl.DeleteFolder(this.mRapidScData);

                                DebugLogger.LogDebug(string.Format("Rapid SC.DeleteFolder Result: {0}", opResult.OperationStatus));
                            }

                        }, CancellationToken.None, TaskCreationOptions.None, mSourceControlTasksScheduler);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogEnd("VariantManagementPersistence", "DelePackage");
            return operationResult;
        }

        /// <summary>
        /// Like DeletePackage, this changes only source control. With sync on, a queued task maps
        /// both paths and renames a file or, when isFile is false, a folder; the store is not
        /// updated here.
        /// </summary>
        public OperationResult RenamePackage(string oldServerPath, string newServerPath, bool isFile, string newFileName, string oldFileName, bool isWithWorkItemId)
        {
            DebugLogger.LogStart("VariantManagementPersistence", "RenamePackage");
            OperationResult operationResult = null;
            RevModelController revModelController = new RevModelController(this.mLoggedInUserInfo, Guid.Parse(mCollectionId));
            try
            {
                if (this.mRapidScData != null)
                {
                    if (this.IsAutoSyncEnabled.GetValueOrDefault())
                    {
                        // Proceed with Source Control
                        Task.Factory.StartNew(() =>
                        {
                            IRapidSourceControl rapidSourceControl = RapidSourceControlFactory.GetInstance(!String.IsNullOrEmpty(mRapidScData.GITRepoName) ? RapidSourceControlTypes.Git : RapidSourceControlTypes.Tfvc);

                            // Both paths are written into the shared mRapidScData inside the task,
                            // immediately before the rename call. Another task can therefore
                            // change them before this call only if the scheduler runs tasks side
                            // by side.
                            this.mRapidScData.ServerPath = GetTfsVcCompatibleServerPath(oldServerPath);
                            this.mRapidScData.NewServerPath = GetTfsVcCompatibleServerPath(newServerPath);

                            OperationResult opResult = null;
                            if (isFile)
                            {
                                opResult = rapidSourceControl.RenameFile(this.mRapidScData);

                                DebugLogger.LogDebug(string.Format("Rapid SC.RenameFile Result: {0}", opResult.OperationStatus));
                            }
                            else
                            {
                                opResult = rapidSourceControl.RenameFolder(this.mRapidScData);

                                DebugLogger.LogDebug(string.Format("Rapid SC.RenameFolder Result: {0}", opResult.OperationStatus));
                            }

                        }, CancellationToken.None, TaskCreationOptions.None, mSourceControlTasksScheduler);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogEnd("VariantManagementPersistence", "RenamePackage");
            return operationResult;
        }

        /// <summary>
        /// Saves the package through the controller and mirrors the instance returned in Tag, not
        /// the argument, so source control gets what the store produced. A Tag that is not a
        /// RevVersionPackage becomes null, and the sync skips it.
        /// </summary>
        public OperationResult UpdatePackage(RevVersionPackage versionPackage)
        {
            DebugLogger.LogStart("VariantManagementPersistence", "UpdatePackage");
            OperationResult operationResult = null;
            RevModelController revModelController = new RevModelController(this.mLoggedInUserInfo, Guid.Parse(mCollectionId));
            try
            {
                operationResult = revModelController.UpdatePackage(versionPackage);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    RevVersionPackage updatedVersionPackage = operationResult.Tag as RevVersionPackage;

                    SyncRevVersionPackageIntoSourceControl(updatedVersionPackage, revModelController, true);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            DebugLogger.LogEnd("VariantManagementPersistence", "UpdatePackage");
            return operationResult;
        }

        /// <summary>
        /// Re-syncs an already stored package by id without changing it. A null or empty id does
        /// nothing and returns null.
        /// </summary>
        public OperationResult UpdatePackage(string packageId)
        {
            DebugLogger.LogStart("VariantManagementPersistence", "UpdatePackage");
            DebugLogger.LogInfo("Version Package id: " + packageId);
            OperationResult operationResult = null;
            RevModelController revModelController = new RevModelController(this.mLoggedInUserInfo, Guid.Parse(mCollectionId));
            try
            {
                if (!String.IsNullOrEmpty(packageId))
                {
                    operationResult = revModelController.GetVersionPackage(null, null, packageId);
                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        RevVersionPackage versionPackage = operationResult.Tag as RevVersionPackage;

                        SyncRevVersionPackageIntoSourceControl(versionPackage, revModelController, true);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            DebugLogger.LogEnd("VariantManagementPersistence", "UpdatePackage");
            return operationResult;
        }

        /// <summary>
        /// Saves the version package.
        /// </summary>
        /// <param name="sourcePackageId">The source package id.</param>
        /// <param name="packageName">Name of the package.</param>
        /// <param name="folder">The folder.</param>
        /// <param name="packageRoot">The package root.</param>
        /// <returns></returns>
        public OperationResult SaveAsVersionPackage(string sourcePackageId, string packageName, string folder, RevWorkItemInfo packageRoot)
        {
            DebugLogger.LogStart("VariantManagementPersistence", "SaveAsVersionPackage");
            OperationResult operationResult = null;
            RevModelController revModelController = new RevModelController(this.mLoggedInUserInfo, Guid.Parse(mCollectionId));
            try
            {
                // Only the store is changed here; unlike the other package writers, no
                // source-control sync is started.
                operationResult = revModelController.SaveAsVersionPackage(sourcePackageId, packageName, folder, packageRoot);

            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogEnd("VariantManagementPersistence", "SaveAsVersionPackage");
            return operationResult;
        }


        /// <summary>
        /// Creates the link in the store, then reloads the "from" package and rewrites its file,
        /// because that file carries the package's link list from GetAllLinkedPackages. The "to"
        /// package's file is not rewritten. Comments default to empty and propagation to Direct.
        /// </summary>
        public OperationResult CreateLinkFromPackageToPackage(string fromPackageId, string toPackageId, string linkType, string comments = "", RevPropagationType propagationType = RevPropagationType.Direct)
        {
            DebugLogger.LogStart("VariantManagementPersistence", "CreateLinkFromPackageToPackage");
            OperationResult operationResult = null;
            RevModelController revModelController = new RevModelController(this.mLoggedInUserInfo, Guid.Parse(mCollectionId));
            try
            {
                operationResult = revModelController.CreateLinkFromPackageToPackage(fromPackageId, toPackageId, linkType, comments, propagationType);

                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // To update link info in TFS
                    try
                    {
                        // This inner try keeps a failed reload or sync from replacing the
                        // successful link result: the error is only logged, and the caller still
                        // sees Success.
                        OperationResult fromVersionPackageOperationResult = revModelController.GetVersionPackage(null, null, fromPackageId);
                        if (fromVersionPackageOperationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            RevVersionPackage fromVersionPackage = fromVersionPackageOperationResult.Tag as RevVersionPackage;
                            SyncRevVersionPackageIntoSourceControl(fromVersionPackage, revModelController, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogDebug(ex);
                    }
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogEnd("VariantManagementPersistence", "CreateLinkFromPackageToPackage");
            return operationResult;
        }

        /// <summary>
        /// Same flow as CreateLinkFromPackageToPackage: remove the link in the store, then rewrite
        /// the "from" package's file so its link list no longer holds it.
        /// </summary>
        public OperationResult RemoveLinkFromPackageToPackage(string fromPackageId, string toPackageId, string linkType)
        {
            DebugLogger.LogStart("VariantManagementPersistence", "RemoveLinkFromPackageToPackage");
            OperationResult operationResult = null;
            RevModelController revModelController = new RevModelController(this.mLoggedInUserInfo, Guid.Parse(mCollectionId));
            try
            {
                operationResult = revModelController.RemoveLinkFromPackageToPackage(fromPackageId, toPackageId, linkType);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // To update link info in TFS
                    try
                    {
                        OperationResult fromVersionPackageOperationResult = revModelController.GetVersionPackage(null, null, fromPackageId);
                        if (fromVersionPackageOperationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            RevVersionPackage fromVersionPackage = fromVersionPackageOperationResult.Tag as RevVersionPackage;
                            SyncRevVersionPackageIntoSourceControl(fromVersionPackage, revModelController, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogDebug(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogEnd("VariantManagementPersistence", "RemoveLinkFromPackageToPackage");
            return operationResult;
        }

        /// <summary>
        /// Same flow again, for changing an existing link's comments or propagation type, followed
        /// by a rewrite of the "from" package's file.
        /// </summary>
        public OperationResult UpdateLinkFromPackageToPackage(string fromPackageId, string toPackageId, string linkType, string comments = "", RevPropagationType propagationType = RevPropagationType.Direct)
        {
            DebugLogger.LogStart("VariantManagementPersistence", "UpdateLinkFromPackageToPackage");
            OperationResult operationResult = null;
            RevModelController revModelController = new RevModelController(this.mLoggedInUserInfo, Guid.Parse(mCollectionId)); ;
            try
            {
                operationResult = revModelController.UpdateLinkFromPackageToPackage(fromPackageId, toPackageId, linkType, comments, propagationType);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // To update link info in TFS
                    try
                    {
                        OperationResult fromVersionPackageOperationResult = revModelController.GetVersionPackage(null, null, fromPackageId);
                        if (fromVersionPackageOperationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            RevVersionPackage fromVersionPackage = fromVersionPackageOperationResult.Tag as RevVersionPackage;

                            SyncRevVersionPackageIntoSourceControl(fromVersionPackage, revModelController, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogDebug(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogEnd("VariantManagementPersistence", "UpdateLinkFromPackageToPackage");
            return operationResult;
        }
        #endregion

        #region Private Members        

        /// <summary>
        /// Builds the package's source-control file (the package plus all its links), serializes or
        /// encrypts it, and adds or updates it at the package's mapped path. All of this happens in
        /// a task queued on the scheduler. The method returns at once with result as it stands
        /// then, which is null unless the task has already run; callers in this class ignore it.
        /// </summary>
        OperationResult SyncRevVersionPackageIntoSourceControl(RevVersionPackage revVersionPackage, RevModelController revModelController, bool isUpdate = true)
        {
            DebugLogger.LogStart("VariantManagementPersistence", "SyncRevVersionPackageIntoSourceControl");
            OperationResult result = null;

            List<RevPackageToPackageLink> linkedPackages = null;

            if (this.mRapidScData != null && revVersionPackage != null)
            {
                if (this.IsAutoSyncEnabled.GetValueOrDefault())
                {
                    #region Proceed with Source Control AutoSync (async)

                    // The closure captures revVersionPackage and revModelController, so the
                    // caller's package object is read, and its dates possibly changed, after this
                    // method has returned.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            // Id must be a Guid string; otherwise the constructor throws and the
                            // catch below records Failed.
                            Guid fileContentGuid = new Guid(revVersionPackage.Id);

                            // Looks up the stored path by content id. An empty result makes
                            // GetTfsVcCompatibleServerPath throw, because a start index of 2 is
                            // past the end of an empty string, and the task ends in the catch.
                            string packageServerPath = GetPackageServerPath(fileContentGuid);

                            // If the link lookup fails, linkedPackages stays null, so the file is
                            // written with a null link collection rather than an empty one.
                            result = revModelController.GetAllLinkedPackages(revVersionPackage.Id);
                            if (result.OperationStatus == OperationStatusTypes.Success)
                            {
                                linkedPackages = result.Tag as List<RevPackageToPackageLink>;
                            }

                            // An Unspecified Kind is replaced by tick 0 marked Utc, not
                            // relabelled, so the original time is discarded. Utc or Local values
                            // pass through unchanged. This mutates the caller's package object.
                            if (revVersionPackage.AddedDateUtc.Kind == DateTimeKind.Unspecified)
                            {
                                revVersionPackage.AddedDateUtc = new DateTime(0, DateTimeKind.Utc);
                            }

                            if (revVersionPackage.LastUpdateDateUtc.Kind == DateTimeKind.Unspecified)
                            {
                                revVersionPackage.LastUpdateDateUtc = new DateTime(0, DateTimeKind.Utc);
                            }
                            VariantManagementSourceControlFile vmSourceControlFile = new VariantManagementSourceControlFile();
                            vmSourceControlFile.RevVersionPackageInfo = revVersionPackage;
                            vmSourceControlFile.RevVersionPackageLinkInfoCollection = linkedPackages;

                            bool isGitBasedSourceControl = !String.IsNullOrEmpty(this.mRapidScData.GITRepoName);

                            IRapidSourceControl rapidSourceControl = RapidSourceControlFactory.GetInstance(isGitBasedSourceControl ? RapidSourceControlTypes.Git : RapidSourceControlTypes.Tfvc);

                            string vmSourceControlFileContent = String.Empty;
                            // Plain content comes from CommonUtility.Serialize and encrypted
                            // content from Newtonsoft JSON, so the two settings can produce
                            // different text formats.
                            if (!IsEncryptionEnabled.GetValueOrDefault())
                            {
                                vmSourceControlFileContent = CommonUtility.Serialize<VariantManagementSourceControlFile>(vmSourceControlFile);
                            }
                            else
                            {
                                vmSourceControlFileContent = GetEncryptedSourceControlFile(vmSourceControlFile);
                            }
                            // Mapping example with mAppFolderName "App": "$/Proj/Pkg/a.vp" becomes
                            // "App/Pkg/a.vp". For TFVC, GetSourceControlServerPath then prefixes
                            // mRootDir, giving for example "$/Root/App/Pkg/a.vp"; Git keeps the
                            // relative form.
                            string tfsVcCompatibleFileServerPath = GetTfsVcCompatibleServerPath(packageServerPath);

                            if (!isGitBasedSourceControl)
                            {
                                tfsVcCompatibleFileServerPath = GetSourceControlServerPath(tfsVcCompatibleFileServerPath);
                            }

                            // The writer uses StreamWriter's default UTF-8 encoding and is
                            // flushed, then the stream is rewound so the source-control call reads
                            // from the start. The stream is disposed when the using block ends, so
                            // AddFile or UpdateFile must consume Content before returning;
                            // mRapidScData.Content still points at the disposed stream afterward.
                            using (MemoryStream stream = new MemoryStream())
                            {
                                StreamWriter myStreamWriter = new StreamWriter(stream);
                                myStreamWriter.Write(vmSourceControlFileContent);
                                myStreamWriter.Flush();

                                stream.Position = 0;

                                this.mRapidScData.ServerPath = tfsVcCompatibleFileServerPath;
                                this.mRapidScData.Content = stream;

                                // isUpdate selects UpdateFile; AddPackage is the only caller here
                                // that passes false, selecting AddFile.
                                if (isUpdate)
                                {
                                    result = rapidSourceControl.UpdateFile(this.mRapidScData);
                                }
                                else
                                {
                                    result = rapidSourceControl.AddFile(this.mRapidScData);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex);
                            // The caller has already returned by the time this runs, so assigning
                            // result here does not change what it received.
                            result = new OperationResult(OperationStatusTypes.Failed, null, ex);
                        }
                    }, 
                    CancellationToken.None, TaskCreationOptions.None, mSourceControlTasksScheduler);
                    #endregion
                }
            }

            DebugLogger.LogEnd("VariantManagementPersistence", "SyncRevVersionPackageIntoSourceControl");

            return result;
        }

        /// <summary>
        /// Serializes with Newtonsoft and inserts a space after each comma that precedes a quote,
        /// including any inside string values. It then encrypts with the parameters given inline.
        /// Failures are logged, not thrown.
        /// </summary>
        private string GetEncryptedSourceControlFile(VariantManagementSourceControlFile vpmSourceControlFile)
        {
            DebugLogger.LogStart("VariantManagementPersistence", "GetEncryptedSourceControlFile");
            string result = "";
            try
            {
                result = Newtonsoft.Json.JsonConvert.SerializeObject(vpmSourceControlFile);
                result = result.Replace(",\"", ", \"");
                result = CommonUtility.EncryptString(result,
                                                     "YOUR_PASS_PHRASE",  // passPhrase, 
                                                     "YOUR_SALT_VALUE",   // saltValue, 
                                                     "MD5",               // hashAlgorithm, 
                                                     3,                   // passwordIterations,
                                                     "YOUR_INIT_VECTOR",  // initVector,
                                                     256);
            }
            catch(Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VariantManagementPersistence", "GetEncryptedSourceControlFile");

            return result;
        }

        /// <summary>
        /// Gets the file server path.
        /// </summary>
        /// <param name="fileGuid">The file GUID.</param>
        /// <returns></returns>
        private string GetPackageServerPath(Guid fileGuid)
        {
            // The search list is read in order as fileContentId equal to the Guid AND isDeleted
            // false AND isFile true, with the SearchOperator entries joining the clauses.
            DebugLogger.LogStart("VariantManagementPersistence", "GetPackageServerPath");
            string result = string.Empty;
            List<ISearchPart> searchList = new List<ISearchPart>();
            try
            {
                searchList.Add(new SearchParam { Name = "fileContentId", Value = fileGuid, Operator = OperatorInParam.Equal, TypeofValue = typeof(System.Object) });
                searchList.Add(new SearchOperator { OperatorBtwClauses = OperatorBtwClause.And });
                searchList.Add(new SearchParam { Name = "isDeleted", Value = false, Operator = OperatorInParam.Equal, TypeofValue = typeof(bool) });
                searchList.Add(new SearchOperator { OperatorBtwClauses = OperatorBtwClause.And });
                searchList.Add(new SearchParam { Name = "isFile", Value = true, Operator = OperatorInParam.Equal, TypeofValue = typeof(bool) });

                // The collection name is the working folder name plus "FF". Only the first match
                // is used; an exception from the lookup or from taking item 0 is logged, and the
                // method returns an empty string.
                RevVersionPackageFile resultVal = MongoSearchHelper.FindMetaFiles<RevVersionPackageFile>(CONST_VARIANT_MANAGEMENT_WORKING_FOLDER_NAME + "FF", searchList, null)[0];
                if (resultVal != null)
                {
                    result = resultVal.ServerPath;
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VariantManagementPersistence", "GetPackageServerPath");

            return result;
        }

        /// <summary>
        /// Gets the tfs vc compatible server path.
        /// </summary>
        /// <param name="serverPath">The server path.</param>
        /// <returns></returns>
        private string GetTfsVcCompatibleServerPath(string serverPath)
        {
            // Replaces the first segment after the two-character prefix with mAppFolderName and
            // drops everything before it. Trace with "$/Proj/Pkg/a.vp" and "App": the first "/" at
            // index 2 or later is at 6, so inserting gives "$/Proj/App/Pkg/a.vp". With no "/" from
            // index 2 on, Insert throws ArgumentOutOfRangeException.
            string result = string.Empty;
            int charIndex = serverPath.IndexOf("/", 2, StringComparison.CurrentCulture);
            result = serverPath.Insert(charIndex, string.Format("/{0}", mAppFolderName));

            // Searching from 2 again finds the "/" just inserted before the app folder, so the
            // result keeps only "App/Pkg/a.vp" in the trace above.
            charIndex = result.IndexOf("/", 2, StringComparison.CurrentCulture);
            if (charIndex != -1)
            {
                result = result.Substring(charIndex + 1);
            }

            return result;
        }

        /// <summary>
        /// For TFVC this prefixes mRootDir to the mapped path. For Git it ignores serverPath and
        /// returns the app folder plus the working folder name. The sync task calls it only for
        /// TFVC.
        /// </summary>
        private string GetSourceControlServerPath(string serverPath)
        {
            if (String.IsNullOrEmpty(this.mRapidScData.GITRepoName))
            {
                return this.mRootDir + "/" + serverPath;
            }
            else
            {
                return mAppFolderName + "/" + VariantManagementPersistence.CONST_VARIANT_MANAGEMENT_WORKING_FOLDER_NAME;
            }
        }
        #endregion
    }
}
