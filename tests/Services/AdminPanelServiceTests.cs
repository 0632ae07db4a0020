using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using Newtonsoft.Json;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.Audit;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.Services
{
    /// <summary>The admin panel's jobs as the UI calls them: collection settings, the signed-in user's effective rights, and the diagnostic.</summary>
    public class AdminPanelServiceTests
    {
        static AdminPanelServiceTests()
        {
            // The default settings structure, which the services read through MapPath on first use (the tests' requests map no path).
            typeof(CommonUtility).GetField("defaultJsonRootSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null,
                JsonConvert.DeserializeObject<RootSettings>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "DefaultSettings", "iG4TFSSystemSettings.json")), new ModuleConverter()));
        }

        private static CollectionSettings Read(AdminPanelService service)
        {
            return JsonConvert.DeserializeObject<CollectionSettings>(service.GetCollectionSettingsByName(), new ModuleConverter());
        }

        [Fact]
        public void CollectionSettingsAreSavedAndReadBack()
        {
            // A collection of its own: its settings start as the shipped defaults' DummyCollection.
            ServicesStartTests.Request("tokenkey", ServicesStartTests.SignIn(), "CollectionId", Guid.NewGuid().ToString(), "CollectionName", "DefaultCollection", "ModuleType", "GeneralSettings");
            try
            {
                var service = new AdminPanelService();
                var general = (GeneralSettings)Read(service).UserSettings.GeneralSettings;
                Assert.Equal("dd-MMM-yyyy", general.DatePattern.ConfigField.Single(field => field.Name == "DatePattern").Value);
                general.DatePattern.ConfigField.Single(field => field.Name == "DatePattern").Value = "yyyy-MM-dd";
                Assert.True(service.UpdateCollectionSettings(JsonConvert.SerializeObject(general)));
                general = (GeneralSettings)Read(service).UserSettings.GeneralSettings;
                Assert.Equal("yyyy-MM-dd", general.DatePattern.ConfigField.Single(field => field.Name == "DatePattern").Value);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>The admin panel's UTC option (IsUtcApply of the date-time settings, shipped off) is the one the services' dates take.</summary>
        [Fact]
        public void TheUtcOptionReachesTheServicesDates()
        {
            ConfigField utc = ((GeneralSettings)SettingsHelper.iG4TFSSettings.UserSettings.GeneralSettings).DateTimePatternConfigurations.ConfigField.Single(field => field.Name == "IsUtcApply");
            string shipped = utc.Value;
            Assert.False(CommonUtility.GetUtcApplySetting(string.Empty, "DefaultCollection"));
            utc.Value = "true";
            try
            {
                Assert.True(CommonUtility.GetUtcApplySetting(string.Empty, "DefaultCollection"));
            }
            finally
            {
                utc.Value = shipped;
            }
        }

        [Fact]
        public void AuditTrailEntriesAreAppendedInOrderAndReadBack()
        {
            string collectionId = Guid.NewGuid().ToString();
            ServicesStartTests.Request("tokenkey", ServicesStartTests.SignIn(), "collectionId", collectionId, "collectionName", "DefaultCollection");
            try
            {
                var service = new AdminPanelService();
                foreach (string detail in new[] { "first", "second" })
                {
                    Assert.True(service.UpdateAuditTrail(collectionId, new List<AuditTrailInfo> { new AuditTrailInfo { Actor = "alice", Detail = detail } }));
                }
                AuditTrail trail = service.FetchAuditTrail(0);
                Assert.Equal(new[] { "first", "second" }, trail.AuditTrailInfoList.Select(info => info.Detail));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void TheSignedInUsersEffectiveRightsNameTheShippedFeatures()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                EffectivePersmission[] rights = new RightManagementService().GetTfsUserEffectiveRights();
                // Permissions are not applied in the shipped settings, so every feature is allowed.
                Assert.Contains(rights, right => right.Permission.FeatureId == "torneTo.Web.Review.Permissions.Toolbar.AuditReportGeneration" && right.Permission.State == PermissionState.Allow);
                Assert.Contains(rights, right => right.Permission.FeatureId == "torneTo-Web-SmartDocs");
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>The sample's groups, then one group's features and permissions, as stored for it on first use.</summary>
        [Fact]
        public void AGroupsFeaturesAndPermissionsAreAnswered()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                var service = new RightManagementService();
                TfsGroup admins = service.GetTfsGroupsAndTeams().First(group => group.Name == "Project Collection Administrators");
                TfsGroup group = service.GetFeaturesAndPermissions(admins.GroupGuid.ToString()).RightManagementDefaultFeatures.TfsGroupCollection.Single();
                // An admin group is stored with every default right allowed.
                FeaturesGroups newFile = group.ModulesGroups.Single(module => module.SectionId == "torneTo-Web-SmartDocs").FeaturesGroups.First(features => features.Name == "New file");
                Assert.Equal(PermissionState.Allow.ToString(), newFile.Value);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>A project group's members get the collection groups' rights through it, and a Deny saved for the group
        /// (as the admin panel saves it) reaches them.</summary>
        [Fact]
        public void ADenySavedForAProjectGroupReachesItsMembersRights()
        {
            BaselineProjectServiceTests.Connected();
            var service = new RightManagementService();
            TfsGroup contributors = service.GetTfsGroupsAndTeams().First(group => group.Name == "[SampleProject]\\Contributors");
            var project = new Guid("5a1e0000-0000-0000-0000-000000000002");
            var featureGroups = new System.Collections.Generic.List<string> { "torneTo.Web.Review.Permissions.Toolbar" };
            try
            {
                service.GetFeaturesAndPermissions(contributors.GroupGuid.ToString());
                TfsUserInfo bob = contributors.MemberTfsUsers.Single(user => user.AccountName == "bob");
                Func<PermissionState> auditReport = () => BALCommon.GetPersistenceServer().RightManagementPersistence.GetUserFeatureRights(bob, project.ToString())
                    .Single(right => right.Permission.FeatureId == "torneTo.Web.Review.Permissions.Toolbar.AuditReportGeneration").Permission.State;
                Assert.Equal(PermissionState.Allow, auditReport());
                Assert.True(service.SetGroupPermissions(featureGroups, contributors.GroupGuid, "Deny", project));
                Assert.Equal(PermissionState.Deny, auditReport());
            }
            finally
            {
                service.SetGroupPermissions(featureGroups, contributors.GroupGuid, "Allow", project);
                HttpContext.Current = null;
            }
        }

        /// <summary>A work item type's fields, listed for a password sign-in, carry their allowed values.</summary>
        [Fact]
        public void AWorkItemTypesFieldsCarryTheirAllowedValuesForAPasswordSignIn()
        {
            // The values come through the server's field cache, which the listing fills: one that an earlier run filled is not this one's.
            RedisHelper.RemoveFromCache("http://127.0.0.1/tfs/DefaultCollection | IsWiTypeFieldInstanceExist");
            ServicesStartTests.Request("tokenkey", ServicesStartTests.SignIn(), "SetServerUri", HttpUtility.UrlEncode("http://127.0.0.1/tfs/DefaultCollection"), "WorkItemType", "User Story");
            try
            {
                WorkItemFieldsInfo state = new AdminPanelService().GetWorkItemFieldsByWorkItemType().Single(field => field.ReferenceName == "System.State");
                Assert.Equal(new[] { "New", "Active", "Resolved", "Closed" }, state.AllowedValues);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void TheDiagnosticFindsTheSignedInServerReachableWhenItAnswers()
        {
            BaselineProjectServiceTests.Connected();
            // The sample's server address answers over HTTP where ./start.sh runs (the stand-in's address in its nginx).
            try
            {
                DiagnosticsInfo diagnostics = new ServiceMetadata().Diagnostics();
                Assert.True(diagnostics.IsTfsServerAccessible);
                Assert.True(diagnostics.IsRedisRunning);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }
}
