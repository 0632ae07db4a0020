/*
 * Defines an internal project type that is built from a Team Foundation configuration server and a
 * ProjectInfo description.
 */
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using System.Security.Principal;

namespace Integration.TFS.TFS2017.Implementation
{
    internal class TFSProject
    {
        internal TFSProject(TfsConfigurationServer server, ProjectInfo prj)
        {
        }
    }
}
