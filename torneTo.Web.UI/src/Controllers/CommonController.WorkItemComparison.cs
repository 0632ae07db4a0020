/*
 * An MVC POST action compares two revisions of work items and returns one JSON object for a
 * comparison panel. It first loads the first work item; when that yields nothing, it returns a
 * placeholder flagged as deleted. Otherwise it builds a session key, reuses any stored partial
 * comparison, and runs five background tasks at once: properties, links, attachments,
 * display-field settings and link settings. It merges their results into the stored object and
 * saves it to session unless the request compares against the current version. Finally it maps the
 * merged result into ComparedWorkItemInfo as HTML difference strings, adds test case steps and
 * parameters, links and attachments, and serializes that.
 */
using HtmlAgilityPack;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
#region references
using torneTo.Web.UI.Models;
using torneTo.Web.UI.RequirementToolKit.Models;
using torneTo.Web.UI.Utilities;
using log4net;
using Microsoft.AspNet.SignalR;
using Microsoft.ApplicationInsights;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using torneTo.Web.UI.RequirementToolKit.Controllers;
#endregion

namespace torneTo.Web.UI.Controllers
{
    /// <summary> CommonController class </summary>
    public partial class CommonController : BaseController
    {
        #region private methods

        /// <summary>
        /// CompareWorkItems
        /// </summary>
        /// <param name="workItemPanelItemsInfo"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<JsonResult> CompareWorkItems(WorkItemPanelItemsInfo workItemPanelItemsInfo)
        {
           
            DebugLogger.LogStart(nameof(CommonController), nameof(CompareWorkItems));
            int firstWorkItemId = workItemPanelItemsInfo.FirstWorkItemId;
            int firstWorkItemRevisionId = workItemPanelItemsInfo.FirstWorkItemRevisionId;
            int firstWorkItemUpdateId = workItemPanelItemsInfo.FirstWorkItemUpdateId;
            int secondWorkItemId = workItemPanelItemsInfo.SecondWorkItemId;
            int secondWorkItemRevisionId = workItemPanelItemsInfo.SecondWorkItemRevisionId;
            int secondWorkItemUpdateId = workItemPanelItemsInfo.SecondWorkItemUpdateId;
            // This default is replaced in both branches below, so the action answers with success
            // true whenever it returns normally.
            JsonResult result = Json(new { success = false });
            WorkItemInfoCollection tempResult = new WorkItemInfoCollection();
            // The helper controller gets this request's ControllerContext so that its lookup runs
            // with the same request and user context as this action.
            WorkItemManagementController wiController = new WorkItemManagementController() { ControllerContext = ControllerContext };
            // Only the first item id is looked up, and the returned JSON string is deserialized
            // into a collection. A null or empty collection is treated as the item no longer
            // existing.
            var oldItem = wiController.GetWorkItemByIds(new List<int>() { firstWorkItemId }, workItemPanelItemsInfo.ComponentName);
            tempResult = JsonConvert.DeserializeObject<WorkItemInfoCollection>(oldItem);
            if (tempResult == null || tempResult.Count == 0)
            {
                // The placeholder carries empty property, link and attachment collections, so the
                // client can render it the same way as a real comparison. RevisionNumber keeps the
                // first revision when the ids differ or both revisions match. For ids 5 and 5 with
                // revisions 3 and 4 it becomes 0.
                ComparedWorkItemInfo comparedWorkItemInfo = new ComparedWorkItemInfo()
                {
                    WorkItemId = firstWorkItemId,
                    RevisionNumber = firstWorkItemId != secondWorkItemId ? firstWorkItemRevisionId : firstWorkItemRevisionId == secondWorkItemRevisionId ? firstWorkItemRevisionId : 0,
                    WorkItemPropertiesCollection = new WorkItemPropertiesCollection(),
                    WorkItemsDirectLinkInfo = new WorkItemDirectLinksInfo { WorkItemId = firstWorkItemId, LinkInfos = new List<LinkInfo>() },
                    Attachments = new List<AttachmentInfo>(),
                    WorkItemDeleted = true
                };
                result = Json(new { success = true, workItemPanelComparedItem = comparedWorkItemInfo });
            }
            else
            {
                // The show-all flag and the chosen tab both become part of the session key. A
                // full-field comparison and a summary comparison are therefore cached separately.
                bool isShowAllField = workItemPanelItemsInfo.IsShowAllField;
                string sessionKey = string.Empty;
                string comparedTab;
                if (workItemPanelItemsInfo.IsCompareProperties)
                {
                    comparedTab = CONST_COMPARE_TAB;
                }
                else
                {
                    comparedTab = CONST_COMPARE_VIEW;
                }

                // A session key is built only when both item identifiers are present. Otherwise
                // the key stays empty, and that same empty key is used for both the lookup and the
                // store below.
                if (!string.IsNullOrEmpty(workItemPanelItemsInfo.Item1Id) && !string.IsNullOrEmpty(workItemPanelItemsInfo.Item2Id))
                {
                    // The parts are joined with commas, with an optional prefix. For
                    // CompareWithCurrentVersion true, Item1Id "a", item 10 revision 2, Item2Id
                    // "b", item 10 revision 3 and show-all false, the key is
                    // "CompareCurrent,a,10,2,b,10,3," followed by the tab constant and ",False".
                    sessionKey = (workItemPanelItemsInfo.CompareWithCurrentVersion ? "CompareCurrent," : string.Empty) + workItemPanelItemsInfo.Item1Id + "," + firstWorkItemId.ToString() + "," + firstWorkItemRevisionId.ToString() + "," + workItemPanelItemsInfo.Item2Id + "," + secondWorkItemId.ToString() + "," + secondWorkItemRevisionId.ToString() + "," + comparedTab + "," + isShowAllField.ToString();
                }

                // The session bucket is scoped by project URI plus team name, when one is set.
                // Identical comparison keys in different projects or teams therefore do not
                // collide. A null result means nothing was stored yet.
                WorkItemPartsComparisonResult workItemPartsComparison = GetWorkItemPanelDataFromSession(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), sessionKey);

                // The tasks are created cold and started together below, so the five lookups run
                // concurrently on the thread pool. The properties task receives the session object
                // itself and can fill it in place.
                Task<WorkItemPartsComparisonResult> propertiesPaneTask = new Task<WorkItemPartsComparisonResult>(() => WorkItemPanelPropertiesPane(workItemPanelItemsInfo, workItemPartsComparison));
                Task<WorkItemPartsComparisonResult> linksTask = new Task<WorkItemPartsComparisonResult>(() => WorkItemPanelLinksPane(workItemPanelItemsInfo));
                Task<WorkItemPartsComparisonResult> attachmentsTask = new Task<WorkItemPartsComparisonResult>(() => WorkItemPanelAttachmentsPane(workItemPanelItemsInfo, workItemPartsComparison));
                // The collection id and name are read into locals on the request thread, so the
                // background lambdas use values fixed at this point rather than reading controller
                // properties later.
                var projectCollecctionId = ProjectCollectionId;
                var projectCollecctionName = ProjectCollectionName;
                Task<List<ConfigField>> configuredFieldsTask = new Task<List<ConfigField>>(() => GetWorkItemDisplayFieldsForCompare(projectCollecctionId, projectCollecctionName));
                Task<List<string>> comparelinksConfigTask = new Task<List<string>>(() => GetCompareLinksConfigurations(projectCollecctionId, projectCollecctionName));
                propertiesPaneTask.Start();
                linksTask.Start();
                attachmentsTask.Start();
                configuredFieldsTask.Start();
                comparelinksConfigTask.Start();


                // All five tasks are already running, so awaiting them one after another still
                // lets them overlap. If one throws, its await rethrows here and the later tasks
                // are not awaited.
                WorkItemPartsComparisonResult propComparison = await propertiesPaneTask;
                WorkItemPartsComparisonResult linksComparison = await linksTask;
                WorkItemPartsComparisonResult attachmkentsComparison = await attachmentsTask;

                List<ConfigField> workItemDisplayFieldsForCompare = await configuredFieldsTask;
                List<string> compareLinksConfigurations = await comparelinksConfigTask;



                // When no session object exists, a fresh one is created. Each non-null task result
                // then overwrites only the parts that task is responsible for.
                if (workItemPartsComparison == null)
                {
                    workItemPartsComparison = new WorkItemPartsComparisonResult();
                }
                if (propComparison != null)
                {
                    workItemPartsComparison.WorkItemBasicsComparison = propComparison.WorkItemBasicsComparison;
                    workItemPartsComparison.FieldComparisonResultList = propComparison.FieldComparisonResultList;
                    workItemPartsComparison.WorkItemLayoutInfo = propComparison.WorkItemLayoutInfo;
                }
                if (linksComparison != null)
                {
                    workItemPartsComparison.LinkComparisonResultViewList = linksComparison.LinkComparisonResultViewList;
                }
                if (attachmkentsComparison != null)
                {
                    workItemPartsComparison.AttachmentComparisonResultList = attachmkentsComparison.AttachmentComparisonResultList;
                }

                // Comparisons against the current version are never written to session, so a later
                // request with the same key recomputes them. Every other comparison is stored
                // under the key built above.
                if (!workItemPanelItemsInfo.CompareWithCurrentVersion)
                {
                    SetWorkItemPanelDataInSession(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), sessionKey, workItemPartsComparison);

                }

