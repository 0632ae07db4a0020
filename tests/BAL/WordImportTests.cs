/*
 * Drives WordImportRepository.CompileWord with a small Word document built in memory and XML rule
 * sets that map heading styles to work items and paragraphs and tables to their fields. The tests
 * check the resulting preview tree and the failure codes for a wrong rule-set root and for bytes
 * that are not a document. They also pin down how CommonUtility.SplitHtml cuts HTML at text
 * positions counted across paragraphs.
 */
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using torneTo.BAL.Repositories;
using torneTo.Web.Common;
using Xunit;

namespace torneTo.Tests.BAL
{
    public class WordImportTests
    {
        /// <summary>
        /// Builds a one-run paragraph carrying a paragraph style id, which the rule set's element
        /// names such as Heading1 are set against.
        /// </summary>
        static Paragraph Para(string style, string text) => new Paragraph(
            new ParagraphProperties(new ParagraphStyleId { Val = style }), new Run(new Text(text)));

        /// <summary>
        /// Declares a paragraph style so that an id used by Para resolves to a named style in the
        /// styles part.
        /// </summary>
        static Style StyleOf(string id, string name) => new Style(new StyleName { Val = name }) { Type = StyleValues.Paragraph, StyleId = id };

        /// <summary>
        /// The body holds one Heading1 with two Heading2 sections; only the first section has a
        /// table, a single row of Step and Result.
        /// </summary>
        internal static MemoryStream Docx()
        {
            var ms = new MemoryStream();
            // Disposing the WordprocessingDocument is what saves the package into ms, so its bytes
            // are only complete once this using block ends.
            using (var doc = WordprocessingDocument.Create(ms, WordprocessingDocumentType.Document, true))
            {
                var main = doc.AddMainDocumentPart();
                main.AddNewPart<StyleDefinitionsPart>().Styles = new Styles(StyleOf("Normal", "Normal"), StyleOf("Heading1", "Heading 1"), StyleOf("Heading2", "Heading 2"));
                main.Document = new Document(new Body(
                    Para("Heading1", "Login"),
                    Para("Heading2", "Password reset"),
                    Para("Normal", "A user can reset the password."),
                    new Table(new TableRow(new TableCell(Para("Normal", "Step")), new TableCell(Para("Normal", "Result")))),
                    Para("Heading2", "Sign out"),
                    Para("Normal", "A user can sign out.")));
            }
            // A new stream over the saved bytes starts at position 0 and does not depend on the
            // disposed package.
            return new MemoryStream(ms.ToArray());
        }

        [Fact]
        public void PreviewBuildsTheWorkItemTreeFromHeadingsAndParagraphs()
        {
            // Nesting makes each Heading2 a User Story linked as Child under the Heading1 Feature;
            // inside a story, paragraphs fill Description and tables fill Acceptance Criteria.
            const string ruleSet = "<RulesSets><Heading1 WiType=\"Feature\" Property=\"Title\">"
                + "<Heading2 WiType=\"User Story\" Property=\"Title\" LinkType=\"Child\"><Paragraph Property=\"Description\"/><Table Property=\"Acceptance Criteria\"/></Heading2>"
                + "</Heading1></RulesSets>";

            // Result blocks on the task; null is what the repository is constructed with in every
            // test here.
            OperationResult result = new WordImportRepository(null).CompileWord(Docx(), ruleSet).Result;

            Assert.Equal(OperationStatusTypes.Success, result.OperationStatus);
            // Exactly one Feature is expected because the document has one Heading1; both Heading2
            // sections must land under it, in document order.
            WorkItemMetaInfo feature = Assert.Single(((PreviewOutput)result.Tag).WorkItemMetaInfoColl);
            Assert.Equal("Feature", feature.WorkItemType.Value);
            Assert.Equal("Login", feature.Properties.Single(p => p.Name == "Title").Value);
            // Each child is flattened to Title|Description|link type; for example, the first gives
            // Password reset|A user can reset the password.|Child, so the table text stays out of
            // Description.
            Assert.Equal(new[] { "Password reset|A user can reset the password.|Child", "Sign out|A user can sign out.|Child" },
                feature.Childern.Select(c => c.Properties.Single(p => p.Name == "Title").Value + "|"
                    + c.Properties.Single(p => p.Name == "Description").Value + "|" + c.LinkTypeWithParent.Linktype));
            // A table comes in as HTML, cut from the document at its bookmarks.
            Assert.Contains("<p>Result</p>", feature.Childern[0].Properties.Single(p => p.Name == "Acceptance Criteria").HtmlValue);
        }

