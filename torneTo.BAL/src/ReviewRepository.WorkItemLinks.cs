/*
 * Gathers each reviewed item's direct work-item links, links reviewed items to a request work
 * item, adds a hyperlink to linked items, creates and links a response work item, and sends
 * notification mail. Direct-link data comes from one of three places: the server at the items'
 * revisions, the Mongo meta info of an earlier review, or a stored baseline. All of it is returned
 * in one result object whose flag says whether the source had links. Response creation leaves the
 * new element unsaved, and the response-linking step saves it in one batch with the request.
 * Caught failures are logged and come back as a Failed OperationResult, mostly with a WAStatusCode
 * and a message taken from the exception or the failing call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using System.Threading.Tasks;
using MongoDB.Bson;
using System.Web;
using System.IO;
using HtmlAgilityPack;
using System.Net.Mail;
using System.Net.Configuration;
using System.Configuration;
using MongoDB.Bson.Serialization.Attributes;
using System.Globalization;

namespace torneTo.BAL
{
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        /// <summary>
        /// Returns a task that is already started, so the caller awaits it or reads its Result
        /// rather than starting it. The lambda fills one result object captured from the enclosing
        /// method. IsSourceItemDirectLinksExists starts false and turns true only after a server
        /// query, or when the source review or baseline reports links. In the non-latest branch, if
        /// no baseline path and no positive SourceReviewId are given, the result comes back with
        /// the flag false and a null collection.
        /// </summary>
        private Task<WorkItemDirectLinksInfoWithSourceItemProperties> GetAllDirectLinkInfos(ReviewRequest reviewRequest)
		{
			DebugLogger.LogStart("ReviewRepository", "GetAllDirectLinkInfos");
			WorkItemDirectLinksInfoWithSourceItemProperties directLinkInfoWithSourceItemProperties = new WorkItemDirectLinksInfoWithSourceItemProperties { IsSourceItemDirectLinksExists = false };

			Task<WorkItemDirectLinksInfoWithSourceItemProperties> generateDirectLinksInfoTask = new Task<WorkItemDirectLinksInfoWithSourceItemProperties>(() =>
			{
				// Latest-revision reviews query the server for links at each item's revision.
				// Other reviews reuse links stored with the review they came from or with a
				// baseline.
				if (reviewRequest.IsReviewCreationOnLatestRevision)
				{
					var sTime = DateTime.Now.Ticks;
					DebugLogger.LogDebug("ReviewRepository.GetAllDirectLinkInfos: generateDirectLinksInfoTask :: Start");
					// Ids and revision numbers come from the same ReviewItems in the same order,
					// so index i of both lists describes one item; GetAllDirectLinksOfWorkItems
					// receives them as parallel lists.
					List<int> workItemIds =  reviewRequest.ReviewItems.Select(cf => cf.ItemId).ToList();
					List<int> revisionNumbers = reviewRequest.ReviewItems.Select(cs => cs.ItemRevisionNumber).ToList();
					WorkItemDirectLinksInfoCollection directLinksInfoCollection = BalCommonUtility.GetAllDirectLinksOfWorkItems(workItemIds, revisionNumbers, mPersistenceServer);
					// Whatever is set here is overwritten by the assignment below, so the returned
					// collection is exactly what GetAllDirectLinksOfWorkItems returned.
					if (directLinkInfoWithSourceItemProperties.WorkItemDirectLinksInfoCollection == null)
					{
						directLinkInfoWithSourceItemProperties.WorkItemDirectLinksInfoCollection = new WorkItemDirectLinksInfoCollection();
					}
					directLinkInfoWithSourceItemProperties.WorkItemDirectLinksInfoCollection = directLinksInfoCollection;
                    // The flag is set here whether or not any item turned out to have links,
                    // because a server query was made.
                    directLinkInfoWithSourceItemProperties.IsSourceItemDirectLinksExists = true;
                    var eTime = DateTime.Now.Ticks - sTime;
                    // TimeSpan is built from the tick difference, and only its Minutes and Seconds
                    // parts are logged, so a run of 1 h 2 min 3 s logs as 2 mins and 3 secs.
                    var ts = new TimeSpan(eTime);
                    DebugLogger.LogInfo("Time taken to create directlinks of all workitems is: " + ts.Minutes + "mins and " + ts.Seconds + "secs.");
                    DebugLogger.LogDebug("ReviewRepository.GetAllDirectLinkInfos: generateDirectLinksInfoTask :: End");
                    return directLinkInfoWithSourceItemProperties;
				}
				else
				{
					var sTime = DateTime.Now.Ticks;
					DebugLogger.LogDebug("ReviewRepository.GetAllDirectLinkInfos From Existing Review: generateDirectLinksInfoTask :: Start");
					WorkItemDirectLinksInfoCollection directLinksInfoCollection = null;
					WorkItemDirectLinksInfo comparitorDirectLinksInfo = null;
					// A baseline path takes priority; the source review is consulted only when no
					// baseline path is given.
					if (string.IsNullOrEmpty(reviewRequest.BaselineRelServerPath))
					{
						if (reviewRequest.SourceReviewId > 0)
						{
							// If the meta info is null or IsDirectLinksExists is anything but
							// true, the result is left untouched and the flag stays false.
							var sourceReviewMetaInfo = GetReviewMetaInfoFromMongo(reviewRequest.SourceReviewId, true);
							if(sourceReviewMetaInfo != null && sourceReviewMetaInfo.IsDirectLinksExists == true)
							{
                                directLinkInfoWithSourceItemProperties.IsSourceItemDirectLinksExists = true;
                                DebugLogger.LogInfo("Review has direct links and property IsDirectLinksExists is true");
								// If the flag is true but the stored collection is null or empty,
								// directLinksInfoCollection stays null and that null is stored in
								// the result, so callers see the flag set with no collection.
								if(sourceReviewMetaInfo.WorkItemsDirectLinkInfoCollection != null && sourceReviewMetaInfo.WorkItemsDirectLinkInfoCollection.Count > 0)
								{
									List<LinkInfo> lstLinkInfos = new List<LinkInfo>();
									LinkInfo objLinkInfo = null;
									directLinksInfoCollection = new WorkItemDirectLinksInfoCollection();
									// Walks the source review's Items, not the current request's
									// items, and finds each by Id in the stored hierarchy. Items
									// without a hierarchy entry or without links add nothing, so
									// the output can hold fewer entries than Items.
									foreach (ReviewItemInfo item in sourceReviewMetaInfo.Items)
									{
										WorkItemHierarchyInfo hierarchyInfo = sourceReviewMetaInfo.WorkItemsDirectLinkInfoCollection.Find(x => x.Id == item.ItemId);
										if (hierarchyInfo != null)
										{
											if (hierarchyInfo.Links != null && hierarchyInfo.Links.Count > 0)
											{
												// A fresh list per item keeps each
												// WorkItemDirectLinksInfo from sharing link entries
												// with another item.
												lstLinkInfos = new List<LinkInfo>();
												foreach (var link in hierarchyInfo.Links)
												{
													// Each stored hierarchy link is reduced to a
													// LinkInfo that keeps only the related id and the
													// link type.
													objLinkInfo = new LinkInfo { RelatedWorkItemId = link.Id, LinkType = link.LinkType };
													lstLinkInfos.Add(objLinkInfo);
												}
                                            comparitorDirectLinksInfo = new WorkItemDirectLinksInfo { WorkItemId = item.ItemId, LinkInfos = lstLinkInfos };
                                            directLinksInfoCollection.Add(comparitorDirectLinksInfo);
										}
										else
										{
											// This is reached only when Links is null or empty, so
											// the logged count is 0 in both cases.
											DebugLogger.LogInfo("Review has direct links property IsDirectLinksExists is true but count is " + (hierarchyInfo.Links == null ? 0 : hierarchyInfo.Links.Count));
										}
									}
									else
									{
										DebugLogger.LogInfo("Review has direct links and property IsDirectLinksExists is true but hierarchyInfo is null.");
									}
								}
								if (directLinkInfoWithSourceItemProperties.WorkItemDirectLinksInfoCollection == null)
								{
									directLinkInfoWithSourceItemProperties.WorkItemDirectLinksInfoCollection = new WorkItemDirectLinksInfoCollection();
								}
								directLinkInfoWithSourceItemProperties.WorkItemDirectLinksInfoCollection = directLinksInfoCollection;
							}
                                
                            }
						}
					}
					else
					{	
						// Loads the baseline by its server path through a new BaselineRepository
						// on the same persistence server. A null baseline leaves the flag false
						// and the collection null.
						BaselineRepository baselineRepository = new BaselineRepository(mPersistenceServer);
						Baseline baseline = baselineRepository.GetBaseline(reviewRequest.BaselineRelServerPath);
						if (baseline != null)
						{
                            if (baseline.IsDirectLinksExists)
                            {
                                directLinkInfoWithSourceItemProperties.IsSourceItemDirectLinksExists = true;
                                DebugLogger.LogInfo("Baseline has direct links and property IsDirectLinksExists is true");
                                // A baseline flagged with links but with no WorkItemInfos stores
                                // nothing, so the flag is true while the collection stays null.
                                if (baseline?.WorkItemInfos != null && baseline.WorkItemInfos.Count > 0)
                                {
                                    WorkItemInfoCollection baselineInfo = baseline.WorkItemInfos;
                                    if (baselineInfo != null && baselineInfo.Count > 0)
                                    {
                                        List<LinkInfo> lstLinkInfos = new List<LinkInfo>();
                                        directLinksInfoCollection = new WorkItemDirectLinksInfoCollection();
                                        // Each baseline work item's WorkItemDirectLinksInfo is
                                        // added as it is, and entries without one are skipped. The
                                        // baseline's items are taken whole, not matched against
                                        // the request's items.
                                        foreach (WorkItemInfo childBaselineInfo in baselineInfo)
                                        {
                                            if (childBaselineInfo.WorkItemsDirectLinkInfo != null)
                                            {
                                                directLinksInfoCollection.Add(childBaselineInfo.WorkItemsDirectLinkInfo);
                                            }
                                        }
                                        if (directLinkInfoWithSourceItemProperties.WorkItemDirectLinksInfoCollection == null)
                                        {
                                            directLinkInfoWithSourceItemProperties.WorkItemDirectLinksInfoCollection = new WorkItemDirectLinksInfoCollection();
                                        }
                                        directLinkInfoWithSourceItemProperties.WorkItemDirectLinksInfoCollection = directLinksInfoCollection;
                                    }
                                }
                            }
                            else
                            {
                                DebugLogger.LogInfo("Baseline has NO direct links");
                            }
                        }
					}
					// As in the other branch, only the Minutes and Seconds parts of the elapsed
					// time are logged.
					var eTime = DateTime.Now.Ticks - sTime;
					var ts = new TimeSpan(eTime);
					DebugLogger.LogInfo("Time taken to create directlinks of all workitems is: " + ts.Minutes + "mins and " + ts.Seconds + "secs.");
					DebugLogger.LogDebug("ReviewRepository.GetAllDirectLinkInfos From Existing Review: generateDirectLinksInfoTask :: End");
					return directLinkInfoWithSourceItemProperties;
				}
			});

			// Start schedules the work on the current task scheduler, so the end of this method is
			// logged before the links are gathered.
			generateDirectLinksInfoTask.Start();
            DebugLogger.LogEnd("ReviewRepository", "GetAllDirectLinkInfos");
			return generateDirectLinksInfoTask;
		}

		/// <summary>
		/// Adds a Related link from the request element to each non-null review item at that item's
		/// revision, then saves the request once. The first failing link stops the loop and nothing
		/// is saved. The returned message comes from the failing call's exception when it has one,
		/// otherwise from its Message. A null request or a null or empty list gives Failed with
		/// UpdateResponseFailed.
		/// </summary>
		private OperationResult LinkWorkItemsWithRequestWorkItem(IServerElement requestElement, List<ReviewItemInfo> lstReviewItems)
        {
            DebugLogger.LogDebug("ReviewRepository.LinkWorkItemsWithRequestWorkItem::Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (requestElement != null && lstReviewItems != null && lstReviewItems.Count > 0)
            {
                try
                {
                    DebugLogger.LogDebug("Reviewing Item Count: " + lstReviewItems.Count);
                    // opResult starts as Failed. If the link collection is null, or every item in
                    // the list is null, no link call replaces it, and the method reports failure
                    // without saving.
                    OperationResult opResult = new OperationResult(OperationStatusTypes.Failed);
                    ILinksCollection link = requestElement.Links;
                    if (link == null)
                    {
                        opResult.Message = "Request Link Collection is Null.";
                    }
                    else
                    {
                        foreach (ReviewItemInfo ritem in lstReviewItems)
                        {
                            if (ritem != null)
                            {
                                DebugLogger.LogDebug("Review Item Id: " + ritem.ItemId + " RevisionNumber" + ritem.ItemRevisionNumber + " Title: " + ritem.ItemTitle + " Type: " + ritem.ItemType);
                                // The revision number is passed in string form, so revision 4
                                // becomes "4".
                                opResult = link.AddLinkedWorkItem(ritem.ItemId, "Related", Convert.ToString(ritem.ItemRevisionNumber));
                                if (opResult.OperationStatus != OperationStatusTypes.Success)
                                {
                                    DebugLogger.LogDebug("Failed to link WIID: " + Convert.ToString(ritem.ItemId) + " with request WI: " + Convert.ToString(requestElement.Id));
                                    if (opResult.ExceptionObject == null)
                                    {
                                        DebugLogger.LogError(opResult.Message);
                                    }
                                    else
                                    {
                                        DebugLogger.LogError(opResult.ExceptionObject.Message);
                                    }
                                    // Links added before the failing one stay on the in-memory
                                    // element but are not saved by this method.
                                    break;
                                }
                            }
                        }
                    }
                    if (opResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // The request is saved only after every link call succeeded.
                        opResult = requestElement.Save(true);
                        if (opResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            operationResult = new OperationResult(OperationStatusTypes.Success);
                        }
                        else
                        {
                            operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.UpdateResponseFailed);
                            if (opResult.ExceptionObject == null)
                            {
                                operationResult.Message = opResult.Message;
                            }
                            else
                            {
                                operationResult.Message = opResult.ExceptionObject.Message;
                            }
                        }
                    }
                    else
                    {
                        operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.UpdateResponseFailed);
                        if (opResult.ExceptionObject == null)
                        {
                            operationResult.Message = opResult.Message;
                        }
                        else
                        {
                            operationResult.Message = opResult.ExceptionObject.Message;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception thrown while linking or saving becomes Failed with
                    // UpdateResponseFailed and the exception's message.
                    DebugLogger.LogError(ex);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.UpdateResponseFailed) { Message = ex.Message };
                }
            }
            else
            {
                DebugLogger.LogError("Invalid parameters");
                operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.UpdateResponseFailed);
            }
            DebugLogger.LogDebug("ReviewRepository.LinkWorkItemsWithRequestWorkItem::End");
            return operationResult;
        }

        /// <summary>
        /// Adds a hyperlink with the given title and URL to each linked item through a single
        /// BalCommonUtility call that takes parallel id and revision lists. A null or empty list
        /// calls nothing and returns Failed with no status code or message.
        /// </summary>
        private OperationResult AddHyperLinkInLinkedWorkItems(List<ReviewItemInfo> reviewLinkedItems, string urlHyperLink, string title)
        {
            DebugLogger.LogDebug("ReviewRepository.AddHyperLinkInLinkedWorkItems() : START");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (reviewLinkedItems != null && reviewLinkedItems.Count > 0)
            {
                try
                {
                    List<int> ids = new List<int>();
                    List<int> revs = new List<int>();
                    foreach (ReviewItemInfo reviewItemInfo in reviewLinkedItems)
                    {
                        ids.Add(reviewItemInfo.ItemId);
                        // Prefers ItemUpdateId when it is positive, otherwise the revision number.
                        // An item with ItemUpdateId 7 and revision 3 sends 7; one with
                        // ItemUpdateId 0 and revision 3 sends 3.
                        if (reviewItemInfo.ItemUpdateId > 0)
                        {
                            revs.Add(reviewItemInfo.ItemUpdateId);
                        }
                        else
                        {
                            revs.Add(reviewItemInfo.ItemRevisionNumber);
                        }
                    }
                    // The remaining two arguments are the same fixed values for every item, so the
                    // utility's result becomes this method's result.
                    operationResult = BalCommonUtility.AddHyperlinkLinkInWorkItem(mPersistenceServer, ids, revs, title, urlHyperLink, "Review", "");
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                    operationResult = new OperationResult(OperationStatusTypes.Failed);
                    operationResult.Message = ex.Message;
                }
            }
            DebugLogger.LogDebug("ReviewRepository.AddHyperLinkInLinkedWorkItems() : END");
            return operationResult;
        }

        /// <summary>
        /// Creates a "Feedback Response" element and fills its title, rating, description,
        /// assigned-to, system info, team field and area path, but does not save it. The element
        /// comes back inside a Success result. A failed Create result is returned as it is, and a
        /// null argument returns Failed with CreateResponseWIFailed.
        /// </summary>
        private OperationResult CreateResponseWorkItem(ReviewMetaInfo reviewMetaInfo, ReviewResponseItem responseItem, string reviewingItemTitle)
        {
            //Setting ResponseAcceptanceStatus as Error by default
            OperationResult createWIOpResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.CreateResponseWIFailed);
            if (reviewMetaInfo != null && responseItem != null && reviewingItemTitle != null)
            {
                //create wi
                createWIOpResult = mPersistenceServer.ServerElements.Create("Feedback Response");
                if (createWIOpResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // The signed-in user's display name goes into both the title and the
                    // assigned-to field, so the response is assigned to that user even when
                    // answering as approver.
                    string loggedInUser = mPersistenceServer.TfsLoggedInUserInfo.DisplayName;
                    bool onBehalfOfApprover = responseItem.ResponderIsApprover;
                    DebugLogger.LogDebug("Creating response for user: " + loggedInUser + (onBehalfOfApprover ? " with as approver" : ""));

                    IServerElement element = createWIOpResult.Tag as IServerElement;

                    // Setting Title for the WI
                    // E.g.: Response for Test Item 1 by XXXXX
                    //where "Test Item 1", item which being reviewed and "XXXXX" being user name
                    //restricting length as per restrictions of VSTS
                    string title = String.Format(CONST_REVIEW_RESP_WORK_ITEM_TITLE, reviewingItemTitle, loggedInUser);
                    // Only the reviewed item's title is trimmed, and by exactly the overflow, so
                    // the user name stays whole. A title 15 characters over the limit loses the
                    // last 15 characters of the item title.
                    if (title.Length > CONST_RESP_WI_TITLE_LENGTH_LIMIT)
                    {
                        int diff = title.Length - CONST_RESP_WI_TITLE_LENGTH_LIMIT;
                        int reviewingItemTitleLength = reviewingItemTitle.Length;
                        title = String.Format(CONST_REVIEW_RESP_WORK_ITEM_TITLE, reviewingItemTitle.Substring(0, reviewingItemTitleLength - diff), loggedInUser);
                    }

                    element.Title = title;

                    //Using ReviewResponseData class for setting data for serialization
                    ReviewResponseData reviewResponseData = new ReviewResponseData();
                    reviewResponseData.ResponderIsApprover = onBehalfOfApprover;
                    reviewResponseData.ReAuthenticationRequired = reviewMetaInfo.ReAuthRequired;

                    // A ChangeRequested response sets no rating or description, and its
                    // ResponseTime is empty. Any other state gets a rating: Approved maps to the
                    // accepted value and every other state to the rejected value.
                    if (responseItem.ResponseState != ResponseState.ChangeRequested)
                    {
                        element.Properties[CONST_RESP_WI_RATING_FIELD].Value = (responseItem.ResponseState == ResponseState.Approved) ? CONST_RESP_ACCEPTED_VALUE : CONST_RESP_REJECTED_VALUE;
                        element.Description = responseItem.ResponseContent;
                        // The UTC time is formatted with the invariant culture, so the stored
                        // string does not depend on the server's locale.
                        reviewResponseData.ResponseTime = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        reviewResponseData.ResponseTime = string.Empty;
                    }

                    element.Properties[CONST_ASSIGNED_TO_FIELD].Value = loggedInUser;

                    //Update responsemetadata fields using method attribute
                    string response = GetResponseDataAsString(reviewResponseData);
                    // The response data serialized by GetResponseDataAsString is stored in the
                    // system info field.
                    element.Properties[CONST_SYSTEM_INFO_FIELD].Value = response;
                    mPersistenceServer.SetTeamFieldValue(element);
                    SetAreaPath(element, reviewMetaInfo.AreaPath);
                    createWIOpResult = new OperationResult(OperationStatusTypes.Success, element);
                }
            }
            return createWIOpResult;
        }

        /// <summary>
        /// This method will create link from WI to Response WI and from Response to Req WI
        /// </summary>
        /// <param name="respWorkItem"></param>
        /// <param name="requestWorkItem"></param>
        /// <param name="reviewingWorkItemId"></param>
        /// <returns></returns>
        private OperationResult LinkWorkItemsWithRespWorkItems(IServerElement respWorkItem, IServerElement requestWorkItem, int reviewingWorkItemId)
        {
            // Links in a fixed order: first the response to the reviewed item as Related, then the
            // request to the response with CONST_REQ_TO_RESP_LINK_TYPE, then one BatchSave of the
            // request and the response. A failure in the first link gives UpdateResponseFailed and
            // one in the second gives UpdateRequestFailed; either skips every later step, so
            // nothing is saved. The reviewed item is not in the batch. Null elements or a
            // non-positive id return Failed with UpdateResponseFailed.
            DebugLogger.LogDebug("ReviewRepository.LinkWorkItemsWithRespWorkItems::Start");
            //Setting ResponseAcceptanceStatus as Error by default
            OperationResult linkResult = new OperationResult(OperationStatusTypes.Failed);
            if (respWorkItem != null && requestWorkItem != null && reviewingWorkItemId > 0)
            {
                try
                {
                    bool anyErrorFound = false;
                    // The request is first in the batch list, and the response is appended only
                    // after both links succeed.
                    List<IServerElement> serverElements = new List<IServerElement> { requestWorkItem };
                    string loggedInUser = mPersistenceServer.TfsLoggedInUserInfo.DisplayName;
                    DebugLogger.LogDebug("Response WI ID for WorkItem ID: " + reviewingWorkItemId + "and User: " + loggedInUser + " is: " + respWorkItem.Id);

                    // Link Review item with Response WI
                    OperationResult addLinkResult = respWorkItem.Links.AddLinkedWorkItem(reviewingWorkItemId, "Related", "");
                    if (addLinkResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        anyErrorFound = true;
                        linkResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.UpdateResponseFailed);
                        if (addLinkResult.ExceptionObject == null)
                        {
                            linkResult.Message = addLinkResult.Message;
                        }
                        else
                        {
                            DebugLogger.LogError(addLinkResult.ExceptionObject);
                            linkResult.Message = addLinkResult.ExceptionObject.Message;
                        }
                        DebugLogger.LogDebug("Failed to link response WI: " + respWorkItem.Id + " for user: " + loggedInUser + " with WI: " + reviewingWorkItemId);
                        DebugLogger.LogError(linkResult.Message);
                    }

                    if (!anyErrorFound)
                    {
                        // Link Response WI with Request WI
                        OperationResult opResult = requestWorkItem.Links.AddLinkedWorkItem(respWorkItem.Id, CONST_REQ_TO_RESP_LINK_TYPE, "");
                        if (opResult.OperationStatus != OperationStatusTypes.Success)
                        {
                            anyErrorFound = true;
                            linkResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.UpdateRequestFailed);
                            if (opResult.ExceptionObject == null)
                            {
                                linkResult.Message = opResult.Message;
                            }
                            else
                            {
                                DebugLogger.LogError(opResult.ExceptionObject);
                                linkResult.Message = opResult.ExceptionObject.Message;
                            }
                            DebugLogger.LogDebug("Failed to link response WI: " + respWorkItem.Id + " for user: " + loggedInUser + " with req WI: " + requestWorkItem.Id);
                            DebugLogger.LogError(linkResult.Message);
                        }
                    }

                    if (!anyErrorFound)
                    {
                        //Adding response work item on same batch for rollback purpose: Start
                        serverElements.Add(respWorkItem);

                        OperationResult[] operationResult = mPersistenceServer.ServerElements.BatchSave(serverElements, true);
                        linkResult = new OperationResult(OperationStatusTypes.Success);
                        // Each batch result is checked. When several fail, the message of the last
                        // failing one is returned, and each failure is logged.
                        foreach (OperationResult res in operationResult)
                        {
                            if (res.OperationStatus != OperationStatusTypes.Success)
                            {
                                //set false because some of work item save is failed.
                                linkResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.UpdateResponseFailed);
                                if (res.ExceptionObject == null)
                                {
                                    linkResult.Message = res.Message;
                                }
                                else
                                {
                                    DebugLogger.LogError(res.ExceptionObject);
                                    linkResult.Message = res.ExceptionObject.Message;
                                }
                                DebugLogger.LogDebug("Failed on saving work items while linkind responses.");
                                DebugLogger.LogError(linkResult.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception during linking or saving becomes Failed with
                    // UpdateResponseFailed and the exception's message.
                    DebugLogger.LogError(ex);
                    linkResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.UpdateResponseFailed) { Message = ex.Message };
                }
            }
            else
            {
                DebugLogger.LogError("Invalid Parameters.");
                linkResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.UpdateResponseFailed);
            }
            DebugLogger.LogDebug("ReviewRepository.LinkWorkItemsWithRespWorkItems::End");
            return linkResult;
        }

        /// <summary>
        /// Added new method because of code limit in one point release.
        /// </summary>
        /// <param name="smtpSection"></param>
        /// <param name="lstStakeHolders"></param>
        /// <param name="emailContent"></param>
        /// <param name="emailSubject"></param>
        /// <param name="lstInitiatorUserInfo"></param>
        /// <param name="reviewId"></param>
        /// <returns></returns>
        private OperationResult SendEmail(SmtpSection smtpSection, List<UserInfo> lstStakeHolders, string emailContent, string emailSubject, List<UserInfo> lstInitiatorUserInfo, int reviewId)
        {
            // Sends only over SMTP network delivery. Any other delivery method, a null section or
            // a null stakeholder list returns EmailNotificationFailed without sending. Stakeholder
            // addresses are deduplicated and filtered by CheckValidEmailHost. Initiators that pass
            // the host check go into both the To and CC user lists, without deduplication.
            DebugLogger.LogDebug("ReviewRepository.SendEmail::Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (lstStakeHolders == null || smtpSection == null)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.EmailNotificationFailed);
            }
            else if (smtpSection.DeliveryMethod == SmtpDeliveryMethod.Network)
            {
                try
                {
                    List<UserInfo> lstToEmails = new List<UserInfo>();
                    List<UserInfo> lstCCEmails = new List<UserInfo>();
                    List<string> lstToEmailIds = new List<string>();
                    foreach (UserInfo lstStakeHolder in lstStakeHolders)
                    {
                        // The duplicate test uses string ==, which is ordinal and case-sensitive,
                        // so two stakeholders whose addresses differ only in letter case both get
                        // through.
                        if (!lstToEmailIds.Exists(x => x == lstStakeHolder.EmailId))
                        {
                            if (CheckValidEmailHost(lstStakeHolder.EmailId))
                            {
                                lstToEmailIds.Add(lstStakeHolder.EmailId);
                            }
                        }
                    }

                    //Replacing reviewId
                    if (!string.IsNullOrEmpty(emailContent) && emailContent.Contains("[reviewId]"))
                    {
                        // Every occurrence of the placeholder is replaced, so for review 125,
                        // "[reviewId]" becomes "125". Null or empty content is passed on
                        // unchanged.
                        emailContent = emailContent.Replace("[reviewId]", reviewId.ToString());
                    }

                    if (lstInitiatorUserInfo != null && lstInitiatorUserInfo.Count > 0)
                    {
                        foreach (UserInfo userInfo in lstInitiatorUserInfo)
                        {
                            if (CheckValidEmailHost(userInfo.EmailId))
                            {
                                lstToEmails.Add(userInfo);
                                lstCCEmails.Add(userInfo);
                            }
                        }
                    }
                    operationResult = CommonUtility.SendEmail(smtpSection, lstToEmailIds, emailContent, emailSubject, lstToEmails, lstCCEmails);
                }
                catch (Exception ex)
                {
                    // Any exception, including one thrown while checking an address, is logged and
                    // becomes EmailNotificationFailed.
                    DebugLogger.LogError(ex);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.EmailNotificationFailed);
                }
            }
            else
            {
                DebugLogger.LogError("SMTP delivery method is not network.");
                operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.EmailNotificationFailed);
            }
            DebugLogger.LogDebug("ReviewRepository.SendEmail::End");
            return operationResult;
        }

        /// <summary>
        /// Returns true only when the address's host has at least two dot-separated labels and the
        /// second-to-last label is not exactly "example", compared ordinally and with case. A
        /// single-label host fails, and for a three-label host the middle label is the one checked.
        /// Null or empty input returns false before parsing.
        /// </summary>
        private bool CheckValidEmailHost(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return false;
            }
            // MailAddress throws on a string it cannot parse instead of returning false, so that
            // exception reaches the caller.
            MailAddress mailAddress = new MailAddress(host);
            if (!string.IsNullOrEmpty(mailAddress.Host))
            {
                string[] hostValue = mailAddress.Host.Split('.');
                if (hostValue != null && hostValue.Count() >= 2)
                {
                    // Count() - 2 picks the second-to-last label: for a host of labels a, b, c it
                    // is b.
                    string secondLastValue = hostValue[hostValue.Count() - 2];
                    if (secondLastValue != null && !secondLastValue.Equals("example"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
