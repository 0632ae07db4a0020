/*
 * Contract for the baseline store. It creates baselines from a query string or from prepared field
 * dictionaries, lists them, fetches or renames one by label, and copies them. Work items can be
 * fetched by query string, saved query Guid, id list, or id list as of a given DateTime. The
 * comparison methods cover two baselines, one baseline against the current state, a report form,
 * single work items and link lists, and each reports its outcome through OperationResult.
 */
using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using torneTo.Web.Persistence.Interfaces;

namespace torneTo.Web.Persistence
{
    public interface IBaselinePersistance
    {
        OperationResult CreateBaseLine(string baseLineLabel, string queryString);
        OperationResult CreateBaseLine(string baseLineLabel, IList<IDictionary<string, object>> workItemsParam);
        IBaselineCollection GetAllBaselines();
        IBaseline GetBaseline(string label);
        IWorkItemInfoCollection GetWorkItems(string queryString);
        IWorkItemInfoCollection GetWorkItems(IList<int> workItemIds);
        /// <summary>
        /// All four work item arguments are typed object, so callers must pass the representation
        /// the implementation expects; each side comes with its next revision and its baseline
        /// creation time.
        /// </summary>
        OperationResult ExecuteWorkItemComparison(object firstWorkItem, object firstWorkItemOfNextRev, object secondWorkItem, object secondWorkItemOfNextRev, String part, DateTime firstBaselineCreationTime, DateTime secondBaselineCreationTime, bool comparingWithCurrentVersion);
        OperationResult ExecuteBaselineComparison(string firstBaseLineLabel, string secondBaseLineLabel);
        OperationResult ExecuteBaselineComparisonWithCurrentState(string baseLineLabel);
        IWIQueryFolderCollection GetQueries();
        IWorkItemInfoCollection GetWorkItems(Guid queryId);
        /// <summary>
        /// When workItemRevIds is omitted it defaults to null.
        /// </summary>
        OperationResult GetCoreWorkItems(List<int> workItemIds, List<int> workItemRevIds = null);
        IRevisionInfoCollection GetAllRevisionInfo(int workItemId);
        OperationResult ExecuteBaselineComparisonForReport(string firstBaseLineLabel, string secondBaseLineLabel, bool isSumarize, bool showAllWorkItems);
        OperationResult DownloadFileFromTfsServer(Uri fileUri, string downloadPath);
        OperationResult DownloadFileFromTfsServerAsStream(Uri fileUri);
        OperationResult CopyBaseline(IDictionary<string, object> copyBaselineParams);
        /// <summary>
        /// Each link is described by a string-to-string dictionary, and each side is a list of such
        /// dictionaries.
        /// </summary>
        OperationResult ExecuteWorkItemLinksComparison(List<Dictionary<string, string>> firstLinkInfoCollection, List<Dictionary<string, string>> secondLinkInfoCollection);
        bool IsFileExistsOnServer(string fileName);
        IWorkItemInfoCollection GetWorkItemsByDateTime(IList<int> workItemIds, DateTime dateTime);
        OperationResult RenameBaseline(string oldBaselineLable, string newBaselineLable);
    }
}
