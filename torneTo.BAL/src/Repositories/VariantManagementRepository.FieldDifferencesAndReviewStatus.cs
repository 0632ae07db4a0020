/*
 * Builds HTML track-change views of a section and stamps review outcomes onto version metadata.
 * GetDifferenceInFields diffs indent, title, description, update id, type and properties of an old
 * section against a latest one and writes the markup back into the old section object.
 * CompareMultiFields does the property list, and most field comparisons go through GetDifference,
 * a thin wrapper over HtmlDiff. GetReviewStatus finds one version in a package, loads its linked
 * review through ReviewRepository with the request's token header, then serializes a status and a
 * signature flag back into that version's link data.
 */
using System;
using System.Collections.Generic;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using Newtonsoft.Json;
using SFUtility;
using System.Web;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// Repository class for the Variant Management, Show Differences and Show Track Changes
    /// </summary>
    public partial class VariantManagementRepository : IContentModel, ISaveAsTemplateComponent, IVersionManagement, IRollback, IIndexableMongoMeta, ISyncToSourceControl
    {
        #region GetDifferenceInFields
        /// <summary>
        /// Get difference in section level fields like Title, Description, Indent and properties
        /// </summary>
        /// <param name="oldSection">Old section object</param>
        /// <param name="latestSection">Latest section object</param>
        /// <returns>SmartDocs section objects with difference in Title, Description, Properties as HTML diff</returns>
        private SmartDocsSection GetDifferenceInFields(SmartDocsSection oldSection, SmartDocsSection latestSection)
        {
            Web.Common.DebugLogger.LogStart(nameof(VariantManagementRepository), "GetDifferenceInField");
            // modifiedSection is the same object as oldSection, so each assignment below
            // overwrites the old section in place. Every old value is read before its own field is
            // replaced, and the caller gets the old instance back.
            SmartDocsSection modifiedSection = oldSection;
            try
            {
                // For a deleted section, both sides of the title comparison are the latest title
                // and the description is compared empty to empty. Only the indent is diffed old
                // against new.
                if (latestSection.IsDeleted)
                {
                    modifiedSection.IndentString = GetDifference(oldSection.IndentString, latestSection.IndentString);
                    modifiedSection.Title = GetDifference(HttpUtility.HtmlEncode(latestSection.Title),
                        HttpUtility.HtmlEncode(latestSection.Title));
                    modifiedSection.Description = GetDifference(string.Empty, string.Empty);
                    modifiedSection.IsDeleted = latestSection.IsDeleted;
                }
                else
                {
                    modifiedSection.IndentString =
                        GetDifference(oldSection.IndentString, latestSection.IndentString);
                    modifiedSection.Title = GetDifference(HttpUtility.HtmlEncode(oldSection.Title),
                        HttpUtility.HtmlEncode(latestSection.Title));
                    modifiedSection.Description =
                        GetDifference(oldSection.Description, latestSection.Description);
                    // The numeric ids are diffed as strings, so the result may hold markup instead
                    // of a number.
                    var updateId = GetDifference(oldSection.UpdateId.ToString(), latestSection.UpdateId.ToString());
                    int intUpdateId;
                    // A bare number, as when both ids are 5 and the diff adds no markup, stays in
                    // UpdateId. Any other result, such as one with change tags, is kept as text in
                    // UpdateIdTemplate.
                    if (int.TryParse(updateId, out intUpdateId))
                    {
                        modifiedSection.UpdateId = intUpdateId;
                    }
                    else
                    {
                        modifiedSection.UpdateIdTemplate = updateId;
                    }

                    modifiedSection.IsDeleted = latestSection.IsDeleted;
                    // Type is diffed only when the latest section is flagged as a work item type
                    // change; otherwise the old type is left as it is.
                    if (latestSection.IsWiTypeChange)
                    {
                        modifiedSection.Type = GetDifference(HttpUtility.HtmlEncode(oldSection.Type),
                            HttpUtility.HtmlEncode(latestSection.Type));
                    }

                    // oldSection and modifiedSection are one object here, so the property list
                    // being compared is the same list that receives the results.
                    CompareMultiFields(oldSection, latestSection, modifiedSection); //Compare Multi Feilds
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so the caller gets the section with whatever
                // fields were set before the failure.
                Web.Common.DebugLogger.LogError(ex);
            }

            Web.Common.DebugLogger.LogEnd(nameof(VariantManagementRepository), "GetDifferenceInField");
            return modifiedSection;
        }

        /// <summary>
        /// Compare Multi Fields
        /// </summary>
        /// <param name="oldSection">Old section</param>
        /// <param name="latestSection">Latest section</param>
        /// <param name="section">modified section</param>
        private void CompareMultiFields(SmartDocsSection oldSection, SmartDocsSection latestSection,
            SmartDocsSection section)
        {
            // Properties are matched by ReferenceName. With latest properties present, each one is
            // either diffed against its old match or added as new, and old ones with no match are
            // then marked as removed.
            if (latestSection.Properties != null && latestSection.Properties.Count > 0)
            {
                foreach (var property in latestSection.Properties)
                {
                    if (section.Properties == null)
                        section.Properties = new WorkItemPropertiesCollection();

                    // section.Properties is the old list, so this finds the old property with the
                    // same ReferenceName.
                    var oldProperty = section.Properties.Find(delegate(WorkItemProperties prop)
                    {
                        return string.Compare(prop.ReferenceName, property.ReferenceName, StringComparison.InvariantCulture) == 0;
                    });
                    if (oldProperty != null)
                    {
                        // The diff replaces the old value, and the name is left untouched.
                        oldProperty.PropertyValue = GetDifference(oldProperty.PropertyValue, property.PropertyValue);
                    }
                    else
                    {
                        // A property that exists only in the latest section gets its name and
                        // value wrapped in a green ins tag. The name is HTML-encoded but the value
                        // is not, and the latest property object itself is changed and appended to
                        // the old list.
                        property.PropertyName = string.Format("{0}{1}{2}",
                            "<ins style='color: #0ebb25; text-decoration: none;'>", HttpUtility.HtmlEncode(property.PropertyName), "</ins>");
                        property.PropertyValue = string.Format("{0}{1}{2}",
                            "<ins style='color: #0ebb25; text-decoration: none;'>", property.PropertyValue, "</ins>");
                        section.Properties.Add(property);
                    }
                }

                // This walk also sees the properties just appended, but those exist in the latest
                // list and are left alone.
                foreach (WorkItemProperties oldProperty in section.Properties)
                {
                    if (latestSection.Properties != null)
                    if (!latestSection.Properties.Exists(delegate(WorkItemProperties newProperty)
                    {
                        return string.Compare(newProperty.ReferenceName, oldProperty.ReferenceName,
                                   StringComparison.InvariantCulture) == 0;
                    }))
                    {
                        // A property missing from the latest section is diffed against an empty
                        // string, which renders all of its text as removed.
                        oldProperty.PropertyName = GetDifference(HttpUtility.HtmlEncode(oldProperty.PropertyName), string.Empty);
                        oldProperty.PropertyValue = GetDifference(oldProperty.PropertyValue, string.Empty);
                    }
                }
            }
            else if (section.Properties != null)
            {
                // When the latest section has no properties, every existing old property is
                // rendered as removed.
                foreach (var oldProperty in section.Properties)
                {
                    if (oldProperty != null)
                    {
                        oldProperty.PropertyName = GetDifference(HttpUtility.HtmlEncode(oldProperty.PropertyName), string.Empty);
                        oldProperty.PropertyValue = GetDifference(oldProperty.PropertyValue, string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Get Difference (HTML Diff) b/w two strings (used in Previous and Latest Versions)
        /// </summary>
        /// <param name="oldValue">Old Value</param>
        /// <param name="newValue">New Value</param>
        /// <returns>Return Difference as HTML diff</returns>
        private string GetDifference(string oldValue, string newValue)
        {
            Web.Common.DebugLogger.LogStart(nameof(VariantManagementRepository), nameof(GetDifference));
            try
            {
                // Only when both values are null is null returned. If just one is null, it still
                // goes to HtmlDiff.
                if (oldValue == null && newValue == null)
                    return null;

                string result = new HtmlDiff(oldValue, newValue).getCompareString();
                Web.Common.DebugLogger.LogEnd(nameof(VariantManagementRepository), nameof(GetDifference));
                return result;
            }
            catch (Exception ex)
            {
                // On failure the caller gets an empty string, so that field shows as blank instead
                // of an error.
                Web.Common.DebugLogger.LogError(ex);
                Web.Common.DebugLogger.LogEnd(nameof(VariantManagementRepository), nameof(GetDifference));
                return string.Empty;
            }
        }
        #endregion
        
        #region GetReviewStatus
        /// <summary>
        /// Gets the Review Status for a section 
        /// </summary>
        /// <param name="versionPackage">Version Package</param>
        /// <param name="versionId">Version Id</param>
        private void GetReviewStatus(RevVersionPackage versionPackage, string versionId)
        {
            Web.Common.DebugLogger.LogStart(nameof(VariantManagementRepository), nameof(GetReviewStatus));
            // The method returns nothing. Its only output is the rewritten LinkComponentData of
            // the matching version.
            if (versionPackage != null && versionPackage.FileVersions != null &&
                versionPackage.FileVersions.Versions.Count > 0)
            {
                foreach (VersionMeta version in versionPackage.FileVersions.Versions)
                {
                    // Only the first version whose id matches is handled; every path inside this
                    // block ends at a break.
                    if (string.Compare(version.VersionId, versionId, StringComparison.CurrentCulture) == 0)
                    {
                        // A version without link data keeps its status unchanged.
                        if (string.IsNullOrEmpty(version.LinkComponentData)) break;
                        // The review lookup is authorized with the token header of the current
                        // HTTP request, so this needs a live request context.
                        string token = HttpContext.Current.Request.Headers["tokenkey"];
                        ReviewRepository reviewRepository = new ReviewRepository(this.mPersistenceServer, token);
                        // The link data is parsed as dynamic JSON, and only a positive reviewId
                        // leads to a review lookup.
                        dynamic revMetaInfo = JsonConvert.DeserializeObject(version.LinkComponentData);
                        if (revMetaInfo != null && revMetaInfo.reviewId != null &&
                            revMetaInfo.reviewId > 0)
                        {
                            ReviewMetaInfo revMetaDetails =
                                reviewRepository.GetReviewMetaInfoFromMongo(Convert.ToInt32(revMetaInfo.reviewId), true);

                            // If no review record is found, the version is left untouched.
                            if (revMetaDetails == null) break;
                            // Get Reviewer Information
                            List<ReviewersInfo> ReviewerInfo = reviewRepository.GetReviwersInfo(revMetaDetails);
                            int ApproversCount = revMetaDetails.Approvers.Count;
                            int StackHoldersCount = revMetaDetails.StakeHolders.Count;

                            // Precedence: cancelled wins, then closed with one of the four
                            // rejection outcomes gives Rejected. Any other closed review takes its
                            // status from reviewer responses weighed by the approver and
                            // stakeholder counts. An open review is Active.
                            version.Status = "Incomplete";
                            if ((revMetaDetails.IsCancelled ?? false))
                                version.Status = "Cancelled";
                            else if (revMetaDetails.State == ReviewStates.Closed)
                            {
                                if (revMetaDetails.CloseReviewStatus == ClosedReviewStatus.Rejected ||
                                    revMetaDetails.CloseReviewStatus == ClosedReviewStatus.ForcedRejectedPartialResponse ||
                                    revMetaDetails.CloseReviewStatus == ClosedReviewStatus.ForcedRejectedOfflineMode
                                    || revMetaDetails.CloseReviewStatus == ClosedReviewStatus.ForcedRejectedEditorsPickDyet)
                                {
                                    version.Status = "Rejected";
                                }
                                else
                                {
                                    version.Status = reviewRepository.GetReviewResponseState(ReviewerInfo,
                                        ApproversCount,
                                        StackHoldersCount);
                                }
                            }
                            else
                                version.Status = "Active";

                            // The flag is true only when there is at least one approver and the
                            // status is Rejected, Approved, Active or Incomplete. For example, a
                            // cancelled review or one with zero approvers gives false.
                            bool isApprovalSignatureAllowed = false;
                            if (ApproversCount > 0)
                            {
                                
                                if (version.Status == "Rejected" ||
                                           version.Status == "Approved" 
                                           || version.Status == "Active" || version.Status == "Incomplete")
                                {
                                    isApprovalSignatureAllowed = true;
                                }                                                              

                            }
                            // The flag is added as a new property of the parsed JSON object;
                            // JObject.Add rejects a key that is already present.
                            revMetaInfo.Add("isApprovalSignatureAllowed", isApprovalSignatureAllowed);
                            // Serializing again puts the flag into the stored link data for
                            // whoever reads this version next.
                            version.LinkComponentData = JsonConvert.SerializeObject(revMetaInfo);
                        }
                        break;
                    }
                }
            }

            Web.Common.DebugLogger.LogEnd(nameof(VariantManagementRepository), nameof(GetReviewStatus));
        }
        #endregion
    }
}
