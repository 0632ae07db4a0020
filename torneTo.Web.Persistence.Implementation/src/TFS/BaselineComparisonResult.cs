/*
 * Pairs the two compared baselines with their per-work-item comparison results.
 */
namespace torneTo.Web.Persistence.Implementation.TFS
{
    class BaselineComparisonResult : IBaselineComparisonResult
    {
        public IBaseline FirstBaseline { get; set; }
        public IBaseline SecondBaseline { get; set; }
        public IBaselineWorkItemComparisonResultCollection BaselineWorkItemComparisonResultList { get; set; }
    }
}
