// Stands in for Microsoft.TeamFoundation.ProcessConfiguration.Client (TFS object model): the team
// settings of the host stand-in's teams.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.ProcessConfiguration.Client
{
    public class TeamSettings { public string[] IterationPaths { get; internal set; } public string BacklogIterationPath { get; internal set; } public string CurrentIterationPath { get; internal set; } }
    public class TeamConfiguration
    {
        public Guid TeamId { get; internal set; } public string TeamName { get; internal set; } public Guid ProjectUri { get; internal set; }
        public bool IsDefaultTeam { get; internal set; } public TeamSettings TeamSettings { get; internal set; }
    }
    public class TeamSettingsConfigurationService
    {
        readonly TfsTeamProjectCollection tpc;
        public TeamSettingsConfigurationService(TfsTeamProjectCollection c) { tpc = c; }
        /// <summary>The settings of the teams with the given ids; a project's first team is its default team.</summary>
        public IEnumerable<TeamConfiguration> GetTeamConfigurations(IEnumerable<Guid> teamIds) =>
            tpc.Store.Teams.Where(t => teamIds.Contains(t.Id)).Select(t => new TeamConfiguration
            {
                TeamId = t.Id, TeamName = t.Name, ProjectUri = tpc.Store.FindProject(t.Project)?.Id ?? Guid.Empty,
                IsDefaultTeam = tpc.Store.Teams.First(x => x.Project == t.Project) == t,
                TeamSettings = new TeamSettings
                {
                    IterationPaths = t.Iterations.ToArray(), BacklogIterationPath = t.Project,
                    // The team's iteration whose dates include today.
                    CurrentIterationPath = tpc.Store.Nodes.FirstOrDefault(n => n.StructureType == "Iteration" && t.Iterations.Contains(n.Path)
                        && n.StartDate <= DateTime.Now && DateTime.Now <= n.FinishDate)?.Path
                }
            }).ToList();
    }
}
