/*
 * Tests of version packages (.vaf files made from a saved Smart Docs template) and of work-item
 * variants, run through VariantManagementService and ResourceService on the sample project.
 * NewPackage saves a template, creates an empty package and returns its root section along with
 * the paging id it was listed under. AddStories then adds existing work items under that root. To
 * read what they added, tests list the package again under a new paging id, and when they change a
 * section they pass that listing's paging id. Variant tests make copies of sample stories in the
 * same sample project and check source and target links, groups, and switching. Each test starts
 * with Connected and clears HttpContext.Current in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Web;
using System.Web;
using Newtonsoft.Json;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Entities.Variant_Management;
using torneTo.Tests.Vso;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.Services
{
    /// <summary>Version-package operations of the services app on the sample project, as the UI calls them.</summary>
    public class VariantManagementServiceTests
    {
        [Fact]
        public void ATemplateIsSavedAndAVersionPackageIsMadeFromIt()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                // The GUID-based name serves as both the template's name and its GUID, and the
                // template is saved at "/" plus that name plus ".smd".
                string name = "T" + Guid.NewGuid().ToString("N");
                var template = new SmartDocsTemplate { TemplateGuid = name, RootWI = "Feature", AlternateLinkType = "", WIMappings = new List<SmartDocsTemplateItem> { new SmartDocsTemplateItem { wiType = "Feature" } } };
                new ResourceService().SaveAsTemplate(new TemplateFile { Name = name, FileType = FileType.SmartDocs, FileServerPath = "/" + name + ".smd", FileContent = JsonConvert.SerializeObject(new SmartDocsFile { Template = template }) });

                // The single root element is sample work item 1, live, with WorkItemRev -1, as
                // AddStories also passes.
                var info = new CreateVersionPackageInfo { RootElements = new List<RevWorkItemInfo> { new RevWorkItemInfo { WorkItemId = 1, IsLive = true, WorkItemRev = -1 } } };
                // The package is named "P" plus the template name, in folder "/", and refers to
                // the template as "My Templates/" plus its name.
                RevVersionPackage package = new VariantManagementService().CreateRevVersionPackage("P" + name, "/", "My Templates/" + name, "d", "a|b", info);

                Assert.Equal("Feature", package.PackageRoot.Type);
                Assert.Equal(1, Assert.Single(package.RootItems).WorkItemId);
                // The package file path is "/" plus the package name plus ".vaf", and root item 1
                // is listed with its sample title.
                var listed = new VariantManagementService().GetSmartDocsOnRevVersionPackage("/P" + name + ".vaf", null, Guid.NewGuid().ToString(), 0, 50).SmartDocsSectionCollection;
                Assert.Equal("Sign-in", listed.Single(s => s.Id == 1).Title);
                // No template named "none" was ever saved, so creation faults with the
                // create-package code.
                var missing = Assert.Throws<WebFaultException<ExceptionDetails>>(() => new VariantManagementService().CreateRevVersionPackage("Q" + name, "/", "My Templates/none", "d", null, info));
                Assert.Equal((int)SmartDocsExceptionCodes.FailedToCreatePackage, missing.Detail.Status);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>A package made from a new template whose stories hang under the root; its path, and its root section as listed under the paging id that items are added on.</summary>
        internal static SmartDocsSection NewPackage(out string path, out RevVersionPackage package, out string paging)
        {
            // Each package gets its own template, so parallel or repeated runs never share one.
            string name = "T" + Guid.NewGuid().ToString("N");
            var story = new SmartDocsTemplateItem { wiType = "User Story", linkTypes = new List<string> { "System.LinkTypes.Hierarchy-Forward" }, links = new SmartDocsTemplateItemCollection() };
            // The only mapping is a User Story with a hierarchy link, and the root is a Feature.
            var template = new SmartDocsTemplate { TemplateGuid = name, RootWI = "Feature", AlternateLinkType = "", WIMappings = new List<SmartDocsTemplateItem> { story } };
            new ResourceService().SaveAsTemplate(new TemplateFile { Name = name, FileType = FileType.SmartDocs, FileServerPath = "/" + name + ".smd", FileContent = JsonConvert.SerializeObject(new SmartDocsFile { Template = template }) });
            package = new VariantManagementService().CreateRevVersionPackage("P" + name, "/", "My Templates/" + name, "d", null, new CreateVersionPackageInfo());
            // The path is the same name-based .vaf path that CreateRevVersionPackage produced for
            // this package.
            path = "/P" + name + ".vaf";
            // Sections added through the returned root must go with this same paging id.
            paging = Guid.NewGuid().ToString();
            // An empty CreateVersionPackageInfo leaves only the package root, which Assert.Single
            // checks.
            return Assert.Single(new VariantManagementService().GetSmartDocsOnRevVersionPackage(path, null, paging, 0, 50).SmartDocsSectionCollection);
        }

        /// <summary>
        /// Adds each given id as a live User Story with revision and update id -1, under the root
        /// section and paging id from one listing.
        /// </summary>
        private static void AddStories(SmartDocsSection root, string paging, params int[] ids)
        {
            try
            {
                // The catch below replaces the fault with an xUnit failure whose message carries
                // the service's status and details.
                new VariantManagementService().AddExistingWorkItem(new AddExistingWorkItemDTO { ContextSmartDocsSection = root, PagingUniqueId = paging,
                    WorkItemsToAdd = ids.Select(id => new RevWorkItemInfo { WorkItemId = id, Type = "User Story", IsLive = true, WorkItemRev = -1, WorkItemUpdateId = -1 }).ToArray() });
            }
            catch (WebFaultException<ExceptionDetails> fault)
            {
                // Mono names the fault "Unspecified ServiceModel Fault": the failure names the service's own detail.
                throw new Xunit.Sdk.XunitException("AddExistingWorkItem answered " + fault.Detail.Status + ": " + fault.Detail.Details);
            }
        }

        [Fact]
        public void AVersionPackageGetsTwoItemsUnderItsRootAndListsThem()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                SmartDocsSection root = NewPackage(out string path, out RevVersionPackage package, out string paging);
                // The package root is a work item made for the package, so it has a positive id.
                Assert.True(package.PackageRoot.WorkItemId > 0);
                // The root's title is the package name, "P" followed by the template name "T…",
                // hence the "PT" prefix.
                Assert.StartsWith("PT", root.Title);
                AddStories(root, paging, 2, 3);

                // A fresh paging id starts a new listing, which shows the root and then stories 2
                // and 3 in the order they were added.
                var sections = new VariantManagementService().GetSmartDocsOnRevVersionPackage(path, null, Guid.NewGuid().ToString(), 0, 50).SmartDocsSectionCollection;
                Assert.Equal(new[] { package.PackageRoot.WorkItemId, 2, 3 }, sections.Select(s => s.Id));
                // sections[1] is story 2.
                Assert.Equal("User signs in with a password", sections[1].Title);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>A story pinned by its first update alone is added at that update's revision.</summary>
        [Fact]
        public void AnItemPinnedByItsUpdateIdIsAddedAtThatUpdatesRevision()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                SmartDocsSection root = NewPackage(out string path, out RevVersionPackage package, out string paging);
                // Not live, revision -1, update id 1: the service picks the revision from the
                // update id.
                new VariantManagementService().AddExistingWorkItem(new AddExistingWorkItemDTO { ContextSmartDocsSection = root, PagingUniqueId = paging,
                    WorkItemsToAdd = new[] { new RevWorkItemInfo { WorkItemId = 2, Type = "User Story", IsLive = false, WorkItemRev = -1, WorkItemUpdateId = 1 } } });

                // The pinned state is read from the listed section's TagSection.
                RevWorkItemInfo story = new VariantManagementService().GetSmartDocsOnRevVersionPackage(path, null, Guid.NewGuid().ToString(), 0, 50).SmartDocsSectionCollection.Single(s => s.Id == 2).TagSection.WorkItemInfo;
                Assert.False(story.IsLive);
                // Both the revision and the update id come back as 1.
                Assert.Equal(new[] { 1, 1 }, new[] { story.WorkItemRev, story.WorkItemUpdateId });
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void TwoVersionsOfAPackageCompareAndThePackageRollsBackToTheFirst()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                SmartDocsSection root = NewPackage(out string path, out RevVersionPackage package, out string paging);
                var resources = new ResourceService();
                // Builds the JSON that CreateVersion takes for this package's path.
                string Version(string name) => JsonConvert.SerializeObject(new CreateVersion { FilePath = path, VersionName = name });
                // V1 holds story 2 only, and V2 also holds story 3.
                AddStories(root, paging, 2);
                resources.CreateVersion(Version("V1"), FileType.VariantManagement);
                AddStories(root, paging, 3);
                resources.CreateVersion(Version("V2"), FileType.VariantManagement);
                string[] ids = resources.GetVersionCollection(path, FileType.VariantManagement).Select(v => v.VersionId).ToArray();
                // The two versions have distinct ids, in creation order.
                Assert.Equal(2, ids.Distinct().Count());

                // For packages the comparison content is a JSON list of sections covering both
                // versions.
                var compared = JsonConvert.DeserializeObject<List<SmartDocsSection>>(resources.CompareVersion(JsonConvert.SerializeObject(new VersionComparision { OldVersionId = ids[0], NewVersionId = ids[1], VersionFilePath = path }), FileType.VariantManagement).VersionContent);
                Assert.Equal(new[] { package.PackageRoot.WorkItemId, 2, 3 }, compared.Select(s => s.Id));
                // Story 3, which only V2 has, carries the "add" row class, while story 2, present
                // in both versions, does not.
                Assert.Contains("smd-grid-row-data-add", compared[2].HeadingLevelClass);
                Assert.DoesNotContain("smd-grid-row-data-add", compared[1].HeadingLevelClass);

                // Rolling back to V1 with no structure flag drops story 3 from the listing.
                Assert.True(resources.RollbackVersion(JsonConvert.SerializeObject(new RollbackVersionParam { FilePath = path, VersionId = ids[0] }), FileType.VariantManagement).OperationStatus);
                var sections = new VariantManagementService().GetSmartDocsOnRevVersionPackage(path, null, Guid.NewGuid().ToString(), 0, 50).SmartDocsSectionCollection;
                Assert.Equal(new[] { package.PackageRoot.WorkItemId, 2 }, sections.Select(s => s.Id));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void AVariantOfAPackageIsAddedAsAPackageFileAndListedAsItsVariant()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                NewPackage(out string path, out RevVersionPackage package, out string paging);
                string name = "V" + Guid.NewGuid().ToString("N");
                // The variant takes the source package's id and template and is saved in folder
                // "/".
                ScFileItem file = new VariantManagementService().CreatePackageVariant(package.Id, name, "/", package.Template);

                // The variant's file path is built the same way as a package's: "/" plus its name
                // plus ".vaf".
                Assert.Equal("/" + name + ".vaf", file.RelServerPath);
                RevVersionPackageLinkInfo variant = Assert.Single(new VariantManagementService().GetVariantPackages(package.Id).DownLinks);
                Assert.Equal(name, variant.VersionPackageName);
                // The down-link's Id is the new file's content GUID as a string.
                Assert.Equal(variant.Id, file.FileContentGuid.ToString());
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>A new variant of the sample's work item, made in the connected project as the UI asks for it.</summary>
        private static Variant NewVariant(int workItemId, int revision)
        {
            // The target project is the sample project itself. The revision is given both as
            // WorkItemRev and as WorkItemUpdateId.
            var info = new CreateVariantInfoCollection { TargetProjectGuid = new Guid("5a1e0000-0000-0000-0000-000000000002"), TargetProjectName = "SampleProject",
                VariantInfoCollection = new List<CreateVariantInfo> { new CreateVariantInfo { WorkItemId = workItemId, WorkItemRev = revision, WorkItemUpdateId = revision, WorkItemType = "User Story", LinkComment = "v" } } };
            // One variant info yields exactly one target variant.
            return Assert.Single(new VariantManagementService().CreateNewVariant(info, true).TargetVariantCollection);
        }

        [Fact]
        public void AWorkItemsVariantIsMadeAndGetVariantListsItOnBothSides()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                // The variant of story 2 is taken at revision 1.
                int variant = NewVariant(2, 1).TargetWorkItem.WorkItemId;

                // The variant is a new work item, not story 2 itself.
                Assert.NotEqual(2, variant);
                Assert.Contains(new VariantManagementService().GetVariant(2).TargetVariantCollection, v => v.TargetWorkItem.WorkItemId == variant);
                // From the variant's side, exactly one source is listed, and it is story 2.
                Assert.Equal(2, Assert.Single(new VariantManagementService().GetVariant(variant).SourceVariantCollection).SourceWorkItem.WorkItemId);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void VariantsOfTwoWorkItemsMadeInOneCallEachTakeTheirOwnSourcesGroup()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                var info = new CreateVariantInfoCollection { TargetProjectGuid = new Guid("5a1e0000-0000-0000-0000-000000000002"), TargetProjectName = "SampleProject",
                    VariantInfoCollection = new List<CreateVariantInfo> { new CreateVariantInfo { WorkItemId = 2, WorkItemRev = 1, WorkItemUpdateId = 1, WorkItemType = "User Story", LinkComment = "v" },
                        new CreateVariantInfo { WorkItemId = 3, WorkItemRev = 1, WorkItemUpdateId = 1, WorkItemType = "User Story", LinkComment = "v" } } };
                // Both stories are sent in one call, each with revision and update id 1.
                List<Variant> variants = new VariantManagementService().CreateNewVariant(info, true).TargetVariantCollection;

                Assert.Equal(2, variants.Count);
                // Each variant's group is named after its own source, for example "VG2" and "VG3",
                // so two items sent in one call do not share a group.
                Assert.All(variants, variant => Assert.Equal("VG" + variant.SourceWorkItem.WorkItemId, variant.VariantGroup));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void APackagesItemSwitchedToItsVariantIsReplacedByTheVariant()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                // The variant of story 3 is made before the package, so switching can point at it.
                int variant = NewVariant(3, 1).TargetWorkItem.WorkItemId;
                SmartDocsSection root = NewPackage(out string path, out RevVersionPackage package, out string paging);
                AddStories(root, paging, 2, 3);
                // Re-listing under a new paging id makes the sections passed to SwitchVariant come
                // from the same listing as their paging id.
                paging = Guid.NewGuid().ToString();
                var sections = new VariantManagementService().GetSmartDocsOnRevVersionPackage(path, null, paging, 0, 50).SmartDocsSectionCollection;

                // sections[0] is the root and sections[2] is story 3, which is replaced by its
                // variant.
                new VariantManagementService().SwitchVariant(new[] { new VersionPackageSmartDocsDTO { ParentSmartDocsSection = sections[0], ContextSmartDocsSection = sections[2], PagingUniqueId = paging } }, variant);

                sections = new VariantManagementService().GetSmartDocsOnRevVersionPackage(path, null, Guid.NewGuid().ToString(), 0, 50).SmartDocsSectionCollection;
                // Story 3's slot now holds the variant, and the order is kept.
                Assert.Equal(new[] { package.PackageRoot.WorkItemId, 2, variant }, sections.Select(s => s.Id));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void APackagesItemChangedAsOfADateIsPinnedToItsRevisionOfThatDate()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                SmartDocsSection root = NewPackage(out string path, out RevVersionPackage package, out string paging);
                AddStories(root, paging, 2);
                // The DTO below needs sections and a paging id from one listing.
                paging = Guid.NewGuid().ToString();
                var sections = new VariantManagementService().GetSmartDocsOnRevVersionPackage(path, null, paging, 0, 50).SmartDocsSectionCollection;
                // Between the story's first and second revisions.
                DateTime asOf = VsoStandIn.Store.GetWorkItem(2).Revisions[0].ChangedDate.AddMinutes(1);

                // Revision -1 together with a date asks for the revision current at that date.
                new VariantManagementService().UpdateChangeWorkItemType(new List<VersionPackageSmartDocsDTO> { new VersionPackageSmartDocsDTO { ParentSmartDocsSection = sections[0], ContextSmartDocsSection = sections[1], PagingUniqueId = paging } }, -1, asOf);

                RevWorkItemInfo story = new VariantManagementService().GetSmartDocsOnRevVersionPackage(path, null, Guid.NewGuid().ToString(), 0, 50).SmartDocsSectionCollection.Single(s => s.Id == 2).TagSection.WorkItemInfo;
                Assert.False(story.IsLive);
                // One minute after the first revision falls before the second, so the item is
                // pinned to revision 1 and is no longer live.
                Assert.Equal(1, story.WorkItemRev);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void AVariantOfAMissingPackageIsRefusedWithTheSaveAsCode()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                // A random GUID that no package has.
                string missing = Guid.NewGuid().ToString();
                // Saving a variant of an unknown package faults with the save-as code.
                var fault = Assert.Throws<WebFaultException<ExceptionDetails>>(() => new VariantManagementService().CreatePackageVariant(missing, "Variant 1", "/", "Template", linkSubPackageType: 2, prefix: "v_"));
                Assert.Equal((int)SmartDocsExceptionCodes.FailedToSaveAsPackage, fault.Detail.Status);
                // The fault details name the missing package id.
                Assert.Contains(missing, fault.Detail.Details);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }
}
