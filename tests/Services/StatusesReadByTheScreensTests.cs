/*
 * Checks that three services report their outcomes under the WAStatusCode values their screens
 * read: a baseline label used twice, a rename job, and an email with no recipients. All three
 * calls run inside BaselineProjectServiceTests.InCall, which supplies the baseline service.
 */
using System.Collections.Generic;
using System.ServiceModel.Web;
using Newtonsoft.Json;
using torneTo.BAL;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.Services
{
    public class StatusesReadByTheScreensTests
    {
        /// <summary>
        /// Each answer under the WAStatusCode name its screen reads: a label taken (CommonController.CreateBaseline reads
        /// BaselineAlreadyExist), the rename job (BaseController.AfterRenameOperation), a mail to no one (CommonController
        /// .ImpactAnalyzerEmailSend reads Failure).
        /// </summary>
        [Fact]
        public void ALabelTakenARenameAndAnUnsentMailAnswerTheStatusesTheirScreensRead()
        {
            BaselineProjectServiceTests.InCall(service =>
            {
                var baseline = new Baseline { BaselineLabel = "Release 1", RelServerPath = "/", SelectedWisIds = new List<int> { 1 }, Properties = new BaselineProperties() };
                Assert.NotNull(service.CreateBaseline(baseline, 0));
                // Creating the same label a second time throws WebFaultException, whose
                // Detail.Status carries the code.
                var taken = Assert.Throws<WebFaultException<ExceptionDetails>>(() => service.CreateBaseline(baseline, 0));
                Assert.Equal(WAStatusCode.BaselineAlreadyExist, (WAStatusCode)taken.Detail.Status);

                // The rename targets the baseline just created, at /Release 1.baseline. Rename
                // returns JSON whose Result field is cast to WAStatusCode.
                string rename = JsonConvert.SerializeObject(new RenameJobData { Type = "Baselining", RelServerPath = "/Release 1.baseline", ParentFolderPath = "/", OldValue = "Release 1", NewValue = "Release 2" });
                Assert.Equal(WAStatusCode.ResourceRenameSuccess, (WAStatusCode)JsonConvert.DeserializeObject<RenameJobResult>(new ResourceService().Rename(false, rename)).Result);

                // An empty EmailTo list is answered with Failure as a return value, not as an
                // exception.
                Assert.Equal(WAStatusCode.Failure, new CommonService().SendEmail(new EmailInfo { EmailTo = new List<string>(), EmailContent = "impact" }));
            });
        }
    }
}
