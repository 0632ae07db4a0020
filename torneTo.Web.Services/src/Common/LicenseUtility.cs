/*
 * Builds the licensing product definition for the RTK4TFS product and uses it to release the
 * floating license seats held by users. GetProductDefinition fills in the fixed product identity
 * and keys, then adds a host id, proxy settings read from app settings and, when enabled, a
 * Redis-backed registry. CheckOutUsers reconfigures the shared LicenseInvoker.License once per
 * user and unregisters that user's floating license. ReleaseAllFloatingSeats parses a
 * pipe-separated users file into the map that CheckOutUsers consumes. GetProductDefinition,
 * CheckOutUsers, ReleaseAllFloatingSeats and GetProxyCredentials catch and log exceptions from
 * their main work, so failures show up only as partial results and log entries.
 */
using Torrarix.LM;
using Torrarix.LM.Model;
using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

namespace torneTo.Web.Services.Common
{
    /// <summary>
    /// Declared static with no access modifier, so it is internal to this assembly and keeps no
    /// state between calls. Each call builds a fresh product definition.
    /// </summary>
    static class LicenseUtility
    {
        #region CG-ELM Utilities
        /// <summary>
        /// Define the Product to the system.
        /// </summary>
        public static ProductDefinition GetProductDefinition(string userName)
        {
            DebugLogger.LogDebug("LicenseUtility.GetProductDefinition:Start");
            //Initlaize Product Definition.
            ProductDefinition prodDef = new ProductDefinition(true);
            try
            {
                // Identity and keys are fixed values. The RedisRegistry further down is
                // constructed with the same numbers as Id, MajorVersion, MinorVersion and
                // BuildVersion, so a change here must be repeated there.
                prodDef.Id = 13;
                prodDef.Name = "RTK4TFS";
                prodDef.MajorVersion = 1;
                prodDef.MinorVersion = 0;
                prodDef.BuildVersion = 0;
                prodDef.EncryptionKey = "<ENCRYPTION_KEY>";
                prodDef.GUID = "<PRODUCT_GUID>";
                prodDef.PublicKey = "<PUBLIC_KEY>";
                prodDef.TrialLicenseKey = "<TRIAL_LICENSE_KEY>";
                string temp = "~/bin/App_Data/IGWATrial.bin";
                string trailFilePathAbsolute = string.Empty;
                // The app-relative path can be mapped only inside a live HTTP request. Outside
                // one, HttpContext.Current is null and LicenseFilePath stays an empty string.
                if (HttpContext.Current != null)
                {
                    trailFilePathAbsolute = HttpContext.Current.Server.MapPath(temp);
                }
                DebugLogger.LogInfo("trailFilePathAbsolute: " + trailFilePathAbsolute);
                prodDef.LicenseFilePath = trailFilePathAbsolute;
                // HostID takes the given user name, so each user gets a separate definition.
                // CheckOutUsers relies on this to release one seat per user.
                prodDef.HostID = userName;
                // Checked first so that GetProxyCredentials runs only when the setting holds text.
                // Otherwise its Split would fail on a null value.
                if (IsProxyDefined)
                {
                    DebugLogger.LogDebug("LicenseUtility.GetProductDefinition:IsProxyDefined:True");
                    prodDef.ProxyCredentials = GetProxyCredentials();
                }
                // With Redis storage on, license state goes through a RedisRegistry whose local
                // backup file is eLM.bin in the workspace folder. The same folder is also given as
                // the load balancer's trusted storage path.
                if (Global.EnableRedisStorage)
                {
                    DebugLogger.LogDebug("LicenseUtility.GetProductDefinition:EnableRedisStorage:True");
                    IRegistry registryProvider = new RedisRegistry(13,1,0,0);
                    registryProvider.BackupFilePath = BALCommon.WorkspaceFolder + "\\" + "eLM.bin";
                    prodDef.RegistryUtility = registryProvider;
                    prodDef.LoadBalancerTrustedStoragePath = BALCommon.WorkspaceFolder;
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, and the caller receives the definition as far as it was
                // filled.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("LicenseUtility.GetProductDefinition:End");
            return prodDef;
        }
        /// <summary>
        /// Check-outs users.
        /// </summary>
        /// <param name="usersToRemove">The users to remove.</param>
        /// <returns></returns>
        public static bool CheckOutUsers(Dictionary<string, List<string>> usersToRemove)
        {
            DebugLogger.LogDebug("LicenseUtility.CheckOutUsers::Start");
            // One shared license object is redefined for every user, so DefineProduct must run
            // before each UnRegisterFloatingLicense call. This line sits outside the try block, so
            // an exception here reaches the caller.
            ILicense license = LicenseInvoker.License;
            bool returnResult = false;
            try
            {
                // Each entry's key is used as the host id. A release that reports failure only
                // logs and moves to the next user, but a thrown exception leaves the loop and
                // skips every user after it.
                foreach (KeyValuePair<string, List<string>> userKeyValue in usersToRemove)
                {
                    ProductDefinition prodDef = new ProductDefinition(true);
                    prodDef = GetProductDefinition(userKeyValue.Key);
                    license.DefineProduct(prodDef);
                    Torrarix.LM.OperationResult operationResult = license.UnRegisterFloatingLicense();
                    if (operationResult != null)
                    {
                        if (operationResult.OperationStatus == Torrarix.LM.OperationStatusTypes.Successful)
                        {
                            DebugLogger.LogDebug("LicenseUtility.CheckOutUsers:: User:" + userKeyValue.Key + " seat has been released.");
                            DebugLogger.LogDebug(operationResult.Message);
                            LicenseService ls = new LicenseService();
                            // The local floating list is updated only after the seat was released.
                            // Its result decides only whether a message is logged, not the return
                            // value.
                            if (ls.RemoveUserFromFloatingList(userKeyValue.Key))
                            {
                                DebugLogger.LogDebug("LicenseUtility.CheckOutUsers::RemoveUserFromFloatingList User:" + userKeyValue.Key + " has been sucessfully removed from list.");
                            }
                            // Set on any single success and never reset. The method therefore
                            // returns true if at least one seat was released, and false when the
                            // map is empty or every release failed.
                            returnResult = true;
                        }
                        else
                        {
                            DebugLogger.LogWarn(operationResult.Message);
                        }
                    }
                    else
                    {
                        DebugLogger.LogDebug("LicenseUtility.CheckOutUsers:: User:" + userKeyValue.Key + "  unable to checkout.");
                    }
                }
            }
            catch (System.Exception ex)
            {
                DebugLogger.LogError(ex.Message);
            }
            DebugLogger.LogDebug("LicenseUtility.CheckOutUsers::End");
            return returnResult;
        }
        /// <summary>
        /// Releases all floating seats.
        /// </summary>
        /// <param name="licenseUsersListPath">The license users list path.</param>
        public static void ReleaseAllFloatingSeats(string licenseUsersListPath)
        {
            DebugLogger.LogStart("Global", "ReleaseAllFloatingSeats");
            try
            {
                // A missing or zero-length file means there is nothing to release, and
                // CheckOutUsers is not called.
                if (File.Exists(licenseUsersListPath) && new FileInfo(licenseUsersListPath).Length != 0)
                {
                    DebugLogger.LogInfo("file and users has been found");
                    Dictionary<string, List<string>> frUsersToRemvoe = new Dictionary<string, List<string>>();
                    IEnumerable<string> lines = File.ReadAllLines(Global.LicenseUsersListPath);
                    foreach (string line in lines)
                    {
                        // Each line has the form key|name1,name2. For 'hostA|alice, bob,' the key
                        // is 'hostA' and the list is ['alice', 'bob'], because empty pieces are
                        // dropped and the rest are trimmed. A line without '|' throws on index 1,
                        // and the outer catch then ends the whole release.
                        string[] splitedKeyValue = line.Split('|');
                        string frUser = splitedKeyValue[0];
                        string[] users = Regex.Split(splitedKeyValue[1], ",");
                        List<string> trimedUsers = new List<string>();
                        foreach (string user in users)
                        {
                            if (!string.IsNullOrEmpty(user))
                            {
                                trimedUsers.Add(user.Trim());
                            }
                        }
                        // When a key appears on several lines, the first line's list is kept and
                        // later lines are ignored.
                        if (!frUsersToRemvoe.ContainsKey(frUser))
                        {
                            frUsersToRemvoe.Add(frUser, trimedUsers);
                        }
                    }
                    if (CheckOutUsers(frUsersToRemvoe))
                    {
                        DebugLogger.LogInfo("Users has been sucessfully checked-out from server.");
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.Message);
            }
            DebugLogger.LogEnd("Global", "ReleaseAllFloatingSeats");
        }
        /// <summary>
        /// Gets a value indicating whether [is proxy defined].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is proxy defined]; otherwise, <c>false</c>.
        /// </value>
        private static bool IsProxyDefined
        {
            get
            {
                bool returnValue = false;
                // Read from app settings on every access. Any non-empty value counts as defined,
                // even one that GetProxyCredentials cannot parse.
                string proxyInfo = ConfigurationManager.AppSettings["License.LicenseProxyCredentials"];
                if (!string.IsNullOrEmpty(proxyInfo))
                {
                    returnValue = true;
                }
                DebugLogger.LogDebug("get:IsProxyDefined:get" + returnValue);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the proxy credentials.
        /// </summary>
        /// <returns></returns>
        private static ProxyInformation GetProxyCredentials()
        {
            DebugLogger.LogDebug("LicenseUtility.GetProductDefinition:GetProxyCredentials:Start");
            ProxyInformation pInfo = new ProxyInformation();
            try
            {
                string proxyInfo = ConfigurationManager.AppSettings["License.LicenseProxyCredentials"];
                // Expects comma-separated name=value pairs. For example,
                // 'hostname=proxy1,port=8080,username=u' sets HostName to 'proxy1', Port to '8080'
                // and UserName to 'u'. Names match case-sensitively, and a value that itself holds
                // ',' or '=' is cut at that character.
                string[] proxyDetails = proxyInfo.Split(',');
                foreach (string item in proxyDetails)
                {
                    string[] parameters = item.Split('=');
                    switch (parameters[0])
                    {
                        case "hostname":
                            pInfo.HostName = parameters[1];
                            break;
                        case "port":
                            pInfo.Port = parameters[1];
                            break;
                        case "username":
                            pInfo.UserName = parameters[1];
                            break;
                        case "password":
                            pInfo.Password = parameters[1];
                            break;
                        case "domain":
                            pInfo.Domain = parameters[1];
                            break;
                        // Unknown names are logged and skipped. A pair without '=' throws on index
                        // 1; the catch ends parsing, and the fields set before that pair are
                        // returned.
                        default:
                            DebugLogger.LogError("Invalid Proxy Configuration");
                            continue;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.Message);
            }
            DebugLogger.LogDebug("LicenseUtility.GetProductDefinition:GetProxyCredentials:End");
            return pInfo;
        }
        #endregion
    }
}
