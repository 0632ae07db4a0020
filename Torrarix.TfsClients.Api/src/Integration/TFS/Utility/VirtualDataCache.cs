/*
 * Plain data holders with no logic, carrying test plan, suite, test case, test point and last step
 * run comment data. None of the properties has an initializer, so every list starts as null and
 * FetchLastStepRunComment starts as false until a caller assigns them.
 */
using System;
using System.Collections.Generic;
using torneTo.Web.Common;

namespace Integration.TFS.Utility
{
    public class VirtualDataCache
    {
        public List<VirtualWorkItem> PlanVirtualWorkitems { get; set; }

        public torneTo.Web.Common.OperationResult TestSuites { get; set; }

        public torneTo.Web.Common.OperationResult TestSuitesWithTestClient { get; set; }

        public object TestCaseWorkItems { get; set; }

        public object TestCaseResults { get; set; }

        public List<KeyValuePair<int, int>> PlanSuiteIds { get; set; }

        public List<VirtualWorkItem> SuiteAllVirtualWorkItems { get; set; }

        public List<VirtualWorkItem> TestCaseVirtualWorkItems { get; set; }

        public List<Tuple<int, int, List<int>>> TestCaseInfos { get; set; }

        public List<int> TestCaseIds { get; set; }

        public List<TestCaseMetaInfo> TestCaseMetaInfos { get; set; }


        public List<int> AllTestCaseIds { get; set; }

        public List<TestPointMetaInfo> TestPointMetaInfos { get; set; }

        public List<LastStepRunCommentInfo> LastStepRunCommentInfos { get; set; }

        public bool FetchLastStepRunComment { get; set; }

        public List<int> ProjectTestConfigurationIds { get; set; }

        
    }

    public class TestCaseMetaInfo
    {
        public int PlanId { get; set; }

        public int SuiteId { get; set; }

        public List<int> TestCaseIds { get; set; }

        public List<TestPointMetaInfo> TestPointMetaInfos { get; set; }
    }

    /// <summary>
    /// Groups per-plan, per-suite entries with flat lists of test case ids and test point infos.
    /// These are the same three list shapes that VirtualDataCache exposes as TestCaseMetaInfos,
    /// AllTestCaseIds and TestPointMetaInfos.
    /// </summary>
    public class TestCaseMetaInformation
    {
        public List<TestCaseMetaInfo> MetaInfos { get; set; }
        public List<int> AllTestCaseIds { get; set; }
        public List<TestPointMetaInfo> TestPointMetaInfos { get; set; }
    }

    /// <summary>
    /// Ties one test case in one plan to a list of point ids.
    /// </summary>
    public class TestPointMetaInfo
    {
        public int PlanId { get; set; }
        public int TestCaseId { get; set; }
        public List<int> PointIds { get; set; }
    }

    /// <summary>
    /// All four values are held as strings, unlike the int ids used in the other classes here.
    /// </summary>
    public class LastStepRunCommentInfo
    {
        public string SuiteId { get; set; }

        public string PointId { get; set; }

        public string TestCaseId { get; set; }

        public string LastComment { get; set; }
    }

}
