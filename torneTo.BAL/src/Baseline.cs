/*
 * Holds one baseline and turns it into an XML string and back. A baseline is a label, snapshots of
 * work items with their revision numbers, a review binding, links to plain and copied source and
 * target baselines, and project location data. GenerateXml builds a TfsBaseLine root and calls
 * four private writers for the label, the properties and direct-links flag, the links, and the
 * work items. PopulateFromXml reads the same element names back and decodes every field the
 * writers HTML-encoded. The class also carries DataContract, MessagePack, JSON and BSON
 * attributes, and some members, such as the query settings, appear only in those formats. The JSON
 * constructor, AddHours and PopulateFromXml keep mCreatedDate and mProperties.CreatedDate in step
 * by formatting with the same pattern.
 */
using GemBox.Document;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using MessagePack;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Xml;
namespace torneTo.BAL
{
	/// <summary>
	/// MessagePackObject(true) keys members by their property names, so renaming a property changes
	/// the MessagePack format. Data contract names are fixed by the DataMember attributes instead.
	/// </summary>
	[Serializable, DataContract(Name = "Baseline", Namespace = ""), MessagePackObject(true)]
	public class Baseline
	{
		/// <summary>
		/// Written as the text of BaseLineLabel. PopulateFromXml replaces it only after the whole
		/// document has been read without an outer exception.
		/// </summary>
		private string mBaseLineLabel;

		/// <summary>
		/// Set from the constructor's parentFolderPath argument. GenerateXml does not write it for
		/// the baseline itself; only linked BaselineInfo entries carry a RelServerPath element.
		/// </summary>
		private string mBaseLineRelServerPath;

		/// <summary>
		/// GenerateWorkItemsXmlNode enumerates this without a null check, so it must be assigned
		/// before GenerateXml runs; null entries inside it are skipped. PopulateFromXml replaces it
		/// with a newly built collection.
		/// </summary>
		private WorkItemInfoCollection mWorkItemInfos;

		/// <summary>
		/// The JSON constructor sets this to the UTC time. AddHours shifts it, and PopulateFromXml
		/// replaces it with a parsed CreatedDate attribute. mProperties.CreatedDate is formatted
		/// from it each time; the parameterless constructor leaves it at default(DateTime).
		/// </summary>
		private DateTime mCreatedDate;

		/// <summary>
		/// The source control file is kept out of binary and MessagePack serialisation. The getters
		/// that read it fall back to empty or MaxValue after a round trip.
		/// </summary>
		[NonSerialized]
		private ISourceControlFile mSourceControlFile;

		/// <summary>
		/// The JSON constructor and PopulateFromXml always assign it. The parameterless constructor
		/// leaves it null, while GenerateXml and AddHours both dereference it.
		/// </summary>
		private BaselineProperties mProperties;

		/// <summary>
		/// Read by FileCreationDateTime only while that property has no cached string.
		/// </summary>
		private ScFileItem mScFileItem;

		/// <summary>
		/// Written to LINKS/ReviewLink as True or False and read back with Convert.ToBoolean.
		/// </summary>
		private bool mBindWithReview;

		/// <summary>
		/// Written with int.ToString and read with Convert.ToInt32, so a review id of 0 round-trips
		/// as 0.
		/// </summary>
		private int mReviewId;

		private string mReviewItemUrl;

		private string mReviewTitle;

		/// <summary>
		/// The plain source link. The JSON constructor fills it only when isCopiedBaseline is
		/// false, and the XML writer emits only its label, date, author and path.
		/// </summary>
		private BaselineInfo mSourceBaseline;

		/// <summary>
		/// Target links. PopulateFromXml builds a new collection whenever BaselineLinks exists,
		/// even if no plain targets follow.
		/// </summary>
		private BaselineInfoCollection mTargetBaselines;

		/// <summary>
		/// Set by the JSON constructor and read only there, to choose which source slot receives
		/// sourceBaseline.
		/// </summary>
		private bool mIsCopiedBaseline;

		/// <summary>
		/// The copied source link. It is written with the full location fields and the isCopied
		/// attribute.
		/// </summary>
		private BaselineInfo mSourceCopiedBaseline;

		/// <summary>
		/// Copied targets. PopulateFromXml creates this collection on the first copied target and
		/// appends to any collection already present.
		/// </summary>
		private BaselineInfoCollection mTargetCopiedBaselines;

		/// <summary>
		/// The baseline's own location, filled by the JSON constructor. GenerateXml does not write
		/// these location fields, so they travel only through the attribute-driven serialisers.
		/// </summary>
		private string mServerUrl;

		private string mProjectUri;

		private string mRootFolder;

		private string mTeamName;

		private string mTeamGuid;

		private string mProjectName;

		private string mCollectionName;

		/// <summary>
		/// Each relation pairs a source work item id and revision with a TargetWorkItemId.
		/// GenerateWorkItemsXmlNode looks up one relation per written item, and PopulateFromXml
		/// rebuilds the collection from sourceWidsRev nodes.
		/// </summary>
		private WorkItemRevisionRelationCollection mSourceWiIdsRev;

		/// <summary>
		/// DateTime.MaxValue means the creation time has not yet been taken from
		/// SourceControlFileItem. Once FileCreationDateTime replaces it, the file item is not read
		/// again.
		/// </summary>
		private DateTime mBaselineCreationTime = DateTime.MaxValue;

		/// <summary>
		/// Cached text of FileCreationDateTime; an empty string means it is not yet computed.
		/// </summary>
		private string mDateTime = string.Empty;

		/// <summary>
		/// Filled as a side effect of reading FileCreatedBy.
		/// </summary>
		private string mBaselineCreationBy;

		/// <summary>
		/// Written as the IsDirectLinksExists element directly under the root.
		/// </summary>
		private bool mIsDirectLinksExists;

		/// <summary>
		/// Decides, per work item, whether GenerateWorkItemsXmlNode writes a
		/// WorkItemDirectLinksInfo element.
		/// </summary>
		private bool mIsLinksStoreInMongo;

		/// <summary>
		/// Element and attribute names of the XML format. The writer and reader spell these names
		/// as string literals, so changing a value here alone does not change the format.
		/// </summary>
		private const string CONST_NODE_TFS_BASELINE = "TfsBaseLine";

		private const string CONST_NODE_BASELINE_LABEL = "BaseLineLabel";

		private const string CONST_BASELINE_CREATED_BY_ATT = "CreatedBy";

		private const string CONST_BASELINE_CREATED_DATE_ATT = "CreatedDate";

		private const string CONST_NODE_BASELINE_PROPERTIES = "PROPERTIES";

		private const string CONST_NODE_BASELINE_DESCRIPTION = "DESC";

		private const string CONST_NODE_BASELINE_STATE = "STATE";

		private const string CONST_NODE_BASELINE_UPDATED_BY = "UPDATEDBY";

		private const string CONST_NODE_BASELINE_UPDATED_DATE = "UPDATEDDATE";

		private const string CONST_NODE_WORKITEMS = "WorkItems";

		private const string CONST_NODE_WORKITEM = "WI";

		private const string CONST_NODE_WORKITEM_ID = "Id";

		private const string CONST_NODE_WORKITEM_REVISION_NUMBER = "RN";

		private const string CONST_NODE_WORKITEM_UPDATE_ID = "UpdateId";

		private const string CONST_NODE_WORKITEM_TITLE = "Title";

		private const string CONST_NODE_WORKITEM_TYPE = "Type";

		private const string CONST_NODE_WORKITEM_REV_DATE = "RevDate";

		private const string CONST_NODE_WORKITEM_STATE = "State";

		private const string CONST_NODE_WORKITEM_AREA_PATH = "AreaPath";

		private const string CONST_NODE_WORKITEM_ITERATION = "Iteration";

		private const string CONST_NODE_WORKITEM_ASSIGNEDTO = "AssignedTo";

		private const string CONST_NODE_WORKITEM_ACCOUNTNAME = "AccountName";

		private const string CONST_NODE_WORKITEM_ACCOUNTEMAILADDRESS = "AccountEmailAddress";

		private const string CONST_NODE_BASELINE_REVIEW_LINK_ATT = "ReviewLink";

		private const string CONST_NODE_BASELINE_REVIEW_ID_ATT = "ReviewId";

		private const string CONST_NODE_BASELINE_REVIEW_ITEM_URL_ATT = "ReviewItemUrl";

		private const string CONST_NODE_BASELINE_REVIEW_TITLE_ATT = "ReviewTitle";

		private const string CONST_NODE_BASELINE_LINKS = "LINKS";

		private const string CONST_NODE_BASELINE_BASELINE_LINKS = "BaselineLinks";

		private const string CONST_NODE_BASELINE_LINK_BASELINE_LABEL = "LinkBaselineLabel";

