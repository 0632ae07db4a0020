/*
 * Reads and posts work-item discussion comments through an HTTP project service, and serves
 * lookups and small partial views for the discussion and credentials screens. Each comment from
 * the service gets a profile-image URL that routes to the Base controller's GetTfsUserProfileImage
 * action. It also gets an HTML header with the encoded author name and a relative timestamp, whose
 * tooltip uses the user's configured date-time settings. Other actions return stakeholders for
 * mentions, work-item suggestions by id or title, a merged and sorted list of work-item states,
 * and partial views fed through ViewBag. The public actions block on the private async helpers'
 * Result, so each request waits for the service call before serializing JSON.
 */
#region References

using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Configuration;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using Kendo.Mvc.UI;
using System.Configuration;
using Kendo.Mvc.Extensions;

#endregion

namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    {
        #region Declarations


        #endregion

        /// <summary>
        /// Read discussion of work item.
        /// </summary>
        /// <param name="request">Kendo datasource request.</param>
        /// <param name="id">Work item Id.</param>
        /// <returns>Return result.</returns>
        public ActionResult ReadDiscussion([DataSourceRequest]
                                            DataSourceRequest request, string id, string componentName, bool getDiscussionFromWorkitem)
        {
            // The helper swallows its own errors and returns an empty or partly decorated
            // collection, so this action always has something to serialize.
            DebugLogger.LogDebug("CommonController.ReadDiscussion(): Start");


            // Get a discussions for a work item from web service.
            DiscussionModelCollection discussionLogs = GetWorkItemDisucssions(id, componentName, getDiscussionFromWorkitem).Result;

            // Each comment gets an image URL for the Base controller's profile-image action, built
            // from its author name as normalized by GetValidUserAccountName and the current UI
            // guid. When the service read failed before any data arrived, the collection is empty
            // and this loop does nothing.
            discussionLogs.ToList().ForEach(item =>
                {
                    item.ImageUrl = this.Url.Action(
                                       "GetTfsUserProfileImage",
                                       "Base",
                                       new
                                           {
                                               imageName = string.Empty,
                                               userName = UIUtility.GetValidUserAccountName(item.Name),
                                               uiGuid = GetCurrentUiGuid()
                                           });
                });

            // Get a result.
            DataSourceResult result = discussionLogs.ToDataSourceResult(request);

            // Return json result.
            var jsonResult = Json(result);
            // Raises the JsonResult serializer limit to its maximum so large HTML comment bodies
            // do not make serialization throw.
            jsonResult.MaxJsonLength = int.MaxValue;

            DebugLogger.LogDebug("CommonController.ReadDiscussion(): End");
            // No JsonRequestBehavior is given, so MVC's default refuses GET requests and only POST
            // reads of this action succeed.
            return jsonResult;
        }

        /// <summary>
        /// Get mentionable users info
        /// </summary>
        /// <returns>Return result.</returns>
        public ActionResult ReadUserInfo(bool usersWithEmailOnly)
        {
            // The stakeholder list is the source of users that can be mentioned in a comment.
            DebugLogger.LogDebug("CommonController.ReadUserInfo(): Start");
            // Get stakeholders info.
            IList<StakeHolderInfo> userInfos = GetStakeHoldersInfoCore().Result;
            
            // A null list from the stakeholder lookup is replaced by an empty one, so the client
            // always receives a JSON array.
            if(userInfos == null){
                userInfos = new List<StakeHolderInfo>(); 
            }
            else
            {
                // Only entries whose address equals string.Empty are dropped; a null EmailAddress
                // is not equal to string.Empty and stays in the list.
                if (usersWithEmailOnly && userInfos.Count > 0) 
                {
                    // filtering users with email only.
                    userInfos = userInfos.Where(identity => identity.EmailAddress != string.Empty).ToList();
                }
                // Same image-URL rule as for comments, keyed by DisplayName instead of Name.
                userInfos.ToList().ForEach(item =>
                {
                    item.ImageUrl = this.Url.Action(
                                       "GetTfsUserProfileImage",
                                       "Base",
                                       new
                                       {
                                           imageName = string.Empty,
                                           userName = UIUtility.GetValidUserAccountName(item.DisplayName),
                                           uiGuid = GetCurrentUiGuid()
                                       });
                });
            }
            
            // Return json result.
            DebugLogger.LogDebug("CommonController.ReadUserInfo(): End");
            // AllowGet lets the client load this list with a plain GET request.
            return Json(userInfos, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Add work item discussions. 
        /// </summary>
        /// <param name="workItemId">Work iem Id.</param>
        /// <param name="content">textual content.</param>
        /// <returns>Return action result.</returns>
        public ActionResult AddDiscussion(string workItemId, string content, string componentName, bool addDiscussionInWorkItem, bool addDiscussionInWiAndMongo)
        {
            DebugLogger.LogDebug("CommonController.AddDiscussion(): Start");
            // The telemetry event is sent before the service call, so it is recorded even when
            // adding the comment then fails.
            MvcApplication.AppInsights.TrackEvent("Comment added on Page WI",
                new Dictionary<string, string> { { "Module", "Discussion" } }, null);

            // Add a new discussion for a work item from web service.
            DiscussionModel discussion = this.AddWorkItemDisucssions(workItemId, content, componentName, addDiscussionInWorkItem, addDiscussionInWiAndMongo).Result;
            // If the helper threw, reading Result raises an AggregateException, so this line and
            // the JSON response are never reached.
            discussion.ImageUrl = Url.Action(
                                "GetTfsUserProfileImage",
                                "Base",
                                new
                                {
                                    imageName = string.Empty,
                                    userName = UIUtility.GetValidUserAccountName(discussion.Name),
                                    uiGuid = GetCurrentUiGuid()
                                });
            // Return json object.
            var jsonResult = Json(discussion);
            // Lifts the JSON length limit because the returned comment carries its full HTML
            // content.
            jsonResult.MaxJsonLength = int.MaxValue;

            DebugLogger.LogDebug("CommonController.AddDiscussion(): End");
            return jsonResult;
        }

        /// <summary>
        /// Get work item disucssions.  
        /// </summary>
        /// <param name="workItemId">Work iem Id.</param>
        /// <returns>Return result.</returns>
        private async Task<DiscussionModelCollection> GetWorkItemDisucssions(string workItemId, string componentName, bool getDiscussionFromWorkitem)
        {
            // Fetches the raw comments and rewrites each one's Content into display-ready HTML;
            // any failure is logged and swallowed instead of thrown.
            DebugLogger.LogDebug("CommonController.GetWorkItemDisucssions(): Start");
            // Starting from an empty collection means a failure before the response is read
            // returns no comments rather than null.
            DiscussionModelCollection discussionLogs = new DiscussionModelCollection();
            // The component name is mapped to a file-type name, which must match a FileType enum
            // member when parsed below.
            string fileType = UIUtility.GetFileTypesByComponent(componentName);
            try
            {
                string baseAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                // Enum.Parse throws when the name matches no FileType member or is null; the outer
                // catch logs it and the empty collection is returned.
                FileType discussFileType = (FileType)Enum.Parse(typeof(FileType), fileType);
                using (HttpClient client = new HttpClient())
                {
                    // The request below uses an absolute URL built from the same setting, so the
                    // BaseAddress is not what decides the target.
                    client.BaseAddress = new Uri(baseAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The controller's TokenKey travels to the service in a custom header on every
                    // request made by this client.
                    client.DefaultRequestHeaders.Add("tokenkey", this.TokenKey);
                    // Ten minutes, far above HttpClient's default, so slow service reads are not
                    // cut off early.
                    client.Timeout = new TimeSpan(0, 10, 0);
                    // bool.ToString gives "True" or "False". For id 42 and a true flag the query
                    // becomes ?id=42&getDiscussionFromWorkItem=True&fileType= followed by the enum
                    // member's name.
                    HttpResponseMessage response =
                        client.GetAsync(
                            baseAddress + "/Services/ProjectService.svc/GetDiscussions?id=" + workItemId +
                            "&getDiscussionFromWorkItem=" + getDiscussionFromWorkitem.ToString() + "&fileType=" + discussFileType.ToString()).Result;

                    // Throws HttpRequestException on any non-success status, which the outer catch
                    // swallows, so the check below is only reached with a success code.
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        // read result as discussion collection asynchronously
                        discussionLogs = await response.Content.ReadAsAsync<DiscussionModelCollection>();
                        // User display settings are read once and shared by every comment in the
                        // loop.
                        string userConfigDatePattern = GetDatePattern();
                        float userConfigTimeZoneOffset = GetTimeZoneOffsetByUtcSetting();
                        bool userConfigTimeStampShow = GetTimeStampShowSetting();
                        string userConfigDateTimePattern = GetDateTimePattern();
                        foreach (DiscussionModel model in discussionLogs)
                        {
                            // Relative text for the visible timestamp, built from the raw
                            // TimeStamp string and the words passed in.
                            string cacheDate = TimePeriodCalculator(model.TimeStamp, "commented", "ago", " ");
                            string toolTipDate = string.Empty;

                            DateTime discussionDatetime;
                            // Timestamps are parsed with the invariant culture so the service's
                            // format is read the same way whatever the server culture is. A parse
                            // failure falls back to a tooltip built from the raw string.
                            if (DateTime.TryParse(model.TimeStamp, CultureInfo.InvariantCulture, DateTimeStyles.None,
                                                  out discussionDatetime))
                            {
                                toolTipDate = CommonUtility.GetFormattedDateTimePattern(discussionDatetime, userConfigDateTimePattern, userConfigTimeZoneOffset, false, userConfigTimeStampShow);
                            }
                            else
                            {
                                toolTipDate = GetTimePeriodToolTip(model.TimeStamp);
                            }
                            // The comment HTML may carry a data-datelength attribute whose value
                            // is the length of a date written into the text.
                            string dateInDiscussion = GetAttributeValueFromHtmlString("data-datelength", model.Content);
                            int datelength = 0;
                            int dataAttributetextLength = 0;
                            if (!string.IsNullOrEmpty(dateInDiscussion))
                            {
                                // A non-numeric attribute value makes Convert.ToInt32 throw. The
                                // catch then returns the collection as it stands: comments before
                                // this one are decorated and the rest keep their raw content.
                                datelength = Convert.ToInt32(dateInDiscussion);
                                // For a value of "10", dateInDiscussion.Length is 2, so
                                // dataAttributetextLength is 4, covering the two quote characters
                                // around the value.
                                dataAttributetextLength = dateInDiscussion.Length + 2; //2 for added "" at the start of discussion. 
                                // Rewrites the embedded date from its stored M/d/yyyy form into
                                // the user's configured date pattern.
                                model.Content = CommonUtility.ExtractAndReplaceDateWithFormattedDateInString(model.Content, "data-datelength", "M/d/yyyy", userConfigDatePattern, datelength, dataAttributetextLength);
                            }
                            //Creating tool-tip for time-stamp

                            string userInfo = "<div id=\"dc-userinfo-styling\" style=\"line-height:1; margin-top:4px;\">" + "<span class='dc-messages-username'>" + System.Net.WebUtility.HtmlEncode(model.Name) + "</span>" + "<span class='dc-messages-timestamp' title='" + System.Net.WebUtility.HtmlEncode(toolTipDate) + "'>" + System.Net.WebUtility.HtmlEncode(cacheDate) + "</span></div>" + "<div id=\"dc-content-styling\" style=\"line-height:1.5;margin-top:4px;width:100%;\">";
                            // The author name, tooltip and relative time are HTML-encoded before
                            // being placed in the header. The comment body itself is inserted
                            // unchanged.
                            model.Content = model.Content.Insert(0, userInfo);
                            string blockEndTag = "</div>";
                            // Appending this closing tag ends the content-styling div opened at
                            // the end of the header.
                            model.Content = model.Content.Insert(model.Content.Length, blockEndTag);
                        }

                    }
                }
            }
            catch (AggregateException ae)
            {
                // AggregateException comes from blocking on GetAsync's Result; its first inner
                // exception, when present, is the useful error to log.
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("CommonController.GetWorkItemDisucssions(): End");
            // On error this is either the empty starting collection or the partly rewritten
            // service result.
            return discussionLogs;
        }

        /// <summary>
        /// Add work item discussions.  
        /// </summary>
        /// <param name="workItemId">Work iem Id.</param>
        /// <param name="content">content.</param>
        /// <returns>Return result.</returns>
        private async Task<DiscussionModel> AddWorkItemDisucssions(string workItemId, string content, string componentName, bool addDiscussionInWorkItem, bool addDiscussionInWiAndMongo)
        {
            // Posts one comment and returns the service's stored copy, decorated the same way as
            // read comments but without the date-attribute rewrite.
            DebugLogger.LogDebug("CommonController.AddWorkItemDisucssions(): Start");
            // Unlike the read path, failures are rethrown below, so this empty model is never
            // returned on error.
            DiscussionModel discussion = new DiscussionModel();
            string fileType = UIUtility.GetFileTypesByComponent(componentName);
            try
            {
                string baseAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    
                    client.BaseAddress = new Uri(baseAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", this.TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    // Parsing happens inside the try, so an unknown file-type name is logged and
                    // then rethrown to the caller.
                    FileType discussFileType = (FileType)Enum.Parse(typeof(FileType), fileType);
                    
                    // The comment text goes in the body as JSON, and the ids and flags go in the
                    // query string. With both flags false the URL ends
                    // &addDiscussionInWorkItem=False&addDiscussionInWiAndMongo=False.
                    HttpResponseMessage response =
                        client.PostAsJsonAsync(
                            baseAddress + "/Services/ProjectService.svc/AddDiscussions?workItemId=" +
                            workItemId + "&fileType=" + discussFileType.ToString() + "&addDiscussionInWorkItem=" + addDiscussionInWorkItem.ToString() + "&addDiscussionInWiAndMongo=" + addDiscussionInWiAndMongo.ToString(), content).Result;
                    // A non-success status throws here and reaches the caller through the
                    // rethrowing catches.
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        // read result as discussion asynchronously
                        discussion = await response.Content.ReadAsAsync<DiscussionModel>();
                        // The relative time comes from the returned TimeStamp, the same way as for
                        // read comments.
                        string cacheDate = TimePeriodCalculator(discussion.TimeStamp, "commented", "ago", " ");
                        string toolTipDate = string.Empty;
                        // Settings are read only after a successful response, since they are
                        // needed only for the tooltip.
                        float userConfigTimeZoneOffset = GetTimeZoneOffsetByUtcSetting();
                        bool userConfigTimeStampShow = GetTimeStampShowSetting();
                        string userConfigDateTimePattern = GetDateTimePattern();
                        DateTime discussionDatetime;
                        if (DateTime.TryParse(discussion.TimeStamp, CultureInfo.InvariantCulture, DateTimeStyles.None,
                                              out discussionDatetime))
                        {
                            toolTipDate = CommonUtility.GetFormattedDateTimePattern(discussionDatetime, userConfigDateTimePattern, userConfigTimeZoneOffset, false, userConfigTimeStampShow);
                        }
                        else
                        {
                            toolTipDate = GetTimePeriodToolTip(discussion.TimeStamp);
                        }
                        //Creating tool-tip for time-stamp
                        
                        string userInfo = "<div id=\"dc-userinfo-styling\" style=\"line-height:1; margin-top:4px;\">"
                          + "<span class='dc-messages-username'>" + System.Net.WebUtility.HtmlEncode(discussion.Name) + "</span>" + "<span class='dc-messages-timestamp' title='" + System.Net.WebUtility.HtmlEncode(toolTipDate) + "'>"
                          + System.Net.WebUtility.HtmlEncode(cacheDate) + "</span></div>"
                          + "<div id=\"dc-content-styling\" style=\"line-height:1.5;margin-top:4px;width:100%\">";

                        // The service's content is URL-decoded here, a step the read path does not
                        // take. This happens before the header is prepended, so the header's
                        // encoded values are left as they are.
                        discussion.Content = System.Net.WebUtility.UrlDecode(discussion.Content);
                        discussion.Content = discussion.Content.Insert(0, userInfo);


                        string blockEndTag = "</div>";
                        // Closes the content-styling div opened at the end of the header.
                        discussion.Content = discussion.Content.Insert(discussion.Content.Length, blockEndTag);

                    }
                }
            }
            catch (AggregateException ae)
            {
                DebugLogger.LogError(ae.InnerException ?? ae);
                // A bare throw keeps the original stack trace. AddDiscussion then sees the failure
                // wrapped again by Task.Result.
                throw;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw;
            }
            DebugLogger.LogDebug("CommonController.AddWorkItemDisucssions(): End");
            return discussion;
        }

        /// <summary>
        /// Get Mentionable users from resource service
        /// </summary>
        private IEnumerable<UserInfo> GetUsers()
        {
            // Builds a fixed list of four users sharing one placeholder image, with no service
            // call.
            DebugLogger.LogDebug("CommonController.GetUsers(): Start");
            List<UserInfo> users = new List<UserInfo>();
            UserInfo user = new UserInfo();
            user.Name = "Alex Morgan";
            user.ImageUrl = "../Content/images/fb-resp-createdby.png";
            users.Add(user);
            user = new UserInfo();
            user.Name = "Jamie Lane";
            user.ImageUrl = "../Content/images/fb-resp-createdby.png";
            users.Add(user);
            user = new UserInfo();
            user.Name = "Sam Taylor";
            user.ImageUrl = "../Content/images/fb-resp-createdby.png";
            users.Add(user);
            user = new UserInfo();
            user.Name = "Chris Doe";
            user.ImageUrl = "../Content/images/fb-resp-createdby.png";
            users.Add(user);
            DebugLogger.LogDebug("CommonController.GetUsers(): End");
            return users;
        }

        /// <summary>
        /// Used to search for work items if work item ID is given returns one work item otherwise all the work item for that search key
        /// </summary>
        /// <param name="searchItem">Work Item string - ID/Name</param>
        /// <param name="isSearchByInteger">Search key is ID or Name ( For default parameter ID are to be searched )</param>
        /// <returns>Returns search result as JSON string</returns>
        public async Task<JsonResult> SearchForWorkItem(string searchItem, bool isSearchByInteger = true)
        {
            DebugLogger.LogDebug("CommonController.SearchForWorkItem() :: Start");

            // The suggestion component may be null; then both branches skip their search and an
            // empty collection is returned.
            ISuggestionComponent suggestionComponent = UIUtility.GetSuggestionComponent(WorkItemSearchType, ControllerContext);
            WorkItemSearchResultCollection collection = new WorkItemSearchResultCollection();

            try
            {
                int id = 0;
                // The single & evaluates TryParse even when isSearchByInteger is false. "123" with
                // true searches by id; "123" with false, or "abc" with either flag, searches by
                // title.
                if (Int32.TryParse(searchItem, out id) & isSearchByInteger)
                {
                    // get work id from http service.
                    if (suggestionComponent != null)
                    {
                        // To keep spaces accurate in search string
                        searchItem = System.Text.RegularExpressions.Regex.Replace(searchItem, @"\s+", " ");
                        // Whitespace runs have already been collapsed, so "fix   login\tbug" is
                        // sent as "fix login bug".
                        collection = await suggestionComponent.SuggestById(searchItem);
                    }
                }
                else
                {
                    // search by title if search by id is false or invalid integer string is passed.
                    if (suggestionComponent != null)
                    {
                        // To keep spaces accurate in search string
                        searchItem = System.Text.RegularExpressions.Regex.Replace(searchItem, @"\s+", " ");
                        collection = await suggestionComponent.SuggestByTitle(searchItem);
                    }
                }

                // An empty result is only logged; the client still receives an empty collection.
                if (collection.Count == 0)
                {
                    DebugLogger.LogDebug("TorneTo4TFSController.SearchForTypeahead() :: Data not found from service");
                }
            }
            catch (AggregateException ae)
            {
                // Errors are logged and swallowed, so the client gets whatever collection was
                // built, usually empty.
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("CommonController.SearchForWorkItem() :: End");
            return Json(collection, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Get all states
        /// </summary>
        public async Task<ActionResult> GetWorkItemStates(bool getAllProjectWiTypeAndStates, bool forceToRefresh = false)
        {
            // Blocks on the state lookup even though the action is async, so the request thread
            // waits for it.
            DebugLogger.LogDebug("CommonController.GetWorkItemStates(): Start");

            // Retrive states from store
            List<ServerElementStates> states = GetWorkItemStateInfoCore(getAllProjectWiTypeAndStates, forceToRefresh, true).Result;

            List<string> stateStrings = new List<string>();

            // Reform states collection into a list of string since client side does not need anything else other than states.
            if (states != null)
            {
                // States from every element are merged into one list without duplicates. [Active,
                // New] and [New, Closed] give Active, New, Closed, which sorts to Active, Closed,
                // New.
                foreach (ServerElementStates eachState in states)
                {
                    if (eachState.States.Count > 0)
                    {
                        for (int cntr = 0; cntr < eachState.States.Count; cntr++)
                        {
                            string cState = eachState.States[cntr];

                            // Avoid adding duplicates
                            if (!stateStrings.Contains(cState))
                            {
                                stateStrings.Add(cState);
                            }
                        }
                    }
                }

                // Sorting uses the default string comparer, so the order follows the current
                // culture.
                if (stateStrings != null && stateStrings.Count > 0)
                {
                    // Sort result before sending it to client
                    stateStrings.Sort();
                }
            }

            // The client receives both the flat list and the raw per-element states.
            // ServerErrorStatus is true when mLastExceptionDetails is set or states is null.
            // ServerError holds the exception report if there is one, otherwise the constant
            // message when states is null, otherwise "".
            var jsonResult = Json(new
            {
                States = stateStrings,
                WorkItemStates = states,
                ServerErrorStatus = (mLastExceptionDetails != null || states == null),
                ServerError = mLastExceptionDetails == null ? (states == null ? CONST_GETTING_STATES_ERROR : "") :
                              ExceptionHelper.ReportException(mLastExceptionDetails)
            }, JsonRequestBehavior.AllowGet);

            DebugLogger.LogDebug("CommonController.GetWorkItemStates(): End");
            return jsonResult;
        }

        /// <summary>
        /// Used to display column options form where user can select config/state columns to show.
        /// </summary>
        /// <param name="containerId">Column selection container ID.</param>
        public ActionResult ColumnOptionNewUI(string containerId)
        {
            DebugLogger.LogDebug("CommonController.ColumnOption(): Start");

            // The partial view reads the container id from ViewBag to tie its markup to the
            // caller's element.
            ViewBag.ContainerId = containerId;

            DebugLogger.LogDebug("CommonController.ColumnOption(): End");
            return PartialView();
        }

        /// <summary>
        /// Is registered user
        /// </summary>
        public ActionResult IsRegisteredUser()
        {
            // Registration is judged only by whether MrUserInfo is set for the current user.
            bool isRegistered = false;

            // if user has already registered, the MrUserInfo would not be null.
            if (MrUserInfo != null)
            {
                isRegistered = true;
            }

            return Json(new { IsRegistered = isRegistered }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Used to display credentials form where user have to enter credentials.
        /// </summary>
        /// <param name="containerId">credentials container ID.</param>
        /// <param name="userName">User name to be shown to end user.</param>
        public ActionResult MRCredentialsRegisteration(string containerId, string userName, bool isVstsConnected)
        {
            DebugLogger.LogStart("CommonController", "MRCredentialsRegisteration");
            // Container id, user name and connection flag reach the partial view only through
            // ViewBag.
            ViewBag.ControlId = containerId;

            ViewBag.UserName = userName;

            ViewBag.IsVstsConnected = isVstsConnected;

            DebugLogger.LogEnd("CommonController", "MRCredentialsRegisteration");
            return PartialView();
        }

        /// <summary>
        /// Used to display list of reset options for MR.
        /// </summary>
        /// <param name="containerId">credentials container ID.</param>
        /// <param name="userName">User name to be shown to end user.</param>
        public ActionResult ResetMrCredentials(string containerId, string userName, bool isVstsConnected)
        {
            DebugLogger.LogStart("CommonController", "ResetMrCredentials");

            // The same three ViewBag values as the registration form, consumed by the
            // reset-options view.
            ViewBag.ControlId = containerId;

            ViewBag.UserName = userName;

            ViewBag.IsVstsConnected = isVstsConnected;

            DebugLogger.LogEnd("CommonController", "ResetMrCredentials");
            return PartialView();
        }
        
        /// <summary>
        /// Used to display list of Reconnect options when vsts is connected.
        /// </summary>
        public ActionResult ReauthenticationOptions(string containerId, bool isVstsConnected)
        {
            DebugLogger.LogStart("CommonController", "ReauthenticationOptions");

            ViewBag.ControlId = containerId;
            
            ViewBag.IsVstsConnected = isVstsConnected;

            // The enum member's name is passed as a string so the view can send back the command
            // to run after reconnecting.
            ViewBag.ModuleCommandType = ExternalModuleCommandType.RegisterMrCredentialsAndSendResponse.ToString();

            DebugLogger.LogEnd("CommonController", "ReauthenticationOptions");
            return PartialView();
        }
    }
}
