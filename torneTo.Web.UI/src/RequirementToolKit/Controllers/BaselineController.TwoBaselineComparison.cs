/*
 * Pages through the comparison of two baselines and caches each step in Redis. Every key is built
 * from TokenKey plus the two baseline labels, so data for one token and one pair stays apart from
 * others. GetBaselineWorkItemComparisonResultWithSecond fetches page 1 directly, passes it with
 * the total count through PopulateDummyDataCollection and caches the result. Later pages and
 * grid-filter requests start from that cached page-1 collection or from a complete cached
 * collection, and they are brought up to date from background job output. A background job running
 * GetComapreResultWorkItem is started at most once per pair while its job-id key lives.
 * GetBaselineComparisionCount returns the difference count with a configured limit and shares the
 * same count key.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.RequirementToolKit.Models;
using torneTo.Web.UI.Utilities;
using Newtonsoft.Json;
using System;
using System.Web.Configuration;
using System.Web.Mvc;

namespace torneTo.Web.UI.RequirementToolKit.Controllers
{
    public partial class BaselineController : BaseController, ISearchableComponent, ICountableComponent, IFileManagement, IWIManagment, IJobManagement, ISmartReportGenerator, IProjectConnection, IBaselineComponent, ICopyWorkItem
    {
        #region public

        /// <summary>
        /// Builds the comparison collection for one page, or for the whole result when blGridFilter
        /// is set. Any exception is logged and swallowed. The caller then gets whatever collection
        /// was assigned before the failure, which may be the empty one created below.
        /// </summary>
        private BaselineWorkItemComparisonResultCollection GetBaselineWorkItemComparisonResultWithSecond(int pageSize, int page, string fbl, string sbl, bool blGridFilter, string comparedBaselineType, bool isContextualComparison, bool isRefreshCalled)
        {
            DebugLogger.LogDebug("BaselineController.GetBaselineWorkItemComparisonResultWithSecond(): start");
            BaselineWorkItemComparisonResultCollection baselineWorkItemComparisonResultCollection = new BaselineWorkItemComparisonResultCollection();
            int count = 0;
            bool completeDataKeyExist = false;
            try
            {
                // This first lookup is only logged. Both branches read the key again before they
                // rely on it.
                completeDataKeyExist = RedisHelper.KeyExist(TokenKey + BASELINE_COMPARE_PAGE_ID + fbl + sbl);
                DebugLogger.LogInfo("completeDataKeyExist: " + completeDataKeyExist);
                DebugLogger.LogInfo("fbl: " + fbl);
                DebugLogger.LogInfo("sbl: " + sbl);
                DebugLogger.LogInfo("page: " + page);
                DebugLogger.LogInfo("pageSize: " + pageSize);

                // The count is cached for 24 hours under a key that joins fbl before sbl.
                // Comparing A with B and comparing B with A therefore use separate cache entries.
                string baselineCountKey = TokenKey + "ComparedBaseline:" + fbl + sbl + "count";
                if (RedisHelper.KeyExist(baselineCountKey))
                {
                    count = Convert.ToInt32(RedisHelper.LoadFromCache(baselineCountKey));
                }
                else
                {
                    // .Result blocks the request thread until the count query finishes.
                    count = GetBaselineComparisonCount(fbl, sbl).Result;
                    RedisHelper.SaveInCache(baselineCountKey, count.ToString(), TimeSpan.FromHours(24));
                }

                DebugLogger.LogInfo("count: " + count);

                // Normal paging goes through this branch. The grid-filter branch below needs the
                // complete result instead of a single page.
                if (!blGridFilter)
                {
                    // Page 1 is always fetched fresh and overwrites its cache entry. This entry is
                    // the base that every later page and the filter branch deserialize. A refresh
                    // first removes the old entry.
                    if (page == 1)
                    {
                        string pageKey = TokenKey + "BaselineComparePageId:" + fbl + sbl + page;
                        DebugLogger.LogInfo("pageKey: " + pageKey);
                        if (isRefreshCalled)
                        {
                            RemovePageKey(pageKey);
                        }

                        baselineWorkItemComparisonResultCollection = GetBaselineComparison(fbl, sbl, pageSize, page, null, isContextualComparison).Result;
                        // The collection is cached in the form PopulateDummyDataCollection returns
                        // for the total count, not the raw first page.
                        baselineWorkItemComparisonResultCollection = PopulateDummyDataCollection(baselineWorkItemComparisonResultCollection, count);
                        RedisHelper.SaveInCache(pageKey, JsonConvert.SerializeObject(baselineWorkItemComparisonResultCollection), TimeSpan.FromHours(24));
                    }
                    else
                    {
                        // For pages after the first, the job entry of the previous page is looked
                        // up only when no complete result is cached yet.
                        string gridJobId = string.Empty;
                        string dataKey = string.Empty;
                        string pagekey = string.Empty;
                        bool isKeyExist = false;
                        completeDataKeyExist = RedisHelper.KeyExist(TokenKey + BASELINE_COMPARE_PAGE_ID + fbl + sbl);
                        DebugLogger.LogInfo("completeDataKey: " + TokenKey + BASELINE_COMPARE_PAGE_ID + fbl + sbl);
                        if (!completeDataKeyExist)
                        {
                            gridJobId = RedisHelper.LoadFromCache(TokenKey + CURRENT_BASELINE_COMPARE_JOB_POOL_KEY);
                            // The previous page's job is found by an entry named after the grid
                            // job id and page minus one. For page 3, the entry read is gridJobId +
                            // ", pagekey: 2".
                            int Pagenumber = (page - 1);
                            dataKey = gridJobId + ", pagekey: " + Pagenumber;
                            DebugLogger.LogInfo("dataKey: " + dataKey);
                            pagekey = RedisHelper.LoadFromCache(dataKey);
                            // Records whether this page already has its own page-id key, which
                            // decides the branch taken below.
                            isKeyExist = RedisHelper.KeyExist(TokenKey + "BaselineComparePageId:" + fbl + sbl + page);
                        }
                        if (completeDataKeyExist)
                        {
                            baselineWorkItemComparisonResultCollection = JsonConvert.DeserializeObject<BaselineWorkItemComparisonResultCollection>(RedisHelper.LoadFromCache(TokenKey + BASELINE_COMPARE_PAGE_ID + fbl + sbl));
                        }
                        else
                        {
                            string pagekey1 = TokenKey + "BaselineComparePageId:" + fbl + sbl + "1";
                            // Without complete data, the cached page-1 collection is the base that
                            // the updates below modify.
                            baselineWorkItemComparisonResultCollection = JsonConvert.DeserializeObject<BaselineWorkItemComparisonResultCollection>(RedisHelper.LoadFromCache(pagekey1));

                            // The checks run in this order. A finished grid job merges the
                            // complete data and clears the pool key, so later calls read the
                            // complete key instead. Otherwise an existing page key updates from
                            // cache. Otherwise, with no job entry for the previous page, the page
                            // is computed synchronously before the update. Otherwise the call
                            // waits on that job. If the wait ends in another state, the page-1
                            // base is returned unchanged.
                            if (!string.IsNullOrEmpty(gridJobId) && JobManager.GetJobState(gridJobId) == JobStates.Succeeded)
                            {
                                baselineWorkItemComparisonResultCollection = UpdateCompleteBaselineCompareCollection(fbl, sbl, pageSize, baselineWorkItemComparisonResultCollection, TokenKey);
                                RedisHelper.RemoveFromCache(TokenKey + CURRENT_BASELINE_COMPARE_JOB_POOL_KEY);
                            }
                            else if (isKeyExist)
                            {
                                baselineWorkItemComparisonResultCollection = UpdateBaselineCompareCollection(fbl, sbl, pageSize, page, baselineWorkItemComparisonResultCollection, TokenKey, comparedBaselineType);
                            }
                            else if (pagekey == null)
                            {
                                GetComapreResultWorkItemByPageNumber(fbl, sbl, pageSize, page, baselineWorkItemComparisonResultCollection, TokenKey, comparedBaselineType);
                                baselineWorkItemComparisonResultCollection = UpdateBaselineCompareCollection(fbl, sbl, pageSize, page, baselineWorkItemComparisonResultCollection, TokenKey, comparedBaselineType);
                            }
                            else if (JobManager.WaitWhileSucceeded(pagekey) == JobStates.Succeeded)
                            {
                                baselineWorkItemComparisonResultCollection = UpdateBaselineCompareCollection(fbl, sbl, pageSize, page, baselineWorkItemComparisonResultCollection, TokenKey, comparedBaselineType);
                            }
                        }
                    }

                    // The job-id key guards the full background comparison, so it is queued once
                    // per pair per 24 hours. Any job pool still recorded as current is deleted
                    // before the new job is added.
                    if (!RedisHelper.KeyExist(TokenKey + BASELINE_COMPARE_JOB_ID + fbl + sbl))
                    {
                        string jobKey = RedisHelper.LoadFromCache(TokenKey + CURRENT_BASELINE_COMPARE_JOB_POOL_KEY);
                        if (!string.IsNullOrEmpty(jobKey))
                        {
                            JobManager.DeleteJobPool(jobKey);
                            RedisHelper.RemoveFromCache(TokenKey + BASELINE_COMPARE_JOB_ID + fbl);
                        }
                        // Copying TokenKey into a local lets the lambda capture that value at
                        // queue time rather than reading the controller property when the job
                        // runs.
                        string token = TokenKey;
                        string baselineCompareJobId = JobManager.Add(() => GetComapreResultWorkItem(fbl, sbl, pageSize, baselineWorkItemComparisonResultCollection, token, comparedBaselineType), null);
                        RedisHelper.SaveInCache(TokenKey + BASELINE_COMPARE_JOB_ID + fbl + sbl, baselineCompareJobId, TimeSpan.FromHours(24));
                        // Blocks until the job reports back. The returned state is not checked,
                        // and the collection returned is the one built above.
                        JobManager.WaitWhileSucceeded(baselineCompareJobId);
                    }
                }
                else
                {
                    // The filter needs every row. The code uses complete cached data if present,
                    // else waits for the current grid job and merges its result, else builds page
                    // 1 and runs the full job itself.
                    string gridJobIdSuccess = RedisHelper.LoadFromCache(TokenKey + CURRENT_BASELINE_COMPARE_JOB_POOL_KEY);
                    completeDataKeyExist = RedisHelper.KeyExist(TokenKey + BASELINE_COMPARE_PAGE_ID + fbl + sbl);
                    if (completeDataKeyExist)
                    {
                        DebugLogger.LogDebug("BaselineController.GetBaselineWorkItemComparisonResultWithSecon : completeDataKeyExist is true");
                        baselineWorkItemComparisonResultCollection = JsonConvert.DeserializeObject<BaselineWorkItemComparisonResultCollection>(RedisHelper.LoadFromCache(TokenKey + BASELINE_COMPARE_PAGE_ID + fbl + sbl));
                    }
                    else if (!string.IsNullOrEmpty(gridJobIdSuccess) && JobManager.WaitWhileSucceeded(gridJobIdSuccess) == JobStates.Succeeded)
                    {
                        DebugLogger.LogDebug("BaselineController.GetBaselineWorkItemComparisonResultWithSecon : Second Check is true");
                        DebugLogger.LogDebug("BaselineController.GetBaselineWorkItemComparisonResultWithSecon : Second Check is true-- gridJobIdSuccess :" + gridJobIdSuccess);

                        string pagekey = TokenKey + "BaselineComparePageId:" + fbl + sbl + "1";
                        baselineWorkItemComparisonResultCollection = JsonConvert.DeserializeObject<BaselineWorkItemComparisonResultCollection>(RedisHelper.LoadFromCache(pagekey));
                        baselineWorkItemComparisonResultCollection = UpdateCompleteBaselineCompareCollection(fbl, sbl, pageSize, baselineWorkItemComparisonResultCollection, TokenKey);
                        RedisHelper.RemoveFromCache(TokenKey + CURRENT_BASELINE_COMPARE_JOB_POOL_KEY);
                    }
                    else
                    {
                        DebugLogger.LogDebug("BaselineController.GetBaselineWorkItemComparisonResultWithSecon : Third Check is true");
                        // This path always works from page 1 and fetches it non-contextually,
                        // whatever page was requested.
                        string pagekey = TokenKey + "BaselineComparePageId:" + fbl + sbl + "1";
                        if (RedisHelper.KeyExist(pagekey))
                        {
                            DebugLogger.LogDebug("BaselineController.GetBaselineWorkItemComparisonResultWithSecon : Third Check is true-- Key exist true:" + pagekey);
                            baselineWorkItemComparisonResultCollection = JsonConvert.DeserializeObject<BaselineWorkItemComparisonResultCollection>(RedisHelper.LoadFromCache(pagekey));
                        }
                        else
                        {
                            DebugLogger.LogDebug("BaselineController.GetBaselineWorkItemComparisonResultWithSecon : Third Check is true-- Key exist false:" + pagekey);
                            baselineWorkItemComparisonResultCollection = GetBaselineComparison(fbl, sbl, pageSize, 1, null, false).Result;
                            // The same page-1 construction as the normal path, so both branches
                            // share one cached base under the same key.
                            baselineWorkItemComparisonResultCollection = PopulateDummyDataCollection(baselineWorkItemComparisonResultCollection, count);
                            RedisHelper.SaveInCache(pagekey, JsonConvert.SerializeObject(baselineWorkItemComparisonResultCollection), TimeSpan.FromHours(24));
                        }

                        if (!RedisHelper.KeyExist(TokenKey + BASELINE_COMPARE_JOB_ID + fbl + sbl))
                        {
                            string jobKey = RedisHelper.LoadFromCache(TokenKey + CURRENT_BASELINE_COMPARE_JOB_POOL_KEY);

                            if (!string.IsNullOrEmpty(jobKey))
                            {
                                JobManager.DeleteJobPool(jobKey);
                                RedisHelper.RemoveFromCache(TokenKey + BASELINE_COMPARE_JOB_ID + fbl);
                            }
                            string token = TokenKey;
                            string baselineCompareJobId = JobManager.Add(() => GetComapreResultWorkItem(fbl, sbl, pageSize, baselineWorkItemComparisonResultCollection, token, comparedBaselineType), null);
                            RedisHelper.SaveInCache(TokenKey + BASELINE_COMPARE_JOB_ID + fbl + sbl, baselineCompareJobId, TimeSpan.FromHours(24));
                            JobManager.WaitWhileSucceeded(baselineCompareJobId);
                            // The pool id is read again only after the wait, so a value stored
                            // while the job ran is picked up rather than the earlier one.
                            jobKey = RedisHelper.LoadFromCache(TokenKey + CURRENT_BASELINE_COMPARE_JOB_POOL_KEY);

                            if (JobManager.WaitWhileSucceeded(jobKey) == JobStates.Succeeded)
                            {
                                // Merging the complete data and removing the pool key mirrors the
                                // second case, so the next filter call can take the complete-data
                                // branch.
                                baselineWorkItemComparisonResultCollection = UpdateCompleteBaselineCompareCollection(fbl, sbl, pageSize, baselineWorkItemComparisonResultCollection, TokenKey);
                                RedisHelper.RemoveFromCache(TokenKey + CURRENT_BASELINE_COMPARE_JOB_POOL_KEY);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }
            DebugLogger.LogDebug("BaselineController.GetBaselineWorkItemComparisonResultWithSecond(): end");
            // Returns the collection reached on whichever path ran. After a caught exception, this
            // may be partial or empty.
            return baselineWorkItemComparisonResultCollection;
        }

        /// <summary>
        /// Gets the number of differences between the compared baselines and the report limit
        /// </summary>
        /// <returns></returns>
        public JsonResult GetBaselineComparisionCount()
        {
            // The limit comes from app settings chosen by connection type. A missing setting
            // converts to 0, since Convert.ToInt32 returns 0 for a null string.
            DebugLogger.LogStart(nameof(BaselineController), nameof(GetBaselineComparisionCount));
            // At least two labels are required, because index 1 is read unconditionally.
            string[] baselineLabel = ComparedBaselineLabel;
            int limit;

            if (VstsHandler.IsVstsConnected(TfsServerURL))
            {
                limit = Convert.ToInt32(WebConfigurationManager.AppSettings["VSTS.Baseline.DifferenceReportLimit"]);
            }
            else
            {
                limit = Convert.ToInt32(WebConfigurationManager.AppSettings["OnPrem.Baseline.DifferenceReportLimit"]);
            }
            int count;
            string firstBaseline = baselineLabel[0];
            string secondBaseline = baselineLabel[1];
            string comparedBaselineType = ComparedBaselineType;
            // With no second baseline, the count is the opened baseline's work item count. It is
            // not cached.
            if (string.IsNullOrEmpty(secondBaseline))
            {
                count = OpennedBaseline.WorkItemInfos.Count;
            }
            else
            {
                // This is the same key GetBaselineWorkItemComparisonResultWithSecond uses.
                // Whichever method fills it first supplies the count to both for 24 hours.
                string baselineCountKey = TokenKey + "ComparedBaseline:" + firstBaseline + secondBaseline + "count";
                if (RedisHelper.KeyExist(baselineCountKey))
                {
                    count = Convert.ToInt32(RedisHelper.LoadFromCache(baselineCountKey));
                }
                else
                {
                    // The type is compared case-insensitively against the Baseline enum name. That
                    // type uses the query-type count, and every other type uses the plain
                    // comparison count.
                    if (String.Compare(comparedBaselineType.ToLower(), CompareBaselineTypes.Baseline.ToString().ToLower(), StringComparison.CurrentCulture) == 0)
                    {
                        count = GetBaselineComparisonQueryTypeCount(firstBaseline, secondBaseline).Result;
                    }
                    else
                    {
                        count = GetBaselineComparisonCount(firstBaseline, secondBaseline).Result;
                    }
                    RedisHelper.SaveInCache(baselineCountKey, count.ToString(), TimeSpan.FromHours(24));
                }
            }
            DebugLogger.LogEnd(nameof(BaselineController), nameof(GetBaselineComparisionCount));
            // The client receives the difference count as items together with the limit and does
            // any comparison between them itself.
            return Json(new { items = count, limit = limit });
        }
        #endregion

        /// <summary>
        /// Null or empty keys are ignored, so callers need not check before removing a page entry.
        /// </summary>
        private void RemovePageKey(string pageKey)
        {
            if (!string.IsNullOrEmpty(pageKey))
            {
                RedisHelper.RemoveFromCache(pageKey);
            }
        }
    }
}
