/*
 * Builds one HTML difference report, returned as a string, from the baseline comparison held in
 * ReportGenerationParametersProp. GenerateReport calls GenerateHtmlData, which joins three parts:
 * a front page with the logo, title, project link and baseline summary table; an index page with
 * the purpose text and a table of the compared work items; and a numbered difference section for
 * each work item it selects. Hidden page-break marker spans separate the three parts. Each builder
 * writes into its own StringWriter and HtmlTextWriter pair and returns a string, which its caller
 * writes into the enclosing markup without encoding. The shared parameters object steers the
 * output through SummarizeReport and ShowAllWorkItems, and its ImageCount rises as description
 * images are fetched through a configured service into the temp folder.
 */
namespace torneTo.Web.UI.RequirementToolKit.Models
{
    using torneTo.Web.Common;
    using System;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.UI;

    /// <summary>
    /// One instance turns one filled-in parameters object into markup. Callers set
    /// ReportGenerationParametersProp before calling GenerateReport, because every builder reads it
    /// directly. Nothing in this class resets ImageCount, so reusing the same parameters object
    /// continues the temp image numbering from where the last report stopped.
    /// </summary>
    public class ReportGenerator
    {
        /// <summary>
        /// Gets or sets ReportGenerationParametersProp
        /// </summary>
        public ReportGenerationParameters ReportGenerationParametersProp { get; set; }

        /// <summary>
        /// colorA colours the section 2 heading. colorB colours every per-work-item h4 heading,
        /// whichever of the three heading forms is chosen.
        /// </summary>
        private string colorA = "rgb(54,95,145)";
        private string colorB = "rgb(29,95,145)";

        /// <summary>
        /// GetStringFromComparisonStatusEnum returns these labels, which fill the Change Type
        /// column of the work item details table.
        /// </summary>
        private string VAL_CHANGED = "Changed";
        private string VAL_NO_CHANGE = "No Change";
        private string VAL_DELETED = "Deleted";

        /// <summary>
        /// These placeholders are written when the description, link list, attachment list or test
        /// case steps are empty in a detailed report. In summary mode the links and attachments
        /// sections are left out entirely instead.
        /// </summary>
        private string NO_DESCRIPTION = "[No description]";
        private string NO_LINKS = "[No links]";
        private string NO_ATTACHMENTS = "[No attachments]";
        private string NO_TESTCASE_STEPS = "[No testcase steps]";

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGenerator" /> class.
        /// </summary>
        public ReportGenerator()
        {
            // Creating the parameters object here means the property is never null right after
            // construction, so callers can assign its members directly without creating it first.
            ReportGenerationParametersProp = new ReportGenerationParameters();
        }

        /// <summary>
        /// Generate Report
        /// </summary>
        /// <returns>Final Report in string.</returns>
        internal string GenerateReport()
        {
            // This is the internal entry point. It returns the whole document as a string. The
            // only files it writes are the temp copies of description images made by
            // GetImageFromUrl.
            return GenerateHtmlData();
        }

        /// <summary>
        /// Puts the document together in a fixed order: doctype, html, an empty head, then a body
        /// holding one Calibri div. Inside that div come the front page, a page break, the index
        /// page, a page break and the per-work-item differences. Each part is built separately and
        /// inserted as raw text.
        /// </summary>
        private string GenerateHtmlData()
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter);

