/*
 * Error payload written into fault bodies under lowercase data-contract names. HttpStatusCode is
 * internal and has no DataMember, so it sets the response code without appearing in the body.
 */
namespace torneTo.Web.Common
{
    using System;
    using System.Runtime.Serialization;
    using System.Net;

    [Serializable]
    [DataContract(Name = "exceptiondetails", Namespace = "")]
    public class ExceptionDetails
    {
        private int mStatus;
        internal HttpStatusCode HttpStatusCode { get; set; }

        [DataMember(Name = "status")]
        public int Status
        {
            get
            {
                return mStatus;
            }
            set
            {
                mStatus = value;
            }
        }

        [DataMember(Name = "details")]
        public String Details { get; set; }

        [DataMember(Name = "StatusDescription")]
        public string StatusDescription
        {
            get
            {
                // Computed from Status on every read; the empty setter discards incoming values,
                // so deserializing cannot change it.
                return WAStatusCodeExternsion.StatusDescription((WAStatusCode)Status);
            }
            set { }
        }
    }
}
