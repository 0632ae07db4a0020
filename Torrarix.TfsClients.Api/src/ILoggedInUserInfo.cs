using System;

namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Represents the information about the user logged in to TFS.
    /// </summary>
    public interface ILoggedInUserInfo
    {
        /// <summary>
        /// Gets the userid of the logged in user.
        /// </summary>
        int UniqueUserId { get; }

        /// <summary>
        /// Gets the display name of the logged in user.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets the domain name of the logged in user.
        /// </summary>
        string DomainName { get; }
        /// <summary>
        /// Gets the email address of the logged in user.
        /// </summary>
        string EmailAddress { get; }

        /// <summary>
        /// Gets the account name of the logged in user.
        /// </summary>
        string AccountName { get; }


        /// <summary>
        /// Gets the team foundation id of the logged in user.
        /// </summary>
        Guid TeamFoundationId { get; }

        /// <summary>
        /// Gets domain user of the logged in user.
        /// </summary>
        string LoggedInUser { get; }



    }
}
