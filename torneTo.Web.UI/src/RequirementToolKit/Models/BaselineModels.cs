/*
 * Defines the serializable shapes the requirement toolkit uses for baselines: folder items,
 * baseline properties and records, creation and copy parameters, difference-report parameters,
 * work item update info, and comparison results with their list collections. Most types are data
 * contracts whose DataMember names fix the wire keys, so renaming a C# property leaves the keys
 * unchanged, while editing a Name string changes the payload. Members without DataMember, such as
 * computed display strings, are left out under data-contract serialization. The one piece of
 * logic, ConversionUtility, turns link comparison results into flat view rows and can optionally
 * drop unchanged links.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;
using System.Web.Mvc;

namespace torneTo.Web.UI.RequirementToolKit.Models
{
    /// <summary>
    /// Under data-contract serialization only BaselineLabel is written and read; id, hasChildren,
    /// Name, text and IsFolder carry no DataMember and are skipped there.
    /// </summary>
    [DataContract(Name = "BaselineFolderItem", Namespace = "")]
    public class BaselineFolderItem
    {
        [DataMember(Name = "BaselineLabel")]
        public string BaselineLabel { get; set; }
        public string id { get; set; }
        public Boolean hasChildren { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Read-only alias of BaselineLabel under the lowercase name text; it has no value of its
        /// own, so setting BaselineLabel changes it too.
        /// </summary>
        public string text
        {
            get
            {
                return BaselineLabel;
            }
        }
        /// <summary>
        /// Fixed at true for every item: the empty setter discards whatever is assigned, including
        /// values a deserializer tries to set, so no single instance can be switched off.
        /// </summary>
        public bool IsFolder
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
    }
    /// <summary>
    /// Groups the descriptive metadata of a baseline; dates and user names are plain strings, so
    /// nothing here checks or parses their format.
    /// </summary>
    [DataContract(Name = "BaselineProperties", Namespace = "")]
    [Serializable]
    public class BaselineProperties
    {
        /// <summary>
        /// The setter stores whatever it is given, so assigning null replaces the empty default
        /// with null.
        /// </summary>
        [DataMember(Name = "Description")]
        public String Description
        {
            get
            {
                return this.mDescription;
            }
            set
            {
                this.mDescription = value;
            }
        }

        /// <summary>
        /// An auto-property with no initializer, so a new instance holds the enum's default (zero)
        /// value until it is set.
        /// </summary>
        [DataMember(Name = "BaselineState")]
        public BaselineStates State
        {
            get;
            set;
        }

        [DataMember(Name = "CreatedBy")]
        public String CreatedBy
        {
            get
            {
                return this.mCreatedBy;
            }
            set
            {
                this.mCreatedBy = value;
            }
        }
        /// <summary>
        /// Kept as text with no parsing; whatever format the caller stores is what gets serialized.
        /// </summary>
        [DataMember(Name = "CreatedDate")]
        public String CreatedDate
        {
            get
            {
                return this.mCreatedDate;
            }
            set
            {
                this.mCreatedDate = value;
            }
        }
        [DataMember(Name = "UpdatedBy")]
        public String UpdatedBy
        {
            get
            {
                return this.mUpdatedBy;
            }
            set
            {
                this.mUpdatedBy = value;
            }
        }
        [DataMember(Name = "UpdatedDate")]
        public String UpdatedDate
        {
            get
            {
                return this.mUpdatedDate;
            }
            set
            {
                this.mUpdatedDate = value;
            }
        }
        /// <summary>
        /// These start as empty strings, so a newly constructed instance returns empty rather than
        /// null. DataContractSerializer runs no constructors or field initializers, so members
        /// missing from the payload come back null.
        /// </summary>
        string mDescription = string.Empty;
        string mCreatedBy = string.Empty;
        string mCreatedDate = string.Empty;
        string mUpdatedBy = string.Empty;
        string mUpdatedDate = string.Empty;
    }

    /// <summary>
    /// CollectionDataContract gives the list a fixed contract name with an empty namespace; the
    /// class adds nothing beyond List.
    /// </summary>
    [CollectionDataContract(Name = "BaselineFolderCollection", Namespace = "")]
    public class BaselineFolderCollection : List<BaselineFolderItem>
    {
    }
    /// <summary>
    /// Follows the same pattern for UpdateIdInfo entries; the item shape is defined by UpdateIdInfo
    /// below.
    /// </summary>
    [CollectionDataContract(Name = "UpdateIdInfoCollection", Namespace = "")]
    public class UpdateIdInfoCollection : List<UpdateIdInfo>
    {
    }

    /// <summary>
    /// Per-work-item snapshot of three update ids. As ints they default to 0 when absent, so a 0
    /// can't be told apart from an unset value.
    /// </summary>
    [Serializable]
    [DataContract]
    public class UpdateResponseStatusInfo
    {
        [DataMember(Name = "workitemId")]
        public int WorkitemId { get; set; }

        [DataMember(Name = "latestUpdateId")]
        public int LatestUpdateId { get; set; }
        [DataMember(Name = "lastApprovedUpdateId")]
        public int LastApprovedUpdateId { get; set; }
        [DataMember(Name = "lastReviewedUpdateId")]
        public int LastReviewedUpdateId { get; set; }

    }
    /// <summary>
    /// Request payload for creating a baseline; the camelCase DataMember names equal the property
    /// names, so the JSON keys match them exactly. It offers several ways to pick work items
    /// (explicit ids, a query string gated by getByQueryString, or workItemInfos) and does not
    /// itself check that only one is used.
    /// </summary>
    [DataContract(Name = "CreateBaselineParam")]
    [Serializable]
    public class CreateBaselineParam
    {
        [DataMember(Name = "selectedWorkItems")]
        public List<int> selectedWorkItems { get; set; }

        [DataMember(Name = "htmlDescription")]
        public string htmlDescription { get; set; }

        /// <summary>
        /// Passed as a string, unlike BaselineProperties.State, which is an enum; this class
        /// performs no conversion.
        /// </summary>
        [DataMember(Name = "baselineState")]
        public string baselineState { get; set; }

        [DataMember(Name = "relServerPath")]
        public string relServerPath { get; set; }

        /// <summary>
        /// The booleans in this class default to false when the client omits them.
        /// </summary>
        [DataMember(Name = "getLatestWorkItems")]
        public bool getLatestWorkItems { get; set; }        

        [DataMember(Name = "getByQueryString")]
        public bool getByQueryString { get; set; }

        [DataMember(Name = "queryString")]
        public string queryString { get; set; }

        [DataMember(Name = "workItemInfos")]
        public WorkItemInfoCollection workItemInfos { get; set; }

        /// <summary>
        /// The review fields that follow are separate members; reviewId defaults to 0 when omitted,
        /// and nothing here ties them to bindWithReview being true.
        /// </summary>
        [DataMember(Name = "bindWithReview")]
        public bool bindWithReview { get; set; }

        [DataMember(Name = "reviewId")]
        public int reviewId { get; set; }

        [DataMember(Name = "reviewItemUrl")]
        public string reviewItemUrl { get; set; }

        [DataMember(Name = "reviewTitle")]
        public string reviewTitle { get; set; }

        /// <summary>
        /// sourceBaselineRelServerPath, like relServerPath, is a raw string that this type does not
        /// validate.
        /// </summary>
        [DataMember(Name = "bindWithBaseline")]
        public bool bindWithBaseline { get; set; }

        [DataMember(Name = "sourceBaselineRelServerPath")]
        public string sourceBaselineRelServerPath { get; set; }

        [DataMember(Name = "completeUrlForVSO")]
        public string completeUrlForVSO
        {
            get;
            set;
        }

    }
    /// <summary>
    /// Adds label, componentName and addHyperlinkInWorkItem to the creation request; none of the
    /// three carries a DataMember attribute, unlike every inherited member.
    /// </summary>
    public class CreateBaselineParamExtended : CreateBaselineParam
    {
        public string label { get; set; }

        public string componentName { get; set; }

        public bool addHyperlinkInWorkItem { get; set; }
    }
    /// <summary>
    /// Parameters for a difference report: two files named by path, plus options for content,
    /// paging and output. IsSummarizedReport and ShowAllWorkItems are strings, not bools, so a
    /// consumer has to interpret their text.
    /// </summary>
    [DataContract(Name = "DifferenceReportGenerationParameters")]
    public class DifferenceReportGenerationParameters
    {
        [DataMember(Name = "firstFileRelServerPath")]
        public string FirstFileRelServerPath { get; set; }

        [DataMember(Name = "secondFileRelServerPath")]
        public string SecondFileRelServerPath { get; set; }

        [DataMember(Name = "reportName")]
        public string ReportName { get; set; }

        [DataMember(Name = "isSummarizedReport")]
        public string IsSummarizedReport { get; set; }

        [DataMember(Name = "showAllWorkItems")]
        public string ShowAllWorkItems { get; set; }

        [DataMember(Name = "uiGuid")]
        public string UIGuid { get; set; }

        /// <summary>
        /// The C# name is plural, but the wire key is the singular workItemInfo.
        /// </summary>
        [DataMember(Name = "workItemInfo")]
        public WorkItemInfoCollection WorkItemInfos { get; set; }

        [DataMember(Name = "compareType")]
        public CompareBaselineTypes CompareType { get; set; }

        [DataMember(Name = "queryName")]
        public string QueryName { get; set; }

        /// <summary>
        /// CurrentAccessToken is a data member, so it is written whenever this object is
        /// serialized.
        /// </summary>
        [DataMember(Name = "currentAccessToken")]
        public string CurrentAccessToken { get; set; }

        [DataMember(Name = "operationState")]
        public DifferenceReportOperationState OperationState { get; set; }

        [DataMember(Name = "operation")]
        public DifferenceReportOperation Operation { get; set; }

        /// <summary>
        /// RedisResultCount and RedisPageSize are ints that default to 0 when not supplied; this
        /// type does not enforce a positive page size.
        /// </summary>
        [DataMember(Name = "redisResultCount")]
        public int RedisResultCount { get; set; }

        [DataMember(Name = "genuineAuthorizationException")]
        public bool GenuineAuthorizationException { get; set; }

        [DataMember(Name = "userInterfaceRandomNumber")]
        public string UserInterfaceRandomNumber { get; set; }

        [DataMember(Name = "redisPageSize")]
        public int RedisPageSize { get; set; }

        [DataMember(Name = "isContextualComparison")]
        public bool IsContextualComparison { get; set; }

        [DataMember(Name = "reportOutputType")]
        public ReportOutputType ReportOutputType { get; set; }

        /// <summary>
        /// Stays null unless it is set.
        /// </summary>
        [DataMember(Name = "filteredData")]
        public int[] FilteredData { get; set; }
    }
    /// <summary>
    /// One work item's update record; dates are strings, and LastChangedDateOriginal is kept as a
    /// separate value next to LastChangedDate.
    /// </summary>
    [Serializable]
    [DataContract(Name = "UpdateIdInfo", Namespace = "")]
    public class UpdateIdInfo
    {
        [DataMember(Name = "Id")]
        public int Id { get; set; }
        [DataMember(Name = "UpdateId")]
        public int UpdateId { get; set; }
        [DataMember(Name = "RevisionNumber")]
        public int RevisionNumber { get; set; }
        [DataMember(Name = "LastChangedBy")]
        public string LastChangedBy { get; set; }
        [DataMember(Name = "LastChangedDate")]
        public string LastChangedDate { get; set; }
        [DataMember(Name = "LastChangedDateOriginal")]
        public string LastChangedDateOriginal { get; set; }
        [DataMember(Name = "State")]
        public string State { get; set; }
        [DataMember(Name = "responderType")]
        public ResponderType ResponderType
        {
            get;
            set;
        }
        /// <summary>
        /// Computed label that appends the responder role to UpdateId. For example, UpdateId 12
        /// gives "12 (Approved)" with Approver, "12 (Approved/Reviewed)" with ApproverAndReviewer,
        /// and plain "12" for any other ResponderType. It is not a DataMember, so it is not
        /// serialized under data contracts.
        /// </summary>
        public string RevisionAndReviewStatus
        {
            get
            {
                string status = string.Empty;
                // The branches are exclusive; ApproverAndReviewer has its own branch rather than
                // matching either of the earlier ones.
                if (ResponderType == ResponderType.Approver)
                {
                    status = this.UpdateId.ToString() + " (Approved)";
                }
                else if (ResponderType == ResponderType.Reviewer)
                {
                    status = this.UpdateId.ToString() + " (Reviewed)";
                }
                else if (ResponderType == ResponderType.ApproverAndReviewer)
                {
                    status = this.UpdateId.ToString() + " (Approved/Reviewed)";
                }
                else
                {
                    status = this.UpdateId.ToString();
                }
                return status;
            }
        }
        /// <summary>
        /// The class carries both a list of ReviewStatus objects and a single ReviewStatus string;
        /// the two are independent, and nothing here keeps them in sync.
        /// </summary>
        [DataMember(Name = "listReviewStatus")]
        public List<ReviewStatus> ListReviewStatus
        {
            get;
            set;
        }
        [DataMember(Name = "ReviewStatus")]
        public string ReviewStatus { get; set; }
    }

    /// <summary>
    /// Static helper with no state; its one method only builds new view objects and writes debug
    /// log lines.
    /// </summary>
    public class ConversionUtility
    {
        /// <summary>
        /// Builds view rows from link comparison results. A null input yields an empty collection,
        /// and null entries and entries whose TargetLinkWorkItemInfo is null are skipped. When
        /// issumarize is true, results with status None are dropped too. Example: one result with a
        /// non-None status and two with None, all with targets, give 3 rows unsummarized and 1 row
        /// summarized.
        /// </summary>
        public static LinkComparisonResultViewCollection GenerateLinkComparisonResultViewList(LinkComparisonResultCollection linkComparisonResultCollection, bool issumarize)
        {
            DebugLogger.LogDebug("ConversionUtility.GenerateLinkComparisonResultViewList(): Start");
            LinkComparisonResultViewCollection linkComparisonResultViewCollection = new LinkComparisonResultViewCollection();
            if (linkComparisonResultCollection != null)
            {
                foreach (LinkComparisonResult comparisonResult in linkComparisonResultCollection)
                {
                    if (comparisonResult != null)
                    {
                        if (comparisonResult.TargetLinkWorkItemInfo != null)
                        {
                            // Short-circuits: with issumarize false every remaining result passes,
                            // and only with it true is the status checked.
                            if (!issumarize || comparisonResult.LinkComparisonStatus != LinkComparisonResultEnum.None)
                            {
                                LinkComparisonResultView view = new LinkComparisonResultView();
                                view.LinkTypeName = comparisonResult.LinkTypeName;
                                // The id comes from TargetLinkWorkItemId on the result, not from
                                // the linked info object, and is stored as its decimal string.
                                view.WorkItemId = comparisonResult.TargetLinkWorkItemId.ToString();
                                view.WorkItemTitle = comparisonResult.TargetLinkWorkItemInfo?.WorkItemTitle;
                                view.WorkItemType = comparisonResult.TargetLinkWorkItemInfo?.WorkItemType;
                                view.WorkItemState = comparisonResult.TargetLinkWorkItemInfo?.State;
                                // Stores the status as the enum member's name, so None becomes
                                // "None".
                                view.LinkComparisonStatusString = comparisonResult.LinkComparisonStatus.ToString();
                                view.LinkedWorkItemInfo = (comparisonResult.TargetLinkWorkItemInfo == null) ? new WorkItemInfo() : comparisonResult.TargetLinkWorkItemInfo;
                                view.LinkComments = comparisonResult.LinkComments;
                                linkComparisonResultViewCollection.Add(view);
                            }
                        }
                    }
                }
            }
            DebugLogger.LogDebug("ConversionUtility.GenerateLinkComparisonResultViewList(): End");
            // Always returns a new collection and never null, even when no row qualifies.
            return linkComparisonResultViewCollection;
        }
    }

    /// <summary>
    /// Per-attachment outcome of a comparison; date and size are kept as text, and the status uses
    /// AttachmentComparisonResultEnum.
    /// </summary>
    [Serializable]
    [DataContract(Name = "AttachmentComparisonResult", Namespace = "")]
    public class AttachmentComparisonResult
    {
        [DataMember(Name = "AttachmentName")]
        public string AttachmentName { get; set; }
        [DataMember(Name = "AttachmentUri")]
        public string AttachmentUri { get; set; }
        [DataMember(Name = "AttachmentDate")]
        public string AttachmentDate { get; set; }
        [DataMember(Name = "AttachmentSize")]
        public string AttachmentSize { get; set; }
        [DataMember(Name = "AttachmentComments")]
        public string AttachmentComments { get; set; }
        [DataMember(Name = "AttachmentComparisonStatus")]
        public AttachmentComparisonResultEnum AttachmentComparisonStatus { get; set; }
    }

    /// <summary>
    /// Flattened form of an attachment result, with the status as a string and an int Id; it has no
    /// data contract attributes.
    /// </summary>
    public class AttachmentComparisonResultView
    {
        public string AttachmentComparisonStatusString { get; set; }
        public int Id { get; set; }
        public string AttachmentName { get; set; }
        public string AttachmentDate { get; set; }
    }
    /// <summary>
    /// One baseline record. Its DataMember names mix PascalCase and camelCase (for example
    /// relServerPath and sourceBaseline), so the wire keys don't follow one convention.
    /// </summary>
    [DataContract(Name = "Baseline", Namespace = "")]
    [Serializable]
    public class Baseline
    {
        [DataMember(Name = "BaselineLabel")]
        public String BaselineLabel
        {
            get;
            set;
        }

        [DataMember(Name = "WorkItemInfos")]
        public WorkItemInfoCollection WorkItemInfos
        {
            get;
            set;
        }

        [DataMember(Name = "SelectedWisIds")]
        public List<int> SelectedWisIds
        {
            get;
            set;
        }

        [DataMember(Name = "Properties")]
        public BaselineProperties Properties
        {
            get;
            set;
        }
        /// <summary>
        /// Created, ExceptionDetails, WorkItemsCreated and Log carry no DataMember, so
        /// data-contract serialization leaves them out and they are not part of the contract.
        /// </summary>
        public bool Created
        {
            get;
            set;
        }

        public ExceptionDetails ExceptionDetails { get; set; }
        public bool WorkItemsCreated
        {
            get;
            set;
        }
        public string Log
        {
            get;
            set;
        }

        [DataMember(Name = "relServerPath")]
        public string RelServerPath
        {
            get;
            set;
        }

        [DataMember(Name = "SourceControlFileItem")]
        public ScFileItem SourceControlFileItem
        {
            get;
            set;
        }

        [DataMember(Name = "IsBaselineNameExists")]
        public bool IsBaselineNameExists
        {
            get;
            set;
        }

        [DataMember(Name = "SecondaryProjectGuid")]
        public string SecondaryProjectGuid
        {
            get;
            set;
        }

        [DataMember(Name = "getLatestWorkItems")]
        public bool GetLatestWorkItems
        {
            get;
            set;
        }
        [DataMember(Name = "getByQueryString")]
        public bool GetByQueryString
        {
            get;
            set;
        }

        [DataMember(Name = "queryString")]
        public string QueryString
        {
            get;
            set;
        }

        [DataMember(Name = "bindWithReview")]
        public bool BindWithReview
        {
            get;
            set;
        }

        [DataMember(Name = "reviewId")]
        public int ReviewId
        {
            get;
            set;
        }

        [DataMember(Name = "reviewItemUrl")]
        public string ReviewItemUrl
        {
            get;
            set;
        }

        [DataMember(Name = "reviewTitle")]
        public string ReviewTitle
        {
            get;
            set;
        }

        /// <summary>
        /// The source and target baseline infos and their copied counterparts below are separate
        /// properties; nothing here links SourceBaseline to SourceCopiedBaseline.
        /// </summary>
        [DataMember(Name = "sourceBaseline")]
        public BaselineInfo SourceBaseline
        {
            get;
            set;
        }

        [DataMember(Name = "targetBaselines")]
        public BaselineInfoCollection TargetBaselines
        {
            get;
            set;
        }
        [DataMember(Name = "sourceCopiedBaseline")]
        public BaselineInfo SourceCopiedBaseline
        {
            get;
            set;
        }

        [DataMember(Name = "targetCopiedBaselines")]
        public BaselineInfoCollection TargetCopiedBaselines
        {
            get;
            set;
        }
        /// <summary>
        /// The C# name SourceWorkItemIdsRevs maps to the shorter wire key sourceWIdsRev.
        /// </summary>
        [DataMember(Name = "sourceWIdsRev")]
        public WorkItemRevisionRelationCollection SourceWorkItemIdsRevs
        {
            get;
            set;
        }
        [DataMember(Name = "InvalidParentWorkItem")]
        public bool InvalidParentWorkItem { get; set; }

        [DataMember(Name = "Hyperlink")]
        public string Hyperlink { get; set; }

        [DataMember(Name = "isDrectLinksStoreInMongo")]
        public bool IsDrectLinksStoreInMongo { get; set; }

        [DataMember(Name = "baselineCreationRevisionState")]
        public BaselineCreationRevisionState BaselineCreationRevisionState { get; set; }
        /// <summary>
        /// Stored as text, like the other dates in this file.
        /// </summary>
        [DataMember(Name = "FileCreationDateTime")]
        public string FileCreationDateTime { get; set; }
    }

    /// <summary>
    /// Result of copying a baseline: a log, the created Baseline, a summary string, flags for a
    /// name clash and an invalid parent, and the CopyParam that was used.
    /// </summary>
    [DataContract(Name = "CopyBaselineResult", Namespace = "")]
    public class CopyBaselineResult
    {
        [DataMember(Name = "Log")]
        public String Log
        {
            get;
            set;
        }

        [DataMember(Name = "CreatedBaseline")]
        public Baseline CreatedBaseline
        {
            get;
            set;
        }

        [DataMember(Name = "CopyResultSumary")]
        public string CopyResultSumary
        {
            get;
            set;
        }

        [DataMember(Name = "IsBaselineNameExists")]
        public bool IsBaselineNameExists
        {
            get;
            set;
        }

        [DataMember(Name = "SecondaryProjectGuid")]
        public string SecondaryProjectGuid
        {
            get;
            set;
        }
        [DataMember(Name = "InvalidParentWorkItem")]
        public bool InvalidParentWorkItem { get; set; }

        [DataMember(Name = "CopyParam")]
        public CopyParam CopyParam { get; set; }
    }

    /// <summary>
    /// Pairs two baselines with their per-work-item comparison results.
    /// </summary>
    [DataContract(Name = "BaselineComparisonResult", Namespace = "")]
    public class BaselineComparisonResult
    {
        [DataMember(Name = "FirstBaseline")]
        public Baseline FirstBaseline
        {
            get;
            set;
        }

        [DataMember(Name = "SecondBaseline")]
        public Baseline SecondBaseline
        {
            get;
            set;
        }

        [DataMember(Name = "BaselineWorkItemComparisonResultList")]
        public BaselineWorkItemComparisonResultCollection BaselineWorkItemComparisonResultList
        {
            get;
            set;
        }

        /// <summary>
        /// Counts the results whose status is Change; for example, three results of which two are
        /// Change give 2. It throws NullReferenceException if BaselineWorkItemComparisonResultList
        /// is null, and because it has no DataMember it is recomputed from the list rather than
        /// serialized.
        /// </summary>
        public int UpdateCount
        {
            get
            {
                return this.BaselineWorkItemComparisonResultList.FindAll(
                    bc => bc.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Change).Count;
            }
        }
    }

    /// <summary>
    /// Comparison of one work item between a first and a second side. Only the first side has a
    /// work item id, type and title; the second side records just the revision number, update id
    /// and revision id.
    /// </summary>
    [DataContract(Name = "BaselineWorkItemComparisonResult", Namespace = "")]
    public class BaselineWorkItemComparisonResult
    {
        [DataMember(Name = "FirstWorkItemId")]
        public int FirstWorkItemId
        {
            get;
            set;
        }
        [DataMember(Name = "FirstRevisionNumber")]
        public int FirstRevisionNumber
        {
            get;
            set;
        }
        /// <summary>
        /// Update ids and revision ids are strings while revision numbers are ints, so the two
        /// kinds can't be compared directly without conversion.
        /// </summary>
        [DataMember(Name = "FirstWorkItemUpdateId")]
        public string FirstWorkItemUpdateId
        {
            get;
            set;
        }

        [DataMember(Name = "FirstRevisionId")]
        public string FirstRevisionId
        {
            get;
            set;
        }
        [DataMember(Name = "FirstWorkItemType")]
        public string FirstWorkItemType
        {
            get;
            set;
        }
        [DataMember(Name = "FirstWorkItemTitle")]
        public string FirstWorkItemTitle
        {
            get;
            set;
        }

        [DataMember(Name = "SecondRevisionNumber")]
        public int SecondRevisionNumber
        {
            get;
            set;
        }

        [DataMember(Name = "SecondWorkItemUpdateId")]
        public string SecondWorkItemUpdateId
        {
            get;
            set;
        }
        [DataMember(Name = "SecondRevisionId")]
        public string SecondRevisionId
        {
            get;
            set;
        }

        [DataMember(Name = "BaselineWorkItemComparisonStatus")]
        public WorkItemComparisonResultEnum BaselineWorkItemComparisonStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Field, attachment and link results are separate lists, and each stays null unless
        /// assigned.
        /// </summary>
        [DataMember(Name = "FieldComparisonResultList")]
        public FieldComparisonResultCollection FieldComparisonResultList
        {
            get;
            set;
        }

        [DataMember(Name = "AttachmentComparisonResultList")]
        public AttachmentComparisonResultCollection AttachmentComparisonResultList
        {
            get;
            set;
        }

        [DataMember(Name = "LinkComparisonResultList")]
        public LinkComparisonResultCollection LinkComparisonResultList
        {
            get;
            set;
        }
        [DataMember(Name = "BasicComparisonResult")]
        public WorkItemBasicsComparisonResult BasicComparisonResult
        {
            get;
            set;
        }
        [DataMember(Name = "IsOpposite")]
        public bool IsOpposite
        {
            get;
            set;
        }

        [DataMember(Name = "IsWorkItemUpdateIdExists")]
        public bool IsWorkItemUpdateIdExists
        {
            get;
            set;
        }
        /// <summary>
        /// These two are not data members and so are not serialized under data contracts. This view
        /// list has the type GenerateLinkComparisonResultViewList returns, and the summarize list
        /// below reuses AttachmentComparisonResultCollection.
        /// </summary>
        public LinkComparisonResultViewCollection LinkComparisonResultViewList
        {
            get;
            set;
        }

        public AttachmentComparisonResultCollection AttachmentComparisonResultSummarizeList
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Marked Serializable as well as CollectionDataContract, unlike the link and
    /// baseline-comparison collections.
    /// </summary>
    [CollectionDataContract(Name = "AttachmentComparisonResultCollection", Namespace = "")]
    [Serializable]
    public class AttachmentComparisonResultCollection : List<AttachmentComparisonResult>
    {
    }

    /// <summary>
    /// Plain list with no contract attributes.
    /// </summary>
    public class AttachmentComparisonResultViewCollection : List<AttachmentComparisonResultView>
    {
    }
    [CollectionDataContract(Name = "BaselineCollection", Namespace = "")]
    public class BaselineCollection : List<Baseline>
    {
    }

    /// <summary>
    /// Row model with lowercase DataMember names but no DataContract attribute on the class; Id and
    /// ParentId are strings, and IsFolder and IsQuery are independent flags.
    /// </summary>
    public class BaselineCollectionComboGridModel
    {
        [DataMember(Name = "baselineLabel")]
        public string BaselineLabel
        {
            get;
            set;
        }

        [DataMember(Name = "createdBy")]
        public String CreatedBy
        {
            get;
            set;
        }

        [DataMember(Name = "createdDate")]
        public String CreatedDate
        {
            get;
            set;
        }

        [DataMember(Name = "id")]
        public string Id
        {
            get;
            set;
        }

        [DataMember(Name = "parentId")]
        public string ParentId
        {
            get;
            set;
        }
        [DataMember(Name = "isFolder")]
        public bool IsFolder { get; set; }

        [DataMember(Name = "isQuery")]
        public bool IsQuery
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Element list of BaselineComparisonResult.BaselineWorkItemComparisonResultList, which
    /// UpdateCount filters.
    /// </summary>
    [CollectionDataContract(Name = "BaselineWorkItemComparisonResultCollection", Namespace = "")]
    public class BaselineWorkItemComparisonResultCollection : List<BaselineWorkItemComparisonResult>
    {
    }
    /// <summary>
    /// Holds FieldComparisonResult items and is Serializable, matching the attachment collection.
    /// </summary>
    [CollectionDataContract(Name = "FieldComparisonResultCollection", Namespace = "")]
    [Serializable]
    public class FieldComparisonResultCollection : List<FieldComparisonResult>
    {
    }
    /// <summary>
    /// The input type of GenerateLinkComparisonResultViewList; unlike the field and attachment
    /// collections, it is not marked Serializable.
    /// </summary>
    [CollectionDataContract(Name = "LinkComparisonResultCollection", Namespace = "")]
    public class LinkComparisonResultCollection : List<LinkComparisonResult>
    {
    }
}
