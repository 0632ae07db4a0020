/*
 * Groups shared helpers for settings lookups, e-mail sending, loading the connection
 * configuration, cutting a text range out of HTML, walking XML trees, building combinations and
 * moving indexes to word boundaries. The settings lookups branch on ConfigurationState, which is
 * read once from app settings; the Embed flag switches them from the root user settings to the
 * settings of one collection. SendEmail first tries System.Net.Mail and, on any exception, retries
 * the same message through MailKit. The connection configuration is taken from the Redis cache
 * first and from the workspace JSON file otherwise, after which the cache is refreshed. SplitHtml
 * shares a running character count and start/end flags by reference with the recursive
 * SplitHtmlNodes, which uses SplitHtmlNode to cut individual text nodes.
 */
namespace torneTo.Web.Common
{
    #region References

    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Mail;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Web;
    using System.Xml;
    using Facet.Combinatorics;
    using HtmlAgilityPack;
    using MimeKit;
    using MailKit.Net.Smtp;
    using MailKit.Security;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    #endregion References

    public static partial class CommonUtility
    {
        /// <summary>
        /// Gets WorkItemType By FileType
        /// </summary>
        /// <param name="fileType">file Type</param>
        /// <returns>Workitemtype</returns>
        public static string GetWorkItemTypeByFileType(string fileType)
        {
            // Stays empty for every file type other than Scenario.
            string workItemType = string.Empty;

            // Enum.Parse is case-sensitive here and throws for a null string or for a name that is
            // not a FileType member, so callers must pass an exact member name.
            switch ((FileType)Enum.Parse(typeof(FileType), fileType))
            {
                case FileType.Scenario:
                    workItemType = "[Model]Diagram";
                    break;
            }

            return workItemType;
        }

        /// <summary>
        ///  Gets git project based repo name.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="collectionName">Name of the collection.</param>
        /// <param name="collectionId">Id of the collection.</param>
        /// <returns></returns>
        public static string GetGitProjectBasedRepoName(string projectName, string collectionName, string collectionId = null)
        {
            // Two lookups exist. With the Embed state, the repo name is the value stored under the
            // project name itself in the collection's general settings. Otherwise it is parsed
            // from the ProjectBasedGitRepoName setting of the root user settings. Any missing
            // piece is logged and yields an empty string.
            RootSettings iG4TFSSettings = SettingsHelper.iG4TFSSettings;
            string gitRepoName = string.Empty;

            if (iG4TFSSettings == null)
            {
                DebugLogger.LogError(CONST_ROOT_SETTINGS_NULL);
            }
            else
            {
                UserSettings userSettings = null;
                // Taken from the ConfigurationState property, which is initialised once, so the
                // choice does not change while the app domain lives.
                bool hasEmbeddedSettings = HasConfigurationState(ConfigurationStateFields.Embed);

                // if embedded get the corresponding config for the url
                if (hasEmbeddedSettings == true)
                {
                    if (iG4TFSSettings.CollectionSettings != null)
                    {
                        // Collection ids are compared with a culture-sensitive comparison that
                        // must return equality; a null collectionId matches only an entry whose Id
                        // is also null.
                        CollectionSettings collectionSettings = iG4TFSSettings.CollectionSettings.Find(cs => string.Compare(cs.Id, collectionId, StringComparison.CurrentCulture) == 0);
                        SetDefaultValuesToEmptyFeaturesInCollectionSettings(collectionSettings);
                        if (collectionSettings != null && collectionSettings.UserSettings != null)
                        {
                            userSettings = collectionSettings.UserSettings;
                        }
                    }
                }
                else if (iG4TFSSettings.UserSettings != null)
                {
                    userSettings = iG4TFSSettings.UserSettings;
                }

                // In embedded mode the general settings are indexed directly by the project name,
                // and the stored value is the repo name; a null entry leaves the result empty.
                if (hasEmbeddedSettings == true && userSettings != null && userSettings.GeneralSettings != null)
                {
                    ConfigField configField = userSettings.GeneralSettings[projectName];
                    if (configField != null)
                    {
                        gitRepoName = configField.Value;
                    }
                }
                else
                {
                    // The checks report only the first missing piece they meet; the setting is
                    // parsed only when it is present and non-empty.
                    if (userSettings == null)
                    {
                        DebugLogger.LogError("User settings are null");
                    }
                    else if (userSettings.GeneralSettings == null)
                    {
                        DebugLogger.LogError("General settings in user settings are null");
                    }
                    else if (userSettings.GeneralSettings[CONST_PROJECT_BASED_GIT_REPO_NAME] == null)
                    {
                        DebugLogger.LogError("General settings in user settings did not contains ProjectBasedGitRepoName");
                    }
                    else if (string.IsNullOrEmpty(userSettings.GeneralSettings[CONST_PROJECT_BASED_GIT_REPO_NAME].Value))
                    {
                        DebugLogger.LogError("General settings in user settings ProjectBasedGitRepoName is null or empty.");
                    }
                    else if (userSettings.GeneralSettings[CONST_PROJECT_BASED_GIT_REPO_NAME].Value.Split(';').Length == 0)
                    {
                        DebugLogger.LogError("General settings in user settings ProjectBasedGitRepoName did not contains ';' to split.");
                    }
                    else
                    {
                        // The setting is a ';'-separated list of 'project|repo' pairs. For
                        // example, with 'Alpha|AlphaRepo;Beta|Beta' and projectName 'Alpha', the
                        // loop stops at the first pair with 'AlphaRepo'. With projectName 'Beta',
                        // the first pair is reset because its project differs and the second is
                        // reset because the repo equals the project name, so the result is empty.
                        foreach (string value in userSettings.GeneralSettings[CONST_PROJECT_BASED_GIT_REPO_NAME].Value.Split(';'))
                        {
                            string[] valueSplit = value.Split('|');
                            // Entries that do not split into exactly two parts are skipped;
                            // gitRepoName is always empty at that point, because a non-matching
                            // pair resets it and a match ends the loop.
                            if (valueSplit.Length == 2)
                            {
                                string project = valueSplit[0];
                                gitRepoName = valueSplit[1];
                                // A pair counts only when its project equals projectName exactly
                                // (ordinal, case-sensitive) and its repo differs from the project
                                // name. Every other pair resets the result, so a partial match
                                // never leaks out.
                                if (project == projectName && gitRepoName != projectName)
                                {
                                    break;
                                }
                                else
                                {
                                    gitRepoName = string.Empty;
                                }
                            }
                        }
                    }
                }
            }

            return gitRepoName;
        }

        /// <summary>
        /// Gets capability of partner branding: the states named in the ConfigurationStateFields
        /// setting (comma separated, e.g. "Embed, OM"), none when the setting is missing or invalid.
        /// </summary>
        public static ConfigurationStateFields ConfigurationState { get; } = ReadConfigurationState();

        /// <summary>
        /// Enum.TryParse with ignoreCase true accepts a comma-separated list of flag names or a
        /// number. On a missing key or any unparsable name, it leaves state at the enum's zero
        /// value, so no state is set.
        /// </summary>
        private static ConfigurationStateFields ReadConfigurationState()
        {
            ConfigurationStateFields state;
            Enum.TryParse(ConfigurationManager.AppSettings["ConfigurationStateFields"], true, out state);
            return state;
        }

