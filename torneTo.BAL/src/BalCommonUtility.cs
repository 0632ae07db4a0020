/*
 * Provides shared static helpers for work items fetched from a persistence server. The conversion
 * helpers walk element trees depth-first and build WorkItemInfo trees, copying layout, assignee,
 * revised date and saved property values. PublishUserStoryUseCase creates or updates one work
 * item: it sets the title and description, uploads and attaches an image, saves, rebuilds its
 * tagged links, and saves again. DeleteWorkItemAttachments and DeleteWorkItemRelatedLinks let a
 * repeated publish replace what an earlier one added. The license helpers guard one-time Aspose
 * and GemBox setup with double-checked locking on volatile flags.
 */
using Aspose.Words;
using Aspose.Words.Loading;
using Aspose.Words.Properties;
using Aspose.Words.Tables;
using GemBox.Document;
using HtmlAgilityPack;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel.Channels;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;
using System.Xml.XPath;
namespace torneTo.BAL
{
    /// <summary>
    /// Common utility to hold all reusable methods.
    /// </summary>
    public static partial class BalCommonUtility
    {
        #region Private Constants

        /// <summary>
        /// Link type given to the first id in UserStoryData.LinkIds when publishing.
        /// </summary>
        private const string CONST_PARENT_WI_LINK_TYPE = "Parent";

        /// <summary>
        /// Link type given to every later id in LinkIds, and the type that
        /// DeleteWorkItemRelatedLinks removes before links are rebuilt on an update.
        /// </summary>
        private const string CONST_RELATED_WI_LINK_TYPE = "Related";

        /// <summary>
        /// Extension used for the temporary image file and for attachment names.
        /// DeleteWorkItemAttachments builds the same name to find earlier copies, so the two must
        /// stay equal.
        /// </summary>
        private const string CONST_WI_ATTACHMENT_IMAGE_FILE_EXTENSION = "Png";

        /// <summary>
        /// Comment stored on each Related link added by PublishUserStoryUseCase.
        /// DeleteWorkItemRelatedLinks matches on it, so only links carrying exactly this text are
        /// removed on a later update.
        /// </summary>
        private const string CONST_WI_LINK_COMMENT = "[MR4TFS] Link added from analysis tab.";

        private const string CONST_REPORTING_WITH_ASPOSE = "ReportingWithAspose";

        private const string CONST_DMS_SERVICE_ADDRESS = "DMSServicAddress";

        private const string CONST_HTML_TABLE = "Table";

        private const string CONST_TEMP_SMART_REPORT_NAME = "tempSmartReport";

        private const string CONST_SMART_REPORT_APPROVER_DETAILS = "Approver Details";

        private const string CONST_SMART_DOCS_ROOT_WORKITEM_TITLE = "Work Item Title";

        /// <summary>
        /// Read-only field settings match this value against any work item type in
        /// CheckReadOnlyFieldsFromSetting.
        /// </summary>
        private const string CONST_WORKITEM_TYPE_ANY = "Any";

        /// <summary>
        /// The gembox API license key
        /// </summary>
        public const string CONST_GEMBOX_API_LICENSE_KEY = "YOUR-GEMBOX-LICENSE-KEY";

        /// <summary>
        /// WIQL link query with {0} filled by a comma-separated id list, for example "1, 2, 3". It
        /// returns only hierarchy links in either direction from those sources.
        /// </summary>
        private const string CONST_GET_DIRECT_LINKS_QUERY = "SELECT [System.Id] FROM WorkItemLinks WHERE " + "([Source].[System.Id] IN ({0})) AND ([System.Links.LinkType] = 'System.LinkTypes.Hierarchy-Forward' OR " + "[System.Links.LinkType] = 'System.LinkTypes.Hierarchy-Reverse') ORDER BY [System.Id] mode(MayContain)";

        /// <summary>
        /// Same as the hierarchy query above, but without the link-type filter, so links of every
        /// type from the listed sources are returned.
        /// </summary>
        private const string CONST_GET_ALL_TYPES_DIRECT_LINKS_QUERY = "SELECT [System.Id] FROM WorkItemLinks WHERE ([Source].[System.Id] IN ({0})) ORDER BY [System.Id] mode(MayContain)";

        private const string CONST_QUERYSTRING_WORKITEM = "SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] " + "FROM WorkItems where ";

        private const string CONST_QUERYSTRING_WORKITEM_LINKS = "SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItemLinks where ";

        /// <summary>
        /// Format string that wraps the {0} text in a red span, used to mark an added grid row.
        /// </summary>
        private const string CONST_SMD_GRID_ROW_ADD = "<span style=\"color: #B5082E !important;\"> {0}  </span>";

        /// <summary>
        /// Same red span as the added-row format, plus line-through, to mark a deleted grid row.
        /// </summary>
        private const string CONST_SMD_GRID_ROW_DELETE = "<span style=\"color: #B5082E !important;text-decoration:line-through;\"> {0}  </span>";

        private const string CONST_SMD_INSERT_TAG = "ins";

        private const string CONST_SMD_DEL_TAG = "del";

