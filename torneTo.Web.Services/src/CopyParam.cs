#region using directives.

using System.Collections.Generic;
using System.Runtime.Serialization;
using torneTo.BAL;

#endregion

namespace torneTo.Web.Services
{
    /// <summary>
    /// Holder Class for storing copy operations parameters.
    /// </summary>
    [DataContract(Name = "copyparam", Namespace = "")]
    public class CopyParam
    {
        /// <summary>
        ///Stores Work Item Ids. 
        /// </summary>
        [DataMember(Name = "selectedwis")]
        public Dictionary<string, string> SelectedWIs { get; set; }

        /// <summary>
        /// Each entry pairs a work item id with its revision number and update id.
        /// </summary>
        [DataMember(Name = "selectedWorkItemDetails")]
        public List<WorkItemDetails> SelectedWorkItemDetails { get; set; }
        /// <summary>
        /// Stores Selected Work Item Ids as string.
        /// </summary>
        [DataMember(Name = "strselectedwis")]
        public string StrSelectedWIs { get; set; }

        /// <summary>
        /// Holds the Relative Path of source item.
        /// </summary>
        [DataMember(Name = "relServerPath")]
        public string RelServerPath { get; set; }

        /// <summary>
        /// holds the target baseline Path.
        /// </summary>
        [DataMember(Name = "targetprojectbaselinefolder")]
        public string TargetProjectBaselineFolder { get; set; }
        
        /// <summary>
        /// holds the target project path.
        /// </summary>
        [DataMember(Name = "targetprojecturi")]
        public string TargetProjectUri { get; set; }

        /// <summary>
        /// Holds the target project source folder path.
        /// </summary>
        [DataMember(Name = "targetprojsrcfolder")]
        public string TargetProjectSrcFolder { get; set; }

        /// <summary>
        /// holds the target tfs server url.
        /// </summary>
        [DataMember(Name = "targetserveruri")]
        public string TargetServerUri { get; set; }

        /// <summary>
        /// Holds the target team name
        /// </summary>
        [DataMember(Name = "targetTeamName")]
        public string TargetTeamName { get; set; }

        /// <summary>
        /// Holds the target team Guid
        /// </summary>
        [DataMember(Name = "targetTeamGuid")]
        public string TargetTeamGuid { get; set; }

        /// <summary>
        /// holds the source baseline label.
        /// </summary>
        [DataMember(Name = "sourcelabel")]
        public string SourceLabel { get; set; }

        /// <summary>
        /// holds the timezone offset.
        /// </summary>
        [DataMember(Name = "timezoneoffset")]
        public double TimeZoneOffset { get; set; }

        /// <summary>
        /// holds the flag for opening target team project.
        /// </summary>
        [DataMember(Name = "shouldopentargetteamproject")]
        public bool ShouldOpenTargetTeamProject { get; set; }

        /// <summary>
        /// holds baseline comment parameter.
        /// </summary>
        [DataMember(Name = "baselinecomment")]
        public string BaseLineComment { get; set; }

        /// <summary>
        /// holds the linked type to copy parameter.
        /// </summary>
        [DataMember(Name = "linkeditemtypetocopy")]
        public string LinkedItemTypeToCopy { get; set; }

        /// <summary>
        /// holds link comment parameters.
        /// </summary>
        [DataMember(Name = "linkcomments")]
        public string LinkComments { get; set; }

        /// <summary>
        /// holds the flag for creating link with source item.
        /// </summary>
        [DataMember(Name = "shouldcreatelinkwithsrcitem")]
        public bool ShouldCreateLinkWithSrcItem { get; set; }

        /// <summary>
        /// Flag that controls whether attachments are copied along with the items.
        /// </summary>
        [DataMember(Name = "shouldcopyattachment")]
        public bool ShouldCopyAttachment { get; set; }

        /// <summary>
        /// holds the flag for copying linked item.
        /// </summary>
        [DataMember(Name = "shouldcopylinkeditem")]
        public bool ShouldCopyLinkedItem { get; set; }

        /// <summary>
        /// holds prefix title.
        /// </summary>
        [DataMember(Name = "prefixtitle")]
        public string PrefixTitle { get; set; }

        /// <summary>
        /// holds postfix title.
        /// </summary>
        [DataMember(Name = "postfixtitle")]
        public string PostfixTitle { get; set; }

        /// <summary>
        /// holds the target project name.
        /// </summary>
        [DataMember(Name = "targetprojectname")]
        public string TargetProjectName { get; set; }

        /// <summary>
        /// holds the flag for creating baseline in target project.
        /// </summary>
        [DataMember(Name = "shouldcreatebaseline")]
        public bool ShouldCreateBaseline { get; set; }

        /// <summary>
        /// holds the target taam collection name.
        /// </summary>
        [DataMember(Name = "targetserveruricollectionname")]
        public string TargetServerUriCollectionName { get; set; }

        /// <summary>
        /// holds the opened baseline label.
        /// </summary>
        [DataMember(Name = "opennedbaselinelabel")]
        public string OpennedBaselineLabel { get; set; }

        /// <summary>
        /// A work item property name, its value, and a link-to-source type supplied by the caller
        /// for the copy.
        /// </summary>
        [DataMember(Name = "configurableworkitempropertyname")]
        public string ConfigurableWorkItemPropertyName { get; set; }

        [DataMember(Name = "configurableworkitempropertyvalue")]
        public string ConfigurableWorkItemPropertyValue { get; set; }

        [DataMember(Name = "configurableworkitemlinktosourcetype")]
        public string ConfigurableWorkItemLinkToSourceType { get; set; }

