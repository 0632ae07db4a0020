/*
 * Converts persistence-layer baseline, query-folder, work-item and revision data into
 * business-layer and service objects, caches a caller's work items per token, and serves the link
 * comparison configuration. The converters copy field by field, with two exceptions: the
 * query-folder converter recurses into subfolders, and the baseline converter reformats creation
 * dates for the client's time zone. CacheWorkItemInfos keys its cache by the request's tokenkey
 * header. It keeps that cache in Redis as JSON with a 24-hour expiry when
 * Global.EnableLoadBalancer is set, and in the in-process Global.WorkItemsPerUser dictionary
 * otherwise. Both public methods log and swallow exceptions raised inside their try blocks.
 */
namespace torneTo.Web.Services
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using torneTo.Web.Common;
    using BAL = torneTo.BAL;
    using Persistence = torneTo.Web.Persistence;

    /// <summary>
    /// Exposes methods for Baseline REST webservice methods
    /// </summary>
    [ErrorBehavior(EnforceFaultContract = false, ErrorHandlerType = typeof(ErrorHandler))]
    public partial class BaselineService : IBaselineService
    {
        private const string CONST_STRING_MR4DEVOPSAPI_MODE = "API";

        /// <summary>
        /// Converts to query folder collection.
        /// </summary>
        /// <param name="queryFolderCollection">The query folder collection.</param>
        /// <returns></returns>
        private BAL.WIQueryFolderCollection ConvertToQueryFolderCollection(Persistence.IWIQueryFolderCollection queryFolderCollection)
        {
            // A null input skips the loop and yields this empty collection, whereas the other
            // converters here return null for null input.
            BAL.WIQueryFolderCollection collection = new BAL.WIQueryFolderCollection();
            BAL.WIQueryFolder queryFolder = null;
            BAL.WIQueryItemCollection queryItemCollection = null;
            Persistence.IWIQueryItemCollection iqueryItemCollection = null;

            if (queryFolderCollection != null)
            {
                foreach (Persistence.IWIQueryFolder folder in queryFolderCollection)
                {
                    queryFolder = new BAL.WIQueryFolder();
                    queryFolder.Name = folder.Name;
                    // Numeric ids become strings on the business-layer objects; query ids get the
                    // same treatment below.
                    queryFolder.Id = folder.Id.ToString();

                    // Queries is enumerated without a null check, so each folder must supply a
                    // query collection, even an empty one.
                    iqueryItemCollection = folder.Queries;
                    queryItemCollection = new BAL.WIQueryItemCollection();

                    foreach (Persistence.IWIQueryItem query in iqueryItemCollection)
                    {
                        queryItemCollection.Add(new BAL.WIQueryItem()
                        {
                            Id = query.Id.ToString(),
                            Name = query.Name
                        });
                    }

                    queryFolder.Queries = queryItemCollection;
                    // The recursion builds the whole subtree depth-first and stops at a null
                    // SubFolders, because the null check above then returns an empty collection.
                    queryFolder.SubFolders = this.ConvertToQueryFolderCollection(folder.SubFolders);

                    collection.Add(queryFolder);
                }
            }

            return collection;
        }

        /// <summary>
        /// Converts to baseline information.
        /// </summary>
        /// <param name="baselineCollection">The baseline collection.</param>
        /// <param name="timeZoneOffset">Timezone offset of client.</param>
        /// <returns></returns>
        private BaselineInfoCollection ConvertToBaselineInfoCollection(Persistence.IBaselineMetaInfoCollection baselineCollection, double timeZoneOffset)
        {
            DebugLogger.LogDebug("BaselineService.ConvertToBaselineInfoCollection::Start");

            // Unlike the query-folder converter, a null input gives null here rather than an empty
            // collection.
            if (baselineCollection == null)
            {
                DebugLogger.LogDebug("BaselineService.ConvertToBaselineInfoCollection::End");
                return null;
            }

            BaselineInfoCollection collection = new BaselineInfoCollection();

            for (int index = 0; index < baselineCollection.Count; index++)
            {
                Persistence.IBaselineMetaInfo metaInfo = baselineCollection[index];

                // Null entries are skipped, so the result can hold fewer items than the input.
                if (metaInfo != null)
                {
                    DateTime date;
                    // Starting from the raw string means a date that fails to parse is passed to
                    // the client unchanged.
                    string strDate = metaInfo.CreatedDate;
                    // Parsing uses the invariant culture, so the stored text must be in that
                    // format regardless of the server's locale.
                    bool result = DateTime.TryParse(metaInfo.CreatedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
                    if (result) // if succesful parsing
                    {
                        // The offset is in hours and may be fractional: 5.5 adds five hours thirty
                        // minutes, -3 subtracts three hours, and 0 leaves the parsed value as is.
                        if (timeZoneOffset != 0) { date = date.AddHours(timeZoneOffset); }
                        // The adjusted value is rendered in the executing thread's current
                        // culture, so the output format follows the server's culture settings.
                        strDate = date.ToString(CultureInfo.CurrentCulture);
                    }
                    DebugLogger.LogDebug("Baseline creation time parsed " + result.ToString() + ": string value: " + metaInfo.CreatedDate);
                    // When parsing fails, date still holds default(DateTime), so this line logs
                    // that minimum value rather than the input text.
                    DebugLogger.LogDebug("Baseline creation time parsed " + result.ToString() + ": " + date.ToString(CultureInfo.CurrentCulture));
                    collection.Add(
                        new BaselineInfo()
                        {
                            BaselineLabel = metaInfo.BaselineLabel,
                            WorkItemCount = metaInfo.WorkItemCount,
                            CreatedBy = metaInfo.CreatedBy,
                            CreatedDate = strDate
                        });
                }
            }

            DebugLogger.LogDebug("BaselineService.ConvertToBaselineInfoCollection::End");
            return collection;
        }

        /// <summary>
        /// Caches the work item infos.
        /// </summary>
        /// <param name="workItemInfoCollection">Work Item Info Collection.</param>
        public void CacheWorkItemInfos(BAL.WorkItemInfoCollection workItemInfoCollection)
        {
            DebugLogger.LogDebug("BaselineService.CacheWorkItemInfos() :: START");
            // Start time for the elapsed-time message written at the end.
            long ticks = DateTime.Now.Ticks;

            // A null collection returns before the cache is read or created, so no entry is made
            // for the token.
            if (workItemInfoCollection == null)
            {
                DebugLogger.LogDebug("BaselineService.CacheWorkItemInfos() :: End");
                return;
            }

            // This read sits outside the try block, so a missing HttpContext throws to the caller
            // instead of being logged.
            string tokenKey = System.Web.HttpContext.Current.Request.Headers["tokenkey"];
            Dictionary<int, BAL.WorkItemInfo> workItemsPerUser = null;
            BAL.WorkItemInfo workItemInfo = null;

            Dictionary<string, WorkItemInfosCache> workItemInfosPerUser = null;
            WorkItemInfosCache workItemInfosCache = null;

            try
            {
                if (Global.EnableLoadBalancer)
                {
                    // The Redis key is the token plus a fixed suffix; its JSON value is a
                    // dictionary from token to cache entry holding just this token's entry.
                    if (RedisHelper.KeyExist(tokenKey + " : WorkItemsPerUser"))
                    {
                        workItemInfosPerUser = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, WorkItemInfosCache>>(RedisHelper.LoadFromCache(tokenKey + " : WorkItemsPerUser"));
                        // Each call slides the 24-hour expiry forward, so an entry lives as long
                        // as it keeps being used.
                        RedisHelper.SetKeyExpire(tokenKey + " : WorkItemsPerUser", TimeSpan.FromHours(24d));
                        // If the stored dictionary lacks this token, the indexer throws
                        // KeyNotFoundException, which the catch below logs, and nothing is cached.
                        workItemInfosCache = workItemInfosPerUser[tokenKey];
                        // This timestamp change is only persisted to Redis if a work item is
                        // added or replaced further down.
                        workItemInfosCache.LastAccessedTicks = DateTime.Now.Ticks;
                        // workItemsPerUser is the same dictionary object held inside
                        // workItemInfosPerUser, so loop changes appear when the outer dictionary
                        // is reserialized.
                        workItemsPerUser = workItemInfosCache.WorkItemInfos;
                    }
                    else
                    {
                        workItemsPerUser = new Dictionary<int, BAL.WorkItemInfo>();
                        workItemInfosCache = new WorkItemInfosCache();
                        workItemInfosCache.LastAccessedTicks = DateTime.Now.Ticks;
                        workItemInfosCache.WorkItemInfos = workItemsPerUser;
                        workItemInfosPerUser = new Dictionary<string, WorkItemInfosCache>();
                        workItemInfosPerUser.Add(tokenKey, workItemInfosCache);
                        // The new entry is written at once, so the Redis key exists even when the
                        // input collection is empty.
                        RedisHelper.SaveInCache(tokenKey + " : WorkItemsPerUser", Newtonsoft.Json.JsonConvert.SerializeObject(workItemInfosPerUser), TimeSpan.FromHours(24d));
                    }
                }
                else if (Global.WorkItemsPerUser.ContainsKey(tokenKey))
                {
                    // The entry is the shared object in Global.WorkItemsPerUser, so changes made
                    // in the loop below take effect there without an explicit save.
                    workItemInfosCache = Global.WorkItemsPerUser[tokenKey];
                    workItemInfosCache.LastAccessedTicks = DateTime.Now.Ticks;
                    workItemsPerUser = workItemInfosCache.WorkItemInfos;
                }
                else
                {
                    workItemsPerUser = new Dictionary<int, BAL.WorkItemInfo>();
                    workItemInfosCache = new WorkItemInfosCache();
                    workItemInfosCache.LastAccessedTicks = DateTime.Now.Ticks;
                    workItemInfosCache.WorkItemInfos = workItemsPerUser;
                    // After this Add, later calls with the same token take the branch above and
                    // reuse this entry.
                    Global.WorkItemsPerUser.Add(tokenKey, workItemInfosCache);
                }

                // A duplicate id within one batch is not an error: the later item replaces the
                // earlier one.
                for (int i = 0; i < workItemInfoCollection.Count; i++)
                {
                    workItemInfo = workItemInfoCollection[i];

                    // A known id has its whole WorkItemInfo replaced, not merged, so fields from
                    // the old entry are lost.
                    if (workItemsPerUser.ContainsKey(workItemInfo.WorkItemId))
                    {
                        workItemsPerUser[workItemInfo.WorkItemId] = workItemInfo;
                        if (Global.EnableLoadBalancer)
                        {
                            // In Redis mode each replacement also rewrites the entire serialized
                            // dictionary under the same key and expiry.
                            RedisHelper.SaveInCache(tokenKey + " : WorkItemsPerUser", Newtonsoft.Json.JsonConvert.SerializeObject(workItemInfosPerUser), TimeSpan.FromHours(24d));
                        }

                        continue;
                    }

                    workItemsPerUser.Add(workItemInfo.WorkItemId, workItemInfo);

                    if (Global.EnableLoadBalancer)
                    {
                        // Only reached when a new id was added; the whole user dictionary is
                        // reserialized and saved once per added item, so a batch of 50 new items
                        // costs 50 Redis writes. Replacing an existing id takes the branch above
                        // and is saved there.
                        RedisHelper.SaveInCache(tokenKey + " : WorkItemsPerUser", Newtonsoft.Json.JsonConvert.SerializeObject(workItemInfosPerUser), TimeSpan.FromHours(24d));
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed, so the caller cannot tell a partial update. In memory,
                // items handled before the failure stay cached; in Redis mode, only writes that
                // completed persist.
                DebugLogger.LogError(ex);
            }

            ticks = DateTime.Now.Ticks - ticks;
            DebugLogger.LogInfo("Time taken to Cache WorkItem Infos is: " + (new DateTime(ticks).Second.ToString()) + "secs.");

            DebugLogger.LogDebug("BaselineService.CacheWorkItemInfos() :: End");
        }

        /// <summary>
        /// Converts to workitem information.
        /// </summary>
        /// <param name="iworkItemInfo">The workitem.</param>
        /// <returns></returns>
        private BAL.WorkItemInfo ConvertToWorkItemInfo(Persistence.IWorkItemInfo iworkItemInfo)
        {
            DebugLogger.LogDebug("BaselineService.ConvertToWorkItemInfo::Start");

            // A null input gives null rather than an empty WorkItemInfo.
            if (iworkItemInfo == null)
            {
                DebugLogger.LogDebug("BaselineService.ConvertToWorkItemInfo::End");
                return null;
            }

            // Only these five fields are copied; any other members of BAL.WorkItemInfo keep their
            // defaults.
            BAL.WorkItemInfo workItemInfo = new BAL.WorkItemInfo()
            {
                WorkItemId = iworkItemInfo.WorkItemId,
                RevisionNumber = iworkItemInfo.RevisionNumber,
                WorkItemTitle = iworkItemInfo.WorkItemTitle,
                WorkItemType = iworkItemInfo.WorkItemType,
                State = iworkItemInfo.State
            };

            DebugLogger.LogDebug("BaselineService.ConvertToWorkItemInfo::End");
            return workItemInfo;
        }

        /// <summary>
        /// Convert ToRevision Info Collection.
        /// </summary>
        /// <param name="iRevisionInfoCollection">Revision In fo Collection.</param>
        /// <returns></returns>
        private BAL.RevisionInfoCollection ConvertToRevisionInfoCollection(Persistence.IRevisionInfoCollection iRevisionInfoCollection)
        {
            DebugLogger.LogDebug("BaselineService.ConvertToRevisionInfoCollection::Start");

            // A null input gives null, matching the other single-level converters.
            if (iRevisionInfoCollection == null)
            {
                DebugLogger.LogDebug("BaselineService.ConvertToRevisionInfoCollection::End");
                return null;
            }

            BAL.RevisionInfoCollection revisionInfoCollection = new BAL.RevisionInfoCollection();

            for (int i = 0; i < iRevisionInfoCollection.Count; i++)
            {
                Persistence.IRevisionInfo iRevisionInfo = iRevisionInfoCollection[i];
                // Null entries are skipped, so the result can hold fewer items than the input.
                if (iRevisionInfo != null)
                {
                    revisionInfoCollection.Add(new BAL.RevisionInfo()
                    {
                        Id = iRevisionInfo.Id,
                        RevisionNumber = iRevisionInfo.RevisionNumber,
                        LastChangedBy = iRevisionInfo.LastChangedBy,
                        LastChangedDate = iRevisionInfo.LastChangedDate
                    });
                }
            }

            DebugLogger.LogDebug("BaselineService.ConvertToRevisionInfoCollection::End");
            return revisionInfoCollection;
        }

        /// <summary>
        /// Gets the link comparison configuration.
        /// </summary>
        /// <returns>Link comparison configuration result.</returns>
        public LinkComparisonConfiguration GetLinkComparisonConfiguration()
        {
            DebugLogger.LogStart("BaselineService", "GetLinkComparisonConfiguration");

            // This default instance is what callers get when no persistence server is available or
            // when an exception is thrown.
            LinkComparisonConfiguration linkComparisonConfiguration = new LinkComparisonConfiguration();

            try
            {
                // add logging
                BALCommon.LogRequestInfo();

                // get the persistance server
                torneTo.Web.Persistence.IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

                // if the persistent server is null
                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    // Without a server or its baseline persistence, the repository is never called
                    // and the default configuration above is returned.
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    // calling Business Layer for get the baseline repository 
                    BAL.IBaselineRepository baselineRepository = new BAL.BaselineRepository(persistenceServer);

                    // get the comparison configuration
                    linkComparisonConfiguration = baselineRepository.GetLinkComparisonConfiguration();
                }
            }
            catch (Exception exception)
            {
                // The result variable is only reassigned after the repository call returns, so on
                // any exception the caller still receives the default instance.
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd("BaselineService", "GetLinkComparisonConfiguration");
            return linkComparisonConfiguration;
        }
    }
}
