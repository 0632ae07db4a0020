/*
 * Merge direction between two baselines; numbering starts at 1, so 0 matches none.
 */
namespace torneTo.Web.Common
{
    public enum MergeBaselinesDirection
    {
        SourceToTarget = 1,
        TargetToSource = 2,
        BiDirectional = 3
    }
}
