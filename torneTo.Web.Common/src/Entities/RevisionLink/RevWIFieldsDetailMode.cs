namespace torneTo.Web.Common.Entities.RevisionLink
{
    /// <summary>Which work-item fields are loaded for a version package's items.</summary>
    public enum RevWIFieldsDetailMode
    {
        Complete = 0,
        Brief,
        Uri,
        AllFields,
        getAllWIFields = AllFields,
        Template,
        Server,
        DocumentRoot,
        ReadOnly,
        VersionedList
    }
}
