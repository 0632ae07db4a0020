/*
 * Builds review audit reports as Word documents with Aspose.Words, attaches them to the review's
 * request work item, and bundles a project's reports into a zip. GenerateCustomReport checks a
 * toolbar permission and reads the output extension from settings. For a closed review it can
 * return an existing attachment; otherwise it generates the file in the temp folder, attaches it
 * and reads its bytes back. GenerateReviewReportsZip calls GenerateReportsForReviewReportsZip to
 * produce one report per review in a date range, zips the temp files by name and deletes them. The
 * legacy report writes its front page, purpose page and review details, in that order, with one
 * DocumentBuilder over a template, and AttachAuditReportToRequestReviewWorkItem records the new
 * attachment in the review meta info in Mongo while a Redis key lock is held.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Aspose.Words;
using Aspose.Words.Tables;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Mongo;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation.Mongo;

namespace torneTo.BAL
{
    /*
     * BAL type containing our logic for getting a user's review information
     */
    public partial class ReviewRepository : IDiscussionableRepository,
        ILinkableRepository, IIndexableMongoMeta
    {
        #region Public Methods

        /// <summary>
        /// Analyzes all items responses and their response types
        /// </summary>
        /// <param name="reviewMetaInfo">The review that needs it's response information analyzed</param>
        /// <returns>Dictionary of response information for all items in the review</returns>
        public Dictionary<ReviewItemInfo, List<ReviewResponseMetaInfo>> GetReviewResponseMetaInfosOfAllItems(ReviewMetaInfo reviewMetaInfo, string userId = null, bool isWorkItemFieldsResponseMetaInfo = false)
        {
            DebugLogger.LogStart("ReviewRepository", "GetReviewResponseMetaInfosOfAllItems");

            // Items supplies the keys of the result, so an item with no responses still appears
            // and maps to an empty list.
            var reviewItems = reviewMetaInfo.Items;

            Dictionary<ReviewItemInfo, List<ReviewResponseMetaInfo>> reviewedItems = new Dictionary<ReviewItemInfo, List<ReviewResponseMetaInfo>>();

            // An empty list is passed as the last argument of both FindMetaFiles calls, so no
            // field names are supplied there.
            List<string> excludedFieldsFromLog = new List<string>();

            // The clauses form a flat sequence that alternates parameter, operator, parameter, so
            // this query matches documents whose ProjectId equals mProjectId and whose ReviewId
            // equals this review's id. TypeofValue gives the type of each compared value.
            List<ISearchPart> whereClauses = new List<ISearchPart>() {
              new SearchParam()
              {
                  Name = "ProjectId",
                  Value = mProjectId,
                  Operator = OperatorInParam.Equal,
                  TypeofValue = typeof(String)
              },
              new SearchOperator()
              {
                  OperatorBtwClauses = OperatorBtwClause.AND
              },
              new SearchParam()
              {
                  Name = "ReviewId",
                  Value = reviewMetaInfo.ReviewId,
                  Operator = OperatorInParam.Equal,
                  TypeofValue = typeof(Int32)
              }
            };

            // Only a non-empty userId narrows the search to that responder; null or empty returns
            // the responses of every responder.
            if(!String.IsNullOrEmpty(userId))
            {
                ISearchPart clauseOperator = new SearchOperator()
                {
                    OperatorBtwClauses = OperatorBtwClause.AND
                };

                ISearchPart nextClause = new SearchParam()
                {
                    Name = "ResponderId",
                    Value = userId,
                    Operator = OperatorInParam.Equal,
                    TypeofValue = typeof(String)
                };

                // The AND operator is appended before the new parameter so the sequence keeps
                // alternating parameter and operator.
                whereClauses.Add(clauseOperator);
                whereClauses.Add(nextClause);
            }

            List<ReviewResponseMetaInfo> allReviewResponseMetaInfos = null;

            // The flag only chooses which collection is read, WorkItemFieldsResponseMetaInfos or
            // the default CollectionName; both use the same filters.
            if(isWorkItemFieldsResponseMetaInfo)
            {
                allReviewResponseMetaInfos = MongoSearchHelper
                                        .FindMetaFiles<ReviewResponseMetaInfo>(ReviewResponseMetaInfo.WorkItemFieldsResponseMetaInfos,
                                                                               whereClauses, excludedFieldsFromLog);
            }
            else
            {
                allReviewResponseMetaInfos = MongoSearchHelper
                                        .FindMetaFiles<ReviewResponseMetaInfo>(ReviewResponseMetaInfo.CollectionName,
                                                                               whereClauses, excludedFieldsFromLog);
            }

            // Responses are fetched once for the whole review and then split in memory by
            // ReviewingWorkItemId. For example, items 10 and 11 with responses for 10, 10 and 12
            // give 10 mapped to two responses, 11 mapped to none, and the response for 12 appears
            // nowhere.
            foreach (var item in reviewItems)
            {
                var responsesForThisItem = allReviewResponseMetaInfos
                                            .Where(r => r.ReviewingWorkItemId == item.ItemId)
                                            .ToList();

                // Dictionary.Add throws if the same item occurs twice in Items.
                reviewedItems.Add(item, responsesForThisItem);
            }

            DebugLogger.LogEnd("ReviewRepository", "GetReviewResponseMetaInfosOfAllItems");

            return reviewedItems;
        }

        /// <summary>
        /// Writes a two-row table, a bold centered header row and one value row, and ends with a
        /// page break. It reads AllWorkItemIDs[0], so that list must hold at least one id, and it
        /// reads FileName and WorkItemCount from the parameters and metadata.
        /// </summary>
        public void GetFrontPageSectionLegacyAuditReport(DocumentBuilder builder, CustomReportGenerationParamters reportGenerationParamters, ReviewAuditReportMetaData reportMetaData, string dateTimeFormat = null, float tzOffset = 0, bool isTimeStampShow = true)
        {
            // Two empty paragraphs are written before the table starts.
            builder.Writeln();
            builder.Writeln();
            builder.InsertStyleSeparator();
            builder.Font.Name = "Calibri";
            builder.Font.Size = 11;
            var table = builder.StartTable();
            // Aspose takes the paddings in left, top, right, bottom order, so header cells get 1
            // point on the left and right.
            builder.CellFormat.SetPaddings(1, 0, 1, 0);
            builder.Font.Bold = true;
            builder.ParagraphFormat.Alignment = ParagraphAlignment.Center;
            builder.InsertCell();
            builder.Writeln("Name");
            builder.InsertCell();
            builder.Writeln("WID");
            builder.InsertCell();
            builder.Writeln("Created by");
            builder.InsertCell();
            builder.Writeln("Created on");
            builder.InsertCell();
            builder.Writeln("No. of Work Items");
            builder.EndRow();
            ////Values
            builder.Font.Bold = false;
            // The value row goes back to regular, left-aligned text; the builder carries font and
            // paragraph settings forward until they change.
            builder.ParagraphFormat.Alignment = ParagraphAlignment.Left;
            builder.InsertCell();
            string reviewName = string.Empty;
            // The file name is trimmed, URL-decoded and then HTML-encoded before it is written.
            // For example, "A%20%26%20B" decodes to "A & B" and is written as "A &amp; B".
            reviewName = System.Net.WebUtility.UrlDecode(reportGenerationParamters.FileName.Trim());
            ////For HTML Encoding
            reviewName = System.Net.WebUtility.HtmlEncode(reviewName);
            // ClearFormatting drops the header's cell paddings, and only a 3-point left padding is
            // applied to the value cells that follow.
            builder.CellFormat.ClearFormatting();
            builder.CellFormat.LeftPadding = 3;
            builder.Writeln(reviewName);
            builder.InsertCell();
            // Only the first id goes into the WID column.
            builder.Writeln(reportGenerationParamters.AllWorkItemIDs[0].ToString());
            builder.InsertCell();
            builder.Writeln(reportGenerationParamters.ReportAuthor);
            builder.InsertCell();
            string fileCreationDateTimeString = reportGenerationParamters.FileCreationDateTime;
            DateTime fileCreationDateTime;
            // The creation time is parsed with the invariant culture. If parsing succeeds, it is
            // reformatted with the collection pattern and timezone offset; if it fails, the raw
            // string is written unchanged.
            bool fileCreationDateTimeResult = DateTime.TryParse(fileCreationDateTimeString, CultureInfo.InvariantCulture, DateTimeStyles.None, out fileCreationDateTime);
            if (fileCreationDateTimeResult)
            {
                fileCreationDateTimeString = CommonUtility.GetFormattedDateTimePattern(fileCreationDateTime, dateTimeFormat, tzOffset, false, isTimeStampShow);//Requirement: to diplsay localized date and time
            }
            builder.Writeln(fileCreationDateTimeString);
            builder.InsertCell();
            builder.Writeln(reportMetaData.WorkItemCount);
            // Borders are cleared and then set to single 1-point lines in RGB 79, 129, 189.
            // Autofit to window stretches the table to the page width.
            table.ClearBorders();
            table.SetBorders(LineStyle.Single, 1, Color.FromArgb(79, 129, 189));
            table.AllowAutoFit = true;
            table.AutoFit(AutoFitBehavior.AutoFitToWindow);
            builder.EndTable();
            builder.InsertStyleSeparator();
            // The page break ends the front page, so the purpose page starts on a new one.
            builder.InsertBreak(BreakType.PageBreak);
        }

        /// <summary>
        /// Writes a Title-styled heading and a fixed description paragraph, then a page break; it
        /// uses no report data.
        /// </summary>
        public void GetPurposePageLegacyAuditReport(DocumentBuilder builder)
        {
            builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Title;
            builder.Write("Purpose:");
            builder.InsertStyleSeparator();
            builder.InsertBreak(BreakType.LineBreak);
            // The style goes back to Normal so the description does not inherit the Title style.
            builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Normal;
            builder.Write("The purpose of Legacy audit report is to provide details of all the work items in a Review. It provides complete status regarding who has approved, rejected or reviewed the review items.");
            builder.Writeln();
            builder.InsertStyleSeparator();
            builder.InsertBreak(BreakType.PageBreak);
        }

        /// <summary>
        /// Writes the Review Details title, one heading block for the review and then a numbered
        /// block for each entry of WorkItemMetaDataCollection, in collection order.
        /// </summary>
        public void GetReviewDetailsSectionLegacyAuditReport(DocumentBuilder builder, Document doc, ReviewAuditReportMetaData reportMetaData, CustomReportGenerationParamters reportGenerationParamters, string dateTimeFormat = null, float tzOffset = 0, bool isTimeStampShow = true)
        {
            //// Work Item Level table of contents (TOC)
            builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Title;
            builder.Write("Review Details");
            builder.InsertStyleSeparator();
            builder.InsertBreak(BreakType.LineBreak);
            //// Loop #2 : Through workitems again to show detail of all work items
            this.GenerateWorkItemMainHeading(builder, 1, reportGenerationParamters.WorkItemUrl, reportMetaData);
            // workItemNumber starts at 1 and advances for every entry, null ones included, so each
            // number follows the entry's position in the collection.
            int workItemNumber = 1;
            //// Process Work items
            for (int i = 0; i < reportMetaData.WorkItemMetaDataCollection.Count; i++)
            {
                ReviewAuditReportWorkItemMetaData workItemMetaData = reportMetaData.WorkItemMetaDataCollection[i];
                // GenerateWorkItemDetail runs even for a null entry; only the details table is
                // skipped for it.
                this.GenerateWorkItemDetail(builder, 1, workItemNumber, reportGenerationParamters.WorkItemUrl, workItemMetaData);
                if (workItemMetaData != null)
                {
                    this.GetWorkItemDetailsTable(builder, doc, workItemNumber, reportGenerationParamters.WorkItemUrl, workItemMetaData.ResponsesData, workItemMetaData.DiscussionData, workItemMetaData.AssociatedLinks, dateTimeFormat, tzOffset, isTimeStampShow, reportMetaData.IsUpdateIdVisible);
                }

                workItemNumber++;
            }
        }

        /// <summary>
        /// Writes a Heading1 line "N. " followed by a hyperlink. The link text is the HTML-encoded
        /// review title, and the target is workItemUrl with the text "openedWorkItemId" replaced by
        /// WorkItemId; for example, "item/openedWorkItemId" with id "42" becomes "item/42".
        /// </summary>
        private void GenerateWorkItemMainHeading(DocumentBuilder builder, int paraNum, string workItemUrl, ReviewAuditReportMetaData reportMetaData)
        {
            builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Heading1;
            string workItemLink = workItemUrl.Replace("openedWorkItemId", reportMetaData.WorkItemId);
            builder.Write(paraNum.ToString() + ". ");
            builder.InsertHyperlink(System.Web.HttpUtility.HtmlEncode(reportMetaData.WorkItemTitle), workItemLink, false);
            builder.InsertStyleSeparator();
            builder.InsertBreak(BreakType.LineBreak);
            // Normal style is restored after the heading so the lines below are body text.
            builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Normal;
            // The "Approval as package" line appears only when ApprovalAsPackage is set.
            if (reportMetaData.ApprovalAsPackage)
            {
                builder.Writeln("Approval as package");
            }

            // The purpose block is written whenever Purpose differs from the empty string.
            if (reportMetaData.Purpose != string.Empty)
            {
                // An error while rendering the purpose HTML is logged and swallowed, so the counts
                // line below is still written.
                try
                {
                    builder.Font.Bold = true;
                    builder.Writeln("Purpose: ");
                    builder.Font.Bold = false;
                    // The purpose HTML goes into a single-cell, borderless table set to 100
                    // percent width, so the inserted content stays inside that cell.
                    var purposeTable = builder.StartTable();
                    builder.InsertCell();
                    builder.InsertHtml(reportMetaData.Purpose, true);
                    // RemoveNumbers clears list numbering that the inserted HTML can leave on the
                    // builder's current paragraph.
                    builder.ListFormat.RemoveNumbers();
                    builder.EndRow();
                    purposeTable.AllowAutoFit = false;
                    purposeTable.AutoFit(AutoFitBehavior.AutoFitToWindow);
                    purposeTable.PreferredWidth = PreferredWidth.FromPercent(100);
                    purposeTable.SetBorders(LineStyle.None, 1, Color.White);
                    builder.EndTable();
                    // Row and cell formatting are cleared after the table so later tables on this
                    // builder start without them.
                    builder.RowFormat.ClearFormatting();
                    builder.CellFormat.ClearFormatting();
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError("Error in Legacy Audit Report Purpose Field =" + ex?.ToString());
                }
            }

            // The counts come from the metadata as they are; for example, 3, 1, 2 and 4 give
            // "(Approved: 3 - Rejected: 1 - Responded: 2 - No Response: 4)".
            builder.Writeln("(Approved: " + reportMetaData.TotalApprovedCount + " - Rejected: " + reportMetaData.TotalRejectedCount + " - Responded: " + reportMetaData.TotalReviewedCount + " - No Response: " + reportMetaData.TotalNotRespondedCount + ")");
            builder.InsertStyleSeparator();
            builder.InsertBreak(BreakType.ParagraphBreak);
        }

        /// <summary>
        /// Generates report for the received report generation parameters for the selected review
        /// </summary>
        /// <param name="reportGenerationParameters"></param>
        /// <returns></returns>
        public ReportResult GenerateCustomReport(ReviewMetaInfo reviewMetaInfo, IServerElement requestServerElement, CustomReportGenerationParamters reportGenerationParameters, ReviewReportType reportType, bool generateAndAttachedNewReport = false, float tzoffset = 0)
        {  
            DebugLogger.LogStart("ReviewRepository", "GenerateCustomReport");
            String reportName = reportGenerationParameters.ReportName;
            ReportResult reportResult = new ReportResult();
            // All work happens only under the AuditReportGeneration toolbar permission. Without
            // it, the method logs and returns a ReportResult with no fields set here.
            if (this.GetReviewModuleFeaturePermission("torneTo.Web.Review.Permissions.Toolbar.AuditReportGeneration"))
            {
                // The extension comes from the AuditReportExtension permission setting, including
                // its leading dot, and falls back to ".docx" when the setting is null.
                String format = this.GetReviewUserSettings("AuditReportExtension", SettingsType.PermissionsSettings);
                if (format == null)
                    format = ".docx";
                // The report file goes to the system temp folder, named ReportName plus the
                // extension. If IsPathInsideFolder rejects that path, the method logs and returns
                // the empty result before anything is fetched or generated.
                string filepathWithExtension = Path.Combine(Path.GetTempPath(), (reportName + format));
                if (!CommonUtility.IsPathInsideFolder(Path.GetTempPath(), filepathWithExtension))
                {
                    DebugLogger.LogError("Report name does not resolve to a file inside the temporary folder: " + reportName);
                    DebugLogger.LogEnd("ReviewRepository", "GenerateCustomReport");
                    return reportResult;
                }

                Byte[] data = null;
                // ImagePath is set on the caller's parameter object to documentimage.png under the
                // Resources folder of BaselineServiceServerPath.
                reportGenerationParameters.ImagePath = reportGenerationParameters.BaselineServiceServerPath + "/Resources/documentimage.png";
                // The review data is fetched before the cache check because its ReviewState
                // decides whether an existing attachment may be returned.
                ReviewAuditReportApprovalAndReviewalMetaData reviewMetaData = GetDataForReviewAuditReport(requestServerElement, reportType, tzoffset);

                bool auditReportGenerated;
                // Only a closed review, with no request to force a new report, looks for an
                // existing attachment; any other case always generates a fresh one.
                if (((reviewMetaData.ReviewState == ReviewStates.Closed) && (!generateAndAttachedNewReport)))
                {
                    ReportResult reportResultExisted = GetReportFromWorkitemAttachment(reviewMetaInfo, requestServerElement, reportType, reportName);
                    if (reportResultExisted != null)
                    {
                        // The cached attachment is reused only when its output type matches the
                        // admin-configured extension. For example, docx becomes ".docx", which is
                        // compared case-sensitively against ".docx". Otherwise a new report is
                        // generated.
                        if ("." + reportResultExisted.ReportOutputType.ToString() == format)
                        {                            
                            // A reused attachment is flagged with the AUDITREPORT_EXPIRED status
                            // code and returned at once, so generation and attachment are skipped.
                            reportResultExisted.Status = torneTo.Web.Common.WAStatusCode.WA_STATUS_AUDITREPORT_EXPIRED;
                            return reportResultExisted;
                        }
                    }
                }

                // The generator writes the document to the temp path and reports success as a
                // bool, which becomes Success below.
                bool isGenerationSuccess = this.GenerateAuditReportWordDocumentAspose(reportGenerationParameters, reviewMetaData, filepathWithExtension, reportType, true, tzoffset);

                auditReportGenerated = false;
                if (isGenerationSuccess)
                {
                    // The file is attached to the request work item before its bytes are read. The
                    // attachment result does not change Success; it only feeds the attachment
                    // status below.
                    auditReportGenerated = this.AttachAuditReportToRequestReviewWorkItem(filepathWithExtension, reviewMetaInfo, requestServerElement, reportType, reportGenerationParameters.TemplatePath);
                    // Bytes are read only after a successful generation. On failure FileBytes
                    // stays null and Success below is set to false.
                    data = File.ReadAllBytes((new FileInfo(filepathWithExtension)).FullName);
                }
                else
                {
                    DebugLogger.LogError("Unable to Generate Audit Report");
                }

                reportResult.ReportName = reportName;
                // ReportOutputType follows the configured extension: ".pdf" gives pdf, and every
                // other value, ".docx" included, gives docx.
                if (format == ".pdf")
                {
                    reportResult.ReportOutputType = ReportOutputType.pdf;
                }
                else
                {
                    reportResult.ReportOutputType = ReportOutputType.docx;
                }

                reportResult.Success = isGenerationSuccess;
             
                reportResult.FileBytes = data;
             
                // Here we are check isAttached or not Audit report is attached after attachment we are getting Audit report Id, 
                reportResult.ReportsAttachmentStatus = GetAuditReportsAttachedStatus(reviewMetaInfo, requestServerElement, reportType.ToString(), auditReportGenerated);
            }
            else
            {
                DebugLogger.LogInfo("Permission not allowed to generate audit reports");
            }

            DebugLogger.LogEnd("ReviewRepository", "GenerateCustomReport");
            return reportResult;
        }

        /// <summary>
        /// Generates a zip contains audit report documents of all workitems for a project.
        /// </summary>
        /// <param name="projectInfo"></param>
        /// <param name="tzoffset"></param>
        /// <returns></returns>
        public WAStatusCode GenerateReviewReportsZip(ProjectInfo projectInfo, DateTime fromDate, DateTime toDate, float tzOffset = 0)
        {
            DebugLogger.LogStart("ReviewRepository", "GenerateReviewReportsZip");
            List<FileInfo> fileInfoList = new List<FileInfo>();
            // The status starts as success. The per-review result from generation is copied in,
            // and every later step can only change it to error, without stopping the steps after
            // it.
            WAStatusCode result = WAStatusCode.WA_STATUS_SUCCESS;
            try
            {
                string projectName = projectInfo.ProjectName;
                // The Guid constructor throws on a malformed ProjectGuid, and the outer catch
                // turns that into an error status.
                Guid ProjectId = new Guid(projectInfo.ProjectGuid);
                DebugLogger.LogInfo(" **{Audit_Report_Log}** Audit Reports Generation for Project: " + projectInfo.ProjectGuid + " started. **{Audit_Report_Log}** ");
                // Zips go to the fixed "Review Management/Review Audit Reports" folder under the
                // workspace, named after the project; for example, project "Alpha" gives
                // "Alpha.zip".
                string directoryPath = Path.Combine(CommonUtility.WorkspaceFolder, "Review Management", "Review Audit Reports");
                DebugLogger.LogInfo(" **{Audit_Report_Log}** Creating directory. Path: " + directoryPath + " **{Audit_Report_Log}** ");
                CommonUtility.CreateDirectory(directoryPath);
                string filePath = Path.Combine(directoryPath, projectName + ".zip");
                // A project name that IsPathInsideFolder rejects ends the method with an error
                // before any report is generated.
                if (!CommonUtility.IsPathInsideFolder(directoryPath, filePath))
                {
                    DebugLogger.LogError(" **{Audit_Report_Log}** Project name does not resolve to a file inside the reports directory: " + projectName + " **{Audit_Report_Log}** ");
                    DebugLogger.LogEnd("ReviewRepository", "GenerateReviewReportsZip");
                    return WAStatusCode.WA_STATUS_ERROR;
                }
                DebugLogger.LogInfo(" **{Audit_Report_Log}** Zip file path for project: " + filePath + " **{Audit_Report_Log}** ");
                // Every report is generated into the temp folder first. The zip is then built from
                // file paths derived from the returned ReportName values, not from any bytes held
                // in the results.
                var resultTuple = this.GenerateReportsForReviewReportsZip(ProjectId, fromDate, toDate, tzOffset);
                List<ReportResult> reportResultList = resultTuple.Item1;
                result = resultTuple.Item2;
                // Each temp path is rebuilt as ReportName plus the configured extension, the same
                // naming GenerateCustomReport uses for its output file.
                string format = this.GetReviewUserSettings("AuditReportExtension", SettingsType.PermissionsSettings);
                if (format == null)
                    format = ".docx";
                for (int i = 0; i < reportResultList.Count; i++)
                {
                    string reportFilePath = Path.Combine(Path.GetTempPath(), reportResultList[i].ReportName + format);
                    // A rejected name sets the error status and leaves that file out, but the zip
                    // is still built from the rest.
                    if (!CommonUtility.IsPathInsideFolder(Path.GetTempPath(), reportFilePath))
                    {
                        DebugLogger.LogError(" **{Audit_Report_Log}** Report name does not resolve to a file inside the temporary folder: " + reportResultList[i].ReportName + " **{Audit_Report_Log}** ");
                        result = WAStatusCode.WA_STATUS_ERROR;
                        continue;
                    }
                    var fileInfo = new FileInfo(reportFilePath);
                    fileInfoList.Add(fileInfo);
                }

                // A false result from CreateZipByFiles sets the error status; the temp files are
                // still deleted afterwards.
                if (!CommonUtility.CreateZipByFiles(filePath, fileInfoList, CompressionLevel.Fastest))
                {
                    result = WAStatusCode.WA_STATUS_ERROR;
                }

                //// Clean up the folder for temp files
                for (int i = 0; i < fileInfoList.Count; i++)
                {
                    // Every listed temp file is deleted whether or not zipping succeeded, and
                    // File.Exists skips files that are not there.
                    string itemPath = fileInfoList[i].FullName;
                    if (File.Exists(itemPath))
                    {
                        File.Delete(itemPath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the steps above, such as directory creation or zipping, is
                // logged at debug level and reported as an error.
                DebugLogger.LogDebug(ex);
                result = WAStatusCode.WA_STATUS_ERROR;
            }
            DebugLogger.LogEnd("ReviewRepository", "GenerateReviewReportsZip");
            return result;
        }

        /// <summary>
        /// Generates audit report documents of all workitems for a project.
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="tzoffset"></param>
        /// <returns></returns>
        public Tuple<List<ReportResult>, WAStatusCode> GenerateReportsForReviewReportsZip(Guid projectId, DateTime fromDate, DateTime toDate, float tzOffset = 0)
        {
            DebugLogger.LogStart("ReviewRepository", "GenerateReportsForReviewReportsZip");

            List<int> allReviewIds = new List<int>();
            List<ReportResult> reportResultList = new List<ReportResult>();
            //Set as success
            WAStatusCode result = WAStatusCode.WA_STATUS_SUCCESS;
            try
            {
                // GetAllReviewsFromMongo gives the review ids for the project and date range, and
                // those ids are then loaded as server elements in one batch call.
                allReviewIds = this.mPersistenceServer.ReviewPersistence.GetAllReviewsFromMongo(projectId, fromDate, toDate);
                DebugLogger.LogInfo(" **{Audit_Report_Log}** Reviews count found in Mongo for Project = " + projectId.ToString() + " is = " + allReviewIds.Count.ToString() + " **{Audit_Report_Log}** ");
                IServerElementBase[] elements = this.mPersistenceServer.ServerElements.Get(allReviewIds.ToArray(), true, true, true);
                for (int i = 0; i < elements.Length; i++)
                {
                    // Each review runs in its own try, so one failing review sets the error status
                    // and the loop goes on with the next one.
                    try
                    {
                        IServerElement reviewRequestElement = (IServerElement)elements[i];

                        // A null element is logged and counts as an error.
                        if (reviewRequestElement == null)
                        {
                            DebugLogger.LogInfo(" **{Audit_Report_Log}** reviewRequestElement is null. **{Audit_Report_Log}** ");
                            result = WAStatusCode.WA_STATUS_ERROR;
                            continue;
                        }
                        DebugLogger.LogInfo(" **{Audit_Report_Log}** Audit report generation for Review: " + reviewRequestElement.Id.ToString() + "started. In loop: Index: " + i.ToString() + " **{Audit_Report_Log}** ");
                        var reviewMetaInfo = this.GetReviewMetaInfoFromMongo(reviewRequestElement.Id, false);
                        // A review with no meta info in Mongo is skipped without changing the
                        // status, unlike a null element.
                        if (reviewMetaInfo == null)
                        {
                            DebugLogger.LogInfo(" **{Audit_Report_Log}** reviewMetaInfo is null for Review: " + reviewRequestElement.Id.ToString() + " **{Audit_Report_Log}** ");
                            DebugLogger.LogInfo(" **{Audit_Report_Log}** Audit report generation for Review: " + reviewRequestElement.Id.ToString() + "completed. In loop: Index: " + i.ToString() + " **{Audit_Report_Log}** ");
                            continue;
                        }
                        // The report name is the title, " - " and the id; for example, title
                        // "Spec" and id 42 give "Spec - 42".
                        string reportName = reviewRequestElement.Title + " - " + reviewRequestElement.Id.ToString();
                        DebugLogger.LogInfo(" **{Audit_Report_Log}** reportName: " + reportName + " **{Audit_Report_Log}** ");
                        // The name is checked without its extension; a rejected name sets the
                        // error status and skips the review.
                        if (!CommonUtility.IsPathInsideFolder(Path.GetTempPath(), Path.Combine(Path.GetTempPath(), reportName)))
                        {
                            DebugLogger.LogError(" **{Audit_Report_Log}** Report name does not resolve to a file inside the temporary folder: " + reportName + " **{Audit_Report_Log}** ");
                            result = WAStatusCode.WA_STATUS_ERROR;
                            continue;
                        }
                        // BaselineServiceServerPath stays empty when the app domain has no base
                        // directory, and it is passed on in the parameters.
                        string BaselineServiceServerPath = string.Empty;
                        if (!string.IsNullOrEmpty(AppDomain.CurrentDomain.BaseDirectory))
                        {
                            BaselineServiceServerPath = AppDomain.CurrentDomain.BaseDirectory;
                        }
                        // Only FileName, ReportName, the single review id and the server path are
                        // set; the other parameter fields keep their defaults.
                        CustomReportGenerationParamters reportGenerationParameters = new CustomReportGenerationParamters()
                        {
                            FileName = reviewRequestElement.Title,
                            ReportName = reportName,
                            AllWorkItemIDs = new List<int> { reviewRequestElement.Id },
                            BaselineServiceServerPath = BaselineServiceServerPath
                        };
                        // reportResultList goes to GenerateReport along with the other arguments,
                        // and the list returned at the end of this method is that same instance.
                        var reportResult = this.GenerateReport(reviewMetaInfo, reportResultList, reportGenerationParameters, reportName, reviewRequestElement, true, tzOffset);
                        // Only an error result changes the status, and once the status is error it
                        // stays error for the rest of the loop.
                        if ((reportResult.Item2 == WAStatusCode.WA_STATUS_ERROR) && (result != WAStatusCode.WA_STATUS_ERROR ))
                        {
                            result = WAStatusCode.WA_STATUS_ERROR;
                        }                       
                        DebugLogger.LogInfo(" **{Audit_Report_Log}** Audit report generation for Review: " + reviewRequestElement.Id.ToString() + "completed. **{Audit_Report_Log}** ");
                    }
                    catch (Exception e)
                    {
                        DebugLogger.LogError(e);
                        result = WAStatusCode.WA_STATUS_ERROR;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                result = WAStatusCode.WA_STATUS_ERROR;
            }
            DebugLogger.LogEnd("ReviewRepository", "GenerateReportsForReviewReportsZip");
            return new Tuple<List<ReportResult>, WAStatusCode>(reportResultList, result);
        }

        /// <summary>
        /// Generates a new aspose doc from a template doc and copies the content from another doc to it.
        /// </summary>
        /// <param name="reportMetaData"></param>
        /// <param name="reportGenerationParamters"></param>
        /// <param name="filePathWithExtension"></param>
        /// <param name="tzOffset"></param>
        /// <returns>determines if the launch file was generated</returns>
        public bool GenerateLegacyAuditReportDocumentAspose(ReviewAuditReportMetaData reportMetaData, CustomReportGenerationParamters reportGenerationParamters, string filePathWithExtension, float tzOffset = 0)
        {
            DebugLogger.LogStart("ReviewRepository", "GenerateLegacyAuditReportDocumentAspose");
            // generateFile becomes true only after Save returns. Any exception leaves it false and
            // is logged at debug level.
            bool generateFile = false;
            long startTicks = System.DateTime.Now.Ticks;
            try
            {
                ////For DateTime Format pattern start
                string collectionName = this.mPersistenceServer.ServerSettings.Settings["collectionName"] as string;
                // The collection id and name from server settings choose the date-time pattern and
                // whether timestamps are shown; the as-casts give null for values that are not
                // strings.
                string collectionId = this.mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                string dateTimeFormat = CommonUtility.GetDateTimePattern(collectionId, collectionName);
                ////For DateTime Format pattern end
                ////Requirement: to hide timestamp in legacy and Tq audit report acc.to previous release
                bool isTimeStampShow = CommonUtility.GetTimeStampShowSetting(collectionId, collectionName);
                ////Set Aspose License start
                BalCommonUtility.SetAsposeLicense();
                ////Set Aspose License end
                Document doc = new Document(reportGenerationParamters.TemplatePath);
                // The sections must be written in this order with one builder: front page, purpose
                // page, review details. Each of the first two ends with its own page break.
                var builder = new DocumentBuilder(doc);
                this.GetFrontPageSectionLegacyAuditReport(builder, reportGenerationParamters, reportMetaData, dateTimeFormat, tzOffset, isTimeStampShow);
                this.GetPurposePageLegacyAuditReport(builder);
                this.GetReviewDetailsSectionLegacyAuditReport(builder, doc, reportMetaData, reportGenerationParamters, dateTimeFormat, tzOffset, isTimeStampShow);
                // Document properties are updated before Save so the saved file contains them.
                BalCommonUtility.UpdateDocumentProperties(doc, this.mPersistenceServer, false);
                doc.Save(filePathWithExtension);
                generateFile = true;
                // Ticks are 100-nanosecond units, so dividing by 10,000,000 gives whole seconds;
                // for example, 1,250,000,000 elapsed ticks is 125 seconds, logged as "2mins
                // 5secs".
                long totalSeconds = ((System.DateTime.Now.Ticks - startTicks) / 10000000);
                int minutes = (int)(totalSeconds / 60);
                int seconds = (int)(totalSeconds % 60);
                DebugLogger.LogInfo("Time taken to generate word document and attach with work item is: " + minutes.ToString() + "mins " + seconds.ToString() + "secs.");
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }

            DebugLogger.LogEnd("ReviewRepository", "GenerateLegacyAuditReportDocumentAspose");
            return generateFile;
        }

        /// <summary>
        /// Replaces the report of one type on the request work item. It removes the attachments
        /// recorded for that type, adds the file, and stores the new attachment's id and URI in the
        /// review meta info in Mongo. It returns false only when the add-and-save step throws; a
        /// failure while removing is logged and the add still runs.
        /// </summary>
        public bool AttachAuditReportToRequestReviewWorkItem(string filePathWithExtension, ReviewMetaInfo reviewMetaInfo, IServerElement requestServerElement, ReviewReportType reportType, string templatePath = null)
        {
            DebugLogger.LogDebug("ReviewRepository.AttachAuditReportToRequestReviewWorkItem::Start");

            // attachments is declared outside the first try so the add step can use it. If reading
            // Attachments throws, it stays null and no file is added.
            IServerElementAttachmentCollection attachments = null;
            var oldattachments = new List<IServerElementAttachment>();
            IServerElementAttachment attachmentOnServer = null;
            try
            {
                /** First delete the previous files **/
                attachments = requestServerElement.Attachments;
                List<ReviewAttachment> reviewAttachment = reviewMetaInfo.ReviewAttachment;

                if (reviewAttachment != null)
                {
                    // Matching compares the attachment ids recorded in ReviewAttachment for this
                    // report type with the ids on the server; recorded ids that have no server
                    // attachment are ignored.
                    var attachmentsOfType = reviewAttachment.FindAll(attachment => attachment.AttachmentType == reportType);
                    if ((attachmentsOfType != null) && attachmentsOfType.Count > 0)
                    {
                        for (int i = 0; i < attachmentsOfType.Count; i++)
                        {
                            for (int j = 0; j < attachments.Count; j++)
                            {
                                attachmentOnServer = attachments[j];
                                int targetId = attachmentsOfType[i].AttachmentId;
                                if (attachmentOnServer.Id == targetId)
                                {
                                    oldattachments.Add(attachmentOnServer);
                                    // The inner loop stops at the first server attachment with the
                                    // target id, so each recorded id is collected at most once.
                                    break;
                                }
                            }
                        }

                        // Removing in a separate pass keeps the collection unchanged while the
                        // loops above scan it by index.
                        for (int i = 0; i < oldattachments.Count; i++)
                        {
                            var oldAttachment = oldattachments[i];
                            attachments.Remove(oldAttachment);
                        }

                        // The element is saved to commit the removals, and the attachment count is
                        // refreshed before the new file is added.
                        requestServerElement.Save(true);
                        requestServerElement.Attachments.RefreshCount();
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "Cannot delete work item attachment";
                // The message names the last server attachment the scan reached, when there was
                // one.
                if (attachmentOnServer != null)
                    errorMessage += " :" + attachmentOnServer.Name;
                DebugLogger.LogError(ex, errorMessage);
                DebugLogger.LogDebug("ReviewRepository.AttachAuditReportToRequestReviewWorkItem::End");
            }

            /** Now add the new audit report **/
            try
            {
                if (attachments != null)
                {
                    // The new attachment is looked up by the index that Add returns, and the
                    // element is saved before its Id and Uri are read for the meta info record.
                    var newAttachmentNumber = attachments.Add(filePathWithExtension);
                    var attachment = requestServerElement.Attachments[newAttachmentNumber];
                    requestServerElement.Save(true);
                    var attachmentId = attachment.Id;
                    Uri attachmentUri = attachment.Uri;

                    // The caller's meta info keeps the list too, so a report attached next in the same flow, and
                    // the attachment status read after, find this one.
                    if (reviewMetaInfo.ReviewAttachment == null)
                        reviewMetaInfo.ReviewAttachment = new List<ReviewAttachment>();
                    // This holds the same list object as the caller's meta info, so the new entry
                    // stays visible to the caller after reviewMetaInfo is reassigned below.
                    List<ReviewAttachment> _reviewAttachment = reviewMetaInfo.ReviewAttachment;

                    _reviewAttachment.Add(
                        new ReviewAttachment()
                        {
                            AttachmentType = reportType,
                            AttachmentId = attachmentId,
                            AttachmentUri = attachmentUri,
                            AttachmentTemplatePath = templatePath
                        }
                    );

                    // The Redis lock uses a fixed key and a five-minute span, and it is taken
                    // before the reload and released after the save.
                    var lockTime = TimeSpan.FromMinutes(5);
                    RedisHelper.ApplyKeyBasedLock("Review-Lock-Key", lockTime);

                    /** Must required - To update latest review information. This is required if there is no client application running 
                     * which is updating review information**/
                    reviewMetaInfo = this.GetReviewMetaInfoFromMongo(requestServerElement.Id, false);

                    // Only the attachment list carries over onto the reloaded meta info; every
                    // other field keeps what Mongo holds.
                    reviewMetaInfo.ReviewAttachment = _reviewAttachment;                    
                }
                // The save and lock release run after the block, so when no file was added, the
                // meta info passed in is saved as it is.
                this.mPersistenceServer.ReviewPersistence.SaveReviewMetaInfo(reviewMetaInfo, false);
                RedisHelper.ReleaseKeyBasedLock("Review-Lock-Key");
            }
            catch (Exception ex)
            {
                // The lock is also released on failure, and false tells the caller the report was
                // not attached.
                RedisHelper.ReleaseKeyBasedLock("Review-Lock-Key");
                DebugLogger.LogError(ex, "Cannot add html audit report in request review work item: " + reviewMetaInfo.ReviewId.ToString());
                DebugLogger.LogDebug("ReviewRepository.AttachAuditReportToRequestReviewWorkItem::End");
                return false;
            }

            DebugLogger.LogDebug("ReviewRepository.AttachAuditReportToRequestReviewWorkItem::End");
            return true;
        }
        #endregion
    }
}