        /// <summary>
        /// Const param empty value display
        /// </summary>
        public const string CONST_CONFIG_PARAM_EMPTY_VALUE = "{{TBD}}";

        /// <summary>
        /// The  Const DIFFERENCE_REPORT_WORKITEM_COMPARISION_MODEL_REDIS_KEY
        /// </summary>
        public const string CONST_DIFFERENCE_REPORT_WORKITEM_COMPARISION_MODEL_REDIS_KEY = "Redis-DifferenceReport-WorkItemComparisionKey-";

        /// <summary>
        /// The  Const DIFFERENCE_REPORT_DELETED_WORKITEM_COMPARISION_MODEL_REDIS_KEY
        /// </summary>
        public const int CONST_DIFFERENCE_REPORT_DELETED_WORKITEM_COMPARISION_MODEL_REDIS_RESULT = 0;

        /// <summary>
        /// Read outside the lock by EnsureAsposeLicense. Being volatile, a true written by one
        /// thread is seen by others without taking the lock again.
        /// </summary>
        private static volatile bool _asposeLicenseInitialized;

        /// <summary>
        /// Plays the same role for GemBox that the Aspose flag plays for EnsureAsposeLicense.
        /// </summary>
        private static volatile bool _gemboxLicenseInitialized;
        #endregion

        #region Aspose License Methods
        /// <summary>
        /// Ensures Aspose license is set only once in a thread-safe manner.
        /// </summary>
        private static void EnsureAsposeLicense()
        {
            // Fast path: once set, the flag is never reset here, so later calls return without
            // locking.
            if (_asposeLicenseInitialized)
            {
                return;
            }

            lock (_asposeLicenseLock)
            {
                // Checked again under the lock because another thread may have finished setup
                // while this one waited.
                if (_asposeLicenseInitialized)
                    return;

                // The flag is set only on success. If SetAsposeLicense returns false, the next
                // call tries again.
                if (SetAsposeLicense())
                {
                    _asposeLicenseInitialized = true;
                }
            }
        }

        /// <summary>
        /// Ensures Gembox license is set only once in a thread-safe manner.
        /// </summary>
        private static void EnsureGemboxLicense()
        {
            if (_gemboxLicenseInitialized)
            {
                return;
            }

            lock (_gemboxLicenseLock)
            {
                if (_gemboxLicenseInitialized)
                    return;

                // A failure is only logged and the flag stays false, so the next call retries both
                // the license and the handler subscription.
                try
                {
                    // Set license for GemBox.Document once
                    GemBox.Document.ComponentInfo.SetLicense(BalCommonUtility.CONST_GEMBOX_API_LICENSE_KEY);

                    // Optional: Handle free limit reached to avoid exceptions
                    GemBox.Document.ComponentInfo.FreeLimitReached += (sender, e) => e.FreeLimitReachedAction = GemBox.Document.FreeLimitReachedAction.ContinueAsTrial;

                    // Set last, so a throw from either step above leaves the flag false.
                    _gemboxLicenseInitialized = true;
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError((ex));
                }
            }
        }
        #endregion

