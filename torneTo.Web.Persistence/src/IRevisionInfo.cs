/*
 * One revision's id, number, author and change date, with the date held as a string.
 */
namespace torneTo.Web.Persistence
{
    public interface IRevisionInfo
    {
        int Id { get; }
        int RevisionNumber { get; }
        string LastChangedBy { get; }
        string LastChangedDate { get; }
    }
}
