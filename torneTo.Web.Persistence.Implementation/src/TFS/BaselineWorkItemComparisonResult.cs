/*
 * Holds the outcome of comparing one work item across two baselines. It keeps the first side's id
 * and type, the titles, revision numbers and revision ids of both sides, an overall status, result
 * collections for fields, attachments and links, a basics result and an IsOpposite flag. It is a
 * settable property bag with no logic.
 */
namespace torneTo.Web.Persistence.Implementation.TFS
{
    internal class BaselineWorkItemComparisonResult : IBaselineWorkItemComparisonResult
    {
        public int FirstWorkItemId { get; set; }

        public int FirstRevisionNumber { get; set; } 

        public string FirstRevisionId { get; set; }  

        public string FirstWorkItemType { get; set; }
 
        public string FirstWorkItemTitle { get; set; }
        
        public string SecondWorkItemTitle { get; set; }

        public int SecondRevisionNumber { get; set; } 

        public string SecondRevisionId { get; set; }

        public WorkItemComparisonResultEnum BaselineWorkItemComparisonStatus { get; set; }

        public IFieldComparisonResultCollection FieldComparisonResultList { get; set; }

        public IAttachmentComparisonResultCollection AttachmentComparisonResultList { get; set; }

        public ILinkComparisonResultCollection LinkComparisonResultList { get; set; }

        public IWorkItemBasicsComparisonResult BasicComparisonResult { get; set; }

        public bool IsOpposite { get; set; }
    }

}
