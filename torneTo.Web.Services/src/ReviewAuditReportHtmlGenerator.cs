/*
 * Builds one HTML audit report for a review and returns it as a string. It has a cover page, a
 * purpose page and a details section with one block per work item, and each block shows the item's
 * responses, discussion comments and linked work items. GenerateReport calls GenerateHtmlData,
 * which writes the outer document and pastes in the strings built by GetFrontPage, GetIndexPage
 * and GetWorkItemsDetails. Each section method creates its own StringWriter and HtmlTextWriter and
 * returns finished markup, so a fragment never shares a tag stack with its parent. Names, titles,
 * comments and other free text pass through EncodeHtmlTypeContent, while discussion content goes
 * through an HTML sanitizer so that its markup still renders. Attributes queued with AddAttribute
 * or AddStyleAttribute go onto the next RenderBeginTag, so moving a call changes which element
 * gets the style.
 */
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web;
using System.Web.UI;

namespace torneTo.Web.Services
{
    /// <summary>
    /// Set an instance up through one of the three constructors and ReportGenerationParametersProp,
    /// then call GenerateReport. Each call rebuilds the whole document from the current field
    /// values, and nothing is cached between calls.
    /// </summary>
    public class ReviewAuditReportHtmlGenerator
    {
        /// <summary>
        /// Supplies the image path, file name, work item IDs, author, creation time and the work
        /// item URL template. The front page and every heading read it, so it must be non-null
        /// before GenerateReport runs. Only the constructor that takes a bool creates it; the other
        /// two constructors leave it null until a caller assigns it.
        /// </summary>
        public CustomReportGenerationParamters ReportGenerationParametersProp { get; set; }

        /// <summary>
        /// Read by the methods whose names end in Original. Element 0 is the parent review item,
        /// the elements from index 1 on are its children, and each element's Tag is read as a
        /// Dictionary&lt;string, object&gt; of string values.
        /// </summary>
        public List<IServerElement> serverElements = new List<IServerElement>();
        /// <summary>
        /// Source for the main details section (headings, counts, responses, discussion, links) and
        /// for the work item count on the cover page. It defaults to an empty instance, so the
        /// details section has no work item blocks unless a caller supplies data.
        /// </summary>
        public ReviewAuditReportMetaData reportMetaData = new ReviewAuditReportMetaData();
        /// <summary>
        /// Stored by the constructor that takes a bool; the other two constructors leave it at
        /// false.
        /// </summary>
        bool isVSO;

        private const int MAXIMUM_IMAGE_WIDTH = 250;
        private const int MAXIMUM_IMAGE_HEIGHT = 250;
        /// <summary>
        /// Heading and link colour used by the purpose title, the section and work item headings,
        /// and the linked work item entries.
        /// </summary>
        private string colorA = "rgb(54,95,145)";
        private string colorB = "rgb(29,95,145)";
        private string colorC = "rgb(87,116,181)";
        private string VAL_CHANGED = "Changed";
        private string VAL_NO_CHANGE = "No Change";
        private string VAL_NOT_FOUND = "Not Found";
        private string NO_DESCRIPTION = "[No description]";
        private string NO_LINKS = "[No links]";
        private string NO_ATTACHMENTS = "[No attachments]";
        private string NO_TESTCASE_STEPS = "[No testcase steps]";

        /// <summary>
        /// This is the only constructor that creates ReportGenerationParametersProp. serverElements
        /// and reportMetaData keep their field defaults: an empty list and a new metadata object.
        /// </summary>
        public ReviewAuditReportHtmlGenerator(bool isVSO)
        {
            this.isVSO = isVSO;
            ReportGenerationParametersProp = new CustomReportGenerationParamters();
        }

        /// <summary>
        /// Replaces the element list but leaves ReportGenerationParametersProp null, so a caller
        /// must assign it before generating a report.
        /// </summary>
        public ReviewAuditReportHtmlGenerator(List<IServerElement> serverElements)
        {
            this.serverElements = serverElements;
        }

        /// <summary>
        /// Replaces the metadata used by the details section and by the cover page's count.
        /// ReportGenerationParametersProp stays null here and has to be set before GenerateReport.
        /// </summary>
        public ReviewAuditReportHtmlGenerator(ReviewAuditReportMetaData reportMetaData)
        {
            this.reportMetaData = reportMetaData;
        }

        /// <summary>
        /// Entry point for the report. It forwards its arguments unchanged: dateTimeFormat and
        /// tzoffset reach the response and discussion time formatting, and isTimeStampShow is
        /// passed through to CommonUtility.GetFormattedDateTimePattern with each parsed time.
        /// </summary>
        internal string GenerateReport(IPersistenceServer persistenceServer, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            return GenerateHtmlData(persistenceServer, dateTimeFormat, tzoffset, isTimeStampShow);
        }

        /// <summary>
        /// Puts the three sections in a fixed order (cover, purpose, details) inside body and div
        /// tags. A hidden marker span and a page-break div follow the cover and also the purpose
        /// page, so a printed report starts each of those sections on a new page.
        /// </summary>
        private string GenerateHtmlData(IPersistenceServer persistenceServer, string dateTimeFormat, float tzoffset = 0, bool isTimeStampShow = true)
        {
            StringWriter writer = new StringWriter();
            HtmlTextWriter html = new HtmlTextWriter(writer);
            // The doctype and the opening html tag are written as raw text and are not pushed on
            // the writer's tag stack, so the matching close is the literal "</html>" written at
            // the end rather than a RenderEndTag call.
            html.Write("<!DOCTYPE html>");
            html.Write("<html dir=\"ltr\" xmlns=\"http://www.w3.org/1999/xhtml\" lang=\"en\">");
            // WriteFullBeginTag and WriteEndTag write tags directly without using the stack. This
            // yields a head that holds an empty title element.
            html.WriteFullBeginTag("head");
            html.WriteFullBeginTag("title");
            html.WriteEndTag("title");
            html.WriteEndTag("head");

            // Body is opened through the tag stack. The font style queued on the next line goes
            // onto the div opened after it, not onto body, because queued attributes attach to the
            // next RenderBeginTag.
            html.RenderBeginTag("body");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontFamily, "Calibri");
            html.RenderBeginTag("div");

            // The cover page comes back as finished markup and is written verbatim inside the
            // Calibri div, so its text inherits that font.
            var frontPageHtml = GetFrontPage();
            html.Write(frontPageHtml);

            // The display:none style is consumed by this span. The marker text is present in the
            // markup but hidden when the page is rendered.
            html.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            html.RenderBeginTag(HtmlTextWriterTag.Span);
            html.Write("#$PAGE_BREAK$#");
            html.RenderEndTag();
            // An empty div with page-break-after: always forces a new printed page after the
            // cover.
            html.AddStyleAttribute("page-break-after", "always");
            html.RenderBeginTag(HtmlTextWriterTag.Div);
            html.RenderEndTag();

            // The purpose page is written next and gets the same hidden marker and page-break div
            // after it.
            var indexPageHtml = GetIndexPage();
            html.Write(indexPageHtml);
            html.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            html.RenderBeginTag(HtmlTextWriterTag.Span);
            html.Write("#$PAGE_BREAK$#");
            html.RenderEndTag();
            html.AddStyleAttribute("page-break-after", "always");
            html.RenderBeginTag(HtmlTextWriterTag.Div);
            html.RenderEndTag();

            // The details section is the last part and has no page break after it. The time
            // formatting arguments are passed down to the response and discussion tables.
            var workItemDetailsHtml = GetWorkItemsDetails(dateTimeFormat, tzoffset, isTimeStampShow);
            html.Write(workItemDetailsHtml);

            // The two RenderEndTag calls close, in stack order, the div opened for the font and
            // then body.
            html.RenderEndTag();
            html.RenderEndTag();
            html.Write("</html>");
            return writer.ToString();
        }

