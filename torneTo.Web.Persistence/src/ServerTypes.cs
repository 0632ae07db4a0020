namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Kinds of server that ServerFactory can create.
    /// </summary>
    public enum ServerTypes
    {
        None,
        TeamFoundationServer
    }
}
