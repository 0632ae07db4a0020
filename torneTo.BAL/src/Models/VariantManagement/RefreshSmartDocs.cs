using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using torneTo.Web.Common;
using torneTo.Web.Common.Utility;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Entities.Variant_Management;
using torneTo.Web.Persistence;
using Microsoft.VisualStudio.Services.Common;
using Integration.Mongo.Variant_Management;

namespace torneTo.BAL.Models.VariantManagement
{
    // the implementation mostly mimics the implementation in SmartDocsProvider.cs, except some of the missing functionalities.
    // these missing functionalities are:
    // 1. Mark as deleted(and the children and the related links) if it's likely 'RevWorkItemInfo', 'RevLink' or 'TestStep' is 'SmartDocsSection'
    //    i.e.
    //    2a. Mark/Highlight as deleted the 'SmartDocsSection' if 'RevWorkItemInfo' is marked as Deleted (the 'RevWorkItemInfo' only,
    //        but not the children and the links)
    //    2b. Mark/Highlight as deleted the 'SmartDocsSection'(and the children and the links) if a work item has been moved
    //        to another type graph or moved to outside its type graph or from type graph (that is present in the package)
    //        to a type graph (that is not in the package).
    // 2. Mark as type changed if the work item type has been changed (to the types that may or may not exist in the template).
    //    All the children and the links of the 'RevWorkItemInfo' will be marked as deleted.
    //    2a. Mark(and highlight) the 'SmartDocsSection' if 'RevWorkItemInfo' is marked as type changed but exists in template.
    //    2b. Mark(and highlight) the 'SmartDocsSection'
    //        (and the children and the links - which is automatically taken care in refreshing one more time method,
    //        after refreshing while loading) if 'RevWorkItemInfo' is marked as type changed and doesn't exist in template.
    //
    // We cannot mark as new while first refresh, because this refresh will be able to tell whether a 'RevWorkItemInfo' is marked as deleted
    // or not only if the have fetched the reference to one more level of children.
    // To efficiently make use of caching with minimal calls to server, we directly get all the children of a work item
    // without a separate call to server for a Test Case, which means we don't know whether a 'RevWorkItemInfo' is Marked as deleted or not immediately.
    // And there are other reasons as well to not mark as new while refreshing, however it's a very fast implementation.
    // The fast retrieve way of getting a result(work item or link) from MongoDB requires Id which needs to be calculated by us.
    internal class RefreshSmartDocs
    {
        #region [ Constants ]

        private const string CONST_HEADING_LEVEL_CLASS_ZERO = "smd-grid-item-rootnode";
        private const string CONST_HEADING_LEVEL_CLASS_ONE = "smd-grid-item-level1";
        private const string CONST_HEADING_LEVEL_CLASS_TWO = "smd-grid-item-level2";
        private const string CONST_HEADING_LEVEL_CLASS_THREE = "smd-grid-item-level3";
        private const string CONST_HEADING_LEVEL_CLASS_FOUR = "smd-grid-item-level4";
        private const string CONST_HEADING_LEVEL_CLASS_FIVE = "smd-grid-item-level5";
        private const string CONST_HEADING_LEVEL_CLASS_SIX = "smd-grid-item-level6";
        private const string CONST_HEADING_LEVEL_CLASS_SEVEN = "smd-grid-item-level7";
        private const string CONST_HEADING_LEVEL_CLASS_EIGHT = "smd-grid-item-level8";
        private const string CONST_HEADING_LEVEL_CLASS_NINE = "smd-grid-item-level9";
        private const string CONST_TEMPLATE_BASIC_TYPE = "Basic";
        private const string CONST_SMART_DOC_WI_DEFAULT_COLOR = "Default Color";
        private const string CONST_TEMPLATE_CUSTOM_TYPE = "Custom";
        private const string CONST_MR_DIAGRAM_REF = "MR.Diagram";
        private const string CONST_MR_MODULE_DIAGRAM = "[Model]Diagram";
        private const string CONST_MR_DIAGRAM_IMG_PATH = "../Content/Icons/scenario.ico";

        #endregion [ Constants ]

        #region [ Class Level Variables ]

        private RevWIFieldsDetailMode mRevWiFieldsDetailMode;
        private IPersistenceServer mPersistenceServer;
        private string[] mAlternateLinkTypes;
        private RevVersionPackage mVersionPackage;
        private Dictionary<int, IServerElement> mWisCache;
        private SmartDocsSectionCollection mPagedSmartDocsSectionCollection;
        private SmartDocsSectionCollection mMasterSmartDocsSectionCollection;

        ///<summary>
        ///Tracking items that are already visited due to reference to the same item from multiple items in hierarchy.
        ///This is to make sure we don't treverse children of an item that is already refreshed while processing,
        ///if that item is referneced by multiple items in the hierarchy.
        ///</summary>
        private List<string> mTraversedLiveIds;

        /// <summary>
        /// Tracking all the parent section items that are deleted/marked Deleted/moved to another path or typepath outside of the package
        /// </summary>
        private List<string> mDeletedItems;

        private Numbering mRootDisplayPropsNumbering;
        private TestCaseDetailedCollection mTestCaseDetailedCollectionCache;
        private float mTimeZoneOffset = 0;
        private string mDateTimeFormat;

        private ConcurrentQueue<SmartDocsSection> mProcessingQueue = new ConcurrentQueue<SmartDocsSection>();

        private bool mIsTimeStampShow = true; 
        #endregion [ Class Level Variables ]

        #region [ Constructor ]

        public RefreshSmartDocs(RevWIFieldsDetailMode revWiFieldsDetailMode,
            IPersistenceServer persistenceServer,
            string[] alternateLinkTypes,
            RevVersionPackage versionPackage,
            Dictionary<int, IServerElement> wisCache,
            SmartDocsSectionCollection masterSmartDocsSectionCollection,
            SmartDocsSectionCollection pagedSmartDocsSectionCollection,
            Numbering rootDisplayPropsNumbering,
            List<string> traversedLiveIds = null,
            List<string> deletedItems = null,
            TestCaseDetailedCollection testCaseDetailedInfosCache = null,
            float tzOffset = 0,
            string dateTimeFormat = null,
            bool isTimeStampShow = true
            )
        {
            mRevWiFieldsDetailMode = revWiFieldsDetailMode;
            mPersistenceServer = persistenceServer;
            mAlternateLinkTypes = alternateLinkTypes;
            mVersionPackage = versionPackage;
            mWisCache = wisCache;
            mMasterSmartDocsSectionCollection = masterSmartDocsSectionCollection;
            mPagedSmartDocsSectionCollection = pagedSmartDocsSectionCollection;  // contain only already expanded sections
            mTraversedLiveIds = traversedLiveIds ?? new List<string>();
            mDeletedItems = deletedItems ?? new List<string>();
            mRootDisplayPropsNumbering = rootDisplayPropsNumbering;

            mTestCaseDetailedCollectionCache = testCaseDetailedInfosCache;
            mTimeZoneOffset = tzOffset;
            mDateTimeFormat = dateTimeFormat;

            mIsTimeStampShow = isTimeStampShow;
        }

        #endregion [ Constructor ]

        #region [ Methods ]

