/*
 * Manages permission groups stored in one MongoDB collection: creating, finding and deleting
 * groups, editing their member lists and feature permissions, and working out effective
 * permissions. Each edit goes through Update, which loads the group, fills missing member lists,
 * applies a change and replaces the whole document. Effective permissions walk from a starting set
 * of groups up through the groups that list them as members, level by level, so a setting nearer
 * the start wins over one further up. UpdateAllGroupsOnServer copies the permissions of the
 * associated groups into a separate Permissions collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Integration.Mongo.Utility;
using MongoDB.Driver;
using torneTo.Web.Common;

namespace Integration.Mongo.Security
{
    /// <summary>
    /// Logical permission groups of one server, kept in the Groups collection. A group mirrors a
    /// TFS group (MemberTfsGroups[0] is its TFS group id), holds TFS users and child groups, and
    /// carries feature permissions; children inherit what their parents set.
    /// </summary>
    public class PermissionsController
    {
        /// <summary>
        /// Separate from the Groups collection; only UpdateAllGroupsOnServer writes to it.
        /// </summary>
        private const string PERMISSIONS_COLLECTION_NAME = "Permissions";

        private readonly string mServerName;
        private readonly string mServerId;
        private readonly IMongoCollection<Group> mGroups;

        public PermissionsController(string serverName, string serverId)
        {
            mServerName = serverName;
            mServerId = serverId;
            mGroups = MongoUtility.GetDatabase().GetCollection<Group>(Group.COLLECTION_NAME);
        }

        /// <summary>
        /// A new group starts with empty member lists and permissions under a fresh Guid; nothing
        /// checks for an existing group with the same name.
        /// </summary>
        public OperationResult AddGroup(string name, GroupAssociation association, Guid associationId, bool isAdminGroup, string fileVersion, bool isAadGroup)
        {
            return MongoUtility.Run(() =>
            {
                var group = new Group
                {
                    Id = Guid.NewGuid(),
                    Name = name,
                    Association = association,
                    AssociationId = associationId,
                    IsAdminGroup = isAdminGroup,
                    IsAadGroup = isAadGroup,
                    FileVersion = fileVersion,
                    MemberGroups = new GuidCollection(),
                    MemberTfsGroups = new GuidCollection(),
                    MemberTfsUsers = new GuidCollection(),
                    Permissions = new PermissionCollection()
                };
                mGroups.InsertOne(group);
                return new OperationResult(OperationStatusTypes.Success, group);
            });
        }

        public OperationResult GetGroups(GroupAssociation association, Guid associationId)
        {
            return MongoUtility.Run(() => new OperationResult(OperationStatusTypes.Success, FindGroups(association, associationId)));
        }

        /// <summary>
        /// The project's group mirroring the TFS group; the Tag is null when there is none.
        /// </summary>
        public OperationResult GetGroupByTfsGroupId(Guid tfsGroupId, Guid projectId)
        {
            // Returns the first group of the project whose first MemberTfsGroups entry equals the
            // TFS group id. Groups with empty or missing lists are passed over, and no match gives
            // Success with a null data object.
            return MongoUtility.Run(() => new OperationResult(OperationStatusTypes.Success,
                FindGroups(GroupAssociation.Project, projectId).FirstOrDefault(g => g.MemberTfsGroups != null && g.MemberTfsGroups.Count > 0 && g.MemberTfsGroups[0] == tfsGroupId)));
        }

        /// <summary>
        /// The groups that hold the group among their member groups.
        /// </summary>
        public OperationResult GetParentGroups(Group group)
        {
            return MongoUtility.Run(() => new OperationResult(OperationStatusTypes.Success, ParentGroups(group)));
        }

        public OperationResult UpdateGroup(Guid groupId, string fileVersion, bool isAadGroup)
        {
            return Update(groupId, g => { g.FileVersion = fileVersion; g.IsAadGroup = isAadGroup; });
        }

        public OperationResult DeleteGroup(Group group)
        {
            return MongoUtility.Run(() =>
            {
                // After the group is deleted, its id is pulled from every group's MemberGroups, so
                // no parent keeps pointing at it. The groups it held as members stay.
                mGroups.DeleteOne(g => g.Id == group.Id);
                mGroups.UpdateMany(g => g.MemberGroups.Contains(group.Id), Builders<Group>.Update.Pull(g => g.MemberGroups, group.Id));
                return new OperationResult(OperationStatusTypes.Success);
            });
        }

        /// <summary>
        /// Adds the permissions, each replacing the group's permission on the same feature; without
        /// append the group keeps only the given ones.
        /// </summary>
        public OperationResult AssignGroupPermissions(Guid groupId, PermissionCollection permissions, bool append)
        {
            return Update(groupId, g =>
            {
                // Without append, or when the group has no list, the list starts empty. Example:
                // stored A Allow and B Deny, given B Allow and C Deny. With append the result is A
                // Allow, B Allow, C Deny; without append it is B Allow, C Deny.
                if (!append || g.Permissions == null)
                {
                    g.Permissions = new PermissionCollection();
                }
                // Removing stored entries for the given features first leaves one stored entry per
                // feature; the given permissions are then added as they come.
                g.Permissions.RemoveAll(p => permissions.Any(n => n.FeatureId == p.FeatureId));
                g.Permissions.AddRange(permissions);
            });
        }

        public OperationResult UpdateGroupPermissions(Guid groupId, PermissionCollection permissions)
        {
            return AssignGroupPermissions(groupId, permissions, true);
        }

        public OperationResult AssignMemberGroups(Guid groupId, GuidCollection memberGroups, bool append)
        {
            return Update(groupId, g => g.MemberGroups = Merge(g.MemberGroups, memberGroups, append));
        }

        public OperationResult AssignMemberTfsGroups(Guid groupId, GuidCollection memberTfsGroups, bool append)
        {
            return Update(groupId, g => g.MemberTfsGroups = Merge(g.MemberTfsGroups, memberTfsGroups, append));
        }

        public OperationResult AssignMemberTfsUsers(Guid groupId, GuidCollection memberTfsUsers, bool append)
        {
            return Update(groupId, g => g.MemberTfsUsers = Merge(g.MemberTfsUsers, memberTfsUsers, append));
        }

        public OperationResult RemoveMemberGroups(Guid groupId, GuidCollection memberGroups)
        {
            // Update makes MemberGroups non-null before this runs, so RemoveAll never meets a null
            // list; MemberTfsUsers is filled the same way for the next method.
            return Update(groupId, g => g.MemberGroups.RemoveAll(memberGroups.Contains));
        }

        public OperationResult RemoveMemberTfsUsers(Guid groupId, GuidCollection memberTfsUsers)
        {
            return Update(groupId, g => g.MemberTfsUsers.RemoveAll(memberTfsUsers.Contains));
        }

        /// <summary>
        /// The TFS group's own permissions, then those it inherits from its parent groups for
        /// features it does not set itself.
        /// </summary>
        public OperationResult GetTfsGroupEffectivePermissions(TfsGroup tfsGroup)
        {
            return MongoUtility.Run(() =>
            {
                // Reads the group through the public lookup and takes its data object.
                Group group = (Group)GetGroupByTfsGroupId(tfsGroup.GroupGuid, tfsGroup.ProjectGuid).Tag;
                if (group == null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "Group not found.");
                }
                // The walk starts at this single group. Its own settings count as not inherited,
                // and its parents' settings fill only the features it leaves unset.
                return new OperationResult(OperationStatusTypes.Success, EffectivePermissions(new[] { group }));
            });
        }

        /// <summary>
        /// The permissions a TFS user gets from every group of the project holding him: a Deny
        /// from any group wins over an Allow.
        /// </summary>
        public OperationResult GetTfsUserEffectivePermissions(Guid userId, Guid projectId)
        {
            // Starts from the project groups that list the user directly; their parents are
            // reached by the walk. Because these groups form the first level, a Deny among them
            // beats an Allow among them.
            return MongoUtility.Run(() => new OperationResult(OperationStatusTypes.Success,
                EffectivePermissions(FindGroups(GroupAssociation.Project, projectId).Where(g => g.MemberTfsUsers != null && g.MemberTfsUsers.Contains(userId)))));
        }

        /// <summary>
        /// Writes every permission of the associated groups into the Permissions collection.
        /// </summary>
        public OperationResult UpdateAllGroupsOnServer(GroupAssociation association, Guid associationId)
        {
            return MongoUtility.Run(() =>
            {
                var permissions = MongoUtility.GetDatabase().GetCollection<Permission>(PERMISSIONS_COLLECTION_NAME);
                // Groups without permissions are skipped. Each permission is upserted by its Id,
                // so when two groups carry the same permission id, the last one written stays.
                foreach (Permission permission in FindGroups(association, associationId).Where(g => g.Permissions != null).SelectMany(g => g.Permissions))
                {
                    permissions.ReplaceOne(p => p.Id == permission.Id, permission, new ReplaceOptions { IsUpsert = true });
                }
                return new OperationResult(OperationStatusTypes.Success);
            });
        }

        #region Private Methods

        private Group[] FindGroups(GroupAssociation association, Guid associationId)
        {
            return mGroups.Find(g => g.Association == association && g.AssociationId == associationId).ToList().ToArray();
        }

        private Group[] ParentGroups(Group group)
        {
            // Any group that lists the id in MemberGroups counts as a parent, whatever its
            // association.
            return mGroups.Find(g => g.MemberGroups.Contains(group.Id)).ToList().ToArray();
        }

        private EffectivePersmission[] EffectivePermissions(IEnumerable<Group> groups)
        {
            // result holds the decision per feature id from nearer levels. visited stops a group
            // from being read twice, which also ends cycles in the membership graph.
            var result = new Dictionary<string, EffectivePersmission>();
            var visited = new HashSet<Guid>();
            var level = groups.ToList();
            bool inherited = false;
            while (level.Count > 0)
            {
                var levelResult = new Dictionary<string, EffectivePersmission>();
                // visited.Add is false for a group already read, so a group met again, in this
                // level or an earlier one, adds no permissions.
                foreach (Permission permission in level.Where(g => visited.Add(g.Id) && g.Permissions != null).SelectMany(g => g.Permissions))
                {
                    EffectivePersmission current;
                    // A permission is skipped when it is NotSet, when a nearer level already
                    // decided the feature, or when this level already holds a Deny for it.
                    // Otherwise it replaces this level's entry, so within a level Deny beats Allow
                    // and a later Allow replaces an earlier one.
                    if (permission.State == PermissionState.NotSet || result.ContainsKey(permission.FeatureId)
                        || (levelResult.TryGetValue(permission.FeatureId, out current) && current.Permission.State == PermissionState.Deny))
                    {
                        continue;
                    }
                    levelResult[permission.FeatureId] = new EffectivePersmission { Permission = permission, IsInherited = inherited };
                }
                // The level's decisions are merged only after the whole level is read, so groups
                // on the same level compete on equal terms.
                foreach (var pair in levelResult)
                {
                    result[pair.Key] = pair.Value;
                }
                // Parents of this level's groups that were not yet read form the next level,
                // marked inherited. Example: G sets X Allow, and its parent P sets X Deny and Y
                // Allow; the result is X Allow, not inherited, and Y Allow, inherited.
                level = level.SelectMany(ParentGroups).Where(g => !visited.Contains(g.Id)).ToList();
                inherited = true;
            }
            return result.Values.ToArray();
        }

        private static GuidCollection Merge(GuidCollection current, GuidCollection added, bool append)
        {
            // When appending, current ids come first. An added id is kept only when it is not
            // already in the list, so current [a, b] with added [b, c] gives [a, b, c], or [b, c]
            // without append.
            var merged = new GuidCollection();
            if (append && current != null)
            {
                merged.AddRange(current);
            }
            merged.AddRange(added.Where(id => !merged.Contains(id)));
            return merged;
        }

        private OperationResult Update(Guid groupId, Action<Group> change)
        {
            return MongoUtility.Run(() =>
            {
                // The group is read, changed in memory and written back whole, and the changed
                // group is returned as the data object.
                Group group = mGroups.Find(g => g.Id == groupId).FirstOrDefault();
                if (group == null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "Group not found.");
                }
                // The change actions call RemoveAll on these two lists, so both are filled before
                // the change runs; MemberTfsGroups and Permissions are handled inside their own
                // actions.
                group.MemberGroups = group.MemberGroups ?? new GuidCollection();
                group.MemberTfsUsers = group.MemberTfsUsers ?? new GuidCollection();
                change(group);
                mGroups.ReplaceOne(g => g.Id == groupId, group);
                return new OperationResult(OperationStatusTypes.Success, group);
            });
        }

        #endregion
    }
}
