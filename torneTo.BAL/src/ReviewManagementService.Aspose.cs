/*
 * Writes a review audit report into a Word document with Aspose.Words.
 * GenerateAuditReportWordDocumentAspose opens a template and drives a single DocumentBuilder
 * through three steps in a fixed order: the front page, the purpose section, then
 * GetCustomAuditReportBodySection. It then updates the document properties and saves the file. The
 * private helpers write one work item's heading and its response table, and that table holds
 * nested discussion and linked-item tables. Every method moves the same builder cursor forward.
 * Font, cell shading, horizontal merge and paragraph style all persist on the builder between
 * calls, so each step sets or resets what it relies on, and tables must be ended in the reverse of
 * the order they were started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using torneTo.Web.Common.Interfaces.Mongo;
using System.Globalization;
using Aspose.Words;
using System.Drawing;
using Aspose.Words.Lists;
using Aspose.Words.Tables;

namespace torneTo.BAL
{
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        /// <summary>
        /// Writes one Heading1 paragraph of the form "paraNum.index. Id - " followed by the title
        /// as a hyperlink, then a Normal-style line with the response counts. For example, paraNum
        /// 3, index 2 and WorkItemId "145" give "3.2. 145 - " followed by the link. The four counts
        /// are strings copied as they are from the metadata, and "0" is the fallback for each.
        /// </summary>
        private void GenerateWorkItemDetail(DocumentBuilder builder, int paraNum, int index, string workItemUrl, ReviewAuditReportWorkItemMetaData workItemMetaData)
        {

            // The work item URL is built by replacing every occurrence of the literal token
            // openedWorkItemId with the id; GetAssociatedLinksInfoDetailsTable builds its URLs the
            // same way.
            var workItemLink = workItemUrl.Replace(@"openedWorkItemId", workItemMetaData.WorkItemId);
            builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Heading1;
            builder.Write(paraNum.ToString() + "." + index.ToString() + ". " + workItemMetaData.WorkItemId + " - ");
            // The title is HTML-encoded before it becomes the link's display text; the false
            // argument marks the second argument as a URL rather than a bookmark name.
            _ = builder.InsertHyperlink(HttpUtility.HtmlEncode(workItemMetaData.WorkItemTitle), workItemLink, false);

            string apprCount = "0";
            string rejCount = "0";
            string notRespCount = "0";
            string respCount = "0";

            if (workItemMetaData != null)
            {
                apprCount = workItemMetaData.ApprovedCount;
                rejCount = workItemMetaData.RejectedCount;
                notRespCount = workItemMetaData.NotRespondedCount;
                respCount = workItemMetaData.ReviewedCount;
            }

            // The style separator ends the Heading1 run so the text that follows can take another
            // style while staying tied to the heading paragraph.
            builder.InsertStyleSeparator();

            builder.InsertBreak(BreakType.LineBreak);

            builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Normal;
            // With counts 2, 1, 3 and 0 this writes "(Approved: 2 - Rejected: 1 - Responded: 3 -
            // No Response: 0)".
            builder.Write("(Approved: " + apprCount + " - Rejected: " + rejCount + " - Responded: " + respCount + " - No Response: " + notRespCount + ")");
            builder.InsertStyleSeparator();


        }
        /// <summary>
        /// Builds a one-cell outer table and, inside that cell, a seven-column response table. The
        /// header row is dark blue with white text. Each response then gets a data row and,
        /// optionally, a full-width merged row holding its discussion table and another holding its
        /// linked-items table. When there are no responses, a single row of seven not-applicable
        /// placeholders is written instead. Both tables are closed before the method returns, and
        /// Heading1 is left as the paragraph style.
        /// </summary>
        private void GetWorkItemDetailsTable(DocumentBuilder builder, Document doc, int para, string workItemUrl, ReviewAuditReportResponsesDataCollection responsesDataCollection, Dictionary<string, DiscussionModelCollection> discussionModelCollection, Dictionary<string, ReviewAuditReportAssociatedLinksInfoCollection> associatedLinksInfoCollection, string dateTimeFormat = null, float tzoffset = 0f, bool isTimeStampShow = true, bool isUpdateIdVisible = true)
        {


            builder.InsertBreak(BreakType.LineBreak);
            builder.Font.Bold = true;
            builder.Font.Size = 10;

            //Create a table containing column header titles and content.
            Table outerTable = builder.StartTable();
            // Row height applies to every row the builder inserts from here on, including the rows
            // of the inner tables.
            builder.RowFormat.Height = 10;
            // The outer table's only cell; the inner table started next is built inside it.
            builder.InsertCell();

            Table table = builder.StartTable();

            //Apply the blue header shading to the first row (heading) of the table
            builder.CellFormat.Shading.BackgroundPatternColor = Color.FromArgb(46, 116, 181);
            // The shading set just above applies to the cells inserted from here on, so the whole
            // header row is dark blue.
            builder.InsertCell();
            //Apply the text color white to the first row and write the header row headings
            builder.Font.Color = Color.White;
            builder.Write(@"Role");
            _ = builder.InsertCell();
            builder.Write(@"Name");
            _ = builder.InsertCell();
            builder.Write(@"Action");
            // sortedList stays null for a null or empty collection, and that sends control to the
            // not-applicable branch below.
            List<ReviewAuditReportReponsesData> sortedList = null;
            if (responsesDataCollection != null && responsesDataCollection.Count > 0)
            {
                // Rows are ordered by ResponseId, highest first; for example, ids 5, 9 and 7 are
                // written in the order 9, 7, 5.
                sortedList = responsesDataCollection.OrderByDescending(x => x.ResponseId).ToList();
            }

            _ = builder.InsertCell();
            // The header reads either "Response Ver. ID" or "Response Rev. ID", depending on
            // isUpdateIdVisible.
            string verText = isUpdateIdVisible ? "Ver" : "Rev";
            builder.Write(@"Response " + verText + ". ID");
            _ = builder.InsertCell();
            builder.Write(@"Response Time");
            _ = builder.InsertCell();
            builder.Write(@"Decision");
            _ = builder.InsertCell();
            builder.Write(@"Comment");
            _ = builder.EndRow();


            // Autofit and borders are applied once the header row exists, and they are applied
            // again after each data row.
            table.AllowAutoFit = true;
            table.AutoFit(AutoFitBehavior.AutoFitToWindow);
            table.ClearBorders();
            table.SetBorders(LineStyle.Single, 1.0, Color.FromArgb(79, 129, 189));
            //Reset font formatting.
            builder.CellFormat.Shading.BackgroundPatternColor = Color.FromArgb(189, 214, 238);
            //Apply the text color black to the first row and write the header row headings
            builder.Font.Color = Color.Black;
            // Data rows are written bold on the light blue shading set above, until a nested table
            // changes these settings.
            builder.Font.Bold = true;

            int i = 0;
            string rev_or_verId = string.Empty;
            if (sortedList != null && sortedList.Count > 0)
            {
                foreach (var responsesData in sortedList)
                {
                    // Null entries and responses with an empty ResponderId produce no rows at all.
                    if (!string.IsNullOrEmpty(responsesData?.ResponderId))
                    {
                        string txtResponderName = responsesData.ResponderName;
                        int reviewApprovalCount = responsesDataCollection.Count();

                        // The previous response's discussion and linked-items rows end merged, so the
                        // merge is cleared before this response's cells.
                        builder.CellFormat.HorizontalMerge = CellMerge.None;
                        // Cells follow the header order: role, name, status, version or revision,
                        // time, decision, comment.
                        builder.InsertCell();
                        builder.Write(responsesData.Role);
                        _ = builder.InsertCell();
                        builder.Write(txtResponderName);
                        _ = builder.InsertCell();
                        builder.Write(responsesData.Status);

                        rev_or_verId = string.Empty;
                        // A positive UpdateId wins; if there is none, a revision that fails to
                        // parse or is zero shows "-", and any other revision is shown. For
                        // example, UpdateId "3" with Rev "5" gives "3", UpdateId "0" with Rev "5"
                        // gives "5", and UpdateId "" with Rev "abc" gives "-".
                        if (int.TryParse(responsesData.ReviewingItemResponseUpdateId, out int versionId) && versionId > 0)
                        {
                            rev_or_verId = responsesData.ReviewingItemResponseUpdateId;
                        }
                        else if (!int.TryParse(responsesData.ReviewingItemResponseRev, out int revisionId) || revisionId.Equals(0))
                        {
                            rev_or_verId = "-";
                        }
                        else
                        {
                            rev_or_verId = responsesData.ReviewingItemResponseRev;
                        }

                        _ = builder.InsertCell();
                        builder.Write(rev_or_verId);

                        string responseTimeStr = string.Empty;
                        // Response times are parsed with the invariant culture. With no configured
                        // format the parsed value is written in invariant form; otherwise it is
                        // formatted with the time zone offset.
                        if (DateTime.TryParse(responsesData.ResponseTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out var responseTime))
                        {
                            if (dateTimeFormat == null)
                            {
                                responseTimeStr = responseTime.ToString(CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                // Passes false in the position where the front page passes the
                                // result of GetIsDateToUtcApplyValue.
                                responseTimeStr = CommonUtility.GetFormattedDateTimePattern(responseTime, dateTimeFormat, tzoffset, false, isTimeStampShow);
                            }
                        }
                        else
                        {
                            // A time that cannot be parsed shows the invariant text of
                            // DateTime.MaxValue rather than an empty cell.
                            responseTimeStr = DateTime.MaxValue.ToString(CultureInfo.InvariantCulture);
                        }

                        _ = builder.InsertCell();
                        builder.Write(responseTimeStr);
                        _ = builder.InsertCell();
                        // An empty or null decision shows the not-applicable constant.
                        if (string.IsNullOrEmpty(responsesData.Decision))
                        {
                            builder.Write(CONST_NOT_APPLICABLE);
                        }
                        else
                        {
                            builder.Write(responsesData.Decision);
                        }
                        _ = builder.InsertCell();

                        //Disccussions column fixed
                        if (string.IsNullOrEmpty(responsesData.Comments))
                        {
                            builder.Write(CONST_NOT_APPLICABLE);
                        }
                        else
                        {
                            // Comments are HTML; the true flag makes the builder's current font
                            // the base formatting for the inserted content.
                            builder.InsertHtml(responsesData.Comments, true);
                        }
                        _ = builder.EndRow();

                        //clipping
                        table.AllowAutoFit = true;
                        table.AutoFit(AutoFitBehavior.AutoFitToWindow);
                        table.ClearBorders();
                        table.SetBorders(LineStyle.Single, 1.0, Color.FromArgb(79, 129, 189));



                        // A discussion row is added for each response whenever the dictionary is
                        // non-empty, looked up by the response id as a string. One First cell
                        // followed by six Previous cells merges the row into a single cell that
                        // spans all seven columns.
                        if (discussionModelCollection != null && discussionModelCollection.Count > 0)
                        {
                            _ = builder.InsertCell();
                            builder.CellFormat.HorizontalMerge = CellMerge.First;
                            // The discussion table is nested inside the first merged cell. It
                            // changes bold, shading and merge settings on the shared builder, and
                            // those changes are still in effect when control returns here.
                            GetDiscussionDetailsTable(builder, discussionModelCollection, responsesData.ResponseId.ToString(), dateTimeFormat, tzoffset, isTimeStampShow);

                            _ = builder.InsertCell();
                            builder.CellFormat.HorizontalMerge = CellMerge.Previous;
                            _ = builder.InsertCell();
                            builder.CellFormat.HorizontalMerge = CellMerge.Previous;
                            _ = builder.InsertCell();
                            builder.CellFormat.HorizontalMerge = CellMerge.Previous;
                            _ = builder.InsertCell();
                            builder.CellFormat.HorizontalMerge = CellMerge.Previous;
                            _ = builder.InsertCell();
                            builder.CellFormat.HorizontalMerge = CellMerge.Previous;
                            _ = builder.InsertCell();
                            builder.CellFormat.HorizontalMerge = CellMerge.Previous;
                            _ = builder.EndRow();
                        }

                        // A linked-items row is added the same way as the discussion row, with one
                        // cell spanning all seven columns.
                        if (associatedLinksInfoCollection != null && associatedLinksInfoCollection.Count > 0)
                        {
                            _ = builder.InsertCell();
                            builder.CellFormat.HorizontalMerge = CellMerge.First;

                            //Table for each linked works item AS 
                            GetAssociatedLinksInfoDetailsTable(builder, doc, associatedLinksInfoCollection, workItemUrl, responsesData.ResponseId.ToString());

                            _ = builder.InsertCell();
                            builder.CellFormat.HorizontalMerge = CellMerge.Previous;
                            _ = builder.InsertCell();
                            builder.CellFormat.HorizontalMerge = CellMerge.Previous;
                            _ = builder.InsertCell();
                            builder.CellFormat.HorizontalMerge = CellMerge.Previous;
                            _ = builder.InsertCell();
                            builder.CellFormat.HorizontalMerge = CellMerge.Previous;
                            _ = builder.InsertCell();
                            builder.CellFormat.HorizontalMerge = CellMerge.Previous;
                            _ = builder.InsertCell();
                            builder.CellFormat.HorizontalMerge = CellMerge.Previous;
                            _ = builder.EndRow();
                        }
                        i++;
                    }
                }
            }
            else
            {
                // Seven placeholder cells, one for each header column.
                _ = builder.InsertCell();
                builder.Write(CONST_NOT_APPLICABLE);
                _ = builder.InsertCell();
                builder.Write(CONST_NOT_APPLICABLE);
                _ = builder.InsertCell();
                builder.Write(CONST_NOT_APPLICABLE);
                _ = builder.InsertCell();
                builder.Write(CONST_NOT_APPLICABLE);
                _ = builder.InsertCell();
                builder.Write(CONST_NOT_APPLICABLE);
                _ = builder.InsertCell();
                builder.Write(CONST_NOT_APPLICABLE);
                _ = builder.InsertCell();
                builder.Write(CONST_NOT_APPLICABLE);
                _ = builder.EndRow();
                //clipping
                table.AllowAutoFit = true;
                table.AutoFit(AutoFitBehavior.AutoFitToWindow);
                table.ClearBorders();
                table.SetBorders(LineStyle.Single, 1.0, Color.FromArgb(79, 129, 189));
            }

            outerTable.AllowAutoFit = true;
            outerTable.AutoFit(AutoFitBehavior.AutoFitToWindow);
            // Zero left and right padding lets the inner table fill the outer cell.
            outerTable.LeftPadding = 0;
            outerTable.RightPadding = 0;
            outerTable.ClearBorders();
            outerTable.SetBorders(LineStyle.Single, 1.0, Color.FromArgb(79, 129, 189));
            
            // The first EndTable closes the inner table and the second closes the outer one; the
            // order matters because each call ends the innermost open table.
            builder.EndTable();
            builder.EndTable();

            builder.InsertStyleSeparator();

            builder.InsertBreak(BreakType.ParagraphBreak);

            // Heading1 is left set so the next heading written by the caller takes that style.
            builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Heading1;
        }

        /// <summary>
        /// Builds a four-column table for one response's discussion: a merged title row "Comments
        /// (n)", a header row, then one row per comment numbered from 1, or a single not-applicable
        /// row when there are no comments. responseKey must be present in the dictionary, because
        /// the indexer throws KeyNotFoundException for a missing key.
        /// </summary>
        private void GetDiscussionDetailsTable(DocumentBuilder builder, Dictionary<string, DiscussionModelCollection> discussionModelCollection, string responseKey, string dateTimeFormat = null, float tzoffset = 0f, bool isTimeStampShow = true)
        {
            DiscussionModelCollection discussionModelCollectionList = discussionModelCollection[responseKey];
            //Starting a new table inside existing table to show discussion information 
            Table table = builder.StartTable();
            // A double 2-point border, which is kept because this table's borders are never
            // cleared later.
            table.SetBorders(LineStyle.Double, 2, Color.FromArgb(79, 129, 189));
            builder.Font.Size = 10;
            builder.Font.Bold = true;
            _ = builder.InsertCell();
            // Light blue shading for the title row.
            builder.CellFormat.Shading.BackgroundPatternColor = Color.FromArgb(224, 234, 246);
            builder.CellFormat.Borders.Color = Color.FromArgb(79, 129, 189);
            builder.Font.Color = Color.Black;
            // The title cell starts the merge, and the three Previous cells that follow join it
            // into one cell that spans the row.
            builder.CellFormat.HorizontalMerge = CellMerge.First;
            int discCount = discussionModelCollectionList?.Count ?? 0;
            // With three comments the title reads "Comments (3)".
            builder.Write($"Comments ({discCount})");
            _ = builder.InsertCell();
            builder.CellFormat.HorizontalMerge = CellMerge.Previous;
            _ = builder.InsertCell();
            builder.CellFormat.HorizontalMerge = CellMerge.Previous;
            _ = builder.InsertCell();
            builder.CellFormat.HorizontalMerge = CellMerge.Previous;
            _ = builder.EndRow();


            // Shading and merge are reset before the header row; otherwise the Previous merge
            // would carry over and fold the header cells together.
            builder.CellFormat.Shading.BackgroundPatternColor = Color.White;
            builder.CellFormat.HorizontalMerge = CellMerge.None;
            _ = builder.InsertCell();
            builder.Write(@"#");
            _ = builder.InsertCell();
            builder.Write(@"Name");
            _ = builder.InsertCell();
            builder.Write(@"Response Time");
            _ = builder.InsertCell();
            builder.Write("Comment");
            _ = builder.EndRow();
            // Bold stays off after this method returns, so it also affects whatever the caller
            // writes next.
            builder.Font.Bold = false;

            int j = 0;

            if (discussionModelCollectionList.Count == 0)
            {
                _ = builder.InsertCell();
                builder.Write(CONST_NOT_APPLICABLE);
                _ = builder.InsertCell();
                builder.Write(CONST_NOT_APPLICABLE);
                _ = builder.InsertCell();
                builder.Write(CONST_NOT_APPLICABLE);
                _ = builder.InsertCell();
                builder.Write(CONST_NOT_APPLICABLE);
                _ = builder.EndRow();
            }

            // Comments are numbered in collection order: "1.", "2.", and so on.
            foreach (DiscussionModel discussionModel in discussionModelCollectionList)
            {
                j++;

                _ = builder.InsertCell();
                builder.Write(j.ToString() + ".");
                _ = builder.InsertCell();
                builder.Write(discussionModel.Name);

                var timestamp = discussionModel.TimeStamp;
                // The raw timestamp string is written when no format is configured or when it
                // fails to parse; otherwise the parsed value is reformatted. A null timestamp
                // passes through as it is.
                if (timestamp != null)
                {
                    if (dateTimeFormat == null)
                    {
                        timestamp = discussionModel.TimeStamp;
                    }
                    else
                    {
                        if (DateTime.TryParse(timestamp, CultureInfo.InvariantCulture, DateTimeStyles.None, out var timeStamp))
                        {
                            timestamp = CommonUtility.GetFormattedDateTimePattern(timeStamp, dateTimeFormat, tzoffset, false, isTimeStampShow);
                        }
                        else
                        {
                            timestamp = discussionModel.TimeStamp;
                        }
                    }
                }

                _ = builder.InsertCell();
                builder.Write(timestamp);
                _ = builder.InsertCell();
                // Comment content is HTML and takes the builder's current font as its base.
                builder.InsertHtml(discussionModel.Content, true);
                _ = builder.EndRow();
            }

            //clipping
            table.AllowAutoFit = true;
            // No ClearBorders is called here, unlike the other tables in this file.
            table.AutoFit(AutoFitBehavior.AutoFitToWindow);
            _ = builder.EndTable();

        }


        /// <summary>
        /// Builds a one-column table with two rows: a title row "Linked Work items (n)" and a cell
        /// of tick-bulleted paragraphs. Each paragraph is a hyperlink reading "Type Id " followed
        /// by the item title in black. A key that is missing from the dictionary is treated like an
        /// empty collection and shows the not-applicable constant.
        /// </summary>
        private void GetAssociatedLinksInfoDetailsTable(DocumentBuilder builder, Document doc, Dictionary<string, ReviewAuditReportAssociatedLinksInfoCollection> associatedLinksInfoCollection, string workItemUrl, string linksKey)
        {
            ReviewAuditReportAssociatedLinksInfoCollection associatedLinksInfoCollectionList = new ReviewAuditReportAssociatedLinksInfoCollection();
            // ContainsKey keeps a missing key from throwing here; the empty collection created
            // above is used instead.
            if (associatedLinksInfoCollection.ContainsKey(linksKey))
            {
                associatedLinksInfoCollectionList = associatedLinksInfoCollection[linksKey];
            }

            /*
             * write linked items header in the paragraph. since linked work items can't access as column we have to do paragraph write using bullets format. 
             * no support while multiple tables in one row. always tables are added vertically in one column.
             * not able to control border color, bg color, as it's paragraph. 
             * it's all over bgcolor.using hyperlink for all linked work items 
            */
            builder.Font.Bold = true;
            builder.Font.Color = Color.Black;
            Table table = builder.StartTable();
            //Apply the blue header shading to the first row (heading) of the table
            builder.CellFormat.Shading.BackgroundPatternColor = Color.FromArgb(224, 234, 246);
            _ = builder.InsertCell();
            int workItemsCount = associatedLinksInfoCollectionList?.Count ?? 0;
            builder.Write($"Linked Work items ({workItemsCount})");
            _ = builder.EndRow();

            _ = builder.InsertCell();
            builder.Font.Bold = false; //Reset font formatting.
            builder.CellFormat.Shading.BackgroundPatternColor = Color.White;
            if (associatedLinksInfoCollectionList == null || associatedLinksInfoCollectionList.Count() == 0)
            {

                builder.Write(CONST_NOT_APPLICABLE);
            }
            else
            {
                // A new bullet list is added to the document on each call, which is why this
                // method needs the Document as well as the builder.
                List list = doc.Lists.Add(ListTemplate.BulletTick);

                for (int i = 0; i < associatedLinksInfoCollectionList.Count(); i++)
                {
                    // The first item uses the cell's existing paragraph; each later item starts a
                    // new paragraph first.
                    if (i > 0)
                    {
                        builder.Writeln();
                    }

                    // Each new paragraph has to be attached to the list again.
                    builder.CurrentParagraph.ListFormat.List = list;

                    // Level settings belong to the shared list, so every item sees them: bullet
                    // color, number position 2, text position 4 and a space after the bullet.
                    builder.ListFormat.ListLevel.Font.Color = Color.FromArgb(54, 95, 145);
                    builder.ListFormat.ListLevel.NumberPosition = 2;
                    builder.ListFormat.ListLevel.TextPosition = 4;
                    builder.ListFormat.ListLevel.TrailingCharacter = ListTrailingCharacter.Space;

                    ReviewAuditReportAssociatedLinksInfo workItemInfo = associatedLinksInfoCollectionList.ElementAt(i);
                    var workItemLink = workItemUrl.Replace(@"openedWorkItemId", workItemInfo.WorkItemTargetId.ToString());
                    builder.Font.Color = Color.FromArgb(54, 95, 145);
                    // For type "Bug" and target id 42, the link text is "Bug 42 " and the title
                    // follows it in plain black text.
                    _ = builder.InsertHyperlink(workItemInfo.WorkItemType + " " + workItemInfo.WorkItemTargetId.ToString() + " ", workItemLink, false);
                    builder.Font.Color = Color.Black;
                    builder.Write(workItemInfo.Title);

                }
            }

            //make each cell block style
            _ = builder.EndRow();

            //clipping
            table.AllowAutoFit = true;
            table.AutoFit(AutoFitBehavior.AutoFitToWindow);
            table.ClearBorders();
            table.SetBorders(LineStyle.Single, 1.0, Color.FromArgb(79, 129, 189));
            _ = builder.EndTable();
            // Ends the run after the table so the caller's following content can take a new style.
            builder.InsertStyleSeparator();

        }


        /// <summary>
        /// Returns true only after the document has been saved. Any exception along the way is
        /// logged and leads to a false return. The sections have to be written in this order
        /// because each one moves the shared builder cursor forward.
        /// </summary>
        public bool GenerateAuditReportWordDocumentAspose(CustomReportGenerationParamters reportGenerationParameters, ReviewAuditReportApprovalAndReviewalMetaData auditReportMetaData, string filePathWithExtension, ReviewReportType reportType, bool attachAuditReportToRequestWorkITem = true, float tzoffset = 0f)
        {
            DebugLogger.LogStart("ReviewManagementService", "GenerateAuditReportWordDocumentAspose");

            bool isSuccess = false;
            long dateTimeTicks = DateTime.Now.Ticks;
            try
            {
                // The as cast gives null when a setting is missing or is not a string.
                var collectionName = this.mPersistenceServer.ServerSettings.Settings["collectionName"] as string;
                var collectionId = this.mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                var dateTimeFormat = CommonUtility.GetDateTimePattern(collectionId, collectionName);
                var isTimeStampShow = CommonUtility.GetTimeStampShowSetting(collectionId, collectionName);

                // The license is set before the template is loaded and edited.
                BalCommonUtility.SetAsposeLicense();

                Document doc = new Document(reportGenerationParameters.TemplatePath);
                // A new DocumentBuilder starts with its cursor at the beginning of the document,
                // so the report content goes ahead of any existing template body.
                DocumentBuilder builder = new DocumentBuilder(doc);

                _ = builder.CurrentSection.PageSetup;
                this.GetCustomAuditReportFrontPageSection(builder, reportGenerationParameters.ImagePath, reportType, auditReportMetaData, dateTimeFormat, tzoffset, isTimeStampShow);

                this.GetCustomAuditReportPurposeSection(builder, reportType, auditReportMetaData.Purpose);

                this.GetCustomAuditReportBodySection(builder, doc, reportType, auditReportMetaData, dateTimeFormat, tzoffset, isTimeStampShow);
                BalCommonUtility.UpdateDocumentProperties(doc, this.mPersistenceServer, false);

                doc.Save(filePathWithExtension);
                isSuccess = true;

                // Only the Minutes and Seconds components are logged; a run of 1 h 2 min 5 s is
                // logged as "2mins 5secs".
                TimeSpan elapsed = new TimeSpan(DateTime.Now.Ticks - dateTimeTicks);
                DebugLogger.LogInfo("Time taken to generate word document and attach with work item is: " + elapsed.Minutes.ToString() + "mins " + elapsed.Seconds.ToString() + "secs.");
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }
            DebugLogger.LogEnd("ReviewManagementService", "GenerateAuditReportWordDocumentAspose");
            return isSuccess;
        }

        /// <summary>
        /// Writes a "Purpose:" title and a fixed sentence for the report type, then a page break
        /// and the title "Approval Details" or "Review Details". The supplied purpose HTML goes
        /// last, in a borderless full-width table.
        /// </summary>
        public void GetCustomAuditReportPurposeSection(DocumentBuilder builder, ReviewReportType reportType, string purpose)
        {
            builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Title;
            builder.Write(@"Purpose:");
            builder.InsertStyleSeparator();
            builder.InsertBreak(BreakType.LineBreak);

            builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Normal;
            // Report types other than the two checked here get no purpose sentence.
            if (reportType == ReviewReportType.ApprovalAuditReport)
            {
                builder.Write("The purpose of Approval Audit report is to provide details of all the work items in a Review. It provides complete status regarding who has approved or rejected the review work items along with the comments and decisions.");
            }
            else if (reportType == ReviewReportType.ReviewAuditReport)
            {
                builder.Write("The purpose of Review Results report is to provide details of all the work items in a Review. It provides complete status regarding who has reviewed the work items along with the comments and decisions.");
            }

            builder.Writeln();

            builder.InsertStyleSeparator();
            builder.InsertBreak(BreakType.PageBreak);
            builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Title;

            // Here any type other than the approval audit report gets "Review Details".
            if (reportType == ReviewReportType.ApprovalAuditReport)
            {
                builder.Write(@"Approval Details");
            }
            else
            {
                builder.Write(@"Review Details");
            }

            builder.InsertStyleSeparator();
            builder.InsertBreak(BreakType.LineBreak);

            // An empty purpose skips the table. A null purpose is not equal to the empty string,
            // so it enters the block, and anything thrown there is logged and the open table is
            // closed.
            if (purpose != string.Empty)
            {
                bool tableOpen = false;
                try
                {
                    //Starting a new table inside existing table to show Purpose information  Start
                    Table table = builder.StartTable();
                    tableOpen = true;
                    builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Normal;
                    _ = builder.InsertCell();
                    builder.InsertHtml(purpose, true);
                    // Removes any list numbering left behind by the inserted HTML so that it does
                    // not continue into later paragraphs.
                    builder.ListFormat.RemoveNumbers();
                    _ = builder.EndRow();
                    // Autofit is turned off and the preferred width is set to 100%, so the table
                    // spans the page width.
                    table.AllowAutoFit = false;
                    table.AutoFit(AutoFitBehavior.AutoFitToWindow);
                    table.PreferredWidth = PreferredWidth.FromPercent(100);
                    table.SetBorders(LineStyle.None, 1.0, Color.White);
                    _ = builder.EndTable();
                    tableOpen = false;
                    // Row and cell formatting are cleared so that none of it carries into the body
                    // section.
                    builder.RowFormat.ClearFormatting();
                    builder.CellFormat.ClearFormatting();
                    //Starting a new table inside existing table to show Purpose information  End
                }
                catch (Exception ex)
                {
                    Web.Common.DebugLogger.LogError("Error in Audit Report Purpose Field =" + ex);
                    // tableOpen lets the handler close the row and table if the failure happened
                    // partway through, so the following writes are not left inside the table.
                    if (tableOpen)
                    {
                        _ = builder.EndRow();
                        _ = builder.EndTable();
                    }
                }
            }

            builder.InsertStyleSeparator();
            builder.InsertBreak(BreakType.LineBreak);


        }

        /// <summary>
        /// Writes the front page: "Approval:" or "Review:", then bold labels with plain values for
        /// name, id, initiator, start, end and work item count. Approval reports add a source
        /// review block, which is filled with "-" placeholders when there is no source review. A
        /// page break ends the page.
        /// </summary>
        public void GetCustomAuditReportFrontPageSection(DocumentBuilder builder, string imagePath, ReviewReportType reportType, ReviewAuditReportApprovalAndReviewalMetaData auditReportMetaData, string dateTimeFormat = null, float tzoffset = 0f, bool isTimeStampShow = true)
        {
            builder.InsertBreak(BreakType.LineBreak);
            builder.InsertBreak(BreakType.LineBreak);
            builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Normal;
            builder.Font.Bold = true;


            if (reportType == ReviewReportType.ApprovalAuditReport)
            {
                builder.Writeln("Approval: ");
            }
            else
            {
                builder.Writeln("Review: ");
            }

            //Review Details
            builder.Write("Name: ");
            builder.Font.Bold = false;
            builder.Writeln(auditReportMetaData.ReviewTitle);

            builder.Font.Bold = true;
            builder.Write("Work Item ID: ");
            builder.Font.Bold = false;
            builder.Writeln(auditReportMetaData.ReviewId.ToString());

            builder.Font.Bold = true;
            builder.Write("Created by Initiator: ");
            builder.Font.Bold = false;
            // DisplayName D with AccountName A gives "D (A)"; a null AccountName gives "D"; a null
            // Author gives an empty line.
            builder.Writeln(((auditReportMetaData.Author == null || auditReportMetaData.Author.DisplayName == null) ? string.Empty : auditReportMetaData.Author.DisplayName) + ((auditReportMetaData.Author == null || auditReportMetaData.Author.AccountName == null) ? string.Empty : " (" + auditReportMetaData.Author.AccountName + ")"));
         

            builder.Font.Bold = true;
            builder.Write("Start on: ");
            builder.Font.Bold = false;
            string startDateTime = " ";
            // With no configured format the start date is written in invariant form; otherwise the
            // UTC handling is chosen from the value's Kind.
            if (dateTimeFormat == null)
            {
                startDateTime = auditReportMetaData.StartDate.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                var utcCheck = CommonUtility.GetIsDateToUtcApplyValue(auditReportMetaData.StartDate.Kind);
                startDateTime = CommonUtility.GetFormattedDateTimePattern(auditReportMetaData.StartDate, dateTimeFormat, tzoffset, utcCheck, isTimeStampShow);
            }

            builder.Writeln(startDateTime);

            builder.Font.Bold = true;
            builder.Write("End on: ");
            builder.Font.Bold = false;
            string endDateTime = " ";

            // The end date is written only for an opened review whose date text does not contain
            // 9999, such as DateTime.MaxValue. In every other case a single space is written.
            if (auditReportMetaData.ReviewState == ReviewStates.Openned)
            {
                if (!auditReportMetaData.EndDate.ToString().Contains("9999"))
                {
                    if (dateTimeFormat == null)
                    {
                        endDateTime = auditReportMetaData.EndDate.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        var utcCheck = CommonUtility.GetIsDateToUtcApplyValue(auditReportMetaData.EndDate.Kind);
                        endDateTime = CommonUtility.GetFormattedDateTimePattern(auditReportMetaData.EndDate, dateTimeFormat, tzoffset, utcCheck, isTimeStampShow);
                    }
                }
            }
            builder.Writeln(endDateTime);


            builder.Font.Bold = true;
            builder.Write("No. of Work Items: ");
            builder.Font.Bold = false;
            builder.Writeln(auditReportMetaData.WiCount.ToString());
            builder.InsertBreak(BreakType.LineBreak);

            //Source Review Details if it is an Approval Audit report
            if (reportType == ReviewReportType.ApprovalAuditReport)
            {
                builder.Font.Bold = true;
                var srcInfo = auditReportMetaData.SourceReviewInfo;
                // With no source review, the heading shows the not-applicable constant in dark
                // blue and every field shows "    -".
                if (srcInfo == null)
                {
                    builder.Write("Source Review: ");
                    builder.Font.Color = Color.FromArgb(23, 54, 93);
                    builder.Writeln(CONST_NOT_APPLICABLE);

                    // The color goes back to black for the placeholder labels.
                    builder.Font.Color = Color.Black;
                    builder.Write("Name:");
                    builder.Font.Bold = false;
                    builder.Writeln("    -");

                    builder.Font.Bold = true;
                    builder.Write("Work Item ID:");
                    builder.Font.Bold = false;
                    builder.Writeln("    -");

                    builder.Font.Bold = true;
                    builder.Write("Created by Initiator:");
                    builder.Font.Bold = false;
                    builder.Writeln("    -");

                    builder.Font.Bold = true;
                    builder.Write("Start on:");
                    builder.Font.Bold = false;
                    builder.Writeln("    -");

                    builder.Font.Bold = true;
                    builder.Write("End on:");
                    builder.Font.Bold = false;
                    builder.Writeln("    -");

                    builder.Font.Bold = true;
                    builder.Write("No. of Work Items:");
                    builder.Font.Bold = false;
                    builder.Writeln("    -");
                }
                else
                {
                    // Bold is still set from above, so "Source Review: " and "Name: " are bold.
                    builder.Writeln("Source Review: ");
                    builder.Write("Name: ");
                    builder.Font.Bold = false;
                    builder.Writeln(srcInfo.ReviewTitle);

                    builder.Font.Bold = true;
                    builder.Write("Work Item ID: ");
                    builder.Font.Bold = false;
                    builder.Writeln(srcInfo.ReviewId.ToString());

                    builder.Font.Bold = true;
                    builder.Write("Created by Initiator: ");
                    builder.Font.Bold = false;
                    // When CreatedBy is null the case is logged and nothing is written, so no
                    // paragraph is ended and "Start on: " follows on the same line.
                    if (srcInfo.CreatedBy == null)
                    {
                        DebugLogger.LogInfo("SourceInfo createdby user is null. Source Review Id: " + srcInfo.ReviewId.ToString());
                    }
                    else
                    {
                        DebugLogger.LogInfo("SourceInfo createdby user found with Display Name: " + srcInfo.CreatedBy.DisplayName);
                        builder.Writeln(srcInfo.CreatedBy.DisplayName + ((srcInfo.CreatedBy.AccountName == null) ? string.Empty : " (" + srcInfo.CreatedBy.AccountName + ")"));
                    }
                    
                   

                    builder.Font.Bold = true;
                    builder.Write("Start on: ");
                    builder.Font.Bold = false;
                    // The source start date is already a string and is written as it is, without
                    // the configured format.
                    builder.Writeln(srcInfo.StartDate != null ? srcInfo.StartDate : " ");

                    builder.Font.Bold = true;
                    builder.Write("End on: ");
                    builder.Font.Bold = false;
                    // The source end date follows the same rule as the main review: an opened
                    // state and text without 9999, otherwise a space.
                    builder.Writeln((srcInfo.EndDate != null) && (srcInfo.SourceReviewState == ReviewStates.Openned) && !srcInfo.EndDate.Contains("9999") ? srcInfo.EndDate : " ");

                    builder.Font.Bold = true;
                    builder.Write("No. of Work Items: ");
                    builder.Font.Bold = false;
                    builder.Writeln(srcInfo.SourceReviewWiCount.ToString());


                }


            }

            // The page break ends the front page so the purpose section starts on a new page.
            builder.InsertStyleSeparator();
            builder.InsertBreak(BreakType.PageBreak);
        }

    }
}