		private const string CONST_NODE_BASELINE_REL_SERVER_PATH = "RelServerPath";

		private const string CONST_NODE_BASELINE_BASELINE_INFO = "BaselineInfo";

		private const string CONST_NODE_BASELINE_IS_SOURCE_ATT = "isSource";

		private const string CONST_NODE_BASELINE_IS_Copied_ATT = "isCopied";

		private const string CONST_NODE_BASELINE_WORKITEMS_DIRECT_LINK_INFO = "WorkItemDirectLinksInfo";

		private const string CONST_NODE_BASELINE_IS_DIRECT_LINKS_EXISTS = "IsDirectLinksExists";

		private const string CONST_NODE_BASELINE_SERVER_URL = "ServerURL";

		private const string CONST_NODE_BASELINE_PROJECT_URI = "ProjectUri";

		private const string CONST_NODE_BASELINE_PROJECT_NAME = "ProjectName";

		private const string CONST_NODE_BASELINE_COLLECTION_NAME = "CollectionName";

		private const string CONST_NODE_BASELINE_TEAM_NAME = "TeamName";

		private const string CONST_NODE_BASELINE_TEAM_GUID = "TeamGuid";

		private const string CONST_NODE_BASELINE_ROOT_FOLDER = "RootFolder";

		private const string CONST_NODE_SOURCE_BASELINE_WIDS = "sourceWidsRev";

		private const string CONST_NODE_SOURCE_BASELINE_WIDSREVSCOLLECTION = "sourceWidsRevcollection";

		private const string CONST_NODE_SOURCE_WID = "sourceWids";

		private const string CONST_NODE_SOURCE_REVID = "sourceRevids";

		/// <summary>
		/// This is an absolute XPath, evaluated from the document root.
		/// </summary>
		private const string CONST_NODE_WORKITEMS_PROPERTIES = "/TfsBaseLine/WorkItems//WI//*";

		[DataMember(Name = "BaselineLabel")]
		public string BaselineLabel
		{
			get
			{
				return mBaseLineLabel;
			}
			set
			{
				mBaseLineLabel = value;
			}
		}

		[DataMember(Name = "relServerPath")]
		public string RelServerPath
		{
			get
			{
				return mBaseLineRelServerPath;
			}
			set
			{
				mBaseLineRelServerPath = value;
			}
		}

		[DataMember(Name = "WorkItemInfos")]
		public WorkItemInfoCollection WorkItemInfos
		{
			get
			{
				return mWorkItemInfos;
			}
			set
			{
				mWorkItemInfos = value;
			}
		}

		/// <summary>
		/// Not written by GenerateXml or read by PopulateFromXml; only the attribute-driven
		/// serialisers carry it.
		/// </summary>
		[DataMember(Name = "SelectedWisIds")]
		public List<int> SelectedWisIds
		{
			get;
			set;
		}

		[DataMember(Name = "Properties")]
		public BaselineProperties Properties
		{
			get
			{
				return mProperties;
			}
			set
			{
				mProperties = value;
			}
		}

		/// <summary>
		/// IgnoreMember keeps this out of MessagePack, but it is still a data contract member.
		/// Contract deserialisation therefore goes through the setter and fills the cache directly.
		/// </summary>
		[IgnoreMember]
		[DataMember(Name = "FileCreationDateTime")]
		public string FileCreationDateTime
		{
			get
			{
				// The value is computed once and cached in mDateTime, and any later change to the
				// file item is ignored. DateTime.MaxValue marks "not yet known". If parsing fails,
				// the default DateTime is cached and formatted.
				if (string.IsNullOrEmpty(mDateTime))
				{
					if (mBaselineCreationTime == DateTime.MaxValue && SourceControlFileItem != null)
					{
						DateTime creationTime = default(DateTime);
						// The parse result is not checked. On failure creationTime stays
						// default(DateTime), and that value replaces the MaxValue marker, so this
						// branch does not run again.
						DateTime.TryParse(SourceControlFileItem.CreatedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out creationTime);
						mBaselineCreationTime = creationTime;
					}
					// Invariant default formatting gives a 24-hour MM/dd/yyyy HH:mm:ss string,
					// unlike the 12-hour pattern used for mProperties.CreatedDate. With no file
					// item and no earlier value, DateTime.MaxValue itself is formatted and cached.
					mDateTime = mBaselineCreationTime.ToString(CultureInfo.InvariantCulture);
				}
				return mDateTime;
			}
			// A non-empty string skips the computation. Null or empty makes the next get recompute
			// from mBaselineCreationTime, which keeps whatever value it already holds.
			set
			{
				mDateTime = value;
			}
		}

		[IgnoreMember]
		public string FileCreatedBy
		{
			get
			{
				// Reading this property also copies the author into mBaselineCreationBy. With no
				// file attached, it returns an empty string.
				if (mSourceControlFile != null)
				{
					mBaselineCreationBy = mSourceControlFile.FileCreatedBy;
					return mBaselineCreationBy;
				}
				return string.Empty;
			}
		}

		[IgnoreMember]
		public DateTime LatestUpdateDateTime
		{
			get
			{
				// DateTime.MaxValue is returned when no source control file is attached.
				DateTime latestUpdate = DateTime.MaxValue;
				if (mSourceControlFile != null)
				{
					latestUpdate = mSourceControlFile.LatestUpdateDateTime;
				}
				return latestUpdate;
			}
		}

		/// <summary>
		/// GetLatestWorkItems, GetByQueryString and QueryString are plain settings with no logic in
		/// this class and no place in the XML.
		/// </summary>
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
			get
			{
				return mBindWithReview;
			}
			set
			{
				mBindWithReview = value;
			}
		}

		[DataMember(Name = "reviewId")]
		public int ReviewId
		{
			get
			{
				return mReviewId;
			}
			set
			{
				mReviewId = value;
			}
		}

		[DataMember(Name = "reviewItemUrl")]
		public string ReviewItemUrl
		{
			get
			{
				return mReviewItemUrl;
			}
			set
			{
				mReviewItemUrl = value;
			}
		}

		[DataMember(Name = "reviewTitle")]
		public string ReviewTitle
		{
			get
			{
				return mReviewTitle;
			}
			set
			{
				mReviewTitle = value;
			}
		}

		/// <summary>
		/// Not part of the XML produced or read here.
		/// </summary>
		[DataMember(Name = "bindWithBaseline")]
		public bool BindWithBaseline
		{
			get;
			set;
		}

		[DataMember(Name = "sourceBaseline")]
		public BaselineInfo SourceBaseline
		{
			get
			{
				return mSourceBaseline;
			}
			set
			{
				mSourceBaseline = value;
			}
		}

		[DataMember(Name = "targetBaselines")]
		public BaselineInfoCollection TargetBaselines
		{
			get
			{
				return mTargetBaselines;
			}
			set
			{
				mTargetBaselines = value;
			}
		}

		[DataMember(Name = "sourceCopiedBaseline")]
		public BaselineInfo SourceCopiedBaseline
		{
			get
			{
				return mSourceCopiedBaseline;
			}
			set
			{
				mSourceCopiedBaseline = value;
			}
		}

		[DataMember(Name = "targetCopiedBaselines")]
		public BaselineInfoCollection TargetCopiedBaselines
		{
			get
			{
				return mTargetCopiedBaselines;
			}
			set
			{
				mTargetCopiedBaselines = value;
			}
		}

		[DataMember(Name = "serverUrl")]
		public string ServerUrl
		{
			get
			{
				return mServerUrl;
			}
			set
			{
				mServerUrl = value;
			}
		}

		[DataMember(Name = "projectUri")]
		public string ProjectUri
		{
			get
			{
				return mProjectUri;
			}
			set
			{
				mProjectUri = value;
			}
		}

		[DataMember(Name = "rootFolder")]
		public string RootFolder
		{
			get
			{
				return mRootFolder;
			}
			set
			{
				mRootFolder = value;
			}
		}

		[DataMember(Name = "teamName")]
		public string TeamName
		{
			get
			{
				return mTeamName;
			}
			set
			{
				mTeamName = value;
			}
		}

		[DataMember(Name = "teamGuid")]
		public string TeamGuid
		{
			get
			{
				return mTeamGuid;
			}
			set
			{
				mTeamGuid = value;
			}
		}

		[DataMember(Name = "projectName")]
		public string ProjectName
		{
			get
			{
				return mProjectName;
			}
			set
			{
				mProjectName = value;
			}
		}

		[DataMember(Name = "collectionName")]
		public string CollectionName
		{
			get
			{
				return mCollectionName;
			}
			set
			{
				mCollectionName = value;
			}
		}

		[DataMember(Name = "sourceWIdsRev")]
		public WorkItemRevisionRelationCollection SourceWorkItemIdsRevs
		{
			get
			{
				return mSourceWiIdsRev;
			}
			set
			{
				mSourceWiIdsRev = value;
			}
		}

