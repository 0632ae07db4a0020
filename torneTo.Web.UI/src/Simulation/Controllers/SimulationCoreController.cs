/*
 * Keeps a per-session tree of folder and file items for the current project and team, and turns it
 * into a single-root shape for a Syncfusion tree view. The tree lives in a session dictionary
 * keyed by ProjectUri followed by TeamName. FolderAndFileCollection reads and writes that entry,
 * and AddScitemInSession, FindFolderWithId and UpdateFileStatusInSession change the stored items
 * in place. ConvertedFolderAndFileCollection rebuilds the root wrapper from the stored tree on
 * every read. The rest of the class is a set of Before/After callback hooks that return success,
 * and a few of them also build linked work item models with a color code.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;

namespace torneTo.Web.UI.Simulation.Controllers
{
    /// <summary>
    /// Controller holding the session folder tree plus work item callbacks; most hooks pass
    /// straight through with OperationStatusTypes.Success and no payload.
    /// </summary>
    public class SimulationCoreController : BaseController, IWIManagment
    {
        #region Properties

        /// <summary>
        /// Page limit read from the RecentPagesLimit app setting on every access, with no caching,
        /// and a fallback of 5. For example "10" gives 10, while "0", "-3", an empty value or a
        /// missing key all give 5.
        /// </summary>
        public static int RecentPagesLimit
        {
            get
            {
                // A value that is present but not numeric makes Convert.ToInt32 throw
                // FormatException, and that exception reaches the caller.
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["RecentPagesLimit"]))
                {
                    int recentPagesLimit = Convert.ToInt32(ConfigurationManager.AppSettings["RecentPagesLimit"]);
                    if (recentPagesLimit > 0)
                        return recentPagesLimit;
                    else
                        return 5;
                }
                return 5;
            }
        }

        /// <summary>
        /// Same rules as RecentPagesLimit but read from DraftPagesLimit: a positive integer is used
        /// as is, and anything else that parses, or no value at all, gives 5.
        /// </summary>
        public static int DraftPagesLimit
        {
            get
            {
                // Non-numeric text here also throws FormatException from Convert.ToInt32 instead
                // of falling back to 5.
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["DraftPagesLimit"]))
                {
                    int draftPagesLimit = Convert.ToInt32(ConfigurationManager.AppSettings["DraftPagesLimit"]);
                    if (draftPagesLimit > 0)
                        return draftPagesLimit;
                    else
                        return 5;
                }
                return 5;
            }
        }

        /// <summary>
        /// The getter returns the collection instance kept in the session dictionary, so adding to
        /// it changes the stored tree. Assigning null is ignored and does not clear the entry.
        /// </summary>
        public ScItemCollection FolderAndFileCollection
        {
            get { return GetFoldersAndFilesCollectionFromDictionary(); }
            set { SetFoldersAndFilesCollectionInDictionary(value); }
        }

        /// <summary>
        /// Builds a new root wrapper on each read. Child items keep the SubFolders and SubFiles
        /// lists set on them by earlier conversions.
        /// </summary>
        public ScItemCollection ConvertedFolderAndFileCollection
        {
            get
            {
                return ConvertFolderExplorerCollectionForSyncfusion(FolderAndFileCollection);
            }
        }

        #endregion

        #region File Update Utilities
        /// <summary>
        /// Method to create data collection with Root Folder according to Syncfusion Tree View
        /// </summary>
        internal ScItemCollection ConvertFolderExplorerCollectionForSyncfusion(ScItemCollection tempScItemCollection)
        {
            DebugLogger.LogDebug("SimulationCoreController.ConvertFolderExplorerCollectionForSyncfusion() :: Start");
            // The result always holds exactly one item: a new root folder with RelServerPath "/".
            // It is returned even when the input is null, and it then has no children.
            ScItemCollection scItemCollection = new ScItemCollection();
            ScFolderItem scFolderItem = new ScFolderItem { RelServerPath = "/", Name = "Requirements Definition" };
            // Links the stored items themselves under the root. The root is new, but the child
            // folders and files are the same instances as in the session tree.
            if (tempScItemCollection != null)
                ConvertFolderExplorerItemForSyncfusion(tempScItemCollection, scFolderItem);
            scItemCollection.Add(scFolderItem);
            DebugLogger.LogDebug("SimulationCoreController.ConvertFolderExplorerCollectionForSyncfusion() :: End");
            return scItemCollection;
        }

        /// <summary>
        /// Walks the collection depth first. Each folder item is processed down to its descendants
        /// before it is attached to parentItem, and the Children lists are copied into SubFolders
        /// and SubFiles.
        /// </summary>
        private void ConvertFolderExplorerItemForSyncfusion(ScItemCollection tempScItemCollection, ScFolderItem parentItem)
        {
            DebugLogger.LogDebug("SimulationCoreController.ConvertFolderExplorerItemForSyncfusion() :: Start");
            foreach (ScItem item in tempScItemCollection)
            {
                // Items that are neither ScFolderItem nor ScFileItem are skipped.
                ScFolderItem childFolder = item as ScFolderItem;
                if (childFolder != null)
                {
                    // An ScFolderItem whose IsFolder is false is dropped completely. It is not
                    // linked as a folder, and because the else branch only runs for non-folder
                    // types, it is not linked as a file either.
                    if (childFolder.IsFolder)
                    {
                        // Descendants are linked only when Children holds at least one item. An
                        // empty or null Children leaves the folder with whatever SubFolders and
                        // SubFiles it already had.
                        if (childFolder.Children != null && childFolder.Children.Count > 0)
                        {
                            ConvertFolderExplorerItemForSyncfusion(childFolder.Children, childFolder);
                        }

                        // SubFolders is created lazily, so a folder with no child folders keeps a
                        // null SubFolders list.
                        if (parentItem.SubFolders == null)
                        {
                            parentItem.SubFolders = new ScItemCollection();
                        }

                        // Because the same instances are linked again on every conversion, this
                        // Contains check keeps repeated reads from adding a folder twice to a list
                        // kept from an earlier pass.
                        if (!parentItem.SubFolders.Contains(childFolder))
                        { parentItem.SubFolders.Add(childFolder); }
                    }
                }
                else
                {
                    // Files go into SubFiles using the same lazy creation and duplicate check as
                    // folders.
                    ScFileItem childFile = item as ScFileItem;
                    if (childFile != null)
                    {
                        if (parentItem.SubFiles == null)
                        {
                            parentItem.SubFiles = new ScItemCollection();
                        }
                        if (!parentItem.SubFiles.Contains(childFile))
                        {
                            parentItem.SubFiles.Add(childFile);
                        }
                    }
                }
            }
            DebugLogger.LogDebug("SimulationCoreController.ConvertFolderExplorerItemForSyncfusion() :: End");
        }
        #endregion

        #region Sessioin Utilities

        /// <summary>
        /// Property used for getting/setting the session dictionary of folder and file collections
        /// </summary>
        private Dictionary<string, ScItemCollection> FolderAndFileCollectionDictionary
        {
            get
            {
                // Returns null when the session has no entry, or when the entry is not a
                // Dictionary<string, ScItemCollection>.
                return (Session["FolderAndFileCollectionDictionary"] as Dictionary<string, ScItemCollection>);
            }
            set
            {
                Session["FolderAndFileCollectionDictionary"] = value;
            }
        }

        /// <summary>
        /// Method used for setting the folder and file collection in the dictionary, keyed by project and team
        /// </summary>
        private void SetFoldersAndFilesCollectionInDictionary(ScItemCollection scItemCollection)
        {
            // Works on the dictionary object held in the session. When it already exists, changes
            // made to it are live without writing it back to the session.
            var fileAndFolderCollectionDictionary = FolderAndFileCollectionDictionary;
            if (scItemCollection != null)
            {
                if (fileAndFolderCollectionDictionary != null)
                {
                    // The key is ProjectUri with TeamName appended, so a null or empty team gives
                    // the same key as having no team. For example, ProjectUri "p" with team "t"
                    // gives "pt", and with no team it gives "p".
                    if (fileAndFolderCollectionDictionary.ContainsKey(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)))
                    {
                        fileAndFolderCollectionDictionary[ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)] = scItemCollection;
                    }
                    else
                    {
                        // Add is only reached when the key is absent, so it cannot throw for a
                        // duplicate key.
                        fileAndFolderCollectionDictionary.Add(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), scItemCollection);
                    }
                }
                else
                {
                    // This is the first store in the session. A new dictionary is created, filled,
                    // and then assigned through the property so that it is saved in Session.
                    fileAndFolderCollectionDictionary = new Dictionary<string, ScItemCollection>();
                    fileAndFolderCollectionDictionary[ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)] = scItemCollection;
                    FolderAndFileCollectionDictionary = fileAndFolderCollectionDictionary;
                }
            }

        }

        /// <summary>
        /// Method used for getting the folder and file collection of the current project and team from the dictionary
        /// </summary>
        private ScItemCollection GetFoldersAndFilesCollectionFromDictionary()
        {
            // This returns null when the session has no dictionary yet or nothing has been stored
            // for the current project and team. Callers must handle that case, as AddScitemInSession
            // does when the item goes to the root path.
            var fileAndFolderCollectionDictionary = FolderAndFileCollectionDictionary;
            // Stays null unless both the dictionary and the key for the current project and team
            // exist.
            ScItemCollection scItemCollection = null;

            if (fileAndFolderCollectionDictionary != null)
            {
                if (fileAndFolderCollectionDictionary.ContainsKey(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)))
                {
                    scItemCollection = fileAndFolderCollectionDictionary[ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)];
                }
            }

            return scItemCollection;
        }

        /// <summary>
        /// Adds an item under the root when parentPath is "/". Otherwise parentPath is used as a
        /// folder id for FindFolderWithId. A null item does nothing, and an id that is not found
        /// drops the item with no error.
        /// </summary>
        public void AddScitemInSession(ScItem scItem, string parentPath)
        {
            DebugLogger.LogDebug("SimulationCoreController.AddScitemInSession() :: Start");

            if (scItem != null)
            {
                // Only the exact string "/" counts as root. Any other value, including an empty
                // string, is treated as a folder id.
                if (parentPath == "/")
                {
                    // The setter stores the new empty collection, and the next line reads it back
                    // through the getter. Without this step, the Add would run on null when
                    // nothing has been stored yet.
                    if (FolderAndFileCollection == null)
                        FolderAndFileCollection = new ScItemCollection();
                    // Adds to the instance that is stored in the session dictionary, so no
                    // write-back is needed.
                    FolderAndFileCollection.Add(scItem);
                }
                else
                {
                    // Receives the Children list of the matching folder. That list may have just
                    // been created by FindFolderWithId, and adding to it updates the session tree
                    // in place.
                    ScItemCollection scItemCollection = FindFolderWithId(FolderAndFileCollection, parentPath);
                    if (scItemCollection != null)
                    {
                        scItemCollection.Add(scItem);
                    }
                }
            }

            DebugLogger.LogDebug("SimulationCoreController.AddScitemInSession() :: End");
        }

        /// <summary>
        /// Searches the tree depth first, in pre-order, for the first ScFolderItem whose id
        /// matches, and returns that folder's Children. It returns null for a null collection or
        /// when no folder matches, and entries that are not folders are passed over.
        /// </summary>
        public ScItemCollection FindFolderWithId(ScItemCollection scItemsCollection, string id)
        {
            DebugLogger.LogDebug("FormJSController.FindFolderWithId() :: Start");
            ScItemCollection foundSubCollection = null;
            if (scItemsCollection != null)
            {
                for (int index = 0; index < scItemsCollection.Count; index++)
                {
                    ScFolderItem scFolderItem = scItemsCollection[index] as ScFolderItem;
                    if (scFolderItem != null)
                    {
                        // The id comparison is an exact string ==, so case and whitespace must
                        // match.
                        if (scFolderItem.id == id)
                        {
                            // Creates Children when it is missing, so that callers always get a
                            // list they can add to. This means the lookup itself can change the
                            // tree.
                            if (scFolderItem.Children == null)
                            {
                                scFolderItem.Children = new ScItemCollection();
                            }
                            foundSubCollection = scFolderItem.Children;
                            break;
                        }
                        else
                        {
                            // Searches deeper into this folder before moving to its next sibling.
                            // A null Children returns null right away, and the loop then
                            // continues.
                            foundSubCollection = FindFolderWithId(scFolderItem.Children, id);
                            if (foundSubCollection != null)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            DebugLogger.LogDebug("FormJSController.FindFolderWithId() :: End");
            return foundSubCollection;
        }

        /// <summary>
        /// Method to set Folder & File for checkin status in session.
        /// </summary>
        public bool UpdateFileStatusInSession(string fileServerPath, ScItemStatus fileItemStatus)
        {
            DebugLogger.LogDebug("FormJSController.UpdateFileCheckInInSession() :: Start");

            // Stays false unless the item is found and is a file. Folders, misses and thrown
            // exceptions all leave it false.
            bool fileCheckInStatus = false;

            try
            {
                // FindScItemByWorkItemId runs over the session tree of the current project and
                // team. A missing tree is passed in as null.
                ScItem scItem = FindScItemByWorkItemId(fileServerPath, FolderAndFileCollection);

                // Only file items get the new status. A folder that matches the path is left
                // unchanged, and the method reports false for it.
                if (scItem != null && scItem is ScFileItem)
                {
                    (scItem as ScFileItem).Status = fileItemStatus;
                    fileCheckInStatus = true;
                }

                DebugLogger.LogDebug("FormJSController.UpdateFileCheckInInSession() :: End");
            }
            catch (Exception ex)
            {

                // Any exception is logged and swallowed, so the caller only sees false. The End
                // debug entry above is written only when no exception occurs.
                DebugLogger.LogError(ex, "FormJSController.UpdateFileCheckInInSession() :: End with Exception");
            }

            return fileCheckInStatus;
        }

        /// <summary>
        /// Method to send selected item if it exist
        /// </summary>
        /// <param name="scItemsCollection"></param>
        /// <param name="fileServerPath"></param>
        private ScFileItem FindItemUsingServerPath(ScItemCollection scItemsCollection, string fileServerPath)
        {
            // Searches the tree depth first for a file whose RelServerPath equals fileServerPath
            // exactly. It returns the first match, or null for a null collection or no match.
            DebugLogger.LogDebug("FormJSController.FindItemUsingServerPath() :: Start");
            ScFileItem foundItem = null;
            if (scItemsCollection != null)
            {

                for (int index = 0; index < scItemsCollection.Count; index++)
                {
                    ScItem scItem = scItemsCollection[index];
                    if (scItem != null)
                    {
                        // Items are routed by their IsFolder flag rather than by type. A folder is
                        // never returned, even when its own path matches.
                        if (scItem.IsFolder)
                        {
                            ScFolderItem scFolderItem = scItem as ScFolderItem;
                            // An item flagged IsFolder that is not an ScFolderItem cannot be
                            // searched into, so it is skipped.
                            if (scFolderItem == null)
                                continue;
                            foundItem = FindItemUsingServerPath(scFolderItem.Children, fileServerPath);
                            if (foundItem == null)
                                continue;
                            break;
                        }
                        else
                        {
                            // Ordinal string equality, so "/a/b.txt" does not match "/A/b.txt" or
                            // a path with a trailing slash.
                            if (scItem.RelServerPath == fileServerPath)
                            {
                                ScFileItem scFileItem = scItem as ScFileItem;
                                if (scFileItem != null)
                                {
                                    foundItem = scFileItem;
                                    break;
                                }

                            }
                        }
                    }
                }
            }

            DebugLogger.LogDebug("FormJSController.FindItemUsingServerPath() :: End");

            return foundItem;
        }

        #endregion

        #region Callback Methods

        #region Common Operation Callback

        /// <summary>
        /// Pre-create hook that always allows the operation. The parameters are not read.
        /// </summary>
        public OperationResult BeforeCreateWorkItem(string wiType, string wiTitle, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterCreateWorkItem(WorkItemInfo workItemInfo, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        #endregion

        #region Common Operation Callback

        public OperationResult BeforeCreateWorkItemFromWorkItemMapping(string wiType, string wiTitle, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterCreateWorkItemFromWorkItemMapping(WorkItemInfo workItemInfo, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        #endregion
        #region WorkItem Link Callback

        public OperationResult BeforeCreateLinkedWorkItem(string wiType, string wiTitle, string linkType, string workitemId)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Turns each link into a LinkedWorkItemModel, including AreaPath and Iteration, and
        /// returns the list as the result payload. linkInfoCollection must not be null, or the
        /// foreach throws NullReferenceException.
        /// </summary>
        public OperationResult AfterCreateLinkedWorkItem(string wId, string linkedWid, string linkType, WorkItemInfo workItemInfo, LinkInfoCollection linkInfoCollection)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            LinkedWorkItemCollectionModel linkedWorkItemCollectionModel = new LinkedWorkItemCollectionModel();

            // Each item's LinkedWorkItemInfo is dereferenced without a check, so every link must
            // carry one.
            foreach (var item in linkInfoCollection)
            {
                LinkedWorkItemModel linkedWorkItemModel = new LinkedWorkItemModel
                {
                    WorkItemId = item.LinkedWorkItemInfo.WorkItemId,
                    WorkItemTitle = item.LinkedWorkItemInfo.WorkItemTitle,
                    WorkItemType = item.LinkedWorkItemInfo.WorkItemType,
                    LinkType = item.LinkType,
                    State = item.LinkedWorkItemInfo.State,
                    RevisionNumber = item.LinkedWorkItemInfo.RevisionNumber,
                    AreaPath = item.LinkedWorkItemInfo.AreaPath,
                    Iteration = item.LinkedWorkItemInfo.Iteration
                };

                // Runs SetColorCodeValue on each model before it is added, so every model in the
                // payload has been through SetColorCodeValue.
                this.SetColorCodeValue(linkedWorkItemModel);
                linkedWorkItemCollectionModel.Add(linkedWorkItemModel);
            }

            // The result returned here is newly built with the models. The operationResult created
            // at the start is not the value returned.
            return new OperationResult(OperationStatusTypes.Success, linkedWorkItemCollectionModel);
        }

        public OperationResult BeforeCreateLinkToExistingWorkItem(List<int> workitemIds, string workitemId)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Changes the caller's models in place: each one gets linkType and a color code. The
        /// result carries no payload, and a null collection throws at the foreach.
        /// </summary>
        public OperationResult AfterCreateLinkToExistingWorkItem(LinkedWorkItemCollectionModel workItemCollection, string linkType, string wId)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);

            foreach (var linkedWorkItemModel in workItemCollection)
            {
                // Every model in the batch is given the same link type that was passed in.
                linkedWorkItemModel.LinkType = linkType;
                SetColorCodeValue(linkedWorkItemModel);
            }

            return operationResult;
        }

        public OperationResult BeforeDeleteLinkBetweenWorkItems()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterDeleteLinkBetweenWorkItems(string wId, List<int> linkedWid, string linkType)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeGetAllLinkedWorkItemsWithPage(string wId)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Builds models from the paged link information. Unlike AfterCreateLinkedWorkItem, it does
        /// not copy AreaPath or Iteration.
        /// </summary>
        public OperationResult AfterGetAllLinkedWorkItemsWithPage(AllLinkInfoParam allLinkInfoParam)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            LinkedWorkItemCollectionModel linkedWorkItemCollectionModel = new LinkedWorkItemCollectionModel();

            // A null parameter or a null LinkInfoCollection gives plain Success with no payload
            // instead of an exception. An empty collection still returns an empty model list as
            // the payload.
            if (allLinkInfoParam != null && allLinkInfoParam.LinkInfoCollection != null)
            {
                foreach (var item in allLinkInfoParam.LinkInfoCollection)
                {
                    LinkedWorkItemModel linkedWorkItemModel = new LinkedWorkItemModel
                    {
                        WorkItemId = item.LinkedWorkItemInfo.WorkItemId,
                        WorkItemTitle = item.LinkedWorkItemInfo.WorkItemTitle,
                        WorkItemType = item.LinkedWorkItemInfo.WorkItemType,
                        LinkType = item.LinkType,
                        State = item.LinkedWorkItemInfo.State,
                        RevisionNumber = item.LinkedWorkItemInfo.RevisionNumber
                    };

                    SetColorCodeValue(linkedWorkItemModel);
                    linkedWorkItemCollectionModel.Add(linkedWorkItemModel);
                }

                // The payload is attached only inside this guard. That is how an empty list is
                // told apart from missing input.
                operationResult = new OperationResult(OperationStatusTypes.Success, linkedWorkItemCollectionModel);
            }
            return operationResult;
        }

        #endregion

        #region Work Item Callback

        public OperationResult BeforeGetWorkItemByIds(List<int> workItemIds, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Adds a color code to each returned work item in place, using a temporary
        /// LinkedWorkItemModel as the input to SetColorCodeValue. The result has no payload, and a
        /// null collection throws at the foreach.
        /// </summary>
        public OperationResult AfterGetWorkItemByIds(WorkItemInfoCollection workItemCollection, string customdata)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);

            foreach (var item in workItemCollection)
            {
                LinkedWorkItemModel linkedWorkItemModel = new LinkedWorkItemModel
                {
                    WorkItemId = item.WorkItemId,
                    WorkItemTitle = item.WorkItemTitle,
                    WorkItemType = item.WorkItemType,
                    State = item.State,
                    RevisionNumber = item.RevisionNumber
                };

                // The temporary model carries only the id, title, type, state and revision.
                // SetColorCodeValue works from those fields and nothing else.
                SetColorCodeValue(linkedWorkItemModel);
                // Copies the computed color back onto the WorkItemInfo. The temporary model is
                // then discarded.
                item.WorkItemColorCode = linkedWorkItemModel.WorkItemColorCode;
            }

            return operationResult;
        }

        public OperationResult BeforeGetWorkItemByRevisions(List<int> workItemIds, List<int> revisions, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Revision lookups get no color code, unlike AfterGetWorkItemByIds. The collection is
        /// passed through untouched.
        /// </summary>
        public OperationResult AfterGetWorkItemByRevisions(WorkItemInfoCollection workItemCollection, string customdata)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeGetWorkItemByTitle(string title)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterGetWorkItemByTitle(WorkItemInfoCollection workItemInfoCollection)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeGetWorkItemsByQuery(string queryGuid)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterGetWorkItemsByQuery(WorkItemInfoCollection workItemInfoCollection)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeGetWorkItemsByQueryString(string queryString)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterGetWorkItemsByQueryString(WorkItemInfoCollection workItemInfoCollection)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeGetWorkItemByCreateDate()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterGetWorkItemByCreateDate(WorkItemInfoCollection workItemInfoCollection)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeGetWorkItemByRevision()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterGetWorkItemByRevision(WorkItemInfo workItemInfo)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// These publish, test case, query type, hyperlink and count hooks take no input, always
        /// return Success, and change no state.
        /// </summary>
        public OperationResult BeforePublishUserStory()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterPublishUserStory()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforePublishUseCase()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterPublishUseCase(WorkItemInfo workItemInfo)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeCreateTestCase()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterCreateTestCase()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeGetWorkitemQueryType()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterGetWorkitemQueryType()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeAddHyperlinkToWorkItem()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterAddHyperlinkToWorkItem()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeGetQueryWorkItemsCount()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterGetQueryWorkItemsCount()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        #endregion

        #endregion
    }
}
