/*
 * When a macro state update happens: None 0, on one item, or on all items.
 */
namespace torneTo.Web.Common
{
    public enum MacroStateUpdationTime
    {
        None = 0,

        OnSingleItem = 1,

        OnAllItems = 2,

    }
}
