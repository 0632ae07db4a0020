/*
 * A work item link with a read-only name and new flag, and an editable comment and lock flag.
 */
using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence
{
    public interface ILink
    {
        string Name
        {
            get;
        }

        string Comment
        {
            get;
            set;
        }

        bool IsLocked
        {
            get;
            set;
        }

        bool IsNew
        {
            get;
        }
    }
}