        /// <summary>
        /// Checks if the passed configuration value is supported
        /// </summary>
        /// <param name="configValue">asset configuration value</param>
        /// <returns>true or false</returns>
        public static bool HasConfigurationState(ConfigurationStateFields configValue)
        {
            // A value counts as supported only when all of its bits are set in ConfigurationState.
            // With the state 'Embed, OM', checking Embed gives true, while a combination
            // containing any unset flag gives false; the zero value always gives true.
            return ((ConfigurationState & configValue) == configValue);
        }

        /// <summary>
        /// Sends email to the specified user.
        /// </summary>
        /// <param name="smtpSection">The SMTP section.</param>
        /// <param name="toEmailIds">To email ids.</param>
        /// <param name="emailContent">The email content.</param>
        /// <param name="emailSubject">The email subject.</param>
        /// <param name="ccEmailIds">The cc email ids.</param>
        /// <param name="replyToEmailIds">The reply to email ids.</param>
        /// <returns>Returns true when mail sent successfully other wise false.</returns>
        public static OperationResult SendEmail(System.Net.Configuration.SmtpSection smtpSection, List<string> toEmailIds, string emailContent, string emailSubject, List<UserInfo> ccEmailIds, List<UserInfo> replyToEmailIds)
        {
            DebugLogger.LogStart("CommonUtility", "SendEmail");
            // The Failed default is replaced by the delegate's result; the MailKit path is reached
            // only as a fallback from inside SendEmailUsingNetSmtpClient.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);

            operationResult = SendEmailUsingNetSmtpClient(smtpSection, toEmailIds, emailContent, emailSubject, ccEmailIds, replyToEmailIds);

            DebugLogger.LogEnd("CommonUtility", "SendEmail");
            return operationResult;
        }

        /// <summary>
        /// Sends the email using Mimekit library.
        /// </summary>
        /// <param name="smtpSection">The SMTP section.</param>
        /// <param name="toEmailIds">To email ids.</param>
        /// <param name="emailContent">Content of the email.</param>
        /// <param name="emailSubject">The email subject.</param>
        /// <param name="ccEmailIds">The cc email ids.</param>
        /// <param name="replyToEmailIds">The reply to email ids.</param>
        /// <returns>Returns true when mail sent successfully other wise false.</returns>
        private static OperationResult SendEmailUsingMimeKit(System.Net.Configuration.SmtpSection smtpSection, List<string> toEmailIds, string emailContent, string emailSubject, List<UserInfo> ccEmailIds, List<UserInfo> replyToEmailIds)
        {
            DebugLogger.LogStart("CommonUtility", "SendEmailUsingMimeKit");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);

            MimeMessage message = null;
            // Collects the parsed To addresses. Null or empty entries in toEmailIds are skipped,
            // and MailboxAddress.Parse throws on a malformed address, which the catch below turns
            // into a Failed result.
            IList<InternetAddress> emails = new List<InternetAddress>();

            try
            {
                string toEmails = string.Empty;
                foreach (string to in toEmailIds)
                {
                    if (!string.IsNullOrEmpty(to))
                    {
                        emails.Add(MailboxAddress.Parse(to));
                        // toEmails is built only for the debug log below and keeps a trailing
                        // comma, e.g. "first,second,".
                        toEmails += to + ",";
                    }
                }

                message = new MimeMessage();
                message.From.Add(MailboxAddress.Parse(smtpSection.From));
                message.To.AddRange(emails);
                // The body is a single text part whose subtype comes from
                // CONST_WORDIMPORT_PROP_TYPE_HTML, so emailContent is sent as given, without a
                // plain-text alternative.
                message.Body = new TextPart(CONST_WORDIMPORT_PROP_TYPE_HTML)
                {
                    Text = emailContent
                };
                message.Subject = emailSubject;

                // Cc and Reply-To entries with an empty EmailId are skipped; a null element in
                // either list throws inside the try and ends in the catch with a Failed result.
                if (ccEmailIds != null && ccEmailIds.Count > 0)
                {
                    foreach (UserInfo userInfo in ccEmailIds)
                    {
                        if (!string.IsNullOrEmpty(userInfo.EmailId))
                        {
                            DebugLogger.LogDebug("CC Email ID: " + userInfo.EmailId);
                            message.Cc.Add(MailboxAddress.Parse(userInfo.EmailId));
                        }
                    }
                }

                if (replyToEmailIds != null && replyToEmailIds.Count > 0)
                {
                    foreach (UserInfo userInfo in replyToEmailIds)
                    {
                        if (!string.IsNullOrEmpty(userInfo.EmailId))
                        {
                            DebugLogger.LogDebug("ReplyTo Email ID: " + userInfo.EmailId);
                            message.ReplyTo.Add(MailboxAddress.Parse(userInfo.EmailId));
                        }
                    }
                }

                DebugLogger.LogDebug("Email IDs To: " + toEmails);
                DebugLogger.LogDebug("From Email ID: " + smtpSection.From);
                DebugLogger.LogDebug("Email Content: " + emailContent);
                DebugLogger.LogDebug("Email Subject: " + emailSubject);
                MailKit.Net.Smtp.SmtpClient smtpClient = null;
                // Credentials count as present when either the user name or the password is set.
                bool hasCredentials = !string.IsNullOrEmpty(smtpSection.Network.UserName) || !string.IsNullOrEmpty(smtpSection.Network.Password);

                using (smtpClient = new MailKit.Net.Smtp.SmtpClient())
                {
                    if (hasCredentials)
                    {
                        // With credentials, the server certificate is accepted only when
                        // validation reported no SSL policy errors.
                        smtpClient.ServerCertificateValidationCallback = (s, c, h, e) => e == SslPolicyErrors.None;
                    }

                    // SecureSocketOptions.Auto lets MailKit choose between implicit TLS and
                    // STARTTLS from the port and from what the server offers.
                    smtpClient.Connect(smtpSection.Network.Host, smtpSection.Network.Port, SecureSocketOptions.Auto);

                    // Authentication happens only when credentials exist and EnableSsl is set. In
                    // every other case the session stays unauthenticated, and pipelining is
                    // removed from the capabilities, so MailKit sends the SMTP commands one at a
                    // time.
                    if (hasCredentials && smtpSection.Network.EnableSsl)
                    {
                        smtpClient.Authenticate(smtpSection.Network.UserName, smtpSection.Network.Password);
                    }
                    else
                    {
                        smtpClient.Capabilities &= ~SmtpCapabilities.Pipelining;
                    }

                    smtpClient.Send(message);
                    smtpClient.Disconnect(true);
                    smtpClient.Dispose();
                    // Success is set only after Send and Disconnect have both returned without
                    // throwing.
                    operationResult = new OperationResult(OperationStatusTypes.Success);
                }
            }
            catch (Exception ex)
            {
                // A failure in parsing, connecting, authenticating or sending is logged and the
                // Failed result is returned; this path has no further fallback.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonUtility", "SendEmailUsingMimeKit");
            return operationResult;
        }

