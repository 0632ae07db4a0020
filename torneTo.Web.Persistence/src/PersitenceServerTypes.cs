namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Kinds of persistence server that PersistenceServerFactory can create.
    /// </summary>
    public enum PersitenceServerTypes
    {
        None,
        TeamFoundationServer
    }
}
