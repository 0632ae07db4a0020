/*
 * Request models for the external API. Each class derives from ConnectionExternalParam and only
 * adds serialized properties, so they hold no logic and carry only what the caller sends. The
 * DataContract names and empty namespaces fix the element names on the wire. Each DataMember Name
 * sets the key a caller must use, so renaming a property changes nothing for callers, but editing
 * a Name does. AllSmartDocsExternalParam extends SmartDocsExternalParam, so a listing request also
 * accepts every document field.
 */
namespace torneTo.BAL.Models.ExternalService
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using torneTo.BAL.Repositories;
    using torneTo.Web.Common.Entities.ReviewManagement;

    /// <summary>
    /// A live document made or changed through the external API. Its members carry the names of
    /// DocumentDetailsRestApi, into which the service turns it by a JSON round trip.
    /// </summary>
    [Serializable]
    [DataContract(Name = "SmartDocsExternalParam", Namespace = "")]
    public class SmartDocsExternalParam : ConnectionExternalParam
    {
        /// <summary>
        /// The wire key is "docName", not the property name. Keep this key in step with the
        /// matching DocumentDetailsRestApi member, or the JSON round trip drops the value.
        /// </summary>
        [DataMember(Name = "docName")]
        public string DocName { get; set; }

        [DataMember(Name = "folder")]
        public string Folder { get; set; }

        [DataMember(Name = "templateName")]
        public string TemplateName { get; set; }

        /// <summary>
        /// The data contract serializer does not run constructors. A request without this key
        /// therefore leaves it false, and so do the other bool members.
        /// </summary>
        [DataMember(Name = "autoRootCreation")]
        public bool AutoRootCreation { get; set; }

        [DataMember(Name = "isTemplateRuleEnable")]
        public bool IsTemplateRuleEnable { get; set; }

        /// <summary>
        /// When the key is absent the list stays null rather than empty, so readers must check it
        /// before iterating.
        /// </summary>
        [DataMember(Name = "workItemDetails")]
        public List<WorkItemRestApi> WorkItemDetails { get; set; }
    }

    /// <summary>
    /// Adds depth and deleted-item options for listing all live documents.
    /// </summary>
    [Serializable]
    [DataContract(Name = "AllSmartDocsExternalParam", Namespace = "")]
    public class AllSmartDocsExternalParam : SmartDocsExternalParam
    {
        /// <summary>
        /// A missing key leaves Depth at 0 and IncludeDeleted at false.
        /// </summary>
        [DataMember(Name = "depth")]
        public int Depth { get; set; }

        [DataMember(Name = "includeDeleted")]
        public bool IncludeDeleted { get; set; }
    }

    /// <summary>
    /// Copies the work items of a baseline (all, or the given ones) into a target project.
    /// </summary>
    [Serializable]
    [DataContract(Name = "BaselineExternalCopyParam", Namespace = "")]
    public class BaselineExternalCopyParam : ConnectionExternalParam
    {
        [DataMember(Name = "baselineLabel")]
        public string BaselineLabel { get; set; }

        [DataMember(Name = "folder")]
        public string Folder { get; set; }

        /// <summary>
        /// Like every reference-typed member here, this list is null when the caller omits
        /// "workItemIds".
        /// </summary>
        [DataMember(Name = "workItemIds")]
        public List<int> WorkItemIds { get; set; }

        [DataMember(Name = "targetProjectUri")]
        public string TargetProjectUri { get; set; }

        [DataMember(Name = "targetProjectName")]
        public string TargetProjectName { get; set; }

        [DataMember(Name = "targetTeamGuid")]
        public string TargetTeamGuid { get; set; }

        [DataMember(Name = "sourceTeamName")]
        public string SourceTeamName { get; set; }

        [DataMember(Name = "targetBaseLineLabel")]
        public string TargetBaseLineLabel { get; set; }

        /// <summary>
        /// ShouldCreateBaseline, ShouldCreateLinkWithSrcItem and ShouldCopyAttachment default to
        /// false, so each must be sent as true to take effect.
        /// </summary>
        [DataMember(Name = "shouldCreateBaseline")]
        public bool ShouldCreateBaseline { get; set; }

        [DataMember(Name = "prefixTitle")]
        public string PrefixTitle { get; set; }

        [DataMember(Name = "postfixTitle")]
        public string PostfixTitle { get; set; }

        [DataMember(Name = "areaPath")]
        public string AreaPath { get; set; }

        [DataMember(Name = "shouldCreateLinkWithSrcItem")]
        public bool ShouldCreateLinkWithSrcItem { get; set; }

        [DataMember(Name = "shouldCopyAttachment")]
        public bool ShouldCopyAttachment { get; set; }
    }

    /// <summary>
    /// A smart report over a baseline's work items (all, or the selected ones).
    /// </summary>
    [Serializable]
    [DataContract(Name = "BaselineSmartReportExternalParam", Namespace = "")]
    public class BaselineSmartReportExternalParam : ConnectionExternalParam
    {
        [DataMember(Name = "baselineLabel")]
        public string BaselineLabel { get; set; }

        [DataMember(Name = "folder")]
        public string Folder { get; set; }

        /// <summary>
        /// The key and the property name are both "selectedWorkItemIds". The array is null when the
        /// key is missing.
        /// </summary>
        [DataMember(Name = "selectedWorkItemIds")]
        public int[] selectedWorkItemIds { get; set; }

        [DataMember(Name = "smartPartModuleName")]
        public string SmartPartModuleName { get; set; }

        [DataMember(Name = "smartPartName")]
        public string SmartPartName { get; set; }

        [DataMember(Name = "cssName")]
        public string CssName { get; set; }

        [DataMember(Name = "reportName")]
        public string ReportName { get; set; }

        /// <summary>
        /// OutputFormat and WordTemplateName are plain strings here. Nothing in this class checks
        /// their values.
        /// </summary>
        [DataMember(Name = "outputFormat")]
        public string OutputFormat { get; set; }

        [DataMember(Name = "wordTemplateName")]
        public string WordTemplateName { get; set; }
    }

    /// <summary>
    /// Review look-ups: the reviews of work items (by revision range), or the details of reviews.
    /// </summary>
    [Serializable]
    [DataContract(Name = "ReviewManagementExternalParam", Namespace = "")]
    public class ReviewManagementExternalParam : ConnectionExternalParam
    {
        /// <summary>
        /// Its element type, WorkItemParam, comes from the review-management entities namespace
        /// imported at the top of this file.
        /// </summary>
        [DataMember(Name = "workItemIdWithStartEndRev")]
        public List<WorkItemParam> WorkItemIdWithStartEndRev { get; set; }

        [DataMember(Name = "reviewIds")]
        public int[] ReviewIds { get; set; }

        /// <summary>
        /// Omitting the key leaves SearchAcrossProject false.
        /// </summary>
        [DataMember(Name = "searchAcrossProject")]
        public bool SearchAcrossProject { get; set; }
    }
}
