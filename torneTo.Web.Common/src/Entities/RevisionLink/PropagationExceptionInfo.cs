namespace torneTo.Web.Common.Entities.RevisionLink
{
    using System;

    /// <summary>Where in a version package a propagated change differs from its source, e.g. a link to insert there.</summary>
    [Serializable]
    public class PropagationExceptionInfo
    {
        public const string EXCEPTION_TYPE_INSERT_LINK = "InsertLink";

        public string ProjectId { get; set; }

        public string WorkspaceId { get; set; }

        public string VersionPackageId { get; set; }

        public RevWorkItemInfo FromWorkItem { get; set; }

        public string ExceptionType { get; set; }

        public int RevisionNo { get; set; }

        public PropagationExceptionLinkInfo LinkInfo { get; set; }
    }
}
