namespace torneTo.Web.Common.Entities.RevisionLink
{
    /// <summary>One child of a work item in a version package: its path, its link type and how deep below the parent it is (1 for a direct child).</summary>
    public class RevChildRelationInfo
    {
        public string ChildItemPath { get; set; }

        public string ChildLinkType { get; set; }

        public int Depth { get; set; }
    }
}
