/*
 * Defines the data shapes passed around for reviews, review macros, reviewer tallies and automatic
 * review emails. Every type uses data-contract serialization with an empty namespace, so each
 * property travels under the Name given in its DataMember attribute rather than under its C# name.
 * The types nest into one another: ReviewMetaInfo carries lists of UserInfo, ReviewItemInfo,
 * UserBasedStateAtReview and ReviewCreatedInfo, and ReviewersInfoDetails reuses ReviewCreatedInfo
 * for source and target reviews. The only behaviour is ReviewMetaInfo's constructor, which sets a
 * default end date; everything else is plain get/set storage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    #region [Review Recent Item Details]
    /// <summary>
    /// Used to get Review reviewers email-Info used for autoEmail Service
    /// </summary>
    [Serializable]
    [DataContract(Name = @"ReviewAutoEmailInfo ", Namespace = @"")]
    public class ReviewAutoEmailInfo
    {
        /// <summary>
        /// Wire keys come from the DataMember Name, not the property name. Renaming the C# property
        /// leaves the payload unchanged, but editing the Name string breaks any reader that expects
        /// the old key.
        /// </summary>
        [DataMember(Name = @"ReviewId")]
        public int ReviewId { get; set; }

        [DataMember(Name = @"ReviewName")]
        public string ReviewName { get; set; }

        [DataMember(Name = @"ReviewInitiatorName")]
        public string ReviewInitiatorName { get; set; }

        /// <summary>
        /// Held as a string rather than a DateTime, so its format is whatever the producer wrote;
        /// nothing in this type parses or checks it.
        /// </summary>
        [DataMember(Name = @"DueDate")]
        public string DueDate { get; set; }

        /// <summary>
        /// Overall review state, kept apart from the per-reviewer states held in UserBasedStateInfo
        /// below.
        /// </summary>
        [DataMember(Name = @"State")]
        public ReviewStates State { get; set; }

        /// <summary>
        /// List properties start as null. Code that fills this object must create the list before
        /// adding to it, and readers should expect null when the key is absent from the input.
        /// </summary>
        [DataMember(Name = @"StakeHolders")]
        public List<UserInfo> StakeHolders { get; set; }

        [DataMember(Name = @"Approvers")]
        public List<UserInfo> Approvers { get; set; }

        [DataMember(Name = @"UserBasedStateInfo")]
        public List<UserBasedStateAtReview> UserBasedStateInfo { get; set; }

        /// <summary>
        /// Plain strings, unlike the UserInfo entries used for stakeholders and approvers.
        /// </summary>
        [DataMember(Name = @"ResponserList")]
        public List<string> ResponserList { get; set; }

        [DataMember(Name = @"ReviewItems")]
        public List<ReviewItemInfo> ReviewItems { get; set; }

        [DataMember(Name = @"ProjectName")]
        public string ProjectName { get; set; }

        [DataMember(Name = @"TfsServerUrl")]
        public string TfsServerUrl { get; set; }

        /// <summary>
        /// A plain bool, so an instance that never sets it reads as false.
        /// </summary>
        [DataMember(Name = @"IsEmailSend")]
        public bool IsEmailSend { get; set; }

        [DataMember(Name = @"Url")]
        public string Url { get; set; }

        [DataMember(Name = @"IsCancelled")]
        public bool IsCancelled { get; set; }

        /// <summary>
        /// The wire key is lower-case "purpose" while the other keys in this type start with a
        /// capital, so clients must match that exact casing.
        /// </summary>
        [DataMember(Name = @"purpose")]
        public string Purpose { get; set; }
    }

    /// <summary>
    /// Deriving from List lets a sequence of ReviewAutoEmailInfo serialize as one element under its
    /// own collection contract name; it adds no members of its own.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "reviewAutoEmailInfoCollection", Namespace = @"")]
    public class ReviewAutoEmailInfoCollection : List<ReviewAutoEmailInfo>
    { }

    /// <summary>
    /// Short summary of one review (id, title, creator, dates, link), reused by
    /// ReviewersInfoDetails and ReviewMetaInfo to describe source and target reviews.
    /// </summary>
    [Serializable]
    [DataContract(Name = "ReviewCreatedInfo ", Namespace = "")]
    public class ReviewCreatedInfo
    {
        /// <summary>
        /// Gets or sets the Review identifier.
        /// </summary>
        /// <value>
        /// The Review identifier.
        /// </value>
        [DataMember(Name = "reviewId")]
        public int ReviewId { get; set; }

        /// <summary>
        /// Gets or sets the Review Title.
        /// </summary>
        /// <value>
        /// The Review Title.
        /// </value>
        [DataMember(Name = "reviewTitle")]
        public string ReviewTitle { get; set; }

        [DataMember(Name = "createdBy")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// Creation and end dates are strings here, unlike the DateTime StartDate and EndDate of
        /// ReviewMetaInfo, so any conversion between the two forms happens outside this type.
        /// </summary>
        [DataMember(Name = "createdDate")]
        public string CreatedDate { get; set; }

        [DataMember(Name = "endDate")]
        public string EndDate { get; set; }

        [DataMember(Name = "url")]
        public string Url { get; set; }
    }

    /// <summary>
    /// Carries DataContract but not the Serializable attribute that most neighbouring types have,
    /// so serializers that rely on Serializable will not accept it.
    /// </summary>
    [DataContract(Name = "ReviewDetails ", Namespace = "")]
    public class ReviewDetails
    {
        [DataMember(Name = "reviewResponseItemInfos")]
        public List<ReviewResponseItemInfo> ReviewResponseItemInfos { get; set; }

        /// <summary>
        /// Kept as an opaque string; this type does not interpret its content.
        /// </summary>
        [DataMember(Name = "linkComponentData")]
        public string LinkComponentData { get; set; }

        [DataMember(Name = "smartDocsViewInfo")]
        public SmartDocsViewInfo SmartDocsViewInfo { get; set; }

        [DataMember(Name = "approvers")]
        public List<UserInfo> Approvers { get; set; }

        [DataMember(Name = "reviewers")]
        public List<UserInfo> Reviewers { get; set; }
    }

    /// <summary>
    /// For one responder type, records the revision and update id at which an item was requested
    /// and at which it was closed, plus status entries for related reviews.
    /// </summary>
    [Serializable]
    [DataContract(Name = "ReviewerApprovedRevision ", Namespace = "")]
    public class ReviewerApprovedRevision
    {
        [DataMember(Name = "responderType")]
        public ResponderType ResponderType { get; set; }

        /// <summary>
        /// Each revision is paired with an update id. All four default to 0 when never set, which
        /// cannot be told apart from an explicit 0.
        /// </summary>
        [DataMember(Name = "itemRequestRevision")]
        public int ItemRequestRevision { get; set; }

        [DataMember(Name = "itemRequestUpdateId")]
        public int ItemRequestUpdateId { get; set; }

        [DataMember(Name = "itemCloseRevision")]
        public int ItemCloseRevision { get; set; }

        [DataMember(Name = "itemCloseUpdateId")]
        public int ItemCloseUpdateId { get; set; }

        /// <summary>
        /// The wire key "ReviewStatus" starts with a capital, unlike its sibling keys, and the
        /// property shares its name with its element type ReviewStatus.
        /// </summary>
        [DataMember(Name = "ReviewStatus")]
        public List<ReviewStatus> ReviewStatus { get; set; }
    }

    [Serializable]
    [DataContract(Name = "ReviewStatus ", Namespace = "")]
    public class ReviewStatus
    {
        /// <summary>
        /// Identifies one related review together with how it was closed (free text) and its link.
        /// </summary>
        [DataMember(Name = "reviewId")]
        public int ReviewId { get; set; }

        [DataMember(Name = "closedType")]
        public string ClosedType { get; set; }

        [DataMember(Name = "reviewUrl")]
        public string ReviewUrl { get; set; }
    }

    /// <summary>
    /// Named collection wrapper, following the same pattern as ReviewAutoEmailInfoCollection.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "ReviewerApprovedRevisionCollection", Namespace = @"")]
    public class ReviewerApprovedRevisionCollection : List<ReviewerApprovedRevision>
    { }

    /// <summary>
    /// One reviewer's state at a review plus the time it last changed. ReviewAutoEmailInfo and
    /// ReviewMetaInfo hold lists of these alongside the overall review state.
    /// </summary>
    [Serializable]
    [DataContract(Name = "UserBasedStateAtReview ", Namespace = "")]
    public class UserBasedStateAtReview
    {
        /// <summary>
        /// A string identifier; nothing in this type ties it to any UserInfo entry.
        /// </summary>
        [DataMember(Name = "reviewerId")]
        public string ReviewerId { get; set; }

        [DataMember(Name = "State")]
        public ReviewStates State { get; set; }

        /// <summary>
        /// A DateTime with no Kind handling here, so whether it holds UTC or local time depends on
        /// whoever sets it.
        /// </summary>
        [DataMember(Name = "modifiedDateTime")]
        public DateTime ModifiedDateTime { get; set; }
    }

    /// <summary>
    /// Tally of one reviewer's responses and completion, tagged with a ReviewerType.
    /// </summary>
    [Serializable]
    [DataContract(Name = "ReviewersInfo ", Namespace = "")]
    public class ReviewersInfo
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "emailAddress")]
        public string EmailAddress { get; set; }

        /// <summary>
        /// The four counts are set independently, and nothing here makes approved plus rejected
        /// plus not-rated equal TotalCount, so consumers should not rely on that.
        /// </summary>
        [DataMember(Name = "approvedCount")]
        public int ApprovedCount { get; set; }

        [DataMember(Name = "rejectedCount")]
        public int RejectedCount { get; set; }

        [DataMember(Name = "notRatedCount")]
        public int NotRatedCount { get; set; }

        [DataMember(Name = "totalCount")]
        public int TotalCount { get; set; }

        [DataMember(Name = "reviewerType")]
        public ReviewerType ReviewerType { get; set; }

        /// <summary>
        /// Defaults to false, so a record that never sets it reads as not completed.
        /// </summary>
        [DataMember(Name = "reviewCompleted")]
        public bool ReviewCompleted { get; set; }

        /// <summary>
        /// Lets a tally remain for a user marked deleted instead of dropping that user's counts.
        /// </summary>
        [DataMember(Name = "isDeletedUser")]
        public bool IsDeletedUser { get; set; }
    }

    [Serializable]
    [DataContract(Name = "ReviewersInfoDetails ", Namespace = "")]
    public class ReviewersInfoDetails
    {
        /// <summary>
        /// Bundles reviewer tallies with the review they came from and any reviews created from it.
        /// </summary>
        [DataMember(Name = "reviewersInfo")]
        public List<ReviewersInfo> ReviewersInfo { get; set; }

        [DataMember(Name = "sorurceReviewInfo")]
        public ReviewCreatedInfo SorurceReviewInfo { get; set; }

        [DataMember(Name = "targetReviewsInfo")]

        public List<ReviewCreatedInfo> TargetReviewsInfo { get; set; }

        /// <summary>
        /// The Description attribute is only metadata and has no effect on the serialized form.
        /// </summary>
        [DataMember(Name = "reviewResponseState")]
        [Description("This property is used to set Review Status Icons on behalf of its Approvers responses")]
        public string ReviewResponseState { get; set; }
    }

    [DataContract(Name = @"reviewItemUpdationInfo", Namespace = @"")]
    public class ReviewItemUpdationInfo
    {
        /// <summary>
        /// Request for updating item states and item history for one request id in a single call.
        /// </summary>
        [DataMember(Name = @"requestId")]
        public int RequestId { get; set; }

        /// <summary>
        /// Item ids whose state should change. These are held apart from the ids in
        /// ReviewItemHistoryUpdationInfo, so the two sets may differ.
        /// </summary>
        [DataMember(Name = @"reviewingItemsForStateUpdation")]
        public List<int> ReviewingItemsForStateUpdation { get; set; }

        [DataMember(Name = @"initiatorEmailAddress")]
        public string InitiatorEmailAddress { get; set; }

        [DataMember(Name = @"reviewItemHistoryUpdationInfo")]
        public ReviewItemHistoryUpdationInfo ReviewItemHistoryUpdationInfo { get; set; }

        /// <summary>
        /// Free text; no allowed values are checked in this type.
        /// </summary>
        [DataMember(Name = @"authenticationType")]
        public string AuthenticationType { get; set; }
    }

    [DataContract(Name = @"reviewItemHistoryUpdationInfo", Namespace = @"")]
    public class ReviewItemHistoryUpdationInfo
    {
        /// <summary>
        /// Item ids whose history should be updated, with the responder's role, response state and
        /// text applied to each of them.
        /// </summary>
        [DataMember(Name = @"reviewingItemsForHistoryUpdation")]
        public List<int> ReviewingItemsForHistoryUpdation { get; set; }

        [DataMember(Name = @"responderIsApprover")]
        public bool ResponderIsApprover { get; set; }

        [DataMember(Name = @"responseState")]
        public ResponseState ResponseState { get; set; }

        [DataMember(Name = @"responseContent")]
        public string ResponseContent { get; set; }
    }

    /// <summary>
    /// The contract name "reviewItemStateUpdationInfo" differs from the class name, so the wire
    /// element keeps that name whatever the C# type is called.
    /// </summary>
    [DataContract(Name = "reviewItemStateUpdationInfo", Namespace = "")]
    public class ReviewItemStateUpdationResult
    {
        [DataMember(Name = "itemId")]
        public int ItemId { get; set; }

        [DataMember(Name = "itemType")]
        public string ItemType { get; set; }

        [DataMember(Name = "itemTitle")]
        public string ItemTitle { get; set; }

        /// <summary>
        /// Per-item outcome code. ReviewMetaInfo.ItemsStateUpdationResults holds a list of these
        /// results.
        /// </summary>
        [DataMember(Name = "status")]
        public WAStatusCode Status { get; set; }
    }

    [Serializable]
    [DataContract(Name = "ReviewMacroMetaInfo ", Namespace = "")]
    public class ReviewMacroMetaInfo
    {
        /// <summary>
        /// The property itself is named in lower case; its wire key "id" matches ReviewMetaInfo.Id.
        /// </summary>
        [DataMember(Name = "id")]
        public Guid id { get; set; }

        [DataMember(Name = "collectionId")]
        public Guid CollectionId { get; set; }

        [DataMember(Name = "collectionName")]
        public string CollectionName { get; set; }

        /// <summary>
        /// Static and without DataMember, so it is never serialized and always returns the same
        /// fixed text.
        /// </summary>
        public static string MacroCollectionName
        {
            get
            {
                return "ReviewMacroMetaInfos";
            }
        }

        [DataMember(Name = "macroTitle")]
        public string MacroTitle { get; set; }

        [DataMember(Name = "subject")]
        public string Subject { get; set; }

        [DataMember(Name = "prefix")]
        public string Prefix { get; set; }

        [DataMember(Name = "postfix")]
        public string Postfix { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "tag")]
        public string Tag { get; set; }

        [DataMember(Name = "showReviewPopUp")]
        public bool ShowReviewPopUp { get; set; }

        [DataMember(Name = "navigateReview")]
        public bool NavigateReview { get; set; }

        [DataMember(Name = "workItemType")]
        public List<WorkitemTypeInfo> WorkItemType { get; set; }

        [DataMember(Name = "stakeHolders")]
        public List<UserInfo> StakeHolders { get; set; }

        [DataMember(Name = "approvers")]
        public List<UserInfo> Approvers { get; set; }

        [DataMember(Name = "pickUsersWorkItemFields")]
        public bool PickUsersWorkItemFields { get; set; }

        [DataMember(Name = "workItemFieldsForStakeholders")]
        public WorkitemFieldsInfoForUsers WorkItemFieldsForStakeholders { get; set; }

        [DataMember(Name = "workItemFieldsForApprovers")]
        public WorkitemFieldsInfoForUsers WorkItemFieldsForApprovers { get; set; }

        /// <summary>
        /// An int here but a string in ReviewMacroRequest, so copying between the two types needs a
        /// conversion that fails on non-numeric text.
        /// </summary>
        [DataMember(Name = "defaultDueDateValue")]
        public int DefaultDueDateValue { get; set; }

        [DataMember(Name = "approveAsPackage")]
        public bool ApproveAsPackage { get; set; }

        [DataMember(Name = "reAuthRequired")]
        public bool ReAuthRequired { get; set; }

        /// <summary>
        /// Nullable, so null (not set) stays distinct from an explicit false.
        /// </summary>
        [DataMember(Name = "autoCloseRuleApplied")]
        public bool? AutoCloseRuleApplied { get; set; }

        [DataMember(Name = "preState")]
        public string PreState { get; set; }

        [DataMember(Name = "postState")]
        public string PostState { get; set; }

        [DataMember(Name = "stateUpdationTime")]
        public StateUpdationTime StateUpdationTime { get; set; }

    }
    /// <summary>
    /// Wraps a single work item type name so it can be listed in a macro.
    /// </summary>
    [DataContract(Name = @"WorkitemTypeInfo", Namespace = @"")]
    public class WorkitemTypeInfo
    {
        [DataMember(Name = @"typeName")]
        public string TypeName { get; set; }

    }
    /// <summary>
    /// Pairs a field's display name with its reference name.
    /// </summary>
    [DataContract(Name = @"WorkItemFeildsInfo", Namespace = @"")]
    public class WorkItemFeildsInfo
    {
        [DataMember(Name = @"workItemFieldName")]
        public string WorkItemFieldName { get; set; }

        [DataMember(Name = @"workItemFieldRefName")]
        public string WorkItemFieldRefName { get; set; }

    }
    /// <summary>
    /// Groups a work item type with the fields chosen for it; used by both WorkItemFieldsFor
    /// properties of the macro types.
    /// </summary>
    [DataContract(Name = @"WorkitemFieldsInfoForUsers", Namespace = @"")]
    public class WorkitemFieldsInfoForUsers
    {
        [DataMember(Name = @"workItemType")]
        public string WorkItemType { get; set; }

        [DataMember(Name = @"workItemFields")]
        public List<WorkItemFeildsInfo> WorkItemFields { get; set; }
    }
    /// <summary>
    /// Repeats the members of ReviewMacroMetaInfo except id, collection id and collection name, and
    /// holds DefaultDueDateValue as a string instead of an int.
    /// </summary>
    [DataContract(Name = "ReviewMacroRequest ", Namespace = "")]
    public class ReviewMacroRequest
    {
        [DataMember(Name = "macroTitle")]
        public string MacroTitle { get; set; }

        [DataMember(Name = "subject")]
        public string Subject { get; set; }

        [DataMember(Name = "prefix")]
        public string Prefix { get; set; }

        [DataMember(Name = "postfix")]
        public string Postfix { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "tag")]
        public string Tag { get; set; }

        [DataMember(Name = "showReviewPopUp")]
        public bool ShowReviewPopUp { get; set; }

        [DataMember(Name = "navigateReview")]
        public bool NavigateReview { get; set; }

        [DataMember(Name = "workItemType")]
        public List<WorkitemTypeInfo> WorkItemType { get; set; }

        [DataMember(Name = "stakeHolders")]
        public List<UserInfo> StakeHolders { get; set; }

        [DataMember(Name = "approvers")]
        public List<UserInfo> Approvers { get; set; }

        [DataMember(Name = "pickUsersWorkItemFields")]
        public bool PickUsersWorkItemFields { get; set; }

        [DataMember(Name = "workItemFieldsForStakeholders")]
        public WorkitemFieldsInfoForUsers WorkItemFieldsForStakeholders { get; set; }

        [DataMember(Name = "workItemFieldsForApprovers")]
        public WorkitemFieldsInfoForUsers WorkItemFieldsForApprovers { get; set; }

        [DataMember(Name = "defaultDueDateValue")]
        public string DefaultDueDateValue { get; set; }

        [DataMember(Name = "approveAsPackage")]
        public bool ApproveAsPackage { get; set; }

        [DataMember(Name = "reAuthRequired")]
        public bool ReAuthRequired { get; set; }

        [DataMember(Name = "autoCloseRuleApplied")]
        public bool? AutoCloseRuleApplied { get; set; }

        [DataMember(Name = "preState")]
        public string PreState { get; set; }

        [DataMember(Name = "postState")]
        public string PostState { get; set; }

        [DataMember(Name = "stateUpdationTime")]
        public StateUpdationTime StateUpdationTime { get; set; }
    }

    /// <summary>
    /// Success flag plus macro data. The list holds ReviewMacroRequest, so ids and collection
    /// fields are not included in the result.
    /// </summary>
    [DataContract(Name = "ReviewMacroResult", Namespace = "")]
    public class ReviewMacroResult
    {
        [DataMember(Name = "isSuccess")]
        public bool IsSuccess { get; set; }

        [DataMember(Name = "reviewMacroData")]
        public List<ReviewMacroRequest> ReviewMacroData { get; set; }
    }

    [Serializable]
    [DataContract(Name = "reviewMainMetaInfo ", Namespace = "")]
    public class ReviewMainMetaInfo
    {
        /// <summary>
        /// Both strings travel under one-letter wire keys, "r" and "u", so any client must use
        /// exactly those keys.
        /// </summary>
        [DataMember(Name = "r")]
        public string ReviewMetaInfo { get; set; }

        [DataMember(Name = "u")]
        public string UserIds { get; set; }
    }

    /// <summary>
    /// Full record of a review: ownership and location, state, participants, items, dates, links,
    /// discussions and attachments.
    /// </summary>
    [Serializable]
    [DataContract(Name = "ReviewMetaInfo ", Namespace = "")]
    public class ReviewMetaInfo
    {
        /// <summary>
        /// Static and without DataMember, so it is not serialized; it always returns the same fixed
        /// text.
        /// </summary>
        public static string ReviewCollectionName
        {
            get
            {
                return "ReviewMetaInfos";
            }
        }

        [DataMember(Name = "id")]
        public Guid Id { get; set; }

        [DataMember(Name = "collectionId")]
        public Guid CollectionId
        {
            get;
            set;
        }

        [DataMember(Name = "collectionName")]
        public string CollectionName { get; set; }

        [DataMember(Name = "projectName")]
        public string ProjectName { get; set; }

        [DataMember(Name = "teamId")]
        public Guid TeamId
        {
            get;
            set;
        }

        [DataMember(Name = "teamName")]
        public string TeamName { get; set; }

        /// <summary>
        /// A non-nullable DateTime, so when absent it reads as DateTime.MinValue rather than null;
        /// StartDate below behaves the same way.
        /// </summary>
        [DataMember(Name = "lastModifiedDate")]
        public DateTime LastModifiedDate { get; set; }

        [DataMember(Name = "lastModifiedBy")]
        public TfsUserInfo LastModifiedBy { get; set; }

        [DataMember(Name = "projectId")]
        public Guid ProjectId { get; set; }

        [DataMember(Name = "reviewId")]
        public int ReviewId
        {
            get;
            set;
        }

        [DataMember(Name = "state")]
        public ReviewStates State { get; set; }

        [DataMember(Name = "dueDate")]
        public string DueDate { get; set; }

        [DataMember(Name = "areaPath")]
        public string AreaPath { get; set; }

        [DataMember(Name = "approveAsPackage")]
        public bool ApproveAsPackage { get; set; }

        [DataMember(Name = "reAuthRequired")]
        public bool ReAuthRequired { get; set; }

        /// <summary>
        /// Both flags are nullable, unlike the plain bool IsCancelled in ReviewAutoEmailInfo, so
        /// null means the value was never set.
        /// </summary>
        [DataMember(Name = "autoCloseRuleApplied")]
        public bool? AutoCloseRuleApplied { get; set; }

        [DataMember(Name = "isCancelled")]
        public bool? IsCancelled { get; set; }

        [DataMember(Name = "items")]
        public List<ReviewItemInfo> Items { get; set; }

        [DataMember(Name = "stakeHolders")]
        public List<UserInfo> StakeHolders { get; set; }

        [DataMember(Name = "approvers")]
        public List<UserInfo> Approvers { get; set; }

        /// <summary>
        /// Removed users are kept in lists separate from the current StakeHolders and Approvers, so
        /// a user can appear in both kinds of list.
        /// </summary>
        [DataMember(Name = "deletedstakeHolders")]
        public List<UserInfo> DeletedStakeHolders { get; set; }

        [DataMember(Name = "deletedapprovers")]
        public List<UserInfo> DeletedApprovers { get; set; }

        [DataMember(Name = "userBasedState")]
        public List<UserBasedStateAtReview> UserBasedStateInfo { get; set; }

        [DataMember(Name = "postState")]
        public string PostState { get; set; }

        [DataMember(Name = "stateUpdationTime")]
        public StateUpdationTime StateUpdationTime { get; set; }

        /// <summary>
        /// Holds per-item results of a state update; each entry carries the item's id, type, title
        /// and status code.
        /// </summary>
        [DataMember(Name = "itemsStateUpdationResults")]
        public List<ReviewItemStateUpdationResult> ItemsStateUpdationResults { get; set; }

        [DataMember(Name = "relServerPath")]
        public string RelServerPath { get; set; }

        [DataMember(Name = "closeReviewStatus")]
        public ClosedReviewStatus CloseReviewStatus { get; set; }

        [DataMember(Name = "sorurceReviewInfo")]
        public ReviewCreatedInfo SorurceReviewInfo { get; set; }

        [DataMember(Name = "targetReviewsInfo")]

        public List<ReviewCreatedInfo> TargetReviewsInfo { get; set; }

        /// <summary>
        /// A plain bool, separate from the nullable AutoCloseRuleApplied; an unset value reads as
        /// false.
        /// </summary>
        [DataMember(Name = "autoClosed")]
        public bool AutoClosed { get; set; }

        [DataMember(Name = "url")]
        public string Url { get; set; }

        [DataMember(Name = "linkComponentData")]
        public string LinkComponentData { get; set; }

        [DataMember(Name = "smartDocsMetaInfos")]
        public List<SmartDocsMetaInfo> SmartDocsMetaInfos { get; set; }

        [DataMember(Name = "initiatorEmailId")]
        public string InitiatorEmailId { get; set; }

        [DataMember(Name = "initiatorUserInfo")]
        public TfsUserInfo InitiatorUserInfo { get; set; }

        [DataMember(Name = "purpose")]
        public string Purpose { get; set; }

        [DataMember(Name = "startDate")]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// SetDateTime to MaxValue to covert to UTC
        /// </summary>
        private DateTime mDateTime;

        /// <summary>
        /// Simply reads and writes mDateTime. Its only special behaviour is the default value set
        /// in the constructor.
        /// </summary>
        [DataMember(Name = "endDate")]
        public DateTime EndDate
        {
            get
            {
                return mDateTime;
            }
            set
            {
                mDateTime = value;
            }
        }

        [DataMember(Name = "discussions")]
        public DiscussionModelCollection Discussions { get; set; }

        [DataMember(Name = "WorkItemsDirectLinkInfoCollection")]
        public WorkItemHierarchyInfoCollection WorkItemsDirectLinkInfoCollection { get; set; }

        [DataMember(Name = "reviewAttachment")]
        public List<ReviewAttachment> ReviewAttachment { get; set; }

        /// <summary>
        /// The wire key starts with a capital, unlike most keys in this type, so clients must match
        /// it exactly.
        /// </summary>
        [DataMember(Name = "IsLegacyReview")]
        public bool IsLegacyReview { get; set; }

        [DataMember(Name = "workItemHistoryInProcess")]
        public bool WorkItemHistoryInProcess { get; set; }

        [DataMember(Name = "tag")]
        public string Tag { get; set; }

        [DataMember(Name = "createdOn")]
        public string CreatedOn { get; set; }

        /// <summary>
        /// Defaults to false when the key is missing from the input.
        /// </summary>
        [DataMember(Name = "isDirectLinksExists")]
        public bool IsDirectLinksExists { get; set; }

        /// <summary>
        /// DateTime.MaxValue has Unspecified kind, so ToUniversalTime treats it as local time and
        /// converts it. The stored default therefore depends on the machine's time zone offset. A
        /// serializer that skips constructors, such as DataContractSerializer, leaves mDateTime at
        /// default(DateTime) unless the input carries endDate.
        /// </summary>
        public ReviewMetaInfo()
        {
            DateTime maxENDT = DateTime.MaxValue;
            mDateTime = maxENDT.ToUniversalTime();
        }
    }

    #endregion [Review Recent Item Details
}
