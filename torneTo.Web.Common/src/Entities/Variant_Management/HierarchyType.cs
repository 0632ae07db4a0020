namespace torneTo.Web.Common.Entities.Variant_Management
{
    /// <summary>The kind of hierarchy a variant work item sits in (no value is named by the code).</summary>
    public enum HierarchyType
    {
    }
}
