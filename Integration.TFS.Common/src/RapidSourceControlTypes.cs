namespace Integration.TFS.Common
{
    /// <summary>
    /// Represents the various types of rapidly switchable source control branches handled by the system.
    /// </summary>
    public enum RapidSourceControlTypes
    {
        /// <summary>
        /// Members start at 1, so default(RapidSourceControlTypes) is 0, which matches no member
        /// and makes the factory return null.
        /// </summary>
        Tfvc = 1,
        Git = 2
    }
}
