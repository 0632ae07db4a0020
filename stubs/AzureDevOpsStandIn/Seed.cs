// Stand-in for the Azure DevOps / TFS host: the small sample collection a new store folder starts with.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AzureDevOpsStandIn
{
    public partial class HostStore
    {
        public const string SampleCollection = "DefaultCollection", SampleProject = "SampleProject", SecondProject = "SecondProject";
        /// <summary>The sample's start: its changes are dated an hour apart from here on.</summary>
        public static readonly DateTime SampleStart = new DateTime(2026, 1, 5, 8, 0, 0, DateTimeKind.Utc);

        void Seed()
        {
            const string P = SampleProject;
            Collections.Add(new CollectionRecord { Id = new Guid("5a1e0000-0000-0000-0000-000000000001"), Name = SampleCollection });
            Projects.Add(new ProjectRecord { Id = new Guid("5a1e0000-0000-0000-0000-000000000002"), Collection = SampleCollection, Name = P, Description = "Sample project of the stand-in" });
            Projects.Add(new ProjectRecord { Id = new Guid("5a1e0000-0000-0000-0000-000000000006"), Collection = SampleCollection, Name = SecondProject, Description = "Second project of the stand-in, on the same process" });
            Users.Add(new UserRecord { Id = new Guid("5a1e0000-0000-0000-0000-0000000000a1"), Account = "alice", Domain = "SAMPLE", DisplayName = "Alice Admin", Email = "alice@sample.local", Password = "alice-pass", Tokens = { "alice-token" }, ImageType = "image/png", Image = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="), Groups = { "Project Collection Administrators", "Project Collection Valid Users", "[SampleProject]\\Contributors", "[SecondProject]\\Contributors" } });
            Users.Add(new UserRecord { Id = new Guid("5a1e0000-0000-0000-0000-0000000000b2"), Account = "bob", Domain = "SAMPLE", DisplayName = "Bob Tester", Email = "bob@sample.local", Password = "bob-pass", Tokens = { "bob-token" }, Groups = { "Project Collection Valid Users", "[SampleProject]\\Contributors", "[SecondProject]\\Contributors" } });
            // Every group of the collection is a member of its valid users.
            foreach (var g in new[] { "Project Collection Administrators", "Project Collection Valid Users", "[SampleProject]\\Contributors", "[SecondProject]\\Contributors" })
                Users.Add(new UserRecord { Id = Guid.NewGuid(), Account = g, DisplayName = g, Email = g, IsGroup = true, Groups = g == "Project Collection Valid Users" ? new List<string>() : new List<string> { "Project Collection Valid Users" } });
            int node = 1;
            // Both projects get the same areas, iterations and team; the sample's work items are in the first.
            foreach (var (p, team) in new[] { (P, "5a1e0000-0000-0000-0000-000000000003"), (SecondProject, "5a1e0000-0000-0000-0000-000000000007") })
            {
                foreach (var a in new[] { p, p + "\\Web", p + "\\Api" }) Nodes.Add(new NodeRecord { Id = node++, Identifier = Guid.NewGuid(), Project = p, StructureType = "Area", Path = a });
                Nodes.Add(new NodeRecord { Id = node++, Identifier = Guid.NewGuid(), Project = p, StructureType = "Iteration", Path = p });
                for (int i = 1; i <= 2; i++) Nodes.Add(new NodeRecord { Id = node++, Identifier = Guid.NewGuid(), Project = p, StructureType = "Iteration", Path = p + "\\Sprint " + i, StartDate = SampleStart.AddDays(14 * (i - 1)), FinishDate = SampleStart.AddDays(14 * i - 1) });
                Teams.Add(new TeamRecord { Id = new Guid(team), Project = p, Name = p + " Team", DefaultArea = p, Members = { "alice", "bob" }, Iterations = { p + "\\Sprint 1", p + "\\Sprint 2" } });
            }

            // A collection in Azure DevOps carries many more fields than the ones registered
            // below.
            void F(string r, string n, string t, bool ro = false, params string[] allowed) => Fields.Add(new FieldRecord { ReferenceName = r, Name = n, Type = t, ReadOnly = ro, AllowedValues = allowed.ToList() });
            F("System.Id", "ID", "Integer", true); F("System.Rev", "Rev", "Integer", true); F("System.Title", "Title", "String");
            F("System.State", "State", "String"); F("System.Reason", "Reason", "String"); F("System.AssignedTo", "Assigned To", "Identity");
            F("System.AreaPath", "Area Path", "TreePath"); F("System.IterationPath", "Iteration Path", "TreePath"); F("System.WorkItemType", "Work Item Type", "String", true);
            F("System.TeamProject", "Team Project", "String", true); F("System.Description", "Description", "Html"); F("System.History", "History", "History");
            F("System.Tags", "Tags", "PlainText"); F("System.CreatedDate", "Created Date", "DateTime", true); F("System.CreatedBy", "Created By", "Identity", true);
            F("System.ChangedDate", "Changed Date", "DateTime", true); F("System.ChangedBy", "Changed By", "Identity", true);
            F("Microsoft.VSTS.Common.Priority", "Priority", "Integer", false, "1", "2", "3", "4");
            F("Microsoft.VSTS.Scheduling.RemainingWork", "Remaining Work", "Double"); F("Microsoft.VSTS.TCM.Steps", "Steps", "Html");
            F("Microsoft.VSTS.TCM.ReproSteps", "Repro Steps", "Html"); F("Microsoft.VSTS.Common.AcceptanceCriteria", "Acceptance Criteria", "Html");
            F("Microsoft.VSTS.Feedback.ApplicationType", "Application Type", "String"); F("Microsoft.VSTS.Feedback.ApplicationLaunchInstructions", "Application Launch Instructions", "Html");
            F("Microsoft.VSTS.Feedback.ApplicationStartInformation", "Application Start Information", "String");
            F("Microsoft.VSTS.Common.Rating", "Rating", "String"); F("Microsoft.VSTS.TCM.SystemInfo", "System Info", "Html"); F("Microsoft.VSTS.Common.ClosedBy", "Closed By", "String");
            string[] common = { "System.Id", "System.Rev", "System.Title", "System.State", "System.Reason", "System.AssignedTo", "System.AreaPath", "System.IterationPath", "System.WorkItemType", "System.TeamProject", "System.Description", "System.History", "System.Tags", "System.CreatedDate", "System.CreatedBy", "System.ChangedDate", "System.ChangedBy", "Microsoft.VSTS.Common.Priority" };
            void T(string n, string cat, string[] states, params string[] extra)
            {
                foreach (var p in new[] { P, SecondProject })
                {
                    var t = new WorkItemTypeRecord { Project = p, Name = n, Category = cat, Description = n + " of the sample process", Fields = common.Concat(extra).ToList(), Required = { "System.Title" }, States = states.ToList() };
                    t.Layout["Details/Details"] = new List<string> { "System.Title", "System.State", "System.Reason", "System.AssignedTo", "System.AreaPath", "System.IterationPath", "Microsoft.VSTS.Common.Priority" };
                    t.Layout["Details/Description"] = new List<string> { "System.Description" }.Concat(extra).ToList();
                    // A feedback request is assigned to the user who asks for the feedback.
                    if (cat == "Microsoft.FeedbackRequestCategory") t.CreatorDefaults.Add("System.AssignedTo");
                    WorkItemTypes.Add(t);
                }
            }
            // Here the Feature, User Story and Task types have no Removed state, although the
            // Agile process of Azure DevOps gives that state to all three.
            T("Feature", "Microsoft.FeatureCategory", new[] { "New", "Active", "Resolved", "Closed" });
            T("User Story", "Microsoft.RequirementCategory", new[] { "New", "Active", "Resolved", "Closed" }, "Microsoft.VSTS.Common.AcceptanceCriteria");
            T("Task", "Microsoft.TaskCategory", new[] { "New", "Active", "Closed" }, "Microsoft.VSTS.Scheduling.RemainingWork");
            T("Bug", "Microsoft.BugCategory", new[] { "New", "Active", "Resolved", "Closed" }, "Microsoft.VSTS.TCM.ReproSteps");
            T("Test Case", "Microsoft.TestCaseCategory", new[] { "Design", "Ready", "Closed" }, "Microsoft.VSTS.TCM.Steps");
            T("Test Plan", "Microsoft.TestPlanCategory", new[] { "Active", "Inactive" });
            T("Test Suite", "Microsoft.TestSuiteCategory", new[] { "In Planning", "In Progress", "Completed" });
            // The review work items: the Agile process's hidden feedback types.
            T("Feedback Request", "Microsoft.FeedbackRequestCategory", new[] { "Active", "Closed", "Removed" }, "Microsoft.VSTS.Feedback.ApplicationType", "Microsoft.VSTS.Feedback.ApplicationLaunchInstructions", "Microsoft.VSTS.Feedback.ApplicationStartInformation", "Microsoft.VSTS.Common.ClosedBy");
            T("Feedback Response", "Microsoft.FeedbackResponseCategory", new[] { "Active", "Closed" }, "Microsoft.VSTS.Common.Rating", "Microsoft.VSTS.TCM.SystemInfo", "Microsoft.VSTS.Common.ClosedBy");
            // The diagrams' work items (003 CommonUtility.GetWorkItemTypeByFileType).
            T("[Model]Diagram", null, new[] { "New", "Active", "Closed" });
            // Azure DevOps defines more link types than these four, for example
            // System.LinkTypes.Duplicate.
            LinkTypes.Add(new LinkTypeRecord { ReferenceName = "System.LinkTypes.Hierarchy", Name = "Child", OppositeName = "Parent", Topology = "Tree", Directional = true });
            LinkTypes.Add(new LinkTypeRecord { ReferenceName = "System.LinkTypes.Related", Name = "Related", OppositeName = "Related" });
            LinkTypes.Add(new LinkTypeRecord { ReferenceName = "Microsoft.VSTS.Common.TestedBy", Name = "Tested By", OppositeName = "Tests", Topology = "Dependency", Directional = true });
            LinkTypes.Add(new LinkTypeRecord { ReferenceName = "System.LinkTypes.Dependency", Name = "Successor", OppositeName = "Predecessor", Topology = "Dependency", Directional = true });

            seedClock = SampleStart;
            const string alice = "Alice Admin <alice@sample.local>", bob = "Bob Tester <bob@sample.local>";
            int New(string type, string title, string area, string iter, string by, params (string, object)[] more)
            {
                var f = new Dictionary<string, object> { ["System.Title"] = title, ["System.AreaPath"] = area, ["System.IterationPath"] = iter, ["System.AssignedTo"] = by, ["Microsoft.VSTS.Common.Priority"] = 2L };
                foreach (var (k, v) in more) f[k] = v;
                return Update(0, type, P, f, null, null, by, false).Id;
            }
            RelationRecord Link(string rel, int to) => new RelationRecord { Rel = rel, TargetId = to, Url = WorkItemUrl(to) };
            var feature = New("Feature", "Sign-in", P, P, alice, ("System.Description", "<div>Users sign in to the workspace.</div>"));
            var story = New("User Story", "User signs in with a password", P + "\\Web", P + "\\Sprint 1", alice, ("Microsoft.VSTS.Common.AcceptanceCriteria", "<div>Valid password signs in; wrong one is refused.</div>"));
            var reset = New("User Story", "User resets the password", P + "\\Web", P + "\\Sprint 2", bob);
            var task = New("Task", "Build the sign-in form", P + "\\Web", P + "\\Sprint 1", bob, ("Microsoft.VSTS.Scheduling.RemainingWork", 4.0));
            string Steps(params string[] s) { var b = new StringBuilder("<steps id=\"0\" last=\"" + (s.Length / 2 + 1) + "\">"); for (int i = 0; i < s.Length; i += 2) b.Append("<step id=\"" + (i / 2 + 2) + "\" type=\"ValidateStep\"><parameterizedString isformatted=\"true\">" + s[i] + "</parameterizedString><parameterizedString isformatted=\"true\">" + s[i + 1] + "</parameterizedString><description/></step>"); return b.Append("</steps>").ToString(); }
            var tc1 = New("Test Case", "Sign in with a valid password", P + "\\Web", P + "\\Sprint 1", bob, ("Microsoft.VSTS.TCM.Steps", Steps("Open the sign-in page", "The page shows", "Enter alice / valid password", "The workspace opens")));
            var tc2 = New("Test Case", "Sign in with a wrong password", P + "\\Web", P + "\\Sprint 1", bob, ("Microsoft.VSTS.TCM.Steps", Steps("Enter alice / wrong password", "Sign-in is refused")));
            var bug = New("Bug", "Reset mail is not sent", P + "\\Api", P + "\\Sprint 2", bob, ("Microsoft.VSTS.TCM.ReproSteps", "<div>Ask for a reset; no mail arrives.</div>"));
            Update(feature, null, P, null, new[] { Link("System.LinkTypes.Hierarchy-Forward", story), Link("System.LinkTypes.Hierarchy-Forward", reset) }, null, alice, false);
            Update(story, null, P, new Dictionary<string, object> { ["System.State"] = "Active", ["System.Reason"] = "Implementation started", ["System.History"] = "Started in sprint 1." },
                new[] { Link("System.LinkTypes.Hierarchy-Forward", task), Link("Microsoft.VSTS.Common.TestedBy-Forward", tc1), Link("Microsoft.VSTS.Common.TestedBy-Forward", tc2) }, null, alice, false);
            Update(reset, null, P, null, new[] { Link("System.LinkTypes.Related", bug) }, null, bob, false);
            var shot = AddAttachmentNoSave("reset-log.txt", Encoding.UTF8.GetBytes("12:00 reset requested\n12:00 no mail queued\n"));
            Update(bug, null, P, new Dictionary<string, object> { ["System.History"] = "Seen on the test server too.", ["System.State"] = "Active" },
                new[] { new RelationRecord { Rel = "AttachedFile", Url = AttachmentUrl(shot.Id), Attributes = { ["name"] = shot.FileName, ["comment"] = "server log", ["resourceSize"] = shot.Length } } }, null, bob, false);
            Update(bug, null, P, new Dictionary<string, object> { ["System.History"] = "Mail queue fixed; please retest." }, null, null, alice, false);
            Update(task, null, P, new Dictionary<string, object> { ["System.State"] = "Closed", ["Microsoft.VSTS.Scheduling.RemainingWork"] = 0.0 }, null, null, bob, false);

            Queries.Add(new QueryRecord { Id = Guid.NewGuid(), Project = P, Path = "Shared Queries", IsFolder = true });
            Queries.Add(new QueryRecord { Id = Guid.NewGuid(), Project = P, Path = "My Queries", IsFolder = true, IsPublic = false });
            Queries.Add(new QueryRecord { Id = Guid.NewGuid(), Project = P, Path = "Shared Queries/Active Stories", Wiql = "SELECT [System.Id], [System.Title], [System.State] FROM WorkItems WHERE [System.TeamProject] = @project AND [System.WorkItemType] = 'User Story' AND [System.State] = 'Active' ORDER BY [System.Id]" });
            Queries.Add(new QueryRecord { Id = Guid.NewGuid(), Project = P, Path = "Shared Queries/Test Cases", Wiql = "SELECT [System.Id], [System.Title] FROM WorkItems WHERE [System.TeamProject] = @project AND [System.WorkItemType] IN GROUP 'Microsoft.TestCaseCategory' ORDER BY [System.Id]" });
            Queries.Add(new QueryRecord { Id = Guid.NewGuid(), Project = P, Path = "Shared Queries/Stories and Tests", QueryType = "oneHop", Wiql = "SELECT [System.Id], [System.Title] FROM WorkItemLinks WHERE [Source].[System.TeamProject] = @project AND [Source].[System.WorkItemType] IN GROUP 'Microsoft.RequirementCategory' AND [System.Links.LinkType] = 'Microsoft.VSTS.Common.TestedBy-Forward' ORDER BY [System.Id] MODE (MayContain)" });
            Queries.Add(new QueryRecord { Id = Guid.NewGuid(), Project = P, Path = "Shared Queries/Backlog Tree", QueryType = "tree", Wiql = "SELECT [System.Id], [System.Title] FROM WorkItemLinks WHERE [Source].[System.TeamProject] = @project AND [Source].[System.WorkItemType] = 'Feature' AND [System.Links.LinkType] = 'System.LinkTypes.Hierarchy-Forward' ORDER BY [System.Id] MODE (Recursive)" });

            TestConfigurations.Add(new TestConfigurationRecord { Id = 1, Project = P, Name = "Windows 10", IsDefault = true, Description = "Default operating system", Values = { ["Operating System"] = "Windows 10" } });
            TestConfigurations.Add(new TestConfigurationRecord { Id = 2, Project = P, Name = "Ubuntu 24.04", State = "Inactive", Values = { ["Operating System"] = "Ubuntu 24.04" } });
            // Test plans and suites are work items of their own types; the records share the work items' ids.
            int plan = New("Test Plan", "Sign-in plan", P, P + "\\Sprint 1", alice), root = New("Test Suite", "Sign-in plan", P, P + "\\Sprint 1", alice);
            int reqSuite = New("Test Suite", story + " : User signs in with a password", P, P + "\\Sprint 1", alice), regression = New("Test Suite", "Regression", P, P + "\\Sprint 1", alice);
            TestPlans.Add(new TestPlanRecord { Id = plan, Project = P, Name = "Sign-in plan", RootSuiteId = root, AreaPath = P, Iteration = P + "\\Sprint 1", Owner = alice });
            TestSuites.Add(new TestSuiteRecord { Id = root, PlanId = plan, Name = "Sign-in plan" });
            TestSuites.Add(new TestSuiteRecord { Id = reqSuite, PlanId = plan, ParentId = root, Name = story + " : User signs in with a password", SuiteType = "RequirementTestSuite", RequirementId = story, TestCaseIds = { tc1, tc2 } });
            TestSuites.Add(new TestSuiteRecord { Id = regression, PlanId = plan, ParentId = root, Name = "Regression", TestCaseIds = { tc2 } });
            TestRuns.Add(new TestRunRecord { Id = 1, Project = P, Name = "Sign-in run", PlanId = plan, Owner = bob, StartedDate = SampleStart.AddDays(3), CompletedDate = SampleStart.AddDays(3).AddHours(1), BuildNumber = "20260108.1" });
            TestPoints.Add(new TestPointRecord { Id = 1, PlanId = plan, SuiteId = reqSuite, TestCaseId = tc1, ConfigurationId = 1, Outcome = "Passed", State = "Completed", LastRunId = 1, LastResultId = 100000, Tester = bob });
            TestPoints.Add(new TestPointRecord { Id = 2, PlanId = plan, SuiteId = reqSuite, TestCaseId = tc2, ConfigurationId = 1, Outcome = "Failed", State = "Completed", LastRunId = 1, LastResultId = 100001, Tester = bob });
            TestPoints.Add(new TestPointRecord { Id = 3, PlanId = plan, SuiteId = regression, TestCaseId = tc2, ConfigurationId = 1, Tester = bob });
            TestResults.Add(new TestResultRecord { Id = 100000, RunId = 1, TestCaseId = tc1, PointId = 1, SuiteId = reqSuite, ConfigurationId = 1, Outcome = "Passed", Owner = bob, CompletedDate = SampleStart.AddDays(3).AddMinutes(20), StepOutcomes = { "Passed", "Passed" } });
            TestResults.Add(new TestResultRecord { Id = 100001, RunId = 1, TestCaseId = tc2, PointId = 2, SuiteId = reqSuite, ConfigurationId = 1, Outcome = "Failed", Owner = bob, Comment = "Wrong password was accepted", CompletedDate = SampleStart.AddDays(3).AddMinutes(40), AssociatedBugs = { bug }, StepOutcomes = { "Failed" } });

            string B(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
            TfvcItems.Add(new TfvcItemRecord { Path = "$/" + P, IsFolder = true, ChangesetId = 1 });
            TfvcItems.Add(new TfvcItemRecord { Path = "$/" + P + "/src", IsFolder = true, ChangesetId = 1 });
            TfvcItems.Add(new TfvcItemRecord { Path = "$/" + P + "/README.md", ChangesetId = 1, ContentBase64 = B("# Sample project\n") });
            TfvcItems.Add(new TfvcItemRecord { Path = "$/" + P + "/src/Login.cs", ChangesetId = 1, ContentBase64 = B("class Login { }\n") });
            TfvcItems.Add(new TfvcItemRecord { Path = "$/" + P + "/src/Login.cs", ChangesetId = 2, ContentBase64 = B("class Login { bool Check(string p) => p == \"secret\"; }\n") });
            Changesets.Add(new ChangesetRecord { Id = 1, Author = alice, Comment = "Initial check-in", CreatedDate = SampleStart.AddDays(1), Changes = { new TfvcChangeRecord { Path = "$/" + P, ChangeType = "add" }, new TfvcChangeRecord { Path = "$/" + P + "/src", ChangeType = "add" }, new TfvcChangeRecord { Path = "$/" + P + "/README.md", ChangeType = "add" }, new TfvcChangeRecord { Path = "$/" + P + "/src/Login.cs", ChangeType = "add" } } });
            Changesets.Add(new ChangesetRecord { Id = 2, Author = bob, Comment = "Password check", CreatedDate = SampleStart.AddDays(2), Changes = { new TfvcChangeRecord { Path = "$/" + P + "/src/Login.cs", ChangeType = "edit" } }, WorkItems = { task } });
            Labels.Add(new LabelRecord { Id = 1, Name = "v1.0", Scope = "$/" + P, Comment = "First release", Owner = alice, Modified = SampleStart.AddDays(2), Items = { "$/" + P + "/README.md", "$/" + P + "/src/Login.cs" }, ChangesetId = 2 });
            GitRepositories.Add(new GitRepositoryRecord { Id = new Guid("5a1e0000-0000-0000-0000-000000000004"), Project = P, Name = P });
            GlobalLists.Add(new GlobalListRecord { Id = new Guid("5a1e0000-0000-0000-0000-000000000005"), Name = "Builds - " + P, Items = { "20260108.1" } });
            seedClock = null;
        }

        AttachmentRecord AddAttachmentNoSave(string name, byte[] content)
        {
            var a = new AttachmentRecord { Id = Guid.NewGuid(), FileName = name, Length = content.Length, Created = seedClock ?? DateTime.UtcNow };
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Folder, "attachments"));
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(Folder, "attachments", a.Id.ToString()), content);
            Attachments.Add(a);
            return a;
        }
    }
}
