namespace torneTo.Web.Common.Entities.Audit
{
    /// <summary>The area of the program an audit-trail entry belongs to (no value is named by the code).</summary>
    public enum AuditArea
    {
    }

    /// <summary>The category (event) of an audit-trail entry (no value is named by the code).</summary>
    public enum Events
    {
    }
}
