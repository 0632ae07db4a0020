/*
 * Read-only description of one team project: identity, name, status, URI, process template and Git
 * flag.
 */
using System;

namespace Torrarix.TfsClients.Api
{
    public interface ITFSProjectInfo
    {
        Guid ProjectId { get; }
        string Name { get; }
        string Status { get; }
        string Uri { get; }
        string ProcessTemplate { get; }
        bool isGit { get; }
    }

}
