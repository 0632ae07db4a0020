/*
 * Exposes MVC actions that the browser calls with JSON to manage work-item variants and the
 * sub-package and linked-package relations between version packages. Each action forwards the
 * request to a remote service and reshapes the reply. It builds an absolute URL from the
 * configured service address, the inherited SERVICE_VARIANT_MANAGEMENT segment, and its own path
 * and query. It then opens a new HttpClient with a JSON Accept header, the inherited TokenKey in a
 * tokenkey header and a ten-minute timeout, and sends one GET, POST or DELETE. The reply is read
 * into a typed object or a bool and returned as an anonymous JSON object with a success flag and
 * an errorMessage, and in most actions a data member. In most actions, transport and status
 * failures are caught, logged through DebugLogger and put in errorMessage, so the client does not
 * get an HTTP error. Apart from the service address field and the inherited token, the actions
 * share no state.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Helpers;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Entities.Variant_Management;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Mvc;

namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// Controller whose actions act only as a relay to the variant and version-management service,
    /// each logging its start and end through DebugLogger around the call. It relies on
    /// BaseController for TokenKey, SERVICE_VARIANT_MANAGEMENT and GetTimeZoneOffsetByUtcSetting.
    /// </summary>
    public class VariantManagementController : BaseController
    {
        #region Constructor or property(variable, objects..) etc

        /// <summary>
        /// Read from the ServiceAddress app setting each time the controller is created, and used
        /// both as the URL prefix and as the client's BaseAddress. If the key is absent the value
        /// is null, so new Uri(mServiceAddress) throws ArgumentNullException inside each action's
        /// try block, and the general catch turns it into errorMessage.
        /// </summary>
        string mServiceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

        /// <summary>
        /// Percent-encodes a value for use in a query string with Uri.EscapeDataString, and maps
        /// null and empty input to an empty string so a missing argument yields "name=" instead of
        /// the literal text null. For example "a b&amp;c" becomes "a%20b%26c", so the ampersand
        /// cannot start a new query parameter.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : Uri.EscapeDataString(value);
        }

        #endregion Constructor or property(variable, objects..) etc

        #region Variant Management Related Services

        /// <summary>
        /// Fetches the variants of one source work item with a GET and returns them as newVaraints.
        /// The result is null whenever success is false.
        /// </summary>
        [HttpGet]
        public async Task<JsonResult> GetAllVariants(int sourceWorkItemId)
        {
            DebugLogger.LogStart(nameof(VariantManagementController), nameof(GetAllVariants));

            bool success = false;
            string errorMessage = string.Empty;
            VariantCollection newVaraints = null;

            // The id is an int, so it needs no escaping; for sourceWorkItemId 42 the query becomes
            // ?sourceWorkItemId=42 after the path.
            var parameters = $"/VariantManagement/GetVariant?sourceWorkItemId={sourceWorkItemId}";
            var uri = $"{mServiceAddress}{SERVICE_VARIANT_MANAGEMENT}{parameters}";


            try
            {
                // A fresh client is created and disposed per request, so the headers set below
                // apply only to this one call.
                using (var client = new HttpClient())
                {
                    var tokenKey = TokenKey;
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    // TimeSpan(0, 10, 0) is ten minutes; a request still running at that point is
                    // cancelled and the resulting exception lands in the catch blocks.
                    client.Timeout = new TimeSpan(0, 10, 0);

                    var response = await client.GetAsync(uri);
                    // EnsureSuccessStatusCode throws HttpRequestException for a non-2xx status, so
                    // a failing service reply is reported through the catch blocks with that
                    // exception's message as errorMessage.
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        newVaraints = await response.Content.ReadAsAsync<VariantCollection>();
                        success = true;
                    }
                    else
                    {
                        var exception = await response.Content.ReadAsAsync<ExceptionDetails>();

                        //alert the user
                        if (exception == null)
                        {
                            response.EnsureSuccessStatusCode();
                            return null;
                        }

                        DebugLogger.LogError(exception.Details);
                        errorMessage = exception.Details;

                    }
                }
            }
            catch (AggregateException ex)
            {
                // Only the first inner exception is logged and reported; when there is none the
                // whole aggregate is logged and errorMessage becomes null.
                DebugLogger.LogError(ex.InnerException ?? ex);
                errorMessage = ex.InnerException?.Message;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                errorMessage = ex.Message;
            }
            DebugLogger.LogEnd(nameof(VariantManagementController), nameof(GetAllVariants));
            // MVC refuses to return JSON to a GET request unless JsonRequestBehavior.AllowGet is
            // given, which this HttpGet action needs.
            return Json(new { success, errorMessage, newVaraints }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Creates new variants from a posted collection. It validates the collection itself, drops
        /// null entries, sanitizes each LinkComment, logs but keeps entries with doubtful or empty
        /// URLs, and posts the surviving list. Each early return happens inside try, so the finally
        /// block still writes the end log.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> CreateNewVariants(CreateVariantInfoCollection variants)
        {
            // The start and end logs name the action with the literal CreateNewVariant, so log
            // searches must use that text and not the method name.
            DebugLogger.LogStart(nameof(VariantManagementController), "CreateNewVariant");

            bool success = false;
            string errorMessage = string.Empty;
            VariantCollection newVaraints = null;

            try
            {
                // Validate input parameters
                if (variants == null)
                {
                    // Each validation failure returns success false with a specific errorMessage
                    // and a null newVaraints, without contacting the service.
                    errorMessage = "Variants collection cannot be null.";
                    DebugLogger.LogError(errorMessage);
                    return Json(new { success, errorMessage, newVaraints });
                }

                if (variants.VariantInfoCollection == null)
                {
                    errorMessage = "Variant info collection cannot be null.";
                    DebugLogger.LogError(errorMessage);
                    return Json(new { success, errorMessage, newVaraints });
                }

                if (variants.VariantInfoCollection.Count == 0)
                {
                    errorMessage = "Variant info collection cannot be empty.";
                    DebugLogger.LogError(errorMessage);
                    return Json(new { success, errorMessage, newVaraints });
                }

                var parameters = $"/VariantManagement/CreateNewVariant";
                var uri = $"{mServiceAddress}{SERVICE_VARIANT_MANAGEMENT}{parameters}";

                // Additional validation for each variant
                var validVariants = new List<CreateVariantInfo>();
                // Only null entries are removed; every non-null entry reaches validVariants
                // whatever its URL or comment holds, so the posted count equals the input count
                // minus its nulls.
                foreach (var variant in variants.VariantInfoCollection)
                {
                    if (variant == null)
                    {
                        DebugLogger.LogInfo("Skipping null variant info item.");
                        continue;
                    }

                    // Sanitize LinkComment to prevent HTML injection
                    if (!string.IsNullOrEmpty(variant.LinkComment))
                    {
                        // The sanitized text is written back onto the caller's object, so the same
                        // instance that is posted carries the cleaned comment.
                        variant.LinkComment = SecurityHelper.SanitizeInput(variant.LinkComment);
                    }

                    // Validate WorkItemURL if provided
                    if (!string.IsNullOrEmpty(variant.WorkItemURL))
                    {
                        // A warning is logged only when the URL both fails
                        // CommonUtility.IsValidUrl and lacks the text workitems; a URL that passes
                        // either test is not logged, and in neither case is the entry dropped.
                        if (!CommonUtility.IsValidUrl(variant.WorkItemURL) && !variant.WorkItemURL.Contains("workitems"))
                        {
                            // Log warning but don't fail the entire operation
                            DebugLogger.LogInfo($"Invalid URL format for WorkItem {variant.WorkItemId}: {variant.WorkItemURL}");
                        }
                    }
                    else
                    {
                        // An empty or null WorkItemURL is allowed; the entry is kept and only an
                        // info line records it.
                        DebugLogger.LogInfo($"Empty WorkItemURL for WorkItem {variant.WorkItemId}, adding anyway.");
                    }

                    validVariants.Add(variant);
                }

                // Reached when every entry was null, for example a collection of three nulls; the
                // call is then refused with an error rather than posting an empty list.
                if (validVariants.Count == 0)
                {
                    errorMessage = "No valid variant information found after validation.";
                    DebugLogger.LogError(errorMessage);
                    return Json(new { success, errorMessage, newVaraints });
                }

                // Update the collection with validated items
                variants.VariantInfoCollection = validVariants;

                using (var client = new HttpClient())
                {
                    var tokenKey = TokenKey;
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The body is the caller's collection object, whose VariantInfoCollection now
                    // holds only the filtered list, so the service never receives null entries.
                    var response = await client.PostAsJsonAsync(uri, variants);
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        newVaraints = await response.Content.ReadAsAsync<VariantCollection>();
                        success = true;
                    }
                    else
                    {
                        var exception = await response.Content.ReadAsAsync<ExceptionDetails>();

                        //alert the user
                        if (exception == null)
                        {
                            response.EnsureSuccessStatusCode();
                            return null;
                        }

                        DebugLogger.LogError(exception.Details);
                        errorMessage = exception.Details;
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                // Falls back to a fixed message when the aggregate has no inner exception, so
                // errorMessage is not null on this path.
                errorMessage = ex.InnerException?.Message ?? "An aggregate exception occurred.";
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                errorMessage = ex.Message;
            }
            finally
            {
                // Runs on every exit from try, including the four validation returns and any
                // exception.
                DebugLogger.LogEnd(nameof(VariantManagementController), "CreateNewVariant");
            }

            return Json(new { success, errorMessage, newVaraints });
        }
        /// <summary>
        /// Turns existing work items into variants of a source item. The posted info must have a
        /// source work item, at least one target work item and a non-empty target project GUID, or
        /// the action returns an error without calling the service.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> CreateExistingWorkitemAsVariant(CreateExistingVariantInfo createExistingVariantInfo)
        {
            DebugLogger.LogStart(nameof(VariantManagementController), nameof(CreateExistingWorkitemAsVariant));

            bool success = false;
            string errorMessage = string.Empty;
            VariantCollection newVaraints = null;

            try
            {
                // Validate input parameters
                if (createExistingVariantInfo == null)
                {
                    errorMessage = "Create existing variant info cannot be null.";
                    DebugLogger.LogError(errorMessage);
                    return Json(new { success, errorMessage, newVaraints });
                }

                if (createExistingVariantInfo.SourceWorkItem == null)
                {
                    errorMessage = "Source work item cannot be null.";
                    DebugLogger.LogError(errorMessage);
                    return Json(new { success, errorMessage, newVaraints });
                }

                // A null list and an empty list are both rejected with the same message.
                if (createExistingVariantInfo.TargetWorkItems == null || createExistingVariantInfo.TargetWorkItems.Count == 0)
                {
                    errorMessage = "Target work items collection cannot be null or empty.";
                    DebugLogger.LogError(errorMessage);
                    return Json(new { success, errorMessage, newVaraints });
                }

                // Guid.Empty is the all-zero GUID, which is what an unset GUID property holds
                // after model binding.
                if (createExistingVariantInfo.TargetProjectGuid == Guid.Empty)
                {
                    errorMessage = "Target project GUID cannot be empty.";
                    DebugLogger.LogError(errorMessage);
                    return Json(new { success, errorMessage, newVaraints });
                }

                var parameters = $"/VariantManagement/CreateVariantWithExisting";
                var uri = $"{mServiceAddress}{SERVICE_VARIANT_MANAGEMENT}{parameters}";

                // Sanitize LinkComment if provided
                if (!string.IsNullOrEmpty(createExistingVariantInfo.LinkComment))
                {
                    // The comment is replaced in place before posting; an empty or null comment is
                    // sent unchanged.
                    createExistingVariantInfo.LinkComment = SecurityHelper.SanitizeInput(createExistingVariantInfo.LinkComment);
                }

                using (var client = new HttpClient())
                {
                    var tokenKey = TokenKey;
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The whole info object, including the sanitized comment, is serialized as the
                    // JSON body.
                    var response = await client.PostAsJsonAsync(uri, createExistingVariantInfo);
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        newVaraints = await response.Content.ReadAsAsync<VariantCollection>();
                        success = true;
                    }
                    else
                    {
                        var exception = await response.Content.ReadAsAsync<ExceptionDetails>();

                        //alert the user
                        if (exception == null)
                        {
                            response.EnsureSuccessStatusCode();
                            return null;
                        }

                        DebugLogger.LogError(exception.Details);
                        errorMessage = exception.Details;
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                errorMessage = ex.InnerException?.Message ?? "An aggregate exception occurred.";
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                errorMessage = ex.Message;
            }
            finally
            {
                DebugLogger.LogEnd(nameof(VariantManagementController), nameof(CreateExistingWorkitemAsVariant));
            }

            return Json(new { success, errorMessage, newVaraints });
        }
        /// <summary>
        /// Removes a variant relation for one work item by POSTing the id to the delete endpoint,
        /// with the fetch level taken from a string argument.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> RemoveVariants(int variantWorkItemId, string variantFetchString)
        {
            DebugLogger.LogStart(nameof(VariantManagementController), nameof(RemoveVariants));

            bool success = false;
            string errorMessage = string.Empty;
            VariantFetchLevel parsedVariantFetchLevel;
            // Enum.TryParse with this overload matches member names case-sensitively and also
            // accepts numeric text. The info log is written only when parsing succeeds.
            if (Enum.TryParse(variantFetchString, out parsedVariantFetchLevel))
            {
                DebugLogger.LogInfo($"RemoveVariants Info -> variantWorkItemId:{variantWorkItemId}, variantFetchString:{parsedVariantFetchLevel}");
            }

            // The parsed enum is written into the query by name through its ToString form.
            var parameters = $"/VariantManagement/DeleteVariant?variantFetchLevel={parsedVariantFetchLevel}";
            var uri = $"{mServiceAddress}{SERVICE_VARIANT_MANAGEMENT}{parameters}";

            try
            {
                using (var client = new HttpClient())
                {
                    var tokenKey = TokenKey;
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The work item id is sent as the whole JSON body, a bare number, not as a
                    // query value.
                    var response = await client.PostAsJsonAsync(uri, variantWorkItemId);
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        // success is the service's own bool answer, so a completed call that the
                        // service answers with false reports success false and an empty
                        // errorMessage.
                        success = await response.Content.ReadAsAsync<bool>();
                    }
                    else
                    {
                        var exception = await response.Content.ReadAsAsync<ExceptionDetails>();

                        //alert the user
                        if (exception == null)
                        {
                            response.EnsureSuccessStatusCode();
                            return null;
                        }

                        DebugLogger.LogError(exception.Details);
                        errorMessage = exception.Details;
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                errorMessage = ex.InnerException?.Message;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                errorMessage = ex.Message;
            }
            DebugLogger.LogEnd(nameof(VariantManagementController), nameof(RemoveVariants));
            return Json(new { success, errorMessage });
        }
        /// <summary>
        /// Replaces the link comment of one variant work item. The id travels in the query and the
        /// comment as the JSON body.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> UpdatedVariantComments(int variantId, string updatedComment)
        {
            DebugLogger.LogStart(nameof(VariantManagementController), nameof(UpdatedVariantComments));

            bool success = false;
            string errorMessage = string.Empty;

            // variantId is sent under the query name workItemId, which is the name the service
            // endpoint reads.
            var parameters = $"/VariantManagement/UpdateVariantLinkComment?workItemId={variantId}";
            var uri = $"{mServiceAddress}{SERVICE_VARIANT_MANAGEMENT}{parameters}";

            try
            {
                using (var client = new HttpClient())
                {
                    var tokenKey = TokenKey;
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The comment is sanitized as on the create paths, then posted as a JSON
                    // string.
                    if (!string.IsNullOrEmpty(updatedComment))
                    {
                        updatedComment = SecurityHelper.SanitizeInput(updatedComment);
                    }
                    var response = await client.PostAsJsonAsync(uri, updatedComment);
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        // As in RemoveVariants, success reflects the service's answer, not just
                        // that the HTTP call completed.
                        success = await response.Content.ReadAsAsync<bool>();
                    }
                    else
                    {
                        var exception = await response.Content.ReadAsAsync<ExceptionDetails>();

                        //alert the user
                        if (exception == null)
                        {
                            response.EnsureSuccessStatusCode();
                            return null;
                        }

                        DebugLogger.LogError(exception.Details);
                        errorMessage = exception.Details;
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                errorMessage = ex.InnerException?.Message;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                errorMessage = ex.Message;
            }
            DebugLogger.LogEnd(nameof(VariantManagementController), nameof(UpdatedVariantComments));
            return Json(new { success, errorMessage });
        }
        /// <summary>
        /// Asks the service whether variants already exist for one source work item, using the
        /// ExistingVariant fetch level. It returns success for the call and variantExistInTarget
        /// for the answer.
        /// </summary>
        [HttpGet]
        public async Task<JsonResult> CheckVariantExistInTarget(int sourceWorkItemId)
        {
            DebugLogger.LogStart(nameof(VariantManagementController), nameof(CheckVariantExistInTarget));

            bool success = false;
            string errorMessage = string.Empty;
            bool variantExistInTarget = false;
            // The endpoint takes a list of ids in the body, so the single id is wrapped in a
            // one-element array.
            int[] workitemids = { sourceWorkItemId };

            VariantFetchLevel variantFetchLevel = VariantFetchLevel.ExistingVariant;
            // The fetch level is fixed here rather than taken from the caller; ToString gives the
            // member name ExistingVariant.
            var parameters = $"/VariantManagement/IsVariantExists?variantFetchLevel={variantFetchLevel.ToString()}";
            var uri = $"{mServiceAddress}{SERVICE_VARIANT_MANAGEMENT}{parameters}";

            try
            {
                using (var client = new HttpClient())
                {
                    var tokenKey = TokenKey;
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);


                    var response = await client.PostAsJsonAsync(uri, workitemids);
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        // Here success means only that the call completed, while
                        // variantExistInTarget holds the service's bool, so success true with
                        // variantExistInTarget false means no variant was found.
                        variantExistInTarget = await response.Content.ReadAsAsync<bool>();
                        success = true;
                    }
                    else
                    {
                        var exception = await response.Content.ReadAsAsync<ExceptionDetails>();

                        //alert the user
                        if (exception == null)
                        {
                            response.EnsureSuccessStatusCode();
                            return null;
                        }

                        DebugLogger.LogError(exception.Details);
                        errorMessage = exception.Details;

                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                errorMessage = ex.InnerException?.Message;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                errorMessage = ex.Message;
            }
            DebugLogger.LogEnd(nameof(VariantManagementController), nameof(CheckVariantExistInTarget));
            return Json(new { success, errorMessage, variantExistInTarget }, JsonRequestBehavior.AllowGet);
        }

        #endregion

        #region SmartDocs Versioning

        /// <summary>
        /// Sends an array of version package DTOs to the switchVariant endpoint and returns the
        /// deserialized SmartDocsResult as data.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> SwitchVariant(VersionPackageSmartDocsDTO[] versionPackageSmartDocsDTO, int targetProjectId)
        {
            DebugLogger.LogStart(nameof(VariantManagementController), nameof(SwitchVariant));

            bool success = false;
            string errorMessage = string.Empty;
            SmartDocsResult smdResult = null;

            // The targetProjectId argument is sent under the query name targetWorkItemId.
            var parameters = $"/versionManagement/switchVariant?targetWorkItemId={targetProjectId}";

            var uri = $"{mServiceAddress}{SERVICE_VARIANT_MANAGEMENT}{parameters}";

            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);


                    // Unlike the variant actions above, no EnsureSuccessStatusCode call comes
                    // first, so the status check below decides between reading the result and
                    // reading ExceptionDetails.
                    var response = client.PostAsJsonAsync(uri, versionPackageSmartDocsDTO).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        var responseJson = response.Content.ReadAsStringAsync().Result;

                        if (responseJson == null)
                        {
                            DebugLogger.LogInfo($"(VariantManagementController.SwitchVariant) Service response str is null");
                        }
                        else
                        {
                            success = true;
                            // The body is read as raw text and handed to
                            // CommonUtility.Deserialize; success is set before deserializing, so
                            // if Deserialize throws, the catch blocks run with success already
                            // true.
                            smdResult = CommonUtility.Deserialize<SmartDocsResult>(responseJson);
                        }
                    }
                    else
                    {
                        var exception = await response.Content.ReadAsAsync<ExceptionDetails>();

                        //alert the user
                        if (exception == null)
                        {
                            response.EnsureSuccessStatusCode();
                            return null;
                        }

                        DebugLogger.LogError(exception.Details);
                        errorMessage = exception.Details;
                    }
                }
            }
            catch (AggregateException ex)
            {
                // In this action the catch blocks only log; errorMessage keeps whatever value it
                // had, which is empty unless ExceptionDetails were read first.
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(nameof(VariantManagementController), nameof(SwitchVariant));
            // The result is returned under the name data, next to success and errorMessage.
            return Json(new { data = smdResult, success, errorMessage });
        }
        
        /// <summary>
        /// Posts a CreateReplaceVariantInfoCollection to createReplaceVariant and returns the list
        /// of SmartDocsResult objects as data. Errors are handled as in SwitchVariant, and
        /// exceptions are only logged.
        /// </summary>
        public async Task<JsonResult> CreateReplaceVariant(CreateReplaceVariantInfoCollection CreateReplaceVariantInfoCollection)
        {
            DebugLogger.LogStart(nameof(VariantManagementController), nameof(CreateReplaceVariant));

            bool success = false;
            string errorMessage = string.Empty;
            List<SmartDocsResult> smdResult = null;

            var parameters = $"/versionManagement/createReplaceVariant";

            var uri = $"{mServiceAddress}{SERVICE_VARIANT_MANAGEMENT}{parameters}";

            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    var response = client.PostAsJsonAsync(uri, CreateReplaceVariantInfoCollection).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        var responseJson = response.Content.ReadAsStringAsync().Result;

                        if (responseJson == null)
                        {
                            DebugLogger.LogInfo($"(VariantManagementController.CreateReplaceVariant) Service response str is null");
                        }
                        else
                        {
                            success = true;
                            // The reply is a JSON array, so it is deserialized into a list, one
                            // SmartDocsResult per entry the service returns.
                            smdResult = CommonUtility.Deserialize<List<SmartDocsResult>>(responseJson);
                        }
                    }
                    else
                    {
                        var exception = await response.Content.ReadAsAsync<ExceptionDetails>();

                        //alert the user
                        if (exception == null)
                        {
                            response.EnsureSuccessStatusCode();
                            return null;
                        }

                        DebugLogger.LogError(exception.Details);
                        errorMessage = exception.Details;
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(nameof(VariantManagementController), nameof(CreateReplaceVariant));
            return Json(new { data = smdResult, success, errorMessage });
        }
        /// <summary>
        /// Deletes the variant link between two version packages. The anti-forgery attribute makes
        /// MVC reject a request without a valid token before this body runs.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<JsonResult> RemovePackageVariantLink(string fromPackageId, string toPackageId)
        {
            DebugLogger.LogStart(nameof(VariantManagementController), nameof(RemovePackageVariantLink));

            bool result = false;
            string errorMessage = string.Empty;

            var tzOffset = GetTimeZoneOffsetByUtcSetting(null, null);
            // Both package ids are strings from the client, so they are escaped before being
            // placed in the query; null ids become empty values.
            var parameters = $@"/versionManagement/removePackageVariantLink?fromPackageId={EscapeQueryValue(fromPackageId)}&toPackageId={EscapeQueryValue(toPackageId)}";
            var uri = $"{mServiceAddress}{SERVICE_VARIANT_MANAGEMENT}{parameters}";

            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The request is built as an HttpRequestMessage with the DELETE method and no
                    // body, because all data is in the query.
                    var value = new HttpRequestMessage
                    {
                        Method = HttpMethod.Delete,
                        RequestUri = new Uri(uri)
                    };

                    var response = client.SendAsync(value).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // The service's bool is stored in result, which is returned as success, so
                        // success false with an empty errorMessage means the service declined the
                        // removal.
                        result = response.Content.ReadAsAsync<bool>().Result;
                    }
                    else
                    {
                        var exception = await response.Content.ReadAsAsync<ExceptionDetails>();

                        //alert the user
                        if (exception == null)
                        {
                            response.EnsureSuccessStatusCode();
                            return null;
                        }

                        errorMessage = exception.Details;
                        DebugLogger.LogError(exception.Details);
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                errorMessage = ex.InnerException?.Message;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                errorMessage = ex.Message;
            }

            DebugLogger.LogEnd(nameof(VariantManagementController), nameof(RemovePackageVariantLink));
            // AllowGet is passed although the action is HttpPost; it only permits GET responses
            // and has no effect on POST.
            return Json(new { success = result, errorMessage }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Posts a list of work item ids and returns a dictionary from work item id to group text.
        /// The dictionary is sent to the client as a JSON string, not as a nested object.
        /// </summary>
        public async Task<JsonResult> GetWorkItemVariantGroups(List<int> workItemIds)
        {
            DebugLogger.LogStart(nameof(VariantManagementController), nameof(GetWorkItemVariantGroups));

            bool success = false;
            string errorMessage = string.Empty;
            Dictionary<int, string> variantGroups = null;

            // The path is built in two steps, so the final URL ends in
            // /VariantManagement/GetWorkItemVariantGroups.
            var parameters = $"/VariantManagement/";
            var uri = $"{mServiceAddress}{SERVICE_VARIANT_MANAGEMENT}{parameters}";
            uri = $"{uri}GetWorkItemVariantGroups";

            try
            {
                using (var client = new HttpClient())
                {
                    var tokenKey = TokenKey;
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The id list is the JSON body, so an empty list is sent as [] and the result
                    // depends on the service.
                    var response = client.PostAsJsonAsync(uri, workItemIds).Result;
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        var responseJson = response.Content.ReadAsStringAsync().Result;

                        if (responseJson == null)
                        {
                            DebugLogger.LogInfo($"(VariantManagementController.GetWorkItemVariantGroups() Service response variantGroups is null");
                        }
                        else
                        {
                            // The service's JSON is parsed into Dictionary<int, string>, whose
                            // integer keys come from the JSON property names.
                            variantGroups = CommonUtility.Deserialize<Dictionary<int, string>>(responseJson);
                            success = true;
                        }
                    }
                    else
                    {
                        var exception = await response.Content.ReadAsAsync<ExceptionDetails>();

                        if (exception == null)
                        {
                            response.EnsureSuccessStatusCode();
                            return null;
                        }

                        DebugLogger.LogError(exception.Details);
                        errorMessage = exception.Details;
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                errorMessage = ex.InnerException?.Message;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                errorMessage = ex.Message;
            }

            // The dictionary is serialized again into a string. Integer keys become JSON property
            // names, for example {"12":"A"}, and a null dictionary after a failure becomes the
            // text null, so the client must parse data a second time.
            string workItemVariantGroups = Newtonsoft.Json.JsonConvert.SerializeObject(variantGroups);

            DebugLogger.LogEnd(nameof(VariantManagementController), nameof(GetWorkItemVariantGroups));
            return Json(new { data = workItemVariantGroups, success, errorMessage });
        }

        /// <summary>
        /// Returns the variants that belong to the same group as one work item. The id is in the
        /// query and the POST body is an empty JSON object.
        /// </summary>
        public async Task<JsonResult> GetWorkItemVariantsOfSameGroup(int workItemId)
        {
            DebugLogger.LogStart(nameof(VariantManagementController), nameof(GetWorkItemVariantsOfSameGroup));
            bool success = false;
            string errorMessage = string.Empty;
            List<Variant> variants = null;

            var parameters = $"/VariantManagement/GetWorkItemVariantsOfSameGroup?workItemId={workItemId}";
            var uri = $"{mServiceAddress}{SERVICE_VARIANT_MANAGEMENT}{parameters}";

            try
            {
                using (var client = new HttpClient())
                {
                    var tokenKey = TokenKey;
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // new { } serializes to {}, so the body has content but carries no data.
                    var response = client.PostAsJsonAsync(uri, new { }).Result;
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        var responseJson = response.Content.ReadAsStringAsync().Result;

                        // An empty reply body is treated as no variants: data becomes an empty
                        // list and success is true, not an error.
                        if(string.IsNullOrEmpty(responseJson))
                        {
                            variants = new List<Variant>();
                            DebugLogger.LogInfo($"(VariantManagementController.GetWorkItemVariantsOfSameGroup() Service response variantGroups is null");
                        }
                        else
                        {
                            variants = CommonUtility.Deserialize<List<Variant>>(responseJson);
                        }
                        // success is set for both branches, so an empty list and a filled list
                        // both report success.
                        success = true;
                    }
                    else
                    {
                        var exception = await response.Content.ReadAsAsync<ExceptionDetails>();
                        //alert the user
                        if (exception == null)
                        {
                            response.EnsureSuccessStatusCode();
                            return null;
                        }

                        DebugLogger.LogError(exception.Details);
                        errorMessage = exception.Details;
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                errorMessage = ex.InnerException?.Message;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                errorMessage = ex.Message;
            }

            DebugLogger.LogEnd(nameof(VariantManagementController), nameof(GetWorkItemVariantsOfSameGroup));
            return Json(new { data = variants, success, errorMessage });
        }

        /// <summary>
        /// Creates a sub-package link from one package to another. The ids and an optional comment
        /// go in the query, and propagationType is fixed to 1.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> CreateSubPackageLink(string fromPackageId, string toPackageId, string comments = "")
        {
            DebugLogger.LogStart(nameof(VariantManagementController), nameof(CreateSubPackageLink));
            bool success = false;
            string errorMessage = string.Empty;

            // comments defaults to an empty string, which EscapeQueryValue leaves empty, giving
            // comments= in the query.
            var parameters = $"/versionManagement/createSubPackageLink?fromPackageId={EscapeQueryValue(fromPackageId)}&toPackageId={EscapeQueryValue(toPackageId)}&comments={EscapeQueryValue(comments)}&propagationType=1";

            bool result = false;

            var uri = $"{mServiceAddress}{SERVICE_VARIANT_MANAGEMENT}{parameters}";

            try
            {
                using (var client = new HttpClient())
                {
                    var tokenKey = TokenKey;
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // fromPackageId is also sent as a JSON string body, in addition to being in
                    // the query.
                    var response = await client.PostAsJsonAsync(uri, fromPackageId);
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        // data carries the service's bool result, while success only records that
                        // the call and the read completed.
                        result = await response.Content.ReadAsAsync<bool>();
                        success = true;
                    }
                    else
                    {
                        var exception = await response.Content.ReadAsAsync<ExceptionDetails>();

                        //alert the user
                        if (exception == null)
                        {
                            response.EnsureSuccessStatusCode();
                            return null;
                        }

                        DebugLogger.LogError(exception.Details);
                        errorMessage = exception.Details;
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                errorMessage = ex.InnerException?.Message;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                errorMessage = ex.Message;
            }

            DebugLogger.LogEnd(nameof(VariantManagementController), nameof(CreateSubPackageLink));
            // success = success is the same as writing success alone; the anonymous object has the
            // members data, success and errorMessage.
            return Json(new { data = result, success = success, errorMessage });
        }
        /// <summary>
        /// Deletes the sub-package link between two packages with a DELETE request. It is guarded
        /// by the anti-forgery token in the same way as RemovePackageVariantLink.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<JsonResult> RemoveSubPackageLink(string fromPackageId, string toPackageId)
        {
            DebugLogger.LogStart(nameof(VariantManagementController), nameof(RemoveSubPackageLink));

            bool result = false;
            string errorMessage = string.Empty;

            var tzOffset = GetTimeZoneOffsetByUtcSetting(null, null);
            // Both ids are escaped the same way as in the other package-link queries, so ids
            // containing & or spaces stay whole.
            var parameters = $"/versionManagement/removeSubPackageLink?fromPackageId={EscapeQueryValue(fromPackageId)}&toPackageId={EscapeQueryValue(toPackageId)}";
            var uri = $"{mServiceAddress}{SERVICE_VARIANT_MANAGEMENT}{parameters}";

            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    var value = new HttpRequestMessage
                    {
                        Method = HttpMethod.Delete,
                        RequestUri = new Uri(uri)
                    };

                    var response = client.SendAsync(value).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        result = response.Content.ReadAsAsync<bool>().Result;
                    }
                    else
                    {
                        var exception = await response.Content.ReadAsAsync<ExceptionDetails>();

                        //alert the user
                        if (exception == null)
                        {
                            response.EnsureSuccessStatusCode();
                            return null;
                        }
                        errorMessage = exception.Details;
                        DebugLogger.LogError(exception.Details);
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                errorMessage = ex.InnerException?.Message;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                errorMessage = ex.Message;
            }

            DebugLogger.LogEnd(nameof(VariantManagementController), nameof(RemoveSubPackageLink));
            // success is the service's bool, not a flag for whether the call completed.
            return Json(new { success = result, errorMessage }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Creates a link between two packages in either direction. The upLink flag, true by
        /// default, is sent in the query, and propagationType is fixed to 1.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> CreateLinkedPackageLink(string fromPackageId, string toPackageId, string comments = "", bool upLink = true)
        {
            DebugLogger.LogStart(nameof(VariantManagementController), nameof(CreateLinkedPackageLink));
            bool success = false;
            string errorMessage = string.Empty;

            // A bool inside the interpolated string becomes True or False, so upLink=True is what
            // the service receives by default.
            var parameters = $"/versionManagement/createLinkedPackageLink?fromPackageId={EscapeQueryValue(fromPackageId)}&toPackageId={EscapeQueryValue(toPackageId)}&comments={EscapeQueryValue(comments)}&upLink={upLink}&propagationType=1";

            bool result = false;

            var uri = $"{mServiceAddress}{SERVICE_VARIANT_MANAGEMENT}{parameters}";

            try
            {
                using (var client = new HttpClient())
                {
                    var tokenKey = TokenKey;
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    var response = await client.PostAsJsonAsync(uri, fromPackageId);
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        result = await response.Content.ReadAsAsync<bool>();
                        success = true;
                    }
                    else
                    {
                        var exception = await response.Content.ReadAsAsync<ExceptionDetails>();

                        //alert the user
                        if (exception == null)
                        {
                            response.EnsureSuccessStatusCode();
                            return null;
                        }

                        DebugLogger.LogError(exception.Details);
                        errorMessage = exception.Details;
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                errorMessage = ex.InnerException?.Message;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                errorMessage = ex.Message;
            }

            DebugLogger.LogEnd(nameof(VariantManagementController), nameof(CreateLinkedPackageLink));
            // data is the service's answer and success marks only that the call completed, the
            // same split as in CreateSubPackageLink.
            return Json(new { data = result, success = success, errorMessage });
        }

        /// <summary>
        /// Updates the type, comment and propagation type of an existing link between two packages.
        /// Unlike the create actions, propagationType comes from the caller here, defaulting to 1.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> UpdateLinkedPackageLink(string fromPackageId, string toPackageId, string linkType, string comments = "", int propagationType = 1)
        {
            DebugLogger.LogStart(nameof(VariantManagementController), nameof(UpdateLinkedPackageLink));
            bool success = false;
            string errorMessage = string.Empty;

            // linkType is a free string, so it is escaped; propagationType is an int and is placed
            // in the query directly.
            var parameters = $"/versionManagement/updateLinkedPackageLink?fromPackageId={EscapeQueryValue(fromPackageId)}&toPackageId={EscapeQueryValue(toPackageId)}&linkType={EscapeQueryValue(linkType)}&comments={EscapeQueryValue(comments)}&propagationType={propagationType}";

            bool result = false;

            var uri = $"{mServiceAddress}{SERVICE_VARIANT_MANAGEMENT}{parameters}";

            try
            {
                using (var client = new HttpClient())
                {
                    var tokenKey = TokenKey;
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    var response = await client.PostAsJsonAsync(uri, fromPackageId);
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        result = await response.Content.ReadAsAsync<bool>();
                        success = true;
                    }
                    else
                    {
                        var exception = await response.Content.ReadAsAsync<ExceptionDetails>();

                        //alert the user
                        if (exception == null)
                        {
                            response.EnsureSuccessStatusCode();
                            return null;
                        }

                        DebugLogger.LogError(exception.Details);
                        errorMessage = exception.Details;
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                errorMessage = ex.InnerException?.Message;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                errorMessage = ex.Message;
            }

            DebugLogger.LogEnd(nameof(VariantManagementController), nameof(UpdateLinkedPackageLink));
            return Json(new { data = result, success = success, errorMessage });
        }
        /// <summary>
        /// Deletes a linked-package relation with a DELETE request. The upLink flag tells the
        /// service which direction to remove, and the action is guarded by the anti-forgery token.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<JsonResult> RemoveLinkedPackageLink(string fromPackageId, string toPackageId, bool upLink)
        {
            DebugLogger.LogStart(nameof(VariantManagementController), nameof(RemoveLinkedPackageLink));

            bool result = false;
            string errorMessage = string.Empty;

            var tzOffset = GetTimeZoneOffsetByUtcSetting(null, null);
            // upLink becomes True or False in the query, the same form CreateLinkedPackageLink
            // sends.
            var parameters = $"/versionManagement/removeLinkedPackageLink?fromPackageId={EscapeQueryValue(fromPackageId)}&toPackageId={EscapeQueryValue(toPackageId)}&upLink={upLink}";
            var uri = $"{mServiceAddress}{SERVICE_VARIANT_MANAGEMENT}{parameters}";

            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    var value = new HttpRequestMessage
                    {
                        Method = HttpMethod.Delete,
                        RequestUri = new Uri(uri)
                    };

                    var response = client.SendAsync(value).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        result = response.Content.ReadAsAsync<bool>().Result;
                    }
                    else
                    {
                        var exception = await response.Content.ReadAsAsync<ExceptionDetails>();

                        //alert the user
                        if (exception == null)
                        {
                            response.EnsureSuccessStatusCode();
                            return null;
                        }
                        errorMessage = exception.Details;
                        DebugLogger.LogError(exception.Details);
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                errorMessage = ex.InnerException?.Message;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                errorMessage = ex.Message;
            }

            DebugLogger.LogEnd(nameof(VariantManagementController), nameof(RemoveLinkedPackageLink));
            return Json(new { success = result, errorMessage }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Asks the service to add a version id to the linked packages and sub-packages of a source
        /// package. Both values are sent in the query.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> AddVersionIdInLinkedAndSubPackages(string sourcePackageId, string versionId)
        {
            DebugLogger.LogStart(nameof(VariantManagementController), nameof(AddVersionIdInLinkedAndSubPackages));
            bool success = false;
            string errorMessage = string.Empty;

            // versionId is escaped like the package id; an empty versionId results in versionId=
            // in the query.
            var parameters = $"/versionManagement/addVersionIDInLinkedAndSubPackages?sourcePackageId={EscapeQueryValue(sourcePackageId)}&versionId={EscapeQueryValue(versionId)}";

            bool result = false;

            var uri = $"{mServiceAddress}{SERVICE_VARIANT_MANAGEMENT}{parameters}";

            try
            {
                using (var client = new HttpClient())
                {
                    var tokenKey = TokenKey;
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The source package id is also posted as a JSON string body.
                    var response = await client.PostAsJsonAsync(uri, sourcePackageId);
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        result = await response.Content.ReadAsAsync<bool>();
                        success = true;
                    }
                    else
                    {
                        var exception = await response.Content.ReadAsAsync<ExceptionDetails>();

                        //alert the user
                        if (exception == null)
                        {
                            response.EnsureSuccessStatusCode();
                            return null;
                        }

                        DebugLogger.LogError(exception.Details);
                        errorMessage = exception.Details;
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                errorMessage = ex.InnerException?.Message;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                errorMessage = ex.Message;
            }

            DebugLogger.LogEnd(nameof(VariantManagementController), nameof(AddVersionIdInLinkedAndSubPackages));
            return Json(new { data = result, success = success, errorMessage });
        }

        /// <summary>
        /// Reads the variant packages of one package with a GET and returns the two-sided link info
        /// as variantPackages.
        /// </summary>
        [HttpGet]
        public async Task<JsonResult> GetVariantPackages(string fromPackageId)
        {
            DebugLogger.LogStart(nameof(VariantManagementController), nameof(GetVariantPackages));

            bool success = false;
            string errorMessage = string.Empty;
            RevVersionPackageLinkInfoDual variantPackages = null;

            // Built by concatenation instead of interpolation; the escaped id still follows the
            // equals sign directly.
            var parameters = "/versionManagement/getVariantPackages?fromPackageId=" + EscapeQueryValue(fromPackageId);
            var uri = $"{mServiceAddress}{SERVICE_VARIANT_MANAGEMENT}{parameters}";

            try
            {
                using (var client = new HttpClient())
                {
                    var tokenKey = TokenKey;
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    var response = await client.GetAsync(uri);
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        // The reply is read straight into RevVersionPackageLinkInfoDual through
                        // the formatter, not through CommonUtility.Deserialize as in the SmartDocs
                        // actions.
                        variantPackages = await response.Content.ReadAsAsync<RevVersionPackageLinkInfoDual>();
                        success = true;
                    }
                    else
                    {
                        var exception = await response.Content.ReadAsAsync<ExceptionDetails>();

                        //alert the user
                        if (exception == null)
                        {
                            response.EnsureSuccessStatusCode();
                            return null;
                        }

                        DebugLogger.LogError(exception.Details);
                        errorMessage = exception.Details;

                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                errorMessage = ex.InnerException?.Message;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                errorMessage = ex.Message;
            }
            DebugLogger.LogEnd(nameof(VariantManagementController), nameof(GetVariantPackages));
            return Json(new { success, errorMessage, variantPackages }, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Reads the sub-packages of a package, optionally those where it is included, for a
        /// version id. When filterDate is given, each package's comments are cut to those made
        /// before that date.
        /// </summary>
        [HttpGet]
        public async Task<JsonResult> GetSubPackages(string fromPackageId, bool isIncludedAs = false, bool forceLoad = false, string versionId = "", string filterDate = "")
        {
            DebugLogger.LogStart(nameof(VariantManagementController), nameof(GetSubPackages));

            bool success = false;
            string errorMessage = string.Empty;
            List<RevVersionPackageLinkInfo> variantPackages = null;
            // isIncludedAs becomes True or False in the query, while the package id and version id
            // are escaped. An empty versionId gives versionId= in the query.
            var parameters = "/versionManagement/getSubPackages?fromPackageId=" + EscapeQueryValue(fromPackageId) + "&isIncludedAs=" + isIncludedAs + "&versionId=" + EscapeQueryValue(versionId);
            var uri = $"{mServiceAddress}{SERVICE_VARIANT_MANAGEMENT}{parameters}";
            var keys = !isIncludedAs ? $"{fromPackageId}-subPackages" : $"{fromPackageId}-subPackages-IsIncluded";

            try
            {
                using (var client = new HttpClient())
                {
                    var tokenKey = TokenKey;
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    var response = await client.GetAsync(uri);
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        // The reply is a JSON array read as a list of RevVersionPackageLinkInfo,
                        // one per sub-package.
                        variantPackages = await response.Content.ReadAsAsync<List<RevVersionPackageLinkInfo>>();
                        success = true;
                    }
                    else
                    {
                        var exception = await response.Content.ReadAsAsync<ExceptionDetails>();

                        //alert the user
                        if (exception == null)
                        {
                            response.EnsureSuccessStatusCode();
                            return null;
                        }

                        DebugLogger.LogError(exception.Details);
                        errorMessage = exception.Details;
                    }
                }
                #region LanguageChange 
                // Filtering runs after the client is disposed and only when a filter date was
                // given and at least one package came back.
                if (!string.IsNullOrEmpty(filterDate) && variantPackages.Count > 0)
                {
                    if (DateTime.TryParse(filterDate, out DateTime date))
                    {
                        // Each package's Comments list is replaced by a new list of the comments
                        // dated strictly before the parsed date, so a comment dated exactly at
                        // that moment is removed. An unparsable filterDate leaves all comments
                        // unchanged.
                        variantPackages.ForEach(package => package.Comments = package.Comments.Where(comment => comment.CommentDate < date).ToList());     
                    }
                }
                #endregion
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                errorMessage = ex.InnerException?.Message;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                errorMessage = ex.Message;
            }

            DebugLogger.LogEnd(nameof(VariantManagementController), nameof(GetSubPackages));
            return Json(new { success, errorMessage, variantPackages }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Reads the up and down linked packages of a package for a version id, with the same
        /// optional comment cut-off by date as GetSubPackages.
        /// </summary>
        [HttpGet]
        public async Task<JsonResult> GetLinkedPackages(string fromPackageId, bool forceLoad = false, string versionId = "", string filterDate = "")
        {
            DebugLogger.LogStart(nameof(VariantManagementController), nameof(GetLinkedPackages));

            bool success = false;
            string errorMessage = string.Empty;
            RevVersionPackageLinkInfoDual variantPackages = null;
            // Only the package id and version id reach the service; the date filter is applied
            // locally after the reply.
            var parameters = "/versionManagement/getLinkedPackages?fromPackageId=" + EscapeQueryValue(fromPackageId) + "&versionId=" + EscapeQueryValue(versionId);
            var uri = $"{mServiceAddress}{SERVICE_VARIANT_MANAGEMENT}{parameters}";
            var keys = $"{fromPackageId}-linkPackages";

            try
            {
                using (var client = new HttpClient())
                {
                    var tokenKey = TokenKey;
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    var response = await client.GetAsync(uri);
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        variantPackages = await response.Content.ReadAsAsync<RevVersionPackageLinkInfoDual>();
                        success = true;
                    }
                    else
                    {
                        var exception = await response.Content.ReadAsAsync<ExceptionDetails>();

                        //alert the user
                        if (exception == null)
                        {
                            response.EnsureSuccessStatusCode();
                            return null;
                        }

                        DebugLogger.LogError(exception.Details);
                        errorMessage = exception.Details;
                    }
                }
                #region LanguageChange 
                // Unlike GetSubPackages, this check does not test whether any packages came back
                // before filtering.
                if (!string.IsNullOrEmpty(filterDate))
                {
                    if (DateTime.TryParse(filterDate, out DateTime date))
                    {
                        // Both the DownLinks and the UpLinks lists are filtered, each package
                        // keeping only comments dated strictly before the parsed date.
                        // DateTime.TryParse reads the text with the server's current culture.
                        variantPackages.DownLinks.ForEach(package => package.Comments = package.Comments.Where(comment => comment.CommentDate < date).ToList());
                        variantPackages.UpLinks.ForEach(package => package.Comments = package.Comments.Where(comment => comment.CommentDate < date).ToList());
                    }
                }
                #endregion
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                errorMessage = ex.InnerException?.Message;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                errorMessage = ex.Message;
            }

            DebugLogger.LogEnd(nameof(VariantManagementController), nameof(GetLinkedPackages));

            // variantPackages is returned even after an exception in filtering, so it may hold
            // partly filtered comments alongside a non-empty errorMessage.
            return Json(new { success, errorMessage, variantPackages }, JsonRequestBehavior.AllowGet);
        }
        #endregion SmartDocs Versioning
    }
}
