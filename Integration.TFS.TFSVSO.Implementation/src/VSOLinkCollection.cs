/*
 * Presents a work item's relations, minus those whose Rel is "AttachedFile", as an indexed ILink
 * collection, and sends every server change as a JSON Patch document. Reads use the cached
 * mInnerList, which PopulateLinks fills from mWorkItem.Relations. Adding a linked work item,
 * adding a hyperlink relation, and each removal post one patch through a new
 * WorkItemTrackingHttpClient, block on the result, then call SyncToLatest on the owning
 * VsoWorkItem. Removals take an index into the filtered list, and GetRelationIndex maps it back to
 * a position in the full Relations array. Add(IHyperLink) only changes the in-memory Links and
 * sends no request.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Integration.TFS.TFSVSO.Classes;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.WebApi.Patch;
using Microsoft.VisualStudio.Services.WebApi.Patch.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using ReferenceLink = Microsoft.VisualStudio.Services.WebApi.ReferenceLink;

namespace Integration.TFS.TFSVSO.Implementation
{
    internal class VsoLinkCollection : ILinkCollection
    {        
        /// <summary>
        /// The wrapper that owns this collection; WorkItem returns it, and every server change ends
        /// with a call to its SyncToLatest.
        /// </summary>
        private VsoWorkItem mVsoWorkItem;
        /// <summary>
        /// The raw REST work item whose Relations and Links are read; a null value makes most
        /// members return early or report failure.
        /// </summary>
        private WorkItem mWorkItem;
        private WITrackingHttpClientParam mWiTrackingHttpClientParam;
        /// <summary>
        /// Maps a link-type name, such as "Hyperlink" or the linkType given to AddLinkedWorkItem,
        /// to a relation type whose ReferenceName becomes the patch's Rel value.
        /// </summary>
        private IDictionary<string, WorkItemRelationType> mRelationTypes;
        /// <summary>
        /// One VsoLink per non-attachment relation, in the same order as mWorkItem.Relations; only
        /// the constructor and the InternalWorkitem setter rebuild it.
        /// </summary>
        private List<VsoLink> mInnerList = new List<VsoLink>();
        /// <summary>
        /// workItem must not be null, because its InternalWorkItem is read at once; the list is
        /// built here from the current relations.
        /// </summary>
        public VsoLinkCollection(VsoWorkItem workItem, WITrackingHttpClientParam wiTrackingHttpClientParam, IDictionary<string, WorkItemRelationType> relationTypes)
        {
            mVsoWorkItem = workItem;
            this.mWorkItem = workItem.InternalWorkItem;
            mWiTrackingHttpClientParam = wiTrackingHttpClientParam;
            mRelationTypes = relationTypes;
            PopulateLinks();
        }

        private void PopulateLinks()
        {
            this.mInnerList.Clear();            
            if (mWorkItem != null && mWorkItem.Relations != null)
            {
                // Attachment relations are left out, so positions in this list can differ from
                // positions in the server's relations array.
                List<WorkItemRelation> relation = this.mWorkItem.Relations.Where(c=>c.Rel!= "AttachedFile").ToList();

                for (int i = 0; i < relation.Count; i++)
                {
                    this.mInnerList.Add(new VsoLink(relation[i], mRelationTypes));
                }
            }
        }

        /// <summary>
        /// Returns the position in mWorkItem.Relations of the index-th non-attachment relation, or
        /// -1 when there are not that many. For example, with Relations [AttachedFile, Related,
        /// AttachedFile, Parent] and index 1, count becomes 0 at i=1 and 1 at i=3, so 3 is
        /// returned.
        /// </summary>
        private int GetRelationIndex(int index)
        {
            int count = -1;
            for (int i = 0; i < this.mWorkItem.Relations.Count; i++)
            {
                // Because && short-circuits, count is raised only for non-attachment relations.
                if (this.mWorkItem.Relations[i].Rel != "AttachedFile" && ++count == index)
                {
                    return i;
                }
            }
            return -1;
        }

        internal WorkItem InternalWorkitem
        {
            get { return this.mWorkItem; }

            // Setting a new work item rebuilds mInnerList, so Count and the indexer reflect the
            // new relations.
            set
            {
                this.mWorkItem = value;
                this.PopulateLinks();
            }
        }
        #region Public Members
        public int Count
        {
            get { return this.mInnerList.Count; }
        }

        public IWorkItem WorkItem
        {
            get { return this.mVsoWorkItem; }
        }

        /// <summary>
        /// Reads the cached list without syncing; an index outside 0..Count-1 throws from
        /// List&lt;T&gt;.
        /// </summary>
        public ILink this[int index]
        {
            get
            {
                return this.mInnerList[index];
            }
        }

        /// <summary>
        /// Returns 1 on success, and also when mWorkItem is null and nothing was added; it returns
        /// -1 when AddLink throws, after logging.
        /// </summary>
        public int Add(IHyperLink link)
        {
            int count = 0;
            try
            {
                if (mWorkItem != null)
                {
                    mWorkItem.Links.AddLink(link.Name, link.Location);
                }
                count = 1;
            }
            catch (Exception ex)
            {
                count = -1;

                Helper.Log(LogLevel.Error, ex);
            }

            return count;
        }
        public OperationResult AddHyperlinkLinkInWorkItem(int workItemId, string location, string comments)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (mWorkItem == null)
            {
                return new OperationResult(OperationStatusTypes.Failed, "Work item not created as yet.");
            }

            try
            {
                // The Rel value is looked up under this key, so a missing "Hyperlink" entry throws
                // KeyNotFoundException, which is caught and reported as Failed.
                string relLink = "Hyperlink";
                JsonPatchDocument cacheMasterPatchDocument = new JsonPatchDocument();
                JsonPatchOperation cachePatchOperationItem = new JsonPatchOperation();
               
                WorkItemRelation linkEntry = new WorkItemRelation();

                cachePatchOperationItem.Operation = Operation.Add;
                // In JSON Patch, "-" at the end of an array path appends the new relation after
                // the existing ones.
                cachePatchOperationItem.Path = "/relations/-";

                linkEntry.Attributes = new Dictionary<string, object>();
                linkEntry.Attributes.Add("comment", comments);
                linkEntry.Rel = this.mRelationTypes[relLink].ReferenceName;
                linkEntry.Title = location;
                linkEntry.Url = location;

                cachePatchOperationItem.Value = linkEntry;
                cacheMasterPatchDocument.Add(cachePatchOperationItem);
                WorkItemTrackingHttpClient client = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                // .Result blocks until the update finishes; a failure surfaces as an
                // AggregateException, which is why the catch block inspects InnerException.
                WorkItem wiCheckout = client.UpdateWorkItemAsync(cacheMasterPatchDocument, mWorkItem.Id.Value).Result;
                this.mVsoWorkItem.SyncToLatest();
                operationResult = new OperationResult(OperationStatusTypes.Success );

            }
            catch (Exception ex)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex );

                Helper.Log(LogLevel.Error, ex);
                if (ex.InnerException != null)
                {
                    if (ex.InnerException is VssServiceException)
                    {
                        // The exception code is the message text before its first colon; for
                        // example, "E1: detail" gives "E1".
                        string exceptionCode = ex.InnerException.Message.Substring(0, ex.InnerException.Message.IndexOf(':'));
                        TfsWorkItemException tfsWorkItemException = new TfsWorkItemException() { ExceptionCode = exceptionCode, ExceptionMessage = ex.InnerException.Message };
                        operationResult = new OperationResult(OperationStatusTypes.Failed, null, tfsWorkItemException);
                    }
                }
            }
            return operationResult;
        }
        public OperationResult AddLinkedWorkItem(int linkedWorkItemId, string linkType, string comments)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (mWorkItem == null)
            {
                return new OperationResult(OperationStatusTypes.Failed, "Work item not created as yet.");
            }

            try
            {
                string url = this.mWorkItem.Url;
                // Drops the last path segment of this item's URL and appends the linked id; for
                // example, ".../workItems/42" with linkedWorkItemId 7 gives ".../workItems/7".
                url = url.Substring(0, url.LastIndexOf("/", StringComparison.CurrentCulture));
                url = string.Format("{0}/{1}", url, linkedWorkItemId);
                JsonPatchDocument cacheMasterPatchDocument = new JsonPatchDocument();
                JsonPatchOperation cashPatchOperationItem = new JsonPatchOperation();

                WorkItemRelation linkEntry = new WorkItemRelation();

                cashPatchOperationItem.Operation = Operation.Add;
                cashPatchOperationItem.Path = "/relations/-";

                linkEntry.Attributes = new Dictionary<string, object>();
                linkEntry.Attributes.Add("comment", comments);
                // linkType must be a key of mRelationTypes; the link's Title is set to this same
                // name.
                linkEntry.Rel = this.mRelationTypes[linkType].ReferenceName;
                linkEntry.Title = linkType;
                linkEntry.Url = url;

                cashPatchOperationItem.Value = linkEntry;
                cacheMasterPatchDocument.Add(cashPatchOperationItem);
                WorkItemTrackingHttpClient client = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                WorkItem wiCheckout = client.UpdateWorkItemAsync(cacheMasterPatchDocument, mWorkItem.Id.Value).Result;
                this.mVsoWorkItem.SyncToLatest();
                operationResult = new OperationResult(OperationStatusTypes.Success);

            }
            catch (Exception ex)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);

                Helper.Log(LogLevel.Error, ex);
                if (ex.InnerException != null)
                {

                    if (ex.InnerException is VssServiceException)
                    {                       
                        string exceptionCode = ex.InnerException.Message.Substring(0, ex.InnerException.Message.IndexOf(':'));
                        TfsWorkItemException tfsWorkItemException = new TfsWorkItemException() { ExceptionCode = exceptionCode, ExceptionMessage = ex.InnerException.Message};
                        operationResult = new OperationResult(OperationStatusTypes.Failed, null, tfsWorkItemException);
                    }
                }
            }
            return operationResult;
        }

        /// <summary>
        /// Removes every non-attachment relation in one patch; errors are only logged, so the
        /// caller gets no signal of failure.
        /// </summary>
        public void Clear()
        {
            // The sync runs before the null check, so it happens even when nothing will be
            // removed.
            this.mVsoWorkItem.SyncToLatest();
            
            if (mWorkItem == null)
            {                
                return;
            }
            try
            {
                JsonPatchDocument cacheMasterPatchDocument = new JsonPatchDocument();
                JsonPatchOperation cashPatchOperationItem = null;

                // Walks from the last index down to 0, so each removal path still names the same
                // relation once earlier removals in the same document have been applied. Each index
                // is mapped to its position in the full relations array, so attachments are kept.
                for (int i = this.mInnerList.Count - 1; i >= 0; i--)
                {
                    cashPatchOperationItem = new JsonPatchOperation();
                    cashPatchOperationItem.Operation = Operation.Remove;
                    cashPatchOperationItem.Path = "/relations/" + GetRelationIndex(i).ToString();

                    cacheMasterPatchDocument.Add(cashPatchOperationItem);
                }

                // No request is sent when there are no links to remove.
                if (cacheMasterPatchDocument.Count > 0)
                {
                    WorkItemTrackingHttpClient client = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                    WorkItem wiCheckout = client.UpdateWorkItemAsync(cacheMasterPatchDocument, mWorkItem.Id.Value).Result;                    
                    this.mVsoWorkItem.SyncToLatest();                    
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
        }

        public bool Contains(ILink link)
        {
            // IndexOf syncs again, so this call syncs twice before comparing.
            this.mVsoWorkItem.SyncToLatest();
            return (IndexOf(link) != -1);
        }

        public bool Contains(IRelatedLink link)
        {

            this.mVsoWorkItem.SyncToLatest();
            return (IndexOf(link) != -1);
        }

        /// <summary>
        /// Checks the Links dictionary rather than Relations, matching Href exactly against
        /// Location; each value may be a single ReferenceLink or a collection of them.
        /// </summary>
        public bool Contains(IHyperLink link)
        {
            if (mWorkItem == null)
            {
                return false;
            }

            return (mWorkItem.Links.Links.Values.Any(v =>
                (v is ReferenceLink && ((ReferenceLink)v).Href == link.Location) ||
                (v is IEnumerable<ReferenceLink> && ((IEnumerable<ReferenceLink>)v).Any(r => r.Href == link.Location))));
        }

        /// <summary>
        /// Any non-hyperlink must be a VsoLink, or the cast throws; the match uses VsoLink's own
        /// equality against the cached list.
        /// </summary>
        public int IndexOf(ILink link)
        {
            //Return -1 if the ILink is hyperlink since we are explicitly not iterating through hyperlinks.
            if (link is IHyperLink)
            {
                return -1;
            }

            this.mVsoWorkItem.SyncToLatest();
            return this.mInnerList.IndexOf((VsoLink)link);
        }

        /// <summary>
        /// Hyperlinks are ignored. Other links are matched by Rel and Url, ignoring case, and only
        /// the first match is removed.
        /// </summary>
        public void Remove(ILink link)
        {
            if (mWorkItem == null)
            {
                return;
            }
            if (!(link is IHyperLink))
            {
                VsoLink vsoLink = link as VsoLink;
                this.mVsoWorkItem.SyncToLatest();
                int index = -1;
                for (int i = 0; i < this.mInnerList.Count; i++)
                {
                    if (string.Compare(mInnerList[i].InnerWorkItemRelation.Rel, vsoLink.InnerWorkItemRelation.Rel, System.StringComparison.OrdinalIgnoreCase) == 0 &&
                        string.Compare(mInnerList[i].InnerWorkItemRelation.Url, vsoLink.InnerWorkItemRelation.Url, System.StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        index = i;
                        break;
                    }
                }

                // When no cached relation matches, no request is sent.
                if (index != -1)
                {
                    JsonPatchDocument cacheMasterPatchDocument = new JsonPatchDocument();
                    JsonPatchOperation cashPatchOperationItem = new JsonPatchOperation();
                    cashPatchOperationItem.Operation = Operation.Remove;
                    // The index comes from mInnerList, which leaves out "AttachedFile" relations,
                    // so it is mapped to its position in the server's full relations array.
                    cashPatchOperationItem.Path = "/relations/" + GetRelationIndex(index).ToString();
                    cacheMasterPatchDocument.Add(cashPatchOperationItem);

                    try
                    {
                        WorkItemTrackingHttpClient client = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                        WorkItem wiCheckout = client.UpdateWorkItemAsync(cacheMasterPatchDocument, mWorkItem.Id.Value).Result;
                        this.mVsoWorkItem.SyncToLatest();
                    }
                    catch(Exception ex)
                    {
                        Helper.Log(LogLevel.Error, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Takes an index into the filtered list; an index outside 0..Count-1 is ignored without
        /// error.
        /// </summary>
        public void RemoveAt(int index)
        {
            this.mVsoWorkItem.SyncToLatest();
            if (mWorkItem == null)
            {
                return;
            }
            if (index >= 0 && index < this.mInnerList.Count)
            {
                JsonPatchDocument cacheMasterPatchDocument = new JsonPatchDocument();

                JsonPatchOperation cashPatchOperationItem = new JsonPatchOperation();
                cashPatchOperationItem.Operation = Operation.Remove;
                // Converts the filtered index into the full relations position so that attachments
                // keep their places.
                cashPatchOperationItem.Path = "/relations/" + GetRelationIndex(index).ToString();
                cacheMasterPatchDocument.Add(cashPatchOperationItem);

                try
                {
                    WorkItemTrackingHttpClient client = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                    WorkItem wiCheckout = client.UpdateWorkItemAsync(cacheMasterPatchDocument, mWorkItem.Id.Value).Result;
                    this.mVsoWorkItem.SyncToLatest();
                }
                catch (Exception ex)
                {
                    Helper.Log(LogLevel.Error, ex);
                }
            }
        }        


        #endregion
    }
}
