#region History

// **************************
// Syncfusion API References
// 1. Syncfusion.Pdf.Base
// 2. Syncfusion.XlsIO.Base
// 3. Syncfusion.DocIO.Base
// 4. Syncfusion.Presentation.Base
// 5. Syncfusion.HtmlConverter.Base
// **************************

#endregion History

#region using Directives

using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Web.Util;
using System.Web.Mvc;
using Newtonsoft.Json;
using Syncfusion.XlsIO;
using System.Web;
using System.ServiceModel.Channels;

#endregion using Directives

namespace torneTo.Web.UI.Areas.SmartDocs.Controllers
{
    public partial class SmartDocsController : BaseController, IFileManagement, ISearchableComponent, IWIManagment, ICountableComponent,
       IJobManagement, ISmartReportGenerator, IBaselineComponent, ISaveAsTemplateComponent, IVersionable, ICopyable, IRollbackable
    {
        #region Service Interaction Methods

        #region SmartDocsScreen

        /// <summary>
        /// Posts the edited sections to the service's update-section endpoint and returns the
        /// service's SmartDocsResult. No exception leaves this method: every error path logs and
        /// keeps the empty SmartDocsResult created below. A caller therefore gets the same value
        /// for an empty reply, an error status or a thrown exception. Only a non-success status
        /// with a readable error body also updates mLastExceptionOccured.
        /// </summary>
        private async Task<SmartDocsResult> UpdateSectionOfDocumentToService(SmartDocsSectionCollection collection, bool isReArrange = false)
        {
            DebugLogger.LogDebug("SmartDocsController.UpdateSectionOfDocument: Start");

            SmartDocsResult result = new SmartDocsResult();
            // The display-properties key is copied from the incoming request's header into the
            // service query. A missing header gives null, which string.Format renders as an empty
            // value, as in displayPropertiesKey=&tzoffset=5.5.
            string displayPropertiesKey = base.Request.Headers[CONST_SMDFILE_DISPLAY_PROPERTIES_KEY];
            // The offset comes from GetTimeZoneOffsetByUtcSetting and is formatted with the
            // current culture when it goes into the query, so an offset of 5.5 is written as
            // tzoffset=5.5 under a culture that uses a dot.
            float ampPm = GetTimeZoneOffsetByUtcSetting();
            // isReArrange is concatenated before formatting, and bool.ToString gives "True" or
            // "False". With key k1 and offset 5.5 the query reads
            // /smartdoc/updatesection?isRearrange=False&displayPropertiesKey=k1&tzoffset=5.5.
            string queryString = string.Format("/smartdoc/updatesection?isRearrange=" + isReArrange.ToString()
                + "&displayPropertiesKey={0}&tzoffset={1}", displayPropertiesKey, ampPm);
            // The endpoint is an absolute URL made of the service address, the SmartDocs service
            // segment and the query. HttpClient sends an absolute request URI as it is, so the
            // BaseAddress set below does not change where the request goes.
            string endPoint = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_SMARTDOCS, queryString);
            try
            {
                // Each service call in this file creates its own HttpClient and disposes it at the
                // end of the using block, with the same setup: a JSON accept header, the tokenkey
                // header from TokenKey, and a ten-minute timeout (TimeSpan(0, 10, 0) is 0 h 10 min
                // 0 s).
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                    client.Timeout = new TimeSpan(0, 10, 0);
                    // The collection is serialized as the JSON body. .Result blocks the calling
                    // thread until the response arrives, and any failure comes back wrapped in
                    // AggregateException, which the first catch unwraps.
                    HttpResponseMessage response = client.PostAsJsonAsync(endPoint, collection).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        string serviceResponseStr = response.Content.ReadAsStringAsync().Result;
                        if (serviceResponseStr == null)
                        {
                            DebugLogger.LogDebug("(SmartDocsController) Service response str is null");
                        }
                        else
                        {
                            result = CommonUtility.Deserialize<SmartDocsResult>(serviceResponseStr);
                        }
                    }
                    else
                    {
                        DebugLogger.LogDebug("(SmartDocsController) Service response is not success");
                        // On an error status the body is read as ExceptionDetails into the
                        // controller's mLastExceptionOccured member, replacing any earlier value.
                        // This read is the only one that is awaited. If the body can't be read as
                        // that type, the exception goes to the catch blocks and result stays
                        // empty.
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured == null)
                        {
                            // When the body holds no details, EnsureSuccessStatusCode throws
                            // HttpRequestException for the error status. The general catch logs
                            // it, so the failed status is still recorded.
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException aEx)
            {
                // .Result wraps task failures in AggregateException. Logging InnerException
                // records the underlying cause, and the wrapper itself is logged only when it has
                // no inner exception.
                DebugLogger.LogError(aEx.InnerException ?? aEx);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("SmartDocsController.UpdateSectionOfDocument: End");

            return result;
        }

        /// <summary>
        /// Posts a drag-and-drop move to the service and returns its SmartDocsResult. Errors are
        /// handled as in UpdateSectionOfDocumentToService: every failure is logged and the empty
        /// result is returned.
        /// </summary>
        private async Task<SmartDocsResult> UpdateSectionOfDocumentThroughDragAndDropTask(SmartDocsSection targetSection,
            SmartDocsSectionCollection dragableSections,
            string columnsParam, DragType dragType)
        {
            DebugLogger.LogDebug("SmartDocsController.UpdateSectionOfDocumentThroughDragAndDropTask: Start");

            // A new collection is built, so adding the target does not change the dragableSections
            // collection the caller passed in.
            SmartDocsSectionCollection modifiedCollection = new SmartDocsSectionCollection();
            SmartDocsResult result = new SmartDocsResult();

            var ampPm = GetTimeZoneOffsetByUtcSetting();

            var displayPropertiesKey = base.Request.Headers[CONST_SMDFILE_DISPLAY_PROPERTIES_KEY];

            // dragType.ToString() writes the enum member's name into the query, not its numeric
            // value. The key and offset are filled in the same way as in
            // UpdateSectionOfDocumentToService.
            var queryString = string.Format("/smartdoc/updatesectionthroughdrag?dragType=" + dragType.ToString() +
                                            "&displayPropertiesKey={0}&tzoffset={1}",
                                            displayPropertiesKey, ampPm);

            var endPoint = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_SMARTDOCS, queryString);

            try
            {
                // When columnsParam is present, it is parsed as SmartDocDisplayPropsCollection
                // before any request is made. Malformed JSON throws here, the catch logs it, no
                // request is sent, and the caller gets the empty result.
                if (!string.IsNullOrEmpty(columnsParam))
                {
                    SmartDocDisplayPropsCollection updatedCols = JsonConvert.DeserializeObject<SmartDocDisplayPropsCollection>(columnsParam);
                }

                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The target section goes first and the dragged sections follow in their given
                    // order. For target T and dragged sections [A, B], the posted body is [T, A,
                    // B].
                    modifiedCollection.Add(targetSection);
                    modifiedCollection.AddRange(dragableSections);

                    var response = client.PostAsJsonAsync(endPoint, modifiedCollection).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        var serviceResponseStr = response.Content.ReadAsStringAsync().Result;
                        if (serviceResponseStr == null)
                        {
                            DebugLogger.LogDebug("(SmartDocsController) Service response str is null");
                        }
                        else
                        {
                            // The whole response body is logged at debug level before it is
                            // deserialized.
                            DebugLogger.LogDebug("(SmartDocsController) Service Response str : " + serviceResponseStr);
                            result = CommonUtility.Deserialize<SmartDocsResult>(serviceResponseStr);
                        }
                    }
                    else
                    {
                        // An error status is handled as in UpdateSectionOfDocumentToService. The
                        // details are stored in mLastExceptionOccured and logged, or
                        // EnsureSuccessStatusCode throws into the catch.
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException aEx)
            {
                DebugLogger.LogError(aEx.InnerException ?? aEx);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("SmartDocsController.UpdateSectionOfDocumentThroughDragAndDropTask: End");

            return result;
        }

        /// <summary>
        /// Posts the work item ids string and reads the reply as UpdateWorkItemCollection. The
        /// content is deserialized directly with ReadAsAsync, with no string step in between. A
        /// successful reply with an empty or null body therefore makes this method return null
        /// instead of an empty collection, so callers must handle null.
        /// </summary>
        private async Task<UpdateWorkItemCollection> GetSectionDisplayProperties(string workItemIds, string displayPropRedisKey)
        {
            DebugLogger.LogDebug("SmartDocsController.GetSectionDisplayProperties: Start");

            UpdateWorkItemCollection updatedWiCollection = new UpdateWorkItemCollection();
            // This string.Format call has no placeholders, so it only returns the concatenated
            // query with the key appended.
            var queryString = string.Format("/smartdoc/getdisplayproperties?displayPropertiesKey=" + displayPropRedisKey);
            var endPoint = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_SMARTDOCS, queryString);
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                    client.Timeout = new TimeSpan(0, 10, 0);
                    // workItemIds is posted as a JSON string literal. For example, 12,15 is sent
                    // as the quoted string "12,15".
                    HttpResponseMessage response = client.PostAsJsonAsync(endPoint, workItemIds).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        updatedWiCollection = response.Content.ReadAsAsync<UpdateWorkItemCollection>().Result;
                        if (updatedWiCollection == null)
                        {
                            DebugLogger.LogDebug("(SmartDocsController) Service response is null");
                        }
                    }
                    else
                    {
                        // Same error handling as the other calls: details go to
                        // mLastExceptionOccured, or EnsureSuccessStatusCode throws into the catch.
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException aEx)
            {
                DebugLogger.LogError(aEx.InnerException ?? aEx);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("SmartDocsController.GetSectionDisplayProperties: End");

            // Returns null after a successful reply with a null body. Returns the initial empty
            // collection after any error or exception, because the assignment from ReadAsAsync
            // never happened.
            return updatedWiCollection;
        }

