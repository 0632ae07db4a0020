/*
 * Data-contract result object with lower-camel wire names. Success starts true and the strings
 * start empty, so a fresh instance reads as a success with no text.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.Alice
{
    [Serializable]
    [DataContract(Name = "aliceResult", Namespace = "")]
    public class AliceResult
    {
        [DataMember(Name = "success")]
        public bool Success { get; set; } = true;

        [DataMember(Name = "message")]
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// This property has no DataMember, so the data contract serializer leaves it out.
        /// </summary>
        public string ConversationId { get; set; } = string.Empty;

        [DataMember(Name = "redisStreamId")]
        public string RedisStreamId { get; set; } = string.Empty;

        [DataMember(Name = "tokenCount")]
        public int TokenCount { get; set; }

        [DataMember(Name = "tokenLimit")]
        public int TokenLimit { get; set; }
    }
}