                // The time zone offset, timestamp visibility and date pattern are read once here.
                // They are used to turn the second revision's change date into display text.
                float timeZoneOffset = GetTimeZoneOffsetByUtcSetting();
                bool isTimestampShowSetting = GetTimeStampShowSetting();
                string pattern = GetDateTimePattern();
                string secondRevisedDateTimeString = workItemPartsComparison.WorkItemBasicsComparison?.SecondWorkItemChangedDate;

                // The change date is parsed with the invariant culture. On success it is
                // reformatted for display. If parsing fails and basics exist, the raw string is
                // shown as is. When basics are missing, the string is null, parsing fails and
                // neither branch writes anything.
                if (DateTime.TryParse(secondRevisedDateTimeString, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime secondRevisedDateTime))
                {

                    workItemPartsComparison.WorkItemBasicsComparison.SecondWorkItemChangedDateForDisplay = CommonUtility.GetFormattedDateTimePattern(secondRevisedDateTime, pattern, timeZoneOffset, true, isTimestampShowSetting);
                }
                else if (workItemPartsComparison.WorkItemBasicsComparison != null)
                {
                    workItemPartsComparison.WorkItemBasicsComparison.SecondWorkItemChangedDateForDisplay = secondRevisedDateTimeString;
                }


                AttachmentComparisonResultCollection attachmentComparisonResultList = UpdateAttachmentDateFormat(workItemPartsComparison.AttachmentComparisonResultList);
                workItemPartsComparison.AttachmentComparisonResultList = attachmentComparisonResultList;
                // The response object describes the first item. Revised-by and revised-date come
                // from the second side of the basics comparison, and the null-conditional reads
                // leave them null when basics are absent.
                ComparedWorkItemInfo comparedWorkItemInfo = new ComparedWorkItemInfo()
                {
                    WorkItemId = firstWorkItemId,
                    RevisionNumber = firstWorkItemId != secondWorkItemId ? firstWorkItemRevisionId : firstWorkItemRevisionId == secondWorkItemRevisionId ? firstWorkItemRevisionId : 0,
                    WorkItemUpdateId = firstWorkItemUpdateId != secondWorkItemUpdateId ? firstWorkItemUpdateId : firstWorkItemUpdateId == secondWorkItemUpdateId ? firstWorkItemUpdateId : 0,
                    WorkItemPropertiesCollection = new WorkItemPropertiesCollection(),
                    RevisedBy = workItemPartsComparison.WorkItemBasicsComparison?.SecondWorkItemChangedBy,
                    RevisedDate = workItemPartsComparison.WorkItemBasicsComparison?.SecondWorkItemChangedDateForDisplay,
                    SecondRevisedDateTimeString = workItemPartsComparison.WorkItemBasicsComparison?.SecondWorkItemChangedDate,
                    WorkItemsDirectLinkInfo = new WorkItemDirectLinksInfo { WorkItemId = firstWorkItemId, LinkInfos = new List<LinkInfo>() },
                    Attachments = new List<AttachmentInfo>(),
                    WorkItemLayoutInfo = workItemPartsComparison.WorkItemLayoutInfo,
                    WorkItemDeleted = false
                };
                // Each basic field is rendered as an HTML difference string, except title and
                // state. Those two take the plain first and second values.
                if (workItemPartsComparison.WorkItemBasicsComparison != null)
                {
                    FieldComparisonResult titleFieldComparisonResult = workItemPartsComparison.WorkItemBasicsComparison.TitleFieldComparisonResult;
                    comparedWorkItemInfo.WorkItemTitle = titleFieldComparisonResult.FieldFirstValue as string;
                    comparedWorkItemInfo.AssignedTo = UIUtility.GetComparisonHtmlString(workItemPartsComparison.WorkItemBasicsComparison.AssignedToComparisonResult);
                    comparedWorkItemInfo.WorkItemType = UIUtility.GetComparisonHtmlString(workItemPartsComparison.WorkItemBasicsComparison.WorkItemTypeComparisonResult);
                    comparedWorkItemInfo.State = workItemPartsComparison.WorkItemBasicsComparison.StateFieldComparisonResult?.FieldFirstValue as string;
                    comparedWorkItemInfo.StateSecondValue = workItemPartsComparison.WorkItemBasicsComparison.StateFieldComparisonResult?.FieldSecondValue as string;
                    comparedWorkItemInfo.StateComparedString = UIUtility.GetComparisonHtmlString(workItemPartsComparison.WorkItemBasicsComparison.StateFieldComparisonResult);
                    // The item is flagged as deleted exactly when the basics comparison has no
                    // state result. This overrides the false set in the initializer.
                    comparedWorkItemInfo.WorkItemDeleted = workItemPartsComparison.WorkItemBasicsComparison.StateFieldComparisonResult == null;
                    comparedWorkItemInfo.Reason = UIUtility.GetComparisonHtmlString(workItemPartsComparison.WorkItemBasicsComparison.ReasonFieldComparisonResult);
                    comparedWorkItemInfo.AreaPath = UIUtility.GetComparisonHtmlString(workItemPartsComparison.WorkItemBasicsComparison.AreaPathFieldComparisonResult);
                    comparedWorkItemInfo.Iteration = UIUtility.GetComparisonHtmlString(workItemPartsComparison.WorkItemBasicsComparison.IterationFieldComparisonResult);

                    // Configured display fields are kept only if one of their Others entries is
                    // "Any" or equals the second side's work item type. For a "Bug", a field
                    // tagged "Task" is dropped and one tagged "Any" is kept. When basics are
                    // missing, this filter is skipped and the full list is returned.
                    if (workItemDisplayFieldsForCompare != null)
                    {
                        workItemDisplayFieldsForCompare = workItemDisplayFieldsForCompare
                              .Where(field =>
                                    field != null &&
                                    field.Others != null &&
                                    field.Others.Exists(other => other.Value == "Any" ||
                                    other.Value == (workItemPartsComparison?.WorkItemBasicsComparison?.WorkItemTypeComparisonResult?.FieldSecondValue as string))).ToList();
                    }
                }
                if (workItemPartsComparison.FieldComparisonResultList != null)
                {
                    // Null entries are skipped. Every other compared field becomes one property
                    // row, keyed by its display name and reference name.
                    foreach (FieldComparisonResult fcres in workItemPartsComparison.FieldComparisonResultList)
                    {
                        if (fcres != null)
                        {
                            string comparedValue = string.Empty;
                            // HTML fields take the first value as it is, because it is already
                            // markup. Other types get an HTML string marking the difference
                            // between the two values.
                            if (fcres.FieldType == "Html")
                            {
                                comparedValue = fcres.FieldFirstValue?.ToString() ?? string.Empty;
                            }
                            else
                            {
                                comparedValue = UIUtility.GetComparisonHtmlString(fcres);
                            }
                            comparedWorkItemInfo.WorkItemPropertiesCollection.Add(new WorkItemProperties { DataType = fcres.FieldType, PropertyName = fcres.FieldName, ReferenceName = fcres.FieldReferenceName, PropertyValue = comparedValue });
                        }
                    }
                }

