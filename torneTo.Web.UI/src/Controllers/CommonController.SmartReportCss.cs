using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Reflection;
using System.IO;
using torneTo.Web.UI.Models;
using torneTo.Web.Common;
using Newtonsoft.Json;

namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    {
        #region Public Functions

        /// <summary>
        /// Returns the CSS configuration for a component. Paths are replaced with encrypted tokens
        /// before it is returned. The same object is also stored in
        /// CachedSmartReportConfigurationInfo, which getSmartReportXmlFileSpecificCssDetailedInfo
        /// reads later.
        /// </summary>
        [HttpPost]
        public JsonResult GetSmartReportCssDetailInfo(string component)
        {
            DebugLogger.LogDebug("CommonController.GetSmartReportCssDetailInfo(): Start");

            // Result
            SmartReportConfiguration resultSmartReportConfiguration = null;
            var result = true;
            string configurationData = "{}";


            // The session is checked before any work is done.
            if (!sessionValidate())
            {
                // The error shape (error, message) differs from the normal response (data, result,
                // errorMessage). Clients need to check both.
                return Json(new { error = true, message = "Session is not found. You are attempting to access the requested endpoint without authentication or an active session.", data = new object() });
            }

            if (string.IsNullOrEmpty(component))
            {
                result = false;
            }

            try
            {
                // When the component maps to no file type, the response keeps data "{}" with
                // result true.
                string itemType = UIUtility.GetFileTypesByComponent(component);
                if (!string.IsNullOrEmpty(itemType))
                {
                    // Get the FileType enum for the item type
                    FileType fileType = (FileType)Enum.Parse(typeof(FileType), itemType);

                    // Get the configuration information
                    resultSmartReportConfiguration = GetReportConfigurationData(fileType, ConfigurationItem.Css).Result;

                    // Encrypt the dependent paths to ensure they are not exposed in the front-end (JavaScript console)
                    // and to give us full control over which paths are shared with the end user
                    EncryptSmartReportPaths(resultSmartReportConfiguration);

                    // Set the field variable
                    CachedSmartReportConfigurationInfo = resultSmartReportConfiguration;

                    // A null configuration leaves data as "{}".
                    if (resultSmartReportConfiguration != null)
                    {
                        configurationData = CommonUtility.Serialize<SmartReportConfiguration>(resultSmartReportConfiguration);
                    }
                }
            }
            catch (Exception exception)
            {
                result = false;
                DebugLogger.LogError(exception);
            }
            JsonResult objData = Json(new { data = configurationData, result = result, errorMessage = "" }, JsonRequestBehavior.AllowGet);

            DebugLogger.LogDebug("CommonController.GetSmartReportCssDetailInfo(): End");

            return objData;
        }

        /// <summary>
        /// Encrypts the dependent paths in the report configuration to ensure they are not exposed in the front-end (JavaScript console)
        /// </summary>
        /// <param name="reportConfiguration">The report configuration to encrypt</param>
        private void EncryptSmartReportPaths(SmartReportConfiguration reportConfiguration)
        {
            // When CssFilesDependantInfo is null, nothing is changed, including CssFiles.
            if (reportConfiguration?.CssFilesDependantInfo == null) return;

            // Get the property using reflection
            PropertyInfo fullFilePathProperty = typeof(SmartReportCssDependantInfo).GetProperty("FullFilePath", 
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // The property is looked up by name string, so renaming FullFilePath makes this throw.
            // The caller's catch then reports result false with data "{}".
            if (fullFilePathProperty == null) throw new InvalidOperationException("Unable to find 'FullFilePath' property.");

            // Encrypt CSS file paths
            if (reportConfiguration.CssFiles != null && reportConfiguration.CssFiles.Count > 0)
            {
                // Entries are replaced in place by index. Blank entries are skipped and left as
                // they are.
                for (int index = 0; index < reportConfiguration.CssFiles.Count; index++)
                {
                    string cssFile = reportConfiguration.CssFiles[index];
                    if (string.IsNullOrWhiteSpace(cssFile)) continue;

                    // Sanitize the file name to ensure no directory browsing is possible
                    string sanitizedCssFile = CommonUtility.EncryptString(cssFile,
                      "<passphrase>",
                      "<salt>",
                      "MD5",
                      3,
                      "<initial-vector>",
                      256);

                    // Encode the file path using Base64 URL encoding to ensure it is URL-safe
                    string encodedFileName = ToBase64UrlEncode(sanitizedCssFile);

                    // Encrypt the file path to ensure it is not exposed in the front-end
                    reportConfiguration.CssFiles[index] = encodedFileName;
                }
            }

            // Encrypt the dependent paths in each CSS file info
            foreach (SmartReportCssDependantInfo dependantInfo in reportConfiguration.CssFilesDependantInfo)
            {
                // Encrypt the file full path
                if (!string.IsNullOrWhiteSpace(dependantInfo.FullFilePath))
                {
                    // Sanitize the file name to ensure no directory browsing is possible
                    string sanitizedFilePath = CommonUtility.EncryptString(dependantInfo.FullFilePath,
                      "<passphrase>",
                      "<salt>",
                      "MD5",
                      3,
                      "<initial-vector>",
                      256);
                    // Encode the file path using Base64 URL encoding to ensure it is URL-safe
                    string encodedFilePath = ToBase64UrlEncode(sanitizedFilePath);

                    // Set the property value using reflection
                    fullFilePathProperty.SetValue(dependantInfo, encodedFilePath);

                }

                // XmlDependantFiles go through the same encrypt-then-encode step as CssFiles.
                // Whatever token the client receives here is matched as-is against the cache
                // later.
                if (dependantInfo.XmlDependantFiles != null && dependantInfo.XmlDependantFiles.Count > 0)
                {
                    for (int index = 0; index < dependantInfo.XmlDependantFiles.Count; index++)
                    {
                        string xmlDependantFile = dependantInfo.XmlDependantFiles[index];
                        if (string.IsNullOrWhiteSpace(xmlDependantFile)) continue;

                        // Sanitize the file name to ensure no directory browsing is possible
                        string sanitizedXmlDependantFile = CommonUtility.EncryptString(xmlDependantFile,
                          "<passphrase>",
                          "<salt>",
                          "MD5",
                          3,
                          "<initial-vector>",
                          256);

                        // Encode the file path using Base64 URL encoding to ensure it is URL-safe
                        string encodedFileName = ToBase64UrlEncode(sanitizedXmlDependantFile);

                        // Encrypt the file path to ensure it is not exposed in the front-end
                        dependantInfo.XmlDependantFiles[index] = encodedFileName;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the specific css detailed info and default css info if the css not found for the xml file. 
        /// </summary>
        /// <param name="component">The component.</param>
        /// <param name="xmlFilePath">The encrypted xml file path.</param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult getSmartReportXmlFileSpecificCssDetailedInfo(string component, string xmlFilePath)
        {
            // Keep the client's encoded value. The fallback lookup below compares it against the
            // cached entries, which hold encoded paths.
            string encodedSXMFilePath = xmlFilePath;
            xmlFilePath = CommonUtility.DecryptString(FromBase64UrlDecode(xmlFilePath),
                                                      "<passphrase>",
                                                      "<salt>",
                                                      "MD5",
                                                      3,
                                                      "<initial-vector>",
                                                      256);
            DebugLogger.LogDebug("CommonController.getSmartReportXmlFileSpecificCssDetailedInfo(): Start");

            // Context
            SmartReportConfiguration cachedSmartReportConfigurationInfo = CachedSmartReportConfigurationInfo;

            // Result
            List<SmartReportCssDependantInfo> resultSmartReportCssDependantInfo = null;
            var result = true;
            string errorMessage = "";
            string configurationData = "{}";

            #region Validate xmlFilePath

            try
            {
                // Separators are normalized to backslashes so both paths compare in the same form.
                string fullPath = Path.GetFullPath(xmlFilePath).Replace("/", "\\");
                string allowedBasePath = Path.GetFullPath(Path.Combine(CommonUtility.WorkspaceFolder, CONST_SMART_REPORT_TEMPLATE_FOLDER)).Replace("/", "\\");

                // Validate if the file path is within the allowed SmartReport Templates directory
                if (!fullPath.Contains(allowedBasePath))
                {
                    DebugLogger.LogDebug("getSmartReportXmlFileSpecificCssDetailedInfo : Invalid path access attempt - " + xmlFilePath);
                    return Json(new { errorMessage = "Access denied. Invalid file path.", error = true });
                }

                // Validate file extension
                string fileExtension = Path.GetExtension(fullPath)?.ToLowerInvariant();
                const string allowedExtension = ".xml";
                // The comparison ignores case, so "report.XML" passes.
                if (!allowedExtension.Equals(fileExtension, StringComparison.OrdinalIgnoreCase))
                {
                    DebugLogger.LogDebug("getSmartReportXmlFileSpecificCssDetailedInfo : Invalid file type access attempt - " + fileExtension);
                    return Json(new { errorMessage = "Access denied. Invalid file type. Only " + allowedExtension + " files are allowed.", error = true });
                }

                // Validate that the path doesn't contain any directory traversal patterns
                if (fullPath.Contains(".."))
                {
                    DebugLogger.LogDebug("getSmartReportXmlFileSpecificCssDetailedInfo : Directory traversal attempt detected - " + xmlFilePath);
                    return Json(new { errorMessage = "Access denied. Invalid path.", error = true });
                }
            }
            catch (Exception ex)
            {
                // If path normalization fails, it's likely an invalid path
                DebugLogger.LogDebug("getSmartReportXmlFileSpecificCssDetailedInfo : Path validation error - " + ex.Message);
                // Path.GetFullPath throws on empty input or illegal characters. Such requests end
                // here with an error instead of reaching the lookup.
                return Json(new { errorMessage = "Invalid file path", error = true });
            }

            #endregion Validate xmlFilePath


            if (string.IsNullOrEmpty(xmlFilePath))
            {
                result = false;
                errorMessage = "select the file name";
            }
            else if (cachedSmartReportConfigurationInfo == null || cachedSmartReportConfigurationInfo.CssFilesDependantInfo == null || cachedSmartReportConfigurationInfo.CssFilesDependantInfo.Count == 0)
            {
                // The cache is filled by GetSmartReportCssDetailInfo. Until that has run, every
                // lookup ends here.
                result = false;
                errorMessage = "Unable to find the file";
            }
            else
            {
                // The lookup order is the decrypted path, then the encoded path, then any entry
                // whose FileName contains "Default". Only the first step that finds something is
                // used.
                try
                {
                    // Search xml file in the dependant list and return the specific information
                    resultSmartReportCssDependantInfo = cachedSmartReportConfigurationInfo.CssFilesDependantInfo.FindAll(x => x.XmlDependantFiles != null && x.XmlDependantFiles.Contains(xmlFilePath));
                    if (resultSmartReportCssDependantInfo == null || resultSmartReportCssDependantInfo.Count == 0)
                    {
                        // EncryptSmartReportPaths rewrites the cached entries in place, so they
                        // hold encrypted, Base64-URL-encoded paths. The form the client sent back
                        // is what matches them.
                        resultSmartReportCssDependantInfo = cachedSmartReportConfigurationInfo.CssFilesDependantInfo.FindAll(x => x.XmlDependantFiles != null && x.XmlDependantFiles.Contains(encodedSXMFilePath));
                    }

                    // This fallback is case-sensitive and may return several entries or none. An
                    // empty list is serialized as "[]". An entry with a null FileName throws, and
                    // the catch below reports it.
                    if (resultSmartReportCssDependantInfo == null || resultSmartReportCssDependantInfo.Count == 0)
                    {
                        // Search default css from dependant list and return the specific information
                        resultSmartReportCssDependantInfo = cachedSmartReportConfigurationInfo.CssFilesDependantInfo.FindAll(x => x.FileName.Contains("Default"));
                    }

                    PropertyInfo fullFilePathProperty = typeof(SmartReportCssDependantInfo).GetProperty("FullFilePath", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (fullFilePathProperty == null) throw new Exception("FullFilePath property not found");

                    configurationData = CommonUtility.Serialize<List<SmartReportCssDependantInfo>>(resultSmartReportCssDependantInfo);
                }
                catch (Exception exception)
                {
                    errorMessage = "Some error occured. See log for detail.";
                    result = false;
                    DebugLogger.LogError(exception);
                }
            }
            // On every failure path, data stays "{}" and errorMessage says why.
            return Json(new { data = configurationData, result = result, errorMessage = errorMessage }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Decode encoded SMART Report data
        /// </summary>
        /// <param name="data">MQL data/Oracle SQL data</param>
        /// <returns>Decoded string</returns>
        private string DecodeSmartReportData(string data)
        {
            if (string.IsNullOrEmpty(data))
                return data;

            try
            {
                // Deserialize the JSON data to access individual fields
                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                // Every value must be a JSON string. Any other shape makes deserialization throw,
                // and the catch returns the input unchanged.
                var smartReportDataKeyValue = serializer.Deserialize<Dictionary<string, string>>(data);

                if (smartReportDataKeyValue == null)
                    return data;

                // Decode the twice encoded data wherever it's needed
                if (smartReportDataKeyValue.ContainsKey("wiql") && !string.IsNullOrEmpty(smartReportDataKeyValue["wiql"]))
                {
                    // The client URL-encodes the query a second time, and this removes one layer.
                    // For example, "select%20*%20from%20t" becomes "select * from t".
                    string decodedData = System.Web.HttpUtility.UrlDecode(smartReportDataKeyValue["wiql"]);
                    if (!string.IsNullOrEmpty(decodedData))
                    {
                        string[] queryParameters = decodedData.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        // The decoded wiql and workitemIds are kept only when the first word is
                        // "select", compared without regard to case. Any other query is
                        // re-serialized still encoded.
                        if (queryParameters.Length > 0 && queryParameters[0].Equals("select", StringComparison.OrdinalIgnoreCase))
                        {
                            // Nested decoding for 'Oracle DB' sql query is handled only for 'workitemId' only for time being.
                            if (smartReportDataKeyValue.ContainsKey("workitemIds") && !string.IsNullOrEmpty(smartReportDataKeyValue["workitemIds"]))
                            {
                                // Decode Work item id's
                                smartReportDataKeyValue["workitemIds"] = System.Web.HttpUtility.UrlDecode(smartReportDataKeyValue["workitemIds"]);
                            }

                            // Overwrite wiql (SQL query) with decoded value
                            smartReportDataKeyValue["wiql"] = decodedData;
                        }
                    }
                }

                // Re-serialize the data as JSON
                return serializer.Serialize(smartReportDataKeyValue);
            }
            catch (Exception ex)
            {
                // Log the error and return the original data
                DebugLogger.LogError("Error decoding Smart Report data: " + ex.Message);
                // On failure the caller gets the original, still-encoded data rather than an
                // error.
                return data;
            }
        }

        /// <summary>
        /// Gets the smart report count based on community/mql/oracle SQL data.
        /// </summary>
        /// <param name="data">The oracle SQL data to execute to get the records count.</param>
        /// <param name="component">The component.</param>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GetSmartReportCount(string data, string component)
        {
            DebugLogger.LogDebug("CommonController.GetSmartReportCount(): Start");

            if (!sessionValidate())
            {
                return Json(new { error = true, message = "Session is not found. You are attempting to access the requested endpoint without authentication or an active session.", data = new object() });
            }

            // -1 is the count the client sees when parameters are missing, no generator is found,
            // the operation does not succeed, or an exception is thrown.
            int count = -1;
            if (string.IsNullOrEmpty(data) || string.IsNullOrEmpty(component))
            {
                DebugLogger.LogError("Invalid paramenter");
            }
            else
            {
                try
                {
                    ISmartReportGenerator utilObj = UIUtility.GetSmartReportManager(component, this.ControllerContext);
                    if (utilObj == null)
                    {
                        DebugLogger.LogError("Invalid utility object.");
                    }
                    else
                    {
                        // Perform double decoding for smart report data since it is encoded twice during client-side submission and then passed.
                        data = DecodeSmartReportData(data);

                        OperationResult count_result = utilObj.GetSmartReportCount(data, component);

                        if (count_result.OperationStatus == OperationStatusTypes.Success)
                        {
                            // Tag must hold a boxed int. Any other type throws
                            // InvalidCastException, which is caught, leaving the count at -1.
                            count = (int)count_result.Tag;
                        }
                    }
                }
                catch (Exception exception)
                {
                    DebugLogger.LogError(exception);
                }
            }
            // errorMessage and result are always empty here, so the count is the only signal of
            // success.
            JsonResult objData = Json(new { count = count, errorMessage = "", result = "" }, JsonRequestBehavior.AllowGet);

            DebugLogger.LogDebug("CommonController.GetSmartReportCount(): End");

            return objData;
        }

        //Get the PDF byte array stored in redis and send it to client to view the PDF.
        public ActionResult GetSmartReportPdfViewer(string fileName, string guid)
        {
            DebugLogger.LogDebug("CommonController.GetSmartReportPdfViewer(): Start");
            // guid is the cache key under which the exported PDF was stored.
            string retreivedPdfContents = RedisHelper.LoadFromCache(guid);

            // In MVC a null ActionResult produces an empty response. That happens when the key is
            // missing or expired, or when the stored document has no bytes.
            if (string.IsNullOrEmpty(retreivedPdfContents)) return null;

            var redisPdfDocument = Newtonsoft.Json.JsonConvert.DeserializeObject<ExportFileResult>(retreivedPdfContents);

            if (redisPdfDocument.FileBytes != null)
            {
                // The bytes are sent as application/pdf with no download name, so the browser can
                // show them inline.
                var fileResult = new FileContentResult(redisPdfDocument.FileBytes, "application/pdf");

                DebugLogger.LogDebug("CommonController.GetSmartReportPdfViewer(): End");
                return fileResult;
            }
            else
            {
                return null;
            }
        }

        //Remove the PDF stored in cache.
        private void RemovePdfDocumentFromRedis(string guid)
        {
            if (!string.IsNullOrEmpty(guid))
            {
                RedisHelper.RemoveFromCache(guid);
            }
        }
        /// <summary>
        /// This reverses the encrypt-then-encode step for the cssPath and reportPath fields of a
        /// JSON object. All other fields pass through unchanged.
        /// </summary>
        private string DecryptAndSetCssPath(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return json;

            // The result is untyped, so fields absent from the JSON read as null and are left
            // alone.
            dynamic obj = Newtonsoft.Json.JsonConvert.DeserializeObject(json);
            string cssPath = (obj.cssPath != null) ? obj.cssPath.ToString() : null;

            if (!string.IsNullOrWhiteSpace(cssPath))
            {
                string decryptedCssPath = CommonUtility.DecryptString(FromBase64UrlDecode(cssPath),
                                                                      "<passphrase>",
                                                                      "<salt>",
                                                                      "MD5",
                                                                      3,
                                                                      "<initial-vector>",
                                                                      256);
                // The token is replaced by the plain path before the JSON is re-serialized.
                obj.cssPath = decryptedCssPath;
            }

            string reportPath = (obj.reportPath != null) ? obj.reportPath.ToString() : null;

            if (!string.IsNullOrWhiteSpace(reportPath))
            {
                string decryptedReportPath = CommonUtility.DecryptString(FromBase64UrlDecode(reportPath),
                                                                      "<passphrase>",
                                                                      "<salt>",
                                                                      "MD5",
                                                                      3,
                                                                      "<initial-vector>",
                                                                      256);
                obj.reportPath = decryptedReportPath;
            }
            // Re-serialization may change formatting and property order compared with the input
            // text.
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Gets a value indicating whether allowed to work with Test API.
        /// </summary>
        /// <returns></returns>
        private bool getIsAllowedTestApiWork()
        {

            DebugLogger.LogStart("CommonController", "getIsAllowedTestApiWork");
            bool isAllowedTestApiWork = false;
            try
            {
                // Feature names must match exactly, including case.
                if (LicenseInformation?.AllowedFeatures != null)
                {
                    if (LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.TestManagementAPI")))
                    {
                        isAllowedTestApiWork = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The inner exception is logged when there is one. The result then stays false.
                DebugLogger.LogError(ex.InnerException ?? ex);
            }

            DebugLogger.LogInfo("isAllowedTestApiWork value is :" + isAllowedTestApiWork.ToString());
            DebugLogger.LogEnd("CommonController", "getIsAllowedTestApiWork");
            return isAllowedTestApiWork;
        }

        #endregion Public Functions
    }
}
