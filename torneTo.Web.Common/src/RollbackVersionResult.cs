/*
 * Returns a rollback outcome with a status code, the resulting content, a success flag and a
 * message.
 */
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [DataContract]
    public class RollbackVersionResult
    {
        [DataMember(Name = "waStatusCode")]
        public WAStatusCode WaStatusCode
        {
            get; set;
        }

        /// <summary>
        /// Exchanged under rollbackContent, not versionContent.
        /// </summary>
        [DataMember(Name = "rollbackContent")]
        public string? VersionContent
        {
            get; set;
        }

        [DataMember(Name = "operationstatus")]
        public bool OperationStatus
        {
            get; set;
        }

        [DataMember(Name = "message")]
        public string ? Message
        {
            get; set;
        }
    }
}
