/*
 * Repository kind for a project; Git is 0, so it is the default.
 */
namespace torneTo.Web.Common
{
    public enum ProjectRepsitoryType
    {
        Git = 0,
        Tfs = 1
    }
}
