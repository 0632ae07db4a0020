/*
 * Builds and stores per-group feature permissions for the TFS groups of the connected project. A
 * JSON defaults file is read from the workspace folder, and it is copied from App_Data when it is
 * absent. The file is flattened into a map from feature or section id to permission state. That
 * map is written with the fetched TFS groups into the database through RightManagementPersistence.
 * The group list is also cached in Redis for 30 minutes under a key built from the access token
 * key. User rights are read back from the database; an empty result triggers a locked reseed and
 * one retry. When the ApplyPermissions setting is off, every default feature is granted.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
namespace torneTo.BAL.Repositories
{
    using torneTo.Web.Common;
    using torneTo.Web.Persistence;
    using System.Web;
    public class RightManagementRepository
    {

        /// <summary>
        /// Gives access to server settings, TFS group lookups, the logged-in user and the
        /// right-management database layer.
        /// </summary>
        private IPersistenceServer mPersistenceServer;
       

        /// <summary>
        /// File name of the working copy of the defaults, kept under CommonUtility.WorkspaceFolder.
        /// </summary>
        private const string CONST_RIGHTS_MNGT_DEFAULT_FILE = "RightManagementPermissions.json";

        /// <summary>
        /// App-relative path of the bundled defaults, used only to seed the workspace copy when it
        /// does not exist yet.
        /// </summary>
        private const string CONST_RIGHTS_MNGT_FILE_PATH = "~/App_Data/RightManagementPermissions.json";
        /// <summary>
        /// Module group whose SectionId equals this is skipped when features are flattened,
        /// expanded or mapped onto a group.
        /// </summary>
        private const string CONST_RIGHTS_MNGT_COMMON_GROUP = "torneTo-Web-Common";

        /// <summary>
        /// Prefix of the Redis key for the cached group list; mAccessTokenKey is appended, so each
        /// token key has its own cache entry.
        /// </summary>
        private const string CONST_RIGHTS_MNGT_TFS_GROUPS_KEY = "rightsMngtTfsGroupsKey:";
        /// <summary>
        /// Prefix of the Redis lock key in UpdateDb; the server guid is appended, so the lock is
        /// per server.
        /// </summary>
        private const string CONST_RIGHTS_MNGT_LOCK_KEY = "RmLockKey:";

        /// <summary>
        /// Project id resolved from the access token key; SetGroupPermissions and
        /// SetModuleSectionDisableOnUi parse it with new Guid, so it must be a GUID string.
        /// </summary>
        private string mProjectId;
        private string mAccessTokenKey;
        private string mOauthAccessToken;
        /// <summary>
        /// Lifetime of the cached group list written by GetTfsGroups.
        /// </summary>
        TimeSpan CONST_RIGHTS_MNGT_TIME_SPAN = TimeSpan.FromMinutes(30);
        /// <summary>
        /// Sets only the persistence server; project id, token key and OAuth token stay null, so
        /// methods that use them need one of the other constructors.
        /// </summary>
        public RightManagementRepository(IPersistenceServer persistenceServer)
        {
            mPersistenceServer = persistenceServer;
        }

        public RightManagementRepository(IPersistenceServer persistenceServer, string accessTokenKey)
        {
            mPersistenceServer = persistenceServer;
            // The project id is resolved once here and reused by every later call on this
            // instance.
            mProjectId = persistenceServer.ConnectedProjectId(accessTokenKey);
            mAccessTokenKey = accessTokenKey;
        }

        /// <summary>
        /// The only constructor that sets mOauthAccessToken, which GetTfsGroups passes on when it
        /// fetches groups.
        /// </summary>
        public RightManagementRepository(IPersistenceServer persistenceServer, string accessTokenKey, string oAuthAccessToken)
        {
            mPersistenceServer = persistenceServer;
            mProjectId = persistenceServer.ConnectedProjectId(accessTokenKey);
            mAccessTokenKey = accessTokenKey;
            mOauthAccessToken = oAuthAccessToken;
        }

        /// <summary>
        /// Always fetches groups from the server rather than from the cache; GetTfsGroups also
        /// rewrites the Redis entry as a side effect.
        /// </summary>
        public TfsGroupCollection GetTfsGroupsAndTeams()
        {
            DebugLogger.LogStart(nameof(RightManagementRepository), nameof(GetTfsGroupsAndTeams));

            var tfsGroups = GetTfsGroups(mOauthAccessToken);

            var tfsGroupsCol = new TfsGroupCollection();

            tfsGroupsCol.AddRange(tfsGroups);

            DebugLogger.LogEnd(nameof(RightManagementRepository), nameof(GetTfsGroupsAndTeams));

            return tfsGroupsCol;
        }

        /// <summary>
        /// Returns the defaults with TfsGroupCollection narrowed to the one group named by
        /// groupGuid, whose ModulesGroups are filled from its stored effective permissions.
        /// </summary>
        public RightManagementFeaturesAndPermissions GetFeaturesAndPermissions(string groupGuid)
        {
            DebugLogger.LogStart(nameof(RightManagementRepository), nameof(GetFeaturesAndPermissions));

            var rightManagementFeaturesAndPermissions = new RightManagementFeaturesAndPermissions();

            var rightManagementDefaultFeatures = ReadDefaultFile();

            // Uses the cached list when present; on a cache miss it fetches from the server, which
            // also refills the cache.
            var lstTfsGroups = GetTfsGroupsFromRedis();

            var lstTfsGroupGuid = new List<TfsGroup>();

            // The match compares the default string form of GroupGuid, lowercase with hyphens, so
            // groupGuid must use that format; SingleOrDefault throws if two groups share the guid.
            var tfsGroup = lstTfsGroups.SingleOrDefault(x => x.GroupGuid.ToString() == groupGuid);

            lstTfsGroupGuid.Add(tfsGroup);

            // This value is replaced at the end of the method by the single-group list.
            rightManagementDefaultFeatures.TfsGroupCollection = lstTfsGroups;

            var featuresPermissionDic = ExtractDefaultFeatures(rightManagementDefaultFeatures);

            var fileVersion = rightManagementDefaultFeatures.Version;

            // Writes every group with the flattened default states and the file version to the
            // database before the requested group's effective permissions are read.
            AddConnectedTfsUserGroups(lstTfsGroups, featuresPermissionDic, fileVersion);

            // Fills ModulesGroups on the group objects in lstTfsGroupGuid in place; the returned
            // list is not needed.
            GetTfsGroupEffectivePermission(lstTfsGroupGuid, rightManagementDefaultFeatures);

            rightManagementDefaultFeatures.TfsGroupCollection = lstTfsGroupGuid;

            rightManagementFeaturesAndPermissions.RightManagementDefaultFeatures = rightManagementDefaultFeatures;

            DebugLogger.LogEnd(nameof(RightManagementRepository), nameof(GetFeaturesAndPermissions));

            return rightManagementFeaturesAndPermissions;
        }

        /// <summary>
        /// Effective rights of the logged-in user. When ApplyPermissions is on, rights come from
        /// the database, with one reseed and retry when the first result is empty. If the retry is
        /// still empty or null, every default key is denied. When ApplyPermissions is off, every
        /// default key is allowed.
        /// </summary>
        public EffectivePersmission[] GetTfsUserEffectiveRights()
        {
            DebugLogger.LogStart(nameof(RightManagementRepository), nameof(GetTfsUserEffectiveRights));

            var collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
            var collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();

            var applyPermission = SettingsHelper.GetGeneralUserSettings("ApplyPermissions", SettingsType.PermissionsSettings, collectionName, collectionId);
            DebugLogger.LogInfo("collectionName:"+ collectionName + " applyPermission: "+ applyPermission);
            // TryParse leaves applyPermissions false for null or any text other than true in any
            // letter case, so a missing setting means allow-all.
            bool.TryParse(applyPermission, out bool applyPermissions);

            if (applyPermissions)
            {
                var effectivePermissions = GetTfsUserFeaturesRights();
                // Only an empty array triggers the reseed; a null result skips this block and is
                // returned at the end unchanged.
                if (effectivePermissions != null && effectivePermissions.Length == 0)
                {
                    // Rewrites groups and default states into the database under the server lock,
                    // then reads once more.
                    UpdateDb();

                    effectivePermissions = GetTfsUserFeaturesRights();

                    if (effectivePermissions != null && effectivePermissions.Length != 0)
                    {
                        return effectivePermissions;
                    }
                    else
                    {

                        // Fallback when the reseed still yields nothing: every section id and
                        // feature id from the defaults is denied, and each Permission gets a fresh
                        // random Id on every call.
                        var effectivePermissionsList = new List<EffectivePersmission>();
                        var permissions = new List<Permission>(new PermissionCollection());

                        var rightManagementDefaultFeatures = ReadDefaultFile();

                        var featuresPermissionDic = ExtractDefaultFeatures(rightManagementDefaultFeatures);

                        permissions.AddRange(featuresPermissionDic.Select(feaKeyValuePair => new Permission
                        {
                            FeatureId = feaKeyValuePair.Key,
                            State = PermissionState.Deny,
                            Id = Guid.NewGuid()
                        }));

                        foreach (var permission in permissions)
                        {
                            effectivePermissionsList.Add(new EffectivePersmission()
                            {
                                Permission = permission,
                                IsInherited = false
                            });
                        }
                        effectivePermissions = effectivePermissionsList.ToArray();
                    }

                    return effectivePermissions;
                }

                DebugLogger.LogEnd(nameof(RightManagementRepository), nameof(GetTfsUserEffectiveRights));

                return effectivePermissions;
            }
            else
            {
                // Permissions are switched off, so every section and feature key from the defaults
                // is returned as Allow and not inherited.
                var permissions = new PermissionCollection();
                var effectivePermissionsList = new List<EffectivePersmission>();
                var rightManagementDefaultFeatures = ReadDefaultFile();
                var featuresPermissionDic = ExtractDefaultFeatures(rightManagementDefaultFeatures);
                permissions.AddRange(featuresPermissionDic.Select(feaKeyValuePair => new Permission
                {
                    FeatureId = feaKeyValuePair.Key,
                    State = PermissionState.Allow,
                    Id = Guid.NewGuid()
                }));

                effectivePermissionsList.AddRange(permissions.Select(permission => new EffectivePersmission()
                {
                    Permission = permission,
                    IsInherited = false
                }));

                return effectivePermissionsList.ToArray();
            }
        }

        /// <summary>
        /// Expands the feature group ids into their feature ids and stores featureState for all of
        /// them on the given group in this project. It returns true on success; any other status
        /// throws a WebFaultException with HTTP 501 and Status 220, so false is never returned.
        /// </summary>
        public bool SetGroupPermissions(Guid tfsGroupGuid, List<string> featureGroupIds, string featureState)
        {

            DebugLogger.LogStart(nameof(RightManagementRepository), nameof(SetGroupPermissions));

            // Ids that match no feature group add nothing; if none match, an empty list is sent to
            // persistence.
            List<string> features = GetFeaturesFromFeatureGroup(featureGroupIds);

            var projectGuid = new Guid(mProjectId);

            OperationResult operationResult = mPersistenceServer.RightManagementPersistence.SetGroupsPermissions(tfsGroupGuid, features, featureState, projectGuid);

            bool result = false;

            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                result = true;
            }
            else
            {
                throw new WebFaultException<ExceptionDetails>(new ExceptionDetails() { Status = 220, Details = "" }, HttpStatusCode.NotImplemented);
            }

            DebugLogger.LogEnd(nameof(RightManagementRepository), nameof(SetGroupPermissions));

            return result;

        }

        /// <summary>
        /// Reuses SetGroupsPermissions with the section id as the only feature and disableOnUi as
        /// the state string; failure throws like SetGroupPermissions.
        /// </summary>
        public bool SetModuleSectionDisableOnUi(Guid tfsGroupGuid, string moduleSectionId, string disableOnUi)
        {
            DebugLogger.LogStart(nameof(RightManagementRepository), nameof(SetModuleSectionDisableOnUi));

            var projectGuid = new Guid(mProjectId);
            
            OperationResult operationResult = mPersistenceServer.RightManagementPersistence.SetGroupsPermissions(tfsGroupGuid, new List<string> { moduleSectionId }, disableOnUi, projectGuid);

            bool result = false;

            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                result = true;
            }
            else
            {
                throw new WebFaultException<ExceptionDetails>(new ExceptionDetails() { Status = 220, Details = "" }, HttpStatusCode.NotImplemented);
            }

            DebugLogger.LogEnd(nameof(RightManagementRepository), nameof(SetModuleSectionDisableOnUi));

            return result;
        }

        /// <summary>
        /// Reseeds the database from a fresh server group list and the defaults file under a
        /// five-minute Redis lock keyed by the server guid. Exceptions inside the try are logged
        /// and swallowed, so callers learn nothing of a failure. The finally block always calls the
        /// release for the same key.
        /// </summary>
        public void UpdateDb()
        {
            DebugLogger.LogStart("RightManagementRepository", "UpdateDb");

            // The server guid is computed before the try, so errors from the SetServerUri setting,
            // the Uri parse or GetServerGuid propagate to the caller.
            var serverUri = new Uri(mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString());
            var serverId = mPersistenceServer.GetServerGuid(mAccessTokenKey, serverUri);

            try
            {
                var timeSpan = TimeSpan.FromMinutes(5);
                RedisHelper.ApplyKeyBasedLock(CONST_RIGHTS_MNGT_LOCK_KEY + serverId.ToString(), timeSpan);

                // Fetching groups here also refreshes the Redis group cache for this token key.
                var lstTfsGroups = GetTfsGroups(mOauthAccessToken);

                var rightManagementDefaultFeatures = ReadDefaultFile();

                var fileVersion = rightManagementDefaultFeatures.Version;

                var featuresPermissionDic = ExtractDefaultFeatures(rightManagementDefaultFeatures);

                AddConnectedTfsUserGroups(lstTfsGroups, featuresPermissionDic, fileVersion);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            finally
            {
                RedisHelper.ReleaseKeyBasedLock(CONST_RIGHTS_MNGT_LOCK_KEY + serverId.ToString());
            }
            DebugLogger.LogEnd("RightManagementRepository", "UpdateDb");
        }

        /// <summary>
        /// Maps feature group ids to feature ids. For each requested id, module groups are scanned
        /// in file order, skipping the common group and groups with null FeaturesGroups. The first
        /// feature group with that id adds its features and ends the scan for that id. For example,
        /// with ids A and B, where A holds f1 and f2 and B exists nowhere, the result is f1 and f2.
        /// A repeated id adds its features twice.
        /// </summary>
        private List<string> GetFeaturesFromFeatureGroup(List<string> featureGroupIds)
        {
            DebugLogger.LogStart(nameof(RightManagementRepository), nameof(GetFeaturesFromFeatureGroup));

            List<string> features = new List<string>();
            RightManagementDefaultFeatures rightManagementDefaultFeatures = ReadDefaultFile();
            for (int i = 0; i < featureGroupIds.Count; i++)
            {
                foreach (ModulesGroup group in rightManagementDefaultFeatures.ModulesGroups)
                {
                    // Reset for each module group; it carries the inner match out so the foreach
                    // over module groups can stop.
                    bool breakOuterLoop = false;
                    if (group.SectionId != CONST_RIGHTS_MNGT_COMMON_GROUP && group.FeaturesGroups != null)
                    {
                        var featureGroupList = group.FeaturesGroups;
                        for (int j = 0; j < featureGroupList.Count; j++)
                        {
                            if (featureGroupIds[i] == featureGroupList[j].FeatureGroupId)
                            {
                                breakOuterLoop = true;
                                features.AddRange(featureGroupList[j].Features);
                                break;
                            }
                        }

                        if (breakOuterLoop)
                        {
                            break;
                        }
                    }
                }
            }

            DebugLogger.LogEnd(nameof(RightManagementRepository), nameof(GetFeaturesFromFeatureGroup));

            return features;
        }

        /// <summary>
        /// Reads and deserializes the defaults on every call with no caching, so each public method
        /// sees the current file contents.
        /// </summary>
        private RightManagementDefaultFeatures ReadDefaultFile()
        {
            DebugLogger.LogStart(nameof(RightManagementRepository), nameof(ReadDefaultFile));

            RightManagementDefaultFeatures rightManagementDefaultFeatures;

            string filePath = Path.Combine(CommonUtility.WorkspaceFolder, CONST_RIGHTS_MNGT_DEFAULT_FILE);
    
            if (!File.Exists(filePath))
            {
                DebugLogger.LogError("Default file is not exist");
                // Copying needs HttpContext.Current, so a missing file can only be seeded while
                // handling a web request; overwrite is true.
                File.Copy(HttpContext.Current.Server.MapPath(CONST_RIGHTS_MNGT_FILE_PATH), filePath, true);
            }

            using (var reader = new StreamReader(filePath))
            {
                rightManagementDefaultFeatures = (JsonConvert.DeserializeObject<RightManagementDefaultFeatures>(reader.ReadToEnd()));
            }

            DebugLogger.LogEnd(nameof(RightManagementRepository), nameof(ReadDefaultFile));

            return rightManagementDefaultFeatures;
        }

        /// <summary>
        /// Flattens the defaults into a map keyed by id. Each non-common section id maps to Allow
        /// or Deny from EnableOnUi, and each feature id maps to its feature group's Value.
        /// Dictionary.Add throws on a repeated key, so section and feature ids must be unique
        /// across all non-common groups. FeaturesGroups is iterated without a null check here, so
        /// it must be present.
        /// </summary>
        private Dictionary<string, string> ExtractDefaultFeatures(RightManagementDefaultFeatures rightManagementDefaultFeatures)
        {
            DebugLogger.LogStart(nameof(RightManagementRepository), nameof(ExtractDefaultFeatures));

            var featuresPermissionDic = new Dictionary<string, string>();
            if (rightManagementDefaultFeatures.ModulesGroups != null)
            {
                foreach (var group in rightManagementDefaultFeatures.ModulesGroups)
                {
                    if (group.SectionId != CONST_RIGHTS_MNGT_COMMON_GROUP)
                    {
                        var value = PermissionState.Deny;
                        // A true EnableOnUi prints as True, which lowercases to true and gives
                        // Allow; false gives Deny.
                        if (group.EnableOnUi.ToString().ToLower() == "true")
                        {
                            value = PermissionState.Allow;
                        }
                      
                        featuresPermissionDic.Add(group.SectionId, value.ToString());

                        foreach (var featureGroup in group.FeaturesGroups)
                        {
                            foreach (var feature in featureGroup.Features)
                            {
                                featuresPermissionDic.Add(feature, featureGroup.Value);
                            }
                        }
                    }

                }
            }

            DebugLogger.LogEnd(nameof(RightManagementRepository), nameof(ExtractDefaultFeatures));

            return featuresPermissionDic;

        }

        /// <summary>
        /// Passes the groups, flattened states and file version to the persistence layer in one
        /// call.
        /// </summary>
        private void AddConnectedTfsUserGroups(List<TfsGroup> lstTfsGroups, Dictionary<string, string> featuresPermissionDic, string fileVersion)
        {
            DebugLogger.LogStart(nameof(RightManagementRepository), nameof(AddConnectedTfsUserGroups));

            mPersistenceServer.RightManagementPersistence.AddTfsGroupInDb(lstTfsGroups, featuresPermissionDic, fileVersion);

            DebugLogger.LogEnd(nameof(RightManagementRepository), nameof(AddConnectedTfsUserGroups));

        }

        /// <summary>
        /// Walks each group that has children and swaps each child object for the instance with the
        /// same guid from the flat list, so parents and the list share objects.
        /// </summary>
        private void SetGroupsHierarchy(List<TfsGroup> lsTfsGroups)
        {

            DebugLogger.LogStart(nameof(RightManagementRepository), nameof(SetGroupsHierarchy));

            foreach (var tfsGroup in lsTfsGroups)
            {
                if (tfsGroup.Children.Count > 0)
                {
                    SetTfsGroupHierarchyRecursively(lsTfsGroups, tfsGroup);
                }
            }

            DebugLogger.LogEnd(nameof(RightManagementRepository), nameof(SetGroupsHierarchy));

        }

        /// <summary>
        /// Every child guid must be present in lsTfsGroups, because a missing one makes Find return
        /// null and the Children access then fails. Membership must also be acyclic, since the
        /// recursion keeps no record of visited groups. A group reached through several parents is
        /// processed once per path.
        /// </summary>
        private static void SetTfsGroupHierarchyRecursively(List<TfsGroup> lsTfsGroups, TfsGroup tfsGroup)
        {

            var children = tfsGroup.Children;
            for (var i = 0; i < children.Count; i++)
            {
                var memTfsGroup = children[i];
                var foundGroup = lsTfsGroups.Find((gp) => gp.GroupGuid == memTfsGroup.GroupGuid);
                // Writes back into the parent's Children in place, so later walks reach the shared
                // instance.
                children[i] = foundGroup;
                memTfsGroup = foundGroup;
                if (memTfsGroup.Children.Count > 0)
                {
                    SetTfsGroupHierarchyRecursively(lsTfsGroups, memTfsGroup);
                }
            }
        }

        /// <summary>
        /// Reads the stored rights of the current TFS user for mProjectId.
        /// </summary>
        private EffectivePersmission[] GetTfsUserFeaturesRights()
        {
            DebugLogger.LogStart(nameof(RightManagementRepository), nameof(GetTfsUserFeaturesRights));

            var tfsUserInfo = mPersistenceServer.TfsLoggedInUserInfo;
            EffectivePersmission[] effectivePermissions = mPersistenceServer.RightManagementPersistence.GetUserFeatureRights(tfsUserInfo, mProjectId);

            DebugLogger.LogEnd(nameof(RightManagementRepository), nameof(GetTfsUserFeaturesRights));

            return effectivePermissions;
        }

        /// <summary>
        /// Fetches the project's groups for the configured collection and links their children to
        /// shared instances. The result is then cached in Redis as serialized text for 30 minutes
        /// under the token key, overwriting any earlier entry. The project name setting is only
        /// logged.
        /// </summary>
        private List<TfsGroup> GetTfsGroups(string oauthAccessToken)
        {
            DebugLogger.LogStart(nameof(RightManagementRepository), nameof(GetTfsGroups));

            var projectName = mPersistenceServer.ServerSettings.Settings["SetProjectName"].ToString();
            var collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
            DebugLogger.LogInfo("ProjectId:" + mProjectId + " collectionId" + collectionId + " ProjectName:" + projectName);
            var lstTfsGroups = mPersistenceServer.GetTfsGroups(mProjectId, collectionId, oauthAccessToken);
            SetGroupsHierarchy(lstTfsGroups);

            RedisHelper.SaveInCache(CONST_RIGHTS_MNGT_TFS_GROUPS_KEY + mAccessTokenKey, CommonUtility.Serialize(lstTfsGroups), CONST_RIGHTS_MNGT_TIME_SPAN);

            DebugLogger.LogEnd(nameof(RightManagementRepository), nameof(GetTfsGroups));

            return lstTfsGroups;
        }

        /// <summary>
        /// For each group, a successful lookup replaces ModulesGroups with the mapped defaults. A
        /// failed lookup is logged and leaves that group's ModulesGroups unchanged. The same list,
        /// now mutated, is returned.
        /// </summary>
        private List<TfsGroup> GetTfsGroupEffectivePermission(List<TfsGroup> tfsGroups, RightManagementDefaultFeatures rightManagementDefaultFeatures)
        {
            DebugLogger.LogStart(nameof(RightManagementRepository), nameof(GetTfsGroupEffectivePermission));

            foreach (var tfsGroup in tfsGroups)
            {
                var operationResult = mPersistenceServer.RightManagementPersistence.GetTfsGroupEffectivePermission(tfsGroup);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // The as cast gives null when Tag is not an EffectivePersmission array, and
                    // the mapping step then reads its Length, so success must carry that array.
                    var groupPermissions = operationResult.Tag as EffectivePersmission[];
                    tfsGroup.ModulesGroups = SetFeatureGroupSettingsInTfsGroup(groupPermissions, rightManagementDefaultFeatures);
                }
                else
                {
                    DebugLogger.LogError(operationResult.ExceptionObject.ToString());
                }
            }

            DebugLogger.LogEnd(nameof(RightManagementRepository), nameof(GetTfsGroupEffectivePermission));

            return tfsGroups;
        }

        /// <summary>
        /// Builds one ModulesGroup per non-common module group of the defaults. EnableOnUi is true
        /// unless the stored state for the section id is Deny. Each cloned feature group takes
        /// Value and IsInherited from the first permission whose FeatureId equals the clone's first
        /// feature. Feature groups with no such permission are left out. For example, a group whose
        /// features are f1 and f2, with f1 stored as Deny and inherited, comes out with Value Deny
        /// and IsInherited true.
        /// </summary>
        private List<ModulesGroup> SetFeatureGroupSettingsInTfsGroup(EffectivePersmission[] groupPermissions, RightManagementDefaultFeatures rightManagementDefaultFeatures)
        {
            DebugLogger.LogStart(nameof(RightManagementRepository), nameof(SetFeatureGroupSettingsInTfsGroup));

            var featureGroupList = new List<FeaturesGroups>();
            var groupList = new List<ModulesGroup>();

            if (rightManagementDefaultFeatures.ModulesGroups != null)
            {
                foreach (var group in rightManagementDefaultFeatures.ModulesGroups)
                {
                    if (group.SectionId != CONST_RIGHTS_MNGT_COMMON_GROUP)
                    {
                        var modulesGroup = new ModulesGroup();
                        modulesGroup.SectionId = group.SectionId;
           
                        var value = GetModuleSectionEnableValue(group.SectionId, groupPermissions);
                        // A section with no stored permission gets Allow from
                        // GetModuleSectionEnableValue, so it is shown as enabled.
                        modulesGroup.EnableOnUi =  value != PermissionState.Deny.ToString();

                        if (group.FeaturesGroups != null)
                        {
                            // Clones are edited instead of the defaults' own objects, because one
                            // defaults instance is reused for every group in
                            // GetTfsGroupEffectivePermission.
                            var featuresGroupsClone = Clone(group.FeaturesGroups);
                            for (var featureGroupIndex = 0; featureGroupIndex < featuresGroupsClone.Count; featureGroupIndex++)
                            {
                                FeaturesGroups featuresGroups = featuresGroupsClone[featureGroupIndex];
                                featuresGroups.SectionId = group.SectionId;
                                for (var permissionIndex = 0; permissionIndex < groupPermissions.Length; permissionIndex++)
                                {
                                    var permission = groupPermissions[permissionIndex];
                                    var pms = permission.Permission;
                                    // Only the first feature stands for the whole feature group,
                                    // so Features must have at least one entry.
                                    var feature = featuresGroups.Features[0];
                                    if (pms.FeatureId == feature)
                                    {
                                        featuresGroups.IsInherited = permission.IsInherited;
                                        featuresGroups.Value = pms.State.ToString();
                                        featureGroupList.Add(featuresGroups);
                                        break;
                                    }
                                }
                            }
                        }
                        modulesGroup.FeaturesGroups = featureGroupList;

                        groupList.Add(modulesGroup);

                        // A fresh list is needed because the previous one now belongs to
                        // modulesGroup.
                        featureGroupList = new List<FeaturesGroups>();
                    }
                }
            }

            DebugLogger.LogEnd(nameof(RightManagementRepository), nameof(SetFeatureGroupSettingsInTfsGroup));

            return groupList;
        }


        /// <summary>
        /// Returns the state text of the first permission whose FeatureId equals the section id, or
        /// Allow when none matches, including for an empty array.
        /// </summary>
        private string GetModuleSectionEnableValue(string sectionId, EffectivePersmission[] groupPermissions)
        {

            DebugLogger.LogStart(nameof(RightManagementRepository), nameof(GetModuleSectionEnableValue));

            var sectionState = PermissionState.Allow.ToString();

            for (var i = 0; i < groupPermissions.Length; i++)
            {
                var pms = groupPermissions[i].Permission;
                if (sectionId == pms.FeatureId)
                {
                    return pms.State.ToString();
                }
            }

            DebugLogger.LogEnd(nameof(RightManagementRepository), nameof(GetModuleSectionEnableValue));

            return sectionState;
        }

        /// <summary>
        /// Each copy is whatever the element's ICloneable.Clone returns, cast back to T; the list
        /// itself is new.
        /// </summary>
        private IList<T> Clone<T>(IList<T> listToClone) where T : ICloneable
        {
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }

        /// <summary>
        /// Returns the cached group list for this token key when the Redis value is non-empty. A
        /// null or empty value makes it fetch from the server, which also refills the cache. A
        /// cache hit yields newly deserialized objects that share no instances with earlier calls.
        /// </summary>
        private List<TfsGroup> GetTfsGroupsFromRedis()
        {
            DebugLogger.LogStart(nameof(RightManagementRepository), nameof(GetTfsGroupsFromRedis));

            var tfsGroupsStr = RedisHelper.LoadFromCache(CONST_RIGHTS_MNGT_TFS_GROUPS_KEY + mAccessTokenKey);

            List<TfsGroup> lstTfsGroups;


            if (string.IsNullOrEmpty(tfsGroupsStr))
            {
                 lstTfsGroups = GetTfsGroups(mOauthAccessToken);
            }
            else
            {

                lstTfsGroups = CommonUtility.Deserialize<List<TfsGroup>>(tfsGroupsStr);
            }

            DebugLogger.LogEnd(nameof(RightManagementRepository), nameof(GetTfsGroupsFromRedis));

            return lstTfsGroups;

        }
    }
}
