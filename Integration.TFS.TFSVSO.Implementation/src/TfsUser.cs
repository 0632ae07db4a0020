/*
 * Adapts an account object to ITfsUser. Both name properties return the account name, and the user
 * counts as active only when the account status is Enabled.
 */
using Microsoft.VisualStudio.Services.WebApi;
using Torrarix.TfsClients.Api;

namespace Integration.TFS.TFSVSO.Implementation
{
    class TfsUser : ITfsUser
    {
        private Microsoft.VisualStudio.Services.Account.Account mAccount;

        internal TfsUser(Microsoft.VisualStudio.Services.Account.Account account)
        {
            this.mAccount = account;
        }

        public string DisplayName
        {
            get
            {
                return this.mAccount.AccountName;
            }
        }

        public string UniqueName
        {
            get
            {
                // This is the same value as DisplayName, because no separate unique identifier is
                // read from the account.
                return this.mAccount.AccountName;
            }
        }

        public bool IsActive
        {
            get
            {
                return (this.mAccount.AccountStatus == Microsoft.VisualStudio.Services.Account.AccountStatus.Enabled);
            }
        }
    }
}
