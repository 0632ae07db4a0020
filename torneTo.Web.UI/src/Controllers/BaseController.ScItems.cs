/*
 * Keeps an in-memory tree of ScItem folders and files, keyed by RelServerPath, in step with file
 * jobs run by a remote resource service. MoveItem sends a soft move to the service and, on
 * success, hands back the hard-move request to run as a job. The After*Operation methods
 * deserialize a finished job's result, apply the rename, update, delete, move or copy to the
 * caller's ScItemCollection, and wrap the result as a JsonResult in an OperationResult whose
 * Message comes from the job's WAStatusCode. These handlers find nodes with
 * GetScItemByRelServerPath, and after a folder's path changes they call UpdateSubItems so every
 * descendant's path is rebuilt under the new one.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.UI.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Mvc;
using System.Web.Script.Serialization;

namespace torneTo.Web.UI.Controllers
{
    public partial class BaseController : Controller
    {
        #region Common Operation

        /// <summary>
        /// Sends the move request in data to the resource service as a soft move (softMove=True).
        /// When the service accepts it, the result carries the hard-move URI (softMove=False) and
        /// the same data, so the caller can run the real move as a job afterwards.
        /// </summary>
        public OperationResult MoveItem(string data)
        {
            DebugLogger.LogDebug("BaseController.MoveItem(): Start");
            // Starts as Failed with no payload. Empty data, an empty or null service reply, or any
            // exception leaves it this way.
            OperationResult retVal = new OperationResult(OperationStatusTypes.Failed);
            if (!string.IsNullOrEmpty(data))
            {
                try
                {
                    // The service base address comes from the ServiceAddress app setting. The same
                    // string is also prefixed to the full request URIs built below.
                    string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                    using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
                    {
                        //Client
                        client.BaseAddress = new Uri(serviceAddress);
                        // The Accept list is cleared before JSON is added, so application/json is
                        // the only type asked for.
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));


                        //send token in header
                        client.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                        // A ten-minute timeout (0 h, 10 min, 0 s), far longer than HttpClient's
                        // default, gives the server time to check a move before it answers.
                        client.Timeout = new TimeSpan(0, 10, 0);
                        // The data string is passed through CommonUtility.Serialize and sent as
                        // the UTF-8 body, so the service receives the result of that
                        // serialization, not data as given.
                        System.Net.Http.HttpContent content = new System.Net.Http.StringContent(CommonUtility.Serialize(data), Encoding.UTF8);
                        //Content-Type impacts how parameter would have to be passed at the server end. 
                        //Thus the server end can read the Content-Type property.                           
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                        string uri = serviceAddress + "/Services/ResourceService.svc/resources/moveItem?softMove=" + true.ToString();


                        // Blocking on .Result wraps any failure of the call in an
                        // AggregateException, which the first catch unwraps.
                        System.Net.Http.HttpResponseMessage response = client.PostAsync(uri, content).Result;
                        if (response.IsSuccessStatusCode)
                        {
                            // The success body is read as a JSON string, and that string holds a
                            // serialized MoveJobResult.
                            string jobResponse = response.Content.ReadAsAsync<string>().Result;

                            if (!string.IsNullOrEmpty(jobResponse))
                            {
                                MoveJobResult moveJobResult = JsonConvert.DeserializeObject<MoveJobResult>(jobResponse);
                                // Only a successful soft move yields Success, and its
                                // JobEventResult carries no EventResult, only the follow-up
                                // request.
                                if (moveJobResult != null && moveJobResult.IsOperationSuccess)
                                {
                                    // This is the same endpoint with softMove=False, which makes
                                    // it the hard move; it is returned to the caller and is not
                                    // sent here.
                                    string hardMoveUri = serviceAddress + "/Services/ResourceService.svc/resources/moveItem?softMove=" + false.ToString();
                                    retVal = new OperationResult(OperationStatusTypes.Success, new JobEventResult { JobUri = hardMoveUri, JobData = data });
                                }
                                else if (moveJobResult != null && !moveJobResult.IsOperationSuccess)
                                {
                                    // A rejected soft move stays Failed, but the job's numeric
                                    // Result is passed back as text in EventResult.
                                    retVal = new OperationResult(OperationStatusTypes.Failed, new JobEventResult { EventResult = moveJobResult.Result.ToString() });
                                }
                            }
                        }
                        else
                        {
                            // For an error status the body is read as ExceptionDetails.
                            ExceptionDetails exceptionDetails = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                            if (exceptionDetails == null)
                            {
                                // With no readable details, EnsureSuccessStatusCode throws for the
                                // non-success status. The general catch below logs it, and retVal
                                // stays Failed.
                                response.EnsureSuccessStatusCode();
                            }
                            // Formats the service's error into the message returned to the caller.
                            string error = ExceptionHelper.ReportException(exceptionDetails);
                            retVal = new OperationResult(OperationStatusTypes.Failed, new JobEventResult { EventResult = error });
                        }


                    }
                }
                catch (AggregateException ex)
                {
                    // The inner exception is logged when there is one, since the
                    // AggregateException from .Result only wraps the real error.
                    DebugLogger.LogError(ex.InnerException == null ? ex : ex.InnerException);
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                }
            }
            DebugLogger.LogDebug("BaseController.MoveItem(): End");
            return retVal;
        }
        /// <summary>
        /// Depth-first search of the tree for the first file or folder whose RelServerPath equals
        /// relServerPath. A folder is compared itself before its children are searched, and the
        /// search returns null when nothing matches. Example: searching for "/a/b" in [folder "/a"
        /// containing folder "/a/b"] matches "/a" first, sees no match, recurses, and returns
        /// "/a/b".
        /// </summary>
        public ScItem GetScItemByRelServerPath(string relServerPath, ScItemCollection scItemCollection)
        {
            foreach (var scItem in scItemCollection)
            {
                // Folders need their own branch because only they can hold children to search.
                if (scItem.IsFolder)
                {
                    if (scItem.RelServerPath == relServerPath)
                    {
                        return scItem;
                    }
                    else
                    {
                        // The as-cast and null checks let a folder without a Children collection
                        // be skipped instead of searched.
                        ScFolderItem scFolderItem = scItem as ScFolderItem;
                        if (scFolderItem != null && scFolderItem.Children != null)
                        {
                            ScItem inScItem = GetScItemByRelServerPath(relServerPath, scFolderItem.Children);
                            if (inScItem != null)
                            {
                                return inScItem;
                            }
                            else
                                continue;
                        }
                        else
                            continue;
                    }
                }
                else
                {
                    // A file matches only on its own path, and a file that doesn't match just
                    // moves the loop on.
                    if (scItem.RelServerPath == relServerPath)
                    {
                        return scItem;
                    }
                }

            }
            // Reached only when no item at any depth matched.
            return null;
        }

        /// <summary>
        /// Returns every file below the folder at folderRelServerPath, flattened into a new
        /// collection in depth-first order. Subfolders contribute their files and are not
        /// themselves added. Example: "/a" holding file "/a/x" and folder "/a/b" with file "/a/b/y"
        /// gives [x, y]. A missing path, or a path that points at a file, gives an empty
        /// collection.
        /// </summary>
        public ScItemCollection GetAllScFileItemsInFolderByRelServerPathOfFolder(string folderRelServerPath, ScItemCollection itemCollection)
        {
            DebugLogger.LogInfo("BaseController.GetAllScFileItemsInFolderByRelServerPathOfFolder:: Start");
            ScItemCollection fileScItemCollection = new ScItemCollection();
            try
            {
                // Each call, including the recursive ones, looks its folder up from the root
                // collection by path, not from the folder being walked.
                ScItem folderScItem = GetScItemByRelServerPath(folderRelServerPath, itemCollection);
                if (folderScItem != null)
                {
                    if (folderScItem.IsFolder)
                    {
                        // This is a direct cast, so an item flagged IsFolder that isn't a
                        // ScFolderItem throws. The catch logs it, and the files gathered so far
                        // are returned.
                        ScFolderItem scFolderItem = (ScFolderItem)folderScItem;
                        if (scFolderItem.Children.Count > 0)
                        {
                            foreach (var item in scFolderItem.Children)
                            {
                                if (item.IsFolder)
                                {
                                    // The subfolder is found again by its path from the root, and
                                    // its files are appended after the files already found at this
                                    // level.
                                    var result = GetAllScFileItemsInFolderByRelServerPathOfFolder(item.RelServerPath, itemCollection);
                                    fileScItemCollection.AddRange(result);
                                }
                                else
                                    fileScItemCollection.Add(item);
                            }
                        }



                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. The caller still gets a collection, which may be partial
                // or empty.
                DebugLogger.LogError(ex);
            }


            DebugLogger.LogInfo("BaseController.GetAllScFileItemsInFolderByRelServerPathOfFolder:: End");
            return fileScItemCollection;
        }
        /// <summary>
        /// Removes the first item in the tree, file or folder, whose RelServerPath equals
        /// relServerPath. It returns true only if something was removed. Removing a folder drops
        /// its whole subtree with it.
        /// </summary>
        public bool DeleteScItemByRelServerPath(string relServerPath, ScItemCollection scItemCollection)
        {
            bool retVal = false;
            foreach (var item in scItemCollection)
            {
                if (item.IsFolder)
                {
                    if (item.RelServerPath == relServerPath)
                    {
                        // The method returns at once after Remove, so the loop never advances over
                        // the changed collection.
                        scItemCollection.Remove(item);
                        return true;
                    }
                    else
                    {
                        // Folders that aren't a match are searched below. A hit deeper down ends
                        // the whole search with true.
                        ScFolderItem scFolderItem = item as ScFolderItem;
                        if (scFolderItem != null && scFolderItem.Children != null)
                        {
                            if (DeleteScItemByRelServerPath(relServerPath, scFolderItem.Children))
                            {
                                return true;
                            }
                            continue;
                        }
                        else
                            continue;
                    }

                }
                else
                {
                    // For a file match, break leaves the loop right after Remove for the same
                    // reason, and retVal carries the true out.
                    if (item.RelServerPath == relServerPath)
                    {
                        scItemCollection.Remove(item);
                        retVal = true;
                        break;
                    }
                }


            }


            return retVal;

        }


        /// <summary>
        /// Depth-first search for the first non-folder item whose id equals workItemId. Folders are
        /// only descended into and are never matched on their own id.
        /// </summary>
        public ScItem GetScFileItemItemByWorkItemId(string workItemId, ScItemCollection scItemCollection)
        {
            foreach (var scItem in scItemCollection)
            {
                // The continue after the recursion keeps a folder's own id from being compared
                // below.
                if (scItem.IsFolder)
                {
                    ScFolderItem scFolderItem = scItem as ScFolderItem;
                    if (scFolderItem != null && scFolderItem.Children != null)
                    {
                        ScItem scFileItem = GetScFileItemItemByWorkItemId(workItemId, scFolderItem.Children);
                        if (scFileItem != null)
                        {
                            return scFileItem;
                        }
                        else
                            continue;

                    }
                    continue;
                }
                // Only items that aren't folders get this far.
                if (scItem.id == workItemId)
                {
                    return scItem;

                }
            }
            return null;
        }
        /// <summary>
        /// Recursive Method to Update Folders after Folder Operation
        /// </summary>
        /// <param name="scItem"></param>
        /// <param name="parentPath"></param>
        /// <param name="newValue"></param>
        public void UpdateSubItems(ScItem scItem, string parentPath, string newValue)
        {
            // Rebuilds the item's RelServerPath as parentPath plus the item's last path segment,
            // and sets ParentFolderPath to parentPath. A folder then does the same for each child,
            // using its own new path. Example: "/old/docs/a.txt" under parentPath "/new/docs"
            // becomes "/new/docs/a.txt". The path must contain '/': with none, LastIndexOf returns
            // -1 and Substring throws.
            if (scItem is ScFileItem)
            {
                ScFileItem scFileItem = (ScFileItem)scItem;
                //Get Actual Name Value Of Item
                string previousFileName = scFileItem.RelServerPath.Substring(scFileItem.RelServerPath.LastIndexOf('/'));
                // The segment keeps its leading '/', so a plain concatenation gives a well-formed
                // path.
                string updatedRelServerPath = string.Format("{0}{1}", parentPath, previousFileName);
                scFileItem.RelServerPath = updatedRelServerPath;
                scFileItem.ParentFolderPath = parentPath;

            }
            else
            {
                ScFolderItem scFolderItem = scItem as ScFolderItem;
                if (scFolderItem != null)
                {

                    // The folder is handled like a file, taking the last segment with its '/', and
                    // its own path is updated before any of its children.
                    string previousFolderName = scFolderItem.RelServerPath.Substring(scFolderItem.RelServerPath.LastIndexOf('/'));
                    string updatedRelServerPath = string.Format("{0}{1}", parentPath, previousFolderName);
                    scFolderItem.RelServerPath = updatedRelServerPath;
                    scFolderItem.ParentFolderPath = parentPath;
                    //Update Children
                    if (scFolderItem.Children != null)
                    {
                        foreach (var sitem in scFolderItem.Children)
                        {
                            // Children are rebased on the folder's new RelServerPath, so the
                            // change moves down the tree one level at a time.
                            UpdateSubItems(sitem, scFolderItem.RelServerPath, newValue);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Recursive Method to find ScFileItem by Workitem Id
        /// </summary>
        /// <param name="id"></param>
        /// <param name="scItemCollection"></param>
        /// <returns></returns>
        public ScItem FindScItemByWorkItemId(string id, ScItemCollection scItemCollection)
        {
            // The top level is checked first by id, and folders count here. Only when nothing at
            // that level matches is each item's subtree searched in order.
            ScItem selectedScItem = null;
            //find in parent
            selectedScItem = scItemCollection.Find(item => item.id == id);
            if (selectedScItem == null)
            {   //find in sub child
                foreach (var item in scItemCollection)
                {
                    // Returns the first match from the first subtree that has one, then stops.
                    ScItem result = FindSubScItemByWorkItemId(id, item);
                    if (result != null)
                    {
                        selectedScItem = result;
                        break;
                    }
                }
            }

            return selectedScItem;
        }

        /// <summary>
        /// Method to find ScFileItem by Recursively Searching in Subfolders
        /// </summary>
        /// <param name="id"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private ScItem FindSubScItemByWorkItemId(string id, ScItem item)
        {
            // A folder with children is searched but not compared itself. A file, or a folder with
            // hasChildren false, is compared directly by id.
            if (item.IsFolder && item.hasChildren)
            {
                ScFolderItem scFolderItem = item as ScFolderItem;
                if (scFolderItem != null && scFolderItem.Children != null)
                {
                    if (scFolderItem.Children.Count > 0)
                    {
                        foreach (ScItem schild in scFolderItem.Children)
                        {
                            // The recursion tests the outer item's hasChildren, so every child
                            // folder is recursed into. A child folder that has no children then
                            // gets its own id compared inside that call.
                            if (schild.IsFolder && item.hasChildren)
                            {
                                var schilds = FindSubScItemByWorkItemId(id, schild);
                                if (schilds == null)
                                    continue;
                                else
                                    return schilds;
                            }
                            else
                            {
                                // A child file counts only on an exact id match, and a miss moves
                                // on to the next sibling.
                                if (schild.id == id)
                                {
                                    return schild;
                                }
                            }
                        }
                    }

                }
            }
            else
            {
                if (item.id == id)
                {
                    return item;
                }
            }
            // Also returned for a folder whose Children is null or empty.
            return null;
        }



        /// <summary>
        /// Applies a finished rename job to the tree. The item is found by its old path; its Name,
        /// text, RelServerPath and ParentFolderPath are set from the result; and a folder's
        /// descendants are rebased under the new path. Success is returned even when itemCollection
        /// is null or the old path isn't found, so only a deserialization or status error gives
        /// Failed.
        /// </summary>
        public OperationResult AfterRenameOperation(string data, string result, string sessionName, ScItemCollection itemCollection)
        {
            DebugLogger.LogDebug("BaseController.AfterRenameOperation(): Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // data must hold RenameJobData JSON, or deserialization throws into the catch
                // below.
                RenameJobData renameJobData = JsonConvert.DeserializeObject<RenameJobData>(data);
                RenameJobResult renameJobResult = new RenameJobResult();
                //Deserialize the JSON object.                

                if (!string.IsNullOrEmpty(result))
                {
                    // With an empty result, a default RenameJobResult is used, so the lookup and
                    // the status code come from its default values.
                    renameJobResult = JsonConvert.DeserializeObject<RenameJobResult>(result);
                }
                if (itemCollection != null)
                {
                    // The item is found by its old path, because the tree still holds its name
                    // from before the rename.
                    ScItem scItem = GetScItemByRelServerPath(renameJobResult.OldRelServerPath, itemCollection);
                    if (scItem != null)
                    {
                        // Name and text are both set to the new name, so the stored name and the
                        // displayed label stay the same.
                        scItem.Name = renameJobResult.Name;
                        scItem.text = renameJobResult.Name;
                        scItem.RelServerPath = renameJobResult.RelServerPath;
                        scItem.ParentFolderPath = renameJobResult.ParentFolderPath;

                        //if it is folder then update all subfolder and items
                        if (scItem is ScFolderItem)
                        {
                            ScFolderItem scFolder = scItem as ScFolderItem;
                            if (scFolder != null && scFolder.hasChildren && scFolder.Children != null)
                            {
                                foreach (var item in scFolder.Children)
                                {
                                    // Each child is rebased on the folder's new path. Example:
                                    // renaming "/a" to "/z" turns "/a/b/c.txt" into "/z/b/c.txt".
                                    UpdateSubItems(item, scItem.RelServerPath, renameJobData.NewValue);
                                }
                            }
                        }
                    }
                }
                // Only the job data object is marked Success here. The payload below is built from
                // the result.
                renameJobData.OperationStatus = OperationStatusTypes.Success.ToString();
                string jobData = JsonConvert.SerializeObject(renameJobResult); ;
                // The payload is the job result serialized to a JSON string and then wrapped in a
                // JsonResult.
                JsonResult jsonResult = Json(jobData);
                operationResult = new OperationResult(OperationStatusTypes.Success, jsonResult);
                // The job's numeric Result is cast to WAStatusCode, and that code picks the
                // message sent with the outcome.
                WAStatusCode statusCode = (WAStatusCode)renameJobResult.Result;
                operationResult.Message = WAStatusCodeExternsion.StatusDescription(statusCode);

            }
            catch (Exception ex)
            {
                // On any failure the original job data goes back with the exception message, and
                // the tree keeps whatever changes were made before the error.
                var jsonResult = Json(data);
                operationResult = new OperationResult(OperationStatusTypes.Failed, jsonResult) { Message = ex.Message };
            }

            DebugLogger.LogDebug("BaseController.AfterRenameOperation(): End");
            return operationResult;

        }

        /// <summary>
        /// Applies a finished update job. Unlike rename, the item is found by the path in the
        /// result, which is taken to be its current path. Name, text, path, parent path,
        /// Description and Tags are copied onto it, and no descendants are rebased.
        /// </summary>
        public OperationResult AfterUpdateOperation(string data, string result, string sessionName, ScItemCollection itemCollection)
        {
            DebugLogger.LogDebug("BaseController.AfterUpdateOperation(): Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                UpdateJobData updateJobData = JsonConvert.DeserializeObject<UpdateJobData>(data);
                UpdateJobResult updateJobResult = new UpdateJobResult();
                //Deserialize the JSON object.                

                if (!string.IsNullOrEmpty(result))
                {
                    updateJobResult = JsonConvert.DeserializeObject<UpdateJobResult>(result);
                }
                if (itemCollection != null)
                {
                    // The item is found by the path in the result, not by an old path, so an
                    // update that changes the path finds no item and changes nothing.
                    ScItem scItem = GetScItemByRelServerPath(updateJobResult.RelServerPath, itemCollection);
                    if (scItem != null)
                    {
                        scItem.Name = updateJobResult.Name;
                        scItem.text = updateJobResult.Name;
                        scItem.RelServerPath = updateJobResult.RelServerPath;
                        scItem.ParentFolderPath = updateJobResult.ParentFolderPath;
                        // Description and Tags are assigned directly from the result, so a missing
                        // value in the result replaces the item's current one.
                        scItem.Description = updateJobResult.Description;
                        scItem.Tags = updateJobResult.Tags;
                    }
                }
                updateJobData.OperationStatus = OperationStatusTypes.Success.ToString();
                string jobData = JsonConvert.SerializeObject(updateJobResult); ;
                JsonResult jsonResult = Json(jobData);
                operationResult = new OperationResult(OperationStatusTypes.Success, jsonResult);
                // As in the other handlers, the numeric job Result selects the status message.
                WAStatusCode statusCode = (WAStatusCode)updateJobResult.Result;
                operationResult.Message = WAStatusCodeExternsion.StatusDescription(statusCode);

            }
            catch (Exception ex)
            {
                // A failure returns the request data with the exception text as the message.
                var jsonResult = Json(data);
                operationResult = new OperationResult(OperationStatusTypes.Failed, jsonResult) { Message = ex.Message };
            }

            DebugLogger.LogDebug("BaseController.AfterUpdateOperation(): End");
            return operationResult;

        }
        /// <summary>
        /// Applies a finished delete job. The path to remove comes from the job's request data, not
        /// its result. The payload is that request data marked Success, and the message comes from
        /// the result's WaStatusCode.
        /// </summary>
        public OperationResult AfterDeleteOperation(string data, string result, string sessionName, ScItemCollection itemCollection)
        {
            DebugLogger.LogDebug("BaseController.AfterDeleteOperation(): Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // data must hold DeleteJobData JSON; it gives the path to remove and becomes the
                // payload.
                DeleteJobData deleteJobData = JsonConvert.DeserializeObject<DeleteJobData>(data);
                DeleteJobResult deleteJobResult = new DeleteJobResult();
                //Deserialize the JSON object.                

                if (!string.IsNullOrEmpty(result))
                {
                    deleteJobResult = JsonConvert.DeserializeObject<DeleteJobResult>(result);
                }
                if (itemCollection != null)
                {
                    // The path is checked first so that the delete runs only when the item is in
                    // the tree. The delete then walks the tree again to remove it.
                    if (GetScItemByRelServerPath(deleteJobData.RelServerPath, itemCollection) != null)
                    {   //main 
                        // This removes the first item with that path at any depth. A folder goes
                        // with its whole subtree.
                        DeleteScItemByRelServerPath(deleteJobData.RelServerPath, itemCollection);

                    }
                }
                // OperationStatus is set before serialization so that the payload reports Success.
                deleteJobData.OperationStatus = OperationStatusTypes.Success.ToString();
                string jobData = JsonConvert.SerializeObject(deleteJobData); ;
                JsonResult jsonResult = Json(jobData);
                operationResult = new OperationResult(OperationStatusTypes.Success, jsonResult);
                // WaStatusCode is turned to text and parsed by Enum.Parse, which takes a member
                // name or a number. Text that matches neither throws, and the catch turns the
                // outcome into Failed.
                WAStatusCode statusCode = (WAStatusCode)Enum.Parse(typeof(WAStatusCode), deleteJobResult.WaStatusCode.ToString());
                operationResult.Message = WAStatusCodeExternsion.StatusDescription(statusCode);

            }
            catch (Exception ex)
            {
                // A failure returns the request data with the exception text as the message.
                var jsonResult = Json(data);
                operationResult = new OperationResult(OperationStatusTypes.Failed, jsonResult) { Message = ex.Message };
            }

            DebugLogger.LogDebug("BaseController.AfterDeleteOperation(): End");
            return operationResult;

        }
        /// <summary>
        /// Applies a finished move job. The item is found by its old path and removed from its old
        /// parent, or from the root when that parent is "/". Only after a successful removal are
        /// its paths changed and the item added to the new parent or the root. The Success result
        /// is built only when itemCollection isn't null, so a null tree returns Failed.
        /// </summary>
        public OperationResult AfterMoveOperation(string data, string result, string sessionName, ScItemCollection itemCollection)
        {
            DebugLogger.LogDebug("BaseController.AfterMoveOperation(): Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // With an empty result, a default MoveJobResult is used, and its default paths
                // make the lookup below find nothing.
                MoveJobResult moveJobResult = new MoveJobResult();
                //Deserialize the JSON object.                

                if (!string.IsNullOrEmpty(result))
                {
                    moveJobResult = JsonConvert.DeserializeObject<MoveJobResult>(result);
                }
                if (itemCollection != null)
                {
                    // The item is found by the path it had before the move.
                    ScItem scItemToMove = GetScItemByRelServerPath(moveJobResult.OldRelServerPath, itemCollection);
                    ScFolderItem selectedFolderRef = null;
                    bool wasRemoved = false;
                    if (scItemToMove != null)
                    {
                        ScFolderItem selectedFolder = null;
                        // "/" as the parent folder path means the item sits in the root collection
                        // itself.
                        if (scItemToMove.ParentFolderPath == "/")
                        {   //main Now Remove that item from Main Collection

                            if (itemCollection.Count > 0)
                            {

                                wasRemoved = itemCollection.Remove(scItemToMove);
                            }
                        }
                        else
                        {   //First Delete from that item from Previous Parent path                        
                            // The old parent is found by path, and the item is removed from that
                            // folder's own Children.
                            selectedFolder = GetScItemByRelServerPath(scItemToMove.ParentFolderPath, itemCollection) as ScFolderItem;
                            if (selectedFolder != null)
                            {
                                wasRemoved = selectedFolder.Children.Remove(scItemToMove);
                            }
                        }

                        // Paths are changed and the item re-added only if it was actually removed,
                        // so an item that isn't found where expected is left as it was.
                        if (wasRemoved)
                        {   //Update Its Folder Path 
                            // The new paths come from the job result, before the item is attached
                            // to its new parent.
                            scItemToMove.RelServerPath = moveJobResult.RelServerPath;
                            scItemToMove.ParentFolderPath = moveJobResult.ParentFolderPath;
                            //Now update item "Parent Folder Path"

                            //check if folderpath of dragging item is "/"
                            if (moveJobResult.ParentFolderPath == "/")
                            {   //Add in main collection
                                // A target of "/" puts the item at the end of the root collection.
                                itemCollection.Add(scItemToMove);
                            }
                            else
                            {   //This an item or folder        

                                if (scItemToMove.IsFolder)
                                {
                                    // The new parent is found after the item has been removed, so
                                    // the item can't be found inside its own old place. If the
                                    // target folder isn't found, the removed item is left out of
                                    // the tree.
                                    selectedFolderRef = GetScItemByRelServerPath(moveJobResult.ParentFolderPath, itemCollection) as ScFolderItem;
                                    if (selectedFolderRef != null)
                                    {
                                        //Add Folder
                                        if (selectedFolderRef.Children == null)
                                            selectedFolderRef.Children = new ScItemCollection();
                                        selectedFolderRef.Children.Add(scItemToMove);
                                    }

                                    //update subfolders and its items
                                    if (scItemToMove is ScFolderItem)
                                    {
                                        ScFolderItem scFolder = scItemToMove as ScFolderItem;
                                        if (scFolder != null && scFolder.Children != null)
                                        {
                                            foreach (var childItem in scFolder.Children)
                                            {
                                                // The moved folder's new RelServerPath is the base
                                                // for its children, so they are rebased the same way
                                                // as after a rename.
                                                UpdateSubItems(childItem, scItemToMove.RelServerPath, moveJobResult.ParentFolderPath);
                                            }
                                        }
                                    }
                                }
                                else
                                {   //Add Files in Folders Children
                                    // A file goes to the end of the target folder's Children,
                                    // which are created first if the folder has none.
                                    selectedFolderRef = GetScItemByRelServerPath(moveJobResult.ParentFolderPath, itemCollection) as ScFolderItem;
                                    if (selectedFolderRef != null)
                                    {
                                        if (selectedFolderRef.Children == null)
                                            selectedFolderRef.Children = new ScItemCollection();
                                        selectedFolderRef.Children.Add(scItemToMove);
                                    }
                                }
                            }
                        }
                    }

                    // The payload is the move result as a JSON string. Its numeric Result picks
                    // the status message.
                    string jobData = JsonConvert.SerializeObject(moveJobResult); ;
                    JsonResult jsonResult = Json(jobData);
                    operationResult = new OperationResult(OperationStatusTypes.Success, jsonResult);
                    WAStatusCode statusCode = (WAStatusCode)moveJobResult.Result;
                    operationResult.Message = WAStatusCodeExternsion.StatusDescription(statusCode);
                }
            }
            catch (Exception ex)
            {
                // A failure returns the request data with the exception text as the message.
                var jsonResult = Json(data);
                operationResult = new OperationResult(OperationStatusTypes.Failed, jsonResult) { Message = ex.Message };
            }

            DebugLogger.LogDebug("BaseController.AfterMoveOperation(): End");
            return operationResult;

        }

        /// <summary>
        /// Handles a finished report job. On success it caches the report images and returns the
        /// job's Result text as JSON. On failure it stores the error details in
        /// mLastExceptionDetails and returns Failed with a readable message. Nothing here catches
        /// exceptions, so bad JSON in result is thrown to the caller.
        /// </summary>
        public OperationResult AfterSmartReportJobOperation(string result)
        {
            DebugLogger.LogDebug("BaseController.AfterSmartReportJobOperation(): Start");
            // The outer job envelope is deserialized first, and its Result is itself a string that
            // is parsed again below.
            JobResultData jobResultData = JsonConvert.DeserializeObject<JobResultData>(result);
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (jobResultData.Status == JobStatusTypes.Success)
            {
                // Images are cached before the result is returned, so they are available to later
                // requests.
                SaveSmartReportImagesInCache(jobResultData.Result);
                var jsonResult = Json(jobResultData.Result);
                operationResult = new OperationResult(OperationStatusTypes.Success, jsonResult);
            }
            else
            {
                string error = string.Empty;
                // On failure, Result holds ExceptionDetails JSON. It is kept in the controller's
                // shared mLastExceptionDetails field, where it stays after this call.
                mLastExceptionDetails = JsonConvert.DeserializeObject<ExceptionDetails>(jobResultData.Result);
                // An internal error is shown as a general message, and any other status is
                // formatted from the details.
                if (mLastExceptionDetails.Status == (int)WAStatusCode.InternalError)
                {
                    error = "Some error occurred! ";
                }
                else
                {
                    error = ExceptionHelper.ReportException(mLastExceptionDetails);
                }
                // The failure payload is an object with value set to true and the message in data.
                operationResult = new OperationResult(OperationStatusTypes.Failed, Json(new { value = true, data = error }));

            }
            DebugLogger.LogDebug("BaseController.AfterSmartReportJobOperation(): End");
            return operationResult;

        }
        /// <summary>
        /// Adds a copy of a file next to the copied one. Only files are cloned; when the copied
        /// item is a folder, cloneScItem stays null and nothing is added to the parent or root.
        /// </summary>
        public OperationResult AfterCopyOperationCommpleted(string data, string result, string sessionName, ScItemCollection itemCollection)
        {
            DebugLogger.LogDebug("BaseController.AfterCopyOperation(): Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                CopyJobResult copyJobResult = new CopyJobResult();
                //Deserialize the JSON object.                

                if (!string.IsNullOrEmpty(result))
                {
                    copyJobResult = JsonConvert.DeserializeObject<CopyJobResult>(result);
                }
                if (itemCollection != null)
                {
                    // The source item is found by the path it was copied from. If it isn't in the
                    // tree, nothing is added, but the Success result is still built.
                    ScItem copiedScItem = GetScItemByRelServerPath(copyJobResult.CopiedRelServerPath, itemCollection);
                    if (copiedScItem != null)
                    {
                        ScItem cloneScItem = null;
                        // Only a file is cloned. Because of this check a folder copy never reaches
                        // the clone steps below.
                        if (!(copiedScItem is ScFolderItem) && copiedScItem is ScFileItem)
                        {
                            // A deep clone gives the copy its own object graph, so setting its
                            // fields leaves the source item as it was.
                            ScFileItem fileItem = CommonUtility.DeepClone(copiedScItem) as ScFileItem;
                            if (fileItem != null)
                            {
                                // When the job reports a work item id, CloneId becomes the copy's
                                // FileId if it parses as a long. Otherwise the copy keeps the
                                // source's FileId.
                                if (copyJobResult.IsWithWorkItemId == true)
                                {
                                    long wId;
                                    if (long.TryParse(copyJobResult.CloneId, out wId))
                                    {
                                        fileItem.FileId = wId;
                                    }
                                }
                                fileItem.RelServerPath = copyJobResult.RelServerPath;
                                fileItem.ParentFolderPath = copyJobResult.ParentFolderPath;
                                fileItem.Name = copyJobResult.Name;
                            }
                            cloneScItem = fileItem;
                        }

                        // These assignments repeat the name and path set above and also set text,
                        // so the displayed label shows the new name.
                        if (cloneScItem != null)
                        {
                            cloneScItem.Name = copyJobResult.Name;
                            cloneScItem.RelServerPath = copyJobResult.RelServerPath;
                            cloneScItem.text = copyJobResult.Name;

                        }
                        //Add Clone to parent    
                        ScItem parentScItem = GetScItemByRelServerPath(copyJobResult.ParentFolderPath, itemCollection);
                        // A parent found by path gets the clone added to its Children, which are
                        // created first if needed. A parent that isn't a folder gets nothing, and
                        // the root isn't tried.
                        if (cloneScItem != null && parentScItem != null)
                        {
                            ScFolderItem scFolderItem = parentScItem as ScFolderItem;
                            if (scFolderItem != null)
                            {
                                if (scFolderItem.Children == null)
                                    scFolderItem.Children = new ScItemCollection();
                                scFolderItem.Children.Add(cloneScItem);
                            }

                        }
                        else if (cloneScItem != null && copyJobResult.ParentFolderPath == "/")
                        {
                            // This branch is reached only when no parent was found and the target
                            // is "/", so the clone goes at the end of the root collection.
                            itemCollection.Add(cloneScItem);
                        }

                    }

                    // The payload is the copy result as a JSON string. Its numeric Result picks
                    // the status message.
                    string jobData = JsonConvert.SerializeObject(copyJobResult); ;
                    JsonResult jsonResult = Json(jobData);
                    operationResult = new OperationResult(OperationStatusTypes.Success, jsonResult);
                    WAStatusCode statusCode = (WAStatusCode)copyJobResult.Result;
                    operationResult.Message = WAStatusCodeExternsion.StatusDescription(statusCode);
                }
            }
            catch (Exception ex)
            {
                // A failure returns the request data with the exception text as the message.
                var jsonResult = Json(data);
                operationResult = new OperationResult(OperationStatusTypes.Failed, jsonResult) { Message = ex.Message };
            }

            DebugLogger.LogDebug("BaseController.AfterCopyOperation(): End");
            return operationResult;

        }
        #endregion

        /// <summary>
        /// Returns the token stored for UiGuid, or an empty string when TokenCollection is null or
        /// has no such key.
        /// </summary>
        public string GetTokenValueByUiGuid(string UiGuid)
        {
            string retVal = string.Empty;
            // The key is checked first so that a missing key gives an empty string and not a
            // lookup failure.
            if (TokenCollection != null && TokenCollection.ContainsKey(UiGuid))
            {
                retVal = TokenCollection[UiGuid];
            }
            return retVal;
        }

        /// <summary>
        /// Reports whether any stored server URL equals value exactly. It scans
        /// TfsServerURLCollection.Values in order and stops at the first match, and it returns
        /// false when the collection is null.
        /// </summary>
        public bool CheckValueInTfsServerUrlCollection(string value)
        {
            bool retVal = false;
            if (TfsServerURLCollection != null)
            {
                // iterate every record for the value, and return if it exists
                foreach (string storedValue in TfsServerURLCollection.Values)
                {
                    // The comparison is string equality, so it is case-sensitive and a URL that
                    // differs only by a trailing slash doesn't match.
                    if (storedValue == value)
                    {
                        retVal = true;
                        break;
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Returns true only when ProjectCollectionNameCollection exists and holds value among its
        /// values. The keys are not checked.
        /// </summary>
        public bool CheckValueInProjectCollectionNameCollection(string value)
        {
            bool retVal = false;
            if (ProjectCollectionNameCollection != null && ProjectCollectionNameCollection.ContainsValue(value))
            {
                retVal = true;
            }
            return retVal;
        }
        /// <summary>
        /// Returns true only when ProjectNameCollection exists and holds value among its values.
        /// The keys are not checked.
        /// </summary>
        public bool CheckValueInProjectNameCollection(string value)
        {
            bool retVal = false;
            if (ProjectNameCollection != null && ProjectNameCollection.ContainsValue(value))
            {
                retVal = true;
            }
            return retVal;
        }

    }
}