        /// <summary>
        /// The source project GUID is sent as a string and is not parsed here.
        /// </summary>
        [DataMember(Name = "sourceprojectguid")]
        public string SourceProjectGuid { get; set; }

        /// <summary>
        /// The wire name uses camel case, unlike most members of this contract. It must match the
        /// client exactly.
        /// </summary>
        [DataMember(Name = "sourceServerUrl")]
        public string SourceServerUrl { get; set; }

        /// <summary>
        /// holds the target team AreaPath
        /// </summary>
        [DataMember(Name = "areaPath")]
        public string AreaPath { get; set; }

        /// <summary>
        /// holds the target team IterationPath
        /// </summary>
        [DataMember(Name = "iterationPath")]
        public string IterationPath { get; set; }

        /// <summary>
        /// Numeric work item ids, carried alongside the string-based SelectedWIs and
        /// StrSelectedWIs.
        /// </summary>
        [DataMember(Name = "workitemids")]
        public int[] WorkItemIds { get; set; }

        /// <summary>
        /// The as-of date is sent as a string. Its format is up to the client and the consumer.
        /// </summary>
        [DataMember(Name = "asofdate")]
        public string AsofDate { get; set; }

        /// <summary>
        /// Tag value for the copied work items.
        /// </summary>
        [DataMember(Name = "workitemtagvalue")]
        public string WorkItemTagValue { get; set; }

        /// <summary>
        /// The member name starts with lower case, but serialization uses the Name given here, so
        /// renaming the property does not change the wire format.
        /// </summary>
        [DataMember(Name = "sourceBaseline")]
        public Baseline sourceBaseline { get; set; }

        /// <summary>
        /// Root folders and the URI for the target and source projects.
        /// </summary>
        [DataMember(Name = "targetprojrootfolder")]
        public string TargetProjectRootFolder { get; set; }

        [DataMember(Name = "sourceprojecturi")]
        public string SourceProjectUri { get; set; }

        [DataMember(Name = "sourceprojrootfolder")]
        public string SourceProjectRootFolder { get; set; }

        /// <summary>
        /// The source team is identified by both name and GUID, the same way as the target team.
        /// </summary>
        [DataMember(Name = "sourceTeamName")]
        public string SourceTeamName { get; set; }

        [DataMember(Name = "sourceTeamGuid")]
        public string SourceTeamGuid { get; set; }

        /// <summary>
        /// Source project name, used together with the source collection name.
        /// </summary>
        [DataMember(Name = "sourceProjectName")]
        public string SourceProjectName { get; set; }

        /// <summary>
        /// holds the project Collection Name.
        /// </summary>
        [DataMember(Name = "sourceCollectionName")]
        public string SourceCollectionName { get; set; }

        /// <summary>
        /// holds the project Collection Name.
        /// </summary>
        [DataMember(Name = "targetCollectionName")]
        public string TargetCollectionName { get; set; }

        /// <summary>
        /// holds the project Collection Id.
        /// </summary>
        [DataMember(Name = "targetCollectionId")]
        public string TargetCollectionId { get; set; }

        /// <summary>
        /// Parent id, sent as a string.
        /// </summary>
        [DataMember(Name = "parentid")]
        public string ParentId { get; set; }

        /// <summary>
        /// Flag for adding hyperlinks in the copied work items.
        /// </summary>
        [DataMember(Name = "addHyperlinkInWorkItems")]
        public bool AddHyperlinkInWorkItems { get; set; }

        /// <summary>
        /// Component name for the copy.
        /// </summary>
        [DataMember(Name = "componentName")]
        public string ComponentName { get; set; }

        /// <summary>
        /// Separate token keys for the source and the target, because a copy may span two servers.
        /// </summary>
        [DataMember(Name = "accessTokenKey")]
        public string AccessTokenKey { get; set; }

        [DataMember(Name = "targetAccessTokenKey")]
        public string TargetAccessTokenKey { get; set; }

        /// <summary>
        /// Hyperlink to the baseline.
        /// </summary>
        [DataMember(Name = "baselineHyperlink")]
        public string BaselineHyperlink { get; set; }

        /// <summary>
        /// Sent as a string, not a bool, so any text the client sends is passed through unchanged.
        /// </summary>
        [DataMember(Name = "copyonsameorigin")]
        public string CopyOnSameOrigin { get; set; }

        /// <summary>
        /// Server URI id.
        /// </summary>
        [DataMember(Name = "serverUriId")]
        public string ServerUriId { get; set; }

        /// <summary>
        /// flag which determines whether we need updation id or not.
        /// </summary>
        [DataMember(Name = "shouldGetUpdateID")]
        public bool ShouldGetUpdateID { get; set; }

        /// <summary>
        /// flag which determines whether cached updates are used.
        /// </summary>
        [DataMember(Name = "useCacheUpdates")]
        public bool UseCacheUpdates { get; set; } = true;
    }

    /// <summary>
    /// Per-item revision and update ids. All three members are strings on the wire.
    /// </summary>
    [DataContract(Name = "workItemDetails", Namespace = "")]
    public class WorkItemDetails
    {
        #region public properties

        /// <summary>
        /// Holds workitem revision number
        /// </summary>
        [DataMember(Name = "workItemRevisionNumber")]
        public string WorkItemRevisionNumber { get; set; }

        /// <summary>
        /// Holds workitem id
        /// </summary>
        [DataMember(Name = "workItemId")]
        public string WorkItemId { get; set; }

        /// <summary>
        /// holds work item updatation id.
        /// </summary>
        [DataMember(Name = "workItemUpdateId")]
        public string WorkItemUpdateId { get; set; }

        #endregion
    }
}
