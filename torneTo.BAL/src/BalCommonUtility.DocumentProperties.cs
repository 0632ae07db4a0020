/*
 * Fills Aspose.Words template documents with property values, then rebuilds their captions and
 * fits image sizes. UpdateDocumentProperties with a property collection first runs
 * UpdateDocumentField. That method looks up each incoming name among the built-in and then the
 * custom document properties and writes a typed value, except the approver-details property, whose
 * JSON list of pairs expands a table. The caption pass then always runs: it walks tables one
 * nesting level at a time, rewrites found captions as "Table" plus a SEQ field, adds "Figure"
 * captions for shapes with alternative text, and shrinks shapes to the page content width or their
 * cell width. Fields are refreshed after property writes and again at the end so property fields
 * and SEQ numbers show current values.
 */
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Layout;
using Aspose.Words.Properties;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Persistence;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTo.BAL
{
    public static partial class BalCommonUtility
    {
        /// <summary>
        /// Sets the aspose license.
        /// </summary>
        public static bool SetAsposeLicense()
        {
            DebugLogger.LogDebug("BalCommonUtility.SetAsposeLicense() : Start");

            try
            {
                // The license file under App_Data is resolved through HttpContext.Current, so this
                // works only while an HTTP request is being served; outside one the lookup throws
                // and the method reports false.
                var licPath = System.Web.HttpContext.Current.Server.MapPath("~/App_Data/Aspose.Words.Product.Family.lic");

                var license = new License();
                license.SetLicense(licPath);

                DebugLogger.LogDebug("Aspose License Verified");
            }
            catch (Exception ex)
            {
                // Any failure, whether mapping the path or applying the license, is logged and
                // returned as false rather than thrown, so callers must check the result.
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug("BalCommonUtility.SetAsposeLicense() : End");
                return false;
            }
            DebugLogger.LogDebug("BalCommonUtility.SetAsposeLicense() : End");
            return true;
        }

        /// <summary>
        /// Expands an approver table from a JSON array of key/value pairs. The third row (index 2)
        /// is the template, and each pair becomes a copy of it with the key in the first cell and
        /// the value in the second. The template row is removed once at least one copy has been
        /// inserted.
        /// </summary>
        private static void addRowsForApprovedByTable(Aspose.Words.Tables.Table table, DocumentPropertyModel documentProperty, Document templateDocument)
        {
            DebugLogger.LogStart(nameof(BalCommonUtility), nameof(addRowsForApprovedByTable));

            try
            {
                bool isDeleteTemplateRow = false;
                List<KeyValuePair<string, string>> userInfoCollection = new List<KeyValuePair<string, string>>();

                // Malformed JSON throws here and a JSON null makes the Count check throw; either
                // way the catch below only logs and the table is left as it was.
                userInfoCollection = JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(documentProperty.PropertyValue);
                if (userInfoCollection.Count > 0)
                {
                    // rowIndex tracks the last row written: each clone is taken from it and
                    // inserted right after it, so entries keep input order. Example with two
                    // pairs: the clone of row 2 goes to index 3, the clone of row 3 goes to index
                    // 4, and removing row 2 afterwards leaves them at 2 and 3.
                    int rowIndex = 2;
                    foreach (KeyValuePair<string, string> userInfo in userInfoCollection)
                    {
                        // A deep clone copies the row with its cells, formatting and any field, so
                        // new rows look like the template; later clones come from already filled
                        // rows, and both cells are rewritten anyway.
                        Aspose.Words.Tables.Row cloneOfRow = (Aspose.Words.Tables.Row)table.Rows[rowIndex].Clone(true);
                        if (cloneOfRow != null)
                        {
                            if (cloneOfRow.Cells != null)
                            {
                                if (cloneOfRow.Cells.Count > 1)
                                {
                                    if (cloneOfRow.Cells[0].FirstParagraph != null && cloneOfRow.Cells[1].FirstParagraph != null)
                                    {
                                        if (cloneOfRow.Cells[0].FirstParagraph.Runs != null && cloneOfRow.Cells[1].FirstParagraph.Runs != null)
                                        {
                                            // The template row carries the placeholder field used
                                            // to find this table; it is cleared from the clone so
                                            // the copy holds plain text instead of the
                                            // placeholder.
                                            if (cloneOfRow.Cells[0].Range != null && cloneOfRow.Cells[0].Range.Fields != null && cloneOfRow.Cells[0].Range.Fields.Count > 0)
                                            {
                                                cloneOfRow.Cells[0].Range.Fields.Clear();
                                            }
                                            cloneOfRow.Cells[0].FirstParagraph.Runs.Clear();
                                            // New runs are created for templateDocument; only the
                                            // first paragraph of each cell is rewritten, and any
                                            // further paragraphs in the template cells are copied
                                            // unchanged.
                                            cloneOfRow.Cells[0].FirstParagraph.AppendChild(new Run(templateDocument, userInfo.Key.ToString()));
                                            cloneOfRow.Cells[1].FirstParagraph.Runs.Clear();
                                            cloneOfRow.Cells[1].FirstParagraph.AppendChild(new Run(templateDocument, userInfo.Value.ToString()));
                                            // Pre-increment inserts after the previous row and
                                            // advances rowIndex in one step; it advances only when
                                            // a row is actually inserted, so a skipped pair leaves
                                            // no gap.
                                            table.Rows.Insert(++rowIndex, cloneOfRow);
                                            isDeleteTemplateRow = true;
                                        }
                                        else
                                        {
                                            DebugLogger.LogDebug("cloneOfRow Cells Paragraph Runs is null.");
                                        }
                                    }
                                    else
                                    {
                                        DebugLogger.LogDebug("cloneOfRow Cells Paragraph is null.");
                                    }
                                }
                                else
                                {
                                    DebugLogger.LogDebug("cloneOfRow.Cells.Count is less than 2.");
                                    DebugLogger.LogDebug("cloneOfRow.Cells.Count = " + cloneOfRow.Cells.Count);
                                }
                            }
                            else
                            {
                                DebugLogger.LogDebug("cloneOfRow.cell is null.");
                            }
                        }
                        else
                        {
                            DebugLogger.LogDebug("cloneOfRow is null.");
                        }
                    }
                    // The template row is dropped only when a copy exists, so if every pair fails
                    // the checks, the placeholder row stays.
                    if (isDeleteTemplateRow)
                    {
                        table.Rows[2].Remove();
                    }
                    else
                    {
                        DebugLogger.LogDebug("isDeleteTemplateRow is false.");
                    }
                }
                else
                {
                    DebugLogger.LogDebug("userInfoCollection less than 0.");
                    DebugLogger.LogDebug("userInfoCollection Count is = " + userInfoCollection.Count);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }

            DebugLogger.LogEnd(nameof(BalCommonUtility), nameof(addRowsForApprovedByTable));
        }

        /// <summary>
        /// Searches only the tables that sit directly in each body; nested tables are not searched.
        /// A table qualifies when its third row holds exactly one field whose displayed text equals
        /// CONST_SMART_REPORT_APPROVER_DETAILS, ignoring case. Each qualifying table is filled from
        /// the property value.
        /// </summary>
        private static void createApprovedByTable(Document templateDocument, DocumentProperty templateDocumentProperty, DocumentPropertyModel documentProperty)
        {
            DebugLogger.LogStart(nameof(BalCommonUtility), nameof(createApprovedByTable));
            try
            {
                foreach (Aspose.Words.Body bodyItem in templateDocument.GetChildNodes(NodeType.Body, true))
                {
                    if (bodyItem == null)
                    {
                        DebugLogger.LogDebug("Body is null");
                        continue;
                    }
                    // isDeep false limits the search to this body's top-level tables.
                    NodeCollection allChildTables = bodyItem.GetChildNodes(NodeType.Table, false);
                    foreach (var table in allChildTables.Where(table => table != null).Select(table => table as Aspose.Words.Tables.Table).ToList<Aspose.Words.Tables.Table>())
                    {
                        if (table != null)
                        {
                            if (table.Rows != null)
                            {
                                if (table.Rows.Count > 2)
                                {
                                    if (table.Rows[2].Range != null)
                                    {
                                        if (table.Rows[2].Range.Fields != null)
                                        {
                                            // Exactly one field is required; rows with no field or
                                            // with several fields are passed over.
                                            if (table.Rows[2].Range.Fields.Count == 1)
                                            {
                                                Aspose.Words.Fields.Field rangeField = table.Rows[2].Range.Fields[0];
                                                if (!string.IsNullOrEmpty(rangeField.DisplayResult))
                                                {
                                                    if (rangeField.DisplayResult.ToLower() == CONST_SMART_REPORT_APPROVER_DETAILS.ToLower())
                                                    {
                                                        addRowsForApprovedByTable(table, documentProperty, templateDocument);
                                                        // The break stops after the first matching table in
                                                        // this body, but the outer loop still visits the
                                                        // remaining bodies, so one table per body can be
                                                        // filled.
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        DebugLogger.LogDebug("Quick part value is :" + rangeField.DisplayResult.ToLower());
                                                    }
                                                }
                                                else
                                                {
                                                    DebugLogger.LogDebug("field display result is null or empty.");
                                                }
                                            }
                                            else
                                            {
                                                DebugLogger.LogDebug("table.Rows[2].Range.Fields.Count is not equal to one.");
                                                DebugLogger.LogDebug("table.Rows[2].Range.Fields.Count is" + table.Rows[2].Range.Fields.Count);
                                            }
                                        }
                                        else
                                        {
                                            DebugLogger.LogDebug("table.Rows[2].Range.Fields is null");
                                        }
                                    }
                                    else
                                    {
                                        DebugLogger.LogDebug("table.Rows[2].Range is null");
                                    }
                                }
                                else
                                {
                                    DebugLogger.LogDebug("table.Rows.Count is less than 3");
                                    DebugLogger.LogDebug("table.Rows.Count is" + table.Rows.Count);
                                }
                            }
                            else
                            {
                                DebugLogger.LogDebug("table.Rows is null.");
                            }
                        }
                        else
                        {
                            DebugLogger.LogDebug("table is null.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }
            DebugLogger.LogEnd(nameof(BalCommonUtility), nameof(createApprovedByTable));
        }

        /// <summary>
        /// Each incoming name is looked up first in built-in properties, then by exact,
        /// case-sensitive name in custom ones. Non-empty values are written with the template
        /// property's type, or expand the approver table. Null collection arguments fall back to
        /// the document's own collections.
        /// </summary>
        public static void UpdateDocumentField(Document templateDocument, DocumentPropertyModelCollection documentPropertyCollection, CustomDocumentProperties templateCustomDocumentProperties, BuiltInDocumentProperties templateBuiltInDocumentProperties)
        {
            DebugLogger.LogStart(nameof(BalCommonUtility), nameof(UpdateDocumentField));
            // With a null or empty collection nothing is written and no field update is made.
            if (documentPropertyCollection != null && documentPropertyCollection.DocumentProperties != null && documentPropertyCollection.DocumentProperties.Count > 0)
            {
                DocumentProperty templateDocumentProperty = null;
                if (templateDocument != null)
                {
                    bool IsItBuiltInProperty;
                    // A passed collection takes precedence over the document's own; the fallback
                    // applies to each of the two collections separately.
                    BuiltInDocumentProperties builtInProperties = templateBuiltInDocumentProperties ?? templateDocument.BuiltInDocumentProperties;
                    CustomDocumentProperties customProperties = templateCustomDocumentProperties ?? templateDocument.CustomDocumentProperties;
                    foreach (var documentProperty in documentPropertyCollection.DocumentProperties)
                    {
                        IsItBuiltInProperty = false;
                        DebugLogger.LogInfo("Document property name is :" + documentProperty.PropertyName);
                        if (builtInProperties != null)
                        {
                            // Built-in lookup comes first, so a name present in both collections
                            // is written to the built-in property and the custom one is not
                            // touched.
                            templateDocumentProperty = builtInProperties[documentProperty.PropertyName];
                        }
                        else
                        {
                            DebugLogger.LogInfo("BuiltInDocumentProperties is null");
                        }
                        if (templateDocumentProperty == null)
                        {
                            if (customProperties != null)
                            {
                                templateDocumentProperty = customProperties.FirstOrDefault(x => x.Name == documentProperty.PropertyName);
                            }
                            else
                            {
                                DebugLogger.LogInfo("CustomDocumentProperties is null");
                            }
                        }
                        else
                        {
                            IsItBuiltInProperty = true;
                        }
                        if (templateDocumentProperty != null)
                        {
                            // An empty or null incoming value leaves the template property as it
                            // is, though it is still logged as found.
                            if (!string.IsNullOrEmpty(documentProperty.PropertyValue))
                            {
                                // The approver-details property is never assigned a value; its
                                // JSON drives table expansion instead, and the name comparison
                                // ignores case.
                                if (templateDocumentProperty.Name.ToLower() == CONST_SMART_REPORT_APPROVER_DETAILS.ToLower())
                                {
                                    createApprovedByTable(templateDocument, templateDocumentProperty, documentProperty);
                                }
                                else
                                {
                                    SetPropertyValuesWithRespectToItsDataType(templateDocumentProperty, documentProperty);
                                }
                            }
                            if (IsItBuiltInProperty)
                            {
                                DebugLogger.LogInfo("Document property name is :" + documentProperty.PropertyName + " and found in builtInDocumentProperties");
                            }
                            else
                            {
                                DebugLogger.LogInfo("Document property name is :" + documentProperty.PropertyName + " and found in customDocumentProperties");
                            }
                        }
                        else
                        {
                            DebugLogger.LogInfo("Document property name is :" + documentProperty.PropertyName + " and property is not found in selected template");
                        }
                    }
                    // Refreshes fields so the document shows the values just written before the
                    // root title step.
                    templateDocument.UpdateFields();
                    // The root work item title property is taken from the explicitly passed custom
                    // collection when it has it, otherwise from the resolved one, which may be the
                    // document's own.
                    if (templateCustomDocumentProperties != null && templateCustomDocumentProperties.Contains(CONST_SMART_DOCS_ROOT_WORKITEM_TITLE))
                    {
                        DocumentProperty documentPropertyRootWITitle = templateCustomDocumentProperties.FirstOrDefault(x => x.Name == CONST_SMART_DOCS_ROOT_WORKITEM_TITLE);
                        SetRootWorkItemTitleOfQuickPart(templateDocument, documentPropertyCollection, documentPropertyRootWITitle);
                    }
                    else if (customProperties != null && customProperties.Contains(CONST_SMART_DOCS_ROOT_WORKITEM_TITLE))
                    {
                        DocumentProperty documentPropertyRootWITitle = customProperties.FirstOrDefault(x => x.Name == CONST_SMART_DOCS_ROOT_WORKITEM_TITLE);
                        SetRootWorkItemTitleOfQuickPart(templateDocument, documentPropertyCollection, documentPropertyRootWITitle);
                    }
                }
                else
                {
                    DebugLogger.LogInfo("templateDocument value is null ");
                }
            }
            else
            {
                DebugLogger.LogInfo("documentPropertyCollection is null or count is zero");
            }
            DebugLogger.LogEnd(nameof(BalCommonUtility), nameof(UpdateDocumentField));
        }

        /// <summary>
        /// Converts the incoming string to the template property's type; text that fails to parse
        /// leaves the property unchanged rather than throwing. Number accepts only Int32 text, so
        /// "3.5" or anything above 2147483647 is ignored, while Double accepts fractions; parsing
        /// uses the current culture. String and any other type receive the raw text.
        /// </summary>
        private static void SetPropertyValuesWithRespectToItsDataType(DocumentProperty templateDocumentProperty, DocumentPropertyModel documentProperty)
        {
            DebugLogger.LogStart(nameof(BalCommonUtility), nameof(SetPropertyValuesWithRespectToItsDataType));
            switch (templateDocumentProperty.Type)
            {
                case PropertyType.DateTime:
                    DateTime dateTimeValue;
                    if (DateTime.TryParse(documentProperty.PropertyValue, out dateTimeValue))
                    {
                        templateDocumentProperty.Value = dateTimeValue;
                    }
                    break;

                case PropertyType.Boolean:
                    bool boolValue;
                    if (Boolean.TryParse(documentProperty.PropertyValue, out boolValue))
                    {
                        templateDocumentProperty.Value = boolValue;
                    }
                    break;

                case PropertyType.Number:
                    int intValue;
                    if (Int32.TryParse(documentProperty.PropertyValue, out intValue))
                    {
                        templateDocumentProperty.Value = intValue;
                    }
                    break;

                case PropertyType.Double:
                    double doubleValue;
                    if (double.TryParse(documentProperty.PropertyValue, out doubleValue))
                    {
                        templateDocumentProperty.Value = doubleValue;
                    }
                    break;

                default:
                    templateDocumentProperty.Value = documentProperty.PropertyValue;
                    break;
            }
            DebugLogger.LogEnd(nameof(BalCommonUtility), nameof(SetPropertyValuesWithRespectToItsDataType));
        }

        /// <summary>
        /// Copies the value of the incoming entry whose PropertyRefName is "System.Title" into the
        /// root title property and refreshes fields again; with no such entry nothing changes.
        /// </summary>
        private static void SetRootWorkItemTitleOfQuickPart(Document templateDocument, DocumentPropertyModelCollection documentPropertyCollection, DocumentProperty documentPropertyRootWITitle)
        {
            if (documentPropertyRootWITitle != null && documentPropertyCollection != null && documentPropertyCollection.DocumentProperties != null)
            {
                var rootWorkItemTitleDocumentProperty = documentPropertyCollection.DocumentProperties.FirstOrDefault(x => x.PropertyRefName == "System.Title");
                if (rootWorkItemTitleDocumentProperty != null)
                {
                    documentPropertyRootWITitle.Value = rootWorkItemTitleDocumentProperty.PropertyValue;
                    templateDocument.UpdateFields();
                }
            }
        }

        /// <summary>
        /// Runs the property write-back only when a collection is given, then always runs the
        /// caption and image-size pass with isDifferenceReport left at false.
        /// </summary>
        public static void UpdateDocumentProperties(Document templateDocument, IPersistenceServer mPersistenceServer, DocumentPropertyModelCollection documentPropertyCollection, CustomDocumentProperties customDocumentProperties, BuiltInDocumentProperties builtInDocumentProperties)
        {
            DebugLogger.LogStart(nameof(BalCommonUtility), nameof(UpdateDocumentProperties));
            if (documentPropertyCollection != null)
            {
                UpdateDocumentField(templateDocument, documentPropertyCollection, customDocumentProperties, builtInDocumentProperties);
            }
            UpdateDocumentProperties(templateDocument, mPersistenceServer);
            DebugLogger.LogEnd(nameof(BalCommonUtility), nameof(UpdateDocumentProperties));
        }

        /// <summary>
        /// Treats a paragraph as a caption when a first field's displayed text equals "caption"
        /// exactly, case included. The previous sibling is checked whenever it has any field. The
        /// paragraph's own first field is used only when the previous sibling is missing or has no
        /// fields and isNextSibling is true.
        /// </summary>
        public static bool IsCaptoinParagraph(Paragraph caption, bool isNextSibling)
        {
            bool retVal = false;
            if (caption != null && caption.PreviousSibling != null && caption.PreviousSibling.Range != null && caption.PreviousSibling.Range.Fields != null && caption.PreviousSibling.Range.Fields.Count > 0)
            {
                if (caption.PreviousSibling.Range.Fields[0].DisplayResult == "caption")
                {
                    retVal = true;
                }
            }
            else if ((caption.Range.Fields != null && caption.Range.Fields.Count > 0) && isNextSibling)
            {
                if (caption.Range.Fields[0].DisplayResult == "caption")
                {
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Copies the captured run font onto the builder so the text written next matches the
        /// original caption. Name and Style are copied only when present; the other attributes are
        /// always copied. Errors are logged, not thrown, leaving whatever attributes were already
        /// applied.
        /// </summary>
        private static void SetCaptionFont(Aspose.Words.Font tableCaptionFont, DocumentBuilder builder)
        {
            DebugLogger.LogStart(nameof(BalCommonUtility), nameof(SetCaptionFont));
            try
            {
                if (builder != null)
                {
                    if (builder.Font != null)
                    {
                        Aspose.Words.Font builderFont = builder.Font;
                        if (tableCaptionFont != null)
                        {
                            if (tableCaptionFont.Name != null)
                            {
                                builderFont.Name = tableCaptionFont.Name;
                            }
                            if (tableCaptionFont.Style != null)
                            {
                                builderFont.Style = tableCaptionFont.Style;
                            }
                            builderFont.Bold = tableCaptionFont.Bold;
                            builderFont.Italic = tableCaptionFont.Italic;
                            builderFont.Size = tableCaptionFont.Size;
                            builderFont.Color = tableCaptionFont.Color;
                            builderFont.HighlightColor = tableCaptionFont.HighlightColor;
                            builderFont.StrikeThrough = tableCaptionFont.StrikeThrough;
                            builderFont.Underline = tableCaptionFont.Underline;
                            builderFont.UnderlineColor = tableCaptionFont.UnderlineColor;
                        }
                        else
                        {
                            DebugLogger.LogDebug("tableCaptionFont  is null.");
                        }
                    }
                    else
                    {
                        DebugLogger.LogDebug("builder.Font is null.");
                    }
                }
                else
                {
                    DebugLogger.LogDebug("builder is null.");
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }
            DebugLogger.LogEnd(nameof(BalCommonUtility), nameof(SetCaptionFont));
        }

        /// <summary>
        /// Update document properties of merged templates.
        /// </summary>
        /// <param name="templateDocument"></param>
        /// <param name="mPersistenceServer"></param>
        public static void UpdateDocumentProperties(Document templateDocument, IPersistenceServer mPersistenceServer, bool isDifferenceReport = false)
        {
            // Set Caption as Table 1 and Figure 1
            DebugLogger.LogDebug("BalCommonUtility.UpdateDocumentProperties() : Start");

            // Rewrites table and figure captions with SEQ numbering and fits shapes to the page or
            // their cell; a null document skips everything. isDifferenceReport is only passed on
            // to AdjustTableProperties.
            if (templateDocument == null)
            {
                DebugLogger.LogInfo("templateDocument is null.");
                DebugLogger.LogDebug("BalCommonUtility.UpdateDocumentProperties() : End");
                return;
            }

            DocumentBuilder builder = null;
            // Both sizes stay 0 when the first section or its page setup is missing, and shape
            // clamping below then does nothing because it requires positive limits.
            double contentPageWidth = 0;
            double contentPageHeight = 0;
            try
            {   
                if (templateDocument.FirstSection == null || templateDocument.FirstSection.PageSetup == null)
                {
                    DebugLogger.LogInfo("FirstSection or PageSetup is null.");
                }
                else
                {
                    contentPageHeight = templateDocument.FirstSection.PageSetup.PageHeight;
                    // Only the first section's setup is used for the whole document; width
                    // subtracts both margins, height does not. Example: a 612 pt page with 72 pt
                    // margins gives 468 pt content width, while a 792 pt page height stays 792.
                    contentPageWidth = templateDocument.FirstSection.PageSetup.PageWidth - (templateDocument.FirstSection.PageSetup.RightMargin + templateDocument.FirstSection.PageSetup.LeftMargin);

                    builder = new DocumentBuilder(templateDocument);
                    NodeCollection allChildBodies = templateDocument.GetChildNodes(NodeType.Body, true);
                    if (allChildBodies == null || allChildBodies.Count == 0)
                    {
                        DebugLogger.LogDebug("Body not found");
                    }
                    else
                    {
                        foreach (Aspose.Words.Body bodyItem in allChildBodies)
                        {
                            if (bodyItem == null)
                            {
                                DebugLogger.LogDebug("Body is null");
                                continue;
                            }

                            // isDeep false takes only tables placed directly in this body; nested
                            // tables are reached later through GetChildTables, one nesting level
                            // per pass of the while loop.
                            NodeCollection allChildTables = bodyItem.GetChildNodes(NodeType.Table, false);
                            if (allChildTables == null || allChildTables.Count == 0)
                            {
                                DebugLogger.LogDebug("Body Tables not found");
                                continue;
                            }
                            List<Aspose.Words.Tables.Table> listOfTable = new List<Aspose.Words.Tables.Table>(allChildTables.Count);

                            for (int i = 0; i < allChildTables.Count; i++)
                            {
                                Aspose.Words.Tables.Table tableItem = allChildTables[i] as Aspose.Words.Tables.Table;
                                if (tableItem != null)
                                {
                                    listOfTable.Add(tableItem);
                                }
                            }

                            // Breadth-first over nesting: each pass handles one level and replaces
                            // the list with the child tables gathered from it. The loop ends when
                            // a level yields no children; iLevel is only logged.
                            int iLevel = 1;
                            while (listOfTable.Count > 0)
                            {
                                DebugLogger.LogDebug("Table Level: " + iLevel);

                                // Layout helpers are created anew for every level, after the
                                // previous level's tables were adjusted, and are shared by all
                                // tables of that level.
                                LayoutCollector layoutCollector = new LayoutCollector(templateDocument);
                                LayoutEnumerator layoutEnumerator = new LayoutEnumerator(templateDocument);
                                List<Aspose.Words.Tables.Table> listOfChildTable = new List<Aspose.Words.Tables.Table>(16);

                                for (int i = 0; i < listOfTable.Count; i++)
                                {
                                    Aspose.Words.Tables.Table tableItem = listOfTable[i];
                                    if (tableItem != null)
                                    {
                                        AdjustTableProperties(templateDocument, tableItem, layoutCollector, layoutEnumerator, contentPageWidth, mPersistenceServer, isDifferenceReport);
                                        var childTables = GetChildTables(tableItem);
                                        if (childTables.Count > 0)
                                        {
                                            listOfChildTable.AddRange(childTables);
                                        }
                                        bool isNextSibling;
                                        bool isContainsCaptionInAttributesOfBothSibling;
                                        // When both out flags are set, the paragraph preceding the
                                        // returned one is rewritten instead of the returned one.
                                        Paragraph paragraph = FindTableCaptionParagraph(tableItem, out isNextSibling, out isContainsCaptionInAttributesOfBothSibling);
                                        if (paragraph != null && paragraph.Runs != null && paragraph.Runs.Count > 0)
                                        {
                                            Paragraph captionParagraph = paragraph;
                                            if (isNextSibling && isContainsCaptionInAttributesOfBothSibling)
                                            {
                                                if (paragraph.PreviousSibling is Paragraph p1)
                                                {
                                                    captionParagraph = p1;
                                                }
                                            }
                                            // Only the first run's text becomes the caption text;
                                            // text in any later runs is lost when the runs are
                                            // cleared below.
                                            string captionText = captionParagraph.Runs.Count > 0 ? captionParagraph.Runs[0].Text : string.Empty;
                                            if (!string.IsNullOrEmpty(captionText))
                                            {
                                                // The font is captured before the runs are cleared
                                                // so SetCaptionFont can reapply it to the builder
                                                // for the rebuilt caption.
                                                Aspose.Words.Font captionFont = captionParagraph.Runs[0].Font;
                                                if (captionParagraph.Range != null && captionParagraph.Range.Fields != null && captionParagraph.Range.Fields.Count > 0)
                                                {
                                                    // Existing fields are removed before the runs so the
                                                    // paragraph holds only the rebuilt text.
                                                    captionParagraph.Range.Fields.Clear();
                                                }
                                                captionParagraph.Runs.Clear();
                                                builder.MoveTo(captionParagraph);
                                                //Preserve font for caption of table.
                                                SetCaptionFont(captionFont, builder);
                                                builder.Write("Table ");
                                                // SEQ Table numbers tables in document order once
                                                // fields are updated at the end. For example, a
                                                // first table captioned "Revenue" becomes "Table 1:
                                                // Revenue".
                                                builder.InsertField("SEQ Table \\* ARABIC", string.Empty);
                                                builder.Write(": " + captionText);
                                            }
                                        }
                                    }
                                }

                                listOfTable = listOfChildTable;
                                ++iLevel;
                            }
                        }
                    }
                }
                // Set Caption as Figure
                LayoutCollector layoutCollectorShapes = new LayoutCollector(templateDocument);
                LayoutEnumerator layoutEnumeratorShapes = new LayoutEnumerator(templateDocument);
                // Collects every shape in the document, headers and footers included. Captions
                // skip header/footer shapes, but the size limits below apply to all shapes, with
                // or without alternative text.
                NodeCollection allShapes = templateDocument.GetChildNodes(NodeType.Shape, true);
                if (allShapes != null)
                {
                    for (int i = 0; i < allShapes.Count; ++i)
                    {
                        Shape shape = allShapes[i] as Shape;
                        if (shape != null)
                        {
                            // Alternative text is the caption source: only shapes that have it get
                            // a "Figure" caption.
                            if (!string.IsNullOrEmpty(shape.AlternativeText))
                            {
                                Paragraph paragraph = shape.GetAncestor(NodeType.Paragraph) as Paragraph;
                                if (paragraph != null)
                                {
                                    if (!(paragraph.ParentStory is HeaderFooter))
                                    {
                                        // An old caption is recognised as the paragraph after the
                                        // shape's parent whose first run equals the alternative
                                        // text exactly. Its runs are cleared so the text is not
                                        // shown twice, and its font is kept for the new caption.
                                        Paragraph shapeChildParagraph = shape.ParentNode != null ? shape.ParentNode.NextSibling as Paragraph : null;
                                        Aspose.Words.Font captionFont = null;
                                        if (shapeChildParagraph != null && shapeChildParagraph.Runs != null && shapeChildParagraph.Runs.Count > 0 && String.Equals(shapeChildParagraph.Runs[0].Text, shape.AlternativeText, StringComparison.Ordinal))
                                        {
                                            captionFont = shapeChildParagraph.Runs[0].Font;
                                            shapeChildParagraph.Runs.Clear();
                                        }
                                        // The caption goes into a paragraph made by
                                        // InsertParagraph at the shape's paragraph. The captured
                                        // font is used only when an old caption was found;
                                        // otherwise the builder formatting at that position
                                        // applies.
                                        builder.MoveTo(paragraph);
                                        builder.InsertParagraph();
                                        if (captionFont != null)
                                        {
                                            Aspose.Words.Font builderFont = builder.Font;
                                            builderFont.Name = captionFont.Name;
                                            builderFont.Bold = captionFont.Bold;
                                            builderFont.Italic = captionFont.Italic;
                                            builderFont.Size = captionFont.Size;
                                            builderFont.Style = captionFont.Style;
                                            builderFont.Color = captionFont.Color;
                                            builderFont.HighlightColor = captionFont.HighlightColor;
                                            builderFont.StrikeThrough = captionFont.StrikeThrough;
                                            builderFont.Underline = captionFont.Underline;
                                            builderFont.UnderlineColor = captionFont.UnderlineColor;
                                        }
                                        builder.Write("Figure ");
                                        // SEQ Figure counts separately from SEQ Table, so figures
                                        // are numbered from 1 on their own, e.g. "Figure 2: "
                                        // followed by the second captioned shape's alternative
                                        // text.
                                        builder.InsertField("SEQ Figure \\* ARABIC", string.Empty);
                                        builder.Write(": " + shape.AlternativeText);
                                    }
                                }
                                else
                                {
                                    DebugLogger.LogInfo("Containing paragraph of shape is null.");
                                }
                            }
                            else
                            {
                                DebugLogger.LogInfo("Caption does not exist for image");
                            }

                            // Shapes outside tables are held to the content width and the full
                            // page height, each only when that limit is positive; width and height
                            // are clamped independently.
                            Aspose.Words.Tables.Cell shapeParentCell = shape.GetAncestor(NodeType.Cell) as Aspose.Words.Tables.Cell;
                            if (shapeParentCell == null)
                            {
                                if (shape.Width > contentPageWidth && contentPageWidth > 0)
                                {
                                    shape.Width = contentPageWidth;
                                }
                                if (shape.Height > contentPageHeight && contentPageHeight > 0)
                                {
                                    shape.Height = contentPageHeight;
                                }
                            }
                            else
                            {
                                // Usable cell width is the cell width minus left and right
                                // padding; e.g. 200 pt with 5.4 pt padding on each side caps the
                                // shape at 189.2 pt. Inside cells only width is limited.
                                double cellWidth = shapeParentCell.CellFormat.Width - shapeParentCell.CellFormat.LeftPadding - shapeParentCell.CellFormat.RightPadding;
                                if (shape.Width > cellWidth && cellWidth > 0)
                                {
                                    shape.Width = cellWidth;
                                }
                            }
                        }
                    }
                }

                // The final refresh resolves every SEQ field inserted above so table and figure
                // numbers appear. Any exception in the pass is logged and swallowed, and the
                // finally block always writes the end log.
                templateDocument.UpdateFields();
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }
            finally
            {
                DebugLogger.LogDebug("BalCommonUtility.UpdateDocumentProperties() : End");
            }
        }
    }
}
