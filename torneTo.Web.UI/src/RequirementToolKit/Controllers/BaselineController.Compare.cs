using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using torneTo.Web.Common;
using torneTo.Web.UI.RequirementToolKit.Models;
using torneTo.Web.UI.Utilities;

namespace torneTo.Web.UI.RequirementToolKit.Controllers
{
    /// <summary>
    /// The paged baseline comparison: page 1 is compared at once and padded with placeholder rows up
    /// to the total, the other pages are compared by a chain of background jobs (one per page, each
    /// cached under "BaselineComparePageId:" + labels + page), and the pages are merged into the
    /// grid's collection as they come, the whole under BASELINE_COMPARE_PAGE_ID + labels once all
    /// are done. The job of page p is kept under "&lt;pool job id&gt;, pagekey: " + (p - 1).
    /// </summary>
    public partial class BaselineController
    {
        /// <summary>Placeholder rows up to the total count, so the grid shows every page before it is compared.</summary>
        private BaselineWorkItemComparisonResultCollection PopulateDummyDataCollection(BaselineWorkItemComparisonResultCollection collection, int count)
        {
            collection = collection ?? new BaselineWorkItemComparisonResultCollection();
            while (collection.Count < count)
            {
                collection.Add(new BaselineWorkItemComparisonResult());
            }
            return collection;
        }

        /// <summary>Background job: compares pages 2 and on of two baselines.</summary>
        public void GetComapreResultWorkItem(string fbl, string sbl, int pageSize, BaselineWorkItemComparisonResultCollection collection, string tokenKey, string comparedBaselineType)
        {
            StartPageJobs(collection, pageSize, tokenKey, page => () => GetComapreResultWorkItemByPageNumber(fbl, sbl, pageSize, page, collection, tokenKey, comparedBaselineType));
        }

        /// <summary>Background job: compares pages 2 and on of a baseline with the current work items.</summary>
        public void GetComapreResultWorkItem(string fbl, int pageSize, BaselineWorkItemComparisonResultCollection collection, string tokenKey, bool isContextualComparison)
        {
            StartPageJobs(collection, pageSize, tokenKey, page => () => GetComapreResultWorkItemByPageNumber(fbl, pageSize, page, collection, tokenKey, isContextualComparison));
        }

        private void StartPageJobs(BaselineWorkItemComparisonResultCollection collection, int pageSize, string tokenKey, Func<int, System.Linq.Expressions.Expression<Action>> pageJob)
        {
            int pages = collection == null || pageSize <= 0 ? 0 : (collection.Count + pageSize - 1) / pageSize;
            List<string> pageJobIds = new List<string>();
            for (int page = 2; page <= pages; page++)
            {
                pageJobIds.Add(pageJobIds.Count == 0 ? JobManager.Add(pageJob(page)) : JobManager.Add(pageJobIds[pageJobIds.Count - 1], pageJob(page)));
            }
            if (pageJobIds.Count == 0)
            {
                return;
            }
            string poolJobId = pageJobIds[pageJobIds.Count - 1];
            RedisHelper.SaveInCache(tokenKey + CURRENT_BASELINE_COMPARE_JOB_POOL_KEY, poolJobId, TimeSpan.FromHours(24));
            for (int index = 0; index < pageJobIds.Count; index++)
            {
                RedisHelper.SaveInCache(poolJobId + ", pagekey: " + (index + 1), pageJobIds[index], TimeSpan.FromHours(24));
            }
        }

        /// <summary>Compares one page of two baselines (container or query baselines) and caches it.</summary>
        public void GetComapreResultWorkItemByPageNumber(string fbl, string sbl, int pageSize, int page, BaselineWorkItemComparisonResultCollection collection, string tokenKey, string comparedBaselineType)
        {
            BaselineWorkItemComparisonResultCollection pageResult = comparedBaselineType == "CompareQuery"
                ? GetBaselineQueryComparison(fbl, sbl, pageSize, page, tokenKey).Result
                : GetBaselineComparison(fbl, sbl, pageSize, page, tokenKey).Result;
            if (pageResult != null)
            {
                RedisHelper.SaveInCache(tokenKey + "BaselineComparePageId:" + fbl + sbl + page, JsonConvert.SerializeObject(pageResult), TimeSpan.FromHours(24));
            }
        }

