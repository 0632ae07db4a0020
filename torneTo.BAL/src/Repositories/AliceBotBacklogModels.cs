using System.Collections.Generic;
using torneTo.Web.Common;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// One backlog line the bot proposes: the work item type it maps to (WiTypeMap) or the
    /// property of its parent it fills (PropertyMap), its text (MergedString, WiTitle), whether it
    /// is published and the work item ids once created.
    /// </summary>
    public class AliceBotBacklogWorkItem
    {
        public string WiId { get; set; }

        public string ParentWorkItemId { get; set; }

        public string WiTypeMap { get; set; }

        public string PropertyMap { get; set; }

        public string WiTitle { get; set; }

        public string MergedString { get; set; }

        public bool IsTitle { get; set; }

        public bool IsPublish { get; set; }

        /// <summary>Whether the text is appended to the mapped property instead of replacing it.</summary>
        public bool Concat { get; set; }

        public List<AliceBotBacklogWorkItem> Children { get; set; }
    }

    public class AliceBotBacklogWorkItemCollection : List<AliceBotBacklogWorkItem>
    {
    }

    /// <summary>
    /// What publishing a backlog returns: the outcome and the items with their work item ids.
    /// </summary>
    public class PublishedBackLogWorkItemResult
    {
        public WAStatusCode PublishBacklogWorkItemMessage { get; set; }

        public AliceBotBacklogWorkItemCollection AliceBotBacklogWorkItemCollection { get; set; }
    }

    /// <summary>
    /// A bot template file: its configuration of questions and responses.
    /// </summary>
    public class AliceBotTemplate
    {
        public AliceBotTemplateConfiguration Configuration { get; set; }
    }
}
