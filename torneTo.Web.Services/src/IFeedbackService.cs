/*
 * Declares the WCF REST contract for feedback: listing users, sending a feedback request, reading
 * responses by id and fetching a user's profile image. Each operation's Name fixes its contract
 * name apart from the method name.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web.Http;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Persistence;

namespace torneTo.Web.Services
{
    [ServiceContract]
    public interface IFeedbackService
    {
        /// <summary>
        /// The return type is a plain string, so the JSON response wraps it as one quoted JSON
        /// string.
        /// </summary>
        [OperationContract(Name = "GetUsers")]
        [WebInvoke(UriTemplate = "/feedback/users", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        string GetUsers();

        /// <summary>
        /// The request parameter is read from the POST body; no ResponseFormat is set, so the
        /// endpoint's default format applies.
        /// </summary>
        [OperationContract(Name = "RequestFeedback")]
        [WebInvoke(UriTemplate = "/feedback/request", Method = "POST")]
        List<string> RequestFeedback([FromBody]FeedbackRequestParam fbRequestParam);

        [OperationContract(Name = "GetFeedbackResponse")]
        [WebInvoke(UriTemplate = "/feedback/{id}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        FeedbackResponseCollection GetFeedbackResponse(string id);

        /// <summary>
        /// The account name comes from the query string, not the path.
        /// </summary>
        [OperationContract(Name = "GetTfsUserProfileImage")]
        [WebInvoke(UriTemplate = "/feedback/users/profileimage?userAccountName={userAccountName}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        UserProfileImageInfo GetTfsUserProfileImage(string userAccountName);
    }
}
