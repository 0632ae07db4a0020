namespace torneTo.Web.Common.Entities.RevisionLink
{
    /// <summary>Names the version package work uses: the workspace of locked packages and the hierarchy link type, by reference name and as stored on package links.</summary>
    public static class ReferenceName
    {
        public const string Locked = "Locked";

        public const string LinkTypeForward = "System.LinkTypes.Hierarchy-Forward";

        public const string LinkTypeForwardShort = "Child";
    }
}
