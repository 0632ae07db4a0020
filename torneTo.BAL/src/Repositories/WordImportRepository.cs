/*
 * Handles Word import files and the ruleset files that go with them. It turns an uploaded .docx
 * into HTML through GemBox.Document, and it uploads, deletes, renames and checks ruleset files on
 * disk. It also hands a Word stream and a ruleset to WordImportCompiler. Every ruleset path is
 * built by joining a folder with a caller-supplied file name through GetPathInFolder, which throws
 * when the name resolves outside that folder. The persistence server's settings and
 * WordImportUtility.GetDirectoryPath decide the folder. The ruleset operations catch their own
 * exceptions and report failure through WAStatusCode values, while the HTML conversion and
 * compilation let exceptions reach the caller.
 */
namespace torneTo.BAL.Repositories
{
    using torneTo.Web.Common;
    using torneTo.Web.Common.Entities;
    using torneTo.Web.Persistence;
    using System;
    using System.IO;
    using System.Text;
    using System.Threading.Tasks;
    using System.Web;

    /// <summary>
    /// Class: WordImportRepository
    /// </summary>
    public class WordImportRepository
    {
        /// <summary>
        /// Word Import Utility reference
        /// </summary>
        private WordImportUtility WIUtility;

        /// <summary>
        /// The document gem
        /// </summary>
        private GemBox.Document.DocumentModel documentGem;

        /// <summary>
        /// Source of the server settings read by the ruleset methods and GetUniqueFolderName,
        /// through ServerSettings.Settings.
        /// </summary>
        private IPersistenceServer mPersistenceServer;

        private const string DOC_GENERATOR_GEMBOX_API_LICENSE_KEY = "YOUR-GEMBOX-LICENSE-KEY";

        /// <summary>
        /// Both the server and a WordImportUtility built from it are kept, so every ruleset method
        /// resolves its folder against the same server.
        /// </summary>
        public WordImportRepository(IPersistenceServer persistenceServer)
        {
            mPersistenceServer = persistenceServer;
            this.WIUtility = new WordImportUtility(persistenceServer);
        }

        /// <summary>
        /// Upload recent Word document file as HTML
        /// </summary>
        /// <param name="uploadfileinfo">Upload file info</param>
        /// <returns>Word import output</returns>
        public WordImportOutput UploadWordImportFile(UploadFile uploadfileinfo)
        {
            DebugLogger.LogStart("CommonService", "UploadWordImportFile");
            var response = new WordImportOutput();
            try
            {
                if (uploadfileinfo.FilePath != null && File.Exists(uploadfileinfo.FilePath))
                {
                    // The whole file is read into memory, so the stream GemBox loads from is not
                    // tied to the file on disk.
                    Stream inputFileStream = new MemoryStream(File.ReadAllBytes(uploadfileinfo.FilePath));
                    // The license is set before DocumentModel.Load is called, so it is in effect
                    // for the load and the save.
                    GemBox.Document.ComponentInfo.SetLicense(DOC_GENERATOR_GEMBOX_API_LICENSE_KEY);
                    // The loaded model is kept in the documentGem field and replaced on each call.
                    this.documentGem = GemBox.Document.DocumentModel.Load(inputFileStream, GemBox.Document.LoadOptions.DocxDefault);
                    var saveoptions = new GemBox.Document.HtmlSaveOptions
                    {
                        EmbedImages = true
                    };
                    // Images are written inline into the HTML, so the returned text needs no
                    // separate image files.
                    saveoptions.UseSemanticElements = true;
                    Stream htmlStream = new MemoryStream();
                    this.documentGem.Save(htmlStream, saveoptions);

                    byte[] outputByteArray = new byte[htmlStream.Length];
                    // Save leaves the stream position at the end, so it is reset to 0 before the
                    // bytes are read back; otherwise Read would return nothing.
                    htmlStream.Position = 0;
                    htmlStream.Read(outputByteArray, 0, (int)htmlStream.Length);
                    // The HTML bytes are decoded as UTF-8 into the single string returned in Text.
                    var html = Encoding.UTF8.GetString(outputByteArray);

                    response.ReportName = "Test";
                    response.ReportOutputType = "html";
                    response.Success = true;
                    response.Text = html;
                }
            }
            catch (Exception)
            {
                // The exception is rethrown unchanged, so LogEnd is skipped on failure. When
                // FilePath is null or the file does not exist, the response is returned with none
                // of its fields set.
                throw;
            }

            DebugLogger.LogEnd("CommonService", "UploadWordImportFile");
            return response;
        }
        /// <summary>
        /// Writes the uploaded bytes as a text file under the workspace ruleset folder for the
        /// current server. It updates the caller's RulesetUploadFileInfo in place and returns that
        /// same object.
        /// </summary>
        public RulesetUploadFileInfo UploadRulesetFile(UploadFile uploadfileinfo, RulesetUploadFileInfo rulesetUploadFileInfo)
        {

            DebugLogger.LogStart("WordImportService", "UploadRulesetFile");
            WAStatusCode statusCode;
            string fileName = string.Empty;
            try
            {
                // An empty unique name leaves the file directly under the Smart Docs folder.
                string uniqueFolderName = GetUniqueFolderName();
                fileName = GetPathInFolder(Path.Combine(CommonUtility.WorkspaceFolder,
                    "torneTo4TFS", "My Ruleset", "Smart Docs",
                    uniqueFolderName), uploadfileinfo.FileName);
                CommonUtility.CreateDirectory(Path.GetDirectoryName(fileName));
                byte[] bytes = uploadfileinfo.FileData;
                // The bytes are decoded as UTF-8 and rewritten as text with WriteLine, so the
                // stored file gains a trailing line break and is not a byte-for-byte copy.
                var str = Encoding.UTF8.GetString(bytes);

                // Any existing file with the same name is deleted first, so an upload overwrites.
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                using (StreamWriter outputFile = new StreamWriter(fileName))
                {
                    outputFile.WriteLine(str);
                    outputFile.Close();
                }
                statusCode = WAStatusCode.WordImportRulesetUploaded;
                rulesetUploadFileInfo.FileName = fileName;
                rulesetUploadFileInfo.StatusCode = statusCode;
            }
            catch (Exception)
            {
                // Every exception, including the folder check in GetPathInFolder, is reported as
                // an upload failure with an empty file name, and nothing is rethrown.
                statusCode = WAStatusCode.WordImportWordImportFileUploadFailed;
                rulesetUploadFileInfo.FileName = String.Empty;
                rulesetUploadFileInfo.StatusCode = statusCode;
            }

            DebugLogger.LogEnd("WordImportService", "UploadWordImportFile");
            return rulesetUploadFileInfo;
        }

