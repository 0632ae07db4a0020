/*
 * Answers project questions from three sources: the work item form XML, the test plan and test
 * management clients, and each work item's update history. Form queries parse the type's form, or
 * a document the caller passes in, and then match its Control elements by field name. Link and
 * update queries fetch the item's updates again on every call and replay or filter them; nothing
 * is cached between calls. Write methods (test steps, fields) build JSON patch documents and wrap
 * each outcome in an OperationResult instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using torneTo.Web.Common;
using Torrarix.TfsClients.Api;

namespace Integration.TFS.TFSVSO.Implementation
{
    /// <summary>
    /// The IWIProject members that the REST project answers from the work item forms and the test
    /// plan client. Updates and their links come from the work item's update history.
    /// </summary>
    internal partial class VsoWIProject
    {
        private XmlDocument Form(string workItemType, XmlDocument xmlDocument)
        {
            // A form the caller already parsed is used as it is, so repeated lookups on one form
            // skip fetching and parsing the type's XmlForm.
            if (xmlDocument != null)
            {
                return xmlDocument;
            }
            var form = new XmlDocument();
            form.LoadXml(FindType(workItemType).XmlForm);
            return form;
        }
        /// <summary>
        /// The local-name test matches both "Control" and "control" and ignores any XML namespace,
        /// so forms in either casing are read alike.
        /// </summary>
        private IEnumerable<XmlElement> Controls(string workItemType, XmlDocument xmlDocument) =>
            Form(workItemType, xmlDocument).SelectNodes("//*[local-name()='Control' or local-name()='control']").Cast<XmlElement>();
        /// <summary>
        /// XmlElement.GetAttribute returns an empty string for a missing attribute, so the pattern
        /// always binds; a zero length falls back to the lower-case "fieldname" attribute.
        /// </summary>
        private static string FieldNameOf(XmlElement control) => control.GetAttribute("FieldName") is string f && f.Length > 0 ? f : control.GetAttribute("fieldname");

        /// <summary>
        /// The field counts as visible when any control on the form binds it, with names compared
        /// case-insensitively; it does not matter where the control sits on the form.
        /// </summary>
        public bool CheckIsVisibleField(string workItemType, string fieldName, XmlDocument xmlDocument = null) =>
            Controls(workItemType, xmlDocument).Any(c => string.Equals(FieldNameOf(c), fieldName, StringComparison.OrdinalIgnoreCase));
        public List<string> GetFieldNamesOrderList(string workItemType, bool onlyHtmlFields, XmlDocument xmlDocument = null)
        {
            // The set of HTML fields is built once per call so that the filter below is a hash
            // lookup per control, not a scan of AllFields.
            var html = new HashSet<string>(AllFields.Where(f => f.Type == Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.FieldType.Html).Select(f => f.ReferenceName), StringComparer.OrdinalIgnoreCase);
            // Fields keep their order on the form. Distinct keeps the first occurrence, so a field
            // bound by two controls appears at its first place, and controls with no field name
            // are dropped.
            return Controls(workItemType, xmlDocument).Select(FieldNameOf).Where(f => !string.IsNullOrEmpty(f) && (!onlyHtmlFields || html.Contains(f))).Distinct().ToList();
        }
        public string GetLabelOfField(string workItemType, string name, XmlDocument xmlDocument = null)
        {
            // The first control bound to the field supplies the label, matched case-insensitively.
            var control = Controls(workItemType, xmlDocument).FirstOrDefault(c => string.Equals(FieldNameOf(c), name, StringComparison.OrdinalIgnoreCase));
            var label = control?.GetAttribute("Label");
            // Fallback order: the control's Label attribute, then the display name of the field in
            // AllFields, then the name passed in. For example, a field without a label on the form
            // shows its field display name.
            return string.IsNullOrEmpty(label) ? AllFields.FirstOrDefault(f => string.Equals(f.ReferenceName, name, StringComparison.OrdinalIgnoreCase))?.Name ?? name : label;
        }
        /// <summary>The items of the collection's list of that name (the process client's lists); empty for an unknown name or on error.</summary>
        public WrapperCollection<string> GetGlobalList(string listName)
        {
            try
            {
                var client = new Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.WorkItemTrackingProcessHttpClient(mBaseUri, mVssCredentials);
                // The list name is compared exactly, including case; no match gives an empty
                // collection, not an error.
                var list = client.GetListsMetadataAsync().Result.FirstOrDefault(l => l.Name == listName);
                return new WrapperCollection<string>(list == null ? new List<string>() : client.GetListAsync(list.Id).Result.Items.ToList());
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                return new WrapperCollection<string>(new List<string>());
            }
        }
        /// <summary>The project's test configurations with their state and values, from the test plan client (as 010 reads them).</summary>
        public List<TestConfigModel> GetTestConfigurationModels() =>
            PlanClient.GetTestConfigurationsAsync(Id).Result.Select(c => new TestConfigModel { Id = c.Id, Name = c.Name, Description = c.Description, IsDefault = c.IsDefault, State = (TestConfigState)c.State, Values = (c.Values ?? new List<Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.NameValuePair>()).Select(v => new KeyValuePair<string, string>(v.Name, v.Value)).ToList() }).ToList();

        /// <summary>
        /// Whether the test API serves the definition tree: one tree, under the project or under a shared-steps suite.
        /// Only the root is compared; 010's WIProject.CheckTestValidation compares whole trees with its allowed shapes.
        /// </summary>
        public bool ValidationForTestApi(List<VirtualWorkItemDefinition> virtualWorkItemDefinition) =>
            virtualWorkItemDefinition?.Count == 1 && (virtualWorkItemDefinition[0].VType == VType.Project || virtualWorkItemDefinition[0].VType == VType.SSuite);
        /// <summary>The steps of a test case's steps XML, with the sub-steps of its shared steps.</summary>
        public TestCaseDetailedInfo GetTestCaseStepsFromTestProjectWebAPI(string xml) => TraceabilityRunner.GetTestStepsOfXml(xml);
        /// <summary>The work item links of each item at the given revision (0: the latest).</summary>
        public IList<IWorkItemLinkDetail> GetWorkitemLinks(int[] ids, int[] revisions) => ids.SelectMany((id, i) =>
        {
            // Revisions are paired with ids by position. With ids {5, 6} and revisions {3}, item 5
            // is read at revision 3, and item 6, having no entry, is read at its latest revision.
            var rev = revisions != null && i < revisions.Length ? revisions[i] : 0;
            var workItem = rev > 0 ? WorkItemClient.GetRevisionAsync(id, rev, Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemExpand.Relations).Result : WorkItemClient.GetWorkItemAsync(id, expand: Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemExpand.Relations).Result;
            return LinkDetails(id, workItem);
        }).ToList();
        /// <summary>The work item links of the items as they stood at asof; the details are the result's Tag.</summary>
        public OperationResult GetWorkItemLinksByAsOf(int[] ids, DateTime asof) =>
            new OperationResult(OperationStatusTypes.Success, WorkItemClient.GetWorkItemsAsync(ids, null, asof, Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemExpand.Relations, Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemErrorPolicy.Omit).Result
                .Where(w => w != null).SelectMany(w => LinkDetails(w.Id.Value, w)).ToList());
        /// <summary>
        /// Only relations whose URL points at a work item are kept. The link type's display name
        /// comes from RelationTypes when the rel is known, otherwise the raw rel string; topology
        /// is null for an unknown rel because t stays null.
        /// </summary>
        private IEnumerable<IWorkItemLinkDetail> LinkDetails(int id, Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem workItem) =>
            (workItem.Relations ?? new List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemRelation>()).Where(IsWorkItemLink).Select(r => (IWorkItemLinkDetail)new VsoWorkItemLinkDetail(
                new Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemLink { Source = new Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemReference { Id = id }, Target = new Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemReference { Id = r.GetWorkItemId(), Url = r.Url }, Rel = r.Rel },
                r.Rel, RelationTypes.TryGetValue(r.Rel, out var t) ? t.Name : r.Rel, t?.Attributes["topology"]?.ToString()));
        /// <summary>Replaces the test case's steps with the given ones (action and expected result of each).</summary>
        public OperationResult CreateTestCaseStep(int wiId, List<TestCasesStep> testCasesSteps)
        {
            // Step ids start at 2, so "last" is the count plus one. With three steps the ids are
            // 2, 3 and 4 and last is "4"; an empty list gives last="1" and no steps.
            var steps = new System.Text.StringBuilder("<steps id=\"0\" last=\"" + (testCasesSteps.Count + 1) + "\">");
            for (int i = 0; i < testCasesSteps.Count; i++)
            {
                var step = testCasesSteps[i];
                // A step with an expected result is a ValidateStep, otherwise an ActionStep. The
                // inner HTML is preferred over plain text and is escaped so that the XML stays
                // well-formed.
                steps.Append("<step id=\"" + (i + 2) + "\" type=\"" + (string.IsNullOrEmpty(step.ExpectedResult) ? "ActionStep" : "ValidateStep") + "\">")
                     .Append("<parameterizedString isformatted=\"true\">" + System.Security.SecurityElement.Escape(step.ActionInnerHtml ?? step.Action ?? "") + "</parameterizedString>")
                     .Append("<parameterizedString isformatted=\"true\">" + System.Security.SecurityElement.Escape(step.ExpectedResultInnerHtml ?? step.ExpectedResult ?? "") + "</parameterizedString><description/></step>");
            }
            // An Add on an existing field path replaces its value, so the whole steps field is
            // overwritten, not appended to.
            var document = new Microsoft.VisualStudio.Services.WebApi.Patch.Json.JsonPatchDocument
            {
                new Microsoft.VisualStudio.Services.WebApi.Patch.Json.JsonPatchOperation { Operation = Microsoft.VisualStudio.Services.WebApi.Patch.Operation.Add, Path = "/fields/Microsoft.VSTS.TCM.Steps", Value = steps.Append("</steps>").ToString() }
            };
            try
            {
                return new OperationResult(OperationStatusTypes.Success, WorkItemClient.UpdateWorkItemAsync(document, wiId).Result);
            }
            catch (Exception ex)
            {
                // Result wraps server errors in an AggregateException, so the inner exception is
                // reported when there is one.
                return new OperationResult(OperationStatusTypes.Failed, wiId, ex.InnerException ?? ex);
            }
        }
        /// <summary>"columns:rows": the items of each stored query (a link query counts its distinct targets).</summary>
        public string GetQueryCount(TraceabilityMatrixQueryTypeField tmCustomField)
        {
            int Count(Guid query)
            {
                // One request per stored query, run against this project's id.
                var result = WorkItemClient.QueryByIdAsync(mTeamProject.Id, query).Result;
                // A flat query answers with WorkItems; otherwise its link targets are counted,
                // once per distinct target id, skipping relations without a target.
                return result.WorkItems != null ? result.WorkItems.Select(w => w.Id).Distinct().Count() : result.WorkItemRelations.Where(l => l.Target != null).Select(l => l.Target.Id).Distinct().Count();
            }
            return Count(tmCustomField.ColumnQueryGuid) + ":" + Count(tmCustomField.RowQueryGuid);
        }
        public string GetQueryCountForWIType(TraceabilityMatrixCustomeFields tmCustomFields) => TraceabilityRunner.GetQueryCountForWIType(tmCustomFields);
        /// <summary>Writes the listed fields of each item, as the items hold them, to the server with the token; one result per item.</summary>
        public List<OperationResult> UpdateFieldsRestAPI(IList<IWorkItem> serverElements, string oAuthAccessToken, string serverUri, List<string> fieldsToUpdate)
        {
            // The client is built from the caller's address and OAuth token, not from this
            // project's own credentials.
            var client = new Microsoft.TeamFoundation.WorkItemTracking.WebApi.WorkItemTrackingHttpClient(new Uri(serverUri), new Microsoft.VisualStudio.Services.Common.VssCredentials(new Microsoft.VisualStudio.Services.OAuth.VssOAuthAccessTokenCredential(oAuthAccessToken)));
            return serverElements.Select(item =>
            {
                var document = new Microsoft.VisualStudio.Services.WebApi.Patch.Json.JsonPatchDocument();
                // Only fields the item holds with a non-empty value are sent, so a field cannot be
                // cleared this way.
                foreach (var field in fieldsToUpdate.Where(f => item.Fields.Contains(f) && !string.IsNullOrEmpty(item.Fields[f].Value?.ToString())))
                {
                    document.Add(new Microsoft.VisualStudio.Services.WebApi.Patch.Json.JsonPatchOperation { Operation = Microsoft.VisualStudio.Services.WebApi.Patch.Operation.Add, Path = "/fields/" + field, Value = item.Fields[field].Value.ToString() });
                }
                try
                {
                    // Each item is updated separately and each gets its own result, so one failure
                    // does not stop the remaining items.
                    return new OperationResult(OperationStatusTypes.Success, client.UpdateWorkItemAsync(document, item.Id).Result);
                }
                catch (Exception ex)
                {
                    return new OperationResult(OperationStatusTypes.Failed, item.Id, ex.InnerException ?? ex);
                }
            }).ToList();
        }
        private static WorkItemPropertiesCollection Properties(IEnumerable<WorkItemProperties> properties)
        {
            // Wraps the controls' properties in the collection type that WorkItemFieldsGroupInfo
            // expects.
            var collection = new WorkItemPropertiesCollection();
            collection.AddRange(properties);
            return collection;
        }
        /// <summary>The type's colour and state colours and, when asked, its form pages with their groups of fields.</summary>
        public WorkItemLayoutInfo GetWorkItemLayoutInfo(string workItemType, bool withPagesInfo = false)
        {
            // The colours come from the type definition and do not need the form to be parsed.
            var type = FindType(workItemType);
            // IconUrl is always empty here.
            var info = new WorkItemLayoutInfo { IconUrl = string.Empty, WorkItemTypeColor = type.Color, StateColors = type.States.Select(x => new WorkItemStatesColorInfo { Name = x.Name, Color = x.Color }).ToList() };
            if (withPagesInfo)
            {
                // Unlike Controls, these XPath steps are case-sensitive and carry no namespace, so
                // only "Tab", "Group" and "Control" elements are found.
                info.Pages = Form(workItemType, null).SelectNodes("//Tab").Cast<XmlElement>().Select(tab => new WorkItemPageInfo
                {
                    Title = tab.GetAttribute("Label"),
                    FieldGroups = tab.SelectNodes(".//Group").Cast<XmlElement>().Select(g => new WorkItemFieldsGroupInfo
                    {
                        Title = g.GetAttribute("Label"),
                        Properties = Properties(g.SelectNodes(".//Control").Cast<XmlElement>().Select(c => new WorkItemProperties { ReferenceName = FieldNameOf(c), PropertyName = c.GetAttribute("Label") })),
                    }).ToList(),
                }).ToList();
            }
            return info;
        }
        /// <summary>The fields the type's form shows in multi-value controls.</summary>
        public List<string> GetMultiValueControlBindedFieldsName(string workItemName, Guid processTemplateGuid) =>
            Controls(workItemName, null).Where(c => c.GetAttribute("Type").IndexOf("MultiValue", StringComparison.OrdinalIgnoreCase) >= 0).Select(FieldNameOf).ToList();
        /// <summary>The plan's suites as a tree: the root suite with its children under it.</summary>
        public List<torneTo.Web.Common.Entities.ItemHierarchy> GetSuitesAsTreeViewByPlanId(int planId)
        {
            // All suites of the plan are fetched in one call; the tree below is built in memory
            // from their parent ids.
            var suites = TestManagementClient.GetTestSuitesForPlanAsync(Id, planId).Result;
            // Children recurses on the parent id. The root suite has no parent, so it matches a
            // null parentId and gets -1. Paths start with a backslash: a root named "Plan A" is
            // "\Plan A" and its child "Smoke" is "\Plan A\Smoke".
            List<torneTo.Web.Common.Entities.ItemHierarchy> Children(string parentId, string parentPath) => suites
                .Where(x => x.Parent?.Id == parentId)
                .Select(x => new torneTo.Web.Common.Entities.ItemHierarchy { id = x.Id, title = x.Name, path = parentPath + "\\" + x.Name, parentId = parentId == null ? -1 : int.Parse(parentId), itemType = x.SuiteType })
                .Select(h => { h.children = Children(h.id.ToString(), h.path); h.hasChildren = h.children.Count > 0; return h; }).ToList();
            // Starting from null selects every suite without a parent, usually just the plan's
            // root suite.
            return Children(null, string.Empty);
        }
        /// <summary>
        /// The entry of TestApiConfiguration.json in the WorksapceFolder setting's folder whose organization URL and
        /// the client's address contain one another (as 010); null when there is none or on any error.
        /// </summary>
        public TestRunInputParameter GetTestApiConfigurationofOrganization()
        {
            try
            {
                // Environment variables in the folder setting, such as %APPDATA%, are expanded
                // before the file name is appended.
                var path = Environment.ExpandEnvironmentVariables(System.Configuration.ConfigurationManager.AppSettings["WorksapceFolder"]) + "/TestApiConfiguration.json";
                var organization = mBaseUri.ToString();
                // The match works in either direction, so an entry with or without a trailing
                // slash still matches the client's base address.
                return System.IO.File.Exists(path) ? CommonUtility.Deserialize<TestRunInputParaCollection>(System.IO.File.ReadAllBytes(path)).FirstOrDefault(p => p.OrganizationUrl.Contains(organization) || organization.Contains(p.OrganizationUrl)) : null;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                return null;
            }
        }
        /// <summary>Clones the test plan through the test plan client (as 010): Success once the clone returns, else Failed.</summary>
        public OperationResult CopyTestPlan(CopyTestPlanParam copyTestPlanParam)
        {
            try
            {
                // Wait blocks until the clone call returns. A server error arrives as an
                // AggregateException, which the catch below logs.
                PlanClient.CloneTestPlanAsync(new Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.CloneTestPlanParams
                {
                    sourceTestPlan = new Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.SourceTestPlanInfo { id = copyTestPlanParam.SourceTestPlanId, suiteIds = copyTestPlanParam.SuiteIds },
                    destinationTestPlan = new Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.DestinationTestPlanCloneParams { Name = copyTestPlanParam.TestPlanName, AreaPath = copyTestPlanParam.AreaPath, Iteration = copyTestPlanParam.Iteration },
                    cloneOptions = new Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.CloneOptions { CopyAllSuites = copyTestPlanParam.CopyAllSuites, CopyAncestorHierarchy = copyTestPlanParam.CopyAncestorHierarchy, CloneRequirements = copyTestPlanParam.CloneRequirements },
                }, Id, copyTestPlanParam.DeepClone).Wait();
                return new OperationResult(OperationStatusTypes.Success);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                return new OperationResult(OperationStatusTypes.Failed);
            }
        }

        /// <summary>The updates (revisions) of a work item, oldest first.</summary>
        private List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemUpdate> Updates(int workItemId) => WorkItemClient.GetUpdatesAsync(workItemId).Result;
        /// <summary>
        /// The formatted date uses the current culture, so its text depends on the thread that runs
        /// it.
        /// </summary>
        private static UpdateInfo ToUpdateInfo(Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemUpdate u) =>
            new UpdateInfo { Id = u.Id, WorkItemId = u.WorkItemId, Rev = u.Rev, RevisedBy = u.RevisedBy?.DisplayName, RevisedDate = u.RevisedDate, FormatedRevisedDate = u.RevisedDate.ToString(CultureInfo.CurrentCulture) };
        /// <summary>The update that made the revision, or else the last one made by revisedDate (or by asOfDateTime when given).</summary>
        private Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemUpdate FindUpdate(int workItemId, DateTime revisedDate, int? revision, DateTime? asOfDateTime)
        {
            // The full update history is fetched on every lookup.
            var updates = Updates(workItemId);
            // A null or non-positive revision (the default is -1) makes this comparison false, so
            // the date-based lookup below is used.
            if (revision > 0)
            {
                // An unknown revision gives null, not a nearby update.
                return updates.FirstOrDefault(u => u.Rev == revision);
            }
            // A default asOfDateTime counts as not given, so revisedDate decides.
            var by = asOfDateTime.HasValue && asOfDateTime.Value != default(DateTime) ? asOfDateTime.Value : revisedDate;
            // Takes the newest update at or before the date. When every update is later, the first
            // update is returned rather than null, so only an item without updates gives null.
            return updates.LastOrDefault(u => u.RevisedDate <= by) ?? updates.FirstOrDefault();
        }
        /// <summary>
        /// The flags are not used; every update is returned, oldest first.
        /// </summary>
        public UpdateInfoCollection GetWorkItemUpdates(int workItemId, bool fetchedLatest = false, bool isSmartView = false) => new UpdateInfoCollection(Updates(workItemId).Select(ToUpdateInfo));
        /// <summary>
        /// Matches the update's Id, which can differ from the revision number Rev.
        /// </summary>
        public UpdateInfo GetWorkItemUpdate(int workItemId, int updateId) => Updates(workItemId).Where(u => u.Id == updateId).Select(ToUpdateInfo).FirstOrDefault();
        public UpdateInfo GetWorkItemUpdate(int workItemId, DateTime revisedDate, int revision = -1, DateTime asOfDateTime = default(DateTime)) =>
            FindUpdate(workItemId, revisedDate, revision, asOfDateTime) is var u && u != null ? ToUpdateInfo(u) : null;
        public int GetWorkItemUpdateId(int workItemId, DateTime revisedDate, int revision = -1, DateTime asOfDateTime = default(DateTime)) =>
            FindUpdate(workItemId, revisedDate, revision, asOfDateTime)?.Id ?? -1;
        /// <summary>
        /// Duplicate work item ids keep only their first entry, since a dictionary key can appear
        /// only once.
        /// </summary>
        public Dictionary<int, UpdateInfo> GetWorkItemsUpdates(List<Tuple<int, DateTime, int?, DateTime?>> workItemInfo) =>
            workItemInfo.GroupBy(t => t.Item1).Select(g => g.First()).ToDictionary(t => t.Item1, t => FindUpdate(t.Item1, t.Item2, t.Item3, t.Item4) is var u && u != null ? ToUpdateInfo(u) : null);
        /// <summary>
        /// An item with no matching update maps to -1.
        /// </summary>
        public Dictionary<int, int> GetWorkItemsUpdateIds(List<Tuple<int, DateTime, int?, DateTime?>> workItemInfo, bool useCacheUpdates = true) =>
            GetWorkItemsUpdates(workItemInfo).ToDictionary(kv => kv.Key, kv => kv.Value?.Id ?? -1);
        /// <summary>
        /// Items without a matching update are left out, so the collection can be shorter than the
        /// input.
        /// </summary>
        public UpdateInfoCollection GetWorkItemsUpdateByAsOfDate(List<Tuple<int, DateTime, int?, DateTime?>> workItemInfo, bool useCacheUpdates) =>
            new UpdateInfoCollection(GetWorkItemsUpdates(workItemInfo).Values.Where(u => u != null));

        /// <summary>
        /// The link comment is read from the relation's "comment" attribute when one is present;
        /// the revised fields record the update that added the link.
        /// </summary>
        private static WorkItemUpdateIdLinkCollection ToLinkInfo(Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemRelation r, Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemUpdate u) =>
            new WorkItemUpdateIdLinkCollection { WorkItemId = r.GetWorkItemId(), LinkType = r.Rel, LinkTypeRevisedDate = u.RevisedDate, LinkTypeRevisedByDisplayName = u.RevisedBy?.DisplayName, LinkTypeRevisedById = u.RevisedBy?.Id, Comment = r.Attributes != null && r.Attributes.TryGetValue("comment", out var c) ? c?.ToString() : null };
        /// <summary>
        /// The URL test separates work item links from hyperlinks, attachments and other artifact
        /// relations.
        /// </summary>
        private static bool IsWorkItemLink(Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemRelation r) => r.Url != null && r.Url.IndexOf("/_apis/wit/workItems/", StringComparison.OrdinalIgnoreCase) >= 0;
        /// <summary>The work item links an item had after each given update.</summary>
        public List<WorkItemUpdateIdCollection> GetWorkItemLinksByUpdateId(List<Tuple<int, int>> workitemInfo) => workitemInfo.Select(t =>
        {
            // Updates are filtered by update Id, not by revision, up to and including the given
            // one.
            var updates = Updates(t.Item1).Where(u => u.Id <= t.Item2).ToList();
            // Links are keyed by rel plus URL, so the same target linked with two link types
            // counts as two links.
            var links = new Dictionary<string, WorkItemUpdateIdLinkCollection>();
            foreach (var u in updates.Where(u => u.Relations != null))
            {
                // Removals are applied before additions within one update, so a link removed and
                // re-added in the same update survives. For example, a link added in update 1 and
                // removed in update 3 is gone at update 3.
                foreach (var r in (u.Relations.Removed ?? Enumerable.Empty<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemRelation>()).Where(IsWorkItemLink)) links.Remove(r.Rel + r.Url);
                foreach (var r in (u.Relations.Added ?? Enumerable.Empty<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemRelation>()).Where(IsWorkItemLink)) links[r.Rel + r.Url] = ToLinkInfo(r, u);
            }
            // The returned links are those still present after replaying the history up to the
            // given update.
            return new WorkItemUpdateIdCollection { WorkItemId = t.Item1, WorkItemUpdateId = t.Item2, WorkItemUpdateIdLinkCollection = links.Values.ToList() };
        }).ToList();
        /// <summary>The work item links added by each given update itself.</summary>
        public List<WorkItemUpdateIdCollection> GetParticularWorkItemLinksByUpdateId(List<Tuple<int, int>> workItemInfoCollection) =>
            workItemInfoCollection.Select(t => GetWorkItemLinksBetweenUpdateIds(new List<Tuple<int, int, int>> { Tuple.Create(t.Item1, t.Item2, t.Item2) }).Single()).ToList();
        /// <summary>The work item links added by the updates from the first to the second id of each entry.</summary>
        public List<WorkItemUpdateIdCollection> GetWorkItemLinksBetweenUpdateIds(List<Tuple<int, int, int>> workitemInfo) => workitemInfo.Select(t => new WorkItemUpdateIdCollection
        {
            WorkItemId = t.Item1,
            WorkItemUpdateId = t.Item3,
            WorkItemUpdateIdLinkCollection = Updates(t.Item1).Where(u => u.Id >= t.Item2 && u.Id <= t.Item3 && u.Relations?.Added != null)
                .SelectMany(u => u.Relations.Added.Where(IsWorkItemLink).Select(r => ToLinkInfo(r, u))).ToList(),
        }).ToList();
    }
}
