/*
 * A partial ASP.NET MVC controller that backs the version package screen with JSON endpoints for
 * loading, paging, editing, linking, locking and versioning work item sections. Most actions
 * sanitize text input, block on a task-returning helper with .Result, and then inspect the shared
 * mLastExceptionOccured field to build the response. Package-lock conflicts are only logged, while
 * other failures are turned into report strings for the client. PopulateVersionPackDocument serves
 * grid pages through Kendo's DataSourceRequest, and GetPagingUniqueId supplies the id that ties
 * its chunked requests together. The folder tree is cached in
 * VersionPackagesFolderAndFileCollection and loaded lazily by CheckVersionPackFileExist through
 * GetVersionPackageFilesAndFolder.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Helpers;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.RequirementToolKit.Models;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Mvc;
using static torneTo.Web.Common.DebugLogger;
using SmartDocsSection = torneTo.Web.Common.SmartDocsSection;
using SmartDocsSectionCollection = torneTo.Web.Common.SmartDocsSectionCollection;
using SmartDocsTemplate = torneTo.Web.Common.SmartDocsTemplate;
using SmartDocsWITypeModel = torneTo.Web.Common.SmartDocsWITypeModel;

namespace torneTo.Web.UI.Areas.VersionPackages.Controllers
{
    public partial class VersionPackagesController : BaseController, IFileManagement, IJobManagement, IWIManagment, IVersionable, IRollbackable, ISmartReportGenerator
    {
        /// <summary>
        /// Checks if a file is exists.
        /// </summary>
        /// <param name="fileServePath">The file path.</param>
        /// <returns>Bool, whether file exists or not</returns>
        public JsonResult CheckVersionPackFileExist(string fileServePath)
        {
            // The file tree is loaded lazily. The first call fills
            // VersionPackagesFolderAndFileCollection, and later calls reuse it. If loading leaves
            // the field null, the response reports false instead of failing.
            DebugLogger.LogStart("VersionPackagesController", "CheckVersionPackFileExist");
            var response = false;
            if (VersionPackagesFolderAndFileCollection == null)
            {
                // The return value is ignored on purpose. The helper writes the loaded tree into
                // the field, and the field is re-checked just below.
                GetVersionPackageFilesAndFolder();
            }
            if (VersionPackagesFolderAndFileCollection != null)
            {
                // The search walks the whole folder hierarchy for fileServePath. The answer is
                // wrapped as { Data = bool } so the client always gets the same shape.
                response = CheckVersionPackFileExistRecursively(VersionPackagesFolderAndFileCollection, fileServePath);
            }
            var json = Json(new { Data = response }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogEnd("VersionPackagesController", "CheckVersionPackFileExist");
            return json;
        }
        #region Tab selection

        public void SetSelectedTab()
        {
            // Marks this controller's tab as the active one by storing the shared constant in
            // SelectedTab.
            SelectedTab = CONST_VERSIONPACKAGES_TAB_STRING;
        }

        public string GetTabIdentification()
        {
            // Returns the same constant that SetSelectedTab stores, so the two stay in agreement
            // on which tab belongs to version packages.
            DebugLogger.LogDebug("VersionPackagesController.GetTabIdentification():: Start");
            DebugLogger.LogDebug("VersionPackagesController.TabIdentification::" + CONST_VERSIONPACKAGES_TAB_STRING);
            DebugLogger.LogDebug("VersionPackagesController.GetTabIdentification():: End");
            return CONST_VERSIONPACKAGES_TAB_STRING;
        }

        #endregion

        public JsonResult LoadWorkItemTypes(string filePath, string workItemType = null)
        {
            // The list is built from one fixed entry. Neither filePath nor workItemType changes
            // what is returned.
            DebugLogger.LogStart("", "LoadWorkItemTypes");


            List<SmartDocsWITypeModel> list = new List<SmartDocsWITypeModel>();

            // The TypeGuid literal is passed to the client exactly as written.
            list.Add(new SmartDocsWITypeModel { TypeText = "User Story", TypeGuid = "34235454 645 74576576" });


            DebugLogger.LogEnd("VersionPackagesController", "LoadWorkItemTypes");
            return Json(list, JsonRequestBehavior.AllowGet);
        }

        public JsonResult UpdateSectionOfVersionPackage(VersionPackageSmartDocsDTO addNewWorkItemDto, string workItemType, string workItemTitle)
        {
            DebugLogger.LogStart("VersionPackagesController", "UpdateSectionOfVersionPackage");
            string ExceptionReportString = string.Empty;
            // The title is sanitized before it reaches the service call, because it comes straight
            // from the request.
            workItemTitle = SecurityHelper.SanitizeInput(workItemTitle);
            // .Result makes the action wait synchronously for the service task.
            // mLastExceptionOccured is read only after that wait, so it reflects this call.
            var result = UpdateSectionOfVersionPackageToService(addNewWorkItemDto, workItemType, workItemTitle).Result;

            if (mLastExceptionOccured != null)
            {
                // A package that is not locked, or is locked by another user, is only logged.
                // Haserror stays true, but ExceptionDetails stays empty, so the client gets no
                // report text for this case.
                if (mLastExceptionOccured.Status == (int)WAStatusCode.VariantPackageIsNotLockedOrLockedByOtherUser)
                {
                    DebugLogger.LogError(mLastExceptionOccured);
                }
                else
                {
                    ExceptionReportString = ExceptionHelper.ReportException(mLastExceptionOccured);
                }
            }
            var json = Json(new { data = result.ApproximateIndex, updatedsection = result.SmartDocsSectionCollection, Haserror = mLastExceptionOccured != null, ExceptionDetails = ExceptionReportString }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogEnd("VersionPackagesController", "UpdateSectionOfVersionPackage");
            return json;
        }

        [HttpPost]
        public JsonResult RefreshPackageModel(RefreshPackageModelDTO refreshPackageModelDTO)
        {
            DebugLogger.LogStart("VersionPackagesController", "RefreshPackageModel");
            string ExceptionReportString = string.Empty;
            // The refresh result is returned to the client as it is, under updatedsection. Errors
            // are classified the same way as in the other edit actions.
            var result = RefreshPackageModelTask(refreshPackageModelDTO).Result;

            if (mLastExceptionOccured != null)
            {
                if (mLastExceptionOccured.Status == (int)WAStatusCode.VariantPackageIsNotLockedOrLockedByOtherUser)
                {
                    DebugLogger.LogError(mLastExceptionOccured);
                }
                else
                {
                    ExceptionReportString = ExceptionHelper.ReportException(mLastExceptionOccured);
                }
            }
            var json = Json(new { updatedsection = result, Haserror = mLastExceptionOccured != null, ExceptionDetails = ExceptionReportString }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogEnd("VersionPackagesController", "RefreshPackageModel");
            return json;
        }

        public JsonResult AddExistingWorkItemInPackage(AddExistingWorkItemDTO addExistingWorkItemDto)
        {
            DebugLogger.LogStart("VersionPackagesController", "AddExistingItemInPackage");
            string exceptionReportString = string.Empty;
            // The guard runs before sanitizing or calling the service. A missing DTO, context
            // section or item list returns Haserror true with a fixed message and makes no service
            // request.
            if (addExistingWorkItemDto == null || addExistingWorkItemDto.ContextSmartDocsSection == null || addExistingWorkItemDto.WorkItemsToAdd == null)
            {
                return Json(new { Haserror = true, Message = "Some Parameter are null" }, JsonRequestBehavior.AllowGet);
            }
            // Only the free-text Comment is sanitized. The other DTO members are passed through
            // unchanged.
            addExistingWorkItemDto.Comment = SecurityHelper.SanitizeInput(addExistingWorkItemDto.Comment);
            var result = AddExistingWorkItemInPackageCore(addExistingWorkItemDto).Result;

            if (mLastExceptionOccured != null)
            {
                if (mLastExceptionOccured.Status == (int)WAStatusCode.VariantPackageIsNotLockedOrLockedByOtherUser)
                {
                    DebugLogger.LogError(mLastExceptionOccured);
                }
                else
                {
                    exceptionReportString = ExceptionHelper.ReportException(mLastExceptionOccured);
                }
            }
            var json = Json(new { data = result.ApproximateIndex, updatedsection = result.SmartDocsSectionCollection, Haserror = mLastExceptionOccured != null, ExceptionDetails = exceptionReportString }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogEnd("VersionPackagesController", "AddExistingItemInPackage");
            return json;
        }

        #region PopulateVersionPack methods

        /// <summary>
        /// Gets unique WI Types from Tempalate
        /// </summary>
        /// <param name="smartDocsTemplate"></param>
        /// <param name="rootWiType">SectionType of Root is the LOB Type </param>
        /// <returns></returns>
        private List<string> GetWorkItemTypesFromTemplate(SmartDocsTemplate smartDocsTemplate, string rootWiType)
        {
            // Returns null, not an empty list, when the template is missing.
            // PopulateVersionPackDocument replaces that null with an empty list.
            DebugLogger.LogDebug("VersionPackagesController.GetWorkItemTypesFromTemplate: Start");
            List<string> wiTypes = new List<string>();

            if (smartDocsTemplate == null)
            {
                DebugLogger.LogDebug("smartDocsTemplate is null");
                return null;
            }
            //if SmartDocsTemplate is not null, getting WorkItemTypes from it
            if (!string.IsNullOrEmpty(rootWiType))
            {
                // An explicit root type, such as the first loaded section's Type, takes priority
                // over the template's own RootWI.
                wiTypes.Add(rootWiType);
            }
            else
            {
                wiTypes.Add(smartDocsTemplate.RootWI);
            }

            // Appends every mapping type, depth first. Duplicates are kept here, and the caller
            // removes them with Distinct.
            GetWorkItemTypesFromTemplateRecursively(smartDocsTemplate.WIMappings, wiTypes);

            DebugLogger.LogDebug("VersionPackagesController.GetWorkItemTypesFromTemplate: End");
            return wiTypes;
        }

        /// <summary>
        /// GetWorkItemTypesFromTemplateRecursively
        /// </summary>
        /// <param name="smartDocsTemplateItems"></param>
        /// <param name="wiTypes"></param>
        private void GetWorkItemTypesFromTemplateRecursively(List<SmartDocsTemplateItem> smartDocsTemplateItems, List<string> wiTypes)
        {
            // A null or empty level ends that branch of the recursion, so leaf items without links
            // add nothing further.
            if (smartDocsTemplateItems == null || smartDocsTemplateItems.Count == 0)
            {
                return;
            }

            foreach (var smartDocsTemplateItem in smartDocsTemplateItems)
            {
                // Each item's own type is added before its children (pre-order). A template with
                // item A linking to B, then item C, yields [root, A, B, C].
                wiTypes.Add(smartDocsTemplateItem.wiType);
                if (smartDocsTemplateItem.links != null && smartDocsTemplateItem.links.Count > 0)
                {
                    GetWorkItemTypesFromTemplateRecursively(smartDocsTemplateItem.links, wiTypes);
                }
            }
        }

        #endregion

        /// <summary>
        /// To get the unique paging id when creating huge variant package
        /// </summary>
        /// <returns></returns>
        public JsonResult GetPagingUniqueId()
        {
            DebugLogger.LogStart("VersionPackagesController", "GetPagingUniqueId");

            // A fresh GUID is made on every call, with nothing stored server-side here. The client
            // is expected to send it back as pagingUniqueId on each chunk request for the same
            // load.
            string pagingUniqueId = Guid.NewGuid().ToString();

            var json = Json(new { pagingUniqueId }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogEnd("VersionPackagesController", "GetPagingUniqueId");
            return json;
        }

        /// <summary>
        /// It will Populate the given Version Pack Using SignalR with different chunk 
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="pagingUniqueId">To cache large number of work items</param>
        /// <param name="pagingStartIndex">To start paging in dtr</param>
        /// <param name="pagingNumberOfItems">number of item to get from dtr</param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult PopulateVersionPackDocument([DataSourceRequest] DataSourceRequest request, string filePath, string pagingUniqueId, string pagingStartIndex, string pagingNumberOfItems, string columns)
        {
            DebugLogger.LogStart("VersionPackagesController", "PopulateVersionPackDocument");

            // The default message is kept only when no exception was recorded. Otherwise it is
            // replaced by the reported exception text.
            string ExceptionReportString = "Unable to show work items.";
            WAStatusCode status = WAStatusCode.Success;

            // A missing path ends the request early with a Kendo DataSourceResult error. No
            // service call is made.
            if (string.IsNullOrEmpty(filePath))
            {
                DebugLogger.LogDebug("Version pack Document filePath is null");
                DebugLogger.LogEnd("VersionPackagesController", "PopulateVersionPackDocument");
                return Json(new DataSourceResult { Errors = ExceptionReportString }, JsonRequestBehavior.AllowGet);
            }

            // The paging arguments stay as strings and are forwarded unchanged. The service call
            // is made once per chunk.
            var smartDocsResult = GetSmartDocsOnVariantPackageFromService(filePath, columns, pagingUniqueId, pagingStartIndex, pagingNumberOfItems).Result;
            if (smartDocsResult == null || smartDocsResult.SmartDocsSectionCollection == null)
            {
                if (mLastExceptionOccured != null)
                {
                    // status starts as Success. If the result is empty and no exception was
                    // recorded, the error payload still says Success with the default message.
                    status = (WAStatusCode)mLastExceptionOccured.Status;
                    ExceptionReportString = ExceptionHelper.ReportException(mLastExceptionOccured);
                }

                var result = Json(new { Status = status, Message = ExceptionReportString });
                DebugLogger.LogEnd("VersionPackagesController", "PopulateVersionPackDocument");
                // The inner Json call is used only to build the anonymous object. Its Data is
                // placed in DataSourceResult.Errors so the Kendo grid takes the error path.
                return Json(new DataSourceResult { Errors = result.Data }, JsonRequestBehavior.AllowGet);

            }

            List<string> uniqueWiTypes = new List<string>();

            // The type list is built only for the first chunk. The comparison is an exact string
            // match, so a value like "00" or " 0" skips it, and uniqueTypes comes back as an empty
            // list.
            if (pagingStartIndex == "0")
            {
                string rootTypes = string.Empty;
                if (smartDocsResult.SmartDocsSectionCollection.Count > 0)
                {
                    // The first section's Type is taken as the root type. An empty collection
                    // falls back to the template's RootWI.
                    rootTypes = smartDocsResult.SmartDocsSectionCollection[0].Type;
                }
                uniqueWiTypes = GetWorkItemTypesFromTemplate(smartDocsResult.SmartDocsFile.Template, rootTypes) ?? new List<string>();
                uniqueWiTypes = uniqueWiTypes.Distinct().ToList();
            }
            // ToDataSourceResult applies the grid request's own paging, sorting and filtering to
            // the sections returned for this chunk.
            var dataSource = smartDocsResult.SmartDocsSectionCollection.ToDataSourceResult(request);
            var packResult = Json(new { data = dataSource.Data, uniqueTypes = uniqueWiTypes, IsTypeChanged = smartDocsResult.IsWiTypeChanged, pagingUniqueId }, JsonRequestBehavior.AllowGet);

            // Raising MaxJsonLength to int.MaxValue lets large chunks serialize, where the default
            // JsonResult limit could reject them.
            packResult.MaxJsonLength = int.MaxValue;
            DebugLogger.LogEnd("VersionPackagesController", "PopulateVersionPackDocument");
            return packResult;
        }

        public JsonResult UpdateChangeWorkItemType(List<VersionPackageSmartDocsDTO> collection, bool isLive, int revId, string asOfDate)
        {
            DebugLogger.LogStart("VersionPackagesController", "UpdateChangeWorkItemType");
            string ExceptionReportString = string.Empty;

            DateTime asOfDateTime;
            // AdjustToUniversal turns the parsed value into UTC. On a parse failure the code only
            // logs and continues with asOfDateTime left at default(DateTime), which is
            // DateTime.MinValue.
            if (!DateTime.TryParse(asOfDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out asOfDateTime))
            {
                DebugLogger.LogInfo("asofDate not coverted Date is: " + asOfDate);
            }

            // isLive, revId and the parsed date go to the core method unchanged. The reply uses
            // the same lock-aware error handling as the other edit actions.
            var result = UpdateChangeWorkItemTypeCore(collection, isLive, revId, asOfDateTime).Result;
            if (mLastExceptionOccured != null)
            {
                if (mLastExceptionOccured.Status == (int)WAStatusCode.VariantPackageIsNotLockedOrLockedByOtherUser)
                {
                    DebugLogger.LogError(mLastExceptionOccured);
                }
                else
                {
                    ExceptionReportString = ExceptionHelper.ReportException(mLastExceptionOccured);
                }
            }
            var json = Json(new { updatedsection = result, Haserror = mLastExceptionOccured != null, ExceptionDetails = ExceptionReportString }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogEnd("VersionPackagesController", "UpdateChangeWorkItemType");
            return json;
        }

        public JsonResult SetWorkItemVersion(VersionPackageSmartDocsDTO collection, bool isLive, int updateId, int revId, string asOfDate)
        {
            DebugLogger.LogStart("VersionPackagesController", "SetWorkItemVersion");
            string exceptionReportString = string.Empty;

            DateTime asOfDateTime;
            // Same parse rule as in UpdateChangeWorkItemType. An empty or malformed asOfDate
            // reaches the core call as DateTime.MinValue.
            if (!DateTime.TryParse(asOfDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out asOfDateTime))
            {
                DebugLogger.LogInfo("asofDate not coverted Date is: " + asOfDate);
            }

            var smartDocsResult = SetWorkItemVersionCore(collection, isLive, updateId, revId, asOfDateTime).Result;
            if (mLastExceptionOccured != null)
            {
                if (mLastExceptionOccured.Status == (int)WAStatusCode.VariantPackageIsNotLockedOrLockedByOtherUser)
                {
                    DebugLogger.LogError(mLastExceptionOccured);
                }
                else
                {
                    exceptionReportString = ExceptionHelper.ReportException(mLastExceptionOccured);
                }
            }
            // The result's section collection is returned under section, not updatedsection.
            // Client code reading these replies has to follow each action's key.
            var json = Json(new { section = smartDocsResult.SmartDocsSectionCollection, Haserror = mLastExceptionOccured != null, ExceptionDetails = exceptionReportString }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogEnd("VersionPackagesController", "SetWorkItemVersion");
            return json;
        }


        public JsonResult SetWorkItemLockHierarchy(VersionPackageSmartDocsDTO collection)
        {
            DebugLogger.LogStart("VersionPackagesController", "SetWorkItemLockHierarchy");
            string exceptionReportString = string.Empty;

            // Unlike the versioning action, this one takes no date or revision arguments. It
            // passes only the section DTO.
            var smartDocsResult = SetWorkItemLockHierarchyCore(collection).Result;
            if (mLastExceptionOccured != null)
            {
                if (mLastExceptionOccured.Status == (int)WAStatusCode.VariantPackageIsNotLockedOrLockedByOtherUser)
                {
                    DebugLogger.LogError(mLastExceptionOccured);
                }
                else
                {
                    exceptionReportString = ExceptionHelper.ReportException(mLastExceptionOccured);
                }
            }
            var json = Json(new { section = smartDocsResult.SmartDocsSectionCollection, Haserror = mLastExceptionOccured != null, ExceptionDetails = exceptionReportString }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogEnd("VersionPackagesController", "SetWorkItemLockHierarchy");
            return json;
        }

        public JsonResult RemoveSectionFromPackage(VersionPackageSmartDocsDTO[] versionPackageSmartDocsDTO)
        {
            DebugLogger.LogStart("VersionPackagesController", "RemoveSectionFromPackage");
            bool IsSucceed = false;
            string ExceptionMessage = string.Empty;
            // An empty array is rejected the same way as null. The early reply uses Success and
            // ExceptionMessage keys, while the normal reply uses Status and ExceptionDetails.
            if (versionPackageSmartDocsDTO == null || versionPackageSmartDocsDTO.Length == 0)
            {
                DebugLogger.LogInfo("VersionPackageSmartDocsDTO[] is null");
                DebugLogger.LogEnd("VersionPackagesController", "RemoveSectionFromPackage");
                return Json(new { Success = IsSucceed, ExceptionMessage = "Required parameters are null." }, JsonRequestBehavior.AllowGet);
            }
            bool[] response = RemoveSectionFromDocumentToService(versionPackageSmartDocsDTO).Result;

            // The length check is needed because All returns true for an empty array. Without it,
            // an empty service reply would count as success. So [true, true] gives true, while
            // [true, false] and [] give false.
            if (response.Length != 0)
            {
                if (response.All(x => x == true))
                {
                    IsSucceed = true;
                }
            }

            if (mLastExceptionOccured != null)
            {
                if (mLastExceptionOccured.Status == (int)WAStatusCode.VariantPackageIsNotLockedOrLockedByOtherUser)
                {
                    DebugLogger.LogError(mLastExceptionOccured);
                }
                else
                {
                    ExceptionMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                }
            }
            // The raw per-item results go back as Response, so the client can tell which sections
            // failed when Status is false.
            var json = Json(new { Status = IsSucceed, Response = response, ExceptionDetails = ExceptionMessage }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogEnd("VersionPackagesController", "RemoveSectionFromPackage");
            return json;
        }

        public JsonResult BreakSectionLinkFromPackage(VersionPackageSmartDocsDTO[] versionPackageSmartDocsDTO)
        {
            DebugLogger.LogStart("VersionPackagesController", "BreakSectionLinkFromPackage");
            bool IsSucceed = false;
            string ExceptionMessage = string.Empty;
            // Mirrors RemoveSectionFromPackage. The guard, the all-true success rule and the
            // response shape are the same; only the service call differs.
            if (versionPackageSmartDocsDTO == null || versionPackageSmartDocsDTO.Length == 0)
            {
                DebugLogger.LogInfo("VersionPackageSmartDocsDTO[] is null");
                DebugLogger.LogEnd("VersionPackagesController", "RemoveSectionFromPackage");
                return Json(new { Success = IsSucceed, ExceptionMessage = "Required parameters are null." }, JsonRequestBehavior.AllowGet);
            }
            bool[] response = BreakSectionLinkFromDocumentToService(versionPackageSmartDocsDTO).Result;

            // Success requires a non-empty reply in which every entry is true. An empty array is
            // treated as failure.
            if (response.Length != 0)
            {
                if (response.All(x => x == true))
                {
                    IsSucceed = true;
                }
            }

            if (mLastExceptionOccured != null)
            {
                if (mLastExceptionOccured.Status == (int)WAStatusCode.VariantPackageIsNotLockedOrLockedByOtherUser)
                {
                    DebugLogger.LogError(mLastExceptionOccured);
                }
                else
                {
                    ExceptionMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                }
            }
            var json = Json(new { Status = IsSucceed, Response = response, ExceptionDetails = ExceptionMessage }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogEnd("VersionPackagesController", "BreakSectionLinkFromPackage");
            return json;
        }

        public JsonResult LockPackage(string packageId)
        {
            DebugLogger.LogStart("VersionPackagesController", "LockPackage");
            JsonResult jsonResult;

            try
            {
                // Any exception from the lock request becomes a JSON reply with Success false and
                // the exception message. LogEnd is written only on the success path.
                jsonResult = LockPackageRequest(packageId);
                DebugLogger.LogEnd("VersionPackagesController", "LockPackage");
            }
            catch (Exception ex)
            {
                jsonResult = Json(new { Message = ex.Message, Success = false }, JsonRequestBehavior.AllowGet);
                DebugLogger.LogError(ex);
            }
            return jsonResult;
        }

        public JsonResult UnLockPackage(string packageId)
        {
            DebugLogger.LogStart("VersionPackagesController", "UnLockPackage");
            JsonResult jsonResult;
            try
            {
                // Same shape as LockPackage. A thrown exception produces { Message, Success =
                // false } instead of an error page.
                jsonResult = UnLockPackageRequest(packageId);
                DebugLogger.LogEnd("VersionPackagesController", "UnLockPackage");
            }
            catch (Exception ex)
            {
                jsonResult = Json(new { Message = ex.Message, Success = false }, JsonRequestBehavior.AllowGet);
                DebugLogger.LogError(ex);
            }
            return jsonResult;
        }

        [HttpPost]
        public JsonResult CreatePackageVariant(string sourcePackageId, string packageName, string folder, string template, string description = null, string tags = null, string comments = null,
            int propagationType = 1, int linkSubPackageType = 0, bool createSubPkgVariant = false, string prefix = "", string postfix = "", string projectGuid = "")
        {
            DebugLogger.LogStart("VersionPackagesController", "CreatePackageVariant");
            JsonResult jsonResult;
            try
            {
                // createSubPkgVariant overrides linkSubPackageType. When it is true, the
                // CreateVariant value is sent whatever linkSubPackageType holds; otherwise the
                // given value, 0 by default, is used.
                jsonResult = CreatePackageVariantCore(sourcePackageId, packageName, folder, template, description, tags, comments, propagationType, createSubPkgVariant ? (int)LinkSubPackageType.CreateVariant : linkSubPackageType, prefix, postfix, projectGuid).Result;
                DebugLogger.LogEnd("VersionPackagesController", "CreatePackageVariant");
            }
            catch (Exception ex)
            {
                // Exceptions from the core task, including those surfaced by .Result, are caught
                // here and reduced to their Message text.
                jsonResult = Json(new { Message = ex.Message, Success = false }, JsonRequestBehavior.AllowGet);
                DebugLogger.LogError(ex);
            }
            return jsonResult;
        }

        #region Revisions

        public ActionResult GetAllRevisionsInfoOfWorkitem(int workItemId)
        {
            // The offset, timestamp flag and pattern come from the user's settings. Passing null
            // asks for the default setting lookups.
            var offSet = GetTimeZoneOffsetByUtcSetting(null, null);
            var timestampShow = GetTimeStampShowSetting();
            var dtPattern = GetDateTimePattern(null);
            // The current time is taken in UTC and formatted with the same settings as the
            // revision data, so the client can compare "now" against revision times in one format.
            var nowDate = DateTime.Now.ToUniversalTime();

            var revInfo = GetAllRevisionInfoOfWorkitem(workItemId);
            var nowDateString = CommonUtility.GetFormattedDateTimePattern(nowDate, dtPattern, offSet, true, timestampShow);
            return Json(new { currentDate = nowDateString, revInfos = revInfo }, JsonRequestBehavior.AllowGet);
        }

        #endregion

        public JsonResult GetLinkedWorkItemsInPackage(SmartDocsSection contextSection)
        {
            DebugLogger.LogStart("VersionPackagesController", "UpdateSectionOfVersionPackage");
            string ExceptionReportString = string.Empty;
            // Only LinkedWorkItems from the result is sent back. Error handling matches the edit
            // actions, so a lock conflict is logged rather than reported.
            var result = GetLinkedWorkItemsInPackageCore(contextSection).Result;

            if (mLastExceptionOccured != null)
            {
                if (mLastExceptionOccured.Status == (int)WAStatusCode.VariantPackageIsNotLockedOrLockedByOtherUser)
                {
                    DebugLogger.LogError(mLastExceptionOccured);
                }
                else
                {
                    ExceptionReportString = ExceptionHelper.ReportException(mLastExceptionOccured);
                }
            }
            var json = Json(new { LinkedWorkItems = result.LinkedWorkItems, Haserror = mLastExceptionOccured != null, ExceptionDetails = ExceptionReportString }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogEnd("VersionPackagesController", "UpdateSectionOfVersionPackage");
            return json;
        }

        #region VersionPackage helpers

        /// <summary>
        /// Loads the version package files and folders
        /// </summary>
        /// <returns>Array of scitemcollection</returns>
        private ScItemCollection GetVersionPackageFilesAndFolder()
        {
            DebugLogger.LogDebug("SmartDocsController.GetModelsInfo(): Start");
            ScItemCollection scItemCollection = null;
            // A new FileManagementController is created and given this controller's
            // ControllerContext so it sees the same request and user. Its task is awaited with
            // .Result.
            if (VersionPackagesFolderAndFileCollection == null)
            {
                FileManagementController fileManagement = new FileManagementController();
                fileManagement.ControllerContext = this.ControllerContext;
                // The loaded tree is stored in the shared field. The local scItemCollection is
                // left null on this path.
                VersionPackagesFolderAndFileCollection = fileManagement.GetAllFolderExplorerHierarchyTask(FileType.VariantManagement.ToString(), TokenKey).Result;
            }
            else
            {
                // The cached collection is returned only when it was already loaded. On the
                // loading path the method returns null, so callers read the field instead.
                scItemCollection = VersionPackagesFolderAndFileCollection;
            }
            DebugLogger.LogDebug("SmartDocsController.GetModelsInfo(): End");
            return scItemCollection;
        }

        /// <summary>
        /// Get item index recusively
        /// </summary>
        /// <param name="lastChildId"></param>
        /// <param name="allRows"></param>
        /// <param name="lastChilIndex"></param>
        /// <returns></returns>
        private int getItemIndexRecursively(string lastChildId, SmartDocsSectionCollection allRows, int lastChilIndex)
        {
            // Follows the chain of LastChildId links and returns the row index of the last section
            // it can reach. The seed lastChilIndex is returned when the first id is not found.
            int index = allRows.FindIndex(section => section.UniqueId == lastChildId);

            if (index >= 0)
            {
                lastChilIndex = index;


                // An empty LastChildId ends the walk. For rows A at 0 pointing to B, B at 3
                // pointing to C, and C at 5 with none, a call with "A" and -1 visits 0, then 3,
                // then 5, and returns 5.
                if (!string.IsNullOrEmpty(allRows[index].LastChildId))
                {
                    lastChildId = allRows[index].LastChildId;
                    return getItemIndexRecursively(lastChildId, allRows, lastChilIndex);
                }
            }

            // Also reached when a linked id is missing from allRows. The walk then stops at the
            // last index that was found.
            return lastChilIndex;
        }

        #endregion
    }
}
