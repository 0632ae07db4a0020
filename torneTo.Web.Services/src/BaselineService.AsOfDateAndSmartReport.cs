/*
 * Resolves work items as they stood on a requested date, and exposes smart-report generation and
 * baseline review updates over the persistence server. GetAllWorkItemsByAsofDate splits the
 * requested IDs into batches and fetches each batch on its own task against a cutoff time. It then
 * maps the results to WorkItemInfo records and overwrites their update IDs and revised dates from
 * a second as-of-date lookup before caching them. The report and review methods get a persistence
 * server from BALCommon and hand the work to BaselineRepository; the job variant stores its
 * outcome in Redis under the job GUID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using torneTo.BAL;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Persistence;

namespace torneTo.Web.Services
{
    public partial class BaselineService : IBaselineService
    {
        /// <summary>
        /// Any exception, including an unparsable AsofDate, is logged and leaves the list empty or
        /// partly filled rather than reaching the caller.
        /// </summary>
        public WorkItemInfoCollection GetAllWorkItemsByAsofDate(CopyParam copyParam)
        {
            DebugLogger.LogStart(GetType().Name, MethodInfo.GetCurrentMethod().Name);
            WorkItemInfoCollection workitemsList = new WorkItemInfoCollection();

            string asOfDate = copyParam.AsofDate;
            int[] workItemIds = copyParam.WorkItemIds;

            try
            {
                BALCommon.LogRequestInfo();
                var persistenceServer = BALCommon.GetPersistenceServer();
                // Without a baseline persistence layer there is nothing to query, so an empty
                // collection is returned early with a matching LogEnd.
                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                    DebugLogger.LogEnd(GetType().Name, MethodInfo.GetCurrentMethod().Name);
                    return workitemsList;
                }

                CultureInfo uSculture = CultureInfo.InvariantCulture;

                // The invariant culture makes the date string parse the same on every server
                // locale.
                DateTime dtAsOfDate = DateTime.Parse(asOfDate, uSculture);
                DateTime utcNow = DateTime.Now;

                DateTime dateTimeEndOfDay;
                // The comparison uses the local clock, so "today" follows the server's local date.
                if (dtAsOfDate.Date == utcNow.Date)
                {
                    // For today the cutoff is the current local time truncated to whole seconds.
                    // For example, 14:35:12.8 becomes 14:35:12.
                    var timeOfDay = utcNow.TimeOfDay;

                    dateTimeEndOfDay = dtAsOfDate.Date;
                    dateTimeEndOfDay = dateTimeEndOfDay.AddHours(timeOfDay.Hours);
                    dateTimeEndOfDay = dateTimeEndOfDay.AddMinutes(timeOfDay.Minutes);
                    dateTimeEndOfDay = dateTimeEndOfDay.AddSeconds(timeOfDay.Seconds);
                }
                else
                {
                    // For any other day the cutoff is the last whole second of that date,
                    // 23:59:59.
                    dateTimeEndOfDay = dtAsOfDate.Date;
                    dateTimeEndOfDay = dateTimeEndOfDay.AddHours(23);
                    dateTimeEndOfDay = dateTimeEndOfDay.AddMinutes(59);
                    dateTimeEndOfDay = dateTimeEndOfDay.AddSeconds(59);
                }

                // Shared by all fetch tasks and only written under its own lock. Batches appear in
                // completion order, not input order.
                List<IServerElementBase[]> serverElementGetList = new List<IServerElementBase[]>();

                List<Task> taskList = new List<Task>();
                var parallelism = 50;

                int total = workItemIds.Length;
                var workItemIdsList = new List<int[]>();

                // Splits the IDs into batches of 50. For example, 120 IDs give GetRange(0,50),
                // GetRange(50,50) and GetRange(100, Math.Min(50,20)), so batches of 50, 50 and 20.
                // Zero IDs give no batches and no tasks.
                for (int i = 0; i < total; i += parallelism)
                {
                    var toTasks = workItemIds.ToList().GetRange(i, Math.Min(parallelism, workItemIds.Length - i));
                    workItemIdsList.Add(toTasks.ToArray());
                }

                for (int i = 0; i < workItemIdsList.Count; i++)
                {
                    var serverElementsToGet = workItemIdsList[i];
                    // Each task captures its own batch variable declared inside the loop. The task
                    // is built unstarted and run only by RunTaskPool below.
                    Task tsk = new Task(() =>
                    {
                        // Fetches the batch as it stood at the cutoff; the copy flags decide
                        // whether update IDs and cached updates are used.
                        IServerElementBase[] serverElementGet = persistenceServer.ServerElements.Get(serverElementsToGet, true, true, dateTimeEndOfDay, copyParam.ShouldGetUpdateID, copyParam.UseCacheUpdates, true);
                        lock (serverElementGetList)
                        {
                            serverElementGetList.Add(serverElementGet);
                        }
                    });
                    taskList.Add(tsk);
                }

                // Blocks until every batch task has finished, with 20 passed as the pool's limit
                // argument, so the mapping below sees all results.
                CommonUtility.RunTaskPool(taskList, 20).Wait();

                foreach (var serverElements in serverElementGetList)
                {
                    for (var i = 0; i < serverElements.Length; ++i)
                    {
                        try
                        {
                            // Elements that are not IServerElement are skipped. A failure while
                            // mapping one element is logged and does not stop the rest.
                            var serverElement = serverElements[i] as IServerElement;
                            if (serverElement == null)
                            {
                                continue;
                            }

                            // RevisedDate is the creation date for revision 1 or lower and the
                            // change date otherwise, formatted with the invariant culture so it
                            // can be parsed back below.
                            workitemsList.Add(new WorkItemInfo()
                            {
                                WorkItemId = serverElement.Id,
                                RevisionNumber = serverElement.Revision,
                                WorkItemTitle = serverElement.Title,
                                WorkItemType = serverElement.Type,
                                RevisedDate = serverElement.Revision <= 1 ? serverElement.CreatedDate.ToString(CultureInfo.InvariantCulture) : serverElement.ChangedDate.ToString(CultureInfo.InvariantCulture),
                                State = serverElement.State,
                                AreaPath = serverElement.AreaPath,
                                Iteration = serverElement.IterationPath,
                                WorkItemUpdateId = serverElement.UpdateId
                            });
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex);
                        }
                    }
                }

                // Each tuple carries the work item ID, its revised date, an empty integer slot and
                // the cutoff, as input to the as-of-date update lookup.
                List<Tuple<int, DateTime, int?, DateTime?>> reviewedDatelist = new List<Tuple<int, DateTime, int?, DateTime?>>();

                foreach (var workitemInfo in workitemsList)
                {
                    DateTime reviewedDate;
                    // The revised date string was written with the invariant culture above, so it
                    // is parsed back with the same culture.
                    if (!string.IsNullOrEmpty(workitemInfo.RevisedDate) && DateTime.TryParse(workitemInfo.RevisedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out reviewedDate))
                    {
                        reviewedDatelist.Add(new Tuple<int, DateTime, int?, DateTime?>(workitemInfo.WorkItemId, reviewedDate, null, dateTimeEndOfDay));
                    }
                    else
                    {
                        // A missing or unparsable revised date falls back to the current local
                        // time.
                        reviewedDate = DateTime.Now;
                    }

                    reviewedDatelist.Add(new Tuple<int, DateTime, int?, DateTime?>(workitemInfo.WorkItemId, reviewedDate, null, dateTimeEndOfDay));
                }

                // Returns the update records that the persistence layer resolves for the listed
                // IDs and dates.
                var workItemUpdateIdList = persistenceServer.ServerElements.GetWorkItemsUpdateByAsOfDate(reviewedDatelist, true);

                foreach (var updateInfo in workItemUpdateIdList)
                {
                    // Only the first WorkItemInfo with a matching ID is updated. When several
                    // records share an ID, the last one processed wins.
                    var workItemInfo = workitemsList.FirstOrDefault(wi => wi.WorkItemId == updateInfo.WorkItemId);
                    if (workItemInfo != null)
                    {
                        workItemInfo.WorkItemUpdateId = updateInfo.Id;
                        workItemInfo.RevisedDate = updateInfo.RevisedDate.ToString(CultureInfo.InvariantCulture);
                    }
                }

                // Caching runs on a fresh BaselineService instance, not on this one.
                var baselineService = new BaselineService();
                baselineService.CacheWorkItemInfos(workitemsList);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(GetType().Name, MethodInfo.GetCurrentMethod().Name);
            return workitemsList;
        }

        /// <summary>
        /// Times the report generation and logs the elapsed minutes, seconds and milliseconds.
        /// Exceptions are not caught here.
        /// </summary>
        public ExportFileResult GetLinksHierarchy(SmartReportParamCollection workItemInfos, float tzoffset = 0.0f)
        {
            DebugLogger.LogStart(GetType().Name, MethodInfo.GetCurrentMethod().Name);

            var stopWatch = new Stopwatch();
            stopWatch.Start();

            var persistenceServer = BALCommon.GetPersistenceServer();
            var baselineRepository = new BAL.BaselineRepository(persistenceServer);
            // The time zone offset is passed through to the report builder; the default of 0
            // leaves it at zero.
            ExportFileResult builder = baselineRepository.GenerateSmartReport(workItemInfos, tzoffset: tzoffset);

            stopWatch.Stop();
            DebugLogger.LogDebug($"Time taken From GenerateSmartReport: {stopWatch.Elapsed.Minutes}min:{stopWatch.Elapsed.Seconds}sec:{stopWatch.Elapsed.Milliseconds}mil");

            DebugLogger.LogEnd(GetType().Name, MethodInfo.GetCurrentMethod().Name);
            return builder;
        }

        public ExportFileResult GetHtmlForSmartReport(SmartReportParamCollection workItemInfos)
        {
            DebugLogger.LogStart(GetType().Name, MethodInfo.GetCurrentMethod().Name);

            var stopWatch = new Stopwatch();
            stopWatch.Start();

            var persistenceServer = BALCommon.GetPersistenceServer();
            var baselineRepository = new BAL.BaselineRepository(persistenceServer);
            // Same report call as GetLinksHierarchy but without a time zone offset, so the
            // builder's default applies.
            ExportFileResult builder = baselineRepository.GenerateSmartReport(workItemInfos);

            DebugLogger.LogEnd(GetType().Name, MethodInfo.GetCurrentMethod().Name);

            stopWatch.Stop();
            DebugLogger.LogDebug($"Time taken From GetHtmlForSmartReport: {stopWatch.Elapsed.Minutes}min:{stopWatch.Elapsed.Seconds}sec:{stopWatch.Elapsed.Milliseconds}mil");

            return builder;
        }

        /// <summary>
        /// Runs a smart report as a background job. Success or failure is never returned; it is
        /// written to Redis under the job GUID for a poller to read.
        /// </summary>
        public void GenerateSmartReportJob(string tokenKey, string jobGuid, string workItemInfos)
        {
            DebugLogger.LogStart(GetType().Name, MethodInfo.GetCurrentMethod().Name);
            var jobResult = string.Empty;

            var stopWatch = new Stopwatch();
            stopWatch.Start();

            try
            {
                // The parameters arrive as a serialized string and are deserialized into a
                // SmartReportParamCollection first.
                var workItemInfosList = CommonUtility.Deserialize<SmartReportParamCollection>(workItemInfos);
                // Uses the supplied token key rather than the ambient request to obtain the
                // persistence server.
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, tokenKey);
                var baselineRepository = new BaselineRepository(persistenceServer);
                var result = baselineRepository.GenerateSmartReportDatasource(workItemInfosList);

                // Wraps the report data source in a job result marked Success.
                jobResult = new TraceabilityService().GetJobResultData(result, JobStatusTypes.Success, null);
            }
            catch (WebFaultException<ExceptionDetails> webFaultException)
            {
                // Service faults keep their ExceptionDetails in the failed job result, so the
                // reader sees why the job failed.
                jobResult = new TraceabilityService().GetJobResultData(string.Empty, JobStatusTypes.Failed, webFaultException.Detail);
                DebugLogger.LogError(webFaultException);
            }
            catch (Exception ex)
            {
                // Any other error produces a failed result with no details and an empty payload.
                jobResult = new TraceabilityService().GetJobResultData(string.Empty, JobStatusTypes.Failed, null);
                DebugLogger.LogError(ex);
            }

            stopWatch.Stop();
            DebugLogger.LogDebug($"Time taken to Get Smart Report is {stopWatch.Elapsed.Minutes}:{stopWatch.Elapsed.Seconds}:{stopWatch.Elapsed.Milliseconds} min:secs:mil ");
            // Always written, on success or failure, under "jobresultprefix" plus the GUID. It
            // expires after six hours.
            RedisHelper.SaveInCache("jobresultprefix" + jobGuid, jobResult, TimeSpan.FromHours(6));

            DebugLogger.LogEnd(GetType().Name, MethodInfo.GetCurrentMethod().Name);
        }


        /// <summary>
        /// Delegates the review update to BaselineRepository. Errors are logged and an empty
        /// BindingInfoCollection is returned instead.
        /// </summary>
        public BindingInfoCollection UpdateBaselineInfoInReview(bool isParamInt, List<string> lstRelServerPath)
        {
            DebugLogger.LogStart(GetType().Name, MethodInfo.GetCurrentMethod().Name);
            BindingInfoCollection bindingInfo = new BindingInfoCollection();

            try
            {
                var persistenceServer = BALCommon.GetPersistenceServer();
                // Returns early with an empty collection when no baseline persistence layer is
                // available, matching GetAllWorkItemsByAsofDate.
                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                    DebugLogger.LogEnd(GetType().Name, MethodInfo.GetCurrentMethod().Name);
                    return bindingInfo;
                }
                BaselineRepository baselineRepository = new BaselineRepository(persistenceServer);
                bindingInfo = baselineRepository.UpdateBaselineInfoInReview(isParamInt, lstRelServerPath);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(GetType().Name, MethodInfo.GetCurrentMethod().Name);
            return bindingInfo;
        }
    }
}