        /// <summary>
        /// Builds the cover page: a centred image from ImagePath, a title, then a one-row summary
        /// table with name, first work item ID, author, creation time and work item count. It needs
        /// FileName non-null and AllWorkItemIDs to hold at least one entry.
        /// </summary>
        private string GetFrontPage()
        {
            StringWriter writer = new StringWriter();
            HtmlTextWriter html = new HtmlTextWriter(writer);
            // The outer div holds the image and the title. The align attribute queued on the next
            // line goes onto the inner div, which centres the image.
            html.RenderBeginTag(HtmlTextWriterTag.Div);
            html.AddAttribute(HtmlTextWriterAttribute.Align, "center");
            html.RenderBeginTag(HtmlTextWriterTag.Div);
            html.AddAttribute(HtmlTextWriterAttribute.Src, ReportGenerationParametersProp.ImagePath);
            html.RenderBeginTag(HtmlTextWriterTag.Img);
            html.RenderEndTag();

            html.RenderEndTag();
            // WriteFullBeginTag("br/") writes the literal text "<br/>", so each of these calls is
            // a line break that bypasses the tag stack.
            html.WriteFullBeginTag("br/");
            html.WriteFullBeginTag("br/");

            // All four queued attributes go onto the title div: centred, dark blue, 18.5px and
            // weight 600.
            html.AddAttribute(HtmlTextWriterAttribute.Align, "center");
            html.AddStyleAttribute(HtmlTextWriterStyle.Color, "rgb(23,54,93)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "18.5px");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");
            html.RenderBeginTag(HtmlTextWriterTag.Div);
            html.Write("Legacy Audit Report");
            html.RenderEndTag();

            // After the break, RenderEndTag closes the outer div opened before the image, which
            // ends the image and title block.
            html.WriteFullBeginTag("br/");
            html.RenderEndTag();
            html.WriteFullBeginTag("br/");
            html.WriteFullBeginTag("br/");
            html.WriteFullBeginTag("br/");

            //Web Table
            html.RenderBeginTag(HtmlTextWriterTag.Div);
            // The collapse style and center alignment attach to the table opened two lines later.
            // The div before it is closed at the end of the method.
            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddAttribute(HtmlTextWriterAttribute.Align, "center");
            html.RenderBeginTag(HtmlTextWriterTag.Table);
            // Header row with five th cells. Each cell queues the same top and left borders, and
            // only the last cell adds a right border, so with collapsed borders each interior edge
            // is drawn only once.
            html.RenderBeginTag(HtmlTextWriterTag.Tr);
            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "14.5px");

