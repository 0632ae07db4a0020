namespace torneTo.Web.Common.Entities.RevisionLink
{
    /// <summary>
    /// What a new package variant does with the sub-packages of its source package: leave them
    /// out, link the same sub-packages, or link variants made of them.
    /// </summary>
    public enum LinkSubPackageType
    {
        None = 0,
        LinkExisting = 1,
        CreateVariant = 2
    }
}
