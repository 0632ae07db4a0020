/*
 * Reads the file tree under the app folder from Git or TFVC and recreates it in Mongo source
 * control under "$/<project>". ImportCore fetches the whole structure in one GetFileStructure call
 * and makes sure the Mongo project root exists. ImportFolderCore then walks the folders
 * depth-first, creating a missing folder before handling its subfolders and files.
 * GetMongoCompatiblePath maps repository paths back to Mongo paths. mOverrideExistingData decides
 * whether existing Mongo files are overwritten or skipped. The first failure stops the walk and is
 * returned.
 */
using System;
using System.Collections.Generic;
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Integration.Mongo.SourceControl;
using Integration.TFS.Common;
using System.IO;
using System.Text;
using File = Integration.Mongo.SourceControl.File;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    internal class RapidScToMongoImport
    {
        private Integration.Mongo.SourceControl.MongoSourceController mMongoSc;
        private string mProjectName = string.Empty;
        private RapidScData mRapidScData;
        private bool mOverrideExistingData;
        private IRapidSourceControl mRapidSc;
        private string mAppFolderName = string.Empty;
        private string mScRootPath = string.Empty;

        /// <summary>
        /// For Git the root is "/" + app folder, whatever sourceControlRootPath says.
        /// GetMongoCompatiblePath strips this same root, so both must agree.
        /// </summary>
        public RapidScToMongoImport(TfsUserInfo userInfo, string projectName, Guid projectIdentifier, RapidScData rapidScData, string sourceControlRootPath, string appFolderName, bool overrideExistingData = true)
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

        private OperationResult ImportCore()
        {
            DebugLogger.LogStart(GetType().Name, "ImportCore");

            OperationResult operationResult = null;
            try
            {
                mRapidScData.ServerPath = mScRootPath;
                operationResult = mRapidSc.GetFileStructure(mRapidScData, true);
                // If the structure fetch fails, its result is returned unchanged and nothing is
                // written to Mongo.
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    IRapidScFolder rapidSCFolder = (IRapidScFolder)operationResult.Tag;

                    Folder mongoFolder;
                    string rootMongoServerPath = "$/" + mProjectName;
                    // The project root is looked up by "$/<project>". If it is missing, it is
                    // created with a null parent, and the new folder is taken from the result's
                    // Tag.
                    mongoFolder = mMongoSc.GetFolderByServerPath(rootMongoServerPath);
                    if (mongoFolder == null)
                    {
                        operationResult = mMongoSc.CreateFolder(mProjectName, null);
                        if (operationResult.OperationStatus != OperationStatusTypes.Success)
                        {
                            DebugLogger.LogError("Failed to create root folder: " + mProjectName);
                            DebugLogger.LogEnd(this.GetType().Name, "ImportCore");
                            return operationResult;
                        }
                        mongoFolder = (Folder)operationResult.Tag;
                    }

                    // The repository root maps back to "$/<project>" because its path has the
                    // root's length. The lookup in ImportFolderCore therefore finds this folder
                    // and does not create it again.
                    operationResult = ImportFolderCore(rapidSCFolder, mongoFolder);
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            DebugLogger.LogEnd(GetType().Name, "ImportCore");

            return operationResult;
        }

        /// <summary>
        /// parentMongoFolder is used only when the mapped path is missing in Mongo. The new folder
        /// is created under it, named after the last path segment.
        /// </summary>
        private OperationResult ImportFolderCore(IRapidScFolder rapidScFolder, Folder parentMongoFolder = null)
        {
            DebugLogger.LogStart(GetType().Name, "ImportFolderCore");

            OperationResult operationResult = null;
            try
            {
                string mongoFolderPath = GetMongoCompatiblePath(rapidScFolder.Path);
                Folder mongoFolder = mMongoSc.GetFolderByServerPath(mongoFolderPath);
                if (mongoFolder == null)
                {
                    string folderName = GetRapidScItemName(rapidScFolder);
                    operationResult = mMongoSc.CreateFolder(folderName, parentMongoFolder);
                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        mongoFolder = (Folder)operationResult.Tag;
                    }
                    else
                    {
                        DebugLogger.LogError("Failed to create folder: " + rapidScFolder.Path);
                        DebugLogger.LogEnd(GetType().Name, "ImportFolderCore");
                        return operationResult;
                    }
                }

                IRapidScFolder[] subRapidScFolders = rapidScFolder.Folders;
                // Children always get the found or newly created Mongo folder as their parent, so
                // the Mongo tree follows the repository tree.
                foreach (IRapidScFolder subRapidScFolder in subRapidScFolders)
                {
                    operationResult = ImportFolderCore(subRapidScFolder, mongoFolder);
                    if (operationResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        DebugLogger.LogEnd(GetType().Name, "ImportFolderCore");
                        return operationResult;
                    }
                }

                IRapidScFile[] rapidScFiles = rapidScFolder.Files;
                foreach (IRapidScFile rapidScFile in rapidScFiles)
                {
                    operationResult = ImportFileCore(rapidScFile, mongoFolder);
                    if (operationResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        DebugLogger.LogError("Failed to create file: " + rapidScFile.Path);
                        DebugLogger.LogEnd(GetType().Name, "ImportCore");
                        return operationResult;
                    }
                }

                // Reached only when this folder, all its subfolders and all its files succeeded.
                operationResult = OperationResult.SuccessWithNoMessage;
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, e);
            }
            DebugLogger.LogEnd(GetType().Name, "ImportFolderCore");

            return operationResult;
        }

        /// <summary>
        /// The choice depends only on length, and the root prefix text is not compared. For
        /// example, with root "$/Tgt/App" (9 characters) and project "Proj", "$/Tgt/App/Src/a.cs"
        /// loses 10 characters and becomes "$/Proj/Src/a.cs". A Git root "/App" turns "/App/Src"
        /// into "$/Proj/Src".
        /// </summary>
        private string GetMongoCompatiblePath(string path)
        {
            string mongoPath = path;
            if (mongoPath.Length == mScRootPath.Length)
            {
                mongoPath = "$/" + mProjectName;
            }
            else
            {
                mongoPath = mongoPath.Remove(0, mScRootPath.Length + 1);
                mongoPath = "$/" + mProjectName + "/" + mongoPath;
            }
            return mongoPath;
        }

        /// <summary>
        /// Adds the file when Mongo has none at the mapped path. An existing file is overwritten
        /// only when overriding is on.
        /// </summary>
        private OperationResult ImportFileCore(IRapidScFile rapidScFile, Folder parentMongoFolder = null)
        {
            DebugLogger.LogStart(GetType().Name, "ImportFileCore");

            OperationResult operationResult = null;
            try
            {
                string mongoFilePath = GetMongoCompatiblePath(rapidScFile.Path);
                File mongoFile = mMongoSc.GetFileByServerPath(mongoFilePath);
                if (mongoFile == null)
                {
                    string fileName = GetRapidScItemName(rapidScFile);
                    // The repository content arrives as text and is stored as UTF-8 bytes.
                    byte[] fileContents = Encoding.UTF8.GetBytes(rapidScFile.Content);
                    operationResult = mMongoSc.AddFile(fileName, fileContents, parentMongoFolder);
                }
                else if (mOverrideExistingData)
                {
                    byte[] fileContents = Encoding.UTF8.GetBytes(rapidScFile.Content);
                    operationResult = mMongoSc.UpdateFileContents(mongoFile, fileContents);
                }

                // Keeps the add or update result. An existing file with overwriting off is skipped
                // and reported as success.
                operationResult = operationResult ?? OperationResult.SuccessWithNoMessage;
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, e);
            }
            DebugLogger.LogEnd(GetType().Name, "ImportFileCore");

            return operationResult;
        }

        /// <summary>
        /// Returns the text after the last "/", so "/App/Src/a.cs" gives "a.cs". A path with no "/"
        /// makes LastIndexOf return -1, and the whole path is returned.
        /// </summary>
        private static string GetRapidScItemName(IRapidScItem rapidScItem)
        {
            string path = rapidScItem.Path;
            int index = path.LastIndexOf("/");
            string name = path.Substring(index + 1);
            return name;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns ImportCore's result as is, including a failed structure fetch.
        /// </summary>
        public OperationResult Import()
        {
            DebugLogger.LogStart(GetType().Name, "Import");

            OperationResult operationResult = ImportCore();

            DebugLogger.LogEnd(GetType().Name, "Import");

            return operationResult;
        }
        #endregion
    }
}