        /// <summary>
        /// Sends the email using net SMTP client library.
        /// </summary>
        /// <param name="smtpSection">The SMTP section.</param>
        /// <param name="toEmailIds">To email ids.</param>
        /// <param name="emailContent">Content of the email.</param>
        /// <param name="emailSubject">The email subject.</param>
        /// <param name="ccEmailIds">The cc email ids.</param>
        /// <param name="replyToEmailIds">The reply to email ids.</param>
        /// <returns>Returns true when mail sent successfully other wise false.</returns>
        private static OperationResult SendEmailUsingNetSmtpClient(System.Net.Configuration.SmtpSection smtpSection, List<string> toEmailIds, string emailContent, string emailSubject, List<UserInfo> ccEmailIds, List<UserInfo> replyToEmailIds)
        {
            DebugLogger.LogStart("CommonUtility", "SendEmailUsingNetSmtpClient");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // Any exception in this block, from building the client through Send, hands the
                // same arguments to SendEmailUsingMimeKit, and the caller receives that result
                // instead.
                using (System.Net.Mail.SmtpClient smtpClient = new System.Net.Mail.SmtpClient(smtpSection.Network.Host))
                {
                    DebugLogger.LogDebug("Before making client: ");
                    DebugLogger.LogDebug("Port: " + smtpSection.Network.Port);
                    DebugLogger.LogDebug("Host: " + smtpSection.Network.Host);
                    DebugLogger.LogDebug("Enable SSL: " + smtpSection.Network.EnableSsl);

                    smtpClient.EnableSsl = smtpSection.Network.EnableSsl;
                    smtpClient.Host = smtpSection.Network.Host;
                    // Credentials are always set from the SMTP section, even when the user name
                    // and password are empty.
                    smtpClient.UseDefaultCredentials = false;
                    smtpClient.Credentials = new System.Net.NetworkCredential(
                        smtpSection.Network.UserName,
                        smtpSection.Network.Password);
                    smtpClient.Port = smtpSection.Network.Port;
                    // The To list is joined into one comma-separated string for MailMessage's
                    // (from, to) constructor, which accepts several addresses separated by commas;
                    // unlike the MailKit path, empty entries are not filtered out first.
                    string emailIDs = GetCommaSeparatedEmailList(toEmailIds);
                    DebugLogger.LogDebug("Email ID: " + emailIDs);
                    DebugLogger.LogDebug("From Email ID: " + smtpSection.From);
                    DebugLogger.LogDebug("Email Content: " + emailContent);
                    DebugLogger.LogDebug("Email Subject: " + emailSubject);
                    // Throws on an empty or malformed From or To address, which sends control to
                    // the catch and so to the MailKit fallback.
                    MailMessage objEmail = new MailMessage(smtpSection.From, emailIDs);
                    objEmail.IsBodyHtml = true;
                    objEmail.Body = emailContent;
                    // The HTML body is encoded as UTF-8, so non-ASCII content is carried intact.
                    objEmail.BodyEncoding = Encoding.UTF8;
                    objEmail.Subject = emailSubject;

                    if (ccEmailIds != null && ccEmailIds.Count > 0)
                    {
                        foreach (UserInfo userInfo in ccEmailIds)
                        {
                            if (!string.IsNullOrEmpty(userInfo.EmailId))
                            {
                                DebugLogger.LogDebug("CC Email ID: " + userInfo.EmailId);
                                objEmail.CC.Add(userInfo.EmailId);
                            }
                        }
                    }

                    if (replyToEmailIds != null && replyToEmailIds.Count > 0)
                    {
                        foreach (UserInfo userInfo in replyToEmailIds)
                        {
                            if (!string.IsNullOrEmpty(userInfo.EmailId))
                            {
                                DebugLogger.LogDebug("ReplyTo Email ID: " + userInfo.EmailId);
                                objEmail.ReplyToList.Add(userInfo.EmailId);
                            }
                        }
                    }

                    smtpClient.Send(objEmail);
                    objEmail.Dispose();
                    smtpClient.Dispose();
                    // Reached only when Send returned without throwing.
                    operationResult = new OperationResult(OperationStatusTypes.Success);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                operationResult = SendEmailUsingMimeKit(smtpSection, toEmailIds, emailContent, emailSubject, ccEmailIds, replyToEmailIds);
            }

            DebugLogger.LogEnd("CommonUtility", "SendEmailUsingNetSmtpClient");
            return operationResult;
        }

        /// <summary>
        /// Gets the comma separated list of email ids
        /// </summary>
        /// <param name="param">List of email ids</param>
        /// <returns>Comma separated list of email ids</returns>
        private static string GetCommaSeparatedEmailList(List<string> param)
        {
            DebugLogger.LogDebug("CommonUtility.GetCommaSeparatedEmailList::Start");
            string outputString = string.Empty;

            // Appends a comma after every item except the last, so ["a","b","c"] gives "a,b,c" and
            // an empty list gives an empty string. Empty items keep their commas, so ["a","","b"]
            // gives "a,,b". A null list throws.
            for (int counter = 0; counter < param.Count; counter++)
            {
                outputString += param[counter];
                if (param.Count - 1 != counter)
                {
                    outputString += ",";
                }
            }

            DebugLogger.LogDebug("CommonUtility.GetCommaSeparatedEmailList::End");
            return outputString;
        }

