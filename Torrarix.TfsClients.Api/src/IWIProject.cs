/*
 * Declares the work-item side of a connected project: reading and querying work items, their
 * revisions, links and update history; creating, saving and destroying them; and building
 * traceability matrices and test-case details. Fetches come as overload families that differ by
 * flags such as anyProject, skipWiOfflineVersion, shouldGetUpdateID and useCacheUpdates, and where
 * the last two are optional they default to true. Results arrive either as typed collections or as
 * OperationResult values, and batch calls return arrays or lists of them. The project also exposes
 * the metadata those calls use: types, link types, area and iteration roots, portal and culture.
 */
using System;
using System.Collections.Generic;
using torneTo.Web.Common;
using System.Globalization;

namespace Torrarix.TfsClients.Api
{
    public interface IWIProject : IDisposable
    {
        /// <summary>
        /// Read and write rights each come in a plain and a recursive flag, four booleans in all.
        /// </summary>
        bool CanReadRights { get; }
        bool CanReadRightsRecursive { get; }
        bool CanWriteRights { get; }
        bool CanWriteRightsRecursive { get; }
        bool IsDeleted { get; }
        string Id { get; }
        void RefreshWorkItemStore();

        ICollection<string> WorkItemTypes { get; }

        ICollection<string> WorkItemTypesForShowLoginDialog { get; }

        ICollection<string> HiddenWorkItemTypes { get; }

        List<LinkTypeInfo> WorkItemLinkTypes { get; }

        /// <summary>
        /// Link types and their ends share the LinkTypeInfo element type.
        /// </summary>
        List<LinkTypeInfo> WorkItemLinkTypeEnds { get; }

        string Name { get; }

        Uri ProjectUri { get; }

        IList<IWorkItem> GetItems(string wiType);

        /// <summary>
        /// asofDateTime is nullable and defaults to null, so the as-of form is opt-in; anyProject
        /// has no default.
        /// </summary>
        IList<IWorkItem> GetItems(int[] ids, bool anyProject, DateTime? asofDateTime = null);

        /// <summary>
        /// Takes the same three leading values as the six-argument GetItems, but without its query
        /// string or its update and cache switches.
        /// </summary>
        IList<IWorkItem> GetItemsInBatch(int[] ids, bool skipWiOfflineVersion, bool anyProject);

        /// <summary>
        /// The widest ids-only GetItems overload. queryString defaults to null and both
        /// shouldGetUpdateID and useCacheUpdates default to true, so a caller passing only ids and
        /// the two flags gets both switches on.
        /// </summary>
        IList<IWorkItem> GetItems(int[] ids, bool skipWiOfflineVersion, bool anyProject,string queryString = null,bool shouldGetUpdateID = true, bool useCacheUpdates = true);

        /// <summary>
        /// Takes ids as List&lt;int&gt; rather than int[]; isSkipTestCase defaults to false and
        /// dateTimePatternInfo to null.
        /// </summary>
        IList<IWorkItem> GetVirtuaItems(VirtualWorkItemDefinition virtualWorkItemDefinition, List<int> ids, bool isSkipTestCase = false, DateTimePatternInfo dateTimePatternInfo = null);

        /// <summary>
        /// Takes the whole list of virtual definitions and answers with a single bool.
        /// </summary>
        bool ValidationForTestApi(List<VirtualWorkItemDefinition> virtualWorkItemDefinition);

        IList<IWorkItem> GetItems(int[] ids);

        /// <summary>
        /// A revision is required. The other GetItem overloads add anyProject and
        /// skipWiOfflineVersion.
        /// </summary>
        IWorkItem GetItem(int id, int revision);

        /// <summary>
        /// top defaults to 0, and transformToList, shouldGetUpdateID and useCacheUpdates all
        /// default to true.
        /// </summary>
        IList<IWorkItem> GetWorkItemsByQuery(string queryString, bool transformToList = true, int top = 0,bool shouldGetUpdateID=true, bool useCacheUpdates = true);

        WiQueryType GetQueryType(string queryString);

        /// <summary>
        /// Returns a concrete List rather than IList. shouldGetUpdateID defaults to true, and there
        /// is no cache switch.
        /// </summary>
        List<IWorkItem> RunFlatQuery(string queryString, bool shouldGetUpdateID = true);

        List<int> GetValidWorkItemsIds(List<int> workItemsIds);

