/*
 * Table entity holding one user's OAuth access and refresh tokens, keyed by hub type and
 * normalized email. The JSON names let it be filled straight from an OAuth token response, while
 * the data-contract names shape its own serialization.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.WindowsAzure.Storage.Table;
using Newtonsoft.Json;

namespace torneTo.Web.UI.Models.OAuthVSO
{
    [DataContract(Name = "TokenModel")]
    public class TokenModel : TableEntity
    {
        public const string TABLE_NAME = "VSTSAccessTokens";

        public TokenModel()
        {
            Timestamp = DateTime.UtcNow;
        }

        public TokenModel(string hubType, string email)
        {
            PartitionKey = hubType;
            RowKey = email.ToLower().Trim();
            Timestamp = DateTime.UtcNow;
        }

        [JsonProperty(PropertyName = "access_token")]
        [DataMember(Name = "accessToken")]
        public string accessToken { get; set; }

        [JsonProperty(PropertyName = "token_type")]
        [DataMember(Name = "tokenType")]
        public string tokenType { get; set; }

        [JsonProperty(PropertyName = "expires_in")]
        [DataMember(Name = "expiresIn")]
        public string expiresIn { get; set; }

        [JsonProperty(PropertyName = "refresh_token")]
        [DataMember(Name = "refreshToken")]
        public string refreshToken { get; set; }

        [JsonProperty(PropertyName = "expire_on")]
        [DataMember(Name = "expireOn")]
        public DateTime expireOn { get; set; }
    }
}
