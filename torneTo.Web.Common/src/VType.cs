namespace torneTo.Web.Common
{
    /// <summary>
    /// Kinds of virtual work items (test plans, suites, cases, runs, results, points, steps) and of
    /// the nodes of the test-management tree. Short names that callers use for the same kind share
    /// its value.
    /// </summary>
    public enum VType
    {
        VirtualEntity = 0,
        Project,
        TFolder,
        SFolder,
        PContainer,
        TPlan,
        TSuite,
        SSuite,
        TCase,
        CStep,
        AStep,
        TestPlan,
        Plan = TestPlan,
        VTestPlan,
        TestPlanCategory,
        TestSuite,
        Suite = TestSuite,
        VTestSuite,
        TestCase,
        TestRun,
        Run = TestRun,
        TestResults,
        Result,
        TestStepRun,
        TestPoints,
        TestPoint = TestPoints,
        Point = TestPoints,
        Attachment,
        LastStepRunComment,
        Bug,
        Issue,
        Issues = Issue,
        Requirement,
        RequirementCategory,
        UserStory,
        VPbi,
        Replace
    }
}