        /// <summary>
        /// traverseLinks and anyProject have no defaults, so each call decides both.
        /// </summary>
        TraceabilityWIModelCollection GetItemsForTraceability(int[] ids, bool traverseLinks, bool anyProject);

        HorizontalMatrixDataSource GetItemsForHorizontalMatrixDataSource(int[] ids, bool anyProject);

        /// <summary>
        /// This API is used to get the Query Based Matrix
        /// </summary>
        /// <param name="tmCustomField"></param>
        /// <returns></returns>
        TraceabilityGridDataSource GetTraceabilityDataSource(TraceabilityMatrixQueryTypeField tmCustomField);

        /// <summary>
        /// This API is used to get the Custom Field Type Matrix
        /// </summary>
        /// <param name="tmCustomFields"></param>
        /// <returns></returns>
        TraceabilityGridDataSource GetTraceabilityDataSource(TraceabilityMatrixCustomeFields tmCustomFields);

        /// <summary>
        /// This API is used to get the Vertical Tracbility Query based criteria
        /// </summary>
        /// <param name="hmQueryTypeField"></param>
        /// <returns></returns>
        HorizontalMatrixDataSource GetHorizontalMatrixDataSource(HorizontalMatrixQueryTypeField hmQueryTypeField, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true);

        /// <summary>
        /// This API is used to get the Vertical tracebility Criteria
        /// </summary>
        /// <param name="hmQueryTypeField"></param>
        /// <param name="smartDocsFile"></param>
        /// <returns></returns>
        HorizontalMatrixDataSource GetHorizontalMatrixDataSource(HorizontalMatrixQueryTypeField hmQueryTypeField, SmartDocsFile smartDocsFile, string dateTimeFormat, float tzoffset, bool isTimeStampShow);

        /// <summary>
        /// This API is used to get the Vertical Tracebility Query Based Criteria for multiple types
        /// </summary>
        /// <param name="hmQueryTypeFields"></param>
        /// <returns></returns>
        HorizontalMatrixDataSource GetHorizontalMatrixQueryBasedTypeDataSource(List<HorizontalMatrixQueryBasedTypeField> hmQueryTypeFields, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true);

        /// <summary>
        /// Get Test Case Details from Test Project
        /// </summary>
        /// <param name="testCaseIds"></param>
        /// <param name="fetchTestResults"></param>
        /// <param name="fetchTestCaseSteps"></param>
        /// <returns></returns>
        TestCaseDetailedCollection GetTestCaseDetailsFromTestProject(List<int> testCaseIds, bool fetchTestResults, bool fetchTestCaseSteps, bool fetchSubSharedSteps = false, bool fetchParameterValues=false, bool fetchDetailedResult = false, List<int> revIds= null);
        /// <summary>
        /// Get testcases steps  from testproject
        /// </summary>
        /// <param name="testCaseID">TestCase Id</param>
        /// <param name="revisionID">Work item revision</param>
        /// <returns>TestCaseDetailedInfo</returns>
        TestCaseDetailedInfo GetTestCaseStepsFromTestProject(int testCaseID, int revisionID);

        /// <summary>
        /// Takes raw XML as a string instead of a test case ID and revision.
        /// </summary>
        TestCaseDetailedInfo GetTestCaseStepsFromTestProjectWebAPI(string xml);

        /// <summary>
        /// Get testcases steps  from testproject for multple TestCase
        /// </summary>
        /// <param name="testCaseId">List of TestCase Id</param>
        /// <param name="revisionId">List of revision Id</param>
        /// <returns>TestCaseDetailedCollection</returns>
        TestCaseDetailedCollection GetTestCaseCollectionFromTestProject(List<int> testCaseId, List<int> revisionId, bool fetchSubSharedSteps = false);

        /// <summary>
        /// Get Detail for sharedsteps working item
        /// </summary>
        /// <param name="wiIDs"></param>
        /// <returns></returns>
        TestCaseDetailedCollection GetSharedStepsDetailFromTestProject(List<int> wiIDs);

        /// <summary>
        /// Takes the same leading flags as GetTestCaseDetailsFromTestProject, but has no
        /// fetchDetailedResult or revIds parameter.
        /// </summary>
        TestCaseDetailedCollection GetTestCaseDeatilFromTestProjectWebApi(List<int> testCaseIds, bool fetchTestResults, bool fetchTestSteps, bool fetchSubSharedSteps = false, bool fetchParameterValues = false);

