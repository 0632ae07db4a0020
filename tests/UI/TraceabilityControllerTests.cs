/*
 * Drives the Traceability controller's Excel exports and its session-cached matrices in process,
 * with ClosedXML reading back the workbooks it produces. Before each call, session entries are
 * seeded directly on the fake session. Template paths are encrypted the way the page sends them,
 * and they point at a file that does not exist, so the exports run without a template. The
 * background export writes into a folder under the temp download folder named by the job guid, and
 * the test deletes that folder afterwards. The link hooks and the job-result hook are checked
 * through the cached rows and the JSON they return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Mvc;
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;
using torneTo.Web.Common;
using torneTo.Web.UI.Areas.Traceability.Controllers;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Utilities;
using Xunit;

namespace torneTo.Tests.UI
{
    public class TraceabilityControllerTests
    {
        private static TraceabilityController Controller()
        {
            return UiTestContext.WithRequest(new TraceabilityController(), "/Traceability/Traceability/Traceability");
        }

        /// <summary>A template path as the page sends it: encrypted, base64-url encoded (here one that does not exist).</summary>
        private static string NoTemplate()
        {
            // Every part of DBHelper's connection vector goes into EncryptString; CommonController
            // then base64-url encodes the cipher text so that it fits in a URL.
            var v = DBHelper.ConnectionVector;
            return CommonController.ToBase64UrlEncode(CommonUtility.EncryptString("missing.xlsx", v.Key, v.SaltValue, v.Algorithm, v.PasswordIterations, v.InitVector, v.KeySize));
        }

        [Fact]
        public void HorizontalMatrixExportMergesRepeatedParentCells()
        {
            TraceabilityController controller = Controller();
            // An empty horizontal data source is stored under the session key the export test
            // relies on.
            controller.Session["horizontalTraceabilityDataSource"] = new HorizontalMatrixDataSource();
            // Three columns map to sheet columns A, B and C. The rows hold epic 1 twice and epic 2
            // once, all with the title "Login".
            string columns = "[{\"datafield\":\"id0\",\"text\":\"Epic\"},{\"datafield\":\"title0\",\"text\":\"Epic Title\"},{\"datafield\":\"id1\",\"text\":\"Feature\"}]";
            string rows = "[{\"id0\":1,\"title0\":\"Login\",\"id1\":10},{\"id0\":1,\"title0\":\"Login\",\"id1\":11},{\"id0\":2,\"title0\":\"Login\",\"id1\":12}]";

            // ExportToExcelHM returns a task, and .Result blocks until the workbook bytes are
            // ready.
            var file = Assert.IsType<FileContentResult>(controller.ExportToExcelHM("HM", columns, true, NoTemplate(), rows).Result);

            Assert.Equal("HM.xlsx", file.FileDownloadName);
            using (var workbook = new XLWorkbook(new MemoryStream(file.FileContents)))
            {
                IXLWorksheet sheet = workbook.Worksheet(1);
                // Row 1 holds each column's text ("Epic Title") and not its datafield ("title0").
                Assert.Equal("Epic Title", sheet.Cell("B1").GetString());
                // C3 is the second data row, whose feature id is 11.
                Assert.Equal("11", sheet.Cell("C3").GetString());
                // Epic 1 fills rows 2 and 3, so A2:A3 is merged, while epic 2 in row 4 stands
                // alone.
                Assert.Equal("A2:A3", sheet.Cell("A2").MergedRange().RangeAddress.ToString());
                // Same title under another epic: not merged across the epic boundary.
                Assert.Equal("B2:B3", sheet.Cell("B2").MergedRange().RangeAddress.ToString());
                // The child column C never merges, because its ids 10, 11 and 12 all differ.
                Assert.False(sheet.Cell("B4").IsMerged());
                Assert.False(sheet.Cell("C2").IsMerged());
            }
        }

        [Fact]
        public void ExportJobWritesTheIntersectionMatrixFile()
        {
            var grid = new TraceabilityGridDataSource
            {
                rowDataSource = new TraceabilityWIModelCollection
                {
                    new TraceabilityWIModel { id = 1, title = "Req A", wiType = "Requirement", links = new TraceabilityWILinkCollection { new TraceabilityWILink { id = 7, linkTitle = "Tested By" } } },
                    new TraceabilityWIModel { id = 3, title = "Req B", wiType = "Requirement" }
                },
                columnDataSource = new TraceabilityWIModelCollection { new TraceabilityWIModel { id = 7, title = "Login test", wiType = "Test Case" } }
            };
            // Only the id and title fields are exported, and the template path points at a missing
            // file.
            var model = new TraceabilityOperationsModel { FileName = "ITM", TemplatePath = NoTemplate(), ExportToExcelFieldData = "[\"id\",\"title\"]" };
            // A fresh guid names the job's output folder, so repeated runs do not collide.
            string guid = Guid.NewGuid().ToString();

            // The grid is passed in directly, with no session involved, and the URL carries its
            // placeholder unchanged.
            Controller().ExportToExcelAndEmail(model, guid, "http://127.0.0.1/app?[urlidattribute]", "alice@example.com", "token", grid);

            // The workbook lands in the temp download folder, in a subfolder named by the guid, as
            // FileName plus ".xlsx".
            string folder = Path.Combine(CommonUtility.GetTempDownloadFolder(), guid);
            try
            {
                using (var workbook = new XLWorkbook(Path.Combine(folder, "ITM.xlsx")))
                {
                    IXLWorksheet sheet = workbook.Worksheet(1);
                    Assert.Equal("title", sheet.Cell("B1").GetString());
                    // Each column item becomes a header of the form "id: title", so test case 7
                    // reads "7: Login test".
                    Assert.Equal("7: Login test", sheet.Cell("C1").GetString());
                    Assert.Equal("Req A", sheet.Cell("B2").GetString());
                    // Where Req A meets test 7, the cell shows the link title. Req B has no links,
                    // so C3 stays empty.
                    Assert.Equal("Tested By", sheet.Cell("C2").GetString());
                    Assert.Equal("", sheet.Cell("C3").GetString());
                }
            }
            finally
            {
                // The finally block removes the job folder even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void LinkEditsKeepBothEndsOfTheCachedMatrixInStep()
        {
            TraceabilityController controller = Controller();
            // The project info pairs Parent with its opposite, Child, which labels the other end
            // of a new link.
            controller.Session[Constants.SESSION_TFS_PROJECT_INFO] = new TfsProjectInfo
            {
                LinkTypes = new List<LinkTypeInfo> { new LinkTypeInfo { Name = "Parent", OppositeLinkName = "Child", LinkType = "System.LinkTypes.Hierarchy-Reverse" } }
            };
            var rows = new TraceabilityWIModelCollection { new TraceabilityWIModel { id = 1 }, new TraceabilityWIModel { id = 2 } };
            // The rows list is the same instance stored in session, so the assertions see every
            // edit made to the cached matrix.
            controller.Session["traceabilityDataSource"] = new TraceabilityGridDataSource { rowDataSource = rows };

            controller.AfterCreateLinkToExistingWorkItem(new LinkedWorkItemCollectionModel { new LinkedWorkItemModel { WorkItemId = 2 } }, "Parent", "1");

            // Item 1 gets a Parent link and item 2 the opposite Child link, and item 2's linkCount
            // rises to 1.
            Assert.Equal("Parent", Assert.Single(rows[0].links).linkTitle);
            Assert.Equal("Child", Assert.Single(rows[1].links).linkTitle);
            Assert.Equal(1, rows[1].linkCount);

            // Deleting with a lower-case "parent" still removes both ends, so link names match
            // regardless of case.
            controller.AfterDeleteLinkBetweenWorkItems("1", new List<int> { 2 }, "parent");

            Assert.Empty(rows[0].links);
            Assert.Empty(rows[1].links);
            Assert.Equal(0, rows[0].linkCount);
        }

        [Fact]
        public void HorizontalMatrixJobResultGivesTheCustomFieldsOfEachItemOnce()
        {
            var matrix = new HorizontalMatrixDataSource
            {
                new HorizontalMatrixWIModel
                {
                    // Item 5 carries one custom field, and its links repeat id 5 and add id 6.
                    id = 5, revisionId = 3, customFields = new List<Tuple<string, string>> { Tuple.Create("Risk", "High") },
                    links = new HorizontalMatrixDataSource { new HorizontalMatrixWIModel { id = 5 }, new HorizontalMatrixWIModel { id = 6 } }
                }
            };
            // The matrix is serialized inside a serialized job result, which is the shape AfterJob
            // receives.
            string result = CommonUtility.Serialize(new JobResultData { Status = JobStatusTypes.Success, Result = CommonUtility.Serialize(matrix) });
            TraceabilityController controller = Controller();

            // The "generateHMQueryType" job type selects the horizontal-matrix handling, with an
            // empty "{}" payload.
            OperationResult answer = controller.AfterJob("{}", result, "generateHMQueryType", "job-1", null);

            JObject data = JObject.FromObject(((JsonResult)answer.Tag).Data);
            Assert.False((bool)data["HasError"]);
            // CustomFieldsCollection is itself a JSON string. Its two entries, one holding Risk
            // "High" and one for id 6, show that the repeated id 5 is listed once.
            JArray fields = JArray.Parse((string)data["CustomFieldsCollection"]);
            Assert.Equal(2, fields.Count);
            Assert.Equal("High", (string)fields[0]["Risk"]);
            Assert.Equal(6, (int)fields[1]["id"]);
        }
    }
}
