namespace torneTo.Web.Common
{
    /// <summary>The shape of a stored work-item query. The two names for an unknown shape share a value.</summary>
    public enum WiQueryType
    {
        Unknown = 0,
        Undefined = Unknown,
        SimpleFlatQuery,
        LinkQuery,
        LinkQueryWrongFormat
    }
}
