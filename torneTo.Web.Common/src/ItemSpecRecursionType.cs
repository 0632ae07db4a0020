/*
 * Recursion depth for an item spec: None 0 (default), OneLevel 1, Full 2.
 */
namespace torneTo.Web.Common
{
    public enum ItemSpecRecursionType
    {
        None = 0,

        OneLevel = 1,

        Full = 2
    }
}
