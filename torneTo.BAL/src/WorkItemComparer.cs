/*
 * Compares a first and a second version of a work item and produces per-category results for basic
 * fields, properties, attachments and links, for an interactive comparison view and for difference
 * reports. Callers fill the shared WorkItemComparerParams with both items, their link lists,
 * revision data and flags before any comparison, and several methods also write back into it. The
 * pairwise comparisons walk the first side, find a partner on the second side by a key, record the
 * matched second-side indices, then report unmatched second-side entries as Added.
 * ExecuteWorkItemComparisonForReport drives the report path and folds all results into one overall
 * status.
 */
namespace torneTo.BAL
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Drawing.Design;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Web.UI.WebControls;
    using torneTo.Web.Common;
    using torneTo.Web.Persistence;
    using SFUtility;

    #endregion Using directives

    /// <summary>
    /// One instance holds the comparison state for one pair of work items at a time. The public
    /// methods take the items from WorkItemComparerParams rather than from arguments, and the
    /// report methods change that object. Two comparisons sharing one instance would therefore see
    /// each other's inputs and changes.
    /// </summary>
    internal class WorkItemComparer
    {   
        private const string CONST_BASELINE_COMPONENT_NAME = "torneToWebBaseline";
        private const string CONST_REVIEW_COMPONENT_NAME = "torneToWebReviewManagement";
        /// <summary>
        /// Key in the admin-panel field dictionary whose list applies to every work item type. The
        /// report methods union this list with the entry for the first item's own type.
        /// </summary>
        private const string CONST_WORKITEM_TYPE_ANY = "Any";
        /// <summary>
        /// Server access for validity checks, batch fetches of linked work items, test case step
        /// loading, identity resolution, and the collection settings that several methods read by
        /// name.
        /// </summary>
        private IPersistenceServer mPersistenceServer;
        /// <summary>
        /// Carries the two work items, their link lists and definitions, revision and update data,
        /// and mode flags. CompareLinksForReport writes the creation-time flags back into it.
        /// ExecuteWorkItemComparisonForReport writes IsChanged, IsComparerWorkItemNotFound, the
        /// second item and the second link list.
        /// </summary>
        public WorkItemComparerParam WorkItemComparerParams { get; set; }
        public WorkItemComparer(IPersistenceServer persistenceServer)
        {
            mPersistenceServer = persistenceServer;
            // A fresh parameter object starts with summarizing off and no general link lists.
            // CompareLinks and CompareLinksForReport skip a null list and treat that side as
            // having no links.
            WorkItemComparerParams = new WorkItemComparerParam();
            WorkItemComparerParams.IsSummarize = false;
            WorkItemComparerParams.FirstWorkItemLinkInfoCollection = null;
            WorkItemComparerParams.SecondWorkItemLinkInfoCollection = null;
        }
        /// <summary>
        /// Compares links of the first and second versions for the comparison view. It chooses
        /// which link list stands for each side from the revision flags in WorkItemComparerParams,
        /// then classifies each link as None, Deleted or Added. isWorkItemDeleted is true when the
        /// first item's id is no longer valid; the returned collection is then empty.
        /// </summary>
        public LinkComparisonResultCollection CompareLinks(out bool isWorkItemDeleted,bool isContextualLinkComparison,WorkItemInfoCollection allBaselineWorkItemsInfoCollection)
        {

            // Logging brackets the whole method. There is no early return, so LogEnd runs on both
            // the valid and the deleted path, but not when an exception escapes.
            DebugLogger.LogStart("WorkItemComparer", "CompareLinks");
            // Created before the validity check, so a deleted first item still yields an empty,
            // non-null collection.
            LinkComparisonResultCollection linkComparisonResultCollection = new LinkComparisonResultCollection();
            // Only the first item's id is checked for validity. A deleted second item is not
            // detected here.
            List<int> workitemIds = new List<int>{ WorkItemComparerParams.FirstWorkItem.Id };
            // The server receives a one-element list holding the first item's id. Only a null or
            // empty reply counts as deleted and sends control to the else branch at the end.
            List<int> validWorkitemIds = mPersistenceServer.GetValidWorkItemsIds(workitemIds);
            if (validWorkitemIds != null && validWorkitemIds.Count > 0)
            {
                // Filled only when a first-side link is paired with a non-null second-side link.
                // The lookup in the second loop uses List.Contains, so its cost grows linearly
                // with the number of paired links.
                List<int> seenWorkItemIndex = new List<int>();
                isWorkItemDeleted = false;
                // These empty lists are only starting values. Every branch below reassigns both,
                // possibly to null when the chosen collection on WorkItemComparerParams is null.
                List<LinkInfo> tempFLink = new List<LinkInfo>();
                List<LinkInfo> tempSLink = new List<LinkInfo>();
                //for direct links
                if (WorkItemComparerParams.CompareVersions == true)
                {
                    // Plain version comparison: each side uses its own direct link collection,
                    // with no revision or baseline checks.
                    tempFLink = WorkItemComparerParams.FirstWorkItemDirectLinkInfoCollection;
                    tempSLink = WorkItemComparerParams.SecondWorkItemDirectLinkInfoCollection;
                }
                else
                {
                    // In revision-info-only mode, both sides use the first item's links. Every
                    // link therefore matches itself and comes out as None unless summarizing drops
                    // it.
                    if (WorkItemComparerParams.IsShowRevisionInfoOnly)
                    {
                        // Example: baseline revision 5 and FirstRevisionId 5, with
                        // IsDirectLinksExists true, give both sides
                        // FirstWorkItemDirectLinkInfoCollection. With FirstRevisionId 6, both
                        // sides get FirstWorkItemLinkInfoCollection instead.
                        if ((WorkItemComparerParams.FirstBaselineWorkItemRevisionNumber == WorkItemComparerParams.FirstRevisionId))
                        {
                            // IsDirectLinksExists chooses between the direct and general
                            // first-side lists for both sides at once, so the two sides always
                            // hold the same list in this branch.
                            tempFLink = (WorkItemComparerParams.IsDirectLinksExists) ? WorkItemComparerParams.FirstWorkItemDirectLinkInfoCollection : WorkItemComparerParams.FirstWorkItemLinkInfoCollection;
                            tempSLink = (WorkItemComparerParams.IsDirectLinksExists) ? WorkItemComparerParams.FirstWorkItemDirectLinkInfoCollection : WorkItemComparerParams.FirstWorkItemLinkInfoCollection;
                        }
                        else
                        {
                            tempFLink = WorkItemComparerParams.FirstWorkItemLinkInfoCollection;
                            tempSLink = WorkItemComparerParams.FirstWorkItemLinkInfoCollection;
                        }
                    }
                    else
                    {
                        // The first side uses its direct links only when it sits at the baseline
                        // revision, or when as-of links are explicitly requested. Otherwise it
                        // uses the general link list.
                        if ((WorkItemComparerParams.FirstBaselineWorkItemRevisionNumber == WorkItemComparerParams.FirstRevisionId) || WorkItemComparerParams.UseFirstWiAsofLinks)
                        {
                            // Example: baseline revision 5, FirstRevisionId 8 and
                            // UseFirstWiAsofLinks false select the general list. Setting
                            // UseFirstWiAsofLinks picks the direct list whenever
                            // IsDirectLinksExists is true.
                            tempFLink = (WorkItemComparerParams.IsDirectLinksExists) ? WorkItemComparerParams.FirstWorkItemDirectLinkInfoCollection : WorkItemComparerParams.FirstWorkItemLinkInfoCollection;
                        }
                        else
                        {
                            tempFLink = WorkItemComparerParams.FirstWorkItemLinkInfoCollection;
                        }

                        // The second side falls back to the first side's links when both revisions
                        // equal the baseline revision and a later revision of the second item
                        // exists. UseSecondWiAsofLinks overrides this and takes the second item's
                        // own lists.
                        if (((WorkItemComparerParams.FirstBaselineWorkItemRevisionNumber == WorkItemComparerParams.SecondRevisionId)
                            && (WorkItemComparerParams.FirstBaselineWorkItemRevisionNumber == WorkItemComparerParams.FirstRevisionId) && WorkItemComparerParams.SecondWorkItemOfNextRev.Rev > WorkItemComparerParams.SecondRevisionId)
                            || WorkItemComparerParams.UseSecondWiAsofLinks)
                        {
                            // Reached when the revision test above holds or UseSecondWiAsofLinks
                            // is set. SecondWorkItemOfNextRev must be non-null whenever both
                            // revision equalities hold, since its Rev is then read. Example:
                            // baseline 5, FirstRevisionId 5, SecondRevisionId 5 and next revision
                            // 6 lead to the else branch, which takes the first side's lists. With
                            // SecondRevisionId 6 the test fails, and the second item's own
                            // non-empty direct list, or else its general list, is used.
                            if (WorkItemComparerParams.UseSecondWiAsofLinks)
                            {
                                tempSLink = (WorkItemComparerParams.IsDirectLinksExists) ? WorkItemComparerParams.SecondWorkItemDirectLinkInfoCollection : WorkItemComparerParams.SecondWorkItemLinkInfoCollection;
                            }
                            else
                            {
                                tempSLink = (WorkItemComparerParams.IsDirectLinksExists) ? WorkItemComparerParams.FirstWorkItemDirectLinkInfoCollection : WorkItemComparerParams.FirstWorkItemLinkInfoCollection;
                            }
                        }
                        else if (WorkItemComparerParams.SecondWorkItemDirectLinkInfoCollection != null && WorkItemComparerParams.SecondWorkItemDirectLinkInfoCollection.Count > 0)
                            tempSLink = WorkItemComparerParams.SecondWorkItemDirectLinkInfoCollection;
                        else
                            tempSLink = WorkItemComparerParams.SecondWorkItemLinkInfoCollection;
                    }
                }
                // All related ids from both sides are fetched in one server call. Links whose
                // target cannot be resolved are absent from the dictionary and are skipped
                // silently in both loops.
                List<int> linkedWorkItemsWithIds = GetIdsFromLinks(tempFLink, tempSLink);
                // Get receives the distinct target ids of both sides. An empty array is still sent
                // when neither side has links, and the dictionary is then empty.
                IServerElementBase[] linkedWorkItems = mPersistenceServer.ServerElements.Get(linkedWorkItemsWithIds.ToArray(), true, true, true);
                Dictionary<int, WorkItemInfo> workItemInfoDictionary = GetDictionaryWithWorkItemInfosAndIds(linkedWorkItems);

                // A null first list skips this loop. Every resolvable second-side link then comes
                // out as Added in the loop below.
                if (tempFLink != null)
                {
                    for (int i = 0; i < tempFLink.Count; i++)
                    {
                        LinkInfo tempFLinkInfo = tempFLink[i];
                        if (tempFLinkInfo != null)
                        {
                            if (workItemInfoDictionary.ContainsKey(tempFLinkInfo.RelatedWorkItemId))
                            {

                                WorkItemInfo targetWorkItemInfo = workItemInfoDictionary[tempFLinkInfo.RelatedWorkItemId];
                                // A null info means the id was fetched but conversion produced no
                                // matching WorkItemInfo. The link is then ignored on the first
                                // side.
                                if (targetWorkItemInfo != null)
                                {
                                    // One result object per first-side link. Each branch below
                                    // decides what it holds and whether it is added.
                                    LinkComparisonResult linkComparisonResult = new LinkComparisonResult();
                                    // Links match on related work item id and link type together.
                                    // The same target under a different link type counts as one
                                    // deletion plus one addition.
                                    int tempSLinkIndex = FindLinkIndex(tempSLink,tempFLinkInfo);
                                    if (tempSLinkIndex < 0)
                                    {
                                        // Deleted results describe the first-side link.
                                        // LinkComments comes from the target work item's info, not
                                        // from the link itself.
                                        linkComparisonResult.LinkTypeName = tempFLinkInfo.LinkType;
                                        linkComparisonResult.TargetLinkWorkItemId = tempFLinkInfo.RelatedWorkItemId;
                                        linkComparisonResult.TargetLinkWorkItemInfo = targetWorkItemInfo;
                                        linkComparisonResult.LinkComparisonStatus = LinkComparisonResultEnum.Deleted;
                                        linkComparisonResult.LinkComments = targetWorkItemInfo.Comment;                                        
                                        // Deleted entries are always added, because summarizing
                                        // drops only results whose status is None.
                                        linkComparisonResultCollection.Add(linkComparisonResult);

                                    }
                                    else
                                    {
                                        LinkInfo tempSLinkInfo = tempSLink[tempSLinkIndex];
                                        if (tempSLinkInfo == null)
                                        {
                                            linkComparisonResult.LinkTypeName = tempFLinkInfo.LinkType;
                                            linkComparisonResult.TargetLinkWorkItemId = tempFLinkInfo.RelatedWorkItemId;
                                            linkComparisonResult.TargetLinkWorkItemInfo = targetWorkItemInfo;
                                            linkComparisonResult.LinkComparisonStatus = LinkComparisonResultEnum.Deleted;
                                            linkComparisonResult.LinkComments = targetWorkItemInfo.Comment;
                                            linkComparisonResultCollection.Add(linkComparisonResult);

                                        }
                                        else
                                        {
                                            // If the matched second link's target is not in the
                                            // dictionary, the result keeps its default status and,
                                            // unless summarizing hides it, is added without link
                                            // details.
                                            if (workItemInfoDictionary.ContainsKey(tempSLinkInfo.RelatedWorkItemId))
                                            {
                                                // The match required an equal related id, so this is
                                                // the same dictionary entry as the first-side
                                                // target. The link type also equals the first
                                                // side's, since FindLinkIndex compared it too.
                                                WorkItemInfo targetSLinkInfo = workItemInfoDictionary[tempSLinkInfo.RelatedWorkItemId];
                                                linkComparisonResult.LinkTypeName = tempSLinkInfo.LinkType;
                                                linkComparisonResult.TargetLinkWorkItemId = tempSLinkInfo.RelatedWorkItemId;
                                                linkComparisonResult.TargetLinkWorkItemInfo = targetSLinkInfo;
                                                linkComparisonResult.LinkComparisonStatus = LinkComparisonResultEnum.None;
                                                linkComparisonResult.LinkComments = targetSLinkInfo.Comment;
                                            }
                                            // The matched index is recorded so the second loop
                                            // does not report the same link again as Added.
                                            seenWorkItemIndex.Add(tempSLinkIndex);
                                            // When summarizing, unchanged links are left out; only
                                            // Deleted and Added entries remain.
                                            if ((WorkItemComparerParams.IsSummarize) && linkComparisonResult.LinkComparisonStatus == LinkComparisonResultEnum.None)
                                            {

                                            }
                                            else
                                            {
                                                linkComparisonResultCollection.Add(linkComparisonResult);
                                            }
                                            
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                // Any second-side link not matched above is new in the second version.
                // seenWorkItemIndex holds indices into tempSLink, not work item ids.
                if (tempSLink != null)
                {
                    for (int i = 0; i < tempSLink.Count; i++)
                    {
                        // Example: if the second list holds (8, Related) twice and the first list
                        // once, FindLinkIndex pairs the first-side link with index 0. Index 1
                        // stays unseen and is reported here as Added.
                        if (!seenWorkItemIndex.Contains(i))
                        {
                            LinkInfo tempSLinkInfo = tempSLink[i];
                            if (tempSLinkInfo != null)
                            {
                                // Unresolvable targets produce no Added entry, matching the
                                // handling in the first loop.
                                if (workItemInfoDictionary.ContainsKey(tempSLinkInfo.RelatedWorkItemId))
                                {
                                    // Added results use the second-side link and its target's
                                    // comment, mirroring the Deleted entries of the first loop.
                                    WorkItemInfo targetSLinkInfo = workItemInfoDictionary[tempSLinkInfo.RelatedWorkItemId];
                                    LinkComparisonResult sLinkComparisonResult = new LinkComparisonResult();
                                    sLinkComparisonResult.LinkTypeName = tempSLinkInfo.LinkType;
                                    sLinkComparisonResult.TargetLinkWorkItemId = tempSLinkInfo.RelatedWorkItemId;
                                    sLinkComparisonResult.TargetLinkWorkItemInfo = targetSLinkInfo;
                                    sLinkComparisonResult.LinkComments =targetSLinkInfo.Comment;
                                    sLinkComparisonResult.LinkComparisonStatus = LinkComparisonResultEnum.Added;
                                    linkComparisonResultCollection.Add(sLinkComparisonResult);

                                }
                            }
                        }
                    }
                }
                string collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"] as string;
                string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                // In contextual comparison, links to work items outside the baseline are shown as
                // unchanged, so changes are reported only among baseline members. The collection
                // settings read just above are not used in this loop.
                foreach (LinkComparisonResult res in linkComparisonResultCollection)
                {
                    // The contextual test runs once per result. With the flag off, this loop
                    // changes nothing.
                    if (isContextualLinkComparison)
                    {
                        // allBaselineWorkItemsInfoCollection must be non-null in contextual mode.
                        // Example: with baseline members 10 and 11, an Added link to 12 becomes
                        // None, while an Added link to 11 stays Added.
                        if (!allBaselineWorkItemsInfoCollection.Exists(x => x.WorkItemId == res.TargetLinkWorkItemId))
                        {
                            res.LinkComparisonStatus = LinkComparisonResultEnum.None;
                        }
                    }
                }
            }
            else
            {
                // The out parameter is assigned on both paths. Here no link is compared, and the
                // empty collection created above is returned.
                isWorkItemDeleted = true;
            }

            DebugLogger.LogEnd("WorkItemComparer", "CompareLinks");
            return linkComparisonResultCollection;
        }       

        /// <summary>
        /// List-based link comparison. It needs no server lookup, so TargetLinkWorkItemInfo is
        /// always null in the results. Exceptions are logged and the results gathered so far are
        /// returned. updateRevisedDate is not read.
        /// </summary>
        public LinkComparisonResultCollection CompareLinks(List<LinkInfo> firstWorkitemLinkInfoClooection, List<LinkInfo> secondWorkitemLinkInfoClooection, bool updateRevisedDate = true,
            List<string> mutlipleLinkTypeList=null,List<int> baselineAllWorkItemIds=null,bool isContextualLinkComparison=false)
        {
            // Created outside the try, so the catch path can return the results gathered before a
            // failure.
            LinkComparisonResultCollection linkComparisonResultCollection = new LinkComparisonResultCollection();
            try
            {
                List<int> seenWorkItemIndex = new List<int>();
                // In this overload the ids serve only as a membership list for the checks below.
                // No server fetch is made and no target is resolved.
                List<int> linkedWorkItemsWithIds = GetIdsFromLinks(firstWorkitemLinkInfoClooection, secondWorkitemLinkInfoClooection);
                if (firstWorkitemLinkInfoClooection != null)
                {
                    for (int i = 0; i < firstWorkitemLinkInfoClooection.Count; i++)
                    {
                        LinkInfo tempFLink = firstWorkitemLinkInfoClooection[i];
                        if (tempFLink != null)
                        {
                            // linkedWorkItemsWithIds is built from these same two lists, so this
                            // check passes for every non-null link. It remains as a guard.
                            if (linkedWorkItemsWithIds.Contains(tempFLink.RelatedWorkItemId))
                            {
                                // Stays null because this overload resolves no target details.
                                // Callers get type, id and status only.
                                WorkItemInfo targetWorkItemInfo = null;
                                LinkComparisonResult linkComparisonResult = new LinkComparisonResult();
                                // Matching uses related id and link type together, as in the other
                                // overload.
                                int tempSLinkIndex = FindLinkIndex(secondWorkitemLinkInfoClooection, tempFLink);
                                if (tempSLinkIndex < 0)
                                {
                                    DebugLogger.LogInfo("tempFLink Found " + tempFLink.RelatedWorkItemId.ToString() + " link in collection and marked as deleted");
                                    linkComparisonResult.LinkTypeName = tempFLink.LinkType;
                                    linkComparisonResult.TargetLinkWorkItemId = tempFLink.RelatedWorkItemId;
                                    linkComparisonResult.TargetLinkWorkItemInfo = targetWorkItemInfo;
                                    linkComparisonResult.LinkComparisonStatus = LinkComparisonResultEnum.Deleted;
                                    // Deleted results in this overload carry only the link type,
                                    // target id and status.
                                    linkComparisonResultCollection.Add(linkComparisonResult);
                                }
                                else
                                {
                                    LinkInfo tempSLink = secondWorkitemLinkInfoClooection[tempSLinkIndex];
                                    if (tempSLink == null)
                                    {
                                        DebugLogger.LogInfo("tempSLink is null and " + tempFLink.RelatedWorkItemId.ToString() + " Link marked as deleted");
                                        linkComparisonResult.LinkTypeName = tempFLink.LinkType;
                                        linkComparisonResult.TargetLinkWorkItemId = tempFLink.RelatedWorkItemId;
                                        linkComparisonResult.TargetLinkWorkItemInfo = targetWorkItemInfo;
                                        linkComparisonResult.LinkComparisonStatus = LinkComparisonResultEnum.Deleted;
                                        linkComparisonResultCollection.Add(linkComparisonResult);
                                    }
                                    else if (!linkedWorkItemsWithIds.Contains(tempSLink.RelatedWorkItemId))
                                    {
                                        DebugLogger.LogInfo("Related WorkItem Id is not present in linkedWorkItemsWithIds: " + tempSLink.RelatedWorkItemId);
                                    }
                                    else
                                    {
                                        WorkItemInfo targetSLinkInfo = null;
                                        linkComparisonResult.LinkTypeName = tempSLink.LinkType;
                                        linkComparisonResult.TargetLinkWorkItemId = tempSLink.RelatedWorkItemId;
                                        linkComparisonResult.TargetLinkWorkItemInfo = targetSLinkInfo;
                                        linkComparisonResult.LinkComparisonStatus = LinkComparisonResultEnum.None;
                                        // Recorded before the summarize filter. An unchanged link
                                        // that summarizing hides is therefore still not reported
                                        // as Added by the second loop.
                                        seenWorkItemIndex.Add(tempSLinkIndex);
                                        // Summarizing suppresses unchanged links here, as in the
                                        // other overload.
                                        if ((WorkItemComparerParams.IsSummarize) && linkComparisonResult.LinkComparisonStatus == LinkComparisonResultEnum.None)
                                        {

                                        }
                                        else
                                        {
                                            linkComparisonResultCollection.Add(linkComparisonResult);
                                        }

                                    }
                                }

                            }
                        }
                    }
                }
                // Unpaired second-side links are new in the second version and become Added.
                if (secondWorkitemLinkInfoClooection != null)
                {
                    for (int i = 0; i < secondWorkitemLinkInfoClooection.Count; i++)
                    {
                        if (!seenWorkItemIndex.Contains(i))
                        {
                            LinkInfo tempSLink = secondWorkitemLinkInfoClooection[i];
                            if (tempSLink != null)
                            {
                                // The message is written before the membership check, so it
                                // appears even for a link that the check then skips.
                                DebugLogger.LogInfo("FOR SECOND WORKITEM COLLECTION -- tempSLink is NOT null and " + tempSLink.RelatedWorkItemId.ToString() + " Link marked as Added");
                                if (!linkedWorkItemsWithIds.Contains(tempSLink.RelatedWorkItemId))
                                {
                                    DebugLogger.LogInfo("Related WorkItem Id is not present in linkedWorkItemsWithIds: " + tempSLink.RelatedWorkItemId);
                                }
                                else
                                {
                                    WorkItemInfo targetSLinkInfo = null;
                                    LinkComparisonResult sLinkComparisonResult = new LinkComparisonResult();
                                    sLinkComparisonResult.LinkTypeName = tempSLink.LinkType;
                                    sLinkComparisonResult.TargetLinkWorkItemId = tempSLink.RelatedWorkItemId;
                                    sLinkComparisonResult.TargetLinkWorkItemInfo = targetSLinkInfo;
                                    sLinkComparisonResult.LinkComparisonStatus = LinkComparisonResultEnum.Added;
                                    linkComparisonResultCollection.Add(sLinkComparisonResult);

                                }
                            }
                        }
                    }
                }
                // Only link types listed in the multiple-link-type setting keep their status;
                // every other result is reset to None. With no list configured, every link is
                // reported as unchanged.
                if (mutlipleLinkTypeList != null && mutlipleLinkTypeList.Count > 0)
                {
                    foreach (LinkComparisonResult res in linkComparisonResultCollection)
                    {
                        // Link type names must equal list entries exactly, using case-sensitive
                        // string equality. Example: with the list [Parent, Child], an Added
                        // Related link becomes None. An Added Parent link stays Added unless the
                        // contextual test resets it.
                        if (mutlipleLinkTypeList.Contains(res.LinkTypeName))
                        {
                            if (isContextualLinkComparison)
                            {
                                // A null baselineAllWorkItemIds counts as "not in baseline", so in
                                // contextual mode every listed-type link is reset to None.
                                if (!(baselineAllWorkItemIds!=null && baselineAllWorkItemIds.Exists(x => x == res.TargetLinkWorkItemId)))
                                {
                                    // Example: in contextual mode with baselineAllWorkItemIds [10,
                                    // 11], a Deleted Parent link to 11 stays Deleted, while one to
                                    // 12 is reset to None.
                                    res.LinkComparisonStatus = LinkComparisonResultEnum.None;
                                }
                            }
                        }
                        else
                        {
                            // Unlisted link types are reset even outside contextual mode. Only
                            // listed types can keep a Deleted or Added status.
                            res.LinkComparisonStatus = LinkComparisonResultEnum.None;
                        }
                    }
                }
                else
                {
                    foreach (LinkComparisonResult res in linkComparisonResultCollection)
                    {
                        res.LinkComparisonStatus = LinkComparisonResultEnum.None;
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and not rethrown. The return below hands back whatever was
                // collected before it.
                DebugLogger.LogError(ex);
            }
            return linkComparisonResultCollection;
        }

        /// <summary>
        /// Link comparison for difference reports. It first derives the creation-time flags from
        /// MatchLinkTimeToFileCreationTime, then compares links the same way as CompareLinks.
        /// Unlike CompareLinks, unchanged links are always kept, because the isSummarize argument
        /// is not read.
        /// </summary>
        public LinkComparisonResultCollection CompareLinksForReport(List<string> mutlipleLinkTypeList, bool isSummarize,bool isContextualLinkComparison, List<int> baselineAllWorkItemIds)
        {
            DebugLogger.LogStart("WorkItemComparer", "CompareLinksForReport");
            LinkComparisonResultCollection linkComparisonResultCollection = new LinkComparisonResultCollection();
            // Indices into tempSLink that were paired with a first-side link. The Added loop skips
            // them.
            List<int> seenWorkItemIndex = new List<int>();
            // Each MatchLinkTimeToFileCreationTime value maps to one pair of flags: "AsOf" for a
            // side sets its flag to true, and "Before" sets it to false. Other values leave both
            // flags as they were.
            if (WorkItemComparerParams.MatchLinkTimeToFileCreationTime == MatchLinkTimeToFileCreationTime.CompareBoth)
            {
                // These flags stay set on the shared parameters after this method returns.
                WorkItemComparerParams.CompareFirstWiLinksWithCreationTime = true;
                WorkItemComparerParams.CompareSecondWiLinksWithCreationTime = true;
            }
            else if (WorkItemComparerParams.MatchLinkTimeToFileCreationTime == MatchLinkTimeToFileCreationTime.ComapareFirst)
            {
                WorkItemComparerParams.CompareFirstWiLinksWithCreationTime = true;
                WorkItemComparerParams.CompareSecondWiLinksWithCreationTime = false;
            }
            else if (WorkItemComparerParams.MatchLinkTimeToFileCreationTime == MatchLinkTimeToFileCreationTime.CompareSecond)
            {
                WorkItemComparerParams.CompareFirstWiLinksWithCreationTime = false;
                WorkItemComparerParams.CompareSecondWiLinksWithCreationTime = true;
            }
            else if (WorkItemComparerParams.MatchLinkTimeToFileCreationTime == MatchLinkTimeToFileCreationTime.DonotCompareBoth)
            {
                WorkItemComparerParams.CompareFirstWiLinksWithCreationTime = false;
                WorkItemComparerParams.CompareSecondWiLinksWithCreationTime = false;
            }

            // The first side is chosen by IsDirectLinksExists alone, without the revision and
            // baseline checks that CompareLinks applies.
            List<LinkInfo> tempFLink = (WorkItemComparerParams.IsDirectLinksExists) ? WorkItemComparerParams.FirstWorkItemDirectLinkInfoCollection : WorkItemComparerParams.FirstWorkItemLinkInfoCollection;
            List<LinkInfo> tempSLink = null;
            // The second side's direct links are used only when it is the very same item and
            // revision as the first. Otherwise the general list is used, including whenever the
            // comparison is against the current version.
            if(!WorkItemComparerParams.ComparingWithCurrentVersion && WorkItemComparerParams.IsDirectLinksExists)
            {
                // Example: first item 42 at revision 3 against second item 42 at revision 3 uses
                // the second direct list. Revision 4 on the second side switches to the general
                // list.
                if (WorkItemComparerParams?.FirstWorkItem != null && WorkItemComparerParams.SecondWorkItem != null &&
                    WorkItemComparerParams.FirstWorkItem.Id == WorkItemComparerParams.SecondWorkItem.Id && WorkItemComparerParams.FirstWorkItem.Revision == WorkItemComparerParams.SecondWorkItem.Revision)
                {
                    tempSLink = WorkItemComparerParams.SecondWorkItemDirectLinkInfoCollection;
                }
                else
                {
                    tempSLink = WorkItemComparerParams.SecondWorkItemLinkInfoCollection;
                }
            }
            else
            {
                tempSLink = WorkItemComparerParams.SecondWorkItemLinkInfoCollection;
            }
            // Targets of both sides are fetched together and converted once. Both loops then look
            // them up by id instead of calling the server per link.
            List<int> linkedWorkItemsWithIds = GetIdsFromLinks(tempFLink, tempSLink);
            IServerElementBase[] linkedWorkItems = mPersistenceServer.ServerElements.Get(linkedWorkItemsWithIds.ToArray(),true,true,true);
            Dictionary<int, WorkItemInfo> workItemInfoDictionary = GetDictionaryWithWorkItemInfosAndIds(linkedWorkItems);
            if (tempFLink != null)
            {
                for (int i = 0; i < tempFLink.Count; i++)
                {
                    LinkInfo tempFLinkInfo = tempFLink[i];
                    if (tempFLinkInfo != null)
                    {
                        // A first-side link whose target is not in the dictionary produces no
                        // result at all.
                        if (workItemInfoDictionary.ContainsKey(tempFLinkInfo.RelatedWorkItemId))
                        {
                            
                            WorkItemInfo targetWorkItemInfo = workItemInfoDictionary[tempFLinkInfo.RelatedWorkItemId];
                            LinkComparisonResult linkComparisonResult = new LinkComparisonResult();
                            int tempSLinkIndex = FindLinkIndex(tempSLink, tempFLinkInfo);
                            // Unpaired first-side links are Deleted, and their target info comes
                            // from the dictionary entry.
                            if (tempSLinkIndex < 0)
                            {
                                linkComparisonResult.LinkTypeName = tempFLinkInfo.LinkType;
                                linkComparisonResult.TargetLinkWorkItemId = tempFLinkInfo.RelatedWorkItemId;
                                linkComparisonResult.TargetLinkWorkItemInfo = targetWorkItemInfo;
                                linkComparisonResult.LinkComparisonStatus = LinkComparisonResultEnum.Deleted;
                                linkComparisonResultCollection.Add(linkComparisonResult);


                            }
                            else
                            {
                                LinkInfo tempSLinkInfo = tempSLink[tempSLinkIndex];
                                if (tempSLinkInfo == null)
                                {
                                    linkComparisonResult.LinkTypeName = tempFLinkInfo.LinkType;
                                    linkComparisonResult.TargetLinkWorkItemId = tempFLinkInfo.RelatedWorkItemId;
                                    linkComparisonResult.TargetLinkWorkItemInfo = targetWorkItemInfo;
                                    linkComparisonResult.LinkComparisonStatus = LinkComparisonResultEnum.Deleted;
                                    linkComparisonResultCollection.Add(linkComparisonResult);


                                }
                                else
                                {
                                    // A matched second link whose target cannot be resolved is
                                    // dropped entirely, and its index is not marked as seen. It
                                    // can therefore reappear as Added in the next loop only if its
                                    // target resolves, which it cannot, so it is omitted.
                                    if (workItemInfoDictionary.ContainsKey(tempSLinkInfo.RelatedWorkItemId))
                                    {
                                        WorkItemInfo targetSLinkInfo = workItemInfoDictionary[tempSLinkInfo.RelatedWorkItemId];
                                        linkComparisonResult.LinkTypeName = tempSLinkInfo.LinkType;
                                        linkComparisonResult.TargetLinkWorkItemId = tempSLinkInfo.RelatedWorkItemId;
                                        linkComparisonResult.TargetLinkWorkItemInfo = targetSLinkInfo;
                                        linkComparisonResult.LinkComparisonStatus = LinkComparisonResultEnum.None;
                                        // The index is marked seen only here, after the
                                        // second-side target has resolved.
                                        seenWorkItemIndex.Add(tempSLinkIndex);
                                        if (linkComparisonResult.LinkComparisonStatus == LinkComparisonResultEnum.None)
                                        {

                                            // Unchanged links are kept here whatever the summarize
                                            // setting is.
                                            linkComparisonResultCollection.Add(linkComparisonResult);
                                        }
                                    }


                                }
                            }

                        }
                    }
                }
            }
            // Remaining second-side links become Added, but only when their target resolves.
            if (tempSLink != null)
            {
                for (int i = 0; i < tempSLink.Count; i++)
                {
                    if (!seenWorkItemIndex.Contains(i))
                    {
                        LinkInfo tempSLinkInfo = tempSLink[i];
                        if (tempSLinkInfo != null)
                        {
                            if (workItemInfoDictionary.ContainsKey(tempSLinkInfo.RelatedWorkItemId))
                            {
                                WorkItemInfo targetSLinkInfo = workItemInfoDictionary[tempSLinkInfo.RelatedWorkItemId];
                                LinkComparisonResult sLinkComparisonResult = new LinkComparisonResult();
                                sLinkComparisonResult.LinkTypeName = tempSLinkInfo.LinkType;
                                sLinkComparisonResult.TargetLinkWorkItemId = tempSLinkInfo.RelatedWorkItemId;
                                sLinkComparisonResult.TargetLinkWorkItemInfo = targetSLinkInfo;
                                sLinkComparisonResult.LinkComparisonStatus = LinkComparisonResultEnum.Added;
                                linkComparisonResultCollection.Add(sLinkComparisonResult);
                            }

                        }
                    }
                }
            }

            // Same type filter and contextual filter as the list-based overload, applied here to
            // the resolved results.
            if (mutlipleLinkTypeList != null && mutlipleLinkTypeList.Count > 0)
            {
                foreach (LinkComparisonResult res in linkComparisonResultCollection)
                {
                    if (mutlipleLinkTypeList.Contains(res.LinkTypeName))
                    {
                        // Contextual mode resets listed-type results whose target is not among the
                        // baseline ids, so only changes among baseline members remain.
                        if (isContextualLinkComparison)
                        {
                            // baselineAllWorkItemIds must be non-null in contextual mode here.
                            // Unlike the list-based overload, this code has no null check.
                            if(!(baselineAllWorkItemIds.Exists(x=>x==res.TargetLinkWorkItemId)))
                            {
                                res.LinkComparisonStatus = LinkComparisonResultEnum.None;
                            }
                        }
                    }
                    else
                    {
                        res.LinkComparisonStatus = LinkComparisonResultEnum.None;
                    }
                }
            }
            else
            {
                foreach (LinkComparisonResult res in linkComparisonResultCollection)
                {
                    res.LinkComparisonStatus = LinkComparisonResultEnum.None;
                }
            }
            DebugLogger.LogEnd("WorkItemComparer", "CompareLinksForReport");
            return linkComparisonResultCollection;
        }

        /// <summary>
        /// Lists the first item's links as unchanged, for items that exist on only one side.
        /// tempFLink must not be null, because the loop reads its Count directly. A failure on one
        /// link is logged and the loop continues with the next.
        /// </summary>
        public LinkComparisonResultCollection CompareLinksForReportWhenNoChange()
        {
            LinkComparisonResultCollection linkComparisonResultCollection = new LinkComparisonResultCollection();
            List<LinkInfo> tempFLink = (WorkItemComparerParams.IsDirectLinksExists) ? WorkItemComparerParams.FirstWorkItemDirectLinkInfoCollection : WorkItemComparerParams.FirstWorkItemLinkInfoCollection;            
            // An empty second list makes GetIdsFromLinks return only the first side's targets.
            List<int> linkedWorkItemsWithIds = GetIdsFromLinks(tempFLink, new List<LinkInfo>());
            IServerElementBase[] linkedWorkItems = mPersistenceServer.ServerElements.Get(linkedWorkItemsWithIds.ToArray(), true, true, true);
            Dictionary<int, WorkItemInfo> workItemInfoDictionary = GetDictionaryWithWorkItemInfosAndIds(linkedWorkItems);
            for (int i = 0; i < tempFLink.Count; i++)
            {
                // The try sits inside the loop, so one failing link is logged and the remaining
                // links are still processed.
                try
                {
                    var tempFLinkInfo = tempFLink[i];
                    if (tempFLinkInfo == null)
                        continue;

                    if (workItemInfoDictionary != null && workItemInfoDictionary.ContainsKey(tempFLinkInfo.RelatedWorkItemId))
                    {
                        WorkItemInfo targetWorkItemInfo = workItemInfoDictionary[tempFLinkInfo.RelatedWorkItemId];
                        LinkComparisonResult linkComparisonResult = new LinkComparisonResult();
                        linkComparisonResult.LinkTypeName = tempFLinkInfo.LinkType;
                        linkComparisonResult.TargetLinkWorkItemId = tempFLinkInfo.RelatedWorkItemId;
                        linkComparisonResult.TargetLinkWorkItemInfo = targetWorkItemInfo;
                        // Every result here is None, so this method never turns the overall report
                        // status into Change.
                        linkComparisonResult.LinkComparisonStatus = LinkComparisonResultEnum.None;
                        linkComparisonResultCollection.Add(linkComparisonResult);                                                  
                    }
                    else
                    {
                        // Unresolvable targets are logged by id and left out of the result.
                        DebugLogger.LogInfo(string.Concat("Related WorkItem Id is not Exists in Dictionary = ", tempFLinkInfo.RelatedWorkItemId));
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                }
            }
            
            return linkComparisonResultCollection;
        }

        /// <summary>
        /// Maps each fetched work item id to its WorkItemInfo. Duplicate ids keep the first entry.
        /// An id without a converted info maps to null, and callers that check only ContainsKey can
        /// receive that null.
        /// </summary>
        private Dictionary<int, WorkItemInfo> GetDictionaryWithWorkItemInfosAndIds(IServerElementBase[] linkedWorkItems,bool updateRevisedDate=true)
        {
            Dictionary<int, WorkItemInfo> workItemInfoDictionary = new Dictionary<int, WorkItemInfo>();
            WorkItemInfoCollection workItemInfoCollection = new WorkItemInfoCollection();
            // ServerElementFetchLevel.BasicProps keeps conversion light; link results need only
            // title, type, state and similar details.
            BalCommonUtility.ConvertToWorkItemInfo(linkedWorkItems, workItemInfoCollection, null, null,
                ServerElementFetchLevel.BasicProps, true, null, false, updateRevisedDate);
            // linkedWorkItems must be non-null, since Length is read. Elements that are not
            // IServerElement are skipped.
            for (int i = 0; i < linkedWorkItems.Length; i++)
            {
                IServerElement workItem = linkedWorkItems[i] as IServerElement;
                if (workItem != null)
                {
                    if (!workItemInfoDictionary.ContainsKey(workItem.Id))
                    {
                        // Find scans the converted collection once for each element, so the work
                        // grows with the square of the fetched count.
                        WorkItemInfo matchedWorkItemInfo = workItemInfoCollection.Find(
                            delegate (WorkItemInfo workItemInfo)
                            {
                                return workItemInfo.WorkItemId == workItem.Id;

                            }

                            );
                        // The stored value may be null when conversion produced no info with this
                        // id.
                        workItemInfoDictionary.Add(workItem.Id, matchedWorkItemInfo);
                    }

                }
            }
            return workItemInfoDictionary;
        }
        /// <summary>
        /// Builds a WorkItemInfo from the first element whose id matches. When nothing matches, it
        /// returns an empty WorkItemInfo rather than null.
        /// </summary>
        private WorkItemInfo GetWorkItemInfo(int wiID, IList<IServerElement> linkedWorkItems)
        {
            // Returned unchanged when nothing matches, so callers receive a WorkItemInfo holding
            // default values.
            WorkItemInfo workItemInfo = new WorkItemInfo();
            // linkedWorkItems must be non-null. Null entries are skipped, and the first id match
            // ends the scan.
            for (int i = 0; i < linkedWorkItems.Count; i++)
            {
                IServerElement wi = linkedWorkItems[i];
                if (wi != null && wi.Id == wiID)
                {
                    workItemInfo.WorkItemId = wi.Id;
                    workItemInfo.WorkItemTitle = wi.Title;
                    workItemInfo.WorkItemType = wi.Type;
                    workItemInfo.RevisionNumber = wi.Revision;
                    workItemInfo.State = wi.State;
                    break;
                }
            }
            return workItemInfo;
        }
        /// <summary>
        /// Returns distinct related ids, first list then second, preserving first-seen order. Null
        /// lists and null entries are skipped. Contains on a List makes this quadratic in the
        /// number of links.
        /// </summary>
        private List<int> GetIdsFromLinks(List<LinkInfo> firstWILinks, List<LinkInfo> secondWILinks)
        {
            // Example: first [(5, Parent), (7, Child)] and second [(7, Related), (9, Parent)] give
            // [5, 7, 9]. Id 7 is kept once, at its first position.
            List<int> workItemIdsList = new List<int>();
            if (firstWILinks != null)
            {
                for (int i = 0; i < firstWILinks.Count; i++)
                {
                    LinkInfo tempFLinkInfo = firstWILinks[i];
                    if (tempFLinkInfo != null)
                    {
                        // Contains keeps the list in first-seen order and drops repeats.
                        if (!workItemIdsList.Contains(tempFLinkInfo.RelatedWorkItemId))
                        {
                            workItemIdsList.Add(tempFLinkInfo.RelatedWorkItemId);
                        }
                    }
                }
            }
            if (secondWILinks != null)
            {
                for (int i = 0; i < secondWILinks.Count; i++)
                {
                    LinkInfo tempSLinkInfo = secondWILinks[i];
                    if (tempSLinkInfo != null)
                    {
                        if (!workItemIdsList.Contains(tempSLinkInfo.RelatedWorkItemId))
                        {
                            workItemIdsList.Add(tempSLinkInfo.RelatedWorkItemId);
                        }
                    }
                }
            }
            return workItemIdsList;
        }
        /// <summary>
        /// Returns the index of the first link with the same target id and link type, or -1 if
        /// there is none or either argument is null. Duplicate links in a list all match the first
        /// occurrence.
        /// </summary>
        private int FindLinkIndex(List<LinkInfo> linkList, LinkInfo link)
        {
            // Example: list [(3, Parent), (3, Child)] and link (3, Child) give 1. Link (3,
            // Related) gives -1.
            int index = -1;
            if (linkList != null)
            {
                for (int i = 0; i < linkList.Count; i++)
                {
                    LinkInfo tempLinkInfo = linkList[i];
                    if (tempLinkInfo != null && link != null)
                    {
                        // LinkType is compared with string ==, which is ordinal and
                        // case-sensitive, so types that differ only in letter case do not match.
                        if (tempLinkInfo.RelatedWorkItemId == link.RelatedWorkItemId && tempLinkInfo.LinkType == link.LinkType)
                        {
                            index = i;
                            break;
                        }
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Compares attachments by URI for the comparison view. isWorkItemDeleted reports a first
        /// item whose id is no longer valid. Both items' Attachments must be non-null, as they are
        /// read directly. tzoffset is not read.
        /// </summary>
        public AttachmentComparisonResultCollection CompareAttachments(out bool isWorkItemDeleted, float tzoffset = 0)
        {
            // Created first, so the deleted path returns an empty, non-null collection.
            AttachmentComparisonResultCollection attachmentComparisonResultCollection = new AttachmentComparisonResultCollection();
            List<int> workitemIds = new List<int> { WorkItemComparerParams.FirstWorkItem.Id };
            List<int> validWorkitemIds = mPersistenceServer.GetValidWorkItemsIds(workitemIds);
            if (validWorkitemIds != null && validWorkitemIds.Count > 0)
            {
                // Positions in tempSAttachment already paired with a first-side attachment. The
                // Added loop skips them.
                List<int> seenAttachmentIndex = new List<int>();
                isWorkItemDeleted = false;
                IServerElementAttachmentCollection tempFAttachment = WorkItemComparerParams.FirstWorkItem.Attachments;
                IServerElementAttachmentCollection tempSAttachment = WorkItemComparerParams.SecondWorkItem.Attachments;

                // Each first-side attachment is looked up on the second side by URI.
                for (int i = 0; i < tempFAttachment.Count; i++)
                {
                    IServerElementAttachment tempFAttachmentInfo = tempFAttachment[i];
                    if (tempFAttachmentInfo != null)
                    {
                        
                            AttachmentComparisonResult attachmentComparisonResult = new AttachmentComparisonResult();
                            int tempSAttachmentIndex = FindAttachmentIndex(tempSAttachment, tempFAttachmentInfo);
                            // An attachment missing on the second side is Deleted and is described
                            // from the first side.
                            if (tempSAttachmentIndex < 0)
                            {
                                attachmentComparisonResult.AttachmentName = tempFAttachmentInfo.Name;
                                attachmentComparisonResult.AttachmentUri = tempFAttachmentInfo.Uri.ToString();
                                attachmentComparisonResult.AttachmentComments = tempFAttachmentInfo.Comment;
                                // The size is formatted through CommonUtility.SizeSuffix. The
                                // attached time is written with the invariant culture, so its text
                                // does not depend on the server locale.
                                attachmentComparisonResult.AttachmentSize = CommonUtility.SizeSuffix(tempFAttachmentInfo.Length, 0);
                                attachmentComparisonResult.AttachmentDate = tempFAttachmentInfo.AttachedTimeUtc.ToString(CultureInfo.InvariantCulture);
                                attachmentComparisonResult.AttachmentComparisonStatus = AttachmentComparisonResultEnum.Deleted;
                                attachmentComparisonResultCollection.Add(attachmentComparisonResult);

                            }
                            else
                            {
                                IServerElementAttachment tempSAttachmentInfo = tempSAttachment[tempSAttachmentIndex];
                                if (tempSAttachmentInfo == null)
                                {
                                    attachmentComparisonResult.AttachmentName = tempFAttachmentInfo.Name;
                                    attachmentComparisonResult.AttachmentUri = tempFAttachmentInfo.Uri.ToString();
                                    attachmentComparisonResult.AttachmentComments = tempFAttachmentInfo.Comment;
                                    attachmentComparisonResult.AttachmentSize = CommonUtility.SizeSuffix(tempFAttachmentInfo.Length, 0);
                                    attachmentComparisonResult.AttachmentDate = tempFAttachmentInfo.AttachedTimeUtc.ToString(CultureInfo.InvariantCulture);
                                    attachmentComparisonResult.AttachmentComparisonStatus = AttachmentComparisonResultEnum.Deleted;
                                    attachmentComparisonResultCollection.Add(attachmentComparisonResult);

                                }
                                else
                                {
                                    // Paired attachments are described from the second side, so an
                                    // attachment renamed under the same URI shows its new name.
                                    attachmentComparisonResult.AttachmentName = tempSAttachmentInfo.Name;
                                    attachmentComparisonResult.AttachmentUri = tempSAttachmentInfo.Uri.ToString();
                                    attachmentComparisonResult.AttachmentComments = tempSAttachmentInfo.Comment;
                                    attachmentComparisonResult.AttachmentSize = CommonUtility.SizeSuffix(tempSAttachmentInfo.Length, 0);
                                    attachmentComparisonResult.AttachmentDate = tempSAttachmentInfo.AttachedTimeUtc.ToString(CultureInfo.InvariantCulture);
                                    // Updated or None is decided only when both sides are the same
                                    // work item. For different items the status stays at its
                                    // default value, and the result is still added.
                                    if (WorkItemComparerParams.FirstWorkItem.Id == WorkItemComparerParams.SecondWorkItem.Id)
                                    {
                                        // A newer LastWriteTime on the second side marks the
                                        // attachment Updated. An equal or older time counts as
                                        // unchanged.
                                        if (tempFAttachmentInfo.LastWriteTime < tempSAttachmentInfo.LastWriteTime)
                                        {
                                            // Example: a second-side write time one minute later
                                            // gives Updated. Identical times give None.
                                            attachmentComparisonResult.AttachmentComparisonStatus = AttachmentComparisonResultEnum.Updated;
                                        }
                                        else
                                        {
                                            attachmentComparisonResult.AttachmentComparisonStatus = AttachmentComparisonResultEnum.None;
                                        }
                                    }
                                    // Recorded before the summarize filter, so a hidden unchanged
                                    // attachment is not reported again as Added.
                                    seenAttachmentIndex.Add(tempSAttachmentIndex);
                                    if ((WorkItemComparerParams.IsSummarize) && attachmentComparisonResult.AttachmentComparisonStatus == AttachmentComparisonResultEnum.None)
                                    {

                                    }
                                    else
                                    {
                                        attachmentComparisonResultCollection.Add(attachmentComparisonResult);
                                    }    
                                }
                            }
                        
                    }
                }
                // Every second-side attachment not paired above is reported as Added.
                for (int i = 0; i < tempSAttachment.Count; i++)
                {
                    if (!seenAttachmentIndex.Contains(i))
                    {
                        IServerElementAttachment tempSAttachmentInfo = tempSAttachment[i];
                        if (tempSAttachmentInfo != null)
                        {
                            AttachmentComparisonResult attachmentComparisonResult = new AttachmentComparisonResult();
                            attachmentComparisonResult.AttachmentName = tempSAttachmentInfo.Name;
                            attachmentComparisonResult.AttachmentUri = tempSAttachmentInfo.Uri.ToString();
                            attachmentComparisonResult.AttachmentComments = tempSAttachmentInfo.Comment;
                            attachmentComparisonResult.AttachmentSize = CommonUtility.SizeSuffix(tempSAttachmentInfo.Length, 0);
                            attachmentComparisonResult.AttachmentDate = tempSAttachmentInfo.AttachedTimeUtc.ToString(CultureInfo.InvariantCulture);
                            attachmentComparisonResult.AttachmentComparisonStatus = AttachmentComparisonResultEnum.Added;
                            attachmentComparisonResultCollection.Add(attachmentComparisonResult);
                        }
                    }
                }
            }
            else
            {
                // No attachment is compared. isWorkItemDeleted is set, and the empty collection is
                // returned.
                isWorkItemDeleted = true;
            }

            return attachmentComparisonResultCollection;
        }
        /// <summary>
        /// Report variant of CompareAttachments. It has no validity check and omits comments and
        /// size from each result.
        /// </summary>
        public AttachmentComparisonResultCollection CompareAttachmentsForReport()
        {
            AttachmentComparisonResultCollection attachmentComparisonResultCollection = new AttachmentComparisonResultCollection();

            List<int> seenAttachmentIndex = new List<int>();

            // Both Attachments collections must be non-null, since their Count is read directly.
            IServerElementAttachmentCollection tempFAttachment = WorkItemComparerParams.FirstWorkItem.Attachments;
            IServerElementAttachmentCollection tempSAttachment = WorkItemComparerParams.SecondWorkItem.Attachments;

            for (int i = 0; i < tempFAttachment.Count; i++)
            {
                IServerElementAttachment tempFAttachmentInfo = tempFAttachment[i];
                if (tempFAttachmentInfo != null)
                {

                    AttachmentComparisonResult attachmentComparisonResult = new AttachmentComparisonResult();
                    // Matching uses the URI only, as in CompareAttachments.
                    int tempSAttachmentIndex = FindAttachmentIndex(tempSAttachment, tempFAttachmentInfo);
                    if (tempSAttachmentIndex < 0)
                    {
                        attachmentComparisonResult.AttachmentName = tempFAttachmentInfo.Name;
                        attachmentComparisonResult.AttachmentUri = tempFAttachmentInfo.Uri.ToString();
                        attachmentComparisonResult.AttachmentDate = tempFAttachmentInfo.AttachedTimeUtc.ToString(CultureInfo.InvariantCulture);
                        attachmentComparisonResult.AttachmentComparisonStatus = AttachmentComparisonResultEnum.Deleted;
                        attachmentComparisonResultCollection.Add(attachmentComparisonResult);

                    }
                    else
                    {
                        IServerElementAttachment tempSAttachmentInfo = tempSAttachment[tempSAttachmentIndex];
                        if (tempSAttachmentInfo == null)
                        {
                            attachmentComparisonResult.AttachmentName = tempFAttachmentInfo.Name;
                            attachmentComparisonResult.AttachmentUri = tempFAttachmentInfo.Uri.ToString();
                            attachmentComparisonResult.AttachmentDate = tempFAttachmentInfo.AttachedTimeUtc.ToString(CultureInfo.InvariantCulture);
                            attachmentComparisonResult.AttachmentComparisonStatus = AttachmentComparisonResultEnum.Deleted;
                            attachmentComparisonResultCollection.Add(attachmentComparisonResult);
                        }
                        else
                        {
                            
                            attachmentComparisonResult.AttachmentName = tempSAttachmentInfo.Name;
                            attachmentComparisonResult.AttachmentUri = tempSAttachmentInfo.Uri.ToString();
                            attachmentComparisonResult.AttachmentDate = tempSAttachmentInfo.AttachedTimeUtc.ToString(CultureInfo.InvariantCulture);
                            // The status is set only when both sides have the same work item id.
                            // Otherwise the result keeps the status its constructor gives.
                            if (WorkItemComparerParams.FirstWorkItem.Id == WorkItemComparerParams.SecondWorkItem.Id)
                            {
                                if (tempFAttachmentInfo.LastWriteTime < tempSAttachmentInfo.LastWriteTime)
                                {
                                    attachmentComparisonResult.AttachmentComparisonStatus = AttachmentComparisonResultEnum.Updated;
                                }
                                else
                                {
                                    attachmentComparisonResult.AttachmentComparisonStatus = AttachmentComparisonResultEnum.None;
                                }
                            }
                            // Marked before the summarize filter, as in CompareAttachments.
                            seenAttachmentIndex.Add(tempSAttachmentIndex);
                            if ((WorkItemComparerParams.IsSummarize) && attachmentComparisonResult.AttachmentComparisonStatus == AttachmentComparisonResultEnum.None)
                            {

                            }
                            else
                            {
                                attachmentComparisonResultCollection.Add(attachmentComparisonResult);
                            }
                        }
                    }

                }
            }
            // Unpaired second-side attachments become Added.
            for (int i = 0; i < tempSAttachment.Count; i++)
            {
                if (!seenAttachmentIndex.Contains(i))
                {
                    IServerElementAttachment tempSAttachmentInfo = tempSAttachment[i];
                    if (tempSAttachmentInfo != null)
                    {
                        AttachmentComparisonResult attachmentComparisonResult = new AttachmentComparisonResult();
                        attachmentComparisonResult.AttachmentName = tempSAttachmentInfo.Name;
                        attachmentComparisonResult.AttachmentUri = tempSAttachmentInfo.Uri.ToString();
                        attachmentComparisonResult.AttachmentDate = tempSAttachmentInfo.AttachedTimeUtc.ToString(CultureInfo.InvariantCulture);
                        attachmentComparisonResult.AttachmentComparisonStatus = AttachmentComparisonResultEnum.Added;
                        attachmentComparisonResultCollection.Add(attachmentComparisonResult);
                    }
                }
            }




            return attachmentComparisonResultCollection;
        }

        /// <summary>
        /// Lists the first item's attachments as unchanged, for one-sided items or items with no
        /// change. Any exception is logged and the partial list is returned.
        /// </summary>
        public AttachmentComparisonResultCollection CompareAttachmentsForReportWhenNoChange()
        {
            AttachmentComparisonResultCollection attachmentComparisonResultCollection = new AttachmentComparisonResultCollection();
            try
            {
                // Only the first item's attachments are read. The second item is not consulted.
                IServerElementAttachmentCollection tempFAttachment = WorkItemComparerParams.FirstWorkItem.Attachments;
                
                for (int i = 0; i < tempFAttachment.Count; i++)
                {
                    IServerElementAttachment tempFAttachmentInfo = tempFAttachment[i];
                    if (tempFAttachmentInfo != null)
                    {

                        AttachmentComparisonResult attachmentComparisonResult = new AttachmentComparisonResult();
                        attachmentComparisonResult.AttachmentName = tempFAttachmentInfo.Name;
                        attachmentComparisonResult.AttachmentUri = tempFAttachmentInfo.Uri.ToString();
                        attachmentComparisonResult.AttachmentDate = tempFAttachmentInfo.AttachedTimeUtc.ToString(CultureInfo.InvariantCulture);
                        // Every entry is None, so attachments never mark the item changed on this
                        // path.
                        attachmentComparisonResult.AttachmentComparisonStatus = AttachmentComparisonResultEnum.None;
                        attachmentComparisonResultCollection.Add(attachmentComparisonResult);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return attachmentComparisonResultCollection;
        }

        /// <summary>
        /// Attachments match by URI only; the name and size may differ. This uses reference
        /// equality on Uri unless Uri overloads ==, which System.Uri does, so equal URIs match.
        /// Null entries in attachmentList are not skipped.
        /// </summary>
        private int FindAttachmentIndex(IServerElementAttachmentCollection attachmentList, IServerElementAttachment attachment)
        {
            int index = -1;
            // attachmentList and attachment must be non-null, and the first URI match wins.
            for (int i = 0; i < attachmentList.Count; i++)
            {
                // Example: an attachment renamed between versions but kept at the same URI is
                // paired. A re-uploaded file with a new URI shows as one Deleted and one Added.
                if (attachmentList[i].Uri == attachment.Uri)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }
        /// <summary>
        /// Compares every property for the comparison view. Values are HTML-encoded, dates are
        /// formatted with the collection's pattern, and identity values are replaced by display
        /// names. isCompareProperties and componentName are not read.
        /// </summary>
        public FieldComparisonResultCollection CompareFields(bool isCompareProperties, bool isShowAllFields, string componentName, WorkItemPropertiesCollection layoutProperties, float tzoffset = 0)
        {
            DebugLogger.LogStart("##--WorkItemComparer", "CompareFields");
            FieldComparisonResultCollection fieldComparisonResultCollection = new FieldComparisonResultCollection();
            // Positions in tempSField paired with a first-side field. Fields left unpaired are
            // reported by the second loop.
            List<int> seenFieldIndex = new List<int>();
            IServerElementPropertyCollection tempFField = WorkItemComparerParams.FirstWorkItem.Properties;
            IServerElementPropertyCollection tempSField = WorkItemComparerParams.SecondWorkItem.Properties;
            // The collection name and id select the date pattern, the time-stamp display setting
            // and the UTC setting read just below.
            string collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"] as string;
            string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
            string formattedPatternDate = CommonUtility.GetDateTimePattern(collectionId, collectionName);
            var timeIsShowingSetting = CommonUtility.GetTimeStampShowSetting(collectionId,collectionName);
            var isUtcApplySetting = CommonUtility.GetUtcApplySetting(collectionId,collectionName);
            // With the UTC setting on, dates are shown without the caller's offset.
            if (isUtcApplySetting)
            {
                tzoffset = 0;
            }
            // tempFField and tempSField must be non-null, since their Count is read directly.
            for (int i = 0; i < tempFField.Count; i++)
            {
                // Created before the filters, so a field that a filter skips simply discards it.
                var comparisonResult = new FieldComparisonResult();
                IServerElementProperty tempFFieldInfo = tempFField[i];
                if (tempFFieldInfo != null)
                {
                    if (!String.IsNullOrEmpty(tempFFieldInfo.Name))
                    {
                        // The per-collection show/hide setting removes a field only when it is
                        // exactly "false". A null or empty setting shows the field.
                        string show_HideField = Utility.ShowHideField(tempFFieldInfo.Name,collectionId);
                        if (!String.IsNullOrEmpty(show_HideField))
                        {
                            if (show_HideField == "false")
                            {
                                // A field hidden by the setting is not marked seen. Its
                                // second-side partner therefore reaches the second loop, which
                                // applies the show/hide setting to that field's own name.
                                continue;
                            }
                        }
                    }
                    // This condition reads inverted: with isShowAllFields false every field
                    // passes, and with it true only fields present in layoutProperties pass.
                    // layoutProperties must be non-null whenever isShowAllFields is true.
                    if (!isShowAllFields || layoutProperties.Exists(delegate (WorkItemProperties prop) { return prop.ReferenceName == tempFFieldInfo.ReferenceName; }))
                    {
                        // Identity values are replaced before date handling and encoding, so the
                        // encoded text shows the display name. If the lookup fails, the
                        // IdentityRef object stays, and its ToString text is encoded below.
                        if (tempFFieldInfo.Value is Microsoft.VisualStudio.Services.WebApi.IdentityRef) 
                        {
                            // GetTfsUserByWIFieldProperty resolves the identity. A false return
                            // leaves the value as it was.
                            if (mPersistenceServer.GetTfsUserByWIFieldProperty(tempFFieldInfo.Value, out TfsUserInfo tfsUserInfoFirst))
                            {
                                // The identity is replaced in place on the property object, so
                                // later readers of this property see the display name instead of
                                // the IdentityRef.
                                tempFFieldInfo.Value = tfsUserInfoFirst.DisplayName;
                            }
                        }
                        DebugLogger.LogDebug("Field reference name:" + tempFFieldInfo.ReferenceName);
                        DebugLogger.LogDebug("Field name:" + tempFFieldInfo.Name);
                        // Stays null for non-date or null values, which sends the value down the
                        // HTML-encoding path.
                        object timeToShow = null;
                        // FieldType must equal the text DateTime exactly. Other types are shown as
                        // encoded text.
                        if (tempFFieldInfo.FieldType == "DateTime" && tempFFieldInfo.Value != null)
                        {
                            // The Kind of the converted value goes to GetIsDateToUtcApplyValue.
                            // Its answer goes to the formatter together with the pattern, the
                            // offset and the time-stamp setting.
                            var tempFieldInfoDateTimeValue = Convert.ToDateTime(tempFFieldInfo.Value);
                            var isUtc = CommonUtility.GetIsDateToUtcApplyValue(tempFieldInfoDateTimeValue.Kind);
                            timeToShow = CommonUtility.GetFormattedDateTimePattern(tempFieldInfoDateTimeValue, formattedPatternDate, tzoffset, isUtc, timeIsShowingSetting);
                        }
                        if (timeToShow != null)
                        {
                            comparisonResult.FieldFirstValue = timeToShow;
                        }
                        else
                        { 
                            if (tempFFieldInfo.Value != null)
                            {
                                // Encoding shows markup as text. Example: <b>x</b> becomes
                                // &lt;b&gt;x&lt;/b&gt;. A null value leaves the first value unset.
                                comparisonResult.FieldFirstValue = System.Net.WebUtility.HtmlEncode(tempFFieldInfo.Value.ToString());
                            }

                        }
                        comparisonResult.FieldName = tempFFieldInfo.Name;
                        comparisonResult.FieldReferenceName = tempFFieldInfo.ReferenceName;
                        // The type comes from the layout, so it is empty when layoutProperties is
                        // null or lacks the field. An empty type never takes the Html diff branch
                        // below.
                        comparisonResult.FieldType = GetFieldType(layoutProperties, tempFFieldInfo.ReferenceName);
                        //FOR DETECTING CHANGED, DELTED, ADDED, UPDATED FIELDS
                        int tempSFieldIndex = FindFieldIndex(tempSField, tempFFieldInfo);
                        // A field missing on the second side is NotApplicable rather than Deleted.
                        // Summaries drop NotApplicable and None alike.
                        if (tempSFieldIndex < 0)
                        {
                            // The status is fixed just above, so with summarizing on this result
                            // is always dropped.
                            comparisonResult.FieldComparisonStatus = ComparisonResultEnum.NotApplicable;
                            if ((WorkItemComparerParams.IsSummarize) && (comparisonResult.FieldComparisonStatus == ComparisonResultEnum.NotApplicable || comparisonResult.FieldComparisonStatus == ComparisonResultEnum.None))
                            {

                            }
                            else
                            {
                                fieldComparisonResultCollection.Add(comparisonResult);
                            }
                        }
                        else
                        {
                            IServerElementProperty tempSFieldInfo = null;
                            // The index comes from FindFieldIndex on this same collection, so it
                            // is always in range. The null check on the element is what actually
                            // matters.
                            if (tempSField[tempSFieldIndex] != null && tempSField.Count > tempSFieldIndex)
                                tempSFieldInfo = tempSField[tempSFieldIndex];

                            if (tempSFieldInfo == null)
                            {
                                comparisonResult.FieldComparisonStatus = ComparisonResultEnum.NotApplicable;
                                if ((WorkItemComparerParams.IsSummarize) && (comparisonResult.FieldComparisonStatus == ComparisonResultEnum.NotApplicable || comparisonResult.FieldComparisonStatus == ComparisonResultEnum.None))
                                {

                                }
                                else
                                {
                                    fieldComparisonResultCollection.Add(comparisonResult);
                                }
                            }
                            else
                            {
                                // Second-side dates use the same pattern, offset and settings as
                                // the first side, so equal instants show equal text.
                                object secondTimeToShow = null;
                                if (tempSFieldInfo.FieldType == "DateTime" && tempSFieldInfo.Value != null)
                                {
                                    var tempSFieldInfoDateTimeValue = Convert.ToDateTime(tempSFieldInfo.Value);
                                        var isUtc = CommonUtility.GetIsDateToUtcApplyValue(tempSFieldInfoDateTimeValue.Kind);
                                        secondTimeToShow = CommonUtility.GetFormattedDateTimePattern(tempSFieldInfoDateTimeValue, formattedPatternDate, tzoffset, isUtc, timeIsShowingSetting);
                                }

                                if (tempSFieldInfo.Value is Microsoft.VisualStudio.Services.WebApi.IdentityRef) 
                                {
                                    if (mPersistenceServer.GetTfsUserByWIFieldProperty(tempSFieldInfo.Value, out TfsUserInfo tfsUserInfoSecond))
                                    {
                                        tempSFieldInfo.Value = tfsUserInfoSecond.DisplayName;
                                    }
                                }
                                if (secondTimeToShow != null)
                                {
                                    comparisonResult.FieldSecondValue = secondTimeToShow;
                                }
                                else
                                {
                                    if (tempSFieldInfo.Value != null)
                                    {
                                        // A null second value leaves the second value unset, while
                                        // the status below still compares it as empty text.
                                        comparisonResult.FieldSecondValue = System.Net.WebUtility.HtmlEncode(tempSFieldInfo.Value.ToString());
                                    }
                                }
                                // Html fields show a merged diff in the first value and blank the
                                // second. A null raw value is diffed as empty text.
                                if (string.Compare(comparisonResult.FieldType, ServerElementPropertyType.Html.ToString(), StringComparison.CurrentCulture) == 0)
                                {
                                    // The diff is built from the raw values, so markup in Html
                                    // fields is compared as markup rather than as encoded text.
                                    HtmlDiff diff = new HtmlDiff(tempFFieldInfo.Value?.ToString() ?? string.Empty, tempSFieldInfo.Value?.ToString() ?? string.Empty);
                                    comparisonResult.FieldFirstValue = diff.getCompareString();
                                    comparisonResult.FieldSecondValue = string.Empty;
                                }
                                // The status compares the raw values, after identity replacement,
                                // not the HTML-encoded or date-formatted display strings.
                                comparisonResult.FieldComparisonStatus = DetectingFieldComparisonResult(tempFFieldInfo, tempSFieldInfo);
                                seenFieldIndex.Add(tempSFieldIndex);
                                if ((WorkItemComparerParams.IsSummarize) && (comparisonResult.FieldComparisonStatus == ComparisonResultEnum.NotApplicable || comparisonResult.FieldComparisonStatus == ComparisonResultEnum.None))
                                {

                                }
                                else
                                {
                                    // Summaries keep only Deleted, Added, Updated and Changed
                                    // results.
                                    fieldComparisonResultCollection.Add(comparisonResult);
                                }
                                
                            }

                        }
                    }
                }
            }
            // Second-side fields never matched above exist only in the second version. They are
            // reported as NotApplicable, so summaries omit them.
            for (int i = 0; i < tempSField.Count; i++)
            {
                if (!seenFieldIndex.Contains(i))
                {
                    IServerElementProperty tempSFieldInfo = tempSField[i];
                    if (tempSFieldInfo != null)
                    {
                        // The layout filter runs here before the show/hide setting, the reverse of
                        // the first loop's order. A field must pass both checks either way.
                        if (!isShowAllFields || layoutProperties.Exists(delegate (WorkItemProperties prop) { return prop.ReferenceName == tempSFieldInfo.ReferenceName; }))
                        {
                            if (!String.IsNullOrEmpty(tempSFieldInfo.Name))
                            {
                                string show_HideField = Utility.ShowHideField(tempSFieldInfo.Name,collectionId);
                                if (!String.IsNullOrEmpty(show_HideField))
                                {
                                    if (show_HideField == "false")
                                    {
                                        // Skips a second-only field that the setting hides.
                                        continue;
                                    }
                                }
                            }
                            if (tempSFieldInfo.Value is Microsoft.VisualStudio.Services.WebApi.IdentityRef)
                            {
                                if (mPersistenceServer.GetTfsUserByWIFieldProperty(tempSFieldInfo.Value, out TfsUserInfo tfsUserInfoSecond))
                                {
                                    tempSFieldInfo.Value = tfsUserInfoSecond.DisplayName;
                                }
                            }
                            DebugLogger.LogDebug("Field reference name:" + tempSFieldInfo.ReferenceName);
                            DebugLogger.LogDebug("Field name:" + tempSFieldInfo.Name);
                            object timeToShow = null;
                            if (tempSFieldInfo.FieldType == "DateTime" && tempSFieldInfo.Value != null)
                            {
                                    var tempSFieldInfoDateTimeValue = Convert.ToDateTime(tempSFieldInfo.Value);
                                    var isUtc = CommonUtility.GetIsDateToUtcApplyValue(tempSFieldInfoDateTimeValue.Kind);
                                    timeToShow = CommonUtility.GetFormattedDateTimePattern(tempSFieldInfoDateTimeValue, formattedPatternDate, tzoffset, isUtc, timeIsShowingSetting);
                            }
                            // A second-only result has no first value, so the view shows it only
                            // on the second side.
                            FieldComparisonResult comparisonResult = new FieldComparisonResult();
                            if (timeToShow != null)
                            {
                                comparisonResult.FieldSecondValue = timeToShow;
                            }
                            else
                            {
                                // A null second-only value leaves the second value unset.
                                if (tempSFieldInfo.Value != null)
                                {
                                    comparisonResult.FieldSecondValue = System.Net.WebUtility.HtmlEncode(tempSFieldInfo.Value.ToString());
                                }
                            }
                            comparisonResult.FieldName = tempSFieldInfo.Name;
                            comparisonResult.FieldReferenceName = tempSFieldInfo.ReferenceName;
                            comparisonResult.FieldType = GetFieldType(layoutProperties, tempSFieldInfo.ReferenceName);
                            comparisonResult.FieldComparisonStatus = ComparisonResultEnum.NotApplicable;
                            if ((WorkItemComparerParams.IsSummarize) && (comparisonResult.FieldComparisonStatus == ComparisonResultEnum.NotApplicable || comparisonResult.FieldComparisonStatus == ComparisonResultEnum.None))
                            {

                            }
                            else
                            {
                                fieldComparisonResultCollection.Add(comparisonResult);
                            }

                        }
                    }
                }
            }
            DebugLogger.LogEnd("##--WorkItemComparer", "CompareFields");
            return fieldComparisonResultCollection;
        }
        /// <summary>
        /// Field comparison for reports. With an admin-panel field list and summarizing, only the
        /// listed fields are compared. Otherwise every field visible on the UI is compared, and
        /// afterwards fields outside the list are reset to None. Exceptions are logged and the
        /// partial list is returned. isSummarize is not read; WorkItemComparerParams.IsSummarize
        /// decides instead.
        /// </summary>
        public FieldComparisonResultCollection CompareFieldsForReport(Dictionary<string, Dictionary<string, WorkItemFieldsInfo>> wiFieldsTypeDict, Dictionary<string, List<string>> workItemPropertiesCollection, bool isSummarize)
        {
            DebugLogger.LogStart("##--WorkItemComparer", "CompareFieldsForReport");
            FieldComparisonResultCollection fieldComparisonResultCollection = new FieldComparisonResultCollection();
            List<int> seenFieldIndex = new List<int>();
            // Both property collections must be non-null. The first item's Type selects the
            // admin-panel list.
            IServerElementPropertyCollection tempFField = WorkItemComparerParams.FirstWorkItem.Properties;
            IServerElementPropertyCollection tempSField = WorkItemComparerParams.SecondWorkItem.Properties;
            string firstWiType = WorkItemComparerParams.FirstWorkItem.Type;
            // Extra fields from the admin panel are forced visible only in non-summary reports.
            bool isWorkItemPropertiesCollectionAvailable = (workItemPropertiesCollection?.Count > 0 && !WorkItemComparerParams.IsSummarize);
            // Stays null when no admin list is configured. Every later read of it sits behind a
            // test that the list exists.
            List<string> fieldsList = null;
            if (workItemPropertiesCollection != null && workItemPropertiesCollection.Count > 0)
            {
                //Filter reference fields by name
                List<string> filterFieldsByName_WorkItemType = (workItemPropertiesCollection.ContainsKey(firstWiType)) ? workItemPropertiesCollection[firstWiType] : new List<string>();
                // A missing key yields an empty list, so the union below never receives null.
                List<string> filterFieldsByName_WorkItemTypeAny = (workItemPropertiesCollection.ContainsKey(CONST_WORKITEM_TYPE_ANY)) ? workItemPropertiesCollection[CONST_WORKITEM_TYPE_ANY] : new List<string>();
                // The configured fields combine the entries for the first item's type and for
                // "Any", without duplicates. For example, {A,B} for a Bug plus {B,C} for Any gives
                // A,B,C.
                fieldsList = filterFieldsByName_WorkItemType.Union(filterFieldsByName_WorkItemTypeAny).ToList();
            }
            //DETECTING UPDATED FIELDS
          
            try
            {
                // Summary branch: only fields in the configured list are compared, one at a time,
                // by reference name.
                if (workItemPropertiesCollection != null && workItemPropertiesCollection.Count > 0 && WorkItemComparerParams.IsSummarize)
                {
                    // An empty first type skips the comparison and returns an empty list.
                    if (!String.IsNullOrEmpty(firstWiType))
                    {
                        if (fieldsList != null && fieldsList.Count > 0)
                        {
                            IServerElementProperty tempFFieldInfo = null;
                            foreach (var field in fieldsList)
                            {
                                // Fields are looked up by reference name in the first item. Listed
                                // fields it lacks are skipped, and because second-only fields are
                                // not scanned in this branch, they never appear.
                                if (WorkItemComparerParams.FirstWorkItem.Properties.Contains(field))
                                {
                                    // The indexer takes the configured reference name, and the
                                    // Contains test above guards it.
                                    tempFFieldInfo = WorkItemComparerParams.FirstWorkItem.Properties[field];
                                    if (tempFFieldInfo != null)
                                    {
                                        string fieldType = string.Empty;
                                        try
                                        {
                                            // A failing lookup leaves the type empty, and the
                                            // field is still compared.
                                            fieldType = GetFieldType(WorkItemComparerParams.FirstWorkItemDef, field);
                                        }
                                        catch (Exception ex)
                                        {
                                            DebugLogger.LogError(ex);
                                        }
                                        // Values are stored raw here, not encoded or
                                        // date-formatted as in CompareFields.
                                        FieldComparisonResult comparisonResult = new FieldComparisonResult
                                        {
                                            FieldName = tempFFieldInfo.Name,
                                            FieldReferenceName = field,
                                            FieldFirstValue = tempFFieldInfo.Value,
                                            FieldType = fieldType
                                        };

                                        //FOR DETECTING CHANGED, DELTED, ADDED, UPDATED FIELDS
                                        int tempSFieldIndex = FindFieldIndex(tempSField, tempFFieldInfo);
                                        if (tempSFieldIndex < 0)
                                        {
                                            comparisonResult.FieldComparisonStatus = ComparisonResultEnum.NotApplicable;
                                            if ((WorkItemComparerParams.IsSummarize) && (comparisonResult.FieldComparisonStatus == ComparisonResultEnum.NotApplicable || comparisonResult.FieldComparisonStatus == ComparisonResultEnum.None))
                                            {

                                            }
                                            else
                                            {
                                                fieldComparisonResultCollection.Add(comparisonResult);
                                            }
                                        }
                                        else
                                        {
                                            IServerElementProperty tempSFieldInfo = tempSField[tempSFieldIndex];
                                            if (tempSFieldInfo == null)
                                            {
                                                comparisonResult.FieldComparisonStatus = ComparisonResultEnum.NotApplicable;
                                                if ((WorkItemComparerParams.IsSummarize) && (comparisonResult.FieldComparisonStatus == ComparisonResultEnum.NotApplicable || comparisonResult.FieldComparisonStatus == ComparisonResultEnum.None))
                                                {
                                                }
                                                else
                                                {
                                                    fieldComparisonResultCollection.Add(comparisonResult);
                                                }
                                            }
                                            else
                                            {
                                                // The second value is raw, and the status comes from
                                                // DetectingFieldComparisonResult. Only changed
                                                // fields survive the summarize filter.
                                                comparisonResult.FieldSecondValue = tempSFieldInfo.Value;
                                                comparisonResult.FieldComparisonStatus = DetectingFieldComparisonResult(tempFFieldInfo, tempSFieldInfo);
                                                seenFieldIndex.Add(tempSFieldIndex);
                                                if ((WorkItemComparerParams.IsSummarize) && (comparisonResult.FieldComparisonStatus == ComparisonResultEnum.NotApplicable || comparisonResult.FieldComparisonStatus == ComparisonResultEnum.None))
                                                {
                                                }
                                                else
                                                {
                                                    fieldComparisonResultCollection.Add(comparisonResult);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                else //DETECTING ADDED, DELTED, CHANGED FIELDS
                {
                    // The second item's type selects the cached field info for second-only fields
                    // in the second loop.
                    string secondWiType = WorkItemComparerParams.SecondWorkItem.Type;

                    #region "Show ALL Fields"
                    // Every first-side field is considered, and visibility decides which ones are
                    // reported.
                    for (int i = 0; i < tempFField.Count; i++)
                    {
                        IServerElementProperty tempFFieldInfo = tempFField[i];
                        if (tempFFieldInfo != null)
                        {
                            bool isFieldVisibleOnUiF = false;
                            string fieldType = string.Empty;
                            // The cached per-type field info takes priority over the work item
                            // definition. A type that is cached but lacks this field counts as
                            // visible.
                            if (wiFieldsTypeDict.ContainsKey(firstWiType))
                            {
                                // Example: a cached Bug type that marks Priority hidden skips
                                // Priority, unless a non-summary report's admin list contains its
                                // reference name. A Bug cache with no Priority entry shows the
                                // field.
                                var wiFieldInfoF = wiFieldsTypeDict[firstWiType].ContainsKey(tempFFieldInfo.ReferenceName) ? wiFieldsTypeDict[firstWiType][tempFFieldInfo.ReferenceName] : null;
                                if (wiFieldInfoF != null)
                                {
                                    isFieldVisibleOnUiF = wiFieldInfoF.IsVisibleOnUI;
                                    fieldType = wiFieldInfoF.Type;
                                    // A hidden field is still shown when the admin panel lists it,
                                    // so configured fields appear even if the form hides them.
                                    if (!isFieldVisibleOnUiF && isWorkItemPropertiesCollectionAvailable && fieldsList.Exists(x => x == tempFFieldInfo.ReferenceName))
                                    {
                                        isFieldVisibleOnUiF = true;
                                    }
                                }
                                else
                                    isFieldVisibleOnUiF = true;
                            }
                            else
                            {
                                // Without cached info, the definition decides visibility. A hidden
                                // field forced visible by the admin list keeps an empty type,
                                // because GetFieldType runs only in the visible branch.
                                isFieldVisibleOnUiF = GetFieldIsVisibleOnUI(WorkItemComparerParams.FirstWorkItemDef, tempFFieldInfo.ReferenceName);
                                if (isFieldVisibleOnUiF)
                                {
                                    fieldType = GetFieldType(WorkItemComparerParams.FirstWorkItemDef, tempFFieldInfo.ReferenceName);
                                }
                                else
                                {
                                    if (isWorkItemPropertiesCollectionAvailable && fieldsList.Exists(x => x == tempFFieldInfo.ReferenceName))
                                    {
                                        isFieldVisibleOnUiF = true;
                                    }
                                }
                            }
                            // Hidden fields are neither reported nor marked seen. A hidden
                            // first-side field's second-side partner can therefore still appear in
                            // the second loop if it is visible for the second type.
                            if (isFieldVisibleOnUiF)
                            {
                                DebugLogger.LogDebug("Field reference name:" + tempFFieldInfo.ReferenceName);
                                DebugLogger.LogDebug("Field name:" + tempFFieldInfo.Name);
                                // Values are raw, and the type comes from the cache or the
                                // definition, not from a layout.
                                FieldComparisonResult comparisonResult = new FieldComparisonResult
                                {
                                    FieldName = tempFFieldInfo.Name,
                                    FieldReferenceName = tempFFieldInfo.ReferenceName,
                                    FieldFirstValue = tempFFieldInfo.Value,
                                    FieldType = fieldType
                                };

                                #region "COMPARING WITH SECOND WORKITEM"
                                //FOR DETECTING CHANGED, DELTED, ADDED, UPDATED FIELDS
                                int tempSFieldIndex = FindFieldIndex(tempSField, tempFFieldInfo);
                                // A field missing on the second side is NotApplicable and appears
                                // only outside summaries.
                                if (tempSFieldIndex < 0)
                                {
                                    comparisonResult.FieldComparisonStatus = ComparisonResultEnum.NotApplicable;
                                    if ((WorkItemComparerParams.IsSummarize) && (comparisonResult.FieldComparisonStatus == ComparisonResultEnum.NotApplicable || comparisonResult.FieldComparisonStatus == ComparisonResultEnum.None))
                                    {

                                    }
                                    else
                                    {
                                        fieldComparisonResultCollection.Add(comparisonResult);
                                    }
                                }
                                else
                                {
                                    IServerElementProperty tempSFieldInfo = tempSField[tempSFieldIndex];
                                    if (tempSFieldInfo == null)
                                    {
                                        comparisonResult.FieldComparisonStatus = ComparisonResultEnum.NotApplicable;
                                        if ((WorkItemComparerParams.IsSummarize) && (comparisonResult.FieldComparisonStatus == ComparisonResultEnum.NotApplicable || comparisonResult.FieldComparisonStatus == ComparisonResultEnum.None))
                                        {

                                        }
                                        else
                                        {
                                            fieldComparisonResultCollection.Add(comparisonResult);
                                        }
                                    }
                                    else
                                    {
                                        // A paired field gets its status from
                                        // DetectingFieldComparisonResult and is marked seen.
                                        comparisonResult.FieldSecondValue = tempSFieldInfo.Value;
                                        comparisonResult.FieldComparisonStatus = DetectingFieldComparisonResult(tempFFieldInfo, tempSFieldInfo);
                                        seenFieldIndex.Add(tempSFieldIndex);
                                        if ((WorkItemComparerParams.IsSummarize) && (comparisonResult.FieldComparisonStatus == ComparisonResultEnum.NotApplicable || comparisonResult.FieldComparisonStatus == ComparisonResultEnum.None))
                                        {

                                        }
                                        else
                                        {
                                            fieldComparisonResultCollection.Add(comparisonResult);
                                        }
                                    }

                                }
                                #endregion
                            }
                        }
                    }
                    // Second-side fields left unpaired, including partners of hidden first-side
                    // fields, are checked for visibility against the second item's type.
                    for (int i = 0; i < tempSField.Count; i++)
                    {
                        if (!seenFieldIndex.Contains(i))
                        {
                            IServerElementProperty tempSFieldInfo = tempSField[i];
                            if (tempSFieldInfo != null)
                            {
                                bool isFieldVisibleOnUiS = false;
                                string fieldType = string.Empty;
                                if (wiFieldsTypeDict.ContainsKey(secondWiType))
                                {
                                    var wiFieldInfoS = wiFieldsTypeDict[secondWiType].ContainsKey(tempSFieldInfo.ReferenceName) ? wiFieldsTypeDict[secondWiType][tempSFieldInfo.ReferenceName] : null;
                                    if (wiFieldInfoS != null)
                                    {
                                        isFieldVisibleOnUiS = wiFieldInfoS.IsVisibleOnUI;
                                        fieldType = wiFieldInfoS.Type;
                                        if (!isFieldVisibleOnUiS && isWorkItemPropertiesCollectionAvailable && fieldsList.Exists(x => x == tempSFieldInfo.ReferenceName))
                                        {
                                            isFieldVisibleOnUiS = true;
                                        }
                                    }
                                    else
                                        isFieldVisibleOnUiS = true;
                                }
                                else
                                {
                                    // Without cached info for the second type, the second item's
                                    // own definition decides visibility.
                                    isFieldVisibleOnUiS = GetFieldIsVisibleOnUI(WorkItemComparerParams.SecondWorkItemDef, tempSFieldInfo.ReferenceName);
                                    if (isFieldVisibleOnUiS)
                                    {
                                        fieldType = GetFieldType(WorkItemComparerParams.SecondWorkItemDef, tempSFieldInfo.ReferenceName);
                                    }
                                    else
                                    {
                                        if (isWorkItemPropertiesCollectionAvailable && fieldsList.Exists(x => x == tempSFieldInfo.ReferenceName))
                                        {
                                            isFieldVisibleOnUiS = true;
                                        }
                                    }
                                }
                                if (isFieldVisibleOnUiS)
                                {
                                    DebugLogger.LogDebug("Field reference name:" + tempSFieldInfo.ReferenceName);
                                    DebugLogger.LogDebug("Field name:" + tempSFieldInfo.Name);
                                    // Second-only fields are NotApplicable here too, so summaries
                                    // never show them.
                                    FieldComparisonResult comparisonResult = new FieldComparisonResult
                                    {
                                        FieldName = tempSFieldInfo.Name,
                                        FieldReferenceName = tempSFieldInfo.ReferenceName,
                                        FieldType = fieldType,
                                        FieldSecondValue = tempSFieldInfo.Value,
                                        FieldComparisonStatus = ComparisonResultEnum.NotApplicable
                                    };

                                    if ((WorkItemComparerParams.IsSummarize) && (comparisonResult.FieldComparisonStatus == ComparisonResultEnum.NotApplicable || comparisonResult.FieldComparisonStatus == ComparisonResultEnum.None))
                                    {

                                    }
                                    else
                                    {
                                        fieldComparisonResultCollection.Add(comparisonResult);
                                    }
                                }

                            }

                        }

                    }
                    #endregion

                    // In non-summary mode with a configured field list, unlisted fields stay in
                    // the report but count as unchanged, so they do not mark the work item as
                    // changed. fieldsList is non-null here because workItemPropertiesCollection is
                    // non-empty.
                    if (fieldComparisonResultCollection != null && fieldComparisonResultCollection.Count > 0 && !WorkItemComparerParams.IsSummarize && workItemPropertiesCollection != null && workItemPropertiesCollection.Count > 0 && fieldsList.Count > 0)
                    {
                        foreach (var comparisonResult in fieldComparisonResultCollection)
                        {
                            if (comparisonResult != null)
                            {
                                if (!fieldsList.Exists(x => x == comparisonResult.FieldReferenceName))
                                {
                                    // Example: with fieldsList [A, B], an Updated result for C
                                    // becomes None, while an Updated A stays Updated.
                                    comparisonResult.FieldComparisonStatus = ComparisonResultEnum.None;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("##--WorkItemComparer", "CompareFieldsForReport");
            return fieldComparisonResultCollection;
        }

        /// <summary>
        /// Resolves visibility and type of one field. The cached per-type dictionary is used first,
        /// then the definition. fieldType is left unchanged when the field is cached as missing, or
        /// when the definition says it is hidden.
        /// </summary>
        private bool CheckWITypeExistsAndIsVisibleOnUI(Dictionary<string, Dictionary<string, WorkItemFieldsInfo>> wiFieldsTypeDict, IServerElementDefinition serverElementDefinition, string wiType, string fieldRefName, ref string fieldType)
        {
            DebugLogger.LogStart("WorkItemComparer", "CheckWITypeExistsAndIsVisibleOnUI");
            bool isFieldVisibleOnUiF;
            // Example: a cache for Bug without an entry for the field returns true and leaves
            // fieldType unchanged. Without any cache for Bug, the definition is used.
            if (wiFieldsTypeDict.ContainsKey(wiType))
            {
                var wiFieldInfoF = wiFieldsTypeDict[wiType].ContainsKey(fieldRefName) ? wiFieldsTypeDict[wiType][fieldRefName] : null;
                if (wiFieldInfoF != null)
                {
                    isFieldVisibleOnUiF = wiFieldInfoF.IsVisibleOnUI;
                    fieldType = wiFieldInfoF.Type;
                }
                else
                {
                    isFieldVisibleOnUiF = true;
                }
            }
            else
            {
                isFieldVisibleOnUiF = GetFieldIsVisibleOnUI(serverElementDefinition, fieldRefName);
                if (isFieldVisibleOnUiF)
                {
                    fieldType = GetFieldType(serverElementDefinition, fieldRefName);
                }
            }
            DebugLogger.LogEnd("WorkItemComparer", "CheckWITypeExistsAndIsVisibleOnUI");
            return isFieldVisibleOnUiF;
        }

        /// <summary>
        /// Lists the first item's visible fields with equal first and second values and status
        /// None. The workItemPropertiesCollection and isSummarize arguments are not read.
        /// </summary>
        public FieldComparisonResultCollection CompareFieldsForReportWhenNoChange(Dictionary<string, Dictionary<string, WorkItemFieldsInfo>> wiFieldsTypeDict, Dictionary<string, List<string>> workItemPropertiesCollection, bool isSummarize)
        {
            DebugLogger.LogStart("WorkItemComparer", "CompareFieldsForReportWhenNoChange");
            FieldComparisonResultCollection fieldComparisonResultCollection = new FieldComparisonResultCollection();
            
            // Only the first item is read, and its values fill both sides.
            IServerElementPropertyCollection tempFField = WorkItemComparerParams.FirstWorkItem.Properties;
            string firstWiType = WorkItemComparerParams.FirstWorkItem.Type;
            
            for (int i = 0; i < tempFField.Count; i++)
            {
                IServerElementProperty tempFFieldInfo = tempFField[i];
                if (tempFFieldInfo != null)
                {
                    bool isFieldVisibleOnUiF = false;
                    string fieldType = string.Empty;
                    // Visibility uses the same cache-then-definition order as
                    // CompareFieldsForReport, but without the admin-list override.
                    if (wiFieldsTypeDict.ContainsKey(firstWiType))
                    {
                        var wiFieldInfoF = wiFieldsTypeDict[firstWiType].ContainsKey(tempFFieldInfo.ReferenceName) ? wiFieldsTypeDict[firstWiType][tempFFieldInfo.ReferenceName] : null;
                        if (wiFieldInfoF != null)
                        {
                            isFieldVisibleOnUiF = wiFieldInfoF.IsVisibleOnUI;
                            fieldType = wiFieldInfoF.Type;
                        }
                        else
                        {
                            isFieldVisibleOnUiF = true;
                        }
                    }
                    else
                    {
                        isFieldVisibleOnUiF = GetFieldIsVisibleOnUI(WorkItemComparerParams.FirstWorkItemDef, tempFFieldInfo.ReferenceName);
                        if (isFieldVisibleOnUiF)
                        {
                            fieldType = GetFieldType(WorkItemComparerParams.FirstWorkItemDef, tempFFieldInfo.ReferenceName);
                        }
                    }
                    if (isFieldVisibleOnUiF)
                    {
                        DebugLogger.LogDebug("Field reference name:" + tempFFieldInfo.ReferenceName);
                        DebugLogger.LogDebug("Field name:" + tempFFieldInfo.Name);
                        // First and second values are the same raw value, so every entry is None.
                        FieldComparisonResult comparisonResult = new FieldComparisonResult
                        {
                            FieldName = tempFFieldInfo.Name,
                            FieldReferenceName = tempFFieldInfo.ReferenceName,
                            FieldFirstValue = tempFFieldInfo.Value,
                            FieldType = fieldType,
                            FieldComparisonStatus = ComparisonResultEnum.None,
                            FieldSecondValue = tempFFieldInfo.Value
                            
                        };

                        fieldComparisonResultCollection.Add(comparisonResult);                        
                        
                    }
                }
            }
            DebugLogger.LogEnd("WorkItemComparer", "CompareFieldsForReportWhenNoChange");
            return fieldComparisonResultCollection;
        }

        /// <summary>
        /// Defaults to visible when the definition or field definition is missing, or when the
        /// lookup throws, so unknown fields are shown rather than dropped.
        /// </summary>
        private bool GetFieldIsVisibleOnUI(IServerElementDefinition workItemDefinition, string fieldReferenceName)
        {
            DebugLogger.LogStart("WorkItemComparer", "GetFieldIsVisibleOnUI");
            // Visible is the default, and it is kept whenever a step below cannot decide.
            bool isVisibleOnUi = true;

            try
            {
                if (workItemDefinition != null)
                {
                    // The lookup is by reference name in the definition's FieldDefinitions. An
                    // exception from it is caught below, and visibility stays true.
                    IServerElementPropertyDefinition serverElementPropertyDefinition = workItemDefinition.FieldDefinitions[fieldReferenceName];
                    if (serverElementPropertyDefinition != null)
                    {
                        isVisibleOnUi = serverElementPropertyDefinition.IsVisibleOnUI;
                    }

                }
                if (isVisibleOnUi == false)
                {
                    Utility.Log(LogLevel.Info, "BaselinePersistence.Field - " + fieldReferenceName + " not visible");
                }
            }
            catch (Exception ex)
            {
                Utility.Log(LogLevel.Error, ex);
            }
            DebugLogger.LogEnd("WorkItemComparer", "GetFieldIsVisibleOnUI");
            return isVisibleOnUi;

        }
        /// <summary>
        /// Returns the layout's DataType for the field, or empty when the name is empty, the layout
        /// is null or the field is not in it.
        /// </summary>
        private string GetFieldType(WorkItemPropertiesCollection layoutProperties, string fieldReferenceName)
        {
            DebugLogger.LogStart("WorkItemComparer", "GetFieldType");
            string fieldType = string.Empty;

            if (string.IsNullOrEmpty(fieldReferenceName))
            {
                return fieldType;
            }

            if (layoutProperties != null)
            {
                // The first layout entry with a matching reference name supplies DataType.
                WorkItemProperties workItemProperties = layoutProperties.Find(delegate (WorkItemProperties prop) { return prop.ReferenceName == fieldReferenceName; });
                if (workItemProperties != null)
                {
                    fieldType = workItemProperties.DataType;
                }
            }
            DebugLogger.LogEnd("WorkItemComparer", "GetFieldType");
            return fieldType;
        }
        /// <summary>
        /// Returns the definition's field type name, or empty when unavailable. Lookup failures are
        /// logged, not thrown.
        /// </summary>
        private string GetFieldType(IServerElementDefinition workItemDefinition, string fieldReferenceName)
        {
            DebugLogger.LogStart("WorkItemComparer", "GetFieldType");
            string fieldType = string.Empty;

            if (string.IsNullOrEmpty(fieldReferenceName))
            {
                return fieldType;
            }

            if (workItemDefinition != null)
            {
                try
                {
                    IServerElementPropertyDefinition serverElementPropertyDefinition = workItemDefinition.FieldDefinitions[fieldReferenceName];
                    if (serverElementPropertyDefinition != null)
                    {
                        // The definition's FieldType is turned into text with ToString.
                        fieldType = serverElementPropertyDefinition.FieldType.ToString();
                        DebugLogger.LogDebug("FieldType:" + fieldType);
                    }
                }
                catch (Exception ex)
                {
                    // Logs the inner exception when there is one, and the exception itself
                    // otherwise.
                    DebugLogger.LogError(ex.InnerException ?? ex, "WorkItemComparer.GetFieldType().Exception Occured");
                }
            }
            DebugLogger.LogEnd("WorkItemComparer", "GetFieldType");
            return fieldType;
        }
        /// <summary>
        /// A second-side field matches on Name, or when its reference name equals the first field's
        /// display Name. It does not match on reference name against reference name. field must be
        /// non-null.
        /// </summary>
        private int FindFieldIndex(IServerElementPropertyCollection fieldList, IServerElementProperty field)
        {
            int index = -1;
            for (int i = 0; i < fieldList.Count; i++)
            {
                if (fieldList[i] != null)
                {
                    IServerElementProperty tempSField = fieldList[i];
                    // Example: a first field named Priority pairs with a second field named
                    // Priority, or with one whose reference name is Priority. A second field named
                    // Prio with reference name Microsoft.VSTS.Common.Priority does not pair.
                    if (tempSField.Name == field.Name || tempSField.ReferenceName == field.Name)
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }
        /// <summary>
        /// Compares values as strings, with null treated as empty. For the same work item it
        /// distinguishes Deleted (value cleared), Added (value set) and Updated. For different work
        /// items any difference is Changed. When neither name nor reference name matches, the
        /// result is NotApplicable.
        /// </summary>
        private ComparisonResultEnum DetectingFieldComparisonResult(IServerElementProperty fField, IServerElementProperty sField)
        {
            ComparisonResultEnum comparisonResult = ComparisonResultEnum.NotApplicable;
            // This test accepts equal names or equal reference names, which differs from
            // FindFieldIndex. A pair joined only because the second reference name equals the
            // first display name comes out NotApplicable unless one of these also holds.
            if (fField.Name == sField.Name || fField.ReferenceName == sField.ReferenceName)
            {
                // Null values become empty text, so a null value and an empty value compare equal
                // and give None.
                string fValue = string.Empty;
                if (fField.Value != null)
                {
                    fValue = fField.Value.ToString();
                }
                string sValue = string.Empty;
                if (sField.Value != null)
                {
                    sValue = sField.Value.ToString();
                }
                // Equal text means None even if the underlying types differ. For example, 5 and
                // "5" compare equal.
                if (fValue == sValue)
                {
                    comparisonResult = ComparisonResultEnum.None;
                    return comparisonResult;
                }
                // Example for the same work item: High to empty is Deleted, empty to High is
                // Added, and High to Low is Updated. For different work items, High to Low is
                // Changed.
                if (WorkItemComparerParams.FirstWorkItem.Id == WorkItemComparerParams.SecondWorkItem.Id)
                {
                    if (!string.IsNullOrEmpty(fValue) && string.IsNullOrEmpty(sValue))
                    {
                        comparisonResult = ComparisonResultEnum.Deleted;
                        return comparisonResult;
                    }
                    else if (string.IsNullOrEmpty(fValue) && !string.IsNullOrEmpty(sValue))
                    {
                        comparisonResult = ComparisonResultEnum.Added;
                        return comparisonResult;
                    }
                    else if (fValue != sValue)
                    {
                        comparisonResult = ComparisonResultEnum.Updated;
                        return comparisonResult;
                    }
                }
                else
                {                   
                    comparisonResult = ComparisonResultEnum.Changed;
                }
            }
            else
            {
                comparisonResult = ComparisonResultEnum.NotApplicable;
            }
            return comparisonResult;
        }
        /// <summary>
        /// Builds the basic comparison for the comparison view: title, type, assigned to, state,
        /// reason, area, iteration and test case steps/parameters. If the first item's id is
        /// invalid, only title, ids, revisions and types are filled, and IsWorkItemDeleted is set.
        /// isCompareProperties and componentName are not read.
        /// </summary>
        internal WorkItemBasicsComparisonResult CompareBasics(bool isCompareProperties, bool isShowAllFields, string componentName)
        {
            DebugLogger.LogStart("WorkItemComparer", "CompareBasics");
            // Both items must be non-null, since both branches read their properties.
            IServerElement tempF = WorkItemComparerParams.FirstWorkItem;
            IServerElement tempS = WorkItemComparerParams.SecondWorkItem;
            List<int> workitemIds = new List<int> { WorkItemComparerParams.FirstWorkItem.Id };
            string adminPanelConfiguration = string.Empty;
            string collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"] as string;
            string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
            WorkItemBasicsComparisonResult workItemBasicsComparisonResult = new WorkItemBasicsComparisonResult();
            workItemBasicsComparisonResult.IsWorkItemDeleted = false;
            // A null or empty reply means the first item's id is no longer valid, which leads to
            // the reduced result in the else branch.
            List<int> validWorkItemsIds = mPersistenceServer.GetValidWorkItemsIds(workitemIds);
            if (validWorkItemsIds != null && validWorkItemsIds.Count > 0)
            {
                if (isShowAllFields == true)
                {
                    adminPanelConfiguration = string.Empty;
                }

                bool fetchTestStepS = false;
                bool fetchTestStepF = false;
                string testStepFieldName = string.Empty;

                // adminPanelConfiguration is always empty here, and
                // CheckPropertyExitsInAdminPanelConfig treats empty as "all fields allowed", so
                // both test case checks always run.
                if (CheckPropertyExitsInAdminPanelConfig("Microsoft.VSTS.TCM.Steps", adminPanelConfiguration))
                {
                    // Steps require the field to be visible in FirstWorkItemDef. Parameters below
                    // pass false and need only be present.
                    fetchTestStepF = IsFieldNameExistsAndVisibleOnUI(tempF, "Microsoft.VSTS.TCM.Steps", ref testStepFieldName);
                    // The second side is fetched only when the first side is. The display name
                    // from the first item takes priority.
                    fetchTestStepS = IsPropertyExitsInProperties(tempS, fetchTestStepF, "Microsoft.VSTS.TCM.Steps", ref testStepFieldName);
                }
                

                bool fetchTestStepParameterS = false;
                bool fetchTestStepParameterF = false;
                string testStepParameterFieldName = string.Empty;
                if (CheckPropertyExitsInAdminPanelConfig("Microsoft.VSTS.TCM.Parameters", adminPanelConfiguration))
                {
                    fetchTestStepParameterF = IsFieldNameExistsAndVisibleOnUI(tempF, "Microsoft.VSTS.TCM.Parameters", ref testStepParameterFieldName, false);
                    fetchTestStepParameterS = IsPropertyExitsInProperties(tempS, fetchTestStepParameterF, "Microsoft.VSTS.TCM.Parameters", ref testStepParameterFieldName);
                }

                // Stays null when no test case data is needed, and the steps and parameter results
                // below then stay null.
                Task<List<FieldComparisonResult>> firstTask = null;
                if (fetchTestStepF || fetchTestStepS || fetchTestStepParameterF || fetchTestStepParameterS)
                {
                    TestCaseDetials details = new TestCaseDetials()
                    {
                        FetchTestStepF = fetchTestStepF,
                        FetchTestStepS = fetchTestStepS,
                        TestStepFieldName = testStepFieldName,
                        FetchTestParameterF = fetchTestStepParameterF,
                        FetchTestParameterS = fetchTestStepParameterS, 
                        TestParameterFieldName = testStepParameterFieldName,
                        ShowStepsDifferenceInDifferenceReport = fetchTestStepParameterF ? fetchTestStepParameterF : false,
                        ShowParameterDifferenceInDifferenceReport = fetchTestStepParameterF ? fetchTestStepParameterF : false
                    }; 
                    // Test step loading starts on a worker thread so it overlaps the basic field
                    // comparisons below. It is awaited further down, before the results are used.
                    firstTask = Task.Factory.StartNew(() => GetCompareFieldForTestSteps(tempF.Id, tempF.Revision, tempS.Id, tempS.Revision, details));
                }
                
                // Titles are HTML-encoded before the diff, so markup in a title is shown as text.
                // The equality test also uses the encoded strings.
                string firstWITitle = System.Net.WebUtility.HtmlEncode(tempF.Title);
                string secondWITitle = System.Net.WebUtility.HtmlEncode(tempS.Title);
                // FieldFirstValue carries the HtmlDiff compare string, and FieldSecondValue
                // carries the encoded second title.
                var diff = new HtmlDiff(firstWITitle, secondWITitle);
                FieldComparisonResult titleFieldComparisonResult = new FieldComparisonResult()
                {
                    FieldName = "Title",
                    FieldFirstValue = diff.getCompareString(),
                    FieldSecondValue = secondWITitle
                };

                if (firstWITitle == secondWITitle)
                {
                    titleFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.None;
                }
                else
                {
                    titleFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.Updated;
                }
                workItemBasicsComparisonResult.TitleFieldComparisonResult = titleFieldComparisonResult;
                // Types are shown in upper case only when they differ. When equal, the original
                // casing replaces them.
                var workItemTypeFieldComparisonResult = new FieldComparisonResult()
                {
                    FieldName = "WorkItemType",
                    FieldFirstValue = tempF.Type.ToUpper(),
                    FieldSecondValue = tempS.Type.ToUpper()
                };

                // Types are compared case-sensitively. Bug against bug is Updated and shows BUG on
                // both sides, while equal types keep their original casing.
                if (tempF.Type == tempS.Type)
                {

                    workItemTypeFieldComparisonResult.FieldFirstValue = tempF.Type;
                    workItemTypeFieldComparisonResult.FieldSecondValue = tempF.Type;

                    workItemTypeFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.None;
                }
                else
                {
                    workItemTypeFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.Updated;
                }

                workItemBasicsComparisonResult.WorkItemTypeComparisonResult = workItemTypeFieldComparisonResult;

                // System.AssignedTo must exist on both items; a null value reads as empty text.
                string firstWIAssignedTo = tempF.Properties["System.AssignedTo"].Value?.ToString() ?? string.Empty;
                // Assigned To is compared as text. A change from a null value to empty text counts
                // as equal.
                string secondWIAssignedTo = tempS.Properties["System.AssignedTo"].Value?.ToString() ?? string.Empty;
                FieldComparisonResult assignedToFieldComparisonResult = new FieldComparisonResult()
                {
                    FieldName = "Assigned To",
                    FieldFirstValue = firstWIAssignedTo,
                    FieldSecondValue = secondWIAssignedTo
                };

                if (firstWIAssignedTo == secondWIAssignedTo)
                {
                    assignedToFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.None;
                }
                else
                {
                    assignedToFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.Updated;
                }
                workItemBasicsComparisonResult.AssignedToComparisonResult = assignedToFieldComparisonResult;

                FieldComparisonResult stateFieldComparisonResult = new FieldComparisonResult()
                {
                    FieldName = "State",
                    FieldFirstValue = tempF.State,
                    FieldSecondValue = tempS.State
                };

                // State, reason, area and iteration are compared with ==, so two null values
                // compare equal and give None.
                if (tempF.State == tempS.State)
                {
                    stateFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.None;
                }
                else
                {
                    stateFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.Updated;
                }
                workItemBasicsComparisonResult.StateFieldComparisonResult = stateFieldComparisonResult;


                FieldComparisonResult reasonFieldComparisonResult = new FieldComparisonResult()
                {
                    FieldName = "Reason",
                    FieldFirstValue = tempF.Reason,
                    FieldSecondValue = tempS.Reason
                };

                if (tempF.Reason == tempS.Reason)
                {
                    reasonFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.None;
                }
                else
                {
                    reasonFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.Updated;
                }
                workItemBasicsComparisonResult.ReasonFieldComparisonResult = reasonFieldComparisonResult;


                FieldComparisonResult areaPathFieldComparisonResult = new FieldComparisonResult()
                {
                    FieldName = "Area Path",
                    FieldFirstValue = tempF.AreaPath,
                    FieldSecondValue = tempS.AreaPath
                };

                if (tempF.AreaPath == tempS.AreaPath)
                {
                    areaPathFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.None;
                }
                else
                {
                    areaPathFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.Updated;
                }
                workItemBasicsComparisonResult.AreaPathFieldComparisonResult = areaPathFieldComparisonResult;


                FieldComparisonResult iterationFieldComparisonResult = new FieldComparisonResult()
                {
                    FieldName = "Iteration",
                    FieldFirstValue = tempF.IterationPath,
                    FieldSecondValue = tempS.IterationPath
                };

                if (tempF.IterationPath == tempS.IterationPath)
                {
                    iterationFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.None;
                }
                else
                {
                    iterationFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.Updated;
                }
                workItemBasicsComparisonResult.IterationFieldComparisonResult = iterationFieldComparisonResult;
                workItemBasicsComparisonResult.FirstWorkItemId = tempF.Id;
                workItemBasicsComparisonResult.FirstWorkItemRevisionNumber = tempF.Revision;
                workItemBasicsComparisonResult.FirstWorkItemCreatedBy = tempF.CreatedBy;
                // Created and changed dates use the invariant culture, so their text does not
                // depend on the server locale.
                workItemBasicsComparisonResult.FirstWorkItemCreatedDate = tempF.CreatedDate.ToString(CultureInfo.InvariantCulture);
                // The changed-by value comes from OriginalValue, not Value. An empty string means
                // the field was missing or unreadable.
                workItemBasicsComparisonResult.FirstWorkItemChangedBy = GetFieldValue(tempF, "System.ChangedBy");

                workItemBasicsComparisonResult.FirstWorkItemChangedDate = tempF.ChangedDate.ToString(CultureInfo.InvariantCulture);

                workItemBasicsComparisonResult.SecondWorkItemId = tempS.Id;
                workItemBasicsComparisonResult.SecondWorkItemRevisionNumber = tempS.Revision;
                workItemBasicsComparisonResult.SecondWorkItemCreatedBy = tempS.CreatedBy;
                workItemBasicsComparisonResult.SecondWorkItemCreatedDate = tempS.CreatedDate.ToString(CultureInfo.InvariantCulture);
                workItemBasicsComparisonResult.SecondWorkItemChangedBy = GetFieldValue(tempS, "System.ChangedBy");

                workItemBasicsComparisonResult.SecondWorkItemChangedDate = tempS.ChangedDate.ToString(CultureInfo.InvariantCulture);

                workItemBasicsComparisonResult.FirstWorkItemType = tempF.Type;
                workItemBasicsComparisonResult.SecondWorkItemType = tempS.Type;

                List<FieldComparisonResult> secondCommonFieldList = null;
                FieldComparisonResult stepResultFirstCommonFieldComparison = null;
                FieldComparisonResult stepResultSecondCommonFieldComparison = null;

                if (firstTask != null)
                {
                    // Blocks until test steps are loaded. A fault in the task rethrows here as an
                    // AggregateException.
                    firstTask.Wait();
                    secondCommonFieldList = firstTask.Result;
                    if (secondCommonFieldList != null && secondCommonFieldList.Count > 0)
                    {
                        // Results are picked by reference name. A missing entry leaves the
                        // corresponding property null.
                        stepResultFirstCommonFieldComparison = secondCommonFieldList.Find(x => x.FieldReferenceName == "Microsoft.VSTS.TCM.Steps");
                        stepResultSecondCommonFieldComparison = secondCommonFieldList.Find(x => x.FieldReferenceName == "Microsoft.VSTS.TCM.Parameters");
                    }
                }
                
                workItemBasicsComparisonResult.TestCaseStepsFieldComparisonResult = stepResultFirstCommonFieldComparison;
                workItemBasicsComparisonResult.TestCaseParameterFieldComparisonResult = stepResultSecondCommonFieldComparison;
            }
            else
            {
                // On the deleted path, titles are not encoded and the status is None. The other
                // basic results stay unset.
                FieldComparisonResult titleFieldComparisonResult = new FieldComparisonResult()
                {
                    FieldName = "Title",
                    FieldFirstValue = tempF.Title,
                    FieldSecondValue = tempS.Title,
                    FieldComparisonStatus = ComparisonResultEnum.None
                };

                workItemBasicsComparisonResult.TitleFieldComparisonResult = titleFieldComparisonResult;

                workItemBasicsComparisonResult.FirstWorkItemId = tempF.Id;
                workItemBasicsComparisonResult.FirstWorkItemRevisionNumber = tempF.Revision;

                workItemBasicsComparisonResult.SecondWorkItemId = tempS.Id;
                workItemBasicsComparisonResult.SecondWorkItemRevisionNumber = tempS.Revision;

                workItemBasicsComparisonResult.FirstWorkItemType = tempF.Type;
                workItemBasicsComparisonResult.SecondWorkItemType = tempS.Type;
                workItemBasicsComparisonResult.IsWorkItemDeleted = true;
            }
            DebugLogger.LogEnd("WorkItemComparer", "CompareBasics");
            return workItemBasicsComparisonResult;
        }

        /// <summary>
        /// Joins the configured fields with commas and makes sure System.Title is included. For
        /// example, [A,B] becomes "A,B,System.Title". A list that already contains the title keeps
        /// its trailing comma.
        /// </summary>
        private string GetWorkItemPropertiesStringFromAdminPanelSettings(List<string> configFieldCollection)
        {
            // Example: an empty list gives an empty string, and [System.Title, B] gives
            // System.Title,B, with the trailing comma kept.
            string adminPanelConfiguration = string.Empty;
            if (configFieldCollection != null)
            {
                for (int i = 0; i < configFieldCollection.Count; i++)
                {
                    string configField = configFieldCollection[i];
                    adminPanelConfiguration = adminPanelConfiguration + configField + ",";
                }
                // Contains is a substring test, so a configured name that merely contains
                // System.Title also counts as the title.
                if (adminPanelConfiguration.Length > 0 && !adminPanelConfiguration.Contains("System.Title"))
                {
                    // Example: [A, B] first builds A,B, then drops the last comma and appends
                    // ,System.Title.
                    adminPanelConfiguration = adminPanelConfiguration.Remove(adminPanelConfiguration.Length - 1);
                    adminPanelConfiguration = adminPanelConfiguration + "," + "System.Title";
                }
            }
            return adminPanelConfiguration;
        }

        /// <summary>
        /// An empty configuration allows every property. Otherwise this is a substring test, so a
        /// configured name that contains the requested name also counts as a match.
        /// </summary>
        private static bool CheckPropertyExitsInAdminPanelConfig(string propertyRefName, string adminPanelConfiguration)
        {
            DebugLogger.LogStart("WorkItemComparer", "CheckPropertyExitsInAdminPanelConfig");
            bool isPropertyExists = true;
            // Example: the configuration A,Microsoft.VSTS.TCM.StepsX,System.Title accepts
            // Microsoft.VSTS.TCM.Steps, because the substring is present.
            if (adminPanelConfiguration != string.Empty)
            {
                if (!string.IsNullOrEmpty(propertyRefName) && adminPanelConfiguration.Contains(propertyRefName))
                {
                    isPropertyExists = true;
                }
                else
                {
                    isPropertyExists = false;
                }
            }
            else
            {
                isPropertyExists = true;
            }
            DebugLogger.LogEnd("WorkItemComparer", "CheckPropertyExitsInAdminPanelConfig");
            return isPropertyExists;
        }

        /// <summary>
        /// The second side is fetched only when the first side is. The display name is taken from
        /// the second item only if the first did not supply one.
        /// </summary>
        private bool IsPropertyExitsInProperties(IServerElement tempS, bool fetchTestStepF, string fieldRefName, ref string testStepFieldName)
        {
            DebugLogger.LogStart("WorkItemComparer", "IsPropertyExitsInProperties");
            bool fetchTestStepS = false;
            
            // Properties must contain the reference name. A null or empty collection yields false.
            if (fetchTestStepF && tempS.Properties != null && tempS.Properties.Count > 0 && tempS.Properties.Contains(fieldRefName))
            {
                fetchTestStepS = true;
                if (string.IsNullOrEmpty(testStepFieldName))
                {
                    testStepFieldName = tempS.Properties[fieldRefName].Name;
                }
            }
            
            DebugLogger.LogEnd("WorkItemComparer", "IsPropertyExitsInProperties");
            return fetchTestStepS;
        }

        /// <summary>
        /// Sets the display name whenever the field exists, even if it is hidden. With
        /// isVisibleOnUi false, visibility is not checked.
        /// </summary>
        private bool IsFieldNameExistsAndVisibleOnUI(IServerElement tempF, string fieldRefName, ref string testStepFieldName, bool isVisibleOnUi=true)
        {
            DebugLogger.LogStart("WorkItemComparer", "IsFieldNameExistsAndVisibleOnUI");
            bool fetchTestStep = false;
            
            if (tempF.Properties != null && tempF.Properties.Count > 0 && tempF.Properties.Contains(fieldRefName))
            {
                testStepFieldName = tempF.Properties[fieldRefName].Name;
                if (isVisibleOnUi)
                {
                    // Visibility is read from FirstWorkItemDef, whatever item is passed in.
                    if (GetFieldIsVisibleOnUI(WorkItemComparerParams.FirstWorkItemDef, fieldRefName))
                    {
                        fetchTestStep = true;
                    }
                }
                else
                {
                    fetchTestStep=true;
                }
            }
            
            DebugLogger.LogEnd("WorkItemComparer", "IsFieldNameExistsAndVisibleOnUI");
            return fetchTestStep;
        }

        /// <summary>
        /// Loads the test case detail of each side and builds the step and parameter comparisons.
        /// When both sides are the same id and revision, one load serves both. A failure while
        /// comparing is logged, and the list returned holds what was done before it.
        /// </summary>
        private List<FieldComparisonResult> GetCompareFieldForTestSteps(int fID, int fRevisionID, int sID, int SRevisionID, TestCaseDetials details, bool isDifferenceReport = false)
        {
            DebugLogger.LogStart("WorkItemComparer", "GetCompareFieldForTestSteps");
            
            System.Diagnostics.Stopwatch sWatch = new System.Diagnostics.Stopwatch();
            sWatch.Start();
            TestCaseDetailedInfo fTestCaseDetail = null;
            TestCaseDetailedInfo sTestCaseDetail = null;
            List<FieldComparisonResult> compareFieldList = new List<FieldComparisonResult>();
            // A single load needs the same id and revision and both steps flags. A parameters-only
            // request for one revision loads it once per side.
            if(fID == sID && fRevisionID == SRevisionID && details.FetchTestStepF && details.FetchTestStepS)
            {
                fTestCaseDetail = sTestCaseDetail = mPersistenceServer.ServerElements.GetTestCaseSteps(fID,fRevisionID);
            }
            else
            {
                if (details.FetchTestStepF)
                {
                    // Example: when steps are requested only for the first side, only the first
                    // detail loads. Since it is then non-null, a requested second-side parameter
                    // load is skipped and the second detail stays null.
                    fTestCaseDetail = mPersistenceServer.ServerElements.GetTestCaseSteps(fID, fRevisionID);
                }
                if (details.FetchTestStepS)
                {
                    sTestCaseDetail = mPersistenceServer.ServerElements.GetTestCaseSteps(sID, SRevisionID);
                }
                // Parameters live in the same test case detail, so it is loaded for parameters
                // only when steps did not already load it.
                if (fTestCaseDetail == null && sTestCaseDetail == null)
                {
                    if (details.FetchTestParameterF)
                    {
                        fTestCaseDetail = mPersistenceServer.ServerElements.GetTestCaseSteps(fID, fRevisionID);
                    }
                    if (details.FetchTestParameterS)
                    {
                        sTestCaseDetail = mPersistenceServer.ServerElements.GetTestCaseSteps(sID, SRevisionID);
                    }
                }
            }
            
            // Nothing is compared when neither detail loaded, and the returned list is then empty.
            if (sTestCaseDetail != null || fTestCaseDetail!=null)
            {
                if (isDifferenceReport)
                {
                    try
                    {                       
                        // In reports, both steps and parameters results are always added, whatever
                        // the fetch flags say.
                        FieldComparisonResult testSteps = ComparisionResultForTestSteps(fTestCaseDetail, sTestCaseDetail, details, true);
                        compareFieldList.Add(testSteps);

                        FieldComparisonResult testParameter = ComparisionResultForTestCaseParameter(fTestCaseDetail, sTestCaseDetail, details, true);                       
                        compareFieldList.Add(testParameter);
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex, "GetCompareFieldForTestSteps");
                    }
                }
                else
                {   
                    try
                    {
                        if (details.FetchTestStepF || details.FetchTestStepS)
                        {
                            // The comparison view adds a steps result only when steps were
                            // requested for either side.
                            FieldComparisonResult testSteps = ComparisionResultForTestSteps(fTestCaseDetail, sTestCaseDetail, details, false);
                            if (testSteps != null)
                            {
                                // In the comparison view both values carry the merged diff, so the
                                // two panes show the same markup.
                                testSteps.FieldSecondValue = testSteps.FieldFirstValue;
                            }
                            compareFieldList.Add(testSteps);
                        }
                        if (details.FetchTestParameterF || details.FetchTestParameterS)
                        {
                            FieldComparisonResult testParameter = ComparisionResultForTestCaseParameter(fTestCaseDetail, sTestCaseDetail, details, false);
                            if (testParameter != null)
                            {
                                testParameter.FieldSecondValue = testParameter.FieldFirstValue;
                            }
                            
                            compareFieldList.Add(testParameter);
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex, "GetCompareFieldForTestSteps");
                    }
                    
                }
                
            }
            
            // The elapsed time goes to the debug log only.
            sWatch.Stop();
            DebugLogger.LogDebug(string.Format("Time taken to GetCompareFieldForTestSteps is: {0}", sWatch.Elapsed));
            DebugLogger.LogEnd("WorkItemComparer", "GetCompareFieldForTestSteps");
            return compareFieldList;
        }
        /// <summary>
        /// Builds the steps comparison. In reports, the first value is the diff and the second is
        /// the new steps. Otherwise both values are the diff, with the table style rewritten for
        /// the panel. The status stays at its default unless the report finds no difference.
        /// </summary>
        private FieldComparisonResult ComparisionResultForTestSteps(TestCaseDetailedInfo testCaseDetailF, TestCaseDetailedInfo testCaseDetailS, TestCaseDetials details, bool isDifferenceReport)
        {
            DebugLogger.LogEnd("WorkItemComparer", "ComparisionResultForTestSteps");
            
            string htmlOfStepsS = string.Empty;
            string htmlOfStepsF = string.Empty;
            string cellValue = string.Empty;
            DebugLogger.LogDebug("Field reference name:" + "Microsoft.VSTS.TCM.Steps");
            DebugLogger.LogDebug("Field name:" + details.TestStepFieldName);
            // The name comes from the caller's details, and the type comes from the first item's
            // definition.
            FieldComparisonResult stepResult = new FieldComparisonResult()
            {
                FieldName = details.TestStepFieldName,
                FieldReferenceName = "Microsoft.VSTS.TCM.Steps",
                FieldType = GetFieldType(WorkItemComparerParams.FirstWorkItemDef, "Microsoft.VSTS.TCM.Steps")
            };
            HtmlDiff diff = null;
            if (isDifferenceReport)
            {

                // cellValue holds the same second-side HTML as htmlOfStepsS and becomes the second
                // value.
                htmlOfStepsS = GetHtmlOfTestCaseField(testCaseDetailS);
                htmlOfStepsF = GetHtmlOfTestCaseField(testCaseDetailF);
                cellValue = GetHtmlOfTestCaseField(testCaseDetailS);
                diff = new HtmlDiff(htmlOfStepsF, htmlOfStepsS);
                // When differences are shown, the first value is the compare string.
                if (details.ShowStepsDifferenceInDifferenceReport)
                {
                    stepResult.FieldFirstValue = diff.getCompareString();
                    stepResult.FieldSecondValue = cellValue;
                    // Identical step HTML sets None. A difference leaves the status at its default
                    // value.
                    if (string.Compare(htmlOfStepsF, cellValue, StringComparison.CurrentCulture) == 0)
                    {
                        stepResult.FieldComparisonStatus = ComparisonResultEnum.None;
                    }
                }
                else
                {
                    // With differences hidden, both values show the second side's steps, and the
                    // status is None.
                    stepResult.FieldFirstValue = cellValue;
                    stepResult.FieldSecondValue = cellValue;
                    stepResult.FieldComparisonStatus = ComparisonResultEnum.None;
                }
            }
            else
            {
                // Comparison view path: both values get the compare string, and each then has its
                // table tag rewritten.
                htmlOfStepsF = GetHtmlOfTestCaseField(testCaseDetailF);
                cellValue = GetHtmlOfTestCaseField(testCaseDetailS);
                diff = new HtmlDiff(htmlOfStepsF, cellValue);
                stepResult.FieldFirstValue = diff.getCompareString();
                stepResult.FieldSecondValue = diff.getCompareString();
                // Only one variant is replaced: the double-space tag when present, otherwise the
                // single-space one. Every occurrence of that variant gains border-collapse and the
                // wi-panel-table class.
                if (stepResult.FieldFirstValue != null)
                {
                    //remove all css property from the style of second 'table' tag.
                    stepResult.FieldFirstValue = stepResult.FieldFirstValue.ToString().Replace((stepResult.FieldFirstValue.ToString()).Contains("<table  style='width: 100%;'>") ? //check conditio to replace table tag with one space less(size) 
                        "<table  style='width: 100%;'>" : "<table style='width: 100%;'>", "<table style='width: 100%;border-collapse:collapse;' class='wi-panel-table'>");//replace one space less table tag with one space more(size)
                }

                if (stepResult.FieldSecondValue != null)
                {
                    //remove all css property from the style of second 'table' tag.
                    stepResult.FieldSecondValue = stepResult.FieldSecondValue.ToString().Replace((stepResult.FieldSecondValue.ToString()).Contains("<table  style='width: 100%;'>") ? //check conditio to replace table tag with one space less(size) 
                        "<table  style='width: 100%;'>" : "<table style='width: 100%;'>", "<table style='width: 100%;border-collapse:collapse;' class='wi-panel-table'>");//replace one space less table tag with one space more(size)
                }
            }
            DebugLogger.LogEnd("WorkItemComparer", "ComparisionResultForTestSteps");
            return stepResult;
        }
        /// <summary>
        /// Builds the parameters comparison. In reports with differences shown, only the second
        /// value is set, to the diff, and the first stays empty.
        /// </summary>
        private FieldComparisonResult ComparisionResultForTestCaseParameter(TestCaseDetailedInfo testCaseDetailF,TestCaseDetailedInfo testCaseDetailS,TestCaseDetials details,bool isDifferenceReport)
        {
            DebugLogger.LogStart("WorkItemComparer", "ComparisionResultForTestCaseParameter");
            string htmlOfParametersS = string.Empty;
            string htmlOfParametersF = string.Empty;
            string cellValue = string.Empty;
            HtmlDiff diff = null;
            DebugLogger.LogDebug("Field reference name:" + "Microsoft.VSTS.TCM.Parameters");
            DebugLogger.LogDebug("Field name:" + details.TestParameterFieldName);
            FieldComparisonResult paramResult = new FieldComparisonResult()
            {
                FieldName = details.TestParameterFieldName,
                FieldReferenceName = "Microsoft.VSTS.TCM.Parameters",
                FieldType = GetFieldType(WorkItemComparerParams.FirstWorkItemDef, "Microsoft.VSTS.TCM.Parameters")
            };
            if (isDifferenceReport)
            {
                htmlOfParametersF = GetHtmlOfTestCaseParameterField(testCaseDetailF);
                cellValue = GetHtmlOfTestCaseParameterField(testCaseDetailS);
                if (details.ShowParameterDifferenceInDifferenceReport)
                {
                    diff = new HtmlDiff(htmlOfParametersF, cellValue);
                    // Only the second value is set, to the compare string. Identical HTML sets
                    // None, and a difference keeps the constructor's status.
                    paramResult.FieldSecondValue = diff.getCompareString();
                    if (string.Compare(htmlOfParametersF, cellValue, StringComparison.CurrentCulture) == 0)
                    {
                        paramResult.FieldComparisonStatus = ComparisonResultEnum.None;
                    }
                }
                else
                {
                    // With differences hidden, both values show the second side's parameters, and
                    // the status is None.
                    paramResult.FieldFirstValue = cellValue;
                    paramResult.FieldSecondValue = cellValue;
                    paramResult.FieldComparisonStatus = ComparisonResultEnum.None;
                }
            }
            else
            {
                htmlOfParametersF = GetHtmlOfTestCaseParameterField(testCaseDetailF);
                cellValue = GetHtmlOfTestCaseParameterField(testCaseDetailS);
                diff = new HtmlDiff(htmlOfParametersF, cellValue);
                // In the comparison view, both values carry the same compare string.
                paramResult.FieldFirstValue = diff.getCompareString();
                paramResult.FieldSecondValue = diff.getCompareString();
            }
            DebugLogger.LogEnd("WorkItemComparer", "ComparisionResultForTestCaseParameter");
            return paramResult;
        }
        /// <summary>
        /// Returns the steps HTML, or empty on failure. An empty result then diffs as "no steps".
        /// </summary>
        private string GetHtmlOfTestCaseField(TestCaseDetailedInfo testcaseDetail)
        {
            DebugLogger.LogStart("WorkItemComparer", "GetHtmlOfTestCaseField");
            string htmlOfTestSteps = string.Empty;

            try
            {
                htmlOfTestSteps = CommonUtility.GetHtmlOfTestCaseFieldForRevision(testcaseDetail);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, "WorkItemComparer, GetHtmlOfTestCaseField");
            }
            DebugLogger.LogEnd("WorkItemComparer", "GetHtmlOfTestCaseField");
            return htmlOfTestSteps;
        }
        /// <summary>
        /// Returns the parameters HTML, or empty text when the builder throws.
        /// </summary>
        private string GetHtmlOfTestCaseParameterField(TestCaseDetailedInfo testcaseDetail)
        {
            DebugLogger.LogStart("WorkItemComparer", "GetHtmlOfTestCaseField");
            string htmlOfTestSteps = string.Empty;

            try
            {
                htmlOfTestSteps = CommonUtility.GenerateHtmlOfTestCaseParameterField(testcaseDetail);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, "WorkItemComparer, GetHtmlOfTestCaseField");
            }
            DebugLogger.LogEnd("WorkItemComparer", "GetHtmlOfTestCaseField");
            return htmlOfTestSteps;
        }
        /// <summary>
        /// Returns the first matching property's original value as text, or empty when the property
        /// is missing or its original value is null.
        /// </summary>
        private string GetFieldValue(IServerElement workItem, string fieldRefName)
        {   
            DebugLogger.LogStart("WorkItemComparer", "GetFieldValue");
            string fieldValue = string.Empty;
            try
            {
                // Properties must be non-null, and the first entry with the reference name wins. A
                // null entry or a null OriginalValue throws inside the try and yields empty text.
                var properties = workItem.Properties;
                for (int i = 0; i < properties.Count; i++)
                {
                    IServerElementProperty property = properties[i];
                    if (property.ReferenceName == fieldRefName)
                    {
                        fieldValue = property.OriginalValue.ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex, "WorkItemComparer.GetFieldValue().Exception Occured");
            }
            DebugLogger.LogEnd("WorkItemComparer", "GetFieldValue");
            return fieldValue;
        }

        /// <summary>
        /// Builds the basic comparison for difference reports: title, ids, revisions, description,
        /// and test steps and parameters. With an admin-panel field list, description and test data
        /// are compared only if listed. Without one, visibility decides.
        /// </summary>
        internal WorkItemBasicsComparisonResult CompareBasicsForReport(Dictionary<string, Dictionary<string, WorkItemFieldsInfo>> wiFieldsTypeDict,Dictionary<string, List<string>> workItemPropertiesCollection)
        {
            DebugLogger.LogStart("WorkItemComparer", "CompareBasicsForReport");
            IServerElement tempF = WorkItemComparerParams.FirstWorkItem;
            IServerElement tempS = WorkItemComparerParams.SecondWorkItem;
            // The first item's revision is reported as LatestRevisonNumber.
            int revisionNumber = tempF.Revision;
            string firstWITitle = tempF.Title;
            string secondWITitle = tempS.Title;
            WorkItemBasicsComparisonResult workItemBasicsComparisonResult = new WorkItemBasicsComparisonResult();
            FieldComparisonResult titleFieldComparisonResult = new FieldComparisonResult();
            titleFieldComparisonResult.FieldName = "Title";
            titleFieldComparisonResult.FieldFirstValue = firstWITitle;
            titleFieldComparisonResult.FieldSecondValue = secondWITitle;
            // Titles are compared as raw strings here, without the HTML encoding that
            // CompareBasics applies.
            if (firstWITitle == secondWITitle)
            {
                titleFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.None;
            }
            else
            {
                titleFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.Updated;
            }
            workItemBasicsComparisonResult.TitleFieldComparisonResult = titleFieldComparisonResult;
            workItemBasicsComparisonResult.FirstWorkItemId = tempF.Id;
            workItemBasicsComparisonResult.FirstWorkItemRevisionNumber = tempF.Revision;
            workItemBasicsComparisonResult.FirstWorkItemCreatedBy = tempF.CreatedBy;
            workItemBasicsComparisonResult.FirstWorkItemCreatedDate = tempF.CreatedDate.ToString(CultureInfo.InvariantCulture);
            workItemBasicsComparisonResult.FirstWorkItemChangedBy = GetFieldValue(tempF, "System.ChangedBy");
            workItemBasicsComparisonResult.FirstWorkItemChangedDate = tempF.ChangedDate.ToString(CultureInfo.InvariantCulture);

            workItemBasicsComparisonResult.SecondWorkItemId = tempS.Id;
            workItemBasicsComparisonResult.SecondWorkItemRevisionNumber = tempS.Revision;
            workItemBasicsComparisonResult.SecondWorkItemCreatedBy = tempS.CreatedBy;
            workItemBasicsComparisonResult.SecondWorkItemCreatedDate = tempS.CreatedDate.ToString(CultureInfo.InvariantCulture);
            workItemBasicsComparisonResult.SecondWorkItemChangedBy = GetFieldValue(tempS, "System.ChangedBy");
            workItemBasicsComparisonResult.SecondWorkItemChangedDate = tempS.ChangedDate.ToString(CultureInfo.InvariantCulture);
            workItemBasicsComparisonResult.FirstWorkItemType = tempF.Type;
            workItemBasicsComparisonResult.SecondWorkItemType = tempS.Type;
            workItemBasicsComparisonResult.LatestRevisonNumber = revisionNumber;
            if (workItemPropertiesCollection != null && workItemPropertiesCollection.Count > 0)
            {
                string firstWiType = WorkItemComparerParams.FirstWorkItem.Type;
                if (!String.IsNullOrEmpty(firstWiType))
                {
                    List<string> filterFieldsByName_WorkItemType = (workItemPropertiesCollection.ContainsKey(firstWiType)) ? workItemPropertiesCollection[firstWiType] : new List<string>();
                    List<string> filterFieldsByName_WorkItemTypeAny = (workItemPropertiesCollection.ContainsKey(CONST_WORKITEM_TYPE_ANY)) ? workItemPropertiesCollection[CONST_WORKITEM_TYPE_ANY] : new List<string>();
                    //Filter reference fields by name
                    List<string> fieldsListFilteredByName = filterFieldsByName_WorkItemType.Union(filterFieldsByName_WorkItemTypeAny).ToList();

                    if (fieldsListFilteredByName != null && fieldsListFilteredByName.Count > 0)
                    {
                        // Get value of description
                        try
                        {
                            string fieldType = string.Empty;
                            // Example: with System.Description listed and visible, differing
                            // descriptions give Updated. When unlisted, it is dropped in a
                            // summary; outside a summary it is shown as None even if the texts
                            // differ.
                            bool isDescriptionExists = fieldsListFilteredByName.Exists(x => x == "System.Description");
                            try
                            {
                                // The type taken from the definition may be replaced by the cached
                                // type inside CheckWITypeExistsAndIsVisibleOnUI.
                                fieldType = GetFieldType(WorkItemComparerParams.FirstWorkItemDef, "System.Description");
                            }
                            catch (Exception ex)
                            {
                                DebugLogger.LogError(ex);
                            }
                            // A listed description is compared only if it is also visible. An
                            // unlisted description is omitted in summaries, and otherwise shown as
                            // unchanged.
                            if (isDescriptionExists)
                            {                                
                                bool isDescShowing = CheckWITypeExistsAndIsVisibleOnUI(wiFieldsTypeDict, WorkItemComparerParams.FirstWorkItemDef, tempF.Type, "System.Description",ref fieldType);
                                if (isDescShowing)
                                {
                                    string firstWIFieldText = tempF.Description;
                                    string secondWIFieldText = tempS.Description;
                                    // The compare string goes into the first value, and the raw
                                    // second description into the second.
                                    string descriptionFF = new HtmlDiff(firstWIFieldText, secondWIFieldText).getCompareString();

                                    DebugLogger.LogDebug("isDescShowing:" + isDescShowing.ToString());
                                    DebugLogger.LogDebug("Field reference name:" + "System.Description");
                                    DebugLogger.LogDebug("Field name:Description");
                                    FieldComparisonResult descriptionFieldComparisonResult = new FieldComparisonResult()
                                    {
                                        FieldName = "Description",
                                        FieldReferenceName = "System.Description",
                                        FieldFirstValue = descriptionFF,
                                        FieldSecondValue = secondWIFieldText,
                                        FieldType = fieldType
                                    };

                                    if (firstWIFieldText == secondWIFieldText)
                                    {
                                        descriptionFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.None;
                                    }
                                    else
                                    {
                                        descriptionFieldComparisonResult.FieldComparisonStatus = ComparisonResultEnum.Updated;
                                    }

                                    workItemBasicsComparisonResult.DescriptionFieldComparisonResult = descriptionFieldComparisonResult;
                                }
                                else
                                {
                                    workItemBasicsComparisonResult.DescriptionFieldComparisonResult = null;
                                }
                            }
                            else if (WorkItemComparerParams.IsSummarize)
                            {
                                workItemBasicsComparisonResult.DescriptionFieldComparisonResult = null;
                            }
                            else
                            {
                                string firstWIFieldText = tempF.Description;
                                string secondWIFieldText = tempS.Description;

                                FieldComparisonResult descriptionFieldComparisonResult = new FieldComparisonResult()
                                {
                                    FieldName = "Description",
                                    FieldReferenceName = "System.Description",
                                    FieldFirstValue = firstWIFieldText,
                                    FieldSecondValue = secondWIFieldText,
                                    FieldType = fieldType,
                                    FieldComparisonStatus = ComparisonResultEnum.None
                                };

                                workItemBasicsComparisonResult.DescriptionFieldComparisonResult = descriptionFieldComparisonResult;
                            }
                        }
                        catch (Exception ex)
                        {                            
                            // A failure drops the description result without logging.
                            workItemBasicsComparisonResult.DescriptionFieldComparisonResult = null;
                        }

                        //Step and Parameter                    
                        bool isStepsExists = fieldsListFilteredByName.Exists(x => x == "Microsoft.VSTS.TCM.Steps");
                        bool isTestParamExists = fieldsListFilteredByName.Exists(x => x == "Microsoft.VSTS.TCM.Parameters");
                        // Test data is compared only when the admin list names steps or
                        // parameters.
                        if (isStepsExists || isTestParamExists)
                        {
                            Task<List<FieldComparisonResult>> firstTask = null;
                            List<FieldComparisonResult> secondCommonFieldList = null;
                            FieldComparisonResult stepResultFirstCommonFieldComparison = null;
                            FieldComparisonResult stepResultSecondCommonFieldComparison = null;
                            bool fetchTestStepS = false;
                            bool fetchTestStepF = false;
                            string testStepFieldName = string.Empty;
                            if (isStepsExists)
                            {                                
                                // false skips the visibility check, so a listed field is fetched
                                // if it is present.
                                fetchTestStepF = IsFieldNameExistsAndVisibleOnUI(tempF, "Microsoft.VSTS.TCM.Steps", ref testStepFieldName, false);
                                fetchTestStepS = IsPropertyExitsInProperties(tempS, fetchTestStepF, "Microsoft.VSTS.TCM.Steps", ref testStepFieldName);
                            }

                            bool fetchTestStepParameterS = false;
                            bool fetchTestStepParameterF = false;
                            string testStepParameterFieldName = string.Empty;
                            if (isTestParamExists)
                            {                                
                                fetchTestStepParameterF = IsFieldNameExistsAndVisibleOnUI(tempF, "Microsoft.VSTS.TCM.Parameters", ref testStepParameterFieldName, false);
                                fetchTestStepParameterS = IsPropertyExitsInProperties(tempS, fetchTestStepParameterF, "Microsoft.VSTS.TCM.Parameters", ref testStepParameterFieldName);
                            }

                            if (fetchTestStepF || fetchTestStepS || fetchTestStepParameterF || fetchTestStepParameterS)
                            {
                                {
                                    // The difference flags follow whether steps and parameters are
                                    // listed.
                                    TestCaseDetials details = new TestCaseDetials()
                                    {
                                        FetchTestStepF = fetchTestStepF,
                                        FetchTestStepS = fetchTestStepS,
                                        TestStepFieldName = testStepFieldName,
                                        FetchTestParameterF = fetchTestStepParameterF,
                                        FetchTestParameterS = fetchTestStepParameterS,
                                        TestParameterFieldName = testStepParameterFieldName,
                                        ShowStepsDifferenceInDifferenceReport = isStepsExists ? isStepsExists : false,
                                        ShowParameterDifferenceInDifferenceReport = isTestParamExists ? isTestParamExists : false
                                    };
                                    firstTask = Task.Factory.StartNew(() => GetCompareFieldForTestSteps(tempF.Id, tempF.Revision, tempS.Id, tempS.Revision, details, true));
                                }
                            }

                            if (firstTask != null)
                            {
                                // Blocks until the test step task finishes. A fault surfaces here
                                // as an AggregateException, which is not caught in this method;
                                // ExecuteWorkItemComparisonForReport turns it into a Failed
                                // result.
                                firstTask.Wait();
                                secondCommonFieldList = firstTask.Result;
                                if (secondCommonFieldList != null && secondCommonFieldList.Count > 0)
                                {
                                    stepResultFirstCommonFieldComparison = secondCommonFieldList.Find(x => x.FieldReferenceName == "Microsoft.VSTS.TCM.Steps");
                                    stepResultSecondCommonFieldComparison = secondCommonFieldList.Find(x => x.FieldReferenceName == "Microsoft.VSTS.TCM.Parameters");
                                }

                            }
                            workItemBasicsComparisonResult.TestCaseStepsFieldComparisonResult = stepResultFirstCommonFieldComparison;
                            workItemBasicsComparisonResult.TestCaseParameterFieldComparisonResult = stepResultSecondCommonFieldComparison;
                        }
                    }
                }
            }
            else
            {
                bool isFieldVisibleOnUiSteps = false;
                bool isFieldVisibleOnUiParam = false;
                // Example: a cached Test Case type with Steps visible and no Parameters entry
                // shows steps only. A cached type with neither entry shows both.
                if (wiFieldsTypeDict.ContainsKey(tempF.Type))
                {
                    var wiFieldInfoSteps = wiFieldsTypeDict[tempF.Type].ContainsKey("Microsoft.VSTS.TCM.Steps") ? wiFieldsTypeDict[tempF.Type]["Microsoft.VSTS.TCM.Steps"] : null;
                    var wiFieldInfoParam = wiFieldsTypeDict[tempF.Type].ContainsKey("Microsoft.VSTS.TCM.Parameters") ? wiFieldsTypeDict[tempF.Type]["Microsoft.VSTS.TCM.Parameters"] : null;
                    if (wiFieldInfoSteps != null || wiFieldInfoParam != null)
                    {
                        if (wiFieldInfoSteps != null)
                        {
                            isFieldVisibleOnUiSteps = wiFieldInfoSteps.IsVisibleOnUI;
                        }
                        if (wiFieldInfoParam != null)
                        {
                            isFieldVisibleOnUiParam = wiFieldInfoParam.IsVisibleOnUI;
                        }
                    }
                    else
                    {
                        isFieldVisibleOnUiSteps = true;
                        isFieldVisibleOnUiParam = true;
                    }
                }
                else
                {
                    // Without cached type info, only the steps field's visibility is checked;
                    // parameters stay hidden unless steps are visible and the parameter field
                    // exists.
                    isFieldVisibleOnUiSteps = GetFieldIsVisibleOnUI(WorkItemComparerParams.FirstWorkItemDef, "Microsoft.VSTS.TCM.Steps");
                }
                Task<List<FieldComparisonResult>> firstTask = null;
                if (isFieldVisibleOnUiSteps || isFieldVisibleOnUiParam)
                {
                    bool fetchTestStepS = false;
                    bool fetchTestStepF = false;
                    string testStepFieldName = string.Empty;
                    if (isFieldVisibleOnUiSteps)
                    {
                        fetchTestStepF = IsFieldNameExistsAndVisibleOnUI(tempF, "Microsoft.VSTS.TCM.Steps", ref testStepFieldName, false);
                        fetchTestStepS = IsPropertyExitsInProperties(tempS, fetchTestStepF, "Microsoft.VSTS.TCM.Steps", ref testStepFieldName);
                    }

                    bool fetchTestStepParameterS = false;
                    bool fetchTestStepParameterF = false;
                    string testStepParameterFieldName = string.Empty;
                    if (isFieldVisibleOnUiParam)
                    {
                        fetchTestStepParameterF = IsFieldNameExistsAndVisibleOnUI(tempF, "Microsoft.VSTS.TCM.Parameters", ref testStepParameterFieldName, false);
                        fetchTestStepParameterS = IsPropertyExitsInProperties(tempS, fetchTestStepParameterF, "Microsoft.VSTS.TCM.Parameters", ref testStepParameterFieldName);
                    }

                    if (fetchTestStepF || fetchTestStepS || fetchTestStepParameterF || fetchTestStepParameterS)
                    {
                        // Without an admin list, differences are always shown for both steps and
                        // parameters.
                        TestCaseDetials details = new TestCaseDetials()
                        {
                            FetchTestStepF = fetchTestStepF,
                            FetchTestStepS = fetchTestStepS,
                            TestStepFieldName = testStepFieldName,
                            FetchTestParameterF = fetchTestStepParameterF,
                            FetchTestParameterS = fetchTestStepParameterS,
                            TestParameterFieldName = testStepParameterFieldName,
                            ShowStepsDifferenceInDifferenceReport = true,
                            ShowParameterDifferenceInDifferenceReport = true
                        };

                        // Started before the description comparison, so the two overlap.
                        firstTask = Task.Factory.StartNew(() => GetCompareFieldForTestSteps(tempF.Id, tempF.Revision, tempS.Id, tempS.Revision, details, true));
                    }
                }
                //Compare description value
                try
                {
                    string fieldType = string.Empty;
                    bool isFieldVisibleOnUiDescription = false;
                    if (wiFieldsTypeDict.ContainsKey(tempF.Type))
                    {
                        var wiFieldInfoDesc = wiFieldsTypeDict[tempF.Type].ContainsKey("System.Description") ? wiFieldsTypeDict[tempF.Type]["System.Description"] : null;
                        if (wiFieldInfoDesc != null)
                        {
                            isFieldVisibleOnUiDescription = wiFieldInfoDesc.IsVisibleOnUI;
                            fieldType = wiFieldInfoDesc.Type;
                        }
                        else
                        {
                            isFieldVisibleOnUiDescription = true;
                        }
                    }
                    else
                    {
                        isFieldVisibleOnUiDescription = GetFieldIsVisibleOnUI(WorkItemComparerParams.FirstWorkItemDef, "System.Description");
                        if (isFieldVisibleOnUiDescription)
                        {
                            // The result is discarded. The field type is looked up again below if
                            // still empty.
                            GetFieldType(WorkItemComparerParams.FirstWorkItemDef, "System.Description");
                        }
                    }

                    if (isFieldVisibleOnUiDescription)
                    {
                        string firstWIFieldText = tempF.Description;
                        string secondWIFieldText = tempS.Description;
                        string descriptionFF = new HtmlDiff(firstWIFieldText, secondWIFieldText).getCompareString();
                        // The type is still empty when the cache had no entry or the definition
                        // path was taken, so it is fetched from the definition here.
                        if (fieldType == "")
                        {
                            try
                            {
                                fieldType = GetFieldType(WorkItemComparerParams.FirstWorkItemDef, "System.Description");
                            }
                            catch (Exception ex)
                            {
                                DebugLogger.LogError(ex);
                            }
                        }

                        DebugLogger.LogDebug("isDescShowing:" + isFieldVisibleOnUiDescription.ToString());
                        DebugLogger.LogDebug("Field reference name:" + "System.Description");
                        DebugLogger.LogDebug("Field name:Description");

                        FieldComparisonResult fieldResult = new FieldComparisonResult
                        {
                            FieldName = "Description",
                            FieldReferenceName = "System.Description",
                            FieldFirstValue = descriptionFF,
                            FieldSecondValue = secondWIFieldText,
                            FieldType = fieldType
                        };

                        // Descriptions are compared as raw strings. The compare string is for
                        // display only.
                        if (firstWIFieldText == secondWIFieldText)
                        {
                            fieldResult.FieldComparisonStatus = ComparisonResultEnum.None;
                        }
                        else
                        {
                            fieldResult.FieldComparisonStatus = ComparisonResultEnum.Updated;
                        }
                        workItemBasicsComparisonResult.DescriptionFieldComparisonResult = fieldResult;
                    }
                    else
                    {
                        workItemBasicsComparisonResult.DescriptionFieldComparisonResult = null;
                    }
                }
                catch (Exception ex)
                {                    
                    // A failure drops the description result without logging.
                    workItemBasicsComparisonResult.DescriptionFieldComparisonResult = null;
                }
                List<FieldComparisonResult> secondCommonFieldList = null;
                FieldComparisonResult stepResultFirstCommonFieldComparison = null;
                FieldComparisonResult stepResultSecondCommonFieldComparison = null;
                if (firstTask != null)
                {
                    // The description is compared while the test step task runs, and this waits
                    // for it before reading its results.
                    firstTask.Wait();
                    secondCommonFieldList = firstTask.Result;
                    if (secondCommonFieldList != null && secondCommonFieldList.Count > 0)
                    {
                        stepResultFirstCommonFieldComparison = secondCommonFieldList.Find(x => x.FieldReferenceName == "Microsoft.VSTS.TCM.Steps");
                        stepResultSecondCommonFieldComparison = secondCommonFieldList.Find(x => x.FieldReferenceName == "Microsoft.VSTS.TCM.Parameters");
                    }

                }
                workItemBasicsComparisonResult.TestCaseStepsFieldComparisonResult = stepResultFirstCommonFieldComparison;
                workItemBasicsComparisonResult.TestCaseParameterFieldComparisonResult = stepResultSecondCommonFieldComparison;
            }









            DebugLogger.LogEnd("WorkItemComparer", "CompareBasicsForReport");
            return workItemBasicsComparisonResult;
        }
        /// <summary>
        /// Runs the full difference-report comparison of one baseline work item against its
        /// comparison version. It decides Added, Removed, Change or NoChange and gathers basic,
        /// field, attachment and link results. Errors are returned as an Error OperationResult, not
        /// thrown.
        /// </summary>
        internal OperationResult ExecuteWorkItemComparisonForReport(Dictionary<string, Dictionary<string, WorkItemFieldsInfo>> wiFieldsTypeDict,bool isContextualLinkComparison,List<int> baselineAllWorkItemIds)
        {
            DebugLogger.LogStart("WorkItemComparer", "ExecuteWorkItemComparisonForReport");
            OperationResult operationResult;
            try
            {
                IServerElement tempF = WorkItemComparerParams.FirstWorkItem;
                IServerElement tempS = WorkItemComparerParams.SecondWorkItem;
                // Zero means no positive update id was found. The change test below then falls
                // back to revision numbers.
                int tempFUpdateId = 0;
                int tempSUpdateId = 0;
                // A missing second work item means the item exists on only one side of the
                // comparison. Later steps copy the first item into the second slot, so every
                // comparison below runs against itself.
                WorkItemComparerParams.IsComparerWorkItemNotFound = tempS == null;                
                BaselineWorkItemComparisonResult baselineWorkItemComparisonResult = new BaselineWorkItemComparisonResult();
                baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.NoChange;
                // Starts true and is cleared when the stored info has no positive update id.
                baselineWorkItemComparisonResult.IsWorkItemUpdateIdExists = true;
                // The update id stored with the baseline takes precedence over the live item's
                // update id. IsWorkItemUpdateIdExists records whether the baseline had one.
                if (WorkItemComparerParams.FirstWorkItemInfo != null && WorkItemComparerParams.FirstWorkItemInfo.WorkItemUpdateId > 0)
                {
                    tempFUpdateId = WorkItemComparerParams.FirstWorkItemInfo.WorkItemUpdateId;
                }
                else
                {
                    baselineWorkItemComparisonResult.IsWorkItemUpdateIdExists = false;
                    // The live item's update id is used when it is positive. Otherwise
                    // tempFUpdateId stays 0.
                    if (tempF.UpdateId > 0)
                    {
                        tempFUpdateId = tempF.UpdateId;
                    }
                }
                if (tempS != null)
                {
                    // Same precedence for the second side: the stored update id first, then the
                    // live item's.
                    if (WorkItemComparerParams.SecondWorkItemInfo != null && WorkItemComparerParams.SecondWorkItemInfo.WorkItemUpdateId > 0)
                    {
                        tempSUpdateId = WorkItemComparerParams.SecondWorkItemInfo.WorkItemUpdateId;
                    }
                    else if (tempS.UpdateId > 0)
                    {
                        tempSUpdateId = tempS.UpdateId;
                    }
                }
                else
                {
                    // With no second item, the second update id copies the first, so the update-id
                    // comparison below finds them equal.
                    tempSUpdateId = tempF.UpdateId;
                }
                // When both sides are the same work item at the same positive update id, the
                // second side reuses the first side's link list, so the link comparison sees
                // identical inputs and reports every link as unchanged.
                if (tempS != null && tempF.Id == tempS.Id && tempFUpdateId == tempSUpdateId && tempFUpdateId > 0 && tempSUpdateId > 0)
                {
                    WorkItemComparerParams.SecondWorkItemLinkInfoCollection = WorkItemComparerParams.FirstWorkItemLinkInfoCollection;
                }
                baselineWorkItemComparisonResult.FirstWorkItemId = tempF.Id;
                baselineWorkItemComparisonResult.FirstRevisionId = tempF.Revision.ToString();
                baselineWorkItemComparisonResult.FirstWorkItemUpdateId = tempFUpdateId.ToString();
                baselineWorkItemComparisonResult.FirstWorkItemTitle = tempF.Title;
                baselineWorkItemComparisonResult.FirstWorkItemType = tempF.Type;
                // Read before the one-sided swap. IsSummarize is not changed later in this method.
                var isSummarize = WorkItemComparerParams.IsSummarize;
                var showAll = WorkItemComparerParams.ShowAllWorkItems;
                if (WorkItemComparerParams.IsComparerWorkItemNotFound)
                {
                    // IsRemoved decides between Removed and Added for a one-sided item.
                    if (!WorkItemComparerParams.IsRemoved)
                    {
                        baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Added;
                    }
                    else
                    {
                        baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Removed;
                    }
                    // From here on tempS is the first work item, so the revision, update id and
                    // link comparisons compare the item with itself. Assigning it back to
                    // WorkItemComparerParams makes the Compare* methods called below see the same
                    // object.
                    tempS = tempF;
                    WorkItemComparerParams.SecondWorkItem = tempS;
                    // The next-revision item and the creation time are mirrored too, so anything
                    // reading the second side sees first-side data.
                    WorkItemComparerParams.SecondWorkItemOfNextRev = WorkItemComparerParams.FirstWorkItemOfNextRev;
                    WorkItemComparerParams.SecondBaselineCreationTime = WorkItemComparerParams.FirstBaselineCreationTime;
                    WorkItemComparerParams.SecondRevisionId = tempS.Revision;
                    // The report shows "-" for the second revision because no real second version
                    // exists. WorkItemComparerParams.SecondRevisionId still takes the first item's
                    // revision for the internal comparisons.
                    baselineWorkItemComparisonResult.SecondRevisionId = "-";
                }
                else
                {
                    baselineWorkItemComparisonResult.SecondWorkItemTitle = tempS.Title;
                    baselineWorkItemComparisonResult.SecondRevisionId = tempS.Revision.ToString();
                    baselineWorkItemComparisonResult.SecondWorkItemUpdateId = tempSUpdateId.ToString();
                }
                // After the one-sided swap tempS is the first item, so both numbers are equal in
                // that case.
                int firstRevisionNumber = tempF.Revision;
                int secondRevisionNumber = tempS.Revision;
                // Update ids are preferred over revision numbers when the first side has one. For
                // example, update ids 12 and 15 mark the item changed even if the revision numbers
                // happen to be equal. Revisions are used only when no positive first update id
                // exists.
                if (tempFUpdateId > 0) //First Condition
                {
                    // Example: update ids 12 and 15, or 15 and 12, set IsChanged, and 12 and 12
                    // clear it for a two-sided item. For a one-sided item, equal ids leave
                    // IsChanged as it was until it is forced false below.
                    if (tempFUpdateId < tempSUpdateId)
                    {
                        WorkItemComparerParams.IsChanged = true;
                    }
                    if (tempFUpdateId > tempSUpdateId)
                    {
                        WorkItemComparerParams.IsChanged = true;
                    }
                    if(tempFUpdateId == tempSUpdateId && !WorkItemComparerParams.IsComparerWorkItemNotFound)
                    {
                        WorkItemComparerParams.IsChanged = false;
                    }

                }
                else
                {
                    // Example: revisions 4 and 6 set IsChanged, and 4 and 4 clear it for a
                    // two-sided item.
                    if (firstRevisionNumber < secondRevisionNumber)
                    {
                        WorkItemComparerParams.IsChanged = true;
                    }
                    if (firstRevisionNumber > secondRevisionNumber)
                    {
                        WorkItemComparerParams.IsChanged = true;
                    }
                    if (firstRevisionNumber == secondRevisionNumber && !WorkItemComparerParams.IsComparerWorkItemNotFound)
                    {
                        WorkItemComparerParams.IsChanged = false;
                    }
                }
                // A one-sided item is never treated as changed at this stage. Its Added or Removed
                // status set above carries the difference instead, and the field, attachment and
                // link lists fall back to the "when no change" variants.
                if (WorkItemComparerParams.IsComparerWorkItemNotFound)
                {
                    WorkItemComparerParams.IsChanged = false;
                }
                string collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"] as string;
                string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"]  as string;
                // The admin-panel field lists, keyed by work item type or Any, and the configured
                // link types feed the basics, field and link comparisons below.
                Dictionary<string, List<string>> workItemPropertiesCollection = SettingsHelper.GetPropertiesFromAdminPanel(SettingsType.WorkItemProperty, collectionName, collectionId, "WorkItemDisplayPropertiesForCompare");
                List<string> multipleLinkTypeList = SettingsHelper.GetMultipleLinkTypes(collectionName, collectionId);
                // Basics run on every path, so title, description and test data are always part of
                // the result.
                baselineWorkItemComparisonResult.BasicComparisonResult = CompareBasicsForReport(wiFieldsTypeDict,workItemPropertiesCollection);
                // The branch order matters. The one-sided case must be checked before the plain
                // unchanged case, because both have IsChanged false but only the one-sided case
                // lists links without comparing them.
                if (WorkItemComparerParams.IsComparerWorkItemNotFound && !WorkItemComparerParams.IsChanged)
                {
                    // For a one-sided item, fields, attachments and links are all listed as
                    // unchanged, because the second side is the first item.
                    baselineWorkItemComparisonResult.FieldComparisonResultList = CompareFieldsForReportWhenNoChange(wiFieldsTypeDict, workItemPropertiesCollection, isSummarize);
                    baselineWorkItemComparisonResult.AttachmentComparisonResultList = CompareAttachmentsForReportWhenNoChange();
                    baselineWorkItemComparisonResult.LinkComparisonResultList = CompareLinksForReportWhenNoChange();
                }
                else if (WorkItemComparerParams.IsSummarize && !WorkItemComparerParams.IsChanged)
                {
                    // Summary of an unchanged item: only links are compared, and the field and
                    // attachment lists stay null.
                    baselineWorkItemComparisonResult.LinkComparisonResultList = CompareLinksForReport(multipleLinkTypeList, isSummarize,isContextualLinkComparison, baselineAllWorkItemIds);
                }
                else if (!WorkItemComparerParams.IsChanged)
                {
                    // Unchanged and not summarizing: fields and attachments are listed as
                    // unchanged, while links are still compared.
                    baselineWorkItemComparisonResult.FieldComparisonResultList = CompareFieldsForReportWhenNoChange(wiFieldsTypeDict, workItemPropertiesCollection, isSummarize);                            
                    baselineWorkItemComparisonResult.AttachmentComparisonResultList = CompareAttachmentsForReportWhenNoChange();
                    baselineWorkItemComparisonResult.LinkComparisonResultList = CompareLinksForReport(multipleLinkTypeList, isSummarize,isContextualLinkComparison, baselineAllWorkItemIds);
                }
                else
                {
                    // Changed item: fields, attachments and links are all compared.
                    baselineWorkItemComparisonResult.FieldComparisonResultList = CompareFieldsForReport(wiFieldsTypeDict, workItemPropertiesCollection, isSummarize);
                    baselineWorkItemComparisonResult.AttachmentComparisonResultList = CompareAttachmentsForReport();
                    baselineWorkItemComparisonResult.LinkComparisonResultList = CompareLinksForReport(multipleLinkTypeList, isSummarize,isContextualLinkComparison, baselineAllWorkItemIds);
                }

                // The overall status starts as NoChange. It becomes Change if any basic field, any
                // listed field, any attachment or any link has a status other than None.
                bool isWorkItemChanged = false;
                if (baselineWorkItemComparisonResult.BasicComparisonResult != null)
                { 
                    // Basic results count only when they are present and not None. For a one-sided
                    // item, the title and description compare the item with itself and so come out
                    // None.
                    if ((baselineWorkItemComparisonResult.BasicComparisonResult.TitleFieldComparisonResult != null && baselineWorkItemComparisonResult.BasicComparisonResult.TitleFieldComparisonResult.FieldComparisonStatus != ComparisonResultEnum.None) ||
                        (baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult != null && baselineWorkItemComparisonResult.BasicComparisonResult.DescriptionFieldComparisonResult.FieldComparisonStatus != ComparisonResultEnum.None) ||
                        (baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult != null && baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseStepsFieldComparisonResult.FieldComparisonStatus != ComparisonResultEnum.None) ||
                        (baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseParameterFieldComparisonResult != null && baselineWorkItemComparisonResult.BasicComparisonResult.TestCaseParameterFieldComparisonResult.FieldComparisonStatus != ComparisonResultEnum.None))
                    {
                        isWorkItemChanged = true;
                    }
                }
                if (!isWorkItemChanged)
                {
                    if (baselineWorkItemComparisonResult.FieldComparisonResultList != null && baselineWorkItemComparisonResult.FieldComparisonResultList.Count > 0)
                    {
                        // Any non-None field status marks the item changed, and NotApplicable
                        // counts as a change here.
                        isWorkItemChanged = baselineWorkItemComparisonResult.FieldComparisonResultList.Exists(x => x.FieldComparisonStatus != ComparisonResultEnum.None);
                    }
                    // Attachments are checked only while no change has been found yet.
                    if (!isWorkItemChanged && baselineWorkItemComparisonResult.AttachmentComparisonResultList != null && baselineWorkItemComparisonResult.AttachmentComparisonResultList.Count > 0)
                    {
                        isWorkItemChanged = baselineWorkItemComparisonResult.AttachmentComparisonResultList.Exists(x => x.AttachmentComparisonStatus != AttachmentComparisonResultEnum.None);
                    }
                    if (!isWorkItemChanged && baselineWorkItemComparisonResult.LinkComparisonResultList != null && baselineWorkItemComparisonResult.LinkComparisonResultList.Count > 0)
                    {
                        isWorkItemChanged = baselineWorkItemComparisonResult.LinkComparisonResultList.Exists(x => x.LinkComparisonStatus != LinkComparisonResultEnum.None);
                    }
                }
                // Change replaces Added or Removed as well as NoChange.
                if (isWorkItemChanged)
                {
                    baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Change;
                }

                // Equal revisions on a two-sided item with no detected differences force NoChange,
                // even though IsChanged was decided from update ids above.
                if (firstRevisionNumber == secondRevisionNumber && !WorkItemComparerParams.IsComparerWorkItemNotFound && !isWorkItemChanged)
                {
                    baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.NoChange;
                }                        
                // Test parameters are reported through BasicComparisonResult, so any field-level
                // entry for the parameters field is dropped to avoid listing it twice. This runs
                // after the change check, so such an entry can still have set the status to
                // Change.
                if (baselineWorkItemComparisonResult.FieldComparisonResultList != null && baselineWorkItemComparisonResult.FieldComparisonResultList.Count > 0)
                {
                    baselineWorkItemComparisonResult.FieldComparisonResultList.RemoveAll(x => string.Compare(x.FieldReferenceName, "Microsoft.VSTS.TCM.Parameters",StringComparison.CurrentCulture)==0);
                }
                // Success carries the full comparison result as its payload.
                operationResult = new OperationResult(OperationStatusTypes.Success, baselineWorkItemComparisonResult);
            }
            catch (Exception ex)
            {
                // Any exception turns into an Error result with no payload. Callers must check the
                // status before reading the comparison.
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex) { Message = ex.Message };
            }
            DebugLogger.LogEnd("WorkItemComparer", "ExecuteWorkItemComparisonForReport");
            return operationResult;
        }
    }
}
