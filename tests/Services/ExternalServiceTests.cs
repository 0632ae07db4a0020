/*
 * Exercises ExternalService's API operations, plus one BaselineService call. Most calls run inside
 * InRequest, which builds a WCF operation context around a made-up request message so the
 * operation can read incoming HTTP properties. Connection fills each parameter object with one
 * fixed collection, project, team, user and token, so tests differ only in the fields they set.
 * Validation tests call the service directly, with parameters that carry no connection values, and
 * check the returned error codes and messages. Round-trip tests create baselines with a password
 * instead of the token and read them back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Web;
using Newtonsoft.Json;
using torneTo.BAL;
using torneTo.BAL.Models.ExternalService;
using torneTo.Web.Common;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.Services
{
    /// <summary>The public "api/..." operations of the services app: each call brings its own connection to the sample project.</summary>
    public class ExternalServiceTests
    {
        /// <summary>Runs the call inside a WCF request of the services app (and an ASP.NET request), as the host runs an operation.</summary>
        private static T InRequest<T>(Func<T> call)
        {
            // A request is built only when no ASP.NET context exists, so a context the caller
            // already set up is reused rather than replaced.
            if (HttpContext.Current == null) ServicesStartTests.Request();
            // The channel is only passed to OperationContextScope, which needs it to set
            // OperationContext.Current; nothing is sent through it.
            var channel = (IContextChannel)new WebChannelFactory<IExternalService>(new WebHttpBinding(), new Uri("http://127.0.0.1/Services/ExternalService.svc")).CreateChannel();
            try
            {
                using (new OperationContextScope(channel))
                {
                    var message = Message.CreateMessage(MessageVersion.None, "api");
                    // An empty request property is attached so code that reads the incoming HTTP
                    // request finds one.
                    message.Properties[HttpRequestMessageProperty.Name] = new HttpRequestMessageProperty();
                    // Reflection writes the first non-public instance field of type Message on the
                    // current context, so the operation sees this message's properties as its
                    // incoming ones.
                    typeof(OperationContext).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).First(f => f.FieldType == typeof(Message)).SetValue(OperationContext.Current, message);
                    return call();
                }
            }
            finally
            {
                // Done in finally so the channel and the ASP.NET context don't carry over to the
                // next test on this thread, even when the call throws.
                channel.Abort();
                HttpContext.Current = null;
            }
        }

        /// <summary>The sample project's connection with alice's access token.</summary>
        private static T Connection<T>(T param, string teamGuid = "5a1e0000-0000-0000-0000-000000000003") where T : ConnectionExternalParam
        {
            // Every connection field is overwritten, so values for these fields given in the
            // caller's initializer are lost; only the team can be varied.
            param.ServerUrl = "http://127.0.0.1/tfs";
            param.CollectionName = "DefaultCollection";
            param.CollectionId = "5a1e0000-0000-0000-0000-000000000001";
            param.ProjectUri = "5a1e0000-0000-0000-0000-000000000002";
            // The chained assignment gives RootFolder the same value as ProjectName.
            param.ProjectName = param.RootFolder = "SampleProject";
            param.TeamGuid = teamGuid;
            param.UserId = "alice";
            param.Domain = "SAMPLE";
            param.OAuthAccessToken = "alice-token";
            return param;
        }

        [Fact]
        public void ABaselineRequestIsCheckedBeforeTheConnection()
        {
            var service = new ExternalService();
            ExternalServiceResponse badLabel = service.CreateBaseline(new BaselineExternalParam { BaselineLabel = "R|1", Folder = "/" });
            Assert.Equal(8, badLabel.Error.Code);
            Assert.StartsWith("File name cannot contain", badLabel.Error.Message);
            // A valid label combined with UpdateIds is refused with code 9 instead.
            ExternalServiceResponse versions = service.CreateBaseline(new BaselineExternalParam { BaselineLabel = "R1", Folder = "/", UpdateIds = new[] { 3 } });
            Assert.Equal(9, versions.Error.Code);
            // Both a password and an access token are supplied, and the by-version operation
            // refuses the password.
            ExternalServiceResponse password = service.CreateBaselineByVersion(new BaselineExternalParam { UserPassword = "alice-pass", OAuthAccessToken = "alice-token" });
            Assert.Equal("Invalid authentication method. Use an access token instead of a password.", password.Error.Message);
        }

        [Fact]
        public void MissingConnectionValuesAreNamed()
        {
            // Only user, server, project name and folder are given, so the answer has no result,
            // code 1, and a message ending with the bracketed list of missing names.
            ExternalServiceGetAllBaselines answer = new ExternalService().GetAllBaselines(new AllBaselinesExternalParam { UserId = "alice", ServerUrl = "http://127.0.0.1/tfs", ProjectName = "SampleProject", Folder = "/" });
            Assert.Null(answer.Result);
            Assert.Equal(1, answer.Error.Code);
            Assert.EndsWith("(projectUri,projectName/rootFolder,teamGuid,collectionId)", answer.Error.Message);
        }

        [Fact]
        public void TheConnectionsTeamMustBeATeamOfTheProject()
        {
            ServicesStartTests.SignIn();
            // A fresh GUID makes a team that is not one of the project's.
            string otherTeam = Guid.NewGuid().ToString();
            ExternalServiceBaselineInfos answer = InRequest(() => new ExternalService().GetBaselineInfo(Connection(new BaselineExternalParam { BaselineLabel = "R1", Folder = "/" }, otherTeam)));
            Assert.Equal(5, answer.Error.Code);
            // With IsDefaultTeam set, the same unknown team fails with a named message rather than
            // the code 5 answer.
            answer = InRequest(() => new ExternalService().GetBaselineInfo(Connection(new BaselineExternalParam { BaselineLabel = "R1", Folder = "/", IsDefaultTeam = true }, otherTeam)));
            Assert.Equal("Unable to validate default team GUID.", answer.Error.Message);
        }

        [Fact]
        public void ABaselinesInfoForTheApiIsItsSummaryWithItsWorkItems()
        {
            // Sets up the connected session that BaselineService reads; here the business service
            // is called directly, not through ExternalService.
            BaselineProjectServiceTests.Connected();
            List<WebApiBaselineInfo> infos = InRequest(() =>
            {
                var service = new BaselineService();
                // Creates a baseline of work items 1 and 2 with a description, in folder "/", for
                // the lookup below to find.
                Assert.NotNull(service.CreateBaseline(new Baseline { BaselineLabel = "R1", RelServerPath = "/", SelectedWisIds = new List<int> { 1, 2 }, Properties = new BaselineProperties { Description = "first" } }, 0));
                // As ExternalService.GetBaselineInfo and GenerateBaselineSmartReport ask for it.
                OperationResult result = service.ExternalGetBaselineInfo(new BaselineExternalParam { BaselineLabel = "R1", Folder = "/", ProjectUri = "5a1e0000-0000-0000-0000-000000000002", CollectionId = "5a1e0000-0000-0000-0000-000000000001", Expand = true });
                // The operation hands back its list through the result's Tag, which is cast back
                // to the API info type.
                return (List<WebApiBaselineInfo>)result.Tag;
            });
            WebApiBaselineInfo info = Assert.Single(infos);
            Assert.Equal("first", info.Description);
            // Ids are sorted before comparing, so the order in which work items come back does not
            // matter.
            Assert.Equal(new[] { 1, 2 }, info.workItemsInfo.Select(item => item.WorkItemId).OrderBy(id => id));
        }

        /// <summary>The API as a client calls it with a user name and password: a baseline is made of two work items, and its info answers it.</summary>
        [Fact]
        public void ABaselineIsCreatedAndReadBackWithAPassword()
        {
            // A random six-hex-digit suffix keeps the label unique across runs, so the read-back
            // finds only this test's baseline.
            string label = "API" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Func<BaselineExternalParam, BaselineExternalParam> withPassword = param =>
            {
                // Connection fills the token, which is then cleared so the request carries only
                // the password.
                Connection(param).OAuthAccessToken = null;
                param.UserPassword = "alice-pass";
                return param;
            };
            // Work items 2 and 3, each at revision 1, form the baseline.
            ExternalServiceResponse created = InRequest(() => new ExternalService().CreateBaseline(withPassword(new BaselineExternalParam { BaselineLabel = label, Folder = "/", WorkItemIds = new[] { 2, 3 }, RevisionIds = new[] { 1, 1 }, Description = "by the API" })));
            Assert.Null(created.Error);
            ExternalServiceBaselineInfos infos = InRequest(() => new ExternalService().GetBaselineInfo(withPassword(new BaselineExternalParam { BaselineLabel = label, Folder = "/" })));
            Assert.Null(infos.Error);
            // Label, work item count and description are joined so one comparison checks all
            // three; the count 2 matches the two ids given.
            Assert.Equal(new[] { label + " 2 by the API" }, infos.Result.Select(info => info.BaselineLabel + " " + info.WorkItemsCount + " " + info.Description));
        }

        /// <summary>A folder's baselines leave out those of a folder whose name begins with the folder's name.</summary>
        [Fact]
        public void AFoldersBaselinesAreOnlyThoseUnderIt()
        {
            // A unique folder; its sibling with a trailing "0" shares its prefix, for example
            // "/Fab12cd" and "/Fab12cd0".
            string folder = "/F" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // One baseline labelled "B" is created in each of the two folders.
            foreach (string inFolder in new[] { folder, folder + "0" })
            {
                BaselineExternalParam param = Connection(new BaselineExternalParam { BaselineLabel = "B", Folder = inFolder, WorkItemIds = new[] { 2 }, RevisionIds = new[] { 1 }, UserPassword = "alice-pass" });
                param.OAuthAccessToken = null;
                Assert.Null(InRequest(() => new ExternalService().CreateBaseline(param)).Error);
            }
            AllBaselinesExternalParam all = Connection(new AllBaselinesExternalParam { Folder = folder, UserPassword = "alice-pass" });
            all.OAuthAccessToken = null;
            ExternalServiceGetAllBaselines answer = InRequest(() => new ExternalService().GetAllBaselines(all));
            // Only the exact folder may come back; a prefix match would also list the "0" folder.
            Assert.Equal(new[] { folder }, answer.Result.Select(baseline => baseline.FolderName));
        }

        [Fact]
        public void AReportIsDownloadedByItsIdUnderItsReportName()
        {
            string id = Guid.NewGuid().ToString();
            // The report file is written to the temp directory as "<id>.html", matching the file
            // part of the cached value.
            File.WriteAllText(Path.Combine(Path.GetTempPath(), id + ".html"), "<p>report</p>");
            // As GenerateSmartReport leaves a report: "<file>|<download name>" under "api-<id>" for a day.
            RedisHelper.SaveInCache("api-" + id, JsonConvert.SerializeObject(id + ".html|Sprint.html"), TimeSpan.FromMinutes(1));
            InRequest(() =>
            {
                using (var reader = new StreamReader(new ExternalService().DownloadArtifact(id)))
                {
                    Assert.Equal("<p>report</p>", reader.ReadToEnd());
                }
                // The header is read from the outgoing response of the web operation context that
                // InRequest's scope provides.
                Assert.Equal("inline; filename=Sprint.html", WebOperationContext.Current.OutgoingResponse.Headers["content-disposition"]);
                // An id with no cache entry gives null, and the same outgoing response is set to
                // 404.
                Assert.Null(new ExternalService().DownloadArtifact(Guid.NewGuid().ToString()));
                Assert.Equal(HttpStatusCode.NotFound, WebOperationContext.Current.OutgoingResponse.StatusCode);
                // InRequest needs a value to return; this one is discarded.
                return 0;
            });
        }
    }
}
