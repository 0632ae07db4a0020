namespace torneTo.Web.Common.Entities.RevisionLink
{
    using System.Collections.Generic;

    /// <summary>The shared steps a test case of a version package uses, to record on or remove from it.</summary>
    public class RevSharedStepParam
    {
        public string ProjectId { get; set; }

        public string WorkspaceId { get; set; }

        public string VersionPackageId { get; set; }

        public RevWorkItemInfo TestCaseInfo { get; set; }

        public List<RevSharedStepsInfo> SharedStepInfoList { get; set; }
    }
}
