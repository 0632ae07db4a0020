/*
 * Revision choice; LatestRevision is 0, so it is the default.
 */
namespace torneTo.Web.Common
{
    public enum RevisionType
    {
        LatestRevision = 0,

        SpecificRevision = 1
    }
}
