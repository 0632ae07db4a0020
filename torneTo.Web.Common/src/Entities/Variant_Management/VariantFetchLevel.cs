namespace torneTo.Web.Common.Entities.Variant_Management
{
    /// <summary>Which side of a variant link to fetch: its source, its target, both, or an existing variant.</summary>
    public enum VariantFetchLevel
    {
        Source,
        Target,
        Both,
        ExistingVariant
    }
}