                #region TestCase
                // The Steps and Parameter values results are moved onto a "Steps" page of the
                // layout. If the layout has no page with that title, neither value is added to the
                // properties.
                if (workItemPartsComparison.WorkItemBasicsComparison != null)
                {
                    if (workItemPartsComparison.WorkItemBasicsComparison.TestCaseStepsFieldComparisonResult != null || workItemPartsComparison.WorkItemBasicsComparison.TestCaseParameterFieldComparisonResult != null)
                    {
                        WorkItemPageInfo stepsPage = workItemPartsComparison.WorkItemLayoutInfo.Pages.Find(p => p.Title == "Steps");
                        if (stepsPage != null)
                        {
                            string value = string.Empty;
                            if (workItemPartsComparison.WorkItemBasicsComparison.TestCaseStepsFieldComparisonResult != null)
                            {
                                // A missing "Steps" group is created with one read-only,
                                // multi-line HTML property. The client then has a slot to render
                                // the value in.
                                WorkItemFieldsGroupInfo fieldsGroup = stepsPage.FieldGroups.Find(f => f.Title == "Steps");
                                if (fieldsGroup == null)
                                {
                                    fieldsGroup = new WorkItemFieldsGroupInfo();
                                    fieldsGroup.Title = "Steps";
                                    fieldsGroup.Properties = new WorkItemPropertiesCollection();
                                    fieldsGroup.Properties.Add(new WorkItemProperties
                                    {
                                        DataType = "Html",
                                        IsReadOnly = true,
                                        PropertyName = "Steps",
                                        ReferenceName = "Microsoft.VSTS.TCM.Steps",
                                        Numbering = Common.Numbering.MultiLine
                                    });
                                    stepsPage.FieldGroups.Add(fieldsGroup);
                                }
                                // Paragraph tags are stripped, ignoring case.
                                // "<P>a<BR/></P><P>b</P>" first becomes "<P>a</P><P>b</P>" and
                                // then "ab". The line break before a closing paragraph is dropped
                                // before the tags are removed.
                                value = workItemPartsComparison.WorkItemBasicsComparison.TestCaseStepsFieldComparisonResult.FieldFirstValue.ToString();
                                value = Regex.Replace(value, "<BR/></P>", "</P>", RegexOptions.IgnoreCase);
                                value = Regex.Replace(value, "<P>", "", RegexOptions.IgnoreCase);
                                value = Regex.Replace(value, "</P>", "", RegexOptions.IgnoreCase);
                                // If the field loop already produced a Steps property with this
                                // reference name, only its value is replaced. This keeps a single
                                // row per field.
                                WorkItemProperties prop = comparedWorkItemInfo.WorkItemPropertiesCollection.Find(p => p.PropertyName == "Steps" && p.ReferenceName == "Microsoft.VSTS.TCM.Steps");
                                if (prop == null)
                                {
                                    comparedWorkItemInfo.WorkItemPropertiesCollection.Add(new WorkItemProperties { DataType = "Html", PropertyName = "Steps", ReferenceName = "Microsoft.VSTS.TCM.Steps", PropertyValue = value });
                                }
                                else
                                {
                                    prop.PropertyValue = value;
                                }
                            }
                            if (workItemPartsComparison.WorkItemBasicsComparison.TestCaseParameterFieldComparisonResult != null)
                            {
                                // This mirrors the Steps handling for the "Parameter values" group
                                // and property.
                                WorkItemFieldsGroupInfo fieldsGroup = stepsPage.FieldGroups.Find(f => f.Title == "Parameter values");
                                if (fieldsGroup == null)
                                {
                                    fieldsGroup = new WorkItemFieldsGroupInfo();
                                    fieldsGroup.Title = "Parameter values";
                                    fieldsGroup.Properties = new WorkItemPropertiesCollection();
                                    fieldsGroup.Properties.Add(new WorkItemProperties
                                    {
                                        DataType = "Html",
                                        IsReadOnly = true,
                                        PropertyName = "Parameter values",
                                        ReferenceName = "Microsoft.VSTS.TCM.Parameters",
                                        Numbering = Common.Numbering.MultiLine
                                    });
                                    stepsPage.FieldGroups.Add(fieldsGroup);
                                }
                                value = workItemPartsComparison.WorkItemBasicsComparison.TestCaseParameterFieldComparisonResult.FieldFirstValue.ToString();
                                // These are ordinal, case-sensitive string replacements. Only the
                                // upper-case forms "<P>", "</P>" and "<BR/></P>" are removed here.
                                value = value.Replace("<BR/></P>", "</P>");
                                value = value.Replace("<P>", "");
                                value = value.Replace("</P>", "");
                                // As with Steps, an existing parameters property is updated in
                                // place rather than added a second time.
                                WorkItemProperties prop = comparedWorkItemInfo.WorkItemPropertiesCollection.Find(p => p.PropertyName == "Parameter values" && p.ReferenceName == "Microsoft.VSTS.TCM.Parameters");
                                if (prop == null)
                                {
                                    comparedWorkItemInfo.WorkItemPropertiesCollection.Add(new WorkItemProperties { DataType = "Html", PropertyName = "Parameter values", ReferenceName = "Microsoft.VSTS.TCM.Parameters", PropertyValue = value });
                                }
                                else
                                {
                                    prop.PropertyValue = value;
                                }
                            }

                        }
                    }
                }
                #endregion
                
