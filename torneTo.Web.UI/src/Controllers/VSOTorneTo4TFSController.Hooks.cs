/*
 * Implements the IWIManagment hooks that the work-item searches call before and after each service
 * call. Every hook builds a new Success result and ignores its arguments, so nothing is checked or
 * changed around the operations. The methods are explicit interface implementations, so they are
 * reached only through an IWIManagment reference, as WorkItemManagementController holds one.
 */
using System.Collections.Generic;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;

namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// The work-item hooks the extension host does not act on: like its other hooks, each lets the
    /// operation go ahead.
    /// </summary>
    public partial class VSOTorneTo4TFSController
    {
        /// <summary>
        /// Explicit implementation: it is not callable on the controller's own type, only through
        /// the interface.
        /// </summary>
        OperationResult IWIManagment.AfterCreateLinkToExistingWorkItem(LinkedWorkItemCollectionModel workItemCollection, string linkType, string wId)
        {
            // A fresh result is built for each call, so callers cannot affect later calls through
            // the returned object.
            return new OperationResult(OperationStatusTypes.Success);
        }

        OperationResult IWIManagment.AfterCreateLinkedWorkItem(string wId, string linkedWid, string linkType, WorkItemInfo workItemInfo, LinkInfoCollection linkInfoCollection)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// This hook takes no arguments, so it knows nothing about the test case being created.
        /// </summary>
        OperationResult IWIManagment.AfterCreateTestCase()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        OperationResult IWIManagment.AfterCreateWorkItem(WorkItemInfo workItemInfo, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        OperationResult IWIManagment.AfterCreateWorkItemFromWorkItemMapping(WorkItemInfo workItemInfo, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        OperationResult IWIManagment.AfterDeleteLinkBetweenWorkItems(string wId, List<int> linkedWid, string linkType)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// WorkItemManagementController.GetAllLinkedWorkItems calls this only when the links call
        /// answered, and passes the answered AllLinkInfoParam.
        /// </summary>
        OperationResult IWIManagment.AfterGetAllLinkedWorkItemsWithPage(AllLinkInfoParam allLinkInfoParam)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// When the creation-date search fails, the collection passed here is null; the hook does
        /// not read it.
        /// </summary>
        OperationResult IWIManagment.AfterGetWorkItemByCreateDate(WorkItemInfoCollection workItemInfoCollection)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        OperationResult IWIManagment.AfterGetWorkItemByRevision(WorkItemInfo workItemInfo)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// This is called by GetWorkItemByIds when revisions are given, with the found items or
        /// null.
        /// </summary>
        OperationResult IWIManagment.AfterGetWorkItemByRevisions(WorkItemInfoCollection workItemCollection, string customdata)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        OperationResult IWIManagment.AfterGetWorkItemByTitle(WorkItemInfoCollection workItemInfoCollection)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        OperationResult IWIManagment.AfterPublishUseCase(WorkItemInfo workItemInfo)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        OperationResult IWIManagment.AfterPublishUserStory()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// The ids and target item are ignored, so no link is refused here.
        /// </summary>
        OperationResult IWIManagment.BeforeCreateLinkToExistingWorkItem(List<int> workitemIds, string workitemId)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        OperationResult IWIManagment.BeforeCreateLinkedWorkItem(string wiType, string wiTitle, string linkType, string workitemId)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        OperationResult IWIManagment.BeforeCreateTestCase()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        OperationResult IWIManagment.BeforeCreateWorkItem(string wiType, string wiTitle, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        OperationResult IWIManagment.BeforeCreateWorkItemFromWorkItemMapping(string wiType, string wiTitle, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// This takes no arguments, so it cannot tell which links are about to be removed.
        /// </summary>
        OperationResult IWIManagment.BeforeDeleteLinkBetweenWorkItems()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        OperationResult IWIManagment.BeforeGetAllLinkedWorkItemsWithPage(string wId)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        OperationResult IWIManagment.BeforeGetWorkItemByCreateDate()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        OperationResult IWIManagment.BeforeGetWorkItemByRevision()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// GetWorkItemByIds calls this before it posts the id and revision pairs.
        /// </summary>
        OperationResult IWIManagment.BeforeGetWorkItemByRevisions(List<int> workItemIds, List<int> revisions, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// GetWorkItemByTitle calls this with the raw title before it is escaped.
        /// </summary>
        OperationResult IWIManagment.BeforeGetWorkItemByTitle(string title)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// The query guid is received as GetWorkItemsByQuery was given it, before escaping.
        /// </summary>
        OperationResult IWIManagment.BeforeGetWorkItemsByQuery(string queryGuid)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        OperationResult IWIManagment.BeforePublishUseCase()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Like the other hooks, this succeeds unconditionally, so publishing a user story is never
        /// stopped here.
        /// </summary>
        OperationResult IWIManagment.BeforePublishUserStory()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
    }
}