        public SmartDocsSectionCollection Execute()
        {
            const int parallelism = 30;
            List<System.Threading.Tasks.Task<SmartDocsSectionCollection>> tasks = new List<System.Threading.Tasks.Task<SmartDocsSectionCollection>>();

            mPagedSmartDocsSectionCollection.ForEach((section) =>
            {
                // populate queue with initial sections
                mProcessingQueue.Enqueue(section);
            });

            // The whole loop runs inside one outer task, and the caller blocks on it. The
            // per-section work runs on pool tasks, and those tasks share the caches, lists and
            // version package held by this instance.
            System.Threading.Tasks.Task processingTask = new System.Threading.Tasks.Task(() =>
            {
                // The loop keeps running while work is queued or tasks are still outstanding. A
                // finished task can enqueue nothing itself, but its returned sections are added to
                // the paged collection, so the queue drains once the initial sections are done.
                while (mProcessingQueue.Count > 0 || tasks.Count > 0)
                {
                    //add new tasks to tasks list while dequeing items from queue
                    while (mProcessingQueue.TryDequeue(out var t))
                    {
                        System.Threading.Tasks.Task<SmartDocsSectionCollection> sectionTask = new System.Threading.Tasks.Task<SmartDocsSectionCollection>(delegate (object state)
                        {
                            SmartDocsSection item = (SmartDocsSection)state;
                            return RefreshSmartDocsSection(item);
                        }, t);
                        tasks.Add(sectionTask);

                        // At most 30 tasks are created per pass. Any remaining queued sections
                        // stay in the queue and are dequeued on a later pass, after a slot has
                        // been freed.
                        if (tasks.Count >= parallelism)
                        {
                            break;
                        }
                    }

                    //Start them
                    tasks.ForEach((task) =>
                    {
                        // Only tasks still in the Created state are started. Tasks started on an
                        // earlier pass are already running, and calling Start on them again would
                        // throw.
                        if (task.Status == System.Threading.Tasks.TaskStatus.Created)
                            task.Start();
                    });

                    // Wait for results. The results can be slow if waiting synchronously with, hence, finish the task which is nearest to completion.
                    System.Threading.Tasks.Task<SmartDocsSectionCollection> nearestCompletedTask = System.Threading.Tasks.Task.WhenAny(tasks).Result;
                    // remove task
                    tasks.Remove(nearestCompletedTask);

                    // merge result with existing list of SmartDocsSections
                    if (nearestCompletedTask.Result != null &&
                        nearestCompletedTask.Result.Count > 0 &&
                        nearestCompletedTask.Result != null)
                    {
                        // The children returned by a task are appended to the same collection that
                        // Execute returns. They are not enqueued again, so newly loaded sections
                        // are not refreshed a second time in this run.
                        lock (mPagedSmartDocsSectionCollection)
                        {
                            mPagedSmartDocsSectionCollection.AddRange(nearestCompletedTask.Result);
                        }
                    }
                }
                // exit loop when no tasks remain

                // mark section as readonly unselectable if any of the parent is delted or moved
                mPagedSmartDocsSectionCollection.ForEach((smartDocsSection) =>
                {
                    // Marks every section whose parent path was recorded as deleted, or that has
                    // any deleted ancestor, as read-only. This runs after the processing loop
                    // ends, so it also sees paths that later tasks added to the deleted list.
                    if (mDeletedItems.Contains(smartDocsSection.TagSection.WorkItemInfo.ParentPath) || IsAncestorDeleted(smartDocsSection))
                    {
                        smartDocsSection.IsReadOnly = true;
                    }
                });
            });
            processingTask.Start();
            processingTask.Wait();
            return mPagedSmartDocsSectionCollection;
        }

