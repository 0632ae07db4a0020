/*
 * Exercises the group-based permission store: groups are created per project, nested by
 * member-group assignment, given TFS groups, TFS users and allow or deny permissions, and
 * effective rights are then read per user. The first test traces a user who belongs only to a
 * child group and still receives the parent's deny, marked as inherited. The second checks that
 * deleting a group removes it from each parent's member list while a sibling stays.
 */
using System;
using System.Linq;
using Integration.Mongo.Security;
using torneTo.Web.Common;
using Xunit;
using GroupAssociation = Integration.Mongo.Security.GroupAssociation;

namespace torneTo.Tests.Mongo
{
    public class PermissionsControllerTests
    {
        [Fact]
        public void UserGetsGroupPermissionsAndInheritsParentDeny()
        {
            var controller = new PermissionsController("server", Guid.NewGuid().ToString());
            Guid project = Guid.NewGuid(), user = Guid.NewGuid(), tfsGroup = Guid.NewGuid();
            var parent = (Group)controller.AddGroup("Parent", GroupAssociation.Project, project, false, "1", false).Tag;
            var child = (Group)controller.AddGroup("Child", GroupAssociation.Project, project, false, "1", false).Tag;
            // Making the child a member of the parent is the path by which the parent's deny
            // reaches the child's users.
            controller.AssignMemberGroups(parent.Id, new GuidCollection { child.Id }, true);
            controller.AssignMemberTfsGroups(child.Id, new GuidCollection { tfsGroup }, true);
            controller.AssignMemberTfsUsers(child.Id, new GuidCollection { user }, true);
            controller.AssignGroupPermissions(child.Id, new PermissionCollection { new Permission { Id = Guid.NewGuid(), FeatureId = "edit", State = PermissionState.Allow } }, true);
            // The deny is set on the parent only; the user is never assigned to the parent
            // directly.
            controller.AssignGroupPermissions(parent.Id, new PermissionCollection { new Permission { Id = Guid.NewGuid(), FeatureId = "delete", State = PermissionState.Deny } }, true);

            // Rights are asked for the user within the project, and the Single calls below expect
            // one entry per feature.
            var rights = (EffectivePersmission[])controller.GetTfsUserEffectivePermissions(user, project).Tag;

            Assert.Equal(PermissionState.Allow, rights.Single(r => r.Permission.FeatureId == "edit").Permission.State);
            var delete = rights.Single(r => r.Permission.FeatureId == "delete");
            Assert.True(delete.IsInherited);
            Assert.Equal(PermissionState.Deny, delete.Permission.State);
            // The TFS group lookup resolves to the internal group it was assigned to, and the
            // child has exactly one parent.
            Assert.Equal(child.Id, ((Group)controller.GetGroupByTfsGroupId(tfsGroup, project).Tag).Id);
            Assert.Equal(parent.Id, ((Group[])controller.GetParentGroups(child).Tag).Single().Id);
        }

        [Fact]
        public void ADeletedGroupLeavesTheMemberGroupsOfEveryParent()
        {
            var controller = new PermissionsController("server", Guid.NewGuid().ToString());
            Guid project = Guid.NewGuid();
            var deleted = (Group)controller.AddGroup("Deleted", GroupAssociation.Project, project, false, "1", false).Tag;
            var kept = (Group)controller.AddGroup("Kept", GroupAssociation.Project, project, false, "1", false).Tag;
            foreach (string name in new[] { "First", "Second" })
            {
                var parent = (Group)controller.AddGroup(name, GroupAssociation.Project, project, false, "1", false).Tag;
                // Both the group to be deleted and the kept group become members of each of the
                // two parents.
                controller.AssignMemberGroups(parent.Id, new GuidCollection { deleted.Id, kept.Id }, true);
            }

            controller.DeleteGroup(deleted);

            // After deletion no parent lists the deleted group, while the kept one still has both
            // parents.
            Assert.Empty((Group[])controller.GetParentGroups(deleted).Tag);
            Assert.Equal(2, ((Group[])controller.GetParentGroups(kept).Tag).Length);
        }
    }
}
