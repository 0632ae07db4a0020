/*
 * Two data model kinds by position: Queries 0, WorkitemType 1.
 */
namespace torneTo.Web.Common
{
    public enum DataModelType
    {
        Queries,

        WorkitemType
    }
}