        /// <summary>
        /// Builds the folder name that separates rulesets by server. An empty result from
        /// CommonUtility.GetUniqueFolderName gives an empty name. Otherwise the name is the host of
        /// the SetServerUri setting. When the configuration value is "Collection", a backslash and
        /// collectionName follow. Example: a URI with host H and collection C gives "H\C".
        /// </summary>
        private string GetUniqueFolderName()
        {
            DebugLogger.LogStart("WordImportService", "GetUniqueFolderName");
            var currentConfig = CommonUtility.GetUniqueFolderName();
            string currentFolderName = string.Empty;

            if (!string.IsNullOrEmpty(currentConfig))
            {
                // If this setting's value is null, ToString throws and the exception reaches the
                // caller.
                var serverUrl = this.mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();

                if (!string.IsNullOrEmpty(serverUrl))
                {
                    // Only the host part is kept, so scheme, port and path do not affect the
                    // folder name.
                    var uri = new Uri(serverUrl);
                    currentFolderName = uri.Host;
                }

                if (currentConfig == "Collection")
                {
                    currentFolderName = currentFolderName + @"\" + this.mPersistenceServer.ServerSettings.Settings["collectionName"]?.ToString();
                }
            }
            DebugLogger.LogEnd("WordImportService", "GetUniqueFolderName");
            return currentFolderName;
        }

        /// <summary>
        /// Returns Path.Combine(folder, name) only when its fully resolved form lies inside the
        /// resolved folder, and throws ArgumentException otherwise. Example: folder C:\R with name
        /// a.txt resolves to C:\R\a.txt and passes. The name ..\a.txt resolves to C:\a.txt and
        /// throws. A rooted name makes Path.Combine return the name itself, so it passes only if it
        /// points inside the folder.
        /// </summary>
        private static string GetPathInFolder(string folder, string name)
        {
            string combinedPath = Path.Combine(folder, name);
            // A single trailing separator is forced onto the base, so the folder C:\R does not
            // also match a sibling such as C:\Rules\x. An empty folder means the current
            // directory.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? name : combinedPath);
            // The comparison ignores case, to match file systems that ignore case. The returned
            // path is the combined form, not the resolved fullPath.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The file name must refer to a file inside the ruleset folder.", nameof(name));
            }

            return combinedPath;
        }