        /// <summary>Compares one page of a baseline with the current work items and caches it.</summary>
        public void GetComapreResultWorkItemByPageNumber(string fbl, int pageSize, int page, BaselineWorkItemComparisonResultCollection collection, string tokenKey, bool isContextualComparison)
        {
            BaselineWorkItemComparisonResultCollection pageResult = GetBaselineComparisonWithCurrentState(fbl, pageSize, page, isContextualComparison, tokenKey).Result;
            if (pageResult != null)
            {
                RedisHelper.SaveInCache(tokenKey + "BaselineComparePageId:" + fbl + page, JsonConvert.SerializeObject(pageResult), TimeSpan.FromHours(24));
            }
        }

        private BaselineWorkItemComparisonResultCollection UpdateBaselineCompareCollection(string fbl, string sbl, int pageSize, int page, BaselineWorkItemComparisonResultCollection collection, string tokenKey, string comparedBaselineType)
        {
            return MergeComparedPage(collection, tokenKey + "BaselineComparePageId:" + fbl + sbl + page, (page - 1) * pageSize);
        }

        private BaselineWorkItemComparisonResultCollection UpdateBaselineCompareCollection(string fbl, int pageSize, int page, BaselineWorkItemComparisonResultCollection collection, string tokenKey)
        {
            return MergeComparedPage(collection, tokenKey + "BaselineComparePageId:" + fbl + page, (page - 1) * pageSize);
        }

        /// <summary>Merges every compared page of two baselines and keeps the whole comparison.</summary>
        private BaselineWorkItemComparisonResultCollection UpdateCompleteBaselineCompareCollection(string fbl, string sbl, int pageSize, BaselineWorkItemComparisonResultCollection collection, string tokenKey)
        {
            return MergeAllComparedPages(collection, pageSize, tokenKey + "BaselineComparePageId:" + fbl + sbl, tokenKey + BASELINE_COMPARE_PAGE_ID + fbl + sbl);
        }

        /// <summary>Merges every compared page of a baseline with the current work items and keeps the whole comparison.</summary>
        private BaselineWorkItemComparisonResultCollection UpdateCompleteBaselineCompareCollection(string fbl, int pageSize, BaselineWorkItemComparisonResultCollection collection, string tokenKey)
        {
            return MergeAllComparedPages(collection, pageSize, tokenKey + "BaselineComparePageId:" + fbl, tokenKey + BASELINE_COMPARE_PAGE_ID + fbl);
        }

        private BaselineWorkItemComparisonResultCollection MergeAllComparedPages(BaselineWorkItemComparisonResultCollection collection, int pageSize, string pageKeyPrefix, string completeKey)
        {
            if (collection == null || pageSize <= 0)
            {
                return collection;
            }
            int pages = (collection.Count + pageSize - 1) / pageSize;
            for (int page = 2; page <= pages; page++)
            {
                collection = MergeComparedPage(collection, pageKeyPrefix + page, (page - 1) * pageSize);
            }
            RedisHelper.SaveInCache(completeKey, JsonConvert.SerializeObject(collection), TimeSpan.FromHours(24));
            return collection;
        }

        /// <summary>Puts a cached compared page in place of its placeholder rows.</summary>
        private BaselineWorkItemComparisonResultCollection MergeComparedPage(BaselineWorkItemComparisonResultCollection collection, string pageKey, int firstIndex)
        {
            string pageJson = RedisHelper.LoadFromCache(pageKey);
            BaselineWorkItemComparisonResultCollection pageResult = string.IsNullOrEmpty(pageJson) ? null : JsonConvert.DeserializeObject<BaselineWorkItemComparisonResultCollection>(pageJson);
            if (collection == null || pageResult == null)
            {
                return collection;
            }
            for (int index = 0; index < pageResult.Count; index++)
            {
                if (firstIndex + index < collection.Count)
                {
                    collection[firstIndex + index] = pageResult[index];
                }
                else
                {
                    collection.Add(pageResult[index]);
                }
            }
            return collection;
        }
    }
}
