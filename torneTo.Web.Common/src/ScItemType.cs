/*
 * Item kind: Folder 0 (default) or File 1, unlike ExtendedItemType where Folder is 1.
 */
namespace torneTo.Web.Common
{
    public enum ScItemType
    {
        Folder = 0,

        File = 1,
    }
}
