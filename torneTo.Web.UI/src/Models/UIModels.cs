using System.Collections.Generic;
using torneTo.Web.Common;

namespace torneTo.Web.UI.Models
{
    /// <summary>A command of a dashboard tile, with whether the user may run it.</summary>
    public class CommandConfigData
    {
        public string ContentType { get; set; }
        public string CommandName { get; set; }
        public bool CommandValue { get; set; }
        public bool IsCommandAllowed { get; set; }
    }

    /// <summary>The number of items a module counts for its tile; IsPending while the count is still being made.</summary>
    public class CountableComponentResult
    {
        public int Count { get; set; }
        public bool IsPending { get; set; }
    }

    /// <summary>A button of the file-management toolbar, as the page posts it.</summary>
    public class MenuToolBarButton
    {
        public string Id { get; set; }
        public string Text { get; set; }
    }

    /// <summary>The work items that a suggestion component found for a typed id or title.</summary>
    public class WorkItemSearchResultCollection : List<SearchItem>
    {
    }

    /// <summary>A node of the template designer's tree, made from a template item and its links.</summary>
    public class TemplateDesingerTreeItem : SmartDocsTemplateItem
    {
        public TemplateDesingerTreeItem(SmartDocsTemplateItem item) : base(item)
        {
        }
    }

    /// <summary>What the traceability page posts to build (and export or mail) a matrix on the server.</summary>
    public class TraceabilityOperationsModel
    {
        public string DataModelType { get; set; }
        public string ExportToExcel { get; set; }
        public string SendTraceabilityGenerationEmail { get; set; }
        public string TemplatePath { get; set; }
        public string TraceabilityMatrixQueryTypeFieldData { get; set; }
        public string RelServerPath { get; set; }
        public string FileName { get; set; }
        public string ExportToExcelFieldData { get; set; }
    }
}

namespace torneTo.Web.UI.Models
{
    /// <summary>One work item with its links, as the services send them for the all-links page.</summary>
    public class AllLinkInfoParam
    {
        public WorkItemInfo WorkItemInfo { get; set; }
        public LinkInfoCollection LinkInfoCollection { get; set; }
    }
}
