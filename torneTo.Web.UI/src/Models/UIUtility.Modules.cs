/*
 * Maps component names to the file kind each stores, in both directions, and builds the audit log
 * export as an Excel workbook. GetFileTypesByComponent and GetComponentNameByFileType both read
 * the one ComponentFileTypes table, so a component added there is found both ways.
 * GetWIManagementComponent passes its arguments to GetComponent. The export writes a three-row
 * heading block, leaves row 4 empty, puts bold column headers in row 5 and one audit entry per row
 * from row 6, then returns the saved workbook's bytes.
 */
using System.Collections.Generic;
using System.IO;
using ClosedXML.Excel;
using System.Linq;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.Audit;

namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// The file kind (FileType name) that each component keeps on the server, and the way back.
    /// </summary>
    public static partial class UIUtility
    {
        /// <summary>
        /// Keys compare ordinally and ignore case, so "TORNETOWEBBASELINE" finds the same entry as
        /// the enum name. No FileType value appears twice, so the reverse lookup has at most one
        /// match.
        /// </summary>
        private static readonly Dictionary<string, FileType> ComponentFileTypes = new Dictionary<string, FileType>(System.StringComparer.OrdinalIgnoreCase)
        {
            { ComponentName.torneToWebBaseline.ToString(), FileType.Baselining },
            { ComponentName.torneToWebSimulation.ToString(), FileType.Simulation },
            { ComponentName.torneToWebUsecase.ToString(), FileType.Usecase },
            { ComponentName.torneToWebTraceability.ToString(), FileType.Traceability },
            { ComponentName.torneToWebReviewManagement.ToString(), FileType.ReviewManagement },
            { ComponentName.torneToWebModel.ToString(), FileType.Diagram },
            { ComponentName.torneToVstsQueriesSmartReport.ToString(), FileType.VstsQueriesSmartReport },
            { ComponentName.torneToVstsBacklogsSmartReport.ToString(), FileType.VstsBacklogsSmartReport },
            { ComponentName.torneToVstsTestPlanSmartReport.ToString(), FileType.VstsTestPlanSmartReport },
            { ComponentName.torneToWebQWizard.ToString(), FileType.QWizard },
            { ComponentName.torneToWebReporting.ToString(), FileType.Reporting },
            { ComponentName.torneToWebSmartNote.ToString(), FileType.SmartNote },
            { ComponentName.torneToWebSmartDocs.ToString(), FileType.SmartDocs },
            { ComponentName.torneToWebAliceBot.ToString(), FileType.AliceBot },
            { ComponentName.torneToWebVersionPackages.ToString(), FileType.VariantManagement }
        };

        /// <summary>The component's work-item hooks; null when it has none.</summary>
        public static IWIManagment GetWIManagementComponent(string componentName, ControllerContext controllerContext) => GetComponent<IWIManagment>(componentName, controllerContext);

        /// <summary>The FileType name of the component's files; empty for an unknown component.</summary>
        public static string GetFileTypesByComponent(string componentName)
        {
            FileType fileType;
            // The null check must come first, because Dictionary.TryGetValue throws on a null key.
            // A null or unlisted name gives string.Empty.
            return componentName != null && ComponentFileTypes.TryGetValue(componentName, out fileType) ? fileType.ToString() : string.Empty;
        }

        /// <summary>The component whose files are of this kind; empty when none is.</summary>
        public static string GetComponentNameByFileType(FileType fileType)
        {
            // This is a linear scan of the table. FirstOrDefault yields null for an unlisted kind,
            // and ?? turns that into string.Empty. The key comes back spelled as the ComponentName
            // enum member.
            return ComponentFileTypes.Where(x => x.Value == fileType).Select(x => x.Key).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// The audit log as an Excel workbook: the collection, its project administrator and the
        /// report date on top, then one row per audit entry.
        /// </summary>
        public static byte[] ExportAuditTrailToExcel(string collectionUrl, string projectAdmin, AuditTrail auditTrail, string createdDate)
        {
            // The workbook is disposed on return, after its bytes have been copied out.
            using (var workbook = new XLWorkbook())
            {
                IXLWorksheet sheet = workbook.Worksheets.Add("Audit Log");
                // Rows 1 to 3 each hold a label in column A and its value in column B.
                sheet.Cell(1, 1).Value = "Collection";
                sheet.Cell(1, 2).Value = collectionUrl;
                sheet.Cell(2, 1).Value = "Project Administrator";
                sheet.Cell(2, 2).Value = projectAdmin;
                sheet.Cell(3, 1).Value = "Created Date";
                sheet.Cell(3, 2).Value = createdDate;
                // The six headers go in row 5, columns A to F, which leaves row 4 as a gap.
                string[] headers = { "Time Stamp", "Actor", "Project", "Area", "Category", "Detail" };
                for (int column = 0; column < headers.Length; column++)
                    sheet.Cell(5, column + 1).Value = headers[column];
                // The bold range is sized by headers.Length, so adding a header widens it to
                // match.
                sheet.Range(5, 1, 5, headers.Length).Style.Font.Bold = true;
                int row = 6;
                // auditTrail and its AuditTrailInfoList must be non-null. An empty list leaves
                // only the heading and header rows.
                foreach (AuditTrailInfo info in auditTrail.AuditTrailInfoList)
                {
                    // The preformatted TimeStampString is used when present; otherwise TimeStamp's
                    // own ToString is written.
                    sheet.Cell(row, 1).Value = string.IsNullOrEmpty(info.TimeStampString) ? info.TimeStamp.ToString() : info.TimeStampString;
                    sheet.Cell(row, 2).Value = info.Actor;
                    sheet.Cell(row, 3).Value = info.ProjectName;
                    // Area and Category are written as their ToString text.
                    sheet.Cell(row, 4).Value = info.Area.ToString();
                    sheet.Cell(row, 5).Value = info.Category.ToString();
                    sheet.Cell(row, 6).Value = info.Detail;
                    row++;
                }
                // Widths are fitted after every row is written, so the longest value in each
                // column counts.
                sheet.Columns().AdjustToContents();
                using (var stream = new MemoryStream())
                {
                    workbook.SaveAs(stream);
                    // ToArray copies the whole written buffer whatever the stream's position after
                    // SaveAs.
                    return stream.ToArray();
                }
            }
        }
    }
}
