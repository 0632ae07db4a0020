/*
 * Proxies work-item field reads from the MVC front end to a remote ProjectService endpoint and
 * reshapes the reply as JSON for the browser. The three field actions each build an HttpClient
 * from the ServiceAddress app setting and post the caller's UpdateWorkItemCollection with a token
 * header, a config-parameter flag and a time-zone offset. They can then rewrite image paths inside
 * HTML-typed properties through ExtractAndReplaceImagePathFromHtmlString. They differ in what they
 * pull out: one encoded value of a single field, an ordered array of values, or one "name = value"
 * line per work item. Service error bodies become a message through ExceptionHelper and are kept
 * in mLastExceptionOccured, while thrown exceptions are only logged, so callers still get an
 * IsSuccess/HtmlFieldValue/errorMessage object. The last action hands a saved query to
 * WorkItemManagementController and returns its deserialized result.
 */
using Kendo.Mvc.UI;
using Microsoft.ApplicationInsights;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;

namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    {
        /// <summary>
        /// To :Get work item with Html Fields
        /// </summary>
        public JsonResult GetWorkItemWithHtmlFields(UpdateWorkItemCollection requestData, string fieldName, bool imageConversion = true, bool getConfigParamValues = false)
        {
            // Returns the HTML-encoded value of one field from the first work item the service
            // sends back. IsSuccess only means the service returned a non-empty collection, not
            // that fieldName was found.
            DebugLogger.LogStart("CommonController", "GetWorkItemWithHtmlFields");
            MvcApplication.AppInsights.TrackEvent("Get Work Item With Html Fields", new Dictionary<string, string> { { "Module", "Alice" } });
            UpdateWorkItemCollection updateWorkItemInfos = new UpdateWorkItemCollection();
            string fieldValue = string.Empty;
            string error = string.Empty;
            bool isSuccess = false;
            // The ids are used only to fill the service's error message. Null entries and ids of
            // zero or less are dropped, so request items with ids 7, 0 and 7 give [7, 7].
            List<int> ids = new List<int>();
            if (requestData != null && requestData.Count > 0)
            {
                ids = requestData.Where(x => x != null && x.WorkItemId > 0).Select(x => x.WorkItemId).ToList();
            }
            try
            {
                var uri = ConfigurationManager.AppSettings["ServiceAddress"];
                float offset = GetTimeZoneOffsetByUtcSetting();
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(uri);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // TimeSpan(0, 10, 0) is ten minutes, which replaces HttpClient's 100-second
                    // default.
                    client.Timeout = new TimeSpan(0, 10, 0);
                    // With getConfigParamValues false and an offset of 5.5, the query becomes
                    // "?getConfigureParam=False&tzoffset=5.5"; bool.ToString yields a capitalised
                    // "False" or "True".
                    string url = uri + "/Services/ProjectService.svc/workitem/getworkitemwithhtmlfields?getConfigureParam=" + getConfigParamValues.ToString() + "&tzoffset=" + offset;
                    // .Result blocks the request thread until the post completes, and a failure
                    // surfaces wrapped in an AggregateException, which the first catch unwraps.
                    HttpResponseMessage response = client.PostAsJsonAsync(url, requestData).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        updateWorkItemInfos = response.Content.ReadAsAsync<UpdateWorkItemCollection>().Result;
                        if (updateWorkItemInfos == null || updateWorkItemInfos.Count == 0)
                        {
                            DebugLogger.LogDebug("workItemFieldInfoCollection is null or empty");
                        }
                        else
                        {
                            // isSuccess is set before image conversion and field extraction, so a
                            // later throw still reports success with an empty field value.
                            isSuccess = true;

                            if (imageConversion)
                            {
                                foreach (var objUpdateWorkItemInfo in updateWorkItemInfos)
                                {
                                    if (objUpdateWorkItemInfo != null)
                                    {
                                        var objWorkItemProperties = objUpdateWorkItemInfo.WorkItemProperty;
                                        if (objWorkItemProperties != null)
                                        {
                                            foreach (var objWorkItemProperty in objWorkItemProperties)
                                            {
                                                // Only properties whose DataType equals
                                                // CONST_HTML_TYPE are rewritten; all other values
                                                // reach the client exactly as the service sent them.
                                                if (objWorkItemProperty != null && objWorkItemProperty.DataType == CONST_HTML_TYPE)
                                                {
                                                    string propertyValue = objWorkItemProperty.PropertyValue;
                                                    // The value is passed by ref, so the rewritten HTML
                                                    // is read back from the local and stored on the
                                                    // property, changing the deserialized collection in
                                                    // place.
                                                    ExtractAndReplaceImagePathFromHtmlString(ref propertyValue, isBookmarkConversion: false);
                                                    objWorkItemProperty.PropertyValue = propertyValue;
                                                }
                                            }

                                        }
                                    }

                                }
                            }
                        }
                    }
                    else
                    {
                        // A non-success body is parsed as ExceptionDetails and kept in
                        // mLastExceptionOccured, a member outside this method, so it is still set
                        // after the action returns.
                        mLastExceptionOccured = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        if (mLastExceptionOccured == null)
                        {
                            // With no details to report, EnsureSuccessStatusCode throws
                            // HttpRequestException for the failed status; the general catch logs
                            // it, leaving error empty and isSuccess false.
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            string idsToPrint = (ids != null) ? string.Join(",", ids.Distinct()) : "";
                            error = ExceptionHelper.ReportException(mLastExceptionOccured);
                            // The reported message serves as a format string with the distinct ids
                            // as its argument, so ids [7, 3, 7] fill it with "7,3".
                            error = string.Format(error, idsToPrint);
                        }
                    }
                }
                // This runs after either branch. When the service failed or returned nothing,
                // indexing [0] throws and the catch only logs, so fieldValue stays empty.
                // Otherwise the first property named fieldName is taken, and none matching gives
                // null from FirstOrDefault.
                fieldValue = HttpUtility.HtmlEncode(updateWorkItemInfos[0].WorkItemProperty.Where(c => c.PropertyName == fieldName).Select(v => v.PropertyValue).FirstOrDefault());
            }
            catch (AggregateException ae)
            {
                // Blocking .Result calls wrap the real failure, so the inner exception is logged
                // when present.
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }


            DebugLogger.LogEnd("CommonController", "GetWorkItemWithHtmlFields");
            DebugLogger.LogDebug("ErrorMessage: " + error);
            // AllowGet lets the browser fetch this result with a GET request, which MVC refuses
            // for JsonResult by default.
            var result = Json(new { IsSuccess = isSuccess, HtmlFieldValue = fieldValue, errorMessage = error }, JsonRequestBehavior.AllowGet);
            // Lifting the serializer's default length limit lets large HTML bodies serialize
            // instead of failing when the result executes.
            result.MaxJsonLength = int.MaxValue;
            return result;
        }

        /// <summary>
        /// To :Get work item with fields
        /// </summary>
        public JsonResult GetWorkItemWithHtmlFieldsArray(UpdateWorkItemCollection requestData, string[] fieldNames, bool imageConversion = true, bool getConfigParamValues = false)
        {
            // Makes the same service call as the single-field action, but returns values for
            // several fields, taken only from the first returned work item and ordered as in
            // fieldNames.
            DebugLogger.LogStart("CommonController", "GetWorkItemWithHtmlFields");
            MvcApplication.AppInsights.TrackEvent("Get Work Item With Html Fields", new Dictionary<string, string> { { "Module", "Alice" } });
            UpdateWorkItemCollection updateWorkItemInfos = new UpdateWorkItemCollection();
            // An empty array is what the client receives whenever the call or the extraction below
            // fails.
            string[] fieldValues = new string[]{};
            string error = string.Empty;
            bool isSuccess = false;

            List<int> ids = new List<int>();
            if (requestData != null && requestData.Count > 0)
            {
                ids = requestData.Where(x => x != null && x.WorkItemId > 0).Select(x => x.WorkItemId).ToList();
            }
            try
            {
                var uri = ConfigurationManager.AppSettings["ServiceAddress"];
                float offset = GetTimeZoneOffsetByUtcSetting();
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(uri);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    string url = uri + "/Services/ProjectService.svc/workitem/getworkitemwithhtmlfields?getConfigureParam=" + getConfigParamValues.ToString() + "&tzoffset=" + offset;
                    HttpResponseMessage response = client.PostAsJsonAsync(url, requestData).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        updateWorkItemInfos = response.Content.ReadAsAsync<UpdateWorkItemCollection>().Result;
                        if (updateWorkItemInfos == null || updateWorkItemInfos.Count == 0)
                        {
                            DebugLogger.LogDebug("workItemFieldInfoCollection is null or empty");
                        }
                        else
                        {
                            isSuccess = true;
                            if (imageConversion)
                            {
                                foreach (var objUpdateWorkItemInfo in updateWorkItemInfos)
                                {
                                    if (objUpdateWorkItemInfo != null)
                                    {
                                        var objWorkItemProperties = objUpdateWorkItemInfo.WorkItemProperty;
                                        if (objWorkItemProperties != null)
                                        {
                                            foreach (var objWorkItemProperty in objWorkItemProperties)
                                            {
                                                if (objWorkItemProperty != null && objWorkItemProperty.DataType == CONST_HTML_TYPE)
                                                {
                                                    string propertyValue = objWorkItemProperty.PropertyValue;
                                                    ExtractAndReplaceImagePathFromHtmlString(ref propertyValue, isBookmarkConversion: false);
                                                    objWorkItemProperty.PropertyValue = propertyValue;
                                                }
                                            }

                                        }
                                    }

                                }
                            }
                        }
                    }
                    else
                    {
                        mLastExceptionOccured = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            string idsToPrint = (ids != null) ? string.Join(",", ids.Distinct()) : "";
                            error = ExceptionHelper.ReportException(mLastExceptionOccured);
                            error = string.Format(error, idsToPrint);
                        }
                    }
                }
                // Matches on PropertyName and sorts by position in fieldNames. With fieldNames
                // ["B", "A"] and properties A, B, C, the result is B then A.
                var fieldPropertyFetched = updateWorkItemInfos[0].WorkItemProperty
                            .Where(p => fieldNames.Contains(p.PropertyName))
                            .OrderBy(p => Array.IndexOf(fieldNames, p.PropertyName)).ToList();

                string[] fetchedValues = fieldPropertyFetched.Select(p => p.PropertyValue).ToArray();
                // Fewer matches than requested names triggers a second pass keyed on reference
                // names. Duplicate property names can also make the count differ.
                if (fetchedValues.Length < fieldNames.Length)
                {
                    string[] requiredFieldNames = null;
                    if (requestData != null && requestData.Count > 0)
                    {
                        // Gathers the ReferenceName of every property in every request item into
                        // one flat array. IndexOf then orders by the first occurrence of each
                        // name.
                        var allFieldNames = requestData.Where(x => x != null && x.WorkItemProperty.Count > 0).Select(x => x.WorkItemProperty).ToList();
                        requiredFieldNames = allFieldNames.SelectMany(p => p.Select(x => x.ReferenceName)).ToArray();
                    }

                    if (requiredFieldNames != null && requiredFieldNames.Length > 0)
                    {
                        // Replaces the first pass entirely. With required names ["X", "Y"], the
                        // service's X and Y properties come out in that order, and unmatched names
                        // are simply absent.
                        fetchedValues = updateWorkItemInfos[0].WorkItemProperty
                            .Where(p => requiredFieldNames.Contains(p.ReferenceName))
                            .OrderBy(p => Array.IndexOf(requiredFieldNames, p.ReferenceName)).Select(p => p.PropertyValue).ToArray();
                    }
                }
                // Reached only when nothing above threw, so a partial result is never returned.
                fieldValues = fetchedValues;
            }
            catch (AggregateException ae)
            {
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }


            DebugLogger.LogEnd("CommonController", "GetWorkItemWithHtmlFields");
            var result = Json(new { IsSuccess = isSuccess, HtmlFieldValue = fieldValues, errorMessage = error }, JsonRequestBehavior.AllowGet);
            result.MaxJsonLength = int.MaxValue;
            return result;
        }

        /// <summary>
        /// Builds one "name = value" line per returned work item for the given fieldNames. It posts
        /// to the getworkitemfieldsbywiid endpoint rather than the HTML-fields one, and it walks
        /// every item, not just the first.
        /// </summary>
        public JsonResult GetWorkItemWithHtmlFieldsArrayDynamicPrompt(UpdateWorkItemCollection requestData, string[] fieldNames, bool imageConversion = true, bool getConfigParamValues = false)
        {
            DebugLogger.LogStart("CommonController", "GetWorkItemWithHtmlFieldsArrayDynamicPrompt");
            MvcApplication.AppInsights.TrackEvent("Get WorkItem With Html Fields Array Dynamic Prompt", new Dictionary<string, string> { { "Module", "Alice" } });
            UpdateWorkItemCollection updateWorkItemInfos = new UpdateWorkItemCollection();
            string[] fieldValues = new string[] { };
            string error = string.Empty;
            bool isSuccess = false;
            List<int> ids = new List<int>();
            if (requestData != null && requestData.Count > 0)
            {
                // Here each request item carries a list of ids, which are flattened for the error
                // message; items with a null WorkItemIds list are skipped.
                ids = requestData.Where(x => x != null && x.WorkItemIds != null).SelectMany(x => x.WorkItemIds).ToList();
            }
            try
            {
                var uri = ConfigurationManager.AppSettings["ServiceAddress"];
                float offset = GetTimeZoneOffsetByUtcSetting();
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(uri);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    string url = uri + "/Services/ProjectService.svc/workitem/getworkitemfieldsbywiid?getConfigureParam=" + getConfigParamValues.ToString() + "&tzoffset=" + offset;
                    HttpResponseMessage response = client.PostAsJsonAsync(url, requestData).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        updateWorkItemInfos = response.Content.ReadAsAsync<UpdateWorkItemCollection>().Result;
                        if (updateWorkItemInfos == null || updateWorkItemInfos.Count == 0)
                        {
                            DebugLogger.LogDebug("workItemFieldInfoCollection is null or empty");
                        }
                        else
                        {
                            isSuccess = true;
                            if (imageConversion)
                            {
                                foreach (var objUpdateWorkItemInfo in updateWorkItemInfos)
                                {
                                    if (objUpdateWorkItemInfo != null)
                                    {
                                        var objWorkItemProperties = objUpdateWorkItemInfo.WorkItemProperty;
                                        if (objWorkItemProperties != null)
                                        {
                                            foreach (var objWorkItemProperty in objWorkItemProperties)
                                            {
                                                if (objWorkItemProperty != null && objWorkItemProperty.DataType == CONST_HTML_TYPE)
                                                {
                                                    string propertyValue = objWorkItemProperty.PropertyValue;
                                                    ExtractAndReplaceImagePathFromHtmlString(ref propertyValue, isBookmarkConversion: false);
                                                    objWorkItemProperty.PropertyValue = propertyValue;
                                                }

                                            }

                                        }
                                    }

                                }
                            }
                        }
                    }
                    else
                    {
                        mLastExceptionOccured = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            string idsToPrint = (ids != null) ? string.Join(",", ids.Distinct()) : "";
                            error = ExceptionHelper.ReportException(mLastExceptionOccured);
                            error = string.Format(error, idsToPrint);
                        }
                    }
                }
                var queriesList = new List<string>();
                // A null collection from the service makes this loop throw, which is logged and
                // leaves fieldValues empty.
                foreach (var objUpdateWorkItemInfo in updateWorkItemInfos)
                {
                    // A null item or null property list still adds a line holding only "\n", so
                    // the output keeps one entry per returned item.
                    var objWorkItemProperties = objUpdateWorkItemInfo?.WorkItemProperty;
                    // The Where keeps only listed names, so every non-empty value passes through
                    // PhoneFormatting, while null or empty values become "". With fieldNames
                    // ["Phone", "Name"], Phone empty and Name "X", the line is "Phone = ,Name = "
                    // followed by PhoneFormatting("X").
                    var fieldPropertyFetched = objWorkItemProperties?.Where(p => p != null && fieldNames != null && fieldNames.Contains(p.PropertyName))
                        .Select(p => new { PropertyName = p.PropertyName, PropertyValue = (p?.PropertyValue != null && p.PropertyValue != "") ? (fieldNames.Contains(p.PropertyName) ? PhoneFormatting(p.PropertyValue) : p.PropertyValue) : "" })
                        .OrderBy(p => Array.IndexOf(fieldNames, p.PropertyName)).Select(p => p.PropertyName + " = " + p.PropertyValue).ToArray();
                    if (fieldPropertyFetched == null)
                        fieldPropertyFetched = new string[] { };
                    // Pairs are comma-joined and each line ends in a newline; the lines stay
                    // separate array entries rather than one string.
                    var queryFragment = string.Join(",", fieldPropertyFetched);
                    queriesList.Add(queryFragment + "\n");
                }
                fieldValues = queriesList.ToArray();
            }
            catch (AggregateException ae)
            {
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }


            DebugLogger.LogEnd("CommonController", "GetWorkItemWithHtmlFieldsArrayDynamicPrompt");
            var result = Json(new { IsSuccess = isSuccess, HtmlFieldValue = fieldValues, errorMessage = error }, JsonRequestBehavior.AllowGet);
            result.MaxJsonLength = int.MaxValue;
            return result;
        }
        /// <summary>
        /// Runs a saved query through WorkItemManagementController and wraps its result. An empty
        /// query skips the call and returns an empty WorkitemInfowithQueryType.
        /// </summary>
        public ActionResult GetWorkItemListDynamicPrompt([DataSourceRequest] DataSourceRequest dataSourceRequest,
                                    string query, string querytext, List<int> workItemIds, string title, int year, int month, int day,
            string componentName, string[] fieldNames, WorkItemPropertiesCollection fieldrefNames, bool imageConversion = true, bool getConfigParamValues = false, bool isCheckForModules = false, string[] supportedFileTypes = null, bool transformToList = true, bool getAssignedToDisplayNames = true)
        {
            DebugLogger.LogDebug("CommonController.GetWorkItemListDynamicPrompt(): Start");

            WorkitemInfowithQueryType workitemInfowithQueryType = new WorkitemInfowithQueryType();

            try
            {
                if (!string.IsNullOrEmpty(query))
                {
                    // Sharing this ControllerContext gives the helper controller the same request,
                    // user and route data as this action.
                    WorkItemManagementController workItemManagementController = new WorkItemManagementController
                    {
                        ControllerContext = this.ControllerContext
                    };

                    // GetWorkItemsByQueryDP returns JSON text, which is deserialized here so it
                    // can be re-serialized inside the wrapper below.
                    workitemInfowithQueryType = Newtonsoft.Json.JsonConvert.DeserializeObject<WorkitemInfowithQueryType>(workItemManagementController.GetWorkItemsByQueryDP(query, querytext, fieldrefNames,componentName,isCheckForModules, supportedFileTypes, transformToList, getAssignedToDisplayNames));
                   
                }
                // The anonymous wrapper makes the JSON shape {"workitemInfowithQueryType": {...}}.
                // Without AllowGet, MVC rejects this result on GET requests, so callers must POST.
                var result = Json(new { workitemInfowithQueryType });

                DebugLogger.LogDebug("CommonController.GetWorkItemListDynamicPrompt(): End");

                return result;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);

                // Only a generic message reaches the client; the exception details are recorded
                // solely through DebugLogger.
                return Json(new { message = "An error occurred while processing the request." });
                

            }
        }
    }

}
