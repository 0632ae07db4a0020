/*
 * Holds the outcome of a baseline copy as a serializable data contract, pairing text and flag
 * results with the created baseline, its work item details and the parameters the copy used. It
 * has no logic: whatever runs the copy fills the settable properties, and the serializer writes
 * each one under its DataMember name.
 */
using torneTo.BAL;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Services
{
    /// <summary>
    /// An empty Namespace keeps element names unqualified, so clients match on the bare Name
    /// strings alone.
    /// </summary>
    [DataContract(Name = "CopyBaselineResult", Namespace = "")]
    public class CopyBaselineResult
    {
        [DataMember(Name = "Log")]
        public string Log { get; set; }

        [DataMember(Name = "CreatedBaseline")]
        public Baseline CreatedBaseline { get; set; }

        /// <summary>
        /// The wire key is exactly the Name string given here, so changing it breaks callers that
        /// read this key.
        /// </summary>
        [DataMember(Name = "CopyResultSumary")]
         public string  CopyResultSumary { get; set; }

        [DataMember(Name = "IsBaselineNameExists")]
        public bool IsBaselineNameExists { get; set; }

        [DataMember(Name = "WorkItemInfos")]
        public List<WebApiBaselineWorkItemInfo> WorkItemInfos { get; set; }

        [DataMember(Name = "SecondaryProjectGuid")]
        public string SecondaryProjectGuid { get; set; }

        [DataMember(Name = "InvalidParentWorkItem")]
        public bool InvalidParentWorkItem { get; set; }

        /// <summary>
        /// Info of the Copy Param parameter 
        /// </summary>
        [DataMember(Name = "CopyParam")]
        public CopyParam CopyParam { get; set; }     
        
    }
}
