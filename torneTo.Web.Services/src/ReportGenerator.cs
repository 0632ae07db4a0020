/*
 * Builds a baseline difference report from a prepared comparison result. It can produce either an
 * Aspose.Words document, written through one shared DocumentBuilder, or an HTML string assembled
 * with HtmlTextWriter. GenerateReport stores the persistence server and the deleted-item inputs in
 * fields; the Word path then writes a front page, a page break, and an index page holding the
 * numbered details table followed by one section per work item. Both paths read everything else
 * from ReportGenerationParametersProp, which callers fill before generating. Builder font,
 * paragraph and list settings persist between calls, so each section sets its own styling first.
 * Description images given by URL are downloaded to the temp folder and shrunk to fit 250 by 250
 * pixels when larger.
 */
namespace torneTo.Web.Services
{
    #region Namespaces
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.UI;
    using Aspose.Words;
    using Aspose.Words.Drawing;
    using Aspose.Words.Lists;
    using torneTo.BAL;
    using torneTo.Web.Common;
    using torneTo.Web.Persistence;
    using Font = Aspose.Words.Font;

    #endregion

    #region Report Generator Class

    /// <summary>
    ///  Generates the Difference Report in HTML format
    /// </summary>
    public class ReportGenerator
    {
        #region Private constants

        /// <summary>
        /// Maximum image height and width used for snapshot and inline images
        /// </summary>
        private const int MAXIMUM_IMAGE_WIDTH = 250;
        /// <summary>
        /// Together with MAXIMUM_IMAGE_WIDTH this bounds description images. An image is resized
        /// only when it exceeds either limit. ResizeImage then scales by the smaller of the two
        /// ratios, so both sides end at or below these values while the aspect ratio is kept.
        /// </summary>
        private const int MAXIMUM_IMAGE_HEIGHT = 250;

        /// <summary>
        /// Flag to check whether the account is VSO or TFS
        /// </summary>
        private bool isVSO;

        /// <summary>
        /// Persistence server instance
        /// </summary>
        private IPersistenceServer mPersistenceServer;

        /// <summary>
        /// Deleted work item ids
        /// </summary>
        private List<int> mDeletedWorkItemIds;

        /// <summary>
        /// Deleted work items
        /// </summary>
        private WorkItemInfoCollection mWorkItemInfos;

        /// <summary>
        /// Optional comparison results for deleted work items, read only by the Word path. Each
        /// entry adds a row to the details table and a heading section. The entry's FirstWorkItemId
        /// selects the WorkItemInfo in mWorkItemInfos that supplies the heading. When
        /// mWorkItemInfos is null or empty, no deleted row or heading is written, whatever this
        /// list holds. Null means there is no deleted part at all.
        /// </summary>
        private List<BaselineWorkItemComparisonResult> baselineDeletedWorkItemComparision;

        /// <summary>
        /// Work item message
        /// </summary>
        private const string WORKITEM_DELETED_MESSAGE = "[Details cannot be shown as work item does not exist on the server, or you do not have permissions to access it]";
        /// <summary>
        /// App-relative path that Server.MapPath resolves when the Word front page inserts its
        /// logo, so it needs a current HTTP request. The HTML front page takes its image from
        /// ReportGenerationParametersProp.ImagePath instead.
        /// </summary>
        private const string DOCUMENT_IMAGE = "~/Resources/documentimage.png";
        /// <summary>
        /// Set on builder.Font when the Word title is written and never changed afterwards, so it
        /// stays in effect for the rest of the Word document. It is also the font-family of the
        /// HTML body div.
        /// </summary>
        private const string DOCUMENT_FONT_NAME = "Calibri";
        /// <summary>
        /// Purpose text for detailed reports, written on the index page in both paths when
        /// SummarizeReport is false.
        /// </summary>
        private const string DIFF_REPORT_PURPOSE_MSG = "The purpose of detailed report is to provide details on all work items in the baseline whether work item is updated or not.";
        /// <summary>
        /// Purpose text for summary reports on the Word index page only; the HTML index page writes
        /// its own inline wording instead.
        /// </summary>
        private const string DIFF_REPORT_SUMMARY_PURPOSE_MSG = "The purpose of the summary report is to provide details on work items in the baseline which have been updated.";
        /// <summary>
        /// Text of numbered list item 1 on the Word index page; the details table follows it.
        /// </summary>
        private const string DIFF_WORKITEM_DETAILS = "Work Item Details";
        /// <summary>
        /// Heading written above the purpose text on the index page in both paths.
        /// </summary>
        private const string DIFF_REPORT_PURPOSE = "Purpose:";
        /// <summary>
        /// Message for a diff section that has no updated work items to show.
        /// </summary>
        private const string DIFF_REPORT_NO_UPDATE_MSG = "No updated/changed work items found";
        /// <summary>
        /// Heading written as numbered list item 2 at the top of the Word diff section, after its
        /// page break.
        /// </summary>
        private const string WORK_ITEM_LEVEL_DIFFERENCE = "Work Item Level Difference";
        /// <summary>
        /// Label written before each work item's description; the trailing space is part of the
        /// label.
        /// </summary>
        private const string DESCRIPTION = "Description: ";

        /// <summary>
        /// Labels written before the properties, test case steps and parameter value blocks of each
        /// work item.
        /// </summary>
        private const string WORK_ITEM_DIFF_PROPERTIES = "Properties: ";
        private const string WORK_ITEM_DIFF_STEPS = "Steps: ";
        private const string WORK_ITEM_DIFF_PARAMETER = "Parameter Values: ";

        /// <summary>
        /// Account details
        /// </summary>
        public ReportGenerationParameters ReportGenerationParametersProp { get; set; }

        /// <summary>
        /// Report colors
        /// </summary>
        private string colorA = "rgb(54,95,145)";

        /// <summary>
        /// CSS colours for the HTML path. colorA styles section headings and the project line,
        /// colorB the per-work-item headings, and colorDarkBlue the report title. The Word path
        /// uses matching Color.FromArgb values written inline.
        /// </summary>
        private string colorB = "rgb(29,95,145)";
        private string colorC = "rgb(87,116,181)";
        private string colorDarkBlue = "rgb(8, 8, 68)";

        /// <summary>
        /// Enum values
        /// </summary>
        private string VAL_CHANGED = "Changed";

        /// <summary>
        /// Display labels returned by GetStringFromComparisonStatusEnum for the Change Type column.
        /// Any status outside the five mapped values gets an empty string.
        /// </summary>
        private string VAL_NO_CHANGE = "No Change";
        private string VAL_DELETED = "Deleted";
        private string VAL_ADDED = "Added";
        private string VAL_REMOVED = "Removed";

        /// <summary>
        /// Default values
        /// </summary>
        private string NO_DESCRIPTION = "[No description]";

        /// <summary>
        /// Placeholders written when a section has nothing to list. All five appear only outside
        /// summary mode, because summary mode either returns early or skips the write when a
        /// section has nothing changed.
        /// </summary>
        private string NO_LINKS = "[No links]";
        private string NO_ATTACHMENTS = "[No attachments]";
        private string NO_TESTCASE_STEPS = "[No testcase steps]";
        private string NO_TESTCASE_PARAMETER = "[No testcase parameter Values]";

        #endregion

        #region Public constructors