        /// <summary>
        /// Refreshes the smart docs specified.
        /// If some (workitem/link etc.) info (like rev/updateid/display props/hierarchy etc.) is changed,
        /// then also marks the child network of package as refresh needed if a link is deleted/changed.
        /// Returns the children(and their children and so on) (if any) to be processed so that one of the
        /// caller know whether there are children or not and one of the parent to fetch(but not process)
        /// and treverse only existing children refresh needed children further.
        /// </summary>
        /// <param name="smartDocsSection"></param>
        /// <returns></returns>
        private SmartDocsSectionCollection RefreshSmartDocsSection(SmartDocsSection smartDocsSection)
        {
            SmartDocsSectionCollection smartDocsSectionCollection = new SmartDocsSectionCollection();
            IServerElement workItem = null;
            var currentRevWiInfo = smartDocsSection.TagSection.WorkItemInfo;
            DebugLogger.LogEnd("VariantManagementRepository", "LoadChildNetwork");

            bool isLinkToBeDeleted = false;

            try
            {
                RevLink currentLink = null;
                bool refreshChildren = false;

                if (currentRevWiInfo.IsLive)
                {
                    if (!string.IsNullOrEmpty(smartDocsSection.TagSection.RevLinkId))
                    {
                        currentLink = mVersionPackage.GetRevLink(smartDocsSection.TagSection.RevLinkId);
                        isLinkToBeDeleted = currentLink.ToBeDeleted;
                    }

                    if (mWisCache.TryGetValue(currentRevWiInfo.WorkItemId, out workItem))
                    {
                        // A change in either Rev or UpdateId counts as a change. Fields, revision
                        // and properties are then reloaded from the cached server element, and
                        // children are relinked further down.
                        if (workItem.Rev != currentRevWiInfo.WorkItemRev || workItem.UpdateId != currentRevWiInfo.WorkItemUpdateId)
                        {
                            refreshChildren = true;

                            TestCaseDetailedInfo testCaseDetailedInfo = null;
                            if (mTestCaseDetailedCollectionCache != null && mTestCaseDetailedCollectionCache.Count > 0)
                            {
                                testCaseDetailedInfo = mTestCaseDetailedCollectionCache.Find(x => x.TestCaseID == workItem.Id);
                            }

                            UpdateLiveRevWorkItemInfo(smartDocsSection, workItem, testCaseDetailedInfo);

                            // This also re-runs when the type is unchanged but was previously not
                            // found in the template, so a template that now contains the type can
                            // clear the type-change state.
                            if (currentRevWiInfo.Type != workItem.Type || (currentRevWiInfo.Type == workItem.Type && !currentRevWiInfo.WorkItemTypeExistInTemplate))
                            {
                                UpdateWorkItemTypeOfRevWorkItemInfo(smartDocsSection, workItem);
                            }
                        }
                        else
                        {
                            TestCaseDetailedInfo testCaseDetailedInfo = null;
                            if (mTestCaseDetailedCollectionCache != null && mTestCaseDetailedCollectionCache.Count > 0)
                            {
                                testCaseDetailedInfo = mTestCaseDetailedCollectionCache.Find(x => x.TestCaseID == workItem.Id);
                            }

                            // When the revision is unchanged, only the field values and display
                            // properties are rebuilt. The display settings or test case details
                            // may differ, even though the work item itself has not.
                            currentRevWiInfo.FieldValues = new RevWorkItemFieldValues()
                            {
                                Fields = VariantManagementUtility.GetWorkItemFieldsToSave
                                (mRevWiFieldsDetailMode, workItem, smartDocsSection.SectionHierarchy.displayProps, testCaseDetailedInfo),
                            };

                            //check for changes in component, title, description values
                            smartDocsSection.Properties = GetWorkItemPropertiesCollection(currentRevWiInfo, smartDocsSection.SectionHierarchy.displayProps, smartDocsSection.SectionHierarchy.displayPropsNumbering);
                        }
                    }
                    else
                    {
                        // The work item is missing from the cache, so it is treated as deleted on
                        // the server. The item and all links from it are marked to be deleted.
                        refreshChildren = true;
                        MarkAsToBeDeleted(currentRevWiInfo);
                    }
                }

                //Some of the revwiinfo's are not live, but when we are refreshing, live revwiinfo's mean that they have been looked at.
                if (currentRevWiInfo.IsLive && !currentRevWiInfo.ToBeDeleted && !isLinkToBeDeleted && currentRevWiInfo.WorkItemTypeExistInTemplate)
                {
                    //Refresh point of view is from last processed loaded package item. Hence, the load stopper just checks for the ref to package stopper only.
                    smartDocsSectionCollection = RefreshLiveWorkItemHierarchy(smartDocsSection, workItem);
                }

                if (currentRevWiInfo.IsLive)
                {
                    #region if the rev item (assuming it's existing or not, whether it's deleted or its type has been changed)
                    if (currentRevWiInfo.ToBeDeleted)
                    {
                        smartDocsSection.IsDeleted = true;
                        lock (mDeletedItems)
                        {
                            mDeletedItems.Add(smartDocsSection.TagSection.WorkItemInfo.Path);
                        }
                        smartDocsSection.IsReadOnly = true;
                        smartDocsSection.Title += " (This workitem has been moved or deleted)";
                    }
                    else if (currentRevWiInfo.IsWiTypeChange && !currentRevWiInfo.WorkItemTypeExistInTemplate)
                    {
                        smartDocsSection.IsWiTypeChange = true;
                        smartDocsSection.IsReadOnly = true;
                        smartDocsSection.IsWiTypeChangeExistInTemplate = false;
                        smartDocsSection.Title = "This work item has been removed from the version package as changed type is not supported in the package template.";
                    }
                    #endregion

                    if (refreshChildren)
                    {
                        // When there is no link, the section is a package root. The root entry is
                        // replaced by the updated info, and links from the old root object are
                        // re-pointed so they keep referring to the same instance.
                        if (currentLink == null)
                        {
                            RevWorkItemInfo rootItem = mVersionPackage.RootItems.Find((info) => info.Path == currentRevWiInfo.Path);
                            if (rootItem != null)
                            {
                                int rootIndex = mVersionPackage.RootItems.IndexOf(rootItem);
                                if (rootIndex != -1)
                                {
                                    mVersionPackage.GetLinksTo(rootItem).ToList().ForEach((link) =>
                                    {
                                        link.FromWorkItem = currentRevWiInfo;
                                    });
                                    mVersionPackage.RootItems[rootIndex] = currentRevWiInfo;
                                }
                            }
                        }
                        else
                        {
                            // Links that started from the old target object are re-pointed to the
                            // updated info before the link target is swapped. This keeps
                            // FromWorkItem and ToWorkItem on a single instance.
                            mVersionPackage.GetLinksTo(currentLink.ToWorkItem).ToList().ForEach((link) =>
                            {
                                link.FromWorkItem = currentRevWiInfo;
                            });
                            currentLink.ToWorkItem = currentRevWiInfo;
                        }
                    }
                }
                else
                {
                    smartDocsSection.IsWiTypeChange = currentRevWiInfo.IsWiTypeChange;
                    smartDocsSection.IsWiTypeChangeExistInTemplate = currentRevWiInfo.WorkItemTypeExistInTemplate;
                    // A non-live item is marked deleted only when its id is missing from the
                    // server cache. Its type-change flags are copied as stored.
                    smartDocsSection.IsDeleted = !mWisCache.ContainsKey(currentRevWiInfo.WorkItemId);

                    if (smartDocsSection.IsDeleted)
                    {
                        lock (mDeletedItems)
                        {
                            mDeletedItems.Add(smartDocsSection.TagSection.WorkItemInfo.Path);
                        }
                        smartDocsSection.IsReadOnly= true;
                        smartDocsSection.Title += " (This workitem has been moved or deleted)";
                    }
                    else if (currentRevWiInfo.IsWiTypeChange && !currentRevWiInfo.WorkItemTypeExistInTemplate)
                    {
                        smartDocsSection.IsReadOnly = true;
                        smartDocsSection.IsWiTypeChangeExistInTemplate = false;
                        smartDocsSection.Title = "This work item has been removed from the version package as changed type is not supported in the package template.";
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "LoadChildNetwork");
                throw;
            }

            DebugLogger.LogEnd("VariantManagementRepository", "LoadChildNetwork");
            return smartDocsSectionCollection;
        }

        /// <summary>
        /// Check if any of the parent section is deleted
        /// </summary>
        /// <param name="smartDocsSection"></param>
        /// <returns></returns>
        private bool IsAncestorDeleted(SmartDocsSection smartDocsSection)
        {
            // Ids below 1 are treated as having no parent, which ends the recursion at the root.
            if (smartDocsSection == null || smartDocsSection.ParentId < 1)
            {
                return false;
            }

            SmartDocsSection parentSection = mMasterSmartDocsSectionCollection.Find(section => section.Id == smartDocsSection.ParentId);

            // An ancestor counts as deleted when its id is absent from both the server cache and
            // the master sections, or when its section is flagged deleted. Otherwise the check
            // moves one level up.
            if (!mWisCache.ContainsKey(smartDocsSection.ParentId) && parentSection == null || (parentSection != null && parentSection.IsDeleted))
            {
                return true;
            }
            return IsAncestorDeleted(parentSection);
        }

        /// <summary>
        /// Parent section is taken into account due to the fact that a RecWorkItemInfo must be marked as delete,
        /// if that RecWorkItemInfo is a parent of a section which is being processed and a specific child(or child type)
        /// doesn't exist anymore.
        /// i.e. we need the links to be loaded and tested which may (or may not) be already loaded.
        /// </summary>
        /// <param name="serverElement"></param>
        /// <param name="parentId"></param>
        /// <param name="revLinkWiIds"></param>
        /// <param name="templateItem"></param>
        /// <param name="wiIdsLinksToRemove"></param>
        /// <returns></returns>
        private List<Tuple<IServerElement, string>> GetChildren(IServerElement serverElement, int parentId, List<int> revLinkWiIds, SmartDocsTemplateItem templateItem, ref List<int> wiIdsLinksToRemove)
        {
            List<Tuple<IServerElement, string>> children = new List<Tuple<IServerElement, string>>();
            List<Tuple<int, string>> wisToGet = new List<Tuple<int, string>>();

            List<string> linkTypes = VariantManagementUtility.GetLinkTypesTemplateItem(templateItem, mAlternateLinkTypes);
            List<string> wiTypes = VariantManagementUtility.GetChildWorkItemTypesOfTemplateItem(templateItem);

            // Without a link type or a child type from the template, no child can match, so
            // nothing is fetched. In that case the out list is left exactly as the caller passed
            // it.
            if (linkTypes.Count == 0 || wiTypes.Count == 0)
            {
                return children;
            }

            ILinksCollection linkCollection = serverElement.Links;
            List<int> linkedWISofType = new List<int>();

            if (linkCollection.Count > 0)
            {
                for (int cntr = 0; cntr < linkCollection.Count; cntr++)
                {
                    IServerElementRelatedLink supposedRelatedLink = linkCollection[cntr] as IServerElementRelatedLink;
                    if (supposedRelatedLink != null)
                    {
                        if (mWisCache.ContainsKey(supposedRelatedLink.RelatedWorkItemId))
                        {
                            // The child is already cached and is also a live link target in the
                            // package, so its link still exists on the server and must be kept.
                            if (revLinkWiIds.Contains(supposedRelatedLink.RelatedWorkItemId))  //if deleted and refreshed
                            {
                                linkedWISofType.Add(supposedRelatedLink.RelatedWorkItemId);
                            }
                            children.Add(new Tuple<IServerElement, string>(mWisCache[supposedRelatedLink.RelatedWorkItemId], supposedRelatedLink.Name));
                        }
                        else if (revLinkWiIds.Contains(supposedRelatedLink.RelatedWorkItemId))  // if deleted and not refreshed
                        {
                            linkedWISofType.Add(supposedRelatedLink.RelatedWorkItemId);
                        }
                        else if (linkTypes == null || linkTypes.Contains(supposedRelatedLink.Name))
                        {
                            // The link back to the parent section's work item is skipped, so a
                            // reverse link does not load the parent as a child.
                            if (supposedRelatedLink.RelatedWorkItemId != parentId)
                            {
                                wisToGet.Add(new Tuple<int, string>(supposedRelatedLink.RelatedWorkItemId, supposedRelatedLink.Name));
                            }
                        }
                    }
                }

                if (wisToGet.Count > 0)
                {
                    // If a workitem type missing in template, only remove the children, not the link
                    // the link should remain intact in the version package.

                    //Run query to get the children..
                    List<int> workItemIdsToGet = new List<int>();
                    List<int> testCaseRevisions = new List<int>();
                    List<int> testCaseIdsToGet = new List<int>();
                    // The ids are de-duplicated, because a work item can be linked more than once
                    // under different link types.
                    wisToGet.ForEach((tuple) =>
                    {
                        if (!workItemIdsToGet.Contains(tuple.Item1))
                            workItemIdsToGet.Add(tuple.Item1);
                    });

                    LinkedWorkItemsFilter linkedWorkItemsFilter = new LinkedWorkItemsFilter() { WorkItemTypes = wiTypes };
                    string iDsAsString = BalCommonUtility.GetQueryStringToFetchWorkItems(workItemIdsToGet, linkedWorkItemsFilter);

                    foreach (IServerElement element in mPersistenceServer.ServerElements.GetByQuery(iDsAsString, true, true, 0, true, false))
                    {
                        IServerElement serverElementfromCache = element;
                        lock (mWisCache)
                        {
                            mWisCache[element.Id] = serverElementfromCache;
                        }
                        // Test cases that have no detailed info yet are collected so their details
                        // can be fetched in a single call. A -1 is added in step with each
                        // collected id.
                        if (serverElementfromCache.Type == "Test Case"
                            && mTestCaseDetailedCollectionCache != null
                            && mTestCaseDetailedCollectionCache.Exists(x => x.TestCaseID == serverElementfromCache.Id) == false)
                        {
                            testCaseIdsToGet.Add(serverElementfromCache.Id);
                            testCaseRevisions.Add(-1);
                        }
                    }
                    //Get all the test case info in one call (planid, modelid, canonapath etc.) and add to cache.
                    var testCaseDetailedInfos = mPersistenceServer.ServerElements.GetTestCaseCollection
                        (testCaseIdsToGet, testCaseRevisions, true);
                    if (testCaseDetailedInfos != null && testCaseDetailedInfos.Count > 0)
                    {
                        foreach (var testCase in testCaseDetailedInfos)
                        {
                            lock (mTestCaseDetailedCollectionCache)
                            {
                                mTestCaseDetailedCollectionCache.Add(testCase);
                            }
                        }
                    }
                    
                    // Only ids the query actually returned are in the cache. Items filtered out by
                    // type, or missing on the server, therefore never become children.
                    wisToGet.ForEach((tuple) =>
                    {
                        IServerElement childServerElement;
                        if (mWisCache.TryGetValue(tuple.Item1, out childServerElement))
                        {
                            children.Add(new Tuple<IServerElement, string>(childServerElement, tuple.Item2));
                        }
                    });
                }
            }

            // Live package links whose target is no longer linked on the server are marked for
            // removal. For example, package targets {5,7,9} with server links {5,9} give {7}.
            wiIdsLinksToRemove = revLinkWiIds.Except(linkedWISofType).ToList();

            return children;
        }

        /// <summary>
        /// Refreshes the network from, neighbour to children of children ... from the perspective of a workitem.
        /// Even in case of multiple processing threads, it checks a page has been loaded, before processing that page.
        /// Hence, there is not resource contention as the same page is loaded only once.
        /// </summary>
        /// <param name="smartDocsSection"></param>
        /// <param name="serverElement"></param>
        /// <returns></returns>
        private SmartDocsSectionCollection RefreshLiveWorkItemHierarchy(SmartDocsSection smartDocsSection, IServerElement serverElement)
        {
            RevWorkItemInfo currentRevWiInfo = smartDocsSection.TagSection.WorkItemInfo;
            SmartDocsTemplateItem currentSmartDocsTemplateItem = smartDocsSection.SectionHierarchy;
            SmartDocsSectionCollection smartDocsSectionCollection = new SmartDocsSectionCollection();
            RevLink[] linksTo = mVersionPackage.GetLinksTo(currentRevWiInfo);

            List<RevLink> allLinks = new List<RevLink>(linksTo);

            //list of WI id's, which have corresponding link in hierarchy 
            List<int> revLinkWiIds = allLinks.FindAll(x => x.ToWorkItem.IsLive).Select(x => x.ToWorkItem.WorkItemId).ToList();
            List<int> wiIdsLinksToRemove = new List<int>();

            List<Tuple<IServerElement, string>> children = GetChildren(serverElement, smartDocsSection.ParentId, revLinkWiIds, currentSmartDocsTemplateItem, ref wiIdsLinksToRemove);
            var Mongocontroller = new MongoVariantController(CommonUtility.GetMongoCompatibleId(mPersistenceServer.ServerSettings.Settings["collectionId"] as string));
            List<Variant> variants = new List<Variant>();
            Dictionary<string, List<int>> variantGroupWIs = new Dictionary<string, List<int>>();

            Dictionary<string, List<int>> targetVariantWIs = new Dictionary<string, List<int>>();

            // The first pass groups children by variant group. A source work item stays in only
            // the group seen most recently. A target is added to its group only when no other
            // group already holds it.
            foreach (Tuple<IServerElement, string> childAndLinkType in children)
            {
                IServerElement childServerElement = childAndLinkType.Item1;
                OperationResult operationResult = Mongocontroller.GetVariantInfo(childServerElement.Id, Variant.COLLECTION_NAME);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    VariantCollection variantCollection = operationResult.Tag as VariantCollection;

                    variantCollection.SourceVariantCollection.ForEach((variant) =>
                    {
                        if (!variantGroupWIs.ContainsKey(variant.VariantGroup))
                        {
                            variantGroupWIs[variant.VariantGroup] = new List<int>();
                        }
                        if (!variantGroupWIs[variant.VariantGroup].Contains(variant.SourceWorkItem.WorkItemId))
                        {
                            variantGroupWIs[variant.VariantGroup].Add(variant.SourceWorkItem.WorkItemId);
                        }
                        variantGroupWIs.Keys.ForEach((key) =>
                        {
                            if (key != variant.VariantGroup && variantGroupWIs[key]
                                .Contains(variant.SourceWorkItem.WorkItemId))
                            {
                                variantGroupWIs[key].Remove(variant.SourceWorkItem.WorkItemId);
                            }
                        });
                    });
                    variantCollection.TargetVariantCollection.ForEach((variant) =>
                    {
                        if (!variantGroupWIs.ContainsKey(variant.VariantGroup))
                        {
                            variantGroupWIs[variant.VariantGroup] = new List<int>();
                        }
                        bool variantalreadyadded = false;
                        variantGroupWIs.Keys.ForEach((key) =>
                        {
                            if (!variantalreadyadded && key != variant.VariantGroup && variantGroupWIs[key].Contains(variant.TargetWorkItem.WorkItemId))
                            {
                                variantalreadyadded = true;
                            }
                        });
                        if (!variantalreadyadded && !variantGroupWIs[variant.VariantGroup].Contains(variant.TargetWorkItem.WorkItemId))
                        {
                            variantGroupWIs[variant.VariantGroup].Add(variant.TargetWorkItem.WorkItemId);
                        }
                    });
                }
            }

            foreach (Tuple<IServerElement, string> childAndLinkType in children)
            {
                IServerElement childServerElement = childAndLinkType.Item1;

                // Work items excluded from the package under this parent are never added again.
                if (mVersionPackage.IsExcludedWorkItem(currentRevWiInfo, childServerElement.Id))
                    continue;

                string linkType = childAndLinkType.Item2;
                RevLink linkFromPrevUpdationIfAny = Array.Find(linksTo, (link) =>
                {
                    return link.FromWorkItem.WorkItemId == serverElement.Id &&
                      link.ToWorkItem.WorkItemId == childServerElement.Id;
                });

                //Check whether the link to the child is matching with the linktype in current refresh
                //(link type could have been changed from Child to Parent).
                if (linkFromPrevUpdationIfAny != null &&
                    linkFromPrevUpdationIfAny.ToWorkItem.IsLive &&
                    linkFromPrevUpdationIfAny.LinkType != linkType)
                {
                    linkFromPrevUpdationIfAny = null;
                }
                string variantGroup = string.Empty;
                variantGroupWIs.Keys.ForEach((key) =>
                {
                    // The first group that contains the child wins. Key order follows the
                    // dictionary's insertion order for groups added earlier.
                    if (variantGroup == string.Empty && variantGroupWIs[key].Contains(childServerElement.Id))
                    {
                        variantGroup = key;
                    }
                });
                if (linkFromPrevUpdationIfAny == null)
                {
                    //get the rev_workitem_info for the child and link from current to child.
                    bool addChild = true;
                    RevVariantInfo revVariantInfo = null;
                    if (variantGroup != string.Empty)
                    {
                        if (!targetVariantWIs.ContainsKey(variantGroup))
                        {
                            targetVariantWIs[variantGroup] = new List<int>();
                        }
                        // Within a variant group only one new member is added per parent, and only
                        // the member whose group key is "VG" followed by its own id.
                        if (targetVariantWIs[variantGroup].Count > 0)
                        {
                            addChild = false;
                        }
                        else
                        {
                            if (variantGroup == $"VG{childServerElement.Id}")
                            {
                                targetVariantWIs[variantGroup].Add(childServerElement.Id);
                                revVariantInfo = new RevVariantInfo()
                                {
                                    VariantGroup = variantGroup
                                };
                            }
                            else
                            {
                                addChild = false;
                            }
                        }
                    }
                    if (addChild)
                    {
                        SmartDocsTemplateItem templateItem = null;
                        // For a recursive template item, a child of the same type uses the same
                        // template item, but only through one of its link types or an alternate
                        // link type.
                        if (currentSmartDocsTemplateItem.isRecursive && childServerElement.Type == currentSmartDocsTemplateItem.wiType)
                        {
                            if ((currentSmartDocsTemplateItem.linkTypes != null && currentSmartDocsTemplateItem.linkTypes.Count > 0
                                        && currentSmartDocsTemplateItem.linkTypes.Contains(linkType)))
                            {
                                templateItem = currentSmartDocsTemplateItem;
                            }
                            if (templateItem == null && mAlternateLinkTypes.Contains(linkType))
                            {
                                templateItem = currentSmartDocsTemplateItem;
                            }
                        }
                        else if (currentSmartDocsTemplateItem.links != null)
                        {
                            // Otherwise the child's type must match a linked template item, and
                            // the link type must be that item's type or an alternate one. If not,
                            // the child is not added.
                            templateItem =
                                currentSmartDocsTemplateItem.links.Find(item => item.wiType == childServerElement.Type);
                            if (templateItem != null)
                            {
                                if (templateItem.linkTypes == null || templateItem.linkTypes.Count <= 0
                                        || !templateItem.linkTypes.Contains(linkType))
                                {
                                    if (!mAlternateLinkTypes.Contains(linkType))
                                        templateItem = null;
                                }
                            }
                        }

                        if (templateItem != null)
                        {
                            //check whether or not a work item is already traversed - met explictly via mAlternateLinkTypes
                            //(i.e. the implementation/query being used depends on the pulicly accessible property)
                            //Alternative way of checking, however will increase the execution time to be non linear from linear.
                            bool isNewlyTraversed;
                            lock (mTraversedLiveIds)
                            {
                                isNewlyTraversed = !mTraversedLiveIds.Contains(childServerElement.Id.ToString());
                                if (isNewlyTraversed)
                                {
                                    mTraversedLiveIds.Add(childServerElement.Id.ToString());
                                }
                            }
                            if (isNewlyTraversed)
                            {

                                //Hence, the load stopper just checks for the ref to package stopper only as the load never goes outside this stopper.
                                NetworkBuilder networkBuilder = new NetworkBuilder(mRevWiFieldsDetailMode, mPersistenceServer, mAlternateLinkTypes, mVersionPackage.PackageVariants,
                                    traversedLiveIds: mTraversedLiveIds);
                                // The element is refreshed before its fields are captured, so the
                                // new info holds the current revision.
                                childServerElement.Refresh();

                                TestCaseDetailedInfo testCaseDetailedInfo = null;
                                if (mTestCaseDetailedCollectionCache != null && mTestCaseDetailedCollectionCache.Count > 0)
                                {
                                    testCaseDetailedInfo = mTestCaseDetailedCollectionCache.Find(x => x.TestCaseID == childServerElement.Id);
                                }

                                RevWorkItemInfo workItemInfo = new RevWorkItemInfo()
                                {
                                    WorkItemId = childServerElement.Id,
                                    Type = childServerElement.Type,
                                    FieldValues = new RevWorkItemFieldValues()
                                    {
                                        Fields = VariantManagementUtility.GetWorkItemFieldsToSave
                                        (mRevWiFieldsDetailMode, childServerElement, templateItem.displayProps, testCaseDetailedInfo)
                                    },
                                    ParentPath = currentRevWiInfo.Path,
                                    WorkItemRev = childServerElement.Rev,
                                    WorkItemUpdateId = childServerElement.UpdateId,
                                    IsLive = true
                                };

                                RevLink currentRevLink = new RevLink()
                                {
                                    Id = Guid.NewGuid().ToString(),
                                    FromWorkItem = currentRevWiInfo,
                                    ToWorkItem = workItemInfo,
                                    LinkType = linkType
                                };


                                lock (mWisCache)
                                {
                                    if (!mWisCache.ContainsKey(childServerElement.Id))
                                    {
                                        mWisCache.Add(childServerElement.Id, childServerElement);
                                    }
                                }

                                lock (mVersionPackage.Items)
                                {
                                    mVersionPackage.Items.Add(currentRevLink);
                                }
                                if (revVariantInfo != null)
                                {
                                    revVariantInfo.WorkItem = workItemInfo;
                                    lock (mVersionPackage.PackageVariants)
                                    {
                                        mVersionPackage.PackageVariants.Add(revVariantInfo);
                                    }
                                }

                                networkBuilder.ProcessingQueue.Enqueue(new NetworkBuildItem()
                                {
                                    ParentPath = currentRevWiInfo.Path,
                                    ServerElement = childServerElement,
                                    IsLive = true,
                                    TemplateItem = templateItem
                                });

                                // The network builder loads the whole subtree below the new child.
                                // Its links and variants are merged into the package, and their
                                // targets are marked as traversed.
                                RevLink[] childrenFromNetworkBuilder = networkBuilder.Execute();

                                lock (mVersionPackage.PackageVariants)
                                {
                                    mVersionPackage.PackageVariants.AddRange(networkBuilder.PackageVariants);
                                }

                                if (childrenFromNetworkBuilder != null && childrenFromNetworkBuilder.Length > 0)
                                {
                                    foreach (RevLink link in childrenFromNetworkBuilder)
                                    {
                                        if (link == null)
                                        {
                                            Debugger.Break();
                                        }
                                    }

                                    lock (mVersionPackage.Items)
                                    {
                                        mVersionPackage.Items.AddRange(childrenFromNetworkBuilder);
                                    }

                                    lock (mTraversedLiveIds)
                                    {
                                        foreach (RevLink link in childrenFromNetworkBuilder)
                                        {
                                            mTraversedLiveIds.Add(link.ToWorkItem.WorkItemId.ToString());
                                        }
                                    }
                                }

                                // New children are numbered after the existing ones. For example,
                                // with 3 children the new child is given index 4.
                                int childrenCount = smartDocsSection.TagSection.ChildCount;

                                int childIndex = 1;

                                if (childrenCount > 0)
                                {
                                    childIndex = childrenCount + 1;
                                }

                                List<string> smartDocsSectionsAdded = new List<string>();
                                string lastChildId = LoadChildNetwork(ref smartDocsSectionCollection, ref smartDocsSectionsAdded, mVersionPackage, smartDocsSection,
                                    currentRevWiInfo, workItemInfo, templateItem, childIndex, currentRevLink);

                                smartDocsSection.TagSection.ChildCount++;
                                smartDocsSection.LastChildId = lastChildId;
                            }
                        }
                    }
                }
                else
                {
                    if (variantGroup != string.Empty)
                    {
                        if (!targetVariantWIs.ContainsKey(variantGroup))
                        {
                            targetVariantWIs[variantGroup] = new List<int>();
                        }
                        targetVariantWIs[variantGroup].Add(childServerElement.Id);
                    }
                }
            }

            // New sections are added to the master collection here. Ancestor checks search the
            // master collection, so they can then find these sections as parents.
            lock (mMasterSmartDocsSectionCollection)
            {
                mMasterSmartDocsSectionCollection.AddRange(smartDocsSectionCollection);
            }

            // Links are marked for deletion only after the children have been processed, so a link
            // the server still has is never marked.
            if (wiIdsLinksToRemove.Count > 0 && allLinks.Count > 0)
            {
                foreach (RevLink revLink in allLinks)
                {
                    if (revLink.ToWorkItem.IsLive)
                    {
                        if (wiIdsLinksToRemove.Contains(revLink.ToWorkItem.WorkItemId))
                        {
                            MarkAsToBeDeleted(revLink);
                        }
                    }
                }
            }

            return smartDocsSectionCollection;
        }

