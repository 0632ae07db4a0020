/*
 * Exercises the SmartDocs area controller in process, each test building it through
 * UiTestContext.WithRequest so that it has a fake HTTP context and empty route data. Documents are
 * made by serializing section collections and are passed to the version, rollback and copy hooks
 * that the UIUtility lookups return for the component name. The JSON answer carried in each
 * OperationResult's Tag is read back as a JObject. Other tests call counting, template saving,
 * template compatibility, drag-and-drop deserialization and the recursive file search directly on
 * the controller.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using torneTo.Web.Common;
using torneTo.Web.UI.Areas.SmartDocs.Controllers;
using torneTo.Web.UI.Models;
using Xunit;

namespace torneTo.Tests.UI
{
    public class SmartDocsControllerTests
    {
        /// <summary>
        /// Name under which the UIUtility lookups find the SmartDocs controller's version, rollback
        /// and copy hooks.
        /// </summary>
        private const string Component = "torneToWebSmartDocs";

        /// <summary>
        /// The default path is the SmartDocs action of the SmartDocs controller in the SmartDocs
        /// area, and no test passes another one.
        /// </summary>
        private static SmartDocsController Controller(string path = "/SmartDocs/SmartDocs/SmartDocs")
        {
            return UiTestContext.WithRequest(new SmartDocsController(), path);
        }

        /// <summary>
        /// Assert.IsType fails the test when Tag is not a JsonResult; JObject.FromObject then lets
        /// the tests index its Data by property name.
        /// </summary>
        private static JObject Answer(OperationResult result)
        {
            return JObject.FromObject(Assert.IsType<JsonResult>(result.Tag).Data);
        }

        /// <summary>
        /// Builds a serialized version with one section per title, in order, so Document("Intro",
        /// "Scope") puts "Scope" at index 1. The display-properties key is always "key1", and the
        /// rollback test reads it back.
        /// </summary>
        private static string Document(params string[] titles)
        {
            var sections = new SmartDocsSectionCollection();
            foreach (string title in titles) sections.Add(new SmartDocsSection { Title = title });
            return CommonUtility.Serialize(new SmartDocsResult { SmartDocsSectionCollection = sections, SmartdocDisplayPropertiesRedisKey = "key1" });
        }

        [Fact]
        public void UnentitledUserIsSentToTheErrorPageOutsideTheArea()
        {
            // A fresh controller has no AllowedFeatures, so the first SmartDocs call is refused.
            SmartDocsController controller = Controller();

            // The error page is a root controller: a redirect that kept the SmartDocs area found nothing.
            var refused = Assert.IsType<RedirectToRouteResult>(controller.SmartDocs());
            Assert.Equal("ErrorPage", refused.RouteValues["controller"]);
            Assert.Equal(string.Empty, refused.RouteValues["area"]);

            // Granting this feature name makes the same action render its view.
            controller.AllowedFeatures = new List<string> { "torneTo.Web.SmartDocs" };
            Assert.IsType<ViewResult>(controller.SmartDocs(true));
        }

        [Fact]
        public void OpenedVersionIsTheAnswerOfVersionManagement()
        {
            SmartDocsController controller = Controller();
            IVersionable versionable = UIUtility.GetModuleVersionController(Component, controller.ControllerContext);

            // VersionManagementController sends the Tag only when the hook cancels its own answer.
            OperationResult opened = versionable.AfterOpenVersion(Document("Intro", "Scope"));
            Assert.Equal(OperationStatusTypes.CancelledByUser, opened.OperationStatus);
            // Index 1 is the second section, "Scope", so the whole collection travels in the
            // answer's data and not just its first item.
            Assert.Equal("Scope", (string)Answer(opened)["data"]["smartDocsSectionCollection"][1]["title"]);

            // A comparison must not end as CancelledByUser, so version management keeps its own
            // answer there.
            Assert.NotEqual(OperationStatusTypes.CancelledByUser, versionable.AfterVersionComparision(string.Empty).OperationStatus);
        }

        [Fact]
        public void RollbackAnswersTheSectionsOrTheServiceMessage()
        {
            IRollbackable rollbackable = UIUtility.GetRollbackVersionModuleController(Component, Controller().ControllerContext);

            // The restored document's display-properties key comes back as displayPropertiesKey,
            // so "key1" here is the one set by Document.
            JObject done = Answer(rollbackable.AfterRollback(new RollbackVersionResult { VersionContent = Document("Intro"), OperationStatus = true }));
            Assert.True((bool)done["success"]);
            Assert.Equal("key1", (string)done["displayPropertiesKey"]);

            // Only Message is set, so OperationStatus keeps its default, and the answer echoes the
            // message with success false.
            JObject refused = Answer(rollbackable.AfterRollback(new RollbackVersionResult { Message = "Version not exists or deleted by other user." }));
            Assert.False((bool)refused["success"]);
            Assert.Equal("Version not exists or deleted by other user.", (string)refused["message"]);
        }

        [Fact]
        public void CopyIsReportedWithTheCopiedFile()
        {
            ICopyable copyable = UIUtility.GetCopyableFileModuleController(Component, Controller().ControllerContext);

            // CommonController.CopyVersion sends the Tag only on Success.
            OperationResult copied = copyable.AfterCopyFile(new CopyFileResult { IsSuccess = true, ScFileItem = new ScFileItem { Name = "Spec copy" }, VersionManagementResult = new VersionManagementResult() });
            Assert.Equal(OperationStatusTypes.Success, copied.OperationStatus);
            // The test compares against the controller's public constant and not a literal, so it
            // still passes if the wording changes.
            Assert.Equal(SmartDocsController.CONST_COPY_VERSION_FILE_SUCCESS, (string)Answer(copied)["message"]);
        }

        [Fact]
        public void CountIsTheNumberOfDocumentsInTheTree()
        {
            SmartDocsController controller = Controller();
            // The folder holds two SmartDocs files, while C sits at the top level with the
            // Baselining type.
            var folder = new ScFolderItem { Name = "Specs", IsFolder = true, Children = new ScItemCollection { new ScFileItem { Name = "A", FileType = "SmartDocs" }, new ScFileItem { Name = "B", FileType = "SmartDocs" } } };
            controller.SmartDocsFolderAndFileCollection = new ScItemCollection { folder, new ScFileItem { Name = "C", FileType = "Baselining" } };

            ICountableComponent countable = controller;
            // An empty filter counts files only, giving 3 for A, B and C with the folder not
            // counted. "SmartDocs" gives 2, which shows the count descends into a folder's
            // Children.
            Assert.Equal(3, countable.GetItemsCount(string.Empty).Result.Count);
            Assert.Equal(2, countable.GetItemsCount("SmartDocs").Result.Count);
        }

        [Fact]
        public void SaveAsTemplateKeepsTheGuidOnlyWhenOverriding()
        {
            // Template guid "g1" and a non-null meta info let each save show what it keeps and
            // what it drops.
            string file = JsonConvert.SerializeObject(new SmartDocsFile { Template = new SmartDocsTemplate { TemplateGuid = "g1", RootWI = "Epic" }, SmartDocsMetaInfo = new SmartDocsMetaInfo() });
            SmartDocsController controller = Controller();

            // The same input is saved twice, differing only in the flag that tells whether an
            // existing template is overridden.
            SmartDocsFile overridden = JsonConvert.DeserializeObject<SmartDocsFile>((string)controller.BeforeSaveFileAsTemplate(file, true).Tag);
            SmartDocsFile saved = JsonConvert.DeserializeObject<SmartDocsFile>((string)controller.BeforeSaveFileAsTemplate(file, false).Tag);

            Assert.Equal("g1", overridden.Template.TemplateGuid);
            // The meta info is cleared even when the template is overridden.
            Assert.Null(overridden.SmartDocsMetaInfo);
            // Without overriding, the guid is replaced, so the new template does not reuse "g1".
            Assert.NotEqual("g1", saved.Template.TemplateGuid);
        }

        [Fact]
        public void TemplateIsCompatibleOnlyWhenTheProjectHasEveryType()
        {
            // Three types are involved: root "Epic", mapping "Feature" and a "Bug" nested one
            // level down in links, so the check has to look inside links.
            var template = new SmartDocsTemplate { RootWI = "Epic", WIMappings = new List<SmartDocsTemplateItem> { new SmartDocsTemplateItem { wiType = "Feature", links = new SmartDocsTemplateItemCollection { new SmartDocsTemplateItem { wiType = "Bug" } } } } };
            string file = CommonUtility.Serialize(new SmartDocsFile { Template = template });
            SmartDocsController controller = Controller();

            // "epic" in lower case still passes, so type names match regardless of case. Leaving
            // out "Bug" fails, so the nested link types count too.
            Assert.Equal(OperationStatusTypes.Success, controller.CheckTemplateCompatiblity(file, new List<string> { "epic", "Feature", "Bug" }).OperationStatus);
            Assert.Equal(OperationStatusTypes.Failed, controller.CheckTemplateCompatiblity(file, new List<string> { "Epic", "Feature" }).OperationStatus);
        }

        [Fact]
        public void DraggedSectionsOfForeignTypesAreRefused()
        {
            SmartDocsController controller = Controller();
            // The payload's $type names a framework file type instead of a section; deserializing
            // it is expected to throw rather than build that object.
            string foreign = "{\"$type\":\"System.IO.FileInfo, mscorlib\",\"fileName\":\"x\"}";

            // An empty section array, a null argument and the default drag type leave the call
            // with little to do besides deserializing the dragged section.
            Assert.Throws<JsonSerializationException>(() => controller.UpdateSectionOfDocumentThroughDragAndDrop("[]", foreign, null, default(DragType)));
        }

        [Fact]
        public void OpenedDocumentIsFoundInNestedFoldersWhateverTheCase()
        {
            // The file sits one folder below the root, and the folder has both hasChildren and
            // Children set.
            var tree = new ScItemCollection { new ScFolderItem { IsFolder = true, hasChildren = true, Children = new ScItemCollection { new ScFileItem { RelServerPath = "$/P/Specs/Spec.smd" } } } };

            // The query differs only in letter case ("p", "specs", "SPEC") and is still found,
            // while an unknown name in the same folder is not.
            Assert.True(Controller().CheckDocumentFileExistRecursively(tree, "$/p/specs/SPEC.smd"));
            Assert.False(Controller().CheckDocumentFileExistRecursively(tree, "$/P/Specs/Other.smd"));
        }
    }
}
