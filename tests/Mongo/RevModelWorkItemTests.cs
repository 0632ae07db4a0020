/*
 * Follows a work item tree inside one version package's locked workspace: a root item is added, a
 * child is linked to it, shared steps are attached to the child, and all three are then removed
 * again. The package starts with empty Items and RootItems lists, which the final asserts read
 * back as empty.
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
    public class RevModelWorkItemTests
    {
        [Fact]
        public void WorkItemInfoLinkAndSharedStepsAreAddedFoundAndRemoved()
        {
            var controller = new RevModelController(new TfsUserInfo { AccountName = "bob" }, Guid.NewGuid());
            string id = Guid.NewGuid().ToString();
            controller.UpdatePackage(new RevVersionPackage { Id = id, VersionPackageName = "P", Folder = "F", Items = new List<RevLink>(), RootItems = new List<RevWorkItemInfo>() });
            var root = new RevWorkItemInfo { WorkItemId = 1, IsLive = true, ParentPath = "" };
            var testCase = new RevWorkItemInfo { WorkItemId = 2, IsLive = true, ParentPath = root.Path };
            // The child's ParentPath is taken from the root's Path, the same path later used to
            // load the root's children.
            var link = new RevLinkParam { VersionPackageId = id, WorkspaceId = ReferenceName.Locked, FromWorkItemInfo = root, ToWorkitemInfo = testCase, LinkType = "Child" };

            // Adding the root twice answers 0 both times, while the child, whose parent path is
            // not empty, answers -1 when added the same way.
            Assert.Equal(0, controller.AddWorkItemInfo(id, ReferenceName.Locked, root));
            Assert.Equal(0, controller.AddWorkItemInfo(id, ReferenceName.Locked, root));
            Assert.Equal(-1, controller.AddWorkItemInfo(id, ReferenceName.Locked, testCase));
            Assert.Equal(OperationStatusTypes.Success, controller.AddWorkItemLink(link).OperationStatus);
            // A second identical link is refused.
            Assert.Equal(OperationStatusTypes.Failed, controller.AddWorkItemLink(link).OperationStatus);
            // The shared step is built with sequence id 4, which the link's target later reports
            // as SmartDocsSeqId.
            var steps = new RevSharedStepParam { VersionPackageId = id, TestCaseInfo = testCase, SharedStepInfoList = new List<RevSharedStepsInfo> { new RevSharedStepsInfo(new RevWorkItemInfo { WorkItemId = 3, ParentPath = "" }, 4) } };
            Assert.Equal(OperationStatusTypes.Success, controller.AddSharedStepsInfo(steps).OperationStatus);

            var children = (RevChildrenRelationsInfo)controller.LoadPackageChildItems(id, root.Path, 0).Tag;
            Assert.Equal(testCase.Path, children.ChildRelations.Single().ChildItemPath);
            var package = (RevVersionPackage)controller.GetVersionPackage(id).Tag;
            Assert.Equal(4, package.Items.Single().ToWorkItem.SharedStepsRevInfo.Single().SmartDocsSeqId);

            // Removal runs in reverse order: shared steps, then the link, then the root, after
            // which the package's lists and the root's children are empty.
            controller.RemoveSharedStepsInfo(steps);
            Assert.Empty(((RevVersionPackage)controller.GetVersionPackage(id).Tag).Items.Single().ToWorkItem.SharedStepsRevInfo);
            Assert.Equal(OperationStatusTypes.Success, controller.RemoveWorkItemLink(link).OperationStatus);
            Assert.Equal(OperationStatusTypes.Success, controller.RemoveWorkItemInfo(id, ReferenceName.Locked, root).OperationStatus);
            package = (RevVersionPackage)controller.GetVersionPackage(id).Tag;
            Assert.Empty(package.Items);
            Assert.Empty(package.RootItems);
            Assert.Empty(((RevChildrenRelationsInfo)controller.LoadPackageChildItems(id, root.Path, 0).Tag).ChildRelations);
        }
    }
}