        /// <summary>
        /// Method: DeleteRulesetFile - This function deletes a ruleset file used for word import
        /// </summary>
        /// <param name="uploadfileinfo">Information of the file to delete</param>
        /// <returns>Operation result with the deleted file information</returns>
        public OperationResult DeleteRulesetFile(UploadFile uploadfileinfo)
        {
            var operationResult = new OperationResult(OperationStatusTypes.Failed);
            RulesetDeleteFileInfo rulesetDeleteFileInfo = new RulesetDeleteFileInfo();
            DebugLogger.LogStart("WordImportRepository", "DeleteRulesetFile");
            WAStatusCode statusCode;
            string WISourceFilePath = string.Empty;
            try
            {
                // Each of these settings lookups throws if its value is null, and the throw ends
                // in the catch below as a failure.
                var serverUrl = this.mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
                var collectionName = this.mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();

                // Deletion works in the folder from WordImportUtility, not in the workspace folder
                // used by the two-argument UploadRulesetFile.
                string directoryPath = this.WIUtility.GetDirectoryPath();

                WISourceFilePath = GetPathInFolder(directoryPath, uploadfileinfo.FileName);

                // The folder is created before the existence check, so a missing folder is
                // reported as a missing file rather than as an error.
                CommonUtility.CreateDirectory(directoryPath);

                if (File.Exists(WISourceFilePath))
                {
                    File.Delete(WISourceFilePath);

                    statusCode = WAStatusCode.WordImportRulesetFileDeleted;
                    // Forward slashes are turned into backslashes, so the reported path uses one
                    // kind of separator.
                    rulesetDeleteFileInfo.FileName = WISourceFilePath.Replace("/", "\\");
                    rulesetDeleteFileInfo.StatusCode = statusCode;
                    operationResult = new OperationResult(OperationStatusTypes.Success, rulesetDeleteFileInfo);
                }
                else
                {
                    statusCode = WAStatusCode.WordImportFileNotExists;
                    rulesetDeleteFileInfo.FileName = String.Empty;
                    rulesetDeleteFileInfo.StatusCode = statusCode;
                    operationResult = new OperationResult(OperationStatusTypes.Failed, rulesetDeleteFileInfo);
                }
            }
            catch (Exception)
            {
                // Any exception, including an access error or a name outside the folder, is
                // reported with the same not-exists status as a missing file.
                statusCode = WAStatusCode.WordImportFileNotExists;
                rulesetDeleteFileInfo.FileName = String.Empty;
                rulesetDeleteFileInfo.StatusCode = statusCode;
                operationResult = new OperationResult(OperationStatusTypes.Failed, rulesetDeleteFileInfo);
            }
            DebugLogger.LogEnd("WordImportRepository", "DeleteRulesetFile");
            return operationResult;
        }

        public OperationResult RenameRulesetFile(RenameFile renamefileinfo)
        {
            var operationResult = new OperationResult(OperationStatusTypes.Failed);
            RulesetRenameFileInfo rulesetRenameFileInfo = new RulesetRenameFileInfo();
            DebugLogger.LogStart("WordImportRepository", "RenameRulesetFile");
            WAStatusCode statusCode;
            string oldRulesetFilePath = string.Empty;
            string newRulesetFilePath = string.Empty;
            try
            {
                var serverUrl = this.mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
                var collectionName = this.mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();

                string directoryPath = this.WIUtility.GetDirectoryPath();

                // Both names go through the folder check, so a rename can neither read nor write
                // outside the ruleset folder.
                oldRulesetFilePath = GetPathInFolder(directoryPath, renamefileinfo.OldFileName);
                newRulesetFilePath = GetPathInFolder(directoryPath, renamefileinfo.NewFileName);

                CommonUtility.CreateDirectory(directoryPath);

                if (File.Exists(oldRulesetFilePath))
                {
                    // File.Move throws when the new name already exists, and that case ends in the
                    // catch below as a failed rename.
                    File.Move(oldRulesetFilePath, newRulesetFilePath);

                    statusCode = WAStatusCode.WordImportRulesetFileRenamed;
                    rulesetRenameFileInfo.OldFileName = oldRulesetFilePath.Replace("/", "\\");
                    rulesetRenameFileInfo.NewFileName = newRulesetFilePath.Replace("/", "\\");
                    rulesetRenameFileInfo.StatusCode = statusCode;
                    operationResult = new OperationResult(OperationStatusTypes.Success, rulesetRenameFileInfo);
                }
                else
                {
                    statusCode = WAStatusCode.WordImportRulesetRenameFailed;
                    rulesetRenameFileInfo.OldFileName = String.Empty;
                    rulesetRenameFileInfo.NewFileName = String.Empty;
                    rulesetRenameFileInfo.StatusCode = statusCode;
                    operationResult = new OperationResult(OperationStatusTypes.Failed, rulesetRenameFileInfo);
                }
            }
            catch (Exception)
            {
                statusCode = WAStatusCode.WordImportRulesetRenameFailed;
                rulesetRenameFileInfo.OldFileName = string.Empty;
                rulesetRenameFileInfo.NewFileName = string.Empty;
                rulesetRenameFileInfo.StatusCode = statusCode;
                operationResult = new OperationResult(OperationStatusTypes.Failed, rulesetRenameFileInfo);
            }

            DebugLogger.LogEnd("WordImportRepository", "RenameRulesetFile");
            return operationResult;
        }

