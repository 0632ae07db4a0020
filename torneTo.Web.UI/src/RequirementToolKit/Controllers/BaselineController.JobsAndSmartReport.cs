/*
 * Handles the completion and failure callbacks of background jobs that act on baselines, and
 * builds smart report requests. AfterJob branches on the operation name. For rename, move and
 * delete it first lets the shared After*Operation helpers update the baseline collection. It then
 * gathers the affected relative server paths and posts them to the baseline service through
 * UpdateBaselineInfoInReview; if bindings come back, it rewraps the job result with them and keeps
 * the earlier message. JobError puts renamed or moved items back in BaselineInfoCollection, and
 * GetSmartReportExportResult turns a JSON settings object into report parameters via
 * GetSmartReport and awaits GetHierarchyData.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Globalization;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using Microsoft.WindowsAzure.Storage;
using Newtonsoft.Json;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.RequirementToolKit.Models;
using torneTo.Web.Common.Entities;
using torneTo.Web.UI.Models.Interfaces;

namespace torneTo.Web.UI.RequirementToolKit.Controllers
{
    /// <summary>
    /// Baseline Controller
    /// </summary>
    public partial class BaselineController : BaseController, ISearchableComponent, ICountableComponent, IFileManagement, IWIManagment, IJobManagement, ISmartReportGenerator, IProjectConnection, IBaselineComponent, ICopyWorkItem
    {
        #region AfterJobExecutionMethods

        /// <summary>
        /// Method to execute after successful operation execution
        /// </summary>
        /// <param name="data"></param>
        /// <param name="result"></param>
        /// <param name="operation"></param>
        /// <param name="serviceOperationJobGuid"></param>
        /// <returns></returns>
        public OperationResult AfterJob(string data, string result, string operation, string serviceOperationJobGuid, string clientData)
        {
            DebugLogger.LogDebug("BaselineController.AfterJob(): Start");
            // Starts as Failed with no tag, so an operation name that matches no branch below
            // returns this unchanged.
            OperationResult oOperationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // Collects the relative server paths whose review bindings must follow a rename,
                // move or delete; it stays empty for every other operation.
                List<string> lstRelServerPath = new List<string>();
                if (operation == "Rename") //On rename change the client side collection as well
                {
                    // The collection is read once, handed to AfterRenameOperation, and then
                    // assigned back to BaselineInfoCollection, so whatever the helper changes in
                    // it is stored again.
                    ScItemCollection CollectionScItems = BaselineInfoCollection;
                    oOperationResult = AfterRenameOperation(data, result, SESSION_ALL_BASELINES, CollectionScItems);
                    RenameJobResult renameJobResult = new RenameJobResult();
                    // The helper's Tag is expected to be a JsonResult whose Data is a JSON string;
                    // if it is another type, the cast throws and the outer catch returns a Failed
                    // result. Otherwise renameJobResult stays a default instance.
                    if (oOperationResult.OperationStatus == OperationStatusTypes.Success && oOperationResult.Tag != null)
                    {
                         renameJobResult = JsonConvert.DeserializeObject<RenameJobResult>(((System.Web.Mvc.JsonResult)oOperationResult.Tag).Data.ToString());
                    }
                    BaselineInfoCollection = CollectionScItems;

                    // The original request data is parsed only to learn whether a folder or a
                    // single file was renamed.
                    RenameJobData renameJobData = JsonConvert.DeserializeObject<RenameJobData>(data);
                    RenameJobResult renameJobResult1 = new RenameJobResult();
                    // An empty job result leaves a default RenameJobResult, whose RelServerPath is
                    // then used as it stands.
                    if (!string.IsNullOrEmpty(result))
                    {
                        renameJobResult1 = JsonConvert.DeserializeObject<RenameJobResult>(result);
                    }
                    // A single file adds only its new path. A folder adds every file item found
                    // under the folder's new path in the updated collection, so each contained
                    // file gets its review binding updated.
                    if (!renameJobData.IsFolder)
                    {
                        lstRelServerPath.Add(renameJobResult1.RelServerPath);
                    }
                    else
                    {
                        foreach (ScItem ChildscItem in GetAllScFileItemsInFolderByRelServerPathOfFolder(renameJobResult1.RelServerPath, BaselineInfoCollection))
                        {
                            lstRelServerPath.Add(ChildscItem.RelServerPath);
                        }
                    }
                    // Skips the service call when there is nothing to update.
                    if (lstRelServerPath.Count > 0)
                    {
                        // Rename and move pass false as isParamInt, while the delete branch passes
                        // true together with the ids from CustomData.
                        BindingInfoCollection bic = UpdateBaselineInfoInReview(false, lstRelServerPath);
                        // UpdateBaselineInfoInReview returns an empty collection when the service
                        // call fails, so in that case the helper's own result is returned
                        // untouched.
                        if (bic.Count > 0)
                        {
                            renameJobResult.BindingInfo = bic;
                            // The result is serialized to a JSON string first and then passed to
                            // Json, so the client receives that JSON text as a string value.
                            string jsonResult = JsonConvert.SerializeObject(renameJobResult);
                            System.Web.Mvc.JsonResult resultJson = Json(jsonResult);
                            // The message is captured before the result is replaced, because the
                            // new OperationResult would otherwise lose it.
                            string abc = oOperationResult.Message;
                            oOperationResult = new OperationResult(OperationStatusTypes.Success, resultJson);
                            oOperationResult.Message = abc;
                        }
                    }
                }
                else if (operation == "Delete") //On delete change the client side collection as well
                {
                    // Unlike rename, the property value is passed directly and is not assigned
                    // back afterwards.
                    oOperationResult = AfterDeleteOperation(data, result, SESSION_ALL_BASELINES, BaselineInfoCollection);
                    DeleteJobData deleteJobData = new DeleteJobData();
                    if (oOperationResult.OperationStatus == OperationStatusTypes.Success
                       && oOperationResult.Tag != null)
                    {
                         // The helper's tag is read back as DeleteJobData, and it is this object
                         // that carries the binding info to the client.
                         deleteJobData = JsonConvert.DeserializeObject<DeleteJobData>(((System.Web.Mvc.JsonResult)oOperationResult.Tag).Data.ToString());
                    }

                    DeleteJobResult deleteJobResult = new DeleteJobResult();
                    if (!string.IsNullOrEmpty(result))
                    {
                        deleteJobResult = JsonConvert.DeserializeObject<DeleteJobResult>(result);
                    }
                    // CustomData is a comma-separated list that is added entry by entry with no
                    // trimming. For example, "12,15" yields "12" and "15", and "12," yields "12"
                    // and an empty string.
                    if (!string.IsNullOrEmpty(deleteJobResult.CustomData))
                    {
                        foreach (string Id in deleteJobResult.CustomData.Split(','))
                        {
                            lstRelServerPath.Add(Id);
                        }
                        if (lstRelServerPath.Count > 0)
                        {
                            // Delete passes true as isParamInt, so the service receives the
                            // CustomData entries rather than file paths from the collection.
                            BindingInfoCollection bic = UpdateBaselineInfoInReview(true, lstRelServerPath);
                            if (bic.Count > 0)
                            {
                                deleteJobData.BindingInfo = bic;
                                string jsonResult = JsonConvert.SerializeObject(deleteJobData);
                                System.Web.Mvc.JsonResult resultJson = Json(jsonResult);
                                string abc = oOperationResult.Message;
                                oOperationResult = new OperationResult(OperationStatusTypes.Success, resultJson);
                                oOperationResult.Message = abc;
                            }
                        }
                    }

                }
                else if (operation == "Move") //On move change the client side collection as well
                {
                    // Follows the same steps as the rename branch: the helper updates the
                    // collection, then paths are gathered from the job result, and bindings are
                    // refreshed and merged.
                    oOperationResult = AfterMoveOperation(data, result, SESSION_ALL_BASELINES, BaselineInfoCollection);
                    MoveJobResult moveJobResult = new MoveJobResult();
                    if (oOperationResult.OperationStatus == OperationStatusTypes.Success
                       && oOperationResult.Tag != null)
                    {
                         moveJobResult = JsonConvert.DeserializeObject<MoveJobResult>(((System.Web.Mvc.JsonResult)oOperationResult.Tag).Data.ToString());
                    }
                    // The request data is parsed as MoveJobData only for its IsFolder flag; the
                    // paths come from the job result.
                    MoveJobData moveJobData = JsonConvert.DeserializeObject<MoveJobData>(data);
                    MoveJobResult moveJobResult1 = new MoveJobResult();
                    if (!string.IsNullOrEmpty(result))
                    {
                        moveJobResult1 = JsonConvert.DeserializeObject<MoveJobResult>(result);
                    }
                    if (!moveJobData.IsFolder)
                    {
                        lstRelServerPath.Add(moveJobResult1.RelServerPath);
                    }
                    else
                    {
                        // For a moved folder, its file items are looked up under the folder's new
                        // path in the collection the helper has just updated.
                        foreach (ScItem ChildscItem in GetAllScFileItemsInFolderByRelServerPathOfFolder(moveJobResult1.RelServerPath, BaselineInfoCollection))
                        {
                            lstRelServerPath.Add(ChildscItem.RelServerPath);
                        }
                    }
                    if (lstRelServerPath.Count > 0)
                    {
                        BindingInfoCollection bic = UpdateBaselineInfoInReview(false, lstRelServerPath);
                        if (bic.Count > 0)
                        {
                            moveJobResult.BindingInfo = bic;
                            string jsonResult = JsonConvert.SerializeObject(moveJobResult);
                            System.Web.Mvc.JsonResult resultJson = Json(jsonResult);
                            string abc = oOperationResult.Message;
                            oOperationResult = new OperationResult(OperationStatusTypes.Success, resultJson);
                            oOperationResult.Message = abc;
                        }
                    }
                }
                else if (operation == "RevisionUpdate")
                {
                    // The raw result string is wrapped as it stands, and the status is always
                    // reported as Success.
                    System.Web.Mvc.JsonResult resultJson = Json(result);
                    oOperationResult = new OperationResult(OperationStatusTypes.Success, resultJson);
                    oOperationResult.Message = "Success";
                }
                else if (operation == GENERATE_DIFFERENCE_REPORT_OPERATION)
                {
                    // The client receives only the job guid. The output file location is recorded
                    // separately under that guid by SetDifferenceReportFileOutPut.
                    System.Web.Mvc.JsonResult resultJson = Json(new { jobGuid = serviceOperationJobGuid });
                    
                    // Set the file output Url
                    SetDifferenceReportFileOutPut(serviceOperationJobGuid, result);
                    
                    oOperationResult = new OperationResult(OperationStatusTypes.Success, resultJson);
                    oOperationResult.Message = "Success";
                }
                else if (operation == CREATE_BASELINE_OPERATION)
                {
                    // The job result is an envelope: on success its Result holds a serialized
                    // Baseline, and on failure it holds ExceptionDetails.
                    JobResultData jobResultData = JsonConvert.DeserializeObject<JobResultData>(result);

                    Baseline baselineCreationData = JsonConvert.DeserializeObject<Baseline>(data);
                    // This is parsed before the status check, so the envelope's Result is read as
                    // a Baseline even when the job failed.
                    Baseline baselineResultData = JsonConvert.DeserializeObject<Baseline>(jobResultData.Result);

                    if (jobResultData.Status == JobStatusTypes.Success)
                    {
                         DateTime dateCreated;
                         // The creation date is parsed with the invariant culture for logging
                         // only. When parsing fails, dateCreated holds DateTime.MinValue, and the
                         // second log line prints that.
                         bool datePasred = DateTime.TryParse(baselineResultData.Properties.CreatedDate,
                                CultureInfo.InvariantCulture, DateTimeStyles.None, out dateCreated);

                         DebugLogger.LogDebug("Baseline creation time parsed " + datePasred.ToString() + ": string value: " + baselineResultData.Properties.CreatedDate);
                         DebugLogger.LogDebug("Baseline creation time parsed: " + datePasred.ToString() + ": " + dateCreated.ToString(CultureInfo.CurrentCulture));


                         // Builds the tree node for the new baseline. Both id and RelServerPath
                         // take the source control item path, and the label fills Name and text.
                         // The node is a leaf, with no children and no folder flag.
                         ScFileItem newBaseline = new ScFileItem()
                         {
                             Name = baselineResultData.BaselineLabel,
                             id = baselineResultData.SourceControlFileItem.RelServerPath,
                             FileType = CONST_BL_FILETYPE,
                             RelServerPath = baselineResultData.SourceControlFileItem.RelServerPath,
                             imageUrl = "../Content/Icons/baselining.ico",
                             hasChildren = false,
                             text = baselineResultData.BaselineLabel,
                             IsFolder = false,
                             CreatedBy = baselineResultData.SourceControlFileItem.CreatedBy,
                             CreatedDate = baselineResultData.SourceControlFileItem.CreatedDate
                         };

                         // These lenient settings let clientData carry extra or null fields and
                         // still yield componentName.
                         var settings = new JsonSerializerSettings
                         {
                             NullValueHandling = NullValueHandling.Ignore,
                             MissingMemberHandling = MissingMemberHandling.Ignore
                         };

                         //Call AfterCreate method of given componentName
                         string comp = JsonConvert.DeserializeObject<CreateBaselineParamExtended>(clientData, settings).componentName;
                         // Resolves the component that requested the baseline, so it can add the
                         // new node to its own view.
                         IBaselineComponent provider = UIUtility.GetBaselineableComponent(comp, ControllerContext);
                         
                         IBaselineComponent providerDependent=null;
                         // When another component made the request, the baseline component is also
                         // notified so the new baseline appears there as well. When the baseline
                         // component made the request itself, it is notified only once.
                         if (comp != ComponentName.torneToWebBaseline.ToString())
                         {   // Add in BL WI also
                             providerDependent = UIUtility.GetBaselineableComponent(ComponentName.torneToWebBaseline.ToString(), ControllerContext);                           
                         }

                         // The requesting component is notified first, then the baseline
                         // component, and both get the same node, file type, path and review id.
                         provider.AfterCreateBaseline(newBaseline, CONST_BL_FILETYPE, baselineResultData.RelServerPath, baselineResultData.ReviewId);
                         if (null != providerDependent)
                         {
                             providerDependent.AfterCreateBaseline(newBaseline, CONST_BL_FILETYPE, baselineResultData.RelServerPath, baselineResultData.ReviewId);
                         }
                         

                         DebugLogger.LogDebug("BaselineController.CreateBaseline(): End");
                        
                        // On success the dialog is kept open (IsClosed false), and the new node is
                        // sent back so the client can insert it.
                        System.Web.Mvc.JsonResult resultJson = Json(new
                        {
                            IsClosed = false,
                            IsSuccess = true,
                            ScFileItem = newBaseline
                        });

                        oOperationResult = new OperationResult(OperationStatusTypes.Success, resultJson);
                    }
                    else
                    {
                        // On failure, Result is read as ExceptionDetails. If this yields null, the
                        // generic error text is used.
                        var exceptionDetails = JsonConvert.DeserializeObject<ExceptionDetails>(jobResultData.Result);
                        System.Web.Mvc.JsonResult resultJson = null;

                        if (null != exceptionDetails)
                        {
                            // A work item conflict closes the dialog and names the label taken
                            // from the request. For example, an existing label "R1" gives:
                            // Baseline with label "R1" already exist. Any other status keeps the
                            // dialog open and shows the generic text.
                            WAStatusCode errNumber = (WAStatusCode)exceptionDetails.Status;

                            DebugLogger.LogDebug("BaselineController.CreateBaseline(): End");
                            resultJson = Json(new { 
                                IsClosed = errNumber == WAStatusCode.E_WorkItemConflict,
                                IsSuccess = false,
                                WarningMessage = errNumber == WAStatusCode.E_WorkItemConflict ? string.Format("Baseline with label \"{0}\" already exist.", baselineCreationData.BaselineLabel) : "Some error occured in creating baseline."
                            });
                        }
                        else
                        {
                            DebugLogger.LogDebug("BaselineController.CreateBaseline(): End");
                            resultJson = Json(new
                            {
                                IsClosed = false,
                                IsSuccess = false,
                                WarningMessage = "Some error occured in creating baseline."
                            });
                        }
                        // Both failure shapes are returned with Failed status so the caller can
                        // tell them apart from success.
                        oOperationResult = new OperationResult(OperationStatusTypes.Failed, resultJson);
                    }
                }
                else if (operation == "smartReport") //On SmartReport job completion 
                {
                    // Handling of a finished smart report is left entirely to
                    // AfterSmartReportJobOperation.
                    oOperationResult = AfterSmartReportJobOperation(result);
                }
                else if (operation == COPY_BASELINE_OPERATION)
                {
                    // Only Success and Failed statuses produce a result here; any other status
                    // leaves the default Failed result with no tag.
                    JobResultData jobResultData = JsonConvert.DeserializeObject<JobResultData>(result);
                    if (jobResultData.Status == JobStatusTypes.Success)
                    {
                        string jsonResult = jobResultData.Result;
                        CopyBaselineResult copyBaselineResult = JsonConvert.DeserializeObject<CopyBaselineResult>(jsonResult);
                        // The JsonResult from UpdateCopiedBaseline is nested inside a second Json
                        // wrapper, next to the job guid.
                        System.Web.Mvc.JsonResult jsonResultData = UpdateCopiedBaseline(copyBaselineResult);

                        System.Web.Mvc.JsonResult resultJson = Json(new { jobGuid = serviceOperationJobGuid, result = jsonResultData });
                        oOperationResult = new OperationResult(OperationStatusTypes.Success, resultJson);
                        oOperationResult.Message = "Success";
                    }
                    if (jobResultData.Status == JobStatusTypes.Failed)
                    {
                        ExceptionDetails exceptionDetails = JsonConvert.DeserializeObject<ExceptionDetails>(jobResultData.Result);
                        // The failure text comes from ExceptionHelper and is nested in the same
                        // jobGuid/result shape used on success.
                        string errorMessage = ExceptionHelper.ReportException(exceptionDetails);
                        System.Web.Mvc.JsonResult resultData = Json(new { success = false, Message = errorMessage });
                        System.Web.Mvc.JsonResult resultJson = Json(new { jobGuid = serviceOperationJobGuid, result = resultData });
                        oOperationResult = new OperationResult(OperationStatusTypes.Failed, resultJson);
                        oOperationResult.Message = "Failed";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the branches echoes the original request data back with Failed
                // status and the exception message.
                System.Web.Mvc.JsonResult resultJson = Json(data);
                oOperationResult = new OperationResult(OperationStatusTypes.Failed, resultJson);
                oOperationResult.Message = ex.Message;
            }
            DebugLogger.LogDebug("BaselineController.AfterJob(): End");
            return oOperationResult;
        }
        
        
        
        /// <summary>
        /// Method to update the baseline information in review info
        /// </summary>
        /// <param name="lstRelServerPath"></param>        
        /// <returns></returns>
        private BindingInfoCollection UpdateBaselineInfoInReview(bool isParamInt, List<string> lstRelServerPath)
        {
            // Sends the paths to the baseline service, which returns key/value bindings; each key
            // is a relative server path and each value a number. Each binding is then pushed into
            // the review request info. Failures are logged and stored in mLastException, and
            // whatever result holds at that point is returned.
            DebugLogger.LogInfo("BaselineController.UpdateBaselineInfoInReview(): Start");
            BindingInfoCollection result = new BindingInfoCollection();
            try
            {
                // The service address comes from the ServiceAddress app setting; a missing setting
                // makes the Uri constructor throw, which the catch below absorbs.
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The caller's token travels in a custom tokenkey header on every request.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // Allows up to ten minutes, since a large folder can send many paths in one
                    // call.
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // Blocks on .Result until the post completes. The flag is appended as bool
                    // text, for example "?isParamInt=False", and the full URL is absolute, so it
                    // does not rely on BaseAddress.
                    HttpResponseMessage response = client.PostAsJsonAsync<List<string>>(serviceAddress + "/Services/BaselineService.svc/UpdateBaselineInfoInReview?isParamInt=" + isParamInt, lstRelServerPath).Result;
                    // A non-success status throws here, so the catch returns the still-empty
                    // collection.
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        result = response.Content.ReadAsAsync<BindingInfoCollection>().Result;
                        // A new ReviewMngtController is created for each binding and given this
                        // ControllerContext, so it works within the same request. If a value fails
                        // Convert.ToInt32, the catch ends the loop, but result already holds the
                        // full response and is returned.
                        foreach (BindingInfo item in result)
                        {
                            var reviewController = new Areas.ReviewMngt.Controllers.ReviewMngtController();
                            reviewController.ControllerContext = this.ControllerContext;
                            ScFileItem reviewScFileItem = new ScFileItem();
                            reviewScFileItem.RelServerPath = item.key;
                            reviewController.UpdateRelServerPathInReviewRequestInfo(reviewScFileItem, string.Empty, string.Empty, Convert.ToInt32(item.value));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The exception is kept in mLastException and is not rethrown, so callers see only
                // an empty or partly applied result.
                mLastException = ex;
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogInfo("BaselineController.UpdateBaselineInfoInReview(): End");
            return result;
        }

        #endregion

        #region AfterJobErrorExecutionMethods

        /// <summary>
        /// Method to execute after failed operation execution
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operation"></param>
        /// <returns></returns>
        public OperationResult JobError(string data, string operation)
        {
            DebugLogger.LogDebug("BaselineController.JobError(): Start");
            // Every branch returns Failed, and only the payload differs; an unmatched operation
            // returns no tag.
            OperationResult oOperationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                if (operation == "Rename") //On rename change the client side collection as well
                {
                    // The request data carries the path the item was renamed to, plus OldValue and
                    // NewValue, so the item can be found and put back.
                    RenameJobData renameJobData = JsonConvert.DeserializeObject<RenameJobData>(data);

                    ScItemCollection CollectionScItems = BaselineInfoCollection;
                    if (CollectionScItems != null)
                    {
                        ScItem currentScItem = GetScItemByRelServerPath(renameJobData.RelServerPath, CollectionScItems);
                        if (currentScItem != null)
                        {
                            currentScItem.Name = renameJobData.OldValue;
                            // Replace swaps every occurrence of NewValue. For example, with
                            // NewValue "New" and OldValue "Old", "/BL/New" becomes "/BL/Old", and
                            // "/New/New" becomes "/Old/Old".
                            currentScItem.RelServerPath = currentScItem.RelServerPath.Replace(renameJobData.NewValue, renameJobData.OldValue);
                            // Assigning the collection back stores the restored name and path.
                            BaselineInfoCollection = CollectionScItems;
                        }
                    }
                    string jsonResult = JsonConvert.SerializeObject(renameJobData);
                    System.Web.Mvc.JsonResult resultJson = Json(jsonResult);
                    oOperationResult = new OperationResult(OperationStatusTypes.Failed, resultJson);
                }
                else if (operation == "Delete") //On delete change the client side collection as well
                {
                    // A failed delete changes nothing locally; the request data is simply returned
                    // to the client.
                    DeleteJobData deleteJobdata = JsonConvert.DeserializeObject<DeleteJobData>(data);
                    string jsonResult = JsonConvert.SerializeObject(deleteJobdata);
                    System.Web.Mvc.JsonResult resultJson = Json(jsonResult);
                    oOperationResult = new OperationResult(OperationStatusTypes.Failed, resultJson);
                }
                if (operation == "Move") //On move change the client side collection as well
                {
                    // Empty data leaves a default MoveJobResult. The item is looked up by
                    // OldRelServerPath, and its path and parent folder are set from the Old
                    // values.
                    MoveJobResult moveJobData = new MoveJobResult();
                    if (!string.IsNullOrEmpty(data))
                    {
                        moveJobData = JsonConvert.DeserializeObject<MoveJobResult>(data);
                    }
                    ScItemCollection CollectionScItems = BaselineInfoCollection;
                    if (CollectionScItems != null)
                    {
                        ScItem currentScItem = GetScItemByRelServerPath(moveJobData.OldRelServerPath, CollectionScItems);
                        if (currentScItem != null)
                        {
                            currentScItem.RelServerPath = moveJobData.OldRelServerPath;
                            currentScItem.ParentFolderPath = moveJobData.OldParentFolderPath;
                            BaselineInfoCollection = CollectionScItems;
                        }
                    }
                    string jsonResult = JsonConvert.SerializeObject(moveJobData);
                    System.Web.Mvc.JsonResult resultJson = Json(jsonResult);
                    oOperationResult = new OperationResult(OperationStatusTypes.Failed, resultJson);
                }
            }
            catch (Exception)
            {

            }
            // Any exception above is swallowed, so the caller gets the default Failed result or
            // whatever was set before the throw.
            DebugLogger.LogDebug("BaselineController.JobError(): End");
            return oOperationResult;
        }
        #endregion

        #region Smart Report creation methods
        /// <summary>
        /// Parses and returns the report parameter objects from the given dictionary of report settings.
        /// </summary>
        /// <param name="settings">The dictionary containing the settings for the 
        /// report.</param>
        /// <returns>The ReportParameters objects containing the settings parsed 
        /// from the givne dictionary.</returns>
        private SmartReportParamCollection GetSmartReportParam(Dictionary<string, string> settings)
        {
            // Parses settings["workitemIds"] as comma-separated "id-revision" pairs. For example,
            // "101-3,205-1" yields ids [101, 205] and revisions [3, 1]. Entries that do not split
            // into exactly two parts, such as "101" or "101-3-7", are skipped, and non-numeric
            // parts make int.Parse throw.
            DebugLogger.LogDebug("BaselineController.GetSmartReportParam(): Start");
            char[] splitDash = new char[] { '-' };
            char[] splitComma = new char[] { ',' };
            SmartReportParamCollection reportParams = null;

            string workItemIdWithoutVersion = string.Empty;
            string revisionId = string.Empty;
            // A missing workitemIds key throws KeyNotFoundException before any parsing begins.
            string[] workitemAndVersionArray = settings["workitemIds"].Split(splitComma);
            reportParams = null;
            List<SmartReportParam> smartReportParamList = new List<SmartReportParam>();
            List<int> workItemIdList = new List<int>();
            List<int> workItemRevisionIdList = new List<int>();

            foreach (string workitemVersionId in workitemAndVersionArray)
            {
                SmartReportParam param = new SmartReportParam();

                if (!string.IsNullOrEmpty(workitemVersionId))
                {
                    string[] splittedValue = workitemVersionId.Split(splitDash);
                    if (splittedValue.Length == 2)
                    {
                        workItemIdWithoutVersion = splittedValue[0];
                        revisionId = splittedValue[1];

                        int workItemId = int.Parse(workItemIdWithoutVersion);
                        int workItemRevisionId = int.Parse(revisionId);

                        param.WorkItemId = workItemId;
                        param.WorkItemRevisionId = workItemRevisionId;

                        workItemIdList.Add(workItemId);
                        workItemRevisionIdList.Add(workItemRevisionId);

                        smartReportParamList.Add(param);
                    }
                }
            }
            // Returns null when no entry parsed. The other settings keys are read only after at
            // least one valid entry, so missing keys throw only in that case.
            if (smartReportParamList != null && smartReportParamList.Count > 0)
            {
                reportParams = new SmartReportParamCollection();
                reportParams.WorkItemList = smartReportParamList;
                reportParams.DefaultWorkItemURL = settings["workItemUrl"];
                reportParams.ReportFilePath = settings["reportPath"];
                reportParams.CssFilePath = settings["cssPath"];
                reportParams.AllWorkItemIDs = workItemIdList;
                reportParams.AllWorkItemRevisions = workItemRevisionIdList;
                reportParams.FileCreationDateTime = settings["dateTime"];
            }
            DebugLogger.LogDebug("BaselineController.GetSmartReportParam(): End");
            return reportParams;
        }

        /// <summary>
        /// Method to create smart report file first then render a page containing the created pdf file link
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public OperationResult GetSmartReportExportResult(string data, string component, string tokenKey, float timeZoneOffset, string parameter, bool isGetHtml = false, bool isAllowedTestApiWork = false, LicenseInfo licInfo = null)
        {
            DebugLogger.LogStart("BaselineController", "GetHtml");
            OperationResult oOperationResult = new OperationResult(OperationStatusTypes.Failed);
            JavaScriptSerializer objJavaScriptSerializer = new JavaScriptSerializer();
            // Deserialized outside the try block, so malformed data throws to the caller instead
            // of becoming a Failed result.
            Dictionary<string, string> settings = objJavaScriptSerializer.Deserialize<Dictionary<string, string>>(data);
            try
            {
                // After the call, a non-null mLastExceptionDetails counts as failure: its report
                // text becomes the message, and the status stays Failed.
                ExportFileResult result = GetSmartReport(settings, tokenKey, timeZoneOffset, isGetHtml);
                if (this.mLastExceptionDetails != null)
                {
                    string errorMessage = ExceptionHelper.ReportException(this.mLastExceptionDetails);
                    oOperationResult.Message = errorMessage;
                }
                else
                {
                    oOperationResult = new OperationResult(OperationStatusTypes.Success, result);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                oOperationResult.Message = ex.Message;
            }
            DebugLogger.LogEnd("BaselineController", "GetHtml");
            return oOperationResult;
        }
        
        /// <summary>
        /// Returns a successful result without counting anything
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public OperationResult GetSmartReportCount(string data, string component)
        {
            // Always returns Success with no data, whatever the arguments.
            DebugLogger.LogDebug("BaselineController.GetSmartReportCount() :: Start");
            OperationResult oOperationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("BaselineController.GetSmartReportCount() :: End");
            return oOperationResult;
        }
        
        /// <summary>
        /// Builds the smart report parameters from the given settings and returns the generated report
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        private ExportFileResult GetSmartReport(Dictionary<string, string> settings, string tokenKey, float timeZoneOffset, bool getHtml)
        {
            // Parses entries like GetSmartReportParam does, but also accepts a third part, the
            // update id. "101-3-7" gives id 101, revision 3 and update 7. "101-3", "101-3-" and
            // "101-3-x" all give update 0.
            DebugLogger.LogDebug("BaselineController.GetSmartReport(): Start");
            char[] splitDash = new char[] { '-' };
            char[] splitComma = new char[] { ',' };
            SmartReportParamCollection reportParams = null;

            string workItemIdWithoutVersion = string.Empty;
            string revisionId = string.Empty;
            string[] workitemAndVersionArray = settings["workitemIds"].Split(splitComma);
            reportParams = null;
            List<SmartReportParam> smartReportParamList = new List<SmartReportParam>();
            List<int> workItemIdList = new List<int>();
            List<int> workItemRevisionIdList = new List<int>();
            int wiUpdateId = 0;

            foreach (string itemVersion in workitemAndVersionArray)
            {
                SmartReportParam param = new SmartReportParam();

                if (!string.IsNullOrEmpty(itemVersion))
                {
                    string[] splittedValue = itemVersion.Split(splitDash);
                    if (splittedValue.Length == 2 || splittedValue.Length == 3)
                    {
                        workItemIdWithoutVersion = splittedValue[0];
                        revisionId = splittedValue[1];
                        // Reset for each entry so that an update id never carries over from the
                        // previous entry.
                        wiUpdateId = 0;
                        if (splittedValue.Length == 3 && !string.IsNullOrEmpty(splittedValue[2]))
                        {
                            // On failure TryParse sets wiUpdateId to 0, so a non-numeric third
                            // part counts as no update.
                            int.TryParse(splittedValue[2], out wiUpdateId);
                        }
                        
                        
                        int workItemId = int.Parse(workItemIdWithoutVersion);
                        int workItemRevisionId = int.Parse(revisionId);

                        param.WorkItemId = workItemId;
                        param.WorkItemRevisionId = workItemRevisionId;
                        param.WorkItemUpdateId = wiUpdateId;

                        workItemIdList.Add(workItemId);
                        workItemRevisionIdList.Add(workItemRevisionId);

                        smartReportParamList.Add(param);
                    }
                }
            }
            if (smartReportParamList != null && smartReportParamList.Count > 0)
            {
                reportParams = new SmartReportParamCollection();
                reportParams.WorkItemList = smartReportParamList;
                reportParams.DefaultWorkItemURL = settings["workItemUrl"];
                reportParams.ReportFilePath = settings["reportPath"];
                reportParams.CssFilePath = settings["cssPath"];
                reportParams.AllWorkItemIDs = workItemIdList;
                reportParams.AllWorkItemRevisions = workItemRevisionIdList;
                reportParams.FileCreationDateTime = settings["dateTime"];
                // Tells the report builder to produce HTML instead of a file when requested.
                reportParams.GetHtml = getHtml;
            }
            DebugLogger.LogDebug("BaselineController.GetSmartReport(): End");
            // Blocks on GetHierarchyData. reportParams is passed as is, including null when no
            // entry parsed.
            return this.GetHierarchyData(reportParams, tokenKey, timeZoneOffset).Result;
        }
        #endregion
    }
}