        /// <summary>
        /// Takes two separate ID lists: the test cases and the linked work items.
        /// </summary>
        TestCaseDetailedCollection GetTestCaseResultLinkInfoFromServer(List<int> testCaseIDs, List<int> linkedWIIDs);
        /// <summary>
        /// Custom Field Matrix
        /// </summary>
        /// <param name="hmCustomField"></param>
        /// <returns></returns>
        HorizontalMatrixDataSource GetHorizontalMatrixDataSource(List<HorizontalMatrixCustomField> hmCustomField, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true);

        /// <summary>
        /// Same parameters and defaults as the custom-field GetHorizontalMatrixDataSource overload:
        /// dateTimeFormat null, tzoffset 0 and isTimeStampShow true.
        /// </summary>
        HorizontalMatrixDataSource GetHorizontalMatrixTestReporting(List<HorizontalMatrixCustomField> hmCustomField, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true);

        IWIQueryResult GetWorkItemsByQuery(Guid queryGuid);

        /// <summary>
        /// Adds to the one-argument form a required transformTreeToList.
        /// runQueryIfExistInCurrentProject defaults to false, teamId to null, and both the update
        /// and cache flags to true.
        /// </summary>
        IWIQueryResult GetWorkItemsByQuery(Guid queryGuid, bool transformTreeToList, bool runQueryIfExistInCurrentProject = false, string teamId = null, bool shouldGetUpdateID = true, bool useCacheUpdates = true);

        /// <summary>
        /// Here ids is a single string, not an int array, and the result is an item list rather
        /// than an IWIQueryResult.
        /// </summary>
        IList<IWorkItem> GetWorkItemsByQuery(string queryString, string ids, bool transformToList = true);

        List<IWorkItemLinkDetail> GetWorkItemLinkInfo(string queryString);

        IList<IWorkItem> GetItems(int[] ids, int[] revisions, string queryString);

        IWorkItem GetItem(int id, int revision, bool anyProject);

        IWorkItem GetItem(int id, int revision, bool skipWiOfflineVersion, bool anyProject);


        IList<IWorkItem> GetItems(int[] ids, int[] revisions, bool anyProject , string queryString);

        /// <summary>
        /// The widest of the ids-and-revisions GetItems overloads. It adds skipWiOfflineVersion and
        /// shouldGetUpdateID, and the latter defaults to true.
        /// </summary>
        IList<IWorkItem> GetItems(int[] ids, int[] revisions, bool skipWiOfflineVersion, bool anyProject, string queryString,bool shouldGetUpdateID = true);

        /// <summary>
        /// Takes ids and revisions arrays like GetItems, but returns link details instead of items.
        /// </summary>
        IList<IWorkItemLinkDetail> GetWorkitemLinks(int[] ids, int[] revisions);

        WrapperCollection<string> GetGlobalList(string listName);

        Uri Uri { get; }

        /// <summary>
        /// Returns an array of OperationResult for the list of items. DeleteWorkItem, by contrast,
        /// takes a single ID and returns one result.
        /// </summary>
        OperationResult[] DestroyWorkItems(IList<IWorkItem> items);

        OperationResult DeleteWorkItem(int wiId);

        /// <summary>
        /// The three CreateNewWorkItem overloads differ only in the second argument: none, a
        /// string-to-string dictionary of default values, or a refreshCache flag.
        /// </summary>
        IWorkItem CreateNewWorkItem(string workItemType);

        IWorkItem CreateNewWorkItem(string workItemType, IDictionary<string, string> defaultValues);

        IWorkItem CreateNewWorkItem(string workItemType, bool refreshCache);

        IWorkItemDefinition GetWorkItemDefinition(string workItemType);

        IWorkItemLinkTypeDefinition GetWorkItemLinkTypeDefinition(string workItemLinkType);

        /// <summary>
        /// shouldGetUpdateId defaults to true, and the results come back as an array, as in
        /// DestroyWorkItems.
        /// </summary>
        OperationResult[] BatchSave(IList<IWorkItem> items,bool shouldGetUpdateId=true);

        CultureInfo CultureInformation { get; }

        /// <summary>
        /// Portal, guidance and report locations are strings, while ProjectUri, Uri and
        /// AreaRootNodeUri are Uri values.
        /// </summary>
        string PortalUri { get; }

        string PortalType { get; }

        string ProcessGuidance { get; }

        string ProcessGuidanceType { get; }

        string ReportFolder { get; }