		/// <summary>
		/// Internal, excluded from MessagePack, and backed by a NonSerialized field. FileCreatedBy
		/// and LatestUpdateDateTime read it.
		/// </summary>
		[IgnoreMember]
		internal ISourceControlFile SourceControlFile
		{
			get
			{
				return mSourceControlFile;
			}
			set
			{
				mSourceControlFile = value;
			}
		}

		/// <summary>
		/// A data contract member, so FileCreationDateTime can still be computed after a contract
		/// round trip, unlike the getters that depend on SourceControlFile.
		/// </summary>
		[DataMember(Name = "SourceControlFileItem")]
		public ScFileItem SourceControlFileItem
		{
			get
			{
				return mScFileItem;
			}
			set
			{
				mScFileItem = value;
			}
		}

		/// <summary>
		/// Not part of the XML produced or read here.
		/// </summary>
		[DataMember(Name = "Hyperlink")]
		public string Hyperlink
		{
			get;
			set;
		}

		[DataMember(Name = "isDirectLinksExists")]
		public bool IsDirectLinksExists
		{
			get
			{
				return mIsDirectLinksExists;
			}
			set
			{
				mIsDirectLinksExists = value;
			}
		}

		/// <summary>
		/// Excluded from BSON. It controls whether GenerateXml writes per-item link info, and it is
		/// not read back from XML.
		/// </summary>
		[DataMember(Name = "isDrectLinksStoreInMongo")]
		[BsonIgnore]
		public bool IsDrectLinksStoreInMongo
		{
			get
			{
				return mIsLinksStoreInMongo;
			}
			set
			{
				mIsLinksStoreInMongo = value;
			}
		}

		/// <summary>
		/// Excluded from BSON, and not read or written by the XML methods.
		/// </summary>
		[DataMember(Name = "baselineCreationRevisionState")]
		[BsonIgnore]
		public BaselineCreationRevisionState BaselineCreationRevisionState
		{
			get;
			set;
		}