        /// <summary>
        /// Initialises a new instance of ReportGenerator class
        /// </summary>
        public ReportGenerator(bool isVSO)
        {
            // Kept as given by the caller.
            this.isVSO = isVSO;
            // Starts with an empty parameter object so the property is never null. Its members,
            // above all BaselineComparisonResultProp, the baseline labels, CompareType and the
            // summary switches, must still be set before GenerateReport. The page builders
            // dereference them without checks.
            this.ReportGenerationParametersProp = new ReportGenerationParameters();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Inserts soft line breaks, so the text stays in the current paragraph. The loop runs from
        /// 0 through breakLines inclusive. A call with 1 therefore inserts two breaks, a call with
        /// 3 inserts four, zero still inserts one, and a negative count inserts none.
        /// </summary>
        private void InsertLineBreak(int breakLines, DocumentBuilder builder)
        {
            for (int i = 0; i <= breakLines; i++)
            {
                builder.InsertBreak(BreakType.LineBreak);
            }
        }


        #endregion

        /// <summary>
        /// Entry point of the Word path. It stores the persistence server, the deleted ids, the
        /// work item infos and the deleted comparison results in fields, because the table and
        /// section builders read them from there rather than from parameters. mDeletedWorkItemIds
        /// decides whether the diff section is written when the comparison list is empty. tzoffset
        /// shifts the displayed dates, and isDifferenceReport is passed on to the document
        /// properties step.
        /// </summary>
        internal Aspose.Words.Document GenerateReport(IPersistenceServer persistenceServer, List<int> deletedWorkItemIds, WorkItemInfoCollection workItemInfos, List<BaselineWorkItemComparisonResult> baselineDeletedWorkItemComparisonResults = null, double tzoffset = 0.0, bool isDifferenceReport = false)
        {
            DebugLogger.LogStart(nameof(ReportGenerator), nameof(GenerateReport));

            // These assignments must happen before GenerateReportUsingAsposeApi runs, because
            // GenerateWorkItemsDetailTable and GenerateWorkItemsDiffLevel read the deleted lists
            // from the fields. A second call on the same instance replaces them.
            this.mPersistenceServer = persistenceServer;
            this.mDeletedWorkItemIds = deletedWorkItemIds;
            this.mWorkItemInfos = workItemInfos;
            this.baselineDeletedWorkItemComparision = baselineDeletedWorkItemComparisonResults;

            // Only the server, the time zone offset and the report flag are passed on; the deleted
            // inputs reach the section builders through the fields set above.
            Document doc = this.GenerateReportUsingAsposeApi(persistenceServer, tzoffset, isDifferenceReport);

            DebugLogger.LogEnd(nameof(ReportGenerator), nameof(GenerateReport));

            return doc;
        }

        /// <summary>
        /// Builds the document in a fixed order: licence, the per-collection date settings, front
        /// page, page break, index page with its diff section, then document properties. The front
        /// page and the index page each catch and log their own exceptions. A failure inside them
        /// therefore leaves a partly filled document instead of reaching the caller.
        /// </summary>
        private Aspose.Words.Document GenerateReportUsingAsposeApi(IPersistenceServer persistenceServer, double tzoffset = 0.0, bool isDifferenceReport = false)
        {
            DebugLogger.LogStart(nameof(ReportGenerator), nameof(GenerateReportUsingAsposeApi));

            // Sets the Aspose licence before the first Document of this report is created.
            BalCommonUtility.SetAsposeLicense();

            // Both settings are read with the as operator. A non-string value becomes null and is
            // passed unchanged to the two CommonUtility lookups.
            var teamProjectName = persistenceServer.ServerSettings.Settings["collectionName"] as string;
            var collectionIdentifier = persistenceServer.ServerSettings.Settings["collectionId"] as string;

            // The date pattern and the show-timestamp switch are looked up once per report. They
            // are then passed to every method that formats dates: the front page table and the
            // attachment tables.
            string dateTimeFormat = CommonUtility.GetDateTimePattern(collectionIdentifier, teamProjectName);
            bool isTimeStampShow = CommonUtility.GetTimeStampShowSetting(collectionIdentifier, teamProjectName);

            Document newDoc = new Document();

            // One builder writes the whole document. Its cursor, font, paragraph format and list
            // format carry over between methods, which is why each later section resets colour,
            // weight and style before it writes.
            DocumentBuilder builder = new DocumentBuilder(newDoc);

            // The front page is written from the start of the empty document. The date settings
            // format the created dates in its baseline table.
            this.GenerateFrontPage(builder, dateTimeFormat, tzoffset, isTimeStampShow);

            // Starts the index page on a new page; the diff section adds its own page break later.
            builder.InsertBreak(BreakType.PageBreak);

            // The index page also receives the document, because it must create the numbered list
            // that the details heading, the diff heading and every work item heading share.
            GenerateIndexPage(builder, newDoc, persistenceServer, dateTimeFormat, tzoffset, isTimeStampShow);

            // Runs last, after all content has been written.
            BalCommonUtility.UpdateDocumentProperties(newDoc, persistenceServer, isDifferenceReport);

            DebugLogger.LogEnd(nameof(ReportGenerator), nameof(GenerateReportUsingAsposeApi));

            return newDoc;
        }

        #region Front Page

        /// <summary>
        /// Generates the HTML for Front Page
        /// </summary>
        /// <returns></returns>
        private void GenerateFrontPage(DocumentBuilder builder, string dateTimeFormat = null, double tzOffset = 0.0, bool isTimeStampShow = true)
        {
            // Writes the centred logo, the 'Difference Report - ' title with ReportType, a
            // 'Project:' line holding a hyperlink to the collection, project and team URL, and a
            // three-row baseline summary table. Anything thrown, including from a missing HTTP
            // context or a null baseline, is caught and logged at the end. Whatever was already
            // written stays in the document.
            try
            {
                DebugLogger.LogStart(nameof(ReportGenerator), nameof(GenerateFrontPage));

                // Server.MapPath needs HttpContext.Current. Outside a request this throws, the
                // catch below logs it, and the rest of the front page is not written.
                var route = HttpContext.Current.Server.MapPath(DOCUMENT_IMAGE);
                var shape = builder.InsertImage(route);
                // WrapType.None with centred horizontal alignment makes the logo a floating shape
                // centred on the page. The line breaks that follow push the title down below it.
                shape.WrapType = WrapType.None;

                shape.HorizontalAlignment = HorizontalAlignment.Center;

                InsertLineBreak(3, builder);

                // Centre alignment and Heading1 apply to the title paragraph. Size 14, the report
                // font and dark blue stay on builder.Font until the project line changes them.
                builder.ParagraphFormat.Alignment = ParagraphAlignment.Center;
                var font = builder.Font;
                font.Size = 14;
                font.Name = DOCUMENT_FONT_NAME;
                font.Color = Color.FromArgb(8, 8, 68);
                builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Heading1;
                builder.Writeln("Difference Report - " + this.ReportGenerationParametersProp.ReportType);

                InsertLineBreak(2, builder);

                string urlPath = string.Empty;
                // The link starts from the server-compatible collection URL and appends project
                // and team as path segments only when they are non-empty. For example, project
                // Alpha with team Web gives collection/Alpha/Web, and no project with team Web
                // gives collection/Web.
                urlPath = VstsHandler.GetServerCompatibleUrl(this.ReportGenerationParametersProp.ServerName, this.ReportGenerationParametersProp.CollectionName);
                if (!string.IsNullOrEmpty(this.ReportGenerationParametersProp.ProjectName))
                {
                    urlPath = urlPath + "/" + this.ReportGenerationParametersProp.ProjectName;
                }

                if (!string.IsNullOrEmpty(this.ReportGenerationParametersProp.TeamName))
                {
                    urlPath = urlPath + "/" + this.ReportGenerationParametersProp.TeamName;
                }

                // Switches to Heading3, 11 point, bold blue-grey for the 'Project:' label, then to
                // blue with single underline for the link text that follows on the same line.
                font.Size = 11;
                font.Color = Color.FromArgb(54, 95, 145);
                builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Heading3;
                font.Bold = true;
                builder.ParagraphFormat.Alignment = ParagraphAlignment.Center;
                builder.Write("Project: ");
                font.Color = Color.Blue;
                font.Underline = Underline.Single;
                // The false argument makes this an external hyperlink, not a bookmark link; the
                // display text is the URL itself.
                builder.InsertHyperlink(urlPath, urlPath, false);
                // With the inclusive loop, a count of 4 leaves five line breaks between the
                // project line and the table.
                InsertLineBreak(4, builder);

                // Resets to 11 point black, bold, with no underline and Normal style, so the
                // header row of the table is bold black.
                font.Size = 11;
                font.Underline = Underline.None;
                font.Color = Color.Black;
                font.Bold = true;

                builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Normal;
                // Five columns per row: a name column, Created By, Created on, No. of Work Items
                // and No. of Work Items Updated. Row two describes the first baseline and row
                // three describes the second baseline, the query or the current version.
                builder.StartTable();
                builder.CellFormat.Borders.Color = Color.FromArgb(79, 129, 189);
                builder.CellFormat.Borders.Right.LineStyle = LineStyle.Single;
                builder.CellFormat.Borders.Left.LineStyle = LineStyle.Single;
                builder.CellFormat.Borders.Bottom.LineStyle = LineStyle.Single;
                builder.CellFormat.Borders.Top.LineStyle = LineStyle.Single;

                // Width is set once before the first cell, so every cell of this table uses 200
                // points.
                builder.CellFormat.Width = 200;
                builder.ParagraphFormat.Alignment = ParagraphAlignment.Left;
                builder.InsertCell();
                // Empty top-left header cell above the baseline name column.
                builder.Write(string.Empty);

                builder.InsertCell();
                builder.Write("Created By");

                builder.InsertCell();
                builder.Write("Created on");

                builder.InsertCell();
                builder.Write("No. of Work Items");

                builder.InsertCell();
                builder.Write("No. of Work Items Updated");

                // Closes the header row; the next InsertCell starts the first baseline row.
                builder.EndRow();

                // Data rows are not bold; bold stays off for the rest of the table.
                font.Bold = false;
                builder.InsertCell();

                // Takes the file name without extension, then URL-decodes it. For example,
                // 'Sprint%2012%20Baseline.xml' becomes 'Sprint 12 Baseline'. Names longer than 30
                // characters are then split into 30-character lines by BreakLongText.
                string firstBaselineName = HttpUtility.UrlDecode(System.IO.Path.GetFileNameWithoutExtension(this.ReportGenerationParametersProp.FirstBaselineLabel));
                firstBaselineName = this.BreakLongText(firstBaselineName, 30);
                builder.Write(firstBaselineName);

                builder.InsertCell();

                // FirstBaseline and its Properties must be non-null; CreatedBy is written exactly
                // as stored.
                builder.Write(this.ReportGenerationParametersProp.BaselineComparisonResultProp.FirstBaseline.Properties.CreatedBy);

                builder.InsertCell();

                // The created date is reformatted only when a date pattern is configured and the
                // stored string parses with the invariant culture. Otherwise the stored string is
                // written unchanged, and a null date is passed to Write as null.
                string createdDate1 = this.ReportGenerationParametersProp.BaselineComparisonResultProp.FirstBaseline.Properties.CreatedDate;
                if (createdDate1 != null)
                {
                    if (dateTimeFormat != null)
                    {
                        DateTime firstDate;
                        bool success = DateTime.TryParse(createdDate1, CultureInfo.InvariantCulture, DateTimeStyles.None, out firstDate);
                        if (success)
                        {
                            createdDate1 = CommonUtility.GetFormattedDateTimePattern(firstDate, dateTimeFormat, tzOffset, false, isTimeStampShow);
                        }
                        else
                        {
                            createdDate1 = this.ReportGenerationParametersProp.BaselineComparisonResultProp.FirstBaseline.Properties.CreatedDate;
                        }
                    }
                    else
                    {
                        createdDate1 = this.ReportGenerationParametersProp.BaselineComparisonResultProp.FirstBaseline.Properties.CreatedDate;
                    }
                }   builder.Write(createdDate1);

                builder.InsertCell();

                // The first baseline row shows its own item count. The updated-count cell is a
                // dash; the update count goes in the second baseline's row.
                builder.Write(this.ReportGenerationParametersProp.BaselineComparisonResultProp.FirstBaseline.WorkItemInfos.Count.ToString());

                builder.InsertCell();
                builder.Write("-");
                builder.EndRow();

                // These empty strings only initialise the ref arguments. SecondBaseLineInfo
                // assigns all four in every case that completes.
                string secondBaseline = string.Empty;
                string secondBaselineCreatedBy = string.Empty;
                string secondBaselineCreatedOn = string.Empty;
                string secondBaselineCount = string.Empty;

                // Fills the second row's name, author, date and count, depending on whether the
                // comparison is against the current version, a query or a second baseline.
                this.SecondBaseLineInfo(ref secondBaseline, ref secondBaselineCreatedBy, ref secondBaselineCreatedOn, ref secondBaselineCount);

                builder.InsertCell();
                // Only the second name is wrapped at 30 characters; the author and count cells are
                // written as returned.
                secondBaseline = BreakLongText(secondBaseline, 30);
                builder.Write(secondBaseline);

                builder.InsertCell();
                builder.Write(secondBaselineCreatedBy);

                builder.InsertCell();
                // Same formatting rule as the first baseline's date. For current-version and query
                // comparisons the value is the placeholder '  -   ', which does not parse and is
                // written unchanged.
                string createdDate2 = secondBaselineCreatedOn;
                if (createdDate2 != null)
                {
                    if (dateTimeFormat != null)
                    {
                        DateTime secondCreatedDate;
                        bool success = DateTime.TryParse(createdDate2, CultureInfo.InvariantCulture, DateTimeStyles.None, out secondCreatedDate);
                        if (success)
                        {
                            createdDate2 = CommonUtility.GetFormattedDateTimePattern(secondCreatedDate, dateTimeFormat, tzOffset, false, isTimeStampShow);
                        }
                        else
                        {
                            createdDate2 = secondBaselineCreatedOn;
                        }
                    }
                    else
                    {
                        createdDate2 = secondBaselineCreatedOn;
                    }
                }
                
                builder.Write(createdDate2);

                builder.InsertCell();
                builder.Write(secondBaselineCount);

                builder.InsertCell();
                // UpdateCount comes from the comparison result; it is not recounted from the
                // Change rows.
                builder.Write(this.ReportGenerationParametersProp.BaselineComparisonResultProp.UpdateCount.ToString());
                builder.EndRow();
                // EndTable completes the front page; the caller then inserts the page break.
                builder.EndTable();
            }
            catch (Exception ex)
            {
                // Logs the inner exception when there is one, otherwise the exception itself.
                // Generation then continues with the index page.
                DebugLogger.LogError(ex.InnerException ?? ex);
            }

            // Reached whether or not the try block finished, so the end of the method is always
            // logged.
            DebugLogger.LogEnd(nameof(ReportGenerator), nameof(GenerateFrontPage));
        }

        /// <summary>
        /// Hard-wraps text into chunks of maxLineLength characters joined by a newline character,
        /// without regard to word boundaries. Null, empty or short text is returned unchanged. With
        /// the default of 30, a 65-character name becomes characters 1 to 30, a newline, 31 to 60,
        /// a newline, and 61 to 65. A 60-character name gives two chunks and no trailing newline.
        /// </summary>
        private string BreakLongText(string text, int maxLineLength = 30)
        {
            if (string.IsNullOrEmpty(text) || text.Length <= maxLineLength)
            {
                return text;
            }

            // Split the text into chunks of maxLineLength
            StringBuilder formattedText = new StringBuilder();
            int index = 0;
            while (index < text.Length)
            {
                // Math.Min keeps the last chunk inside the string. At index 60 of a 65-character
                // text the length becomes 5.
                int length = Math.Min(maxLineLength, text.Length - index);
                formattedText.Append(text.Substring(index, length));
                index += length;

                // Add a newline after each chunk, except for the last one
                if (index < text.Length)
                {
                    formattedText.Append("\n");
                }
            }

            return formattedText.ToString();
        }


        #endregion

        #region Index Page

        /// <summary>
        /// Writes the purpose heading and text, then numbered list item 1 with the details table,
        /// then passes the same list to the diff section so its heading continues the numbering as
        /// item 2. Exceptions from anything below, including the table and every work item section,
        /// are caught and logged here. The page therefore ends at the point of failure.
        /// </summary>
        private void GenerateIndexPage(DocumentBuilder builder, Document doc, IPersistenceServer persistenceServer, string dateTimeFormat = null, double tzOffset = 0.0, bool isTimeStampShow = true)
        {
            try
            {
                DebugLogger.LogStart(nameof(ReportGenerator), nameof(GenerateIndexPage));
                // Blue 11 point Heading3 for the 'Purpose:' label; the line break keeps the
                // purpose text on the next line of the same paragraph.
                Font font = builder.Font;
                font.Color = Color.FromArgb(54, 95, 145);
                font.Size = 11;
                builder.ParagraphFormat.Alignment = ParagraphAlignment.Left;
                builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Heading3;
                builder.Write(DIFF_REPORT_PURPOSE);
                builder.InsertBreak(BreakType.LineBreak);

                font.Color = Color.Black;
                builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Normal;
                font.Bold = false;

                // Summary reports get the shorter purpose text. SummarizeReport also puts every
                // result row into the details table and leaves unchanged sections out of each work
                // item.
                if (this.ReportGenerationParametersProp.SummarizeReport)
                {
                    builder.Writeln(DIFF_REPORT_SUMMARY_PURPOSE_MSG);
                }
                else
                {
                    builder.Writeln(DIFF_REPORT_PURPOSE_MSG);
                }

                // A new list from Aspose's default numbered template. Its level 0 is set to put
                // the number at position 0 and the text at 2 points, separated by a space, aligned
                // left.
                List list = doc.Lists.Add(ListTemplate.NumberDefault);

                builder.CurrentParagraph.ListFormat.List = list;
                builder.ListFormat.ListLevel.NumberPosition = 0;
                builder.ListFormat.ListLevel.TextPosition = 2;
                builder.ListFormat.ListLevel.TrailingCharacter = ListTrailingCharacter.Space;
                builder.ListFormat.ListLevel.Alignment = ListLevelAlignment.Left;
                // Heading3, blue, 11 point bold for the list item text.
                builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Heading3;
                font.Color = Color.FromArgb(54, 95, 145);
                font.Size = 11;
                font.Bold = true;
                // Writes 'Work Item Details' as numbered item 1. RemoveNumbers then takes the list
                // off the new empty paragraph, so the table that follows is not numbered.
                builder.Writeln(DIFF_WORKITEM_DETAILS);
                builder.CurrentParagraph.ListFormat.RemoveNumbers();

                // The table is built from the unnumbered paragraph that follows item 1.
                this.GenerateWorkItemsDetailTable(builder);
                // Reattaching the same list lets the diff heading continue the numbering instead
                // of starting over. RemoveNumbers afterwards keeps whatever follows the diff
                // section unnumbered.
                builder.CurrentParagraph.ListFormat.List = list;
                // The diff section receives the list so each work item heading can be indented
                // under it as a sub-item.
                this.GenerateWorkItemsDiffLevel(persistenceServer, builder, list, dateTimeFormat, tzOffset, isTimeStampShow);
                builder.CurrentParagraph.ListFormat.RemoveNumbers();
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }

            DebugLogger.LogEnd(nameof(ReportGenerator), nameof(GenerateIndexPage));
        }

        /// <summary>
        /// Writes a six-column table with ID, Work Item Type, Title, two version or revision
        /// columns and Change Type. It has one row per qualifying comparison result, followed by
        /// one row per deleted comparison result. Each ID cell links to the bookmark 'WI' plus that
        /// id. Nothing is written, not even the header, when both lists are empty. The comparison
        /// list itself must be non-null.
        /// </summary>
        private void GenerateWorkItemsDetailTable(DocumentBuilder builder)
        {
            var workItemCollections = this.ReportGenerationParametersProp.BaselineComparisonResultProp.BaselineWorkItemComparisonResultList;
            // Default header for both version columns when every result carries an update id.
            string idColumn = "Ver. ID";

            // A single result without an update id switches the whole table to revision numbering.
            // The header becomes 'Rev. ID', and the isLocal checks below prefer revision ids over
            // update ids in every row.
            bool isLocal = workItemCollections.Any(x => !x.IsWorkItemUpdateIdExists);

            if (isLocal)
            {
                idColumn = "Rev. ID";
            }

            var count = workItemCollections.Count;

            Font font = builder.Font;
            // The deleted list may be null, so it is checked before Count is read.
            if (count > 0 || (this.baselineDeletedWorkItemComparision != null && this.baselineDeletedWorkItemComparision.Count > 0))
            {
                // Header row in bold black Normal text; bold is switched off after EndRow for the
                // data rows.
                builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Normal;
                font.Color = Color.Black;
                font.Bold = true;

                // Blue single borders on all four sides of every cell; this cell format stays on
                // the builder for every row added below.
                builder.StartTable();
                builder.CellFormat.Borders.Color = Color.FromArgb(79, 129, 189);
                builder.CellFormat.Borders.Right.LineStyle = LineStyle.Single;
                builder.CellFormat.Borders.Left.LineStyle = LineStyle.Single;
                builder.CellFormat.Borders.Bottom.LineStyle = LineStyle.Single;
                builder.CellFormat.Borders.Top.LineStyle = LineStyle.Single;
                builder.InsertCell();

                // The six columns get widths of 30, 50, 170, 30, 30 and 50 points, and both
                // version columns share the same header text.
                builder.CellFormat.Width = 30;
                builder.Write("ID");

                builder.InsertCell();

                builder.CellFormat.Width = 50;
                builder.Write("Work Item Type");

                builder.InsertCell();

                builder.CellFormat.Width = 170;
                builder.Write("Title");

                builder.InsertCell();

                builder.CellFormat.Width = 30;
                builder.Write(idColumn);

                builder.InsertCell();

                builder.CellFormat.Width = 30;
                builder.Write(idColumn);

                builder.InsertCell();

                builder.CellFormat.Width = 50;
                builder.Write("Change Type");

                builder.EndRow();

                font.Bold = false;

                // Walks the list by index; null entries are skipped without writing a row.
                for (int i = 0; i < count; i++)
                {
                    BaselineWorkItemComparisonResult baselineWorkItemComparisonResult = workItemCollections[i];
                    if (baselineWorkItemComparisonResult != null)
                    {
                        // A row is written for every result in summary or show-all mode. Otherwise
                        // only results with status Change get a row, which is the same rule
                        // GenerateWorkItemsDiffLevel uses for its sections.
                        if (this.ReportGenerationParametersProp.SummarizeReport || this.ReportGenerationParametersProp.ShowAllWorkItems || baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Change)
                        {
                            builder.InsertCell();
                            builder.CellFormat.Width = 30;
                            // The ID is blue while the link is inserted, then black again for the
                            // remaining cells.
                            font.Color = Color.Blue;

                            // When IsOpposite is set, ID, type and title come from the second work
                            // item held in BasicComparisonResult; otherwise they come from the
                            // first.
                            string workItemId = (baselineWorkItemComparisonResult.IsOpposite) ? baselineWorkItemComparisonResult.BasicComparisonResult.SecondWorkItemId.ToString() : baselineWorkItemComparisonResult.FirstWorkItemId.ToString();
                            // The true argument makes this an internal link to the bookmark named
                            // 'WI' plus the id, for example WI1234.
                            builder.InsertHyperlink(workItemId, "WI" + workItemId, true);
                            font.Color = Color.Black;

                            builder.InsertCell();
                            builder.CellFormat.Width = 50;
                            builder.Write((baselineWorkItemComparisonResult.IsOpposite) ? baselineWorkItemComparisonResult.BasicComparisonResult.SecondWorkItemType : baselineWorkItemComparisonResult.FirstWorkItemType);

                            builder.InsertCell();
                            builder.CellFormat.Width = 170;
                            string titleToWrite = string.Empty;
                            if (baselineWorkItemComparisonResult.IsOpposite)
                            {
                                // The title value is converted with ToString, so the chosen side's
                                // title value must be non-null.
                                titleToWrite = baselineWorkItemComparisonResult.BasicComparisonResult.TitleFieldComparisonResult.FieldSecondValue.ToString();
                            }
                            else
                            {
                                titleToWrite = baselineWorkItemComparisonResult.BasicComparisonResult.TitleFieldComparisonResult.FieldFirstValue.ToString();
                            }

                            builder.Write(titleToWrite);

                            builder.InsertCell();
                            builder.CellFormat.Width = 30;

                            // Removed items swap the two version cells: the first cell shows the
                            // second side's value and the second cell shows the first side's.
                            // Every other status shows first, then second.
                            bool isWork = baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Removed;

                            if (isWork)
                            {
                                string firstBasedOnValue;
                                // Each version cell picks its value in this order. When IsOpposite
                                // is set, it uses the revision number from BasicComparisonResult.
                                // Otherwise it uses the revision id when the update id is empty or
                                // below 1. Otherwise it uses the revision id in a
                                // revision-numbered table and the update id in a version-numbered
                                // one. For example, update id '0' with revision id '7' shows 7,
                                // and update id '15' in a version table shows 15.
                                if (baselineWorkItemComparisonResult.IsOpposite)
                                {
                                    firstBasedOnValue = baselineWorkItemComparisonResult.BasicComparisonResult.SecondWorkItemRevisionNumber.ToString();
                                }
                                else if (string.IsNullOrEmpty(baselineWorkItemComparisonResult.SecondWorkItemUpdateId) || Convert.ToInt32(baselineWorkItemComparisonResult.SecondWorkItemUpdateId) < 1)
                                {
                                    firstBasedOnValue = baselineWorkItemComparisonResult.SecondRevisionId;
                                }
                                else
                                {
                                    firstBasedOnValue = isLocal ? baselineWorkItemComparisonResult.SecondRevisionId : baselineWorkItemComparisonResult.SecondWorkItemUpdateId;
                                }   builder.Write(firstBasedOnValue);

                                builder.InsertCell();
                                builder.CellFormat.Width = 30;
                                string nextValue;
                                if (baselineWorkItemComparisonResult.IsOpposite)
                                {
                                    nextValue = baselineWorkItemComparisonResult.BasicComparisonResult.FirstWorkItemRevisionNumber.ToString();
                                }
                                else if (string.IsNullOrEmpty(baselineWorkItemComparisonResult.FirstWorkItemUpdateId) || Convert.ToInt32(baselineWorkItemComparisonResult.FirstWorkItemUpdateId) < 1)
                                {
                                    nextValue = baselineWorkItemComparisonResult.FirstRevisionId;
                                }
                                else
                                {
                                    nextValue = isLocal ? baselineWorkItemComparisonResult.FirstRevisionId : baselineWorkItemComparisonResult.FirstWorkItemUpdateId;
                                }   builder.Write(nextValue);
                            }
                            else
                            {
                                // Convert.ToInt32 throws on non-numeric update ids. That exception
                                // ends the index page through the catch in GenerateIndexPage.
                                string secondBasedOnValue;
                                if (baselineWorkItemComparisonResult.IsOpposite)
                                {
                                    secondBasedOnValue = baselineWorkItemComparisonResult.BasicComparisonResult.SecondWorkItemRevisionNumber.ToString();
                                }
                                else if (string.IsNullOrEmpty(baselineWorkItemComparisonResult.FirstWorkItemUpdateId) || Convert.ToInt32(baselineWorkItemComparisonResult.FirstWorkItemUpdateId) < 1)
                                {
                                    secondBasedOnValue = baselineWorkItemComparisonResult.FirstRevisionId;
                                }
                                else
                                {
                                    secondBasedOnValue = isLocal ? baselineWorkItemComparisonResult.FirstRevisionId : baselineWorkItemComparisonResult.FirstWorkItemUpdateId;
                                }   builder.Write(secondBasedOnValue);

                                builder.InsertCell();
                                builder.CellFormat.Width = 30;
                                string nextValue;
                                // In this branch an IsOpposite result still checks the first
                                // update id for the second cell. When that id is empty or below 1,
                                // it falls back to the first work item's revision number from
                                // BasicComparisonResult.
                                if (baselineWorkItemComparisonResult.IsOpposite)
                                {
                                    if (string.IsNullOrEmpty(baselineWorkItemComparisonResult.FirstWorkItemUpdateId) || Convert.ToInt32(baselineWorkItemComparisonResult.FirstWorkItemUpdateId) < 1)
                                    {
                                        nextValue = baselineWorkItemComparisonResult.BasicComparisonResult.FirstWorkItemRevisionNumber.ToString();
                                    }
                                    else
                                    {
                                        nextValue = isLocal ? baselineWorkItemComparisonResult.FirstRevisionId : baselineWorkItemComparisonResult.FirstWorkItemUpdateId;
                                    }
                                }
                                else if (string.IsNullOrEmpty(baselineWorkItemComparisonResult.SecondWorkItemUpdateId) || Convert.ToInt32(baselineWorkItemComparisonResult.SecondWorkItemUpdateId) < 1)
                                {
                                    nextValue = baselineWorkItemComparisonResult.SecondRevisionId;
                                }
                                else
                                {
                                    nextValue = isLocal ? baselineWorkItemComparisonResult.SecondRevisionId : baselineWorkItemComparisonResult.SecondWorkItemUpdateId;
                                }   builder.Write(nextValue);
                            }

                            builder.InsertCell();
                            builder.CellFormat.Width = 50;
                            // Change Type uses the display labels, so NoChange is shown as 'No
                            // Change'.
                            builder.Write(this.GetStringFromComparisonStatusEnum(baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus));
                            builder.EndRow();
                        }
                    }
                }

                // Deleted comparison rows follow the regular rows inside the same table.
                if (this.baselineDeletedWorkItemComparision != null && this.baselineDeletedWorkItemComparision.Count > 0)
                {
                    for (int i = this.baselineDeletedWorkItemComparision.Count, j = 0; j < i; j++)
                    {
                        BaselineWorkItemComparisonResult baselineWorkItemInfo = this.baselineDeletedWorkItemComparision[j];
                        // Rows are written only when mWorkItemInfos has entries, although every
                        // cell value below comes from the comparison result itself.
                        if (this.mWorkItemInfos != null && this.mWorkItemInfos.Count > 0)
                        {
                            builder.InsertCell();
                            builder.CellFormat.Width = 30;
                            font.Color = Color.Blue;
                            builder.InsertHyperlink(baselineWorkItemInfo.FirstWorkItemId.ToString(), "WI" + baselineWorkItemInfo.FirstWorkItemId.ToString(), true);
                            font.Color = Color.Black;

                            builder.InsertCell();
                            builder.CellFormat.Width = 50;
                            builder.Write(baselineWorkItemInfo.FirstWorkItemType);

                            builder.InsertCell();
                            builder.CellFormat.Width = 170;
                            // Falls back to the second side's title when the first is null.
                            string titleToWrite = baselineWorkItemInfo.FirstWorkItemTitle;
                            if (baselineWorkItemInfo.FirstWorkItemTitle == null)
                            {
                                titleToWrite = baselineWorkItemInfo.SecondWorkItemTitle;
                            }

                            builder.Write(titleToWrite);

                            builder.InsertCell();
                            builder.CellFormat.Width = 30;
                            // These rows always show the stored revision ids; no update-id
                            // selection is applied.
                            builder.Write(baselineWorkItemInfo.FirstRevisionId);

                            builder.InsertCell();
                            builder.CellFormat.Width = 30;
                            builder.Write(baselineWorkItemInfo.SecondRevisionId);

                            builder.InsertCell();
                            // Only the Deleted status is red. The cell shows the raw enum name, so
                            // NoChange appears as 'NoChange' rather than the 'No Change' label
                            // used above.
                            if (baselineWorkItemInfo.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Deleted)
                            {
                                font.Color = Color.Red;
                            }

                            builder.CellFormat.Width = 50;
                            builder.Write(baselineWorkItemInfo.BaselineWorkItemComparisonStatus.ToString());
                            builder.EndRow();
                            // The colour is reset after EndRow so red does not carry into the next
                            // row or into text after the table.
                            font.Color = Color.Black;
                        }
                    }
                }

                // One EndTable closes both the regular rows and the deleted rows.
                builder.EndTable();
            }
        }

        /// <summary>
        /// Writes 'Work Item Level Difference' as list item 2 on a new page. It follows with one
        /// section per qualifying comparison result, then one heading per deleted comparison
        /// result. The section is skipped when there are no comparison results and
        /// mDeletedWorkItemIds is null or empty. Exceptions are logged here, and sections already
        /// written stay in place.
        /// </summary>
        private void GenerateWorkItemsDiffLevel(IPersistenceServer persistenceServer, DocumentBuilder builder, List list, string dateTimeFormat = null, double tzOffset = 0.0, bool isTimeStampShow = true)
        {
            try
            {
                DebugLogger.LogStart(nameof(ReportGenerator), nameof(GenerateWorkItemsDiffLevel));
                // Heading3 applies to the current paragraph, which carries the list reattached by
                // the caller, so the heading written below becomes numbered item 2.
                builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Heading3;
                Font font = builder.Font;
                var workItemCollections = this.ReportGenerationParametersProp.BaselineComparisonResultProp.BaselineWorkItemComparisonResultList;
                var totalWorkItems = workItemCollections.Count;
                // displayWorkItems holds the Change results, so countOfNochange is the number of
                // changed items and countOfSummarize is the number of all other results. For
                // example, 10 results with 3 changed give 3 and 7.
                var displayWorkItems = workItemCollections.FindAll(b => b.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Change);
                var countOfNochange = 0;
                var countOfSummarize = 0;

                if (displayWorkItems != null)
                {
                    countOfNochange = displayWorkItems.Count;
                }

                countOfSummarize = totalWorkItems - countOfNochange;

                // When there are no comparison results, the deleted-id list, not the deleted
                // comparison list, decides whether the section is written.
                if (totalWorkItems > 0 || (this.mDeletedWorkItemIds != null && this.mDeletedWorkItemIds.Count > 0))
                {
                    // The page break puts the work item sections on their own page after the
                    // details table.
                    builder.InsertBreak(BreakType.PageBreak);

                    font.Color = Color.FromArgb(54, 95, 145);
                    font.Bold = true;
                    builder.Writeln(WORK_ITEM_LEVEL_DIFFERENCE);

                    for (int i = 0; i < totalWorkItems; i++)
                    {
                        if (!this.ReportGenerationParametersProp.SummarizeReport && this.ReportGenerationParametersProp.ShowAllWorkItems && countOfNochange <= 0 && countOfSummarize == 0)
                        {
                            font.Bold = false;
                            builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Heading3;
                            builder.InsertBreak(BreakType.LineBreak);
                            builder.Write(DIFF_REPORT_NO_UPDATE_MSG);
                            break;
                        }

                        // Same inclusion rule as the rows of the details table: every result in
                        // summary or show-all mode, otherwise Change only.
                        if (this.ReportGenerationParametersProp.SummarizeReport || this.ReportGenerationParametersProp.ShowAllWorkItems || workItemCollections[i].BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Change)
                        {
                            this.GenerateWorkItemComparisonHtmlAspose(workItemCollections[i], persistenceServer, builder, list, dateTimeFormat, tzOffset, isTimeStampShow);
                        }
                    }

                    if (this.baselineDeletedWorkItemComparision != null && this.baselineDeletedWorkItemComparision.Count > 0)
                    {
                        // i holds the count taken when the loop starts; j walks the entries.
                        for (int i = this.baselineDeletedWorkItemComparision.Count, j = 0; j < i; j++)
                        {
                            BaselineWorkItemComparisonResult baselineWorkItemInfo = this.baselineDeletedWorkItemComparision[j];
                            if (this.mWorkItemInfos != null && this.mWorkItemInfos.Count > 0)
                            {
                                // Finds the stored info whose WorkItemId equals the comparison's
                                // FirstWorkItemId, skipping null items. When none matches, the
                                // heading method receives null and throws. The catch below logs
                                // that, and the section ends there.
                                WorkItemInfo workItemInfo = this.mWorkItemInfos.Find(item => item != null && item.WorkItemId == baselineWorkItemInfo.FirstWorkItemId);
                                this.GenerateDeletedWorkItemComparisonHeadingHtmlAspose(workItemInfo, builder, list, baselineWorkItemInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs and swallows the exception; sections already written stay in the document.
                DebugLogger.LogError(ex.InnerException ?? ex);
            }

            DebugLogger.LogEnd(nameof(ReportGenerator), nameof(GenerateWorkItemsDiffLevel));
        }

        /// <summary>
        /// Resolves the name, author, date and count shown in the front page's last row. With no
        /// second baseline it handles two compare types: Current gives 'Current Version' with the
        /// first baseline's count, and Query gives the query name with QueryCount. Both use '  -
        /// ' for author and date. Every other case reads SecondBaseline, which must then be
        /// non-null.
        /// </summary>
        private void SecondBaseLineInfo(ref string secondBaseline, ref string secondBaselineCreatedBy, ref string secondBaselineCreatedOn, ref string secondBaselineCount)
        {
            if (this.ReportGenerationParametersProp.BaselineComparisonResultProp.SecondBaseline == null)
            {
                // Both the setting and the enum member are turned into lowercase text before
                // comparing, so only the member names decide the match.
                if (string.Compare(this.ReportGenerationParametersProp.CompareType.ToString().ToLower(), CompareBaselineTypes.Current.ToString().ToLower(), StringComparison.CurrentCulture) == 0)
                {
                    secondBaseline = "Current Version";
                    secondBaselineCreatedBy = "  -   ";
                    secondBaselineCreatedOn = "  -   ";
                    // A comparison against the current version reuses the first baseline's item
                    // count.
                    secondBaselineCount = this.ReportGenerationParametersProp.BaselineComparisonResultProp.FirstBaseline.WorkItemInfos.Count.ToString();
                    return;
                }
            }

            if (this.ReportGenerationParametersProp.BaselineComparisonResultProp.SecondBaseline == null)
            {
                if (string.Compare(this.ReportGenerationParametersProp.CompareType.ToString().ToLower(), CompareBaselineTypes.Query.ToString().ToLower(), StringComparison.CurrentCulture) == 0)
                {
                    secondBaseline = this.ReportGenerationParametersProp.QueryName;
                    secondBaselineCreatedBy = "  -   ";
                    secondBaselineCreatedOn = "  -   ";
                    secondBaselineCount = this.ReportGenerationParametersProp.BaselineComparisonResultProp.QueryCount.ToString();
                    return;
                }
            }

            // Same label decoding as the first baseline; for example, 'Release%201.xml' becomes
            // 'Release 1'. The created date is returned raw and formatted by the caller.
            secondBaseline = HttpUtility.UrlDecode(System.IO.Path.GetFileNameWithoutExtension(this.ReportGenerationParametersProp.SecondBaselineLabel));
            secondBaselineCreatedBy = this.ReportGenerationParametersProp.BaselineComparisonResultProp.SecondBaseline.Properties.CreatedBy;
            secondBaselineCreatedOn = this.ReportGenerationParametersProp.BaselineComparisonResultProp.SecondBaseline.Properties.CreatedDate;
            secondBaselineCount = this.ReportGenerationParametersProp.BaselineComparisonResultProp.SecondBaseline.WorkItemInfos.Count.ToString();
        }

        /// <summary>
        /// Writes one work item's numbered heading and, unless the status is Deleted, its sections
        /// in a fixed order: title, description, properties, test case steps, parameter values,
        /// links and attachments. isSame is computed once here and tells every section whether both
        /// sides hold the same version.
        /// </summary>
        private void GenerateWorkItemComparisonHtmlAspose(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, IPersistenceServer persistenceServer, DocumentBuilder builder, List list, string dateTimeFormat = null, double tzOffset = 0.0, bool isTimeStampShow = true)
        {
            bool isUpdateIdWork = false;
            // isSame first compares the revision ids as strings. When update ids exist, the update
            // id comparison replaces it. For example, revisions '5' and '5' with update ids '12'
            // and '14' give false.
            bool isSame = string.Compare(baselineWorkItemComparisonResult.FirstRevisionId, baselineWorkItemComparisonResult.SecondRevisionId, StringComparison.CurrentCulture) == 0;

            isUpdateIdWork = baselineWorkItemComparisonResult.IsWorkItemUpdateIdExists;

            if (isUpdateIdWork)
            {
                isSame = string.Compare(baselineWorkItemComparisonResult.FirstWorkItemUpdateId, baselineWorkItemComparisonResult.SecondWorkItemUpdateId, StringComparison.CurrentCulture) == 0;
            }

            // Attaches the shared list and indents the paragraph one list level, so the heading is
            // numbered under 'Work Item Level Difference'.
            builder.CurrentParagraph.ListFormat.List = list;
            builder.ListFormat.ListLevel.Alignment = ListLevelAlignment.Left;
            builder.ListFormat.ListIndent();

            builder.ListFormat.ListLevel.NumberStyle = NumberStyle.Arabic;
            // In Aspose number formats, characters 0 and 1 are placeholders for the numbers of
            // list levels 0 and 1. Headings therefore read 2.1, 2.2 and so on under item 2.
            builder.ListFormat.ListLevel.NumberFormat = Convert.ToChar(0).ToString() + "." + Convert.ToChar(1).ToString();
            builder.ListFormat.ListLevel.NumberPosition = 0;
            builder.ListFormat.ListLevel.TextPosition = 2;
            builder.ListFormat.ListLevel.TrailingCharacter = ListTrailingCharacter.Space;
            builder.ListFormat.ListLevel.NumberPosition = 0;
            this.GenerateWorkItemComparisonHeadingHtmlAspose(baselineWorkItemComparisonResult, isSame, builder, isUpdateIdWork);
            // Numbering is removed from the paragraph after the heading, so the section text is
            // not numbered.
            builder.CurrentParagraph.ListFormat.RemoveNumbers();

            // Deleted items get only a heading; their fields are not written.
            if (baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus != WorkItemComparisonResultEnum.Deleted)
            {
                // Each section sets the font colour and weight it needs, because the previous one
                // may leave red, bold or strike-through formatting on builder.Font.
                this.GenerateWorkItemTitleComparisonHtmlAspose(baselineWorkItemComparisonResult, isSame, builder);

                this.GenerateWorkItemDescriptionComparisonHtmlAspose(baselineWorkItemComparisonResult, isSame, persistenceServer, builder);

                this.GenerateWorkItemPropertiesComparisonHtmlAspose(baselineWorkItemComparisonResult, isSame, builder);

                this.GenerateWorkItemTestCaseStepsComparisonHtmlAspose(baselineWorkItemComparisonResult, isSame, builder);

                this.GenerateWorkItemTestCaseParameterComparisonHtmlAspose(baselineWorkItemComparisonResult, isSame, builder);

                this.GenerateWorkItemLinksComparisonHtmlAspose(baselineWorkItemComparisonResult, isSame, builder);

                // Attachments receive the date settings because they format attachment dates.
                this.GenerateWorkItemAttachmentsComparisonHtmlAspose(baselineWorkItemComparisonResult, isSame, builder, dateTimeFormat, tzOffset, isTimeStampShow);
            }
        }

        /// <summary>
        /// Generates the HTML output of work item comparison heading
        /// </summary>
        /// <param name="baselineWorkItemComparisonResult"></param>
        /// <param name="paraNum"></param>
        /// <returns></returns>
        private void GenerateWorkItemComparisonHeadingHtmlAspose(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, bool isSame, DocumentBuilder builder, bool updateIdWork)
        {
            // Writes the heading inside a bookmark named 'WI' plus FirstWorkItemId, the target of
            // the details table's ID links. The text begins with '. ' after the list number and
            // says 'Version' with update ids, 'Revision' otherwise. Added items name the first
            // baseline, and Removed items name the query or the second baseline. Other statuses
            // show one value, adding '(No Change Found)' unless the status is Change, or show
            // 'Comparison between' both values when they differ.
            Font font = builder.Font;
            font.Size = 11;

            font.Italic = false;
            // Blue bold 11 point, italic off, with Heading4 style for the heading paragraph.
            font.Color = Color.FromArgb(29, 95, 145);
            font.Bold = true;

            builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Heading4;
            builder.StartBookmark("WI" + baselineWorkItemComparisonResult.FirstWorkItemId.ToString());

            if (baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Added)
            {
                if (updateIdWork)
                {
                    // For example, Bug 42 with update id 7 added in 'Baseline%20A.xml' reads '.
                    // Bug 42: Version 7 (Added in Baseline: Baseline A)'.
                    builder.Writeln(". " + baselineWorkItemComparisonResult.FirstWorkItemType + " " + baselineWorkItemComparisonResult.FirstWorkItemId.ToString() + ": Version " + baselineWorkItemComparisonResult.FirstWorkItemUpdateId + " (Added in Baseline: " + System.IO.Path.GetFileNameWithoutExtension(HttpUtility.UrlDecode(this.ReportGenerationParametersProp.FirstBaselineLabel)) + ")");
                }
                else
                {
                    builder.Writeln(". " + baselineWorkItemComparisonResult.FirstWorkItemType + " " + baselineWorkItemComparisonResult.FirstWorkItemId.ToString() + ": Revision " + baselineWorkItemComparisonResult.FirstRevisionId + " (Added in Baseline: " + System.IO.Path.GetFileNameWithoutExtension(HttpUtility.UrlDecode(this.ReportGenerationParametersProp.FirstBaselineLabel)) + ")");
                }
            }
            else if (baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Removed)
            {
                if (updateIdWork)
                {
                    // For Query comparisons the query name is URL-decoded but keeps any extension.
                    if (string.Compare(this.ReportGenerationParametersProp.CompareType.ToString().ToLower(), CompareBaselineTypes.Query.ToString().ToLower(), StringComparison.CurrentCulture) == 0)
                    {
                        builder.Writeln(". " + baselineWorkItemComparisonResult.FirstWorkItemType + " " + baselineWorkItemComparisonResult.FirstWorkItemId.ToString() + ": Version " + baselineWorkItemComparisonResult.FirstWorkItemUpdateId + " (Removed from Query: " + HttpUtility.UrlDecode(this.ReportGenerationParametersProp.QueryName) + ")");
                    }
                    else
                    {
                        builder.Writeln(". " + baselineWorkItemComparisonResult.FirstWorkItemType + " " + baselineWorkItemComparisonResult.FirstWorkItemId.ToString() + ": Version " + baselineWorkItemComparisonResult.FirstWorkItemUpdateId + " (Removed from Baseline: " + System.IO.Path.GetFileNameWithoutExtension(HttpUtility.UrlDecode(this.ReportGenerationParametersProp.SecondBaselineLabel)) + ")");
                    }
                }
                else
                {
                    if (string.Compare(this.ReportGenerationParametersProp.CompareType.ToString().ToLower(), CompareBaselineTypes.Query.ToString().ToLower(), StringComparison.CurrentCulture) == 0)
                    {
                        builder.Writeln(". " + baselineWorkItemComparisonResult.FirstWorkItemType + " " + baselineWorkItemComparisonResult.FirstWorkItemId.ToString() + ": Revision " + baselineWorkItemComparisonResult.FirstRevisionId + " (Removed from Query: " + HttpUtility.UrlDecode(this.ReportGenerationParametersProp.QueryName) + ")");
                    }
                    else
                    {
                        builder.Writeln(". " + baselineWorkItemComparisonResult.FirstWorkItemType + " " + baselineWorkItemComparisonResult.FirstWorkItemId.ToString() + ": Revision " + baselineWorkItemComparisonResult.FirstRevisionId + " (Removed from Baseline: " + System.IO.Path.GetFileNameWithoutExtension(HttpUtility.UrlDecode(this.ReportGenerationParametersProp.SecondBaselineLabel)) + ")");
                    }
                }
            }
            else if (updateIdWork)
            {
                // When the sides are the same, status Change writes the plain version, and any
                // other status adds '(No Change Found)'.
                if (isSame)
                {
                    if (baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Change)
                    {
                        builder.Writeln(". " + baselineWorkItemComparisonResult.FirstWorkItemType + " " + baselineWorkItemComparisonResult.FirstWorkItemId.ToString() + ": Version " + baselineWorkItemComparisonResult.FirstWorkItemUpdateId);
                    }
                    else
                    {
                        builder.Writeln(". " + baselineWorkItemComparisonResult.FirstWorkItemType + " " + baselineWorkItemComparisonResult.FirstWorkItemId.ToString() + ": Version " + baselineWorkItemComparisonResult.FirstWorkItemUpdateId + " (No Change Found)");
                    }
                }
                else
                {
                    // When the sides differ the text reads, for example, '. Task 9: Comparison
                    // between version 3 and 5'.
                    builder.Writeln(". " + baselineWorkItemComparisonResult.FirstWorkItemType + " " + baselineWorkItemComparisonResult.FirstWorkItemId.ToString() + ": Comparison between version " + baselineWorkItemComparisonResult.FirstWorkItemUpdateId + " and " + baselineWorkItemComparisonResult.SecondWorkItemUpdateId);
                }
            }
            else
            {
                if (isSame)
                {
                    if (baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Change)
                    {
                        builder.Writeln(". " + baselineWorkItemComparisonResult.FirstWorkItemType + " " + baselineWorkItemComparisonResult.FirstWorkItemId.ToString() + ": Revision " + baselineWorkItemComparisonResult.FirstRevisionId);
                    }
                    else
                    {
                        builder.Writeln(". " + baselineWorkItemComparisonResult.FirstWorkItemType + " " + baselineWorkItemComparisonResult.FirstWorkItemId.ToString() + ": Revision " + baselineWorkItemComparisonResult.FirstRevisionId + " (No Change Found)");
                    }
                }
                else
                {
                    builder.Writeln(". " + baselineWorkItemComparisonResult.FirstWorkItemType + " " + baselineWorkItemComparisonResult.FirstWorkItemId.ToString() + ": Comparison between revision " + baselineWorkItemComparisonResult.FirstRevisionId + " and " + baselineWorkItemComparisonResult.SecondRevisionId);
                }
            }

            // Ends the bookmark after the heading paragraph, so the bookmark spans the heading
            // text.
            builder.EndBookmark("WI" + baselineWorkItemComparisonResult.FirstWorkItemId.ToString());
        }

        /// <summary>
        /// Generates the HTML output of title field comparison
        /// </summary>
        /// <param name="baselineWorkItemComparisonResult"></param>
        /// <param name="paraNum"></param>
        /// <returns></returns>
        private void GenerateWorkItemTitleComparisonHtmlAspose(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, bool isSame, DocumentBuilder builder)
        {
            // Writes 'Title:' in bold, then the title. When the versions are the same or the title
            // field is unchanged, the first title is written plain. Otherwise the old title is red
            // and struck through, followed by the second value in red without strike-through. The
            // red stays on the builder until the description section resets it.
            Font font = builder.Font;
            font.Bold = true;
            font.Italic = false;
            font.Color = Color.Black;
            // Normal style replaces the Heading4 used by the heading paragraph.
            builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Normal;
            if (isSame)
            {
                builder.Write("Title: ");
                font.Bold = false;
                builder.Writeln(baselineWorkItemComparisonResult.FirstWorkItemTitle);
                return;
            }

            if (baselineWorkItemComparisonResult.BasicComparisonResult.TitleFieldComparisonResult.FieldComparisonStatus == ComparisonResultEnum.None)
            {
                builder.Write("Title: ");
                font.Bold = false;
                builder.Writeln(baselineWorkItemComparisonResult.FirstWorkItemTitle);
                return;
            }

            builder.Write("Title: ");
            font.Bold = false;
            font.Color = Color.Red;
            font.StrikeThrough = true;
            builder.Write(baselineWorkItemComparisonResult.FirstWorkItemTitle);

            font.StrikeThrough = false;
            // FieldSecondValue is converted with ToString, so it must be non-null when the title
            // changed.
            builder.Writeln(baselineWorkItemComparisonResult.BasicComparisonResult.TitleFieldComparisonResult.FieldSecondValue.ToString());
        }

        /// <summary>
        /// Generates the HTML output of description field comparison
        /// </summary>
        /// <param name="baselineWorkItemComparisonResult"></param>
        /// <param name="paraNum"></param>
        /// <returns></returns>
        private void GenerateWorkItemDescriptionComparisonHtmlAspose(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, bool isSame, IPersistenceServer persistenceServer, DocumentBuilder builder)
        {
            // Writes the description as HTML through InsertHtml. An unchanged description is
            // written only outside summary mode, with '[No description]' when empty. A changed one
            // is always written, using FieldFirstValue. In summary mode with an unchanged
            // description the value stays empty: an empty HTML string is inserted and the trailing
            // breaks are still added.
            string value = string.Empty;
            Font font = builder.Font;
            font.Color = Color.Black;

            // If description value is null
            if (baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult == null)
            {
                return;
            }

            // If Description field value is same
            if (isSame)
            {
                // Summary mode leaves out an unchanged description entirely, label included.
                if (!this.ReportGenerationParametersProp.SummarizeReport)
                {
                    font.Bold = true;
                    builder.Write(DESCRIPTION);
                    this.InsertLineBreak(1, builder);

                    font.Bold = false;
                    value = string.IsNullOrEmpty(baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldFirstValue.ToString()) ? this.NO_DESCRIPTION : baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldFirstValue.ToString();
                }
            }
            else if (baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldComparisonStatus == ComparisonResultEnum.None)
            {
                if (!this.ReportGenerationParametersProp.SummarizeReport)
                {
                    font.Bold = true;
                    builder.Write(DESCRIPTION);
                    font.Bold = false;
                    this.InsertLineBreak(1, builder);

                    value = string.IsNullOrEmpty(baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldFirstValue.ToString()) ? this.NO_DESCRIPTION : baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldFirstValue.ToString();
                }
            }
            else
            {
                // Changed descriptions are written in both modes, without the placeholder
                // substitution.
                builder.Write(DESCRIPTION);
                this.InsertLineBreak(1, builder);
                value = baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldFirstValue.ToString();
            }

            // Finds every img tag in the value. Each one that does not carry inline base64 data is
            // downloaded, and the value is rewritten to point at a local file, or at a resized
            // copy when the image exceeds 250 by 250 pixels.
            var match = System.Text.RegularExpressions.Regex.Matches(value, "(<img\\/?[^>]+>)", RegexOptions.IgnoreCase);
            for (int dImgindex = 0; dImgindex < match.Count; dImgindex++)
            {
                var dSingleImgMatch = match[dImgindex];
                string singleUrl = dSingleImgMatch.ToString();
                // Tags whose source is embedded data:image base64 content are left untouched and
                // not downloaded.
                if (!singleUrl.Contains("data:image/jpg;base64,"))
                {
                    if (!(singleUrl.Contains("data:image/") && singleUrl.Contains(";base64,")))
                    {
                        // ImageCount is incremented before the download because GetImageFromUrl
                        // puts it in the temp file name. For example, the third image in a report,
                        // on work item 42, is saved as dummyimage-42-3.png.
                        this.ReportGenerationParametersProp.ImageCount = this.ReportGenerationParametersProp.ImageCount + 1;
                        // Captures the src value between quotes of either kind; a src of 'pic.png'
                        // yields pic.png, and a tag without a quoted src yields an empty url.
                        var url = System.Text.RegularExpressions.Regex.Match(singleUrl, "<img.+?src=[\"'](.+?)[\"'].*?>", RegexOptions.IgnoreCase).Groups[1].Value;
                        string tempLocation = this.GetImageFromUrl(url, baselineWorkItemComparisonResult.FirstWorkItemId, persistenceServer);
                        // A new random temp file name is drawn for every image, even when no
                        // resize follows.
                        var imgDestPath = this.GetScaledImageName();
                        if (string.IsNullOrEmpty(tempLocation))
                        {
                            // An empty result means the URL was not HTTP or HTTPS or could not be
                            // parsed. The whole img tag is replaced with nothing, so the image is
                            // dropped from the description.
                            value = value.Replace(singleUrl, tempLocation);
                        }
                        else
                        {
                            // Defaults for the size outputs; ResizeImage overwrites both when it
                            // runs.
                            var scaledWidth = MAXIMUM_IMAGE_WIDTH;
                            var scaledHeight = MAXIMUM_IMAGE_HEIGHT;

                            try
                            {
                                // Opens the downloaded file read-only. If nothing was written
                                // there, the open throws and the catch below still points the URL
                                // at the temp path.
                                using (FileStream lFileStream = new FileStream(tempLocation, FileMode.Open, FileAccess.Read))
                                {
                                    using (var image = Image.FromStream(lFileStream))
                                    {
                                        int width = image.Width;
                                        int height = image.Height;
                                        // Resizes when either side exceeds 250 pixels. For
                                        // example, 1000 by 500 scales by 0.25 to 250 by 125, and
                                        // the tag is given that explicit size.
                                        if (image.Width > MAXIMUM_IMAGE_WIDTH || image.Height > MAXIMUM_IMAGE_HEIGHT)
                                        {
                                            ResizeImage(image, tempLocation, imgDestPath, MAXIMUM_IMAGE_WIDTH, MAXIMUM_IMAGE_HEIGHT, true, false, ref scaledWidth, ref scaledHeight);

                                            if (!string.IsNullOrEmpty(url))
                                            {
                                                // Replace rewrites every occurrence of the URL in
                                                // the value, not only this tag.
                                                value = value.Replace(url, imgDestPath);
                                            }

                                            // Runs after the src rewrite. It replaces the
                                            // dImgindex-th img tag with one carrying the scaled
                                            // width, the scaled height and the resized file as its
                                            // source.
                                            this.UpdateImageProperties(ref value, dImgindex, scaledWidth, scaledHeight, imgDestPath);
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(url))
                                            {
                                                // Images within the limits keep their size and only
                                                // point at the downloaded file.
                                                value = value.Replace(url, tempLocation);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // After logging, the URL is still pointed at the temp path, so the
                                // document refers to the local copy even though it could not be
                                // read as an image.
                                DebugLogger.LogError(ex.InnerException ?? ex);
                                if (!string.IsNullOrEmpty(url))
                                {
                                    value = value.Replace(url, tempLocation);
                                }
                            }
                        }
                    }
                }
            }

            // Turns both '<br>' and '</br>' into '<br/>' before insertion.
            value = value.Replace("<br>", "<br/>");
            value = value.Replace("</br>", "<br/>");
            // BalCommonUtility strips ins and del tags from the HTML before it goes into the
            // document.
            builder.InsertHtml(BalCommonUtility.RemoveInsDeleteTagsFromHtml(value));
            // Clears paragraph formatting and cell shading on the builder after the HTML insert,
            // so later sections start from default paragraph formatting.
            builder.ParagraphFormat.ClearFormatting();
            builder.CellFormat.Shading.ClearFormatting();
            this.InsertLineBreak(1, builder);
        }

        /// <summary>
        /// Generates the HTML output of property field comparison
        /// </summary>
        /// <param name="baselineWorkItemComparisonResult"></param>
        /// <param name="paraNum"></param>
        /// <returns></returns>
        private void GenerateWorkItemPropertiesComparisonHtmlAspose(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, bool isSame, DocumentBuilder builder)
        {
            // Lists the work item's fields other than title, id, history, description and test
            // steps, each as 'Name: value'. In summary mode the block is skipped unless at least
            // one of these fields has a status other than None or NotApplicable; when the block is
            // written, every field is listed. Changed values show the old value red and struck
            // through, then the new value in red.
            Font font = builder.Font;

            if (baselineWorkItemComparisonResult.FieldComparisonResultList == null)
            {
                return;
            }

            FieldComparisonResultCollection fieldComparisonResultCollection = baselineWorkItemComparisonResult.FieldComparisonResultList;

            if (fieldComparisonResultCollection == null)
            {
                return;
            }

            int count = fieldComparisonResultCollection.Count;

            // if summarize is true then check if the work item have any fields updated

            if (this.ReportGenerationParametersProp.SummarizeReport)
            {
                // The same five reference names are skipped in the loop below. Title, description
                // and steps have their own sections, and id and history are not shown.
                var fieldListToBeChecked = fieldComparisonResultCollection.FindAll(f => f.FieldComparisonStatus != ComparisonResultEnum.None && f.FieldComparisonStatus != ComparisonResultEnum.NotApplicable && (f.FieldReferenceName != "System.Title" && f.FieldReferenceName != "System.Id" && f.FieldReferenceName != "System.History" && f.FieldReferenceName != "System.Description" && f.FieldReferenceName != "Microsoft.VSTS.TCM.Steps"));

                if (fieldListToBeChecked.Count <= 0)
                {
                    return;
                }
            }

            // Bold black block label; each field name is bold and each value normal weight.
            font.Bold = true;
            font.Color = Color.Black;
            builder.Writeln(WORK_ITEM_DIFF_PROPERTIES);

            font.Bold = false;

            // Walks every field, skipping nulls and the five excluded names. Unchanged fields are
            // listed too, in summary mode as well.
            for (int i = 0; i < count; i++)
            {
                FieldComparisonResult fieldComparisonResult = fieldComparisonResultCollection[i];
                if (fieldComparisonResult != null)
                {
                    if (fieldComparisonResult.FieldReferenceName == "System.Title" ||
                        fieldComparisonResult.FieldReferenceName == "System.Id" ||
                        fieldComparisonResult.FieldReferenceName == "System.History" ||
                        fieldComparisonResult.FieldReferenceName == "System.Description" ||
                        fieldComparisonResult.FieldReferenceName == "Microsoft.VSTS.TCM.Steps")
                    {
                        continue;
                    }

                    font.Bold = true;
                    font.Color = Color.Black;

                    builder.Write(fieldComparisonResult.FieldName + ": ");

                    // If field values are equal
                    if (fieldComparisonResult.FieldComparisonStatus == ComparisonResultEnum.None)
                    {
                        // A value counts as present only when it is non-null and not blank after
                        // trimming. An unchanged blank value gets just a paragraph break, so the
                        // next field starts a new line.
                        if (fieldComparisonResult.FieldFirstValue != null && !string.IsNullOrEmpty(fieldComparisonResult.FieldFirstValue.ToString().Trim()))
                        {
                            font.Bold = false;

                            // Fields of type 'Html', matched case-sensitively, go through
                            // InsertHtml so their markup renders. All others are written as text
                            // with a leading space.
                            if (string.Compare(fieldComparisonResult.FieldType, "Html", StringComparison.InvariantCulture) == 0)
                            {
                                builder.InsertHtml(fieldComparisonResult.FieldFirstValue.ToString());
                            }
                            else
                            {
                                builder.Writeln(" " + fieldComparisonResult.FieldFirstValue?.ToString());
                            }
                        }
                        else
                        {
                            builder.InsertBreak(BreakType.ParagraphBreak);
                        }
                    }
                    else
                    {
                        // canInsertNewLine stays true only when both sides are blank. Then a
                        // paragraph break ends the field line, since nothing was written for
                        // either side.
                        bool canInsertNewLine = true;
                        if (fieldComparisonResult.FieldFirstValue != null && !string.IsNullOrEmpty(fieldComparisonResult.FieldFirstValue.ToString().Trim()))
                        {
                            canInsertNewLine = false;
                            font.Color = Color.Red;
                            font.Bold = false;
                            font.StrikeThrough = true;
                            if (string.Compare(fieldComparisonResult.FieldType, "Html", StringComparison.InvariantCulture) == 0)
                            {
                                // For HTML fields the red strike-through is carried by span and s
                                // tags around the value, and the value is inserted as HTML without
                                // escaping.
                                string htmlStyleString = @"<span style='color: red'><s>@TextValue</s></span>";
                                htmlStyleString = htmlStyleString.Replace("@TextValue", fieldComparisonResult.FieldFirstValue.ToString());
                                builder.InsertHtml(htmlStyleString);
                            }
                            else
                            {
                                builder.Writeln(" " + (fieldComparisonResult.FieldFirstValue)?.ToString());
                            }
                        }

                        // Strike-through is cleared before the new value, so only the old value is
                        // struck.
                        font.StrikeThrough = false;

                        if (fieldComparisonResult.FieldSecondValue != null && !string.IsNullOrEmpty(fieldComparisonResult.FieldSecondValue.ToString().Trim()))
                        {
                            canInsertNewLine = false;
                            font.Color = Color.Red;
                            font.Bold = false;

                            if (string.Compare(fieldComparisonResult.FieldType, "Html", StringComparison.InvariantCulture) == 0)
                            {
                                string htmlStyleString = @"<span style='color: red'>@TextValue</span>";
                                htmlStyleString = htmlStyleString.Replace("@TextValue", fieldComparisonResult.FieldSecondValue.ToString());
                                builder.InsertHtml(htmlStyleString);
                            }
                            else
                            {
                                builder.Writeln(" " + (fieldComparisonResult.FieldSecondValue)?.ToString());
                            }
                        }

                        if (canInsertNewLine)
                        {
                            builder.InsertBreak(BreakType.ParagraphBreak);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Generates the HTML output of testcase steps field comparison
        /// </summary>
        /// <param name="baselineWorkItemComparisonResult"></param>
        /// <param name="paraNum"></param>
        private void GenerateWorkItemTestCaseStepsComparisonHtmlAspose(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, bool isSame, DocumentBuilder builder)
        {
            // Converts both stored steps values to table HTML and saves them in the comparison
            // object's FieldFirstFinalValue and FieldSecondFinalValue, then writes them. Same or
            // unchanged steps appear only outside summary mode, using the first value or '[No
            // testcase steps]'. Changed steps always appear as an HTML diff of the two converted
            // values inside a borderless one-cell table. Nothing is written when there is no steps
            // comparison.
            Font font = builder.Font;
            font.Color = Color.Black;

            if (baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult != null)
            {
                // Both conversions run before any branch and overwrite the FinalValue properties
                // on the shared comparison object. GenerateWorkItemTestCaseStepsComparisonHtml
                // makes the same assignments.
                baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstFinalValue = MakeTestCaseFieldValuesCompatibleHtml(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstValue);
                baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldSecondFinalValue = MakeTestCaseFieldValuesCompatibleHtml(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldSecondValue);

                // If Testcase steps field values are equal
                if (isSame)
                {
                    // Summary mode writes no steps block when the versions are the same.
                    if (!this.ReportGenerationParametersProp.SummarizeReport)
                    {
                        font.Bold = true;
                        builder.Write(WORK_ITEM_DIFF_STEPS);
                        font.Bold = false;

                        if (string.IsNullOrEmpty(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstFinalValue.ToString()))
                        {
                            builder.Write(this.NO_TESTCASE_STEPS);
                        }
                        else
                        {
                            builder.InsertHtml(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstFinalValue.ToString());
                            this.InsertLineBreak(1, builder);
                        }
                    }
                }
                else if (baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldComparisonStatus == ComparisonResultEnum.None)
                {
                    if (!this.ReportGenerationParametersProp.SummarizeReport)
                    {
                        font.Bold = true;
                        builder.Write(WORK_ITEM_DIFF_STEPS);
                        font.Bold = false;

                        this.InsertLineBreak(1, builder);
                        if (string.IsNullOrEmpty(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstFinalValue.ToString()))
                        {
                            builder.Write(this.NO_TESTCASE_STEPS);
                        }
                        else
                        {
                            builder.InsertHtml(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstFinalValue.ToString());
                            this.InsertLineBreak(1, builder);
                        }
                    }
                }
                else
                {
                    font.Bold = true;
                    builder.Write(WORK_ITEM_DIFF_STEPS);
                    font.Bold = false;

                    // GetHtmlDiff receives the two converted tables. Its del and ins tags are then
                    // turned into strike and span, and its table style is normalised, before the
                    // result is inserted.
                    object stepsDifference = BalCommonUtility.GetHtmlDiff(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstFinalValue.ToString(), baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldSecondFinalValue.ToString());
                    stepsDifference = this.MakeTestCaseParameterValuesCompatibleHtml(stepsDifference);

                    // The diff goes into the single cell of a table whose four borders are set to
                    // None.
                    builder.StartTable();
                    builder.CellFormat.Borders.Right.LineStyle = LineStyle.None;
                    builder.CellFormat.Borders.Left.LineStyle = LineStyle.None;
                    builder.CellFormat.Borders.Bottom.LineStyle = LineStyle.None;
                    builder.CellFormat.Borders.Top.LineStyle = LineStyle.None;
                    builder.InsertCell();
                    builder.InsertHtml(stepsDifference.ToString());
                    builder.EndRow();
                    builder.EndTable();

                    this.InsertLineBreak(1, builder);
                }
            }
        }

        /// <summary>
        /// Generates the HTML output of testcase parameter field comparison
        /// </summary>
        /// <param name="baselineWorkItemComparisonResult"></param>
        /// <param name="paraNum"></param>
        private void GenerateWorkItemTestCaseParameterComparisonHtmlAspose(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, bool isSame, DocumentBuilder builder)
        {
            // Converts only the second parameter value and writes it. When the versions are the
            // same or the field is unchanged, it is written only outside summary mode, with '[No
            // testcase parameter Values]' for an empty value. When changed, it is always written,
            // inside a borderless one-cell table. The first value is never written.
            Font font = builder.Font;
            font.Color = Color.Black;

            // No block at all when there is no parameter comparison.
            if (baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseParameterFieldComparisonResult != null)
            {
                // The conversion turns del into strike and ins into span, so diff markup in the
                // second value renders as struck-through or plain text.
                baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseParameterFieldComparisonResult.FieldSecondFinalValue = MakeTestCaseParameterValuesCompatibleHtml(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseParameterFieldComparisonResult.FieldSecondValue);

                // If Testcase parameter field values are equal
                if (isSame)
                {
                    if (!this.ReportGenerationParametersProp.SummarizeReport)
                    {
                        font.Bold = true;
                        builder.Write(WORK_ITEM_DIFF_PARAMETER);
                        font.Bold = false;

                        if (string.IsNullOrEmpty(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseParameterFieldComparisonResult.FieldSecondFinalValue.ToString()))
                        {
                            builder.Write(this.NO_TESTCASE_PARAMETER);
                            this.InsertLineBreak(1, builder);
                        }
                        else
                        {
                            builder.InsertHtml(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseParameterFieldComparisonResult.FieldSecondFinalValue.ToString());
                            this.InsertLineBreak(1, builder);
                        }
                    }
                }
                else if (baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseParameterFieldComparisonResult.FieldComparisonStatus == ComparisonResultEnum.None)
                {
                    if (!this.ReportGenerationParametersProp.SummarizeReport)
                    {
                        font.Bold = true;
                        builder.Write(WORK_ITEM_DIFF_PARAMETER);
                        font.Bold = false;

                        this.InsertLineBreak(1, builder);
                        if (string.IsNullOrEmpty(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseParameterFieldComparisonResult.FieldSecondFinalValue.ToString()))
                        {
                            builder.Write(this.NO_TESTCASE_PARAMETER);
                            this.InsertLineBreak(1, builder);
                        }
                        else
                        {
                            builder.InsertHtml(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseParameterFieldComparisonResult.FieldSecondFinalValue.ToString());
                            this.InsertLineBreak(1, builder);
                        }
                    }
                }
                else
                {
                    font.Bold = true;
                    builder.Write(WORK_ITEM_DIFF_PARAMETER);
                    font.Bold = false;

                    builder.StartTable();
                    builder.CellFormat.Borders.Right.LineStyle = LineStyle.None;
                    builder.CellFormat.Borders.Left.LineStyle = LineStyle.None;
                    builder.CellFormat.Borders.Bottom.LineStyle = LineStyle.None;
                    builder.CellFormat.Borders.Top.LineStyle = LineStyle.None;
                    builder.InsertCell();
                    builder.InsertHtml(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseParameterFieldComparisonResult.FieldSecondFinalValue.ToString());
                    builder.EndRow();
                    builder.EndTable();
                    this.InsertLineBreak(1, builder);
                }
            }
        }

        /// <summary>
        /// Generates the HTML output of links
        /// </summary>
        /// <param name="baselineWorkItemComparisonResult"></param>
        /// <param name="paraNum"></param>
        private void GenerateWorkItemLinksComparisonHtmlAspose(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, bool isSame, DocumentBuilder builder)
        {
            // Writes 'All Links:' and a four-column table of link type, target id, target type and
            // target title. In summary mode only links whose status is not None are listed, and
            // the block is skipped when none remain. Otherwise every link is listed, or '[No
            // links]' when there are none. Added links are blue when the versions are the same and
            // red otherwise; deleted links use the same colours and are struck through.
            Font font = builder.Font;
            LinkComparisonResultCollection linkComparisonResultCollection = null;

            // If summarize is true, then check if the work item have any links new or deleted
            if (this.ReportGenerationParametersProp.SummarizeReport)
            {
                // The filter reads the list's Count, so in summary mode a null
                // LinkComparisonResultList throws here instead of reaching the null check below.
                linkComparisonResultCollection = this.GetSummarizeLinksComparisonResultList(baselineWorkItemComparisonResult.LinkComparisonResultList);
            }
            else
            {
                linkComparisonResultCollection = baselineWorkItemComparisonResult.LinkComparisonResultList;
            }

            if (linkComparisonResultCollection == null)
            {
                return;
            }

            int count = linkComparisonResultCollection.Count;

            // if summarize is true and no link change is found then skip to list all links
            if (this.ReportGenerationParametersProp.SummarizeReport && count <= 0)
            {
                return;
            }

            // The label is bold, and the header cells stay bold until the loop turns bold off for
            // each data row.
            font.Bold = true;
            builder.Write("All Links: ");
            if (count > 0)
            {
                builder.StartTable();
                builder.CellFormat.Borders.Color = Color.FromArgb(79, 129, 189);
                // Blue 1-point borders with left and right turned off, leaving only horizontal
                // rules between rows.
                builder.CellFormat.Borders.LineWidth = 1;

                builder.CellFormat.Borders.Right.LineStyle = LineStyle.None;
                builder.CellFormat.Borders.Left.LineStyle = LineStyle.None;

                builder.InsertCell();
                builder.ParagraphFormat.Alignment = ParagraphAlignment.Left;
                builder.Write("Link Type");
                builder.CellFormat.Width = 50;

                builder.InsertCell();
                builder.Write("WI ID");
                builder.CellFormat.Width = 50;

                builder.InsertCell();
                builder.Write("WI Type");
                builder.CellFormat.Width = 60;

                builder.InsertCell();
                builder.Write("Title");
                builder.CellFormat.Width = 250;

                builder.EndRow();

                for (int i = 0; i < count; i++)
                {
                    font.Bold = false;

                    LinkComparisonResult linkComparisonResult = linkComparisonResultCollection[i];
                    if (linkComparisonResult != null)
                    {
                        // Colour and strike-through are reset for every row, so each row starts
                        // black and unstruck before its status is applied.
                        Color valueColor = Color.Black;
                        bool canStrikeThrough = false;
                        font.StrikeThrough = false;
                        font.Bold = false;

                        if (linkComparisonResult.LinkComparisonStatus == LinkComparisonResultEnum.Added)
                        {
                            valueColor = isSame ? Color.Blue : Color.Red;
                        }

                        if (linkComparisonResult.LinkComparisonStatus == LinkComparisonResultEnum.Deleted)
                        {
                            valueColor = isSame ? Color.Blue : Color.Red;
                            canStrikeThrough = true;
                        }

                        font.Color = valueColor;
                        if (canStrikeThrough)
                        {
                            font.StrikeThrough = true;
                        }

                        builder.InsertCell();
                        builder.Write(linkComparisonResult.LinkTypeName);
                        builder.CellFormat.Width = 50;

                        builder.InsertCell();
                        builder.Write(linkComparisonResult.TargetLinkWorkItemId.ToString());
                        builder.CellFormat.Width = 50;

                        builder.InsertCell();
                        // Every listed link must have a non-null TargetLinkWorkItemInfo.
                        builder.Write(linkComparisonResult.TargetLinkWorkItemInfo.WorkItemType);
                        builder.CellFormat.Width = 60;

                        builder.InsertCell();
                        builder.Write(linkComparisonResult.TargetLinkWorkItemInfo.WorkItemTitle);
                        builder.CellFormat.Width = 250;

                        builder.EndRow();
                    }
                }
             
                builder.EndTable();
            }
            else
            {
                font.Bold = false;
                // With no links, a paragraph break puts '[No links]' on its own line.
                builder.InsertBreak(BreakType.ParagraphBreak);
                builder.Write(this.NO_LINKS);
            }
            // Two line breaks separate the links block from the attachments block.
            this.InsertLineBreak(1, builder);
        }

        /// <summary>
        /// Generates the HTML output of attachments
        /// </summary>
        /// <param name="baselineWorkItemComparisonResult"></param>
        /// <param name="paraNum"></param>
        private void GenerateWorkItemAttachmentsComparisonHtmlAspose(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, bool isSame, DocumentBuilder builder, string dateTimeFormat = null, double tzOffset = 0.0, bool isTimeStampShow = true)
        {
            // Writes 'Attachments:' and a two-column table of name and attached date. Summary mode
            // keeps only attachments whose status is not None and skips the block when none
            // remain. Otherwise '[No attachments]' is written for an empty list. Added and deleted
            // attachments are red, and deleted ones are also struck through, whether or not the
            // versions are the same.
            Font font = builder.Font;
            if (baselineWorkItemComparisonResult.AttachmentComparisonResultList == null)
            {
                return;
            }

            AttachmentComparisonResultCollection attachmentComparisonResultCollection = baselineWorkItemComparisonResult.AttachmentComparisonResultList;

            // If summarize is true, then check if the work item have any attachements new or deleted
            if (this.ReportGenerationParametersProp.SummarizeReport)
            {
                attachmentComparisonResultCollection = this.GetSummarizeAttachmentComparisonResultList(baselineWorkItemComparisonResult.AttachmentComparisonResultList);
            }

            if (attachmentComparisonResultCollection == null)
            {
                return;
            }

            int count = attachmentComparisonResultCollection.Count;

            // if summarize is true and no attachment change is found then skip to list all attachments
            if (this.ReportGenerationParametersProp.SummarizeReport && count <= 0)
            {
                return;
            }

            font.Bold = true;
            // Writeln puts the table on the paragraph after the label; the links section uses
            // Write, which keeps its label in the same paragraph as what follows.
            builder.Writeln("Attachments: ");
            if (count > 0)
            {
                builder.StartTable();
                builder.CellFormat.Borders.Color = Color.FromArgb(79, 129, 189);
                builder.CellFormat.Borders.LineWidth = 1;

                builder.CellFormat.Borders.Right.LineStyle = LineStyle.None;
                builder.CellFormat.Borders.Left.LineStyle = LineStyle.None;

                builder.InsertCell();
                builder.Write("Name");

                builder.InsertCell();
                builder.Write("Date Attached");
                
                // Bold is turned off after both header cells are written, so the header row stays
                // bold and the data rows do not.
                font.Bold = false;
                
                builder.EndRow();

                for (int index = 0; index < count; index++)
                {
                    font.StrikeThrough = false;
                    font.Bold = false;

                    AttachmentComparisonResult attachmentComparisonResult = attachmentComparisonResultCollection[index];
                    if (attachmentComparisonResult != null)
                    {
                        Color valueColor = Color.Black;
                        bool canStrikeThrough = false;

                        if (attachmentComparisonResult.AttachmentComparisonStatus == AttachmentComparisonResultEnum.Added)
                        {
                            valueColor = Color.Red;
                        }

                        if (attachmentComparisonResult.AttachmentComparisonStatus == AttachmentComparisonResultEnum.Deleted)
                        {
                            valueColor = Color.Red;
                            canStrikeThrough = true;
                        }

                        font.Color = valueColor;
                        if (canStrikeThrough)
                        {
                            font.StrikeThrough = true;
                        }

                        builder.InsertCell();
                        builder.Write(attachmentComparisonResult.AttachmentName);

                        builder.InsertCell();
                        string createdDate1 = attachmentComparisonResult.AttachmentDate;
                        DateTime secondCreatedDate;
                        // Dates that parse with the invariant culture are reformatted with the
                        // report's pattern, time zone offset and timestamp switch. Others are
                        // written as stored.
                        bool success = DateTime.TryParse(attachmentComparisonResult.AttachmentDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out secondCreatedDate);
                        if (success)
                        {
                            createdDate1 = CommonUtility.GetFormattedDateTimePattern(secondCreatedDate, dateTimeFormat, tzOffset, false, isTimeStampShow);
                        }
                        builder.Write(createdDate1);

                        builder.EndRow();
                    }
                }

                builder.EndTable();
            }
            else
            {
                font.Bold = false;
                builder.Writeln(this.NO_ATTACHMENTS);
            }
            // Two line breaks end the attachments block, the last section of a work item.
            this.InsertLineBreak(1, builder);
        }

        /// <summary>
        /// Generates the HTML output of work item comparison heading
        /// </summary>
        /// <param name="baselineWorkItemComparisonResult"></param>
        /// <param name="paraNum"></param>
        /// <returns></returns>
        private void GenerateDeletedWorkItemComparisonHeadingHtmlAspose(WorkItemInfo workItemInfo, DocumentBuilder builder, List list, BaselineWorkItemComparisonResult baselineWorkItemInfo)
        {
            // Writes a deleted work item's heading inside a 'WI' plus id bookmark as an indented
            // list item, then the red not-found message and the stored title. It then outdents and
            // reattaches the list for the next item. workItemInfo must be non-null. Statuses other
            // than Deleted, NoChange, Added and Removed write no heading text.
            builder.StartBookmark("WI" + workItemInfo.WorkItemId.ToString());
            builder.ListFormat.ListIndent();
            builder.CurrentParagraph.ListFormat.List = list;
            Font font = builder.Font;
            font.Color = Color.FromArgb(29, 95, 145);
            font.Bold = true;

            builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Heading4;

            bool isUpdateIdWork = false;
            // Version wording is used when the comparison's first update id is a number of at
            // least 1. For example, '3' selects Version with WorkItemUpdateId, while '0' or empty
            // selects Revision with RevisionNumber. Non-numeric text throws.
            if (!string.IsNullOrEmpty(baselineWorkItemInfo.FirstWorkItemUpdateId) && Convert.ToInt32(baselineWorkItemInfo.FirstWorkItemUpdateId) >= 1)
            {
                isUpdateIdWork = true;
            }

            // If update id is there
            if (isUpdateIdWork)
            {
                if (baselineWorkItemInfo.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Deleted)
                {
                    // ControlChar.LineBreak keeps the message written below in the same paragraph
                    // as the heading text.
                    builder.Write(". " + workItemInfo.WorkItemType + " " + workItemInfo.WorkItemId.ToString() + ":  (Version " + workItemInfo.WorkItemUpdateId.ToString() + ")" + ControlChar.LineBreak);
                }
                else if (baselineWorkItemInfo.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.NoChange)
                {
                    builder.Write(". " + workItemInfo.WorkItemType + " " + workItemInfo.WorkItemId.ToString() + ":  (Version " + workItemInfo.WorkItemUpdateId.ToString() + " (No Change Found))" + ControlChar.LineBreak);
                }
                else if (baselineWorkItemInfo.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Added)
                {
                    builder.Write(". " + workItemInfo.WorkItemType + " " + workItemInfo.WorkItemId.ToString() + ":  (Version " + workItemInfo.WorkItemUpdateId.ToString() + "  (Added in Baseline: " + System.IO.Path.GetFileNameWithoutExtension(HttpUtility.UrlDecode(this.ReportGenerationParametersProp.FirstBaselineLabel)) + "))" + ControlChar.LineBreak);
                }
                else if (baselineWorkItemInfo.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Removed)
                {
                    builder.Write(". " + workItemInfo.WorkItemType + " " + workItemInfo.WorkItemId.ToString() + ":  (Version " + workItemInfo.WorkItemUpdateId.ToString() + " (Removed from Baseline: " + System.IO.Path.GetFileNameWithoutExtension(HttpUtility.UrlDecode(this.ReportGenerationParametersProp.SecondBaselineLabel)) + " ))" + ControlChar.LineBreak);
                }
            }
            else
            {
                if (baselineWorkItemInfo.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Deleted)
                {
                    builder.Write(". " + workItemInfo.WorkItemType + " " + workItemInfo.WorkItemId.ToString() + ":  (Revision " + workItemInfo.RevisionNumber.ToString() + ")" + ControlChar.LineBreak);
                }
                else if (baselineWorkItemInfo.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.NoChange)
                {
                    builder.Write(". " + workItemInfo.WorkItemType + " " + workItemInfo.WorkItemId.ToString() + ":  (Revision " + workItemInfo.RevisionNumber.ToString() + " (No Change Found))" + ControlChar.LineBreak);
                }
                else if (baselineWorkItemInfo.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Added)
                {
                    builder.Write(". " + workItemInfo.WorkItemType + " " + workItemInfo.WorkItemId.ToString() + ":  (Revision " + workItemInfo.RevisionNumber.ToString() + "  (Added in Baseline: " + System.IO.Path.GetFileNameWithoutExtension(HttpUtility.UrlDecode(this.ReportGenerationParametersProp.FirstBaselineLabel)) + "))" + ControlChar.LineBreak);
                }
                else if (baselineWorkItemInfo.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Removed)
                {
                    builder.Write(". " + workItemInfo.WorkItemType + " " + workItemInfo.WorkItemId.ToString() + ":  (Revision " + workItemInfo.RevisionNumber.ToString() + " (Removed from Baseline: " + System.IO.Path.GetFileNameWithoutExtension(HttpUtility.UrlDecode(this.ReportGenerationParametersProp.SecondBaselineLabel)) + " ))" + ControlChar.LineBreak);
                }
            }
            builder.EndBookmark("WI" + workItemInfo.WorkItemId.ToString());

            // The not-found message is red and normal weight; black bold then resumes for the
            // 'Title:' label.
            font.Color = Color.Red;
            font.Bold = false;
            builder.Writeln(WORKITEM_DELETED_MESSAGE);
            font.Color = Color.Black;
            font.Bold = true;
            // Numbering is removed from the title paragraph, so only the heading paragraph carries
            // a number.
            builder.CurrentParagraph.ListFormat.RemoveNumbers();
            builder.Write("Title: ");
            font.Bold = false;
            builder.Writeln(workItemInfo.WorkItemTitle);
            // Outdent undoes the indent above, and reattaching the list lets the next deleted
            // heading continue the same numbering.
            builder.ListFormat.ListOutdent();
            builder.CurrentParagraph.ListFormat.List = list;
        }

        /// <summary>
        /// Removes numbering from the current paragraph and writes the red message without ending
        /// the paragraph; the red stays on the builder font.
        /// </summary>
        private void GenerateDeletedWorkItemMessageHtmlAspose(DocumentBuilder builder)
        {
            builder.CurrentParagraph.ListFormat.RemoveNumbers();
            Font font = builder.Font;

            font.Color = Color.Red;
            builder.Write(WORKITEM_DELETED_MESSAGE);
        }

        #endregion

        /// <summary>
        /// Generates report in html format
        /// </summary>
        /// <returns></returns>
        private string GenerateHtmlData(IPersistenceServer persistenceServer)
        {
            // Builds a complete HTML page: doctype, an empty title, and a body div in the report
            // font holding the front page, the index page and, when non-empty, the diff section.
            // Between sections it writes the text '#$PAGE_BREAK$#' inside a span hidden with
            // display:none.
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            writer.Write("<!DOCTYPE html>");

            writer.Write("<html dir=\"ltr\" xmlns=\"http://www.w3.org/1999/xhtml\" lang=\"en\">");

            writer.WriteFullBeginTag("head");

            writer.WriteFullBeginTag("title");
            writer.WriteEndTag("title");

            writer.WriteEndTag("head");

            writer.RenderBeginTag("body");

            // HtmlTextWriter queues Add*Attribute calls for the next RenderBeginTag, so this
            // font-family lands on the div opened next. RenderEndTag closes the most recently
            // opened tag. Every HTML method below relies on this pairing.
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontFamily, DOCUMENT_FONT_NAME);

            writer.RenderBeginTag("div");

            string html = this.GetFrontPage();
            writer.Write(html);

            // Hidden span holding the marker text between the front page and the index page.
            writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);

            writer.Write("#$PAGE_BREAK$#");
            writer.RenderEndTag();

            string html2 = this.GetIndexPage();
            writer.Write(html2);

            string html3 = this.GetWorkItemsDiffLevel(persistenceServer);
            // The second marker and the diff HTML are written only when the diff section returned
            // content.
            if (!string.IsNullOrEmpty(html3))
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write("#$PAGE_BREAK$#");
                writer.RenderEndTag();

                writer.Write(html3);
            }

            // Closes the div and then the body; the html element was opened as raw text and is
            // closed the same way.
            writer.RenderEndTag();

            writer.RenderEndTag();

            writer.Write("</html>");

            return stringWriter.ToString();
        }

        #region Front Page

        /// <summary>
        /// Generates the HTML for Front Page
        /// </summary>
        /// <returns></returns>
        private string GetFrontPage()
        {
            // Returns the HTML front page: centred logo from ImagePath, title, project link and a
            // three-row baseline table matching the Word front page. Unlike the Word version,
            // baseline names are not wrapped, and created dates are written exactly as stored.
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            // The align attribute queued here applies to the inner div opened next, which holds
            // the image.
            writer.AddAttribute(HtmlTextWriterAttribute.Align, "center");

            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            // ImagePath is emitted as the image source without any change.
            writer.AddAttribute(HtmlTextWriterAttribute.Src, this.ReportGenerationParametersProp.ImagePath);
            writer.RenderBeginTag(HtmlTextWriterTag.Img);
            writer.RenderEndTag();
            writer.RenderEndTag();

            writer.WriteFullBeginTag("br/");
            writer.WriteFullBeginTag("br/");

            writer.AddAttribute(HtmlTextWriterAttribute.Align, "center");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, this.colorDarkBlue);
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "19px");
            // The title takes colorDarkBlue at 19px.
            writer.RenderBeginTag(HtmlTextWriterTag.H1);
            writer.Write("Difference Report - " + this.ReportGenerationParametersProp.ReportType);

            writer.RenderEndTag();
            writer.WriteFullBeginTag("br/");

            string urlPath = string.Empty;
            // Same URL composition as the Word front page: the collection URL plus the non-empty
            // project and team segments.
            urlPath = VstsHandler.GetServerCompatibleUrl(this.ReportGenerationParametersProp.ServerName, this.ReportGenerationParametersProp.CollectionName);
            if (!string.IsNullOrEmpty(this.ReportGenerationParametersProp.ProjectName))
            {
                urlPath = urlPath + "/" + this.ReportGenerationParametersProp.ProjectName;
            }

            if (!string.IsNullOrEmpty(this.ReportGenerationParametersProp.TeamName))
            {
                urlPath = urlPath + "/" + this.ReportGenerationParametersProp.TeamName;
            }

            writer.AddAttribute(HtmlTextWriterAttribute.Align, "center");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, this.colorA);
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
            // The anchor opens inside the h3, and the two RenderEndTag calls below close the
            // anchor and then the h3.
            writer.RenderBeginTag(HtmlTextWriterTag.H3);
            writer.Write("Project: ");

            writer.AddAttribute(HtmlTextWriterAttribute.Href, urlPath);
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.Write(urlPath);

            writer.RenderEndTag();
            writer.RenderEndTag();
            
            writer.WriteFullBeginTag("br/");

            // Closes the outer div opened at the start, before the table block.
            writer.RenderEndTag();
            writer.WriteFullBeginTag("br/");
            writer.WriteFullBeginTag("br/");
            writer.WriteFullBeginTag("br/");

            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.RenderBeginTag(HtmlTextWriterTag.Table);

            #region Heading Row
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);

            // Every cell gets top and left borders. The last column adds a right border and the
            // last row a bottom border, so with border-collapse the cells form a full grid.
            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            // The first header cell is empty and 200px wide, above the baseline name column.
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "200px");

            writer.RenderBeginTag(HtmlTextWriterTag.Th);
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "200px");
            writer.RenderBeginTag(HtmlTextWriterTag.Th);
            writer.Write("Created by");
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "200px");
            writer.RenderBeginTag(HtmlTextWriterTag.Th);
            writer.Write("Created on");
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "200px");
            writer.RenderBeginTag(HtmlTextWriterTag.Th);
            writer.Write("No. of Work Items");
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "200px");
            writer.RenderBeginTag(HtmlTextWriterTag.Th);
            writer.Write("No. of Work Items Updated");
            writer.RenderEndTag();

            writer.RenderEndTag();
            #endregion
            
            #region Baseline Info Row
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);

            // Same decoding as the Word page, without the 30-character wrapping.
            string firstBaselineName = HttpUtility.UrlDecode(System.IO.Path.GetFileNameWithoutExtension(this.ReportGenerationParametersProp.FirstBaselineLabel));

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");

            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write(firstBaselineName);
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write(this.ReportGenerationParametersProp.BaselineComparisonResultProp.FirstBaseline.Properties.CreatedBy);
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            // CreatedDate is written as stored, without the configured pattern or time zone
            // offset.
            writer.Write(this.ReportGenerationParametersProp.BaselineComparisonResultProp.FirstBaseline.Properties.CreatedDate);
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write(this.ReportGenerationParametersProp.BaselineComparisonResultProp.FirstBaseline.WorkItemInfos.Count);
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write("-");
            writer.RenderEndTag();

            writer.RenderEndTag();
            #endregion
            
            #region Second Baseline Info Row
            string secondBaseline = string.Empty;
            string secondBaselineCreatedBy = string.Empty;
            string secondBaselineCreatedOn = string.Empty;
            string secondBaselineCount = string.Empty;

            // Same three cases as SecondBaseLineInfo, written inline; the final case needs
            // SecondBaseline to be non-null.
            if (this.ReportGenerationParametersProp.BaselineComparisonResultProp.SecondBaseline == null && string.Compare(this.ReportGenerationParametersProp.CompareType.ToString().ToLower(), CompareBaselineTypes.Current.ToString().ToLower(), StringComparison.CurrentCulture) == 0)
            {
                secondBaseline = "Current Version";
                secondBaselineCreatedBy = "  -   ";
                secondBaselineCreatedOn = "  -   ";
                secondBaselineCount = this.ReportGenerationParametersProp.BaselineComparisonResultProp.FirstBaseline.WorkItemInfos.Count.ToString();
            }
            else if (this.ReportGenerationParametersProp.BaselineComparisonResultProp.SecondBaseline == null && string.Compare(this.ReportGenerationParametersProp.CompareType.ToString().ToLower(), CompareBaselineTypes.Query.ToString().ToLower(), StringComparison.CurrentCulture) == 0)
            {
                // The query name is written as stored here, not URL-decoded.
                secondBaseline = this.ReportGenerationParametersProp.QueryName;
                secondBaselineCreatedBy = "  -   ";
                secondBaselineCreatedOn = "  -   ";
                secondBaselineCount = this.ReportGenerationParametersProp.BaselineComparisonResultProp.QueryCount.ToString();
            }
            else
            {
                secondBaseline = HttpUtility.UrlDecode(System.IO.Path.GetFileNameWithoutExtension(this.ReportGenerationParametersProp.SecondBaselineLabel));
                secondBaselineCreatedBy = this.ReportGenerationParametersProp.BaselineComparisonResultProp.SecondBaseline.Properties.CreatedBy;
                secondBaselineCreatedOn = this.ReportGenerationParametersProp.BaselineComparisonResultProp.SecondBaseline.Properties.CreatedDate;
                secondBaselineCount = this.ReportGenerationParametersProp.BaselineComparisonResultProp.SecondBaseline.WorkItemInfos.Count.ToString();
            }

            writer.RenderBeginTag(HtmlTextWriterTag.Tr);

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");

            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write(secondBaseline);
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write(secondBaselineCreatedBy);
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write(secondBaselineCreatedOn);
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write(secondBaselineCount);
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write(this.ReportGenerationParametersProp.BaselineComparisonResultProp.UpdateCount);
            writer.RenderEndTag();

            writer.RenderEndTag();
            #endregion

            writer.RenderEndTag();

            writer.RenderEndTag();

            writer.RenderEndTag();

            return stringWriter.ToString();
        }

        #endregion

        #region Index Page

        /// <summary>
        /// Generates the HTML for the Index Page
        /// </summary>
        /// <returns></returns>
        private string GetIndexPage()
        {
            // Returns the HTML index: a 'Purpose:' heading and the purpose text, then, when the
            // details table has content, a '1. Work Item Details' heading followed by the table.
            // The summary wording written here differs from DIFF_REPORT_SUMMARY_PURPOSE_MSG.
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, this.colorA);
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
            writer.RenderBeginTag("h3");
            writer.Write(DIFF_REPORT_PURPOSE);
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
            writer.RenderBeginTag(HtmlTextWriterTag.P);
            writer.Write(this.ReportGenerationParametersProp.SummarizeReport ? "The purpose of summary report is to provide details only on updated work items in baseline." : DIFF_REPORT_PURPOSE_MSG);
            writer.RenderEndTag();

            writer.WriteFullBeginTag("br/");

            // An empty string means there were no results and no deleted ids, and then the
            // numbered heading is left out as well.
            string workItemDetailsTable = this.GetWorkItemDetailsTable();
            if (!string.IsNullOrEmpty(workItemDetailsTable))
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Color, this.colorA);
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.RenderBeginTag("h3");
                writer.Write("1. Work Item Details");
                writer.RenderEndTag();

