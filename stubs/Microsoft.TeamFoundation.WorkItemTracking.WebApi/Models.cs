// Stands in for Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models: the shapes the work item tracking REST client returns.
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Services.WebApi;

namespace Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models
{
    public enum WorkItemExpand { None, Relations, Fields, Links, All }
    public enum WorkItemErrorPolicy { Fail, Omit }
    public enum QueryExpand { None, Wiql, Clauses, All, Minimal }
    public enum QueryType { Flat, Tree, OneHop }
    public enum QueryResultType { WorkItem, WorkItemLink }
    public enum TreeNodeStructureType { Area, Iteration }
    public enum TreeStructureGroup { Areas, Iterations }
    public enum WorkItemTypeFieldsExpandLevel { None, AllowedValues, DependentFields, All }
    public enum FieldType { String, Integer, DateTime, PlainText, Html, TreePath, History, Double, Guid, Boolean, Identity, PicklistString, PicklistInteger, PicklistDouble }
    public enum FieldUsage { None, WorkItem, WorkItemLink, Tree, WorkItemTypeExtension }

    public abstract partial class WorkItemTrackingResourceReference { public string Url { get; set; } }
    public abstract partial class WorkItemTrackingResource : WorkItemTrackingResourceReference { public ReferenceLinks Links { get; set; } }

    public partial class WorkItem : WorkItemTrackingResource
    {
        public int? Id { get; set; }
        public int? Rev { get; set; }
        /// <summary>
        /// Fields starts as an empty dictionary here, so a WorkItem built with new has no null
        /// Fields. The REST client's model declares it as a plain property that stays null until
        /// something sets it.
        /// </summary>
        public IDictionary<string, object> Fields { get; set; } = new Dictionary<string, object>();
        public IList<WorkItemRelation> Relations { get; set; }
    }
    public partial class Link
    {
        public string Rel { get; set; }
        public string Url { get; set; }
        public string Title { get; set; }
        public IDictionary<string, object> Attributes { get; set; } = new Dictionary<string, object>();
    }
    public partial class WorkItemRelation : Link { }
    public partial class WorkItemRelationType : WorkItemReferenceBase
    {
        public IDictionary<string, object> Attributes { get; set; } = new Dictionary<string, object>();
    }
    public abstract partial class WorkItemReferenceBase : WorkItemTrackingResource { public string Name { get; set; } public string ReferenceName { get; set; } }
    public partial class WorkItemFieldReference { public string Name { get; set; } public string ReferenceName { get; set; } public string Url { get; set; } }
    public partial class WorkItemField : WorkItemTrackingResource
    {
        public string Name { get; set; }
        public string ReferenceName { get; set; }
        public string Description { get; set; }
        public FieldType Type { get; set; }
        /// <summary>
        /// Usage starts as FieldUsage.WorkItem and IsQueryable as true in this stub. In the REST
        /// client's model these are plain properties that start at their type defaults (None and
        /// false).
        /// </summary>
        public FieldUsage Usage { get; set; } = FieldUsage.WorkItem;
        public bool ReadOnly { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsPicklist { get; set; }
        public bool IsQueryable { get; set; } = true;
    }
    public partial class WorkItemTypeFieldInstanceBase : WorkItemFieldReference
    {
        public bool AlwaysRequired { get; set; }
        public string HelpText { get; set; }
        public object DefaultValue { get; set; }
        public WorkItemFieldReference Field { get; set; }
    }
    public partial class WorkItemTypeFieldInstance : WorkItemTypeFieldInstanceBase { public string[] AllowedValues { get; set; } }
    public partial class WorkItemTypeFieldWithReferences : WorkItemTypeFieldInstanceBase { public object[] AllowedValues { get; set; } }
    public partial class WorkItemStateColor { public string Name { get; set; } public string Color { get; set; } public string Category { get; set; } }
    public partial class WorkItemType : WorkItemTrackingResource
    {
        public string Name { get; set; }
        public string ReferenceName { get; set; }
        public string Description { get; set; }
        public string Color { get; set; }
        public bool IsDisabled { get; set; }
        public string XmlForm { get; set; }
        public IEnumerable<WorkItemTypeFieldInstance> Fields { get; set; }
        public IEnumerable<WorkItemTypeFieldInstance> FieldInstances { get; set; }
        public IEnumerable<WorkItemStateColor> States { get; set; }
    }
    public partial class WorkItemReference { public int Id { get; set; } public string Url { get; set; } }
    public partial class WorkItemLink { public WorkItemReference Source { get; set; } public WorkItemReference Target { get; set; } public string Rel { get; set; } }
    public partial class WorkItemQuerySortColumn { public WorkItemFieldReference Field { get; set; } public bool Descending { get; set; } }
    public partial class WorkItemQueryResult
    {
        public DateTime AsOf { get; set; }
        public QueryType QueryType { get; set; }
        public QueryResultType QueryResultType { get; set; }
        public IEnumerable<WorkItemFieldReference> Columns { get; set; }
        public IEnumerable<WorkItemQuerySortColumn> SortColumns { get; set; }
        public IEnumerable<WorkItemReference> WorkItems { get; set; }
        public IEnumerable<WorkItemLink> WorkItemRelations { get; set; }
    }
    public partial class Wiql { public string Query { get; set; } }
    public partial class QueryHierarchyItem : WorkItemTrackingResource
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public bool? IsFolder { get; set; }
        public bool? HasChildren { get; set; }
        public bool IsDeleted { get; set; }
        public bool? IsPublic { get; set; }
        public string Wiql { get; set; }
        public QueryType? QueryType { get; set; }
        public List<QueryHierarchyItem> Children { get; set; }
        public IdentityRef CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
    }
    public partial class AttachmentReference { public Guid Id { get; set; } public string Url { get; set; } }
    public partial class WorkItemClassificationNode : WorkItemTrackingResource
    {
        public int Id { get; set; }
        public Guid Identifier { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public TreeNodeStructureType StructureType { get; set; }
        public bool? HasChildren { get; set; }
        public IEnumerable<WorkItemClassificationNode> Children { get; set; }
        public IDictionary<string, object> Attributes { get; set; }
    }
    public partial class WorkItemFieldUpdate { public object OldValue { get; set; } public object NewValue { get; set; } }
    public partial class WorkItemRelationUpdates { public IEnumerable<WorkItemRelation> Added { get; set; } public IEnumerable<WorkItemRelation> Removed { get; set; } public IEnumerable<WorkItemRelation> Updated { get; set; } }
    public partial class WorkItemUpdate : WorkItemTrackingResource
    {
        public int Id { get; set; }
        public int WorkItemId { get; set; }
        public int Rev { get; set; }
        public IdentityRef RevisedBy { get; set; }
        public DateTime RevisedDate { get; set; }
        public IDictionary<string, WorkItemFieldUpdate> Fields { get; set; }
        public WorkItemRelationUpdates Relations { get; set; }
    }
    public partial class ReportingWorkItemLinksBatch
    {
        public IEnumerable<WorkItemRelation> Values { get; set; }
        public string ContinuationToken { get; set; }
        public bool IsLastBatch { get; set; }
        public string NextLink { get; set; }
    }
    public partial class WorkItemDelete { public int? Id { get; set; } public string DeletedBy { get; set; } public DateTime? DeletedDate { get; set; } }
}
