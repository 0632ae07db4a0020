/*
 * Comparison of one work item across two baselines. It carries ids, types, titles and revisions,
 * an overall status, separate result lists for fields, attachments and links, a basic summary, and
 * an IsOpposite flag. Only the first side carries an id and a type.
 */
namespace torneTo.Web.Persistence
{
    public interface IBaselineWorkItemComparisonResult
    {
        int FirstWorkItemId { get; }
        int FirstRevisionNumber { get; }
        string FirstWorkItemType { get; }
        string FirstWorkItemTitle { get; }
        string SecondWorkItemTitle { get; }
        int SecondRevisionNumber { get; }
        WorkItemComparisonResultEnum BaselineWorkItemComparisonStatus { get; }
        IFieldComparisonResultCollection FieldComparisonResultList { get; }
        IAttachmentComparisonResultCollection AttachmentComparisonResultList { get; }
        ILinkComparisonResultCollection LinkComparisonResultList { get; }
        IWorkItemBasicsComparisonResult BasicComparisonResult { get; }
        bool IsOpposite { get; }
    }

}
