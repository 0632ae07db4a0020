/*
 * Project connection outcomes; NotConnected is 0, so it is the default.
 */
namespace torneTo.Web.Common
{
    public enum ProjectConnectionStatus
    {
        NotConnected = 0,
        Connected = 1,
        NoPermission = 2,
        NoDefaultRepoFound = 3,
        ConnectedToGit = 4
    }
}
