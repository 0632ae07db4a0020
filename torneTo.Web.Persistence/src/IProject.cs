/*
 * Project identity: an int id and a Guid id, a name, a URI, the process template and a git flag.
 */
using System;

namespace torneTo.Web.Persistence
{
    public interface IProject
    {
        int ID { get; }
        string Name { get; }
        Uri ProjectUri { get; }
        string ProecessTemplate { get; }
        bool isGit { get; }
        Guid ProjectId { get; }
    }
}
