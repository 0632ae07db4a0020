/*
 * Version-control queries: item existence, changeset lookup, latest changeset ID, and proxy
 * registration.
 */
namespace Torrarix.TfsClients.Api
{
    public interface IVersionControlManager
    {
        bool IsServerItem(string serverItemPath, bool isFile);

        ISCChangeset GetChangeSet(int itemId, int changeSetNumber);

        int GetLatestChangesetId();

        void AddProxy(string url);
    }

}
