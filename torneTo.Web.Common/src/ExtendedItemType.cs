/*
 * Item kind filter: Any 0 is the default, Folder 1, File 2.
 */
namespace torneTo.Web.Common
{
    public enum ExtendedItemType
    {
        Any = 0,

        Folder = 1,

        File = 2,
    }
}
