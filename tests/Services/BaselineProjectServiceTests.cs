using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Web;
using torneTo.BAL;
using torneTo.Web.Common;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.Services
{
    /// <summary>Project and baseline operations of the services app on the sample project, after Connect, as the UI calls them.</summary>
    public class BaselineProjectServiceTests
    {
        /// <summary>A signed-in session connected to the sample project (its own team, so its baselines are its own); the request stays current.</summary>
        internal static string Connected()
        {
            string token = ServicesStartTests.SignIn();
            ServicesStartTests.Request("tokenkey", token, "SetServerUri", "http://127.0.0.1/tfs/DefaultCollection", "SetProjectUri", "5a1e0000-0000-0000-0000-000000000002",
                "ScRootFolder", "SampleProject", "connectedteamfolder", "Team " + Guid.NewGuid().ToString("N"), "connectedteamguid", "5a1e0000-0000-0000-0000-000000000003",
                "SetCollectionName", "DefaultCollection", "collectionId", "5a1e0000-0000-0000-0000-000000000001");
            Assert.NotNull(new AuthenticationService().Connect());
            return token;
        }

        [Fact]
        public void ProjectServiceListsTheWorkItemTypesOfTheSampleProject()
        {
            Connected();
            try
            {
                string json = new ProjectService().GetWorkItemFieldsWithWorkItemTypes();
                Assert.Contains("System.Title", json);
                Assert.Contains("Bug", json);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void ExternalBaselineLookupOfAMissingBaselineIsAFault()
        {
            Connected();
            try
            {
                var query = new BaselineExternalParam { BaselineLabel = "Missing", ProjectUri = "5a1e0000-0000-0000-0000-000000000002", CollectionId = "5a1e0000-0000-0000-0000-000000000001", Folder = "/" };
                var fault = Assert.Throws<CustomWebServiceException>(() => new BaselineService().ExternalGetBaselineInfo(query));
                Assert.Contains("/WI Baseline/Missing.baseline not found", fault.Message);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void BaselineServiceCreatesABaselineOfTheSampleProjectReadsItBackAndRenamesIt()
        {
            Connected();
            // The WCF request around the call, as the services app has it: CreateBaseline reads its hyperlink headers from it.
            var channel = (IContextChannel)new WebChannelFactory<IBaselineService>(new WebHttpBinding(), new Uri("http://127.0.0.1/Services/BaselineService.svc")).CreateChannel();
            try
            {
                using (new OperationContextScope(channel))
                {
                    var message = Message.CreateMessage(MessageVersion.None, "CreateBaseline");
                    message.Properties[HttpRequestMessageProperty.Name] = new HttpRequestMessageProperty();
                    typeof(OperationContext).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).First(f => f.FieldType == typeof(Message)).SetValue(OperationContext.Current, message);
                    var service = new BaselineService();
                    var baseline = new Baseline { BaselineLabel = "Release 1", RelServerPath = "/", SelectedWisIds = new List<int> { 1, 2 }, Properties = new BaselineProperties { Description = "first" } };
                    Assert.NotNull(service.CreateBaseline(baseline, 0));
                    ScItem item = Assert.Single(service.GetAllBaselines(0));
                    Baseline read = service.GetBaseline(item.RelServerPath, 0);
                    Assert.Equal(new[] { 1, 2 }, read.WorkItemInfos.Select(info => info.WorkItemId).OrderBy(id => id).ToArray());
                    Assert.Equal(WAStatusCode.Success, service.RenameBaseline(item.RelServerPath, new Baseline { BaselineLabel = "Release 2" }));
                    Assert.EndsWith("Release 2", Assert.Single(service.GetAllBaselines(0)).Name);
                }
            }
            finally
            {
                channel.Abort();
                HttpContext.Current = null;
            }
        }
    }
}
