using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// This class is used for the review response data
    /// </summary>
    [Serializable]
    [DataContract(Name = "ReviewResponseData ", Namespace = "")]
    public class ReviewResponseData
    {
        /// <summary>
        /// ResponderIsApprover
        /// </summary>
        [DataMember(Name = "responderIsApprover")]
        public bool ResponderIsApprover { get; set; }

        /// <summary>
        /// ReAuthenticationRequired
        /// </summary>
        [DataMember(Name = "reAuthenticationRequired")]
        public bool ReAuthenticationRequired { get; set; }

        /// <summary>
        /// ResponseTime
        /// </summary>
        [DataMember(Name = "responseTime")]
        public string ResponseTime { get; set; }

        /// <summary>
        /// Gets or sets the review custom state which is responded by responder
        /// </summary>
        /// <date>
        /// 26-6-15
        /// </date>
        [BsonIgnore]
        [DataMember(Name = "responseCustomState")]
        public string ResponseCustomState { get; set; }


        /// <summary>
        /// Gets or sets the review custom state info of responder
        /// </summary>
        /// <date>
        /// 09-05-23
        /// </date>
        [DataMember(Name = "responseCustomStateInfo")]
        public ResponseCustomStateInfo ResponseCustomStateInfos { get; set; }


        /// <summary>
        /// Gets or sets the review response comment
        /// </summary>
        /// <date>
        /// 15-7-14
        /// </date>
        [DataMember(Name = "comments")]
        public List<ReviewResponseItem> Comments { get; set; }
    }

    /// <summary>
    /// This class has no [DataContract] attribute. DataContractSerializer therefore handles it as a
    /// plain type: every public read/write property is written under its own property name, and the
    /// DataMember names below are not applied.
    /// </summary>
    public class ResponseCustomStateInfo
    { 

        /// <summary>
        /// Gets or sets the review custom state which is responded by responder
        /// </summary>
        /// <date>
        /// 26-6-15
        /// </date>
        [DataMember(Name = "responseCustomState")]
        public string ResponseCustomState { get; set; }

        /// <summary>
        /// Gets or sets the custom state updated datetime about the review responder
        /// </summary>
        /// <date>
        /// 09-05-23
        /// </date>
        [DataMember(Name = "responseCSDatetime")]
        public string ResponseCustomStateDatetime { get; set; }

        /// <summary>
        /// Gets or sets the review responder info
        /// </summary>
        /// <date>
        /// 09-05-23
        /// </date>
        [DataMember(Name = "responseCsUserInfo")]
        public TfsUserInfo ResponseCustomStateUserInfo { get; set; }
    }
}
