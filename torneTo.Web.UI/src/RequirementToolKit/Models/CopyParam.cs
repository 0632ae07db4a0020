using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.RequirementToolKit.Models
{
    /// <summary>
    /// Represents a copy param object
    /// </summary>
    [DataContract(Namespace = "", Name = "copyparam")]
    public class CopyParam : ICloneable
    {
        /// <summary>
        /// Gets or sets selected work items
        /// </summary>
        [DataMember(Name = "selectedwis")]
        public Dictionary<string, string> SelectedWIs { get; set; }

        /// <summary>
        /// Gets or sets selected workItemDetails
        /// </summary>
        [DataMember(Name = "selectedWorkItemDetails")]
        public List<WorkItemDetails> SelectedWorkItemDetails { get; set; }

        /// <summary>
        /// Gets or sets selected work items string
        /// </summary>
        [DataMember(Name = "strselectedwis")]
        public string StrSelectedWIs { get; set; }

        /// <summary>
        /// Gets or sets relative server path
        /// </summary>
        [DataMember(Name = "relServerPath")]
        public string RelServerPath { get; set; }
        /// <summary>
        /// Gets or sets the target project baseline folder
        /// </summary>
        [DataMember(Name = "targetprojectbaselinefolder")]
        public string TargetProjectBaselineFolder { get; set; }

        /// <summary>
        /// Gets or sets the target project uri
        /// </summary>
        [DataMember(Name = "targetprojecturi")]
        public string TargetProjectUri { get; set; }

        /// <summary>
        /// Gets or sets the target Project Src Folder
        /// </summary>
        [DataMember(Name = "targetprojsrcfolder")]
        public string TargetProjectSrcFolder { get; set; }

        /// <summary>
        /// Gets or sets the target Server Uri
        /// </summary>
        [DataMember(Name = "targetserveruri")]
        public string TargetServerUri { get; set; }

        /// <summary>
        /// Gets or sets the targetteamname
        /// </summary>
        [DataMember(Name = "targetTeamName")]
        public string TargetTeamName { get; set; }

        /// <summary>
        /// Gets or sets the targetTeamGuid
        /// </summary>
        [DataMember(Name = "targetTeamGuid")]
        public string TargetTeamGuid { get; set; }

        /// <summary>
        /// Gets or sets the target Project Root Folder
        /// </summary>
        [DataMember(Name = "targetprojrootfolder")]
        public string TargetProjectRootFolder { get; set; }

        /// <summary>
        /// Gets or sets the Source Label
        /// </summary>
        [DataMember(Name = "sourcelabel")]
        public string SourceLabel { get; set; }
        /// <summary>
        /// Gets or sets the Time Zone Offset
        /// </summary>
        [DataMember(Name = "timezoneoffset")]
        public double TimeZoneOffset { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Should Open Target Team Project flag
        /// </summary>
        [DataMember(Name = "shouldopentargetteamproject")]
        public bool ShouldOpenTargetTeamProject { get; set; }

        /// <summary>
        /// Gets or sets the baseline comment
        /// </summary>
        [DataMember(Name = "baselinecomment")]
        public string BaseLineComment { get; set; }

        /// <summary>
        /// Gets or sets the linked item type to copy
        /// </summary>
        [DataMember(Name = "linkeditemtypetocopy")]
        public string LinkedItemTypeToCopy { get; set; }

        /// <summary>
        /// Gets or sets the link comments
        /// </summary>
        [DataMember(Name = "linkcomments")]
        public string LinkComments { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether flag specifies whether should create link with source item flag is true or false
        /// </summary>
        [DataMember(Name = "shouldcreatelinkwithsrcitem")]
        public bool ShouldCreateLinkWithSrcItem { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Should Copy Attachment flag
        /// </summary>
        [DataMember(Name = "shouldcopyattachment")]
        public bool ShouldCopyAttachment { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Should copy linked items
        /// </summary>
        [DataMember(Name = "shouldcopylinkeditem")]
        public bool ShouldCopyLinkedItem { get; set; }

        /// <summary>
        /// Gets or sets the Prefix Title for copied items
        /// </summary>
        [DataMember(Name = "prefixtitle")]
        public string PrefixTitle { get; set; }

        /// <summary>
        /// Gets or sets the Postfix Title for copied items
        /// </summary>
        [DataMember(Name = "postfixtitle")]
        public string PostfixTitle { get; set; }

        /// <summary>
        /// Gets or sets the Target Project Name
        /// </summary>
        [DataMember(Name = "targetprojectname")]
        public string TargetProjectName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Should Create baseline flag
        /// </summary>
        [DataMember(Name = "shouldcreatebaseline")]
        public bool ShouldCreateBaseline { get; set; }

        /// <summary>
        /// Gets or sets the target server uri collection name
        /// </summary>
        [DataMember(Name = "targetserveruricollectionname")]
        public string TargetServerUriCollectionName { get; set; }

        /// <summary>
        /// Gets or sets the TargetCollectionId
        /// </summary>
        [DataMember(Name = "targetCollectionId")]
        public string TargetCollectionId { get; set; }

        /// <summary>
        /// Gets or sets the Openned Baseline Label
        /// </summary>
        [DataMember(Name = "opennedbaselinelabel")]
        public string OpennedBaselineLabel { get; set; }

        /// <summary>
        /// Gets or sets the Configurable Work Item Property Name
        /// </summary>
        [DataMember(Name = "configurableworkitempropertyname")]
        public string ConfigurableWorkItemPropertyName { get; set; }

        /// <summary>
        /// Gets or sets the Configurable Work Item Property Value
        /// </summary>
        [DataMember(Name = "configurableworkitempropertyvalue")]
        public string ConfigurableWorkItemPropertyValue { get; set; }

        /// <summary>
        /// Gets or sets the Configurable Work Item Link To Source Type
        /// </summary>
        [DataMember(Name = "configurableworkitemlinktosourcetype")]
        public string ConfigurableWorkItemLinkToSourceType { get; set; }

        /// <summary>
        /// Gets or sets the source project Guid.
        /// </summary>
        [DataMember(Name = "sourceprojectguid")]
        public string SourceProjectGuid { get; set; }

        /// <summary>
        /// Gets or sets the source project uri.
        /// </summary>
        [DataMember(Name = "sourceprojecturi")]
        public string SourceProjectUri { get; set; }

        /// <summary>
        /// Gets or sets the source project root forlder.
        /// </summary>
        [DataMember(Name = "sourceprojrootfolder")]
        public string SourceProjectRootFolder { get; set; }

        /// <summary>
        /// Gets or sets the source Server Url.
        /// </summary>
        [DataMember(Name = "sourceServerUrl")]
        public string SourceServerUrl { get; set; }

        /// <summary>
        /// Gets or sets the source TeamName.
        /// </summary>
        [DataMember(Name = "sourceTeamName")]
        public string SourceTeamName { get; set; }

        /// <summary>
        /// Gets or sets the source TeamGuid.
        /// </summary>
        [DataMember(Name = "sourceTeamGuid")]
        public string SourceTeamGuid { get; set; }

        /// <summary>
        /// Gets or sets the source project name.
        /// </summary>
        [DataMember(Name = "sourceProjectName")]
        public string SourceProjectName { get; set; }

        /// <summary>
        /// Gets or sets the area path.
        /// </summary>
        [DataMember(Name = "areaPath")]
        public string AreaPath { get; set; }

        /// <summary>
        /// Gets or sets the iteration path
        /// </summary>
        [DataMember(Name = "iterationPath")]
        public string IterationPath { get; set; }

        /// <summary>
        /// Gets or sets the work item Id.
        /// </summary>
        [DataMember(Name = "workitemids")]
        public int[] WorkItemIds { get; set; }
        /// <summary>
        /// Gets or sets the as of date.
        /// </summary>
        [DataMember(Name = "asofdate")]
        public String AsofDate { get; set; }

        /// <summary>
        /// Gets or sets the Relative path of Openned baseline on server.
        /// </summary>
        [DataMember(Name = "opennedbaselinerelativeserverpath")]
        public string OpennedBaselineRelativeServerPath { get; set; }

        /// <summary>
        /// Gets or sets the Work Item tag value.
        /// </summary>
        [DataMember(Name = "workitemtagvalue")]
        public string WorkItemTagValue { get; set; }

        /// <summary>
        /// Gets or sets the completeUrlForVSO.
        /// </summary>
        [DataMember(Name = "completeUrlForVso")]
        public string completeUrlForVSO { get; set; }
        /// <summary>
        /// Gets or sets the sourceBaseline.
        /// </summary>
        [DataMember(Name = "sourceBaseline")]
        public Baseline sourceBaseline { get; set; }

        /// <summary>
        /// Gets or sets the SourceCollectionName.
        /// </summary>
        [DataMember(Name = "sourceCollectionName")]
        public string SourceCollectionName { get; set; }

        /// <summary>
        /// Gets or sets the TargetCollectionName.
        /// </summary>
        [DataMember(Name = "targetCollectionName")]
        public string TargetCollectionName { get; set; }

        /// <summary>
        /// Gets or sets the ParentId.
        /// </summary>
        [DataMember(Name = "parentid")]
        public string ParentId { get; set; }

        /// <summary>
        /// Gets or sets the AddHyperlinkInWorkItems.
        /// </summary>
        [DataMember(Name = "addHyperlinkInWorkItems")]
        public bool AddHyperlinkInWorkItems { get; set; }

        /// <summary>
        /// Gets or sets the Component name.
        /// </summary>
        [DataMember(Name = "componentName")]
        public string ComponentName { get; set; }

        /// <summary>
        /// Gets or sets the AccessTokenKey.
        /// </summary>
        [DataMember(Name = "accessTokenKey")]
        public string AccessTokenKey { get; set; }

        /// <summary>
        /// Gets or sets the TargetAccessTokenKey.
        /// </summary>
        [DataMember(Name = "targetAccessTokenKey")]
        public string TargetAccessTokenKey { get; set; }

        /// <summary>
        /// Gets or sets the BaselineHyperlink
        /// </summary>
        [DataMember(Name = "baselineHyperlink")]
        public string BaselineHyperlink { get; set; }

        /// <summary>
        /// Gets or sets the CopyOnSameOrigin
        /// </summary>
        [DataMember(Name = "copyonsameorigin")]
        public string CopyOnSameOrigin { get; set; }

        /// <summary>
        /// Gets or sets the serverUriId
        /// </summary>
        [DataMember(Name = "serverUriId")]
        public string ServerUriId { get; set; }

        /// <summary>
        /// Gets or sets the ShouldGetUpdateID
        /// </summary>
        [DataMember(Name = "shouldGetUpdateID")]
        public bool ShouldGetUpdateID { get; set; }

        /// <summary>
        /// Gets or sets the UseCacheUpdates
        /// </summary>
        [DataMember(Name = "useCacheUpdates")]
        public bool UseCacheUpdates { get; set; } = true;

        /// <summary>
        /// Clones parameter which are needed
        /// </summary>
        /// <returns>return object</returns>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
