// Stands in for Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi (Azure DevOps REST process client): the
// work item types of a process and their form layout (pages, sections, groups, controls), from the
// AzureDevOpsStandIn store. A process is named by the GUID made from its name (as the OM's process templates).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AzureDevOpsStandIn;
using Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.WebApi;

namespace Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models
{
    public enum CustomizationType { System, Inherited, Custom }
    public class WitContribution { public string ContributionId { get; set; } public Dictionary<string, object> Inputs { get; set; } public bool? ShowOnDeletedWorkItem { get; set; } }
    public class Control
    {
        public string Id { get; set; } public string Label { get; set; } public string ControlType { get; set; } public bool? ReadOnly { get; set; } public bool? Visible { get; set; }
        public bool IsContribution { get; set; } public WitContribution Contribution { get; set; } public string Metadata { get; set; } public string Watermark { get; set; }
    }
    public class Group { public string Id { get; set; } public string Label { get; set; } public bool? Visible { get; set; } public List<Control> Controls { get; set; } public bool IsContribution { get; set; } }
    public class Section { public string Id { get; set; } public List<Group> Groups { get; set; } }
    public class Page { public string Id { get; set; } public string Label { get; set; } public bool? Visible { get; set; } public List<Section> Sections { get; set; } public bool IsContribution { get; set; } }
    public class FormLayout { public List<Page> Pages { get; set; } public List<Control> SystemControls { get; set; } }
    public class PickListMetadata { public Guid Id { get; set; } public string Name { get; set; } public string Type { get; set; } public bool IsSuggested { get; set; } public string Url { get; set; } }
    public class PickList : PickListMetadata { public IList<string> Items { get; set; } }
    public class ProcessWorkItemType
    {
        public string Name { get; set; } public string ReferenceName { get; set; } public string Description { get; set; } public string Color { get; set; }
        public bool IsDisabled { get; set; } public string Inherits { get; set; } public CustomizationType Customization { get; set; } public FormLayout Layout { get; set; }
    }
}

namespace Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi
{
    public enum GetWorkItemTypeExpand { None = 0, States = 1, Behaviors = 2, Layout = 4 }

    public class WorkItemTrackingProcessHttpClient : VssHttpClientBase
    {
        public WorkItemTrackingProcessHttpClient(Uri baseUrl, VssCredentials credentials) : base(baseUrl, credentials) { }

        /// <summary>The process's id: the GUID made from its name.</summary>
        public static Guid ProcessId(string name) => new Guid(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(name)));

        IEnumerable<WorkItemTypeRecord> TypesOf(Guid processId)
        {
            var projects = Store.Projects.Where(p => ProcessId(p.Process) == processId).Select(p => p.Name).ToList();
            // A process that no project in the store uses counts as missing here and throws,
            // whereas the service knows a process apart from the projects that use it.
            if (projects.Count == 0) throw new VssServiceException("VS402363: The process " + processId + " does not exist.");
            return Store.WorkItemTypes.Where(t => projects.Contains(t.Project)).GroupBy(t => t.Name).Select(g => g.First());
        }
        static string RefName(WorkItemTypeRecord t) => "Microsoft.VSTS.WorkItemTypes." + t.Name.Replace(" ", "");

        /// <summary>Pages of groups of field controls, from the type's layout ("Page/Group" => fields); each page has one section.</summary>
        FormLayout Layout(WorkItemTypeRecord t) => new FormLayout
        {
            SystemControls = new List<Control>(),
            Pages = t.Layout.GroupBy(kv => kv.Key.Split('/')[0]).Select(p => new Page
            {
                Id = p.Key, Label = p.Key, Visible = true, IsContribution = false,
                Sections = new List<Section> { new Section { Id = "Section1", Groups = p.Select(g => new Group
                {
                    Id = g.Key, Label = g.Key.Split('/').Last(), Visible = true, IsContribution = false,
                    Controls = g.Value.Select(f => new Control { Id = f, Label = Store.FindField(f)?.Name, ControlType = "FieldControl", Visible = true, ReadOnly = false, IsContribution = false }).ToList()
                }).ToList() } }
            }).ToList()
        };

        /// <summary>The collection's lists of values (the store's global lists), without their items.</summary>
        public Task<List<PickListMetadata>> GetListsMetadataAsync(object userState = null) =>
            Call(_ => Store.GlobalLists.Select(l => new PickListMetadata { Id = l.Id, Name = l.Name, Type = "String", IsSuggested = false, Url = HostStore.BaseUrl + "_apis/work/processes/lists/" + l.Id }).ToList());
        public Task<PickList> GetListAsync(Guid listId, object userState = null) => Call(_ =>
        {
            var l = Store.GlobalLists.FirstOrDefault(x => x.Id == listId) ?? throw new VssServiceException("VS402484: The list " + listId + " does not exist.");
            return new PickList { Id = l.Id, Name = l.Name, Type = "String", Url = HostStore.BaseUrl + "_apis/work/processes/lists/" + l.Id, Items = l.Items.ToList() };
        });
        /// <summary>
        /// Layout is filled only when expand is exactly Layout, so a combined flag value such as
        /// Layout | States gives none. Customization is always System here, unlike the service,
        /// which reports inherited and custom types as such.
        /// </summary>
        public Task<List<ProcessWorkItemType>> GetProcessWorkItemTypesAsync(Guid processId, GetWorkItemTypeExpand? expand = null, object userState = null) =>
            Call(_ => TypesOf(processId).Select(t => new ProcessWorkItemType { Name = t.Name, ReferenceName = RefName(t), Description = t.Description, Color = t.Color, Customization = CustomizationType.System, Layout = expand == GetWorkItemTypeExpand.Layout ? Layout(t) : null }).ToList());

        /// <summary>
        /// The layout built here has one section per page and an empty SystemControls list, whereas
        /// the service's form layout lists the system controls and can spread groups over several
        /// sections.
        /// </summary>
        public Task<FormLayout> GetFormLayoutAsync(Guid processId, string witRefName, object userState = null) =>
            Call(_ => Layout(TypesOf(processId).FirstOrDefault(t => RefName(t) == witRefName || t.Name == witRefName) ?? throw new VssServiceException("VS402323: Work item type " + witRefName + " does not exist.")));
    }
}
