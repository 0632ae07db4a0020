/*
 * Runs the Excel folder export in a separate domain whose WorkspaceFolder setting points to a
 * fresh temp folder. The probe first saves a two-sheet template where the export looks for it,
 * then exports. The test opens the returned bytes with ClosedXML and checks the filled cells.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ClosedXML.Excel;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.ExportExcel;
using Xunit;

namespace torneTo.Tests.Common
{
    public class ExportFolderDetailsToExcelTests
    {
        public class Probe : MarshalByRefObject
        {
            /// <summary>Puts a two-sheet template where the export looks for it, then exports.</summary>
            public byte[] Export()
            {
                // The template sits under the workspace at torneTo4TFS/Templates/BrowsePageExport
                // Templates/Default/FolderDetailsTemplate.xlsx.
                string templateFolder = Path.Combine(CommonUtility.WorkspaceFolder, "torneTo4TFS", "Templates", "BrowsePageExport Templates", "Default");
                Directory.CreateDirectory(templateFolder);
                using (var template = new XLWorkbook())
                {
                    // The test later checks that this label in F19 survives the export.
                    template.AddWorksheet("Folder").Cell("F19").Value = "Source folder";
                    template.AddWorksheet("Files").Cell("A1").Value = "Folder";
                    template.SaveAs(Path.Combine(templateFolder, "FolderDetailsTemplate.xlsx"));
                }
                // The third file has "N/A" as its name and no dates or URL, standing for an empty
                // folder.
                var details = new ExportFolderDetailsToExcel
                {
                    SourceFolder = "$/Proj/Docs",
                    NoOfFiles = 2,
                    CreatedBy = "alice",
                    CreatedDate = "2026-01-02",
                    ProjectTeamUrl = "http://server/Proj",
                    Files = new List<ExportFileDetailsToExcel>
                    {
                        new ExportFileDetailsToExcel { FolderPath = "$/Proj/Docs", FileName = "a.docx", CreatedDate = "c1", ModifiedDate = "m1", FileUrl = "http://server/a" },
                        new ExportFileDetailsToExcel { FolderPath = "$/Proj/Docs", FileName = "b.docx", CreatedDate = "c2", ModifiedDate = "m2", FileUrl = "http://server/b" },
                        new ExportFileDetailsToExcel { FolderPath = "$/Proj/Empty", FileName = "N/A" }
                    }
                };
                // The export returns the workbook as bytes rather than a path.
                return CommonUtility.ExportFolderDetailsToExcel("export.xlsx", details);
            }
        }

        [Fact]
        public void FolderExportFillsTheTemplateCells()
        {
            string workspace = Path.Combine(Path.GetTempPath(), "ws-" + Guid.NewGuid());
            // The setting is in place before the probe is created, so CommonUtility reads the temp
            // folder.
            byte[] bytes = SettingsDomain.Create<Probe>("WorkspaceFolder", workspace).Export();

            Assert.NotNull(bytes);
            using (var workbook = new XLWorkbook(new MemoryStream(bytes)))
            {
                IXLWorksheet folder = workbook.Worksheet(1), files = workbook.Worksheet(2);
                Assert.Equal("Source folder", folder.Cell("F19").GetString());
                // Row 20 of the folder sheet holds, from column F, the source folder, the file
                // count as a number and the creator. G17 holds the team URL as a hyperlink.
                Assert.Equal("$/Proj/Docs", folder.Cell("F20").GetString());
                Assert.Equal(2, folder.Cell("G20").GetDouble());
                Assert.Equal("alice", folder.Cell("H20").GetString());
                Assert.Equal("http://server/Proj", folder.Cell("G17").GetHyperlink().ExternalAddress.ToString());
                // The files sheet has one row per file from row 2, with the name in B and the URL
                // in E. Consecutive rows of the same folder path share a merged A cell, as A2:A3.
                Assert.Equal("a.docx", files.Cell("B2").GetString());
                Assert.Equal("b.docx", files.Cell("B3").GetString());
                Assert.Equal("http://server/b", files.Cell("E3").GetString());
                Assert.True(files.Range("A2:A3").IsMerged());
                Assert.Equal("$/Proj/Empty", files.Cell("A4").GetString());
                // An "N/A" file name is written as an empty cell, while its folder path still
                // shows.
                Assert.Equal("", files.Cell("B4").GetString());
                // The workspace is not left holding a file named export.xlsx.
                Assert.False(File.Exists(Path.Combine(workspace, "export.xlsx")));
            }
        }
    }
}