        /// <summary>
        /// SplitHtml(html, 0, 6) keeps the six text characters Hello plus the space and closes the
        /// open paragraph, so the bold World and everything after it are dropped.
        /// </summary>
        [Fact]
        public void AnEndAtTheCloseOfATextRunCutsTheHtmlThere()
        {
            // The End rule cuts a paragraph's HTML at the same index as its text.
            Assert.Equal("<p>Hello </p>", CommonUtility.SplitHtml("<p>Hello <b>World</b> again</p>", 0, 6));
        }

        [Fact]
        public void AParagraphEndOfZeroCutsNothingAndKeepsTheText()
        {
            // End=0 is the edge case: the Description still receives the whole paragraph text
            // instead of an empty cut.
            const string ruleSet = "<RulesSets><Heading1 WiType=\"Feature\" Property=\"Title\">"
                + "<Heading2 WiType=\"User Story\" Property=\"Title\" LinkType=\"Child\"><Paragraph Property=\"Description\" End=\"0\"/></Heading2>"
                + "</Heading1></RulesSets>";

            OperationResult result = new WordImportRepository(null).CompileWord(Docx(), ruleSet).Result;

            Assert.Equal(OperationStatusTypes.Success, result.OperationStatus);
            WorkItemMetaInfo feature = Assert.Single(((PreviewOutput)result.Tag).WorkItemMetaInfoColl);
            Assert.Equal("A user can reset the password.", feature.Childern[0].Properties.Single(p => p.Name == "Description").Value);
        }

        /// <summary>
        /// Worked positions: Login occupies 0 to 4 and the second paragraph starts at 5, so 11 is
        /// the t of the and 23 is its end; the first paragraph stays as an empty p.
        /// </summary>
        [Fact]
        public void ARangeCountsOnAcrossParagraphs()
        {
            // Positions run on from the first paragraph into the second; nothing after the end is kept.
            Assert.Equal("<p></p><p>the password</p>", CommonUtility.SplitHtml("<p>Login</p><p>Reset the password</p>", 11, 23));
            // A range of 0 to 5 covers exactly Login, and the second paragraph, lying wholly past
            // the end, is left out rather than kept empty.
            Assert.Equal("<p>Login</p>", CommonUtility.SplitHtml("<p>Login</p><p>Reset the password</p>", 0, 5));
        }

        [Fact]
        public void RuleSetWithoutRulesSetsRootFailsWithRootNodeMissing()
        {
            // The root element here is Rules, not RulesSets, so the result is Failed with
            // RootNodeMissing in Tag instead of a preview.
            OperationResult result = new WordImportRepository(null).CompileWord(Docx(), "<Rules><Heading1 WiType=\"Feature\"/></Rules>").Result;

            Assert.Equal(OperationStatusTypes.Failed, result.OperationStatus);
            Assert.Equal(WAStatusCode.RootNodeMissing, result.Tag);
        }

        [Fact]
        public void AFileThatIsNotAWordDocumentFailsWithTheLoadError()
        {
            // Four loose bytes are not an Open XML package; the load failure comes back as a
            // Failed result with the exception attached, not as a thrown exception.
            OperationResult result = new WordImportRepository(null).CompileWord(new MemoryStream(new byte[] { 1, 2, 3, 4 }), "<RulesSets><Heading1 WiType=\"Feature\" Property=\"Title\"/></RulesSets>").Result;

            Assert.Equal(OperationStatusTypes.Failed, result.OperationStatus);
            Assert.Equal(WAStatusCode.ErrRetreivingRemoteRequirementsContent, result.Tag);
            Assert.NotNull(result.ExceptionObject);
        }
    }
}
