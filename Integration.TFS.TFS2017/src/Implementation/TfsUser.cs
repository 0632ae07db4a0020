/*
 * Adapts a Team Foundation identity to the ITfsUser interface. Each property reads the wrapped
 * identity on every access, so later changes to that object show through.
 */
namespace Integration.TFS.TFS2017.Implementation
{
    using Torrarix.TfsClients.Api;
    using Microsoft.TeamFoundation.Framework.Client;

    internal class TfsUser : ITfsUser
    {
        private TeamFoundationIdentity mTeamFoundationIdentity;

        /// <summary>
        /// Keeps the reference without a null check, so a null identity fails only on the first
        /// property read.
        /// </summary>
        internal TfsUser(TeamFoundationIdentity teamFoundationIdentity)
        {
            this.mTeamFoundationIdentity = teamFoundationIdentity;
        }

        public string DisplayName
        {
            get
            {
                return this.mTeamFoundationIdentity.DisplayName;
            }
        }

        public string UniqueName
        {
            get
            {
                return this.mTeamFoundationIdentity.UniqueName;
            }
        }

        public bool IsActive
        {
            get
            {
                return this.mTeamFoundationIdentity.IsActive;
            }
        }
    }
}
