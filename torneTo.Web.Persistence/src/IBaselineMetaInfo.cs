/*
 * A mutable baseline summary whose created date is held as a string, not a DateTime.
 */
namespace torneTo.Web.Persistence
{
    public interface IBaselineMetaInfo
    {
        string BaselineLabel { get; set; }
        int WorkItemCount { get; set; }
        string CreatedBy { get; set; }
        string CreatedDate { get; set; }
    }
}
