/*
 * Compares two versions of work items one part at a time for the baseline service, and collects
 * the direct links stored in baselines. GetWorkItemComparisonResultByParts works out each side's
 * baseline creation time. It takes that time from a supplied created-date string, or from the
 * baseline found by label, trying the cache first and the repository second. It then builds a
 * TfsCompositeInfo to fetch four comparison objects through GetWorkItems. For the Links part it
 * also gathers each side's link list, from update ids, from as-of times or from a package context.
 * The repository's ExecuteWorkItemComparison then runs, and the typed Tag of its result is copied
 * into the matching property of a WorkItemComparisonResult. GetBaselinesDirectLinksInfo loads both
 * baselines the same way and fills a WorkItemsDirectLinksInfo with the stored direct links and
 * revision numbers of the two compared work items; both methods log exceptions and return what was
 * filled so far.
 */
using Aspose.Words;
using GemBox.Document;
using torneTo.BAL;
using torneTo.BAL.Repositories;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using torneTo.Web.Services.Common;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using Microsoft.ApplicationInsights;
using Microsoft.WindowsAzure.Storage.Blob;
using torneTo.Web.Common.Entities.RevisionLink;
using Integration.Mongo;

namespace torneTo.Web.Services
{
    /// <summary>
    /// The Baseline Service is the primary service that co ordinates all the 
    /// activties related to generate a baseline.
    /// </summary>
    public partial class BaselineService : IBaselineService
    {
        #region Private

