/*
 * Handles the sign-in handshake that embedded extension pages make with the web app, plus the
 * standalone license lookups and creation and the form push that follows a new license. Each OAuth
 * action first runs OAuthCallHandleCore, then reads optional request headers, stores some of them
 * in shared controller state (ProjectCollectionId, CompleteUrlForVSO, ReviewId) and cookies, and
 * answers with JSON that carries success, msg, licenseMessage or result fields. A failed result is
 * turned into JSON by matching the WAStatusCode held in OperationResult.Tag. License calls go to
 * the address in the CopilotLicenseTokenServiceAddress app setting, and the actions block on
 * .Result so they stay synchronous.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using torneTo.Web.Common.Entities.Alice;
using System.Configuration;
using System.Net.Http;
using System.Net;

namespace torneTo.Web.UI.Controllers
{
    public partial class UserController : BaseController
    {
        // WUFOO Constants
        private const string CONST_WUFOO_API_KEY = "WUFOO_API_KEY_PLACEHOLDER";
        /// <summary>
        /// These are app setting names, not values: PushDataToWufoo looks up the entries URL and
        /// each form field identifier in configuration when it runs, so renaming a constant here
        /// needs the matching key in the config file.
        /// </summary>
        private const string CONST_WUFOO_ENTRIES_URL = "Wufoo.EntriesUrl";
        private const string CONST_WUFOO_NAME_FIELD = "Wufoo.NameField";
        private const string CONST_WUFOO_COMPANY_NAME_FIELD = "Wufoo.CompanyNameField";
        private const string CONST_WUFOO_EMAIL_FIELD = "Wufoo.EmailField";
        private const string CONST_WUFOO_PHONE_FIELD = "Wufoo.PhoneField";
        private const string CONST_WUFOO_ROLE_FIELD = "Wufoo.RoleField";
        private const string CONST_WUFOO_COUNTRY_FIELD = "Wufoo.CountryField";
        private const string CONST_WUFOO_SOURCE_FIELD = "Wufoo.SourceField";
        /// <summary>
        /// Names the app setting with the default source value for the form;
        /// AddStandaloneLicenseTask reads it and replaces it with the constant below only for
        /// MR4devOps licenses that are not standalone.
        /// </summary>
        private const string CONST_WUFOO_SOURCE_FIELD_VALUE = "Wufoo.SourceFieldValue";
        /// <summary>
        /// A literal, not a setting key: it is sent as the form's source field exactly as written.
        /// </summary>
        private const string CONST_MR_SOURCE_FIELD_VALUE = "DalvoRo Activated User";

        /// <summary>
        /// The view receives the current TokenKey under the ViewBag key TokeValue, so the view must
        /// read that exact name.
        /// </summary>
        public ActionResult Index()
        {
            ViewBag.TokeValue = TokenKey;
            return View();
        }

        /// <summary>
        /// OAuth
        /// </summary>
        public JsonResult OAuthForExtensions()
        {
            // Runs OAuth, then license validation for the user named in the header; a failed
            // validation decides the response (or triggers the standalone branch), and otherwise
            // the OAuth result does.
            DebugLogger.LogStart("UserController", "OAuthForExtensions");

            var userName = string.Empty;
            OperationResult oAuthCallCoreResult = null;

            // GetValues returns null when the header is absent, hence the null check before
            // indexing; only the first value is used, URL-decoded and then passed through
            // GetUserName.
            if (null != Request.Headers.GetValues("userName") && Request.Headers.GetValues("userName").Length > 0)
            {
                userName = System.Web.HttpUtility.UrlDecode(Request.Headers.GetValues("userName")[0]);
                userName = GetUserName(userName);
            }

            // OAuth is attempted before license validation and its outcome does not stop
            // validation from running; it only shapes the response later.
            oAuthCallCoreResult = OAuthCallHandleCore(false, false);

            // An empty first argument is passed; the user name stays empty when the header was
            // missing.
            var trialValidationResult = LicenseValidationWork(string.Empty, userName);

            // A null validation result counts as not failed and falls through to the OAuth-based
            // response in the else branch.
            if (null != trialValidationResult && trialValidationResult.OperationStatus == OperationStatusTypes.Failed)
            {
                // The as cast yields null when SecondaryObject holds anything other than
                // LicenseInfo, leaving the validation message unchanged.
                var licenseVaidationResult2 = trialValidationResult.SecondaryObject as LicenseInfo;
                if (null != licenseVaidationResult2)
                {
                    if (licenseVaidationResult2.LicenseType == LicenseType.FloatingUser || licenseVaidationResult2.LicenseType == LicenseType.ExtendedFloatingUser)
                    {
                        // For floating and extended floating licenses whose seats are all
                        // reserved, the activation-failure text replaces the validation message
                        // before it reaches the client; other license types keep their original
                        // message.
                        if (licenseVaidationResult2.IsAllFloatingSeatReserved)
                        {
                            trialValidationResult.Message = licenseVaidationResult2.LicenseActivationFailedMessage;
                        }
                    }
                }

                //In Copilot case we will not show zero click screen
                var isStandaloneConfigurationSetting = ConfigurationManager.AppSettings[COPILOT_IS_STANDALONE];
                // A missing or non-boolean setting makes TryParse fail and leaves
                // isStandaloneValue false, so the normal failed-license response below is
                // returned.
                var isStandaloneValue = false;
                if (bool.TryParse(isStandaloneConfigurationSetting, out isStandaloneValue))
                {
                    if (isStandaloneValue)
                    {
                        DebugLogger.LogInfo("Copilot standalone detected");
                        var emailAddress = string.Empty;
                        if (null != Request.Headers.GetValues("userName") && Request.Headers.GetValues("userName").Length > 0)
                        {
                            // The raw header is URL-encoded here rather than decoded, because
                            // GetStandaloneLicenseTask concatenates it straight into its query
                            // string without escaping it again.
                            emailAddress = System.Web.HttpUtility.UrlEncode(Request.Headers.GetValues("userName")[0]);
                        }

                        // The collection id is stored only when OAuth itself succeeded, although
                        // the standalone response below is returned either way.
                        if (oAuthCallCoreResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            var tfsCollectionId = string.Empty;
                            if (null != Request.Headers.GetValues("tfsCollectionId") && Request.Headers.GetValues("tfsCollectionId").Length > 0)
                            {
                                tfsCollectionId = Request.Headers.GetValues("tfsCollectionId")[0];
                                ProjectCollectionId = tfsCollectionId;
                            }
                        }
                        // Blocks on the license lookup; an empty email address returns null with
                        // no request, and a service failure is rethrown and surfaces here as an
                        // exception that this action does not catch.
                        var copilotLicense = GetStandaloneLicenseTask(emailAddress).Result;
                        DebugLogger.LogEnd("UserController", "OAuthForExtensions");
                        // In standalone mode the response reports success despite the failed
                        // license validation, and carries the looked-up license and the current UI
                        // guid instead of the validation message.
                        return Json(new
                        {
                            success = true,
                            CopilotStandAlone = true,
                            copilotLicense = copilotLicense,
                            uiGuid = this.GetCurrentUiGuid(true)
                        }, JsonRequestBehavior.AllowGet);
                    }
                }
                DebugLogger.LogEnd("UserController", "OAuthForExtensions");
                // Outside standalone mode the failed license result goes through the same
                // tag-to-JSON mapping as OAuth results.
                return GetJsonResultFromOperationResultTag(trialValidationResult);
            }
            else
            {
                // License validation did not fail, so the response is built from the OAuth result;
                // the collection id header is stored only on OAuth success.
                if (oAuthCallCoreResult.OperationStatus == OperationStatusTypes.Success)
                {
                    var tfsCollectionId = string.Empty;
                    if (null != Request.Headers.GetValues("tfsCollectionId") && Request.Headers.GetValues("tfsCollectionId").Length > 0)
                    {
                        tfsCollectionId = Request.Headers.GetValues("tfsCollectionId")[0];
                        ProjectCollectionId = tfsCollectionId;
                    }
                }
            }
            DebugLogger.LogEnd("UserController", "OAuthForExtensions");
            return GetJsonResultFromOperationResultTag(oAuthCallCoreResult);
        }

        public async Task<StandaloneLicense> GetStandaloneLicenseTask(string emailAddress)
        {
            DebugLogger.LogStart("CommonController", "GetStandaloneLicenseTask");
            StandaloneLicense userLicense = null;

            try
            {
                // An empty address skips the request entirely and the method returns null.
                if (!String.IsNullOrEmpty(emailAddress))
                {
                    using (var client = new HttpClient())
                    {
                        var licenseTokenServiceAddress = ConfigurationManager.AppSettings["CopilotLicenseTokenServiceAddress"];
                        using (var newClient = new HttpClient())
                        {
                            // The request URI below is absolute, so HttpClient uses it as given
                            // and BaseAddress does not decide the target.
                            newClient.BaseAddress = new Uri(licenseTokenServiceAddress);
                            newClient.DefaultRequestHeaders.Accept.Clear();
                            newClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                            // TimeSpan(0, 10, 0) is zero hours, ten minutes, zero seconds: a
                            // ten-minute limit on the lookup.
                            newClient.Timeout = new TimeSpan(0, 10, 0);

                            // The address is concatenated without escaping, so callers must pass
                            // it already URL-encoded, as OAuthForExtensions does.
                            var requestUri = licenseTokenServiceAddress + "/tokens/getStandaloneLicense?emailAddress=" + emailAddress;

                            HttpResponseMessage response = newClient.GetAsync(requestUri).Result;

                            // A non-success status throws HttpRequestException here, which the
                            // catch logs and rethrows to the caller.
                            response.EnsureSuccessStatusCode();
                            if (response.IsSuccessStatusCode)
                            {
                                var stringResult = response.Content.ReadAsStringAsync().Result;
                                if (stringResult == null)
                                {
                                    DebugLogger.LogDebug("Standalone license not found");
                                }
                                else
                                {
                                    // The parsed license is also kept in
                                    // CopilotStandaloneLicenseInformation besides being returned.
                                    userLicense = CommonUtility.Deserialize<StandaloneLicense>(stringResult);
                                    CopilotStandaloneLicenseInformation = userLicense;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // The exception is rethrown after logging; the finally block writes the end log on
                // both the success and the failure path.
                throw;
            }
            finally
            {
                DebugLogger.LogEnd("CommonController", "GetStandaloneLicenseTask");
            }

            return userLicense;
        }

        public JsonResult AddStandaloneLicense()
        {
            try
            {
                DebugLogger.LogStart("CommonContrtoller", "AddStandaloneLicense");

                // The form field userLicense carries the license as URL-encoded JSON, so it is
                // decoded first and then parsed with Json.NET.
                var licenseObject = Newtonsoft.Json.JsonConvert.DeserializeObject<StandaloneLicense>(HttpUtility.UrlDecode(Request.Form["userLicense"]));
                // Convert.ToInt32 turns a missing field (null) into 0, which
                // TranslateLicenseDomain maps to the default domain; non-numeric text throws
                // FormatException and lands in the catch below.
                var licenseDomainValue = Convert.ToInt32(Request.Form["LicenseDomainValue"]);
                licenseObject = TranslateLicenseDomain(licenseObject, licenseDomainValue);
                // Any exception from the create call, including a non-success status from the
                // license service, reaches the catch and yields success false.
                var licenseObject2 = AddStandaloneLicenseTask(licenseObject).Result;
                DebugLogger.LogEnd("CommonContrtoller", "AddStandaloneLicense");
                return Json(new
                {
                    success = true
                }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                // Every failure path also writes the end log and answers with success false, so
                // the client never sees the exception detail.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("CommonContrtoller", "AddStandaloneLicense");
                return Json(new
                {
                    success = false
                }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Call Wufoo API to add new entry
        /// </summary>
        private async Task PushDataToWufoo(string name, string companyName, string email, string phone, string role,
                                     string country, string sourceValue)
        {
            // Posts the given values as a URL-encoded form to the entries URL from configuration,
            // with CONST_WUFOO_API_KEY as both user name and password. Errors are logged and kept
            // inside this method, so a failed push does not undo or fail the license creation that
            // called it.
            DebugLogger.LogStart("UserController", "PushDataToWufoo");
            try
            {
                var httpRequest = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings[CONST_WUFOO_ENTRIES_URL]);
                httpRequest.Method = "POST";
                httpRequest.Credentials = new NetworkCredential(CONST_WUFOO_API_KEY, CONST_WUFOO_API_KEY);

                StringBuilder buffer = new StringBuilder();
                // Each form field id is read from configuration, so the form's field mapping can
                // change without a rebuild; AddStandaloneLicenseTask passes empty strings for
                // phone, role and country.
                buffer.AppendUrlEncoded(ConfigurationManager.AppSettings[CONST_WUFOO_NAME_FIELD], name);
                buffer.AppendUrlEncoded(ConfigurationManager.AppSettings[CONST_WUFOO_COMPANY_NAME_FIELD], companyName);
                buffer.AppendUrlEncoded(ConfigurationManager.AppSettings[CONST_WUFOO_EMAIL_FIELD], email);
                buffer.AppendUrlEncoded(ConfigurationManager.AppSettings[CONST_WUFOO_PHONE_FIELD], phone);
                buffer.AppendUrlEncoded(ConfigurationManager.AppSettings[CONST_WUFOO_ROLE_FIELD], role);
                buffer.AppendUrlEncoded(ConfigurationManager.AppSettings[CONST_WUFOO_COUNTRY_FIELD], country);
                buffer.AppendUrlEncoded(ConfigurationManager.AppSettings[CONST_WUFOO_SOURCE_FIELD], sourceValue);
                // ContentLength below is set from this byte count, so the body written to the
                // stream must be exactly these bytes.
                var byteArray = Encoding.ASCII.GetBytes(buffer.ToString());

                httpRequest.ContentType = "application/x-www-form-urlencoded";
                httpRequest.ContentLength = byteArray.Length;
                // The body must be fully written and the stream closed before GetResponse sends
                // the request.
                using (var requestStream = httpRequest.GetRequestStream())
                {
                    requestStream.Write(byteArray, 0, byteArray.Length);
                }

                // GetResponse throws WebException for error statuses, which the catch logs; a
                // success response body is only logged.
                using (var httpResponse = (HttpWebResponse)httpRequest.GetResponse())
                {
                    var responseText = new System.IO.StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
                    httpResponse.Close();
                    DebugLogger.LogInfo("OperationRequestsProcessor.PushDataToWufoo() - Response: " + responseText);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("UserController", "PushDataToWufoo");
        }

        /// <summary>
        /// Maps the numeric form value to a domain: 1 EngineeringRequirements, 2 MR4devOps, 3
        /// ManufacturingRequirements, 4 TransportationRequirements; anything else, such as 0 from a
        /// missing field, falls back to EngineeringRequirements. The passed object is changed and
        /// returned.
        /// </summary>
        private StandaloneLicense TranslateLicenseDomain(StandaloneLicense licenseObject, int value)
        {
            switch (value)
            {
                case 1:
                    licenseObject.LicenseDomain = LicenseDomain.EngineeringRequirements;
                    break;
                case 2:
                    licenseObject.LicenseDomain = LicenseDomain.MR4devOps;
                    break;
                case 3:
                    licenseObject.LicenseDomain = LicenseDomain.ManufacturingRequirements;
                    break;
                case 4:
                    licenseObject.LicenseDomain = LicenseDomain.TransportationRequirements;
                    break;
                default:
                    licenseObject.LicenseDomain = LicenseDomain.EngineeringRequirements; //Default
                    break;
            }
            return licenseObject;
        }

        //This API will create new standalone license
        private async Task<StandaloneLicense> AddStandaloneLicenseTask(StandaloneLicense userLicense)
        {
            // Overwrites the fields the client must not choose, creates the license at the token
            // service and, when a license comes back, pushes the person to the form; a service
            // failure is rethrown.
            DebugLogger.LogStart("UserController", "AddStandaloneLicenseTask");
            StandaloneLicense newUserLicense = null;
            var sourceFieldValue = ConfigurationManager.AppSettings[CONST_WUFOO_SOURCE_FIELD_VALUE];
            try
            {
                // Without an email address nothing is sent and null is returned.
                if (!String.IsNullOrEmpty(userLicense.EmailAddress))
                {
                    // The id comes from the signed-in user when LoginUserInfo is set; otherwise
                    // the submitted id is kept, or replaced by an empty string when missing, e.g.
                    // null becomes "".
                    userLicense.LicenseId = null != LoginUserInfo ? LoginUserInfo.Id : string.IsNullOrEmpty(userLicense.LicenseId) ? string.Empty : userLicense.LicenseId;
                    userLicense.LicenseStartDate = string.Empty; //Specified only at Create Time
                    userLicense.TrialDays = 30; // always set to 30 so that even if someone is hitting token service API directly the license will be set to 30 days trial.
                    userLicense.UniqueId = string.Empty; // No one should set this to anything apart from token service.
                    // Non-standalone MR4devOps licenses get the fixed source label instead of the
                    // configured one; every other combination keeps the configured value.
                    if (!userLicense.IsStandalone && userLicense.LicenseDomain == LicenseDomain.MR4devOps)
                    {
                        sourceFieldValue = CONST_MR_SOURCE_FIELD_VALUE;
                    }

                    using (var client = new HttpClient())
                    {
                        var licenseTokenServiceAddress = ConfigurationManager.AppSettings["CopilotLicenseTokenServiceAddress"];
                        using (var newClient = new HttpClient())
                        {
                            newClient.BaseAddress = new Uri(licenseTokenServiceAddress);
                            newClient.DefaultRequestHeaders.Accept.Clear();
                            newClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                            newClient.Timeout = new TimeSpan(0, 10, 0);

                            // The URI is absolute again, so BaseAddress above does not decide the
                            // target.
                            var requestUri = licenseTokenServiceAddress + "/tokens/addStandaloneLicense";

                            // Called in static form, PostAsJsonAsync serializes userLicense,
                            // including the fields overwritten above, as the JSON body.
                            HttpResponseMessage response = HttpClientExtensions.PostAsJsonAsync(newClient, requestUri, userLicense).Result;

                            response.EnsureSuccessStatusCode();
                            if (response.IsSuccessStatusCode)
                            {
                                var stringResult = response.Content.ReadAsStringAsync().Result;
                                if (stringResult == null)
                                {
                                    DebugLogger.LogDebug("Failed to add Standalone license");
                                }
                                else
                                {
                                    newUserLicense = CommonUtility.Deserialize<StandaloneLicense>(stringResult);
                                    // The person is pushed to the form only after the service
                                    // returned a license; the name is the trimmed first and last
                                    // names joined by one space, e.g. " Ann " and "Lee " give "Ann
                                    // Lee".
                                    PushDataToWufoo(userLicense.FirstName.Trim() + " " + userLicense.LastName.Trim(), userLicense.OrganizationName, userLicense.EmailAddress, "", "",
                                        "", sourceFieldValue);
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
            finally
            {
                DebugLogger.LogEnd("UserController", "AddStandaloneLicenseTask");
            }

            return newUserLicense;
        }

        private JsonResult GetJsonResultFromOperationResultTag(OperationResult oAuthCallCoreResult)
        {
            // On success the page context is stored and the response carries the UI guid; a
            // failure is mapped from the WAStatusCode in Tag, and anything unmapped gets the
            // generic error at the end.
            if (oAuthCallCoreResult.OperationStatus == OperationStatusTypes.Success)
            {
                var completeUrlForVso = string.Empty;

                if (null != Request.Headers.GetValues("completeUrlForVso") && Request.Headers.GetValues("completeUrlForVso").Length > 0)
                {
                    // When the header is absent, CompleteUrlForVSO is still overwritten, with an
                    // empty string.
                    completeUrlForVso = System.Web.HttpUtility.UrlDecode(Request.Headers.GetValues("completeUrlForVso")[0]);
                }

                DebugLogger.LogDebug(string.Format("UserController.OAuthForExtensions() After OauthCallCore: Start - completeUrlForVso({0})", completeUrlForVso));

                CompleteUrlForVSO = completeUrlForVso;

                // The color code mapping is loaded only while ColorCodeDictionary is still null.
                if (null == ColorCodeDictionary)
                {
                    LoadColorCodeMappingXml();
                }

                //validate license
                if (null != LicenseInformation && LicenseInformation.LicenseType == LicenseType.Demo)
                {
                    return Json(new { success = false, showLicenseInfo = false, licenseMessage = "This feature is not included with your license." }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    return Json(new { success = true, uiGuid = this.GetCurrentUiGuid(true) }, JsonRequestBehavior.AllowGet);
                }
            }
            else if (null != oAuthCallCoreResult.Tag)
            {
                // The Tag is cast directly, so a failed result that carries a tag must carry a
                // WAStatusCode.
                var tag = (WAStatusCode)oAuthCallCoreResult.Tag;
                if (tag == WAStatusCode.UrlNotInVsoMode)
                {
                    return Json(new { success = false, msg = "Application is not working in VSO mode.", applicationLogLink = "" }, JsonRequestBehavior.AllowGet);
                }
                else if (tag == WAStatusCode.ParameterMissing)
                {
                    return Json(new { success = false, msg = "Parameters missing, see log for details.", applicationLogLink = "" }, JsonRequestBehavior.AllowGet);
                }
                else if (tag == WAStatusCode.AccessTokenValidationFail)
                {
                    // For token validation failures the service message goes in
                    // applicationLogLink, while msg holds fixed text.
                    var encodedMessage = oAuthCallCoreResult.Message;
                    return Json(new { success = false, msg = "Your account is currently not authorised to use this feature, please get access permissions and try again.", applicationLogLink = encodedMessage }, JsonRequestBehavior.AllowGet);
                }
                else if (tag == WAStatusCode.UserInformationCannotBeRecognized)
                {
                    return Json(new { success = false, msg = oAuthCallCoreResult.Message, applicationLogLink = "" }, JsonRequestBehavior.AllowGet);
                }
                else if (tag == WAStatusCode.AllFloatingConfigurationAreUsed)
                {
                    // With a floating-license configuration, running out of seats still counts as
                    // success with the message shown; otherwise it is a plain failure.
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.IsFloatingLicenseConfiguration))
                    {
                        return Json(new { success = true, licenseMessage = oAuthCallCoreResult.Message }, JsonRequestBehavior.AllowGet);
                    }
                    return Json(new { success = false, msg = oAuthCallCoreResult.Message, applicationLogLink = "" }, JsonRequestBehavior.AllowGet);
                }
                else if (tag == WAStatusCode.FailedToConnectToProject)
                {
                    return Json(new { success = false, msg = "Failed to connect to project.", applicationLogLink = "" }, JsonRequestBehavior.AllowGet);
                }
                else if (tag == WAStatusCode.FloatingConfigurationIsExpired)
                {
                    // Expired and not-activated floating states have no response of their own
                    // outside a floating-license configuration and fall through to the generic
                    // error below.
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.IsFloatingLicenseConfiguration))
                    {
                        return Json(new { success = true, licenseMessage = oAuthCallCoreResult.Message }, JsonRequestBehavior.AllowGet);
                    }
                }
                else if (tag == WAStatusCode.FloatingConfigurationIsNotActivated)
                {
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.IsFloatingLicenseConfiguration))
                    {
                        return Json(new { success = false, showLicenseInfo = false, licenseMessage = oAuthCallCoreResult.Message }, JsonRequestBehavior.AllowGet);
                    }
                }
            }

            return Json(new { success = false, msg = "Some error occurred on connecting. See logs for details.", applicationLogLink = "" }, JsonRequestBehavior.AllowGet);
        }

        [AllowAnonymous]
        public ActionResult EmbedHomePage()
        {
            // Only the ParameterMissing case changes the outcome; the is check keeps the cast from
            // failing when Tag holds something other than a WAStatusCode.
            var oAuthCallCoreResult = OAuthCallHandleCore(false, false);

            if (null != oAuthCallCoreResult)
            {
                if (oAuthCallCoreResult.Tag is WAStatusCode && (WAStatusCode)oAuthCallCoreResult.Tag == WAStatusCode.ParameterMissing)
                {
                    return RedirectToAction("EmbedOMInstructions", "VSOTorneTo4TFS");
                }
            }

            // A null action result makes MVC send an empty response.
            return null;
        }

        /// <summary>
        /// OAuth
        /// </summary>
        [AllowAnonymous]
        public JsonResult OAuthCallHandle()
        {
            var oAuthCallCoreResult = OAuthCallHandleCore(false, false);

            // After a successful OAuth every page-context header is read; each is optional and
            // defaults to empty when absent.
            if (oAuthCallCoreResult.OperationStatus == OperationStatusTypes.Success)
            {
                var versionId = string.Empty;
                if (null != Request.Headers.GetValues("versionId") && Request.Headers.GetValues("versionId").Length > 0)
                {
                    versionId = Request.Headers.GetValues("versionId")[0];
                }
                var reviewId = string.Empty;
                if (null != Request.Headers.GetValues("reviewId") && Request.Headers.GetValues("reviewId").Length > 0)
                {
                    reviewId = Request.Headers.GetValues("reviewId")[0];
                }
                var itemId = string.Empty;
                if (null != Request.Headers.GetValues("itemId") && Request.Headers.GetValues("itemId").Length > 0)
                {
                    itemId = System.Web.HttpUtility.UrlDecode(Request.Headers.GetValues("itemId")[0]);
                }
                var permissionTab = false; // Flag which is set in many to show permission/basic tabs so that nothing else is rendered.
                if (null != Request.Headers.GetValues("permissionTab") && Request.Headers.GetValues("permissionTab").Length > 0)
                {
                    // Convert.ToBoolean accepts "true" or "false" in any letter case; other text
                    // such as "1" throws FormatException, which this action does not catch.
                    if (!string.IsNullOrEmpty(Request.Headers.GetValues("permissionTab")[0]))
                        permissionTab = Convert.ToBoolean(Request.Headers.GetValues("permissionTab")[0] ?? "false"); // if not found, initialize
                }
                var relativeServerPath = string.Empty;
                if (null != Request.Headers.GetValues("relServerPath") && Request.Headers.GetValues("relServerPath").Length > 0)
                {
                    // Unlike the other headers, the server path is unescaped with
                    // Uri.UnescapeDataString, which leaves '+' unchanged; e.g. "%24%2FProj"
                    // becomes "$/Proj".
                    relativeServerPath = System.Uri.UnescapeDataString(Request.Headers.GetValues("relServerPath")[0]);
                }

                var completeUrlForVso = string.Empty;
                if (null != Request.Headers.GetValues("completeUrlForVso") && Request.Headers.GetValues("completeUrlForVso").Length > 0)
                {
                    completeUrlForVso = System.Web.HttpUtility.UrlDecode(Request.Headers.GetValues("completeUrlForVso")[0]);
                }

                var tfsServer = string.Empty;
                if (null != Request.Headers.GetValues("tfsServer") && Request.Headers.GetValues("tfsServer").Length > 0)
                {
                    tfsServer = System.Web.HttpUtility.UrlDecode(Request.Headers.GetValues("tfsServer")[0]);
                }

                var tfsCollection = string.Empty;
                if (null != Request.Headers.GetValues("tfsCollection") && Request.Headers.GetValues("tfsCollection").Length > 0)
                {
                    tfsCollection = System.Web.HttpUtility.UrlDecode(Request.Headers.GetValues("tfsCollection")[0]);
                }

                var selectedTab = string.Empty;
                if (null != Request.Headers.GetValues(SELECTED_TAB) && Request.Headers.GetValues(SELECTED_TAB).Length > 0)
                {
                    selectedTab = Request.Headers.GetValues(SELECTED_TAB)[0];
                }

                var moduleCommandType = string.Empty;
                if (null != Request.Headers.GetValues("moduleCommandType") && Request.Headers.GetValues("moduleCommandType").Length > 0)
                {
                    moduleCommandType = Request.Headers.GetValues("moduleCommandType")[0];
                }

                var tfsCollectionId = string.Empty;
                if (null != Request.Headers.GetValues("tfsCollectionId") && Request.Headers.GetValues("tfsCollectionId").Length > 0)
                {
                    tfsCollectionId = Request.Headers.GetValues("tfsCollectionId")[0];
                    // The collection id is stored as soon as it is read, before the tab check
                    // below can reject the request.
                    ProjectCollectionId = tfsCollectionId;
                }

                var projectName = string.Empty;
                if (null != Request.Headers.GetValues("tfsProject") && Request.Headers.GetValues("tfsProject").Length > 0)
                {
                    projectName = System.Web.HttpUtility.UrlDecode(Request.Headers.GetValues("tfsProject")[0]);
                }

                var projectId = string.Empty;
                if (null != Request.Headers.GetValues("tfsProjectId") && Request.Headers.GetValues("tfsProjectId").Length > 0)
                {
                    projectId = Request.Headers.GetValues("tfsProjectId")[0];
                }

                var teamName = string.Empty;
                if (null != Request.Headers.GetValues("teamName") && Request.Headers.GetValues("teamName").Length > 0)
                {
                    teamName = System.Web.HttpUtility.UrlDecode(Request.Headers.GetValues("teamName")[0]);
                }

                var teamGuid = string.Empty;
                if (null != Request.Headers.GetValues("teamId") && Request.Headers.GetValues("teamId").Length > 0)
                {
                    teamGuid = Request.Headers.GetValues("teamId")[0];
                }

                // A missing header means the default team; a present value follows the same
                // Convert.ToBoolean rules as permissionTab.
                var isDefaultTeam = true;
                if (null != Request.Headers.GetValues("isDefaultTeam") && Request.Headers.GetValues("isDefaultTeam").Length > 0)
                {
                    isDefaultTeam = Convert.ToBoolean(Request.Headers.GetValues("isDefaultTeam")[0]);
                }

                var tfsUserName = (null != Request.Headers.GetValues("userName") && Request.Headers.GetValues("userName").Length > 0) ?
                        System.Web.HttpUtility.UrlDecode(Request.Headers.GetValues("userName")[0]) : string.Empty;

                var cachedFileGuid = string.Empty;
                if (null != Request.Headers.GetValues("cachedFileGuid") && Request.Headers.GetValues("cachedFileGuid").Length > 0)
                {
                    cachedFileGuid = Request.Headers.GetValues("cachedFileGuid")[0];
                }

                DebugLogger.LogDebug(string.Format("UserController.OAuthSignIn() After OauthCallCore: Start - selectedTab({0}), reviewId({1}), completeUrlForVso({2})", selectedTab, reviewId, completeUrlForVso));

                // The tab name falls back from the header to the SelectedTab property and then to
                // the VSO.SelectedTab cookie.
                if (string.IsNullOrEmpty(selectedTab))
                {
                    selectedTab = SelectedTab;
                }

                if (string.IsNullOrEmpty(selectedTab))
                {
                    selectedTab = GetCookieValue("VSO.SelectedTab");
                }

                // Only a permission tab may proceed without any tab name.
                if (!permissionTab && string.IsNullOrEmpty(selectedTab))
                {
                    DebugLogger.LogError(string.Format("One or more parameters missing after oauthcallcore:  selectedTab({0})", selectedTab));
                    return Json(new { success = false, msg = "Parameters missing, see log for details.", applicationLogLink = "" }, JsonRequestBehavior.AllowGet);
                }

                // The resolved tab is saved so a later call lacking both the header and the
                // property can recover it from the cookie.
                SaveCookieValue("VSO.SelectedTab", selectedTab);
                DebugLogger.LogDebug(string.Format("##selectedTab({0})", selectedTab));

                ReviewId = reviewId;
                CompleteUrlForVSO = completeUrlForVso;

                if (null == ColorCodeDictionary)
                {
                    LoadColorCodeMappingXml();
                }

                // On success the Tag holds the UI guid, passed back as text; it stays empty when
                // there is no tag.
                var uiGuid = string.Empty;
                if (null != oAuthCallCoreResult.Tag)
                {
                    uiGuid = oAuthCallCoreResult.Tag.ToString();
                }

                var moduleCommandTypeTryParse = false;
                ExternalModuleCommandType moduleCommandTypeEnum = ExternalModuleCommandType.CreateNewBaseline;
                // GetLicenseInformation returns a pair: Item1 is the license type text and Item2
                // the license status, both copied into the node.
                var tupleLicenseInfo = GetLicenseInformation(LicenseInformation);

                // ExternalCommandId starts as ReviewId; the tab branches below may replace it, and
                // for a permission tab they are skipped so every field stays as read from the
                // headers.
                var result = new OAuthConnectionNode
                {
                    ExternalCommandId = ReviewId,
                    DomainName = UserDomain,
                    IsTfsUserStakeholder = IsTfsUserStakeHolder,
                    UiGuid = uiGuid,
                    CachedFileGuid = cachedFileGuid,
                    UserName = tfsUserName,
                    TeamName = teamName,
                    IsDefaultTeam = isDefaultTeam,
                    TeamGuid = teamGuid,
                    ProjectName = projectName,
                    ProjectId = projectId,
                    TfsCollectionId = tfsCollectionId,
                    ModuleCommandType = moduleCommandType,
                    CollectionName = tfsCollection,
                    ServerUrl = tfsServer,
                    CompleteUrlForVSO = completeUrlForVso,
                    RelativeServerPath = relativeServerPath,
                    Licensetype = CurrentLicenseType,
                    TextForLicenseType = tupleLicenseInfo.Item1,
                    LicenseStatus = tupleLicenseInfo.Item2
                };

                if (!permissionTab)
                {
                    // Tabs match by substring of the lowercased name. "ReviewMngt" keeps the
                    // review id; "ReviewManagement" keeps it only when ReviewId is non-empty,
                    // otherwise it matches the next branch and takes itemId.
                    if (selectedTab.ToLower().Contains("reviewmngt") || (selectedTab.ToLower().Contains("reviewmanagement") && !string.IsNullOrEmpty(ReviewId)))
                    {
                        result.ExternalCommandId = ReviewId;
                    }
                    else if (selectedTab.ToLower().Contains("simulation") || selectedTab.ToLower().Contains("model") || selectedTab.ToLower().Contains("usecase") || selectedTab.ToLower().Contains("reviewmngt") || selectedTab.ToLower().Contains("reviewmanagement") || selectedTab.ToLower().Contains("baseline") || (selectedTab.ToLower().Contains("diagram") && !string.IsNullOrEmpty(itemId)))
                    {
                        // Item-based tabs point the command at itemId; a tab containing "diagram"
                        // counts only when itemId is set, otherwise it reaches the final branch.
                        result.ExternalCommandId = itemId;
                        result.RelativeServerPath = relativeServerPath;
                    }
                    else if (selectedTab.ToLower().Contains("traceability"))
                    {
                        // Traceability uses the server path itself as the command id and keeps the
                        // cached file guid from the header.
                        result.CachedFileGuid = cachedFileGuid;
                        result.ExternalCommandId = relativeServerPath;
                        result.RelativeServerPath = relativeServerPath;
                    }
                    else if (selectedTab.ToLower().Contains("smartdocs") || selectedTab.ToLower().Contains("versionpackages"))
                    {
                        // Document and version tabs also use the server path as the command id,
                        // and are the only tabs that receive VersionId.
                        result.ExternalCommandId = relativeServerPath;
                        result.RelativeServerPath = relativeServerPath;
                        result.VersionId = versionId;
                    }
                    else
                    {
                        // Any other tab clears the server path read from the header, while
                        // ExternalCommandId keeps ReviewId.
                        result.RelativeServerPath = string.Empty;
                    }

                    if (!string.IsNullOrEmpty(result.ModuleCommandType))
                    {
                        // Parsing ignores case; as with any Enum.TryParse, a numeric string such
                        // as "0" also parses.
                        moduleCommandTypeTryParse = Enum.TryParse<ExternalModuleCommandType>(result.ModuleCommandType, true, out moduleCommandTypeEnum);
                    }
                    // Either a command id or a recognised module command marks the node as an
                    // external command, and both flags move together; e.g. tab "settings" with
                    // empty ReviewId and no moduleCommandType leaves both false.
                    if (!string.IsNullOrEmpty(result.ExternalCommandId) || moduleCommandTypeTryParse)
                    {
                        result.ExternalCommand = true;
                        result.ProjectConnectedSuccessfully = true;
                    }
                    else
                    {
                        result.ExternalCommand = false;
                        result.ProjectConnectedSuccessfully = false;
                    }
                }

                DebugLogger.LogDebug("UserController.OAuthSignIn(): End");
                return Json(new { success = true, result = result }, JsonRequestBehavior.AllowGet);
            }
            else if (null != oAuthCallCoreResult.Tag)
            {
                // Failures follow the same mapping as GetJsonResultFromOperationResultTag, except
                // for FailedToConnectToProject.
                var tag = (WAStatusCode)oAuthCallCoreResult.Tag;
                if (tag == WAStatusCode.UrlNotInVsoMode)
                {
                    return Json(new { success = false, msg = "Application is not working in VSO mode.", applicationLogLink = "" }, JsonRequestBehavior.AllowGet);
                }
                else if (tag == WAStatusCode.ParameterMissing)
                {
                    return Json(new { success = false, msg = "Parameters missing, see log for details.", applicationLogLink = "" }, JsonRequestBehavior.AllowGet);
                }
                else if (tag == WAStatusCode.AccessTokenValidationFail)
                {
                    var encodedMessage = oAuthCallCoreResult.Message;
                    return Json(new { success = false, msg = "Your account is currently not authorised to use this feature, please get access permissions and try again.", applicationLogLink = encodedMessage }, JsonRequestBehavior.AllowGet);
                }
                else if (tag == WAStatusCode.UserInformationCannotBeRecognized)
                {
                    return Json(new { success = false, msg = oAuthCallCoreResult.Message, applicationLogLink = "" }, JsonRequestBehavior.AllowGet);
                }
                else if (tag == WAStatusCode.AllFloatingConfigurationAreUsed)
                {
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.IsFloatingLicenseConfiguration))
                    {
                        return Json(new { success = true, licenseMessage = oAuthCallCoreResult.Message }, JsonRequestBehavior.AllowGet);
                    }
                    return Json(new { success = false, msg = oAuthCallCoreResult.Message, applicationLogLink = "" }, JsonRequestBehavior.AllowGet);
                }
                else if (tag == WAStatusCode.FailedToConnectToProject)
                {
                    // Here a failed project connection answers success true with the message,
                    // whereas GetJsonResultFromOperationResultTag answers it with success false.
                    return Json(new { success = true, msg = "Failed to connect to project." }, JsonRequestBehavior.AllowGet);
                }
                else if (tag == WAStatusCode.FloatingConfigurationIsExpired)
                {
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.IsFloatingLicenseConfiguration))
                    {
                        return Json(new { success = true, licenseMessage = oAuthCallCoreResult.Message }, JsonRequestBehavior.AllowGet);
                    }
                }
                else if (tag == WAStatusCode.FloatingConfigurationIsNotActivated)
                {
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.IsFloatingLicenseConfiguration))
                    {
                        return Json(new { success = false, licenseMessage = oAuthCallCoreResult.Message }, JsonRequestBehavior.AllowGet);
                    }
                }
            }

            // The message is URL-encoded, e.g. "Bad token" becomes "Bad+token"; a null message
            // encodes to null, so the generic text is sent instead.
            var encodedMes = HttpUtility.UrlEncode(oAuthCallCoreResult.Message);
            return Json(new { success = false, msg = encodedMes ?? "Some error occurred on connecting. See logs for details.", applicationLogLink = "" }, JsonRequestBehavior.AllowGet);

        }
    }
}
