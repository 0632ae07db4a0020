using System;
using torneTo.Web.Common;

namespace torneTo.Web.UI.Models.OAuthVSO
{
    /// <summary>
    /// The Azure DevOps OAuth tokens that users registered, kept in the VSTSAccessTokens table by email.
    /// </summary>
    public class VSOClientsTokenCache
    {
        private const string HUB_TYPE = "VSTS";

        private static TokenModel GetToken(string email)
        {
            return new StorageContext().Table(TokenModel.TABLE_NAME).GetToken(HUB_TYPE, email);
        }

        /// <summary>True when the user has registered an OAuth token.</summary>
        public bool IsRegistered(string email)
        {
            return GetToken(email) != null;
        }

        /// <summary>Success while the user's registered token has not expired.</summary>
        public OperationResult ValidateToken(string email, string tokenKey)
        {
            TokenModel token = GetToken(email);
            if (token == null || string.IsNullOrEmpty(token.accessToken))
                return new OperationResult(OperationStatusTypes.Failed) { Message = "No access token is registered for " + email + "." };
            if (token.expireOn <= DateTime.UtcNow)
                return new OperationResult(OperationStatusTypes.Failed) { Message = "The access token of " + email + " has expired." };
            return new OperationResult(OperationStatusTypes.Success);
        }

        public string GetOAuthAccessToken(string email)
        {
            return GetToken(email)?.accessToken;
        }

        /// <summary>An on-premises server whose users sign in without the login dialog.</summary>
        public bool IsTfs2018WithoutShowLoginDialog
        {
            get { return CommonUtility.HasConfigurationState(ConfigurationStateFields.Tfs) && !CommonUtility.HasConfigurationState(ConfigurationStateFields.ShowLoginDialog); }
        }
    }
}
