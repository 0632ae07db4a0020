/*
 * Serves the feedback operations: listing valid TFS users, sending a feedback request, reading
 * feedback responses and fetching a user's profile image. Each operation logs its start, gets the
 * persistence server for the current session, hands the work to BAL.FeedbackRepository and then
 * logs its end. The first three also log request info and elapsed time. When no persistence server
 * is found, they log that and return an empty or null result without calling the repository.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using System.Net;

using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Persistence;

namespace torneTo.Web.Services
{
    [ErrorBehaviorAttribute(EnforceFaultContract = false, ErrorHandlerType = typeof(ErrorHandler))]
    public class FeedbackService : IFeedbackService
    {
        /// <summary>
        /// Method to get tfs valid users list
        /// </summary>
        public string GetUsers()
        {
            DebugLogger.LogStart(this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            // Elapsed time is measured in ticks (100 ns units), but only the seconds component of
            // the interval is logged, so 2.5 s (25,000,000 ticks) logs as 2.
            long startAt = DateTime.Now.Ticks;

            // Starts empty, so a missing persistence server returns a serialized empty dictionary
            // rather than null.
            var tfsUsers = new Dictionary<string, Dictionary<string, string>>();
            BALCommon.LogRequestInfo();

            IPersistenceServer persistenceServer = BALCommon.GetSessionPersistenceServer();

            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                tfsUsers = BAL.FeedbackRepository.GetTFSProjectValidUsers(persistenceServer);
            }

            startAt = DateTime.Now.Ticks - startAt;
            DebugLogger.LogInfo("Time taken to get users is: " + new DateTime(startAt).Second.ToString() + "secs.");

            DebugLogger.LogEnd(this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            // The nested user dictionary goes back to the caller as a serialized string, not as an
            // object.
            return CommonUtility.Serialize(tfsUsers);
        }

        /// <summary>
        /// Method to request a feedback.
        /// </summary>
        public List<string> RequestFeedback(FeedbackRequestParam fbRequestParam)
        {
            DebugLogger.LogStart(this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            long startAt = DateTime.Now.Ticks;
            // Stays an empty list when no persistence server is available.
            List<string> response = new List<string>();

            // Get token
            string sessionId = HttpContext.Current.Request.Headers["tokenkey"];

            BALCommon.LogRequestInfo();

            IPersistenceServer persistenceServer = BALCommon.GetSessionPersistenceServer();

            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                // The token read from the tokenkey request header is passed to the repository
                // along with the shared SMTP settings.
                response = BAL.FeedbackRepository.RequestFeedback(persistenceServer, fbRequestParam, BALCommon.SMTPServerSettings, sessionId);
            }

            startAt = DateTime.Now.Ticks - startAt;
            DebugLogger.LogInfo("Time taken to send feedback is: " + new DateTime(startAt).Second.ToString() + "secs.");

            DebugLogger.LogEnd(this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            return response;
        }

        /// <summary>
        /// Method to get feedback response(s).
        /// </summary>
        public FeedbackResponseCollection GetFeedbackResponse(string id)
        {
            DebugLogger.LogStart(this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            long startAt = DateTime.Now.Ticks;
            // Callers get null when no persistence server is available.
            FeedbackResponseCollection response = null;

            BALCommon.LogRequestInfo();

            IPersistenceServer persistenceServer = BALCommon.GetSessionPersistenceServer();

            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                response = BAL.FeedbackRepository.GetFeedbackResponse(persistenceServer, id);
            }

            startAt = DateTime.Now.Ticks - startAt;
            DebugLogger.LogInfo("Time taken to get feedback is: " + new DateTime(startAt).Second.ToString() + "secs.");

            DebugLogger.LogEnd(this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            return response;
        }

        /// <summary>
        /// Method to get profile image of user.
        /// </summary>
        /// <param name="userAccountName">account name of the user.</param>
        public UserProfileImageInfo GetTfsUserProfileImage(string userAccountName)
        {
            DebugLogger.LogStart(this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            string accountName = WebUtility.UrlDecode(userAccountName);
            IPersistenceServer persistenceServer = BALCommon.GetSessionPersistenceServer();
            // Unlike the other operations, the end is logged before the repository call, and the
            // persistence server is passed on without a null check.
            DebugLogger.LogEnd(this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            return BAL.FeedbackRepository.GetTfsUserProfileImage(persistenceServer, accountName);
        }
    }
}
