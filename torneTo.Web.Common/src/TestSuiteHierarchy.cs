/*
 * One suite entry tied to its plan, with a point id, a linked work item id, a title and the ids of
 * its test cases.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "TestSuiteHierarchy", Namespace = "")]
    public class TestSuiteHierarchy
    {
        /// <summary>
        /// No member points to a parent suite; an entry ties to a plan only through PlanID.
        /// </summary>
        [DataMember(Name = "SuiteID")]
        public int SuiteID { get; set; }

        [DataMember(Name = "PlanID")]
        public int PlanID { get; set; }

        [DataMember(Name = "PointID")]
        public int PointID { get; set; }

        [DataMember(Name = "LinkedWorkItemID")]
        public int LinkedWorkItemID { get; set; }

        /// <summary>
        /// Null until set.
        /// </summary>
        [DataMember(Name = "TestCaseIDs")]
        public List<int> TestCaseIDs { get; set; }

        [DataMember(Name = "Title")]
        public String Title { get; set; }
    }
}
