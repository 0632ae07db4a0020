/*
 * Serves the application's main page once the user has a server connection, and resolves external
 * commands that name a server, collection, project, team and item. IgExternalCommand unescapes
 * those values. It then either parks them in a tuple for the sign-in flow or puts them in separate
 * TempData keys and redirects to Index. Index reads TempData first and falls back to
 * IgExternalCommandInfo. It keeps the current connection if it already matches, or finds the
 * target in the cached collection, project and team lists, loading through UserController only
 * what is missing, and reconnects. Each connection outcome publishes a UI GUID to ViewBag, to
 * TempData["Guid"] and to the UI_GUID request header. SearchForTorneTo starts one
 * SearchForTypeahead per module, and addMetaDataToCollection stamps results with container and URL
 * data from the WebAccessAreas setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// Controller whose actions read and write connection state through inherited properties such
    /// as TfsServerURL, ProjectCollectionName, AllProjectCollections, AllProjectTeamsCollection and
    /// SelectedTab. Sign-in, log-off, connection and project or team loading go to UserController
    /// instances that are given this controller's ControllerContext.
    /// </summary>
    public class PeldaDex4TFSController : BaseController
    {
        /// <summary>
        /// Runs its gates in order. A missing server URL or token key, or a cache service that is
        /// not running, logs off and sends the user to sign-in. Then any external command is
        /// resolved. Finally, a session with no collection, project or project info is sent to
        /// project selection. Only after all of them does it fill ViewBag and render the view.
        /// </summary>
        public ActionResult Index()
        {
            // No server or token means no usable connection. The UserController gets this
            // controller's ControllerContext so its LogOff acts on the current request, and the
            // pending command keys are dropped so a later Index call does not pick them up.
            if (string.IsNullOrEmpty(TfsServerURL) || string.IsNullOrEmpty(TokenKey))
            {
                UserController user = new UserController { ControllerContext = ControllerContext };
                user.LogOff(false);
                if (TempData.ContainsKey("sUrl"))
                {
                    TempData.Remove("sUrl");
                }
                if (TempData.ContainsKey("cName"))
                {
                    TempData.Remove("cName");
                }
                if (TempData.ContainsKey("pName"))
                {
                    TempData.Remove("pName");
                }
                if (TempData.ContainsKey("tName"))
                {
                    TempData.Remove("tName");
                }
                if (TempData.ContainsKey("id"))
                {
                    TempData.Remove("id");
                }
                // The empty area routes the redirect to the root-level User controller even when
                // the current request came through an area.
                return RedirectToAction("SignIn", "User", new { area = "" });
            }

            // Both the in-process flag and the service check must be true. Result blocks this
            // request until the asynchronous check finishes. Either one failing logs off and
            // redirects to sign-in, leaving TempData as it is.
            if (!(Common.RedisHelper.IsRedisRunning && CheckRedisRunningOnService().Result))
            {
                UserController user = new UserController {ControllerContext = ControllerContext};
                user.LogOff(false);
                return RedirectToAction("SignIn", "User", new { area = "" });
            }

            // Each of the five command values comes from its own TempData key when that key
            // exists, otherwise from the matching tuple item. Values written by IgExternalCommand
            // therefore win over a tuple left from sign-in. A key that exists but holds a
            // non-string yields null through the as cast.
            string serverUrl = null;
            string collectionName = null;
            string projectName = null;
            string teamGuid = null;
            string id = null;
            // Read once into a local because the property is cleared below. Items 1 to 5 line up
            // with sUrl, cName, pName, tName and id, the order in which IgExternalCommand builds
            // its tuple.
            var iExternalCommInfo = IgExternalCommandInfo;

            // FIRST transfer the info from TempData to a local variable; 
            // IF nothing in TempData, then transfer from IgExtCommInfo

            // If there is a value held in TempData then transfer this value
            if (TempData.ContainsKey("sUrl"))
            {
                serverUrl = TempData["sUrl"] as string;
            }
            else
            {
                if (iExternalCommInfo != null)
                {
                    serverUrl = iExternalCommInfo.Item1;
                }
            }
            if (TempData.ContainsKey("cName"))
            {
                collectionName = TempData["cName"] as string;
            }
            else
            {
                if (iExternalCommInfo != null)
                {
                    collectionName = iExternalCommInfo.Item2;
                }
            }
            if (TempData.ContainsKey("pName"))
            {
                projectName = TempData["pName"] as string;
            }
            else
            {
                if (iExternalCommInfo != null)
                {
                    projectName = iExternalCommInfo.Item3;
                }
            }
            // The team GUID is read from tGUID, the key IgExternalCommand writes its tName
            // argument to.
            if (TempData.ContainsKey("tGUID"))
            {
                teamGuid = TempData["tGUID"] as string;
            }
            else
            {
                if (iExternalCommInfo != null)
                {
                    teamGuid = iExternalCommInfo.Item4;
                }
            }
            if (TempData.ContainsKey("id"))
            {
                id = TempData["id"] as string;
            }
            else
            {
                if (iExternalCommInfo != null)
                {
                    id = iExternalCommInfo.Item5;
                }
            }

            // Cleared once its values are copied out; from here on only the local variables carry
            // the command.
            IgExternalCommandInfo = null;

            //if any of the params needed is missing, set the view bag as false
            if (string.IsNullOrEmpty(serverUrl) || string.IsNullOrEmpty(collectionName) || string.IsNullOrEmpty(projectName) || string.IsNullOrEmpty(id))
            {
                // The team GUID is not part of this test, so a command with server, collection,
                // project and id but no team still takes the external branch. Without a full
                // command the page opens normally: any Guid left in TempData is dropped and
                // GetCurrentUiGuid(true) supplies the UI GUID.
                ViewBag.ExternalCommand = false;
                TempData.Remove("Guid");

                //Set the UI GUID to the viewbag.
                
                ViewBag.UiGuid = GetCurrentUiGuid(true);
            }
            else // if trying to open specific item via tfsconnecterId
            {
                //if there is a Query string param provided, insert the header in request for other web to know this is an external command flow
                if (TempData["Guid"] != null)
                {
                    // A Guid left in TempData by an earlier request is pushed into the UI_GUID
                    // header. Code that reads that header later in this request, such as the
                    // GetProjectCollection calls below, then sees it.
                    Request.Headers.Add(UI_GUID, TempData["Guid"].ToString());
                    ViewBag.UiGuid = TempData["Guid"].ToString();
                    TempData.Remove("Guid");
                }

                //check the session of server and TFS the user is connected to
                if (TfsServerURL != null && ProjectCollectionName != null
                    && this.ProjectName != null && CheckValueInTfsServerUrlCollection(serverUrl) &&
                    CheckValueInProjectCollectionNameCollection(collectionName) &&
                        CheckValueInTeamGuidCollection(teamGuid, projectName))
                {
                    // Fast path: the session already holds this server, this collection and, per
                    // CheckValueInTeamGuidCollection, this team of the project, so no connection
                    // call is made and the UI GUID is looked up by project name.
                    var UiGuid = GetProjectNameUiGuidByValue(projectName);

                    // If the project's UI GUID is registered for a different team, the UI GUID
                    // registered for the requested team is used instead. For example, project UI
                    // GUID U1 mapped to team T1 while teamGuid is T2 gives the UI GUID stored for
                    // T2.
                    if (CheckUiGuidInTeamGuidCollection(UiGuid) && GetTeamGuidValueByUiGuid(UiGuid) != teamGuid)
                        UiGuid = GetTeamGuidUiGuidByValue(teamGuid);

                    // The chosen UI GUID is published three ways: ViewBag for the view,
                    // TempData["Guid"] for the next request, and the UI_GUID header for the rest
                    // of this one. An existing header is overwritten, because Add on the header
                    // collection would append a second value.
                    ViewBag.ProjectConnectedSuccessfully = true;
                    ViewBag.UiGuid = UiGuid;
                    TempData["Guid"] = UiGuid;

                    if (Request.Headers.AllKeys.Contains(UI_GUID))
                        Request.Headers[UI_GUID] = UiGuid;
                    else
                        Request.Headers.Add(UI_GUID, UiGuid);

                    ViewBag.FeedbackAvailable = TfsProjectInfo != null && TfsProjectInfo.FeedbackAvailable;
                    ViewBag.ExternalCommand = true;
                    ViewBag.ProjectConnectedSuccessfully = true;
                }
                else
                {
                    // Slow path: it starts as not connected and records how the requested target
                    // differs from the session. These flags are computed before any connection
                    // below, so they describe the session as it was when the request arrived.
                    ViewBag.ExternalCommand = true;
                    ViewBag.ProjectConnectedSuccessfully = false;
                    //check if the current instance of IG 4 is connected to the data server provided by IG4WEB 
                    var isIGConnected = TfsServerURL == serverUrl;
                    var isCollecitonSelected = collectionName == ProjectCollectionName;
                    var isProjectSelected = projectName == this.ProjectName;

                    // The literal text "null" in the command means no team. For example, tName
                    // "null" makes teamGuid null, so isTeamSelected holds only when TeamName is
                    // also null, and the team lookups below are skipped.
                    teamGuid = teamGuid == "null" ? null : teamGuid;

                    var isTeamSelected = teamGuid == TeamName;

                    // On a different server the user is first authenticated and connected with the
                    // requested collection, project and team. A non-success result stops here and
                    // sends the user to the diagnostic page with the result message as
                    // incomingUrl. On success, result.Tag becomes the UI GUID and is published as
                    // on the fast path.
                    if (!isIGConnected)
                    {
                        //if the current instance is not connected to IG WEB the first connect to the IG.

                        UserController obj = new UserController { ControllerContext = ControllerContext };

                        var result = obj.AuthenticateAndConnect(serverUrl, collectionName, ProjectName: projectName,
                            SelectedTeam: teamGuid, UserTimeZoneOffset: UserTimeZoneOffset,
                            authOrConnect: AuthenticateOrConnect.AuthenticateAndConnect);

                        // If connection is NOT success, then redirect to the appropriate message to user.
                        if (result.OperationStatus != OperationStatusTypes.Success)
                            return RedirectToAction("ApplicationStausDiagnostic", "User", new { incomingUrl = result.Message });

                        ViewBag.ProjectConnectedSuccessfully = true;
                        ViewBag.UiGuid = result.Tag;
                        TempData["Guid"] = result.Tag;

                        if (Request.Headers.AllKeys.Contains(UI_GUID))
                            Request.Headers[UI_GUID] = result.Tag.ToString();
                        else
                            Request.Headers.Add(UI_GUID, result.Tag.ToString());

                        ViewBag.FeedbackAvailable = TfsProjectInfo != null && TfsProjectInfo.FeedbackAvailable;
                    }


                    /* Project Reconnection Start */

                    if (isCollecitonSelected && isProjectSelected && isTeamSelected)
                    {
                        // The three flags were taken before the connection above, so after a
                        // server switch they still compare against the earlier session.
                        ViewBag.ProjectConnectedSuccessfully = true;
                    }
                    else
                    {
                        // Reconnection finds the requested collection, project and team, loads
                        // from the service only what the cached lists lack, and then connects.
                        // isTeamFound starts true when no team was requested, so each project
                        // match ends before any team lookup.
                        UserController obj = new UserController();
                        obj.ControllerContext = ControllerContext;

                        // A local view of the collection-to-projects map. It is re-read from
                        // AllProjectCollections after each GetProjectCollection call so that the
                        // searches below use the property's current contents.
                        var AllTeamCollection = AllProjectCollections;
                        var isCollectionFound = false;
                        var isProjectFound = false;
                        var isTeamFound = string.IsNullOrEmpty(teamGuid);
                        var teamName = string.Empty;
                        ProjectNode projectInfo = null;
                        ProjectNode selectedCollection = null;

                        if (AllTeamCollection != null)
                        {
                            //find the collection as provided in url by the product
                            foreach (var collection in AllTeamCollection)
                            {
                                // Each cached collection name is passed through
                                // VstsHandler.GetServerCompatibleCollectionName for this server
                                // before it is compared with the command's collection name.
                                // Entries with a null key are skipped.
                                if (collection.Key != null &&
                                    VstsHandler.GetServerCompatibleCollectionName(serverUrl, collection.Key.Name) == collectionName)
                                {
                                    isCollectionFound = true;
                                    selectedCollection = collection.Key;
                                    //find the project in the selected collection
                                    var projectNodeCollection = collection.Value;
                                    if (collection.Key != null && projectNodeCollection != null)
                                    {
                                        foreach (var project in projectNodeCollection)
                                        {
                                            // Projects are matched by exact, case-sensitive name.
                                            if (project.Name == projectName)
                                            {
                                                isProjectFound = true;
                                                projectInfo = project;
                                                if (isTeamFound) break;
                                                // Team lookup reads the per-project team cache once
                                                // into a local. On a hit, TeamFound runs against the
                                                // cached list. On a miss, the teams are fetched with
                                                // obj.TeamCollection, added under projectInfo.id,
                                                // and the dictionary is written back to
                                                // AllProjectTeamsCollection.
                                                var allProjectTeamsCollection = AllProjectTeamsCollection;
                                                var teamCollectionResult = new ProjectNodeCollection();
                                                if (AllProjectTeamsCollection != null)
                                                {
                                                    var projectTeamCollectionFound = false;
                                                    //search for team in all the loaded teams collection
                                                    foreach (var teamCollection in allProjectTeamsCollection)
                                                    {
                                                        // Cached teams are looked up by projectInfo.id, the
                                                        // same key under which new entries below are added.
                                                        if (teamCollection.Key == projectInfo.id)
                                                        {
                                                            teamCollectionResult = allProjectTeamsCollection[teamCollection.Key];

                                                            isTeamFound = TeamFound(teamCollectionResult, teamGuid, ref teamName);
                                                            projectTeamCollectionFound = true;
                                                            break;
                                                        }
                                                    }

                                                    // This break leaves the project loop after a cache
                                                    // hit, and the isProjectFound check below then
                                                    // leaves the collection loop. The hit path and the
                                                    // fetch path both end the search at the first
                                                    // matching project.
                                                    if (projectTeamCollectionFound) break;

                                                    teamCollectionResult = obj.TeamCollection(projectInfo.CollectionGuid.ToString(), projectInfo.id);
                                                    allProjectTeamsCollection.Add(projectInfo.id, teamCollectionResult);
                                                    isTeamFound = TeamFound(teamCollectionResult, teamGuid, ref teamName);
                                                    AllProjectTeamsCollection = allProjectTeamsCollection;
                                                }
                                                else
                                                {
                                                    // With no team cache yet, a new dictionary holding
                                                    // only this project's teams is started and stored as
                                                    // the cache.
                                                    allProjectTeamsCollection =
                                                        new Dictionary<string, ProjectNodeCollection>();
                                                    teamCollectionResult = obj.TeamCollection(projectInfo.CollectionGuid.ToString(), projectInfo.id);
                                                    allProjectTeamsCollection.Add(projectInfo.id, teamCollectionResult);
                                                    isTeamFound = TeamFound(teamCollectionResult, teamGuid, ref teamName);
                                                    AllProjectTeamsCollection = allProjectTeamsCollection;
                                                }
                                                break;
                                            }
                                        }
                                        // The search stops at the first matching collection that
                                        // holds the project. A name-matching collection that lacks
                                        // the project lets the loop go on, so selectedCollection
                                        // ends up as the last matching entry seen.
                                        if (isProjectFound) break;
                                    }
                                }
                            }
                        }

                        // There are three outcomes. If collection and project are both cached,
                        // nothing is loaded. If the collection is cached but the project is not,
                        // that collection's projects are reloaded by selectedCollection.id and
                        // searched again. If the collection is not cached, the collection list is
                        // reloaded, then that collection's projects, and the search is repeated.
                        if (isCollectionFound)
                        {
                            //if the collection is found but the project is not found, reload the data for project collection
                            if (!isProjectFound)
                            {
                                //load the projects from selected
                                obj.GetProjectCollection(selectedCollection.id, Request.Headers[UI_GUID]);
                                // Repeats the first search's project and team lookup on the
                                // refreshed map. isCollectionFound is already true on this path.
                                AllTeamCollection = AllProjectCollections;
                                //search for the project in the updated project collection
                                foreach (var collection in AllTeamCollection)
                                {
                                    if (collection.Key != null &&
                                        VstsHandler.GetServerCompatibleCollectionName(serverUrl, collection.Key.Name) == collectionName)
                                    {
                                        var projectNodeCollection = collection.Value;
                                        if (projectNodeCollection != null)
                                        {
                                            foreach (var project in projectNodeCollection)
                                            {
                                                if (project.Name == projectName)
                                                {
                                                    isProjectFound = true;
                                                    projectInfo = project;
                                                    if (isTeamFound) break;

                                                    // Same cache-or-fetch team lookup as in the first
                                                    // search.
                                                    var allProjectTeamsCollection = AllProjectTeamsCollection;
                                                    var teamCollectionResult = new ProjectNodeCollection();
                                                    if (AllProjectTeamsCollection != null)
                                                    {
                                                        var projectTeamCollectionFound = false;
                                                        //search for team in all the loaded teams collection
                                                        foreach (var teamCollection in allProjectTeamsCollection)
                                                        {
                                                            if (teamCollection.Key == projectInfo.id)
                                                            {
                                                                teamCollectionResult = allProjectTeamsCollection[teamCollection.Key];

                                                                isTeamFound = TeamFound(teamCollectionResult, teamGuid, ref teamName);
                                                                projectTeamCollectionFound = true;
                                                                break;
                                                            }
                                                        }

                                                        if (projectTeamCollectionFound) break;

                                                        teamCollectionResult = obj.TeamCollection(projectInfo.CollectionGuid.ToString(), projectInfo.id);
                                                        allProjectTeamsCollection.Add(projectInfo.id, teamCollectionResult);
                                                        isTeamFound = TeamFound(teamCollectionResult, teamGuid, ref teamName);
                                                        AllProjectTeamsCollection = allProjectTeamsCollection;
                                                    }
                                                    else
                                                    {
                                                        allProjectTeamsCollection =
                                                            new Dictionary<string, ProjectNodeCollection>();
                                                        teamCollectionResult = obj.TeamCollection(projectInfo.CollectionGuid.ToString(), projectInfo.id);
                                                        allProjectTeamsCollection.Add(projectInfo.id, teamCollectionResult);
                                                        isTeamFound = TeamFound(teamCollectionResult, teamGuid, ref teamName);
                                                        AllProjectTeamsCollection = allProjectTeamsCollection;
                                                    }
                                                    break;
                                                }
                                            }
                                            if (isProjectFound) break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            //if the collection is not found load the project collections
                            obj.GetProjectCollection(string.Empty, Request.Headers[UI_GUID]);
                            // An empty id asks for the list of collections. The matching
                            // collection key is picked with the same server-specific name
                            // comparison and is null when absent, in which case nothing more is
                            // found and no reconnection happens.
                            AllTeamCollection = AllProjectCollections;
                            //find the collection defined by the product in the updated project collection
                            var selectedCollectionFound =
                                AllTeamCollection.Where(
                                    collection =>
                                        collection.Key != null &&
                                        VstsHandler.GetServerCompatibleCollectionName(serverUrl, collection.Key.Name) ==
                                        collectionName).Select(collection => collection.Key).FirstOrDefault();
                            //if the collection provided is found
                            if (selectedCollectionFound != null)
                            {
                                isCollectionFound = true;
                                // A second load, this time for the found collection's id, so its
                                // project list is in place for the search that follows.
                                obj.GetProjectCollection(selectedCollectionFound.id, Request.Headers[UI_GUID]);
                                AllTeamCollection = AllProjectCollections;
                                //find the project in the updated project collection
                                foreach (var collection in AllTeamCollection)
                                {
                                    if (collection.Key != null &&
                                        VstsHandler.GetServerCompatibleCollectionName(serverUrl, collection.Key.Name) == collectionName)
                                    {
                                        var projectNodeCollection = collection.Value;
                                        if (projectNodeCollection != null)
                                        {
                                            foreach (var project in projectNodeCollection)
                                            {
                                                if (project.Name == projectName)
                                                {
                                                    isProjectFound = true;
                                                    projectInfo = project;
                                                    if (isTeamFound) break;

                                                    // Same cache-or-fetch team lookup as above.
                                                    var allProjectTeamsCollection = AllProjectTeamsCollection;
                                                    var teamCollectionResult = new ProjectNodeCollection();
                                                    if (AllProjectTeamsCollection != null)
                                                    {
                                                        var projectTeamCollectionFound = false;
                                                        foreach (var teamCollection in allProjectTeamsCollection)
                                                        {
                                                            if (teamCollection.Key == projectInfo.id)
                                                            {
                                                                teamCollectionResult = allProjectTeamsCollection[teamCollection.Key];

                                                                isTeamFound = TeamFound(teamCollectionResult, teamGuid, ref teamName);
                                                                projectTeamCollectionFound = true;
                                                                break;
                                                            }
                                                        }

                                                        if (projectTeamCollectionFound) break;

                                                        teamCollectionResult = obj.TeamCollection(projectInfo.CollectionGuid.ToString(), projectInfo.id);
                                                        allProjectTeamsCollection.Add(projectInfo.id, teamCollectionResult);
                                                        isTeamFound = TeamFound(teamCollectionResult, teamGuid, ref teamName);
                                                        AllProjectTeamsCollection = allProjectTeamsCollection;
                                                    }
                                                    else
                                                    {
                                                        allProjectTeamsCollection =
                                                            new Dictionary<string, ProjectNodeCollection>();
                                                        teamCollectionResult = obj.TeamCollection(projectInfo.CollectionGuid.ToString(), projectInfo.id);
                                                        allProjectTeamsCollection.Add(projectInfo.id, teamCollectionResult);
                                                        isTeamFound = TeamFound(teamCollectionResult, teamGuid, ref teamName);
                                                        AllProjectTeamsCollection = allProjectTeamsCollection;
                                                    }
                                                    break;
                                                }
                                            }

                                            if (isProjectFound) break;
                                        }
                                    }
                                }
                            }
                        }

                        // A connection is attempted only when collection, project and team (or no
                        // team requested) were all found. The project's id, not its name, is
                        // passed as TeamProjectName, and the collection GUID serves as the
                        // collection path.
                        if (isCollectionFound && isProjectFound && isTeamFound)
                        {
                            var TeamProjectCollectionPath = projectInfo.CollectionGuid.ToString();
                            var TeamProjectName = projectInfo.id;
                            if (string.IsNullOrEmpty(teamGuid))
                            {
                                obj.TeamCollection(TeamProjectCollectionPath, TeamProjectName);
                            }

                            OperationResult connectionResult;

                            // ConnectOnly is used when the session was already on this server on
                            // arrival. Otherwise AuthenticateOnly is used, because the call above
                            // has already authenticated and connected to the new server.
                            if (isIGConnected)
                            {
                                connectionResult = obj.AuthenticateAndConnect(serverUrl, collectionName, TeamProjectName, projectName,
                                    teamName, teamGuid, UserTimeZoneOffset,
                                    authOrConnect: AuthenticateOrConnect.ConnectOnly);
                            }
                            else
                            {
                                connectionResult = obj.AuthenticateAndConnect(serverUrl, collectionName, TeamProjectName, projectName,
                                    teamName, teamGuid, UserTimeZoneOffset,
                                    authOrConnect: AuthenticateOrConnect.AuthenticateOnly);
                            }

                            //if the reconnection is successful the set server is connected to current instance of IG 4.
                            if (connectionResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                // On success, connectionResult.Tag replaces any UI GUID published
                                // by the server switch. On failure, the earlier ViewBag and header
                                // values stay as they were.
                                ViewBag.ProjectConnectedSuccessfully = true;
                                ViewBag.UiGuid = connectionResult.Tag;
                                TempData["Guid"] = connectionResult.Tag;


                                ViewBag.FeedbackAvailable = TfsProjectInfo != null && TfsProjectInfo.FeedbackAvailable;

                                if (Request.Headers.AllKeys.Contains(UI_GUID))
                                    Request.Headers[UI_GUID] = connectionResult.Tag.ToString();
                                else
                                    Request.Headers.Add(UI_GUID, connectionResult.Tag.ToString());
                            }
                        }
                        /* Project Reconnection End */
                    }
                }

                // Following code section is to show the requirement mangement feature on external command.
                // parse the query string to check if any value is provided in product command from RM
                if (id.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Count() > 1)
                {
                    //split the query string into parts and then create a dictionary of key value where the key is the switch and value following it
                    var ActionQueryData = id.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                     .Select(part => part.Split('?'))
                     .ToDictionary(split => split[0], split => split[1]);

                    // The id is split on '|' into parts, and each part on '?' into key and value.
                    // For example, id "w?12|m?T" gives {w: 12, m: T}, so SelectedTab becomes T.
                    // With a single part, or without an m key, the review-management tab is
                    // chosen.
                    if (ActionQueryData.Count > 1)
                    {
                        //if the dictionary contains the action - m = mark feature as selected
                        if (ActionQueryData.ContainsKey("m"))
                        {
                            SelectedTab = ActionQueryData["m"];
                        }
                        else
                        {

                            // This default tab string has the same six pipe-separated fields that
                            // addMetaDataToCollection reads from each WebAccessAreas entry.
                            SelectedTab = "REVIEW MANAGEMENT|ReviewMngt|ReviewMngt|ReviewMngt|ig-reviewmngt-container|torneTo.Web.ReviewManagement";


                        }

                    }
                    else
                    {

                        SelectedTab = "REVIEW MANAGEMENT|ReviewMngt|ReviewMngt|ReviewMngt|ig-reviewmngt-container|torneTo.Web.ReviewManagement";

                    }


                }
                else
                {

                    SelectedTab = "REVIEW MANAGEMENT|ReviewMngt|ReviewMngt|ReviewMngt|ig-reviewmngt-container|torneTo.Web.ReviewManagement";

                }

                // ExternalCommandId hands the whole raw id, including any '|' parts, to the view.
                ViewBag.SelectedTab = SelectedTab;
                ViewBag.ExternalCommandProjectName = projectName;
                ViewBag.ExternalCommandId = id;
            }
           

            // Final gate for both paths. If no collection, project or project info is held after
            // any reconnection, the command keys are dropped so a later Index does not retry them,
            // and the user is sent to choose a project.
            if (string.IsNullOrEmpty(ProjectCollectionName) || string.IsNullOrEmpty(this.ProjectName) || TfsProjectInfo == null)
            {
                TempData["NoProjectConnected"] = false;
                if (TempData.ContainsKey("sUrl"))
                {
                    TempData.Remove("sUrl");
                }
                if (TempData.ContainsKey("cName"))
                {
                    TempData.Remove("cName");
                }
                if (TempData.ContainsKey("pName"))
                {
                    TempData.Remove("pName");
                }
                if (TempData.ContainsKey("tGUID"))
                {
                    TempData.Remove("tGUID");
                }
                if (TempData.ContainsKey("id"))
                {
                    TempData.Remove("id");
                }
                return RedirectToAction("ProjectCollections", "User");
            }
            // From here a project is connected. The view gets its server, collection, project and
            // team, with null team values turned into empty strings.
            ViewBag.ServerUrl = TfsServerURL;
            ViewBag.CollectionName = ProjectCollectionName;
            ViewBag.ProjectName = this.ProjectName;
            ViewBag.TeamName = string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName;
            ViewBag.TeamGUID = string.IsNullOrEmpty(this.TeamGUID) ? string.Empty : this.TeamGUID;
            ViewBag.IsProjectSelected = !string.IsNullOrEmpty(this.ProjectName);
            // For example, server "S", collection "C" and project "P" give "S/C/P"; the names are
            // joined without encoding.
            ViewBag.ProjectTfsWebAccess = TfsServerURL + "/" + ProjectCollectionName + "/" +
                                          this.ProjectName;
            ViewBag.SelectedTab = SelectedTab;
            ViewBag.AllowedFeatures = AllowedFeatures;
            // Depends only on whether the project info carries a portal URI. TfsProjectInfo is
            // known to be non-null here because of the gate above.
            ViewBag.SharePointEnabled = TfsProjectInfo.PortalUri != null;

            if (Request.Headers["tfsCollectionId"] != null)
            {
                ViewBag.TfsCollectionId = Request.Headers["tfsCollectionId"];
            }

            // GetLicenseInformation returns a pair: Item1 is the display text and Item2 the
            // status. TrialActivated is set only for a signed-in user with an activated trial;
            // otherwise it is left unset rather than false.
            var licenseTypeResult = GetLicenseInformation(LicenseInformation);
            ViewBag.TextForLicenseType = licenseTypeResult.Item1;
            ViewBag.LicenseStatus = licenseTypeResult.Item2;
            ViewBag.Licensetype = CurrentLicenseType;
            if (IsUserLoggedIn && IsTrialActivated)
                ViewBag.TrialActivated = true;
            return View();
        }

        /// <summary>
        /// Entry point of an external command that opens a specific item; stores the given information and redirects to the index view.
        /// </summary>
        /// <param name="sUrl"> service URL</param>
        /// <param name="cName">Collection name</param>
        /// <param name="pName">Project name</param>
        /// <param name="tName">Team GUID</param>
        /// <param name="id">Artifact ID with work item or module ID if work item is not available</param>
        /// <returns>index view of the application</returns>
        public ActionResult IgExternalCommand(string sUrl, string cName, string pName, string tName, string id)
        {
            //info is provided in encoded format
            sUrl = Uri.UnescapeDataString(sUrl);
            // sUrl, cName and pName must not be null, since Uri.UnescapeDataString throws
            // ArgumentNullException on null. Only tName falls back to an empty string, and id is
            // kept as given.
            cName = Uri.UnescapeDataString(cName);
            pName = Uri.UnescapeDataString(pName);
            tName = tName != null ? Uri.UnescapeDataString(tName) : "";

            // When the user is not signed in, the user is logged off with this controller's
            // context. The five values then travel through sign-in as one tuple under
            // TempData["IgExternalCommandInfo"], in the order Index reads items 1 to 5 from
            // IgExternalCommandInfo.
            if (string.IsNullOrEmpty(TfsServerURL) || string.IsNullOrEmpty(TokenKey))
            {
                //Store external command info in a temp tuple object.
                var iExternalCommInfo = new Tuple<string, string, string, string, string>(sUrl, cName, pName, tName, id);

                UserController user = new UserController { ControllerContext = ControllerContext };
                user.LogOff(false);

                TempData["IgExternalCommandInfo"] = iExternalCommInfo;
                return RedirectToAction("SignIn", "User", new { area = "" });
            }
            else
            {
                // store the information in temp data for redirect
                TempData["sUrl"] = sUrl;
                // When signed in, each value gets its own TempData key so it survives the redirect
                // to Index, which prefers these keys over the tuple. The team value is stored
                // under tGUID, the key Index reads.
                TempData["cName"] = cName;
                TempData["pName"] = pName;
                TempData["tGUID"] = tName;
                TempData["id"] = id;

                return RedirectToAction("Index", "PeldaDex4TFS", new { area = "" });
            }
        }

        /// <summary>
        /// Controller for opening the new work item menu on dashbaord
        /// </summary>
        /// <returns></returns>
        public ActionResult NewWorkItemMenu()
        {
            DebugLogger.LogDebug("TorneTo4TFSController.NewWorkItemMenu(): Start");
            // Fills the partial view's data from the connected project. With no project info or no
            // work item types, WorkItemTypes is not assigned here.
            DashboardConfigData obj = new DashboardConfigData();
            obj.ServerName = TfsServerURL;
            obj.ProjectName = ProjectName;
            obj.CollectionName = ProjectCollectionName;
            obj.TeamName = string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName;
            if (TfsProjectInfo != null && TfsProjectInfo.WorkItemTypes != null)
            {
                // ToList copies the types into a new list before sorting, so the order kept in
                // TfsProjectInfo is unchanged. Sorting uses the element type's default comparer.
                obj.WorkItemTypes = TfsProjectInfo.WorkItemTypes.ToList();
                obj.WorkItemTypes.Sort();
            }

            ViewData["WorkItemsConfigData"] = obj;
            DebugLogger.LogDebug("TorneTo4TFSController.NewWorkItemMenu(): End");
            return PartialView();
        }

        public async Task<JsonResult> SearchForTorneTo(string searchItem, string modules)
        {
            DebugLogger.LogDebug("PeldaDex4TFSController.SearchForTorneTo() :: Start");
            // modules is a comma-separated list of key/map pairs. For example, "a/x,b/y" gives {a:
            // x, b: y}, and each pair runs one SearchForTypeahead for searchItem, with results
            // concatenated in list order.
            IDictionary<string, string> moduleMap = new Dictionary<string, string>();
            var searchItems = new SearchItemCollection();
            try
            {
                // Only the first two slash parts are used, so "a/x/z" maps a to x. A duplicate key
                // or an entry without '/' throws here, before any search starts; the catch logs it
                // and an empty collection is returned.
                foreach (var tempModule in modules.Split(','))
                {
                    var mod = tempModule.Split('/');
                    moduleMap.Add(mod[0], mod[1]);
                }

                // ToList starts every search before the first await, while the loop below still
                // gathers results in list order.
                var searchTask = moduleMap.Select(task => SearchForTypeahead(searchItem, task.Key, task.Value)).ToList();

                foreach (var task in searchTask)
                {
                    // A faulted search throws at this await and ends the loop. Results already
                    // added are still returned, since the catch only logs.
                    await task;
                    if (task.Status == TaskStatus.RanToCompletion)
                        searchItems.AddRange(task.Result);
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogDebug("PeldaDex4TFSController.SearchForTorneTo() :: End");
            // AllowGet lets the JSON go back to GET requests, which MVC refuses by default.
            return Json(searchItems, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Searches one module by title. It returns an empty collection for an unknown module or an
        /// empty search term. Errors are logged and the collection is returned as is; a null
        /// result from the component is returned as an empty collection.
        /// </summary>
        public async Task<SearchItemCollection> SearchForTypeahead(string searchItem, string searchType, string searchTypeMap)
        {
            DebugLogger.LogDebug("PeldaDex4TFSController.SearchForTypeahead() :: Start");
            // The component is looked up before the try block, so an exception from
            // GetSearchableComponent is not caught here and faults the returned task.
            var component = UIUtility.GetSearchableComponent(searchType, ControllerContext);
            var itemCollection = new SearchItemCollection();
            try
            {
                // If no component found for the specified component, then return the empty list!
                if (component != null)
                {
                    // If search is created with an empty string, then just return the empty list.
                    if (string.IsNullOrEmpty(searchItem))
                    {
                        return itemCollection;
                    }
                    // Remove any duplicate spaces
                    searchItem = Regex.Replace(searchItem, @"\s+", " ");

                    // Request that the component perform its search.
                    itemCollection = await component.SearchByTitle(searchItem, searchType) ?? new SearchItemCollection();

                    // The title is searched with each run of whitespace, such as tabs or repeated
                    // spaces, collapsed to one space, without trimming. Work item results are
                    // returned as the component gave them. Every other type is stamped by
                    // addMetaDataToCollection using searchTypeMap, which that method matches
                    // against field 5 of the WebAccessAreas entries.
                    if (searchType != "torneToWebTfsWorkItem")
                    {
                        itemCollection = addMetaDataToCollection(itemCollection, searchTypeMap);
                    }
                }

                // This check only logs; an empty result is returned unchanged.
                if (itemCollection == null || itemCollection.Count == 0)
                {
                    DebugLogger.LogDebug("PeldaDex4TFSController.SearchForTypeahead() :: Not found from service");
                }
            }
            // Unfold any aggregate exceptions into the root exception.
            catch (AggregateException aggregateException)
            {
                // For an AggregateException only its inner exception is logged, or the aggregate
                // itself when it has none. Either catch returns the collection held so far: empty
                // if the failure came before the search returned, otherwise the unstamped results.
                DebugLogger.LogError(aggregateException.InnerException ?? aggregateException);
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }
            DebugLogger.LogDebug("PeldaDex4TFSController.SearchForTypeahead() :: End");
            return itemCollection;
        }
        #region method
        /// <summary>
        /// Finds the team with the given GUID in the team collection and returns its name.
        /// </summary>
        /// <param name="teamNodeCollection"></param>
        /// <param name="teamGuid"></param>
        /// <param name="tName"></param>
        /// <returns></returns>
        private bool TeamFound(ProjectNodeCollection teamNodeCollection, string teamGuid, ref string tName)
        {
            // A linear scan compares each node's id with teamGuid using case-sensitive string
            // equality. The first match writes its Name into tName and ends the scan. With a null
            // collection or no match the method returns false and leaves tName unchanged, so
            // callers keep the team name they had.
            var teamFound = false;
            if (teamNodeCollection != null)
            {
                //find the team in the selected collection where the product has provided the team GUID
                //as different instance of sprint if exist in different projects so need to find the right project's sprint GUID
                for (var i = 0; i < teamNodeCollection.Count; i++)
                {
                    if (teamNodeCollection[i].id == teamGuid)
                    {
                        tName = teamNodeCollection[i].Name;
                        teamFound = true;
                        break;
                    }
                }
            }

            return teamFound;
        }

        private SearchItemCollection addMetaDataToCollection(SearchItemCollection itemCollection, string searchType)
        {
            // The current request's scheme is passed to Url.Action, which makes the generated URL
            // absolute and on the same scheme as the page.
            var currentScheme = this.Url.RequestContext.HttpContext.Request.Url.Scheme;
            // Entries are separated by '#', and fields within an entry by '|': field 1 is the
            // area, 2 the controller, 3 the action, 4 the container id and 5 the key matched
            // against searchType. Field 0 is not read, and each entry is expected to carry at
            // least six fields.
            var webAccessAreas = System.Configuration.ConfigurationManager.AppSettings["WebAccessAreas"];
            string componentContainerId = string.Empty, componentUrl = string.Empty;
            string[] areas = webAccessAreas.Split('#');
            if (areas.Length > 0)
            {
                foreach (string area in areas)
                {
                    string[] areaProperties = area.Split('|');
                    // The first entry whose field 5 equals searchType wins. For example, entry
                    // "L|A|C|Act|box|K" with searchType "K" gives container id "box" and the
                    // absolute URL of action Act on controller C in area A.
                    if (searchType == areaProperties[5])
                    {
                        componentContainerId = areaProperties[4];
                        componentUrl = this.Url.Action(
                                    areaProperties[3],
                                    areaProperties[2],
                                    new { area = areaProperties[1] },
                                    currentScheme);
                        break;
                    }
                }
            }
            // Every item is stamped even when no entry matched, in which case both values are
            // empty strings. The same collection instance is modified and returned.
            foreach (SearchItem item in itemCollection)
            {
                item.ComponentContainerId = componentContainerId;
                item.ComponentUrl = componentUrl;
            }
            return itemCollection;
        }

        #endregion method
    }
}