                writer.Write(workItemDetailsTable);
            }

            writer.RenderEndTag();

            return stringWriter.ToString();
        }

        /// <summary>
        /// Generates table for the worktem details
        /// </summary>
        /// <returns></returns>
        private string GetWorkItemDetailsTable()
        {
            // Returns the HTML details table. It has a header row with ID, Work Item Type, Title,
            // two 'Rev. ID' columns and Change Type, then a row for every non-null comparison
            // result regardless of status or summary mode. Last comes a red 'Deleted' row for each
            // deleted id, looked up in mWorkItemInfos. Returns an empty string when there are no
            // results and no deleted ids.
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);
            var baselineWorkItemComparisonResultCollection = this.ReportGenerationParametersProp.BaselineComparisonResultProp.BaselineWorkItemComparisonResultList;
            var totalWorkItems = baselineWorkItemComparisonResultCollection.Count;

            if (totalWorkItems > 0 || (this.mDeletedWorkItemIds != null && this.mDeletedWorkItemIds.Count > 0))
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                writer.RenderBeginTag(HtmlTextWriterTag.Table);

                #region Heading Row
                // Header row; the last header cell adds a right border to close the grid.
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);

                writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "50px");
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.Write("ID");
                writer.RenderEndTag();

                writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "150px");
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.Write("Work Item Type");
                writer.RenderEndTag();

                writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "250px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.Write("Title");
                writer.RenderEndTag();

                writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "80px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.Write("Rev. ID");
                writer.RenderEndTag();

                writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "80px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                // Both revision columns carry the same 'Rev. ID' header; the first shows the first
                // side, the second the second side.
                writer.Write("Rev. ID");
                writer.RenderEndTag();

                writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.Write("Change Type");
                writer.RenderEndTag();

                writer.RenderEndTag();
                #endregion
                
                #region Contents
                for (int i = 0; i < totalWorkItems; i++)
                {
                    var baselineWorkItemComparisonResult = baselineWorkItemComparisonResultCollection[i];
                    if (baselineWorkItemComparisonResult != null)
                    {
                        // Only the last comparison row gets a bottom border.
                        bool isLastRow = i + 1 == totalWorkItems;

                        writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                        writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                        if (isLastRow)
                        {
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                        }

                        writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");

                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        // The link always targets 'WI' plus FirstWorkItemId, matching the anchors
                        // from GenerateWorkItemComparisonHeadingHtml, while the visible id
                        // switches to the second work item when IsOpposite is set.
                        writer.AddAttribute(HtmlTextWriterAttribute.Href, "#WI" + baselineWorkItemComparisonResult.FirstWorkItemId.ToString());
                        writer.RenderBeginTag(HtmlTextWriterTag.A);

                        writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "Blue");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");
                        writer.RenderBeginTag(HtmlTextWriterTag.Span);

                        if (baselineWorkItemComparisonResult.IsOpposite)
                        {
                            writer.Write(baselineWorkItemComparisonResult.BasicComparisonResult.SecondWorkItemId);
                        }
                        else
                        {
                            writer.Write(baselineWorkItemComparisonResult.FirstWorkItemId);
                        }

                        writer.RenderEndTag();

                        writer.RenderEndTag();

                        writer.RenderEndTag();

                        writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                        if (isLastRow)
                        {
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                        }
                        
                        writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);

                        if (baselineWorkItemComparisonResult.IsOpposite)
                        {
                            writer.Write(baselineWorkItemComparisonResult.BasicComparisonResult.SecondWorkItemType);
                        }
                        else
                        {
                            writer.Write(baselineWorkItemComparisonResult.FirstWorkItemType);
                        }
                        
                        writer.RenderEndTag();

                        writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                        if (isLastRow)
                        {
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                        }

                        writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                        // max-width limits the title cell to 400px.
                        writer.AddStyleAttribute("max-width", "400px");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        
                        if (baselineWorkItemComparisonResult.IsOpposite)
                        {
                            // Titles are HTML-encoded, so characters such as less-than and
                            // ampersand show as text.
                            writer.Write(this.EncodeHtmlTypeContent(baselineWorkItemComparisonResult.BasicComparisonResult.TitleFieldComparisonResult.FieldSecondValue.ToString()));
                        }
                        else
                        {
                            writer.Write(this.EncodeHtmlTypeContent(baselineWorkItemComparisonResult.BasicComparisonResult.TitleFieldComparisonResult.FieldFirstValue.ToString()));
                        }
                        
                        writer.RenderEndTag();

                        writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                        if (isLastRow)
                        {
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                        }

                        writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        
                        if (baselineWorkItemComparisonResult.IsOpposite)
                        {
                            writer.Write(baselineWorkItemComparisonResult.BasicComparisonResult.SecondWorkItemRevisionNumber);
                        }
                        else
                        {
                            // Plain revision numbers, taken from BasicComparisonResult when
                            // IsOpposite is set; update ids are not used on this path.
                            writer.Write(baselineWorkItemComparisonResult.FirstRevisionNumber);
                        }
                        
                        writer.RenderEndTag();

                        writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                        if (isLastRow)
                        {
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                        }
                        
                        writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        
                        if (baselineWorkItemComparisonResult.IsOpposite)
                        {
                            writer.Write(baselineWorkItemComparisonResult.BasicComparisonResult.FirstWorkItemRevisionNumber);
                        }
                        else
                        {
                            writer.Write(baselineWorkItemComparisonResult.SecondRevisionNumber);
                        }
                        
                        writer.RenderEndTag();

                        writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                        if (isLastRow)
                        {
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                        }
                        
                        writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        
                        writer.Write(this.GetStringFromComparisonStatusEnum(baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus));
                        writer.RenderEndTag();

                        writer.RenderEndTag();
                    }
                }
                #endregion


                if (this.mDeletedWorkItemIds != null && this.mDeletedWorkItemIds.Count > 0)
                {
                    for (int i = this.mDeletedWorkItemIds.Count, j = 0; j < i; j++)
                    {
                        int id = this.mDeletedWorkItemIds[j];

                        if (this.mWorkItemInfos != null && this.mWorkItemInfos.Count > 0)
                        {
                            // Find returns null when no info matches, and the cells below then
                            // dereference it, so every deleted id needs a matching WorkItemInfo.
                            WorkItemInfo workItemInfo = this.mWorkItemInfos.Find(item => item != null && item.WorkItemId == id);

                            bool isLastRow = j + 1 == totalWorkItems;

                            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                            // Deleted rows always carry a bottom border.
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                            writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");

                            writer.RenderBeginTag(HtmlTextWriterTag.Td);
                            writer.AddAttribute(HtmlTextWriterAttribute.Href, "#WI" + workItemInfo.WorkItemId.ToString());
                            writer.RenderBeginTag(HtmlTextWriterTag.A);

                            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "Blue");
                            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                            writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");
                            writer.RenderBeginTag(HtmlTextWriterTag.Span);
                            writer.Write(workItemInfo.WorkItemId);
                            writer.RenderEndTag();

                            writer.RenderEndTag();

                            writer.RenderEndTag();

                            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                            writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");
                            writer.RenderBeginTag(HtmlTextWriterTag.Td);
                            writer.Write(workItemInfo.WorkItemType);
                            writer.RenderEndTag();

                            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                            writer.AddStyleAttribute("max-width", "400px");
                            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                            writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");
                            writer.RenderBeginTag(HtmlTextWriterTag.Td);
                            writer.Write(this.EncodeHtmlTypeContent(workItemInfo.WorkItemTitle));
                            writer.RenderEndTag();

                            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                            writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");
                            writer.RenderBeginTag(HtmlTextWriterTag.Td);
                            writer.Write(workItemInfo.RevisionNumber);
                            writer.RenderEndTag();

                            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                            writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");
                            writer.RenderBeginTag(HtmlTextWriterTag.Td);
                            // ComparedRevisionNumber fills the second revision column.
                            writer.Write(workItemInfo.ComparedRevisionNumber);
                            writer.RenderEndTag();

                            // Red text for the fixed 'Deleted' change type, with a right border to
                            // close the row.
                            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "Red");
                            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                            writer.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
                            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                            writer.AddStyleAttribute(HtmlTextWriterStyle.Margin, "0px 0px 0px 5px");
                            writer.RenderBeginTag(HtmlTextWriterTag.Td);
                            writer.Write("Deleted");
                            writer.RenderEndTag();

                            writer.RenderEndTag();
                        }
                    }
                }

                writer.RenderEndTag();
                writer.RenderEndTag();
            }

            return stringWriter.ToString();
        }

        /// <summary>
        /// Generates differenece level comparison HTML
        /// </summary>
        /// <returns></returns>
        private string GetWorkItemsDiffLevel(IPersistenceServer persistenceServer)
        {
            // Returns the HTML diff section: a '2. Work Item Level Difference' heading and one div
            // per comparison result, numbered 2.1, 2.2 and so on through paraCount. A heading and
            // a red message follow for each deleted id found in mWorkItemInfos. Every result gets
            // a section here, with no summary or status filter. Returns an empty string when there
            // are no results and no deleted ids.
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);
            var workItemCollections = this.ReportGenerationParametersProp.BaselineComparisonResultProp.BaselineWorkItemComparisonResultList;
            var totalWorkItems = workItemCollections.Count;
            var displayWorkItems = workItemCollections.FindAll(b => b.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Change);
            var countOfNoChange = 0;
            var countOfSummarize = 0;

            if (displayWorkItems != null)
            {
                countOfNoChange = displayWorkItems.Count;
            }

            countOfSummarize = totalWorkItems - countOfNoChange;

            if (totalWorkItems > 0 || (this.mDeletedWorkItemIds != null && this.mDeletedWorkItemIds.Count > 0))
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                writer.AddStyleAttribute(HtmlTextWriterStyle.Color, this.colorA);
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.RenderBeginTag("h3");
                writer.Write("2. Work Item Level Difference");
                writer.RenderEndTag();

                // paraCount numbers the work item headings from 1 and is passed as the index after
                // the fixed section number 2.
                int paraCount = 1;
                for (int i = 0; i < totalWorkItems; i++)
                {
                    if (workItemCollections[i].BaselineWorkItemComparisonStatus != WorkItemComparisonResultEnum.Change && !this.ReportGenerationParametersProp.ShowAllWorkItems && countOfNoChange <= 0 && countOfSummarize == 0)
                    {
                        writer.RenderBeginTag("h3");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                        writer.Write(DIFF_REPORT_NO_UPDATE_MSG);
                        writer.RenderEndTag();
                        break;
                    }

                    // Each work item's HTML is wrapped in its own div.
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);

                    string workItemComparison = this.GenerateWorkItemComparisonHtml(workItemCollections[i], paraCount, persistenceServer);
                    paraCount++;

                    writer.Write(workItemComparison);

                    writer.RenderEndTag();
                }

                if (this.mDeletedWorkItemIds != null && this.mDeletedWorkItemIds.Count > 0)
                {
                    for (int i = 0; i < this.mDeletedWorkItemIds.Count; i++)
                    {
                        int id = this.mDeletedWorkItemIds[i];

                        if (this.mWorkItemInfos != null && this.mWorkItemInfos.Count > 0)
                        {
                            WorkItemInfo workItemInfo = this.mWorkItemInfos.Find(item => item != null && item.WorkItemId == id);
                            
                            // Deleted headings receive the current paraCount, and the lookup
                            // result is used without a null check.
                            string deletedWorkItemHeadingHtml = this.GenerateDeletedWorkItemComparisonHeadingHtml(workItemInfo, paraCount);
                            writer.Write(deletedWorkItemHeadingHtml);

                            string deletedWorkItemMessageHtml = this.GenerateDeletedWorkItemMessageHtml();
                            writer.Write(deletedWorkItemMessageHtml);
                        }
                    }
                }

                writer.RenderEndTag();
            }

            return stringWriter.ToString();
        }

        /// <summary>
        /// Generates the HTML output of Work item comparison
        /// </summary>
        /// <param name="baselineWorkItemComparisonResult"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private string GenerateWorkItemComparisonHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, int index, IPersistenceServer persistenceServer)
        {
            // Builds one work item's HTML: the heading and then, unless the status is Deleted,
            // title, description, properties, test steps, links and attachments. paraNum is fixed
            // at 2, the section number. isSame compares the integer revision numbers, so revisions
            // 4 and 4 count as the same. There is no parameter values section on this path.
            int paraNum = 2;

            bool isSame;
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            if (baselineWorkItemComparisonResult.FirstRevisionNumber != baselineWorkItemComparisonResult.SecondRevisionNumber)
            {
                isSame = false;
            }
            else
            {
                isSame = true;
            }

            string heading = this.GenerateWorkItemComparisonHeadingHtml(baselineWorkItemComparisonResult, paraNum, index, isSame);
            writer.Write(heading);

            if (baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus != WorkItemComparisonResultEnum.Deleted)
            {
                string titleComparison = this.GenerateWorkItemTitleComparisonHtml(baselineWorkItemComparisonResult, paraNum, index, isSame);
                writer.Write(titleComparison);

                string descriptionComparison = this.GenerateWorkItemDescriptionComparisonHtml(baselineWorkItemComparisonResult, paraNum, index, isSame, persistenceServer);
                writer.Write(descriptionComparison);

                string propertiesComparison = this.GenerateWorkItemPropertiesComparisonHtml(baselineWorkItemComparisonResult, paraNum, index, isSame);
                writer.Write(propertiesComparison);

                string testCaseStepsComparison = this.GenerateWorkItemTestCaseStepsComparisonHtml(baselineWorkItemComparisonResult, paraNum, index, isSame);
                writer.Write(testCaseStepsComparison);

                string linksComparison = this.GenerateWorkItemLinksComparisonHtml(baselineWorkItemComparisonResult, paraNum, index, isSame);
                writer.Write(linksComparison);

                string attachmentsComparison = this.GenerateWorkItemAttachmentsComparisonHtml(baselineWorkItemComparisonResult, paraNum, index, isSame);
                writer.Write(attachmentsComparison);
            }

            return stringWriter.ToString();
        }

        /// <summary>
        /// Generates the HTML output of work item comparison heading
        /// </summary>
        /// <param name="baselineWorkItemComparisonResult"></param>
        /// <param name="paraNum"></param>
        /// <returns></returns>
        private string GenerateWorkItemComparisonHeadingHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, int paraNum, int index, bool isSame)
        {
            // Writes an empty anchor named 'WI' plus the id for the details table's links, then an
            // h4 starting with paraNum.index, for example '2.3. Task 17: Comparison between
            // revision 2 and 6'. Added and Removed headings say 'Work Item' instead of the type.
            // Every variant shows revision numbers.
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            // The anchor name must match the '#WI' plus id links written by
            // GetWorkItemDetailsTable.
            writer.AddAttribute(HtmlTextWriterAttribute.Name, "WI" + baselineWorkItemComparisonResult.FirstWorkItemId.ToString());
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.RenderEndTag();

            if (baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Added)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Color, this.colorB);
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "italic");
                writer.RenderBeginTag(HtmlTextWriterTag.H4);
                writer.Write(paraNum.ToString() + "." + index.ToString() + ". Work Item " + baselineWorkItemComparisonResult.FirstWorkItemId.ToString() + ": Revision " + baselineWorkItemComparisonResult.FirstRevisionNumber.ToString() + " (Added in Baseline: " + System.IO.Path.GetFileNameWithoutExtension(HttpUtility.UrlDecode(this.ReportGenerationParametersProp.FirstBaselineLabel)) + ")");
                writer.RenderEndTag();
            }
            else if (baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Removed)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Color, this.colorB);
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "italic");
                writer.RenderBeginTag(HtmlTextWriterTag.H4);
                // Removed items name the query for Query comparisons and the second baseline's
                // file name otherwise.
                if (string.Compare(this.ReportGenerationParametersProp.CompareType.ToString().ToLower(), CompareBaselineTypes.Query.ToString().ToLower(), StringComparison.CurrentCulture) == 0)
                {
                    writer.Write(paraNum.ToString() + "." + index.ToString() + ". Work Item " + baselineWorkItemComparisonResult.FirstWorkItemId.ToString() + ": Revision " + baselineWorkItemComparisonResult.FirstRevisionNumber.ToString() + " (Removed from Query: " + HttpUtility.UrlDecode(this.ReportGenerationParametersProp.QueryName) + ")");
                }
                else
                {
                    writer.Write(paraNum.ToString() + "." + index.ToString() + ". Work Item " + baselineWorkItemComparisonResult.FirstWorkItemId.ToString() + ": Revision " + baselineWorkItemComparisonResult.FirstRevisionNumber.ToString() + " (Removed from Baseline: " + System.IO.Path.GetFileNameWithoutExtension(HttpUtility.UrlDecode(this.ReportGenerationParametersProp.SecondBaselineLabel)) + ")");
                }
                writer.RenderEndTag();
            }
            else if (isSame)
            {
                if (baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Change)
                {
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Color, this.colorB);
                    writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                    writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "italic");
                    writer.RenderBeginTag(HtmlTextWriterTag.H4);
                    writer.Write(paraNum.ToString() + "." + index.ToString() + ". " + baselineWorkItemComparisonResult.FirstWorkItemType + " " + baselineWorkItemComparisonResult.FirstWorkItemId.ToString() + ": Revision " + baselineWorkItemComparisonResult.FirstRevisionNumber.ToString());
                    writer.RenderEndTag();
                }
                else
                {
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Color, this.colorB);
                    writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                    writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "italic");
                    writer.RenderBeginTag(HtmlTextWriterTag.H4);
                    writer.Write(paraNum.ToString() + "." + index.ToString() + ". " + baselineWorkItemComparisonResult.FirstWorkItemType + " " + baselineWorkItemComparisonResult.FirstWorkItemId.ToString() + ": Revision " + baselineWorkItemComparisonResult.FirstRevisionNumber.ToString() + " (No Change Found)");
                    writer.RenderEndTag();
                }
            }
            else
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Color, this.colorB);
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "italic");
                writer.RenderBeginTag(HtmlTextWriterTag.H4);
                writer.Write(paraNum.ToString() + "." + index.ToString() + ". " + baselineWorkItemComparisonResult.FirstWorkItemType + " " + baselineWorkItemComparisonResult.FirstWorkItemId.ToString() + ": Comparison between revision " + baselineWorkItemComparisonResult.FirstRevisionNumber.ToString() + " and " + baselineWorkItemComparisonResult.SecondRevisionNumber.ToString());
                writer.RenderEndTag();
            }
            return stringWriter.ToString();
        }

        /// <summary>
        /// Generates the HTML output of title field comparison
        /// </summary>
        /// <param name="baselineWorkItemComparisonResult"></param>
        /// <param name="paraNum"></param>
        /// <returns></returns>
        private string GenerateWorkItemTitleComparisonHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, int paraNum, int index, bool isSame)
        {
            // Same rules as the Word title section. A plain title is written when the versions are
            // the same or the title is unchanged; otherwise the old title is red with
            // line-through, followed by the second value in red. Every title is HTML-encoded.
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            if (isSame)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write("Title: ");
                writer.RenderEndTag();

                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write(this.EncodeHtmlTypeContent(baselineWorkItemComparisonResult.FirstWorkItemTitle));
                writer.RenderEndTag();

                writer.RenderEndTag();
            }
            else if (baselineWorkItemComparisonResult.BasicComparisonResult.TitleFieldComparisonResult.FieldComparisonStatus == ComparisonResultEnum.None)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write("Title: ");
                writer.RenderEndTag();

                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write(this.EncodeHtmlTypeContent(baselineWorkItemComparisonResult.FirstWorkItemTitle));
                writer.RenderEndTag();

                writer.RenderEndTag();
            }
            else
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write("Title: ");
                writer.RenderEndTag();

                writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "Red");
                writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write(this.EncodeHtmlTypeContent(baselineWorkItemComparisonResult.FirstWorkItemTitle));
                writer.RenderEndTag();

                writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "Red");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write(this.EncodeHtmlTypeContent(baselineWorkItemComparisonResult.BasicComparisonResult.TitleFieldComparisonResult.FieldSecondValue.ToString()));
                writer.RenderEndTag();

                writer.RenderEndTag();
            }

            return stringWriter.ToString();
        }

        /// <summary>
        /// Generates the HTML output of description field comparison
        /// </summary>
        /// <param name="baselineWorkItemComparisonResult"></param>
        /// <param name="paraNum"></param>
        /// <returns></returns>
        private string GenerateWorkItemDescriptionComparisonHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, int paraNum, int index, bool isSame, IPersistenceServer persistenceServer)
        {
            // Builds the description block with the same placement rules as the Word version. The
            // stored value is written unencoded so its markup renders. The same image download and
            // resize pass then runs over the whole generated fragment. Unlike the Word version,
            // failures while reading an image are not logged.
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            // If value is null
            if (baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult == null)
            {
                return string.Empty;
            }

            // If Description field value is same
            if (isSame)
            {
                if (!this.ReportGenerationParametersProp.SummarizeReport)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);

                    writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");
                    writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);
                    writer.Write(DESCRIPTION);
                    writer.RenderEndTag();

                    writer.WriteFullBeginTag("br/");
                    
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);
                    // '[No description]' replaces an empty value.
                    if (string.IsNullOrEmpty(baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldFirstValue.ToString()))
                    {
                        writer.Write(this.NO_DESCRIPTION);
                    }
                    else
                    {
                        writer.Write(baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldFirstValue.ToString());
                    }

                    writer.RenderEndTag();

                    writer.RenderEndTag();
                }
            }
            else if (baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldComparisonStatus == ComparisonResultEnum.None)
            {
                if (!this.ReportGenerationParametersProp.SummarizeReport)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);

                    writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");
                    writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);
                    writer.Write(DESCRIPTION);
                    writer.RenderEndTag();

                    writer.WriteFullBeginTag("br/");
                    
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);
                    if (string.IsNullOrEmpty(baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldFirstValue.ToString()))
                    {
                        writer.Write(this.NO_DESCRIPTION);
                    }
                    else
                    {
                        writer.Write(baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldFirstValue.ToString());
                    }

                    writer.RenderEndTag();

                    writer.RenderEndTag();
                }
            }
            else
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.Write(DESCRIPTION);
                writer.RenderEndTag();

                writer.WriteFullBeginTag("br/");
                
                // Changed descriptions write FieldFirstValue unencoded, in both modes.
                writer.Write(baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldFirstValue.ToString());
                writer.RenderEndTag();
            }

            // A trailing break is added even when nothing else was written, for example for an
            // unchanged description in summary mode.
            writer.WriteFullBeginTag("br/");
            string html = stringWriter.ToString();

            // The image pass works on the finished fragment, so tag positions count every img tag
            // in it.
            var match = System.Text.RegularExpressions.Regex.Matches(html, "(<img\\/?[^>]+>)", RegexOptions.IgnoreCase);
            for (int dImgindex = 0; dImgindex < match.Count; dImgindex++)
            {
                var dSingleImgMatch = match[dImgindex];
                string singleUrl = dSingleImgMatch.ToString();
                if (!singleUrl.Contains("data:image/jpg;base64,"))
                {
                    if (!(singleUrl.Contains("data:image/") && singleUrl.Contains(";base64,")))
                    {
                        this.ReportGenerationParametersProp.ImageCount = this.ReportGenerationParametersProp.ImageCount + 1;
                        var url = System.Text.RegularExpressions.Regex.Match(singleUrl, "<img.+?src=[\"'](.+?)[\"'].*?>", RegexOptions.IgnoreCase).Groups[1].Value;
                        string tempLocation = GetImageFromUrl(url, baselineWorkItemComparisonResult.FirstWorkItemId, persistenceServer);
                        var imgDestPath = GetScaledImageName();
                        if (string.IsNullOrEmpty(tempLocation))
                        {
                            html = html.Replace(singleUrl, tempLocation);
                        }
                        else
                        {
                            var scaledWidth = MAXIMUM_IMAGE_WIDTH;
                            var scaledHeight = MAXIMUM_IMAGE_HEIGHT;
                            try
                            {
                                using (FileStream lFileStream = new FileStream(tempLocation, FileMode.Open, FileAccess.Read))
                                {
                                    using (var image = Image.FromStream(lFileStream))
                                    {
                                        int width = image.Width;
                                        int height = image.Height;
                                        if (image.Width > MAXIMUM_IMAGE_WIDTH || image.Height > MAXIMUM_IMAGE_HEIGHT)
                                        {
                                            ResizeImage(image, tempLocation, imgDestPath, MAXIMUM_IMAGE_WIDTH, MAXIMUM_IMAGE_HEIGHT, true, false, ref scaledWidth, ref scaledHeight);
                                            if (!string.IsNullOrEmpty(url))
                                            {
                                                html = html.Replace(url, imgDestPath);
                                            }

                                            this.UpdateImageProperties(ref html, dImgindex, scaledWidth, scaledHeight, imgDestPath);
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(url))
                                            {
                                                html = html.Replace(url, tempLocation);
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                // Unreadable images still point at the temp path; no error is
                                // logged here.
                                if (!string.IsNullOrEmpty(url))
                                {
                                    html = html.Replace(url, tempLocation);
                                }
                            }
                        }
                    }
                }
            }

            html = html.Replace("<br>", "<br/>");
            html = html.Replace("</br>", "<br/>");

            return html;
        }

        /// <summary>
        /// Generates the HTML output of work item comparison heading
        /// </summary>
        /// <param name="baselineWorkItemComparisonResult"></param>
        /// <param name="paraNum"></param>
        /// <returns></returns>
        private string GenerateDeletedWorkItemComparisonHeadingHtml(WorkItemInfo workItemInfo, int index)
        {
            // Writes an anchor named 'WI' plus the id and an h4 of the form '2.index. Type id:
            // Title(Revision n)'. workItemInfo must be non-null.
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            int paraNum = 2;
            writer.AddAttribute(HtmlTextWriterAttribute.Name, "WI" + workItemInfo.WorkItemId.ToString());
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, this.colorB);
            writer.RenderBeginTag("h4");
            writer.Write(paraNum.ToString() + "." + index.ToString() + ". " + workItemInfo.WorkItemType + " " + workItemInfo.WorkItemId.ToString() + ": " + workItemInfo.WorkItemTitle + "(Revision " + workItemInfo.RevisionNumber.ToString() + ")");
            writer.RenderEndTag();

            return stringWriter.ToString();
        }

        /// <summary>
        /// Generates the HTML output of title field comparison
        /// </summary>
        /// <param name="baselineWorkItemComparisonResult"></param>
        /// <param name="paraNum"></param>
        /// <returns></returns>
        private string GenerateDeletedWorkItemMessageHtml()
        {
            // Wraps the not-found message in a red span inside a div.
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "200");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "Red");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write(WORKITEM_DELETED_MESSAGE);
            writer.RenderEndTag();

            writer.RenderEndTag();

            return stringWriter.ToString();
        }

        /// <summary>
        /// Gets the image from url to local directory
        /// </summary>
        /// <param name="url">url to be transformed</param>
        /// <param name="wiId">unique id to be appended to image name</param>
        /// <returns>returns the path of newly generated image</returns>
        public string GetImageFromUrl(string url, int wiId, IPersistenceServer persistenceServer)
        {
            // Downloads an image referenced by a description to dummyimage-wiId-ImageCount.png in
            // the temp folder, through the baseline repository. The URL is HTML-decoded first, so
            // an encoded ampersand becomes a plain one. Returns empty for schemes other than HTTP
            // or HTTPS and for URLs that cannot be parsed. Otherwise it returns the temp path even
            // when the persistence server is missing or the download status is not Success, so a
            // non-empty result does not prove the file exists.
            DebugLogger.LogDebug("ReportGenerator.GetImageFromUrl(): Start");
            var startTimeTicks = DateTime.Now.Ticks;
            string tempDestinationPath = string.Empty;
            try
            {
                url = HttpUtility.HtmlDecode(url);
                // new Uri throws on relative or malformed URLs. The catch below logs it, and since
                // no path has been chosen yet, an empty string is returned.
                Uri uriOfImageToBeDownloaded = new Uri(url);
                if (uriOfImageToBeDownloaded.Scheme != Uri.UriSchemeHttp && uriOfImageToBeDownloaded.Scheme != Uri.UriSchemeHttps)
                {
                    DebugLogger.LogInfo("Image url scheme is not supported: " + uriOfImageToBeDownloaded.Scheme);
                    DebugLogger.LogDebug("ReportGenerator.GetImageFromUrl(): End");
                    return string.Empty;
                }

                // The name always ends in .png whatever the source format, and it depends on the
                // caller having incremented ImageCount first.
                string fileName = "dummyimage-" + wiId.ToString() + "-" + this.ReportGenerationParametersProp.ImageCount.ToString() + ".png";

                // Path.GetTempPath ends with a directory separator, so plain concatenation gives a
                // full file path.
                tempDestinationPath = Path.GetTempPath() + fileName;

                // Without a persistence server nothing is downloaded, yet the temp path computed
                // above is still returned at the end.
                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    // An existing file with the same name is deleted first, so a failed download
                    // cannot leave an older image in its place.
                    if (File.Exists(tempDestinationPath))
                    {
                        File.Delete(tempDestinationPath);
                    }

                    // Method to download the file
                    IBaselineRepository sr = new BaselineRepository(persistenceServer);
                    // Only a Success status returns early; any other status falls through to the
                    // shared return of the temp path.
                    var opResult = sr.DownloadFileFromTfsServer(uriOfImageToBeDownloaded, tempDestinationPath);
                    if (opResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        startTimeTicks = DateTime.Now.Ticks - startTimeTicks;
                        // Elapsed ticks are wrapped in a DateTime only to read minutes and
                        // seconds. For example, 75 seconds logs '1 mins 15 secs', and an hour or
                        // more loses the hours.
                        DateTime executionTime = new DateTime(startTimeTicks);
                        DebugLogger.LogInfo("Time taken to get image is: " + executionTime.Minute.ToString() + " mins " + executionTime.Second.ToString() + " secs.");
                        DebugLogger.LogDebug("ReportGenerator.GetImageFromUrl(): End");

                        return tempDestinationPath;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the exception, then returns whatever path was chosen before the failure;
                // that is empty if the failure came from parsing the URL.
                DebugLogger.LogError(ex, "ReportGenerator.GetImageFromUrl().Exception Occured");
            }

            // Timing is logged on every path except the unsupported-scheme return and the
            // successful return.
            startTimeTicks = DateTime.Now.Ticks - startTimeTicks;
            DateTime time = new DateTime(startTimeTicks);
            DebugLogger.LogInfo("Time taken to get image is: " + time.Minute.ToString() + " mins " + time.Second.ToString() + " secs.");
            DebugLogger.LogDebug("ReportGenerator.GetImageFromUrl(): End");

            return tempDestinationPath;
        }

        /// <summary>
        /// Loads an image from a file path. System.Drawing keeps the file open until the returned
        /// image is disposed.
        /// </summary>
        private System.Drawing.Image GetSourceImage(string imageBase)
        {
            return System.Drawing.Image.FromFile(imageBase);
        }

        /// <summary>
        /// Draws the image scaled into a new 24-bit bitmap and saves it to newPath. With
        /// enforceRatio the scale is the smaller of 250 divided by the width and 250 divided by the
        /// height, and the scaled size is written back through the ref parameters. For example,
        /// 1000 by 500 gives ratio 0.25 and 250 by 125. With addPadding the canvas stays 250 by
        /// 250, white, with the image centred; without it the canvas is exactly the scaled size.
        /// </summary>
        private void ResizeImage(System.Drawing.Image image, string originalPath, string newPath, int maximumWidth, int maximumHeight, bool enforceRatio, bool addPadding, ref int newImageWidth, ref int newImageHeight)
        {
            // Get Jpeg image encoder
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();

            // Create an Encoder object based on the GUID for the Quality Parameter category
            EncoderParameters encoderParams = new EncoderParameters(1);
            // Quality 100 is the only encoder parameter passed to Save.
            encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);

            // The canvas defaults to the full 250 by 250 limit and keeps that size when padding is
            // on.
            int canvasWidth = MAXIMUM_IMAGE_WIDTH;
            int canvasHeight = MAXIMUM_IMAGE_HEIGHT;
            int xPosition = 0;
            int yPosition = 0;

            if (enforceRatio)
            {
                // Both ratios are computed as doubles, and truncating to int after multiplying
                // keeps each side at or below 250. For example, 333 pixels times 0.75 gives 249.
                double xRatio = (double)MAXIMUM_IMAGE_WIDTH / image.Width;
                double yRatio = (double)MAXIMUM_IMAGE_HEIGHT / image.Height;
                double ratio = xRatio < yRatio ? xRatio : yRatio;
                newImageHeight = (int)(image.Height * ratio);
                newImageWidth = (int)(image.Width * ratio);
                if (addPadding)
                {
                    // Padding offsets centre the scaled image; a 250 by 125 result gets yPosition
                    // 62.
                    xPosition = (int)((MAXIMUM_IMAGE_WIDTH - (image.Width * ratio)) / 2);
                    yPosition = (int)((MAXIMUM_IMAGE_HEIGHT - (image.Height * ratio)) / 2);
                }
                else
                {
                    canvasWidth = newImageWidth;
                    canvasHeight = newImageHeight;
                }
            }

            Bitmap newBitmap = new Bitmap(canvasWidth, canvasHeight, PixelFormat.Format24bppRgb);
            // Copies the source resolution so the saved file keeps the original DPI.
            newBitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            // Setting Graphics parameters
            using (Graphics graphic = Graphics.FromImage(newBitmap))
            {
                // White fill happens only with padding; without it the drawn image covers the
                // whole canvas.
                if (enforceRatio & addPadding)
                {
                    graphic.Clear(Color.White);
                }

                graphic.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphic.SmoothingMode = SmoothingMode.HighQuality;
                graphic.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphic.CompositingQuality = CompositingQuality.HighQuality;
                graphic.DrawImage(image, xPosition, yPosition, newImageWidth, newImageHeight);

                // Saves with the encoder at index 1 of the installed GDI+ encoder list and then
                // disposes the bitmap; the Graphics object is disposed when the using block ends.
                newBitmap.Save(newPath, encoders[1], encoderParams);
                newBitmap.Dispose();
            }
        }

        /// <summary>
        /// Draws four bytes from the cryptographic generator and reduces the unsigned value modulo
        /// 999999, giving 0 through 999998. The int cast cannot overflow.
        /// </summary>
        private int GetRandomNumber()
        {
            byte[] randomBytes = new byte[4];
            using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(randomBytes);
            }

            return (int)(BitConverter.ToUInt32(randomBytes, 0) % 999999);
        }

        /// <summary>
        /// Returns a temp folder path such as Dummy482913.png. Names are random and are not checked
        /// against existing files.
        /// </summary>
        private string GetScaledImageName()
        {
            var number = this.GetRandomNumber();
            return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Dummy" + number.ToString() + ".png");
        }

        /// <summary>
        /// Scans desc again for img tags and replaces the tag at position index with one built by
        /// PrepareImageTag, carrying the scaled size and the new source. Replace swaps every
        /// identical copy of that tag. index must be below the number of img tags in desc, because
        /// indexing past the end of the MatchCollection throws.
        /// </summary>
        private void UpdateImageProperties(ref string desc, int index, int width, int height, string imageDestination)
        {
            var match = System.Text.RegularExpressions.Regex.Matches(desc, "(<img\\/?[^>]+>)", RegexOptions.IgnoreCase);
            var matchOne = match[index];
            if (matchOne != null)
            {
                string urlVal = matchOne.Value;
                string val = this.PrepareImageTag(width, height, imageDestination);
                if (!string.IsNullOrEmpty(val))
                {
                    desc = desc.Replace(urlVal, val);
                }
            }
        }

        /// <summary>
        /// Builds an img tag with inline width and height in pixels, for example width 250px and
        /// height 125px, followed by the src; the source is inserted without escaping.
        /// </summary>
        private string PrepareImageTag(int width, int height, string src)
        {
            return "<img style=\"width:" + width.ToString() + "px;height:" + height.ToString() + "px;\" " + "src=\"" + src + "\">";
        }

        /// <summary>
        /// Generates the HTML output of property field comparison
        /// </summary>
        /// <param name="baselineWorkItemComparisonResult"></param>
        /// <param name="paraNum"></param>
        /// <returns></returns>
        private string GenerateWorkItemPropertiesComparisonHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, int paraNum, int index, bool isSame)
        {
            // Same field selection and summary rule as the Word version. Every value is written
            // unencoded inside spans whatever the field type, and each field sits on its own line,
            // ended by a br.
            if (baselineWorkItemComparisonResult.FieldComparisonResultList == null)
            {
                return string.Empty;
            }

            FieldComparisonResultCollection fieldComparisonResultCollection = baselineWorkItemComparisonResult.FieldComparisonResultList;

            if (fieldComparisonResultCollection == null)
            {
                return string.Empty;
            }

            var count = fieldComparisonResultCollection.Count;
            
            // if summarize is true then check if the work item have any fields updated
            if (this.ReportGenerationParametersProp.SummarizeReport)
            {
                List<FieldComparisonResult> fieldListToBeChecked = fieldComparisonResultCollection.FindAll(f => f.FieldComparisonStatus != ComparisonResultEnum.None && f.FieldComparisonStatus != ComparisonResultEnum.NotApplicable && (f.FieldReferenceName != "System.Title" && f.FieldReferenceName != "System.Id" && f.FieldReferenceName != "System.History" && f.FieldReferenceName != "System.Description" && f.FieldReferenceName != "Microsoft.VSTS.TCM.Steps"));
                
                if (fieldListToBeChecked != null && fieldListToBeChecked.Count <= 0)
                {
                    return string.Empty;
                }
            }

            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");

            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write(WORK_ITEM_DIFF_PROPERTIES);
            writer.RenderEndTag();

            writer.WriteFullBeginTag("br/");

            // Each field becomes a bold name span, its value spans and a br.
            for (int i = 0; i < count; i++)
            {
                FieldComparisonResult fieldComparisonResult = fieldComparisonResultCollection[i];
                if (fieldComparisonResult != null)
                {
                    if (fieldComparisonResult.FieldReferenceName == "System.Title" ||
                        fieldComparisonResult.FieldReferenceName == "System.Id" ||
                        fieldComparisonResult.FieldReferenceName == "System.History" ||
                        fieldComparisonResult.FieldReferenceName == "System.Description" ||
                        fieldComparisonResult.FieldReferenceName == "Microsoft.VSTS.TCM.Steps")
                    {
                        continue;
                    }

                    writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");

                    writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                    writer.RenderBeginTag(HtmlTextWriterTag.Span);
                    writer.Write(fieldComparisonResult.FieldName + ": ");
                    writer.RenderEndTag();

                    // If field values are equal
                    if (fieldComparisonResult.FieldComparisonStatus == ComparisonResultEnum.None)
                    {
                        if (fieldComparisonResult.FieldFirstValue != null && !string.IsNullOrEmpty(fieldComparisonResult.FieldFirstValue.ToString().Trim()))
                        {
                            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                            writer.RenderBeginTag(HtmlTextWriterTag.Span);
                            writer.Write(" " + fieldComparisonResult.FieldFirstValue?.ToString());
                            writer.RenderEndTag();
                        }
                    }
                    else
                    {
                        if (fieldComparisonResult.FieldFirstValue != null && !string.IsNullOrEmpty(fieldComparisonResult.FieldFirstValue.ToString().Trim()))
                        {
                            // The old value is red with line-through and the new value is red
                            // without it.
                            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "Red");
                            writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                            writer.RenderBeginTag(HtmlTextWriterTag.Span);
                            writer.Write(" " + fieldComparisonResult.FieldFirstValue?.ToString());
                            writer.RenderEndTag();
                        }

                        if (fieldComparisonResult.FieldSecondValue != null && !string.IsNullOrEmpty(fieldComparisonResult.FieldSecondValue.ToString().Trim()))
                        {
                            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "Red");
                            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                            writer.RenderBeginTag(HtmlTextWriterTag.Span);
                            writer.Write(" " + fieldComparisonResult.FieldSecondValue?.ToString());
                            writer.RenderEndTag();
                        }
                    }

                    writer.WriteFullBeginTag("br/");
                }
            }

            writer.RenderEndTag();

            return stringWriter.ToString();
        }

        /// <summary>
        /// Generates the HTML output of testcase steps field comparison
        /// </summary>
        /// <param name="baselineWorkItemComparisonResult"></param>
        /// <param name="paraNum"></param>
        /// <returns></returns>
        private string GenerateWorkItemTestCaseStepsComparisonHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, int paraNum, int index, bool isSame)
        {
            // Same conversion and placement as the Word steps section. For changed steps, instead
            // of an HTML diff, it writes a two-cell table: the old steps on the left, rendered red
            // with line-through, and the new steps on the right in red. Both cells go through
            // HtmlFormatOfTestCaseSteps, which keeps the first row black.
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            if (baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult != null)
            {
                baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstFinalValue = MakeTestCaseFieldValuesCompatibleHtml(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstValue);
                baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldSecondFinalValue = MakeTestCaseFieldValuesCompatibleHtml(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldSecondValue);

                // If Testcase steps field values are equal
                if (isSame)
                {
                    if (!this.ReportGenerationParametersProp.SummarizeReport)
                    {
                        writer.RenderBeginTag(HtmlTextWriterTag.Div);

                        writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                        writer.RenderBeginTag(HtmlTextWriterTag.Div);
                        writer.Write(WORK_ITEM_DIFF_STEPS);
                        writer.RenderEndTag();

                        writer.WriteFullBeginTag("br/");

                        writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                        writer.RenderBeginTag(HtmlTextWriterTag.Div);
                        
                        if (string.IsNullOrEmpty(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstFinalValue.ToString()))
                        {
                            writer.Write(this.NO_TESTCASE_STEPS);
                        }
                        else
                        {
                            writer.Write(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstFinalValue);
                        }

                        writer.RenderEndTag();
                        writer.RenderEndTag();
                    }
                }
                else if (baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldComparisonStatus == ComparisonResultEnum.None)
                {
                    if (!this.ReportGenerationParametersProp.SummarizeReport)
                    {
                        writer.RenderBeginTag(HtmlTextWriterTag.Div);

                        writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                        writer.RenderBeginTag(HtmlTextWriterTag.Div);
                        writer.Write(WORK_ITEM_DIFF_STEPS);
                        writer.RenderEndTag();

                        writer.WriteFullBeginTag("br/");

                        writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                        writer.RenderBeginTag(HtmlTextWriterTag.Div);
                        if (string.IsNullOrEmpty(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstFinalValue.ToString()))
                        {
                            writer.Write(this.NO_TESTCASE_STEPS);
                        }
                        else
                        {
                            writer.Write(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstFinalValue);
                        }

                        writer.RenderEndTag();
                        writer.RenderEndTag();
                    }
                }
                else
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);

                    writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");
                    writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);
                    writer.Write(WORK_ITEM_DIFF_STEPS);
                    writer.RenderEndTag();

                    writer.WriteFullBeginTag("br/");

                    // A one-row table: the left cell has a red right border, and the right cell
                    // has a green left border.
                    writer.RenderBeginTag(HtmlTextWriterTag.Table);
                    writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                    writer.AddStyleAttribute("border-right", "2pt solid red");
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    // Old steps: rows after the first are red with line-through.
                    this.HtmlFormatOfTestCaseSteps(ref writer, baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstFinalValue, "Red", "line-through");
                    writer.RenderEndTag();

                    writer.AddStyleAttribute("border-left", "2pt solid green");
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    // New steps: rows after the first are red without decoration.
                    this.HtmlFormatOfTestCaseSteps(ref writer, baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldSecondFinalValue, "Red", "none");
                    writer.RenderEndTag();
                    writer.RenderEndTag();

                    writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                    writer.RenderEndTag();
                    writer.RenderEndTag();

                    writer.RenderEndTag();
                }
            }

            return stringWriter.ToString();
        }

        /// <summary>
        /// Generates the html format of the test case steps field
        /// </summary>
        /// <param name="htmlTextWriter">reference of html text writer</param>
        /// <param name="workItemHistoryHtmlField">Test case steps field value to be formatted</param>
        /// <param name="textColor">color of the text to be displayed</param>
        /// <param name="textDecorationStyle">text decoration style to be applied</param>
        private void HtmlFormatOfTestCaseSteps(ref HtmlTextWriter htmlTextWriter, object testCaseStepsHtmlField, string textColor = "Black", string textDecorationStyle = "none")
        {
            // Splits the steps HTML on the literal text '<tr>' and rewrites each row with an
            // inline colour and text decoration. Part 0, the text before the first split, is
            // written unchanged. In every later part, the text up to '</tr>' becomes a new styled
            // tr, where part 1 is always black and plain, and any text after it is written as is.
            // Example: '<table><tr>A</tr><tr>B</tr></table>' gives '<table>', a black row A, a row
            // B in textColor, then '</table>'.
            string html = testCaseStepsHtmlField as string;

            if (htmlTextWriter == System.IO.TextWriter.Null || string.IsNullOrEmpty(html))
            {
                return;
            }

            /* Steps are arranged in row (tr) tag. So first they are splitted on the basis of row (tr) tag */
            List<string> htmlParts = html.Split(new string[] { "<tr>" }, StringSplitOptions.None).ToList();

            if (htmlParts.Count == 0)
            {
                return;
            }

            string textClolor = string.Empty;
            string textDecoration = string.Empty;
            List<string> tabularSteps = null;

            for (int htmlPartsIndex = 0; htmlPartsIndex < htmlParts.Count; htmlPartsIndex++)
            {
                try
                {

                    // Empty parts and part 0 are written unchanged.
                    if (string.IsNullOrEmpty(htmlParts[htmlPartsIndex]) || htmlPartsIndex == 0 || htmlPartsIndex == htmlParts.Count)
                    {
                        htmlTextWriter.Write(htmlParts[htmlPartsIndex]);
                        continue;
                    }

                    // RemoveEmptyEntries drops empty pieces, so a part that ends with '</tr>'
                    // yields only its row content.
                    tabularSteps = htmlParts[htmlPartsIndex].Split(new string[] { "</tr>" }, StringSplitOptions.RemoveEmptyEntries).ToList();

                    for (int tabularStepIndex = 0; tabularStepIndex < tabularSteps.Count; tabularStepIndex++)
                    {
                        if (tabularStepIndex == 0)
                        {
                            textClolor = textColor;
                            textDecoration = textDecorationStyle;

                            // Part 1, the first row, is forced to black with no decoration,
                            // whatever colour and decoration were passed.
                            if (htmlPartsIndex == 1)
                            {
                                textClolor = "Black";
                                textDecoration = "none";
                            }

                            htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, textClolor);
                            htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, textDecoration);
                            // The style attributes were queued just above, so they land on this
                            // tr.
                            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                            htmlTextWriter.Write(tabularSteps[tabularStepIndex]);
                            htmlTextWriter.RenderEndTag();
                        }
                        else
                        {
                            htmlTextWriter.Write(tabularSteps[tabularStepIndex]);
                            if (tabularStepIndex + 1 < tabularSteps.Count)
                            {
                                htmlTextWriter.RenderEndTag();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex, "ReportGenerator.HtmlFormatOfTestCaseSteps");
                }
            }
        }

        /// <summary>
        /// Generates the HTML output of links
        /// </summary>
        /// <param name="baselineWorkItemComparisonResult"></param>
        /// <param name="paraNum"></param>
        /// <returns></returns>
        private string GenerateWorkItemLinksComparisonHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, int paraNum, int index, bool isSame)
        {
            // Same filtering and colour rules as the Word links section, written as an HTML table
            // with a top border on every cell and a bottom border on the last row. Titles are
            // HTML-encoded. An empty list in detailed mode shows '[No links]'.
            LinkComparisonResultCollection linkComparisonResultCollection = null;

            // If summarize is true, then check if the work item have any links new or deleted
            if (this.ReportGenerationParametersProp.SummarizeReport)
            {
                linkComparisonResultCollection = this.GetSummarizeLinksComparisonResultList(baselineWorkItemComparisonResult.LinkComparisonResultList);
            }
            else
            {
                linkComparisonResultCollection = baselineWorkItemComparisonResult.LinkComparisonResultList;
            }

            if (linkComparisonResultCollection == null)
            {
                return string.Empty;
            }

            var count = linkComparisonResultCollection.Count;

            // if summarize is true and no link change is found then skip to list all links
            if (this.ReportGenerationParametersProp.SummarizeReport && count <= 0)
            {
                return string.Empty;
            }

            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write("All Links: ");
            writer.RenderEndTag();
            writer.WriteFullBeginTag("br/");
            
            if (count > 0)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                writer.RenderBeginTag(HtmlTextWriterTag.Table);

                #region Heading Row
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);

                writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.Write("Link Type");
                writer.RenderEndTag();

                writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.Write("WI ID");
                writer.RenderEndTag();

                writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.Write("WI Type");
                writer.RenderEndTag();

                writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.Write("Title");
                writer.RenderEndTag();

                writer.RenderEndTag();
                #endregion

                for (int i = 0; i < count; i++)
                {
                    LinkComparisonResult linkComparisonResult = linkComparisonResultCollection[i];
                    if (linkComparisonResult != null)
                    {
                        // isLastRow gives the final row's cells a bottom border.
                        bool isLastRow = i + 1 == count;

                        #region Set value attribute
                        string valueColor = "Black";
                        bool canStrikeThrough = false;
                        if (linkComparisonResult.LinkComparisonStatus == LinkComparisonResultEnum.Added)
                        {
                            valueColor = isSame ? "Blue" : "Red";
                        }

                        if (linkComparisonResult.LinkComparisonStatus == LinkComparisonResultEnum.Deleted)
                        {
                            valueColor = isSame ? "Blue" : "Red";
                            canStrikeThrough = true;
                        }
                        #endregion
                        writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                        if (isLastRow)
                        {
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                        }

                        writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Color, valueColor);
                        if (canStrikeThrough)
                        {
                            writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                        }

                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                        writer.Write(linkComparisonResult.LinkTypeName);
                        writer.RenderEndTag();

                        if (isLastRow)
                        {
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                        }
                        
                        writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Color, valueColor);
                        if (canStrikeThrough)
                        {
                            writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                        }
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        writer.Write(linkComparisonResult.TargetLinkWorkItemId);
                        writer.RenderEndTag();

                        if (isLastRow)
                        {
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                        }

                        writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Color, valueColor);
                        if (canStrikeThrough)
                        {
                            writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                        }
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                        writer.Write(linkComparisonResult.TargetLinkWorkItemInfo.WorkItemType);
                        writer.RenderEndTag();

                        if (isLastRow)
                        {
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                        }

                        writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Color, valueColor);
                        if (canStrikeThrough)
                        {
                            writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                        }

                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                        writer.Write(this.EncodeHtmlTypeContent(linkComparisonResult.TargetLinkWorkItemInfo.WorkItemTitle));
                        writer.RenderEndTag();

                        writer.RenderEndTag();
                    }
                }

                writer.RenderEndTag();
            }
            else
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.Write(this.NO_LINKS);
                writer.RenderEndTag();
            }

            // Closes the block div and adds a br after it.
            writer.RenderEndTag();
            writer.WriteFullBeginTag("br/");

            return stringWriter.ToString();
        }

        /// <summary>
        /// Makes link comparison result list, which does not have link comparison result
        /// status as "Unchanged".
        /// </summary>
        /// <param name="linkComparisonResultCollection"></param>
        /// <returns></returns>
        private LinkComparisonResultCollection GetSummarizeLinksComparisonResultList(LinkComparisonResultCollection linkComparisonResultCollection)
        {
            // Copies, in order, every link whose status is not None into a new collection. The
            // input list and each of its elements must be non-null. For example, statuses None,
            // Added and Deleted yield the Added and Deleted links. An empty result makes the
            // callers skip the block in summary mode.
            LinkComparisonResultCollection summarizeLinkCollection = new LinkComparisonResultCollection();

            for (int index = 0; index < linkComparisonResultCollection.Count; index++)
            {
                LinkComparisonResult linkComparisonResult = linkComparisonResultCollection[index];
                if (linkComparisonResult.LinkComparisonStatus != LinkComparisonResultEnum.None)
                {
                    summarizeLinkCollection.Add(linkComparisonResult);
                }
            }

            return summarizeLinkCollection;
        }

        /// <summary>
        /// Generates the HTML output of attachments
        /// </summary>
        /// <param name="baselineWorkItemComparisonResult"></param>
        /// <param name="paraNum"></param>
        /// <returns></returns>
        private string GenerateWorkItemAttachmentsComparisonHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, int paraNum, int index, bool isSame)
        {
            // Same filtering and colours as the Word attachments section, but the date is written
            // exactly as stored, with no parsing or time zone shift.
            if (baselineWorkItemComparisonResult.AttachmentComparisonResultList == null)
            {
                return string.Empty;
            }

            AttachmentComparisonResultCollection attachmentComparisonResultCollection = baselineWorkItemComparisonResult.AttachmentComparisonResultList;

            // If summarize is true, then check if the work item have any attachements new or deleted
            if (this.ReportGenerationParametersProp.SummarizeReport)
            {
                attachmentComparisonResultCollection = this.GetSummarizeAttachmentComparisonResultList(baselineWorkItemComparisonResult.AttachmentComparisonResultList);
            }

            if (attachmentComparisonResultCollection == null)
            {
                return string.Empty;
            }

            var count = attachmentComparisonResultCollection.Count;

            // if summarize is true and no attachment change is found then skip to list all attachments
            if (this.ReportGenerationParametersProp.SummarizeReport && count <= 0)
            {
                return string.Empty;
            }

            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write("Attachments: ");
            writer.RenderEndTag();

            writer.WriteFullBeginTag("br/");

            if (count > 0)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                writer.RenderBeginTag(HtmlTextWriterTag.Table);

                #region Heading Row
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);

                writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.Write("Name");
                writer.RenderEndTag();

                writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.Write("Date Attached");
                writer.RenderEndTag();

                writer.RenderEndTag();
                #endregion

                for (int attachmentIndex = 0; attachmentIndex < count; attachmentIndex++)
                {
                    AttachmentComparisonResult attachmentComparisonResult = attachmentComparisonResultCollection[attachmentIndex];

                    if (attachmentComparisonResult != null)
                    {
                        bool isLastRow = attachmentIndex + 1 == count;

                        #region Set value attribute
                        string valueColor = "Black";
                        bool canStrikeThrough = false;
                        if (attachmentComparisonResult.AttachmentComparisonStatus == AttachmentComparisonResultEnum.Added)
                        {
                            valueColor = "Red";
                        }

                        if (attachmentComparisonResult.AttachmentComparisonStatus == AttachmentComparisonResultEnum.Deleted)
                        {
                            valueColor = "Red";
                            canStrikeThrough = true;
                        }

                        #endregion
                        writer.RenderBeginTag(HtmlTextWriterTag.Tr);

                        if (isLastRow)
                        {
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                        }

                        writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Color, valueColor);
                        if (canStrikeThrough)
                        {
                            writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                        }

                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                        writer.Write(attachmentComparisonResult.AttachmentName);
                        writer.RenderEndTag();

                        if (isLastRow)
                        {
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                        }

                        writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Color, valueColor);
                        if (canStrikeThrough)
                        {
                            writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                        }

                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                        writer.Write(attachmentComparisonResult.AttachmentDate);
                        writer.RenderEndTag();

                        writer.RenderEndTag();
                    }
                }

                writer.RenderEndTag();
            }
            else
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "15px");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.Write(this.NO_ATTACHMENTS);
                writer.RenderEndTag();
            }

            writer.RenderEndTag();
            return stringWriter.ToString();
        }

        /// <summary>
        /// Makes attachment comparison result list, which does not have attachment comparison result status as "Unchanged".
        /// </summary>
        /// <param name="attachmentComparisonResultCollection"></param>
        /// <returns></returns>
        private AttachmentComparisonResultCollection GetSummarizeAttachmentComparisonResultList(AttachmentComparisonResultCollection attachmentComparisonResultCollection)
        {
            // Keeps, in order, every attachment whose status is not None. The input list and each
            // element must be non-null, and an empty result makes the callers skip the block in
            // summary mode.
            AttachmentComparisonResultCollection summarizeAttachmentCollection = new AttachmentComparisonResultCollection();

            for (int index = 0; index < attachmentComparisonResultCollection.Count; index++)
            {
                AttachmentComparisonResult attachmentComparisonResult = attachmentComparisonResultCollection[index];
                if (attachmentComparisonResult.AttachmentComparisonStatus != AttachmentComparisonResultEnum.None)
                {
                    summarizeAttachmentCollection.Add(attachmentComparisonResult);
                }
            }

            return summarizeAttachmentCollection;
        }

        /// <summary>
        /// Makes the test case fields compatible so as to show steps as table
        /// </summary>
        /// <param name="value">object to be converted</param>
        /// <returns>returns the modified test case field</returns>
        public static object MakeTestCaseFieldValuesCompatibleHtml(object value)
        {
            // Rewrites test steps XML into HTML by plain string replacement. steps becomes a
            // full-width collapsed table, step a row and parameterizedString a bordered cell;
            // empty description tags are removed and attributes are kept. '<steps' is replaced
            // before '<step', because the shorter pattern would otherwise turn it into '<trs'. For
            // example, a steps tag with id 0 becomes a table tag keeping id 0. value must be
            // non-null.
            string val = value.ToString();

            string resultFinalString = val.Replace("<steps", "<table style=\"width: 100%;  border-collapse: collapse; \" class=\"wi-panel-table\"");
            resultFinalString = resultFinalString.Replace("</steps>", "</table>");
            resultFinalString = resultFinalString.Replace("<step", "<tr");
            resultFinalString = resultFinalString.Replace("</step>", "</tr>");
            resultFinalString = resultFinalString.Replace("<parameterizedString", "<td style=\" padding: 6px; border:1pt solid black; \"");
            resultFinalString = resultFinalString.Replace("</parameterizedString>", "</td>");
            resultFinalString = resultFinalString.Replace("<description/>", string.Empty);
            return resultFinalString;
        }

        /// <summary>
        /// Makes the test case fields compatible so as to show steps as table with highlight
        /// </summary>
        /// <param name="value">object to be converted</param>
        /// <returns>returns the modified test case field</returns>
        public object MakeTestCaseParameterValuesCompatibleHtml(object value)
        {
            // Maps diff markup to tags the report renders: del becomes strike, and ins becomes
            // span, so removed text is struck and inserted text loses its marker. Full-width
            // tables get border-collapse and the wi-panel-table class, matching both the one-space
            // and the two-space spellings of the style attribute. value must be non-null.
            string val = value.ToString();

            string resultFinalString = val.Replace("<del", "<strike");
            resultFinalString = resultFinalString.Replace("</del>", "</strike>");
            resultFinalString = resultFinalString.Replace("<ins", "<span");
            resultFinalString = resultFinalString.Replace("</ins>", "</span>");
            resultFinalString = resultFinalString.Replace("<table  style='width: 100%;'>", "<table style='width: 100%;border-collapse:collapse;' class='wi-panel-table'>");
            resultFinalString = resultFinalString.Replace("<table style='width: 100%;'>", "<table style='width: 100%;border-collapse:collapse;' class='wi-panel-table'>");
            return resultFinalString;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Encodes the Html Type content which doesnot contain Html tags.
        /// </summary>
        /// <param name="textWithHtmlTypeContent"></param>
        /// <returns></returns>
        private string EncodeHtmlTypeContent(string textWithHtmlTypeContent)
        {
            // HTML-encodes the text; for example, 'a < b & c' becomes 'a &lt; b &amp; c'.
            string encodedText = textWithHtmlTypeContent;

            encodedText = HttpUtility.HtmlEncode(textWithHtmlTypeContent);

            return encodedText;
        }

        /// <summary>
        /// Gets the corresponding value as per ComparisonStatusEnum value
        /// </summary>
        /// <param name="workItemComparisonResultEnum"></param>
        /// <returns></returns>
        private string GetStringFromComparisonStatusEnum(WorkItemComparisonResultEnum workItemComparisonResultEnum)
        {
            // Maps each of the five statuses to its display label, for example NoChange to 'No
            // Change'. Any other value returns an empty string, which leaves the Change Type cell
            // blank.
            if (workItemComparisonResultEnum == WorkItemComparisonResultEnum.Change)
            {
                return VAL_CHANGED;
            }

            if (workItemComparisonResultEnum == WorkItemComparisonResultEnum.NoChange)
            {
                return VAL_NO_CHANGE;
            }

            if (workItemComparisonResultEnum == WorkItemComparisonResultEnum.Deleted)
            {
                return VAL_DELETED;
            }

            if (workItemComparisonResultEnum == WorkItemComparisonResultEnum.Added)
            {
                return VAL_ADDED;
            }

            if (workItemComparisonResultEnum == WorkItemComparisonResultEnum.Removed)
            {
                return VAL_REMOVED;
            }

            return string.Empty;
        }

        #endregion
    }

    #endregion
}
