/*
 * Baseline update actions: Add is 0, the default, and Rename is 1.
 */
namespace torneTo.Web.Common
{
    public enum BaselineUpdationAction
    {
        Add = 0,
        Rename = 1,
    }
}
