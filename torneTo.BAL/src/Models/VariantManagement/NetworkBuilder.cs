/*
 * Builds a network of work-item links by walking outward from the starting items placed in
 * ProcessingQueue, producing one RevLink for each parent-child link it follows. Execute runs a
 * coordinator task that turns queued NetworkBuildItems into worker tasks, with at most 50 pending
 * at once, and gathers each worker's links. Each worker, BuildNetworkItem, reads one item's
 * children either live or as of a given update, emits links for the children it accepts and
 * enqueues them, so the walk goes on until the queue is drained and no worker is pending. Workers
 * share the traversed and processed key sets, the optional element and test-case caches, and the
 * package-variant list, and take locks where they add to them. Variant groups read from Mongo
 * decide which member of a group is followed under a given parent, and newly chosen group mains
 * are reported through PackageVariants.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Entities.Variant_Management;
using torneTo.Web.Persistence;
using Integration.Mongo.Variant_Management;
using Microsoft.VisualStudio.Services.Common;

namespace torneTo.BAL.Models.VariantManagement
{
    /// <summary>
    /// Holds the state of one walk. Each Execute call resets the variant list, the processed set
    /// and the traversed set, but the queue and the caches passed in are kept across calls.
    /// </summary>
    class NetworkBuilder
    {
        /// <summary>
        /// Work still to be expanded, seeded by the caller and fed by workers with each accepted
        /// child. It is concurrent because many workers enqueue at once while the coordinator
        /// dequeues.
        /// </summary>
        private ConcurrentQueue<NetworkBuildItem> mProcessingQueue = new ConcurrentQueue<NetworkBuildItem>();
        /// <summary>
        /// Passed unchanged to GetWorkItemFieldsToSave to select which fields each target work item
        /// stores.
        /// </summary>
        private RevWIFieldsDetailMode mRevWiFieldsDetailMode = default(RevWIFieldsDetailMode);
        private IPersistenceServer mPersistenceServer;
        /// <summary>
        /// Fallback link types, used with the template to pick which links to load and to accept a
        /// child whose link type the template item itself does not list.
        /// </summary>
        private string[] mAlternateLinkTypes;
        /// <summary>
        /// Keys of items already reached in this run, "id" for live walks and "id_rev" for revision
        /// walks; a child whose key is here is not linked again.
        /// </summary>
        private BlockingCollection<string> mTravesedItems;
        /// <summary>
        /// Caller's list of live ids already reached elsewhere; it is only read, under a lock on
        /// the list, to seed the traversed set.
        /// </summary>
        private List<string> mTraversedLiveIds;
        /// <summary>
        /// Variants newly picked during the run; workers add to it under a lock on the list.
        /// </summary>
        private List<RevVariantInfo> mPackageVariants = new List<RevVariantInfo>();
        /// <summary>
        /// Keys of items whose children have already been expanded, so a repeat queue entry for the
        /// same key yields no links.
        /// </summary>
        private BlockingCollection<string> mProcessedItems;
        /// <summary>
        /// Optional shared cache keyed by work item id; when null, element caching and the
        /// top-level test-case fetch are both skipped.
        /// </summary>
        private Dictionary<int, IServerElement> mServerElemntsCache;
        /// <summary>
        /// Optional shared test-case details; every add to it is made under a lock on the
        /// collection itself.
        /// </summary>
        private TestCaseDetailedCollection mTestCaseDetailedInfosCache;
        /// <summary>
        /// Variants already stored for the package, searched by group and parent path whenever a
        /// child falls in a variant group, so it must be non-null in that case.
        /// </summary>
        private RevVariantInfoCollection mExistingPackageVariants;

        /// <summary>
        /// Only stores its arguments and creates the processed set; the traversed set is built by
        /// Execute, so no walk state exists until Execute runs.
        /// </summary>
        public NetworkBuilder(RevWIFieldsDetailMode revWiFieldsDetailMode, IPersistenceServer persistenceServer,
            string[] alternateLinkTypes, RevVariantInfoCollection existingPackageVariants,
            Dictionary<int, IServerElement> serverElementsCache = null, TestCaseDetailedCollection testCaseDetailedInfos = null,
            List<string> traversedLiveIds = null)
        {
            mRevWiFieldsDetailMode = revWiFieldsDetailMode;
            mPersistenceServer = persistenceServer;
            mAlternateLinkTypes = alternateLinkTypes;
            mTraversedLiveIds = traversedLiveIds;
            mProcessedItems = new BlockingCollection<string>();
            mServerElemntsCache = serverElementsCache;
            mTestCaseDetailedInfosCache = testCaseDetailedInfos;
            mExistingPackageVariants = existingPackageVariants;
        }

        /// <summary>
        /// Execute only starts work from items already in this queue, so the starting items must be
        /// enqueued through this property before Execute is called.
        /// </summary>
        public ConcurrentQueue<NetworkBuildItem> ProcessingQueue
        {
            get { return mProcessingQueue; }
        }

        /// <summary>
        /// A read-only view over the live list, so it reflects what the current or latest run has
        /// added.
        /// </summary>
        public IReadOnlyList<RevVariantInfo> PackageVariants
        {
            get { return mPackageVariants.AsReadOnly(); }
        }

        /// <summary>
        /// Runs the walk to completion on a separate task and blocks until it ends. The returned
        /// links are in the order their workers finished, not in queue order. If the queue is empty
        /// at the start, the loop never runs and an empty array is returned.
        /// </summary>
        public RevLink[] Execute()
        {
            // Reset on every run, so PackageVariants reports only the variants picked by this run.
            mPackageVariants.Clear();
            // A fresh processed set means an item expanded in an earlier run is expanded again in
            // this one.
            mProcessedItems = new BlockingCollection<string>();
            // The traversed set is copied from traversedLiveIds into a new collection, so items
            // added during the walk stay out of the caller's list. Live items are keyed by id
            // alone ("42"). Revision items are keyed as id_rev ("42_3"), so one id can be visited
            // once per revision.
            // The caller's list is shared with its other tasks, which add to it under a lock on
            // the list, so it is copied under the same lock.
            if (mTraversedLiveIds == null)
            {
                mTravesedItems = new BlockingCollection<string>();
            }
            else
            {
                lock (mTraversedLiveIds)
                {
                    mTravesedItems = new BlockingCollection<string>(new ConcurrentBag<string>(mTraversedLiveIds));
                }
            }
            // tasks and revLinks are touched only by the coordinator task below, so they need no
            // lock.
            var tasks = new List<Task<List<RevLink>>>();
            var revLinks = new List<RevLink>();
            // Upper bound on workers that are created but not yet collected.
            var parallelism = 50;
            var task = new Task(() =>
            {
                // The loop ends only when nothing is queued and nothing is pending. A worker
                // enqueues its children before it returns, so by the time its result is collected
                // below, those children are already in the queue and the loop cannot stop early.
                while (mProcessingQueue.Count != 0 || tasks.Count != 0)
                {
                    NetworkBuildItem item;
                    // Moves queued items into unstarted tasks until the queue is empty or the
                    // pending count reaches 50. Example: with 49 pending and 10 queued, one item
                    // is added to reach 50 and the other 9 wait for later rounds.
                    while (mProcessingQueue.TryDequeue(out item))
                    {
                        // The item is passed as task state instead of being captured, because the
                        // item variable is shared across loop passes and a captured reference
                        // could see a later item.
                        var t = new Task<List<RevLink>>(
                            state =>
                            {
                                NetworkBuildItem networkBuildItem = (NetworkBuildItem)state;
                                return BuildNetworkItem(networkBuildItem.ServerElement, networkBuildItem.TemplateItem,
                                    networkBuildItem.ParentPath, networkBuildItem.UpdateId, networkBuildItem.IsLive);
                            }, item);
                        tasks.Add(t);
                        if (tasks.Count >= parallelism)
                        {
                            break;
                        }
                    }
                    // Only tasks made in this round are still in the Created state; tasks that are
                    // already running are left alone.
                    tasks.ForEach(task1 =>
                    {
                        if (task1.Status == TaskStatus.Created)
                        {
                            task1.Start();
                        }
                    });
                    // Blocks the coordinator until one worker finishes. If that worker threw,
                    // reading its Result rethrows the error as an AggregateException, which ends
                    // the coordinator and makes task.Wait below throw.
                    var completedTask = Task.WhenAny(tasks).Result;
                    revLinks.AddRange(completedTask.Result);
                    // Removing the finished task frees one slot, so the next round can start one
                    // more queued item.
                    tasks.Remove(completedTask);
                }
            });
            // Starting the task and then waiting on it makes Execute synchronous for its caller.
            task.Start();
            task.Wait();
            return revLinks.ToArray();
        }

        /// <summary>
        /// Expands one item. It first checks whether the item was already expanded, then loads its
        /// children as they are now (isLive) or as linked at update updateId, picks which children
        /// to follow, and returns a link from this item to each accepted child while enqueuing that
        /// child for its own expansion. It returns an empty list when the item was already
        /// processed or its template allows no link types. Any exception is logged and rethrown to
        /// the coordinator.
        /// </summary>
        private List<RevLink> BuildNetworkItem(IServerElement serverElement, SmartDocsTemplateItem wiTypeTemplateItem,
            string parentPath, int updateId = -1, bool isLive = false)
        {
            // A new controller is made per call for the collection named by the server's
            // collectionId setting; it is used only for the per-child variant lookups.
            var mongoVariantController =
                new MongoVariantController(
                    CommonUtility.GetMongoCompatibleId(
                        mPersistenceServer.ServerSettings.Settings["collectionId"] as string));
            List<RevLink> revLinks = new List<RevLink>();
            // Maps group name to ids, taken from the Mongo variant data of this item's children;
            // rebuilt on each call.
            Dictionary<string, List<int>> variantGroupWIs = new Dictionary<string, List<int>>();
            // Maps group name to the child chosen for that group under this parent; once a group
            // has an entry, other children of the same group are skipped.
            Dictionary<string, List<int>> finalVariantGroupWIs = new Dictionary<string, List<int>>();
            DebugLogger.LogStart("VariantManagementRepository", "BuildNetwork");
            try
            {
                // TryAddToCache is true only the first time this id enters the shared cache, so
                // the item's own test-case details are fetched once per cache, with revision -1 in
                // live walks.
                if (TryAddToCache(serverElement))
                {
                    if (mTestCaseDetailedInfosCache != null && serverElement.Type == "Test Case")
                    {
                        var revision = isLive ? -1 : serverElement.Revision;
                        TestCaseDetailedCollection testCaseDetailedInfos =
                            mPersistenceServer.ServerElements.GetTestCaseCollection(new List<int>() { serverElement.Id },
                                new List<int>() { revision }, true);
                        lock (mTestCaseDetailedInfosCache)
                        {
                            mTestCaseDetailedInfosCache.AddRange(testCaseDetailedInfos);
                        }
                    }
                }

                if (isLive)
                {
                    // A live item is expanded once per run: if it was both reached and already
                    // expanded, nothing is returned. An item that was only reached, which happens
                    // when a parent's TryMarkTraversed claims it, is still expanded here.
                    if (mTravesedItems.Contains(serverElement.Id.ToString()))
                    {
                        if (mProcessedItems.Contains(serverElement.Id.ToString()))
                        {
                            return revLinks;
                        }
                    }
                    else
                    {
                        mTravesedItems.Add(serverElement.Id.ToString());
                    }

                    mProcessedItems.Add(serverElement.Id.ToString());
                    var fromWorkItem = new RevWorkItemInfo()
                    {
                        WorkItemId = serverElement.Id,
                        Type = serverElement.Type,
                        WorkItemRev = serverElement.Rev,
                        WorkItemUpdateId = serverElement.UpdateId,
                        IsLive = true,
                        ParentPath = parentPath
                    };
                    // Allowed link types come from the template item plus the alternates; with
                    // none, there is nothing to follow.
                    var templateItemLinkTypes =
                        VariantManagementUtility.GetLinkTypesTemplateItem(wiTypeTemplateItem, mAlternateLinkTypes);
                    if (templateItemLinkTypes.Count == 0)
                    {
                        return revLinks;
                    }
                    // Loads the children reached through the allowed link types into
                    // serverElement.Children.
                    serverElement.AddWorkItemChildren(true, false, false, templateItemLinkTypes);
                    // Test-case children are gathered so that all their details come from one
                    // GetTestCaseCollection call, with -1 paired with each id, the same value used
                    // for live items above.
                    var testCaseWiToGet = new List<int>();
                    var testCaseWiRevToGet = new List<int>();
                    foreach (var child in serverElement.Children)
                    {
                        var serverChildElement = child as IServerElement;
                        if (serverChildElement != null && serverChildElement.Type == "Test Case")
                        {
                            testCaseWiToGet.Add(serverChildElement.Id);
                            testCaseWiRevToGet.Add(-1);
                        }
                    }

                    //Variant Work Item info(reverse data)
                    foreach (var child in serverElement.Children)
                    {
                        var operationResult = mongoVariantController.GetVariantInfo(child.Id,
                            Variant.COLLECTION_NAME);
                        if (operationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            var result = (operationResult.Tag as VariantCollection);
                            // A source work item is left only in this variant's group: it is added
                            // here and removed from every other group, so the last group read for
                            // an id wins. Example: 7 seen first in VG7 and then in VG9 ends up
                            // only in VG9.
                            result.SourceVariantCollection.ForEach(variant =>
                            {
                                if (!variantGroupWIs.ContainsKey(variant.VariantGroup))
                                {
                                    variantGroupWIs[variant.VariantGroup] = new List<int>();
                                }
                                if (!variantGroupWIs[variant.VariantGroup].Contains(variant.SourceWorkItem.WorkItemId))
                                {
                                    variantGroupWIs[variant.VariantGroup].Add(variant.SourceWorkItem.WorkItemId);
                                }

                                variantGroupWIs.Keys.ForEach(key =>
                                {
                                    if (key != variant.VariantGroup)
                                    {
                                        if (variantGroupWIs[key].Contains(variant.SourceWorkItem.WorkItemId))
                                        {
                                            variantGroupWIs[key].Remove(variant.SourceWorkItem.WorkItemId);
                                        }
                                    }
                                });
                            });
                            // A target id joins its group only if no other group already holds it,
                            // so an id placed earlier keeps its first group. Example: with 12
                            // already in VG5, a target 12 of VG8 is not added to VG8.
                            result.TargetVariantCollection.ForEach(variant =>
                            {
                                if (!variantGroupWIs.ContainsKey(variant.VariantGroup))
                                {
                                    variantGroupWIs[variant.VariantGroup] = new List<int>();
                                }

                                var alreadyAdded = false;
                                variantGroupWIs.Keys.ForEach(key =>
                                {
                                    if (!alreadyAdded && key != variant.VariantGroup)
                                    {
                                        if (variantGroupWIs[key].Contains(variant.TargetWorkItem.WorkItemId))
                                        {
                                            alreadyAdded = true;
                                        }
                                    }
                                });
                                if (!alreadyAdded && !variantGroupWIs[variant.VariantGroup].Contains(variant.TargetWorkItem.WorkItemId))

                                {
                                    variantGroupWIs[variant.VariantGroup].Add(variant.TargetWorkItem.WorkItemId);
                                }
                            });
                        }
                    }

                    TestCaseDetailedCollection testCaseDetailedInfos =
                        mPersistenceServer.ServerElements.GetTestCaseCollection(testCaseWiToGet, testCaseWiRevToGet, true);

                    // Children are handled in Children order, and the first accepted child of a
                    // group claims that group for this parent.
                    foreach (var child in serverElement.Children)
                    {
                        var childServerElement = child as IServerElement;
                        RevVariantInfo variantToAdd = null;
                        // A child already reached in this run is neither linked nor queued again.
                        if (!mTravesedItems.Contains(childServerElement.Id.ToString()))
                        {
                            var variantGroup = string.Empty;
                            // Takes the first group, in key order, that holds the child; a child
                            // in no group keeps the empty string and skips variant handling.
                            variantGroupWIs.Keys.ForEach(key =>
                            {
                                if (variantGroup == string.Empty && variantGroupWIs[key].Contains(childServerElement.Id))
                                {
                                    variantGroup = key;
                                }
                            });
                            var shouldProcess = true;

                            if (variantGroup != string.Empty)
                            {
                                if (!finalVariantGroupWIs.ContainsKey(variantGroup))
                                {
                                    finalVariantGroupWIs[variantGroup] = new List<int>();
                                }
                                // Another child of this parent has already claimed the group, so
                                // this one is skipped.
                                if (finalVariantGroupWIs[variantGroup].Count > 0)
                                {
                                    shouldProcess = false;
                                }
                                else
                                {
                                    //check if existing package variants has the variant  group and parent path
                                    var existingVariant = mExistingPackageVariants.Find(info => info.VariantGroup == variantGroup && IsSamePathIgnoreLocking(info.WorkItem.ParentPath, fromWorkItem.Path));
                                    // Paths are matched by IsSamePathIgnoreLocking, so only the
                                    // part of each segment before its first underscore must agree.
                                    // With no stored variant, only the group's main item, the
                                    // child whose id gives the group name VG{id}, is followed and
                                    // becomes a new variant; any other member is skipped by
                                    // continue. Example: child 40 in VG40 is taken, while child 41
                                    // in VG40 is not.
                                    if (existingVariant == null)//new variant
                                    {
                                        if (variantGroup != string.Format("VG{0}", childServerElement.Id))
                                            continue;
                                        finalVariantGroupWIs[variantGroup].Add(childServerElement.Id);
                                        variantToAdd = new RevVariantInfo() { VariantGroup = variantGroup };
                                    }
                                    else if (existingVariant.WorkItem.WorkItemId != childServerElement.Id)//existing variant with main wi different
                                    {
                                        // When the stored variant names this same child, the child
                                        // is followed but no new variant is recorded.
                                        shouldProcess = false;
                                    }
                                }
                            }

                            if (shouldProcess)
                            {
                                SmartDocsTemplateItem templateItem = null;
                                // A recursive template item is reused for children of its own
                                // type; otherwise the child's type is looked up among the
                                // template's links, with a case-sensitive match here.
                                if (wiTypeTemplateItem.isRecursive && wiTypeTemplateItem.wiType == childServerElement.Type)
                                {
                                    templateItem = wiTypeTemplateItem;
                                }
                                else if (wiTypeTemplateItem.links != null)
                                {
                                    templateItem = wiTypeTemplateItem.links.Find(item => item.wiType == childServerElement.Type);
                                }
                                if (templateItem != null)
                                {
                                    // A matching template item is kept only if it lists the
                                    // child's link to its parent or, failing that, the alternate
                                    // link types do; otherwise the child is dropped.
                                    if (templateItem.linkTypes == null || templateItem.linkTypes.Count == 0 ||
                                        !templateItem.linkTypes.Contains(childServerElement.RelationshipToParent))
                                    {
                                        if (!mAlternateLinkTypes.Contains(childServerElement.RelationshipToParent))
                                        {
                                            templateItem = null;
                                        }
                                    }
                                }
                                if (templateItem != null)
                                {
                                    // Atomically claims the child id; when another worker claimed
                                    // it first, this parent neither links nor queues the child.
                                    if (TryMarkTraversed(childServerElement.Id.ToString()))
                                    {
                                        // The result is ignored; this call only makes sure the
                                        // child is in the shared element cache.
                                        TryAddToCache(childServerElement);

                                        TestCaseDetailedInfo testCaseDetailedInfo = null;
                                        // Details come from the batch fetched above; a child that
                                        // is not a test case finds none and is saved with null
                                        // details.
                                        if (testCaseDetailedInfos != null && testCaseDetailedInfos.Count > 0)
                                        {
                                            testCaseDetailedInfo =
                                                testCaseDetailedInfos.Find(x => x.TestCaseID == childServerElement.Id);
                                            if (mTestCaseDetailedInfosCache != null && testCaseDetailedInfo != null)
                                            {
                                                lock (mTestCaseDetailedInfosCache)
                                                {
                                                    mTestCaseDetailedInfosCache.Add(testCaseDetailedInfo);
                                                }
                                            }
                                        }
                                        
                                        // The child is recorded as a live item under this item's
                                        // Path, with the fields chosen by the detail mode and the
                                        // template's displayProps.
                                        var toWokWorkItem = new RevWorkItemInfo()
                                        {
                                            WorkItemId = childServerElement.Id,
                                            Type = childServerElement.Type,
                                            FieldValues = new RevWorkItemFieldValues()
                                            {
                                                Fields = VariantManagementUtility.GetWorkItemFieldsToSave(mRevWiFieldsDetailMode, childServerElement, templateItem.displayProps, testCaseDetailedInfo)
                                            },
                                            ParentPath = fromWorkItem.Path,
                                            WorkItemUpdateId = childServerElement.UpdateId,
                                            WorkItemRev = childServerElement.Rev,
                                            IsLive = true
                                        };
                                        //create a variant with wi's its group and parent path
                                        if (variantToAdd != null)
                                        {
                                            // Only a variant created for a new group main gets its
                                            // work item here, and PackageVariants receives it
                                            // below only once this is set.
                                            variantToAdd.WorkItem = toWokWorkItem;
                                        }

                                        // Each link gets a new GUID as its id.
                                        var revLink = new RevLink
                                        {
                                            Id = Guid.NewGuid().ToString(),
                                            FromWorkItem = fromWorkItem,
                                            ToWorkItem = toWokWorkItem,
                                            LinkType = childServerElement.RelationshipToParent
                                        };
                                        revLinks.Add(revLink);
                                        // Queuing the child lets the coordinator expand it later
                                        // with the matched template item; no UpdateId is set for
                                        // live children.
                                        mProcessingQueue.Enqueue(new NetworkBuildItem()
                                        {
                                            ServerElement = childServerElement,
                                            TemplateItem = templateItem,
                                            ParentPath = fromWorkItem.Path,
                                            IsLive = true
                                        });
                                    }
                                }
                                // A variant whose child was not linked, because the template check
                                // or the traversal claim failed, is dropped.
                                if (variantToAdd != null && variantToAdd.WorkItem != null)
                                {
                                    lock (mPackageVariants)
                                    {
                                        mPackageVariants.Add(variantToAdd);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // In revision walks keys are id_rev, so the same id at another revision counts
                    // as a separate item; the reached and processed rule is otherwise the same as
                    // in the live branch.
                    if (mTravesedItems.Contains(serverElement.Id + "_" + serverElement.Rev))
                    {
                        if (mProcessedItems.Contains(serverElement.Id + "_" + serverElement.Rev))
                        {
                            return revLinks;
                        }
                    }
                    else
                    {
                        mTravesedItems.Add(serverElement.Id + "_" + serverElement.Rev);
                    }

                    mProcessedItems.Add(serverElement.Id + "_" + serverElement.Rev);
                    List<string> templateItemLinkTypes =
                        VariantManagementUtility.GetLinkTypesTemplateItem(wiTypeTemplateItem, mAlternateLinkTypes);
                    if (templateItemLinkTypes.Count == 0)
                    {
                        return revLinks;
                    }
                    var childWorkItemIds = new List<int>();
                    List<Tuple<string, int>> linkedWorkItems = null;

                    // WorkItemUpdateId comes from the updateId argument rather than from the
                    // element, tying this item to the update it was reached through.
                    var fromWorkItem = new RevWorkItemInfo()
                    {
                        WorkItemId = serverElement.Id,
                        Type = serverElement.Type,
                        WorkItemRev = serverElement.Rev,
                        WorkItemUpdateId = updateId,
                        IsLive = false,
                        ParentPath = parentPath
                    };


                    var childServerElements = new List<IServerElement>();
                    var testCaseWiToGet = new List<int>();
                    var testCaseWiRevToGet = new List<int>();

                    #region get this serverElement child work items
                    // Resolves updateId to an update record for this item; without it the links at
                    // that point cannot be read, so the walk fails.
                    UpdateInfo updateInfo = mPersistenceServer.ServerElements.GetUpdate(serverElement.Id, updateId);
                    if (updateInfo == null)
                    {
                        throw new Exception(string.Format(
                            "Failed to get update info {0} for work item {1}.",
                            updateId, serverElement.Id));
                    }
                    // Reads this item's links as of that update; only the first result is used,
                    // since one item was requested.
                    List<WorkItemUpdateIdCollection> workItemUpdateIdCollection =
                        mPersistenceServer.ServerElements.GetWorkItemLinksByUpdateId(
                            new List<Tuple<int, int>> { new Tuple<int, int>(serverElement.Id, updateInfo.Id) });
                    linkedWorkItems = new List<Tuple<string, int>>();
                    workItemUpdateIdCollection[0].WorkItemUpdateIdLinkCollection.ForEach(
                        collection => linkedWorkItems.Add(
                            new Tuple<string, int>(collection.LinkType, collection.WorkItemId)));
                    // Keeps each linked id once, and only when its link type is allowed by the
                    // template or the alternates.
                    linkedWorkItems.ForEach(tuple =>
                    {
                        if (!childWorkItemIds.Contains(tuple.Item2) &&
                            templateItemLinkTypes.Contains(tuple.Item1))
                        {
                            childWorkItemIds.Add(tuple.Item2);
                        }
                    });
                    // Loads the children and refreshes each one before use. Entries are cast to
                    // IServerElement, and test cases are gathered for one batch details call.
                    IServerElementBase[] children = mPersistenceServer.ServerElements.Get(childWorkItemIds.ToArray(),
                        true, true, true, null, true, true);
                    if (children != null && children.Length > 0)
                    {
                        children.ForEach(child =>
                        {
                            child?.Refresh();
                        });
                        children.ToList<IServerElementBase>().ForEach(ch =>
                        {
                            var child = ch as IServerElement;
                            childServerElements.Add(child);
                            if (child.Type == "Test Case")
                            {
                                testCaseWiToGet.Add(child.Id);
                                testCaseWiRevToGet.Add(-1);
                            }
                        });
                    }

                    #endregion

                    if ((childServerElements != null) && (childServerElements.Count > 0))
                    {
                        //Variant Work Item info(reverse data)
                        foreach (var childElement in childServerElements)
                        {
                            var operationResult = mongoVariantController.GetVariantInfo(childElement.Id,
                                Variant.COLLECTION_NAME);
                            if (operationResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                var result = (operationResult.Tag as VariantCollection);
                                // The grouping rules are the same as for live children: a source
                                // moves to its variant's group, and a target joins only if no
                                // other group holds it.
                                result.SourceVariantCollection.ForEach(variant =>
                                {
                                    if (!variantGroupWIs.ContainsKey(variant.VariantGroup))
                                    {
                                        variantGroupWIs[variant.VariantGroup] = new List<int>();
                                    }
                                    if (!variantGroupWIs[variant.VariantGroup].Contains(variant.SourceWorkItem.WorkItemId))
                                    {
                                        variantGroupWIs[variant.VariantGroup].Add(variant.SourceWorkItem.WorkItemId);
                                    }

                                    variantGroupWIs.Keys.ForEach(key =>
                                    {
                                        if (key != variant.VariantGroup)
                                        {
                                            if (variantGroupWIs[key].Contains(variant.SourceWorkItem.WorkItemId))
                                            {
                                                variantGroupWIs[key].Remove(variant.SourceWorkItem.WorkItemId);
                                            }
                                        }
                                    });
                                });
                                result.TargetVariantCollection.ForEach(variant =>
                                {
                                    if (!variantGroupWIs.ContainsKey(variant.VariantGroup))
                                    {
                                        variantGroupWIs[variant.VariantGroup] = new List<int>();
                                    }

                                    var alreadyAdded = false;
                                    variantGroupWIs.Keys.ForEach(key =>
                                    {
                                        if (!alreadyAdded && key != variant.VariantGroup)
                                        {
                                            if (variantGroupWIs[key].Contains(variant.TargetWorkItem.WorkItemId))
                                            {
                                                alreadyAdded = true;
                                            }
                                        }
                                    });
                                    if (!alreadyAdded && !variantGroupWIs[variant.VariantGroup].Contains(variant.TargetWorkItem.WorkItemId))
                                    {
                                        variantGroupWIs[variant.VariantGroup].Add(variant.TargetWorkItem.WorkItemId);
                                    }
                                });
                            }
                        }

                        TestCaseDetailedCollection testCaseDetailedInfos =
                            mPersistenceServer.ServerElements.GetTestCaseCollection(testCaseWiToGet, testCaseWiRevToGet, true);

                        foreach (var child in childServerElements)
                        {
                            // Children already reached at this revision are skipped.
                            if (!mTravesedItems.Contains(child.Id + "_" + child.Rev))
                            {
                                // Collects every link type joining this item to the child at that
                                // update, since one child can be linked more than once.
                                var linkTypes = linkedWorkItems
                                    .FindAll(tuple => tuple.Item2 == child.Id)
                                    .ConvertAll(input => input.Item1).ToArray();
                                SmartDocsTemplateItem templateItem = null;
                                // Template choice works as in the live branch, except that type
                                // names match ignoring case and a child with no matching template
                                // item is skipped at once.
                                if (wiTypeTemplateItem.isRecursive && wiTypeTemplateItem.wiType == child.Type)
                                {
                                    templateItem = wiTypeTemplateItem;
                                }
                                else
                                {
                                    if (wiTypeTemplateItem.links == null)
                                        continue;
                                    templateItem = wiTypeTemplateItem.links
                                        .Find(link => string.Compare(link.wiType, child.Type,
                                            StringComparison.InvariantCultureIgnoreCase) == 0);
                                    if (templateItem == null)
                                        continue;
                                }
                                var variantGroup = string.Empty;
                                variantGroupWIs.Keys.ForEach(key =>
                                {
                                    if (variantGroup == string.Empty && variantGroupWIs[key].Contains(child.Id))
                                    {
                                        variantGroup = key;
                                    }
                                });
                                var shouldProcess = true;
                                if (variantGroup != string.Empty)
                                {
                                    if (!finalVariantGroupWIs.ContainsKey(variantGroup))
                                    {
                                        finalVariantGroupWIs[variantGroup] = new List<int>();
                                    }

                                    // Another child of this item has already claimed the group.
                                    if (finalVariantGroupWIs[variantGroup].Count > 0)
                                    {
                                        shouldProcess = false;
                                    }
                                    else
                                    {
                                        //check if existing package variants has the variant  group and parent path
                                        var existingVariant = mExistingPackageVariants.Find(info => info.VariantGroup == variantGroup && IsSamePathIgnoreLocking(info.WorkItem.ParentPath, fromWorkItem.Path));
                                        // Unlike live walks, a missing stored variant lets the
                                        // child through, and no new variant is recorded. A stored
                                        // variant whose work item is not among these children lets
                                        // through only the group main VG{id}; one whose work item
                                        // is among them admits only that item.
                                        if (existingVariant != null)
                                        {
                                            if (childServerElements.Find(element => element.Id == existingVariant.WorkItem.WorkItemId) == null)
                                            {
                                                if (variantGroup != string.Format("VG{0}", child.Id)) continue;
                                            }
                                            else if (existingVariant.WorkItem.WorkItemId != child.Id)//existing variant with main wi different
                                            {
                                                shouldProcess = false;
                                            }
                                        }
                                        if (shouldProcess)
                                        {
                                            // Claims the group for this parent so that later
                                            // members of it are skipped.
                                            finalVariantGroupWIs[variantGroup].Add(child.Id);
                                        }
                                    }
                                    if (!shouldProcess) continue;
                                }

                                // Claims the id_rev key atomically, and a child already claimed by
                                // another worker is skipped. The claim comes before the link-type
                                // test below, so a child rejected there still counts as reached
                                // for the rest of the run.
                                if (!TryMarkTraversed(child.Id + "_" + child.Rev))
                                {
                                    continue;
                                }
                                // Accepts the child if any of its link types appears in the
                                // template item's linkTypes, or in the alternates when the
                                // template item lists none. Example: linkTypes {Child} with child
                                // links {Related, Child} passes.
                                if (!((templateItem.linkTypes == null || templateItem.linkTypes.Count == 0)
                                    ? mAlternateLinkTypes.Any(s => linkTypes.Contains(s))
                                    : templateItem.linkTypes.Any(s => linkTypes.Contains(s))))
                                {
                                    continue;
                                }

                                // Ensures the child is in the shared element cache; the result is
                                // not needed.
                                TryAddToCache(child);

                                TestCaseDetailedInfo testCaseDetailedInfo = null;
                                if (testCaseDetailedInfos != null && testCaseDetailedInfos.Count > 0)
                                {
                                    testCaseDetailedInfo =
                                        testCaseDetailedInfos.Find(x => x.TestCaseID == child.Id);
                                    if (mTestCaseDetailedInfosCache != null && testCaseDetailedInfo != null)
                                    {
                                        lock (mTestCaseDetailedInfosCache)
                                        {
                                            mTestCaseDetailedInfosCache.Add(testCaseDetailedInfo);
                                        }
                                    }
                                }

                                // Looks up the child's update record using the parent update's
                                // RevisedDate; its id becomes the child's WorkItemUpdateId and the
                                // UpdateId the child is later expanded with, and a null result
                                // throws.
                                var workItemUpdateInfo = mPersistenceServer.ServerElements.GetWorkItemUpdate(child.Id,
                                    DateTime.Now,
                                    -1, updateInfo.RevisedDate);

                                if (workItemUpdateInfo == null)
                                {
                                    throw new Exception(string.Format("Failed to get update info for work item {0}.",
                                        child.Id));
                                }

                                var toWorkItem = new RevWorkItemInfo()
                                {
                                    WorkItemId = child.Id,
                                    Type = child.Type,
                                    FieldValues = new RevWorkItemFieldValues()
                                    {
                                        Fields = VariantManagementUtility.GetWorkItemFieldsToSave(mRevWiFieldsDetailMode, child, templateItem.displayProps, testCaseDetailedInfo)
                                    },
                                    ParentPath = fromWorkItem.Path,
                                    WorkItemUpdateId = workItemUpdateInfo.Id,
                                    WorkItemRev = child.Rev,
                                    IsLive = false
                                };

                                // The link type is the first one found for this child, even when
                                // several link types join the two items.
                                var revLink = new RevLink
                                {
                                    Id = Guid.NewGuid().ToString(),
                                    FromWorkItem = fromWorkItem,
                                    ToWorkItem = toWorkItem,
                                    LinkType = linkedWorkItems.Find(tuple => tuple.Item2 == child.Id).Item1
                                };

                                revLinks.Add(revLink);
                                // Queued with its own update id, so its expansion reads its links
                                // at that update.
                                mProcessingQueue.Enqueue(new NetworkBuildItem()
                                {
                                    ParentPath = fromWorkItem.Path,
                                    IsLive = false,
                                    UpdateId = workItemUpdateInfo.Id,
                                    TemplateItem = templateItem,
                                    ServerElement = child
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Logs the error and closes the log scope before rethrowing, so the exception
                // reaches the coordinator through the task's result.
                DebugLogger.LogError(exception);
                DebugLogger.LogEnd("VariantManagementRepository", "BuildNetwork");
                throw;
            }

            // The log scope opened at the start is closed on the normal path as well.
            DebugLogger.LogEnd("VariantManagementRepository", "BuildNetwork");
            return revLinks;
        }



        /// <summary>
        /// Returns true only when this call adds the id, so callers can run one-time work per id. A
        /// null cache turns caching off and always returns false. The check and the add share one
        /// lock, so concurrent workers cannot both add the same id.
        /// </summary>
        private bool TryAddToCache(IServerElement element)
        {
            if (mServerElemntsCache == null)
            {
                return false;
            }
            lock (mServerElemntsCache)
            {
                if (mServerElemntsCache.ContainsKey(element.Id))
                {
                    return false;
                }
                mServerElemntsCache.Add(element.Id, element);
                return true;
            }
        }

        /// <summary>
        /// The check and the add happen under one lock on the traversed set, so when several
        /// workers claim the same key only one gets true. Plain Contains and Add calls elsewhere do
        /// not take this lock.
        /// </summary>
        private bool TryMarkTraversed(string key)
        {
            lock (mTravesedItems)
            {
                if (mTravesedItems.Contains(key))
                {
                    return false;
                }
                mTravesedItems.Add(key);
                return true;
            }
        }

        /// <summary>
        /// Removes every "$\" from both paths, keeps only the text before the first underscore in
        /// each segment, rebuilds both as "$\seg\seg\", and compares them ignoring case under the
        /// current culture. Example: "$\12_3\45_1" and "$\12_7\45_2" both become "$\12\45\" and
        /// match. Every segment, including an empty one after a trailing backslash, must contain an
        /// underscore, because Substring with index -1 throws.
        /// </summary>
        private bool IsSamePathIgnoreLocking(string p1, string p2)
        {
            var encodedstrings = p1.Replace("$\\", "").Split('\\');
            var idencodedstrings = p2.Replace("$\\", "").Split('\\');
            p1 = @"$\";
            encodedstrings.ForEach(s =>
            {
                var encodedstring = s.Substring(0, s.IndexOf("_"));
                p1 += (encodedstring + @"\");
            });
            p2 = @"$\";
            idencodedstrings.ForEach(s =>
            {
                var idencodedstring = s.Substring(0, s.IndexOf("_"));
                p2 += (idencodedstring + @"\");
            });
            return string.Compare(p1, p2, StringComparison.CurrentCultureIgnoreCase) == 0;
        }
    }
}
