/*
 * Wraps one TFS work item, together with its project, team-field defaults, logged-in user info and
 * collection id, as an IServerElement for the web persistence layer. Most properties forward
 * straight to the wrapped item. The heavier methods first Refresh the item, then read its related
 * links, fetch the linked items from the project in batches, and turn them into LinkInfo and
 * WorkItemInfo records; revision links go through a RevModelController built from the user info
 * and the collection id parsed as a GUID. The create and link methods fill empty required fields
 * with a first allowed value or a type default before saving. AddWorkItemChildren must run before
 * Children to get per-link-type child elements, because the two share wiDictionary and
 * linkWorkItems.
 */
namespace torneTo.Web.Persistence.Implementation.TFS
{
    using Common;
    using Torrarix.TfsClients.Api;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml;
    using Integration.Mongo.RevisionLink;
    using System.Web;
    using System.Threading;

    internal class ServerElement : IServerElement
    {
        #region Data

        /// <summary>
        /// Items fetched for the link targets by AddWorkItemChildren, which sets this to null at
        /// the start of each call; Children reads it only when wiDictionary holds entries.
        /// </summary>
        private IList<IWorkItem> linkWorkItems;

        // To Iterate work item custom fields using Process Template Reference Name
        private const string CONST_REF_NAME_TAG = "System.Tags";

        /// <summary>
        /// Reference name of the remaining-work field. When description images are requested,
        /// GetAllLinks copies its value, converted with ToString, into WorkItemInfo.Estimation, and
        /// leaves Estimation empty when the field is absent or its value is null.
        /// </summary>
        private const string CONST_REF_NAME_REMAINING_WORK = "Microsoft.VSTS.Scheduling.RemainingWork";

        /// <summary>
        /// The wrapped work item that nearly every member forwards to. UpdateWorkItem replaces it,
        /// CreateLinkToNewWorkItem swaps it briefly to validate a new item, and Dispose sets it to
        /// null, after which forwarding members throw NullReferenceException.
        /// </summary>
        private IWorkItem mWorkItem;
        private IWIProject mWiProject;
        /// <summary>
        /// Built from the wrapped item's Fields the first time Properties is read, then reused for
        /// every later read until Dispose disposes it.
        /// </summary>
        private ServerElementPropertyCollection mPropertyCollection;
        /// <summary>
        /// Maps a field reference name to candidate values. SetTeamFieldValue writes the first
        /// value of each non-empty list into newly created items, and the same map is handed
        /// unchanged to every ServerElement this one creates.
        /// </summary>
        private Dictionary<string, List<string>> mTeamField;
        private TfsUserInfo mTfsLoggedInUserInfo;
        /// <summary>
        /// Kept as text; each RevModelController is built with new Guid(mCollectionId), which
        /// throws FormatException when the text is not a GUID, and the surrounding catch turns that
        /// into a logged error or a Failed result.
        /// </summary>
        private string mCollectionId;
        private ServerElementAttachmentCollection mServerElementAttachmentCollection;
        /// <summary>
        /// Rebuilt on every read of WorkItemHisotry; the latest instance is kept so Dispose can
        /// dispose it.
        /// </summary>
        private ServerElementLinkCollection mServerElementWorkItemHistoryCollection;
        /// <summary>
        /// Rebuilt on every read of WorkItemLinks; the latest instance is kept so Dispose can
        /// dispose it.
        /// </summary>
        private ServerElementLinkCollection mServerElementLinkCollection;
        /// <summary>
        /// Definition XML of the wrapped item, fetched once by CheckVisibleOnUiOfDefinition and
        /// reused for later visibility checks on this instance.
        /// </summary>
        private XmlDocument workItemDefinationXml;
        #endregion Data

        #region Construction

        /// <summary>
        /// To make possibility to hold a list of WI's Dictionary is populated for each 
        /// Key as TFS Id and Vallue as List of Link Types
        /// </summary>
        private Dictionary<int, List<string>> wiDictionary = new Dictionary<int, List<string>>();
        /// <summary>
        /// Link type name that Children assigns to each element it creates for a linked item; while
        /// it stays empty, RelationshipToParent falls back to the wrapped item's own value.
        /// </summary>
        private string wiRelationshipToParent = string.Empty;

        /// <summary>
        /// Initializes a new instance of the ServerElement class.
        /// </summary>
        /// <param name="workItem"></param>
        /// <param name="wiProject"></param>
        internal ServerElement(IWorkItem workItem, IWIProject wiProject, Dictionary<string, List<string>> teamField, TfsUserInfo tfsLoggedInUserInfo, string collectionId)
        {
            // Only stores the arguments; no server call happens here, so a bad collection id or a
            // null project shows up later, in the methods that use them.
            mWorkItem = workItem;
            mWiProject = wiProject;
            this.mTeamField = teamField;
            this.mTfsLoggedInUserInfo = tfsLoggedInUserInfo;
            this.mCollectionId = collectionId;
        }

        #endregion Construction

        #region IServerElement methods

        public string Description
        {
            get
            {
                // An exception from the wrapped item is logged and swallowed, so callers get null
                // instead of an error; the setter below likewise logs and drops a failed
                // assignment.
                try
                {
                    return mWorkItem.Description;
                }
                catch (Exception ex)
                {
                    PersistenceUtility.Log(LogLevel.Error, ex);
                }
                return null;
            }
            set
            {
                try
                {
                    mWorkItem.Description = value;
                }
                catch (Exception ex)
                {
                    PersistenceUtility.Log(LogLevel.Error, ex);
                }
            }
        }

        /// <summary>
        /// Save the existing object.
        /// </summary>
        /// <param name="parameters">Parameters passed as input</param>
        /// <returns>operation result to denote success or failure of save operation</returns>
        public OperationResult Save(IDictionary<string, object> parameters)
        {
            // Required fields are filled before validating so that the check below reports only
            // fields this class could not default. CreateLinkToExistingWorkItem reaches this
            // overload through Save(null), because null cannot convert to bool and so binds to the
            // IDictionary parameter.
            this.SetMandatoryFieldValues();

            ICollection<IServerElementProperty> invalidProperties = this.Validate();
            // Any remaining invalid property stops the save before the server is contacted; this
            // result carries only the status, whereas Save(bool) attaches the invalid properties
            // as its Tag.
            if (invalidProperties != null && invalidProperties.Count > 0)
            {
                return new OperationResult(OperationStatusTypes.ValidationFailure);
            }

            OperationResult result = PersistenceUtility.GetOperationResult(mWorkItem.Save(true));

            return result;
        }

        /// <summary>
        /// Refresh the contents from server
        /// </summary>
        public void Refresh()
        {
            try
            {
                // Reloads the wrapped item so that later reads of Links and fields reflect the
                // server. A failure is only logged, so callers carry on with whatever data the
                // item already held.
                mWorkItem.SyncToLatest();
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }
        }

        /// <summary>
        /// The update id of the server element
        /// </summary>
        public int UpdateId
        {
            get
            {
                return mWorkItem.UpdateId;
            }
        }

        /// <summary>
        /// The id of the server element
        /// </summary>
        public int Id
        {
            get
            {
                return mWorkItem.Id;
            }
        }

        /// <summary>
        /// Name of the server element
        /// </summary>
        public string Name
        {
            get
            {
                try
                {
                    return mWorkItem.Title;
                }
                catch (Exception ex)
                {
                    PersistenceUtility.Log(LogLevel.Error, ex);
                }
                return null;
            }
            set
            {
                try
                {
                    mWorkItem.Title = value;
                }
                catch (Exception ex)
                {
                    PersistenceUtility.Log(LogLevel.Error, ex);
                }
            }
        }

        /// <summary>
        /// The list of the all properties.
        /// </summary>
        public IServerElementPropertyCollection Properties
        {
            get
            {
                // The collection is created on first read and the same instance is returned
                // afterwards, so changes made through it act on the same wrapped Fields.
                if (this.mPropertyCollection == null)
                {
                    this.mPropertyCollection = new ServerElementPropertyCollection(mWorkItem.Fields);
                }
                return this.mPropertyCollection;
            }
        }

