using System;
using System.Web;
using torneTo.BAL;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.Services
{
    /// <summary>Project and baseline operations of the services app on the sample project, after Connect, as the UI calls them.</summary>
    public class BaselineProjectServiceTests
    {
        /// <summary>A signed-in session connected to the sample project (its own team, so its baselines are its own); the request stays current.</summary>
        private static string Connected()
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
        public void BaselineServiceListsTheBaselineFoldersOfTheProject()
        {
            string token = Connected();
            try
            {
                var store = (ISourceControl)BALCommon.GetPersistenceServer(tokenKey: token).BaselinePersistance;
                Assert.Equal(OperationStatusTypes.Success, store.ActiveRootDirectory.CreateFolder("Release 1").OperationStatus);
                ScItemCollection baselines = new BaselineService().GetAllBaselines(0);
                Assert.Equal("Release 1", Assert.Single(baselines).Name);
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
                Assert.Contains("/WI Baseline/Missing not found", fault.Message);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }
}