        /// <summary>
        /// Method to convert server elements to work item information collection.
        /// </summary>
        /// <param name="serverElements">The server elements.</param>
        /// <param name="workItemInfos">The work item infos collection.</param>
        /// <param name="assignedToUserInfos">User information collection.</param>
        /// <param name="inputWorkItemInfoCollection">The input work item info collection to fetch hierarchy specific properties</param>
        /// <param name="fetchLevel">The fetch level.</param>
        /// <param name="withPagesInfo"> Is pages info required or not </param>
        /// <param name="persistenceServer"> To fetch revision UpdateId </param>
        /// <param name="isChangeRevisionRevisedDateToUpdateIdRevisedDate">Is For ChangeRevision CompareScreen Case if true then change RevisedDate to the UpdateId RevisedDate   </param>
        [Obsolete("This method is deprecated. Use BulkTransferManager.WorkItemInfoFactory.ConvertServerElementsToWorkItemInfo instead.")]
        public static void ConvertToWorkItemInfo(IServerElementBase[] serverElements, WorkItemInfoCollection workItemInfos, List<TfsUserInfo> assignedToUserInfos = null, WorkItemInfoCollection inputWorkItemInfoCollection = null, ServerElementFetchLevel fetchLevel = ServerElementFetchLevel.Full, bool withPagesInfo = false, IPersistenceServer persistenceServer = null, bool isChangeRevisionRevisedDateToUpdateIdRevisedDate = false, bool updateRevisedDate = true)
        {
            // The outer handler covers the whole loop. An exception ends processing of the
            // remaining elements at this level, but infos already added to workItemInfos stay
            // there.
            try
            {
                for (int j = 0; j < serverElements.Length; j++)
                {
                    UpdateInfo updateInfo;

                    // Elements that are not IServerElement are skipped, and so are their children.
                    IServerElement serverElement = serverElements[j] as IServerElement;

                    if (serverElement == null)
                    {
                        continue;
                    }
                    TfsUserInfo assignedToTfsUserInfo = null;

                    var assignedTo = string.Empty;
                    var accountName = string.Empty;
                    var emailAddress = string.Empty;

                    // All three assignee values start empty. They are filled only when the
                    // AssignedTo text matches a known user's DisplayName, compared through
                    // ToLower, so "JANE" matches "Jane". With no match all three stay empty.
                    if (assignedToUserInfos != null && assignedToUserInfos.Count > 0)
                    {
                        try
                        {
                            // A missing property or null value throws here. It is logged by the
                            // inner handler, the assignee stays empty, and the element is still
                            // converted.
                            string assignedToFieldValue = serverElement.Properties["System.AssignedTo"].Value.ToString();

                            if (assignedToUserInfos != null && assignedToUserInfos.Count > 0)
                            {
                                assignedToTfsUserInfo = assignedToUserInfos.FirstOrDefault(u => u.DisplayName.ToLower() == assignedToFieldValue.ToLower());

                                if (assignedToTfsUserInfo != null)
                                {
                                    assignedTo = assignedToTfsUserInfo.DisplayName;
                                    accountName = assignedToTfsUserInfo.AccountName;
                                    emailAddress = assignedToTfsUserInfo.EmailAddress;
                                }
                            }
                            else
                            {
                                assignedTo = assignedToFieldValue;
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex);
                        }
                    }

                    updateInfo = null;
                    Task<UpdateInfo> updateTask = null;
                    // The update lookup runs only when both flags are true and the element has an
                    // UpdateId above zero. Otherwise the RevisedDate computed below is kept.
                    if (isChangeRevisionRevisedDateToUpdateIdRevisedDate && serverElement.UpdateId > 0)
                    {
                        if (updateRevisedDate)
                        {
                            // The lambda writes updateInfo from the worker thread. Starting the
                            // task before the layout is fetched lets the two lookups overlap. It
                            // is read only after Wait at the join below.
                            updateTask = new Task<UpdateInfo>(() => { updateInfo = persistenceServer.ServerElements.GetUpdate(serverElement.Id, serverElement.UpdateId); return updateInfo; });
                            updateTask.Start();
                        }
                    }

                    var workItemInfo = new WorkItemInfo
                    {
                        WorkItemId = serverElement.Id,
                        RevisionNumber = serverElement.Revision,
                        WorkItemTitle = serverElement.Title,
                        WorkItemType = serverElement.Type,
                        WorkItemUpdateId = serverElement.UpdateId,
                        RevisedDate = serverElement.Revision > 1 ? serverElement.ChangedDate.ToString(CultureInfo.InvariantCulture) : serverElement.CreatedDate.ToString(CultureInfo.InvariantCulture),
                        State = serverElement.State,
                        AreaPath = serverElement.AreaPath,
                        Iteration = serverElement.IterationPath,
                        AssignedTo = assignedTo,
                        AccountName = accountName,
                        AccountEmailAddress = emailAddress,
                        IsWorkItemUpdateIdExists = serverElement.UpdateId > 0
                    };

                    if (fetchLevel == ServerElementFetchLevel.Full)
                    {
                        // Layout is fetched only at Full level. At other levels WorkItemLayoutInfo
                        // keeps whatever WorkItemInfo starts with.
                        workItemInfo.WorkItemLayoutInfo = serverElement.GetWorkItemLayoutInfo(withPagesInfo);

                        // Patch to handle TFS exception for the server element with no child.
                        if (workItemInfo.WorkItemLayoutInfo.StateColors == null)
                        {
                            // When the layout has no state colors, one white entry named after the
                            // current state is supplied, so consumers always get at least one
                            // color.
                            var stateColor = new List<WorkItemStatesColorInfo> { new WorkItemStatesColorInfo { Color = "FFFFFF", Name = workItemInfo.State } };
                            workItemInfo.WorkItemLayoutInfo.StateColors = stateColor;
                        }
                    }

                    if (updateTask != null)
                    {
                        // Waits for the update lookup. An exception inside the task comes out of
                        // Wait wrapped in an AggregateException, and the outer handler logs its
                        // inner exception when there is one.
                        updateTask.Wait();
                        if (updateInfo != null)
                        {
                            // An update whose RevisedDate is in the year of DateTime.MaxValue
                            // leaves the date computed from the element in place. Any other update
                            // date replaces it.
                            if (updateInfo.RevisedDate.Year != DateTime.MaxValue.Year)
                                workItemInfo.RevisedDate = updateInfo.RevisedDate.ToString(CultureInfo.InvariantCulture);
                        }
                    }

                    if (inputWorkItemInfoCollection != null && inputWorkItemInfoCollection.Count > 0)
                    {
                        // Every saved entry with the same id is applied in turn, so with
                        // duplicates the last one wins. SetWorkItemPropertiesInWorkItemInfo is
                        // called with AllProps, so the saved entry's property objects are refilled
                        // from the server and then shared by the new info.
                        foreach (WorkItemInfo savedWorkItemViewInfo in inputWorkItemInfoCollection)
                        {
                            if (savedWorkItemViewInfo.WorkItemId == serverElement.Id)
                            {
                                SetWorkItemPropertiesInWorkItemInfo(serverElement, savedWorkItemViewInfo, workItemInfo, ServerElementFetchLevel.AllProps);
                            }
                        }
                    }

                    if (withPagesInfo)
                    {
                        // Each link overwrites Comment, so the info ends up with the comment of
                        // the last link in the collection.
                        var count = serverElement.WorkItemLinks != null ? serverElement.WorkItemLinks.Count : 0;

                        if (count > 0)
                        {
                            for (int i = 0; i < count; i++)
                            {
                                workItemInfo.Comment = serverElement.WorkItemLinks[i].Comment;
                            }
                        }
                    }

                    // The info is added to the parent's collection before its children are
                    // converted, so callers see a depth-first tree.
                    workItemInfos.Add(workItemInfo);

                    if (serverElement.Children != null && serverElement.Children.Length > 0)
                    {
                        if (workItemInfo.Children == null)
                        {
                            workItemInfo.Children = new WorkItemInfoCollection();
                        }

                        // Recurses with the same options into a child collection created on
                        // demand. A failure inside a child level is handled by that level's own
                        // handler and does not stop the parent loop.
                        ConvertToWorkItemInfo(serverElement.Children, workItemInfo.Children, assignedToUserInfos, inputWorkItemInfoCollection, fetchLevel, withPagesInfo, persistenceServer, isChangeRevisionRevisedDateToUpdateIdRevisedDate, updateRevisedDate);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
        }

        /// <summary>
        /// Method to convert WorkItemUpdateIdInfo into link info dictionary
        /// </summary>
        /// <param name="serverElementUpdateInfo">The update information of the server elements.</param>
        /// <returns>The link infos per work item id.</returns>
        public static Dictionary<int, List<LinkInfo>> ConvertWorkItemLinkUpdateIdInfoIntoLinkInfo(this List<WorkItemUpdateIdCollection> serverElementUpdateInfo)
        {
            // Each input entry produces one dictionary entry keyed by its WorkItemId, with an
            // empty list when it has no links. Ids must be unique: Dictionary.Add throws on a
            // repeated id, and nothing here catches it.
            Dictionary<int, List<LinkInfo>> linkCollectionPerWorkitem = new Dictionary<int, List<LinkInfo>>();
            List<LinkInfo> linkCollection = null;

            foreach (WorkItemUpdateIdCollection info in serverElementUpdateInfo)
            {
                // A new list is made per entry, so entries never share a list.
                linkCollection = new List<LinkInfo>();

                if (info != null && info.WorkItemUpdateIdLinkCollection != null && info.WorkItemUpdateIdLinkCollection.Count > 0)
                {
                    foreach (WorkItemUpdateIdLinkCollection updateIdLink in info.WorkItemUpdateIdLinkCollection)
                    {
                        LinkInfo linkInfo = new LinkInfo()
                        {
                            LinkType = updateIdLink.LinkType,
                            RelatedWorkItemId = updateIdLink.WorkItemId
                        };

                        linkCollection.Add(linkInfo);
                    }
                }

                linkCollectionPerWorkitem.Add(info.WorkItemId, linkCollection);
            }
            return linkCollectionPerWorkitem;
        }

        /// <summary>
        /// Set required properties in the work item info.
        /// </summary>
        /// <param name="serverElement">The server element.</param>
        /// <param name="oldWorkItemInfo">The old work item information.</param>
        /// <param name="newWorkItemInfo">The new work item information.</param>
        /// <param name="fetchLevel">The fetch level.</param>
        public static void SetWorkItemPropertiesInWorkItemInfo(IServerElement serverElement, WorkItemInfo oldWorkItemInfo, WorkItemInfo newWorkItemInfo, ServerElementFetchLevel fetchLevel = ServerElementFetchLevel.AllProps)
        {
            // Values are written into the requested property objects themselves, and those same
            // objects are collected here.
            WorkItemPropertiesCollection modifiedProperties = new WorkItemPropertiesCollection();
            WorkItemPropertiesCollection requestedProperties = new WorkItemPropertiesCollection();
            try
            {
                // fetchLevel is tested as flags. AllProps takes precedence: the old info's saved
                // property list is reused as is. LayoutInfo is considered only when the AllProps
                // bits are not all set.
                if ((fetchLevel & ServerElementFetchLevel.AllProps) == ServerElementFetchLevel.AllProps)
                {
                    requestedProperties = oldWorkItemInfo.WorkItemPropertiesCollection;
                }
                else if ((fetchLevel & ServerElementFetchLevel.LayoutInfo) == ServerElementFetchLevel.LayoutInfo)
                {
                    // Without layout pages, the property list is built from the type definition,
                    // keeping only fields visible on the UI. With pages, the properties of every
                    // layout page are used.
                    if (newWorkItemInfo.WorkItemLayoutInfo == null || newWorkItemInfo.WorkItemLayoutInfo.Pages == null)
                    {
                        IServerElementDefinition serverElementDefinition = serverElement.GetDefinition();

                        if (serverElementDefinition != null)
                        {
                            IServerElementPropertyDefinitionCollection propertyCollection = serverElementDefinition.FieldDefinitions;

                            if (propertyCollection != null)
                            {
                                for (int i = 0; i < propertyCollection.Count; i++)
                                {
                                    IServerElementPropertyDefinition propertyDefinition = propertyCollection[i];
                                    if ((propertyDefinition != null) && serverElement.CheckVisibleOnUI(propertyDefinition.ReferenceName, null))
                                    {
                                        requestedProperties.Add(new WorkItemProperties()
                                        {
                                            ReferenceName = propertyDefinition.ReferenceName,
                                            PropertyName = propertyDefinition.Name
                                        });
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        requestedProperties = GetPropertiesOfAllPagesFromLayout(newWorkItemInfo.WorkItemLayoutInfo);
                    }
                }

                // When no properties are requested, newWorkItemInfo keeps its existing collection.
                if (requestedProperties != null && requestedProperties.Count > 0)
                {
                    foreach (WorkItemProperties workItemProperties in requestedProperties)
                    {
                        IServerElementProperty serverElementProperty = serverElement.Properties[workItemProperties.ReferenceName];
                        if (serverElementProperty != null)
                        {
                            // A null value is treated as empty text. DateTime fields are
                            // normalized to invariant-culture text, for example "03/15/2024
                            // 10:30:00". Everything else uses ToString.
                            object value = serverElementProperty.Value ?? string.Empty;
                            if (string.IsNullOrEmpty(value.ToString()))
                            {
                                workItemProperties.PropertyValue = string.Empty;
                            }
                            else if (serverElementProperty.FieldType == "DateTime")
                            {
                                string dateTime = Convert.ToDateTime(value).ToString(CultureInfo.InvariantCulture);
                                workItemProperties.PropertyValue = dateTime;
                            }
                            else
                            {
                                workItemProperties.PropertyValue = value.ToString();
                            }
                        }
                        // A property that the element does not have is still added, keeping
                        // whatever PropertyValue it already held.
                        modifiedProperties.Add(workItemProperties);
                    }

                    newWorkItemInfo.WorkItemPropertiesCollection = modifiedProperties;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Gets the list of properties from all pages based on workitem layout
        /// </summary>
        /// <param name="workItemLayoutInfo">WorkItemLayoutInfo</param>
        /// <returns>list of work item properties</returns>
        public static WorkItemPropertiesCollection GetPropertiesOfAllPagesFromLayout(WorkItemLayoutInfo workItemLayoutInfo)
        {
            DebugLogger.LogStart("BalCommonUtility", "GetPropertiesOfAllPagesFromLayout");

            WorkItemPropertiesCollection propertyCollection = new WorkItemPropertiesCollection();

            // Flattens page, then field group, then property, in layout order. Null pages and
            // groups are skipped and duplicates are kept. Pages itself must not be null; the
            // caller in this file invokes this only when it is not.
            foreach (WorkItemPageInfo pageInfo in workItemLayoutInfo.Pages)
            {
                if (pageInfo != null && pageInfo.FieldGroups != null)
                {
                    foreach (WorkItemFieldsGroupInfo groupinfo in pageInfo.FieldGroups)
                    {
                        if (groupinfo != null && groupinfo.Properties != null)
                        {
                            foreach (WorkItemProperties property in groupinfo.Properties)
                            {
                                propertyCollection.Add(property);
                            }
                        }
                    }
                }
            }

            DebugLogger.LogEnd("BalCommonUtility", "GetPropertiesOfAllPagesFromLayout");
            return propertyCollection;
        }

        /// <summary>
        /// To Get AssignedToName From Workitems
        /// </summary>
        /// <param name="serverElements">The server elements.</param>
        /// <param name="displayNames">The display names.</param>
        public static void GetAssignedToNamesFromWorkitems(IServerElementBase[] serverElements, List<string> displayNames)
        {
            DebugLogger.LogStart("BalCommonUtility", "GetAssignedToNamesFromWorkitems");
            try
            {
                // Walks elements depth-first, recursing into children, and appends each distinct
                // non-empty AssignedTo value. Matching is an exact, case-sensitive comparison, so
                // "Jane" and "jane" are both kept.
                for (int j = 0; j < serverElements.Length; j++)
                {
                    IServerElement serverElement = serverElements[j] as IServerElement;

                    if (serverElement != null)
                    {
                        try
                        {
                            // A missing property or null value throws here. The inner handler logs
                            // it, and the element's children are still visited.
                            string assignedToFieldValue = serverElement.Properties["System.AssignedTo"].Value.ToString();
                            if (!string.IsNullOrEmpty(assignedToFieldValue) && displayNames != null && !displayNames.Exists(n => n == assignedToFieldValue))
                            {
                                displayNames.Add(assignedToFieldValue);
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex);
                        }

                        if (serverElement.Children != null && serverElement.Children.Length > 0)
                        {
                            GetAssignedToNamesFromWorkitems(serverElement.Children, displayNames);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                DebugLogger.LogEnd("BalCommonUtility", "GetAssignedToNamesFromWorkitems");
            }
        }

        /// <summary>
        /// Method to publish user story use case into DevOps.
        /// </summary>
        /// <param name="userStoryData">Structured text content to insert as user story use case.</param>
        /// <param name="persistenceServer">The server instance.</param>
        /// <returns>Operation result with work item info.</returns>
        public static OperationResult PublishUserStoryUseCase(UserStoryData userStoryData, IPersistenceServer persistenceServer)
        {
            DebugLogger.LogDebug("BalCommonUtility.PublishUserStoryUseCase:: Start");
            WorkItemInfo wiInfo = new WorkItemInfo();
            List<int> existingWorkItems = new List<int>();
            // The result starts as Failed. It is replaced only after the first save succeeds, or
            // by a Failed result carrying the exception. Null input, or a null title or type,
            // returns it unchanged.
            var operationResult = new OperationResult(OperationStatusTypes.Failed, wiInfo);

            if ((userStoryData != null) && (userStoryData.WorkItemTitle != null) && (userStoryData.WorkItemType != null))
            {
                var result = null as OperationResult;
                var serverElement = null as IServerElement;

                try
                {
                    // WorkItemId "0" means create a new item. Any other value must parse as an
                    // integer, or Convert.ToInt32 throws, and the handler returns Failed with the
                    // exception message.
                    bool isUpdateWorkItem = userStoryData.WorkItemId != "0";

                    if (isUpdateWorkItem)
                    {
                        int id = Convert.ToInt32(userStoryData.WorkItemId);

                        existingWorkItems.Add(id);

                        // On update, the existing item is loaded by id, and the first returned
                        // element becomes the target.
                        var existingServerElements = persistenceServer.ServerElements.Get(existingWorkItems.ToArray(), true, true, true);

                        if (existingServerElements.Length > 0)
                        {
                            result = new OperationResult(OperationStatusTypes.Success, id);
                            serverElement = existingServerElements[0] as IServerElement;
                        }
                    }
                    else
                    {
                        result = persistenceServer.ServerElements.Create(userStoryData.WorkItemType);
                        if (result.OperationStatus == OperationStatusTypes.Success)
                        {
                            serverElement = result.Tag as IServerElement;
                        }
                    }

                    if (result.OperationStatus == OperationStatusTypes.Success)
                    {
                        if (serverElement == null)
                        {
                            DebugLogger.LogDebug("Server element is Null");
                        }
                        else
                        {
                            persistenceServer.SetTeamFieldValue(serverElement);
                            serverElement.PartialOpen();
                            serverElement.Title = userStoryData.WorkItemTitle;
                            string description = string.Empty;
                            string resultantDescription = string.Empty;
                            // The presence of the CreoAuthAccessToken credential chooses between
                            // two paths: writing Description directly, or writing the
                            // System.Description property. It is also passed to the snapshot
                            // description builder.
                            bool _isCreoLicense = persistenceServer.ServerSettings.ServerCredential.Items.ContainsKey("CreoAuthAccessToken");

                            if (userStoryData.WiDescription != null)
                            {
                                // The incoming description is HTML-decoded, so "&lt;b&gt;" becomes
                                // "<b>" before it is stored.
                                description = HttpUtility.HtmlDecode(userStoryData.WiDescription);
                            }


                            if (userStoryData.ImageData != null)
                            {
                                // Without an AttachmentName, the current tick count becomes the
                                // file name. With one, invalid file-name characters are stripped,
                                // so "a/b:c" becomes "abc" on Windows.
                                string uniqueFileName = DateTime.Now.Ticks.ToString();
                                string dmsProjectPath = string.Empty;
                                string dmsRootPath = string.Empty;
                                if (userStoryData.AttachmentName != null)
                                {
                                    uniqueFileName = userStoryData.AttachmentName;
                                    foreach (var c in System.IO.Path.GetInvalidFileNameChars())
                                    {
                                        uniqueFileName = uniqueFileName.Replace(c.ToString(), "");
                                    }
                                }

                                string base64Code = string.Empty;
                                // Only the text after the first comma of a data URI is decoded.
                                // For "data:image/png;base64,iVBOR...", type is "png;base64" and
                                // data is "iVBOR...".
                                var imgTag = Regex.Match(userStoryData.ImageData, "data:image/(?<type>.+?),(?<data>.+)");
                                if (imgTag.Success)
                                {
                                    base64Code = imgTag.Groups["data"].Value;
                                }

                                var imgBytes = System.Convert.FromBase64String(base64Code);

                                Uri uploadedUri = null;
                                using (System.IO.Stream ms = new System.IO.MemoryStream(imgBytes))
                                {
                                    // The same bytes are uploaded to the server under the ".PNG"
                                    // name. On success the returned address is kept as uploadedUri
                                    // for the snapshot description. On failure it stays null.
                                    var operationResult2 = persistenceServer.UploadFileToTfsServer(ms, uniqueFileName + ".PNG");
                                    if (operationResult2.OperationStatus == OperationStatusTypes.Success)
                                    {
                                        uploadedUri = new Uri(operationResult2.Tag as string);
                                    }
                                }

                                using (MemoryStream ms = new MemoryStream(imgBytes))
                                {
                                    Image image = Image.FromStream(ms);
                                    string fileName = string.Format(CultureInfo.CurrentCulture, "{0}\\{1}.{2}", Path.GetTempPath(), uniqueFileName, CONST_WI_ATTACHMENT_IMAGE_FILE_EXTENSION);

                                    // On update, earlier attachments with this name are removed
                                    // before the new file is attached. Publishing the same
                                    // AttachmentName again therefore replaces the image instead of
                                    // adding a copy.
                                    if (isUpdateWorkItem)
                                    {
                                        DeleteWorkItemAttachments(serverElement, uniqueFileName);
                                    }

                                    // The image is saved to the temporary folder first, because
                                    // the attachment is added from a file path.
                                    image.Save(fileName, ImageFormat.Png);

                                    serverElement.Attachments.Add(fileName);

                                    if (userStoryData.IsAddSnapshot)
                                    {
                                        // The snapshot description is built only when
                                        // IsAddSnapshot is set. Otherwise resultantDescription
                                        // stays empty and the plain decoded description is used
                                        // below.
                                        resultantDescription = CommonUtility.GenerateWiDescriptionWithSnapshotAndDesc(uniqueFileName, ms, description, dmsProjectPath, dmsRootPath, false, _isCreoLicense, uploadedUri);
                                    }

                                }
                            }

                            // On either path, a built snapshot description takes priority over the
                            // plain one. When both are empty, the existing description is left
                            // untouched.
                            if (_isCreoLicense)
                            {
                                if (!string.IsNullOrEmpty(resultantDescription))
                                {
                                    serverElement.Description = resultantDescription;
                                }
                                else if (!string.IsNullOrEmpty(description))
                                {
                                    serverElement.Description = description;
                                }
                            }
                            else
                            {
                                var property = serverElement.Properties["System.Description"];
                                if (property != null)
                                {
                                    if (!string.IsNullOrEmpty(resultantDescription))
                                    {
                                        property.Value = resultantDescription;
                                    }
                                    else if (!string.IsNullOrEmpty(description))
                                    {
                                        property.Value = description;
                                    }
                                }
                            }

                            // The first save stores title, description and attachment. Link
                            // changes happen only after it succeeds; if it fails, the initial
                            // Failed result is returned.
                            var saveResult = serverElement.Save(true);
                            if (saveResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                if (isUpdateWorkItem)
                                {
                                    // On update, only Related links carrying the publish comment
                                    // are removed. Links added by hand, or Parent links, stay.
                                    DeleteWorkItemRelatedLinks(serverElement, CONST_RELATED_WI_LINK_TYPE, CONST_WI_LINK_COMMENT);
                                }

                                if (userStoryData.LinkIds != null && userStoryData.LinkIds.Count > 0)
                                {
                                    // The first id becomes the Parent link and each later id a
                                    // Related link with the publish comment. For LinkIds [10, 20,
                                    // 30], 10 is the parent, and 20 and 30 are related.
                                    int parentId = userStoryData.LinkIds.First();

                                    serverElement.Links.AddLinkedWorkItem(parentId, CONST_PARENT_WI_LINK_TYPE, string.Empty);

                                    foreach (var id in userStoryData.LinkIds.Skip(1))
                                    {
                                        serverElement.Links.AddLinkedWorkItem(id, CONST_RELATED_WI_LINK_TYPE, CONST_WI_LINK_COMMENT);
                                    }
                                }

                                // A second save is needed to store the link changes made after the
                                // first save. The returned status reflects this second save.
                                saveResult = serverElement.Save(true);

                                wiInfo.WorkItemId = serverElement.Id;
                                wiInfo.RevisionNumber = serverElement.Revision;
                                wiInfo.WorkItemTitle = serverElement.Title;
                                wiInfo.WorkItemType = serverElement.Type;
                                // The same rule as ConvertToWorkItemInfo picks the changed or
                                // created date, but this text is formatted with the current
                                // culture.
                                wiInfo.RevisedDate = serverElement.Revision > 1 ? serverElement.ChangedDate.ToString(CultureInfo.CurrentCulture) : serverElement.CreatedDate.ToString(CultureInfo.CurrentCulture);
                                wiInfo.State = serverElement.State;
                                wiInfo.AreaPath = serverElement.AreaPath;
                                wiInfo.Iteration = serverElement.IterationPath;

                                // Success here requires both saves to succeed. The info's fields
                                // are filled even when the second save fails.
                                operationResult = new OperationResult(saveResult.OperationStatus == OperationStatusTypes.Success ? OperationStatusTypes.Success : OperationStatusTypes.Failed, wiInfo);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, wiInfo, ex);
                    operationResult.Message = ex.Message;
                }
            }

            DebugLogger.LogDebug("BalCommonUtility.PublishUserStoryUseCase:: End");
            return operationResult;
        }

        /// <summary>
        /// Method to delete all the attachments of work item with the given file name.
        /// </summary>
        /// <param name="workItem">The work item.</param>
        /// <param name="fileName">Name of the file.</param>
        public static void DeleteWorkItemAttachments(IServerElement workItem, string fileName)
        {
            DebugLogger.LogDebug("BalCommonUtility.DeleteWorkItemAttachments:: Start");
            IServerElementAttachmentCollection attachments = workItem.Attachments;

            List<IServerElementAttachment> attachmentsToDelete = new List<IServerElementAttachment>();

            try
            {
                // The comparison below is exact and case-sensitive against name plus ".Png".
                // Passing "report" therefore matches "report.Png" but not "report.PNG".
                fileName = String.Format("{0}.{1}", fileName, CONST_WI_ATTACHMENT_IMAGE_FILE_EXTENSION);

                for (int i = 0; i < attachments.Count; i++)
                {
                    IServerElementAttachment attachment = attachments[i];

                    if ((attachment != null) && (attachment.Name == fileName))
                    {
                        // Matches are collected first and removed afterwards, so the indexed loop
                        // never runs over a collection that is shrinking.
                        attachmentsToDelete.Add(attachment);
                    }
                }

                foreach (IServerElementAttachment attachment in attachmentsToDelete)
                {
                    attachments.Remove(attachment);
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug("BalCommonUtility.DeleteWorkItemAttachments:: End");
            }
            // End is logged after the handler, so it also appears when the handler runs.
            DebugLogger.LogDebug("BalCommonUtility.DeleteWorkItemAttachments:: End");
        }

        /// <summary>
        /// Method to delete all the related links of the given workitem which are Link by MR4TFS.
        /// </summary>
        /// <param name="workItem">The work item.</param>
        /// <param name="workItemRelatedLinkType">Type of the work item related link.</param>
        /// <param name="workItemRelatedLinkComment">The work item related link comment.</param>
        public static void DeleteWorkItemRelatedLinks(IServerElement workItem, string workItemRelatedLinkType, string workItemRelatedLinkComment)
        {
            DebugLogger.LogDebug("BalCommonUtility.DeleteWorkItemRelatedLinks:: Start");
            List<int> workItemsToBeDeleted = new List<int>();
            ILinksCollection linksCollection = workItem.Links;

            // Only related-link entries whose name equals the link type and whose comment equals
            // the given comment are collected. Both comparisons are exact and case-sensitive.
            if (linksCollection.Count > 0)
            {
                for (int i = 0; i < linksCollection.Count; i++)
                {
                    IServerElementRelatedLink link = linksCollection[i] as IServerElementRelatedLink;
                    if (link != null && link.Name == workItemRelatedLinkType && link.Comment == workItemRelatedLinkComment)
                    {
                        workItemsToBeDeleted.Add(link.RelatedWorkItemId);
                    }
                }
            }

            // DeleteLinks is called even with an empty id list when nothing matched.
            workItem.DeleteLinks(workItemsToBeDeleted, workItemRelatedLinkType);
            DebugLogger.LogDebug("BalCommonUtility.DeleteWorkItemRelatedLinks:: End");
        }

        /// <summary>
        /// Method to get field related work item properties.
        /// </summary>
        /// <param name="defaultField">Default Field</param>
        /// <param name="newWorkItem">New Work Item</param>
        /// <param name="readOnlyFields">Read Only Field values</param>
        /// <returns>IsFieldExist</returns>
        public static bool CheckReadOnlyFieldsFromSetting(IServerElementProperty defaultField, IServerElement newWorkItem, Feature readOnlyFields)
        {
            DebugLogger.LogStart("BalCommonUtility", "CheckReadOnlyFieldsFromSetting");
            bool IsFieldExists = false;

            // True when some configured field has the same name as defaultField (culture-sensitive
            // and case-sensitive), and one of its Others values equals the new item's type or
            // "Any". For example, a field with Others ["Bug"] matches only Bug items, while
            // ["Any"] matches every type.
            if (readOnlyFields != null && readOnlyFields.ConfigField != null && readOnlyFields.ConfigField.Count > 0)
            {
                // Every configured field is checked, with no early exit. Once set to true, the
                // result is never cleared, so any single match is enough.
                readOnlyFields.ConfigField.ForEach(field =>
                {
                    if (string.Compare(field.Name, defaultField.Name, StringComparison.CurrentCulture) == 0 && field.Others != null && field.Others.Count > 0)
                    {
                        if (field.Others.Find(o => string.Compare(o.Value, newWorkItem.Type, StringComparison.CurrentCulture) == 0) != null
                            || field.Others.Find(o => string.Compare(o.Value, CONST_WORKITEM_TYPE_ANY, StringComparison.CurrentCulture) == 0) != null)
                        {
                            IsFieldExists = true;
                        }
                    }
                });
            }
            DebugLogger.LogInfo("IsFieldExists: " + IsFieldExists.ToString());
            DebugLogger.LogEnd("BalCommonUtility", "CheckReadOnlyFieldsFromSetting");
            return IsFieldExists;
        }

    }
}
