/*
 * Sends feedback requests for page work items, reads the feedback responses linked back to them,
 * and passes user lookups through to the persistence server. RequestFeedback creates one feedback
 * request per item and collects the new ids. It then rewrites a link to those ids into the email
 * body, copies part of that body into each new request, and sends one email. GetFeedbackResponse
 * follows links from a page work item to its feedback requests, and from each request to its
 * responses, to build the response records. Any failure in a public method, apart from
 * GetTfsUserProfileImage, is wrapped in a WebFaultException with HTTP status 500.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Persistence;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Configuration;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Web;

namespace torneTo.BAL
{
    public static class FeedbackRepository
    {
        /// <summary>
        /// Feedback requests whose ApplicationType property equals this value are skipped by
        /// GetFeedbackResponse, so neither they nor their responses are reported.
        /// </summary>
        private const string CONST_REVIEW_MNGT_REQ_APP_TYPE_VALUE = "Other";

        /// <summary>
        /// fetches users linked to teamproject based on sharepoint group
        /// </summary>
        /// <param name="persistenceServer">source control implementation object</param>
        /// <returns>returns a dictionary</returns>
        public static Dictionary<string, Dictionary<string, string>> GetTFSProjectValidUsers(IPersistenceServer persistenceServer)
        {
            Utility.Log(torneTo.Web.Common.LogLevel.Debug, "FeedbackRepository.GetTFSProjectValidUsers::Start");

            Dictionary<string, Dictionary<string, string>> userdetails = new Dictionary<string, Dictionary<string, string>>();

            try
            {
                // A missing server is logged and gives an empty dictionary instead of an
                // exception.
                if (persistenceServer == null)
                {
                    Utility.Log(torneTo.Web.Common.LogLevel.Error, "Persistance Server is Null.");
                    Utility.Log(torneTo.Web.Common.LogLevel.Debug, "FeedbackRepository.GetTFSProjectValidUsers::End");
                    return userdetails;
                }

                userdetails = persistenceServer.GetTfsIdentities();
            }
            catch (Exception ex)
            {
                // Any exception from the identity lookup becomes a 500 fault whose details carry
                // the original message; nothing is logged on this path.
                throw new System.ServiceModel.Web.WebFaultException<ExceptionDetails>(new ExceptionDetails
                {
                    Status = (int)WAStatusCode.ExceptionOccured,
                    Details = ex.Message
                }, System.Net.HttpStatusCode.InternalServerError);
            }

            Utility.Log(torneTo.Web.Common.LogLevel.Debug, "FeedbackRepository.GetTFSProjectValidUsers::End");
            return userdetails;
        }

        /// <summary>
        /// Sends Feedback Requests
        /// </summary>
        /// <param name="persistenceServer">IPersistanceServer Object</param>
        /// <param name="param">feedback request parameters</param>
        /// <param name="smtpSection">Smtp Section</param>
        /// <param name="accessTokenKey">Access Token Key of user.</param>
        /// <returns>List of string where fail status request titles are contained</returns>
        public static List<string> RequestFeedback(IPersistenceServer persistenceServer, FeedbackRequestParam param, SmtpSection smtpSection, string accessTokenKey)
        {
            Utility.Log(torneTo.Web.Common.LogLevel.Debug, "FeedbackRepository.RequestFeedback::Start");

            // Without a server that is source-control backed, parameters and an SMTP section,
            // nothing is created or sent and the failure list comes back empty.
            if (persistenceServer == null || !persistenceServer.Persistence.IsSourceControl ||
                param == null || smtpSection == null)
            {
                Utility.Log(torneTo.Web.Common.LogLevel.Error,
                    string.Format("Required Parameter(s) {0} is/are NULL", "param or smtpSection or peristenceServer"));
                Utility.Log(torneTo.Web.Common.LogLevel.Debug, "FeedbackRepository.RequestFeedback::End");
                return new List<string>();
            }

            FeedbackRequest request;
            OperationResult returnResult;
            // Collects the titles of requests that could not be created; this list is the return
            // value.
            List<string> returnList = new List<string>();
            List<FeedbackRequest> sentRequestsFeedbacks = new List<FeedbackRequest>();
            // Grows as "id," per created request, for example "12,13,", and the trailing comma is
            // trimmed before use.
            string createdFBitemIds = "";

            try
            {
                for (int i = 0; i < param.FeedbackItems.Count; i++)
                {
                    request = param.FeedbackItems[i];

                    // The request is looked up by its page work item id; a missing item counts as
                    // a failure for that title instead of stopping the loop.
                    IServerElement workItem = persistenceServer.ServerElements[request.PageWorkItemId] as IServerElement;
                    if (workItem != null)
                    {
                        // Each request is created as a "Web application" type with the shared
                        // application link from the parameters.
                        returnResult = workItem.CreateFeedbackRequest(request.Title, request.Description, "Web application", param.ApplicationLink);
                        if (returnResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            // On success the result's Tag carries the link to the new item. Only
                            // when that link is present is its id recorded and the request counted
                            // as sent, so a success with no link is neither recorded nor listed as
                            // failed.
                            ILinkInfo linkInfo = returnResult.Tag as ILinkInfo;
                            if (linkInfo != null)
                            {
                                createdFBitemIds += linkInfo.LinkedWorkItemInfo.WorkItemId + ",";
                                sentRequestsFeedbacks.Add(request);
                            }
                        }
                        else
                        {
                            // When the result has no exception object, the message is replaced by
                            // the result's own Message; otherwise the exception text is appended.
                            string exceptionMessage = request.Title + string.Format("Failed to create link with {0} work item on server", "Feedback Request");
                            if (returnResult.ExceptionObject == null)
                            {
                                exceptionMessage = returnResult.Message;
                            }
                            else
                            {
                                exceptionMessage += returnResult.ExceptionObject.Message;
                            }

                            Utility.Log(torneTo.Web.Common.LogLevel.Error, exceptionMessage);
                            returnList.Add(request.Title);
                        }
                    }
                    else
                    {
                        Utility.Log(torneTo.Web.Common.LogLevel.Error, string.Format("{0} workitem(s) not found.", request.PageWorkItemId));
                        Utility.Log(torneTo.Web.Common.LogLevel.Error, string.Format((string.Format("Failed to create link with {0} work item on server", "Feedback Request")
                            + string.Format("{0} workitem(s) not found.", request.PageWorkItemId))));
                        returnList.Add(request.Title);
                    }
                }

                // Check if smtp is configured on FBR admin panel
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.EmailFeedbackSection))
                {
                    // When the admin panel has email settings, the SMTP section is rebuilt from
                    // them for this collection, replacing the one passed in.
                    string collectionId = persistenceServer.ServerSettings.Settings["collectionId"] as string;
                    string collectionName = persistenceServer.ServerSettings.Settings["collectionName"] as string;
                    smtpSection = SettingsHelper.GetSmtpSectionFromAdminPanel(smtpSection, collectionName, collectionId);
                }

                // If number of request is same as number of Invalidrequests above, then do not send email
                if (returnList.Count != param.FeedbackItems.Count)
                {
                    // Only the Network delivery method gets the link rewriting, the property
                    // updates on the new items and the email. Other methods return after creating
                    // the requests.
                    if (smtpSection.DeliveryMethod == SmtpDeliveryMethod.Network)
                    {
                        GetCommaSeparatedEmailList(param.StakeholderEmailIds);

                        if (createdFBitemIds.EndsWith(","))
                        {
                            // "12,13," becomes "12,13", which is used both as the rid value in the
                            // link and as the list split below.
                            createdFBitemIds = createdFBitemIds.Substring(0, createdFBitemIds.Length - 1);
                        }

                        string serverUri = persistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
                        string serverProjectName = persistenceServer.GetConnectedProjectName(accessTokenKey);
                        // The presence of this credential key is what marks the server as online.
                        // Online servers get their URI adjusted to a collection form before the
                        // link is built.
                        bool isTFSOnline = persistenceServer.ServerSettings.ServerCredential.Items.ContainsKey("CreoAuthAccessToken");
                        string collectionName = persistenceServer.ServerSettings.Settings["collectionName"] as string;
                        if (isTFSOnline)
                        {
                            // If the URI contains the project name, that name is replaced with
                            // "defaultcollection". Otherwise the URI is converted for the
                            // collection by VstsHandler.
                            if (serverUri.Contains(serverProjectName))
                            {
                                serverUri = serverUri.Replace(serverProjectName, "defaultcollection");
                            }
                            else
                            {
                                serverUri = torneTo.Web.Common.VstsHandler.GetServerCompatibleUrl(serverUri, collectionName);
                            }
                        }

                        string url = string.Format(@"{0}/p:{1}?rid={2}", serverUri, serverProjectName, createdFBitemIds);

                        // The alternation tries "https" before "http", so an https URL is not left
                        // with a stray "s".
                        Regex regex = new Regex(@"(https)|(http)");
                        UriBuilder linkBuilder = new UriBuilder(url);
                        if (linkBuilder.Scheme == Uri.UriSchemeHttps)
                        {
                            url = regex.Replace(url, "mfbclients");
                        }
                        else
                        {
                            url = regex.Replace(url, "mfbclient");
                        }

                        string emailContent = param.EmailContent;
                        Regex reg = new Regex(@"(\[feedbacklink])", RegexOptions.Multiline);
                        Utility.Log(torneTo.Web.Common.LogLevel.Debug, string.Format("createdFbitemIds: {0}", createdFBitemIds));
                        Utility.Log(torneTo.Web.Common.LogLevel.Debug, string.Format("Original Message: {0}", emailContent));
                        // Every "[feedbacklink]" placeholder in the email body is replaced with
                        // the rewritten link. A body without the placeholder is sent unchanged.
                        if (emailContent.Contains("[feedbacklink]"))
                        {
                            Utility.Log(torneTo.Web.Common.LogLevel.Debug, string.Format("FeedbackUrl: {0}", url));
                            emailContent = reg.Replace(emailContent, url);
                        }

                        // The body is parsed as HTML so that the inner HTML of the first div with
                        // id "emailcontent" under a top-level div can be copied. If no such node
                        // exists, an empty string is written instead.
                        HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
                        doc.LoadHtml(emailContent);
                        var node = doc.DocumentNode.SelectNodes("div/div[@id='emailcontent']");
                        string applicationLaunchInstructions = string.Empty;
                        if (node != null)
                        {
                            applicationLaunchInstructions = node.Select(p => p.InnerHtml).FirstOrDefault();
                        }

                        // updating application launch instructions in all the feedback request items created on TFS
                        foreach (string workItemId in createdFBitemIds.Split(','))
                        {
                            // Each created request is reloaded by id and its
                            // ApplicationLaunchInstructions property is set and saved. Items or
                            // properties that are not found are skipped.
                            IServerElement workItemNew = ((IServerElement)(persistenceServer.ServerElements[workItemId])); ;
                            if (workItemNew != null)
                            {
                                IServerElementProperty property = workItemNew.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"];
                                if (property != null)
                                {
                                    property.Value = applicationLaunchInstructions;
                                    workItemNew.Save(true);
                                }
                            }
                        }

                        // The CC list always has exactly one entry, built from the CCEmailId
                        // parameter.
                        List<UserInfo> emailOfUsersToBeCCd = new List<UserInfo>();
                        UserInfo item = new UserInfo();
                        item.EmailId = param.CCEmailId;
                        emailOfUsersToBeCCd.Add(item);

                        // Recipients are the stakeholder ids from the parameters. The body sent is
                        // the one with the placeholder replaced.
                        CommonUtility.SendEmail(smtpSection, param.StakeholderEmailIds, emailContent, param.EmailSubject, emailOfUsersToBeCCd, null);
                    }
                }
            }
            catch (SmtpException ex)
            {
                // SMTP failures are logged and reported with their own status code and a fixed
                // message. This catch must stay before the general Exception catch to keep that
                // distinction.
                Utility.Log(torneTo.Web.Common.LogLevel.Error, ex);
                throw new System.ServiceModel.Web.WebFaultException<ExceptionDetails>(new ExceptionDetails
                {
                    Status = (int)WAStatusCode.SmtpException,
                    Details = "Failed to send Email(s)"
                }, System.Net.HttpStatusCode.InternalServerError);
            }
            catch (Exception ex)
            {
                // Any other failure is logged and reported with a fixed configuration message; the
                // exception's own text does not reach the caller.
                Utility.Log(torneTo.Web.Common.LogLevel.Error, ex);
                throw new System.ServiceModel.Web.WebFaultException<ExceptionDetails>(new ExceptionDetails
                {
                    Status = (int)WAStatusCode.EmailSendFailedException,
                    Details = "Either there is no user in Application Group or Feedback feature is not properly configure on TFS."
                }, System.Net.HttpStatusCode.InternalServerError);
            }

            Utility.Log(torneTo.Web.Common.LogLevel.Debug, "FeedbackRepository.RequestFeedback::End");
            return returnList;
        }

        /// <summary>
        /// Fetches Feedback Response
        /// </summary>
        /// <param name="persistenceServer">Peristence server</param>
        /// <param name="wid">requested work item ids</param>
        /// <returns>Response collections</returns>
        public static FeedbackResponseCollection GetFeedbackResponse(IPersistenceServer persistenceServer, string wid)
        {
            Utility.Log(torneTo.Web.Common.LogLevel.Debug, "FeedbackRepository.GetFeedbackResponse::Start");
            FeedbackResponseCollection response = new FeedbackResponseCollection();

            try
            {
                // A missing server, a non source-control persistence or an empty id gives an empty
                // collection without an error.
                if (persistenceServer == null || !persistenceServer.Persistence.IsSourceControl || string.IsNullOrEmpty(wid))
                {
                    Utility.Log(torneTo.Web.Common.LogLevel.Debug, "Persistance Server is Null.");
                    Utility.Log(torneTo.Web.Common.LogLevel.Debug, "FeedbackRepository.GetFeedbackResponse::End");
                    return response;
                }

                List<IServerElement> sentRequestsFeedbacks = new List<IServerElement>();

                // Gets feedback request and iterates on every link to fetch feedback response
                IServerElement workItem = persistenceServer.ServerElements[wid] as IServerElement;
                // A missing page work item throws here. The catch below turns it into a 500 fault
                // carrying this message.
                if (workItem == null)
                {
                    Utility.Log(torneTo.Web.Common.LogLevel.Error, string.Format("{0} workitem(s) not found.", wid));
                    throw new CustomWebServiceException(WAStatusCode.ExceptionOccured, string.Format("{0} workitem(s) not found.", wid));
                }

                IServerElement requestWorkItem = null;

                // The page item is synced again before each link is read. Links.Count is re-read
                // on every pass, so the loop follows the synced link count.
                for (int i = 0; i < workItem.Links.Count; i++)
                {
                    workItem.SyncToLatest();

                    // Get Feedbackrequest type associated ith PageWorkItem
                    IServerElementRelatedLink link = workItem.Links[i] as IServerElementRelatedLink;
                    if (link != null)
                    {

                        // Only related links are followed, and the target must be of type
                        // "Feedback Request"; other link types are ignored.
                        requestWorkItem = persistenceServer.ServerElements[link.RelatedWorkItemId.ToString()] as IServerElement;

                        if (requestWorkItem != null && requestWorkItem.Type == "Feedback Request")
                        {
                            // If Type of feedback request is of Review Management type then skip rest of the process here
                            if (requestWorkItem.Properties["Microsoft.VSTS.Feedback.ApplicationType"].Value as string == CONST_REVIEW_MNGT_REQ_APP_TYPE_VALUE)
                            {
                                // Requests with the review-management application type are skipped
                                // before any of their links are read.
                                continue;
                            }

                            // For each feedback request iterate to find feedback response
                            requestWorkItem.SyncToLatest();

                            // A request with no links only logs that no response exists; it adds
                            // nothing to the result.
                            if (requestWorkItem.Links.Count == 0)
                            {
                                Utility.Log(torneTo.Web.Common.LogLevel.Debug, string.Format("{0} does not exist for {1}", "Feedback Response", requestWorkItem.Id));
                            }
                            else
                            {
                                for (int j = 0; j < requestWorkItem.Links.Count; j++)
                                {
                                    IServerElementRelatedLink linkReqWk = requestWorkItem.Links[j] as IServerElementRelatedLink;

                                    // Links that are not related links are logged and skipped, and
                                    // scanning continues with the next link of the same request.
                                    if (linkReqWk == null)
                                    {
                                        Utility.Log(torneTo.Web.Common.LogLevel.Debug, string.Format("{0} does not exist for {1}", "Feedback Response", requestWorkItem.Id));
                                        continue;
                                    }

                                    IServerElement feedbackResponseWorkItem = persistenceServer.ServerElements[linkReqWk.RelatedWorkItemId.ToString()] as IServerElement;
                                    // Only linked items of type "Feedback Response" become
                                    // records; anything else is logged.
                                    if (feedbackResponseWorkItem != null && feedbackResponseWorkItem.Type == "Feedback Response")
                                    {
                                        // Iterating over feedback request and fetching feedbackrequest repsonse gives stale data i.e.
                                        // to fix that issue - we fetch server element again and get the latest copy of feedback response 
                                        feedbackResponseWorkItem.SyncToLatest();
                                        FeedbackResponse record = new FeedbackResponse();
                                        // Each field's Value is converted with Convert.ToString, so
                                        // a null value in any of them gives an empty string.
                                        record.AssignedTo = Convert.ToString(feedbackResponseWorkItem.Properties["System.AssignedTo"].Value);
                                        record.CreatedBy = Convert.ToString(feedbackResponseWorkItem.Properties["System.CreatedBy"].Value);
                                        record.Ratings = Convert.ToString(feedbackResponseWorkItem.Properties["Microsoft.VSTS.Common.Rating"].Value);
                                        // The title and id come from the parent request, so each
                                        // response record shows the request it answers.
                                        record.RequestTitle = requestWorkItem.Title;
                                        record.RequestId = requestWorkItem.Id.ToString();
                                        record.StakeholderComments = Convert.ToString(feedbackResponseWorkItem.Properties["System.Description"].Value);
                                        record.State = Convert.ToString(feedbackResponseWorkItem.Properties["System.State"].Value);
                                        record.ResponseId = feedbackResponseWorkItem.Id.ToString();
                                        // A null creation date becomes an empty string. In that
                                        // case CreateDate is set to empty; otherwise the value is
                                        // parsed into CreatedDateTime.
                                        object creationDate = feedbackResponseWorkItem.Properties["System.CreatedDate"].Value ?? string.Empty;

                                        if (string.IsNullOrEmpty(creationDate.ToString()))
                                        {
                                            record.CreateDate = string.Empty;
                                        }
                                        else
                                        {
                                            record.CreatedDateTime = Convert.ToDateTime(creationDate);
                                        }

                                        response.Add(record);
                                        sentRequestsFeedbacks.Add(feedbackResponseWorkItem);
                                    }
                                    else
                                    {
                                        Utility.Log(torneTo.Web.Common.LogLevel.Debug, string.Format("{0} does not exist for {1}", "Feedback Response", requestWorkItem.Id));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Linked items that are missing or not feedback requests are only
                            // logged under the page work item id.
                            Utility.Log(torneTo.Web.Common.LogLevel.Debug, string.Format("{0} does not exist for {1}", "Feedback Request", wid));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure here, including the not-found exception thrown above, is logged
                // and rethrown as a 500 fault with the original message.
                Utility.Log(torneTo.Web.Common.LogLevel.Error, ex);
                throw new System.ServiceModel.Web.WebFaultException<ExceptionDetails>(new ExceptionDetails
                {
                    Status = (int)WAStatusCode.ExceptionOccured,
                    Details = ex.Message
                }, System.Net.HttpStatusCode.InternalServerError);
            }

            Utility.Log(torneTo.Web.Common.LogLevel.Debug, "FeedbackRepository.GetFeedbackResponse::End");
            return response;
        }

        /// <summary>
        /// Prepare comma separated list of email ids
        /// </summary>
        /// <param name="param">list containing email ids</param>
        /// <returns>comma separated list of email ids</returns>
        private static string GetCommaSeparatedEmailList(List<string> param)
        {
            string emails = string.Empty;
            // Commas go between entries only. For example, ["a","b","c"] gives "a,b,c", and an
            // empty list gives an empty string.
            for (int i = 0; i < param.Count; i++)
            {
                emails += param[i];
                if ((param.Count - 1) != i)
                {
                    emails += ",";
                }
            }

            return emails;
        }

        /// <summary>
        /// Gets tfs user profile image
        /// </summary>
        /// <param name="persistenceServer">persistence server instance</param>
        /// <param name="userAccountName">user account name</param>
        /// <returns>tfs user profile image object instance</returns>
        public static UserProfileImageInfo GetTfsUserProfileImage(IPersistenceServer persistenceServer, string userAccountName)
        {
            // Delegates straight to the persistence server with no checks or exception wrapping.
            return persistenceServer.GetTfsUserProfileImage(userAccountName);
        }
    }
}
