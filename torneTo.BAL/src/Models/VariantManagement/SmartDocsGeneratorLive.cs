/*
 * Builds a flat, sorted collection of document sections from a version package's link graph,
 * working outward from seeded parent items in parallel. The caller fills NextSetOfGeneratorItems
 * before calling Execute. Execute moves those items into a queue and keeps up to 30
 * LoadChildNetwork tasks running. Each task turns one work item into a section and appends one
 * SmartDocsGeneratorItem per matching outgoing link to the shared next-set list, which the worker
 * drains back into the queue after every finished task. Once no work remains, each parent's
 * LastChildId is set to its highest-index child and the collection is sorted.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Utility;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Persistence;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace torneTo.BAL.Models.VariantManagement
{
    /// <summary>
    /// One pending unit of work: the child work item to turn into a section, plus the already built
    /// parent section, the parent's work item, the template node the child matched, its 1-based
    /// position among the parent's matched children and the link that reached it.
    /// </summary>
    public class SmartDocsGeneratorItem
    {
        public SmartDocsSection ParentSmartDocsSection
        {
            get; set;
        }

        public RevWorkItemInfo ParentRevWiInfo
        {
            get; set;
        }

        public RevWorkItemInfo CurrentRevWiInfo
        {
            get; set;
        }

        public SmartDocsTemplateItem CurrentSmartDocsTemplateItem
        {
            get; set;
        }

        public int Index
        {
            get; set;
        }

        public RevLink ParentRevLink
        {
            get; set;
        }

        /// <summary>
        /// Defaults to true. Items queued by LoadChildNetwork set it to the child work item's
        /// IsLive flag, because the array it is checked against there is empty.
        /// </summary>
        public bool RequireToRefresh
        {
            get; set;
        } = true;
    }
    internal class SmartDocsGeneratorLive
    {
        /// <summary>
        /// Heading class names for section depths 0 through 9; GetHeadingLevelClassName maps any
        /// deeper level, and -1, to the level-9 name.
        /// </summary>
        const string CONST_HEADING_LEVEL_CLASS_ZERO = "smd-grid-item-rootnode";
        const string CONST_HEADING_LEVEL_CLASS_ONE = "smd-grid-item-level1";
        const string CONST_HEADING_LEVEL_CLASS_TWO = "smd-grid-item-level2";
        const string CONST_HEADING_LEVEL_CLASS_THREE = "smd-grid-item-level3";
        const string CONST_HEADING_LEVEL_CLASS_FOUR = "smd-grid-item-level4";
        const string CONST_HEADING_LEVEL_CLASS_FIVE = "smd-grid-item-level5";
        const string CONST_HEADING_LEVEL_CLASS_SIX = "smd-grid-item-level6";
        const string CONST_HEADING_LEVEL_CLASS_SEVEN = "smd-grid-item-level7";
        const string CONST_HEADING_LEVEL_CLASS_EIGHT = "smd-grid-item-level8";
        const string CONST_HEADING_LEVEL_CLASS_NINE = "smd-grid-item-level9";

        /// <summary>
        /// Source of the link list that is walked; its Items list is also pruned by Execute when a
        /// finished task yields no section.
        /// </summary>
        private RevVersionPackage mVersionPackage;

        private SmartDocsSection mPackageRootSection;

        /// <summary>
        /// Ids of links already expanded into queued children; recreated at the start of every
        /// Execute, so it only prevents repeats within one run.
        /// </summary>
        private BlockingCollection<string> mTraversedLinks;

        private SmartDocsSectionCollection mSmartDocsSectionCollection;

        /// <summary>
        /// Pairs of (parent section UniqueId, child section UniqueId), one per section produced,
        /// used after the walk to pick each parent's last child.
        /// </summary>
        private List<Tuple<string, string>> mLastChildIdList;

        /// <summary>
        /// Items waiting for a free task slot; only the worker task inside Execute dequeues from
        /// it.
        /// </summary>
        private ConcurrentQueue<SmartDocsGeneratorItem> mProcessingQueue = new ConcurrentQueue<SmartDocsGeneratorItem>();

        public List<SmartDocsGeneratorItem> NextSetOfGeneratorItems
        {
            get
            {
                return mNextSetOfGeneratorItems;
            }
        }

        /// <summary>
        /// Children discovered by running tasks; every access locks the list itself, because
        /// several LoadChildNetwork tasks add to it while the worker drains it.
        /// </summary>
        private List<SmartDocsGeneratorItem> mNextSetOfGeneratorItems = new List<SmartDocsGeneratorItem>();

        /// <summary>
        /// Work item ids of live items whose children have already been expanded; a caller that
        /// passes the same instance to several generators shares this dedup state across them.
        /// </summary>
        private BlockingCollection<int> mTravesedItems;

        /// <summary>
        /// Fallback numbering for display properties whose template node specifies Numbering.None.
        /// </summary>
        private Numbering mRootDisplayPropsNumbering;

        private float mTimeZoneOffset;

        private string mDateTimeFormat;

        private bool mIsTimeStampShow = true;

        /// <summary>
        /// Either smartDocsSectionCollection or packageRootSection must be given. Null list and
        /// traversal arguments are replaced with empty ones, so the public getters never return
        /// null.
        /// </summary>
        public SmartDocsGeneratorLive(RevVersionPackage versionPackage, Numbering rootDisplayPropsNumbering, SmartDocsSectionCollection smartDocsSectionCollection = null, SmartDocsSection packageRootSection = null, List<Tuple<string, string>> lastChildIdList = null, BlockingCollection<int> traversedItems = null, float tzOffset = 0, string dateTimeFormat = null, bool isTimeStampShow = true)
        {
            mVersionPackage = versionPackage;
            mPackageRootSection = packageRootSection;
            mSmartDocsSectionCollection = smartDocsSectionCollection;
            mLastChildIdList = lastChildIdList;
            mTravesedItems = traversedItems;
            mRootDisplayPropsNumbering = rootDisplayPropsNumbering;
            mTimeZoneOffset = tzOffset;
            mDateTimeFormat = dateTimeFormat;
            mIsTimeStampShow = isTimeStampShow;
            // With no collection supplied, a new one is seeded with the root section alone; with
            // neither supplied, construction fails with ArgumentException.
            if (mSmartDocsSectionCollection == null)
            {
                if (mPackageRootSection == null)
                    throw new ArgumentException("Package root section cannot be null");

                mSmartDocsSectionCollection = new SmartDocsSectionCollection { mPackageRootSection };
            }

            if (mLastChildIdList == null)
            {
                mLastChildIdList = new List<Tuple<string, string>>();
            }

            if (mTravesedItems == null)
            {
                mTravesedItems = new BlockingCollection<int>();
            }
        }
        public SmartDocsSectionCollection SectionCollection
        {
            get
            {
                return mSmartDocsSectionCollection;
            }
        }

        public List<Tuple<string, string>> LastChildIdList
        {
            get
            {
                return mLastChildIdList;
            }
        }

        public BlockingCollection<int> TraversedItems
        {
            get
            {
                return mTravesedItems;
            }
        }

        /// <summary>
        /// Runs one breadth-style walk over the package and returns the same collection instance
        /// held by this generator, now including every new section. If NextSetOfGeneratorItems is
        /// empty on entry, no section is added, but the last-child pass and sort still run.
        /// </summary>
        public SmartDocsSectionCollection Execute()
        {
            mTraversedLinks = new BlockingCollection<string>();

            List<Tuple<SmartDocsGeneratorItem, Task>> itemsUnderProcess = new List<Tuple<SmartDocsGeneratorItem, Task>>();
            List<Task<Tuple<SmartDocsSection, string, string>>> tasks = new List<Task<Tuple<SmartDocsSection, string, string>>>();
            // Upper bound on tasks created but not yet observed as finished.
            var parallelism = 30;

            // Seeds the queue from the caller-filled list and empties it, so the same items are
            // not queued twice on the first drain inside the loop.
            lock (mNextSetOfGeneratorItems)
            {
                mNextSetOfGeneratorItems.ForEach(item => mProcessingQueue.Enqueue(item));
                mNextSetOfGeneratorItems.Clear();
            }

            Task workerTask = new Task(() =>
            {
                // Keeps going while anything is queued or still running. A finished task's
                // children are already in mNextSetOfGeneratorItems before the task completes, so
                // they reach the queue before this check runs again.
                while (mProcessingQueue.Count != 0 || tasks.Count != 0)
                {
                    // Dequeues items into unstarted tasks until 30 are pending or the queue is
                    // empty. Example: 45 queued items and no tasks give 30 tasks, leaving 15
                    // queued for later passes.
                    do
                    {
                        SmartDocsGeneratorItem item;
                        if (!mProcessingQueue.TryDequeue(out item))
                            break;

                        // The item is passed as task state. The result tuple also carries the
                        // parent section's UniqueId and the parent link id, which the worker needs
                        // after completion.
                        Task<Tuple<SmartDocsSection, string, string>> task = new Task<Tuple<SmartDocsSection, string, string>>(state =>
                        {
                            SmartDocsGeneratorItem localItem = (SmartDocsGeneratorItem)state;

                            return new Tuple<SmartDocsSection, string, string>(LoadChildNetwork(localItem.ParentSmartDocsSection,
                                localItem.ParentRevWiInfo, localItem.CurrentRevWiInfo,
                                localItem.CurrentSmartDocsTemplateItem, localItem.Index,
                                localItem.ParentRevLink, localItem.RequireToRefresh), localItem.ParentSmartDocsSection.UniqueId,
                                localItem.ParentRevLink?.Id);
                        }, item);
                        tasks.Add(task);
                        itemsUnderProcess.Add(new Tuple<SmartDocsGeneratorItem, Task>(item, task));

                    } while (tasks.Count < parallelism);

                    // Only newly created tasks are started; tasks from earlier passes are already
                    // running.
                    tasks.ForEach(task =>
                    {
                        if (task.Status == TaskStatus.Created)
                            task.Start();
                    });

                    // Blocks the worker until any task finishes. If that task threw, Result raises
                    // an AggregateException, which ends the worker and surfaces from
                    // workerTask.Wait.
                    Task<Tuple<SmartDocsSection, string, string>> completedTask = Task.WhenAny(tasks).Result;
                    tasks.Remove(completedTask);
                    itemsUnderProcess.Remove(itemsUnderProcess.Find(tuple => tuple.Item2 == completedTask));

                    SmartDocsSection section = completedTask.Result.Item1;
                    string parentSmartDocsSectionId = completedTask.Result.Item2;
                    string parentRevLinkId = completedTask.Result.Item3;

                    // When a task yields no section, every link that
                    // VariantManagementUtility.CollectLinksToRemove gathers from the parent link
                    // is removed from the package.
                    if (section == null)
                    {
                        RevLink parentLink = mVersionPackage.Items.Find(link => link.Id == parentRevLinkId);
                        if (parentLink != null)
                        {
                            string[] linkIds = VariantManagementUtility.CollectLinksToRemove(mVersionPackage, parentLink, null);

                            mVersionPackage.Items.RemoveAll(link => linkIds.Contains(link.Id));
                        }
                    }
                    else
                    {
                        // Records the parent–child pair for the last-child pass below and adds the
                        // section to the output collection.
                        mLastChildIdList.Add(new Tuple<string, string>(completedTask.Result.Item2, section.UniqueId));
                        mSmartDocsSectionCollection.Add(section);
                    }

                    // Hands any children found by the finished task to the queue so the next fill
                    // can start them.
                    lock (mNextSetOfGeneratorItems)
                    {
                        mNextSetOfGeneratorItems.ForEach(item => mProcessingQueue.Enqueue(item));
                        mNextSetOfGeneratorItems.Clear();
                    }
                }
            });

            // Starting and waiting on the worker makes Execute synchronous for its caller.
            workerTask.Start();
            workerTask.Wait();

            // Sets each parent's LastChildId to the recorded child with the highest Index.
            // Example: children with Index 1, 3, 2 recorded in that order set LastChildId to the
            // first child, then to the Index-3 child, which it keeps. Pairs whose parent or
            // children are not in the collection are skipped.
            mLastChildIdList.ForEach(tuple =>
            {
                SmartDocsSection parentSmartDocsSection = mSmartDocsSectionCollection.Find(section => section.UniqueId == tuple.Item1);
                if (parentSmartDocsSection != null)
                {
                    if (string.IsNullOrEmpty(parentSmartDocsSection.LastChildId))
                    {
                        parentSmartDocsSection.LastChildId = tuple.Item2;
                    }
                    else
                    {
                        SmartDocsSection existedLast = mSmartDocsSectionCollection.Find(section => section.UniqueId == parentSmartDocsSection.LastChildId);
                        SmartDocsSection currentLast = mSmartDocsSectionCollection.Find(section => section.UniqueId == tuple.Item2);
                        if (existedLast != null && currentLast != null)
                        {
                            if (existedLast.Index < currentLast.Index)
                            {
                                parentSmartDocsSection.LastChildId = currentLast.UniqueId;
                            }
                        }
                    }
                }

            });

            mSmartDocsSectionCollection.SortEx();
            return mSmartDocsSectionCollection;
        }
        /// <summary>
        /// Builds the section for one work item and queues a generator item for each outgoing link
        /// whose target type matches the template. It returns the section without queuing children
        /// if the item is live and was already expanded. Exceptions are logged and rethrown to the
        /// task.
        /// </summary>
        private SmartDocsSection LoadChildNetwork(SmartDocsSection parentSmartDocsSection, RevWorkItemInfo parentRevWiInfo, RevWorkItemInfo currentRevWiInfo, SmartDocsTemplateItem currentSmartDocsTemplateItem, int index, RevLink parentRevLink = null, bool requireToRefresh = true)
        {
            SmartDocsSection newSmartDocsSection = null;

            DebugLogger.LogEnd("VariantManagementRepository", "LoadChildNetwork");

            try
            {
                // SmartDocsIndex -1 means the item has no stored position, so the caller-supplied
                // index is used and written back afterwards.
                bool isBuildFromSource = currentRevWiInfo.SmartDocsIndex == -1;

                string indentString = string.Empty;
                if (isBuildFromSource)
                {
                    // Example: a parent IndentString of "2.1" with index 3 gives "2.1.3"; a parent
                    // with a null IndentString gives just "3".
                    indentString = parentSmartDocsSection.IndentString == null ? index.ToString() : string.Format("{0}.{1}", parentSmartDocsSection.IndentString, index);
                }
                else
                {
                    indentString = parentSmartDocsSection.IndentString == null ? currentRevWiInfo.SmartDocsIndex.ToString() : string.Format("{0}.{1}", parentSmartDocsSection.IndentString, currentRevWiInfo.SmartDocsIndex);
                }

                SmartDocsSection newNetworkSmartDocsSection = null;

                // A work item whose type is in the template gets a full section with its title,
                // description and selected properties. Otherwise a read-only placeholder is built.
                if (currentRevWiInfo.WorkItemTypeExistInTemplate)
                {
                    // ParentPath and ParentTypePath append the parent's Id and Type to the
                    // parent's own path. Example: a parent with ParentPath "" and Id 5 gives "/5".
                    // Level is 1 under a parent whose Index is 0, otherwise the count of
                    // dot-separated parts of indentString.
                    newNetworkSmartDocsSection = new SmartDocsSection()
                    {
                        Id = currentRevWiInfo.WorkItemId,
                        ParentId = parentSmartDocsSection.Id,
                        ParentPath = parentSmartDocsSection.ParentPath == string.Empty ? string.Format("/{0}", parentSmartDocsSection.Id) : string.Format("{0}/{1}", parentSmartDocsSection.ParentPath, parentSmartDocsSection.Id),
                        UniqueId = Guid.NewGuid().ToString(),
                        ParentTypePath = parentSmartDocsSection.ParentTypePath == "/" ? "/" + parentSmartDocsSection.Type : parentSmartDocsSection.ParentTypePath + "/" + parentSmartDocsSection.Type,
                        Type = currentRevWiInfo.Type,
                        Index = currentRevWiInfo.SmartDocsIndex == -1 ? index : currentRevWiInfo.SmartDocsIndex,
                        ParentIndex = parentSmartDocsSection.Index,
                        Level = parentSmartDocsSection.Index == 0 ? 1 : GetLevelFromIndentString(indentString),
                        TypeGuid = currentSmartDocsTemplateItem.wiTypeGuid,
                        RevisionId = currentRevWiInfo.WorkItemRev,
                        UpdateId = currentRevWiInfo.WorkItemUpdateId,
                        Properties = GetWorkItemPropertiesCollection(currentRevWiInfo, currentSmartDocsTemplateItem.displayProps, currentSmartDocsTemplateItem.displayPropsNumbering),
                        IndentString = indentString,
                        LinkType = parentRevLink?.LinkType,
                        Title = currentRevWiInfo.FieldValues.GetFieldValue("Title") ?? string.Empty,
                        Description = currentRevWiInfo.FieldValues.GetFieldValue("Description") ?? string.Empty,
                        HeadingLevelClass = GetHeadingLevelClassName(parentSmartDocsSection.Level + 1),
                        IsWiTypeChange = currentRevWiInfo.IsWiTypeChange,
                        IsWiTypeChangeExistInTemplate = currentRevWiInfo.WorkItemTypeExistInTemplate,
                        TagSection = new RevSmartSectionTag()
                        {
                            WorkItemInfo = currentRevWiInfo,
                            IsRoot = mVersionPackage.PackageRoot.Equals(parentRevWiInfo),
                            RevLinkId = parentRevLink?.Id,
                            PackageId = mVersionPackage.Id,
                            IsLockedPackage = mVersionPackage.Locked
                        },
                        SectionHierarchy = currentSmartDocsTemplateItem
                    };
                }
                else
                {
                    // Placeholder for a work item whose changed type has no template node: no
                    // properties, empty TypeGuid and description, a fixed title, IsReadOnly set
                    // and no SectionHierarchy.
                    newNetworkSmartDocsSection = new SmartDocsSection()
                    {
                        Id = currentRevWiInfo.WorkItemId,
                        ParentId = parentSmartDocsSection.Id,
                        ParentPath = parentSmartDocsSection.ParentPath == string.Empty ? string.Format("/{0}", parentSmartDocsSection.Id) : string.Format("{0}/{1}", parentSmartDocsSection.ParentPath, parentSmartDocsSection.Id),
                        UniqueId = Guid.NewGuid().ToString(),
                        ParentTypePath = parentSmartDocsSection.ParentTypePath == "/" ? "/" + parentSmartDocsSection.Type : parentSmartDocsSection.ParentTypePath + "/" + parentSmartDocsSection.Type,
                        Type = currentRevWiInfo.Type,
                        Index = currentRevWiInfo.SmartDocsIndex == -1 ? index : currentRevWiInfo.SmartDocsIndex,
                        ParentIndex = parentSmartDocsSection.Index,
                        Level = parentSmartDocsSection.Index == 0 ? 1 : GetLevelFromIndentString(indentString),
                        TypeGuid = string.Empty,
                        RevisionId = currentRevWiInfo.WorkItemRev,
                        UpdateId = currentRevWiInfo.WorkItemUpdateId,
                        Properties = new WorkItemPropertiesCollection(),
                        IndentString = indentString,
                        LinkType = parentRevLink?.LinkType,
                        Title = "This work item has been removed from the version package as changed type is not supported in the package template.",
                        Description = string.Empty,
                        HeadingLevelClass = GetHeadingLevelClassName(parentSmartDocsSection.Level + 1),
                        IsWiTypeChange = currentRevWiInfo.IsWiTypeChange,
                        IsWiTypeChangeExistInTemplate = currentRevWiInfo.WorkItemTypeExistInTemplate,
                        IsReadOnly = true,
                        TagSection = new RevSmartSectionTag()
                        {
                            WorkItemInfo = currentRevWiInfo,
                            IsRoot = mVersionPackage.PackageRoot.Equals(parentRevWiInfo),
                            RevLinkId = parentRevLink?.Id,
                            PackageId = mVersionPackage.Id,
                            IsLockedPackage = mVersionPackage.Locked
                        },
                        SectionHierarchy = null
                    };
                }

                // Storing the position makes the next build use the else branch above, giving the
                // same indent string.
                if (isBuildFromSource)
                {
                    currentRevWiInfo.SmartDocsIndex = index;
                }

                // A live work item reached a second time still gets its own section, but its
                // children are not expanded again; the lock keeps the check and the add atomic
                // across tasks.
                if (currentRevWiInfo.IsLive)
                {
                    lock (mTravesedItems)
                    {
                        if (mTravesedItems.Contains(currentRevWiInfo.WorkItemId))
                        {
                            return newNetworkSmartDocsSection;
                        }

                        mTravesedItems.Add(currentRevWiInfo.WorkItemId);
                    }
                }

                // Next 1-based position among matched children; after the loop, i - 1 equals the
                // number of children queued.
                int i = 1;
                string lastChildId = string.Empty;

                //Search for child section
                RevLink[] parentOCCLinks = new RevLink[] { };

                // Iterates a copy of the link list, so the worker removing links from Items does
                // not change the sequence being enumerated here.
                foreach (RevLink link in mVersionPackage.Items.ToList())
                {

                    if (!mTraversedLinks.Contains(link.Id) && link.FromWorkItem.Equals(currentRevWiInfo))
                    {
                        SmartDocsTemplateItem childSmartDocsTemplateItem = null;

                        // A recursive template node accepts children of its own type and reuses
                        // itself. Otherwise the child must match one of the node's links by work
                        // item type; with no match, the link is ignored.
                        if (currentSmartDocsTemplateItem.isRecursive && link.ToWorkItem.Type == currentSmartDocsTemplateItem.wiType)
                        {
                            childSmartDocsTemplateItem = currentSmartDocsTemplateItem;
                        }
                        else if (currentSmartDocsTemplateItem.links != null)
                        {
                            childSmartDocsTemplateItem = currentSmartDocsTemplateItem.links.Find(item => item.wiType == link.ToWorkItem.Type);
                        }

                        if (childSmartDocsTemplateItem != null)
                        {
                            // Checked again under the lock, because the Contains test above runs
                            // unlocked and another task may have claimed the link since then.
                            lock (mTraversedLinks)
                            {
                                if (mTraversedLinks.Contains(link.Id))
                                    continue;

                                mTraversedLinks.Add(link.Id);
                            }

                            // When the parent is being numbered from source, its children are
                            // reset to -1 so they are also numbered by position.
                            if (isBuildFromSource)
                            {
                                link.ToWorkItem.SmartDocsIndex = -1;
                            }

                            lock (mNextSetOfGeneratorItems)
                            {
                                mNextSetOfGeneratorItems.Add(new SmartDocsGeneratorItem()
                                {
                                    ParentSmartDocsSection = newNetworkSmartDocsSection,
                                    ParentRevWiInfo = currentRevWiInfo,
                                    CurrentRevWiInfo = link.ToWorkItem,
                                    CurrentSmartDocsTemplateItem = childSmartDocsTemplateItem,
                                    Index = i++,
                                    ParentRevLink = link,
                                    RequireToRefresh = link.ToWorkItem.IsLive && Array.Find(parentOCCLinks, revLink => revLink.Id == link.Id) == null
                                });
                            }
                        }
                    }
                }

                // ChildCount counts only links that matched the template, not every outgoing link.
                newNetworkSmartDocsSection.TagSection.ChildCount = i - 1;

                if (!string.IsNullOrEmpty(lastChildId))
                {
                    newNetworkSmartDocsSection.LastChildId = lastChildId;
                }

                newSmartDocsSection = newNetworkSmartDocsSection;
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);

                DebugLogger.LogEnd("VariantManagementRepository", "LoadChildNetwork");
                throw;
            }

            DebugLogger.LogEnd("VariantManagementRepository", "LoadChildNetwork");

            return newSmartDocsSection;
        }

        /// <summary>
        /// Counts the dot-separated parts. Example: "2.1.3" gives 3 and "4" gives 1; null gives -1.
        /// </summary>
        private int GetLevelFromIndentString(string indentString)
        {
            int resultLevel = -1;
            if(indentString != null)
            { 
                char indentCharacter = '.';
                string[] splittedIndentSetions = indentString.Split(indentCharacter);
                if(splittedIndentSetions.Length > 0)
                {
                    resultLevel = splittedIndentSetions.Length;
                }
            }
            return resultLevel;
        }

        /// <summary>
        /// Levels 0 to 9 map to their own class. Any level above 9 and -1 share the level-9 class.
        /// Any other negative value yields an empty string.
        /// </summary>
        private string GetHeadingLevelClassName(int level)
        {
            string className = string.Empty;
            if( level == 0 )
            {
                className = CONST_HEADING_LEVEL_CLASS_ZERO;
            }
            else if( level == 1 )
            {
                className = CONST_HEADING_LEVEL_CLASS_ONE;
            }
            else if( level == 2 )
            {
                className = CONST_HEADING_LEVEL_CLASS_TWO;
            }
            else if( level == 3 )
            {
                className = CONST_HEADING_LEVEL_CLASS_THREE;
            }
            else if( level == 4 )
            {
                className = CONST_HEADING_LEVEL_CLASS_FOUR;
            }
            else if( level == 5 )
            {
                className = CONST_HEADING_LEVEL_CLASS_FIVE;
            }
            else if( level == 6 )
            {
                className = CONST_HEADING_LEVEL_CLASS_SIX;
            }
            else if( level == 7 )
            {
                className = CONST_HEADING_LEVEL_CLASS_SEVEN;
            }
            else if( level == 8 )
            {
                className = CONST_HEADING_LEVEL_CLASS_EIGHT;
            }
            else if( level == 9 )
            {
                className = CONST_HEADING_LEVEL_CLASS_NINE;
            }
            else if( level > 9 || level == -1 )
            {
                className = CONST_HEADING_LEVEL_CLASS_NINE;
            }

            return className;
        }

        /// <summary>
        /// Copies each field of the work item that is named in displayProps into a new property
        /// entry. Title is excluded because it is already held in the section's Title. A null
        /// displayProps yields an empty collection.
        /// </summary>
        private WorkItemPropertiesCollection GetWorkItemPropertiesCollection( RevWorkItemInfo workItemInfo, SmartDocDisplayPropsCollection displayProps, Numbering displayPropsNumbering )
        {
            WorkItemPropertiesCollection revItemPropertiesCollection = new WorkItemPropertiesCollection();

            workItemInfo.FieldValues.Fields.ForEach(
                prop =>
                {
                    if (displayProps != null && displayProps.Find(props => props.Name == prop.Name) != null && prop.Name != "Title")
                    {
                        // A template node with Numbering.None inherits the numbering given to the
                        // constructor.
                        WorkItemProperties properties = new WorkItemProperties()
                        {
                            ReferenceName = prop.ReferenceName,
                            DataType = prop.Type,
                            PropertyName = prop.Name,
                            PropertyValue = prop.Value,
                            Numbering = displayPropsNumbering == Numbering.None ? mRootDisplayPropsNumbering : displayPropsNumbering
                        };
                        // Date-time values are reformatted using the generator's format,
                        // time-stamp flag and time-zone offset before being stored.
                        VariantManagementUtility.UpdateDateTimePropValueToFormattedValue(properties, mDateTimeFormat, mIsTimeStampShow, mTimeZoneOffset);
                        revItemPropertiesCollection.Add(properties);
                    }
                }
                );

            return revItemPropertiesCollection;
        }
    }

    /// <summary>
    /// Holds a server element together with its template node, update id, parent path and live
    /// flag; UpdateId is -1 until it is set.
    /// </summary>
    internal class NetworkBuildItem
    {
        public IServerElement ServerElement { get; set; }
        public SmartDocsTemplateItem TemplateItem { get; set; }
        public int UpdateId { get; set; } = -1;
        public string ParentPath { get; set; }
        public bool IsLive { get; set; }
    }
}
