/*
 * Manages baselines, which are labelled snapshots of a set of work items at given revisions,
 * stored as files in source control. New baselines are written as zipped XML through the shared
 * ResourceRepository, and stored files are read back by unzipping, or by reading plain text if
 * unzipping fails. After a baseline is stored it can optionally start a background task that puts
 * a hyperlink to it on each captured work item. Other members convert query folders and baseline
 * meta-info into view collections, and read baseline options from the settings tree, either at
 * collection level or at root level depending on the configuration state. Every method reads the
 * persistence server given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web;
using System.Xml;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using System.Threading.Tasks;
using System.Dynamic;

namespace torneTo.BAL
{
    public partial class BaselineRepository : IBaselineRepository, IDisposable, IIndexableMongoMeta
    {
        /// <summary>
        /// Source of server settings (such as "collectionId"), the flat-query check and the
        /// hyperlink writer; set once in the constructor.
        /// </summary>
        private IPersistenceServer mPersistenceServer;
        /// <summary>
        /// Obtained with an "as" cast, so it is null when the server's baseline persistence does
        /// not implement IBaselineSourceControl.
        /// </summary>
        private IBaselineSourceControl mBaselineSourceControl;
        /// <summary>
        /// Scoped to the Baselining file type; it writes new baseline files and turns server paths
        /// into relative paths.
        /// </summary>
        private ResourceRepository mResourceRepository;
        /// <summary>
        /// Only the three-argument constructor sets this; the one-argument constructor leaves it
        /// null.
        /// </summary>
        private string userInterfaceReportGenerationId;
        /// <summary>
        /// Only the three-argument constructor sets this; otherwise it stays at 0.
        /// </summary>
        private int redisPageSize;
        private const string CHILD_LINK_NAME = "Child";
        private const string PARENT_LINK_NAME = "Parent";
        private const string CONST_BASELINE_REL_INFO_LOGGING = "BaselineRelInfoLogging:";
        private const string CONST_WORKITEM_TYPE_ANY = "Any";
        private const string CONST_BASELINE_SMART_REPORT_TEMPLATE_FOLDER = @"SmartReport Templates\Baselining";
        private const string CONST_REVIEWMANAGEMENT_SMART_REPORT_TEMPLATE_FOLDER = @"SmartReport Templates\ReviewManagement";
        private const string CONST_SMART_REPORT_CONFIGURATION_XML_FOLDER = @"Configuration\Xml";
        private const string CONST_SMART_REPORT_CONFIGURATION_CSS_FOLDER = @"Configuration\Css";
        private const string CONST_SMART_REPORT_CONFIGURATION_XSD_FOLDER = @"Configuration\Xsd";
        private const string CONST_SMART_WORD_TEMPLATE_FOLDER = "SmartReport Templates";
        private const string CONST_SMART_WORD_CSS_CENTRAL_FOLDER = "Css";
        private const string CONST_WORK_ITEM_TREE_QUERY_WITH_IDS = "SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.Tags] FROM WorkItemLinks WHERE ([Source].[System.TeamProject] = @project  AND  [Source].[System.WorkItemType] <> ''  AND  [Source].[System.Id] IN (@Ids)) And ([System.Links.LinkType] = 'System.LinkTypes.Hierarchy-Forward') And ([Target].[System.WorkItemType] <> ''  AND  [Target].[System.Id] IN (@Ids)) mode(Recursive)";
        private const int CONST_COPY_WORKITEM_DISPOSAL_THRESHOLD = 25;
        private const string CONST_BASELINE_COMPONENT_NAME = "torneToWebBaseline";
        public BaselineRepository(IPersistenceServer persistenceServer)
        {
            // Both constructors wire the same three collaborators in the same order, because the
            // resource repository is built from the same persistence server.
            this.mPersistenceServer = persistenceServer;
            this.mBaselineSourceControl = this.mPersistenceServer.BaselinePersistance as IBaselineSourceControl;
            this.mResourceRepository = new ResourceRepository(persistenceServer, FileType.Baselining.ToString(), null, null);
        }

        public BaselineRepository(IPersistenceServer persistenceServer, string userInterfaceReportGenerationId, int redisPageCount)
        {
            this.mPersistenceServer = persistenceServer;
            this.mBaselineSourceControl = this.mPersistenceServer.BaselinePersistance as IBaselineSourceControl;
            this.mResourceRepository = new ResourceRepository(persistenceServer, FileType.Baselining.ToString(), null, null);
            this.userInterfaceReportGenerationId = userInterfaceReportGenerationId;
            redisPageSize = redisPageCount;
        }
        /// <summary>
        /// Returns true as soon as one entry has a non-empty WorkItemsDirectLinkInfo.LinkInfos
        /// list. It returns false for a null or empty collection, when entries are null or have no
        /// links, and when an exception is thrown, which is logged and swallowed.
        /// </summary>
        public bool IsDirectLinksExistsInBaselineMetaInfos(WorkItemInfoCollection collection)
        {
            DebugLogger.LogStart("BaselineService", "IsDirectLinksExistsInBaselineMetaInfos");
            bool IsDirectLinksExistsInBaselineMetaInfos = false;
            try
            {
                WorkItemInfo workItemInfo = null;

                if (collection != null && collection.Count > 0)
                {
                    for (int baselineMetaInfoIndex = 0; baselineMetaInfoIndex < collection.Count; baselineMetaInfoIndex++)
                    {
                        workItemInfo = collection[baselineMetaInfoIndex];

                        if (workItemInfo != null
                            && (workItemInfo.WorkItemsDirectLinkInfo != null && workItemInfo.WorkItemsDirectLinkInfo.LinkInfos != null
                            && workItemInfo.WorkItemsDirectLinkInfo.LinkInfos.Count > 0))
                        {
                            IsDirectLinksExistsInBaselineMetaInfos = true;
                            // Stops at the first match, since one entry with direct links is
                            // enough to answer.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("BaselineService", "IsDirectLinksExistsInBaselineMetaInfos");
            return IsDirectLinksExistsInBaselineMetaInfos;
        }
        /// <summary>
        /// Builds a Baseline, stores it as a zipped XML file named by the label under
        /// parentFolderPath, and returns Success with that Baseline as the Tag. It returns null,
        /// not a failed result, when the label, the folder or the work item collection is missing.
        /// Any exception becomes a Failed result that carries it. When addHyperLink is set and a
        /// template is given, linking the work items runs in a task that is started but not
        /// awaited. The returned result therefore does not reflect whether the links were written.
        /// </summary>
        private async Task<OperationResult> CreateBaseLine(string baseLineLabel, string parentFolderPath, string serverUrl,
            string collectionName, string projectUri, string rootFolder, string teamName,
            string teamGuid, string projectName, WorkItemInfoCollection workItemInfos, WorkItemRevisionRelationCollection selectSourceWids,
            BaselineProperties properties, double tzOffset, bool bindWithReview, int reviewId,
            string reviewItemUrl, string reviewTitle, Baseline sourceBaseline, bool addHyperLink = false, string hyperLinkForBaselineWorkItems = null,
            bool isCopiedBaseline = false, bool isGetLatestLinks = false, bool isDirectLinksExistsPropertyValueInMongoDB = false, bool isLinksStoreInMongo = true)
        {
            DebugLogger.LogDebug("BaselineRepository.CreateBaseLine::Start");

            if (string.IsNullOrEmpty(baseLineLabel) || workItemInfos == null || string.IsNullOrEmpty(parentFolderPath))
            {
                return null;
            }

            var operationResult = new OperationResult(OperationStatusTypes.Failed);
            Baseline tfsBaseLine = null;


            try
            {
                // Copies the identity of the source baseline (used for copied baselines) into a
                // BaselineInfo that the new baseline records. If the source has no RelServerPath
                // of its own, the path is taken from its SourceControlFileItem.
                BaselineInfo sourceBaselineInfo = sourceBaseline == null ? null : new BaselineInfo()
                {
                    BaselineLabel = sourceBaseline.BaselineLabel,
                    CreatedBy = sourceBaseline.Properties.CreatedBy,
                    CreatedDate = sourceBaseline.Properties.CreatedDate,
                    RelServerPath = sourceBaseline.RelServerPath != null ? sourceBaseline.RelServerPath : sourceBaseline.SourceControlFileItem.RelServerPath,
                    ServerUrl = sourceBaseline.ServerUrl,
                    ProjectUri = sourceBaseline.ProjectUri,
                    ProjectName = sourceBaseline.ProjectName,
                    TeamGuid = sourceBaseline.TeamGuid,
                    TeamName = sourceBaseline.TeamName,
                    RootFolder = sourceBaseline.RootFolder,
                    CollectionName = sourceBaseline.CollectionName
                };
                tfsBaseLine = new Baseline(baseLineLabel, parentFolderPath, serverUrl, collectionName,
                    projectUri, rootFolder, teamName, teamGuid, projectName, workItemInfos, selectSourceWids, properties, bindWithReview, reviewId, reviewItemUrl, reviewTitle, sourceBaselineInfo, isCopiedBaseline, isDirectLinksExistsPropertyValueInMongoDB, isLinksStoreInMongo);


                // The XML is produced and zipped before any time-zone shift, so the stored file
                // holds the unshifted dates; ConvertToBaselineFromFile reads it back in the same
                // zipped form.
                byte[] baselineXmlByteArray = CommonUtility.Zip(tfsBaseLine.GenerateXml());
                ScFileItem scFileItem = null;

                using (MemoryStream memoryStream = new MemoryStream(baselineXmlByteArray))
                {
                    // Returns null when the file could not be added; that case takes the else
                    // branch below and leaves the result Failed.
                    scFileItem = mResourceRepository.AddFile(baseLineLabel, parentFolderPath, FileType.Baselining.ToString(), memoryStream, "");
                }

                if (scFileItem != null)
                {
                    ISourceControlFile iSourceControlFile = operationResult.Tag as ISourceControlFile;
                    tfsBaseLine.SourceControlFile = iSourceControlFile;
                    tfsBaseLine.SourceControlFileItem = scFileItem;
                    Dictionary<string, object> activityInfo = new Dictionary<string, object>();
                    activityInfo.Add("BaselineLabel", tfsBaseLine.BaselineLabel);
                    activityInfo.Add("BaselineWorkItemCount", tfsBaseLine.WorkItemInfos == null ? 0 : tfsBaseLine.WorkItemInfos.Count);
                    activityInfo.Add("BaselineCreatedBy", tfsBaseLine.Properties.CreatedBy);
                    activityInfo.Add("BaselineCreateDate", tfsBaseLine.Properties.CreatedDate);

                    // NaN means "no offset". Otherwise the in-memory baseline is shifted by
                    // tzOffset hours for the caller only, after it has already been saved.
                    if (!double.IsNaN(tzOffset))
                    {
                        tfsBaseLine.AddHours(tzOffset);
                    }

                    // Success is set before the hyperlink work starts, so a hyperlink failure
                    // never turns this result into Failed.
                    operationResult = new OperationResult(OperationStatusTypes.Success, tfsBaseLine);

                    // Add baseline hyper link for linked workitems
                    if (addHyperLink && hyperLinkForBaselineWorkItems != null)
                    {
                        // Builds the path of the stored file. For example, RelServerPath "/" with
                        // label "B1" gives "/B1.baseline", while "/Team/Docs" gives
                        // "/Team/Docs/B1.baseline"; the root check avoids a double slash.
                        string baselineRelativePath = string.Empty;
                        if (tfsBaseLine.RelServerPath == "/")
                        {
                            baselineRelativePath = tfsBaseLine.RelServerPath + tfsBaseLine.BaselineLabel + ".baseline";
                        }
                        else
                        {
                            baselineRelativePath = tfsBaseLine.RelServerPath + "/" + tfsBaseLine.BaselineLabel + ".baseline";
                        }

                        // Fills the two placeholders in the caller's template with
                        // URL-path-encoded values, so spaces in the path or label stay valid in
                        // the link.
                        string baselineHyperlink = hyperLinkForBaselineWorkItems.Replace("[BASELINE_REL_SERVER_PATH]", HttpUtility.UrlPathEncode(baselineRelativePath));
                        baselineHyperlink = baselineHyperlink.Replace("[BASELINE_LABEL]", HttpUtility.UrlPathEncode(tfsBaseLine.BaselineLabel));

                        // The lambda captures workItemInfos and tfsBaseLine, so it uses the same
                        // objects that were saved and returned.
                        Task<OperationResult> linkHyperLinkInLinkedWorkItemsResult = new Task<OperationResult>(() =>
                        {

                            DebugLogger.LogDebug("BaselineRepository.CreateBasline: linkHyperLinkInLinkedWorkItemsResult :: Start");
                            long elapsedTicks = DateTime.Now.Ticks;
                            OperationResult result = AddHyperLinkInLinkedWorkItems(workItemInfos, tfsBaseLine.BaselineLabel, baselineHyperlink);
                            elapsedTicks = DateTime.Now.Ticks - elapsedTicks;
                            // Turns the elapsed ticks into a DateTime so the log can show its
                            // minute and second parts; only those two parts are written.
                            DateTime elapsedTime = new DateTime(elapsedTicks);
                            DebugLogger.LogInfo("Time taken to Add hyperlink in Baseline workitems is: " + elapsedTime.Minute.ToString() + "mins and " + elapsedTime.Second.ToString() + "secs.");

                            DebugLogger.LogDebug("BaselineRepository.CreateBasline: linkHyperLinkInLinkedWorkItemsResult :: End");

                            return result;
                        });

                        // Starts on the default scheduler without awaiting. The task's
                        // OperationResult is never read, so exceptions inside it do not reach this
                        // method's catch.
                        linkHyperLinkInLinkedWorkItemsResult.Start();

                    }
                }
                else
                {
                    DebugLogger.LogInfo("Unable to create baseline as creating baseline is failed.");
                    // The result here is still the Failed one created at the start, so its message
                    // or exception is what gets logged.
                    if (operationResult.ExceptionObject == null)
                    {
                        DebugLogger.LogError(operationResult.Message);
                    }
                    else
                    {
                        DebugLogger.LogError(operationResult.ExceptionObject);
                    }
                }
            }
            catch (Exception exception)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, exception);
                DebugLogger.LogError(exception);
            }
            DebugLogger.LogDebug("BaselineRepository.CreateBaseLine::End");
            return operationResult;
        }

        /// <summary>
        /// Hands every baseline work item to BalCommonUtility.AddHyperlinkLinkInWorkItem in one
        /// call. It returns Failed when the collection is null or empty, and on an exception it
        /// returns Failed with the exception message.
        /// </summary>
        private OperationResult AddHyperLinkInLinkedWorkItems(WorkItemInfoCollection workItemInfos, string baselineLabel, string urlHyperLink)
        {
            DebugLogger.LogDebug("ReviewRepository.AddHyperLinkInLinkedWorkItems() : START");

            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);

            if (workItemInfos != null && workItemInfos.Count > 0)
            {
                try
                {
                    // Two parallel lists where index i in each belongs to the same work item; the
                    // shared helper depends on that pairing.
                    List<int> workItemIds = new List<int>();
                    List<int> workItemRevNos = new List<int>();
                    foreach (var wi in workItemInfos)
                    {
                        workItemIds.Add(wi.WorkItemId);
                        workItemRevNos.Add(wi.RevisionNumber);
                    }

                    // "Baseline" is passed as the link category, and an empty string is passed as
                    // the last argument.
                    operationResult = BalCommonUtility.AddHyperlinkLinkInWorkItem(this.mPersistenceServer, workItemIds, workItemRevNos, baselineLabel, urlHyperLink, "Baseline", "");
                }
                catch (Exception exception)
                {
                    DebugLogger.LogError(exception);
                    operationResult = new OperationResult(OperationStatusTypes.Failed);
                    operationResult.Message = exception.Message;
                }
            }

            DebugLogger.LogDebug("ReviewRepository.AddHyperLinkInLinkedWorkItems() : END");

            return operationResult;
        }

        /// <summary>
        /// Loads one stored baseline file into a Baseline and attaches both the source-control file
        /// and a ScFileItem built from its metadata. It returns null when the file stream cannot be
        /// fetched or its content is empty. Pass tzOffset to shift the baseline's times by that
        /// many hours; the NaN default leaves them unshifted.
        /// </summary>
        private Baseline ConvertToBaselineFromFile(ISourceControlFile file, double tzOffset = double.NaN)
        {
            DebugLogger.LogDebug("BaselineRepository.ConvertToBaselineFromFile::Start");

            Baseline baseline = null;

            string xmlString = string.Empty;
            var getFileStreamResult = file.GetFileStream();
            if (getFileStreamResult.OperationStatus == OperationStatusTypes.Success)
            {
                // The stream must be seekable, because it is rewound here and again in the
                // fallback below.
                var stream = getFileStreamResult.Tag as Stream;
                stream.Position = 0;

                #region For file written in unzipped format
                // Tries the zipped format written by CreateBaseLine first. If Unzip throws, the
                // content is read again from the start as plain text, for files stored unzipped.
                try
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        stream.CopyTo(memoryStream);
                        xmlString = CommonUtility.Unzip(memoryStream.ToArray());
                    }
                }
                catch (Exception)
                {
                    stream.Position = 0;
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        xmlString = reader.ReadToEnd();
                    }
                }

                #endregion

                if (!string.IsNullOrEmpty(xmlString))
                {
                    DebugLogger.LogDebug("BaselineRelInfoLogging::baseline xml file is not empty");

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(xmlString);
                    // LoadXml throws on malformed content; that exception is not caught here and
                    // goes to the caller.
                    baseline = new Baseline(xmlDoc);
                    baseline.SourceControlFile = file;

                    // Older or external files may lack a creator, so the source-control creator of
                    // the file fills the gap.
                    if (string.IsNullOrEmpty(baseline.Properties.CreatedBy))
                    {
                        baseline.Properties.CreatedBy = file.FileCreatedBy;
                    }

                    var scFIleItem = new ScFileItem();
                    scFIleItem.Name = baseline.BaselineLabel;
                    scFIleItem.FileType = FileType.Baselining.ToString();
                    // IsCheckedOut on the item is true for a checkout by anyone, while
                    // Status.IsCheckedOut below is true only for the current user's checkout and
                    // IsCheckedByOther covers the other case.
                    scFIleItem.IsCheckedOut = file.Status.ItemStatus == ItemStatuses.CheckedOut || file.Status.ItemStatus == ItemStatuses.CheckedOutToOther;
                    // Stores the path relative to the resource root, in the form CreateBaseLine
                    // later joins with the label to build hyperlinks.
                    scFIleItem.RelServerPath = this.mResourceRepository.GetRelativePath(file.Path, true);
                    // No numeric file id is available from source control, so it is fixed at 0.
                    scFIleItem.FileId = Convert.ToUInt32(0);
                    scFIleItem.Status = new ScItemStatus { IsCheckedOut = file.Status.ItemStatus == ItemStatuses.CheckedOut, CheckedoutBy = file.Status.CheckedOutBy, IsCheckedByOther = file.Status.ItemStatus == ItemStatuses.CheckedOutToOther };
                    scFIleItem.CreatedBy = file.FileCreatedBy;
                    // The creation date is kept as a UTC string in the invariant culture, so it
                    // does not depend on the server's locale.
                    scFIleItem.CreatedDate = file.FileCreationDateTime.ToUniversalTime().ToString(CultureInfo.InvariantCulture);
                    scFIleItem.FileGuid = file.FileGuid;
                    scFIleItem.Description = file.Description;
                    scFIleItem.Tags = file.Tags;

                    var scFIle = scFIleItem;

                    DebugLogger.LogDebug($"BaselineRelInfoLogging::ScFileItemContent:Name:{scFIle.Name}RelServerPath:{scFIle.RelServerPath}CreatedDate:{scFIle.CreatedDate}");
                    baseline.SourceControlFileItem = scFIle;

                    // Shifting happens last, after the metadata is built; the ScFileItem dates
                    // stay in UTC.
                    if (!double.IsNaN(tzOffset))
                    {
                        baseline.AddHours(tzOffset);
                    }
                }
            }
            DebugLogger.LogDebug("BaselineRepository.ConvertToBaselineFromFile::End");

            return baseline;
        }

        /// <summary>
        /// Parses a baseline from any stream, for example an upload, with the same
        /// zipped-then-plain fallback as ConvertToBaselineFromFile. It attaches no source-control
        /// metadata and applies no time shift. It returns null for empty content. In the plain-text
        /// path the StreamReader's using block also disposes the caller's stream.
        /// </summary>
        private Baseline ExternalConvertToBaselineFromFile(Stream stream)
        {
            DebugLogger.LogStart("BaselineRepository", "ExternalConvertToBaselineFromFile");

            Baseline baseline = null;

            string xmlString = string.Empty;

            // Rewinding first means a stream the caller has already read is still parsed from its
            // start; the stream must support seeking.
            stream.Position = 0;

            #region For file written in unzipped format
            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    xmlString = CommonUtility.Unzip(memoryStream.ToArray());
                }
            }
            catch (Exception)
            {
                stream.Position = 0;
                using (StreamReader reader = new StreamReader(stream))
                {
                    xmlString = reader.ReadToEnd();
                }
            }

            #endregion

            if (!string.IsNullOrEmpty(xmlString))
            {
                DebugLogger.LogDebug("BaselineRelInfoLogging::baseline xml file is not empty.");

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlString);
                baseline = new Baseline(xmlDoc);
            }

            DebugLogger.LogEnd("BaselineRepository", "ExternalConvertToBaselineFromFile");

            return baseline;
        }

        /// <summary>
        /// Recursively copies a query-folder tree into the view model: each folder, its queries and
        /// its subfolders. When onlyFlat is true, only queries that the persistence server reports
        /// as flat are kept; folders are kept even if they end up empty. A null input gives an
        /// empty collection, which also ends the recursion at the leaves.
        /// </summary>
        private WIQueryFolderCollection ConvertToQueryFolderCollection(IWIQueryFolderCollection queryFolderCollection, bool onlyFlat)
        {
            var wiQueryFolderCollection = new WIQueryFolderCollection();
            WIQueryFolder wiQueryFolder = null;
            WIQueryItemCollection wiQueryItemCollection = null;
            IWIQueryItemCollection iWIQueryItemCollection = null;

            if (queryFolderCollection != null)
            {
                foreach (var iqueryFolder in queryFolderCollection)
                {
                    wiQueryFolder = new WIQueryFolder();
                    wiQueryFolder.Name = iqueryFolder.Name;
                    wiQueryFolder.Id = iqueryFolder.Id.ToString();
                    iWIQueryItemCollection = iqueryFolder.Queries;
                    wiQueryItemCollection = new WIQueryItemCollection();
                    if (onlyFlat)
                    {
                        foreach (var iqueryItem in iWIQueryItemCollection)
                        {
                            // One isFlatQuery call to the server for each query, so large trees
                            // make many calls in the filtered mode.
                            if (this.mPersistenceServer.isFlatQuery(iqueryItem.Id))
                            {
                                wiQueryItemCollection.Add(new WIQueryItem()
                                {
                                    Id = iqueryItem.Id.ToString(),
                                    Name = iqueryItem.Name,
                                    QueryText = iqueryItem.QueryText
                                });
                            }
                        }
                    }
                    else
                    {
                        foreach (var iqueryItem in iWIQueryItemCollection)
                        {
                            wiQueryItemCollection.Add(new WIQueryItem()
                            {
                                Id = iqueryItem.Id.ToString(),
                                Name = iqueryItem.Name,
                                QueryText = iqueryItem.QueryText
                            });
                        }
                    }
                    wiQueryFolder.Queries = wiQueryItemCollection;
                    // Recurses with the same onlyFlat flag, so the filter applies at every depth.
                    wiQueryFolder.SubFolders = this.ConvertToQueryFolderCollection(iqueryFolder.SubFolders, onlyFlat);
                    wiQueryFolderCollection.Add(wiQueryFolder);
                }
            }
            return wiQueryFolderCollection;
        }

        /// <summary>
        /// Maps stored baseline meta-info to display rows with label, work item count, creator and
        /// creation time. It returns null for a null input, and null entries are skipped. Times
        /// that parse are shifted by timeZoneOffset hours and reformatted in the current culture.
        /// Times that do not parse are passed through unchanged.
        /// </summary>
        private BaselineInfoCollection ConvertToBaselineInfoCollection(IBaselineMetaInfoCollection baselineCollection, double timeZoneOffset)
        {
            DebugLogger.LogDebug("BaselineService.ConvertToBaselineInfoCollection::Start");
            if (baselineCollection == null)
            {
                DebugLogger.LogDebug("BaselineService.ConvertToBaselineInfoCollection::End");
                return null;
            }

            BaselineInfoCollection baselineInfoCollection = new BaselineInfoCollection();

            foreach (var baseline in baselineCollection)
            {
                if (baseline != null)
                {
                    DateTime dt;
                    string creationTime = baseline.CreatedDate;
                    // The stored date is parsed with the invariant culture, the same culture
                    // ConvertToBaselineFromFile uses when it writes CreatedDate.
                    bool parsed = DateTime.TryParse(baseline.CreatedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);

                    if (parsed)
                    {
                        // For example, a stored time of 10:00 with an offset of 5.5 becomes 15:30,
                        // shown in the user's culture format.
                        dt = dt.AddHours(timeZoneOffset);
                        creationTime = dt.ToString(CultureInfo.CurrentCulture);
                    }

                    DebugLogger.LogDebug($"Baseline creation time parsed {parsed}: string value: {baseline.CreatedDate}");
                    DebugLogger.LogDebug($"Date Time parsed successfully {parsed}: {dt.ToString(CultureInfo.CurrentCulture)}");

                    baselineInfoCollection.Add(new BaselineInfo
                    {
                        BaselineLabel = baseline.BaselineLabel,
                        WorkItemCount = baseline.WorkItemCount,
                        CreatedBy = baseline.CreatedBy,
                        CreatedDate = creationTime
                    });
                }
            }

            DebugLogger.LogDebug("BaselineService.ConvertToBaselineInfoCollection::End");
            return baselineInfoCollection;
        }
        /// <summary>
        /// Looks up one baseline setting string. It returns string.Empty for a blank key and null
        /// when nothing is found or an exception is thrown. Settings come from the entry matching
        /// the server's collectionId when collection-level configuration is enabled, and from the
        /// root user settings otherwise. The setting type selects which list is searched, and for
        /// ConfigField the lookup rules differ between the two levels.
        /// </summary>
        public string GetBaselineUserSettings(string key, SettingsType constant, string workItemType = "")
        {
            DebugLogger.LogStart("BaselineRepository", "GetBaselineUserSettings");
            try
            {
                if (string.IsNullOrEmpty(key) || string.IsNullOrWhiteSpace(key))
                {
                    return string.Empty;
                }

                RootSettings rootSettings = SettingsHelper.iG4TFSSettings;
                GeneralSettings generalSettings = null;
                if (rootSettings != null)
                {
                    bool hasConfigurationState = CommonUtility.HasConfigurationState(ConfigurationStateFields.Collection);
                    BaselineSettings baselineSettings = null;
                    if (hasConfigurationState)
                    {
                        string collectionId = this.mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                        #region figure out settings at collection level
                        // Matches the collection by exact id. If no entry matches,
                        // collectionSettings is null and the guard below leaves baselineSettings
                        // null, so the method returns null.
                        CollectionSettings collectionSettings = rootSettings.CollectionSettings.Find(cs => string.Compare(cs.Id, collectionId, StringComparison.CurrentCulture) == 0);
                        #region Create features default values at collection level
                        // Called before the null check below, so it also receives a null
                        // collectionSettings when no collection matched.
                        CommonUtility.SetDefaultValuesToEmptyFeaturesInCollectionSettings(collectionSettings);    // This will create features default values at collection level if not exists
                        #endregion

                        if (collectionSettings != null && collectionSettings.UserSettings != null && collectionSettings.UserSettings.BaselineSettings != null)
                        {
                            baselineSettings = collectionSettings.UserSettings.BaselineSettings as BaselineSettings;
                            generalSettings = collectionSettings.UserSettings.GeneralSettings as GeneralSettings;
                        }

                        #endregion
                    }
                    else if (rootSettings.UserSettings != null && rootSettings.UserSettings.BaselineSettings != null)
                    {
                        baselineSettings = rootSettings.UserSettings.BaselineSettings as BaselineSettings;
                        generalSettings = rootSettings.UserSettings.GeneralSettings as GeneralSettings;
                    }

                    if (baselineSettings != null)
                    {
                        if (constant == SettingsType.ConfigField)
                        {
                            if (hasConfigurationState)
                            {
                                // At collection level a ConfigField request does not look up the
                                // key. It reads the "CaptionGenerationPrefix" item, first from the
                                // entry named after the work item type and otherwise from the
                                // "Any" entry. With an empty workItemType nothing is searched and
                                // the result is null.
                                if (baselineSettings.FieldsConfigurations != null && baselineSettings.FieldsConfigurations.ConfigField != null && baselineSettings.FieldsConfigurations.ConfigField.Count > 0)
                                {
                                    string value = string.Empty;
                                    if (!string.IsNullOrEmpty(workItemType))
                                    {
                                        // Every entry is visited. A type match always overwrites
                                        // value, while "Any" is used only while value is still
                                        // empty. For example, with entries [Any=P1, Bug=P2] and
                                        // type "Bug", value is P1 after the first entry and P2
                                        // after the second, so the type-specific value wins in
                                        // either order.
                                        baselineSettings.FieldsConfigurations.ConfigField.ForEach(ff =>
                                        {
                                            /*check for the Work item type*/
                                            if (string.Compare(ff.Name.ToLower(), workItemType.ToLower(), StringComparison.CurrentCultureIgnoreCase) == 0)
                                            {
                                                if (ff.Items != null && ff.Items.Count > 0)
                                                {
                                                    /*check for the key in Items*/
                                                    ConfigField temp = ff.Items.Find(cf => string.Compare(cf.Name, "CaptionGenerationPrefix", StringComparison.CurrentCultureIgnoreCase) == 0);
                                                    if (temp != null)
                                                    {
                                                        value = temp.Value;
                                                    }
                                                }
                                            }
                                            /*If we don't have the value from above step, we will check for 'Any'*/
                                            if (string.IsNullOrEmpty(value))
                                            {
                                                if (string.Compare(ff.Name.ToLower(), CONST_WORKITEM_TYPE_ANY.ToLower(), StringComparison.CurrentCultureIgnoreCase) == 0)
                                                {
                                                    if (ff.Items != null && ff.Items.Count > 0)
                                                    {
                                                        /*check for the key in Items*/
                                                        ConfigField temp = ff.Items.Find(cf => string.Compare(cf.Name, "CaptionGenerationPrefix", StringComparison.CurrentCultureIgnoreCase) == 0);
                                                        if (temp != null)
                                                        {
                                                            value = temp.Value;
                                                        }
                                                    }
                                                }
                                            }
                                        });
                                    }

                                    // An empty prefix is treated as not found and falls through to
                                    // return null.
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        return value;
                                    }
                                }
                            }
                            else
                            {
                                if (baselineSettings.CopyBaseline != null && baselineSettings.CopyBaseline.ConfigField != null && baselineSettings.CopyBaseline.ConfigField.Count > 0)
                                {
                                    // At root level the key is matched by exact, case-sensitive
                                    // name in the CopyBaseline field list.
                                    var cField = baselineSettings.CopyBaseline.ConfigField.Find(ccf => string.Compare(ccf.Name, key, StringComparison.CurrentCulture) == 0);
                                    if (cField != null)
                                    {
                                        DebugLogger.LogDebug("BaselineRepository.GetBaselineUserSettings::End");
                                        return cField.Value;
                                    }
                                }
                            }
                        }
                        else if (constant == SettingsType.Field)
                        {
                            if (hasConfigurationState)
                            {
                                // For Field requests at collection level, the key is looked up in
                                // the general settings' LinkWithSourceWorkItem list rather than in
                                // the baseline settings.
                                if (generalSettings != null && generalSettings.LinkWithSourceWorkItem != null && generalSettings.LinkWithSourceWorkItem.ConfigField != null && generalSettings.LinkWithSourceWorkItem.ConfigField.Count > 0)
                                {
                                    var gField = generalSettings.LinkWithSourceWorkItem.ConfigField.Find(ccf => string.Compare(ccf.Name, key, StringComparison.CurrentCulture) == 0);
                                    if (gField != null)
                                    {
                                        DebugLogger.LogInfo("Get Link to source relation From GeneratlSettings value = " + gField.Value.ToString());
                                        DebugLogger.LogEnd("BaselineRepository", "GetBaselineUserSettings");
                                        return gField.Value;
                                    }
                                }
                            }
                            else
                            {
                                // At root level Field requests read CopyBaseline.RelationLinkType.
                                // Any exception along this path is caught below, and the method
                                // then returns null.
                                if (baselineSettings.CopyBaseline.RelationLinkType != null && baselineSettings.CopyBaseline.RelationLinkType.Count > 0)
                                {
                                    var cField = baselineSettings.CopyBaseline.RelationLinkType.Find(ccf => string.Compare(ccf.Name, key, StringComparison.CurrentCulture) == 0);
                                    if (cField != null)
                                    {
                                        DebugLogger.LogDebug("BaselineRepository.GetBaselineUserSettings::End");
                                        return cField.Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
                DebugLogger.LogDebug(exception.Message);
            }
            DebugLogger.LogEnd("BaselineRepository", "GetBaselineUserSettings");
            return null;
        }
        /// <summary>
        /// Reports whether a compare-baseline option "CompareBaselineWithCurrentVersionByDefault"
        /// is set to true, read from collection-level or root settings by the same rules as
        /// GetBaselineUserSettings. It returns false when settings are missing, the field is absent
        /// or not "true", or an exception is thrown.
        /// </summary>
        public bool GetComapareBaselineSetting()
        {
            DebugLogger.LogStart("BaselineRepository", "GetComapareBaselineSetting");
            bool isCompareBaseline = false;
            try
            {

                RootSettings rootSettings = SettingsHelper.iG4TFSSettings;
                if (rootSettings != null)
                {
                    bool hasConfigurationState = CommonUtility.HasConfigurationState(ConfigurationStateFields.Collection);
                    BaselineSettings baselineSettings = null;
                    if (hasConfigurationState)
                    {
                        string collectionId = this.mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                        #region figure out settings at collection level
                        // Same collection lookup as GetBaselineUserSettings: an id with no match
                        // leaves baselineSettings null, so the result is false.
                        CollectionSettings collectionSettings = rootSettings.CollectionSettings.Find(cs => string.Compare(cs.Id, collectionId, StringComparison.CurrentCulture) == 0);
                        #region Create features default values at collection level
                        CommonUtility.SetDefaultValuesToEmptyFeaturesInCollectionSettings(collectionSettings);    // This will create features default values at collection level if not exists    
                        #endregion
                        if (collectionSettings != null && collectionSettings.UserSettings != null && collectionSettings.UserSettings.BaselineSettings != null)
                        {
                            baselineSettings = collectionSettings.UserSettings.BaselineSettings as BaselineSettings;
                            GeneralSettings generalSettings = collectionSettings.UserSettings.GeneralSettings as GeneralSettings;
                        }

                        #endregion
                    }
                    else if (rootSettings.UserSettings != null && rootSettings.UserSettings.BaselineSettings != null)
                    {
                        baselineSettings = rootSettings.UserSettings.BaselineSettings as BaselineSettings;
                        GeneralSettings generalSettings = rootSettings.UserSettings.GeneralSettings as GeneralSettings;
                    }

                    if (baselineSettings != null && baselineSettings.CompareBaseline != null && baselineSettings.CompareBaseline.ConfigField != null)
                    {
                        baselineSettings.CompareBaseline.ConfigField.ForEach(cf =>
                        {
                            // The field name must match exactly, while the value is compared
                            // case-insensitively, so "True" and "TRUE" both count. If several
                            // entries share the name, any one set to true makes the result true.
                            if (string.Compare(cf.Name, "CompareBaselineWithCurrentVersionByDefault", StringComparison.CurrentCulture) == 0 && cf.Value != null && cf.Value.ToLower() == "true")
                            {
                                isCompareBaseline = true;
                            }
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }
            DebugLogger.LogEnd("BaselineRepository", "GetComapareBaselineSetting");
            return isCompareBaseline;
        }
    }
}
