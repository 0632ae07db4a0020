/*
 * Data contracts that describe a baseline to a web API caller: label, creation time and creator,
 * description, the baselines it was copied from or to, and the captured work items with a count
 * and a folder name. SourceTargetBaseline is the reduced form used for each related baseline.
 * WebApiBaselineWorkItemInfo is one entry per captured work item revision. No contract sets a
 * namespace, so all of them use the default.
 */
namespace torneTo.BAL
{
    using torneTo.Web.Common;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract(Name = "baselineInfo")]
    public class WebApiBaselineInfo
    {
        [DataMember(Name = "baselineLabel")]
        public String BaselineLabel { get; set; }
        
        /// <summary>
        /// Dates are plain strings, so their format is whatever the code that fills them writes.
        /// </summary>
        [DataMember(Name = "createdDate")]
        public String CreatedDate { get; set; }
        
        [DataMember(Name = "createdBy")]
        public UserInformation CreatedBy { get; set; }
        
        [DataMember(Name = "description")]
        public String Description { get; set; }
        
        /// <summary>
        /// EmitDefaultValue = false drops this list from the output while it is null. The single
        /// source members below use true and are written even when null.
        /// </summary>
        [DataMember(Name = "targetBaselines", EmitDefaultValue = false)]
        public List<SourceTargetBaseline> TargetBaselines { get; set; }
        
        [DataMember(Name = "sourceBaseline", EmitDefaultValue = true)]
        public SourceTargetBaseline SourceBaseline { get; set; }
        
        [DataMember(Name = "sourceCopiedBaselines", EmitDefaultValue = true)]
        public SourceTargetBaseline SourceCopiedBaselines { get; set; }
        
        [DataMember(Name = "targetCopiedBaselines", EmitDefaultValue = false)]
        public List<SourceTargetBaseline> TargetCopiedBaselines { get; set; }
        
        /// <summary>
        /// The property name is lowercase like its wire name. WorkItemsCount is a separate property
        /// and is not computed from this list.
        /// </summary>
        [DataMember(Name = "workItemsInfo", EmitDefaultValue = false)]
        public List<WebApiBaselineWorkItemInfo> workItemsInfo { get; set; }
        
        [DataMember(Name = "workItemsCount")]
        public Int32 WorkItemsCount { get; set; }
        
        [DataMember(Name = "folderName")]
        public String FolderName { get; set; }
    }

    [DataContract(Name = "workItemsInfo")]
    public class WebApiBaselineWorkItemInfo
    {
        [DataMember(Name = "workItemId")]
        public Int32 WorkItemId { get; set; }
        
        [DataMember(Name = "revisionId")]
        public Int32 RevisionId { get; set; }
        
        [DataMember(Name = "workItemTitle")]
        public string WorkItemTitle { get; set; }
        
        [DataMember(Name = "areaPath")]
        public string AreaPath { get; set; }
        
        [DataMember(Name = "iterationPath")]
        public string IterationPath { get; set; }
        
        [DataMember(Name = "workItemState")]
        public string WorkItemState { get; set; }
        
        [DataMember(Name = "workItemType")]
        public string WorkItemType { get; set; }
    }

    [DataContract(Name = "sourceTargetBaseline")]
    public class SourceTargetBaseline
    {
        [DataMember(Name = "baselineLabel")]
        public string BaselineLabel { get; set; }
        
        [DataMember(Name = "createdBy")]
        public UserInformation CreatedBy { get; set; }
        
        [DataMember(Name = "createdDate")]
        public String CreatedDate { get; set; }
    }
}
