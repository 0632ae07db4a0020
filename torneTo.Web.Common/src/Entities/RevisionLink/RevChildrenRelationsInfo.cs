namespace torneTo.Web.Common.Entities.RevisionLink
{
    using System.Collections.Generic;

    /// <summary>The links of a version package from one work item (by its path) to its children.</summary>
    public class RevChildrenRelationsInfo
    {
        public string ParentItemPath { get; set; }

        public List<RevChildRelationInfo> ChildRelations { get; set; } = new List<RevChildRelationInfo>();
    }
}