        /// <summary>
        /// Section ids are posted as one JSON string; the caller URL-encodes the file path for the query.
        /// </summary>
        private async Task<SmartDocsResult> RemoveSectionFromDocumentToService(string filepath, string sectionUniqueIds)
        {
            // Asks the service to remove the given sections from the document and returns the
            // resulting SmartDocsResult. Errors follow the same pattern as the other calls here
            // and end with an empty result.
            DebugLogger.LogDebug("SmartDocsController.RemoveSectionFromDocumentToService: Start");
            string displayPropertiesKey = base.Request.Headers[CONST_SMDFILE_DISPLAY_PROPERTIES_KEY];
            var docsResult = new SmartDocsResult();

            float ampPm = GetTimeZoneOffsetByUtcSetting();
            // filePath is concatenated as given, because the caller has already encoded it, and
            // encoding it again here would double-encode it. The display-properties key is encoded
            // at this point, so characters such as & or spaces in the header value cannot split
            // the query.
            var queryString = string.Format("/smartdoc/removesection?filePath=" + filepath + "&displayPropertiesKey=" + HttpUtility.UrlEncode(displayPropertiesKey) + "&tzoffset=" + ampPm);
            var endPoint = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_SMARTDOCS, queryString);
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                    client.Timeout = new TimeSpan(0, 10, 0);
                    HttpResponseMessage response = client.PostAsJsonAsync(endPoint, sectionUniqueIds).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        string serviceResponseStr = response.Content.ReadAsStringAsync().Result;
                        if (serviceResponseStr == null)
                        {
                            DebugLogger.LogDebug("(SmartDocsController) Service response str is null");

                        }
                        else
                        {
                            DebugLogger.LogDebug("(SmartDocsController) Service Response str : " + serviceResponseStr);
                            // A successful body becomes the returned result. On every other path
                            // docsResult keeps the empty instance created above.
                            docsResult = CommonUtility.Deserialize<SmartDocsResult>(serviceResponseStr);
                        }
                    }
                    else
                    {
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException aEx)
            {
                DebugLogger.LogError(aEx.InnerException ?? aEx);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("SmartDocsController.RemoveSectionFromDocumentToService: End");

            return docsResult;
        }
        
        /// <summary>
        /// Posts the indent request to the indentsection endpoint and returns the service's
        /// SmartDocsResult, or an empty one on any failure, with the same header, timeout and error
        /// handling as the other calls.
        /// </summary>
        private async Task<SmartDocsResult> IndentSectionFromDocumentToService(SmartDocsIdentOutdentSectionInfo sectionsInfo)
        {
            DebugLogger.LogDebug("SmartDocsController.RemoveSectionFromDocumentToService: Start");
            var indentResult = new SmartDocsResult();
            var ampPm = GetTimeZoneOffsetByUtcSetting();
            string displayPropertiesKey = base.Request.Headers[CONST_SMDFILE_DISPLAY_PROPERTIES_KEY];
            // The query has the same shape as in OutdentSectionFromDocumentToService, with the key
            // and culture-formatted offset appended directly. Only the path segment differs
            // between the two.
            var queryString = string.Format("/smartdoc/indentsection?displayPropertiesKey=" + displayPropertiesKey + "&tzoffset=" + ampPm);
            var endPoint = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_SMARTDOCS, queryString);
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                    client.Timeout = new TimeSpan(0, 10, 0);
                    // The whole SmartDocsIdentOutdentSectionInfo object is serialized as the JSON
                    // body.
                    HttpResponseMessage response = client.PostAsJsonAsync(endPoint, sectionsInfo).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        string serviceResponseStr = response.Content.ReadAsStringAsync().Result;
                        if (serviceResponseStr == null)
                        {
                            DebugLogger.LogDebug("(SmartDocsController) Service response str is null");

                        }
                        else
                        {
                            DebugLogger.LogDebug("(SmartDocsController) Service Response str : " + serviceResponseStr);
                            indentResult = CommonUtility.Deserialize<SmartDocsResult>(serviceResponseStr);
                        }
                    }
                    else
                    {
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException aEx)
            {
                DebugLogger.LogError(aEx.InnerException ?? aEx);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("SmartDocsController.RemoveSectionFromDocumentToService: End");

            return indentResult;
        }

        /// <summary>
        /// Mirror of the indent call against the outdentsection endpoint: same body type, same
        /// query parameters and same fallback to an empty SmartDocsResult on failure.
        /// </summary>
        private async Task<SmartDocsResult> OutdentSectionFromDocumentToService(SmartDocsIdentOutdentSectionInfo sectionsInfo)
        {
            DebugLogger.LogDebug("SmartDocsController.RemoveSectionFromDocumentToService: Start");
            var outdentResult = new SmartDocsResult();

            var ampPm = GetTimeZoneOffsetByUtcSetting();
            string displayPropertiesKey = base.Request.Headers[CONST_SMDFILE_DISPLAY_PROPERTIES_KEY];
            var queryString = string.Format("/smartdoc/outdentsection?displayPropertiesKey=" + displayPropertiesKey + "&tzoffset=" + ampPm);
            var endPoint = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_SMARTDOCS, queryString);
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                    client.Timeout = new TimeSpan(0, 10, 0);
                    HttpResponseMessage response = client.PostAsJsonAsync(endPoint, sectionsInfo).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        string serviceResponseStr = response.Content.ReadAsStringAsync().Result;
                        if (serviceResponseStr == null)
                        {
                            DebugLogger.LogDebug("(SmartDocsController) Service response str is null");

                        }
                        else
                        {
                            DebugLogger.LogDebug("(SmartDocsController) Service Response str : " + serviceResponseStr);
                            outdentResult = CommonUtility.Deserialize<SmartDocsResult>(serviceResponseStr);
                        }
                    }
                    else
                    {
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException aEx)
            {
                DebugLogger.LogError(aEx.InnerException ?? aEx);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("SmartDocsController.RemoveSectionFromDocumentToService: End");

            return outdentResult;
        }


        /// <summary>
        /// Fetches one document by path, posting the requested column reference names as a single
        /// JSON string. Returns the service's SmartDocsResult, or an empty one on failure.
        /// </summary>
        private async Task<SmartDocsResult> GetSmartDocsFileFromService(string filePath, string columnsRefNameLst, bool updateFileToUniqueId)
        {
            DebugLogger.LogDebug("SmartDocsController.UpdateSectionOfDocument: Start");

            SmartDocsResult result = new SmartDocsResult();
            var ampPm = GetTimeZoneOffsetByUtcSetting();
            string displayPropertiesKey = base.Request.Headers[CONST_SMDFILE_DISPLAY_PROPERTIES_KEY];
            // Both filePath and the key are URL-encoded here. HttpUtility.UrlEncode turns "Docs/My
            // File.smd" into "Docs%2fMy+File.smd". updateFileToUniqueId is written as True or
            // False.
            var queryString = string.Format("/smartdoc/getdocument?filePath={0}" +
                                            "&displayPropertiesKey={1}&updateFileToUniqueId={2}&tzoffset={3}",
                                            HttpUtility.UrlEncode(filePath), HttpUtility.UrlEncode(displayPropertiesKey), updateFileToUniqueId, ampPm);
            var endPoint = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_SMARTDOCS, queryString);
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // columnsRefNameLst is sent as one quoted JSON string, not as an array. For
                    // example, a,b travels as "a,b".
                    var response = client.PostAsJsonAsync(endPoint, columnsRefNameLst).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        var serviceResponseStr = response.Content.ReadAsStringAsync().Result;
                        if (serviceResponseStr == null)
                        {
                            DebugLogger.LogDebug("(SmartDocsController) Service response str is null");
                        }
                        else
                        {
                            DebugLogger.LogDebug("(SmartDocsController) Service Response str : " + serviceResponseStr);
                            result = CommonUtility.Deserialize<SmartDocsResult>(serviceResponseStr);
                        }
                    }
                    else
                    {
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException aEx)
            {
                DebugLogger.LogError(aEx.InnerException ?? aEx);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("SmartDocsController.UpdateSectionOfDocument: End");

            return result;
        }


        /// <summary>
        /// Queries the variant-management service with a GET request for a package and returns the
        /// SmartDocsResult it sends back, or an empty one on failure. The request carries no body,
        /// no display-properties key and no time-zone offset.
        /// </summary>
        private async Task<SmartDocsResult> GetSmartDocsOnVariantPackageFromService()
        {
            DebugLogger.LogDebug("SmartDocsController.GetSmartDocsOnVariantPackageFromService: Start");

            SmartDocsResult result = new SmartDocsResult();
            // hard coded only for Testing purpose
            string packageName = "TestPkg7";
            var queryString = "/versionManagement/getSmartDocsOnRevVersionPackage?packageName=" + packageName;
            // This endpoint uses SERVICE_VARIANT_MANAGEMENT instead of SERVICE_SMARTDOCS, so it
            // goes to a different service path under the same address.
            var endPoint = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_VARIANT_MANAGEMENT,
                queryString);
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // GetAsync blocks through .Result like the posts elsewhere, so failures arrive
                    // as AggregateException.
                    var response = client.GetAsync(endPoint).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        var serviceResponseStr = response.Content.ReadAsStringAsync().Result;
                        if (serviceResponseStr == null)
                        {
                            DebugLogger.LogDebug("(SmartDocsController) Service response str is null");
                        }
                        else
                        {
                            DebugLogger.LogDebug("(SmartDocsController) Service Response str : " + serviceResponseStr);
                            result = CommonUtility.Deserialize<SmartDocsResult>(serviceResponseStr);
                        }
                    }
                    else
                    {
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException aEx)
            {
                DebugLogger.LogError(aEx.InnerException ?? aEx);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("SmartDocsController.GetSmartDocsOnVariantPackageFromService: End");

            return result;
        }


        /// <summary>
        /// Asks the service to update the change type of one work item in a file and returns the
        /// SmartDocsResult it sends back, or an empty one on failure. It logs through LogStart and
        /// LogEnd instead of the plain debug start and end lines.
        /// </summary>
        private async Task<SmartDocsResult> UpdateChageTypeAndGetUpdatedChageType(string filePath, int workItemId)
        {
            DebugLogger.LogStart("SmartDocsController", "UpdateChageTypeAndGetUpdatedChageType");

            SmartDocsResult result = new SmartDocsResult();
            // The file path is URL-encoded into the query. workItemId is formatted as a plain
            // integer, as in ?filePath=a%2fb.smd&workItemId=42.
            var queryString = string.Format("/smartdoc/updatechangeworkitemtype" +
                "?filePath={0}&workItemId={1}", HttpUtility.UrlEncode(filePath), workItemId);
            var endPoint = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_SMARTDOCS, queryString);
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The same file path is also posted as the JSON string body, so the service
                    // receives it twice: encoded in the query and quoted in the body.
                    var response = client.PostAsJsonAsync(endPoint, filePath).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        var serviceResponseStr = response.Content.ReadAsStringAsync().Result;
                        if (serviceResponseStr == null)
                        {
                            DebugLogger.LogDebug("(SmartDocsController) Service response str is null");
                        }
                        else
                        {
                            result = CommonUtility.Deserialize<SmartDocsResult>(serviceResponseStr);
                        }
                    }
                    else
                    {
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException aEx)
            {
                DebugLogger.LogError(aEx.InnerException ?? aEx);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("SmartDocsController", "UpdateChageTypeAndGetUpdatedChageType");

            return result;
        }

		#endregion SmartDocsScreen


		#region Folder And File Hierarchy Job
        /// <summary>
        /// Job Method for storing all smart docs files in redis
        /// </summary>
        /// <param name="tokenKey"></param>
        public void GetAllFolderExplorerHierarchyJob(string tokenKey)
        {
            // Builds the SmartDocs folder and file hierarchy for the given token and caches it in
            // Redis as JSON for 24 hours under tokenKey +
            // ALL_FOLDER_EXPLORER_HIERARCHY_SMARTDOCS_JOB. The token comes from the argument, not
            // from TokenKey. Any failure is only logged, so the caller never sees an exception and
            // nothing is cached. The elapsed time is logged in every case.
            DebugLogger.LogDebug("SmartDocsController.GetAllFolderExplorerHierarchyJob() : Start");
            long timeElapsedCount = DateTime.Now.Ticks;

            try
            {
                // TypeNameHandling.All writes $type metadata for each object. Code that reads this
                // cache entry back must deserialize with matching settings to get the concrete
                // item types again.
                JsonSerializerSettings jsonSettings = new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.All
                };

                // A separate FileManagementController receives this controller's
                // ControllerContext, so it works against the same request context.
                FileManagementController fileMgmtController = new FileManagementController();
                fileMgmtController.ControllerContext = base.ControllerContext;
                ScItemCollection folderFileCollection = null;


                // The call blocks on .Result. A failure arrives as AggregateException and is
                // logged by the single catch below.
                folderFileCollection = fileMgmtController.GetAllFolderExplorerHierarchyTask(FileType.SmartDocs.ToString(), tokenKey).Result;

                
                // If the task returns null, .Count throws here. The catch logs the error and skips
                // the Redis save.
                DebugLogger.LogDebug("SmartDocs FolderFileCollection.Count" + folderFileCollection.Count.ToString());
                // Because the key combines the token with a constant suffix, each token has its
                // own entry, and the entry expires after 24 hours.
                RedisHelper.SaveInCache(tokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTDOCS_JOB, JsonConvert.SerializeObject(folderFileCollection, jsonSettings), TimeSpan.FromHours(24));
                DebugLogger.LogDebug(tokenKey + " : GetAllFolderExplorerHierarchySmartDocsJobsaved in Redis.");
                DebugLogger.LogDebug("SmartDocs controller Job Completed.");
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            // DateTime ticks are 100 ns each, or 10,000,000 per second. Wrapping the difference in
            // a DateTime and reading only Minute, Second and Millisecond leaves out whole hours. A
            // run of 1 h 2 min 3.5 s is logged as 2 mins 3 secs 500 millisec.
            timeElapsedCount = DateTime.Now.Ticks - timeElapsedCount;
            DateTime elapsedTime = new DateTime(timeElapsedCount);

            DebugLogger.LogInfo("Time taken to SmartDocsController.GetAllFolderExplorerHierarchyJob is: " + elapsedTime.Minute.ToString() + " mins " + elapsedTime.Second.ToString() + " secs " + elapsedTime.Millisecond.ToString() + " millisec.");
            DebugLogger.LogDebug("SmartDocsController.GetAllFolderExplorerHierarchyJob() : End");
        }
        #endregion Folder And File Hierarchy Job
        #endregion Service Interaction Methods
        #region Helper Method
        /// <summary>
		/// Called to get file and its folder
		/// </summary>
		/// <returns></returns>
		private ScItemCollection GetSmartDocsFilesAndFolder()
        {
            // Returns the SmartDocs folder and file hierarchy. It is loaded through
            // FileManagementController with the current TokenKey the first time and kept in
            // SmartDocsFolderAndFileCollection. Later calls return the stored collection without
            // another load. If a load returns null, the member stays null and the next call loads
            // again.
            DebugLogger.LogDebug("SmartDocsController.GetModelsInfo(): Start");
            ScItemCollection jobsAndFolderCollection = null;

            if (SmartDocsFolderAndFileCollection == null)
            {
                FileManagementController fileMgmtController = new FileManagementController();
                fileMgmtController.ControllerContext = base.ControllerContext;
                // This call blocks on .Result and has no try/catch around it. A failed load
                // reaches the caller as AggregateException, unlike the service calls above, which
                // swallow their errors.
                SmartDocsFolderAndFileCollection = fileMgmtController.GetAllFolderExplorerHierarchyTask(FileType.SmartDocs.ToString(), TokenKey).Result;
                jobsAndFolderCollection = SmartDocsFolderAndFileCollection;
            }
            else
            {
                jobsAndFolderCollection = SmartDocsFolderAndFileCollection;
            }

            DebugLogger.LogDebug("SmartDocsController.GetModelsInfo(): End");

            return jobsAndFolderCollection;
        }
        #endregion Helper Method

    }
}