        /// <summary>
        /// Gets the default area path of the current team project.
        /// </summary>
        WrapperCollection<ISCNode> AreaRootNodes { get; }

        Uri AreaRootNodeUri { get; }

        /// <summary>
        /// Area roots have a companion AreaRootNodeUri, but iteration roots have no matching Uri
        /// property.
        /// </summary>
        WrapperCollection<ISCNode> IterationRootNodes { get; }

        bool IsGitProject { get; }

        /// <summary>
        /// to check if query id is flat.
        /// </summary>
        /// <param name="id">guid</param>
        /// <returns>true/false</returns>
        bool isFlatQuery(Guid id);

        /// <summary>
        /// Gets the wiquery folders.
        /// </summary>
        /// <returns>Query folders.</returns>
        WrapperCollection<IWIQueryFolder> GetQueryFolders();

        /// <summary>
        /// These three GetWorkItemsByQuery overloads return OperationResult instead of item lists,
        /// and skipOfflineVersion has no default in any of them.
        /// </summary>
        OperationResult GetWorkItemsByQuery(int[] ids, int[] revisions, string queryString, bool skipOfflineVersion);

        OperationResult GetWorkItemsByQuery(int[] ids, string queryString, bool skipOfflineVersion);

        /// <summary>
        /// In the as-of overload, shouldGetUpdateID and useCacheUpdates default to true and
        /// callFromBaseline defaults to false.
        /// </summary>
        OperationResult GetWorkItemsByQuery(int[] ids, string queryString, DateTime asof, bool skipOfflineVersion, bool shouldGetUpdateID = true, bool useCacheUpdates = true, bool callFromBaseline=false);

        OperationResult GetWorkItemLinksByAsOf(int[] ids, DateTime asof);

        /// <summary>
        /// Each Tuple&lt;int, int&gt; carries two unnamed ints per entry, so their order is the
        /// contract between caller and implementation.
        /// </summary>
        List<WorkItemUpdateIdCollection> GetWorkItemLinksByUpdateId(List<Tuple<int, int>> workitemInfo);

        /// <summary>
        /// Same shape as GetWorkItemLinksByUpdateId, with a third int in each tuple.
        /// </summary>
        List<WorkItemUpdateIdCollection> GetWorkItemLinksBetweenUpdateIds(List<Tuple<int, int, int>> workitemInfo);

        /// <summary>
        /// fetchedLatest and isSmartView both default to false.
        /// </summary>
        UpdateInfoCollection GetWorkItemUpdates(int workItemId, bool fetchedLatest = false, bool isSmartView=false);

        UpdateInfo GetWorkItemUpdate(int workItemId, int updateId);

        /// <summary>
        /// revision defaults to -1 and asOfDateTime to default(DateTime), which is
        /// DateTime.MinValue, so a call giving only an ID and a revised date passes those two
        /// values.
        /// </summary>
        int GetWorkItemUpdateId(int workItemId, DateTime revisedDate, int revision = -1, DateTime asOfDateTime = default(DateTime));

        /// <summary>
        /// Each tuple holds an int, a DateTime and two nullable values, an int? and a DateTime?.
        /// The result maps int keys to int values, and useCacheUpdates defaults to true.
        /// </summary>
        Dictionary<int, int> GetWorkItemsUpdateIds(List<Tuple<int, DateTime, int?, DateTime?>> workItemInfo, bool useCacheUpdates = true);

        /// <summary>
        /// Same arguments and defaults as GetWorkItemUpdateId, but returns the UpdateInfo rather
        /// than an ID.
        /// </summary>
        UpdateInfo GetWorkItemUpdate(int workItemId, DateTime revisedDate, int revision = -1, DateTime asOfDateTime = default(DateTime));

        /// <summary>
        /// Same tuple shape as GetWorkItemsUpdateIds, without the cache switch, keyed by int to
        /// UpdateInfo.
        /// </summary>
        Dictionary<int, UpdateInfo> GetWorkItemsUpdates(List<Tuple<int, DateTime, int?, DateTime?>> workItemInfo);

        string TeamRoomUrl { get; }

        /// <summary>
        /// Takes one list of element types and one shared defaults dictionary, and returns a list
        /// of OperationResult.
        /// </summary>
        List<OperationResult> BatchCreate(List<String> elementTypes, IDictionary<string, string> defaultValues);
        OperationResult CreateTestCaseStep(int wiId, List<TestCasesStep> testCasesSteps);
        /// <summary>
        /// Alongside the work items, takes three separate lists: linked IDs, link types and
        /// comments.
        /// </summary>
        List<OperationResult> AddLinkedWorkItemInBatch(IList<IWorkItem> workItems, List<int> linkedWorkItemIdList, List<string> linkTypeList, List<string> commentsList);

