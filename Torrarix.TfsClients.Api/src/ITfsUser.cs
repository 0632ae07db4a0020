/*
 * Read-only view of one server user: two names and an active flag.
 */
namespace Torrarix.TfsClients.Api
{ 
    public interface ITfsUser
    {
        string DisplayName { get; }
        string UniqueName { get; }
        bool IsActive { get; }
    }

}