		/// <summary>
		/// Json.NET builds instances through this constructor. The passed sourceBaseline goes to
		/// the copied slot or the plain slot depending on isCopiedBaseline, never both.
		/// </summary>
		[JsonConstructor]
		public Baseline(string baseLineLabel, string parentFolderPath, string serverUrl, string collectionName, string projectUri, string rootFolder, string teamName, string teamGuid, string projectName, WorkItemInfoCollection workItemInfos, WorkItemRevisionRelationCollection selectSourceWids, BaselineProperties properties, bool bindWithReview, int reviewId, string reviewItemUrl, string reviewTitle, BaselineInfo sourceBaseline, bool isCopiedBaseline = false, bool isDirectLinksExists = false, bool isLinksStoreInMongo = true)
		{
			// Arguments are stored as given, not cloned, so objects the caller later changes are
			// the same objects this baseline holds.
			mBaseLineRelServerPath = parentFolderPath;
			mBaseLineLabel = baseLineLabel;
			mWorkItemInfos = workItemInfos;
			mBindWithReview = bindWithReview;
			mReviewId = reviewId;
			mReviewItemUrl = reviewItemUrl;
			mReviewTitle = reviewTitle;
			mServerUrl = serverUrl;
			mProjectUri = projectUri;
			mRootFolder = rootFolder;
			mTeamName = teamName;
			mTeamGuid = teamGuid;
			mProjectName = projectName;
			mCollectionName = collectionName;
			mSourceWiIdsRev = selectSourceWids;
			mIsCopiedBaseline = isCopiedBaseline;
			if (mIsCopiedBaseline)
			{
				mSourceCopiedBaseline = sourceBaseline;
			}
			else
			{
				mSourceBaseline = sourceBaseline;
			}
			// A properties object passed in is kept by reference and modified below. The caller's
			// instance therefore sees the new CreatedBy and CreatedDate.
			if (properties == null)
			{
				mProperties = new BaselineProperties();
			}
			else
			{
				mProperties = properties;
			}
			// A non-empty author on the source baseline overrides any author already in the
			// properties.
			if (sourceBaseline != null && !string.IsNullOrEmpty(sourceBaseline.CreatedBy))
			{
				mProperties.CreatedBy = sourceBaseline.CreatedBy;
			}
			// Taken in UTC. For example, 13:05:09 is stored in the properties as 1:05:09 PM after
			// the month, day and year.
			mCreatedDate = DateTime.UtcNow;
			// The format uses a 12-hour clock with no leading zero on the hour and an AM/PM
			// suffix. The reader parses it back with the invariant culture.
			mProperties.CreatedDate = mCreatedDate.ToString("MM/dd/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// This constructor leaves IsDrectLinksStoreInMongo false, whereas the other constructor
		/// defaults it to true.
		/// </summary>
		public Baseline()
		{
		}

		/// <summary>
		/// Reads from the root element. Missing sections leave the corresponding fields at their
		/// defaults.
		/// </summary>
		public Baseline(XmlDocument xmlDocument)
		{
			// xmlDocument must not be null. Its DocumentElement is the TfsBaseLine root, which
			// both the relative lookups and the absolute work item XPath in PopulateFromXml
			// expect. Failures during population are logged, not thrown, so a malformed document
			// yields a partly filled object.
			PopulateFromXml(xmlDocument.DocumentElement);
		}

		/// <summary>
		/// Adds BaseLineLabel with the label as text and the author and creation date from
		/// mProperties as attributes. PopulateFromXml recovers CreatedBy and the creation time from
		/// these two attributes, so they must stay on this element.
		/// </summary>
		private void GenerateBaseLineLabelXmlNode(XmlDocument xmlDocument, XmlNode tfsBaseLineNode)
		{
			DebugLogger.LogDebug("Baseline.GenerateBaseLineLabelXmlNode::Start");
			if (tfsBaseLineNode == null || xmlDocument == null)
			{
				return;
			}
			XmlNode labelNode = xmlDocument.CreateNode(XmlNodeType.Element, "BaseLineLabel", null);
			// The label is not HTML-encoded, and the reader does not decode it; XmlDocument still
			// escapes markup characters during serialisation.
			labelNode.InnerText = mBaseLineLabel;
			XmlAttribute attribute = xmlDocument.CreateAttribute("CreatedBy");
			attribute.Value = mProperties.CreatedBy;
			labelNode.Attributes.Append(attribute);
			attribute = xmlDocument.CreateAttribute("CreatedDate");
			attribute.Value = mProperties.CreatedDate;
			labelNode.Attributes.Append(attribute);
			tfsBaseLineNode.AppendChild(labelNode);
			DebugLogger.LogDebug("Baseline.GenerateBaseLineLabelXmlNode::End");
		}

		/// <summary>
		/// Writes LINKS with the four review fields, then a BaselineLinks list of BaselineInfo
		/// entries. The entries come in this order: plain source, plain targets, copied source,
		/// copied targets. The reader sorts entries by their isSource and isCopied attributes, not
		/// by position, so a later source entry of the same kind replaces an earlier one.
		/// </summary>
		private void GenerateBaselineLinksNode(XmlDocument xmlDocument, XmlNode tfsBaselineNode)
		{
			DebugLogger.LogDebug("Baseline.GenerateBaselineLinksNode::Start");
			if (tfsBaselineNode == null || xmlDocument == null)
			{
				DebugLogger.LogDebug("Baseline.GenerateBaselineLinksNode::End");
				return;
			}
			XmlNode linksNode = xmlDocument.CreateNode(XmlNodeType.Element, "LINKS", null);
			XmlNode reviewLinkNode = xmlDocument.CreateNode(XmlNodeType.Element, "ReviewLink", null);
			// Values are HTML-encoded on top of normal XML escaping, and PopulateFromXml
			// HtmlDecodes the same fields. Changing one side without the other corrupts text
			// containing &, < or quotes.
			reviewLinkNode.InnerText = WebUtility.HtmlEncode(mBindWithReview.ToString());
			linksNode.AppendChild(reviewLinkNode);
			XmlNode reviewIdNode = xmlDocument.CreateNode(XmlNodeType.Element, "ReviewId", null);
			// Encoding changes nothing in a number. The call keeps this field in line with the
			// HtmlDecode applied on read.
			reviewIdNode.InnerText = WebUtility.HtmlEncode(mReviewId.ToString());
			linksNode.AppendChild(reviewIdNode);
			XmlNode reviewItemUrlNode = xmlDocument.CreateNode(XmlNodeType.Element, "ReviewItemUrl", null);
			reviewItemUrlNode.InnerText = WebUtility.HtmlEncode(mReviewItemUrl);
			linksNode.AppendChild(reviewItemUrlNode);
			XmlNode reviewTitleNode = xmlDocument.CreateNode(XmlNodeType.Element, "ReviewTitle", null);
			// For example, the title "A & B" is encoded to "A &amp; B" and written to the raw XML
			// as "A &amp;amp; B". Reading InnerText and applying HtmlDecode gives back "A & B".
			reviewTitleNode.InnerText = WebUtility.HtmlEncode(mReviewTitle);
			linksNode.AppendChild(reviewTitleNode);
			XmlNode baselineLinksNode = xmlDocument.CreateNode(XmlNodeType.Element, "BaselineLinks", null);
			if (mSourceBaseline != null)
			{
				XmlNode infoNode = xmlDocument.CreateNode(XmlNodeType.Element, "BaselineInfo", null);
				XmlNode labelNode = xmlDocument.CreateNode(XmlNodeType.Element, "LinkBaselineLabel", null);
				labelNode.InnerText = WebUtility.HtmlEncode(mSourceBaseline.BaselineLabel);
				XmlAttribute attribute = xmlDocument.CreateAttribute("isSource");
				// true.ToString() yields "True", which the reader's Convert.ToBoolean accepts.
				attribute.Value = true.ToString();
				labelNode.Attributes.Append(attribute);
				infoNode.AppendChild(labelNode);
				XmlNode createdDateNode = xmlDocument.CreateNode(XmlNodeType.Element, "CreatedDate", null);
				createdDateNode.InnerText = WebUtility.HtmlEncode(mSourceBaseline.CreatedDate);
				infoNode.AppendChild(createdDateNode);
				XmlNode createdByNode = xmlDocument.CreateNode(XmlNodeType.Element, "CreatedBy", null);
				createdByNode.InnerText = WebUtility.HtmlEncode(mSourceBaseline.CreatedBy);
				infoNode.AppendChild(createdByNode);
				XmlNode relServerPathNode = xmlDocument.CreateNode(XmlNodeType.Element, "RelServerPath", null);
				relServerPathNode.InnerText = WebUtility.HtmlEncode(mSourceBaseline.RelServerPath);
				infoNode.AppendChild(relServerPathNode);
				baselineLinksNode.AppendChild(infoNode);
			}
			if (TargetBaselines != null)
			{
				// The cast requires BaselineInfoCollection to be a List<BaselineInfo>.
				foreach (BaselineInfo targetBaseline in (List<BaselineInfo>)TargetBaselines)
				{
					XmlNode infoNode = xmlDocument.CreateNode(XmlNodeType.Element, "BaselineInfo", null);
					XmlNode labelNode = xmlDocument.CreateNode(XmlNodeType.Element, "LinkBaselineLabel", null);
					labelNode.InnerText = WebUtility.HtmlEncode(targetBaseline.BaselineLabel);
					XmlAttribute attribute = xmlDocument.CreateAttribute("isSource");
					attribute.Value = false.ToString();
					labelNode.Attributes.Append(attribute);
					infoNode.AppendChild(labelNode);
					XmlNode createdDateNode = xmlDocument.CreateNode(XmlNodeType.Element, "CreatedDate", null);
					createdDateNode.InnerText = WebUtility.HtmlEncode(targetBaseline.CreatedDate);
					infoNode.AppendChild(createdDateNode);
					XmlNode createdByNode = xmlDocument.CreateNode(XmlNodeType.Element, "CreatedBy", null);
					createdByNode.InnerText = WebUtility.HtmlEncode(targetBaseline.CreatedBy);
					infoNode.AppendChild(createdByNode);
					XmlNode relServerPathNode = xmlDocument.CreateNode(XmlNodeType.Element, "RelServerPath", null);
					relServerPathNode.InnerText = WebUtility.HtmlEncode(targetBaseline.RelServerPath);
					infoNode.AppendChild(relServerPathNode);
					baselineLinksNode.AppendChild(infoNode);
				}
			}
			// Copied links carry the full server, project and team location, and are told apart
			// from plain links only by the "isCopied" attribute.
			if (mSourceCopiedBaseline != null)
			{
				XmlNode infoNode = xmlDocument.CreateNode(XmlNodeType.Element, "BaselineInfo", null);
				XmlNode labelNode = xmlDocument.CreateNode(XmlNodeType.Element, "LinkBaselineLabel", null);
				labelNode.InnerText = WebUtility.HtmlEncode(mSourceCopiedBaseline.BaselineLabel);
				// isCopied is appended before isSource. The reader looks up both attributes by
				// name, so attribute order has no effect.
				XmlAttribute attribute = xmlDocument.CreateAttribute("isCopied");
				attribute.Value = true.ToString();
				labelNode.Attributes.Append(attribute);
				attribute = xmlDocument.CreateAttribute("isSource");
				attribute.Value = true.ToString();
				labelNode.Attributes.Append(attribute);
				infoNode.AppendChild(labelNode);
				XmlNode serverUrlNode = xmlDocument.CreateNode(XmlNodeType.Element, "ServerURL", null);
				serverUrlNode.InnerText = WebUtility.HtmlEncode(mSourceCopiedBaseline.ServerUrl);
				infoNode.AppendChild(serverUrlNode);
				XmlNode collectionNameNode = xmlDocument.CreateNode(XmlNodeType.Element, "CollectionName", null);
				collectionNameNode.InnerText = WebUtility.HtmlEncode(mSourceCopiedBaseline.CollectionName);
				infoNode.AppendChild(collectionNameNode);
				XmlNode projectUriNode = xmlDocument.CreateNode(XmlNodeType.Element, "ProjectUri", null);
				projectUriNode.InnerText = WebUtility.HtmlEncode(mSourceCopiedBaseline.ProjectUri);
				infoNode.AppendChild(projectUriNode);
				XmlNode projectNameNode = xmlDocument.CreateNode(XmlNodeType.Element, "ProjectName", null);
				projectNameNode.InnerText = WebUtility.HtmlEncode(mSourceCopiedBaseline.ProjectName);
				infoNode.AppendChild(projectNameNode);
				XmlNode rootFolderNode = xmlDocument.CreateNode(XmlNodeType.Element, "RootFolder", null);
				rootFolderNode.InnerText = WebUtility.HtmlEncode(mSourceCopiedBaseline.RootFolder);
				infoNode.AppendChild(rootFolderNode);
				XmlNode teamNameNode = xmlDocument.CreateNode(XmlNodeType.Element, "TeamName", null);
				teamNameNode.InnerText = WebUtility.HtmlEncode(mSourceCopiedBaseline.TeamName);
				infoNode.AppendChild(teamNameNode);
				XmlNode teamGuidNode = xmlDocument.CreateNode(XmlNodeType.Element, "TeamGuid", null);
				teamGuidNode.InnerText = WebUtility.HtmlEncode(mSourceCopiedBaseline.TeamGuid);
				infoNode.AppendChild(teamGuidNode);
				XmlNode createdDateNode = xmlDocument.CreateNode(XmlNodeType.Element, "CreatedDate", null);
				createdDateNode.InnerText = WebUtility.HtmlEncode(mSourceCopiedBaseline.CreatedDate);
				infoNode.AppendChild(createdDateNode);
				XmlNode createdByNode = xmlDocument.CreateNode(XmlNodeType.Element, "CreatedBy", null);
				createdByNode.InnerText = WebUtility.HtmlEncode(mSourceCopiedBaseline.CreatedBy);
				infoNode.AppendChild(createdByNode);
				XmlNode relServerPathNode = xmlDocument.CreateNode(XmlNodeType.Element, "RelServerPath", null);
				relServerPathNode.InnerText = WebUtility.HtmlEncode(mSourceCopiedBaseline.RelServerPath);
				infoNode.AppendChild(relServerPathNode);
				baselineLinksNode.AppendChild(infoNode);
			}
			// Each copied target is written with isSource False, so the reader appends it to
			// mTargetCopiedBaselines.
			if (TargetCopiedBaselines != null)
			{
				foreach (BaselineInfo targetCopiedBaseline in (List<BaselineInfo>)TargetCopiedBaselines)
				{
					XmlNode infoNode = xmlDocument.CreateNode(XmlNodeType.Element, "BaselineInfo", null);
					XmlNode labelNode = xmlDocument.CreateNode(XmlNodeType.Element, "LinkBaselineLabel", null);
					labelNode.InnerText = WebUtility.HtmlEncode(targetCopiedBaseline.BaselineLabel);
					XmlAttribute attribute = xmlDocument.CreateAttribute("isCopied");
					attribute.Value = true.ToString();
					labelNode.Attributes.Append(attribute);
					attribute = xmlDocument.CreateAttribute("isSource");
					attribute.Value = false.ToString();
					labelNode.Attributes.Append(attribute);
					infoNode.AppendChild(labelNode);
					XmlNode serverUrlNode = xmlDocument.CreateNode(XmlNodeType.Element, "ServerURL", null);
					serverUrlNode.InnerText = WebUtility.HtmlEncode(targetCopiedBaseline.ServerUrl);
					infoNode.AppendChild(serverUrlNode);
					XmlNode collectionNameNode = xmlDocument.CreateNode(XmlNodeType.Element, "CollectionName", null);
					collectionNameNode.InnerText = WebUtility.HtmlEncode(targetCopiedBaseline.CollectionName);
					infoNode.AppendChild(collectionNameNode);
					XmlNode projectUriNode = xmlDocument.CreateNode(XmlNodeType.Element, "ProjectUri", null);
					projectUriNode.InnerText = WebUtility.HtmlEncode(targetCopiedBaseline.ProjectUri);
					infoNode.AppendChild(projectUriNode);
					XmlNode projectNameNode = xmlDocument.CreateNode(XmlNodeType.Element, "ProjectName", null);
					projectNameNode.InnerText = WebUtility.HtmlEncode(targetCopiedBaseline.ProjectName);
					infoNode.AppendChild(projectNameNode);
					XmlNode rootFolderNode = xmlDocument.CreateNode(XmlNodeType.Element, "RootFolder", null);
					rootFolderNode.InnerText = WebUtility.HtmlEncode(targetCopiedBaseline.RootFolder);
					infoNode.AppendChild(rootFolderNode);
					XmlNode teamNameNode = xmlDocument.CreateNode(XmlNodeType.Element, "TeamName", null);
					teamNameNode.InnerText = WebUtility.HtmlEncode(targetCopiedBaseline.TeamName);
					infoNode.AppendChild(teamNameNode);
					XmlNode teamGuidNode = xmlDocument.CreateNode(XmlNodeType.Element, "TeamGuid", null);
					teamGuidNode.InnerText = WebUtility.HtmlEncode(targetCopiedBaseline.TeamGuid);
					infoNode.AppendChild(teamGuidNode);
					XmlNode createdDateNode = xmlDocument.CreateNode(XmlNodeType.Element, "CreatedDate", null);
					createdDateNode.InnerText = WebUtility.HtmlEncode(targetCopiedBaseline.CreatedDate);
					infoNode.AppendChild(createdDateNode);
					XmlNode createdByNode = xmlDocument.CreateNode(XmlNodeType.Element, "CreatedBy", null);
					createdByNode.InnerText = WebUtility.HtmlEncode(targetCopiedBaseline.CreatedBy);
					infoNode.AppendChild(createdByNode);
					XmlNode relServerPathNode = xmlDocument.CreateNode(XmlNodeType.Element, "RelServerPath", null);
					relServerPathNode.InnerText = WebUtility.HtmlEncode(targetCopiedBaseline.RelServerPath);
					infoNode.AppendChild(relServerPathNode);
					baselineLinksNode.AppendChild(infoNode);
				}
			}
			// An empty "BaselineLinks" element is omitted. The reader tolerates its absence.
			if (baselineLinksNode.HasChildNodes)
			{
				linksNode.AppendChild(baselineLinksNode);
			}
			// LINKS itself is always appended, so a document from GenerateXml always lets the
			// reader find the review fields.
			tfsBaselineNode.AppendChild(linksNode);
			DebugLogger.LogDebug("Baseline.GenerateBaselineLinksNode::End");
		}

		/// <summary>
		/// Writes PROPERTIES with the description HTML-encoded and the state as its enum name.
		/// UPDATEDBY and UPDATEDDATE go in unencoded and are read back without decoding.
		/// </summary>
		private void GenerateBaselinePropertiesNode(XmlDocument xmlDocument, XmlNode tfsBaseLineNode)
		{
			DebugLogger.LogDebug("Baseline.GenerateBaselinePropertiesNode::Start");
			if (tfsBaseLineNode == null || xmlDocument == null)
			{
				return;
			}
			XmlNode propertiesNode = xmlDocument.CreateNode(XmlNodeType.Element, "PROPERTIES", null);
			XmlNode descriptionNode = xmlDocument.CreateNode(XmlNodeType.Element, "DESC", null);
			descriptionNode.InnerText = WebUtility.HtmlEncode(mProperties.Description);
			propertiesNode.AppendChild(descriptionNode);
			XmlNode stateNode = xmlDocument.CreateNode(XmlNodeType.Element, "STATE", null);
			// Enum ToString gives the member name, which Enum.Parse in PopulateFromXml turns back
			// into the value.
			stateNode.InnerText = mProperties.State.ToString();
			propertiesNode.AppendChild(stateNode);
			XmlNode updatedByNode = xmlDocument.CreateNode(XmlNodeType.Element, "UPDATEDBY", null);
			updatedByNode.InnerText = mProperties.UpdatedBy;
			propertiesNode.AppendChild(updatedByNode);
			XmlNode updatedDateNode = xmlDocument.CreateNode(XmlNodeType.Element, "UPDATEDDATE", null);
			updatedDateNode.InnerText = mProperties.UpdatedDate;
			propertiesNode.AppendChild(updatedDateNode);
			tfsBaseLineNode.AppendChild(propertiesNode);
			// This element is a sibling of PROPERTIES, not a child. The reader looks it up
			// directly under the root.
			XmlNode directLinksNode = xmlDocument.CreateNode(XmlNodeType.Element, "IsDirectLinksExists", null);
			// bool.ToString gives True or False, and bool.TryParse accepts both on read.
			directLinksNode.InnerText = mIsDirectLinksExists.ToString();
			tfsBaseLineNode.AppendChild(directLinksNode);
			DebugLogger.LogDebug("Baseline.GenerateBaselinePropertiesNode::End");
		}

		/// <summary>
		/// Appends WorkItems, then one WI per non-null work item, with its fields in a fixed order
		/// that starts with Id. The reader depends on that order: each Id node closes the previous
		/// item. A sourceWidsRev block that follows an item's fields belongs to that item.
		/// </summary>
		private void GenerateWorkItemsXmlNode(XmlDocument xmlDocument, XmlNode tfsBaseLineNode)
		{
			DebugLogger.LogDebug("Baseline.GenerateWorkItemsXmlNode::Start");
			if (tfsBaseLineNode == null || xmlDocument == null)
			{
				return;
			}
			XmlNode workItemsNode = xmlDocument.CreateNode(XmlNodeType.Element, "WorkItems", null);
			// WorkItems is appended before any item, so an empty collection still produces the
			// element that PopulateFromXml needs before it proceeds.
			tfsBaseLineNode.AppendChild(workItemsNode);
			foreach (WorkItemInfo item in mWorkItemInfos)
			{
				if (item == null)
				{
					continue;
				}
				XmlNode workItemNode = xmlDocument.CreateNode(XmlNodeType.Element, "WI", null);
				XmlNode idNode = xmlDocument.CreateNode(XmlNodeType.Element, "Id", null);
				// Id must stay the first child, because the reader uses it as the boundary between
				// items.
				idNode.InnerText = item.WorkItemId.ToString();
				workItemNode.AppendChild(idNode);
				XmlNode revisionNumberNode = xmlDocument.CreateNode(XmlNodeType.Element, "RN", null);
				revisionNumberNode.InnerText = item.RevisionNumber.ToString();
				workItemNode.AppendChild(revisionNumberNode);
				XmlNode updateIdNode = xmlDocument.CreateNode(XmlNodeType.Element, "UpdateId", null);
				updateIdNode.InnerText = item.WorkItemUpdateId.ToString();
				workItemNode.AppendChild(updateIdNode);
				XmlNode titleNode = xmlDocument.CreateNode(XmlNodeType.Element, "Title", null);
				// Title and Type are written raw. XmlDocument still escapes &, < and > during
				// normal serialisation, and the reader takes the text without decoding.
				titleNode.InnerText = item.WorkItemTitle;
				workItemNode.AppendChild(titleNode);
				XmlNode typeNode = xmlDocument.CreateNode(XmlNodeType.Element, "Type", null);
				typeNode.InnerText = item.WorkItemType;
				workItemNode.AppendChild(typeNode);
				XmlNode revDateNode = xmlDocument.CreateNode(XmlNodeType.Element, "RevDate", null);
				// Null RevisedDate and State become empty text, matching the empty strings the
				// reader restores.
				revDateNode.InnerText = (item.RevisedDate ?? string.Empty);
				workItemNode.AppendChild(revDateNode);
				XmlNode stateNode = xmlDocument.CreateNode(XmlNodeType.Element, "State", null);
				stateNode.InnerText = (item.State ?? string.Empty);
				workItemNode.AppendChild(stateNode);
				XmlNode areaPathNode = xmlDocument.CreateNode(XmlNodeType.Element, "AreaPath", null);
				// WebUtility.HtmlEncode returns null for null input, hence the fallback to an
				// empty string. Encoded fields are HtmlDecoded on read, while Title, Type, RevDate
				// and State are neither encoded nor decoded. Keep each pair matched.
				areaPathNode.InnerText = (WebUtility.HtmlEncode(item.AreaPath) ?? string.Empty);
				workItemNode.AppendChild(areaPathNode);
				XmlNode iterationNode = xmlDocument.CreateNode(XmlNodeType.Element, "Iteration", null);
				iterationNode.InnerText = (WebUtility.HtmlEncode(item.Iteration) ?? string.Empty);
				workItemNode.AppendChild(iterationNode);
				XmlNode assignedToNode = xmlDocument.CreateNode(XmlNodeType.Element, "AssignedTo", null);
				assignedToNode.InnerText = (WebUtility.HtmlEncode(item.AssignedTo) ?? string.Empty);
				workItemNode.AppendChild(assignedToNode);
				XmlNode accountNameNode = xmlDocument.CreateNode(XmlNodeType.Element, "AccountName", null);
				accountNameNode.InnerText = (WebUtility.HtmlEncode(item.AccountName) ?? string.Empty);
				workItemNode.AppendChild(accountNameNode);
				XmlNode accountEmailAddressNode = xmlDocument.CreateNode(XmlNodeType.Element, "AccountEmailAddress", null);
				accountEmailAddressNode.InnerText = (WebUtility.HtmlEncode(item.AccountEmailAddress) ?? string.Empty);
				workItemNode.AppendChild(accountEmailAddressNode);
				// Link info is written only when links are stored in Mongo. With null info an
				// empty node is written. With info that serialises to an empty string, no node is
				// written at all.
				if (mIsLinksStoreInMongo)
				{
					XmlNode directLinksInfoNode = xmlDocument.CreateNode(XmlNodeType.Element, "WorkItemDirectLinksInfo", null);
					if (item.WorkItemsDirectLinkInfo != null)
					{
						// The link info is serialised with CommonUtility and then HTML-encoded.
						// The reader HTML-decodes it and deserialises with the same type argument.
						string serializedLinks = CommonUtility.Serialize<WorkItemDirectLinksInfo>(item.WorkItemsDirectLinkInfo);
						if (!string.IsNullOrEmpty(serializedLinks))
						{
							directLinksInfoNode.InnerText = WebUtility.HtmlEncode(serializedLinks);
							workItemNode.AppendChild(directLinksInfoNode);
						}
					}
					else
					{
						directLinksInfoNode.InnerText = string.Empty;
						workItemNode.AppendChild(directLinksInfoNode);
					}
				}
				WorkItemRevisionRelation workItemRevisionRelation = null;
				if (mSourceWiIdsRev != null)
				{
					// SingleOrDefault throws if two relations share the same TargetWorkItemId.
					// GenerateXml logs that and rethrows it, so no partial document is stored.
					workItemRevisionRelation = mSourceWiIdsRev.SingleOrDefault((WorkItemRevisionRelation w) => w.TargetWorkItemId == item.WorkItemId);
				}
				if (workItemRevisionRelation != null)
				{
					// sourceWidsRev wraps the pair. The reader's descendant XPath reaches
					// sourceWids and sourceRevids inside it, and the wrapper's own name matches no
					// case in the reader's switch.
					XmlNode sourceRevisionNode = xmlDocument.CreateNode(XmlNodeType.Element, "sourceWidsRev", null);
					XmlNode sourceWidNode = xmlDocument.CreateNode(XmlNodeType.Element, "sourceWids", null);
					sourceWidNode.InnerText = workItemRevisionRelation.WorkItemId.ToString();
					sourceRevisionNode.AppendChild(sourceWidNode);
					XmlNode sourceRevidNode = xmlDocument.CreateNode(XmlNodeType.Element, "sourceRevids", null);
					sourceRevidNode.InnerText = workItemRevisionRelation.RevisionId.ToString();
					sourceRevisionNode.AppendChild(sourceRevidNode);
					workItemNode.AppendChild(sourceRevisionNode);
				}
				workItemsNode.AppendChild(workItemNode);
			}
			DebugLogger.LogDebug("Baseline.GenerateWorkItemsXmlNode::End");
		}

		/// <summary>
		/// Shifts the stored creation time by a fractional number of hours; for example, 5.5 adds 5
		/// hours 30 minutes. It then reformats the property string. Calls accumulate, and NaN is
		/// ignored.
		/// </summary>
		internal void AddHours(double tzOffset)
		{
			if (!double.IsNaN(tzOffset))
			{
				// DateTime.AddHours accepts fractions and negative values; -3 turns 10:00 into
				// 7:00. A result outside the DateTime range throws ArgumentOutOfRangeException
				// before the properties string is touched.
				mCreatedDate = mCreatedDate.AddHours(tzOffset);
				mProperties.CreatedDate = mCreatedDate.ToString("MM/dd/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Sections are written as label, properties, direct-links flag, links, then work items.
		/// The reader finds sections by name, so only the order inside each WI matters. An
		/// exception is logged and rethrown, so a partly built document is never returned.
		/// </summary>
		internal string GenerateXml()
		{
			DebugLogger.LogDebug("Baseline.GenerateXml::Start");
			// A new document on each call, so nothing from earlier calls is reused.
			XmlDocument xmlDocument = new XmlDocument();
			try
			{
				XmlNode baselineNode = xmlDocument.CreateNode(XmlNodeType.Element, "TfsBaseLine", null);
				// The root is appended before the writers run, and all of them attach their
				// elements under it.
				xmlDocument.AppendChild(baselineNode);
				GenerateBaseLineLabelXmlNode(xmlDocument, baselineNode);
				GenerateBaselinePropertiesNode(xmlDocument, baselineNode);
				GenerateBaselineLinksNode(xmlDocument, baselineNode);
				GenerateWorkItemsXmlNode(xmlDocument, baselineNode);
			}
			catch (Exception e)
			{
				DebugLogger.LogError(e, e.Message);
				throw;
			}
			DebugLogger.LogDebug("Baseline.GenerateXml::End");
			// InnerXml returns the markup without an XML declaration, since none is added.
			return xmlDocument.InnerXml;
		}

		/// <summary>
		/// Reads a TfsBaseLine element in four passes: label attributes, then PROPERTIES and the
		/// direct-links flag, then LINKS, then every descendant of each WI. A conversion failure in
		/// the first three passes ends the method through the outer catch, and earlier assignments
		/// stay in place. A failure in the work item pass loses only that one field.
		/// </summary>
		internal void PopulateFromXml(XmlNode xmlDocument)
		{
			try
			{
				// A null node leaves every field unchanged.
				if (xmlDocument == null)
				{
					return;
				}
				// Lookups by bare name select children of the passed node, so that node must be
				// the TfsBaseLine element itself.
				XmlNode labelNode = xmlDocument.SelectSingleNode("BaseLineLabel");
				// If the document has no WorkItems or label node, the method returns before
				// touching any field, and the object keeps its previous state.
				if (xmlDocument.SelectSingleNode("WorkItems") == null || labelNode == null)
				{
					return;
				}
				XmlNodeList workItemPropertyNodes = xmlDocument.SelectNodes("/TfsBaseLine/WorkItems//WI//*");
				if (workItemPropertyNodes == null)
				{
					return;
				}
				// Held in a local and assigned to the field only at the end.
				string label = labelNode.InnerText;
				// Properties are replaced, not merged, so values not present in the XML fall back
				// to the defaults of a new BaselineProperties.
				mProperties = new BaselineProperties();
				if (labelNode.Attributes != null && labelNode.Attributes["CreatedBy"] != null)
				{
					// The label writer puts mProperties.CreatedBy here. A missing attribute leaves
					// the default of a new BaselineProperties.
					mProperties.CreatedBy = labelNode.Attributes["CreatedBy"].Value;
				}
				if (labelNode.Attributes != null && labelNode.Attributes["CreatedDate"] != null)
				{
					DateTime parsedDate = default(DateTime);
					// If the attribute does not parse, mCreatedDate keeps whatever value it had
					// before, and that value is formatted back into the properties.
					bool isParsed = DateTime.TryParse(labelNode.Attributes["CreatedDate"].Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate);
					if (isParsed)
					{
						mCreatedDate = parsedDate;
					}
					DebugLogger.LogDebug("Baseline creation time parsed " + isParsed + ": string value: " + labelNode.Attributes["CreatedDate"].Value);
					DebugLogger.LogDebug("Baseline creation time parsed " + isParsed + ": " + parsedDate.ToString(CultureInfo.CurrentCulture));
					mProperties.CreatedDate = mCreatedDate.ToString("MM/dd/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
				}
				XmlNode propertiesNode = xmlDocument.SelectSingleNode("PROPERTIES");
				if (propertiesNode != null)
				{
					XmlNode descriptionNode = propertiesNode.SelectSingleNode("DESC");
					if (descriptionNode != null)
					{
						// Decoded because the writer HTML-encodes DESC.
						mProperties.Description = WebUtility.HtmlDecode(descriptionNode.InnerText);
					}
					XmlNode stateNode = propertiesNode.SelectSingleNode("STATE");
					if (stateNode != null)
					{
						// Enum.Parse throws on a name that is not a BaselineStates member. That
						// throw aborts the rest of population through the outer catch.
						mProperties.State = (BaselineStates)Enum.Parse(typeof(BaselineStates), stateNode.InnerText);
					}
					XmlNode updatedByNode = propertiesNode.SelectSingleNode("UPDATEDBY");
					if (updatedByNode != null)
					{
						mProperties.UpdatedBy = updatedByNode.InnerText;
					}
					XmlNode updatedDateNode = propertiesNode.SelectSingleNode("UPDATEDDATE");
					if (updatedDateNode != null)
					{
						mProperties.UpdatedDate = updatedDateNode.InnerText;
					}
				}
				XmlNode directLinksNode = xmlDocument.SelectSingleNode("IsDirectLinksExists");
				// The field is reset first, so a missing or unparsable node reads as false.
				mIsDirectLinksExists = false;
				if (directLinksNode != null)
				{
					bool directLinksExists = false;
					if (bool.TryParse(directLinksNode.InnerText, out directLinksExists))
					{
						mIsDirectLinksExists = directLinksExists;
					}
				}
				XmlNode linksNode = xmlDocument.SelectSingleNode("LINKS");
				if (linksNode != null)
				{
					XmlNode reviewLinkNode = linksNode.SelectSingleNode("ReviewLink");
					if (reviewLinkNode != null)
					{
						// The writer stores bool.ToString() output ("True"/"False"), which
						// Convert.ToBoolean accepts. Any other text throws and aborts population.
						mBindWithReview = Convert.ToBoolean(WebUtility.HtmlDecode(reviewLinkNode.InnerText));
					}
					XmlNode reviewIdNode = linksNode.SelectSingleNode("ReviewId");
					if (reviewIdNode != null)
					{
						// Convert.ToInt32 throws on non-numeric text, which ends population
						// through the outer catch; the links and work items after it are not read.
						mReviewId = Convert.ToInt32(WebUtility.HtmlDecode(reviewIdNode.InnerText));
					}
					XmlNode reviewItemUrlNode = linksNode.SelectSingleNode("ReviewItemUrl");
					if (reviewItemUrlNode != null)
					{
						mReviewItemUrl = WebUtility.HtmlDecode(reviewItemUrlNode.InnerText);
					}
					XmlNode reviewTitleNode = linksNode.SelectSingleNode("ReviewTitle");
					if (reviewTitleNode != null)
					{
						mReviewTitle = WebUtility.HtmlDecode(reviewTitleNode.InnerText);
					}
					XmlNode baselineLinksNode = linksNode.SelectSingleNode("BaselineLinks");
					if (baselineLinksNode != null)
					{
						// Only direct BaselineInfo children of BaselineLinks are selected.
						XmlNodeList baselineInfoNodes = baselineLinksNode.SelectNodes("BaselineInfo");
						if (baselineInfoNodes != null)
						{
							// Target baselines are rebuilt whenever "BaselineLinks" is present.
							// Copied targets below are only created when first needed, and entries
							// already in that collection are kept.
							mTargetBaselines = new BaselineInfoCollection();
							foreach (XmlNode baselineInfoNode in baselineInfoNodes)
							{
								// A new object for each entry. It ends up in a collection only for
								// target entries; source entries get their own new objects.
								BaselineInfo baselineInfo = new BaselineInfo();
								if (baselineInfoNode == null)
								{
									continue;
								}
								// An entry without a LinkBaselineLabel child is skipped.
								XmlNode linkLabelNode = baselineInfoNode.SelectSingleNode("LinkBaselineLabel");
								if (linkLabelNode == null)
								{
									continue;
								}
								string baselineLabel = WebUtility.HtmlDecode(linkLabelNode.InnerText);
								string createdDate = string.Empty;
								string createdBy = string.Empty;
								string relServerPath = string.Empty;
								string serverUrl = string.Empty;
								string projectUri = string.Empty;
								string projectName = string.Empty;
								string rootFolder = string.Empty;
								string teamName = string.Empty;
								string teamGuid = string.Empty;
								string collectionName = string.Empty;
								// Fields missing from an entry stay empty strings, not null. Plain
								// entries carry only CreatedDate, CreatedBy and RelServerPath, so
								// their location fields read as empty.
								XmlNode createdDateNode = baselineInfoNode.SelectSingleNode("CreatedDate");
								if (createdDateNode != null)
								{
									createdDate = WebUtility.HtmlDecode(createdDateNode.InnerText);
								}
								XmlNode createdByNode = baselineInfoNode.SelectSingleNode("CreatedBy");
								if (createdByNode != null)
								{
									createdBy = WebUtility.HtmlDecode(createdByNode.InnerText);
								}
								XmlNode relServerPathNode = baselineInfoNode.SelectSingleNode("RelServerPath");
								if (relServerPathNode != null)
								{
									relServerPath = WebUtility.HtmlDecode(relServerPathNode.InnerText);
								}
								XmlNode serverUrlNode = baselineInfoNode.SelectSingleNode("ServerURL");
								if (serverUrlNode != null)
								{
									serverUrl = WebUtility.HtmlDecode(serverUrlNode.InnerText);
								}
								XmlNode collectionNameNode = baselineInfoNode.SelectSingleNode("CollectionName");
								if (collectionNameNode != null)
								{
									collectionName = WebUtility.HtmlDecode(collectionNameNode.InnerText);
								}
								XmlNode projectUriNode = baselineInfoNode.SelectSingleNode("ProjectUri");
								if (projectUriNode != null)
								{
									projectUri = WebUtility.HtmlDecode(projectUriNode.InnerText);
								}
								XmlNode projectNameNode = baselineInfoNode.SelectSingleNode("ProjectName");
								if (projectNameNode != null)
								{
									projectName = WebUtility.HtmlDecode(projectNameNode.InnerText);
								}
								XmlNode rootFolderNode = baselineInfoNode.SelectSingleNode("RootFolder");
								if (rootFolderNode != null)
								{
									rootFolder = WebUtility.HtmlDecode(rootFolderNode.InnerText);
								}
								XmlNode teamNameNode = baselineInfoNode.SelectSingleNode("TeamName");
								if (teamNameNode != null)
								{
									teamName = WebUtility.HtmlDecode(teamNameNode.InnerText);
								}
								XmlNode teamGuidNode = baselineInfoNode.SelectSingleNode("TeamGuid");
								if (teamGuidNode != null)
								{
									teamGuid = WebUtility.HtmlDecode(teamGuidNode.InnerText);
								}
								// An entry whose label has no "isSource" attribute is skipped
								// entirely. The "isCopied" attribute is optional and defaults to
								// false.
								if (linkLabelNode.Attributes != null && linkLabelNode.Attributes["isSource"] != null)
								{
									// Convert.ToBoolean accepts True or False in any case. Other
									// text throws, which aborts the rest of population.
									bool isSource = Convert.ToBoolean(linkLabelNode.Attributes["isSource"].Value);
									bool isCopied = false;
									if (linkLabelNode.Attributes["isCopied"] != null)
									{
										isCopied = Convert.ToBoolean(linkLabelNode.Attributes["isCopied"].Value);
									}
									// The two flags give four cases. A copied source replaces
									// mSourceCopiedBaseline, and a copied target is appended to
									// mTargetCopiedBaselines. A plain source replaces
									// mSourceBaseline, and a plain target is appended to
									// mTargetBaselines.
									if (isCopied)
									{
										if (isSource)
										{
											// A second copied source entry would replace this one;
											// the writer emits at most one.
											mSourceCopiedBaseline = new BaselineInfo();
											mSourceCopiedBaseline.BaselineLabel = baselineLabel;
											mSourceCopiedBaseline.CreatedDate = createdDate;
											mSourceCopiedBaseline.CreatedBy = createdBy;
											mSourceCopiedBaseline.RelServerPath = relServerPath;
											mSourceCopiedBaseline.ServerUrl = serverUrl;
											mSourceCopiedBaseline.ProjectUri = projectUri;
											mSourceCopiedBaseline.ProjectName = projectName;
											mSourceCopiedBaseline.RootFolder = rootFolder;
											mSourceCopiedBaseline.TeamName = teamName;
											mSourceCopiedBaseline.TeamGuid = teamGuid;
											mSourceCopiedBaseline.CollectionName = collectionName;
										}
										else
										{
											baselineInfo.BaselineLabel = baselineLabel;
											baselineInfo.CreatedDate = createdDate;
											baselineInfo.CreatedBy = createdBy;
											baselineInfo.RelServerPath = relServerPath;
											baselineInfo.ServerUrl = serverUrl;
											baselineInfo.ProjectUri = projectUri;
											baselineInfo.ProjectName = projectName;
											baselineInfo.RootFolder = rootFolder;
											baselineInfo.TeamName = teamName;
											baselineInfo.TeamGuid = teamGuid;
											baselineInfo.CollectionName = collectionName;
											if (mTargetCopiedBaselines == null)
											{
												mTargetCopiedBaselines = new BaselineInfoCollection();
											}
											mTargetCopiedBaselines.Add(baselineInfo);
										}
									}
									else if (isSource)
									{
										// A non-copied source only carries label, date, author and
										// path, mirroring what the writer emits for it.
										mSourceBaseline = new BaselineInfo();
										mSourceBaseline.BaselineLabel = baselineLabel;
										mSourceBaseline.CreatedDate = createdDate;
										mSourceBaseline.CreatedBy = createdBy;
										mSourceBaseline.RelServerPath = relServerPath;
									}
									else
									{
										baselineInfo.BaselineLabel = baselineLabel;
										baselineInfo.CreatedDate = createdDate;
										baselineInfo.CreatedBy = createdBy;
										baselineInfo.RelServerPath = relServerPath;
										mTargetBaselines.Add(baselineInfo);
									}
								}
							}
						}
					}
				}
				// New collections, assigned to the fields only after the loop and the final flush.
				WorkItemInfoCollection workItemInfoCollection = new WorkItemInfoCollection();
				WorkItemInfo workItemInfo = null;
				WorkItemRevisionRelationCollection workItemRevisionRelationCollection = new WorkItemRevisionRelationCollection();
				WorkItemRevisionRelation workItemRevisionRelation = null;
				// Each "Id" node starts a new work item, so when an Id arrives and the item being
				// built already has a positive id, that item is flushed first. The flush step also
				// fills null string fields with empty strings. A source relation filled since the
				// previous Id is attached to the item being flushed, because the writer puts
				// "sourceWidsRev" after that item's own fields. An item whose Id is zero or
				// negative is never added; the next Id overwrites it.
				foreach (XmlNode propertyNode in workItemPropertyNodes)
				{
					// The try sits inside the loop, so a value that fails to convert only loses
					// that one field. Reading continues with the next node.
					try
					{
						if (workItemInfo == null)
						{
							workItemInfo = new WorkItemInfo();
						}
						if (workItemRevisionRelation == null)
						{
							workItemRevisionRelation = new WorkItemRevisionRelation();
						}
						// Example: the nodes are Id 5, RN 2, and so on, then sourceWids 3,
						// sourceRevids 9, then Id 7. At Id 7, item 5 is added. The relation with
						// WorkItemId 3 and RevisionId 9 gets TargetWorkItemId 5 and is added. A
						// new item then takes id 7.
						switch (propertyNode.Name)
						{
						case "Id":
							if (workItemInfo.WorkItemId > 0)
							{
								if (workItemInfo.RevisedDate == null)
								{
									workItemInfo.RevisedDate = string.Empty;
								}
								if (workItemInfo.State == null)
								{
									workItemInfo.State = string.Empty;
								}
								if (workItemInfo.AreaPath == null)
								{
									workItemInfo.AreaPath = string.Empty;
								}
								if (workItemInfo.Iteration == null)
								{
									workItemInfo.Iteration = string.Empty;
								}
								workItemInfoCollection.Add(workItemInfo);
								// The relation object is cleared only when it is added. If no
								// source id was read, the same object stays and is reused for the
								// next item.
								if (workItemRevisionRelation.WorkItemId > 0)
								{
									workItemRevisionRelation.TargetWorkItemId = workItemInfo.WorkItemId;
									workItemRevisionRelationCollection.Add(workItemRevisionRelation);
									workItemRevisionRelation = null;
								}
								workItemInfo = new WorkItemInfo();
							}
							// Convert.ToInt32 throws on non-numeric text. The catch in this loop
							// leaves WorkItemId unchanged in that case.
							workItemInfo.WorkItemId = Convert.ToInt32(propertyNode.InnerText);
							break;
						case "RN":
							workItemInfo.RevisionNumber = Convert.ToInt32(propertyNode.InnerText);
							break;
						case "UpdateId":
							workItemInfo.WorkItemUpdateId = Convert.ToInt32(propertyNode.InnerText);
							break;
						case "Title":
							workItemInfo.WorkItemTitle = propertyNode.InnerText;
							break;
						case "Type":
							workItemInfo.WorkItemType = propertyNode.InnerText;
							break;
						case "RevDate":
							workItemInfo.RevisedDate = (string.IsNullOrEmpty(propertyNode.InnerText) ? string.Empty : propertyNode.InnerText);
							break;
						case "State":
							workItemInfo.State = (string.IsNullOrEmpty(propertyNode.InnerText) ? string.Empty : propertyNode.InnerText);
							break;
						case "AreaPath":
							// AreaPath, Iteration, AssignedTo, AccountName and AccountEmailAddress
							// are decoded because the writer encoded them. RevDate and State are
							// taken as written.
							workItemInfo.AreaPath = (string.IsNullOrEmpty(propertyNode.InnerText) ? string.Empty : WebUtility.HtmlDecode(propertyNode.InnerText));
							break;
						case "Iteration":
							workItemInfo.Iteration = (string.IsNullOrEmpty(propertyNode.InnerText) ? string.Empty : WebUtility.HtmlDecode(propertyNode.InnerText));
							break;
						case "AssignedTo":
							workItemInfo.AssignedTo = (string.IsNullOrEmpty(propertyNode.InnerText) ? string.Empty : WebUtility.HtmlDecode(propertyNode.InnerText));
							break;
						case "AccountName":
							workItemInfo.AccountName = (string.IsNullOrEmpty(propertyNode.InnerText) ? string.Empty : WebUtility.HtmlDecode(propertyNode.InnerText));
							break;
						case "AccountEmailAddress":
							workItemInfo.AccountEmailAddress = ((!string.IsNullOrEmpty(propertyNode.InnerText)) ? WebUtility.HtmlDecode(propertyNode.InnerText) : string.Empty);
							break;
						case "WorkItemDirectLinksInfo":
							// Empty text becomes null here, which matches the writer's empty node
							// for items that had no link info.
							workItemInfo.WorkItemsDirectLinkInfo = ((!string.IsNullOrEmpty(propertyNode.InnerText)) ? CommonUtility.Deserialize<WorkItemDirectLinksInfo>(WebUtility.HtmlDecode(propertyNode.InnerText)) : null);
							break;
						case "sourceWids":
							// sourceWids and sourceRevids fill the pending relation. It is kept
							// only if its WorkItemId is positive when the next Id or the end of
							// the list flushes the item.
							workItemRevisionRelation.WorkItemId = Convert.ToInt32(propertyNode.InnerText);
							break;
						case "sourceRevids":
							workItemRevisionRelation.RevisionId = Convert.ToInt32(propertyNode.InnerText);
							break;
						}
					}
					catch (Exception ex)
					{
						// Logged and swallowed, so the remaining nodes are still read.
						DebugLogger.LogError(ex);
					}
				}
				// The last item has no following "Id" to trigger its flush, so it is added here
				// under the same positive-id rule.
				if (workItemInfo != null && workItemInfo.WorkItemId > 0)
				{
					if (workItemInfo.RevisedDate == null)
					{
						workItemInfo.RevisedDate = string.Empty;
					}
					if (workItemInfo.State == null)
					{
						workItemInfo.State = string.Empty;
					}
					if (workItemInfo.AreaPath == null)
					{
						workItemInfo.AreaPath = string.Empty;
					}
					if (workItemInfo.Iteration == null)
					{
						workItemInfo.Iteration = string.Empty;
					}
					workItemInfoCollection.Add(workItemInfo);
					// A positive source id attaches the pending relation to this last item, just
					// as at an Id boundary.
					if (workItemRevisionRelation.WorkItemId > 0)
					{
						workItemRevisionRelation.TargetWorkItemId = workItemInfo.WorkItemId;
						workItemRevisionRelationCollection.Add(workItemRevisionRelation);
					}
				}
				// Label, work items and source relations are assigned last. If anything above
				// throws, the outer catch leaves these three fields as they were, while properties
				// and links read before the failure stay changed.
				mBaseLineLabel = label;
				mWorkItemInfos = workItemInfoCollection;
				mSourceWiIdsRev = workItemRevisionRelationCollection;
			}
			catch (Exception ex2)
			{
				// Swallowed after logging. Callers cannot tell a failed read from a successful one
				// except by the state left behind.
				DebugLogger.LogError(ex2);
			}
		}
	}
}
