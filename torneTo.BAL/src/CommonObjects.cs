/*
 * Declares the data shapes and shared constants for comparing work items, for example a baseline
 * against current revisions, and for the audit-report and logging code. A
 * BaselineWorkItemComparisonResult is the per-work-item result: it joins a
 * WorkItemBasicsComparisonResult with per-field, per-attachment and per-link result lists, and a
 * BaselineWorkItemComparisonResultCollection carries many of them. CompareBaselineModel bundles
 * the baseline, both sides' work items, index bounds and the services used to run a comparison.
 * The types are plain property bags with no constructors or checks, so every reference member
 * stays null until a caller assigns it. They are shaped for DataContractSerializer, and
 * WorkItemInfoCollection also for MessagePack.
 */
using torneTo.Web.Persistence;

using MessagePack;
using MessagePack.Resolvers;

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.BAL
{
    /// <summary>
    /// An empty Namespace keeps the serialized XML free of a namespace URI, and Name pins the
    /// element name so renaming the class does not change the wire format. Members marked
    /// [DataMember] with no Name are written under their property names, so renaming one of those
    /// properties does change the payload.
    /// </summary>
    [DataContract(Name = "BaselineWorkItemComparisonResult", Namespace = "")]
    public class BaselineWorkItemComparisonResult
    {
        /// <summary>
        /// FirstWorkItemId is the only work item id stored at this level. BasicComparisonResult
        /// holds both ids.
        /// </summary>
        [DataMember]
        public int FirstWorkItemId { get; set; }
        
        [DataMember]
        public int FirstRevisionNumber { get; set; }

        [DataMember]
        public string FirstWorkItemUpdateId { get; set; }

        [DataMember]
        public string FirstRevisionId { get; set; }
        
        [DataMember]
        public string FirstWorkItemType { get; set; }

        [DataMember]
        public string FirstWorkItemTitle { get; set; }
       
        [DataMember]
        public string SecondWorkItemTitle { get; set; } 

        [DataMember]
        public int SecondRevisionNumber { get; set; }

        [DataMember]
        public string SecondWorkItemUpdateId { get; set; }

        [DataMember]
        public string SecondRevisionId { get; set; }
        
        /// <summary>
        /// Overall verdict for the item as a whole. Per-field, per-attachment and per-link outcomes
        /// are kept in the three lists below and can each hold a different status.
        /// </summary>
        [DataMember]
        public WorkItemComparisonResultEnum BaselineWorkItemComparisonStatus { get; set; }
        
        [DataMember]
        public FieldComparisonResultCollection FieldComparisonResultList { get; set; }
        
        [DataMember]
        public AttachmentComparisonResultCollection AttachmentComparisonResultList { get; set; }
        
        [DataMember]
        public LinkComparisonResultCollection LinkComparisonResultList { get; set; }

        /// <summary>
        /// Holds the side-by-side metadata and the standard field comparisons. It is a separate
        /// object from FieldComparisonResultList, so a consumer reads both.
        /// </summary>
        [DataMember]
        public WorkItemBasicsComparisonResult BasicComparisonResult { get; set; }

        [DataMember]
        public bool IsOpposite { get; set; }

        [DataMember]
        public bool IsWorkItemUpdateIdExists { get; set; }
    }

    /// <summary>
    /// Each List subclass with a CollectionDataContract gets a fixed collection name in the
    /// serialized output, and each of its entries is written as a child element. Serialization
    /// needs the derived type rather than a bare List&lt;T&gt;.
    /// </summary>
    [CollectionDataContract(Namespace = "", Name = "AttachmentComparisonResultCollection")]
    public class AttachmentComparisonResultCollection : List<AttachmentComparisonResult> { }

    [CollectionDataContract(Namespace = "", Name = "BaselineCollection")]
    public class BaselineCollection : List<Baseline> { }


    [CollectionDataContract(Namespace = "", Name = "BaselineWorkItemComparisonResultCollection")]
    public class BaselineWorkItemComparisonResultCollection : List<BaselineWorkItemComparisonResult> { }

    [CollectionDataContract(Namespace = "", Name = "FieldComparisonResultCollection")]
    public class FieldComparisonResultCollection : List<FieldComparisonResult> { }

    [CollectionDataContract(Namespace = "", Name = "LinkComparisonResultCollection")]
    public class LinkComparisonResultCollection : List<LinkComparisonResult> { }

    [CollectionDataContract(Name = "RevisionInfoCollection", Namespace = "")]
    public class RevisionInfoCollection : List<RevisionInfo> { }

    /// <summary>
    /// The formatter attribute makes MessagePack write the list as an array of WorkItemInfo and,
    /// when reading, fill a new WorkItemInfoCollection. A round trip therefore gives back the
    /// derived type and not a plain List. [Serializable] and the collection data contract cover the
    /// other two serializers, so this one type can travel over all three.
    /// </summary>
    [Serializable]
    [MessagePackObject]
    [MessagePackFormatter(typeof(MessagePack.Formatters.GenericCollectionFormatter<WorkItemInfo, WorkItemInfoCollection>))]
    [CollectionDataContract(Name = "WorkItemInfoCollection", Namespace = "")]
    public class WorkItemInfoCollection : List<WorkItemInfo>
    {          
    }

    public partial class Constants
    {
        /// <summary>
        /// Field reference names used as lookup keys in a work item's field set. They must match
        /// the keys exactly, case included, or a lookup finds nothing.
        /// </summary>
        public const string SYSTEM_ID = "System.Id";
        public const string SYSTEM_HISTORY = "System.History";
        public const string SYSTEM_DESCRIPTION = "System.Description";
        public const string SYSTEM_TITLE = "System.Title";
        public const string CHANGED_BY_REFERENCE_NAME = "System.ChangedBy";
        public const string CHANGED_DATE_REFERENCE_NAME = "System.ChangedDate";
        public const string TESTCASE_STEPS_REFERENCE_NAME = "Microsoft.VSTS.TCM.Steps";
        /// <summary>
        /// A plain key name, unlike the dotted field reference names above.
        /// </summary>
        public const string UPDATEID = "UpdateId";
        public const string TESTCASE_PARAMETER_VALUES_REFERENCE_NAME = "Microsoft.VSTS.TCM.Parameters";
        public const string TESTCASE_LOCAL_DATA_SOURCE_REFERENCE_NAME = "Microsoft.VSTS.TCM.LocalDataSource";
        public const string LINK_WORK_ITEMS_FIELD_REFERENCE_NAME = "MR.LinkedWorkitems";
        public const string LINK_WI_ANY_REF_NAME = "[Any]";
        /// <summary>
        /// Keys for custom properties in the audit report. The first three carry counts per state
        /// for one set of requests, and the ALL_ variants below carry the totals across all of
        /// them.
        /// </summary>
        public const string REVIEW_MANAGEMENT_AUDIT_REPORT_CUSTOM_PROP_APPROVED_REQUESTS_COUNT = "ig.review.management.ar.cp.approved.request.count";
        public const string REVIEW_MANAGEMENT_AUDIT_REPORT_CUSTOM_PROP_REJECTED_REQUESTS_COUNT = "ig.review.management.ar.cp.rejected.request.count";
        public const string REVIEW_MANAGEMENT_AUDIT_REPORT_CUSTOM_PROP_NORESPONSE_REQUESTS_COUNT = "ig.review.management.ar.cp.noresponse.request.count";
        public const string REVIEW_MANAGEMENT_AUDIT_REPORT_CUSTOM_PROP_REQUESTS_APPROVER = "ig.review.management.ar.cp.requests.approver";
        public const string REVIEW_MANAGEMENT_AUDIT_REPORT_CUSTOM_PROP_REQUESTS_STATUS = "ig.review.management.ar.cp.requests.status";
        public const string REVIEW_MANAGEMENT_AUDIT_REPORT_CUSTOM_PROP_REQUESTS_COMMENTS = "ig.review.management.ar.cp.requests.comments";
        public const string REVIEW_MANAGEMENT_AUDIT_REPORT_CUSTOM_PROP_APPROVAL_AS_PACKAGE = "ig.review.management.ar.cp.approval.as.package";
        public const string REVIEW_MANAGEMENT_AUDIT_REPORT_CUSTOM_PROP_SIGNATURE_REQUIRED = "ig.review.management.ar.cp.signature.required";
        public const string REVIEW_MANAGEMENT_AUDIT_REPORT_CUSTOM_PROP_PURPOSE = "ig.review.management.ar.cp.purpose";
        public const string REVIEW_MANAGEMENT_AUDIT_REPORT_CUSTOM_PROP_AUTHOR = "ig.review.management.ar.cp.author";
        public const string REVIEW_MANAGEMENT_AUDIT_REPORT_CUSTOM_PROP_ALL_APPROVED_REQUESTS_COUNT = "ig.review.management.ar.cp.all.approved.request.count";
        public const string REVIEW_MANAGEMENT_AUDIT_REPORT_CUSTOM_PROP_ALL_REJECTED_REQUESTS_COUNT = "ig.review.management.ar.cp.all.rejected.request.count";
        public const string REVIEW_MANAGEMENT_AUDIT_REPORT_CUSTOM_PROP_ALL_NORESPONSE_REQUESTS_COUNT = "ig.review.management.ar.cp.all.noresponse.request.count";

        /// <summary>
        /// Feature id checked when deciding whether the toolbar action that generates the audit
        /// report is allowed.
        /// </summary>
        public const string REVIEW_MANAGEMENT_PERMISSION_AUDIT_REPORT_GENERATION_FEATURE_ID = "torneTo.Web.Review.Permissions.Toolbar.AuditReportGeneration";

        /// <summary>
        /// The three response states a request can be tallied under. They line up with the
        /// approved, rejected and no-response counts above.
        /// </summary>
        public const string RESPONSE_STATE_APPROVED = "Response.State.Approved";
        public const string RESPONSE_STATE_REJECTED = "Response.State.Rejected";
        public const string RESPONSE_STATE_NORESPONSE = "Response.State.NoResponse";

        #region Comparer constants
        /// <summary>
        /// Opening markup for a test case's steps rendered as an HTML table. The end tag closes
        /// tbody, table and div in reverse order of opening, so text put between the two must
        /// consist only of table rows.
        /// </summary>
        public const string WORKITEM_COMPARER_TESTCASE_START_TAG = "<div><table  style=\"width:100%;border-collapse:collapse;\" class=\"wi-panel-table\"><tbody>";
        public const string WORKITEM_COMPARER_TESTCASE_END_TAG = "</tbody></table></div>";
        /// <summary>
        /// Element and attribute names read from a test case steps document: a single step, a
        /// reference to a shared step set, and the parameterized text inside a step.
        /// </summary>
        public const string WORKITEM_COMPARER_TESTCASE_STEP = "step";
        public const string WORKITEM_COMPARER_TESTCASE_COMPREF = "compref";
        public const string WORKITEM_COMPARER_TESTCASE_PARAMETERIZED_STRING = "parameterizedString";
        public const string WORKITEM_COMPARER_TESTCASE_STEP_FIELD_NULL = "Testcase step field is Null";
        public const string WORKITEM_COMPARER_TESTCASE_STEP_NODE_NULL = "Testcase step field is Null";
        #endregion

        /// <summary>
        /// Both extensions include the leading dot, so they are appended straight to a base name:
        /// "report" + ".xml" gives "report.xml". The two values differ in letter case, so a
        /// case-sensitive comparison against a file name must match the case used here.
        /// </summary>
        public const string XML_FILE_EXTENSION_WITH_DOT = ".xml";

        public const string PNG_FILE_EXTENSION_WITH_DOT = ".PNG";

        /// <summary>
        /// The spaces and braces make each marker stand out inside a log line when appended. For
        /// example, "Start" + CONST_AUDIT_REPORT_GENERATION_LOG_IDENTIFIER gives "Start
        /// **{Audit_Report_Log}** ". A log search for a marker must use the exact text.
        /// </summary>
        public const string CONST_REVIEW_MIGRATION_LOG_IDENTIFIER = " **{Review_Migration_Log}** ";
        public const string CONST_AUDIT_REPORT_GENERATION_LOG_IDENTIFIER = " **{Audit_Report_Log}** ";
        /// <summary>
        /// Work item type name, compared as-is, so the space and capitals matter.
        /// </summary>
        public const string CONST_TEST_CASE_TYPE = "Test Case";

        /// <summary>
        /// Class and method names that AliceBotRepository logs on entry and exit.
        /// </summary>
        /// <summary>
        /// Name of the request header that carries the access token key.
        /// </summary>
        public const string CONST_TOKENKEY = "tokenkey";
        /// <summary>
        /// These are literal strings, not nameof expressions, so renaming a method does not update
        /// its constant. Log entries then keep the old name.
        /// </summary>
        public const string CONST_CLASS_ALICEBOT_REPOSITORY = "AliceBotRepository";
        public const string CONST_METHOD_PUBLISHBACKLOGWORKITEMS = "PublishBacklogWorkItems";
        public const string CONST_METHOD_CREATEWORKITEMANDPROPERTYUPDATE = "CreateWorkItemAndPropertyUpdate";
        public const string CONST_METHOD_GETWORKITEMPOPERTYANDUPDATE = "GetWorkItemPopertyAndUpdate";
        public const string CONST_METHOD_CREATEWORKITEM = "CreateWorkItem";
        public const string CONST_METHOD_CREATEWORKITEMRELATION = "CreateWorkItemRelation";
        public const string CONST_METHOD_GETSERVERELEMENT = "GetServerElement";
        public const string CONST_METHOD_ORDERLISTINHTML = "OrderListInHtml";

        /// <summary>
        /// Ends with a space so the field's name can be appended directly. Adding "System.Title"
        /// yields "...due to the read-only field System.Title".
        /// </summary>
        public const string CONST_READONLY_FIELD_ERROR_MESSAGE_FOR_BASELINE = "An error occurred while creating the baseline due to the read-only field ";
        /// <summary>
        /// Status text compared against a field's state to detect read-only fields.
        /// </summary>
        public const string CONST_READONLY_STATUS = "readonly";
    }

    /// <summary>
    /// One row of a field comparison: the field's identity, the value on each side and the verdict.
    /// </summary>
    [DataContract(Name = @"FieldComparisonResult", Namespace = "")]
    public class FieldComparisonResult
    {
        [DataMember(Name = @"FieldName")]
        public string FieldName { get; set; }

        [DataMember(Name = @"FieldReferenceName")]
        public string FieldReferenceName { get; set; }

        [DataMember(Name = @"FieldType")]
        public string FieldType { get; set; }

        /// <summary>
        /// Declared dynamic, so a value of any field type can be held without conversion. To the
        /// serializer the member counts as object, so the runtime type of each value decides how it
        /// is written.
        /// </summary>
        [DataMember(Name = @"FieldFirstValue")]
        public dynamic FieldFirstValue { get; set; }

        [DataMember(Name = @"FieldSecondValue")]
        public dynamic FieldSecondValue { get; set; }

        [DataMember(Name = @"FieldComparisonStatus")]
        public ComparisonResultEnum FieldComparisonStatus { get; set; }

        /// <summary>
        /// FieldFirstFinalValue and FieldSecondFinalValue have no [DataMember], so
        /// DataContractSerializer does not write them. They live only in memory next to the raw
        /// values and are lost across a serialization round trip.
        /// </summary>
        public dynamic FieldFirstFinalValue
        {
            get;
            set;
        }

        public dynamic FieldSecondFinalValue
        {
            get;
            set;
        }
    }


    /// <summary>
    /// Outcome for one link. It identifies the target by id and optionally by a full WorkItemInfo,
    /// which may be null if only the id is known.
    /// </summary>
    [DataContract(Name = @"LinkComparisonResult", Namespace = "")]
    public class LinkComparisonResult
    {
        [DataMember(Name = @"LinkTypeName")]
        public string LinkTypeName { get; set; }

        [DataMember(Name = @"TargetLinkWorkItemId")]
        public int TargetLinkWorkItemId { get; set; }

        [DataMember(Name = @"TargetLinkWorkItemInfo")]
        public WorkItemInfo TargetLinkWorkItemInfo { get; set; }

        [DataMember(Name = @"LinkComparisonStatus")]
        public LinkComparisonResultEnum LinkComparisonStatus { get; set; }

        [DataMember(Name = @"LinkComments")]
        public string LinkComments { get; set; }
    }

    /// <summary>
    /// A single link from a work item at a point in time. The added and removed moments are kept as
    /// strings, so these types do no date parsing or time-zone handling.
    /// </summary>
    [Serializable, DataContract(Name = @"LinkInfo", Namespace = "")]
    public class LinkInfo
    {
        [DataMember(Name = @"RelatedWorkItemId")]
        public int RelatedWorkItemId { get; set; }

        [DataMember(Name = @"RemoveDateUtc")]
        public string RemoveDateUtc { get; set; }

        [DataMember(Name = @"AddedDateUtc")]
        public string AddedDateUtc { get; set; }

        [DataMember(Name = @"LinkType")]
        public string LinkType { get; set; }

        [DataMember(Name = @"LinkComments")]
        public string LinkComments { get; set; }

        [DataMember(Name = @"LinkedWorkItemInfo")]
        public WorkItemInfo LinkedWorkItemInfo { get; set; }
    }

    /// <summary>
    /// One revision of a work item plus its reviewer details. Dates are strings, and
    /// LastChangedDate and LastChangedDateOriginal are separate members, so both forms travel side
    /// by side without conversion.
    /// </summary>
    [DataContract(Name = "RevisionInfo", Namespace = "")]
    public class RevisionInfo
    {
        [DataMember(Name = @"Id")]
        public int Id { get; set; }

        [DataMember(Name = @"RevisionUpdateId")]
        public int RevisionUpdateId { get; set; }

        [DataMember(Name = @"RevisionNumber")]
        public int RevisionNumber { get; set; }

        [DataMember(Name = @"LastChangedBy")]
        public string LastChangedBy { get; set; }

        [DataMember(Name = @"LastChangedDate")]
        public string LastChangedDate { get; set; }

        [DataMember(Name = @"LastChangedDateOriginal")]
        public string LastChangedDateOriginal { get; set; }

        [DataMember(Name = @"State")]
        public string State { get; set; }

        /// <summary>
        /// The two reviewer members are named in camelCase on the wire while the properties use
        /// PascalCase. A client must use the serialized names.
        /// </summary>
        [DataMember(Name = "responderType")]
        public torneTo.Web.Common.ResponderType ResponderType { get; set; }

        [DataMember(Name = "listReviewStatus")]
        public List<torneTo.Web.Common.ReviewStatus> ListReviewStatus { get; set; }
    }

    /// <summary>
    /// Has the same members as RevisionInfo except that the update id member is named UpdateId
    /// instead of RevisionUpdateId. Its separate contract name keeps the two types distinct in
    /// serialized form.
    /// </summary>
    [DataContract(Name = "UpdateIdInfo", Namespace = "")]
    public class UpdateIdInfo
    {
        [DataMember(Name = @"Id")]
        public int Id { get; set; }

        [DataMember(Name = @"UpdateId")]
        public int UpdateId { get; set; }

        [DataMember(Name = @"RevisionNumber")]
        public int RevisionNumber { get; set; }

        [DataMember(Name = @"LastChangedBy")]
        public string LastChangedBy { get; set; }

        [DataMember(Name = @"LastChangedDate")]
        public string LastChangedDate { get; set; }

        [DataMember(Name = @"LastChangedDateOriginal")]
        public string LastChangedDateOriginal { get; set; }

        [DataMember(Name = @"State")]
        public string State { get; set; }
        [DataMember(Name = @"responderType")]
        public torneTo.Web.Common.ResponderType ResponderType { get; set; }
        [DataMember(Name = @"listReviewStatus")]
        public List<torneTo.Web.Common.ReviewStatus> ListReviewStatus { get; set; }

    }

    
    /// <summary>
    /// Unlike the collections above, this one has no CollectionDataContract attribute, so its
    /// serialized name is not fixed in this file.
    /// </summary>
    public class UpdateIdInfoCollection : List<UpdateIdInfo> { }

    [CollectionDataContract(Name = "WIQueryFolderCollection", Namespace = "")]
    public class WIQueryFolderCollection : List<WIQueryFolder>
    {}

    /// <summary>
    /// A node in a tree of saved queries. SubFolders nests further folders of the same type to any
    /// depth, and Queries holds the leaf queries in this folder. Either list may be null, so code
    /// walking the tree must check both before recursing.
    /// </summary>
    [DataContract(Name = "WIQueryFolder", Namespace = "")]
    public class WIQueryFolder
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public WIQueryFolderCollection SubFolders { get; set; }

        [DataMember]
        public WIQueryItemCollection Queries { get; set; }
        
    }

    [CollectionDataContract(Name = "WIQueryItemCollection", Namespace = "")]
    public class WIQueryItemCollection : List<WIQueryItem> { }

    [DataContract(Name = "WIQueryItem", Namespace = "")]
    public class WIQueryItem 
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// The query's text, carried as an opaque string and not parsed here.
        /// </summary>
        [DataMember]
        public string QueryText { get; set; }
    }

    /// <summary>
    /// Side-by-side metadata for the two compared work items, plus one FieldComparisonResult per
    /// standard field. Every member has an explicit Name that equals its wire name, so renaming a
    /// property keeps the payload the same. Changing a Name string does change it, including the
    /// spelling of "LatestRevisonNumber".
    /// </summary>
    [DataContract(Name = @"WorkItemBasicsComparisonResult", Namespace = "")]
    public class WorkItemBasicsComparisonResult
    {
        [DataMember(Name = @"FirstWorkItemId")]
        public int FirstWorkItemId { get; set; }

        [DataMember(Name = @"SecondWorkItemId")]
        public int SecondWorkItemId { get; set; }

        [DataMember(Name = @"FirstWorkItemRevisionNumber")]
        public int FirstWorkItemRevisionNumber { get; set; }

        [DataMember(Name = @"SecondWorkItemRevisionNumber")]
        public int SecondWorkItemRevisionNumber { get; set; }

        [DataMember(Name = @"FirstWorkItemCreatedBy")]
        public string FirstWorkItemCreatedBy { get; set; }

        [DataMember(Name = @"SecondWorkItemCreatedBy")]
        public string SecondWorkItemCreatedBy { get; set; }

        [DataMember(Name = @"FirstWorkItemCreatedDate")]
        public string FirstWorkItemCreatedDate { get; set; }

        [DataMember(Name = @"SecondWorkItemCreatedDate")]
        public string SecondWorkItemCreatedDate { get; set; }

        [DataMember(Name = @"LatestRevisonNumber")]
        public int LatestRevisonNumber { get; set; }

        [DataMember(Name = @"FirstWorkItemChangedBy")]
        public string FirstWorkItemChangedBy { get; set; }

        [DataMember(Name = @"FirstWorkItemChangedDate")]
        public string FirstWorkItemChangedDate { get; set; }

        [DataMember(Name = @"SecondWorkItemChangedBy")]
        public string SecondWorkItemChangedBy { get; set; }

        [DataMember(Name = @"SecondWorkItemChangedDate")]
        public string SecondWorkItemChangedDate { get; set; }

        [DataMember(Name = @"FirstWorkItemType")]
        public string FirstWorkItemType { get; set; }

        [DataMember(Name = @"SecondWorkItemType")]
        public string SecondWorkItemType { get; set; }

        [DataMember(Name = @"TitleFieldComparisonResult")]
        public FieldComparisonResult TitleFieldComparisonResult { get; set; }

        [DataMember(Name = @"WorkItemTypeComparisonResult")]
        public FieldComparisonResult WorkItemTypeComparisonResult { get; set; }

        [DataMember(Name = @"AssignedToComparisonResult")]
        public FieldComparisonResult AssignedToComparisonResult { get; set; }

        [DataMember(Name = @"StateFieldComparisonResult")]
        public FieldComparisonResult StateFieldComparisonResult { get; set; }

        [DataMember(Name = @"ReasonFieldComparisonResult")]
        public FieldComparisonResult ReasonFieldComparisonResult { get; set; }

        [DataMember(Name = @"AreaPathFieldComparisonResult")]
        public FieldComparisonResult AreaPathFieldComparisonResult { get; set; }

        [DataMember(Name = @"IterationFieldComparisonResult")]
        public FieldComparisonResult IterationFieldComparisonResult { get; set; }

        [DataMember(Name = @"DescriptionFieldComparisonResult")]
        public FieldComparisonResult DescriptionFieldComparisonResult { get; set; }

        [DataMember(Name = @"TestCaseStepsFieldComparisonResult")]
        public FieldComparisonResult TestCaseStepsFieldComparisonResult { get; set; }

        /// <summary>
        /// Lowercase first letter on the wire, like baselineName and isWorkItemDeleted below.
        /// Clients must match that casing.
        /// </summary>
        [DataMember(Name = @"workItemStatusComparisonResult")]
        public ComparisonResultEnum WorkItemStatusComparisonResult { get; set; }

        [DataMember(Name = @"baselineName")]
        public string BaselineName { get; set; }

        [DataMember(Name = @"TestCaseParameterFieldComparisonResult")]
        public FieldComparisonResult TestCaseParameterFieldComparisonResult { get; set; }

        [DataMember(Name = @"isWorkItemDeleted")]
        public bool IsWorkItemDeleted { get; set; }
    }

    /// <summary>
    /// Carries everything one comparison run needs in a single object: the baseline, the work items
    /// on each side, the next-revision server elements, position bounds, collection identity,
    /// option flags and the services used to load data.
    /// </summary>
    [DataContract(Name = @"compareBaselineModel", Namespace = "")]
    public class CompareBaselineModel
    {
        [DataMember(Name = @"baseline")]
        public Baseline Baseline { get; set; }

        [DataMember(Name = "firstWorkItemInfos")]
        public WorkItemInfoCollection FirstWorkItemInfos { get; set; }

        /// <summary>
        /// Both sides are arrays of IServerElementBase, while FirstWorkItemInfos holds the lighter
        /// WorkItemInfo form of the first side.
        /// </summary>
        [DataMember(Name = "firstWorkItems")]
        public IServerElementBase[] FirstWorkItems { get; set; }

        [DataMember(Name = "secondWorkItems")]
        public IServerElementBase[] SecondWorkItems { get; set; }

        [DataMember(Name = "lstServerElementsOfNextRev")]
        public List<IServerElement> LstServerElementsOfNextRev { get; set; }

        [DataMember(Name = "firstIndex")]
        public int FirstIndex { get; set; }

        [DataMember(Name = "lastIndex")]
        
        public int LastIndex { get; set; }
        [DataMember(Name = "collectionName")]
        
        public string CollectionName { get; set; }
        [DataMember(Name = "collectionId")]
        
        public string CollectionId { get; set; }
        [DataMember(Name = "persistenceServer")]
        
        public IPersistenceServer PersistenceServer { get; set; }
        /// <summary>
        /// Option flags read by the comparison. IsConsiderLinksAsChange decides whether link
        /// differences are treated as changes.
        /// </summary>
        [DataMember(Name = "isContextualComparison")]
        
        public bool IsContextualComparison { get; set; }
        [DataMember(Name = "isConsiderLinksAsChange")]
        
        public bool IsConsiderLinksAsChange { get; set; }
        [DataMember(Name = "repository")]
        public BaselineRepository Repository { get; set; }
    }
}
