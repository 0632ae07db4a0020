/*
 * Runs the hook callbacks that the shared job, file, work-item, version, rollback and report flows
 * call on the version packages controller before and after each operation, each returning an
 * OperationResult. Job hooks switch on an operation string: BeforeStartJob passes Rename, Delete
 * and Move to handlers defined in other parts of the class, AfterJob hands the job result and the
 * folder-and-file collection to the matching After handler and then stores that collection again,
 * and JobError puts a failed rename or move back in the cached collection. Version and rollback
 * hooks deserialize stored content and wrap it in a JsonResult with no length limit for the
 * client. Most work-item hooks return Success unchanged, while a few change the work items in
 * place, such as link type, color code and revision date text. Report export calls GetSmartReport
 * and turns any recorded exception details into a failed result.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;

using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.Common;
using Newtonsoft.Json;
using System.Configuration;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using System.Web.Configuration;
using System.Xml.Serialization;
using System.Linq;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Auth;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Collections.Concurrent;
using System.Globalization;

namespace torneTo.Web.UI.Areas.VersionPackages.Controllers
{
    public partial class VersionPackagesController : BaseController, IFileManagement, IJobManagement, IWIManagment, IVersionable, IRollbackable, ISmartReportGenerator
    {
        #region IFileManagement implement
        /// <summary>
        /// Ignores both data and result and always reports Success, so a finished copy needs no
        /// extra work in this controller.
        /// </summary>
        public OperationResult AfterCopyCompleted(string data, string result)
        {
            DebugLogger.LogStart("VersionPackagesController", "AfterCopyCompleted");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogEnd("VersionPackagesController", "AfterCopyCompleted");
            return operationResult;
        }

        /// <summary>
        /// Returns Failed with no payload, so any caller asking this controller for blank template
        /// content gets a failure status rather than file content.
        /// </summary>
        public OperationResult GetBlankTemplateFileContent()
        {
            DebugLogger.LogStart("VersionPackagesController", "GetBlankTemplateFileContent");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogEnd("VersionPackagesController", "GetBlankTemplateFileContent");
            return operationResult;
        }

        #endregion IFileManagement implement

        #region IJobManagement implement
        /// <summary>
        /// Chooses the pre-job handler by exact, case-sensitive string match on operation. Rename,
        /// Delete and Move call handlers defined elsewhere in the class. Any other operation name
        /// returns the initial Failed result, and so does a handler that throws.
        /// </summary>
        public OperationResult BeforeStartJob(string data, string operation)
        {
            DebugLogger.LogStart("VersionPackagesController", "BeforeStartJob");
            string baseUrl = System.Configuration.ConfigurationManager.AppSettings["ServiceAddress"];
            // Failed is the default result, and it is what the caller receives whenever no branch
            // below assigns a new result.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // The == comparison is ordinal, so an operation of "rename" in lower case matches
                // none of the branches and the method returns Failed.
                if (operation == "Rename")
                {
                    operationResult = this.Rename(data);

                }
                else if (operation == "Delete")
                {
                    operationResult = this.Delete(data);

                }
                else if (operation == "Move")
                {
                    operationResult = this.MoveItem(data);
                }
                else if (operation == "smartReport")
                {
                    JavaScriptSerializer js = new JavaScriptSerializer();
                    js.Deserialize<Dictionary<string, string>>(data);
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged. The caller receives the default Failed result with
                // no message, so the logged error is the only trace of the cause.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VersionPackagesController", "BeforeStartJob");
            return operationResult;
        }

        /// <summary>
        /// Runs after a background job finishes. Each known operation gets its own After handler,
        /// which receives the raw data and result strings, the session key constant and the current
        /// folder-and-file collection. The collection is then stored again through the same
        /// property, so the next request reads whatever the handler changed.
        /// </summary>
        public OperationResult AfterJob(string data, string result, string operation, string serviceOperationJobGuid, string clientData)
        {
            DebugLogger.LogStart("VersionPackagesController", "AfterJob");
            // the function was implemented in controller and could get components

            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);

            // An exception from any handler skips the write-back below and goes to the catch,
            // which still returns a Failed result that carries a payload.
            try
            {
                // The collection is read once, so each handler below and the final setter call all
                // use the same value taken from the property.
                ScItemCollection copyOfScItemCollection = VersionPackagesFolderAndFileCollection;
                if (operation == "Rename")
                {
                    // Rename, Delete, Move and Update all get the same session key and collection.
                    // Only the handler method differs, and it decides how result changes the
                    // items.
                    operationResult = this.AfterRenameOperation(data, result, VersionPackagesController.SESSION_VERSIONPACKAGES_FOLDER_AND_FILE_SESSION, copyOfScItemCollection);
                }
                else if (operation == "Delete")
                {
                    operationResult = this.AfterDeleteOperation(data, result, VersionPackagesController.SESSION_VERSIONPACKAGES_FOLDER_AND_FILE_SESSION, copyOfScItemCollection);
                }
                else if (operation == "Move")
                {
                    operationResult = this.AfterMoveOperation(data, result, VersionPackagesController.SESSION_VERSIONPACKAGES_FOLDER_AND_FILE_SESSION, copyOfScItemCollection);
                }
                else if (operation == "Update")
                {
                    operationResult = this.AfterUpdateOperation(data, result, VersionPackagesController.SESSION_VERSIONPACKAGES_FOLDER_AND_FILE_SESSION, copyOfScItemCollection);
                }
                else if (operation == "smartReport") // To handle the returned result of generating smart report job
                {
                    // The smartReport branch passes only result. The collection is still written
                    // back below, though this branch does not touch it.
                    operationResult = this.AfterSmartReportJobOperation(result);
                }
                // The write-back runs for every operation name, including names that match no
                // branch. In that case the unchanged collection is stored and the method returns
                // Failed.
                VersionPackagesFolderAndFileCollection = copyOfScItemCollection;
            }
            catch (Exception ex)
            {
                // The failure payload is the original job data wrapped as JSON and carries the
                // exception message, so the client can still see which request failed.
                JsonResult jsonResult = this.Json(data);
                operationResult = new OperationResult(OperationStatusTypes.Failed, jsonResult)
                {
                    Message = ex.Message
                };
            }
            DebugLogger.LogEnd("VersionPackagesController", "AfterJob");
            return operationResult;

        }

        /// <summary>
        /// Called when a job fails. For Rename and Move it undoes the optimistic path change in the
        /// cached collection, then echoes the job data back inside a Failed result. Delete only
        /// echoes its data, and any other operation returns Failed with no payload.
        /// </summary>
        public OperationResult JobError(string data, string operation)
        {
            DebugLogger.LogStart("VersionPackagesController", "JobError");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                if (operation == "Rename")
                {
                    // If data does not deserialize into RenameJobData, control jumps to the empty
                    // catch and the method returns the initial Failed result with no payload.
                    RenameJobData renameData = JsonConvert.DeserializeObject<RenameJobData>(data);
                    ScItemCollection copyOfScItemCollection = VersionPackagesFolderAndFileCollection;
                    if (copyOfScItemCollection != null)
                    {
                        // When the collection is null or no item matches the job's RelServerPath,
                        // nothing is restored, but the Failed result carrying the job data is
                        // still built below.
                        ScItem scItem = GetScItemByRelServerPath(renameData.RelServerPath, copyOfScItemCollection);
                        if (scItem != null)
                        {
                            scItem.Name = renameData.OldValue;
                            // String.Replace swaps every occurrence of the new name in the path.
                            // For example, with NewValue "B" and OldValue "A", the path "/root/B"
                            // becomes "/root/A", and "/B/B" would become "/A/A".
                            scItem.RelServerPath = scItem.RelServerPath.Replace(renameData.NewValue, renameData.OldValue);
                            // The collection is stored again only when an item was actually
                            // restored. Otherwise the property keeps its earlier value.
                            VersionPackagesFolderAndFileCollection = copyOfScItemCollection;
                        }
                    }
                    // Json(string) serializes the string itself. The client therefore receives a
                    // JSON string whose content is the re-serialized job data, not a nested
                    // object.
                    string resultString = JsonConvert.SerializeObject(renameData);
                    JsonResult jsonResult = this.Json(resultString);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, jsonResult);
                }
                else if (operation == "Delete")
                {
                    // A failed delete has no cached state to undo here. The data is parsed and
                    // re-serialized only to send it back in the same shape as the other branches.
                    DeleteJobData deleteData = JsonConvert.DeserializeObject<DeleteJobData>(data);
                    string resultString = JsonConvert.SerializeObject(deleteData);
                    JsonResult jsonResult = this.Json(resultString);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, jsonResult);
                }
                // This check sits outside the else-if chain above, but the operation names are
                // distinct strings, so at most one of the three branches runs.
                if (operation == "Move")
                {
                    MoveJobResult moveData = JsonConvert.DeserializeObject<MoveJobResult>(data);
                    ScItemCollection copyOfScItemCollection = VersionPackagesFolderAndFileCollection;
                    if (copyOfScItemCollection != null)
                    {
                        // The item is found by its path from before the move, which is
                        // OldRelServerPath.
                        ScItem scItem = GetScItemByRelServerPath(moveData.OldRelServerPath, copyOfScItemCollection);
                        if (scItem != null)
                        {
                            // The moved prefix is replaced with the old one. For example, with
                            // RelServerPath "/x/new" and OldRelServerPath "/x/old", the item path
                            // "/x/new/f" becomes "/x/old/f".
                            scItem.RelServerPath = scItem.RelServerPath.Replace(moveData.RelServerPath, moveData.OldRelServerPath);
                            VersionPackagesFolderAndFileCollection = copyOfScItemCollection;
                        }
                    }
                    string resultString = JsonConvert.SerializeObject(moveData);
                    JsonResult jsonResult = this.Json(resultString);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, jsonResult);
                }
            }
            catch (Exception)
            {
                // Does nothing here
            }
            DebugLogger.LogEnd("VersionPackagesController", "JobError");
            return operationResult;
        }
        #endregion IJobManagement implement

        #region IWIManagment implement

        /// <summary>
        /// Hooks in this region that only return Success without a payload let the shared work-item
        /// flow go on unchanged. Only link listing, linking to existing items and revision lookup
        /// change any data.
        /// </summary>
        public OperationResult BeforeCreateWorkItem(string wiType, string wiTitle, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        public OperationResult AfterCreateWorkItem(WorkItemInfo workItemInfo, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeCreateWorkItemFromWorkItemMapping(string wiType, string wiTitle, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        public OperationResult AfterCreateWorkItemFromWorkItemMapping(WorkItemInfo workItemInfo, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeCreateLinkedWorkItem(string wiType, string wiTitle, string linkType, string workitemId)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        public OperationResult AfterCreateLinkedWorkItem(string wId, string linkedWid, string linkType, WorkItemInfo workItemInfo, LinkInfoCollection linkInfoCollection)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeCreateLinkToExistingWorkItem(List<int> workitemIds, string workitemId)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        /// <summary>
        /// Changes the given collection in place and returns Success with no payload, so the caller
        /// keeps using its own reference. A null collection is skipped and still yields Success.
        /// </summary>
        public OperationResult AfterCreateLinkToExistingWorkItem(LinkedWorkItemCollectionModel workItemCollection, string linkType, string wId)
        {
            DebugLogger.LogStart("VersionPackagesController", "AfterCreateLinkToExistingWorkItem");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            if (workItemCollection != null)
            {
                foreach (var workItem in workItemCollection)
                {
                    workItem.LinkType = linkType;
                    // Each item gets the shared link type first and then a color code value from
                    // SetColorCodeValue, which is defined elsewhere in the class.
                    this.SetColorCodeValue(workItem);
                }
            }
            DebugLogger.LogEnd("VersionPackagesController", "AfterCreateLinkToExistingWorkItem");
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
        /// Builds a new collection of display models from the raw link infos instead of changing
        /// the input.
        /// </summary>
        public OperationResult AfterGetAllLinkedWorkItemsWithPage(AllLinkInfoParam allLinkInfoParam)
        {
            DebugLogger.LogStart("VersionPackagesController", "AfterGetAllLinkedWorkItemsWithPage");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            LinkedWorkItemCollectionModel linkedWorkItemCollection = new LinkedWorkItemCollectionModel();
            // A null parameter or a null link collection returns Success with no payload. An empty
            // link collection returns Success with an empty model collection.
            if (allLinkInfoParam != null && allLinkInfoParam.LinkInfoCollection != null)
            {
                foreach (var link in allLinkInfoParam.LinkInfoCollection)
                {
                    // The id, title, type, state and revision number come from the linked work
                    // item, while the link type comes from the link record itself.
                    LinkedWorkItemModel workItem = new LinkedWorkItemModel()
                    {
                        WorkItemId = link.LinkedWorkItemInfo.WorkItemId,
                        WorkItemTitle = link.LinkedWorkItemInfo.WorkItemTitle,
                        WorkItemType = link.LinkedWorkItemInfo.WorkItemType,
                        LinkType = link.LinkType,
                        State = link.LinkedWorkItemInfo.State,
                        RevisionNumber = link.LinkedWorkItemInfo.RevisionNumber
                    };
                    this.SetColorCodeValue(workItem);
                    linkedWorkItemCollection.Add(workItem);
                }
                // The payload is attached only inside this guard. This is how the client tells "no
                // data" apart from "zero links".
                operationResult = new OperationResult(OperationStatusTypes.Success, linkedWorkItemCollection);
            }
            DebugLogger.LogEnd("VersionPackagesController", "AfterGetAllLinkedWorkItemsWithPage");
            return operationResult;
        }

        public OperationResult BeforeGetWorkItemByIds(List<int> workItemIds, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        public OperationResult AfterGetWorkItemByIds(WorkItemInfoCollection workItemCollection, string customdata)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeGetWorkItemByRevisions(List<int> workItemIds, List<int> revisions, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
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
        /// <summary>
        /// Rewrites the revision date of a single work item into the user's display format,
        /// changing the work item in place. A null work item is skipped, and the method returns
        /// Success in every case.
        /// </summary>
        public OperationResult AfterGetWorkItemByRevision(WorkItemInfo workItemInfo)
        {
            if (workItemInfo != null)
            {
                //User custom date time setting
                float zoneOffset = GetTimeZoneOffsetByUtcSetting(null, null);
                // The time-zone offset and the flag for showing the zone are read once and used
                // only in the formatting call below.
                bool isShowDateTimeZone = GetTimeStampShowSetting();

                //Get DateTime Format from profile setting
                var dateTimePattern = GetDateTimePattern(null);
                // convert utc datetime to local datetime
                DateTime localDateTime;
                // The text is parsed with invariant culture and DateTimeStyles.None, so no zone
                // shift happens here; zoneOffset is applied in the formatting call below. If
                // parsing fails, both date fields stay as they were.
                if (DateTime.TryParse(workItemInfo.RevisedDate, System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None, out localDateTime))
                {
                    // RevisedDateTime keeps the parsed value, while RevisedDate is overwritten
                    // with the formatted display string.
                    workItemInfo.RevisedDateTime = localDateTime;
                    workItemInfo.RevisedDate = CommonUtility.GetFormattedDateTimePattern(localDateTime, dateTimePattern, zoneOffset, true, isShowDateTimeZone);
                }
            }

            return new OperationResult(OperationStatusTypes.Success);
        }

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

        #region IVersionable implement
        /// <summary>
        /// Hooks in this region that only log and return Failed without a payload report that this
        /// controller adds no step of its own to that version operation.
        /// </summary>
        public OperationResult BeforeGetVersionCollection()
        {
            DebugLogger.LogStart("VersionPackagesController", "BeforeGetVersionCollection");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogEnd("VersionPackagesController", "BeforeGetVersionCollection");
            return operationResult;
        }

        public OperationResult AfterGetVersionCollection()
        {
            DebugLogger.LogStart("VersionPackagesController", "AfterGetVersionCollection");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogEnd("VersionPackagesController", "AfterGetVersionCollection");
            return operationResult;
        }

        public OperationResult BeforeDeleteVersion()
        {
            DebugLogger.LogStart("VersionPackagesController", "BeforeDeleteVersion");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogEnd("VersionPackagesController", "BeforeDeleteVersion");
            return operationResult;
        }

        public OperationResult AfterDeleteVersion()
        {
            DebugLogger.LogStart("VersionPackagesController", "AfterDeleteVersion");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogEnd("VersionPackagesController", "AfterDeleteVersion");
            return operationResult;
        }

        public OperationResult BeforeVersionComparision()
        {
            DebugLogger.LogStart("VersionPackagesController", "BeforeVersionComparision");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogEnd("VersionPackagesController", "BeforeVersionComparision");
            return operationResult;
        }

        /// <summary>
        /// Deserializes compared version content into a section collection. When it succeeds, the
        /// collection is returned in a JSON envelope with success set to true. Empty content, or
        /// content that deserializes to null, returns Failed with no payload.
        /// </summary>
        public OperationResult AfterVersionComparision(string contentData)
        {
            DebugLogger.LogStart("VersionPackagesController", "AfterVersionComparision");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (!string.IsNullOrEmpty(contentData))
            {
                SmartDocsSectionCollection smartDocsSectionCollection = CommonUtility.Deserialize<SmartDocsSectionCollection>(contentData);
                if (smartDocsSectionCollection != null)
                {
                    JsonResult jsonResult = this.Json(new { success = true, data = smartDocsSectionCollection }, JsonRequestBehavior.AllowGet);
                    // Setting MaxJsonLength to Int32.MaxValue lifts the JavaScriptSerializer's
                    // default length limit, so large section collections serialize instead of
                    // throwing when the result is executed.
                    jsonResult.MaxJsonLength = Int32.MaxValue;
                    // The status is CancelledByUser even though a payload is attached. Callers
                    // tell this case apart from the Failed case by both the status and the
                    // JsonResult.
                    operationResult = new OperationResult(OperationStatusTypes.CancelledByUser, jsonResult);
                }
            }
            DebugLogger.LogEnd("VersionPackagesController", "AfterVersionComparision");
            return operationResult;
        }

        public OperationResult BeforeOpenVersion()
        {
            DebugLogger.LogStart("VersionPackagesController", "BeforeVersionComparision");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogEnd("VersionPackagesController", "BeforeVersionComparision");
            return operationResult;
        }

        /// <summary>
        /// Works like AfterVersionComparision but deserializes a whole SmartDocsResult instead of
        /// only a section collection. It returns CancelledByUser with the payload, or Failed
        /// without one.
        /// </summary>
        public OperationResult AfterOpenVersion(string contentData)
        {
            DebugLogger.LogStart("VersionPackagesController", "AfterOpenVersion");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (!string.IsNullOrEmpty(contentData))
            {
                SmartDocsResult smartDocsResult = CommonUtility.Deserialize<SmartDocsResult>(contentData);
                if (smartDocsResult != null)
                {
                    JsonResult jsonResult = this.Json(new { success = true, data = smartDocsResult }, JsonRequestBehavior.AllowGet);
                    jsonResult.MaxJsonLength = Int32.MaxValue;
                    operationResult = new OperationResult(OperationStatusTypes.CancelledByUser, jsonResult);
                }
            }
            DebugLogger.LogEnd("VersionPackagesController", "AfterOpenVersion");
            return operationResult;
        }
        public OperationResult BeforeCreateVersion()
        {
            DebugLogger.LogStart("VersionPackagesController", "BeforeVersionComparision");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogEnd("VersionPackagesController", "BeforeVersionComparision");
            return operationResult;
        }

        public OperationResult AfterCreateVersion()
        {
            DebugLogger.LogStart("VersionPackagesController", "BeforeVersionComparision");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogEnd("VersionPackagesController", "BeforeVersionComparision");
            return operationResult;
        }

        #endregion IVersionable implement

        #region IRollbackable implement
        public OperationResult BeforeRollback()
        {
            DebugLogger.LogStart("VersionPackagesController", "BeforeRollback");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogEnd("VersionPackagesController", "BeforeRollback");
            return operationResult;
        }

        /// <summary>
        /// Has four outcomes. A null input gives None. Content that deserializes gives Success with
        /// the sections. Content that deserializes to null stays None. Empty content gives Failed
        /// with the rollback message.
        /// </summary>
        public OperationResult AfterRollback(RollbackVersionResult rollbackVersionResult)
        {
            DebugLogger.LogStart("VersionPackagesController", "AfterRollback");
            // None rather than Failed is kept both for a null input and for content that
            // deserializes to null.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.None);
            if (rollbackVersionResult != null)
            {
                if (!string.IsNullOrEmpty(rollbackVersionResult.VersionContent))
                {
                    SmartDocsResult smartDocsResult = CommonUtility.Deserialize<SmartDocsResult>(rollbackVersionResult.VersionContent);
                    if (smartDocsResult != null)
                    {
                        // Only the section collection is sent, not the whole SmartDocsResult,
                        // together with the rollback success constant for the client to show.
                        JsonResult jsonResult = this.Json(new
                        {
                            success = true,
                            data = smartDocsResult.SmartDocsSectionCollection,
                            rollbackResult = CONST_ROLLBACK_VERSION_SUCCESS
                        }, JsonRequestBehavior.AllowGet);
                        jsonResult.MaxJsonLength = Int32.MaxValue;
                        operationResult = new OperationResult(OperationStatusTypes.Success, jsonResult);
                    }
                }
                else
                {
                    // Empty version content is treated as a failed rollback. The message from the
                    // rollback result is passed through unchanged.
                    JsonResult jsonResult = this.Json(new
                    {
                        success = false,
                        message = rollbackVersionResult.Message
                    }, JsonRequestBehavior.AllowGet);
                    jsonResult.MaxJsonLength = Int32.MaxValue;
                    operationResult = new OperationResult(OperationStatusTypes.Failed, jsonResult);
                }
            }
            DebugLogger.LogEnd("VersionPackagesController", "AfterRollback");
            return operationResult;
        }
        #endregion IRollbackable implement

        #region ISmartReportGenerator implement

        /// <summary>
        /// Parses the request data into a string dictionary and builds the report with
        /// GetSmartReport. The component, isAllowedTestApiWork and licInfo arguments are not passed
        /// on.
        /// </summary>
        public OperationResult GetSmartReportExportResult(string data, string component, string tokenKey, float timeZoneOffset, string paramater, bool isGetHtml = false, bool isAllowedTestApiWork = false, LicenseInfo licInfo = null)
        {
            DebugLogger.LogStart("VersionPackagesController", "GetSmartReportExportResult");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            JavaScriptSerializer js = new JavaScriptSerializer();
            // This parse runs before the try block, so malformed data throws straight to the
            // caller instead of being logged and turned into a Failed result.
            Dictionary<string, string> dict = js.Deserialize<Dictionary<string, string>>(data);
            try
            {
                // GetSmartReport receives the parsed dictionary, the parameter string, the token
                // key, the HTML flag and the time-zone offset.
                ExportFileResult fileResult = GetSmartReport(dict, paramater, tokenKey, isGetHtml, timeZoneOffset);

                // Recorded exception details return Failure with the reported message, whether or
                // not a report was produced. Every other case returns Success carrying fileResult.
                if (mLastExceptionDetails != null)
                {
                    // The reported message is placed on the default Failed result, so the status
                    // stays Failed and no file payload is attached.
                    string message = ExceptionHelper.ReportException(mLastExceptionDetails);
                    operationResult.Message = message;
                }
                else
                {
                    operationResult = new OperationResult(OperationStatusTypes.Success, fileResult);
                }
                
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // An exception keeps the Failed status and passes on only its message. The
                // exception itself is logged just above.
                operationResult.Message = ex.Message;
            }
            DebugLogger.LogEnd("VersionPackagesController", "GetSmartReportExportResult");
            return operationResult;

        }

        /// <summary>
        /// Ignores data and component and returns Success with no payload, so callers get no count
        /// value from this controller.
        /// </summary>
        public OperationResult GetSmartReportCount(string data, string component)
        {
            DebugLogger.LogStart("VersionPackagesController", "GetSmartReportCount");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogEnd("VersionPackagesController", "GetSmartReportCount");
            return operationResult;
        }

        #endregion ISmartReportGenerator implement
    }
}
