/*
 * Two review operations that read the collection identity from mPersistenceServer.ServerSettings.
 * GetResponseCustomStateCollection chooses which review management settings to read. When the
 * configuration state has the Collection flag, it uses the collection whose id matches the
 * server's "collectionId" setting; otherwise it uses the global user settings. It returns their
 * review response actions. RequestMacroReview copies a macro request into a new
 * ReviewMacroMetaInfo stamped with the collection id and name, then adds it to the macro
 * collection through MongoMetaModelHelper. RequestMacroReview parses the "collectionId" setting as
 * a GUID, so that setting must hold one.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation.Mongo;
using System;
using System.Collections.Generic;

namespace torneTo.BAL
{
    /// <summary>
    /// The review jobs ReviewManagementService asks for that no other part of the repository does.
    /// </summary>
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        /// <summary>
        /// The response custom states configured for reviews (the collection's review settings, else
        /// the global ones), as config fields; null for another key or when no settings are found.
        /// </summary>
        public List<ConfigField> GetResponseCustomStateCollection(string key)
        {
            DebugLogger.LogStart("ReviewRepository", "GetResponseCustomStateCollection");
            // Stays null, and is returned as null, when the settings are missing, the key does not
            // match, or no response actions are configured.
            List<ConfigField> customStates = null;
            RootSettings settings = SettingsHelper.iG4TFSSettings;
            // The key must equal the response-custom-state constant ignoring case; a null key
            // compares unequal, so it yields null.
            if (settings != null && string.Compare(key, CommonUtility.CONST_REVIEW_RESPONSE_CUSTOM_STATE, StringComparison.OrdinalIgnoreCase) == 0)
            {
                ReviewManagementSettings reviewManagementSettings = null;
                // In collection mode only the collection's settings are consulted: if no
                // collection matches, the result is null and the global settings are not tried.
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Collection))
                {
                    // The `as string` cast turns a non-string setting value into null.
                    string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                    // Case-sensitive, culture-aware match on the id; the first matching collection
                    // wins, and Find returns null when none matches.
                    CollectionSettings collectionSettings = settings.CollectionSettings.Find(cs => string.Compare(cs.Id, collectionId, StringComparison.CurrentCulture) == 0);
                    CommonUtility.SetDefaultValuesToEmptyFeaturesInCollectionSettings(collectionSettings);
                    if (collectionSettings != null)
                        reviewManagementSettings = collectionSettings.UserSettings.ReviewManagementSettings as ReviewManagementSettings;
                }
                else
                {
                    reviewManagementSettings = settings.UserSettings.ReviewManagementSettings as ReviewManagementSettings;
                }

                // The `as` cast above leaves null when the stored settings are of another type,
                // which also gives a null result.
                if (reviewManagementSettings != null && reviewManagementSettings.ReviewResponseActions != null)
                {
                    customStates = reviewManagementSettings.ReviewResponseActions.ConfigField;
                }
            }

            DebugLogger.LogEnd("ReviewRepository", "GetResponseCustomStateCollection");
            return customStates;
        }

        /// <summary>
        /// Saves a review macro (a template for review requests) for the connected collection, where
        /// GetAllReviewMacros finds it.
        /// </summary>
        public bool RequestMacroReview(ReviewMacroRequest reviewMacroRequest)
        {
            DebugLogger.LogStart("ReviewRepository", "RequestMacroReview");
            int defaultDueDateValue;
            // A failed parse leaves 0, so an empty, non-numeric or out-of-range value such as
            // "abc" or "3000000000" gives a default due date of 0, while "7" gives 7.
            int.TryParse(reviewMacroRequest.DefaultDueDateValue, out defaultDueDateValue);
            // Each call gets a fresh id, so saving the same request twice stores two macros; new
            // Guid throws if the collectionId setting is null or not in GUID format, before
            // anything is stored.
            ReviewMacroMetaInfo reviewMacroMetaInfo = new ReviewMacroMetaInfo()
            {
                id = Guid.NewGuid(),
                CollectionId = new Guid(mPersistenceServer.ServerSettings.Settings["collectionId"] as string),
                CollectionName = mPersistenceServer.ServerSettings.Settings["collectionName"] as string,
                MacroTitle = reviewMacroRequest.MacroTitle,
                Subject = reviewMacroRequest.Subject,
                Prefix = reviewMacroRequest.Prefix,
                Postfix = reviewMacroRequest.Postfix,
                Description = reviewMacroRequest.Description,
                Tag = reviewMacroRequest.Tag,
                ShowReviewPopUp = reviewMacroRequest.ShowReviewPopUp,
                NavigateReview = reviewMacroRequest.NavigateReview,
                WorkItemType = reviewMacroRequest.WorkItemType,
                StakeHolders = reviewMacroRequest.StakeHolders,
                Approvers = reviewMacroRequest.Approvers,
                PickUsersWorkItemFields = reviewMacroRequest.PickUsersWorkItemFields,
                WorkItemFieldsForStakeholders = reviewMacroRequest.WorkItemFieldsForStakeholders,
                WorkItemFieldsForApprovers = reviewMacroRequest.WorkItemFieldsForApprovers,
                DefaultDueDateValue = defaultDueDateValue,
                ApproveAsPackage = reviewMacroRequest.ApproveAsPackage,
                ReAuthRequired = reviewMacroRequest.ReAuthRequired,
                AutoCloseRuleApplied = reviewMacroRequest.AutoCloseRuleApplied,
                PreState = reviewMacroRequest.PreState,
                PostState = reviewMacroRequest.PostState,
                StateUpdationTime = reviewMacroRequest.StateUpdationTime
            };
            OperationResult result = MongoMetaModelHelper.AddMongoMetaModel(ReviewMacroMetaInfo.MacroCollectionName, reviewMacroMetaInfo);
            DebugLogger.LogEnd("ReviewRepository", "RequestMacroReview");
            // Any status other than Success reports false.
            return result.OperationStatus == OperationStatusTypes.Success;
        }
    }
}
