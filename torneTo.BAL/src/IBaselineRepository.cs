/*
 * Declares the contract of the baseline store: creating, copying and reading baselines, fetching
 * work items, revisions and queries, and comparing baselines with each other or with the current
 * state, in paged, counting and report forms. Most members answer with an OperationResult, two of
 * them wrapped in tasks. The partial interface continues in a second part.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using torneTo.Web.Common.Entities.Report;

namespace torneTo.BAL
{
    /// <summary>
    /// The baseline operations that the services call on BaselineRepository.
    /// </summary>
    public partial interface IBaselineRepository
    {
        /// <summary>
        /// Every parameter from addHyperLink on is optional. All of them default to false or null
        /// except isLinksStoreInMongo, so omitting that one passes true.
        /// </summary>
        Task<OperationResult> CreateBaseLine(string baseLineLabel, string parentFolderPath, string serverUrl, string collectionName, string projectUri, string rootFolder, string teamName, string teamGuid, string projectName, WorkItemInfoCollection workItemInfos, WorkItemRevisionRelationCollection selectSourceWids, BaselineProperties properties, double tzOffset, bool bindWithReview, int reviewId, string reviewItemUrl, string reviewTitle, Baseline sourceBaseline, Baseline sourceBaselineGet, bool addHyperLink = false, string hyperLinkForBaselineWorkItems = null, bool isCopiedBaseline = false, bool isGetLatestLinks = false, bool isDirectLinksExistsPropertyValueInMongoDB = false, bool isLinksStoreInMongo = true);

        /// <summary>
        /// tzOffset defaults to double.NaN rather than 0, so an implementation can tell an omitted
        /// offset from a real offset of zero.
        /// </summary>
        Baseline GetBaseline(string label, double tzOffset = double.NaN);

        /// <summary>
        /// There are three overloads: by query text, by a list of ids, and by ids with matching
        /// revisions. shouldGetUpdateID and useCacheUpdates default to false.
        /// </summary>
        WorkItemInfoCollection GetWorkItems(string queryString);

        WorkItemInfoCollection GetWorkItems(IList<int> workItemIds, bool shouldGetUpdateID = false, bool useCacheUpdates = false);

        WorkItemInfoCollection GetWorkItems(List<int> workItemIds, List<int> revisions);

        /// <summary>
        /// Each work item is passed as object together with its next revision. The trailing options
        /// default to false, null or 0, and tzoffset here is a float while GetBaseline takes a
        /// double.
        /// </summary>
        OperationResult ExecuteWorkItemComparison(string componentName, object firstWorkItem, object firstWorkItemOfNextRev, object secondWorkItem, object secondWorkItemOfNextRev, MatchLinkTimeToFileCreationTime matchLinkTimeToFileCreationTime, string part, DateTime firstBaselineCreationTime, DateTime secondBaselineCreationTime, bool comparingWithCurrentVersion, bool existsInFirstBaseline, bool existsInSecondBaseline, string firstBaselineName, string secondBaselineName, bool isCompareProperties = false, bool isShowAllFields = false, bool isContextualLinkComparison = false, WorkItemInfoCollection allBaselineWorkItemsInfoCollection = null, WorkItemsDirectLinksInfo workItemsDirectLinksInfo = null, bool isShowRevisionInfoOnly = false, float tzoffset = 0, WorkItemPropertiesCollection layoutProperties = null, bool useFirstWiAsofLinks = false, bool useSecondWiAsofLinks = false, bool compareVersions = false);

        OperationResult ExecuteBaselineComparison(string firstBaseLineLabel, string secondBaseLineLabel, int pageNumber, int pageSize, bool isContextualComparison);

        OperationResult ExecuteBaselineComparisonCount(string firstBaseLineLabel, string secondBaseLineLabel);

        OperationResult ExecuteBaselineComparisonQueryTypeCount(string firstBaseLineLabel, string secondBaseLineLabel);

        OperationResult ExecuteBaselineQueryComparison(string firstBaseLineLabel, string secondBaseLineLabel, int pageNumber, int pageSize, bool isContextualComparison);

        /// <summary>
        /// Of the three overloads, this one pages by number and size and names the compared
        /// baseline type. The other two take an index range, the grid data and the persistence
        /// server to use, one with a single label and one with two labels.
        /// </summary>
        OperationResult ExecuteBaselineComparisonWithCurrentState(string baseLineLabel, int pageNumber, int pageSize, bool isContextualComparison, string comparedBaselineType);

        OperationResult ExecuteBaselineComparisonWithCurrentState(string baseLineLabel, int firstIndex, int lastIndex, BaselineWorkItemComparisonResultCollection gridData, IPersistenceServer persistenceServer);

        OperationResult ExecuteBaselineComparisonWithCurrentState(string firstBaseLineLabel, string SecondBaseLineLabel, int firstIndex, int lastIndex, BaselineWorkItemComparisonResultCollection gridData, IPersistenceServer persistenceServer);

        OperationResult ExecuteQueryBaselineComparisonWithCurrentState(string firstBaseLineLabel, string SecondBaseLineLabel, int firstIndex, int lastIndex, BaselineWorkItemComparisonResultCollection gridData, IPersistenceServer persistenceServer);

        WIQueryFolderCollection GetQueries(string accessTokenKey, bool onlyFlat);

        OperationResult GetCoreWorkItems(List<int> workItemIds, List<int> workItemRevIds = null);

        RevisionInfoCollection GetAllRevisionInfo(int workItemId, float tzoffset = 0);

        /// <summary>
        /// totalThreadCount is passed by ref, so the implementation can change the caller's
        /// counter. The Query variant below has the same shape, but isContextualComparison has no
        /// default there.
        /// </summary>
        OperationResult ExecuteBaselineComparisonForReport(string firstBaseLineLabel, string secondBaseLineLabel, bool isSumarize, bool showAllWorkItems, List<int> deletedWorkItemIds, WorkItemInfoCollection totalInfoCollection, string accessTokenKey, WorkItemComparisionResultForRedis redisResult, ref int totalThreadCount, bool isContextualComparison = false, List<int> filteredWIs = null);

        OperationResult ExecuteQueryBaselineComparisonForReport(string firstBaseLineLabel, string secondBaseLineLabel, bool isSumarize, bool showAllWorkItems, List<int> deletedWorkItemIds, WorkItemInfoCollection totalInfoCollection, string accessTokenKey, WorkItemComparisionResultForRedis redisResult, ref int totalThreadCount, bool isContextualComparison, List<int> filteredWIs = null);

        OperationResult ExecuteBaselineReportGeneration(string firstBaseLineLabel, bool showAllWorkItems);

        /// <summary>
        /// copyBaselineParams is a loose name-to-object dictionary, so the compiler checks neither
        /// its keys nor its value types. The copy is made against targetProjectPersistenceServer.
        /// </summary>
        Task<OperationResult> CopyBaseline(IDictionary<string, Object> copyBaselineParams, IPersistenceServer targetProjectPersistenceServer, string accessTokenKey, bool isReuseBaseline = false);

        bool IsFileExistsOnServer(string fileName);

        /// <summary>
        /// Takes an IBaselineRepository argument even though it is itself a member of one, so the
        /// repository used may differ from the one called. tzOffset defaults to 0.
        /// </summary>
        string GetReportHtmlOfBaselineTypeSmartSection(IBaselineRepository baselineRepository, SmartSection smartSection, float tzOffset = 0);
    }
}
