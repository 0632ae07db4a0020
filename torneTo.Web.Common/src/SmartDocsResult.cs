/*
 * Bundles what a document request returns: the file, its section collection, a key string for
 * display properties, and a flag for a work item type change.
 */
using torneTo.Web.Common.Entities;
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [DataContract(Name = "smartDocsResult", Namespace = "")]
    [Serializable]
    public class SmartDocsResult
    {
        [DataMember(Name = "smartDocsFile")]
        public SmartDocsFile SmartDocsFile { get; set; }

        [DataMember(Name = "smartDocsSectionCollection")]
        public SmartDocsSectionCollection SmartDocsSectionCollection { get; set; }

        [DataMember(Name = "smartdocDisplayPropertiesRedisKey")]
        public string SmartdocDisplayPropertiesRedisKey { get; set; }

        [DataMember(Name = "isWiTypeChanged")]
        public bool IsWiTypeChanged { get; set; }

        /// <summary>
        /// Starts at -1 when built in code, which no real index from 0 up can equal.
        /// DataContractSerializer skips this initializer, so a payload that lacks the member gives
        /// 0.
        /// </summary>
        [DataMember(Name = "approximateIndex")]
        public int ApproximateIndex { get; set; } = -1;
        
    }
}
