/*
 * Integration tests that drive SmartDocsService, ResourceService, WordImportService and
 * ProjectService against the sample project in VsoStandIn, checking the work-item store and the
 * Word files that come back. Each test first calls BaselineProjectServiceTests.Connected, which
 * leaves a current HttpContext whose request headers name the project and team, and its finally
 * block clears that context. NewDocument saves a Feature-rooted template through ResourceService,
 * then adds a document rooted at work item 1 and returns its server path. Section, version, search
 * and review calls all take that path. Tests that export Word call ColoursCached first, and the
 * exported bytes are read back through WordText.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using Newtonsoft.Json;
using torneTo.BAL;
using torneTo.BAL.Models;
using torneTo.Tests.BAL;
using torneTo.Tests.Vso;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Mongo;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.Services
{
    /// <summary>Smart Docs documents, their Word import and the smart report as the UI asks the services for them, on the sample project.</summary>
    public class SmartDocsServiceTests
    {
        /// <summary>
        /// Used both as the link type of the template mappings and as the relation that
        /// AssertLinked expects on the parent. A Forward hierarchy link runs from parent to child.
        /// </summary>
        private const string Hierarchy = "System.LinkTypes.Hierarchy-Forward";

        /// <summary>
        /// The work item colours as the services app caches them from its App_Data at the first lookup
        /// (through the request's MapPath, which a request made outside the host can't do).
        /// </summary>
        private static void ColoursCached()
        {
            // Walks three folders up from the test output directory into the services project's
            // App_Data. Each WorkItemColor element becomes one entry keyed by its wiName
            // attribute, and ToDictionary throws if two elements share a wiName.
            var colours = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "torneTo.Web.Services", "App_Data", "ColorCodeMapping.xml"))
                .Descendants("WorkItemColor").ToDictionary(c => (string)c.Attribute("wiName"), c => (string)c.Attribute("wiColorCode"));
            // Stored as JSON under the key the services look up, so their first colour lookup is
            // served from the cache and MapPath is never reached.
            RedisHelper.SaveInCache("SmartDocsColorCodeMapping", JsonConvert.SerializeObject(colours));
        }

        /// <summary>
        /// Opens the docx bytes read-only and returns the body's InnerText. That text joins all
        /// runs with no separators and drops formatting, so callers can only check for substrings.
        /// </summary>
        private static string WordText(byte[] docx)
        {
            using (var document = WordprocessingDocument.Open(new MemoryStream(docx), false))
            {
                return document.MainDocumentPart.Document.Body.InnerText;
            }
        }

        /// <summary>
        /// Overload for callers, including other test classes, that need only the path. The name is
        /// a prefix, and a fresh GUID is appended to it so that repeated calls never collide.
        /// </summary>
        internal static string NewDocument(string name = "Spec ")
        {
            return NewDocument(out _, out _, name);
        }

        /// <summary>A document of Feature 1 made with a template saved through the services: features hold their user stories.</summary>
        private static string NewDocument(out string templateName, out SmartDocsTemplate template, string name = "Spec ")
        {
            // The user-story mapping has no links of its own, so stories are leaves. The same
            // object is placed both in the mapping list and inside the Feature mapping's links.
            var story = new SmartDocsTemplateItem { wiType = "User Story", linkTypes = new List<string> { Hierarchy }, links = new SmartDocsTemplateItemCollection() };
            template = new SmartDocsTemplate { TemplateGuid = Guid.NewGuid().ToString(), RootWI = "Feature", WIMappings = new List<SmartDocsTemplateItem>
            {
                story, new SmartDocsTemplateItem { wiType = "Feature", linkTypes = new List<string> { Hierarchy }, links = new SmartDocsTemplateItemCollection { story } }
            } };
            // The template name is unique per call, so each document gets its own template.
            // ADocumentIsFoundByItsWorkItemAndItsTemplateIsInUse relies on this when it checks the
            // association.
            templateName = "Features " + Guid.NewGuid().ToString("N");
            // Saved as a meta template whose content is a SmartDocsFile carrying only the
            // template.
            new ResourceService().SaveAsTemplate(new TemplateFile { Name = templateName, FileType = FileType.SmartDocs, IsMetaTemplate = true, FileContent = JsonConvert.SerializeObject(new SmartDocsFile { Template = template }) });

            // The root metadata points at sample work item 1, a Feature, with ParentTypePath "/"
            // and no children yet. Later tests expect that item's title to be "Sign-in".
            var document = new SmartDocsFile { DocumentGuid = Guid.NewGuid().ToString(), Template = template,
                SmartDocsMetaInfo = new SmartDocsMetaInfo { UniqueId = Guid.NewGuid().ToString(), Id = 1, Type = "Feature", ParentPath = string.Empty, ParentTypePath = "/", Children = new List<SmartDocsMetaInfo>() } };
            // WithWorkItem and WorkItemId "1" tie the file to the root work item, and TemplateName
            // ties it to the template saved above. Result blocks until the upload task finishes.
            ScFileItem file = new ResourceService().AddFile(new UploadDataInfo { FileName = name + Guid.NewGuid().ToString("N"), ParentFolder = "/", Type = FileType.SmartDocs.ToString(),
                FileData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(document)), WithWorkItem = true, WorkItemId = "1", TemplateName = templateName }).Result;
            // Each new document is expected to come back with FileId 1. RelServerPath is the key
            // that every later service call uses to find the document.
            Assert.Equal(1u, file.FileId);
            return file.RelServerPath;
        }

        /// <summary>A new section under parentId (at parentIndex among its siblings), whose path from the root (ids and types) is given as the client keeps it.</summary>
        private static SmartDocsSection NewSection(string path, int parentId, string parentPath, int parentIndex, string parentTypePath, string type, string title, string description = null)
        {
            // The new section's type path is the parent's type path plus "/" and its own type. For
            // example, "" and "User Story" give "/User Story", while "/Feature" and "User Story"
            // give "/Feature/User Story". IsNew makes UpdateSection create a work item for it.
            return new SmartDocsSection { FilePath = path, IsNew = true, ParentId = parentId, ParentPath = parentPath, ParentIndex = parentIndex, Type = type, Title = title, Description = description, ParentTypePath = parentTypePath + "/" + type };
        }

        private static void AssertLinked(int parentId, int childId)
        {
            // Projects the parent's current relations to "rel target" strings. For parent 1 and
            // child 7 the expected entry is "System.LinkTypes.Hierarchy-Forward 7".
            Assert.Contains(Hierarchy + " " + childId, VsoStandIn.Store.GetWorkItem(parentId).Current.Relations.Select(r => r.Rel + " " + r.TargetId));
        }

        [Fact]
        public void SectionAddedToADocumentOfFeature1IsANewWorkItemAndTheDocumentComesOutAsWord()
        {
            BaselineProjectServiceTests.Connected();
            // Needed here because GenerateDocument looks up work item colours.
            ColoursCached();
            try
            {
                string path = NewDocument();
                var service = new SmartDocsService();

                // Adds one new User Story under root 1 at index 0 and blocks on the task. The last
                // three arguments are the same in every call in this file.
                SmartDocsResult added = service.UpdateSection(new SmartDocsSectionCollection { NewSection(path, 1, "/1", 0, string.Empty, "User Story", "User pays by card") }, false, string.Empty, 0).Result;

                // Assert.Single returns the only section in the result, and its Id is the newly
                // created work item's id.
                int id = Assert.Single(added.SmartDocsSectionCollection).Id;
                Assert.Equal("User pays by card", VsoStandIn.Store.GetWorkItem(id).Current["System.Title"]);
                AssertLinked(1, id);
                // Sections come back in document order, root first and then the new story.
                SmartDocsResult document = service.GetSmartDocsDocument(path, string.Empty, string.Empty, false, 0);
                Assert.Equal(new[] { 1, id }, document.SmartDocsSectionCollection.Select(section => section.Id));
                // The export takes the listed sections together with the display-properties Redis
                // key that GetSmartDocsDocument returned for them.
                ExportFileResult word = service.GenerateDocument(new SmartDocExportFileInfo { DocName = "Spec", DocType = ExportFiletOutputType.docx, SmartDocsSectionCollection = document.SmartDocsSectionCollection }, document.SmartdocDisplayPropertiesRedisKey);
                Assert.True(word.Success);
                string text = WordText(word.FileBytes);
                // "Sign-in" is the title of root work item 1, so both the root and the new story
                // reach the Word body.
                Assert.Contains("Sign-in", text);
                Assert.Contains("User pays by card", text);
            }
            finally
            {
                // Clears the request context that Connected set, so the next test does not inherit
                // it.
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void AnOlderVersionOfADocumentIsOpenedComparedAndRolledBack()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                string path = NewDocument();
                var service = new SmartDocsService();
                var resources = new ResourceService();
                // Makes a named version whose comment equals its name and returns whether the
                // operation succeeded. v1 is taken before the story exists and v2 after.
                Func<string, bool> version = name => resources.CreateVersion(JsonConvert.SerializeObject(new CreateVersion { FilePath = path, VersionName = name, VersionComment = name }), FileType.SmartDocs).OperationStatus;
                Assert.True(version("v1"));
                int id = Assert.Single(service.UpdateSection(new SmartDocsSectionCollection { NewSection(path, 1, "/1", 0, string.Empty, "User Story", "User pays by card") }, false, string.Empty, 0).Result.SmartDocsSectionCollection).Id;
                Assert.True(version("v2"));

                FileVersionCollection versions = resources.GetVersionCollection(path, FileType.SmartDocs);
                // Versions are listed in creation order, and each gets its own id.
                Assert.Equal(new[] { "v1", "v2" }, versions.Select(v => v.Name));
                Assert.NotEqual(versions[0].VersionId, versions[1].VersionId);
                // Opening v1 yields content that has the root's title but not the story added
                // after it.
                VersionManagementResult first = resources.OpenVersion(path, versions[0].VersionId, null, FileType.SmartDocs);
                Assert.True(first.OperationStatus);
                Assert.Contains("Sign-in", first.VersionContent);
                Assert.DoesNotContain("User pays by card", first.VersionContent);
                // Comparing v1 with v2 brings in the story title that only v2 has.
                VersionManagementResult compared = resources.CompareVersion(JsonConvert.SerializeObject(new VersionComparision { VersionFilePath = path, OldVersionId = versions[0].VersionId, NewVersionId = versions[1].VersionId }), FileType.SmartDocs);
                Assert.Contains("User pays by card", compared.VersionContent);

                // With RollbackStructureChecked set, rolling back to v1 returns the document's
                // structure to the root alone. Only the listing is checked afterwards, not the
                // story work item.
                RollbackVersionResult rolledBack = resources.RollbackVersion(JsonConvert.SerializeObject(new RollbackVersionParam { FilePath = path, VersionId = versions[0].VersionId, RollbackStructureChecked = true }), FileType.SmartDocs);
                Assert.Equal(WAStatusCode.Rollback_Successfull, rolledBack.WaStatusCode);
                Assert.Equal(new[] { 1 }, service.GetSmartDocsDocument(path, string.Empty, string.Empty, false, 0).SmartDocsSectionCollection.Select(section => section.Id));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void AnOlderVersionIsCopiedAsAVersionedDocumentOfNewWorkItems()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                string path = NewDocument();
                var resources = new ResourceService();
                // v1 is taken while the document still holds only its root. Its creation also
                // makes the versions' folder that the copy relies on.
                Assert.True(resources.CreateVersion(JsonConvert.SerializeObject(new CreateVersion { FilePath = path, VersionName = "v1" }), FileType.SmartDocs).OperationStatus);
                // The story is added after v1, so the copy made from v1 must not contain it.
                new SmartDocsService().UpdateSection(new SmartDocsSectionCollection { NewSection(path, 1, "/1", 0, string.Empty, "User Story", "User pays by card") }, false, string.Empty, 0).Wait();

                // The copy's own first version is made once the versions' folder exists (made by v1 above).
                CopyFileResult copy = resources.CopyVersion(new CopyFileParams { NewTitle = "Copy " + Guid.NewGuid().ToString("N"), FilePath = path, ParentFolderPath = "/", VersionId = resources.GetVersionCollection(path, FileType.SmartDocs)[0].VersionId,
                    IsReadOnly = true, TypeOfCopy = "Smart Docs fields", CreateVersionOfCopiedFile = true, VersionTitleName = "copied", IsSameProject = true }, FileType.SmartDocs);

                // The copy is made from v1 with the "Smart Docs fields" copy type. Its single
                // section is a newly made work item that carries the root's title, and the copy's
                // only version is the one named "copied".
                Assert.True(copy.IsSuccess);
                int id = Assert.Single(new SmartDocsService().GetSmartDocsDocument(copy.ScFileItem.RelServerPath, string.Empty, string.Empty, false, 0).SmartDocsSectionCollection).Id;
                Assert.NotEqual(1, id);
                Assert.Equal("Sign-in", VsoStandIn.Store.GetWorkItem(id).Current["System.Title"]);
                Assert.Equal(new[] { "copied" }, resources.GetVersionCollection(copy.ScFileItem.RelServerPath, FileType.SmartDocs).Select(v => v.Name));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void AfterTheFolderTreesCacheIsEmptiedADocumentGetsAVersionAndTheTreeListsEveryItem()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                var resources = new ResourceService();
                Func<string, bool> version = path => resources.CreateVersion(JsonConvert.SerializeObject(new CreateVersion { FilePath = path, VersionName = "v1" }), FileType.SmartDocs).OperationStatus;
                Assert.True(version(NewDocument()));
                // Redis restarted empty (start.sh keeps no dump); the documents and the versions' folder stay in the store.
                var headers = HttpContext.Current.Request.Headers;
                // The folder-tree cache key is built from the project URI and team that Connected
                // put in the request headers. Removal must report success, which proves the tree
                // was cached before this point.
                Assert.True(RedisHelper.RemoveFromCache(new ScItemDirectoryUpdationModel { TFSProjectUri = headers["SetProjectUri"], TeamName = headers["connectedteamfolder"], ScFolderName = "SmartDocs", FileType = "SmartDocs" }.RedisScItemsKey));

                // The second document and its version are made while the tree cache is empty, so
                // the tree has to be rebuilt from the store.
                Assert.True(version(NewDocument()));
                Assert.Equal(3, resources.GetScItemCollection(FileType.SmartDocs.ToString(), true, true, false).Count); // both documents and the versions' folder
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void ADocumentIsFoundByItsWorkItemAndItsTemplateIsInUse()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                // The out values identify the template that this document was made from.
                string path = NewDocument(out string templateName, out SmartDocsTemplate template);
                int id = Assert.Single(new SmartDocsService().UpdateSection(new SmartDocsSectionCollection { NewSection(path, 1, "/1", 0, string.Empty, "User Story", "User pays by card") }, false, string.Empty, 0).Result.SmartDocsSectionCollection).Id;
                var resources = new ResourceService();

                // Searches all Smart Docs documents for the one holding the new story's work item
                // id.
                ArtifactsInfoCollection found = resources.SearchArtifacts(new SearchClause { Criteria = SearchCriteria.ElementIdWithinSmartDocs, Data = id.ToString(), FileType = FileType.SmartDocs });
                // Artifact names come back without the leading slash that RelServerPath carries.
                Assert.Contains(found, artifact => artifact.Name == path.TrimStart('/'));
                // The template, named and identified by its GUID, is reported as associated
                // because the document above uses it.
                Assert.Equal(WAStatusCode.TemplateIsAssociated, resources.CheckTemplateFileAssociation(new UpdateTemplateParam { FileName = templateName, FileType = FileType.SmartDocs.ToString(), IsMetaTemplate = true, TempFileGuid = template.TemplateGuid }));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void WordDocumentIsPreviewedWithItsRuleSetAndImportedAsLinkedWorkItems()
        {
            BaselineProjectServiceTests.Connected();
            ColoursCached();
            // Written to the temp folder under a unique name, so the preview can read it.
            string docx = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".docx");
            try
            {
                File.WriteAllBytes(docx, WordImportTests.Docx().ToArray());
                // Heading1 becomes a Feature titled by the heading. Each Heading2 under it becomes
                // a User Story titled by its heading, with a Child link, and the following
                // paragraphs give that story's description.
                const string ruleSet = "<RulesSets><Heading1 WiType=\"Feature\" Property=\"Title\">"
                    + "<Heading2 WiType=\"User Story\" Property=\"Title\" LinkType=\"Child\"><Paragraph Property=\"Description\"/></Heading2></Heading1></RulesSets>";
                // The preview holds a Redis id and a tree of work-item metadata, but creates no
                // work items yet.
                PreviewOutput preview = new WordImportService().GetPreviewHTML(new PreviewParam { FilePath = docx, RuleSet = ruleSet }).Result;
                Assert.NotNull(preview.RedisGuidId);
                // The services app answers the preview in JSON as WCF writes it.
                new DataContractJsonSerializer(typeof(PreviewOutput)).WriteObject(new MemoryStream(), preview);

                // The Smart Docs client adds the previewed items to the document level by level: each level under the work items made by the one above.
                string path = NewDocument();
                var service = new SmartDocsService();
                // The single Heading1 of the sample docx yields exactly one Feature at the top of
                // the tree.
                WorkItemMetaInfo feature = Assert.Single(preview.WorkItemMetaInfoColl);
                // Returns null when the property is absent and throws if the name appears twice.
                Func<WorkItemMetaInfo, string, string> property = (item, name) => item.Properties.SingleOrDefault(p => p.Name == name)?.Value;
                // The Feature goes under root 1 at index 0 with the title taken from the preview.
                int featureId = Assert.Single(service.UpdateSection(new SmartDocsSectionCollection { NewSection(path, 1, "/1", 0, string.Empty, feature.WorkItemType.Value, property(feature, "Title")) }, false, string.Empty, 0).Result.SmartDocsSectionCollection).Id;
                var stories = new SmartDocsSectionCollection();
                // The stories go under the new Feature: parent path "/1/" plus its id, index 1,
                // and type path "/Feature", so their own type path becomes "/Feature/User Story".
                stories.AddRange(feature.Childern.Select(story => NewSection(path, featureId, "/1/" + featureId, 1, "/Feature", story.WorkItemType.Value, property(story, "Title"), property(story, "Description"))));
                // Ids are kept in the order the stories were sent, which matches the preview's
                // order.
                int[] storyIds = service.UpdateSection(stories, false, string.Empty, 0).Result.SmartDocsSectionCollection.Select(section => section.Id).ToArray();

                // Levels are root 0, Feature 1, and both stories 2.
                Assert.Equal(new[] { 0, 1, 2, 2 }, service.GetSmartDocsDocument(path, string.Empty, string.Empty, false, 0).SmartDocsSectionCollection.Select(section => section.Level));
                Assert.Equal("Login", VsoStandIn.Store.GetWorkItem(featureId).Current["System.Title"]);
                Assert.Equal(new[] { "Password reset", "Sign out" }, storyIds.Select(id => VsoStandIn.Store.GetWorkItem(id).Current["System.Title"]));
                // Only the second story's description is checked, and its stored HTML only has to
                // contain the paragraph text.
                Assert.Contains("A user can sign out.", Convert.ToString(VsoStandIn.Store.GetWorkItem(storyIds[1]).Current["System.Description"]));
                AssertLinked(1, featureId);
                Assert.All(storyIds, id => AssertLinked(featureId, id));
            }
            finally
            {
                // The temp docx is deleted even when an assertion fails.
                File.Delete(docx);
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void AReviewBoundToADocumentIsStoredInItAndReportedAsDone()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                string path = NewDocument();
                // Uses the BAL repository directly, on the persistence server and under the Smart
                // Docs file type name.
                var repository = new torneTo.BAL.Repositories.SmartDocsRepository(BALCommon.GetPersistenceServer(), FileType.SmartDocs.ToString());

                // Binds review 42 and its version metadata to the document.
                OperationResult bound = repository.BindReviewWithSmartDocs(new VersionMeta { VersionId = "v1", CreatedDate = "01/01/2025" }, path, 42, "Review of the spec", false, "ReviewManagement");

                Assert.Equal(OperationStatusTypes.Success, bound.OperationStatus);
                // The document then has exactly one link module, and its link info is keyed by the
                // review id as a string.
                Assert.True(new SmartDocsService().GetSmartDocsDocument(path, string.Empty, string.Empty, false, 0).SmartDocsFile.LinkModules.ModuleList.Single().LinkInfo.ContainsKey("42"));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void AWordDocumentOutsideTheUploadFolderIsNeitherPreviewedNorUploaded()
        {
            BaselineProjectServiceTests.Connected();
            // Unlike the import test's temp-folder file, this one is written to the application
            // base directory.
            string docx = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Guid.NewGuid() + ".docx");
            try
            {
                File.WriteAllBytes(docx, WordImportTests.Docx().ToArray());
                const string ruleSet = "<RulesSets><Heading1 WiType=\"Feature\" Property=\"Title\"/></RulesSets>";
                // The preview fails as a WCF fault carrying ExceptionDetails, while the upload
                // below throws a plain ArgumentException.
                Assert.Throws<System.ServiceModel.Web.WebFaultException<ExceptionDetails>>(() => new WordImportService().GetPreviewHTML(new PreviewParam { FilePath = docx, RuleSet = ruleSet }).GetAwaiter().GetResult());
                Assert.Throws<ArgumentException>(() => new WordImportService().UploadWordImportFile(new UploadFile { FileName = "spec.docx", FilePath = docx }));
            }
            finally
            {
                File.Delete(docx);
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void SmartReportOfWorkItemIdsComesBackAsAWordDocument()
        {
            BaselineProjectServiceTests.Connected();
            // Asks for the report of stories 2 and 3 with the css file next to the template and a
            // default work item URL.
            AssertTitleReportOfStories2And3(report =>
                new ProjectService().GetSmartReportByWorkItemIds(new List<int> { 2, 3 }, report, Path.ChangeExtension(report, ".css"), "http://127.0.0.1/wi/", string.Empty, false, false, true, string.Empty, string.Empty, 0));
        }

        /// <summary>The smart report job keeps the report it made as its job result.</summary>
        [Fact]
        public void SmartReportJobKeepsItsReportAsTheJobResult()
        {
            // Connected returns the token that the job call takes.
            string token = BaselineProjectServiceTests.Connected();
            AssertTitleReportOfStories2And3(report =>
            {
                // The job writes its result to Redis under "jobresultprefix" plus this GUID.
                string jobGuid = Guid.NewGuid().ToString();
                new SmartDocsService().GenerateSmartReportJob(token, jobGuid, CommonUtility.Serialize(new SmartReportParamCollection
                {
                    WorkItemList = new List<SmartReportParam> { new SmartReportParam { WorkItemId = 2 }, new SmartReportParam { WorkItemId = 3 } },
                    AllWorkItemIDs = new List<int> { 2, 3 }, ReportFilePath = report, CssFilePath = Path.ChangeExtension(report, ".css"), DefaultWorkItemURL = "http://127.0.0.1/wi/"
                }));

                // The result is read as soon as the call returns, with no waiting.
                JobResultData job = CommonUtility.Deserialize<JobResultData>(RedisHelper.LoadFromCache("jobresultprefix" + jobGuid));
                Assert.Equal(JobStatusTypes.Success, job.Status);
                // The job result holds the serialized ExportFileResult, which the shared checks
                // then read.
                return CommonUtility.Deserialize<ExportFileResult>(job.Result);
            });
        }

        /// <summary>Writes a report template of each story's title (and its css), has <paramref name="makeReport"/> make the
        /// report of stories 2 and 3 from it, and checks that the Word file holds both titles.</summary>
        private static void AssertTitleReportOfStories2And3(Func<string, ExportFileResult> makeReport)
        {
            // The template and its css share a unique base name, so ChangeExtension finds one from
            // the other.
            string report = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                // For each User Story, the report shows System.Title labelled "Title".
                File.WriteAllText(report, "<SmartReport><WorkItem type=\"User Story\"><Property refName=\"System.Title\" label=\"Title\"/></WorkItem></SmartReport>");
                File.WriteAllText(Path.ChangeExtension(report, ".css"), "div { color: black; }");

                ExportFileResult result = makeReport(report);

                Assert.True(result.Success);
                // Report bytes come from FilesPath.DocsStream, whereas GenerateDocument fills
                // FileBytes.
                string text = WordText(result.FilesPath.DocsStream);
                // These are the sample titles of stories 2 and 3.
                Assert.Contains("User signs in with a password", text);
                Assert.Contains("User resets the password", text);
            }
            finally
            {
                // Both temporary files are removed whatever the outcome.
                File.Delete(report);
                File.Delete(Path.ChangeExtension(report, ".css"));
                HttpContext.Current = null;
            }
        }
    }
}
