/*
 * Serves the project-level calls: work item queries and revisions, discussions, links,
 * attachments, smart report exports, and work item creation and batch edits. Most operations first
 * resolve the persistence server for the call through BALCommon.GetPersistenceServer, almost
 * always with all-null arguments. They then delegate to a ProjectRepository, a repository picked
 * by file type, or the server's ServerElements, and map the result into transfer objects. Failures
 * take two styles: many read calls log the exception and return an empty, default or null result,
 * while create, link, attachment and rollback calls raise WebFaultException<ExceptionDetails> or
 * CustomWebServiceException carrying a WAStatusCode. State that outlives one call sits in the
 * token manager's sessions, the work item cache behind BaselineService, the job result cache
 * written by GenerateSmartReportJob, and a lock on the ProjectService type that serializes
 * publishing and test case creation.
 */
namespace torneTo.Web.Services
{
    #region Reference
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.ServiceModel.Web;
    using System.Web;
    using System.Web.Http;
    using System.Threading.Tasks;
    using System.Diagnostics;

    using Newtonsoft.Json;
    using BAL;
    using DotNetOpenAuth.OAuth.ChannelElements;
    using torneTo.BAL.Repositories;
    using torneTo.Web.Common;
    using torneTo.Web.Common.Entities.RevisionLink;
    using torneTo.Web.Persistence;
    using torneTo.Web.Services.OAuth;
    #endregion

    /// <summary>
    /// End point to serve all public calls relating to Projects.
    /// </summary>
    [ErrorBehavior(EnforceFaultContract = false, ErrorHandlerType = typeof(ErrorHandler))]
    public class ProjectService : IProjectService
    {
        #region Constants

        /// <summary>
        /// Constant query string for getting the work item based on title 
        /// (temporarily as for now, 
        /// as we cannot directly get the backlog work item type via the work item type methods.).
        /// </summary>
        private const string CONST_WORK_ITEM_QUERY_BY_TITLE = "SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State] FROM WorkItems WHERE [System.TeamProject] = @project " + " AND " + " [System.WorkItemType] <> '' " + " AND " + " [System.Title] CONTAINS " + " '@title' " + " ORDER BY [System.Id] ";
        
        /// <summary>
        /// Constant query string for getting the work item based on the create date
        /// (temporarily as for now,
        /// as we cannot directly get the backlog work item type via the work item type methods.).
        /// </summary>
        private const string CONST_WORK_ITEM_QUERY_BY_CREATEDATE = "SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State] FROM WorkItems WHERE [System.TeamProject] = @project " + " AND " + " [System.WorkItemType] <> '' " + " AND " + " [System.CreatedDate] = '@createdate' " + "ORDER BY [System.Id] ";
        
        /// <summary>
        /// Constant query string for getting the work item collection based on the list of workItem Ids used 
        /// for de-referencing the attachments embedded in the workitem in a TFS server (TFS 11 and above).
        /// </summary>
        private const string CONST_GET_WORKITEMINFO_COLLECTION_QRYSTR = "SELECT [System.Id], " +
                                                                        "[System.WorkItemType], " + 
                                                                        "[System.Title], " + 
                                                                        "[System.State], " + 
                                                                        "[System.AreaPath], " + 
                                                                        "[System.IterationPath], " +
                                                                        "[System.Tags] " +
                                                                        "FROM WorkItems " +
                                                                        "WHERE [System.Id] in (@wIDs)";
        #endregion

        #region Public methods

        #region WorkItem Query

        /// <summary>
        /// Returns work item query process details collection.
        /// </summary>
        /// <returns>ProjectBasedDataInfo</returns>
        public ProjectBasedDataInfo GetWIQueryBasedDataInfo()
        {
            // Start and end entries carry the class and method names, and both return paths below
            // also write the end entry, so each call shows as a matched pair in the log.
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetWIQueryBasedDataInfo));

            // The token key is read raw from the header, without the URL decoding that
            // GetSecondaryProjectDataInfo applies, and is null when the header is absent. It is
            // only handed on to FetchWIQueryBasedDataInfo.
            var tokenKey = HttpContext.Current.Request.Headers["tokenkey"];

            // The result object exists before the try block, so this same instance comes back on
            // every path: with no server, after a successful fetch, or after a caught exception.
            // In the last case it holds whatever the fetch had set before failing.
            var projectDataInfo = new ProjectBasedDataInfo();

            try
            {
                //// Log request ingo 
                BALCommon.LogRequestInfo();

                // All three arguments are null here, as in most methods of this class.
                // GenerateSmartReportJob is the one caller in this file that passes a token key as
                // the third argument.
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

                // A missing persistence server returns an empty object rather than an error.
                if (persistenceServer == null)
                {
                    // A missing server is logged at information level, not as an error, and the
                    // client sees no fault.
                    DebugLogger.LogInfo("Persistance Server is Null.");

                    DebugLogger.LogEnd(nameof(ProjectService), nameof(GetWIQueryBasedDataInfo));

                    return projectDataInfo;
                }

                // The effect of this call lands on projectDataInfo itself. No return value is
                // taken from it, which is why the instance created before the try is the one sent
                // back.
                projectDataInfo.FetchWIQueryBasedDataInfo(tokenKey, persistenceServer);

            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, so the client gets a normal response
                // carrying the object rather than a fault.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetWIQueryBasedDataInfo));

            return projectDataInfo;
        }

        #endregion WorkItem Query

        #region Secondary project

