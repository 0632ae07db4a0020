/*
 * Builds one HTML string that reports the work items of a baseline comparison: front page,
 * contents, purpose text and a detail block per work item. Each section method writes into its own
 * StringWriter through an HtmlTextWriter and returns the text. GenerateHtmlData joins those
 * strings in order, with hidden page-break marker spans between them. Every section reads the
 * shared ReportGenerationParametersProp, so its BaselineComparisonResultProp must be filled before
 * GenerateReport runs. Description images are downloaded to the temp folder, shrunk when larger
 * than 250 pixels, and their img tags are repointed at the local files.
 */
using System;
using System.IO;
using System.Web.UI;
using System.Drawing;
using System.Web.Hosting;
using System.Text.RegularExpressions;
using System.Drawing.Imaging;
using torneTo.Web.Common;
using System.Drawing.Drawing2D;
using torneTo.BAL;
using torneTo.Web.Persistence;

namespace torneTo.Web.Services
{
    /// <summary>
    /// One instance holds the report constants and one parameters object. The ImageCount on that
    /// object keeps rising across calls, because nothing in this class resets it.
    /// </summary>
    public class BaselineInformationReportGenerator
    {
        /// <summary>
        /// Upper bounds in pixels for description images. An image that exceeds either bound is
        /// rescaled so that both sides fit, keeping its aspect ratio.
        /// </summary>
        const int MAXIMUM_IMAGE_WIDTH = 250;
        const int MAXIMUM_IMAGE_HEIGHT = 250;

        /// <summary>
        /// CSS colour values. colorA styles the details section heading, colorB each work item
        /// heading and colorC the Contents title.
        /// </summary>
        private string colorA = "rgb(54,95,145)"; // Heading 1
        private string colorB = "rgb(29,95,145)"; // Heading 2
        private string colorC = "rgb(87,116,181)"; // TOC

        /// <summary>
        /// Display text for the Change Type column, one for each status that
        /// GetStringFromStatusEnum recognises.
        /// </summary>
        private string VAL_CHANGED = "Changed";
        private string VAL_NO_CHANGE = "No Change";
        private string VAL_Deleted = "Deleted";
        /// <summary>
        /// Placeholders for a missing description, links, attachments or test steps. The links and
        /// attachments placeholders only appear when SummarizeReport is off, because summarised
        /// reports drop those sections entirely when they are empty.
        /// </summary>
        private string NO_DESCRIPTION = "[No description]";
        private string NO_LINKS = "[No links]";
        private string NO_ATTACHMENTS = "[No attachments]";
        private string NO_TESTCASE_STEPS = "[No testcase steps]";

        bool isVSO = false;

        /// <summary>
        /// Starts with an empty parameters object. The caller must fill
        /// BaselineComparisonResultProp, including FirstBaseline and the work item list, before
        /// GenerateReport, because the section builders dereference them directly.
        /// </summary>
        public BaselineInformationReportGenerator(bool isVSO)
        {
            this.isVSO = isVSO;
            ReportGenerationParametersProp = new ReportGenerationParameters();
        }

        public ReportGenerationParameters ReportGenerationParametersProp { get; set; }

        /// <summary>
        /// Entry point within the assembly. The persistence server is passed down only so that
        /// description images can be downloaded.
        /// </summary>
        internal string GenerateReport(IPersistenceServer persistenceServer)
        {
            return GenerateHtmlData(persistenceServer);
        }

        /// <summary>
        /// Writes the outer document and appends the sections in a fixed order: front page,
        /// contents, purpose, then work item details. The html, head and title elements are written
        /// as raw text or with WriteFullBeginTag, which HtmlTextWriter does not track. That is why
        /// only the body and the font div are closed by RenderEndTag at the end, and the closing
        /// html tag is written by hand.
        /// </summary>
        private string GenerateHtmlData(IPersistenceServer persistenceServer)
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            #region Header
            writer.Write("<!DOCTYPE html>");
            writer.Write("<html dir=\"ltr\" xmlns=\"http://www.w3.org/1999/xhtml\" lang=\"en\">");

            writer.WriteFullBeginTag("head");

            writer.WriteFullBeginTag("title");

            writer.WriteEndTag("title");
            writer.WriteEndTag("head");

            writer.RenderBeginTag("body");

            // The font style is queued before RenderBeginTag because HtmlTextWriter attaches
            // pending attributes to the next tag it renders. The div opened here wraps every
            // section.
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontFamily, "Calibri");
            writer.RenderBeginTag("div");

            #endregion

            #region Front Page

            string frontPageHtml = GetFrontPage();
            writer.Write(frontPageHtml);

            // add page break
            writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            // The marker text sits inside a span hidden with display none. A browser shows
            // nothing, while the token stays in the returned HTML as literal text.
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write("#$PAGE_BREAK$#");
            writer.RenderEndTag();

            #endregion

            #region TOC

            string tocHtml = GetTableOfContents();
            writer.Write(tocHtml);

            // add page break
            writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write("#$PAGE_BREAK$#");
            writer.RenderEndTag();

            #endregion

            #region Index Page

            string indexHtml = GetIndexPage();
            writer.Write(indexHtml);

            // add page break
            writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write("#$PAGE_BREAK$#");
            writer.RenderEndTag();

            #endregion

            #region Work Item Details

            // This is the only section that uses the persistence server. Building each description
            // may download images into the temp folder.
            string detailsHtml = GetWorkItemsDetails(persistenceServer);
            writer.Write(detailsHtml);
            
            // Closes the Calibri div opened in the header. The next RenderEndTag closes the body.
            writer.RenderEndTag();

            #endregion

            writer.RenderEndTag();
            writer.Write("</html>");

