/*
 * Works out a user's license status from three sources: a node-lock license text file in the
 * workspace folder that is mirrored into MongoDB through MongoLicenseController, and two HTTP
 * validation endpoints queried by e-mail. The node-lock path parses the file into blocks of one
 * encrypted key plus user names, stores them once, then decrypts the stored record to derive
 * expiry, permitted users, seat rules and features. Floating node-lock licenses also reserve a
 * seat in a separate floating collection, keyed by user, with an instance count and last access
 * time. A static FileSystemWatcher, set up by InitializeNodeLockFileWatcher, reloads the stored
 * records whenever the file is rewritten and clears the floating seat records. Each status method
 * answers with an OperationResult that carries a LicenseInfo on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using torneTo.Web.Common;
using Newtonsoft.Json;
using Integration.Mongo.License;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// LicenseRepository
    /// </summary>
    public class LicenseRepository
    {        
        public LicenseRepository()
        {
            // Instance methods share this controller for every store read and write; the static
            // watcher methods cannot reach it and build their own controller instead.
            mSourceController = new MongoLicenseController();
        }

        /// <summary>
        /// GetLicenseStatus
        /// </summary>
        /// <param name="userName">userName</param>
        /// <returns>OperationResult.</returns>
        public OperationResult GetLicenseStatus(string userName)
        {
            // Only the node-lock source is consulted here; the two hub-based checks are separate
            // public methods and are not tried as a fallback.
            DebugLogger.LogStart(nameof(LicenseRepository), "GetLicenseStatus()");
            OperationResult OpResult = new OperationResult(OperationStatusTypes.Failed);
            
            OpResult = GetNodeLockLicenseStatus(userName);
            
            DebugLogger.LogEnd(nameof(LicenseRepository), "GetLicenseStatus()");
            return OpResult;
        }

        /// <summary>
        /// GetAzureLicenseStatus
        /// </summary>
        /// <param name="userName">userName</param>
        /// <returns>OperationResult.</returns>
        public OperationResult GetAzureLicenseStatus(string userName)
        {
            DebugLogger.LogStart(nameof(LicenseRepository), nameof(GetAzureLicenseStatus));
            // Stays Failed with no message when the hub returns nothing or a record for a
            // different e-mail, because neither case assigns opResult.
            OperationResult opResult = new OperationResult(OperationStatusTypes.Failed);
            LicenseInfo licenseInfo = new LicenseInfo();

            try
            {
                // Obtain response data from the Saas Azure hub
                dynamic responseData = JsonConvert.DeserializeObject(GetAzureLicenseDetail(userName).Result);

                // Parse the license details if the data is retrieved successfully for the requested user
                if (responseData != null && string.Compare(responseData.Email.ToString(), userName, StringComparison.CurrentCulture) == 0)
                {
                    // A DaysLeft value that cannot be converted to an int throws here, and the
                    // catch returns Failed with the exception message.
                    int daysLeft = Convert.ToInt32(responseData.DaysLeft);
                    string planId = Convert.ToString(responseData.PlanId);
                    // A DaysLeft of -2 from the hub is treated as expired: the license is reported
                    // inactive with DaysLeft rewritten to -1, IsTrialExpired set, and no features
                    // granted.
                    if (daysLeft == -2)
                    {
                        licenseInfo.ProductActivated = false;
                        licenseInfo.DaysLeft = -1;
                        licenseInfo.LicenseType = LicenseType.CLOUD;
                        licenseInfo.ProductDefined = true;
                        licenseInfo.IsTrialExpired = true;
                    }
                    else
                    {
                        // Any other value, including other negatives, counts as active and is
                        // passed through; the plan id is first cut to its product part, e.g.
                        // "basic__monthly" becomes "basic", before the feature lookup.
                        var productId = GetAzureLicenseProductName(planId);
                        licenseInfo.ProductActivated = true;
                        licenseInfo.DaysLeft = daysLeft;
                        licenseInfo.LicenseType = LicenseType.CLOUD;
                        licenseInfo.ProductDefined = true;
                        licenseInfo.AllowedFeatures = GetAzureAllowedFeatures(productId);
                    }
                    // Success is returned for expired and active subscriptions alike, so callers
                    // tell them apart by ProductActivated.
                    opResult = new OperationResult(OperationStatusTypes.Success, licenseInfo);
                }
            }
            catch (Exception ex)
            {
                opResult = new OperationResult(OperationStatusTypes.Failed, ex.Message);
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(nameof(LicenseRepository), nameof(GetAzureLicenseStatus));
            return opResult;
        }

        /// <summary>
        /// GetAzureCopilotStandAloneLicenseStatus
        /// </summary>
        /// <param name="userName">userName</param>
        /// <returns>OperationResult.</returns>
        public OperationResult GetAzureCopilotStandAloneLicenseStatus(string userName)
        {
            DebugLogger.LogStart(nameof(LicenseRepository), nameof(GetAzureCopilotStandAloneLicenseStatus));
            OperationResult opResult = new OperationResult(OperationStatusTypes.Failed);
            LicenseInfo licenseInfo = new LicenseInfo();

            try
            {
                // Obtain response data from the stand-alone subscription hub
                dynamic responseData = JsonConvert.DeserializeObject(GetAzureCopilotStandAloneLicenseDetail(userName).Result);

                // Parse the license details if the data is retrieved successfully for the requested user
                if (responseData != null && string.Compare(responseData.Email.ToString(), userName, StringComparison.CurrentCulture) == 0)
                {
                    int daysLeft = Convert.ToInt32(responseData.DaysLeft);
                    // IsFreeTrial from the hub is copied into IsTrialExpired in both branches
                    // below.
                    bool isFreeTrial = Convert.ToBoolean(responseData.IsFreeTrial);
                    string planId = Convert.ToString(responseData.PlanId);
                    // Same -2 convention as the hub-based check: inactive, DaysLeft -1, and
                    // neither a plan id nor features are set.
                    if (daysLeft == -2)
                    {
                        licenseInfo.ProductActivated = false;
                        licenseInfo.DaysLeft = -1;
                        licenseInfo.LicenseType = LicenseType.CLOUD;
                        licenseInfo.ProductDefined = true;
                        licenseInfo.IsTrialExpired = isFreeTrial;
                    }
                    else
                    {
                        licenseInfo.ProductActivated = true;
                        licenseInfo.DaysLeft = daysLeft;
                        licenseInfo.LicenseType = LicenseType.CLOUD;
                        licenseInfo.ProductDefined = true;
                        // Only PlanId depends on the plan, e.g. "copilotplus_basic" gives
                        // "CPTBASIC"; the profile count of 1 and the two feature ids are the same
                        // for every active stand-alone license.
                        licenseInfo.PlanId = GetCopilotStandAlonePlanId(planId);
                        licenseInfo.ProfileCount = 1;
                        licenseInfo.IsTrialExpired = isFreeTrial;
                        licenseInfo.AllowedFeatures = new List<string> { CONST_COPILOT4DEVOPS, CONST_COPILOT4DEVOPS_PLUS };
                    }
                    opResult = new OperationResult(OperationStatusTypes.Success, licenseInfo);
                }
            }
            catch (Exception ex)
            {
                opResult = new OperationResult(OperationStatusTypes.Failed, ex.Message);
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(nameof(LicenseRepository), nameof(GetAzureCopilotStandAloneLicenseStatus));
            return opResult;
        }

        /// <summary>
        /// Initilizes the node lock license file changed event.
        /// </summary>
        public static bool InitializeNodeLockFileWatcher()
        {
            DebugLogger.LogStart(nameof(LicenseRepository), "InitializeNLFileWatcher()");
            bool isSecceeded = false;
            try
            {
                // The license file lives in the same folder that is watched, so the watcher also
                // sees other text files there and the handler filters by name.
                string licensePath = CommonUtility.WorkspaceFolder;

                //// Read model for the first time - StartUp
                if (System.IO.File.Exists(System.IO.Path.Combine(licensePath, CONST_NODE_LOCK_LICENSE_FILE_NAME)))
                {
                    // Rebuilds the stored copy from the file before events are enabled; a failed
                    // rebuild is only logged and the watcher is still created, so true can be
                    // returned after a failed refresh.
                    OperationResult opResult = UpdateNodeLockLicenseAtStartUp();
                    if (opResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        DebugLogger.LogError(opResult.Message);
                    }

                    // Kept in the static field that UnRegisteredFileWatcherEvents reads; LastWrite
                    // with the *.txt filter means content writes to any text file in the folder
                    // raise Changed.
                    mNodeLockLicenseFile_Watcher = new System.IO.FileSystemWatcher();
                    mNodeLockLicenseFile_Watcher.Path = licensePath;
                    mNodeLockLicenseFile_Watcher.NotifyFilter = System.IO.NotifyFilters.LastWrite;
                    mNodeLockLicenseFile_Watcher.Filter = "*.txt";
                    mNodeLockLicenseFile_Watcher.EnableRaisingEvents = true;
                    mNodeLockLicenseFile_Watcher.Changed += new System.IO.FileSystemEventHandler(NodeLockLicenseFile_Watcher_Changed);
                    // True only means the file existed and the watcher was wired up without an
                    // exception.
                    isSecceeded = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as an invalid folder path for the watcher, is logged and
                // false is returned.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(nameof(LicenseRepository), "InitializeNLFileWatcher()");
            return isSecceeded;
        }

        /// <summary>
        /// Uns the registered file watcher events.
        /// </summary>
        public static void UnRegisteredFileWatcherEvents()
        {
            DebugLogger.LogStart(nameof(LicenseRepository), "UnRegisteredFileWatcherEvents()");
            try
            {
                // Null when InitializeNodeLockFileWatcher never ran or found no license file.
                if (mNodeLockLicenseFile_Watcher != null)
                {
                    // Removing a newly built delegate works because delegates to the same static
                    // method compare equal; only the handler is detached, while the watcher stays
                    // enabled and stays in the field.
                    mNodeLockLicenseFile_Watcher.Changed -= new System.IO.FileSystemEventHandler(NodeLockLicenseFile_Watcher_Changed);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(nameof(LicenseRepository), "UnRegisteredFileWatcherEvents()");
        }

        /// <summary>
        /// Unregister the floating user.
        /// </summary>
        public bool UnRegisterFloatingLicense(LicenseType licenseType, string userName)
        {
            DebugLogger.LogStart(nameof(LicenseRepository), "UnRegisterFloatingLicense()");
            OperationResult opResult;
            // Starts true, so any license type other than NODELOCK_FLOATING returns true without
            // touching the store.
            bool isSecceeded = true;
            try
            {
                if (licenseType == LicenseType.NODELOCK_FLOATING)
                {
                    // Asks the controller to check the user out of the floating list; a
                    // non-success result is logged and reported as false.
                    opResult = mSourceController.CheckOutNodeLockFloatingUser(userName);
                    if (opResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        DebugLogger.LogError(opResult.Message);
                        isSecceeded = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is logged but isSecceeded keeps its current value, which is still
                // true unless the controller already reported a failure.
                DebugLogger.LogError(ex.Message);
            }
            DebugLogger.LogEnd(nameof(LicenseRepository), "UnRegisterFloatingLicense()");
            return isSecceeded;
        }

        /// <summary>
        /// Updates the last access date time.
        /// </summary>
        /// <returns></returns>
        public bool UpdateNLFloatingAccessTime(string userName)
        {
            DebugLogger.LogStart(nameof(LicenseRepository), "UpdateNLFloatingAccessTime()");
            // Goes through the Update branch with an empty key and an instance count of 0,
            // stamping LastAccessDateTime with the current UTC time.
            bool isSecceeded = AddUpdateNLFloatingList(userName, string.Empty, NodeLockFloatingOperation.Update, 0);
            DebugLogger.LogEnd(nameof(LicenseRepository), "UpdateNLFloatingAccessTime()");
            return isSecceeded;
        }

        /// <summary>
        /// Removes the users from nl floating list.
        /// </summary>
        /// <param name="timeOut">Time out period. This will be configured floating key.</param>
        public OperationResult RemoveUsersFromNLFloatingList(string timeOut)
        {
            DebugLogger.LogStart(nameof(LicenseRepository), "RemoveUsersFromNLFloatingList()");
            // timeOut is handed to the controller unparsed; on success the controller's Tag is
            // read as the list of user names whose seats were released.
            OperationResult opResult = mSourceController.RemoveUsersFromNLFloatingList(timeOut);
            if (opResult.OperationStatus == OperationStatusTypes.Success)
            {
                // A successful result whose Tag is not a List<string> makes the as-cast null and
                // the foreach throw, and this method has no catch.
                foreach (string str in opResult.Tag as List<string>)
                {
                    DebugLogger.LogInfo("RemoveUsersFromNLFloatingList: seat release for user: " + str);
                }
            }
            DebugLogger.LogEnd(nameof(LicenseRepository), "RemoveUsersFromNLFloatingList()");
            return opResult;
        }

        /// <summary>
        /// Get firmation from Mongo DB
        /// </summary>
        public OperationResult GetNodeLockFloatingUsersList()
        {
            DebugLogger.LogStart(nameof(LicenseRepository), "GetNodeLockFloatingUsersList");
            OperationResult opResult = new OperationResult(OperationStatusTypes.Failed);
            
            // The controller's result is returned unchanged, replacing the Failed result created
            // above.
            opResult = mSourceController.GetNodeLockFloatingUsersList();
            
            DebugLogger.LogEnd(nameof(LicenseRepository), "GetNodeLockFloatingUsersList");
            return opResult;
        }
        #region Private Methods

        private OperationResult GetNodeLockLicenseStatus(string userName)
        {
            DebugLogger.LogStart(nameof(LicenseRepository), "GetLicenseStatus::GetNodeLockLicenseStatus()");
            // Missing and zero-length files both return this result before the store is queried.
            OperationResult opResult = new OperationResult(OperationStatusTypes.Failed, CONST_NODE_LOCK_LICENSE_FILE_NOT_FOUND);
            NodeLockLicenseFileCollection nodeLockLicenseFileCollection = new NodeLockLicenseFileCollection();
            LicenseInfo licenseInfo = new LicenseInfo();
            // Same path ReadModelFromFile reads, so these checks match what it will load.
            string nodeLockLicenseFileName = CommonUtility.WorkspaceFolder + "\\" + CONST_NODE_LOCK_LICENSE_FILE_NAME;
            if (!System.IO.File.Exists(nodeLockLicenseFileName))
            {
                return opResult;
            }
            else if (new System.IO.FileInfo(nodeLockLicenseFileName).Length == 0)
            {
                return opResult;
            }
            
            //// Read license from file collection model
            if (!mSourceController.IsLicenseModelExist(LicenseType.NODELOCK, NodeLockLicenseFile.COLLECTION_NAME))
            {
                // Comes back empty when the file holds no separator line, since blocks are added
                // only at a separator.
                nodeLockLicenseFileCollection = ReadModelFromFile();
                if (nodeLockLicenseFileCollection == null || nodeLockLicenseFileCollection.Count == 0)
                {
                    opResult = new OperationResult(OperationStatusTypes.Failed, CONST_NODE_LOCK_LICENSE_FILE_NOT_FOUND);
                    DebugLogger.LogEnd(nameof(LicenseRepository), "GetLicenseStatus::GetNodeLockLicenseStatus()");
                    return opResult;
                }

                // Success is only logged; a failure replaces the controller's message with the
                // fixed save-failure text.
                opResult = mSourceController.AddLicenseInfo(LicenseType.NODELOCK, nodeLockLicenseFileCollection, NodeLockLicenseFile.COLLECTION_NAME);
                if (opResult.OperationStatus == OperationStatusTypes.Success)
                {
                    DebugLogger.LogInfo("License model has been successfully save into MongoDB.");
                }
                else
                {
                    opResult = new OperationResult(OperationStatusTypes.Failed, CONST_NODE_LOCK_LICENSE_MONGO_SAVE_FAILURE);
                    DebugLogger.LogEnd(nameof(LicenseRepository), "GetLicenseStatus::GetNodeLockLicenseStatus()");
                    return opResult;
                }
            }

            //// Check Validation
            try
            {
                // When the lookup fails there is no else branch, so the controller's own failed
                // result and message reach the caller.
                opResult = mSourceController.GetLicenseInfo(LicenseType.NODELOCK, userName, string.Empty);
                if (opResult.OperationStatus == OperationStatusTypes.Success)
                {
                    NodeLockLicenseInfo nodeLockLicenseInfo = new NodeLockLicenseInfo();
                    NodeLockLicenseFile nodeLockLicenseFile = new NodeLockLicenseFile();
                    // A Tag of any other type also becomes null through the as-cast and gives the
                    // file-not-found failure below.
                    nodeLockLicenseFile = opResult.Tag as NodeLockLicenseFile;
                    if (nodeLockLicenseFile == null)
                    {
                        opResult = new OperationResult(OperationStatusTypes.Failed, CONST_NODE_LOCK_LICENSE_FILE_NOT_FOUND);
                        DebugLogger.LogEnd(nameof(LicenseRepository), "GetLicenseStatus::GetNodeLockLicenseStatus()");
                        return opResult;
                    }

                    // The three version constants are joined as digits, so 1, 0 and 0 become "100"
                    // and the key argument is the short 100; a joined value above 32767 would make
                    // Convert.ToInt16 throw.
                    string masterKey = string.Format("{0}{1}{2}", CONST_PRODUCT_MAJOR_VERSION.ToString(), CONST_PRODUCT_MINOR_VERSION.ToString(), CONST_PRODUCT_BUILD_VERSION.ToString());
                    // The decrypted text is read as six semicolon-separated fields in order:
                    // organization, motherboard id, profile count, expiry, comma-separated
                    // features and license type; fewer than six fields throw
                    // IndexOutOfRangeException and the catch returns Failed with its message.
                    string[] userLicenseInfo = Torrarix.LM.Encryption.DecryptIt(nodeLockLicenseFile.EncryptedKey, CONST_PRODUCT_ID, Convert.ToInt16(masterKey)).Split(';');
                    nodeLockLicenseInfo.OrganizationName = userLicenseInfo[0];
                    nodeLockLicenseInfo.MotherBoardId = userLicenseInfo[1];
                    // A count that is not a number or exceeds 32767 throws here and ends in the
                    // catch.
                    nodeLockLicenseInfo.ProfileCount = (int)Convert.ToInt16(userLicenseInfo[2]);
                    nodeLockLicenseInfo.ExpiryDate = userLicenseInfo[3];
                    nodeLockLicenseInfo.EntitledFeatures = userLicenseInfo[4];
                    nodeLockLicenseInfo.NodeLockLicenseType = userLicenseInfo[5];
                    // Type names are compared case-sensitively; a value other than UserBased or
                    // Floating leaves UserList as NodeLockLicenseInfo initialises it, which fails
                    // the user check below when that is null.
                    if (string.Compare(nodeLockLicenseInfo.NodeLockLicenseType, "UserBased", StringComparison.CurrentCulture) == 0)
                    {
                        // Only the first ProfileCount names count for user-based licenses: with a
                        // count of 3 and five listed names, the fourth and fifth users are
                        // refused.
                        nodeLockLicenseInfo.UserList = nodeLockLicenseFile.UserList.Take(nodeLockLicenseInfo.ProfileCount).ToList();
                    }
                    else if (string.Compare(nodeLockLicenseInfo.NodeLockLicenseType, "Floating", StringComparison.CurrentCulture) == 0)
                    {
                        // Floating licenses accept every listed name here; the seat limit is
                        // applied later by AddUserIntoNodeLockFloatingList.
                        nodeLockLicenseInfo.UserList = nodeLockLicenseFile.UserList;
                    }

                    // List.Contains uses ordinal, case-sensitive equality, so userName must equal
                    // a stored entry exactly.
                    if (nodeLockLicenseInfo.UserList != null && nodeLockLicenseInfo.UserList.Contains(userName))
                    {
                        DebugLogger.LogDebug("LicenseRepository.GetLicenseStatus::isNodeLockLicenseInfo.True");
                        if (string.Compare(nodeLockLicenseInfo.ExpiryDate, "Perpetual", StringComparison.CurrentCulture) == 0)
                        {
                            licenseInfo.DaysLeft = -1; // -1 represents Perpetual
                        }
                        else 
                        {
                            // Expiry text other than Perpetual is parsed with en-US rules, month
                            // before day, whatever the server culture; text that cannot be parsed
                            // throws into the catch.
                            var enUsCulture = new System.Globalization.CultureInfo("en-US");
                            DateTime expiryDateTime = Convert.ToDateTime(nodeLockLicenseInfo.ExpiryDate, enUsCulture).ToUniversalTime();
                            // TimeSpan.Days truncates toward zero, so an expiry 30 hours ahead
                            // gives 1 and one 5 hours past gives 0; only a full day past expiry
                            // yields a negative value, which is mapped to -2.
                            licenseInfo.DaysLeft = (expiryDateTime - DateTime.UtcNow).Days < 0 ? -2 : (expiryDateTime - DateTime.UtcNow).Days;
                        }

                        if (licenseInfo.DaysLeft == -2) // -2 represents product is not activated
                        {
                            // An expired node-lock license reports LicenseType NONE, unlike the
                            // cloud checks, which keep CLOUD on expiry.
                            licenseInfo.ProductActivated = false;
                            licenseInfo.DaysLeft = -2;
                            licenseInfo.LicenseType = LicenseType.NONE;
                            licenseInfo.ProductDefined = true;
                            licenseInfo.IsTrialExpired = true;
                        }
                        else
                        {
                            licenseInfo.ProductActivated = true;
                            bool isChecked = false;
                            // Starts as user-based and is switched to floating below; a user-based
                            // license is activated without any seat bookkeeping.
                            licenseInfo.LicenseType = LicenseType.NODELOCK_USERBASED;
                            licenseInfo.ProductDefined = Convert.ToBoolean(true);
                            if (string.Compare(nodeLockLicenseInfo.NodeLockLicenseType, "Floating", StringComparison.CurrentCulture) == 0)
                            {
                                licenseInfo.LicenseType = LicenseType.NODELOCK_FLOATING;                                
                                // A profile count of 0 skips the seat request, leaving isChecked
                                // false, so the license reports every seat as taken.
                                if (nodeLockLicenseInfo.ProfileCount > 0)
                                {
                                    isChecked = AddUserIntoNodeLockFloatingList(userName, nodeLockLicenseInfo, nodeLockLicenseFile.EncryptedKey);
                                }

                                // A full pool and a store error during reservation are reported
                                // the same way: Success overall but with ProductActivated false
                                // and IsAllFloatingSeatReserved set.
                                if (!isChecked)
                                {
                                    licenseInfo.LicenseActivationFailedMessage = CONST_FLOATING_CHECKIN_FAILED;
                                    licenseInfo.IsAllFloatingSeatReserved = true;
                                    licenseInfo.ProductActivated = false;
                                }
                            }

                            if (licenseInfo.ProductActivated)
                            {
                                // Features are resolved only for an activated license; the mapping
                                // file path comes from HttpContext.Current, so outside a web
                                // request the null reference lands in the catch.
                                string[] entitledFeatures = nodeLockLicenseInfo.EntitledFeatures.Split(',');
                                List<string> allowedFeatures = new List<string>();
                                if (entitledFeatures.Length > 0)
                                {
                                    ProductFeaturesMappingReader mapReaderObj = new ProductFeaturesMappingReader(System.Web.HttpContext.Current.Server.MapPath(CONST_MAPPING_FILE_REL_PATH));
                                    allowedFeatures.AddRange(mapReaderObj.GetAllowedFeatures(false, entitledFeatures.ToList()));
                                }
                                licenseInfo.AllowedFeatures = allowedFeatures;
                            }
                        }

                        // Success is also returned for expired and seat-refused licenses, so
                        // callers must read ProductActivated.
                        opResult = new OperationResult(OperationStatusTypes.Success, licenseInfo);
                    }
                    else
                    {
                        // A user absent from the permitted list gets a Failed result with no
                        // message.
                        opResult = new OperationResult(OperationStatusTypes.Failed);
                    }
                }
            }
            catch (Exception ex)
            {
                // Decryption, parsing and mapping errors all end here with the exception message
                // as the result.
                opResult = new OperationResult(OperationStatusTypes.Failed, ex.Message);
                DebugLogger.LogError(ex);
            }
           
            DebugLogger.LogEnd(nameof(LicenseRepository), "GetLicenseStatus::GetNodeLockLicenseStatus()");
            return opResult;
        }

        private string GetAzureLicenseProductName(string planId)
        {
            DebugLogger.LogStart(nameof(LicenseRepository),nameof(GetAzureLicenseProductName));
            
            string productId = string.Empty;

            try
            {
                // Takes the text before the first double underscore, e.g. "basic__monthly" gives
                // "basic"; a plan starting with "__" gives an empty product id, and a null plan
                // goes through the else branch and is returned as null.
                if (!string.IsNullOrEmpty(planId) && planId.Contains("__"))
                {
                    var indexOfSpecialChar = planId.IndexOf("__");
                    if (indexOfSpecialChar > 0)
                    {
                        productId = planId.Substring(0, indexOfSpecialChar);
                    }
                }
                else
                {
                    // Keep the product name as it is. Example: copilotplusadvanced
                    productId = planId;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(nameof(LicenseRepository), nameof(GetAzureLicenseProductName));

            return productId;
        }

        /// <summary>
        /// Updates the license detils when application starts-up.
        /// </summary>
        private static OperationResult UpdateNodeLockLicenseAtStartUp()
        {
            DebugLogger.LogStart(nameof(LicenseRepository), "UpdateNodeLockLicenseAtStartUp()");
            // If an exception is thrown before opResult is reassigned, this save-failure result is
            // what the caller receives.
            OperationResult opResult = new OperationResult(OperationStatusTypes.Failed, CONST_NODE_LOCK_LICENSE_MONGO_SAVE_FAILURE);
            NodeLockLicenseFileCollection nodeLockLicenseFileCollection = new NodeLockLicenseFileCollection();
            // Static, so it builds its own controller rather than using the instance field.
            MongoLicenseController LicenseController = new MongoLicenseController();
            try
            {
                //// Drop all license related model
                if (LicenseController.IsLicenseModelExist(LicenseType.NODELOCK, NodeLockLicenseFile.COLLECTION_NAME))
                {
                    OperationResult removeOpResult = new OperationResult(OperationStatusTypes.Failed);
                    // A failed removal returns its message at once, before the file is read.
                    removeOpResult = LicenseController.RemoveLicenseInfo(LicenseType.NODELOCK, string.Empty);
                    if (removeOpResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        opResult = new OperationResult(OperationStatusTypes.Failed, removeOpResult.Message);
                        DebugLogger.LogError(removeOpResult.Message);
                        DebugLogger.LogEnd(nameof(LicenseRepository), "UpdateNodeLockLicenseAtStartUp()");
                        return opResult;
                    }
                }

                //// Read New Model
                nodeLockLicenseFileCollection = ReadModelFromFile();

                // An empty or unparseable file ends here even though the removal above has already
                // run.
                if (nodeLockLicenseFileCollection == null || nodeLockLicenseFileCollection.Count == 0)
                {
                    opResult = new OperationResult(OperationStatusTypes.Failed, CONST_NODE_LOCK_LICENSE_FILE_NOT_FOUND);
                    DebugLogger.LogEnd(nameof(LicenseRepository), "UpdateNodeLockLicenseAtStartUp()");
                    return opResult;
                }

                // A failed add does not return early: the floating step below still runs, and the
                // add's failed result is returned unless that step fails too.
                opResult = LicenseController.AddLicenseInfo(LicenseType.NODELOCK, nodeLockLicenseFileCollection, NodeLockLicenseFile.COLLECTION_NAME);
                if (opResult.OperationStatus == OperationStatusTypes.Success)
                {
                    DebugLogger.LogInfo("License model has been successfully updated into MongoDB.");
                }

                // The floating collection is handed to RemoveLicenseInfo after every reload, so
                // seat records are not carried over from the previous file.
                if (LicenseController.IsLicenseModelExist(LicenseType.NODELOCK, NodeLockFloatingInfo.COLLECTION_NAME))
                {
                    OperationResult removeOpResult = new OperationResult(OperationStatusTypes.Failed);
                    removeOpResult = LicenseController.RemoveLicenseInfo(LicenseType.NODELOCK_FLOATING, string.Empty);
                    if (removeOpResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        opResult = new OperationResult(OperationStatusTypes.Failed, removeOpResult.Message);
                        DebugLogger.LogError(removeOpResult.Message);
                        DebugLogger.LogEnd(nameof(LicenseRepository), "UpdateNodeLockLicenseAtStartUp()");
                        return opResult;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and the last result assigned before it is returned.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(nameof(LicenseRepository), "UpdateNodeLockLicenseAtStartUp");
            return opResult;
        }

        /// <summary>
        /// Reads the node lock license file.
        /// </summary>
        private static NodeLockLicenseFileCollection ReadModelFromFile()
        {
            // Returned empty, never null, when the file is missing, empty or unreadable; after an
            // exception, blocks already parsed stay in the collection.
            NodeLockLicenseFileCollection nodeLockLicenseFileCollection = new NodeLockLicenseFileCollection();
            try
            {
                DebugLogger.LogStart(nameof(LicenseRepository), "ReadModelFromFile()");
                string nodeLockLicenseFileName = CommonUtility.WorkspaceFolder + "\\" + CONST_NODE_LOCK_LICENSE_FILE_NAME;
                if (!System.IO.File.Exists(nodeLockLicenseFileName))
                {
                    DebugLogger.LogEnd(nameof(LicenseRepository), "ReadModelFromFile()");
                    return nodeLockLicenseFileCollection;
                }
                else if (new System.IO.FileInfo(nodeLockLicenseFileName).Length == 0)
                {
                    DebugLogger.LogEnd(nameof(LicenseRepository), "ReadModelFromFile()");
                    return nodeLockLicenseFileCollection;
                }

                DebugLogger.LogInfo("NodeLock License File has been found.");
                // The file is read as a run of blocks: the first non-empty line is the encrypted
                // key, following non-empty lines are user names, and a line equal to the separator
                // closes the block.
                string[] nodeLockLicenseFileContents = System.IO.File.ReadAllLines(nodeLockLicenseFileName);
                string licenseKey = string.Empty;
                List<string> nodeLockLicenseFileLists = new List<string>();
                NodeLockLicenseFile nodeLockLicenseFile = new NodeLockLicenseFile();
                // sequenceId numbers blocks from 1 in file order; userSequenceCount numbers users
                // within one block and restarts at 1 for each block.
                int sequenceId = 1;
                int userSequenceCount = 1;
                foreach (string content in nodeLockLicenseFileContents)
                {
                    // Blank lines are skipped anywhere, including between the key and the users.
                    if (!string.IsNullOrEmpty(content))
                    {
                        // Lines are compared whole, so a separator with extra spaces does not
                        // match and is read as a key or user line.
                        if (string.Compare(CONST_NODE_LOCK_LICENSE_FILE_SEPERATOR, content, StringComparison.CurrentCulture) == 0)
                        {
                            nodeLockLicenseFile.UniqueId = Guid.NewGuid();
                            nodeLockLicenseFile.SequenceId = sequenceId;
                            nodeLockLicenseFile.EncryptedKey = licenseKey;
                            nodeLockLicenseFile.UserList = nodeLockLicenseFileLists;
                            // Only a separator adds a block, so lines after the last separator
                            // never reach the collection, and a separator with no key before it
                            // adds a block with an empty key.
                            nodeLockLicenseFileCollection.Add(nodeLockLicenseFile);
                            userSequenceCount = 1;
                            licenseKey = string.Empty;
                            nodeLockLicenseFileLists = new List<string>();
                            nodeLockLicenseFile = new NodeLockLicenseFile();
                            sequenceId = sequenceId + 1;
                            continue;
                        }
                        else if (string.IsNullOrEmpty(licenseKey))
                        {
                            // The first non-empty line after a separator, or at the start of the
                            // file, becomes the key.
                            licenseKey = content;
                            continue;
                        }
                        else
                        {
                            // Users are stored lowercased with a running prefix, e.g. "UserA" then
                            // "UserB" become "1:usera" and "2:userb".
                            nodeLockLicenseFileLists.Add(userSequenceCount.ToString() + ":" + content.ToLower());
                            userSequenceCount = userSequenceCount + 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(nameof(LicenseRepository), "ReadModelFromFile()");
            return nodeLockLicenseFileCollection;
        }

        /// <summary>
        /// Add User into the NodeLockFloating list
        /// </summary>
        private bool AddUserIntoNodeLockFloatingList(string userName, NodeLockLicenseInfo nodeLockLicenseInfo, string encryptedKey)
        {
            DebugLogger.LogStart(nameof(LicenseRepository), "AddUserIntoNodeLockFloatingList()");
            NodeLockFloatingInfoCollection nodeLockFloatingInfoCollection = new NodeLockFloatingInfoCollection();
            OperationResult opResult;
            bool isSecceeded = false;
            try
            {
                // The first floating user creates the collection with one instance and no
                // seat-count check.
                if (!mSourceController.IsLicenseModelExist(LicenseType.NODELOCK, NodeLockFloatingInfo.COLLECTION_NAME))
                {
                    DebugLogger.LogInfo("Collection NodeLockFloatingInfo is not found.");
                    isSecceeded = AddUpdateNLFloatingList(userName, encryptedKey, NodeLockFloatingOperation.Add, 1);
                    DebugLogger.LogEnd(nameof(LicenseRepository), "AddUserIntoNodeLockFloatingList()");
                    return isSecceeded;
                }

                // If the lookup fails, the collection stays the empty one created above, so the
                // seat check below sees zero used seats.
                opResult = mSourceController.GetLicenseInfo(LicenseType.NODELOCK_FLOATING, userName, encryptedKey);
                if (opResult.OperationStatus == OperationStatusTypes.Success)
                {
                    DebugLogger.LogInfo("User found in NodeLockFloating in List.");
                    // Stored names are lowercased on add and compared case-sensitively here, so a
                    // returning user is recognised only when userName arrives lowercase; a Tag of
                    // another type becomes null and the foreach throws into the catch.
                    nodeLockFloatingInfoCollection = opResult.Tag as NodeLockFloatingInfoCollection;
                    foreach (NodeLockFloatingInfo nodeLockFloatingInfo in nodeLockFloatingInfoCollection)
                    {
                        if (string.Compare(nodeLockFloatingInfo.UserName, userName, StringComparison.CurrentCulture) == 0)
                        {
                            // A returning user keeps the seat and its instance count goes up by
                            // one, with no seat limit applied.
                            isSecceeded = AddUpdateNLFloatingList(userName, encryptedKey, NodeLockFloatingOperation.Update, nodeLockFloatingInfo.UserInstances + 1);
                            DebugLogger.LogEnd(nameof(LicenseRepository), "AddUserIntoNodeLockFloatingList()");
                            return isSecceeded;
                        }
                    }
                }

                // Compares the records returned by the lookup with ProfileCount: with 5 profiles
                // and 5 records a new user is refused, with 4 the user is added at one instance.
                if (nodeLockFloatingInfoCollection.Count < nodeLockLicenseInfo.ProfileCount)
                {
                    DebugLogger.LogInfo(string.Format("New User found for NodeLockFloating List. UserName: {0} ", userName));
                    isSecceeded = AddUpdateNLFloatingList(userName, encryptedKey, NodeLockFloatingOperation.Add, 1);
                }
                else
                {
                    // A refusal is only logged; false goes back to GetNodeLockLicenseStatus, which
                    // marks all seats as reserved.
                    DebugLogger.LogInfo(string.Format("All floating seats are reserved. User: {0} is trying to acquire seat.", userName));
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(nameof(LicenseRepository), "AddUserIntoNodeLockFloatingList()");
            return isSecceeded;
        }

        /// <summary>
        /// Nodes the lock license file watcher changed.
        /// </summary>
        private static void NodeLockLicenseFile_Watcher_Changed(object sender, System.IO.FileSystemEventArgs e)
        {
            DebugLogger.LogStart(nameof(LicenseRepository), "NodeLockLicenseFile_Watcher_Changed()");

            // Events are paused while reloading so that writes during the reload and the
            // one-second wait do not start another reload; the finally turns them back on, also
            // after the early returns below.
            System.IO.FileSystemWatcher watcher = sender as System.IO.FileSystemWatcher;
            if (watcher != null)
            {
                watcher.EnableRaisingEvents = false;
            }

            try
            {
                string nodeLockLicenseFilePath = e.FullPath;
                if (string.IsNullOrEmpty(nodeLockLicenseFilePath))
                {
                    return;
                }

                // delay some time to make sure the file is sigally used to write the new data
                System.Threading.Thread.Sleep(1000);

                // Every text-file change in the folder raises this event, and only paths
                // containing the license file name lead to a reload.
                if (!nodeLockLicenseFilePath.Contains(CONST_NODE_LOCK_LICENSE_FILE_NAME))
                {
                    return;
                }

                OperationResult opResult;
                // Reuses the startup routine, so each edit replaces the stored node-lock records
                // and clears the floating seat records.
                opResult = UpdateNodeLockLicenseAtStartUp();
                if (opResult.OperationStatus != OperationStatusTypes.Success)
                {
                    DebugLogger.LogError(opResult.Message);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            finally
            {
                if (watcher != null)
                {
                    watcher.EnableRaisingEvents = true;
                }
            }
            DebugLogger.LogEnd(nameof(LicenseRepository), "NodeLockLicenseFile_Watcher_Changed()");
        }

        private bool AddUpdateNLFloatingList(string userName, string encryptedKey, NodeLockFloatingOperation operationType, int userInstance)
        {
            DebugLogger.LogStart(nameof(LicenseRepository), "AddUpdateNLFloatingList()");
            NodeLockFloatingInfoCollection nodeLockFloatingInfoCollection = new NodeLockFloatingInfoCollection();
            // Starts true, so any operation value other than Add or Update falls through the
            // switch and reports success without touching the store.
            bool isSecceeded = true;
            OperationResult opResult;
            DebugLogger.LogInfo(string.Format("userName: {0} operationType: {1}", userName, operationType));
            switch (operationType)
            {
                case NodeLockFloatingOperation.Add:
                    // A new seat record gets a fresh id, the lowercased name, the license's
                    // encrypted key, the given instance count and the current UTC time.
                    NodeLockFloatingInfo nodeLockFloatingInfo = new NodeLockFloatingInfo { UniqueId = Guid.NewGuid(), UserName = userName.ToLower(), EncryptedKey = encryptedKey, UserInstances = userInstance, LastAccessDateTime = DateTime.UtcNow };
                    nodeLockFloatingInfoCollection.Add(nodeLockFloatingInfo);
                    opResult = mSourceController.AddLicenseInfo(LicenseType.NODELOCK, nodeLockFloatingInfoCollection, NodeLockFloatingInfo.COLLECTION_NAME);
                    if (opResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        isSecceeded = false;
                    }
                    break;
                case NodeLockFloatingOperation.Update:
                    // The update record carries only the name, instance count and time; which
                    // stored record it changes is decided by UpdateNLFloatingLicenseInfo.
                    NodeLockFloatingInfo updatedNodeLockFloatingInfo = new NodeLockFloatingInfo { UserName = userName.ToLower(), UserInstances = userInstance, LastAccessDateTime = DateTime.UtcNow };
                    opResult = mSourceController.UpdateNLFloatingLicenseInfo(LicenseType.NODELOCK_FLOATING, updatedNodeLockFloatingInfo, NodeLockFloatingInfo.COLLECTION_NAME);
                    if (opResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        isSecceeded = false;
                    }
                    break;
            }
            DebugLogger.LogEnd(nameof(LicenseRepository), "AddUpdateNLFloatingList()");
            return isSecceeded;
        }

        /// <summary>
        /// This method collects the license details from the the Saas Azure hub
        /// </summary>
        /// <param name="userName"></param>
        /// <returns>Task<string></returns>
        private async Task<string> GetAzureLicenseDetail(string userName)
        {
            DebugLogger.LogStart(nameof(LicenseRepository), nameof(GetAzureLicenseDetail));
            
            string responseData = string.Empty;

            try
            {
                string sendRequestUrl = CONST_AZURE_LICENSE_VALIDATION_URL + userName;
                // A new client is built per call with a one-minute timeout, and GetAsync is waited
                // on synchronously through Result.
                HttpClient client = new HttpClient();
                //// 1 minute
                client.Timeout = new TimeSpan(0, 1, 0);
                DebugLogger.LogInfo(string.Format("Sending validation request to the URL: {0}", sendRequestUrl));
                HttpResponseMessage response = client.GetAsync(sendRequestUrl).Result;
                // A non-success status throws here and, like any other error, is logged and turned
                // into an empty return value.
                response.EnsureSuccessStatusCode();
                responseData = await response.Content.ReadAsStringAsync();
                if (!string.IsNullOrEmpty(responseData))
                {
                    DebugLogger.LogInfo(string.Format("Recieved Response: {0}", (responseData)));
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            DebugLogger.LogEnd(nameof(LicenseRepository), nameof(GetAzureLicenseDetail));
            return responseData;
        }

        /// <summary>
        /// This method collects the stand-alone license details from the subscription hub
        /// </summary>
        /// <param name="userName"></param>
        /// <returns>Task<string></returns>
        private async Task<string> GetAzureCopilotStandAloneLicenseDetail(string userName)
        {
            DebugLogger.LogStart(nameof(LicenseRepository), nameof(GetAzureCopilotStandAloneLicenseDetail));

            string responseData = string.Empty;

            try
            {
                // Same request shape and error handling as GetAzureLicenseDetail, against the
                // stand-alone endpoint.
                string sendRequestUrl = CONST_AZURE_COPILOT_STANDALONE_LICENSE_VALIDATION_URL + userName;
                HttpClient client = new HttpClient();
                //// 1 minute
                client.Timeout = new TimeSpan(0, 1, 0);
                DebugLogger.LogInfo(string.Format("Sending validation request to the URL: {0}", sendRequestUrl));
                HttpResponseMessage response = client.GetAsync(sendRequestUrl).Result;
                response.EnsureSuccessStatusCode();
                responseData = await response.Content.ReadAsStringAsync();
                if (!string.IsNullOrEmpty(responseData))
                {
                    DebugLogger.LogInfo(string.Format("Recieved Response: {0}", (responseData)));
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            DebugLogger.LogEnd(nameof(LicenseRepository), nameof(GetAzureCopilotStandAloneLicenseDetail));
            return responseData;
        }

        /// <summary>
        /// Returns the allowed features for the license and is called
        /// from GetAzureLicenseStatus Method.
        /// </summary>
        /// <param name="productId"></param>
        /// <returns>List<string></returns>
        private List<string> GetAzureAllowedFeatures(string productId)
        {
            DebugLogger.LogStart(nameof(LicenseRepository), nameof(GetAzureAllowedFeatures));
            List<string> entitledFeatures = new List<string>();
            List<string> allowedFeatures = new List<string>();
            // Two mapping files are chained: the hub's product id is first mapped to entitled
            // feature names, which are then expanded into allowed features; both paths are
            // resolved through HttpContext.Current.
            MRAzureLicenseMappingReader reader = new MRAzureLicenseMappingReader(System.Web.HttpContext.Current.Server.MapPath(CONST_AZURE_MAPPING_FILE_REL_PATH));
            entitledFeatures.AddRange(reader.GetAllowedFeatures(productId));
            // No entitled features gives an empty list, so an unmapped product is activated with
            // no features.
            if (entitledFeatures.Count > 0)
            {
                ProductFeaturesMappingReader mapReaderObj = new ProductFeaturesMappingReader(System.Web.HttpContext.Current.Server.MapPath(CONST_MAPPING_FILE_REL_PATH));
                allowedFeatures.AddRange(mapReaderObj.GetAllowedFeatures(false, entitledFeatures.ToList()));
            }

            DebugLogger.LogEnd(nameof(LicenseRepository), nameof(GetAzureAllowedFeatures));
            return allowedFeatures;
        }

        /// <summary>
        /// Builds the quota plan id from the stand-alone subscription plan.
        /// </summary>
        /// <param name="planId"></param>
        /// <returns>string</returns>
        private string GetCopilotStandAlonePlanId(string planId)
        {
            DebugLogger.LogStart(nameof(LicenseRepository), "GetPlanIdCopilotStandAlone()");
            string quotaPlanId = string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(planId))
                {
                    // The prefix test uses the lowercased plan and the current culture, so
                    // "CopilotPlus_x" also matches.
                    if (planId.ToLower().StartsWith(CONST_COPILOT_STAND_ALONE_PRODUCT_NAME))
                    {
                        char separator = '_';
                        // Splits on single underscores and takes the second part, e.g.
                        // "copilotplus_basic" gives "CPTBASIC"; "copilotplus" alone gives an empty
                        // id, and "copilotplus__basic" gives just "CPT" because the double
                        // underscore leaves an empty second part.
                        string[] planParts = planId.Split(separator);
                        if (planParts.Length > 1 && planParts[1] != null)
                        {
                            quotaPlanId = CONST_COPILOT_STAND_ALONE_QUOTA_PREFIX + planParts[1].ToUpper();
                        }
                    }
                    else if (planId.ToLower().Equals(CONST_COPILOT_STAND_ALONE_TRAIL_PRODUCT_NAME))
                    {
                        // Only the exact trial plan name, in any letter case, maps to the fixed
                        // trial quota "CPT7M"; every other plan leaves the id empty.
                        quotaPlanId = CONST_COPILOT_STAND_ALONE_QUOTA_PREFIX + CONST_COPILOT_STAND_ALONE_TRAIL_QUOTA;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(nameof(LicenseRepository), "GetPlanIdCopilotStandAlone()");
            return quotaPlanId;
        }

        #endregion

        #region local variables and constants

        /// <summary>
        /// Feature ids granted to every active stand-alone license in
        /// GetAzureCopilotStandAloneLicenseStatus.
        /// </summary>
        public const string CONST_COPILOT4DEVOPS = "torneTo.Web.Copilot4DevOpsLite";

        public const string CONST_COPILOT4DEVOPS_PLUS = "torneTo.Web.Copilot4DevOpsPlus";

        /// <summary>
        /// mSourceController holds MongoLicenseController instance
        /// </summary>
        private MongoLicenseController mSourceController;

        /// <summary>
        /// Shared by the static watcher setup and unregister methods; null until
        /// InitializeNodeLockFileWatcher finds the license file.
        /// </summary>
        private static System.IO.FileSystemWatcher mNodeLockLicenseFile_Watcher;

        /// <summary>
        /// Looked up in CommonUtility.WorkspaceFolder, both when reading the file and when
        /// filtering watcher events by path.
        /// </summary>
        private const string CONST_NODE_LOCK_LICENSE_FILE_NAME = "nodelocklicense.txt";

        private const string CONST_NODE_LOCK_LICENSE_FILE_NOT_FOUND = "Unable to read from license file or either file does not exist.";

        private const string CONST_NODE_LOCK_LICENSE_MONGO_SAVE_FAILURE = "Failed to save or update license info into MongoDB.";
        
        private const string CONST_FLOATING_CHECKIN_FAILED = "All floating seats are currently reserved.";

        /// <summary>
        /// Application-relative paths resolved with Server.MapPath, so they are only usable while a
        /// web request is in progress.
        /// </summary>
        private const string CONST_MAPPING_FILE_REL_PATH = @"~/bin/App_Data/ProductFeaturesMapping.xml";

        private const string CONST_AZURE_MAPPING_FILE_REL_PATH = @"~/bin/App_Data/MRAzureLicense.xml";

        /// <summary>
        /// A line equal to this text ends one key-and-users block in the license file.
        /// </summary>
        private const string CONST_NODE_LOCK_LICENSE_FILE_SEPERATOR = "$$sep$$";

        /// <summary>
        /// These four values feed GetCopilotStandAlonePlanId: the product name is matched as a
        /// lowercase prefix, the trial name as an exact lowercase value, and the prefix and trial
        /// quota are joined into the plan id.
        /// </summary>
        private const string CONST_COPILOT_STAND_ALONE_TRAIL_QUOTA = "7M";

        private const string CONST_COPILOT_STAND_ALONE_QUOTA_PREFIX = "CPT";

        private const string CONST_COPILOT_STAND_ALONE_TRAIL_PRODUCT_NAME = "free_edition_for_testing";

        private const string CONST_COPILOT_STAND_ALONE_PRODUCT_NAME = "copilotplus";

        /// <summary>
        /// Passed to the decryption call together with the key built from the three version
        /// constants below.
        /// </summary>
        private const int CONST_PRODUCT_ID = 13;

        private const int CONST_PRODUCT_MAJOR_VERSION = 1;

        private const int CONST_PRODUCT_MINOR_VERSION = 0;

        private const int CONST_PRODUCT_BUILD_VERSION = 0;

        /// <summary>
        /// The saas subscription license validation hub URL
        /// </summary>
        private const String CONST_AZURE_LICENSE_VALIDATION_URL = "https://licensing.example/api/License?email=";

        /// <summary>
        /// The stand-alone subscription license validation hub URL
        /// </summary>
        private const String CONST_AZURE_COPILOT_STANDALONE_LICENSE_VALIDATION_URL = "https://standalone-licensing.example/api/license?email=";

        #endregion
    }
}
