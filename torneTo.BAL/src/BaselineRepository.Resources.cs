using System.Collections.Generic;

namespace torneTo.BAL
{
    public partial class BaselineRepository
    {
        /// <summary>
        /// The ids of the reviews bound to the baselines at the given server paths (comma-separated), as a
        /// comma-separated list: read before the baselines are deleted, so that their reviews can be unbound after.
        /// </summary>
        public string GetReviewIdsBindedWithBaselines(string baselinePaths)
        {
            List<string> reviewIds = new List<string>();
            foreach (string path in baselinePaths.Split(','))
            {
                Baseline baseline = GetBaseline(path.Trim());
                if (baseline != null && baseline.BindWithReview && !reviewIds.Contains(baseline.ReviewId.ToString()))
                {
                    reviewIds.Add(baseline.ReviewId.ToString());
                }
            }
            return string.Join(",", reviewIds);
        }
    }
}
