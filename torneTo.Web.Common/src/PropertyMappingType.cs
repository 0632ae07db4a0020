/*
 * Property mapping kinds by position; Single is the default 0.
 */
namespace torneTo.Web.Common
{
    public enum PropertyMappingType
    {
        Single,

        Multiple,

        Grouped,

        Forward,

        Backward
    }
}
