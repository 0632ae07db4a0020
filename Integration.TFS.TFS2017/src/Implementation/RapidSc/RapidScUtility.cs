/*
 * Turns a NetworkCredential into VssCredentials: with no user name, it uses basic authentication
 * carrying only the password; otherwise it uses the whole credential as a Windows credential.
 */
using torneTo.Web.Common;
using Microsoft.VisualStudio.Services.Common;
using System.Net;

namespace Integration.TFS.TFS2017.Implementation.RapidSc
{
    static class RapidScUtility
    {
        public static VssCredentials GetVssCredentials(NetworkCredential credential)
        {
            DebugLogger.LogStart("RapidScUtility", "GetVssCredentials");

            VssCredentials credentials = null;

            // Example: a credential with user name "" and password p gives basic auth with an
            // empty user and password p; a null credential throws here.
            if (string.IsNullOrEmpty(credential.UserName))
            {
                credentials = new VssCredentials(new VssBasicCredential(string.Empty, credential.Password));
            }
            else
            {
                credentials = new VssCredentials(new WindowsCredential(credential));
            }

            DebugLogger.LogEnd("RapidScUtility", "GetVssCredentials");

            return credentials;
        }

    }
}