        /// <summary>
        /// Marks as deleted workitem and links and children(from worspace level, which are possibly deleted in tfs).
        /// This method is required too, apart from one for the link, as a child of a parent may not be linked/referenced
        /// by another parent in workspace view
        /// </summary>
        /// <param name="workItemInfo"></param>
        private void MarkAsToBeDeleted(RevWorkItemInfo workItemInfo)
        {
            // Every link reachable from this item is marked, because a child may have no other
            // parent in the package that would keep it.
            RevLink[] linksTo = mVersionPackage.GetLinksTo(workItemInfo);

            List<string> linkIDs = new List<string>();
            foreach (RevLink link in linksTo)
            {
                string[] tbdLinks = VariantManagementUtility.CollectLinksToRemove(mVersionPackage, link);
                linkIDs.AddRange(tbdLinks);
            }

            foreach (string tbdRevLinkId in linkIDs)
            {
                mVersionPackage.GetRevLink(tbdRevLinkId).ToBeDeleted = true;
            }

            workItemInfo.ToBeDeleted = true;
        }

        /// <summary>
        /// Method required to mark the smart section as 'to be deleted' rather than from 'rev work item info(as that info won't be found)'
        /// </summary>
        /// <param name="tbdRevLink"></param>
        private void MarkAsToBeDeleted(RevLink tbdRevLink)
        {
            //workaround for the issue that sometimes RevWorkItemInfo is not found while loading deleted package, or sections are not marked readonly.
            RevLink[] linksTo = mVersionPackage.GetLinksTo(tbdRevLink.ToWorkItem);

            List<string> linkIDs = new List<string>();

            SmartDocsSection sectionToBeDeleted;
            lock (mPagedSmartDocsSectionCollection)
            {
                sectionToBeDeleted = mPagedSmartDocsSectionCollection.Find((section) => !string.IsNullOrEmpty(section.TagSection.RevLinkId)
                        && section.TagSection.RevLinkId == tbdRevLink.Id);
            }

            // A section is labelled only once, so repeated refreshes do not append the label
            // again.
            if (sectionToBeDeleted != null && !sectionToBeDeleted.IsDeleted)
            {
                sectionToBeDeleted.Title += " (Link between work items has been deleted)";
                sectionToBeDeleted.IsDeleted = true;
            }

            foreach (RevLink link in linksTo)
            {
                string[] tbdLinks = VariantManagementUtility.CollectLinksToRemove(mVersionPackage, link);
                linkIDs.AddRange(tbdLinks);
            }

            foreach (string revLinkID in linkIDs)
            {
                mVersionPackage.GetRevLink(revLinkID).ToBeDeleted = true;

                lock (mPagedSmartDocsSectionCollection)
                {
                    sectionToBeDeleted = mPagedSmartDocsSectionCollection.Find((section) => !string.IsNullOrEmpty(section.TagSection.RevLinkId)
                        && section.TagSection.RevLinkId == revLinkID);
                }
                // Sections under a deleted link become read-only, so they cannot be selected or
                // edited.
                if (sectionToBeDeleted != null && !sectionToBeDeleted.IsReadOnly)
                {
                    sectionToBeDeleted.IsReadOnly = true;
                }
            }
            tbdRevLink.ToBeDeleted = true;
        }

