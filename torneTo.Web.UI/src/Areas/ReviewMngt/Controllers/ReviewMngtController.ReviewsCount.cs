/*
 * Counts the reviews assigned to the current user that are still open and not fully answered. It
 * uses the in-memory collection properties when all three are set. Otherwise it runs background
 * jobs whose ids and JSON results are kept in Redis under keys prefixed with TokenKey. The first
 * call enqueues the jobs and returns a pending result. Later calls check the job states, load and
 * store the results, clear the Redis entries and return the count, so callers are expected to poll
 * until IsPending is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using torneTo.Web.Common;
using Newtonsoft.Json;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using log4net;
using System.Threading.Tasks;
using torneTo.Web.UI.Areas.ReviewMngt.Models;
using System.Xml.Serialization;
using System.Net.Http;
using Microsoft.AspNet.SignalR;
using System.Data;
using torneTo.Web.UI.RequirementToolKit.Models;
using System.Web.UI;
using System.Net.Mail;
using Newtonsoft.Json.Linq;
using System.ServiceModel;
using HtmlAgilityPack;
using System.Web.Hosting;
using System.Web;
using torneTo.Web.UI.Utilities;
using Tuple = System.Tuple;
using TextBox = System.Web.UI.WebControls.TextBox;

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement,ISmartReportGenerator, torneTo.Web.UI.Models.Interfaces.IBaselineComponent, IVersionable
    {
        /// <summary>
        /// Returns either a result with IsPending true and no Count, or a final Count. The count
        /// always comes from the assigned-to-me list. The "my reviews" list is only cached for
        /// other code to use.
        /// </summary>
        public async Task<CountableComponentResult> GetAllReviewsCount()
        {
            DebugLogger.LogDebug("ReviewMngtController.GetAllReviewsCount(): Start");
            CountableComponentResult result = null;
            List<ReviewRequestInfo> myReviewRequestInfoCollection = null;
            List<ReviewRequestInfo> assignToMeReviewRequestInfoCollection = null;
            // The job path is taken when any of the three collections is missing, including the
            // expired one, which is never counted here.
            if (MyReviewRequestInfoCollection == null || AssignToMeReviewRequestInfoCollection == null || MyExpiredReviewRequestInfoCollection == null)
            {
                // The scheduling branch runs when any of the three job-id keys is absent. The
                // state-check branch below is reached only when all three ids exist in Redis.
                if (!RedisHelper.KeyExist(TokenKey + " : " + "GetAllMyReviewsJobId") ||
                    !RedisHelper.KeyExist(TokenKey + " : " + "GetAllAssignedToMeReviewsJobId") || !RedisHelper.KeyExist(TokenKey + " : " + "GetAllMyExpiredReviewsJobId"))
                {
                    // Copying TokenKey into a local makes each job lambda capture the value as it
                    // is now, instead of reading the property through this when the job runs.
                    string tokenKey = TokenKey;
                    // A job is enqueued only if its id key is absent and its collection is still
                    // null, which keeps a job that is already in flight from being added twice.
                    // The id is kept for 24 hours.
                    if (!RedisHelper.KeyExist(TokenKey + " : " + "GetAllMyReviewsJobId") && MyReviewRequestInfoCollection == null)
                    {
                        string jobId = JobManager.Add(() => GetAllMyReviewsJob(tokenKey, false), null);
                        RedisHelper.SaveInCache(tokenKey + " : GetAllMyReviewsJobId", jobId, System.TimeSpan.FromHours(24));
                    }

                    if (!RedisHelper.KeyExist(TokenKey + " : " + "GetAllAssignedToMeReviewsJobId") && AssignToMeReviewRequestInfoCollection == null)
                    {
                        string jobId = JobManager.Add(() => GetAllAssignedToMeReviewsJob(tokenKey), null);
                        RedisHelper.SaveInCache(tokenKey + " : GetAllAssignedToMeReviewsJobId", jobId, System.TimeSpan.FromHours(24));
                    }

                    if (!RedisHelper.KeyExist(TokenKey + " : " + "GetAllMyExpiredReviewsJobId") && MyExpiredReviewRequestInfoCollection == null)
                    {
                        // Runs the same job method as the first one with the flag set to true, and
                        // stores its id under the expired-reviews key.
                        string jobId = JobManager.Add(() => GetAllMyReviewsJob(tokenKey, true), null);
                        RedisHelper.SaveInCache(tokenKey + " : GetAllMyExpiredReviewsJobId", jobId, System.TimeSpan.FromHours(24));
                    }

                    // This can be true when only the expired collection was missing, so the count
                    // can be served from memory right away while the expired job runs.
                    if (MyReviewRequestInfoCollection != null && AssignToMeReviewRequestInfoCollection != null)
                    {
                        assignToMeReviewRequestInfoCollection = AssignToMeReviewRequestInfoCollection;             
                        // Counts entries that are non-null, not answered in full by the current
                        // user, and not Closed. For example, with three entries where one is
                        // Closed and one has CurrentUserRespondedAll set, the count is 1.
                        int reviewsCount = assignToMeReviewRequestInfoCollection.Where(review => review != null && !review.CurrentUserRespondedAll && review.ReviewState != ReviewStates.Closed).Count();
                        result = new CountableComponentResult { Count = reviewsCount, IsPending = false };
                    }
                    else
                    {
                        // A result with no count tells the caller to ask again later.
                        result = new CountableComponentResult { IsPending = true };
                    }
                }
                else
                {
                    // All three id keys exist here, but only these two job states decide whether
                    // the result is ready.
                    string getAllMyReviewsJobId = RedisHelper.LoadFromCache(TokenKey + " : " + "GetAllMyReviewsJobId");
                    string getAllAssignedToMeReviewsJobId = RedisHelper.LoadFromCache(TokenKey + " : " + "GetAllAssignedToMeReviewsJobId");
                    if (JobManager.GetJobState(getAllMyReviewsJobId) == JobStates.Succeeded && JobManager.GetJobState(getAllAssignedToMeReviewsJobId) == JobStates.Succeeded)
                    {
                        // The results are read from keys named like the id keys without the
                        // "JobId" suffix.
                        myReviewRequestInfoCollection = JsonConvert.DeserializeObject<List<ReviewRequestInfo>>(RedisHelper.LoadFromCache(TokenKey + " : " + "GetAllMyReviewsJob"));
                        assignToMeReviewRequestInfoCollection = JsonConvert.DeserializeObject<List<ReviewRequestInfo>>(RedisHelper.LoadFromCache(TokenKey + " : " + "GetAllAssignedToMeReviewsJob"));
                        // A null result still gets counted as an empty list. The property stays
                        // null, though, so a later call goes back into the job path.
                        if (myReviewRequestInfoCollection == null)
                        {
                            myReviewRequestInfoCollection = new List<ReviewRequestInfo>();
                        }
                        else
                        {
                            MyReviewRequestInfoCollection = myReviewRequestInfoCollection;
                        }

                        if (assignToMeReviewRequestInfoCollection == null)
                        {
                            assignToMeReviewRequestInfoCollection = new List<ReviewRequestInfo>();
                        }
                        else
                        {
                            AssignToMeReviewRequestInfoCollection = assignToMeReviewRequestInfoCollection;
                        }
                        int reviewsCount = assignToMeReviewRequestInfoCollection.Where(review => review != null && !review.CurrentUserRespondedAll && review.ReviewState != ReviewStates.Closed).Count();
                        // Removing both the id and result keys lets later calls enqueue fresh
                        // jobs. The expired-reviews id key is not removed here.
                        RedisHelper.RemoveFromCache(TokenKey + " : " + "GetAllMyReviewsJobId");
                        RedisHelper.RemoveFromCache(TokenKey + " : " + "GetAllMyReviewsJob");
                        RedisHelper.RemoveFromCache(TokenKey + " : " + "GetAllAssignedToMeReviewsJobId");
                        RedisHelper.RemoveFromCache(TokenKey + " : " + "GetAllAssignedToMeReviewsJob");
                        result = new CountableComponentResult { Count = reviewsCount, IsPending = false };
                    }
                    else
                    {
                        result = new CountableComponentResult { IsPending = true };
                    }
                }
                              
            }
            else
            {
                // With all collections already in memory, leftover job keys are removed so a later
                // reload does not read an old job id or result.
                if (RedisHelper.KeyExist(TokenKey + " : " + "GetAllMyReviewsJobId"))
                {
                    RedisHelper.RemoveFromCache(TokenKey + " : " + "GetAllMyReviewsJobId");
                    RedisHelper.RemoveFromCache(TokenKey + " : " + "GetAllMyReviewsJob");
                }

                if (RedisHelper.KeyExist(TokenKey + " : " + "GetAllAssignedToMeReviewsJobId"))
                {
                    RedisHelper.RemoveFromCache(TokenKey + " : " + "GetAllAssignedToMeReviewsJobId");
                    RedisHelper.RemoveFromCache(TokenKey + " : " + "GetAllAssignedToMeReviewsJob");
                }
                // Counted with the same filter as the job branches, so both paths report the same
                // number for the same data.
                assignToMeReviewRequestInfoCollection = AssignToMeReviewRequestInfoCollection;
                int reviewsCount =
                    assignToMeReviewRequestInfoCollection.Where(
                        review =>
                            review != null && !review.CurrentUserRespondedAll &&
                            review.ReviewState != ReviewStates.Closed).Count();
                DebugLogger.LogDebug("ReviewMngtController.GetAllReviewsCount(): End");
                result = new CountableComponentResult { Count = reviewsCount, IsPending = false }; 
            }
            return result;
        }
    }
}
