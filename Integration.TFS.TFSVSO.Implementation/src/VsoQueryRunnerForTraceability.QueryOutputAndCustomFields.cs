/*
 * Helpers for the traceability query runner that turn work items, relations and HTML into matrix
 * display data, plus a bag that carries one query run's results. GetHorizontalCustomFields reads
 * the requested fields from a work item. It shows identity values by display name and formats
 * DateTime values. When a Test Case lacks the test-result field, it adds the item's ID to the
 * shared mTestCaseIDForTestResult list instead of emitting a column.
 * ConvertToHorizontalWiLinkCollection maps relations to matrix rows, and HtmlToPlainText strips
 * markup. TraceabilityTestResults blocks on the task held in mTaskTestCaseResultCol to get test
 * results.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Net;

using Microsoft.VisualStudio.Services.WebApi;
using VSSCW = Microsoft.VisualStudio.Services.WebApi;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using TWI = Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using WITModels = Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using WITData = Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.Work.WebApi;
using torneTo.Web.Common;

namespace Integration.TFS.TFSVSO.Implementation
{
    internal partial class VsoQueryRunnerForTraceability : VsoQueryRunner
    {
        #region Nested Types

        /// <summary>
        /// Mutable carrier for one query run's intermediate and final results. Apart from
        /// IsSpecificWorkItems, every property stays null until someone assigns it.
        /// </summary>
        private class QueryOutput
        {
            public List<WITModels.WorkItem> WorkItemCollection { get; set; }
            public List<WITModels.WorkItemLink> WorkItemLinkInfos { get; set; }
            public HorizontalMatrixDataSource MatrixDataSource { get; set; }
            public HorizontalMatrixDataSource LinkedMatrixDataSource { get; set; }
            public string QueryString { get; set; }
            public bool IsFlatQueryType { get; set; }
            public List<string> WorkItemTypes { get; set; }
            public string UpdatedQueryString { get; set; }
            public List<HorizontalMatrixCustomField> HmCustomFields { get; set; }
            public HorizontalMatrixDataSource MatrixToReturn { get; set; }
            public WITModels.Wiql QueryForWorkItemType { get; set; }
            public List<int> SourceWorkItemIDs { get; set; }
            public List<int> LinkedWorkItemIDs { get; set; }
            public bool IsSpecificWorkItems { get; set; }
            public List<HorizontalMatrixQueryBasedTypeField> HorizontalMatrixQueryBasedTypeFields { get; set; }

            public QueryOutput()
            {
                IsSpecificWorkItems = false;
            }

            /// <summary>
            /// Seeds only the item list and the link list. The matrices, ID lists and query strings
            /// are left null.
            /// </summary>
            public QueryOutput(List<WITModels.WorkItem> collection, List<WITModels.WorkItemLink> workItemLinkInfos)
            {
                WorkItemCollection = collection;
                WorkItemLinkInfos = workItemLinkInfos;
                IsSpecificWorkItems = false;
            }
        }

        #endregion nested types

        #region Member variables

        /// <summary>
        /// Signatures for row-building callbacks. Each takes the full link list and the link being
        /// converted, and the later variants add custom-field filters, query-based filters, or
        /// both.
        /// </summary>
        private delegate HorizontalMatrixWIModel DelegateForHorizontalMatrix(List<WITModels.WorkItemLink> workItemLinks, WITModels.WorkItemLink linkInfo);
        private delegate HorizontalMatrixWIModel DelegateForHorizontalMatrixFilter(List<WITModels.WorkItemLink> workItemLinks, WITModels.WorkItemLink linkInfo, List<HorizontalMatrixCustomField> hmCustomFields);
        private delegate HorizontalMatrixWIModel DelegateForHorizontalMatrixQueryBasedFilter(List<WITModels.WorkItemLink> workItemLinks, WITModels.WorkItemLink linkInfo, List<HorizontalMatrixQueryBasedTypeField> hmCustomFields);
        private delegate HorizontalMatrixWIModel DelegateForHorizontalMatrixQueryBasedTypeFilter(List<WITModels.WorkItemLink> workItemLinks, WITModels.WorkItemLink linkInfo, List<HorizontalMatrixCustomField> wilinkTypeFilter, List<HorizontalMatrixQueryBasedTypeField> wilinkTypeFilterForQueryBased);
        private delegate TraceabilityWIModel DelegateForTraceabilityGrid(List<WITModels.WorkItemLink> workItemLinks, WITModels.WorkItemLink linkInfo);

        #endregion member variables

        #region Public Method
        /// <summary>
        /// Returns (field name, value) pairs in the order of lstRefrenceName, and a null or empty
        /// list gives an empty result. An entry whose processing throws anything other than
        /// KeyNotFoundException is dropped, so the result can be shorter than the input.
        /// </summary>
        public List<Tuple<string, string>> GetHorizontalCustomFields(WITModels.WorkItem workItem,
            List<WITModels.WorkItemField> workItemFields, List<string> lstRefrenceName, string dateTimeFormat = null, float tzoffset = 0,
            bool isTimeStampShow = true)
        {
            var horizontalCustomFields = new List<Tuple<string, string>>();

            if (lstRefrenceName == null || lstRefrenceName.Count == 0)
            {
                return horizontalCustomFields;
            }

            // Both variables are shared across iterations; each successful iteration reassigns
            // them before reading them.
            var fieldValue = string.Empty;
            WITModels.WorkItemField workItemField = null;

            foreach (var refName in lstRefrenceName)
            {
                try
                {
                    // The indexer throws KeyNotFoundException when the work item lacks this field,
                    // which sends control to the first catch below.
                    var fieldRawValue = workItem.Fields[refName];
                    fieldValue = fieldRawValue.ToString();

                    // Find returns null when no field definition matches. Reading Name then
                    // throws, and the general catch drops the entry.
                    workItemField = workItemFields.Find(@field => @field.ReferenceName == refName);
                    var fieldName = workItemField.Name;

                    // the actual Horizontal custom field to show
                    if (_wiProject.GetTfsUserByWIFieldProperty(fieldRawValue, out var indentityRef))
                    {
                        // An identity value is shown by its display name instead of its raw
                        // ToString text.
                        fieldValue = indentityRef.DisplayName;
                    }

                    // Formatting runs only when a format is given, the field type is DateTime and
                    // the value text is non-empty. Otherwise the plain or display-name text is
                    // kept.
                    if ((dateTimeFormat != null) && (workItemField.Type.ToString() == "DateTime")
                        && (!string.IsNullOrEmpty(fieldValue)))
                    {
                        var dateTime = Convert.ToDateTime(fieldRawValue);

                        // VSTS service seems to not treat the returned datetime kind as UTC (even if the ResolveDateTimeOffsetValue converted to UTC datetime)
                        // So, Utc shift is applied during formatting afterwards for now
                        var isDateToUtcApply = CommonUtility.GetIsDateToUtcApplyValue(dateTime.Kind);
                        fieldValue = CommonUtility.GetFormattedDateTimePattern(dateTime, dateTimeFormat, tzoffset, isDateToUtcApply, isTimeStampShow);
                    }
                    var horizontalField = new Tuple<string, string>(fieldName, fieldValue);

                    horizontalCustomFields.Add(horizontalField);
                }
                catch (System.Collections.Generic.KeyNotFoundException)
                {
                    // Outside the Test Case case, a missing field still yields a column: its key
                    // is the reference name, not a display name, and its value is empty.
                    var fieldNameRefName = string.Empty;

                    // check for Test Case and Test Results
                    if (string.Equals(workItem.GetWorkItemType(), CONST_WI_TYPE_TESTCASE, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(refName, CONST_HORIZONTALMATRIX_TESTRESULT, StringComparison.OrdinalIgnoreCase))
                    {
                        // Id is a nullable int, so it is boxed here; a null Id converts to 0 and
                        // the check below skips it.
                        var testCaseID = Convert.ToInt32(workItem.Id);

                        // The Contains check keeps each test case ID in the list at most once
                        // across calls.
                        if ((testCaseID > 0) && !(mTestCaseIDForTestResult.Contains(testCaseID)))
                        {
                            mTestCaseIDForTestResult.Add(testCaseID);
                        }
                    }
                    else
                    {
                        horizontalCustomFields.Add(new Tuple<string, string>(refName, fieldNameRefName));
                    }
                }
                catch (Exception ex)
                {
                }
            }

            return horizontalCustomFields;

        }

        #endregion Public Method

        #region Static method

        /// <summary>
        /// Builds one row per relation in input order, holding the linked item's ID and the
        /// relation type name. Null or empty input gives a new empty data source.
        /// </summary>
        public static HorizontalMatrixDataSource ConvertToHorizontalWiLinkCollection(IList<WITModels.WorkItemRelation> links)
        {

            if ((links == null) || (links.Count == 0))
            {
                return new HorizontalMatrixDataSource();
            }

            var matrixDataSource = new HorizontalMatrixDataSource();

            for (int i = 0; i < links.Count; i++)
            {
                matrixDataSource.Add(new HorizontalMatrixWIModel
                {
                    id = links[i].GetWorkItemId(),
                    linkRefName = links[i].Rel
                });
            }

            return matrixDataSource;
        }

        /// <summary>
        /// Decodes entities first and then strips tags, so "a&lt;br/&gt;b&lt;p&gt;c&lt;/p&gt;"
        /// becomes "a", a newline, then "bc". If any step throws, the error is logged and the text
        /// as last transformed is returned.
        /// </summary>
        private static string HtmlToPlainText(string html)
        {
            string resultText = html;
            try
            {
                var replaceForBr = new Regex(@"<(br|BR)\s{0,1}\/{0,1}>", RegexOptions.Multiline);
                var replaceForRemainTags = new Regex("<[^>]*(>|$)", RegexOptions.Multiline);
                // \W matches any non-word character, not only whitespace, so something like "</b>,
                // <i>" collapses to "</b><i>".
                var replaceForWhiteSpaceBetweenTags = new Regex(@"(>|$)\W+<", RegexOptions.Multiline);

                resultText = WebUtility.HtmlDecode(resultText);
                // This must run before the br replacement. Otherwise, in "<p>a</p><br/><p>b</p>",
                // the newline inserted between "</p>" and "<p>" would match \W+ and be removed.
                resultText = replaceForWhiteSpaceBetweenTags.Replace(resultText, "><");
                resultText = replaceForBr.Replace(resultText, Environment.NewLine);
                // Runs last, after br tags have become newlines; the (>|$) branch also removes a
                // tag left unclosed at the end of a line.
                resultText = replaceForRemainTags.Replace(resultText, string.Empty);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return resultText;
        }

        #endregion static method

        #region Accessor method

        /// <summary>
        /// Blocks the caller until the background test-result task finishes. It returns an empty
        /// list if no task was started, and null if the wait or the result read throws, after
        /// logging the error.
        /// </summary>
        private List<TraceabilityTestResult> TraceabilityTestResults
        {
            get
            {
                if (mTaskTestCaseResultCol == null)
                {
                    return new List<TraceabilityTestResult>();
                }

                List<TraceabilityTestResult> resultCol = null;

                try
                {
                     // Wait rethrows a task failure wrapped in an AggregateException, which the
                     // catch below logs.
                     mTaskTestCaseResultCol.Wait();
                     resultCol = mTaskTestCaseResultCol.Result;
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex, @"VsoQueryRunnerForTraceability.TraceabilityTestResults");
                }

                return resultCol;
            }
        }

        #endregion accessor method
    }
}
