/*
 * Acts as a business layer between web callers and a persistence server. It saves and lists Word
 * and Excel template files under the workspace folder, and forwards document-management folder
 * lookups and uploads to ResourceRepository. It also wraps SmartReportUtility and
 * WordImportUtility configuration reads and writes, compares work items at stored revisions with
 * their current state, manages registered user credentials, and reads, updates and deletes
 * per-document property sets through DocumentPropertiesController. Template locations combine
 * CommonUtility.WorkspaceFolder with a per-server folder name derived from the SetServerUri and
 * collectionName settings, so saving and listing must build the same path. Many methods catch and
 * log exceptions and return a default (false, null, an empty collection or a failed status), while
 * others let exceptions reach the caller or log and rethrow them.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.IgPlugin;
using torneTo.Web.Common.Entities.JQX_FoldersAndFilesTreeDropDown;
using JQX_FoldersAndFilesTreeDropDown = torneTo.Web.Common.Entities.JQX_FoldersAndFilesTreeDropDown;
using Integration.Mongo.ArtifactProperties;
using torneTo.Web.Persistence;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace torneTo.BAL
{
    /// <summary>
    /// Keeps one persistence server and one DocumentPropertiesController for its lifetime.
    /// ResourceRepository, SmartReportUtility and WordImportUtility are created anew from the
    /// stored server on each call, so no other state carries over between calls.
    /// </summary>
    public class CommonRepository
    {
        /// <summary>
        /// Supplies server settings (SetServerUri, collectionName, collectionId), server elements
        /// and user management. It stays null after the parameterless constructor, so members that
        /// read it then fail, and those with a catch return their default.
        /// </summary>
        private IPersistenceServer mPersistenceServer;
        /// <summary>
        /// Used only by the document property methods, which reach storage through it rather than
        /// through mPersistenceServer.
        /// </summary>
        private DocumentPropertiesController mDocPropertiesController;
        /// <summary>
        /// Initializes a new instance of the <see cref="CommonRepository"/> class.
        /// </summary>
        /// <param name="server">The server.</param>
        public CommonRepository(IPersistenceServer server)
        {
            this.mPersistenceServer = server;
            this.mDocPropertiesController = new DocumentPropertiesController();
        }

        /// <summary>
        /// Leaves mPersistenceServer unset, so this instance suits only the document property
        /// methods and the three timing methods that receive their server as an argument.
        /// </summary>
        public CommonRepository()
        {
            this.mDocPropertiesController = new DocumentPropertiesController();
        }
        /// <summary>
        /// Saves the template file.
        /// </summary>
        /// <param name="fileData">The file data.</param>
        /// <param name="uniqueFolderName">Name of the unique folder.</param>
        /// <returns>
        /// true if file saved successfuly, false otherwise.
        /// </returns>
        public bool SaveTemplateFile(JQX_FoldersAndFilesTreeDropDown.FileItem fileData, string uniqueFolderName, SelectFilePluginConfig selectFilePluginConfig)
        {
            DebugLogger.LogStart("CommonRepository", "SaveTemplateFile");
            bool isSaved = false;
            try
            {
                // The family is picked by substring match on the whole name, so a name containing
                // any of the four Excel extensions anywhere, as in "a.xlsx.docx", goes to Excel
                // Templates. Every other name, including .docx and .dotx, falls back to Word
                // Templates.
                string templates = "Word Templates";
                if (fileData.Name.Contains(".xlsx") ||
                    fileData.Name.Contains(".xltx") ||
                    fileData.Name.Contains(".xlsm") ||
                    fileData.Name.Contains(".xltm"))
                {
                    templates = "Excel Templates";
                }

                // Builds WorkspaceFolder\torneTo4TFS\My Templates\<family>.
                // GetFoldersAndFilesByConfiguration rebuilds this same layout to list uploads, so
                // the two must change together or saved files stop appearing in the list.
                string folderPath = string.Format("{0}\\{1}\\{2}\\{3}",
                                                    CommonUtility.WorkspaceFolder,
                                                    "torneTo4TFS",
                                                    "My Templates",
                                                    templates);
                var fullServerUri = this.mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
                var collectionName = this.mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                // The caller's uniqueFolderName is overwritten with a name derived from the server
                // URI and collection, so the passed value never decides where the file lands. A
                // missing settings key throws here, and the catch then returns false.
                uniqueFolderName = CommonUtility.GetServerCompatibleFolderName(fullServerUri, collectionName, folderPath, true);
                // The three review report configurations add a Review Reports level below the
                // per-server folder; all other configurations write directly into the per-server
                // folder.
                folderPath = GetUploadedTemplatePathBySelectFilePluginConfig(folderPath, uniqueFolderName, selectFilePluginConfig);
                if (!Directory.Exists(folderPath))
                {
                    // CreateDirectory creates every missing level of the path in one call and does
                    // nothing if the folder already exists.
                    Directory.CreateDirectory(folderPath);
                }

                string base64String = null;
                // Accepts either plain Base64 or a data URL of the form
                // "data:<type>;base64,<payload>", in which case only the text after the first
                // comma is decoded. Invalid Base64 makes Convert.FromBase64String throw
                // FormatException, which ends in the catch with false returned.
                if (fileData.FileBase64String.Contains(','))
                {
                    base64String = fileData.FileBase64String.Split(',')[1];
                }
                else
                {
                    base64String = fileData.FileBase64String;
                }

                byte[] data = Convert.FromBase64String(base64String);
                // The client-supplied name is joined without normalization, so it may still carry
                // separators or ".." segments until the check below resolves it.
                string filePath = string.Format("{0}\\{1}", folderPath, fileData.Name);
                // A trailing separator is forced onto the base so that a sibling whose name merely
                // shares the prefix, such as a folder "abc2" next to base "abc", cannot pass the
                // StartsWith test.
                string baseFolderFullPath = Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // Compares fully resolved paths ignoring case. A name like "..\..\x.docx" resolves
                // above folderPath and is refused before any file is created; the exception is
                // caught below and the method returns false.
                if (!Path.GetFullPath(filePath).StartsWith(baseFolderFullPath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new UnauthorizedAccessException(string.Format("Template file name '{0}' resolves outside the templates folder.", fileData.Name));
                }

                using (MemoryStream memoryStream = new MemoryStream(data))
                {
                    // File.Create replaces an existing file of the same name. isSaved becomes true
                    // only after the copy finishes, so an error while writing leaves the result
                    // false.
                    using (FileStream fileStream = File.Create(filePath))
                    {
                        memoryStream.CopyTo(fileStream);
                        isSaved = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the inner exception when one exists, otherwise the exception itself;
                // nothing is rethrown, so the boolean is the caller's only failure signal.
                DebugLogger.LogError(ex.InnerException ?? ex);
            }

            DebugLogger.LogEnd("CommonRepository", "SaveTemplateFile");
            return isSaved;
        }

        /// <summary>
        /// Gets the test configurations.
        /// </summary>
        /// <param name="persistenceServer">The persistence server.</param>
        /// <returns></returns>
        public List<TestConfigurationInfo> GetTestConfigurations(IPersistenceServer persistenceServer)
        {
            // Times only the server call. The log uses the Minutes and Seconds components of
            // Elapsed, so a call of 1 h 2 min 3 s shows as "2Mins and 3secs", and a sub-second
            // call shows as "0Mins and 0secs".
            Stopwatch timer = new Stopwatch();
            timer.Start();
            // No try/catch, so a server failure reaches the caller. The count in the log is read
            // from the returned list.
            List<TestConfigurationInfo> testConfigurations = persistenceServer.ServerElements.GetTestConfigurations();
            timer.Stop();
            Utility.Log(LogLevel.Fatal, "Time taken From Tfs Lib to get test configurations: (" + testConfigurations.Count + ") is: " + timer.Elapsed.Minutes + "Mins and " + timer.Elapsed.Seconds + "secs.");
            return testConfigurations;
        }

        /// <summary>
        /// Gets the test configurations.
        /// </summary>
        /// <param name="persistenceServer">The persistence server.</param>
        /// <returns></returns>
        public List<TestConfigModel> GetTestConfigurationModels(IPersistenceServer persistenceServer)
        {
            // Uses the same timing and logging pattern as GetTestConfigurations but returns model
            // objects; the logged count is the number of models.
            Stopwatch timer = new Stopwatch();
            timer.Start();
            List<TestConfigModel> testConfigurations = persistenceServer.ServerElements.GetTestConfigurationModels();
            timer.Stop();
            Utility.Log(LogLevel.Fatal, "Time taken From Tfs Lib to get test configurations model: (" + testConfigurations.Count + ") is: " + timer.Elapsed.Minutes + "Mins and " + timer.Elapsed.Seconds + "secs.");
            return testConfigurations;
        }

        /// <summary>
        /// Gets the category specific work item types.
        /// </summary>
        /// <param name="persistenceServer">The persistence server.</param>
        /// <param name="category">The category.</param>
        /// <returns></returns>
        public List<string> GetCategorySpecificWorkItemTypes(IPersistenceServer persistenceServer, string category)
        {
            Stopwatch timer = new Stopwatch();
            timer.Start();
            // The category is passed to the server unchanged. The result is timed and logged with
            // the same message text the test configuration methods use.
            List<string> testConfigurations = persistenceServer.ServerElements.GetCategorySpecificWorkItemTypes(category);
            timer.Stop();
            Utility.Log(LogLevel.Fatal, "Time taken From Tfs Lib to get test configurations: (" + testConfigurations.Count + ") is: " + timer.Elapsed.Minutes + "Mins and " + timer.Elapsed.Seconds + "secs.");
            return testConfigurations;
        }

        /// <summary>
        /// Gets the DMS folders.
        /// </summary>
        /// <param name="OAuthAccessToken">The oauth access token.</param>
        /// <returns></returns>
        public DMSFoldersCollection GetDMSFolders(string OAuthAccessToken)
        {
            DebugLogger.LogStart("CommonRepository", "GetDMSFolders");
            // Starts from an empty collection so that any failure still returns a non-null, empty
            // result.
            JQX_FoldersAndFilesTreeDropDown.DMSFoldersCollection folders = new JQX_FoldersAndFilesTreeDropDown.DMSFoldersCollection();
            try
            {
                ResourceRepository resourceRepository = new ResourceRepository(mPersistenceServer);
                // .Result blocks the calling thread until the asynchronous fetch completes.
                // Failures arrive wrapped in an AggregateException and are only logged at debug
                // level.
                folders = resourceRepository.GetDMSFolder(OAuthAccessToken).Result;
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }

            DebugLogger.LogEnd("CommonRepository", "GetDMSFolders");
            return folders;
        }

        /// <summary>
        /// Uploads the DMS file.
        /// </summary>
        /// <param name="OAuthAccessToken">The oauth access token.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="repoFolderPath">The repo folder path.</param>
        /// <returns></returns>
        public DocumentManagementResponse UploadDMSFile(string OAuthAccessToken, string filePath, string repoFolderPath, string ReportName, bool isOverwrite = false)
        {
            DebugLogger.LogStart("CommonRepository", "UploadDMSFile");
            // Preset with isError = true, so a caller still receives an error response rather than
            // null when the upload throws.
            torneTo.Web.Common.DocumentManagementResponse documentManagementResponse = new torneTo.Web.Common.DocumentManagementResponse { isError = true };

            try
            {
                
                ResourceRepository resourceRepository = new ResourceRepository(mPersistenceServer);
                // .Result waits synchronously for the upload; ReportName and isOverwrite are
                // passed through unchanged.
                documentManagementResponse = resourceRepository.UploadDMSFile(OAuthAccessToken, filePath, repoFolderPath, ReportName, isOverwrite).Result;
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }


            DebugLogger.LogEnd("CommonRepository", "UploadDMSFile");
            return documentManagementResponse;
        }

        /// <summary>
        /// Uploads the file to dms server.
        /// </summary>
        /// <param name="OAuthAccessToken">The o auth access token.</param>
        /// <param name="uploadFile">The upload file.</param>
        /// <returns></returns>
        public DocumentManagementResponse UploadDMSFile(string OAuthAccessToken, UploadFile uploadFile)
        {
            DebugLogger.LogStart("CommonRepository", "UploadDMSFile");
            // Unlike the path-based overload, this one starts from null, so any failure, including
            // empty input, returns null to the caller.
            torneTo.Web.Common.DocumentManagementResponse documentManagementResponse = null;

            try
            {
                ByteArrayContent reportContent = null;
                ResourceRepository resourceRepository = new ResourceRepository(mPersistenceServer);
                // Raw bytes take priority over Base64 when both are present. Base64Text is decoded
                // only when FileData is null or has length 0; for example, an empty FileData with
                // Base64String set decodes the string.
                if (uploadFile != null && uploadFile.FileData != null && uploadFile.FileData.Length > 0)
                {
                    reportContent = new ByteArrayContent(uploadFile.FileData);
                }
                else if (uploadFile != null && !string.IsNullOrEmpty(uploadFile.Base64String))
                {
                    reportContent = new ByteArrayContent(Convert.FromBase64String(uploadFile.Base64String));
                }
                else
                {
                    // Thrown for a null uploadFile or one with neither bytes nor Base64 text. The
                    // catch below absorbs it, so the caller gets null instead of an exception.
                    throw new Exception("File data is empty");
                }

                // Sends the byte content together with the upload object's FilePath, FileName and
                // IsOverwrite, and waits synchronously for the response.
                documentManagementResponse = resourceRepository.UploadDMSFile(OAuthAccessToken, reportContent, uploadFile.FilePath, uploadFile.FileName, uploadFile.IsOverwrite).Result;
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }


            DebugLogger.LogEnd("CommonRepository", "UploadDMSFile");
            return documentManagementResponse;
        }

        /// <summary>
        /// Gets the configured and uploaded folders and files.
        /// </summary>
        /// <param name="accessTokenKey">The access token key.</param>
        /// <param name="fileTypes">The file types.</param>
        /// <param name="uniqueFolderName">Name of the unique folder.</param>
        /// <param name="selectFilePluginConfig">The select file plugin configuration.</param>
        /// <returns></returns>
        public FoldersCollection GetFoldersAndFilesByConfiguration(string accessTokenKey, string[] fileTypes, string uniqueFolderName, SelectFilePluginConfig selectFilePluginConfig)
        {
            DebugLogger.LogStart("CommonRepository", "GetFoldersAndFilesByConfiguration");
            // Builds the tree as the shipped template folders for the configuration first,
            // followed by exactly one Uploaded Templates node, which each branch below adds as the
            // last entry. There is no try/catch here, so IO or settings errors reach the caller.
            JQX_FoldersAndFilesTreeDropDown.FoldersCollection folders = new JQX_FoldersAndFilesTreeDropDown.FoldersCollection();

            // Unlike SaveTemplateFile, this checks for exact array entries, so ".XLSX", or "xlsx"
            // without the dot, selects Word Templates.
            bool isExcelTemplate = fileTypes.Contains(".xlsx") ||
                                   fileTypes.Contains(".xltx") ||
                                   fileTypes.Contains(".xlsm") ||
                                   fileTypes.Contains(".xltm");
            string templates = "Word Templates";
            if (isExcelTemplate)
            {
                templates = "Excel Templates";
            }

            // Shipped templates sit under ...\Templates\<family>, and uploads sit under ...\My
            // Templates\<family>\<server folder>; the two roots are resolved independently.
            string defaultTemplateFolder = GetDefaultTemplatePathBySelectFilePluginConfig(selectFilePluginConfig, templates);

            string myTemplateFolder = string.Format("{0}\\{1}\\{2}\\{3}", CommonUtility.WorkspaceFolder, "torneTo4TFS", "My Templates", templates);
            var fullServerUri = this.mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
            var collectionName = this.mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
            // Must produce the same folder name SaveTemplateFile computes, since both derive it
            // from the same two settings and the same My Templates path.
            var rootFolderName = CommonUtility.GetServerCompatibleFolderName(fullServerUri, collectionName, myTemplateFolder, true);
            string uploadedTemplatesFolder = GetUploadedTemplatePathBySelectFilePluginConfig(myTemplateFolder, rootFolderName, selectFilePluginConfig);

            if (Directory.Exists(defaultTemplateFolder))
            {
                // Lists only immediate subfolders, so files placed directly in the default
                // template root never appear in the tree.
                List<string> allDirectories = Directory.GetDirectories(defaultTemplateFolder).ToList();
                List<DirectoryInfo> filteredDirectories = GetDefaultTemplateDirectoriesBySelectPluginConfig(selectFilePluginConfig, allDirectories);
                foreach (DirectoryInfo directory in filteredDirectories)
                {
                    // Each kept subfolder becomes one node holding its own files, non-recursively;
                    // FilePath is the absolute path on the server.
                    FileInfo[] files = directory.GetFiles();
                    var filesObj = new JQX_FoldersAndFilesTreeDropDown.FilesCollection();
                    foreach (var file in files)
                    {
                        var fItem = new JQX_FoldersAndFilesTreeDropDown.FileItem();
                        fItem.Name = file.Name;
                        fItem.FilePath = file.FullName;
                        filesObj.Add(fItem);
                    }

                    folders.Add(new Folder { Name = directory.Name, Files = filesObj });
                }
            }

            if (Directory.Exists(uploadedTemplatesFolder))
            {
                // Only files directly inside the per-server folder are listed. The Review Reports
                // subfolder used by the review configurations is not itself listed here.
                string[] files = Directory.GetFiles(uploadedTemplatesFolder);
                var filesObj = new JQX_FoldersAndFilesTreeDropDown.FilesCollection();
                foreach (var file in files)
                {
                    FileInfo fileInfo = new FileInfo(file);
                    var fItem = new JQX_FoldersAndFilesTreeDropDown.FileItem();
                    fItem.Name = fileInfo.Name;
                    fItem.FilePath = fileInfo.FullName;
                    filesObj.Add(fItem);
                }

                folders.Add(new Folder { Name = "Uploaded Templates", Files = filesObj });
            }
            else if (VstsHandler.IsVstsConnected(fullServerUri))
            {
                var files = new JQX_FoldersAndFilesTreeDropDown.FilesCollection();

                string vststemp = Path.Combine(myTemplateFolder, "dev.azure.com");
                if (Directory.Exists(vststemp))
                {
                    string[] vstsfiles = Directory.GetFiles(vststemp);
                    if (vstsfiles.Length > 0)
                    {
                        foreach (var file in vstsfiles)
                        {
                            FileInfo fileInfo = new FileInfo(file);
                            var vstfileItem = new JQX_FoldersAndFilesTreeDropDown.FileItem();
                            vstfileItem.Name = fileInfo.Name;
                            // FilePath points at the dev.azure.com source file, not at the copy
                            // made a few lines later.
                            vstfileItem.FilePath = fileInfo.FullName;
                            files.Add(vstfileItem);
                            // Calling CreateDirectory on every pass is harmless once the folder
                            // exists. File.Copy is called without overwrite, so it throws if a
                            // file of that name is already present in the target.
                            Directory.CreateDirectory(uploadedTemplatesFolder);
                            File.Copy(file, uploadedTemplatesFolder + "\\" + vstfileItem.Name);
                        }
                    }
                }

                folders.Add(new Folder { Name = "Uploaded Templates", Files =  files});
            }
            else
            {
                // Adds an empty Uploaded Templates node when there is no upload folder and no
                // Azure DevOps copy applies, so the tree shape stays the same.
                folders.Add(new Folder { Name = "Uploaded Templates", Files = new JQX_FoldersAndFilesTreeDropDown.FilesCollection() });
            }

            DebugLogger.LogEnd("CommonRepository", "GetFoldersAndFilesByConfiguration");
            return folders;
        }

        /// <summary>
        /// Gets the report configuration data.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <param name="configurationItem">The configuration item.</param>
        /// <returns></returns>
        public SmartReportConfiguration GetReportConfigurationData(FileType module, string configurationItem)
        {
            DebugLogger.LogDebug("CommonRepository.GetReportConfigurationData: Start");
            SmartReportConfiguration smartReport = null;
            try
            {
                // Enum.Parse is case-sensitive here, so a name that does not match a member
                // exactly throws ArgumentException, which is logged and yields null. A numeric
                // string such as "5" parses even if no member has that value.
                ConfigurationItem configItem = (ConfigurationItem)Enum.Parse(typeof(ConfigurationItem), configurationItem);
                // After parsing, this overload behaves exactly like the ConfigurationItem overload
                // below, using a fresh utility built from the stored server.
                SmartReportUtility smartReportUtility = new SmartReportUtility(this.mPersistenceServer);
                smartReport = smartReportUtility.GetSmartReportConfigurationFiles(module, configItem);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("CommonRepository.GetReportConfigurationData: End");
            return smartReport;
        }

        /// <summary>
        /// Gets the Word Import Configuration data.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <param name="uniqueFolderName">Name of the unique folder.</param>
        /// <returns></returns>
        public WordImportRuleset GetWordImportConfigurationData(FileType module, string uniqueFolderName)
        {
            DebugLogger.LogDebug("CommonRepository.GetWordImportConfigurationData: Start");

            WordImportRuleset wordImportRuleset = null;
            try
            {
                WordImportUtility wordImportUtility = new WordImportUtility(this.mPersistenceServer);
                // Reading these settings throws if a key is missing; the catch then logs the error
                // and the method returns null.
                var fullServerUri = this.mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
                var collectionName = this.mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                // The ruleset is looked up by module and the caller's uniqueFolderName, and is
                // returned as-is.
                wordImportRuleset = wordImportUtility.GetRulesetFiles(module, uniqueFolderName);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("CommonRepository.GetWordImportConfigurationData: End");
            return wordImportRuleset;
        }

        /// <summary>
        /// Gets the report configuration data.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <param name="configurationItem">The configuration item.</param>
        /// <returns></returns>
        public SmartReportConfiguration GetReportConfigurationData(FileType module, ConfigurationItem configurationItem)
        {
            // The typed overload skips parsing, so its only failures come from SmartReportUtility,
            // and those are logged and give null.
            DebugLogger.LogDebug("CommonRepository.GetReportConfigurationData: Start");
            SmartReportConfiguration smartReport = null;
            try
            {
                SmartReportUtility smartReportUtility = new SmartReportUtility(this.mPersistenceServer);
                smartReport = smartReportUtility.GetSmartReportConfigurationFiles(module, configurationItem);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("CommonRepository.GetReportConfigurationData: End");
            return smartReport;
        }

        /// <summary>
        /// Creates the smart report configuration file.
        /// </summary>
        /// <param name="fileContent">Content of the file.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="module">The module.</param>
        /// <param name="uniqueFolderName">Name of the unique folder.</param>
        /// <returns></returns>
        public string CreateSmartReportConfigurationFile(string fileContent, string fileName, FileType module, string uniqueFolderName)
        {
            DebugLogger.LogDebug("CommonRepository.CreateSmartReportConfigurationFile: Start");
            string filePath = string.Empty;
            try
            {
                // Returns whatever path the utility reports for the written file. A failure is
                // logged and rethrown, so callers must handle errors themselves.
                SmartReportUtility smartReportUtility = new SmartReportUtility(this.mPersistenceServer);
                filePath = smartReportUtility.CreateSmartReportConfigurationFile(fileContent, fileName, module, uniqueFolderName);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // Rethrowing skips the End debug line, so a failed call logs only Start and the
                // error.
                throw ex;
            }

            DebugLogger.LogDebug("CommonRepository.CreateSmartReportConfigurationFile: End");
            return filePath;
        }

        /// <summary>
        /// Updates the smart report configuration file.
        /// </summary>
        /// <param name="fileContent">Content of the file.</param>
        /// <param name="fullFileName">Full name of the file.</param>
        /// <returns></returns>
        public string UpdateSmartReportConfigurationFile(string fileContent, string fullFileName)
        {
            DebugLogger.LogDebug("CommonRepository.UpdateSmartReportConfigurationFile: Start");
            string filePath = string.Empty;
            try
            {
                // Addresses the file by its full name rather than by name, module and folder.
                // Errors propagate the same way as in CreateSmartReportConfigurationFile.
                SmartReportUtility smartReportUtility = new SmartReportUtility(this.mPersistenceServer);
                filePath = smartReportUtility.UpdateSmartReportConfigurationFile(fileContent, fullFileName);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }

            DebugLogger.LogDebug("CommonRepository.UpdateSmartReportConfigurationFile: End");
            return filePath;
        }

        /// <summary>
        /// Reads the smart report configuration file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="module">The module.</param>
        /// <returns></returns>
        public OperationResult ReadSmartReportConfigurationFile(string fileName, FileType module)
        {
            DebugLogger.LogDebug("CommonRepository.ReadSmartReportConfigurationFile: Start");
            string fileContent = string.Empty;
            OperationResult result = null;
            try
            {
                SmartReportUtility smartReportUtility = new SmartReportUtility(this.mPersistenceServer);
                fileContent = smartReportUtility.ReadSmartReportConfigurationFile(fileName, module);
                // On success the result carries the file text. On failure it carries the exception
                // and a message naming the requested file, so callers check the status rather than
                // catching.
                result = new OperationResult(OperationStatusTypes.Success, fileContent);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                result = new OperationResult(OperationStatusTypes.Failed, ex);
                result.Message = string.Format("Unable to read File: {0}", fileName);
            }

            DebugLogger.LogDebug("CommonRepository.ReadSmartReportConfigurationFile: End");
            return result;
        }
        /// <summary>
        /// Thin pass-through to SmartReportUtility with no try/catch, so its exceptions reach the
        /// caller unchanged.
        /// </summary>
        public List<string> GetSmartReportAllOtherConfigurationData(FileType module, ConfigurationItem item, string uniqueFolderName)
        {
            DebugLogger.LogDebug("CommonRepository.GetAllOtherSmartReportFilesInfo: Start");
            SmartReportUtility smartReport = new SmartReportUtility(this.mPersistenceServer);
            var openFileDetails = smartReport.GetSmartReportAllOtherConfigurationData(module, item, uniqueFolderName);
            DebugLogger.LogDebug("CommonRepository.GetAllOtherSmartReportFilesInfo: End");
            return openFileDetails;
        }

        /// <summary>
        /// Compares the state of the work item.
        /// </summary>
        /// <param name="workItemComparisionModelCollection">The work item comparision model collection.</param>
        /// <returns></returns>
        public async Task<WorkItemComparisionModelCollection> CompareWorkItemState(WorkItemComparisionModelCollection workItemComparisionModelCollection)
        {
            DebugLogger.LogDebug("CommonRepository.CompareWorkItemState: Start");

            // Ids and source revision numbers are gathered into two lists in collection order, so
            // position i of each list refers to the same model when both are handed to GetItems.
            List<int> workItemIds = new List<int>();
            List<int> workItemSourceRevisionIds = new List<int>();
            foreach (var wiModel in workItemComparisionModelCollection)
            {
                workItemIds.Add(wiModel.WorkItemId);
                workItemSourceRevisionIds.Add(wiModel.SourceRevisionNumber);
            }

            RootSettings iG4TFSSettings = SettingsHelper.iG4TFSSettings;
            // With no global settings loaded, nothing is fetched or compared, and the collection
            // is returned with its status codes untouched.
            if (iG4TFSSettings != null)
            {
                GeneralSettings generalSettings = null;
                // When the baseline configuration state is on, the fields come from the current
                // collection's BaselineSettings. Otherwise they come from the
                // WorkItemDisplayPropertiesForCompare entry of the global GeneralSettings.
                bool hasConfigurationState = CommonUtility.HasConfigurationState(ConfigurationStateFields.BaselineSettings);
                List<string> displayProperties = new List<string>();
                if (hasConfigurationState)
                {
                    string collectinId = this.mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                    // Finds the current collection by matching the collectionId setting with a
                    // case-sensitive, culture-aware comparison.
                    CollectionSettings collectionSettings = iG4TFSSettings.CollectionSettings.Find(cs => string.Compare(cs.Id, collectinId, StringComparison.CurrentCulture) == 0);
                    CommonUtility.SetDefaultValuesToEmptyFeaturesInCollectionSettings(collectionSettings);
                    if (collectionSettings != null && collectionSettings.UserSettings != null &&
                        collectionSettings.UserSettings.BaselineSettings is BaselineSettings)
                    {
                        var baselineSettings = collectionSettings.UserSettings.BaselineSettings as BaselineSettings;
                        if (baselineSettings.WiFieldsForCompareBaseline != null &&
                            baselineSettings.WiFieldsForCompareBaseline.ConfigField != null)
                        {
                            List<ConfigField> fields = null;
                            fields = baselineSettings.WiFieldsForCompareBaseline.ConfigField;
                            if (fields != null)
                            {
                                foreach (var field in fields)
                                {
                                    // On this path each ConfigField Value holds a single property
                                    // name, whereas on the general-settings path one Value holds a
                                    // comma-separated list.
                                    displayProperties.Add(field.Value);
                                }
                            }
                        }
                    }
                }
                else if (iG4TFSSettings.UserSettings != null)
                {
                    generalSettings = iG4TFSSettings.UserSettings.GeneralSettings as GeneralSettings;
                    if (generalSettings != null && generalSettings.WorkItemProperties != null && generalSettings.WorkItemProperties.ConfigField != null &&
                        generalSettings.WorkItemProperties.ConfigField.Count > 0)
                    {
                        var configFields = generalSettings.WorkItemProperties.ConfigField;

                        ConfigField wiFieldsForCompare = null;
                        if (configFields != null && configFields.Count > 0)
                        {
                            if (configFields.Exists(field => field.Name == "WorkItemDisplayPropertiesForCompare"))
                            {
                                wiFieldsForCompare = configFields.Find(field => field.Name == "WorkItemDisplayPropertiesForCompare");
                                // Splits on commas, so "System.State, System.Title" gives two
                                // names, the second with a leading space that is trimmed at
                                // compare time.
                                displayProperties = wiFieldsForCompare != null ?
                                  wiFieldsForCompare.Value.Split(',').ToList() : null;
                            }
                        }
                    }
                }
                

                // An empty or null list means no fetch and no comparison, leaving every StatusCode
                // as it was.
                if (displayProperties != null && displayProperties.Count > 0)
                {
                    // The source side is each work item as of its stored revision, fetched through
                    // GetItems. The task is started at once so it runs alongside the target fetch.
                    Task<List<IServerElement>> sourceWorkItemAsyncTask = new Task<List<IServerElement>>(() =>
                    {
                        return mPersistenceServer.ServerElements.GetItems(workItemIds.ToArray(), workItemSourceRevisionIds.ToArray(), false, true, true).Cast<IServerElement>().Select(item => item).ToList();
                    });
                    sourceWorkItemAsyncTask.Start();

                    // The target side is the current version of the same ids, fetched through Get.
                    // Tasks built with the Task constructor stay cold until Start is called, so
                    // both Start calls are needed or the awaits would never finish.
                    Task<List<IServerElement>> targetWorkItemAsyncTask = new Task<List<IServerElement>>(() =>
                    {
                        return mPersistenceServer.ServerElements.Get(workItemIds.ToArray(), false, true, true, null, true, true).Cast<IServerElement>().Select(item => item).ToList();
                    });
                    targetWorkItemAsyncTask.Start();

                    List<IServerElement> sourceWorkItem, targetWorkItem;

                    // Both tasks are already running, so awaiting them one after the other does
                    // not serialize the fetches. An exception from either is rethrown here and is
                    // not caught in this method.
                    sourceWorkItem = await sourceWorkItemAsyncTask;
                    targetWorkItem = await targetWorkItemAsyncTask;

                    foreach (var sourceElement in sourceWorkItem)
                    {
                        if (sourceElement != null)
                        {
                            // Source and target are paired by Id; a source with no current
                            // counterpart keeps its existing status.
                            IServerElement targetElement = targetWorkItem.Find(target => target.Id == sourceElement.Id);
                            if (targetElement != null)
                            {
                                for (int i = 0; i < displayProperties.Count; i++)
                                {
                                    string property = displayProperties[i];
                                    property = property.Trim();
                                    // Properties missing on either side are skipped, so a work
                                    // item where none of the listed properties exist on both sides
                                    // keeps its existing StatusCode.
                                    if (!string.IsNullOrEmpty(property) && targetElement.Properties.Contains(property) && sourceElement.Properties.Contains(property))
                                    {
                                        var weModel = workItemComparisionModelCollection.Find(tf => tf.WorkItemId == sourceElement.Id);
                                        // Values are compared with object Equals. With properties
                                        // State and Title, an equal State sets InSync, then a
                                        // differing Title sets OutOfSync and ends the loop. A
                                        // mismatch on the first property stops the checks there,
                                        // so a later equal property can never turn OutOfSync back
                                        // to InSync.
                                        if (sourceElement.Properties[property].Value.Equals(targetElement.Properties[property].Value))
                                        {

                                            weModel.StatusCode = WAStatusCode.WorkItemIsInSync;
                                        }
                                        else
                                        {
                                            weModel.StatusCode = WAStatusCode.WorkItemIsOutOfSync;
                                            break;
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }

            DebugLogger.LogDebug("CommonRepository.CompareWorkItemState: End");
            return workItemComparisionModelCollection;
        }

        /// <summary>
        /// Saves the mr user.
        /// </summary>
        /// <param name="mrRegisterationUserInfo">The mr registeration user information.</param>
        /// <returns></returns>
        public WAStatusCode SaveMrUser(MrRegisterationUserInfo mrRegisterationUserInfo)
        {
            DebugLogger.LogStart("CommonRepository", "SaveMrUser");
            WAStatusCode statusCode = WAStatusCode.Failed;
            MrUser mrUser = null;
            try
            {
                // IsReset changes an existing user's password; otherwise a new user record is
                // built and saved.
                if (mrRegisterationUserInfo.IsReset)
                {
                    mrUser = mPersistenceServer.UsersManagementPersistence.GetMrRegisteredUser(mrRegisterationUserInfo.Id);
                    if (mrUser == null)
                    {
                        // Reported when no stored user matches the Id, in which case nothing is
                        // saved.
                        statusCode = WAStatusCode.UserNotExist;
                    }
                    else
                    {
                        // AllPasswords holds the newest entry at index 0 (see the Insert below),
                        // so indexes 0 to 3 are the four most recent passwords and reusing any of
                        // them is refused. With history [p5,p4,p3,p2,p1], p1 at index 4 is
                        // accepted and p2 at index 3 is rejected; an unused password gives -1 and
                        // is accepted.
                        int index = mrUser.AllPasswords.IndexOf(mrRegisterationUserInfo.Password);
                        if (index <= 3 && index >= 0)
                        {
                            statusCode = WAStatusCode.PasswordNotAllow;
                        }
                        else
                        {
                            // The reset date feeds the expiry check in ValidateMrUser, so every
                            // accepted change restarts the expiry window.
                            mrUser.CredentialsResetDate = DateTime.UtcNow;
                            mrUser.Password = mrRegisterationUserInfo.Password;
                            // Nothing here trims the history; only its first four positions affect
                            // the reuse rule above.
                            mrUser.AllPasswords.Insert(0, mrRegisterationUserInfo.Password);
                            mrUser.EncryptionMethod = EnumEncryptionMethods.AES256;
                            statusCode = mPersistenceServer.UsersManagementPersistence.SaveUser(mrUser);
                        }
                    }
                }
                else
                {
                    // new Guid throws FormatException when Id is not a valid Guid string; the
                    // catch logs it and the method returns Failed.
                    mrUser = new MrUser()
                    {
                        Id = new Guid(mrRegisterationUserInfo.Id),
                        AccountName = mrRegisterationUserInfo.UserName,
                        Password = mrRegisterationUserInfo.Password,
                        DomainName = mrRegisterationUserInfo.DomainName,
                        AllPasswords = new List<string> { mrRegisterationUserInfo.Password },
                        EncryptionMethod = EnumEncryptionMethods.AES256,
                        CredentialsResetDate = DateTime.UtcNow
                    };

                    statusCode = mPersistenceServer.UsersManagementPersistence.SaveUser(mrUser);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonRepository", "SaveMrUser");
            return statusCode;
        }

        /// <summary>
        /// Gets the mr registered user.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <returns></returns>
        public MrUser GetMrRegisteredUser(string userId)
        {
            DebugLogger.LogStart("CommonRepository", "GetMrRegisteredUser");
            // Pass-through with no error handling of its own, so lookup exceptions reach the
            // caller.
            MrUser mrUser = mPersistenceServer.UsersManagementPersistence.GetMrRegisteredUser(userId);
            DebugLogger.LogEnd("CommonRepository", "GetMrRegisteredUser");
            return mrUser;
        }

        /// <summary>
        /// Backwards the compatibility for encryption chang for mr credentials.
        /// </summary>
        /// <returns></returns>
        public WAStatusCode BackwardCompatibilityForEncryptionChangForMrCredentials()
        {
            DebugLogger.LogStart("CommonRepository", "BackwardCompatibilityForEncryptionChangForMrCredentials");
            List<string> allPasswords;
            // Starts as Success and changes only when an exception is caught, so a run that finds
            // no user to convert also reports Success.
            WAStatusCode statusCode = WAStatusCode.Success;
            try
            {
                MrUser mrUser = null;
                // Polls for the logged-in user's Id up to three times, sleeping one second after
                // each miss, so the call can block for about three seconds. If the Id never
                // appears, no user is loaded.
                int counter = 3;
                for (int i = 0; i < counter; i++)
                {
                    if (mPersistenceServer.TfsLoggedInUserInfo.Id != null)
                    {
                        // A null result means there is nothing to convert, and the method returns
                        // without saving.
                        mrUser = mPersistenceServer.UsersManagementPersistence.GetUserWithOldSHA256Authentication(mPersistenceServer.TfsLoggedInUserInfo.Id);
                        break;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                }

                if (mrUser != null)
                {
                    // Decrypts with the legacy parameters and re-encrypts with the AES256 key and
                    // IV. A null password is passed as an empty string, so the decrypt call never
                    // receives null.
                    string decryptedString = CommonUtility.DecryptString(mrUser.Password ?? string.Empty, "<legacy-passphrase>", "<legacy-salt>", "MD5", 3, "<legacy-iv>", 256);
                    mrUser.Password = CommonUtility.EncryptStringAES256(decryptedString, CommonUtility.CONST_AES256_KEY, CommonUtility.CONST_AES256_IV);
                    mrUser.EncryptionMethod = EnumEncryptionMethods.AES256;
                    if (mrUser.AllPasswords != null && mrUser.AllPasswords.Count > 0)
                    {
                        allPasswords = new List<string>();
                        // The history is rebuilt entry by entry in the same order, which keeps the
                        // newest-first ordering that the reuse check in SaveMrUser depends on.
                        foreach (string item in mrUser.AllPasswords)
                        {
                            decryptedString = CommonUtility.DecryptString(item ?? string.Empty, "<legacy-passphrase>", "<legacy-salt>", "MD5", 3, "<legacy-iv>", 256);
                            string encryptedString = CommonUtility.EncryptStringAES256(decryptedString, CommonUtility.CONST_AES256_KEY, CommonUtility.CONST_AES256_IV);
                            allPasswords.Add(encryptedString);
                        }

                        mrUser.EncryptionMethod = EnumEncryptionMethods.AES256;
                        mrUser.AllPasswords = allPasswords;
                    }

                    // The account name is also encrypted with AES256 before saving, whereas
                    // SaveMrUser stores AccountName exactly as given.
                    mrUser.AccountName = CommonUtility.EncryptStringAES256(mrUser.AccountName, CommonUtility.CONST_AES256_KEY, CommonUtility.CONST_AES256_IV);
                    mPersistenceServer.UsersManagementPersistence.SaveUser(mrUser);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                statusCode = WAStatusCode.Failed;
            }

            DebugLogger.LogEnd("CommonRepository", "BackwardCompatibilityForEncryptionChangForMrCredentials");
            return statusCode;
        }

        /// <summary>
        /// Validates the mr user.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        public WAStatusCode ValidateMrUser(string userId, string password)
        {
            DebugLogger.LogStart("CommonRepository", "ValidateMrUser");
            WAStatusCode validateStatusCode = WAStatusCode.Failed;
            // Resolves the account name to a server user first, so stored credentials are looked
            // up by that user's Id rather than by the typed name.
            TfsUserInfo tfsUserInfo = this.mPersistenceServer.GetTfsUserByAccountName(userId);
            if (tfsUserInfo != null)
            {
                string userGuid = tfsUserInfo.Id;
                // Returns the user only when the password matches; null leaves the result Failed.
                MrUser mrUser = mPersistenceServer.UsersManagementPersistence.ValidateUser(userGuid, password);
                if (mrUser != null)
                {
                    CredentialsExpiryDuration crediantlsExpiry = BalCommonUtility.GetMrCredentialsExpiryDuration(mPersistenceServer);
                    // Never skips the age check entirely. Otherwise the enum's integer value is
                    // read as a number of days.
                    if (crediantlsExpiry == CredentialsExpiryDuration.Never)
                    {
                        validateStatusCode = WAStatusCode.Success;
                    }
                    else if ((DateTime.UtcNow.Date - mrUser.CredentialsResetDate.Date).TotalDays >= (int)crediantlsExpiry)
                    {
                        // Compares whole UTC calendar days because both sides use .Date. A reset
                        // 30 days ago against a duration whose value is 30 gives 30 >= 30 and
                        // expires, while 29 days still passes.
                        validateStatusCode = WAStatusCode.PasswordExpired;
                        DebugLogger.LogDebug("User's password is expired Account Name: " + userId + " & User Guid: " + userGuid);
                    }
                    else
                    {
                        DebugLogger.LogDebug($"User authenticated from Mongo, Account Name: {userId + " & User Guid: " + userGuid}");
                        validateStatusCode = WAStatusCode.Success;
                    }
                }
                else
                {
                    DebugLogger.LogDebug($"User not found in Mongo for Account Name: {userId + " & User Guid: " + userGuid}");
                }
            }
            else
            {
                DebugLogger.LogDebug($"TfsUserInfo not found for Account Name: {userId}");
            }

            DebugLogger.LogEnd("CommonRepository", "ValidateMrUser");
            return validateStatusCode;
        }

        /// <summary>
        /// Blocks the user for invalid attempts.
        /// </summary>
        /// <param name="mrUser">The mr user.</param>
        /// <returns></returns>
        public WAStatusCode BlockUserForInvalidAttempts(MrUser mrUser)
        {
            DebugLogger.LogStart("CommonRepository", "BlockUserForInvalidAttempts");
            // Delegates wholly to the persistence layer, which applies the block and supplies the
            // returned status.
            WAStatusCode validateStatusCode = this.mPersistenceServer.UsersManagementPersistence.BlockUserForInvalidAttempts(mrUser);
            DebugLogger.LogEnd("CommonRepository", "BlockUserForInvalidAttempts");
            return validateStatusCode;
        }

        /// <summary>
        /// Stored properties are loaded first and may be null. When both FileType and FilePath are
        /// given, a ResourceRepository for that file type receives this collection, and the
        /// collection it returns replaces it.
        /// </summary>
        public DocumentPropertyModelCollection GetUserDefinedProperties(DocumentDefinedPropertiesRequestModel documentDefinedPropertiesRequestModel)
        {
            DocumentPropertyModelCollection udpCollection = GetUserDefinedPropertiesFromMongo(documentDefinedPropertiesRequestModel.DocumentGuid);

            if (!string.IsNullOrEmpty(documentDefinedPropertiesRequestModel.FileType) && !string.IsNullOrEmpty(documentDefinedPropertiesRequestModel.FilePath))
            {
                ResourceRepository resourceRepository = new ResourceRepository(this.mPersistenceServer, documentDefinedPropertiesRequestModel.FileType);
                udpCollection = resourceRepository.GetRootWIProperties(documentDefinedPropertiesRequestModel, udpCollection);
            }

            return udpCollection;
        }


        #region MongoOperations
        /// <summary>
        /// Returns null for an unparsable guid, a missing record, a record whose
        /// DocumentIdentification differs from the requested guid, or any exception. Callers must
        /// treat null as no stored properties.
        /// </summary>
        public DocumentPropertyModelCollection GetUserDefinedPropertiesFromMongo(string documentGuid)
        {
            DebugLogger.LogStart("CommonRepository", "GetUserDefinedPropertiesFromMongo");
            DocumentPropertyModelCollection udpCollection = null;
            DocumentProperties documentProperties = null;
            try
            {
                Guid versionGuid;
                if (Guid.TryParse(documentGuid, out versionGuid))
                {
                    documentProperties = mDocPropertiesController.GetDocumentProperties(versionGuid);
                    if (documentProperties != null && documentProperties.DocumentIdentification == versionGuid)
                    {
                        udpCollection = documentProperties.DocProperties;
                    }
                    else
                    {
                        DebugLogger.LogInfo("Document Properties does not exist for provided docGuid");
                    }
                }
                else
                {
                    DebugLogger.LogInfo("Parameter documentGuid is not type of Guid, so parsing failed" + documentGuid);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonRepository", "GetUserDefinedPropertiesFromMongo");
            return udpCollection;
        }

        /// <summary>
        /// Public entry point; the storage work is in the private method below.
        /// </summary>
        public bool UpdateUserDefinedProperties(string documentGuid, DocumentPropertyModelCollection udpCollection)
        {
            return UpdateUserDefinedPropertiesInMongo(documentGuid, udpCollection);
        }

        private bool UpdateUserDefinedPropertiesInMongo(string documentGuid, DocumentPropertyModelCollection udpCollection)
        {
            DebugLogger.LogStart("CommonRepository", "UpdateUserDefinedPropertiesInMongo");
            bool isSuccess = false;
            try
            {
                Guid versionGuid;
                if (Guid.TryParse(documentGuid, out versionGuid))
                {
                    // The record sent holds only the identification and the new collection. It is
                    // built fresh rather than loaded from storage first.
                    DocumentProperties documentProperties = new DocumentProperties();
                    documentProperties.DocumentIdentification = versionGuid;
                    documentProperties.DocProperties = udpCollection;
                    isSuccess = mDocPropertiesController.UpdateDocumentProperties(documentProperties);
                }
                else
                {
                    DebugLogger.LogInfo("Parameter documentGuid is not type of Guid, so parsing failed" + documentGuid);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonRepository", "UpdateUserDefinedPropertiesInMongo");
            return isSuccess;
        }

        /// <summary>
        /// An unparsable id returns false without touching storage.
        /// </summary>
        public bool DeleteUserDefinedProperties(string versionGuidId)
        {
            return DeleteUserDefinedPropertiesInMongo(versionGuidId);
        }

        private bool DeleteUserDefinedPropertiesInMongo(string versionGuidId)
        {
            DebugLogger.LogStart("CommonRepository", "DeleteUserDefinedPropertiesInMongo");
            bool isSuccess = false;
            try
            {
                Guid versionGuid;
                if (Guid.TryParse(versionGuidId, out versionGuid))
                {
                    isSuccess = mDocPropertiesController.DeletePropertiesFromMongo(versionGuid);
                }
                else
                {
                    DebugLogger.LogInfo("Parameter documentGuid is not type of Guid, so parsing failed" + versionGuidId);
                }

                // Runs for both parsed and unparsed ids, so an invalid id also writes the failure
                // message.
                DebugLogger.LogInfo(isSuccess ? "Document Properties Delete Successfully In MongoDB" : "Unable to Delete Document Properties In MongoDB");
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonRepository", "DeleteUserDefinedPropertiesInMongo");
            return isSuccess;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the default template directories by select plugin configuration.
        /// </summary>
        /// <param name="selectFilePluginConfig">The select file plugin configuration.</param>
        /// <param name="allDirectories">All directories.</param>
        /// <returns></returns>
        private List<DirectoryInfo> GetDefaultTemplateDirectoriesBySelectPluginConfig(SelectFilePluginConfig selectFilePluginConfig, List<string> allDirectories)
        {
            DebugLogger.LogStart("CommonRepository", "GetDefaultTemplateDirectoriesBySelectPluginConfig");
            // With the Default configuration, only the first subfolder named exactly "Default"
            // (case-sensitive) is kept, and the loop stops there. Any other configuration keeps
            // every subfolder; for example, subfolders Default and Legacy give [Default] under
            // Default and both otherwise.
            List<DirectoryInfo> directories = new List<DirectoryInfo>();
            try
            {
                foreach (string directory in allDirectories)
                {
                    DirectoryInfo di = new DirectoryInfo(directory);
                    if (selectFilePluginConfig == SelectFilePluginConfig.Default)
                    {
                        if (di.Name == "Default")
                        {
                            directories.Add(di);
                            break;
                        }
                    }
                    else
                    {
                        directories.Add(di);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonRepository", "GetDefaultTemplateDirectoriesBySelectPluginConfig");
            return directories;
        }

        /// <summary>
        /// Gets the default template path by select file configuration.
        /// </summary>
        /// <param name="selectFilePluginConfig">The select file plugin configuration.</param>
        /// <param name="templates">The templates.</param>
        /// <returns></returns>
        private string GetDefaultTemplatePathBySelectFilePluginConfig(SelectFilePluginConfig selectFilePluginConfig, string templates)
        {
            DebugLogger.LogStart("CommonRepository", "GetDefaultTemplatePathBySelectFilePluginConfig");
            // Default, and any configuration not matched below, stays at Templates\<family>. The
            // three review report configurations go two levels deeper under Review Reports
            // Default.
            string rootFolder = string.Format("{0}\\{1}\\{2}\\{3}", CommonUtility.WorkspaceFolder, "torneTo4TFS", "Templates", templates);
            if (selectFilePluginConfig == SelectFilePluginConfig.Default)
            {
                // Returns early, so the End log line is written only for the non-Default
                // configurations.
                return rootFolder;
            }
            else if (selectFilePluginConfig == SelectFilePluginConfig.ReviewAuditReport)
            {
                rootFolder = string.Format("{0}\\{1}\\{2}", rootFolder, "Review Reports Default", "Legacy Audit Report");
            }
            else if (selectFilePluginConfig == SelectFilePluginConfig.ReviewResultsReport)
            {
                rootFolder = string.Format("{0}\\{1}\\{2}", rootFolder, "Review Reports Default", "Review Results Report");
            }
            else if (selectFilePluginConfig == SelectFilePluginConfig.ApprovalAuditReport)
            {
                rootFolder = string.Format("{0}\\{1}\\{2}", rootFolder, "Review Reports Default", "Approval Audit Report");
            }

            DebugLogger.LogEnd("CommonRepository", "GetDefaultTemplatePathBySelectFilePluginConfig");
            return rootFolder;
        }

        /// <summary>
        /// Gets the uploaded template path by select file plugin configuration.
        /// </summary>
        /// <param name="templatesPath">The templates path.</param>
        /// <param name="rootFolderName">Name of the root folder.</param>
        /// <param name="selectFilePluginConfig">The select file plugin configuration.</param>
        /// <returns></returns>
        private string GetUploadedTemplatePathBySelectFilePluginConfig(string templatesPath, string rootFolderName, SelectFilePluginConfig selectFilePluginConfig)
        {
            DebugLogger.LogStart("CommonRepository", "GetUploadedTemplatePathBySelectFilePluginConfig");
            string rootFolder = string.Empty;
            // Review report configurations keep uploads in a Review Reports subfolder of the
            // per-server folder; every other configuration uses the per-server folder itself.
            // SaveTemplateFile and the listing both call this method, so they always agree on the
            // location.
            if (selectFilePluginConfig == SelectFilePluginConfig.ReviewAuditReport ||
                selectFilePluginConfig == SelectFilePluginConfig.ApprovalAuditReport ||
                selectFilePluginConfig == SelectFilePluginConfig.ReviewResultsReport)
            {
                // Path.Combine adds separators as needed, while callers build templatesPath with
                // explicit backslashes.
                rootFolder = Path.Combine(templatesPath, rootFolderName, "Review Reports");
            }
            else
            {
                rootFolder = Path.Combine(templatesPath, rootFolderName);
            }

            DebugLogger.LogEnd("CommonRepository", "GetUploadedTemplatePathBySelectFilePluginConfig");
            return rootFolder;
        }
        #endregion
    }
}
