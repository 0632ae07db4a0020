using Torrarix.TfsClients.Api;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using System;

namespace Integration.TFS.TFS2017.Implementation
{
    /// <summary>
    /// Exposes one identity; EmailAddress reads the server again, while the other properties read
    /// the stored identity.
    /// </summary>
    class LoggedInUserInfo : ILoggedInUserInfo
    {
        TeamFoundationIdentity identity;
        IIdentityManagementService idMana;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="identity">Identity</param>
        /// <param name="idMana">Identity Management Service</param>
        internal LoggedInUserInfo(TeamFoundationIdentity identity, IIdentityManagementService idMana)
        {
            this.identity = identity;
            this.idMana = idMana;
        }

        #region IUserInfo Members
        /// <summary>
        /// Gets the TFS Unique user ID for the given user
        /// </summary>
        public int UniqueUserId
        {
            get { return identity.UniqueUserId; }
        }

        /// <summary>
        /// Gets the Display Name for the given user.
        /// </summary>
        public string DisplayName
        {
            get { return identity.DisplayName; }
        }

        /// <summary>
        /// Gets the Domain Name of the given user
        /// </summary>
        public string DomainName
        {
            // GetProperty with ToString throws NullReferenceException when the Domain property has
            // no value.
            get { return identity.GetProperty("Domain").ToString(); }
        }

        /// <summary>
        /// Gets the Email Address of the Given user as stored in the TFS Server.
        /// This can work for groups.
        /// Falls back to Mail when ConfirmedNotificationAddress is not set.
        /// </summary>
        public string EmailAddress
        {
            get
            {
                string retMail = string.Empty;

                // Reads the identity again with extended properties because
                // ConfirmedNotificationAddress is one of them.
                TeamFoundationIdentity m_tfIdentity = idMana.ReadIdentity(IdentitySearchFactor.AccountName, identity.UniqueName, MembershipQuery.None, ReadIdentityOptions.ExtendedProperties);
                // When the lookup returns null, an empty string is returned.
                if (m_tfIdentity != null)
                {
                    Object oMail;
                    bool isSuccess = m_tfIdentity.TryGetProperty("ConfirmedNotificationAddress", out oMail);
                    if (isSuccess)
                    {
                        // A non-string value or an empty string falls back to Mail below.
                        retMail = oMail as String;
                        if (string.IsNullOrEmpty(retMail))
                        {
                            // Mail is read from the stored identity, not from the extended read.
                            retMail = identity.GetProperty("Mail").ToString();
                        }
                    }
                    else
                    {
                        retMail = identity.GetProperty("Mail").ToString();
                    }
                }

                return retMail;
            }
        }

        /// <summary>
        /// Gets the Account Name of the Given user
        /// This can work for groups
        /// </summary>
        public string AccountName
        {
            get { return identity.UniqueName; }
        }

        /// <summary>
        /// Gets the TFS ID for the given user
        /// </summary>
        public Guid TeamFoundationId
        {
            get { return identity.TeamFoundationId; }
        }

        /// <summary>
        /// Gets the loggedIn user and console user as per TFS TFS 
        /// </summary>
        public string LoggedInUser
        {
            // Missing attributes become empty strings, so the result is at least a single
            // backslash.
            get { return identity.GetAttribute("Domain", String.Empty) + "\\" + identity.GetAttribute("Account", String.Empty); }
        }
        #endregion
    }
}
