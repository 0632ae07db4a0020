// Stands in for the Microsoft.TeamFoundation.Server services of the TFS object model (common structure,
// group security, registration), answered from the host stand-in's store.
using System;
using System.Linq;
using AzureDevOpsStandIn;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.Server
{
    public enum ProjectState { New, WellFormed, Deleting }
    public class ProjectInfo
    {
        /// <summary>
        /// Status is always WellFormed here. ListProjects therefore returns the same projects as
        /// ListAllProjects, while the real service leaves out projects that are not yet well
        /// formed.
        /// </summary>
        internal ProjectInfo(ProjectRecord p) { Name = p.Name; Uri = "vstfs:///Classification/TeamProject/" + p.Id; Status = ProjectState.WellFormed; }
        public string Name { get; } public string Uri { get; } public ProjectState Status { get; }
    }
    public class ProjectProperty
    {
        public ProjectProperty(string name, string value) { Name = name; Value = value; }
        public string Name { get; set; } public string Value { get; set; }
    }
    public interface ICommonStructureService
    {
        ProjectInfo[] ListAllProjects();
        ProjectInfo[] ListProjects();
        ProjectInfo GetProjectFromName(string name);
        void GetProjectProperties(string projectUri, out string name, out string state, out int templateId, out ProjectProperty[] properties);
    }
    class OmCommonStructureService : ICommonStructureService
    {
        readonly TfsTeamProjectCollection tpc;
        public OmCommonStructureService(TfsTeamProjectCollection c) { tpc = c; }
        ProjectRecord[] Projects => tpc.Store.ProjectsOf(tpc.DisplayName).ToArray();
        public ProjectInfo[] ListAllProjects() => Projects.Select(p => new ProjectInfo(p)).ToArray();
        public ProjectInfo[] ListProjects() => ListAllProjects();
        public ProjectInfo GetProjectFromName(string name) => ListAllProjects().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new TeamFoundationServerException("TF200016: The project " + name + " does not exist.");
        public void GetProjectProperties(string projectUri, out string name, out string state, out int templateId, out ProjectProperty[] properties)
        {
            var p = Projects.FirstOrDefault(x => projectUri.EndsWith(x.Id.ToString(), StringComparison.OrdinalIgnoreCase)) ?? throw new TeamFoundationServerException("TF200016: The project " + projectUri + " does not exist.");
            name = p.Name; state = p.State; templateId = new OmProcessTemplatesIndex(tpc).Of(p.Process);
            properties = new[] { new ProjectProperty("Process Template", p.Process), new ProjectProperty("System.SourceControlGitEnabled", (p.SourceControl == "Git").ToString()), new ProjectProperty("System.SourceControlTfvcEnabled", (p.SourceControl != "Git").ToString()) };
        }
    }
    class OmProcessTemplatesIndex
    {
        readonly TfsTeamProjectCollection tpc; public OmProcessTemplatesIndex(TfsTeamProjectCollection c) { tpc = c; }
        public int Of(string process) => tpc.GetService<IProcessTemplates>().GetTemplateIndex(process);
    }

    public enum SearchFactor { Sid, AccountName, DistinguishedName, AdministrativeApplicationGroup, ServiceApplicationGroup, EveryoneApplicationGroup }
    public enum QueryMembership { None, Direct, Expanded }
    public class Identity
    {
        internal Identity(UserRecord u) { AccountName = u.Account; DisplayName = u.DisplayName; MailAddress = u.Email; Domain = u.Domain; Sid = u.Id.ToString(); }
        public string AccountName { get; } public string DisplayName { get; } public string MailAddress { get; } public string Domain { get; } public string Sid { get; }
        public bool Deleted => false;
    }
    public interface IGroupSecurityService
    {
        Identity ReadIdentity(SearchFactor factor, string value, QueryMembership membership);
    }
    class OmGroupSecurityService : IGroupSecurityService
    {
        readonly TfsConnection c; public OmGroupSecurityService(TfsConnection con) { c = con; }
        /// <summary>
        /// The search factor and membership are ignored, and the value is looked up in the store
        /// whatever kind of key it is.
        /// </summary>
        public Identity ReadIdentity(SearchFactor factor, string value, QueryMembership membership) { var u = c.Store.FindUser(value); return u == null ? null : new Identity(u); }
    }

    public class ServiceInterface { public ServiceInterface(string name, string url) { Name = name; Url = url; } public string Name { get; } public string Url { get; } }
    public class RegistrationEntry
    {
        public RegistrationEntry(string type, ServiceInterface[] s) { Type = type; ServiceInterfaces = s; }
        public string Type { get; } public ServiceInterface[] ServiceInterfaces { get; }
    }
    public interface IRegistration { RegistrationEntry[] GetRegistrationEntries(string toolId); }
    /// <summary>Registers each project's web portal ("Project:Portal") under "TeamProjects".</summary>
    class OmRegistration : IRegistration
    {
        readonly TfsTeamProjectCollection tpc; public OmRegistration(TfsTeamProjectCollection c) { tpc = c; }
        public RegistrationEntry[] GetRegistrationEntries(string toolId) => toolId != "TeamProjects" ? new RegistrationEntry[0] :
            new[] { new RegistrationEntry("TeamProjects", tpc.Store.ProjectsOf(tpc.DisplayName).Select(p => new ServiceInterface(p.Name + ":Portal", tpc.Uri.ToString().TrimEnd('/') + "/" + Uri.EscapeDataString(p.Name))).ToArray()) };
    }
}