        /// <summary>
        /// Not setting 'LastLinkIndent' and 'LastChildId' of parent SmartDocsSection(s) in this function
        /// Instead, the 'LastLinkIndent' and 'LastChildId' of a parent SmartDockSection is calculated by
        /// processing the children list once each child section is added
        /// </summary>
        /// <param name="smartDocsSectionCollection"></param>
        /// <param name="traversedRevLinks"></param>
        /// <param name="versionPackage"></param>
        /// <param name="parentSmartDocsSection"></param>
        /// <param name="parentRevWiInfo"></param>
        /// <param name="currentRevWiInfo"></param>
        /// <param name="currentSmartDocsTemplateItem"></param>
        /// <param name="index"></param>
        /// <param name="parentRevLink"></param>
        /// <returns></returns>

        private string LoadChildNetwork
        (
            ref SmartDocsSectionCollection smartDocsSectionCollection, ref List<string> traversedRevLinks, RevVersionPackage versionPackage, SmartDocsSection parentSmartDocsSection, RevWorkItemInfo parentRevWiInfo,
            RevWorkItemInfo currentRevWiInfo, SmartDocsTemplateItem currentSmartDocsTemplateItem, int index,
             RevLink parentRevLink = null
        )
        {
            DebugLogger.LogEnd("VariantManagementRepository", "LoadChildNetwork");

            string uniqueId;

            try
            {
                // A SmartDocsIndex of -1 means no stored order exists. The position passed in is
                // used instead and is saved back to the info further down.
                bool useLocalOrder = currentRevWiInfo.SmartDocsIndex == -1;
                string indentString = string.Empty;

                //sibling ordering is assumed correct for smart docs sections, hence, store indent in smart docs section.
                if (useLocalOrder)
                {
                    // The indent string is the parent's indent with this index appended. For
                    // example, parent "2.1" and index 3 give "2.1.3".
                    indentString = parentSmartDocsSection.IndentString == null ? index.ToString() :
                                    $"{parentSmartDocsSection.IndentString}.{index}";
                }
                else
                {
                    indentString = parentSmartDocsSection.IndentString == null ? currentRevWiInfo.SmartDocsIndex.ToString() :
                                    $"{parentSmartDocsSection.IndentString}.{currentRevWiInfo.SmartDocsIndex}";
                }

                SmartDocsSection smartDocsSection = new SmartDocsSection()
                {
                    //fillup children.
                    Id = currentRevWiInfo.WorkItemId,
                    ParentId = parentSmartDocsSection.Id,

                    // Assume that the parent is initially set during BuildNetwork or SetUpDummyChild
                    ParentPath = (parentSmartDocsSection.ParentPath == string.Empty) ?
                                  $"/{parentSmartDocsSection.Id}" : $"{parentSmartDocsSection.ParentPath}/{parentSmartDocsSection.Id}",
                    UniqueId = Guid.NewGuid().ToString(),
                    ParentTypePath = parentSmartDocsSection.ParentTypePath == "/" ? "/" + parentSmartDocsSection.Type :
                                                        parentSmartDocsSection.ParentTypePath + "/" + parentSmartDocsSection.Type,
                    Type = currentRevWiInfo.Type,

                    //SmartDoc will use Index only for sorting, when loading new sections, so, numbering expectation not important.
                    Index = (currentRevWiInfo.SmartDocsIndex == -1) ? index : currentRevWiInfo.SmartDocsIndex,
                    ParentIndex = parentSmartDocsSection.Index,

                    Level = parentSmartDocsSection.Index == 0 ? 1 : GetLevelFromIndentString(indentString),

                    TypeGuid = currentSmartDocsTemplateItem.wiTypeGuid,

                    RevisionId = currentRevWiInfo.WorkItemRev,
                    UpdateId = currentRevWiInfo.WorkItemUpdateId,

                    //set the displayProps, based on levels. - Prop will be always be available in smart docs section.
                    Properties = GetWorkItemPropertiesCollection(currentRevWiInfo, currentSmartDocsTemplateItem.displayProps, currentSmartDocsTemplateItem.displayPropsNumbering),

                    IndentString = indentString,
                    LinkType = parentRevLink?.LinkType,
                    Title = currentRevWiInfo.FieldValues.GetFieldValue("Title") ?? string.Empty,
                    Description = currentRevWiInfo.FieldValues.GetFieldValue("Description") ?? string.Empty,

                    HeadingLevelClass = GetHeadingLevelClassName(parentSmartDocsSection.Level + 1),

                    TagSection = new RevSmartSectionTag()
                    {
                        WorkItemInfo = currentRevWiInfo,
                        IsRoot = mVersionPackage.PackageRoot.Equals(parentRevWiInfo), //if parent is root
                        RevLinkId = parentRevLink?.Id,
                        PackageId = mVersionPackage.Id,
                        IsLockedPackage = mVersionPackage.Locked
                    },

                    SectionHierarchy = currentSmartDocsTemplateItem,

                    IsWiTypeChangeExistInTemplate = true
                };

                if (useLocalOrder)
                {
                    currentRevWiInfo.SmartDocsIndex = index;
                }

                uniqueId = smartDocsSection.UniqueId;

                smartDocsSectionCollection.Add(smartDocsSection);

                string lastChildID = string.Empty;

                int childIndex = 1;
                RevLink[] linksTo = mVersionPackage.GetLinksTo(currentRevWiInfo);
                foreach (RevLink link in linksTo)
                {
                    // The shared list of traversed links stops a link from being expanded twice
                    // when several branches reach it.
                    if (traversedRevLinks.Contains(link.Id))
                        continue;

                    SmartDocsTemplateItem templateItem = null;

                    if (currentSmartDocsTemplateItem.isRecursive && link.ToWorkItem.Type == currentSmartDocsTemplateItem.wiType)
                    {
                        templateItem = currentSmartDocsTemplateItem;
                    }
                    else if (currentSmartDocsTemplateItem.links != null)
                    {
                        templateItem = currentSmartDocsTemplateItem.links.Find(item => item.wiType == link.ToWorkItem.Type);
                    }

                    if (templateItem != null)
                    {
                        traversedRevLinks.Add(link.Id);

                        // Ignore Index order of link.ToWorkItem, if already boolean value is false
                        if (useLocalOrder)
                            link.ToWorkItem.SmartDocsIndex = -1;

                        lastChildID = LoadChildNetwork(ref smartDocsSectionCollection, ref traversedRevLinks,
                                versionPackage, smartDocsSection, currentRevWiInfo, link.ToWorkItem,
                                templateItem, childIndex++, link);
                    }
                }
                // childIndex is incremented once for each loaded child, so the value minus one is
                // the number of children loaded.
                smartDocsSection.TagSection.ChildCount = childIndex - 1;
                if (!string.IsNullOrEmpty(lastChildID))
                    smartDocsSection.LastChildId = lastChildID;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "LoadChildNetwork");
                throw;
            }

