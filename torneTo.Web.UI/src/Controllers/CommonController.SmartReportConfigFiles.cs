/*
 * Serves smart report configuration files. It builds folder and file items for a tree control, and
 * its JSON actions read, create and update XML configuration files by forwarding each request to a
 * backend service over HTTP with a token header. File paths travel to and from the browser
 * encrypted and base64url-encoded: the read and update actions decode and then decrypt, while the
 * create action encrypts and then encodes the saved path it returns. Each action runs its checks
 * in order on a shared success flag and status message, and calls a private server helper only if
 * every check passed. That helper blocks through Result, logs its own errors and returns an empty
 * string on failure. A separate action records in CachedSmartReportConfigurationInfo which CSS
 * entries an XML file depends on.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing.Imaging;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web;
using System.Threading.Tasks;
using System.Threading;
using System.Configuration;
using System.Net.Configuration;
using System.Web.Mvc;
using System.Reflection;
using torneTo.Web.UI.Models.ProjecBasedDataInfo;
using System.Data;


namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// Common controller class
    /// </summary>
    public partial class CommonController : BaseController
    {
        #region Public Methods
        /// <summary>
        /// Create a folder item followed by its xml file items
        /// </summary>
        /// <param name="id"></param>
        /// <param name="folderName"></param>
        /// <param name="folderPath"></param>
        /// <param name="parentId"></param>
        /// <param name="xmlFiles"></param>
        /// <param name="componentName"></param>
        List<JQXItemInfoReuseBaseline> CreateSmartReportFolderHierarchy(string id, string folderName, string folderPath, string parentId, List<string> xmlFiles, string componentName)
        {
            // The returned list holds the folder item first and then one item per matching XML
            // file, so a caller can append it directly to a flat tree source.
            List<JQXItemInfoReuseBaseline> fileTree = new List<JQXItemInfoReuseBaseline>();
            // Only id, folderName and folderPath are required. An empty parentId or componentName
            // is allowed and is copied into the items as is.
            if (string.IsNullOrEmpty(folderName) || string.IsNullOrEmpty(id) || string.IsNullOrEmpty(folderPath))
            {
                DebugLogger.LogDebug(string.Format("CreateSmartReportFolderHierarchy-   folder name: {0}  , id:{1} or folder path {2} is empty:", folderName, id, folderPath));
                return fileTree;
            }

            //add folder

            JQXItemInfoReuseBaseline fileModel = new JQXItemInfoReuseBaseline()
            {
                id = id,
                text = folderName,
                parentid = parentId,
                value = "IsFolder",
                isFolder = true,
                componentName = componentName,
                fileType = ""
            };
            // The folder's id becomes the parentid of every file item added below, which nests the
            // files under this folder.
            fileTree.Add(fileModel);

            //add items
            JQXItemInfoReuseBaseline fileModelObj = null;
            if (xmlFiles != null && xmlFiles.Count > 0)
            {
                List<string> matchingFiles = new List<string>();
                // fileTypes stays empty when no component is given. Every file item of this call
                // gets the same value.
                string fileTypes = "";
                if (!string.IsNullOrEmpty(componentName))
                {
                    fileTypes = UIUtility.GetFileTypesByComponent(componentName);
                }
                // The path match uses string.Contains, which is ordinal and case-sensitive, so
                // files in deeper subfolders of folderPath are listed too. The ".xml" comparison
                // is also case-sensitive: "Report.xml" is listed and "Report.XML" is not.
                matchingFiles = xmlFiles.FindAll(x => x.Contains(folderPath) && Path.HasExtension(x) && Path.GetExtension(x).Equals(".xml"));
                if (matchingFiles != null && matchingFiles.Count > 0)
                {
                    foreach (string file in matchingFiles)
                    {
                        string fileName = Path.GetFileNameWithoutExtension(file);

                        fileModelObj = new JQXItemInfoReuseBaseline();
                        // The full path serves as the item id and the name without extension as
                        // its label. For example, "C:\ws\Reports\Sales.xml" gets the id
                        // "C:\ws\Reports\Sales.xml" and the text "Sales".
                        fileModelObj.id = file;
                        fileModelObj.text = fileName;
                        fileModelObj.parentid = id;
                        fileModelObj.value = "IsFile";
                        fileModelObj.isFolder = false;
                        fileModelObj.componentName = componentName;
                        fileModelObj.fileType = fileTypes;
                        fileTree.Add(fileModelObj);
                    }
                }
            }
            return fileTree;
        }

        /// <summary>
        /// check file already exists in the folder or not
        /// </summary>
        /// <param name="xmlFiles"></param>
        /// <param name="currentFilePath"></param>
        bool DoesConfigurationFileAlreadyExist(List<string> xmlFiles, string currentFilePath)
        {
            // Only bare file names are compared, with folder and extension removed, using ordinal
            // case-sensitive equality. "C:\a\Sales.xml" and "D:\b\Sales.json" count as the same
            // file, but "sales" and "Sales" do not.
            bool isFileExists = false;

            string currentFileName = Path.GetFileNameWithoutExtension(currentFilePath);

            // A null list yields false. So does a null or empty currentFilePath, because the check
            // below then skips the loop.
            if (xmlFiles == null) return isFileExists;

            if (!string.IsNullOrEmpty(currentFileName))
            {
                for (int i = 0; i < xmlFiles.Count; i++)
                {
                    string fileName = Path.GetFileNameWithoutExtension(xmlFiles[i]);
                    if (currentFileName.Equals(fileName))
                    {
                        isFileExists = true;
                        // The loop stops at the first match, because one match is enough to
                        // answer.
                        break;
                    }
                }
            }
            return isFileExists;
        }

        /// <summary>
        /// This action accepts only POST. It expects fileName in the encrypted, base64url-encoded
        /// form that CreateSmartReportConfigFile returns.
        /// </summary>
        [HttpPost]
        public JsonResult ReadSmartReportConfigFile(string fileName, string componentName)
        {
            DebugLogger.LogDebug("CommonController.ReadSmartReportConfigFile : Start");

            // The session check runs before any decoding. Its response has a different shape:
            // success carries the message text and data is true.
            if (!sessionValidate())
            {

                return Json(new
                {
                    data = true,
                    success = "Session is not found. You are attempting to access the requested endpoint without authentication or an active session.",
                    fileContent = new object()
                });
            }

            #region Input Data decrypt and decode
            // Decoding has to come before decryption, and the decryption parameters must match
            // those CreateSmartReportConfigFile uses to encrypt, or the path does not come back
            // intact.
            fileName = CommonUtility.DecryptString(FromBase64UrlDecode(fileName),
                 "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "MD5", 3, "IV_PLACEHOLDER16", 256);
            #endregion

            //Track AI event
            MvcApplication.AppInsights.TrackEvent("ReadSmartReport",
                    new Dictionary<string, string>() { { "Module", componentName} }, null);
        
            #region SmartReport Config Reading Logic
            // success starts true and each check below can only clear it. statusMessage ends up
            // holding the text of the last failed check.
            bool success = true;
            string statusMessage = "unable to read file.";
            // Reporting is only the initial value. It is replaced by the parsed component type
            // before the file is read.
            FileType fileType = FileType.Reporting;
            string jsonFileContent = string.Empty;
            // The else-if means an empty file name is reported even when the module name is also
            // empty.
            if (string.IsNullOrEmpty(fileName))
            {
                statusMessage = "file name is empty";
                success = false;
            }
            else if (string.IsNullOrEmpty(componentName))
            {
                statusMessage = "module name is empty";
                success = false;
            }
            if (success)
            {
                // All three checks below run even after one has failed, and each failure
                // overwrites the message. The full path is resolved and forward slashes are turned
                // into backslashes, so the prefix test compares both sides in the same form.
                try
                {
                    // Validate file path to prevent path traversal attacks
                    string fullPath = Path.GetFullPath(fileName).Replace("/", "\\");
                    // The allowed root is the workspace folder combined with the template folder
                    // constant, resolved the same way as the requested path.
                    string smartReportTemplateFolder = Path.GetFullPath(Path.Combine(CommonUtility.WorkspaceFolder, CONST_SMART_REPORT_TEMPLATE_FOLDER)).Replace("/", "\\");
                    
                    // Check if the requested file is within the allowed directory
                    if (!IsPathInsideFolder(fullPath, smartReportTemplateFolder))
                    {
                        statusMessage = "Access denied. Invalid file path.";
                        success = false;
                        DebugLogger.LogDebug($"ReadSmartReportConfigFile : Invalid path access attempt - {fileName}");
                    }
                    
                    // Validate file extension
                    string extension = Path.GetExtension(fullPath);
                    // The extension comparison ignores case, so ".xml" and ".XML" are both
                    // accepted.
                    if (!".xml".Equals(extension, StringComparison.OrdinalIgnoreCase))
                    {
                        statusMessage = "Access denied. Invalid file type.";
                        success = false;
                        DebugLogger.LogDebug($"ReadSmartReportConfigFile : Invalid file type access attempt - {extension}");
                    }
                    
                    // Additional security: Check for directory traversal patterns
                    if (fullPath.Contains(".."))
                    {
                        statusMessage = "Access denied. Invalid path.";
                        success = false;
                        DebugLogger.LogDebug($"ReadSmartReportConfigFile : Directory traversal attempt detected - {fileName}");
                    }
                }
                catch (Exception pathEx)
                {
                    // Path.GetFullPath throws on illegal characters or unsupported path formats.
                    // Such errors land here and become a generic path failure.
                    statusMessage = "Invalid file path";
                    success = false;
                    DebugLogger.LogDebug($"ReadSmartReportConfigFile : Path validation error - {pathEx.Message}");
                }
            }
            string fileTypeName = string.Empty;
            if (success)
            {
                // The component name is mapped to a file type name. An empty result means the
                // component is not known.
                fileTypeName = UIUtility.GetFileTypesByComponent(componentName);
                if (string.IsNullOrEmpty(fileTypeName))
                {
                    statusMessage = "module name is not valid";
                    success = false;
                }
                else
                {
                    try
                    {
                        // Enum.Parse is case-sensitive and throws when no member matches. That
                        // failure is reported with the same message as an unknown component.
                        fileType = (FileType)Enum.Parse(typeof(FileType), fileTypeName);
                    }
                    catch (Exception)
                    {
                        statusMessage = "module name is not valid";
                        success = false;
                    }
                }
            }
            if (success)
            {
                try
                {
                    // Result blocks this request until the service answers. The helper catches and
                    // logs its own errors and then returns an empty string, which is passed on
                    // here as fileContent.
                    jsonFileContent = ReadSmartReportConfigurationFileFromServer(fileName, fileType).Result;
                }
                catch (Exception ex)
                {
                    statusMessage = "Error reading file content";
                    success = false;
                    DebugLogger.LogDebug($"ReadSmartReportConfigFile : Error reading file - {ex.Message}");
                }
            }

            #endregion

            #region Return Logic Statements
            // The response's success field holds the negation of the local flag, so it is false
            // after a successful read and true after any failed check.
            JsonResult rslt = Json(new
            {
                data = statusMessage,
                success = !success,
                fileContent = jsonFileContent
            });
            #endregion
            
            DebugLogger.LogDebug("CommonController.ReadSmartReportConfigFile : End");
            return rslt;
        }

        /// <summary>
        /// Encoding the string using Base64Url encoding. Performs URL and strict Base64 encode. 
        /// URL-safe Base64 encoding of input parameter and encode '/', '+', '='.
        /// Pass url safe base64 string.
        /// </summary>
        public static string ToBase64UrlEncode(string input)
        {
            // Null or empty input yields null, not an empty string.
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            // Base64url encoded strings are safe to pass in URLs, so
            // we encode the bytes using Base64url encoding before
            // passing them to the file path.

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(input))
                .Replace('+', '-')
                .Replace('/', '_')
                .TrimEnd('=');
        }

        /// <summary>
        /// Returns the decoded string of url safe base64 encoding string.
        /// </summary>
        public static string FromBase64UrlDecode(string input)
        {
            // Null or empty input yields null, which the decryption step then receives.
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            // Add replaced characters and padding which are trimmed in the encoding method.
            var output = input.Replace('-', '+').Replace('_', '/');
            // Base64 text must be a multiple of four characters long, so the padding that the
            // encoder trimmed is restored. For example, "YQ" has length 2 and becomes "YQ==",
            // which decodes to "a". A remainder of 1 can never come from whole bytes, so that case
            // is rejected.
            switch (output.Length % 4)
            {
                case 2: 
                    output += "=="; 
                    break;
                case 3: 
                    output += "="; 
                    break;
                case 1:
                    throw new FormatException("Invalid Base64Url string");
            }

            // Characters outside the Base64 alphabet make FromBase64String throw a
            // FormatException.
            var bytes = Convert.FromBase64String(output);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// create new smart report configuration file
        /// </summary>
        /// <param name="fileContent"></param>
        [HttpPost]
        public JsonResult CreateSmartReportConfigFile(string fileName, string componentName, string fileContent)
        {
            // fileName here is a plain name, not an encrypted path, so no decryption step precedes
            // the checks.
            DebugLogger.LogDebug("CommonController.CreateSmartReportConfigFile : Start");

            // The event is tracked before the session check, so requests without a session are
            // counted too.
            MvcApplication.AppInsights.TrackEvent("CreateSmartReport",
                    new Dictionary<string, string>() { { "Module", componentName} }, null);

            bool success = true;
            string statusMessage = "unable to create file.";
            string savedFilePath = string.Empty;
            // The session is judged only by whether UserName is empty. The response then puts the
            // message in success and false in data.
            if (string.IsNullOrEmpty(UserName))
            {
                return Json(new
                {
                    data = false,
                    success = "Session is not found. You are attempting to access the requested endpoint without authentication or an active session."
                });
            }
            // The checks run in this order, and the first empty value found decides the message.
            if (string.IsNullOrEmpty(fileName))
            {
                statusMessage = "file name is empty";
                success = false;
            }
            else if (string.IsNullOrEmpty(componentName))
            {
                statusMessage = "module name is empty";
                success = false;
            }
            else if (string.IsNullOrEmpty(fileContent))
            {
                statusMessage = "file content is empty";
                success = false;
            }

            // Validate file path to prevent path traversal attacks
            if (success)
            {
                try
                {
                    // Validate file extension
                    string extension = Path.GetExtension(fileName);
                    // Only the extension of the name as given is tested here. The name is not
                    // resolved against the template folder.
                    if (!".xml".Equals(extension, StringComparison.OrdinalIgnoreCase))
                    {
                        statusMessage = "Access denied. Invalid file type.";
                        success = false;
                        DebugLogger.LogDebug($"CreateSmartReportConfigFile : Invalid file type access attempt - {extension}");
                    }
                    
                    // Additional security: Check for directory traversal patterns
                    if (fileName.Contains(".."))
                    {
                        statusMessage = "Access denied. Invalid path.";
                        success = false;
                        DebugLogger.LogDebug($"CreateSmartReportConfigFile : Directory traversal attempt detected - {fileName}");
                    }
                }
                catch (Exception pathEx)
                {
                    statusMessage = "Invalid file path";
                    success = false;
                    DebugLogger.LogDebug($"CreateSmartReportConfigFile : Path validation error - {pathEx.Message}");
                }
            }
            string fileTypeName = string.Empty;
            if (success)
            {
                fileTypeName = UIUtility.GetFileTypesByComponent(componentName);
                if (string.IsNullOrEmpty(fileTypeName))
                {
                    statusMessage = "module name is not valid";
                    success = false;
                }
                else
                {
                    try
                    {
                        // The parsed value is used only to confirm that the type name is valid.
                        // The name string is what gets sent to the service.
                        FileType fileType = (FileType)Enum.Parse(typeof(FileType), fileTypeName);
                    }
                    catch (Exception)
                    {
                        statusMessage = "module name is not valid";
                        success = false;
                    }
                }
            }
            if (success)
            {
                try
                {
                    // The helper returns an empty string on any failure it catches, and that case
                    // is reported as a creation error here.
                    savedFilePath = CreateSmartReportConfigFileOnServer(fileName, fileTypeName, fileContent).Result;
                    if (string.IsNullOrEmpty(savedFilePath))
                    {
                        statusMessage = "Error creating file";
                        success = false;
                    }
                }
                catch (Exception ex)
                {
                    statusMessage = "Error creating file";
                    success = false;
                    DebugLogger.LogDebug($"CreateSmartReportConfigFile : Error creating file - {ex.Message}");
                }
            }

            // Encrypt and encode file name
            savedFilePath = ToBase64UrlEncode(CommonUtility.EncryptString(savedFilePath, "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "MD5", 3, "IV_PLACEHOLDER16", 256));

            // The saved path is encrypted and base64url-encoded even when creation failed. This is
            // the form that the read and update actions decode. success is negated as in the other
            // actions.
            JsonResult rslt = Json(new
            {
                data = statusMessage,
                success = !success,
                filePath = savedFilePath
            });

            DebugLogger.LogDebug("CommonController.CreateSmartReportConfigFile : End");
            return rslt;
        }

        /// <summary>
        /// update smart report configuration file
        /// </summary>
        /// <param name="fileContent"></param>
        public JsonResult UpdateSmartReportConfigFile(string fullFileName, string fileContent)
        {
            // This action has no HttpPost attribute. fullFileName is decoded and decrypted before
            // the session check, so a malformed value can throw before any validation runs.
            DebugLogger.LogDebug("CommonController.UpdateSmartReportConfigFile : Start");

            // Decrypt and decode file name
            fullFileName = CommonUtility.DecryptString(FromBase64UrlDecode(fullFileName),
                 "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "MD5", 3, "IV_PLACEHOLDER16", 256);

            // Same flag pattern as the read action: every check can only clear success, and the
            // last failure sets the message.
            bool success = true;
            string statusMessage = "unable to update file.";
            string savedFilePath = string.Empty;
            if (string.IsNullOrEmpty(UserName))
            {
                return Json(new
                {
                    data = false,
                    success = "Session is not found. You are attempting to access the requested endpoint without authentication or an active session."
                });
            }
            // An empty value after decryption is reported as an empty file name.
            if (string.IsNullOrEmpty(fullFileName))
            {
                statusMessage = "file name is empty";
                success = false;
            }
            else if (string.IsNullOrEmpty(fileContent))
            {
                statusMessage = "file content is empty";
                success = false;
            }
            
            // Validate file path to prevent path traversal attacks
            if (success)
            {
                // These are the same three path checks as in ReadSmartReportConfigFile: the path
                // must resolve under the template folder, have an .xml extension and contain no
                // "..".
                try
                {
                    // Validate file path to prevent path traversal attacks
                    string fullPath = Path.GetFullPath(fullFileName).Replace("/", "\\");
                    string smartReportTemplateFolder = Path.GetFullPath(Path.Combine(CommonUtility.WorkspaceFolder, CONST_SMART_REPORT_TEMPLATE_FOLDER)).Replace("/", "\\");
                    
                    // Check if the requested file is within the allowed directory
                    if (!IsPathInsideFolder(fullPath, smartReportTemplateFolder))
                    {
                        statusMessage = "Access denied. Invalid file path.";
                        success = false;
                        DebugLogger.LogDebug($"UpdateSmartReportConfigFile : Invalid path access attempt - {fullFileName}");
                    }
                    
                    // Validate file extension
                    string extension = Path.GetExtension(fullPath);
                    if (!".xml".Equals(extension, StringComparison.OrdinalIgnoreCase))
                    {
                        statusMessage = "Access denied. Invalid file type.";
                        success = false;
                        DebugLogger.LogDebug($"UpdateSmartReportConfigFile : Invalid file type access attempt - {extension}");
                    }
                    
                    // Additional security: Check for directory traversal patterns
                    if (fullPath.Contains(".."))
                    {
                        statusMessage = "Access denied. Invalid path.";
                        success = false;
                        DebugLogger.LogDebug($"UpdateSmartReportConfigFile : Directory traversal attempt detected - {fullFileName}");
                    }
                }
                catch (Exception pathEx)
                {
                    statusMessage = "Invalid file path";
                    success = false;
                    DebugLogger.LogDebug($"UpdateSmartReportConfigFile : Path validation error - {pathEx.Message}");
                }
            }
            if (success)
            {
                try
                {
                    // The helper returns the saved path, or an empty string if the service call
                    // failed.
                    savedFilePath = UpdateSmartReportConfigFileOnServer(fullFileName, fileContent).Result;
                    if (string.IsNullOrEmpty(savedFilePath))
                    {
                        statusMessage = "Error updating file";
                        success = false;
                    }
                }
                catch (Exception ex)
                {
                    statusMessage = "Error updating file content";
                    success = false;
                    DebugLogger.LogDebug($"UpdateSmartReportConfigFile : Error updating file - {ex.Message}");
                }
            }

            // Unlike the create action, filePath is returned here exactly as the service sent it,
            // without encryption.
            JsonResult rslt = Json(new
            {
                data = statusMessage,
                success = !success,
                filePath = savedFilePath
            });

            DebugLogger.LogDebug("CommonController.UpdateSmartReportConfigFile : End");
            return rslt;
        }

        private async Task<string> UpdateSmartReportConfigFileOnServer(string fullFilePath, string fileContent)
        {
            DebugLogger.LogDebug("CommonController.UpdateSmartReportConfigFileOnServer : Start");
            string savedFilePath = string.Empty;
            // The whole path is URL-encoded into one query value, so its backslashes and colon
            // survive the query string.
            string fileName = HttpUtility.UrlEncode(fullFilePath);
            string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
            // The request URI is absolute. BaseAddress, set below, therefore does not change the
            // target.
            Uri RequestURI = new Uri(string.Format("{0}{1}/report/UpdateSmartReportConfigurationFile?fullFileName={2}", serviceAddress, SERVICE_COMMON_PATH, fileName));
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/octet-stream"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // The 20-minute timeout allows for slow writes on the service side.
                    client.Timeout = new TimeSpan(0, 20, 0);
                    // PostAsJsonAsync sends fileContent serialized as a JSON string, and Result
                    // blocks until the response arrives.
                    HttpResponseMessage response = client.PostAsJsonAsync(RequestURI, fileContent).Result;
                    
                    if (response.IsSuccessStatusCode)
                    {
                        // The body is read as a JSON string and holds the saved path.
                        savedFilePath = await response.Content.ReadAsAsync<string>();
                        if (string.IsNullOrEmpty(savedFilePath))
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                    else
                    {
                        // On an error status, the body is parsed into the shared
                        // mLastExceptionDetails field. If nothing is parsed,
                        // EnsureSuccessStatusCode throws, and the catch blocks below log that
                        // exception.
                        mLastExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionDetails == null)
                            response.EnsureSuccessStatusCode();
                        else
                            DebugLogger.LogError(mLastExceptionDetails.Details);
                    }
                }
            }
            catch (AggregateException aEx)
            {
                // A failure inside Result arrives wrapped in an AggregateException. Its inner
                // exception is logged instead, because that one carries the real cause.
                DebugLogger.LogError(aEx.InnerException != null ? aEx.InnerException : aEx);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("CommonController.UpdateSmartReportConfigFileOnServer : End");
            // The result is an empty string whenever the call or the parsing failed.
            return savedFilePath;
        }

        /// <summary>
        /// Records which CSS entries of the cached configuration the given XML file depends on.
        /// When classNames is supplied, the file is linked only to entries whose internal classes
        /// cover every listed name.
        /// </summary>
        public JsonResult UpdateSmartReportConfigCssDetailedInfoCache(string filePath, bool isNewFile, List<string> classNames)
        {
            DebugLogger.LogDebug("CommonController.UpdateSmartReportConfigCssDetailedInfoCache(): Start");
            bool isSuccess = true;
            // An empty path makes the response's success field true, because the flag is negated
            // as in the other actions.
            if (string.IsNullOrEmpty(filePath))
            {
                isSuccess = false;
            }
            else
            {
                // When the cache is null or has no CSS entries, nothing is changed and isSuccess
                // stays true.
                SmartReportConfiguration smartReportConfigurationInfo = CachedSmartReportConfigurationInfo;
                if (smartReportConfigurationInfo != null 
                    && smartReportConfigurationInfo.CssFilesDependantInfo != null 
                    && smartReportConfigurationInfo.CssFilesDependantInfo.Count > 0)
                {
                    // For an existing file, old links are removed first, so entries that no longer
                    // match do not keep it. The removal matches by substring, so any stored path
                    // containing filePath is dropped.
                    if (!isNewFile)
                    {
                        List<SmartReportCssDependantInfo> smartReportCssDependantInfoColl = smartReportConfigurationInfo.CssFilesDependantInfo.FindAll(x => x.XmlDependantFiles != null && x.XmlDependantFiles.Count > 0 && x.XmlDependantFiles.Contains(filePath));
                        if (smartReportCssDependantInfoColl != null && smartReportCssDependantInfoColl.Count > 0)
                        {
                            foreach (SmartReportCssDependantInfo sr in smartReportCssDependantInfoColl)
                            {
                                sr.XmlDependantFiles.RemoveAll(x => x.Contains(filePath));
                            }
                        }
                    }
                  

                    // With no class names, the file is linked to every CSS entry. Contains
                    // prevents the same path being added twice.
                    if (classNames == null || classNames.Count < 1)
                    {
                        smartReportConfigurationInfo.CssFilesDependantInfo.ForEach(x =>
                        {
                            if (x.XmlDependantFiles == null)
                            {
                                x.XmlDependantFiles = new List<string>();
                            }
                            if (!x.XmlDependantFiles.Contains(filePath))
                            {
                                x.XmlDependantFiles.Add(filePath);
                            }
                        });
                    }
                    else
                    {
                        SmartReportCssDependantInfo smartReportCssDependantInfo = null;
                        for (int i = 0; i < smartReportConfigurationInfo.CssFilesDependantInfo.Count; i++)
                        {
                            smartReportCssDependantInfo = smartReportConfigurationInfo.CssFilesDependantInfo[i];
                            if (smartReportCssDependantInfo != null && smartReportCssDependantInfo.InternalClasses != null && smartReportCssDependantInfo.InternalClasses.Count > 0)
                            {
                                // Except lists the requested names missing from this entry,
                                // ignoring case. For classNames {"Title","grid"} and internal
                                // classes {"title","GRID","footer"}, the result is empty and the
                                // file is linked. For internal classes {"title"}, the result is
                                // {"grid"} and the entry is skipped. Entries without internal
                                // classes are never linked.
                                var exceptCollection = classNames.Except(smartReportCssDependantInfo.InternalClasses, StringComparer.OrdinalIgnoreCase);
                                if (exceptCollection != null && !exceptCollection.Any())
                                {
                                    if (smartReportCssDependantInfo.XmlDependantFiles == null)
                                    {
                                        smartReportCssDependantInfo.XmlDependantFiles = new List<string>();
                                    }
                                    if (!smartReportCssDependantInfo.XmlDependantFiles.Contains(filePath))
                                    {
                                        smartReportCssDependantInfo.XmlDependantFiles.Add(filePath);
                                    }

                                }
                            }
                        }
                    }
                    // The changed object is assigned back to the cached property. The entries
                    // themselves were already modified in place.
                    CachedSmartReportConfigurationInfo = smartReportConfigurationInfo;
                    isSuccess = true;
                }
            }
            JsonResult rslt = Json(new
            {
                success = !isSuccess,
            });
            DebugLogger.LogDebug("CommonController.UpdateSmartReportConfigCssDetailedInfoCache(): End");
            return rslt;
        }

        /// <summary>
        /// dynamic field filter generation
        /// </summary>
        /// <param name="containerId"></param>
        /// <param name="componentName"></param>
        public ActionResult FieldFilterPlugin(string containerId, string componentName )
        {
            // componentName is not used. Only the container id reaches the view, through
            // ViewBag.parentContainer.
            DebugLogger.LogDebug("CommonController.FieldFilterPlugin(): Start");
            ViewBag.parentContainer = containerId;
            DebugLogger.LogDebug("CommonController.FieldFilterPlugin(): End");
            return PartialView("");
        }

        /// <summary>
        /// dynamic table caption generation
        /// </summary>
        /// <param name="containerId"></param>
        /// <param name="componentName"></param>
        public ActionResult TableCaptionPlugin(string containerId, string componentName)
        {
            // As in FieldFilterPlugin, componentName is not used and only the container id is
            // passed to the view.
            DebugLogger.LogDebug("CommonController.TableCaptionPlugin(): Start");
            ViewBag.parentContainer = containerId;
            DebugLogger.LogDebug("CommonController.TableCaptionPlugin(): End");
            return PartialView("");
        }

        /// <summary>
        /// Both arguments must already use backslashes, as the callers ensure.
        /// </summary>
        private static bool IsPathInsideFolder(string fullPath, string folder)
        {
            // A trailing separator is appended so that a sibling folder with a longer name does
            // not pass. For example, with folder "C:\ws\Tmpl", the path "C:\ws\Tmpl2\a.xml" fails,
            // while "C:\ws\Tmpl\a.xml" passes. The comparison ignores case.
            string folderWithSeparator = folder.EndsWith("\\") ? folder : folder + "\\";
            return fullPath.StartsWith(folderWithSeparator, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns each element HTML-decoded, so "&amp;lt;b&amp;gt;" becomes "&lt;b&gt;".
        /// </summary>
        private string[] GetHtmlDecodedStrings(string[] array)
        {
            DebugLogger.LogStart("CommonController", "GetHtmlDecodedStrings");
            string[] decodeArray = null;
            try
            {
                if (array == null || array.Length == 0)
                {
                    // A null or empty input yields a one-element array containing "empty" rather
                    // than an empty array.
                    return new string[] { "empty" };
                }
                decodeArray = new string[array.Length];

                for (int i = 0; i < array.Length; i++)
                {
                    decodeArray[i] = HttpUtility.HtmlDecode(array[i]);
                }
            }
            catch (Exception ex)
            {
                // After an exception, the array is returned as far as it was filled. It is null if
                // the failure came before allocation.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("CommonController", "GetHtmlDecodedStrings");
            return decodeArray;
        }

        /// <summary>
        /// componentName is a FileType value and appears in the query under its enum name.
        /// </summary>
        private async Task<string> ReadSmartReportConfigurationFileFromServer(string fileName, FileType componentName)
        {
            DebugLogger.LogDebug("CommonController.OpenSmartReportConfigFileFromServer : Start");
            string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
            string fileUrl = string.Format("{0}{1}/report/readSmartReportConfigurationFile?fileName={2}&module={3}", serviceAddress, SERVICE_COMMON_PATH, fileName, componentName);
            Uri RequestURI = new Uri(fileUrl);
            string result = string.Empty;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 20, 0);
                    // The GET blocks through Result. A non-success status makes
                    // EnsureSuccessStatusCode throw, and the catch blocks below log that, leaving
                    // result empty.
                    HttpResponseMessage response = client.GetAsync(fileUrl).Result;
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        // The body is read as a JSON string, which is the file content handed back
                        // to ReadSmartReportConfigFile.
                        result = response.Content.ReadAsAsync<string>().Result;
                    }
                }
            }
            catch (AggregateException aEx)
            {
                DebugLogger.LogError(aEx.InnerException != null ? aEx.InnerException : aEx);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("CommonController.ReadSmartReportConfigurationFileFromServer : End");
            return result;
        }

        /// <summary>
        /// componentName here is the file type name string the caller already validated, and it is
        /// inserted into the query as given.
        /// </summary>
        private async Task<string> CreateSmartReportConfigFileOnServer(string fileName, string componentName, string fileContent)
        {
            DebugLogger.LogDebug("CommonController.CreateSmartReportConfigFileOnServer : Start");
            string savedFilePath = string.Empty;
            string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
            // Only the file name is URL-encoded, so reserved characters in it do not break the
            // query.
            string encondedFileName = HttpUtility.UrlEncode(fileName);
            Uri RequestURI = new Uri(string.Format("{0}{1}/report/createSmartReportConfigurationFile?fileName={2}&module={3}",
                serviceAddress, SERVICE_COMMON_PATH, encondedFileName, componentName));
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/octet-stream"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 20, 0);
                    HttpResponseMessage response = client.PostAsJsonAsync(RequestURI, fileContent).Result;
                    // Any non-success status throws. The exception is logged below and the method
                    // returns an empty string.
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        savedFilePath = await response.Content.ReadAsAsync<string>();
                    }
                }
            }
            catch (AggregateException aEx)
            {
                DebugLogger.LogError(aEx.InnerException != null ? aEx.InnerException : aEx);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("CommonController.CreateSmartReportConfigFileOnServer : End");
            return savedFilePath;
        }

        /// <summary>
        /// Convert posted file to Base64 format
        /// </summary>
        /// <param name="myFile"></param>
        private string ConvertFiletoBase64(HttpPostedFileBase myFile)
        {
            // Reads the whole upload into memory and encodes it, so the three bytes "abc" become
            // "YWJj".
            DebugLogger.LogDebug("CommonController.ConvertFiletoBase64(): Start");
            string base64 = string.Empty;
            try
            {
                var fileSize = myFile.ContentLength;
                byte[] byteArray = new byte[fileSize];
                myFile.InputStream.Read(byteArray, 0, fileSize);
                base64 = Convert.ToBase64String(byteArray);
            }
            catch (Exception ex)
            {
                // Any failure, including a null file, is logged, and the method returns an empty
                // string.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("CommonController.ConvertFiletoBase64(): End");
            return base64;
        }

        /// <summary>
        /// Renders the user stories partial view for a container and records a telemetry event
        /// tagged with the module name.
        /// </summary>
        public ActionResult UserStories(string containerId, string componentName)
        {
            DebugLogger.LogDebug("CommonController.UserStories(): Start");
            //Track AI event
            MvcApplication.AppInsights.TrackEvent("Render UserStories Tab",
                    new Dictionary<string, string>() { { "Module", componentName} }, null);

            // The view reads the container id from ViewBag.ControlId.
            ViewBag.ControlId = containerId;
            DebugLogger.LogDebug("CommonController.UserStories(): End");
            return PartialView("UserStories");
        }
        #endregion
    }
}
