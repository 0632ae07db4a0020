/*
 * Reads and writes the review-management part of a collection's settings and serves the review
 * module's versioning hooks and legacy-review migration. SaveReviewSettings loads the cached
 * collection settings, replaces the feature field lists sent by the admin panel and saves the
 * module through SaveModuleSettingsToService. GetReviewSettings builds a ReviewAdminSettings
 * object from app settings, session filter state and the stored collection settings, and sets
 * IsShowReviewResponseAction as it goes. Most IVersionable hooks return a Failed result;
 * AfterVersionComparision is the one that builds a response, from the sections it receives.
 * AddLegacyReviewInMongo waits for a service call and, on success, sets ExistsInMongo on the
 * matching review in both session review collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using torneTo.Web.Common;
using torneTo.Web.UI.Areas.ReviewMngt.Models;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using log4net;
using Microsoft.ApplicationInsights;
using Newtonsoft.Json;

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    /// <summary>
    /// The Review management Controller class
    /// </summary>
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, IBaselineComponent, IVersionable
    {
        #region fields
        /// <summary>
        /// List of AssignToMe review in All Reviews tab
        /// </summary>
        private List<ReviewRequestInfo> assignToMeReviewsRespondedAll = new List<ReviewRequestInfo>();
        #endregion

        /// <summary>
        /// Save Review Settings on Admin Panel
        /// </summary>
        /// <param name="metaInfoSettings">The Meta Information Settings</param>
        /// <param name="rvwResponseActionsSettings">The Response Actions Settings</param>
        /// <param name="rulesConfigurationSettings">The Rule Setting Details</param>
        /// <param name="emailReminderConfigurableSettings">The Email Reminder</param>
        /// <param name="emailConfigurationSettings">The Email Configuration</param>
        /// <param name="postStateRuleSettings">The Post State Rule Setting</param>
        /// <param name="hyperlinkSettings">The Hyper Link Setting</param>
        /// <param name="auditReportExtensionSettings">The Audit Report Extension Setting</param>
        /// <param name="collectionName">The Collection Name</param>
        /// <param name="collectionId">The Current Collection</param>
        /// <param name="dueDateConfigurationSettings">The configurationsettings</param>
        /// <param name="nonParticipantConfigurationSettings">The NonParticipantConfiguration Settings</param>
        /// <param name="esignatureSettings">The Esignature Setings</param>
        /// <param name="userBlockingDurationConfigurations">The UserBlockingDurationConfigurations Setings</param>
        /// <param name="credentialsExpiryConfigurations">The CredentialsExpiryConfigurations Setings</param>
        /// <param name="mrCredentialApprovalConfiguration">The MRCredentialsApprovalConfiguration Setings</param>
        /// <returns>Success Operation from Save Review Settings</returns>
        public JsonResult SaveReviewSettings(string metaInfoSettings, 
            List<ConfigField> rvwResponseActionsSettings, 
            List<ConfigField> rulesConfigurationSettings, 
            List<ConfigField> emailReminderConfigurableSettings, 
            List<ConfigField> emailConfigurationSettings, 
            List<ConfigField> postStateRuleSettings, 
            List<ConfigField> hyperlinkSettings, 
            List<ConfigField> auditReportExtensionSettings, 
            string collectionName, 
            string collectionId, 
            List<ConfigField> dueDateConfigurationSettings, 
            List<ConfigField> nonParticipantConfigurationSettings, 
            List<ConfigField> esignatureSettings,
            List<ConfigField> userBlockingDurationConfigurations, 
            List<ConfigField> credentialsExpiryConfigurations,
            List<ConfigField> mrCredentialApprovalConfiguration,
            List<ConfigField> submitCommentConfigurationSettings,
            List<ConfigField> mandatoryApproverRoleConfigurationSettings,
            List<ConfigField> deletedMrUsersAccontList,
            List<ConfigField> showReviewResponseActionsConfiguration)
        {
            // The sending user comes from the first "UserInfo" request header; it stays null when
            // the header is missing or has no values.
            string communicatingUser = null;
            // NameValueCollection.GetValues returns null for an absent header, so the null check
            // below is needed before indexing.
            string[] headerVals = Request.Headers.GetValues("UserInfo");

            if (headerVals != null && headerVals.Length != 0)
            {
                communicatingUser = headerVals[0];
            }

            DebugLogger.LogDebug("ReviewMngtController.SaveReviewSettings(): Start");
            // The telemetry event is sent before any settings are changed, so it is recorded even
            // if the save later fails.
            MvcApplication.AppInsights.TrackEvent("Save Admin Panel Review Settings", new Dictionary<string, string> { { "Module", "AdminPanel" } }, null);
            string reviewManagement = ModuleType.ReviewManagementSettings.ToString();

            // The whole collection settings object is read back from the Redis cache under the
            // collection id, with ModuleConverter rebuilding the concrete module types, so only
            // the review part is changed and then saved.
            var settings = JsonConvert.DeserializeObject<CollectionSettings>(RedisHelper.LoadFromCache(collectionId), new ModuleConverter());
            Module moduleSetting = settings.UserSettings.ReviewManagementSettings;
            // If the stored module is not a ReviewManagementSettings, the cast gives null, no
            // field is updated, and the unchanged module is still passed to the save call below.
            var reviewManagmentSettings = moduleSetting as ReviewManagementSettings;
            if (reviewManagmentSettings != null)
            {
                // Metadata settings are stored only when the ReviewRequest feature and its field
                // list already exist; otherwise metaInfoSettings is dropped without error.
                if (reviewManagmentSettings.ReviewRequest != null)
                {
                    if (reviewManagmentSettings.ReviewRequest.ConfigField != null)
                    {
                        List<ConfigField> confList = reviewManagmentSettings.ReviewRequest.ConfigField;
                        // Both names are lowercased before comparing, so a stored "mrdata" or
                        // "MRDATA" entry matches CONST_MR_DATA however it is cased.
                        ConfigField conf = confList.Find(field => string.Compare(field.Name.ToLower(), CONST_MR_DATA.ToLower()) == 0);

                        // An existing entry keeps its position and only its value is replaced; a
                        // missing one is appended under the constant's own casing.
                        if (conf != null)
                        {
                            conf.Value = metaInfoSettings;
                        }
                        else
                        {
                            confList.Add(new ConfigField { Name = CONST_MR_DATA, Value = metaInfoSettings });
                        }
                    }
                }

                // The list passed by the admin panel replaces the whole MR user list, so any user
                // left out of it is no longer stored.
                if (reviewManagmentSettings.MrUserList != null)
                {
                    if (deletedMrUsersAccontList != null)
                    {
                        // Every entry is checked, not just the first match, though removing the
                        // same session key twice has no further effect.
                        foreach (var item in deletedMrUsersAccontList)
                        {                           
                            // When the signed-in user's name appears in the list, their cached
                            // "MrUserInfo" session entry is cleared so it is rebuilt from the new
                            // list on the next request.
                            if (item.Name == communicatingUser)
                            {
                                Session.Remove("MrUserInfo");
                            }
                        }
                        // The passed list object itself becomes the stored field list.
                        reviewManagmentSettings.MrUserList.ConfigField = deletedMrUsersAccontList;
                    }
                    else
                    {
                        // A null list from the client stores an empty list rather than null, so
                        // later readers of MrUserList.ConfigField can enumerate it without a null
                        // check.
                        var emptyCollection = new List<ConfigField>();
                        reviewManagmentSettings.MrUserList.ConfigField = emptyCollection;
                    }
                }
                // Each of the following features is updated only if it already exists in the
                // stored settings; a feature missing from storage is not created, and the values
                // sent for it are lost. A null list for an existing feature overwrites its fields
                // with null.
                if (reviewManagmentSettings.ReviewResponseActions != null)
                {
                    reviewManagmentSettings.ReviewResponseActions.ConfigField = rvwResponseActionsSettings;
                }

                if (reviewManagmentSettings.RulesConfigurations != null)
                {
                    reviewManagmentSettings.RulesConfigurations.ConfigField = rulesConfigurationSettings;
                }

                if (reviewManagmentSettings.EmailReminder != null)
                {
                    reviewManagmentSettings.EmailReminder.ConfigField = emailReminderConfigurableSettings;
                }

                if (reviewManagmentSettings.EmailConfigurable != null)
                {
                    reviewManagmentSettings.EmailConfigurable.ConfigField = emailConfigurationSettings;
                }

                if (reviewManagmentSettings.PostStateRule != null)
                {
                    reviewManagmentSettings.PostStateRule.ConfigField = postStateRuleSettings;
                }
                if(reviewManagmentSettings.EsignatureConfiguration != null)
                {
                    reviewManagmentSettings.EsignatureConfiguration.ConfigField = esignatureSettings;
                }
                if (reviewManagmentSettings.UserBlockingDurationConfiguration != null)
                {
                    reviewManagmentSettings.UserBlockingDurationConfiguration.ConfigField = userBlockingDurationConfigurations;
                }
                if (reviewManagmentSettings.CredentialsExpiryConfigurations != null)
                {
                    reviewManagmentSettings.CredentialsExpiryConfigurations.ConfigField = credentialsExpiryConfigurations;
                }
                if (reviewManagmentSettings.HyperlinkInWorkitem != null)
                {
                    reviewManagmentSettings.HyperlinkInWorkitem.ConfigField = hyperlinkSettings;
                }
                // Unlike the features above, AuditReportExtension is created when absent, so its
                // settings are always kept.
                if (reviewManagmentSettings.AuditReportExtension == null)
                {
                    reviewManagmentSettings.AuditReportExtension = new Feature();
                    reviewManagmentSettings.AuditReportExtension.ConfigField = auditReportExtensionSettings;
                }
                else
                {
                    reviewManagmentSettings.AuditReportExtension.ConfigField = auditReportExtensionSettings;
                }

                if (reviewManagmentSettings.DueDateConfigurations != null)
                {
                    reviewManagmentSettings.DueDateConfigurations.ConfigField = dueDateConfigurationSettings;
                }
                if (reviewManagmentSettings.NonParticipantConfigurations != null)
                {
                    reviewManagmentSettings.NonParticipantConfigurations.ConfigField = nonParticipantConfigurationSettings;
                }

                if (reviewManagmentSettings.SubmitCommentConfigurations != null)
                {
                    reviewManagmentSettings.SubmitCommentConfigurations.ConfigField = submitCommentConfigurationSettings;
                }

                if (reviewManagmentSettings.MandatoryApproverRoleConfigurations != null)
                {
                    reviewManagmentSettings.MandatoryApproverRoleConfigurations.ConfigField = mandatoryApproverRoleConfigurationSettings;
                }

                if (reviewManagmentSettings.ShowReviewResponseActionsConfiguration != null)
                {
                    reviewManagmentSettings.ShowReviewResponseActionsConfiguration.ConfigField = showReviewResponseActionsConfiguration;
                }

                // MRCredentialsApprovalConfiguration is also created when absent;
                // GetReviewSettings reads the credential approval flags from it.
                if (reviewManagmentSettings.MRCredentialsApprovalConfiguration == null)
                {
                    reviewManagmentSettings.MRCredentialsApprovalConfiguration = new Feature();
                    reviewManagmentSettings.MRCredentialsApprovalConfiguration.ConfigField = mrCredentialApprovalConfiguration;
                }
                else
                {
                    reviewManagmentSettings.MRCredentialsApprovalConfiguration.ConfigField = mrCredentialApprovalConfiguration;
                }
            }

            // The save uses the module reference taken before the cast, so the edits made through
            // reviewManagmentSettings are in the object saved here; the result from the service
            // call is returned to the client as is.
            var result = SaveModuleSettingsToService(moduleSetting, reviewManagement, collectionName, collectionId);
            DebugLogger.LogDebug("ReviewMngtController.SaveReviewSettings(): End");
            return result;
        }

        /// <summary>
        /// Getting Review Works Item Settings
        /// </summary>
        /// <returns> Work Items Settings Values of Review</returns>
        public JsonResult GetReviewSettings()
        {
            // Area path fields start empty and the checkbox false; they keep these values when the
            // team changed or no filter is in the session.
            DebugLogger.LogStart("ReviewMngtController", "GetReviewSettings");
            var reviewSettings = new ReviewAdminSettings
            {
                AreaPathOperator = string.Empty,
                AreaPath = string.Empty,
                CheckBoxStatus = false
            };

            // After a team change the cached My Reviews and Assigned To Me lists belong to the
            // previous team, so they are removed and the old area path filter is not returned.
            if (IsTeamChange())
            {
                RemoveMyReviewsSessionInfoOfTeam();
                RemoveAssignedToMeReviewsSessionInfoOfTeam();
            }
            else
            {
                if (AreaPathFilterInfo != null)
                {
                    reviewSettings.AreaPathOperator = AreaPathFilterInfo.AreaPathOperator;
                    reviewSettings.AreaPath = AreaPathFilterInfo.AreaPath;
                    reviewSettings.CheckBoxStatus = AreaPathFilterInfo.AllReviewCheckBoxStatus;
                }
            }

            // The connection state is checked against TfsServerURL on each call rather than taken
            // from session.
            bool isVstsConnected = VstsHandler.IsVstsConnected(TfsServerURL);
            reviewSettings.IsVstsConnected = isVstsConnected;

            // Review History getting the records = In backgroud or Foreground

            int threholdLimit;
            // A missing or non-numeric "Review.HistoryUpdate.Background.Threshold" falls back to
            // 3000; for example a value of "abc" fails TryParse and gives 3000, while "2500" gives
            // 2500.
            if (!int.TryParse(ConfigurationManager.AppSettings["Review.HistoryUpdate.Background.Threshold"], out threholdLimit))
            {
                threholdLimit = 3000;
            }
            reviewSettings.ReviewThreholdLimit = threholdLimit;

            // Review Reports generated/ing - It should goes in Background(ie. reports) 
            int threholdReviewReportLimit;
            // The report threshold uses its own key with a 4000 fallback, following the same parse
            // rule as the history threshold.
            if (!int.TryParse(ConfigurationManager.AppSettings["Review.Reports.Background.Threshold"], out threholdReviewReportLimit))
            {
                threholdReviewReportLimit = 4000;
            }
            reviewSettings.ReviewReportsThreholdLimit = threholdReviewReportLimit;

            reviewSettings.InvalidAttemptsLimit = AuthenticationInvalidAttemptsLimit;

            // The compare pop-up is shown by default and is turned off only by a stored
            // "ShowComparePopUp" value that parses as false.
            bool showComparePopUp = true;

            // The same settings object is reused below for the review flags and passed to
            // GetReviewRulesSection, so one lookup serves every section.
            CollectionSettings cSettings = GetCollectionAllSettings(ProjectCollectionName, ProjectCollectionId);
            if (cSettings != null &&
                cSettings.UserSettings != null &&
                cSettings.UserSettings.GeneralSettings != null)
            {
                var generalSettings = cSettings.UserSettings.GeneralSettings as GeneralSettings;
                if (generalSettings != null &&
                    generalSettings.WorkItemConfigurations != null &&
                    generalSettings.WorkItemConfigurations.ConfigField != null)
                {
                    // The name match here is exact and case-sensitive, unlike the lowercased match
                    // used when saving MR data.
                    var showComparePopUpConfigField = generalSettings.WorkItemConfigurations.ConfigField.Find(cf => string.Compare(cf.Name, "ShowComparePopUp") == 0);
                    bool showComparePopUpSetting;
                    // A stored value such as "yes" fails bool.TryParse and leaves the default;
                    // "False" or "false" both parse to false.
                    if (showComparePopUpConfigField != null
                        && bool.TryParse(showComparePopUpConfigField.Value, out showComparePopUpSetting))
                    {
                        showComparePopUp = showComparePopUpSetting;
                    }
                }
            }
            // Every review flag starts as true, so an absent section, a missing field or an
            // unparsable value all mean the feature is enabled.
            bool settingNotAvailable = true;
            bool allowApprovalAuthentication = settingNotAvailable;
            bool allowAzureDevopsCredentials = settingNotAvailable;
            bool allowMRCredentials = settingNotAvailable;
            bool allowSubmitComment = settingNotAvailable;
            bool showReviewResponseActions = settingNotAvailable;
            //To get the AllowPostAssignmentExtensionsToNonParticipant setting that is saved in Redis. i.e. COLLECTIONSETTINGS
            bool allowPAEToNonParticipant = true;
            // Each flag below is overwritten only when its section, its field list and its named
            // field exist and the value parses as a boolean.
            if (cSettings != null &&
                cSettings.UserSettings != null &&
                cSettings.UserSettings.ReviewManagementSettings != null)
            {
                var reviewManagementSettings = cSettings.UserSettings.ReviewManagementSettings as ReviewManagementSettings;
                if (reviewManagementSettings != null)
                {
                    if (reviewManagementSettings.NonParticipantConfigurations != null && reviewManagementSettings.NonParticipantConfigurations.ConfigField != null)
                    {
                        // The stored "AllowAccessNonParticipant" field sets the
                        // AllowAccessToNonParticipant property returned to the client.
                        var nonParticipantConfigField = reviewManagementSettings.NonParticipantConfigurations.ConfigField.Find(cf => string.Compare(cf.Name, "AllowAccessNonParticipant") == 0);
                        bool NonParticipantConfigField;
                        if (nonParticipantConfigField != null
                            && bool.TryParse(nonParticipantConfigField.Value, out NonParticipantConfigField))
                        {
                            allowPAEToNonParticipant = NonParticipantConfigField;
                        }
                    }
                    if (reviewManagementSettings.MRCredentialsApprovalConfiguration != null && reviewManagementSettings.MRCredentialsApprovalConfiguration.ConfigField != null)
                    {
                        // Three flags come from the MR credential approval feature: the approval
                        // authentication switch named by
                        // CONFIG_ALLOW_ALL_AUTHENTICATION_FOR_APPROVAL, then the Azure DevOps and
                        // MR credential switches below.
                        var allowApprovalAuthenticationConfigField = reviewManagementSettings.MRCredentialsApprovalConfiguration.ConfigField.Find(ma => string.Compare(ma.Name, CONFIG_ALLOW_ALL_AUTHENTICATION_FOR_APPROVAL) == 0);
                        bool approvalAuthentication;
                        if (allowApprovalAuthenticationConfigField != null
                            && bool.TryParse(allowApprovalAuthenticationConfigField.Value, out approvalAuthentication))
                        {
                            allowApprovalAuthentication = approvalAuthentication;
                        }
                        // Each lookup searches the whole field list independently, so field order
                        // in storage does not matter; with duplicate names Find returns the first.
                        var azureDevops = reviewManagementSettings.MRCredentialsApprovalConfiguration.ConfigField.Find(ma => string.Compare(ma.Name, "AllowAzureDevopsCredentials") == 0);
                        bool azureDevop;
                        if (azureDevops != null
                            && bool.TryParse(azureDevops.Value, out azureDevop))
                        {
                            allowAzureDevopsCredentials = azureDevop;
                        }
                        var mrcredentials = reviewManagementSettings.MRCredentialsApprovalConfiguration.ConfigField.Find(ma => string.Compare(ma.Name, "AllowMrCredentials") == 0);
                        bool allowMr;
                        if (mrcredentials != null
                            && bool.TryParse(mrcredentials.Value, out allowMr))
                        {
                            allowMRCredentials = allowMr;
                        }
                    }
                    if (reviewManagementSettings.SubmitCommentConfigurations != null && reviewManagementSettings.SubmitCommentConfigurations.ConfigField != null)
                    {
                        // Submit comment permission defaults to true when the "AllowSubmitComment"
                        // field is absent.
                        var submitCommentConfigField = reviewManagementSettings.SubmitCommentConfigurations.ConfigField.Find(sc => string.Compare(sc.Name, "AllowSubmitComment") == 0);
                        bool submitCommentField;
                        if (submitCommentConfigField != null
                            && bool.TryParse(submitCommentConfigField.Value, out submitCommentField))
                        {
                            allowSubmitComment = submitCommentField;
                        }
                    }
                    if (reviewManagementSettings.ShowReviewResponseActionsConfiguration != null && reviewManagementSettings.ShowReviewResponseActionsConfiguration.ConfigField != null)
                    {
                        // The response-actions flag is read last because it is also written to
                        // IsShowReviewResponseAction below.
                        var showReviewResponseActionsConfigField = reviewManagementSettings.ShowReviewResponseActionsConfiguration.ConfigField.Find(sc => string.Compare(sc.Name, "ShowReviewResponseActions") == 0);
                        bool showReviewResponseActionsField;
                        if (showReviewResponseActionsConfigField != null
                            && bool.TryParse(showReviewResponseActionsConfigField.Value, out showReviewResponseActionsField))
                        {
                            showReviewResponseActions = showReviewResponseActionsField;
                        }
                    }

                    // IsShowReviewResponseAction is set only when review management settings
                    // exist; when they are missing it keeps whatever value it had before this
                    // call.
                    IsShowReviewResponseAction = showReviewResponseActions;
                }
            }
            // bool.ToString gives "True" or "False" with a capital letter, whereas the due date
            // rule values below are lowercased, so client code sees two casings.
            reviewSettings.ShowComparePopUp = showComparePopUp.ToString();
            reviewSettings.AllowAccessToNonParticipant = allowPAEToNonParticipant.ToString();
            reviewSettings.AllowApprovalAuthentication = allowApprovalAuthentication.ToString();
            reviewSettings.AllowAzureDevopCredential = allowAzureDevopsCredentials.ToString();
            reviewSettings.AllowMrCredentialApproval = allowMRCredentials.ToString();
            reviewSettings.AllowSubmitComment = allowSubmitComment.ToString();
            reviewSettings.ShowReviewResponseActions = showReviewResponseActions.ToString();

            // The rule settings come from the same collection settings already loaded, passed in
            // as cSettings.
            ReviewRulesSectionAdminSettings reviewRulesAdminSettings = GetReviewRulesSection(ProjectCollectionName, ProjectCollectionId, cSettings);
            if (reviewRulesAdminSettings != null)
            {
                // An empty or null rule value becomes "false"; any other value is only lowercased,
                // so "TRUE" becomes "true" and an unexpected string passes through lowercased.
                reviewSettings.AllowInitiatorExtendDueDate = string.IsNullOrEmpty(reviewRulesAdminSettings.AllowInitiatorExtendDueDate) ? "false" : reviewRulesAdminSettings.AllowInitiatorExtendDueDate.ToLower();
                reviewSettings.AllowInitiatorClearDueDate = string.IsNullOrEmpty(reviewRulesAdminSettings.AllowInitiatorClearDueDate) ? "false" : reviewRulesAdminSettings.AllowInitiatorClearDueDate.ToLower();
            }
            DebugLogger.LogEnd("ReviewMngtController", "GetReviewSettings");
            // AllowGet is needed because this action returns JSON to GET requests.
            return Json(new CustomJSonClass<ReviewAdminSettings>(reviewSettings), JsonRequestBehavior.AllowGet);
        }

        #region IVersionable Members

        /// <summary>
        /// Reports Failed without doing anything else, like the other hooks in this region except
        /// AfterVersionComparision.
        /// </summary>
        public OperationResult BeforeGetVersionCollection()
        {
            DebugLogger.LogStart("ReviewMngtController", "BeforeVersionComparision");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogEnd("ReviewMngtController", "BeforeVersionComparision");
            return operationResult;
        }

        /// <summary>
        /// Returns a Failed result and does no other work.
        /// </summary>
        public OperationResult AfterGetVersionCollection()
        {
            DebugLogger.LogStart("ReviewMngtController", "BeforeVersionComparision");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);            
            DebugLogger.LogEnd("ReviewMngtController", "BeforeVersionComparision");
            return operationResult;
        }

        /// <summary>
        /// Returns a Failed result; no action is taken before a version is deleted.
        /// </summary>
        public OperationResult BeforeDeleteVersion()
        {
            DebugLogger.LogStart("ReviewMngtController", "BeforeVersionComparision");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogEnd("ReviewMngtController", "BeforeVersionComparision");
            return operationResult;
        }

        /// <summary>
        /// Returns a Failed result and does no other work.
        /// </summary>
        public OperationResult AfterDeleteVersion()
        {
            DebugLogger.LogStart("ReviewMngtController", "BeforeVersionComparision");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogEnd("ReviewMngtController", "BeforeVersionComparision");
            return operationResult;
        }

        /// <summary>
        /// Returns a Failed result; comparison input is not inspected before comparing.
        /// </summary>
        public OperationResult BeforeVersionComparision()
        {
            DebugLogger.LogStart("ReviewMngtController", "BeforeVersionComparision");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogEnd("ReviewMngtController", "BeforeVersionComparision");
            return operationResult;
        }

        /// <summary>
        /// Content will be returned in string format to the section module, to initiate document layout optimization 
        /// and refreshing the control container with the response data
        /// </summary>
        /// <param name="contentData">smart docs section collection serialized as string</param>
        /// <returns>Returns the review response items of the sections</returns>
        public OperationResult AfterVersionComparision(string contentData)
        {
            DebugLogger.LogStart("ReviewMngtController", "BeforeVersionComparision");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            // Failure is returned for empty content, for content that does not deserialize, or for
            // an empty section collection. CancelledByUser, which hands this response to the
            // caller, is reported only when at least one section is present.
            if (!string.IsNullOrEmpty(contentData))
            {
                // The content is a serialized SmartDocsSectionCollection; a null from Deserialize
                // is covered by the check below.
                var sectionsCollection = CommonUtility.Deserialize<SmartDocsSectionCollection>(contentData);
                if (sectionsCollection != null && sectionsCollection.Count > 0)
                {
                    List<ReviewResponseItemInfo> reviewResponseItems = new List<ReviewResponseItemInfo>();
                    // Each section is wrapped in its own ReviewResponseItemInfo, so three sections
                    // give three items in the same order.
                    foreach (var section in sectionsCollection)
                    {
                        ReviewResponseItemInfo itemInfo = new ReviewResponseItemInfo
                        {
                            SmartDocsSection = section
                        };
                        reviewResponseItems.Add(itemInfo);
                    }

                    // The success flag is always true here, since this branch runs only when at
                    // least one section was found.
                    JsonResult jsonResult = Json(new CustomJSonClass<bool, List<ReviewResponseItemInfo>>(success: true, result: reviewResponseItems), JsonRequestBehavior.AllowGet);
                    // The JSON serializer has a default size limit that large section content
                    // could exceed; raising it to int.MaxValue allows the whole collection to be
                    // serialized.
                    jsonResult.MaxJsonLength = int.MaxValue;

                    // The JSON result travels inside the OperationResult under the CancelledByUser
                    // status.
                    operationResult = new OperationResult(OperationStatusTypes.CancelledByUser, jsonResult);
                }
            }
            DebugLogger.LogEnd("ReviewMngtController", "BeforeVersionComparision");
            return operationResult;
        }

        /// <summary>
        /// Returns a Failed result and does no other work.
        /// </summary>
        public OperationResult BeforeOpenVersion()
        {
            DebugLogger.LogStart("ReviewMngtController", "BeforeVersionComparision");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogEnd("ReviewMngtController", "BeforeVersionComparision");
            return operationResult;
        }

        /// <summary>
        /// contentData is not read; the result is always Failed.
        /// </summary>
        public OperationResult AfterOpenVersion(string contentData)
        {
            DebugLogger.LogStart("ReviewMngtController", "BeforeVersionComparision");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogEnd("ReviewMngtController", "BeforeVersionComparision");
            return operationResult;
        }

        /// <summary>
        /// Only the modified section data should be  sent to the server
        /// </summary>
        public OperationResult BeforeCreateVersion()
        {
            // Returns a Failed result and does not filter section data.
            DebugLogger.LogStart("ReviewMngtController", "BeforeVersionComparision");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogEnd("ReviewMngtController", "BeforeVersionComparision");
            return operationResult;
        }

        /// <summary>
        /// Function to be called after the section version is created, version history should be updated with new version
        /// </summary>
        public OperationResult AfterCreateVersion()
        {
            // Returns a Failed result; no version history is updated here.
            DebugLogger.LogStart("ReviewMngtController", "BeforeVersionComparision");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogEnd("ReviewMngtController", "BeforeVersionComparision");
            return operationResult;
        }

        /// <summary>
        /// Adding legacy review in Mongo 
        /// </summary>
        /// <param name="reviewId">The ReviewId</param>
        /// <returns>Success or failure information  of adding legacy review</returns>
        public JsonResult AddLegacyReviewInMongo(string reviewId)
        {
            // Adds the review to the document store through the service and, on success, marks it
            // in the session review lists so the page need not reload them.
            DebugLogger.LogStart("ReviewMngtController", "AddLegacyReviewInMongo");
            // The request thread blocks on .Result until the service call completes or times out.
            var statusCode = AddLegacyReviewInMongoTask(reviewId).Result;
            var error = false;
            var errorMessage = string.Empty;
            // A review that is already in the store counts as success, so repeating the action on
            // the same review gives the same success message.
            if (statusCode == WAStatusCode.Ok ||
                statusCode == WAStatusCode.ReviewAlreadyExistsInMongo)
            {
                error = false;
                // Only the first review whose id string equals reviewId is marked in each
                // collection; the same review may appear in both lists, so both are searched.
                foreach (var review in AssignToMeReviewRequestInfoCollection)
                {
                    if (review.ReviewId.ToString() == reviewId)
                    {
                        review.ExistsInMongo = true;
                        break;
                    }
                }
                // The My Reviews collection is searched separately from the Assigned To Me
                // collection above, so each list marks its own copy.
                foreach (var review in MyReviewRequestInfoCollection)
                {
                    if (review.ReviewId.ToString() == reviewId)
                    {
                        review.ExistsInMongo = true;
                        break;
                    }
                }
                // The message is set even when the review was in neither session list.
                errorMessage = "This review has been successfully updated.";
            }
            else
            {
                // Any other status, including UndefinedError from a failed call, is turned into a
                // user message by ExceptionHelper.ReportException.
                error = true;
                errorMessage = ExceptionHelper.ReportException(statusCode);
            }
            // shouldShowpopup carries the error flag, so a pop-up is requested only on failure.
            var result = Json(new CustomJSonClass<bool, string>(shouldShowpopup: error, messageContent: errorMessage), JsonRequestBehavior.AllowGet);
            DebugLogger.LogEnd("ReviewMngtController", "AddLegacyReviewInMongo");
            return result;
        }

        /// <summary>
        /// Calls the review management service to add one legacy review and returns its status
        /// code; every failure path ends with UndefinedError or a status from the service rather
        /// than an exception.
        /// </summary>
        private async Task<WAStatusCode> AddLegacyReviewInMongoTask(string id)
        {
            DebugLogger.LogStart("ReviewMngtController", "AddLegacyReviewInMongoTask");
            // UndefinedError is returned whenever no status is read from a successful response.
            var serviceStatusCode = WAStatusCode.UndefinedError;
            try
            {
                // The base service address comes from the "ServiceAddress" app setting; a missing
                // value makes the Uri constructor throw, which the outer catch logs.
                string serverURL = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new HttpClient())
                {
                    // The request below also builds a full URL from serverURL, so BaseAddress is
                    // not relied on to resolve it.
                    client.BaseAddress = new Uri(serverURL);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // The timeout is ten minutes, longer than HttpClient's 100-second default.
                    client.Timeout = new TimeSpan(0, 10, 00);
                    // The review id is appended to the query string as given, and .Result blocks
                    // inside this async method until the response arrives.
                    var response = client.GetAsync(serverURL + "/Services/ReviewManagementService.svc/reviews/addLegacyReviewToMongo" + "?reviewId=" + id).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // On a success status the body is read as the WAStatusCode that the caller
                        // checks.
                        serviceStatusCode = await response.Content.ReadAsAsync<WAStatusCode>();
                    }
                    else
                    {
                        try
                        {
                            // On an error status the body is read as ExceptionDetails into the
                            // shared mLastExceptionOccured field; a body that cannot be read that
                            // way is logged and left unread.
                            mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        }
                        catch (Exception exp)
                        {
                            DebugLogger.LogError(exp);
                        }
                        // With no error details, EnsureSuccessStatusCode throws
                        // HttpRequestException for the failed status, which the outer catch logs;
                        // with details, only the details are logged. Either way UndefinedError is
                        // returned.
                        if (mLastExceptionOccured == null)
                            response.EnsureSuccessStatusCode();
                        else
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                    }
                }

            }
            catch (AggregateException ex)
            {
                // Errors from blocking .Result calls arrive wrapped in AggregateException, so the
                // inner exception is logged when there is one.
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ReviewMngtController", "AddLegacyReviewInMongoTask");
            // The caller receives the service's code on success and UndefinedError after any
            // logged failure.
            return serviceStatusCode;
        }
        #endregion
    }
}
