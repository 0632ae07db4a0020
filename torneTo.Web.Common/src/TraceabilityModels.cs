/*
 * Data contracts for a traceability grid: work items with their links and child items, and
 * test-case results for each linked work item. Every contract names its members explicitly and
 * uses an empty namespace, so the wire names come from the attributes, not the property names.
 * TestCaseResultInfo is the fuller result; TraceabilityTestResultInfo copies its shared fields
 * through a constructor, dropping IsFinished and LinkedWorkItemId, while TraceabilityTestResult
 * holds the linked id one level up. The collection classes let lists serialize under their own
 * contract names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>A work item of the traceability grid, with its links and (for trees) its children.</summary>
    [Serializable]
    [DataContract(Name = "TraceabilityWIModel", Namespace = "")]
    public class TraceabilityWIModel
    {
        [DataMember(Name = "id")]
        public int id { get; set; }
        /// <summary>
        /// id and uid are separate ints; nothing here sets or relates them.
        /// </summary>
        [DataMember(Name = "uid")]
        public int uid { get; set; }
        /// <summary>
        /// level is carried as given; nothing here derives it from how deeply the item sits in
        /// childrens.
        /// </summary>
        [DataMember(Name = "level")]
        public int level { get; set; }
        [DataMember(Name = "title")]
        public string title { get; set; }
        [DataMember(Name = "priority")]
        public string priority { get; set; }
        [DataMember(Name = "state")]
        public string state { get; set; }
        [DataMember(Name = "assignedTo")]
        public string assignedTo { get; set; }
        [DataMember(Name = "wiType")]
        public string wiType { get; set; }
        [DataMember(Name = "linkRefName")]
        public string linkRefName { get; set; }
        [DataMember(Name = "linkType")]
        public string linkType { get; set; }
        /// <summary>
        /// linkCount is set separately from links, so it matches links.Count only if the code
        /// filling the model keeps them equal.
        /// </summary>
        [DataMember(Name = "linkCount")]
        public int linkCount { get; set; }
        [DataMember(Name = "areaPath")]
        public string areaPath { get; set; }
        [DataMember(Name = "iteration")]
        public string iteration { get; set; }
        [DataMember(Name = "links")]
        public TraceabilityWILinkCollection links { get; set; }
        /// <summary>
        /// The wire name stays "childrens" whatever the property is called; each child can hold its
        /// own childrens, so the tree is as deep as the data.
        /// </summary>
        [DataMember(Name = "childrens")]
        public TraceabilityWIModelCollection childrens { get; set; }
        /// <summary>
        /// Each custom field is an unnamed pair of strings in Item1 and Item2.
        /// </summary>
        [DataMember(Name = "customFields")]
        public List<Tuple<string, string>> customFields { get; set; }
    }

    /// <summary>
    /// Gives the list its own contract name so it serializes as repeated TraceabilityWIModel
    /// entries.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "TraceabilityWIModelCollection", Namespace = "")]
    public class TraceabilityWIModelCollection : List<TraceabilityWIModel>
    {
    }

    /// <summary>A link of a traceability work item to another work item.</summary>
    [Serializable]
    [DataContract(Name = "TraceabilityWILink", Namespace = "")]
    public class TraceabilityWILink
    {
        [DataMember(Name = "id")]
        public int id { get; set; }
        [DataMember(Name = "linkTitle")]
        public string linkTitle { get; set; }
        [DataMember(Name = "linkType")]
        public string linkType { get; set; }
    }

    /// <summary>
    /// Gives the link list its own contract name so it serializes as repeated TraceabilityWILink
    /// entries.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "TraceabilityWILinkCollection", Namespace = "")]
    public class TraceabilityWILinkCollection : List<TraceabilityWILink>
    {
    }

    /// <summary>The results of one test case for one linked work item, as the grid shows them.</summary>
    [Serializable]
    [DataContract(Name = "TraceabilityTestResult", Namespace = "")]
    public class TraceabilityTestResult
    {
        /// <summary>
        /// Test case and linked work item together pick out which results this entry groups.
        /// </summary>
        [DataMember(Name = "testCaseID")]
        public int TestCaseID { get; set; }
        [DataMember(Name = "linkedWorkItemId")]
        public int LinkedWorkItemId { get; set; }
        [DataMember(Name = "testResults")]
        public List<TraceabilityTestResultInfo> TestResults { get; set; }
    }

    /// <summary>One test result of a test case as the traceability grid sends it.</summary>
    [Serializable]
    [DataContract(Name = "TraceabilityTestResultInfo", Namespace = "")]
    public class TraceabilityTestResultInfo
    {
        /// <summary>
        /// Leaves every member at its default: ints 0, strings null.
        /// </summary>
        public TraceabilityTestResultInfo()
        {
        }

        /// <summary>
        /// Copies the ten members both classes share; reading result.TestPlanId first means a null
        /// result throws. For example, a result with TestRunId 5 and Outcome "Passed" gives an info
        /// with TestRunId 5 and Outcome "Passed", and its IsFinished is lost.
        /// </summary>
        public TraceabilityTestResultInfo(TestCaseResultInfo result)
        {
            TestPlanId = result.TestPlanId;
            TestSuiteId = result.TestSuiteId;
            TestPointId = result.TestPointId;
            TestRunId = result.TestRunId;
            TestResultId = result.TestResultId;
            ConfigurationId = result.ConfigurationId;
            ConfigurationName = result.ConfigurationName;
            // Outcome and State are copied as-is, with no mapping of their text.
            Outcome = result.Outcome;
            State = result.State;
            BuildNumber = result.BuildNumber;
        }

        [DataMember(Name = "testPlanId")]
        public int TestPlanId { get; set; }
        [DataMember(Name = "testSuiteId")]
        public int TestSuiteId { get; set; }
        [DataMember(Name = "testPointId")]
        public int TestPointId { get; set; }
        [DataMember(Name = "testRunId")]
        public int TestRunId { get; set; }
        [DataMember(Name = "testResultId")]
        public int TestResultId { get; set; }
        [DataMember(Name = "configurationId")]
        public int ConfigurationId { get; set; }
        [DataMember(Name = "configurationName")]
        public string ConfigurationName { get; set; }
        [DataMember(Name = "outcome")]
        public string Outcome { get; set; }
        [DataMember(Name = "state")]
        public string State { get; set; }
        [DataMember(Name = "buildNumber")]
        public string BuildNumber { get; set; }
    }

    /// <summary>A result of a test case in a test point (plan, suite, configuration, run).</summary>
    [Serializable]
    [DataContract(Name = "TestCaseResultInfo", Namespace = "")]
    public class TestCaseResultInfo
    {
        [DataMember(Name = "testPlanId")]
        public int TestPlanId { get; set; }
        [DataMember(Name = "testSuiteId")]
        public int TestSuiteId { get; set; }
        [DataMember(Name = "testPointId")]
        public int TestPointId { get; set; }
        [DataMember(Name = "testRunId")]
        public int TestRunId { get; set; }
        [DataMember(Name = "testResultId")]
        public int TestResultId { get; set; }
        [DataMember(Name = "configurationId")]
        public int ConfigurationId { get; set; }
        [DataMember(Name = "configurationName")]
        public string ConfigurationName { get; set; }
        [DataMember(Name = "outcome")]
        public string Outcome { get; set; }
        [DataMember(Name = "state")]
        public string State { get; set; }
        [DataMember(Name = "buildNumber")]
        public string BuildNumber { get; set; }
        /// <summary>
        /// IsFinished exists only on this class; turning it into a TraceabilityTestResultInfo drops
        /// it.
        /// </summary>
        [DataMember(Name = "isFinished")]
        public bool IsFinished { get; set; }
        /// <summary>
        /// Also not copied by the TraceabilityTestResultInfo constructor; TraceabilityTestResult
        /// keeps the linked id for its whole list of results instead.
        /// </summary>
        [DataMember(Name = "linkedWorkItemId")]
        public int LinkedWorkItemId { get; set; }
    }
}
