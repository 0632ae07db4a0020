/*
 * Operation kinds: Rename 0, which is the default, and Delete 1.
 */
namespace torneTo.Web.Common
{
    public enum OperationType
    {
        Rename = 0,

        Delete = 1
    }
}
