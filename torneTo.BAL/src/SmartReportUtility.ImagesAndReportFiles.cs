/*
 * Builds the HTML fragments that show images and attachments in a smart report, and finds the
 * report's XML and CSS template files in workspace folders. Each template folder has a default
 * level and a server-specific subfolder, named from the "SetServerUri" and "collectionName" server
 * settings. It also looks up cached test case, shared step and linked work item records by ID.
 * Three methods set properties on report items in parallel: each splits the data source into
 * chunks, runs one task per chunk and joins the results back in chunk order.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using static System.Collections.Specialized.BitVector32;
using System.Drawing;
using torneTo.Web.Persistence;
using torneTo.Web.Common;
using HtmlAgilityPack;


namespace torneTo.BAL
{
    /// <summary>
    /// Utility class for smart report
    /// </summary>
    partial class SmartReportUtility
    {
        #region public Method

        /// <summary>
        /// Rewrites every img element in the given HTML so its src and style are HTML-encoded and a
        /// max-width rule is added, wrapping linkable sources in an anchor that opens in a new tab;
        /// the rewritten markup is returned as a string.
        /// </summary>
        public string EditWorkItemImageHtml(string html)
        {
            DebugLogger.LogDebug("ImageHandler.EditWorkItemImageHtml(): Start");

            string htmlContent = html;

            HtmlDocument htmlDocument = new HtmlDocument();
            htmlDocument.LoadHtml(htmlContent);

            // SelectNodes returns null rather than an empty collection when the HTML has no img
            // element, so the null check below guards the loop.
            var imgNodes = htmlDocument.DocumentNode.SelectNodes("//img");

            if (imgNodes != null)
            {
                foreach (var imgNode in imgNodes)
                {
                    // Errors are caught per image, so one bad node is logged and skipped while the
                    // remaining images are still rewritten.
                    try
                    {
                        string src = imgNode.GetAttributeValue("src", "");
                        string style = imgNode.GetAttributeValue("style", "");

                        // Inline base64 data images are left exactly as they are, with no
                        // encoding, link or added style.
                        if (src.Contains("data:image/jpg;base64,") || (src.Contains("data:image/") && src.Contains(";base64,"))) // For base64 image
                        {
                            continue;
                        }

                        // An img with an empty or missing src is kept unchanged, because there is
                        // nothing to link or encode.
                        if (!string.IsNullOrEmpty(src))
                        {
                            string imgTag = PrepareImageTag(src, style);
                            // A node without a parent cannot be swapped in place, so it is left as
                            // it is.
                            if (imgNode.ParentNode != null)
                            {
                                var parentNode = imgNode.ParentNode;
                                // The new node is the outermost element of the built markup: an
                                // anchor holding the img for linkable sources, otherwise the bare
                                // img.
                                var newNode = HtmlNode.CreateNode(imgTag);
                                if (newNode != null && imgNode != null)
                                {
                                    parentNode.ReplaceChild(newNode, imgNode);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                    }
                }
            }
            DebugLogger.LogDebug("ImageHandler.EditWorkItemImageHtml(): End");
            // InnerHtml of the document node gives back the whole edited fragment without an extra
            // wrapping element.
            return htmlDocument.DocumentNode.InnerHtml;
        }

        #endregion

        #region Private method

        /// <summary>
        /// Builds an img tag from a raw src and style, wrapped in an anchor pointing at the same
        /// encoded src only when IsLinkableSource accepts it; both log calls run before any work is
        /// done.
        /// </summary>
        private string PrepareImageTag(string src, string style)
        {
            DebugLogger.LogDebug("ImageHandler.PrepareImageTag(): Start");
            DebugLogger.LogDebug("ImageHandler.PrepareImageTag(): End");
            string encodedSrc = WebUtility.HtmlEncode(src);
            // The max-width rule is appended directly after the encoded style text with no
            // separator added, so a style of "width:50px;" gives "width:50px;max-width:100%".
            string imgTag = "<img  src=\"" + encodedSrc + "\" style=\"" + WebUtility.HtmlEncode(style) + "max-width:100%\">";
            if (!IsLinkableSource(src))
            {
                return imgTag;
            }
            return "<a href=\"" + encodedSrc + "\" target=\"_blank\">" + imgTag + "</a>";
        }

        private static bool IsLinkableSource(string src)
        {
            Uri uri;
            if (Uri.TryCreate(src.Trim(), UriKind.Absolute, out uri))
            {
                return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFile;
            }
            // For text that does not parse as an absolute URI, a colon counts as a scheme only
            // when no '/', '?' or '#' comes before it. So "img/a.png" (no colon) passes,
            // "dir/a:b.png" (slash at 3, colon at 5) passes, and "x y:z" (colon at 3, no
            // delimiter) fails.
            int colon = src.IndexOf(':');
            int delimiter = src.IndexOfAny(new[] { '/', '?', '#' });
            return colon < 0 || (delimiter >= 0 && delimiter < colon);
        }

        /// <summary>
        /// Builds a blue download link whose href is the attachment's encoded URI and whose text is
        /// its encoded name, followed by a line break. A null Uri is passed on by the
        /// null-conditional operator instead of throwing.
        /// </summary>
        private string PrepareDownloadTag(IServerElementAttachment iServerElementAttachment, string src, string style)
        {
            DebugLogger.LogDebug("ImageHandler.PrepareImageTag(): Start");
            DebugLogger.LogDebug("ImageHandler.PrepareImageTag(): End");

            return "<a style=\"color:blue;\" href=\"" + WebUtility.HtmlEncode(iServerElementAttachment.Uri?.ToString())
                + "\" target=\"_blank\">"
                + WebUtility.HtmlEncode(iServerElementAttachment.Name)
                + "</a></br>";
        }

        /// <summary>
        /// Builds a captioned, clickable image for an attachment: a div holding the name without
        /// its extension, then an anchor and an img that both use the attachment URI.
        /// </summary>
        private string PrepareImageTag(IServerElementAttachment iServerElementAttachment)
        {
            DebugLogger.LogDebug("ImageHandler.PrepareImageTag(): Start");
            DebugLogger.LogDebug("ImageHandler.PrepareImageTag(): End");

            // Replace removes every occurrence of the extension text, so "diagram.png" with ".png"
            // gives "diagram". String.Replace throws when the extension is null or empty, so the
            // attachment must have a non-empty Extension.
            return "</br><div>"
                + WebUtility.HtmlEncode(iServerElementAttachment.Name.Replace(iServerElementAttachment.Extension, ""))
                + "</div><a style=\"color:blue;\" href=\""
                + WebUtility.HtmlEncode(iServerElementAttachment.Uri?.ToString())
                + "\" target=\"_blank\">"
                + "<img  src=\"" + WebUtility.HtmlEncode(iServerElementAttachment.Uri?.ToString())
                + "\" style=\"max-width:100%\">"
                + "</a></br>";
        }


        /// <summary>
        /// Same markup as the string-based PrepareImageTag, with a line break added after the img
        /// or the anchor so that consecutive images stack vertically.
        /// </summary>
        private string PrepareImageTagWithLineBreak(string src, string style)
        {
            DebugLogger.LogDebug("ImageHandler.PrepareImageTag(): Start");
            DebugLogger.LogDebug("ImageHandler.PrepareImageTag(): End");

            string encodedSrc = WebUtility.HtmlEncode(src);
            string imgTag = "<img  src=\"" + encodedSrc + "\" style=\"" + WebUtility.HtmlEncode(style) + "max-width:100%\">";
            if (!IsLinkableSource(src))
            {
                return imgTag + "</br>";
            }
            return "<a href=\"" + encodedSrc + "\" target=\"_blank\">"
                + imgTag
                + "</a></br>";
        }


        /// <summary>
        /// Builds an anchor-wrapped img for an embedded image with explicit width, height and CSS
        /// class. Unlike the other builders, the values are inserted as given without HtmlEncode,
        /// and src is also placed inside the onclick script call.
        /// </summary>
        private string PrepareImageTagForBase64Image(string src, string width, string height, string cssClass)
        {
            DebugLogger.LogDebug("ImageHandler.PrepareImageTag(): Start");
            DebugLogger.LogDebug("ImageHandler.PrepareImageTag(): End");
            return "<a alt=\"Embedded Image\" id=\"saveAsImg\" href" + "onclick =\"javascript:URL.createObjectURL(" + src + ")\"" + "target=\"_blank\">" +
                                "<img src=\"" + src + "\" width=\"" + width +
                                        "\" height=\"" + height + "\" class=\"" + cssClass + "\" style=\"max-width:100%;\">" + "</a>";

        }

        /// <summary>
        /// Get all smart report files path to copy default files
        /// </summary>
        /// <param name="module"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private List<string> GetSmartReportFilesPath(FileType module, ConfigurationItem item)
        {
            // Lists the template files for a module: for XML, the default folder's files come
            // first and the server-specific folder's files follow; for CSS, only the central
            // folder is read. Any other item gives an empty list.
            DebugLogger.LogDebug("SmartReportUtility.GetSmartReportFilesPath: Start");

            string location = string.Empty;
            List<string> defaultFilePath = new List<string>();
            if (item == ConfigurationItem.Xml)
            {
                location = GetXmlFolderPath(module, true);
                // GetFilesPath returns null when the folder cannot be read, so the coalesce keeps
                // the list usable for the appends below. Each group is sorted on its own, so the
                // combined list is ordered group by group, not as a whole.
                defaultFilePath = GetFilesPath(location) ?? new List<string>();
                defaultFilePath.Sort();
            }
            else if (item == ConfigurationItem.Css)
            {
                location = GetCssCentralFolderPath;
                defaultFilePath = GetFilesPath(location) ?? new List<string>();
                defaultFilePath.Sort();
            }

            // This second XML pass asks GetXmlFolderPath for the non-default path, which adds the
            // server-specific subfolder to the same theme path.
            if (item == ConfigurationItem.Xml)
            {
                location = GetXmlFolderPath(module, false);
                List<string> filesPath = GetFilesPath(location);
                if (filesPath != null && filesPath.Count > 0)
                {
                    filesPath.Sort();
                    defaultFilePath.AddRange(filesPath);
                }
            }
            DebugLogger.LogDebug("SmartReportUtility.GetSmartReportFilesPath: End");

            return defaultFilePath;
        }

        /// <summary>
        /// Method to get all other smart report files (other than current module)
        /// </summary>
        /// <param name="module"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private List<string> GetAllOtherSmartReportFiles(FileType module, ConfigurationItem item)
        {
            // Collects template files from every module folder except the current one. For XML,
            // the default storage files come first, followed by each qualifying module's
            // server-specific files, sorted per folder; for CSS, the central folder's files are
            // returned unsorted.
            DebugLogger.LogDebug("SmartReportUtility.GetAllOtherSmartReportFiles: Start");
            List<string> allOtherFilePath = new List<string>();
            if (item == ConfigurationItem.Xml)
            {
                //fetch all directories in configuration folder as we need to get all files other than current module
                IEnumerable<string> directories = Directory.EnumerateDirectories(GetRootConfigurationFolder);
                
                // isDefault true makes GetAllFiles read the "Default" XML folder itself, without a
                // server-specific subfolder.
                List<string> defaultStorageXmlFiles = GetAllFiles("Default", item, true);
                if (defaultStorageXmlFiles != null && defaultStorageXmlFiles.Count > 0)
                {
                    defaultStorageXmlFiles.Sort();
                    allOtherFilePath.AddRange(defaultStorageXmlFiles);
                }

                // The configuration flag is read once before the loop and applies to every
                // directory.
                bool useMappedReports = CommonUtility.HasConfigurationState(ConfigurationStateFields.AlwaysUseMappedReports);
                foreach (string directory in directories)
                {
                    string directoryName = Path.GetFileName(directory);
                    // The folder name is compared to the module name with case-sensitive ordinal
                    // equality, so only an exact match is skipped.
                    if (!string.IsNullOrEmpty(directoryName) && !directoryName.Equals(module.ToString()))
                    {
                        List<string> xmlFilespath;

                        FileType individualModule;
                        EmbedTempletes individualEmbedTheme;
                        // The folder name is first mapped to a parts root name, and the checks
                        // below test that mapped name while the files are still read from the
                        // original folder name.
                        string folderToLookUp = CommonUtility.GetSmartReportPartsMappedRootFolderPath(directoryName);
                        if (Enum.TryParse(folderToLookUp, true, out individualModule))
                        {
                            // A folder whose mapped name is a valid FileType is included when
                            // mapped reports are always used, or when that name is not also an
                            // EmbedTempletes value. Both enum parses ignore case.
                            if (useMappedReports || !Enum.TryParse(folderToLookUp, true, out individualEmbedTheme))
                            {
                                xmlFilespath = GetAllFiles(directoryName, item, false);
                                if (xmlFilespath != null && xmlFilespath.Count > 0)
                                {
                                    xmlFilespath.Sort();
                                    allOtherFilePath.AddRange(xmlFilespath);
                                }
                            }
                        }
                    }
                }
            }
            else if (item == ConfigurationItem.Css)
            {
                // The CSS branch reads only the central folder and does not exclude the current
                // module.
                List<string> storageCssFiles = GetFilesPath(GetCssCentralFolderPath);
                if (storageCssFiles != null)
                {
                    allOtherFilePath.AddRange(storageCssFiles);
                }
            }
            DebugLogger.LogDebug("SmartReportUtility.GetAllOtherSmartReportFiles: End");
            return allOtherFilePath;
        }

        /// <summary>
        /// Method to Check SmartReport Css Exist
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool CheckSmartReportCssFileExist(string fileName)
        {
            // Checks for the named file in the central CSS folder. Any exception from combining
            // the path or probing the file is logged and reported as false, so the caller cannot
            // tell a missing file from an error.
            DebugLogger.LogDebug("SmartReportUtility.CheckSmartReportCssFileExist: Start");

            bool fileExist = false;
            try
            {
                fileExist = File.Exists(Path.Combine(GetCssCentralFolderPath, fileName));
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("SmartReportUtility.CheckSmartReportCssFileExist: End");
            return fileExist;
        }

        /// <summary>
        /// Method to Get All Files
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="item"></param>
        /// <param name="uniqueFolderName"></param>
        /// <returns></returns>
        private List<string> GetAllFiles(FileType moduleName, ConfigurationItem item, string uniqueFolderName)
        {
            // Gathers the files directly in the module's XML or CSS template folder and then in
            // its server-specific subfolder, in that order. For any other item, the module folder
            // itself is read.
            DebugLogger.LogDebug("SmartReportUtility.GetAllFiles: Start");
            string itemConfiguration = "";
            if (item == ConfigurationItem.Xml)
            {
                itemConfiguration = CONST_SMART_REPORT_CONFIGURATION_XML_FOLDER;
            }
            else if (item == ConfigurationItem.Css)
            {
                itemConfiguration = CONST_SMART_REPORT_CONFIGURATION_CSS_FOLDER;
            }

            // The base folder has the form workspace\SmartReport Templates\<module>\<item folder>.
            // The same path is passed to the server-compatible name helper, and the resulting
            // subfolder is read second.
            string location = Path.Combine(CommonUtility.WorkspaceFolder, "SmartReport Templates", moduleName.ToString(), itemConfiguration);

		    string serverUri = mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
            string teamProjectName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
            // The uniqueFolderName argument is replaced here by the name computed from the server
            // URI, the collection name and the base location.
            uniqueFolderName = CommonUtility.GetServerCompatibleFolderName(serverUri, teamProjectName, location, true);

            List<string> allFilesPaths = new List<string>();

            List<string> filesPath = GetFilesPath(location);
            if (filesPath?.Count > 0)
            {
                allFilesPaths.AddRange(filesPath);
            }

            // A missing subfolder makes GetFilesPath return null, which the null-conditional count
            // check treats as nothing to add.
            location = Path.Combine(CommonUtility.WorkspaceFolder, "SmartReport Templates", moduleName.ToString(), itemConfiguration, uniqueFolderName);

            filesPath = GetFilesPath(location);
            if (filesPath?.Count > 0)
            {
                allFilesPaths.AddRange(filesPath);
            }

            DebugLogger.LogDebug("SmartReportUtility.GetAllFiles: End");
            return allFilesPaths;
        }

        /// <summary>
        /// Method to Get All Files
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="item"></param>
        /// <param name="isDefault"></param>
        /// <returns></returns>
        private List<string> GetAllFiles(string moduleName, ConfigurationItem item, bool isDefault = false)
        {
            // Unlike the FileType overload, this overload reads a single folder: the base template
            // folder when isDefault is true, otherwise only its server-specific subfolder.
            DebugLogger.LogDebug("SmartReportUtility.GetAllFiles: Start");
            string itemConfiguration = "";
            if (item == ConfigurationItem.Xml)
            {
                itemConfiguration = CONST_SMART_REPORT_CONFIGURATION_XML_FOLDER;
            }
            else if (item == ConfigurationItem.Css)
            {
                itemConfiguration = CONST_SMART_REPORT_CONFIGURATION_CSS_FOLDER;
            }

            string location = Path.Combine(CommonUtility.WorkspaceFolder, "SmartReport Templates", moduleName, itemConfiguration);

            string serverUri = mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
            string teamProjectName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
            string uniqueFolderName = string.Empty;
            if (!isDefault)
            {
                uniqueFolderName = CommonUtility.GetServerCompatibleFolderName(serverUri, teamProjectName, location, true);
            }

            List<string> allFilesPaths = new List<string>();
            // Path.Combine with an empty second part returns the first path unchanged, which is
            // how the default case reads the base folder.
            location = Path.Combine(location, uniqueFolderName);
            List<string> filesPath = GetFilesPath(location);
            if (filesPath?.Count > 0)
            {
                allFilesPaths.AddRange(filesPath);
            }

            DebugLogger.LogDebug("SmartReportUtility.GetAllFiles: End");
            return allFilesPaths;
        }

        /// <summary>
        /// Method to Get All Files
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="uniqueFolderName"></param>
        /// <returns></returns>
        private List<string> GetAllRulesetFiles(string moduleName, string uniqueFolderName)
        {
            // Lists the files in the given module's ruleset subfolder under the workspace's
            // "torneTo4TFS\My Ruleset" folder. An unreadable or missing folder gives an empty list
            // rather than null.
            DebugLogger.LogStart("SmartReportUtility", "GetAllRulesetFiles");

            string location = Path.Combine(CommonUtility.WorkspaceFolder, "torneTo4TFS", "My Ruleset", moduleName, uniqueFolderName);

            List<string> allFilesPaths = new List<string>();
            if (!string.IsNullOrEmpty(location))
            {
                List<string> filesPath = GetFilesPath(location);
                if (filesPath != null && filesPath.Count > 0)
                {
                    allFilesPaths.AddRange(filesPath);
                }
            }

            DebugLogger.LogEnd("SmartReportUtility", "GetAllRulesetFiles");

            return allFilesPaths;
        }

        /// <summary>
        /// Method to Get Files Path
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private List<string> GetFilesPath(string filePath)
        {
            // Returns the full paths of the files directly inside the folder, without recursing
            // into subfolders. Any failure, such as a missing directory or an empty or invalid
            // path, is logged and returns null, so callers must tell null (unreadable) apart from
            // an empty list (readable but empty).
            DebugLogger.LogDebug("SmartReportUtility.GetFilesPath: Start");

            List<string> strLocations = null;
            try
            {
                strLocations = Directory.GetFiles(filePath).ToList();
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogDebug("SmartReportUtility.GetFilesPath: End");
            return strLocations;
        }


        /// <summary>
        /// Method to Get Xml And Css Path based on Platform
        /// </summary>
        /// <param name="module"></param>
        /// <param name="isDefault"></param>
        /// <returns>string </returns>
        public string GetXmlFolderPath(FileType module, bool isDefault = false)
        {
            // Builds the module's XML template folder path: workspace\<parts root>\<XML folder>,
            // plus the server-specific subfolder unless isDefault is true.
            DebugLogger.LogDebug("SmartReportUtility.GetFilesPath: Start");
            string XmlFolder = string.Empty;
            string embedTheme = CommonUtility.GetSmartReportPartsRootFolderPath(module);

            string serverUri = mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
            string teamProjectName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
            string themePath = Path.Combine(CommonUtility.WorkspaceFolder, embedTheme, CONST_SMART_REPORT_CONFIGURATION_XML_FOLDER);
            string uniqueFolderName = string.Empty;
            // The default path skips the server-specific name, so default templates are shared by
            // every server and collection.
            if (!isDefault)
            {
                uniqueFolderName = CommonUtility.GetServerCompatibleFolderName(serverUri, teamProjectName, themePath, true);
            }

            // An empty parts root gives an empty result; GetFilesPath then fails on the empty path
            // and returns null, which callers turn into an empty list.
            if (!String.IsNullOrEmpty(embedTheme))
            {
                XmlFolder = Path.Combine(themePath, uniqueFolderName);
            }

            DebugLogger.LogDebug("SmartReportUtility.GetFilesPath: End");
            return XmlFolder;
        }


        /// <summary>
        /// Method to Get Css Folder Path
        /// </summary>
        /// <param name="fileType"></param>
        /// <returns></returns>
        private string GetCssFolderPath(FileType fileType)
        {
            // Only FileType.SmartReport produces a path (workspace\<parts root>\<CSS folder>);
            // every other file type returns an empty string.
            DebugLogger.LogDebug("SmartReportUtility.GetCssFolderPath: Start");
            string moduleCssFolder = string.Empty;
            if (fileType == FileType.SmartReport)
            {
                string embedTheme = CommonUtility.GetSmartReportPartsRootFolderPath(fileType);
                moduleCssFolder = Path.Combine(CommonUtility.WorkspaceFolder, embedTheme);
                moduleCssFolder = Path.Combine(moduleCssFolder, CONST_SMART_REPORT_CONFIGURATION_CSS_FOLDER);
            }
            DebugLogger.LogDebug("SmartReportUtility.GetCssFolderPath: End");
            return moduleCssFolder;
        }

        /// <summary>
        /// Returns the first cached test case whose ID matches, or null when the cache is null,
        /// empty or has no match; with duplicate IDs, the earlier entry wins.
        /// </summary>
        private SmartReportTestCaseFormat GetTestCaseDetail(int testCaseID)
        {
            SmartReportTestCaseFormat objTC = null;
            if (mTestCaseDetails != null && mTestCaseDetails.Count > 0)
            {
                objTC = mTestCaseDetails.FirstOrDefault(x => x.ID == testCaseID);
            }
            return objTC;
        }
        /// <summary>
        /// Same first-match lookup as GetTestCaseDetail, run over the cached shared step details.
        /// </summary>
        private SmartReportTestCaseFormat GetSharedStepsDetail(int wiID)
        {
            SmartReportTestCaseFormat objTC = null;
            if (mSharedStepsDetail != null && mSharedStepsDetail.Count > 0)
            {
                objTC = mSharedStepsDetail.FirstOrDefault(x => x.ID == wiID);
            }
            return objTC;
        }

        /// <summary>
        /// Same first-match lookup, run over the cached linked work item data and matched on
        /// WorkItemId.
        /// </summary>
        private SmartReportData GetVirtualEntityLinkedWorkItem(int wiID)
        {
            SmartReportData objTC = null;
            if (mVirtualEntityLinkedWI != null && mVirtualEntityLinkedWI.Count > 0)
            {
                objTC = mVirtualEntityLinkedWI.FirstOrDefault(x => x.WorkItemId == wiID);
            }
            return objTC;
        }


        /// <summary>
        /// Method to set the properties of the objects from the datasource to render the test result.
        /// </summary>
        /// <param name="smartReportDatasource"></param>
        /// <returns></returns>
        private SmartReportDataSource SetTestResultProperties(SmartReportDataSource smartReportDatasource)
        {
            // Splits the data source into chunks, sets test result properties on each chunk in its
            // own task, and returns a new data source holding the processed chunks in their
            // original order.
            DebugLogger.LogDebug("SmartReportUtility.SetTestResultProperties: Start");

            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();

            // A null or empty source is returned as it is, so no tasks are started.
            if (smartReportDatasource == null || smartReportDatasource.Count == 0)
            {
                return smartReportDatasource;
            }

            // Creating thread.
            List<List<SmartReportData>> threads = new List<List<SmartReportData>>();

            // Initialize the range.
            int optimalThreadCount = -1;
            // Finds the smallest divisor from 1 to 29 whose quotient is at most 30. For example,
            // 100 items try 100, 50 and 33 before stopping at 25; sources of 899 items or more
            // never qualify and keep -1.
            for (int i = 1; i < 30; i++)
            {
                optimalThreadCount = smartReportDatasource.Count / i;
                if (optimalThreadCount <= 30)
                {
                    break;
                }
                optimalThreadCount = -1;
            }

            // Despite its name, this value is the chunk size. Up to 30 items give a size of 1, 100
            // items give 100/25 = 4 (25 chunks), 61 items give 61/30 = 2 (31 chunks), and large
            // sources use 30. The divisor found above is never zero, because the source is not
            // empty.
            int threadCount = optimalThreadCount == -1 ? 30 : (smartReportDatasource.Count / optimalThreadCount);

            List<SmartReportData> subSet = new List<SmartReportData>();
            for (int rangeStarter = 0; rangeStarter < smartReportDatasource.Count;)
            {
                // Math.Min trims the last chunk to the items that remain, so GetRange never runs
                // past the end of the source.
                subSet = smartReportDatasource.GetRange(rangeStarter, Math.Min(threadCount, smartReportDatasource.Count - rangeStarter));
                if (subSet != null && subSet.Count != 0)
                {
                    threads.Add(subSet);
                }
                rangeStarter += threadCount;
            }

            List<Task<List<SmartReportData>>> taskList = new List<Task<List<SmartReportData>>>();
            foreach (var datasource in threads)
            {
                try
                {
                    // Each loop iteration gets its own foreach variable, so every task works on
                    // its own chunk rather than on the last one.
                    Task<List<SmartReportData>> task = new Task<List<SmartReportData>>(() =>
                    {

                        return SetTestResultPropertyInDataSource(datasource);

                    });
                    task.Start();
                    taskList.Add(task);
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex, "SetTestResultProperties");
                }
            }
            // Results go into a fresh data source; the original instance passed in is not
            // refilled.
            smartReportDatasource = new SmartReportDataSource();
            foreach (var task in taskList)
            {
                // Waiting on Result in list order keeps chunk order. An exception thrown inside a
                // task reaches this line wrapped in an AggregateException and is not caught here,
                // while a chunk whose task failed to start is left out entirely.
                List<SmartReportData> result = task.Result;
                smartReportDatasource.AddRange(result);
            }

            stopwatch.Stop();

            // The third figure is the total elapsed milliseconds, not only the millisecond part of
            // the time.
            DebugLogger.LogDebug(string.Format("Time taken to SetTestResultProperties is : {0}min:{1}sec:{2}mil", stopwatch.Elapsed.Minutes, stopwatch.Elapsed.Seconds, stopwatch.ElapsedMilliseconds));
            DebugLogger.LogDebug("SmartReportUtility.SetTestResultProperties: End");
            return smartReportDatasource;
        }


        /// <summary>
        /// Sets shared step properties with the same chunking, one task per chunk and ordered join
        /// as SetTestResultProperties, and logs end before the early return.
        /// </summary>
        private SmartReportDataSource SetSharedStepsProperties(SmartReportDataSource smartReportDatasource)
        {
            DebugLogger.LogStart("SmartReportUtility", "SetSharedStepsProperties");

            // A null or empty source returns at once, before the stopwatch starts.
            if (smartReportDatasource == null || smartReportDatasource.Count == 0)
            {
                DebugLogger.LogEnd("SmartReportUtility", "SetSharedStepsProperties");
                return smartReportDatasource;
            }

            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();

            // Creating thread.
            List<List<SmartReportData>> threads = new List<List<SmartReportData>>();

            // Initialize the range.
            int optimalThreadCount = -1;
            for (int counter = 1; counter < 30; counter++)
            {
                optimalThreadCount = smartReportDatasource.Count / counter;
                if (optimalThreadCount <= 30)
                {
                    break;
                }
                optimalThreadCount = -1;
            }

            int threadCount = optimalThreadCount == -1 ? 30 : (smartReportDatasource.Count / optimalThreadCount);

            List<SmartReportData> subSet = new List<SmartReportData>();
            for (int rangeStarter = 0; rangeStarter < smartReportDatasource.Count;)
            {
                subSet = smartReportDatasource.GetRange(rangeStarter, Math.Min(threadCount, smartReportDatasource.Count - rangeStarter));
                if (subSet != null && subSet.Count != 0)
                {
                    threads.Add(subSet);
                }
                rangeStarter += threadCount;
            }

            List<Task<List<SmartReportData>>> taskList = new List<Task<List<SmartReportData>>>();
            foreach (var datasource in threads)
            {
                try
                {
                    Task<List<SmartReportData>> task = new Task<List<SmartReportData>>(() =>
                    {

                        return SetSharedStepsPropertiesInDataSource(datasource);

                    });
                    task.Start();
                    taskList.Add(task);
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex, "SetSharedStepsProperties");
                }
            }

            smartReportDatasource = new SmartReportDataSource();
            foreach (var task in taskList)
            {
                List<SmartReportData> result = task.Result;
                smartReportDatasource.AddRange(result);
            }

            stopwatch.Stop();

            DebugLogger.LogDebug(string.Format("Time taken to SetSharedStepsProperties is : {0}min:{1}sec:{2}mil", stopwatch.Elapsed.Minutes, stopwatch.Elapsed.Seconds, stopwatch.ElapsedMilliseconds));
            DebugLogger.LogEnd("SmartReportUtility", "SetSharedStepsProperties");

            return smartReportDatasource;
        }

        /// <summary>
        /// Sets linked work item properties with the same chunked, parallel processing as the other
        /// two setters.
        /// </summary>
        private SmartReportDataSource SetVirtualEntityLinkedWIProperties(SmartReportDataSource smartReportDatasource)
        {
            DebugLogger.LogStart("SmartReportUtility", "SetVirtualEntityLinkedWIProperties");

            // A null or empty VirtualEntityLinkedWorkItem collection also ends the call early,
            // returning the source unchanged, because there is nothing to link.
            if (smartReportDatasource == null || smartReportDatasource.Count == 0 || VirtualEntityLinkedWorkItem == null || VirtualEntityLinkedWorkItem.Count == 0)
            {
                DebugLogger.LogEnd("SmartReportUtility", "SetVirtualEntityLinkedWIProperties");
                return smartReportDatasource;
            }

            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();

            // Creating thread.
            List<List<SmartReportData>> threads = new List<List<SmartReportData>>();


            // Initialize the range.
            int optimalThreadCount = -1;
            for (int i = 1; i < 30; i++)
            {
                optimalThreadCount = smartReportDatasource.Count / i;
                if (optimalThreadCount <= 30)
                {
                    break;
                }
                optimalThreadCount = -1;
            }

            int threadCount = optimalThreadCount == -1 ? 30 : (smartReportDatasource.Count / optimalThreadCount);

            List<SmartReportData> subSet = new List<SmartReportData>();
            for (int rangeStarter = 0; rangeStarter < smartReportDatasource.Count;)
            {
                subSet = smartReportDatasource.GetRange(rangeStarter, Math.Min(threadCount, smartReportDatasource.Count - rangeStarter));
                if (subSet != null && subSet.Count != 0)
                {
                    threads.Add(subSet);
                }
                rangeStarter += threadCount;
            }

            List<Task<List<SmartReportData>>> taskList = new List<Task<List<SmartReportData>>>();
            foreach (var datasource in threads)
            {
                try
                {
                    Task<List<SmartReportData>> task = new Task<List<SmartReportData>>(() =>
                    {

                        return SetVirtualEntityLinkedWIPropertiesInDataSource(datasource);

                    });
                    task.Start();
                    taskList.Add(task);
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex, "SetVirtualEntityLinkedWIProperties");
                }
            }

            smartReportDatasource = new SmartReportDataSource();
            foreach (var task in taskList)
            {
                List<SmartReportData> result = task.Result;
                smartReportDatasource.AddRange(result);
            }

            stopwatch.Stop();

            DebugLogger.LogDebug(string.Format("Time taken to SetVirtualEntityLinkedWIProperties is : {0}min:{1}sec:{2}mil", stopwatch.Elapsed.Minutes, stopwatch.Elapsed.Seconds, stopwatch.ElapsedMilliseconds));
            DebugLogger.LogEnd("SmartReportUtility", "SetVirtualEntityLinkedWIProperties");

            return smartReportDatasource;
        }

        #endregion
    }
}
