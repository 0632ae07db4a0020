/*
 * Defines the data contracts used when two work items, or two revisions of one, are compared, plus
 * two static helpers. WorkItemsToCompare carries the inputs for both sides.
 * WorkItemComparisonResult and WorkItemPartsComparisonResult carry the outcome, each embedding a
 * WorkItemBasicsComparisonResult alongside field, attachment and link result collections.
 * RevisionInfo describes one revision and labels its number with a review state. SharedUtility
 * filters attachment results down to those whose status is not None and rewrites test-case step
 * markup as an HTML table. Every data contract here uses an empty namespace and explicit member
 * names, so the serialized keys come from the Name strings rather than from the property names.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace torneTo.Web.UI.RequirementToolKit.Models
{
    /// <summary>
    /// One revision of a work item. Members without DataMember, such as RevisionAndReviewStatus and
    /// ReviewStatus, are left out of data-contract serialization.
    /// </summary>
    [Serializable]
    [DataContract(Name = "RevisionInfo", Namespace = "")]
    public class RevisionInfo
    {
        [DataMember(Name = "Id")]
        public int Id { get; set; }
        [DataMember(Name = "RevisionNumber")]
        public int RevisionNumber { get; set; }
        [DataMember(Name = "RevisionUpdateId")]
        public int RevisionUpdateId { get; set; }
        [DataMember(Name = "LastChangedBy")]
        public string LastChangedBy { get; set; }
        /// <summary>
        /// Both change dates are plain strings, so this type does no parsing or time-zone
        /// conversion of them.
        /// </summary>
        [DataMember(Name = "LastChangedDate")]
        public string LastChangedDate { get; set; }
        [DataMember(Name = "LastChangedDateOriginal")]
        public string LastChangedDateOriginal { get; set; }
        [DataMember(Name = "State")]
        public string State { get; set; }

        /// <summary>
        /// Serialized as "responderType", with a lower-case first letter unlike most keys here. It
        /// selects the label that RevisionAndReviewStatus appends.
        /// </summary>
        [DataMember(Name = "responderType")]
        public ResponderType ResponderType { get; set; }

        /// <summary>
        /// Built on each read rather than stored. Approver appends " (Approved)", Reviewer appends
        /// " (Reviewed)", and ApproverAndReviewer appends " (Approved/Reviewed)"; any other
        /// responder type yields the bare number. Example: RevisionNumber 4 with Reviewer gives "4
        /// (Reviewed)".
        /// </summary>
        public string RevisionAndReviewStatus
        {
            get
            {
                // The empty default is always replaced by one of the four branches below.
                string revisionAndReviewStatus = string.Empty;
                if (this.ResponderType == ResponderType.Approver)
                    revisionAndReviewStatus = this.RevisionNumber + " (Approved)";
                else if (this.ResponderType == ResponderType.Reviewer)
                    revisionAndReviewStatus = this.RevisionNumber + " (Reviewed)";
                else if (this.ResponderType == ResponderType.ApproverAndReviewer)
                    revisionAndReviewStatus = this.RevisionNumber + " (Approved/Reviewed)";
                else
                    revisionAndReviewStatus = this.RevisionNumber.ToString();

                return revisionAndReviewStatus;
            }
        }

        /// <summary>
        /// These review entries are serialized, while the plain ReviewStatus string below has no
        /// DataMember and so is not part of the contract.
        /// </summary>
        [DataMember(Name = "listReviewStatus")]
        public List<ReviewStatus> ListReviewStatus { get; set; }

        public string ReviewStatus { get; set; }
    }

    /// <summary>
    /// Side-by-side summary of two work items: paired First/Second members for id, revision,
    /// creator, created and changed details and type, plus one FieldComparisonResult per compared
    /// field.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WorkItemBasicsComparisonResult", Namespace = "")]
    public class WorkItemBasicsComparisonResult
    {
        [DataMember(Name = "FirstWorkItemId")]
        public int FirstWorkItemId { get; set; }

        [DataMember(Name = "SecondWorkItemId")]
        public int SecondWorkItemId { get; set; }

        [DataMember(Name = "FirstWorkItemRevisionNumber")]
        public int FirstWorkItemRevisionNumber { get; set; }

        [DataMember(Name = "SecondWorkItemRevisionNumber")]
        public int SecondWorkItemRevisionNumber { get; set; }

        [DataMember(Name = "FirstWorkItemCreatedBy")]
        public string FirstWorkItemCreatedBy { get; set; }

        [DataMember(Name = "SecondWorkItemCreatedBy")]
        public string SecondWorkItemCreatedBy { get; set; }

        /// <summary>
        /// Created and changed dates are strings, so any formatting happens before they are stored
        /// here.
        /// </summary>
        [DataMember(Name = "FirstWorkItemCreatedDate")]
        public string FirstWorkItemCreatedDate { get; set; }

        [DataMember(Name = "SecondWorkItemCreatedDate")]
        public string SecondWorkItemCreatedDate { get; set; }

        [DataMember(Name = "LatestRevisonNumber")]
        public int LatestRevisonNumber { get; set; }

        [DataMember(Name = "FirstWorkItemChangedBy")]
        public string FirstWorkItemChangedBy { get; set; }

        [DataMember(Name = "FirstWorkItemChangedDate")]
        public string FirstWorkItemChangedDate { get; set; }

        [DataMember(Name = "SecondWorkItemChangedBy")]
        public string SecondWorkItemChangedBy { get; set; }

        [DataMember(Name = "SecondWorkItemChangedDate")]
        public string SecondWorkItemChangedDate { get; set; }

        /// <summary>
        /// A separate display string for the second item's changed date, kept next to
        /// SecondWorkItemChangedDate rather than replacing it.
        /// </summary>
        [DataMember(Name = "SecondWorkItemChangedDateForDisplay")]
        public string SecondWorkItemChangedDateForDisplay { get; set; }

        [DataMember(Name = "FirstWorkItemType")]
        public string FirstWorkItemType { get; set; }

        [DataMember(Name = "SecondWorkItemType")]
        public string SecondWorkItemType { get; set; }

        /// <summary>
        /// Each compared field has its own member, so comparing another field means adding a
        /// property and a DataMember name here.
        /// </summary>
        [DataMember(Name = "TitleFieldComparisonResult")]
        public FieldComparisonResult TitleFieldComparisonResult { get; set; }

        [DataMember(Name = "WorkItemTypeComparisonResult")]
        public FieldComparisonResult WorkItemTypeComparisonResult { get; set; }

        [DataMember(Name = "AssignedToComparisonResult")]
        public FieldComparisonResult AssignedToComparisonResult { get; set; }

        [DataMember(Name = "StateFieldComparisonResult")]
        public FieldComparisonResult StateFieldComparisonResult { get; set; }

        [DataMember(Name = "ReasonFieldComparisonResult")]
        public FieldComparisonResult ReasonFieldComparisonResult { get; set; }

        [DataMember(Name = "AreaPathFieldComparisonResult")]
        public FieldComparisonResult AreaPathFieldComparisonResult { get; set; }

        [DataMember(Name = "IterationFieldComparisonResult")]
        public FieldComparisonResult IterationFieldComparisonResult { get; set; }

        [DataMember(Name="DescriptionFieldComparisonResult")]
        public FieldComparisonResult DescriptionFieldComparisonResult { get; set; }

        [DataMember(Name = "TestCaseStepsFieldComparisonResult")]
        public FieldComparisonResult TestCaseStepsFieldComparisonResult { get; set; }

        /// <summary>
        /// This is the status for the whole item, apart from the per-field results. Its key,
        /// "workItemStatusComparisonResult", and the keys "baselineName" and "isWorkItemDeleted"
        /// start lower-case, so clients must use the exact casing.
        /// </summary>
        [DataMember(Name = "workItemStatusComparisonResult")]
        public ComparisonResultEnum WorkItemStatusComparisonResult { get; set; }

        [DataMember(Name = "baselineName")]
        public string BaselineName { get; set; }

        [DataMember(Name="TestCaseParameterFieldComparisonResult")]
        public FieldComparisonResult TestCaseParameterFieldComparisonResult { get; set; }

        [DataMember(Name = "isWorkItemDeleted")]
        public bool IsWorkItemDeleted { get; set; }
    }

    /// <summary>
    /// Full result of comparing two work items: both WorkItemInfo objects, field, attachment and
    /// link result collections, an overall status, and the embedded basics summary.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WorkItemComparisonResult", Namespace = "")]
    public class WorkItemComparisonResult
    {
        [DataMember(Name = "FirstWorkItem")]
        public WorkItemInfo FirstWorkItem { get; set; }

        [DataMember(Name = "SecondWorkItem")]
        public WorkItemInfo SecondWorkItem { get; set; }

        [DataMember(Name = "FieldComparisonResultList")]
        public FieldComparisonResultCollection FieldComparisonResultList { get; set; }

        [DataMember(Name = "AttachmentComparisonResultList")]
        public AttachmentComparisonResultCollection AttachmentComparisonResultList { get; set; }

        [DataMember(Name = "LinkComparisonResultList")]
        public LinkComparisonResultCollection LinkComparisonResultList { get; set; }

        [DataMember(Name = "FirstWILatestRevisionNumber")]
        public int FirstWILatestRevisionNumber { get; set; }

        [DataMember(Name = "WorkItemComparisonStatus")]
        public WorkItemComparisonResultEnum WorkItemComparisonStatus { get; set; }

        [DataMember(Name = "WorkItemBasicsComparisonResultProp")]
        public WorkItemBasicsComparisonResult WorkItemBasicsComparisonResultProp { get; set; }

        /// <summary>
        /// Computed on read and not a data member; it returns the enum member's name, or the number
        /// as digits for an undefined value.
        /// </summary>
        public string WorkItemComparisonStatusString
        {
            get { return this.WorkItemComparisonStatus.ToString(); }
        }
        
        /// <summary>
        /// Link results are kept both as a LinkComparisonResultCollection and as view collections,
        /// the latter in full and summarized forms.
        /// </summary>
        [DataMember(Name = "LinkComparisonResultViewList")]
        public LinkComparisonResultViewCollection LinkComparisonResultViewList { get; set; }

        /// <summary>
        /// SharedUtility.GetSummarizeAttachmentComparisonResultList returns a collection of this
        /// type that keeps only entries whose status is not None.
        /// </summary>
        [DataMember(Name = "AttachmentComparisonResultSummarizeList")]
        public AttachmentComparisonResultCollection AttachmentComparisonResultSummarizeList { get; set; }

        [DataMember(Name = "LinkComparisonResultSummarizeViewList")]
        public LinkComparisonResultViewCollection LinkComparisonResultSummarizeViewList { get; set; }

        /// <summary>
        /// Uses the same key, "isWorkItemDeleted", as WorkItemBasicsComparisonResult and
        /// WorkItemPartsComparisonResult.
        /// </summary>
        [DataMember(Name= "isWorkItemDeleted")]
        public bool IsWorkItemDeleted { get; set; }

        [DataMember(Name = "workItemLayoutInfo")]
        public WorkItemLayoutInfo WorkItemLayoutInfo { get; set; }

        
    }

    /// <summary>
    /// A text/value pair with no contract attributes, separate from the integer RevisionNumber
    /// property on RevisionInfo.
    /// </summary>
    public class RevisionNumber
    {
        public string Text { get; set; }
        public int Value { get; set; }
    }

    /// <summary>
    /// Carries the basics summary and the field, attachment and link-view collections, without the
    /// two WorkItemInfo objects, the plain link collection, the latest revision number or the
    /// overall status. Members it shares with WorkItemComparisonResult use the same keys, but the
    /// basics member is named "WorkItemBasicsComparison" here.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WorkItemPartsComparisonResult", Namespace = "")]
    public class WorkItemPartsComparisonResult
    {
        [DataMember(Name = "WorkItemBasicsComparison")]
        public WorkItemBasicsComparisonResult WorkItemBasicsComparison { get; set; }
        [DataMember(Name = "FieldComparisonResultList")]
        public FieldComparisonResultCollection FieldComparisonResultList { get; set; }
        [DataMember(Name = "AttachmentComparisonResultList")]
        public AttachmentComparisonResultCollection AttachmentComparisonResultList { get; set; }
        [DataMember(Name= "LinkComparisonResultViewList")]
        public LinkComparisonResultViewCollection LinkComparisonResultViewList { get; set; }
        [DataMember(Name = "AttachmentComparisonResultSummarizeList")]
        public AttachmentComparisonResultCollection AttachmentComparisonResultSummarizeList { get; set; }
        [DataMember(Name = "LinkComparisonResultSummarizeViewList")]
        public LinkComparisonResultViewCollection LinkComparisonResultSummarizeViewList { get; set; }
        
        [DataMember(Name = "isWorkItemDeleted")]
        public bool IsWorkItemDeleted { get; set; }

        [DataMember(Name = "workItemLayoutInfo")]
        public WorkItemLayoutInfo WorkItemLayoutInfo { get; set; }

    }


    /// <summary>
    /// Unlike the result types, this request contract has no [Serializable] attribute. Each side is
    /// given by an id, a revision id, an update id and an as-of string, and the second side mirrors
    /// the first.
    /// </summary>
    [DataContract(Name = "WorkItemsToCompare", Namespace = "")]
    public class WorkItemsToCompare
    {
        [DataMember(Name = "FirstWorkItemId")]
        public int FirstWorkItemId { get; set; }

        [DataMember(Name = "FirstWorkItemRevisionId")]
        public int FirstWorkItemRevisionId { get; set; }

        [DataMember(Name = "FirstWorkItemUpdateId")]
        public int FirstWorkItemUpdateId { get; set; }

        [DataMember(Name = "FirstWorkItemAsOf")]
        public string FirstWorkItemAsOf { get; set; }

        [DataMember(Name = "SecondWorkItemId")]
        public int SecondWorkItemId { get; set; }

        [DataMember(Name = "SecondWorkItemRevisionId")]
        public int SecondWorkItemRevisionId { get; set; }

        [DataMember(Name = "SecondWorkItemUpdateId")]
        public int SecondWorkItemUpdateId { get; set; }

        [DataMember(Name = "SecondWorkItemAsOf")]
        public string SecondWorkItemAsOf { get; set; }

        /// <summary>
        /// The members from here on are an option object, flags and strings that shape the
        /// comparison, such as which part to compare, the baseline labels and whether to summarize.
        /// </summary>
        [DataMember(Name = "MatchLinkTimeToFileCreationTime")]
        public MatchLinkTimeToFileCreationTime MatchLinkTimeToFileCreationTime { get; set; }

        [DataMember(Name = "ComparisonPart")]
        public string ComparisonPart { get; set; }

        [DataMember(Name = "FirstBaselineLabel")]
        public string FirstBaselineLabel { get; set; }

        [DataMember(Name = "SecondBaselineLabel")]
        public string SecondBaselineLabel { get; set; }

        [DataMember(Name = "IsSummarize")]
        public bool IsSummarize { get; set; }

        [DataMember(Name = "LinksFromBaseline")]
        public bool LinksFromBaseline { get; set; }

        [DataMember(Name = "CompareWithCurrentVersion")]
        public bool CompareWithCurrentVersion { get; set; }

        /// <summary>
        /// A float, so a non-whole offset such as 5.5 fits; this type does not fix the unit.
        /// </summary>
        [DataMember(Name = "TZOffset")]
        public float TZOffset { get; set; }

        [DataMember(Name = "RemoveCurrentVersion")]
        public bool RemoveCurrentVersion { get; set; }

        /// <summary>
        /// Created dates and ids for the two items are held as strings, separate from the integer
        /// work item ids above.
        /// </summary>
        [DataMember(Name = "item1CreatedDate")]
        public string Item1CreatedDate { get; set; }

        [DataMember(Name = "item2CreatedDate")]
        public string Item2CreatedDate { get; set; }

        [DataMember(Name = "isCompareProperties")]
        public bool IsCompareProperties { get; set; }

        [DataMember(Name = "isShowAllField")]
        public bool IsShowAllField { get; set; }

        [DataMember(Name = "componentName")]
        public string ComponentName { get; set; }

        /// <summary>
        /// The contextual members are IsContextualComparison, ComponentName and ContextSection, the
        /// last typed as SmartDocsSection.
        /// </summary>
        [DataMember(Name = "isContextualComparison")]
        public bool IsContextualComparison { get; set; }

        [DataMember(Name = "item1Id")]
        public string Item1Id { get; set; }

        [DataMember(Name = "item2Id")]
        public string Item2Id { get; set; }

        [DataMember(Name = "isShowRevisionInfoOnly")]
        public bool IsShowRevisionInfoOnly { get; set; }

        [DataMember(Name = "contextSection")]
        public SmartDocsSection ContextSection { get; set; }

        [DataMember(Name="compareVersions")]
        public bool CompareVersions { get; set; }
    }

    /// <summary>
    /// Static helpers with no state, used on comparison results and test-case field values.
    /// </summary>
    public class SharedUtility {
        #region Public Static Methods

        /// <summary>
        /// Returns a new collection and never null. It keeps each non-null entry whose
        /// AttachmentComparisonStatus is not None, in input order, and a null input gives an empty
        /// collection. Example: a null entry, an entry with status None and an entry with any other
        /// status yield a one-entry result.
        /// </summary>
        public static AttachmentComparisonResultCollection GetSummarizeAttachmentComparisonResultList(AttachmentComparisonResultCollection attachmentComparisonResultCollection)
        {
            DebugLogger.LogDebug("SharedUtility.GetSummarizeAttachmentComparisonResultList(): Start");
            AttachmentComparisonResultCollection attachmentComparisonResultSummarizeCollection = new AttachmentComparisonResultCollection();

            if (attachmentComparisonResultCollection != null)
            {
                foreach (AttachmentComparisonResult attachmentComparisonResult in attachmentComparisonResultCollection)
                {
                    // The null check comes first, so a null entry is skipped before its status is
                    // read.
                    if (attachmentComparisonResult != null && attachmentComparisonResult.AttachmentComparisonStatus != AttachmentComparisonResultEnum.None)
                    { attachmentComparisonResultSummarizeCollection.Add(attachmentComparisonResult); }
                }
            }

            DebugLogger.LogDebug("SharedUtility.GetSummarizeAttachmentComparisonResultList(): End");
            return attachmentComparisonResultSummarizeCollection;
        }

        /// <summary>
        /// Turns a test-case steps value into an HTML table string, returned as Object. The value
        /// must not be null, because calling ToString on a null reference throws
        /// NullReferenceException. Example: "&amp;lt;steps id="0"&amp;gt;&amp;lt;step
        /// id="2"&amp;gt;&amp;lt;parameterizedString&amp;gt;Open&amp;lt;/parameterizedString&amp;gt;&amp;lt;/step&amp;gt;&amp;lt;/steps&amp;gt;"
        /// becomes a styled table with id="0" holding a tr with id="2" and a bordered td containing
        /// Open.
        /// </summary>
        public static Object MakeTestCaseFieldValuesCompatibleHtml(Object value)
        {
            // HtmlDecode runs first so that entity-encoded markup such as "&lt;step" becomes
            // "<step" and can match. The replacements are ordinal, case-sensitive and applied left
            // to right, so "<steps" must be replaced before "<step", which would otherwise also
            // match its prefix and leave "<trs". Only the opening tag names are rewritten, so any
            // attributes stay on the new tag, and a self-closing "<description/>" is removed.
            return System.Web.HttpUtility.HtmlDecode(value.ToString()).Replace("<steps", "<table style=\"width: 100%;  border-collapse: collapse; \" class=\"wi-panel-table\"").Replace("</steps>", "</table>").Replace("<step", "<tr").Replace("</step>", "</tr>").Replace("<parameterizedString", "<td style=\" padding: 6px; border:1pt solid black; \"").Replace("</parameterizedString>", "</td>").Replace("<description/>", string.Empty);
        }

        #endregion
    }
}
