namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// Back-end services the controllers talk to.
    /// </summary>
    public enum Service
    {
        /// <summary>
        /// Explicit numbers tie each service to a fixed value; keep them when adding members.
        /// </summary>
        Authenticator = 0,
        Server = 1,
        DiagramService = 2,
        MetaData = 3
    }
}
