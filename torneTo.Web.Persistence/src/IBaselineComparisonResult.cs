/*
 * Pairs the two compared baselines with the per-work-item comparison results between them.
 */
namespace torneTo.Web.Persistence
{
    public interface IBaselineComparisonResult
    {
        IBaseline FirstBaseline { get; }
        IBaseline SecondBaseline { get; }
        IBaselineWorkItemComparisonResultCollection BaselineWorkItemComparisonResultList { get; }
    }
}
