/*
 * Tests of ResourceRepository on the sample project's resource tree. Connect joins a team named
 * with a new GUID for each test, so trees cached for a team are never shared between tests. The
 * tests cover saving an image into the temp folder and a task's description, adding a Smart Docs
 * file from a meta template, finding use cases by type, failing adds while the cached tree is
 * unreadable, and copying a folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel.Web;
using System.Text;
using Newtonsoft.Json;
using torneTo.BAL;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using Xunit;

namespace torneTo.Tests.BAL
{
    /// <summary>The resource tree's files, folders and pictures of the sample project through the resource repository, each test in a team of its own.</summary>
    public class ResourceRepositoryTests
    {
        /// <summary>The sample project as BaselineRepositoryTests connects it, in a team of the test's own (so its cached trees are its own).</summary>
        private static IPersistenceServer Connect()
        {
            return BaselineRepositoryTests.Connect("Team " + Guid.NewGuid().ToString("N"));
        }

        private static MemoryStream Content(string text)
        {
            // The stream holds the text as UTF-8 bytes and starts at position 0, ready to be read.
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }

        [Fact]
        public void AMockupImageSavedUnderANameWithAFolderPartIsWrittenInTheTempFolderAndShownInTheDescription()
        {
            IPersistenceServer server = Connect();
            // The new element is taken from the Tag of Create's result. It is saved first so that
            // it has an Id that SaveAsImage can be given.
            var task = (IServerElement)server.ServerElements.Create("Task").Tag;
            task.Name = "Mockup";
            Assert.Equal(OperationStatusTypes.Success, task.Save(new Dictionary<string, object>()).OperationStatus);
            string name = "Login" + Guid.NewGuid().ToString("N");
            using (var image = new MemoryStream())
            {
                using (var bitmap = new System.Drawing.Bitmap(4, 3))
                {
                    // A 4x3 bitmap is enough to give valid PNG bytes.
                    bitmap.Save(image, System.Drawing.Imaging.ImageFormat.Png);
                }
                // Save leaves the stream at its end. Without this rewind the repository would read
                // no bytes.
                image.Position = 0;
                // The name has a folder part, "Mockups/", ahead of the file name.
                new ResourceRepository(server, "Diagram").SaveAsImage(image, task.Id.ToString(), "Mockups/" + name);
            }

            // Exactly one file in the temp folder itself must end with the name plus ".Png". The
            // wildcard lets anything come before the name.
            Assert.Single(Directory.GetFiles(Path.GetTempPath(), "*" + name + ".Png"));
            var saved = (IServerElement)server.ServerElements[task.Id.ToString()];
            // SyncToLatest re-reads the element, so the Description includes the change the
            // repository saved.
            saved.SyncToLatest();
            Assert.Contains(name + ".Png", saved.Properties["System.Description"].Value.ToString());
        }

        [Fact]
        public void AnEmptySmartDocsFileAskedWithItsTemplateContentIsAddedWithTheTemplate()
        {
            var repository = new ResourceRepository(Connect(), "SmartDocs");
            var template = new SmartDocsTemplate { TemplateGuid = Guid.NewGuid().ToString(), RootWI = "Feature", WIMappings = new List<SmartDocsTemplateItem>() };
            string templateName = "Features " + Guid.NewGuid().ToString("N");
            // The template is stored as a meta template whose content is the JSON of a
            // SmartDocsFile that holds it.
            repository.SaveAsTemplate(new TemplateFile { Name = templateName, FileType = FileType.SmartDocs, IsMetaTemplate = true, FileContent = JsonConvert.SerializeObject(new SmartDocsFile { Template = template }) });

            // The content given is empty, so whatever the file holds must come from the named
            // template because getTemplateFileContent is true.
            ScFileItem file = repository.AddFile("Spec " + Guid.NewGuid().ToString("N"), "/", "SmartDocs", new MemoryStream(), templateName: templateName, getTemplateFileContent: true);

            using (var reader = new StreamReader(repository.GetFile(file.RelServerPath, "SmartDocs", false)))
            {
                // Finding the template's GUID in the file shows that the template's content was
                // written into it.
                Assert.Contains(template.TemplateGuid, reader.ReadToEnd());
            }
        }

        [Fact]
        public void AUseCaseIsFoundAmongTheItemsAskedByItsType()
        {
            IPersistenceServer server = Connect();
            ScFileItem useCase = new ResourceRepository(server, "Usecase").AddFile("Sign-in " + Guid.NewGuid().ToString("N"), "/", "Usecase", Content("<div/>"));

            // A repository of type Scenario is asked for Usecase items, keyed by file type with a
            // list of ids.
            List<ScFileItem> found = new ResourceRepository(server, "Scenario").GetScItems(new Dictionary<string, List<string>> { { "Usecase", new List<string> { useCase.id } } }, server);

            // Exactly the added use case must come back, compared by its server path.
            Assert.Equal(new[] { useCase.RelServerPath }, found.Select(item => item.RelServerPath));
        }

        [Fact]
        public void AFolderAddedWhileTheTreeCannotBeReadFailsAndIsNotSaidToExist()
        {
            IPersistenceServer server = Connect();
            var settings = server.ServerSettings.Settings;
            // Storing "not a tree" for one minute under the key RedisScItemsKey gives for this
            // project, team and SmartNote folder makes the cached tree unreadable.
            RedisHelper.SaveInCache(new ScItemDirectoryUpdationModel { TFSProjectUri = settings["SetProjectUri"].ToString(), TeamName = settings["connectedteamfolder"].ToString(), ScFolderName = "SmartNote", FileType = "SmartNote" }.RedisScItemsKey, "not a tree", TimeSpan.FromMinutes(1));

            var fault = Assert.Throws<WebFaultException<ExceptionDetails>>(() => new ResourceRepository(server, "SmartNote").AddFolder("Docs", "/", "SmartNote"));

            // The fault's detail must carry FolderCreationFailed as its status.
            Assert.Equal((int)WAStatusCode.FolderCreationFailed, fault.Detail.Status);
        }

        [Fact]
        public void AFileAddedWhileTheTreeCannotBeReadFailsAndIsNotSaidToExist()
        {
            IPersistenceServer server = Connect();
            var settings = server.ServerSettings.Settings;
            RedisHelper.SaveInCache(new ScItemDirectoryUpdationModel { TFSProjectUri = settings["SetProjectUri"].ToString(), TeamName = settings["connectedteamfolder"].ToString(), ScFolderName = "SmartNote", FileType = "SmartNote" }.RedisScItemsKey, "not a tree", TimeSpan.FromMinutes(1));

            var fault = Assert.Throws<WebFaultException<ExceptionDetails>>(() => new ResourceRepository(server, "SmartNote").AddFile("a", "/", "SmartNote", Content("note")));

            // The failed add must not be reported as an item that already exists, and its message
            // names the file "a".
            Assert.NotEqual((int)WAStatusCode.BaselineAlreadyExist, fault.Detail.Status);
            Assert.Equal("Failed to add a on server", fault.Detail.Details);
        }

        [Fact]
        public void ACopiedFolderIsInTheTreeBesideItsSourceWhoseFilesKeepTheirPaths()
        {
            var repository = new ResourceRepository(Connect(), "SmartNote");
            Assert.NotNull(repository.AddFolder("Docs", "/", "SmartNote"));
            Assert.NotNull(repository.AddFolder("Other", "/", "SmartNote"));
            Assert.NotNull(repository.AddFile("a", "/Docs", "SmartNote", Content("note")));

            // Copies the Docs folder into /Other.
            Assert.NotNull(repository.CopyOperation("Docs", "/Docs", "/Other", "SmartNote", false, false));

            ScItemCollection tree = repository.GetScItemCollection("SmartNote");
            // The source must stay where it was and the copy must sit under /Other/Docs. Files
            // appear in the tree with the ".snt" extension.
            Assert.NotNull(tree.FindScItemUsingServerPath("/Docs/a.snt"));
            Assert.NotNull(tree.FindScItemUsingServerPath("/Other/Docs/a.snt"));
        }
    }
}
