/*
 * Creates the source control implementation that matches the requested type, returning a new
 * TfvcRapidSc or GitRapidSc on each call and null for any other value.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;

namespace Integration.TFS.TFS2017.Implementation.RapidSc
{
    public sealed class RapidSourceControlFactory
    {
        public static IRapidSourceControl GetInstance(RapidSourceControlTypes types)
        {
            DebugLogger.LogStart("RapidSourceControlUtility", "GetInstance");

            IRapidSourceControl rapidSourceControl = null;

            switch(types)
            {
                case RapidSourceControlTypes.Tfvc:
                    rapidSourceControl = new TfvcRapidSc();
                    break;
                case RapidSourceControlTypes.Git:
                    rapidSourceControl = new GitRapidSc();
                    break;
                // Any other enum value leaves the result null, and it is returned without an
                // error, so callers must check for null.
                default:
                    break;
            }

            DebugLogger.LogEnd("RapidSourceControlUtility", "GetInstance");

            return rapidSourceControl;
        }
    }
}
