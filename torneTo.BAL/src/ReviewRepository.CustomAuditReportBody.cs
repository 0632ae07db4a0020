/*
 * Builds the body of review and approval audit reports into a Word document through one shared
 * Aspose DocumentBuilder, and also binds a review to a new document or package version.
 * GetCustomAuditReportBodySection is the entry point. It writes the top-level comments table, then
 * the reviewers table for approval reports only. Then, for each work item, it writes a numbered
 * heading with item details and one outer table per response, whose four cells hold nested tables
 * from the action, comments, decision and links methods. The builder's font, cell format and
 * paragraph style carry over from call to call, so the call order decides both the layout and the
 * formatting each method inherits. BindReviewWithOtherComponent is independent: it reads JSON,
 * creates a version in the named component, binds the review to it, and turns any exception into a
 * Failed result.
 */
using Aspose.Words;
using Aspose.Words.Lists;
using Aspose.Words.Tables;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace torneTo.BAL
{

    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        #region Implementation


        /// <summary>
        /// Method to generate content the sections to be added in Review and Approval Audit Report
        /// </summary>
        public void GetCustomAuditReportBodySection(DocumentBuilder builder, Document doc, ReviewReportType reportType,
            ReviewAuditReportApprovalAndReviewalMetaData auditReportMetaData, string dateTimeFormat = null,
            float tzoffset = 0, bool isTimeStampShow = true)
        {

            // Get application and review/approval detail comments
            this.GetCustomAuditReportBodySectionComments(builder, reportType,
                auditReportMetaData.ReviewDetailDiscussions, false, true, dateTimeFormat, tzoffset, isTimeStampShow);

            // Only approval reports get the reviewer completion table; review reports go straight
            // from the comments table to the work items.
            if (reportType == ReviewReportType.ApprovalAuditReport)
            {
                // Gets list of reviewers and in case of closeout approval if review and confirm is completed
                this.GenerateCustomAuditReportBodySectionReviewCompleted(builder, auditReportMetaData.Reviewers);
            }

            // Items are numbered by position from 1, so the third item is headed "3. ". The number
            // and the item title both go into a Heading1 paragraph, which
            // GetCustomAuditReportBodySectionItemInfo later switches back to Normal.
            for (int itemCount = 0; itemCount < auditReportMetaData.WorkItems.Count(); itemCount++)
            {
                // Get workitem sections
                ReviewReportWorkItemsMetaData workItemInfo = auditReportMetaData.WorkItems.ElementAt(itemCount);

                // Sets number to the style.
                builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Heading1;

                // Writes the number for each work item.
                builder.Write((itemCount + 1).ToString() + ". ");

                // Get workitem header and item id link
                this.GetCustomAuditReportBodySectionItemInfo(builder, reportType, workItemInfo);

                // Responses are written newest first (ResponseId descending), each in its own
                // outer table. A work item with zero responses gets the all-N/A placeholder table
                // instead.
                if (workItemInfo.WiResponsesMetaData.Count > 0)
                {
                    // Get all responses related section
                    foreach (ReviewReportResponsesMetaData respCommentStateInfo in workItemInfo.WiResponsesMetaData.OrderByDescending(x => x.ResponseId).ToList())
                    {
                        // 'Work item action table row'
                        Aspose.Words.Tables.Table workItemActionTable = builder.StartTable();
                        // The row height is set before the first cell so that it applies to the
                        // rows of this outer table as they are built.
                        builder.RowFormat.Height = 10;
                        // The outer table has one column and four rows. Each row's single cell
                        // receives a nested table, because the called method calls StartTable
                        // while the cursor is inside this cell.
                        builder.InsertCell();
                        // Get each response related sections- workitem action
                        this.GenerateCustomReportBodySectionWiAction(builder, reportType, respCommentStateInfo, dateTimeFormat, tzoffset, isTimeStampShow);
                        // Each nested method ends its own table and adds a line break, so the
                        // cursor is back in the outer cell when this row is closed.
                        builder.EndRow();

                        // 'Work item comments table row'
                        builder.InsertCell();
                        // Get each response related sections- work item comment
                        this.GetCustomAuditReportBodySectionComments(builder, reportType,
                            respCommentStateInfo.RevWiActionComments, true, false, dateTimeFormat, tzoffset, isTimeStampShow);
                        // The comments table here is called with numbered rows and no trailing
                        // line, so it gets a "#" column and stays auto-fitted inside the cell.
                        builder.EndRow();

                        // 'Workitem decision table row'
                        builder.InsertCell();
                        // Get each response related sections- workitem decision
                        this.GenerateCustomAuditReportBodySectionDecision(builder, reportType,
                            respCommentStateInfo.Descision, dateTimeFormat, tzoffset, isTimeStampShow);                        
                        // Decision can be null; the decision table then shows an N/A row. The
                        // action method above, however, reads ResponseTime from it directly.
                        builder.EndRow();

                        // 'Workitem links table row'
                        builder.InsertCell();
                        // Get each response related sections- workitem links
                        this.GenerateCustomAuditReportBodySectionLinks(builder, doc, reportType, respCommentStateInfo.WiLinks);                        
                        // Links are passed through unchanged; a null or empty collection produces
                        // a "Linked Work items (0)" title and an N/A cell.
                        builder.EndRow();

                        // Removes left padding
                        workItemActionTable.LeftPadding = 0;
                        // Removes Right padding
                        workItemActionTable.RightPadding = 0;

                        // End parent table
                        builder.EndTable();

                        // Write line break for each response set
                        builder.InsertBreak(BreakType.LineBreak);
                    }
                }
                else
                {
                    // If no response available than show default table
                    this.GetCustomAuditReportBodySectionNoResponseTable(builder, reportType);
                }
            }
        }

        /// <summary>
        /// Writes a two-row table: a header and one data row for a single response. An "Action"
        /// column appears only for approval reports, so approval tables have four columns and
        /// review tables three. The remarks header text also depends on the report type.
        /// </summary>
        public void GenerateCustomReportBodySectionWiAction(DocumentBuilder builder, ReviewReportType reportType,
            ReviewReportResponsesMetaData response, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            // Section 2 header - 'Work item action table'
            builder.Font.Bold = true;
            // Bold and size 10 stay set on the builder and are not switched off before the data
            // row, so the data row inherits them too.
            builder.Font.Size = 10;
            // StartTable runs while the cursor sits in the caller's outer cell, so this table is
            // nested there.
            builder.StartTable();

            // Creates the header row of study data. 
            builder.CellFormat.Shading.BackgroundPatternColor = Color.FromArgb(46, 116, 181);
            // Shading is set before the cell is inserted, and each later cell in the row copies
            // the current CellFormat, so every header cell gets the dark blue background.
            builder.InsertCell();
            // The header uses white text on the dark blue shading; it is switched back to black
            // for the data row.
            builder.Font.Color = Color.White;

            // Name of reviewer
            builder.Write("Name");

            // If the report is for an approval, then the review result column header should say appoval state instead
            if (reportType == ReviewReportType.ApprovalAuditReport)
            {
                // This approval-only column must have a matching data cell below, or the two rows
                // would have different cell counts.
                builder.InsertCell();
                builder.Write("Action");
            }

            builder.InsertCell();
            builder.Write("Response Date & Time");

            // If the report is for an approval, then the review result column header should say appoval state instead.
            if (reportType == ReviewReportType.ApprovalAuditReport)
            {
                builder.InsertCell();
                builder.Write("Approval Remarks");
            }
            else
            {
                builder.InsertCell();
                builder.Write("Review Remarks");
            }
            // Ends the header row; the next shading change then applies only to the data row's
            // cells.
            builder.EndRow();

            // Section 2 content- work item action first row
            builder.CellFormat.Shading.BackgroundPatternColor = Color.FromArgb(189, 214, 238);
            // The data row uses the lighter shading, with the font color reset to black.
            builder.InsertCell();
            builder.Font.Color = Color.Black;

            // Adds the name of the reviewer.
            string resName = string.Empty;
            // When ResponderInfo is null, the name cell stays empty. Otherwise DisplayName "A" and
            // AccountName "b" give "A (b)".
            if (response.ResponderInfo != null)
            {
                resName = response.ResponderInfo.DisplayName + " (" + response.ResponderInfo.AccountName + ")";
            }
            builder.Write(resName);

            // If the report is for an approval, then the review result column header should say appoval state instead.
            if (reportType == ReviewReportType.ApprovalAuditReport)
            {
                builder.InsertCell();
                // The action state enum is written by its member name through ToString.
                builder.Write(response.RevWiActionState.ToString());
            }

            // Timestamp 
            builder.InsertCell();
            // Descision must not be null here, because ResponseTime is read from it without a
            // check.
            string timeStamp = response.Descision.ResponseTime;
            if (response.Descision.ResponseTime != null)
            {
                // Without a format, the stored text is written as is; only a non-null format
                // triggers parsing and reformatting.
                if (dateTimeFormat == null)
                {
                    timeStamp = response.Descision.ResponseTime;
                }
                else
                {
                    timeStamp = response.Descision.ResponseTime;
                    DateTime tSDateTime;
                    // The parse uses the invariant culture, so the stored text is read the same
                    // way whatever the server culture is. Text that does not parse, such as "n/a",
                    // is written unchanged.
                    if (DateTime.TryParse(timeStamp, CultureInfo.InvariantCulture, DateTimeStyles.None, out tSDateTime))
                    {
                        // The parsed time is reformatted with the caller's pattern and time-zone
                        // offset; isTimeStampShow is passed along so the helper can control the
                        // time part.
                        timeStamp = CommonUtility.GetFormattedDateTimePattern(tSDateTime, dateTimeFormat, tzoffset, false, isTimeStampShow);
                    }
                    else
                    {
                        timeStamp = response.Descision.ResponseTime;
                    }
                }
            }
            builder.Write(timeStamp);

            // Remarks of the reviewer/approver.
            builder.InsertCell();
            // Remarks are inserted as HTML using the builder's current formatting, so they keep
            // the bold size-10 font set above. Null or empty remarks become the not-applicable
            // text.
            builder.InsertHtml(string.IsNullOrEmpty(response.RevWiActionRemarks) ? CONST_NOT_APPLICABLE : response.RevWiActionRemarks, true);
            // The inserted HTML can leave list formatting on the current paragraph; this clears it
            // so that following paragraphs are not bulleted or numbered.
            builder.ListFormat.RemoveNumbers();
            builder.EndRow();

            // The table is closed before the separator and line break, so the next nested table or
            // row starts below it rather than inside it.
            builder.EndTable();
            builder.InsertStyleSeparator();
            builder.InsertBreak(BreakType.LineBreak);
        }

        /// <summary>
        /// Writes a decision table with three columns: a merged title row, a label row, and exactly
        /// one data row. Every missing piece falls back to the not-applicable text, so the data row
        /// always has three cells.
        /// </summary>
        public void GenerateCustomAuditReportBodySectionDecision(DocumentBuilder builder, ReviewReportType reportType,
            ReviewResponseData descision, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            // Section 3 header - "Decision"
            builder.Font.Bold = true;
            builder.Font.Color = Color.Black;
            builder.StartTable();
            builder.CellFormat.Shading.BackgroundPatternColor = Color.FromArgb(224, 234, 246);
            builder.InsertCell();
            // The first cell is marked as the merge start and the next two merge into it, which
            // makes "Decision" span all three columns.
            builder.CellFormat.HorizontalMerge = CellMerge.First;
            builder.Write("Decision");
            builder.InsertCell();
            builder.CellFormat.HorizontalMerge = CellMerge.Previous;
            builder.InsertCell();
            builder.CellFormat.HorizontalMerge = CellMerge.Previous;
            builder.EndRow();

            // Section 3 content "User's name,date & timestamp and decision"
            builder.CellFormat.Shading.BackgroundPatternColor = Color.White;
            // The merge state must be reset before the label row; otherwise every new cell would
            // keep merging into its neighbour.
            builder.CellFormat.HorizontalMerge = CellMerge.None;
            builder.InsertCell();
            builder.Write("Name");

            builder.InsertCell();
            builder.Write("Response Date & Time");

            builder.InsertCell();
            builder.Write("Decision");
            builder.EndRow();

            // Un-bolding the font
            builder.Font.Bold = false;

            // A null decision and a null custom state give the same three N/A cells, so the table
            // shape is identical either way.
            if (descision == null)
            {
                builder.InsertCell();
                builder.Write(CONST_NOT_APPLICABLE);
                builder.InsertCell();
                builder.Write(CONST_NOT_APPLICABLE);
                builder.InsertCell();
                builder.Write(CONST_NOT_APPLICABLE);
                builder.EndRow();
            }
            else
            {
                var respCustomState = descision.ResponseCustomStateInfos;
                if (respCustomState == null)
                {
                    builder.InsertCell();
                    builder.Write(CONST_NOT_APPLICABLE);
                    builder.InsertCell();
                    builder.Write(CONST_NOT_APPLICABLE);
                    builder.InsertCell();
                    builder.Write(CONST_NOT_APPLICABLE);
                    builder.EndRow();
                }
                else
                {
                    builder.InsertCell();
                    // A missing user gives N/A; otherwise the cell reads "DisplayName
                    // (AccountName)".
                    string resCustomStateName = respCustomState.ResponseCustomStateUserInfo == null ?
                        CONST_NOT_APPLICABLE :
                        respCustomState.ResponseCustomStateUserInfo.DisplayName + " (" + respCustomState.ResponseCustomStateUserInfo.AccountName + ")";
                    builder.Write(resCustomStateName);

                    builder.InsertCell();
                    // A null time becomes N/A here, while the comments table leaves a null time as
                    // an empty cell.
                    string stampTime = respCustomState.ResponseCustomStateDatetime;
                    if (respCustomState.ResponseCustomStateDatetime == null)
                    {
                        stampTime = CONST_NOT_APPLICABLE;
                    }
                    else
                    {
                        if (dateTimeFormat == null)
                        {
                            // ToString on the stored string returns the same text, so without a
                            // format the raw value is written.
                            stampTime = respCustomState.ResponseCustomStateDatetime.ToString(CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            DateTime tSDateTime;
                            // The same invariant-culture parse and reformat as in the action table
                            // applies; on a parse failure the raw text is kept.
                            if (DateTime.TryParse(stampTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out tSDateTime))
                            {
                                stampTime = CommonUtility.GetFormattedDateTimePattern(tSDateTime, dateTimeFormat, tzoffset, false, isTimeStampShow);
                            }
                            else
                            {
                                stampTime = respCustomState.ResponseCustomStateDatetime.ToString(CultureInfo.InvariantCulture);
                            }
                        }
                    }

                    builder.Write(stampTime);

                    builder.InsertCell();
                    // A null state name is written as N/A; an empty string is written as is.
                    builder.Write(respCustomState.ResponseCustomState == null ? CONST_NOT_APPLICABLE : respCustomState.ResponseCustomState);
                    builder.EndRow();
                }
            }

            builder.EndTable();
            builder.InsertStyleSeparator();
            builder.InsertBreak(BreakType.LineBreak);
        }

        /// <summary>
        /// Writes a one-column table: a title row with the link count, and a single content cell
        /// holding either N/A or one bulleted paragraph per linked work item.
        /// </summary>
        public void GenerateCustomAuditReportBodySectionLinks(DocumentBuilder builder, Document doc, ReviewReportType reportType, IEnumerable<ReviewReportLinkMetaInfoCollection> wiLinks)
        {
            // Section 3 header - "Linked Work items ({count})"
            builder.Font.Bold = true;
            builder.Font.Color = Color.Black;
            builder.StartTable();
            builder.CellFormat.Shading.BackgroundPatternColor = Color.FromArgb(224, 234, 246);
            builder.InsertCell();
            // A null collection counts as 0, so the title reads "Linked Work items (0)".
            int count = wiLinks != null ? wiLinks.Count() : 0;
            builder.Write(string.Format("Linked Work items ({0})", count));
            builder.EndRow();
            
            // Section 3 content "work items in list-format"
            builder.InsertCell();
            // Bold is turned off and the shading set to white after the cell is inserted, which
            // still changes the current cell and the text written into it.
            builder.Font.Bold = false;
            builder.CellFormat.Shading.BackgroundPatternColor = Color.White;


            // Evaluate Work Item Link
            // User should be able to see all the work items which has been updated

            if (wiLinks == null || wiLinks.Count() == 0)
            {
                // if no work item is associated with the Approval, then write N/A
                builder.Write(CONST_NOT_APPLICABLE);
            }
            else
            {
                // Creates a bulleted list for the linked work items
                var custList = doc.Lists.Add(ListTemplate.BulletTick);

                // Get list of link Items fo rthe workitems
                for (int linkCount = 0; linkCount < wiLinks.Count(); linkCount++)
                {
                    // Every item except the first starts a new paragraph, so n links give exactly
                    // n list paragraphs with no empty one at the end.
                    if (linkCount > 0)
                    {
                        builder.Writeln();
                    }

                    // Assign list in builder paragraph
                    builder.CurrentParagraph.ListFormat.List = custList;

                    // Sets the bullet color.
                    builder.ListFormat.ListLevel.Font.Color = Color.FromArgb(54, 95, 145);
                    // Set the number position to an indent position (distance from left margin to the left of the bullet).
                    builder.ListFormat.ListLevel.NumberPosition = 2;
                    // Set the indent position of the text after going to a new line with shift+enter (distance from left margin to the start of the second line of text in the list item). 
                    builder.ListFormat.ListLevel.TextPosition = 4;
                    // Set a space character to go between the bullet and the text.
                    builder.ListFormat.ListLevel.TrailingCharacter = ListTrailingCharacter.Space;

                    // Items are fetched by position on each pass, so each one is written in the
                    // collection's order.
                    ReviewReportLinkMetaInfoCollection itemInfo = wiLinks.ElementAt(linkCount);

                    // Each link entry must carry LinkedWorkItemInfo, because its fields are read
                    // without a null check.
                    var linkInfo = itemInfo.LinkedWorkItemInfo;
                    // Write type and work item id as link
                    builder.Font.Color = Color.FromArgb(54, 95, 145);
                    // The link text joins the type and the id with a trailing space. For example,
                    // type "Bug" and id 42 show as "Bug 42 ", pointing to WiHyperLinks as an
                    // external address rather than a bookmark.
                    builder.InsertHyperlink(linkInfo.WorkItemType + " " + linkInfo.WorkItemId.ToString() + " ", itemInfo.WiHyperLinks, false);

                    // The color is reset so that the title after the link is written in black in
                    // the same paragraph.
                    builder.Font.Color = Color.Black;
                    builder.Write(linkInfo.WorkItemTitle);
                }
            }
            // Closes the single content row that holds either the N/A text or the whole list.
            builder.EndRow();

            builder.EndTable();
            builder.InsertStyleSeparator();
            builder.InsertBreak(BreakType.LineBreak);
        }

        /// <summary>
        /// Writes the placeholder for a work item with no responses: a one-cell outer table holding
        /// an action-style table in which every value is N/A, shaped like
        /// GenerateCustomReportBodySectionWiAction's output.
        /// </summary>
        public void GetCustomAuditReportBodySectionNoResponseTable(DocumentBuilder builder, ReviewReportType reportType)
        {
            // Creates table to show N/A table
            Aspose.Words.Tables.Table noResTable = builder.StartTable();
            // The height, bold, size 10 and white font are set before any cell, so the nested
            // header row picks them up.
            builder.RowFormat.Height = 10;
            builder.Font.Bold = true;
            builder.Font.Size = 10;

            builder.Font.Color = Color.White;

            builder.InsertCell();
            // Inserting a cell and then starting a table nests the N/A table inside the outer
            // cell, as the response path does.
            builder.StartTable();

            // First row of the table view
            builder.CellFormat.Shading.BackgroundPatternColor = Color.FromArgb(46, 116, 181);

            builder.InsertCell();
            builder.Write("Name");

            // If the report is for an approval, then the review result column header should say appoval state instead
            if (reportType == ReviewReportType.ApprovalAuditReport)
            {
                builder.InsertCell();
                builder.Write("Action");
            }

            builder.InsertCell();
            builder.Write("Response Date & Time");

            builder.InsertCell();
            if (reportType == ReviewReportType.ApprovalAuditReport)
            {
                builder.Write("Approval Remarks");
            }
            else
            {
                builder.Write("Review Remarks");
            }
            // The header has three cells for review reports and four for approval reports.
            builder.EndRow();

            // Section 2 content- work item action first row
            builder.CellFormat.Shading.BackgroundPatternColor = Color.FromArgb(189, 214, 238);
            // The data row switches to the lighter shading and a black font, as the real action
            // table does.
            builder.InsertCell();
            builder.Font.Color = Color.Black;

            // Adds the name of the reviewer.
            builder.Write(CONST_NOT_APPLICABLE);

            builder.InsertCell();
            builder.Write(CONST_NOT_APPLICABLE);

            // Remarks of the reviewer/approver.
            builder.InsertCell();
            builder.Write(CONST_NOT_APPLICABLE);

            // If the report is for an approval, then the review result column header should say appoval state instead
            if (reportType == ReviewReportType.ApprovalAuditReport)
            {
                // The data row's cell count matches the header (three or four). Because every cell
                // holds N/A, placing the approval-only cell last does not change what is shown.
                builder.InsertCell();
                builder.Write(CONST_NOT_APPLICABLE);
            }
            builder.EndRow();

            // The inner table is closed first, then the outer row, then the outer table at the
            // end; this order unwinds the nesting.
            builder.EndTable();
            builder.EndRow();

            // Removes left padding
            noResTable.LeftPadding = 0;

            // Removes Right padding
            noResTable.RightPadding = 0;

            builder.EndTable();
            builder.InsertStyleSeparator();
            // A new paragraph, rather than the line break used after response tables, separates
            // this placeholder from the next work item.
            builder.Writeln();
        }

        /// <summary>
        /// Continues the Heading1 paragraph that the caller started with the item number. It
        /// appends a type label and a hyperlinked title, then switches to Normal style and writes
        /// one line per work item field.
        /// </summary>
        public void GetCustomAuditReportBodySectionItemInfo(DocumentBuilder builder, ReviewReportType reportType, ReviewReportWorkItemsMetaData item)
        {
            // Write the link to each item subheaders
            if (reportType == ReviewReportType.ApprovalAuditReport)
            {
                builder.Write("Approval Item : ");
            }
            else
            {
                builder.Write("Review Item : ");
            }

            // The title plus a trailing space links to WiHyperLink as an external address, not a
            // bookmark.
            builder.InsertHyperlink(item.ItemTitle + " ", item.WiHyperLink, false);

            // The heading text ends here. The breaks and the style change below keep the detail
            // lines out of the Heading1 paragraph.
            builder.InsertStyleSeparator();
            builder.InsertBreak(BreakType.LineBreak);

            // Removes the indentation
            builder.InsertBreak(BreakType.LineBreak);
            // All paragraphs written after this point use Normal style, including the following
            // response tables, until the next item heading sets Heading1 again.
            builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Normal;

            // Write subheaders
            builder.Write("Work Item Type: ");
            // A null type is written as an empty value, so the label line is still present.
            builder.Writeln(item.ItemType == null ? "" : item.ItemType);

            builder.Write("Work Item ID: ");
            builder.Writeln(item.ItemId.ToString());

            // A positive update id is shown as the version. Otherwise the revision number is
            // shown, so ItemUpdateId 0 with revision 7 gives "Revision: 7".
            if (item.ItemUpdateId > 0)
            {
                builder.Write("Version: ");
                builder.Writeln(item.ItemUpdateId.ToString());
            }
            else
            {
                builder.Write("Revision: ");
                builder.Writeln(item.ItemRevisionNumber.ToString());
            }

            builder.Write("Area Path: ");
            builder.Writeln(item.AreaPath == null ? "" : item.AreaPath);

            builder.Write("Iteration Path: ");
            builder.Writeln(item.IterationPath == null ? "" : item.IterationPath);

            builder.Write("Assigned to: ");
            // This last field uses Write rather than Writeln, so the separator and break that
            // follow end the paragraph. A null or empty assignee shows "Unassigned".
            builder.Write(string.IsNullOrEmpty(item.AssignedTo) ? "Unassigned" : item.AssignedTo);

            builder.InsertStyleSeparator();
            builder.InsertBreak(BreakType.LineBreak);
        }

        /// <summary>
        /// Writes the reviewer completion table for approval reports: a merged title row, a label
        /// row, then one row per reviewer with a completed or not-completed status.
        /// </summary>
        public void GenerateCustomAuditReportBodySectionReviewCompleted(DocumentBuilder builder, IEnumerable<UserInfoWithCompletedState> reviewers)
        {
            // Section 1 to 2 style separator
            builder.InsertStyleSeparator();

            // Start Review completed table
            Aspose.Words.Tables.Table reviewCompletedTable = builder.StartTable();

            // Border color for the table
            reviewCompletedTable.SetBorders(LineStyle.Double, 2, Color.FromArgb(79, 129, 189));

            // Creates the header row of table. 
            builder.Font.Size = 10;
            // Size 10 and bold stay set after this method ends, and only bold is turned off before
            // the reviewer rows.
            builder.Font.Bold = true;
            // The shading and border color are set after StartTable but before the first cell, so
            // all the header cells take them.
            builder.CellFormat.Shading.BackgroundPatternColor = Color.FromArgb(224, 234, 246);

            // Set borders color.
            builder.CellFormat.Borders.Color = Color.FromArgb(79, 129, 189);
            builder.InsertCell();

            // The first header cell starts the merge and the next one merges into it, so the title
            // spans both columns.
            builder.CellFormat.HorizontalMerge = CellMerge.First;
            builder.Write("Review Completed (Yes/No)");
            builder.InsertCell();
            builder.CellFormat.HorizontalMerge = CellMerge.Previous;
            builder.EndRow();

            // Section 3 content "User's name,date & timestamp and decision"
            builder.CellFormat.Shading.BackgroundPatternColor = Color.White;
            // The merge is reset so that the label row and reviewer rows have two separate cells.
            builder.CellFormat.HorizontalMerge = CellMerge.None;
            builder.InsertCell();
            builder.Write("Name (Reviewer)");

            builder.InsertCell();
            builder.Write("Status");
            builder.EndRow();

            //Un-bolding the font
            builder.Font.Bold = false;

            // With a null reviewer list, the table has only its title and label rows.
            if (reviewers != null)
            {
                for (int rCount = 0; rCount < reviewers.Count(); rCount++)
                {
                    // Reviewers are read by position, so the rows follow the collection's order.
                    UserInfoWithCompletedState reviewer = reviewers.ElementAt(rCount);

                    builder.InsertCell();
                    // Each part is optional: Name "A" with AccountName "b" gives "A (b)", and a
                    // null Name with AccountName "b" gives " (b)".
                    builder.Write((reviewer.Name == null ? string.Empty : reviewer.Name) + (reviewer.AccountName == null ? string.Empty : " (" + reviewer.AccountName + ")"));

                    builder.InsertCell();
                    // The status cell shows one of two constant texts, chosen by the
                    // ReviewCompleted flag.
                    builder.Write(reviewer.ReviewCompleted ? CONST_RESPONDER_COMPLETED_LEGACY_REVIEWS : CONST_RESPONDER_NOT_COMPLETED);
                    builder.EndRow();
                }
            }
            // Removed autoFit so that alignment never changes from custom to auto
            reviewCompletedTable.AllowAutoFit = false;
            // AutoFit is disabled before the table ends, so column widths are not recalculated
            // from the content.
            builder.EndTable();

            builder.InsertStyleSeparator();
            builder.Writeln();
        }

        /// <summary>
        /// Methods to get the comment section on the Review and Approval Audit report
        /// </summary>
        
        public void GetCustomAuditReportBodySectionComments(DocumentBuilder builder, ReviewReportType reportType, DiscussionModelCollection discussions, bool numberedTableRows, bool insertLineBreak, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            // Border color for the table
            Aspose.Words.Tables.Table applReviewtable = builder.StartTable();
            // The table gets a double border, two points wide, in the given blue.
            applReviewtable.SetBorders(LineStyle.Double, 2, Color.FromArgb(79, 129, 189));

            // Creates the header row of table. 
            builder.Font.Size = 10;
            // The header row starts bold at size 10; bold is turned off only after the label row.
            builder.Font.Bold = true;
            builder.InsertCell();

            builder.CellFormat.Shading.BackgroundPatternColor = Color.FromArgb(224, 234, 246);
            // Set borders color.
            builder.CellFormat.Borders.Color = Color.FromArgb(79, 129, 189);
            builder.Font.Color = Color.Black;

            builder.CellFormat.HorizontalMerge = CellMerge.First;
            // A null collection counts as 0, so the title reads "Comments (0)".
            int count = discussions != null ? discussions.Count : 0;
            builder.Write(string.Format("Comments ({0})", count));


            // With numbered rows there is an extra "#" column, so the title merges across four
            // cells instead of three.
            if (numberedTableRows)
            {
                builder.InsertCell();
                builder.CellFormat.HorizontalMerge = CellMerge.Previous;
            }
            builder.InsertCell();
            builder.CellFormat.HorizontalMerge = CellMerge.Previous;
            builder.InsertCell();
            builder.CellFormat.HorizontalMerge = CellMerge.Previous;
            // Ends the title row; the merge state must be cleared before the label row.
            builder.EndRow();

            // Section 3 content "User's name,date & timestamp and decision"
            builder.CellFormat.Shading.BackgroundPatternColor = Color.White;
            // Without this reset, the label cells would keep merging into the previous cell.
            builder.CellFormat.HorizontalMerge = CellMerge.None;
            if (numberedTableRows)
            {
                builder.InsertCell();
                builder.Write("#");
            }
            builder.InsertCell();
            builder.Write("Name");

            builder.InsertCell();
            builder.Write("Response Date & Time");

            builder.InsertCell();
            builder.Write("Comment");
            builder.EndRow();

            // Un-bolding the font
            builder.Font.Bold = false;

            // Null or empty comments give one N/A row with the same cell count as the label row,
            // which is four when numbered and three otherwise.
            if (discussions == null || discussions.Count <= 0)
            {
                // if no comment is available then writing N/A on the
                if (numberedTableRows)
                {
                    builder.InsertCell();
                    builder.Write(CONST_NOT_APPLICABLE);
                }
                builder.InsertCell();
                builder.Write(CONST_NOT_APPLICABLE);
                builder.InsertCell();

                builder.Write(CONST_NOT_APPLICABLE);

                builder.InsertCell();

                builder.Write(CONST_NOT_APPLICABLE);

                builder.EndRow();
            }
            else
            {
                // Comments are written in collection order, and row numbers follow that order.
                for (int replyCount = 0; replyCount < discussions.Count; replyCount++)
                {
                    DiscussionModel discItem = discussions[replyCount];

                    string timeStamp = discItem.TimeStamp;

                    // A null timestamp gives an empty cell; without a format, the stored text is
                    // written unchanged.
                    if (discItem.TimeStamp == null)
                    {
                        timeStamp = "";
                    }
                    else
                    {
                        if (dateTimeFormat == null)
                        {
                            timeStamp = discItem.TimeStamp.ToString(CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            timeStamp = discItem.TimeStamp;
                            DateTime tSDateTime;
                            // The text is parsed with the invariant culture and reformatted with
                            // the caller's pattern and offset. Text that does not parse is written
                            // as stored.
                            if (DateTime.TryParse(timeStamp, CultureInfo.InvariantCulture, DateTimeStyles.None, out tSDateTime))
                            {
                                timeStamp = CommonUtility.GetFormattedDateTimePattern(tSDateTime, dateTimeFormat, tzoffset, false, isTimeStampShow);
                            }
                            else
                            {
                                timeStamp = discItem.TimeStamp.ToString(CultureInfo.InvariantCulture);
                            }
                        }
                    }

                    if (numberedTableRows)
                    {
                        // Numbering starts at 1, so the first comment shows "1".
                        builder.InsertCell();
                        builder.Write((replyCount + 1).ToString());
                    }

                    builder.InsertCell();
                    // With no UserDetails, the cell shows Name alone, or empty when Name is null.
                    // Otherwise Name "A" and AccountName "b" give "A (b)", and a null AccountName
                    // gives just "A".
                    string responderName = discItem.UserDetails == null ? discItem.Name == null ? string.Empty : discItem.Name : (discItem.Name == null ? string.Empty : discItem.Name) + (discItem.UserDetails.AccountName == null ? string.Empty : " (" + discItem.UserDetails.AccountName + ")");
                    builder.Write(responderName);

                    builder.InsertCell();
                    builder.Write(timeStamp);

                    builder.InsertCell();
                    // Only a null comment becomes N/A; an empty string is inserted as empty HTML.
                    // The HTML takes on the builder's current formatting.
                    builder.InsertHtml(discItem.ActualContent == null ? CONST_NOT_APPLICABLE : discItem.ActualContent, true);
                    // Clears list formatting that the comment HTML may leave on the paragraph, so
                    // that the next row is not turned into a list.
                    builder.ListFormat.RemoveNumbers();
                    builder.EndRow();
                }
            }

            // Align all rows with page width to keep everything uniform
            if (numberedTableRows)
            {
                // Numbered tables are nested inside a response cell and are allowed to fit that
                // cell; the top-level table keeps fixed widths.
                applReviewtable.AllowAutoFit = true;
            }
            else
            {
                // Removed autoFit so that alignment never changes from custom to auto
                applReviewtable.AllowAutoFit = false;
            }

            builder.EndTable();

            // The entry method passes true only for the top-level comments table, adding an extra
            // paragraph before the content that follows.
            if (insertLineBreak)
            {
                builder.Writeln();
            }

            builder.InsertStyleSeparator();

            // The paragraph break ends the current paragraph, so the next table or heading starts
            // on a new line.
            builder.InsertBreak(BreakType.ParagraphBreak);

        }

        /// <summary>
        /// Reads the JSON, and only when componentName matches the document component or the
        /// package component, indirectBinding is absent or false, and operation is "FileBind" does
        /// it create a version of relServerPath and bind the review to it. Every other input
        /// returns Success without doing anything.
        /// </summary>
        public OperationResult BindReviewWithOtherComponent(string linkComponentData, int reviewId, string reviewTitle, bool reviewAssignedToMe, string accessTokenKey, Dictionary<int, int> liveWorkItemUpdateIds = null)
        {
            DebugLogger.LogDebug("ReviewRepository.BindReviewWithOtherComponent::Start");
            // This Success result is returned unchanged when the JSON is not an object, has no
            // matching component or operation, or when no version is created.
            var result = new OperationResult(OperationStatusTypes.Success);
            try
            {
                // A JSON object yields a JObject, while an array or a plain value yields null
                // through "as". Malformed JSON throws and is turned into a Failed result.
                var linkCompData = JsonConvert.DeserializeObject(linkComponentData) as JObject;
                if (linkCompData != null)
                {
                    //Verify review version already bind or not
                    var data = linkCompData["componentName"];
                    // The name is used only when it is a JSON string; any other token type skips
                    // both branches.
                    if (data != null && data.Type == JTokenType.String)
                    {
                        var compName = data.Value<string>();
                        // The name comparison is case-sensitive and uses the current culture.
                        if (!string.IsNullOrEmpty(compName) && string.Compare(compName, CONST_SMART_DOCS_COMPONENT, StringComparison.CurrentCulture) == 0)
                        {
                            // A missing relServerPath or operation key throws and lands in the
                            // catch, which logs and returns Failed.
                            var relServerPath = linkCompData["relServerPath"].Value<string>();
                            // A missing relServerPath or operation throws in the same way as
                            // described above, and the catch turns it into Failed.
                            var actionOperation = linkCompData["operation"].Value<string>();
                            // A missing indirectBinding key gives null and is treated like false,
                            // so binding goes ahead.
                            bool? indirectBinding = linkCompData["indirectBinding"]?.Value<bool>();
                            if (!indirectBinding.HasValue || !indirectBinding.Value)
                            {
                                if (string.Compare(actionOperation, "FileBind", StringComparison.CurrentCulture) == 0)
                                {
                                    var smartDocRepository = new Repositories.SmartDocsRepository(mPersistenceServer, FileType.SmartDocs.ToString());
                                    // The title is formatted once and reused, so the created
                                    // version and the binding record carry the same text.
                                    reviewTitle = string.Format(CONST_REVIEW_BINDED_VERSION_TITLE, reviewTitle);
                                    var linkBindingData = GetLinkComponentDataForVersionToBind(reviewId);
                                    // Only the first created version is used. If there is none, no
                                    // binding happens and the result stays Success.
                                    var bindedVersion = smartDocRepository.CreateVersion(relServerPath, reviewTitle, string.Empty, linkBindingData, accessTokenKey).VersionCollection.FirstOrDefault();
                                    if (bindedVersion != null)
                                    {
                                        result = smartDocRepository.BindReviewWithSmartDocs(bindedVersion, relServerPath, reviewId, reviewTitle, reviewAssignedToMe, CONST_REVIEW_COMPONENT_NAME);
                                    }
                                }
                            }
                        }
                        else if (!string.IsNullOrEmpty(compName) && string.Compare(compName, CONST_VERSION_PACKAGE_MANAGEMENT_COMPONENT, StringComparison.CurrentCulture) == 0)
                        {
                            // Package components follow the same steps as documents, with the same
                            // throw-to-Failed behavior for missing keys.
                            var relServerPath = linkCompData["relServerPath"].Value<string>();
                            var actionOperation = linkCompData["operation"].Value<string>();
                            bool? indirectBinding = linkCompData["indirectBinding"]?.Value<bool>();

                            if (!indirectBinding.HasValue || !indirectBinding.Value)
                            {
                                if (string.Compare(actionOperation, "FileBind", StringComparison.CurrentCulture) == 0)
                                {
                                    // This repository is built with an empty field list and brief
                                    // detail mode.
                                    var vmPackRepository = new Repositories.VariantManagementRepository(mPersistenceServer, new List<string>(), Web.Common.Entities.RevisionLink.RevWIFieldsDetailMode.Brief);
                                    reviewTitle = string.Format(CONST_REVIEW_BINDED_VERSION_TITLE, reviewTitle);
                                    var linkBindingData = GetLinkComponentDataForVersionToBind(reviewId);
                                    // The version is created with the optional live work item
                                    // update ids, which may be null when the caller omits them.
                                    var bindedVersion = vmPackRepository.CreateVersion(relServerPath, reviewTitle, string.Empty, linkBindingData, accessTokenKey, null, null, liveWorkItemUpdateIds).VersionCollection.FirstOrDefault();
                                    if (bindedVersion != null)
                                    {
                                        // The binding result replaces the default Success, so its
                                        // status is returned as is.
                                        result = vmPackRepository.BindReviewWithVersionPackageManagement(bindedVersion, relServerPath, reviewId, reviewTitle, reviewAssignedToMe, CONST_REVIEW_COMPONENT_NAME);
                                    }                                    
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and returned as Failed with the exception, so callers can
                // tell a bind that failed partway.
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug(ex.Message);
                // The failed result carries the exception itself, so the caller gets it along with
                // the Failed status.
                result = new OperationResult(OperationStatusTypes.Failed, ex);
            }
            DebugLogger.LogDebug("ReviewRepository.BindReviewWithOtherComponent::End");
            // One result is returned on every path, and the end marker is logged after success and
            // failure alike.
            return result;
        }
        #endregion
    }
}
