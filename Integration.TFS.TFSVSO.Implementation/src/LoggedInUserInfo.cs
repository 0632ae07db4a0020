/*
 * Describes the signed-in Azure DevOps user for ILoggedInUserInfo. The constructor does all the
 * work: it connects to the server, reads the authenticated identity and its mail property, and
 * derives a domain-style login name from the email. After construction the getters only return
 * stored values or constants. If any step throws, the error is logged and fields not yet set keep
 * their defaults of empty strings and Guid.Empty.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.Identity;
using Microsoft.VisualStudio.Services.Identity.Client;
using Microsoft.VisualStudio.Services.WebApi;
using System;
using System.Linq;
namespace Integration.TFS.TFSVSO.Implementation
{
    internal class LoggedInUserInfo : ILoggedInUserInfo
    {
        private string mDisplayName = string.Empty;
        private string mEmailAddress = string.Empty;
        private string mLoggedInUser = string.Empty;
        private Guid mProfileId = Guid.Empty;
        internal LoggedInUserInfo(Uri baseUri, VssCredentials vssCredentials)
        {
            try
            {
                // The URI is reduced to the server and collection part before the connection is
                // created.
                baseUri = TFSUtility.GetServerUriWithCollectionOnly(baseUri);
                var vssConnection = new VssConnection(baseUri, vssCredentials);

                IdentityHttpClient identityHttpClient = vssConnection.GetClient<IdentityHttpClient>();
                // Single() throws unless exactly one identity comes back; the catch below absorbs
                // that, leaving the email and profile id at their defaults.
                var userIdentity = identityHttpClient.ReadIdentitiesAsync(new IdentityDescriptor[] { vssConnection.AuthenticatedIdentity.Descriptor }).Result.Single();

                mDisplayName = vssConnection.AuthenticatedIdentity.DisplayName;
                // Falls back to an empty string when the identity has no "Mail" property, which
                // then makes mLoggedInUser take the display name.
                mEmailAddress = userIdentity.GetProperty<string>("Mail", string.Empty);
                mProfileId = vssConnection.AuthenticatedIdentity.Id;

                // Turns "name@domain" into "domain\name"; with more than one '@' only the first
                // two parts are used, and an empty email splits into one part.
                string[] emailSplitted = mEmailAddress.Split('@');
                if (emailSplitted.Length > 1)
                {
                    mLoggedInUser = string.Format("{0}\\{1}", emailSplitted[1], emailSplitted[0]);
                }
                else
                {
                    mLoggedInUser = mDisplayName;
                }
            }
            catch (Exception ex)
            {
                // The constructor never throws; callers get an object with partially filled or
                // default values instead.
                Helper.Log(LogLevel.Error, ex);
            }
        }

        #region ILoggedInUserInfo Members

        public int UniqueUserId {
            get {
                // A fixed -1 for every user; no numeric id is read from the server.
                return -1;
            }
        }

        public string DisplayName {
            get {
                return mDisplayName;
            }
        }

        public string DomainName {
            get {
                // A fixed domain label, the same for every user.
                return "Windows Live ID";
            }
        }

        public string EmailAddress {
            get {
                return mEmailAddress;
            }
        }

        public string AccountName {
            get {
                // The account name is the same value as the email address.
                return mEmailAddress;
            }
        }

        public Guid TeamFoundationId {
            get {
                // This is the authenticated identity's Id, not a separate profile lookup.
                return mProfileId;
            }
        }

        public string LoggedInUser {
            get {
                return mLoggedInUser;
            }
        }

        #endregion
    }
}
