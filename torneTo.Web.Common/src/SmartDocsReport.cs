/*
 * One node of a report tree: a work item id with its revision and update ids, and its child nodes
 * in links.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [DataContract(Name = "smartDocsReport", Namespace = "")]
    [Serializable]
    public class SmartDocsReport
    {
        /// <summary>
        /// Wire names differ from property names here: WorkItemId travels as Id, and links travels
        /// as Children.
        /// </summary>
        [DataMember(Name = "Id")]
        public int WorkItemId { get; set; }

        [DataMember(Name = "RevisionId")]
        public int RevisionId { get; set; }

        [DataMember(Name = "UpdateId")]
        public int UpdateId { get; set; }

        [DataMember(Name = "Children")]
        public List<SmartDocsReport> links { get; set; }
    }

    
}
