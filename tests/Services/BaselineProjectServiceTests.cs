/*
 * Drives the services app's project and baseline operations against the sample server the way the
 * UI calls them. Each test first signs in and connects through Connected, which leaves a current
 * HttpContext request carrying the session's headers. Baseline tests run inside InCall, which also
 * opens a WCF operation context around a fresh BaselineService, and most make their own uniquely
 * labelled baseline through Create. Some tests write work items straight into VsoStandIn.Store to
 * set up links, attachments or revisions, then check the service's answer against that store.
 * Tests that set up a request clear HttpContext.Current in a finally block, so the next test does
 * not inherit it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Text.RegularExpressions;
using System.Web;
using AzureDevOpsStandIn;
using torneTo.BAL;
using torneTo.Tests.Vso;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Persistence;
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
            // The token from SignIn is both sent as the tokenkey header below and returned, so
            // callers can build further requests for the same session.
            string token = ServicesStartTests.SignIn();
            // Headers go in as name/value pairs. The connectedteamfolder gets a new GUID on every
            // call, so each connected session starts with a team that holds no baselines yet.
            ServicesStartTests.Request("tokenkey", token, "SetServerUri", "http://127.0.0.1/tfs/DefaultCollection", "SetProjectUri", "5a1e0000-0000-0000-0000-000000000002",
                "ScRootFolder", "SampleProject", "connectedteamfolder", "Team " + Guid.NewGuid().ToString("N"), "connectedteamguid", "5a1e0000-0000-0000-0000-000000000003",
                "SetCollectionName", "DefaultCollection", "collectionId", "5a1e0000-0000-0000-0000-000000000001");
            // Connect must answer non-null here, or every test built on this helper fails at setup
            // rather than in its own assertion.
            Assert.NotNull(new AuthenticationService().Connect());
            return token;
        }

        [Fact]
        public void ProjectServiceListsTheWorkItemTypesOfTheSampleProject()
        {
            Connected();
            try
            {
                // The fields and the work item types come back as one JSON string, so the checks
                // are plain substring searches on it.
                string json = new ProjectService().GetWorkItemFieldsWithWorkItemTypes();
                Assert.Contains("System.Title", json);
                Assert.Contains("Bug", json);
            }
            finally
            {
                // Clearing the current context stops a later test on the same thread from seeing
                // this test's signed-in request.
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void AWorkItemsParentIsFoundThroughItsHierarchyLinkAlone()
        {
            Connected();
            try
            {
                // The story is also linked to its task and its test cases.
                WorkItemInfo story = new ProjectService().GetParentWiInfo(new List<int> { Tfs2017.Tfs2017ClientTests.Id("User signs in with a password") }).Single();
                // Children is expected to hold only the hierarchy parent's title, so none of the
                // story's other links may be counted as parents.
                Assert.Equal(new[] { "Sign-in" }, story.Children.Select(parent => parent.WorkItemTitle));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void WorkItemFieldsAskedOfAProjectNotConnectedAreAnEmptyAnswer()
        {
            // The session token from Connected is reused in a new request that names a random
            // secondaryProjectGuid, a project this session was never connected to.
            ServicesStartTests.Request("tokenkey", Connected(), "secondaryProjectGuid", Guid.NewGuid().ToString());
            try
            {
                // The request names work item id 2; both lookups below must return null for an
                // unconnected project rather than throw.
                var request = new UpdateWorkItemCollection { new UpdateWorkItemInfo { WorkItemIds = new List<int> { 2 } } };
                Assert.Null(new ProjectService().GetWorkItemWithHtmlFields(request, false, 0));
                Assert.Null(new ProjectService().GetWorkItemFieldsByWorkItemId(request, false, 0));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>An item asked as it stands in its package (not live) after an item with links: the earlier item's linked work items are still filled in.</summary>
        [Fact]
        public void LinkedWorkItemsOfAnItemAreFilledInWhenAPackagesItemFollowsIt()
        {
            Connected();
            try
            {
                // Id resolves the sample items by title, so the test does not depend on the
                // numeric ids the store gave them.
                int feature = Tfs2017.Tfs2017ClientTests.Id("Sign-in"), story = Tfs2017.Tfs2017ClientTests.Id("User resets the password");
                // IsLive false asks for the story as it stands in its package rather than its live
                // state.
                var packaged = new SmartDocsSection { TagSection = new RevSmartSectionTag { WorkItemInfo = new RevWorkItemInfo { WorkItemId = story, IsLive = false } } };
                // The packaged story comes second, after the feature that has links, so this
                // checks that filling in the packaged item leaves the earlier item's links intact.
                var collection = new WorkItemInfoCollection { new WorkItemInfo { WorkItemId = feature, RevisionNumber = 2 }, new WorkItemInfo { WorkItemId = story, RevisionNumber = 1, ContextSection = packaged } };

                // Links is requested alongside BasicProps so the link infos are filled. Only the
                // first result, the feature, is inspected.
                WorkItemInfo first = new ProjectService().GetWorkItemsInfoCollectionByRevisions(collection, ServerElementFetchLevel.BasicProps | ServerElementFetchLevel.Links, true)[0];
                Assert.NotEmpty(first.WorkItemsDirectLinkInfo.LinkInfos);
                // Every link must point to a resolved work item. An empty list would pass this
                // check, which is why NotEmpty is asserted first.
                Assert.All(first.WorkItemsDirectLinkInfo.LinkInfos, link => Assert.NotNull(link.LinkedWorkItemInfo));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void TwoWorkItemsAssignedToTheSameUserBothGetTheUsersAccountAndEmail()
        {
            Connected();
            try
            {
                // The feature and the story are both assigned to Alice.
                var collection = new WorkItemInfoCollection { new WorkItemInfo { WorkItemId = 1, RevisionNumber = 1 }, new WorkItemInfo { WorkItemId = 2, RevisionNumber = 1 } };
                // Both items resolve to the same user, so this catches a second lookup of that
                // user coming back without an account or email.
                var infos = new ProjectService().GetWorkItemsInfoCollectionByRevisions(collection, ServerElementFetchLevel.BasicProps);
                // The emails are compared in collection order: item 1's, then item 2's.
                Assert.Equal(new[] { "alice@sample.local", "alice@sample.local" }, infos.Select(info => info.AccountEmailAddress));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void DeletingAnAttachmentOfAWorkItemTheServerRefusesToSaveIsAFault()
        {
            Connected();
            int id = 0;
            try
            {
                // A Task left without its required title: the server refuses to save it.
                var file = VsoStandIn.Store.AddAttachment("inserted.txt", new byte[] { 1 });
                // Update with id 0 creates a Task with no fields, so it has no title, plus one
                // AttachedFile relation pointing at the attachment just stored.
                id = VsoStandIn.Store.Update(0, "Task", VsoStandIn.Project, new Dictionary<string, object>(), new[] { new RelationRecord { Rel = "AttachedFile", Url = HostStore.AttachmentUrl(file.Id),
                    Attributes = { ["name"] = file.FileName, ["comment"] = "smartnote insert file tag" } } }, null, "Alice Admin <alice@sample.local>").Id;
                // The service tries to save the item without the attachment, the save is refused,
                // and that refusal must surface as a WebFaultException carrying ExceptionDetails.
                Assert.Throws<WebFaultException<ExceptionDetails>>(() => new ProjectService().DeleteAttachmentInWorkitem(new List<Web.Common.Entities.AttachmentInfo> { new Web.Common.Entities.AttachmentInfo { WorkitemId = id } }));
                // After the failed delete, the item still has its single attachment relation.
                Assert.Single(VsoStandIn.Store.GetWorkItem(id).Current.Relations);
            }
            finally
            {
                // Later tests read every item's title.
                if (id != 0)
                    VsoStandIn.Store.Update(id, "Task", VsoStandIn.Project, new Dictionary<string, object> { ["System.Title"] = "Titled again" }, null, null, "Alice Admin <alice@sample.local>");
                // Runs last in the finally, after the retitle, so the request context is gone only
                // once cleanup is done.
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void ExternalBaselineLookupOfAMissingBaselineIsAFault()
        {
            Connected();
            try
            {
                // Missing is a label no test creates, so the lookup under folder "/" cannot find
                // it.
                var query = new BaselineExternalParam { BaselineLabel = "Missing", ProjectUri = "5a1e0000-0000-0000-0000-000000000002", CollectionId = "5a1e0000-0000-0000-0000-000000000001", Folder = "/" };
                var fault = Assert.Throws<CustomWebServiceException>(() => new BaselineService().ExternalGetBaselineInfo(query));
                // The message gives the path the service looked for, built from the label as /WI
                // Baseline/Missing.baseline.
                Assert.Contains("/WI Baseline/Missing.baseline not found", fault.Message);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>
        /// Runs the call inside the WCF request of a connected session, as the services app has it: CreateBaseline reads
        /// its hyperlink headers from it.
        /// </summary>
        internal static void InCall(Action<BaselineService> call)
        {
            // InCall connects first, so the helper's HttpContext request and the WCF context below
            // describe the same session.
            Connected();
            // The channel is cast to IContextChannel because OperationContextScope needs one. No
            // message is ever sent through it.
            var channel = (IContextChannel)new WebChannelFactory<IBaselineService>(new WebHttpBinding(), new Uri("http://127.0.0.1/Services/BaselineService.svc")).CreateChannel();
            try
            {
                // Inside this scope OperationContext.Current is the channel's context. When the
                // scope is disposed, the previous context comes back.
                using (new OperationContextScope(channel))
                {
                    // MessageVersion.None matches the plain HTTP of WebHttpBinding. The
                    // HttpRequestMessageProperty attached next gives service code reading HTTP
                    // request properties an empty set of headers instead of none.
                    var message = Message.CreateMessage(MessageVersion.None, "CreateBaseline");
                    message.Properties[HttpRequestMessageProperty.Name] = new HttpRequestMessageProperty();
                    // OperationContext exposes no setter for this message, so reflection writes it
                    // into the first non-public instance field of type Message on the current
                    // context.
                    typeof(OperationContext).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).First(f => f.FieldType == typeof(Message)).SetValue(OperationContext.Current, message);
                    // The service is constructed inside the scope and the connected request, so
                    // any state it reads at construction already reflects both.
                    call(new BaselineService());
                }
            }
            finally
            {
                // Abort closes the unused channel at once, with no close handshake, and runs even
                // when the call throws.
                channel.Abort();
                HttpContext.Current = null;
            }
        }

        /// <summary>A baseline of the given work items under a label of its own (the comparison caches baselines by label).</summary>
        private static string Create(BaselineService service, params int[] ids)
        {
            // A fresh GUID label avoids a clash with a comparison cached under an earlier label.
            // The caller builds the path as "/" + label + ".baseline".
            string label = "B" + Guid.NewGuid().ToString("N");
            // Ids go in as SelectedWisIds and properties are left empty. A null return fails the
            // calling test here.
            Assert.NotNull(service.CreateBaseline(new Baseline { BaselineLabel = label, RelServerPath = "/", SelectedWisIds = ids.ToList(), Properties = new BaselineProperties() }, 0));
            return label;
        }

        [Fact]
        public void BaselineServiceCreatesABaselineOfTheSampleProjectReadsItBackAndRenamesIt()
        {
            InCall(service =>
            {
                var baseline = new Baseline { BaselineLabel = "Release 1", RelServerPath = "/", SelectedWisIds = new List<int> { 1, 2 }, Properties = new BaselineProperties { Description = "first" } };
                Assert.NotNull(service.CreateBaseline(baseline, 0));
                // The team from Connected is new, so exactly one baseline exists after the single
                // create.
                ScItem item = Assert.Single(service.GetAllBaselines(0));
                Baseline read = service.GetBaseline(item.RelServerPath, 0);
                // The ids are sorted before comparing because the baseline need not keep the
                // selection order.
                Assert.Equal(new[] { 1, 2 }, read.WorkItemInfos.Select(info => info.WorkItemId).OrderBy(id => id).ToArray());
                Assert.Equal(WAStatusCode.Success, service.RenameBaseline(item.RelServerPath, new Baseline { BaselineLabel = "Release 2" }));
                // Only the end of Name is checked, since the name may carry a folder or prefix
                // before the new label.
                Assert.EndsWith("Release 2", Assert.Single(service.GetAllBaselines(0)).Name);
            });
        }

        [Fact]
        public void ABaselineIsCreatedFromASourceBaselineNamedWithoutItsPath()
        {
            InCall(service =>
            {
                // The source baseline is named only by its label, with an empty RelServerPath, as
                // the UI sends it.
                var baseline = new Baseline { BaselineLabel = "B" + Guid.NewGuid().ToString("N"), RelServerPath = "/", SelectedWisIds = new List<int> { 1 }, Properties = new BaselineProperties(),
                    SourceBaseline = new BaselineInfo { BaselineLabel = "Release 1", RelServerPath = "" } };
                Assert.NotNull(service.CreateBaseline(baseline, 0));
            });
        }

        [Fact]
        public void ABaselineIsRenamedByItsLabelAsTheUiNamesIt()
        {
            InCall(service =>
            {
                string label = Create(service, 1);
                // Renaming by the bare label, not the path, succeeds.
                Assert.Equal(WAStatusCode.Success, service.RenameBaseline(label, new Baseline { BaselineLabel = label + "x" }));
                // After the rename, the only baseline's path is the new label, with the folder
                // prefix and the .baseline suffix added.
                Assert.Equal("/" + label + "x.baseline", Assert.Single(service.GetAllBaselines(0)).RelServerPath);
                // Renaming the old label a second time finds nothing, because the first rename
                // removed it.
                Assert.Equal(WAStatusCode.BaselineDoesNotExist, service.RenameBaseline(label, new Baseline { BaselineLabel = "other" }));
            });
        }

        [Fact]
        public void ABaselineIsCopiedAndTheAnswerNamesTheNewWorkItems()
        {
            InCall(service =>
            {
                // path is what GetBaseline and the copy expect; server is used both as the target
                // server URI and as the collection-qualified URI.
                string path = "/" + Create(service, 1, 2) + ".baseline", server = "http://127.0.0.1/tfs/DefaultCollection";
                Baseline source = service.GetBaseline(path, 0);
                NameValueCollection headers = HttpContext.Current.Request.Headers;
                // The copy target is this same server and session, so the target token is simply
                // the session's own token.
                headers["targtoken"] = headers["tokenkey"];
                // Maps each source item's id to its revision, both as strings. StrSelectedWIs
                // below carries the same map in serialized form.
                var selected = source.WorkItemInfos.ToDictionary(info => info.WorkItemId.ToString(), info => info.RevisionNumber.ToString());
                CopyBaselineResult result = service.CopyBaseline(new CopyParam { RelServerPath = "/", BaseLineComment = "Copy" + Guid.NewGuid().ToString("N"), ShouldCreateBaseline = true,
                    SelectedWIs = selected, StrSelectedWIs = CommonUtility.Serialize(selected), sourceBaseline = source, OpennedBaselineLabel = path, SourceLabel = path, LinkedItemTypeToCopy = "Related",
                    TargetServerUri = server, TargetServerUriCollectionName = server, TargetProjectUri = "5a1e0000-0000-0000-0000-000000000002", TargetProjectSrcFolder = "SampleProject", TargetProjectName = "SampleProject",
                    TargetTeamName = headers["connectedteamfolder"], TargetTeamGuid = "5a1e0000-0000-0000-0000-000000000003", TargetCollectionName = "DefaultCollection", TargetCollectionId = "5a1e0000-0000-0000-0000-000000000001" }).Result;
                // The copy creates new work items. Their ids are sorted so both lists below
                // compare in the same order.
                int[] copies = result.CreatedBaseline.WorkItemInfos.Select(info => info.WorkItemId).OrderBy(id => id).ToArray();
                Assert.Equal(2, copies.Length);
                // Source item 1 must not be among the copies, showing the baseline holds new items
                // and not the originals.
                Assert.DoesNotContain(1, copies);
                // The ids the result reports must be exactly those in the baseline it created.
                Assert.Equal(copies, result.WorkItemInfos.Select(info => info.WorkItemId).OrderBy(id => id).ToArray());
            });
        }

        [Fact]
        public void ACopyWithoutItsTargetProjectIsRefusedAsABadRequest()
        {
            InCall(service =>
            {
                NameValueCollection headers = HttpContext.Current.Request.Headers;
                headers["targtoken"] = headers["tokenkey"];
                // TargetProjectUri and the other target fields are left out. Because .Result
                // blocks on the task, the fault arrives wrapped in an AggregateException.
                var fault = Assert.Throws<AggregateException>(() => service.CopyBaseline(new CopyParam { RelServerPath = "/", BaseLineComment = "Copy", sourceBaseline = new Baseline(), TargetProjectSrcFolder = "SampleProject" }).Result);
                // The inner exception carries the status as an int, so the enum value is cast
                // before comparing.
                Assert.Equal((int)WAStatusCode.BadRequest_MissingRequiredParameters, Assert.IsType<CustomWebServiceException>(fault.InnerException).ExceptionDetail.Status);
            });
        }

        /// <summary>A Task and a Bug of the sample project, the Bug the Task's child; their ids.</summary>
        private static int[] TaskWithChildBug()
        {
            const string by = "Alice Admin <alice@sample.local>";
            // The Bug is created first so the Task's relation can name its id.
            int bug = VsoStandIn.Store.Update(0, "Bug", VsoStandIn.Project, new Dictionary<string, object> { ["System.Title"] = "Child bug" }, null, null, by).Id;
            // A Hierarchy-Forward relation from the Task to the Bug makes the Bug its child.
            int task = VsoStandIn.Store.Update(0, "Task", VsoStandIn.Project, new Dictionary<string, object> { ["System.Title"] = "Parent task" },
                new[] { new RelationRecord { Rel = "System.LinkTypes.Hierarchy-Forward", TargetId = bug, Url = HostStore.WorkItemUrl(bug) } }, null, by).Id;
            return new[] { task, bug };
        }

        [Fact]
        public void CopiedWorkItemsKeepTheChildLinkBetweenThem()
        {
            InCall(service =>
            {
                int[] sources = TaskWithChildBug();
                NameValueCollection headers = HttpContext.Current.Request.Headers;
                headers["targtoken"] = headers["tokenkey"];
                // As the UI's copy screen sends it: the selected items and their revisions, the opened label the new
                // baseline's, which doesn't exist yet.
                string label = "Copy" + Guid.NewGuid().ToString("N"), server = "http://127.0.0.1/tfs/DefaultCollection";
                var infos = new WorkItemInfoCollection();
                // Each item's revision and type are read from the store's current revision, as the
                // copy screen would show them.
                infos.AddRange(sources.Select(id => new WorkItemInfo { WorkItemId = id, RevisionNumber = VsoStandIn.Store.GetWorkItem(id).Current.Rev, WorkItemType = (string)VsoStandIn.Store.GetWorkItem(id).Current["System.WorkItemType"] }));
                var selected = infos.ToDictionary(info => info.WorkItemId.ToString(), info => info.RevisionNumber.ToString());
                CopyBaselineResult result = service.CopyBaseline(new CopyParam { RelServerPath = "/", BaseLineComment = label, ShouldCopyLinkedItem = true,
                    SelectedWIs = selected, StrSelectedWIs = CommonUtility.Serialize(selected), sourceBaseline = new Baseline { WorkItemInfos = infos }, OpennedBaselineLabel = label, SourceLabel = label, LinkedItemTypeToCopy = "Related",
                    TargetServerUri = server, TargetServerUriCollectionName = server, TargetProjectUri = "5a1e0000-0000-0000-0000-000000000002", TargetProjectSrcFolder = "SampleProject", TargetProjectName = "SampleProject", TargetTeamName = "5a1e0000-0000-0000-0000-000000000003",
                    TargetTeamGuid = "5a1e0000-0000-0000-0000-000000000003", TargetCollectionName = "DefaultCollection", TargetCollectionId = "5a1e0000-0000-0000-0000-000000000001" }).Result;
                // Copies are read back from the store, not from the service's answer, so the link
                // check sees what was actually saved.
                var copies = result.WorkItemInfos.Select(info => VsoStandIn.Store.GetWorkItem(info.WorkItemId).Current).ToList();
                RevisionRecord task = copies.Single(copy => (string)copy["System.WorkItemType"] == "Task"), bug = copies.Single(copy => (string)copy["System.WorkItemType"] == "Bug");
                // System.Id is stored boxed as a long, so it is unboxed as long before narrowing
                // to int; a direct int cast would throw.
                Assert.DoesNotContain((int)(long)task["System.Id"], sources);
                // The copied Task must link forward to the copied Bug, not to the source Bug.
                Assert.Contains(task.Relations, link => link.Rel == "System.LinkTypes.Hierarchy-Forward" && link.TargetId == (int)(long)bug["System.Id"]);
            });
        }

        [Fact]
        public void AWorkItemEditedTwiceIsRolledBackWithAllFieldsToItsFirstRevision()
        {
            Connected();
            try
            {
                const string by = "Alice Admin <alice@sample.local>";
                // Creating the item gives it revision 1 with only a title. The two updates below
                // make revisions 2 and 3.
                int id = VsoStandIn.Store.Update(0, "Task", VsoStandIn.Project, new Dictionary<string, object> { ["System.Title"] = "Draft" }, null, null, by).Id;
                VsoStandIn.Store.Update(id, null, null, new Dictionary<string, object> { ["System.Title"] = "Reviewed", ["System.State"] = "Active" }, null, null, by);
                VsoStandIn.Store.Update(id, null, null, new Dictionary<string, object> { ["System.Title"] = "Done", ["System.State"] = "Closed" }, null, null, by);
                var rollback = new RollbackWorkItem { TypeOfRollback = "All fields", ReasonForRollback = "back to the draft",
                    WorkItemCollection = new List<RollbackWorkItemInfo> { new RollbackWorkItemInfo { WorkItemId = id, RevisionNumber = 1 } } };
                // The rollback to revision 1 covers all fields, so both the title and the state
                // are expected to revert.
                Assert.Equal(WAStatusCode.Success, new ProjectService().RollbackWorkitem(rollback));
                RevisionRecord current = VsoStandIn.Store.GetWorkItem(id).Current;
                // A rollback adds a revision rather than removing any: 1 created, 2 and 3 edited,
                // 4 the rollback.
                Assert.Equal(4, current.Rev);
                Assert.Equal("Draft", current["System.Title"]);
                // State returns to New, the state revision 1 held even though the create gave only
                // a title.
                Assert.Equal("New", current["System.State"]);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void ABaselineIsReusedAsNewWorkItemsOfANewBaseline()
        {
            InCall(service =>
            {
                string path = "/" + Create(service, 1, 2) + ".baseline";
                NameValueCollection headers = HttpContext.Current.Request.Headers;
                headers["targtoken"] = headers["tokenkey"];
                // The reuse is built from the baseline's own work items and revisions, read back
                // rather than assumed.
                var infos = service.GetBaseline(path, 0).WorkItemInfos;
                CopyBaselineResult result = service.ReuseBaseline(new CopyParam { RelServerPath = "/", BaseLineComment = "Reuse" + Guid.NewGuid().ToString("N"), ShouldCreateBaseline = true,
                    SelectedWIs = infos.ToDictionary(info => info.WorkItemId.ToString(), info => info.RevisionNumber.ToString()), OpennedBaselineLabel = path, sourceBaseline = new Baseline { RelServerPath = path },
                    SelectedWorkItemDetails = infos.Select(info => new WorkItemDetails { WorkItemId = info.WorkItemId.ToString(), WorkItemRevisionNumber = info.RevisionNumber.ToString() }).ToList(),
                    LinkedItemTypeToCopy = "Related", TargetProjectUri = "5a1e0000-0000-0000-0000-000000000002", TargetProjectName = "SampleProject", TargetTeamName = headers["connectedteamfolder"] }).Result;
                // Both reused items have ids above 2, so neither is source item 1 or 2; new work
                // items were created for them.
                Assert.Equal(2, result.CreatedBaseline.WorkItemInfos.Count(info => info.WorkItemId > 2));
            });
        }

        [Fact]
        public void ABaselinesDetailedReportListsItsWorkItemsWithTheirLinkTypes()
        {
            InCall(service =>
            {
                string path = "/" + Create(service, 1, 2) + ".baseline";
                // ShowAllWorkItems is set so every work item in the baseline appears in the
                // report, not only changed ones.
                DifferenceReportOutput report = service.GenerateBaselineDetailedReport(new ReportGenerationParameters { ReportName = "R" + Guid.NewGuid().ToString("N"), FirstBaselineLabel = path, ShowAllWorkItems = true });
                // FileBytes is opened read-only as a Word document, and the checks search the
                // body's combined text.
                using (var document = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(new MemoryStream(report.FileBytes), false))
                {
                    string text = document.MainDocumentPart.Document.Body.InnerText;
                    Assert.Contains("Link Type", text);
                    // Tested By is one of the link types the sample items carry, so it must appear
                    // alongside the Link Type heading.
                    Assert.Contains("Tested By", text);
                }
            });
        }

        [Fact]
        public void ABaselinesDetailedReportClosesEveryTableItOpens()
        {
            InCall(service =>
            {
                string path = "/" + Create(service, 1, 2) + ".baseline", name = "R" + Guid.NewGuid().ToString("N");
                // Besides returning the document, the report leaves an HTML file named after
                // ReportName in the temp folder, which is read next.
                service.GenerateBaselineDetailedReport(new ReportGenerationParameters { ReportName = name, FirstBaselineLabel = path, ShowAllWorkItems = true });
                string html = File.ReadAllText(Path.Combine(Path.GetTempPath(), name + ".html"));
                // Counting opening and closing tags is a coarse balance check; it does not verify
                // nesting.
                Assert.Equal(Regex.Matches(html, "<table").Count, Regex.Matches(html, "</table>").Count);
                Assert.Equal(Regex.Matches(html, "<tr").Count, Regex.Matches(html, "</tr>").Count);
            });
        }

        [Fact]
        public void ADetailedReportWithoutASessionIsNotAnsweredWithAnotherReportOfTheSameName()
        {
            InCall(service =>
            {
                // A single-item baseline keeps this report small. The unique name lets the second
                // call collide only with the first.
                string path = "/" + Create(service, 1) + ".baseline", name = "R" + Guid.NewGuid().ToString("N");
                Assert.True(service.GenerateBaselineDetailedReport(new ReportGenerationParameters { ReportName = name, FirstBaselineLabel = path, ShowAllWorkItems = true }).Success);
                // Removing tokenkey leaves the request without a session for the second call.
                HttpContext.Current.Request.Headers.Remove("tokenkey");
                DifferenceReportOutput report = service.GenerateBaselineDetailedReport(new ReportGenerationParameters { ReportName = name, FirstBaselineLabel = path, ShowAllWorkItems = true });
                Assert.False(report.Success);
                // The failed call must return no bytes at all, so the first call's report of the
                // same name is not handed back.
                Assert.Null(report.FileBytes);
            });
        }

        [Fact]
        public void TheReportsComparisonOfTwoBaselinesNamesTheLinkTypes()
        {
            InCall(service =>
            {
                // Two baselines of the same items, so the comparison has link results to report
                // for each item.
                string first = "/" + Create(service, 1, 2) + ".baseline", second = "/" + Create(service, 1, 2) + ".baseline";
                BaselineComparisonResult result = service.GetBaselinesWorkItemComparisonForReport(first, second, false, true, 0);
                // Item 2's link comparisons are taken by their link type names. Single fails if
                // item 2 appears more than once.
                var links = result.BaselineWorkItemComparisonResultList.Single(item => item.FirstWorkItemId == 2).LinkComparisonResultList.Select(link => link.LinkTypeName).ToList();
                Assert.Contains("Parent", links);
                Assert.Contains("Tested By", links);
                // No link may fall back to Unknown, which would mean its type name was not
                // resolved.
                Assert.DoesNotContain("Unknown", links);
            });
        }

        [Fact]
        public void TheReportGeneratorDownloadsAWorkItemsAttachment()
        {
            InCall(service =>
            {
                // The attachment is found in the store by file name, and its URL is built from its
                // id.
                var attachment = VsoStandIn.Store.Attachments.First(a => a.FileName == "reset-log.txt");
                // The URL travels URL-encoded in the downloadFileUrl header, which the service
                // reads instead of a parameter.
                HttpContext.Current.Request.Headers["downloadFileUrl"] = HttpUtility.UrlEncode(HostStore.AttachmentUrl(attachment.Id));
                using (var reader = new StreamReader(service.DownloadFileFromTfsServer()))
                {
                    // The full file content must come back byte for byte, newlines included.
                    Assert.Equal("12:00 reset requested\n12:00 no mail queued\n", reader.ReadToEnd());
                }
            });
        }

        [Fact]
        public void WorkItemsThatConcurrentComparisonsKeepInTheCacheAreAllKept()
        {
            // The method is private, so it is reached through reflection and invoked on a new
            // manager for each token.
            MethodInfo keep = typeof(Web.Services.Common.TfsDataRetrievalManager).GetMethod("SetWorkItemInCache", BindingFlags.NonPublic | BindingFlags.Instance);
            // 4000 distinct tokens written in parallel give concurrent writes many chances to
            // collide on the shared dictionary.
            string[] tokens = Enumerable.Range(0, 4000).Select(i => Guid.NewGuid().ToString()).ToArray();
            System.Threading.Tasks.Parallel.ForEach(tokens, token => keep.Invoke(new Web.Services.Common.TfsDataRetrievalManager(),
                new object[] { new TfsCompositeInfo { UserTokenKey = token, TfsProjectUri = "SampleProject" }, new object(), 1, 1, false, true }));
            // Every token must end up as a key; an entry lost to a concurrent write fails this
            // check.
            Assert.All(tokens, token => Assert.True(Global.WorkItemRepositoryDictionary.ContainsKey(token)));
        }

        [Fact]
        public void TwoBaselinesAreComparedPageByPageWithTheirStatuses()
        {
            InCall(service =>
            {
                // Items 1 and 2 are in both baselines, 3 only in the first, 4 only in the second,
                // so the union has 4 items.
                string first = "/" + Create(service, 1, 2, 3) + ".baseline", second = "/" + Create(service, 1, 2, 4) + ".baseline";
                var expected = new[] { Tuple.Create(1, WorkItemComparisonResultEnum.NoChange), Tuple.Create(2, WorkItemComparisonResultEnum.NoChange),
                    Tuple.Create(3, WorkItemComparisonResultEnum.Added), Tuple.Create(4, WorkItemComparisonResultEnum.Removed) };
                // As the UI pages: the count first, then the pages; the count finds no comparison cache file and writes
                // one, the pages read it.
                Assert.Equal(4, service.GetBaselineComparisonCount(first, second));
                // Page 1 of size 10 holds all four results. They are sorted by id because the page
                // order is not part of what is checked.
                Assert.Equal(expected, service.GetBaselineComparisonResult(first, second, 1, 10, false)
                    .Select(result => Tuple.Create(result.FirstWorkItemId, result.BaselineWorkItemComparisonStatus)).OrderBy(result => result.Item1));
            });
        }
    }
}
