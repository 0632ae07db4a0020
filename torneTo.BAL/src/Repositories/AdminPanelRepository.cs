/*
 * Reads and writes per-collection admin-panel settings, which are kept in a JSON file in the
 * workspace folder. It also handles encrypted source-control credentials held in a Mongo data
 * tree, date-time patterns, and audit-trail entries. The settings methods re-read the whole root
 * settings file on each call and pick a collection by id through the private storage-switched
 * helpers. They then either return an in-memory copy with the email password decrypted, or merge
 * one incoming settings module and rewrite the file. Each rewrite also stores the serialized JSON
 * in the Redis cache and sets SettingsHelper.IsUserSettingsRootObjectUpdate. Review-manager
 * account lists are not kept in the file but are rebuilt from Mongo using the caller's email
 * domain.
 */
using Integration.Mongo.DataTree;
using Integration.Mongo.Audit;
using torneTo.BAL.Repositories;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.Audit;
using torneTo.Web.Common.Entities.DateTime;
using torneTo.Web.Common.Entities.SmartDocs;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation.Mongo;
using torneTo.Web.Persistence.Implementation.TFS;
using MongoDB.Bson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Web;
using static torneTo.Web.Common.CommonUtility;



namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// Holds no settings between calls apart from the serializer settings built in the constructor;
    /// every settings call reads the file again.
    /// </summary>
    public class AdminPanelRepository
    {

        /// <summary>
        /// App-relative path, resolved with Server.MapPath, of the template read by
        /// GetDefaultCollectionObject; it sits under bin, unlike the date-time patterns file.
        /// </summary>
        private const string CONST_COLLECTION_SETTINGS_DEFAULT_JSON_STRUCTURE_FILE_PATH = @"~/bin/App_Data/IG4TFSDefaultJsonStructure.json";
        /// <summary>
        /// App-relative path of the date-time pattern list read by GetDateTimePatternsFromJsonFile.
        /// </summary>
        private const string CONST_DATE_TIME_PATTERN_FILE_PATH = "~/App_Data/DateTimePatterns.json";
        private const string CONST_SYSTEM_DEFINED_PROPERTIES_FILE_PATH = "~/App_Data/SystemDefinedProperties.json";
        /// <summary>
        /// Name of the template collection that GetCollectionSettings clones when a requested
        /// collection id has no entry yet.
        /// </summary>
        private const string CONST_DUMMY_COLLECTION = "DummyCollection";
        /// <summary>
        /// Name of the email settings field whose value is stored encrypted; lookups lowercase both
        /// sides, so any letter case matches.
        /// </summary>
        private const string CONST_PASSWORD = "Password";
        /// <summary>
        /// Used only when deserializing the root settings, date-time patterns and default
        /// collection; every write in this class serializes with JsonConvert defaults.
        /// </summary>
        Newtonsoft.Json.JsonSerializerSettings serializerSettings;

        public AdminPanelRepository()
        {
            // The ModuleConverter added here takes part in every read that passes
            // serializerSettings; the reads of incoming module JSON in UpdateCollectionSettings do
            // not use it.
            serializerSettings = new Newtonsoft.Json.JsonSerializerSettings();
            serializerSettings.Converters.Add(new ModuleConverter());
        }

        private string GetDomain(string email)
        {
            DebugLogger.LogStart("AdminPanelRepository", "GetDomain");
            if (!string.IsNullOrEmpty(email))
            {
                MailAddress addr = new MailAddress(email);
                return addr.Host;
            }

            DebugLogger.LogEnd("AdminPanelRepository", "GetDomain");
            return null;
        }

        /// <summary>
        /// Gets the collection settings by collection name.
        /// </summary>
        /// <param name="collectionName">Name of the collection.</param>
        public CollectionSettings GetCollectionSettingsByName(string collectionName, string collectionId, bool getScCredential = false)
        {
            // Returns null in three cases: the settings file cannot be read, the id is not found
            // and no DummyCollection template exists, or a step before the lookup succeeds throws.
            // collectionName is used only to name a new entry cloned from the template.
            DebugLogger.LogStart("AdminPanelRepository", "GetCollectionSettingsByName");
            OperationResult operationResult = null;
            CollectionSettings collectionSettings = null;

            try
            {
                RootSettings rootSettings = GetRootSettingsFromIG4TFSUserSettingCollectionFile();
                // The caller's email comes from the UserInfo request header, so this method needs
                // a live HttpContext. Without the header no domain is derived, and the
                // review-manager list stays as read from the file.
                var headers = HttpContext.Current.Request.Headers;
                string email = headers["UserInfo"];
                string domain = null;

                if (!string.IsNullOrEmpty(email))
                {
                    domain = GetDomain(email);
                }

                // File is the only storage with a lookup in GetCollectionSettings. The result
                // belongs to this call's freshly read rootSettings, so the changes made to it
                // below (defaults, user list) never reach the file.
                operationResult = GetCollectionSettings(rootSettings, collectionName, collectionId, AdminPanelSettingsStorage.File, getScCredential);

                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    collectionSettings = operationResult.Tag as CollectionSettings;
                    if (collectionSettings != null)
                    {
                        if (collectionSettings.UserSettings != null)
                        {
                            // Fills in missing feature values before the review settings below are
                            // touched.
                            collectionSettings = CommonUtility.SetDefaultValuesToEmptyFeaturesInCollectionSettings(collectionSettings);

                            if (!string.IsNullOrEmpty(domain))
                            {
                                // Rebuilds the review-manager choices from Mongo for the caller's
                                // domain; each account becomes a ConfigField with Name set to the
                                // account name and a null Value. The stored list is replaced, with
                                // an empty list when Mongo has no users for the domain.
                                List<MrUser> mrUsers = MongoSearchHelper.GetMrUser(domain);
                                ReviewManagementSettings settings = collectionSettings.UserSettings.ReviewManagementSettings as ReviewManagementSettings;
                                List<ConfigField> mrUserList = new List<ConfigField>();
                                if (mrUsers != null && mrUsers.Count > 0)
                                {

                                    foreach (MrUser mr in mrUsers)
                                    {
                                        ConfigField configField = new ConfigField();
                                        configField.Name = mr.AccountName;
                                        configField.Value = null;
                                        mrUserList.Add(configField);
                                    }
                                }
                                settings.MrUserList.ConfigField = mrUserList;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the inner exception when there is one, so a wrapped failure is recorded by
                // its cause. The method then returns whatever collectionSettings held, which can
                // be partly filled settings if the failure came after they were found.
                DebugLogger.LogError(ex.InnerException != null ? ex.InnerException : ex);
            }

            DebugLogger.LogEnd("AdminPanelRepository", "GetCollectionSettingsByName");
            return collectionSettings;
        }

        /// <summary>
        /// Uses the same account mapping as GetCollectionSettingsByName, but for an email passed by
        /// the caller. Returns an empty list when the email is empty, no domain is found, Mongo has
        /// no users, or an exception such as a malformed address is caught.
        /// </summary>
        public List<ConfigField> GetMrUsersAccountFromMongo(string email)
        {
            DebugLogger.LogStart("AdminPanelRepository", "GetMrUsersAccountFromMongo");
            List<ConfigField> mrUserAccountList = new List<ConfigField>();
            string domain = null;
            List<MrUser> mrUsers = new List<MrUser>();

            try
            {
                if (!string.IsNullOrEmpty(email))
                {
                    domain = GetDomain(email);
                }

                if (!string.IsNullOrEmpty(domain))
                {
                    mrUsers = MongoSearchHelper.GetMrUser(domain);
                }
                else
                {
                    DebugLogger.LogInfo("Domain Not Found");
                }

                if (mrUsers != null && mrUsers.Count > 0)
                {
                    foreach (MrUser mr in mrUsers)
                    {
                        ConfigField configField = new ConfigField();
                        configField.Name = mr.AccountName;
                        configField.Value = null;
                        mrUserAccountList.Add(configField);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }


            DebugLogger.LogEnd("AdminPanelRepository", "GetMrUsersAccountFromMongo");
            return mrUserAccountList;
        }

        /// <summary>
        /// Updates the collection settings.
        /// </summary>
        /// <param name="moduleJson">The module json.</param>
        /// <param name="type">The type.</param>
        public bool UpdateCollectionSettings(string moduleJson, ModuleType type, string collectionName, string collectionId)
        {
            DebugLogger.LogStart("AdminPanelRepository", "UpdateCollectionSettings");
            bool isUpdated = false;
            try
            {
                // Both storage passes below share this one rootSettings instance.
                RootSettings rootSettings = GetRootSettingsFromIG4TFSUserSettingCollectionFile();

                // The Mongo pass reaches an empty switch branch and returns false, so only the log
                // line depends on it; the value returned is the one from the File pass.
                isUpdated = UpdateCollectionSettings(moduleJson, type, rootSettings, collectionName, collectionId, AdminPanelSettingsStorage.Mongo);

                if (isUpdated)
                {
                    DebugLogger.LogInfo("Mongo db updated.");
                }

                // The File pass merges the module into the matching collection and rewrites the
                // workspace file; it returns false when the id is not in the file or the write
                // fails.
                isUpdated = UpdateCollectionSettings(moduleJson, type, rootSettings, collectionName, collectionId, AdminPanelSettingsStorage.File);

                if (isUpdated)
                {
                    DebugLogger.LogInfo("Admin Panel settings file updated.");
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException != null ? ex.InnerException : ex);
            }

            DebugLogger.LogEnd("AdminPanelRepository", "UpdateCollectionSettings");
            return isUpdated;
        }


        /// <summary>
        /// Stores a user name, password and optional domain for a collection as one encrypted
        /// string in the credentials data tree. The node's name equals collectionId. Returns true
        /// only when the add, update or delete it issues succeeds.
        /// </summary>
        public bool StoreSourceControlCredentials(string collectionId, string domain, string userName, string password)
        {
            bool isSave = false;
            string unencMessage = string.Empty;

            // Without a domain the plain text is "user|$|password"; with one it is
            // "domain|$|user|$|password". GetSourceControlCredentials splits on this order.
            if (string.IsNullOrEmpty(domain))
            {
                unencMessage = string.Format("{0}{1}{2}", userName, "|$|", password);
            }
            else
            {
                unencMessage = string.Format("{0}{1}{2}{3}{4}", domain, "|$|", userName, "|$|", password);
            }

            // Uses the same fixed passphrase, salt, hash name, iteration count, IV and key size as
            // every decrypt call in this class; all of them must match for stored values to
            // decrypt.
            string encryptedPassword = CommonUtility.EncryptString(
                    unencMessage,
                    "PASSPHRASE_PLACEHOLDER",
                    "SALT_PLACEHOLDER",
                    "MD5",
                    3,
                    "IV_PLACEHOLDER16",
                    256);

            // The tree is identified by the GUID in CommonUtility.CONST_GIT_CREDENTIALS_GUID; its
            // root nodes are matched by Name against collectionId.
            DataTreeManager dataTreeManager = new DataTreeManager(new Guid(CommonUtility.CONST_GIT_CREDENTIALS_GUID));

            var result = dataTreeManager.RootNodes.AsQueryable<MongoTreeNode>().Where(c => c.Name == collectionId);

            if (result.Any())
            {
                // The first match is cast to StringMongoTreeNode, so a root node of another type
                // with this name throws InvalidCastException, which is not caught in this method.
                StringMongoTreeNode mongoTreeNodeString = (StringMongoTreeNode)result.First();

                // An empty user name and an empty password together mean removal: the existing
                // node is deleted, and the ciphertext computed above goes unused.
                if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(password))
                {
                    isSave = dataTreeManager.DeleteNode(mongoTreeNodeString).OperationStatus == OperationStatusTypes.Success;
                }
                else
                {
                    mongoTreeNodeString.Value = encryptedPassword;
                    isSave = dataTreeManager.UpdateNode(mongoTreeNodeString).OperationStatus == OperationStatusTypes.Success;
                }

            }
            else if (!string.IsNullOrEmpty(userName) || !string.IsNullOrEmpty(password))
            {
                // With no existing node, a new root string node is added only if at least one
                // value was given; two empty values and no node leave isSave false.
                isSave = dataTreeManager.AddStringNode(null, collectionId, encryptedPassword).OperationStatus == OperationStatusTypes.Success;
            }

            return isSave;
        }

        /// <summary>
        /// Returns null when the collection has no credentials node; otherwise returns the
        /// decrypted user, password and domain.
        /// </summary>
        public NetworkCredential GetSourceControlCredentials(string collectionId)
        {
            NetworkCredential networkCredential = null;
            string decryptedPassword = CommonUtility.DecryptString(
                    string.Empty,
                    "PASSPHRASE_PLACEHOLDER",
                    "SALT_PLACEHOLDER",
                    "MD5",
                    3,
                    "IV_PLACEHOLDER16",
                    256);

            DataTreeManager dataTreeManager = new DataTreeManager(new Guid(CommonUtility.CONST_GIT_CREDENTIALS_GUID));
            var result = dataTreeManager.RootNodes.AsQueryable<MongoTreeNode>().Where(c => c.Name == collectionId);

            if (result.Any())
            {
                StringMongoTreeNode mongoTreeNodeString = (StringMongoTreeNode)result.First();
                decryptedPassword = CommonUtility.DecryptString(
                                mongoTreeNodeString.Value,
                                "PASSPHRASE_PLACEHOLDER",
                                "SALT_PLACEHOLDER",
                                "MD5",
                                3,
                                "IV_PLACEHOLDER16",
                                256);

                // Splits on "|$|" in the order StoreSourceControlCredentials wrote. For example,
                // "CORP|$|user1|$|pw" gives three parts (domain "CORP", user "user1", password
                // "pw"), while "user1|$|pw" gives two parts and an empty domain.
                string[] decryptedPasswordWithDomain = decryptedPassword.Split(new string[] { "|$|" }, StringSplitOptions.None);
                string domain = string.Empty, password = string.Empty, userName = string.Empty;
                if (decryptedPasswordWithDomain.Length > 2)
                {

                    domain = decryptedPasswordWithDomain[0];
                    userName = decryptedPasswordWithDomain[1];
                    password = decryptedPasswordWithDomain[2];
                }
                else
                {
                    userName = decryptedPasswordWithDomain[0];
                    // A single part is taken as the user name with an empty password.
                    password = decryptedPasswordWithDomain.Length > 1 ? decryptedPasswordWithDomain[1] : string.Empty;
                }

                // NetworkCredential takes the user name, password and domain in that order.
                networkCredential = new NetworkCredential(userName, password, domain);
            }

            return networkCredential;
        }

        /// <summary>
        /// Returns null when the patterns file is missing or cannot be parsed.
        /// </summary>
        public DateTimePattern GetDateTimePatternsData()
        {
            return GetDateTimePatternsFromJsonFile();
        }

        /// <summary>
        /// Loads the collection's audit trail and sets TimeStampString on every entry from its
        /// TimeStamp. The formatting uses the collection's date-time pattern, the caller's
        /// time-zone offset and the collection's show-timestamp setting.
        /// </summary>
        public AuditTrail FetchAuditTrail(string collectionId, string collectionName, float timeZoneOffset)
        {
            DebugLogger.LogStart("AdminPanelRepository", "FetchAuditTrail");

            AuditTrail auditTrail = FetchAuditTrailCore(collectionId);
            string dateTimePattern = CommonUtility.GetDateTimePattern(collectionId, collectionName);
            bool isShowTimeStamp = CommonUtility.GetTimeStampShowSetting(collectionId, collectionName);
            auditTrail.AuditTrailInfoList.ForEach(auditTrailInfo =>
            {
                auditTrailInfo.TimeStampString = CommonUtility.GetFormattedDateTimePattern(auditTrailInfo.TimeStamp, dateTimePattern, timeZoneOffset, false, isShowTimeStamp);
            });

            DebugLogger.LogEnd("AdminPanelRepository", "FetchAuditTrail");
            return auditTrail;
        }

        /// <summary>
        /// Appends the given entries to the collection's trail; returns false if collectionId is
        /// not a GUID or the controller call throws.
        /// </summary>
        public bool UpdateAuditTrail(string collectionId, List<AuditTrailInfo> auditTrailInfos)
        {
            DebugLogger.LogStart("AdminPanelRepository", "UpdateAuditTrail");

            bool isUpdated = UpdateAuditTrailCore(collectionId, auditTrailInfos);

            DebugLogger.LogEnd("AdminPanelRepository", "UpdateAuditTrail");
            return isUpdated;
        }

        /// <summary>
        /// Reads the root settings from IG4TFSUserSettingCollection.json in the workspace folder,
        /// the same path every write in this class targets. Returns null when the file is missing,
        /// and lets read or parse exceptions reach the caller.
        /// </summary>
        private RootSettings GetRootSettingsFromIG4TFSUserSettingCollectionFile()
        {
            string path = string.Format("{0}\\{1}", CommonUtility.WorkspaceFolder, "IG4TFSUserSettingCollection.json");
            RootSettings rootSettings = null;

            if (!File.Exists(path))
            {
                return rootSettings;
            }

            using (StreamReader streamReader = new StreamReader(path))
            {
                rootSettings = JsonConvert.DeserializeObject<RootSettings>(streamReader.ReadToEnd(), serializerSettings);
            }

            return rootSettings;
        }

        /// <summary>
        /// Looks up a collection by Id, not by name. Only File storage is handled; any other
        /// storage, or no match and no template, gives a Failed result with a null Tag. On a match
        /// it may add email defaults and a source-control summary, then decrypts the email password
        /// in the returned object.
        /// </summary>
        private OperationResult GetCollectionSettings(RootSettings rootSettings, string collectionName, string collectionId, AdminPanelSettingsStorage storage, bool getScCredential)
        {
            OperationResult operationResult = null;

            switch (storage)
            {
                case AdminPanelSettingsStorage.File:
                    //Get the collection by its name in the `CollectionSettings`.
                    List<CollectionSettings> collectionSettingsList = rootSettings.CollectionSettings;

                    foreach (CollectionSettings collectionSetting in collectionSettingsList)
                    {
                        if (collectionSetting != null)
                        {
                            if (collectionSetting.Id == collectionId)
                            {
                                // The email defaults and credential summary are added only when
                                // the EmailCredentialsFromAdminPanel configuration state is set.
                                if (HasConfigurationState(ConfigurationStateFields.EmailCredentialsFromAdminPanel))
                                {
                                    if (collectionSetting.UserSettings != null)
                                    {
                                        if (collectionSetting.UserSettings.GeneralSettings != null)
                                        {
                                            GeneralSettings generalSetting = collectionSetting.UserSettings.GeneralSettings as GeneralSettings;
                                            if (generalSetting != null)
                                            {
                                                // A collection with no email field list gets the
                                                // five standard fields, with empty values and
                                                // EnableSSL "false"; then
                                                // CommonUtility.CopyEmailSettingsFromConfigFile is
                                                // applied to the settings.
                                                if (generalSetting.ConfigureEmailSettings.ConfigField == null)
                                                {
                                                    List<ConfigField> ConfigField = new List<Web.Common.ConfigField>()
                                            {
                                                new  Web.Common.ConfigField(){ Name = "OutgoingMailServer",Value = ""},
                                                new  Web.Common.ConfigField(){ Name = "OutgoingServer",Value = ""},
                                                new  Web.Common.ConfigField(){ Name = "Username",Value = ""},
                                                new  Web.Common.ConfigField(){ Name = CONST_PASSWORD,Value = ""},
                                                new  Web.Common.ConfigField(){ Name = "EnableSSL",Value = "false"},
                                            };
                                                    generalSetting.ConfigureEmailSettings.ConfigField = ConfigField;
                                                    CommonUtility.CopyEmailSettingsFromConfigFile(generalSetting);
                                                }

                                                // The single & evaluates both operands, so
                                                // HasConfigurationState runs even when
                                                // getScCredential is false; the outcome is the same
                                                // as with &&.
                                                if (HasConfigurationState(ConfigurationStateFields.IsSourceControlCredentialSet) & getScCredential)
                                                {
                                                    // Only the user name and domain reach the returned
                                                    // settings, as one ConfigField with Name set to the
                                                    // user and Value to the domain; the password is
                                                    // never copied. A fresh Feature replaces any stored
                                                    // one and stays without fields when no credentials
                                                    // node exists.
                                                    NetworkCredential networkCredential = this.GetSourceControlCredentials(collectionId);
                                                    generalSetting.SourceControlCredentials = new Feature();
                                                    if (networkCredential != null)
                                                    {
                                                        string userName = networkCredential.UserName;
                                                        string domain = networkCredential.Domain;

                                                        List<ConfigField> ConfigField = new List<Web.Common.ConfigField>()
                                                {
                                                    new  Web.Common.ConfigField(){ Name = userName,Value = domain}
                                                };
                                                        generalSetting.SourceControlCredentials.ConfigField = ConfigField;
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }

                                // Decryption changes only the object from this call's
                                // rootSettings, so the file keeps the encrypted value.
                                DecryptPassWordInGeneralSettings(collectionSetting);
                                operationResult = new OperationResult(OperationStatusTypes.Success, collectionSetting);
                                break;
                            }
                        }
                    }

                    // No collection has this id: the DummyCollection template is cloned, renamed,
                    // saved and returned. If several entries share the template name, the last one
                    // wins, because the loop does not stop at a match.
                    if (operationResult == null)
                    {
                        CollectionSettings dummyCollectionSetting = null;
                        foreach (CollectionSettings collectionSetting in collectionSettingsList)
                        {
                            // The comparison uses CurrentCulture, so the name must match in case.
                            if (string.Compare(collectionSetting.Name, CONST_DUMMY_COLLECTION, StringComparison.CurrentCulture) == 0)
                            {
                                dummyCollectionSetting = (CollectionSettings)collectionSetting.Clone();
                            }
                        }

                        if (dummyCollectionSetting != null)
                        {
                            dummyCollectionSetting.Name = collectionName;
                            dummyCollectionSetting.Id = collectionId;
                            // The clone is written to the file while its password is still
                            // encrypted; decrypting only after the save keeps plain text out of
                            // the file.
                            AddCollectionSettings(rootSettings, dummyCollectionSetting, AdminPanelSettingsStorage.File);
                            DecryptPassWordInGeneralSettings(dummyCollectionSetting);
                            operationResult = new OperationResult(OperationStatusTypes.Success, dummyCollectionSetting);
                        }
                    }
                    break;
                case AdminPanelSettingsStorage.Mongo:
                    break;
                case AdminPanelSettingsStorage.Redis:
                    break;
                default:
                    break;
            }

            if (operationResult == null)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, null);
            }

            return operationResult;
        }

        /// <summary>
        /// Finds the email field named "Password" in any letter case and replaces its encrypted
        /// value with the decrypted one in place; empty values are left as they are. A missing
        /// field or field list throws inside the try, which is logged and leaves the settings
        /// unchanged.
        /// </summary>
        private void DecryptPassWordInGeneralSettings(CollectionSettings collectionSetting)
        {
            DebugLogger.LogStart("AdminPanelRepository", "DecryptPassWordInGeneralSettings");

            try
            {
                if (collectionSetting != null)
                {
                    if (collectionSetting.UserSettings != null)
                    {
                        if (collectionSetting.UserSettings.GeneralSettings != null)
                        {
                            GeneralSettings generalSetting = collectionSetting.UserSettings.GeneralSettings as GeneralSettings;

                            if (generalSetting != null)
                            {
                                ConfigField configField = generalSetting.ConfigureEmailSettings.ConfigField.Find(field => (string.Compare(field.Name.ToLower(), CONST_PASSWORD.ToLower(), StringComparison.CurrentCulture) == 0));

                                string decryptedPassword = "";
                                if (!string.IsNullOrEmpty(configField.Value))
                                {
                                    decryptedPassword = CommonUtility.DecryptString(
                                            configField.Value,
                                            "PASSPHRASE_PLACEHOLDER",
                                            "SALT_PLACEHOLDER",
                                            "MD5",
                                            3,
                                            "IV_PLACEHOLDER16",
                                            256
                                        );

                                    configField.Value = decryptedPassword;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("AdminPanelRepository", "DecryptPassWordInGeneralSettings");
        }

        /// <summary>
        /// Mirrors DecryptPassWordInGeneralSettings: encrypts the email password field in place
        /// before the settings are written, so the value decrypts on the next read. Failures are
        /// handled the same way.
        /// </summary>
        private void EncryptPasswordInGeneralSetting(GeneralSettings generalSettings)
        {
            DebugLogger.LogStart("AdminPanelRepository", "EncryptPasswordInGeneralSetting");
            try
            {
                if (generalSettings != null)
                {
                    ConfigField configField = generalSettings.ConfigureEmailSettings.ConfigField.Find(field => (string.Compare(field.Name.ToLower(), CONST_PASSWORD.ToLower(), StringComparison.CurrentCulture) == 0));
                    string encryptedPassword = "";
                    if (!string.IsNullOrEmpty(configField.Value))
                    {
                        encryptedPassword = CommonUtility.EncryptString(
                                configField.Value,
                                "PASSPHRASE_PLACEHOLDER",
                                "SALT_PLACEHOLDER",
                                "MD5",
                                3,
                                "IV_PLACEHOLDER16",
                                256
                            );

                        configField.Value = encryptedPassword;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("AdminPanelRepository", "EncryptPasswordInGeneralSetting");
        }

        private DateTimePattern GetDateTimePatternsFromJsonFile()
        {
            DebugLogger.LogStart("AdminPanelRepository", "GetDateTimePatternsFromJsonFile");
            // MapPath requires a current HttpContext.
            string path = HttpContext.Current.Server.MapPath(CONST_DATE_TIME_PATTERN_FILE_PATH);
            DateTimePattern dateTimePattern = null;
            try
            {
                if (File.Exists(path))
                {
                    using (StreamReader stream = new StreamReader(path))
                    {
                        // Read and parse errors are logged, and the method then returns null.
                        dateTimePattern = JsonConvert.DeserializeObject<DateTimePattern>(stream.ReadToEnd(), serializerSettings);
                    }
                }
                else
                {
                    return dateTimePattern;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("AdminPanelRepository", "GetDateTimePatternsFromJsonFile");
            return dateTimePattern;
        }

        /// <summary>
        /// Builds a collection from the default structure template, then sets its Name and Id;
        /// returns null when the template file does not exist.
        /// </summary>
        private CollectionSettings GetDefaultCollectionObject(string collectionName, string collectionId)
        {
            string path = HttpContext.Current.Server.MapPath(CONST_COLLECTION_SETTINGS_DEFAULT_JSON_STRUCTURE_FILE_PATH);
            CollectionSettings collectionSettings = null;

            if (!File.Exists(path))
            {
                return collectionSettings;
            }

            using (StreamReader stream = new StreamReader(path))
            {
                //Gets the collection in form of object. from the json file containg collection settings.
                collectionSettings = JsonConvert.DeserializeObject<CollectionSettings>(stream.ReadToEnd(), serializerSettings);
                collectionSettings.Name = collectionName;
                collectionSettings.Id = collectionId;
            }

            return collectionSettings;
        }

        /// <summary>
        /// Appends a collection to rootSettings and, for File storage, rewrites the whole workspace
        /// file from it. rootSettings must be the full set read from that file, because the write
        /// replaces the file's content. Other storages change nothing and give a Failed result.
        /// </summary>
        private OperationResult AddCollectionSettings(RootSettings rootSettings, CollectionSettings defaCollectionSettings, AdminPanelSettingsStorage storage)
        {
            OperationResult operationResult = null;

            string path = string.Format("{0}\\{1}", CommonUtility.WorkspaceFolder, "IG4TFSUserSettingCollection.json");

            switch (storage)
            {
                case AdminPanelSettingsStorage.File:
                    rootSettings.CollectionSettings.Add(defaCollectionSettings);
                    string convertedString = JsonConvert.SerializeObject(rootSettings);

                    File.WriteAllText(path, convertedString);
                    operationResult = new OperationResult(OperationStatusTypes.Success, defaCollectionSettings);
                    // The same JSON goes into Redis under "iG4TFSSettings" only after the file
                    // write returns, so a failing write leaves both the cache and the flag
                    // untouched.
                    RedisHelper.SaveInCache("iG4TFSSettings", convertedString, null);
                    SettingsHelper.IsUserSettingsRootObjectUpdate = true;
                    break;
                case AdminPanelSettingsStorage.Mongo:
                    break;
                case AdminPanelSettingsStorage.Redis:
                    break;
                default:
                    break;
            }

            if (operationResult == null)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, null);
            }

            return operationResult;
        }
        /// <summary>
        /// Collects the account names in the submitted review settings and passes them, with the
        /// cached user list, to MongoSearchHelper.DeleteMrUsers, returning its result. An empty
        /// submitted list returns true without calling it; a null MrUserList throws inside the try
        /// and gives false.
        /// </summary>
        private bool deleteUserIfExist(ReviewManagementSettings settings, List<MrUser> allMrUsers)
        {
            DebugLogger.LogStart("AdminPanelRepository", "deleteUserIfExist");
            bool mrUserDelete = false;
            try
            {
                List<String> newMrList = new List<string>();

                foreach (ConfigField user in settings.MrUserList.ConfigField)
                {
                    newMrList.Add(user.Name);
                }

                if (newMrList.Count > 0)
                {

                    mrUserDelete = MongoSearchHelper.DeleteMrUsers(newMrList, allMrUsers);

                    return mrUserDelete;
                }

                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("AdminPanelRepository", "deleteUserIfExist");
            return mrUserDelete;

        }

        /// <summary>
        /// Merges one settings module, deserialized from moduleJson according to its type, into the
        /// collection with the given id, then rewrites the whole file. Only File storage does
        /// anything; other storages return false. Returns false if the id is not found, and true
        /// once the write completes, even when the type matched none of the branches.
        /// </summary>
        private bool UpdateCollectionSettings(string moduleJson, ModuleType type, RootSettings rootSettings, string collectionName, string collectionId, AdminPanelSettingsStorage storage)
        {
            bool isUpdated = false;
            string serializedJson = "";
            try
            {
                string path = string.Format("{0}\\{1}", CommonUtility.WorkspaceFolder, "IG4TFSUserSettingCollection.json");


                switch (storage)
                {
                    case AdminPanelSettingsStorage.File:
                        foreach (CollectionSettings collSetting in rootSettings.CollectionSettings)
                        {
                            if (collSetting != null)
                            {
                                if (collSetting.Id == collectionId)
                                {

                                    // A collection without UserSettings skips the merge but still
                                    // reaches the rewrite below.
                                    if (collSetting.UserSettings != null)
                                    {
                                        UserSettings userSettings = collSetting.UserSettings;

                                        if (type == ModuleType.GeneralSettings)
                                        {
                                            // Incoming JSON is deserialized without
                                            // serializerSettings, unlike the file reads.
                                            GeneralSettings settings = JsonConvert.DeserializeObject<GeneralSettings>(moduleJson);

                                            // Source-control credentials arrive as URL-encoded
                                            // fields named "id", "pwd" and optionally "domain".
                                            // They are decoded and stored encrypted in the
                                            // credentials tree, never in the settings file.
                                            if (settings.SourceControlCredentials != null)
                                            {
                                                List<Web.Common.ConfigField> sourceControlCredentials = settings.SourceControlCredentials.ConfigField;

                                                if (sourceControlCredentials != null && sourceControlCredentials.Count > 0)
                                                {
                                                    var collUserName = sourceControlCredentials.Find(f => f.Name == "id");
                                                    var collPassword = sourceControlCredentials.Find(f => f.Name == "pwd");
                                                    var domain = sourceControlCredentials.Find(f => f.Name == "domain");

                                                    if (collUserName != null && collPassword != null)
                                                    {
                                                        var username = collUserName.Value != null ? collUserName.Value : string.Empty;
                                                        var password = collPassword.Value != null ? collPassword.Value : string.Empty;
                                                        var domainName = domain != null ? domain.Value : string.Empty;

                                                        if (!string.IsNullOrEmpty(username))
                                                        {
                                                            username = HttpUtility.UrlDecode(username);
                                                        }

                                                        if (!string.IsNullOrEmpty(password))
                                                        {
                                                            password = HttpUtility.UrlDecode(password);
                                                        }
                                                        if (!string.IsNullOrEmpty(domainName))
                                                        {
                                                            domainName = HttpUtility.UrlDecode(domainName);
                                                        }

                                                        // This result is replaced by true once the file
                                                        // write below completes, so the return value
                                                        // normally reflects the file rather than the
                                                        // credential store.
                                                        isUpdated = StoreSourceControlCredentials(collectionId, domainName, username, password);
                                                    }
                                                }

                                                // Cleared so the credentials are not serialized into
                                                // the file; GetCollectionSettings rebuilds a
                                                // user-and-domain summary on read.
                                                settings.SourceControlCredentials = null;


                                            }

                                            //Encrypt Password in General Settings
                                            EncryptPasswordInGeneralSetting(settings);
                                            // The email password was encrypted just above, before
                                            // the settings are attached, so the file holds only
                                            // ciphertext.
                                            userSettings.GeneralSettings = settings;
                                        }
                                        else if (type == ModuleType.BaselineSettings)
                                        {
                                            BaselineSettings settings = JsonConvert.DeserializeObject<BaselineSettings>(moduleJson);
                                            userSettings.BaselineSettings = settings;
                                        }
                                        else if (type == ModuleType.ReviewManagementSettings)
                                        {
                                            DebugLogger.LogDebug("ModuleType.ReviewManagementSettings: moduleJson: " + moduleJson);
                                            ReviewManagementSettings settings = JsonConvert.DeserializeObject<ReviewManagementSettings>(moduleJson);
                                            // The full review-manager list is read from the Redis
                                            // key "mrUsers"; a missing or empty entry leaves an
                                            // empty list for the delete step.
                                            string jsonMrUserList = RedisHelper.LoadFromCache("mrUsers");
                                            DebugLogger.LogDebug("ModuleType.ReviewManagementSettings: jsonMrUserList: " + jsonMrUserList);
                                            List<MrUser> allMrUsers = new List<MrUser>();

                                            if (!string.IsNullOrEmpty(jsonMrUserList))
                                            {
                                                allMrUsers = Newtonsoft.Json.JsonConvert.DeserializeObject<List<MrUser>>(jsonMrUserList);
                                            }
                                            else
                                            {
                                                DebugLogger.LogDebug("ModuleType.ReviewManagementSettings: jsonMrUserList is null or empty.");
                                            }

                                            // A failed delete is only logged; the settings are
                                            // still saved.
                                            if (!deleteUserIfExist(settings, allMrUsers))
                                            {
                                                DebugLogger.LogInfo("Unable to Delete User from Mongo");
                                            }

                                            // The account list is emptied before saving, so the
                                            // file keeps no review managers;
                                            // GetCollectionSettingsByName refills the list from
                                            // Mongo by domain.
                                            if (settings.MrUserList.ConfigField.Count > 0)
                                            {

                                                List<ConfigField> mrUserList = new List<ConfigField>();
                                                settings.MrUserList.ConfigField = mrUserList;
                                            }

                                            userSettings.ReviewManagementSettings = settings;
                                        }
                                        else if (type == ModuleType.SmartDocsSettings)
                                        {
                                            SmartDocsSettings settings = JsonConvert.DeserializeObject<SmartDocsSettings>(moduleJson);
                                            userSettings.SmartDocsSettings = settings;
                                        }
                                        else if (type == ModuleType.VersionPackageSettings)
                                        {
                                            VersionPackageSettings settings = JsonConvert.DeserializeObject<VersionPackageSettings>(moduleJson);
                                            userSettings.VersionPackageSettings = settings;
                                        }
                                    }

                                    // Serialized with default settings, without the converter used
                                    // for reading.
                                    serializedJson = JsonConvert.SerializeObject(rootSettings);
                                    if (string.IsNullOrEmpty(serializedJson))
                                    {
                                        DebugLogger.LogInfo("Json is null or empty.");
                                    }
                                    else
                                    {
                                        // Parsing with System.Text.Json throws on malformed JSON,
                                        // which skips the write, the cache update and the flag;
                                        // the catch then logs the JSON.
                                        System.Text.Json.JsonDocument.Parse(serializedJson);
                                        File.WriteAllText(path, serializedJson);
                                        isUpdated = true;
                                        RedisHelper.SaveInCache("iG4TFSSettings", serializedJson, null);
                                        SettingsHelper.IsUserSettingsRootObjectUpdate = true;
                                    }
                                }

                            }
                        }
                        // The loop continues after a match, so every entry with this id is
                        // updated, and the file is written once per match.
                        break;

                    case AdminPanelSettingsStorage.Mongo:
                        break;
                    case AdminPanelSettingsStorage.Redis:
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Logs the cause and then the serialized JSON, which is still empty if the failure
                // came before serialization.
                DebugLogger.LogError(ex.InnerException != null ? ex.InnerException : ex);
                DebugLogger.LogInfo(serializedJson);
            }

            return isUpdated;
        }

        /// <summary>
        /// Returns null, after logging, when collectionId is not a GUID or the controller throws.
        /// </summary>
        private AuditTrail FetchAuditTrailCore(string collectionId)
        {
            DebugLogger.LogStart("AdminPanelRepository", "FetchAuditTrailCore");

            AuditTrail auditTrail = null;

            try
            {
                AuditTrailController auditTrailController = new AuditTrailController();

                auditTrail = auditTrailController.GetAuditTrailByCollectionId(new Guid(collectionId));
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException != null ? ex.InnerException : ex);
            }

            DebugLogger.LogEnd("AdminPanelRepository", "FetchAuditTrailCore");

            return auditTrail;
        }

        /// <summary>
        /// Parses collectionId as a GUID before calling the controller; a malformed id throws
        /// FormatException, which is logged and gives false.
        /// </summary>
        private bool UpdateAuditTrailCore(string collectionId, List<AuditTrailInfo> auditTrailInfos)
        {
            DebugLogger.LogStart("AdminPanelRepository", "UpdateAuditTrailCore");

            bool isUpdated = false;

            try
            {
                AuditTrailController auditTrailController = new AuditTrailController();
                isUpdated = auditTrailController.AddAuditTrailInfos(new Guid(collectionId), auditTrailInfos);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException != null ? ex.InnerException : ex);
            }

            DebugLogger.LogEnd("AdminPanelRepository", "UpdateAuditTrailCore");

            return isUpdated;
        }

    }
}
