/*
 * Turns query folder collections into tree item lists for drop-down controls and serves
 * stakeholder (user and group) lists as JSON. The tree builders walk WIQueryFolder and WIQueryItem
 * data recursively. One tree builder depends on the hasChildren flags that SetHasChildrenProperty
 * sets. The stakeholder actions each block on GetStakeHoldersInfoCore().Result, then filter that
 * list. Some actions pass the result through GetReviewUsersInfosWithDefaultRole, which writes
 * default roles onto the objects in place. Two actions report failures through
 * mLastExceptionDetails and CONST_GETTING_USERS_ERROR. The remaining actions fill ViewBag and
 * return partial views.
 */
using System;
using System.Collections.Generic;
using Microsoft.ApplicationInsights;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using QueryDropDown=torneTo.Web.UI.Models.JQX_QueryDropDown;
using System.Linq;

using System.Xml.Linq;
using log4net;
using System.Threading.Tasks;
using System.Net.Http;

namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    {
        #region user defined functions

        /// <summary>
        /// Returns Query Folders (treeview with child structure (same as dialog box - org.)).  Allows User to select Query that contain child.
        ///	can't assign values directly because it will create the same instance of ComboTreeQueryFolderTreeViewItem.
        /// </summary>
        private List<QueryDropDown.ComboTreeQueryFolderTreeViewItem> GetQueryFolderEjTreeGridViewItemCollection(QueryDropDown.WIQueryFolderCollection folderCollection, ref int id, int parentid, QueryDropDown.ComboTreeQueryFolderTreeViewItem item)
        {
            // The id counter is passed by ref so that every nested call draws from one counter,
            // giving unique ids in depth-first order. Example: starting from id 0, folder A
            // (subfolder B, query q1) and then folder C get A=1, B=2, q1=3, C=4, with B and q1
            // carrying parentid 1. The item parameter is reassigned for each folder before it is
            // read, so its incoming value is not used.
            DebugLogger.LogDebug("CommonController.GetQueryFolderEjTreeGridViewItemCollection(): Start");

            // Holds only the items at this level; deeper items are reached through each item's
            // children list.
            List<QueryDropDown.ComboTreeQueryFolderTreeViewItem> ItemCollection = new List<QueryDropDown.ComboTreeQueryFolderTreeViewItem>();
            List<QueryDropDown.ComboTreeQueryFolderTreeViewItem> temp = null; ;
            QueryDropDown.ComboTreeQueryFolderTreeViewItem treeitem = null;

            // A null collection yields an empty list, which also ends the recursion.
            if (folderCollection != null)
            {
                foreach (QueryDropDown.WIQueryFolder folder in folderCollection)
                {
                    //can't assign values directly because it will create the same instance of ComboTreeQueryFolderTreeViewItem
                    //so need this patch of code

                    item = new QueryDropDown.ComboTreeQueryFolderTreeViewItem { text = folder.Name, id = (id + 1), parentid = parentid, hasChildren = folder.hasChildren, value = "Folder" };
                    // The folder is added before its children are built, so it keeps its place
                    // ahead of its later siblings even though its subtree takes the next ids.
                    ItemCollection.Add(item);

                    if (item.children == null)
                        item.children = new List<QueryDropDown.ComboTreeQueryFolderTreeViewItem>();


                    // The counter must advance before recursing, or the first subfolder would
                    // reuse this folder's id.
                    id = id + 1;

                    // Subfolders and queries are only read when hasChildren is already true, so
                    // the flag must be set beforehand (SetHasChildrenProperty does this); a folder
                    // flagged false shows no children even if it has some.
                    if (folder.hasChildren)
                    {

                        // This item's id becomes the parentid of the next level, and id comes back
                        // advanced past the whole subtree.
                        temp = GetQueryFolderEjTreeGridViewItemCollection(folder.SubFolders, ref id, item.id, item);

                        if (temp != null)
                        {
                            item.children.AddRange(temp);
                        }

                        // Queries are appended after all subfolders, so in a folder the subfolders
                        // come first and then the queries, each numbered after the whole subfolder
                        // tree.
                        temp = new List<QueryDropDown.ComboTreeQueryFolderTreeViewItem>();
                        foreach (QueryDropDown.WIQueryItem subQuery in folder.Queries)
                        {
                            // A query node stores its query id in value, where folders store
                            // "Folder", and it also carries the query text.
                            treeitem = new QueryDropDown.ComboTreeQueryFolderTreeViewItem { text = subQuery.Name, id = (id + 1), parentid = item.id, value = subQuery.id, hasChildren = subQuery.hasChildren, querytext = subQuery.QueryText };
                            id = id + 1;
                            temp.Add(treeitem);
                        }
                        if (temp != null)
                        {
                            item.children.AddRange(temp);
                        }
                    }
                }
            }
            DebugLogger.LogDebug("CommonController.GetQueryFolderTreeViewItemCollection(): End");
            return ItemCollection;
        }
        /// <summary>
        /// Unlike the id-numbered builder above, folders here all get the id "Folder" and queries
        /// get their own query id. There is no parent link, so nesting is expressed only through
        /// children. Subfolders and queries are always read, whatever hasChildren holds, so Queries
        /// must be non-null for every folder.
        /// </summary>
        private List<QueryDropDown.QueryFolderTreeViewItem> GetQueryFolderTreeViewItemCollection(QueryDropDown.WIQueryFolderCollection folderCollection)
        {
            DebugLogger.LogDebug("CommonController.GetQueryFolderTreeViewItemCollection(): Start");

            List<QueryDropDown.QueryFolderTreeViewItem> ItemCollection = new List<QueryDropDown.QueryFolderTreeViewItem>();
            QueryDropDown.QueryFolderTreeViewItem item = null;
            QueryDropDown.QueryFolderTreeViewItem subitem = null;

            if (folderCollection != null)
            {
                foreach (QueryDropDown.WIQueryFolder folder in folderCollection)
                {
                    item = new QueryDropDown.QueryFolderTreeViewItem { text = folder.Name, id = "Folder", hasChildren = folder.hasChildren };
                    // Recursing on a null SubFolders returns an empty list, so children is never
                    // null after this call.
                    item.children = GetQueryFolderTreeViewItemCollection(folder.SubFolders);


                    if (item.children == null)
                        item.children = new List<QueryDropDown.QueryFolderTreeViewItem>();


                    // Query leaves are added after the subfolder items, so each folder lists its
                    // subfolders before its queries.
                    foreach (QueryDropDown.WIQueryItem subQuery in folder.Queries)
                    {
                        subitem = new QueryDropDown.QueryFolderTreeViewItem { text = subQuery.Name, id = subQuery.id, hasChildren = subQuery.hasChildren, QueryText=subQuery.QueryText };
                        item.children.Add(subitem);
                    }

                    // The folder is added only after its whole subtree is built, which is the
                    // reverse of the order used by the id-numbered builder.
                    ItemCollection.Add(item);

                }
            }
            DebugLogger.LogDebug("CommonController.GetQueryFolderTreeViewItemCollection(): End");
            return ItemCollection;
        }

        /// <summary>
        /// Marks each folder as having children when it holds any query or subfolder. It recurses
        /// only into folders that get true; a folder set to false has no subfolders to visit
        /// anyway. Queries and SubFolders must be non-null for every folder reached.
        /// </summary>
        private void SetHasChildrenProperty(QueryDropDown.WIQueryFolderCollection folderCollection)
        {
            DebugLogger.LogDebug("CommonController.SetHasChildrenProperty(): Start");
            if (folderCollection == null)
            {
                DebugLogger.LogDebug("CommonController.SetHasChildrenProperty(): End");
                return;
            }
            foreach (QueryDropDown.WIQueryFolder folder in folderCollection)
            {
                if (folder.Queries.Count > 0 || folder.SubFolders.Count > 0)
                {
                    folder.hasChildren = true;
                    SetHasChildrenProperty(folder.SubFolders);
                }
                else
                {
                    folder.hasChildren = false;
                }
            }
            DebugLogger.LogDebug("CommonController.SetHasChildrenProperty(): End");
        }
        #endregion

        #region Deprecated Methods for modal
        /// <summary>
        /// Returns the stakeholders whose display name contains comboText, compared without case,
        /// and who have a non-empty email. Stakeholders already listed in the comma-separated
        /// stakeHolders ids are dropped. An empty comboText or a null source list gives an empty
        /// list.
        /// </summary>
        public List<StakeHolderInfo> GetUserInfo(string comboText, string stakeHolders)
        {
            DebugLogger.LogDebug("CommonController.ServerFilteringGetStakeHolder(): Start");            
            List<StakeHolderInfo> list = new List<StakeHolderInfo>();
            if (string.IsNullOrEmpty(comboText))
            {
                return list;
            }

            // .Result blocks the request thread until the stakeholder lookup task finishes.
            List<StakeHolderInfo> lstStakeholdersInfo = GetStakeHoldersInfoCore().Result;
            // An empty or null stakeHolders string splits into a single empty entry, so the loop
            // below still runs once. As a result, a group left with no emailed members is still
            // removed.
            List<string> lstStakeHolders = (stakeHolders ?? string.Empty).Split(',').ToList();

            if (lstStakeholdersInfo == null)
            {
                return list;
            }
            if (lstStakeholdersInfo.Count > 0)
            {
                // The email test compares against string.Empty only, so a null EmailAddress
                // passes; DisplayName must be non-null.
                lstStakeholdersInfo = lstStakeholdersInfo.Where(identity => ((identity.EmailAddress != string.Empty) && (identity.DisplayName.ToLower().Contains(comboText.ToLower())))).ToList(); ;
                List<StakeHolderInfo> subStakeholdersToRemove = new List<StakeHolderInfo>();
                // Removals are collected first and applied after the loops, because removing from
                // lstStakeholdersInfo while enumerating it would throw.
                foreach (string item in lstStakeHolders)
                {
                    foreach (StakeHolderInfo user in lstStakeholdersInfo)
                    {
                        if (!user.IsGroup)
                        {
                            if (item == user.Id)
                            {
                                subStakeholdersToRemove.Add(user);
                            }
                        }
                        else if (user.IsGroup && user.SubStakeholders != null)
                        {
                            // A group is dropped when every one of its emailed members is already
                            // selected. Example: with "u1,u2" selected, a group of u1 and u2 is
                            // dropped, but a group of u1 and u3 is kept.
                            bool removeStakeholder = true;
                            // This replaces the group's member list on the returned object, so
                            // callers receive groups with only their emailed members.
                            user.SubStakeholders = user.SubStakeholders.Where(identity => (identity.EmailAddress != string.Empty)).ToList();
                            foreach (StakeHolderInfo subUser in user.SubStakeholders)
                            {
                                if (!lstStakeHolders.Exists(s => s == subUser.Id))
                                {
                                    removeStakeholder = false;
                                }
                            }
                            if (removeStakeholder == true)
                            {
                                subStakeholdersToRemove.Add(user);
                            }
                        }
                    }
                }

                // A group can be queued once for each selected id; after the first Remove, the
                // later ones find nothing and just return false.
                foreach (StakeHolderInfo stakeholder in subStakeholdersToRemove)
                {
                    lstStakeholdersInfo.Remove(stakeholder);
                }
                // Fills in default roles on the filtered users in place, before they are returned.
                GetReviewUsersInfosWithDefaultRole(lstStakeholdersInfo);
            }
            DebugLogger.LogDebug("CommonController.ServerFilteringGetStakeHolder(): End");
            return lstStakeholdersInfo;
        }

        /// <summary>
        /// Applies the same filtering and removal rules as GetUserInfo, but wraps the result in
        /// JSON allowing GET. Empty input and a null source both return an empty JSON array rather
        /// than an error.
        /// </summary>
        public JsonResult ServerFilteringGetStakeHolder(string comboText, string stakeHolders)
        {
            DebugLogger.LogDebug("CommonController.ServerFilteringGetStakeHolder(): Start");
            if (string.IsNullOrEmpty(comboText))
            {
                return Json(new List<StakeHolderInfo>(), JsonRequestBehavior.AllowGet);

            }

            List<StakeHolderInfo> lstStakeholdersInfo = GetStakeHoldersInfoCore().Result;
            List<string> lstStakeHolders = (stakeHolders ?? string.Empty).Split(',').ToList();

            if (lstStakeholdersInfo == null)
            {
                return Json(new List<StakeHolderInfo>(), JsonRequestBehavior.AllowGet);
            }
            if (lstStakeholdersInfo.Count > 0)
            {
                lstStakeholdersInfo = lstStakeholdersInfo.Where(identity => (identity.EmailAddress != string.Empty) && (identity.DisplayName.ToLower().Contains(comboText.ToLower()))).ToList(); ;
                List<StakeHolderInfo> subStakeholdersToRemove = new List<StakeHolderInfo>();
                foreach (string item in lstStakeHolders)
                {
                    foreach (StakeHolderInfo user in lstStakeholdersInfo)
                    {
                        if (!user.IsGroup)
                        {
                            if (item == user.Id)
                            {
                                subStakeholdersToRemove.Add(user);
                            }
                        }
                        else if (user.IsGroup && user.SubStakeholders != null)
                        {
                            bool removeStakeholder = true;
                            // Replacing SubStakeholders here also changes which members
                            // GetReviewUsersInfosWithDefaultRole later assigns roles to.
                            user.SubStakeholders = user.SubStakeholders.Where(identity => (identity.EmailAddress != string.Empty)).ToList();
                            foreach (StakeHolderInfo subUser in user.SubStakeholders)
                            {
                                if (!lstStakeHolders.Exists(s => s == subUser.Id))
                                {
                                    removeStakeholder = false;
                                }
                            }
                            if (removeStakeholder)
                            {
                                subStakeholdersToRemove.Add(user);
                            }
                        }
                    }
                }

                foreach(StakeHolderInfo stakeholder in subStakeholdersToRemove)
                {
                    lstStakeholdersInfo.Remove(stakeholder);
                }
                GetReviewUsersInfosWithDefaultRole(lstStakeholdersInfo);
            }
            DebugLogger.LogDebug("CommonController.ServerFilteringGetStakeHolder(): End");
            return Json(lstStakeholdersInfo, JsonRequestBehavior.AllowGet); ;
        }

        /// <summary>
        /// Sets Role on each user, or on each non-group member of a group, one level deep, when
        /// UsersDefaultRoles has an entry. An entry matches when its User equals the user's email
        /// or account name, ignoring case, and Find takes the first such entry. Any exception is
        /// logged and swallowed, so users handled before the failure keep their new roles.
        /// </summary>
        public void GetReviewUsersInfosWithDefaultRole(List<StakeHolderInfo> userLists)
        {
            DebugLogger.LogStart("CommonController", "GetReviewUsersInfosWithDefaultRole");
            try
            {
                if (UsersDefaultRoles != null)
                {
                    List<UsersDefaultRole> usersDefaultRole = (UsersDefaultRoles.UsersDefaultRole).ToList();

                    foreach (StakeHolderInfo user in userLists)
                    {
                        if (!user.IsGroup)
                        {
                            // EmailAddress and AccountName must be non-null here; otherwise
                            // ToLower throws, and the catch below ends the whole pass.
                            UsersDefaultRole defaultUser = usersDefaultRole.Find(f => f.User.ToLower().Equals(user.EmailAddress.ToLower()) || f.User.ToLower().Equals(user.AccountName.ToLower()));
                            if (defaultUser != null)
                            {
                                user.Role = defaultUser.Role;
                            }
                        }
                        else
                        {
                            List<StakeHolderInfo> subUsers = user.SubStakeholders;
                            if (subUsers != null)
                            {
                                foreach (StakeHolderInfo subUser in subUsers)
                                {
                                    if (!subUser.IsGroup)
                                    {
                                        UsersDefaultRole defaultSubUser = usersDefaultRole.Find(f => f.User.ToLower().Equals(subUser.EmailAddress.ToLower()) || f.User.ToLower().Equals(subUser.AccountName.ToLower()));
                                        if (defaultSubUser != null)

                                        {
                                            subUser.Role = defaultSubUser.Role;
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
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("CommonController", "GetReviewUsersInfosWithDefaultRole");
        }

        /// <summary>
        /// Returns the known stakeholders whose display name appears in lstStakeholders, after the
        /// incoming names go through GetHtmlDecodedStrings.
        /// </summary>
        public JsonResult GetSelectedStakeHolders(string[] lstStakeholders)
        {
            DebugLogger.LogStart("CommonController", "GetSelectedStakeHolders");
            List<StakeHolderInfo> Users = new List<StakeHolderInfo>();
            if (lstStakeholders == null || lstStakeholders.Count() <= 0)
            {
                return Json(new List<StakeHolderInfo>(), JsonRequestBehavior.AllowGet);
            }

            List<StakeHolderInfo> lstStakeholdersInfo = GetStakeHoldersInfoCore().Result;
   

            if (lstStakeholdersInfo == null)
            {
                return Json(new List<StakeHolderInfo>(), JsonRequestBehavior.AllowGet);
            }
            lstStakeholders = GetHtmlDecodedStrings(lstStakeholders);
            if (lstStakeholdersInfo.Count > 0)
            {
                for (int k = 0; k < lstStakeholdersInfo.Count; k++)
                {
                    StakeHolderInfo temp = lstStakeholdersInfo[k];
                    // The stored name is trimmed and lowercased, but the incoming names are
                    // compared exactly, so they must already be lowercase and trimmed to match.
                    if (lstStakeholders.Contains(temp.DisplayName.Trim().ToLower()))
                    {
                        Users.Add(temp);
                    }
                    // Logs the account, domain, email and id of every stakeholder at debug level,
                    // whether or not it matched.
                    DebugLogger.LogDebug("AccountName:" + temp.AccountName + ",DisplayName:" + temp.DisplayName + ",Domain:" + temp.DomainName + ",EmailAddress:" + temp.EmailAddress + ",Id:" + temp.Id);
                }
            }
            // Default roles are applied only to the matched users.
            GetReviewUsersInfosWithDefaultRole(Users);
            DebugLogger.LogEnd("CommonController", "GetSelectedStakeHolders");
            return Json(Users, JsonRequestBehavior.AllowGet);
        }
        #endregion
        
        #region Activity Control methods

        /// <summary>
        /// Despite being async, this action blocks on .Result and awaits nothing. When
        /// usersWithEmailOnly is true, users with an empty email are dropped.
        /// </summary>
        public async Task<ActionResult> Stackholders(bool usersWithEmailOnly)
        {
            DebugLogger.LogDebug("CommonController.Stackholders(): Start");

            List<StakeHolderInfo> lstStakeholdersInfo = GetStakeHoldersInfoCore().Result;

            bool isLoggedInUserAvailable = false;
            if (lstStakeholdersInfo != null)
            {
                if (usersWithEmailOnly && lstStakeholdersInfo.Count > 0)
                {
                    lstStakeholdersInfo = lstStakeholdersInfo.Where(identity => (identity.EmailAddress != string.Empty)).ToList();
                }
            }
            // The flag depends only on the signed-in user's email being non-empty; a null email
            // also counts as available.
            if (LoginUserInfo.EmailAddress != string.Empty)
            {
                isLoggedInUserAvailable = true;
            }
            // error is true when an exception was recorded or the list is null. errorDetail
            // prefers the exception report, then the constant message for a null list, and is
            // otherwise empty.
            var r = Json(new { isLoggedInUserAvailable, stakeholdersInfo=lstStakeholdersInfo, error = mLastExceptionDetails != null || lstStakeholdersInfo==null? true:false, 
                errorDetail = mLastExceptionDetails != null ? ExceptionHelper.ReportException(mLastExceptionDetails) : (lstStakeholdersInfo==null? CONST_GETTING_USERS_ERROR : "")},
                JsonRequestBehavior.AllowGet);

            DebugLogger.LogDebug("CommonController.Stackholders(): End");
            return r;
        }

        /// <summary>
        /// Returns only the stakeholders flagged IsGroup, with the same error and errorDetail rules
        /// as Stackholders. A null list is passed through as null, with error set.
        /// </summary>
        public async Task<ActionResult> GetAllUsersGroups()
        {
            DebugLogger.LogDebug("CommonController.GetAllUsersGroups(): Start");            

            List<StakeHolderInfo> lstStakeholdersInfo = GetStakeHoldersInfoCore().Result;

            if (lstStakeholdersInfo != null && lstStakeholdersInfo.Count > 0)
            {
                lstStakeholdersInfo = lstStakeholdersInfo.Where(identity => identity.IsGroup).ToList();
            }

            var r = Json(new { stakeholdersInfo = lstStakeholdersInfo, error = mLastExceptionDetails != null || lstStakeholdersInfo == null ? true : false, 
                errorDetail = mLastExceptionDetails != null ? ExceptionHelper.ReportException(mLastExceptionDetails): (lstStakeholdersInfo == null ? CONST_GETTING_USERS_ERROR : "") },
                JsonRequestBehavior.AllowGet);

            DebugLogger.LogDebug("CommonController.GetAllUsersGroups(): End");

            return r;

        }
        #endregion
        #region Edit Work item methods
        /// <summary>
        /// Passes the container id and the date pattern to the partial view through ViewBag.
        /// </summary>
        public ActionResult EditWorkItemsPlugin(string containerId)
        {
            DebugLogger.LogStart("CommonController", "EditWorkItemsPlugin");
            ViewBag.containerId = containerId;
            ViewBag.DateFormat = GetDatePattern();
            DebugLogger.LogEnd("CommonController", "EditWorkItemsPlugin");
            return PartialView();
        }
        #endregion

        #region Discussions
        /// <summary>
        /// Using discussion control similar to common.discussion.jsx, its multi view duplicated for deadline work items, it contains all apis for discussion
        /// </summary>
        /// <param name="id">wi Id</param>
        /// <param name="containerId">elemnt id</param>
        /// <param name="showTextEditorOnTop">text editor on top of discussion cards</param>
        /// <param name="showAddcommentButton">show add comment button</param>
        /// <param name="componetName">component Name using discussion control</param>
        /// <returns>partial view markup</returns>
        public ActionResult Discussion(string id, string containerId, bool showTextEditorOnTop, bool showAddcommentButton, string componetName)
        {
            DebugLogger.LogDebug("CommonController.Discussion(): Start");

            //track discussion activity with Module Name as param
            var modal = new Dictionary<string, string>
              {{ "Module", componetName }};
            // Each call records a "Discussion" event in Application Insights, tagged with the
            // calling component's name under "Module".
            MvcApplication.AppInsights.TrackEvent("Discussion", modal);

            ViewBag.WorkItemId = id;
            ViewBag.Message = "Discussion Page";
            ViewBag.ControlId = containerId;
            // These two flags are passed to the view unchanged, to control where the editor
            // appears and whether the add comment button is shown.
            ViewBag.showTextEditorOnTop = showTextEditorOnTop;
            ViewBag.showAddcommentButton = showAddcommentButton;
            DebugLogger.LogDebug("CommonController.Discussion(): End");

            return PartialView();
        }
        #endregion
    }
}
