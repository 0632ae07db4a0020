/*
 * What a baseline is compared against; None is -1, so default 0 is Current.
 */
namespace torneTo.Web.Common
{
    public enum CompareBaselineTypes
    {
        None = -1,

        Current = 0,

        Baseline = 1,

        Query = 2,

        Full = 3
    }
}