            DebugLogger.LogEnd("VariantManagementRepository", "LoadChildNetwork");
            return uniqueId;
        }

        private int GetLevelFromIndentString(string indentString)
        {
            // A null string gives -1, which the heading class lookup maps to the deepest class.
            int level = -1;
            if (indentString != null)
            {
                //split and get the number of tokens. Ex: "1.2.z3" would provide level 3.
                char seperator = '.';
                string[] multi = indentString.Split(seperator);
                if (multi.Length > 0)
                {
                    level = multi.Length;
                }
            }
            return level;
        }

        private void RemoveLinksFromSmartDocsSection(SmartDocsSection smartDocsSection)
        {
            if (smartDocsSection != null)
            {
                // Children are matched on both parent id and parent index, because the same work
                // item can appear more than once under different parents.
                List<SmartDocsSection> childrens;
                lock (mPagedSmartDocsSectionCollection)
                {
                    childrens = mPagedSmartDocsSectionCollection.Where((section) => section.ParentId == smartDocsSection.Id &&
                        section.ParentIndex == smartDocsSection.Index).ToList();
                }

                if (childrens != null && childrens.Count > 0)
                {
                    lock (mPagedSmartDocsSectionCollection)
                    {
                        mPagedSmartDocsSectionCollection.RemoveAll((section) => childrens.Contains(section));
                    }
                    lock (mMasterSmartDocsSectionCollection)
                    {
                        mMasterSmartDocsSectionCollection.RemoveAll((section) => childrens.Contains(section));
                    }
                    foreach (SmartDocsSection child in childrens)
                    {
                        RemoveLinksFromSmartDocsSection(child);
                    }
                }
            }
        }

