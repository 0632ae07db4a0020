/*
 * Bundles a row collection and a column collection of traceability work items with a list of test
 * results. The property names are lowercase and match their serialized names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [Serializable()]
    [DataContract(Name = "TraceabilityGridDataSource ", Namespace = "")]
    public class TraceabilityGridDataSource
    {
        [DataMember(Name = "rowDataSource")]
        public TraceabilityWIModelCollection rowDataSource { get; set; }

        [DataMember(Name = "columnDataSource")]
        public TraceabilityWIModelCollection columnDataSource { get; set; }

        [DataMember(Name = "testResults")]
        public List<TraceabilityTestResult> testResults { get; set; }
    }
}
