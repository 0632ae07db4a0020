/*
 * Collects the paths of word-import ruleset files under the workspace folder. GetRulesetFiles is
 * the entry point: it fills a WordImportRuleset with the requested module's default files and with
 * user files from the other module folders. Those user files sit under "My Ruleset" and are scoped
 * by a folder name built from the server URI and collection name. Both lookups list files through
 * GetFilesPath, which returns null instead of throwing. GetDirectoryPath builds the same kind of
 * server-scoped path for the "Smart Docs" folder.
 */
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace torneTo.BAL
{
    internal class WordImportUtility
    {

        /// <summary>
        /// Supplies the ServerSettings whose "SetServerUri" and "collectionName" entries pick the
        /// user ruleset subfolder.
        /// </summary>
        IPersistenceServer mPersistenceServer;

        #region Public APIs

        /// <summary>
        /// Constructor of WordImportUtility
        /// </summary>
        /// <param name="persistenceServer"></param>
        public WordImportUtility(IPersistenceServer persistenceServer)
        {
            this.mPersistenceServer = persistenceServer;
        }

        #endregion

        #region Private APIs

        private string GetRootConfigurationRulesetFolder
        {
            get
            {
                // Its subdirectories are read as module folders by GetModulesRulesetFiles.
                var rulesetPath = Path.Combine(CommonUtility.WorkspaceFolder, "torneTo4TFS", "Ruleset");
                DebugLogger.LogDebug("WordImportUtility.GetRootConfigurationFolder");
                return rulesetPath;
            }
        }
        #endregion

        /// <param name="module"></param>
        /// <param name="uniqueFolderName"></param>
        /// <returns></returns>
        public WordImportRuleset GetRulesetFiles(FileType module, string uniqueFolderName)
        {
            DebugLogger.LogDebug("WordImportUtility.GetRulesetFiles: Start");

            WordImportRuleset importWordRuleset = new WordImportRuleset();
            // Passing string.Empty as the last path part makes Path.Combine return the module's
            // default folder itself.
            importWordRuleset.DefaultRulesetFile = GetDefaultRulesetFiles(module, string.Empty);
            importWordRuleset.RulesetFiles = GetModulesRulesetFiles(module, uniqueFolderName);

            DebugLogger.LogDebug("WordImportUtility.GetRulesetFiles: End");

            return importWordRuleset;
        }

        /// <param name="module"></param>
        /// <param name="serverName"></param>
        /// <returns></returns>
        private List<string> GetDefaultRulesetFiles(FileType module, string serverName)
        {
            List<string> defaultRulesetFiles = new List<string>();

            DebugLogger.LogStart("WordImportUtility", "GetDefaultRulesetFiles");

            try
            {
                string rulesetFolder = string.Empty;

                //Get ruleset default files for all the modules
                rulesetFolder = GetWordImportRulesetFolderPath(module, serverName);

                // An empty folder path means the module has no default folder, so the result stays
                // an empty list.
                if (!string.IsNullOrEmpty(rulesetFolder))
                {
                    List<string> rulesFiles = GetFilesPath(rulesetFolder);

                    // GetFilesPath returns null when the folder cannot be read, so both null and
                    // an empty list leave nothing to add.
                    if (rulesFiles != null && rulesFiles.Count > 0)
                    {
                        // Sorting with the default string comparer returns the files in name
                        // order.
                        rulesFiles.Sort();
                        defaultRulesetFiles.AddRange(rulesFiles);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // The error is logged and then rethrown, so the caller sees it; GetFilesPath
                // failures never reach here because they are swallowed.
                throw;
            }

            DebugLogger.LogEnd("WordImportUtility", "GetDefaultRulesetFiles");

            return defaultRulesetFiles;
        }

        /// <param name="module"></param>
        /// <returns></returns>
        private List<string> GetModulesRulesetFiles(FileType module, string uniqueFolderName)
        {
            DebugLogger.LogStart("WordImportUtility", "GetModulesRulesetFiles");

            List<string> modulesRulesetFiles = new List<string>();

            try
            {
                // EnumerateDirectories throws if the Ruleset root is missing, and the catch below
                // logs and rethrows that error.
                IEnumerable<string> dir = Directory.EnumerateDirectories(this.GetRootConfigurationRulesetFolder);
                var isEmbedded = CommonUtility.IsEmbedOnOM();
                foreach (string d in dir)
                {
                    string name = Path.GetFileName(d);
                    // The folder named exactly after the requested module is skipped, using a
                    // case-sensitive match against FileType.ToString().
                    if (!string.IsNullOrEmpty(name) && !name.Equals(module.ToString()))
                    {
                        FileType modulesRulesetPath;
                        var mappedFolder = CommonUtility.GetSmartReportPartsMappedRootFolderPath(name);
                        // The folder name is first mapped and then parsed case-insensitively as a
                        // FileType. Folders whose mapped name is no FileType are skipped.
                        if (Enum.TryParse(mappedFolder, true, out modulesRulesetPath))
                        {
                            EmbedTempletes isEmbeddedTemplates;
                            // When embedding is off, a folder whose mapped name also parses as an
                            // EmbedTempletes value is skipped.
                            if (!isEmbedded && Enum.TryParse(mappedFolder, true, out isEmbeddedTemplates))
                                continue;
                            else
                            {
                                // The raw folder name, not the mapped one, names the module folder
                                // under "My Ruleset".
                                List<string> allRulesetFiles = GetAllRulesetFiles(name, uniqueFolderName);
                                if (allRulesetFiles != null && allRulesetFiles.Count > 0)
                                {
                                    // Each module's files are sorted on their own and then
                                    // appended, so the result is grouped by module in directory
                                    // enumeration order.
                                    allRulesetFiles.Sort();
                                    modulesRulesetFiles.AddRange(allRulesetFiles);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw;
            }

            DebugLogger.LogEnd("WordImportUtility", "GetModulesRulesetFiles");

            return modulesRulesetFiles;
        }

        /// <param name="moduleName"></param>
        /// <param name="uniqueFolderName"></param>
        /// <returns></returns>
        private List<string> GetAllRulesetFiles(string moduleName, string uniqueFolderName)
        {
            DebugLogger.LogStart("WordImportUtility", "GetAllRulesetFiles : Start");

            string path = Path.Combine(CommonUtility.WorkspaceFolder, "torneTo4TFS", "My Ruleset", moduleName);

            // Both settings are converted with ToString, so the two entries must exist and be
            // non-null for the path to be built.
            var folderName = mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();

            var capturedPath = CommonUtility.GetServerCompatibleFolderName(folderName, mPersistenceServer.ServerSettings.Settings["collectionName"].ToString(), path, true);
            // Gives Workspace\torneTo4TFS\My Ruleset\<module>\<server-compatible name>.
            path = Path.Combine(path, capturedPath);
            List<string> filesByUser = new List<string>();
            if (!string.IsNullOrEmpty(path))
            {
                // Unlike the default files, these are not sorted here; GetModulesRulesetFiles
                // sorts them.
                List<string> rulesFiles = GetFilesPath(path);
                if (rulesFiles != null && rulesFiles.Count > 0)
                {

                    filesByUser.AddRange(rulesFiles);
                }
            }

            DebugLogger.LogEnd("WordImportUtility", "GetAllRulesetFiles: End");
            return filesByUser;
        }

        /// <param name="filePath"></param>
        /// <returns></returns>
        private List<string> GetFilesPath(string filePath)
        {
            DebugLogger.LogDebug("WordImportUtility.GetFilesPath: Start");

            List<string> files = null;

            try
            {
                // Lists only the top-level files of the folder; subfolders are not searched.
                files = Directory.GetFiles(filePath).ToList();
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing folder, is logged and swallowed, and null is
                // returned instead of an empty list.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("WordImportUtility.GetFilesPath: End");

            return files;
        }

        /// <param name="module"></param>
        /// <param name="uniqueFolderName"></param>
        /// <returns></returns>
        private string GetWordImportRulesetFolderPath(FileType module, string uniqueFolderName)
        {
            DebugLogger.LogDebug("WordImportUtility.GetWordImportRulesetFolderPath: Start");

            string path = string.Empty;

            // An empty default path leaves the result empty, which GetDefaultRulesetFiles treats
            // as no default files.
            string defaultPath = CommonUtility.GetWordImportRulesetDefaultFolderPath(module);
            if (!string.IsNullOrEmpty(defaultPath))
            {
                // If defaultPath is rooted, Path.Combine discards the workspace folder and starts
                // from defaultPath.
                path = Path.Combine(CommonUtility.WorkspaceFolder, defaultPath, uniqueFolderName);
            }

            DebugLogger.LogDebug("WordImportUtility.GetWordImportRulesetFolderPath: End");

            return path;
        }

        /// <returns></returns>
        public string GetDirectoryPath()
        {
            DebugLogger.LogDebug("WordImportUtility.GetDirectoryPath: Start");

            var folderName = mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();

            var path = Path.Combine(CommonUtility.WorkspaceFolder, "torneTo4TFS", "My Ruleset", "Smart Docs");
            // The server-compatible name is computed against the same base folder that the result
            // is combined with.
            var capturedPath = CommonUtility.GetServerCompatibleFolderName(folderName, mPersistenceServer.ServerSettings.Settings["collectionName"].ToString(), path, true);
            // Equals Path.Combine(path, capturedPath), the same server-scoped layout
            // GetAllRulesetFiles builds for module folders.
            string directoryPath = Path.Combine(CommonUtility.WorkspaceFolder, "torneTo4TFS", "My Ruleset", "Smart Docs", (capturedPath));
            DebugLogger.LogDebug("WordImportUtility.GetDirectoryPath: End");

            return directoryPath;
        }
    }
}