            return stringWriter.ToString();
        }
        /// <summary>
        /// Returns CSS class rules that give table cells blue top, bottom, left or right borders.
        /// The text has no style element around it, so it only takes effect once it is placed
        /// inside one.
        /// </summary>
        private string GenerateCSS()
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            writer.Write("td.row_border {border-collapse: collapse;border-bottom: 1pt solid rgb(79,129,189);}");
            writer.Write("th.row_heading_border {border-collapse: collapse;border-bottom: 1pt solid rgb(79,129,189);border-top: 1pt solid rgb(79,129,189);}");
            writer.Write("td.row_border_baselines {border-collapse: collapse;border-bottom: 1pt solid rgb(79,129,189); border-left: 1pt solid rgb(79,129,189); }");
            writer.Write("td.row_border_baselines_right {border-collapse: collapse;border-right: 1pt solid rgb(79,129,189);}");
            writer.Write("th.row_border_baselines_heading {border-collapse: collapse;border-bottom: 1pt solid rgb(79,129,189); border-top: 1pt solid rgb(79,129,189); border-left: 1pt solid rgb(79,129,189);}");
            writer.Write("th.row_border_baselines_heading_right {border-collapse: collapse;border-right: 1pt solid rgb(79,129,189);}");
            writer.Write("td.row_border_workItems {border-collapse: collapse;border-bottom: 1pt solid rgb(79,129,189); border-left: 1pt solid rgb(79,129,189); }");
            writer.Write("td.row_border_workItems_right {border-collapse: collapse;border-right: 1pt solid rgb(79,129,189);}");
            writer.Write("th.row_border_workItems_heading  {border-collapse: collapse;border-bottom: 1pt solid rgb(79,129,189); border-top: 1pt solid rgb(79,129,189); border-left: 1pt solid rgb(79,129,189);}");
            writer.Write("th.row_border_workItems_heading_right {border-collapse: collapse;border-right: 1pt solid rgb(79,129,189);}");

            return stringWriter.ToString();
        }

        #region Front

        /// <summary>
        /// Builds the cover page: a centred logo from ImagePath, a fixed title, the project path as
        /// a link, and a one-row table summarising the first baseline. Every table cell is styled
        /// inline.
        /// </summary>
        private string GetFrontPage()
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            // Image
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            // The alignment is queued for the inner div. The outer div opened just above has no
            // attributes and stays open until after the project heading.
            writer.AddAttribute(HtmlTextWriterAttribute.Align, "center");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute(HtmlTextWriterAttribute.Src, ReportGenerationParametersProp.ImagePath);
            writer.RenderBeginTag(HtmlTextWriterTag.Img);
            writer.RenderEndTag();
            writer.RenderEndTag();

            // line breaks
            writer.WriteFullBeginTag("br/");
            writer.WriteFullBeginTag("br/");

            // heading
            writer.AddAttribute(HtmlTextWriterAttribute.Align, "center");
            // The colour and alignment queued here apply to the H1 that is rendered next.
            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "rgb(23,54,93)");
            writer.RenderBeginTag(HtmlTextWriterTag.H1);
            writer.Write("Detailed Report");
            writer.RenderEndTag();

            // line break          
            writer.WriteFullBeginTag("br/");

            // project name
            string projectFullPath = string.Empty;
            // Joins the non-empty parts with slashes. For example, ServerName "srv",
            // CollectionName "Col", an empty ProjectName and TeamName "T" give "srv/Col/T".
            // ServerName always forms the first segment.
            projectFullPath = ReportGenerationParametersProp.ServerName;
            if (!string.IsNullOrEmpty(ReportGenerationParametersProp.CollectionName))
            {
                projectFullPath = projectFullPath + "/" + ReportGenerationParametersProp.CollectionName;
            }
            if (!string.IsNullOrEmpty(ReportGenerationParametersProp.ProjectName))
            {
                projectFullPath = projectFullPath + "/" + ReportGenerationParametersProp.ProjectName;
            }
            if (!string.IsNullOrEmpty(ReportGenerationParametersProp.TeamName))
            {
                projectFullPath = projectFullPath + "/" + ReportGenerationParametersProp.TeamName;
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Align, "center");
            writer.RenderBeginTag(HtmlTextWriterTag.H3);
            writer.Write("Project: ");
            // The raw path becomes the href target, while the visible text is HTML-encoded
            // separately below.
            writer.AddAttribute(HtmlTextWriterAttribute.Href, projectFullPath);
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.Write(System.Web.HttpUtility.HtmlEncode(projectFullPath));
            writer.RenderEndTag();
            writer.RenderEndTag();

            writer.WriteFullBeginTag("br/");
            // Closes the outer div opened before the logo.
            writer.RenderEndTag();

            // line breaks
            writer.WriteFullBeginTag("br/");
            writer.WriteFullBeginTag("br/");
            writer.WriteFullBeginTag("br/");

            // baseline table
            #region Trace Parameters Table

            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            // A header row and a single data row for FirstBaseline. Each cell carries its own
            // border styles, and only the last column adds a right border, which closes the grid.
            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddAttribute(HtmlTextWriterAttribute.Align, "center");
            writer.RenderBeginTag(HtmlTextWriterTag.Table);

            writer.RenderBeginTag(HtmlTextWriterTag.Tr);

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.RenderBeginTag(HtmlTextWriterTag.Th);
            writer.Write("Name");
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.RenderBeginTag(HtmlTextWriterTag.Th);
            writer.Write("Created by");
            writer.RenderEndTag();


            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.RenderBeginTag(HtmlTextWriterTag.Th);
            writer.Write("Created on");
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
            writer.RenderBeginTag(HtmlTextWriterTag.Th);
            writer.Write("No. of Work Items");
            writer.RenderEndTag();

            writer.RenderEndTag();

            writer.RenderBeginTag(HtmlTextWriterTag.Tr);

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);

            
            // White ellipses on the white page act as invisible padding on either side of the cell
            // text.
            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "White");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write("...");
            writer.RenderEndTag();

            // Strips any folder part and the extension from the label, so "Sprint 5.baseline"
            // becomes "Sprint 5".
            var baseLineName = Path.GetFileNameWithoutExtension(ReportGenerationParametersProp.FirstBaselineLabel);

            writer.Write(System.Web.HttpUtility.HtmlEncode(baseLineName));

            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "White");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write("...");
            writer.RenderEndTag();

            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            
            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "White");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write("...");
            writer.RenderEndTag();

            writer.Write(System.Web.HttpUtility.HtmlEncode(ReportGenerationParametersProp.BaselineComparisonResultProp.FirstBaseline.Properties.CreatedBy));

            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "White");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write("...");
            writer.RenderEndTag();

            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);

            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "White");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write("...");
            writer.RenderEndTag();

            // The created date is written without HtmlEncode, unlike the creator name in the
            // previous cell.
            writer.Write(ReportGenerationParametersProp.BaselineComparisonResultProp.FirstBaseline.Properties.CreatedDate);

            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "White");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write("...");
            writer.RenderEndTag();

            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            // Shows how many WorkItemInfos the first baseline holds, which can differ from the
            // number of comparison rows.
            writer.Write(ReportGenerationParametersProp.BaselineComparisonResultProp.FirstBaseline.WorkItemInfos.Count);
            writer.RenderEndTag();

            // These three calls close the data row, the table and the wrapping div, in that order.
            writer.RenderEndTag();

            writer.RenderEndTag();

            writer.RenderEndTag();

            #endregion

            return stringWriter.ToString();
        }

        #endregion

        #region Index

        /// <summary>
        /// Returns the fixed Purpose heading and paragraph that follow the contents page.
        /// </summary>
        private string GetIndexPage()
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            // purpose
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderBeginTag(HtmlTextWriterTag.H3);
            writer.Write("Purpose:");
            writer.RenderEndTag();

            writer.RenderBeginTag(HtmlTextWriterTag.P);
            writer.Write(
                "The purpose of detailed report is to provide details of all the work items in the baseline along with their links and attachments.");
            writer.RenderEndTag();

            // line breaks
            writer.WriteFullBeginTag("br/");

            return stringWriter.ToString();
        }

        /// <summary>
        /// Builds a table with one row per non-null comparison result: the ID linked to its anchor,
        /// the type, title, two revision numbers and the change status. When IsOpposite is set, the
        /// row shows the second-side values from BasicComparisonResult, and the two revision
        /// columns swap which revision each one shows.
        /// </summary>
        private string GetWorkItemDetailsTable()
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.RenderBeginTag(HtmlTextWriterTag.Table);

            // heading row
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.RenderBeginTag(HtmlTextWriterTag.Th);
            writer.Write("ID");
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.RenderBeginTag(HtmlTextWriterTag.Th);
            writer.Write("Work Item Type");
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            // Caps the title column width so that long titles wrap instead of widening the table.
            writer.AddStyleAttribute("max-width", "400px");
            writer.RenderBeginTag(HtmlTextWriterTag.Th);
            writer.Write("Title");
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.RenderBeginTag(HtmlTextWriterTag.Th);
            writer.Write("Rev. ID");
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.RenderBeginTag(HtmlTextWriterTag.Th);
            writer.Write("Rev. ID");
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
            writer.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
            writer.RenderBeginTag(HtmlTextWriterTag.Th);
            writer.Write("Change Type");
            writer.RenderEndTag();

            writer.RenderEndTag();

            BaselineWorkItemComparisonResultCollection wiInfoCollection =
                ReportGenerationParametersProp.BaselineComparisonResultProp.BaselineWorkItemComparisonResultList;

            int count = wiInfoCollection.Count;

            for (int index = 0; index < count; index++)
            {
                BaselineWorkItemComparisonResult workItem = wiInfoCollection[index];

                if (workItem != null)
                {
                    // isLast compares against the full count, null slots included. If the final
                    // entry is null, no row receives the bottom border.
                    bool isLast = index + 1 == count;

                    writer.RenderBeginTag(HtmlTextWriterTag.Tr);

                    writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                    if (isLast)
                    {
                        writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                    }
                    writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                    writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");

                    writer.RenderBeginTag(HtmlTextWriterTag.Td);

                    // The link always targets the anchor for FirstWorkItemId, which
                    // GenerateWorkItemMainHeadingHtml creates, even when the visible ID comes from
                    // the second side.
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, "#WI" + workItem.FirstWorkItemId.ToString());
                    writer.RenderBeginTag(HtmlTextWriterTag.A);

                    writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "Blue");
                    writer.RenderBeginTag(HtmlTextWriterTag.Span);

                    // IsOpposite selects which side's ID is printed. The same switch repeats below
                    // for type, title and both revisions.
                    if (workItem.IsOpposite)
                    {
                        writer.Write(workItem.BasicComparisonResult.SecondWorkItemId);
                    }
                    else
                    {
                        writer.Write(workItem.FirstWorkItemId);
                    }
                        

                    writer.RenderEndTag();

                    writer.RenderEndTag();

                    writer.RenderEndTag();


                    writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                    if (isLast)
                    {
                        writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                    }
                    writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                    writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    if (workItem.IsOpposite)
                    {
                        writer.Write(System.Web.HttpUtility.HtmlEncode(workItem.BasicComparisonResult.SecondWorkItemType));
                    }
                    else
                    {
                        writer.Write(System.Web.HttpUtility.HtmlEncode(workItem.FirstWorkItemType));
                    }
                        
                    writer.RenderEndTag();

                    writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                    if (isLast)
                    {
                        writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                    }
                    writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                    writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                    writer.AddStyleAttribute("max-width", "400px");
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    if (workItem.IsOpposite)
                    {
                        
                        // Titles pass through EncodeHtmlTypeContent, which HTML-encodes them, so
                        // any markup in a title shows up as text.
                        writer.Write(EncodeHtmlTypeContent(workItem.BasicComparisonResult.TitleFieldComparisonResult.FieldSecondValue.ToString()));
                    }
                    else
                    {
                        writer.Write(EncodeHtmlTypeContent(workItem.BasicComparisonResult.TitleFieldComparisonResult.FieldFirstValue.ToString()));
                    }

                    writer.RenderEndTag();

                    writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                    if (isLast)
                    {
                        writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                    }
                    writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                    writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);

                    if (workItem.IsOpposite)
                    {
                        writer.Write(workItem.BasicComparisonResult.SecondWorkItemRevisionNumber);
                    }
                    else
                    {
                        writer.Write(workItem.FirstRevisionNumber);
                    }
                        

                    writer.RenderEndTag();

                    writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                    if (isLast)
                    {
                        writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                    }
                    writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                    writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    // Mirrors the previous cell: it shows the first-side revision when IsOpposite
                    // is set, otherwise SecondRevisionNumber.
                    if (workItem.IsOpposite)
                    {
                        writer.Write(workItem.BasicComparisonResult.FirstWorkItemRevisionNumber);
                    }
                    else
                    {
                        writer.Write(workItem.SecondRevisionNumber);
                    }
                        
                    writer.RenderEndTag();

                    writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                    if (isLast)
                    {
                        writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                    }
                    writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                    writer.AddStyleAttribute("border-left", "1pt solid rgb(79,129,189)");
                    writer.AddStyleAttribute("border-right", "1pt solid rgb(79,129,189)");
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    // Statuses other than Change, NoChange and Deleted produce an empty cell.
                    writer.Write(GetStringFromStatusEnum(workItem.BaselineWorkItemComparisonStatus));
                    writer.RenderEndTag();

                    writer.RenderEndTag();
                }
            }

            writer.RenderEndTag();
            writer.RenderEndTag();


            return stringWriter.ToString();
        }

        #endregion

        #region TOC

        /// <summary>
        /// Builds the contents page as a borderless table. It holds a Contents title row, a fixed
        /// entry for the details section, and a nested one-row table for each non-null work item
        /// that links to its anchor.
        /// </summary>
        private string GetTableOfContents()
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.RenderBeginTag(HtmlTextWriterTag.Table);

            // Heading
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "none");
            writer.AddStyleAttribute("border-left", "none");
            writer.AddStyleAttribute("border-right", "none");
            writer.AddStyleAttribute("border-bottom", "none");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, colorC);
            writer.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "21px");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write("Contents");
            writer.RenderEndTag();

            writer.RenderEndTag();


            writer.RenderBeginTag(HtmlTextWriterTag.Tr);

            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.AddStyleAttribute("border-top", "none");
            writer.AddStyleAttribute("border-left", "none");
            writer.AddStyleAttribute("border-right", "none");
            writer.AddStyleAttribute("border-bottom", "none");
            writer.AddAttribute(HtmlTextWriterAttribute.Align, "Left");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);

            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "White");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            // Ten white dots indent the section entry. The work item entries below use fifteen,
            // which places them one level deeper.
            writer.Write("..........");
            writer.RenderEndTag();

            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write("1. Work Item Level Details");
            writer.RenderEndTag();

            writer.RenderEndTag();

            writer.RenderEndTag();

            
            BaselineWorkItemComparisonResultCollection wiInfoCollection =
                ReportGenerationParametersProp.BaselineComparisonResultProp.BaselineWorkItemComparisonResultList;

            int count = wiInfoCollection.Count;

            for (int index = 0; index < count; index++)
            {
                BaselineWorkItemComparisonResult workItem = wiInfoCollection[index];

                if (workItem != null)
                {
                    bool isLast = index + 1 == count;
                    
                    writer.RenderBeginTag(HtmlTextWriterTag.Tr);

                    writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                    writer.AddStyleAttribute("border-top", "none");
                    writer.AddStyleAttribute("border-left", "none");
                    writer.AddStyleAttribute("border-right", "none");
                    writer.AddStyleAttribute("border-bottom", "none");
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Padding, "0px");
                    writer.AddStyleAttribute("line-height", "16px");
                    writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "none");
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);


                    // Each entry gets its own nested table, so the indent cell and the link cell
                    // line up within that entry.
                    writer.RenderBeginTag(HtmlTextWriterTag.Table);

                    // Heading
                    writer.RenderBeginTag(HtmlTextWriterTag.Tr);

                    writer.RenderBeginTag(HtmlTextWriterTag.Span);

                    writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "White");
                    writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "none");
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    writer.Write("...............");
                    writer.RenderEndTag();

                    writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                    writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "none");
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    // The href and the no-underline black style are queued after the cell opens,
                    // so they apply to the anchor and its inner span. Repeating them overrides the
                    // browser's default link colour and underline.
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, "#WI" + workItem.FirstWorkItemId.ToString());
                    writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "none");
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                    writer.RenderBeginTag(HtmlTextWriterTag.A);

                    writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "none");
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "Black");
                    writer.RenderBeginTag(HtmlTextWriterTag.Span);

                    // Entry numbers come from index + 1, so a null second entry makes the items
                    // read 1.1. and 1.3. For example, a Bug with ID 42 titled Crash at index 0
                    // reads "1.1. Bug 42 - Crash".
                    writer.Write("1." + (index + 1).ToString() + ". " + System.Web.HttpUtility.HtmlEncode(workItem.FirstWorkItemType) + " " +
                                 workItem.FirstWorkItemId.ToString() + " - " + EncodeHtmlTypeContent(workItem.FirstWorkItemTitle));

                    // The eight RenderEndTag calls starting here close, in order: the text span,
                    // the anchor, the link cell, the span opened before the indent cell, the inner
                    // row, the nested table, the outer cell and the outer row. Any tag added above
                    // needs a matching close here.
                    writer.RenderEndTag();

                    writer.RenderEndTag();



                    writer.RenderEndTag();
                    

                    writer.RenderEndTag();

                    writer.RenderEndTag();

                    writer.RenderEndTag();

                    writer.RenderEndTag();

                    writer.RenderEndTag();
                }
            }

            // Closes the outer table and its div.
            writer.RenderEndTag();
            writer.RenderEndTag();

            return stringWriter.ToString();
        }

        #endregion

        #region Work Items

        /// <summary>
        /// Writes the details section heading and wraps the HTML of each list entry in its own div.
        /// wiCount rises once per entry, so the nth entry is numbered 2.n.
        /// </summary>
        private string GetWorkItemsDetails(IPersistenceServer persistenceServer)
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            BaselineWorkItemComparisonResultCollection wiInfoCollection =
                ReportGenerationParametersProp.BaselineComparisonResultProp.BaselineWorkItemComparisonResultList;
            int count = wiInfoCollection.Count;

            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, colorA);
            writer.RenderBeginTag("h3");
            writer.Write("2. Work Item Level Details");
            writer.RenderEndTag();

            int wiCount = 1;
            for (int index = 0; index < count; index++)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                string wiText = GenerateWorkItemDetailHtml(wiInfoCollection[index], wiCount, persistenceServer);
                wiCount++;

                writer.Write(wiText);

                writer.RenderEndTag();
            }

            writer.RenderEndTag();

            return stringWriter.ToString();
        }

        #endregion

        #region Work Item Details

        /// <summary>
        /// Assembles one work item block in a fixed order: anchored heading, description,
        /// properties, test steps, links, attachments. paraNum 2 makes the headings read 2.index.
        /// isSame is true when both revision numbers are equal, and it is passed only to the
        /// attachments builder.
        /// </summary>
        private string GenerateWorkItemDetailHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, int index, IPersistenceServer persistenceServer)
        {
            int paraNum = 2;

            bool isSame;
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            if (baselineWorkItemComparisonResult.FirstRevisionNumber == baselineWorkItemComparisonResult.SecondRevisionNumber)
            {
                isSame = true;
            }
            else
            {
                isSame = false;
            }

            string recentHeadingHtml = GenerateWorkItemMainHeadingHtml(baselineWorkItemComparisonResult, paraNum, index);
            writer.Write(recentHeadingHtml);

            string wiDescriptionHtml = GenerateWorkItemDescriptionHtml(baselineWorkItemComparisonResult, persistenceServer);
            writer.Write(wiDescriptionHtml);

            string wiPropertiesHtml = GenerateWorkItemPropertiesHtml(baselineWorkItemComparisonResult);
            writer.Write(wiPropertiesHtml);

            string wiTestCaseStepsHtml = GenerateWorkItemTestCaseStepsHtml(baselineWorkItemComparisonResult);
            writer.Write(wiTestCaseStepsHtml);

            // Passing true makes added and deleted links render in blue rather than red.
            string wiLinksHtml = GenerateWorkItemLinksHtml(baselineWorkItemComparisonResult, true);
            writer.Write(wiLinksHtml);

            string wiAttachmentsHtml = GenerateWorkItemAttachmentsHtml(baselineWorkItemComparisonResult, paraNum, index, isSame);
            writer.Write(wiAttachmentsHtml);
             
            return stringWriter.ToString();
        }

        #region Work Item Details - Main Heading

        /// <summary>
        /// Writes an empty named anchor, "WI" plus FirstWorkItemId, that the contents and summary
        /// links jump to, then an h4 heading. For example, paraNum 2, index 3 and a Task with ID 17
        /// titled Setup read "2.3. Task 17- Setup".
        /// </summary>
        private string GenerateWorkItemMainHeadingHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, int paraNum, int index)
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            writer.AddAttribute(HtmlTextWriterAttribute.Name, "WI" + baselineWorkItemComparisonResult.FirstWorkItemId.ToString());
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.RenderEndTag();

            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, colorB);
            writer.RenderBeginTag("h4");
            writer.Write(paraNum.ToString() + "." + index.ToString() + ". " + System.Web.HttpUtility.HtmlEncode(baselineWorkItemComparisonResult.FirstWorkItemType) + " " +
                baselineWorkItemComparisonResult.FirstWorkItemId.ToString() + "- " + EncodeHtmlTypeContent(baselineWorkItemComparisonResult.FirstWorkItemTitle));
            writer.RenderEndTag();

            return stringWriter.ToString();
        }

        #endregion

        #region Work Item Details - Title

        private string GenerateWorkItemTitleComparisonHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult)
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            // Style queued after the div opens, so the font weight applies to the Title label span
            // rather than the div.
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "200");

            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write("Title: ");
            writer.RenderEndTag();

            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write(EncodeHtmlTypeContent(baselineWorkItemComparisonResult.FirstWorkItemTitle));
            writer.RenderEndTag();

            writer.RenderEndTag();

            return stringWriter.ToString();
        }
        #endregion

        #region Work Item Details - Description

        /// <summary>
        /// Returns empty when the work item has no description comparison. Otherwise it writes the
        /// first-side description as raw HTML, then rewrites each img tag whose src is not an
        /// inline base64 image. The image is downloaded, larger ones are rescaled into a new temp
        /// file with a sized tag, and the src is repointed at the local copy. A tag whose download
        /// fails is removed.
        /// </summary>
        private string GenerateWorkItemDescriptionHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, IPersistenceServer persistenceServer)
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            if (baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult == null)
            {
                return string.Empty;
            }

            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            // Queued after the outer div opens, so the weight lands on the Description label div.
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "200");

            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.Write("Description: ");
            writer.RenderEndTag();

            writer.WriteFullBeginTag("br/");

            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            if (string.IsNullOrEmpty(baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldFirstValue.ToString()))
            {
                writer.Write(NO_DESCRIPTION);
            }
            else
            {
                // Written unencoded because the value already holds HTML markup, and the image
                // rewriting below has to find the img tags in it.
                writer.Write(baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldFirstValue.ToString());
            }
            writer.RenderEndTag();

            writer.RenderEndTag();
            
            writer.WriteFullBeginTag("br/");

            string extractedValue = stringWriter.ToString();

            // Matches whole img tags. UpdateImageProperties uses the identical pattern, so
            // imgTagIndex selects the same tag there.
            MatchCollection imgTags = Regex.Matches(extractedValue, "(<img\\/?[^>]+>)", RegexOptions.IgnoreCase);

            for (int imgTagIndex = 0; imgTagIndex < imgTags.Count; imgTagIndex++)
            {
                Match imgTag = imgTags[imgTagIndex];

                string item = imgTag.ToString();
                // Leaves inline images alone. The first check skips jpg data URIs, the second
                // skips any tag containing both a data:image/ prefix and a ;base64, marker.
                if (!item.Contains("data:image/jpg;base64,"))
                {
                    if (!item.Contains("data:image/") || !item.Contains(";base64,"))
                    {
                        // ImageCount is bumped before the download so that each fetched image gets
                        // its own default file name. For example, if ImageCount was 0 before this
                        // description, the third external image of work item 42 is saved as
                        // dummyimage-42-3.png.
                        ReportGenerationParametersProp.ImageCount
                            = ReportGenerationParametersProp.ImageCount + 1;

                        // Group 1 captures the src value between the quotes. If no src is found,
                        // the value is empty, the Uri cannot be built, the download returns empty
                        // and the tag is removed below.
                        string matches =
                            Regex.Match(item, "<img.+?src=[\"'](.+?)[\"'].*?>", RegexOptions.IgnoreCase).Groups[1]
                                .Value;
                        string imageBase = GetImageFromUrl(matches, baselineWorkItemComparisonResult.FirstWorkItemId, persistenceServer);

                        // A random file name in the temp folder for the resized copy. It is used
                        // only when the image is resized.
                        string scaledImage = GetScaledImageName();

                        // An empty path means the download failed, so the whole img tag is
                        // replaced with nothing and disappears from the output.
                        if (String.IsNullOrEmpty(imageBase))
                        {
                            extractedValue = extractedValue.Replace(item, imageBase);
                        }
                        else
                        {
                            int newImageHeight = MAXIMUM_IMAGE_HEIGHT;
                            int newImageWidth = MAXIMUM_IMAGE_WIDTH;

                            // Loads the downloaded file to read its width and height.
                            Image image = GetSourceImage(imageBase);
                            // Only images wider or taller than 250 pixels are resized. A 200 by
                            // 300 image is resized, a 250 by 250 one is not.
                            if (image.Width > MAXIMUM_IMAGE_WIDTH || image.Height > MAXIMUM_IMAGE_HEIGHT)
                            {
                                try
                                {
                                    ResizeImage(image, imageBase, scaledImage, MAXIMUM_IMAGE_WIDTH,
                                        MAXIMUM_IMAGE_HEIGHT, true, false, ref newImageWidth, ref newImageHeight);
                                    if (!String.IsNullOrEmpty(matches))
                                    {
                                        // string.Replace changes every occurrence of the src text
                                        // in the description, so identical srcs elsewhere are
                                        // repointed too.
                                        extractedValue = extractedValue.Replace(matches, scaledImage);
                                    }
                                    // Rebuilds the matched tag with the pixel width and height
                                    // from the resize. It re-runs the tag regex on the updated
                                    // text and relies on the tag still sitting at position
                                    // imgTagIndex.
                                    UpdateImageProperties(ref extractedValue, imgTagIndex, newImageWidth,
                                        newImageHeight, scaledImage);
                                }
                                catch
                                {
                                    // If resizing fails, the tag keeps its original attributes but
                                    // points at the full downloaded file.
                                    if (!String.IsNullOrEmpty(matches))
                                    {
                                        extractedValue = extractedValue.Replace(matches, imageBase);
                                    }
                                }
                                finally
                                {
                                    image.Dispose();
                                }
                            }
                            else
                            {
                                // Images within the limits are used as downloaded, with only their
                                // src repointed.
                                if (!String.IsNullOrEmpty(matches))
                                {
                                    extractedValue = extractedValue.Replace(matches, imageBase);
                                }
                            }
                        }
                    }
                }
            }

            // Normalises line breaks to the self-closing form. The test steps output gets the same
            // two replacements.
            extractedValue = extractedValue.Replace("<br>", "<br/>");
            extractedValue = extractedValue.Replace("</br>", "<br/>");
            return extractedValue;
        }

        #endregion

        #region Work Item Details - Properties

        /// <summary>
        /// Lists every field except title, ID, history, description and test steps. Each listed
        /// field gets an underlined label. The value follows only when it is non-null and not just
        /// whitespace, so an empty field shows a bare label.
        /// </summary>
        private string GenerateWorkItemPropertiesHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult)
        {
            FieldComparisonResultCollection fieldResults = baselineWorkItemComparisonResult.FieldComparisonResultList;
            int fieldCount = fieldResults.Count;

            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            // Queued after the div opens, so the weight applies to the Properties label span.
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "200");

            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write("Properties: ");
            writer.RenderEndTag();

            writer.WriteFullBeginTag("br/");

            for (int i = 0; i < fieldCount; i++)
            {
                FieldComparisonResult fieldResult = fieldResults[i];

                if (fieldResult != null)
                {
                    if (
                        fieldResult.FieldReferenceName == "System.Title" ||
                        fieldResult.FieldReferenceName == "System.Id" ||
                        fieldResult.FieldReferenceName == "System.History" ||
                        fieldResult.FieldReferenceName == "System.Description" ||
                        fieldResult.FieldReferenceName == "Microsoft.VSTS.TCM.Steps"
                        )
                    {

                    }
                    else
                    {
                        // Styles are queued again for every field because HtmlTextWriter clears
                        // pending attributes after each RenderBeginTag.
                        writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "100");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "Underline");
                        writer.RenderBeginTag(HtmlTextWriterTag.Span);
                        writer.Write(System.Web.HttpUtility.HtmlEncode(fieldResult.FieldName) + ": ");
                        writer.RenderEndTag();

                        if (fieldResult.FieldFirstValue != null && !String.IsNullOrEmpty(fieldResult.FieldFirstValue.ToString().Trim()))
                        {
                            writer.RenderBeginTag(HtmlTextWriterTag.Span);
                            writer.Write(" " + System.Web.HttpUtility.HtmlEncode(fieldResult.FieldFirstValue?.ToString()));
                            writer.RenderEndTag();
                        }

                        writer.WriteFullBeginTag("br/");
                    }
                    
                }
            }

            writer.RenderEndTag();

            return stringWriter.ToString();
        }

        #endregion

        #region Work Item Details - Testcases

        /// <summary>
        /// Returns empty when there is no test steps comparison. Otherwise it converts the
        /// first-side steps markup into an HTML table and writes it unencoded, or writes a
        /// placeholder when the converted text is empty.
        /// </summary>
        private string GenerateWorkItemTestCaseStepsHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult)
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            if (baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult == null)
            {
                return string.Empty;
            }

            // This assignment changes the shared comparison result, so anything that reads
            // FieldFirstFinalValue later sees the converted table markup.
            baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstFinalValue
                = MakeTestCaseFieldValuesHtml(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstValue);

            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "200");

            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.Write("Testcase Steps: ");
            writer.RenderEndTag();

            writer.WriteFullBeginTag("br/");

            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            // MakeTestCaseFieldValuesHtml returns a string, so an empty steps value after
            // conversion yields the placeholder.
            if (string.IsNullOrEmpty((baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstFinalValue.ToString())))
            {
                writer.Write(NO_TESTCASE_STEPS);
            }
            else
            {
                writer.Write(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstFinalValue);
            }

            writer.RenderEndTag();

            writer.RenderEndTag();
            writer.WriteFullBeginTag("br/");

            string extractedValue = stringWriter.ToString();

            extractedValue = extractedValue.Replace("<br>", "<br/>");
            extractedValue = extractedValue.Replace("</br>", "<br/>");

            return extractedValue;
        }

        #endregion

        #region Work Item Details - Links

        /// <summary>
        /// Builds the All Links table: link type, target ID, target type and target title. Added
        /// links are coloured, deleted links are coloured and struck through, blue when isSame is
        /// true and red otherwise. All other links stay black.
        /// </summary>
        private string GenerateWorkItemLinksHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, bool isSame)
        {
            LinkComparisonResultCollection linkCollection = null;

            linkCollection = baselineWorkItemComparisonResult.LinkComparisonResultList;
            
            // The link list is dereferenced directly, so it must exist even when it is empty.
            int linksCount = linkCollection.Count;

            // A summarised report drops the section entirely when there are no links. An
            // unsummarised one shows the placeholder instead.
            if (ReportGenerationParametersProp.SummarizeReport && linksCount <= 0)
            {
                return string.Empty;
            }

            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "200");

            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write("All Links: ");
            writer.RenderEndTag();

            writer.WriteFullBeginTag("br/");


            if (linksCount > 0)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                writer.RenderBeginTag(HtmlTextWriterTag.Table);

                // header
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);

                writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, "left");
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.Write("Link Type");
                writer.RenderEndTag();

                writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, "left");
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.Write("WI ID");
                writer.RenderEndTag();

                writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, "left");
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.Write("WI Type");
                writer.RenderEndTag();

                writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                writer.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, "left");
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.Write("Title");
                writer.RenderEndTag();

                writer.RenderEndTag();

                for (int index = 0; index < linksCount; index++)
                {
                    LinkComparisonResult linkComparisonItem = linkCollection[index];

                    if (linkComparisonItem != null)
                    {
                        // isLast adds a bottom border to each cell of the final row, which closes
                        // the table with a line.
                        bool isLast = index + 1 == linksCount;

                        string colorValStr = "Black";
                        bool hasStrike = false;

                        // For example, a deleted link with isSame false gets red text with a
                        // line-through. With isSame true, the same link is blue with a
                        // line-through.
                        if (linkComparisonItem.LinkComparisonStatus == LinkComparisonResultEnum.Added)
                        {
                            colorValStr = "Blue";

                            if (!isSame)
                            {
                                colorValStr = "Red";
                            }
                        }

                        if (linkComparisonItem.LinkComparisonStatus == LinkComparisonResultEnum.Deleted)
                        {
                            colorValStr = "Blue";
                            hasStrike = true;
                            if (!isSame)
                            {
                                colorValStr = "Red";
                            }
                        }


                        writer.RenderBeginTag(HtmlTextWriterTag.Tr);

                        // Each cell repeats the border, colour and strike styles because queued
                        // attributes apply only to the next tag rendered.
                        if (isLast)
                        {
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                        }

                        writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Color, colorValStr);

                        if (hasStrike)
                        {
                            writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                        }
                        
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        writer.Write(System.Web.HttpUtility.HtmlEncode(linkComparisonItem.LinkTypeName));
                        writer.RenderEndTag();

                        if (isLast)
                        {
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                        }

                        writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Color, colorValStr);
                        if (hasStrike)
                        {
                            writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                        }

                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        writer.Write(linkComparisonItem.TargetLinkWorkItemId);
                        writer.RenderEndTag();

                        if (isLast)
                        {
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                        }

                        writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Color, colorValStr);
                        if (hasStrike)
                        {
                            writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                        }

                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        // The target type and title come from TargetLinkWorkItemInfo and are
                        // HTML-encoded before writing.
                        writer.Write(System.Web.HttpUtility.HtmlEncode(linkComparisonItem.TargetLinkWorkItemInfo.WorkItemType));
                        writer.RenderEndTag();

                        if (isLast)
                        {
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                        }

                        writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Color, colorValStr);
                        if (hasStrike)
                        {
                            writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                        }

                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        writer.Write(EncodeHtmlTypeContent(linkComparisonItem.TargetLinkWorkItemInfo.WorkItemTitle));
                        writer.RenderEndTag();

                        writer.RenderEndTag();
                    }
                }

                writer.RenderEndTag();
            }
            else
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.Write(NO_LINKS);
                writer.RenderEndTag();
            }

            writer.RenderEndTag();

            writer.WriteFullBeginTag("br/");



            return stringWriter.ToString();
        }

        #endregion

        #region Work Item Details - Attachments

        /// <summary>
        /// Builds the Attachments table with the name and the date attached, using the same
        /// summarise rule as links. Added attachments are red and deleted ones red with a
        /// line-through whatever the revisions are. All other attachments stay black.
        /// </summary>
        private string GenerateWorkItemAttachmentsHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, int paraNum, int index, bool isSame)
        {
            AttachmentComparisonResultCollection attachmentCollection = null;

            attachmentCollection = baselineWorkItemComparisonResult.AttachmentComparisonResultList;

            int attachmentsCount = attachmentCollection.Count;

            // A summarised report omits the section when there are no attachments.
            if (ReportGenerationParametersProp.SummarizeReport && attachmentsCount <= 0)
            {
                return string.Empty;
            }

            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);

            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            // Queued after the div opens, so the weight applies to the Attachments label span.
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "200");

            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write("Attachments: ");
            writer.RenderEndTag();

            writer.WriteFullBeginTag("br/");

            if (attachmentsCount > 0)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                writer.RenderBeginTag(HtmlTextWriterTag.Table);

                // header
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.Write("Name");
                writer.RenderEndTag();

                writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.Write("Date Attached");
                writer.RenderEndTag();

                writer.RenderEndTag();

                for (int index1 = 0; index1 < attachmentsCount; index1++)
                {
                    AttachmentComparisonResult attachmentComparisonItem = attachmentCollection[index1];

                    if (attachmentComparisonItem != null)
                    {
                        bool isLast = index1 + 1 == attachmentsCount;

                        string colorValStr = "Black";
                        bool hasStrike = false;

                        if (attachmentComparisonItem.AttachmentComparisonStatus == AttachmentComparisonResultEnum.Added)
                        {
                            colorValStr = "Red";
                        }

                        if (attachmentComparisonItem.AttachmentComparisonStatus == AttachmentComparisonResultEnum.Deleted)
                        {
                            colorValStr = "Red";
                            hasStrike = true;
                        }

                        

                        writer.RenderBeginTag(HtmlTextWriterTag.Tr);

                        if (isLast)
                        {
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                        }

                        writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Color, colorValStr);

                        if (hasStrike)
                        {
                            writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                        }

                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        writer.Write(System.Web.HttpUtility.HtmlEncode(attachmentComparisonItem.AttachmentName));
                        writer.RenderEndTag();

                        if (isLast)
                        {
                            writer.AddStyleAttribute("border-bottom", "1pt solid rgb(79,129,189)");
                        }

                        writer.AddStyleAttribute("border-top", "1pt solid rgb(79,129,189)");
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Color, colorValStr);

                        if (hasStrike)
                        {
                            writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                        }

                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        // The attachment date is written without HTML encoding.
                        writer.Write(attachmentComparisonItem.AttachmentDate);
                        writer.RenderEndTag();

                        writer.RenderEndTag();
                    }
                }

                writer.RenderEndTag();
            }

            else
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                writer.Write(NO_ATTACHMENTS);
                writer.RenderEndTag();
            }

            writer.RenderEndTag();

            return stringWriter.ToString();
        }

        #endregion

        #endregion

        #region Utilities

        /// <summary>
        /// Downloads one image through the persistence server into the temp folder and returns the
        /// local path. It returns an empty string on an unparsable URL, a missing persistence
        /// server or repository, a non-success result, or any exception. The elapsed time is logged
        /// on both paths.
        /// </summary>
        public string GetImageFromUrl(string url, int wiId, IPersistenceServer persistenceServer)
        {
            DebugLogger.LogDebug("ReportGenerator.GetImageFromUrl(): Start");
            long timeInTicks = DateTime.Now.Ticks;

            string fileDestination = string.Empty;

            try
            {
                // The src was taken from HTML, so entities such as &amp; are decoded before the
                // Uri is built. A relative or malformed URL throws, and the catch below handles
                // it.
                string urlVal = System.Web.HttpUtility.HtmlDecode(url);

                System.Uri uri = new Uri(urlVal);

                // Default name pattern: dummyimage-, the work item ID, a dash, ImageCount, then
                // .png. A file URI keeps its own file name instead, so one ending in chart.png is
                // saved as chart.png in the temp folder.
                string localFileName = "dummyimage-" + wiId.ToString() + "-" +
                               ReportGenerationParametersProp.ImageCount.ToString() + ".png";

                if (uri.IsFile)
                {
                    localFileName = Path.GetFileName(uri.LocalPath);
                }

                // GetTempPath returns a path ending in a separator, so plain concatenation gives a
                // valid file path.
                fileDestination = System.IO.Path.GetTempPath() + localFileName;

                BALCommon.LogRequestInfo();

                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    // Any existing file at the destination is removed before the download writes
                    // to that path.
                    if (File.Exists(fileDestination))
                    {
                        File.Delete(fileDestination);
                    }

                    IBaselineRepository baselineRepository = new BaselineRepository(persistenceServer);

                    OperationResult result =
                        baselineRepository.DownloadFileFromTfsServer(
                            uri,
                            fileDestination);

                    if (result.OperationStatus == OperationStatusTypes.Success)
                    {
                        // The tick difference becomes a DateTime only so its minute and second
                        // parts can be read. For example, 75 seconds logs as 1 mins 15 secs. Whole
                        // hours do not appear.
                        timeInTicks = DateTime.Now.Ticks - timeInTicks;
                        DateTime totalTime = new DateTime(timeInTicks);
                        DebugLogger.LogInfo("Time taken to get image is: " + totalTime.Minute + " mins " + totalTime.Second + " secs.");
                        DebugLogger.LogDebug("ReportGenerator.GetImageFromUrl(): End");

                        return fileDestination;
                    }
                }
                
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, "ReportGenerator.GetImageFromUrl().Exception Occured");
            }

            timeInTicks = DateTime.Now.Ticks - timeInTicks;
            DateTime totalTimeVal = new DateTime(timeInTicks);
            DebugLogger.LogInfo("Time taken to get image is: " + totalTimeVal.Minute + " mins " + totalTimeVal.Second + " secs.");
            DebugLogger.LogDebug("ReportGenerator.GetImageFromUrl(): End");
            return string.Empty;
        }

        /// <summary>
        /// Loads an image from a file path. The caller owns the returned image and disposes it.
        /// </summary>
        private Image GetSourceImage(string imageBase)
        {
            return Image.FromFile(imageBase);
        }

        /// <summary>
        /// Draws the image scaled into a new 24-bit bitmap and saves it to newPath at quality 100.
        /// With enforceRatio, the scale is the smaller of 250/width and 250/height: a 1000 by 500
        /// image gives 0.25 and 0.5, so it is drawn at 250 by 125. Without padding the bitmap is
        /// exactly that size. With padding it stays 250 square on white. The drawn size is returned
        /// through the ref parameters.
        /// </summary>
        private void ResizeImage(Image image, string originalPath,
            string newPath, int maximumWidth, int maximumHeight,
            bool enforceRatio, bool addPadding,
            ref int newImageWidth, ref int newImageHeight)
        {
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            EncoderParameters eps = new EncoderParameters(1);
            eps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);

            int maxWidth = MAXIMUM_IMAGE_WIDTH;
            int maxHeight = MAXIMUM_IMAGE_HEIGHT;

            int offsetX = 0;
            int offsetY = 0;

            if (enforceRatio)
            {
                double ratioX = (double)MAXIMUM_IMAGE_WIDTH / image.Width;
                double ratioY = (double)MAXIMUM_IMAGE_HEIGHT / image.Height;
                double ratio = ratioX < ratioY ? ratioX : ratioY;

                newImageHeight = (int)(image.Height * ratio);
                newImageWidth = (int)(image.Width * ratio);

                if (addPadding)
                {
                    // Centres the picture. For example, a 250 by 125 result gets offsetX 0 and
                    // offsetY (250 − 125) / 2 = 62.5, which is truncated to 62.
                    offsetX = (int)((MAXIMUM_IMAGE_WIDTH - image.Width * ratio) / 2);
                    offsetY = (int)((MAXIMUM_IMAGE_HEIGHT - image.Height * ratio) / 2);
                }
                else
                {
                    maxWidth = newImageWidth;
                    maxHeight = newImageHeight;
                }
            }

            Bitmap newImage = new Bitmap(maxWidth, maxHeight, PixelFormat.Format24bppRgb);
            // Copies the source DPI onto the scaled bitmap.
            newImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (Graphics graphics = Graphics.FromImage(newImage))
            {
                if (enforceRatio && addPadding)
                {
                    graphics.Clear(System.Drawing.Color.White);
                }

                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

                graphics.DrawImage(image, offsetX, offsetY, newImageWidth, newImageHeight);

                // Saves with the second encoder in the array from GetImageEncoders, so the output
                // format comes from that array's order rather than from the file name.
                newImage.Save(newPath, encoders[1], eps);

                newImage.Dispose();
            }
        }

        /// <summary>
        /// Returns a value from 0 to 999998, using a new Random for every call.
        /// </summary>
        private int GetRandomNumber()
        {
            Random rand = new Random();

            return rand.Next(999999);
        }

        /// <summary>
        /// Builds a temp path of the form Dummy plus the random number plus .png, such as
        /// Dummy123456.png.
        /// </summary>
        private string GetScaledImageName()
        {
            int randomInt = GetRandomNumber();

            return Path.Combine(Path.GetTempPath(), "Dummy" + randomInt.ToString() + ".png");
        }

        /// <summary>
        /// Replaces the img tag at position index in desc with a new tag carrying the given pixel
        /// size and src. Other attributes of the old tag are dropped. string.Replace also changes
        /// any identical tag elsewhere in desc.
        /// </summary>
        private void UpdateImageProperties(ref string desc, int index, int width, int height, string imageDestination)
        {
            MatchCollection imgTags = Regex.Matches(desc, "(<img\\/?[^>]+>)", RegexOptions.IgnoreCase);

            Match imgTag = imgTags[index];

            if (imgTag != null)
            {
                string oldImgTagVal = imgTag.Value;

                string newImgTagVal = PrepareImageTag(width, height, imageDestination);

                if (!string.IsNullOrEmpty(newImgTagVal))
                {
                    desc = desc.Replace(oldImgTagVal, newImgTagVal);
                }
            }
        }

        private string PrepareImageTag(int width, int height, string src)
        {
            // For example, width 250, height 125 and src Dummy7.png give an img tag styled
            // width:250px;height:125px; with that src.
            return "<img style=\"width:" + width +"px;height:" +  height + "px;\" src=\"" + src + "\">";
        }

        #endregion

        #region Tfs Utility

        /// <summary>
        /// Converts a test case steps value into table markup by plain text substitution. It
        /// decodes entities, maps steps to table, step to tr and parameterizedString to td, and
        /// drops empty description elements. '&lt;steps' is replaced before '&lt;step' because the
        /// shorter pattern is a prefix of the longer one; in the other order, '&lt;steps' would
        /// become '&lt;trs'.
        /// </summary>
        public static object MakeTestCaseFieldValuesHtml(object value)
        {
            string extractedValue = System.Web.HttpUtility.HtmlDecode(value.ToString());

            string returnVal = extractedValue.Replace("<steps", "<table style=\"width: 100%;  border-collapse: collapse; \" class=\"wi-panel-table\"");

            returnVal = returnVal.Replace("</steps>", "</table>");
            returnVal = returnVal.Replace("<step", "<tr");
            returnVal = returnVal.Replace("</step>", "</tr>");

            returnVal = returnVal.Replace("<parameterizedString", "<td style=\" padding: 6px; border:1pt solid black; \"");
            returnVal = returnVal.Replace("</parameterizedString>", "</td>");

            returnVal = returnVal.Replace("<description/>", string.Empty);

            return returnVal;
        }

        /// <summary>
        /// Only HTML-encodes the text, so titles that contain markup are shown literally.
        /// </summary>
        private string EncodeHtmlTypeContent(string textWithHtmlTypeContent)
        {
            string extractedValue = textWithHtmlTypeContent;

            extractedValue = System.Web.HttpUtility.HtmlEncode(textWithHtmlTypeContent);

            return extractedValue;
        }

        /// <summary>
        /// Maps Change, NoChange and Deleted to their display text. Any other status gives an empty
        /// string.
        /// </summary>
        private string GetStringFromStatusEnum(WorkItemComparisonResultEnum workItemComparisonResultEnum)
        {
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
                return VAL_Deleted;
            }

            return string.Empty;
        }

        #endregion
    }
}
