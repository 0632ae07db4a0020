/*
 * Indents, outdents and drag-reorders sections of a smart document. Each operation loads the
 * stored file model by path, applies the change section by section to its meta-info tree, rebuilds
 * a flat section collection for the caller, and checks the model back in. The caller's cached
 * display properties are dropped under the key it passed. GetMetaInfoToServerElementBase loads the
 * work items behind the tree in batches on parallel tasks and feeds the drag path. Exceptions
 * inside each try block are logged and swallowed, so callers get an empty or null result rather
 * than an error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Serialization;
using HtmlAgilityPack;
using Integration.Mongo;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using MongoDB.Bson;
using Newtonsoft.Json;
using SFUtility;
using File = System.IO.File;

namespace torneTo.BAL.Repositories
{
    public partial class SmartDocsRepository : IDisposable, ISaveAsTemplateComponent, IVersionManagement, ICopyFile, IRollback, IIndexableMongoMeta
    {
        /// <summary>
        /// IndentSection : To indent a section
        /// </summary>
        public SmartDocsResult IndentSection(SmartDocsIdentOutdentSectionInfo smartDocsSectionCollection, string displayPropertiesKey, float tzoffset)
        {
            DebugLogger.LogStart("SmartDocsRepository", "IndentSection");
            // Start ticks for the timing log; the elapsed ticks are later turned into a DateTime
            // whose Minute, Second and Millisecond parts are printed.
            long a = DateTime.Now.Ticks;
            SmartDocsResult result = new SmartDocsResult();
            // The first old section's FilePath is read before the try block, so an empty
            // old-section list throws to the caller instead of being logged; all pairs are assumed
            // to share this file.
            string filePath = smartDocsSectionCollection.SmartDocsOldSection[0].FilePath;
            bool isIndented = false;

            try
            {
                SmartDocsFile smartDocsFileModel = GetSmartDocFileModel(filePath);
                if (smartDocsFileModel != null)
                {
                    // New and old sections are paired by position, so the old list must be at
                    // least as long as the new one. With no new sections nothing runs, isIndented
                    // stays false, and the result is empty.
                    for (int x = 0; x < smartDocsSectionCollection.SmartDocsNewSection.Count; x++)
                    {
                        // Each pair is wrapped in its own one-item info so
                        // IndentSectionIntoDocument handles a single section against the shared
                        // in-memory model.
                        SmartDocsIdentOutdentSectionInfo individualSection = new SmartDocsIdentOutdentSectionInfo
                        {
                            SmartDocsNewSection = new SmartDocsSectionCollection
                            {
                                smartDocsSectionCollection.SmartDocsNewSection[x]
                            },
                            SmartDocsOldSection = new SmartDocsSectionCollection
                            {
                                smartDocsSectionCollection.SmartDocsOldSection[x]
                            }
                        };

                        // A fresh collection is passed for every pair; whatever the callee puts in
                        // it is not read afterwards.
                        SmartDocsMetaInfoCollection lastAssignedMetaInfos = new SmartDocsMetaInfoCollection();
                        isIndented = IndentSectionIntoDocument(smartDocsFileModel, individualSection, ref lastAssignedMetaInfos);
                        if (!isIndented)
                        {
                            // The first failure stops the loop; pairs already indented stay
                            // changed in memory, but the model is not checked in because
                            // isIndented is now false.
                            break;
                        }
                    }
                    if (isIndented)
                    {
                        string smartdocDisplayPropertiesRedisKey = string.Empty;
                        bool hasUndeletedItems = false;
                        bool nxtTitleExists = false;
                        // The flat collection is rebuilt from the whole meta tree only after every
                        // pair has been applied, and the display-properties cache key comes back
                        // through the ref argument.
                        SmartDocsSectionCollection smartDocsSectionCollectionToReturn = GetSmartDocsSectionFlatCollection(smartDocsFileModel.SmartDocsMetaInfo,
                            smartDocsFileModel.Template, ref smartdocDisplayPropertiesRedisKey, ref hasUndeletedItems, ref nxtTitleExists, true, false,
                            true, null, false, tzoffset);
                        result.SmartDocsSectionCollection = smartDocsSectionCollectionToReturn;
                        result.SmartdocDisplayPropertiesRedisKey = smartdocDisplayPropertiesRedisKey;
                        // Persists the model only after the returned collection has been built
                        // from it.
                        CheckInSmartDocsFile(smartDocsFileModel, filePath);
                        // Drops the cache entry under the key the caller sent; the result carries
                        // the key produced by the rebuild instead.
                        removeDisplayPropFromRedis(displayPropertiesKey);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            a = DateTime.Now.Ticks - a;
            DebugLogger.LogInfo("***Time taken to perform Indent section: " + new DateTime(a).Minute.ToString() + "mins and "
                       + new DateTime(a).Second.ToString() + "secs and " + new DateTime(a).Millisecond.ToString() + " milliseconds.");
            DebugLogger.LogEnd("SmartDocsRepository", "IndentSection");
            return result;
        }
        /// <summary>
        /// OutdentSection : To outdent a section
        /// </summary>
        public SmartDocsResult OutdentSection(SmartDocsIdentOutdentSectionInfo smartDocsSectionCollection, string displayPropertiesKey, float tzoffset)
        {
            DebugLogger.LogStart("SmartDocsRepository", "OutdentSection");
            long a = DateTime.Now.Ticks;
            SmartDocsResult result = new SmartDocsResult();
            bool isOutdent = false;
            // Same precondition as indent: the old-section list needs at least one entry, and this
            // read sits outside the try block.
            string filePath = smartDocsSectionCollection.SmartDocsOldSection[0].FilePath;

            try
            {
                SmartDocsFile smartDocsFileModel = GetSmartDocFileModel(filePath);
                if (smartDocsFileModel != null)
                {
                    // Pairs are processed by position and stop at the first failed outdent,
                    // exactly as in IndentSection.
                    for (int x = 0; x < smartDocsSectionCollection.SmartDocsNewSection.Count; x++)
                    {
                        SmartDocsIdentOutdentSectionInfo individualSection = new SmartDocsIdentOutdentSectionInfo
                        {
                            SmartDocsNewSection = new SmartDocsSectionCollection
                            {
                                smartDocsSectionCollection.SmartDocsNewSection[x]
                            },
                            SmartDocsOldSection = new SmartDocsSectionCollection
                            {
                                smartDocsSectionCollection.SmartDocsOldSection[x]
                            }
                        };

                        SmartDocsMetaInfoCollection lastAssignedMetaInfos = new SmartDocsMetaInfoCollection();
                        isOutdent = OutdentSectionIntoDocument(smartDocsFileModel, individualSection, ref lastAssignedMetaInfos);
                        if (!isOutdent)
                        {
                            break;
                        }
                    }
                    if (isOutdent)
                    {
                        string smartdocDisplayPropertiesRedisKey = string.Empty;
                        bool hasUndeletedItems = false;
                        bool nxtTitleExists = false;
                        // The tree, not the request, is the source of the returned sections, so
                        // they reflect every outdent applied in the loop.
                        SmartDocsSectionCollection smartDocsSectionCollectionToReturn = GetSmartDocsSectionFlatCollection(smartDocsFileModel.SmartDocsMetaInfo,
                            smartDocsFileModel.Template, ref smartdocDisplayPropertiesRedisKey, ref hasUndeletedItems, ref nxtTitleExists, true, false,
                            true, null, false, tzoffset);
                        result.SmartDocsSectionCollection = smartDocsSectionCollectionToReturn;
                        result.SmartdocDisplayPropertiesRedisKey = smartdocDisplayPropertiesRedisKey;
                        // Save and cache removal happen only when the last processed pair
                        // succeeded.
                        CheckInSmartDocsFile(smartDocsFileModel, filePath);
                        removeDisplayPropFromRedis(displayPropertiesKey);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            a = DateTime.Now.Ticks - a;
            DebugLogger.LogInfo("***Time taken to perform Outdent section: " + new DateTime(a).Minute.ToString() + "mins and "
                       + new DateTime(a).Second.ToString() + "secs and " + new DateTime(a).Millisecond.ToString() + " milliseconds.");
            DebugLogger.LogEnd("SmartDocsRepository", "OutdentSection");
            return result;
        }

        /// <summary>
        /// UpdateSectionThroughDrag : To Drag and Drop Sections
        /// </summary>
        public SmartDocsResult UpdateSectionThroughDrag(SmartDocsSectionCollection dragableSections, SmartDocsSection targetSection, DragType dragType,
           string displayPropertiesKey, float tzoffset = 0)
        {
            DebugLogger.LogDebug("SmartDocsRepository.UpdateSectionThroughDrag::Start");
            SmartDocsResult smartDocsResult = null;
            long a = DateTime.Now.Ticks;
            try
            {
                // SECTION reorders within the existing structure only, while SECTIONBEFORE and
                // SECTIONAFTER go through the full drop that reloads work items. WORKITEM and any
                // other value do nothing and leave the result null.
                switch (dragType)
                {
                    case DragType.SECTION:
                        smartDocsResult = DragDropSectionChangeOrderOnly(dragableSections, targetSection, tzoffset);
                        break;
                    case DragType.WORKITEM:
                        break;
                    case DragType.SECTIONBEFORE:
                    case DragType.SECTIONAFTER:
                        smartDocsResult = DragDropSectionProcess(dragableSections, targetSection, dragType, tzoffset);
                        break;
                    default:
                        break;
                }
                // The cached display properties are dropped for every drag type except WORKITEM,
                // including unmatched types where nothing was changed.
                if (dragType != DragType.WORKITEM)
                {
                    removeDisplayPropFromRedis(displayPropertiesKey);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            a = DateTime.Now.Ticks - a;
            DebugLogger.LogInfo("***Time taken to perform Drag and Drop section: " + new DateTime(a).Minute.ToString() + "mins and "
                       + new DateTime(a).Second.ToString() + "secs and " + new DateTime(a).Millisecond.ToString() + " milliseconds.");
            DebugLogger.LogDebug("SmartDocsRepository.UpdateSectionThroughDrag::End");
            // Null is returned for WORKITEM, unmatched types, or when an exception fires before a
            // handler result is assigned.
            return smartDocsResult;
        }
        /// <summary>
        /// DragDropSectionChangeOrderOnly: To drag and change the order of section
        /// </summary>
        private SmartDocsResult DragDropSectionChangeOrderOnly(SmartDocsSectionCollection dragableSections, SmartDocsSection targetSection, float tzoffset = 0)
        {
            DebugLogger.LogStart("SmartDocsRepository", "DragDropSectionChangeOrderOnly");
            SmartDocsResult smartDocsResult = new SmartDocsResult();
            try
            {
                // Any failed guard returns an empty SmartDocsResult without loading the file.
                if (dragableSections != null && dragableSections.Count() > 0 && targetSection != null && !string.IsNullOrEmpty(targetSection.FilePath))
                {
                    SmartDocsFile smartDocsFileModel = GetSmartDocFileModel(targetSection.FilePath);
                    string filePath = targetSection.FilePath;
                    if (smartDocsFileModel != null)
                    {
                        SmartDocsMetaInfo rootMetaInfo = smartDocsFileModel.SmartDocsMetaInfo;
                        SmartDocsTemplate smartDocsTemplate = smartDocsFileModel.Template;
                        if (rootMetaInfo != null && smartDocsTemplate != null)
                        {
                            bool itemChangedPosition = false;
                            foreach (SmartDocsSection draggableSection in dragableSections)
                            {
                                // Index and IndentString are overwritten from the stored meta
                                // info, so DragDropChangeOrder works from saved positions, not
                                // client values; if the section is not found, the null access is
                                // caught and logged.
                                SmartDocsMetaInfo draggableMetaInfo = FindMetaInfoItem(draggableSection, rootMetaInfo);
                                draggableSection.Index = draggableMetaInfo.Index;
                                draggableSection.IndentString = draggableMetaInfo.IndentString;
                                // Every dragged section is moved against the same target in list
                                // order; a non-empty returned collection is the signal that it
                                // moved.
                                SmartDocsMetaInfoCollection metaInfos = DragDropChangeOrder(draggableSection, targetSection, rootMetaInfo);
                                if (metaInfos != null && metaInfos.Count > 0)
                                {
                                    itemChangedPosition = true;
                                }
                                else
                                {
                                    DebugLogger.LogInfo("Section order can not be changed on targetId:" + targetSection.Id + " and sectioId: " + draggableSection.Id);
                                }
                            }
                            // A single successful move is enough to rebuild and check in the whole
                            // file; sections that failed are only logged.
                            if (itemChangedPosition)
                            {
                                string smartdocDisplayPropertiesRedisKey = string.Empty;
                                bool hasUndeletedItems = false;
                                bool nxtTitleExists = false;
                                SmartDocsSectionCollection smartDocsSectionCollectionToReturn = GetSmartDocsSectionFlatCollection(rootMetaInfo,
                                        smartDocsTemplate, ref smartdocDisplayPropertiesRedisKey, ref hasUndeletedItems, ref nxtTitleExists, true, false,
                                        true, null, false, tzoffset);
                                smartDocsResult.SmartDocsSectionCollection = smartDocsSectionCollectionToReturn;
                                smartDocsResult.SmartdocDisplayPropertiesRedisKey = smartdocDisplayPropertiesRedisKey;
                                CheckInSmartDocsFile(smartDocsFileModel, filePath);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "DragDropSectionChangeOrderOnly");
            return smartDocsResult;
        }
        /// <summary>
        /// DragDropSectionProcess: Process the drag and drop
        /// </summary>
        private SmartDocsResult DragDropSectionProcess(SmartDocsSectionCollection dragableSections, SmartDocsSection targetSection, DragType dragType, float tzoffset = 0)
        {
            DebugLogger.LogStart("SmartDocsRepository", "DragDropSectionProcess");
            SmartDocsResult smartDocsResult = new SmartDocsResult();
            try
            {
                if (dragableSections != null && dragableSections.Count() > 0 && targetSection != null && !string.IsNullOrEmpty(targetSection.FilePath))
                {
                    SmartDocsFile smartDocsFileModel = GetSmartDocFileModel(targetSection.FilePath);
                    string filePath = targetSection.FilePath;
                    if (smartDocsFileModel != null)
                    {
                        SmartDocsMetaInfo rootMetaInfo = smartDocsFileModel.SmartDocsMetaInfo;
                        SmartDocsTemplate smartDocsTemplate = smartDocsFileModel.Template;
                        if (rootMetaInfo != null && smartDocsTemplate != null)
                        {
                            // Work item types are fetched on the thread pool while the meta tree
                            // is flattened on this thread.
                            var itemTypesTask = Task.Run(() => { return mPersistenceServer.GetWorkitemTypes(null); });
                            List<SmartDocsMetaInfo> metaInfos = new List<SmartDocsMetaInfo>();
                            // Flattens the whole meta tree into one list, which supplies the ids
                            // to load and is handed to every DragDropSection call.
                            SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(rootMetaInfo, ref metaInfos);
                            IServerElementBase[] serverElementBases = null;
                            // A cold task is created and then started, so the id list it reads is
                            // already filled; it loads the latest revision of each distinct id.
                            var serverElementBasesTask = new Task<IServerElementBase[]>(() =>
                            {
                                var workItems = metaInfos.Select(meta => meta.Id).Distinct().ToArray();
                                return GetMetaInfoToServerElementBase(workItems, true, null, false, false);
                            });
                            serverElementBasesTask.Start();
                            ICollection<string> itemTypes = null;
                            if (itemTypesTask != null)
                            {
                                // Both results are awaited before the loop, since each
                                // DragDropSection call receives the item types and server
                                // elements.
                                itemTypes = itemTypesTask.Result;
                            }
                            if (serverElementBasesTask != null)
                            {
                                serverElementBases = serverElementBasesTask.Result;
                            }
                            bool itemChangedPosition = false;
                            foreach (SmartDocsSection draggableSection in dragableSections)
                            {
                                // Each dragged section gets its own deep copy of the target, so
                                // changes DragDropSection makes to the drop point do not carry
                                // into the next iteration or the log below.
                                SmartDocsSection dragSecondSectionPoint = CommonUtility.DeepClone(targetSection);
                                SmartDocsMetaInfoCollection metaInfosColl = DragDropSection(draggableSection, dragSecondSectionPoint, dragType, rootMetaInfo,
                                    smartDocsTemplate, itemTypes, metaInfos, serverElementBases);
                                if (metaInfosColl != null && metaInfosColl.Count > 0)
                                {
                                    itemChangedPosition = true;
                                }
                                else
                                {
                                    DebugLogger.LogInfo("Section can not be droped on targetId: " + dragSecondSectionPoint.Id + " and sectioId: " + draggableSection.Id);
                                }
                            }
                            if (itemChangedPosition)
                            {
                                // The tree is flattened again because the moves changed its
                                // structure. The server elements loaded before the moves are
                                // reused, since they are keyed by the same items.
                                metaInfos = new List<SmartDocsMetaInfo>();
                                SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(rootMetaInfo, ref metaInfos);
                                TestCaseDetailedCollection testCaseDetailedCollection = null;
                                // Test case details start loading now so they overlap with
                                // generating the section collection.
                                Task<TestCaseDetailedCollection> testCaseDetailedCollectionTask = new Task<TestCaseDetailedCollection>(() =>
                                {
                                    return GetTestCaseDetailCollectionFromMetaInfosCollection(metaInfos);
                                });
                                testCaseDetailedCollectionTask.Start();
                                SmartDocsSectionCollection smartDocsSectionCollection = GenerateSmartDocsSectionCollection(metaInfos, serverElementBases,
                                    smartDocsTemplate, itemTypes
                                 , false, false, null, true, tzoffset);
                                smartDocsResult.SmartDocsSectionCollection = smartDocsSectionCollection;
                                // The file is checked in after the collection is generated and
                                // before any caching is scheduled.
                                CheckInSmartDocsFile(smartDocsFileModel, filePath);
                                // Display properties are cached only when more than one section
                                // results; otherwise the result carries no cache key.
                                if (smartDocsSectionCollection != null && smartDocsSectionCollection.Count > 1)
                                {
                                    // A new GUID key is returned to the caller right away. The
                                    // caching task is not awaited, so the entry may not exist yet
                                    // when the response is sent.
                                    string displayPropertiesRedisKey = Guid.NewGuid().ToString();
                                    smartDocsResult.SmartdocDisplayPropertiesRedisKey = displayPropertiesRedisKey;

                                    Task.Run(() =>
                                    {
                                        if (testCaseDetailedCollectionTask != null)
                                        {
                                            testCaseDetailedCollection = testCaseDetailedCollectionTask.Result;
                                        }
                                        CacheDisplayPropertiesInRedis(displayPropertiesRedisKey, smartDocsSectionCollection, serverElementBases, testCaseDetailedCollection, "", tzoffset);
                                    });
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
            DebugLogger.LogEnd("SmartDocsRepository", "DragDropSectionProcess");
            return smartDocsResult;
        }
        /// <summary>
        /// GetMetaInfoToServerElementBase: To get the metainfo to serverElementBase Object
        /// </summary>
        public IServerElementBase[] GetMetaInfoToServerElementBase(int[] workItemIds, bool getLatestRevision = true, int[] revisionIds = null, bool isChangeProject = false, bool shouldGetUpdateID = true)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetMetaInfoToServerElementBase");
            long a = DateTime.Now.Ticks;
            IServerElementBase[] rootMetaInfoUniqueItemsServerElementBase = null;
            // An empty id array skips all work and returns null; a null array throws, because this
            // method has no catch.
            if (workItemIds.Length > 0)
            {
                // Revision ids count only when the array is non-empty and has exactly one entry
                // per work item id.
                bool hasRevisionId = revisionIds != null && (workItemIds.Count() == revisionIds.Count() && revisionIds.Count() > 0);
                // If neither the latest revision is wanted nor matching revision ids were given,
                // there is nothing to fetch and null is returned.
                if (!getLatestRevision && !hasRevisionId)
                {
                    return null;
                }
                int[] arrRootMetaInfoUniqueItemsServerElementBase = workItemIds;
                List<IServerElementBase[]> serverElementGetList = new List<IServerElementBase[]>();
                List<Task> tasks = new List<Task>();
                int batchSize = CONST_DISPLAY_PROP_FETCH_FROM_REDIS_LIMIT;
                int totalCount = arrRootMetaInfoUniqueItemsServerElementBase.Length;
                List<int[]> batchedServerElementsToGet = new List<int[]>();
                List<int[]> batchedSERevisionsToGet = new List<int[]>();
                // Ids are cut into consecutive slices of batchSize. If batchSize were 100 and
                // there were 250 ids, the starts would be 0, 100 and 200, and the last slice would
                // hold Math.Min(100, 50) = 50 ids.
                for (int batchStartIndex =0; batchStartIndex < totalCount; batchStartIndex += batchSize)
                {
                    IEnumerable<int> singleBatchServerElements = arrRootMetaInfoUniqueItemsServerElementBase.ToList().GetRange(batchStartIndex, Math.Min(batchSize, arrRootMetaInfoUniqueItemsServerElementBase.Length - batchStartIndex));
                    batchedServerElementsToGet.Add(singleBatchServerElements.ToArray());
                    if (hasRevisionId)
                    {
                        // Revisions are sliced at the same offsets, so batch i of ids lines up
                        // with batch i of revisions.
                        IEnumerable<int> singleBatchSERevisions = revisionIds.ToList().GetRange(batchStartIndex, Math.Min(batchSize, revisionIds.Length - batchStartIndex));
                        batchedSERevisionsToGet.Add(singleBatchSERevisions.ToArray());
                    }
                }
                for (int i = 0; i < batchedServerElementsToGet.Count; i++)
                {
                    int[] serverElementsToGet = batchedServerElementsToGet[i];
                    int[] serverElementsRevToGet = hasRevisionId ? batchedSERevisionsToGet[i] : null;
                    // The task is created cold and captures this iteration's own batch arrays,
                    // since they are declared inside the loop.
                    Task task = new Task(() =>
                    {
                        IServerElementBase[] serverElementGet = null;
                        if (getLatestRevision)
                        {
                            // isChangeProject selects the secondary server only on the
                            // latest-revision path; the revision path below always uses the
                            // primary server.
                            serverElementGet = isChangeProject ? this.mSecondaryPersistenceServer.ServerElements.Get(serverElementsToGet, true, true, true, null, shouldGetUpdateID) : this.mPersistenceServer.ServerElements.Get(serverElementsToGet, true, true, true, null, shouldGetUpdateID);
                        }
                        else if (revisionIds != null)
                        {
                            if (serverElementsRevToGet != null)
                            {
                                serverElementGet = this.mPersistenceServer.ServerElements.GetItems(serverElementsToGet, serverElementsRevToGet, false, true, shouldGetUpdateID);
                            }

                        }
                        // The batch tasks run concurrently, so appends to the shared list are
                        // locked. Batches land in completion order, so the merged array need not
                        // follow the input id order.
                        lock (serverElementGetList)
                        {
                            serverElementGetList.Add(serverElementGet);
                        }
                    });
                    tasks.Add(task);
                }
                // Blocks until the pool has run every batch task.
                CommonUtility.RunTaskPool(tasks, 20).Wait();
                List<IServerElementBase> serverElements = new List<IServerElementBase>();
                foreach (var serverElementGetArr in serverElementGetList)
                {
                    serverElements.AddRange(serverElementGetArr);
                }
                if (rootMetaInfoUniqueItemsServerElementBase == null)
                {
                    // The merged array of all batches becomes the return value.
                    rootMetaInfoUniqueItemsServerElementBase = serverElements.ToArray();
                }
            }
            a = DateTime.Now.Ticks - a;
            DebugLogger.LogInfo("***Time taken to get items for Section: " + new DateTime(a).Minute.ToString() + "mins and "
                            + new DateTime(a).Second.ToString() + "secs and " + new DateTime(a).Millisecond.ToString() + " milliseconds.");
            DebugLogger.LogEnd("SmartDocsRepository", "GetMetaInfoToServerElementBase");
            return rootMetaInfoUniqueItemsServerElementBase;
        }
    }
}