            // The doctype and the opening html tag are written as raw text, so the writer does not
            // track them. That is why the closing html tag at the end is also written raw and not
            // through RenderEndTag.
            htmlTextWriter.Write("<!DOCTYPE html>");
            htmlTextWriter.Write("<html dir=\"ltr\" xmlns=\"http://www.w3.org/1999/xhtml\" lang=\"en\">");
            // WriteFullBeginTag and WriteEndTag produce the head and title tags directly, giving
            // an empty title.
            htmlTextWriter.WriteFullBeginTag("head");
            htmlTextWriter.WriteFullBeginTag("title");
            htmlTextWriter.WriteEndTag("title");
            htmlTextWriter.WriteEndTag("head");
            // The body is opened through RenderBeginTag, so it goes on the writer's tag stack and
            // is closed by the second RenderEndTag near the end.
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Body);

            // Style attributes wait until the next RenderBeginTag, so the Calibri font lands on
            // the wrapping div and not on the body opened just before.
            htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.FontFamily, "Calibri");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            //FrontPage
            string frontPageHtml = GetFrontPage();
            // The front page string is already complete markup, so it is written without encoding.
            htmlTextWriter.Write(frontPageHtml);

            //Page Break
            htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
            htmlTextWriter.Write("#$PAGE_BREAK$#");
            htmlTextWriter.RenderEndTag();

            //Index Page
            string indexPageHtml = GetIndexPage();
            htmlTextWriter.Write(indexPageHtml);

            //Page Break
            htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
            htmlTextWriter.Write("#$PAGE_BREAK$#");
            htmlTextWriter.RenderEndTag();
            
            //Work Itemsw Diff Level
            String result = GetWorkItemsDiffLevel();
            htmlTextWriter.Write(result);

            // The tag stack is popped in reverse: this call closes the Calibri div, and the next
            // one closes the body.
            htmlTextWriter.RenderEndTag();


            htmlTextWriter.RenderEndTag();

            htmlTextWriter.Write("</html>");
            return stringWriter.ToString();
        }

        /// <summary>
        /// Returns CSS rules for the row_border, baselines and workItems classes as plain text. No
        /// style element is written around them, so a caller would have to wrap the result before
        /// putting it into a page. Every rule uses the same 1pt blue border colour found in the
        /// inline styles elsewhere.
        /// </summary>
        private string GenerateCSS()
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter);

              htmlTextWriter.Write("td.row_border {border-collapse: collapse;border-bottom: 1pt solid rgb(79,129,189);}");
                htmlTextWriter.Write("th.row_heading_border {border-collapse: collapse;border-bottom: 1pt solid rgb(79,129,189);border-top: 1pt solid rgb(79,129,189);}");
                htmlTextWriter.Write("td.row_border_baselines {border-collapse: collapse;border-bottom: 1pt solid rgb(79,129,189); border-left: 1pt solid rgb(79,129,189); }");
                htmlTextWriter.Write("td.row_border_baselines_right {border-collapse: collapse;border-right: 1pt solid rgb(79,129,189);}");
                htmlTextWriter.Write("th.row_border_baselines_heading {border-collapse: collapse;border-bottom: 1pt solid rgb(79,129,189); border-top: 1pt solid rgb(79,129,189); border-left: 1pt solid rgb(79,129,189);}");
                htmlTextWriter.Write("th.row_border_baselines_heading_right {border-collapse: collapse;border-right: 1pt solid rgb(79,129,189);}");
                htmlTextWriter.Write("td.row_border_workItems {border-collapse: collapse;border-bottom: 1pt solid rgb(79,129,189); border-left: 1pt solid rgb(79,129,189); }");
                htmlTextWriter.Write("td.row_border_workItems_right {border-collapse: collapse;border-right: 1pt solid rgb(79,129,189);}");
                htmlTextWriter.Write("th.row_border_workItems_heading  {border-collapse: collapse;border-bottom: 1pt solid rgb(79,129,189); border-top: 1pt solid rgb(79,129,189); border-left: 1pt solid rgb(79,129,189);}");
                htmlTextWriter.Write("th.row_border_workItems_heading_right {border-collapse: collapse;border-right: 1pt solid rgb(79,129,189);}");

            return stringWriter.ToString();
        }
        
        /// <summary>
        /// Renders the cover part. A centred block holds the logo from ImagePath, an h1 "Difference
        /// Report - " followed by ReportType, and an h3 link to the project. Three line breaks
        /// follow, then a two-row summary table comparing the first baseline with either the second
        /// baseline or the current version.
        /// </summary>
        private string GetFrontPage()
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter);

            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                //Logo
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Align, "center");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Src, ReportGenerationParametersProp.ImagePath);
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                    htmlTextWriter.RenderEndTag();
                htmlTextWriter.RenderEndTag();

                // WriteFullBeginTag writes "<" + name + ">", so passing "br/" produces a
                // self-closing "<br/>". This idiom is used for every line break in the class.
                htmlTextWriter.WriteFullBeginTag("br/");
                htmlTextWriter.WriteFullBeginTag("br/");

                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Align, "center");
                htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, "rgb(23,54,93)");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.H1);//H1
                    htmlTextWriter.Write("Difference Report - " + ReportGenerationParametersProp.ReportType);
                htmlTextWriter.RenderEndTag();
                htmlTextWriter.WriteFullBeginTag("br/");


                // The three parameters are joined with "/" and nothing is trimmed, so a ServerName
                // that already ends in "/" gives a double slash. The same string serves as both
                // the href and the visible link text.
                string projectURL = ReportGenerationParametersProp.ServerName + "/" + ReportGenerationParametersProp.CollectionName + "/" + ReportGenerationParametersProp.ProjectName;

                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Align, "center");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.H3);
                    htmlTextWriter.Write("Project: ");
                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, projectURL);
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
                        htmlTextWriter.Write(projectURL);
                    htmlTextWriter.RenderEndTag();
                htmlTextWriter.RenderEndTag();
                htmlTextWriter.WriteFullBeginTag("br/");

            htmlTextWriter.RenderEndTag();
            htmlTextWriter.WriteFullBeginTag("br/");
            htmlTextWriter.WriteFullBeginTag("br/");
            htmlTextWriter.WriteFullBeginTag("br/");

            // The table has a header row, a row for the first baseline, and a final row for the
            // second baseline or the current version. Only the final row gets a bottom border.
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Table);

                    //Headers
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                    
                        // Queued styles are used up by the next RenderBeginTag, so every cell must
                        // queue its own border styles again. The last column also adds
                        // border-right to close the table's right edge.
                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");                      
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");               
                        htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");       
                        // This first header cell stays empty because it sits above the column that
                        // holds baseline names.
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                            htmlTextWriter.Write("");
                        htmlTextWriter.RenderEndTag();

                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");                  
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");              
                        htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");         
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                            htmlTextWriter.Write("Created by");
                        htmlTextWriter.RenderEndTag();

                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");                  
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");               
                        htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");       
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                            htmlTextWriter.Write("Created on");
                        htmlTextWriter.RenderEndTag();

                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");                     
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");               
                        htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");       
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                            htmlTextWriter.Write("No. of Work Items");
                        htmlTextWriter.RenderEndTag();

                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");                   
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");               
                        htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");              
                        htmlTextWriter.AddStyleAttribute("border-right","1pt solid rgb(79,129,189)");       
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                            htmlTextWriter.Write("No. of Work Items Updated");
                        htmlTextWriter.RenderEndTag();

                    htmlTextWriter.RenderEndTag();

                    //Baseline 1
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Tr);

                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");                      
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");               
                        htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");       
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                            // The label and CreatedBy are HTML-encoded. CreatedDate and the work
                            // item count are written as they are.
                            htmlTextWriter.Write(EncodeHtmlTypeContent(ReportGenerationParametersProp.BaselineComparisonResultProp.FirstBaseline.BaselineLabel));
                        htmlTextWriter.RenderEndTag();

                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");                      
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");               
                        htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");       
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                            htmlTextWriter.Write(EncodeHtmlTypeContent(ReportGenerationParametersProp.BaselineComparisonResultProp.FirstBaseline.Properties.CreatedBy));
                        htmlTextWriter.RenderEndTag();

                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");                      
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");               
                        htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");       
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                            htmlTextWriter.Write(ReportGenerationParametersProp.BaselineComparisonResultProp.FirstBaseline.Properties.CreatedDate);
                        htmlTextWriter.RenderEndTag();

                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");                   
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");               
                        htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");       
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                            htmlTextWriter.Write(ReportGenerationParametersProp.BaselineComparisonResultProp.FirstBaseline.WorkItemInfos.Count);
                        htmlTextWriter.RenderEndTag();

                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");                   
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");               
                        htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");     
                        htmlTextWriter.AddStyleAttribute("border-right","1pt solid rgb(79,129,189)");       
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                            // The first baseline row shows "-" in the updated column. UpdateCount
                            // appears only on the second row, since it describes the comparison as
                            // a whole.
                            htmlTextWriter.Write("-");
                        htmlTextWriter.RenderEndTag();

                    htmlTextWriter.RenderEndTag();

                    //Baseline 2/Curr Version
                    string baselineName;
                    string baselineCreatedBy;
                    string baselineCreatedDate;
                    string workItemCount;

                    // A null SecondBaseline means the first baseline is compared with the current
                    // version. The row then shows "Current Version", dashes for creator and date,
                    // and the first baseline's work item count, because no second set of work
                    // items is held.
                    if(ReportGenerationParametersProp.BaselineComparisonResultProp.SecondBaseline == null){//Comparison with Curr Version
                        baselineName = "Current Version";
                        baselineCreatedBy = "  -   ";
                        baselineCreatedDate = "  -   ";
                        workItemCount = ReportGenerationParametersProp.BaselineComparisonResultProp.FirstBaseline.WorkItemInfos.Count.ToString();
                    } else {//Comparison with Baseline2                      
                        baselineName = ReportGenerationParametersProp.BaselineComparisonResultProp.SecondBaseline.BaselineLabel;
                        baselineCreatedBy = ReportGenerationParametersProp.BaselineComparisonResultProp.SecondBaseline.Properties.CreatedBy;
                        baselineCreatedDate = ReportGenerationParametersProp.BaselineComparisonResultProp.SecondBaseline.Properties.CreatedDate;
                        // With a real second baseline, all four values come from it. The counts
                        // are turned into strings here so that both branches fill the same string
                        // locals.
                        workItemCount = ReportGenerationParametersProp.BaselineComparisonResultProp.SecondBaseline.WorkItemInfos.Count.ToString();
                    }

                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Tr);

                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");                  
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");  
                        // This is the last row, so each of its cells adds border-bottom to close
                        // the table's lower edge.
                        htmlTextWriter.AddStyleAttribute("border-bottom","1pt solid rgb(79,129,189)");             
                        htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");       
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                            htmlTextWriter.Write(EncodeHtmlTypeContent(baselineName));
                        htmlTextWriter.RenderEndTag();

                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");           
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                        htmlTextWriter.AddStyleAttribute("border-bottom","1pt solid rgb(79,129,189)");       
                        htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");       
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                            htmlTextWriter.Write(EncodeHtmlTypeContent(baselineCreatedBy));
                        htmlTextWriter.RenderEndTag();

                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");                 
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");   
                        htmlTextWriter.AddStyleAttribute("border-bottom","1pt solid rgb(79,129,189)");              
                        htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");       
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                            htmlTextWriter.Write(baselineCreatedDate);
                        htmlTextWriter.RenderEndTag();

                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");                                        
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");   
                        htmlTextWriter.AddStyleAttribute("border-bottom","1pt solid rgb(79,129,189)");              
                        htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");       
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                            htmlTextWriter.Write(workItemCount);
                        htmlTextWriter.RenderEndTag();

                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");                
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");   
                        htmlTextWriter.AddStyleAttribute("border-bottom","1pt solid rgb(79,129,189)");              
                        htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");         
                        htmlTextWriter.AddStyleAttribute("border-right","1pt solid rgb(79,129,189)");       
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                            // UpdateCount comes from the comparison result and is not counted
                            // here.
                            htmlTextWriter.Write(ReportGenerationParametersProp.BaselineComparisonResultProp.UpdateCount);
                        htmlTextWriter.RenderEndTag();

                    htmlTextWriter.RenderEndTag();

                htmlTextWriter.RenderEndTag();
            htmlTextWriter.RenderEndTag();         
            return stringWriter.ToString();
        }

        /// <summary>
        /// Writes the "Purpose:" heading and one of two fixed paragraphs, chosen by
        /// SummarizeReport. It then writes the "1. Work Item Details" heading followed by the table
        /// from GetWorkItemDetailsTable.
        /// </summary>
        private string GetIndexPage()
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter);

            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.H3); //H3
                    htmlTextWriter.Write("Purpose:");
                htmlTextWriter.RenderEndTag();
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.P); //P
                    htmlTextWriter.Write(ReportGenerationParametersProp.SummarizeReport ? "The purpose of summary report is to provide details only on updated work items in baseline." : "The purpose of detailed report is to provide details on all work items in the baseline whether work item is updated or not.");
                htmlTextWriter.RenderEndTag();                
                htmlTextWriter.WriteFullBeginTag("br/");

                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.H3); //H3
                    htmlTextWriter.Write("1. Work Item Details");
                htmlTextWriter.RenderEndTag();
                String result = GetWorkItemDetailsTable();
                htmlTextWriter.Write(result);
            htmlTextWriter.RenderEndTag();
            return stringWriter.ToString();
        }

        /// <summary>
        /// Builds the six-column index table: ID as a link to the work item's difference block,
        /// type, title, two revision columns and the change type. It writes one row per non-null
        /// comparison result, in list order.
        /// </summary>
        private string GetWorkItemDetailsTable()
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter);

            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);         
                htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Table);

                    //Headers
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                        htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                            htmlTextWriter.Write("ID");
                        htmlTextWriter.RenderEndTag();
                        
                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                        htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                            htmlTextWriter.Write("Work Item Type");
                        htmlTextWriter.RenderEndTag();

                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                        htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");
                        htmlTextWriter.AddStyleAttribute("max-width","400px");
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                            htmlTextWriter.Write("Title");
                        htmlTextWriter.RenderEndTag();

                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                        htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                            // Two columns share the caption "Rev. ID". The first shows the
                            // revision on the first side and the second shows the other side; the
                            // sides swap when IsOpposite is set.
                            htmlTextWriter.Write("Rev. ID");
                        htmlTextWriter.RenderEndTag();

                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                        htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                            htmlTextWriter.Write("Rev. ID");
                        htmlTextWriter.RenderEndTag();

                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                        htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");
                        htmlTextWriter.AddStyleAttribute("border-right","1pt solid rgb(79,129,189)");
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                            htmlTextWriter.Write("Change Type");
                        htmlTextWriter.RenderEndTag();
                    htmlTextWriter.RenderEndTag();

                    // WI Details
                    BaselineWorkItemComparisonResultCollection baselineWorkItemComparisonResultList = ReportGenerationParametersProp.BaselineComparisonResultProp.BaselineWorkItemComparisonResultList;
                    // Nulls are counted in count. If the last entry is null, no drawn row gets the
                    // bottom border; for example, with count 3 and entry 2 null, rows 0 and 1 are
                    // drawn and lastIndex never becomes true for a drawn row.
                    int count = baselineWorkItemComparisonResultList.Count;

                    for (int i = 0; i < count; i++)
                    {
                        BaselineWorkItemComparisonResult baselineWorkItemComparisonResult = baselineWorkItemComparisonResultList[i];
                        if (null != baselineWorkItemComparisonResult)
                        {
                            // lastIndex is true only when i equals count - 1. Each cell of that
                            // row then adds border-bottom to close the table.
                            bool lastIndex = (((i + 1) == count) ? true : false);

                            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Tr);                                                                                                           
                                htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                                if (lastIndex) {
                                    htmlTextWriter.AddStyleAttribute("border-bottom","1pt solid rgb(79,129,189)");
                                }
                                htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                                htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");
                                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                                    // The href "#WI" + FirstWorkItemId points at the named anchor
                                    // that GenerateWorkItemComparisonHeadingHtml writes. The href
                                    // always uses FirstWorkItemId, even when IsOpposite makes the
                                    // visible text show SecondWorkItemId.
                                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, "#WI" + baselineWorkItemComparisonResult.FirstWorkItemId.ToString());
                                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
                                    // The A tag has already been opened, so this blue colour goes
                                    // onto the inner span.
                                    htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, "Blue");    
                                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                                        // When IsOpposite is set, this cell and the type, title
                                        // and revision cells read from the second side of
                                        // BasicComparisonResult. Otherwise they read the
                                        // first-side values.
                                        if (baselineWorkItemComparisonResult.IsOpposite)
                                        {
                                            htmlTextWriter.Write(baselineWorkItemComparisonResult.BasicComparisonResult.SecondWorkItemId);
                                        }
                                        else
                                        {
                                            htmlTextWriter.Write(baselineWorkItemComparisonResult.FirstWorkItemId);
                                        }
                                    htmlTextWriter.RenderEndTag();
                                    htmlTextWriter.RenderEndTag();
                                htmlTextWriter.RenderEndTag();

                                htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                                if (lastIndex) {
                                    htmlTextWriter.AddStyleAttribute("border-bottom","1pt solid rgb(79,129,189)");
                                }
                                htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                                htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");
                                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                                    if (baselineWorkItemComparisonResult.IsOpposite)
                                    {
                                        htmlTextWriter.Write(baselineWorkItemComparisonResult.BasicComparisonResult.SecondWorkItemType);
                                    }
                                    else
                                    {
                                        htmlTextWriter.Write(baselineWorkItemComparisonResult.FirstWorkItemType);
                                    }
                                htmlTextWriter.RenderEndTag();

                                htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                                if (lastIndex) {
                                    htmlTextWriter.AddStyleAttribute("border-bottom","1pt solid rgb(79,129,189)");
                                }
                                htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                                htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");
                                htmlTextWriter.AddStyleAttribute("max-width","400px");
                                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                                    if (baselineWorkItemComparisonResult.IsOpposite)
                                    {
                                        // Both title values are turned into strings with ToString,
                                        // so they must be non-null. The text is HTML-encoded
                                        // before it is written.
                                        htmlTextWriter.Write(EncodeHtmlTypeContent(baselineWorkItemComparisonResult.BasicComparisonResult.TitleFieldComparisonResult.FieldSecondValue.ToString()));
                                    }
                                    else
                                    {
                                        htmlTextWriter.Write(EncodeHtmlTypeContent(baselineWorkItemComparisonResult.BasicComparisonResult.TitleFieldComparisonResult.FieldFirstValue.ToString()));
                                    }
                                htmlTextWriter.RenderEndTag();

                                htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                                if (lastIndex) {
                                    htmlTextWriter.AddStyleAttribute("border-bottom","1pt solid rgb(79,129,189)");
                                }
                                htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                                htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");
                                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                                    // In the opposite case the first revision column shows
                                    // SecondWorkItemRevisionNumber and the second column shows
                                    // FirstWorkItemRevisionNumber. For example, first revision 3
                                    // and second revision 5 are shown as 5 then 3.
                                    if (baselineWorkItemComparisonResult.IsOpposite)
                                    {
                                        htmlTextWriter.Write(baselineWorkItemComparisonResult.BasicComparisonResult.SecondWorkItemRevisionNumber);
                                    }
                                    else
                                    {
                                        htmlTextWriter.Write(baselineWorkItemComparisonResult.FirstRevisionNumber);
                                    }
                                htmlTextWriter.RenderEndTag();

                                htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                                if (lastIndex) {
                                    htmlTextWriter.AddStyleAttribute("border-bottom","1pt solid rgb(79,129,189)");
                                }
                                htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                                htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");
                                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                                    if (baselineWorkItemComparisonResult.IsOpposite)
                                    {
                                        htmlTextWriter.Write(baselineWorkItemComparisonResult.BasicComparisonResult.FirstWorkItemRevisionNumber);
                                    }
                                    else
                                    {
                                        htmlTextWriter.Write(baselineWorkItemComparisonResult.SecondRevisionNumber);
                                    }
                                htmlTextWriter.RenderEndTag();

                                htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                                if (lastIndex) {
                                    htmlTextWriter.AddStyleAttribute("border-bottom","1pt solid rgb(79,129,189)");
                                }
                                htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                                htmlTextWriter.AddStyleAttribute("border-left","1pt solid rgb(79,129,189)");
                                htmlTextWriter.AddStyleAttribute("border-right","1pt solid rgb(79,129,189)");
                                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                                    // A status other than Change, NoChange or Deleted gives an
                                    // empty cell.
                                    htmlTextWriter.Write(GetStringFromComparisonStatusEnum(baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus));
                                htmlTextWriter.RenderEndTag();
                            htmlTextWriter.RenderEndTag();
                        }
                    }
                htmlTextWriter.RenderEndTag();         
            htmlTextWriter.RenderEndTag();
            return stringWriter.ToString();
        }
        
        /// <summary>
        /// Writes the section 2 heading, then one block per selected comparison result. A result is
        /// selected if its status is Change, or if ShowAllWorkItems is set. The index counts only
        /// selected results, so the blocks are numbered 2.1, 2.2 and so on without gaps. Entries
        /// are read without a null check, both here and in the FindAll predicate, so the list must
        /// hold no nulls.
        /// </summary>
        private string GetWorkItemsDiffLevel()
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter);

            BaselineWorkItemComparisonResultCollection baselineWorkItemComparisonResultList = ReportGenerationParametersProp.BaselineComparisonResultProp.BaselineWorkItemComparisonResultList;
            int count = baselineWorkItemComparisonResultList.Count;
            var countResult = baselineWorkItemComparisonResultList.FindAll(b => b.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Change);
            // count1 is the number of changed work items. It decides whether a skipped entry
            // should produce the "nothing changed" heading.
            int count1 = countResult != null ? countResult.Count : 0;

            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);            
                // Applying colorA through the queued style colours the section heading.
                htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, this.colorA);
                htmlTextWriter.RenderBeginTag("h3");
                    htmlTextWriter.Write("2. Work Item Level Difference");
                htmlTextWriter.RenderEndTag();            
                htmlTextWriter.WriteFullBeginTag("br/");

                int index = 1;
                for (int i = 0; i < count; i++) {
                    // Worked trace with ShowAllWorkItems false and statuses [NoChange, Change]:
                    // count1 is 1, i=0 is skipped without output, and i=1 is rendered as 2.1. An
                    // empty list writes only the section heading.
                    if(baselineWorkItemComparisonResultList[i].BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Change || ReportGenerationParametersProp.ShowAllWorkItems)
                    {
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div); 
                            string diffResult = GenerateWorkItemComparisonHtml(baselineWorkItemComparisonResultList[i], index);
                            index += 1;
                            htmlTextWriter.Write(diffResult);
                        htmlTextWriter.RenderEndTag();
                    }
                    else
                    {
                        // This is reached only for an unselected entry when nothing changed at
                        // all. For example, [NoChange, NoChange] writes the heading once at i=0
                        // and the break ends the loop, so the heading is never repeated.
                        if (count1 == 0)
                        {
                            htmlTextWriter.RenderBeginTag("h3");
                            htmlTextWriter.Write("No updated/changed work items found");
                            htmlTextWriter.RenderEndTag();
                            break;
                        }
                    }
                        
                }
            htmlTextWriter.RenderEndTag();
            return stringWriter.ToString();
        }        
        

        /// <summary>
        /// Builds the block for one work item. paraNum is fixed at 2, the section number, and index
        /// is the position within the section. isSame compares the two revision numbers. The
        /// heading is always written. A work item that is not Deleted then gets its title,
        /// description, properties, test case steps, links and attachments, in that order.
        /// </summary>
        private string GenerateWorkItemComparisonHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, int index)
        {
            int paraNum = 2;  

            StringWriter stringWriter = new StringWriter();

            bool isSame;
            HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter);
            // isSame depends only on the revision numbers and not on the status. For example,
            // revisions 5 and 5 give the "(No Change Found)" heading and the detailed-only
            // handling in the later builders.
            if (baselineWorkItemComparisonResult.FirstRevisionNumber != baselineWorkItemComparisonResult.SecondRevisionNumber)
            {
                isSame = false;
            }
            else
            {
                isSame = true;
            }

            string headingDiffResult = GenerateWorkItemComparisonHeadingHtml(baselineWorkItemComparisonResult, paraNum, index, isSame);
            htmlTextWriter.Write(headingDiffResult);

            // A Deleted work item gets only its heading, because the other side holds nothing to
            // compare against.
            if (baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus != WorkItemComparisonResultEnum.Deleted)
            {
                string titleDiffResult = GenerateWorkItemTitleComparisonHtml(baselineWorkItemComparisonResult, paraNum, index, isSame);
                htmlTextWriter.Write(titleDiffResult);

                string descriptionDiffResult = GenerateWorkItemDescriptionComparisonHtml(baselineWorkItemComparisonResult, paraNum, index, isSame);
                htmlTextWriter.Write(descriptionDiffResult);

                string propertiesDiffResult = GenerateWorkItemPropertiesComparisonHtml(baselineWorkItemComparisonResult, paraNum, index, isSame);
                htmlTextWriter.Write(propertiesDiffResult);

                string testCaseStepsDiffResult = GenerateWorkItemTestCaseStepsComparisonHtml(baselineWorkItemComparisonResult, paraNum, index, isSame);
                htmlTextWriter.Write(testCaseStepsDiffResult);

                //Links
                string linksDiffResult = GenerateWorkItemLinksComparisonHtml(baselineWorkItemComparisonResult, paraNum, index, isSame);
                htmlTextWriter.Write(linksDiffResult);

                //Attachments
                string attachmentsDiffResult = GenerateWorkItemAttachmentsComparisonHtml(baselineWorkItemComparisonResult, paraNum, index, isSame);
                htmlTextWriter.Write(attachmentsDiffResult);
            }
            return stringWriter.ToString();
        }

        /// <summary>
        /// First writes an empty anchor named "WI" + FirstWorkItemId, which is the target of the
        /// index table links. It then writes one h4 in colorB. Deleted is tested before isSame, so
        /// a deleted item whose revision numbers happen to match still gets the "does not exist"
        /// text.
        /// </summary>
        private string GenerateWorkItemComparisonHeadingHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, int paraNum, int index, bool isSame)
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter);
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Name, "WI" + baselineWorkItemComparisonResult.FirstWorkItemId.ToString());
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlTextWriter.RenderEndTag();
            if (baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Deleted)
            {
                htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, this.colorB);
                htmlTextWriter.RenderBeginTag("h4");
                // Worked example: paraNum 2, index 3 and id 101 give "2.3. Work Item 101 does not
                // exist in Current Version" when there is no second baseline. Otherwise the text
                // ends with the encoded label followed by " Baseline".
                htmlTextWriter.Write(paraNum.ToString() + "." + index.ToString() + ". Work Item " + baselineWorkItemComparisonResult.FirstWorkItemId.ToString() + " does not exist in " + (ReportGenerationParametersProp.BaselineComparisonResultProp.SecondBaseline == null ? "Current Version" : EncodeHtmlTypeContent(ReportGenerationParametersProp.BaselineComparisonResultProp.SecondBaseline.BaselineLabel) + " Baseline"));
                htmlTextWriter.RenderEndTag();
            }
            else if (isSame)
            {
                htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, this.colorB);
                htmlTextWriter.RenderBeginTag("h4");
                // For example, a Bug with id 7 at revision 4 and index 1 gives "2.1. Bug 7:
                // Revision 4 (No Change Found)". The type text is written without encoding.
                htmlTextWriter.Write(paraNum.ToString() + "." + index.ToString() + ". " + baselineWorkItemComparisonResult.FirstWorkItemType 
                    + " " + baselineWorkItemComparisonResult.FirstWorkItemId.ToString() 
                    + ": Revision " + baselineWorkItemComparisonResult.FirstRevisionNumber.ToString() 
                    + " (No Change Found)");
                htmlTextWriter.RenderEndTag();
            }
            else
            {
                htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, this.colorB);
                htmlTextWriter.RenderBeginTag("h4");
                // For example, revisions 4 and 6 give "...: Comparison between revision 4 and 6".
                htmlTextWriter.Write(paraNum.ToString() + "." + index.ToString() + ". " + baselineWorkItemComparisonResult.FirstWorkItemType 
                    + " " + baselineWorkItemComparisonResult.FirstWorkItemId.ToString() 
                    + ": Comparison between revision " + baselineWorkItemComparisonResult.FirstRevisionNumber.ToString() 
                    + " and " + baselineWorkItemComparisonResult.SecondRevisionNumber.ToString());
                htmlTextWriter.RenderEndTag();
            }
            return stringWriter.ToString();
        }        

        /// <summary>
        /// The title is written in every mode, summary mode included. If the revisions match, or
        /// the title field status is None, the first title is written plainly. Otherwise the first
        /// title is written in red with a line through it, followed by the second title in red.
        /// Both values are HTML-encoded.
        /// </summary>
        private string GenerateWorkItemTitleComparisonHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, int paraNum, int index, bool isSame)
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter);

            if (isSame)
            {
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "200");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                htmlTextWriter.Write("Title: ");
                htmlTextWriter.RenderEndTag();
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                htmlTextWriter.Write(EncodeHtmlTypeContent(baselineWorkItemComparisonResult.FirstWorkItemTitle));
                htmlTextWriter.RenderEndTag();
                htmlTextWriter.RenderEndTag();
            }
            else
            {
                if(baselineWorkItemComparisonResult.BasicComparisonResult.TitleFieldComparisonResult.FieldComparisonStatus == ComparisonResultEnum.None)
                {
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "200");
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                    htmlTextWriter.Write("Title: ");
                    htmlTextWriter.RenderEndTag();
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                    htmlTextWriter.Write(EncodeHtmlTypeContent(baselineWorkItemComparisonResult.FirstWorkItemTitle));
                    htmlTextWriter.RenderEndTag();
                    htmlTextWriter.RenderEndTag();
                }
                else
                {
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "200");
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                    htmlTextWriter.Write("Title: ");
                    htmlTextWriter.RenderEndTag();
                    htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, "Red");
                    htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                    htmlTextWriter.Write(EncodeHtmlTypeContent(baselineWorkItemComparisonResult.FirstWorkItemTitle));
                    htmlTextWriter.RenderEndTag();
                    htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, "Red");
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                    // The new title comes from the second value of the field comparison and not
                    // from a property of the work item. That value must be non-null, because
                    // ToString is called on it.
                    htmlTextWriter.Write(EncodeHtmlTypeContent(baselineWorkItemComparisonResult.BasicComparisonResult.TitleFieldComparisonResult.FieldSecondValue.ToString()));
                    htmlTextWriter.RenderEndTag();
                    htmlTextWriter.RenderEndTag();
                }
            }
            return stringWriter.ToString();
        }      

        /// <summary>
        /// Returns an empty string when no description comparison exists. When the revisions match
        /// or the field status is None, the first value is shown only in detailed reports, with
        /// NO_DESCRIPTION if it is empty. A changed description becomes a two-cell table: the old
        /// value struck through in red, and the new value in red. The description values are
        /// written without encoding, so their markup, img tags included, becomes part of the report
        /// and is processed below.
        /// </summary>
        private string GenerateWorkItemDescriptionComparisonHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, int paraNum, int index, bool isSame)
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter);
            if (baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult == null)
            {
                return string.Empty;
            }

            if (isSame)
            {
                if(!ReportGenerationParametersProp.SummarizeReport)
                {
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "200");
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlTextWriter.Write("Description: ");
                    htmlTextWriter.RenderEndTag();
                    htmlTextWriter.WriteFullBeginTag("br/");
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    // FieldFirstValue must be non-null here, because ToString is called on it
                    // before the empty test.
                    if (string.IsNullOrEmpty(baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldFirstValue.ToString()))
                    {
                        htmlTextWriter.Write(NO_DESCRIPTION);
                    }
                    else
                    {
                        htmlTextWriter.Write(baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldFirstValue.ToString());
                    }
                    htmlTextWriter.RenderEndTag();
                    htmlTextWriter.RenderEndTag();
                }
            }
            else
            {
                if (baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldComparisonStatus == ComparisonResultEnum.None)
                {
                    if(!ReportGenerationParametersProp.SummarizeReport)
                    {
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "200");
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        htmlTextWriter.Write("Description: ");
                        htmlTextWriter.RenderEndTag();
                        htmlTextWriter.WriteFullBeginTag("br/");
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        if (string.IsNullOrEmpty(baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldFirstValue.ToString()))
                        {
                            htmlTextWriter.Write(NO_DESCRIPTION);
                        }
                        else
                        {
                            htmlTextWriter.Write(baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldFirstValue.ToString());
                        }
                        htmlTextWriter.RenderEndTag();
                        htmlTextWriter.RenderEndTag();
                    }
                }
                else
                {
                    // The changed case is written in both summary and detailed reports, since it
                    // is the reason a summary exists.
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "200");
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlTextWriter.Write("Description: ");
                    htmlTextWriter.RenderEndTag();
                    htmlTextWriter.WriteFullBeginTag("br/");

                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Table);
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                        // The red right border on the old cell and the green left border on the
                        // new cell mark the two sides of the change.
                        htmlTextWriter.AddStyleAttribute("border-right", "2pt solid red");
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, "Red");
                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");        
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        htmlTextWriter.Write(baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldFirstValue.ToString());
                        htmlTextWriter.RenderEndTag();
                        htmlTextWriter.RenderEndTag();

                        htmlTextWriter.AddStyleAttribute("border-left","2pt solid green");
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, "Red");
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        htmlTextWriter.Write(baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldSecondValue.ToString());
                        htmlTextWriter.RenderEndTag();
                        htmlTextWriter.RenderEndTag();
                        htmlTextWriter.RenderEndTag();
                    htmlTextWriter.RenderEndTag();
                htmlTextWriter.RenderEndTag();
                }
            }
            // This line break is written on every path that gets past the null check. In a summary
            // report with matching revisions, the result is only "<br/>".
            htmlTextWriter.WriteFullBeginTag("br/");
            
            //Description Image processing
            string value = stringWriter.ToString();
            // The pattern matches "<img", an optional "/", then one or more characters other than
            // ">", up to the closing ">". Each matched tag text is handled in turn.
            var imagesUrlList = Regex.Matches(value, @"(<img\/?[^>]+>)", RegexOptions.IgnoreCase);
            foreach (var imageTag in imagesUrlList)
            {
                // The count is raised before the download, so images in the same description get
                // distinct synthetic file names. It is raised even when the later download fails.
                ReportGenerationParametersProp.ImageCount = ReportGenerationParametersProp.ImageCount + 1;
                var newImageTag = imageTag.ToString();
                // Group 1 captures the quoted src value. A tag without a quoted src yields an
                // empty value, which then fails Uri parsing in GetImageFromUrl.
                var imageTagSource = Regex.Match(newImageTag, "<img.+?src=[\"'](.+?)[\"'].*?>", RegexOptions.IgnoreCase).Groups[1].Value;
                var newLocalUrl = GetImageFromUrl(imageTagSource, baselineWorkItemComparisonResult.FirstWorkItemId);
                
                // An empty path is returned only when decoding or Uri parsing fails. In that case
                // the whole tag is replaced with the empty result, which removes it from the
                // output.
                if (string.IsNullOrEmpty(newLocalUrl))
                { 
                    value = value.Replace(newImageTag, newLocalUrl); 
                }
                else
                {
                    if(!string.IsNullOrEmpty(imageTagSource))
                    {
                        // Replace changes every occurrence of the src text in the fragment, not
                        // only the one in this tag. A URL repeated elsewhere in the description is
                        // therefore pointed at the same local file.
                        value = value.Replace(imageTagSource, newLocalUrl);
                    }
                }
            }

            // Old-style breaks are made self-closing. For example, "<br>" and "</br>" both become
            // "<br/>", matching the form written by WriteFullBeginTag.
            value = value.Replace("<br>", "<br/>");
            value = value.Replace("</br>", "<br/>");
            return value;
        }

        /// <summary>
        /// Decodes HTML entities in the url, so "&amp;amp;" becomes "&amp;". It then picks a temp
        /// file name and requests the file through the configured service, sending the user's token
        /// key and the URL-encoded address as headers, and saves the response bytes. Every
        /// exception is logged and swallowed. The return value is imagePath as it stood when the
        /// work stopped.
        /// </summary>
        public string GetImageFromUrl(string url, int wiId) {
            DebugLogger.LogDebug("ReportGenerator.GetImageFromUrl(): Start");
            string imagePath = string.Empty;
            try
            {
                string url2 = HttpUtility.HtmlDecode(url);
                // A relative or malformed address throws here. The exception is caught below and
                // the empty imagePath is returned, which makes the caller drop the img tag.
                Uri uri = new Uri(url2);
                
                // Worked example: wiId 42 and ImageCount 3 give "dummyimage-42-3.png". A file URI
                // instead keeps the file name from its local path, so two file URIs with the same
                // name share one temp file.
                string text = "dummyimage-" + wiId.ToString() + "-" + ReportGenerationParametersProp.ImageCount.ToString() + ".png";
                if (uri.IsFile)
                {
                    text = Path.GetFileName(uri.LocalPath);
                }

                // Path.GetTempPath returns a path ending in a directory separator, so plain
                // concatenation gives a full file path. From here on, imagePath is returned even
                // if the download below fails.
                imagePath = Path.GetTempPath() + text;

                // A missing setting makes the Uri constructor below throw. The exception is
                // caught, and the already-set temp path is returned even though no file was
                // written.
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (HttpClient httpClient = new HttpClient())
                {                   
                    // The request below uses an absolute URL built from serviceAddress, so
                    // BaseAddress does not change where it goes.
                    httpClient.BaseAddress = new Uri(serviceAddress);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("tokenkey", ReportGenerationParametersProp.UserTokenKey);
                    // The timeout is ten minutes, and the calls below block on .Result, so a slow
                    // download holds up report generation for up to that long per image.
                    httpClient.Timeout = new TimeSpan(0, 10, 0);
                    // The service reads the file's address from this header and answers the file's content.
                    httpClient.DefaultRequestHeaders.Add("downloadFileUrl", HttpUtility.UrlEncode(url2));

                    HttpResponseMessage response = httpClient.GetAsync(serviceAddress + "/Services/BaselineService.svc/tfsbaselines/downloadfiles").Result;
                    // A non-success status throws here. Nothing is then written, but the temp path
                    // is still returned.
                    response.EnsureSuccessStatusCode();
                    // WriteAllBytes replaces any existing file of the same name.
                    File.WriteAllBytes(imagePath, response.Content.ReadAsByteArrayAsync().Result);
                }
                IsValidImage(imagePath);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so one bad image never stops the report.
                DebugLogger.LogError(ex, "ReportGenerator.GetImageFromUrl().Exception Occured");
            }
            DebugLogger.LogDebug("ReportGenerator.GetImageFromUrl(): Stop");
            return imagePath;
        }

        /// <summary>
        /// Lists the work item's fields, leaving out title, id, history, description and test case
        /// steps. Title, description and steps have their own sections. In summary mode the section
        /// is dropped unless at least one listed field has a status other than None or
        /// NotApplicable; once it is kept, every listed field is shown, unchanged ones included.
        /// </summary>
        private string GenerateWorkItemPropertiesComparisonHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, int paraNum, int index, bool isSame)
        {
            FieldComparisonResultCollection fieldComparisonResultList = baselineWorkItemComparisonResult.FieldComparisonResultList;
            int count = fieldComparisonResultList.Count;

            if(ReportGenerationParametersProp.SummarizeReport) 
            {
                // The predicate reads each entry without a null check, so in summary mode the
                // field list must hold no nulls, even though the loop below tolerates them.
                var result = fieldComparisonResultList.FindAll(f => (f.FieldComparisonStatus != ComparisonResultEnum.None && f.FieldComparisonStatus != ComparisonResultEnum.NotApplicable && f.FieldReferenceName != "System.Title" && f.FieldReferenceName != "System.Id" && f.FieldReferenceName != "System.History" && f.FieldReferenceName != "System.Description" && f.FieldReferenceName != "Microsoft.VSTS.TCM.Steps") );
                if(result.Count <= 0)
                {
                    return string.Empty;
                }
            }

            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter);

                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "200");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                htmlTextWriter.Write("Properties: ");
                htmlTextWriter.RenderEndTag();
                htmlTextWriter.WriteFullBeginTag("br/");
                htmlTextWriter.WriteFullBeginTag("br/");

                for (int i = 0; i < count; i++)
                {
                    FieldComparisonResult fieldComparisonResult = fieldComparisonResultList[i];
                    if (null != fieldComparisonResult)
                    {
                        // This exclusion list must match the one in the summary filter above.
                        // Otherwise a field could trigger the section and then not be printed.
                        if (fieldComparisonResult.FieldReferenceName == "System.Title" || fieldComparisonResult.FieldReferenceName == "System.Id" 
                            || fieldComparisonResult.FieldReferenceName == "System.History" || fieldComparisonResult.FieldReferenceName == "System.Description" 
                            || fieldComparisonResult.FieldReferenceName == "Microsoft.VSTS.TCM.Steps")
                        {
                            continue;
                        }

                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                        // The field name and its colon are HTML-encoded together, and every listed
                        // field gets its name, even when no value follows.
                        htmlTextWriter.Write(EncodeHtmlTypeContent(fieldComparisonResult.FieldName + ": "));
                        htmlTextWriter.RenderEndTag();

                        // Only None counts as unchanged here. NotApplicable falls into the else
                        // branch and is shown in the red old/new style.
                        if (fieldComparisonResult.FieldComparisonStatus == ComparisonResultEnum.None)
                        {
                            // A value that is null, empty or whitespace only is left out entirely.
                            // For example, a field whose value is "  " shows only its name.
                            if (null != fieldComparisonResult.FieldFirstValue && !string.IsNullOrEmpty(fieldComparisonResult.FieldFirstValue.ToString().Trim()))
                            {
                                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);                                
                                // The leading space separates the value from the field name, and
                                // it is encoded along with the value.
                                htmlTextWriter.Write(EncodeHtmlTypeContent(" " + fieldComparisonResult.FieldFirstValue?.ToString()));
                                htmlTextWriter.RenderEndTag();
                            }
                        }
                        else
                        {
                            if (null != fieldComparisonResult.FieldFirstValue && !string.IsNullOrEmpty(fieldComparisonResult.FieldFirstValue.ToString().Trim()))
                            {
                                htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, "Red");
                                htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                                htmlTextWriter.Write(EncodeHtmlTypeContent(" " + fieldComparisonResult.FieldFirstValue?.ToString()));
                                htmlTextWriter.RenderEndTag();
                            }

                            // The old and new values are each written only if they are non-blank.
                            // A field set from empty to "High" therefore shows just the red
                            // "High", with nothing struck through.
                            if (null != fieldComparisonResult.FieldSecondValue && !string.IsNullOrEmpty(fieldComparisonResult.FieldSecondValue.ToString().Trim()))
                            {
                                htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, "Red");
                                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                                htmlTextWriter.Write(EncodeHtmlTypeContent(" " + fieldComparisonResult.FieldSecondValue?.ToString()));
                                htmlTextWriter.RenderEndTag();
                            }
                        }
                        // Each field ends with its own line break, so every field sits on its own
                        // line.
                        htmlTextWriter.WriteFullBeginTag("br/");                                                                
                    }
                }
                htmlTextWriter.RenderEndTag();

            return stringWriter.ToString();         
        }

        /// <summary>
        /// Does nothing when no steps comparison exists. Otherwise it converts both raw step values
        /// into table markup and stores them on the comparison result as FieldFirstFinalValue and
        /// FieldSecondFinalValue, changing the caller's object. Display follows the description
        /// rules: matching revisions or status None show the first value only in detailed reports,
        /// and a change shows old and new side by side.
        /// </summary>
        private string GenerateWorkItemTestCaseStepsComparisonHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, int paraNum, int index, bool isSame) {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter);

            if (null != baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult)
            {
                // MakeTestCaseFieldValuesCompatibleHtml calls ToString on its argument, so both
                // raw values must be non-null whenever the field comparison exists.
                baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstFinalValue = MakeTestCaseFieldValuesCompatibleHtml(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstValue);
                baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldSecondFinalValue = MakeTestCaseFieldValuesCompatibleHtml(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldSecondValue);

                if (isSame)
                {
                    if(!ReportGenerationParametersProp.SummarizeReport)
                    {
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "200");
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        htmlTextWriter.Write("Testcase Steps: ");
                        htmlTextWriter.RenderEndTag();
                        htmlTextWriter.WriteFullBeginTag("br/");
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        // The converted value is an object, so it is turned into a string for the
                        // empty test. An empty result shows NO_TESTCASE_STEPS instead of an empty
                        // table.
                        if (string.IsNullOrEmpty(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstFinalValue.ToString())) 
                        {
                            htmlTextWriter.Write(NO_TESTCASE_STEPS);
                        } 
                        else 
                        {
                            // The converted markup is written without encoding, so the table and
                            // row tags made by the conversion are rendered as a table.
                            htmlTextWriter.Write(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstFinalValue);
                        }
                        htmlTextWriter.RenderEndTag();
                        htmlTextWriter.RenderEndTag();
                    }
                }
                else
                {
                    if(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldComparisonStatus == ComparisonResultEnum.None)
                    {
                        if (!ReportGenerationParametersProp.SummarizeReport)
                        {
                            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                            htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "200");
                            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                            htmlTextWriter.Write("Testcase Steps: ");
                            htmlTextWriter.RenderEndTag();
                            htmlTextWriter.WriteFullBeginTag("br/");
                            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                            if (string.IsNullOrEmpty(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstFinalValue.ToString())) 
                            {
                                htmlTextWriter.Write(NO_TESTCASE_STEPS);
                            } 
                            else 
                            {
                                htmlTextWriter.Write(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstFinalValue);
                            }
                            htmlTextWriter.RenderEndTag();
                            htmlTextWriter.RenderEndTag();
                        }
                    }
                    else
                    {
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "200");
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        htmlTextWriter.Write("Testcase Steps: ");
                        htmlTextWriter.RenderEndTag();
                        htmlTextWriter.WriteFullBeginTag("br/");

                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Table);
                            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                            htmlTextWriter.AddStyleAttribute("border-right", "2pt solid red");
                            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                            htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, "Red");
                            htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                            htmlTextWriter.Write(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldFirstFinalValue);
                            htmlTextWriter.RenderEndTag();
                            htmlTextWriter.RenderEndTag();

                            htmlTextWriter.AddStyleAttribute("border-left","2pt solid green");
                            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                            htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, "Red");
                            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                            htmlTextWriter.Write(baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldSecondFinalValue);
                            htmlTextWriter.RenderEndTag();
                            htmlTextWriter.RenderEndTag();
                            htmlTextWriter.RenderEndTag();
                        htmlTextWriter.RenderEndTag();
                        htmlTextWriter.RenderEndTag();
                    }
                }
                // This break follows the steps section even when summary mode wrote nothing else
                // for it.
                htmlTextWriter.WriteFullBeginTag("br/"); 
            }
            // Breaks are normalised here as in the description, but no image handling is done for
            // test case steps.
            return stringWriter.ToString().Replace("<br>", "<br/>").Replace("</br>", "<br/>");       
        }

        private string GenerateWorkItemLinksComparisonHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, int paraNum, int index, bool isSame) {
            // The view list is built by ConversionUtility with the summary flag and stored on the
            // comparison result. The code below reads it back from there.
            baselineWorkItemComparisonResult.LinkComparisonResultViewList = ConversionUtility.GenerateLinkComparisonResultViewList(baselineWorkItemComparisonResult.LinkComparisonResultList, ReportGenerationParametersProp.SummarizeReport);
            LinkComparisonResultViewCollection linkComparisonResultViewList = baselineWorkItemComparisonResult.LinkComparisonResultViewList;
            int count = linkComparisonResultViewList.Count;

            // A summary report leaves out an empty links section entirely. A detailed report keeps
            // the heading and shows NO_LINKS.
            if (ReportGenerationParametersProp.SummarizeReport)
            {
                if(count <= 0)
                {
                    return string.Empty;
                }
            }

            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter);

            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "200");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
            htmlTextWriter.Write("All Links: ");
            htmlTextWriter.RenderEndTag();
            htmlTextWriter.WriteFullBeginTag("br/");

            if (count > 0)
            {
                htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Table);

                //Headers
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                // Header cells carry only a top border, and the last data row adds a bottom
                // border, which gives the table a top and bottom rule.
                htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                htmlTextWriter.Write("Link Type");
                htmlTextWriter.RenderEndTag();
                htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                htmlTextWriter.Write("WI ID");
                htmlTextWriter.RenderEndTag();
                htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                htmlTextWriter.Write("WI Type");
                htmlTextWriter.RenderEndTag();
                htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                htmlTextWriter.Write("Title");
                htmlTextWriter.RenderEndTag();
                htmlTextWriter.RenderEndTag();

                for (int i = 0; i < count; i++)
                {
                    LinkComparisonResultView linkComparisonResultView = linkComparisonResultViewList[i];
                    if (null != linkComparisonResultView)
                    {
                        bool lastIndex = (((i + 1) == count) ? true : false);

                        // The colour scheme is Added in red, Deleted in red with a line through,
                        // and any other status in black.
                        string colour = "Black";
                        bool line = false;
                        // The status arrives as a string, so it is compared with the enum member
                        // names, for example "Added". A string that differs in case would stay
                        // black.
                        if(linkComparisonResultView.LinkComparisonStatusString == LinkComparisonResultEnum.Added.ToString())
                        {
                            colour = "Red";
                        }
                        if(linkComparisonResultView.LinkComparisonStatusString == LinkComparisonResultEnum.Deleted.ToString())
                        {
                            colour = "Red";
                            line = true;
                        }
                        // The border, colour and strike styles are queued again before each of the
                        // four cells, because each RenderBeginTag uses up the queue.
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                        if (lastIndex) {
                            htmlTextWriter.AddStyleAttribute("border-bottom","1pt solid rgb(79,129,189)");
                        }
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                                                                       
                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, colour);
                        if(line)
                        {
                            htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                        }
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                        htmlTextWriter.Write(EncodeHtmlTypeContent(linkComparisonResultView.LinkTypeName));
                        htmlTextWriter.RenderEndTag();

                        if (lastIndex) {
                            htmlTextWriter.AddStyleAttribute("border-bottom","1pt solid rgb(79,129,189)");
                        }
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                                            
                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, colour);
                        if(line)
                        {
                            htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                        }
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                        // The work item id and type are written as they are, while the link type
                        // name and title are HTML-encoded.
                        htmlTextWriter.Write(linkComparisonResultView.WorkItemId);
                        htmlTextWriter.RenderEndTag();

                        if (lastIndex) {
                            htmlTextWriter.AddStyleAttribute("border-bottom","1pt solid rgb(79,129,189)");
                        }
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                       
                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, colour);
                        if(line)
                        {
                            htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                        }
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                        htmlTextWriter.Write(linkComparisonResultView.WorkItemType);
                        htmlTextWriter.RenderEndTag();

                        if (lastIndex) {
                            htmlTextWriter.AddStyleAttribute("border-bottom","1pt solid rgb(79,129,189)");
                        }
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");                        

                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, colour);
                        if(line)
                        {
                            htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                        }
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                        htmlTextWriter.Write(EncodeHtmlTypeContent(linkComparisonResultView.WorkItemTitle));
                        htmlTextWriter.RenderEndTag();      
                        htmlTextWriter.RenderEndTag();                                
                    }
                }

                htmlTextWriter.RenderEndTag(); //close table
            }            
            else
            {
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlTextWriter.Write(NO_LINKS);
                htmlTextWriter.RenderEndTag();
            }

            htmlTextWriter.RenderEndTag();
            htmlTextWriter.WriteFullBeginTag("br/");

            return stringWriter.ToString();           
        }        

        /// <summary>
        /// In summary mode the full attachment list is replaced by the one from SharedUtility,
        /// which is also stored on the comparison result. After that the section follows the links
        /// pattern: it is left out when empty in summary mode, shows NO_ATTACHMENTS when empty in
        /// detailed mode, and otherwise lists name and date rows coloured by status.
        /// </summary>
        private string GenerateWorkItemAttachmentsComparisonHtml(BaselineWorkItemComparisonResult baselineWorkItemComparisonResult, int paraNum, int index, bool isSame)
        {
            AttachmentComparisonResultCollection attachmentComparisonResultList = baselineWorkItemComparisonResult.AttachmentComparisonResultList;

            if (ReportGenerationParametersProp.SummarizeReport)
            {
                baselineWorkItemComparisonResult.AttachmentComparisonResultSummarizeList = SharedUtility.GetSummarizeAttachmentComparisonResultList(baselineWorkItemComparisonResult.AttachmentComparisonResultList);
                attachmentComparisonResultList = baselineWorkItemComparisonResult.AttachmentComparisonResultSummarizeList;                
            }

            int count = attachmentComparisonResultList.Count;

            if (ReportGenerationParametersProp.SummarizeReport)
            {
                if(count <= 0)
                {
                    return string.Empty;
                }
            }
            
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter);

            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "200");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
            htmlTextWriter.Write("Attachments: ");
            htmlTextWriter.RenderEndTag();
            htmlTextWriter.WriteFullBeginTag("br/");

            if (count > 0)
            {
                htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Table);

                //Headers
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                htmlTextWriter.Write("Name");
                htmlTextWriter.RenderEndTag();
                htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                htmlTextWriter.Write("Date Attached");
                htmlTextWriter.RenderEndTag();
                htmlTextWriter.RenderEndTag();

                for (int i = 0; i < count; i++)
                {
                    AttachmentComparisonResult attachmentComparisonResult = attachmentComparisonResultList[i];
                    if (null != attachmentComparisonResult)
                    {
                        bool lastIndex = (((i + 1) == count) ? true : false);

                        string colour = "Black";
                        bool line = false;
                        // Here the status is an enum and is compared directly. Added is red, and
                        // Deleted is red with a line through.
                        if(attachmentComparisonResult.AttachmentComparisonStatus == AttachmentComparisonResultEnum.Added)
                        {
                            colour = "Red";
                        }
                        if(attachmentComparisonResult.AttachmentComparisonStatus == AttachmentComparisonResultEnum.Deleted)
                        {
                            colour = "Red";
                            line = true;
                        }

                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                        if (lastIndex) {
                            htmlTextWriter.AddStyleAttribute("border-bottom","1pt solid rgb(79,129,189)");
                        }
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");                                                

                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, colour);
                        if(line)
                        {
                            htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                        }
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                        // Attachment names are HTML-encoded. The date is written without encoding.
                        htmlTextWriter.Write(EncodeHtmlTypeContent(attachmentComparisonResult.AttachmentName));
                        htmlTextWriter.RenderEndTag();

                        if (lastIndex) {
                            htmlTextWriter.AddStyleAttribute("border-bottom","1pt solid rgb(79,129,189)");
                        }
                        htmlTextWriter.AddStyleAttribute("border-top","1pt solid rgb(79,129,189)");
                        
                        htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.Color, colour);
                        if(line)
                        {
                            htmlTextWriter.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "line-through");
                        }
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                        htmlTextWriter.Write(attachmentComparisonResult.AttachmentDate);
                        htmlTextWriter.RenderEndTag();                                                
                        htmlTextWriter.RenderEndTag();
                    }
                }

                htmlTextWriter.RenderEndTag();
            }            
            else
            {
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlTextWriter.Write(NO_ATTACHMENTS);
                htmlTextWriter.RenderEndTag();
            }

            htmlTextWriter.RenderEndTag();
            htmlTextWriter.WriteFullBeginTag("br/");
            return stringWriter.ToString();            
        }

        /// <summary>
        /// Returns false when the file does not exist. Otherwise it opens the file for reading and
        /// hands the stream to the stream overload, which closes it.
        /// </summary>
        private static bool IsValidImage(string filePath)
        {
            if (File.Exists(filePath))
            {
                return IsValidImage(new FileStream(filePath, FileMode.Open, FileAccess.Read));
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the stream is non-empty, its first bytes start with one of the
        /// listed signatures, and System.Drawing can decode it. The stream is closed on each return
        /// path.
        /// </summary>
        private static bool IsValidImage(Stream imageStream)
        {
            if (imageStream.Length > 0)
            {
                byte[] header = new byte[4];

                // Known file headers
                string[] headers =
                {
                    "ÿØ", //JPEG image
                    "BM", //BMP image
                    "GIF", //GIF image
                    ASCIIEncoding.ASCII.GetString(new byte[]{ 137, 80, 78, 71 }), //PNG image
                };

                // Read may return fewer than four bytes for a short stream. The unread slots keep
                // their default values before the text comparison.
                imageStream.Read(header, 0, header.Length);
                // The header bytes are decoded as ASCII and checked against each signature as a
                // prefix. A count above zero means at least one signature matched.
                if (headers.Count(str => ASCIIEncoding.ASCII.GetString(header).StartsWith(str)) > 0)
                {
                    try
                    {

                        // Do not wrap into using statement; The Image.FromStream() method throws ArgumentException if the image file is invalid
                        System.Drawing.Image.FromStream(imageStream).Dispose();
                        // The stream is closed only after the decoded image has been disposed. A
                        // decode failure lands in the empty catch and falls through to the close
                        // and the false result below.
                        imageStream.Close();
                        return true;
                    }
                    catch
                    {
                    }

                }
            }
            imageStream.Close();
            return false;
        }

        /// <summary>
        /// Decodes HTML entities, then renames the step XML into table markup. steps becomes a
        /// styled table, step becomes tr, and parameterizedString becomes a bordered td; attributes
        /// are kept, and empty description tags are removed. "&lt;steps" must be replaced before
        /// "&lt;step", or it would become "&lt;trs". For example, "&amp;lt;step id=\"2\"&amp;gt;"
        /// turns into "&lt;tr id=\"2\"&gt;". A null value throws on ToString.
        /// </summary>
        public static object MakeTestCaseFieldValuesCompatibleHtml(object value) 
        {
            return HttpUtility.HtmlDecode(value.ToString()).Replace(@"<steps", @"<table style=""width: 100%;  border-collapse: collapse; "" class=""wi-panel-table""")
                                                            .Replace(@"</steps>", @"</table>")
                                                            .Replace(@"<step", @"<tr")
                                                            .Replace(@"</step>", @"</tr>")
                                                            .Replace(@"<parameterizedString", @"<td style="" padding: 6px; border:1pt solid black; """)
                                                            .Replace(@"</parameterizedString>", @"</td>")
                                                            .Replace(@"<description/>", string.Empty);
        }

        private string EncodeHtmlTypeContent(String textWithHtmlTypeContent)
        {
            // Turns markup characters into entities so that stored text shows up as text. For
            // example, "a<b & c" becomes "a&lt;b &amp; c".
            return HttpUtility.HtmlEncode(textWithHtmlTypeContent);
        }

        /// <summary>
        /// Maps Change, NoChange and Deleted to their labels. Any other value gives an empty
        /// string, which shows as an empty cell.
        /// </summary>
        private string GetStringFromComparisonStatusEnum(WorkItemComparisonResultEnum workItemComparisonResultEnum)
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
                return VAL_DELETED;
            }

            return string.Empty;
        }
    }
}
