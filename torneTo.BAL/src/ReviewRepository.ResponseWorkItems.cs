/*
 * Turns a review's stored meta info into lists of response work items, history text and report
 * HTML, all through the shared mPersistenceServer connection. The response getters walk
 * ReviewMetaInfo.Items, collect response IDs and fetch them in one batch call.
 * CreateResponseMetaInfo goes the other way: it matches the Related links of request revisions to
 * a response work item and groups the results by request ID. The two SetCommentsOnHistory
 * overloads build the history entry written to a reviewed item after a response. GetReviewItems
 * asks GetReviewMetaInfoFromMongo first and falls back to a field on the request work item, and
 * the smart-section report is built from those items and their recorded revisions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.ServiceModel.Web;
using System.Text.Json;
using System.Web;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.Report;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation.TFS;
using Newtonsoft.Json;

namespace torneTo.BAL
{
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {

        /// <summary>
        /// Get the responded Response work items of the given workItemId
        /// </summary>
        private List<IServerElement> GetResponseWorkItemsRespondByReviewers(ReviewMetaInfo reviewMetaInfo, int workItemId)
        {
            DebugLogger.LogDebug("ReviewRepository.GetResponseWorkItemsRespondByReviewers::Start");
            List<IServerElement> responses = new List<IServerElement>();
            List<int> responseIds = new List<int>();
            // When the meta info or its item list is null, no fetch happens and the empty list
            // built above is returned.
            if (reviewMetaInfo != null && reviewMetaInfo.Items != null)
            {
                foreach (ReviewItemInfo reviewItem in reviewMetaInfo.Items)
                {
                    // Only the first item whose ItemId matches is used, because the break stops
                    // the scan there, so a later duplicate entry for the same ID is ignored. An
                    // item with a null response list is passed over even if its ID matches, and
                    // the scan goes on.
                    if (reviewItem != null && reviewItem.ResponseMetaInfos != null && reviewItem.ItemId == workItemId)
                    {
                        foreach (ReviewResponseMetaInfo reviewResponseMetaInfo in reviewItem.ResponseMetaInfos)
                        {
                            // Responses not yet marked Responded are skipped, which is the only
                            // difference from GetResponseWorkItems.
                            if (reviewResponseMetaInfo.Responded)
                            {
                                responseIds.Add(reviewResponseMetaInfo.ResponseId);
                            }
                        }
                        break;
                    }
                }

                // The batch fetch runs even when no ID was collected, with an empty array. There
                // is no try block here, so a failure in this call reaches the caller, unlike in
                // the all-items variant.
                IServerElementBase[] responseServerElementBases = mPersistenceServer.ServerElements.Get(responseIds.ToArray(), true, true, true, null, true, true);
                if (responseServerElementBases != null)
                {
                    // The type test also drops null entries, since null is never an
                    // IServerElement, and it drops entries of other IServerElementBase types.
                    // Example: if IDs [7, 9] are fetched and 9 comes back null, the result holds
                    // one element.
                    responses = responseServerElementBases.Where(response => response is IServerElement)
                        .Select(response => response as IServerElement)
                        .ToList();
                }
            }

            DebugLogger.LogDebug("ReviewRepository.GetResponseWorkItemsRespondByReviewers::End");
            return responses;
        }

        /// <summary>
        /// Get the responded Response work items of all the items in the review
        /// </summary>
        private List<IServerElement> GetAllResponseWorkItemsRespondByReviewers(ReviewMetaInfo reviewMetaInfo)
        {
            DebugLogger.LogDebug("ReviewRepository.GetAllResponseWorkItemsRespondByReviewers::Start");
            List<IServerElement> responses = new List<IServerElement>();
            List<int> responseIds = new List<int>();
            // Any exception while collecting or fetching is logged and swallowed. Because
            // responses is only reassigned after the whole query finishes, the caller then gets
            // the empty list.
            try
            {
                if (reviewMetaInfo != null && reviewMetaInfo.Items != null)
                {

                    // Unlike the single-item variant, every item is scanned and there is no break,
                    // so the responses of all items go into one ID list. Example: item A with
                    // responses 5 (responded) and 6 (not), plus item B with 8 (responded), gives
                    // IDs [5, 8].
                    for (int i = 0; i < reviewMetaInfo.Items.Count; i++)
                    {
                        ReviewItemInfo reviewItem = reviewMetaInfo.Items[i];
                        if (reviewItem != null && reviewItem.ResponseMetaInfos != null)
                        {
                            for (int j = 0; j < reviewItem.ResponseMetaInfos.Count; j++)
                            {
                                ReviewResponseMetaInfo reviewResponseMetaInfo = reviewItem.ResponseMetaInfos[j];
                                if (reviewResponseMetaInfo.Responded)
                                {
                                    responseIds.Add(reviewResponseMetaInfo.ResponseId);
                                }
                            }
                        }
                    }
                     
                    // One batch call covers the whole review instead of one call per item.
                    IServerElementBase[] responseServerElementBases =
                        mPersistenceServer.ServerElements.Get(responseIds.ToArray(), true, true, true, null, true, true);
                    if (responseServerElementBases != null)
                    {
                        responses = responseServerElementBases.Where((IServerElementBase response) => response != null && response is IServerElement).Select((IServerElementBase response) => response as IServerElement).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug("Error getting responses" + ex.Message);
            }
            DebugLogger.LogDebug("ReviewRepository.GetAllResponseWorkItemsRespondByReviewers::End");
            return responses;
        }
        /// <summary>
        /// Does the same lookup as GetResponseWorkItemsRespondByReviewers for the first item
        /// matching workItemId, but takes every response ID whether or not it has been answered.
        /// </summary>
        private List<IServerElement> GetResponseWorkItems(ReviewMetaInfo reviewMetaInfo, int workItemId)
        {
            DebugLogger.LogDebug("ReviewRepository.GetResponseWorkItems::Start");
            List<IServerElement> responses = new List<IServerElement>();
            List<int> responseIds = new List<int>();
            if (reviewMetaInfo != null && reviewMetaInfo.Items != null)
            {
                foreach (ReviewItemInfo reviewItem in reviewMetaInfo.Items)
                {
                    if (reviewItem != null && reviewItem.ResponseMetaInfos != null && reviewItem.ItemId == workItemId)
                    {
                        foreach (ReviewResponseMetaInfo reviewResponseMetaInfo in reviewItem.ResponseMetaInfos)
                        {
                            // There is no Responded check here, so pending responses are fetched
                            // along with answered ones.
                            responseIds.Add(reviewResponseMetaInfo.ResponseId);
                        }
                        break;
                    }
                }
                 
                IServerElementBase[] responseServerElementBases = mPersistenceServer.ServerElements.Get(responseIds.ToArray(), true, true, true, null, true, true);
                if (responseServerElementBases != null)
                {
                    responses = responseServerElementBases.Where(response => response is IServerElement)
                        .Select(response => response as IServerElement)
                        .ToList();
                }
            }

            DebugLogger.LogDebug("ReviewRepository.GetResponseWorkItems::End");
            return responses;
        }

        /// <summary>
        /// Builds the history entry for a reviewed item after a response and assigns it to
        /// reviewingItem.History. Nothing happens unless the request, the reviewed item and the
        /// response are all non-null. The server URI comes from the SetServerUri setting and the
        /// project name from the connection tied to accessTokenKey; the other overload takes both
        /// as arguments.
        /// </summary>
        private void SetCommentsOnHistory(ReviewMetaInfo reviewMetaInfo, IServerElement requestElement, IServerElement reviewingItem, ReviewResponseItem responseItem, string accessTokenKey, String authenticationType, int updateId = 0)
        {
            DebugLogger.LogDebug("ReviewRepository.SetCommentsOnHistory::Start");
            if (requestElement != null && reviewingItem != null && responseItem != null)
            {
                bool isReAuth = false;
                // The value -1 marks that no item info was found for the reviewed item, and it
                // later suppresses the "Requested on" text.
                int itemRevNo = -1;
                int itemUpdId = -1;
                string responseRevText = string.Empty;
                if (reviewMetaInfo != null)
                {
                    // The e-signed marker is added only when the responder is an approver and the
                    // review requires re-authentication.
                    isReAuth = responseItem.ResponderIsApprover && reviewMetaInfo.ReAuthRequired;
                    if (reviewMetaInfo.Items != null)
                    {
                        // The reviewed item's own ID selects its entry. Find returns the first
                        // match, or null when the item is not part of the review, which leaves
                        // both numbers at -1.
                        ReviewItemInfo itemInfo =
                            reviewMetaInfo.Items.Find(
                                (ReviewItemInfo item) => item.ItemId == reviewingItem.Id);
                        if (itemInfo != null)
                        {
                            itemRevNo = itemInfo.ItemRevisionNumber;
                            itemUpdId = itemInfo.ItemUpdateId;
                        }
                    }
                }
                // PartialOpen is called before Rev, UpdateId and History are read or set on the
                // item.
                reviewingItem.PartialOpen();
                // The link points at the edit view of the request work item, built from the server
                // URI setting, the connected project name and the request ID.
                string reqUrl = mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString() + "/" + mPersistenceServer.GetConnectedProjectName(accessTokenKey) + "/_workitems#_a=edit&id=" + requestElement.Id.ToString();
                string respState = responseItem.ResponseState == ResponseState.Approved ? CONST_RESP_ACCEPTED_HISTORY_VALUE : CONST_RESP_REJECTED_HISTORY_VALUE;
                // A positive recorded update ID takes precedence over the revision number.
                // Example: ItemUpdateId 5 gives " -- Requested on Ver#5"; ItemUpdateId 0 with
                // ItemRevisionNumber 3 gives " -- Requested on Rev#3".
                if (itemUpdId > 0)
                {
                    responseRevText = " -- Requested on Ver#" + itemUpdId.ToString();
                }
                else
                {
                    responseRevText = " -- Requested on Rev#" + itemRevNo.ToString();
                }

                // The reaction text defaults to the item's current revision and switches to a
                // version only when the review recorded an update ID; an explicit updateId wins
                // over the item's own UpdateId. Example: itemUpdId 5 with updateId 7 gives " on
                // Ver#7"; itemUpdId 5, updateId 0 and item UpdateId 6 give " on Ver#6"; itemUpdId
                // -1 with Rev 4 gives " on Rev#4".
                string resReactionRev = " on Rev#" + reviewingItem.Rev.ToString();
                if (itemUpdId > 0 && updateId > 0)
                {
                    resReactionRev = " on Ver#" + updateId.ToString();
                }
                else if (itemUpdId > 0 && reviewingItem.UpdateId > 0)
                {
                    resReactionRev = " on Ver#" + reviewingItem.UpdateId.ToString();
                }

                TfsUserInfo userInfo = mPersistenceServer.TfsLoggedInUserInfo;
                // The account name shown is that of the persistence server's logged-in user, not
                // one taken from the response.
                string Userinfo = string.Format(CONST_USER_INFO_FORMAT, userInfo.AccountName);
                string authType = string.Empty;
                // An empty authentication type leaves the credential text empty, and a name that
                // CreateCrendetialMessage does not recognise also ends up empty.
                if (!string.IsNullOrEmpty(authenticationType))
                {
                    authType = CreateCrendetialMessage(authenticationType);
                }
                // The request name and the response content are HTML-encoded, and the content is
                // wrapped in double quotes. The approval state appears only for approvers, and the
                // "Requested on" text is dropped when no item info was found (itemRevNo is -1).
                reviewingItem.History = string.Format(CONST_RESP_COMMENT_IN_HISTORY, reqUrl, requestElement.Id, HttpUtility.HtmlEncode(requestElement.Name), responseItem.ResponderIsApprover ? " -- " + respState : string.Empty, "\"" + HttpUtility.HtmlEncode(responseItem.ResponseContent) + "\"", resReactionRev, itemRevNo == -1 ? string.Empty : responseRevText, isReAuth ? CONST_E_SIGNED : string.Empty, authType, Userinfo);
            }
            DebugLogger.LogDebug("ReviewRepository.SetCommentsOnHistory::End");
        }

        /// <summary>
        /// Builds the same history entry as the overload above, but reads it from a
        /// ReviewItemHistoryUpdationInfo and receives serverUri and connectedProjectName as
        /// arguments instead of reading them from settings and the connection.
        /// </summary>
        private void SetCommentsOnHistory(ReviewMetaInfo reviewMetaInfo, IServerElement requestElement, IServerElement reviewingItem, string serverUri,
                                            string connectedProjectName, ReviewItemHistoryUpdationInfo historyUpdationInfo, string authenticationType, int updateId = 0)
        {
            DebugLogger.LogDebug("ReviewRepository.SetCommentsOnHistory::Start");
            if (requestElement != null && reviewingItem != null && historyUpdationInfo != null)
            {
                bool isReAuth = false;
                int itemRevNo = -1;
                int itemUpdId = -1;
                string responseRevText = string.Empty;
                if (reviewMetaInfo != null)
                {
                    isReAuth = historyUpdationInfo.ResponderIsApprover && reviewMetaInfo.ReAuthRequired;
                    if (reviewMetaInfo.Items != null)
                    {
                        ReviewItemInfo itemInfo =
                            reviewMetaInfo.Items.Find(
                                (ReviewItemInfo item) => item.ItemId == reviewingItem.Id);
                        if (itemInfo != null)
                        {
                            itemRevNo = itemInfo.ItemRevisionNumber;
                            itemUpdId = itemInfo.ItemUpdateId;
                        }
                    }
                }
                reviewingItem.PartialOpen();
                // The URL parts are used as given; a null argument contributes an empty segment to
                // the concatenated link.
                string reqUrl = serverUri + "/" + connectedProjectName + "/_workitems#_a=edit&id=" + requestElement.Id.ToString();
                string respState = historyUpdationInfo.ResponseState == ResponseState.Approved ? CONST_RESP_ACCEPTED_HISTORY_VALUE : CONST_RESP_REJECTED_HISTORY_VALUE;
                if (itemUpdId > 0)
                {
                    responseRevText = " -- Requested on Ver#" + itemUpdId.ToString();
                }
                else
                {
                    responseRevText = " -- Requested on Rev#" + itemRevNo.ToString();
                }

                string resReactionRev = " on Rev#" + reviewingItem.Rev.ToString();
                // The precedence is the same as above: the explicit updateId first, then the
                // item's UpdateId, then the plain revision.
                if (itemUpdId > 0 && updateId > 0)
                {
                    resReactionRev = " on Ver#" + updateId.ToString();
                }
                else if (itemUpdId > 0 && reviewingItem.UpdateId > 0)
                {
                    resReactionRev = " on Ver#" + reviewingItem.UpdateId.ToString();
                }
                TfsUserInfo userInfo = mPersistenceServer.TfsLoggedInUserInfo;
                string Userinfo = string.Format(CONST_USER_INFO_FORMAT, userInfo.AccountName);
                string authType = string.Empty;
                if (!string.IsNullOrEmpty(authenticationType))
                {
                    authType = CreateCrendetialMessage(authenticationType);
                }
                // The argument order must match the placeholders of CONST_RESP_COMMENT_IN_HISTORY,
                // which both overloads share.
                reviewingItem.History = string.Format(CONST_RESP_COMMENT_IN_HISTORY, reqUrl, requestElement.Id, HttpUtility.HtmlEncode(requestElement.Name), historyUpdationInfo.ResponderIsApprover ? " -- " + respState : string.Empty, "\"" + HttpUtility.HtmlEncode(historyUpdationInfo.ResponseContent) + "\"", resReactionRev, itemRevNo == -1 ? string.Empty : responseRevText, isReAuth ? CONST_E_SIGNED : string.Empty, authType, Userinfo);
            }
            DebugLogger.LogDebug("ReviewRepository.SetCommentsOnHistory::End");
        }

        /// <summary>
        /// Maps an authentication type name to a "via ..." suffix through CONST_Via. It returns an
        /// empty string for a name that does not parse, for an enum value with no branch below, and
        /// when anything throws.
        /// </summary>
        private string CreateCrendetialMessage(String authenticationType)
        {
            DebugLogger.LogDebug("ReviewRepository.CreateCrendetialMessage::Start");
            String ViaMessage = string.Empty;

            try
            {
                AuthenticationType authType;


                // Parse string value to Enum
                if (Enum.TryParse(authenticationType, out authType))
                {
                    // This TryParse overload is case-sensitive and also accepts numeric strings.
                    // Example: "AzureCrendentials" yields CONST_Via formatted with " via Azure
                    // DevOps Credentials", while "azurecrendentials" does not parse and the result
                    // stays empty.
                    if (authType == AuthenticationType.AzureCrendentials)
                    {
                        ViaMessage = string.Format(CONST_Via, " via Azure DevOps Credentials");
                    }
                    else if (authType == AuthenticationType.PeldaDexCrendentials)
                    {
                        ViaMessage = string.Format(CONST_Via, " via ReviewDesk Credentials");
                    }
                    else if (authType == AuthenticationType.PersonalAccessTokenCrendentials)
                    {
                        ViaMessage = string.Format(CONST_Via, " via Personal Access Token (PAT)");
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReviewRepository.CreateCrendetialMessage::End");
            return ViaMessage;
        }

        /// <summary>
        ///  create Response meta infos(combines the responses done by one response work item which assigned toeach approver/stakeholder) from the given responses
        /// </summary>
        private static void CreateResponseMetaInfo(IServerElementBase childWorkItem,
            IServerElementBase[] requestWorkItemsLatestRevisions, List<UserInfo> approvers,
            List<UserInfo> stakeholders, Dictionary<string, List<ReviewResponseMetaInfo>> lstResponseMetaInfo, bool isApprover)
        {
            DebugLogger.LogDebug("ReviewRepository.CreateResponseMetaInfo::Start");
            IServerElement responseWorkItem = childWorkItem as IServerElement;
            // A child that is not an IServerElement, including null, is ignored and nothing is
            // added.
            if (responseWorkItem == null)
            {
                return;
            }
            try
            {
                // Each request revision is scanned for links pointing at this response work item.
                // Every matching link adds one entry under that revision's ID, so a response
                // linked from two requests is recorded under both.
                foreach (IServerElementBase serverElement in requestWorkItemsLatestRevisions)
                {
                    IServerElement requestWorkItemRevision = serverElement as IServerElement;
                    if (requestWorkItemRevision != null)
                    {
                        ILinksCollection links = requestWorkItemRevision.Links;
                        for (int j = 0; j < links.Count; j++)
                        {
                            ServerElementRelatedLink responseLink = links[j] as ServerElementRelatedLink;
                            if (responseLink != null)
                            {
                                // Only links named exactly "Related" count; links of other kinds
                                // to the same work item are ignored.
                                if (responseLink.Name == "Related" &&
                                    responseLink.RelatedWorkItemId == responseWorkItem.Id)
                                {
                                    // The assigned-to value is compared with UserInfo.Name, so it
                                    // must equal that name exactly for the responder to be found.
                                    string assignedTo = responseWorkItem.Properties[CONST_ASSIGNED_TO_FIELD].Value as string;
                                    string responseRating = responseWorkItem.Properties[CONST_RESP_WI_RATING_FIELD].Value as string;
                                    // Any rating other than the accepted or rejected values,
                                    // including null, counts as not responded and keeps the state
                                    // at NotRated.
                                    bool responded = responseRating == CONST_RESP_ACCEPTED_VALUE ||
                                                     responseRating == CONST_RESP_REJECTED_VALUE;

                                    ResponseState respState = ResponseState.NotRated;
                                    if (responseRating == CONST_RESP_ACCEPTED_VALUE)
                                    {
                                        respState = ResponseState.Approved;
                                    }
                                    else if (responseRating == CONST_RESP_REJECTED_VALUE)
                                    {
                                        respState = ResponseState.Rejected;
                                    }

                                    UserInfo userInfo = null;
                                    // isApprover picks which list is searched, so a response is
                                    // recorded only if its assignee is in the list for the role
                                    // the caller asked about.
                                    if (isApprover)
                                    {
                                        userInfo =
                                            approvers.Find(
                                                (UserInfo app) => app.Name == assignedTo);
                                    }
                                    else
                                    {
                                        userInfo =
                                            stakeholders.Find(
                                                (UserInfo app) => app.Name == assignedTo);
                                    }

                                    // When the assignee is not in the chosen list, nothing is
                                    // recorded for this link.
                                    if (userInfo != null)
                                    {
                                        TfsUserInfo responderInfo = new TfsUserInfo();
                                        responderInfo.EmailAddress = userInfo.EmailId;
                                        responderInfo.DisplayName = userInfo.Name;
                                        responderInfo.AccountName = userInfo.AccountName;
                                        responderInfo.DomainName = userInfo.DomainName;
                                        responderInfo.Id = userInfo.Id;

                                        ReviewResponseMetaInfo respMetaInfo = new ReviewResponseMetaInfo
                                        {
                                            ResponderId = userInfo.Id,
                                            ResponseId = responseWorkItem.Id,
                                            ResponderInfo = responderInfo,
                                            Responded = responded,
                                            ResponderRating = respState
                                        };

                                        // Entries are grouped by the request revision's ID as a
                                        // string. Example: two calls, for responses 101 and 102,
                                        // both linked from request 42, leave key "42" holding two
                                        // entries in call order.
                                        if (!lstResponseMetaInfo.ContainsKey(serverElement.Id.ToString()))
                                        {
                                            lstResponseMetaInfo.Add(serverElement.Id.ToString(),
                                                new List<ReviewResponseMetaInfo> { respMetaInfo });
                                        }
                                        else
                                        {
                                            List<ReviewResponseMetaInfo> itemResponses =
                                                lstResponseMetaInfo[serverElement.Id.ToString()];
                                            itemResponses.Add(respMetaInfo);
                                            lstResponseMetaInfo[serverElement.Id.ToString()] = itemResponses;
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed; entries already added to the dictionary
                // stay there.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReviewRepository.CreateResponseMetaInfo::End");
        }

        /// <summary>
        /// Returns the inner dictionary stored under user, or null when the key is absent. A null
        /// user makes ContainsKey throw; that exception is logged and the result is also null.
        /// </summary>
        private Dictionary<string, string> GetUserObject(string user, Dictionary<string, Dictionary<string, string>> assigedToUniqueUsers)
        {
            DebugLogger.LogDebug("ReviewRepository.GetUserObject::Start");
            try
            {
                if (assigedToUniqueUsers.ContainsKey(user))
                {
                    return assigedToUniqueUsers[user];
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReviewRepository.GetUserObject::End");
            return null;
        }

        /// <summary>
        /// Unlike GetUserObject, this matches user against the inner values, not the keys, and
        /// returns the whole first inner dictionary holding an equal value. With no match, or on
        /// error, it returns an empty dictionary instead of null. Example: {"a": {"name": "x"}}
        /// with user "x" returns {"name": "x"}.
        /// </summary>
        private Dictionary<string, string> GetTfsUserObject(Dictionary<string, Dictionary<string, string>> tfsProjectValidUsers, string user)
        {
            DebugLogger.LogDebug("ReviewRepository.GetTfsUserObject::Start");
            Dictionary<string, string> dictUserInfo = new Dictionary<string, string>();
            try
            {
                foreach (KeyValuePair<string, Dictionary<string, string>> projectUsers in tfsProjectValidUsers)
                {
                    foreach (KeyValuePair<string, string> projectUserInfo in projectUsers.Value)
                    {
                        if (projectUserInfo.Value == user)
                        {
                            return projectUsers.Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReviewRepository.GetTfsUserObject::End");
            return dictUserInfo;
        }

        /// <summary>
        /// Reads the serialized meta info text from the request work item and parses it with
        /// GetMetaInfoFromJson.
        /// </summary>
        private ReviewMetaInfo GetReviewMetaInfoFromRequestWorkItem(IServerElement requestSeverElement)
        {
            DebugLogger.LogEnd("ReviewRepository", "GetReviewMetaInfoFromRequestWorkItem");
            string mrData;
            string mrDataFieldName = GetReviewUserSettings(CONST_MR_DATA, SettingsType.ConfigField);
            // The configured field is read only when a name is configured, the field is present
            // and it is an HTML field. In every other case the ApplicationLaunchInstructions field
            // is read instead.
            if (!string.IsNullOrEmpty(mrDataFieldName))
            {
                IServerElementProperty mrDataField = requestSeverElement.Properties[mrDataFieldName];
                if (mrDataField != null && mrDataField.IsHtml)
                {
                    mrData = mrDataField.Value.ToString();
                }
                else
                {
                    mrData = requestSeverElement
                        .Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value.ToString();
                }
            }
            else
            {
                mrData = requestSeverElement.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value
                    .ToString();
            }
            ReviewMetaInfo reviewMetaInfo =
                GetMetaInfoFromJson(mrData);
            DebugLogger.LogEnd("ReviewRepository", "GetReviewMetaInfoFromRequestWorkItem");
            return reviewMetaInfo;
        }

        /// <summary>
        /// Collects the IDs of the non-null review items and fetches them in one batch call. The
        /// call runs inside a task started on the current scheduler and is then awaited; null
        /// results are dropped.
        /// </summary>
        private async Task<List<IServerElement>> GetServerElementsOfReviewItems(List<ReviewItemInfo> reviewItems)
        {
            DebugLogger.LogStart("ReviewRepository", "GetServerElementsOfReviewItems");
            Task<List<IServerElement>> task = new Task<List<IServerElement>>(() =>
            {
                List<int> reviewItemIds = new List<int>();
                foreach (ReviewItemInfo reviewItem in reviewItems)
                {
                    if (reviewItem != null)
                    {
                        reviewItemIds.Add(reviewItem.ItemId);
                    }
                }

                return mPersistenceServer.ServerElements.Get(reviewItemIds.ToArray(), true, true, true, null, true, true).Where(item => item != null)
                    .Select(item => item as IServerElement).ToList();
            });
            task.Start();
            List<IServerElement> serverElements = await task;
            DebugLogger.LogEnd("ReviewRepository", "GetServerElementsOfReviewItems");
            return serverElements;
        }

        /// <summary>
        /// This method Gets the item collection from Mongo DB if available, else from the request work item on the server
        /// </summary>
        public List<ReviewItemInfo> GetReviewItems(int requestId, out DateTime createdDate)
        {
            DebugLogger.LogDebug("ReviewRepository.GetReviewItems() : START");
            List<ReviewItemInfo> items = new List<ReviewItemInfo>();
            // When requestId is not positive, createdDate keeps DateTime's default value and an
            // empty item list is returned.
            createdDate = new DateTime();

            if (requestId > 0)
            {
                IServerElementBase[] requestItem = mPersistenceServer.ServerElements.Get(new int[] { requestId }, true, true, true, null, true, true);
                // A failed lookup is reported as an HTTP 500 web fault carrying status 104, which
                // GetReportHtmlOfReviewTypeSmartSection lets through to its caller.
                if (requestItem == null || requestItem.Length < 1)
                {
                    ExceptionDetails exceptionDetails = new ExceptionDetails();
                    exceptionDetails.Status = 104;
                    DebugLogger.LogDebug("ReviewRepository.GetReviewItems() : END");
                    throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                }

                IServerElement requestSeverElement = (IServerElement)requestItem[0];
                // The first returned element supplies the created date, which the smart report
                // later uses as its file creation time.
                createdDate = requestSeverElement.CreatedDate;

                // GetReviewMetaInfoFromMongo is asked first; the work item field is parsed only
                // when that lookup returns null.
                ReviewMetaInfo reviewMetaInfo =
                    GetReviewMetaInfoFromMongo(requestId);
                if (reviewMetaInfo == null)
                {
                    reviewMetaInfo =
                        GetReviewMetaInfoFromRequestWorkItem(requestSeverElement);
                }
                items = reviewMetaInfo.Items;
            }

            DebugLogger.LogDebug("ReviewRepository.GetReviewItems() : END");
            return items;
        }

        /// <summary>
        /// Builds report HTML for a smart section whose QueryGuid holds a request ID. It loads that
        /// review's items through the passed-in repository, not this instance, then hands their IDs
        /// and recorded revisions to GenerateSmartReportDatasource with body-only output.
        /// </summary>
        public string GetReportHtmlOfReviewTypeSmartSection(ReviewRepository reviewRepository, SmartSection smartSection, float tzOffset = 0)
        {
            DebugLogger.LogDebug("BaselineRepository.GetReportHtmlOfBaselineTypeSmartSection() : START");
            try
            {
                DateTime reportGeneratedTime;
                List<ReviewItemInfo> reviewItemInfos = reviewRepository.GetReviewItems(Convert.ToInt32(smartSection.QueryGuid), out reportGeneratedTime);
                List<int> workItemIDs = new List<int>();
                List<int> workItemRevisions = new List<int>();
                List<SmartReportParam> workItemInfo = new List<SmartReportParam>();

                // The ID and revision lists are parallel: index i of one matches index i of the
                // other. Example: items (10, rev 3) and (11, rev 5) give IDs [10, 11], revisions
                // [3, 5] and two SmartReportParam entries.
                for (int i = 0; i < reviewItemInfos.Count; i++)
                {
                    workItemIDs.Add(reviewItemInfos[i].ItemId);
                    workItemRevisions.Add(reviewItemInfos[i].ItemRevisionNumber);
                    workItemInfo.Add(new SmartReportParam()
                    {
                        WorkItemId = reviewItemInfos[i].ItemId,
                        WorkItemRevisionId = reviewItemInfos[i].ItemRevisionNumber
                    });
                }


                // FileCreationDateTime is the request's created date from GetReviewItems,
                // formatted by DateTime.ToString in the current culture.
                SmartReportParamCollection smartReportParamCollection = new SmartReportParamCollection()
                {
                    AllWorkItemIDs = workItemIDs, //This is the list of all work item IDs
                    AllWorkItemRevisions = workItemRevisions, //This is the list of all work item Revisions
                    CssFilePath = smartSection.CssPath, //This is the CSS file path
                    ReportFilePath = smartSection.ReportPath, //This is the Smart Report file path
                    DefaultWorkItemURL = smartSection.WorkItemUrl, //This is the TFS work item URL
                    WorkItemList = workItemInfo, //This is the list of work item IDs and Revision Numbers
                    FileCreationDateTime = reportGeneratedTime.ToString()
                };


                return GenerateSmartReportDatasource(smartReportParamCollection, true, tzOffset);
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                // Web faults, such as the status-104 fault from GetReviewItems, are rethrown so
                // the caller sees them; any other exception, including a failed QueryGuid
                // conversion, is logged and turns into a null result.
                throw ex;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                return null;
            }
            finally
            {
                DebugLogger.LogDebug("BaselineRepository.GetReportHtmlOfBaselineTypeSmartSection() : END");
            }

        }

        /// <summary>
        /// Fetches every work item at its listed revision in one batch, builds a data source from
        /// them and renders it with the report and CSS paths. onlyBodyHtml is passed on to the
        /// renderer.
        /// </summary>
        public string GenerateSmartReportDatasource(SmartReportParamCollection workItemInfos, bool onlyBodyHtml = false,
            float tzOffset = 0)
        {
            DebugLogger.LogStart("ReviewRepository", "GenerateSmartReportDatasource()");
            SmartReportUtility smartReportUtility = new SmartReportUtility(mPersistenceServer);

            // .Result blocks the calling thread until the batch fetch completes. The ID and
            // revision arrays come from the parallel lists, so each ID lines up with its revision.
            List<IServerElement> workItems = mPersistenceServer.ServerElements.GetItemsInBatchAsync(workItemInfos.AllWorkItemIDs.ToArray(), workItemInfos.AllWorkItemRevisions.ToArray(), true, true, true).Result;
            SmartReportDataSource smartReportDataSource = null;
            string outputHTML = null;
            smartReportDataSource = smartReportUtility.GenerateSmartReportDatasourceOnRevisionId(workItems, workItemInfos, true,
                    tzOffset);

            // When no data source is produced, the method returns null instead of HTML.
            if (smartReportDataSource != null)
            {
                outputHTML = smartReportUtility.GetSmartReportHtmlFormat(smartReportDataSource, FileType.Html, workItemInfos.ReportFilePath, workItemInfos.CssFilePath,
                                onlyBodyHtml);
            }
            DebugLogger.LogEnd("ReviewRepository", "GenerateSmartReportDatasource()");
            return outputHTML;
        }


    }
}
