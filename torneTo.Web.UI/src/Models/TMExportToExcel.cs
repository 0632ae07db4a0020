using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;

namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// Writes the traceability matrices to an Excel workbook: the intersection matrix (row work
    /// items against column work items, the link titles in the crossing cells) and the horizontal
    /// matrix (the grid rows as the page shows them). A template, when given and readable, is
    /// filled below its last used row; otherwise a new workbook is made.
    /// </summary>
    public class TMExportToExcel
    {
        /// <summary>Which row work items the intersection matrix lists.</summary>
        public enum TraceabilityLinkFilter
        {
            AllLinks,
            WithLinks,
            WithoutLinks
        }

        private readonly JArray mRows;
        private readonly JArray mColumns;
        private readonly JArray mFields;

        public TMExportToExcel()
        {
        }

        /// <param name="rowWIDatasourceJson">The row work items (TraceabilityWIModelCollection as JSON).</param>
        /// <param name="columnWIDatasourceJson">The column work items, likewise.</param>
        /// <param name="fieldStructure">The row fields to write: names, or grid columns (datafield/field, text/title).</param>
        public TMExportToExcel(string rowWIDatasourceJson, string columnWIDatasourceJson, string fieldStructure)
        {
            mRows = Parse(rowWIDatasourceJson);
            mColumns = Parse(columnWIDatasourceJson);
            mFields = Parse(fieldStructure);
        }

        /// <summary>What went wrong on the way that did not stop the export (an unreadable template).</summary>
        public string ErrorLog { get; private set; }

        /// <summary>Cell colour (hex RGB) per work item type; "default" for the other types.</summary>
        public Dictionary<string, string> WITypeColor { get; } = new Dictionary<string, string>();

        /// <summary>The intersection matrix: row fields, then one column per column work item.</summary>
        public MemoryStream TMToExcelConversion(TraceabilityLinkFilter linkFilter, string templatePath)
        {
            List<Tuple<string, string>> fields = Columns(mFields);
            List<JObject> columns = Flatten(mColumns).ToList();
            using (XLWorkbook workbook = OpenWorkbook(templatePath))
            {
                IXLWorksheet sheet = workbook.Worksheet(1);
                int row = (sheet.LastRowUsed()?.RowNumber() ?? 0) + 1;
                for (int i = 0; i < fields.Count; i++)
                    sheet.Cell(row, i + 1).Value = fields[i].Item2;
                for (int i = 0; i < columns.Count; i++)
                    Colour(sheet.Cell(row, fields.Count + i + 1), columns[i]).Value = $"{columns[i]["id"]}: {columns[i]["title"]}";
                sheet.Row(row).Style.Font.Bold = true;
                foreach (JObject item in Flatten(mRows))
                {
                    List<string> links = columns.Select(c => LinkTitles(item, (int?)c["id"] ?? 0)).ToList();
                    bool linked = links.Any(l => l.Length > 0);
                    if ((linkFilter == TraceabilityLinkFilter.WithLinks && !linked) || (linkFilter == TraceabilityLinkFilter.WithoutLinks && linked))
                        continue;
                    row++;
                    for (int i = 0; i < fields.Count; i++)
                        sheet.Cell(row, i + 1).Value = Value(item, fields[i].Item1);
                    if (fields.Count > 0)
                        Colour(sheet.Cell(row, 1), item);
                    for (int i = 0; i < links.Count; i++)
                        sheet.Cell(row, fields.Count + i + 1).Value = links[i];
                }
                return Save(workbook);
            }
        }

        /// <summary>
        /// The horizontal matrix: one column per grid column, one row per grid row. In merge view a
        /// cell is merged with the one above while it and every cell left of it repeat.
        /// </summary>
        public MemoryStream HMExportToExcelData(string datasource, string columnStructure, bool isMergeView, string templatePath)
        {
            List<Tuple<string, string>> fields = Columns(Parse(columnStructure));
            List<JObject> rows = Parse(datasource).OfType<JObject>().ToList();
            using (XLWorkbook workbook = OpenWorkbook(templatePath))
            {
                IXLWorksheet sheet = workbook.Worksheet(1);
                int top = (sheet.LastRowUsed()?.RowNumber() ?? 0) + 1;
                for (int i = 0; i < fields.Count; i++)
                    sheet.Cell(top, i + 1).Value = fields[i].Item2;
                sheet.Row(top).Style.Font.Bold = true;
                string[][] values = rows.Select(r => fields.Select(f => Value(r, f.Item1)).ToArray()).ToArray();
                for (int r = 0; r < values.Length; r++)
                    for (int c = 0; c < fields.Count; c++)
                        sheet.Cell(top + r + 1, c + 1).Value = values[r][c];
                if (isMergeView)
                {
                    for (int c = 0; c < fields.Count; c++)
                    {
                        int start = 0;
                        for (int r = 1; r <= values.Length; r++)
                        {
                            if (r < values.Length && values[r][c].Length > 0 && Enumerable.Range(0, c + 1).All(k => values[r][k] == values[start][k]))
                                continue;
                            if (r - start > 1)
                                sheet.Range(top + start + 1, c + 1, top + r, c + 1).Merge().Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                            start = r;
                        }
                    }
                }
                return Save(workbook);
            }
        }

        private XLWorkbook OpenWorkbook(string templatePath)
        {
            XLWorkbook workbook = null;
            string path = templatePath?.Replace('\\', Path.DirectorySeparatorChar);
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                try
                {
                    workbook = new XLWorkbook(path);
                }
                catch (Exception ex)
                {
                    ErrorLog += $"Template {templatePath} not read: {ex.Message} ";
                }
            }
            workbook = workbook ?? new XLWorkbook();
            if (workbook.Worksheets.Count == 0)
                workbook.Worksheets.Add("Traceability");
            return workbook;
        }

        private static MemoryStream Save(XLWorkbook workbook)
        {
            var stream = new MemoryStream();
            workbook.SaveAs(stream);
            stream.Position = 0;
            return stream;
        }

        private static JArray Parse(string json)
        {
            return string.IsNullOrWhiteSpace(json) ? new JArray() : JArray.Parse(json);
        }

        /// <summary>The work items and, after each, its children (tree queries).</summary>
        private static IEnumerable<JObject> Flatten(JArray items)
        {
            foreach (JObject item in items.OfType<JObject>())
            {
                yield return item;
                if (item["childrens"] is JArray children)
                    foreach (JObject child in Flatten(children))
                        yield return child;
            }
        }

        /// <summary>(field, title) of each shown column; hidden grid columns are left out.</summary>
        private static List<Tuple<string, string>> Columns(JArray structure)
        {
            var columns = new List<Tuple<string, string>>();
            foreach (JToken column in structure)
            {
                if (column.Type == JTokenType.String)
                    columns.Add(Tuple.Create((string)column, (string)column));
                else if (column is JObject o && (bool?)o["hidden"] != true)
                {
                    string field = (string)(o["datafield"] ?? o["field"]);
                    columns.Add(Tuple.Create(field, (string)(o["text"] ?? o["title"]) ?? field));
                }
            }
            return columns;
        }

        /// <summary>A field of a work item or grid row, or one of its custom fields (Item1 name, Item2 value).</summary>
        private static string Value(JObject item, string field)
        {
            JToken value = string.IsNullOrEmpty(field) ? null : item.GetValue(field, StringComparison.OrdinalIgnoreCase);
            if (value == null && item["customFields"] is JArray custom)
                value = custom.FirstOrDefault(t => string.Equals((string)t["Item1"], field, StringComparison.OrdinalIgnoreCase))?["Item2"];
            return value == null || value.Type == JTokenType.Null ? string.Empty : value.ToString();
        }

        /// <summary>The titles of the item's links to the given work item, comma separated.</summary>
        private static string LinkTitles(JObject item, int id)
        {
            IEnumerable<JToken> links = (item["links"] as JArray) ?? new JArray();
            return string.Join(", ", links.Where(l => (int?)l["id"] == id).Select(l => (string)l["linkTitle"]).Distinct());
        }

        private IXLCell Colour(IXLCell cell, JObject item)
        {
            string colour;
            if (WITypeColor.TryGetValue((string)item["wiType"] ?? string.Empty, out colour) || WITypeColor.TryGetValue("default", out colour))
                cell.Style.Fill.BackgroundColor = XLColor.FromHtml("#" + colour);
            return cell;
        }
    }
}