        /// <summary>
        /// Stores an uploaded ruleset in the WordImportUtility folder. It wraps the result in an
        /// OperationResult and replaces any file of the same name. The bytes are rewritten as UTF-8
        /// text with a trailing line break.
        /// </summary>
        public OperationResult UploadRulesetFile(UploadFile uploadfileinfo)
        {
            var operationResult = new OperationResult(OperationStatusTypes.Failed);
            RulesetUploadFileInfo rulesetUploadFileInfo = new RulesetUploadFileInfo();
            DebugLogger.LogStart("WordImportService", "UploadRulesetFile");
            WAStatusCode statusCode;
            string fileName = string.Empty;
            try
            {
                var serverUrl = this.mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
                var collectionName = this.mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();

                string directoryPath = this.WIUtility.GetDirectoryPath();
                // The resolved folder is logged before the file name is checked, so the log shows
                // the folder even when the check fails.
                DebugLogger.LogInfo("**docPath: " + directoryPath);
                fileName = GetPathInFolder(directoryPath, uploadfileinfo.FileName);
                byte[] bytes = uploadfileinfo.FileData;
                var str = Encoding.UTF8.GetString(bytes);

                CommonUtility.CreateDirectory(directoryPath);

                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                using (StreamWriter outputFile = new StreamWriter(fileName))
                {
                    outputFile.WriteLine(str);
                    outputFile.Close();
                }
                statusCode = WAStatusCode.WordImportRulesetUploaded;
                rulesetUploadFileInfo.FileName = fileName.Replace("/", "\\");
                rulesetUploadFileInfo.StatusCode = statusCode;
                operationResult = new OperationResult(OperationStatusTypes.Success, rulesetUploadFileInfo);
            }
            catch (Exception exception)
            {
                // Unlike the two-argument overload, this one logs the exception before reporting
                // failure.
                DebugLogger.LogError(exception);
                statusCode = WAStatusCode.WordImportWordImportFileUploadFailed;
                rulesetUploadFileInfo.FileName = String.Empty;
                rulesetUploadFileInfo.StatusCode = statusCode;
                operationResult = new OperationResult(OperationStatusTypes.Failed, rulesetUploadFileInfo);
            }

            DebugLogger.LogEnd("WordImportService", "UploadWordImportFile");
            return operationResult;
        }

        /// <summary>
        /// Answers whether a ruleset with this name exists in the WordImportUtility folder.
        /// </summary>
        public bool IsRulesetFileExist(string fileName)
        {
            DebugLogger.LogStart("WordImportService", "UploadRulesetFile");
            string outFilePath = "";
            try
            {
                var serverUrl = this.mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
                var collectionName = this.mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();

                string directoryPath = this.WIUtility.GetDirectoryPath();
                outFilePath = GetPathInFolder(directoryPath, fileName);
            }
            catch (Exception exception)
            {
                // On any exception outFilePath stays empty, and File.Exists on an empty string
                // returns false, so a name outside the folder reads as not existing.
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd("WordImportService", "isRulesetFileExist");
            return File.Exists(outFilePath);
        }

        /// <summary>
        /// Method: CompileWord - This function compiles the Word document with the given ruleset
        /// </summary>
        /// <param name="wordDocument">Word file</param>
        /// <param name="ruleSet">Ruleset file</param>
        /// <returns> Word import compilation result</returns>
        public async Task<OperationResult> CompileWord(Stream wordDocument, string ruleSet)
        {
            DebugLogger.LogStart("CommonService", "CompileWord");
            var operationResult = new OperationResult(OperationStatusTypes.Failed);
            // The compiler receives the caller's stream and ruleset as given. The Failed result
            // set above is always replaced by the compiler's result, and exceptions from Compile
            // reach the caller.
            var compiler = new WordImportCompiler(wordDocument, ruleSet);
            operationResult = await compiler.Compile();
            DebugLogger.LogEnd("CommonService", "CompileWord");

            return operationResult;
        }
    }
}
