/*
 * Resolves project configuration parameters into HTML and writes approval and signature blocks
 * into Word reports through Aspose.Words. For parameters, GetConfigureParamProjectField loads a
 * project's stored field definitions from Mongo using a one-term equality search built by
 * GetSearchPathProjectConfigureParams. GetConfigureParameterFieldValues then picks the value set
 * that matches a server element's property, and ReplaceConfigParamsInHtml substitutes its {{Name}}
 * placeholders. The signature helpers share one DocumentBuilder, so each inherits the cursor
 * position, font and alignment left by the previous call, and WorkItemSignature recurses into
 * linked items. Smaller helpers find a table's caption paragraph, filter work items by id and
 * parse JSON id lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Mongo;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation.Mongo;

using Newtonsoft.Json;

using System.Drawing;
using HtmlAgilityPack;

using System.Web;
using Aspose.Words.Tables;
using Aspose.Words;
using Aspose.Words.Drawing;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.IO.Compression;
using Aspose.Words.Replacing;
using System.Runtime.InteropServices;

/// <summary>
/// This is a common file which contain all common functions.
/// </summary>
namespace torneTo.BAL
{
    /// <summary>
    /// This class contains all common functions
    /// </summary>
    public static partial class BalCommonUtility
    {
        /// <summary>
        /// Replacing the config params in serverElement 
        /// </summary>
        /// <param name="serverElement">ServerElement</param>
        /// <param name="fieldValueExist">ConfigureParameterFieldValues</param>
        /// <returns></returns>
        public static string ReplaceConfigParamsInHtml(String serverElement, ConfigureParameterFieldValues fieldValueExist)
        {
            DebugLogger.LogStart("BalCommonUtility", "ReplaceConfigParamsInHtml");
            // A StringBuilder is used so every pair's Replace edits the same buffer in place.
            // Pairs apply in list order, so a value that itself contains a later pair's {{Name}}
            // is replaced again by that later pair.
            StringBuilder serverelementHtml = new StringBuilder(serverElement);
            String result = String.Empty;
            try
            {
                // When ConfigureParamsPair is null, and when any exception is caught, the method
                // returns String.Empty, not the input HTML.
                List<PropertyPair> configParamsList = fieldValueExist.ConfigureParamsPair;
                if (configParamsList != null)
                {
                    // Each pair replaces every occurrence of its placeholder. For example, with
                    // Name "Ver" and Value "3", each "{{Ver}}" becomes "3"; with an empty or null
                    // Value it becomes CONST_CONFIG_PARAM_EMPTY_VALUE.
                    serverelementHtml = configParamsList.Aggregate(serverelementHtml,
                        (current, t) => current.Replace("{{" + t.Name + "}}", string.IsNullOrEmpty(t.Value) ? CONST_CONFIG_PARAM_EMPTY_VALUE : t.Value));
                    result = serverelementHtml.ToString();
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("BalCommonUtility", "ReplaceConfigParamsInHtml");
            return result;
        }

        /// <summary>
        /// Get ConfigureParameterField object of projectId 
        /// </summary>
        /// <param name="projectId">Project ID</param>
        /// <returns>ConfigureParameterField object</returns>
        public static ConfigureParameterField GetConfigureParamProjectField(string projectId, string collectionId, string collectionName)
        {
            DebugLogger.LogStart("BalCommonUtility", "GetConfigureParamProjectField");
            // The setting's value is the field reference name that selects which of the project's
            // configured field definitions applies for this collection.
            var field = SettingsHelper.GetGeneralUserSettings("WorkItemField", SettingsType.ConfigParamsDefaultField, collectionName, collectionId);
            var configureField = new ConfigureParameterField();
            // The projectId term is built with isGuid true, so projectId must be in Guid format;
            // otherwise the Guid constructor throws, and nothing in this method catches it.
            List<ProjectConfigureField> fieldValues = MongoSearchHelper.Search<ProjectConfigureField>(CommonUtility.CONST_MONGO_COL_NAME_CONFIG_PARAM, GetSearchPathProjectConfigureParams("projectId", projectId, true));
            // Only the first returned document is examined, even if the search returns several.
            if (fieldValues != null && fieldValues.Count > 0)
                if (fieldValues[0].ListConfigureFieldRefValues != null)
                {
                    // The loop returns on its first iteration, so it acts as a first-match lookup
                    // on ConfigureFieldRefName using exact, case-sensitive string equality.
                    foreach (
                        ConfigureParameterField configField in
                            fieldValues[0].ListConfigureFieldRefValues.Where(t => t.ConfigureFieldRefName == field))
                    {
                        DebugLogger.LogInfo("fieldRefName:" + configField.ConfigureFieldRefName);
                        return configField;
                    }
                }
            DebugLogger.LogEnd("BalCommonUtility", "GetConfigureParamProjectField");
            // Reached when there is no document, no definitions, or no name match. Callers get a
            // new, unfilled ConfigureParameterField rather than null.
            return configureField;
        }

        /// <summary>
        /// Return the paramValue related to serverElement
        /// </summary>
        /// <param name="serverElement">serverElement</param>
        /// <param name="configField">ConfigureParameterField</param>
        /// <returns>all Parameters and value of serverElement</returns>
        public static ConfigureParameterFieldValues GetConfigureParameterFieldValues(IServerElement serverElement, ConfigureParameterField configField)
        {
            DebugLogger.LogStart("BalCommonUtility", "GetConfigureParameterFieldValues");
            ConfigureParameterFieldValues configureParameterFieldValues = null;
            try
            {
                // Every early exit logs and returns null, so callers must handle null as well as a
                // successful result.
                if (configField == null || serverElement == null)
                {
                    DebugLogger.LogError("Parameter 'configField', 'serverElement' cannot be null");
                    DebugLogger.LogEnd("BalCommonUtility", "GetConfigureParameterFieldValues");
                    return null;
                }
                string configFieldName = configField.ConfigureFieldRefName;
                if (string.IsNullOrEmpty(configFieldName))
                {
                    DebugLogger.LogInfo("configFieldName values is not exist");
                    DebugLogger.LogEnd("BalCommonUtility", "GetConfigureParameterFieldValues");
                    return null;
                }
                // The property is looked up by the configured field name; null means the element
                // does not carry that field. Any exception from these lookups is caught below, and
                // null is returned.
                IServerElementProperty configElementProperty = serverElement.Properties[configFieldName];
                if (configElementProperty == null)
                {
                    DebugLogger.LogInfo(configFieldName + " is not exist in serverElementProperty");
                    DebugLogger.LogEnd("BalCommonUtility", "GetConfigureParameterFieldValues");
                    return null;
                }
                // The match compares strings with ordinal, case-sensitive equality: a property
                // whose OriginalValue is the number 2 matches only a value set whose
                // ConfigureFieldValue is exactly "2". Find returns the first match or null.
                configureParameterFieldValues = configField.ConfigureParameterFieldValues.Find(x => x.ConfigureFieldValue == configElementProperty.OriginalValue.ToString());
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("BalCommonUtility", "GetConfigureParameterFieldValues");
            return configureParameterFieldValues;
        }

        /// <summary>
        /// Get mongodb search parameters
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="paramValue"></param>
        /// <param name="isGuid"></param>
        /// <returns></returns>
        private static List<ISearchPart> GetSearchPathProjectConfigureParams(string paramName, string paramValue, bool isGuid)
        {
            DebugLogger.LogStart("BalCommonUtility", "GetSearchPathProjectConfigureParams");
            Type opDataType;
            object convertedValue;
            // isGuid decides both the stored value and the TypeofValue sent with it, so the search
            // term is typed as a Guid rather than compared as text.
            if (isGuid)
            {
                // Throws FormatException for text that is not a Guid, and ArgumentNullException
                // for null.
                convertedValue = new Guid(paramValue);
                opDataType = typeof(Guid);
            }
            else
            {
                convertedValue = Convert.ToString(paramValue);
                opDataType = typeof(String);
            }
            var pathList = new List<ISearchPart>();
            // The result is always a single equality term, with no other conditions added.
            pathList.Add(new SearchParam { Name = paramName, Operator = OperatorInParam.Equals, Value = convertedValue, TypeofValue = opDataType });
            DebugLogger.LogEnd("BalCommonUtility", "GetSearchPathProjectConfigureParams");
            return pathList;
        }


        /// <summary>
        /// To filter the WorkItemInfo based on filtered work items.
        /// </summary>
        /// <param name="workItemInfos">WorkItemInfos To Be Filter</param>
        /// <param name="filteredWIs">Filtered work items</param>
        /// <returns>List of filtered work items info</returns>
        public static WorkItemInfoCollection FilteredWorkItemInfoByIds(WorkItemInfoCollection workItemInfos, List<int> filteredWIs)
        {
            DebugLogger.LogStart("BalCommonUtility", "FilteredWorkItemInfoByIds");
            var WItemInfos = new WorkItemInfoCollection();
            try
            {
                // Source order is kept, and duplicates in workItemInfos survive. For example, ids
                // [5, 7, 9] filtered by [9, 5] give [5, 9]. Each item scans the whole id list, so
                // the cost grows with the product of the two lengths.
                workItemInfos.ForEach(workItemInfo =>
                {
                    if (filteredWIs.Exists(x => x == workItemInfo.WorkItemId))
                    {
                        WItemInfos.Add(workItemInfo);
                    }
                });
            }
            catch (Exception ex)
            {
                // A null input throws inside the try, so the caller gets an empty collection, or
                // whatever was added before the failure, rather than an exception.
                DebugLogger.LogError("Error Filtered Data = " + ex.Message.ToString());
            }
            DebugLogger.LogEnd("BalCommonUtility", "FilteredWorkItemInfoByIds");
            return WItemInfos;
        }

        /// <summary>
        /// To convert json to List of int
        /// </summary>
        /// <param name="jsonString">Json String</param>
        /// <returns>List of int</returns>
        public static List<int> ConvertJsonStringToList(string jsonString)
        {
            // Expects a JSON array of integers: "[3,8]" gives [3, 8], and the JSON literal "null"
            // gives null. Malformed text or a null string throws from Newtonsoft and is not caught
            // here.
            return JsonConvert.DeserializeObject<List<int>>(jsonString);
        }

        /// <summary>
        /// No explicit values are assigned, so Complete, Fail and Running are 0, 1 and 2.
        /// Reordering the members changes any value stored as an integer.
        /// </summary>
        public enum TaskResult
        {
            Complete,

            Fail,

            Running
        }


        private static readonly object _asposeLicenseLock = new object();
        private static readonly object _gemboxLicenseLock = new object();

        /// <summary>
        /// The previous sibling is checked before the next one and wins if both qualify.
        /// isEditorValue is true only when IsCaptoinParagraph accepts the paragraph, and
        /// isPrevSibling only when that accepted paragraph precedes the table. A paragraph accepted
        /// through a "caption" field result leaves both flags false, whichever side it is on.
        /// </summary>
        internal static Paragraph GetCaptionParaOfTable(Aspose.Words.Tables.Table table, out bool isEditorValue, out bool isPrevSibling)
        {
            // Out parameters must be assigned before any return, so both start false, and every
            // path that does not set them reports false.
            isEditorValue = false;
            isPrevSibling = false;

            // The cast gives null when the neighbor is another table or when there is no neighbor,
            // which skips this side.
            Paragraph prevSibling = table.PreviousSibling as Paragraph;
            if (prevSibling != null)
            {
                // the caption field type 
                if (BalCommonUtility.IsCaptoinParagraph(prevSibling, false))
                {
                    isEditorValue = true;
                    isPrevSibling = true;
                    return prevSibling;
                }
                else if (prevSibling.Range != null && prevSibling.Range.Fields != null && prevSibling.Range.Fields.Count > 0)
                {
                    // Only the paragraph's first field is examined. Its displayed result must
                    // equal "caption", ignoring case, for the paragraph to count.
                    Aspose.Words.Fields.Field field = prevSibling.Range.Fields[0];
                    if (field != null && !string.IsNullOrEmpty(field.DisplayResult) && string.Equals(field.DisplayResult, "caption", StringComparison.OrdinalIgnoreCase))
                    {
                        return prevSibling;
                    }
                }
            }

            Paragraph nextSibling = table.NextSibling as Paragraph;
            if (nextSibling != null)
            {
                // the caption field type 
                if (BalCommonUtility.IsCaptoinParagraph(nextSibling, true))
                {
                    // isPrevSibling stays false here, which lets the caller tell that the caption
                    // follows the table.
                    isEditorValue = true;
                    return nextSibling;
                }
                else if (nextSibling.Range != null && nextSibling.Range.Fields != null && nextSibling.Range.Fields.Count > 0)
                {
                    Aspose.Words.Fields.Field field = nextSibling.Range.Fields[0];
                    if (field != null && !string.IsNullOrEmpty(field.DisplayResult) && string.Equals(field.DisplayResult, "caption", StringComparison.OrdinalIgnoreCase))
                    {
                        // the caption field type
                        return nextSibling;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// To add reviw report signature with tfsid
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="responseSignature"></param>
        /// <param name="serverElements"></param>
        private static void AddDocumnentApprovel(DocumentBuilder builder, ReviewReportApprovalSignature responseSignature, List<IServerElement> serverElements)
        {
            // Starts the approvals on a new page. The builder's font and paragraph settings are
            // shared state, so the size 14 and center alignment set here stay in effect for
            // whatever the builder writes next.
            DebugLogger.LogStart("BalCommonUtility", "AddDocumnentApprovel");
            //Page break
            builder.InsertBreak(BreakType.PageBreak);
            builder.Font.Size = 14;

            builder.InsertBreak(BreakType.ParagraphBreak);
            builder.InsertBreak(BreakType.LineBreak);
            builder.ParagraphFormat.Alignment = ParagraphAlignment.Center;
            builder.Write("Document Approvals");
            //Empty row
            builder.ParagraphFormat.Alignment = ParagraphAlignment.Center;

            builder.InsertBreak(BreakType.LineBreak);
            builder.ParagraphFormat.Alignment = ParagraphAlignment.Center;
            // With no latest response time, only the heading is written, and the continuous
            // section break is not inserted.
            if (responseSignature.LatestResponseTime != null)
            {
                // The status is compared against the exact enum names. Approved or Rejected
                // produce text such as "Approved, Date: <time>", and any other status produces
                // "<status>, <time>".
                if (responseSignature.LatestResponseStatus == ResponseState.Approved.ToString() || responseSignature.LatestResponseStatus == ResponseState.Rejected.ToString())
                {
                    builder.Write($"{responseSignature.LatestResponseStatus}, Date: {responseSignature.LatestResponseTime}");
                }
                else
                {
                    builder.Write($"{responseSignature.LatestResponseStatus}, {responseSignature.LatestResponseTime}");
                }
                // The continuous section break followed by a paragraph break makes later content
                // start in a new section on the same page.
                builder.InsertBreak(BreakType.SectionBreakContinuous);
                builder.InsertBreak(BreakType.ParagraphBreak);
            }
            DebugLogger.LogEnd("BalCommonUtility", "AddDocumnentApprovel");
        }

        /// <summary>
        /// To add the approvers signatures
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="responseSignature"></param>
        /// <param name="serverElements"></param>
        private static void AddApproversSignatures(DocumentBuilder builder, ReviewReportApprovalSignature responseSignature, List<IServerElement> serverElements)
        {
            DebugLogger.LogStart("BalCommonUtility", "AddApproversSignatures");
            // Resets alignment to left, because the approval heading leaves the builder centered.
            builder.ParagraphFormat.Alignment = ParagraphAlignment.Left;
            if (responseSignature.Approvers != null)
            {
                if (responseSignature.Approvers != null)
                {
                    foreach (UserInfo user in responseSignature.Approvers)
                    {

                        // Summary is searched for every approver, so it must be non-null whenever
                        // Approvers has entries. A missing entry means the approver has not
                        // responded.
                        ReviewReportApprovalSignatureSummary reviewReportApprovalSignatureSummary = responseSignature.Summary.Find(x => x.ResponderId == user.Id);
                        // Each approver gets a separate one-row table with two cells: the verdict,
                        // then the name, email, role and time stacked with line breaks.
                        builder.StartTable();
                        if (reviewReportApprovalSignatureSummary != null)
                        {
                            builder.InsertCell();
                            builder.Write("Verdict: " + reviewReportApprovalSignatureSummary.State);
                            builder.InsertCell();
                            if (user.Name != null)
                                builder.Write(user.Name);
                            if (user.EmailId != null)
                            {
                                builder.InsertBreak(BreakType.LineBreak);
                                // The email is written in RGB(54, 95, 145). The color is reset to
                                // black right after, so later text is not tinted.
                                builder.Font.Color = System.Drawing.Color.FromArgb(54, 95, 145);
                                builder.Write(user.EmailId);
                            }
                            builder.Font.Color = System.Drawing.Color.Black;
                            //Role
                            if (user.Role != null)
                            {
                                builder.InsertBreak(BreakType.LineBreak);
                                builder.Write(user.Role);
                            }
                            builder.InsertBreak(BreakType.LineBreak);
                            // "N/A" is shown when the responder's entry exists but has no response
                            // time.
                            builder.Write(reviewReportApprovalSignatureSummary.ResponseTime ?? "N/A");
                        }
                        else
                        {
                            builder.InsertCell();
                            builder.Write("Verdict: Pending");
                            builder.InsertCell();
                            if (user.Name != null)
                                builder.Write(user.Name);
                            if (user.EmailId != null)
                            {
                                builder.InsertBreak(BreakType.LineBreak);
                                builder.Font.Color = System.Drawing.Color.FromArgb(54, 95, 145);
                                builder.Write(user.EmailId);
                            }
                            builder.Font.Color = System.Drawing.Color.Black;
                            //Role
                            if (user.Role != null)
                            {
                                builder.InsertBreak(BreakType.LineBreak);
                                builder.Write(user.Role);
                            }
                            builder.InsertBreak(BreakType.LineBreak);
                            // Approvers without a summary entry all show the shared NoResponseTime
                            // text.
                            builder.Write(responseSignature.NoResponseTime);
                        }
                        builder.EndTable();

                    }

                }
            }
            DebugLogger.LogEnd("BalCommonUtility", "AddApproversSignatures");
        }

        /// <summary>
        /// To Add worlItem reviw report signatures with tfs id
        /// </summary>
        /// <param name="smartReportDataSourceChild"></param>
        /// <param name="builder"></param>
        /// <param name="responseSignature"></param>
        /// <param name="serverElements"></param>
        /// <param name="addHeading"></param>
        private static void WorkItemSignature(SmartReportDataSource smartReportDataSourceChild, [Optional, DefaultParameterValue(true)] bool addHeading, DocumentBuilder builder, ReviewReportApprovalSignature responseSignature, List<IServerElement> serverElements)
        {
            // addHeading is true only for the top-level call; recursive calls for linked items
            // pass false, so the heading appears once. Each work item gets its own table: a merged
            // title row, then one row per approver.
            DebugLogger.LogStart("BalCommonUtility", "WorkItemSignature");
            if (addHeading)
            {
                builder.InsertBreak(BreakType.LineBreak);
                builder.ParagraphFormat.Alignment = ParagraphAlignment.Center;
                builder.Write("Individual work item");
                //Empty row
                builder.ParagraphFormat.Alignment = ParagraphAlignment.Center;

                builder.InsertBreak(BreakType.SectionBreakContinuous);
                builder.InsertBreak(BreakType.ParagraphBreak);
                builder.ParagraphFormat.Alignment = ParagraphAlignment.Left;
            }

            foreach (SmartReportData smartReportData in smartReportDataSourceChild)
            {
                // A null result means no approval record exists for this item, so every approver
                // is listed as Pending.
                ReviewReportWorkitemApproval workitemApproval = responseSignature.WorkitemApprovals.Find(x => x.WorkItemId == smartReportData.WorkItemId);
                if (workitemApproval == null)
                {
                    // serverElements must contain an element with this work item's id, because its
                    // version is read without a null check.
                    IServerElement serverElement = serverElements.Find(x => x.Id == smartReportData.WorkItemId);
                    // UpdateId is used when positive, otherwise Rev: UpdateId 0 with Rev 12 gives
                    // "(Version 12)", and UpdateId 4 gives "(Version 4)".
                    int WorkItemVersion = serverElement.UpdateId > 0 ? serverElement.UpdateId : serverElement.Rev;
                    builder.StartTable();
                    builder.InsertCell();
                    builder.Write("ID: " + smartReportData.WorkItemId + " (Version " + WorkItemVersion + ")");
                    // Setting the merge before inserting the second cell joins that cell to the
                    // first, so the id line spans the full table width.
                    builder.CellFormat.HorizontalMerge = CellMerge.Previous;
                    builder.InsertCell();
                    builder.EndRow();
                    if (responseSignature.Approvers != null)
                    foreach (UserInfo user in responseSignature.Approvers)
                    {
                        // The merge is reset before each approver's first cell, or the verdict and
                        // identity cells would also be merged.
                        builder.CellFormat.HorizontalMerge = CellMerge.None;
                        ReviewReportApprovalSignatureSummary approvalSigManager = responseSignature.Summary.Find(x => x.ResponderId == user.Id);
                        builder.InsertCell();
                        builder.Write("Verdict: Pending");
                        builder.InsertCell();
                        if (user.Name != null)
                            builder.Write(user.Name);
                        if (user.EmailId != null)
                        {
                            builder.InsertBreak(BreakType.LineBreak);
                            builder.Font.Color = System.Drawing.Color.FromArgb(54, 95, 145);
                            builder.Write(user.EmailId);
                        }
                        builder.Font.Color = System.Drawing.Color.Black;
                        //Role
                        if (user.Role != null)
                        {
                            builder.InsertBreak(BreakType.LineBreak);
                            builder.Write(user.Role);
                        }
                        builder.InsertBreak(BreakType.LineBreak);
                        builder.Write(responseSignature.NoResponseTime);
                        builder.EndRow();
                    }
                    builder.EndTable();
                }
                else
                {
                    builder.StartTable();
                    builder.InsertCell();
                    // With an approval record present, the version comes from the record's
                    // UpdateId, not from the server element.
                    builder.Write("ID: " + smartReportData.WorkItemId + " (Version " + workitemApproval.UpdateId + ")");
                    builder.CellFormat.HorizontalMerge = CellMerge.Previous;
                    builder.InsertCell();
                    builder.EndRow();
                    if (responseSignature.Approvers != null)
                    foreach (UserInfo user in responseSignature.Approvers)
                    {
                        builder.CellFormat.HorizontalMerge = CellMerge.None;
                        // Responses are matched per approver within this work item. A missing
                        // response shows "Verdict: Pending" and, below, the NoResponseTime text.
                        ReviewReportApprovalResponse approvalResponse = workitemApproval.Responses.Find(x => x.ResponderId == user.Id);
                        builder.InsertCell();
                        if (approvalResponse != null)
                            builder.Write("Verdict: " + approvalResponse.State);
                        else
                            builder.Write("Verdict: Pending");

                        builder.InsertCell();
                        if (user.Name != null)
                            builder.Write(user.Name);
                        if (user.EmailId != null)
                        {
                            builder.InsertBreak(BreakType.LineBreak);
                            builder.Font.Color = System.Drawing.Color.FromArgb(54, 95, 145);
                            builder.Write(user.EmailId);
                        }
                        builder.Font.Color = System.Drawing.Color.Black;
                        //Role
                        if (user.Role != null)
                        {
                            builder.InsertBreak(BreakType.LineBreak);
                            builder.Write(user.Role);
                        }
                        if (approvalResponse != null)
                        {
                            builder.InsertBreak(BreakType.LineBreak);
                            builder.Write(approvalResponse.ResponseTime);
                        }
                        else
                        {
                            builder.InsertBreak(BreakType.LineBreak);
                            builder.Write(responseSignature.NoResponseTime);
                        }
                        builder.EndRow();
                    }
                    builder.EndTable();
                }
                // Linked items are written recursively after the parent's table, without the
                // heading, each in its own table. Nesting goes as deep as the Links chain.
                if (smartReportData.Links != null && smartReportData.Links.Count > 0)
                    WorkItemSignature(smartReportData.Links, false, builder, responseSignature, serverElements);
            }

        }
    }
}