        /// <summary>
        /// Method to initialize the Connection Configuration on server startup.
        /// </summary>
        public static ConnectionConfigurationCollection InitializeConnectionConfiguration()
        {
            DebugLogger.LogStart("CommonUtility", ".InitializeConnectionConfiguration");
            // Stays null when neither the workspace file nor the shipped default file exists, or
            // when any step throws, because the exception is logged and not rethrown.
            ConnectionConfigurationCollection configurationCollection = null;
            try
            {
                // Gets the GlobalSettings directory
                var workspacePath = WorkspaceFolder;

                // Maps connection configuration json file.
                var connectionConfigurationFileName = CommonUtility.CONST_CONNECTION_CONFIGURATION_FILE_NAME;
                var connectionConfigurationPath = System.IO.Path.Combine(workspacePath, connectionConfigurationFileName);

                // Determines setting file exists or not
                if (System.IO.File.Exists(connectionConfigurationPath))
                {
                    // Load settings from file.
                    string json = LoadJsonFromRedis(CONST_CONNECTION_CONFIG_SETTINGS);
                    // The Redis copy takes precedence over the file. Only when the cache lookup is
                    // empty, or failed, is the workspace file read and then written back into the
                    // cache.
                    if (!string.IsNullOrEmpty(json))
                    {
                        configurationCollection = CommonUtility.Deserialize<ConnectionConfigurationCollection>(json);
                    }
                    else
                    {
                        using (var streamReader = new System.IO.StreamReader(connectionConfigurationPath))
                        {
                            configurationCollection = JsonConvert.DeserializeObject<ConnectionConfigurationCollection>(streamReader.ReadToEnd());
                        }

                        // Update the same in redis to keep the sessions updated.
                        UpdateJsonIntoRedis(connectionConfigurationPath, workspacePath, CONST_CONNECTION_CONFIG_SETTINGS);
                    }
                }
                else
                {
                    // Maps connection configuration json file.
                    var defaultConnectionConfigurationFileName = CommonUtility.CONST_DEFAULT_CONNECTION_CONFIG_FILE_PATH;

                    // HttpContext.Current is needed to map the shipped default path, so this
                    // branch works only inside an HTTP request. Without a request the exception is
                    // caught and the method returns null.
                    var defaultConnectionConfigurationPath = HttpContext.Current.Server.MapPath(defaultConnectionConfigurationFileName);

                    // Determines setting file exists or not
                    if (System.IO.File.Exists(defaultConnectionConfigurationPath))
                    {
                        // The default file is copied into the workspace with overwrite on and then
                        // parsed from the copied location, so later calls find the workspace file
                        // and take the first branch.
                        System.IO.File.Copy(defaultConnectionConfigurationPath, connectionConfigurationPath, true);

                        // Load settings from file.
                        using (var streamReader = new System.IO.StreamReader(connectionConfigurationPath))
                        {
                            configurationCollection = JsonConvert.DeserializeObject<ConnectionConfigurationCollection>(streamReader.ReadToEnd());
                        }
                        UpdateJsonIntoRedis(connectionConfigurationPath, workspacePath, CONST_CONNECTION_CONFIG_SETTINGS);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonUtility", ".InitializeConnectionConfiguration");

            return configurationCollection;
        }

        /// <summary>
        /// Method to initialize the UsersDefaultRole File on server startup.
        /// </summary>
        public static void InitializeUsersDefaultRoleFile()
        {
            DebugLogger.LogStart("CommonUtility", "InitializeUsersDefaultRoleFile");
            try
            {
                // Gets the GlobalSettings directory
                var workspacePath = CommonUtility.WorkspaceFolder;

                // Maps UsersDefaultRole file.
                var usersDefaultRoleFileName = CommonUtility.CONST_USERS_DEFAULT_ROLE_FILE_NAME;
                var usersDefaultRolePath = System.IO.Path.Combine(workspacePath, usersDefaultRoleFileName);

                // Determines setting file exists or not
                if (!System.IO.File.Exists(usersDefaultRolePath))
                {
                    // Maps usersDefaultRole file .
                    var defaultUsersDefaultRoleFileName = CommonUtility.CONST_USERS_DEFAULT_ROLE_FILE_PATH;
                    // This runs only when the workspace has no users-default-role file, so an
                    // existing workspace file is never replaced by the shipped default.
                    var defaultUsersDefaultRolePath = HttpContext.Current.Server.MapPath(defaultUsersDefaultRoleFileName);

                    // Determines setting file exists or not
                    if (System.IO.File.Exists(defaultUsersDefaultRolePath))
                    {
                        System.IO.File.Copy(defaultUsersDefaultRolePath, usersDefaultRolePath, true);

                        // Load settings from file.
                        using (var streamReader = new System.IO.StreamReader(usersDefaultRolePath))
                        {
                            JsonConvert.DeserializeObject<UsersDefaultRoleCollection>(streamReader.ReadToEnd());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonUtility", "InitializeUsersDefaultRoleFile");
        }

        /// <summary>
        /// Copies the shipped default files (App_Data/DefaultWorkspace: the review report templates, the Word import
        /// rule sets and the smart report templates) into the same places of the workspace, where they are missing.
        /// </summary>
        public static void InitializeWorkspaceDefaults()
        {
            DebugLogger.LogStart("CommonUtility", "InitializeWorkspaceDefaults");
            try
            {
                string defaultsFolder = HttpContext.Current.Server.MapPath(CONST_DEFAULT_WORKSPACE_FOLDER_PATH);
                // Walks every file below the defaults folder, subfolders included.
                foreach (string defaultFile in System.IO.Directory.GetFiles(defaultsFolder, "*", System.IO.SearchOption.AllDirectories))
                {
                    // The workspace target keeps the file's path relative to the defaults folder:
                    // the folder prefix is cut off and the leading separators are trimmed, so
                    // Path.Combine does not treat the rest as a rooted path. For example
                    // <defaults>\Reports\a.docx maps to <workspace>\Reports\a.docx.
                    string workspaceFile = System.IO.Path.Combine(WorkspaceFolder, defaultFile.Substring(defaultsFolder.Length).TrimStart('/', '\\'));
                    // Existing workspace files are left untouched, so edits made in the workspace
                    // survive restarts; CreateDirectory does nothing when the folder already
                    // exists.
                    if (!System.IO.File.Exists(workspaceFile))
                    {
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(workspaceFile));
                        System.IO.File.Copy(defaultFile, workspaceFile);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure stops the copying at that file; files copied before it stay in place.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonUtility", "InitializeWorkspaceDefaults");
        }

        /// <summary>
        /// Method to get ConnectionConfigurationSetting
        /// </summary>
        /// <param name="tfsServerUrl">Tfs Server url.</param>
        /// <returns>ConnectionConfiguration corresponding to the tfsServerurl</returns>
        public static ConnectionConfiguration GetConnectionConfigurationSetting(string tfsServerUrl)
        {
            DebugLogger.LogStart("CommonUtility", "GetConnectionConfigurationSetting");
            ConnectionConfigurationCollection configurationCollection = null;
            ConnectionConfiguration selectedConfigurationSettings = null;
            try
            {
                if (!string.IsNullOrEmpty(tfsServerUrl))
                {
                    // The Uri constructor throws on a relative or malformed URL, which is logged
                    // and yields null.
                    Uri url = new Uri(tfsServerUrl);
                    configurationCollection = CommonUtility.GetConfigurationCollection();

                    if (configurationCollection != null)
                    {
                        foreach (ConnectionConfiguration configurationSettings in configurationCollection)
                        {
                            // Matches by substring on lower-cased host names, and the first
                            // configuration in collection order wins. For example a URL host
                            // "dev.server.example" matches a configuration Host of
                            // "server.example" and also one of "dev", whichever comes first.
                            if (url.Host.ToLower().Contains(configurationSettings.Host.ToLower()))
                            {
                                selectedConfigurationSettings = configurationSettings;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonUtility", "GetConnectionConfigurationSetting");
            // Null when the URL is empty, no collection could be loaded, no host matched or an
            // exception occurred.
            return selectedConfigurationSettings;
        }

        /// <summary>
        /// Gets the configuration Collection
        /// </summary>
        /// <returns>Connection Configuration Collection </returns>
        public static ConnectionConfigurationCollection GetConfigurationCollection()
        {
            ConnectionConfigurationCollection connectionConfigurationCollection = null;
            // Unlike InitializeConnectionConfiguration, this has no fallback to the shipped
            // default file and no try block, so errors from reading or parsing the file reach the
            // caller; cache errors are absorbed inside LoadJsonFromRedis.
            string json = LoadJsonFromRedis(CONST_CONNECTION_CONFIG_SETTINGS);
            if (!string.IsNullOrEmpty(json))
            {
                connectionConfigurationCollection = CommonUtility.Deserialize<ConnectionConfigurationCollection>(json);
            }
            else
            {
                // Gets the GlobalSettings directory
                var workspacePath = CommonUtility.WorkspaceFolder;

                // Maps connection configuration json file.
                var connectionConfigurationFileName = CommonUtility.CONST_CONNECTION_CONFIGURATION_FILE_NAME;
                var connectionConfigurationPath = System.IO.Path.Combine(workspacePath, connectionConfigurationFileName);

                // Determines setting file exists or not
                if (System.IO.File.Exists(connectionConfigurationPath))
                {
                    // Load settings from file.
                    using (var streamReader = new System.IO.StreamReader(connectionConfigurationPath))
                    {
                        json = streamReader.ReadToEnd();
                        connectionConfigurationCollection = CommonUtility.Deserialize<ConnectionConfigurationCollection>(json);
                    }
                }

                // Update the same in redis to keep the sessions updated.
                UpdateJsonIntoRedis(connectionConfigurationPath, workspacePath, CONST_CONNECTION_CONFIG_SETTINGS);
            }

            // Null when the cache is empty and the workspace file is absent; the cache refresh
            // above runs after every cache miss.
            return connectionConfigurationCollection;
        }

        /// <summary>
        /// Get DocumentProperties setting from Admin Settings
        /// </summary>
        /// <param name="collectionId">CollectionGUID</param>
        /// <returns>SystemDefinedPropertiesConfigurations</returns>
        public static Feature GetDocumentPropetiesFromAdminSettings(string collectionId)
        {
            DebugLogger.LogStart("CommonUtility", "GetDocumentPropetiesFromAdminSettings");

            // Starts as an empty Feature, so callers get a non-null object even when no properties
            // are configured or an exception occurs.
            Feature systemProperties = new Feature();

            try
            {
                RootSettings iG4TFSSettings = SettingsHelper.iG4TFSSettings;
                GeneralSettings generalSettings = null;

                // if embedded get the corresponding config for the url
                if (HasConfigurationState(ConfigurationStateFields.Embed) == true)
                {
                    // Collection ids are matched the same way as in GetGitProjectBasedRepoName,
                    // and the null-conditional chain below yields null at the first missing level.
                    CollectionSettings collectionSettings = iG4TFSSettings.CollectionSettings.Find(cs => string.Compare(cs.Id, collectionId, StringComparison.CurrentCulture) == 0);
                    if (collectionSettings?.UserSettings?.GeneralSettings != null)
                    {
                        // The 'as' cast yields null when GeneralSettings is not of the
                        // GeneralSettings type, which leaves the empty default in place.
                        generalSettings = collectionSettings.UserSettings.GeneralSettings as GeneralSettings;
                    }
                }
                else
                {
                    if (iG4TFSSettings.UserSettings != null && iG4TFSSettings.UserSettings.GeneralSettings != null)
                    {
                        generalSettings = iG4TFSSettings.UserSettings.GeneralSettings as GeneralSettings;
                    }
                }

                // The configured properties replace the default only when they hold at least one
                // ConfigField; an empty list keeps the new, empty Feature.
                if (generalSettings != null && generalSettings.SystemDefinedPropertiesConfigurations != null &&
                     generalSettings.SystemDefinedPropertiesConfigurations.ConfigField != null &&
                     generalSettings.SystemDefinedPropertiesConfigurations.ConfigField.Count > 0)
                {
                    systemProperties = generalSettings.SystemDefinedPropertiesConfigurations;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonUtility", "GetDocumentPropetiesFromAdminSettings");
            return systemProperties;
        }

        /// <summary>
        /// Method to get ConnectionConfigurationSettingJson
        /// </summary>
        /// <returns>ConnectionConfiguration corresponding to the current url.</returns>
        public static string GetConnectionConfigurationSettingJson()
        {
            DebugLogger.LogStart("CommonUtility", "GetConnectionConfigurationSettingJson");
            // Returns an empty string, not null, when the collection cannot be loaded or
            // serialization throws.
            string connectionConfigurationCollectionJson = string.Empty;
            try
            {
                ConnectionConfigurationCollection configurationCollection = CommonUtility.GetConfigurationCollection();

                if (configurationCollection != null)
                {
                    connectionConfigurationCollectionJson = CommonUtility.Serialize<ConnectionConfigurationCollection>(configurationCollection);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonUtility", "GetConnectionConfigurationSettingJson");
            return connectionConfigurationCollectionJson;
        }

        /// <summary>
        /// Get json from redis
        /// </summary>
        /// <param name="constConnectionConfigSettings">CONST_CONNECTION_CONFIG_SETTINGS</param>
        /// <returns></returns>
        private static string LoadJsonFromRedis(string constConnectionConfigSettings)
        {
            // Every cache exception is dropped and reported as an empty string, which the callers
            // treat as a cache miss and answer by reading the workspace file.
            try
            {
                return RedisHelper.LoadFromCache(constConnectionConfigSettings);
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Method to split html.
        /// </summary>
        /// <param name="html">Html string.</param>
        /// <param name="startIndex">Start Index.</param>
        /// <param name="endIndex">End Index.</param>
        /// <returns>Html string after split.</returns>
        public static string SplitHtml(string html, int startIndex, int endIndex)
        {
            // The input comes back unchanged unless startIndex is non-negative, endIndex is
            // positive, both are below html.Length and startIndex is below endIndex; the check
            // uses the markup length, while the cut counts text characters. Example: "<p>Hello
            // <b>big</b> world</p>" with 2 and 8 gives "<p>llo <b>bi</b></p>", since "Hello "
            // spans 0 to 6, "big" spans 6 to 9, and the walk stops inside "big".
            string splitedHtml = html;
            if (startIndex >= 0 && endIndex > 0 && html.Length > startIndex && html.Length > endIndex && startIndex < endIndex)
            {
                try
                {
                    // htmlDocument holds the parsed input, while tempHtmlDocument owns the new
                    // shell elements built for the output.
                    HtmlDocument htmlDocument = new HtmlDocument();
                    HtmlDocument tempHtmlDocument = new HtmlDocument();
                    List<HtmlNode> newHtmlNodes = new List<HtmlNode>();

                    // load html string in html document object model.
                    htmlDocument.LoadHtml(html);

                    if (htmlDocument.DocumentNode != null && htmlDocument.DocumentNode.ChildNodes != null)
                    {
                        // One count and one pair of start and end flags serve all top-level
                        // elements, so positions run on across them.
                        int catteredCharCount = 0;
                        bool childStartIndexFound = false;
                        bool childEndIndexFound = false;

                        // Loop through all the nodes of the html
                        foreach (HtmlNode node in htmlDocument.DocumentNode.ChildNodes)
                        {
                            if (node != null)
                            {
                                if (node.NodeType == HtmlNodeType.Element)
                                {
                                    // If html node is empty element then check for split
                                    if (node.ChildNodes == null || node.ChildNodes.Count == 0)
                                    {
                                        // A childless top-level element is cut with the global
                                        // indexes against its own inner text, apart from the
                                        // running count. When the range does not fit inside that
                                        // text, SplitHtmlNode returns null and the element is kept
                                        // whole.
                                        HtmlNode splitedNode = SplitHtmlNode(node, null, startIndex, endIndex);
                                        if (splitedNode == null)
                                        {
                                            newHtmlNodes.Add(node);
                                        }
                                        else
                                        {
                                            newHtmlNodes.Add(splitedNode);
                                        }
                                    }
                                    else
                                    {
                                        // Create a node of same type.
                                        HtmlNode newNode = new HtmlNode(HtmlNodeType.Element, tempHtmlDocument, 0);

                                        // assign all the required properties of the node
                                        newNode.Name = node.Name;

                                        // Copy all the attributes of the node
                                        if (node.HasAttributes)
                                        {
                                            foreach (HtmlAttribute htmlAttribute in node.Attributes)
                                            {
                                                newNode.Attributes.Add(htmlAttribute);
                                            }
                                        }

                                        // The shell is added before it is filled, so an element
                                        // whose text lies before the range still appears, empty.
                                        newHtmlNodes.Add(newNode);
                                        // The count and the flags go in by reference, so text in
                                        // later top-level elements continues the numbering where
                                        // this element stopped.
                                        SplitHtmlNodes(node.ChildNodes, node, newNode, startIndex, endIndex, ref catteredCharCount, ref childStartIndexFound, ref childEndIndexFound);

                                        // As in the nested walk, the nodes after the end are
                                        // dropped.
                                        if (childEndIndexFound == true)
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // If html node is empty element then check for split
                                    HtmlNode splitedNode = SplitHtmlNode(node, null, startIndex, endIndex);
                                    // Top-level text, comments and other non-element nodes are cut
                                    // with the global indexes against their own text and do not
                                    // advance the running count. A node whose text cannot hold the
                                    // range is kept whole, and comments are always kept whole
                                    // because SplitHtmlNode returns null for them.
                                    if (splitedNode == null)
                                    {
                                        newHtmlNodes.Add(node);
                                    }
                                    else
                                    {
                                        newHtmlNodes.Add(splitedNode);
                                    }
                                }
                            }
                        }

                        // The result is rebuilt by concatenating, in order, the outer HTML of the
                        // nodes collected above.
                        splitedHtml = string.Empty;
                        foreach (HtmlNode htmlNode in newHtmlNodes)
                        {
                            splitedHtml += htmlNode.OuterHtml;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Unlike most helpers here, errors are logged and rethrown, so the caller sees
                    // failures from the parser or from Substring.
                    DebugLogger.LogError(ex);
                    throw;
                }
            }

            return splitedHtml;
        }

        /// <summary>
        /// Method to split Html Nodes.
        /// </summary>
        /// <param name="nodeCollection">Node Collection.</param>
        /// <param name="splitSrcNode">Node to be splitted.</param>
        /// <param name="splitParentNode">Node to be splitted from.</param>
        /// <param name="startIndex">Start Index.</param>
        /// <param name="endIndex">End Index.</param>
        /// <param name="catteredCharCount">Cattered Char Count</param>
        /// <param name="childStartIndexFound">Child Start Index Found or not.</param>
        /// <param name="childEndIndexFound">Child End Index Found or not.</param>
        private static void SplitHtmlNodes(HtmlNodeCollection nodeCollection, HtmlNode splitSrcNode, HtmlNode splitParentNode, int startIndex, int endIndex, ref int catteredCharCount, ref bool childStartIndexFound, ref bool childEndIndexFound)
        {
            // The new element shells and cut text nodes made at this level are created in a fresh
            // document for each call.
            HtmlDocument tempHtmlDocument = new HtmlDocument();

            // Loop through all the nodes of the html
            foreach (HtmlNode node in nodeCollection)
            {
                // If html node is empty element then check for split
                if (node.NodeType == HtmlNodeType.Text)
                {
                    // The running count includes this node's text before the checks, so
                    // (catteredCharCount - length) is the node's start offset. Example: with an
                    // earlier total of 10, a 6-character node and startIndex 12, the count becomes
                    // 16; since 12 is below 16, the local start is 12 - 10 = 2.
                    int srcStartIndex = 0;
                    int srcEndIndex = 0;

                    // If html node is empty element then check for split
                    catteredCharCount = catteredCharCount + node.InnerText.Length;

                    // Once the start has been found, or when startIndex is not positive, every
                    // later text node is taken from its first character.
                    if (startIndex <= 0 | childStartIndexFound == true)
                    {
                        srcStartIndex = 0;
                        childStartIndexFound = true;
                    }
                    else
                    {
                        // A text node that ends at or before startIndex is skipped and not
                        // appended, so text before the range drops out while the element shells
                        // around it stay.
                        if (startIndex >= catteredCharCount && startIndex > 0)
                        {
                            continue;
                        }
                        else
                        {
                            srcStartIndex = startIndex - (catteredCharCount - node.InnerText.Length);
                            childStartIndexFound = true;
                        }
                    }

                    // When endIndex is not positive, the node is taken to its last character and
                    // the end counts as found.
                    if (endIndex <= 0 | childEndIndexFound == true)
                    {
                        srcEndIndex = node.InnerText.Length;
                        childEndIndexFound = true;
                    }
                    else
                    {
                        // The end falls inside this node only when endIndex is at or below the
                        // running total. The local end is then endIndex - (total - length), so
                        // endIndex 14 gives 14 - 10 = 4.
                        if (endIndex <= catteredCharCount)
                        {
                            srcEndIndex = endIndex - (catteredCharCount - node.InnerText.Length);
                            childEndIndexFound = true;
                        }
                        else
                        {
                            // The end lies in a later node, so this node is kept to its last
                            // character.
                            srcEndIndex = node.InnerText.Length;
                        }
                    }

                    // SplitHtmlNode cuts the text between the two local positions; it returns null
                    // when that range does not fit the text, and the original node is then
                    // appended unchanged.
                    HtmlNode splitedNode = SplitHtmlNode(node, tempHtmlDocument, srcStartIndex, srcEndIndex);
                    if (splitedNode == null)
                    {
                        splitedNode = node;
                    }

                    // Appended to the output shell, through which the caller's result list reaches
                    // it.
                    splitParentNode.AppendChild(splitedNode);

                    // The shared flag also makes each enclosing call break after this one returns,
                    // so nothing after the end point is copied.
                    if (childEndIndexFound == true)
                    {
                        break;
                    }
                }
                else if (node.NodeType == HtmlNodeType.Element)
                {
                    // If html node is empty element then check for split
                    if (node.ChildNodes == null || node.ChildNodes.Count == 0)
                    {
                        // A childless element inside the walk is cut with the global indexes
                        // against its own text and does not advance the running count. When the
                        // range does not fit, it is appended whole; for example a <br> has empty
                        // text and is always kept.
                        HtmlNode splitedNode = SplitHtmlNode(node, tempHtmlDocument, startIndex, endIndex);
                        if (splitedNode == null)
                        {
                            splitParentNode.AppendChild(node);
                        }
                        else
                        {
                            splitParentNode.AppendChild(splitedNode);
                        }
                    }
                    else
                    {
                        // Create a node of same type.
                        HtmlNode newNode = new HtmlNode(HtmlNodeType.Element, tempHtmlDocument, 0);

                        // assign all the required properties of the node
                        newNode.Name = node.Name;

                        // Copy all the attributes of the node
                        if (node.HasAttributes)
                        {
                            foreach (HtmlAttribute htmlAttribute in node.Attributes)
                            {
                                newNode.Attributes.Add(htmlAttribute);
                            }
                        }

                        splitParentNode.AppendChild(newNode);
                        // The shell was attached before this call fills it; the ref arguments
                        // bring the updated total and flags back up, so the siblings after it
                        // continue from there.
                        SplitHtmlNodes(node.ChildNodes, node, newNode, startIndex, endIndex, ref catteredCharCount, ref childStartIndexFound, ref childEndIndexFound);

                        if (childEndIndexFound == true)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method to split Html Node.
        /// </summary>
        /// <param name="htmlNode">Node to be splitted.</param>
        /// <param name="htmlDocument">Html Document of the Node.</param>
        /// <param name="startIndex">Start Index.</param>
        /// <param name="endIndex">End Index.</param>
        /// <returns>Splitted Node based on Start Index and End Index.</returns>
        private static HtmlNode SplitHtmlNode(HtmlNode htmlNode, HtmlDocument htmlDocument, int startIndex, int endIndex)
        {
            // Returns null, meaning that the caller keeps the node as it is, when the node or its
            // text is null, when endIndex is not positive, or when the range runs past the inner
            // text. For a text node "Hello world" with 6 and 11 it returns a text node "world".
            HtmlNode splitedNode = null;
            if (htmlNode != null && htmlNode.InnerText != null)
            {
                string innerText = htmlNode.InnerText;
                if (startIndex >= 0 && endIndex > 0 && startIndex < innerText.Length && endIndex <= innerText.Length)
                {
                    if (htmlNode.NodeType == HtmlNodeType.Element)
                    {
                        // An element becomes a new element with the same name and attributes whose
                        // only child is the selected part of its inner text, so any nested markup
                        // is replaced by plain text.
                        splitedNode = new HtmlNode(HtmlNodeType.Element, htmlDocument, 0);
                        splitedNode.Name = htmlNode.Name;
                        if (htmlNode.HasAttributes)
                        {
                            foreach (HtmlAttribute htmlAttribute in htmlNode.Attributes)
                            {
                                splitedNode.Attributes.Add(htmlAttribute);
                            }
                        }

                        innerText = innerText.Substring(startIndex, endIndex - startIndex);
                        splitedNode.AppendChild(HtmlNode.CreateNode(innerText));
                    }
                    else if (htmlNode.NodeType == HtmlNodeType.Text)
                    {
                        innerText = innerText.Substring(startIndex, endIndex - startIndex);
                        // HtmlNode.CreateNode parses the cut text as HTML and returns the first
                        // node it produces.
                        splitedNode = HtmlNode.CreateNode(innerText);
                    }
                }
            }

            return splitedNode;
        }

        /// <summary>
        /// Method to remove comments nodes from XML
        /// </summary>
        /// <param name="xmlDocument">XmlDocument</param>
        public static void RemoveCommentsFromXml(XmlDocument xmlDocument)
        {
            if (xmlDocument != null)
            {
                // The XPath "//comment()" selects comments anywhere in the document, including
                // those outside the root element.
                XmlNodeList comments = xmlDocument.SelectNodes("//comment()");
                if (comments != null)
                {
                    // The results are put into a List before anything is removed, so the removals
                    // do not disturb the enumeration.
                    foreach (XmlNode commentNode in comments.Cast<XmlNode>().ToList())
                    {
                        if (commentNode.ParentNode == null)
                        {
                            xmlDocument.RemoveChild(commentNode);
                        }
                        else
                        {
                            commentNode.ParentNode.RemoveChild(commentNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the ancesstor of Xml Node based on the node name and node attribute
        /// </summary>
        /// <param name="node">Xml Node</param>
        /// <param name="parentNodeName">Xml parent node name</param>
        /// <param name="attribute">Xml parent node attribute</param>
        /// <param name="attributeValue">Xml parent node attribute value</param>
        /// <returns>Xml Node</returns>
        public static XmlNode GetAncesstorOfXmlNode(XmlNode node, string parentNodeName, string attribute = null, string attributeValue = null)
        {
            XmlNode parentNode = null;
            if (node != null)
            {
                // The walk starts at the parent, so the node itself is never returned, even when
                // it matches.
                XmlNode tempNode = node.ParentNode;
                while (tempNode != null)
                {
                    // A match needs the exact name. If attribute is given, the node must carry it,
                    // and if attributeValue is also given, its value must match exactly. Example:
                    // with "section", "id" and no value, the nearest "section" ancestor that has
                    // any id wins.
                    if (tempNode.Name == parentNodeName &&
                        (string.IsNullOrEmpty(attribute) ||
                        (tempNode.Attributes[attribute] != null && (string.IsNullOrEmpty(attributeValue) ||
                        tempNode.Attributes[attribute].Value == attributeValue))))
                    {
                        break;
                    }

                    tempNode = tempNode.ParentNode;
                }

                // Null when the walk passed the root without a match, or when node is null.
                parentNode = tempNode;
            }

            return parentNode;
        }

        /// <summary>
        /// Gets the descendants of Xml Node based on the node name and node attribute
        /// </summary>
        /// <param name="node">Xml Node</param>
        /// <param name="childNodeName">Xml child node name</param>
        /// <param name="attribute">Xml child node attribute</param>
        /// <param name="attributeValue">Xml child node attribute value</param>
        /// <returns>Xml Node</returns>
        public static List<XmlNode> GetDescendantsOfXmlNode(XmlNode node, string childNodeName, string attribute = null, string attributeValue = null)
        {
            // Collects depth first in document order, so each matching child comes before the
            // matches beneath it. The node itself is not tested, and a null node throws.
            List<XmlNode> childNodes = new List<XmlNode>();
            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.Name == childNodeName)
                {
                    if (string.IsNullOrEmpty(attribute))
                    {
                        childNodes.Add(childNode);
                    }
                    else
                    {
                        // With an attribute filter, a child without that attribute is skipped, and
                        // an empty attributeValue lets any value pass.
                        if (childNode.Attributes[attribute] != null)
                        {
                            if (string.IsNullOrEmpty(attributeValue))
                            {
                                childNodes.Add(childNode);
                            }
                            else if (childNode.Attributes[attribute].Value == attributeValue)
                            {
                                childNodes.Add(childNode);
                            }
                        }
                    }
                }

                // The recursion runs for every child, matched or not, so matches nested below a
                // match are returned as well.
                if (childNode.ChildNodes != null)
                {
                    childNodes.AddRange(GetDescendantsOfXmlNode(childNode, childNodeName, attribute, attributeValue));
                }
            }

            return childNodes;
        }

        /// <summary>
        /// GetWordImportModuleSpecificFolderName
        /// </summary>
        /// <param name="module">FileType module</param>
        /// <returns>SR folder name</returns>
        public static string GetWordImportModuleSpecificFolderName(FileType module)
        {
            DebugLogger.LogDebug("Common.GetSmartReportPartsMappedRootFolderPath:Start");
            // Only SmartDocs has a folder name; every other module returns an empty string.
            string wordImportModuleName = string.Empty;

            switch (module)
            {
                case FileType.SmartDocs:
                    wordImportModuleName = "Smart Docs";
                    break;
                default:
                    break;
            }

            DebugLogger.LogDebug("Common.GetSmartReportPartsMappedRootFolderPath:End");
            return wordImportModuleName;
        }

        /// <summary>
        /// Get ruleset folder path of wordimport
        /// </summary>
        /// <param name="module">FileType module</param>
        /// <returns>Ruleset folder path</returns>
        public static string GetWordImportRuleSetFolderPath(FileType module)
        {
            DebugLogger.LogDebug("Common.GetWordImportRuleSetFolderPath:Start");
            string wordImportModuleName = string.Empty;

            switch (module)
            {
                case FileType.SmartDocs:
                    // Builds a relative path under the user ruleset folder joined with
                    // backslashes, for example "torneTo4TFS\<ruleset folder>\Smart Docs". Any type
                    // other than SmartDocs yields an empty string.
                    wordImportModuleName = string.Format("{0}\\{1}\\{2}", "torneTo4TFS", CommonUtility.CONST_MY_RULESET_FOLDER, "Smart Docs");
                    break;
                default:
                    break;
            }

            DebugLogger.LogDebug("Common.GetWordImportRuleSetFolderPath:End");
            return wordImportModuleName;
        }

        /// <summary>
        /// Get path of ruleset folder for word import
        /// </summary>
        /// <param name="filetype"> filetype </param>
        /// <returns> Ruleset folder path of word import </returns>
        public static string GetWordImportRulesetDefaultFolderPath(FileType filetype)
        {
            DebugLogger.LogDebug("Common.GetWordImportRuleSetFolderPath:Start");
            string wordImportModuleName = string.Empty;

            switch (filetype)
            {
                case FileType.SmartDocs:
                    // Same layout as GetWordImportRuleSetFolderPath but with CONST_RULESET as the
                    // middle folder; other file types give an empty string.
                    wordImportModuleName = string.Format("{0}\\{1}\\{2}", "torneTo4TFS", CommonUtility.CONST_RULESET, "Smart Docs");
                    break;
                default:
                    break;
            }

            DebugLogger.LogDebug("Common.GetWordImportRuleSetFolderPath:End");
            return wordImportModuleName;
        }

        /// <summary>
        /// Generate combination of items with given items
        /// </summary>
        /// <param name="items"> item to be combine </param>
        /// <typeparam name="T"> generic type </typeparam>
        /// <returns> all combination</returns>
        public static List<List<T>> GetAllCombinations<T>(List<T> items) // set of all possible combinations of n = items.Count()
        {
            DebugLogger.LogDebug("Common.GetAllCombinations:Start");
            // Builds every non-empty subset, grouped by size from 1 to items.Count, with
            // Facet.Combinatorics Combinations taken without repetition. For three distinct items
            // a, b and c the result has the seven lists [a], [b], [c], [a,b], [a,c], [b,c] and
            // [a,b,c], so the count doubles with each extra item; an empty list gives an empty
            // result.
            List<List<T>> result = new List<List<T>>();
            List<Combinations<T>> combinations = new List<Combinations<T>>();
            for (int cnt = 1; cnt <= items.Count; cnt++)
            {
                combinations.Add(new Combinations<T>(items, cnt));
            }

            foreach (var combination in combinations)
            {
                foreach (var list in combination)
                {
                    // Each combination is copied element by element into its own List<T> before it
                    // is added to the result.
                    List<T> l = new List<T>();
                    foreach (T listData in list)
                    {
                        l.Add(listData);
                    }

                    result.Add(l);
                }
            }

            DebugLogger.LogDebug("Common.GetAllCombinations:End");
            return result;
        }

        /// <summary>
        /// Get complete word start index.
        /// </summary>
        /// <param name="completeValue">completeValue</param>
        /// <param name="startIndex">startIndex</param>
        /// <returns>New startIndex</returns>
        public static int GetCompleteWordIndexForStartIndex(string completeValue, int startIndex)
        {
            // Moves startIndex back to the start of the word it falls in, just after the last
            // space or dot before it. Example: "The quick fox" with 6 gives "The qu", whose last
            // space is at 3, so the result is 6 - (6 - 3) + 1 = 4, the 'q'. An index right after a
            // space or dot is returned unchanged, and Substring throws when startIndex exceeds the
            // length.
            string tempValue = completeValue.Substring(0, startIndex);
            if (!tempValue.EndsWith(" ", StringComparison.CurrentCulture) &&
                !tempValue.EndsWith(".", StringComparison.CurrentCulture))
            {
                int index = 0;
                int dotIndex = tempValue.LastIndexOf(".", StringComparison.CurrentCulture);
                int spaceIndex = tempValue.LastIndexOf(" ", StringComparison.CurrentCulture);
                if (dotIndex > spaceIndex)
                {
                    index = dotIndex;
                }
                else
                {
                    index = spaceIndex;
                }

                // When no space or dot comes before the position (index -1), or the nearest one is
                // at 0, the start becomes 0.
                if (index <= 0)
                {
                    startIndex = 0;
                }
                else
                {
                    startIndex = startIndex - (tempValue.Length - index) + 1;
                }
            }

            return startIndex;
        }

        /// <summary>
        /// Get complete word start index.
        /// </summary>
        /// <param name="completeValue">completeValue</param>
        /// <param name="endIndex">endIndex</param>
        /// <returns>New endIndex</returns>
        public static int GetCompleteWordIndexForEndIndex(string completeValue, int endIndex)
        {
            // Moves endIndex back to the last space or dot before it, so a word cut in the middle
            // is dropped whole. Example: "The quick fox" with 7 gives "The qui", whose last space
            // is at 3, so the result is 7 - (7 - 3) = 3 and the text ends with "The". Without an
            // earlier separator past position 0, the index is returned unchanged.
            string tempValue = completeValue.Substring(0, endIndex);
            if (!tempValue.EndsWith(" ", StringComparison.CurrentCulture) &&
                !tempValue.EndsWith(".", StringComparison.CurrentCulture))
            {
                int index = 0;
                int dotIndex = tempValue.LastIndexOf(".", StringComparison.CurrentCulture);
                int spaceIndex = tempValue.LastIndexOf(" ", StringComparison.CurrentCulture);
                if (dotIndex > spaceIndex)
                {
                    index = dotIndex;
                }
                else
                {
                    index = spaceIndex;
                }

                if (index > 0)
                {
                    // The result is the separator's own position, so a cut that ends there leaves
                    // the separator out.
                    endIndex = endIndex - (tempValue.Length - index);
                }
            }

            return endIndex;
        }
    }
}
