/*
 * Keeps the project permission groups held in the Mongo security store in step with a list of TFS
 * groups, and reads or changes the feature permissions stored for them. AddTfsGroupInDb drives the
 * sync. It creates missing logical groups, deletes stored groups no longer in the list, reconciles
 * child-group and user memberships, and reapplies default rights when the incoming file version is
 * newer. It then starts a background UpdateAllGroupsOnServer. A stored group is matched to its TFS
 * group by the first entry of its MemberTfsGroups, which AddNewTfsGroupInDb sets when it creates
 * the group. SetGroupsPermissions changes one group's rights subject to its parents' states, and
 * the user queries read effective permissions through the same shared controller.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using torneTo.Web.Common;
using torneTo.Web.Persistence.Interfaces;
using MongoSecurity = Integration.Mongo.Security;
using System.Threading.Tasks;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    public class RightManagementPersistence : IRightManagementPersistence
    {
        /// <summary>
        /// Built once in the constructor from the server name and id; every store read and write in
        /// the class, including the background refresh tasks, goes through this one controller.
        /// </summary>
        Integration.Mongo.Security.PermissionsController mPermissionController;
        
        internal const string ERROR_UNABLE_GET_GROUP = "Unable to get group";
        internal const string ERROR_GET_GROUP = "group is null";
        /// <summary>
        /// Feature ids that GetUserRightsOnCompatibleProjects looks up in a user's effective
        /// permissions; the section id gates the two New File ids.
        /// </summary>
        private const string SMART_DOCS_SECTION_ID = "torneTo-Web-SmartDocs";
        private const string SMART_DOCS_PERMISSION_LEFTPANEL_NEW_FILE_ID = "torneTo.Web.SmartDocs.Permissions.LeftPanel.NewFile";
        private const string SMART_DOCS_PERMISSION_CONTEXT_MENU_NEW_FILE_ID = "torneTo.Web.SmartDocs.Permissions.ContextMenu.NewFile";
        private string mServerName = string.Empty;
        private string mServerId = string.Empty;
        /// <summary>
        /// The controller is created here, so the server name and id cannot change for the life of
        /// the instance.
        /// </summary>
        public RightManagementPersistence(string serverName, string serverId)
        {
            mServerName = serverName;
            mServerId = serverId;
            mPermissionController = new Integration.Mongo.Security.PermissionsController(mServerName, mServerId);
        }
        /// <summary>
        /// Runs the full sync in a fixed order: add missing groups, delete unknown ones, reconcile
        /// child groups, reconcile users, refresh rights on a newer file version, then start the
        /// server refresh. Each later step depends on the store state left by the earlier ones.
        /// </summary>
        public void AddTfsGroupInDb(List<TfsGroup> tfsGroups, Dictionary<string, string> featuresPermission, string fileVersion)
        {
            DebugLogger.LogStart("RightManagementPersistence", "AddTfsGroupInDb");
            // Returning on null or empty input guarantees that tfsGroups[0], used for the project
            // lookups below, always exists.
            if (tfsGroups == null || tfsGroups.Count <= 0)
            {
                return;
            }
            try
            {
                DebugLogger.LogInfo("tfsGroups.Count: " + tfsGroups.Count);

                bool needUpdate = false;
                bool needDeleteGroup = false;
                bool needUpdateMemberGroup = false;
                bool needDeleteMemberGroup = false;
                bool needAddMemberUser = false;
                bool needDeleteMemberUser = false;

                // Default rights are built once and shared by every new group. An admin group gets
                // its own copy set to Allow, so this collection stays unchanged for later groups
                // in the same call.
                PermissionCollection permissions = this.GetPermissions(featuresPermission);
                // Only the project of the first group is queried, and every group in the list is
                // matched against that project's stored groups.
                OperationResult result = mPermissionController.GetGroups(MongoSecurity.GroupAssociation.Project, tfsGroups[0].ProjectGuid);
                MongoSecurity.Group[] allGroups = result.Tag as MongoSecurity.Group[];
                // If this lookup fails, no groups are added, and DeleteTfsGroupsInDb below also
                // does nothing because it tests the status of this same result.
                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    foreach (TfsGroup tfsGroup in tfsGroups)
                    {
                        bool hasStoredGroup = false;
                        if (allGroups != null && allGroups.Length > 0)
                        {
                            foreach (MongoSecurity.Group logicalGroup in allGroups)
                            {
                                // A stored group with no linked TFS group can't be matched, so it
                                // is logged and skipped instead of indexing an empty list.
                                if (logicalGroup.MemberTfsGroups.Count == 0)
                                {
                                    DebugLogger.LogError("wrong group added: " + logicalGroup.Name);
                                    continue;
                                }

                                // A stored group counts as the same group when the first guid in
                                // its MemberTfsGroups equals the TFS group's guid.
                                if (tfsGroup.GroupGuid == logicalGroup.MemberTfsGroups[0])
                                {
                                    hasStoredGroup = true;
                                    break;
                                }
                            }
                            if (!hasStoredGroup)
                            {
                                needUpdate = true;
                                AddNewTfsGroupInDb(tfsGroup, permissions, fileVersion);
                            }
                        }
                        else
                        {
                            needUpdate = true;
                            AddNewTfsGroupInDb(tfsGroup, permissions, fileVersion);
                        }
                    }
                }
                else
                {
                    DebugLogger.LogError("Unable to get groups");
                }

                DebugLogger.LogInfo("Delete tfsGroup in db");
                // This gets the snapshot taken before any additions, so groups created in the loop
                // above are not in it and cannot be deleted as unknown.
                needDeleteGroup = DeleteTfsGroupsInDb(tfsGroups, result);

                // The groups are reread after the adds and deletes, so the membership passes see
                // the new groups and no longer see the deleted ones.
                result = mPermissionController.GetGroups(MongoSecurity.GroupAssociation.Project, tfsGroups[0].ProjectGuid);
                allGroups = result.Tag as MongoSecurity.Group[];

                DebugLogger.LogInfo("Add/Delete tfsGroupMembers");
                foreach (TfsGroup tfsGroup in tfsGroups)
                {
                    TfsGroupCollection memberTfsGroups = tfsGroup.Children;
                    GuidCollection childGroup = new GuidCollection();
                    MongoSecurity.Group logGroup = IterateDbGroup(allGroups, tfsGroup);
                    foreach (TfsGroup memtfsGroup in memberTfsGroups)
                    {
                        MongoSecurity.Group memlogGroup = IterateDbGroup(allGroups, memtfsGroup);
                        if (memlogGroup != null)
                        {
                            // A child is collected only when it has a stored group and is not
                            // already a member. For example, with children X and Y where X is
                            // already a member, the result is [Y].
                            if (!(logGroup != null && logGroup.MemberGroups.Exists(x => x == memlogGroup.Id)))
                            {
                                childGroup.Add(memlogGroup.Id);
                            }
                        }
                    }

                    if (childGroup.Count > 0 && logGroup != null)
                    {
                        needUpdateMemberGroup = true;
                        // Assigns with append set, so the collected children are added to the
                        // existing members.
                        mPermissionController.AssignMemberGroups(logGroup.Id, childGroup, true);
                    }
                    // The |= keeps this flag true once any group has had stale child groups
                    // removed.
                    needDeleteMemberGroup |= this.DeleteTfsGroupMembersInDb(tfsGroup, allGroups);
                }

                DebugLogger.LogInfo("Add/Delete Users");
                foreach (TfsGroup tfsGroup in tfsGroups)
                {
                    List<TfsUserInfo> tfsUserInfos = tfsGroup.MemberTfsUsers;  
                    // new Guid throws FormatException for an id that isn't a GUID string. The
                    // exception reaches the outer catch, and all later steps, including the server
                    // refresh, are skipped.
                    List<Guid> tfsUserInfoList = tfsUserInfos.Select(userInfo => new Guid(userInfo.Id)).ToList();  
                    MongoSecurity.Group logGroup = IterateDbGroup(allGroups, tfsGroup);

                    if (logGroup != null)
                    {
                        List<Guid> memberTfsUsers = logGroup.MemberTfsUsers;
                        // Except is a set difference: stored {A,B} against TFS {B,C} gives add [C]
                        // and remove [A]. Duplicate ids collapse.
                        List<Guid> usersToAdd = tfsUserInfoList.Except(memberTfsUsers).ToList();
                        List<Guid> usersToRemove = memberTfsUsers.Except(tfsUserInfoList).ToList();

                        GuidCollection mem = new GuidCollection();
                        mem.AddRange(usersToAdd);

                        GuidCollection member = new GuidCollection();
                        member.AddRange(usersToRemove);

                        if (usersToAdd.Count > 0)
                        {
                            // Either user flag only feeds the refresh condition below.
                            needDeleteMemberUser = true;
                            if (mPermissionController.AssignMemberTfsUsers(logGroup.Id, mem, true).OperationStatus != OperationStatusTypes.Success)
                            {
                                DebugLogger.LogError("Add tfs users in Log Group Failed");
                            }
                        }

                        if (usersToRemove.Count > 0)
                        {
                            needAddMemberUser = true;
                            if (mPermissionController.RemoveMemberTfsUsers(logGroup.Id, member).OperationStatus != OperationStatusTypes.Success)
                            {
                                DebugLogger.LogError("Remove tfs users in Log Group Failed");
                            }
                        }
                    }
                }
                // Checked after membership is synced. A newer incoming version makes
                // UpdateGroupsInDb rewrite the default rights and the stored version on each
                // matched group.
                bool isFileVersionUpdated = this.IsFileVersionUpdated(tfsGroups, fileVersion);
                if (isFileVersionUpdated)
                {
                    UpdateGroupsInDb(tfsGroups, featuresPermission, fileVersion);
                }
                // Any change starts the server-wide refresh as a fire-and-forget task. The method
                // returns without waiting, and exceptions thrown inside the task are not caught by
                // the catch below.
                if (needUpdate || needDeleteGroup || needUpdateMemberGroup || needDeleteMemberGroup ||
                 needDeleteMemberUser || needAddMemberUser || isFileVersionUpdated)
                {
                    DebugLogger.LogInfo("UpdateAllGroupsOnServer start in task from AddTfsGroupInDb");
                    Task.Factory.StartNew(() => { mPermissionController.UpdateAllGroupsOnServer(MongoSecurity.GroupAssociation.Project, tfsGroups[0].ProjectGuid); });
                }
            }
            catch (Exception ex)
            {
                // An exception ends the sync at the step where it happened. Store changes already
                // made stay in place, and nothing is rethrown to the caller.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("RightManagementPersistence", "AddTfsGroupInDb");
        }
        /// <summary>
        /// Does a linear search for the stored group whose first MemberTfsGroups entry equals the
        /// TFS group's guid. It returns null when the array is null or nothing matches, and skips
        /// entries with a null or empty MemberTfsGroups.
        /// </summary>
        private static MongoSecurity.Group IterateDbGroup(MongoSecurity.Group[] allGroups, TfsGroup tfsGroup)
        {
            MongoSecurity.Group logGroup = null;
            if (allGroups == null)
            {
                DebugLogger.LogInfo("allGroups is null");
                return null;
            }
            foreach (MongoSecurity.Group logicalGroup in allGroups)
            {
                if (logicalGroup.MemberTfsGroups != null && logicalGroup.MemberTfsGroups.Count > 0)
                {
                    if (logicalGroup.MemberTfsGroups[0] == tfsGroup.GroupGuid)
                    {
                        logGroup = logicalGroup;
                        break;
                    }
                }
                else
                {
                    DebugLogger.LogError("MemberTfsGroups is not exist");
                    continue;
                }
            }
            return logGroup;
        }
        /// <summary>
        /// Passes the call through to the controller and returns its result unchanged.
        /// </summary>
        public OperationResult GetTfsGroupEffectivePermission(TfsGroup tfsGroup)
        {
            DebugLogger.LogStart("RightManagementPersistence", "GetTfsGroupEffectivePermission");
            OperationResult result = mPermissionController.GetTfsGroupEffectivePermissions(tfsGroup);
            DebugLogger.LogEnd("RightManagementPersistence", "GetTfsGroupEffectivePermission");
            return result;
        }

        public EffectivePersmission[] GetUserFeatureRights(TfsUserInfo userInfo, string projectUri)
        {
            DebugLogger.LogStart("RightManagementPersistence", "GetUserFeatureRights");
            // Both ids must be GUID strings, because new Guid throws FormatException otherwise and
            // nothing here catches it.
            Guid id = new Guid(userInfo.Id);
            Guid pUri = new Guid(projectUri);
            OperationResult oResult = mPermissionController.GetTfsUserEffectivePermissions(id, pUri);
            if (oResult.OperationStatus == OperationStatusTypes.Success)
            {
                // The as cast yields null when Tag isn't an EffectivePersmission array, so a
                // successful call can still return null.
                EffectivePersmission[] epers = oResult.Tag as EffectivePersmission[];
                DebugLogger.LogEnd("RightManagementPersistence", "GetUserFeatureRights");
                return epers;
            }
            DebugLogger.LogError(oResult.Message);
            DebugLogger.LogEnd("RightManagementPersistence", "GetUserFeatureRights");
            
            // On a failed lookup the message is logged and an empty array is returned instead of
            // null.
            return new EffectivePersmission[0];
        }
        /// <summary>
        /// Sets group permissions
        /// </summary>
        /// <param name="tfsGroupGuid">Id of the TFS group.</param>
        /// <param name="featureIds">Id of the feature on which permission need to set.</param>
        /// <param name="featureValue">Enum of permission value.</param>
        /// <returns>Operation Result</returns>
        /// <remarks>
        /// If parent has denied permissions on features then they will be not set
        /// </remarks>
        public OperationResult SetGroupsPermissions(Guid tfsGroupGuid, List<string> featureIds, string featureValue,Guid projectGuid)
        {
            DebugLogger.LogStart("RightManagementPersistence", "SetGroupsPermissions");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);

            // The call is rejected only when both inputs are empty. featureIds must not be null,
            // because Count is read first.
            if (featureIds.Count <= 0 && string.IsNullOrEmpty(featureValue))
            {
                DebugLogger.LogError("Parameter 'featureIds', 'featureValue' cannot be null or empty.");
                DebugLogger.LogEnd("RightManagementPersistence", "SetGroupsPermissions");
                return new OperationResult(OperationStatusTypes.Failed, null, new ArgumentException("Parameter 'featureIds', 'featureValue' cannot be null or empty."));
            }
            operationResult = mPermissionController.GetGroupByTfsGroupId(tfsGroupGuid, projectGuid);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                MongoSecurity.Group logicalGroup = operationResult.Tag as MongoSecurity.Group;

                // Enum.Parse ignores case, so "ALLOW" and "allow" give the same state. An empty or
                // unknown name throws ArgumentException, which is not caught here.
                PermissionState permissionState = (PermissionState)Enum.Parse(typeof(PermissionState), featureValue.ToLower(), true);

                PermissionCollection permissionCollection = SetPermissionCollection(featureIds, permissionState);
                // When the lookup succeeds but finds no group, the lookup's own success result is
                // returned and nothing is written.
                if (logicalGroup != null)
                {
                    // A Deny request is always applied; any other state is checked against every
                    // parent's rights on the same feature ids.
                    if (permissionState != PermissionState.Deny)
                    {
                        // If the parent lookup fails, the checks are skipped and the update below
                        // still runs, replacing that failed result.
                        operationResult = mPermissionController.GetParentGroups(logicalGroup);
                        if (operationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            MongoSecurity.Group[] parentGroups = operationResult.Tag as MongoSecurity.Group[];
                            if (parentGroups != null)
                            {
                                foreach (MongoSecurity.Group parentGroup in parentGroups)
                                {
                                    foreach (Permission permission in parentGroup.Permissions)
                                    {
                                        // Only parent permissions on the requested features
                                        // matter. For example, a request to Allow F fails if any
                                        // parent has F as Deny and passes if the parents have F as
                                        // Allow.
                                        if (featureIds.Exists(x => x == permission.FeatureId))
                                        {
                                            if (permission.State.Equals(PermissionState.Deny))
                                            {
                                                operationResult = new OperationResult(OperationStatusTypes.Failed, "Parent group has deny permissions");
                                                return operationResult;
                                            }
                                            // Clearing a feature to NotSet is refused while a
                                            // parent explicitly allows it; both refusals return
                                            // the same message.
                                            if (permission.State.Equals(PermissionState.Allow) && permissionState.Equals(PermissionState.NotSet))
                                            {
                                                operationResult = new OperationResult(OperationStatusTypes.Failed, "Parent group has deny permissions");
                                                return operationResult;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Only a successful write triggers the background server refresh. A failed
                    // write is returned to the caller as is.
                    operationResult = mPermissionController.UpdateGroupPermissions(logicalGroup.Id, permissionCollection);
                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        DebugLogger.LogInfo("UpdateAllGroupsOnServer start in task from SetGroupsPermissions");
                        Task.Factory.StartNew(() => { mPermissionController.UpdateAllGroupsOnServer(MongoSecurity.GroupAssociation.Project, projectGuid); });
                    }
                }
            }
            else
            {
                DebugLogger.LogError(ERROR_UNABLE_GET_GROUP);
            }

            DebugLogger.LogEnd("RightManagementPersistence", "SetGroupsPermissions");
            return operationResult;
        }

        /// <summary>
        /// Rereads the project's groups and rewrites the rights and file version for each matched
        /// group. Admin groups and root groups (no parent groups) get the defaults from
        /// featuresPermission.
        /// </summary>
        private void UpdateGroupsInDb(List<TfsGroup> tfsGroups, Dictionary<string, string> featuresPermission, string fileVersion)
        {
            DebugLogger.LogStart("RightManagementPersistence", "UpdateGroupsInDb");

            OperationResult result = mPermissionController.GetGroups(MongoSecurity.GroupAssociation.Project, tfsGroups[0].ProjectGuid);
            MongoSecurity.Group[] allGroups = result.Tag as MongoSecurity.Group[];
            foreach (TfsGroup tfsGroup in tfsGroups)
            {
                MongoSecurity.Group logicalGroup = IterateDbGroup(allGroups, tfsGroup);

                // The admin branch builds its own collection from the raw defaults; it does not
                // apply the all-Allow rule used when an admin group is first created.
                if (tfsGroup.IsAdminGroup)
                {

                    PermissionCollection permissions = GetPermissions(featuresPermission);
                    if (logicalGroup != null)
                    {
                        AssignGroupPermission(logicalGroup, permissions);
                        mPermissionController.UpdateGroup(logicalGroup.Id, fileVersion, tfsGroup.IsAadGroup);
                    }

                }

                // A root group that is also an admin group passes both branches, so its defaults
                // are assigned twice with append set.
                if (tfsGroup.MemberOfGroups.Count == 0)
                {
                    PermissionCollection permissions = GetPermissions(featuresPermission);
                    if (logicalGroup != null)
                    {
                        AssignGroupPermission(logicalGroup, permissions);
                        mPermissionController.UpdateGroup(logicalGroup.Id, fileVersion, tfsGroup.IsAadGroup);
                    }
                }
                // Every matched group gets the new file version, even when neither branch above
                // applied.
                if (logicalGroup != null)
                {
                    mPermissionController.UpdateGroup(logicalGroup.Id, fileVersion, tfsGroup.IsAadGroup);
                }
            }
            DebugLogger.LogEnd("RightManagementPersistence", "UpdateGroupsInDb");
        }

        /// <summary>
        /// Decides whether default rights must be reapplied, judged only by the stored group of the
        /// first TFS group in the list. It returns true when that group or its stored version is
        /// missing, or when the incoming version is greater, and false on a failed lookup.
        /// </summary>
        private bool IsFileVersionUpdated(List<TfsGroup> tfsGroups, string defaultFileVersion)
        {
            DebugLogger.LogStart("RightManagementPersistence", "IsFileVersionUpdated");
            OperationResult groupResult = mPermissionController.GetGroupByTfsGroupId(tfsGroups[0].GroupGuid,
                                                                                     tfsGroups[0].ProjectGuid);
            if (groupResult.OperationStatus == OperationStatusTypes.Success)
            {
                MongoSecurity.Group logGroup = groupResult.Tag as MongoSecurity.Group;
                if (logGroup == null)
                {
                    DebugLogger.LogInfo(ERROR_GET_GROUP);
                    DebugLogger.LogEnd("RightManagementPersistence", "IsFileVersionUpdated");
                    return true;
                }
                if (logGroup.FileVersion == null)
                {
                    DebugLogger.LogInfo("file Version is null");
                    DebugLogger.LogEnd("RightManagementPersistence", "IsFileVersionUpdated");
                    return true;
                }

                string dbFileVersion = logGroup.FileVersion;
                // System.Version throws on a malformed string, and the caller's catch handles it.
                // Example: "2.1" against stored "2.0.5" compares minor 1 > 0 and returns true.
                // "1.0.0" against "1.0" is also greater, because an absent build number counts as
                // lower.
                Version inputFileVersion = new Version(defaultFileVersion);
                Version dBVersion = new Version(dbFileVersion);

                if (inputFileVersion.CompareTo(dBVersion) > 0)
                {
                    DebugLogger.LogInfo("file updated");
                    DebugLogger.LogEnd("RightManagementPersistence", "IsFileVersionUpdated");
                    return true;
                }
            }
            else
            {
                DebugLogger.LogError(ERROR_UNABLE_GET_GROUP);
            }
            DebugLogger.LogEnd("RightManagementPersistence", "IsFileVersionUpdated");
            return false;
        }

        /// <summary>
        /// Deletes every stored project group whose linked TFS group is not in the input list. It
        /// returns whether any delete was attempted.
        /// </summary>
        private bool DeleteTfsGroupsInDb(List<TfsGroup> tfsGroups, OperationResult getAllGroupsResult)
        {
            DebugLogger.LogStart("RightManagementPersistence", "DeleteTfsGroupsInDb");
            bool needRemove = false;
            if (getAllGroupsResult.OperationStatus == OperationStatusTypes.Success)
            {
                MongoSecurity.Group[] allGroups = getAllGroupsResult.Tag as MongoSecurity.Group[];

                if (allGroups != null)
                {
                    foreach (MongoSecurity.Group group in allGroups)
                    {
                        bool isDeleted = false;
                        // A group with no linked TFS group is left in place, because it can't be
                        // checked against the list.
                        if (group.MemberTfsGroups.Count == 0)
                        {
                            DebugLogger.LogError("group guid is not exist in :" + group.Name);
                            continue;
                        }
                        // isDeleted is true when the group's TFS group is still present; only
                        // groups missing from the list are deleted.
                        isDeleted = tfsGroups.Exists(x => x.GroupGuid == group.MemberTfsGroups[0]);
                        if (!isDeleted)
                        {
                            // The flag is set before the delete, so a delete that fails still
                            // counts as a change and still triggers the server refresh.
                            needRemove = true;
                            OperationResult deleteResult = mPermissionController.DeleteGroup(group);
                            if (deleteResult.OperationStatus != OperationStatusTypes.Success)
                            {
                                DebugLogger.LogInfo(group.Name + " group deleted failed.");
                            }
                        }
                    }
                }
            }
            DebugLogger.LogEnd("RightManagementPersistence", "DeleteTfsGroupsInDb");
            return needRemove;
        }

        /// <summary>
        /// Removes child groups that the stored group holds but the TFS group no longer lists. It
        /// returns true when a removal was requested.
        /// </summary>
        private bool DeleteTfsGroupMembersInDb(TfsGroup tfsGroup, MongoSecurity.Group[] allGroups)
        {
            DebugLogger.LogStart("RightManagementPersistence", "DeleteTfsGroupMembersInDb");
            bool needUpdate = false;
            if (tfsGroup != null)
            {
                MongoSecurity.Group logGroup = IterateDbGroup(allGroups, tfsGroup);
                if (logGroup != null)
                {
                    // Starts from the group's current member groups and strikes out each current
                    // TFS child; whatever is left is stale. Example: members {P,Q,R} with children
                    // mapping to P and R leaves {Q}, which is removed.
                    GuidCollection childGroups = logGroup.MemberGroups;
                    foreach (TfsGroup memtfsGroup in tfsGroup.Children)
                    {
                        MongoSecurity.Group memGroup = IterateDbGroup(allGroups, memtfsGroup);
                        if (memGroup != null && (logGroup.MemberGroups.Exists(x => x == memGroup.Id)))
                        {
                            childGroups.Remove(memGroup.Id);
                        }
                    }

                    // When every member is still a current child, nothing is left and no removal
                    // call is made.
                    if (childGroups.Count > 0)
                    {
                        needUpdate = true;
                        OperationResult removeResult = mPermissionController.RemoveMemberGroups(logGroup.Id,
                                                                                                  childGroups);

                        if (removeResult.OperationStatus != OperationStatusTypes.Success)
                        {
                            DebugLogger.LogError("Group members deleted failed");
                        }

                    }
                }
            }
            DebugLogger.LogEnd("RightManagementPersistence", "DeleteTfsGroupMembersInDb");
            return needUpdate;
        }
        /// <summary>
        /// Writes the collection to the group through the controller and always asks it to append
        /// to the existing rights.
        /// </summary>
        private OperationResult AssignGroupPermission(MongoSecurity.Group logicalGroup, PermissionCollection permissionCollection, bool append = true)
        {
            DebugLogger.LogStart("RightManagementPersistence", "AssignGroupPermission");
            OperationResult operationResult = mPermissionController.AssignGroupPermissions(logicalGroup.Id, permissionCollection, true);
            DebugLogger.LogEnd("RightManagementPersistence", "AssignGroupPermission");
            return operationResult;
        }

        /// <summary>
        /// Converts each member user's id to a Guid, which throws for a non-GUID id, and assigns
        /// the whole set to the group in one call.
        /// </summary>
        private OperationResult AddMemberUsers(TfsGroup tfsGroup, MongoSecurity.Group logicalGroup, bool append = true)
        {
            DebugLogger.LogStart("RightManagementPersistence", "AddMemberUsers");

            GuidCollection userGuid = new GuidCollection();
            foreach (TfsUserInfo user in tfsGroup.MemberTfsUsers)
            {
                Guid id = new Guid(user.Id);
                userGuid.Add(id);
            }
            OperationResult operationResult = mPermissionController.AssignMemberTfsUsers(logicalGroup.Id, userGuid, append);

            DebugLogger.LogEnd("RightManagementPersistence", "AddMemberUsers");
            return operationResult;
        }

        /// <summary>
        /// Links the logical group to its own TFS group. The lookups match stored groups by
        /// comparing the first MemberTfsGroups entry with this guid.
        /// </summary>
        private OperationResult AddMemberTfsGroups(TfsGroup tfsGroup, MongoSecurity.Group logicalGroup, bool append = true)
        {
            DebugLogger.LogStart("RightManagementPersistence", "AddMemberTfsGroups");

            GuidCollection groupGuid = new GuidCollection
            {
                tfsGroup.GroupGuid
            };
            OperationResult operationResult = mPermissionController.AssignMemberTfsGroups(logicalGroup.Id, groupGuid, true);
            DebugLogger.LogEnd("RightManagementPersistence", "AddMemberTfsGroups");
            return operationResult;
        }
        /// <summary>
        /// Builds one Permission per dictionary entry, with the key as the feature id, the value
        /// parsed case-insensitively as the state, and a fresh Guid as the id.
        /// </summary>
        private PermissionCollection GetPermissions(Dictionary<string, string> featuresPermission)
        {
            PermissionCollection permissions = new PermissionCollection();
            DebugLogger.LogStart("RightManagementPersistence", "GetPermissions");
            try
            {
                // A null dictionary or an unparsable state value throws inside the query. The
                // catch logs it, and the method still returns a collection instead of throwing.
                permissions.AddRange(from feaKeyValuePair in featuresPermission select new Permission() { FeatureId = feaKeyValuePair.Key, State = (PermissionState)Enum.Parse(typeof(PermissionState), feaKeyValuePair.Value.ToLower(), true), Id = Guid.NewGuid() });
                DebugLogger.LogEnd("RightManagementPersistence", "GetPermissions");
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return permissions;
        }

        /// <summary>
        /// Every feature id gets the same state and a new Guid. A repeated id yields repeated
        /// entries, and an empty list yields an empty collection.
        /// </summary>
        private PermissionCollection SetPermissionCollection(List<string> featureIds, PermissionState featureValue)
        {
            DebugLogger.LogStart("RightManagementPersistence", "SetPermissionCollection");
            PermissionCollection permissionCollection = new PermissionCollection();

            permissionCollection.AddRange(from t in featureIds select new Permission() { Id = Guid.NewGuid(), FeatureId = t, State = featureValue });
            DebugLogger.LogEnd("RightManagementPersistence", "SetPermissionCollection");
            return permissionCollection;
        }

        /// <summary>
        /// Creates the logical group for a TFS group, assigns default rights when it is an admin or
        /// root group, then adds its users and links it to its TFS group. Failures are logged, not
        /// returned.
        /// </summary>
        private void AddNewTfsGroupInDb(TfsGroup tfsGroup, PermissionCollection pc, string fileVersion)
        {
            DebugLogger.LogStart("RightManagementPersistence", "AddNewTfsGroupInDb");

            if (tfsGroup == null)
            {
                DebugLogger.LogError("Tfs Group is null");
                DebugLogger.LogEnd("RightManagementPersistence", "AddNewTfsGroupInDb");
                return;
            }
            // The new group is stored with the incoming file version, which IsFileVersionUpdated
            // later compares against.
            OperationResult operationResult = mPermissionController.AddGroup(tfsGroup.Name, MongoSecurity.GroupAssociation.Project, tfsGroup.ProjectGuid, tfsGroup.IsAdminGroup, fileVersion, tfsGroup.IsAadGroup);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                MongoSecurity.Group logicalGroup = operationResult.Tag as MongoSecurity.Group;
                if (logicalGroup != null)
                {
                    if (tfsGroup.IsAdminGroup)
                    {
                        // Admin groups get every default right as Allow, in a collection of their
                        // own, so later root groups in the same sync keep the shared defaults.
                        pc = SetPermissionCollection(pc.Select(x => x.FeatureId).ToList(), PermissionState.Allow);
                        AssignGroupPermission(logicalGroup, pc);
                    }

                    // A root group gets pc, which for an admin group is already the all-Allow
                    // copy, so a root admin group receives it twice with append set.
                    if (tfsGroup.MemberOfGroups.Count == 0)
                        AssignGroupPermission(logicalGroup, pc);

                    operationResult = AddMemberUsers(tfsGroup, logicalGroup);
                    if (operationResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        DebugLogger.LogError("Unable to Add MemberUsers.");
                    }

                    // This call must succeed for the group to be matched in later syncs. Without
                    // the link, the next run would treat the TFS group as missing and add it
                    // again.
                    operationResult = AddMemberTfsGroups(tfsGroup, logicalGroup);
                    if (operationResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        DebugLogger.LogError("Unable to Add MemberTfsGroups.");
                    }
                }
            }
            else
            {
                DebugLogger.LogError("Unable to Add Log Group " + tfsGroup.Name);
            }


            DebugLogger.LogEnd("RightManagementPersistence", "AddNewTfsGroupInDb");
        }

        /// <summary>
        /// Determines whether the user is having rights on SmartDocs features in the project.
        /// </summary>
        /// <param name="userInfo"><see cref="TfsUserInfo"/></param>
        /// <param name="projectUri">Guid of project.</param>
        /// <returns>false if the user has no permissions, or the SmartDocs section or a New File feature is denied; otherwise, true.</returns>
        /// <remarks>
        /// Allow users to create new files. Features->New File
        /// </remarks>
        public bool GetUserRightsOnCompatibleProjects(TfsUserInfo userInfo, string projectUri)
        {
            DebugLogger.LogStart("RightManagementPersistence", "GetUserRightsOnCompatibleProjects");
            // Starts as true, so a user without a SmartDocs section entry is allowed and the New
            // File features are not checked.
            bool needShow = true;
            Guid id = new Guid(userInfo.Id);
            Guid pUri = new Guid(projectUri);
            OperationResult oResult = mPermissionController.GetTfsUserEffectivePermissions(id, pUri);
            if (oResult.OperationStatus == OperationStatusTypes.Success)
            {
                EffectivePersmission[] epers = oResult.Tag as EffectivePersmission[];
                if (epers == null || epers.Length == 0)
                {
                    needShow = false;
                }
                else
                {
                    // Example: section Allow, left-panel New File NotSet and context-menu New File
                    // Deny gives false. If the section itself is Deny, the result is false without
                    // looking further.
                    var sdEpers = epers.ToList().Find(x => x.Permission.FeatureId == SMART_DOCS_SECTION_ID);
                    if (sdEpers != null)
                    {
                        if (sdEpers.Permission.State == PermissionState.Deny)
                        {
                            needShow = false;
                        }
                        else
                        {
                            var newFile = epers.ToList().Find(x => x.Permission.FeatureId == SMART_DOCS_PERMISSION_LEFTPANEL_NEW_FILE_ID);
                            if (newFile != null && newFile.Permission.State == PermissionState.Deny)
                            {
                                needShow = false;
                            }
                            var createNewFile = epers.ToList().Find(x => x.Permission.FeatureId == SMART_DOCS_PERMISSION_CONTEXT_MENU_NEW_FILE_ID);
                            if (createNewFile != null && createNewFile.Permission.State == PermissionState.Deny)
                            {
                                needShow = false;
                            }
                        }
                    }
                }
            }
            else
            {
                DebugLogger.LogError(oResult.Message);
                // A failed permission lookup hides the features instead of showing them.
                needShow = false;
            }
            DebugLogger.LogEnd("RightManagementPersistence", "GetUserRightsOnCompatibleProjects");
            return needShow;
        }
    }
}
