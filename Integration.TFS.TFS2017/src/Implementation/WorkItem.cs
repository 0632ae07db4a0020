/*
 * Adapts one work item to IWorkItem, backed either by a TFS client object-model work item or, when
 * none exists, by a VirtualWorkItem. The constructors store the project and credentials, work out
 * UpdateId, and then call RefreshOfflineValues, which caches the title and id and can load
 * discussions. Save, Reset and SyncToLatest change the client item and then call
 * RefreshOfflineValues again. Fields, Links, State, Title, Type, Id and TemporaryId check whether
 * the client item is null and otherwise read the virtual item; most other members forward straight
 * to the client item. Operations catch exceptions and return a Failed OperationResult, while the
 * indexer logs and rethrows as InvalidArgumentException.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Integration.Mongo;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Xml;

namespace Integration.TFS.TFS2017.Implementation
{
    /// <summary>
    /// Wraps the Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem object
    /// </summary>
    internal class WorkItem : IWorkItem
    {
        #region Fields

        /// <summary>
        /// The wrapped client work item. It is null when the instance was built from a
        /// VirtualWorkItem, and many members read it with no null check.
        /// </summary>
        private Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem item;
        private object _tag;
        /// <summary>
        /// Cached title, filled by RefreshOfflineValues, the Title getter or the Title setter.
        /// After a failed read it holds "[Error] " plus the exception message.
        /// </summary>
        private string mTitle;
        /// <summary>
        /// Created by RefreshOfflineValues when offline values are requested, or on first access to
        /// Discussions. Once created, the same object is refreshed rather than replaced.
        /// </summary>
        private DiscussionCollection mDiscussionCollection;
        /// <summary>
        /// Child wrappers. SetVirtualWorkItemChildren, ChildrenInternal or Children set it;
        /// otherwise it stays null.
        /// </summary>
        private WrapperCollection<IWorkItem> mChildren;
        /// <summary>
        /// Built on the first read of Attachments and returned unchanged afterwards.
        /// </summary>
        private IAttachmentCollection attachments = null;
        private WIProject mWiProject = null;
        private ICredentials mCredentials = null;
        /// <summary>
        /// Source of values whenever item is null.
        /// </summary>
        private VirtualWorkItem virtualWorkItem;
        /// <summary>
        /// REST work item type cached by GetXml after a successful fetch. A failed fetch leaves it
        /// null, so the next GetXml call tries again.
        /// </summary>
        private Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemType mWorkItemTypeRest;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkItem"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        internal WorkItem(Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem item, WIProject wiProject, ICredentials credentials, int updateId = -1, bool shouldGetUpdateID = true)
            : this(item, false, wiProject, credentials, updateId, shouldGetUpdateID)
        {
        }

        /// <summary>
        /// -1 means not loaded yet and 0 is written after a failed load. RefreshOfflineValues
        /// reloads on either value, but the Id getter reloads only on -1.
        /// </summary>
        private int mId = -1;

        private string mRelationshipToParent = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkItem"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="skipOfflineVersion">if set to <c>true</c> [skip offline version].</param>
        internal WorkItem(Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem item, bool skipOfflineVersion, WIProject wiProject, ICredentials credentials, int updateId = -1, bool shouldGetUpdateID = true)
        {
            // Store Local Work Item
            this.item = item;
            mWiProject = wiProject;
            mCredentials = credentials;
            // A missing client item, or one whose Id is zero or negative, gets UpdateId -1 without
            // a server query. When shouldGetUpdateID is false for a positive Id, UpdateId keeps
            // the auto-property default of 0.
            if (item == null || item.Id <= 0)
            {
                UpdateId = -1;
            }
            else if (shouldGetUpdateID)
            {
                // A caller-supplied updateId wins. Only the sentinel -1 asks the project for the
                // update id, using the item's Id and ChangedDate.
                UpdateId = (updateId == -1 ? wiProject.GetWorkItemUpdateId(item.Id, item.ChangedDate) : updateId);
            }

            // UpdateId is already set at this point, so RefreshOfflineValues queries again only
            // when it is still -1.
            RefreshOfflineValues(skipOfflineVersion, shouldGetUpdateID);
        }


        /// <summary>
        /// Builds a wrapper for a VirtualWorkItem. UpdateId is never assigned on this path, so it
        /// reads 0. Any exception is logged, which can leave the instance only partly filled in.
        /// </summary>
        internal WorkItem(VirtualWorkItem virtualWorkItem, bool skipOfflineVersion, WIProject wiProject, ICredentials credentials)
        {
            try
            {
                mWiProject = wiProject;
                mCredentials = credentials;
                this.virtualWorkItem = virtualWorkItem;

                RefreshOfflineValues(skipOfflineVersion, true);

                // Runs after this item's own values are cached, so a failure among the children
                // cannot clear the parent's title or id.
                SetVirtualWorkItemChildren(virtualWorkItem, skipOfflineVersion);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Wraps every VirtualWorkItem in Links as a child. Each child is built through the virtual
        /// constructor, which builds that child's own children, so the whole link tree is wrapped
        /// eagerly. mChildren is assigned only after the loop completes, so a failure partway
        /// through leaves the previous value in place. A null Links also leaves mChildren
        /// unchanged.
        /// </summary>
        private void SetVirtualWorkItemChildren(VirtualWorkItem virtualWorkItem, bool skipOfflineVersion)
        {
            try
            {
                var virtualWorkItemLinks = virtualWorkItem.Links;
                List<IWorkItem> list = new System.Collections.Generic.List<IWorkItem>();
                if (virtualWorkItemLinks != null)
                {
                    foreach (var item in virtualWorkItemLinks)
                    {
                        // Recursive construction: the child shares this wrapper's project,
                        // credentials and skipOfflineVersion choice.
                        IWorkItem workItem = new WorkItem(item, skipOfflineVersion, mWiProject, mCredentials);
                        list.Add(workItem);
                    }
                    var wcItem = new WrapperCollection<IWorkItem>(list);
                    mChildren = wcItem;

                }

            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
        }

        /// <summary>
        /// Refreshes the local values of the WorkItem object.
        /// </summary>
        /// <remarks>
        /// This method does not throw any exceptions.  Instead, it logs error values
        /// into the values that it attempted to retrieve.  This allows things to still
        /// display even if something major has failed.
        /// 
        /// This method gets called each time the "Save" method is called.
        /// </remarks>
        internal void RefreshOfflineValues(bool skipOfflineVersion = true, bool shouldGetUpdateID = true)
        {
            // Refresh Main Fields
            try
            {
                // The title comes from the virtual item when there is no client item. Any
                // exception becomes an "[Error] " title so the item can still be shown.
                if (item == null)
                {
                    mTitle = virtualWorkItem.Title;
                }
                else
                {
                    mTitle = item.Title;
                }
            }
            catch (Exception ex)
            {
                mTitle = "[Error] " + ex.Message;
                Helper.Log(LogLevel.Error, ex);
            }
            try
            {
                // A positive cached id is kept, so later refreshes also skip the UpdateId query. A
                // cached 0 is retried, which lets an id that first read as 0 be picked up on the
                // refresh that Save performs.
                if (mId == -1 || mId == 0)
                {
                    if (item == null)
                    {
                        // Convert.ToInt32 throws on a non-numeric virtual Id. The outer catch then
                        // stores 0.
                        mId = Convert.ToInt32(virtualWorkItem.Id);
                    }
                    else
                    {
                        mId = item.Id;
                        // When the application mode equals "API" (compared case-insensitively) and
                        // the SkipExtraCallsReloadArtifacts configuration state is present, the
                        // UpdateId query is suppressed regardless of the caller's flag.
                        if (string.Compare(CommonUtility.MR4DevOpsApplicationMode, "API", true) == 0
                            && CommonUtility.HasConfigurationState(ConfigurationStateFields.SkipExtraCallsReloadArtifacts))
                        {
                            shouldGetUpdateID = false;
                        }
                        // Queries only when no UpdateId was set earlier. A failure resets it to -1
                        // and is logged, without disturbing the id just cached.
                        if (shouldGetUpdateID && UpdateId == -1)
                        {
                            try
                            {
                                UpdateId = mWiProject.GetWorkItemUpdateId(mId, ChangedDate);
                            }
                            catch (Exception ex)
                            {
                                UpdateId = -1;
                                Helper.Log(LogLevel.Error, ex);
                            }

                        }
                    }

                }
            }
            catch (Exception ex)
            {
                mId = 0;
                Helper.Log(LogLevel.Error, ex);
            }

            // Get History Values
            try
            {
                // Discussions are loaded only when the caller asks for offline values and a client
                // item exists, so virtual items never get one here. The default skipOfflineVersion
                // of true skips this block entirely.
                if (!skipOfflineVersion && item != null)
                {
                    if (mDiscussionCollection == null)
                    {
                        mDiscussionCollection = new DiscussionCollection(item);

                    }
                    else
                    {
                        mDiscussionCollection.Refresh();
                    }
                }

            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
        }

        
        #endregion

        #region IWorkItem Members

        /// <summary>
        /// Returns the IWorkItemDefinition associated with a given work item type.
        /// </summary>
        /// <returns>
        /// Null if failure
        /// </returns>
        public IWorkItemDefinition GetDefinition()
        {
            // Stays null if the project lookup throws, so callers must check for null.
            IWorkItemDefinition definition = null;
            try
            {
                // Type gives the client item's type name or the ToString of the virtual item's
                // VType.
                definition = mWiProject.GetWorkItemDefinition(Type);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }

            return definition;
        }

        /// <summary>
        /// Returns the work item type definition as XML. The REST XmlForm is preferred and cached;
        /// if it is unavailable, the client type's DisplayForm is used. If loading fails, the
        /// failure is logged and an empty XmlDocument with no DocumentElement is returned, never
        /// null.
        /// </summary>
        public XmlDocument GetXml()
        {
            XmlDocument doc = new System.Xml.XmlDocument();
            try
            {
                if (mWorkItemTypeRest == null)
                {
                    try
                    {
                        // The HTTP client is built from the project's TfsClient server URI and VSS
                        // credentials, and is disposed after the single call.
                        using (var wiClient = new WorkItemTrackingHttpClient(new Uri(mWiProject.TfsClient.ServerUri), mWiProject.TfsClient.GetVssCredentials()))
                        {
                            // Blocks on .Result, so a failed request surfaces as an exception
                            // caught just below, leaving mWorkItemTypeRest null.
                            mWorkItemTypeRest = wiClient.GetWorkItemTypeAsync(item.Project.Guid, Type).Result;
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError("Failed to get workItemTypeRest");
                        DebugLogger.LogError(ex);
                    }
                }

                if (mWorkItemTypeRest == null)
                {
                    // Fallback used when the REST type could not be fetched.
                    doc.LoadXml(item.Type.DisplayForm);
                }
                else
                {
                    doc.LoadXml(mWorkItemTypeRest.XmlForm);
                }

               
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }

            return doc;
        }
        /// <summary>
        /// Raw client item for other classes in this assembly. It is null for virtual items.
        /// </summary>
        internal Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem LocalWorkItem
        {
            get { return item; }
        }
        /// <summary>
        /// Write-only. The incoming list is copied into a new List, so later changes to the
        /// caller's list do not affect Children. A null value makes the List constructor throw
        /// ArgumentNullException.
        /// </summary>
        internal IList<WorkItem> ChildrenInternal
        {
            set
            {
                List<IWorkItem> list = new System.Collections.Generic.List<IWorkItem>(value);
                mChildren = new WrapperCollection<IWorkItem>(list); ;
            }
        }
        /// <summary>
        /// Write-only. The value is read back through RelationshipToParent.
        /// </summary>
        internal string RelationShipToParentInternal
        {
            set
            {
                mRelationshipToParent = value;
            }
        }

        #region Server-Side Properties

        /// <summary>
        /// Server-side properties forward to the client item. Setters change it in memory only; the
        /// change reaches the server when Save calls item.Save.
        /// </summary>
        public int AreaId
        {
            get { return item.AreaId; }
            set { item.AreaId = value; }
        }
        public string AreaPath
        {
            get { return item.AreaPath; }
            set { item.AreaPath = value; }
        }



        public int AttachedFileCount
        {
            get { return item.AttachedFileCount; }
        }
        /// <summary>
        /// Built once from the client item's attachments and the stored credentials. Later Save or
        /// SyncToLatest calls keep returning this same wrapper.
        /// </summary>
        public IAttachmentCollection Attachments
        {
            get
            {
                if (attachments == null)
                {
                    attachments = new AttachmentCollection(item.Attachments, mCredentials);
                }
                return attachments;
            }
        }
        public string ChangedBy
        {
            get { return item.ChangedBy; }
        }
        public DateTime ChangedDate
        {
            get { return item.ChangedDate; }
        }
        public string CreatedBy
        {
            get { return item.CreatedBy; }
        }
        public DateTime CreatedDate
        {
            get { return item.CreatedDate; }
        }
        /// <summary>
        /// Gets work item description
        /// </summary>
        public string Description
        {
            get { return item.Description; }
            set { item.Description = value; }
        }
        public int ExternalLinkCount
        {
            get { return item.ExternalLinkCount; }
        }

        /// <summary>
        /// A new FieldCollection is built on every access: from VirtualProperties for virtual
        /// items, otherwise from the client fields.
        /// </summary>
        public IFieldCollection Fields
        {
            get {
                IFieldCollection fields;
                if(item == null)
                {
                    fields = new FieldCollection(virtualWorkItem.VirtualProperties);
                }
                else
                {
                    //NOTE!!
                    //This fields are for the local behaviour cause for a virtual workitem our 
                    //this part of the code is not required and its throwing exceptions
                    fields = new FieldCollection(item.Fields);

                }
               
                return fields; }
        }
        public string History
        {
            get { return item.History; }
            set { item.History = value; }
        }
        public int HyperLinkCount
        {
            get { return item.HyperLinkCount; }
        }

        /// <summary>
        /// Loads lazily only while mId is -1. A failed load stores and returns 0, and later reads
        /// keep returning 0 until RefreshOfflineValues retries.
        /// </summary>
        public int Id
        {
            get
            {
                if (mId == -1)
                {
                    try
                    {
                        if (item == null)
                        {
                            mId = Convert.ToInt32(virtualWorkItem.Id);
                        }
                        else
                        {

                            mId = item.Id;
                        }
                    }
                    catch (Exception ex)
                    {
                        mId = 0;
                        Helper.Log(LogLevel.Error, ex);
                    }
                }
                return mId;
            }
        }
        public bool IsDirty
        {
            get { return item.IsDirty; }
        }
        public bool IsNew
        {
            get { return item.IsNew; }
        }
        public bool IsOpen
        {
            get { return item.IsOpen; }
        }
        public bool IsPartialOpen
        {
            get { return item.IsPartialOpen; }
        }
        public bool IsReadOnly
        {
            get { return item.IsReadOnly; }
        }
        public bool IsReadOnlyOpen
        {
            get { return item.IsReadOnlyOpen; }
        }
        public int IterationId
        {
            get { return item.IterationId; }
            set { item.IterationId = value; }
        }
        public string IterationPath
        {
            get { return item.IterationPath; }
            set { item.IterationPath = value; }
        }
        /// <summary>
        /// A new LinkCollection is built on every access, from whichever source backs this item.
        /// </summary>
        public ILinkCollection Links
        {
            get
            {
                ILinkCollection links;
                if (item == null)
                {
                    links = new LinkCollection(virtualWorkItem.Links, mWiProject, mCredentials);
                }
                else
                {
                    links = new LinkCollection(item.Links, mWiProject, mCredentials);
                }
                return links; }
        }
        /// <summary>
        /// Returns null for items backed by a client work item, because virtualWorkItem is then
        /// null.
        /// </summary>
        public List<VirtualWorkItem> VirtualLinks
        {
            get
            {
                if(virtualWorkItem == null)
                {
                    return null;
                }
                else
                {
                    return virtualWorkItem.Links;
                }
            }
        }
        public string Reason
        {
            get { return item.Reason; }
            set { item.Reason = value; }
        }
        public int RelatedLinkCount
        {
            get { return item.RelatedLinkCount; }
        }
        public int Rev
        {
            get { return item.Rev; }
        }
        public DateTime RevisedDate
        {
            get { return item.RevisedDate; }
        }
        public int Revision
        {
            get { return item.Revision; }
        }
        /// <summary>
        /// A new RevisionCollection is built on every access from the client item's revisions.
        /// </summary>
        public IRevisionCollection Revisions
        {
            get
            {
                IRevisionCollection revisions = new RevisionCollection(item.Revisions, mWiProject, mCredentials);
                return revisions;
            }
        }
        /// <summary>
        /// Gets/Sets the worki item state
        /// </summary>
        public string State
        {
            // The getter supports both sources, but the setter writes only to the client item.
            get {
                string toReturn = string.Empty;
                if (item == null)
                {
                    toReturn = virtualWorkItem.State;
                }
                else
                    toReturn = item.State;

                return toReturn;
            }
            set { item.State = value; }
        }
        /// <summary>
        /// Gets the Temporary Id of the work item. Item must be saved
        /// before it will have an actual Id.
        /// </summary>
        public int TemporaryId
        {
            // For virtual items the Uid is converted to int. If the conversion or the read fails,
            // the error is logged and 0 is returned.
            get
            {
                int toReturn = 0;
                try
                {
                    if (item == null)
                    {
                        toReturn = Convert.ToInt32(virtualWorkItem.Uid);
                    }
                    else
                    {
                        toReturn = item.TemporaryId;
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                    DebugLogger.LogInfo("#WorkItem.TemporaryId");
                }
                return toReturn;
              
            }
        }
        /// <summary>
        /// Gets/Sets the title (name) of the work item
        /// </summary>
        public string Title
        {
            // Reloads only when the cache is null or empty. An "[Error] " text is not empty, so it
            // stays cached until RefreshOfflineValues or the setter replaces it.
            get
            {
                if (string.IsNullOrEmpty(mTitle))
                {
                    try
                    {
                        if (item == null)
                        {

                            mTitle = virtualWorkItem.Title;
                        }
                        else
                        {
                            mTitle = item.Title;
                        }
                    }
                    catch (Exception ex)
                    {
                        mTitle = "[Error] " + ex.Message;
                        Helper.Log(LogLevel.Error, ex);
                    }
                }
                return mTitle;
            }
            // The assignment itself is outside the try, so a failing write propagates to the
            // caller. The value is then read back so that mTitle mirrors what the source returns
            // rather than the value passed in.
            set
            {
                if(item==null)
                {
                    virtualWorkItem.Title = value;
                }
                else
                {
                    item.Title = value;
                }

                try
                {
                    if (item == null)
                    {
                        mTitle = virtualWorkItem.Title;
                    }
                    else
                    {
                        mTitle = item.Title;
                    }
                }
                catch (Exception ex)
                {
                    mTitle = "[Error] " + ex.Message;
                    
                    Helper.Log(LogLevel.Error, ex);
                }
            }
        }
        /// <summary>
        /// Virtual items report their VType through ToString; client items report their type's
        /// Name.
        /// </summary>
        public string Type
        {
            get
            {
                string type;
                if (item == null)
                    type = virtualWorkItem.VType.ToString();
                else
                    type = item.Type.Name;

                return type; }
        }
        public Uri Uri
        {
            get { return item.Uri; }
        }

        /// <summary>
        /// Gets the value of a field on the work item.
        /// </summary>
        /// <value>The value of the field on the work item.</value>
        /// <exception cref="Torrarix.TfsClients.Api.InvalidArgumentException">Throws an InvalidArgumentException when an site exception is thrown.</exception>
        public object this[string name]
        {
            // Unlike the OperationResult methods, the indexer logs the error and rethrows it as
            // InvalidArgumentException with the original as the inner exception.
            get
            {
                try
                {
                    return item[name];
                }
                catch (Exception ex)
                {
                    Helper.Log(LogLevel.Error, ex);
                    throw new InvalidArgumentException(ex.Message, ex);
                }
            }
            set
            {
                try
                {
                    item[name] = value;
                }
                catch (Exception ex)
                {
                    Helper.Log(LogLevel.Error, ex);
                    throw new InvalidArgumentException(ex.Message, ex);
                }
            }
        }

        #endregion

        /// <summary>
        /// Copies the item through the client API and wraps the copy. On failure the result carries
        /// the original client item and the exception.
        /// </summary>
        public OperationResult Copy()
        {
            // Create the operation result for the return value
            OperationResult result = null;

            // Try to copy the work item
            try
            {
                Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem copiedItem = item.Copy();
                // The UpdateId passed along is used only when the copy reports a positive Id;
                // otherwise the constructor sets -1.
                IWorkItem iCopiedItem = new WorkItem(copiedItem, mWiProject, mCredentials, UpdateId);
                result = new OperationResult(OperationStatusTypes.Success, iCopiedItem);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
                result = new OperationResult(OperationStatusTypes.Failed, item, ex);
            }

            return result;
        }
        public OperationResult Copy(string targetType)
        {
            // Make sure we have the arguments
            Helper.IsNull(targetType);

            // Create the operation result for the return value
            OperationResult result = null;

            // Try to copy the work item
            try
            {
                // Looks the type up by name in the project. An unknown name throws, and the
                // exception is reported as Failed.
                WorkItemType type = item.Project.WorkItemTypes[targetType];
                Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem copiedItem = item.Copy(type);
                IWorkItem iCopiedItem = new WorkItem(copiedItem, mWiProject, mCredentials, UpdateId);
                result = new OperationResult(OperationStatusTypes.Success, iCopiedItem);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
                result = new OperationResult(OperationStatusTypes.Failed, item, ex);
            }

            return result;
        }
        /// <summary>
        /// * Copies a work item without copying the links (even includes the WorkItemLinkFlags... we don't Copy)

        /// </summary>
        public OperationResult CopyWithoutLinks()
        {
            // Create a default section
            OperationResult result = null;

            try
            {
                // Only CopyFiles is passed, so attachments are copied but links are not. The
                // target type is the current item's own type.
                WorkItemCopyFlags flags = Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemCopyFlags.CopyFiles;
                WorkItemType type = item.Project.WorkItemTypes[Type];

                Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem copiedItem = item.Copy(type, flags);
                // skipOfflineVersion is true, so no discussion collection is loaded for the copy.
                IWorkItem iCopiedItem = new WorkItem(copiedItem, true, mWiProject, mCredentials, UpdateId);                
                result = new OperationResult(OperationStatusTypes.Success, iCopiedItem);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
                result = new OperationResult(OperationStatusTypes.Failed, item, ex);
            }

            // Return the results
            return result;
        }
        public OperationResult GetNextState(string action)
        {
            // Make sure we have the arguments
            Helper.IsNull(action);

            // Create the operation result for the return value
            OperationResult result = null;

            // Try to Get the Next State
            try
            {
                // On success the OperationResult carries the next state string for the given
                // action.
                string nextState = item.GetNextState(action);
                result = new OperationResult(OperationStatusTypes.Success, nextState);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
                result = new OperationResult(OperationStatusTypes.Failed, item, ex);
            }

            return result;
        }
        /// <summary>
        /// Forwards to the client item, so it needs one. Exceptions propagate instead of being
        /// wrapped in an OperationResult.
        /// </summary>
        public bool IsValid()
        {
            return item.IsValid();
        }
        /// <summary>
        /// On success the result carries no value; only the client item's open state changes.
        /// </summary>
        public OperationResult Open()
        {
            // Create a default section
            OperationResult result = null;

            // Open the work item
            try
            {
                item.Open();
                result = new OperationResult(OperationStatusTypes.Success);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
                result = new OperationResult(OperationStatusTypes.Failed, item, ex);
            }

            // Return the results
            return result;
        }
        public OperationResult PartialOpen()
        {
            // Create a default section
            OperationResult result = null;

            // Open the work item
            try
            {
                item.PartialOpen();
                result = new OperationResult(OperationStatusTypes.Success);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
                result = new OperationResult(OperationStatusTypes.Failed, item, ex);
            }

            // Return the results
            return result;
        }
        /// <summary>
        /// Discards unsaved changes, then refreshes with the defaults. skipOfflineVersion is true,
        /// so an existing discussion collection is not refreshed, and a positive cached id is kept.
        /// </summary>
        public OperationResult Reset()
        {
            // Create a default section
            OperationResult result = null;

            try
            {
                item.Reset();
                this.RefreshOfflineValues();
                result = new OperationResult(OperationStatusTypes.Success);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
                result = new OperationResult(OperationStatusTypes.Failed, item, ex);
            }

            // Return the results
            return result;
        }

        /// <summary>
        /// Order matters: the server save comes first, cached values are refreshed from the saved
        /// item, and the file system cleanup runs only after both succeed. Any exception in that
        /// sequence returns Failed with the client item.
        /// </summary>
        public OperationResult Save(bool skipOfflineVersion=true)
        {
            DebugLogger.LogStart("WorkItem", "Save");
            // Create a default section
            OperationResult result = null;

            // Save it!
            try
            {
                item.Save();
                RefreshOfflineValues(skipOfflineVersion);
                // Removes the fixed-name path through FileSystemUtility.SafeDelete after each
                // successful save.
                FileSystemUtility.SafeDelete("iGWADownload");
                result = new OperationResult(OperationStatusTypes.Success);
            }
            catch (WorkItemLinkValidationException ex)
            {
                DebugLogger.LogError(ex);
                
                // Relies on LinkExceptionType sharing member names with the library's exception
                // type, because the conversion goes through ToString and Enum.Parse.
                TfsWorkItemException wiEx = new TfsWorkItemException
                {
                    ExceptionType = (LinkExceptionType)Enum.Parse(typeof(LinkExceptionType), ex.ExceptionType.ToString()),
                    ExceptionMessage = ex.Message
                };

                result = new OperationResult(OperationStatusTypes.Failed, item, wiEx);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                result = new OperationResult(OperationStatusTypes.Failed, item, ex);
            }

            DebugLogger.LogEnd("WorkItem", "Save");
            // Return the results
            return result;
        }
        /// <summary>
        /// Reloads the latest server revision into the client item, then re-caches title, id and
        /// UpdateId with the defaults.
        /// </summary>
        public OperationResult SyncToLatest()
        {
            // Create a default section
            OperationResult result = null;

            try
            {
                item.SyncToLatest();
                RefreshOfflineValues();
                result = new OperationResult(OperationStatusTypes.Success);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
                result = new OperationResult(OperationStatusTypes.Failed, item, ex);
            }

            // Return the results
            return result;
        }
        /// <summary>
        /// Returns the fields that fail validation as IField wrappers, or an empty list when none
        /// fail. There is no try here, so exceptions from item.Validate reach the caller.
        /// </summary>
        public ICollection<IField> Validate()
        {
            // Pre-Setup
            IList<IField> returnValue = new List<IField>();

            // Validate
            System.Collections.ArrayList arList = item.Validate();
            if (arList != null)
            {
                for (int i = 0; i < arList.Count; i++)
                {
                    Microsoft.TeamFoundation.WorkItemTracking.Client.Field field = arList[i] as Microsoft.TeamFoundation.WorkItemTracking.Client.Field;
                    // Each invalid field is matched by Id in a newly built FieldCollection,
                    // because Fields constructs one on every access.
                    IField iField = this.Fields.GetById(field.Id);
                    returnValue.Add(iField);
                }
            }

            return returnValue;
        }


        #endregion


        /// <summary>
        /// Caller-owned value that this class stores but never reads.
        /// </summary>
        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }


        /// <summary>
        /// Reads the project from the client item, so it needs one.
        /// </summary>
        public string ProjectName
        {
            get
            {
                return this.LocalWorkItem.Project.Name;

            }

        }


        /// <summary>
        /// Formats the client item's current Id and Title, not the cached values; for example Id 42
        /// and Title "Crash on start" give "[42] Crash on start".
        /// </summary>
        public override string ToString()
        {
            string toReturn = String.Format("[{0}] {1}", item.Id, item.Title);

            return toReturn;
        }


        /// <summary>
        /// This gets discussions stuff
        /// </summary>
        public IDiscussionCollection Discussions
        {
            // Created on first access. A failure is logged and returns null, and the next access
            // tries again.
            get
            {
                if (mDiscussionCollection == null)
                {
                    try
                    {
                        mDiscussionCollection = new DiscussionCollection(item);
                    }
                    catch (Exception ex)
                    {
                        Helper.Log(LogLevel.Error, ex);
                    }

                }
                return mDiscussionCollection;
            }
        }


        /// <summary>
        /// Gets the realtionship to the parent work item workitem instance
        /// </summary>
        public string RelationshipToParent
        {
            // Empty string unless RelationShipToParentInternal has set it.
            get { return mRelationshipToParent; }
        }
        /// <summary>
        /// Gets child work item instances for current workitem
        /// </summary>
        public WrapperCollection<IWorkItem> Children
        {
            // Null unless children were set by a constructor, ChildrenInternal or this setter.
            get { return mChildren; }
            set { mChildren = value; }
        }


        /// <summary>
        /// Gets work item links
        /// </summary>
        public IWorkItemLinkCollectiion WorkItemLinks
        {
            get
            {
                // A new wrapper over the client item's work item links is built on every access.
                IWorkItemLinkCollectiion collection = new WorkItemLinkCollectiion(item.WorkItemLinks);
                return collection;
            }

        }

        public IWorkItemLinkCollectiion WorkItemHisotry
        {
            get
            {
                // Wraps the client item's link history rather than its current links, again as a
                // new wrapper on each access.
                IWorkItemLinkCollectiion collection = new WorkItemLinkCollectiion(item.WorkItemLinkHistory);
                return collection;
            }

        }

        /// <summary>
        /// -1 means none could be obtained; 0 means it was never assigned, as for virtual items or
        /// when lookups are skipped.
        /// </summary>
        public int UpdateId
        {
            get;
            private set;
        }

        /// <summary>
        /// Starts as Failed, so an id of zero or less or a null target returns Failed without a
        /// message. The attachment is found by a linear search over Attachments, which also builds
        /// that collection on first use. A return of 0 or more from the target's Add counts as
        /// success. Exceptions are logged and leave the Failed result.
        /// </summary>
        public OperationResult CopyAttachmentTo(int attachmentId, IWorkItem targetWorkItem)
        {
            OperationResult opReport = new OperationResult(OperationStatusTypes.Failed);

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

                    // An id with no matching attachment returns Failed with a message rather than
                    // throwing.
                    if (attachment == null)
                    {
                        opReport.Message = "No attachments found";
                    }
                    else
                    {
                        int newAttachmentId = targetWorkItem.Attachments.Add(attachment);
                        if (newAttachmentId >= 0)
                        {
                            opReport = new OperationResult(OperationStatusTypes.Success);
                        }
                        else
                        {
                            opReport.Message = "Failed to add attachment to the target work item.";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }

            return opReport;
        }

        /// <summary>
        /// Adds a file from a local path to the target work item. A null or empty path or a null
        /// target returns Failed without a message. As in the overload above, an Add result of 0 or
        /// more means success.
        /// </summary>
        public OperationResult CopyAttachmentTo(string attachmentLocalPath, IWorkItem targetWorkItem)
        {
            OperationResult opReport = new OperationResult(OperationStatusTypes.Failed);

            try
            {
                if (!String.IsNullOrEmpty(attachmentLocalPath) && targetWorkItem != null)
                {
                    int newAttachmentId = targetWorkItem.Attachments.Add(attachmentLocalPath);
                    if (newAttachmentId >= 0)
                    {
                        opReport = new OperationResult(OperationStatusTypes.Success);
                    }
                    else
                    {
                        opReport.Message = "Failed to add attachment to the target work item.";
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }

            return opReport;
        }

        /// <summary>
        /// Forwards to the client item's Close, so it needs a client item.
        /// </summary>
        public void CloseWorkItem()
        {
            this.item.Close();
        }

        /// <summary>
        /// Uploads the stream as a work item attachment and returns its URL; null when the upload fails.
        /// </summary>
        public string UploadToAttachementStore(System.IO.Stream stream)
        {
            // Blocks on .Result and returns the attachment URL from the project's web API client.
            // The stream is neither disposed nor repositioned here.
            try
            {
                return mWiProject.WorkItemTrackingWebApiClient.CreateAttachmentAsync(stream).Result.Url;
            }
            catch (Exception exception)
            {
                Helper.Log(LogLevel.Error, exception);
                return null;
            }
        }
    }
}
