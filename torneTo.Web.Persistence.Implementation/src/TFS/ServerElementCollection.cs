/*
 * Wraps a work item project (mWiProject) behind the IServerElementCollection interface. Most
 * members delegate to the project and wrap each returned IWorkItem in a ServerElement built from
 * the same project, team field map, user info and collection id. Several lookups and queries also
 * keep those wrappers in mServerElements, keyed by the id's string form, which Count and the
 * enumerators read. Bulk id fetches split ids into chunks, run one task per chunk through
 * CommonUtility.RunTaskPool under a parallelism cap, and then collect results in chunk order. Most
 * members log failures and return an empty or null result, but rethrow errors that mention
 * TF30063.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// Holds the five values needed to build a ServerElement and reuses them for every wrapper it
    /// creates, so all wrappers from one collection share the same project, team field map, user
    /// info and collection id. The only state that changes after construction is the
    /// mServerElements cache.
    /// </summary>
    class ServerElementCollection : IServerElementCollection
    {
        /// <summary>
        /// Every fetch, create, save and query goes through this project, and the same reference is
        /// also handed to each ServerElement.
        /// </summary>
        IWIProject mWiProject;
        /// <summary>
        /// mServerElements maps the decimal string of a work item id (for example "42") to its
        /// wrapper. It is filled by the string indexer, Get(type), GetItems, GetVirtualItems, the
        /// id-array Get overloads, the GetByQuery overloads and Get(Guid). mTeamField is never read
        /// here and is only passed on to each wrapper.
        /// </summary>
        Dictionary<string, IServerElement> mServerElements; Dictionary<string, List<string>> mTeamField;

        /// <summary>
        /// Reference name of the field whose value GetTestCaseStepsFromWebAPI reads as the
        /// serialized test steps.
        /// </summary>
        private const string CONST_VSTS_TCM_STEPS = "Microsoft.VSTS.TCM.Steps";
        private readonly TfsUserInfo mTfsLoggedInUserInfo;
        private readonly string mCollectionId;

        /// <summary>
        /// Starts with an empty cache and stores the other arguments as given, without null checks.
        /// A null project only fails later, when a member uses it.
        /// </summary>
        internal ServerElementCollection(IWIProject wiProject, Dictionary<string, List<string>> teamField, TfsUserInfo tfsLoggedInUserInfo, string collectionId)
        {
            mWiProject = wiProject;
            mServerElements = new Dictionary<string, IServerElement>();
            mTeamField = teamField;
            mTfsLoggedInUserInfo = tfsLoggedInUserInfo;
            mCollectionId = collectionId;
        }

        /// <summary>
        /// Same as the two-argument overload with no default field values.
        /// </summary>
        public OperationResult Create(string elementType)
        {
            return Create(elementType, null);
        }

        /// <summary>
        /// Returns whatever result the project produces for the delete. Exceptions become a Failed
        /// result that carries the exception, except the TF30063 case, which is rethrown. The cache
        /// is not touched, so a deleted item's wrapper stays in mServerElements.
        /// </summary>
        public OperationResult Delete(int id)
        {
            DebugLogger.LogDebug("ServerElementCollection.Delete::Start");

            OperationResult lOpRes = null;

            try
            {
                lOpRes = mWiProject.DeleteWorkItem(id);
            }
            catch (Exception Ex)
            {
                // Rethrow rule repeated across this class: an error whose own message, or whose
                // direct inner exception's message, contains TF30063 leaves the method. In the
                // inner case, the inner exception itself is thrown, so callers see its type rather
                // than the wrapper's.
                if (Ex.Message.Contains("TF30063")) throw;
                if (Ex.InnerException != null && Ex.InnerException.Message.Contains("TF30063")) throw Ex.InnerException;
                DebugLogger.LogDebug(Ex);
                // The failed result has a null message and carries the caught exception for the
                // caller.
                lOpRes = new OperationResult(OperationStatusTypes.Failed, null, Ex);
            }

            DebugLogger.LogDebug("ServerElementCollection.Delete::End");

            return lOpRes;
        }

        /// <summary>
        /// The new work item comes back wrapped inside a Success result's tag. The wrapper is not
        /// stored in mServerElements. Every exception, TF30063 included, is logged and turned into
        /// a Failed result.
        /// </summary>
        public OperationResult Create(string elementType, IDictionary<string, string> defaultValues)
        {
            DebugLogger.LogDebug("ServerElementCollection.Create::Start");

            OperationResult opResult = null;

            try
            {
                IWorkItem wi = mWiProject.CreateNewWorkItem(elementType, defaultValues);

                // A null work item from the project counts as a failure that carries a message but
                // no exception.
                if (wi == null)
                {
                    opResult = new OperationResult(OperationStatusTypes.Failed, "Failed to create work item");
                }
                else
                {
                    DebugLogger.LogDebug("Server element created with Type :" + elementType);
                    // Built with the shared construction values, like every other wrapper in this
                    // class.
                    ServerElement se = new ServerElement(wi, mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId);

                    opResult = new OperationResult(OperationStatusTypes.Success, se);
                }
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);

                opResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogDebug("ServerElementCollection.Create::End");

            return opResult;
        }

        /// <summary>
        /// Identical to the default-values overload except that refreshCache goes to the project
        /// instead of a field map. A null work item and any exception both produce Failed results.
        /// </summary>
        public OperationResult Create(string elementType, bool refreshCache)
        {
            DebugLogger.LogDebug("ServerElementCollection.Create::Start");

            OperationResult opResult = null;

            try
            {
                IWorkItem wi = mWiProject.CreateNewWorkItem(elementType, refreshCache);

                if (wi == null)
                {
                    opResult = new OperationResult(OperationStatusTypes.Failed, "Failed to create work item");
                }
                else
                {
                    DebugLogger.LogDebug("Server element created with Type :" + elementType);
                    ServerElement se = new ServerElement(wi, mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId);

                    opResult = new OperationResult(OperationStatusTypes.Success, se);
                }
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);

                opResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogDebug("ServerElementCollection.Create::End");

            return opResult;
        }

        /// <summary>
        /// Looks up one element by its id string. A cached wrapper is returned without a server
        /// call. Otherwise the id is parsed, fetched and cached. The getter returns null when
        /// nothing is found or when the lookup fails for a reason other than TF30063.
        /// </summary>
        public IServerElementBase this[string id]
        {
            get
            {
                IServerElementBase serverElement = null;

                try
                {
                    // The key must match exactly, so "042" misses the cached "42" entry and goes
                    // to the server, where it parses to 42. It is then cached a second time under
                    // "042".
                    if (mServerElements.ContainsKey(id))
                    {
                        serverElement = mServerElements[id];
                    }
                    else
                    {
                        // Non-numeric or out-of-range text makes int.Parse throw. The catch below
                        // logs that and the getter returns null; for example, "abc" yields null.
                        int lIdInt = int.Parse(id);

                        IList<IWorkItem> wis = mWiProject.GetItems(new int[] { lIdInt });

                        // Only the first returned item is used. A null list, an empty list or a
                        // null first entry leaves the result null and caches nothing.
                        if (wis != null && wis.Count > 0 && wis[0] != null)
                        {
                            IServerElement se = new ServerElement(wis[0], mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId);
                            // Add is used because the ContainsKey check above has just shown that
                            // the key is absent.
                            mServerElements.Add(id, se);

                            serverElement = se;
                        }
                    }
                }
                catch (Exception Ex)
                {
                    if (Ex.Message.Contains("TF30063")) throw;
                    if (Ex.InnerException != null && Ex.InnerException.Message.Contains("TF30063")) throw Ex.InnerException;
                    PersistenceUtility.Log(LogLevel.Error, Ex);
                }

                return serverElement;
            }
        }

        /// <summary>
        /// Fetches every item of the given type. Ids already cached keep their existing wrapper
        /// instance, and only new ids get a wrapper, which is then added to the cache. The result
        /// follows the order the project returns.
        /// </summary>
        public IServerElementBase[] Get(string elementType)
        {
            // Stays empty when nothing matches or when a non-TF30063 error occurs. Any wrappers
            // already added to the cache before the error remain there.
            IServerElementBase[] serverElements = new IServerElementBase[0];

            try
            {
                IList<IWorkItem> wis = mWiProject.GetItems(elementType);

                List<IServerElementBase> lResults = new List<IServerElementBase>();

                if (wis != null && wis.Count > 0)
                {
                    for (int i = 0; i < wis.Count; i++)
                    {
                        // For an id that is already cached, the freshly fetched IWorkItem is
                        // discarded and the older wrapper is returned. Unlike GetItems and
                        // Get(int[]…), this method does not overwrite entries.
                        if (mServerElements.ContainsKey(wis[i].Id.ToString()))
                        {
                            lResults.Add(mServerElements[wis[i].Id.ToString()]);
                        }
                        else
                        {
                            IServerElement se = new ServerElement(wis[i], mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId);
                            mServerElements.Add(wis[i].Id.ToString(), se);
                            lResults.Add(se);
                        }
                    }

                    serverElements = lResults.ToArray();
                }
            }
            catch (Exception Ex)
            {
                if (Ex.Message.Contains("TF30063")) throw;
                if (Ex.InnerException != null && Ex.InnerException.Message.Contains("TF30063")) throw Ex.InnerException;
                PersistenceUtility.Log(LogLevel.Error, Ex);
            }

            return serverElements;
        }

        /// <summary>
        /// Fetches one specific revision and does not read or write the cache. There is no
        /// try/catch, so project errors reach the caller. The result is null when the project
        /// returns no item. GetItemsIndividuallyAsync calls this method once per id.
        /// </summary>
        public IServerElementBase Get(int id, int rev, bool skipWiOfflineVersion, bool anyProject)
        {
            IServerElement serverElement = null;

            IWorkItem wi = mWiProject.GetItem(id, rev, skipWiOfflineVersion, anyProject);

            if (wi != null)
            {
                serverElement = new ServerElement(wi, mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId);
            }

            return serverElement;

        }

        /// <summary>
        /// Fetches ids with their revisions using the fixed column list below. Null items keep a
        /// null slot in the output. Every non-null item replaces any cached wrapper for its id.
        /// There is no try/catch, so errors propagate, which GetItemsInBatchAsync relies on to
        /// observe them through its tasks.
        /// </summary>
        public IServerElementBase[] GetItems(int[] ids, int[] revisions, bool skipWiOfflineVersion, bool anyProject, bool shouldGetUpdateID = true)
        {
            // Column list passed to the project along with the ids and revisions.
            string lQuery = "SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State] FROM WorkItems";

            IList<IWorkItem> wis = mWiProject.GetItems(ids, revisions, skipWiOfflineVersion, anyProject, lQuery, shouldGetUpdateID);

            IWorkItem wi;
            List<IServerElementBase> lResults = new List<IServerElementBase>();
            if (wis != null && wis.Count > 0)
            {
                for (int i = 0; i < wis.Count; i++)
                {
                    wi = wis[i];
                    // The null slot is kept, so the output has one entry per returned item.
                    if (wi == null)
                    {
                        lResults.Add(null);
                        continue;
                    }

                    // The wrapper is built outside the lock, and only the dictionary write is done
                    // inside it. This keeps the locked section short while several chunk tasks run
                    // this method at the same time.
                    IServerElement se = new ServerElement(wi, mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId);
                    // No Concurrency Check is handled in serverElementsDictonary by Lock statement.
                    lock (mServerElements)
                    {
                        if (mServerElements.ContainsKey(wi.Id.ToString()))
                        {
                            // Overwrites with the newer wrapper, so later cache readers see the
                            // data from this fetch.
                            mServerElements[wi.Id.ToString()] = se;
                        }
                        else
                        {
                            mServerElements.Add(wi.Id.ToString(), se);
                        }
                    }

                    lResults.Add(se);
                }
            }

            return lResults.ToArray();
        }

        /// <summary>
        /// Passes the definitions straight to the project and returns its answer. Errors are not
        /// caught.
        /// </summary>
        public bool ValidationForTestApi(List<VirtualWorkItemDefinition> virtualWorkItemDefinition)
        {
            DebugLogger.LogDebug("ServerElementCollection.ValidationForTestApi");
            bool flag;
            flag = mWiProject.ValidationForTestApi(virtualWorkItemDefinition);
            return flag;
        }

        /// <summary>
        /// Same wrap-and-cache pattern as GetItems, for virtual work items. Every exception,
        /// TF30063 included, is logged instead of thrown. Because elements are appended as they are
        /// wrapped, a failure part-way through returns the elements collected up to that point.
        /// </summary>
        public List<IServerElement> GetVirtualItems(VirtualWorkItemDefinition virtualWorkItemDefinition, List<int> WIIds, bool isSkipTestCase = false, DateTimePatternInfo dateTimePatternInfo = null)
        {
            DebugLogger.LogDebug("ServerElementCollection.GetVirtualItems::Start");

            // Returned as-is on error, so it can be empty or partly filled.
            List<IServerElement> serverElements = new List<IServerElement>();
            try
            {
                IList<IWorkItem> wis = mWiProject.GetVirtuaItems(virtualWorkItemDefinition, WIIds, isSkipTestCase, dateTimePatternInfo);

                IWorkItem wi;

                if (wis != null && wis.Count > 0)
                {
                    for (int i = 0; i < wis.Count; i++)
                    {
                        wi = wis[i];
                        if (wi == null)
                        {
                            serverElements.Add(null);
                            continue;
                        }

                        IServerElement se = new ServerElement(wi, mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId);   // No Concurrency Check is handled in serverElementsDictonary by Lock statement.

                        lock (mServerElements)
                        {
                            if (mServerElements.ContainsKey(wi.Id.ToString()))
                            {
                                mServerElements[wi.Id.ToString()] = se;
                            }
                            else
                            {
                                mServerElements.Add(wi.Id.ToString(), se);
                            }
                        }

                        serverElements.Add(se);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ServerElementCollection.GetVirtualItems::End");
            return serverElements;
        }

        /// <summary>
        /// Fetches ids and revisions in chunks of TFSConstants.MAX_CHUNK_SIZE. Each chunk runs
        /// through GetItems on the task pool, and the results are concatenated in chunk order. The
        /// body never awaits and blocks on Wait, so all work is done before the returned task is
        /// handed back. ids and revisions must be non-null and are expected to have equal length.
        /// </summary>
        public async Task<List<IServerElement>> GetItemsInBatchAsync(int[] ids, int[] revisions, bool skipWiOfflineVersion, bool anyProject, bool shouldGetUpdateID = true)
        {
            DebugLogger.LogDebug("ServerElementCollection.GetItemsInBatchAsync::Start");
            List<IServerElement> serverElements = new List<IServerElement>();
            try
            {
                int lThreadPoolMaxRun = TFSConstants.MAX_DEGREE_OF_PARALLELISM;
                List<List<int>> lIdsChunk = new List<List<int>>();
                List<List<int>> lRevisionsChunk = new List<List<int>>();
                int lchunkSize = TFSConstants.MAX_CHUNK_SIZE;

                // Revisions are sliced with the same offsets as ids. For example, with chunk size
                // N and 2N+1 ids, the chunks have N, N and 1 entries. If revisions is shorter,
                // GetRange receives a negative count and throws, which the outer catch logs, and
                // the method returns an empty list.
                for (int i = 0; i < ids.Length; i += lchunkSize)
                {
                    lIdsChunk.Add(ids.ToList().GetRange(i, Math.Min(lchunkSize, ids.Length - i)));
                    lRevisionsChunk.Add(revisions.ToList().GetRange(i, Math.Min(lchunkSize, revisions.Length - i)));
                }

                // Pairs id chunk k with revision chunk k. Zip stops at the shorter sequence.
                var lidRevisionChunk = lIdsChunk.Zip(lRevisionsChunk, (wi, rev) => new { WorkItem = wi, Revision = rev });

                List<Task<IServerElementBase[]>> lTaskCollection = new List<Task<IServerElementBase[]>>();
                foreach (var lst in lidRevisionChunk)
                {
                    try
                    {
                        // The task is created unstarted and handed to CommonUtility.RunTaskPool
                        // with the parallelism cap. The foreach variable lst is a fresh variable
                        // on each iteration, so each task captures its own chunk pair.
                        var lTask = new Task<IServerElementBase[]>(
                            () => GetItems(lst.WorkItem.ToArray(), lst.Revision.ToArray(), skipWiOfflineVersion, anyProject, shouldGetUpdateID)
                        );
                        lTaskCollection.Add(lTask);
                    }
                    catch (Exception Ex)
                    {
                        if (Ex.Message.Contains("TF30063")) throw;
                        if (Ex.InnerException != null && Ex.InnerException.Message.Contains("TF30063")) throw Ex.InnerException;
                        DebugLogger.LogError(Ex);
                    }
                }

                // Results are read in the order the tasks were created, so the output order
                // follows the input chunk order, not completion order.
                CommonUtility.RunTaskPool(lTaskCollection, lThreadPoolMaxRun).Wait();
                foreach (var lTask in lTaskCollection)
                {
                    // If a task faulted, Wait throws an AggregateException. Its InnerException is
                    // the first inner error, so a TF30063 raised inside GetItems is caught by the
                    // inner-message check in the outer catch.
                    lTask.Wait();
                    var lTaskResult = lTask.Result;
                    // Each slot is cast with as, so null slots and any element that does not
                    // implement IServerElement become null entries instead of causing an error.
                    serverElements.AddRange(lTaskResult.Select((serverElementGetItem) => { return serverElementGetItem as IServerElement; }));
                }
            }
            catch (Exception Ex)
            {
                if (Ex.Message.Contains("TF30063")) throw;
                if (Ex.InnerException != null && Ex.InnerException.Message.Contains("TF30063")) throw Ex.InnerException;
                DebugLogger.LogError(Ex);
            }

            DebugLogger.LogDebug("ServerElementCollection.GetItemsInBatchAsync::End");
            return serverElements;
        }

        /// <summary>
        /// Fetches each id/revision pair through a separate Get(id, rev, …) call. Chunks run in
        /// parallel, and the ids within a chunk run one after another. Nothing is cached, missing
        /// items appear as null entries, and there is no try/catch: a faulted chunk surfaces as
        /// AggregateException when it is waited on.
        /// </summary>
        public async Task<IServerElementBase[]> GetItemsIndividuallyAsync(int[] ids, int[] revisions, bool skipWiOfflineVersion,
            bool anyProject)
        {
            var lThreadPoolMaxRun = TFSConstants.MAX_DEGREE_OF_PARALLELISM;
            var wiCount = ids.Length;

            List<int[]> lidChunk = new List<int[]>();
            List<int[]> lrevisionChunk = new List<int[]>();

            var lchunkSize = TFSConstants.MAX_CHUNK_SIZE;

            for (int i = 0; i < wiCount; i += lchunkSize)
            {
                // Both arrays are copied into new lists on every chunk iteration. Slicing is the
                // same as in GetItemsInBatchAsync, so revisions must be at least as long as ids.
                var idList = ids.ToList();
                var revisonList = revisions.ToList();

                IEnumerable<int> idRangeList = idList.GetRange(i, Math.Min(lchunkSize, ids.Length - i));
                IEnumerable<int> revisonRangeList = revisonList.GetRange(i, Math.Min(lchunkSize, revisions.Length - i));
                lidChunk.Add(idRangeList.ToArray());
                lrevisionChunk.Add(revisonRangeList.ToArray());
            }

            var serverElementsGetItem = new List<IServerElementBase>();
            var lTaskCollection = new List<Task<List<IServerElementBase>>>();
            for (int i = 0; i < lidChunk.Count; i++)
            {
                // The chunk arrays are copied into locals inside the loop body. The lambda
                // captures these locals rather than the shared loop variable i, which would
                // already equal lidChunk.Count by the time the tasks run.
                var serverElementsToGet = lidChunk[i];
                var serverRevisionsToGet = lrevisionChunk[i];
                var lTask = new Task<List<IServerElementBase>>(
                    () =>
                    {
                        var results = new List<IServerElementBase>();
                        for (int j = 0; j < serverElementsToGet.Length; j++)
                        {
                            var serverElement = serverElementsToGet[j];
                            // Indexed by the same j as the ids, so this needs a revision chunk at
                            // least as long as the id chunk.
                            var serverRevision = serverRevisionsToGet[j];
                            var serverElementGetItem = Get(serverElement, serverRevision, skipWiOfflineVersion, anyProject);

                            results.Add(serverElementGetItem);
                        }
                        return results;
                    });
                lTaskCollection.Add(lTask);
            }

            CommonUtility.RunTaskPool(lTaskCollection, lThreadPoolMaxRun).Wait();
            // Results are collected in chunk creation order, so the output lines up with the input
            // order.
            for (int i = 0; i < lTaskCollection.Count; i++)
            {
                lTaskCollection[i].Wait();
                var result = lTaskCollection[i].Result;
                serverElementsGetItem.AddRange(result);
            }

            return serverElementsGetItem.ToArray();
        }

        /// <summary>
        /// Shorthand for the main id-array fetch with no store refresh and all flags off.
        /// </summary>
        public IServerElementBase[] Get(int[] ids)
        {
            return Get(ids, false, false, false);
        }

        /// <summary>
        /// Fetches a single id through the array overload. It returns the first slot, which can
        /// itself be null, or null when the array is empty, including after a logged failure.
        /// </summary>
        public IServerElementBase Get(int id, bool skipWiOfflineVersion, bool anyProject, bool getAllLatest, string queryString = null, bool shouldGetUpdateID = true)
        {
            IServerElementBase[] res = Get(new int[] { id }, skipWiOfflineVersion, anyProject, getAllLatest, queryString, shouldGetUpdateID);

            if (res.Length > 0)
            {
                return res[0];
            }

            return null;
        }

        /// <summary>
        /// Main bulk fetch. It does not consult the cache first: every id is fetched in chunks of
        /// 300 with up to 10 tasks at once, each returned item is wrapped, and its cache entry is
        /// overwritten. If getAllLatest is set, the work item store is refreshed before the fetch
        /// and every element is refreshed after it.
        /// </summary>
        public IServerElementBase[] Get(int[] ids, bool skipWiOfflineVersion, bool anyProject, bool getAllLatest, string queryString = null, bool shouldGetUpdateID = true, bool useCacheUpdates = true)
        {
            IServerElementBase[] serverElements = new IServerElementBase[0];
            // For example, 650 ids give chunks of 300, 300 and 50, and at most 10 of those tasks
            // run at the same time.
            int lThreadPoolMaxRun = 10;
            int lFwiChunkSize = 300;
            List<Task<IList<IWorkItem>>> lTaskCollection = new List<Task<IList<IWorkItem>>>();
            List<int[]> lidChunk = new List<int[]>();

            try
            {
                List<IServerElementBase> lassembledServerElements = new List<IServerElementBase>();
                // Copy of the ids used only for the emptiness check. An empty input skips fetching
                // and returns an empty array.
                List<int> lStructIds = new List<int>(ids);

                if (getAllLatest)
                {
                    // Done before the chunk tasks are built, so every chunk reads from the
                    // refreshed store.
                    mWiProject.RefreshWorkItemStore();
                }

                if (lStructIds.Count > 0)
                {
                    for (int i = 0; i < ids.Length; i += lFwiChunkSize)
                    {
                        lidChunk.Add(ids.ToList().GetRange(i, Math.Min(lFwiChunkSize, ids.Length - i)).ToArray());
                    }

                    for (int i = 0; i < lidChunk.Count; i++)
                    {
                        int[] currFwiChunk = lidChunk[i];

                        if (currFwiChunk.Length == 0)
                        {
                            continue;
                        }

                        bool lGetUpdateId = shouldGetUpdateID;
                        Task<IList<IWorkItem>> lTask = new Task<IList<IWorkItem>>(
                            () =>
                            {
                                // currFwiChunk is declared inside the loop body, so each task
                                // captures its own slice.
                                var serverElemGetItems = mWiProject.GetItems(currFwiChunk, skipWiOfflineVersion, anyProject, queryString, shouldGetUpdateID, useCacheUpdates);

                                if (lGetUpdateId)
                                {
                                    var res = new List<Tuple<int, int?, DateTime?>>();
                                    for (int j = 0; j < currFwiChunk.Length; j++)
                                    {
                                        res.Add(new Tuple<int, int?, DateTime?>(currFwiChunk[j], null, null));
                                    }
                                }
                                return serverElemGetItems;
                            });
                        lTaskCollection.Add(lTask);
                    }

                    CommonUtility.RunTaskPool(lTaskCollection, lThreadPoolMaxRun).Wait();

                    // Collection follows chunk order. A chunk whose list is null or empty adds
                    // nothing, and null items keep a null slot.
                    for (int j = 0; j < lTaskCollection.Count; j++)
                    {
                        lTaskCollection[j].Wait();
                        var lIList = lTaskCollection[j].Result;

                        IWorkItem wi = null;
                        if (lIList != null && lIList.Count > 0)
                        {
                            for (int i = 0; i < lIList.Count; i++)
                            {
                                wi = lIList[i];
                                if (wi == null)
                                {
                                    lassembledServerElements.Add(null);
                                    continue;
                                }

                                IServerElement se = new ServerElement(wi, mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId);
                                // No Concurrency Check is handled in serverElementsDictonary by Lock statement.
                                lock (mServerElements)
                                {
                                    if (mServerElements.ContainsKey(wi.Id.ToString()))
                                    {
                                        mServerElements[wi.Id.ToString()] = se;
                                    }
                                    else
                                    {
                                        mServerElements.Add(wi.Id.ToString(), se);
                                    }
                                }
                                lassembledServerElements.Add(se);
                            }
                        }
                    }
                }

                // Second parallel pass under the same cap of 10 that calls Refresh on each
                // non-null wrapper. The foreach variable is per-iteration, so each task refreshes
                // its own element. All refreshes finish before the array is built.
                if (getAllLatest)
                {
                    List<Task> lTaskList = new List<Task>();
                    foreach (var elementBase in lassembledServerElements)
                    {
                        if (elementBase != null)
                        {
                            Task lTask = new Task(
                                () =>
                                {
                                    elementBase.Refresh();
                                });
                            lTaskList.Add(lTask);
                        }
                    }

                    CommonUtility.RunTaskPool(lTaskList, lThreadPoolMaxRun).Wait();
                }

                // Assigned only after both passes complete. Any non-TF30063 error along the way
                // leaves the method returning an empty array, even if some chunks succeeded and
                // were already cached.
                serverElements = lassembledServerElements.ToArray();
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("TF30063")) throw;
                if (ex.InnerException != null && ex.InnerException.Message.Contains("TF30063")) throw ex.InnerException;
                PersistenceUtility.Log(LogLevel.Error, ex);
            }
            return serverElements;
        }

        /// <summary>
        /// Fetches ids as of a point in time. Unless getAllLatest is set, cached wrappers are
        /// returned first and only the uncached ids are queried. For example, for ids [5, 7, 9]
        /// with 7 cached, the result is 7's cached wrapper followed by the fetched 5 and 9 in the
        /// order the project returns them.
        /// </summary>
        public IServerElementBase[] Get(int[] ids, bool skipWiOfflineVersion, bool getAllLatest, DateTime asOf, bool shouldGetUpdateID = true, bool useCacheUpdates = true, bool fromBaseline = false)
        {
            IServerElementBase[] serverElements = new IServerElementBase[0];

            try
            {
                List<IServerElementBase> lResults = new List<IServerElementBase>();
                List<int> lNewIds = new List<int>(ids);
                IWorkItem wi = null;

                if (!getAllLatest)
                {
                    for (int i = 0; i < ids.Length; i++)
                    {
                        if (mServerElements.ContainsKey(ids[i].ToString()))
                        {
                            lResults.Add(mServerElements[ids[i].ToString()]);
                            // Remove drops only the first matching occurrence, so a duplicated
                            // cached id is added twice and removed twice, leaving no fetch for it.
                            lNewIds.Remove(ids[i]);
                        }
                    }
                }

                if (lNewIds.Count > 0)
                {
                    // This overload's column list also includes the team project field.
                    string lStrQuery = "SELECT [System.Id], [System.WorkItemType], [System.State], [System.AssignedTo], [System.Title], [System.TeamProject] FROM WorkItems";

                    // The work items are read from the OperationResult's Tag. If the Tag is not a
                    // List<IWorkItem>, wis is null and nothing is fetched or added.
                    List<IWorkItem> wis = mWiProject.GetWorkItemsByQuery(lNewIds.ToArray(), lStrQuery, asOf, skipWiOfflineVersion, shouldGetUpdateID, useCacheUpdates, fromBaseline).Tag as List<IWorkItem>;

                    if (wis != null && wis.Count > 0)
                    {
                        for (int i = 0; i < wis.Count; i++)
                        {
                            wi = wis[i];
                            if (wi == null)
                            {
                                lResults.Add(null);
                                continue;
                            }

                            // A per-item catch, so one wrapper that fails to build is logged and
                            // skipped. Unlike a null item, it leaves no slot in the output.
                            try
                            {
                                IServerElement se = new ServerElement(wi, mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId);
                                lock (mServerElements)
                                {
                                    if (mServerElements.ContainsKey(wi.Id.ToString()))
                                    {
                                        mServerElements[wi.Id.ToString()] = se;
                                    }
                                    else
                                    {
                                        mServerElements.Add(wi.Id.ToString(), se);
                                    }
                                }

                                lResults.Add(se);
                            }
                            catch (Exception ex)
                            {
                                PersistenceUtility.Log(LogLevel.Error, ex);
                            }
                        }
                    }
                }

                serverElements = lResults.ToArray();
            }
            catch (Exception Ex)
            {
                if (Ex.Message.Contains("TF30063")) throw;
                if (Ex.InnerException != null && Ex.InnerException.Message.Contains("TF30063")) throw Ex.InnerException;
                PersistenceUtility.Log(LogLevel.Error, Ex);
            }

            return serverElements;
        }

        /// <summary>
        /// Passes the id/date tuples and cache flag straight to the project.
        /// </summary>
        public UpdateInfoCollection GetWorkItemsUpdateByAsOfDate(List<Tuple<int, DateTime, int?, DateTime?>> workItemInfo, bool useCacheUpdates)
        {
            return mWiProject.GetWorkItemsUpdateByAsOfDate(workItemInfo, useCacheUpdates);
        }

        /// <summary>
        /// Runs a flat query after substituting the project name. Results are not cached, null
        /// items keep a null slot, and every exception, TF30063 included, is logged and gives an
        /// empty array. A null queryString fails at Replace and ends up in that catch.
        /// </summary>
        public IServerElementBase[] GetByFlatQuery(string queryString, bool shouldGetUpdateID = true)
        {
            DebugLogger.LogStart("ServerElement", "GetByFlatQuery");

            IServerElementBase[] serverElements = new IServerElementBase[0];
            // Timing covers the whole call and is logged whether or not the query succeeded.
            Stopwatch lStopWatch = new Stopwatch();
            lStopWatch.Start();

            try
            {
                // Replace is ordinal and case-sensitive, so "@project" is substituted everywhere
                // it appears, while "@Project" is left unchanged.
                queryString = queryString.Replace("@project", mWiProject.Name);
                List<IServerElementBase> lResults = new List<IServerElementBase>();
                List<IWorkItem> wis = mWiProject.RunFlatQuery(queryString, shouldGetUpdateID);
                if (wis == null)
                {
                    DebugLogger.LogDebug("workItems == null");
                }

                IWorkItem wi = null;
                if (wis != null && wis.Count > 0)
                {
                    for (int i = 0; i < wis.Count; i++)
                    {
                        wi = wis[i];
                        if (wi == null)
                        {
                            lResults.Add(null);
                            continue;
                        }

                        IServerElement se = new ServerElement(wi, mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId);

                        lResults.Add(se);
                    }
                }

                serverElements = lResults.ToArray();
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }

            lStopWatch.Stop();
            DebugLogger.LogInfo("Time taken to fetch Workitems with flat query is :" + lStopWatch.Elapsed.ToString());
            DebugLogger.LogEnd("ServerElement", "GetByFlatQuery");

            return serverElements;
        }
        /// <summary>
        /// Runs a query string and wraps the results. isCache decides whether each wrapper
        /// overwrites its cache entry. With isCache false, the cache is left unchanged. top is
        /// passed through to the project as given. Non-TF30063 failures give an empty array.
        /// </summary>
        public IServerElementBase[] GetByQuery(string queryString, bool transformToList = true, bool isCache = true, int top = 0, bool shouldGetUpdateID = true, bool useCacheUpdates = true)
        {
            IServerElementBase[] serverElements = new IServerElementBase[0];

            try
            {
                List<IServerElementBase> lResults = new List<IServerElementBase>();
                IList<IWorkItem> wis = mWiProject.GetWorkItemsByQuery(queryString, transformToList, top, shouldGetUpdateID, useCacheUpdates);
                IWorkItem wi = null;

                if (wis != null && wis.Count > 0)
                {
                    for (int i = 0; i < wis.Count; i++)
                    {
                        wi = wis[i];
                        if (wi == null)
                        {
                            lResults.Add(null);
                            continue;
                        }

                        IServerElement se = new ServerElement(wi, mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId);

                        // These cache writes are not done under the lock that GetItems and the
                        // id-array Get overloads use.
                        if (isCache)
                        {
                            if (mServerElements.ContainsKey(wi.Id.ToString()))
                            {
                                mServerElements[wi.Id.ToString()] = se;
                            }
                            else
                            {
                                mServerElements.Add(wi.Id.ToString(), se);
                            }
                        }

                        lResults.Add(se);
                    }
                }

                serverElements = lResults.ToArray();
            }
            catch (Exception Ex)
            {
                if (Ex.Message.Contains("TF30063")) throw;
                if (Ex.InnerException != null && Ex.InnerException.Message.Contains("TF30063")) throw Ex.InnerException;
                PersistenceUtility.Log(LogLevel.Error, Ex);
            }

            return serverElements;
        }

        /// <summary>
        /// Asks the project to classify the query string. A non-TF30063 failure is logged and
        /// returns WiQueryType.Unknown.
        /// </summary>
        public WiQueryType GetQueryType(string queryString)
        {
            WiQueryType wiQueryType = WiQueryType.Unknown;

            try
            {
                wiQueryType = mWiProject.GetQueryType(queryString);
            }
            catch (Exception Ex)
            {
                if (Ex.Message.Contains("TF30063")) throw;
                if (Ex.InnerException != null && Ex.InnerException.Message.Contains("TF30063")) throw Ex.InnerException;
                PersistenceUtility.Log(LogLevel.Error, Ex);
            }

            return wiQueryType;
        }

        /// <summary>
        /// Query with an id list passed as a string. Unlike the other GetByQuery overload, every
        /// non-null result is cached unconditionally, overwriting older wrappers.
        /// </summary>
        public IServerElementBase[] GetByQuery(string queryString, string ids, bool transformToList = true)
        {
            IServerElementBase[] serverElements = new IServerElementBase[0];
            try
            {
                List<IServerElementBase> lResults = new List<IServerElementBase>();
                IList<IWorkItem> wis = mWiProject.GetWorkItemsByQuery(queryString, ids, transformToList);
                IWorkItem wi = null;



                if (wis != null && wis.Count > 0)
                {
                    for (int i = 0; i < wis.Count; i++)
                    {
                        wi = wis[i];
                        if (wi == null)
                        {
                            lResults.Add(null);
                            continue;
                        }

                        IServerElement se = new ServerElement(wi, mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId);

                        if (mServerElements.ContainsKey(wi.Id.ToString()))
                        {
                            mServerElements[wi.Id.ToString()] = se;
                        }
                        else
                        {
                            mServerElements.Add(wi.Id.ToString(), se);
                        }

                        lResults.Add(se);
                    }
                }

                serverElements = lResults.ToArray();
            }
            catch (Exception Ex)
            {
                if (Ex.Message.Contains("TF30063")) throw;
                if (Ex.InnerException != null && Ex.InnerException.Message.Contains("TF30063")) throw Ex.InnerException;
                PersistenceUtility.Log(LogLevel.Error, Ex);
            }

            return serverElements;
        }

        /// <summary>
        /// A null or empty query returns ValidationFailure without calling the project. Otherwise
        /// each non-null link detail is wrapped; nulls are dropped, not kept as slots. The result
        /// is Success with a possibly empty list.
        /// </summary>
        public OperationResult GetWorkItemLinkInfo(string queryString)
        {
            if (string.IsNullOrEmpty(queryString))
            {
                return new OperationResult(OperationStatusTypes.ValidationFailure);
            }

            OperationResult opRes;
            try
            {
                List<IWorkItemLinkDetail> lLinkDetails = mWiProject.GetWorkItemLinkInfo(queryString);
                List<IServerElementLinkDetail> lLinks = new List<IServerElementLinkDetail>();

                if (lLinkDetails != null && lLinkDetails.Count > 0)
                {
                    IWorkItemLinkDetail lLinkInfo = null;
                    for (int i = 0; i < lLinkDetails.Count; i++)
                    {
                        lLinkInfo = lLinkDetails[i];
                        if (lLinkInfo != null)
                        {
                            lLinks.Add(new ServerElementLinkDetail(lLinkInfo));
                        }
                    }
                }

                opRes = new OperationResult(OperationStatusTypes.Success, lLinks);
            }
            catch (Exception Ex)
            {
                if (Ex.Message.Contains("TF30063")) throw;
                if (Ex.InnerException != null && Ex.InnerException.Message.Contains("TF30063")) throw Ex.InnerException;
                DebugLogger.LogDebug(Ex);
                // Here the exception is passed as the single extra argument, unlike Delete, which
                // passes a null message and the exception.
                opRes = new OperationResult(OperationStatusTypes.Failed, Ex);
            }

            return opRes;
        }

        /// <summary>
        /// Fetches links for id/revision pairs. Both arrays must be non-null and non-empty and have
        /// equal length. For example, ids [1, 2] with revisions [3] returns ValidationFailure
        /// before any server call.
        /// </summary>
        public OperationResult GetWorkItemLinks(int[] ids, int[] revisions)
        {
            DebugLogger.LogStart("ServerElement", "GetWorkItemLinks");

            OperationResult opRes;

            if (ids == null || revisions == null || ids.Count() == 0 || ids.Count() != revisions.Count())
            {
                opRes = new OperationResult(OperationStatusTypes.ValidationFailure, "invalid parameter");
                return opRes;
            }

            try
            {
                // Link details are wrapped the same way as in GetWorkItemLinkInfo, with null
                // entries skipped.
                IList<IWorkItemLinkDetail> lLinkDetails = mWiProject.GetWorkitemLinks(ids, revisions);
                List<IServerElementLinkDetail> lLinks = new List<IServerElementLinkDetail>();

                if (lLinkDetails != null && lLinkDetails.Count > 0)
                {
                    IWorkItemLinkDetail lLinkInfo = null;
                    for (int i = 0; i < lLinkDetails.Count; i++)
                    {
                        lLinkInfo = lLinkDetails[i];
                        if (lLinkInfo != null)
                        {
                            lLinks.Add(new ServerElementLinkDetail(lLinkInfo));
                        }
                    }
                }

                opRes = new OperationResult(OperationStatusTypes.Success, lLinks);
            }
            catch (Exception Ex)
            {
                if (Ex.Message.Contains("TF30063")) throw;
                if (Ex.InnerException != null && Ex.InnerException.Message.Contains("TF30063")) throw Ex.InnerException;
                DebugLogger.LogDebug(Ex);
                opRes = new OperationResult(OperationStatusTypes.Failed, Ex);
            }

            return opRes;
        }

        /// <summary>
        /// Unlike the matrix and test helpers below, this one logs a failure and then rethrows it,
        /// so callers never receive a null caused by an error.
        /// </summary>
        public TraceabilityGridDataSource GetTraceabilityGridDataSource(TraceabilityMatrixQueryTypeField tmCustomField)
        {
            TraceabilityGridDataSource dataSource = null;

            try
            {
                dataSource = mWiProject.GetTraceabilityDataSource(tmCustomField);
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
                throw ex;
            }

            return dataSource;
        }

        /// <summary>
        /// this property will let user know that it is git project or not
        /// </summary>
        public bool IsGitProject { get { return mWiProject.IsGitProject; } }

        /// <summary>
        /// Overload for the custom-fields form. Same log-then-rethrow behavior as the query-type
        /// overload.
        /// </summary>
        public TraceabilityGridDataSource GetTraceabilityGridDataSource(TraceabilityMatrixCustomeFields tmCustomeFields)
        {
            TraceabilityGridDataSource dataSource = null;

            try
            {
                dataSource = mWiProject.GetTraceabilityDataSource(tmCustomeFields);
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
                throw ex;
            }

            return dataSource;
        }

        /// <summary>
        /// Builds a horizontal matrix from field definitions and formatting options. Failures are
        /// logged and return null, so a null result can mean either an error or that the project
        /// returned null.
        /// </summary>
        public HorizontalMatrixDataSource GetHorizontalMatrixDataSource(List<HorizontalMatrixCustomField> hmCustomFields, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            HorizontalMatrixDataSource dataSource = null;

            try
            {
                dataSource = mWiProject.GetHorizontalMatrixDataSource(hmCustomFields, dateTimeFormat, tzoffset, isTimeStampShow);
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }

            return dataSource;
        }

        /// <summary>
        /// Test-reporting variant with the same arguments and the same log-and-return-null
        /// handling.
        /// </summary>
        public HorizontalMatrixDataSource GetHorizontalMatrixTestReporting(List<HorizontalMatrixCustomField> hmCustomFields, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            HorizontalMatrixDataSource dataSource = null;

            try
            {
                dataSource = mWiProject.GetHorizontalMatrixTestReporting(hmCustomFields, dateTimeFormat, tzoffset, isTimeStampShow);
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }

            return dataSource;
        }

        /// <summary>
        /// Returns the plan's suites as a tree, or null after a logged failure.
        /// </summary>
        public List<ItemHierarchy> GetTestSuitesByPlanId(int planId)
        {
            List<ItemHierarchy> dataSource = null;

            try
            {
                dataSource = mWiProject.GetSuitesAsTreeViewByPlanId(planId);
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }

            return dataSource;
        }

        /// <summary>
        /// Starts from a Failed result, so an exception produces Failed with no exception object
        /// attached, while a normal call returns the project's own result.
        /// </summary>
        public OperationResult CopyTestPlan(CopyTestPlanParam copyTestPlanParam)
        {
            DebugLogger.LogStart("ServerElementCollection", "CopyTestPlan");

            OperationResult dataSource = new OperationResult(OperationStatusTypes.Failed);

            try
            {
                dataSource = mWiProject.CopyTestPlan(copyTestPlanParam);
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }
            DebugLogger.LogEnd("ServerElementCollection", "CopyTestPlan");


            return dataSource;
        }

        /// <summary>
        /// Reads the organization-level test configuration. It returns null after a logged failure.
        /// </summary>
        public TestRunInputParameter GetTestApiConfigurationofOrganization()
        {
            DebugLogger.LogStart("ServerElementCollection", "GetTestApiConfigurationofOrganization");

            TestRunInputParameter testRunInputParameter = null;

            try
            {
                testRunInputParameter = mWiProject.GetTestApiConfigurationofOrganization();
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }
            DebugLogger.LogEnd("ServerElementCollection", "GetTestApiConfigurationofOrganization");


            return testRunInputParameter;
        }

        /// <summary>
        /// Query-type overload of the horizontal matrix. It returns null after a logged failure.
        /// </summary>
        public HorizontalMatrixDataSource GetHorizontalMatrixDataSource(HorizontalMatrixQueryTypeField hmQueryTypeField, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            HorizontalMatrixDataSource matrixDataSource = null;

            try
            {
                matrixDataSource = mWiProject.GetHorizontalMatrixDataSource(hmQueryTypeField, dateTimeFormat, tzoffset, isTimeStampShow);
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }
            return matrixDataSource;
        }

        /// <summary>
        /// Same as the previous overload, with a SmartDocsFile also passed to the project.
        /// </summary>
        public HorizontalMatrixDataSource GetHorizontalMatrixDataSource(HorizontalMatrixQueryTypeField hmQueryTypeField, SmartDocsFile smartDocsFile, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            HorizontalMatrixDataSource matrixDataSource = null;

            try
            {
                matrixDataSource = mWiProject.GetHorizontalMatrixDataSource(hmQueryTypeField, smartDocsFile, dateTimeFormat, tzoffset, isTimeStampShow);
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }
            return matrixDataSource;
        }

        #region TestStepAttachment
        /// <summary>
        /// Fetches one attachment's content by run, result and attachment id. It returns null after
        /// a logged failure.
        /// </summary>
        public AttachmentInfo GetTestResultAttachmentContent(int runId, int resultId, int attachmentId)
        {
            AttachmentInfo attachmentInfo = null;

            try
            {
                attachmentInfo = mWiProject.GetTestResultAttachmentContent(runId, resultId, attachmentId);
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }

            return attachmentInfo;
        }
        #endregion TestStepAttachment

        /// <summary>
        /// Query-based matrix variant. Start and end are logged at info level even when the call
        /// fails.
        /// </summary>
        public HorizontalMatrixDataSource GetHorizontalMatrixQueryBasedTypeDataSource(List<HorizontalMatrixQueryBasedTypeField> hmQueryTypeFields, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            HorizontalMatrixDataSource matrixDataSource = null;

            DebugLogger.LogInfo("ServerElementCollection.GetHorizontalMatrixQueryBasedTypeDataSource() Start");
            try
            {
                matrixDataSource = mWiProject.GetHorizontalMatrixQueryBasedTypeDataSource(hmQueryTypeFields, dateTimeFormat, tzoffset, isTimeStampShow);
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }

            DebugLogger.LogInfo("ServerElementCollection.GetHorizontalMatrixQueryBasedTypeDataSource() End");

            return matrixDataSource;
        }

        /// <summary>
        /// Reads the project's TestConfiguration property inside a try, so an error raised while
        /// getting the property is logged and returned as null.
        /// </summary>
        public List<TestConfigurationInfo> GetTestConfigurations()
        {
            List<TestConfigurationInfo> testConfigurations = null;

            try
            {
                testConfigurations = mWiProject.TestConfiguration;
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }

            return testConfigurations;
        }

        /// <summary>
        /// Returns the project's configuration models, or null after a logged failure.
        /// </summary>
        public List<TestConfigModel> GetTestConfigurationModels()
        {
            List<TestConfigModel> testConfigurations = null;

            try
            {
                testConfigurations = mWiProject.GetTestConfigurationModels();
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }

            return testConfigurations;
        }

        /// <summary>
        /// Lists the work item type names in the given category, or null after a logged failure.
        /// </summary>
        public List<string> GetCategorySpecificWorkItemTypes(string category)
        {
            List<string> categorySpecificWIType = null;

            try
            {
                categorySpecificWIType = mWiProject.GetCategorySpecificWorkItemTypes(category);
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }

            return categorySpecificWIType;
        }

        /// <summary>
        /// Returns the project's link type ends directly, without a try/catch.
        /// </summary>
        public List<LinkTypeInfo> GetAllLinkTypesDefinition()
        {
            return mWiProject.WorkItemLinkTypeEnds;
        }

        /// <summary>
        /// Passes every fetch flag and the optional revision list through to the project. It
        /// returns null after a logged failure.
        /// </summary>
        public TestCaseDetailedCollection GetTestCaseDetailsFromTestProject(List<int> testCaseIds, bool fetchTestResults, bool fetchTestCaseSteps, bool fetchSubSharedSteps = false, bool fetchParameterValues = false, bool fetchDetailedResult = false, List<int> revIds = null)
        {
            TestCaseDetailedCollection testCaseResultCollection = null;

            try
            {
                testCaseResultCollection = mWiProject.GetTestCaseDetailsFromTestProject(testCaseIds, fetchTestResults, fetchTestCaseSteps, fetchSubSharedSteps, fetchParameterValues, fetchDetailedResult, revIds);
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }

            return testCaseResultCollection;
        }

        /// <summary>
        /// Combines two fetches for the same test case and revision. Title, ids, results and steps
        /// come from GetTestStep, and parameter values come from the first fetch when it has them.
        /// There is no try/catch, and GetTestStep must return non-null, since its Title is read
        /// unconditionally.
        /// </summary>
        public TestCaseDetailedInfo GetTestCaseSteps(int testCaseID, int revisionID = -1)
        {
            TestCaseDetailedInfo testCaseDetailedInfo = mWiProject.GetTestCaseStepsFromTestProject(testCaseID, revisionID);
            TestCaseDetailedInfo testCaseDetailedInfoWithTestCaseStepResult = mWiProject.GetTestStep(testCaseID, revisionID, false);

            TestCaseDetailedInfo testCaseDetailedInfoWithAll = new TestCaseDetailedInfo();
            testCaseDetailedInfoWithAll.Title = testCaseDetailedInfoWithTestCaseStepResult.Title;
            testCaseDetailedInfoWithAll.RevisionID = testCaseDetailedInfoWithTestCaseStepResult.RevisionID;
            testCaseDetailedInfoWithAll.TestCaseID = testCaseDetailedInfoWithTestCaseStepResult.TestCaseID;
            testCaseDetailedInfoWithAll.TestCaseResults = testCaseDetailedInfoWithTestCaseStepResult.TestCaseResults;
            testCaseDetailedInfoWithAll.Steps = testCaseDetailedInfoWithTestCaseStepResult.Steps;

            // The first fetch may be null. In that case ParameterValues is left as the new
            // object's default.
            if (testCaseDetailedInfo != null && testCaseDetailedInfo.ParameterValues != null)
            {
                testCaseDetailedInfoWithAll.ParameterValues = testCaseDetailedInfo.ParameterValues;
            }
            return testCaseDetailedInfoWithAll;
        }

        /// <summary>
        /// Reads the serialized steps from the element's CONST_VSTS_TCM_STEPS property and has the
        /// project parse them. It returns null when the element does not have that property.
        /// </summary>
        public TestCaseDetailedInfo GetTestCaseStepsFromWebAPI(IServerElement element)
        {
            TestCaseDetailedInfo testCaseDetailedInfo = null;
            if (element.Properties.Contains(CONST_VSTS_TCM_STEPS))
            {
                //Getting Properties value of all Test Steps
                string testStepsPropertyValue = ((element.Properties[CONST_VSTS_TCM_STEPS].Value).ToString());
                testCaseDetailedInfo = mWiProject.GetTestCaseStepsFromTestProjectWebAPI(testStepsPropertyValue);
            }
            return testCaseDetailedInfo;
        }

        /// <summary>
        /// Passes the ids, revisions and flag straight through, with no error handling.
        /// </summary>
        public TestCaseDetailedCollection GetTestCaseCollection(List<int> testCaseId, List<int> revisionId, bool fetchSubSharedSteps = false)
        {
            return mWiProject.GetTestCaseCollectionFromTestProject(testCaseId, revisionId, fetchSubSharedSteps);
        }

        /// <summary>
        /// Fetches shared-step details for the given ids. It returns null after a logged failure.
        /// </summary>
        public TestCaseDetailedCollection GetSharedStepsCollection(List<int> wiIDs)
        {
            TestCaseDetailedCollection testCaseDetailedCollection = null;
            try
            {
                testCaseDetailedCollection = mWiProject.GetSharedStepsDetailFromTestProject(wiIDs);
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }

            return testCaseDetailedCollection;
        }

        /// <summary>
        /// Runs a saved query by id. Results are wrapped and cached, with null items kept as null
        /// slots. Items are read only when the query result's IsTree has a value; otherwise the
        /// method returns an empty array even if work items are present.
        /// </summary>
        public IServerElementBase[] Get(Guid queryId, bool transformToList, bool runQueryIfExistInCurrentProject = false, string teamId = null, bool shouldGetUpdateID = true, bool useCacheUpdates = true)
        {
            IServerElementBase[] serverElements = new IServerElementBase[0];

            try
            {
                List<IServerElementBase> lResults = new List<IServerElementBase>();
                IWIQueryResult lWIQueryResult = mWiProject.GetWorkItemsByQuery(queryId, transformToList, runQueryIfExistInCurrentProject, teamId, shouldGetUpdateID, useCacheUpdates);

                if (lWIQueryResult != null)
                {
                    IWorkItem wi;
                    if (lWIQueryResult.IsTree.HasValue)
                    {
                        WrapperCollection<IWorkItem> wis = lWIQueryResult.WorkItems;
                        if (wis != null && wis.Count > 0)
                        {
                            for (int i = 0; i < wis.Count; i++)
                            {
                                wi = wis[i];
                                if (wi == null)
                                {
                                    lResults.Add(null);
                                    continue;
                                }

                                IServerElement se = new ServerElement(wi, mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId);

                                // Cache writes here are not done under the lock.
                                if (mServerElements.ContainsKey(wi.Id.ToString()))
                                {
                                    mServerElements[wi.Id.ToString()] = se;
                                }
                                else
                                {
                                    mServerElements.Add(wi.Id.ToString(), se);
                                }
                                lResults.Add(se);
                            }
                        }
                    }
                }

                serverElements = lResults.ToArray();
            }
            catch (Exception Ex)
            {
                if (Ex.Message.Contains("TF30063")) throw;
                if (Ex.InnerException != null && Ex.InnerException.Message.Contains("TF30063")) throw Ex.InnerException;
                PersistenceUtility.Log(LogLevel.Error, Ex);
            }

            return serverElements;
        }

        /// <summary>
        /// Passes the refresh flag to the project without error handling.
        /// </summary>
        public void UpdateWiFields(bool isRefresh)
        {
            mWiProject.UpdateWiFields(isRefresh);
        }

        /// <summary>
        /// Returns the type's definition wrapped in a ServerElementDefinition, or null when the
        /// project has none. The lookup time and the null outcome are logged.
        /// </summary>
        public IServerElementDefinition GetDefinition(string workItemType)
        {
            DebugLogger.LogDebug("ServerElementCollection.GetDefinition: START wiType:" + workItemType);

            Stopwatch sw = Stopwatch.StartNew();

            IWorkItemDefinition wiDef = mWiProject.GetWorkItemDefinition(workItemType);
            IServerElementDefinition seDef = null;
            if (wiDef != null)
            {
                seDef = new ServerElementDefinition(wiDef);
            }
            bool isNull = wiDef == null;
            sw.Stop();
            DebugLogger.LogDebug("ServerElementCollection.GetDefinition: END wiDefIsNull:" + isNull + ", time:" + sw.Elapsed);

            return seDef;
        }

        /// <summary>
        /// Validates each element and submits only the valid ones in one project batch. Each result
        /// is then mapped back to its wrapper, which is updated with the saved work item. Invalid
        /// elements are logged field by field and get no result entry, so the returned array can be
        /// shorter than the input.
        /// </summary>
        public OperationResult[] BatchSave(List<IServerElement> serverElements, bool shouldGetUpdateId = true)
        {
            DebugLogger.LogDebug("ServerElementCollection.BatchSave::Start");
            List<IWorkItem> workItemsList = new List<IWorkItem>();
            List<OperationResult> resList = new List<OperationResult>();
            // The foreach declares ServerElement, so each item is cast. An IServerElement of
            // another type throws InvalidCastException, which is not caught here.
            foreach (ServerElement serverElement in serverElements)
            {
                if (serverElement != null)
                {
                    // Only a non-empty IList counts as a failure. A null result, or a result that
                    // is not a list, treats the element as valid.
                    var validateRes = serverElement.Validate() as IList<IServerElementProperty>;
                    if (validateRes != null && validateRes.Count > 0)
                    {
                        // Validation failed, log invalid fields if available
                        DebugLogger.LogError(string.Format("Validation failed for WorkItem Id: {0}. Invalid fields count: {1}.", serverElement.Id, validateRes.Count));
                        foreach (var invalidField in validateRes)
                        {
                            try
                            {
                                // Each field is logged inside its own try, so one field that
                                // throws while being formatted does not stop the others from being
                                // logged or the batch from continuing.
                                var valueStr = (invalidField != null && invalidField.Value != null) ? invalidField.Value.ToString() : "<null>";

                                DebugLogger.LogError(string.Format(
                                    " - Field '{0}' ({1}) | Required: {2} | Editable: {3} | Status: {4} | Value: {5}",
                                    invalidField != null ? invalidField.Name : null,
                                    invalidField != null ? invalidField.ReferenceName : null,
                                    invalidField != null ? invalidField.IsRequired : (bool?)null,
                                    invalidField != null ? invalidField.IsEditable : (bool?)null,
                                    invalidField != null ? invalidField.Status : null,
                                    valueStr));
                            }
                            catch (Exception ex)
                            {
                                DebugLogger.LogError(ex);
                            }
                        }
                        continue;
                    }
                    IWorkItem workItem = serverElement.WorkItem;
                    workItemsList.Add(workItem);
                }
            }

            OperationResult[] res = mWiProject.BatchSave(workItemsList, shouldGetUpdateId);
            // Picks unsaved elements (Id 0) that were actually submitted, in input order. Contains
            // compares against the submitted work items, so invalid unsaved elements are excluded.
            List<IServerElement> servElementsWithZeroId = serverElements.FindAll(se => se != null && se.Id == 0 && workItemsList.Contains(((ServerElement)se).WorkItem));
            foreach (OperationResult opRes in res)
            {
                IWorkItem workItem = opRes.Tag as IWorkItem;
                if (workItem != null)
                {
                    IServerElement serverElement = null;
                    if (servElementsWithZeroId.Count > 0)
                    {
                        // Results with id 0 are paired by position. For example, with inputs
                        // [A(0), B(12), C(0)], the first id-0 result goes to A, the next to C, and
                        // a result with id 12 is matched by id to B.
                        if (workItem.Id == 0)
                        {
                            serverElement = servElementsWithZeroId[0];
                            servElementsWithZeroId.RemoveAt(0);
                        }
                        else
                        {
                            serverElement = serverElements.Find(se => se != null && se.Id == workItem.Id);
                        }
                    }
                    else
                    {
                        serverElement = serverElements.Find(se => se != null && se.Id == workItem.Id);
                    }
                    // Results without a tagged work item, or with no matching element, are
                    // dropped.
                    if (serverElement != null)
                    {
                        serverElement.UpdateWorkItem(workItem);
                        // A success result carries only the wrapper. Other statuses also carry the
                        // project's exception object.
                        resList.Add(opRes.OperationStatus == OperationStatusTypes.Success ? new OperationResult(opRes.OperationStatus, serverElement) : new OperationResult(opRes.OperationStatus, serverElement, opRes.ExceptionObject));
                    }
                }
            }
            DebugLogger.LogDebug("ServerElementCollection.BatchSave::End");
            return resList.ToArray();
        }

        /// <summary>
        /// Same as the default-values overload with no default field values.
        /// </summary>
        public List<OperationResult> BatchCreate(List<string> elementTypes)
        {
            return BatchCreate(elementTypes, null);
        }

        /// <summary>
        /// Creates one work item per type name in a single project call and maps each result. A
        /// work item becomes a Success wrapper. A failure with no work item is passed through or
        /// replaced by a generic failure, depending on its details. Any exception discards every
        /// partial result and returns an empty list.
        /// </summary>
        public List<OperationResult> BatchCreate(List<string> elementTypes, IDictionary<string, string> defaultValues)
        {
            DebugLogger.LogDebug("ServerElementCollection.Create::Start");
            List<OperationResult> res = new List<OperationResult>();

            try
            {
                List<OperationResult> opResults = mWiProject.BatchCreate(elementTypes, defaultValues);
                foreach (OperationResult opRes in opResults)
                {
                    IWorkItem wi = opRes.Tag as IWorkItem;

                    if (wi == null)
                    {
                        if (opRes.OperationStatus == OperationStatusTypes.Failed)
                        {
                            // The exception details come from the same Tag that held no work item.
                            // A failed result with that specific status is returned unchanged
                            // instead of as a generic failure.
                            var exceptionDetails = opRes.Tag as ExceptionDetails;
                            //user might not be having permission but the WI is newly created
                            if (exceptionDetails != null && exceptionDetails.Status == 218)
                            {
                                res.Add(opRes);
                            }
                            else
                            {
                                res.Add(new OperationResult(OperationStatusTypes.Failed, "Failed to create work item"));
                            }
                        }
                        else
                        {
                            res.Add(new OperationResult(OperationStatusTypes.Failed, "Failed to create work item"));
                        }
                    }
                    else
                    {
                        DebugLogger.LogDebug("Server element created with Type :" + wi.Type.ToString());
                        ServerElement se = new ServerElement(wi, mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId);
                        res.Add(new OperationResult(OperationStatusTypes.Success, se));
                    }
                }
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
                res = new List<OperationResult>();
            }

            DebugLogger.LogDebug("ServerElementCollection.Create::End");
            return res;
        }

        /// <summary>
        /// Array overload that returns only wrappers for results carrying a work item. Failed
        /// creations are dropped without a placeholder, so the list can be shorter than
        /// elementTypes, and its positions need not match the input.
        /// </summary>
        public List<IServerElementBase> BatchCreate(string[] elementTypes, IDictionary<string, string> defaultValues)
        {
            DebugLogger.LogDebug("ServerElementCollection.Create::Start");
            List<IServerElementBase> serverElements = new List<IServerElementBase>();

            try
            {
                // Converted to a list because the project's batch create takes a List<string>.
                List<string> lElementTypes = elementTypes.ToList();
                List<OperationResult> opResults = mWiProject.BatchCreate(lElementTypes, defaultValues);
                foreach (OperationResult opRes in opResults)
                {
                    IWorkItem wi = opRes.Tag as IWorkItem;
                    if (wi != null)
                    {
                        ServerElement se = new ServerElement(wi, mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId);
                        serverElements.Add(se);
                    }
                }
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }

            DebugLogger.LogDebug("ServerElementCollection.Create::End");
            return serverElements;
        }

        /// <summary>
        /// Submits the elements' work items together with the parallel lists of linked ids, link
        /// types and comments. Results are mapped by position into new wrappers, not back to the
        /// input elements. There is no try/catch, so project errors reach the caller.
        /// </summary>
        public List<OperationResult> AddLinkedWorkItemInBatch(List<IServerElement> workItems, List<int> linkedWorkItemIdList, List<string> linkTypeList, List<string> commentsList)
        {
            DebugLogger.LogDebug("ServerElementCollection.AddLinkedWorkItemInBatch::Start");
            List<IWorkItem> workItemsList = new List<IWorkItem>();
            // Null elements are skipped, so positions in the submitted list can shift relative to
            // the input. The explicit ServerElement cast applies as in BatchSave.
            foreach (ServerElement serverElement in workItems)
            {
                if (serverElement != null)
                {
                    IWorkItem workItem = serverElement.WorkItem;
                    workItemsList.Add(workItem);
                }
            }

            List<OperationResult> resList = new List<OperationResult>();
            var opResults = mWiProject.AddLinkedWorkItemInBatch(workItemsList, linkedWorkItemIdList, linkTypeList, commentsList);

            for (int i = 0; i < opResults.Count; i++)
            {
                IWorkItem wi = opResults[i].Tag as IWorkItem;

                if (wi == null)
                {
                    resList.Add(new OperationResult(OperationStatusTypes.Failed, "Failed to create work item"));
                }
                else
                {
                    DebugLogger.LogDebug("");
                    ServerElement se = new ServerElement(wi, mWiProject, mTeamField, mTfsLoggedInUserInfo, mCollectionId);
                    resList.Add(new OperationResult(OperationStatusTypes.Success, se));
                }
            }

            DebugLogger.LogDebug("ServerElementCollection.AddLinkedWorkItemInBatch::End");
            return resList;
        }

        /// <summary>
        /// Passes the test steps for the given work item straight to the project.
        /// </summary>
        public OperationResult CreateTestCaseStep(int wiId, List<TestCasesStep> testCasesSteps)
        {
            return mWiProject.CreateTestCaseStep(wiId, testCasesSteps);
        }

        /// <summary>
        /// The count and time come straight from the project's own counters.
        /// </summary>
        public int GetRoundTripCount()
        {
            return mWiProject.GetRoundTripCount();
        }

        public long GetRoundTripTime()
        {
            return mWiProject.GetRoundTripTime();
        }

        /// <summary>
        /// Returns the subset the project reports as valid. An empty input or a null project skips
        /// the call and returns an empty list. A null list or any error is logged and also gives an
        /// empty list.
        /// </summary>
        public List<int> GetValidWorkItemsIds(List<int> workItemsIds)
        {
            List<int> validIds = new List<int>();
            DebugLogger.LogDebug("ServerElementCollection.GetValidWorkItemsIds(): Start");
            try
            {
                if (workItemsIds.Count > 0 && mWiProject != null)
                {
                    validIds = mWiProject.GetValidWorkItemsIds(workItemsIds);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ServerElementCollection.GetValidWorkItemsIds(): End");
            return validIds;
        }

        /// <summary>
        /// These four count helpers pass their arguments to the project unchanged and do no error
        /// handling.
        /// </summary>
        public string GetQueryCount(TraceabilityMatrixQueryTypeField tmCustomField)
        {
            return mWiProject.GetQueryCount(tmCustomField);
        }

        public string GetQueryCountForWIType(TraceabilityMatrixCustomeFields tmCustomFields)
        {
            return mWiProject.GetQueryCountForWIType(tmCustomFields);
        }
        public int GetQueryCountForWIDirectLink(List<int> workItemIdCollection)
        {
            return mWiProject.GetQueryCountForWIDirectLink(workItemIdCollection);
        }

        public int GetQueryCountForWIDirectLink(string workItemIdCollection)
        {
            return mWiProject.GetQueryCountForWIDirectLink(workItemIdCollection);
        }

        /// <summary>
        /// Pushes the listed fields for each element's work item through the project's REST update,
        /// using the token and server URI given. Results are matched back to input elements by id
        /// only. Wrappers are not updated with the returned work item, and results with no tagged
        /// item or no matching element are dropped.
        /// </summary>
        public List<OperationResult> UpdateFieldsRestAPI(List<IServerElement> serverElements, string oAuthAccessToken, string serverUri, List<string> fieldsToUpdate)
        {
            DebugLogger.LogStart("ServerElementCollection", "UpdateFieldsRestAPI");

            List<IWorkItem> workItemsList = new List<IWorkItem>();
            foreach (ServerElement serverElement in serverElements)
            {
                if (serverElement != null)
                {
                    IWorkItem workItem = serverElement.WorkItem;
                    workItemsList.Add(workItem);
                }
            }

            List<OperationResult> resList = new List<OperationResult>();
            List<OperationResult> res = mWiProject.UpdateFieldsRestAPI(workItemsList, oAuthAccessToken, serverUri, fieldsToUpdate);

            foreach (OperationResult opRes in res)
            {
                IWorkItem workItem = opRes.Tag as IWorkItem;
                if (workItem != null)
                {
                    IServerElement serverElement = null;
                    serverElement = serverElements.Find(se => se.Id == workItem.Id);
                    if (serverElement != null)
                    {
                        resList.Add(opRes.OperationStatus == OperationStatusTypes.Success ? new OperationResult(opRes.OperationStatus, serverElement) : new OperationResult(opRes.OperationStatus, serverElement, opRes.ExceptionObject));
                    }
                }
            }

            DebugLogger.LogEnd("ServerElementCollection", "UpdateFieldsRestAPI");

            return resList;
        }

        /// <summary>
        /// Returns the project's as-of link result unchanged.
        /// </summary>
        public OperationResult GetWorkItemLinksByAsOf(int[] ids, DateTime asof)
        {
            return mWiProject.GetWorkItemLinksByAsOf(ids, asof);
        }

        /// <summary>
        /// The defaults -1 and default(DateTime) are passed through unchanged for the project to
        /// interpret.
        /// </summary>
        public int GetWorkItemUpdateId(int workItemId, DateTime revisedDate, int revisionId = -1, DateTime asofDateTime = default(DateTime))
        {
            return mWiProject.GetWorkItemUpdateId(workItemId, revisedDate, revisionId, asofDateTime);
        }


        public UpdateInfo GetWorkItemUpdate(int workItemId, DateTime revisedDate, int revisionId = -1, DateTime asofDateTime = default(DateTime))
        {
            return mWiProject.GetWorkItemUpdate(workItemId, revisedDate, revisionId, asofDateTime);
        }

        /// <summary>
        /// Passes the id/date tuples to the project and returns its id-to-update-id map.
        /// </summary>
        public Dictionary<int, int> GetWorkItemsUpdateIds(List<Tuple<int, DateTime, int?, DateTime?>> workItemInfo, bool useCacheUpdates = true)
        {
            return mWiProject.GetWorkItemsUpdateIds(workItemInfo, useCacheUpdates);
        }

        /// <summary>
        /// Logs and rethrows every error. The TF30063 checks only change which exception is thrown:
        /// the inner one when it carries the code. The initial empty list is returned only if the
        /// project returns without error, and then it is replaced by the project's list.
        /// </summary>
        public List<WorkItemUpdateIdCollection> GetWorkItemLinksByUpdateId(
            List<Tuple<int, int>> workItemUpdateIdInfoCollection)
        {
            List<WorkItemUpdateIdCollection> lResult = new List<WorkItemUpdateIdCollection>();
            try
            {
                lResult = mWiProject.GetWorkItemLinksByUpdateId(workItemUpdateIdInfoCollection);
            }
            catch (Exception Ex)
            {
                if (Ex.Message.Contains("TF30063")) throw;
                if (Ex.InnerException != null && Ex.InnerException.Message.Contains("TF30063")) throw Ex.InnerException;
                DebugLogger.LogError(Ex);
                throw Ex;
            }
            return lResult;
        }

        /// <summary>
        /// Same error handling as GetWorkItemLinksByUpdateId, for links between update ids, given
        /// as triples.
        /// </summary>
        public List<WorkItemUpdateIdCollection> GetWorkItemLinksBetweenUpdateIds(
        List<Tuple<int, int, int>> workItemUpdateIdInfoCollection)
        {
            DebugLogger.LogStart("ServerElementCollection", "GetWorkItemLinksBetweenUpdateIds");
            List<WorkItemUpdateIdCollection> lResult = new List<WorkItemUpdateIdCollection>();
            try
            {
                lResult = mWiProject.GetWorkItemLinksBetweenUpdateIds(workItemUpdateIdInfoCollection);
            }
            catch (Exception Ex)
            {
                if (Ex.Message.Contains("TF30063")) throw;
                if (Ex.InnerException != null && Ex.InnerException.Message.Contains("TF30063")) throw Ex.InnerException;
                DebugLogger.LogError(Ex);
                throw Ex;
            }
            DebugLogger.LogEnd("ServerElementCollection", "GetWorkItemLinksBetweenUpdateIds");
            return lResult;
        }

        /// <summary>
        /// Every error is logged and rethrown, so callers never get the initial empty collection
        /// because of a failure.
        /// </summary>
        public UpdateInfoCollection GetUpdates(int workItemId, bool fetchedLatest = false, bool isSmartView = false)
        {
            DebugLogger.LogStart("ServerElementCollection", "GetUpdates");
            UpdateInfoCollection lResult = new UpdateInfoCollection();
            try
            {
                lResult = mWiProject.GetWorkItemUpdates(workItemId, fetchedLatest, isSmartView);
            }
            catch (Exception Ex)
            {
                DebugLogger.LogError(Ex);
                throw Ex;
            }
            DebugLogger.LogEnd("ServerElementCollection", "GetUpdates");
            return lResult;
        }

        /// <summary>
        /// Fetches a single update by id. Errors are rethrown, with the inner exception thrown
        /// instead when it carries TF30063.
        /// </summary>
        public UpdateInfo GetUpdate(int workItemId, int updateId)
        {
            DebugLogger.LogStart("ServerElementCollection", "GetUpdates");
            UpdateInfo lResult = null;
            try
            {
                lResult = mWiProject.GetWorkItemUpdate(workItemId, updateId);
            }
            catch (Exception Ex)
            {
                if (Ex.Message.Contains("TF30063")) throw;
                if (Ex.InnerException != null && Ex.InnerException.Message.Contains("TF30063")) throw Ex.InnerException;
                DebugLogger.LogError(Ex);
                throw Ex;
            }
            DebugLogger.LogEnd("ServerElementCollection", "GetUpdates");
            return lResult;
        }

        public IServerElementBase this[int index]
        {
            get { return null; }
        }

        /// <summary>
        /// Counts cached wrappers only. It grows as lookups and queries add entries and does not
        /// reflect how many items exist on the server.
        /// </summary>
        public int Count
        {
            get { return mServerElements.Count; }
        }

        /// <summary>
        /// Enumerates the cached wrappers. A Dictionary enumerator throws InvalidOperationException
        /// if a fetch adds or replaces cache entries while the enumeration is in progress.
        /// </summary>
        public IEnumerator<IServerElementBase> GetEnumerator()
        {
            return mServerElements.Values.GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator walks the same cached values.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return mServerElements.Values.GetEnumerator();
        }
    }
}
