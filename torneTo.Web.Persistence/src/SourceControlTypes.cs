namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Enum SourceControlTypes
    /// </summary>
    public enum SourceControlTypes
    {
        /// <summary>
        /// The tfsvc
        /// </summary>
        TFSVC,

        /// <summary>
        /// Git
        /// </summary>
        GIT,

        /// <summary>
        /// Mongo
        /// </summary>
        MongoDB,
    }
}
