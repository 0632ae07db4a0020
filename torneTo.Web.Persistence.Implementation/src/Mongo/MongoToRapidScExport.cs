/*
 * Copies a Mongo source-control project tree into a Git or TFVC repository through
 * IRapidSourceControl. Export starts from the first folder in the root-level folder array and
 * walks the tree depth-first. For each folder it creates the target folder if missing, recurses
 * into its subfolders, and then adds or updates the folder's files. One shared RapidScData object
 * has its ServerPath and Content overwritten before every request, so the calls must stay
 * sequential. GetScCompatiblePath maps "$/<project>" paths onto the target root. The first folder
 * or file that fails stops the walk, and its result is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Integration.Mongo.SourceControl;
using Integration.TFS.Common;
using File = Integration.Mongo.SourceControl.File;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    internal class MongoToRapidScExport
    {
        private Integration.Mongo.SourceControl.MongoSourceController mMongoSc;
        private string mProjectName = string.Empty;
        private RapidScData mRapidScData;
        private bool mOverrideExistingData;
        private IRapidSourceControl mRapidSc;
        private string mAppFolderName = string.Empty;
        private string mScRootPath = string.Empty;

        /// <summary>
        /// The target kind depends on whether a Git repo name is set. For example,
        /// sourceControlRootPath "$/Tgt" with app folder "App" gives "$/Tgt/App" for TFVC. For Git
        /// the root is "/App", and the given root path is ignored.
        /// </summary>
        public MongoToRapidScExport(TfsUserInfo userInfo, string projectName, Guid projectIdentifier, RapidScData rapidScData, string sourceControlRootPath, string appFolderName, bool overrideExistingData = true)
        {
            mMongoSc = new MongoSourceController(userInfo, projectIdentifier);
            mRapidScData = rapidScData;
            mProjectName = projectName;
            mAppFolderName = appFolderName;
            mScRootPath = sourceControlRootPath + "/" + mAppFolderName;
            mOverrideExistingData = overrideExistingData;

            bool isGitRepo = (!string.IsNullOrEmpty(mRapidScData.GITRepoName));
            mRapidSc = RapidSourceControlFactory.GetInstance(isGitRepo ? RapidSourceControlTypes.Git : RapidSourceControlTypes.Tfvc);
            if (isGitRepo)
            {
                mScRootPath = "/" + mAppFolderName;
            }
        }

        #region Private Methods

        private OperationResult ExportCore()
        {
            DebugLogger.LogStart(this.GetType().Name, "ExportCore");

            OperationResult operationResult = null;
            try
            {
                Folder[] rootFolders = mMongoSc.GetSubFolders(null);
                // Only the first folder of the returned array is exported. An empty or null array
                // leaves the result null rather than a success.
                if (rootFolders != null && rootFolders.Length > 0)
                {
                    operationResult = ImportFolderCore(rootFolders[0]);
                }
            }
            catch (System.Exception e)
            {
                DebugLogger.LogError(e);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            DebugLogger.LogEnd(this.GetType().Name, "ExportCore");

            return operationResult;
        }

        /// <summary>
        /// Parents are always created in the target before their children are visited. Subfolders
        /// are handled before the folder's own files, and a non-success result from any of them is
        /// returned at once.
        /// </summary>
        private OperationResult ImportFolderCore(Folder mongoFolder)
        {
            DebugLogger.LogStart(this.GetType().Name, "ImportFolderCore");

            OperationResult operationResult = null;
            try
            {
                string mongoFolderPath = mMongoSc.GetServerFolderPath(mongoFolder);
                // Overwrites the shared request path, so every later call through mRapidSc must
                // set ServerPath again before use.
                mRapidScData.ServerPath = GetScCompatiblePath(mongoFolderPath);

                operationResult = mRapidSc.GetFolder(mRapidScData);
                // Any non-success from GetFolder is treated as "absent" and leads to AddFolder.
                // Only a failing AddFolder stops this folder.
                if (operationResult.OperationStatus != OperationStatusTypes.Success)
                {
                    operationResult = mRapidSc.AddFolder(mRapidScData);
                    if (operationResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        DebugLogger.LogError("Failed to create folder: " + mRapidScData.ServerPath);
                        DebugLogger.LogEnd(this.GetType().Name, "ImportFolderCore");
                        return operationResult;
                    }
                }

                Folder[] subMongoFolders = mMongoSc.GetSubFolders(mongoFolder);
                foreach (Folder subMongoFolder in subMongoFolders)
                {
                    operationResult = ImportFolderCore(subMongoFolder);
                    if (operationResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        DebugLogger.LogEnd(this.GetType().Name, "ImportFolderCore");
                        return operationResult;
                    }
                }

                File[] childFiles = mMongoSc.GetChildFiles(mongoFolder);
                foreach (File childFile in childFiles)
                {
                    // Files receive the untranslated Mongo folder path. Their own Mongo path is
                    // built from it and only then mapped to the target.
                    operationResult = ImportFileCore(childFile, mongoFolderPath);
                    if (operationResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        DebugLogger.LogEnd(this.GetType().Name, "ImportFolderCore");
                        return operationResult;
                    }
                }

                // Reached only when the folder, all its subfolders and all its files succeeded.
                operationResult = OperationResult.SuccessWithNoMessage;
            }
            catch (System.Exception e)
            {
                DebugLogger.LogError(e);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, e);
            }
            DebugLogger.LogEnd(this.GetType().Name, "ImportFolderCore");

            return operationResult;
        }

        /// <summary>
        /// Adds the file when the target has none at the mapped path. Otherwise it either updates
        /// the file or skips it, depending on mOverrideExistingData.
        /// </summary>
        private OperationResult ImportFileCore(File mongoFile, string mongoParentFolderPath)
        {
            DebugLogger.LogStart(GetType().Name, "Import");

            OperationResult operationResult = null;
            try
            {
                bool updatedExistingFile = false;

                string mongoFilePath = mongoParentFolderPath + "/" + mongoFile.Name;
                mRapidScData.ServerPath = GetScCompatiblePath(mongoFilePath);

                // A success here means a file already exists at the mapped path, which later
                // selects UpdateFile instead of AddFile.
                operationResult = mRapidSc.GetFile(mRapidScData);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // File with same name already exist in source control.
                    updatedExistingFile = true;

                    // With overriding off, the successful GetFile result is returned, so the walk
                    // counts a skipped file as a success.
                    if (!mOverrideExistingData)
                    {
                        // File already exist. Configured to skip existing.
                        DebugLogger.LogDebug("Existing file found: " + mRapidScData.ServerPath);
                        DebugLogger.LogEnd("MongoToRapidScExport", "ImportFileCore");
                        return operationResult;
                    }
                }

                // Content is fetched by its own id, separately from the file record. Missing
                // content fails the file and stops the whole export.
                FileContent mongoFileContent = mMongoSc.GetFileContent(mongoFile.FileContentId);
                if (mongoFileContent == null)
                {
                    DebugLogger.LogError("Failed to get file content: " + mongoFilePath);
                    DebugLogger.LogEnd("MongoToRapidScExport", "ImportFileCore");
                    return new OperationResult(OperationStatusTypes.Failed, "Failed to get file content: " + mongoFilePath);
                }

                // The stream is disposed when this block ends. AddFile or UpdateFile must consume
                // Content inside it, and Content still refers to the disposed stream afterwards.
                using (MemoryStream memoryStream = new MemoryStream(mongoFileContent.Contents))
                {
                    mRapidScData.Content = memoryStream;

                    if (updatedExistingFile)
                    {
                        operationResult = mRapidSc.UpdateFile(mRapidScData);
                    }
                    else
                    {
                        operationResult = mRapidSc.AddFile(mRapidScData);
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, e);
            }
            DebugLogger.LogEnd("MongoToRapidScExport", "ImportFileCore");

            return operationResult;
        }

        /// <summary>
        /// Assumes the path starts with "$/&lt;project&gt;"; the prefix is removed by length
        /// without checking its text. For example, with project "Proj" and root "$/Tgt/App",
        /// "$/proj" becomes "$/Tgt/App". The path "$/Proj/Src/a.cs" loses 7 characters to
        /// "Src/a.cs" and becomes "$/Tgt/App/Src/a.cs".
        /// </summary>
        private string GetScCompatiblePath(string path)
        {
            string rapidScPath = path;
            string mongoRootPath = "$/" + mProjectName;
            if (string.Compare(mongoRootPath, rapidScPath, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                rapidScPath = mScRootPath;
            }
            else
            {
                rapidScPath = rapidScPath.Remove(0, mongoRootPath.Length + 1);
                rapidScPath = mScRootPath + "/" + rapidScPath;
            }
            return rapidScPath;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The result may be null when the project has no root folder, so callers should not assume
        /// a result object.
        /// </summary>
        public OperationResult Export()
        {
            DebugLogger.LogStart(GetType().Name, "Export");

            OperationResult operationResult = ExportCore();

            DebugLogger.LogEnd(GetType().Name, "Export");

            return operationResult;
        }

        #endregion
    }
}
