/*
 * A link record giving the related id, the link type and both work items' info.
 */
namespace torneTo.Web.Persistence
{
    public interface ILinkInfo
    {
        int RelatedWorkItemId { get; }

        string LinkType { get; }

        IWorkItemInfo LinkedWorkItemInfo { get; }

        IWorkItemInfo WorkItemInfo { get; }
    }
}
