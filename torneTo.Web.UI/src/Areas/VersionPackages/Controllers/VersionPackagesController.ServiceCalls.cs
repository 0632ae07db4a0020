/*
 * Provides private helpers for the version-package controller. One reorders a flat list of
 * document sections so the root comes first, followed by each first-level section and the run of
 * entries that follows it. One reads two values from the collection's general settings, and the
 * rest wrap POST calls to the variant-management service. Each service helper builds an absolute
 * URL from mServiceAddress, SERVICE_VARIANT_MANAGEMENT and an endpoint path, opens a fresh
 * HttpClient with the tokenkey header and a ten-minute timeout, and blocks on the response. A
 * success body becomes the return value, while a failure body is read as ExceptionDetails into the
 * shared mLastExceptionOccured field. Exceptions inside the try blocks are logged through
 * DebugLogger, so callers receive the initial value (an empty object, list or array, or null for
 * the model refresh) instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using System.Web;
using Microsoft.WindowsAzure.Storage.File;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using torneTo.Web.Common.Entities;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.UI.Models;
using System.Web.UI;
using System.Web.UI.WebControls;
using HtmlAgilityPack;
using Microsoft.Win32;
using Microsoft.WindowsAzure.Storage.Blob;
using System.Net.Http.Formatting;
using System.Web.UI.HtmlControls;
using Syncfusion.XlsIO;

namespace torneTo.Web.UI.Areas.VersionPackages.Controllers
{
    public partial class VersionPackagesController : BaseController, IFileManagement,
        IJobManagement, IWIManagment, IVersionable, IRollbackable, ISmartReportGenerator
    {
        #region Private Members

        /// <summary>
        /// Rebuilds the section list so that sections appear in the Index order of the root's
        /// direct children. Each child is followed by the contiguous run of entries from its own
        /// position up to the position returned for its LastChildId. Example: root at 0, A (Index
        /// 2) at 1 whose last child sits at 2, and B (Index 1) at 3 with no LastChildId. The result
        /// is root, B, A, A's child. Entries outside every first-level run are not copied.
        /// </summary>
        private SmartDocsSectionCollection sortFirstLevelSectionsByIndex(SmartDocsSectionCollection smartDocsSectionCollection)
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), nameof(sortFirstLevelSectionsByIndex));

            // Filled step by step, so an exception partway through returns only the sections added
            // before it.
            SmartDocsSectionCollection result = new SmartDocsSectionCollection();
            try
            {
                if (smartDocsSectionCollection == null || smartDocsSectionCollection.Count == 0)
                {
                    DebugLogger.LogInfo("smartDocsSectionCollection is nulll");
                    DebugLogger.LogEnd(nameof(VersionPackagesController), nameof(sortFirstLevelSectionsByIndex));
                    // The input instance itself is returned here, not a copy, so a null input
                    // yields null.
                    return smartDocsSectionCollection;
                }

                // Element 0 is taken as the root without checking its ParentId, so callers must
                // supply the root first.
                SmartDocsSection RootSection = smartDocsSectionCollection[0];

                // First-level sections are the direct children of the root, ordered by Index.
                // Each of them is looked up below.
                var FirsLevelItems = smartDocsSectionCollection.FindAll(section => section.ParentId == RootSection.Id).OrderBy(section => section.Index).ToList();

                if (FirsLevelItems == null || FirsLevelItems.Count == 0)
                {
                    DebugLogger.LogInfo("FirsLevelItems not found");
                    DebugLogger.LogEnd(nameof(VersionPackagesController), nameof(sortFirstLevelSectionsByIndex));
                    // A root with no direct children leaves the input unchanged, and the same
                    // instance is returned.
                    return smartDocsSectionCollection;
                }

                // The root is always first in the result once at least one child exists.
                result.Add(RootSection);

                // The loop runs over the FirsLevelItems list in Index order, so gaps or
                // duplicates in the Index values do not drop any section.
                for (int i = 0; i < FirsLevelItems.Count; i++)
                {
                    SmartDocsSection firstLevelItem = FirsLevelItems[i];
                    // ReferenceEquals finds this exact object's slot even if another section
                    // compares equal. The position matters because descendants are copied by
                    // position, not by ParentId.
                    int SectionItemIndex = smartDocsSectionCollection.FindIndex(section => ReferenceEquals(section, firstLevelItem));

                    // The section was not found, so nothing is added for it.
                    if (SectionItemIndex == -1)
                        continue;

                    SmartDocsSection currentLevelItem = smartDocsSectionCollection[SectionItemIndex];
                    // A value of -1 means no descendant range. It stays -1 when LastChildId is
                    // null or empty.
                    int index = -1;

                    if (!string.IsNullOrEmpty(currentLevelItem.LastChildId))
                    {
                        string lastChildId = currentLevelItem.LastChildId;
                        // The position returned here is used as the inclusive end of this
                        // section's run. The starting -1 is passed in as the initial value.
                        index = getItemIndexRecursively(lastChildId, smartDocsSectionCollection, index);
                    }

                    if (index == -1)
                    {
                        // Without a known last child, only the section itself is added.
                        result.Add(smartDocsSectionCollection[SectionItemIndex]);
                        continue;
                    }
                    else
                    {
                        // Copies slots SectionItemIndex through index inclusive. This relies on a
                        // section's descendants being stored directly after it. Example: the
                        // section at 4 and the end at 7 add slots 4, 5, 6 and 7. If the end lies
                        // before the section, the loop adds nothing, not even the section.
                        for (int j = SectionItemIndex; j <= index; j++)
                        {
                            result.Add(smartDocsSectionCollection[j]);
                        }
                    }

                }

            }
            catch (Exception e)
            {
                // After logging, the partially built result is returned instead of the input.
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd(nameof(VersionPackagesController), nameof(sortFirstLevelSectionsByIndex));
            return result;
        }
        /// <summary>
        /// Returns the parsed IsEnable flag of the ConfigParamsDefaultField settings and passes out
        /// the WorkItemField value. When the settings are absent it returns false with an empty
        /// field.
        /// </summary>
        private bool GetConfigureParamFieldFromAdminPanel(out string defaultWorkItemField)
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), nameof(GetConfigureParamFieldFromAdminPanel));
            bool result = false;
            // The out value is set first so it is assigned on every path, including the catch
            // path.
            defaultWorkItemField = string.Empty;
            try
            {
                // Settings are looked up by the controller's current ProjectCollectionName and
                // ProjectCollectionId.
                CollectionSettings collectionSettings = GetCollectionSettingsFromService(ProjectCollectionName, ProjectCollectionId);
                if (collectionSettings != null && collectionSettings.UserSettings != null && collectionSettings.UserSettings.GeneralSettings != null)
                {
                    // The as cast yields null if GeneralSettings is of another type, which sends
                    // control to the else branch below.
                    GeneralSettings userSettings = collectionSettings.UserSettings.GeneralSettings as GeneralSettings;
                    if (userSettings != null && userSettings.ConfigParamsDefaultField != null)
                    {
                        // Names are compared exactly and case-sensitively. When a name repeats,
                        // the later field overwrites the earlier value. A null ConfigField list
                        // makes the foreach throw, which the catch block logs.
                        foreach (ConfigField field in userSettings.ConfigParamsDefaultField.ConfigField)
                        {
                            if (field.Name == "IsEnable")
                            {
                                // TryParse accepts "True" or "false" in any letter case. It also
                                // writes result on failure, so a value such as "yes" or "1" sets
                                // result to false and overrides an earlier true.
                                if (Boolean.TryParse(field.Value, out result))
                                {
                                    DebugLogger.LogInfo("configureParam parse successfully");
                                }
                            }
                            else if (field.Name == "WorkItemField")
                            {
                                // Taken as stored, so a null Value passes out null.
                                defaultWorkItemField = field.Value;
                            }
                        }
                    }
                    else
                    {
                        DebugLogger.LogInfo("PermissionsSettings is null");
                    }
                }
            }
            catch (Exception e)
            {
                // The method returns whatever result and field held when the exception occurred.
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd(nameof(VersionPackagesController), nameof(GetConfigureParamFieldFromAdminPanel));
            return result;
        }

        /// <summary>
        /// Fetches one page of smart docs for a variant package file. The columns string is sent as
        /// the POST body, and paging values and the time zone offset go in the query. An empty
        /// SmartDocsResult is returned on any failure.
        /// </summary>
        private async Task<SmartDocsResult> GetSmartDocsOnVariantPackageFromService(string filePath, string columns,
            string pagingUniqueId, string pagingStartIndex, string pagingNumberOfItems)
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), nameof(GetSmartDocsOnVariantPackageFromService));

            SmartDocsResult result = new SmartDocsResult();

            // This offset is sent as tzOffset so the service can shift times to the user's zone.
            float timezoneOffset = GetTimeZoneOffsetByUtcSetting();

            // Only the values placed here go into the query string. The filePath is URL-encoded
            // because it may contain characters such as '&', '#' or spaces.
            string suffixUrl = string.Format("/versionManagement/getSmartDocsOnRevVersionPackage?filePath={0}&pagingUniqueId={1}&pagingStartIndex={2}" +
                "&pagingNumberOfItems={3}&tzOffset={4}", HttpUtility.UrlEncode(filePath), pagingUniqueId, pagingStartIndex, pagingNumberOfItems, timezoneOffset);
            // Because serviceUri is absolute, the BaseAddress set on the client does not change
            // the target of the request.
            string serviceUri = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_VARIANT_MANAGEMENT, suffixUrl);

            try
            {
                // A new client is created for each call and disposed when the using block ends.
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The service expects TokenKey in this custom header on every request.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // Ten minutes. A request that runs longer is cancelled, and the cancellation
                    // surfaces through the AggregateException catch below.
                    client.Timeout = new TimeSpan(0, 10, 00);

                    // PostAsJsonAsync serializes the string as a JSON string literal, so the body
                    // is a quoted string. Waiting on Result wraps any failure in an
                    // AggregateException.
                    HttpResponseMessage response = client.PostAsJsonAsync(serviceUri, columns).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        string str = response.Content.ReadAsStringAsync().Result;
                        if (str == null)
                        {
                            DebugLogger.LogInfo("(VersionPackagesController.GetSmartDocsOnVariantPackageFromService) Service response str is null");
                        }
                        else
                        {
                            // Replaces the empty default with the service's result.
                            result = CommonUtility.Deserialize<SmartDocsResult>(str);
                        }
                    }
                    else
                    {
                        // This field is shared by all helpers here and is written only on a failed
                        // status, so it keeps its value across later successful calls. If the body
                        // cannot be read as ExceptionDetails, the exception goes to the catch
                        // blocks below.
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured == null)
                        {
                            // The status is already a failure, so this throws
                            // HttpRequestException. The throw is caught and logged below, and the
                            // caller still gets the empty result.
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException e)
            {
                // Logs the inner exception, which carries the real cause behind the wrapper added
                // by blocking on Result.
                DebugLogger.LogError(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            DebugLogger.LogEnd(nameof(VersionPackagesController), nameof(GetSmartDocsOnVariantPackageFromService));
            return result;
        }

        /// <summary>
        /// Posts the DTO to the addNewWorkItem endpoint, with the work item type and title in the
        /// query. Returns the service's SmartDocsResult, or an empty one on failure.
        /// </summary>
        private async Task<SmartDocsResult> UpdateSectionOfVersionPackageToService(VersionPackageSmartDocsDTO addNewWorkItemDto, string workItemType, string workItemTitle)
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), nameof(UpdateSectionOfVersionPackageToService));

            SmartDocsResult result = new SmartDocsResult();

            float timezoneOffset = GetTimeZoneOffsetByUtcSetting();

            // A null title is sent as an empty value after encoding. workItemType is inserted as
            // passed, with no encoding.
            string suffixUrl = string.Format("/versionManagement/addNewWorkItem?workItemType={0}&workItemTitle={1}&tzOffset={2}", workItemType, HttpUtility.UrlEncode(workItemTitle ?? string.Empty), timezoneOffset);
            string serviceUri = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_VARIANT_MANAGEMENT, suffixUrl);

            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 00);

                    // The DTO is serialized by the JSON formatter's default settings.
                    HttpResponseMessage response = client.PostAsJsonAsync(serviceUri, addNewWorkItemDto).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        string str = response.Content.ReadAsStringAsync().Result;
                        if (str == null)
                        {
                            DebugLogger.LogInfo("(VersionPackagesController) Add section Service response str is null");
                        }
                        else
                        {
                            // On success the deserialized result replaces the empty default.
                            result = CommonUtility.Deserialize<SmartDocsResult>(str);
                        }
                    }
                    else
                    {
                        // Same failure handling as the other helpers: the error body is stored in
                        // the shared field, or the status is thrown and caught below.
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
            catch (AggregateException e)
            {
                DebugLogger.LogError(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            DebugLogger.LogEnd(nameof(VersionPackagesController), nameof(UpdateSectionOfVersionPackageToService));
            return result;
        }

        /// <summary>
        /// Posts the refresh DTO and returns the section collection built by the service. Unlike
        /// the other helpers, it returns null on failure or an unreadable body, so callers must
        /// null-check.
        /// </summary>
        private async Task<SmartDocsSectionCollection> RefreshPackageModelTask(RefreshPackageModelDTO refreshPackageModelDTO)
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), nameof(RefreshPackageModelTask));

            SmartDocsSectionCollection sectionColection = null;

            // This endpoint takes no query values, so no time zone offset is sent.
            string suffixUrl = string.Format("/versionManagement/refreshPackageModel"); 
            string serviceUri = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_VARIANT_MANAGEMENT, suffixUrl);

            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 00);

                    HttpResponseMessage response = client.PostAsJsonAsync(serviceUri, refreshPackageModelDTO).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        string str = response.Content.ReadAsStringAsync().Result;
                        if (str == null)
                        {
                            DebugLogger.LogInfo("(VersionPackagesController) RefreshPackageModelTask section Service response str is null");
                        }
                        else
                        {
                            // Only a successful, deserialized body produces a non-null return.
                            sectionColection = CommonUtility.Deserialize<SmartDocsSectionCollection>(str);
                        }
                    }
                    else
                    {
                        // On failure sectionColection stays null after the error details are
                        // stored.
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
            catch (AggregateException e)
            {
                DebugLogger.LogError(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            DebugLogger.LogEnd(nameof(VersionPackagesController), nameof(RefreshPackageModelTask));
            return sectionColection;
        }

        /// <summary>
        /// Adds an existing work item to the package by posting the DTO. Only the time zone offset
        /// goes in the query. Returns the service's SmartDocsResult, or an empty one on failure.
        /// </summary>
        private async Task<SmartDocsResult> AddExistingWorkItemInPackageCore(AddExistingWorkItemDTO addExistingWorkItemDto)
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), nameof(AddExistingWorkItemInPackageCore));

            SmartDocsResult result = new SmartDocsResult();

            float timezoneOffset = GetTimeZoneOffsetByUtcSetting();

            // The offset is appended by concatenation, and string.Format with no placeholders
            // returns the text unchanged.
            string suffixUrl = string.Format("/versionManagement/addExistingWorkItem?tzOffset=" + timezoneOffset);
            string serviceUri = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_VARIANT_MANAGEMENT, suffixUrl);

            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 00);

                    // MicrosoftDateFormat makes Json.NET write DateTime values in the DTO as
                    // \/Date(...)\/ strings instead of ISO 8601 text.
                    var settings = new JsonSerializerSettings
                    {
                        DateFormatHandling = DateFormatHandling.MicrosoftDateFormat,
                    };
                    // Serializing by hand with these settings is what applies the date format.
                    // PostAsJsonAsync would use its formatter's own settings instead.
                    var jsonRequest = new StringContent(JsonConvert.SerializeObject(addExistingWorkItemDto, settings), Encoding.UTF8, "application/json");
                    var suffixURL = serviceUri;
                    HttpResponseMessage response = client.PostAsync(suffixURL, jsonRequest).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        // Awaited here, while the request itself above still blocks on Result.
                        string str = await response.Content.ReadAsStringAsync();
                        if (str == null)
                        {
                            DebugLogger.LogInfo("(VersionPackagesController.AddExistingWorkItemInPackageCore) Service response str is null");
                        }
                        else
                        {
                            result = CommonUtility.Deserialize<SmartDocsResult>(str);
                        }
                    }
                    else
                    {
                        // The error body is read as plain text and deserialized through
                        // CommonUtility, rather than through ReadAsAsync as in the other helpers.
                        string content = (response.Content.ReadAsStringAsync().Result);

                        mLastExceptionOccured = CommonUtility.Deserialize<ExceptionDetails>(content);
                        if (mLastExceptionOccured == null)
                        {
                            // Throws for the failed status when no details could be parsed, and
                            // the catch below logs it.
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException e)
            {
                DebugLogger.LogError(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            DebugLogger.LogEnd(nameof(VersionPackagesController), nameof(AddExistingWorkItemInPackageCore));
            return result;
        }

        /// <summary>
        /// Changes work item types for every DTO in the collection in one request. revId, asOfDate
        /// and isLive select the revision the change applies to. The result is the list returned by the
        /// service, or an empty list on failure.
        /// </summary>
        private async Task<List<SmartDocsResult>> UpdateChangeWorkItemTypeCore(List<VersionPackageSmartDocsDTO> collection, bool isLive, int revId, DateTime asOfDate)
        {
            // The revision is selected by revId, asOfDate and isLive in the query string, while
            // the DTO list forms the body.
            DebugLogger.LogStart(nameof(VersionPackagesController), nameof(UpdateChangeWorkItemTypeCore));

            List<SmartDocsResult> result = new List<SmartDocsResult>();

            float timezoneOffset = GetTimeZoneOffsetByUtcSetting();

            // The "o" format keeps the full date, time and offset or kind. EscapeDataString
            // encodes ':' and '+' so the service does not read '+' as a space. isLive is written
            // as True or False.
            string suffixUrl = string.Format("/versionManagement/updateChangeWorkItemType?revId={0}&asOfDate={1}&isLive={2}&tzOffset={3}", revId, Uri.EscapeDataString(asOfDate.ToString("o")), isLive, timezoneOffset);
            string serviceUri = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_VARIANT_MANAGEMENT, suffixUrl);

            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 00);

                    HttpResponseMessage response = client.PostAsJsonAsync(serviceUri, collection).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        string str = response.Content.ReadAsStringAsync().Result;
                        if (str == null)
                        {
                            DebugLogger.LogInfo("(VersionPackagesController.UpdateChangeWorkItemTypeCore) Service response str is null");
                        }
                        else
                        {
                            // The whole list returned by the service replaces the empty default.
                            result = CommonUtility.Deserialize<List<SmartDocsResult>>(str);
                        }
                    }
                    else
                    {
                        // On failure result stays the empty list.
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
            catch (AggregateException e)
            {
                DebugLogger.LogError(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            DebugLogger.LogEnd(nameof(VersionPackagesController), nameof(UpdateChangeWorkItemTypeCore));
            return result;
        }

        /// <summary>
        /// Posts one DTO to set a work item's version. updateId, revId and isLive form the query,
        /// and an empty SmartDocsResult is returned on failure.
        /// </summary>
        private async Task<SmartDocsResult> SetWorkItemVersionCore(VersionPackageSmartDocsDTO collection, bool isLive, int updateId, int revId, DateTime asOfDate)
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), nameof(SetWorkItemVersionCore));

            SmartDocsResult result = new SmartDocsResult();

            float timezoneOffset = GetTimeZoneOffsetByUtcSetting();

            // Only updateId, revId, isLive and the offset are placed in the query.
            string suffixUrl = string.Format("/versionManagement/setWorkItemVersion?updateId={0}&revId={1}&isLive={2}&tzOffset={3}", updateId, revId, isLive, timezoneOffset);
            string serviceUri = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_VARIANT_MANAGEMENT, suffixUrl);

            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 00);

                    HttpResponseMessage response = client.PostAsJsonAsync(serviceUri, collection).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        string str = response.Content.ReadAsStringAsync().Result;
                        if (str == null)
                        {
                            DebugLogger.LogInfo("(VersionPackagesController.SetWorkItemVersionCore) Service response str is null");
                        }
                        else
                        {
                            // The service's result replaces the empty default.
                            result = CommonUtility.Deserialize<SmartDocsResult>(str);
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
            catch (AggregateException e)
            {
                DebugLogger.LogError(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            DebugLogger.LogEnd(nameof(VersionPackagesController), nameof(SetWorkItemVersionCore));
            return result;
        }

        /// <summary>
        /// Posts one DTO to the lockHierarchy endpoint with only the time zone offset in the query.
        /// Returns the service's SmartDocsResult, or an empty one on failure.
        /// </summary>
        private async Task<SmartDocsResult> SetWorkItemLockHierarchyCore(VersionPackageSmartDocsDTO collection)
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), nameof(SetWorkItemLockHierarchyCore));

            SmartDocsResult result = new SmartDocsResult();

            float timezoneOffset = GetTimeZoneOffsetByUtcSetting();

            // As in the existing-item helper, the offset is concatenated and string.Format returns
            // the text unchanged.
            string suffixUrl = string.Format("/versionManagement/lockHierarchy?tzOffset=" + timezoneOffset);
            string serviceUri = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_VARIANT_MANAGEMENT, suffixUrl);

            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 00);

                    HttpResponseMessage response = client.PostAsJsonAsync(serviceUri, collection).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        string str = response.Content.ReadAsStringAsync().Result;
                        if (str == null)
                        {
                            DebugLogger.LogInfo("(VersionPackagesController.SetWorkItemLockHierarchyCore) Service response str is null");
                        }
                        else
                        {
                            // The service's result replaces the empty default.
                            result = CommonUtility.Deserialize<SmartDocsResult>(str);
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
            catch (AggregateException e)
            {
                DebugLogger.LogError(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            DebugLogger.LogEnd(nameof(VersionPackagesController), nameof(SetWorkItemLockHierarchyCore));
            return result;
        }

        /// <summary>
        /// Sends all given DTOs to removeWorkItem in one request. Returns the booleans the service
        /// sends back as an array, or an empty array on failure.
        /// </summary>
        private async Task<bool[]> RemoveSectionFromDocumentToService(VersionPackageSmartDocsDTO[] versionPackageSmartDocsDTO)
        {
            DebugLogger.LogStart(nameof(VersionPackagesController), nameof(RemoveSectionFromDocumentToService));

            // A zero-length array lets callers read Length on the failure path without a null
            // check.
            bool[] result = new bool[0];

            GetTimeZoneOffsetByUtcSetting();

            // No query values are added for this endpoint.
            string suffixUrl = string.Format("/versionManagement/removeWorkItem");
            string serviceUri = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_VARIANT_MANAGEMENT, suffixUrl);

            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 00);

                    HttpResponseMessage response = client.PostAsJsonAsync(serviceUri, versionPackageSmartDocsDTO).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        List<bool> resultList = new List<bool>();
                        // The list allocated on the line above is replaced by the JSON array of
                        // booleans read from the body.
                        resultList = await response.Content.ReadAsAsync<List<bool>>();
                        // Converted to an array to match the return type; the service decides the
                        // order and count.
                        result = resultList.ToArray();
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
            catch (AggregateException e)
            {
                // As in the other helpers, the inner exception from the blocked Result call is
                // logged when present.
                DebugLogger.LogError(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            DebugLogger.LogEnd(nameof(VersionPackagesController), nameof(RemoveSectionFromDocumentToService));
            return result;
        }
        #endregion
    }
}
