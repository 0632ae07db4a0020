/*
 * Tests CommonService's listings of default and saved files and its report generation, each
 * against the connected sample project. Each test except the last first calls
 * ReviewManagementServiceTests.Connect, then runs the service directly, and clears
 * HttpContext.Current in a finally block so no request context carries over to later tests. Two
 * report tests take their Word template from the ReviewResultsReport listing itself, so a template
 * is always one the service offers. The last test instead hosts CommonService over HTTP and sends
 * the session token as the tokenkey header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using torneTo.Tests.UI;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.Services
{
    /// <summary>CommonService's listings of the workspace's default and saved files, on the sample project, as the UI reads them.</summary>
    public class CommonServiceTests
    {
        /// <summary>
        /// The SmartDocs rule-set listing must hold exactly one default file, Basic.xml, and must
        /// also hold a rule set that the user uploaded through WordImportService.
        /// </summary>
        [Fact]
        public void TheWordImportRuleSetListingNamesTheDefaultAndTheUsersSavedRuleSet()
        {
            ReviewManagementServiceTests.Connect();
            try
            {
                // A random eight-character suffix, as in "Mine 3f2a9c1b.xml", gives each run a
                // file name no earlier run left, so the Contains check can only match this run's
                // upload.
                string saved = "Mine " + Guid.NewGuid().ToString("N").Substring(0, 8) + ".xml";
                // The uploaded rule set is a minimal valid one that maps Heading1 to a Feature's
                // Title.
                new WordImportService().UploadRulesetFile(new UploadFile { FileName = saved, FileData = Encoding.UTF8.GetBytes("<RulesSets><Heading1 WiType=\"Feature\" Property=\"Title\"/></RulesSets>") });

                WordImportRuleset ruleSets = new CommonService().GetWordImportConfigurationData(FileType.SmartDocs);
                // Assert.Single fails unless exactly one default file is listed; only its file
                // name is compared, so the folder it sits in does not matter.
                Assert.Equal("Basic.xml", Path.GetFileName(Assert.Single(ruleSets.DefaultRulesetFile)));
                Assert.Contains(ruleSets.RulesetFiles, file => Path.GetFileName(file) == saved);
            }
            finally
            {
                // HttpContext.Current is cleared here, whether or not the asserts passed, so later
                // tests start with no request context.
                HttpContext.Current = null;
            }
        }

        /// <summary>A report takes a Word template that the template listing offers; a document kept elsewhere is no template.</summary>
        [Fact]
        public void AReportTakesAListedTemplateButNoDocumentOutsideTheTemplateFolders()
        {
            ReviewManagementServiceTests.Connect();
            // The stray document goes under the temp folder with a new name, so it cannot lie
            // inside any template folder.
            string elsewhere = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".docx");
            try
            {
                var service = new CommonService();
                // This takes the first .docx file of the ReviewResultsReport listing; First throws
                // if the listing is empty.
                string listed = service.GetFoldersAndFilesByConfiguration(new[] { ".docx" }, SelectFilePluginConfig.ReviewResultsReport).SelectMany(folder => folder.Files).First().FilePath;
                // Each call builds parameters with a fresh report name, so the accepted call and
                // the refused call never share a report name.
                Func<string, ReportGenerationParameters> report = template => new ReportGenerationParameters { Data = "<p>Report body</p>", ReportName = "Report " + Guid.NewGuid().ToString("N"), ReportOutputType = ReportOutputType.docx, TemplatePath = template };
                Assert.True(service.GenerateBaselineSmartReport(report(listed)).Success);

                // A real Word document is written there, so the refusal depends only on where the
                // file lies, not on what it contains.
                File.WriteAllBytes(elsewhere, BAL.WordImportTests.Docx().ToArray());
                // The same request, pointing at a file outside the listed folders, must throw
                // ArgumentException rather than make a report.
                Assert.Throws<ArgumentException>(() => service.GenerateBaselineSmartReport(report(elsewhere)));
            }
            finally
            {
                // File.Delete does nothing when the file is missing, so this cleanup also holds if
                // the test failed before writing the file.
                File.Delete(elsewhere);
                HttpContext.Current = null;
            }
        }

        /// <summary>A Word report that waits on its document's save ends, unmade, once the save's running mark lapses.</summary>
        [Fact]
        public void AWordReportWaitingOnASaveEndsWhenTheSavesRunningMarkLapses()
        {
            ReviewManagementServiceTests.Connect();
            try
            {
                var service = new CommonService();
                string listed = service.GetFoldersAndFilesByConfiguration(new[] { ".docx" }, SelectFilePluginConfig.ReviewResultsReport).SelectMany(folder => folder.Files).First().FilePath;
                string docGuid = Guid.NewGuid().ToString("N");
                // This marks the document's save as Running in the cache for two seconds; once the
                // entry expires, the waiting report has to give up.
                RedisHelper.SaveInCache(docGuid, torneTo.BAL.BalCommonUtility.TaskResult.Running.ToString(), TimeSpan.FromSeconds(2));

                // The report runs on its own task, so a wait that never ends makes the Wait below
                // fail instead of hanging the test.
                var report = Task.Run(() => service.GenerateSmartReport(new ReportGenerationParameters { DocGuid = docGuid, ReportName = "Report " + docGuid, ReportOutputType = ReportOutputType.docx, TemplatePath = listed }));
                // Thirty seconds leaves plenty of room for a mark that lapses after two.
                Assert.True(report.Wait(TimeSpan.FromSeconds(30)));
                // The report ends unmade, so Success is false.
                Assert.False(report.Result.Success);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>The SmartNote template listing offers the default template, and a SmartNote report of two items made with it holds their titles.</summary>
        [Fact]
        public void TheSmartNoteTemplateListingOffersATemplateThatReportsTheItems()
        {
            ReviewManagementServiceTests.Connect();
            try
            {
                SmartReportConfiguration templates = new CommonService().GetSmartReportConfigurationData(FileType.SmartNote, "Xml");
                // Concat and then Single require exactly one template across both lists, wherever
                // the service files it.
                string template = templates.XmlFiles.Concat(templates.OtherXmlFiles).Single();

                // Work items 2 and 3 are the sample project's items whose titles are checked
                // below.
                ExportFileResult report = new ProjectService().GetSmartReportHtmlByWorkItemId(new SmartReportParamCollection
                {
                    WorkItemList = new List<SmartReportParam> { new SmartReportParam { WorkItemId = 2 }, new SmartReportParam { WorkItemId = 3 } },
                    AllWorkItemIDs = new List<int> { 2, 3 }, ReportFilePath = template, CssFilePath = string.Empty, DefaultWorkItemURL = "http://127.0.0.1/wi/", FileCreationDateTime = "01/01/2026"
                }, 0);
                Assert.True(report.Success);
                Assert.Contains("User signs in with a password", report.Html);
                Assert.Contains("User resets the password", report.Html);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>The work items' comparison state is answered on its route, as the screens ask for it.</summary>
        [Fact]
        public void TheWorkItemsComparisonStateIsAnsweredOnItsRoute()
        {
            // The token comes from a signed-in, connected session; it travels in the tokenkey
            // header.
            string token = BaselineProjectServiceTests.Connected();
            // The context is cleared so the hosted service reads only the headers of the HTTP
            // request.
            HttpContext.Current = null;
            // Disposing the host closes it, so its port is free again after the test.
            using (ServiceHost host = ScreensOverTheServicesHostTests.Host<CommonService>(UiTestContext.FreePort()))
            using (var client = new WebClient())
            {
                client.Headers["tokenkey"] = token;
                client.Headers["Content-Type"] = "application/json";
                // The body is a JSON string that itself holds a JSON array,
                // [{"WorkItemId":1,"SourceRevisionNumber":1}], so the operation receives it as one
                // string parameter.
                string answer = client.UploadString(host.BaseAddresses[0] + "/workitem/comparision/state", "\"[{\\\"WorkItemId\\\":1,\\\"SourceRevisionNumber\\\":1}]\"");
                Assert.Contains("WorkItemId", answer);
            }
        }
    }
}
