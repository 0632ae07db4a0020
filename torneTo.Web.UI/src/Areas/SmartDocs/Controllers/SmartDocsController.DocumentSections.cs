/*
 * Serves the SmartDocs section endpoints: loading a document's sections and work item types,
 * rearranging sections by drag and drop, indent and outdent, updating and removing sections,
 * changing types and templates, and reading display properties. Most actions turn client JSON or
 * form fields into section models and block on an async service helper through .Result. They then
 * read the shared mLastExceptionOccured field to set the error flag and message in the JSON they
 * return. PopulateSmartDocument stores the loaded document's template in SmartDocsTemplate under
 * the decoded file path, and LoadWorkItemTypes looks that entry up. CheckDocumentFileExist fills
 * SmartDocsFolderAndFileCollection from a Redis-cached job result and searches it recursively, and
 * type-named JSON for drag, indent and outdent passes through a nested binder that limits which
 * types can be created.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Utilities;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Helpers;
using System.Web;
using System;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using torneTo.Web.UI.Models.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;

namespace torneTo.Web.UI.Areas.SmartDocs.Controllers
{
    public partial class SmartDocsController
    {
        #region Public Methods 
        /// <summary>
        /// Gives the list of work item types
        /// </summary>
        public JsonResult LoadWorkItemTypes(string filePath, string workItemType = null)
        {
            DebugLogger.LogDebug("SmartDocsController.LoadWorkItemTypes() : Start");

            // Stays empty, and is serialized as an empty JSON array, when filePath is empty or has
            // no entry in SmartDocsTemplate, such as a path not yet loaded through
            // PopulateSmartDocument.
            List<SmartDocsWITypeModel> wiTypeModel = new List<SmartDocsWITypeModel>();
            if (!string.IsNullOrEmpty(filePath))
            {
                var template = SmartDocsTemplate;
                // The key match is exact and culture-sensitive. PopulateSmartDocument stores keys
                // in URL-decoded form, so the path given here must equal that decoded form to be
                // found.
                if (template != null && template.ToList().Exists(key => key.Key != null && string.Compare(key.Key, filePath, StringComparison.CurrentCulture) == 0))
                {
                    var docDetails = template[filePath];

                    if (docDetails.WIMappings != null && docDetails.WIMappings.Count > 0)
                    {
                        // Only the top-level mappings are listed here; nested links are not
                        // walked, unlike GetWorkItemTypesFromTemplateRecursively.
                        foreach (var wi in docDetails.WIMappings)
                        {
                            // A mapping's label, when set, is shown in place of its raw wiType,
                            // and the GUID is passed through either way. Example: label "Chapter"
                            // with wiType "Feature" yields TypeText "Chapter", while an empty
                            // label yields "Feature".
                            if (!string.IsNullOrEmpty(wi.label))
                            {
                                wiTypeModel.Add(new SmartDocsWITypeModel()
                                {
                                    TypeText = wi.label,
                                    TypeGuid = wi.wiTypeGuid
                                });
                            }
                            else
                            {
                                wiTypeModel.Add(new SmartDocsWITypeModel()
                                {
                                    TypeText = wi.wiType,
                                    TypeGuid = wi.wiTypeGuid
                                });
                            }
                        }
                    }
                    else
                    {
                            // With a null or empty mapping list, the list comes from
                            // GetWorkItemTypes, which receives that mapping list and the requested
                            // workItemType.
                            wiTypeModel = this.GetWorkItemTypes(docDetails.WIMappings, workItemType);
                    }
                }
            }
           

            DebugLogger.LogDebug("SmartDocsController.LoadWorkItemTypes() : End");
            // AllowGet lets this JSON be returned to GET requests; with the default DenyGet, MVC
            // throws for a GET.
            return Json(wiTypeModel, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Update section of the document with the changed hierarchy
        /// </summary>
        /// <param name="dragableItems"></param>
        /// <param name="targetItem"></param>
        /// <param name="columnsParam"></param>
        /// <param name="dragType"></param>
        /// <returns></returns>
        public JsonResult UpdateSectionOfDocumentThroughDragAndDrop(string dragableItems, string targetItem, string columnsParam, DragType dragType)
        {
            // Records a telemetry event tagged with the SmartDocs module before any work is done.
            MvcApplication.AppInsights.TrackEvent("DragAndDrop", new Dictionary<string, string> { { "Module", "SmartDocs" } }, null);
            string errorMessage = string.Empty;
            DebugLogger.LogDebug("SmartDocsController.UpdateSectionOfDocumentThroughDragAndDrop() : Start");
            SmartDocsResult result = null;


            // TypeNameHandling.All makes Json.NET honour $type entries in the client JSON, and the
            // binder decides which resolved types may be created. A refused $type makes
            // DeserializeObject throw JsonSerializationException, which propagates out of this
            // action.
            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.All,
                SerializationBinder = new SmartDocsSerializationBinder()
            };

            SmartDocsSection targetSectionItem = JsonConvert.DeserializeObject<SmartDocsSection>(targetItem, jsonSerializerSettings);
            SmartDocsSectionCollection draggableSectionItmes = JsonConvert.DeserializeObject<SmartDocsSectionCollection>(dragableItems, jsonSerializerSettings);
            // A payload that is the JSON literal null deserializes to null. Such a request gets an
            // error object without any service call.
            if (targetSectionItem == null || draggableSectionItmes == null)
            {
                return Json(new { error = true, errorMessage = "Invalid parameters for drag and drop." }, JsonRequestBehavior.AllowGet);
            }

            // .Result blocks the request thread until the helper's task finishes. The outcome is
            // then judged from the returned result and mLastExceptionOccured.
            result = UpdateSectionOfDocumentThroughDragAndDropTask(targetSectionItem, draggableSectionItmes, columnsParam, dragType).Result;

            // A message is built only when the result or its collection is missing and an
            // exception was recorded. The error flag in the response reflects
            // mLastExceptionOccured alone.
            if (result == null || result.SmartDocsSectionCollection == null)
            {
                if (mLastExceptionOccured != null)
                {
                    errorMessage = Models.ExceptionHelper.ReportException(mLastExceptionOccured);
                }
            }
            DebugLogger.LogDebug("SmartDocsController.UpdateSectionOfDocumentThroughDragAndDrop() : End");
            // The collection and key are null-guarded here, so a null result gives
            // smartDocSections null and an empty displayPropertiesKey. LoadDisplayProperties
            // accepts such a key as displayPropRedisKey.
            return Json(new { smartDocSections = result != null ? result.SmartDocsSectionCollection : null, error = mLastExceptionOccured != null, errorMessage = errorMessage, displayPropertiesKey = result != null ? result.SmartdocDisplayPropertiesRedisKey : string.Empty }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Sanitizes the Title property ONLY in JSON before deserialization.
        /// This prevents XSS injection while avoiding ValidateInput(false) PascalCase issues.
        /// </summary>
        private string SanitizeTitleInJson(string json)
        {
            try
            {
                // Matches a "Title" key in any case, with any whitespace around the colon, whose
                // string value contains no double quote. Values of other keys are left untouched.
                var regex = new Regex(@"""Title""\s*:\s*""([^""]*)""", RegexOptions.IgnoreCase);
                return regex.Replace(json, match =>
                {
                    string rawTitle = match.Groups[1].Value;
                    string sanitized = SecurityHelper.SanitizeInput(rawTitle);
                    // The key is rewritten as "Title" with no spacing, whatever its original case.
                    // Example: "title" : "<b>x</b>" becomes "Title":" followed by
                    // SanitizeInput("<b>x</b>") and a closing quote.
                    return @"""Title"":""" + sanitized + @"""";
                });
            }
            catch
            {
                // On any failure the JSON is returned unmodified, so deserialization still runs on
                // the raw text.
                return json;
            }
        }

        /// <summary>
        /// Reads its inputs from the posted form fields collection, columnsParam and isReArrange
        /// instead of action parameters.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> UpdateSectionOfDocument()
        {
            DebugLogger.LogDebug("SmartDocsController.UpdateSectionOfDocument: Start");

            // Titles are sanitized before the collection is deserialized with default Json.NET
            // settings.
            SmartDocsSectionCollection smartDocsSection = JsonConvert.DeserializeObject<SmartDocsSectionCollection>(SanitizeTitleInJson(Request.Form["collection"]));
            string columnsParam = Request.Form["columnsParam"];
            // Convert.ToBoolean returns false for a missing field and throws FormatException for
            // text other than true or false in any case.
            bool isReArrange = Convert.ToBoolean(Request.Form["isReArrange"]);
            string errorMessage = string.Empty;

            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.All
            };

            if (!string.IsNullOrEmpty(columnsParam))
            {
                // columnsParam is only parsed here. A malformed value throws before the service
                // call is made.
                JsonConvert.DeserializeObject<SmartDocDisplayPropsCollection>(columnsParam);
            }
            SmartDocsResult result = await UpdateSectionOfDocumentToService(smartDocsSection, isReArrange);


            // A WINotExist status produces no message, but error below is still true because that
            // flag checks only whether an exception was recorded.
            if (this.mLastExceptionOccured != null && (WAStatusCode)this.mLastExceptionOccured.Status != WAStatusCode.WINotExist)
            {
                errorMessage = Models.ExceptionHelper.ReportException(this.mLastExceptionOccured);
            }
            JsonResult updateSectionOfDocumentResult = Json(new { smartDocSections = result.SmartDocsSectionCollection, error = mLastExceptionOccured != null, errorMessage = errorMessage, displayPropertiesKey = result.SmartdocDisplayPropertiesRedisKey }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogDebug("SmartDocsController.UpdateSectionOfDocument: End");
            return updateSectionOfDocumentResult;
        }

        /// <summary>
        /// Removes the sections from the document.
        /// </summary>
        /// <returns></returns>
        public JsonResult RemoveSectionFromDocument()
        {
            MvcApplication.AppInsights.TrackEvent("RemoveWorkItem", new Dictionary<string, string> { { "Module", "SmartDocs" } }, null);
            DebugLogger.LogDebug("SmartDocsController.RemoveSectionFromDocument: Start");

            // status in the response is true unless an exception was recorded, whatever that
            // exception's status code. errorMessage is always sent empty, so callers learn of
            // failure through status.
            bool isTaskUnLinked = true;
            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.All
            };

            // The file path is URL-encoded before it is passed on, while sectionUniqueIds is
            // forwarded as the raw form text.
            string filePath = Request.Form["filepath"];

            string sectionUniqueIds = Request.Form["sectionUniqueIds"];
            string columnsParam = Request.Form["columnsParam"];

            // Blocks on the service task through .Result, as the other synchronous actions do.
            SmartDocsResult result = RemoveSectionFromDocumentToService(HttpUtility.UrlEncode(filePath), sectionUniqueIds).Result;

            if (mLastExceptionOccured != null)
            {
                if ((WAStatusCode)mLastExceptionOccured.Status == WAStatusCode.WINotExist)
                {
                    isTaskUnLinked = false;
                }
                else
                {
                    isTaskUnLinked = false;
                }
            }

            JsonResult removeSectionFromDocumentResult = Json(new { errorMessage = "", status = isTaskUnLinked, result.SmartDocsSectionCollection, displayPropertiesKey = result.SmartdocDisplayPropertiesRedisKey }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogDebug("SmartDocsController.RemoveSectionFromDocument: End");
            return removeSectionFromDocumentResult;
        }

        /// <summary>
        /// This method responds by showing sections items, when a file is loaded from client.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="columnsRefNameLst"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult PopulateSmartDocument([DataSourceRequest] DataSourceRequest request, string columnsRefNameLst, string filePath, bool updateFileToUniqueId)
        {
            DebugLogger.LogDebug("SmartDocsController.PopulateSmartDocument(): Start");
            // Default message for the error paths below when no exception was recorded.
            string errorMessgage = "Unable to show work items.";
            string templateGuid = string.Empty;
            bool isFIleContainsUniqueId = false;
            string documentGuid = string.Empty;
            WAStatusCode statusCode = default(WAStatusCode);

            // Without a path, a Kendo DataSourceResult carrying only Errors is returned and no
            // service call is made.
            if (string.IsNullOrEmpty(filePath))
            {
                DebugLogger.LogDebug("Smart Document file Id is null");
                DebugLogger.LogDebug("SmartDocsController.PopulateSmartDocument(): End");

                return Json(new DataSourceResult() { Errors = errorMessgage }, JsonRequestBehavior.AllowGet);
            }

            // updateFileToUniqueId is passed through to the service together with the requested
            // column reference names.
            SmartDocsResult smartDocSections = GetSmartDocsFileFromService(filePath, columnsRefNameLst, updateFileToUniqueId).Result;

            // A loaded file that lacks unique IDs returns early with updateFileToUniqueId false,
            // since isFIleContainsUniqueId still holds its initial value. Nothing is stored in
            // SmartDocsTemplate on this path.
            if (smartDocSections != null && smartDocSections.SmartDocsFile != null && !smartDocSections.SmartDocsFile.FileContainsUniqueId)
            {
                return Json(new { updateFileToUniqueId = isFIleContainsUniqueId }, JsonRequestBehavior.AllowGet);
            }

            if (smartDocSections == null || smartDocSections.SmartDocsSectionCollection == null)
            {
                if (mLastExceptionOccured != null)
                {
                    statusCode = (WAStatusCode)mLastExceptionOccured.Status;

                    // A FileUpdatingFailed status gets the fixed constant message and an
                    // updatingFailed flag instead of a data source error.
                    if (statusCode == WAStatusCode.FileUpdatingFailed)
                    {
                        errorMessgage = CONST_FILE_UPDATION_FAILED_MSG;
                        return Json(new { updateFileToUniqueId = isFIleContainsUniqueId, updatingFailed = true, SomeExceptionOccured = errorMessgage }, JsonRequestBehavior.AllowGet);
                    }

                    errorMessgage = Models.ExceptionHelper.ReportException(mLastExceptionOccured);
                }

                // The status and message are wrapped in a JsonResult only to reuse its Data object
                // as the Kendo Errors payload. RequestStatus stays default(WAStatusCode) when no
                // exception was recorded.
                var jsonError = Json(new
                {
                    RequestStatus = statusCode,
                    ErrorMessage = errorMessgage
                });
                DebugLogger.LogDebug("SmartDocsController.PopulateRequestReview(): End");

                return Json(new DataSourceResult() { Errors = jsonError.Data }, JsonRequestBehavior.AllowGet);
            }
            // Reaching this line means SmartDocsFile is null or contains unique IDs, because the
            // other case returned earlier, so this flag is always true here.
            isFIleContainsUniqueId = smartDocSections.SmartDocsFile == null || smartDocSections.SmartDocsFile.FileContainsUniqueId;

            documentGuid = smartDocSections.SmartDocsFile == null ? string.Empty : smartDocSections.SmartDocsFile.DocumentGuid;


            // SmartDocsTemplate is replaced rather than merged, so it keeps only the most recently
            // populated document. A file without a template gets an empty SmartDocsTemplate, so
            // LoadWorkItemTypes still finds the key and falls back to GetWorkItemTypes.
            if (smartDocSections.SmartDocsFile != null && smartDocSections.SmartDocsFile.Template != null)
            {
                templateGuid = smartDocSections.SmartDocsFile.Template.TemplateGuid;
                SmartDocsTemplate = new Dictionary<string, SmartDocsTemplate>();
                SmartDocsTemplate.Add(HttpUtility.UrlDecode(filePath), smartDocSections.SmartDocsFile.Template);
            }
            else
            {
                SmartDocsTemplate = new Dictionary<string, SmartDocsTemplate>();
                SmartDocsTemplate.Add(HttpUtility.UrlDecode(filePath), new SmartDocsTemplate());
            }


            // ToDataSourceResult applies the grid request's paging, sorting, filtering and
            // grouping to the sections. Only its Data is sent back, not its Total.
            DataSourceResult testResult = smartDocSections.SmartDocsSectionCollection.ToDataSourceResult(request);

            List<string> workItemTypes = new List<string>();

            // Returns null when the file or its template is missing, so WorkItemTypes may be null
            // in the response.
            workItemTypes = GetWorkItemTypesFromTemplate(smartDocSections.SmartDocsFile?.Template);

            JsonResult jsonStrResult = null;
            jsonStrResult = Json(new { Data = testResult.Data, TemplateGuid = templateGuid, displayPropertiesKey = smartDocSections.SmartdocDisplayPropertiesRedisKey, isWiTypeChanged = smartDocSections.IsWiTypeChanged, DocumentGuid = documentGuid, UpdateFileToUniqueId = isFIleContainsUniqueId, WorkItemTypes = workItemTypes }, JsonRequestBehavior.AllowGet);
            // Lifts the serializer's default length limit so a large document's sections are not
            // rejected during serialization.
            jsonStrResult.MaxJsonLength = Int32.MaxValue;
            DebugLogger.LogDebug("SmartDocsController.PopulateRequestReview(): End");

            return jsonStrResult;

        }

        /// <summary>
        /// Indents section in the SmartDocs.
        /// </summary>
        /// <param name="columnsParam"></param>
        /// <returns></returns>
        public JsonResult IndentSectionFromDocument(string sectionListNew, string sectionListOld, string columnsParam, string parentWIType)
        {
            MvcApplication.AppInsights.TrackEvent("Indent", new Dictionary<string, string> { { "Module", "SmartDocs" } }, null);
            DebugLogger.LogDebug("SmartDocsController.IndentSectionFromDocument: Start");

            // status is false whenever an exception was recorded, whatever its code, and
            // errorMessage is always sent empty.
            bool isIndentSuccessful = true;

            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.All,
                SerializationBinder = new SmartDocsSerializationBinder()
            };

            // The new and old section lists are both deserialized through the restricting binder
            // and sent together to the service in one info object.
            SmartDocsSectionCollection sectionCollectionNew = JsonConvert.DeserializeObject<SmartDocsSectionCollection>(sectionListNew, jsonSerializerSettings);

            SmartDocsSectionCollection sectionCollectionOld = JsonConvert.DeserializeObject<SmartDocsSectionCollection>(sectionListOld, jsonSerializerSettings);

            SmartDocsIdentOutdentSectionInfo smartDocDraggInfo = new SmartDocsIdentOutdentSectionInfo()
            {
                SmartDocsNewSection = sectionCollectionNew,
                SmartDocsOldSection = sectionCollectionOld
            };
            SmartDocsResult result = IndentSectionFromDocumentToService(smartDocDraggInfo).Result;

            if (mLastExceptionOccured != null)
            {
                if ((WAStatusCode)mLastExceptionOccured.Status == WAStatusCode.WINotExist)
                {
                    isIndentSuccessful = false;
                }
                else
                {
                    isIndentSuccessful = false;
                }
            }
            // The result is null-guarded, so a failed call yields a null collection and an empty
            // displayPropertiesKey.
            JsonResult outDentSectionfromDocumentResult = Json(new { errorMessage = "", status = isIndentSuccessful, SmartDocsSectionCollection = result != null ? result.SmartDocsSectionCollection : null, displayPropertiesKey = result != null ? result.SmartdocDisplayPropertiesRedisKey : string.Empty }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogDebug("SmartDocsController.IndentSectionFromDocument: End");
            return outDentSectionfromDocumentResult;
        }

        /// <summary>
        /// Outdents section in the SmartDocs.
        /// </summary>
        /// <param name="columnsParam"></param>
        /// <returns></returns>
        public JsonResult OutdentSectionFromDocument(string sectionListNew, string sectionListOld, string columnsParam, string parentWIType)
        {
            MvcApplication.AppInsights.TrackEvent("Outdent", new Dictionary<string, string> { { "Module", "SmartDocs" } }, null);
            DebugLogger.LogDebug("SmartDocsController.IndentSectionFromDocument: Start");

            // Follows the same flow as IndentSectionFromDocument: status is false whenever an
            // exception was recorded, and errorMessage is always empty.
            bool isOutdentSuccessful = true;

            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.All,
                SerializationBinder = new SmartDocsSerializationBinder()
            };
            SmartDocsSectionCollection sectionCollectionNew = JsonConvert.DeserializeObject<SmartDocsSectionCollection>(sectionListNew, jsonSerializerSettings);

            SmartDocsSectionCollection sectionCollectionOld = JsonConvert.DeserializeObject<SmartDocsSectionCollection>(sectionListOld, jsonSerializerSettings);

            SmartDocsIdentOutdentSectionInfo smartDocDraggInfo = new SmartDocsIdentOutdentSectionInfo()
            {
                SmartDocsNewSection = sectionCollectionNew,
                SmartDocsOldSection = sectionCollectionOld
            };
            // Blocks on the outdent service call with the same new and old lists that the indent
            // action builds.
            SmartDocsResult result = OutdentSectionFromDocumentToService(smartDocDraggInfo).Result;

            if (mLastExceptionOccured != null)
            {
                if ((WAStatusCode)mLastExceptionOccured.Status == WAStatusCode.WINotExist)
                {
                    isOutdentSuccessful = false;
                }
                else
                {
                    isOutdentSuccessful = false;
                }
            }

            JsonResult outdentSectionFromDocumentResult = Json(new { errorMessage = "", status = isOutdentSuccessful, SmartDocsSectionCollection = result != null ? result.SmartDocsSectionCollection : null, displayPropertiesKey = result != null ? result.SmartdocDisplayPropertiesRedisKey : string.Empty }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogDebug("SmartDocsController.IndentSectionFromDocument: End");
            return outdentSectionFromDocumentResult;


        }

        /// <summary>
        /// Updades the sections, changing the WI type between section boundaries.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="workItemId"></param>
        /// <returns></returns>
        public ActionResult UpdateChangeTypeInDocument(string filePath, int workItemId)
        {
            DebugLogger.LogStart("SmartDocsController", "UpdateChangeTypeInDocument");

            // A workItemId of 0 counts as missing, so only nonzero IDs together with a non-empty
            // path reach the service.
            if (string.IsNullOrEmpty(filePath) || workItemId == 0)
            {
                DebugLogger.LogInfo("UpdateChangeTypeInDocument: Filepath or workItemId Parameters are null");
                DebugLogger.LogEnd("SmartDocsController", "UpdateChangeTypeInDocument");
                return Json(new { Status = false }, JsonRequestBehavior.AllowGet);
            }

            SmartDocsResult result = UpdateChageTypeAndGetUpdatedChageType(filePath, workItemId).Result;

            // Status is true exactly when sections came back. A null result or a null collection
            // yields smartDocSections null and Status false.
            JsonResult updateChangeTypeInDocumentResult = Json(new { smartDocSections = result?.SmartDocsSectionCollection != null ? result.SmartDocsSectionCollection : null, Status = result?.SmartDocsSectionCollection != null }, JsonRequestBehavior.AllowGet);
            // Lifts the serializer's length limit, as PopulateSmartDocument does, for large
            // section collections.
            updateChangeTypeInDocumentResult.MaxJsonLength = int.MaxValue;
            DebugLogger.LogEnd("SmartDocsController", "UpdateChangeTypeInDocument");
            return updateChangeTypeInDocumentResult;

        }

        public JsonResult UpdateTemplate(string filePath)
        {
            MvcApplication.AppInsights.TrackEvent("UpdateTemplate", new Dictionary<string, string> { { "Module", "SmartDocs" } }, null);
            DebugLogger.LogDebug("SmartDocsController.updateTemplate: Start");
            JsonResult oJson;
            // Any exception from UpdateTemplateFromService becomes a JSON object holding its
            // message and status false. The End debug line is written only on success.
            try
            {
                oJson = UpdateTemplateFromService(filePath);
                DebugLogger.LogDebug("SmartDocsController.updateTemplate: End");
            }
            catch (Exception ex)
            {
                oJson = Json(new { exception = ex.Message, status = false }, JsonRequestBehavior.AllowGet);
                DebugLogger.LogError(ex);
            }

            return oJson;
        }

        /// <summary>
        /// Gets the list of the work item types from template.
        /// </summary>
        /// <param name="smartDocsTemplate">The template.</param>
        /// <returns></returns>
        private List<string> GetWorkItemTypesFromTemplate(SmartDocsTemplate smartDocsTemplate)
        {
            DebugLogger.LogDebug("SmartDocsController.GetWorkItemTypesFromTemplate: Start");
            List<string> wiTypes = new List<string>();
            // A null template yields null rather than an empty list, and callers pass that null on
            // to the client.
            if (smartDocsTemplate == null)
            {
                DebugLogger.LogDebug("smartDocsTemplate is null");
                return null;
            }
            // The root type comes first, followed by the mapping types in depth-first pre-order.
            // Example: RootWI "Epic" with mappings Feature, which links Story, and Bug yields
            // Epic, Feature, Story, Bug.
            if (!string.IsNullOrEmpty(smartDocsTemplate.RootWI))
            {
                wiTypes.Add(smartDocsTemplate.RootWI);
            }
            GetWorkItemTypesFromTemplateRecursively(smartDocsTemplate.WIMappings, wiTypes);
            DebugLogger.LogDebug("SmartDocsController.GetWorkItemTypesFromTemplate: End");
            return wiTypes;
        }

        private void GetWorkItemTypesFromTemplateRecursively(List<SmartDocsTemplateItem> smartDocsTemplateItems, List<string> wiTypes)
        {
            // Base case of the recursion, reached for a null or empty list of links.
            if (smartDocsTemplateItems == null || smartDocsTemplateItems.Count == 0)
            {
                return;
            }

            foreach (SmartDocsTemplateItem item in smartDocsTemplateItems)
            {
                // Types are added without removing duplicates or checking for empty values, so a
                // type that appears at several levels is listed several times.
                wiTypes.Add(item.wiType);
                if (item.links != null && item.links.Count > 0)
                {
                    GetWorkItemTypesFromTemplateRecursively(item.links, wiTypes);
                }
            }
        }

        /// <summary>
        /// Changes the template of the given files.
        /// </summary>
        /// <returns></returns>
        public JsonResult ChangeTemplate(List<string> relServerPaths, string fileContent)
        {
            DebugLogger.LogDebug("SmartDocsController.GetTemplatesInfo: Start");
            JsonResult oJson = null;
            // Any exception from ChangeTemplateFromService becomes a JSON object holding its
            // message and status false. The exception is also logged.
            try
            {
                oJson = ChangeTemplateFromService(relServerPaths, fileContent);
            }
            catch (Exception ea)
            {
                oJson = Json(new { exception = ea.Message, status = false }, JsonRequestBehavior.AllowGet);
                DebugLogger.LogError(ea);
            }
            DebugLogger.LogDebug("SmartDocsController.GetTemplatesInfo: End");
            return oJson;
        }

        #region Display Properties Related Methods
        /// <summary>
        /// Method to get all customized displayproperties 
        /// </summary>
        /// <param name="displayPropRedisKey"></param>
        /// <returns></returns>
        public JsonResult LoadDisplayProperties(string displayPropRedisKey)
        {
            MvcApplication.AppInsights.TrackEvent("LoadDisplayProperties", new Dictionary<string, string> { { "Module", "SmartDocs" } }, null);
            DebugLogger.LogDebug("SmartDocsController.LoadDisplayProperties() : Start");

            string errorStr = string.Empty;
            // Section IDs come from the posted form field sectioIdsLst, not from an action
            // parameter.
            string sectionIds = Request.Form["sectioIdsLst"];

            // Either the ID list or the Redis key is enough; an error is returned only when both
            // are empty.
            if (string.IsNullOrEmpty(sectionIds) && string.IsNullOrEmpty(displayPropRedisKey))
            {
                DebugLogger.LogDebug("workItemIds:" + sectionIds + "displayPropRedisKey:" + displayPropRedisKey);
                return Json(new { error = true, errorMessage = "Parametes required to get display properties" }, JsonRequestBehavior.AllowGet);
            }

            UpdateWorkItemCollection sectionCollection = GetSectionDisplayProperties(sectionIds, displayPropRedisKey).Result;

            // A message is built only when nothing came back and an exception was recorded. The
            // error flag reflects the recorded exception alone.
            if (sectionCollection == null && mLastExceptionOccured != null)
            {
                errorStr = Models.ExceptionHelper.ReportException(mLastExceptionOccured);
            }

            JsonResult loadDisplayPropertiesResult = Json(new { workItems = sectionCollection != null ? sectionCollection : null, errorMessage = errorStr, error = mLastExceptionOccured != null }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogDebug("SmartDocsController.LoadDisplayProperties() : End");
            return loadDisplayPropertiesResult;

        }
        #endregion

        /// <summary>
        /// Checks whether smartdocuments which loaded in front end already exits in backend
        /// </summary>
        /// <param name="itemCollection"></param>
        /// <param name="fileServePath"></param>
        /// <returns></returns>
        public bool CheckDocumentFileExistRecursively(ScItemCollection itemCollection, string fileServePath)
        {

            bool isFileExists = false;
            // Depth-first search that returns true on the first item whose RelServerPath equals
            // fileServePath, ignoring case. A null collection yields false.
            if (itemCollection != null)
            {
                foreach (ScItem item in itemCollection)
                {
                    // Folders with children are searched rather than compared themselves. Files
                    // and empty folders fall to the path comparison below.
                    if (item.IsFolder && item.hasChildren)
                    {
                        // An item flagged as a folder with children must be an ScFolderItem, or
                        // this cast throws InvalidCastException.
                        ScFolderItem folderItem = (ScFolderItem)item;
                        isFileExists = CheckDocumentFileExistRecursively(folderItem.Children, fileServePath);
                        // A match found in a subfolder stops the loop; otherwise the search
                        // continues with the next sibling. Example: folder A holding "a/x.docx"
                        // plus a file "b.docx", searched for "A/X.DOCX", returns true from the
                        // recursion into A.
                        if (isFileExists)
                            break;
                    }
                    else
                    {
                        if (string.Compare(item.RelServerPath, fileServePath, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            isFileExists = true;
                            break;
                        }
                    }
                }
            }

            return isFileExists;
        }

        /// <summary>
        /// Checks whether smartdocuments which loaded in front end already exits in backend
        /// </summary>
        /// <param name="fileServePath"></param>
        /// <returns></returns>
        public JsonResult CheckDocumentFileExist(string fileServePath)
        {
            DebugLogger.LogStart("SmartDocsController", "CheckDocumentFileExist");
            bool isFileExists = false;
            // The tree is fetched only while SmartDocsFolderAndFileCollection is null; once it is
            // set, later calls reuse it.
            if (SmartDocsFolderAndFileCollection == null)
            {
                // With no job id key in Redis, GetSmartDocsFilesAndFolder is called instead. The
                // file then counts as found only if that call filled the collection checked below.
                if (!RedisHelper.KeyExist(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTDOCS_JOB_ID))
                {
                    GetSmartDocsFilesAndFolder();
                }
                else
                {
                    ScItemCollection tempItemCollection = null;
                    // Waits on the job id stored in Redis and reads the cached tree only if the
                    // job ends Succeeded. TypeNameHandling.All restores folder and file items as
                    // their concrete types, which the ScFolderItem cast in the recursive search
                    // relies on.
                    if (JobManager.WaitWhileSucceeded(RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTDOCS_JOB_ID)) == JobStates.Succeeded)
                    {
                        tempItemCollection = (JsonConvert.DeserializeObject<ScItemCollection>(RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTDOCS_JOB), new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All }));
                        // The job id key is removed after a successful read. A later call that
                        // still has no collection then goes through GetSmartDocsFilesAndFolder.
                        RedisHelper.RemoveFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTDOCS_JOB_ID);
                    }
                    // Only a non-null deserialized tree is stored in
                    // SmartDocsFolderAndFileCollection; otherwise the collection stays null and
                    // the result is false.
                    if (tempItemCollection == null)
                        tempItemCollection = new ScItemCollection();
                    else
                        SmartDocsFolderAndFileCollection = tempItemCollection;
                }
            }
            if (SmartDocsFolderAndFileCollection != null)
                isFileExists = CheckDocumentFileExistRecursively(SmartDocsFolderAndFileCollection, fileServePath);

            JsonResult croResult = Json(new { result = isFileExists }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogEnd("SmartDocsController", "CheckDocumentFileExist");
            return croResult;
        }

        /// <summary>
        /// Gets the 'IsEnable' and 'WorkItemField' config params from Admin Panel (UserSettings xml)
        /// </summary>
        /// <returns></returns>
        private bool GetConfigureParamFieldFromAdminPanel(out string defaultWorkItemField)
        {
            DebugLogger.LogStart("SmartDocsController", "GetConfigureParamFieldFromAdminPanel");
            bool isEnable = false;
            defaultWorkItemField = string.Empty;
            try
            {
                // Settings are fetched for the current project collection, identified by its name
                // and id.
                CollectionSettings collectionSettings = GetCollectionSettingsFromService(ProjectCollectionName, ProjectCollectionId);

                if (collectionSettings != null && collectionSettings.UserSettings != null && collectionSettings.UserSettings.GeneralSettings != null)
                {
                    // The as cast yields null when GeneralSettings is a different type, and the
                    // null check below handles that case.
                    GeneralSettings generalSettings = collectionSettings.UserSettings.GeneralSettings as GeneralSettings;

                    if (generalSettings != null && generalSettings.ConfigParamsDefaultField != null)
                    {
                        // Later entries with the same name overwrite earlier ones. An IsEnable
                        // value that is not a boolean leaves isEnable false, because TryParse sets
                        // its out value to false on failure.
                        foreach (ConfigField cfgFields in generalSettings.ConfigParamsDefaultField.ConfigField)
                        {
                            if (cfgFields.Name == "IsEnable")
                            {
                                if (bool.TryParse(cfgFields.Value, out isEnable))
                                {
                                    DebugLogger.LogInfo("configureParam parse successfully");
                                }
                            }
                            else if (cfgFields.Name == "WorkItemField")
                            {
                                defaultWorkItemField = cfgFields.Value;
                            }
                        }
                    }
                    else
                        DebugLogger.LogInfo("PermissionsSettings is null");

                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the caller gets whatever values were
                // set before the failure, false and an empty field by default.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsController", "GetConfigureParamFieldFromAdminPanel");
            return isEnable;
        }
        #endregion

        /// <summary>
        /// Restricts the types that type-named JSON from the client may create.
        /// </summary>
        private sealed class SmartDocsSerializationBinder : DefaultSerializationBinder
        {
            /// <summary>
            /// Json.NET calls this for each $type name. The base binder resolves the name from the
            /// assembly and type names, and the resolved type is then checked.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = base.BindToType(assemblyName, typeName);
                if (!IsAllowedType(type))
                {
                    throw new JsonSerializationException("Type is not allowed: " + typeName);
                }
                return type;
            }

            private static bool IsAllowedType(Type type)
            {
                // Arrays are judged by their element type; for example, SmartDocsSection[] is
                // allowed because SmartDocsSection is.
                if (type.IsArray)
                {
                    return IsAllowedType(type.GetElementType());
                }
                // A generic type needs an allowed definition, meaning any
                // System.Collections.Generic type, Nullable<T>, or one from the SmartDocsSection
                // assembly, and every type argument must be allowed too. Example:
                // List<SmartDocsSection> passes, while Dictionary<string, Uri> fails on Uri.
                if (type.IsGenericType)
                {
                    Type definition = type.GetGenericTypeDefinition();
                    bool isKnownGeneric = definition.Namespace == "System.Collections.Generic" || definition == typeof(Nullable<>) || definition.Assembly == typeof(SmartDocsSection).Assembly;
                    return isKnownGeneric && type.GetGenericArguments().All(IsAllowedType);
                }
                // A non-generic type passes if it is declared in the SmartDocsSection assembly, is
                // primitive or an enum, or is one of string, object, decimal, DateTime or Guid.
                // Types such as TimeSpan or DateTimeOffset are refused.
                return type.Assembly == typeof(SmartDocsSection).Assembly || type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(object) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
            }
        }
    }
}
