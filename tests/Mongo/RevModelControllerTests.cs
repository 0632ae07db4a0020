/*
 * Walks version packages through their link lifecycle. Two packages in one folder are stored, and
 * one is found by folder and name. A named link between them is created once and refused a second
 * time, a version id is stamped on the linked packages, and the link is then looked up forward by
 * version, backward from its target, and removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Integration.Mongo.RevisionLink;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;
using Xunit;

namespace torneTo.Tests.Mongo
{
    public class RevModelControllerTests
    {
        [Fact]
        public void PackagesAreLinkedFoundBothWaysByVersionAndUnlinked()
        {
            var controller = new RevModelController(new TfsUserInfo { AccountName = "bob" }, Guid.NewGuid());
            string from = Guid.NewGuid().ToString(), to = Guid.NewGuid().ToString();
            controller.UpdatePackage(new RevVersionPackage { Id = from, VersionPackageName = "Base", Folder = "F" });
            controller.UpdatePackage(new RevVersionPackage { Id = to, VersionPackageName = "Variant", Folder = "F" });

            Assert.Equal(to, ((RevVersionPackage)controller.GetVersionPackage("F", "Variant").Tag).Id);
            Assert.Equal(OperationStatusTypes.Success, controller.CreateLinkFromPackageToPackage(from, to, "Variant", "first").OperationStatus);
            // The same pair and link name already exist, so the second create fails; the comment
            // from the first call is what is read back later.
            Assert.Equal(OperationStatusTypes.Failed, controller.CreateLinkFromPackageToPackage(from, to, "Variant").OperationStatus);
            // Stamping v1 is what lets the lookup by version v1 find the link while v2 finds
            // nothing.
            controller.AddVersionIdInLinkedAndSubPackages(from, "v1");

            var linked = (List<RevVersionPackageLinkInfo>)controller.GetLinkedPackages(from, "Variant", versionId: "v1").Tag;
            Assert.Equal("Variant", linked.Single().VersionPackageName);
            Assert.Equal("first", linked.Single().Comments.Single().Comment);
            Assert.Empty((List<RevVersionPackageLinkInfo>)controller.GetLinkedPackages(from, "Variant", versionId: "v2").Tag);
            Assert.Equal(from, ((List<RevVersionPackageLinkInfo>)controller.GetLinkedPackagesReversed(to, "Variant").Tag).Single().Id);

            controller.RemoveLinkFromPackageToPackage(from, to, "Variant");
            // After removal the source has no links of any name left.
            Assert.Empty((List<RevPackageToPackageLink>)controller.GetAllLinkedPackages(from).Tag);
        }
    }
}
