using System.Collections.Generic;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// A SmartDocs document requested through the external REST API: its name, folder and
    /// template, whether a root work item is created for it, and the work items it holds.
    /// </summary>
    public class DocumentDetailsRestApi
    {
        public string DocName { get; set; }

        public string Folder { get; set; }

        public string TemplateName { get; set; }

        public bool AutoRootCreation { get; set; }

        public bool IsTemplateRuleEnable { get; set; }

        public List<WorkItemRestApi> WorkItemDetails { get; set; }
    }

    /// <summary>
    /// One work item of a REST-created document: an existing one (Id) or a new one (IsNew, Type,
    /// Title), the link type to its parent and the work items under it.
    /// </summary>
    public class WorkItemRestApi
    {
        public int Id { get; set; }

        public int ParentId { get; set; }

        public string Type { get; set; }

        public string Title { get; set; }

        public bool IsNew { get; set; }

        public string LinkType { get; set; }

        public List<WorkItemRestApi> Links { get; set; }
    }
}