        /// <summary>
        /// xmlDocument is optional and defaults to null, as it also does in GetFieldNamesOrderList
        /// and GetLabelOfField.
        /// </summary>
        bool CheckIsVisibleField(string workItemType, string fieldName, System.Xml.XmlDocument xmlDocument = null);

        List<string> GetFieldNamesOrderList(string workItemType, bool onlyHtmlFields, System.Xml.XmlDocument xmlDocument = null);
        int GetRoundTripCount();
        /// <summary>
        /// The round-trip count is an int, while the round-trip time is a long.
        /// </summary>
        long GetRoundTripTime();


        string GetLabelOfField(string workItemType, string name, System.Xml.XmlDocument xmlDocument = null);

        List<TestConfigModel> GetTestConfigurationModels();

        /// <summary>
        /// Test configurations are reachable both through GetTestConfigurationModels, as
        /// TestConfigModel entries, and through this property, as TestConfigurationInfo entries.
        /// </summary>
        List<TestConfigurationInfo> TestConfiguration { get; }

        string GetQueryCount(TraceabilityMatrixQueryTypeField tmCustomField);

        /// <summary>
        /// These two counts are returned as strings, while both GetQueryCountForWIDirectLink
        /// overloads return int.
        /// </summary>
        string GetQueryCountForWIType(TraceabilityMatrixCustomeFields tmCustomFields);

        int GetQueryCountForWIDirectLink(List<int> WiId);
        /// <summary>
        /// One overload takes a list of IDs, this one a single string.
        /// </summary>
        int GetQueryCountForWIDirectLink(string WiId);

        bool HasRepoCreated { get; }

        /// <summary>
        /// Same out-parameter signature as the one on ITFSClient.
        /// </summary>
        bool GetTfsUserByWIFieldProperty(object property, out TfsUserInfo tfsUserInfo);
        
        torneTo.Web.Common.Entities.AttachmentInfo GetTestResultAttachmentContent(int runId, int resultId, int attachmentId);
        /// <summary>
        /// Takes an access token and a server URI as arguments, together with the names of the
        /// fields to write, and returns a list of OperationResult.
        /// </summary>
        List<OperationResult> UpdateFieldsRestAPI(IList<IWorkItem> serverElements, string oAuthAccessToken, string serverUri, List<string> fieldsToUpdate);

        /// <summary>
        /// Unlike GetTestCaseCollectionFromTestProject, fetchSubSharedSteps has no default here.
        /// </summary>
        TestCaseDetailedInfo GetTestStep(int testCaseID, int revisionID, bool fetchSubSharedSteps);
        /// <summary>
        /// withPagesInfo defaults to false.
        /// </summary>
        WorkItemLayoutInfo GetWorkItemLayoutInfo(string workItemType, bool withPagesInfo = false);

        Guid GetCurrentProcessTemplateGuid();

        /// <summary>
        /// processTemplateGuid has the same Guid type that GetCurrentProcessTemplateGuid returns,
        /// so that result can be passed straight in.
        /// </summary>
        List<string> GetMultiValueControlBindedFieldsName(string workItemName, Guid processTemplateGuid);
        /// <summary>
        /// Takes an Int32 plan ID and returns the suites as ItemHierarchy entries.
        /// </summary>
        List<torneTo.Web.Common.Entities.ItemHierarchy> GetSuitesAsTreeViewByPlanId(Int32 planId);

        List<string> GetCategorySpecificWorkItemTypes(string category);

        TestRunInputParameter GetTestApiConfigurationofOrganization();

        OperationResult CopyTestPlan(CopyTestPlanParam copyTestPlanParam);

        /// <summary>
        /// isRefresh has no default, and the method returns nothing.
        /// </summary>
        void UpdateWiFields(bool isRefresh);

        /// <summary>
        /// Uses the same tuple shape as GetWorkItemsUpdateIds, but useCacheUpdates has no default
        /// and the result is a single UpdateInfoCollection.
        /// </summary>
        UpdateInfoCollection GetWorkItemsUpdateByAsOfDate(List<Tuple<int, DateTime, int?, DateTime?>> workItemInfo, bool useCacheUpdates);
    }

}
