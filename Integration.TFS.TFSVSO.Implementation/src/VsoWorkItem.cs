/*
 * Wraps a work item fetched through the work item tracking REST client behind the IWorkItem
 * interface. Most field reads and writes go through a VsoFieldCollection built over the same
 * WorkItem, and each field keeps its own pending JSON patch operation. Save gathers those
 * operations and any downloaded attachment files through GetPendingOperations and sends them as
 * one patch, updating an existing item or creating a new one. It then clears the pending state
 * with ResetPendingOperations, and when the server rejects a field it retries with that operation
 * removed or a default added. Link history is rebuilt on demand from the project's reporting links
 * and cached until SyncToLatest reloads the item.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Integration.TFS.TFSVSO.Classes;
using Microsoft.TeamFoundation.SourceControl.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.WebApi;
using Microsoft.VisualStudio.Services.WebApi.Patch.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Integration.TFS.TFSVSO.Implementation
{
    /// <summary>
    /// Holds the raw WorkItem plus link and attachment collections that are created on first use
    /// and share the same client parameters; the field collection is the only one built in the
    /// constructors.
    /// </summary>
    internal class VsoWorkItem : IWorkItem
    {
        /// <summary>
        /// Null for an item that does not exist on the server yet; IsNew, Type, Id,
        /// AttachedFileCount and Save all branch on this.
        /// </summary>
        private WorkItem mWorkItem = null;

        private VsoAttachmentCollection mVsoAttachmentCollection = null;
        private WITrackingHttpClientParam mWiTrackingHttpClientParam = null;
        private WrapperCollection<IWorkItem> mChildren = null;
        private string mRelationshipToParent = string.Empty;

        object mTag = null;
        private VsoFieldCollection mFieldCollection = null;

        /// <summary>
        /// Only the values are searched, matched by reference name, when GetWorkItemLinks names a
        /// link; the keys are never read here.
        /// </summary>
        private IDictionary<string, WorkItemRelationType> mRelationTypes = null;
        private VsoLinkCollection mVsoLinkCollection = null;
        /// <summary>
        /// Field definitions shared with the field collection and the revision collection, and
        /// searched by Save to find the field a server error names.
        /// </summary>
        List<WorkItemField> mWorkItemFields = null;
        /// <summary>
        /// Cache for GetWorkItemLinks; null until first read and reset to null by SyncToLatest so
        /// the next read asks the server again.
        /// </summary>
        List<IWorkItemLink> mWorkItemLinks = null;
        private ILoggedInUserInfo mUserInfo = null;
        private VsoWIProject mVsoWiProject = null;
        /// <summary>
        /// Cached id; both -1 and 0 mean not yet resolved, so Id keeps retrying the lookup until a
        /// nonzero id has been read.
        /// </summary>
        int mId = -1;
        /// <summary>
        /// Type name given only by the second constructor; used as Type while no WorkItem exists,
        /// as the type passed when Save creates the item, and inside default string values.
        /// </summary>
        string mtype = string.Empty;
        /// <summary>
        /// Supplies the project GUID that Save passes when creating a new item; set only by the
        /// second constructor.
        /// </summary>
        VsoGuids mVsoGuids = null;

        /// <summary>
        /// The field definitions are found through the Type property, which here reads
        /// System.WorkItemType from workItem because mtype is still empty; mVsoGuids stays null, so
        /// Save cannot create an item built this way.
        /// </summary>
        internal VsoWorkItem(WITrackingHttpClientParam wiTrackingHttpClientParam, VsoWIProject wiProject, List<WorkItemField> workItemFields, WorkItem workItem, IDictionary<string, WorkItemRelationType> relationTypes, ILoggedInUserInfo userInfo)
        {
            mWiTrackingHttpClientParam = wiTrackingHttpClientParam;
            mWorkItem = workItem;
            mWorkItemFields = workItemFields;
            mVsoWiProject = wiProject;
            mFieldCollection = new VsoFieldCollection(workItemFields, mWorkItem, userInfo, mWiTrackingHttpClientParam, (VsoFieldDefinitionCollection)wiProject.GetWorkItemDefinition(Type).FieldDefinitions);
            mRelationTypes = relationTypes;
            mUserInfo = userInfo;
        }

        /// <summary>
        /// Used when the type name is known up front, so workItem may be null; mtype and vsoGuids
        /// are what Save needs to create the item on the server.
        /// </summary>
        internal VsoWorkItem(WITrackingHttpClientParam wiTrackingHttpClientParam, VsoWIProject wiProject, List<WorkItemField> workItemFields, WorkItem workItem, IDictionary<string, WorkItemRelationType> relationTypes, ILoggedInUserInfo userInfo, string workItemType,VsoGuids vsoGuids)
        {
            mWiTrackingHttpClientParam = wiTrackingHttpClientParam;
            mWorkItem = workItem;
            mWorkItemFields = workItemFields;
            mVsoWiProject = wiProject;
            mFieldCollection = new VsoFieldCollection(workItemFields, mWorkItem, userInfo, mWiTrackingHttpClientParam, (VsoFieldDefinitionCollection)wiProject.GetWorkItemDefinition(workItemType).FieldDefinitions);
            mRelationTypes = relationTypes;
            mUserInfo = userInfo;
            mtype = workItemType;
            mVsoGuids = vsoGuids;
        }
        internal WorkItem InternalWorkItem
        {
            get
            {
                return mWorkItem;
            }

            // Keeps the field collection pointing at the same WorkItem; Save sets this after
            // creation so later field reads see the server's copy. The link and attachment
            // collections are not re-pointed here, unlike in SyncToLatest.
            set
            {
                mWorkItem = value;
                mFieldCollection.InternalWorkitem = value;
            }
        }

        internal IList<VsoWorkItem> ChildrenInternal
        {
            // Write-only; the list constructor copies the elements into a new List<IWorkItem>, so
            // later changes to the caller's list do not reach the wrapper.
            set
            {
                List<IWorkItem> iWorkItems = new List<IWorkItem>(value);
                mChildren = new WrapperCollection<IWorkItem>(iWorkItems);
            }
        }

        internal string RelationShipToParentInternal
        {
            set { mRelationshipToParent = value; }
        }
        /// <summary>
        /// Builds the patch that Save sends: one operation per field with a pending change, then
        /// one relation add per downloaded attachment file. The test flag is only forwarded to each
        /// field.
        /// </summary>
        internal IList<Microsoft.VisualStudio.Services.WebApi.Patch.Json.JsonPatchOperation> GetPendingOperations(bool test)
        {
            List<Microsoft.VisualStudio.Services.WebApi.Patch.Json.JsonPatchOperation> operations = new
            List<Microsoft.VisualStudio.Services.WebApi.Patch.Json.JsonPatchOperation>();

            VsoField vsoField = null;
            // Fields are asked in collection order; a field with no change returns null and adds
            // nothing.
            for (int i = 0; i < mFieldCollection.Count; i++)
            {
                vsoField = (VsoField)mFieldCollection[i];
                var operation = vsoField.GetPendingOperation(test);
                if (operation != null)
                {
                    operations.Add(operation);
                }

            }
            // Reading Attachments creates the attachment collection on first use, so this step
            // also runs for items that never touched attachments.
            if (Attachments.AttachmentDownloadedFiles.Count > 0)
            {
                foreach (KeyValuePair<string, string> entry in Attachments.AttachmentDownloadedFiles)
                {
                    Console.WriteLine("Key = {0}, Value = {1}", entry.Key, entry.Value);
                    // Each file gets its own add operation, so three downloaded files add three
                    // relations.
                    JsonPatchOperation attachment = new JsonPatchOperation();
                    WorkItemRelation relation = new WorkItemRelation();
                    attachment.Operation = Microsoft.VisualStudio.Services.WebApi.Patch.Operation.Add;
                    // In JSON Patch a path ending in '-' appends to the end of the array, so each
                    // attachment becomes a new relation instead of replacing an existing one.
                    attachment.Path = "/relations/-";
                    relation.Attributes = new Dictionary<string, object>();
                    relation.Rel = "AttachedFile";
                    // The dictionary key becomes the relation URL; the value is only printed.
                    relation.Url = entry.Key;
                    attachment.Value = relation;
                    operations.Add(attachment);
                }
            }
            return operations;
        }

        /// <summary>
        /// Runs after the server accepted a patch so the same changes are not sent twice; clearing
        /// the downloaded files stops their relations from being added again on the next save.
        /// </summary>
        internal void ResetPendingOperations()
        {
            VsoField vsoField = null;
            for (int i = 0; i < mFieldCollection.Count; i++)
            {
                vsoField = (VsoField)mFieldCollection[i];
                // isNew is true when the saved WorkItem already holds the field's reference name;
                // each field resets its pending state against that WorkItem.
                bool isNew = mWorkItem.Fields.ContainsKey(vsoField.ReferenceName);
                vsoField.ResetPendingOperation(isNew, mWorkItem);
            }
            Attachments.AttachmentDownloadedFiles.Clear();
        }

        /// <summary>
        /// Rebuilds this item's link history, as it stood at this revision, from the project-wide
        /// reporting links feed. Entries are filtered to those with this item as source or target;
        /// an active entry opens a link and an inactive one for the same other item closes it as
        /// removed. An exception after paging is logged and yields an empty list, since results are
        /// copied out only at the end.
        /// </summary>
        private List<IWorkItemLink> GetWorkItemLinks()
        {
            List<IWorkItemLink> allWorkItemLinks = new List<IWorkItemLink>();
            try
            {
                List<ReportingWorkItemLinksBatch> workItemLinksBatches = new List<ReportingWorkItemLinksBatch>();
                ReportingWorkItemLinksBatch reportingWorkItemLinksBatch = null;
                string continuationToken = null;
                // Pages through the reporting links with the continuation token until a batch is
                // marked as the last; on a request failure the loop breaks and only the batches
                // already fetched are processed.
                do
                {
                    try
                    {
                        WorkItemTrackingHttpClient workItemTrackingClient = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                        reportingWorkItemLinksBatch = workItemTrackingClient.GetReportingLinksByLinkTypeAsync(ProjectName, null, null, continuationToken).Result;
                        continuationToken = reportingWorkItemLinksBatch.ContinuationToken;
                    }
                    catch (Exception ex)
                    {
                        Helper.Log(LogLevel.Error, ex);
                        break;
                    }
                    // Reached only when the request succeeded, so a failed page adds no batch.
                    workItemLinksBatches.Add(reportingWorkItemLinksBatch);
                } while (!(reportingWorkItemLinksBatch.IsLastBatch));

                // Links still open, keyed by the other item's id, so each id holds at most one
                // open link.
                Dictionary<int, IWorkItemLink> workItemIds = new Dictionary<int, IWorkItemLink>();
                // Closed links; one id can appear here several times if it was linked and unlinked
                // repeatedly.
                List<IWorkItemLink> unlinkedWorkItems = new List<IWorkItemLink>();
                if (workItemLinksBatches.Count > 0)
                {
                    // Item1 is the other item's id, Item2 the relation, Item3 whether the entry is
                    // active, Item4 whether this item is the source.
                    List<Tuple<int, WorkItemRelation, bool, bool>> workItemReferenceNames = new List<Tuple<int, WorkItemRelation, bool, bool>>();
                    IWorkItemLink workItemLink;
                    string relationName = string.Empty;
                    WorkItemRelationType workItemReference;
                    foreach (ReportingWorkItemLinksBatch linksBatch in workItemLinksBatches)
                    {
                        // Cleared per batch so each batch is handled on its own, while workItemIds
                        // carries open links across batches.
                        workItemReferenceNames.Clear();
                        foreach (WorkItemRelation relation in linksBatch.Values)
                        {
                            // Entries missing any of the four attributes are skipped, since the
                            // conversions and the date check below need all of them.
                            if (relation.Attributes.Keys.Contains("sourceId") && relation.Attributes.Keys.Contains("isActive") && relation.Attributes.Keys.Contains("targetId") && relation.Attributes.Keys.Contains("changedDate"))
                            {
                                int workItemSource = Convert.ToInt32(relation.Attributes["sourceId"]);
                                int workItemTarget = Convert.ToInt32(relation.Attributes["targetId"]);
                                bool workItemActive = Convert.ToBoolean(relation.Attributes["isActive"]);
                                if (workItemSource == Id)
                                {
                                    workItemReferenceNames.Add(new Tuple<int, WorkItemRelation, bool, bool>(workItemTarget, relation, workItemActive, true));
                                }
                                else if (workItemTarget == Id)
                                {
                                    workItemReferenceNames.Add(new Tuple<int, WorkItemRelation, bool, bool>(workItemSource, relation, workItemActive, false));

                                }
                            }
                        }
                        foreach (Tuple<int, WorkItemRelation, bool, bool> link in workItemReferenceNames)
                        {
                            DateTime changedDate = Convert.ToDateTime(link.Item2.Attributes["changedDate"]);
                            // Changes after RevisedDate are ignored, which limits the history to
                            // this revision; with no System.RevisedDate field it is
                            // DateTime.MaxValue and every change counts.
                            if (changedDate <= RevisedDate)
                            {
                                if (link.Item4)
                                {
                                    // For a directional type the reference name carries a -Forward
                                    // suffix when this item is the source; a relation with Rel 'X'
                                    // matches a directional type named 'X-Forward', while a
                                    // non-directional type must be named 'X'.
                                    workItemReference = mRelationTypes.Values.Where(relation => relation.ReferenceName == (Convert.ToBoolean(relation.Attributes["directional"]) ? link.Item2.Rel + "-Forward" : link.Item2.Rel)).FirstOrDefault();
                                }
                                else
                                {
                                    // Same match with the -Reverse suffix, used when this item is
                                    // the target.
                                    workItemReference = mRelationTypes.Values.Where(relation => relation.ReferenceName == (Convert.ToBoolean(relation.Attributes["directional"]) ? link.Item2.Rel + "-Reverse" : link.Item2.Rel)).FirstOrDefault();
                                }
                                // A relation with no matching type leaves workItemReference null;
                                // the exception that follows reaches the outer catch and the
                                // method returns an empty list.
                                relationName = workItemReference.Name;
                                if (link.Item3)
                                {
                                    // An open link has RemovedDate at DateTime.MaxValue, which
                                    // WorkItemLinks treats as still present; RemovedBy gets a
                                    // fixed label.
                                    workItemLink = new VsoWorkItemLink()
                                    {
                                        SourceId = Id,
                                        TargetId = link.Item1,
                                        Name = relationName,
                                        AddedDate = changedDate,
                                        AddedDateUtc = changedDate.ToUniversalTime(),
                                        RemovedDate = DateTime.MaxValue,
                                        RemovedDateUTc = DateTime.MaxValue.ToUniversalTime(),
                                        RemovedBy = "TFS Everyone"
                                    };
                                    // A later active entry for the same id replaces the earlier
                                    // open link.
                                    if (workItemIds.ContainsKey(link.Item1))
                                    {
                                        workItemIds[link.Item1] = workItemLink;
                                    }
                                    else
                                    {
                                        workItemIds.Add(link.Item1, workItemLink);
                                    }
                                }
                                else
                                {
                                    // An inactive entry closes the open link to that id, keeping
                                    // its AddedDate; with no open link the added date stays
                                    // DateTime.MaxValue. For example, id 5 active at 10:00 and
                                    // inactive at 12:00 yields one link added 10:00 and removed
                                    // 12:00.
                                    DateTime addedDate = DateTime.MaxValue;
                                    if (workItemIds.ContainsKey(link.Item1))
                                    {
                                        addedDate = workItemIds[link.Item1].AddedDate;
                                        workItemIds.Remove(link.Item1);
                                    }
                                    workItemLink = new VsoWorkItemLink()
                                    {
                                        SourceId = Id,
                                        TargetId = link.Item1,
                                        Name = relationName,
                                        AddedDate = addedDate,
                                        AddedDateUtc = addedDate.ToUniversalTime(),
                                        RemovedDate = changedDate,
                                        RemovedDateUTc = changedDate.ToUniversalTime(),
                                        RemovedBy = string.Empty,
                                    };
                                    unlinkedWorkItems.Add(workItemLink);
                                }
                            }
                        }
                    }
                }

                // Open links come first, then closed ones in the order they were closed.
                allWorkItemLinks.AddRange(workItemIds.Values);
                allWorkItemLinks.AddRange(unlinkedWorkItems);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            return allWorkItemLinks;
        }

        #region IWorkItem
        /// <summary>
        /// No update id exists for this wrapper; always -1.
        /// </summary>
        public int UpdateId => -1;

        /// <summary>
        /// Parses the field value's text; a value that is not an integer yields 0, because TryParse
        /// sets its out value to 0 on failure and discards the -1 it started with.
        /// </summary>
        public int AreaId
        {
            get
            {
                int areaId = -1;
                int.TryParse(mFieldCollection["System.AreaId"].Value.ToString(), out areaId);
                return areaId;
            }

            set
            {
                mFieldCollection["System.AreaId"].Value = value;
            }
        }

        public string AreaPath
        {
            get
            {
                return (mFieldCollection["System.AreaPath"].Value).ToString();
            }

            set
            {
                mFieldCollection["System.AreaPath"].Value = value;
            }
        }

        /// <summary>
        /// Counts relations with Rel 'AttachedFile' on the loaded WorkItem and returns 0 when none
        /// is loaded; files waiting in Attachments count only once a save has added them.
        /// </summary>
        public int AttachedFileCount
        {
            get
            {
                List<WorkItemRelation> attachments = new List<WorkItemRelation>();
                if (mWorkItem != null)
                {
                    attachments = mWorkItem.Relations.Where(c => c.Rel == "AttachedFile").ToList();
                }
                return attachments.Count;
            }
        }

        /// <summary>
        /// Created on first read and reused; SyncToLatest re-points it at the reloaded WorkItem.
        /// </summary>
        public IAttachmentCollection Attachments
        {
            get
            {
                if (mVsoAttachmentCollection == null)
                {
                    mVsoAttachmentCollection = new VsoAttachmentCollection(this, mWiTrackingHttpClientParam);
                }
                return mVsoAttachmentCollection;
            }
        }

        public string ChangedBy
        {
            // Read from the WorkItem's own field dictionary rather than through the field
            // collection; throws if no WorkItem is loaded.
            get { return mWorkItem.Fields["System.ChangedBy"].ToString(); }
        }

        /// <summary>
        /// Text that does not parse leaves DateTime.MinValue before the conversion to local time.
        /// </summary>
        public DateTime ChangedDate
        {
            get
            {
                DateTime changedDate = DateTime.MinValue;
                DateTime.TryParse(mWorkItem.Fields["System.ChangedDate"].ToString(), out changedDate);
                return changedDate.ToLocalTime();
            }
        }

        public string CreatedBy
        {
            get { return mWorkItem.Fields["System.CreatedBy"].ToString(); }
        }

        public DateTime CreatedDate
        {
            get
            {
                DateTime createdDate = DateTime.MinValue;
                DateTime.TryParse(mWorkItem.Fields["System.CreatedDate"].ToString(), out createdDate);
                return createdDate.ToLocalTime();
            }
        }

        public string Description
        {
            get
            {
                return mFieldCollection["System.Description"].Value.ToString();
            }

            set
            {
                mFieldCollection["System.Description"].Value = value;
            }
        }

        /// <summary>
        /// Counts every relation that is not an attached file, so hyperlinks and work item links
        /// are both included.
        /// </summary>
        public int ExternalLinkCount
        {
            get { return mWorkItem.Relations.Where(c => c.Rel != "AttachedFile").Count(); }
        }

        public IFieldCollection Fields
        {
            get { return mFieldCollection; }
        }

        public string History
        {
            get
            {
                return (mFieldCollection["System.History"].Value).ToString();
            }

            set
            {
                mFieldCollection["System.History"].Value = value;
            }
        }

        public object Tag
        {
            get
            {
                return mTag;
            }

            set
            {
                mTag = value;
            }
        }

        /// <summary>
        /// Counts only relations whose Rel is exactly 'Hyperlink'.
        /// </summary>
        public int HyperLinkCount
        {
            get
            {
                int count = 0;
                IEnumerable<WorkItemRelation> workItemRelation = mWorkItem.Relations.Where(c => c.Rel == "Hyperlink");
                count = workItemRelation.Count();
                return count;
            }
        }

        /// <summary>
        /// Read lazily; while the cached id is -1 or 0 each call looks again, so an item just
        /// created by Save reports its new id on the next read.
        /// </summary>
        public int Id
        {
            get
            {
                if (mId == -1 || mId == 0)
                {
                    try
                    {
                        if (mWorkItem != null)
                        {
                            mId = mWorkItem.Id.Value;
                        }
                        else
                        {
                            // With no WorkItem the id is cached and returned as 0, which the next
                            // call treats as unresolved again.
                            return (mId = 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A WorkItem whose id has no value makes Value throw; that is logged and
                        // reported as 0.
                        mId = 0;
                        Helper.Log(LogLevel.Error, ex);
                    }
                }
                return mId;
            }
        }

        /// <summary>
        /// Always false here; changes live in the fields' pending operations, which
        /// GetPendingOperations reports.
        /// </summary>
        public bool IsDirty
        {
            get { return false; }
        }

        /// <summary>
        /// New when no WorkItem is loaded or the loaded one has no id yet.
        /// </summary>
        public bool IsNew
        {
            get { return mWorkItem == null || !(mWorkItem.Id.HasValue); }
        }

        /// <summary>
        /// The open-state flags are all constant false; Open and PartialOpen do nothing but report
        /// success.
        /// </summary>
        public bool IsOpen
        {
            get { return false; }
        }

        public bool IsPartialOpen
        {
            get { return false; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool IsReadOnlyOpen
        {
            get { return false; }
        }

        /// <summary>
        /// As with AreaId, text that is not an integer yields 0 rather than -1.
        /// </summary>
        public int IterationId
        {
            get
            {
                int Id = -1;
                int.TryParse(mFieldCollection["System.IterationId"].Value.ToString(), out Id);
                return Id;
            }

            set
            {
                (mFieldCollection["System.IterationId"].Value) = value;
            }
        }

        public string IterationPath
        {
            get { return (mFieldCollection["System.IterationPath"].Value).ToString(); }
            set
            {
                mFieldCollection["System.IterationPath"].Value = value;
            }
        }

        /// <summary>
        /// Created on first read with the relation types; SyncToLatest updates its WorkItem only if
        /// it already exists.
        /// </summary>
        public ILinkCollection Links
        {
            get
            {
                if (mVsoLinkCollection == null)
                {
                    mVsoLinkCollection = new VsoLinkCollection(this, mWiTrackingHttpClientParam, mRelationTypes);
                }
                return mVsoLinkCollection;
            }
        }

        public string ProjectName
        {
            get { return mWorkItem.Fields["System.TeamProject"].ToString(); }
        }

        public string Reason
        {
            get
            {
                return (mFieldCollection["System.Reason"].Value).ToString();
            }

            set
            {
                mFieldCollection["System.Reason"].Value = value;
            }
        }

        /// <summary>
        /// Counts relations whose Rel starts with 'System.LinkTypes'.
        /// </summary>
        public int RelatedLinkCount
        {
            get
            {
                int count = 0;
                IEnumerable<WorkItemRelation> workItemRelation = mWorkItem.Relations.Where(c => c.Rel.StartsWith("System.LinkTypes"));
                count = workItemRelation.Count();
                return count;
            }
        }

        /// <summary>
        /// Rev and Revision return the same value, -1 when the WorkItem has no revision.
        /// </summary>
        public int Rev
        {
            get
            {
                if (mWorkItem.Rev.HasValue)
                {
                    return mWorkItem.Rev.Value;
                }
                return -1;
            }
        }

        /// <summary>
        /// DateTime.MaxValue when the field is absent. When present but null or unparseable,
        /// TryParse sets DateTime.MinValue, which makes GetWorkItemLinks skip practically every
        /// change.
        /// </summary>
        public DateTime RevisedDate
        {
            get
            {
                DateTime res = DateTime.MaxValue;
                if (mWorkItem.Fields.ContainsKey("System.RevisedDate"))
                {
                    DateTime.TryParse((mWorkItem.Fields["System.RevisedDate"] ?? string.Empty).ToString(), out res);
                }
                return res;
            }

        }

        public int Revision
        {
            get
            {
                if (mWorkItem.Rev.HasValue)
                {
                    return mWorkItem.Rev.Value;
                }
                return -1;
            }
        }

        /// <summary>
        /// A new collection is built on each read from the stored field list and relation types;
        /// null for an item not yet saved.
        /// </summary>
        public IRevisionCollection Revisions
        {
            get
            {
                if (mWorkItem.Id.HasValue)
                    return new VsoRevisionCollection(mWiTrackingHttpClientParam, mVsoWiProject, mWorkItemFields, mWorkItem.Id.Value, mRelationTypes, mUserInfo);
                return null;
            }
        }

        public string State
        {
            get
            {
                return (mFieldCollection["System.State"].Value).ToString();
            }

            set
            {
                mFieldCollection["System.State"].Value = value;
            }
        }

        /// <summary>
        /// No temporary id exists here; always -1.
        /// </summary>
        public int TemporaryId => -1;

        public string Title
        {
            get
            {
                return (mFieldCollection["System.Title"].Value).ToString();
            }

            set
            {
                mFieldCollection["System.Title"].Value = value;
            }
        }

        /// <summary>
        /// Falls back to the type name given at construction while no WorkItem exists; once one is
        /// loaded its own type field wins.
        /// </summary>
        public string Type
        {
            get
            {
                if (mWorkItem == null)
                    return mtype;
                return mWorkItem.Fields["System.WorkItemType"].ToString();
            }
        }

        /// <summary>
        /// Built on each read from the WorkItem's Url; throws when no WorkItem is loaded.
        /// </summary>
        public Uri Uri
        {
            get { return new Uri(mWorkItem.Url); }
        }

        /// <summary>
        /// Delegates by field name to the field collection, the same path the named properties use.
        /// </summary>
        public object this[string name]
        {
            get
            {
                return mFieldCollection[name].Value;
            }

            set
            {
                mFieldCollection[name].Value = value;
            }
        }

        /// <summary>
        /// A new collection on each read, bound to whichever WorkItem is loaded at that moment.
        /// </summary>
        public IDiscussionCollection Discussions
        {
            get { return new VsoDiscussionCollection(mWorkItem, mWiTrackingHttpClientParam); }
        }

        public OperationResult Copy()
        {
            throw new NotImplementedException("Method not implemented");
        }

        public OperationResult Copy(string targetType)
        {
            throw new NotImplementedException("Method not implemented");
        }

        /// <summary>
        /// Creates an item of the same type through the project and copies each field's value by
        /// name; links and attachments are not copied and the copy is not saved. Any exception is
        /// logged and returned as Failed together with the exception.
        /// </summary>
        public OperationResult CopyWithoutLinks()
        {
            OperationResult result = null;
            try
            {
                IWorkItem copiedWorkItem = mVsoWiProject.CreateNewWorkItem(Type);
                IFieldCollection fieldCollection = Fields;
                for (int i = 0; i < fieldCollection.Count; i++)
                {
                    copiedWorkItem.Fields[fieldCollection[i].Name].Value = fieldCollection[i].Value;
                }
                result = new OperationResult(OperationStatusTypes.Success, copiedWorkItem);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            return result;

        }

        public OperationResult GetNextState(string action)
        {
            throw new NotImplementedException("Method not implemented");
        }

        /// <summary>
        /// Always true; Validate likewise reports no invalid fields.
        /// </summary>
        public bool IsValid()
        {
            return true;
        }

        public OperationResult Open()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult PartialOpen()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult Reset()
        {
            throw new NotImplementedException("Method not implemented");
        }

        /// <summary>
        /// Sends all pending changes as one JSON patch: an update when a WorkItem is loaded,
        /// otherwise a create in the project from mVsoGuids with type mtype. With nothing pending
        /// it returns SuccessWithNoMessage without contacting the server.
        /// </summary>
        public OperationResult Save(bool skipOfflineVersion = true)
        {
            OperationResult res = null;
            bool isSuccess = false;
            int tryCount = 0;
            try
            {
                JsonPatchDocument updateDoc = new JsonPatchDocument();
                var operations = GetPendingOperations(false);
                if (operations.Count > 0)
                {
                    updateDoc = new JsonPatchDocument();
                    updateDoc.AddRange(operations);
                    List<string> defaultedFields = new List<string>();
                    // Retry loop: each rejected-field error edits updateDoc and tries again.
                    // isSuccess is also set to true on failures to stop the loop, so res, not
                    // isSuccess, carries the outcome.
                    while (!isSuccess && operations.Count > 0)
                    {
                        try
                        {
                            WorkItemTrackingHttpClient workItemTrackingClient = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                            WorkItem changed = null;
                            // This check picks update or create; creating needs mVsoGuids and
                            // mtype, which only the second constructor sets.
                            if (InternalWorkItem != null)
                            {
                                changed = workItemTrackingClient.UpdateWorkItemAsync(updateDoc, mWorkItem.Id.Value).Result;
                            }
                            else
                            {
                                changed = workItemTrackingClient.CreateWorkItemAsync(updateDoc, mVsoGuids.ProjectGuid, mtype).Result;
                                // Storing the created item also re-points the field collection,
                                // and makes Id and IsNew reflect the new server item.
                                InternalWorkItem = changed;
                            }
                            if (changed == null)
                            {
                                res = new OperationResult(OperationStatusTypes.Failed, "Failed to save workitem.");
                            }
                            // Pending state is cleared only after the server accepted the patch,
                            // so a failed save keeps the edits for a later attempt.
                            isSuccess = true;
                            ResetPendingOperations();
                            res = new OperationResult(OperationStatusTypes.Success);
                        }
                        catch (Exception ex)
                        {
                            // The blocking Result call wraps the client's error in an
                            // AggregateException, so the server's message is read from the inner
                            // exception.
                            Exception inexception = ex.InnerException;
                            string exMessage = inexception.Message;
                            // A message containing 'field' past its first character is handled as
                            // a field rejection; a message where it is absent or at index 0 takes
                            // the generic branch.
                            int fieldErrorMessageIndex = exMessage.IndexOf("field", StringComparison.CurrentCulture);
                            tryCount += 1;
                            if (fieldErrorMessageIndex > 0)
                            {
                                try
                                {
                                    // The rejected field is the first entry in mWorkItemFields
                                    // whose display name or reference name appears anywhere in the
                                    // message.
                                    WorkItemField invalidField = mWorkItemFields.Find(field => inexception.Message.Contains(field.Name) || inexception.Message.Contains(field.ReferenceName));

                                    if (invalidField != null)
                                    {
                                        // If the patch already sets the rejected field, that
                                        // operation is dropped and the rest is sent again, unless
                                        // it is a default added here, which ends the save. Only
                                        // when the patch does not touch the field is a default
                                        // value added, so a required field that was left out gets
                                        // filled.
                                        JsonPatchOperation operation = updateDoc.Find(patch => patch.Path.Contains(invalidField.ReferenceName));
                                        if (operation != null && defaultedFields.Contains(invalidField.ReferenceName))
                                        {
                                            isSuccess = true;
                                            res = new OperationResult(OperationStatusTypes.Failed, "Failed to save workitem.");
                                        }
                                        else if (operation != null)
                                        {
                                            updateDoc.Remove(operation);
                                        }
                                        else
                                        {
                                            // Recorded so that if the server rejects this default
                                            // as well, the next pass finds the operation in this
                                            // list and ends the save instead of looping.
                                            defaultedFields.Add(invalidField.ReferenceName);
                                            var defaultValue = new object();
                                            bool isSpecialCase = false;
                                            // Two fields get fixed values: the assignee becomes
                                            // the signed-in account name and the application type
                                            // a fixed label.
                                            switch (invalidField.ReferenceName)
                                            {
                                                case "System.AssignedTo":
                                                    defaultValue = mUserInfo.AccountName;
                                                    isSpecialCase = true;
                                                    break;
                                                case "Microsoft.VSTS.Feedback.ApplicationType":
                                                    defaultValue = "Web Application";
                                                    isSpecialCase = true;
                                                    break;
                                            }
                                            if (!isSpecialCase)
                                            {
                                                // Other fields get a default by data type; a String
                                                // field on type 'Bug' gets 'New Bug', but mtype is
                                                // empty for items from the first constructor, giving
                                                // 'New '. Types not listed keep a bare object as the
                                                // value.
                                                switch (invalidField.Type)
                                                {
                                                    case FieldType.String:
                                                        defaultValue = string.Format("New {0}",mtype);
                                                        break;
                                                    case FieldType.Integer:
                                                        defaultValue = 0;
                                                        break;
                                                    case FieldType.Double:
                                                        defaultValue = 0;
                                                        break;
                                                    case FieldType.DateTime:
                                                        defaultValue = DateTime.Now;
                                                        break;
                                                    case FieldType.Html:
                                                        defaultValue = "<html><body> </body></html>";
                                                        break;
                                                }
                                            }

                                            // A JSON Patch add on a field path sets the field
                                            // whether or not the item already has it.
                                            var field = new JsonPatchOperation()
                                            {
                                                Operation = Microsoft.VisualStudio.Services.WebApi.Patch.Operation.Add,
                                                Path = "/fields/" + invalidField.ReferenceName,
                                                Value = defaultValue
                                            };
                                            updateDoc.Add(field);
                                        }
                                    }
                                    else
                                    {
                                        // A field error naming no known field ends the save as
                                        // Failed.
                                        Helper.Log(LogLevel.Error, "Work item field not found.");
                                        isSuccess = true;
                                        res = new OperationResult(OperationStatusTypes.Failed, "Failed to save workitem.");
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    Helper.Log(LogLevel.Error, ex1);
                                    isSuccess = true;
                                    res = new OperationResult(OperationStatusTypes.Failed, "Failed to save workitem.");
                                }
                            }
                            else
                            {
                                // Errors not about a field end the save at once. A message
                                // starting with TF237111 is returned with its text and status 218
                                // in ExceptionDetails; any other gets the generic failure message.
                                Helper.Log(LogLevel.Error, ex);
                                isSuccess = true;
                                if (exMessage.IndexOf("TF237111", StringComparison.CurrentCulture) == 0)
                                {
                                    torneTo.Web.Common.ExceptionDetails exceptionDetails = new torneTo.Web.Common.ExceptionDetails();
                                    exceptionDetails.Details = exMessage;
                                    exceptionDetails.Status = 218;
                                    res = new OperationResult(OperationStatusTypes.Failed, exceptionDetails);
                                }
                                else
                                {
                                    res = new OperationResult(OperationStatusTypes.Failed, "Failed to save workitem.");
                                }
                            }
                        }
                    }
                }
                else
                {
                    res = OperationResult.SuccessWithNoMessage;
                }
            }
            catch (Exception ex)
            {
                // Exceptions outside the retry loop, such as from building the pending operations,
                // return Failed carrying the exception.
                res = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            return res;
        }

        /// <summary>
        /// Reloads the item with all expansions and re-points the field, link and attachment
        /// collections at the new WorkItem; needs a loaded item with an id, otherwise the failure
        /// is returned as Failed.
        /// </summary>
        public OperationResult SyncToLatest()
        {
            OperationResult operationResult = null;
            try
            {
                WorkItemTrackingHttpClient workItemTrackingClient = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                this.mWorkItem = workItemTrackingClient.GetWorkItemAsync(mWorkItem.Id.Value, expand: WorkItemExpand.All).Result;
                mFieldCollection.InternalWorkitem = mWorkItem;
                if (mVsoLinkCollection != null)
                {
                    mVsoLinkCollection.InternalWorkitem = mWorkItem;
                }
                if (mVsoAttachmentCollection != null)
                {
                    mVsoAttachmentCollection.InternalWorkitem = mWorkItem;
                }
                // Dropping the cache makes the next WorkItemLinks or WorkItemHisotry read rebuild
                // link history from the server.
                mWorkItemLinks = null;
                operationResult = new OperationResult(OperationStatusTypes.Success);
            }
            catch (Exception ex)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            return operationResult;
        }

        public ICollection<IField> Validate()
        {
            return new List<IField>();
        }

        #endregion IWorkItem

        #region IChildWorkitem
        public string RelationshipToParent
        {
            get { return string.Empty; }
        }
        #endregion
        #region IHierarchicalWorkitem

        //
        // Summary:
        //     Gets the collection of work items that are direct children of this work item
        //     in the work item hierarchy.
        //
        // Returns:
        //     Returns the work items' children.
        public WrapperCollection<IWorkItem> Children
        {
            get { return mChildren; }
            set { mChildren = value; }
        }
        #endregion
        #region IWorkItemHistory

        /// <summary>
        /// Current links only: the cached history filtered to entries whose RemovedDate is still
        /// DateTime.MaxValue, meaning opened by an active entry and never closed. The cache is
        /// built once and shared with WorkItemHisotry.
        /// </summary>
        public IWorkItemLinkCollectiion WorkItemLinks
        {
            get
            {
                List<IWorkItemLink> workItemLinks = new List<IWorkItemLink>();
                if (mWorkItemLinks == null)
                {
                    mWorkItemLinks = GetWorkItemLinks();
                }
                workItemLinks = mWorkItemLinks.Where(workItemLink => workItemLink != null && workItemLink.RemovedDate == DateTime.MaxValue).ToList();
                VsoWorkItemLinkCollectiion workItemLinksRes = new VsoWorkItemLinkCollectiion(workItemLinks);
                return workItemLinksRes;
            }
        }

        /// <summary>
        /// Full history from the same cache, including links closed by inactive entries and open
        /// ones.
        /// </summary>
        public IWorkItemLinkCollectiion WorkItemHisotry
        {
            get {
                if (mWorkItemLinks == null)
                {
                    mWorkItemLinks = GetWorkItemLinks();
                }
                VsoWorkItemLinkCollectiion workItemLinks = new VsoWorkItemLinkCollectiion(mWorkItemLinks);
                return workItemLinks;
            }
        }

        #endregion IWorkItemHistory

        #region IWorkItem
        /// <summary>
        /// Looks up the attachment by id among this item's attachments and adds it to the target's
        /// collection; a nonnegative id from Add counts as success. Bad arguments, an unknown id, a
        /// failed add or an exception all return the Failed result made at the start, with a
        /// message for the lookup and add cases.
        /// </summary>
        public OperationResult CopyAttachmentTo(int attachmentId, IWorkItem targetWorkItem)
        {
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                if (attachmentId > 0 && targetWorkItem != null)
                {
                    IAttachment attachment = null;
                    for (int i = 0; i < Attachments.Count; i++)
                    {
                        if (Attachments[i] != null && Attachments[i].Id == attachmentId)
                        {
                            attachment = Attachments[i];
                            break;
                        }
                    }
                    if (attachment == null)
                    {
                        result.Message = "No attachments found";
                    }
                    else
                    {
                        int addedId = targetWorkItem.Attachments.Add(attachment);
                        if (addedId >= 0)
                        {
                            result = new OperationResult(OperationStatusTypes.Success);
                        }
                        else
                        {
                            result.Message = "Failed to add attachment to the target work item.";
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Helper.Log(LogLevel.Error, exception);
            }
            return result;
        }

        /// <summary>
        /// Adds a local file straight to the target; this item's own attachments are not consulted.
        /// An empty path or null target returns Failed with no message.
        /// </summary>
        public OperationResult CopyAttachmentTo(string attachmentLocalPath, IWorkItem targetWorkItem)
        {
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                if (!string.IsNullOrEmpty(attachmentLocalPath) && targetWorkItem != null)
                {
                    int addedId = targetWorkItem.Attachments.Add(attachmentLocalPath);
                    if (addedId >= 0)
                    {
                        result = new OperationResult(OperationStatusTypes.Success);
                    }
                    else
                    {
                        result.Message = "Failed to add attachment to the target work item.";
                    }
                }
            }
            catch (Exception exception)
            {
                Helper.Log(LogLevel.Error, exception);
            }
            return result;
        }

        /// <summary>
        /// Uploads the stream to the attachment store and returns the reference URL; on failure the
        /// exception is logged and the Url of the empty reference created at the start is returned.
        /// </summary>
        public string UploadToAttachementStore(Stream stream)
        {
            AttachmentReference result = new AttachmentReference();
            try
            {
                WorkItemTrackingHttpClient workItemTrackingClient = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                result = workItemTrackingClient.CreateAttachmentAsync(stream).Result;
            }
            catch (Exception exception)
            {
                Helper.Log(LogLevel.Error, exception);
            }
            return result.Url;
        }
        #endregion

        #region IWIModifier
        /// <summary>
        /// Does nothing, in line with IsOpen always being false.
        /// </summary>
        public void CloseWorkItem()
        {
        }

        /// <summary>
        /// No definition object is returned; the constructors reach field definitions through the
        /// project instead.
        /// </summary>
        public IWorkItemDefinition GetDefinition()
        {
            return null;
        }

        /// <summary>
        /// Returns a new empty document that holds none of the item's data.
        /// </summary>
        public XmlDocument GetXml()
        {
            return new XmlDocument();
        }
        #endregion
    }
}
