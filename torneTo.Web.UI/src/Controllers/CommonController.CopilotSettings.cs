/*
 * Adds Copilot and standalone-license endpoints to the controller by forwarding each request to a
 * remote service under the ServiceAddress app setting. Public JsonResult actions read query or
 * form values, call private async helpers, block on the helper's Result, and wrap the outcome in
 * an anonymous JSON object. The four HTTP helpers each build their own HttpClient with a JSON
 * Accept header and the controller's TokenKey sent as a "tokenkey" header. On a non-success
 * status, some helpers first try to read an ExceptionDetails body into the shared
 * mLastExceptionOccured field. Most helpers log and swallow errors, returning null or Failure,
 * while the license helper rethrows so its action can report Result false.
 */
using torneTo.Web.UI.Models;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using System.Web;
using System.Web.Mvc;
using System.Configuration;
using System.ServiceModel.Channels;
using HtmlAgilityPack;
using Newtonsoft.Json;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.Alice;
using common = torneTo.Web.Common;
using System.Web.WebPages;
using System.Threading.Tasks;
using torneTo.Web.Common.Entities;

namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    {
        #region CopilotCustomInstructions
        /// <summary>
        /// gets the copilot custom instructions from the service
        /// </summary>
        /// <returns>CopilotCustomInstructions</returns>
        private async Task<CopilotCustomInstructions> GetCustomInstructionTask(string collectionId, string projectId, string userId, CopilotComponent component)
        {
            DebugLogger.LogStart("CommonController", "GetCustomInstruction");
            
            // Stays null unless the service answers with a success status and a readable body, so
            // callers must treat null as "no instructions" rather than as an error signal.
            CopilotCustomInstructions data = null;
            try
            {
                var _serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var myHttpClient = new HttpClient())
                {
                    myHttpClient.BaseAddress = new Uri(_serviceAddress);
                    myHttpClient.DefaultRequestHeaders.Accept.Clear();
                    myHttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // Every service call in this controller authenticates by this custom header
                    // instead of an Authorization header, so the header name must match what the
                    // service reads.
                    myHttpClient.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // The component enum is sent by its ToString name, so renaming an enum member
                    // changes the query value the service receives.
                    var response = myHttpClient.GetAsync
                        (_serviceAddress + "/Services/AliceService.svc/GetCopilotCustomInstructions?" +
                        "collectionId=" + collectionId + "&" +
                        "projectId=" + projectId + "&" +
                        "userId=" + userId + "&" +
                        "component=" + component.ToString()).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        data = await response.Content.ReadAsAsync<CopilotCustomInstructions>();
                    }
                    else
                    {
                        // The service reports failures as a JSON ExceptionDetails body, which is
                        // stored in the controller's shared mLastExceptionOccured field and so
                        // overwrites any earlier error there.
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured != null)
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                        else
                        {
                            // Reached only when the error body gives no details; this throws
                            // HttpRequestException, which the catch below logs, so the method
                            // still returns null.
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException Ex)
            {
                // Blocking on Result wraps failures in AggregateException; logging the inner
                // exception records the actual HTTP or parsing error instead of the wrapper.
                DebugLogger.LogError(Ex.InnerException != null ? Ex.InnerException : Ex);
            }
            catch (Exception Ex)
            {
                DebugLogger.LogError(Ex);
            }
            DebugLogger.LogEnd("CommonController", "GetCustomInstruction");
            return data;
        }
        #endregion

        #region Copilot Admin Controller Functions
        /// <summary>
        /// This method handles the get request from the admin settings for standalone dialog open event. 
        /// Invokes the service that fetches the copilot admin settings and returns it to the caller when finished.
        /// </summary>
        /// <param name="collectionId">the id of the collection in copilot</param>
        /// <param name="projectId">the id of the project in copilot</param>
        /// <returns type="JsonResult">the respective copilot admin settings, in json format</returns>
        public JsonResult GetAdminSettingsForStandalone(string collectionId, string projectId)
        {
            DebugLogger.LogStart("CommonController", "GetAdminSettingsForStandalone");

            bool hasData = false;
            CopilotAdminSettingsStandalone copilotAdminSettings = null;
            
            try
            {
                // Both ids are required; if either is missing the service is never called and the
                // client gets HasData false with an empty string as JsonData.
                if (string.IsNullOrEmpty(collectionId) || string.IsNullOrEmpty(projectId))
                {
                    return Json(new { HasData = hasData, JsonData = "" }, JsonRequestBehavior.AllowGet);
                }

                // Blocks the request thread until the service answers; a null result covers
                // not-found, service errors and exceptions alike, because the helper swallows them
                // all.
                copilotAdminSettings = GetAdminSettingsTask(collectionId, projectId).Result;
                if (copilotAdminSettings != null)
                {
                     hasData = true; 
                }
                else
                {
                    hasData = false;
                }
            }
            catch (AggregateException Ex)
            {
                DebugLogger.LogError(Ex.InnerException != null ? Ex.InnerException : Ex);
            }
            catch (Exception Ex)
            {
                DebugLogger.LogError(Ex);
            }

            DebugLogger.LogEnd("CommonController", "GetAdminSettingsForStandalone");
            // If an exception was caught above, hasData keeps its initial false and
            // copilotAdminSettings stays null, so the client sees the same shape as a plain miss.
            return Json(new { HasData = hasData, JsonData = copilotAdminSettings }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// A task to handle the asynchronous call to the service. 
        /// The method that invokes the service is called here. 
        /// In this case [GetAdminSettingsForStandalone]
        /// </summary>
        /// <param name="collectionId">the id of the copilot collection</param>
        /// <param name="projectId">the id of the copilot project</param>
        /// <returns type="CopilotAdminSettingsStandalone"></returns>
        private async Task<CopilotAdminSettingsStandalone> GetAdminSettingsTask(string collectionId, string projectId)
        {
            DebugLogger.LogStart("CommonController", "GetAdminSettingsTask");
            CopilotAdminSettingsStandalone settings = null;
            try
            {
                var _serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var myHttpClient = new HttpClient())
                {
                    myHttpClient.BaseAddress = new Uri(_serviceAddress);
                    myHttpClient.DefaultRequestHeaders.Accept.Clear();
                    myHttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    myHttpClient.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // The ids are appended to the query string as given, so callers pass the raw
                    // collection and project identifiers.
                    var response = myHttpClient.GetAsync
                        (_serviceAddress +
                        "/Services/AliceService.svc/GetAdminSettingsForStandalone?" +
                        "collectionId=" + collectionId + "&" +
                        "projectId=" + projectId).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        settings = await response.Content.ReadAsAsync<CopilotAdminSettingsStandalone>();
                    }
                    else
                    {
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured != null)
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                        else
                        {
                            // Throws only when no ExceptionDetails could be read; the exception is
                            // caught below and the method returns null.
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException Ex)
            {
                DebugLogger.LogError(Ex.InnerException != null ? Ex.InnerException : Ex);
            }
            catch (Exception Ex)
            {
                DebugLogger.LogError(Ex);
            }
            DebugLogger.LogEnd("CommonController", "GetAdminSettingsTask");
            return settings;
        }

        /// <summary>
        /// Method that handles the saving of the copilot admin settings via http request. 
        /// This method is to call method SaveAdminSettingsTask
        /// </summary>
        /// <returns type="JsonResult">a jsonresult that contains a flag of true or false. True if save is successful.</returns>
        public JsonResult SaveAdminSettingsForStandalone()
        {
            DebugLogger.LogStart("CommonContrtoller", "SaveAdminSettingsForStandalone");

            bool result = false;

            // Only the Successful status counts as saved; Failure, any other code, or an error
            // swallowed inside the task all produce DataSaved false.
            if (SaveAdminSettingsTask().Result == common.WAStatusCode.Successful)
            { result = true; }

            DebugLogger.LogEnd("CommonContrtoller", "SaveAdminSettingsForStandalone");
            return Json(new { DataSaved = result }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// An async method that does the actual saving[via https request and services]
        /// This method is invoked by [SaveAdminSettingsForStandalone]
        /// </summary>
        /// <returns>the success or failure of the admin settings saving procedure</returns>
        private async Task<common.WAStatusCode> SaveAdminSettingsTask()
        {
            DebugLogger.LogStart("CommonController", "SaveAdminSettingsTask");
            // Starts as Failure so that every exception path below returns Failure without needing
            // its own assignment.
            common.WAStatusCode succeeded = common.WAStatusCode.Failure;
            try
            {
                var _serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var myHttpClient = new HttpClient())
                {
                    myHttpClient.BaseAddress = new Uri(_serviceAddress);
                    myHttpClient.DefaultRequestHeaders.Accept.Clear();
                    myHttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    myHttpClient.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                    CopilotAdminSettingsStandalone adminSettings = new CopilotAdminSettingsStandalone();
                    // A new Guid is generated on every save, so the service receives a fresh Id
                    // each time even for the same collection and project.
                    adminSettings.Id = Guid.NewGuid();
                    // All settings come from the posted form rather than from parameters, so the
                    // caller must post fields named collectionId, collectionName, projectId,
                    // projectName, apiName and modelVersions.
                    adminSettings.CollectionId = Request.Form["collectionId"];
                    adminSettings.CollectionName = Request.Form["collectionName"];
                    adminSettings.ProjectId = Request.Form["projectId"];
                    adminSettings.ProjectName = Request.Form["projectName"];
                    adminSettings.ApiName = Request.Form["apiName"];
                    if (string.IsNullOrEmpty(Request.Form["modelVersions"]))
                    {
                        adminSettings.ModelVersions = null;
                    }
                    else
                    {
                        // Splits on commas without trimming, so "a,b" gives ["a","b"] while "a, b"
                        // gives ["a"," b"]; an empty field instead leaves ModelVersions null.
                        List<string> modelVersions = new List<string>(Request.Form["modelVersions"].Split(','));
                        adminSettings.ModelVersions = modelVersions;
                    }

                    var response = myHttpClient.PostAsJsonAsync
                                <CopilotAdminSettingsStandalone>(
                                _serviceAddress +
                                "/Services/AliceService.svc/SaveAdminSettingsForStandalone", adminSettings)
                                .Result;

                    if (response.IsSuccessStatusCode)
                    {
                        // The service's own status code is the result, so a 200 response can still
                        // report Failure.
                        succeeded = await response.Content.ReadAsAsync<common.WAStatusCode>();
                    }
                    else
                    {
                        // This error path does not read ExceptionDetails; the thrown
                        // HttpRequestException is logged below and Failure is returned.
                        response.EnsureSuccessStatusCode();
                    }
                }
            }
            catch (AggregateException Ex)
            {
                DebugLogger.LogError(Ex.InnerException != null ? Ex.InnerException : Ex);
            }
            catch (Exception Ex)
            {
                DebugLogger.LogError(Ex);
            }
            DebugLogger.LogEnd("CommonController", "SaveAdminSettingsTask");
            return succeeded;
        }
        #endregion

        #region Standalone License
        [HttpPost]
        public JsonResult AddStandaloneLicense()
        {
            try
            {
                DebugLogger.LogStart("CommonContrtoller", "AddStandaloneLicense");

                // The license arrives as URL-encoded JSON in the userLicense form field; any
                // decoding or deserialization failure falls into the catch and yields Result
                // false.
                StandaloneLicense userLicense = JsonConvert.DeserializeObject<StandaloneLicense>(HttpUtility.UrlDecode(Request.Form["userLicense"]));

                // Convert.ToInt32 returns 0 for a missing field, which TranslateLicenseDomain maps
                // to GMAIL, while a non-numeric value throws and gives Result false.
                int licenseDomainVal = Convert.ToInt32(Request.Form["LicenseDomainValue"]);
                userLicense = TranslateLicenseDomain(userLicense, licenseDomainVal);

                // Result true means only that the task completed without throwing; a non-success
                // status throws inside the task and ends in the catch below.
                var res = AddStandaloneLicenseTask(userLicense).Result;

                DebugLogger.LogEnd("CommonContrtoller", "AddStandaloneLicense");
                return Json(new { Result = true }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception Ex)
            {
                DebugLogger.LogError(Ex);
                DebugLogger.LogEnd("CommonContrtoller", "AddStandaloneLicense");
                return Json(new { Result = false }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Unlike the other service helpers, this one logs and rethrows, so a failed add reaches
        /// the calling action as an exception.
        /// </summary>
        private async Task<StandaloneLicense> AddStandaloneLicenseTask(StandaloneLicense userLicense)
        {
            DebugLogger.LogStart("CommonController", "AddStandaloneLicenseTask");
            StandaloneLicense data = null;
            try
            {
                var _serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var myHttpClient = new HttpClient())
                {
                    myHttpClient.BaseAddress = new Uri(_serviceAddress);
                    myHttpClient.DefaultRequestHeaders.Accept.Clear();
                    myHttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    myHttpClient.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    var response = myHttpClient.PostAsJsonAsync<StandaloneLicense>
                        (_serviceAddress + "/Services/AliceService.svc/AddStandaloneLicense", userLicense).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        data = await response.Content.ReadAsAsync<StandaloneLicense>();
                    }
                    else
                    {
                        // Throws HttpRequestException, which the catch below logs and rethrows to
                        // AddStandaloneLicense.
                        response.EnsureSuccessStatusCode();
                    }
                }
            }
            catch (AggregateException Ex)
            {
                DebugLogger.LogError(Ex.InnerException != null ? Ex.InnerException : Ex);
                throw (Ex);
            }
            catch (Exception Ex)
            {
                DebugLogger.LogError(Ex);
                throw (Ex);
            }
            DebugLogger.LogEnd("CommonController", "AddStandaloneLicenseTask");
            return data;
        }

        /// <summary>
        /// Maps the numeric domain code to a LicenseDomain on the passed object itself and returns
        /// that same object: 1 GMAIL, 2 EXTERNAL_ACADEMIC, 3 EXTERNAL_BUSINESS, 4 INTERNAL, and any
        /// other value, including 0, falls back to GMAIL.
        /// </summary>
        private StandaloneLicense TranslateLicenseDomain(StandaloneLicense licenseObject, int value)
        {
            switch (value)
            {
                case 1:
                    licenseObject.LicenseDomain = LicenseDomain.GMAIL;
                    break;
                case 2:
                    licenseObject.LicenseDomain = LicenseDomain.EXTERNAL_ACADEMIC;
                    break;
                case 3:
                    licenseObject.LicenseDomain = LicenseDomain.EXTERNAL_BUSINESS;
                    break;
                case 4:
                    licenseObject.LicenseDomain = LicenseDomain.INTERNAL;
                    break;
                default:
                    licenseObject.LicenseDomain = LicenseDomain.GMAIL;
                    break;
            }
            return licenseObject;
        }
        #endregion

        #region Copilot
        /// <summary>
        /// Returns Success, IsPlus, DaysLeft and TrialExpired; the error response carries only
        /// Success and IsPlus, so clients must not rely on the other two fields.
        /// </summary>
        public JsonResult CheckIfCopilotPlusTrial(string emailAddress = "")
        {
            DebugLogger.LogStart("CommonController", "CheckIfCopilotPlusTrial");

            try
            {
                DebugLogger.LogInfo("email address: " + emailAddress);
                bool isPlus = false;
                // Defaults returned when no email can be resolved or no license exists: not Plus,
                // with 30 days left.
                int daysLeft = 30;

                // An explicit email argument wins; otherwise the logged-in user's address is used,
                // and with no logged-in user the lookup is skipped entirely.
                if (emailAddress == "")
                {
                    if (LoginUserInfo == null)
                    {
                        emailAddress = "";
                    }
                    else
                    {
                        emailAddress = LoginUserInfo.EmailAddress;
                    }
                }

                if (!string.IsNullOrEmpty(emailAddress))
                {
                    UserController uc = new UserController();
                    // The email is URL-decoded before the lookup, so callers may pass it encoded;
                    // a null license means the user has no standalone license.
                    StandaloneLicense userLicense = uc.GetStandaloneLicenseTask(HttpUtility.UrlDecode(emailAddress)).Result;

                    float tzOffset = GetTimeZoneOffsetByUtcSetting();
                    bool showTimestamp = GetTimeStampShowSetting();
                    string pattern = GetDateTimePattern();


                    DateTime firstOfThisMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1);
                    string formattedFirstOfMonth = CommonUtility.GetFormattedDateTimePattern(
                        firstOfThisMonth, pattern, tzOffset, false, showTimestamp
                    );

                    if (userLicense != null && !userLicense.TrialExpired)
                    {
                        DateTime utcNow = DateTime.UtcNow;
                        // ParseExact requires this exact invariant-culture shape, such as a
                        // two-digit day, and otherwise throws into the catch; the parsed value has
                        // an unspecified Kind, so ToUniversalTime treats it as server local time.
                        DateTime licStartDate = DateTime.ParseExact(userLicense.LicenseStartDate, "M/dd/yyyy h:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture).ToUniversalTime(); // covert to universal time
                        // Trial end minus now, rounded to the nearest whole day: a start 10 days
                        // ago with 30 TrialDays gives about 20. Once the end has passed but
                        // TrialExpired is still false, the value goes negative.
                        int totalDays = Convert.ToInt32((licStartDate.AddDays(Convert.ToDouble(userLicense.TrialDays)) - utcNow).TotalDays);

                        daysLeft = totalDays;
                        isPlus = true;
                    }
                    else if(userLicense != null && userLicense.TrialExpired) // copilot plus but trial expired
                    {
                        daysLeft = 0;
                        DebugLogger.LogInfo("copilot plus trial expired = true");
                        DebugLogger.LogEnd("CommonController", "CheckIfCopilotPlusTrial");
                        // On this path isPlus is still false, so an expired trial reports IsPlus
                        // false, DaysLeft 0 and TrialExpired true.
                        return Json(new { Success = true, IsPlus = isPlus, DaysLeft = daysLeft , TrialExpired = true }, JsonRequestBehavior.AllowGet);
                    }
                }
                DebugLogger.LogInfo("IsPlus: " + isPlus.ToString() + " , daysLeft: " + daysLeft.ToString());
                DebugLogger.LogEnd("CommonController", "CheckIfCopilotPlusTrial");
                return Json(new { Success = true, IsPlus = isPlus, DaysLeft = daysLeft , TrialExpired = false}, JsonRequestBehavior.AllowGet);
            }
            catch (Exception Ex)
            {
                DebugLogger.LogError(Ex);
                DebugLogger.LogEnd("CommonController", "CheckIfCopilotPlusTrial");
                return Json(new { Success = false, IsPlus = false }, JsonRequestBehavior.AllowGet);
            }
        }
        #endregion // copilot

        /// <summary>
        /// The ten Word and Excel document and template extensions, written lowercase with a
        /// leading dot.
        /// </summary>
        private static readonly string[] ALLOWED_FILE_EXTENSIONS = new string[] { ".doc",
            ".docx",
            ".dotx",
            ".docm",
            ".dotm",
            ".dot",
            ".xlsx",
            ".xltx",
            ".xlsm",
            ".xltm"
        };

        /// <summary>
        /// The six Word-only extensions, a subset of the list above with no Excel types.
        /// </summary>
        private static readonly string[] ALLOWED_WORD_IMPORT_FILE_EXTENSIONS = new string[] { ".docx",
            ".dotx",
            ".doc",
            ".dot",
            ".docm",
            ".dotm"
        };
        /// <summary>
        /// Read once per controller instance from the same app setting that the helpers above read
        /// on every call.
        /// </summary>
        private string mServiceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
        /// <summary>
        /// Parses the input as HTML and returns the text of all nodes with the markup removed, for
        /// example "&lt;b&gt;Hi&lt;/b&gt; there" becomes "Hi there".
        /// </summary>
        internal static string GetInnerTextFromHtml(string input)
        {
            var document = new HtmlAgilityPack.HtmlDocument();
            document.LoadHtml(input);
            return document.DocumentNode.InnerText;
        }
        /// <summary>
        /// HTML notification body containing the literal placeholders [File Name] and
        /// [PDF_File_Path].
        /// </summary>
        private string SMARTREPORT_SUCCESSFUL_DOWNLOAD_TO_PDF_CONTENT = "<div>This is notify that Smart Report \"[File Name]\" has been genrated successfully. You can download report from the following link. </br> <a href='[PDF_File_Path]'> Open Save as PDF Link</a> </div>";
        /// <summary>
        /// Same body as the PDF template, but with the literal placeholder [Word_File_Path] and a
        /// Word link label.
        /// </summary>
        private string SMARTREPORT_SUCCESSFUL_DOWNLOAD_TO_WORD_CONTENT = "<div>This is notify that Smart Report \"[File Name]\" has been genrated successfully. You can download report from the following link. </br> <a href='[Word_File_Path]'> Open Save as Word File</a> </div>";

    }
}
