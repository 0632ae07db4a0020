/*
 * Reports the result of a document operation as lists of succeeded and failed files, an error flag
 * with a code and message, and a license-expiry flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [DataContract(Name = "DocumentManagementResponse")]
    [Serializable]
    public class DocumentManagementResponse
    {
        [DataMember(Name = "SuccessFiles")]
        public List<DMSFile> successFiles
        {
            get; set;
        }

        /// <summary>
        /// Failed entries are typed object, unlike successFiles, which holds DMSFile, so their
        /// shape is not fixed here.
        /// </summary>
        [DataMember(Name = "FailedFiles")]
        public List<object> failedFiles
        {
            get; set;
        }
        [DataMember(Name = "IsError")]
        public bool isError
        {
            get; set;
        }
        
        [DataMember(Name = "Code")]
        public string? code
        {
            get; set;
        }
        [DataMember(Name = "Message")]
        public string? message
        {
            get; set;
        }

        [DataMember(Name = "isLicenseExpired")]
        public bool isLicenseExpired {
            get;set;
        }
    }
}
