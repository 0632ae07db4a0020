/*
 * Declares capability contracts that a UI component can implement, one per kind of operation:
 * copying files, counting items, running jobs, connecting to a project, rollback, search,
 * smart-report export, suggestions, versions and work-item management. Most members come in
 * Before/After pairs that return OperationResult. In each pair the Before member takes the inputs
 * of a request (a type, a title, ids or custom data), and the After member takes the result
 * object, such as CopyFileResult, TargetServerInfo or a WorkItemInfoCollection. The asynchronous
 * members return their result collections in a Task instead of an OperationResult. A component can
 * implement any subset, since no interface depends on another.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using torneTo.Web.Common;

namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// BeforeCopyFile takes no input, so the only copy details a component receives come from the
    /// CopyFileResult passed to AfterCopyFile.
    /// </summary>
    public interface ICopyable
    {
        OperationResult BeforeCopyFile();
        OperationResult AfterCopyFile(CopyFileResult copyFileResult);
    }

    public interface ICountableComponent
    {
        /// <summary>
        /// Unlike the hook pairs, this is a single asynchronous query that returns a
        /// CountableComponentResult.
        /// </summary>
        Task<CountableComponentResult> GetItemsCount(string customData);
    }

    public interface IJobManagement
    {
        OperationResult BeforeStartJob(string data, string operation);
        /// <summary>
        /// All three job members share the data and operation strings. Only AfterJob also receives
        /// a result, the service operation job GUID and client data; JobError gets no result.
        /// </summary>
        OperationResult AfterJob(string data, string result, string operation, string serviceOperationJobGuid, string clientData);
        OperationResult JobError(string data, string operation);
    }

    public interface IProjectConnection
    {
        OperationResult BeforeLoginToProject(string customData);
        /// <summary>
        /// The Before member sees only the custom data string, while the After member receives a
        /// TargetServerInfo.
        /// </summary>
        OperationResult AfterLoginToProject(TargetServerInfo targetServerInfo);
    }

    public interface IRollbackable
    {
        OperationResult BeforeRollback();
        OperationResult AfterRollback(RollbackVersionResult rollbackVersionResult);
    }

    public interface ISearchableComponent
    {
        /// <summary>
        /// The second argument names the searchable component that the title search is for, so one
        /// implementer can serve several components.
        /// </summary>
        Task<SearchItemCollection> SearchByTitle(string searchItem, string searchableComponemtName);
    }

    public interface ISmartReportGenerator
    {
        /// <summary>
        /// The optional parameters default to false, false and null. C# compiles these defaults
        /// into each call site, and a call made through this interface uses the interface's
        /// defaults, not the implementer's, so changing them affects only callers that are
        /// recompiled.
        /// </summary>
        OperationResult GetSmartReportExportResult(string data, string component, string tokenKey, float timeZoneOffset, string parameters, bool isGetHtml = false, bool isAllowedTestApiWork = false, LicenseInfo licInfo = null);
        OperationResult GetSmartReportCount(string data, string component);
    }

    public interface ISuggestionComponent
    {
        Task<WorkItemSearchResultCollection> SuggestByTitle(string searchItem);
        /// <summary>
        /// Both suggestion members take the search text as a string, including SuggestById, so
        /// turning it into a number is left to the implementer.
        /// </summary>
        Task<WorkItemSearchResultCollection> SuggestById(string searchItem);
    }

    public interface IVersionable
    {
        /// <summary>
        /// Of the version hooks, only AfterVersionComparision and AfterOpenVersion receive data, a
        /// content string; all other members take no arguments.
        /// </summary>
        OperationResult BeforeGetVersionCollection();
        OperationResult AfterGetVersionCollection();
        OperationResult BeforeDeleteVersion();
        OperationResult AfterDeleteVersion();
        OperationResult BeforeVersionComparision();
        OperationResult AfterVersionComparision(string contentData);
        OperationResult BeforeOpenVersion();
        OperationResult AfterOpenVersion(string contentData);
        OperationResult BeforeCreateVersion();
        OperationResult AfterCreateVersion();
    }

    public interface IWIManagment
    {
        /// <summary>
        /// Direct creation and creation from work-item mapping have identical signatures, so an
        /// implementer tells the two paths apart only by which method is called.
        /// </summary>
        OperationResult BeforeCreateWorkItem(string wiType, string wiTitle, string customData);
        OperationResult AfterCreateWorkItem(WorkItemInfo workItemInfo, string customData);
        OperationResult BeforeCreateWorkItemFromWorkItemMapping(string wiType, string wiTitle, string customData);
        OperationResult AfterCreateWorkItemFromWorkItemMapping(WorkItemInfo workItemInfo, string customData);
        OperationResult BeforeCreateLinkedWorkItem(string wiType, string wiTitle, string linkType, string workitemId);
        OperationResult AfterCreateLinkedWorkItem(string wId, string linkedWid, string linkType, WorkItemInfo workItemInfo, LinkInfoCollection linkInfoCollection);
        /// <summary>
        /// Work-item ids are mixed in type here: the ids to link form a List&lt;int&gt;, while the
        /// target workitemId is a string.
        /// </summary>
        OperationResult BeforeCreateLinkToExistingWorkItem(List<int> workitemIds, string workitemId);
        OperationResult AfterCreateLinkToExistingWorkItem(LinkedWorkItemCollectionModel workItemCollection, string linkType, string wId);
        /// <summary>
        /// This Before member takes no arguments; the work-item id, the linked ids and the link
        /// type reach only AfterDeleteLinkBetweenWorkItems.
        /// </summary>
        OperationResult BeforeDeleteLinkBetweenWorkItems();
        OperationResult AfterDeleteLinkBetweenWorkItems(string wId, List<int> linkedWid, string linkType);
        OperationResult BeforeGetAllLinkedWorkItemsWithPage(string wId);
        OperationResult AfterGetAllLinkedWorkItemsWithPage(AllLinkInfoParam allLinkInfoParam);
        OperationResult BeforeGetWorkItemByIds(List<int> workItemIds, string customData);
        OperationResult AfterGetWorkItemByIds(WorkItemInfoCollection workItemCollection, string customdata);
        OperationResult BeforeGetWorkItemByRevisions(List<int> workItemIds, List<int> revisions, string customData);
        OperationResult AfterGetWorkItemByRevisions(WorkItemInfoCollection workItemCollection, string customdata);
        OperationResult BeforeGetWorkItemByTitle(string title);
        OperationResult AfterGetWorkItemByTitle(WorkItemInfoCollection workItemInfoCollection);
        /// <summary>
        /// There are two query paths: one by a query GUID and one by a query string. Both return a
        /// WorkItemInfoCollection to their After member.
        /// </summary>
        OperationResult BeforeGetWorkItemsByQuery(string queryGuid);
        OperationResult AfterGetWorkItemsByQuery(WorkItemInfoCollection workItemInfoCollection);
        OperationResult BeforeGetWorkItemsByQueryString(string queryString);
        OperationResult AfterGetWorkItemsByQueryString(WorkItemInfoCollection workItemInfoCollection);
        OperationResult BeforeGetWorkItemByCreateDate();
        OperationResult AfterGetWorkItemByCreateDate(WorkItemInfoCollection workItemInfoCollection);
        /// <summary>
        /// From here on, every Before member takes no arguments, and only
        /// AfterGetWorkItemByRevision and AfterPublishUseCase receive data, a WorkItemInfo.
        /// </summary>
        OperationResult BeforeGetWorkItemByRevision();
        OperationResult AfterGetWorkItemByRevision(WorkItemInfo workItemInfo);
        OperationResult BeforePublishUserStory();
        OperationResult AfterPublishUserStory();
        OperationResult BeforePublishUseCase();
        OperationResult AfterPublishUseCase(WorkItemInfo workItemInfo);
        OperationResult BeforeCreateTestCase();
        OperationResult AfterCreateTestCase();
        OperationResult BeforeGetWorkitemQueryType();
        OperationResult AfterGetWorkitemQueryType();
        OperationResult BeforeGetQueryWorkItemsCount();
        OperationResult AfterGetQueryWorkItemsCount();
        OperationResult BeforeAddHyperlinkToWorkItem();
        OperationResult AfterAddHyperlinkToWorkItem();
    }
}
