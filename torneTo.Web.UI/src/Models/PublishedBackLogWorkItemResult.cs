using torneTo.Web.Common;

namespace torneTo.Web.UI.Models
{
    /// <summary>The AliceBot service's answer to publishing a backlog: its outcome.</summary>
    public class PublishedBackLogWorkItemResult
    {
        public WAStatusCode PublishBacklogWorkItemMessage { get; set; }
    }
}
