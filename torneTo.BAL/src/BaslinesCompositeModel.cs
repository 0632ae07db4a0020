/*
 * Groups the inputs of a two-baseline comparison: the relative server paths, a flag for whether
 * the first baseline's target matches the second baseline's source, and each side's work-item
 * infos.
 */
namespace torneTo.BAL
{
    public class BaslinesCompositeModel
    {
        public bool IsCompareBaselineFromBaseline { get; set; }
        public string FirstBaselineTargetRelServerPath { get; set; }

        public string SecondBaselineSourceRelServerPath { get; set; }

        public bool IsFirstBaselineTargetAndSecondBaselineSourceMatched { get; set; }

        public WorkItemInfoCollection FirstWorkItemInfosCollection { get; set; }

        public WorkItemInfoCollection SecondWorkItemInfosCollection { get; set; }
    }
}
