/*
 * A named collection with a description and a Guid; GetProjects is a method, so each call may do
 * work.
 */
using torneTo.Web.Common;
using System;
using System.Diagnostics.Contracts;

namespace torneTo.Web.Persistence
{
    [ContractClass(typeof(IProjectFolder))]
    public interface IProjectFolder
    {
        string Name { get; }
        string Description { get; }
        Guid CollectionGuid { get;}
        IProjectCollection GetProjects();
    }
}
