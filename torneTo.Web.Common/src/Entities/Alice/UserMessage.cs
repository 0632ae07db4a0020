/*
 * Data-contract request carrying a user's query with its conversation and stream ids, the current
 * user, license info, and the Temperature, Model and ApiValue settings.
 */
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.Alice
{
    /// <summary>
    /// Unlike the sibling types, this attribute sets no Name or Namespace, so the data contract
    /// defaults apply.
    /// </summary>
    [DataContract]
    public class UserMessage
    {
        [DataMember(Name = "query")]
        public string Query { get; set; }

        [DataMember(Name = "conversationId")]
        public string ConversationId { get; set; }

        [DataMember(Name = "redisStreamId")]
        public string RedisStreamId { get; set; }

        [DataMember(Name = "currentUserInfo")]
        public TfsUserInfo CurrentUserInfo { get; set; }

        [DataMember(Name = "licenseInfo")]
        public LicenseInfo LicenseInfo { get; set; }

        [DataMember(Name = "temperature")]
        public double Temperature { get; set; }

        [DataMember(Name = "model")]
        public string Model { get; set; }

        [DataMember(Name = "apiValue")]
        public string ApiValue { get; set; }
    }


}
