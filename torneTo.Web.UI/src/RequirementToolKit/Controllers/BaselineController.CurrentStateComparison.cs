/*
 * Builds the comparison of baseline fbl against the current state for one grid page, keeping
 * results in Redis under keys prefixed by TokenKey so that later requests and background jobs can
 * share them. Page one is computed synchronously, padded with dummy rows and cached for 24 hours.
 * Later pages start from that cached collection and take their rows from a full-result key, from a
 * per-page key or from a per-page job. After the page is resolved, a background job that compares
 * all work items is started once per token and baseline, and its id is stored so later calls skip
 * starting it. When blGridFilter is set, the method works toward the complete result, waiting on
 * the job pool, and falls back to the cached page one.
 */
using System;
using System.Net.Http;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.RequirementToolKit.Models;
using torneTo.Web.UI.Utilities;
using Kendo.Mvc;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using Newtonsoft.Json;
using Syncfusion.XlsIO;

namespace torneTo.Web.UI.RequirementToolKit.Controllers
{
    public partial class BaselineController : BaseController, ISearchableComponent, ICountableComponent, IFileManagement, IWIManagment, IJobManagement, ISmartReportGenerator, IProjectConnection, IBaselineComponent, ICopyWorkItem
    {
        /// <summary>
        /// Returns the comparison collection for the requested page. Any exception is logged and
        /// swallowed, so the caller gets whatever collection had been built so far, at worst the
        /// empty one created first.
        /// </summary>
        private BaselineWorkItemComparisonResultCollection GetBaselineWorkItemResultWithCurrent(int pageSize, int page,
         string fbl, bool blGridFilter, ref bool withCurrent, string sbl, bool isContextualComparison, bool isRefreshCalled, string comparedBaselineType)
        {
            BaselineWorkItemComparisonResultCollection baselineWorkItemComparisonResultCollection = new BaselineWorkItemComparisonResultCollection();
            try
            {

                DebugLogger.LogInfo("pageSize: " + pageSize);
                DebugLogger.LogInfo("page: " + page);

                RedisHelper.KeyExist(TokenKey + BASELINE_COMPARE_PAGE_ID + fbl);
                // The opened baseline's work item count is passed to PopulateDummyDataCollection
                // whenever page one is computed here.
                int count = OpennedBaseline.WorkItemInfos.Count;
                DebugLogger.LogInfo("count: " + count);
                if (!blGridFilter)
                {
                    // The ref flag is set only on the unfiltered path; the filtered branch leaves
                    // the caller's value as passed.
                    withCurrent = true;
                    if (isRefreshCalled)
                    {
                        // A refresh drops the stored job id and the full-result key for this
                        // baseline, so the full comparison job is started again below and the
                        // merged result is not reused.
                        RedisHelper.RemoveFromCache(TokenKey + BASELINE_COMPARE_JOB_ID + fbl);
                        RedisHelper.RemoveFromCache(TokenKey + BASELINE_COMPARE_PAGE_ID + fbl);
                    }

                    //Check first comparison results are exist or not for with current with first page
                    //If not then get first page results using comparison with current and udpate the collection with dummy rows 
                    if (page == 1)
                    {
                        // The key joins the prefix, the baseline id and the page number with no
                        // separator; for baseline ABC and page 1 it ends in
                        // BaselineComparePageId:ABC1.
                        var baselineComparePageKey = TokenKey + "BaselineComparePageId:" + fbl + page.ToString();
                        if (isRefreshCalled)
                        {
                            RemovePageKey(baselineComparePageKey);
                        }

                        if (RedisHelper.KeyExist(baselineComparePageKey))
                        {
                            baselineWorkItemComparisonResultCollection = JsonConvert.DeserializeObject<BaselineWorkItemComparisonResultCollection>(RedisHelper.LoadFromCache(baselineComparePageKey));
                        }
                        else
                        {
                            // Get Comparison results
                            baselineWorkItemComparisonResultCollection = GetBaselineComparisonWithCurrentState(fbl, pageSize, page, isContextualComparison, comparedBaselineType: comparedBaselineType).Result;
                            // The fresh first page is padded to count rows before it is cached for
                            // 24 hours, and later pages are merged into this padded collection.
                            baselineWorkItemComparisonResultCollection = PopulateDummyDataCollection(baselineWorkItemComparisonResultCollection, count);

                            RedisHelper.SaveInCache(baselineComparePageKey, JsonConvert.SerializeObject(baselineWorkItemComparisonResultCollection), TimeSpan.FromHours(24));
                        }
                    }
                    else
                    {
                        // An existing full-result key means the whole comparison is already merged
                        // and cached, and it takes precedence over every per-page source below.
                        bool pagecomparedkey = RedisHelper.KeyExist(TokenKey + BASELINE_COMPARE_PAGE_ID + fbl);
                        string jobId = RedisHelper.LoadFromCache(TokenKey + CURRENT_BASELINE_COMPARE_JOB_POOL_KEY);
                        var page1 = page - 1;
                        // Per-page job ids are stored under the job pool id plus the page number
                        // minus one; for page 3 the key is the pool id followed by ", pagekey: 2".
                        var dataKey = jobId + ", pagekey: " + page1;
                        DebugLogger.LogInfo("dataKey:" + dataKey);
                        string pageJobId = RedisHelper.LoadFromCache(dataKey);
                        // Despite its name, this checks the key of the requested page, not page
                        // one.
                        bool withPage1Key = RedisHelper.KeyExist(TokenKey + "BaselineComparePageId:" + fbl + page.ToString());
                        if (pagecomparedkey)
                        {
                            baselineWorkItemComparisonResultCollection = JsonConvert.DeserializeObject<BaselineWorkItemComparisonResultCollection>(RedisHelper.LoadFromCache(TokenKey + BASELINE_COMPARE_PAGE_ID + fbl));
                        }
                        else
                        {
                            // Later pages start from the cached page-one collection and are merged
                            // into it by the update calls below.
                            var key = TokenKey + "BaselineComparePageId:" + fbl + "1";
                            baselineWorkItemComparisonResultCollection = JsonConvert.DeserializeObject<BaselineWorkItemComparisonResultCollection>(RedisHelper.LoadFromCache(key));

                            // A succeeded job pool lets the whole collection be completed at once,
                            // and clearing the pool key stops this path from being taken again.
                            if (!string.IsNullOrEmpty(jobId) && JobManager.GetJobState(jobId) == JobStates.Succeeded)
                            {
                                baselineWorkItemComparisonResultCollection = UpdateCompleteBaselineCompareCollection(fbl, pageSize, baselineWorkItemComparisonResultCollection, TokenKey);
                                RedisHelper.RemoveFromCache(TokenKey + CURRENT_BASELINE_COMPARE_JOB_POOL_KEY);
                            }
                            else if (withPage1Key)
                            {
                                baselineWorkItemComparisonResultCollection = UpdateBaselineCompareCollection(fbl, pageSize, page,
                            baselineWorkItemComparisonResultCollection, TokenKey);

                            }
                            else
                            {
                                // No job is recorded for this page, so the page is compared
                                // synchronously first and then merged.
                                if ((pageJobId == null))
                                {
                                    DebugLogger.LogInfo("pageJobId == null");
                                    GetComapreResultWorkItemByPageNumber(fbl, pageSize, page, baselineWorkItemComparisonResultCollection, TokenKey, isContextualComparison);
                                    baselineWorkItemComparisonResultCollection = UpdateBaselineCompareCollection(fbl, pageSize, page,
                            baselineWorkItemComparisonResultCollection, TokenKey);
                                }
                                else
                                {
                                    // This blocks until the page's job ends; if it does not
                                    // succeed, the page-one collection is returned without this
                                    // page merged in.
                                    if (JobManager.WaitWhileSucceeded(pageJobId) == JobStates.Succeeded)
                                    {

                                        
                                        DebugLogger.LogInfo("pageJobId: " + pageJobId);
                                        baselineWorkItemComparisonResultCollection = UpdateBaselineCompareCollection(fbl, pageSize, page,
                                  baselineWorkItemComparisonResultCollection, TokenKey);
                                    }
                                }

                            }
                        }
                    }

                    //check if jon already run
                    if (!RedisHelper.KeyExist(TokenKey + BASELINE_COMPARE_JOB_ID + fbl))
                    {
                        // Before a new full comparison starts, any previous job pool for this
                        // token is deleted together with the job key that also carries sbl.
                        var jobId = RedisHelper.LoadFromCache(TokenKey + CURRENT_BASELINE_COMPARE_JOB_POOL_KEY);
                        if (!string.IsNullOrEmpty(jobId))
                        {
                            JobManager.DeleteJobPool(jobId);
                            RedisHelper.RemoveFromCache(TokenKey + BASELINE_COMPARE_JOB_ID + fbl + sbl);
                        }
                        // Copying TokenKey into a local fixes the value the lambda passes when the
                        // job later runs.
                        var token = TokenKey;
                        string parentJobId = JobManager.Add(() => GetComapreResultWorkItem(fbl, pageSize, baselineWorkItemComparisonResultCollection, token, isContextualComparison));
                        // Saving the job id for 24 hours makes the KeyExist check above skip
                        // starting another job until the key expires or a refresh removes it.
                        RedisHelper.SaveInCache(TokenKey + BASELINE_COMPARE_JOB_ID + fbl, parentJobId, TimeSpan.FromHours(24));
                        JobManager.WaitWhileSucceeded(parentJobId);
                    }
                }
                else
                {
                    // With a grid filter, an already merged full result is returned as it stands.
                    if (RedisHelper.KeyExist(TokenKey + BASELINE_COMPARE_PAGE_ID + fbl))
                    {
                        var jobPoolKey = TokenKey + BASELINE_COMPARE_PAGE_ID + fbl;
                        baselineWorkItemComparisonResultCollection = JsonConvert.DeserializeObject<BaselineWorkItemComparisonResultCollection>(RedisHelper.LoadFromCache(jobPoolKey));
                    }
                    else
                    {
                        var jobId = RedisHelper.LoadFromCache(TokenKey + CURRENT_BASELINE_COMPARE_JOB_POOL_KEY);
                        // Here the request blocks until the whole job pool ends, and only a
                        // success loads page one and completes it from the pool's results.
                        if (!string.IsNullOrEmpty(jobId) && JobManager.WaitWhileSucceeded(jobId) == JobStates.Succeeded)
                        {
                            var key = TokenKey + "BaselineComparePageId:" + fbl + "1";
                            baselineWorkItemComparisonResultCollection = JsonConvert.DeserializeObject<BaselineWorkItemComparisonResultCollection>(RedisHelper.LoadFromCache(key));
                            baselineWorkItemComparisonResultCollection = UpdateCompleteBaselineCompareCollection(fbl, pageSize, baselineWorkItemComparisonResultCollection, TokenKey);
                            RedisHelper.RemoveFromCache(TokenKey + CURRENT_BASELINE_COMPARE_JOB_POOL_KEY);
                        }
                        else
                        {
                            // In the fallback, page one is loaded or computed with the page number
                            // fixed at 1, whatever page was requested.
                            var pageOneKey = TokenKey + "BaselineComparePageId:" + fbl + "1";
                            if (RedisHelper.KeyExist(pageOneKey))
                            {
                                baselineWorkItemComparisonResultCollection = JsonConvert.DeserializeObject<BaselineWorkItemComparisonResultCollection>(RedisHelper.LoadFromCache(pageOneKey));
                            }
                            else
                            {
                                // Get Comparison results
                                baselineWorkItemComparisonResultCollection = GetBaselineComparisonWithCurrentState(fbl, pageSize, 1, isContextualComparison, comparedBaselineType: comparedBaselineType).Result;
                                baselineWorkItemComparisonResultCollection = PopulateDummyDataCollection(baselineWorkItemComparisonResultCollection, count);

                                RedisHelper.SaveInCache(pageOneKey, JsonConvert.SerializeObject(baselineWorkItemComparisonResultCollection), TimeSpan.FromHours(24));
                            }

                            if (!RedisHelper.KeyExist(TokenKey + BASELINE_COMPARE_JOB_ID + fbl))
                            {
                                var token = TokenKey;
                                // If a job pool is recorded, it is deleted before the new job is
                                // added.
                                jobId = RedisHelper.LoadFromCache(TokenKey + CURRENT_BASELINE_COMPARE_JOB_POOL_KEY);
                                if (!string.IsNullOrEmpty(jobId))
                                {
                                    JobManager.DeleteJobPool(jobId);
                                    RedisHelper.RemoveFromCache(TokenKey + BASELINE_COMPARE_JOB_ID + fbl + sbl);
                                }
                                string parentJobId = JobManager.Add(() => GetComapreResultWorkItem(fbl, pageSize, baselineWorkItemComparisonResultCollection, token, isContextualComparison));
                                RedisHelper.SaveInCache(TokenKey + BASELINE_COMPARE_JOB_ID + fbl, parentJobId, TimeSpan.FromHours(24));
                                JobManager.WaitWhileSucceeded(parentJobId);
                                
                                // The pool id is read again only after the parent job has been
                                // waited on, so a pool recorded while that job ran is seen here,
                                // and on success the collection is completed from it.
                                jobId = RedisHelper.LoadFromCache(TokenKey + CURRENT_BASELINE_COMPARE_JOB_POOL_KEY);
                                if (JobManager.WaitWhileSucceeded(jobId) == JobStates.Succeeded)
                                {
                                    baselineWorkItemComparisonResultCollection = UpdateCompleteBaselineCompareCollection(fbl, pageSize, baselineWorkItemComparisonResultCollection, TokenKey);
                                    RedisHelper.RemoveFromCache(TokenKey + CURRENT_BASELINE_COMPARE_JOB_POOL_KEY);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Errors are only logged, so Redis, JSON or job failures surface to the caller as
                // a partial or empty collection.
                DebugLogger.LogError(Ex);
            }

            return baselineWorkItemComparisonResultCollection;
        }
    }
}
