/*
 * Post-processes Aspose Words documents and turns HTML into Word files. UpdateDocumentProperties1
 * works through each body's tables one nesting level at a time. For each table it applies row and
 * width settings through AdjustTableProperties and rebuilds a neighbouring caption as a numbered
 * "Table" SEQ field. It then adds numbered "Figure" captions for shapes that have alternative text
 * and shrinks oversized shapes. ApplyBodyTextAndNumberListStyle restyles body and bullet
 * paragraphs in two passes. The GenerateDocumentFromHtml overloads load HTML with Aspose or
 * GemBox, run the property update and, in one overload, save the result to the temp folder and
 * read it back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Layout;
using Aspose.Words.Loading;
using Aspose.Words.Properties;
using Aspose.Words.Tables;

using HtmlAgilityPack;

using torneTo.Web.Common;
using torneTo.Web.Persistence;
using System.Configuration;
using SharpToken;

namespace torneTo.BAL
{
    public static partial class BalCommonUtility
    {        
        /// <summary>
        /// Changes templateDocument in place and returns nothing. Any exception is logged and
        /// swallowed, so a failure partway leaves the document partly changed. DocumentBuilder, the
        /// layout objects and field updates all act on this same document.
        /// </summary>
        public static void UpdateDocumentProperties1(Document templateDocument, IPersistenceServer mPersistenceServer, bool isDifferenceReport = false)
        {
            DebugLogger.LogDebug("BalCommonUtility.UpdateDocumentProperties() : Start");

            try
            {
                var isCaption = false;
                var isCaptionPresent = false;
                var foundTopStart = false;
                var foundBottomStart = false;

                string captionText = null;

                // Without a first section or its PageSetup there are no page sizes to measure
                // against, so the method ends before touching anything.
                if (templateDocument.FirstSection == null || templateDocument.FirstSection.PageSetup == null)
                {
                    DebugLogger.LogDebug("BalCommonUtility.UpdateDocumentProperties() : End");
                    return;
                }

                // Despite its name, topMargin holds the full page height of the first section; it
                // is only used later as the height limit for shapes outside tables.
                double topMargin = templateDocument.FirstSection.PageSetup.PageHeight;
                double pageWidth = templateDocument.FirstSection.PageSetup.PageWidth;
                double rightMargin = templateDocument.FirstSection.PageSetup.RightMargin;
                double leftMargin = templateDocument.FirstSection.PageSetup.LeftMargin;
                // pageWidth becomes the usable text width, for example 612 - (72 + 72) = 468
                // points, and is the width limit for tables and shapes.
                pageWidth -= rightMargin + leftMargin;

                var docBuilder = new DocumentBuilder(templateDocument);

                // The deep search returns the Body of every section, so each section's tables are
                // processed.
                var docBodies = templateDocument.GetChildNodes(NodeType.Body, true);
                if (docBodies == null || docBodies.Count <= 0)
                {
                    DebugLogger.LogDebug("Body not found");
                }
                else
                {
                    foreach (Body body in docBodies)
                    {
                        if (body == null)
                        {
                            DebugLogger.LogDebug("Body is null");
                            continue;
                        }

                        // The non-deep search returns only tables placed directly in the body;
                        // nested tables are reached level by level through GetChildTables.
                        var bodyTables = body.GetChildNodes(NodeType.Table, false);
                        if (bodyTables == null || bodyTables.Count <= 0)
                        {
                            DebugLogger.LogDebug("Body Tables not found");
                            continue;
                        }

                        var tableList = new List<Table>();
                        tableList = bodyTables.Where(table => table != null).Select(table => table as Table).ToList();
                        var tableLevel = 1;
                        // Breadth-first walk over nesting depth: level 1 is the body's own tables,
                        // level 2 the tables directly inside their cells, and so on, until a level
                        // yields no child tables.
                        while (tableList.Count > 0)
                        {
                            DebugLogger.LogDebug("Table Level: " + tableLevel);

                            // These layout objects are built once per level and shared by every
                            // table in it; AdjustTableProperties uses them to measure where a
                            // table's first row is laid out.
                            var tableLayoutCollector = new LayoutCollector(templateDocument);
                            var tableEnumerator = new LayoutEnumerator(templateDocument);
                            var nextTablesList = new List<Table>();

                            foreach (Table table in tableList)
                            {
                                // The caption flags are per-table state and are reset before each
                                // table is examined.
                                isCaption = false;
                                isCaptionPresent = false;
                                foundTopStart = false;
                                AdjustTableProperties(templateDocument, table, tableLayoutCollector, tableEnumerator, pageWidth, mPersistenceServer, isDifferenceReport);
                                // Child tables are collected before any caption work, so the
                                // continue further down cannot drop them from the next level.
                                nextTablesList.AddRange(GetChildTables(table));
                                isCaption = false;

                                //check for above caption
                                Paragraph tableSiblingCaptionParagraph = null;
                                // First looks for a caption in the paragraph directly above the
                                // table. IsCaptoinParagraph accepting it sets foundTopStart.
                                // Otherwise a first field whose displayed result is "caption" (any
                                // case) sets only isCaption.
                                if (table.PreviousSibling as Paragraph != null)
                                {
                                    tableSiblingCaptionParagraph = table.PreviousSibling as Paragraph;
                                    if (!(IsCaptoinParagraph(tableSiblingCaptionParagraph, false)))
                                    {
                                        // A match through this field check alone leaves
                                        // isCaptionPresent false, so the final else branch below
                                        // rewrites this same sibling paragraph.
                                        if (tableSiblingCaptionParagraph.Range.Fields != null && tableSiblingCaptionParagraph.Range.Fields.Count > 0 && tableSiblingCaptionParagraph.Range.Fields[0].DisplayResult.ToLower() == "caption")
                                        {
                                            isCaption = true;
                                        }
                                    }
                                    else
                                    {
                                        isCaption = true;
                                        isCaptionPresent = true;
                                        foundTopStart = true;
                                    }
                                }

                                //check for below caption
                                if (!isCaption && table.NextSibling as Paragraph != null)
                                {
                                    // The paragraph below is checked only when no caption was
                                    // found above. Here the second argument to IsCaptoinParagraph
                                    // is true, and a match sets foundBottomStart.
                                    tableSiblingCaptionParagraph = table.NextSibling as Paragraph;
                                    if (!(IsCaptoinParagraph(tableSiblingCaptionParagraph, true)))
                                    {
                                        if (tableSiblingCaptionParagraph.Range.Fields != null && tableSiblingCaptionParagraph.Range.Fields.Count > 0 && tableSiblingCaptionParagraph.Range.Fields[0].DisplayResult.ToLower() == "caption")
                                        {
                                            isCaption = true;
                                        }
                                    }
                                    else
                                    {
                                        isCaption = true;
                                        isCaptionPresent = true;
                                        foundBottomStart = true;
                                    }
                                }

                                // Captions are rewritten only when a sibling paragraph was found
                                // and has at least one run, because its first run supplies the
                                // text and font.
                                if (isCaption && tableSiblingCaptionParagraph != null && tableSiblingCaptionParagraph.Runs != null && tableSiblingCaptionParagraph.Runs.Count > 0)
                                {
                                    // For a caption found above the table, the paragraph rewritten
                                    // is the one two places above it, not the adjacent sibling.
                                    if ((isCaptionPresent && foundTopStart))
                                    {
                                        // This requires the paragraph two above the table to be a
                                        // Paragraph with at least one run. Otherwise the caption
                                        // of this table is left as it is.
                                        if (!(tableSiblingCaptionParagraph.PreviousSibling is Paragraph previousParagraph) || previousParagraph.Runs.Count == 0)
                                            continue;
                                        // Only the first run's text is kept, so a caption split
                                        // across several runs keeps just its first piece.
                                        captionText = previousParagraph.Runs[0].Text;
                                        // The paragraph is rebuilt only if its range holds fields.
                                        // Its first run's font is saved, then fields and runs are
                                        // cleared and the builder moves in to write the new
                                        // caption.
                                        if (tableSiblingCaptionParagraph.PreviousSibling.Range != null && tableSiblingCaptionParagraph.PreviousSibling.Range.Fields != null && tableSiblingCaptionParagraph.PreviousSibling.Range.Fields.Count > 0)
                                        {
                                            var tempFont = (tableSiblingCaptionParagraph.PreviousSibling as Paragraph).Runs[0].Font;
                                            tableSiblingCaptionParagraph.PreviousSibling.Range.Fields.Clear();
                                            (tableSiblingCaptionParagraph.PreviousSibling as Paragraph).Runs.Clear();
                                            docBuilder.MoveTo(tableSiblingCaptionParagraph.PreviousSibling);

                                            SetCaptionFont(tempFont, docBuilder);

                                            // The paragraph then reads "Table " + a SEQ Table
                                            // field + ": " + the saved text. For a first run
                                            // "Results" this shows as "Table 3: Results" once
                                            // fields are updated.
                                            docBuilder.Write("Table ");
                                            docBuilder.InsertField("SEQ Table \\* ARABIC", "");
                                            docBuilder.Write(": " + captionText);
                                        }
                                    }
                                    else if (isCaptionPresent && foundBottomStart)
                                    {
                                        // Caption found below the table: the adjacent next
                                        // paragraph is rebuilt in place, using the same steps as
                                        // the case above.
                                        captionText = tableSiblingCaptionParagraph.Runs[0].Text;
                                        if (tableSiblingCaptionParagraph.Range != null && tableSiblingCaptionParagraph.Range.Fields != null && tableSiblingCaptionParagraph.Range.Fields.Count > 0)
                                        {
                                            var tempFont = tableSiblingCaptionParagraph.Runs[0].Font;
                                            tableSiblingCaptionParagraph.Range.Fields.Clear();
                                            tableSiblingCaptionParagraph.Runs.Clear();
                                            docBuilder.MoveTo(tableSiblingCaptionParagraph);

                                            SetCaptionFont(tempFont, docBuilder);

                                            docBuilder.Write("Table ");
                                            docBuilder.InsertField("SEQ Table \\* ARABIC", "");
                                            docBuilder.Write(": " + captionText);
                                        }
                                    }
                                    else
                                    {
                                        // Caption found only through the "caption" field check:
                                        // the adjacent sibling paragraph is rebuilt in place.
                                        captionText = tableSiblingCaptionParagraph.Runs[0].Text;
                                        if (tableSiblingCaptionParagraph.Range != null && tableSiblingCaptionParagraph.Range.Fields != null && tableSiblingCaptionParagraph.Range.Fields.Count > 0)
                                        {
                                            var tempFont = tableSiblingCaptionParagraph.Runs[0].Font;
                                            tableSiblingCaptionParagraph.Range.Fields.Clear();
                                            tableSiblingCaptionParagraph.Runs.Clear();
                                            docBuilder.MoveTo(tableSiblingCaptionParagraph);

                                            SetCaptionFont(tempFont, docBuilder);

                                            docBuilder.Write("Table ");
                                            docBuilder.InsertField("SEQ Table \\* ARABIC", "");
                                            docBuilder.Write(": " + captionText);
                                        }
                                    }
                                }
                            }

                            // Refreshing fields after each level renumbers the SEQ Table fields
                            // inserted so far in document order.
                            templateDocument.UpdateFields();

                            // The tables gathered from this level's cells become the next level;
                            // an empty list ends the loop.
                            tableList = nextTablesList;
                            tableLevel++;
                        }
                    }
                }

                DebugLogger.LogDebug("Adjusting Shapes");
                LayoutCollector collector = new LayoutCollector(templateDocument);
                LayoutEnumerator enumerator = new LayoutEnumerator(templateDocument);

                // Every shape in the document is visited, including shapes in tables, and each one
                // is resized whether or not it gets a caption.
                var shapes = templateDocument.GetChildNodes(NodeType.Shape, true);
                foreach (Shape shape in shapes)
                {
                    // Alternative text is the caption source; a shape without it gets no figure
                    // caption but is still resized below.
                    if (string.IsNullOrEmpty(shape.AlternativeText))
                    {
                        DebugLogger.LogInfo("Caption does not exist for image");
                    }
                    else
                    {
                        // Shapes in a header or footer are skipped entirely, so they get neither a
                        // caption nor resizing.
                        var para = shape.GetAncestor(NodeType.Paragraph) as Paragraph;

                        if (para.ParentStory is HeaderFooter)
                            continue;

                        if (para != null && para.NodeType == NodeType.Paragraph)
                        {
                            // If the paragraph after the shape's parent already starts with a run
                            // whose text equals the alt text, that run's font is kept and the
                            // paragraph's runs are cleared, so the caption text is not left there
                            // twice.
                            Paragraph siblingPara = shape.ParentNode.NextSibling as Paragraph;
                            Font bottomFont = null;
                            if (siblingPara != null && siblingPara.NodeType == NodeType.Paragraph && siblingPara.Runs.Count > 0 && siblingPara.Runs[0].Text == shape.AlternativeText)
                            {
                                bottomFont = siblingPara.Runs[0].Font;
                                siblingPara.Runs.Clear();
                            }

                            // A paragraph break is inserted at the builder position in the shape's
                            // own paragraph, and the caption is then written at the builder's new
                            // position.
                            docBuilder.MoveTo(para);
                            docBuilder.InsertParagraph();

                            // Assigning to docBuilder.Font changes the builder's current
                            // formatting. The copied font therefore applies to the caption text
                            // written next and stays on the builder for later writes.
                            Font font = docBuilder.Font;
                            if (bottomFont != null)
                            {
                                font.Name = bottomFont.Name;
                                font.Bold = bottomFont.Bold;
                                font.Italic = bottomFont.Italic;
                                font.Size = bottomFont.Size;
                                font.Style = bottomFont.Style;
                                font.Color = bottomFont.Color;
                                font.HighlightColor = bottomFont.HighlightColor;
                                font.StrikeThrough = bottomFont.StrikeThrough;
                                font.Underline = bottomFont.Underline;
                                font.UnderlineColor = bottomFont.UnderlineColor;
                            }
                            // The result is "Figure " + a SEQ Figure field + ": " + alt text, for
                            // example "Figure 2: Sales chart" after the update below.
                            docBuilder.Write("Figure ");
                            docBuilder.InsertField("SEQ Figure \\* ARABIC", "");
                            docBuilder.Write(": " + shape.AlternativeText);

                            // Fields are updated after each figure caption, so the SEQ Figure
                            // numbers follow document order.
                            templateDocument.UpdateFields();
                        }
                        else
                            DebugLogger.LogInfo("para is null");
                    }

                    // Shapes outside tables are capped to the text width and the page height.
                    // Shapes inside a cell are capped using the cell's width and padding.
                    var cell = shape.GetAncestor(NodeType.Cell) as Cell;
                    if (cell == null)
                    {
                        if (shape.Width > pageWidth)
                            shape.Width = pageWidth;

                        if (shape.Height > topMargin)
                        {
                            shape.Height = topMargin;
                        }
                    }
                    else
                    {
                        double cw = cell.CellFormat.Width;
                        double lp = cell.CellFormat.LeftPadding;
                        double rp = cell.CellFormat.RightPadding;

                        // Only a shape wider than the cell is shrunk, to the width minus padding.
                        // For example, cell 200 with padding 5 and 5 gives a 250-wide shape a
                        // width of 190.
                        if (shape.Width > cw)
                            shape.Width = cw - lp - rp;
                    }
                }

                // A final field refresh after all resizing and caption writing.
                templateDocument.UpdateFields();
            }
            catch (Exception exc)
            {
                // Errors are logged at debug level only and are not rethrown to the caller.
                DebugLogger.LogDebug(exc);
            }
            DebugLogger.LogDebug("BalCommonUtility.UpdateDocumentProperties() : End");
        }

        /// <summary>
        /// Applies "Body Text" to ordinary paragraphs and "Bullet List Numbered" to bullet items,
        /// then changes the bullet list levels. Paragraphs in the first section's primary header
        /// are left alone. A style missing from the document turns off only its own step.
        /// </summary>
        public static void ApplyBodyTextAndNumberListStyle(Aspose.Words.Document templateDocument)
        {
            DebugLogger.LogStart("BalCommonUtility", "ApplyBodyTextAndNumberListStyle");
            try
            {
                Aspose.Words.Style bodyTextStyle = templateDocument.Styles["Body Text"];
                Aspose.Words.Style numberListStyle = templateDocument.Styles["Bullet List Numbered"];

                foreach (Aspose.Words.Paragraph paragraph in templateDocument.GetChildNodes(Aspose.Words.NodeType.Paragraph, true))
                {
                    if (paragraph.ParentStory == templateDocument.FirstSection.Headers[Aspose.Words.HeaderFooterType.HeaderPrimary])
                        continue;

                    if (paragraph.IsListItem)
                    {
                        // Only list items whose current level uses bullets are restyled; numbered
                        // list items keep their format.
                        if (paragraph.ListFormat.ListLevel.NumberStyle == Aspose.Words.NumberStyle.Bullet)
                        {
                            // The list is detached before formatting is cleared and the style
                            // applied, then put back, so the paragraph stays in the same list
                            // after the restyle.
                            Aspose.Words.Lists.List curList = paragraph.ListFormat.List;
                            paragraph.ListFormat.List = null;
                            if (numberListStyle != null)
                            {
                                paragraph.ParagraphFormat.ClearFormatting();
                                paragraph.ParagraphFormat.StyleName = numberListStyle.Name;
                            }
                            paragraph.ListFormat.List = curList;
                        }
                    }
                    else
                    {
                        if (bodyTextStyle != null)
                        {
                            // Headings keep their style; every other non-list paragraph gets Body
                            // Text.
                            if (!paragraph.ParagraphFormat.IsHeading)
                            {
                                paragraph.ParagraphFormat.StyleName = bodyTextStyle.Name;
                            }
                        }
                    }
                }

                // This second pass changes the list levels themselves. It runs separately because
                // a level is shared by all paragraphs in that list, and changing it during the
                // first pass would stop later paragraphs from matching the Bullet check.
                foreach (Paragraph paragraph in templateDocument.GetChildNodes(NodeType.Paragraph, true))
                {
                    if (paragraph.ParentStory == templateDocument.FirstSection.Headers[HeaderFooterType.HeaderPrimary])
                        continue;
                    if (paragraph.IsListItem)
                    {
                        if (paragraph.ListFormat.ListLevel.NumberStyle == Aspose.Words.NumberStyle.Bullet)
                        {
                            // Bullet levels get NumberStyle.None and a format string made of
                            // character code 7 in square brackets.
                            paragraph.ListFormat.ListLevel.NumberStyle = Aspose.Words.NumberStyle.None;
                            paragraph.ListFormat.ListLevel.NumberFormat = "[" + (char)7 + "]";
                        }
                    }
                }
                templateDocument.UpdateFields();
            }
            catch (Exception exc)
            {
                DebugLogger.LogError(exc);
            }
            DebugLogger.LogEnd("BalCommonUtility", "ApplyBodyTextAndNumberListStyle");
        }

        /// <summary>
        /// Collects only the tables placed directly in each cell (non-deep search), so tables
        /// nested further down are found at the next level of the caller's loop.
        /// </summary>
        private static List<Table> GetChildTables(Table table)
        {
            DebugLogger.LogDebug("BalCommonUtility.GetChildTables() : Start");
            var childTables = new List<Table>();
            foreach (Row row in table.Rows)
            {
                foreach (Cell cell in row.Cells)
                {
                    foreach (Table childTable in cell.GetChildNodes(NodeType.Table, false))
                    {
                        childTables.Add(childTable);
                    }
                }
            }
            DebugLogger.LogDebug("BalCommonUtility.GetChildTables() : End");
            return childTables;
        }

        /// <summary>
        /// Sets header repeat, row height, row breaking and width for a single table. The four
        /// options are read from user settings keyed by the server's collection id and name, so
        /// those settings are fetched again for every table.
        /// </summary>
        private static void AdjustTableProperties(Document templateDocument, Table table, LayoutCollector collector, LayoutEnumerator enumerator, double pageWidth, IPersistenceServer mPersistenceServer, bool isDifferenceReport)
        {
            DebugLogger.LogDebug("BalCommonUtility.AdjustTableProperties() : Start");
            var repeatHeaderRows = false;
            var rowBreakAcrossPages = false;
            var autoFitContent = false;
            var autoFitWindow = false;

            var serverCollectionId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
            var serverCollectionName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();

            rowBreakAcrossPages = Convert.ToBoolean(SettingsHelper.GetGeneralUserSettings("RowBreakAcrossPages", SettingsType.TablePropertiesConfigurations, serverCollectionName, serverCollectionId));
            repeatHeaderRows = Convert.ToBoolean(SettingsHelper.GetGeneralUserSettings("RepeatHeaderRow", SettingsType.TablePropertiesConfigurations, serverCollectionName, serverCollectionId));
            autoFitContent = Convert.ToBoolean(SettingsHelper.GetGeneralUserSettings("AutoFitContent", SettingsType.TablePropertiesConfigurations, serverCollectionName, serverCollectionId));
            autoFitWindow = Convert.ToBoolean(SettingsHelper.GetGeneralUserSettings("AutoFitWindow", SettingsType.TablePropertiesConfigurations, serverCollectionName, serverCollectionId));

            // Difference reports always allow rows to break across pages and never repeat header
            // rows, whatever the settings say.
            if (isDifferenceReport)
            {
                rowBreakAcrossPages = true;
                repeatHeaderRows = false;
            }

            // A missing app setting counts as false and selects the layout-measured width check
            // below.
            bool blnAsPoseExportTableFitToPageWidth = bool.Parse(ConfigurationManager.AppSettings["Aspose.Word.Table-FitToPageWidth"] ?? bool.FalseString);

            double rightSpace = pageWidth;

            for (var i = 0; i < table.Rows.Count; i++)
            {
                // Only the first row can become a repeating header row; every other row has
                // HeadingFormat cleared.
                if (i == 0)
                {
                    table.Rows[i].RowFormat.HeadingFormat = repeatHeaderRows;
                }
                else
                {
                    table.Rows[i].RowFormat.HeadingFormat = false;
                }
                // A row height of 0 becomes a 12.65-point minimum (AtLeast), and only such rows
                // get the break-across-pages setting; rows with a set height keep their own.
                if (table.Rows[i].RowFormat.Height == 0)
                {
                    //Applying default line height for empty rows
                    table.Rows[i].RowFormat.Height = 12.65;
                    table.Rows[i].RowFormat.HeightRule = HeightRule.AtLeast;
                    table.Rows[i].RowFormat.AllowBreakAcrossPages = rowBreakAcrossPages;
                }
            }

            if (blnAsPoseExportTableFitToPageWidth)
            {
                // Fit-to-page mode always sets the preferred width to the text width minus the
                // table's left indent, for example 468 - 10 = 458 points.
                table.PreferredWidth = PreferredWidth.FromPoints(pageWidth - table.LeftIndent);
            }
            else
            {
                // For a nested table, the space available is the parent cell's width minus its
                // left and right padding, for example 200 - 5 - 5 = 190.
                var cell = table.GetAncestor(NodeType.Cell) as Cell;
                if (cell != null)
                {
                    double cw = cell.CellFormat.Width;
                    double lp = cell.CellFormat.LeftPadding;
                    double rp = cell.CellFormat.RightPadding;

                    cw -= lp + rp;
                    rightSpace = cw;
                }

                Paragraph para = null;
                // Finds the first paragraph held directly in any cell, scanning row by row, to use
                // as a layout anchor for the table's row.
                foreach (Row row in table.Rows)
                {
                    foreach (Cell rowCell in row.Cells)
                    {
                        var cellParagraphs = rowCell.GetChildNodes(NodeType.Paragraph, false);
                        if (cellParagraphs != null && cellParagraphs.Count > 0)
                            para = cellParagraphs[0] as Paragraph;
                        if (para != null)
                            break;
                    }
                    if (para != null)
                        break;
                }
                if (para != null)
                {
                    // Maps the paragraph to its layout entity, then climbs to the enclosing row to
                    // get that row's rendered rectangle.
                    enumerator.Current = collector.GetEntity(para);
                    enumerator.MoveParent(LayoutEntityType.Row);
                    // If the row's right edge passes the available space, for example X 100 +
                    // width 400 = 500 > 468, the table is fixed to the available width and autofit
                    // is switched off.
                    if ((enumerator.Rectangle.X + enumerator.Rectangle.Width) > rightSpace)
                    {
                        table.PreferredWidth = PreferredWidth.FromPoints(rightSpace - table.LeftIndent);
                        table.AllowAutoFit = false;
                    }
                }
            }
            // Both autofit settings can be on; window fitting runs second, so its result is the
            // one that remains.
            if (autoFitContent)
            {
                table.AutoFit(AutoFitBehavior.AutoFitToContents);
            }

            if (autoFitWindow)
            {
                table.AutoFit(AutoFitBehavior.AutoFitToWindow);
            }

            DebugLogger.LogDebug("BalCommonUtility.AdjustTableProperties() : End");
        }

        /// <summary>
        /// Creates an Aspose Document out of an HTML blob.
        /// </summary>    
        /// <returns>Generated aspose Document object.</returns>
        public static Document GenerateDocumentFromHtml(string html, IPersistenceServer mPersistenceServer)
        {
            
            DebugLogger.LogStart("BalCommonUtility", "GenerateDocumentFromHtml");
            try
            {
                // A document is built only when IsReportingWithAspose returns true; otherwise null
                // is returned.
                if (IsReportingWithAspose())
                {
                    // The fragment is wrapped in a minimal HTML page so the loader receives a
                    // complete document.
                    string strHTML = "<!DOCTYPE html><html><head><title></title></head><body style = \"\" >" + html + "</body></html>";

                    // The wrapped HTML is encoded as UTF-32 bytes and loaded from memory as HTML.
                    using (MemoryStream ms = new MemoryStream(Encoding.UTF32.GetBytes(strHTML)))
                    {
                        var loadOptions = new HtmlLoadOptions
                        {
                            LoadFormat = LoadFormat.Html,
                        };
                        Document doc = new Document(ms, loadOptions);
                        // Table, caption and shape processing runs as a normal report (not a
                        // difference report) before the document is returned.
                        UpdateDocumentProperties(doc, mPersistenceServer, false);
                        return doc;
                    }
                }
                return null;
            }
            catch (Exception exc)
            {
                // Any load or processing error is logged and turned into a null result.
                DebugLogger.LogError(exc);
                DebugLogger.LogEnd("BalCommonUtility", "GenerateDocumentFromHtml");
                return null;
            }
        }

        /// <summary>
        /// Creates an export result out of an HTML blob, saved in the requested file format.
        /// </summary>
        ///<returns>Export File Result.</returns>
        public static ExportFileResult GenerateDocumentFromHtml(string html, SmartDocExportFileInfo exportFileInfo, IPersistenceServer mPersistenceServer)
        {
            DebugLogger.LogStart("BalCommonUtility", "GenerateDocumentFromHtml");

            // Each failure path returns an ExportFileResult with Success false instead of
            // throwing. fileName and fileType are declared outside the try so the catch can still
            // report them.
            ExportFileResult exportFileResult = null;
            string fileName = null;
            ExportFiletOutputType fileType = ExportFiletOutputType.docx;
            string templatePath = null;
            string destinationPath = null;

            try
            {
                // A null exportFileInfo returns a failure result with the default docx type.
                if (exportFileInfo == null)
                {
                    DebugLogger.LogInfo("exportFileInfo is null.");
                    exportFileResult = new ExportFileResult()
                    {
                        FileBytes = null,
                        FileName = null,
                        ReportOutputType = fileType,
                        Success = false
                    };
                    
                    return exportFileResult;
                }

                fileName = exportFileInfo.DocName;
                fileType = exportFileInfo.DocType;
                templatePath = exportFileInfo.TemplatePath;

                // Blank HTML or a blank document name fails before any file is written.
                if (string.IsNullOrWhiteSpace(html) || string.IsNullOrWhiteSpace(fileName))
                {
                    DebugLogger.LogInfo("HTML content or file name is empty.");
                    exportFileResult = new ExportFileResult()
                    {
                        FileBytes = null,
                        FileName = fileName,
                        ReportOutputType = fileType,
                        Success = false
                    };
                    
                    return exportFileResult;
                }

                // A trailing separator is added to the temp folder so the prefix check below
                // compares whole folder names.
                string tempFolder = Path.GetFullPath(Path.GetTempPath());
                if (!tempFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    tempFolder += Path.DirectorySeparatorChar;

                // The enum name supplies the extension, for example a temp folder of C:\Temp\,
                // "report" and docx give C:\Temp\report.docx.
                destinationPath = Path.GetFullPath(Path.Combine(tempFolder, string.Format("{0}.{1}", fileName, fileType)));
                // A name containing parent-folder parts, such as "..\x", resolves outside the temp
                // folder and is rejected.
                if (!destinationPath.StartsWith(tempFolder, StringComparison.OrdinalIgnoreCase))
                {
                    DebugLogger.LogInfo("File name resolves outside the temporary folder.");
                    exportFileResult = new ExportFileResult()
                    {
                        FileBytes = null,
                        FileName = fileName,
                        ReportOutputType = fileType,
                        Success = false
                    };

                    return exportFileResult;
                }
                var isAsposeReporting = IsReportingWithAspose();
                byte[] htmlBytes = Encoding.UTF8.GetBytes(html);

                // Aspose path: the license is set up first, then the UTF-8 bytes are loaded as
                // HTML.
                if (isAsposeReporting)
                {
                    EnsureAsposeLicense();
                    using (MemoryStream ms = new MemoryStream(htmlBytes, false))
                    {
                        var loadOptions = new HtmlLoadOptions()
                        {
                            LoadFormat = LoadFormat.Html,
                            Encoding = Encoding.UTF8
                        };
                        Document doc = new Document(ms, loadOptions);


                        // An existing template file hands the loaded document and the destination
                        // path to SetTemplateSettingsInDocument.
                        if (!string.IsNullOrWhiteSpace(templatePath) && File.Exists(templatePath))
                        {
                            SetTemplateSettingsInDocument(templatePath, doc, destinationPath, mPersistenceServer, exportFileInfo);
                        }
                        else
                        {
                            // Without a template path, the document goes through
                            // UpdateDocumentProperties and is saved in the format chosen by the
                            // destination extension.
                            if (string.IsNullOrWhiteSpace(templatePath))
                            {
                                UpdateDocumentProperties(doc, mPersistenceServer);
                                doc.Save(destinationPath);
                            }
                            else
                            {
                                // A template path whose file does not exist gets the same
                                // processing and save as the case above, with the processing time
                                // logged.
                                Stopwatch sw = new Stopwatch();
                                sw.Start();

                                UpdateDocumentProperties(doc, mPersistenceServer);

                                sw.Stop();
                                //Get the elapsed time as a TimeSpan value.
                                TimeSpan ts = sw.Elapsed;

                                // Format and display the TimeSpan value.
                                DebugLogger.LogInfo($"Time taken From Stop Watch properties is: { ts.Minutes }min:{ ts.Seconds }sec:{ ts.Milliseconds }mil");

                                doc.Save(destinationPath);
                            }
                        }                           
                    }
                }
                else
                {
                    // GemBox path: a template is used only for docx output when the template file
                    // exists; otherwise the HTML is loaded on its own.
                    EnsureGemboxLicense();
                    GemBox.Document.DocumentModel document;
                    if (!string.IsNullOrWhiteSpace(templatePath) && fileType.ToString().Equals("docx", StringComparison.OrdinalIgnoreCase) && File.Exists(templatePath))
                    {
                        document = GemBox.Document.DocumentModel.Load(templatePath);
                        // The HTML is appended to the template's last section, after a page break
                        // if that section already has more than one block.
                        var lastSectionIndex = document.Sections.Count - 1;
                        var section = document.Sections[lastSectionIndex];
                        // To ensure table of contents gets properly loaded in docx
                        if (section.Blocks.Count > 1)
                            section.Blocks.Add(new GemBox.Document.Paragraph(document, new GemBox.Document.SpecialCharacter(document, GemBox.Document.SpecialCharacterType.PageBreak)));
                        // A new paragraph is added and its content replaced with the parsed HTML.
                        var para = new GemBox.Document.Paragraph(document);
                        section.Blocks.Add(para);
                        para.Content.LoadText(html, GemBox.Document.LoadOptions.HtmlDefault);

                        // Only the first table of contents found is updated, so it can list
                        // headings that came from the HTML.
                        var toc = document.GetChildElements(true, GemBox.Document.ElementType.TableOfEntries).OfType<GemBox.Document.TableOfEntries>().FirstOrDefault();
                        if (toc != null)
                            toc.Update();
                    }
                    else
                    {
                        using (MemoryStream ms = new MemoryStream(htmlBytes, false)) {
                        document = GemBox.Document.DocumentModel.Load(ms, GemBox.Document.LoadOptions.HtmlDefault);
                        }
                    }                            
                    document.Save(destinationPath);
                }

                // The saved file is read back from disk, and Success depends only on whether that
                // file exists.
                var fileBytes = File.Exists(destinationPath) ? File.ReadAllBytes(destinationPath) : null;
                var filesPath = new ExportFilePathResult {
                    LocalPath = destinationPath ?? string.Empty,
                };

                // The temp file is left on disk, and its path is returned in FilesPath.LocalPath.
                exportFileResult = new ExportFileResult()
                {
                    FileBytes = fileBytes,
                    FileName = fileName,
                    ReportOutputType = fileType,
                    Success = fileBytes == null ? false : true,
                    FilesPath = filesPath
                };
                return exportFileResult;
            }
            catch (Exception exc)
            {
                DebugLogger.LogError(exc);

                // A failure before any result existed gets a new failure result. A failure after
                // one existed marks it failed and drops its bytes.
                if (exportFileResult == null)
                    exportFileResult = new ExportFileResult()
                    {
                        FileBytes = null,
                        FileName = fileName,
                        ReportOutputType = fileType,
                        Success = false,
                        FilesPath = null
                    };
                else
                {
                    exportFileResult.Success = false;
                    exportFileResult.FileBytes = null;
                }

                return exportFileResult;
            }
            finally
            {
                // The end is logged for every path, including the early returns inside the try.
                DebugLogger.LogEnd("BalCommonUtility", "GenerateDocumentFromHtml");
            }
        }
    }
}
