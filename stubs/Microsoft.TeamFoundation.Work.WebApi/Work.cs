// Stands in for Microsoft.TeamFoundation.Work.WebApi: team iterations and team field values from the AzureDevOpsStandIn store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AzureDevOpsStandIn;
using Microsoft.TeamFoundation.Core.WebApi.Types;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.WebApi;

namespace Microsoft.TeamFoundation.Work.WebApi
{
    public enum TimeFrame { Past, Current, Future }
    public partial class TeamIterationAttributes { public DateTime? StartDate { get; set; } public DateTime? FinishDate { get; set; } public TimeFrame TimeFrame { get; set; } }
    public partial class TeamSettingsIteration { public Guid Id { get; set; } public string Name { get; set; } public string Path { get; set; } public string Url { get; set; } public TeamIterationAttributes Attributes { get; set; } }
    public partial class FieldReference { public string ReferenceName { get; set; } public string Url { get; set; } }
    public partial class TeamFieldValue { public string Value { get; set; } public bool IncludeChildren { get; set; } }
    public partial class TeamFieldValues { public FieldReference Field { get; set; } public string DefaultValue { get; set; } public IList<TeamFieldValue> Values { get; set; } }

    public partial class WorkHttpClient : VssHttpClientBase
    {
        public WorkHttpClient(Uri baseUrl, VssCredentials credentials) : base(baseUrl, credentials) { }
        TeamRecord Team(TeamContext c) =>
            Store.Teams.FirstOrDefault(t => (c.TeamId != null ? t.Id == c.TeamId : t.Name == c.Team) || (c.TeamId == null && c.Team == null && (t.Project == c.Project || Store.FindProject(t.Project)?.Id == c.ProjectId)))
            ?? throw new VssServiceException("VS403106: The team does not exist.");
        /// <summary>The team's iterations; timeframe "current" keeps the one whose dates hold today, else the first.</summary>
        public Task<List<TeamSettingsIteration>> GetTeamIterationsAsync(TeamContext teamContext, string timeframe = null, object userState = null) => Call(_ =>
        {
            var now = DateTime.UtcNow;
            var all = Team(teamContext).Iterations.Select(p => Store.Nodes.First(n => n.StructureType == "Iteration" && n.Path == p)).Select(n => new TeamSettingsIteration
            {
                Id = n.Identifier, Name = n.Path.Substring(n.Path.LastIndexOf('\\') + 1), Path = n.Path, Url = HostStore.BaseUrl + "_apis/work/teamsettings/iterations/" + n.Identifier,
                Attributes = new TeamIterationAttributes { StartDate = n.StartDate, FinishDate = n.FinishDate, TimeFrame = n.FinishDate < now ? TimeFrame.Past : n.StartDate > now ? TimeFrame.Future : TimeFrame.Current }
            }).ToList();
            // With timeframe "current" and no iteration holding today, the stub still returns one
            // iteration, whereas the service returns an empty list. Other timeframe strings are
            // ignored and return everything.
            if (string.Equals(timeframe, "current", StringComparison.OrdinalIgnoreCase)) { var cur = all.Where(i => i.Attributes.TimeFrame == TimeFrame.Current).ToList(); return cur.Count > 0 ? cur : all.Take(1).ToList(); }
            return all;
        });
        public Task<TeamFieldValues> GetTeamFieldValuesAsync(TeamContext teamContext, object userState = null) => Call(_ =>
        {
            var t = Team(teamContext);
            // The stub always gives a single value, the team's default area with children
            // included, instead of the team's configured list of area paths.
            return new TeamFieldValues { Field = new FieldReference { ReferenceName = "System.AreaPath" }, DefaultValue = t.DefaultArea, Values = new List<TeamFieldValue> { new TeamFieldValue { Value = t.DefaultArea, IncludeChildren = true } } };
        });
    }
}
