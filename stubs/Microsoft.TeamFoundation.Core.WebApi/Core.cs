// Stands in for Microsoft.TeamFoundation.Core.WebApi: projects, collections, processes and teams of the AzureDevOpsStandIn store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AzureDevOpsStandIn;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.WebApi;

namespace Microsoft.TeamFoundation.Core.WebApi
{
    public enum ProjectState { Deleting, New, WellFormed, CreatePending, All, Unchanged, Deleted }
    public enum ProjectVisibility { Private, Public }

    public partial class TeamProjectReference
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public ProjectState State { get; set; } = ProjectState.WellFormed;
        public long Revision { get; set; }
        public ProjectVisibility Visibility { get; set; }
        public static T From<T>(ProjectRecord p) where T : TeamProjectReference, new() =>
            new T { Id = p.Id, Name = p.Name, Description = p.Description, Url = HostStore.BaseUrl + "_apis/projects/" + p.Id };
    }
    public partial class WebApiTeamRef { public Guid Id { get; set; } public string Name { get; set; } public string Url { get; set; } }
    public partial class TeamProject : TeamProjectReference
    {
        public Dictionary<string, Dictionary<string, string>> Capabilities { get; set; }
        public ReferenceLinks Links { get; set; }
        public WebApiTeamRef DefaultTeam { get; set; }
    }
    public partial class TeamProjectCollectionReference { public Guid Id { get; set; } public string Name { get; set; } public string Url { get; set; } }

    public partial class ProjectHttpClient : VssHttpClientBase
    {
        public ProjectHttpClient(Uri baseUrl, VssCredentials credentials) : base(baseUrl, credentials) { }
        public Task<TeamProject> GetProject(string id, bool? includeCapabilities = null, bool? includeHistory = null, object userState = null) => Call(_ =>
        {
            var p = Project(id);
            var t = TeamProjectReference.From<TeamProject>(p);
            // Unlike the service, which reports the process's real type id and the project's
            // actual version-control settings, these capabilities carry an empty templateTypeId
            // and always say TFVC is enabled and Git is not.
            if (includeCapabilities == true)
                t.Capabilities = new Dictionary<string, Dictionary<string, string>>
                {
                    ["processTemplate"] = new Dictionary<string, string> { ["templateName"] = p.Process, ["templateTypeId"] = Guid.Empty.ToString() },
                    ["versioncontrol"] = new Dictionary<string, string> { ["sourceControlType"] = p.SourceControl, ["tfvcEnabled"] = "True", ["gitEnabled"] = "False" },
                };
            t.Links = new ReferenceLinks();
            t.Links.AddLink("self", t.Url); t.Links.AddLink("web", HostStore.BaseUrl + Uri.EscapeDataString(p.Name));
            var team = Store.Teams.FirstOrDefault(x => x.Project == p.Name);
            if (team != null) t.DefaultTeam = new WebApiTeamRef { Id = team.Id, Name = team.Name, Url = t.Url + "/teams/" + team.Id };
            return t;
        });
        /// <summary>
        /// The state filter and continuation token are ignored in this stub and the returned list
        /// never carries a continuation token, so callers get at most top projects (100 when not
        /// given) with no further page; the service filters by project state and returns a token
        /// when more projects remain.
        /// </summary>
        public Task<IPagedList<TeamProjectReference>> GetProjects(ProjectState? stateFilter = null, int? top = null, int? skip = null, object userState = null, string continuationToken = null) =>
            Call(_ => (IPagedList<TeamProjectReference>)new PagedList<TeamProjectReference>(Store.ProjectsOf(Collection?.Name).Skip(skip ?? 0).Take(top ?? 100).Select(TeamProjectReference.From<TeamProjectReference>).ToList(), null));
    }

    public partial class ProjectCollectionHttpClient : VssHttpClientBase
    {
        public ProjectCollectionHttpClient(Uri baseUrl, VssCredentials credentials) : base(baseUrl, credentials) { }
        public Task<IEnumerable<TeamProjectCollectionReference>> GetProjectCollections(int? top = null, int? skip = null, object userState = null) =>
            Call(_ => Store.Collections.Select(c => new TeamProjectCollectionReference { Id = c.Id, Name = c.Name, Url = HostStore.BaseUrl.Replace(HostStore.SampleCollection, c.Name) }).ToList().AsEnumerable());
    }

    public partial class Process { public Guid Id { get; set; } public string Name { get; set; } public string Description { get; set; } public bool IsDefault { get; set; } public string Url { get; set; } }
    public partial class ProcessHttpClient : VssHttpClientBase
    {
        public ProcessHttpClient(Uri baseUrl, VssCredentials credentials) : base(baseUrl, credentials) { }
        public Task<List<Process>> GetProcessesAsync(object userState = null) =>
            Call(_ => Store.Projects.Select(p => p.Process).Distinct().Select((n, i) => new Process { Id = new Guid(i + 1, 0, 0, new byte[8]), Name = n, IsDefault = i == 0 }).ToList());
    }

    public partial class WebApiTeam : WebApiTeamRef { public string Description { get; set; } public string ProjectName { get; set; } public Guid ProjectId { get; set; } }
    public partial class TeamHttpClient : VssHttpClientBase
    {
        public TeamHttpClient(Uri baseUrl, VssCredentials credentials) : base(baseUrl, credentials) { }
        public Task<List<WebApiTeam>> GetTeamsAsync(string projectId, bool? mine = null, int? top = null, int? skip = null, bool? expandIdentity = null, object userState = null) => Call(_ =>
        {
            var p = Project(projectId);
            return Store.Teams.Where(t => t.Project == p.Name).Select(t => new WebApiTeam { Id = t.Id, Name = t.Name, Description = t.Name + " of " + p.Name, ProjectName = p.Name, ProjectId = p.Id, Url = HostStore.BaseUrl + "_apis/projects/" + p.Id + "/teams/" + t.Id }).ToList();
        });
        public Task<List<TeamMember>> GetTeamMembersWithExtendedPropertiesAsync(string projectId, string teamId, int? top = null, int? skip = null, object userState = null) => Call(_ =>
        {
            // The projectId argument is ignored in this stub, so a team is matched by id or name
            // across every project, while the service looks only inside the given project.
            var t = Store.Teams.FirstOrDefault(x => x.Id.ToString() == teamId || x.Name == teamId) ?? throw new VssServiceException("VS403106: The team " + teamId + " does not exist.");
            // The stub marks a team's first member as its only admin, whereas the service reports
            // the team's actual administrators.
            return t.Members.Select(m => new TeamMember { Identity = new IdentityRef(Store.FindUser(m)), IsTeamAdmin = m == t.Members.First() }).ToList();
        });
    }
}

namespace Microsoft.TeamFoundation.Core.WebApi.Types
{
    public partial class TeamContext
    {
        public TeamContext(string project, string team = null) { Project = project; Team = team; }
        public TeamContext(Guid projectId, Guid? teamId = null) { ProjectId = projectId; TeamId = teamId; }
        public string Project { get; set; }
        public Guid? ProjectId { get; set; }
        public string Team { get; set; }
        public Guid? TeamId { get; set; }
    }
}
