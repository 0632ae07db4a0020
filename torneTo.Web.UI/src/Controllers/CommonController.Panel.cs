/*
 * Asks BaselineService compareparts for one part of a comparison between two work items, and
 * shapes the result for the work item panel's fields, links and attachments panes.
 * GetWorkItemPanelComparisonByParts is the one service call; the pane methods block on its Result
 * and copy only their own part into a WorkItemPartsComparisonResult. Whole comparisons are kept in
 * the session under projectUri + "-" + comparedWorkItems, so the getter and setter must be given
 * the same pair. The remaining helpers change values in place for display: attachment dates, test
 * case steps and parameters, and phone numbers.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.RequirementToolKit.Models;

namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// The work item panel's comparison by parts (BaselineService compareparts), its session cache,
    /// and the display forms of the compared values.
    /// </summary>
    public partial class CommonController
    {
        /// <summary>
        /// Sent as ComparisonPart, so each service call asks for just the named part of the
        /// comparison.
        /// </summary>
        private const string CONST_BASICS_PART = "Basics";
        private const string CONST_FIELDS_PART = "Fields";
        private const string CONST_LINKS_PART = "Links";
        private const string CONST_ATTACHMENTS_PART = "Attachments";

        /// <summary>The cached comparison of the panel's items; null for an empty key part or nothing cached.</summary>
        private WorkItemPartsComparisonResult GetWorkItemPanelDataFromSession(string projectUri, string comparedWorkItems)
        {
            // Both key parts are needed because the key is their concatenation; with an empty
            // part, different panels could land on the same key.
            if (string.IsNullOrEmpty(projectUri) || string.IsNullOrEmpty(comparedWorkItems))
            {
                return null;
            }
            // For example, project "P" with compared items "12,34" is read from the key "P-12,34".
            return Session[projectUri + "-" + comparedWorkItems] as WorkItemPartsComparisonResult;
        }

        private void SetWorkItemPanelDataInSession(string projectUri, string comparedWorkItems, WorkItemPartsComparisonResult workItemPartsComparison)
        {
            // A null comparison or an empty key part stores nothing, so whatever was cached under
            // that key stays in place.
            if (!string.IsNullOrEmpty(projectUri) && !string.IsNullOrEmpty(comparedWorkItems) && workItemPartsComparison != null)
            {
                Session[projectUri + "-" + comparedWorkItems] = workItemPartsComparison;
            }
        }

        /// <summary>One part (Basics, Fields, Links, Attachments) of the comparison of the panel's two items; null when the call fails (logged).</summary>
        private async Task<WorkItemComparisonResult> GetWorkItemPanelComparisonByParts(WorkItemPanelItemsInfo workItemPanelItemsInfo, string part)
        {
            DebugLogger.LogStart(nameof(CommonController), nameof(GetWorkItemPanelComparisonByParts));
            WorkItemComparisonResult result = null;
            try
            {
                // Copies the panel's request into the service contract. The baseline labels are
                // always empty here, and TZOffset comes from the user's time zone offset.
                WorkItemsToCompare workItemsToCompare = new WorkItemsToCompare
                {
                    FirstWorkItemId = workItemPanelItemsInfo.FirstWorkItemId,
                    FirstWorkItemRevisionId = workItemPanelItemsInfo.FirstWorkItemRevisionId,
                    FirstWorkItemUpdateId = workItemPanelItemsInfo.FirstWorkItemUpdateId,
                    FirstWorkItemAsOf = workItemPanelItemsInfo.FirstWiAsof,
                    SecondWorkItemId = workItemPanelItemsInfo.SecondWorkItemId,
                    SecondWorkItemRevisionId = workItemPanelItemsInfo.SecondWorkItemRevisionId,
                    SecondWorkItemUpdateId = workItemPanelItemsInfo.SecondWorkItemUpdateId,
                    SecondWorkItemAsOf = workItemPanelItemsInfo.SecondWiAsof,
                    MatchLinkTimeToFileCreationTime = workItemPanelItemsInfo.MatchLinkTimeToFileCreationTime,
                    ComparisonPart = part,
                    FirstBaselineLabel = string.Empty,
                    SecondBaselineLabel = string.Empty,
                    IsSummarize = workItemPanelItemsInfo.IsSummarize,
                    CompareWithCurrentVersion = workItemPanelItemsInfo.CompareWithCurrentVersion,
                    TZOffset = UserTimeZoneOffset,
                    Item1CreatedDate = workItemPanelItemsInfo.Item1CreatedDate,
                    Item2CreatedDate = workItemPanelItemsInfo.Item2CreatedDate,
                    IsCompareProperties = workItemPanelItemsInfo.IsCompareProperties,
                    IsShowAllField = workItemPanelItemsInfo.IsShowAllField,
                    ComponentName = workItemPanelItemsInfo.ComponentName,
                    IsContextualComparison = workItemPanelItemsInfo.IsContextualComparison,
                    Item1Id = workItemPanelItemsInfo.Item1Id,
                    Item2Id = workItemPanelItemsInfo.Item2Id,
                    IsShowRevisionInfoOnly = workItemPanelItemsInfo.IsShowRevisionInfoOnly,
                    ContextSection = workItemPanelItemsInfo.ContextSection,
                    CompareVersions = workItemPanelItemsInfo.CompareVersions
                };
                // The base address is read from the ServiceAddress app setting on every call.
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // Lets the comparison run for up to ten minutes before HttpClient gives up.
                    client.Timeout = new TimeSpan(0, 10, 0);
                    // ConfigureAwait(false) on both awaits means the continuations do not need the
                    // request's synchronization context. The pane methods block on Result, so that
                    // context may be occupied.
                    HttpResponseMessage response = await client.PostAsJsonAsync(serviceAddress + "/Services/BaselineService.svc/tfsbaselines/workitems/compareparts", workItemsToCompare).ConfigureAwait(false);
                    // A non-success status throws here. The catch below logs it and the method
                    // returns null.
                    response.EnsureSuccessStatusCode();
                    result = await response.Content.ReadAsAsync<WorkItemComparisonResult>().ConfigureAwait(false);
                    if (result != null && result.LinkComparisonResultList != null)
                    {
                        // Builds the view list of links from the raw link results; comparisons
                        // without links leave it unset.
                        result.LinkComparisonResultViewList = ConversionUtility.GenerateLinkComparisonResultViewList(result.LinkComparisonResultList, false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether the request, the status or reading the body, ends up here
                // and leaves result null; LogEnd still runs.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(nameof(CommonController), nameof(GetWorkItemPanelComparisonByParts));
            return result;
        }

        /// <summary>The fields part and the first item's layout, set on the given comparison (nothing to set on null).</summary>
        private WorkItemPartsComparisonResult GetWorkItemPanelComparisonByPartsForFieldsAndUpdateSession(WorkItemPanelItemsInfo workItemPanelItemsInfo, WorkItemPartsComparisonResult workItemPartsComparison)
        {
            // Blocks until the fields part arrives.
            WorkItemComparisonResult fieldsResult = GetWorkItemPanelComparisonByParts(workItemPanelItemsInfo, CONST_FIELDS_PART).Result;
            // When the comparison passed in or the fields result is null, the comparison is
            // returned unchanged, which may itself be null.
            if (workItemPartsComparison != null && fieldsResult != null)
            {
                workItemPartsComparison.FieldComparisonResultList = fieldsResult.FieldComparisonResultList;
                workItemPartsComparison.WorkItemLayoutInfo = fieldsResult.WorkItemLayoutInfo;
            }
            return workItemPartsComparison;
        }

        /// <summary>The links part of the panel's comparison; null when the call fails.</summary>
        private WorkItemPartsComparisonResult WorkItemPanelLinksPane(WorkItemPanelItemsInfo workItemPanelItemsInfo)
        {
            WorkItemComparisonResult linksResult = GetWorkItemPanelComparisonByParts(workItemPanelItemsInfo, CONST_LINKS_PART).Result;
            // Only the link view list and the deleted flag are carried over.
            return linksResult == null ? null : new WorkItemPartsComparisonResult { LinkComparisonResultViewList = linksResult.LinkComparisonResultViewList, IsWorkItemDeleted = linksResult.IsWorkItemDeleted };
        }

        /// <summary>The attachments part: the cached one when there is one, else from the service (null when that fails).</summary>
        private WorkItemPartsComparisonResult WorkItemPanelAttachmentsPane(WorkItemPanelItemsInfo workItemPanelItemsInfo, WorkItemPartsComparisonResult workItemPartsComparison = null)
        {
            // A cached comparison is reused only if it already holds attachments; the whole cached
            // object is returned. Otherwise the service is asked.
            if (workItemPartsComparison != null && workItemPartsComparison.AttachmentComparisonResultList != null)
            {
                return workItemPartsComparison;
            }
            WorkItemComparisonResult attachmentsResult = GetWorkItemPanelComparisonByParts(workItemPanelItemsInfo, CONST_ATTACHMENTS_PART).Result;
            return attachmentsResult == null ? null : new WorkItemPartsComparisonResult { AttachmentComparisonResultList = attachmentsResult.AttachmentComparisonResultList, IsWorkItemDeleted = attachmentsResult.IsWorkItemDeleted };
        }

        /// <summary>The attachments with their dates in the user's pattern and time zone; a date that does not parse stays as it is.</summary>
        private AttachmentComparisonResultCollection UpdateAttachmentDateFormat(AttachmentComparisonResultCollection attachmentComparisonResultList)
        {
            if (attachmentComparisonResultList == null)
            {
                return null;
            }
            // The user's offset, time stamp setting and pattern are read once for the whole list.
            float timeZoneOffset = GetTimeZoneOffsetByUtcSetting();
            bool isTimestampShowSetting = GetTimeStampShowSetting();
            string pattern = GetDateTimePattern();
            foreach (AttachmentComparisonResult attachment in attachmentComparisonResultList)
            {
                // Dates are parsed with the invariant culture. A null entry, or a date that does
                // not parse, keeps its original text.
                if (attachment != null && DateTime.TryParse(attachment.AttachmentDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime attachedDate))
                {
                    attachment.AttachmentDate = CommonUtility.GetFormattedDateTimePattern(attachedDate, pattern, timeZoneOffset, true, isTimestampShowSetting);
                }
            }
            return attachmentComparisonResultList;
        }

        /// <summary>Turns the test case steps and parameter values of both versions into HTML tables the panel can show.</summary>
        private static void MakeValuesHTMLCompatible(WorkItemBasicsComparisonResult workItemBasicsComparisonResult)
        {
            // The null-conditional reads turn a null argument into two null entries, which are
            // skipped, so nothing throws.
            foreach (FieldComparisonResult result in new[] { workItemBasicsComparisonResult?.TestCaseStepsFieldComparisonResult, workItemBasicsComparisonResult?.TestCaseParameterFieldComparisonResult })
            {
                if (result != null)
                {
                    result.FieldFirstValue = result.FieldFirstValue == null ? null : ReportGenerator.MakeTestCaseFieldValuesCompatibleHtml(result.FieldFirstValue);
                    result.FieldSecondValue = result.FieldSecondValue == null ? null : ReportGenerator.MakeTestCaseFieldValuesCompatibleHtml(result.FieldSecondValue);
                }
            }
        }

        /// <summary>
        /// A value that is a phone number (10 digits, or 11 starting with 1, written with an optional
        /// "+" and spaces, dots, dashes or brackets) in the one form "(555) 123-4567" / "+1 (555) 123-4567",
        /// so that the prompt text carries each number alike; any other value unchanged.
        /// </summary>
        private static string PhoneFormatting(string value)
        {
            // Only values made of digits, spaces, brackets, dots and dashes, with an optional
            // leading "+", are treated as phone numbers.
            if (string.IsNullOrEmpty(value) || !Regex.IsMatch(value.Trim(), @"^\+?[\d\s().-]+$"))
            {
                return value;
            }
            // For example, "+1 (555) 123-4567" becomes "15551234567".
            string digits = Regex.Replace(value, @"\D", string.Empty);
            if (digits.Length == 11 && digits[0] == '1')
            {
                // Eleven digits starting with 1: the remaining ten are formatted recursively and
                // prefixed, so "15551234567" gives "+1 (555) 123-4567".
                return "+1 " + PhoneFormatting(digits.Substring(1));
            }
            // Any other digit count is returned exactly as given, e.g. the seven digits of
            // "123-4567".
            return digits.Length == 10 ? "(" + digits.Substring(0, 3) + ") " + digits.Substring(3, 3) + "-" + digits.Substring(6) : value;
        }
    }
}
