/*
 * Bundles the outcome of comparing two work-item sets into one object that is both [Serializable]
 * and a data contract with an empty namespace. It holds results and deleted results keyed by
 * string, the id list of each side, two counters and a flag. Every member is a settable property
 * with a fixed DataMember name.
 */
using System.Runtime.Serialization;
using torneTo.Web.Common;
using System;
using System.Collections.Generic;

namespace torneTo.BAL
{
    [Serializable]
    [DataContract(Name = "WorkItemComparisionResultForRedis", Namespace = "")]
    public class WorkItemComparisionResultForRedis
    {
        [DataMember(Name = "WorkItemComparisionResultCollection")]
        public Dictionary<string, BaselineWorkItemComparisonResult> WorkItemComparisionResultCollection { get; set; }

        [DataMember(Name = "FirstWorkItemDataIds")]
        public List<int> FirstWorkItemDataIds { get; set; }

        /// <summary>
        /// The DataMember name keeps the property's spelling. Changing it changes the serialized
        /// key, so data written earlier would no longer bind to this member.
        /// </summary>
        [DataMember(Name = "SecondtWorkItemDataIds")]
        public List<int> SecondtWorkItemDataIds { get; set; }

        [DataMember(Name = "QueryCount")]
        public int QueryCount { get; set; }

        [DataMember(Name = "GenuineAuthorizationException")]
        public Boolean GenuineAuthorizationException { get; set; }

        [DataMember(Name = "DeletedWorkItemComparisionResultCollection")]
        public Dictionary<string, BaselineWorkItemComparisonResult> DeletedWorkItemComparisionResultCollection { get; set; }

        [DataMember(Name = "ThreadCount")]
        public int ThreadCount { get; set; }
    }
}