                if (linksComparison != null && linksComparison.LinkComparisonResultViewList != null)
                {
                    // A comparison counts as current when both sides are the same item and
                    // revision. Only then are link comments passed through; otherwise they are
                    // blanked.
                    bool isCurrent = firstWorkItemId == secondWorkItemId && firstWorkItemRevisionId == secondWorkItemRevisionId;
                    foreach (LinkComparisonResultView link in linksComparison.LinkComparisonResultViewList)
                    {
                        if(link != null)
                        {
                            // Each non-null link result becomes a LinkInfo on the first item's
                            // direct links. Its comparison status string is carried over for the
                            // client to display.
                            int wiId = Convert.ToInt32(link.WorkItemId);
                            comparedWorkItemInfo.WorkItemsDirectLinkInfo.LinkInfos.Add
                            (
                                new LinkInfo
                                {
                                    LinkedWorkItemInfo = link.LinkedWorkItemInfo,
                                    LinkType = link.LinkTypeName,
                                    LinkComments = isCurrent ? link.LinkComments : "",
                                    RelatedWorkItemId = wiId,
                                    LinkComparisonStatusString = link.LinkComparisonStatusString
                                }
                            );

                        
                        }
                    }
                }
                // Attachment rows are copied after their dates were reformatted above. The
                // comparison status enum is sent as its name.
                if (workItemPartsComparison.AttachmentComparisonResultList != null)
                {
                    foreach (AttachmentComparisonResult att in workItemPartsComparison.AttachmentComparisonResultList)
                    {
                        comparedWorkItemInfo.Attachments.Add(new AttachmentInfo
                        {
                            FileName = att.AttachmentName,
                            Size = att.AttachmentSize,
                            Comments = att.AttachmentComments,
                            AttachedDateTime = att.AttachmentDate,
                            ComparisonStatusString = att.AttachmentComparisonStatus.ToString()
                        });

                    }
                }
                // The filtered display fields and the link settings list are returned next to the
                // compared item. The client receives them in the same JSON payload.
                result = Json(new { success = true, workItemPanelComparedItem = comparedWorkItemInfo, workItemDisplayFieldsForCompare, compareLinksConfigurations });
                // The complete serialized response is written to the debug log. Large comparisons
                // produce large log entries.
                DebugLogger.LogInfo("$---$---$ ComparedWorkitem Response : " + JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented));
            }
            DebugLogger.LogEnd(nameof(CommonController), nameof(CompareWorkItems));
            return result;
        }

        /// <summary>
        /// Collection settings are read from the Redis cache by collection id and fall back to the
        /// settings service when the cache has nothing. An empty list is returned when the id is
        /// null or any level of the settings is missing.
        /// </summary>
        private List<ConfigField> GetWorkItemDisplayFieldsForCompare(string projectCollectionId, string projectCollectionName)
        {
            DebugLogger.LogStart(nameof(CommonController), nameof(GetWorkItemDisplayFieldsForCompare));
            CollectionSettings collectionSettings;

            List<ConfigField> workItemDisplayFields = new List<ConfigField>();
            if (projectCollectionId != null)
            {
                string collectionSettingsString = RedisHelper.LoadFromCache(projectCollectionId);
                if (!string.IsNullOrEmpty(collectionSettingsString))
                {
                    // The cached JSON is deserialized with ModuleConverter, so module entries
                    // inside the settings are rebuilt through that converter.
                    collectionSettings = JsonConvert.DeserializeObject<CollectionSettings>(collectionSettingsString, new ModuleConverter());
                }
                else
                {
                    collectionSettings = GetCollectionSettingsFromService(projectCollectionName, projectCollectionId);
                }
                if (collectionSettings != null && collectionSettings.UserSettings != null && collectionSettings.UserSettings.GeneralSettings != null)
                {
                    // GeneralSettings is cast with as. A different runtime type yields null and
                    // leaves the list empty.
                    GeneralSettings generalSettings = collectionSettings.UserSettings.GeneralSettings as GeneralSettings;
                    if (generalSettings != null && generalSettings.WiFieldsForCompare != null)
                    {
                        Feature configFieldComparisonFields = generalSettings.WiFieldsForCompare;
                        if (configFieldComparisonFields.ConfigField != null)
                        {
                            workItemDisplayFields = configFieldComparisonFields.ConfigField;
                        }
                    }
                }
            }
            DebugLogger.LogEnd(nameof(CommonController), nameof(GetWorkItemDisplayFieldsForCompare));
            return workItemDisplayFields;
        }

        /// <summary>
        /// Settings are loaded the same way as for display fields: cache first, then service. The
        /// result is the comma-separated value of the config entry named
        /// "CompareLinksConfigurations".
        /// </summary>
        private List<string> GetCompareLinksConfigurations(string projectCollectionId, string projectCollectionName)
        {
            DebugLogger.LogStart(nameof(CommonController), nameof(GetCompareLinksConfigurations));
            CollectionSettings collectionSettings;

            List<string> attachmentToBeComparedFileTypeList = new List<string>();
            if (projectCollectionId != null)
            {
                string collectionSettingsString = RedisHelper.LoadFromCache(projectCollectionId);
                if (!string.IsNullOrEmpty(collectionSettingsString))
                {
                    collectionSettings = JsonConvert.DeserializeObject<CollectionSettings>(collectionSettingsString, new ModuleConverter());
                }
                else
                {
                    collectionSettings = GetCollectionSettingsFromService(projectCollectionName, projectCollectionId);
                }
                if (collectionSettings != null && collectionSettings.UserSettings != null && collectionSettings.UserSettings.GeneralSettings != null)
                {
                    GeneralSettings generalSettings = collectionSettings.UserSettings.GeneralSettings as GeneralSettings;
                    if (generalSettings != null && generalSettings.CompareLinksConfigurations != null)
                    {
                        // The entry is located by its Name. A null or empty value leaves the
                        // returned list empty.
                        if (generalSettings.CompareLinksConfigurations.ConfigField.Count > 0)
                        {
                            ConfigField attachmentsConfigField = generalSettings.CompareLinksConfigurations.ConfigField.Find(rel => rel.Name == "CompareLinksConfigurations");
                            if (!string.IsNullOrEmpty(attachmentsConfigField?.Value))
                            {
                                string validatedFileStr = attachmentsConfigField.Value.ToString();
                                // Entries are split on commas without trimming. "a, b,,c" yields
                                // "a", " b", "" and "c".
                                attachmentToBeComparedFileTypeList.AddRange(validatedFileStr.Split(','));
                            }
                        }
                    }
                }
            }
            DebugLogger.LogEnd(nameof(CommonController), nameof(GetCompareLinksConfigurations));
            return attachmentToBeComparedFileTypeList;
        }

        #endregion
        #region UI-Interface
        /// <summary>
        /// WorkItemPanelPropertiesPane
        /// </summary>
        /// <param name="workItemPanelItemsInfo">workItemPanelItemsInfo</param>
        /// <param name="workItemPartsComparison">workItemPartsComparison</param>
        /// <returns>
        ///  WorkItemPartsComparisonResult
        /// </returns>
        public WorkItemPartsComparisonResult WorkItemPanelPropertiesPane(WorkItemPanelItemsInfo workItemPanelItemsInfo, WorkItemPartsComparisonResult workItemPartsComparison = null)
        {
            // The basics part is computed only when it is not already present, and the fields part
            // only when it is missing. A session object that already holds both is returned
            // unchanged. Exceptions are logged and swallowed, and whatever object is held at that
            // point is returned, possibly null.
            DebugLogger.LogDebug("CommonController.WorkItemPanelPropertiesPane(): Start");

            try
            {
                if (workItemPartsComparison == null || workItemPartsComparison.WorkItemBasicsComparison == null)
                {
                    workItemPartsComparison = GetWorkItemPanelComparisonByPartsForBasicsAndUpdateSession(workItemPanelItemsInfo,workItemPartsComparison);
                }

                if (workItemPartsComparison == null || workItemPartsComparison.FieldComparisonResultList == null)
                {
                    GetWorkItemPanelComparisonByPartsForFieldsAndUpdateSession(workItemPanelItemsInfo,workItemPartsComparison);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("CommonController.WorkItemPanelPropertiesPane(): End");
            return workItemPartsComparison;
        }
        #endregion

        #region WorkItemPanel Load summarize/full comparision by Parts
        /// <summary>
        /// GetWorkItemPanelComparisonForBasicsPart
        /// </summary>
        /// <param name="workItemPanelItemsInfo">workItemPanelItemsInfo</param>
        /// <param name="workItemPartsComparison">workItemPartsComparison</param>
        /// <returns>
        ///  WorkItemPartsComparisonResult
        /// </returns>
        private WorkItemPartsComparisonResult GetWorkItemPanelComparisonByPartsForBasicsAndUpdateSession(WorkItemPanelItemsInfo workItemPanelItemsInfo, WorkItemPartsComparisonResult workItemPartsComparison)
        {
            // The basics comparison task is waited on synchronously through Result. This method is
            // reached from a background task, and any failure arrives wrapped in an
            // AggregateException that the caller's catch logs.
            var basicsTask = GetWorkItemPanelComparisonByParts(workItemPanelItemsInfo, CONST_BASICS_PART);
            var workItemBasicsComparisonResult = basicsTask.Result.WorkItemBasicsComparisonResultProp;
            // A new result object is created only when none was passed in. A passed-in object is
            // updated and returned as the same instance.
            if (workItemPartsComparison == null)
            {
                workItemPartsComparison = new WorkItemPartsComparisonResult();
            }
            // Image paths are extracted from both sides of the description, and each HTML string
            // is rewritten through the ref argument. The rewritten markup is stored back so the
            // client sees the replaced paths.
            if (workItemBasicsComparisonResult.DescriptionFieldComparisonResult != null)
            {
                List<string> localImagesPath = new List<string>();
                if (workItemBasicsComparisonResult.DescriptionFieldComparisonResult.FieldFirstValue != null)
                {
                    string firstValue = workItemBasicsComparisonResult.DescriptionFieldComparisonResult.FieldFirstValue.ToString();
                    localImagesPath.AddRange(ExtractAndReplaceImagePathFromHtmlString(ref firstValue, false));
                    workItemBasicsComparisonResult.DescriptionFieldComparisonResult.FieldFirstValue = firstValue;
                }
                if (workItemBasicsComparisonResult.DescriptionFieldComparisonResult.FieldSecondValue != null)
                {
                    string secondValue = workItemBasicsComparisonResult.DescriptionFieldComparisonResult.FieldSecondValue.ToString();
                    localImagesPath.AddRange(ExtractAndReplaceImagePathFromHtmlString(ref secondValue, false));
                    workItemBasicsComparisonResult.DescriptionFieldComparisonResult.FieldSecondValue = secondValue;
                }
                // The per-session dictionaries are read once. A new image cache is stored back at
                // once, while the task map is stored back after the loop.
                var cachedImagesTasks = CachedImagesTasks;
                var cachedImages = CachedImages;
                if (cachedImagesTasks == null)
                {
                    cachedImagesTasks = new Dictionary<string, string>();
                }
                if (cachedImages == null)
                {
                    cachedImages = new Dictionary<string, DownloadedFile>();
                    CachedImages = cachedImages;
                }
                // A download job is queued only for non-empty paths that are neither pending nor
                // cached. The first queued path is added to the task map, so duplicate paths in
                // the list are queued once. The token key is captured into a local before the job
                // is queued.
                foreach (var localImgPath in localImagesPath)
                {
                    if (!string.IsNullOrEmpty(localImgPath) && !cachedImagesTasks.ContainsKey(localImgPath) && !cachedImages.ContainsKey(localImgPath))
                    {
                        string tokenKey = TokenKey;
                        string jobId = JobManager.Add(() => DownloadFilesFromServerJob(localImgPath, tokenKey), null);
                        cachedImagesTasks.Add(localImgPath, jobId);
                    }
                }
                this.CachedImagesTasks = cachedImagesTasks;
            }
            // The description images are rewritten before the values are made HTML-compatible, and
            // the result is then attached as the basics part.
            MakeValuesHTMLCompatible(workItemBasicsComparisonResult);
            workItemPartsComparison.WorkItemBasicsComparison = workItemBasicsComparisonResult;
            return workItemPartsComparison;
        }
        #endregion
    }
}
