/*
 * Tests of document export: Smart Reports through ProjectRepository and TraceabilityRepository,
 * Smart Docs through SmartDocsRepository, the HTML-chunk conversion of BalCommonUtility,
 * traceability sections through ReportingRepository, and a traceability matrix written to Excel by
 * TMExportToExcel. Template writes a report template and its css file into the temp folder for the
 * report tests to point at. WordText opens the resulting docx bytes with the Open XML SDK and
 * returns the body text, which the tests search for work item titles. Every test connects through
 * BaselineRepositoryTests.Connect.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using torneTo.BAL;
using torneTo.BAL.Repositories;
using torneTo.Tests.Vso;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.Report;
using torneTo.Web.UI.Models;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace torneTo.Tests.BAL
{
    /// <summary>The documents the smart report engine, Smart Docs and traceability make of the sample project's work items.</summary>
    public class DocumentExportTests
    {
        /// <summary>A report template of features with their child stories, and its css beside it.</summary>
        private static string Template()
        {
            // A new GUID as the file name keeps tests that run at the same time from overwriting
            // each other's template. The files are not deleted afterwards.
            string template = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid() + ".xml");
            const string title = "<Property refName=\"System.Title\" label=\"Title\"/>";
            // The template holds a Feature with its title and, nested in it, the User Stories
            // linked as Child with theirs. A top-level User Story element with its title follows.
            File.WriteAllText(template, "<SmartReport><WorkItem type=\"Feature\">" + title + "<WorkItem type=\"User Story\" linkTypes=\"Child\">" + title + "</WorkItem></WorkItem>"
                + "<WorkItem type=\"User Story\">" + title + "</WorkItem></SmartReport>");
            // The css sits beside the template under the same name with ".css". The tests find it
            // again with the same ChangeExtension call.
            File.WriteAllText(Path.ChangeExtension(template, ".css"), "div { color: black; }");
            return template;
        }

        private static string WordText(byte[] docx)
        {
            // The false argument opens the package read-only over an in-memory copy of the bytes.
            using (var document = WordprocessingDocument.Open(new MemoryStream(docx), false))
            {
                // InnerText joins the text of all runs without separators, so the tests check with
                // Contains and never compare the whole text.
                return document.MainDocumentPart.Document.Body.InnerText;
            }
        }

        [Fact]
        public void SmartReportOfWorkItemsComesBackAsAWordDocument()
        {
            string template = Template();
            var workItems = new SmartReportParamCollection
            {
                WorkItemList = new List<SmartReportParam> { new SmartReportParam { WorkItemId = 2 }, new SmartReportParam { WorkItemId = 3 } },
                AllWorkItemIDs = new List<int> { 2, 3 }, ReportFilePath = template, CssFilePath = Path.ChangeExtension(template, ".css"), DefaultWorkItemURL = "http://127.0.0.1/wi/"
            };

            // The Word bytes come back in FilesPath.DocsStream. Success must be true before they
            // are read.
            ExportFileResult result = new ProjectRepository(BaselineRepositoryTests.Connect()).GetSmartReportByWorkItemId(workItems, 0);

            Assert.True(result.Success);
            string text = WordText(result.FilesPath.DocsStream);
            // Both work items asked for must appear in the document by their titles.
            Assert.Contains("User signs in with a password", text);
            Assert.Contains("User resets the password", text);
        }

        [Fact]
        public void HorizontalMatrixSmartReportOfItsRowsComesBackAsAWordDocument()
        {
            string template = Template();
            var rows = new SmartReportParamCollection
            {
                WorkItemList = new List<SmartReportParam> { new SmartReportParam { WorkItemId = 2 }, new SmartReportParam { WorkItemId = 3 } },
                AllWorkItemIDs = new List<int> { 2, 3 }, ReportFilePath = template, CssFilePath = Path.ChangeExtension(template, ".css"), DefaultWorkItemURL = "http://127.0.0.1/wi/"
            };

            // The rows are fetched by a WIQL that names the id field without brackets.
            ExportFileResult result = TraceabilityRepository.GenerateHMSmartReportDatasource(BaselineRepositoryTests.Connect(), rows, 0);

            Assert.True(result.Success);
            string text = WordText(result.FilesPath.DocsStream);
            Assert.Contains("User signs in with a password", text);
            Assert.Contains("User resets the password", text);
        }

        [Fact]
        public void SmartDocsDocumentHoldsEachSectionWithItsProperties()
        {
            // The level-0 section carries a Description in HTML whose table opens with one cell
            // spanning two columns. The level-1 section has no properties.
            var sections = new SmartDocsSectionCollection
            {
                new SmartDocsSection { UniqueId = "a", Title = "Sign-in", Level = 0, Properties = new WorkItemPropertiesCollection { new WorkItemProperties { PropertyName = "Description", PropertyValue = "<p>Users sign in.</p><table><tr><td colspan=\"2\">Steps</td></tr><tr><td>Open</td><td>Sign in</td></tr></table>" } } },
                new SmartDocsSection { UniqueId = "b", Title = "User resets the password", Level = 1 }
            };

            ExportFileResult result = new SmartDocsRepository(BaselineRepositoryTests.Connect(), FileType.SmartDocs.ToString())
                .GenerateDocument(new SmartDocExportFileInfo { SmartDocsSectionCollection = sections, DocName = "Spec", DocType = ExportFiletOutputType.docx }, "no-such-key");

            Assert.True(result.Success);
            // FileName must be DocName exactly as given, with no extension added.
            Assert.Equal("Spec", result.FileName);
            string text = WordText(result.FileBytes);
            Assert.Contains("Sign-in", text);
            Assert.Contains("Users sign in.", text);
            Assert.Contains("User resets the password", text);
            using (var document = WordprocessingDocument.Open(new MemoryStream(result.FileBytes), false))
            {
                // Each section is a heading of its level, each property named in bold, and a description's spanning cell stays merged.
                var body = document.MainDocumentPart.Document.Body;
                // A section at Level 0 must get paragraph style Heading1.
                Assert.Equal("Heading1", body.Descendants<W.Paragraph>().First(p => p.InnerText.Contains("Sign-in")).ParagraphProperties.ParagraphStyleId.Val.Value);
                // The run holding just the property name must have bold set in its run properties.
                Assert.NotNull(body.Descendants<W.Run>().First(r => r.InnerText == "Description").RunProperties.Bold);
                // In WordprocessingML, HorizontalMerge Restart marks the first cell of a
                // horizontally merged run. This is how the colspan="2" cell shows up once
                // converted.
                Assert.Equal(W.MergedCellValues.Restart, body.Descendants<W.TableCell>().First(c => c.InnerText == "Steps").TableCellProperties.HorizontalMerge.Val.Value);
            }
        }

        [Fact]
        public void AWorkItemSectionAfterATableOfTheReportIsKeptInTheWordDocument()
        {
            // The conversion writes its outputs into this object: DocsStream here, and the Pdf
            // path in the next test.
            var paths = new ExportFilePathResult();
            // The table comes before the wiStart/wiEnd markers that bracket a work item section.
            // The test checks that the table and the section after it both reach the document.
            BalCommonUtility.GenerateDocumentFromChunksHtml("<html><body><div><table><tr><td>Steps</td></tr></table>"
                + "<div class=\"wiStart\"></div><p>Users sign in.</p><div class=\"wiEnd\"></div></div></body></html>", paths, BaselineRepositoryTests.Connect());

            string text = WordText(paths.DocsStream);
            Assert.Contains("Steps", text);
            Assert.Contains("Users sign in.", text);
        }

        [Fact]
        public void EachPdfExportWritesAFileOfItsOwnThatIsRemovedOnceRead()
        {
            var first = new ExportFilePathResult();
            var second = new ExportFilePathResult();
            // Two conversions, each with its own result object and different content.
            BalCommonUtility.GenerateDocumentFromChunksHtml("<html><body><div><div class=\"wiStart\"></div><p>Users sign in.</p><div class=\"wiEnd\"></div></div></body></html>", first, BaselineRepositoryTests.Connect());
            BalCommonUtility.GenerateDocumentFromChunksHtml("<html><body><div><div class=\"wiStart\"></div><p>Users sign out.</p><div class=\"wiEnd\"></div></div></body></html>", second, BaselineRepositoryTests.Connect());

            // Each conversion must report a PDF path of its own. The first conversion's file must
            // no longer exist once both have run.
            Assert.NotEqual(first.Pdf, second.Pdf);
            Assert.False(File.Exists(first.Pdf));
        }

        [Fact]
        public void TraceabilitySectionReportsTheMatrixOfItsQuery()
        {
            string template = Template();
            // The query is looked up by its saved path, and both sections name it by its id as a
            // string.
            var query = VsoStandIn.Store.Queries.First(q => q.Path == "Shared Queries/Backlog Tree");
            // The second section points at a report file that is never written and gives no css or
            // component name.
            var sections = new SmartSectionCollection
            {
                new SmartSection { QueryGuid = query.Id.ToString(), ReportPath = template, CssPath = Path.ChangeExtension(template, ".css"), ComponentName = "torneToWebTraceability" },
                new SmartSection { QueryGuid = query.Id.ToString(), ReportPath = Path.Combine(Path.GetTempPath(), "no-such-report.xml") }
            };

            // The results line up with the sections by index.
            SmartReportResultCollection results = new ReportingRepository(BaselineRepositoryTests.Connect()).GetSmartSectionOfTraceabilityType(sections);

            Assert.True(results[0].IsSuccess);
            Assert.Contains("Sign-in", results[0].SmartReportHtml);
            Assert.Contains("User resets the password", results[0].SmartReportHtml);
            Assert.False(results[1].IsSuccess);
            // A report path with no file behind it must give InvalidReportPath as well as
            // IsSuccess false.
            Assert.Equal(WAStatusCode.InvalidReportPath, results[1].WaStatusCode);
        }

        [Fact]
        public void TraceabilityMatrixExportsToAWorkbookWithTheLinksAtTheirCrossings()
        {
            var stories = VsoStandIn.Store.Queries.First(q => q.Path == "Shared Queries/Active Stories");
            var tests = VsoStandIn.Store.Queries.First(q => q.Path == "Shared Queries/Test Cases");
            // The rows come from the Active Stories query and the columns from the Test Cases
            // query. They are joined by the forward TestedBy link type.
            TraceabilityGridDataSource matrix = TraceabilityRepository.GetTraceabilityGridDataSource(BaselineRepositoryTests.Connect(),
                new TraceabilityMatrixQueryTypeField { RowQueryGuid = stories.Id, ColumnQueryGuid = tests.Id, LinkTypes = new List<string> { "Microsoft.VSTS.Common.TestedBy-Forward" } });

            // The row and column data go in as serialized strings. The third argument is JSON for
            // a single column that shows the field "title" under the header "Title".
            var export = new TMExportToExcel(CommonUtility.Serialize(matrix.rowDataSource), CommonUtility.Serialize(matrix.columnDataSource), "[{\"datafield\":\"title\",\"text\":\"Title\"}]");
            using (MemoryStream stream = export.TMToExcelConversion(TMExportToExcel.TraceabilityLinkFilter.WithLinks, null))
            using (var workbook = new XLWorkbook(stream))
            {
                IXLWorksheet sheet = workbook.Worksheet(1);
                // Row 1 holds the headers. Cell (1,1) takes its text from the column definition
                // given above.
                Assert.Equal("Title", sheet.Cell(1, 1).GetString());
                // Each test case header carries a prefix ending in ": ". Substring from IndexOf(":
                // ") + 2 keeps only the title, so "P: Sign in with a valid password" becomes "Sign
                // in with a valid password".
                Assert.Equal(new[] { "Sign in with a valid password", "Sign in with a wrong password" }, new[] { sheet.Cell(1, 2).GetString(), sheet.Cell(1, 3).GetString() }.Select(h => h.Substring(h.IndexOf(": ") + 2)));
                Assert.Equal("User signs in with a password", sheet.Cell(2, 1).GetString());
                // A non-empty cell where a story's row crosses a test case's column marks a link
                // between them. The story must be linked to both test cases.
                Assert.NotEqual(string.Empty, sheet.Cell(2, 2).GetString());
                Assert.NotEqual(string.Empty, sheet.Cell(2, 3).GetString());
            }
        }
    }
}
