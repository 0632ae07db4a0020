/*
 * Builds a flat, sorted list of document sections from a cached version package and a document
 * template. Generate first removes items and links flagged ToBeDeleted, closing the numbering gaps
 * among their siblings. It then creates a level-0 section for the package root and starts one task
 * per root item whose type has a template mapping. Each task walks that item's link network
 * depth-first through LoadChildNetwork and adds one section for each work item the template
 * accepts. The tasks share mTraversedLiveIds and mVersionPackage.Items, and both are locked while
 * written. They also write SmartDocsIndex on the package's work items, and the final collection is
 * merged in RootItems order and then sorted.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Utility;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Persistence;
using Integration.Mongo;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace torneTo.BAL.Models.VariantManagement
{
    /// <summary>
    /// <see cref="FullSmartDocsGeneratorOffline"/> class responsible to generate full variant smartDocs complete info from complete cache
    /// </summary>
    internal class FullSmartDocsGeneratorOffline
    {
        #region const

        /// <summary>
        /// The CSS class for a section heading is picked by the section's level. Levels 0 to 9 each
        /// get their own class, and a level above 9 or a level of -1 reuses the level-9 class.
        /// </summary>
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
        private const string CONST_DELETE_LEVEL_CSS_CLASS = "smd-grid-row-data-delete";
        private const string CONST_ADD_LEVEL_CSS_CLASS = "smd-grid-row-data-add";
        /// <summary>
        /// Used as TemplateType when the template has no WIMappings and the hierarchy is built from
        /// the plain list of work item types.
        /// </summary>
        private const string CONST_TEMPLATE_BASIC_TYPE = "Basic";
        /// <summary>
        /// Key in a colorCodes dictionary used as the fallback colour. When a dictionary is passed
        /// and lacks a type's own entry, it must contain this key, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        private const string CONST_SMART_DOC_WI_DEFAULT_COLOR = "Default Color";
        /// <summary>
        /// Used as TemplateType for every data item built from the template's WIMappings.
        /// </summary>
        private const string CONST_TEMPLATE_CUSTOM_TYPE = "Custom";
        /// <summary>
        /// A template item whose refName equals this value gets CONST_MR_DIAGRAM_IMG_PATH as its
        /// icon; all other items get an empty icon.
        /// </summary>
        private const string CONST_MR_DIAGRAM_REF = "MR.Diagram";
        private const string CONST_MR_MODULE_DIAGRAM = "[Model]Diagram";
        private const string CONST_MR_DIAGRAM_IMG_PATH = "../Content/Icons/scenario.ico";

        /// <summary>
        /// <see cref="CONST_VERSION_CREATION_FAILED" /> constant to hold the event message when variant creation fails.
        /// </summary>
        private const string CONST_VERSION_CREATION_FAILED = "Version creation failed.";

        /// <summary>
        /// <see cref="CONST_VERSION_DELETION_FAILED" /> constant to hold the event message when variant deletion fails.
        /// </summary>
        private const string CONST_VERSION_DELETION_FAILED = "Version creation failed.";

        /// <summary>
        /// <see cref="CONST_VERSION_COMPARE_FAILED" /> constant to hold the event message when variant compare fails.
        /// </summary>
        private const string CONST_VERSION_COMPARE_FAILED = "Version compare failed.";

        /// <summary>
        /// <see cref="CONST_VERSION_OPENING_FAILED" /> constant to hold the event message when variant opening fails.
        /// </summary>
        private const string CONST_VERSION_OPENING_FAILED = "Version opening failed.";

        /// <summary>
        /// <see cref="CONST_VERSIONS_FETCH_FAILED" /> constant to hold the event message when fetching all variant fails.
        /// </summary>
        private const string CONST_VERSIONS_FETCH_FAILED = "Versions fetching failed.";

        /// <summary>
        /// <see cref="CONST_VERSION_NOT_FOUND_OR_DELETED" /> constant to hold the event message when variant is not found or has been deleted by someone else already.
        /// </summary>
        private const string CONST_VERSION_NOT_FOUND_OR_DELETED = "Version doesn't exist or deleted.";

        /// <summary>
        /// <see cref="CONST_VERSION_UPDATED_OR_DELETED" /> constant to hold the event message when multiple variants get deleted by someone else already.
        /// </summary>
        private const string CONST_VERSION_UPDATED_OR_DELETED = "Versions updated or deleted by someone else. ";

        /// <summary>
        /// <see cref="CONST_VERSION_MANAGEMENT_SUBFOLDER_NAME" /> constant to hold the variant subfolder name for versions.
        /// </summary>
        private const string CONST_VERSION_MANAGEMENT_SUBFOLDER_NAME = "PackageManagement";

        /// <summary>
        /// <see cref="CONST_VERSION_ID" /> constant to hold the version id.
        /// </summary>
        private const string CONST_VERSION_ID = "versionId";

        /// <summary>
        /// <see cref="CONST_CREATED_DATE" /> constant to hold the variant created date.
        /// </summary>
        private const string CONST_CREATED_DATE = "createdDate"; 

        #endregion const

        #region Private Fields

        /// <summary>
        /// <see cref="mVersionPackage"/> property responsible to hold the complete variant information
        /// </summary>
        private Web.Common.Entities.RevisionLink.RevVersionPackage mVersionPackage;

        /// <summary>
        /// <see cref="mSmartDocsTemplate"/> property responsible to hold the smartdoc template info.
        /// </summary>
        private SmartDocsTemplate mSmartDocsTemplate;

        /// <summary>
        /// <see cref="mRevWiFieldsDetailMode"/> property RevWIFieldsDetailMode, which will be used to consider which fields have to be loaded during workitem deserialization 
        /// </summary>
        private Web.Common.Entities.RevisionLink.RevWIFieldsDetailMode mRevWiFieldsDetailMode;

        /// <summary>
        /// <see cref="mPersistenceServer"/> property responsible to hold the persistence server reference.
        /// </summary>
        private IPersistenceServer mPersistenceServer;

        /// <summary>
        /// <see cref="mTraversedLiveIds"/> responsible to hold visited Live WI list
        /// </summary>
        private List<string> mTraversedLiveIds;

        /// <summary>
        /// Comma-separated AlternateLinkType entries from the template, not trimmed, so "a, b"
        /// yields "a" and " b". A link whose type is in this array is accepted even when the
        /// matching template item's linkTypes does not list it.
        /// </summary>
        private string[] mAlternateLinkTypes;
        /// <summary>
        /// Passed unchanged, with the format and timestamp flag, to VariantManagementUtility when
        /// each displayed property value is formatted.
        /// </summary>
        private float mTimeZoneOffset;
        /// <summary>
        /// Null unless the caller supplies a format; it is handed as is to the date-time formatting
        /// call.
        /// </summary>
        private string mDateTimeFormat;
        /// <summary>
        /// Defaults to true, both here and through the constructor's optional parameter.
        /// </summary>
        private bool mIsTimeStampShow = true;


        #endregion Private Fields

        #region Constructor

        /// <summary>
        /// Constructor to initialize this class with all necessary complete information to be processed.
        /// </summary>
        /// <param name="versionPackage"></param>
        /// <param name="smartDocsTemplate"></param>
        /// <param name="revWiFieldsDetailMode"></param>
        /// <param name="persistenceServer"></param>
        public FullSmartDocsGeneratorOffline(RevVersionPackage versionPackage, SmartDocsTemplate smartDocsTemplate, Web.Common.Entities.RevisionLink.RevWIFieldsDetailMode revWiFieldsDetailMode, IPersistenceServer persistenceServer,float timeZoneOffset=0, string dateTimeFormat=null, bool isTimeStampShow=true)
        {
            // The package is kept by reference, and building mutates it: flagged items are
            // removed, rejected links are dropped, and SmartDocsIndex values are rewritten.
            mVersionPackage = versionPackage;
            mSmartDocsTemplate = smartDocsTemplate;
            mRevWiFieldsDetailMode = revWiFieldsDetailMode;
            mPersistenceServer = persistenceServer;
            // Starts empty and is cleared again at the start of every build, so it only reflects
            // the most recent Generate call.
            mTraversedLiveIds = new List<string>();
            // smartDocsTemplate.AlternateLinkType must not be null, otherwise Split throws a
            // NullReferenceException during construction.
            mAlternateLinkTypes = smartDocsTemplate.AlternateLinkType.Split(',');
            mTimeZoneOffset = timeZoneOffset;
            mDateTimeFormat = dateTimeFormat;
            mIsTimeStampShow = isTimeStampShow;

        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// A read-only view over the live list, filled during Generate. Live items appear as their
        /// work item id, for example "42", and other items as id and revision, for example "42_3".
        /// </summary>
        public IReadOnlyList<string> TraversedLiveIds => mTraversedLiveIds.AsReadOnly();

        #endregion Public Properties

        #region Helpers

        /// <summary>
        /// <see cref="Generate"/> method responsible to generate the Variant smartdoc 
        /// </summary>
        /// <returns></returns>
        public SmartDocsSectionCollection Generate()
        {
            // Removal must come first, because it decrements the SmartDocsIndex of the remaining
            // siblings. The build then uses those indices for Index and IndentString, so skipping
            // it would leave gaps such as 1, 3.
            RemoveAllToBeDeletedItems();
            return GetSmartDocsSectionCollection();
        }

        /// <summary>
        /// <see cref="GetSmartDocsSectionCollection"/> method responsible to generate the Variant smartdoc 
        /// </summary>
        /// <returns></returns>
        private SmartDocsSectionCollection GetSmartDocsSectionCollection()
        {
            var smartDocsSectionCollection = new SmartDocsSectionCollection();

            // Start and end are logged on both the success and the failure paths, so every
            // LogStart has a matching LogEnd.
            DebugLogger.LogStart("VariantManagementRepository", "GetSmartDocsMetaInfo");
            try
            {
                // Cleared here so that calling Generate again on the same instance does not keep
                // ids from an earlier run.
                mTraversedLiveIds.Clear();

                // The root section has Index 0, Level 0 and a null IndentString, so its children's
                // indent strings begin with their own index ("3" rather than ".3"). Its
                // ParentTypePath of "/" makes their ParentTypePath "/<root type>". Its
                // SectionHierarchy is built for "/" without colour codes, so every ColorCode stays
                // empty.
                var pkgSmartDocsSection = new SmartDocsSection
                {
                    Id = mVersionPackage.PackageRoot.WorkItemId,
                    UniqueId = Guid.NewGuid().ToString(),
                    ParentTypePath = "/",
                    Type = mVersionPackage.PackageRoot.Type,
                    RevisionId = mVersionPackage.PackageRoot.WorkItemRev,
                    UpdateId = mVersionPackage.PackageRoot.WorkItemUpdateId,
                    Index = 0,
                    ParentIndex = 0,
                    Level = 0,
                    Title = mVersionPackage.PackageRoot.FieldValues.GetFieldValue("Title"),
                    Properties = GetWorkItemPropertiesCollection(mVersionPackage.PackageRoot, mSmartDocsTemplate.displayProps, mSmartDocsTemplate.displayPropsNumbering),
                    Description = mVersionPackage.PackageRoot.FieldValues.GetFieldValue("Description") ?? string.Empty,
                    HeadingLevelClass = GetHeadingLevelClassName(0),
                    ParentId = 0,
                    TagSection = new RevSmartSectionTag { IsPackageRoot = true,WorkItemInfo = mVersionPackage.PackageRoot, PackageId = mVersionPackage.Id, IsLockedPackage = mVersionPackage.Locked },
                    IndentString = null,
                    SectionHierarchy = GetChildrenHierarchy("/", mSmartDocsTemplate, null, string.Empty, mPersistenceServer.GetWorkitemTypes(null)),
                    IsWiTypeChangeExistInTemplate = true,
                };

                // The package root is always numbered 0. Children of an Index-0 parent are
                // therefore given Level 1 in LoadChildNetwork.
                mVersionPackage.PackageRoot.SmartDocsIndex = 0;
                smartDocsSectionCollection.Add(pkgSmartDocsSection);

                // Each root-item task overwrites this with the id LoadChildNetwork returns, so it
                // holds whichever task wrote last. It is only used as a fallback for the root's
                // LastChildId.
                var lastChildId = string.Empty;
                // Counts only root items that have a template mapping, starting at 1. After the
                // loop, index - 1 is the number of tasks created.
                int index = 1;
                mSmartDocsTemplate.AlternateLinkType.Split(',');
                
                Dictionary<string, Task<SmartDocsSectionCollection>> tasksWithWid = new Dictionary<string, Task<SmartDocsSectionCollection>>();
                              

                // ToList iterates over a snapshot of RootItems; the loop adds nothing to that
                // list.
                mVersionPackage.RootItems.ToList().ForEach(rootRevWiInfo =>
                {
                    // A root item whose type has no WIMapping gets no task and no section, and it
                    // does not consume an index.
                    var rootSmartDocsTemplateItem = mSmartDocsTemplate.WIMappings.Find(item => item.wiType == rootRevWiInfo.Type);
                    if (rootSmartDocsTemplateItem != null)
                    {
                        // Only an unnumbered item (-1) takes the running counter; an existing
                        // index is kept. Example: three mapped items with indices -1, -1 and 5
                        // become 1, 2 and 5, although the third task still receives 3 as its
                        // state.
                        if (rootRevWiInfo.SmartDocsIndex == -1)
                        {                            
                            rootRevWiInfo.SmartDocsIndex = index;
                        }

                        // Each root item gets its own list of expanded link ids. Within one root
                        // item's tree a link is expanded only once, which ends cycles, but a link
                        // reached from two root items is expanded under both.
                        List<string> traversedRevLinks = new List<string>();
                        // The index arrives as the task's state object and is parsed back into an
                        // int. It is fixed when the task is constructed, whereas the closure would
                        // see the later value of the shared index variable.
                        Func<dynamic, SmartDocsSectionCollection> action = (dynamic param) =>
                        {
                            int idx = int.Parse(param.ToString());
                            var smartDocsSectionCollectionLocal = new SmartDocsSectionCollection();
                            lastChildId = LoadChildNetwork(ref smartDocsSectionCollectionLocal, ref traversedRevLinks, mVersionPackage, pkgSmartDocsSection, mVersionPackage.PackageRoot, rootRevWiInfo, rootSmartDocsTemplateItem, idx);
                                                        
                            return smartDocsSectionCollectionLocal;
                        };

                        // new Task creates an unstarted task. The postfix increment passes the
                        // current counter value as state and then advances the counter for the
                        // next root item.
                        var task = new Task<SmartDocsSectionCollection>(action, index++);
                        // Keyed by Path, so two mapped root items with the same Path make Add
                        // throw ArgumentException. That exception is then logged and rethrown by
                        // the catch below.
                        tasksWithWid.Add(rootRevWiInfo.Path, task);
                    }
                });

                                
                if (tasksWithWid.Count > 0)
                {
                    // The root's ChildCount is the number of root items with a mapping, which is
                    // also the number of tasks.
                    pkgSmartDocsSection.TagSection.ChildCount = index - 1;

                    // The task array is handed to CommonUtility.RunTaskPool with 10 as its second
                    // argument. Wait blocks until the returned task finishes, so every Result read
                    // below is complete.
                    CommonUtility.RunTaskPool(tasksWithWid.Values.ToArray(), 10).Wait();

                    // Results are appended in RootItems order rather than in completion order.
                    // Root items without a task are skipped.
                    mVersionPackage.RootItems.ToList().ForEach(rt => {
                        if (tasksWithWid.ContainsKey(rt.Path))
                        {
                            // Result rethrows a task's failure wrapped in an AggregateException,
                            // and that exception is then logged and rethrown by the catch below.
                            SmartDocsSectionCollection hierarchyListLocal = tasksWithWid[rt.Path].Result;
                            if (hierarchyListLocal != null)
                            {
                                smartDocsSectionCollection.AddRange(hierarchyListLocal);
                            }
                        }
                    });

                    if (mVersionPackage.RootItems.Count > 0)
                    {
                        if (smartDocsSectionCollection.Count > 0)
                        {
                            // Direct children of the root are sections whose ParentId is the
                            // root's id and whose work item ParentPath is the root's Path. A
                            // sorted copy of them gives the last child in display order.
                            List<SmartDocsSection> pkgChilds = smartDocsSectionCollection.FindAll(x => x.ParentId == pkgSmartDocsSection.Id && x.TagSection.WorkItemInfo.ParentPath == pkgSmartDocsSection.TagSection.WorkItemInfo.Path);
                            if (pkgChilds != null && pkgChilds.Count > 0)
                            {
                                SmartDocsSectionCollection ssChildCollection = new SmartDocsSectionCollection();
                                ssChildCollection.AddRange(pkgChilds);
                                ssChildCollection.SortEx();
                                pkgSmartDocsSection.LastChildId = ssChildCollection.Last().UniqueId;
                            }
                            else
                            {
                                // When no section matches that filter, the id held in lastChildId
                                // is used instead.
                                pkgSmartDocsSection.LastChildId = lastChildId;
                            }
                        }
                    }
                    else
                    {
                        pkgSmartDocsSection.LastChildId = lastChildId;
                    }
                }
                
                // SortEx puts the whole flat list into display order; until here the list is in
                // RootItems order, with each tree depth-first.
                smartDocsSectionCollection.SortEx();
            }
            catch (Exception ex)
            {
                // The error and the method end are both logged before throw rethrows the original
                // exception with its stack trace intact.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "GetSmartDocsMetaInfo");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "GetSmartDocsMetaInfo");

            return smartDocsSectionCollection;
        }

        /// <summary>
        /// Each flagged item is removed from its sibling list, and every sibling numbered above it
        /// moves down by one. Example: root items 1, 2, 3, 4 with 2 and 3 flagged. Removing 2 turns
        /// 3 into 2 and 4 into 3; removing the flagged item, now 2, turns 3 into 2, which leaves 1
        /// and 2. FindAll returns a separate list, so removing from RootItems inside ForEach is
        /// allowed.
        /// </summary>
        private void RemoveAllToBeDeletedItems()
        {
            mVersionPackage.RootItems.FindAll(info => info.ToBeDeleted).ForEach(deletedItem =>
            {
                mVersionPackage.RootItems.ForEach(rootItem =>
                {
                    if (rootItem.Path != deletedItem.Path && ((rootItem.SmartDocsIndex > deletedItem.SmartDocsIndex)))
                    {
                        rootItem.SmartDocsIndex--;
                    }
                });

                mVersionPackage.RootItems.Remove(deletedItem);
            });

            mVersionPackage.Items.FindAll(link => link.ToBeDeleted).ForEach(deletedLink =>
            {
                // The siblings of a flagged link are the links GetLinksTo returns for its
                // FromWorkItem, which is the same call LoadChildNetwork uses to find an item's
                // children. Their target items are renumbered in the same way as root items.
                mVersionPackage.GetLinksTo(deletedLink.FromWorkItem).ToList().ForEach(sibling =>
                {
                    if ((sibling.Id != deletedLink.Id) && ((sibling.ToWorkItem.SmartDocsIndex > deletedLink.ToWorkItem.SmartDocsIndex)))
                    {
                        sibling.ToWorkItem.SmartDocsIndex--;
                    }
                });

                mVersionPackage.Items.Remove(deletedLink);
            });
        }

        /// <summary>
        /// <see cref="LoadChildNetwork"/> method responsible to generate the Variant smartdoc 
        /// </summary>
        /// <returns></returns>
        private string LoadChildNetwork(ref SmartDocsSectionCollection smartDocsSectionCollection, ref List<string> traversedRevLinks, Web.Common.Entities.RevisionLink.RevVersionPackage versionPackage, SmartDocsSection parentSmartDocsSection, Web.Common.Entities.RevisionLink.RevWorkItemInfo parentRevWiInfo, Web.Common.Entities.RevisionLink.RevWorkItemInfo currentRevWiInfo, SmartDocsTemplateItem currentSmartDocsTemplateItem, int index, Web.Common.Entities.RevisionLink.RevLink parentRevLink = null)
        {
            DebugLogger.LogStart("VariantManagementRepository", "LoadChildNetwork");
            string loadChildNetworkLastUniqueId;
            string uniqueId;
            try
            {
               
                // -1 means the item has no number yet. In that case it takes the positional index
                // passed in, and its children are reset to -1 below so the whole subtree is
                // renumbered.
                var shouldUpdateSmartDocsIndex = currentRevWiInfo.SmartDocsIndex == -1;

                var indentString = string.Empty;
                if (shouldUpdateSmartDocsIndex)
                {
                    // The indent string is the parent's string plus this index. Example: parent
                    // "2" with index 3 gives "2.3", and a child of the package root, whose
                    // IndentString is null, gives just "3".
                    indentString = parentSmartDocsSection.IndentString == null ? index.ToString() : $"{parentSmartDocsSection.IndentString}.{index}";
                }
                else
                {
                    // A numbered item keeps its stored SmartDocsIndex in the indent string, for
                    // example "2.5", even if it is visited as the third child.
                    indentString = parentSmartDocsSection.IndentString == null ? currentRevWiInfo.SmartDocsIndex.ToString() : $"{parentSmartDocsSection.IndentString}.{currentRevWiInfo.SmartDocsIndex}";
                }

                // ParentPath appends the parent's id to the parent's ParentPath; for example "/10"
                // and parent 20 give "/10/20". Level is 1 under an Index-0 parent, otherwise the
                // number of dot-separated parts of indentString ("2.3.1" gives 3).
                // HeadingLevelClass uses the parent's Level + 1 instead.
                var currentSmartDocsSection = new SmartDocsSection
                {
                    Id = currentRevWiInfo.WorkItemId,
                    ParentId = parentSmartDocsSection.Id,
                    ParentPath = parentSmartDocsSection.ParentPath == string.Empty
                        ? $"/{parentSmartDocsSection.Id}"
                        : $"{parentSmartDocsSection.ParentPath}/{parentSmartDocsSection.Id}",
                    UniqueId = Guid.NewGuid().ToString(),
                    ParentTypePath = parentSmartDocsSection.ParentTypePath == "/"
                        ? $"/{parentSmartDocsSection.Type}"
                        : $"{parentSmartDocsSection.ParentTypePath}/{parentSmartDocsSection.Type}",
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
                    TagSection = new RevSmartSectionTag { WorkItemInfo = currentRevWiInfo, IsRoot = mVersionPackage.PackageRoot.Equals(parentRevWiInfo), RevLinkId = parentRevLink?.Id, PackageId = mVersionPackage.Id, IsLockedPackage = mVersionPackage.Locked },
                    SectionHierarchy = currentSmartDocsTemplateItem,
                    IsWiTypeChangeExistInTemplate = true,
                };

                // Several root-item tasks run this method at the same time and share
                // mTraversedLiveIds, so the check and the add are done under one lock to avoid
                // duplicates.
                lock (mTraversedLiveIds)
                {
                    if (currentRevWiInfo.IsLive)
                    {
                        if (!mTraversedLiveIds.Contains(currentRevWiInfo.WorkItemId.ToString()))
                        {
                            mTraversedLiveIds.Add(currentRevWiInfo.WorkItemId.ToString());
                        }
                    }
                    else
                    {
                        if (!mTraversedLiveIds.Contains(string.Format("{0}_{1}", currentRevWiInfo.WorkItemId, currentRevWiInfo.WorkItemRev)))
                        {
                            mTraversedLiveIds.Add(string.Format("{0}_{1}", currentRevWiInfo.WorkItemId, currentRevWiInfo.WorkItemRev));
                        }
                    }
                }

                // The stored index is written only after the section has been built, so Index
                // above still read -1 and used the positional index.
                if (shouldUpdateSmartDocsIndex)
                {
                    currentRevWiInfo.SmartDocsIndex = index;
                }

                uniqueId = currentSmartDocsSection.UniqueId;
                // The section is added before its children are loaded, so within one tree a parent
                // comes before its descendants until the collection is sorted.
                smartDocsSectionCollection.Add(currentSmartDocsSection);

                var childsLastUniqueId = string.Empty;
                // Counts accepted children from 1. tempIndex - 1 is therefore the number of
                // children loaded, and each child's positional index is its order among accepted
                // links.
                int tempIndex = 1;

                var linksToRemove = new List<RevLink>();

                // Children are followed only when the item's type exists in the template;
                // otherwise the section has ChildCount 0 and no LastChildId.
                var parentLinks = mVersionPackage.GetLinksTo(currentRevWiInfo);
                if (currentRevWiInfo.WorkItemTypeExistInTemplate)
                {
                    foreach (var link in parentLinks)
                    {
                        // A link already expanded in this root item's tree is skipped silently; it
                        // is neither loaded again nor marked for removal.
                        if (!traversedRevLinks.Contains(link.Id))
                        {
                            SmartDocsTemplateItem childTemplateItem = null;
                            // A recursive template item accepts children of its own type by
                            // reusing itself. Any other child type is looked up by type among the
                            // item's links.
                            if (currentSmartDocsTemplateItem.isRecursive && link.ToWorkItem.Type == currentSmartDocsTemplateItem.wiType)
                            {
                                childTemplateItem = currentSmartDocsTemplateItem;
                            }
                            else if (currentSmartDocsTemplateItem.links != null)
                            {
                                childTemplateItem = currentSmartDocsTemplateItem.links.Find(item => item.wiType == link.ToWorkItem.Type);
                            }


                            if(childTemplateItem != null)
                            {
                                // A matching template item is kept when its linkTypes lists the
                                // link's type. If linkTypes is null or empty, or lacks the type,
                                // the link survives only when its type is in mAlternateLinkTypes,
                                // so an empty linkTypes admits alternate types alone.
                                if (childTemplateItem.linkTypes == null || childTemplateItem.linkTypes.Count <= 0 || !childTemplateItem.linkTypes.Contains(link.LinkType) )
                                {
                                    if (!mAlternateLinkTypes.Contains(link.LinkType))
                                    {
                                        childTemplateItem = null;
                                    }
                                }
                            }

                            if (childTemplateItem == null)
                            {
                                // Rejected links are gathered here and removed from
                                // mVersionPackage.Items after the loop, not while parentLinks is
                                // being enumerated.
                                linksToRemove.Add(link);
                            }
                            else
                            {
                                // The link is marked before recursing, so a path that leads back
                                // to it further down is not expanded a second time.
                                traversedRevLinks.Add(link.Id);

                                if (shouldUpdateSmartDocsIndex)
                                {
                                    // A freshly numbered parent resets its children to -1, so they
                                    // are numbered by their new positions rather than by stale
                                    // indices.
                                    link.ToWorkItem.SmartDocsIndex = -1;
                                }

                                // Recursion is depth-first. The returned value is the child's own
                                // UniqueId, so after the loop childsLastUniqueId holds the last
                                // accepted child.
                                childsLastUniqueId = LoadChildNetwork(ref smartDocsSectionCollection, ref traversedRevLinks, versionPackage, currentSmartDocsSection, currentRevWiInfo, link.ToWorkItem, childTemplateItem,
                                                                                              tempIndex++, link);
                            }
                        }
                    }
                }

                // Other tasks may remove links from the same Items list at the same time, so
                // removal is done under a lock on that list.
                lock (mVersionPackage.Items)
                {
                    mVersionPackage.Items.RemoveAll(link => linksToRemove.Contains(link));
                }

                // Only accepted, not already traversed links are counted; skipped and rejected
                // links do not add to ChildCount.
                currentSmartDocsSection.TagSection.ChildCount = tempIndex - 1;

                // LastChildId is set only when at least one child was loaded. It prefers the last
                // of the direct children in sorted order and falls back to the last child loaded.
                if (!string.IsNullOrEmpty(childsLastUniqueId) && smartDocsSectionCollection.Count > 0)
                {
                    var childs = smartDocsSectionCollection.FindAll(x => x.ParentId == currentSmartDocsSection.Id && x.TagSection.WorkItemInfo.ParentPath == currentSmartDocsSection.TagSection.WorkItemInfo.Path);
                    if (childs != null && childs.Count > 0)
                    {
                        SmartDocsSectionCollection ssChildCollection = new SmartDocsSectionCollection();
                        ssChildCollection.AddRange(childs);
                        ssChildCollection.SortEx();
                        currentSmartDocsSection.LastChildId = ssChildCollection.Last().UniqueId;
                    }
                    else
                    {
                        currentSmartDocsSection.LastChildId = childsLastUniqueId;
                    }
                }


                // Returns this section's own UniqueId, not the id of its deepest or last
                // descendant.
                loadChildNetworkLastUniqueId = uniqueId;

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // The end is logged before rethrowing so the start and end entries stay paired;
                // the exception then passes up through each recursion level, each logging it
                // again.
                DebugLogger.LogEnd("VariantManagementRepository", "LoadChildNetwork");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "LoadChildNetwork");

            return loadChildNetworkLastUniqueId;
        }

        /// <summary>
        /// <see cref="GetLevelFromIndentString"/> method responsible to get SmartDoc level from IndentString of SmartDoc.
        /// </summary>
        /// <param name="indentString"></param>
        /// <returns></returns>
        private int GetLevelFromIndentString(string indentString)
        {
            // -1 is returned only for a null string. Split always yields at least one part, so any
            // other input gives its part count: "" gives 1 and "4.2" gives 2.
            var level = -1;
            if (indentString != null)
            {
                var splitCharacter = '.';
                string[] splittedIndentString = indentString.Split(splitCharacter);
                if (splittedIndentString.Length > 0)
                {
                    level = splittedIndentString.Length;
                }
            }


            return level;
        }

        /// <summary>
        /// <see cref="GetChildrenHierarchy"/> method responsible to get the children hierarchy list from workitem type.
        /// </summary>
        /// <param name="parentTypePath"></param>
        /// <param name="smartDocsTemplate"></param>
        /// <param name="colorCodes"></param>
        /// <param name="typeGuid"></param>
        /// <param name="workitemTypes"></param>
        /// <returns></returns>
        private SmartDocsTemplateDataItem GetChildrenHierarchy(string parentTypePath, SmartDocsTemplate smartDocsTemplate, Dictionary<string, string> colorCodes = null, string typeGuid = "", ICollection<string> workitemTypes = null)
        {
            // The parameter template is used for the null check and the basic path, while
            // mappings, numbering and props are read from mSmartDocsTemplate.
            DebugLogger.LogStart("SmartDocsRepository", "GetChildrenHierarchy");
            var start = DateTime.Now.Ticks;

            SmartDocsTemplateDataItem parentChildDataItem = null;
            try
            {
                if (!string.IsNullOrEmpty(parentTypePath) && smartDocsTemplate != null)
                {
                    // With no mappings and a list of work item types, the hierarchy is a Basic
                    // template built from those types. With no types either, execution continues
                    // to the custom branch.
                    if (mSmartDocsTemplate.WIMappings == null || mSmartDocsTemplate.WIMappings.Count == 0)
                    {
                        if (workitemTypes != null)
                        {
                            return GetBasicTemplateDataItem(smartDocsTemplate, colorCodes, workitemTypes, parentTypePath);
                        }
                    }

                    var defaultNumbering = mSmartDocsTemplate.Numbering;

                    var smartDocsTemplateItems = mSmartDocsTemplate.WIMappings.ToList();
                    
                    // "/" is the package root and receives one data item per mapping plus the
                    // template-level props; any other path is resolved through the mapping tree.
                    if (string.Compare(parentTypePath, "/", StringComparison.CurrentCulture) == 0)
                    {
                        parentChildDataItem = GetRootTemplateDataItem(colorCodes, smartDocsTemplateItems, defaultNumbering);
                        if (parentChildDataItem.displayProps == null) { parentChildDataItem.displayProps = new SmartDocDisplayPropsCollection(); }
                        if (parentChildDataItem.props == null) { parentChildDataItem.props = new SmartDocspropCollection(); }
                        parentChildDataItem.displayProps = mSmartDocsTemplate.displayProps;
                        parentChildDataItem.props = mSmartDocsTemplate.props;
                        // A displayPropsNumbering of 0 is treated as unset, and the template's
                        // Numbering is used instead.
                        if (mSmartDocsTemplate.displayPropsNumbering == 0)
                        {
                            parentChildDataItem.displayPropsNumbering = mSmartDocsTemplate.Numbering;
                        }
                        else
                        {
                            parentChildDataItem.displayPropsNumbering = mSmartDocsTemplate.displayPropsNumbering;
                        }
                    }
                    else
                    {
                        parentChildDataItem = GetCustomTemplateDataItem(parentTypePath, colorCodes, typeGuid, smartDocsTemplateItems, defaultNumbering);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, and the method then returns null or
                // whatever had been assigned before the failure.
                DebugLogger.LogError(ex);
            }

            var end = DateTime.Now.Ticks;
            var duration = end - start;
            // The tick count is wrapped in a DateTime only to read its minute, second and
            // millisecond parts, so hours are not shown.
            DebugLogger.LogInfo($"***Time taken to perform GetChildrenHierarchy: {new DateTime(duration).Minute}mins and {new DateTime(duration).Second}secs and {new DateTime(duration).Millisecond} milliseconds.");

            DebugLogger.LogEnd("SmartDocsRepository", "GetChildrenHierarchy");

            return parentChildDataItem;
        }

        private SmartDocsTemplateDataItem GetCustomTemplateDataItem(string parentTypePath, Dictionary<string, string> colorCodes, string typeGuid, List<SmartDocsTemplateItem> smartDocsTemplateItems, Numbering defaultNumbering)
        {
            // Walks the type path one segment at a time. Example: "/Epic/Feature" splits into "",
            // "Epic" and "Feature". Epic is looked up in the top-level mappings, then Feature
            // among the links of the matched Epic items. The data item built for the last matched
            // segment is returned.
            SmartDocsTemplateDataItem parentChildDataItem = null;

            var smartDocsTemplateItemCollection = smartDocsTemplateItems;
            var parentTypes = parentTypePath.Split('/');
            for (var count = 1; count < parentTypes.Count(); count++)
            {
                var parent = parentTypes[count];
                if (!string.IsNullOrEmpty(parent) )
                {
                    if (smartDocsTemplateItemCollection != null)
                    {
                        var templateItems = smartDocsTemplateItemCollection.FindAll(item => string.Compare(item.wiType, parent, StringComparison.CurrentCulture) == 0);
                        SmartDocsTemplateItemCollection templateItemCollection = null;
                        foreach (var smartDocsTemplateItem in templateItems)
                        {
                            // When a typeGuid is given, only the item with that guid produces the
                            // data item. Without one, each match replaces the previous, so the
                            // last match wins.
                            if (!string.IsNullOrEmpty(typeGuid))
                            {
                                if (smartDocsTemplateItem.wiTypeGuid == typeGuid)
                                {
                                    parentChildDataItem = SetTemplateDataItem(colorCodes, smartDocsTemplateItem, defaultNumbering);
                                    if (parentChildDataItem == null)
                                    {
                                        break;
                                    }
                                    SetTemplateNestedItems(colorCodes, parentChildDataItem, defaultNumbering);
                                    break;
                                }
                            }
                            else
                            {
                                parentChildDataItem = SetTemplateDataItem(colorCodes, smartDocsTemplateItem, defaultNumbering);
                                if (parentChildDataItem != null)
                                {
                                    SetTemplateNestedItems(colorCodes, parentChildDataItem, defaultNumbering);
                                }
                            }

                            if (templateItemCollection == null)
                            {
                                templateItemCollection = new SmartDocsTemplateItemCollection();
                            }

                            // The links of every matched item are pooled, so the next segment is
                            // looked up among the children of all same-type matches.
                            templateItemCollection.AddRange(smartDocsTemplateItem.links);
                        }

                        // If nothing at this level gave links, the next segment is searched in the
                        // same collection again instead of an empty one.
                        smartDocsTemplateItemCollection = templateItemCollection != null && templateItemCollection.Count > 0 ? templateItemCollection : smartDocsTemplateItemCollection;
                    }
                }
            }

            return parentChildDataItem;
        }

        /// <summary>
        /// Converts one level of the item's links into data items stored in dataItemLinks; their
        /// own links stay as template items. The item's links must not be null, or the foreach
        /// throws.
        /// </summary>
        private void SetTemplateNestedItems(Dictionary<string, string> colorCodes, SmartDocsTemplateDataItem smartDocsTemplateItem, Numbering defaultNumbering)
        {
            var dataItemLinks = new System.Collections.Generic.List<SmartDocsTemplateDataItem>();
            foreach (var templateItem in smartDocsTemplateItem.links)
            {
                var item = new SmartDocsTemplateDataItem
                {
                    TemplateType = CONST_TEMPLATE_CUSTOM_TYPE,
                    isRecursive = templateItem.isRecursive,
                    label = templateItem.label,
                    links = templateItem.links,
                    ColorCode = "",
                    linkTypes = templateItem.linkTypes,
                    props = templateItem.props,
                    wiType = templateItem.wiType,
                    wiTypeGuid = templateItem.wiTypeGuid,
                    displayProps = templateItem.displayProps,
                    displayPropsNumbering = templateItem.displayPropsNumbering == 0 ? defaultNumbering : templateItem.displayPropsNumbering,
                    refName = templateItem.refName,
                    icon = (templateItem.refName == CONST_MR_DIAGRAM_REF) ? CONST_MR_DIAGRAM_IMG_PATH : string.Empty,
                    isGhostLink=templateItem.isGhostLink,
                };

                
                // The type's own colour is preferred and the default-colour entry is the fallback.
                // With no dictionary the colour stays empty.
                if (colorCodes != null && colorCodes.ContainsKey(templateItem.wiType))
                {
                    item.ColorCode = colorCodes[templateItem.wiType];
                }
                else if (colorCodes != null)
                {
                    item.ColorCode = colorCodes[CONST_SMART_DOC_WI_DEFAULT_COLOR];
                }
                dataItemLinks.Add(item);
            }

            smartDocsTemplateItem.dataItemLinks = dataItemLinks;
        }

        private SmartDocsTemplateDataItem SetTemplateDataItem(Dictionary<string, string> colorCodes, SmartDocsTemplateItem templateItem, Numbering defaultNumbering)
        {
            // A null template item gives a null result, which callers check before adding nested
            // items.
            SmartDocsTemplateDataItem dataItem = null;
            if (templateItem != null)
            {
                dataItem = new SmartDocsTemplateDataItem
                {
                    TemplateType = CONST_TEMPLATE_CUSTOM_TYPE,
                    isRecursive = templateItem.isRecursive,
                    label = templateItem.label,
                    links = templateItem.links,
                    ColorCode = "",
                    linkTypes = templateItem.linkTypes,
                    props = templateItem.props,
                    wiType = templateItem.wiType,
                    wiTypeGuid = templateItem.wiTypeGuid,
                    displayProps = templateItem.displayProps,
                    displayPropsNumbering = templateItem.displayPropsNumbering == 0 ? defaultNumbering : templateItem.displayPropsNumbering,
                    refName = templateItem.refName,
                    icon = (templateItem.refName == CONST_MR_DIAGRAM_REF) ? CONST_MR_DIAGRAM_IMG_PATH : string.Empty,
                    isGhostLink =templateItem.isGhostLink,
                    inheritParentItemPropsCollection = templateItem.inheritParentItemPropsCollection,
                    isInheritParentWiProp = templateItem.isInheritParentWiProp,
                    preferDefaultPropOverInheritParentWiProp = templateItem.preferDefaultPropOverInheritParentWiProp,
                };

                if (colorCodes != null && colorCodes.ContainsKey(templateItem.wiType))
                {
                    dataItem.ColorCode = colorCodes[templateItem.wiType];
                }
                else if (colorCodes != null)
                {
                    dataItem.ColorCode = colorCodes[CONST_SMART_DOC_WI_DEFAULT_COLOR];
                }
            }

            return dataItem;
        }

        private SmartDocsTemplateDataItem GetRootTemplateDataItem(Dictionary<string, string> colorCodes, System.Collections.Generic.List<SmartDocsTemplateItem> smartDocsTemplateItems, Numbering defaultNumbering)
        {
            // One child data item is added per mapping, in mapping order. With no mappings, links
            // stays null.
            var parentChildDataItem = new SmartDocsTemplateDataItem() { TemplateType = CONST_TEMPLATE_CUSTOM_TYPE }; ;
            foreach (var smartDocsTemplateItem in smartDocsTemplateItems)
            {
                if (parentChildDataItem.links == null)
                {
                    parentChildDataItem.links = new SmartDocsTemplateItemCollection();
                }

                var childTemplateItem = new SmartDocsTemplateDataItem
                {
                    TemplateType = CONST_TEMPLATE_CUSTOM_TYPE,
                    isRecursive = smartDocsTemplateItem.isRecursive,
                    label = smartDocsTemplateItem.label,
                    links = smartDocsTemplateItem.links,
                    ColorCode = "",
                    linkTypes = smartDocsTemplateItem.linkTypes,
                    props = smartDocsTemplateItem.props,
                    wiType = smartDocsTemplateItem.wiType,
                    wiTypeGuid = smartDocsTemplateItem.wiTypeGuid,
                    displayProps = smartDocsTemplateItem.displayProps,
                    displayPropsNumbering = smartDocsTemplateItem.displayPropsNumbering == 0 ? defaultNumbering : smartDocsTemplateItem.displayPropsNumbering,
                    refName = smartDocsTemplateItem.refName,
                    icon = (smartDocsTemplateItem.refName == CONST_MR_DIAGRAM_REF) ? CONST_MR_DIAGRAM_IMG_PATH : string.Empty,
                    isGhostLink=smartDocsTemplateItem.isGhostLink,                    
                };

                if (colorCodes != null && colorCodes.ContainsKey(smartDocsTemplateItem.wiType))
                {
                    childTemplateItem.ColorCode = colorCodes[smartDocsTemplateItem.wiType];
                }
                else if (colorCodes != null)
                {
                    childTemplateItem.ColorCode = colorCodes[CONST_SMART_DOC_WI_DEFAULT_COLOR];
                }

                parentChildDataItem.links.Add(childTemplateItem);
            }

            return parentChildDataItem;
        }

        private SmartDocsTemplateDataItem GetBasicTemplateDataItem(SmartDocsTemplate smartDocsTemplate, Dictionary<string, string> colorCodes, ICollection<string> workitemTypes, string parentTypePath)
        {
            // Numbering falls back from displayPropsNumbering to Numbering when it is 0, the same
            // rule as the custom root.
            var displayPropsNumbering = mSmartDocsTemplate.displayPropsNumbering;
            if (displayPropsNumbering == 0)
            {
                displayPropsNumbering = mSmartDocsTemplate.Numbering;
            }

            var parentChildDataItem = new SmartDocsTemplateDataItem { TemplateType = CONST_TEMPLATE_BASIC_TYPE, displayPropsNumbering = displayPropsNumbering};

            // Template-level props are attached only to the root path, and an empty collection
            // replaces null so the root always has both.
            if (string.Compare(parentTypePath, "/", StringComparison.CurrentCulture) == 0)
            {
                parentChildDataItem.displayProps = mSmartDocsTemplate.displayProps != null ? mSmartDocsTemplate.displayProps : new SmartDocDisplayPropsCollection();
                parentChildDataItem.props = mSmartDocsTemplate.props != null ? mSmartDocsTemplate.props : new SmartDocspropCollection();
            }

            var workItemTypesList = workitemTypes.ToList();
            // The type names are sorted with the default string comparer, so the child order does
            // not depend on the order of the input collection.
            workItemTypesList.Sort(); 

            foreach (var wiType in workItemTypesList)
            {
                if (parentChildDataItem.links == null)
                {
                    parentChildDataItem.links = new SmartDocsTemplateItemCollection();
                }

                var childTemplateItem = CreateSmartDocTemplateDataItem(colorCodes, wiType, smartDocsTemplate);                
                parentChildDataItem.links.Add(childTemplateItem);
            }

            return parentChildDataItem;
        }
        /// <summary>
        /// <see cref="CreateSmartDocTemplateDataItem"/>
        /// </summary>
        /// <param name="colorCodes"></param>
        /// <param name="type"></param>
        /// <param name="smartDocsTemplate"></param>
        /// <returns></returns>
        private SmartDocsTemplateDataItem CreateSmartDocTemplateDataItem(Dictionary<string, string> colorCodes, string type, SmartDocsTemplate smartDocsTemplate)
        {
            // A basic child only has its type name as label and type, plus the template's
            // Numbering; it has no props, link types or nested links.
            var childTemplateItem = new SmartDocsTemplateDataItem
            {
                label = type,
                wiType = type,
                TemplateType = CONST_TEMPLATE_BASIC_TYPE,
                displayPropsNumbering = mSmartDocsTemplate.Numbering
            };

            if (colorCodes != null && colorCodes.ContainsKey(type))
            {
                childTemplateItem.ColorCode = colorCodes[type];
            }
            else if (colorCodes != null)
            {
                childTemplateItem.ColorCode = colorCodes[CONST_SMART_DOC_WI_DEFAULT_COLOR];
            }
            return childTemplateItem;
        }

        /// <summary>
        /// Method to get heading level class associated with the workitem properties
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        private string GetHeadingLevelClassName(int level)
        {
            var headingLevelClass = string.Empty;

            // Example: level 3 gives the level-3 class and level 12 gives the level-9 class.
            // Negative values other than -1 match no branch and return an empty string.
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

        /// <summary>
        /// <see cref="GetWorkItemPropertiesCollection"/> method responsible to get all workitem properties as a workitem properties collection.
        /// </summary>
        /// <param name="workItemInfo"></param>
        /// <param name="displayProps"></param>
        /// <returns></returns>
        private WorkItemPropertiesCollection GetWorkItemPropertiesCollection(Web.Common.Entities.RevisionLink.RevWorkItemInfo workItemInfo, SmartDocDisplayPropsCollection displayProps, Numbering displayPropsNumbering)
        {
            var revItemPropertiesCollection = new WorkItemPropertiesCollection();
            // The result follows the work item's field order, not the order of displayProps. Title
            // is never included, and a null displayProps yields an empty collection.
            workItemInfo.FieldValues.Fields.ForEach(prop =>
            {
                if (displayProps != null && displayProps.Find(props => props.Name == prop.Name) != null && prop.Name != "Title")
                {
                    var workItemProperty = new WorkItemProperties
                    {
                        ReferenceName = prop.ReferenceName,
                        DataType = prop.Type,
                        PropertyName = prop.Name,
                        PropertyValue = prop.Value,
                        Numbering = displayPropsNumbering == 0 ? mSmartDocsTemplate.Numbering : displayPropsNumbering
                    };
                    // Each property is passed to the utility with the instance's format, timestamp
                    // flag and offset before it is added; the utility works on the property object
                    // that is then added.
                    VariantManagementUtility.UpdateDateTimePropValueToFormattedValue(workItemProperty, mDateTimeFormat, mIsTimeStampShow, mTimeZoneOffset);
                    revItemPropertiesCollection.Add(workItemProperty);
                }
            });

            return revItemPropertiesCollection;
        } 

        #endregion Helpers
    }
}
