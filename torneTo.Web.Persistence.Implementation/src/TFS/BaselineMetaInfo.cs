/*
 * Summary of one baseline: label, work item count, creator, and a created date kept as unparsed
 * text.
 */
namespace torneTo.Web.Persistence.Implementation.TFS
{
    internal class BaselineMetaInfo : IBaselineMetaInfo
    {
        public string BaselineLabel { get; set; }
        public int WorkItemCount { get; set; }
        public string CreatedBy { get; set; }
        public string CreatedDate { get; set; }
    }
}
