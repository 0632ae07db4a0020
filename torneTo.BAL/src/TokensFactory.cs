/*
 * Loads a Word document from a stream with GemBox.Document and puts named bookmarks around the
 * paragraphs, tables, rows and cells of its first section. It then saves the marked model as one
 * HTML string and turns the recorded block metadata into typed token objects built against that
 * HTML. GenerateTokens drives the run: ConvertStreamIntoHtml loads the model, fills the style
 * lookups, sends each top-level block through ParagraphMapping or TableMapping, and saves;
 * GenerateTokenCollection then parses the HTML as XML. The marking methods share documentGem and
 * append to blockMetaInfoCollection in document order, and that order is the order the tokens come
 * out in. The lists and the dictionary are filled per instance and nothing here clears them.
 */
namespace torneTo.BAL
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    using torneTo.Web.Common;

    using GemBox.Document;
    using GemBox.Document.Tables;
    using System.Linq;

    /// <summary>
    /// Bookmark names are a type prefix plus a GUID, so each marked block can be found again in the
    /// saved HTML by a substring of its anchor name.
    /// </summary>
    internal class TokensFactory
    {
        /// <summary>
        /// Stream passed to the constructor; DocumentModel.Load reads it. Nothing in this class
        /// closes or disposes it.
        /// </summary>
        private Stream mWordDocument;

        /// <summary>
        /// Model produced by the load step; ConvertStreamIntoHtml copies the reference into
        /// documentGem before any marking.
        /// </summary>
        private DocumentModel mDocumentModel;

        /// <summary>
        /// Matches the anchors made from ParagraphMapping's "Paragraph-&lt;guid&gt;" bookmarks.
        /// XPath contains() is case-sensitive, so each constant must match the prefix exactly as it
        /// is written when the bookmark is made.
        /// </summary>
        public const string XPATH_WORDIMPORT_INFO_TOKEN_PARAGRAPH = "//a[contains(@name,'Paragraph')]";

        /// <summary>
        /// Must keep the spelling "stratTable-" that TableMapping uses for its bookmark names, or
        /// the anchors will not match.
        /// </summary>
        public const string XPATH_WORDIMPORT_INFO_TOKEN_START_TABLE = "//a[contains(@name,'stratTable-')]";

        public const string XPATH_WORDIMPORT_INFO_TOKEN_ROW_START = "//a[contains(@name,'row-start')]";

        public const string XPATH_WORDIMPORT_INFO_TOKEN_ROW_END = "//a[contains(@name,'row-end')]";

        /// <summary>
        /// Lowercase "cell" does not match the "System-Table-Cell" guard bookmarks, and a GUID
        /// cannot contain it, so only the "cell-&lt;guid&gt;" anchors match.
        /// </summary>
        public const string XPATH_WORDIMPORT_INFO_TOKEN_CELL = "//a[contains(@name,'cell')]";

        public const string XPATH_WORDIMPORT_INFO_TOKEN_END_TABLE = "//a[contains(@name,'endTable')]";

        public const string XPATH_WORDIMPORT_INFO_TOKEN_UNHANDLED = "//a[contains(@name,'Unhandled')]";

        /// <summary>
        /// Document that every new BookmarkStart, BookmarkEnd and Paragraph is created in. It is
        /// null until ConvertStreamIntoHtml assigns it, so the mapping methods must not run before
        /// then.
        /// </summary>
        private DocumentModel documentGem;

        /// <summary>
        /// Ordered record of every marked block and every Information marker.
        /// GenerateTokenCollection turns it into tokens entry by entry, so insertion order decides
        /// token order.
        /// </summary>
        private BlockMetaInfoCollection blockMetaInfoCollection = new BlockMetaInfoCollection();

        /// <summary>
        /// The nine heading styles plus Normal, resolved from the loaded document. GetStyleType
        /// compares styles against these by reference, and each of them needs a key in
        /// symbolDictionary.
        /// </summary>
        private List<GemBox.Document.Style> styleTemplateTypeCollection = new List<GemBox.Document.Style>();

        /// <summary>
        /// Holds the ListParagraph style. GetStyleType returns Unhandled when a paragraph's style,
        /// or one of its base styles, matches it.
        /// </summary>
        private List<GemBox.Document.Style> unhandledStyleTemplateTypeCollection = new List<GemBox.Document.Style>();

        /// <summary>
        /// Maps each looked-up style to the symbol that GetSymbolEnum returns for it.
        /// </summary>
        private Dictionary<GemBox.Document.Style, SymbolEnums> symbolDictionary = new Dictionary<GemBox.Document.Style, SymbolEnums>();

        private string implementedStyle = "";

        private List<Token> tokens = new List<Token>();

        #region Constructors and Destructors

        /// <summary>
        /// Stores the stream only. The document is not loaded until GenerateTokens runs.
        /// </summary>
        internal TokensFactory(Stream wordDocument)
        {
            mWordDocument = wordDocument;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Runs the whole pipeline: load, mark, convert to HTML, then tokenize. An exception
        /// returns Failed with the exception attached, and so does a load that fails. A conversion
        /// that does not succeed for another reason still returns Success, but the meta info then
        /// carries no HTML and no token collection.
        /// </summary>
        public OperationResult GenerateTokens()
        {
            // Stays empty, with no Html and no TokenCollection, unless the conversion reports
            // Success.
            var tokenMetaInfo = new TokenMetaInfo();

            DebugLogger.LogEnd("TokensFactory", "GenerateTokens");
            List<IToken> tokensCollection = null;
            try
            {
                // Load, marking and the HTML save all happen here, so blockMetaInfoCollection is
                // complete before tokenization reads it.
                var convertToHtmlResult = ConvertStreamIntoHtml();

                if (convertToHtmlResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // The XML parse inside can throw; that exception reaches the catch below and
                    // becomes a Failed result.
                    tokensCollection = GenerateTokenCollection(convertToHtmlResult.Tag as string);
                    tokenMetaInfo.Html = convertToHtmlResult.Tag as string;
                    tokenMetaInfo.TokenCollection = tokensCollection;
                }
                else if (convertToHtmlResult.ExceptionObject != null)
                {
                    DebugLogger.LogError(convertToHtmlResult.ExceptionObject);
                    return new OperationResult(
                        OperationStatusTypes.Failed,
                        WAStatusCode.ErrRetreivingRemoteRequirementsContent,
                        convertToHtmlResult.ExceptionObject);
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
                return new OperationResult(
                    OperationStatusTypes.Failed,
                    WAStatusCode.ErrRetreivingRemoteRequirementsContent,
                    exception);
            }

            var finalResult = new OperationResult(OperationStatusTypes.Success, tokenMetaInfo);

            DebugLogger.LogEnd("TokensFactory", "GenerateTokens");
            return finalResult;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Classifies the paragraph with GetSymbol, wraps all of its inlines in a bookmark pair
        /// whose name starts with the symbol name, and returns the id, type and text for the caller
        /// to record. Returns null, and adds no bookmark, for an empty paragraph or for any symbol
        /// not listed in the three branches.
        /// </summary>
        private TokenMetaInfoParameters ParagraphMapping(Paragraph paragraph)
        {
            DebugLogger.LogStart("TokensFactory", "ParagraphMapping");

            var prefix = "";
            var typeValue = GetSymbol(paragraph);
            TokenMetaInfoParameters tokenMetaInfoObject = null;
            Inline[] reqIDBook = null;

            // An empty paragraph gets no bookmark and no record, so it produces no token.
            if (paragraph.Inlines.Count == 0)
            {
                return tokenMetaInfoObject;
            }

            if (typeValue == SymbolEnums.Paragraph)
            {
                // GetBookMark also adds a plain Token with the paragraph text to the tokens list.
                reqIDBook = GetBookMark(SymbolEnums.Paragraph.ToString(), paragraph.Content.ToString());
                // Inserting the start at 0 and the end at Count (read after the first insert)
                // makes the pair span every original inline. Example: three runs become start,
                // run, run, run, end.
                paragraph.Inlines.Insert(0, reqIDBook[0]);
                paragraph.Inlines.Insert(paragraph.Inlines.Count, reqIDBook[1]);

                tokenMetaInfoObject = new TokenMetaInfoParameters(((BookmarkStart)reqIDBook[0]).Name, SymbolEnums.Paragraph, paragraph.Content.ToString());
            }
            else if (typeValue == 0 || typeValue == SymbolEnums.Heading2
                        || typeValue == SymbolEnums.Heading3 || typeValue == SymbolEnums.Heading4
                        || typeValue == SymbolEnums.Heading5 || typeValue == SymbolEnums.Heading6 || typeValue == SymbolEnums.Heading7 ||
                        typeValue == SymbolEnums.Heading8 || typeValue == SymbolEnums.Heading9)
            {
                var headingType = GetHeadingNumber(prefix.ToLower());

                reqIDBook = GetBookMark(typeValue.ToString(), paragraph.Content.ToString());
                // The symbol name is both the bookmark prefix and the record type, e.g. a Heading3
                // paragraph yields "Heading3-<guid>" with type Heading3.
                tokenMetaInfoObject = new TokenMetaInfoParameters(((BookmarkStart)reqIDBook[0]).Name, typeValue, paragraph.Content.ToString());
                paragraph.Inlines.Insert(0, reqIDBook[0]);
                paragraph.Inlines.Insert(paragraph.Inlines.Count, reqIDBook[1]);
            }
            else if (typeValue == SymbolEnums.Unhandled)
            {
                // The plain Token gets empty text here, while the returned parameters still carry
                // the full paragraph content.
                reqIDBook = GetBookMark(typeValue.ToString(), "");
                paragraph.Inlines.Insert(0, reqIDBook[0]);
                paragraph.Inlines.Insert(paragraph.Inlines.Count, reqIDBook[1]);

                tokenMetaInfoObject = new TokenMetaInfoParameters(((BookmarkStart)reqIDBook[0]).Name, SymbolEnums.Unhandled, paragraph.Content.ToString());
            }

            DebugLogger.LogStart("TokensFactory", "ParagraphMapping");
            return tokenMetaInfoObject;
        }

        /// <summary>
        /// Builds a start/end pair that share one name, prefix + "-" + a new GUID, created in
        /// documentGem, which must already be set. When createToken is false no plain Token is
        /// added, which lets TableMapping record the cell through the typed AddToken instead.
        /// </summary>
        private Inline[] GetBookMark(string prefix, string textValue, bool createToken = true)
        {
            var inlineObj = new Inline[2];
            var guid = Guid.NewGuid().ToString();
            Inline bookmarkStart = new BookmarkStart(documentGem, prefix + "-" + guid);
            Inline bookmarkEnd = new BookmarkEnd(documentGem, prefix + "-" + guid);
            inlineObj[0] = bookmarkStart;
            inlineObj[1] = bookmarkEnd;

            if (createToken)
            {
                this.AddToken(prefix + "-" + guid, textValue);
            }

            return inlineObj;
        }

        /// <summary>
        /// Expects an already lowercased name and matches "headingN" with or without a space.
        /// Levels are tested from 1 to 9 and the first match wins. Example: "heading 3" fails the
        /// tests for 1 and 2 and returns Heading3, while "heading10" already matches the test for
        /// 1. Any other name gives UseContent.
        /// </summary>
        private SymbolEnums GetHeadingNumber(string styleName)
        {
            SymbolEnums symbolEnums = SymbolEnums.UseContent;
            if (styleName.Contains("heading1") || styleName.Contains("heading 1"))
            {
                symbolEnums = SymbolEnums.Heading1;
            }
            else if (styleName.Contains("heading2") || styleName.Contains("heading 2"))
            {
                symbolEnums = SymbolEnums.Heading2;
            }
            else if (styleName.Contains("heading3") || styleName.Contains("heading 3"))
            {
                symbolEnums = SymbolEnums.Heading3;
            }
            else if (styleName.Contains("heading4") || styleName.Contains("heading 4"))
            {
                symbolEnums = SymbolEnums.Heading4;
            }
            else if (styleName.Contains("heading5") || styleName.Contains("heading 5"))
            {
                symbolEnums = SymbolEnums.Heading5;
            }
            else if (styleName.Contains("heading6") || styleName.Contains("heading 6"))
            {
                symbolEnums = SymbolEnums.Heading6;
            }
            else if (styleName.Contains("heading7") || styleName.Contains("heading 7"))
            {
                symbolEnums = SymbolEnums.Heading7;
            }
            else if (styleName.Contains("heading8") || styleName.Contains("heading 8"))
            {
                symbolEnums = SymbolEnums.Heading8;
            }
            else if (styleName.Contains("heading9") || styleName.Contains("heading 9"))
            {
                symbolEnums = SymbolEnums.Heading9;
            }

            return symbolEnums;
        }


        /// <summary>
        /// Pads every cell with guard paragraphs, then records the table in order. The records are
        /// Table and MultilineStart, then for each row Row and RowStart, then for each cell Cell
        /// followed by the records of its own paragraphs and nested tables, then RowEnd.
        /// MultilineEnd follows the last row. Bookmark pairs go into the cells at the matching
        /// places. Nested tables recurse into the same collection, so their records sit inside the
        /// parent cell's records.
        /// </summary>
        private void TableMapping(Table table)
        {
            this.AddStartAndEndPragraph(table);
            // Total row count, compared with rowCount to detect the last row.
            var row = table.Rows.Count;
            var guid = Guid.NewGuid().ToString();
            var isFirst = true;
            var cellCount = 0;
            var rowCount = 0;
            string requirementRow;
            // The table start and end bookmark pairs share one GUID, so "stratTable-<guid>" and
            // "endTable-<guid>" can be paired. The endTable pair gets no record in
            // blockMetaInfoCollection.
            Inline tableStartBookmarkStart = new BookmarkStart(documentGem, "stratTable-" + guid);
            Inline tableStartBookmarkEnd = new BookmarkEnd(documentGem, "stratTable-" + guid);
            TokenMetaInfoParameters tokenMetaInfoObject = null;
            Inline tableEndBookmarkStart = new BookmarkStart(documentGem, "endTable-" + guid);
            Inline tableEndBookmarkEnd = new BookmarkEnd(documentGem, "endTable-" + guid);

            this.AddToken("stratTable-" + guid, "");

            // A single bare GUID shared by the MultilineStart and MultilineEnd records so they can
            // be paired; no bookmark carries this id.
            requirementRow = Guid.NewGuid().ToString();
            foreach (var tableRow in table.Rows)
            {
                rowCount++;
                if (isFirst)
                {
                    // Only in the first row. Both table-start inlines are inserted at index 0 of
                    // the first cell's guard paragraph, so the one inserted second ends up first.
                    isFirst = false;
                    ((Paragraph)tableRow.Cells[0].Blocks[0]).Inlines.Insert(0, tableStartBookmarkStart);
                    ((Paragraph)tableRow.Cells[0].Blocks[0]).Inlines.Insert(0, tableStartBookmarkEnd);

                    this.AddToken(((BookmarkStart)tableStartBookmarkStart).Name, SymbolEnums.Table, "");
                    this.AddToken(requirementRow, SymbolEnums.Information, InformationEnum.MultilineStart.ToString());
                }

                // Starts at -1 so that after the increment it is the zero-based cell index.
                var currentCellCount = -1;
                guid = Guid.NewGuid().ToString();
                // One id shared by this row's RowStart and RowEnd records.
                var requirementId = Guid.NewGuid().ToString();

                Inline rowStart = new BookmarkStart(documentGem, "row-start-" + guid);
                Inline rowStartEnd = new BookmarkEnd(documentGem, "row-start-" + guid);
                // The Row record's id is the row-start bookmark name, which is the anchor the
                // row-start XPath finds.
                this.AddToken(((BookmarkStart)rowStart).Name, SymbolEnums.Row, "");
                this.AddToken(requirementId, SymbolEnums.Information, InformationEnum.RowStart.ToString());

                Inline rowEnd = new BookmarkStart(documentGem, "row-end-" + guid);
                Inline rowEndEnd = new BookmarkEnd(documentGem, "row-end-" + guid);
                this.AddToken("row-start-" + guid, "");
                // Cell count of this row, used to spot its last cell and to reach that cell's last
                // block.
                cellCount = tableRow.Cells.Count;
                ((Paragraph)tableRow.Cells[0].Blocks[0]).Inlines.Insert(0, rowStart);
                ((Paragraph)tableRow.Cells[0].Blocks[0]).Inlines.Insert(0, rowStartEnd);
                foreach (var tableCellValue in tableRow.Cells)
                {
                    currentCellCount++;
                    // The cell bookmark is built without a plain Token; the typed record below
                    // stores the whole cell content instead.
                    var cellBook = this.GetBookMark("cell", ((Paragraph)tableCellValue.Blocks[0]).Inlines.ToString(), false);
                    this.AddToken(((BookmarkStart)cellBook[0]).Name, SymbolEnums.Cell, tableCellValue.Content.ToString());
                    // After AddStartAndEndPragraph every cell has at least two blocks, so the else
                    // branch runs. It places the cell start after the first inline already in the
                    // guard paragraph.
                    var tableCellValueCount = tableCellValue.Blocks.Count;
                    if (tableCellValueCount == 0)
                    {
                        ((Paragraph)tableCellValue.Blocks[0]).Inlines.Add(cellBook[0]);
                    }
                    else
                    {
                        ((Paragraph)tableCellValue.Blocks[0]).Inlines.Insert(1, cellBook[0]);
                    }

                    // Walks every block, guards included. Guard paragraphs are recognised by their
                    // System-Table-Cell bookmark names and skipped; other paragraphs are recorded
                    // in place, and nested tables recurse.
                    foreach (var block in tableCellValue.Blocks)
                    {
                        var isTableCell = false;
                        if (block is Paragraph)
                        {
                            foreach (var inLine in ((Paragraph)block).Inlines)
                            {
                                if (inLine is BookmarkStart)
                                {
                                    // Substring match, so any bookmark whose name contains
                                    // "System-Table-Cell" marks the paragraph as a guard.
                                    if (((BookmarkStart)inLine).Name.ToString().Contains("System-Table-Cell"))
                                    {
                                        isTableCell = true;
                                    }
                                }
                                else if (inLine is BookmarkEnd)
                                {
                                    if (((BookmarkEnd)inLine).Name.ToString().Contains("System-Table-Cell"))
                                    {
                                        isTableCell = true;
                                    }
                                }
                            }

                            if (isTableCell == false)
                            {
                                // This paragraph's record is added after the Cell record, so
                                // tokens keep the cell-then-content order.
                                tokenMetaInfoObject = this.ParagraphMapping((Paragraph)block);
                                if (tokenMetaInfoObject != null)
                                {
                                    this.InsertBlockMetaInfo(tokenMetaInfoObject);
                                }
                            }
                        }
                        else if (block is Table)
                        {
                            // The nested table gets its own guard paragraphs and its own table,
                            // row and cell records, placed within this cell's records.
                            this.TableMapping((Table)block);
                        }
                    }

                    ((Paragraph)tableCellValue.Blocks[tableCellValueCount - 1]).Inlines.Insert(((Paragraph)tableCellValue.Blocks[tableCellValueCount - 1]).Inlines.Count - 1, cellBook[1]);
                    // The cell end bookmark was inserted just before the last inline of the cell's
                    // last block. On the last cell of the row, the row-end pair is appended after
                    // all inlines. Example: with 3 cells, the index reaches 2, and 2 + 1 == 3.
                    if (currentCellCount + 1 == cellCount)
                    {
                        ((Paragraph)tableRow.Cells[cellCount - 1].Blocks[(tableRow.Cells[cellCount - 1].Blocks.Count - 1)]).Inlines.Insert(((Paragraph)tableRow.Cells[cellCount - 1].Blocks[(tableRow.Cells[cellCount - 1].Blocks.Count - 1)]).Inlines.Count, rowEnd);
                        ((Paragraph)tableRow.Cells[cellCount - 1].Blocks[(tableRow.Cells[cellCount - 1].Blocks.Count - 1)]).Inlines.Insert(((Paragraph)tableRow.Cells[cellCount - 1].Blocks[(tableRow.Cells[cellCount - 1].Blocks.Count - 1)]).Inlines.Count, rowEndEnd);
                    }
                }

                // Closes the row with the same requirementId used for RowStart.
                this.AddToken(requirementId, SymbolEnums.Information, InformationEnum.RowEnd.ToString());
                // On the last row, MultilineEnd is recorded and the table-end pair is appended at
                // the very end of the last cell, after the row-end pair.
                if (row == rowCount)
                {
                    this.AddToken(requirementRow, SymbolEnums.Information, InformationEnum.MultilineEnd.ToString());
                    ((Paragraph)tableRow.Cells[cellCount - 1].Blocks[(tableRow.Cells[cellCount - 1].Blocks.Count - 1)]).Inlines.Insert(((Paragraph)tableRow.Cells[cellCount - 1].Blocks[(tableRow.Cells[cellCount - 1].Blocks.Count - 1)]).Inlines.Count, tableEndBookmarkStart);
                    ((Paragraph)tableRow.Cells[cellCount - 1].Blocks[(tableRow.Cells[cellCount - 1].Blocks.Count - 1)]).Inlines.Insert(((Paragraph)tableRow.Cells[cellCount - 1].Blocks[(tableRow.Cells[cellCount - 1].Blocks.Count - 1)]).Inlines.Count, tableEndBookmarkEnd);
                }
            }
        }

        /// <summary>
        /// Gives every cell a new paragraph at the front and one at the back, each holding two
        /// bookmarks named "System-Table-Cell" plus one GUID per cell. TableMapping relies on this:
        /// Blocks[0] and the last block are then always paragraphs it can cast, and the names let
        /// it skip these paragraphs when recording content.
        /// </summary>
        private void AddStartAndEndPragraph(Table table)
        {
            foreach (TableRow tableRow in table.Rows)
            {
                foreach (TableCell tableCell in tableRow.Cells)
                {
                    Paragraph paragraphStart = new Paragraph(documentGem);
                    Paragraph paragraphEnd = new Paragraph(documentGem);
                    // Block count taken before any insert; it decides whether the cell was empty.
                    var blockCount = tableCell.Blocks.Count;
                    var guid = Guid.NewGuid().ToString();
                    Inline tableCellBookmarkStart = new BookmarkStart(documentGem, "System-Table-Cell" + guid);
                    Inline tableCellBookmarkEnd = new BookmarkStart(documentGem, "System-Table-Cell" + guid);
                    Inline tableCellBookmarkStart1 = new BookmarkStart(documentGem, "System-Table-Cell" + guid);
                    Inline tableCellBookmarkEnd1 = new BookmarkStart(documentGem, "System-Table-Cell" + guid);
                    // An empty cell ends up with exactly two blocks, the start guard and the end
                    // guard.
                    if (blockCount == 0)
                    {
                        tableCell.Blocks.Add(paragraphStart);
                        tableCell.Blocks.Add(paragraphEnd);

                        if (((Paragraph)tableCell.Blocks[0]).Inlines.Count == 0)
                        {
                            ((Paragraph)tableCell.Blocks[0]).Inlines.Add(tableCellBookmarkStart);
                            ((Paragraph)tableCell.Blocks[0]).Inlines.Insert(0, tableCellBookmarkEnd);
                        }
                        else
                        {
                            ((Paragraph)tableCell.Blocks[0]).Inlines.Insert(0, tableCellBookmarkStart);
                            ((Paragraph)tableCell.Blocks[0]).Inlines.Insert(0, tableCellBookmarkEnd);
                        }

                        if (((Paragraph)tableCell.Blocks[1]).Inlines.Count == 0)
                        {
                            ((Paragraph)tableCell.Blocks[1]).Inlines.Add(tableCellBookmarkStart1);
                            ((Paragraph)tableCell.Blocks[1]).Inlines.Insert(0, tableCellBookmarkEnd1);
                        }
                        else
                        {
                            ((Paragraph)tableCell.Blocks[1]).Inlines.Insert(0, tableCellBookmarkStart1);
                            ((Paragraph)tableCell.Blocks[1]).Inlines.Insert(0, tableCellBookmarkEnd);
                        }
                    }
                    else
                    {
                        // Inserting at 0 and then at Count (read after the first insert) surrounds
                        // the original blocks. Example: one original block becomes three, with the
                        // original at index 1.
                        tableCell.Blocks.Insert(0, paragraphStart);
                        tableCell.Blocks.Insert(tableCell.Blocks.Count, paragraphEnd);

                        if (((Paragraph)tableCell.Blocks[0]).Inlines.Count == 0)
                        {
                            ((Paragraph)tableCell.Blocks[0]).Inlines.Add(tableCellBookmarkStart);
                            ((Paragraph)tableCell.Blocks[0]).Inlines.Insert(0, tableCellBookmarkEnd);
                        }
                        else
                        {
                            ((Paragraph)tableCell.Blocks[0]).Inlines.Insert(0, tableCellBookmarkStart);
                            ((Paragraph)tableCell.Blocks[0]).Inlines.Insert(0, tableCellBookmarkEnd);
                        }

                        // The last block is the end guard that was just inserted.
                        if (((Paragraph)tableCell.Blocks[tableCell.Blocks.Count - 1]).Inlines.Count == 0)
                        {
                            ((Paragraph)tableCell.Blocks[tableCell.Blocks.Count - 1]).Inlines.Add(tableCellBookmarkStart1);
                            ((Paragraph)tableCell.Blocks[tableCell.Blocks.Count - 1]).Inlines.Insert(0, tableCellBookmarkEnd1);
                        }
                        else
                        {
                            ((Paragraph)tableCell.Blocks[tableCell.Blocks.Count - 1]).Inlines.Insert(0, tableCellBookmarkStart1);
                            ((Paragraph)tableCell.Blocks[tableCell.Blocks.Count - 1]).Inlines.Insert(0, tableCellBookmarkEnd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a plain Token to the tokens list. This list is separate from
        /// blockMetaInfoCollection, which is the one GenerateTokenCollection reads.
        /// </summary>
        private void AddToken(string id, string textValue)
        {
            var token = new Token
            {
                Id = id,
                TextValue = textValue
            };
            this.tokens.Add(token);
        }

        /// <summary>
        /// Turns each BlockMetaInfo into the token class for its type, passing the parsed document
        /// so each token can be built against the HTML. Output order follows
        /// blockMetaInfoCollection.
        /// </summary>
        private List<IToken> GenerateTokenCollection(string completeHtmlWithIds)
        {
            DebugLogger.LogStart("TokensFactory", "GenerateTokenCollection");
            var tokensCollection = new List<IToken>();
            IToken currentToken = null;
            try
            {
                var doc = new XmlDocument();
                // XmlDocument has no HTML entity table, so "&nbsp;" would fail to parse. "&#160;"
                // is the numeric form of the same character. Any other HTML-only construct in the
                // output still makes LoadXml throw, and that exception is rethrown to
                // GenerateTokens.
                doc.LoadXml(completeHtmlWithIds.Replace("&nbsp;", "&#160;"));

                foreach (var token in this.blockMetaInfoCollection)
                {
                    // Removes only exact Environment.NewLine sequences; any other line-break form
                    // stays in the value.
                    var value = token.Value.Replace(System.Environment.NewLine, string.Empty);

                    switch (token.Type)
                    {
                        case SymbolEnums.Paragraph:
                            currentToken = new ParagraphToken(token.Id, value, doc);
                            break;
                        case SymbolEnums.Heading1:
                            currentToken = new Heading1Token(token.Id, value, doc);
                            break;
                        case SymbolEnums.Heading2:
                            currentToken = new Heading2Token(token.Id, value, doc);
                            break;
                        case SymbolEnums.Heading3:
                            currentToken = new Heading3Token(token.Id, value, doc);
                            break;
                        case SymbolEnums.Heading4:
                            currentToken = new Heading4Token(token.Id, value, doc);
                            break;
                        case SymbolEnums.Heading5:
                            currentToken = new Heading5Token(token.Id, value, doc);
                            break;
                        case SymbolEnums.Heading6:
                            currentToken = new Heading6Token(token.Id, value, doc);
                            break;
                        case SymbolEnums.Heading7:
                            currentToken = new Heading7Token(token.Id, value, doc);
                            break;
                        case SymbolEnums.Heading8:
                            currentToken = new Heading8Token(token.Id, value, doc);
                            break;
                        case SymbolEnums.Heading9:
                            currentToken = new Heading9Token(token.Id, value, doc);
                            break;
                        case SymbolEnums.Table:
                            currentToken = new TableToken(token.Id, value, doc);
                            break;
                        case SymbolEnums.Row:
                            currentToken = new RowToken(token.Id, value, doc);
                            break;
                        case SymbolEnums.Cell:
                            currentToken = new CellToken(token.Id, value, doc);
                            break;
                        case SymbolEnums.Unhandled:
                            currentToken = new UnhandledToken(token.Id, value, doc);
                            break;
                        case SymbolEnums.Information:
                            currentToken = new InformationToken(token.Id, value, doc);
                            break;
                        case SymbolEnums.Headings:
                            break;
                    }

                    if (currentToken != null)
                    {
                        tokensCollection.Add(currentToken);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            DebugLogger.LogEnd("TokensFactory", "GenerateTokenCollection");
            return tokensCollection;
        }

        /// <summary>
        /// Loads the model, marks every block of the first section, then saves it as one HTML
        /// string. The marking must happen before Save, because the bookmarks become the anchors
        /// the XPath constants look for. A failed load returns its Error result with the exception.
        /// Any other exception returns Error with only the message.
        /// </summary>
        private OperationResult ConvertStreamIntoHtml()
        {
            DebugLogger.LogEnd("TokensFactory", "ConvertStreamIntoHtml");
            // Replaced with a Success result holding the HTML once the save completes.
            var operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // A failed load is returned unchanged, with its exception, so GenerateTokens can
                // report it as Failed.
                var loadResult = this.ConvertStreamIntoDocumnetModel();
                if (loadResult.OperationStatus != OperationStatusTypes.Success)
                {
                    return loadResult;
                }

                // Must come before the mapping loop, because GetBookMark, TableMapping and
                // AddStartAndEndPragraph create their nodes in documentGem.
                this.documentGem = this.mDocumentModel;

                // Count is taken once. The mapping adds inlines and cell blocks but no top-level
                // blocks, so it stays valid. Only the first section is walked, and blocks in other
                // sections get no bookmarks or records.
                var count = this.documentGem.Sections[0].Blocks.Count;
                TokenMetaInfoParameters tokenMetaInfoObject = null;

                for (var i = 0; i < count; i++)
                {
                    if (this.documentGem.Sections[0].Blocks[i] is Paragraph)
                    {
                        tokenMetaInfoObject = this.ParagraphMapping((Paragraph)this.documentGem.Sections[0].Blocks[i]);
                        if (tokenMetaInfoObject != null)
                        {
                            this.InsertBlockMetaInfo(tokenMetaInfoObject);
                        }
                    }
                    else if (this.documentGem.Sections[0].Blocks[i] is Table)
                    {
                        this.TableMapping((Table)this.documentGem.Sections[0].Blocks[i]);
                    }
                }

                // Embedding images keeps the whole output in one string with no separate image
                // files.
                var saveOptions = new HtmlSaveOptions { EmbedImages = true };

                saveOptions.UseSemanticElements = true;

                var streamContext = new MemoryStream();
                this.documentGem.Save(streamContext, saveOptions);
                // Rewinds the stream after Save so the reader starts at the first byte of the
                // HTML.
                streamContext.Position = 0;

                var sr = new StreamReader(streamContext);
                var data = sr.ReadToEnd();

                operationResult = new OperationResult(OperationStatusTypes.Success, data);
            }
            catch (Exception ex)
            {
                return new OperationResult(OperationStatusTypes.Failed, ex.Message);
            }

            DebugLogger.LogEnd("TokensFactory", "ConvertStreamIntoHtml");
            return operationResult;
        }

        /// <summary>
        /// DocumentModel.Load with DocxDefault reads the stream as DOCX. The three style helpers
        /// run after it because they resolve styles from mDocumentModel.
        /// </summary>
        private OperationResult ConvertStreamIntoDocumnetModel()
        {
            var operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                this.mDocumentModel = DocumentModel.Load(this.mWordDocument, LoadOptions.DocxDefault);

                this.GenratestyleTemplateTypeCollection();
                this.GenrateUnhandledStyleTemplateTypeCollection();
                this.GenrateSymbolDictionary();

                operationResult = new OperationResult(OperationStatusTypes.Success);
            }
            catch (Exception exception)
            {
                return new OperationResult(OperationStatusTypes.Failed, null, exception);
            }

            return operationResult;
        }

        /// <summary>
        /// The single place where a record is appended, and the source of the order
        /// GenerateTokenCollection later follows.
        /// </summary>
        private void InsertBlockMetaInfo(TokenMetaInfoParameters tokenMetaInfoParameters)
        {
            var blockMetaInfo = new BlockMetaInfo
            {
                Id = tokenMetaInfoParameters.Id,
                Type = tokenMetaInfoParameters.Type,
                Value = tokenMetaInfoParameters.Value
            };

            this.blockMetaInfoCollection.Add(blockMetaInfo);
        }

        /// <summary>
        /// StyleCollection.GetOrAdd returns the document's built-in style for each template type,
        /// so the later reference comparisons with paragraph styles use the same objects.
        /// </summary>
        private OperationResult GenratestyleTemplateTypeCollection()
        {
            try
            {
                this.styleTemplateTypeCollection.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.Heading1));
                this.styleTemplateTypeCollection.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.Heading2));
                this.styleTemplateTypeCollection.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.Heading3));
                this.styleTemplateTypeCollection.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.Heading4));
                this.styleTemplateTypeCollection.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.Heading5));
                this.styleTemplateTypeCollection.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.Heading6));
                this.styleTemplateTypeCollection.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.Heading7));
                this.styleTemplateTypeCollection.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.Heading8));
                this.styleTemplateTypeCollection.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.Heading9));
                this.styleTemplateTypeCollection.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.Normal));
            }
            catch (Exception exception)
            {
                return new OperationResult(OperationStatusTypes.Failed, exception);
            }

            return new OperationResult(OperationStatusTypes.Success);
        }

        private OperationResult GenrateUnhandledStyleTemplateTypeCollection()
        {
            try
            {
                this.unhandledStyleTemplateTypeCollection.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.ListParagraph));
            }
            catch (Exception exception)
            {
                return new OperationResult(OperationStatusTypes.Failed, exception);
            }

            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Maps Heading1 to Heading9 to their symbols, Normal to Paragraph and ListParagraph to
        /// Unhandled. Dictionary.Add throws on a repeated key; the catch then stops all remaining
        /// additions and returns Failed.
        /// </summary>
        private OperationResult GenrateSymbolDictionary()
        {
            try
            {
                this.symbolDictionary.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.Heading1), SymbolEnums.Heading1);
                this.symbolDictionary.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.Heading2), SymbolEnums.Heading2);
                this.symbolDictionary.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.Heading3), SymbolEnums.Heading3);
                this.symbolDictionary.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.Heading4), SymbolEnums.Heading4);
                this.symbolDictionary.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.Heading5), SymbolEnums.Heading5);
                this.symbolDictionary.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.Heading6), SymbolEnums.Heading6);
                this.symbolDictionary.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.Heading7), SymbolEnums.Heading7);
                this.symbolDictionary.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.Heading8), SymbolEnums.Heading8);
                this.symbolDictionary.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.Heading9), SymbolEnums.Heading9);
                this.symbolDictionary.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.Normal), SymbolEnums.Paragraph);
                this.symbolDictionary.Add(this.mDocumentModel.Styles.GetOrAdd(StyleTemplateType.ListParagraph), SymbolEnums.Unhandled);
            }
            catch (Exception exception)
            {
                return new OperationResult(OperationStatusTypes.Failed, exception);
            }

            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for a style that is not a key. GetStyleType
        /// catches that and returns Unhandled.
        /// </summary>
        private SymbolEnums GetSymbolEnum(GemBox.Document.Style style)
        {
            return this.symbolDictionary[style];
        }

        /// <summary>
        /// Resolves a style to a symbol. It first looks for a reference match among the heading and
        /// Normal styles, then among the list styles, and otherwise follows BaseStyle recursively.
        /// Example: a custom style based on Heading 2 resolves to Heading2. A style chain with no
        /// match, or any exception, gives Unhandled.
        /// </summary>
        private SymbolEnums GetStyleType(GemBox.Document.Style style)
        {
            var symbolEnums = SymbolEnums.Unhandled;
            try
            {
                foreach (var mData in this.styleTemplateTypeCollection)
                {
                    if (mData == style)
                    {
                        return this.GetSymbolEnum(style);
                    }
                }

                foreach (var mData in this.unhandledStyleTemplateTypeCollection)
                {
                    if (mData == style)
                    {
                        return SymbolEnums.Unhandled;
                    }
                }

                if (style.BaseStyle != null)
                {
                    symbolEnums = this.GetStyleType(style.BaseStyle);
                }
                else
                {
                    symbolEnums = SymbolEnums.Unhandled;
                }
            }
            catch (Exception)
            {
            }

            return symbolEnums;
        }

        /// <summary>
        /// List paragraphs keep only heading symbols, and any paragraph holding a Picture is
        /// Unhandled; otherwise the symbol comes from the paragraph style. Example: a bulleted item
        /// in Normal style resolves to Paragraph, which fails the "Heading" check and becomes
        /// Unhandled.
        /// </summary>
        private SymbolEnums GetSymbol(Paragraph paragraph)
        {
            DebugLogger.LogStart("TokensFactory", "GetSymbol");
            var symbolEnum = SymbolEnums.Unhandled;
            try
            {
                if (paragraph.ListFormat.IsList)
                {
                    symbolEnum = this.GetStyleType(paragraph.ParagraphFormat.Style);
                    // Tests the enum member name, so any member whose name contains "Heading"
                    // passes.
                    if (symbolEnum.ToString().Contains("Heading"))
                    {
                        return symbolEnum;
                    }

                    symbolEnum = SymbolEnums.Unhandled;
                    return symbolEnum;
                }

                // A single Picture anywhere among the inlines makes the whole paragraph Unhandled.
                foreach (var mInline in paragraph.Inlines)
                {
                    if (mInline is Picture)
                    {
                        symbolEnum = SymbolEnums.Unhandled;
                        return symbolEnum;
                    }
                }

                symbolEnum = this.GetStyleType(paragraph.ParagraphFormat.Style);
            }
            catch (Exception exception)
            {
                // An exception is logged and the method returns the symbol held at that point,
                // Unhandled unless GetStyleType has already assigned one.
                DebugLogger.LogDebug(exception);
            }

            DebugLogger.LogEnd("TokensFactory", "GetSymbol");
            return symbolEnum;
        }
        

        /// <summary>
        /// Adds a typed record to blockMetaInfoCollection, so it becomes a token later, unlike the
        /// two-argument overload. An empty or null id is replaced with a new GUID, and any
        /// exception is logged and rethrown.
        /// </summary>
        private void AddToken(string id, SymbolEnums symbolToken, string value)
        {
            DebugLogger.LogEnd("TokensFactory", "AddToken");
            try
            {
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString();
                }

                var tokenMetaInfo = new TokenMetaInfoParameters(id, symbolToken, value);
                this.InsertBlockMetaInfo(tokenMetaInfo);
            }
            catch (Exception e)
            {
                DebugLogger.LogDebug(e);
                throw;
            }

            DebugLogger.LogEnd("TokensFactory", "AddToken");
        }
        #endregion
    }
}
