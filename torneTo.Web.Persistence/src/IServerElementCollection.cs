using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using System;
using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Basic interface for a server element collection
    /// Implements basics for filling, querying and updating server elements from and to the data store
    /// </summary>
    public interface IServerElementCollection : IReadOnlyList<IServerElementBase> {

        /// <summary>
        /// Create a new element of a certain type
        /// </summary>
        /// <param name="elementType"></param>
        /// <returns>Returns the response fo web api</returns>
        OperationResult Create(string elementType);

        /// <summary>
        /// Deletes the element with the specified id
        /// </summary>
        /// <param name="id"></param>
        /// <returns>Returns the response fo web api</returns>
        OperationResult Delete(int id);

        /// <summary>
        /// Create a new element of a certain type
        /// </summary>
        /// <param name="elementType"></param>
        /// <param name="defaultValues"></param>
        /// <returns>Returns the response fo web api</returns>
        OperationResult Create(string elementType, IDictionary<string, string> defaultValues);

        /// <summary>
        /// Create a new element of a certain type
        /// </summary>
        /// <param name="elementType"></param>
        /// <param name="refreshCache"></param>
        /// <returns>Returns the response fo web api</returns>
        OperationResult Create(string elementType, bool refreshCache);

        /// <summary>
        /// Gets a server element by it's ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        IServerElementBase this[string id] { get; }

        /// <summary>
        /// Get the server elements from an element type
        /// </summary>
        /// <param name="elementType"></param>
        /// <returns></returns>
        IServerElementBase[] Get(string elementType);
        /// <summary>
        /// Returns a single element at the given revision. skipWiOfflineVersion makes the lookup
        /// ignore any locally held offline version of the work item. anyProject widens the search
        /// beyond the current project. Callers that need the update id should use the other
        /// overload, because this one has no shouldGetUpdateID parameter.
        /// </summary>
        IServerElementBase Get(int id, int rev, bool skipWiOfflineVersion, bool anyProject);
        /// <summary>
        /// Returns a single element at its current state. getAllLatest and the optional queryString
        /// shape how the element is fetched. shouldGetUpdateID defaults to true, so each call also
        /// resolves the update id unless the caller turns it off. Pass false where the update id is
        /// not needed, to avoid that extra work.
        /// </summary>
        IServerElementBase Get(int id, bool skipWiOfflineVersion, bool anyProject, bool getAllLatest, string queryString = null, bool shouldGetUpdateID = true);

        /// <summary>
        /// Fetches several elements at chosen revisions. ids and revisions are parallel arrays, so
        /// revisions[i] is taken as the revision of ids[i], and both arrays are expected to have
        /// the same length. For example, ids {10, 12} with revisions {3, 5} asks for item 10 at
        /// revision 3 and item 12 at revision 5. shouldGetUpdateID defaults to true, as in the
        /// single-item Get.
        /// </summary>
        IServerElementBase[] GetItems(int[] ids, int[] revisions, bool skipWiOfflineVersion, bool anyProject, bool shouldGetUpdateID = true);

        /// <summary>
        /// Get Work Item Details in Batch.
        /// </summary>
        /// <param name="ids">contains ids</param>
        /// <param name="revisions">contains Revision</param>
        /// <param name="skipWiOfflineVersion">will skip the workitem in offline mode </param>
        /// <param name="anyProject">will search workitem any project</param>
        /// <param name="shouldGetUpdateID">flag set to true will get the update id for the work item</param>
        /// <returns>Task containing generic list of I Server Element</returns>
        System.Threading.Tasks.Task<List<IServerElement>> GetItemsInBatchAsync(int[] ids, int[] revisions, bool skipWiOfflineVersion, bool anyProject, bool shouldGetUpdateID = true);

        /// <summary>
        /// Get Work Item Individually
        /// </summary>
        /// <param name="ids">contains ids</param>
        /// <param name="revisions">contains Revision</param>
        /// <param name="skipWiOfflineVersion">will skip the workitem in offline mode </param>
        /// <param name="anyProject">will search workitem any project</param>
        /// <returns>Task of IServerElement base</returns>
        System.Threading.Tasks.Task<IServerElementBase[]> GetItemsIndividuallyAsync(int[] ids, int[] revisions, bool skipWiOfflineVersion, bool anyProject);

        /// <summary>
        /// Checks a list of virtual work item definitions against the test API before they are
        /// used. The bool result reports whether the list passed. Call it before GetVirtualItems
        /// when the definitions come from user configuration.
        /// </summary>
        bool ValidationForTestApi(List<VirtualWorkItemDefinition> virtualWorkItemDefinition);

        /// <summary>
        /// Builds virtual work items from a single definition for the given work item ids.
        /// isSkipTestCase lets the caller leave test case data out of the result.
        /// dateTimePatternInfo is optional and defaults to null, so callers that do not pass a
        /// pattern get whatever default formatting the implementation applies.
        /// </summary>
        List<IServerElement> GetVirtualItems(VirtualWorkItemDefinition virtualWorkItemDefinition, List<int> ids, bool isSkipTestCase = false, DateTimePatternInfo dateTimePatternInfo = null);

        /// <summary>
        /// Gets an element
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        IServerElementBase[] Get(int[] id);

        /// <summary>
        /// Gets elements
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="skipWiOfflineVersion"></param>
        /// <param name="anyProject"></param>
        /// <param name="getAllLatest"></param>
        /// <param name="queryString"></param>
        /// <param name="shouldGetUpdateID">flag set to true will get the update id for the work item</param>
        /// <returns></returns>
        IServerElementBase[] Get(int[] ids, bool skipWiOfflineVersion, bool anyProject, bool getAllLatest, string queryString = null, bool shouldGetUpdateID = true, bool useCacheUpdates = true);
        /// <summary>
        /// Point-in-time overload of Get. Elements are returned as they stood at asOf rather than
        /// at their latest state, which makes this the overload to use for historical views. It has
        /// no anyProject parameter. callFromBaseline defaults to false and should be set only when
        /// the caller is a baseline operation. shouldGetUpdateID and useCacheUpdates both default
        /// to true, as in the other Get overloads.
        /// </summary>
        IServerElementBase[] Get(int[] ids, bool skipWiOfflineVersion, bool getAllLatest, DateTime asOf, bool shouldGetUpdateID = true, bool useCacheUpdates = true, bool callFromBaseline = false);

        /// <summary>
        /// Gets elements by running a specific query
        /// </summary>
        /// <param name="queryString">OData query for filtering the data</param>
        /// <param name="shouldGetUpdateID">flag set to true will get the update id for the work item</param>
        /// <param name="isCache">For Filtering data in cache</param>
        /// <param name="top">For Setting data limit in return collection</param>
        /// <param name="useCacheUpdates">should use cache instead of api</param>
        /// <returns></returns>
        IServerElementBase[] GetByQuery(string queryString, bool transformToList = true, bool isCache = true, int top = 0, bool shouldGetUpdateID = true, bool useCacheUpdates = true);

        /// <summary>
        /// Gets query Type from given query string.
        /// </summary>
        /// <param name="queryString">valid query.</param>
        /// <returns>Query Type.</returns>
        WiQueryType GetQueryType(string queryString);

        /// <summary>
        /// Gets elements by running a specific query
        /// </summary>
        /// <param name="queryString">OData query for filtering the data</param>
        /// <param name="ids">Id to filter in the query</param>
        /// <returns></returns>
        IServerElementBase[] GetByQuery(string queryString, string ids, bool transformToList = true);

        /// <summary>
        /// Gets the element(s) from a predefined query
        /// OData expression
        /// </summary>
        /// <param name="queryId"></param>
        /// <returns></returns>
        IServerElementBase[] Get(Guid queryId, bool transformToList, bool runQueryIfExistInCurrentProject = false, string teamId = null, bool shouldGetUpdateID = true, bool useCacheUpdates = true);

        /// <summary>
        /// Returns the wi data of linked work items for backup utility
        /// </summary>
        /// <param name="queryString">Odata string</param>
        /// <returns>Operation result with linked work items details</returns>
        OperationResult GetWorkItemLinkInfo(string queryString);

        /// <summary>
        /// Get the work items links associated with ids
        /// </summary>
        /// <param name="ids">Work Items whose links needs to be fetched</param>
        /// <param name="revisions">Work Items whose links needs to be fetched</param>
        OperationResult GetWorkItemLinks(int[] ids, int[] revisions);

        /// <summary>
        /// Gets the work item based on flat query
        /// </summary>
        /// <param name="queryString"></param>
        /// <param name="shouldGetUpdateID">flag set to true will get the update id for the work item</param>
        /// <returns></returns>
        IServerElementBase[] GetByFlatQuery(string queryString, bool shouldGetUpdateID = true);

        /// <summary>
        /// Gets the test case details (test steps, parameters, test result and shared steps) of given test case ids from test project
        /// </summary>
        /// <param name="testCaseIds">test cases work item ids</param>
        /// <param name="fetchTestResults">set to true if want to fetch test results against test cases ids</param>
        /// <param name="fetchTestCaseSteps">set to true if want to fetch test steps against test cases ids</param>
        /// <param name="fetchSubSharedSteps">set true if we want to fetch TestCaseSteps for the child SharedStep</param>
        /// <param name="fetchParameterValues">set to true want to fetch test parameters values</param>
        /// <param name="fetchDetailedResult">true if detailed result required</param>
        /// <param name="revIds"> only required in tfs, if we want to fetch details of only certain revision</param>
        /// <returns>detailed test case collections</returns>
        TestCaseDetailedCollection GetTestCaseDetailsFromTestProject(List<int> testCaseIds, bool fetchTestResults, bool fetchTestCaseSteps, bool fetchSubSharedSteps = false, bool fetchParameterValues = false, bool fetchDetailedResult = false, List<int> revIds = null);

        /// <summary>
        /// Gets the test case steps, parameters, test data set.
        /// </summary>
        /// <param name="testCaseID">The test case identifier.</param>
        /// <param name="revisionID">The revision identifier.</param>
        /// <returns>Instance of TestCaseDetailedInfo</returns>
        TestCaseDetailedInfo GetTestCaseSteps(int testCaseID, int revisionID = -1);

        /// <summary>
        /// Gets the test case steps, parameters, test data set.
        /// </summary>
        /// <param name="element">The test case Identifier.</param>
        /// <returns>Instance of TestCaseDetailedInfo</returns>
        TestCaseDetailedInfo GetTestCaseStepsFromWebAPI(IServerElement element);

        /// <summary>
        /// Gets the test cases with their respective information
        /// </summary>
        /// <param name="testCaseId">Indicates the collection of test cases Ids</param>
        /// <param name="revisionId">Indicates the list of revision Ids for each test case associated</param>
        /// <param name="fetchSubSharedSteps">set true if we want to fetch TestCaseSteps for the child SharedStep</param>
        /// <returns>Gets the list of test cases information from a server</returns>
        TestCaseDetailedCollection GetTestCaseCollection(List<int> testCaseId, List<int> revisionId, bool fetchSubSharedSteps = false);

        /// <summary>
        /// To get the Shared Steps associated with a test case
        /// </summary>
        /// <param name="wiIDs">provide unique ids of Shared Steps</param>
        /// <returns></returns>
        TestCaseDetailedCollection GetSharedStepsCollection(List<int> wiIDs);

        /// <summary>
        /// Gets the Traceability Grid Data Source
        /// </summary>
        /// <param name="tmCustomField">Traceabilitty Matrix Custom Fields</param>
        /// <returns></returns>
        TraceabilityGridDataSource GetTraceabilityGridDataSource(TraceabilityMatrixQueryTypeField tmCustomField);

        /// <summary>
        /// Gets the Traceability Grid Data Source
        /// </summary>
        /// <param name="tmCustomeFields">Traceabilitty Matrix Custom Fields</param>
        /// <returns></returns>
        TraceabilityGridDataSource GetTraceabilityGridDataSource(TraceabilityMatrixCustomeFields tmCustomeFields);

        /// <summary>
        /// Gets the Horizontal Matrix Query Based Type Data Source
        /// </summary>
        /// <param name="hmQueryTypeField">Horizontal Matrix Query File Info</param>
        /// <param name="dateTimeFormat">Horizontal Matrix date format</param>
        /// <param name="tzoffset">Horizontal Matrix time zone offset</param>
        /// <param name="isTimeStampShow">Predecessor sign need to show or not</param>
        /// <returns>HorizontalMatrixDataSource</returns>
        HorizontalMatrixDataSource GetHorizontalMatrixDataSource(HorizontalMatrixQueryTypeField hmQueryTypeField, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true);

        /// <summary>
        /// Gets the Horizontal Matrix Grid Data Source
        /// </summary>
        /// <param name="hmQueryTypeField">Horizontal Matrix Query File Info</param>
        /// <param name="smartDocsFile">Smart Docs file</param>
        /// <param name="dateTimeFormat">Horizontal Matrix date format</param>
        /// <param name="tzoffset">Horizontal Matrix time zone offset</param>
        /// <param name="isTimeStampShow">Predecessor sign need to show or not</param>
        /// <returns>HorizontalMatrixDataSource</returns>
        HorizontalMatrixDataSource GetHorizontalMatrixDataSource(HorizontalMatrixQueryTypeField hmQueryTypeField, SmartDocsFile smartDocsFile, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true);

        /// <summary>
        /// Gets the Horizontal Matrix Query Based Type Data Source
        /// </summary>
        /// <param name="hmQueryTypeField">Horizontal Matrix Query File Info</param>
        /// <param name="dateTimeFormat">Horizontal Matrix date format</param>
        /// <param name="tzoffset">Horizontal Matrix time zone offset</param>
        /// <param name="isTimeStampShow">Predecessor sign need to show or not</param>
        /// <returns></returns>
        HorizontalMatrixDataSource GetHorizontalMatrixQueryBasedTypeDataSource(List<HorizontalMatrixQueryBasedTypeField> hmQueryTypeField, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true);

        /// <summary>
        /// Gets the Traceability Grid Data Source Custom Type
        /// </summary>
        /// <param name="hmCustomFields">Horizontal Matrix Custom Fields</param>
        /// <param name="dateTimeFormat">Horizontal Matrix date format</param>
        /// <param name="tzoffset">Horizontal Matrix time zone offset</param>
        /// <param name="isTimeStampShow">Predecessor sign need to show or not</param>
        /// <returns></returns>
        HorizontalMatrixDataSource GetHorizontalMatrixDataSource(List<HorizontalMatrixCustomField> hmCustomFields, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true);

        /// <summary>
        /// Gets the Horizontal Matrix Test Reporting
        /// </summary>
        /// <param name="hmCustomFields">Horizontal Matrix Custom Fields</param>
        /// <param name="dateTimeFormat">Horizontal Matrix date format</param>
        /// <param name="tzoffset">Horizontal Matrix time zone offset</param>
        /// <param name="isTimeStampShow">Predecessor sign need to show or not</param>
        /// <returns> HorizontalMatrixDataSource</returns>
        HorizontalMatrixDataSource GetHorizontalMatrixTestReporting(List<HorizontalMatrixCustomField> hmCustomFields, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true);

        /// <summary>
        /// Gets the server definition of a certain work item type
        /// </summary>
        /// <param name="workItemType"></param>
        /// <returns></returns>
        IServerElementDefinition GetDefinition(string workItemType);

        /// <summary>
        /// Updates the work item fields (Area Path, Iteration Path and Tags) in integrity for maintaining latest Updates
        /// </summary>
        /// <param name="isRefresh"></param>
        /// <returns></returns>
        void UpdateWiFields(bool isRefresh);

        /// <summary>
        /// Saves the collection of server elements
        /// </summary>
        /// <param name="serverElements">Provide collection of server elements to saved</param>
        /// <returns>Operation result</returns>
        /// <param name="shouldGetUpdateId">Should get the update id for the passed server elements</param>
        OperationResult[] BatchSave(List<IServerElement> serverElements, bool shouldGetUpdateId = true);

        /// <summary>
        /// Creates server elements of specific type in batch
        /// </summary>
        /// <param name="elementTypes">Pass the element type for creating server element</param>
        /// <returns>List of operation result containing server elements</returns>
        List<OperationResult> BatchCreate(List<string> elementTypes);

        /// <summary>
        /// Creates server elements of specific type in batch
        /// </summary>
        /// <param name="elementTypes">Pass the element type for creating server element</param>
        /// <param name="defaultValues">Store the default values of server elements in a dictionary</param>
        /// <returns>List of operation result containing server elements</returns>
        List<OperationResult> BatchCreate(List<string> elementTypes, IDictionary<string, string> defaultValues);

        /// <summary>
        /// Creates server elements of specific type in batch
        /// </summary>
        /// <param name="elementTypes">Pass the element type for creating server element</param>
        /// <param name="defaultValues">Store the default values of server elements in a dictionary</param>
        /// <returns>List of operation result containing server elements</returns>
        List<IServerElementBase> BatchCreate(string[] elementTypes, IDictionary<string, string> defaultValues);

        /// <summary>
        /// Create Test Steps for Test Cases work item.
        /// </summary>
        /// <param name="wiId">Work Item Id</param>
        /// <param name="testCasesSteps">Test Case Steps</param>
        /// <returns>Operation Result.</returns>
        OperationResult CreateTestCaseStep(int wiId, List<TestCasesStep> testCasesSteps);

        /// <summary>
        /// Save workitem and add link for linked workitem
        /// </summary>
        /// <param name="workItems">workitems to be saved</param>
        /// <param name="linkedWorkItemIdList">corresponding linked work item  ids to be created/added</param>
        /// <param name="linkTypeList">corresponding link types of linked work items</param>
        /// <param name="commentsList">comments added to the links</param>
        /// <returns>returns operation result</returns>
        List<OperationResult> AddLinkedWorkItemInBatch(List<IServerElement> workItems, List<int> linkedWorkItemIdList,
             List<string> linkTypeList, List<string> commentsList);

        /// <summary>
        /// Provide the round trip count for performance evaluation.
        /// </summary>
        /// <returns>Round trip count.</returns>
        int GetRoundTripCount();

        /// <summary>
        /// Provide the overall round trip time in milli second for performance evaluation.
        /// </summary>
        /// <returns>Round trip time.</returns>
        long GetRoundTripTime();

        /// <summary>
        /// Gets the test configurations of a testplan
        /// </summary>
        /// <returns>List of Test Configurations</returns>
        List<TestConfigurationInfo> GetTestConfigurations();

        /// <summary>
        /// Gets the test configurations models of a testplan
        /// </summary>
        List<TestConfigModel> GetTestConfigurationModels();

        /// <summary>
        /// Gets all the link types supported
        /// </summary>
        /// <returns>List of link types</returns>
        List<LinkTypeInfo> GetAllLinkTypesDefinition();

        /// <summary>
        /// Gets the traceability grid query count when pass query type
        /// </summary>
        /// <param name="tmCustomField">Traceability grid query type fields</param>
        /// <returns>query count</returns>
        string GetQueryCount(TraceabilityMatrixQueryTypeField tmCustomField);

        /// <summary>
        /// Gets the traceability grid query count when pass custom fields
        /// </summary>
        /// <param name="tmCustomFields">Traceabilitty Matrix Custom Fields</param>
        /// <returns>query count</returns>
        string GetQueryCountForWIType(TraceabilityMatrixCustomeFields tmCustomFields);

        /// <summary>
        /// Gets the traceability grid query count for wi direct links
        /// </summary>
        /// <param name="workItemIdCollection">Traceabilitty Matrix Custom Fields</param>
        /// <returns>query count</returns>
        int GetQueryCountForWIDirectLink(List<int> workItemIdCollection);
        /// <summary>
        /// Same count as the List&lt;int&gt; overload above, but the work items are selected by a
        /// query string instead of an explicit list of ids. Use it when the set of items is easier
        /// to express as a query than to enumerate.
        /// </summary>
        int GetQueryCountForWIDirectLink(string workItemIdQuery);
        /// <summary>
        /// Gets Attachment details.
        /// </summary>
        ///<param name="runId">runId for which attchment are fetch</param>
        ///<param name="resultId">Result Id</param>
        ///<param name="attachmentId">attachmentId</param>
        /// <returns>Attachment Content info</returns>
        AttachmentInfo GetTestResultAttachmentContent(int runId, int resultId, int attachmentId);

        /// <summary>
        /// Update fields using REST API
        /// </summary>
        /// <param name="serverElements"> server element </param>
        /// <param name="oAuthAccessToken">OAuth Access Token</param>
        /// <param name="serverUri">Server URI</param>
        /// <param name="fieldsToUpdate">List of FieldNames that need to be updated</param>
        /// <returns>Json Error Code - ex. 404</returns>
        List<OperationResult> UpdateFieldsRestAPI(List<IServerElement> serverElements,string oAuthAccessToken, string serverUri, List<string> fieldsToUpdate);
        /// <summary>
        /// Point-in-time version of GetWorkItemLinks. The links are returned as they stood at asof
        /// for each of the given ids. Unlike GetWorkItemLinks, it takes no revisions array, so asof
        /// alone decides which state of each item is used.
        /// </summary>
        OperationResult GetWorkItemLinksByAsOf(int[] ids, DateTime asof);

        /// <summary>
        /// Resolves the update id of one work item from its revisedDate. revisionId defaults to -1
        /// and asofDateTime defaults to default(DateTime), which is DateTime.MinValue. Both
        /// defaults act as "not supplied" markers. A caller that passes a real date equal to
        /// MinValue cannot be told apart from one that passed nothing, so avoid relying on that
        /// value.
        /// </summary>
        int GetWorkItemUpdateId(int workItemId, DateTime revisedDate, int revisionId = -1, DateTime asofDateTime = default(DateTime));
        /// <summary>
        /// Same lookup and the same default markers as GetWorkItemUpdateId, but it returns the
        /// whole update record instead of only its id. Use it when the caller needs the update
        /// details, not just the identifier.
        /// </summary>
        UpdateInfo GetWorkItemUpdate(int workItemId, DateTime revisedDate, int revisionId = -1, DateTime asofDateTime = default(DateTime));

        /// <summary>
        /// Gets Test Suites By Plan Id
        /// </summary>
        /// <param name="planId">Test Plan Id</param>
        /// <returns></returns>
        List<ItemHierarchy> GetTestSuitesByPlanId(int planId);

        /// <summary>
        /// Gets the Work Item Updates Id based on given workitems and updateid
        /// </summary>
        /// <param name="workItemUpdateIdInfoCollection">parameter list need to retrieve the details of the workitems. The inforamtion of the parameter is worktiemid/workitemupdateid tuplelist</param>
        /// <returns>Collection of Work Item and List of updated Ids</returns>
        List<WorkItemUpdateIdCollection> GetWorkItemLinksByUpdateId(List<Tuple<int, int>> workItemUpdateIdInfoCollection);

        /// <summary>
        /// Gets the Work Item Updates Id between given updateid
        /// </summary>
        /// <param name="workItemUpdateIdInfoCollection">parameter list need to retrieve the details of the workitems. The inforamtion of the parameter is worktiemid/workitemupdateid/TargetworkitemUpdateid tuplelist</param>
        /// <returns></returns>
        List<WorkItemUpdateIdCollection> GetWorkItemLinksBetweenUpdateIds(List<Tuple<int, int, int>> workItemUpdateIdInfoCollection);

        /// <summary>
        /// Gets category or configuration specific workitem types
        /// </summary>
        /// <param name="category">specific configuration category</param>
        /// <returns></returns>
        List<string> GetCategorySpecificWorkItemTypes(string category);

        /// <summary>
        /// Gets the test api configuration of the organization
        /// </summary>
        /// <returns></returns>
        TestRunInputParameter GetTestApiConfigurationofOrganization();

        /// <summary>
        /// Gets the updates based on updateId in ascending order
        /// </summary>
        /// <param name="workItemId">Work item Id</param>
        /// <param name="fetchedLatest">Determine whether to fetch all updates from server or fetch only updates that have been exceeded the cache's latest update</param>
        /// <returns>Returns the collection of updateinfo </returns>
        UpdateInfoCollection GetUpdates(int workItemId, bool fetchedLatest = false, bool isSmartView = false);

        /// <summary>
        /// Gets the update
        /// </summary>
        /// <param name="workItemId">Work item Id</param>
        /// <param name="updateId">Update Id</param>
        /// <returns>Returns update in UpdateInfo</returns>
        UpdateInfo GetUpdate(int workItemId, int updateId);

        /// <summary>
        /// Get the work item update Id in bulk.
        /// </summary>
        /// <param name="workItemInfo">Key - List of work item Id, Value - Update maintained in history, Tuple item1 - date and time of work item, item2 - revision id of the work item, item3 - update id</param>
        /// <param name="useCacheUpdates">Use Cache Fetched Updates</param>
        /// <returns>Updates of work items.</returns>
        Dictionary<int, int> GetWorkItemsUpdateIds(List<Tuple<int, DateTime, int?, DateTime?>> workItemInfo, bool useCacheUpdates = true);

        /// <summary>
        /// Copy Test Plan to one team project to another.
        /// </summary>
        /// <param name="copyTestPlanParam">copyTestPlanParam description.</param>
        /// <returns>Operation Result.</returns>
        OperationResult CopyTestPlan(CopyTestPlanParam copyTestPlanParam);

        /// <summary>
        /// Gets the teamproject is gitproject or not
        /// </summary>
        bool IsGitProject { get; }

        /// <summary>
        /// Gets the updates based on updateId in ascending order
        /// </summary>
        /// <param name="workItemInfo">Key - List of work item Id, Value - Update maintained in history, Tuple item1 - date and time of work item, item2 - revision id of the work item, item3 - update id</param>
        /// <param name="useCacheUpdates">Use Cache Fetched Updates</param>
        /// <returns>Updates of work items.</returns>
        UpdateInfoCollection GetWorkItemsUpdateByAsOfDate(List<Tuple<int, DateTime, int?, DateTime?>> workItemInfo, bool useCacheUpdates);
    }
}
