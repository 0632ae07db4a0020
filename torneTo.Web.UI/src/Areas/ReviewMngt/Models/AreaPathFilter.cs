using torneTo.Web.Common;
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Areas.ReviewMngt.Models
{
    /// <summary>
    /// Class holds the details of the area path filter to be submitted.
    /// </summary>
    [Serializable]
    [DataContract(Name = "areaPathFilter ", Namespace = "")]
    public class AreaPathFilter
    {
        /// <summary>
        /// Holds the value indicating logical operator.
        /// </summary>
        [DataMember(Name = "areaPathOperator")]
        public string AreaPathOperator { get; set; }

        /// <summary>
        /// Holds the value indicating area path to be filtered.
        /// </summary>
        [DataMember(Name = "areaPath")]
        public string AreaPath { get; set; }

        /// <summary>
        /// Holds the value indicating all review check box status.
        /// </summary>
        [DataMember(Name = "allReviewCheckBoxStatus")]
        public bool AllReviewCheckBoxStatus { get; set; }
    }
}
