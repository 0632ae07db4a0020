/*
 * Tests of BaselineRepository against the sample project. Connect builds the settings and
 * credential dictionaries that PersistenceServerFactory takes and casts the Tag of its result to
 * the persistence server; the other test classes here connect through it too. One test reads a
 * work item with its revision history. The other two get their server from BALCommon after
 * BaselineProjectServiceTests.Connected, and set HttpContext.Current back to null in a finally
 * block so that no context they leave carries into later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using torneTo.BAL;
using torneTo.Tests.Services;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.BAL
{
    /// <summary>Work items of the Azure DevOps stand-in's sample project through the baseline repository.</summary>
    public class BaselineRepositoryTests
    {
        /// <summary>The sample project connected as alice, in the given team folder.</summary>
        internal static IPersistenceServer Connect(string teamFolder = "SampleProject Team")
        {
            // The team folder is the only setting a caller can vary. ResourceRepositoryTests
            // passes a new name for each test so that each test gets a team of its own.
            var settings = new Dictionary<string, object>
            {
                { "SetServerUri", "http://127.0.0.1/tfs/DefaultCollection" }, { "SetProjectUri", "5a1e0000-0000-0000-0000-000000000002" },
                { "SetProjectName", "SampleProject" }, { "ScRootFolder", "$/SampleProject" }, { "applicationfolder", "torneTo" },
                { "connectedteamfolder", teamFolder }, { "connectedteamguid", "5a1e0000-0000-0000-0000-000000000003" },
                { "collectionName", "DefaultCollection" }, { "collectionId", "5a1e0000-0000-0000-0000-000000000001" }
            };
            var credentials = new Dictionary<string, object> { { "CreUserName", "alice" }, { "CrePassword", "alice-pass" }, { "CreUserDomain", "SAMPLE" } };
            // The factory's result carries the server in its Tag, and the cast turns it into an
            // IPersistenceServer. The temp folder is passed as the path argument.
            return (IPersistenceServer)PersistenceServerFactory.CreateServer(PersitenceServerTypes.TeamFoundationServer, settings, credentials, Path.GetTempPath(), null, false, false).Tag;
        }

        [Fact]
        public void WorkItemToBaselineIsReadAtItsLatestRevisionWithItsHistory()
        {
            var repository = new BaselineRepository(Connect());

            // Single() throws unless exactly one item comes back for the one id asked, so this
            // line also checks the count.
            WorkItemInfo story = repository.GetWorkItems(new List<int> { 2 }).Single();
            RevisionInfoCollection history = repository.GetAllRevisionInfo(2);

            Assert.Equal(2, story.WorkItemId);
            // Revision ids must run 1 to Count in order: three revisions must have ids 1, 2 and 3,
            // with no gap and no reordering.
            Assert.Equal(Enumerable.Range(1, history.Count), history.Select(revision => revision.Id));
            // The item's own revision number must equal the last history entry's, which shows the
            // item was read at its latest revision.
            Assert.Equal(story.RevisionNumber, history.Last().RevisionNumber);
            Assert.All(history, revision => Assert.False(string.IsNullOrEmpty(revision.LastChangedBy)));
        }

        /// <summary>A baseline file that holds nothing is no baseline: counting it against itself answers a failure.</summary>
        [Fact]
        public void AnEmptyBaselineFileCountsAsAFailedComparison()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                IPersistenceServer server = BALCommon.GetPersistenceServer();
                // GUID format "N" gives 32 hex digits without hyphens, so each run adds a file
                // name that does not exist yet.
                string name = "Empty" + Guid.NewGuid().ToString("N");
                // An empty MemoryStream as the content leaves the baseline file holding nothing.
                ScFileItem file = new ResourceRepository(server, FileType.Baselining.ToString()).AddFile(name, "/", FileType.Baselining.ToString(), new MemoryStream());

                // The same path is passed as both sides, so the file is compared with itself.
                OperationResult count = new BaselineRepository(server).ExecuteBaselineComparisonCount(file.RelServerPath, file.RelServerPath);
                Assert.Equal(OperationStatusTypes.Failed, count.OperationStatus);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>Two source relations naming the same target stop the baseline's XML: the create fails and stores no part of it.</summary>
        [Fact]
        public void ABaselineWhoseXmlCannotBeBuiltIsAFailedCreate()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                IPersistenceServer server = BALCommon.GetPersistenceServer();
                string label = "B" + Guid.NewGuid().ToString("N");
                var items = new WorkItemInfoCollection { new WorkItemInfo { WorkItemId = 1, RevisionNumber = 1 }, new WorkItemInfo { WorkItemId = 2, RevisionNumber = 1 } };
                // Work items 5 and 6 both name target 1. That duplicate target is what keeps the
                // baseline XML from being built.
                var sources = new WorkItemRevisionRelationCollection { new WorkItemRevisionRelation { WorkItemId = 5, RevisionId = 1, TargetWorkItemId = 1 }, new WorkItemRevisionRelation { WorkItemId = 6, RevisionId = 1, TargetWorkItemId = 1 } };
                var repository = new BaselineRepository(server);

                // .Result blocks until the create's task finishes, and the failure must come back
                // as a Failed status rather than as a thrown exception.
                OperationResult created = repository.CreateBaseLine(label, "/", null, null, null, null, null, null, null, items, sources, new BaselineProperties(), double.NaN, false, -1, null, null, null, null).Result;
                Assert.Equal(OperationStatusTypes.Failed, created.OperationStatus);
                // The path is the folder, the label and ".baseline". Reading it must throw, which
                // shows the failed create stored nothing there.
                Assert.Throws<CustomWebServiceException>(() => repository.GetBaseline("/" + label + ".baseline"));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }
}