        /// <summary>
        /// The list of the all children.
        /// </summary>
        public IServerElementCollection Items
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a flat list whose first entry describes this item itself, followed by one entry
        /// per link name for each related item, and, with getRevLinks, by entries for stored
        /// revision links. With isDescImage each entry also gets image attachment URIs,
        /// description-image URIs, remaining work and tags. Exceptions are logged, not rethrown,
        /// and the entries gathered up to that point are still returned, so a partial list is
        /// possible.
        /// </summary>
        public ILinkInfoCollection GetAllLinks(bool isDescImage, bool getRevLinks = false)
        {
            List<ILinkInfo> linkInfoList = new List<ILinkInfo>();

            try
            {
                IList<IWorkItem> workItemsWithRevision = null;
                // Refreshing first makes the link collection read next match the server rather
                // than a stale local copy.
                this.Refresh();
                ILinkCollection links = mWorkItem.Links;
                // This local map shadows the wiDictionary field, so GetAllLinks never changes the
                // state that AddWorkItemChildren and Children share.
                Dictionary<int, List<string>> wiDictionary = new Dictionary<int, List<string>>();
                if (links.Count > 0)
                {
                    for (int index = 0; index < links.Count; index++)
                    {
                        List<string> linkWorkItemtypes = new List<string>();

                        // Only related-work-item links are considered; links of other kinds fail
                        // the as cast and are skipped.
                        IRelatedLink linkRelatedWi = links[index] as IRelatedLink;

                        // If the type of the link is same as required
                        if (null != linkRelatedWi)
                        {
                            // Groups link names per target id: two links to item 42 named Child
                            // and Related give 42 → [Child, Related], and 42 is fetched only once
                            // below. Unlike AddWorkItemChildren, a name that repeats for the same
                            // id is added again here.
                            if (!wiDictionary.ContainsKey(linkRelatedWi.RelatedWorkItemId))
                            {
                                linkWorkItemtypes.Add(linkRelatedWi.Name);
                                wiDictionary.Add(linkRelatedWi.RelatedWorkItemId, linkWorkItemtypes);
                            }
                            else
                            {
                                // linkWorkItemtypes holds only the current name, so index 0 is
                                // exactly the name being appended; the write-back stores the same
                                // list reference again.
                                linkWorkItemtypes.Add(linkRelatedWi.Name);
                                List<string> existingList = wiDictionary[linkRelatedWi.RelatedWorkItemId];
                                existingList.Add(linkWorkItemtypes[0]);
                                wiDictionary[linkRelatedWi.RelatedWorkItemId] = existingList;
                            }
                        }
                    }
                    // All distinct target ids are fetched in one batch call. When the item has no
                    // links the call is skipped and workItemsWithRevision stays null, so the list
                    // ends with only the self entry (plus any revision entries).
                    workItemsWithRevision = mWiProject.GetItemsInBatch(wiDictionary.Keys.ToArray(), true, true);
                }

                List<string> listOfAttachment = new List<string>();
                string tags = string.Empty;
                string estimation = string.Empty;
                IAttachmentCollection attachementCollection = mWorkItem.Attachments;
                // Without isDescImage the attachment list stays empty and tags and estimation stay
                // empty strings for the self entry and every linked entry.
                if (isDescImage)
                {
                    listOfAttachment = ListOfAttachment(attachementCollection);

                    // Description-image sources are appended after the attachment URIs, so each
                    // list reads attachments first, then inline images. GetUriFromTfsDescription
                    // needs a non-null description.
                    List<string> tfsDescriptionUri = GetUriFromTfsDescription(mWorkItem.Description);
                    listOfAttachment.AddRange(tfsDescriptionUri);
                    // Estimations
                    if (this.Properties.Contains(CONST_REF_NAME_REMAINING_WORK))
                    {
                        // The value is turned into text with ToString, so a numeric remaining work
                        // of 4.5 becomes its current-culture string form.
                        var estimationObj = this.Properties[CONST_REF_NAME_REMAINING_WORK].Value;
                        if (estimationObj != null)
                        {
                            estimation = estimationObj.ToString();
                        }
                    }
                    // Tags
                    if (this.Properties.Contains(CONST_REF_NAME_TAG))
                    {
                        var tagsObj = this.Properties[CONST_REF_NAME_TAG].Value;
                        if (tagsObj != null)
                        {
                            tags = tagsObj.ToString();
                        }
                    }
                }
                // Link from Source WI
                WorkItemInfo currentWiInfo = new WorkItemInfo
                {
                    WorkItemId = mWorkItem.Id,
                    State = mWorkItem.State,
                    WorkItemType = mWorkItem.Type,
                    WorkItemTitle = mWorkItem.Title,
                    RevisedDate = mWorkItem.RevisedDate.ToShortDateString(),
                    RevisionNumber = mWorkItem.Revision,
                    Iteration = mWorkItem.IterationPath,
                    AreaPath = mWorkItem.AreaPath,
                    Attachments = listOfAttachment,
                    Tags = tags,
                    Estimation = estimation
                };
                // The self entry fills WorkItemInfo and leaves LinkType unset; entries for linked
                // items fill LinkedWorkItemInfo and LinkType instead.
                LinkInfo link = new LinkInfo { WorkItemInfo = currentWiInfo };
                linkInfoList.Add(link);


                if (workItemsWithRevision != null)
                {
                    foreach (IWorkItem wi in workItemsWithRevision)
                    {
                        // Null entries in the batch result are skipped and produce no LinkInfo.
                        if (null != wi)
                        {
                            // Determine the other link end and pass it over
                            if (isDescImage)
                            {
                                // Each linked item gets freshly computed attachments, tags and
                                // estimation; resetting tags and estimation to empty first keeps
                                // the previous item's values out of this one when a field is
                                // missing.
                                List<string> tfsDescriptionUri = GetUriFromTfsDescription(wi.Description);
                                listOfAttachment = ListOfAttachment(wi.Attachments);
                                estimation = string.Empty;
                                tags = string.Empty;
                                // Estimations
                                if (wi.Fields.Contains(CONST_REF_NAME_REMAINING_WORK))
                                {
                                    var estimationObj = wi.Fields[CONST_REF_NAME_REMAINING_WORK].Value;
                                    if (estimationObj != null)
                                    {
                                        estimation = estimationObj.ToString();
                                    }
                                }

                                // Tags
                                if (wi.Fields.Contains(CONST_REF_NAME_TAG))
                                {
                                    var tagsObj = wi.Fields[CONST_REF_NAME_TAG].Value;
                                    if (tagsObj != null)
                                    {
                                        tags = tagsObj.ToString();
                                    }
                                }

                                listOfAttachment.AddRange(tfsDescriptionUri);
                            }
                            WorkItemInfo revisionWiInfo = new WorkItemInfo
                            {
                                WorkItemId = wi.Id,
                                WorkItemType = wi.Type,
                                WorkItemTitle = wi.Title,
                                State = wi.State,
                                RevisionNumber = wi.Revision,
                                Iteration = wi.IterationPath,
                                AreaPath = wi.AreaPath,
                                Attachments = listOfAttachment,
                                Tags = tags,
                                Estimation = estimation
                            };

                            // One entry per recorded link name, all sharing the same WorkItemInfo
                            // object: for 42 → [Child, Related] the list gains a Child entry and
                            // then a Related entry pointing at one info. The dictionary lookup
                            // expects every fetched id to be one that was requested; an id without
                            // an entry throws KeyNotFoundException, which the outer catch logs.
                            link = new LinkInfo { LinkType = wiDictionary[wi.Id][0], LinkedWorkItemInfo = revisionWiInfo };
                            linkInfoList.Add(link);
                            if (wiDictionary[wi.Id].Count > 1)
                            {
                                for (int i = 1; i < wiDictionary[wi.Id].Count; i++)
                                {
                                    link = new LinkInfo { LinkType = wiDictionary[wi.Id][i], LinkedWorkItemInfo = revisionWiInfo };
                                    linkInfoList.Add(link);
                                }
                            }
                        }
                    }
                }

                // Revision links come from RevModelController rather than from the work item's
                // link collection; they are appended after the direct links.
                if (getRevLinks)
                {
                    RevModelController rev = new RevModelController(
                        mTfsLoggedInUserInfo,
                        new Guid(mCollectionId),
                        "",
                        "",
                        "",
                        ""
                        );

                    // fetchedWIDs ensures one GetLinks call per distinct related id, even when
                    // that id appears in several entries, such as once for Child and once for
                    // Related.
                    List<int> fetchedWIDs = new List<int>();
                    OperationResult opResult = null;

                    List<Tuple<int, int, string>> workItemRevsToBatchGet = new List<Tuple<int, int, string>>();

                    foreach (var item in linkInfoList)
                    {
                        if (!fetchedWIDs.Contains(item.RelatedWorkItemId))
                        {
                            opResult = rev.GetLinks(Id, item.RelatedWorkItemId);
                            // Only successful lookups contribute. On success the Tag is cast to a
                            // list of RevLink, and each link's target id, target revision and link
                            // type are queued for one batch fetch.
                            if (opResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                ((List<Web.Common.Entities.RevisionLink.RevLink>)opResult.Tag).ForEach((revLink) =>
                                {
                                    workItemRevsToBatchGet.Add(new Tuple<int, int, string>(revLink.ToWorkItem.WorkItemId, revLink.ToWorkItem.WorkItemRev, revLink.LinkType));
                                });
                            }
                            fetchedWIDs.Add(item.RelatedWorkItemId);
                        }
                    }

                    // The id and revision lists are filled in the same order, so position i in
                    // both describes the same queued revision link.
                    var wids = new List<int>();
                    var revs = new List<int>();

                    workItemRevsToBatchGet.ForEach((getInfo) =>
                    {
                        wids.Add(getInfo.Item1);
                        revs.Add(getInfo.Item2);
                    });

                    //get list of all work items in a single call
                    //oftenly we get revision comments on the latest available rev of the work item and the rev that we want to link to may not be the same
                    //So for each work item type we need to get not only latest rev but latest rev as of the link rev

                    string wiql = "SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State] FROM WorkItems";
                    // The queued ids and revisions go to the project in a single call; the result
                    // is cast to List<IWorkItem> and matched back to the queue by id below.
                    var batchedRevWorkItems = mWiProject.GetItems(wids.ToArray(), revs.ToArray(), true, true, wiql, true) as List<IWorkItem>;

                    workItemRevsToBatchGet.ForEach((item) =>
                    {
                        // Matching is by id alone, using the first fetched item whose Id equals
                        // the queued target id; queued links whose item is not found add no entry.
                        var wi = batchedRevWorkItems.Find((it) => { return it.Id == item.Item1; });
                        if (wi != null)
                        {
                            if (isDescImage)
                            {
                                //we need to get defaults for attachaents / img in description
                                List<string> tfsDescriptionUri = GetUriFromTfsDescription(wi.Description);
                                listOfAttachment = ListOfAttachment(wi.Attachments);
                                // Estimations
                                if (wi.Fields.Contains(CONST_REF_NAME_REMAINING_WORK))
                                {
                                    var estimationObj = wi.Fields[CONST_REF_NAME_REMAINING_WORK].Value;
                                    if (estimationObj != null)
                                    {
                                        estimation = estimationObj.ToString();
                                    }
                                }

                                // Tags
                                if (wi.Fields.Contains(CONST_REF_NAME_TAG))
                                {
                                    var tagsObj = wi.Fields[CONST_REF_NAME_TAG].Value;
                                    if (tagsObj != null)
                                    {
                                        tags = tagsObj.ToString();
                                    }
                                }

                                listOfAttachment.AddRange(tfsDescriptionUri);
                            }

                            //as this is a revision link we need not to set specific link type field
                            // we are setting this at the end
                            link = new LinkInfo
                            {
                                LinkedWorkItemInfo = new WorkItemInfo
                                {
                                    WorkItemId = wi.Id,
                                    WorkItemType = wi.Type,
                                    WorkItemTitle = wi.Title,
                                    State = wi.State,
                                    RevisionNumber = wi.Revision,
                                    Iteration = wi.IterationPath,
                                    AreaPath = wi.AreaPath,
                                    Attachments = listOfAttachment,
                                    Tags = tags,
                                    Estimation = estimation
                                },
                                LinkType = item.Item3
                            };
                            // Each revision entry carries the link type stored with the revision
                            // link, not a type taken from the work item's own links.
                            linkInfoList.Add(link);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }
            return new LinkInfoCollection(linkInfoList);
        }

        /// <summary>
        /// Adds a link of linkType from this item to each id and saves once at the end, so all new
        /// links reach the server in a single save. Ids already linked (see IsAlreadyLinked) are
        /// skipped and returned as the success Tag: for ids [5, 7] where 7 is already linked, only
        /// 5 is added and the Tag is [7]. If adding any link fails, that failure is returned at
        /// once and no save happens.
        /// </summary>
        public OperationResult CreateLinkToExistingWorkItem(int[] linkedIds, string linkType, string comments, bool checkLinkTypeBidirectionally = false)
        {
            DebugLogger.LogStart("ServerElement", "CreateLinkToExistingWorkItem");
            OperationResult result;
            try
            {
                if (string.IsNullOrEmpty(linkType) && linkedIds == null)
                {
                    PersistenceUtility.Log(LogLevel.Error, "Failed link to existing work item due to undefined parameters of Link Id(s) & Link type");
                    return new OperationResult(OperationStatusTypes.Failed, "Failed link to existing work item due to undefined parameters of Link Id(s) & Link type");
                }
                else
                {
                    List<int> alreadyLinkedWorkitems = new List<int>();
                    // Refreshing before inspecting links makes the duplicate check below run
                    // against the server's current links.
                    this.Refresh();
                    ILinkCollection links = mWorkItem.Links;
                    for (int index = 0; index < linkedIds.Count(); index++)
                    {
                        // Check for already exisiting link

                        int linkedId = linkedIds[index];
                        if (IsAlreadyLinked(links, linkedId, linkType, checkLinkTypeBidirectionally))
                        {
                            alreadyLinkedWorkitems.Add(linkedId);
                            continue;
                        }
                        OperationResult operationStatus = PersistenceUtility.GetOperationResult(links.AddLinkedWorkItem(linkedId, linkType, comments));
                        if (operationStatus.OperationStatus != OperationStatusTypes.Success)
                        {
                            return operationStatus;
                        }
                    }
                    // Save(null) selects the IDictionary overload, so mandatory fields are filled
                    // and validation runs before the wrapped item is saved.
                    var saveresult = Save(null);
                    if (saveresult.OperationStatus == OperationStatusTypes.Success)
                    {
                        result = new OperationResult(OperationStatusTypes.Success, alreadyLinkedWorkitems);
                    }
                    else
                    {
                        // A failed save keeps its message and exception; the list of
                        // already-linked ids is reported only on success.
                        result = new OperationResult(OperationStatusTypes.Failed, saveresult.Message, saveresult.ExceptionObject);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions become a Failed result carrying the exception and its message; with
                // linkType set and linkedIds null, linkedIds.Count() throws ArgumentNullException
                // and ends up here.
                DebugLogger.LogDebug("Exception message: " + ex.Message);
                result = new OperationResult(OperationStatusTypes.Failed, ex);
                result.Message = ex.Message;
                PersistenceUtility.Log(LogLevel.Error, ex);
            }
            DebugLogger.LogEnd("ServerElement", "CreateLinkToExistingWorkItem");
            return result;
        }

        public OperationResult CreateLinkToExistingWorkItem(int toWorkItemId, string toWorkItemType, int toWorkItemRev, int toWorkItemUpdateId, bool isLive, string linkType, int fromWorkItemRev = -1)
        {
            try
            {
                // Records a revision link through RevModelController instead of a work-item link.
                // The target is loaded at toWorkItemRev so the title and description captured
                // below are those of that revision, not the latest.
                IWorkItem toWorkItem = mWiProject.GetItem(toWorkItemId, toWorkItemRev, true, true);
                RevModelController rev = new RevModelController(
                    mTfsLoggedInUserInfo,
                    new Guid(mCollectionId),
                    "",
                    "",
                    "",
                    ""
                    );
                // -1 means the current revision: with Rev 12, passing -1 links from revision 12,
                // while passing 9 pins the source side to revision 9. The source side is always
                // sent with IsLive false.
                int wiRev = fromWorkItemRev == -1 ? Rev : fromWorkItemRev;
                Web.Common.Entities.RevisionLink.RevWorkItemInfo from = new Web.Common.Entities.RevisionLink.RevWorkItemInfo
                {
                    WorkItemId = Id,
                    Type = Type,
                    WorkItemRev = wiRev,
                    WorkItemUpdateId = UpdateId,
                    IsLive = false
                };
                // The target side carries the caller's revision, update id and IsLive flag plus a
                // snapshot of two display fields, the title as String and the description as Html,
                // taken from the loaded revision.
                Web.Common.Entities.RevisionLink.RevWorkItemInfo to = new Web.Common.Entities.RevisionLink.RevWorkItemInfo
                {
                    WorkItemId = toWorkItemId,
                    Type = toWorkItemType,
                    WorkItemRev = toWorkItemRev,
                    WorkItemUpdateId = toWorkItemUpdateId,
                    IsLive = isLive,
                    FieldValues = new Web.Common.Entities.RevisionLink.RevWorkItemFieldValues
                    {
                        Fields = new List<Web.Common.Entities.RevisionLink.RevDisplayProp>
                        {
                            new Web.Common.Entities.RevisionLink.RevDisplayProp{Type="String",Value=toWorkItem.Title,Label="Title",Name="Title",ReferenceName="System.Title"},
                            new Web.Common.Entities.RevisionLink.RevDisplayProp { Type="Html",Value=toWorkItem.Description,Label="Description",Name="Description",ReferenceName="System.Description"}
                        }
                    }
                };

                return rev.CreateLink(from, to, linkType);
            }
            catch (Exception ex)
            {
                // Any exception, including a collection id that is not a GUID, becomes a Failed
                // result holding the exception and its message, and is logged.
                var errResult = new OperationResult(OperationStatusTypes.Failed, ex);
                errResult.Message = ex.Message;
                PersistenceUtility.Log(LogLevel.Error, ex);
                return errResult;
            }
        }

        public OperationResult CreateLabelOnWorkItemRevision(string labelName, int workItemRev = -1)
        {
            try
            {
                RevModelController rev = new RevModelController(
                    mTfsLoggedInUserInfo,
                    new Guid(mCollectionId),
                    "",
                    "",
                    "",
                    ""
                    );

                int wiRev = workItemRev == -1 ? Rev : workItemRev;

                return null;
            }
            catch (Exception ex)
            {
                var errResult = new OperationResult(OperationStatusTypes.Failed, ex);
                errResult.Message = ex.Message;
                PersistenceUtility.Log(LogLevel.Error, ex);
                return errResult;
            }
        }

        /// <summary>
        /// This function validates that whether the work item is already linked to item or not
        /// </summary>
        /// <param name="linkedIds">Linked WIs</param>
        /// <returns>operation result to denote success or failure of operation</returns>
        public OperationResult IsLinkedToExistingWorkItem(int linkedIds, List<string> linkTypes = null)
        {
            // Success carries the matched link type name as its Tag. When no related link to the
            // id exists, or the item has no links, the result is Failed with no message; an
            // exception gives Failed with the exception and its message.
            DebugLogger.LogStart("SmartDocsRepository", "IsLinkedToExistingWorkItem");
            OperationResult result = new OperationResult(OperationStatusTypes.Failed, null);
            string linkType = string.Empty;
            try
            {
                this.Refresh();
                ILinkCollection links = mWorkItem.Links;
                if (null != links && links.Count > 0)
                {
                    linkType = GetLinkTypeOfLinkedWorkItem(links, linkedIds, linkTypes);
                }
                if (!string.IsNullOrEmpty(linkType))
                {
                    result = new OperationResult(OperationStatusTypes.Success, (object)linkType);
                }
            }
            catch (Exception ex)
            {
                result = new OperationResult(OperationStatusTypes.Failed, ex);
                result.Message = ex.Message;
                PersistenceUtility.Log(LogLevel.Error, ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "IsLinkedToExistingWorkItem");
            return result;
        }

        /// <summary>
        /// Preference follows the order of linkTypes, not the order of the links: with linkTypes
        /// [Parent, Child] and links to item 8 named Child then Parent, the result is Parent. Names
        /// compare ignoring case, but the link's own spelling is returned. When no preferred name
        /// matches, or linkTypes is null, the first related link to the id wins; an empty string
        /// means no link to that id.
        /// </summary>
        public string GetLinkTypeOfLinkedWorkItem(ILinkCollection collection, int linkId, List<string> linkTypes = null)
        {
            DebugLogger.LogStart("ServerElement", "GetLinkTypeOfLinkedWorkItem");
            string linkType = string.Empty;
            if (linkTypes != null)
            {
                // Get link type from the list passed as parameter iff  the link type matches
                for (int j = 0; j < linkTypes.Count; j++)
                {
                    string customlinkType = linkTypes[j];
                    for (int i = 0; i < collection.Count; i++)
                    {

                        IRelatedLink linkRelatedWi = collection[i] as IRelatedLink;
                        if (null != linkRelatedWi && linkRelatedWi.RelatedWorkItemId == linkId)
                        {
                            if (customlinkType.Equals(linkRelatedWi.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                linkType = linkRelatedWi.Name;
                                // break leaves only the inner loop; the check after it stops the
                                // outer loop once a match is found.
                                break;
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(linkType))
                        break;
                }
            }
            // Get link type iff  specific link type as a parameter is not provided
            if (string.IsNullOrEmpty(linkType))
            {
                for (int i = 0; i < collection.Count; i++)
                {
                    IRelatedLink linkRelatedWi = collection[i] as IRelatedLink;
                    if (null != linkRelatedWi && linkRelatedWi.RelatedWorkItemId == linkId)
                    {
                        linkType = linkRelatedWi.Name;
                        break;
                    }
                }
            }
            DebugLogger.LogEnd("ServerElement", "GetLinkTypeOfLinkedWorkItem");
            return linkType;
        }

        /// <summary>
        /// Looks for a related link to linkId whose reverse name equals linkType, ignoring case;
        /// with checkLinkTypeBidirectionally the forward name may match too. For a link to 5 named
        /// Child with reverse name Parent, linkType Parent counts as already linked in both modes,
        /// while linkType Child counts only when the flag is true.
        /// </summary>
        public bool IsAlreadyLinked(ILinkCollection collection, int linkId, string linkType, bool checkLinkTypeBidirectionally)
        {
            for (int i = 0; i < collection.Count; i++)
            {
                IRelatedLink linkRelatedWi = collection[i] as IRelatedLink;

                if (checkLinkTypeBidirectionally)
                {
                    if (null != linkRelatedWi && linkRelatedWi.RelatedWorkItemId == linkId && (linkRelatedWi.Name.Equals(linkType, StringComparison.InvariantCultureIgnoreCase) || linkRelatedWi.ReverseName.Equals(linkType, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        return true;
                    }
                }
                else
                {
                    if (null != linkRelatedWi && linkRelatedWi.RelatedWorkItemId == linkId && linkRelatedWi.ReverseName.Equals(linkType, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Create link to new work item. This function use parameter of work item type, Link type and Text as inputs,
        /// Create mew work item of work item type and Title and link it with the given link type
        /// </summary>
        /// <param name="linkType">Link Type</param>
        /// <param name="title">Title</param>
        /// <param name="wiType">work item type</param>
        /// <returns>operation result to denote success or failure of operation</returns>
        public OperationResult CreateLinkToNewWorkItem(string linkType, string title, string wiType)
        {
            // Creates a new item of wiType with the given title, saves it, then links it to this
            // item with linkType. Success carries output for the caller; a failed save returns
            // early, and a failed link returns a Failed result with the link step's message and
            // exception.
            DebugLogger.LogStart("ServerElement", "CreateLinkToNewWorkItem");
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);

            // All three arguments must be non-empty; otherwise nothing is created and the Failed
            // result gets a fixed message.
            if (!string.IsNullOrEmpty(linkType) && !string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(wiType))
            {
                try
                {
                    // Before the first save the title is set, SetMandatoryFields fills required
                    // fields it can default and returns warning text when it did, and
                    // SetTeamFieldValue writes the first value of each team field.
                    IWorkItem newWorkitem = mWiProject.CreateNewWorkItem(wiType);
                    newWorkitem.Title = title;
                    /* Enusre Not Null Fields are supplied */
                    string warningMessage = SetMandatoryFields(wiType, newWorkitem);
                    SetTeamFieldValue(newWorkitem);

                    #region Validation
                    // The new item is saved before the link is created; the link step uses
                    // newWorkitem.Id as read after this save.
                    OperationResult saveResult = PersistenceUtility.GetOperationResult(newWorkitem.Save(true));
                    if (saveResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        saveResult.Message = "Failed to create new work item";

                        #region Validation

                        //If work item creation fails because of mandatory fields below code will validate the accurate mandatory fields

                        var wiref = mWorkItem;
                        // Validate works on mWorkItem, so the new item is swapped in for the check
                        // and the original restored right after. This separates an invalid-field
                        // failure, reported as ValidationFailure, from other save failures, which
                        // return the save result with a generic message.
                        mWorkItem = newWorkitem;
                        var invalidProperties = this.Validate();
                        mWorkItem = wiref;

                        if (invalidProperties != null && invalidProperties.Count > 0)
                        {
                            return new OperationResult(OperationStatusTypes.ValidationFailure, "A work item cannot be created due to invalid field value", saveResult.ExceptionObject);
                        }

                        #endregion Validation

                        return saveResult;
                    }
                    #endregion Validation

                    // This goes through CreateLinkToExistingWorkItem, which refreshes this item,
                    // adds the link and saves this item; if that step fails, the new item remains
                    // saved without the link.
                    OperationResult resultCreateLinkWorkItem = CreateLinkToExistingWorkItem(new int[] { newWorkitem.Id }, linkType, "");

                    if (resultCreateLinkWorkItem.OperationStatus == OperationStatusTypes.Success)
                    {
                        WorkItemInfo workItemInfo = new WorkItemInfo
                        {
                            WorkItemId = newWorkitem.Id,
                            WorkItemTitle = newWorkitem.Title,
                            WorkItemType = newWorkitem.Type,
                            State = newWorkitem.State,
                            RevisedDate = newWorkitem.RevisedDate.ToShortDateString(),
                            RevisionNumber = newWorkitem.Revision,
                            AreaPath = newWorkitem.AreaPath,
                            Iteration = newWorkitem.IterationPath,
                        };

                        LinkInfo linkInfo = new LinkInfo { LinkType = linkType, LinkedWorkItemInfo = workItemInfo };

                        LinkInfoCollection listOfLinks = new LinkInfoCollection(new List<ILinkInfo>() { linkInfo });
                        // The success Tag is a list whose first element is a LinkInfoCollection
                        // holding the single new link, with a second element holding the warning
                        // text only when mandatory fields were defaulted.
                        var outputCollection = new List<object>() { listOfLinks };
                        if (!string.IsNullOrEmpty(warningMessage))
                        {
                            outputCollection.Add(warningMessage);
                        }
                        result = new OperationResult(OperationStatusTypes.Success, outputCollection);
                    }
                    else
                    {
                        resultCreateLinkWorkItem = new OperationResult(OperationStatusTypes.Failed, resultCreateLinkWorkItem.Message, resultCreateLinkWorkItem.ExceptionObject);
                        return resultCreateLinkWorkItem;
                    }
                }
                catch (Exception ex)
                {
                    string message = ex.Message;
                    DebugLogger.LogDebug("Exception message: " + message);
                    result = new OperationResult(OperationStatusTypes.Failed, ex);
                    result.Message = message;
                    PersistenceUtility.Log(LogLevel.Error, ex);
                }
            }
            else
            {
                result.Message = "Failed to create new work item";
                DebugLogger.LogDebug(result.Message);
            }
            DebugLogger.LogEnd("ServerElement", "CreateLinkToNewWorkItem");
            return result;
        }

        public string SetMandatoryFieldsOfWorkItem()
        {
            // Runs SetMandatoryFields on the wrapped item with its own type; values change in
            // memory only and nothing is saved here.
            return SetMandatoryFields();
        }

        private string SetMandatoryFields(string wiType = null, IWorkItem workItem = null)
        {
            // Defaults apply only when both arguments are null; every caller in this class passes
            // both or neither.
            if (wiType == null && workItem == null)
            {
                workItem = mWorkItem;
                wiType = mWorkItem.Type;
            }

            string warningMessage = "";
            // The as cast needs the validation result to be a List<IField>; any other collection
            // type yields null, so no field is touched and the warning stays empty.
            var invalidFields = workItem.Validate() as List<IField>;
            if (invalidFields != null && invalidFields.Count > 0)
            {
                IField invalidField = null;

                for (int i = 0; i < invalidFields.Count; i++)
                {
                    invalidField = invalidFields[i];
                    // The type definition is looked up again for each invalid field; it is read
                    // only for fields that lack an allowed-values list.
                    var fieldDefCollection = mWiProject.GetWorkItemDefinition(wiType).FieldDefinitions;

                    // A field with a pick list gets its first allowed value. Otherwise the
                    // definition's type picks a default: empty string, 0, the current local time,
                    // or a minimal HTML body; fields of other types are left unchanged but still
                    // trigger the warning.
                    if (invalidField.HasAllowedValuesList && invalidField.AllowedValues != null && invalidField.AllowedValues.Count > 0)
                    {
                        DebugLogger.LogInfo("Setting Allowed Values in pick list.");
                        workItem.Fields[invalidField.Name].Value = invalidField.AllowedValues.ElementAt(0);
                        DebugLogger.LogInfo(" workItem.Fields[" + invalidField.Name + "].Value : " + workItem.Fields[invalidField.Name].Value);
                    }
                    else
                    {
                        switch (fieldDefCollection[invalidField.Name].FieldType)
                        {
                            case WIFieldType.String:
                                workItem.Fields[invalidField.Name].Value = "";
                                break;
                            case WIFieldType.Integer:
                                workItem.Fields[invalidField.Name].Value = 0;
                                break;
                            case WIFieldType.Double:
                                workItem.Fields[invalidField.Name].Value = 0;
                                break;
                            case WIFieldType.DateTime:
                                workItem.Fields[invalidField.Name].Value = DateTime.Now;
                                break;
                            case WIFieldType.Html:
                                workItem.Fields[invalidField.Name].Value = "<html><body> </body></html>";
                                break;
                            default:
                                break;
                        }
                    }
                    // The warning is the same fixed text whether one field or many were defaulted;
                    // an empty return means validation reported nothing.
                    warningMessage = "Work item has mandatory field(s)";
                }
            }
            return warningMessage;
        }

        /// <summary>
        /// Delete Link to Work Item
        /// </summary>
        /// <param name="linkedWIIds">list of work item ids to be deleted</param>
        /// <param name="linkType">Link Type</param>
        /// <returns>operation result to denote success or failure of operation</returns>
        public OperationResult DeleteLinks(List<int> linkedWiIds, string linkType)
        {
            // Removes links whose name equals linkType exactly (case-sensitive ==) to each listed
            // id, and saves once if any link was removed. linkedWiIds is consumed: each matched id
            // is removed from the caller's list, so after a call with [3, 4] where only 3 matched,
            // the caller's list holds [4]. Each list entry removes at most one link.
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                this.Refresh();
                ILinkCollection links = mWorkItem.Links;
                // An empty link type only logs; the result stays the initial Failed with no
                // message and nothing is saved.
                if (string.IsNullOrEmpty(linkType))
                {
                    PersistenceUtility.Log(LogLevel.Error, "Failed to delete link due to undefined parameters of Link type");
                }
                else
                {
                    bool hasLinkToBeDeleted = false;
                    for (int i = 0; i < links.Count; i++)
                    {
                        IRelatedLink linkRelatedWi = links[i] as IRelatedLink;
                        // Scanning stops once every requested id has been matched and removed from
                        // the list.
                        if (linkedWiIds.Count == 0)
                            break;
                        for (int j = 0; j < linkedWiIds.Count; j++)
                        {

                            if (null != linkRelatedWi && linkRelatedWi.RelatedWorkItemId == linkedWiIds[j])
                            {
                                if (linkRelatedWi.Name == linkType)
                                {
                                    // After Remove, the outer index steps back so slot i is
                                    // examined again on the next pass, and the inner loop stops
                                    // because this link has been handled.
                                    links.Remove(linkRelatedWi);
                                    linkedWiIds.Remove(linkedWiIds[j]);
                                    i--;
                                    hasLinkToBeDeleted = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (hasLinkToBeDeleted)
                    {
                        result = PersistenceUtility.GetOperationResult(mWorkItem.Save(true));
                    }
                    else
                    {
                        // Reached when no listed id matched a link of this name, for instance when
                        // the ids are linked under a different link type.
                        var message = "Link(s) does not exist";
                        result = new OperationResult(OperationStatusTypes.Failed);
                        result.Message = message;
                        PersistenceUtility.Log(LogLevel.Error, message);
                    }
                }
            }
            catch (Exception ex)
            {
                result = new OperationResult(OperationStatusTypes.Failed);
                result.Message = ex.Message;
                PersistenceUtility.Log(LogLevel.Error, ex);
            }
            return result;
        }


        /// <summary>
        /// Delete Any Revision Link to Work Item
        /// </summary>
        /// <param name="linkedWIIds">list of work item ids to be deleted</param>
        /// <returns>operation result to denote success or failure of operation</returns>
        public OperationResult DeleteLinks(List<int> linkedWiIds)
        {
            // Same scan as the overload above without the name check, so the first related link to
            // each listed id is removed whatever its type; the caller's list is consumed in the
            // same way, and an empty match saves nothing and returns a Failed result.
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                this.Refresh();
                ILinkCollection links = mWorkItem.Links;
                bool hasLinkToBeDeleted = false;
                for (int i = 0; i < links.Count; i++)
                {
                    IRelatedLink linkRelatedWi = links[i] as IRelatedLink;
                    if (linkedWiIds.Count == 0)
                        break;
                    for (int j = 0; j < linkedWiIds.Count; j++)
                    {

                        if (null != linkRelatedWi && linkRelatedWi.RelatedWorkItemId == linkedWiIds[j])
                        {
                            links.Remove(linkRelatedWi);
                            linkedWiIds.Remove(linkedWiIds[j]);
                            i--;
                            hasLinkToBeDeleted = true;
                            break;
                        }
                    }
                }
                if (hasLinkToBeDeleted)
                {
                    result = PersistenceUtility.GetOperationResult(mWorkItem.Save(true));
                }
                else
                {
                    var message = "Link(s) does not exist";
                    result = new OperationResult(OperationStatusTypes.Failed);
                    result.Message = message;
                    PersistenceUtility.Log(LogLevel.Error, message);
                }

            }
            catch (Exception ex)
            {
                result = new OperationResult(OperationStatusTypes.Failed);
                result.Message = ex.Message;
                PersistenceUtility.Log(LogLevel.Error, ex);
            }
            return result;
        }

        /// <summary>
        /// Creates work item of provided type and title
        /// </summary>
        /// <param name="wiType">wiType</param>
        /// <param name="wiTitle">wiTitle</param>
        /// <returns>operation result to denote success or failure of operation</returns>
        public OperationResult CreateWorkItem(string wiType, string wiTitle)
        {
            // Creates and saves a standalone item of wiType with wiTitle and no link. Success
            // returns a list whose first element is the new item's WorkItemInfo, followed by the
            // mandatory-field warning when one was produced. An exception is logged and the
            // initial Failed result is returned without a message.
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                if (string.IsNullOrEmpty(wiType) && string.IsNullOrEmpty(wiTitle))
                {
                    PersistenceUtility.Log(LogLevel.Error, "Failed to create new work item due to undefined parameters of wiType & wiTitle");
                }
                else
                {
                    IWorkItem newWorkitem = mWiProject.CreateNewWorkItem(wiType);

                    newWorkitem.Title = wiTitle;
                    // Required fields are defaulted on the new item before its first save so the
                    // save is not rejected for empty mandatory fields.
                    string warningMessage = SetMandatoryFields(wiType, newWorkitem);//This logic is added because some mandatory fields are added in TFS

                    result = PersistenceUtility.GetOperationResult(newWorkitem.Save(true));
                    if (result.OperationStatus == OperationStatusTypes.Success)
                    {
                        WorkItemInfo workItemInfo = new WorkItemInfo
                        {
                            WorkItemId = newWorkitem.Id,
                            WorkItemTitle = newWorkitem.Title,
                            WorkItemType = newWorkitem.Type,
                            State = newWorkitem.State,
                            RevisedDate = newWorkitem.RevisedDate.ToShortDateString(),
                            RevisionNumber = newWorkitem.Revision
                        };
                        var outputCollection = new List<object>() { workItemInfo };
                        if (!string.IsNullOrEmpty(warningMessage))
                        {
                            outputCollection.Add(warningMessage);
                        }
                        result = new OperationResult(OperationStatusTypes.Success, outputCollection);
                        return result;
                    }
                    else
                    {
                        result.Message = "Failed to create new work item";
                    }
                }
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }
            return result;
        }

        /// <summary>
        /// Update work item in linkInfo member with refreshed work item data.
        /// </summary>
        /// <param name="workitem">TFS Work item.</param>
        public void UpdateWorkItem(IWorkItem workitem)
        {
            // Only the wrapped item is replaced; the cached property and attachment collections
            // and the cached definition XML are kept as they were.
            this.mWorkItem = workitem;
        }

        /// <summary>
        /// Uploads stream to attachment store.
        /// </summary>
        /// <param name="stream">Stream input.</param>
        /// <returns>Stream GUID.</returns>
        public string UploadToAttachmentStore(System.IO.Stream stream)
        {
            return mWorkItem.UploadToAttachementStore(stream);
        }

        /// <summary>
        /// Returns WorkItemLayoutInfo containing list of FormPageInfo which in return contains FormGroupInfo.
        /// </summary>
        /// <returns></returns>
        public WorkItemLayoutInfo GetWorkItemLayoutInfo(bool withPagesInfo = false)
        {
            WorkItemLayoutInfo workItemLayout = null;
            // Without a project an empty WorkItemLayoutInfo is returned instead of null, so
            // callers always receive an object.
            if (mWiProject != null)
            {
                workItemLayout = mWiProject.GetWorkItemLayoutInfo(this.Type, withPagesInfo);
            }
            else
            {
                workItemLayout = new WorkItemLayoutInfo();
            }

            return workItemLayout;
        }

        /// <summary>
        /// Check for the visible of field in dialog
        /// </summary>
        /// <param name="xmlDocument">Work item xml document</param>
        /// <returns></returns>
        public bool CheckVisibleOnUI(string fieldReferenceName, XmlDocument xmlDocument = null)
        {
            // The lookup uses this item's type; without a project the field is reported as not
            // visible.
            if (mWiProject != null)
            {
                return mWiProject.CheckIsVisibleField(this.Type, fieldReferenceName, xmlDocument);
            }
            return false;
        }

        public bool CheckVisibleOnUiOfDefinition(string fieldReferenceName)
        {
            try
            {
                // The definition XML is fetched on the first call and reused afterwards. Errors
                // are logged and reported as not visible.
                if (workItemDefinationXml == null)
                {
                    workItemDefinationXml = mWorkItem.GetXml();
                }

                if (null != workItemDefinationXml && mWiProject != null)
                {
                    return CheckVisibleOnUI(fieldReferenceName, workItemDefinationXml);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return false;
        }

        public OperationResult AddWorkItemChildren(bool refresh = true, bool shouldGetUpdateID = true, bool useCacheUpdates = true, List<string> addSpecificLinkTypeChildrens = null)
        {
            // Prepares state for Children: it records related links in the shared wiDictionary
            // (all of them, or only those whose name is in addSpecificLinkTypeChildrens, compared
            // case-sensitively by List.Contains) and loads their targets into linkWorkItems. The
            // fetch covers every id in wiDictionary, including ids gathered by earlier calls, so a
            // call filtered to [Child] followed by one filtered to [Related] loads both sets of
            // targets.
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // Cleared first so that a call which fails before fetching leaves Children with no
                // items from a previous call.
                linkWorkItems = null;
                if (refresh)
                {
                    this.Refresh();
                }
                ILinkCollection links = mWorkItem.Links;
                // With no links nothing is fetched and linkWorkItems stays null, and the method
                // still reports Success.
                if (links.Count > 0)
                {
                    for (int index = 0; index < links.Count; index++)
                    {
                        List<string> linkWorkItemtypes = new List<string>();

                        IRelatedLink linkRelatedWi = links[index] as IRelatedLink;
                        if (null != linkRelatedWi)
                        {
                            if (addSpecificLinkTypeChildrens == null || addSpecificLinkTypeChildrens.Contains(linkRelatedWi.Name))
                            {
                                // This writes into the field wiDictionary, which is never cleared
                                // here, so entries from earlier calls are kept, but a name already
                                // listed for an item is not added again; Children reads this
                                // map to decide how to build its result.
                                if (!wiDictionary.ContainsKey(linkRelatedWi.RelatedWorkItemId))
                                {
                                    linkWorkItemtypes.Add(linkRelatedWi.Name);
                                    wiDictionary.Add(linkRelatedWi.RelatedWorkItemId, linkWorkItemtypes);
                                }
                                else
                                {
                                    linkWorkItemtypes.Add(linkRelatedWi.Name);
                                    List<string> existingList = wiDictionary[linkRelatedWi.RelatedWorkItemId];
                                    if (!existingList.Contains(linkWorkItemtypes[0]))
                                    {
                                        existingList.Add(linkWorkItemtypes[0]);
                                    }
                                    wiDictionary[linkRelatedWi.RelatedWorkItemId] = existingList;
                                }
                            }
                        }
                    }
                    // The flags are passed through unchanged, letting callers choose whether
                    // update ids are fetched and cached updates are used.
                    linkWorkItems = mWiProject.GetItems(wiDictionary.Keys.ToArray(), true, true, null, shouldGetUpdateID, useCacheUpdates);
                }
                result = new OperationResult(OperationStatusTypes.Success);
            }
            catch (Exception ex)
            {
                result = new OperationResult(OperationStatusTypes.Failed);
                result.Message = ex.Message;
                PersistenceUtility.Log(LogLevel.Error, ex);
            }
            // The result is Success once the links are read; an exception gives Failure with its
            // message.
            return result;
        }

        /// <summary>
        /// Id of the Area.
        /// </summary>
        public int AreaId
        {
            get
            {
                return this.mWorkItem.AreaId;
            }
            set
            {
                this.mWorkItem.AreaId = value;
            }
        }

        /// <summary>
        /// Area path.
        /// </summary>
        public string AreaPath
        {
            get
            {
                return this.mWorkItem.AreaPath;
            }
            set
            {
                this.mWorkItem.AreaPath = value;
            }
        }

        /// <summary>
        /// Returns number of attached files.
        /// </summary>
        public int AttachedFileCount
        {
            get
            {
                return this.mWorkItem.AttachedFileCount;
            }
        }

        /// <summary>
        /// Attachments for the current work item.
        /// </summary>
        public IServerElementAttachmentCollection Attachments
        {
            get
            {
                // Cached like Properties: built from the wrapped item's attachments on first read
                // and reused afterwards until Dispose clears it.
                if (this.mServerElementAttachmentCollection == null)
                {
                    this.mServerElementAttachmentCollection = new ServerElementAttachmentCollection(mWorkItem.Attachments);
                }
                return this.mServerElementAttachmentCollection;
            }
        }

        /// <summary>
        /// User who changed the existing record.
        /// </summary>
        public string ChangedBy
        {
            get
            {
                return this.mWorkItem.ChangedBy;
            }
        }

        /// <summary>
        /// Changed DateTime<DateTime>.
        /// </summary>
        public DateTime ChangedDate
        {
            get
            {
                return this.mWorkItem.ChangedDate;
            }
        }

        /// <summary>
        /// Child Server Elements.
        /// </summary>
        public IServerElementBase[] Children
        {
            get
            {
                // Two modes, chosen by wiDictionary. With no recorded links, the wrapped item's
                // own Children are wrapped one-to-one. After AddWorkItemChildren, each fetched
                // item yields one element per recorded link name, each tagged so
                // RelationshipToParent returns that name: item 42 recorded as [Child, Related]
                // becomes two elements. If links were recorded but linkWorkItems is null, the
                // result is an empty array.
                IServerElementBase[] subWorkItems = new IServerElementBase[0];
                try
                {
                    
                    List<IServerElementBase> serverElements = new List<IServerElementBase>();
                    if (wiDictionary == null || wiDictionary.Count == 0)
                    {
                        WrapperCollection<IWorkItem> linkedWIs = mWorkItem.Children;
                        if (null != linkedWIs)
                        {
                            foreach (IWorkItem linkedWI in linkedWIs)
                            {
                                serverElements.Add(new ServerElement(linkedWI, mWiProject, mTeamField, this.mTfsLoggedInUserInfo, mCollectionId));
                            }
                        }
                        subWorkItems = serverElements.ToArray();
                    }
                    else if (this.linkWorkItems != null)
                    {
                        foreach (IWorkItem linkedWI in this.linkWorkItems.ToList<IWorkItem>())
                        {
                            
                            if (linkedWI == null)
                            {
                                DebugLogger.LogError("Work Items is NULL here.");
                            }
                            else
                            {
                                // Each fetched item needs an entry in wiDictionary; a missing id
                                // throws KeyNotFoundException, which the catch below logs and
                                // rethrows.
                                List<string> linkTypes =   wiDictionary[linkedWI.Id];
                                if (linkTypes != null)
                                {
                                    foreach (var linkTy in linkTypes)
                                    {
                                        ServerElement element = new ServerElement(linkedWI, mWiProject, this.mTeamField, this.mTfsLoggedInUserInfo, this.mCollectionId);
                                        element.wiRelationshipToParent = linkTy;

                                        serverElements.Add(element);
                                    }

                                }
                        }
                        }
                        subWorkItems = serverElements.ToArray();
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                    // Unlike most members here, errors from this getter are rethrown after
                    // logging.
                    throw;
                }

                return subWorkItems;
            }
            set
            {
                // Replaces the wrapped item's children with the work items inside the given
                // elements; each element must be a ServerElement, because its mWorkItem is read
                // directly.
                List<IWorkItem> linkWorkItems = new List<IWorkItem>();
                foreach (var item in value)
                {
                    ServerElement se = item as ServerElement;
                    linkWorkItems.Add(se.mWorkItem);
                }
                WrapperCollection<IWorkItem> children = new WrapperCollection<IWorkItem>(linkWorkItems);
                mWorkItem.Children = children;
            }
        }

        /// <summary>
        /// Copies existing object to apply to another server element with linkTypes.
        /// </summary>
        /// <param name="targetType"></param>
        /// <returns></returns>
        public OperationResult Copy(string targetType)
        {
            return this.mWorkItem.Copy(targetType);
        }

        /// <summary>
        /// Copies to new object to create in TFS.
        /// </summary>
        /// <returns></returns>
        public OperationResult Copy()
        {
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);

            // Success only when the copy succeeded and its Tag is an IWorkItem; the copy is
            // wrapped with this element's project, team field map, user and collection id, and
            // every other outcome returns a plain Failed result without the copy's message.
            OperationResult copyResult = this.mWorkItem.Copy();
            if (copyResult.OperationStatus == OperationStatusTypes.Success)
            {
                IWorkItem copiedItem = copyResult.Tag as IWorkItem;
                if (copiedItem != null)
                {
                    IServerElement copiedElement = new ServerElement(copiedItem, this.mWiProject, this.mTeamField, this.mTfsLoggedInUserInfo, this.mCollectionId);
                    result = new OperationResult(OperationStatusTypes.Success, copiedElement);
                }
            }

            return result;
        }

        public OperationResult CopyWithoutLinks()
        {
            // The new element's links are also cleared through its Links wrapper; on failure the
            // copy's message is passed on in the Failed result.
            OperationResult copyResult = this.mWorkItem.CopyWithoutLinks();
            if (copyResult.OperationStatus == OperationStatusTypes.Success)
            {
                IServerElement copiedElement = new ServerElement(copyResult.Tag as IWorkItem, this.mWiProject, this.mTeamField, this.mTfsLoggedInUserInfo, this.mCollectionId);
                copiedElement.Links.Clear();

                return new OperationResult(OperationStatusTypes.Success, copiedElement);
            }
            return new OperationResult(OperationStatusTypes.Failed, copyResult.Message);
        }

        /// <summary>
        /// User who created the record.
        /// </summary>
        public string CreatedBy
        {
            get
            {
                return this.mWorkItem.CreatedBy;
            }
        }

        /// <summary>
        /// Create date.
        /// </summary>
        public DateTime CreatedDate
        {
            get
            {
                return this.mWorkItem.CreatedDate;
            }
        }

        /// <summary>
        /// Work item discussions.
        /// </summary>
        public IServerElementDiscussionCollection Discussions
        {
            get
            {
                // A new wrapper is built on each read, unlike Properties and Attachments, which
                // are cached.
                return new ServerElementDiscussionCollection(mWorkItem.Discussions);
            }
        }

        /// <summary>
        /// Number of external links.
        /// </summary>
        public int ExternalLinkCount
        {
            get
            {
                return mWorkItem.ExternalLinkCount;
            }
        }

        /// <summary>
        /// Gets next state possible to the current work item if the action is performed.
        /// </summary>
        /// <param name="action">Action to be performed.</param>
        /// <returns></returns>
        public OperationResult GetNextState(string action)
        {
            return this.mWorkItem.GetNextState(action);
        }

        /// <summary>
        /// History of existing work item.
        /// </summary>
        public string History
        {
            get
            {
                return this.mWorkItem.History;
            }
            set
            {
                this.mWorkItem.History = value;
            }
        }

        /// <summary>
        /// Number of hyper links.
        /// </summary>
        public int HyperLinkCount
        {
            get
            {
                return this.mWorkItem.HyperLinkCount;
            }
        }

        /// <summary>
        /// Checks whether this object is dirty or not.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return this.mWorkItem.IsDirty;
            }
        }

        /// <summary>
        /// Checks whether object is new or not.
        /// </summary>
        public bool IsNew
        {
            get
            {
                return this.mWorkItem.IsNew;
            }
        }

        /// <summary>
        /// Checks whether the object is opened for read/write operations.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return this.mWorkItem.IsOpen;
            }
        }

        /// <summary>
        /// Checks whether the object is partially open for read only operations.
        /// </summary>
        public bool IsPartialOpen
        {
            get
            {
                return this.mWorkItem.IsPartialOpen;
            }
        }

        /// <summary>
        /// Checks whether the object is opened in read only mode.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return this.mWorkItem.IsPartialOpen;
            }
        }

        /// <summary>
        /// Checks whether the object is opened for reading.
        /// </summary>
        public bool IsReadOnlyOpen
        {
            get
            {
                return this.mWorkItem.IsReadOnlyOpen;
            }
        }

        /// <summary>
        /// Checks whether the object has been set with valid values.
        /// </summary>
        /// <returns>Returns true if valid otherwise returns false.</returns>
        public bool IsValid()
        {
            return this.mWorkItem.IsValid();
        }

        /// <summary>
        /// Id of the iteration.
        /// </summary>
        public int IterationId
        {
            get
            {
                return this.mWorkItem.IterationId;
            }
            set
            {
                this.mWorkItem.IterationId = value;
            }
        }

        /// <summary>
        /// Iteration path.
        /// </summary>
        public string IterationPath
        {
            get
            {
                return this.mWorkItem.IterationPath;
            }
            set
            {
                this.mWorkItem.IterationPath = value;
            }
        }

        /// <summary>
        /// Links of the work item.
        /// </summary>
        public ILinksCollection Links
        {
            get
            {
                // A new wrapper on each read, carrying the project, team field map, user and
                // collection id so elements it creates behave like this one.
                return new LinksCollection(this.mWorkItem.Links, this.mWiProject, this.mTeamField, this.mTfsLoggedInUserInfo, this.mCollectionId);
            }
        }

        /// <summary>
        /// Opens the object in read/write mode.
        /// </summary>
        /// <returns></returns>
        public OperationResult Open()
        {
            return this.mWorkItem.Open();
        }

        /// <summary>
        /// Opens the object in read only mode.
        /// </summary>
        /// <returns></returns>
        public OperationResult PartialOpen()
        {
            return this.mWorkItem.PartialOpen();
        }

        /// <summary>
        /// Gets project name.
        /// </summary>
        public string ProjectName
        {
            get
            {
                return this.mWorkItem.ProjectName;
            }
        }

        /// <summary>
        /// Gets reason.
        /// </summary>
        public string Reason
        {
            get
            {
                return this.mWorkItem.Reason;
            }
            set
            {
                this.mWorkItem.Reason = value;
            }
        }

        /// <summary>
        /// Number of related links.
        /// </summary>
        public int RelatedLinkCount
        {
            get
            {
                return this.mWorkItem.RelatedLinkCount;
            }
        }

        /// <summary>
        /// Relationship to the parent.
        /// </summary>
        public string RelationshipToParent
        {
            get
            {
                // An element built by Children reports the link name it was created for; any other
                // element reports the wrapped item's own value.
                if(wiRelationshipToParent == string.Empty)
                    return this.mWorkItem.RelationshipToParent;
                return wiRelationshipToParent;
            }
        }

        /// <summary>
        /// Resets the object with latest data from the repository.
        /// </summary>
        /// <returns></returns>
        public OperationResult Reset()
        {
            return this.mWorkItem.Reset();
        }

        /// <summary>
        /// Revision Number.
        /// </summary>
        public int Rev
        {
            get
            {
                return this.mWorkItem.Rev;
            }
        }

        /// <summary>
        /// Revised date.
        /// </summary>
        public DateTime RevisedDate
        {
            get
            {
                // Reading the date is retried up to 10 times, each failure logged and followed by
                // a 500 ms sleep, so at most about 5 seconds of waiting; if every attempt fails,
                // one final read outside the try lets the exception reach the caller.
                int count = 0;
                while (count < 10)
                {
                    try
                    {
                        count++;
                        return this.mWorkItem.RevisedDate;
                    }
                    catch(Exception ex)
                    {
                        Thread.Sleep(500);
                        DebugLogger.LogError(ex);
                        continue;
                    }
                }
                return this.mWorkItem.RevisedDate;
            }
        }

        public int Revision
        {
            get
            {
                return mWorkItem.Revision;
            }
        }

        /// <summary>
        /// Revisions
        /// </summary>
        public IServerElementRevisionCollection Revisions
        {
            get
            {
                // Each read wraps the item's revisions anew, passing the same context so revision
                // elements can reach the project and user info.
                return new ServerElementRevisionCollection(mWorkItem.Revisions, mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId);
            }
        }

        /// <summary>
        /// Save the existing object.
        /// </summary>
        /// <param name="skipOfflineVersion">skipOfflineVersion</param>
        /// <returns>operation result to denote success or failure of operation.</returns>
        public OperationResult Save(bool skipOfflineVersion = true)
        {
            DebugLogger.LogStart("ServerElement", "Save");

            // Set mandatory fields for new work item
            this.SetMandatoryFieldValues();

            // Same fill-then-validate sequence as Save(IDictionary); here a validation failure
            // logs each invalid property and returns them as the Tag, and otherwise the wrapped
            // item's save result is returned unchanged.
            var invalidProperties = this.Validate();
            if (invalidProperties != null && invalidProperties.Count > 0)
            {
                foreach (IServerElementProperty invalidProperty in invalidProperties)
                {
                    DebugLogger.LogInfo("Invalid Property Properties; Name : " + invalidProperty.Name + " Ref Name : " + invalidProperty.ReferenceName + " Value : " + invalidProperty.Value + " IsRequired : " + invalidProperty.IsRequired + " IsEditable : " + invalidProperty.IsEditable);
                }
                return new OperationResult(OperationStatusTypes.ValidationFailure, invalidProperties);

            }

            var result = this.mWorkItem.Save(skipOfflineVersion);
            DebugLogger.LogEnd("ServerElement", "Save");
            return result;
        }


        /// <summary>
        /// Gets or sets state.
        /// </summary>
        public string State
        {
            get
            {
                return this.mWorkItem.State;
            }
            set
            {
                this.mWorkItem.State = value;
            }
        }

        /// <summary>
        /// Syncs object to the latest.
        /// </summary>
        /// <returns></returns>
        public OperationResult SyncToLatest()
        {
            return this.mWorkItem.SyncToLatest();
        }

        /// <summary>
        /// Gets or sets the tag.
        /// </summary>
        public object Tag
        {
            get
            {
                return this.mWorkItem.Tag;
            }
            set
            {
                this.mWorkItem.Tag = value;
            }
        }

        /// <summary>
        /// Gets TemporaryId.
        /// </summary>
        public int TemporaryId
        {
            get
            {
                return this.mWorkItem.TemporaryId;
            }
        }

        /// <summary>
        /// Gets or sets title.
        /// </summary>
        public string Title
        {
            get
            {
                return this.mWorkItem.Title;
            }
            set
            {
                this.mWorkItem.Title = value;
            }
        }

        /// <summary>
        /// Gets type.
        /// </summary>
        public string Type
        {
            get
            {
                return this.mWorkItem.Type;
            }
        }

        /// <summary>
        /// Uri of object.
        /// </summary>
        public Uri Uri
        {
            get
            {
                return this.mWorkItem.Uri;
            }
        }

        /// <summary>
        /// Validates the object.
        /// </summary>
        /// <returns>Returns invalid Fields</returns>
        public ICollection<IServerElementProperty> Validate()
        {
            DebugLogger.LogStart("ServerElement", "Validate");

            // Wraps each invalid field in a ServerElementProperty; an empty collection means the
            // item passed validation. Both Save overloads, SetMandatoryFieldValues and
            // CreateLinkToNewWorkItem depend on this result.
            ICollection<IField> invalidFields = this.mWorkItem.Validate();
            ICollection<IServerElementProperty> serverElementProperties = new Collection<IServerElementProperty>();
            foreach (IField field in invalidFields)
            {
                serverElementProperties.Add(new ServerElementProperty(field));
            }

            DebugLogger.LogEnd("ServerElement", "Validate");
            return serverElementProperties;
        }

        public IServerElementLinkCollection WorkItemHisotry
        {
            get
            {
                // Each read builds a fresh wrapper; the latest one is kept so Dispose can release
                // it.
                mServerElementWorkItemHistoryCollection = new ServerElementLinkCollection(mWorkItem.WorkItemHisotry);
                return mServerElementWorkItemHistoryCollection;
            }
        }
        public IServerElementLinkCollection WorkItemLinks
        {
            get
            {
                mServerElementLinkCollection = new ServerElementLinkCollection(mWorkItem.WorkItemLinks);
                return mServerElementLinkCollection;
            }
        }

        /// <summary>
        /// Name
        /// </summary>
        public object this[string name]
        {
            get
            {
                return this.mWorkItem[name];
            }
            set
            {
                this.mWorkItem[name] = value;
            }
        }
        #endregion IServerElement methods

        /// <summary>
        /// Create new WI of type FeedBackRequest and title with Create Link to Existing with Child LinkType flow
        /// </summary>
        /// <param name="title">title of new WI</param>
        /// <param name="appType">application type</param>
        /// <param name="appStartInfo">application start info</param>
        /// <returns>operation result</returns>
        public OperationResult CreateFeedbackRequest(string title, string desc, string appType, string appStartInfo)
        {
            // Creates a Feedback Request item with application type, start information and
            // description fields, applies team field values, saves it, and links it to this item
            // as Child through CreateLinkToExistingWorkItem. title, appType and appStartInfo must
            // be non-empty, while desc may be empty. Success carries a single LinkInfo rather than
            // a collection.
            string linkType = "Child";
            string wiType = "Feedback Request";
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);

            if (string.IsNullOrEmpty(linkType) || string.IsNullOrEmpty(title) || string.IsNullOrEmpty(appType) || string.IsNullOrEmpty(appStartInfo))
            {
                result.Message = "Failed to create new work item due to undefined parameters of work item Type/Title or  application type";
                PersistenceUtility.Log(LogLevel.Error, result.Message);
            }
            else
            {
                // The item is created outside the try, so an exception from CreateNewWorkItem
                // reaches the caller instead of becoming a Failed result.
                IWorkItem newWorkitem = mWiProject.CreateNewWorkItem(wiType);
                newWorkitem.Title = title;
                try
                {
                    newWorkitem.Fields["Microsoft.VSTS.Feedback.ApplicationType"].Value = appType;
                    newWorkitem.Fields["Microsoft.VSTS.Feedback.ApplicationStartInformation"].Value = appStartInfo;
                    newWorkitem.Fields["System.Description"].Value = desc;
                    SetTeamFieldValue(newWorkitem);

                    result = PersistenceUtility.GetOperationResult(newWorkitem.Save(true));
                    if (result.OperationStatus != OperationStatusTypes.Success)
                    {
                        // The save's own message is appended directly after the fixed text, with
                        // no separator.
                        result.Message = "Failed to create new work item" + result.Message;
                        PersistenceUtility.Log(LogLevel.Error, result.ExceptionObject);
                        return result;
                    }

                    OperationResult resultCreateLinkWorkItem = CreateLinkToExistingWorkItem(new int[] { newWorkitem.Id }, linkType, "");

                    if (resultCreateLinkWorkItem.OperationStatus == OperationStatusTypes.Success)
                    {
                        WorkItemInfo workItemInfo = new WorkItemInfo
                        {
                            WorkItemId = newWorkitem.Id,
                            WorkItemTitle = newWorkitem.Title,
                            WorkItemType = newWorkitem.Type,
                            State = newWorkitem.State,
                            RevisedDate = newWorkitem.RevisedDate.ToShortDateString(),
                            RevisionNumber = newWorkitem.Revision
                        };
                        LinkInfo linkInfo = new LinkInfo { LinkType = linkType, LinkedWorkItemInfo = workItemInfo };
                        result = new OperationResult(OperationStatusTypes.Success, linkInfo);
                    }
                    else
                    {
                        // A link failure after a successful save returns Failed with a fixed
                        // message; the new item stays saved without the link.
                        PersistenceUtility.Log(LogLevel.Error, resultCreateLinkWorkItem.ExceptionObject);
                        result = new OperationResult(OperationStatusTypes.Failed, null);
                        result.Message = "Failed to create Link to new work item";
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    result = new OperationResult(OperationStatusTypes.Failed, ex);
                    result.Message = ex.Message;
                    PersistenceUtility.Log(LogLevel.Error, ex);
                }
            }
            return result;
        }
        /// <summary>
        /// Copies attachment to another work item.
        /// </summary>
        /// <param name="attachmentId">Attachment ID.</param>
        /// <param name="targetServerElement">Server element on which attachment is to be added. [use "Defect" or "Task" in case of feedback request]</param>
        /// <returns></returns>
        public OperationResult CopyAttachmentTo(int attachmentId, IServerElement targetServerElement)
        {
            // targetServerElement must be a ServerElement, since its wrapped item is passed to the
            // copy.
            return this.mWorkItem.CopyAttachmentTo(attachmentId, (targetServerElement as ServerElement).mWorkItem);
        }

        /// <summary>
        /// Copies attachment to another work item.
        /// </summary>
        /// <param name="attachmentLocalPath">Attachment path at local.</param>
        /// <param name="targetServerElement">Server element on which attachment is to be added.[use "Defect" or "Task" in case of feedback request]</param>
        /// <returns></returns>
        public OperationResult CopyAttachmentTo(string attachmentLocalPath, IServerElement targetServerElement)
        {
            return this.mWorkItem.CopyAttachmentTo(attachmentLocalPath, (targetServerElement as ServerElement).mWorkItem);
        }

        /// <summary>
        /// Writes the first value of each non-empty list in the team field map into the item: for
        /// key K mapped to [A, B], field K receives A. Success means at least one value was
        /// written; empty lists are skipped, and an exception is logged and returned as
        /// ValidationFailure holding the exception.
        /// </summary>
        private OperationResult SetTeamFieldValue(IWorkItem workItem)
        {
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                if (mTeamField != null && workItem != null)
                {
                    foreach (KeyValuePair<string, List<string>> keyValuePair in mTeamField)
                    {
                        string teamFieldKey = keyValuePair.Key;
                        string teamFieldvalue = string.Empty;
                        List<string> listValue = keyValuePair.Value;

                        if (listValue.Count > 0)
                        {
                            teamFieldvalue = listValue[0];
                            workItem.Fields[teamFieldKey].Value = teamFieldvalue;
                            result = new OperationResult(OperationStatusTypes.Success);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = new OperationResult(OperationStatusTypes.ValidationFailure, null, ex);
                DebugLogger.LogError(ex);
            }
            return result;
        }

        /// <summary>
        /// Sets the Mandatory fields as some times false validation returns.
        /// </summary>
        private void SetMandatoryFieldValues()
        {
            // Fills invalid fields on the wrapped item in place, ahead of validation in both Save
            // overloads. Only editable properties present in Properties are touched: a pick list
            // gives its first allowed value, otherwise the definition's type gives the default,
            // and types outside the switch receive an empty string. The definition is looked up by
            // the property's Name while the value is written by its ReferenceName. Any exception
            // is logged and the remaining fields stay as they were.
            DebugLogger.LogStart("ServerElement", "SetMandatoryFieldValues");
            try
            {
                ICollection<IServerElementProperty> invalidProperties = this.Validate();
                if (null != invalidProperties && invalidProperties.Count > 0)
                {
                    DebugLogger.LogInfo("Setting Mandatory Fields : START");
                    foreach (var invalidProperty in invalidProperties)
                    {
                        if (null == invalidProperty)
                            continue;

                        DebugLogger.LogInfo("invalidProperty.ReferenceName : " + invalidProperty.ReferenceName);
                        if (!this.Properties.Contains(invalidProperty.ReferenceName))
                            continue;

                        DebugLogger.LogInfo("Properties contains invalidProperty.ReferenceName : " + invalidProperty.ReferenceName);
                        object defaultValue = "";
                        if (invalidProperty.IsEditable)
                        {
                            DebugLogger.LogInfo("invalidProperty.IsEditable : " + invalidProperty.IsEditable);
                            if (invalidProperty.HasAllowedValuesList && invalidProperty.AllowedValues != null && invalidProperty.AllowedValues.Count > 0)
                            {
                                DebugLogger.LogInfo("Setting Allowed Values...");
                                defaultValue = invalidProperty.AllowedValues.ElementAt(0);
                                this.Properties[invalidProperty.ReferenceName].Value = defaultValue;
                                DebugLogger.LogInfo("this.Properties[invalidProperty.ReferenceName].Value : " + this.Properties[invalidProperty.ReferenceName].Value);
                            }
                            else
                            {
                                switch (mWiProject.GetWorkItemDefinition(this.Type).FieldDefinitions[invalidProperty.Name].FieldType)
                                {
                                    case WIFieldType.String:
                                        defaultValue = "";
                                        break;
                                    case WIFieldType.Integer:
                                        defaultValue = 0;
                                        break;
                                    case WIFieldType.Double:
                                        defaultValue = 0;
                                        break;
                                    case WIFieldType.DateTime:
                                        defaultValue = DateTime.Now;
                                        break;
                                    case WIFieldType.Html:
                                        defaultValue = "<html><body> </body></html>";
                                        break;
                                    default:
                                        break;
                                }
                                this.Properties[invalidProperty.ReferenceName].Value = defaultValue;
                                DebugLogger.LogInfo("this.Properties[invalidProperty.ReferenceName].Value : " + this.Properties[invalidProperty.ReferenceName].Value);
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ServerElement", "SetMandatoryFieldValues");
        }

        /// <summary>
        /// Get all URI from TFS Description
        /// </summary>
        /// <param name="tfsDescription"></param>
        /// <returns></returns>
        private List<string> GetUriFromTfsDescription(string tfsDescription)
        {
            List<string> listURI = new List<string>();
            // Collects the src of each img tag whose text contains the literal id=saveAsImg; other
            // images are ignored. For <img id=saveAsImg src="a/b.png"> the result is a/b.png,
            // while id="saveAsImg" written with quotes does not match. A null description makes
            // Regex.Matches throw ArgumentNullException.
            Regex regex = new Regex("(<img\\/?[^>]+>)", RegexOptions.IgnoreCase);
            MatchCollection matches;
            matches = regex.Matches(tfsDescription);
            for (int i = 0; i < matches.Count; i++)
            {
                string match = matches[i].ToString();
                if (match.Contains("id=saveAsImg"))
                {
                    // The non-greedy group takes the text between the first quote pair after src=,
                    // accepting single or double quotes.
                    var tmpuri = System.Text.RegularExpressions.Regex.Match(match, "<img.+?src=[\"'](.+?)[\"'].*?>", RegexOptions.IgnoreCase).Groups[1].Value;
                    listURI.Add(tmpuri);
                }
            }
            return listURI;
        }

        /// <summary>
        /// get all image attachement
        /// </summary>
        /// <param name="attachementCollection"></param>
        /// <returns></returns>
        private List<string> ListOfAttachment(IAttachmentCollection attachementCollection)
        {
            List<string> listURI = new List<string>();
            // Returns the URI of each attachment whose extension is exactly one of six lower-case
            // image extensions; the comparison is case-sensitive, so .JPG is skipped.
            for (int i = 0; i < attachementCollection.Count; i++)
            {
                IAttachment attachment = attachementCollection[i];
                if (attachment.Extension == ".jpeg" ||
                    attachment.Extension == ".jpe" ||
                    attachment.Extension == ".jpg" ||
                    attachment.Extension == ".png" ||
                    attachment.Extension == ".gif" ||
                    attachment.Extension == ".img")
                {
                    string attachStrToUri = attachment.Uri.ToString();

                    // special handling for handling image in Rich Text Editors - refer rendering as source pattern
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Standalone) && 
                        !CommonUtility.HasConfigurationState(ConfigurationStateFields.Embed))
                    {
                        // In standalone mode that is not embedded, the attachment's file GUID is
                        // added to the URI as a fileGuid parameter.
                        attachStrToUri = CommonUtility.AddParameterInUri(attachStrToUri, "fileGuid", attachment.FileGuid);
                    }
                    
                    listURI.Add(attachStrToUri);
                }
            }
            return listURI;
        }

        internal IWorkItem WorkItem
        {
            get { return mWorkItem; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Releases the owned wrappers, then suppresses finalization and forces a full garbage
            // collection on every call.
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.Collect();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // A null wiDictionary is treated by Children like an empty map; clearing mWorkItem
                // below means forwarding members throw NullReferenceException after disposal.
                this.wiDictionary = null;
                this.linkWorkItems = null;
                this.wiRelationshipToParent = string.Empty;
                if (mServerElementWorkItemHistoryCollection != null)
                {
                    mServerElementWorkItemHistoryCollection.Dispose();
                    mServerElementWorkItemHistoryCollection = null;
                }
                if (mServerElementLinkCollection != null)
                {
                    mServerElementLinkCollection.Dispose();
                    mServerElementLinkCollection = null;
                }
                this.mWorkItem = null;
                if (this.mPropertyCollection != null)
                {
                    this.mPropertyCollection.Dispose();
                    this.mPropertyCollection = null;
                }
                this.mTeamField = null;
                this.mServerElementAttachmentCollection = null;
            }
        }

        #endregion

        /// <summary>
        /// Returns WorkItemDefinition.
        /// </summary>
        /// <returns></returns>
        public IServerElementDefinition GetDefinition()
        {
            // Returns null when the item has no definition or reading it fails; the error is
            // logged.
            IServerElementDefinition serverElementDefinition = null;
            try
            {
                IWorkItemDefinition tfsDefinition = mWorkItem.GetDefinition();
                if (tfsDefinition != null)
                {
                    serverElementDefinition = new ServerElementDefinition(tfsDefinition);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            
            return serverElementDefinition;
        }

        #region Process Template
        /// <summary>
        /// Gets the label of a field.
        /// </summary>
        /// <returns></returns>
        public string GetLabelOfField(string name)
        {
            // Without a project an empty label is returned; the lookup uses this item's type.
            if (mWiProject != null)
            {
                return mWiProject.GetLabelOfField(this.Type, name, null);
            }
            return string.Empty;
        }

        public string GetLabelOfDefinition(string workItemType, string name)
        {
            try
            {
                // The definition XML is fetched on every call, unlike
                // CheckVisibleOnUiOfDefinition, which caches it; the label is looked up for the
                // given workItemType, which need not be this item's type.
                XmlDocument defFormXML = mWorkItem.GetXml();

                if (null != defFormXML && mWiProject != null)
                {
                    return mWiProject.GetLabelOfField(workItemType, name, defFormXML);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return string.Empty;
        }

        public List<string> GetFieldNameOrderListFromProcessTemplate(string workItemType, bool onlyHtmlFields)
        {
            List<string> orderList = new List<string>();
            try
            {
                // Returns an empty list when the XML or project is missing or an error occurs, so
                // callers never receive null.
                XmlDocument defFormXML = mWorkItem.GetXml();

                if (null != defFormXML && mWiProject != null)
                {
                    orderList = mWiProject.GetFieldNamesOrderList(workItemType, onlyHtmlFields, defFormXML);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return orderList;
        }
        #endregion Process Template
    }
}