            html.RenderBeginTag(HtmlTextWriterTag.Th);
            html.Write("Name");
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "14.5px");
            html.RenderBeginTag(HtmlTextWriterTag.Th);
            html.Write("WID");
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "14.5px");
            html.RenderBeginTag(HtmlTextWriterTag.Th);
            html.Write("Created by");
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "14.5px");
            html.RenderBeginTag(HtmlTextWriterTag.Th);
            html.Write("Created on");
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "14.5px");
            html.RenderBeginTag(HtmlTextWriterTag.Th);
            html.Write("No. of Work Items");
            html.RenderEndTag();

            html.RenderEndTag();//Tr
            html.RenderBeginTag(HtmlTextWriterTag.Tr);

            // Data cells add a bottom border to close the grid under the header row. The margin is
            // queued along with the other styles for each cell.
            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "14.5px");
            html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
            html.RenderBeginTag(HtmlTextWriterTag.Td);
            // FileName is trimmed and then passed to DecodeHtmlTypeContent, which URL-decodes and
            // then HTML-encodes it. For example, "  Q1%20audit<v2> " becomes "Q1 audit<v2>" and is
            // then written as "Q1 audit&lt;v2&gt;".
            html.Write(DecodeHtmlTypeContent(ReportGenerationParametersProp.FileName.Trim()));
            // After the cell text, a span of three dots in white text is added to the same cell.
            // Every cell in this row ends with one of these spans.
            html.AddStyleAttribute(HtmlTextWriterStyle.Color, "White");
            html.RenderBeginTag(HtmlTextWriterTag.Span);
            html.Write("...");
            html.RenderEndTag();
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "14.5px");
            html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
            html.RenderBeginTag(HtmlTextWriterTag.Td);
            // Only the first ID of AllWorkItemIDs is shown, through its ToString. An empty list
            // makes the index throw and stops the whole report.
            html.Write(ReportGenerationParametersProp.AllWorkItemIDs[0].ToString());
            html.AddStyleAttribute(HtmlTextWriterStyle.Color, "White");
            html.RenderBeginTag(HtmlTextWriterTag.Span);
            html.Write("...");
            html.RenderEndTag();
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "14.5px");
            html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
            html.RenderBeginTag(HtmlTextWriterTag.Td);
            // The author goes through the same URL-decode and HTML-encode step as the file name. A
            // value like "A%26B" comes out as "A&amp;B", which a browser shows as A&B.
            html.Write(DecodeHtmlTypeContent(ReportGenerationParametersProp.ReportAuthor));
            html.AddStyleAttribute(HtmlTextWriterStyle.Color, "White");
            html.RenderBeginTag(HtmlTextWriterTag.Span);
            html.Write("...");
            html.RenderEndTag();
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "14.5px");
            html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
            html.RenderBeginTag(HtmlTextWriterTag.Td);
            // The creation time is written exactly as ReportGenerationParametersProp supplies it,
            // with no formatting or encoding applied here.
            html.Write(ReportGenerationParametersProp.FileCreationDateTime);
            html.AddStyleAttribute(HtmlTextWriterStyle.Color, "White");
            html.RenderBeginTag(HtmlTextWriterTag.Span);
            html.Write("...");
            html.RenderEndTag();
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "14.5px");
            html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
            html.RenderBeginTag(HtmlTextWriterTag.Td);
            // The count is taken from reportMetaData, not from ReportGenerationParametersProp, so
            // a generator built from the server element list shows whatever count its default
            // metadata holds.
            html.Write(reportMetaData.WorkItemCount);
            html.AddStyleAttribute(HtmlTextWriterStyle.Color, "White");
            html.RenderBeginTag(HtmlTextWriterTag.Span);
            html.Write("...");
            html.RenderEndTag();
            html.RenderEndTag();

            // The three closes end, in order, the data row, the table and the div opened before
            // the table.
            html.RenderEndTag();//Tr

            html.RenderEndTag();//Table
            html.RenderEndTag();//Div
            return writer.ToString();
        }

        /// <summary>
        /// Builds the second page: a "Purpose:" heading in colorA followed by a fixed black
        /// paragraph. Nothing on this page comes from report data.
        /// </summary>
        private string GetIndexPage()
        {
            StringWriter writer = new StringWriter();
            HtmlTextWriter html = new HtmlTextWriter(writer);
            html.AddStyleAttribute(HtmlTextWriterStyle.Color, colorA);
            html.RenderBeginTag(HtmlTextWriterTag.Div);
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "14.5px");
            html.RenderBeginTag(HtmlTextWriterTag.Span);

            html.AddStyleAttribute(HtmlTextWriterStyle.Color, colorA);
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "14.5px");
            html.Write("Purpose:");
            html.RenderEndTag();
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
            html.RenderBeginTag(HtmlTextWriterTag.Div);
            html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "14.5px");
            html.RenderBeginTag(HtmlTextWriterTag.Span);
            html.Write("The purpose of Legacy audit report is to provide details of all the work items in a Review. It provides complete status regarding who has approved, rejected or reviewed the review items.");
            html.RenderEndTag();
            html.RenderEndTag();
            return writer.ToString();
        }

        /// <summary>
        /// Builds a response table from a nested dictionary. The outer key is the approver and
        /// becomes the first cell of a row. Each inner entry's key is the status, and its list
        /// holds comment, time and revision at indexes 0, 1 and 2. Every cell value is HTML-encoded
        /// except the revision, which is either "-" or a string that parsed as an integer.
        /// </summary>
        private string GetWorkItemDetailsTableOriginal(int para, IServerElement serverElement, Dictionary<string, Dictionary<string, List<string>>> responseDictionary)
        {
            StringWriter writer = new StringWriter();
            HtmlTextWriter html = new HtmlTextWriter(writer);

            // Collapse style for the table. The five th cells that follow share the same border
            // and font queue, and only the Comment header gets the right border and the 300px
            // width.
            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.RenderBeginTag(HtmlTextWriterTag.Table);

            html.RenderBeginTag(HtmlTextWriterTag.Tr);
            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
            html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
            html.RenderBeginTag(HtmlTextWriterTag.Th);
            html.Write("Approver");
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
            html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
            html.RenderBeginTag(HtmlTextWriterTag.Th);
            html.Write("Status");
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
            html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
            html.RenderBeginTag(HtmlTextWriterTag.Th);
            html.Write("Response Rev. ID");
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
            html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
            html.RenderBeginTag(HtmlTextWriterTag.Th);
            html.Write("Response Time");
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.Width, "300px");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
            html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
            html.RenderBeginTag(HtmlTextWriterTag.Th);
            html.Write("Comment");
            html.RenderEndTag();
            html.RenderEndTag(); //Tr

            // One row per outer entry. The approver text in the first cell is HTML-encoded, so
            // markup characters in it show as text.
            foreach (var responder in responseDictionary)
            {
                var guid = responder.Key;
                var value = responder.Value;
                html.RenderBeginTag(HtmlTextWriterTag.Tr);

                html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                html.RenderBeginTag(HtmlTextWriterTag.Td);
                html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
                html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                html.RenderBeginTag(HtmlTextWriterTag.Span);
                html.Write(EncodeHtmlTypeContent(guid));
                html.RenderEndTag();
                html.RenderEndTag(); //Td

                // The row opened for the approver is closed at the end of this inner loop body.
                // With one inner entry per approver, each row therefore has five cells, matching
                // the five headers.
                foreach (var item in value)
                {
                    var key = item.Key;
                    var list = item.Value;

                    html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                    html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-", "1pt solid rgb(79,129,189)");
                    html.RenderBeginTag(HtmlTextWriterTag.Td);
                    html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
                    html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                    html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                    html.RenderBeginTag(HtmlTextWriterTag.Span);
                    html.Write(EncodeHtmlTypeContent(key));
                    html.RenderEndTag();
                    html.RenderEndTag(); //Td

                    html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                    html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                    html.RenderBeginTag(HtmlTextWriterTag.Td);
                    html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                    html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
                    html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                    html.RenderBeginTag(HtmlTextWriterTag.Span);
                    // The revision is shown only when the list has exactly three items. For
                    // example, "7" displays 7, while "0" or "abc" display "-", and a list of any
                    // other length leaves the cell empty.
                    var itemRev = string.Empty;
                    if (list.Count == 3)
                    {
                        int response;
                        var responseRevParsed = int.TryParse(list[2], out response);
                        if (!responseRevParsed || response.Equals(0))
                        {
                            itemRev = "-";
                        }
                        else
                        {
                            itemRev = list[2].ToString();
                        }
                    }
                    html.Write(itemRev);
                    html.RenderEndTag();
                    html.RenderEndTag(); //Td

                    html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                    html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                    html.RenderBeginTag(HtmlTextWriterTag.Td);
                    html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                    html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
                    html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                    html.RenderBeginTag(HtmlTextWriterTag.Span);
                    // The response time is the list's second item, shown only when the list has
                    // exactly three items; otherwise the cell is empty.
                    var dateString = string.Empty;
                    if (list.Count == 3)
                    {
                        dateString = list[1];
                    }
                    html.Write(EncodeHtmlTypeContent(dateString));
                    html.RenderEndTag();
                    html.RenderEndTag(); //Td

                    html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                    html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute(HtmlTextWriterStyle.Width, "300px");
                    html.RenderBeginTag(HtmlTextWriterTag.Td);
                    html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
                    html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                    html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                    html.RenderBeginTag(HtmlTextWriterTag.Span);
                    // The comment is the list's first item and is shown for lists of two or more
                    // items. A list with zero or one item leaves the Comment cell empty.
                    var comments = string.Empty;
                    if (list.Count > 1)
                    {
                        comments = list[0];
                    }
                    html.Write(EncodeHtmlTypeContent(comments));
                    html.RenderEndTag();
                    html.RenderEndTag(); //Td
                    // This closes the row opened for the approver, after the four cells built from
                    // the inner entry.
                    html.RenderEndTag(); //Tr
                }
            }

            html.RenderEndTag(); //Table
            return writer.ToString();
        }

        /// <summary>
        /// Returns a single table row whose one cell spans seven columns and holds a nested table
        /// of discussion entries for one responder. The caller writes it straight into its own
        /// seven-column table, so the returned markup must stay a complete row.
        /// </summary>
        private string GetDiscussionDetailsTable(Dictionary<string, DiscussionModelCollection> discussionModelCollection, string responderKey, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            StringWriter writer = new StringWriter();
            HtmlTextWriter html = new HtmlTextWriter(writer);

            // Outer row and spanning cell. The colspan of 7 matches the seven headers in
            // GetWorkItemDetailsTable, so the nested table takes the full width of the parent
            // table.
            html.RenderBeginTag(HtmlTextWriterTag.Tr);

            html.AddAttribute(HtmlTextWriterAttribute.Colspan, "7");
            html.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "5");
            html.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
            html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
            html.RenderBeginTag(HtmlTextWriterTag.Td);

            // The nested table fills its cell at 100% width. Its header row, in bold, has four
            // cells: #, Name, Response Time and Comment.
            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
            html.AddStyleAttribute(HtmlTextWriterStyle.BorderColor, "#DEEAF6");
            html.RenderBeginTag(HtmlTextWriterTag.Table);

            html.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");
            html.RenderBeginTag(HtmlTextWriterTag.Tr);//Tr Start
            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
            html.AddAttribute(HtmlTextWriterAttribute.Width, "50px");
            html.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
            html.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
            html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
            html.RenderBeginTag(HtmlTextWriterTag.Td);
            html.Write("#");
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
            html.AddAttribute(HtmlTextWriterAttribute.Width, "200px");
            html.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
            html.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
            html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
            html.AddStyleAttribute("vertical-align", "top");
            html.RenderBeginTag(HtmlTextWriterTag.Td);
            html.Write("Name");
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
            html.AddAttribute(HtmlTextWriterAttribute.Width, "200px");
            html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
            html.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
            html.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
            html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
            html.AddStyleAttribute("vertical-align", "top");
            html.RenderBeginTag(HtmlTextWriterTag.Td);
            html.Write("Response Time");
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
            html.AddAttribute(HtmlTextWriterAttribute.Width, "250px");
            html.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
            html.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
            html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
            html.AddStyleAttribute("vertical-align", "top");
            html.RenderBeginTag(HtmlTextWriterTag.Td);
            html.Write("Comment");
            html.RenderEndTag();

            html.RenderEndTag(); //Tr end


            // The counter numbers the entries from 1 in the order the collection yields them, so
            // the first comment is shown as "1.".
            var counter = 0;
            // Plain indexer lookup: responderKey must be present in the dictionary, or a
            // KeyNotFoundException ends report generation. GetWorkItemDetailsTable passes the
            // responder ID as this key.
            DiscussionModelCollection discussionCollection = discussionModelCollection[responderKey];

            // With no entries, one row of three "N/A" cells is written; the loop below then adds
            // nothing. The row has three cells under four headers, so its cells line up with the
            // first three header columns.
            if (discussionCollection.Count == 0)
            {
                html.RenderBeginTag(HtmlTextWriterTag.Tr);
                html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
                html.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                html.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Td);
                html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
                html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                html.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                html.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Span);
                html.Write("N/A");
                html.RenderEndTag();

                html.RenderEndTag(); //Td
                html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
                html.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                html.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Td);
                html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
                html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                html.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                html.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Span);
                html.Write("N/A");
                html.RenderEndTag();

                html.RenderEndTag(); //Td
                html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
                html.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                html.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Td);
                html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
                html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                html.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                html.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Span);
                html.Write("N/A");
                html.RenderEndTag();

                html.RenderEndTag(); //Td

                html.RenderEndTag();//Tr

            }

            // One row per discussion entry, with four cells: running number, encoded name,
            // timestamp and content.
            foreach (var discusionModel in discussionCollection)
            {
                counter++;
                html.RenderBeginTag(HtmlTextWriterTag.Tr);

                html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
                html.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                html.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Td);
                html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
                html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                html.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                html.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Span);
                html.Write(counter.ToString() + ".");
                html.RenderEndTag();

                html.RenderEndTag(); //Td
                html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
                html.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                html.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Td);
                html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
                html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                html.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                html.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Span);

                html.Write(EncodeHtmlTypeContent(discusionModel.Name));
                html.RenderEndTag();

                html.RenderEndTag(); //Td
                html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
                html.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                html.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Td);
                html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
                html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                html.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                html.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");

                html.RenderBeginTag(HtmlTextWriterTag.Span);
                // A null timestamp is passed on as is. Without a dateTimeFormat the raw string is
                // kept. With a format, the string is parsed using invariant culture; on success it
                // is reformatted by CommonUtility with tzoffset and isTimeStampShow, and on
                // failure the raw string is shown.
                var timeStamp = discusionModel.TimeStamp;
                if (timeStamp != null)
                {
                    if (dateTimeFormat == null)
                    {
                        timeStamp = discusionModel.TimeStamp;
                    }
                    else
                    {
                        DateTime dateTime;
                        var result = DateTime.TryParse(timeStamp, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
                        if (result)
                        {
                            timeStamp = CommonUtility.GetFormattedDateTimePattern(dateTime, dateTimeFormat, tzoffset, false, isTimeStampShow);
                        }
                        else
                        {
                            timeStamp = discusionModel.TimeStamp;
                        }
                    }
                }
                // Whatever timestamp text was chosen above is HTML-encoded before being written,
                // including the reformatted value.
                html.Write(EncodeHtmlTypeContent(timeStamp));
                html.RenderEndTag();

                html.RenderEndTag(); //Td
                html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
                html.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                html.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Td);
                html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
                html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                html.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                html.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Span);
                // Content is not HTML-encoded. Non-empty content is run through a new Ganss.Xss
                // HtmlSanitizer for each row and written as markup, so allowed formatting renders.
                // Null or empty content is written unchanged.
                html.Write(string.IsNullOrEmpty(discusionModel.Content) ? discusionModel.Content : new Ganss.Xss.HtmlSanitizer().Sanitize(discusionModel.Content));
                html.RenderEndTag();
                html.RenderEndTag(); //Td
                html.RenderEndTag(); //Tr
            }

            // Closes the nested table, the spanning cell and the outer row, in that order, so the
            // returned string is a complete row.
            html.RenderEndTag(); //Table
            html.RenderEndTag(); //Td

            html.RenderEndTag(); //Tr
            return writer.ToString();
        }

        /// <summary>
        /// Returns two rows for the caller's seven-column table: a shaded "Linked Work items" title
        /// row, then one spanning cell with a numbered line for each link stored under linksKey. A
        /// key that is missing, like an empty collection, gives an empty cell and is not an error.
        /// </summary>
        private string GetAssociatedLinksInfoDetailsTable(Dictionary<string, ReviewAuditReportAssociatedLinksInfoCollection> associatedLinksInfoCollection, string linksKey)
        {
            StringWriter writer = new StringWriter();
            HtmlTextWriter html = new HtmlTextWriter(writer);

            // The background colour goes onto the title row. The border, colspan, bold and margin
            // styles that follow go onto its single cell.
            html.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, "#DEEAF6");
            html.RenderBeginTag(HtmlTextWriterTag.Tr);
            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
            html.AddAttribute(HtmlTextWriterAttribute.Colspan, "7");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");
            html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
            html.RenderBeginTag(HtmlTextWriterTag.Td);

            html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
            html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
            html.RenderBeginTag(HtmlTextWriterTag.Span);
            html.Write("Linked Work items");
            html.RenderEndTag();

            html.RenderEndTag();
            html.RenderEndTag();

            // The second row has one cell spanning all seven columns. Each link is written in it
            // as its own div.
            html.RenderBeginTag(HtmlTextWriterTag.Tr);
            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
            html.AddAttribute(HtmlTextWriterAttribute.Colspan, "7");
            html.RenderBeginTag(HtmlTextWriterTag.Td);

            var counter = 0;
            // Starts with an empty collection, so the loop below has nothing to walk when the
            // dictionary has no entry for linksKey.
            ReviewAuditReportAssociatedLinksInfoCollection associatedLinks = new ReviewAuditReportAssociatedLinksInfoCollection();
            if (associatedLinksInfoCollection.ContainsKey(linksKey))
            {
                associatedLinks = associatedLinksInfoCollection[linksKey];
            }


            // For each link: a coloured "n." span, then an anchor whose text is the work item type
            // and target ID, then the title in black. The div opened for the link is closed after
            // the title span.
            foreach (var links in associatedLinks)
            {
                counter++;
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.RenderBeginTag(HtmlTextWriterTag.Div);
                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                html.AddStyleAttribute(HtmlTextWriterStyle.Color, colorA);
                html.RenderBeginTag(HtmlTextWriterTag.Span);
                html.Write(counter.ToString() + ".");
                html.RenderEndTag();

                // Every occurrence of the literal token "openedWorkItemId" in WorkItemUrl is
                // replaced by the target ID. For example, "x/openedWorkItemId" with target 42
                // becomes "x/42". The headings build their links the same way.
                var urlAssociatedWorkitemLink = ReportGenerationParametersProp.WorkItemUrl.Replace("openedWorkItemId", links.WorkItemTargetId.ToString());
                html.AddAttribute(HtmlTextWriterAttribute.Href, urlAssociatedWorkitemLink);
                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                html.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "none");
                html.RenderBeginTag(HtmlTextWriterTag.A);

                html.AddStyleAttribute(HtmlTextWriterStyle.Color, colorA);
                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                html.RenderBeginTag(HtmlTextWriterTag.Span);
                // The type and ID are joined with a space before encoding, so the link reads, for
                // example, "Bug 42".
                html.Write(EncodeHtmlTypeContent(links.WorkItemType + " " + links.WorkItemTargetId.ToString()));
                html.RenderEndTag();
                html.RenderEndTag();

                html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                html.RenderBeginTag(HtmlTextWriterTag.Span);
                // A leading space separates the title from the link text. The space and title are
                // encoded together.
                html.Write(EncodeHtmlTypeContent(" " + links.Title));
                html.RenderEndTag();
                html.RenderEndTag();
            }
            // Closes the spanning cell and the second row. The two rows are returned as one
            // string.
            html.RenderEndTag();//Td
            html.RenderEndTag();//Tr

            return writer.ToString();
        }

        /// <summary>
        /// Builds one work item's table: a seven-column header, then for each responder a summary
        /// row. When the item has discussion data, a "Comments" label row and a discussion row
        /// follow, and when it has links, the linked work item rows follow. With no responses, a
        /// single row of seven "N/A" cells is written instead. The para argument takes no part in
        /// the output.
        /// </summary>
        private string GetWorkItemDetailsTable(int para, ReviewAuditReportResponsesDataCollection responsesDataCollection, Dictionary<string, DiscussionModelCollection> discussionModelCollection,
            Dictionary<string, ReviewAuditReportAssociatedLinksInfoCollection> associatedLinksInfoCollection, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            StringWriter writer = new StringWriter();
            HtmlTextWriter html = new HtmlTextWriter(writer);

            // The table gets all four borders. The header row's dark blue background, white text
            // and bold weight are queued just before its Tr so that they apply to the whole row.
            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
            html.RenderBeginTag(HtmlTextWriterTag.Table);

            // Seven header cells: Role, Name, Action, Response Rev. ID, Response Time, Decision
            // and Comment. The spanning rows added later use colspan 7 to match this count.
            html.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, "#2E74B5");
            html.AddStyleAttribute(HtmlTextWriterStyle.Color, "white");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");
            html.RenderBeginTag(HtmlTextWriterTag.Tr);
            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
            html.AddStyleAttribute(HtmlTextWriterStyle.Width, "100px");
            html.AddStyleAttribute("vertical-align", "top");
            html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
            html.RenderBeginTag(HtmlTextWriterTag.Td);
            html.Write("Role");
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
            html.AddStyleAttribute(HtmlTextWriterStyle.Width, "150px");
            html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
            html.AddStyleAttribute("vertical-align", "top");
            html.RenderBeginTag(HtmlTextWriterTag.Td);
            html.Write("Name");
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
            html.AddStyleAttribute(HtmlTextWriterStyle.Width, "100px");
            html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
            html.AddStyleAttribute("vertical-align", "top");
            html.RenderBeginTag(HtmlTextWriterTag.Td);
            html.Write("Action");
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
            html.AddStyleAttribute(HtmlTextWriterStyle.Width, "100px");
            html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
            html.AddStyleAttribute("vertical-align", "top");
            html.RenderBeginTag(HtmlTextWriterTag.Td);
            html.Write("Response Rev. ID");
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
            html.AddStyleAttribute(HtmlTextWriterStyle.Width, "100px");
            html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
            html.AddStyleAttribute("vertical-align", "top");
            html.RenderBeginTag(HtmlTextWriterTag.Td);
            html.Write("Response Time");
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
            html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
            html.AddStyleAttribute("vertical-align", "top");
            html.RenderBeginTag(HtmlTextWriterTag.Td);
            html.Write("Decision");
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
            html.AddStyleAttribute(HtmlTextWriterStyle.Width, "300px");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
            html.AddStyleAttribute(HtmlTextWriterStyle.Width, "300px");
            html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
            html.AddStyleAttribute("vertical-align", "top");
            html.RenderBeginTag(HtmlTextWriterTag.Td);
            html.Write("Comment");
            html.RenderEndTag();

            html.RenderEndTag(); //Tr

            // A null or empty collection goes to the else branch, which writes the N/A row, so the
            // table never has only a header.
            if (responsesDataCollection != null && responsesDataCollection.Count > 0)
            {

                foreach (var responseData in responsesDataCollection)
                {
                    // Entries that are null, or whose ResponderId is null or empty, produce no row
                    // at all, and their discussion and links are skipped too, since those are
                    // looked up by ResponderId.
                    if (string.IsNullOrEmpty(responseData?.ResponderId))
                    {
                        continue;
                    }


                    // The Name column shows ResponderName, while the discussion and link lookups
                    // below use ResponderId. Two responders with the same name still get their own
                    // comments and links.
                    var responserKey = responseData.ResponderName;
                    // Each responder row is shaded light blue and bold, which sets it apart from
                    // the discussion and link rows that follow it.
                    html.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, "#BDD6EE");
                    html.AddStyleAttribute(HtmlTextWriterStyle.Color, "black");
                    html.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");
                    html.RenderBeginTag(HtmlTextWriterTag.Tr);
                    html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                    html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                    html.AddStyleAttribute("vertical-align", "top");
                    html.RenderBeginTag(HtmlTextWriterTag.Td);
                    html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                    html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                    html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                    html.AddStyleAttribute("vertical-align", "top");
                    html.RenderBeginTag(HtmlTextWriterTag.Span);
                    html.Write(EncodeHtmlTypeContent(responseData.Role));
                    html.RenderEndTag();
                    html.RenderEndTag(); //Td

                    html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                    html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                    html.AddStyleAttribute("vertical-align", "top");
                    html.RenderBeginTag(HtmlTextWriterTag.Td);
                    html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                    html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                    html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                    html.AddStyleAttribute("vertical-align", "top");
                    html.RenderBeginTag(HtmlTextWriterTag.Span);
                    html.Write(EncodeHtmlTypeContent(responserKey));
                    html.RenderEndTag();
                    html.RenderEndTag(); //Td

                    html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                    html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                    html.AddStyleAttribute("vertical-align", "top");
                    html.RenderBeginTag(HtmlTextWriterTag.Td);
                    html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                    html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                    html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                    html.AddStyleAttribute("vertical-align", "top");
                    html.RenderBeginTag(HtmlTextWriterTag.Span);
                    // The Status value goes into the column headed Action.
                    html.Write(EncodeHtmlTypeContent(responseData.Status));
                    html.RenderEndTag();
                    html.RenderEndTag(); //Td

                    html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                    html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                    html.AddStyleAttribute("vertical-align", "top");
                    html.RenderBeginTag(HtmlTextWriterTag.Td);
                    html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                    html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                    html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                    html.AddStyleAttribute("vertical-align", "top");
                    html.RenderBeginTag(HtmlTextWriterTag.Span);
                    // Same revision rule as the other response table: a value that parses to a
                    // non-zero integer is shown as given, while "0", empty or non-numeric values
                    // show "-". For example, "12" shows 12 and "abc" shows "-".
                    var itemRev = string.Empty;
                    int response;
                    var responseRevParsed = int.TryParse(responseData.ReviewingItemResponseRev, out response);
                    if (!responseRevParsed || response.Equals(0))
                    {
                        itemRev = "-";
                    }
                    else
                    {
                        itemRev = responseData.ReviewingItemResponseRev;
                    }

                    html.Write(itemRev);
                    html.RenderEndTag();
                    html.RenderEndTag(); //Td

                    html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                    html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                    html.AddStyleAttribute("vertical-align", "top");
                    html.RenderBeginTag(HtmlTextWriterTag.Td);
                    html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                    html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                    html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                    html.AddStyleAttribute("vertical-align", "top");
                    html.RenderBeginTag(HtmlTextWriterTag.Span);

                    // ResponseTime is parsed with invariant culture. Without a dateTimeFormat, a
                    // parsed time is written with invariant ToString. With a format, CommonUtility
                    // formats it using tzoffset and isTimeStampShow. An unparseable or null time
                    // is shown as the invariant text of DateTime.MaxValue.
                    var timeStampString = string.Empty;
                    DateTime timeStamp;

                    var result = DateTime.TryParse(responseData.ResponseTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out timeStamp);
                    if (result)
                    {
                        if (dateTimeFormat == null)
                        {
                            timeStampString = timeStamp.ToString(CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            timeStampString = CommonUtility.GetFormattedDateTimePattern(timeStamp, dateTimeFormat, tzoffset, false, isTimeStampShow);
                        }
                    }
                    else
                    {
                        var timeStampValue = DateTime.MaxValue;
                        timeStampString = timeStampValue.ToString(CultureInfo.InvariantCulture);
                    }
                    html.Write(timeStampString.ToString());
                    html.RenderEndTag();


                    html.RenderEndTag(); //Td

                    html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                    html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                    html.AddStyleAttribute("vertical-align", "top");
                    html.RenderBeginTag(HtmlTextWriterTag.Td);
                    html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                    html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
                    html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                    html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                    html.AddStyleAttribute("vertical-align", "top");
                    html.RenderBeginTag(HtmlTextWriterTag.Span);

                    // An empty or null Decision shows "N/A". Anything else is HTML-encoded, so a
                    // value containing markup shows literally.
                    if (string.IsNullOrEmpty(responseData.Decision))
                    {
                        html.Write("N/A");
                    }
                    else
                    {
                        html.Write(EncodeHtmlTypeContent(responseData.Decision));
                    }

                    html.RenderEndTag();
                    html.RenderEndTag(); //Td

                    html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                    html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
                    html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                    html.AddStyleAttribute("vertical-align", "top");
                    html.RenderBeginTag(HtmlTextWriterTag.Td);
                    html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                    html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
                    html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                    html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                    html.AddStyleAttribute("vertical-align", "top");
                    html.RenderBeginTag(HtmlTextWriterTag.Span);

                    // Comments follow the same rule: "N/A" when null or empty, otherwise encoded
                    // text.
                    if (string.IsNullOrEmpty(responseData.Comments))
                    {
                        html.Write("N/A");
                    }
                    else
                    {
                        html.Write(EncodeHtmlTypeContent(responseData.Comments));
                    }

                    html.RenderEndTag();
                    html.RenderEndTag();

                    // Ends the responder's summary row before any discussion or link rows are
                    // written after it.
                    html.RenderEndTag(); //Tr

                    // The discussion block is written only when the dictionary has at least one
                    // entry. It then looks up this responder's ID with a plain indexer, so in a
                    // non-empty dictionary every responder with an ID needs an entry, even if that
                    // entry is an empty collection.
                    if (discussionModelCollection != null && discussionModelCollection.Count > 0)
                    {
                        // The label row's cell spans seven columns and is shaded and bold, and it
                        // holds the single word "Comments" above the discussion row.
                        html.RenderBeginTag(HtmlTextWriterTag.Tr);

                        html.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, "#DEEAF6");
                        html.AddAttribute(HtmlTextWriterAttribute.Colspan, "7");
                        html.AddStyleAttribute(HtmlTextWriterStyle.PaddingRight, "0");
                        html.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");
                        html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                        html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                        html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                        html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
                        html.AddStyleAttribute(HtmlTextWriterStyle.Margin, "5px");
                        html.RenderBeginTag(HtmlTextWriterTag.Td);

                        html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
                        html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                        html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                        html.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                        html.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
                        html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                        html.RenderBeginTag(HtmlTextWriterTag.Span);
                        html.Write("Comments");
                        html.RenderEndTag();

                        html.RenderEndTag();
                        html.RenderEndTag();

                        // The returned discussion row is written straight into this table, after
                        // the label row and inside the same responder group.
                        var discussionTableHtml = GetDiscussionDetailsTable(discussionModelCollection, responseData.ResponderId, dateTimeFormat, tzoffset, isTimeStampShow);
                        html.Write(discussionTableHtml);
                    }

                    // Links are checked per responder with ContainsKey inside the called method,
                    // so a responder without links gets only the title row and an empty cell.
                    if (associatedLinksInfoCollection != null && associatedLinksInfoCollection.Count > 0)
                    {
                        var associatedLinksInfoCollectionHtml = GetAssociatedLinksInfoDetailsTable(associatedLinksInfoCollection, responseData.ResponderId);
                        html.Write(associatedLinksInfoCollectionHtml);
                    }
                }
            }
            else
            {
                // Fallback row for an item with no responses: seven "N/A" cells styled like a
                // responder row, one under each header.
                html.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, "#BDD6EE");
                html.AddStyleAttribute(HtmlTextWriterStyle.Color, "black");
                html.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");
                html.RenderBeginTag(HtmlTextWriterTag.Tr);
                html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Td);
                html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Span);
                html.Write("N/A");
                html.RenderEndTag();
                html.RenderEndTag(); //Td

                html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Td);
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Span);
                html.Write("N/A");
                html.RenderEndTag();
                html.RenderEndTag(); //Td

                html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Td);
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Span);
                html.Write("N/A");
                html.RenderEndTag();
                html.RenderEndTag(); //Td

                html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Td);
                html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Span);
                html.Write("N/A");
                html.RenderEndTag();
                html.RenderEndTag(); //Td

                html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Td);
                html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Span);
                html.Write("N/A");
                html.RenderEndTag();
                html.RenderEndTag(); //Td

                html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Td);
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
                html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Span);
                html.Write("N/A");
                html.RenderEndTag();
                html.RenderEndTag(); //Td

                html.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                html.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Td);
                html.AddStyleAttribute(HtmlTextWriterStyle.MarginLeft, "5px");
                html.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
                html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "13px");
                html.AddStyleAttribute("vertical-align", "top");
                html.RenderBeginTag(HtmlTextWriterTag.Span);
                html.Write("N/A");
                html.RenderEndTag();
                html.RenderEndTag(); //Td

                html.RenderEndTag(); //Tr
            }
            // Closes the table. The string returned is the complete table for one work item.
            html.RenderEndTag(); //Table
            return writer.ToString();
        }

        /// <summary>
        /// Builds the details section from serverElements. Element 0 gives the main heading through
        /// values stored in its Tag dictionary. Each later element gets a subheading and, when its
        /// Tag holds a "ResponseDictionary" entry of the nested dictionary type, a response table.
        /// Children are numbered from 1 upward.
        /// </summary>
        private string GetWorkItemsDetailsOriginal()
        {
            StringWriter writer = new StringWriter();
            HtmlTextWriter html = new HtmlTextWriter(writer);

            html.RenderBeginTag(HtmlTextWriterTag.Div);
            html.AddStyleAttribute(HtmlTextWriterStyle.Color, colorA);
            html.RenderBeginTag("h1");
            html.Write("Review Details");
            html.RenderEndTag();


            // The list must have at least one element, and the parent's Tag must be a
            // Dictionary<string, object> that holds all six keys read below; a missing key throws
            // KeyNotFoundException.
            IServerElement parentElement = serverElements[0];
            var parentTag = parentElement.Tag as Dictionary<string, object>;

            // Boolean.Parse accepts only "True" or "False" in any letter case, with surrounding
            // spaces allowed. A null value or any other text throws, so the flags must be stored
            // as those strings.
            bool approvalAsPackage = Boolean.Parse(parentTag["ig.review.management.ar.cp.approval.as.package"] as string);
            bool signatureRequired = Boolean.Parse(parentTag["ig.review.management.ar.cp.signature.required"] as string);
            string approvalPurpose = parentTag["ig.review.management.ar.cp.purpose"] as string;
            string totalApprovedCount = parentTag["ig.review.management.ar.cp.all.approved.request.count"] as string;
            string totalRejectedCount = parentTag["ig.review.management.ar.cp.all.rejected.request.count"] as string;
            string totalNoResponseCount = parentTag["ig.review.management.ar.cp.all.noresponse.request.count"] as string;
            // The reviewed count is passed as an empty string, so this heading's count line reads
            // "Responded:  -" with nothing between the label and the dash.
            var mainHeader = GenerateWorkItemMainHeadingHtml(1, parentElement.Title, parentElement.Id.ToString(), approvalAsPackage, signatureRequired, approvalPurpose,
                totalApprovedCount, totalRejectedCount, totalNoResponseCount, "");
            html.Write(mainHeader);

            int counter = 1;
            // The loop starts at index 1 because index 0 is the parent already shown in the main
            // heading. counter starts at 1, so the element at index 1 becomes item 1.1.
            for (int i = 1; i < serverElements.Count; i++)
            {
                var child = serverElements[i];
                var childTag = child.Tag as Dictionary<string, object>;
                // A div holding only spaces is written before each child.
                html.RenderBeginTag(HtmlTextWriterTag.Div);
                html.Write("   ");
                html.RenderEndTag();

                html.RenderBeginTag(HtmlTextWriterTag.Div);
                var subHeader = GenerateWorkItemDetailHtmlOriginal(counter, child);
                html.Write(subHeader);
                html.RenderEndTag();

                // A child whose Tag is not a dictionary, lacks the key, or holds a value of
                // another type gets only its subheading and no table.
                if (childTag != null && childTag.ContainsKey("ResponseDictionary"))
                {
                    var responseDictionary = childTag["ResponseDictionary"] as Dictionary<string, Dictionary<string, List<string>>>;
                    if (responseDictionary != null)
                    {
                        html.RenderBeginTag(HtmlTextWriterTag.Div);
                        var table = GetWorkItemDetailsTableOriginal(counter, child, responseDictionary);
                        html.Write(table);
                        html.RenderEndTag();

                    }
                }
                counter++;
            }

            html.RenderEndTag();
            return writer.ToString();
        }

        /// <summary>
        /// Builds the details section from reportMetaData. The review heading comes first, then one
        /// block for each entry in WorkItemMetaDataCollection, holding a subheading and a response
        /// table. The date and time arguments are passed on to each table.
        /// </summary>
        private string GetWorkItemsDetails(string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            StringWriter writer = new StringWriter();
            HtmlTextWriter html = new HtmlTextWriter(writer);

            html.RenderBeginTag(HtmlTextWriterTag.Div);
            html.AddStyleAttribute(HtmlTextWriterStyle.Color, colorA);
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "18.5px");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");
            html.RenderBeginTag(HtmlTextWriterTag.Div);
            html.Write("Review Details");
            html.RenderEndTag();

            // These values are copied from reportMetaData as they stand. The counts are strings
            // and are written into the heading without being encoded.
            bool approvalAsPackage = reportMetaData.ApprovalAsPackage;
            bool signatureRequired = reportMetaData.SignatureRequired;
            string approvalPurpose = reportMetaData.Purpose;
            string totalApprovedCount = reportMetaData.TotalApprovedCount;
            string totalRejectedCount = reportMetaData.TotalRejectedCount;
            string totalNoResponseCount = reportMetaData.TotalNotRespondedCount;
            string totalReviewedCount = reportMetaData.TotalReviewedCount;

            // The main heading is always numbered 1. Its link uses reportMetaData.WorkItemId in
            // place of the URL token.
            var mainHeader = GenerateWorkItemMainHeadingHtml(1, reportMetaData.WorkItemTitle, reportMetaData.WorkItemId, approvalAsPackage, signatureRequired, approvalPurpose,
                totalApprovedCount, totalRejectedCount, totalNoResponseCount, totalReviewedCount);
            html.Write(mainHeader);

            int counter = 1;
            // Here the loop starts at index 0, unlike the server element version, because the main
            // item comes from separate metadata fields. counter is one ahead of i, so the first
            // entry is item 1.1.
            for (int i = 0; i < reportMetaData.WorkItemMetaDataCollection.Count; i++)
            {
                var child = reportMetaData.WorkItemMetaDataCollection[i];
                // Each block starts with a div holding only spaces.
                html.RenderBeginTag(HtmlTextWriterTag.Div);
                html.Write("   ");
                html.RenderEndTag();

                // Every block except the first also gets a div of four dots in white text before
                // its subheading.
                if (i != 0)
                {
                    html.AddStyleAttribute(HtmlTextWriterStyle.Color, "white");
                    html.RenderBeginTag(HtmlTextWriterTag.Div);
                    html.Write("....");
                    html.RenderEndTag();
                }
                html.RenderBeginTag(HtmlTextWriterTag.Div);
                // The subheading is built before the null check below and reads the child's title
                // and ID, so every entry in the collection must be non-null.
                var subHeader = GenerateWorkItemDetailHtml(counter, child);
                html.Write(subHeader);
                html.RenderEndTag();

                // The table receives the child's response, discussion and link collections as they
                // are. Null or empty collections are handled inside GetWorkItemDetailsTable.
                if (child != null)
                {
                    html.RenderBeginTag(HtmlTextWriterTag.Div);
                    var table = GetWorkItemDetailsTable(counter, child.ResponsesData, child.DiscussionData, child.AssociatedLinks, dateTimeFormat, tzoffset, isTimeStampShow);
                    html.Write(table);
                    html.RenderEndTag();

                }
                counter++;
            }

            html.RenderEndTag();
            return writer.ToString();
        }

        /// <summary>
        /// Takes the element's Tag as a dictionary, or null when it is another type, and passes it
        /// to the subheading. A null Tag makes every count show "0".
        /// </summary>
        private string GenerateWorkItemDetailHtmlOriginal(int index, IServerElement serverElement)
        {
            StringWriter writer = new StringWriter();
            HtmlTextWriter html = new HtmlTextWriter(writer);
            var metaDataTag = serverElement.Tag as Dictionary<string, object>;
            var subHeader = GenerateWorkItemSubHeadingHtmlOriginal(1, index, serverElement.Title, serverElement.Id.ToString(), metaDataTag);
            html.Write(subHeader);
            return writer.ToString();
        }

        /// <summary>
        /// Passes the metadata object both for its title and ID and as the source of the counts,
        /// with the paragraph number fixed at 1.
        /// </summary>
        private string GenerateWorkItemDetailHtml(int index, ReviewAuditReportWorkItemMetaData workItemMetaData)
        {
            StringWriter writer = new StringWriter();
            HtmlTextWriter html = new HtmlTextWriter(writer);
            var subHeader = GenerateWorkItemSubHeadingHtml(1, index, workItemMetaData.WorkItemTitle, workItemMetaData.WorkItemId, workItemMetaData);
            html.Write(subHeader);
            return writer.ToString();
        }

        /// <summary>
        /// Builds the review heading: a numbered link with the title, an optional line of approval
        /// flags, the purpose, and a line of counts. The counts are joined as raw strings with no
        /// encoding or check.
        /// </summary>
        private string GenerateWorkItemMainHeadingHtml(int paraNum, string workitemTitle, string workItemId, bool approveAsPackage, bool signatureRequired, string purpose, string totalApprovedCount, string totalRejectedCount, string totalNoResponseCount, string totalReviewedCount)
        {
            StringWriter writer = new StringWriter();
            HtmlTextWriter html = new HtmlTextWriter(writer);

            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "21px");
            // The link is built by replacing the token in WorkItemUrl with workItemId. A null
            // workItemId would make String.Replace throw.
            var urlString = ReportGenerationParametersProp.WorkItemUrl.Replace("openedWorkItemId", workItemId);
            html.AddStyleAttribute(HtmlTextWriterStyle.Color, colorA);
            html.RenderBeginTag(HtmlTextWriterTag.Span);
            // The number and the title link are separate spans, so only the title is clickable.
            // Both use colorA at 21px.
            html.Write(paraNum.ToString() + ". ");
            html.RenderEndTag();
            html.AddAttribute(HtmlTextWriterAttribute.Href, urlString);
            html.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "none");
            html.RenderBeginTag(HtmlTextWriterTag.A);
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "21px");
            html.AddStyleAttribute(HtmlTextWriterStyle.Color, colorA);
            html.RenderBeginTag(HtmlTextWriterTag.Span);
            html.Write(EncodeHtmlTypeContent(workitemTitle));
            html.RenderEndTag();
            html.RenderEndTag();


            // A wrapper div is opened only when at least one flag is true, and the matching check
            // below closes it. Both operands of the non-short-circuit | are evaluated, which gives
            // the same result for two plain bools.
            if (signatureRequired | approveAsPackage)
            {
                html.RenderBeginTag(HtmlTextWriterTag.Div);
            }
            // When both flags are true the package text ends with a semicolon and "signature
            // required" follows in its own span. When only one flag is true, only its text is
            // shown, with no semicolon.
            if (approveAsPackage)
            {
                html.RenderBeginTag(HtmlTextWriterTag.Span);
                if (signatureRequired)
                {
                    html.Write("Approval as package;");
                }
                else
                {
                    html.Write("Approval as package");
                }
                html.RenderEndTag();
            }
            if (signatureRequired)
            {
                html.RenderBeginTag(HtmlTextWriterTag.Span);
                html.Write("signature required");
                html.RenderEndTag();
            }
            if (signatureRequired | approveAsPackage)
            {
                html.RenderEndTag();
            }


            // The purpose line has a bold black "Purpose: " label followed by the encoded purpose
            // text in the same div.
            html.RenderBeginTag(HtmlTextWriterTag.Div);
            html.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "600");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "14.5px");
            html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
            html.RenderBeginTag(HtmlTextWriterTag.Span);
            html.Write("Purpose: ");
            html.RenderEndTag();

            html.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "14.5px");
            html.RenderBeginTag(HtmlTextWriterTag.Span);
            html.Write(EncodeHtmlTypeContent(purpose));
            html.RenderEndTag();

            html.RenderEndTag();


            // The counts line joins the four strings in a fixed order. For example, "3", "1", "4"
            // and "2" give "(Approved: 3 - Rejected: 1 - Responded: 4 - No Response: 2)".
            html.RenderBeginTag(HtmlTextWriterTag.Div);
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "17px");
            html.AddStyleAttribute(HtmlTextWriterStyle.Color, colorA);
            html.RenderBeginTag(HtmlTextWriterTag.P);
            html.Write("(Approved: " + totalApprovedCount + " - Rejected: " + totalRejectedCount + " - Responded: " + totalReviewedCount + " - No Response: " + totalNoResponseCount + ")");
            html.RenderEndTag();
            html.RenderEndTag();

            return writer.ToString();
        }

        /// <summary>
        /// Builds a child heading from a tag dictionary: a "para.index. id - " prefix, the linked
        /// title, then approved, rejected and no-response counts, with no responded count.
        /// </summary>
        private string GenerateWorkItemSubHeadingHtmlOriginal(int paraNum, int index, string workitemTitle, string workitemId, Dictionary<string, object> metaDataDictionary)
        {
            StringWriter writer = new StringWriter();
            HtmlTextWriter html = new HtmlTextWriter(writer);
            var urlString = ReportGenerationParametersProp.WorkItemUrl.Replace("openedWorkItemId", workitemId);

            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "17px");
            html.AddStyleAttribute(HtmlTextWriterStyle.Color, colorA);
            html.RenderBeginTag(HtmlTextWriterTag.Span);
            // The prefix joins the paragraph number, the child index and the ID. For example,
            // paraNum 1, index 3 and ID "42" give "1.3. 42 - ". The ID itself is not encoded.
            html.Write(paraNum.ToString() + "." + index.ToString() + ". " + workitemId + " - ");
            html.RenderEndTag();
            html.AddAttribute(HtmlTextWriterAttribute.Href, urlString);
            html.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "none");
            html.RenderBeginTag(HtmlTextWriterTag.A);
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "17px");
            html.AddStyleAttribute(HtmlTextWriterStyle.Color, colorA);
            html.RenderBeginTag(HtmlTextWriterTag.Span);
            html.Write(EncodeHtmlTypeContent(workitemTitle));
            html.RenderEndTag();
            html.RenderEndTag();



            // The counts default to "0" when there is no dictionary. With a dictionary, all three
            // keys must be present or the indexer throws, and a value that is not a string becomes
            // null through the as cast and shows as empty text.
            string approvedCount = "0";
            string rejectedCount = "0";
            string noResponseCount = "0";
            if (metaDataDictionary != null)
            {
                approvedCount = metaDataDictionary["ig.review.management.ar.cp.approved.request.count"] as string;
                rejectedCount = metaDataDictionary["ig.review.management.ar.cp.rejected.request.count"] as string;
                noResponseCount = metaDataDictionary["ig.review.management.ar.cp.noresponse.request.count"] as string;
            }

            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "17px");
            html.AddStyleAttribute(HtmlTextWriterStyle.Color, colorA);
            html.RenderBeginTag(HtmlTextWriterTag.P);
            html.Write("(Approved: " + approvedCount + " - Rejected: " + rejectedCount + " - No Response: " + noResponseCount + ")");
            html.RenderEndTag();
            return writer.ToString();
        }

        /// <summary>
        /// Builds a child heading from typed metadata, in the same way as the tag version but with
        /// the responded count added to the counts line.
        /// </summary>
        private string GenerateWorkItemSubHeadingHtml(int paraNum, int index, string workitemTitle, string workitemId, ReviewAuditReportWorkItemMetaData workItemMetaData)
        {
            StringWriter writer = new StringWriter();
            HtmlTextWriter html = new HtmlTextWriter(writer);
            var urlString = ReportGenerationParametersProp.WorkItemUrl.Replace("openedWorkItemId", workitemId);

            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "17px");
            html.AddStyleAttribute(HtmlTextWriterStyle.Color, colorA);
            html.RenderBeginTag(HtmlTextWriterTag.Span);
            html.Write(paraNum.ToString() + "." + index.ToString() + ". " + workitemId + " - ");
            html.RenderEndTag();
            html.AddAttribute(HtmlTextWriterAttribute.Href, urlString);
            html.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "none");
            html.RenderBeginTag(HtmlTextWriterTag.A);
            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "17px");
            html.AddStyleAttribute(HtmlTextWriterStyle.Color, colorA);
            html.RenderBeginTag(HtmlTextWriterTag.Span);
            // The title is HTML-decoded before it is encoded, so text already holding entities is
            // not encoded twice. For example, "A &amp; B" decodes to "A & B" and encodes back to
            // "A &amp; B", rather than becoming "A &amp;amp; B".
            html.Write(EncodeHtmlTypeContent(System.Net.WebUtility.HtmlDecode(workitemTitle)));
            html.RenderEndTag();
            html.RenderEndTag();

            // The counts default to "0" for null metadata. Otherwise each one is taken as the
            // metadata holds it, so a null count shows as empty text.
            string approvedCount = "0";
            string rejectedCount = "0";
            string noResponseCount = "0";
            string reviewedCount = "0";
            if (workItemMetaData != null)
            {
                approvedCount = workItemMetaData.ApprovedCount;
                rejectedCount = workItemMetaData.RejectedCount;
                noResponseCount = workItemMetaData.NotRespondedCount;
                reviewedCount = workItemMetaData.ReviewedCount;
            }

            html.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "17px");
            html.AddStyleAttribute(HtmlTextWriterStyle.Color, colorA);
            html.RenderBeginTag(HtmlTextWriterTag.P);
            // The typed version has four counts, in the same order as the review heading:
            // approved, rejected, responded, no response.
            html.Write("(Approved: " + approvedCount + " - Rejected: " + rejectedCount + " - Responded: " + reviewedCount + " - No Response: " + noResponseCount + ")");
            html.RenderEndTag();
            return writer.ToString();
        }

        /// <summary>
        /// HTML-encodes text for use as element content through HttpUtility. For example,
        /// "&lt;b&gt;x&lt;/b&gt;" becomes "&amp;lt;b&amp;gt;x&amp;lt;/b&amp;gt;", so the text shows
        /// as written instead of becoming markup.
        /// </summary>
        private string EncodeHtmlTypeContent(string textWithHtmlTypeContent)
        {
            var convertedString = textWithHtmlTypeContent;
            convertedString = HttpUtility.HtmlEncode(textWithHtmlTypeContent);
            return convertedString;
        }

        /// <summary>
        /// URL-decodes first and then HTML-encodes the result, so percent escapes become characters
        /// before markup characters are escaped. For example, "a%3Cb" becomes "a&lt;b" and then
        /// "a&amp;lt;b". The cover page uses it for the file name and the author.
        /// </summary>
        private string DecodeHtmlTypeContent(string textWithHtmlTypeContent)
        {
            var convertedString = textWithHtmlTypeContent;
            convertedString = WebUtility.UrlDecode(textWithHtmlTypeContent);
            convertedString = WebUtility.HtmlEncode(convertedString);
            return convertedString;
        }
    }
}
