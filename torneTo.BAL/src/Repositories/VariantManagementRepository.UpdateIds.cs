/*
 * Fills in work item update ids on revision data and document sections, and rebuilds a section
 * tree from a flat list. The three SetUpdateId methods follow one pattern. They pick the work
 * items that need an id and send (id, default DateTime, revision or null, null) tuples to
 * mPersistenceServer.ServerElements.GetWorkItemsUpdateIds. Each returned id is then written back
 * by matching on id, and in the revision package by path. Those methods log start, end and elapsed
 * time, log and swallow exceptions, and report success as a bool. The tree builder and the
 * recursive link walk change caller-owned collections in place.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Utility;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Persistence;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
#region RevisionManagement added
using torneTo.Web.Common.Entities.RevisionLink;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Messaging;
using System.Web;
using System.Runtime.ExceptionServices;
#endregion RevisionManagement added

namespace torneTo.BAL.Repositories
{
    public partial class VariantManagementRepository
    {
        #region PrivateMethods

        /// <summary>
        /// Builds the child tree under parentId by consuming the flat list. Each section whose
        /// ParentId matches is removed from smartDocsSections and returned, and gets its Childrens
        /// from a recursive call on its own Id. Example: flat [1(parent 0), 2(parent 1), 3(parent
        /// 1)] with parentId 0 returns [1] with Childrens [2, 3], and leaves the input empty.
        /// Sections not reachable from parentId stay in the caller's collection.
        /// </summary>
        private SmartDocsSectionCollection SetChildrenInSmartDocsSectionByParentIdRecursively(SmartDocsSectionCollection smartDocsSections, int parentId)
        {
            SmartDocsSectionCollection smartDocsSectionTempCollection = new SmartDocsSectionCollection();
            try
            {
                if (smartDocsSections != null && smartDocsSections.Count > 0)
                {
                    List<SmartDocsSection> matchedSections = smartDocsSections.Where(x => x.ParentId == parentId).ToList();
                    // The matches are removed before recursing, so a section is attached at most
                    // once and deeper calls scan a shrinking list.
                    smartDocsSections.RemoveAll(x => x.ParentId == parentId);
                    if (matchedSections.Count > 0)
                    {
                        for (int count = 0; count < matchedSections.Count; count++)
                        {
                            matchedSections[count].Childrens = SetChildrenInSmartDocsSectionByParentIdRecursively(smartDocsSections, matchedSections[count].Id);
                        }
                        smartDocsSectionTempCollection.AddRange(matchedSections);
                    }

                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown here, unlike the other methods in this file, which log and
                // return normally.
                DebugLogger.LogError(ex);
                throw;
            }

            // Null or empty input, or no section under parentId, gives an empty collection rather
            // than null.
            return smartDocsSectionTempCollection;
        }


        /// <summary>
        /// Depth-first, pre-order walk. Each link returned by GetLinksTo for the context item
        /// continues the walk at that link's ToWorkItem. Results accumulate in the caller's
        /// revWiInfos list.
        /// </summary>
        private void GetRevWorkItemInfosRecursively(RevVersionPackage versionPackage, RevWorkItemInfo contextWorkItem, List<RevWorkItemInfo> revWiInfos)
        {
            try
            {
                List<RevLink> childLinks = versionPackage.GetLinksTo(contextWorkItem).ToList();
                // Added before recursing, so every item precedes the items reached through its
                // links.
                revWiInfos.Add(contextWorkItem);
                if (childLinks.Count > 0)
                {
                    childLinks.ForEach(relation =>
                    {
                        GetRevWorkItemInfosRecursively(versionPackage, relation.ToWorkItem, revWiInfos);
                    });
                }
            }
            catch (Exception error)
            {
                // The error is logged and not rethrown, so the caller keeps whatever items were
                // collected before the failure and is not told the walk stopped early.
                DebugLogger.LogError(error);
            }
        }


        /// <summary>
        /// It will set a workitem updateid and update in revworkiteminfos and in version package.
        /// </summary>
        private bool SetUpdateIdInLiveRevWorkItemInfos(RevVersionPackage versionPackage, List<RevWorkItemInfo> revInfos, Dictionary<int, int> liveWorkItemUpdateIds = null)
        {
            DebugLogger.LogStart(nameof(VariantManagementRepository), nameof(SetUpdateIdInLiveRevWorkItemInfos));
            long totalTicks;          
            // endTime first holds the start time, and totalTicks keeps its ticks until it is
            // turned into the elapsed count after the try block.
            DateTime endTime = DateTime.Now;
            totalTicks = endTime.Ticks;
            // Stays false on a null argument, when the lookup yields no ids, or when an exception
            // is thrown. It becomes true only after the write-back loop finishes, or when no item
            // is live.
            bool isSuccess = false;
            try
            {
                if (versionPackage != null && revInfos != null)
                {
                    if (revInfos.Any(x => x.IsLive))
                    {
                        List<Tuple<int, DateTime,int?,DateTime?>> workItemInfos = new List<Tuple<int, DateTime, int?, DateTime?>>();
                        Dictionary<int, int> updateIds = new Dictionary<int, int>();
                        // A non-empty liveWorkItemUpdateIds from the caller replaces the server
                        // lookup and is used as is, keyed by work item id. Null or empty triggers
                        // the lookup.
                        if (liveWorkItemUpdateIds == null || liveWorkItemUpdateIds.Count == 0)
                        {
                            foreach (RevWorkItemInfo revInfo in revInfos)
                            {
                                if (revInfo.IsLive)
                                {
                                    // Only live items are requested. The DateTime is default and
                                    // the last two elements are null, whereas the lock method
                                    // passes the item's revision.
                                    workItemInfos.Add(new Tuple<int, DateTime, int?, DateTime?>(revInfo.WorkItemId, new DateTime(), null, null));
                                }
                            }
                            DebugLogger.LogInfo("workItemInfos count is : " + workItemInfos.Count);
                            updateIds = mPersistenceServer.ServerElements.GetWorkItemsUpdateIds(workItemInfos, false);
                        }
                        else
                        {
                            updateIds = liveWorkItemUpdateIds;
                        }

                        // An empty result returns false without touching the package.
                        if (updateIds.Count > 0)
                        {
                            DebugLogger.LogInfo("updateIds count is: " + updateIds.Count);
                            // Every entry of revInfos is visited, not only live ones, so a
                            // non-live entry whose WorkItemId is in the dictionary is also written
                            // back.
                            foreach (RevWorkItemInfo revInfo in revInfos)
                            {
                                if (updateIds.ContainsKey(revInfo.WorkItemId))
                                {
                                    int updateId = updateIds[revInfo.WorkItemId];
                                    // The dictionary is keyed by WorkItemId, but package entries
                                    // are matched by Path. The root is updated whatever its IsLive
                                    // flag, while root items and link ends must also be live.
                                    if (versionPackage.PackageRoot.Path == revInfo.Path)
                                    {
                                        versionPackage.PackageRoot.WorkItemUpdateId = updateId;
                                    }
                                    // Find returns only the first live root item with this path,
                                    // so a second live root item with the same path keeps its old
                                    // id.
                                    RevWorkItemInfo matchedWorkItemInfo = versionPackage.RootItems.Find(info => info.IsLive && info.Path == revInfo.Path);
                                    if (matchedWorkItemInfo != null)
                                    {
                                        int matcherWorkItemInfoIndex = versionPackage.RootItems.IndexOf(matchedWorkItemInfo);
                                        matchedWorkItemInfo.WorkItemUpdateId = updateId;
                                        versionPackage.RootItems[matcherWorkItemInfoIndex] = matchedWorkItemInfo;
                                    }
                                    // Every link whose source is a live item at this path gets the
                                    // id. The next statement does the same for link targets, so a
                                    // link can be updated at both ends.
                                    versionPackage.Items.FindAll(link => link.FromWorkItem.IsLive && link.FromWorkItem.Path == revInfo.Path).ToList().ForEach((link) =>
                                    {
                                        link.FromWorkItem.WorkItemUpdateId = updateId;
                                    });
                                    versionPackage.Items.Where(x => x.ToWorkItem.IsLive && x.ToWorkItem.Path == revInfo.Path).ToList().ForEach((link) =>
                                    {
                                        link.ToWorkItem.WorkItemUpdateId = updateId;
                                    });
                                }
                            }
                            isSuccess = true;
                        }
                    }//live items update id setting
                    else
                    {
                        isSuccess = true;
                    }
                }
            }
            catch (Exception error)
            {
                DebugLogger.LogError(error);
            }
            endTime = DateTime.Now;
            totalTicks = endTime.Ticks - totalTicks;
            // new DateTime(elapsed ticks) is used only to split the time into Minute, Second and
            // Millisecond parts, so whole hours are dropped: 61 minutes 2 seconds is logged as 1
            // min and 2 secs.
            DebugLogger.LogInfo("***Time taken to SetUpdateIdInLiveRevWorkItemInfos: " + new DateTime(totalTicks).Minute.ToString() + "mins and " + new DateTime(totalTicks).Second.ToString() + "secs and " + new DateTime(totalTicks).Millisecond.ToString() + " milliseconds.");
            DebugLogger.LogEnd(nameof(VariantManagementRepository), nameof(SetUpdateIdInLiveRevWorkItemInfos));
            return isSuccess;
        }

        /// <summary>
        /// It will set a workitem updateid in sections/taglist.
        /// </summary>
        private bool SetUpdateIdInLiveSections(SmartDocsSectionCollection sectionCollection)
        {
            DebugLogger.LogStart(nameof(VariantManagementRepository), nameof(SetUpdateIdInLiveSections));
            long totalTicks;            
            DateTime endTime = DateTime.Now;
            totalTicks = endTime.Ticks;
            bool isSuccess = false;
            try
            {               
                // A null or empty collection returns false. When no section's work item is live,
                // it returns true without a lookup.
                if (sectionCollection != null && sectionCollection.Count > 0)
                {
                    // TagSection and its WorkItemInfo are read for every section. A null there
                    // throws, which is caught below and yields false.
                    if (sectionCollection.Any(x => x.TagSection.WorkItemInfo.IsLive))
                    {
                        List<Tuple<int, DateTime, int?, DateTime?>> workItemInfos = new List<Tuple<int, DateTime, int?, DateTime?>>();
                        foreach (SmartDocsSection smartDocsSection in sectionCollection)
                        {
                            if (smartDocsSection.TagSection.WorkItemInfo.IsLive)
                            {
                                // The request key is the section's Id, not WorkItemInfo.WorkItemId
                                // as in the other two methods. The returned ids are matched back
                                // by the same Id.
                                workItemInfos.Add(new Tuple<int, DateTime, int?, DateTime?>(smartDocsSection.Id, new DateTime(), null, null));
                            }
                        }
                        DebugLogger.LogInfo("workItemInfos count is : " + workItemInfos.Count);
                        Dictionary<int, int> updateIds = mPersistenceServer.ServerElements.GetWorkItemsUpdateIds(workItemInfos, false);
                        if (updateIds.Count > 0)
                        {
                            DebugLogger.LogInfo("updateIds count is: " + updateIds.Count);
                            // Only sections directly in this collection are updated. Their
                            // Childrens are not visited and no revision package is changed.
                            foreach (SmartDocsSection smartDocsSection in sectionCollection)
                            {
                                if (updateIds.ContainsKey(smartDocsSection.Id))
                                {
                                    int updateId = updateIds[smartDocsSection.Id];
                                    // The id goes to both the tag section's work item info and the
                                    // section itself, keeping the two in step.
                                    smartDocsSection.TagSection.WorkItemInfo.WorkItemUpdateId = updateId;
                                    smartDocsSection.UpdateId = updateId;
                                }
                            }
                            isSuccess = true;
                        }
                    }
                    else
                    {
                        isSuccess = true;
                    }
                }
            }
            catch (Exception error)
            {
                DebugLogger.LogError(error);
            }
            endTime = DateTime.Now;
            totalTicks = endTime.Ticks - totalTicks;
            DebugLogger.LogInfo("***Time taken to SetUpdateIdInLiveSections: " + new DateTime(totalTicks).Minute.ToString() + "mins and " + new DateTime(totalTicks).Second.ToString() + "secs and " + new DateTime(totalTicks).Millisecond.ToString() + " milliseconds.");
            DebugLogger.LogEnd(nameof(VariantManagementRepository), nameof(SetUpdateIdInLiveSections));
            return isSuccess;
        }


        /// <summary>
        /// Looks up update ids for sections whose work item is not live, not deleted and still has
        /// WorkItemUpdateId -1. Each id is then written to the section and to matching entries of
        /// the revision package.
        /// </summary>
        private bool SetUpdateIdInLockRevWorkItemInfos(RevVersionPackage versionPackage, SmartDocsSectionCollection sectionCollection)
        {
            DebugLogger.LogStart(nameof(VariantManagementRepository), nameof(SetUpdateIdInLockRevWorkItemInfos));
            // Holds the start ticks until it is replaced by the elapsed count after the try block.
            long totalTicks = DateTime.Now.Ticks;
            bool isSuccess = false;
            try
            {               
                // A null package, or a null or empty collection, returns false.
                if (versionPackage != null && sectionCollection != null && sectionCollection.Count > 0)
                {
                    List<SmartDocsSection> lockSectionsUpdateIdNotSet = new List<SmartDocsSection>();
                    sectionCollection.ForEach(section => 
                    {
                        RevWorkItemInfo revInfo = section.TagSection.WorkItemInfo;                        
                        // Only -1 counts as unset here. A section that already received an id from
                        // an earlier call is skipped, so it is not requested again.
                        if (!revInfo.IsLive && !section.IsDeleted && revInfo.WorkItemUpdateId == -1)
                        {
                            lockSectionsUpdateIdNotSet.Add(section);
                        }
                    });
                    if (lockSectionsUpdateIdNotSet.Count > 0)
                    {
                        List<Tuple<int, DateTime, int?, DateTime?>> workItemInfos = new List<Tuple<int, DateTime, int?, DateTime?>>();
                        lockSectionsUpdateIdNotSet.ForEach(section =>
                        {
                            RevWorkItemInfo revInfo = section.TagSection.WorkItemInfo;
                            // Unlike the live lookups, the item's WorkItemRev is passed as the
                            // third element, so the id is requested for that revision.
                            workItemInfos.Add(new Tuple<int, DateTime, int?, DateTime?>(revInfo.WorkItemId, new DateTime(), revInfo.WorkItemRev, null));
                        });

                        DebugLogger.LogInfo("workItemInfos count is : " + workItemInfos.Count);

                        Dictionary<int, int> updateIds = mPersistenceServer.ServerElements.GetWorkItemsUpdateIds(workItemInfos, false);
                        // An empty result returns false, and the selected sections keep -1.
                        if (updateIds.Count > 0)
                        {
                            DebugLogger.LogInfo("updateIds count is: " + updateIds.Count);
                            lockSectionsUpdateIdNotSet.ForEach(section =>
                            {
                                RevWorkItemInfo revInfo = section.TagSection.WorkItemInfo;
                                // A section whose work item id is missing from a non-empty result
                                // keeps -1, and the method still returns true.
                                if (updateIds.ContainsKey(revInfo.WorkItemId))
                                {
                                    int updateId = updateIds[revInfo.WorkItemId];
                                    section.TagSection.WorkItemInfo.WorkItemUpdateId = updateId;
                                    section.UpdateId = updateId;
                                    // Package entries are matched by path. The root is updated for
                                    // any IsLive value, but root items and link ends only when
                                    // live. So a locked section changes them only where the
                                    // package holds a live item at the same path.
                                    if (versionPackage.PackageRoot.Path == revInfo.Path)
                                    {
                                        versionPackage.PackageRoot.WorkItemUpdateId = updateId;
                                    }
                                    RevWorkItemInfo matchedWorkItemInfo = versionPackage.RootItems.Find(info => info.IsLive && info.Path == revInfo.Path);
                                    if (matchedWorkItemInfo != null)
                                    {
                                        int matcherWorkItemInfoIndex = versionPackage.RootItems.IndexOf(matchedWorkItemInfo);
                                        matchedWorkItemInfo.WorkItemUpdateId = updateId;
                                        versionPackage.RootItems[matcherWorkItemInfoIndex] = matchedWorkItemInfo;
                                    }
                                    versionPackage.Items.FindAll(link => link.FromWorkItem.IsLive && link.FromWorkItem.Path == revInfo.Path).ToList().ForEach((link) =>
                                    {
                                        link.FromWorkItem.WorkItemUpdateId = updateId;
                                    });
                                    versionPackage.Items.Where(x => x.ToWorkItem.IsLive && x.ToWorkItem.Path == revInfo.Path).ToList().ForEach((link) =>
                                    {
                                        link.ToWorkItem.WorkItemUpdateId = updateId;
                                    });
                                }
                            });
                            isSuccess = true;
                        }
                    }
                    else
                    {
                        // No section needing an id counts as success.
                        isSuccess = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            totalTicks = DateTime.Now.Ticks - totalTicks;
            // Same elapsed-time formatting as above: only minutes, seconds and milliseconds are
            // shown.
            DebugLogger.LogInfo("***Time taken to SetUpdateIdInLockRevWorkItemInfos: " + new DateTime(totalTicks).Minute.ToString() + "mins and " + new DateTime(totalTicks).Second.ToString() + "secs and " + new DateTime(totalTicks).Millisecond.ToString() + " milliseconds.");
            DebugLogger.LogEnd(nameof(VariantManagementRepository), nameof(SetUpdateIdInLockRevWorkItemInfos));
            return isSuccess;
        }
        #endregion
    }
}
