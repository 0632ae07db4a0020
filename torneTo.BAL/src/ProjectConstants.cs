namespace torneTo.BAL
{
    /// <summary>Reference names of the system work item fields.</summary>
    internal static class WorkItemSystemReferenceNames
    {
        public const string Title = "System.Title";
    }

    /// <summary>Work item type names the project counts.</summary>
    internal static class WorkItemTypeConstatnts
    {
        public const string TestPoint = "Test Point";
    }

    /// <summary>Fields read from test cases and test points for the project's test summary.</summary>
    internal static class ProjectConstantData
    {
        public const string CONST_TEST_SUITE_FIELD_RESOLVEDBY = "Microsoft.VSTS.Common.ResolvedBy";
        public const string CONST_TESTPLAN_FIELD_OUTCOME = "Outcome";
    }
}
