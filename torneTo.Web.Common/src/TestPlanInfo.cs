/*
 * One test plan with its id, title and two lists of suite hierarchy entries.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "TestPlanInfo", Namespace = "")]
    public class TestPlanInfo
    {
        [DataMember(Name = "PlanId")]
        public int PlanId { get; set; }

       [DataMember(Name = "Title")]
        public string Title { get; set; }

        [DataMember(Name = "TestSuites")]
        public TestSuiteCollection TestSuites { get; set; }

        /// <summary>
        /// Typed as TestSuiteCollection like TestSuites, so test cases are held as suite entries.
        /// </summary>
        [DataMember(Name = "Testcases")]
        public TestSuiteCollection Testcases { get; set; }
    }
}