        /// <summary>
        /// Returns the project info of a secondary project.
        /// </summary>
        /// <param name="projectGuid">Project guid</param>
        /// <returns>ProjectInfo</returns>
        public ProjectInfo GetSecondaryProjectDataInfo(string projectGuid)
        {
            // This method checks authorization and reads the session itself, through OAuthClient
            // and Global.TokenManager, instead of calling BALCommon.GetPersistenceServer like the
            // rest of the class.
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetSecondaryProjectDataInfo));

            // All three headers are URL-decoded before use. HttpUtility.UrlDecode returns null for
            // a null input, so a missing header stays null. For example, a header value of a%20b
            // becomes "a b".
            var serverUri = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["SetServerUri"]);
            var tokenKey = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["tokenkey"]);
            var oauthToken = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["oauthtoken"]);

            // This empty ProjectInfo is the result whenever every check passes but no usable
            // server is found.
            var projectInfo = new ProjectInfo();
            // message is declared without a value. Each throwing branch assigns it just before it
            // is logged or thrown.
            string message;

            // The checks run in a fixed order: token authorization, then session existence, then a
            // user on the session. The first two failures throw, with UnauthorizedAccess and
            // SessionDoesNotExist respectively.
            if (OAuthClient.IsAuthorize(tokenKey))
            {
                // The session taken from Global.TokenManager is the object whose user token and
                // Server are changed below, so those changes are made on what the token manager
                // returned, not on a copy made here.
                var tokenManager = Global.TokenManager;

                if (tokenManager.IsSessionExists(tokenKey))
                {
                    var session = tokenManager.GetSession(tokenKey);

                    if (session.User != null)
                    {
                        DebugLogger.LogInfo(string.Format("Session.User.Name:{0}", session.User.Login));

                        // The session's token is replaced only when both the header token and the
                        // stored token are present and differ. An empty header never clears the
                        // stored one.
                        if (!string.IsNullOrEmpty(oauthToken) && !string.IsNullOrEmpty(session.User.OAuthAccessToken) && session.User.OAuthAccessToken != oauthToken)
                        {
                            // A session whose stored token is empty is not filled from the header
                            // either. Only an existing, different token is replaced: for example,
                            // stored "A" with header "B" becomes "B".
                            session.User.OAuthAccessToken = oauthToken;
                        }

                        // The local server variable is what GetSecondaryProjectInfo is called on,
                        // whether it came from the session or from CreateServer below.
                        var server = session.Server;

                        if (server == null)
                        {
                            // A missing server is created on demand and stored in the session, so
                            // later calls reuse it.
                            var result = BALCommon.CreateServer(session.ServerUrl, session.User, false);

                            // Any status other than Success, including a warning, counts as a
                            // failure to create the server.
                            if (result.OperationStatus != OperationStatusTypes.Success)
                            {
                                // Without an exception object, a custom exception is thrown with
                                // any result message appended. Otherwise the original exception is
                                // rethrown.
                                if (result.ExceptionObject == null)
                                {
                                    message = "Failed to Create Persistance Server";
                                    if (!string.IsNullOrEmpty(result.Message))
                                    {
                                        // The result message is appended directly after the fixed
                                        // text, with nothing between them. For example, the fixed
                                        // text plus "timeout" gives "Failed to Create Persistance
                                        // Servertimeout".
                                        message += result.Message;
                                    }

                                    // The thrown exception carries OperationCompletedWithError and
                                    // leaves without the end log entry.
                                    throw new CustomWebServiceException(WAStatusCode.OperationCompletedWithError, message);
                                }

                                // When an exception object is present, that same object is thrown
                                // as is, so its own type and message reach the caller instead of a
                                // CustomWebServiceException.
                                throw result.ExceptionObject;
                            }

                            // The tag is cast with as, so a successful result whose tag is not an
                            // IServer gives null. That null is stored in the session, the fetch
                            // below is skipped, and the empty ProjectInfo is returned.
                            server = result.Tag as IServer;
                            session.Server = server;
                        }

                        // When the session has no user, the empty ProjectInfo created above is
                        // returned.
                        if (server != null)
                        {
                            // The decoded SetServerUri and oauthtoken header values go along with
                            // projectGuid, which is forwarded without any check here.
                            projectInfo = server.GetSecondaryProjectInfo(projectGuid, serverUri, oauthToken);
                        }
                    }
                }
                else
                {
                    message = "Session with the given TokenKey does not exist";
                    DebugLogger.LogInfo(message);
                    throw new CustomWebServiceException(WAStatusCode.SessionDoesNotExist, message);
                }
            }
            else
            {
                message = "Access TokenKey is  not authroized";
                DebugLogger.LogInfo(message);
                throw new CustomWebServiceException(WAStatusCode.UnauthorizedAccess, message);
            }

            // Only paths that return normally reach this end log entry. Every throw above leaves
            // without it.
            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetSecondaryProjectDataInfo));

            return projectInfo;
        }

        #endregion Secondary project

        #region GetDiscussions

        /// <summary>
        /// Returns work item discussions.
        /// </summary>
        /// <param name="workItemId">WorkItem Id</param>
        /// <param name="getDiscussionFromWorkItem">Get discussions from new format = from work item or old format = mongo</param>
        /// <param name="fileType">file Type Name</param>
        /// <returns>DiscussionModelCollection</returns>
        public DiscussionModelCollection GetDiscussions(string workItemId, bool getDiscussionFromWorkItem, FileType fileType)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetDiscussions));

            // DateTime.Ticks counts 100-nanosecond units, so a call of 2.5 seconds gives
            // 25,000,000 ticks between this stamp and the one taken after the work.
            long ticks = DateTime.Now.Ticks;
            // Starts as null. It stays null when the status is neither Success nor Failed, when
            // the repository call throws, or when a successful tag is not a
            // DiscussionModelCollection.
            DiscussionModelCollection discussionCollection = null;

            try
            {
                //// Log request ingo 
                BALCommon.LogRequestInfo();

                // The token key is read raw, without URL decoding, and is used only for the
                // repository lookup.
                string tokenKey = HttpContext.Current.Request.Headers["tokenkey"];

                // The server is not null-checked here. It goes straight to the repository lookup,
                // and any exception raised from this point on is caught below, leaving the result
                // null.
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

                // The repository comes from BalCommonUtility, given the file type, the token key
                // and the server. This method relies only on its GetDiscussions call.
                var discussionableRepository = BalCommonUtility.GetDiscussionableRepository(fileType, tokenKey, persistenceServer);

                // The bool chooses between discussions stored on the work item and discussions
                // kept in the separate store.
                var result = discussionableRepository.GetDiscussions(workItemId, getDiscussionFromWorkItem);

                if (result.OperationStatus.Equals(OperationStatusTypes.Success))
                {
                    // The tag is cast with as, so a Success whose tag is some other type still
                    // leaves the result null.
                    discussionCollection = result.Tag as DiscussionModelCollection;
                }

                // An Error result returns an empty collection. Any other non-Success status
                // returns null.
                if (result.OperationStatus.Equals(OperationStatusTypes.Failed))
                {
                    // A Failed status gives an empty collection, so in that case the client
                    // receives an empty list instead of null.
                    discussionCollection = new DiscussionModelCollection();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged. The method still computes the elapsed time and
                // returns the null result.
                DebugLogger.LogError(ex);
            }

            ticks = DateTime.Now.Ticks - ticks;

            // new DateTime(ticks).Second keeps only the seconds part of the elapsed time. For
            // example, 75 seconds logs as 15.
            DebugLogger.LogInfo("Time taken to get discussions is: " + new DateTime(ticks).Second + "secs.");

            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetDiscussions));

            return discussionCollection;
        }

        #endregion GetDiscussions

        #region work items updates

        /// <summary>
        /// Returns the update history of one work item straight from
        /// persistenceServer.ServerElements.GetUpdates, with fetchedLatest passed through
        /// unchanged. Any exception is logged, and the empty collection created at the start is
        /// returned.
        /// </summary>
        public UpdateInfoCollection GetUpdates(int workItemId, bool fetchedLatest=false)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetUpdates));

            long ticks = DateTime.Now.Ticks;
            var updateInfoCollection= new UpdateInfoCollection();

            try
            {
                //// Log request ingo 
                BALCommon.LogRequestInfo();

                var tokenKey = HttpContext.Current.Request.Headers["tokenkey"];

                // The server is not null-checked. If it is null, reading ServerElements throws a
                // NullReferenceException, the catch below logs it, and the empty collection from
                // the start is returned.
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                // The collection from the server replaces the initial empty one as is, so if
                // GetUpdates returns null, null reaches the client.
                updateInfoCollection = persistenceServer.ServerElements.GetUpdates(workItemId, fetchedLatest);

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            ticks = DateTime.Now.Ticks - ticks;

            DebugLogger.LogInfo("Time taken to get discussions is: " + new DateTime(ticks).Second + "secs.");

            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetUpdates));

            return updateInfoCollection;
        }
        #endregion GetWorkItemUpdates

        /// <summary>
        /// Returns work item discussion.
        /// </summary>
        /// <param name="workItemId">WorkItem Id.</param>
        /// <param name="fileType">file Type Name.</param>
        /// <param name="addDiscussionInWorkItem">Add discussions from new format = from work item or old format = mongo.</param>
        /// <param name="workItemComment">The work Item Comment.</param>
        /// <returns>DiscussionModel</returns>
        #region Add discussion in work item

        public DiscussionModel AddDiscussions(string workItemId, FileType fileType, bool addDiscussionInWorkItem, bool addDiscussionInWiAndMongo, string workItemComment)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(AddDiscussions));

            long ticks = DateTime.Now.Ticks;

            // The server is resolved outside the try block, so an exception from
            // GetPersistenceServer reaches the caller here. The same failure in GetDiscussions
            // would be logged and swallowed.
            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

            // Stays null when the status is neither Success nor Failed, when a Success tag is not
            // a DiscussionModel, or when an exception is caught.
            DiscussionModel discussion = null;

            try
            {
                //// Log request ingo 
                BALCommon.LogRequestInfo();

                var tokenKey = HttpContext.Current.Request.Headers["tokenkey"];

                // The repository is obtained the same way as in GetDiscussions, from the file
                // type, the raw token key and the server.
                var discussionableRepository = BalCommonUtility.GetDiscussionableRepository(fileType, tokenKey, persistenceServer);

                // Both storage flags and the comment text are forwarded unchanged. This method
                // does not check that the flags agree or that the comment is non-empty.
                var result = discussionableRepository.AddDiscussions(workItemId, addDiscussionInWorkItem, addDiscussionInWiAndMongo, workItemComment);

                if (result.OperationStatus.Equals(OperationStatusTypes.Success))
                {
                    discussion = result.Tag as DiscussionModel;
                    // A Success whose tag is not a DiscussionModel leaves discussion null and
                    // skips the encoding. WebUtility.UrlEncode turns spaces into "+" and reserved
                    // characters into percent escapes; for example, "a b&c" becomes "a+b%26c".
                    if (discussion != null)
                    {
                        // Content is URL-encoded before it is returned, so the client must decode
                        // it.
                        discussion.Content = WebUtility.UrlEncode(discussion.Content);
                    }
                }

                // An Error result returns a model with Exists set to false, so the client can tell
                // a failure from a missing result, which is null.
                if (result.OperationStatus.Equals(OperationStatusTypes.Failed))
                {
                    //// Error occured 
                    discussion = new DiscussionModel();
                    // Exists is the only field set on this placeholder. Every other field keeps
                    // its default value.
                    discussion.Exists = false;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            ticks = DateTime.Now.Ticks - ticks;

            DebugLogger.LogInfo("Time taken to add discussion is: " + new DateTime(ticks).Second + "secs.");

            DebugLogger.LogEnd(nameof(ProjectService), nameof(AddDiscussions));

            return discussion;
        }
        #endregion add discussion
        
        /// <summary>
        /// return  work fields info list
        /// </summary>
        /// <returns>List of WorkItemFieldsInfo</returns>
        public List<WorkItemFieldsInfo> GetWorkItemFields()
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetWorkItemFields));

            var ticks = DateTime.Now.Ticks;

            // This empty list is what the client gets when no server is found.
            List<WorkItemFieldsInfo> workItemFiels = new List<WorkItemFieldsInfo>();

            // The token key is read raw from the header and passed to the server call below.
            string tokenKey = HttpContext.Current.Request.Headers["tokenkey"];

            //// Log request ingo 
            BALCommon.LogRequestInfo();

            // No try block guards this method, so an exception from server resolution or from the
            // field lookup reaches the caller, and the timing and end log lines are skipped.
            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                // The list from the server replaces the empty one as is. Whatever
                // GetWorkitemFields returns, including null, is sent back.
                workItemFiels = persistenceServer.GetWorkitemFields(tokenKey);
            }

            ticks = DateTime.Now.Ticks - ticks;

            // Minute and Second are separate parts of the elapsed time, so a span over an hour
            // loses the hours. For example, 3,725 seconds logs as 2 minutes and 5 seconds.
            DebugLogger.LogInfo(string.Concat("Time take to get work item fields is ", new DateTime(ticks).Minute.ToString(CultureInfo.CurrentCulture), "mint and", new DateTime(ticks).Second, "secs."));

            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetWorkItemFields));

            return workItemFiels;
        }

        /// <summary>
        /// Answers whether the description field of the given work item is read-only, through
        /// ProjectRepository.IsWorkItemDescriptionReadOnly. No try block catches errors here.
        /// </summary>
        public bool IsWorkItemDescriptionFieldReadOnly(string workItemId, string type)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(IsWorkItemDescriptionFieldReadOnly));

            var ticks = DateTime.Now.Ticks;
            // false is also the answer when there is no server, so the returned value alone does
            // not tell a missing server apart from an editable field.
            var result = false;

            //// Log request ingo 
            BALCommon.LogRequestInfo();

            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null." + "orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                var projectRepository = new ProjectRepository(persistenceServer);
                result = projectRepository.IsWorkItemDescriptionReadOnly(workItemId);
            }

            ticks = DateTime.Now.Ticks - ticks;

            DebugLogger.LogInfo("Time taken to check in file is: " + new DateTime(ticks).Second + "secs.");

            DebugLogger.LogEnd(nameof(ProjectService), nameof(IsWorkItemDescriptionFieldReadOnly));

            return result;
        }


        /// <summary>
        /// return  work item fields with work item types
        /// </summary>
        /// <returns>Work item fields with work item types</returns>
        public string GetWorkItemFieldsWithWorkItemTypes(bool getMultiValueControlBindingInfo = false)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetWorkItemFieldsWithWorkItemTypes));

            var ticks = DateTime.Now.Ticks;
            // Starts as an empty string, which is what comes back when no server is found.
            var workItemFiels = string.Empty;

            var tokenKey = HttpContext.Current.Request.Headers["tokenkey"];

            //// Log request ingo 
            BALCommon.LogRequestInfo();

            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                // The result is a string produced by the server object and returned as is.
                // getMultiValueControlBindingInfo is forwarded unchanged and defaults to false.
                workItemFiels = persistenceServer.GetWorkitemFieldsWithWorkItemType(tokenKey, getMultiValueControlBindingInfo);
            }

            ticks = DateTime.Now.Ticks - ticks;

            DebugLogger.LogInfo(string.Concat("Time take to get work item fields with work item types is ", new DateTime(ticks).Minute.ToString(CultureInfo.CurrentCulture), "mint and", new DateTime(ticks).Second, "secs."));
         
            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetWorkItemFieldsWithWorkItemTypes));
            return workItemFiels;
        }

        /// <summary>
        /// return  server element states
        /// </summary>
        /// <returns>ServerElementStatesCollection</returns>
        public ServerElementStatesCollection GetServerElementStates(bool getAllProjectWiTypeAndStates, bool forceToRefresh)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetServerElementStates));

            var ticks = DateTime.Now.Ticks;
            // This empty collection is returned when no server is found.
            var serverElementStates = new ServerElementStatesCollection();

            string tokenKey = HttpContext.Current.Request.Headers["tokenkey"];

            //// Log request ingo 
            BALCommon.LogRequestInfo();

            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                // The server call takes forceToRefresh before getAllProjectWiTypeAndStates, the
                // reverse of this method's parameter order, so the two bools must not be swapped
                // when this call is edited.
                serverElementStates = persistenceServer.GetServerElementStates(tokenKey, forceToRefresh, getAllProjectWiTypeAndStates);
            }

            ticks = DateTime.Now.Ticks - ticks;

            DebugLogger.LogInfo(string.Concat("Time take to get work item fields is ", new DateTime(ticks).Minute.ToString(CultureInfo.CurrentCulture), "mins and", new DateTime(ticks).Second, "secs."));

            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetServerElementStates));

            return serverElementStates;
        }
        #region Get work items by revision id

        /// <summary>
        /// Loads one work item at a given revision, copies its main fields, layout and assigned-to
        /// value into a WorkItemInfo, and caches that info. Unparsable id or revision text, a
        /// missing server, or a caught exception all lead to an empty or partly filled WorkItemInfo
        /// rather than a fault.
        /// </summary>
        public WorkItemInfo GetWorkItemByRevision(string wiid, string revision)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetWorkItemByRevision));

            long ticks = DateTime.Now.Ticks;
            // The same instance is returned on every path, so a failure partway through the
            // mapping returns it with only the fields set before the failure.
            WorkItemInfo workItemInfo = new WorkItemInfo();

            try
            {
                //// Log request ingo 
                BALCommon.LogRequestInfo();

                // For example, wiid "42" and revision "x" give wid 42 and upId 0.
                int wid;
                // Unparseable id or revision text becomes 0, and the fetch goes ahead with that
                // value.
                int.TryParse(wiid, out wid);

                int upId;
                int.TryParse(revision, out upId);

                string tokenKey = HttpContext.Current.Request.Headers["tokenkey"];

                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

                // Both the server and its BaselinePersistance must be present. If either is
                // missing, the message is logged and the empty WorkItemInfo is returned.
                if (persistenceServer == null ||persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    // The element is fetched by id and revision number and cast with as. Anything
                    // that is not an IServerElement, including null, leaves workItemInfo empty.
                    var wi = persistenceServer.ServerElements.Get(wid, upId, true, true) as IServerElement;

                    if (wi != null)
                    {
                        workItemInfo.AreaPath = wi.AreaPath;
                        workItemInfo.Iteration = wi.IterationPath;
                        // The date uses a 12-hour clock with an AM/PM marker, in a fixed
                        // month/day/year pattern.
                        workItemInfo.RevisedDate = wi.Revision > 1
                                                       ? wi.ChangedDate.ToString("MM/dd/yyyy hh:mm:ss tt")
                                                       : wi.CreatedDate.ToString("MM/dd/yyyy hh:mm:ss tt");
                        workItemInfo.RevisionNumber = wi.Revision;
                        workItemInfo.State = wi.State;
                        workItemInfo.WorkItemId = wi.Id;
                        workItemInfo.WorkItemTitle = wi.Title;
                        workItemInfo.WorkItemType = wi.Type;
                        // Layout is built with the argument false here, while
                        // GetWorkItemsInfoCollectionByRevisions passes true when the layout flag
                        // is requested.
                        workItemInfo.WorkItemLayoutInfo = wi.GetWorkItemLayoutInfo(false);
                        // RevisedBy follows the same split as RevisedDate: the creator for
                        // revision 1 and the last changer for later revisions.
                        workItemInfo.RevisedBy = wi.Revision > 1 ? wi.ChangedBy : wi.CreatedBy;
                        // If the AssignedTo property's Value is null, ToString throws a
                        // NullReferenceException. The catch below logs it, the info keeps the
                        // fields set so far, and it is not cached.
                        var param = wi.Properties["System.AssignedTo"].Value.ToString();
                        workItemInfo.AssignedTo = param;
                        // A new BaselineService is created for this single caching call, as in the
                        // other caching calls of this class.
                        var baselineService = new BaselineService();
                        var workItemInfos = new WorkItemInfoCollection { workItemInfo };
                        // The built info is cached straight away so that later reads can reuse it.
                        baselineService.CacheWorkItemInfos(workItemInfos);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            ticks = DateTime.Now.Ticks - ticks;

            DebugLogger.LogInfo("Time taken to get work items from workitemids: (" + wiid + ") is: " + new DateTime(ticks).Second + "secs.");

            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetWorkItemByRevision));

            return workItemInfo;
        }

        #endregion get work items by revision id

        #region Get work items by query

        /// <summary>
        /// Runs a query text against the project and returns the matching work items. The defaults
        /// are top 0, doNotGetAssignedToDetails false, shouldGetUpdateId true and useCacheUpdates
        /// true. Every failure leaves the empty collection.
        /// </summary>
        public WorkItemInfoCollection GetWorkItemByQuery(string queryString, int top = 0, bool doNotGetAssignedToDetails = false, bool shouldGetUpdateId = true, bool useCacheUpdates = true)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetWorkItemByQuery));

            long ticks = DateTime.Now.Ticks;
            WorkItemInfoCollection workItemInfoCollection = new WorkItemInfoCollection();

            try
            {
                //// Log request ingo 
                BALCommon.LogRequestInfo();

                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    // The repository takes shouldGetUpdateId before top, a different order from
                    // this method's parameters, so the arguments must be matched by meaning when
                    // this call is edited.
                    var projectRepository = new ProjectRepository(persistenceServer);
                    // The query text arrives URL-encoded and is decoded before running.
                    workItemInfoCollection = projectRepository.GetWorkItemFromQuery(HttpUtility.UrlDecode(queryString), shouldGetUpdateId,  top, doNotGetAssignedToDetails, useCacheUpdates);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            ticks = DateTime.Now.Ticks - ticks;

            // The log shows the query text as received, still URL-encoded, not the decoded text
            // that was run.
            DebugLogger.LogInfo("Time taken to get work items from queyr: (" + queryString + ") is: " + new DateTime(ticks).Minute + "mins and " + new DateTime(ticks).Second + "secs.");

            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetWorkItemByQuery));

            return workItemInfoCollection;
        }

        /// <summary>
        /// Get query type: 
        /// </summary>
        /// <param name="queryString"></param>
        /// <returns></returns>
        public WiQueryType GetWorkItemQueryType(string queryString)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetWorkItemQueryType));

            long ticks = DateTime.Now.Ticks;
            // Undefined is returned when there is no server or no BaselinePersistance, or when an
            // exception is caught.
            var result = WiQueryType.Undefined;

            try
            {
                //// Log request ingo 
                BALCommon.LogRequestInfo();

                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    var projectRepository = new ProjectRepository(persistenceServer);
                    // As in GetWorkItemByQuery, the query text is URL-decoded before the
                    // repository classifies it.
                    result = projectRepository.GetWorkItemQueryType(HttpUtility.UrlDecode(queryString));
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            ticks = DateTime.Now.Ticks - ticks;

            DebugLogger.LogInfo("Time taken to get query type: (" + queryString + ") is: " + new DateTime(ticks).Minute + "mins and " + new DateTime(ticks).Second + "secs.");

            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetWorkItemQueryType));

            return result;
        }

        #endregion Get work items by query

        #region  Get requirement impacted by defect

        /// <summary>
        ///  Change to column seperated, semi colon used to identify cnst string. Using this method.
        /// </summary>
        /// <param name="tags"></param>
        /// <returns></returns>
        private String GetColumnSeperatedTags(string tags)
        {
            var result = string.Empty;
            // A null or empty tag string returns an empty string, not null.
            if (string.IsNullOrEmpty(tags))
            {
                return result;
            }

            // Split keeps empty pieces, so "id:5;;is:x" gives three pieces. The empty middle piece
            // is dropped by the prefix test below, not by the split.
            var splits = tags.Split(';');
            foreach (var split in splits)
            {
                // Trim removes spaces around each piece, so " id:7 " counts. The prefix test is
                // case-sensitive, so "ID:7" or "Is:x" is not kept.
                var s = split.Trim();
                // Only tags starting with "id:" or "is:" are kept, and the three-character prefix
                // is cut off. For example, "id:12; is:abc; foo" yields "12;abc".
                if (s.StartsWith("id:") || s.StartsWith("is:"))
                {
                    // The separator is added only between kept values, so the result never starts
                    // or ends with ";".
                    if (string.IsNullOrEmpty(result))
                    {
                        // Substring(3) keeps everything after the prefix, including spaces after
                        // the colon, so "id: 5" yields " 5".
                        result = s.Substring(3);
                    }
                    else
                    {
                        result = result + ";" + s.Substring(3);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the impact view of one work item: the item's own fields plus one entry per link,
        /// with tags reduced by GetColumnSeperatedTags and area and iteration paths never null. No
        /// try block is used, so any exception from DiagramService or the mapping reaches the
        /// caller.
        /// </summary>
        public AllLinkedWorkItems GetImpactAnalyzeData(string workitemid)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetImpactAnalyzeData));

            // The links come from DiagramService, not from a persistence server resolved in this
            // method.
            var diagramService = new DiagramService();

            var linkedworkItems = new LinkedWorkItemCollection();

            // This default object is what is returned, with only links set, when the link result
            // has no WorkItemInfo.
            var workItems = new AllLinkedWorkItems();

            // All links of the given item are read as a Data file type in one call.
            var linkAllLinkInfoParam = diagramService.GetAllLinks(workitemid, true, FileType.Default, true);

            // When the item itself is not found, the returned object keeps its default fields, but
            // links may still be filled below.
            if (linkAllLinkInfoParam.WorkItemInfo != null)
            {
                #region Get workItems and it's children

                // Only areaPath and iteration are turned into empty strings when null. The other
                // copied fields, such as title or assignedTo, may still be null.
                workItems = new AllLinkedWorkItems
                            {
                                id = linkAllLinkInfoParam.WorkItemInfo.WorkItemId,
                                state = linkAllLinkInfoParam.WorkItemInfo.State,
                                areaPath = linkAllLinkInfoParam.WorkItemInfo.AreaPath ?? string.Empty,
                                assignedTo = linkAllLinkInfoParam.WorkItemInfo.AssignedTo,
                                iteration = linkAllLinkInfoParam.WorkItemInfo.Iteration ?? string.Empty,
                                title = linkAllLinkInfoParam.WorkItemInfo.WorkItemTitle,
                                wiType = linkAllLinkInfoParam.WorkItemInfo.WorkItemType,
                                imagePath = linkAllLinkInfoParam.WorkItemInfo.Attachements,
                                tags = GetColumnSeperatedTags(linkAllLinkInfoParam.WorkItemInfo.Tags),
                                est = linkAllLinkInfoParam.WorkItemInfo.Estimation
                            };
                #endregion
            }

            #region Get other workitems linked to defect

            // A null link collection leaves links as the empty collection created above, so links
            // is never null in the result.
            if (linkAllLinkInfoParam.LinkInfoCollection != null)
            {
                // Each entry's LinkedWorkItemInfo is read without a null check. Linked entries
                // carry linkType but no assignedTo, unlike the main item.
                linkedworkItems.AddRange(linkAllLinkInfoParam.LinkInfoCollection.Select(linkedWorkItem => new LinkedWorkItemInfo
                {
                    id = linkedWorkItem.LinkedWorkItemInfo.WorkItemId,
                    state = linkedWorkItem.LinkedWorkItemInfo.State,
                    areaPath = linkedWorkItem.LinkedWorkItemInfo.AreaPath ?? string.Empty,
                    iteration = linkedWorkItem.LinkedWorkItemInfo.Iteration ?? string.Empty,
                    title = linkedWorkItem.LinkedWorkItemInfo.WorkItemTitle,
                    wiType = linkedWorkItem.LinkedWorkItemInfo.WorkItemType,
                    linkType = linkedWorkItem.LinkType,
                    imagePath = linkedWorkItem.LinkedWorkItemInfo.Attachements,
                    tags = GetColumnSeperatedTags(linkedWorkItem.LinkedWorkItemInfo.Tags),
                    est = linkedWorkItem.LinkedWorkItemInfo.Estimation
                }));
            }
            #endregion
            workItems.links = linkedworkItems;

            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetImpactAnalyzeData));

            return workItems;
        }

        #endregion  Get requirement impacted by defect

        #region  Get Hierarchy of Links

        /// <summary>
        /// Returns the link hierarchy for the given work items as of a baseline creation time.
        /// module is passed through unchanged to ProjectRepository.GetLinksHierarchy.
        /// </summary>
        public GetWorkItemParametersContainer GetLinksHierarchy(WorkItemInfoCollection workItemInfos, string creationTime, string module)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetLinksHierarchy));

            // The server is not null-checked. The repository is built with whatever
            // GetPersistenceServer returns.
            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            var projectRepository = new ProjectRepository(persistenceServer);

            DateTime baselineCreationTime;
            // Creation time is parsed with the invariant culture. Text that cannot be parsed
            // becomes DateTime.MaxValue, so the cutoff then lies after every real date.
            var isCreateDatetime = DateTime.TryParse(creationTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out baselineCreationTime);
            if (!isCreateDatetime)
            {
                baselineCreationTime = DateTime.MaxValue;
            }

            // The first debug line shows the raw text and the second shows the parsed value in the
            // current culture, so after a failed parse the second line shows DateTime.MaxValue.
            DebugLogger.LogDebug("Baseline creation time parsed " + isCreateDatetime + ": string value: " + creationTime);
            DebugLogger.LogDebug("Baseline creation time parsed " + isCreateDatetime + ": " + baselineCreationTime.ToString(CultureInfo.CurrentCulture));

            // The end entry is logged before the repository call runs, so it appears in the log
            // before the hierarchy work. An exception from that work leaves no later entry.
            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetLinksHierarchy));

            return projectRepository.GetLinksHierarchy(workItemInfos, baselineCreationTime, module);
        }

        #endregion  Get Hierarchy of Links

        #region  Publish user story

        /// <summary>
        /// Publishes a user story through ProjectRepository.PublishUserStory under the class-wide
        /// lock and returns the resulting work item info. A failed publish becomes a 404 fault,
        /// while a missing server returns an empty WorkItemInfo without error.
        /// </summary>
        public WorkItemInfo PublishUserStory(UserStoryData userStoryData)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(PublishUserStory));

            long ticks = DateTime.Now.Ticks;
            var workItemInfo = new WorkItemInfo();

            //// Log request ingo 
            BALCommon.LogRequestInfo();

            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                var projectRepository = new ProjectRepository(persistenceServer);
                // The Failed placeholder is always replaced inside the lock before it is read.
                var result = new OperationResult(OperationStatusTypes.Failed);
                // The lock is on the ProjectService type object, so publishes are serialized
                // across all requests in the process, not just this instance.
                lock (typeof(ProjectService))
                {
                    result = projectRepository.PublishUserStory(userStoryData);
                }
                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    // The tag is cast directly, so a Success whose tag is not a WorkItemInfo
                    // throws InvalidCastException, and a null tag makes the method return null.
                    workItemInfo = (WorkItemInfo)result.Tag;
                }
                else
                {
                    ExceptionDetails details = new ExceptionDetails();
                    // For example, an empty repository message gives Details "While publishing
                    // User Stories", while a message such as "Title missing" is sent unchanged.
                    details.Details = string.IsNullOrEmpty(result.Message) ? "While publishing User Stories" : result.Message;
                    details.Status = (int)WAStatusCode.OperationCompletedWithError;
                    // A failed publish is reported as HTTP 404 with OperationCompletedWithError.
                    // The repository message is used when it is not empty.
                    throw new WebFaultException<ExceptionDetails>(details, HttpStatusCode.NotFound);
                }
            }

            ticks = DateTime.Now.Ticks - ticks;

            DebugLogger.LogInfo("Time taken to publish user story is " + new DateTime(ticks).Minute + "mins and" + new DateTime(ticks).Second + "secs.");

            DebugLogger.LogEnd(nameof(ProjectService), nameof(PublishUserStory));

            return workItemInfo;
        }

        #endregion  Publish user story

        #region  Publish use case

        /// <summary>
        /// Publishes a use case the same way PublishUserStory publishes a user story, with the same
        /// UserStoryData input type. It differs only in how the failure message is built.
        /// </summary>
        public WorkItemInfo PublishUseCase(UserStoryData useCaseData)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(PublishUseCase));

            long ticks = DateTime.Now.Ticks;
            var workItemInfo = new WorkItemInfo();

            //// Log request ingo 
            BALCommon.LogRequestInfo();

            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                var projectRepository = new ProjectRepository(persistenceServer);
                var result = new OperationResult(OperationStatusTypes.Failed);

                // This is the same lock object that PublishUserStory and CreateTestCase use, so a
                // use case publish also waits for any user story publish or test case creation in
                // the same application domain.
                lock (typeof(ProjectService))
                {
                    result = projectRepository.PublishUseCase(useCaseData);
                }

                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    workItemInfo = (WorkItemInfo)result.Tag;
                }
                else
                {
                    var msg = string.Empty;
                    // A null title on failure is reported as possibly unsafe HTML content.
                    // Otherwise the title is quoted in the message.
                    if (useCaseData.WorkItemTitle == null)
                    {
                        msg = "The selected file contains potentially unsafe or malicious HTML content and cannot be published.";
                    }
                    else
                    {
                        // For example, the title "Login" gives "While publishing Use Case with
                        // title: Login. ", including the trailing space.
                        msg = string.Format("While publishing Use Case with title: {0}. ", useCaseData.WorkItemTitle);
                    }

                    ExceptionDetails details = new ExceptionDetails();
                    // The text built above is used only when the repository message is empty. A
                    // non-empty result.Message always wins, including over the unsafe-content
                    // text.
                    details.Details = string.IsNullOrEmpty(result.Message) ? msg : result.Message;
                    details.Status = (int)WAStatusCode.OperationCompletedWithError;
                    throw new WebFaultException<ExceptionDetails>(details, HttpStatusCode.NotFound);
                }
            }

            ticks = DateTime.Now.Ticks - ticks;

            DebugLogger.LogInfo("Time taken to publish use case is " + new DateTime(ticks).Minute + "mins and" + new DateTime(ticks).Second + "secs.");

            DebugLogger.LogEnd(nameof(ProjectService), nameof(PublishUseCase));

            return workItemInfo;
        }

        #endregion  Publish use case

        #region testCase Create
        /// <summary>
        /// Creates a test case work item through ProjectRepository.CreateWorkItemTestCase and
        /// returns its id, or 0 when no server is found. A failed creation becomes a 404 fault.
        /// </summary>
        public int CreateTestCase(TestCasesPublish testCasesPublish)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(CreateTestCase));
            var testCaseId = 0;

            long ticks = DateTime.Now.Ticks;

            //// Log request ingo 
            BALCommon.LogRequestInfo();

            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                var projectRepository = new ProjectRepository(persistenceServer);
                var result = new OperationResult(OperationStatusTypes.Failed);
                // The same process-wide lock used by the publish methods serializes test case
                // creation too.
                lock (typeof(ProjectService))
                {
                    result = projectRepository.CreateWorkItemTestCase(testCasesPublish);
                }
                // On success the tag goes through Convert.ToInt32, so a tag of 17 or "17" both
                // give 17. A non-numeric string throws FormatException, which no catch in this
                // method handles.
                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    // Convert.ToInt32 on a null tag gives 0, so a success without an id returns 0.
                    testCaseId = Convert.ToInt32(result.Tag);
                }
                else
                {
                    ExceptionDetails details = new ExceptionDetails();
                    details.Details = string.IsNullOrEmpty(result.Message) ? "While publishing Test Case" : result.Message;
                    details.Status = (int)WAStatusCode.OperationCompletedWithError;
                    throw new WebFaultException<ExceptionDetails>(details, HttpStatusCode.NotFound);
                }
            }

            ticks = DateTime.Now.Ticks - ticks;

            var time = new DateTime(ticks);

            DebugLogger.LogInfo("Time taken to get my requests is: " + time.Minute + "mins and " + time.Second + "secs.");

            DebugLogger.LogEnd(nameof(ProjectService), nameof(CreateTestCase));

            return testCaseId;
        }
        #endregion testCase Create


        #region  Export Smart Report

        /// <summary>
        /// Builds a smart report from a query text by delegating to
        /// ProjectRepository.GetSmartReportHtmlByQueryString. With no server an empty
        /// ExportFileResult is returned, and no try block catches errors.
        /// </summary>
        public ExportFileResult GetSmartReportHtmlByQueryString(string queryText, string reportPath,string cssPath,string workItemUrl, 
                                                                bool getHtml, string testConfiguration, bool isAllowedTestApiWork, float tzoffset)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetSmartReportHtmlByQueryString));

            var ticks = DateTime.Now.Ticks;

            //// Log request ingo 
            BALCommon.LogRequestInfo();

            var exportResult = new ExportFileResult();

            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                var projectRepository = new ProjectRepository(persistenceServer);
                // The repository takes isAllowedTestApiWork and tzoffset before testConfiguration,
                // so testConfiguration moves from its position among this method's parameters to
                // last in the call.
                exportResult = projectRepository.GetSmartReportHtmlByQueryString(queryText, reportPath, cssPath, workItemUrl, getHtml, isAllowedTestApiWork, tzoffset, testConfiguration);
            }
          
            ticks = DateTime.Now.Ticks - ticks;

            var time = new DateTime(ticks);

            DebugLogger.LogInfo("Time taken to get my requests is: " + time.Minute + "mins and " + time.Second + "secs.");
            
            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetSmartReportHtmlByQueryString));

            return exportResult;
        }

        /// <summary>
        /// Builds a smart report for a list of work item ids. With getHtml set, it returns the HTML
        /// and the test plans as JSON. Otherwise it rewrites image references into a temporary
        /// folder, generates document bytes from the HTML, removes the temporary images, and
        /// returns the bytes, file paths and HTML.
        /// </summary>
        public ExportFileResult GetSmartReportByWorkItemIds(IList<int> workItemIds,string reportPath,string cssPath,string workItemUrl,string wiql, 
                                                            bool getHtml, bool isAllowedTestApiWork, bool isSkipTestCase, string testConfiguration, string component, float tzoffset)
        {
            // The start and end entries use the label GetSmartReportHtmlByWorkItemIds, not this
            // method's name, so log searches must use that label.
            DebugLogger.LogStart(nameof(ProjectService), "GetSmartReportHtmlByWorkItemIds");

            var ticks = DateTime.Now.Ticks;

            var exportResult = new ExportFileResult();
            // exportPaths is handed to GenerateDocumentFromChunksHtml and then returned as
            // FilesPath, so any paths that call fills in reach the client.
            var exportPaths = new ExportFilePathResult();
            //// Log request ingo 
            BALCommon.LogRequestInfo();

            // testPlans is handed to the repository call and serialized afterwards, so whatever
            // that call adds to the list is what the client receives in TestPlanCollection.
            var testPlans = new List<KeyValuePair<string, int>>();

            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                var projectRepository = new ProjectRepository(persistenceServer);

                string sessionHtml = projectRepository.GetSmartReportHtmlByWorkItemIds(
                                                        workItemIds, reportPath,cssPath,workItemUrl,wiql,
                                                        isAllowedTestApiWork, isSkipTestCase, tzoffset, testPlans, testConfiguration, component);
                // With getHtml set, only the HTML and the test plans as JSON are returned, and no
                // document is built.
                if (getHtml)
                {
                    // Json.NET writes each KeyValuePair as an object with Key and Value, so one
                    // plan named P with value 12 gives [{"Key":"P","Value":12}], and an empty list
                    // gives [].
                    exportResult = new ExportFileResult()
                    {
                        Success = true,
                        Html = sessionHtml,
                        TestPlanCollection = JsonConvert.SerializeObject(testPlans)
                    };

                    // This branch logs its own timing and end entry because it returns before the
                    // shared logging at the end of the method.
                    ticks = DateTime.Now.Ticks - ticks;

                    var t = new DateTime(ticks);

                    DebugLogger.LogInfo("Time taken to get my requests is: " + t.Minute + "mins and " + t.Second + "secs.");

                    DebugLogger.LogEnd(nameof(ProjectService), "GetSmartReportHtmlByWorkItemIds");

                    return exportResult;
                }

                var imgHandler=new ImageHandler(persistenceServer);
                // A new Guid names a temporary image folder per request, so concurrent exports do
                // not share image files.
                var tempImageFolderName = Guid.NewGuid().ToString();
                // Image references in the HTML are rewritten to the temporary folder before the
                // document is generated.
                string updatedHtml = imgHandler.EditWorkItemImageHtml(sessionHtml, false, true, tempImageFolderName, false);
                var bytes = BalCommonUtility.GenerateDocumentFromChunksHtml(updatedHtml, exportPaths, persistenceServer);
                // Temporary images are removed only after the document bytes exist.
                imgHandler.RemoveTempImages(tempImageFolderName);
                // TestPlanCollection is not set in this branch, so only the getHtml branch sends
                // the test plans.
                exportResult = new ExportFileResult
                {
                    FileBytes = bytes,
                    Success = true,
                    FilesPath = exportPaths,
                    Html = sessionHtml
                };
            }

            ticks = DateTime.Now.Ticks - ticks;

            var time = new DateTime(ticks);

            DebugLogger.LogInfo("Time taken to get my requests is: " + time.Minute + "mins and " + time.Second + "secs.");
            
            DebugLogger.LogEnd(nameof(ProjectService), "GetSmartReportHtmlByWorkItemIds");

            return exportResult;
        }

        /// <summary>
        /// Writes the PDF and DOCX byte arrays held in FilesPath to two new files in the system
        /// temp folder and records their paths on the same object. Any error is written to the
        /// console and not rethrown.
        /// </summary>
        private void SaveFile(ExportFileResult exportFileResult)
        {
            try
            {
                // Path.GetTempPath returns a path ending in a directory separator, so plain
                // concatenation gives a full file path. A fresh Guid keeps each call's file names
                // apart.
                var fileName = Guid.NewGuid().ToString();
                // Both files share one Guid name in the temp folder, with .docx and .pdf
                // extensions.
                exportFileResult.FilesPath.Docx = Path.GetTempPath() + fileName + ".docx";
                exportFileResult.FilesPath.Pdf = Path.GetTempPath() + fileName + ".pdf";

                // An existing file at the path is deleted before the new bytes are written.
                if (File.Exists(exportFileResult.FilesPath.Pdf))
                {
                    // A file is deleted only if something already sits at its path, which a new
                    // Guid name makes unlikely.
                    File.Delete(exportFileResult.FilesPath.Pdf);
                }

                // The PDF is written before the DOCX, so a failure while writing the DOCX leaves
                // the PDF on disk, with both paths already recorded.
                File.WriteAllBytes(exportFileResult.FilesPath.Pdf, exportFileResult.FilesPath.PdfStream);

                if (File.Exists(exportFileResult.FilesPath.Docx))
                {
                    File.Delete(exportFileResult.FilesPath.Docx);
                }

                File.WriteAllBytes(exportFileResult.FilesPath.Docx, exportFileResult.FilesPath.DocsStream);
            }
            catch (Exception e)
            {
                // Errors go to Console.WriteLine rather than DebugLogger, so they do not appear in
                // the service log.
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Builds a smart report for a SmartReportParamCollection with a time zone offset through
        /// ProjectRepository.GetSmartReportByWorkItemId. An empty ExportFileResult is returned when
        /// no server is found.
        /// </summary>
        public ExportFileResult GetSmartReportHtmlByWorkItemId(SmartReportParamCollection workItemInfos, float tzoffset)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetSmartReportHtmlByWorkItemId));

            string exportResult = string.Empty;

            var ticks = DateTime.Now.Ticks;

            //// Log request ingo 
            BALCommon.LogRequestInfo();

            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            var exportFileResult = new ExportFileResult();
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                var projectRepository = new ProjectRepository(persistenceServer);
                exportFileResult = projectRepository.GetSmartReportByWorkItemId(workItemInfos, tzoffset);
            }
           
            ticks = DateTime.Now.Ticks - ticks;

            var time = new DateTime(ticks);

            DebugLogger.LogInfo("Time taken to get my requests is: " + time.Minute + "mins and " + time.Second + "secs.");

            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetSmartReportHtmlByWorkItemId));

            return exportFileResult;
        }

       
        /// <summary>
        /// Writes a start entry and an end entry to the log and does nothing else.
        /// </summary>
        public void JobCompleted()
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(JobCompleted));
            
            DebugLogger.LogEnd(nameof(ProjectService), nameof(JobCompleted));
        }

        /// <summary>
        /// Generate smart report as background process and trigger job complete.
        /// </summary>
        /// <param name="tokenKey">Token key to get session</param>
        /// <param name="jobGuid">job guid to identify the request completed jobs in the api js code </param>
        /// <param name="workItemInfos">work item info of the selected work items</param>
        public void GenerateSmartReportJob(string tokenKey, string jobGuid, string workItemInfos)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GenerateSmartReportJob));

            // The parameters arrive as serialized text and are deserialized before use, because
            // this job runs outside the request that started it.
            var details = CommonUtility.Deserialize<SmartReportParamCollection>(workItemInfos);
            // The token key is passed explicitly because this job gets it as an argument, not from
            // request headers.
            var persistenceServer = BALCommon.GetPersistenceServer(null, null, tokenKey);

            // Deserialization and server lookup both run before the try block, so an exception
            // there reaches the caller directly and no job result is stored for the Guid.
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
                // With no server the method returns without writing a cache entry, so a client
                // polling for this jobGuid finds no result.
                return;
            }

            // resultData is assigned on the success path and in both catch blocks, so it always
            // has a value before it is cached.
            string resultData;

            try
            {
                var stopWatch = new Stopwatch();
                stopWatch.Start();

                var projectRepository = new ProjectRepository(persistenceServer);
                // Only AllWorkItemIDs, ReportFilePath, CssFilePath and DefaultWorkItemURL from the
                // deserialized parameters are used.
                var html = projectRepository.GetSmartReportHtmlByWorkItemId(details.AllWorkItemIDs, details.ReportFilePath, details.CssFilePath, details.DefaultWorkItemURL);

                // On success the HTML goes into the job result with a Success status and no
                // exception details.
                resultData = new TraceabilityService().GetJobResultData(html, JobStatusTypes.Success, null);
            }
            catch (WebFaultException<ExceptionDetails> wexp)
            {
                // A fault keeps its details in the job result as a Custom status. Any other
                // exception is stored as a plain Error.
                resultData = new TraceabilityService().GetJobResultData(string.Empty, JobStatusTypes.Failed, wexp.Detail);
                DebugLogger.LogError(wexp);
            }
            catch (Exception e)
            {
                // Any other exception is stored with a Failed status, empty content and no
                // details, so the client learns only that the job failed.
                resultData = new TraceabilityService().GetJobResultData(string.Empty, JobStatusTypes.Failed, null);
                DebugLogger.LogError(e);
            }

            // The outcome is stored under the fixed prefix plus the job Guid for 6 hours, so the
            // client can poll for it by the Guid.
            RedisHelper.SaveInCache("jobresultprefix" + jobGuid, resultData, TimeSpan.FromHours(6));

            DebugLogger.LogEnd(nameof(ProjectService), nameof(GenerateSmartReportJob));
        }


        #endregion  Export Smart Report

        #region  Create work item with multiple links

        /// <summary>
        /// Create workitem of specified type and establish links with other workitem specifed in the link collection
        /// </summary>
        /// <param name="workItemInfoWithLinks">Inputs required to create workitem and establish link with other workitem</param>
        /// <returns>Return details of created workitem</returns>
        public WorkItemInfo CreateWorkItemWithMultipleLinks(WorkItemInfoWithLinks workItemInfoWithLinks)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(CreateWorkItemWithMultipleLinks));

            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            // Unlike most calls here, a missing server is reported as a 404 fault, not returned as
            // an empty result.
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
                var ex = new ExceptionDetails { Details = "Persistance Server is Null.", Status = (int)WAStatusCode.OperationCompletedWithError };
                // The end entry is written before the fault is thrown, so this path still shows a
                // matched start and end pair.
                DebugLogger.LogEnd(nameof(ProjectService), nameof(CreateWorkItemWithMultipleLinks));
                throw new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.NotFound);
            }

            var projectRepository = new ProjectRepository(persistenceServer);
            // The whole creation and linking is delegated to
            // ProjectRepository.CreateWorkItemWithMultipleLinks. This method only maps its result.
            var result = projectRepository.CreateWorkItemWithMultipleLinks(workItemInfoWithLinks);
            if (result.OperationStatus == OperationStatusTypes.Success)
            {
                // Direct cast, so a Success whose tag is not a WorkItemInfo throws
                // InvalidCastException instead of a fault.
                var workItemInfo = (WorkItemInfo)result.Tag;
                DebugLogger.LogEnd(nameof(ProjectService), nameof(CreateWorkItemWithMultipleLinks));
                return workItemInfo;
            }

            // The repository message is used when present, and "While creating workItem"
            // otherwise. Both cases return HTTP 404 with OperationCompletedWithError.
            var details = new ExceptionDetails
            {
                Details = string.IsNullOrEmpty(result.Message) ? "While creating workItem" : result.Message,
                Status = (int)WAStatusCode.OperationCompletedWithError
            };
            DebugLogger.LogEnd(nameof(ProjectService), nameof(CreateWorkItemWithMultipleLinks));
            throw new WebFaultException<ExceptionDetails>(details, HttpStatusCode.NotFound);
        }
        #endregion  Create work item with multiple links

        #region Rollback workItem

        /// <summary>
        /// Returns info on the parent work items of the given ids through
        /// ProjectRepository.GetParentWorkItemInfoCollection. A missing server or a failed result
        /// is reported as a 404 fault.
        /// </summary>
        public WorkItemInfoCollection GetParentWiInfo(List<int> workItemIds)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetParentWiInfo));
            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
                var ex = new ExceptionDetails { Details = "Persistance Server is Null.", Status = (int)WAStatusCode.OperationCompletedWithError };
                DebugLogger.LogEnd(nameof(ProjectService), nameof(GetParentWiInfo));
                throw new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.NotFound);
            }

            var projectRepository = new ProjectRepository(persistenceServer);
            var result = projectRepository.GetParentWorkItemInfoCollection(workItemIds);
            if (result.OperationStatus == OperationStatusTypes.Success)
            {
                var parentWiInfo = (WorkItemInfoCollection)result.Tag;
                DebugLogger.LogEnd(nameof(ProjectService), nameof(GetParentWiInfo));
                return parentWiInfo;
            }
            var details = new ExceptionDetails
            {
                Details = string.IsNullOrEmpty(result.Message) ? "getting parent work item info" : result.Message,
                Status = (int)WAStatusCode.OperationCompletedWithError
            };

            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetParentWiInfo));
            throw new WebFaultException<ExceptionDetails>(details, HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Rolls back work items through ProjectRepository.RollBackWorkItem and turns the result
        /// tag into a WAStatusCode. The parsed code is returned on success, a Warning tag on a
        /// failed result is returned as Warning, and other failures become HTTP 500 faults.
        /// </summary>
        public WAStatusCode RollbackWorkitem(RollbackWorkItem rollbackWorkItem)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(RollbackWorkitem));
            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            // Success is only the starting value. Enum.TryParse below overwrites it on every call
            // that gets that far, including when parsing fails.
            var waStatus = WAStatusCode.Success;
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
                var ex = new ExceptionDetails { Details = "Persistance Server is Null.", Status = (int)WAStatusCode.OperationCompletedWithError };
                // This path uses HTTP 500 and writes no end log entry, unlike GetParentWiInfo,
                // which uses 404 and logs the end first.
                throw new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
            }
            else
            {
                var projectRepository = new ProjectRepository(persistenceServer);
                var result = projectRepository.RollBackWorkItem(rollbackWorkItem);
                // When the tag is not a string naming a WAStatusCode member, TryParse fails and
                // waStatus becomes default(WAStatusCode).
                Enum.TryParse(result.Tag as string, out waStatus);
                // The tag is parsed for successful results too, so a Success whose tag is
                // "Warning" returns Warning, and a Success with no tag returns
                // default(WAStatusCode).
                if (result.OperationStatus != OperationStatusTypes.Success)
                {
                    // A read-only field failure gets its own status code, so the client can tell
                    // it apart from a general rollback failure.
                    if (waStatus == WAStatusCode.OdataWorkItemReadOnly)
                    {
                        var details = new ExceptionDetails()
                        {
                            Details = "Failed to Rollback WorkItem(s) due to read only fields.",
                            Status = (int)WAStatusCode.OdataWorkItemReadOnly
                        };

                        throw new WebFaultException<ExceptionDetails>(details, HttpStatusCode.InternalServerError);
                    }
                    else if (waStatus == WAStatusCode.Warning)
                    {
                        // A Warning tag on a non-success result is not a fault: the method logs
                        // its end and returns Warning as a normal value.
                        waStatus = WAStatusCode.Warning;
                    }
                    else
                    {
                        // Any other tag, including one that failed to parse, leads to a general
                        // OperationFailed fault.
                        var details = new ExceptionDetails()
                        {
                            Details = "Failed to Rollback WorkItem(s).",
                            Status = (int)WAStatusCode.OperationFailed
                        };
                        throw new WebFaultException<ExceptionDetails>(details, HttpStatusCode.InternalServerError);
                    }
                }

            }
            DebugLogger.LogEnd(nameof(ProjectService), nameof(RollbackWorkitem));
            return waStatus;
        }
        #endregion Rollback workItem

        #region  Create work item

        /// <summary>
        /// Creates a work item of the requested type, sets its title, mandatory fields, team field
        /// and optional area path, and saves it. If the first save fails, it tries once more with
        /// Create(type, true) and fills the fields again. It then copies id, title, state, type,
        /// revision and status into the caller's object.
        /// </summary>
        public WorkItemInfo CreateWorkItem(WorkItemInfo workItemInfo)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(CreateWorkItem));

            // No try block is used, so exceptions from the server calls, from SetWorkItemFields
            // and from the saves go straight to the caller.
            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                var result = persistenceServer.ServerElements.Create(workItemInfo.WorkItemType);

                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    WAStatusCode waStatus;
                    // waStatus becomes Warning when mandatory fields had to be filled in
                    // automatically. It is returned to the client in StatusCode.
                    var iis = SetWorkItemFields(workItemInfo, result, persistenceServer, out waStatus);

                    // The area path is set only when the client supplied one. Otherwise the
                    // element keeps its default or team value.
                    if (!string.IsNullOrEmpty(workItemInfo.AreaPath))
                    {
                        iis.AreaPath = workItemInfo.AreaPath;
                    }

                    // Save(true) is the first save. Its result replaces the Create result in the
                    // same variable.
                    result = iis.Save(true);

                    if (result.OperationStatus != OperationStatusTypes.Success)
                    {
                        // The first save's message is logged before the retry, so this error stays
                        // in the log even when the retry succeeds.
                        DebugLogger.LogError(result.Message);

                        //////Get default work item type from Mapping.xml  
                        //////Using this type, create workitem  
                        var defaultTypeResult = persistenceServer.ServerElements.Create(workItemInfo.WorkItemType, true);

                        // The retry builds a fresh element from Create(type, true) and runs
                        // SetWorkItemFields on it again, overwriting iis and waStatus. The
                        // client's AreaPath is not set on this second element.
                        if (defaultTypeResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            iis = SetWorkItemFields(workItemInfo, defaultTypeResult, persistenceServer, out waStatus);
                            result = iis.Save(true);
                            // A Warning from the fallback save means mandatory fields blocked
                            // creation. It is reported with its own status code.
                            if (result.OperationStatus == OperationStatusTypes.Warning)
                            {
                                var warningEx = new ExceptionDetails()
                                {
                                    Details = "A file cannot be created because it's mapped work item type contains some mandatory field(s).",
                                    Status = (int)WAStatusCode.ProcessTemplateMandatoryWorkItemFields
                                };
                                throw new WebFaultException<ExceptionDetails>(warningEx, HttpStatusCode.InternalServerError);
                            }

                            if (result.OperationStatus != OperationStatusTypes.Success)
                            {
                                throw new CustomWebServiceException(WAStatusCode.OperationCompletedWithError, result.Message);
                            }
                        }
                        else
                        {
                            // If the second Create fails, result still holds the first save's
                            // failed result, so this exception carries the first save's message.
                            throw new CustomWebServiceException(WAStatusCode.OperationCompletedWithError, result.Message);
                        }
                    }

                    // The caller's object is updated in place with the saved item's id, title,
                    // state, type and revision, and then returned.
                    workItemInfo.WorkItemId = iis.Id;
                    workItemInfo.WorkItemTitle = iis.Title;
                    workItemInfo.State = iis.State;
                    workItemInfo.WorkItemType = iis.Type;
                    // RevisedDate is formatted with the current culture, unlike the invariant
                    // culture used in GetWorkItemsInfoCollectionByRevisions.
                    workItemInfo.RevisedDate = iis.RevisedDate.ToString(CultureInfo.CurrentCulture);
                    workItemInfo.RevisionNumber = iis.Revision;
                    workItemInfo.StatusCode = waStatus;
                }
                else
                {
                    var message = "Failed to create new work item on server";
                    // Without an exception object, only the result message is sent. With one, its
                    // message is appended to the generic failure text.
                    if (result.ExceptionObject == null)
                    {
                        message = result.Message;
                    }
                    else
                    {
                        message += result.ExceptionObject.Message;
                    }

                    DebugLogger.LogError(message);

                    // Status here holds the number of HttpStatusCode.InternalServerError, which is
                    // 500, rather than a WAStatusCode value like most other faults in this class.
                    var ex = new ExceptionDetails() { Status = (int)HttpStatusCode.InternalServerError, Details = message };
                    throw new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                }
            }
            DebugLogger.LogEnd(nameof(ProjectService), nameof(CreateWorkItem));
            // With no server, the caller's object comes back unchanged.
            return workItemInfo;
        }

        /// <summary>
        /// Set work item form.
        /// </summary>
        /// <param name="workItemInfo">work item info</param>
        /// <param name="result">result.</param>
        /// <param name="persistenceServer">persistence server.</param>
        /// <param name="waStatus">wa status.</param>
        /// <returns>server element</returns>
        private IServerElement SetWorkItemFields(WorkItemInfo workItemInfo, OperationResult result, IPersistenceServer persistenceServer, out WAStatusCode waStatus)
        {
            // An empty string here means no mandatory fields had to be filled.
            string warningMsgForMandatoryFields = string.Empty;

            var iis = result.Tag as IServerElement;

            if (iis == null)
            {
                DebugLogger.LogError("Server element is Null");
                throw new CustomWebServiceException(WAStatusCode.OperationCompletedWithError, "Server element is Null");
            }

            // The title is set before Validate runs, so the validation sees the client's title.
            iis.Title = workItemInfo.WorkItemTitle;

            // Validate returning any invalid properties triggers automatic filling of mandatory
            // fields. A non-empty warning string from that step turns the status to Warning.
            var invalidElements = iis.Validate() as IList<IServerElementProperty>;

            if (invalidElements != null && invalidElements.Count > 0)
            {
                // SetMandatoryFieldsOfWorkItem is called only when Validate returns a non-empty
                // list. A Validate result that is not an IList<IServerElementProperty> counts as
                // having no invalid fields.
                warningMsgForMandatoryFields = iis.SetMandatoryFieldsOfWorkItem();
            }

            // The test is an exact comparison with string.Empty, so a null return from
            // SetMandatoryFieldsOfWorkItem also gives Warning.
            waStatus = warningMsgForMandatoryFields == string.Empty ? WAStatusCode.Success : WAStatusCode.Warning;

            // The team field value is set after validation and before the caller saves.
            persistenceServer.SetTeamFieldValue(iis);

            return iis;
        }
        #endregion  Create work item

        #region  Create work item

        /// <summary>
        /// Create work item form workitem mapping file
        /// </summary>
        /// <param name="workItemInfo">WorkItemInfo .</param>
        /// <returns>WorkItemInfo</returns>
        public WorkItemInfo CreateWorkItemFromWorkItemMapping(WorkItemInfo workItemInfo)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(CreateWorkItemFromWorkItemMapping));

            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                // The token key is needed here because the client's type name is mapped through
                // BALCommon.GetWorkItemForType before creation.
                var tokenKey = HttpContext.Current.Request.Headers["tokenkey"];
                // The mapped type, not workItemInfo.WorkItemType, is the one created.
                // workItemInfo.WorkItemType is later overwritten with the saved element's type.
                var workItemType = BALCommon.GetWorkItemForType(workItemInfo.WorkItemType, persistenceServer, tokenKey);
                var result = new OperationResult(OperationStatusTypes.Failed);

                // An unmapped or empty type leaves the result as Error, so the else branch below
                // reports the failure.
                if (!string.IsNullOrEmpty(workItemType))
                {
                    result = persistenceServer.ServerElements.Create(workItemType);
                }

                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    var invalidProperties = string.Empty;

                    var workItem = result.Tag as IServerElement;

                    if (workItem == null)
                    {
                        DebugLogger.LogError("Server element is Null");
                        throw new CustomWebServiceException(WAStatusCode.OperationCompletedWithError, "Server element is Null");
                    }

                    // Unlike CreateWorkItem, this method does the title, validation and team field
                    // steps inline and makes no second attempt with another type.
                    workItem.Title = workItemInfo.WorkItemTitle;

                    var isInvalidWorkItem = workItem.Validate() as IList<IServerElementProperty>;

                    if (isInvalidWorkItem != null && isInvalidWorkItem.Count > 0)
                    {
                        invalidProperties = workItem.SetMandatoryFieldsOfWorkItem();
                    }

                    // As in SetWorkItemFields, only an exact empty string means Success. Any other
                    // return, including null, gives Warning.
                    var waStatus = invalidProperties == string.Empty ? WAStatusCode.Success : WAStatusCode.Warning;

                    // The team field is set before the client's area path, so a non-empty AreaPath
                    // is applied after the team value.
                    persistenceServer.SetTeamFieldValue(workItem);

                    if (!string.IsNullOrEmpty(workItemInfo.AreaPath))
                    {
                        workItem.AreaPath = workItemInfo.AreaPath;
                    }

                    result = workItem.Save(true);

                    // A Warning from the save means the mapped type still has mandatory fields, so
                    // creation is refused with HTTP 403.
                    if (result.OperationStatus == OperationStatusTypes.Warning)
                    {
                        var warningEx = new ExceptionDetails()
                        {
                            Details = "A file cannot be created because it's mapped work item type contains some mandatory field(s).",
                            Status = (int)WAStatusCode.ProcessTemplateMandatoryWorkItemFields
                        };
                        // This case is answered with HTTP 403 here, while CreateWorkItem sends the
                        // same status code in an HTTP 500 fault.
                        throw new WebFaultException<ExceptionDetails>(warningEx, HttpStatusCode.Forbidden);
                    }
                    
                    if (result.OperationStatus != OperationStatusTypes.Success)
                    {
                        // A failed save may carry ExceptionDetails in its tag. Those are used
                        // unchanged further down, and the exception message prefixes are examined
                        // only when they are absent.
                        var ex = result.Tag as ExceptionDetails;

                        ////Area path is either wrong or inaccessible from logged in tfs user id
                        if (ex == null && result.ExceptionObject?.Message != null)
                        {
                            // Only the start of the message is compared, with a case-sensitive
                            // StartsWith, so a code that appears later in the text is not
                            // recognised.
                            var exceptionMessage = result.ExceptionObject.Message;

                            // Stays null when neither prefix matches. The code then falls through
                            // to the generic CustomWebServiceException with the result message.
                            ExceptionDetails areaPathException = null;
                            // Server error codes are matched by message prefix. TF237111 means the
                            // user cannot save under that area path.
                            if (exceptionMessage.StartsWith("TF237111"))
                            {
                                areaPathException = new ExceptionDetails()
                                {
                                    Details = "TF237111: The current user does not have permissions to save work items under the specified area path",
                                    Status = (int) WAStatusCode.InvalidTemplateMappingWorkItemsAreaPath
                                };
                            }

                            ////work item type disabled in process template 
                            if (exceptionMessage.StartsWith("VS403074"))
                            {
                                areaPathException = new ExceptionDetails()
                                {
                                    Details = "Unable to create the file. Work Item type on which the root work item will be created is disabled in the process template.",
                                    Status = (int) WAStatusCode.WorkItemTypeDisabled
                                };
                            }
                                
                            if (areaPathException != null)
                            {
                                throw new WebFaultException<ExceptionDetails>(areaPathException,
                                                                              HttpStatusCode.InternalServerError);
                            }
                        }

                        // ExceptionDetails carried in the result tag are passed to the client
                        // unchanged.
                        if (ex != null)
                        {
                            DebugLogger.LogError(ex);
                            throw new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                        }

                        DebugLogger.LogError(result.Message);
                        throw new CustomWebServiceException(WAStatusCode.OperationCompletedWithError, result.Message);
                    }

                    workItemInfo.WorkItemId = workItem.Id;
                    workItemInfo.WorkItemTitle = workItem.Title;
                    workItemInfo.State = workItem.State;
                    workItemInfo.WorkItemType = workItem.Type;
                    workItemInfo.RevisedDate = workItem.RevisedDate.ToString(CultureInfo.CurrentCulture);
                    workItemInfo.RevisionNumber = workItem.Revision;
                    workItemInfo.StatusCode = waStatus;
                }
                else
                {
                    // The same message rule as in CreateWorkItem applies, but here the failure is
                    // thrown as a CustomWebServiceException instead of a WebFaultException.
                    var message = "Failed to create new work item on server";
                    if (result.ExceptionObject == null)
                    {
                        message = result.Message;
                    }
                    else
                    {
                        message += result.ExceptionObject.Message;
                    }

                    DebugLogger.LogError(message);

                    throw new CustomWebServiceException(WAStatusCode.OperationCompletedWithError, message);
                }
            }

            DebugLogger.LogEnd(nameof(ProjectService), nameof(CreateWorkItemFromWorkItemMapping));

            return workItemInfo;
        }
        #endregion  Create work item

        #region  Create link to new workItem

        /// <summary>
        /// Creates a new work item linked to the item dwid. With addLinkWithWorkItem true, the link
        /// is made on the server element and failures are mapped to WAStatusCodes in faults.
        /// Otherwise the file's linkable repository creates it and returns serialized links. A null
        /// server, an unknown item or other exceptions give an empty collection.
        /// </summary>
        public LinkInfoCollection CreateLinkToNewWorkItem(LinkInfo linkinfo, string dwid, FileType fileType, bool addLinkWithWorkItem)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(CreateLinkToNewWorkItem));

            LinkInfoCollection linkInfoCollection = new LinkInfoCollection();

            try
            {
                // Starts as a fresh ExceptionDetails. Only some branches below set Status or
                // Details before it is thrown.
                var exceptionDetails = new ExceptionDetails();
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                    DebugLogger.LogEnd(nameof(ProjectService), nameof(CreateLinkToNewWorkItem));
                    return linkInfoCollection;
                }

                if (addLinkWithWorkItem)
                {
                    // The element is looked up by the id text through the ServerElements indexer.
                    // A result that is not an IServerElement skips all work and returns the empty
                    // collection with no error.
                    var workItem = persistenceServer.ServerElements[dwid] as IServerElement;

                    if (workItem != null)
                    {
                        // A new work item is created and linked to the item with id dwid in one
                        // server call.
                        var result = workItem.CreateLinkToNewWorkItem(linkinfo.LinkType, linkinfo.LinkedWorkItemInfo.WorkItemTitle, linkinfo.LinkedWorkItemInfo.WorkItemType);

                        if (result.OperationStatus == OperationStatusTypes.Success)
                        {
                            // The tag is expected to be a list whose first entry is the link
                            // collection. A null tag or an empty list throws here, and the generic
                            // catch below logs it and returns the empty collection.
                            var resultTag = result.Tag as List<object>;

                            var linkInfos = resultTag[0] as ILinkInfoCollection;
                            // More than one entry in the result tag marks the link as created with
                            // a warning.
                            var statuscode = resultTag.Count > 1 ? WAStatusCode.Warning : WAStatusCode.Success;

                            // Each created link is rebuilt into a plain LinkInfo and WorkItemInfo,
                            // so only these fields reach the client.
                            foreach (var colleciton in linkInfos)
                            {
                                // Only these eight fields are copied into the new WorkItemInfo
                                // sent to the client.
                                var wi = new WorkItemInfo()
                                {
                                    WorkItemId = colleciton.LinkedWorkItemInfo.WorkItemId,
                                    WorkItemTitle = colleciton.LinkedWorkItemInfo.WorkItemTitle,
                                    WorkItemType = colleciton.LinkedWorkItemInfo.WorkItemType,
                                    State = colleciton.LinkedWorkItemInfo.State,
                                    RevisionNumber = colleciton.LinkedWorkItemInfo.RevisionNumber,
                                    RevisedDate = colleciton.LinkedWorkItemInfo.RevisedDate,
                                    AreaPath = colleciton.LinkedWorkItemInfo.AreaPath,
                                    Iteration = colleciton.LinkedWorkItemInfo.Iteration
                                };

                                // Reassigning the linkinfo parameter only changes the local
                                // reference. The caller's LinkInfo object is left as it was.
                                linkinfo = new LinkInfo()
                                {
                                    LinkType = colleciton.LinkType,
                                    LinkedWorkItemInfo = wi
                                };
                                // Every link from one call gets the same status, Warning or
                                // Success.
                                linkinfo.StatusCode = statuscode;
                                linkInfoCollection.Add(linkinfo);
                            }
                        }
                        else if (result.OperationStatus == OperationStatusTypes.Failed)
                        {
                            // The tag is passed to the logger as a string. A Failed result with a
                            // non-string tag passes null.
                            DebugLogger.LogError(result.Tag as string);
                            exceptionDetails = new ExceptionDetails()
                                                   {
                                                       Details = "A work item cannot be created/updated because it has required field(s) where default values are not allowed.",
                                                       Status = (int)WAStatusCode.OdataReadOnlyFieldForHyperlinking
                                                   };
                            // A Failed status is always reported with this fixed message and
                            // OdataReadOnlyFieldForHyperlinking, whatever the server said.
                            throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                        }
                        else
                        {
                            // All other non-success statuses are mapped here. When the exception
                            // object is not a TfsWorkItemException, neither Status nor Details is
                            // set before the throw below.
                            var exception = result.ExceptionObject as TfsWorkItemException;
                            if (exception != null)
                            {
                                // When the server exception has a code, the code decides the
                                // status. The link exception type is used only when there is no
                                // code.
                                if (!string.IsNullOrEmpty(exception.ExceptionCode))
                                {
                                    //// http://msdn.microsoft.com/en-us/library/bb385842.aspx#RelLinks
                                    if (exception.ExceptionCode == "TF26196"
                                        || exception.ExceptionCode == "TF201033")
                                    {
                                        // TF26196 and TF201033 both map to LinkingFailedReadonly.
                                        // A code that matches none of the three listed leaves
                                        // Status as it started.
                                        exceptionDetails.Status = (int)WAStatusCode.LinkingFailedReadonly;
                                    }
                                    else
                                        if (exception.ExceptionCode == "TF237099")
                                    {
                                        exceptionDetails.Status = (int)WAStatusCode.LinkingFailedCircular;
                                    }
                                }
                                else
                                {
                                    // The exception type is used only when the code is empty.
                                    // AddLinkAlreadyExists and AddLinkExtraParent share one
                                    // status, and AddLinkCircularity maps to
                                    // LinkingFailedNotSupported, while code TF237099 maps to
                                    // LinkingFailedCircular.
                                    switch (exception.ExceptionType)
                                    {
                                        case LinkExceptionType.AddLinkAlreadyExists:
                                            exceptionDetails.Status = (int)WAStatusCode.LinkingFailedDuplicationNotAllowed;
                                            break;
                                        case LinkExceptionType.Unauthorized:
                                            exceptionDetails.Status = (int)WAStatusCode.LinkingFailedReadonly;
                                            break;
                                        case LinkExceptionType.AddLinkExtraParent:
                                            exceptionDetails.Status = (int)WAStatusCode.LinkingFailedDuplicationNotAllowed;
                                            break;
                                        case LinkExceptionType.LinkTypeNotFound:
                                            exceptionDetails.Status = (int)WAStatusCode.LinkingFailedLinkTypeNotFound;
                                            break;
                                        case LinkExceptionType.AddLinkDisabledType:
                                            exceptionDetails.Status = (int)WAStatusCode.LinkingFailedInvalidLinkType;
                                            break;
                                        case LinkExceptionType.AddLinkCannotLinkToSelf:
                                            exceptionDetails.Status = (int)WAStatusCode.LinkingFailedInvalidLinkPair;
                                            break;
                                        case LinkExceptionType.AddLinkCircularity:
                                            exceptionDetails.Status = (int)WAStatusCode.LinkingFailedNotSupported;
                                            break;
                                    }
                                }

                                // Details take the result message when there is no exception
                                // object, and otherwise the server exception message.
                                exceptionDetails.Details = result.ExceptionObject == null ? result.Message : exception.ExceptionMessage;
                            }

                            DebugLogger.LogError(exceptionDetails.Details);
                            // Link failures are sent as HTTP 401 with the mapped status code.
                            throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.Unauthorized);
                        }
                    }
                }
                else
                {
                    // In this branch the token key is read raw from the header, only to pick the
                    // repository.
                    var tokenKey = HttpContext.Current.Request.Headers["tokenkey"];

                    var linkableRepository = BalCommonUtility.GetLinkableRepository(persistenceServer, tokenKey, fileType);

                    // In this branch the link is kept by the file's linkable repository rather
                    // than on the work item. A null repository or a failed result leaves the
                    // collection empty.
                    var result = linkableRepository?.AddLinkToNewWorkItem(Convert.ToInt32(dwid), linkinfo.LinkType, linkinfo.LinkedWorkItemInfo.WorkItemTitle, linkinfo.LinkedWorkItemInfo.WorkItemType, addLinkWithWorkItem);

                    if (result != null && result.OperationStatus == OperationStatusTypes.Success)
                    {
                        var resultTag = result.Tag as string;
                        // The tag is a serialized LinkInfoCollection that is turned back into
                        // objects. A tag that is not a string gives null to Deserialize.
                        linkInfoCollection = CommonUtility.Deserialize<LinkInfoCollection>(resultTag);
                    }
                }
            }
            catch (WebFaultException<ExceptionDetails> exception)
            {
                // Faults are rethrown so the generic catch below does not swallow them. This catch
                // must stay before the generic one, because C# rejects a catch clause that an
                // earlier, more general catch already covers.
                throw exception;
            }
            catch (Exception exception)
            {
                // Other exceptions are only logged. The method then returns the collection as it
                // stood, which may be empty or partly filled.
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd(nameof(ProjectService), nameof(CreateLinkToNewWorkItem));

            return linkInfoCollection;
        }
        #endregion  Create link to new workItem

        #region  Create link to existing workItem

        /// <summary>
        /// Links the item dwid to existing work items, either on the server element or through the
        /// file's linkable repository, and returns info on the linked items. Server-side failures
        /// become HTTP 401 faults with mapped status codes. A null server, a missing element or
        /// other exceptions return an empty collection.
        /// </summary>
        public WorkItemInfoCollection CreateLinksToExistingWorkItem(LinkInfoParam linkInfoParam, string dwid, FileType fileType, bool addLinkWithWorkItem, bool checkLinkTypeBidirectionally)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(CreateLinksToExistingWorkItem));

            var workItemInfoCollection = new WorkItemInfoCollection();

            try
            {
                var exceptionDetails = new ExceptionDetails();
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                    DebugLogger.LogEnd(nameof(ProjectService), nameof(CreateLinksToExistingWorkItem));
                    return workItemInfoCollection;
                }

                if (addLinkWithWorkItem)
                {
                    IServerElement workItem = null;
                    // Convert.ToInt32 gives 0 for a null string and throws FormatException for
                    // text such as "abc". That exception is caught by the generic catch, and the
                    // empty collection is returned.
                    int dwId = Convert.ToInt32(dwid);

                    //// Get the server element for the given id (whether private or public link))
                    var serverElements = persistenceServer.ServerElements.Get(new[] { dwId }, true, true, true);
                    // Get returns an array. An empty array leaves workItem null, and the method
                    // returns the empty collection without error.
                    if (serverElements.Length > 0)
                    {
                        workItem = serverElements[0] as IServerElement;
                    }

                    if (workItem != null)
                    {
                        // LinkIds are passed as an array, together with the link type, the
                        // comments and the bidirectional check flag.
                        var result = workItem.CreateLinkToExistingWorkItem(linkInfoParam.LinkIds.ToArray(), linkInfoParam.LinkType, linkInfoParam.Comments, checkLinkTypeBidirectionally);

                        if (result.OperationStatus == OperationStatusTypes.Success)
                        {
                            var projectRepository = new ProjectRepository(persistenceServer);
                            // With DuplicateWiInfo set, info is returned for every requested id.
                            // Otherwise, ids the work item was already linked to are left out.
                            if (linkInfoParam.DuplicateWiInfo)
                            {
                                workItemInfoCollection = projectRepository.GetWorkItems(linkInfoParam.LinkIds, false);
                            }
                            else
                            {
                                // The tag is cast directly. A null tag makes Except throw
                                // ArgumentNullException, and a tag of another type throws
                                // InvalidCastException; both end in the generic catch with an
                                // empty collection.
                                var sourceLinkedWis = (List<int>) result.Tag;
                                // The tag lists targets that were already linked, so only newly
                                // linked ids are returned. For example, LinkIds {1, 2, 3} and tag
                                // {2} give {1, 3}.
                                var createLinkedWis = linkInfoParam.LinkIds.Except(sourceLinkedWis).ToList();
                                workItemInfoCollection = projectRepository.GetWorkItems(createLinkedWis, false);
                            }
                        }

                        else
                        {
                            // Unlike CreateLinkToNewWorkItem, there is no separate Failed branch,
                            // so every non-success result, Failed included, goes through this
                            // mapping.
                            var exception = result.ExceptionObject as TfsWorkItemException;
                            if (exception != null)
                            {
                                if (!string.IsNullOrEmpty(exception.ExceptionCode))
                                {
                                    //// http://msdn.microsoft.com/en-us/library/bb385842.aspx#RelLinks
                                    if (exception.ExceptionCode == "TF26196" || exception.ExceptionCode == "TF201033")
                                    {
                                        exceptionDetails.Status = (int)WAStatusCode.LinkingFailedReadonly;
                                    }
                                    else
                                        if (exception.ExceptionCode == "TF237099")
                                    {
                                        exceptionDetails.Status = (int)WAStatusCode.LinkingFailedCircular;
                                    }
                                }
                                else
                                {
                                    switch (exception.ExceptionType)
                                    {
                                        case LinkExceptionType.AddLinkAlreadyExists:
                                            exceptionDetails.Status = (int)WAStatusCode.LinkingFailedDuplicationNotAllowed;
                                            break;
                                        case LinkExceptionType.Unauthorized:
                                            exceptionDetails.Status = (int)WAStatusCode.LinkingFailedReadonly;
                                            break;
                                        case LinkExceptionType.AddLinkExtraParent:
                                            exceptionDetails.Status = (int)WAStatusCode.LinkingFailedDuplicationNotAllowed;
                                            break;
                                        case LinkExceptionType.LinkTypeNotFound:
                                            exceptionDetails.Status = (int)WAStatusCode.LinkingFailedLinkTypeNotFound;
                                            break;
                                        case LinkExceptionType.AddLinkDisabledType:
                                            exceptionDetails.Status = (int)WAStatusCode.LinkingFailedInvalidLinkType;
                                            break;
                                        case LinkExceptionType.AddLinkCannotLinkToSelf:
                                            exceptionDetails.Status = (int)WAStatusCode.LinkingFailedInvalidLinkPair;
                                            break;
                                        case LinkExceptionType.AddLinkCircularity:
                                            exceptionDetails.Status = (int)WAStatusCode.LinkingFailedNotSupported;
                                            break;
                                    }
                                }

                                exceptionDetails.Details = result.ExceptionObject == null ? result.Message : exception.ExceptionMessage;
                            }

                            DebugLogger.LogError(exceptionDetails.Details);
                            // Failures are mapped to the same status codes as
                            // CreateLinkToNewWorkItem, and sent as HTTP 401.
                            throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.Unauthorized);
                        }
                    }
                }
                else
                {
                    var tokenKey = HttpContext.Current.Request.Headers["tokenkey"];

                    var linkableRepository = BalCommonUtility.GetLinkableRepository(persistenceServer, tokenKey, fileType);

                    // A null repository gives a null result through ?., and the method then
                    // returns the empty collection.
                    var result = linkableRepository?.AddLinkToExistingWorkItem(Convert.ToInt32(dwid), linkInfoParam.LinkIds.ToArray(), linkInfoParam.LinkType, linkInfoParam.Comments);

                    if (result != null && result.OperationStatus == OperationStatusTypes.Success)
                    {
                        // The tag is cast with as, so a tag of another type makes the method
                        // return null instead of the empty collection.
                        workItemInfoCollection = result.Tag as WorkItemInfoCollection;
                    }
                }
            }
            catch (WebFaultException<ExceptionDetails> exception)
            {
                throw exception;
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd(nameof(ProjectService), nameof(CreateLinksToExistingWorkItem));

            return workItemInfoCollection;
        }

        #endregion  Create link to existing workItem

        #region Update batch workitems
        
        /// <summary>
        /// Creates one new linked work item per entry of targetLinkInfoCollection under the source
        /// item. It takes each created item's properties from the matching request entry, writes
        /// test case steps separately, and finally updates all created items in one
        /// UpdateBatchWorkItem call. Link failures throw faults; other exceptions are logged and
        /// the collection built so far is returned.
        /// </summary>
        public UpdateWorkItemCollection CreateMultipleLinksToNewWorkItem(LinkInfoCollection targetLinkInfoCollection, string sourceWiId)
        {

            DebugLogger.LogStart(nameof(ProjectService), nameof(CreateMultipleLinksToNewWorkItem));
            var updateWorkItemCollection = new UpdateWorkItemCollection();
            try
            {
                var exceptionDetails = new ExceptionDetails();
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                    DebugLogger.LogEnd(nameof(ProjectService), nameof(CreateMultipleLinksToNewWorkItem));
                    return updateWorkItemCollection;
                }

                // A source that is not an IServerElement skips all work, and the empty collection
                // is returned without error.
                var workItem = persistenceServer.ServerElements[sourceWiId] as IServerElement;

                ////Create link:
                if (workItem != null)
                {
                    if (targetLinkInfoCollection != null && targetLinkInfoCollection.Any())
                    {
                        // One new linked work item is created per entry. The first failing entry
                        // throws, and entries already created stay on the server.
                        foreach (var linkInfo in targetLinkInfoCollection)
                        {
                            var result = workItem.CreateLinkToNewWorkItem(linkInfo.LinkType, linkInfo.LinkedWorkItemInfo.WorkItemTitle, linkInfo.LinkedWorkItemInfo.WorkItemType);

                            if (result.OperationStatus == OperationStatusTypes.Success)
                            {
                                // As in CreateLinkToNewWorkItem, entry 0 of the tag list holds the
                                // created links, and a null or empty tag throws into the generic
                                // catch.
                                var resultTag = result.Tag as List<object>;

                                var linkInfos = resultTag[0] as ILinkInfoCollection;
                                
                                var statuscode = resultTag.Count > 1 ? WAStatusCode.Warning : WAStatusCode.Success;

                                foreach (var collection in linkInfos)
                                {
                                    // Properties are matched by exact title between the created
                                    // item and the request entries. SingleOrDefault throws
                                    // InvalidOperationException when two request entries share
                                    // that title, and the generic catch then returns the
                                    // collection without running the batch update.
                                    var updateWorkItem = new UpdateWorkItemInfo()
                                    {
                                        WorkItemId = collection.LinkedWorkItemInfo.WorkItemId,
                                        WorkItemType = collection.LinkedWorkItemInfo.WorkItemType,
                                        WorkItemProperty = (from name in targetLinkInfoCollection
                                                            where name.LinkedWorkItemInfo.WorkItemTitle == collection.LinkedWorkItemInfo.WorkItemTitle
                                                            select name.LinkedWorkItemInfo.WorkItemPropertiesCollection).SingleOrDefault()
                                    };

                                    WorkItemProperties deleteProperty = null;
                                    // If no request entry has the created item's title,
                                    // WorkItemProperty is null and this loop throws
                                    // NullReferenceException, which also ends in the generic
                                    // catch.
                                    foreach (WorkItemProperties property in updateWorkItem.WorkItemProperty)
                                    {
                                        DebugLogger.LogInfo(
                                            $"WI id :: {collection.LinkedWorkItemInfo.WorkItemId}  property:: " + property.PropertyName + " , has data ::" + (string.IsNullOrEmpty(property.PropertyValue) ? "false" : "true"));
                                        // Test steps cannot go through the batch field update.
                                        // They are written separately through CreateTestCaseStep,
                                        // and the property is then removed from the update.
                                        if (property.ReferenceName == "Microsoft.VSTS.TCM.Steps")
                                        {
                                            // The Steps value is expected to be JSON for a list of
                                            // TestCasesStep. Text that is not valid JSON throws
                                            // and ends the whole call in the generic catch.
                                            var testCaseStepJsonData =
                                              JsonConvert
                                                  .DeserializeObject<List<TestCasesStep>>(property.PropertyValue);

                                            // The steps are written for the created item's id
                                            // before the batch update runs.
                                            var testCaseStepCreate = persistenceServer.ServerElements.CreateTestCaseStep(updateWorkItem.WorkItemId, testCaseStepJsonData);
                                            // The property is only remembered here and removed
                                            // after the loop, which keeps the collection unchanged
                                            // while foreach walks it.
                                            deleteProperty = property;
                                            // Only the first Steps property is handled per item.
                                            break;
                                        }
                                    }

                                    if (deleteProperty != null)
                                    {
                                        updateWorkItem.WorkItemProperty.Remove(deleteProperty);
                                    }
                                    updateWorkItemCollection.Add(updateWorkItem);
                                }
                            }
                            else if (result.OperationStatus == OperationStatusTypes.Failed)
                            {
                                // A Failed link result stops the loop with a fixed read-only-field
                                // fault. Items already created for earlier entries do not reach
                                // the batch update.
                                DebugLogger.LogError(result.Tag as string);
                                exceptionDetails = new ExceptionDetails()
                                                   {
                                                       Details = "A work item cannot be created/updated because it has required field(s) where default values are not allowed.",
                                                       Status = (int)WAStatusCode.OdataReadOnlyFieldForHyperlinking
                                                   };
                                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                            }
                            else
                            {
                                var exception = result.ExceptionObject as TfsWorkItemException;
                                if (exception != null)
                                {
                                    if (!string.IsNullOrEmpty(exception.ExceptionCode))
                                    {
                                        //// http://msdn.microsoft.com/en-us/library/bb385842.aspx#RelLinks
                                        if (exception.ExceptionCode == "TF26196"
                                            || exception.ExceptionCode == "TF201033")
                                        {
                                            exceptionDetails.Status = (int)WAStatusCode.LinkingFailedReadonly;
                                        }
                                        else
                                            if (exception.ExceptionCode == "TF237099")
                                        {
                                            exceptionDetails.Status = (int)WAStatusCode.LinkingFailedCircular;
                                        }
                                    }
                                    else
                                    {
                                        switch (exception.ExceptionType)
                                        {
                                            case LinkExceptionType.AddLinkAlreadyExists:
                                                exceptionDetails.Status = (int)WAStatusCode.LinkingFailedDuplicationNotAllowed;
                                                break;
                                            case LinkExceptionType.Unauthorized:
                                                exceptionDetails.Status = (int)WAStatusCode.LinkingFailedReadonly;
                                                break;
                                            case LinkExceptionType.AddLinkExtraParent:
                                                exceptionDetails.Status = (int)WAStatusCode.LinkingFailedDuplicationNotAllowed;
                                                break;
                                            case LinkExceptionType.LinkTypeNotFound:
                                                exceptionDetails.Status = (int)WAStatusCode.LinkingFailedLinkTypeNotFound;
                                                break;
                                            case LinkExceptionType.AddLinkDisabledType:
                                                exceptionDetails.Status = (int)WAStatusCode.LinkingFailedInvalidLinkType;
                                                break;
                                            case LinkExceptionType.AddLinkCannotLinkToSelf:
                                                exceptionDetails.Status = (int)WAStatusCode.LinkingFailedInvalidLinkPair;
                                                break;
                                        }
                                    }

                                    exceptionDetails.Details = result.ExceptionObject == null ? result.Message : exception.ExceptionMessage;
                                }

                                DebugLogger.LogError(exceptionDetails.Details);
                                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.Unauthorized);
                            }
                        }
                        // All created items are updated in one batch, without the revision check
                        // or config parameter values.
                        updateWorkItemCollection = UpdateBatchWorkItem(updateWorkItemCollection, false,false);
                    }
                    else
                    {
                        DebugLogger.LogDebug("targetLinkInfoCollection is either null or empty");
                    }
                }

            }
            catch (WebFaultException<ExceptionDetails> exception)
            {
                throw exception;
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }
            DebugLogger.LogEnd(nameof(ProjectService), nameof(CreateMultipleLinksToNewWorkItem));
            return updateWorkItemCollection;
        }
        #endregion Update batch workitems

        #region  Delete link by ids

        /// <summary>
        /// Deletes links from the item dwid, either on the server element when
        /// deleteLinkFromWorkItem is true or through the file's linkable repository otherwise. It
        /// returns true only on a Success result, and with no try block, exceptions reach the
        /// caller.
        /// </summary>
        public bool DeleteLink(string dwid, LinkInfoParam linkInfoParam, FileType fileType, bool deleteLinkFromWorkItem)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(DeleteLink));

            bool result = false;

            OperationResult operationResult;

            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
                DebugLogger.LogEnd(nameof(ProjectService), nameof(DeleteLink));
                // No server gives false, the same value as a failed deletion in the repository
                // branch.
                return false;
            }

            if (deleteLinkFromWorkItem)
            {
                // Links are removed on the work item itself when deleteLinkFromWorkItem is true,
                // and from the file's link store otherwise.
                var workItem = persistenceServer.ServerElements[dwid] as IServerElement;

                if (workItem != null)
                {
                    // When the work item cannot be found, nothing is deleted and false is returned
                    // without an error.
                    operationResult = workItem.DeleteLinks(linkInfoParam.LinkIds, linkInfoParam.LinkType);

                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        result = true;
                    }
                    else
                    {
                        var message = "Failed to delete link on server";

                        // Without an exception object, only the server message is sent. With one,
                        // its message is appended to the generic text.
                        if (operationResult.ExceptionObject == null)
                        {
                            message = operationResult.Message;
                        }
                        else
                        {
                            message += operationResult.ExceptionObject.Message;
                        }

                        DebugLogger.LogError(message);

                        // A server-side failure is thrown as a CustomWebServiceException, while a
                        // repository-side failure below only returns false.
                        throw new CustomWebServiceException(WAStatusCode.OperationCompletedWithError, message);
                    }
                }
            }
            else
            {
                var tokenKey = HttpContext.Current.Request.Headers["tokenkey"];

                var linkableRepository = BalCommonUtility.GetLinkableRepository(persistenceServer, tokenKey, fileType);

                // The repository is used without a null check, and dwid goes through
                // Convert.ToInt32, so non-numeric text throws FormatException to the caller.
                operationResult = linkableRepository.DeleteLink(Convert.ToInt32(dwid), linkInfoParam.LinkIds);

                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    result = true;
                }
            }

            DebugLogger.LogEnd(nameof(ProjectService), nameof(DeleteLink));

            return result;
        }

        #endregion  Delete link by ids

        #endregion Public methods  

        #region Private methods      
        /// <summary>
        /// This method will get the WorkItemInfoCollection from input collecion
        /// In input collecion, attribute like work item type, statecode etc. will not be parpulated, Only WorkItemId will be available
        /// </summary>
        /// <param name="inputWorkItemInfoCollection"> Input work item collection</param>
        /// <param name="isCheckForModules"></param>
        /// <param name="supportedfiletypes"></param>
        /// <returns></returns>
        public WorkItemInfoCollection GetWorkItemsInfoCollection(WorkItemInfoCollection inputWorkItemInfoCollection, bool isCheckForModules, string supportedfiletypes, bool withPagesInfo, bool shouldGetUpdateId, bool useCacheUpdates, bool unsortedWorkItem)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetWorkItemsInfoCollection));

            var workItemInfoCollection = new WorkItemInfoCollection();
            var workItemProperties = HttpContext.Current.Request.Headers["workItemProperties"];

            // No try block is used, so exceptions from the repository or the cache call reach the
            // caller.
            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                var workItemIds = new List<int>();
                var projectRepository = new ProjectRepository(persistenceServer);
                // Only ids are taken from the input. The other fields are expected to be filled by
                // the query.
                workItemIds = GetWorkItemIdsFromWorkItemInfoCollection(inputWorkItemInfoCollection);
                // The input collection is passed along with the ids, together with the paging,
                // update id, cache and sort flags, unchanged.
                workItemInfoCollection = projectRepository.GetWorkItemFromQuery(workItemIds, inputWorkItemInfoCollection, withPagesInfo, shouldGetUpdateId, useCacheUpdates, unsortedWorkItem);
                // Type and file type are set after the query, and only the supported file types
                // given by the caller are considered.
                projectRepository.SetWorkItemTypeAndFileType(workItemInfoCollection, isCheckForModules, supportedfiletypes);

                // The cache call receives the collection after type and file type have been set on
                // it.
                new BaselineService().CacheWorkItemInfos(workItemInfoCollection);
            }

            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetWorkItemsInfoCollection));

            return workItemInfoCollection;
        }

        private List<int> GetWorkItemIdsFromWorkItemInfoCollection(WorkItemInfoCollection workItemInfoCollection)
        {
            // A null or empty input gives an empty id list, not null.
            if (workItemInfoCollection == null || workItemInfoCollection.Count == 0)
            {
                return new List<int>();
            }

            // The list is sized to the input count, and order and duplicates are kept.
            var wiids = new List<int>(workItemInfoCollection.Count);
            foreach (var wiInfo in workItemInfoCollection)
            {
                // For example, entries with ids 5, 9 and 5 give [5, 9, 5].
                wiids.Add(wiInfo.WorkItemId);
            }

            return wiids;
        }

        /// <summary>
        /// Filters the given ids through ProjectRepository.GetValidWorkItemsIds and returns the
        /// result. A missing server is a fault whose ExceptionDetails carries only a Status.
        /// </summary>
        public List<int> GetValidWorkItemsIds([FromBody] List<int> wids)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetValidWorkItemsIds));
            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            var result = new List<int>();
            if (persistenceServer == null)
            {
                DebugLogger.LogError("Persistance Server is Null.");
                var details = new ExceptionDetails()
                {
                    Status = (int)WAStatusCode.OperationFailed
                };
                // This path writes a fixed debug text instead of calling LogEnd.
                DebugLogger.LogDebug("ProjectService.GetValidWorkItemsIds::End");
                // A null persistence server is reported as HTTP 500 with status OperationFailed.
                throw new WebFaultException<ExceptionDetails>(details, HttpStatusCode.InternalServerError);
            }

            var projectRepository = new ProjectRepository(persistenceServer);
            result = projectRepository.GetValidWorkItemsIds(wids);
            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetValidWorkItemsIds));
            return result;
        }

        /// <summary>
        /// Builds a WorkItemInfo for each requested work item revision. Distinct ids are fetched
        /// together with their revisions. Each request entry found on the server then gets fields,
        /// layout, properties, test case step HTML, attachments and links as fetchLevel allows,
        /// with update lookups run on side tasks. Linked items and assigned-to display names are
        /// resolved in batch afterwards, and the collection is cached. Exceptions are logged, and
        /// whatever was built is returned.
        /// </summary>
        public WorkItemInfoCollection GetWorkItemsInfoCollectionByRevisions(WorkItemInfoCollection collection, ServerElementFetchLevel fetchLevel = ServerElementFetchLevel.AllProps, 
            bool doNotGetAssignedToDetails = false, 
            bool withPagesInfo = false, 
            bool setWorkItemUpdateIdProp = true,
            bool setUpdateIdRevisedDate =false)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetWorkItemsInfoCollectionByRevisions));

            // Timing here uses a Stopwatch, unlike the DateTime.Now ticks used by most other
            // methods in this class.
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            var workItemInfoCollection = new WorkItemInfoCollection();
            // Maps each built WorkItemInfo to its raw assigned-to text, for the display-name
            // lookup after the loop.
            var assignedToUsers = new Dictionary<WorkItemInfo, string>();
            var workItemProperties = HttpContext.Current.Request.Headers["workItemProperties"];
            try
            {
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    var workitemids = new List<int>();
                    var revisionNumbers = new List<int>();
                    // Pairs of work item id and update id, used for the single batch link lookup.
                    var workItemUpdateIds = new List<Tuple<int, int>>();
                    // Plain ids that came with an update id, used to pick the link source for each
                    // item.
                    var workItemUpdateIdsList = new List<int>();
                    // Only the first entry for each work item id is kept. workitemids and
                    // revisionNumbers are filled together, so position i in one matches position i
                    // in the other.
                    foreach (var info in collection)
                    {
                        // For example, request entries (7, rev 3), (7, rev 5) and (8, rev 1) fetch
                        // item 7 at revision 3 and item 8 at revision 1. The revision 5 request
                        // for item 7 is not fetched.
                        if (!workitemids.Exists(id => id == info.WorkItemId))
                        {
                            workitemids.Add(info.WorkItemId);
                            revisionNumbers.Add(info.RevisionNumber);
                            // Only ids that carry a positive update id go into the update-id
                            // lists. Those ids later take their links from the batch fetched by
                            // update id instead of from the element's own link list.
                            if (info.WorkItemUpdateId > 0)
                            {
                                // Only the first request entry for an id can register an update
                                // id, because later repeats are skipped by the Exists check.
                                workItemUpdateIds.Add(new Tuple<int, int>(info.WorkItemId, info.WorkItemUpdateId));
                                workItemUpdateIdsList.Add(info.WorkItemId);
                            }
                        }
                    }

                    var directRelatedWiIds = new List<WorkItemDirectLinksInfo>();
                    // Collects every link target id across all items, duplicates included, for a
                    // single related-item fetch after the loop.
                    var linkedWorkItemIds = new List<int>();
                    var projectRepository = new ProjectRepository(persistenceServer);
                    // The two arrays are passed side by side, so their order and length must stay
                    // aligned.
                    var serverElements = projectRepository.GetWorkItemsByRevisions(workitemids.ToArray(), revisionNumbers.ToArray());
                    var listWorkItemType = new List<string>();
                    // Layout info is fetched once per distinct work item type rather than once per
                    // item. The indexer below assumes every element's type is present as a key.
                    listWorkItemType = serverElements.Select(t => t.Type).Distinct().ToList();
                    // GetWorkItemsLayoutInfos is this class's own method. It resolves the server
                    // again and reads the tokenkey header, so it needs the current HTTP request.
                    var workItemsLayoutInfos = GetWorkItemsLayoutInfos(listWorkItemType, withPagesInfo);

                    // The mapping is read for FileType.Default through its name string.
                    var workItemMapping = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.Default.ToString());
                    // The repository is built once here and reused for every item whose context
                    // section marks it as not live.
                    var varManagementRepo = new VariantManagementRepository(persistenceServer, workItemMapping, Web.Common.Entities.RevisionLink.RevWIFieldsDetailMode.VersionedList);

                    // Links for all items with update ids are fetched in one call before the loop,
                    // so the loop only looks them up.
                    var workItemLinksInBatch = persistenceServer.ServerElements.GetWorkItemLinksByUpdateId(workItemUpdateIds);
                    

                    // A request that repeats an id produces one output per entry, each built from
                    // the single element fetched for that id, so the repeats come out at the first
                    // requested revision.
                    foreach (var info in collection)
                    {
                        // The loop runs over the request collection rather than the fetched
                        // elements. Ids the server did not return are silently left out of the
                        // result.
                        var serverElement = serverElements.Find(el => el.Id == info.WorkItemId);
                        if (serverElement != null)
                        {
                            // Revision 1 uses CreatedDate. This date is also the cutoff for
                            // deciding which links were live at that revision.
                            var revisedDate = serverElement.Revision > 1 ? serverElement.ChangedDate : serverElement.CreatedDate;
                            // The title is HTML-encoded, so "A<B" becomes "A&lt;B". RevisedDate
                            // uses the invariant pattern MM/dd/yyyy HH:mm:ss, with a 24-hour
                            // clock.
                            var workItemInfo = new WorkItemInfo
                            {
                                WorkItemId = serverElement.Id,
                                RevisionNumber = serverElement.Revision,
                                WorkItemTitle = WebUtility.HtmlEncode(serverElement.Title),
                                WorkItemType = serverElement.Type,
                                RevisedDate = revisedDate.ToString(CultureInfo.InvariantCulture),
                                RevisedBy = serverElement.Revision > 1 ? serverElement.ChangedBy : serverElement.CreatedBy,
                                Reason = serverElement.Reason,
                                State = serverElement.State,
                                AreaPath = serverElement.AreaPath,
                                Iteration = serverElement.IterationPath,
                                WorkItemLayoutInfo = workItemsLayoutInfos[serverElement.Type]
                            };

                            if (setWorkItemUpdateIdProp)
                            {
                                // An update id sent by the caller wins. The element's own update
                                // id is used only when the caller sent 0 or less.
                                workItemInfo.WorkItemUpdateId = info.WorkItemUpdateId > 0 ? info.WorkItemUpdateId : serverElement.UpdateId;
                            }
                            else
                            {
                                // With setWorkItemUpdateIdProp false, the update id is zeroed,
                                // which also keeps the update lookup task below from starting.
                                workItemInfo.WorkItemUpdateId = 0;
                            }

                            UpdateInfo updateInfo = null;
                            Task<UpdateInfo> task = null;
                            // The update lookup starts on a separate task so it overlaps with the
                            // property and link work below. updateInfo must not be read until the
                            // task is waited on further down.
                            if (setUpdateIdRevisedDate && workItemInfo.WorkItemUpdateId > 0)
                            {
                                //For validation purpose in smart report for overview
                                task = new Task<UpdateInfo>(() =>
                                {
                                    // The task writes the captured local updateInfo. The loop
                                    // reads it only after task.Wait, which makes the written value
                                    // visible to this thread.
                                    updateInfo = persistenceServer.ServerElements.GetUpdate(workItemInfo.WorkItemId, workItemInfo.WorkItemUpdateId);
                                    return updateInfo;
                                });
                                // If the lookup throws, task.Wait rethrows it wrapped in an
                                // AggregateException. The outer catch logs it, ending the whole
                                // loop with the items built so far.
                                task.Start(); 
                            }

                            // A null AssignedTo value makes ToString throw. The outer catch then
                            // stops the loop, so later items, display names and caching are all
                            // skipped.
                            var user = serverElement.Properties["System.AssignedTo"].Value.ToString();
                            workItemInfo.AssignedTo = user;

                            // This is a flag test: layout info is rebuilt from the element only
                            // when the WorkItemLayout bit is set in fetchLevel. Otherwise the
                            // per-type layout assigned above is kept.
                            if ((fetchLevel & ServerElementFetchLevel.LayoutInfo) == ServerElementFetchLevel.LayoutInfo)
                            {
                                workItemInfo.WorkItemLayoutInfo = serverElement.GetWorkItemLayoutInfo(true);
                            }

                            // The batch link entry is looked up for every item but used only for
                            // items sent with an update id.
                            var workItemLink = workItemLinksInBatch.Find(wilink => wilink.WorkItemId == info.WorkItemId);

                            // Property copying is delegated to BalCommonUtility, which receives
                            // the fetched element, the request entry and the output info along
                            // with fetchLevel.
                            BalCommonUtility.SetWorkItemPropertiesInWorkItemInfo(serverElement, info, workItemInfo, fetchLevel);

                            // The exact type name "Test Case" decides whether the step and
                            // parameter HTML is merged into the Steps page.
                            if (workItemInfo.WorkItemType == "Test Case")
                            {
                                // Steps are fetched for the same revision as the element, so the
                                // HTML matches that revision.
                                var testCaseDetails = persistenceServer.ServerElements.GetTestCaseSteps(serverElement.Id, serverElement.Revision);
                                if (testCaseDetails != null)
                                {
                                    var stepHtml = CommonUtility.GetHtmlOfTestCaseFieldForRevision(testCaseDetails);
                                    var parameterHtml = CommonUtility.GenerateHtmlOfTestCaseParameterField(testCaseDetails);
                                    if (!string.IsNullOrEmpty(stepHtml) || !string.IsNullOrEmpty(parameterHtml))
                                    {
                                        var pages = workItemInfo.WorkItemLayoutInfo.Pages;
                                        // Both the step and parameter groups hang off a page
                                        // titled "Steps". If the layout has no such page, neither
                                        // is added.
                                        var steps = pages.Find(p => p.Title == "Steps");
                                        if (steps != null)
                                        {
                                            var data = string.Empty;
                                            if (!string.IsNullOrEmpty(stepHtml))
                                            {
                                                var stepGroups = steps.FieldGroups;
                                                var stepsGroup = stepGroups.Find(f => f.Title == "Steps");
                                                // A missing Steps group is created as a read-only
                                                // HTML field, so the page always has a place to show
                                                // the step data.
                                                if (stepsGroup == null)
                                                {
                                                    stepsGroup = new WorkItemFieldsGroupInfo();
                                                    stepsGroup.Title = "Steps";
                                                    stepsGroup.Properties = new WorkItemPropertiesCollection();
                                                    stepsGroup.Properties.Add(new WorkItemProperties()
                                                        {
                                                            DataType = "Html",
                                                            IsReadOnly = true,
                                                            PropertyName = "Steps",
                                                            ReferenceName = "Microsoft.VSTS.TCM.Steps",
                                                            Numbering = Numbering.None
                                                        });

                                                    steps.FieldGroups.Add(stepsGroup);
                                                }

                                                data = stepHtml;
                                                // The cleanup runs in this order: a break right
                                                // before a paragraph close is dropped first, then
                                                // all <P> and </P> tags are removed. For example,
                                                // "<P>a<BR/></P><P>b</P>" becomes "ab". The
                                                // replacements are case-sensitive, so "<p>" is left
                                                // untouched.
                                                data = data.Replace("<BR/></P>", "</P>");
                                                data = data.Replace("<P>", "");
                                                data = data.Replace("</P>", "");
                                                WorkItemProperties stepsProperty = null;
                                                if (workItemInfo.WorkItemPropertiesCollection != null &&
                                                    workItemInfo.WorkItemPropertiesCollection.Count > 0)
                                                {
                                                    // An existing property must match both the display
                                                    // name and the reference name.
                                                    stepsProperty =
                                                        workItemInfo.WorkItemPropertiesCollection.Find(
                                                            p =>
                                                            p.PropertyName == "Steps" &&
                                                            p.ReferenceName == "Microsoft.VSTS.TCM.Steps");
                                                }

                                                // When no Steps property exists, the whole
                                                // properties collection is replaced with a new one
                                                // that holds only Steps. Any properties set earlier
                                                // on this item are dropped at that point.
                                                if (stepsProperty == null)
                                                {
                                                    workItemInfo.WorkItemPropertiesCollection = new WorkItemPropertiesCollection();
                                                    // The new Steps property gets an empty
                                                    // TestCaseFields object.
                                                    var fieldInfo = new TestCaseFields();

                                                    workItemInfo.WorkItemPropertiesCollection.Add(new WorkItemProperties()
                                                        {
                                                            DataType = "Html",
                                                            PropertyName = "Steps",
                                                            ReferenceName = "Microsoft.VSTS.TCM.Steps",
                                                            PropertyValue = data, 
                                                            TestCaseFields = fieldInfo
                                                        });
                                                }
                                                else
                                                {
                                                    stepsProperty.PropertyValue = data;
                                                }
                                            }

                                            // Parameter values go into the same Steps page, under
                                            // a group titled "Parameter values". The group is
                                            // created when missing.
                                            if (!string.IsNullOrEmpty(parameterHtml))
                                            {
                                                var parameterValueGroup = steps.FieldGroups;
                                                var parameterGroup = parameterValueGroup.Find(f => f.Title == "Parameter values");
                                                if (parameterGroup == null)
                                                {
                                                    parameterGroup = new WorkItemFieldsGroupInfo();
                                                    parameterGroup.Title = "Parameter values";
                                                    parameterGroup.Properties = new WorkItemPropertiesCollection();
                                                    parameterGroup.Properties.Add(new WorkItemProperties()
                                                        {
                                                            DataType = "Html",
                                                            IsReadOnly = true,
                                                            PropertyName = "Parameter values",
                                                            ReferenceName = "Microsoft.VSTS.TCM.Parameters",
                                                            Numbering = Numbering.None
                                                        });
                                                    steps.FieldGroups.Add(parameterGroup);
                                                }
                                                // Parameter HTML gets the same three replacements as
                                                // the step HTML.
                                                data = parameterHtml;
                                                data = data.Replace("<BR/></P>", "</P>");
                                                data = data.Replace("<P>", "");
                                                data = data.Replace("</P>", "");
                                                // This search assumes WorkItemPropertiesCollection
                                                // is not null. The steps branch above sets it only
                                                // when step HTML exists.
                                                var parameterProperty =
                                                    workItemInfo.WorkItemPropertiesCollection.Find(
                                                        p =>
                                                        p.PropertyName == "Parameter values" &&
                                                        p.ReferenceName == "Microsoft.VSTS.TCM.Parameters");
                                                if (parameterProperty == null)
                                                {
                                                    workItemInfo.WorkItemPropertiesCollection.Add(new WorkItemProperties()
                                                        {
                                                            DataType = "Html",
                                                            PropertyName = "Parameter values",
                                                            ReferenceName = "Microsoft.VSTS.TCM.Parameters",
                                                            PropertyValue = data
                                                        });
                                                }
                                                else
                                                {
                                                    parameterProperty.PropertyValue = data;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            //// Attachments
                            if ((fetchLevel & ServerElementFetchLevel.Attachments) == ServerElementFetchLevel.Attachments)
                            {
                                // Attachments are copied only when the Attachments bit is set.
                                // Size is formatted by SizeSuffix, and the owning work item id is
                                // stamped on each entry.
                                var attachmentOption = serverElement.Attachments.Count;
                                // Attachments are copied by index, in the element's own order.
                                var attachmentInfos = new List<Web.Common.Entities.AttachmentInfo>();

                                for (var attachmentIndex = 0; attachmentIndex < attachmentOption; attachmentIndex++)
                                {
                                    var attachment = serverElement.Attachments[attachmentIndex];
                                    // AttachedDateTime uses ToString with the current culture,
                                    // unlike the invariant RevisedDate above.
                                    var attachmentInfo = new Web.Common.Entities.AttachmentInfo
                                    {
                                        FileName = attachment.Name,
                                        Uri = attachment.Uri,
                                        Comments = attachment.Comment,
                                        Size = CommonUtility.SizeSuffix(attachment.Length),
                                        AttachedDateTime = attachment.AttachedTime.ToString(),
                                        WorkitemId = serverElement.Id
                                    };

                                    attachmentInfos.Add(attachmentInfo);
                                }

                                workItemInfo.Attachments = attachmentInfos;
                            }

                            //// Links
                            if ((fetchLevel & ServerElementFetchLevel.Links) == ServerElementFetchLevel.Links)
                            {

                                var wiLinkInfo = directRelatedWiIds.Find(linkWi => linkWi.WorkItemId == serverElement.Id);
                                List<BAL.LinkInfo> linkInfos;
                                // An item whose context section is present and marked not live
                                // takes its links from the package's cached link data instead of
                                // from the server links.
                                if (info.ContextSection != null && !info.ContextSection.TagSection.WorkItemInfo.IsLive)
                                {
                                    RevLinksDTO packageBasedCachedLinkedItems = null;
                                    wiLinkInfo = new WorkItemDirectLinksInfo();
                                    wiLinkInfo.WorkItemId = serverElement.Id;
                                    linkInfos = new List<BAL.LinkInfo>();

                                    // The package lookup receives the request entry's context
                                    // section. A null or unsuccessful result leaves this item's
                                    // link list empty.
                                    OperationResult operationResult = varManagementRepo.GetLinkedWorkItemsInPackage(info.ContextSection);
                                    if( (operationResult != null) && (operationResult.OperationStatus == OperationStatusTypes.Success))
                                    {
                                        packageBasedCachedLinkedItems = operationResult.Tag as RevLinksDTO;
                                    }
                                    if ((packageBasedCachedLinkedItems != null) && (packageBasedCachedLinkedItems.LinkedWorkItems != null))
                                    {
                                        // Item1 is the linked item's info and Item2 its link type.
                                        // An empty or null type is reported as Child.
                                        foreach (var linkedWorkItem in packageBasedCachedLinkedItems.LinkedWorkItems)
                                        {
                                            // A linked id is added only once per item, even if the
                                            // package lists it more than once.
                                            if (!(linkInfos.Exists(link => link.RelatedWorkItemId == linkedWorkItem.Item1.WorkItemId)))
                                            {
                                                linkInfos.Add(new BAL.LinkInfo
                                                {
                                                    LinkType = String.IsNullOrEmpty(linkedWorkItem.Item2) ? "Child" : linkedWorkItem.Item2, 
                                                    RelatedWorkItemId = linkedWorkItem.Item1.WorkItemId,
                                                    LinkComments = ""
                                                });
                                                linkedWorkItemIds.Add(linkedWorkItem.Item1.WorkItemId);
                                            }
                                        }
                                    }                                      
                                }
                                else
                                {
                                    if (wiLinkInfo == null)
                                    {
                                        wiLinkInfo = new WorkItemDirectLinksInfo();
                                        wiLinkInfo.WorkItemId = serverElement.Id;
                                        linkInfos = new List<BAL.LinkInfo>();
                                    }
                                    else
                                    {
                                        linkInfos = wiLinkInfo.LinkInfos;
                                    }

                                    // Items sent with an update id use the links recorded for that
                                    // update. Other items filter the element's full link history
                                    // by date.
                                    if(workItemUpdateIdsList.Contains(serverElement.Id))
                                    {
                                        // A missing batch entry or an empty link collection leaves
                                        // this item's link list empty. The element's own links are
                                        // not used instead.
                                        if ( (workItemLink!=null) &&      (workItemLink.WorkItemUpdateIdLinkCollection != null)         && (workItemLink.WorkItemUpdateIdLinkCollection.Count > 0) )
                                        {
                                            for (var index = 0; index < workItemLink.WorkItemUpdateIdLinkCollection.Count; index++)
                                            { 
                                                var currentLink = workItemLink.WorkItemUpdateIdLinkCollection[index];
                                                if (currentLink != null)
                                                {
                                                    linkInfos.Add(new BAL.LinkInfo
                                                        {
                                                            LinkType = currentLink.LinkType,
                                                            RelatedWorkItemId = currentLink.WorkItemId,
                                                            LinkComments = currentLink.Comment
                                                        });
                                                    linkedWorkItemIds.Add(currentLink.WorkItemId);
                                                }

                                            }

                                        }
                                    }
                                    else
                                    {
                                        for (var index = 0; index < serverElement.WorkItemLinks.Count; index++)
                                        {
                                            var currentLink = serverElement.WorkItemLinks[index];
                                            if (currentLink != null)
                                            {
                                                // A link counts when it was never removed, which is
                                                // marked by a RemovedDate year equal to
                                                // DateTime.MaxValue's year, and was added by the
                                                // revised date. It also counts when the revised date
                                                // falls strictly between its added and removed dates.
                                                if ((currentLink.RemovedDate.Year == DateTime.MaxValue.Year && revisedDate >= currentLink.AddedDate) ||
                                                    (revisedDate < currentLink.RemovedDate && revisedDate > currentLink.AddedDate))
                                                {
                                                    // For example, a link added on day 5 and removed on
                                                    // day 10 counts for revised dates after day 5 and
                                                    // before day 10. On day 5 itself it does not count,
                                                    // whereas a link never removed and added on day 5
                                                    // does.
                                                    linkInfos.Add(new BAL.LinkInfo
                                                    {
                                                        LinkType = currentLink.Name,
                                                        RelatedWorkItemId = currentLink.TargetId,
                                                        LinkComments = currentLink.Comment
                                                    });
                                                    linkedWorkItemIds.Add(currentLink.TargetId);
                                                }
                                            }
                                        }
                                    }
                                }                                

                                //// This SET is needed to give data to js
                                wiLinkInfo.LinkInfos = linkInfos;
                                // Every item built while the Links bit is set gets this link info,
                                // so the resolution loop after the main loop can read LinkInfos
                                // without a null check.
                                workItemInfo.WorkItemsDirectLinkInfo = wiLinkInfo;                          
                            }


                            // The task exists only when setUpdateIdRevisedDate is set and an
                            // update id above 0 was chosen for this item.
                            if (task != null)
                            {
                                // The update lookup task must finish before updateInfo is read.
                                // Its revised date then replaces the one set from the element.
                                task.Wait();
                                if (updateInfo!=null)
                                {
                                    // A revised date whose year equals DateTime.MaxValue's year
                                    // means no real date. In that case the element-based value is
                                    // kept.
                                    if (updateInfo.RevisedDate.Year != DateTime.MaxValue.Year)
                                    {
                                        // ToLocalTime uses the server's time zone and treats a
                                        // value of unspecified kind as UTC. The result is written
                                        // with the invariant pattern.
                                        workItemInfo.RevisedDate = updateInfo.RevisedDate.ToLocalTime().ToString(CultureInfo.InvariantCulture);
                                    }
                                }
                            }

                            // The info is added only after any update task has finished, so it is
                            // complete when it enters the collection.
                            workItemInfoCollection.Add(workItemInfo);

                            #region Get users whose display name is empty.
                            try
                            {
                                ////Check if user is not null.
                                if (!string.IsNullOrEmpty(user))
                                {
                                    assignedToUsers.Add(workItemInfo, user);
                                }
                            }
                            catch (Exception ex)
                            {
                                DebugLogger.LogError(ex);
                            }
                            #endregion
                        }
                    }

                    if ((fetchLevel & ServerElementFetchLevel.Links) == ServerElementFetchLevel.Links)
                    {
                        //// Get related workitems
                        var relatedWorkItemInfos = projectRepository.GetWorkItems(linkedWorkItemIds, withPagesInfo);
                        // A null result here leaves every LinkedWorkItemInfo unset.
                        if (relatedWorkItemInfos != null)
                        {
                            foreach (var workItemInfo in workItemInfoCollection)
                            {
                                var wiLinkInfo = workItemInfo.WorkItemsDirectLinkInfo;
                                foreach (var linkInfo in wiLinkInfo.LinkInfos)
                                {
                                    // A target not found among the fetched infos leaves
                                    // LinkedWorkItemInfo null for that link.
                                    linkInfo.LinkedWorkItemInfo =
                                        relatedWorkItemInfos.Find(li => li.WorkItemId == linkInfo.RelatedWorkItemId);
                                }
                            }
                        }
                    }

                    //// Get display names
                    if (!doNotGetAssignedToDetails)
                    {
                        try
                        {
                            // Distinct removes repeated names, so a user assigned to several items
                            // is looked up once.
                            var users = assignedToUsers.Values.Distinct().ToArray();
                            // Display names are looked up in one call for all distinct assigned-to
                            // names, not once per item.
                            if (users != null && users.Count() > 0)
                            {
                                var tfsUserInfoCollection = persistenceServer.GetTfsUsersByDisplayNames(users);
                                if (tfsUserInfoCollection != null && tfsUserInfoCollection.Count() > 0)
                                {
                                    // Names are matched case-insensitively, with ToLower on both
                                    // sides. A server user whose DisplayName is null throws, and
                                    // the catch below then leaves the remaining names unresolved.
                                    foreach (var user in assignedToUsers)
                                    {
                                        //// Get tfsUser data from the list by displayName in already fetched tfs users list.
                                        var tfsUser = tfsUserInfoCollection.Find(u => user.Value.ToLower() == u.DisplayName.ToLower());

                                        //// Check if tfsUser is not null then assign the workItemInfo for assignedTo user
                                        if (tfsUser != null)
                                        {
                                            var workItemInfo = user.Key; //// gets the work Item Info for given user field
                                            // The raw assigned-to value is replaced by the server
                                            // display name, account name and email of the matched
                                            // user.
                                            workItemInfo.AssignedTo = tfsUser.DisplayName;
                                            workItemInfo.AccountName = tfsUser.AccountName;
                                            workItemInfo.AccountEmailAddress = tfsUser.EmailAddress;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex);
                        }
                    }

                    // The finished collection is cached, including any display names resolved
                    // above.
                    new BaselineService().CacheWorkItemInfos(workItemInfoCollection);
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            // Stopwatch.Elapsed gives Minutes, Seconds and Milliseconds as parts, not totals.
            stopWatch.Stop();
            DebugLogger.LogInfo("Time taken to get my requests is: " + stopWatch.Elapsed.Minutes + "mins and " + stopWatch.Elapsed.Seconds + "secs and " + stopWatch.Elapsed.Milliseconds);

            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetWorkItemsInfoCollectionByRevisions));

            return workItemInfoCollection;
        }

        /// <summary>
        /// Finds work items whose title contains the given text by inserting it into the title
        /// query, then sets type and file type and caches the result. Any failure leaves null.
        /// </summary>
        public WorkItemInfoCollection GetWorkItemsByTitle(string title, bool isCheckForModules, string supportedfiletypes, bool useCacheUpdates)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetWorkItemsByTitle));

            long ticks = DateTime.Now.Ticks;
            // Null is returned, not an empty collection, when the server is missing or an
            // exception is caught.
            WorkItemInfoCollection workItemInfoCollection = null;

            try
            {
                //// Log request ingo 
                BALCommon.LogRequestInfo();

                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    var projectRepository = new ProjectRepository(persistenceServer);
                    // Single quotes in the title are doubled so the value stays inside the quoted
                    // WIQL literal. For example, O'Neil becomes O''Neil. A null title formats to
                    // an empty string, so the query becomes CONTAINS ''.
                    string queryString = CONST_WORK_ITEM_QUERY_BY_TITLE.Replace("@title", string.Format("{0}", title?.Replace("'", "''")));
                    // Only @title is replaced, and @project is left in the text as is. The
                    // two-argument GetWorkItems overload takes the query text and useCacheUpdates.
                    workItemInfoCollection = projectRepository.GetWorkItems(queryString, useCacheUpdates);
                    projectRepository.SetWorkItemTypeAndFileType(workItemInfoCollection, isCheckForModules, supportedfiletypes);

                    new BaselineService().CacheWorkItemInfos(workItemInfoCollection);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            ticks = DateTime.Now.Ticks - ticks;

            DebugLogger.LogInfo("Time taken to get work items from title: (" + title + ") is: " + new DateTime(ticks).Second + "secs.");

            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetWorkItemsByTitle));

            return workItemInfoCollection;
        }


        /// <summary>
        /// Runs a saved query by its Guid and returns its work items with type and file type set,
        /// caching them. Null comes back for a missing server, an unparsable Guid or a caught
        /// exception.
        /// </summary>
        public WorkItemInfoCollection ExecuteQuery(string queryGuid, bool isCheckForModules, string supportedfiletypes, bool transformToList, bool getAssignedToDisplayNames, bool shouldGetUpdateId, bool useCacheUpdates)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(ExecuteQuery));

            long ticks = DateTime.Now.Ticks;
            
            WorkItemInfoCollection workItemInfoCollection = null;

            try
            {
                //// Log request ingo 
                BALCommon.LogRequestInfo();

                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    Guid queryId;
                    var isParsable = Guid.TryParse(queryGuid, out queryId);

                    // A query id that is not a valid Guid returns null without querying.
                    if (isParsable)
                    {
                        var projectRepository = new ProjectRepository(persistenceServer);
                        // transformToList, getAssignedToDisplayNames, shouldGetUpdateId and
                        // useCacheUpdates are forwarded in the same order as this method's
                        // parameters.
                        workItemInfoCollection = projectRepository.GetWorkItems(queryId, transformToList, getAssignedToDisplayNames, shouldGetUpdateId, useCacheUpdates);
                        projectRepository.SetWorkItemTypeAndFileType(workItemInfoCollection, isCheckForModules, supportedfiletypes);

                        new BaselineService().CacheWorkItemInfos(workItemInfoCollection);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            ticks = DateTime.Now.Ticks - ticks;

            // The count is written with ?. so that a null result logs an empty count instead of
            // throwing.
            DebugLogger.LogInfo("Time taken to get:\"" + workItemInfoCollection?.Count + "\" work items from query with guid: (" + queryGuid + ") is: " + new DateTime(ticks).Minute + "Mins and " + new DateTime(ticks).Second + "secs.");

            DebugLogger.LogEnd(nameof(ProjectService), nameof(ExecuteQuery));

            return workItemInfoCollection;
        }

        /// <summary>
        /// Returns detail values for the given work items and field reference names through
        /// ProjectRepository.GetWorkItemsDetails. Failures are logged and the empty collection is
        /// returned.
        /// </summary>
        public UpdateWorkItemCollection GetWorkItemDetails([FromBody] List<int> workItemIds, string refName)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetWorkItemDetails));
            var updateWorkItemCollection = new UpdateWorkItemCollection();
            try
            {
                //// Log request ingo 
                BALCommon.LogRequestInfo();

                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    // A null refName throws when Split is called. The catch logs it, and the empty
                    // collection is returned.
                    var projectRepository = new ProjectRepository(persistenceServer);
                    // References are split only on a comma followed by a space. For example, "A,
                    // B,C" gives "A" and "B,C".
                    var referenceName = new List<string>(refName.Split(new[] { ", " }, StringSplitOptions.None));

                    updateWorkItemCollection = projectRepository.GetWorkItemsDetails(workItemIds, referenceName);
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetWorkItemDetails));

            return updateWorkItemCollection;
        }
        #endregion Private methods      

        #region WI for matched word and date time

        /// <summary>
        /// Finds work items created on the given calendar day by inserting the date text into the
        /// create-date query, then sets type and file type and caches them. Null is returned on any
        /// failure.
        /// </summary>
        public WorkItemInfoCollection GetWorkItemsByCreatDate(int year, int month, int day, bool isCheckForModules, string supportedfiletypes)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetWorkItemsByCreatDate));

            long ticks = DateTime.Now.Ticks;
            // Stays empty when the DateTime constructor throws, so the timing log then shows an
            // empty pair of parentheses.
            string forMatedDate = string.Empty;

            WorkItemInfoCollection workItemInfoCollection = null;

            try
            {
                // An out-of-range year, month or day makes the DateTime constructor throw. The
                // catch below logs it and the method returns null instead of an empty collection.
                var dt = new DateTime(year, month, day);
                forMatedDate = dt.ToShortDateString();

                //// Log request ingo 
                BALCommon.LogRequestInfo();

                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    var projectRepository = new ProjectRepository(persistenceServer);

                    // The date text comes from ToShortDateString, so its format follows the
                    // current thread culture, not a fixed pattern. The server must accept that
                    // culture's short date form for the equality match to find anything.
                    string queryString = CONST_WORK_ITEM_QUERY_BY_CREATEDATE.Replace("@createdate", string.Format("{0}", forMatedDate));
                    // This uses the one-argument GetWorkItems overload, without the
                    // useCacheUpdates flag that GetWorkItemsByTitle passes.
                    workItemInfoCollection = projectRepository.GetWorkItems(queryString);
                    projectRepository.SetWorkItemTypeAndFileType(workItemInfoCollection, isCheckForModules, supportedfiletypes);

                    new BaselineService().CacheWorkItemInfos(workItemInfoCollection);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            ticks = DateTime.Now.Ticks - ticks;

            DebugLogger.LogInfo("Time taken to get work items from create Date: (" + forMatedDate + ") is: " + new DateTime(ticks).Second + "secs.");

            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetWorkItemsByCreatDate));

            return workItemInfoCollection;
        }
        #endregion WI for matched word and date time
        #region work item info

        /// <summary>
        /// Get Work item info collection by list of work item id's
        /// </summary>
        /// <param name="workItemIds"></param>
        /// <returns></returns>
        public WorkItemInfoCollection GetWorkItemsByAsofDateTime([FromBody] int[] workItemIds, [FromBody] string asOfDateTime)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetWorkItemsByAsofDateTime));

            // Filled from several batch tasks. It stays empty on a missing server or an exception.
            var workItemInfo = new WorkItemInfoCollection();
            try
            {
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    // With the invariant culture, numeric date text is read with the month before
                    // the day.
                    var enUSCulture = CultureInfo.InvariantCulture;
                    // The as-of text is parsed with the invariant culture. A string it cannot
                    // parse throws, which the outer catch logs, and the method returns an empty
                    // collection.
                    var asOfDateFormatted = DateTime.Parse(asOfDateTime, enUSCulture);

                    var serverElementGetList = new List<IServerElementBase[]>();
                    var tasks = new List<Task>();

                    // Ids are fetched in batches of at most 50. For example, 120 ids become
                    // batches of 50, 50 and 20.
                    int currentTop = 50;
                    // A null id array throws at Length and is caught below, returning the empty
                    // collection. An empty array makes no batches and no tasks.
                    int count = workItemIds.Length;
                    var workItemIdsGetInBatch = new List<int[]>();

                    ////Make batch of top work items list
                    for (int index = 0; index < count;)
                    {
                        // GetRange takes the smaller of 50 and the remaining count, so the last
                        // batch never reads past the end. With 120 ids, index 100 asks for
                        // Math.Min(50, 20) = 20.
                        var listIds = workItemIds.ToList();
                        var workItemIdList = listIds.GetRange(index, Math.Min(currentTop, workItemIds.Length - index));
                        workItemIdsGetInBatch.Add(workItemIdList.ToArray());
                        // index advances by the full batch size, so the loop ends once it reaches
                        // or passes the array length.
                        index += currentTop;
                    }

                    ////Add tasks
                    for (var index = 0; index < workItemIdsGetInBatch.Count; index++)
                    {
                        var serverElementsToGet = workItemIdsGetInBatch[index];
                        // Each batch becomes its own task. The lambda captures
                        // serverElementsToGet, which is declared inside the loop body, so every
                        // task keeps its own batch.
                        var task = new Task(() =>
                        {
                            // Each batch is fetched as of the parsed date. The two leading flags
                            // and the trailing false are the same for every batch.
                            var serverElementGet = persistenceServer.ServerElements.Get(serverElementsToGet, true, true, asOfDateFormatted, false);
                            // The tasks add to one shared list, so access is serialized. Batches
                            // land in completion order, so the result order need not follow the
                            // input id order.
                            lock (serverElementGetList)
                            {
                                serverElementGetList.Add(serverElementGet);
                            }
                        });
                        // Tasks are created but not started here. Starting and throttling them is
                        // left to CommonUtility.RunTaskPool.
                        tasks.Add(task);
                    }

                    // At most 20 batch fetches run at once. Wait blocks until every batch is done
                    // before the results are read.
                    CommonUtility.RunTaskPool(tasks, 20).Wait();

                    // Results are read only after the wait, when no task is still adding to the
                    // list.
                    foreach (var serverElementGetBatch in serverElementGetList)
                    {
                        for (int index = 0; index < serverElementGetBatch.Length; index++)
                        {
                            // A failure while mapping one element is logged and only that element
                            // is dropped. The rest of the batch is still mapped.
                            try
                            {
                                var serverElement = serverElementGetBatch[index] as IServerElement;
                                // Elements that are not IServerElement are skipped, so the result
                                // can hold fewer entries than the ids requested.
                                if (serverElement == null)
                                {
                                    continue;
                                }

                                // Each info gets the element's own update id and the same
                                // revision-based date rule as elsewhere, written with the
                                // invariant culture.
                                workItemInfo.Add(new WorkItemInfo
                                {
                                    WorkItemId = serverElement.Id,
                                    RevisionNumber = serverElement.Revision,
                                    WorkItemUpdateId = serverElement.UpdateId,
                                    WorkItemTitle = serverElement.Title,
                                    WorkItemType = serverElement.Type,
                                    RevisedDate = serverElement.Revision>1? 
                                    serverElement.ChangedDate.ToString(CultureInfo.InvariantCulture) : serverElement.CreatedDate.ToString(CultureInfo.InvariantCulture),
                                    State = serverElement.State,
                                    AreaPath = serverElement.AreaPath,
                                    Iteration = serverElement.IterationPath
                                });
                            }
                            catch (Exception exception)
                            {
                                DebugLogger.LogError(exception);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetWorkItemsByAsofDateTime));

            return workItemInfo;
        }

        #endregion

        /// <summary>
        /// Add attachment in workitem.
        /// </summary>
        /// <returns>The <see cref="AttachmentInfo"/>.</returns>
        #region work item info
        public Web.Common.Entities.AttachmentInfo AddAttachmentToTheServer(Web.Common.Entities.AttachmentInfo attachmentInfo)
        {
            // Start and end entries use the label AddAttachmentsInworkitem, not this method's
            // name.
            DebugLogger.LogDebug("ProjectService.AddAttachmentsInworkitem::Start");

            Web.Common.Entities.AttachmentInfo attachmentInfoOperationResult = null;

            OperationResult result = new OperationResult(OperationStatusTypes.Failed, null);

            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
                var ex = new ExceptionDetails { Details = "Persistance Server is Null.", Status = (int)WAStatusCode.OperationCompletedWithError };
                DebugLogger.LogDebug("ProjectService.AddAttachmentsInworkitem::End");
                throw new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.NotFound);
            }

            // The base64 content, file name, tag and file type are forwarded as received. Decoding
            // and validation are left to ProjectRepository.AddAttachment.
            var baseString = attachmentInfo.Base64String; //// This is the base64 string
            var fileName = attachmentInfo.FileName; //// Name of the file 
            var tag = attachmentInfo.Tag;
            var fileType = attachmentInfo.FileType;
            var projectRepository = new ProjectRepository(persistenceServer);
            result = projectRepository.AddAttachment(baseString, fileName, tag, fileType);

            if (result.OperationStatus == OperationStatusTypes.Success)
            {
                // Direct cast, so a Success whose tag is not an AttachmentInfo throws
                // InvalidCastException.
                attachmentInfoOperationResult = (Web.Common.Entities.AttachmentInfo)result.Tag;
                DebugLogger.LogDebug("ProjectService.AddAttachmentsInworkitem::End");
                return attachmentInfoOperationResult;
            }
            else
            {
                //// exception occured 
                var exceptionDetails = new ExceptionDetails { Details = result.Message, Status = (int)WAStatusCode.SetAccessOverFileForSitecore };
                // A failure sends the repository message with a dedicated WAStatusCode member in a
                // 404 fault.
                DebugLogger.LogDebug("ProjectService.AddAttachmentsInworkitem::End");
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.NotFound);
            }
        }

        /// <summary>
        /// Delete attachments in workitem
        /// </summary>
        /// <param name="attachmentInfos">Attachment paths</param>
        /// <returns>confirmation status</returns>
        public int DeleteAttachmentInWorkitem(List<Web.Common.Entities.AttachmentInfo> attachmentInfos)
        {
            //// ref: http://msdn.microsoft.com/en-us/library/system.net.httpstatuscode.aspx for error status codes
            //// Default status code

            int updateStatus = -1;

            // The try covers every throw inside it, so a fault raised here, including the one for
            // a missing server, is caught below and replaced by a new 404 fault with a generic
            // message. The client never sees "Persistance Server is Null." from this method.
            try
            {
                DebugLogger.LogDebug("ProjectService.DelAttachmentsInworkitem()::Start");

                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                    var ex = new ExceptionDetails { Details = "Persistance Server is Null.", Status = (int)WAStatusCode.OperationCompletedWithError };
                    DebugLogger.LogDebug("ProjectService.DelAttachmentsInworkitem()::End");
                    throw new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.NotFound);
                }

                // An empty or null list returns -1 without touching the server.
                if (attachmentInfos == null || attachmentInfos.Count == 0)
                {
                    // -1 is returned as a normal value, not a fault.
                    return updateStatus;
                }

                // All attachments are assumed to belong to the work item of the first entry.
                var workItemId = attachmentInfos[0].WorkitemId;
                var wiCol = new[] { workItemId };
                IServerElement workItem;

                ////Get server element
                var workItems = persistenceServer.ServerElements.Get(wiCol);
                // An id the server does not return gives -1 without a fault.
                if (workItems.Length == 0)
                {
                    return updateStatus;
                }

                workItem = workItems[0] as IServerElement;
                if (workItem == null)
                {
                    return updateStatus;
                }

                var projectRepository = new ProjectRepository(persistenceServer);

                ////returned updatstatus will be -1 if any error occures.
                updateStatus = projectRepository.DeleteAttachment(workItem, attachmentInfos);

                // The work item is saved only when the repository did not return -1; a save that
                // fails is reported as -1 too. Success is reported as 0.
                if (updateStatus != -1 && workItem.Save(true).OperationStatus != OperationStatusTypes.Success)
                {
                    // A failed save turns the status into -1, which leads to the fault below.
                    updateStatus = -1;
                }

                if (updateStatus != -1)
                {
                    DebugLogger.LogDebug("ProjectService.DelAttachmentsInworkitem()::End");

                    // A successful deletion returns 0, not the repository's value. For example, a
                    // repository result of 3 still gives 0.
                    return 0;
                }

                // This point is reached only when updateStatus is -1, so Details is always "While
                // Deleting Attachments" here.
                var exceptionDetails = new ExceptionDetails
                {
                    Details = updateStatus == -1 ? "While Deleting Attachments" : updateStatus.ToString(CultureInfo.InvariantCulture),
                    Status = (int)WAStatusCode.OperationCompletedWithError
                };

                DebugLogger.LogDebug("ProjectService.DelAttachmentsInworkitem()::End");
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.NotFound);
            }
            catch (Exception exception)
            {
                //// log exception
                DebugLogger.LogError(exception);

                // updateStatus differs from -1 here only if the save threw after the repository
                // returned. Details then holds that number as text, for example "3".
                var exceptionDetails = new ExceptionDetails
                {
                    Details = updateStatus == -1 ? "While Deleting Attachments" : updateStatus.ToString(CultureInfo.InvariantCulture),
                    Status = (int)WAStatusCode.OperationCompletedWithError
                };

                DebugLogger.LogDebug("ProjectService.DelAttachmentsInworkitem()::End");
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.NotFound);
            }
        }

        /// <summary>
        /// Get list of attachments 
        /// </summary>
        /// <param name="wiId">The id</param>
        /// <returns>list of attachment info </returns>
        public List<Web.Common.Entities.AttachmentInfo> GetAttachments(string wiId)
        {
            DebugLogger.LogDebug("ProjectService.GetAttachments()::Start");

            List<Web.Common.Entities.AttachmentInfo> ret = null;

            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
                var ex = new ExceptionDetails { Details = "Persistance Server is Null.", Status = (int)WAStatusCode.OperationCompletedWithError };
                DebugLogger.LogDebug("ProjectService.GetAttachments()::End");
                throw new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.NotFound);
            }

            var projectRepository = new ProjectRepository(persistenceServer);
            // No try block is used, so a null list from the repository throws at Count and reaches
            // the caller.
            ret = projectRepository.GetAttachments(wiId);

            // An empty attachment list is reported as a 404 fault, not returned as an empty list.
            if (ret.Count > 0)
            {
                DebugLogger.LogDebug("ProjectService.GetAttachments()::End");
                return ret;
            }

            //// exception 
            var exceptionDetails = new ExceptionDetails { Details = "While Getting Attachments", Status = (int)WAStatusCode.OperationCompletedWithError };

            DebugLogger.LogDebug("ProjectService.GetAttachments()::End");
            throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.NotFound);
        }

        #endregion

        #region get attachment content

        /// <summary>
        /// Fetches the content of one attachment through ProjectRepository.GetAttachmentContent. A
        /// failure becomes a 404 fault.
        /// </summary>
        public Web.Common.Entities.AttachmentInfo GetAttachmentContent(Web.Common.Entities.AttachmentInfo attachmentInfos)
        {
            DebugLogger.LogDebug("ProjectService.GetAttachmentContent()::Start");

            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
                var ex = new ExceptionDetails { Details = "Persistance Server is Null.", Status = (int)WAStatusCode.OperationCompletedWithError };
                DebugLogger.LogDebug("ProjectService.GetAttachmentContent()::End");
                throw new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.NotFound);
            }

            var projectRepository = new ProjectRepository(persistenceServer);
            var result = projectRepository.GetAttachmentContent(attachmentInfos);                    
            // On failure, Status carries the OperationStatusTypes value cast to int rather than a
            // WAStatusCode, and Details carries the repository message.
            if (result.OperationStatus == OperationStatusTypes.Success)
            {
                DebugLogger.LogDebug("ProjectService.GetAttachmentContent()::End");
                return (Web.Common.Entities.AttachmentInfo)result.Tag;
            }

            //// exception
            var exceptionDetails = new ExceptionDetails { Details = result.Message, Status = (int)result.OperationStatus };
            DebugLogger.LogDebug("ProjectService.GetAttachmentContent()::End");
            throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.NotFound);
        }

        #endregion
        #region Batch work item creation

        /// <summary>
        /// Create batch work items in sing request.
        /// </summary>
        /// <param name="workItemInfoCollection">work item collection info</param>
        /// <returns>work item collection</returns>
        public WorkItemInfoCollection CreateBatchWorkItem(WorkItemInfoCollection workItemInfoCollection)
        {
            DebugLogger.LogDebug("ProjectService.CreateBatchWorkItem::Start");

            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                var projectRepository = new ProjectRepository(persistenceServer);
                // The parameter variable is reused for the result, so with no server the input
                // collection comes back unchanged.
                workItemInfoCollection = projectRepository.CreateBatchWorkItem(workItemInfoCollection);
            }

            DebugLogger.LogDebug("ProjectService.CreateBatchWorkItem::End");
            return workItemInfoCollection;
        }

        /// <summary>
        /// Batch create work items in single web request.
        /// </summary>
        /// <param name="workItemInfoCollection">work item collection</param>
        /// <returns>work item collection</returns>
        public WorkItemInfoCollection CreateBatchWorkItems(WorkItemInfoCollection workItemInfoCollection)
        {
            var workItemInfoColl = new WorkItemInfoCollection();
            try
            {
                DebugLogger.LogDebug("ProjectService.CreateBatchWorkItems::Start");

                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    // One type is taken per item, in input order, and passed alongside the items.
                    var workItemType = workItemInfoCollection.Select(x => x.WorkItemType).ToList();
                    var projectRepository = new ProjectRepository(persistenceServer);
                    workItemInfoColl = projectRepository.CreateBatchWorkItems(workItemType, workItemInfoCollection);
                }

                DebugLogger.LogDebug("ProjectService.CreateBatchWorkItems::End");
            }
            catch (Exception exception)
            {
                // Exceptions are logged, and the empty collection created at the start is
                // returned.
                DebugLogger.LogError(exception);
            }

            return workItemInfoColl;
        }

        /// <summary>
        /// Update batch work item.
        /// </summary>
        /// <param name="updateWorkItemCollection">workitem collection</param>
        /// <returns>The <see cref="UpdateWorkItemInfo" /></returns>
        public UpdateWorkItemCollection UpdateBatchWorkItem(UpdateWorkItemCollection updateWorkItemCollection, bool checkRevision, bool getConfigParamValues)
        {
            DebugLogger.LogDebug("ProjectService.UpdateBatchWorkItem::Start");
            var workItemInfoColl = new UpdateWorkItemCollection();
            try
            {
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    var projectRepository = new ProjectRepository(persistenceServer);
                    // checkRevision and getConfigParamValues are forwarded unchanged.
                    // CreateMultipleLinksToNewWorkItem calls this method with both false.
                    workItemInfoColl = projectRepository.UpdateBatchWorkItem(updateWorkItemCollection, checkRevision, getConfigParamValues);
                }
            }
            catch
            {
                // throw; rethrows the original exception with its stack trace. The end log entry
                // below is then skipped.
                throw;
            }
            DebugLogger.LogDebug("ProjectService.UpdateBatchWorkItem::End");
            return workItemInfoColl;
        }

        /// <summary>
        /// Update batch work item.
        /// </summary>
        /// <param name="editWorkItemInfo">workitem collection</param>
        /// <returns>The <see cref="EditWorkItemInfo" /></returns>
        public EditWorkItemInfo EditWorkItems(EditWorkItemInfo editWorkItemInfo, bool checkRevision, bool getConfigParamValues)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(EditWorkItems));

            long ticks = DateTime.Now.Ticks;
            var ret = new EditWorkItemInfo();
            try
            {
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    var projectRepository = new ProjectRepository(persistenceServer);
                    ret = projectRepository.EditWorkItemInBatch(editWorkItemInfo, checkRevision, getConfigParamValues);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and an empty EditWorkItemInfo is returned.
                DebugLogger.LogError(ex);
            }

            ticks = DateTime.Now.Ticks - ticks;

            DebugLogger.LogInfo("Time taken to EditWorkItems is: " + new DateTime(ticks).Minute + "mint and " + new DateTime(ticks).Second + "secs.");

            DebugLogger.LogEnd(nameof(ProjectService), nameof(EditWorkItems));

            return ret;
        }

        /// <summary>
        /// Get work item info for work item and fields.
        /// </summary>
        /// <param name="requestData">request payload.</param>
        /// <param name="getConfigureParam">to get customer field info</param>
        /// <param name="tzoffset">time zone offset value</param>
        /// <returns>update work item collection</returns>
        public UpdateWorkItemCollection GetWorkItemWithHtmlFields(UpdateWorkItemCollection requestData, bool getConfigureParam, float tzoffset)
        {
            DebugLogger.LogDebug("ProjectService.GetWorkItemWithHtmlFields::Start");
            OperationResult result = null;
            UpdateWorkItemCollection ret = null;
            try
            {
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    var projectRepository = new ProjectRepository(persistenceServer);
                    result = projectRepository.GetWorkItemWithFields(requestData, getConfigureParam, tzoffset);                    
                }

                DebugLogger.LogDebug("ProjectService.GetWorkItemWithHtmlFields::End");
            }
            catch (Exception exception)
            {
                throw exception;
            }

            // Error and GeneralException results become 404 faults when the tag holds
            // ExceptionDetails or an Exception. A tag of any other kind, or no result (no
            // persistence server, or no work item ids), returns null.
            if (result != null && (result.OperationStatus == OperationStatusTypes.Failed || result.OperationStatus == OperationStatusTypes.Failed))
            {
                // ExceptionDetails found in the tag are sent unchanged in a 404 fault.
                if (result.Tag is ExceptionDetails)
                {
                    //// tfs exception 
                    var exceptionDetails = result.Tag as ExceptionDetails;
                    DebugLogger.LogDebug(exceptionDetails);
                    throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.NotFound);
                }
                else if (result.Tag is Exception)
                {
                    //// Other type of exception                     
                    var exception = result.Tag as Exception;
                    DebugLogger.LogDebug(exception);
                    // A plain Exception in the tag is wrapped with its message and
                    // OperationCompletedWithError.
                    var exceptionDetails = new ExceptionDetails { Details = exception.Message, Status = (int)WAStatusCode.OperationCompletedWithError };
                    throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.NotFound);
                }
            }
            else if (result != null)
            {
                // A result that did not fail returns its tag as an UpdateWorkItemCollection, or
                // null when the tag is some other type.
                ret = result.Tag as UpdateWorkItemCollection;
            }

            return ret;
        }

        /// <summary>
        /// Fetch work item info for fields.
        /// </summary>
        /// <param name="requestData">request payload.</param>
        /// <param name="getConfigureParam">to get customer field info</param>
        /// <param name="tzoffset">time zone offset value</param>
        /// <returns>update work item collection</returns>
        public UpdateWorkItemCollection GetWorkItemFieldsByWorkItemId(UpdateWorkItemCollection requestData, bool getConfigureParam, float tzoffset)
        {
            DebugLogger.LogDebug("ProjectService.GetWorkItemFieldsByWorkItemId::Start");
            OperationResult result = null;
            UpdateWorkItemCollection ret = null;
            try
            {
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    var projectRepository = new ProjectRepository(persistenceServer);
                    result = projectRepository.GetWorkItemFieldsByWorkItemIds(requestData, getConfigureParam, tzoffset);
                }
                
                // Here the result is examined inside the try, so the faults thrown below pass
                // through the catch, are rethrown from there, and skip the end log entry.
                if (result != null && (result.OperationStatus == OperationStatusTypes.Failed || result.OperationStatus == OperationStatusTypes.Failed))
                {
                    if (result.Tag is ExceptionDetails)
                    {
                        //// tfs exception 
                        var exceptionDetails = result.Tag as ExceptionDetails;
                        DebugLogger.LogDebug(exceptionDetails);
                        throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.NotFound);
                    }
                    else if (result.Tag is Exception)
                    {
                        //// Other type of exception                     
                        var exception = result.Tag as Exception;
                        DebugLogger.LogDebug(exception);
                        var exceptionDetails = new ExceptionDetails { Details = exception.Message, Status = (int)WAStatusCode.OperationCompletedWithError };
                        throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.NotFound);
                    }
                }
                else if (result != null)
                {
                    ret = result.Tag as UpdateWorkItemCollection;
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
            DebugLogger.LogDebug("ProjectService.GetWorkItemFieldsByWorkItemId::End");
            return ret;
        }
        #endregion

        /// <summary>
        /// Caches the given work item infos through BaselineService and reports Success.
        /// OperationCompletedWithError is returned when no server exists, when the collection is
        /// null or empty, or when an exception is caught.
        /// </summary>
        public WAStatusCode SetWorkItemExistingRevInfoInCache(WorkItemInfoCollection wiInfoCollection)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(SetWorkItemExistingRevInfoInCache));

            try
            {
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                    // This early return skips the end log entry.
                    return WAStatusCode.OperationCompletedWithError;
                }

                // A null or empty collection caches nothing and returns
                // OperationCompletedWithError.
                if (wiInfoCollection != null && wiInfoCollection.Count > 0)
                {
                    new BaselineService().CacheWorkItemInfos(wiInfoCollection);
                    DebugLogger.LogEnd(nameof(ProjectService), nameof(SetWorkItemExistingRevInfoInCache));
                    return WAStatusCode.Success;
                }

                DebugLogger.LogInfo("Required Parameter(s) {0} is/are NULL");
                return WAStatusCode.OperationCompletedWithError;
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
                DebugLogger.LogEnd(nameof(ProjectService), nameof(SetWorkItemExistingRevInfoInCache));
                return WAStatusCode.OperationCompletedWithError;
            }
        }

        #region QueryCount
        /// <summary>
        /// Returns the repository's count string for the given query fields, or an empty string
        /// when no server exists. No logging or error handling wraps the call.
        /// </summary>
        public string GetQueryCount(TraceabilityMatrixQueryTypeField tmCustomFields)
        {
            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            var queryJson = string.Empty;
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                var projectRepository = new ProjectRepository(persistenceServer);
                queryJson = projectRepository.GetQueryCount(tmCustomFields);

            }
            return queryJson;
        }

        /// <summary>
        /// Works like GetQueryCount, but for work item type fields, through
        /// ProjectRepository.GetQueryCountForWIType.
        /// </summary>
        public string GetQueryCountForWIType(TraceabilityMatrixCustomeFields tmCustomFields)
        {
            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            var queryJson = string.Empty;
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                var projectRepository = new ProjectRepository(persistenceServer);
                queryJson = projectRepository.GetQueryCountForWIType(tmCustomFields);

            }
            return queryJson;
        }


        /// <summary>
        /// Returns the repository's count of direct links for the given work item ids.
        /// </summary>
        public int GetQueryCountForWIDirectLink(List<int> workItemIdCollection)
        {
            // -1 is returned when there is no persistence server.
            var result = -1;
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetQueryCountForWIDirectLink));
            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                var projectRepository = new ProjectRepository(persistenceServer);
                result = projectRepository.GetQueryCountForWIDirectLink(workItemIdCollection);
            }
            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetQueryCountForWIDirectLink));
            return result;
        }

        /// <summary>
        /// Get query count for work item direct link get by query
        /// </summary>
        /// <param name="workItemIdCollection">Means query guid</param>
        /// <returns></returns>
        public int GetQueryCountForWIDirectLinkByQuery(string workItemIdCollection)
        {
            var result = -1;
            // Start and end entries use the name GetQueryCountForWIDirectLink, so this method's
            // calls appear under that name in the log.
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetQueryCountForWIDirectLink));
            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                var projectRepository = new ProjectRepository(persistenceServer);
                // The query id arrives URL-encoded and is decoded before use.
                workItemIdCollection = HttpUtility.UrlDecode(workItemIdCollection);

                // This calls the string overload of GetQueryCountForWIDirectLink, not the one that
                // takes a list of ids.
                result = projectRepository.GetQueryCountForWIDirectLink(workItemIdCollection);
            }
            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetQueryCountForWIDirectLink));
            return result;
        }

        #endregion QueryCount

        #region Hyperlink CRUD operations

        /// <summary>
        /// Adds a hyperlink through ProjectRepository.AddHyperlinkToWorkItem. false means no server
        /// or a false repository result.
        /// </summary>
        public bool AddHyperlinkToWorkItem(AddHyperLinkToWorkItemParam addHyperLinkToWorkItemParam)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(AddHyperlinkToWorkItem));

            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            var result = false;
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                var projectRepository = new ProjectRepository(persistenceServer);
                result = projectRepository.AddHyperlinkToWorkItem(addHyperLinkToWorkItemParam);
            }
            DebugLogger.LogEnd(nameof(ProjectService), nameof(AddHyperlinkToWorkItem));
            return result;
        }

        #endregion Hyperlink CRUD operations

        #region ConfigureParameterSettings

        /// <summary>
        /// Saves project configuration fields through ProjectRepository.SaveConfigParamsToDb,
        /// returning false when no server exists.
        /// </summary>
        public bool SaveConfigParamsToDb(ProjectConfigureField projectConfigureField)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(SaveConfigParamsToDb));

            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            var result = false;
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                var projectRepository = new ProjectRepository(persistenceServer);
                result = projectRepository.SaveConfigParamsToDb(projectConfigureField);
            }

            DebugLogger.LogEnd(nameof(ProjectService), nameof(SaveConfigParamsToDb));

            return result;
        }

        /// <summary>
        /// Returns configured field values for a field property pair and project through the
        /// repository, or an empty ConfigureParameterFieldValues when no server exists.
        /// </summary>
        public ConfigureParameterFieldValues GetWorkItemFieldValueParams(PropertyPair workItemFieldPropertyPair, string projectGuid)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetWorkItemFieldValueParams));

            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            var configureParameterFieldValues = new ConfigureParameterFieldValues();
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                var projectRepository = new ProjectRepository(persistenceServer);
                configureParameterFieldValues = projectRepository.GetWorkItemFieldValueParams(workItemFieldPropertyPair, projectGuid);
            }

            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetWorkItemFieldValueParams));

            return configureParameterFieldValues;
        }

        /// <summary>
        /// Returns layout info keyed by work item type name for the given types. It reads the
        /// tokenkey header from the current request, so it needs an HTTP context, and it does not
        /// check the server for null.
        /// </summary>
        public Dictionary<string, WorkItemLayoutInfo> GetWorkItemsLayoutInfos(List<string> workItemTypes, bool withPagesInfo = false)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(GetWorkItemsLayoutInfos));

            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            var tokenKey = HttpContext.Current.Request.Headers["tokenkey"];
            var projectRepository = new ProjectRepository(persistenceServer);
            var workitemsLayoutInfo = projectRepository.GetWorkItemsLayoutInfos(workItemTypes, tokenKey, withPagesInfo);

            DebugLogger.LogEnd(nameof(ProjectService), nameof(GetWorkItemsLayoutInfos));

            return workitemsLayoutInfo;
        }

        #endregion ConfigureParameterSettings

        #region TFS Test plan CopyOver service API
        /// <summary>
        /// Copies a test plan through ProjectRepository.CopyTestPlan. Faults from the copy are
        /// logged and rethrown; any other exception is logged and the method returns false.
        /// </summary>
        public bool CopyTestPlan(CopyTestPlanParam copyTestPlanParam)
        {
            DebugLogger.LogStart(nameof(ProjectService), nameof(CopyTestPlan));

            var result = false;
            var copyTestPlanLoggerwatch = new System.Diagnostics.Stopwatch();
            copyTestPlanLoggerwatch.Start();


            try
            {
                //// Log request ingo 
                BALCommon.LogRequestInfo();
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    var projectRepository = new ProjectRepository(persistenceServer);
                    // The server is passed both to the repository constructor and to CopyTestPlan
                    // itself.
                    result = projectRepository.CopyTestPlan(persistenceServer, copyTestPlanParam);
                }
            }
            catch (WebFaultException<ExceptionDetails> webFaultEx)
            {
                DebugLogger.LogError(webFaultEx);
                throw webFaultEx;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }



            copyTestPlanLoggerwatch.Stop();

            // Minutes, Seconds and Milliseconds are separate components, so an elapsed time of 2
            // minutes and 5.03 seconds logs as 2:5:30.
            DebugLogger.LogDebug($"Time taken to copy test plan is: {copyTestPlanLoggerwatch.Elapsed.Minutes}:{copyTestPlanLoggerwatch.Elapsed.Seconds}:{copyTestPlanLoggerwatch.Elapsed.Milliseconds} min:sec:mil");
            DebugLogger.LogEnd(nameof(ProjectService), nameof(CopyTestPlan));
            return result;
        }
        #endregion TFS Test plan CopyOver service API
    }
}
