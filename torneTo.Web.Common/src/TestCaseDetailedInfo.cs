/*
 * Holds one test case with its id, title, steps, parameter values and result records, plus the
 * revision it was read at. The revision starts at -1 rather than 0, and the other reference
 * members start null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using torneTo.Web.Common.Entities.TestCases;

namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "TestCaseDetailedInfo", Namespace = "")]
    public class TestCaseDetailedInfo
    {
        [DataMember(Name = "testCaseID")]
        public int TestCaseID { get; set; }

        [DataMember(Name = "title")]
        public String Title { get; set; }

        [DataMember(Name = "steps")]
        public List<TestCasesStep> Steps { get; set; }

        [DataMember(Name = "parameterValues")]
        public TestCaseParameterValues ParameterValues { get; set; }

        [DataMember(Name = "testCaseResults")]
        public List<TestCaseResultInfo> TestCaseResults { get; set; }

        /// <summary>
        /// -1 marks that no revision was set; any value written through RevisionID replaces it.
        /// </summary>
        private int mRevisionID = -1;
        [DataMember(Name = "revisionID")]
        public int RevisionID
        {
            get
            {
                return this.mRevisionID;
            }
            set
            {
                this.mRevisionID = value;
            }
        }
    }
}