        private void RemoveAllLinksFromRevWorkItem(RevWorkItemInfo revWorkItemInfo)
        {
            try
            {
                if (revWorkItemInfo != null)
                {
                    RevLink[] revLinks = mVersionPackage.GetLinksTo(revWorkItemInfo);
                    if (revLinks.Length > 0)
                    {
                        foreach (RevLink revLink in revLinks)
                        {
                            // The recursion assumes the link graph from this item has no cycles.
                            // With a cycle, it would not terminate.
                            RemoveAllLinksFromRevWorkItem(revLink.ToWorkItem);
                            lock (mVersionPackage.Items)
                            {
                                mVersionPackage.Items.Remove(revLink);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw;
            }
        }
        private void UpdateWorkItemTypeOfRevWorkItemInfo(SmartDocsSection smartDocsSection, IServerElement serverElement)
        {
            DebugLogger.LogStart("RefreshSmartDocs", "UpdateWorkItemTypeOfRevWorkItemInfo");

            RevWorkItemInfo revWorkItemInfo = smartDocsSection.TagSection.WorkItemInfo;

            bool templateItemExists = true;
            SmartDocsTemplateItem templateItem = null;

            SmartDocsSection parentSmartDocsSection;
            lock (mPagedSmartDocsSectionCollection)
            {
                parentSmartDocsSection = (mPagedSmartDocsSectionCollection.Where((section) => section.Id == smartDocsSection.ParentId
                                                && section.Index == smartDocsSection.ParentIndex)).FirstOrDefault();
            }

            // Without a parent section on the current page, nothing is changed and the type-change
            // state is left as it was.
            if (parentSmartDocsSection != null)
            {
                if (parentSmartDocsSection.SectionHierarchy.isRecursive && parentSmartDocsSection.SectionHierarchy.wiType == serverElement.Type)
                {
                    templateItem = parentSmartDocsSection.SectionHierarchy;
                }
                else if (parentSmartDocsSection.SectionHierarchy.links != null)
                {
                    templateItem = parentSmartDocsSection.SectionHierarchy.links.Find(item => item.wiType == serverElement.Type);
                }

                // When the new type is not in the template, the section keeps showing the old
                // type. Otherwise the info takes the new type.
                if (templateItem == null)
                {
                    templateItemExists = false;
                    smartDocsSection.Type = revWorkItemInfo.Type;
                }
                else
                {
                    revWorkItemInfo.Type = serverElement.Type;
                }

                // Children are removed in both views, because a changed type makes the template's
                // child rules for the old type invalid.
                RemoveLinksFromSmartDocsSection(smartDocsSection);
                RemoveAllLinksFromRevWorkItem(revWorkItemInfo);

                smartDocsSection.IsWiTypeChangeExistInTemplate = templateItemExists;
                revWorkItemInfo.WorkItemTypeExistInTemplate = templateItemExists;

                revWorkItemInfo.IsWiTypeChange = true;
                smartDocsSection.IsWiTypeChange = true;

            }
            DebugLogger.LogEnd("RefreshSmartDocs", "UpdateWorkItemTypeOfRevWorkItemInfo");
        }
        /// <summary>
        /// Assuming local cache equality means nothing new from last processing done (as the last processing is from a link in the package),
        /// hence, reset fields only
        /// </summary>
        /// <param name="smartDocsSection"></param>
        /// <param name="serverElement"></param>
        private void UpdateLiveRevWorkItemInfo(SmartDocsSection smartDocsSection, IServerElement serverElement, TestCaseDetailedInfo testCaseDetailedInfo = null)
        {
            RevWorkItemInfo revWorkItemInfo = smartDocsSection.TagSection.WorkItemInfo;
            revWorkItemInfo.WorkItemRev = serverElement.Rev;
            revWorkItemInfo.WorkItemUpdateId = serverElement.UpdateId;
            revWorkItemInfo.FieldValues = new RevWorkItemFieldValues()
            {
                Fields = VariantManagementUtility.GetWorkItemFieldsToSave
                (mRevWiFieldsDetailMode, serverElement, smartDocsSection.SectionHierarchy.displayProps, testCaseDetailedInfo)
            };

            smartDocsSection.RevisionId = revWorkItemInfo.WorkItemRev;
            smartDocsSection.UpdateId = revWorkItemInfo.WorkItemUpdateId;
            smartDocsSection.Properties = GetWorkItemPropertiesCollection(revWorkItemInfo, smartDocsSection.SectionHierarchy.displayProps, smartDocsSection.SectionHierarchy.displayPropsNumbering);

            smartDocsSection.Type = serverElement.Type;
            smartDocsSection.Title = revWorkItemInfo.FieldValues.GetFieldValue("Title") ?? string.Empty;
            smartDocsSection.Description = revWorkItemInfo.FieldValues.GetFieldValue("Description") ?? string.Empty;
            smartDocsSection.TagSection.WorkItemInfo = revWorkItemInfo;
        }

        private string GetHeadingLevelClassName(int level)
        {
            string headingLevelClass = string.Empty;

            if (level == 0)
            {
                headingLevelClass = CONST_HEADING_LEVEL_CLASS_ZERO;
            }
            else if (level == 1)
            {
                headingLevelClass = CONST_HEADING_LEVEL_CLASS_ONE;
            }
            else if (level == 2)
            {
                headingLevelClass = CONST_HEADING_LEVEL_CLASS_TWO;
            }
            else if (level == 3)
            {
                headingLevelClass = CONST_HEADING_LEVEL_CLASS_THREE;
            }
            else if (level == 4)
            {
                headingLevelClass = CONST_HEADING_LEVEL_CLASS_FOUR;
            }
            else if (level == 5)
            {
                headingLevelClass = CONST_HEADING_LEVEL_CLASS_FIVE;
            }
            else if (level == 6)
            {
                headingLevelClass = CONST_HEADING_LEVEL_CLASS_SIX;
            }
            else if (level == 7)
            {
                headingLevelClass = CONST_HEADING_LEVEL_CLASS_SEVEN;
            }
            else if (level == 8)
            {
                headingLevelClass = CONST_HEADING_LEVEL_CLASS_EIGHT;
            }
            else if (level == 9)
            {
                headingLevelClass = CONST_HEADING_LEVEL_CLASS_NINE;
            }
            else if (level > 9 || level == -1)
            {
                headingLevelClass = CONST_HEADING_LEVEL_CLASS_NINE;
            }

            return headingLevelClass;
        }

        private WorkItemPropertiesCollection GetWorkItemPropertiesCollection(RevWorkItemInfo workItemInfo, SmartDocDisplayPropsCollection displayProps,
            Numbering displayPropsNumbering)
        {
            WorkItemPropertiesCollection revItemPropertiesCollection = new WorkItemPropertiesCollection();
            workItemInfo.FieldValues.Fields.ForEach((prop) =>
            {
                // Only fields listed in the display properties are shown. Title is always left out
                // because it is shown as the section title.
                if (displayProps != null && displayProps.Find((props) => props.Name == prop.Name) != null && prop.Name != "Title")
                {
                    WorkItemProperties property = new WorkItemProperties()
                    {
                        ReferenceName = prop.ReferenceName,
                        DataType = prop.Type,
                        PropertyName = prop.Name,
                        PropertyValue = prop.Value,
                        Numbering = displayPropsNumbering == Numbering.None ? mRootDisplayPropsNumbering : displayPropsNumbering
                    };

                    VariantManagementUtility.UpdateDateTimePropValueToFormattedValue(property, mDateTimeFormat, mIsTimeStampShow, mTimeZoneOffset);
                    revItemPropertiesCollection.Add(property);
                }
            });
            return revItemPropertiesCollection;
        }

        #endregion  [ Methods ]
    }
}
