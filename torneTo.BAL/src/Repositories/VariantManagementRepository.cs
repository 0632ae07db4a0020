/*
 * Adds, removes, relinks, versions and locks workitems inside version packages, locks and unlocks
 * whole packages, and links packages to each other. Each public method logs start and end, times
 * itself, hands the real work to a matching Core method and wraps what comes back in an
 * OperationResult; any exception becomes a Failed result that carries it. The methods that change
 * the visible hierarchy also keep a Redis paging cache in step. They load the
 * RevSmartDocsPagingCache stored under the caller's paging id, swap in the updated parent section,
 * drop stale sections, append the new ones, re-sort with SortEx and write the cache back with a
 * three-hour expiry. They treat the first element of the Core result as the parent and the
 * remaining elements as new sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Web;

using torneTo.Web.Common;
using torneTo.Web.Common.Utility;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.BAL.Models.VariantManagement;

namespace torneTo.BAL.Repositories
{
    public partial class VariantManagementRepository : IContentModel, ISaveAsTemplateComponent, IVersionManagement, IRollback, torneTo.Web.Common.Interfaces.Mongo.IIndexableMongoMeta,ISyncToSourceControl
    {
        #region WorkItem level operations

        /// <summary>
        /// Adds already existing workitems under the DTO's context section and merges the new
        /// sections into the caller's paging cache. On success the payload is a SmartDocsResult:
        /// the context section comes first, then the new sections, plus ApproximateIndex, the
        /// position of the first new section in the re-sorted cache, or -1 when nothing was merged.
        /// The paging id must already exist in Redis, and a live workitem that the cache has
        /// already traversed cannot be added again.
        /// </summary>
        public OperationResult AddExistingWorkItem(AddExistingWorkItemDTO addExistingWorkItemDto, float tzOffset = 0)
        {
            DebugLogger.LogStart("VariantManagementRepository", "AddExistingWorkItem");
            // Start time for the elapsed-minutes debug line written just before the method
            // returns.
            DateTime dtStart = DateTime.Now;
            // Stays null unless the condition below sets it to true, so the Core call gets a
            // three-state value rather than a plain false.
            bool? CreateExtensionHierarchy = null;
            OperationResult opResult = null;

            try
            {
                RevSmartDocsPagingCache pagingCache = null;
                string pagingUniqueId = addExistingWorkItemDto.PagingUniqueId;
                // A missing paging id throws, and the outer catch turns that into a Failed result
                // carrying the exception. Nothing has been changed by then.
                if (RedisHelper.KeyExist(pagingUniqueId))
                {
                    pagingCache = RedisHelper.Get<RevSmartDocsPagingCache>(pagingUniqueId);
                }
                else
                {
                    throw new Exception("Paging Unique ID not found.");
                }

                // Collects the ids of live workitems that the paging cache has already traversed.
                // Non-live workitems skip this check, so they can be added more than once.
                StringBuilder liveWorkItemIds = new StringBuilder();
                foreach (RevWorkItemInfo workItemToAdd in addExistingWorkItemDto.WorkItemsToAdd)
                {
                    if (workItemToAdd.IsLive)
                    {
                        if (pagingCache.TraversedItems.Contains(workItemToAdd.WorkItemId.ToString()))
                        {
                            // The cache holds traversed ids as strings, so the id is compared in
                            // its ToString form.
                            liveWorkItemIds.Append(workItemToAdd.WorkItemId.ToString() + " ,");
                        }
                    }
                }
                if (liveWorkItemIds.Length > 0)
                {
                    // Drops the final comma only. For live ids 12 and 34, the builder holds "12
                    // ,34 ," and the message gets "12 ,34 ".
                    liveWorkItemIds = liveWorkItemIds.Remove(liveWorkItemIds.Length - 1, 1);
                    throw new Exception(String.Format("Live WorkItems with Ids: {0} are already added to the package.", liveWorkItemIds));
                }
                SmartDocsSectionCollection newSmartDocsSectionCollection = new SmartDocsSectionCollection();
                SmartDocsSection parentSmartDocsSection = null;
                try
                {
                    int childCount = addExistingWorkItemDto.ContextSmartDocsSection.TagSection.ChildCount;
                    // The extension hierarchy is requested only when the context section already
                    // has children and exactly one workitem is being added. With several
                    // workitems, LastChildId is fixed up by hand below instead.
                    if (childCount > 0 && addExistingWorkItemDto.WorkItemsToAdd.Length == 1)
                    {
                        CreateExtensionHierarchy = true;
                    }
                    SmartDocsSectionCollection tempCollection = AddExistingWorkItemCore(
                                                                    addExistingWorkItemDto.ContextSmartDocsSection,
                                                                    addExistingWorkItemDto.WorkItemsToAdd,
                                                                    addExistingWorkItemDto.Columns,
                                                                    addExistingWorkItemDto.Comment,
                                                                    -1, 
                                                                    CreateExtensionHierarchy, 
                                                                    true, 
                                                                    tzOffset);
                    // A null result is only logged here. The collection then stays empty, so the
                    // method ends with a Failed result further down.
                    if (tempCollection == null)
                    {
                        DebugLogger.LogInfo("Failed to get Smart Docs Section Collection when adding existing workitem.");
                    }
                    else
                    {
                        // The first element is the updated parent. It is taken out so that the
                        // remaining elements, the new sections, can be merged into the cache on
                        // their own.
                        parentSmartDocsSection = tempCollection[0];
                        tempCollection.RemoveAt(0);
                        newSmartDocsSectionCollection.AddRange(tempCollection);
                        // When several workitems go under a parent that already had children, the
                        // parent's LastChildId is set to the last of its direct children after
                        // sorting. The same value is copied to the DTO's context section because
                        // that object leads the returned collection.
                        if (childCount > 0 && addExistingWorkItemDto.WorkItemsToAdd.Length > 1)
                        {
                            List<SmartDocsSection> retVal = tempCollection.FindAll(x => x.ParentId == parentSmartDocsSection.Id);
                            if (retVal != null && retVal.Count > 0)
                            {
                                SmartDocsSectionCollection tempChildrenCol = new SmartDocsSectionCollection();
                                tempChildrenCol.AddRange(retVal);
                                tempChildrenCol.SortEx();
                                // SortEx puts the children in display order, so Last() is the
                                // child shown at the bottom. Only children whose ParentId matches
                                // the parent's Id count, not deeper descendants.
                                parentSmartDocsSection.LastChildId = tempChildrenCol.Last().UniqueId;
                                addExistingWorkItemDto.ContextSmartDocsSection.LastChildId = parentSmartDocsSection.LastChildId;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                    DebugLogger.LogEnd("VariantManagementRepository", "AddExistingWorkItem");
                    throw;
                }

                // -1 is returned to the caller whenever no sections were merged into the cache.
                int approximateIndex = -1;
                if (parentSmartDocsSection != null && newSmartDocsSectionCollection.Count > 0)
                {
                    // The cached parent is found by UniqueId and replaced in place, at the same
                    // index, by the updated instance from the Core result.
                    SmartDocsSection temp = pagingCache.SmartDocsSections.Find(section => section.UniqueId == parentSmartDocsSection.UniqueId);
                    int index = pagingCache.SmartDocsSections.IndexOf(temp);

                    //Replace the parent smart docs section
                    pagingCache.SmartDocsSections.Remove(temp);
                    pagingCache.SmartDocsSections.Insert(index, parentSmartDocsSection);

                    // New sections are appended at the end and SortEx then moves them into
                    // hierarchy order. Their final positions therefore come from the sort, not
                    // from the order in which they were added.
                    pagingCache.SmartDocsSections.AddRange(newSmartDocsSectionCollection);
                    pagingCache.SmartDocsSections.SortEx();

                    // Writes the whole cache object back under the same id. The three-hour expiry
                    // restarts with each write.
                    RedisHelper.Set(pagingUniqueId, pagingCache, TimeSpan.FromHours(3));
                    // Looks up the first new section after the sort. For example, if it lands
                    // right after a parent at index 4, the client receives 5 as the place to
                    // scroll to.
                    approximateIndex = pagingCache.SmartDocsSections.IndexOf(newSmartDocsSectionCollection.First());
                }

                // Empty means the Core call returned null or returned only the parent, so nothing
                // new was added.
                if (newSmartDocsSectionCollection.Count == 0)
                {
                    opResult = new OperationResult(OperationStatusTypes.Failed);
                }
                else
                {
                    // The context section, which may now carry an updated LastChildId, is placed
                    // first so the client can refresh it along with the new rows.
                    newSmartDocsSectionCollection.Insert(0, addExistingWorkItemDto.ContextSmartDocsSection);

                    SmartDocsResult resultObj = new SmartDocsResult
                    {
                        SmartDocsSectionCollection = newSmartDocsSectionCollection,
                        ApproximateIndex = approximateIndex
                    };
                    opResult = new OperationResult(OperationStatusTypes.Success, resultObj);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                opResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            // Elapsed time is logged in minutes on both the success and the failure path.
            DebugLogger.LogDebug(string.Format("## Time to Add Existing Workitem in package in Version package: {0} minutes", (DateTime.Now - dtStart).TotalMinutes));
            DebugLogger.LogEnd("VariantManagementRepository", "AddExistingWorkItem");
            return opResult;
        }

        /// <summary>
        /// Removes each workitem described in the array from its parent section. The payload holds
        /// one bool per DTO, in array order, exactly as the Core call reported it. The paging cache
        /// is not touched here.
        /// </summary>
        public OperationResult RemoveWorkItem(VersionPackageSmartDocsDTO[] vpSmDto)
        {
            DebugLogger.LogStart("VariantManagementRepository", "RemoveWorkItem");
            DateTime dtStart = DateTime.Now;
            OperationResult opResult = null;

            try
            {
                List<bool> removeActionResult = new List<bool>();
                // Items are processed one by one. An exception on any item ends the loop, and the
                // results gathered so far are lost because the whole call becomes Failed.
                for (int i = 0; i < vpSmDto.Length; i++)
                {
                    bool retVal = RemoveWorkItemCore(vpSmDto[i].ParentSmartDocsSection, vpSmDto[i].ContextSmartDocsSection, true, true, true);
                    removeActionResult.Add(retVal);
                }
                opResult = new OperationResult(OperationStatusTypes.Success, removeActionResult.ToArray());
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                opResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogDebug(string.Format("## Time to Remove Workitem from Version package: {0} minutes", (DateTime.Now - dtStart).TotalMinutes));
            DebugLogger.LogEnd("VariantManagementRepository", "RemoveWorkItem");
            return opResult;
        }

        /// <summary>
        /// Breaks the workitem link for each DTO in the array and returns one Core-reported bool
        /// per element, in array order. Like RemoveWorkItem, it does not update the paging cache,
        /// and the first exception fails the whole call.
        /// </summary>
        public OperationResult BreakWorkItemLink(VersionPackageSmartDocsDTO[] vpSmDto)
        {
            DebugLogger.LogStart("VariantManagementRepository", "BreakWorkItemLink");
            DateTime dtStart = DateTime.Now;
            OperationResult opResult = null;

            try
            {
                List<bool> breakWorkItemResult = new List<bool>();
                for (int i = 0; i < vpSmDto.Length; i++)
                {
                    bool retVal = BreakWorkItemLinkCore(vpSmDto[i].ParentSmartDocsSection, vpSmDto[i].ContextSmartDocsSection, true);
                    breakWorkItemResult.Add(retVal);
                }
                opResult = new OperationResult(OperationStatusTypes.Success, breakWorkItemResult.ToArray());
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                opResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogDebug(String.Format("## Time to Break Workitem Link from Version package: {0} minutes", (DateTime.Now - dtStart).TotalMinutes));
            DebugLogger.LogEnd("VariantManagementRepository", "BreakWorkItemLink");
            return opResult;
        }
        
        #endregion WorkItem level operations
        #region Version Package level operations

        /// <summary>
        /// Locks the whole version package by id. The payload is the bool returned by the Core
        /// call, and any exception yields a Failed result.
        /// </summary>
        public OperationResult LockVersionPackage(string versionPackageId)
        {
            DebugLogger.LogStart("VariantManagementRepository", "LockVersionPackage");
            DateTime dtStart = DateTime.Now;
            OperationResult opResult = null;

            try
            {
                bool retVal = LockVersionPackageCore(versionPackageId);
                opResult = new OperationResult(OperationStatusTypes.Success, retVal);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                opResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogDebug(String.Format("## Time to Lock Version package: {0} minutes", (DateTime.Now - dtStart).TotalMinutes));
            DebugLogger.LogEnd("VariantManagementRepository", "LockVersionPackage");
            return opResult;
        }

        /// <summary>
        /// Mirror of LockVersionPackage. It unlocks the package by id and returns the Core call's
        /// bool as the payload.
        /// </summary>
        public OperationResult UnLockVersionPackage(string versionPackageId)
        {
            DebugLogger.LogStart("VariantManagementRepository", "UnLockVersionPackage");
            DateTime dtStart = DateTime.Now;
            OperationResult opResult = null;

            try
            {
                bool retVal = UnLockVersionPackageCore(versionPackageId);
                opResult = new OperationResult(OperationStatusTypes.Success, retVal);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                opResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogDebug(String.Format("## Time to Lock Version package: {0} minutes", (DateTime.Now - dtStart).TotalMinutes));
            DebugLogger.LogEnd("VariantManagementRepository", "UnLockVersionPackage");
            return opResult;
        }

        #endregion Version Package level operations
        
        #region Advanced level operations

        /// <summary>
        /// Changes the type of the context workitem under the given parent, then replaces that
        /// workitem and its descendants in the paging cache with the freshly built sections. revId,
        /// asOfDate, isLive and tzOffset are only passed through to the Core call. The Core result
        /// is returned as is, parent element included.
        /// </summary>
        public OperationResult UpdateChangeWorkItemType(
                                                        SmartDocsSection parentSmartDocsSection,
                                                        SmartDocsSection contextSmartDocsSection,
                                                        SmartDocDisplayPropsCollection columns,
                                                        string pagingUniqueId,
                                                        int revId = -1,
                                                        DateTime asOfDate = default(DateTime),
                                                        bool isLive = false,
                                                        float tzOffset = 0
                                                       )
        {
            DebugLogger.LogStart("VariantManagementRepository", "UpdateChangeWorkItemType");
            DateTime dtStart = DateTime.Now;
            OperationResult opResult = null;

            try
            {
                RevSmartDocsPagingCache pagingCache = null;
                // Same paging-cache precondition as AddExistingWorkItem: an unknown id makes the
                // call Failed before any change is made.
                if (RedisHelper.KeyExist(pagingUniqueId))
                {
                    pagingCache = RedisHelper.Get<RevSmartDocsPagingCache>(pagingUniqueId);
                }
                else
                {
                    throw new Exception("Paging Unique ID not found.");
                }

                SmartDocsSectionCollection newRevSmartDocsSectionCollection = UpdateChangeWiTypeCore(
                                                                                                    parentSmartDocsSection,
                                                                                                    contextSmartDocsSection,
                                                                                                    columns,
                                                                                                    revId,
                                                                                                    asOfDate,
                                                                                                    isLive,
                                                                                                    tzOffset
                                                                                                    );
                // The cache is merged only when the result holds more than the first element. A
                // result with a single element still counts as Success, but the cache is left as
                // it was.
                if (newRevSmartDocsSectionCollection != null && newRevSmartDocsSectionCollection.Count > 1)
                {
                    SmartDocsSection temp = pagingCache.SmartDocsSections.Find(section => section.UniqueId == parentSmartDocsSection.UniqueId);
                    int index = pagingCache.SmartDocsSections.IndexOf(temp);

                    //Replace the parent smart docs section
                    pagingCache.SmartDocsSections.Remove(temp);
                    pagingCache.SmartDocsSections.Insert(index, parentSmartDocsSection);

                    //Remove sections of the updated workitem and its children. 
                    List<SmartDocsSection> sectionsToRemove = pagingCache.SmartDocsSections.FindAll(section => section.TagSection != null && section.TagSection.WorkItemInfo != null
                        && contextSmartDocsSection.TagSection != null && (
                        section.TagSection.WorkItemInfo.Path == contextSmartDocsSection.TagSection.WorkItemInfo.Path
                        || section.TagSection.WorkItemInfo.ParentPath.StartsWith(contextSmartDocsSection.TagSection.WorkItemInfo.Path))).ToList();
                    // The matches are collected first and then removed by membership, so the list
                    // is never changed while FindAll is still scanning it.
                    pagingCache.SmartDocsSections.RemoveAll(section => sectionsToRemove.Contains(section));

                    //Add new sections after the update.
                    pagingCache.SmartDocsSections.AddRange(newRevSmartDocsSectionCollection.GetRange(1, newRevSmartDocsSectionCollection.Count - 1));

                    // Sorting after the append puts the new sections back into hierarchy order
                    // before the cache is saved.
                    pagingCache.SmartDocsSections.SortEx();

                    //Update cache
                    RedisHelper.Set(pagingUniqueId, pagingCache, TimeSpan.FromHours(3));
                }

                // A null result skips the cache merge above and is reported as Failed, with a
                // message string as the payload.
                if (newRevSmartDocsSectionCollection == null)
                {
                    opResult = new OperationResult(OperationStatusTypes.Failed, "Failed to get Smart Docs Section Collection");
                }
                else
                {
                    SmartDocsResult resultObj = new SmartDocsResult
                    {
                        SmartDocsSectionCollection = newRevSmartDocsSectionCollection,
                    };
                    opResult = new OperationResult(OperationStatusTypes.Success, resultObj);
                }
         
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                opResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogDebug(String.Format("## Time to Update Change WorkItm Type in package: {0} minutes", (DateTime.Now - dtStart).TotalMinutes));
            DebugLogger.LogEnd("VariantManagementRepository", "UpdateChangeWorkItemType");
            return opResult;
        }
     
        /// <summary>
        /// Sets which version, chosen by updateId and revId, the context workitem shows in the
        /// package. The workitem's cached sections and those of its descendants are then replaced
        /// by the rebuilt ones. The Core result is returned whole. A null result is Failed, while a
        /// result with only the first element succeeds without changing the cache.
        /// </summary>
        public OperationResult SetWorkItemVersion(
                                                    SmartDocsSection parentSmartDocsSection,
                                                    SmartDocsSection contextSmartDocsSection,
                                                    SmartDocDisplayPropsCollection columns,
                                                    string pagingUniqueId,
                                                    int updateId = -1, int revId = -1,
                                                    bool isLive = false,
                                                    float tzOffset = 0
                                                )
        {
            DebugLogger.LogStart("VariantManagementRepository", "SetWorkItemVersion");
            DateTime dtStart = DateTime.Now;
            OperationResult opResult = null;

            try
            {
                RevSmartDocsPagingCache pagingCache = null;
                if (RedisHelper.KeyExist(pagingUniqueId))
                {
                    pagingCache = RedisHelper.Get<RevSmartDocsPagingCache>(pagingUniqueId);
                }
                else
                {
                    throw new Exception("Paging Unique ID not found.");
                }

                SmartDocsSectionCollection newSmartDocsSectionCollection = SetWorkItemVersionCore(
                                                                                                parentSmartDocsSection,
                                                                                                contextSmartDocsSection,
                                                                                                columns,
                                                                                                updateId,
                                                                                                revId,
                                                                                                isLive,
                                                                                                tzOffset
                                                                                                  );
                if (newSmartDocsSectionCollection != null)
                {
                    
                    // As in UpdateChangeWorkItemType, only the elements after the first are merged
                    // into the cache, so a single-element result leaves the cache untouched.
                    if (newSmartDocsSectionCollection.Count > 1)
                    {
                        SmartDocsSection temp = pagingCache.SmartDocsSections.Find(section => section.UniqueId == parentSmartDocsSection.UniqueId);
                        int index = pagingCache.SmartDocsSections.IndexOf(temp);

                        //Replace the parent smart docs section
                        pagingCache.SmartDocsSections.Remove(temp);
                        pagingCache.SmartDocsSections.Insert(index, parentSmartDocsSection);

                        //Remove sections of the updated workitem and its children. 
                        List<SmartDocsSection> sectionsToRemove = pagingCache.SmartDocsSections.FindAll(section => (section.TagSection.WorkItemInfo.Path == contextSmartDocsSection.TagSection.WorkItemInfo.Path
                        || section.TagSection.WorkItemInfo.ParentPath.StartsWith(contextSmartDocsSection.TagSection.WorkItemInfo.Path)));
                        pagingCache.SmartDocsSections.RemoveAll(section => sectionsToRemove.Contains(section));

                        //Add new sections after the update.
                        pagingCache.SmartDocsSections.AddRange(newSmartDocsSectionCollection.GetRange(1, newSmartDocsSectionCollection.Count - 1));

                        pagingCache.SmartDocsSections.SortEx();

                        //Update cache
                        RedisHelper.Set(pagingUniqueId, pagingCache, TimeSpan.FromHours(3));
                    }

                    SmartDocsResult resultObj = new SmartDocsResult
                    {
                        SmartDocsSectionCollection = newSmartDocsSectionCollection,
                    };
                    opResult = new OperationResult(OperationStatusTypes.Success, resultObj);
                }
                else
                {
                    opResult = new OperationResult(OperationStatusTypes.Failed, "Failed to get Smart Docs Section Collection");
                }
                 
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                opResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogDebug(String.Format("## Time to Set Work Item Version in package: {0} minutes", (DateTime.Now - dtStart).TotalMinutes));
            DebugLogger.LogEnd("VariantManagementRepository", "SetWorkItemVersion");
            return opResult;
        }

        /// <summary>
        /// Locks the hierarchy under the context workitem and swaps the cached sections under that
        /// path for the ones the Core call rebuilds. The Core result is returned whole on success,
        /// and a null result is reported as Failed with a message payload.
        /// </summary>
        public OperationResult LockHierarchy(
                                                SmartDocsSection parentSmartDocsSection,
                                                SmartDocsSection contextSmartDocsSection, 
                                                string pagingUniqueId,
                                                float tzOffset = 0
                                            )
        {
            DebugLogger.LogStart("VariantManagementRepository", "LockHierarchy");
            DateTime dtStart = DateTime.Now;
            OperationResult opResult = null;

            try
            {
                RevSmartDocsPagingCache pagingCache = null;
                if (RedisHelper.KeyExist(pagingUniqueId))
                {
                    pagingCache = RedisHelper.Get<RevSmartDocsPagingCache>(pagingUniqueId);
                }
                else
                {
                    throw new Exception("Paging Unique ID not found.");
                }

                // The path is read before the Core call, so the cache cleanup below uses the
                // context path as it was on entry.
                string contextPath = contextSmartDocsSection.TagSection.WorkItemInfo.Path;


                SmartDocsSectionCollection newSmartDocsSectionCollection = LockHierarchyCore(     
                                                                                            parentSmartDocsSection,
                                                                                            contextSmartDocsSection, 
                                                                                            tzOffset
                                                                                            );

                if (newSmartDocsSectionCollection != null)
                {
                    // A result holding only the first element is still a success, but nothing is
                    // merged into the cache.
                    if (newSmartDocsSectionCollection.Count > 1)
                    {
                        SmartDocsSection temp = pagingCache.SmartDocsSections.Find(section => section.UniqueId == parentSmartDocsSection.UniqueId);
                        int index = pagingCache.SmartDocsSections.IndexOf(temp);

                        //Replace the parent smart docs section
                        pagingCache.SmartDocsSections.Remove(temp);
                        pagingCache.SmartDocsSections.Insert(index, parentSmartDocsSection);

                        //Remove sections which has the context path that has been locked
                        List<SmartDocsSection> sectionsToRemove = pagingCache.SmartDocsSections.FindAll(section => section.TagSection.WorkItemInfo.Path.StartsWith(contextPath));
                        pagingCache.SmartDocsSections.RemoveAll(section => sectionsToRemove.Contains(section));

                        //Add new sections 
                        pagingCache.SmartDocsSections.AddRange(newSmartDocsSectionCollection.GetRange(1, newSmartDocsSectionCollection.Count - 1));

                        // The sections appended from the Core result are re-sorted into hierarchy
                        // order before the cache is written back for another three hours.
                        pagingCache.SmartDocsSections.SortEx();

                        //Update cache
                        RedisHelper.Set(pagingUniqueId, pagingCache, TimeSpan.FromHours(3));
                    }

                    SmartDocsResult resultObj = new SmartDocsResult
                    {
                        SmartDocsSectionCollection = newSmartDocsSectionCollection,
                    };
                    opResult = new OperationResult(OperationStatusTypes.Success, resultObj);
                }
                else
                {
                    opResult = new OperationResult(OperationStatusTypes.Failed, "Failed to get Smart Docs Section Collection");
                }
                   
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                opResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogDebug(String.Format("## Time to Lock Hierarchy: {0} minutes", (DateTime.Now - dtStart).TotalMinutes));
            DebugLogger.LogEnd("VariantManagementRepository", "LockHierarchy");
            return opResult;
        }

        #endregion Advanced level operations
        #region Package linking

        /// <summary>
        /// Creates a link from one package to another. Comments, upLink and propagationType are
        /// passed through unchanged, with defaults of an empty comment, true and Manual. The
        /// payload is the bool returned by the Core call, and any exception gives a Failed result
        /// that carries it.
        /// </summary>
        public OperationResult CreateLinkedPackageLink(string fromPackageId, string toPackageId, string comments = "", bool upLink = true, RevPropagationType propagationType = RevPropagationType.Manual)
        {
            DebugLogger.LogStart("VariantManagementRepository", "CreateLinkedPackageLink");
            DateTime dtStart = DateTime.Now;
            OperationResult opResult = null;

            try
            {
                bool retVal = CreateLinkedPackageLinkCore(
                                                          fromPackageId,
                                                          toPackageId,
                                                          comments,
                                                          upLink,
                                                          propagationType
                                                         );
                opResult = new OperationResult(OperationStatusTypes.Success, retVal);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                opResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            // Elapsed minutes are logged whether the link was created or the call failed.
            DebugLogger.LogDebug(String.Format("## Time to Create package link: {0} minutes", (DateTime.Now - dtStart).TotalMinutes));
            DebugLogger.LogEnd("VariantManagementRepository", "CreateLinkedPackageLink");
            return opResult;
        }

        #endregion Package linking


    }
}