        /// <summary>
        /// Fills a direct-links info for the baselines named by Item1Id and Item2Id. Passing an
        /// existing directLinksInfo lets a caller build on earlier results: a side whose
        /// IsFirstItemDirectLinksExist or IsSecondItemDirectLinksExist flag is already true is not
        /// loaded again, so its earlier links and revision number are kept. On any exception the
        /// partly filled object is returned, never null.
        /// </summary>
        private BAL.WorkItemsDirectLinksInfo GetBaselinesDirectLinksInfo(WorkItemsToCompare workItemsToCompare, IPersistenceServer persistenceServer,
            IBaselineRepository baselineRepository, BAL.WorkItemsDirectLinksInfo directLinksInfo = null)
        {
            DebugLogger.LogStart("BaselineService", "GetBaselinesDirectLinksInfo");

            // Reusing the caller's object matters because its existence flags decide, below, which
            // baselines still need loading.
            var directLinksInformation = directLinksInfo == null ? new BAL.WorkItemsDirectLinksInfo() : directLinksInfo;
            try
            {
                if (workItemsToCompare != null)
                {


                    Baseline firstBaseline = null;
                    Baseline secondBaseline = null;
                    string baselineOneId = workItemsToCompare.Item1Id;
                    string baselineTwoId = workItemsToCompare.Item2Id;


                    // The collection name and id are read from the server settings with "as
                    // string" and select the multiple-link types for this collection.
                    string collectionName = persistenceServer.ServerSettings.Settings["collectionName"] as string;
                    string collectionId = persistenceServer.ServerSettings.Settings["collectionId"] as string;
                    List<string> multipleLinksTypes = SettingsHelper.GetMultipleLinkTypes(collectionName, collectionId);
                    // Equal ids on both sides, compared ignoring case with the current culture (so
                    // "BL-1" and "bl-1" match), mean the second side is the current version rather
                    // than a second stored baseline.
                    if (!string.IsNullOrEmpty(baselineOneId) && !string.IsNullOrEmpty(baselineTwoId) && baselineOneId.Equals(baselineTwoId, StringComparison.CurrentCultureIgnoreCase))
                    {
                        directLinksInformation.IsCompareWithCurrentVersion = true;
                    }

                    // The first baseline is loaded only when a created date is supplied, the first
                    // id is present and the first side has no links yet. The cache is tried first
                    // and the repository only on a cache miss.
                    if (!string.IsNullOrEmpty(workItemsToCompare.Item1CreatedDate) && !string.IsNullOrEmpty(baselineOneId) && !directLinksInformation.IsFirstItemDirectLinksExist)
                    {
                        // A load failure is logged and leaves firstBaseline null, so the first
                        // side's fields stay unchanged while the second side is still attempted.
                        try
                        {
                            firstBaseline = GetBaselineFromCache(baselineOneId, persistenceServer, baselineRepository, workItemsToCompare.TZOffset);
                            if (firstBaseline == null)
                            {
                                firstBaseline = baselineRepository.GetBaseline(baselineOneId, workItemsToCompare.TZOffset);
                                DebugLogger.LogInfo("BaselineService -- GetBaselinesDirectLinksInfo -- First baseline get from Server");
                            }
                            else
                            {
                                DebugLogger.LogInfo("BaselineService -- GetBaselinesDirectLinksInfo -- First baseline get from Cache");
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogInfo("Exception occurs while get FIRST baseline from cache" + ex.Message);
                        }
                    }

                    // The second baseline is skipped when its id equals the first (the
                    // compare-with-current case), so the second side then keeps whatever it
                    // already had. This condition also tests Item1CreatedDate, the same created
                    // date as the first side.
                    if (!string.IsNullOrEmpty(workItemsToCompare.Item1CreatedDate) && !string.IsNullOrEmpty(baselineTwoId) && string.Compare(baselineOneId, baselineTwoId, StringComparison.CurrentCultureIgnoreCase) != 0
                        && !directLinksInformation.IsSecondItemDirectLinksExist)
                    {
                        try
                        {

                            secondBaseline = GetBaselineFromCache(baselineTwoId, persistenceServer, baselineRepository, workItemsToCompare.TZOffset);
                            if (secondBaseline == null)
                            {
                                secondBaseline = baselineRepository.GetBaseline(baselineTwoId, workItemsToCompare.TZOffset);
                                DebugLogger.LogInfo("BaselineService -- GetBaselinesDirectLinksInfo -- Second baseline get from Server");
                            }
                            else
                            {
                                DebugLogger.LogInfo("BaselineService -- GetBaselinesDirectLinksInfo -- Second baseline get from Cache");
                            }

                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogInfo("Exception occurs while get SECOND baseline from cache" + ex.Message);
                        }
                    }

                    // The flag copies the baseline's own IsDirectLinksExists value, so a loaded
                    // baseline without direct links sets it to false.
                    if (firstBaseline != null)
                    {
                        directLinksInformation.IsFirstItemDirectLinksExist = firstBaseline.IsDirectLinksExists;
                        if (firstBaseline.IsDirectLinksExists)
                        {
                            DebugLogger.LogInfo("First baseline has direct links and property IsDirectLinksExists is true");
                            if (firstBaseline?.WorkItemInfos != null && firstBaseline.WorkItemInfos.Count > 0)
                            {
                                var assocWorkItemInfoCollection = firstBaseline.WorkItemInfos;
                                if (assocWorkItemInfoCollection != null && assocWorkItemInfoCollection.Count > 0)
                                {
                                    // The compared work item is looked up in the baseline snapshot
                                    // by FirstWorkItemId. If it is missing, the revision number
                                    // and links stay unchanged even though the existence flag was
                                    // already set from the baseline.
                                    var assocWorkItemInfo = assocWorkItemInfoCollection.Find(x => x.WorkItemId == workItemsToCompare.FirstWorkItemId);
                                    if (assocWorkItemInfo != null)
                                    {
                                        // The revision number is recorded even when the stored
                                        // link list turns out to be empty.
                                        directLinksInformation.FirstWorkItemRevisionNumber = assocWorkItemInfo.RevisionNumber;
                                        if (assocWorkItemInfo.WorkItemsDirectLinkInfo?.LinkInfos != null && assocWorkItemInfo.WorkItemsDirectLinkInfo.LinkInfos.Count > 0)
                                        {
                                            DebugLogger.LogInfo($"First baseline has direct links and count is " + ((assocWorkItemInfo == null) ? null : assocWorkItemInfo.WorkItemsDirectLinkInfo?.LinkInfos.Count).ToString());
                                            // The baseline's own list instance is assigned here,
                                            // so the info object and the baseline entry share one
                                            // list.
                                            directLinksInformation.FirstWorkItemsDirectLinkInfos = assocWorkItemInfo.WorkItemsDirectLinkInfo.LinkInfos;
                                        }
                                        else
                                        {
                                            // An empty or missing link list leaves
                                            // FirstWorkItemsDirectLinkInfos as it was and only
                                            // logs the count.
                                            DebugLogger.LogInfo($"First baseline has direct links and property IsDirectLinksExists is true but count is " + ((assocWorkItemInfo == null) ? null : assocWorkItemInfo.WorkItemsDirectLinkInfo?.LinkInfos.Count).ToString());
                                        }

                                    }
                                }
                            }
                        }
                        else
                        {
                            DebugLogger.LogInfo("First baseline has NO direct links");
                        }
                    }


                    // The second side mirrors the first, but looks up SecondWorkItemId and writes
                    // the Second* members.
                    if (secondBaseline != null)
                    {
                        directLinksInformation.IsSecondItemDirectLinksExist = secondBaseline.IsDirectLinksExists;
                        if (secondBaseline.IsDirectLinksExists)
                        {
                            DebugLogger.LogInfo("Second baseline has direct links and property IsDirectLinksExists is true");
                            if (secondBaseline?.WorkItemInfos != null && secondBaseline.WorkItemInfos.Count > 0)
                            {
                                var assocWorkItemInfoCollection = secondBaseline.WorkItemInfos;
                                if (assocWorkItemInfoCollection != null && assocWorkItemInfoCollection.Count > 0)
                                {
                                    // Matching is by work item id only; if the snapshot holds the
                                    // same id twice, Find returns the first entry.
                                    var assocWorkItemInfo = assocWorkItemInfoCollection.Find(x => x.WorkItemId == workItemsToCompare.SecondWorkItemId);
                                    if (assocWorkItemInfo != null)
                                    {
                                        directLinksInformation.SecondWorkItemRevisionNumber = assocWorkItemInfo.RevisionNumber;
                                        if (assocWorkItemInfo.WorkItemsDirectLinkInfo?.LinkInfos != null && assocWorkItemInfo.WorkItemsDirectLinkInfo.LinkInfos.Count > 0)
                                        {
                                            DebugLogger.LogInfo($"Second baseline has direct links and count is " + ((assocWorkItemInfo == null) ? null : assocWorkItemInfo.WorkItemsDirectLinkInfo?.LinkInfos.Count).ToString());
                                            directLinksInformation.SecondWorkItemsDirectLinkInfos = assocWorkItemInfo.WorkItemsDirectLinkInfo.LinkInfos;
                                        }
                                        else
                                        {
                                            DebugLogger.LogInfo($"Second baseline has direct links and property IsDirectLinksExists is true but count is " + ((assocWorkItemInfo == null) ? null : assocWorkItemInfo.WorkItemsDirectLinkInfo?.LinkInfos.Count).ToString());
                                        }

                                    }

                                }

                            }

                        }
                        else
                        {
                            DebugLogger.LogInfo("Second baseline has NO direct links");
                        }

                    }

                }

            }
            catch (Exception ex)
            {
                // Any exception from the settings lookup or the link handling ends up here; the
                // object is still returned with the values set before the failure.
                DebugLogger.LogInfo("BaselineService -- GetBaselinesDirectLinksInfo " + ex.Message);
            }


            DebugLogger.LogEnd("BaselineService", "GetBaselinesDirectLinksInfo");
            return directLinksInformation;
        }


        #endregion

        /// <summary>
        /// Gets a comparison in parts
        /// </summary>
        /// <param name="workItemsToCompare">The workitems to compare</param>
        /// <returns>The comparison results</returns>
        public WorkItemComparisonResult GetWorkItemComparisonResultByParts(WorkItemsToCompare workItemsToCompare)
        {
            // Only the part named in ComparisonPart ("Basics", "Fields", "Attachments" or "Links")
            // is compared and written into the result; the other result properties stay at their
            // defaults. Any exception is logged by the catch at the end, and an empty or partly
            // filled result is returned instead of throwing.
            DebugLogger.LogStart("BaselineService", "GetWorkItemComparisonResultByParts");
            DebugLogger.LogInfo("workItemsToCompare.ComparisonPart:" + workItemsToCompare.ComparisonPart);
            // Start ticks for the timing message logged just before returning.
            var startTime = DateTime.Now.Ticks;
            int firstWorkItemId = workItemsToCompare.FirstWorkItemId;
            int firstWorkItemAsOf = workItemsToCompare.FirstWorkItemRevisionId;
            int firstWorkItemUpdateId = workItemsToCompare.FirstWorkItemUpdateId;
            int secondWorkItemId = workItemsToCompare.SecondWorkItemId;
            int secondWorkItemAsOf = workItemsToCompare.SecondWorkItemRevisionId;
            int secondWorkItemUpdateId = workItemsToCompare.SecondWorkItemUpdateId;
            string comparisonPart = workItemsToCompare.ComparisonPart;

            // DateTime.MaxValue stands for "creation time unknown". It stays in place when no date
            // string or baseline is available or when parsing fails, and it is passed on unchanged
            // to TfsCompositeInfo and to the comparison.
            DateTime firstBaselineCreationTime = DateTime.MaxValue;
            DateTime secondBaselineCreationTime = DateTime.MaxValue;

            var workItemComparisonResult = new WorkItemComparisonResult();

            Baseline firstBaseline = null;
            Baseline secondBaseline = null;
            try
            {
                BALCommon.LogRequestInfo();

                var persistenceServer = BALCommon.GetPersistenceServer();

                // Without a persistence server nothing is compared and the empty result is
                // returned after the timing log.
                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    IBaselineRepository baselineRepository = new BaselineRepository(persistenceServer);

                    // With no created-date string, the first creation time comes from the baseline
                    // named by FirstBaselineLabel. Only a cache hit parses FileCreationDateTime; a
                    // baseline loaded from the repository leaves the time at MaxValue, though it
                    // is still used for membership and its label below.
                    if (string.IsNullOrEmpty(workItemsToCompare.Item1CreatedDate))
                    {
                        if (!string.IsNullOrEmpty(workItemsToCompare.FirstBaselineLabel))
                        {
                            firstBaseline = GetBaselineFromCache(workItemsToCompare.FirstBaselineLabel, persistenceServer, baselineRepository, workItemsToCompare.TZOffset);
                            if (firstBaseline == null)
                            {
                                firstBaseline = baselineRepository.GetBaseline(workItemsToCompare.FirstBaselineLabel, workItemsToCompare.TZOffset);
                            }
                            else if (firstBaseline != null)
                            {
                                // The stored creation time is parsed with the invariant culture.
                                // On failure TryParse sets the out value to DateTime.MinValue, so
                                // it is reset to MaxValue to keep the "unknown" marker consistent.
                                var result = DateTime.TryParse(firstBaseline.FileCreationDateTime,
                                    CultureInfo.InvariantCulture,
                                    DateTimeStyles.None, out firstBaselineCreationTime);
                                if (result == false)
                                {
                                    firstBaselineCreationTime = DateTime.MaxValue;
                                }

                                DebugLogger.LogDebug($"Baseline creation time parsed {result}: string value: { firstBaseline.FileCreationDateTime}");
                                DebugLogger.LogDebug($"First baseline creation time parsed {result}: { firstBaselineCreationTime.ToString(CultureInfo.CurrentCulture)}");
                            }

                        }
                    }

                    else
                    {
                        // A supplied created date may carry a time-zone label. Everything from
                        // "(UTC" onward is cut off and the rest trimmed, so "value (UTC+02:00)
                        // zone" becomes "value" before parsing.
                        string item1CreatedDate = workItemsToCompare.Item1CreatedDate;
                        if (item1CreatedDate.Contains("(UTC"))
                        {
                            item1CreatedDate = item1CreatedDate.Substring(0, item1CreatedDate.IndexOf("(UTC")).Trim();
                        }
                        // This parse uses the current culture, unlike the invariant parse of
                        // stored creation times. If it fails, the creation time keeps its MaxValue
                        // marker.
                        var result = DateTime.TryParse(item1CreatedDate, out DateTime tempFirstBaselineCreationTime);
                        if (result == true)
                        {
                            firstBaselineCreationTime = tempFirstBaselineCreationTime;
                        }
                    }

                    // The second side follows the same rules as the first, using
                    // SecondBaselineLabel and Item2CreatedDate.
                    if (string.IsNullOrEmpty(workItemsToCompare.Item2CreatedDate))
                    {
                        if (!string.IsNullOrEmpty(workItemsToCompare.SecondBaselineLabel))
                        {
                            secondBaseline = GetBaselineFromCache(workItemsToCompare.SecondBaselineLabel, persistenceServer, baselineRepository, workItemsToCompare.TZOffset);
                            if (secondBaseline == null)
                            {
                                secondBaseline = baselineRepository.GetBaseline(workItemsToCompare.SecondBaselineLabel, workItemsToCompare.TZOffset);
                            }
                            else if (secondBaseline != null)
                            {
                                // Same invariant-culture parse as for the first baseline; a
                                // failure restores the MaxValue marker instead of MinValue.
                                var result = DateTime.TryParse(secondBaseline.FileCreationDateTime,
                                    CultureInfo.InvariantCulture,
                                    DateTimeStyles.None, out secondBaselineCreationTime);
                                if (result == false)
                                {
                                    secondBaselineCreationTime = DateTime.MaxValue;
                                }
                                DebugLogger.LogDebug($"Baseline creation time parsed {result}: string value: {secondBaseline.FileCreationDateTime}");
                                DebugLogger.LogDebug($"First baseline creation time parsed {result}: {secondBaselineCreationTime.ToString(CultureInfo.CurrentCulture)}");
                            }
                        }
                    }

                    else
                    {
                        // The "(UTC" suffix is stripped the same way as for the first created
                        // date.
                        string item2CreatedDate = workItemsToCompare.Item2CreatedDate;
                        if (item2CreatedDate.Contains("(UTC"))
                        {
                            item2CreatedDate = item2CreatedDate.Substring(0, item2CreatedDate.IndexOf("(UTC")).Trim();
                        }
                        var result = DateTime.TryParse(item2CreatedDate, out DateTime tempSecondBaselineCreationTime);
                        if (result == true)
                        {
                            secondBaselineCreationTime = tempSecondBaselineCreationTime;
                        }
                    }

                    // TfsCompositeInfo carries both sides' ids, revisions, creation times and the
                    // caller's token to GetWorkItems. A SecondRevisionId of -1 requests the
                    // current version when CompareWithCurrentVersion is set, e.g. revision 7 is
                    // ignored and -1 is sent.
                    var tfsCompositeInfo = new TfsCompositeInfo();
                    tfsCompositeInfo.FirstWorkItemId = firstWorkItemId;
                    tfsCompositeInfo.FirstRevisionId = firstWorkItemAsOf;
                    tfsCompositeInfo.SecondWorkItemId = secondWorkItemId;
                    tfsCompositeInfo.SecondRevisionId = workItemsToCompare.CompareWithCurrentVersion ? -1 : secondWorkItemAsOf;
                    tfsCompositeInfo.TfsProjectUri = GetProjectUri(persistenceServer);
                    // The token is read from the "tokenkey" header of the current HTTP request, so
                    // the method needs HttpContext.Current. Without a request context this throws,
                    // and the outer catch returns the empty result.
                    tfsCompositeInfo.UserTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
                    tfsCompositeInfo.FirstBaselineCreatedTime = firstBaselineCreationTime;
                    tfsCompositeInfo.SecondBaselineCreatedTime = secondBaselineCreationTime;
                    tfsCompositeInfo.IsCurrentOfSecondWorkItem = workItemsToCompare.CompareWithCurrentVersion;


                    // The comparison below runs only when exactly four objects come back. They are
                    // handed to ExecuteWorkItemComparison in the order 0, 2, 1, 3.
                    List<object> comparisonData = GetWorkItems(tfsCompositeInfo, persistenceServer);

                    var allBaseLineWorkItems = new WorkItemInfoCollection();
                    // The full set of baseline work item infos is needed only for a contextual
                    // Links comparison; otherwise an empty collection is passed.
                    if (workItemsToCompare.IsContextualComparison && comparisonPart == "Links")
                    {
                        allBaseLineWorkItems = GetAllBaselineWorkItemInfos(workItemsToCompare, persistenceServer, baselineRepository);
                    }

                    // Any other count skips the comparison and leaves the result empty, but the
                    // cache removal further down still runs.
                    if (comparisonData.Count == 4)
                    {
                        //// Check for common mapping to do comparison
                        bool firstWorkItemBelongToBaseline1 = false;
                        // These flags tell the comparison whether the first work item id appears
                        // in each baseline's snapshot; the labels go with them.
                        bool firstWorkItemBelongToBaseline2 = false;
                        var baseline1Label = string.Empty;
                        var baseline2Label = string.Empty;
                        // Membership is checked against firstWorkItemId in both baselines. When
                        // there is no second baseline and no second label, the second side is
                        // treated as containing the item (the current version). When a label was
                        // given but no baseline was found, the flag stays false.
                        if (firstBaseline != null)
                        {
                            firstWorkItemBelongToBaseline1 = firstBaseline.WorkItemInfos.Exists(m => m.WorkItemId == firstWorkItemId);
                            baseline1Label = firstBaseline.BaselineLabel;
                        }

                        if (secondBaseline != null)
                        {
                            firstWorkItemBelongToBaseline2 = secondBaseline.WorkItemInfos.Exists(m => m.WorkItemId == firstWorkItemId);
                            baseline2Label = secondBaseline.BaselineLabel;
                        }
                        else if (string.IsNullOrEmpty(workItemsToCompare.SecondBaselineLabel))
                        {
                            firstWorkItemBelongToBaseline2 = true;
                        }

                        // An as-of constraint flag becomes true only when that side's as-of time
                        // parses. It is set before the link query, so it stays true even if that
                        // query fails.
                        bool hasAsOfConstraint1 = false;
                        bool hasAsOfConstraint2 = false;
                        // This link info starts empty and is filled only for the Links part. It is
                        // passed to the comparison in every case.
                        var sectionALinkInfo = new WorkItemsDirectLinksInfo();
                        if (comparisonPart == "Links")
                        {
                            // When versions are compared, each side's links are read as they were
                            // at the given update id. Both sides are flagged as having links even
                            // when the query returns none.
                            if (workItemsToCompare.CompareVersions)
                            {
                                // GET WIS LINKS FROM UPDATE ID
                                List<Tuple<int, int>> workItemLinksByUpdateId = new List<Tuple<int, int>>();
                                workItemLinksByUpdateId.Add(new Tuple<int, int>(firstWorkItemId, firstWorkItemUpdateId));

                                List<BAL.LinkInfo> allLinks = new List<BAL.LinkInfo>();
                                // A single (work item id, update id) pair is sent, so only the
                                // first result entry is read. A null result leaves the list empty.
                                var result = persistenceServer.ServerElements.GetWorkItemLinksByUpdateId(workItemLinksByUpdateId);
                                if (result != null)
                                {
                                    var links = result[0].WorkItemUpdateIdLinkCollection;
                                    foreach (var link in links)
                                    {
                                        allLinks.Add(new BAL.LinkInfo() { LinkType = link.LinkType, RelatedWorkItemId = link.WorkItemId, LinkComments = link.Comment });
                                    }
                                }
                                sectionALinkInfo.FirstWorkItemRevisionNumber = firstWorkItemAsOf;
                                sectionALinkInfo.FirstWorkItemUpdateId = firstWorkItemUpdateId;
                                sectionALinkInfo.FirstWorkItemsDirectLinkInfos = allLinks;
                                sectionALinkInfo.IsFirstItemDirectLinksExist = true;

                                // A fresh list and a cleared request list keep the first side's
                                // links from being mixed into the second side's query and result.
                                allLinks = new List<BAL.LinkInfo>();
                                workItemLinksByUpdateId.Clear();
                                workItemLinksByUpdateId.Add(new Tuple<int, int>(secondWorkItemId, secondWorkItemUpdateId));
                                result = persistenceServer.ServerElements.GetWorkItemLinksByUpdateId(workItemLinksByUpdateId);

                                if (result != null)
                                {
                                    var links = result[0].WorkItemUpdateIdLinkCollection;
                                    foreach (var link in links)
                                    {
                                        allLinks.Add(new BAL.LinkInfo() { LinkType = link.LinkType, RelatedWorkItemId = link.WorkItemId, LinkComments = link.Comment });
                                    }
                                }
                                sectionALinkInfo.SecondWorkItemRevisionNumber = secondWorkItemAsOf;
                                sectionALinkInfo.SecondWorkItemUpdateId = secondWorkItemUpdateId;
                                sectionALinkInfo.SecondWorkItemsDirectLinkInfos = allLinks;
                                sectionALinkInfo.IsSecondItemDirectLinksExist = true;
                            }
                            else
                            {
                                // A side counts as a package line when the context section's
                                // tagged work item revision equals that side's revision. Such
                                // sides take their links from the package below instead of from an
                                // as-of time. When ContextSection is set, its TagSection and
                                // WorkItemInfo must not be null.
                                bool isWorkItemHasPackageLine1 = workItemsToCompare.ContextSection != null && workItemsToCompare.ContextSection.TagSection.WorkItemInfo.WorkItemRev == firstWorkItemAsOf;
                                bool isWorkItemHasPackageLine2 = workItemsToCompare.ContextSection != null && workItemsToCompare.ContextSection.TagSection.WorkItemInfo.WorkItemRev == secondWorkItemAsOf;

                                // As-of times are only used for sides that supply one and are not
                                // package lines.
                                if (!string.IsNullOrEmpty(workItemsToCompare.FirstWorkItemAsOf) || !string.IsNullOrEmpty(workItemsToCompare.SecondWorkItemAsOf))
                                {
                                    if (!string.IsNullOrEmpty(workItemsToCompare.FirstWorkItemAsOf) && !isWorkItemHasPackageLine1)
                                    {
                                        var itemAsOf1 = workItemsToCompare.FirstWorkItemAsOf;
                                        if (itemAsOf1.Contains("(UTC"))
                                        {
                                            itemAsOf1 = itemAsOf1.Substring(0, itemAsOf1.IndexOf("(UTC")).Trim();
                                        }
                                        // The as-of string is parsed with the current culture and
                                        // then shifted by TZOffset hours. For example, 10:00 with
                                        // TZOffset 2 queries links as of 12:00, and with -2 as of
                                        // 08:00.
                                        var itemAsOf1Time = DateTime.TryParse(itemAsOf1, out DateTime tempItemAsOf1Time);
                                        if (itemAsOf1Time == true)
                                        {
                                            tempItemAsOf1Time = tempItemAsOf1Time.AddHours(workItemsToCompare.TZOffset);
                                            hasAsOfConstraint1 = true;

                                            // On success the Tag is a dictionary from work item id
                                            // to (link type, related id) tuples, and only this
                                            // work item's entry is read. On failure this side's
                                            // links stay unset.
                                            OperationResult workItemLinksByAsOfResult = persistenceServer.ServerElements.GetWorkItemLinksByAsOf(new int[] { firstWorkItemId }, tempItemAsOf1Time);
                                            if (workItemLinksByAsOfResult.OperationStatus == OperationStatusTypes.Success)
                                            {
                                                var linksByAsof = (workItemLinksByAsOfResult.Tag as Dictionary<int, List<Tuple<string, int>>>);

                                                var allLnks = new List<BAL.LinkInfo>();
                                                foreach (var link in linksByAsof[firstWorkItemId])
                                                {
                                                    allLnks.Add(new BAL.LinkInfo() { RelatedWorkItemId = link.Item2, LinkType = link.Item1 });
                                                }
                                                sectionALinkInfo.FirstWorkItemsDirectLinkInfos = allLnks;
                                                sectionALinkInfo.IsFirstItemDirectLinksExist = true;
                                            }
                                        }

                                    }

                                    // Same as-of handling for the second side, using
                                    // secondWorkItemId and hasAsOfConstraint2.
                                    if (!string.IsNullOrEmpty(workItemsToCompare.SecondWorkItemAsOf) && !isWorkItemHasPackageLine2)
                                    {
                                        var itemAsOf2 = workItemsToCompare.SecondWorkItemAsOf;
                                        if (itemAsOf2.Contains("(UTC"))
                                        {
                                            itemAsOf2 = itemAsOf2.Substring(0, itemAsOf2.IndexOf("(UTC")).Trim();
                                        }

                                        var itemAsOf2Time = DateTime.TryParse(itemAsOf2, out DateTime tempItemAsOf2Time);
                                        if (itemAsOf2Time == true)
                                        {

                                            tempItemAsOf2Time = tempItemAsOf2Time.AddHours(workItemsToCompare.TZOffset);
                                            hasAsOfConstraint2 = true;

                                            // The shifted second as-of time is queried the same
                                            // way, and only the entry for secondWorkItemId is read
                                            // from the dictionary.
                                            OperationResult workItemLinksByAsOfResult = persistenceServer.ServerElements.GetWorkItemLinksByAsOf(new int[] { secondWorkItemId }, tempItemAsOf2Time);
                                            if (workItemLinksByAsOfResult.OperationStatus == OperationStatusTypes.Success)
                                            {
                                                var linksByAsof = (workItemLinksByAsOfResult.Tag as Dictionary<int, List<Tuple<string, int>>>);
                                                var allLnks = new List<BAL.LinkInfo>();
                                                foreach (var link in linksByAsof[secondWorkItemId])
                                                {
                                                    allLnks.Add(new BAL.LinkInfo() { RelatedWorkItemId = link.Item2, LinkType = link.Item1 });
                                                }
                                                sectionALinkInfo.SecondWorkItemsDirectLinkInfos = allLnks;
                                                sectionALinkInfo.IsSecondItemDirectLinksExist = true;
                                            }

                                        }

                                    }
                                }

                                // A package-line side gets its links from the work items linked in
                                // the context section's package. This runs after the as-of block,
                                // so it sets this side's links whenever the side is a package
                                // line.
                                if (isWorkItemHasPackageLine1)
                                {
                                    RevLinksDTO allLinks = null;
                                    var sectionALinkInfoTemp1 = new BAL.WorkItemDirectLinksInfo();
                                    sectionALinkInfoTemp1.WorkItemId = firstWorkItemId;

                                    var Section1AllLinks = new List<BAL.LinkInfo>();

                                    // The field list comes from the work item mapping for the
                                    // config file type, and the repository returns field details
                                    // in Uri mode.
                                    IList<string> sectionOneWorkItemFields = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.ConfigFile.ToString());
                                    VariantManagementRepository variantManagementRepositorySecA = new VariantManagementRepository(persistenceServer, sectionOneWorkItemFields, RevWIFieldsDetailMode.Uri);
                                    OperationResult sectionOneLinksResult = variantManagementRepositorySecA.GetLinkedWorkItemsInPackage(workItemsToCompare.ContextSection);
                                    if (sectionOneLinksResult.OperationStatus == OperationStatusTypes.Success)
                                    {
                                        allLinks = sectionOneLinksResult.Tag as RevLinksDTO;
                                    }


                                    if (allLinks != null && allLinks.LinkedWorkItems != null)
                                    {
                                        foreach (var item in allLinks.LinkedWorkItems)
                                        {
                                            // Package links with no link type are recorded as
                                            // "Child", and their comments are empty.
                                            Section1AllLinks.Add(new BAL.LinkInfo() { LinkType = string.IsNullOrEmpty(item.Item2) ? "Child" : item.Item2, RelatedWorkItemId = item.Item1.WorkItemId, LinkComments = "" });
                                        }
                                    }


                                    sectionALinkInfo.FirstWorkItemRevisionNumber = firstWorkItemAsOf;
                                    sectionALinkInfo.FirstWorkItemsDirectLinkInfos = Section1AllLinks;
                                    sectionALinkInfo.IsFirstItemDirectLinksExist = true;
                                }

                                // The second side runs the same package query with the same
                                // ContextSection. When both sides are package lines, they
                                // therefore receive equal link lists.
                                if (isWorkItemHasPackageLine2)
                                {
                                    RevLinksDTO allLinks = null;
                                    var sectionALinkInfoTemp2 = new BAL.WorkItemDirectLinksInfo();
                                    sectionALinkInfoTemp2.WorkItemId = secondWorkItemId;
                                    var Section2AllLinks = new List<BAL.LinkInfo>();

                                    IList<string> sectionTwoWorkItemFields = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.ConfigFile.ToString());
                                    VariantManagementRepository variantManagementRepositorySecA = new VariantManagementRepository(persistenceServer, sectionTwoWorkItemFields, RevWIFieldsDetailMode.Uri);
                                    OperationResult sectionTwoLinksResult = variantManagementRepositorySecA.GetLinkedWorkItemsInPackage(workItemsToCompare.ContextSection);
                                    if (sectionTwoLinksResult.OperationStatus == OperationStatusTypes.Success)
                                    {
                                        allLinks = sectionTwoLinksResult.Tag as RevLinksDTO;
                                    }
                                    
                                    if (allLinks != null && allLinks.LinkedWorkItems != null)
                                    {
                                        foreach (var item in allLinks.LinkedWorkItems)
                                        {
                                            Section2AllLinks.Add(new BAL.LinkInfo() { LinkType = string.IsNullOrEmpty(item.Item2) ? "Child" : item.Item2, RelatedWorkItemId = item.Item1.WorkItemId, LinkComments = "" });
                                        }
                                    }
                                    sectionALinkInfo.SecondWorkItemRevisionNumber = secondWorkItemAsOf;
                                    sectionALinkInfo.SecondWorkItemsDirectLinkInfos = Section2AllLinks;
                                    sectionALinkInfo.IsSecondItemDirectLinksExist = true;
                                }
                            }



                        }

                        // Hyperlink-type properties are derived only for the Fields part. The
                        // layout comes from the first comparison object when it is an
                        // IServerElement; otherwise the layout is null.
                        WorkItemPropertiesCollection dynHyperProperties = null;

                        if (comparisonPart == "Fields")
                        {
                            workItemComparisonResult.WorkItemLayoutInfo = (comparisonData[0] as IServerElement)?.GetWorkItemLayoutInfo(true);
                            dynHyperProperties = BalCommonUtility.GetPropertiesOfAllPagesFromLayout(workItemComparisonResult.WorkItemLayoutInfo);
                        }


                        // The comparison receives everything gathered above: creation times
                        // (possibly MaxValue), membership flags, labels, link info, the time-zone
                        // offset and the as-of flags. The part name decides which typed result it
                        // returns in Tag.
                        var comparisonResult = baselineRepository.ExecuteWorkItemComparison(
                            workItemsToCompare.ComponentName, //// for building URL		
                            comparisonData[0], comparisonData[2],
                            comparisonData[1], comparisonData[3],
                            workItemsToCompare.MatchLinkTimeToFileCreationTime,
                            comparisonPart,
                            firstBaselineCreationTime,
                            secondBaselineCreationTime,
                            workItemsToCompare.CompareWithCurrentVersion,
                            firstWorkItemBelongToBaseline1,
                            firstWorkItemBelongToBaseline2,
                            baseline1Label,
                            baseline2Label,
                            workItemsToCompare.IsCompareProperties,
                            workItemsToCompare.IsShowAllField, workItemsToCompare.IsContextualComparison, allBaseLineWorkItems,
                            sectionALinkInfo,
                            workItemsToCompare.IsShowRevisionInfoOnly,
                            workItemsToCompare.TZOffset,
                            dynHyperProperties,
                            hasAsOfConstraint1, // As Of constraint in first section version
                            hasAsOfConstraint2, // As Of constraint in second section version
                            workItemsToCompare.CompareVersions
                            );



                        // Tag is cast to the type that belongs to the requested part. A different
                        // type throws, and the outer catch logs it. For Attachments and Links,
                        // SecondaryObject must hold a bool that reports whether the work item is
                        // deleted.
                        if (comparisonResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            if (comparisonPart == "Basics")
                            {
                                var basicsResult = (WorkItemBasicsComparisonResult)comparisonResult.Tag;
                                workItemComparisonResult.WorkItemBasicsComparisonResultProp = basicsResult;
                            }

                            if (comparisonPart == "Fields")
                            {
                                var fieldsResult = (FieldComparisonResultCollection)comparisonResult.Tag;
                                workItemComparisonResult.FieldComparisonResultList = fieldsResult;
                            }

                            if (comparisonPart == "Attachments")
                            {
                                var attachmentResult = (AttachmentComparisonResultCollection)comparisonResult.Tag;
                                workItemComparisonResult.AttachmentComparisonResultList = attachmentResult;
                                workItemComparisonResult.IsWorkItemDeleted = (bool)comparisonResult.SecondaryObject;
                            }

                            if (comparisonPart == "Links")
                            {
                                var linksResult = (LinkComparisonResultCollection)comparisonResult.Tag;
                                workItemComparisonResult.LinkComparisonResultList = linksResult;
                                workItemComparisonResult.IsWorkItemDeleted = (bool)comparisonResult.SecondaryObject;
                            }
                        }
                    }


                    // When asked to drop the current version and caching is not disabled, the
                    // second work item is removed from the cache at SecondRevisionId and at the
                    // next revision. For example, revision 5 clears 5 and 6, and the
                    // current-version marker -1 clears -1 and 0.
                    if (workItemsToCompare.RemoveCurrentVersion && !CommonUtility.HasConfigurationState(ConfigurationStateFields.NoCache))
                    {
                        var objCache = new TfsDataRetrievalManager();
                        objCache.RemoveWorkItemFromCache(tfsCompositeInfo, tfsCompositeInfo.SecondWorkItemId, tfsCompositeInfo.SecondRevisionId, false, false);
                        objCache.RemoveWorkItemFromCache(tfsCompositeInfo, tfsCompositeInfo.SecondWorkItemId, tfsCompositeInfo.SecondRevisionId + 1, true, false);
                    }

                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            // The elapsed ticks since the start are logged as the Second component of a DateTime
            // built from them.
            startTime = DateTime.Now.Ticks - startTime;
            DebugLogger.LogInfo("Time taken to get work item  " + workItemsToCompare.ComparisonPart
               + "  comparison result (" + firstWorkItemId.ToString() + "-" + firstWorkItemAsOf.ToString()
               + " and " + secondWorkItemId.ToString() + "-" + secondWorkItemAsOf.ToString() + ") is: "
               + new DateTime(startTime).Second.ToString() + "secs.");
            DebugLogger.LogInfo("workItemsToCompare.ComparisonPart: " + workItemsToCompare.ComparisonPart);
            DebugLogger.LogEnd("BaselineService", "GetWorkItemComparisonResultByParts");
            // The result is returned even after a logged failure, holding only what was set before
            // it.
            return workItemComparisonResult;
        }

    }

}
