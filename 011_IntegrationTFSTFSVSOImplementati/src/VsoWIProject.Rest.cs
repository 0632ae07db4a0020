using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using torneTo.Web.Common;
using Torrarix.TfsClients.Api;

namespace Integration.TFS.TFSVSO.Implementation
{
    /// <summary>
    /// The IWIProject members that the REST project answers from the work item forms, and those it
    /// does not carry (update ids, virtual items, test plan cloning): these throw NotSupportedException.
    /// </summary>
    internal partial class VsoWIProject
    {
        private XmlDocument Form(string workItemType, XmlDocument xmlDocument)
        {
            if (xmlDocument != null)
            {
                return xmlDocument;
            }
            var form = new XmlDocument();
            form.LoadXml(FindType(workItemType).XmlForm);
            return form;
        }
        private IEnumerable<XmlElement> Controls(string workItemType, XmlDocument xmlDocument) =>
            Form(workItemType, xmlDocument).SelectNodes("//*[local-name()='Control' or local-name()='control']").Cast<XmlElement>();
        private static string FieldNameOf(XmlElement control) => control.GetAttribute("FieldName") is string f && f.Length > 0 ? f : control.GetAttribute("fieldname");

        public bool CheckIsVisibleField(string workItemType, string fieldName, XmlDocument xmlDocument = null) =>
            Controls(workItemType, xmlDocument).Any(c => string.Equals(FieldNameOf(c), fieldName, StringComparison.OrdinalIgnoreCase));
        public List<string> GetFieldNamesOrderList(string workItemType, bool onlyHtmlFields, XmlDocument xmlDocument = null)
        {
            var html = new HashSet<string>(AllFields.Where(f => f.Type == Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.FieldType.Html).Select(f => f.ReferenceName), StringComparer.OrdinalIgnoreCase);
            return Controls(workItemType, xmlDocument).Select(FieldNameOf).Where(f => !string.IsNullOrEmpty(f) && (!onlyHtmlFields || html.Contains(f))).Distinct().ToList();
        }
        public string GetLabelOfField(string workItemType, string name, XmlDocument xmlDocument = null)
        {
            var control = Controls(workItemType, xmlDocument).FirstOrDefault(c => string.Equals(FieldNameOf(c), name, StringComparison.OrdinalIgnoreCase));
            var label = control?.GetAttribute("Label");
            return string.IsNullOrEmpty(label) ? AllFields.FirstOrDefault(f => string.Equals(f.ReferenceName, name, StringComparison.OrdinalIgnoreCase))?.Name ?? name : label;
        }
        /// <summary>Global lists belong to the on-premises process; the REST project has none.</summary>
        public WrapperCollection<string> GetGlobalList(string listName) => new WrapperCollection<string>(new List<string>());
        public List<TestConfigModel> GetTestConfigurationModels() =>
            TestManagementClient.GetTestConfigurationsAsync(mTeamProject.Id).Result.Select(c => new TestConfigModel { Id = c.Id, Name = c.Name, Description = c.Description, IsDefault = c.IsDefault, Values = new List<KeyValuePair<string, string>>() }).ToList();

        public IList<IWorkItem> GetVirtuaItems(VirtualWorkItemDefinition virtualWorkItemDefinition, List<int> ids, bool isSkipTestCase = false, DateTimePatternInfo dateTimePatternInfo = null) => throw new NotSupportedException(CONST_NOT_ON_REST);
        public bool ValidationForTestApi(List<VirtualWorkItemDefinition> virtualWorkItemDefinition) => throw new NotSupportedException(CONST_NOT_ON_REST);
        public TestCaseDetailedInfo GetTestCaseStepsFromTestProjectWebAPI(string xml) => throw new NotSupportedException(CONST_NOT_ON_REST);
        public IList<IWorkItemLinkDetail> GetWorkitemLinks(int[] ids, int[] revisions) => throw new NotSupportedException(CONST_NOT_ON_REST);
        public OperationResult GetWorkItemLinksByAsOf(int[] ids, DateTime asof) => throw new NotSupportedException(CONST_NOT_ON_REST);
        public List<WorkItemUpdateIdCollection> GetWorkItemLinksByUpdateId(List<Tuple<int, int>> workitemInfo) => throw new NotSupportedException(CONST_NOT_ON_REST);
        public List<WorkItemUpdateIdCollection> GetWorkItemLinksBetweenUpdateIds(List<Tuple<int, int, int>> workitemInfo) => throw new NotSupportedException(CONST_NOT_ON_REST);
        public UpdateInfoCollection GetWorkItemUpdates(int workItemId, bool fetchedLatest = false, bool isSmartView = false) => throw new NotSupportedException(CONST_NOT_ON_REST);
        public UpdateInfo GetWorkItemUpdate(int workItemId, int updateId) => throw new NotSupportedException(CONST_NOT_ON_REST);
        public int GetWorkItemUpdateId(int workItemId, DateTime revisedDate, int revision = -1, DateTime asOfDateTime = default(DateTime)) => throw new NotSupportedException(CONST_NOT_ON_REST);
        public Dictionary<int, int> GetWorkItemsUpdateIds(List<Tuple<int, DateTime, int?, DateTime?>> workItemInfo, bool useCacheUpdates = true) => throw new NotSupportedException(CONST_NOT_ON_REST);
        public UpdateInfo GetWorkItemUpdate(int workItemId, DateTime revisedDate, int revision = -1, DateTime asOfDateTime = default(DateTime)) => throw new NotSupportedException(CONST_NOT_ON_REST);
        public Dictionary<int, UpdateInfo> GetWorkItemsUpdates(List<Tuple<int, DateTime, int?, DateTime?>> workItemInfo) => throw new NotSupportedException(CONST_NOT_ON_REST);
        public UpdateInfoCollection GetWorkItemsUpdateByAsOfDate(List<Tuple<int, DateTime, int?, DateTime?>> workItemInfo, bool useCacheUpdates) => throw new NotSupportedException(CONST_NOT_ON_REST);
        public OperationResult CreateTestCaseStep(int wiId, List<TestCasesStep> testCasesSteps) => throw new NotSupportedException(CONST_NOT_ON_REST);
        public string GetQueryCount(TraceabilityMatrixQueryTypeField tmCustomField) => throw new NotSupportedException(CONST_NOT_ON_REST);
        public string GetQueryCountForWIType(TraceabilityMatrixCustomeFields tmCustomFields) => throw new NotSupportedException(CONST_NOT_ON_REST);
        public List<OperationResult> UpdateFieldsRestAPI(IList<IWorkItem> serverElements, string oAuthAccessToken, string serverUri, List<string> fieldsToUpdate) => throw new NotSupportedException(CONST_NOT_ON_REST);
        public WorkItemLayoutInfo GetWorkItemLayoutInfo(string workItemType, bool withPagesInfo = false) => throw new NotSupportedException(CONST_NOT_ON_REST);
        public List<string> GetMultiValueControlBindedFieldsName(string workItemName, Guid processTemplateGuid) => throw new NotSupportedException(CONST_NOT_ON_REST);
        public List<torneTo.Web.Common.Entities.ItemHierarchy> GetSuitesAsTreeViewByPlanId(int planId) => throw new NotSupportedException(CONST_NOT_ON_REST);
        public TestRunInputParameter GetTestApiConfigurationofOrganization() => throw new NotSupportedException(CONST_NOT_ON_REST);
        public OperationResult CopyTestPlan(CopyTestPlanParam copyTestPlanParam) => throw new NotSupportedException(CONST_NOT_ON_REST);
    }
}
