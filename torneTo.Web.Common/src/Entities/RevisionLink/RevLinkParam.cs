namespace torneTo.Web.Common.Entities.RevisionLink
{
    using System.Collections.Generic;

    /// <summary>A link between two work items of a version package, to add to or remove from the package.</summary>
    public class RevLinkParam
    {
        public string ProjectId { get; set; }

        public string WorkspaceId { get; set; }

        public string VersionPackageId { get; set; }

        public RevWorkItemInfo FromWorkItemInfo { get; set; }

        public RevWorkItemInfo ToWorkitemInfo { get; set; }

        public string LinkType { get; set; }

        public string IterationPath { get; set; }

        public List<RevParameterValue> ParameterValues { get; set; }
    }
}
