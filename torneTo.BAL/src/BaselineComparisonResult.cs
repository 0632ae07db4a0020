/*
 * Bundles the two compared baselines with the per-item comparison results for serialization.
 * UpdateCount is not a data member; it is recomputed on each read by counting the results whose
 * status is Change, so the result list must be set before it is read.
 */
using System.Runtime.Serialization;
using torneTo.Web.Persistence;

namespace torneTo.BAL
{
    [DataContract(Name = "BaselineComparisonResult", Namespace = "")]
    public class BaselineComparisonResult
    {
        [DataMember(Name = "FirstBaseline")]
        public Baseline FirstBaseline { get; set; }

        [DataMember(Name = "SecondBaseline")]
        public Baseline SecondBaseline { get; set; }

        /// <summary>
        /// For example, three results with statuses Change, Change and one other status give an
        /// UpdateCount of 2.
        /// </summary>
        [DataMember(Name = "BaselineWorkItemComparisonResultList")]
        public BaselineWorkItemComparisonResultCollection BaselineWorkItemComparisonResultList { get; set; }

        /// <summary>
        /// Get update count
        /// </summary>
        public int UpdateCount => BaselineWorkItemComparisonResultList.FindAll(bc => bc.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Change).Count;

        /// <summary>
        /// query count
        /// </summary>
        [DataMember(Name = "queryCount")]
        public int QueryCount { get; set; }
    }
}
