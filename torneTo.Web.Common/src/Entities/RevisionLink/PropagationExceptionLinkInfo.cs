namespace torneTo.Web.Common.Entities.RevisionLink
{
    using System;

    /// <summary>The link of a propagation exception: the work item it pointed to and the one replacing it.</summary>
    [Serializable]
    public class PropagationExceptionLinkInfo
    {
        public PropagationExceptionWorkItemInfo ToWorkItem { get; set; }

        public PropagationExceptionWorkItemInfo ReplacementToWorkItem { get; set; }

        public string LinkType { get; set; }

        public string IterationPath { get; set; }
    }
}
