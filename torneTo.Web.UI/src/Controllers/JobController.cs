/*
 * Runs long service operations as background jobs and reports their outcome to the browser through
 * SignalR, using Redis as the shared state between steps. StartJob validates the request through
 * the component's job manager, caches the client data, and queues two jobs with JobManager:
 * StartJobProcess, which posts to the service and caches a JobMessageResult, and JobWatcher, which
 * waits for that job. JobWatcher then queues SendMessageToClientJob, which finds the SignalR
 * client id recorded by StartJob and sends success or error. AfterJobCompleted, JobErrorHandling
 * and CancelJob all find their cached data through the same clientJobGuid generated in StartJob.
 */
using torneTo.Web.UI.Models.SignalR.Utilities;
using torneTo.Web.UI.Utilities;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;

namespace torneTo.Web.UI.Controllers
{
    public class JobController : BaseController
    {
        /// <summary>
        /// Holds the ExceptionDetails read from the most recent non-success service reply;
        /// StartJobProcess, StartJobProcessAtService and GetJobResulFromService all write it on
        /// this controller instance.
        /// </summary>
        private torneTo.Web.Common.ExceptionDetails mLastExceptionOccured;
        /// <summary>
        /// Appended to a clientJobGuid to form the Redis key of the cached JobMessageResult, e.g.
        /// "abc" becomes "abc : JobOperationResult"; StartJobProcess writes it, while JobWatcher,
        /// AfterJobCompleted and JobErrorHandling read it.
        /// </summary>
        private const string CONST_JOB_CONTROLLER_OPERATION_RESULT_MESSAGE = " : JobOperationResult";
        /// <summary>
        /// Appended to a clientJobGuid to key the raw request data that StartJob caches and
        /// AfterJobCompleted reads back and removes.
        /// </summary>
        private const string CONST_JOB_CONTROLLER_OPERATION_CLIENT_DATA = " : ClientOperationData";
        /// <summary>
        /// Prefixed to a clientJobGuid to key the JSON JobIdentity holding both the work job id and
        /// the watcher job id, which CancelJob needs.
        /// </summary>
        private const string CONST_JOB_WATCHER_ID_PREFIX = "WatcherJobId";
        /// <summary>
        /// Prefixed to a clientJobGuid to key the JobManager id of the notification job that
        /// JobWatcher queues.
        /// </summary>
        private const string CONST_SEND_MESAGETOCLIENT_JOB_ID_PREFIX = "SendMessageToClientJobId";

        /// <summary>
        /// Returns null, not JSON, when data is empty. If there is no token it replies "failed".
        /// The component's BeforeStartJob decides the outcome: Success queues the jobs and returns
        /// "success" with jobId and clientJobGuid, Failed returns "failed", and any other status
        /// falls through to status "false". Exceptions return "aborted" with the message.
        /// </summary>
        public ActionResult StartJob(string data, string component, string operation, string containerId)
        {
            torneTo.Web.Common.DebugLogger.LogDebug("JobController.StartJob(): Start");
            try
            {
                if (string.IsNullOrEmpty(data))
                {
                    return null;
                }

                string accessTokenKey = TokenKey;
                if (string.IsNullOrEmpty(accessTokenKey))
                {
                    torneTo.Web.Common.DebugLogger.LogInfo("JobController.StartJob(): accessTokenKey is null");
                    torneTo.Web.Common.DebugLogger.LogInfo("JobController.StartJob(): Can not run job at service of operation:" + operation);
                    return Json(new { status = "failed", result = "unable to run" });
                }

                //Validation for given Data
                torneTo.Web.Common.OperationResult operationResult = torneTo.Web.UI.Models.UIUtility.GetJobManager(component, this.ControllerContext, Url).BeforeStartJob(data, operation);
                // Tag on a successful BeforeStartJob result is expected to be a JobEventResult
                // that carries the service JobUri, the JobData to post and the EventResult
                // returned to the caller.
                if (operationResult.OperationStatus == torneTo.Web.Common.OperationStatusTypes.Success)
                {
                    //Web call for this operation
                    torneTo.Web.UI.Models.JobEventResult eventResult = operationResult.Tag as torneTo.Web.UI.Models.JobEventResult;
                    string uri = eventResult.JobUri;
                    // The browser's SignalR connection id comes from a request header; it is
                    // stored with the job so the completion message can reach that connection
                    // later.
                    string signalrClientId = Request.Headers["signalrClientId"];
                    // This fresh GUID is the key every later step uses (cache entries, the SignalR
                    // mapping, cancellation), and it is separate from the id JobManager assigns.
                    string clientJobGuid = System.Guid.NewGuid().ToString();
                    string jobId =  string.Empty;
                    torneTo.Web.Common.DebugLogger.LogInfo("Before Jobtarted  accestoken key set:" + !string.IsNullOrEmpty(accessTokenKey) + " and operationName:" + operation + " and clientJobGuid:" + clientJobGuid + " and clientId for signalR:" + signalrClientId);
                    // Cached without an expiry argument; AfterJobCompleted reads it back and
                    // removes it, so it passes to the component's AfterJob.
                    torneTo.Web.Common.RedisHelper.SaveInCache(clientJobGuid + CONST_JOB_CONTROLLER_OPERATION_CLIENT_DATA, data);
                    // The service call goes to JobManager as a closure, not run here; the returned
                    // jobId is what JobWatcher waits on and CancelJob deletes.
                    jobId = torneTo.Web.UI.Utilities.JobManager.Add(() => this.StartJobProcess(eventResult.JobData, uri, accessTokenKey, component, operation, clientJobGuid));
                    // One list per value of GetCurrentUiGuid(true), so every job started under it
                    // shares the same Redis entry.
                    string jobIdAndSignalrClientIdKey = "jobIdAndSignalrClientIdKey" + this.GetCurrentUiGuid(true);
                    var jobIdAndSignalrClientIdValue = string.Empty;
                    // The entry is a comma-separated list of "guid:clientId" pairs, and each new
                    // job is appended. Example: existing "a1:c9" plus guid b2 and client d7 gives
                    // "a1:c9,b2:d7". A missing or empty entry starts a new list.
                    if (torneTo.Web.Common.RedisHelper.KeyExist(jobIdAndSignalrClientIdKey))
                    {
                        jobIdAndSignalrClientIdValue = torneTo.Web.Common.RedisHelper.LoadFromCache(jobIdAndSignalrClientIdKey);
                        if (string.IsNullOrEmpty(jobIdAndSignalrClientIdValue))
                        {
                            jobIdAndSignalrClientIdValue = clientJobGuid + ":" + signalrClientId;
                        }
                        else
                        {
                            jobIdAndSignalrClientIdValue = jobIdAndSignalrClientIdValue + "," + clientJobGuid + ":" + signalrClientId;
                        }
                    }
                    else
                    {
                        jobIdAndSignalrClientIdValue = clientJobGuid + ":" + signalrClientId;
                    }
                    // Each save sets the whole list again with a 12-hour expiry, so the window
                    // restarts whenever another job starts.
                    torneTo.Web.Common.RedisHelper.SaveInCache(jobIdAndSignalrClientIdKey, jobIdAndSignalrClientIdValue, TimeSpan.FromHours(12));
                    // Queued after the work job because the watcher needs its jobId; containerId
                    // is carried through so the SignalR success message can name it.
                    string watcherJobId = torneTo.Web.UI.Utilities.JobManager.Add(() => JobWatcher(jobId, accessTokenKey, clientJobGuid, operation, containerId));
                    string JobIdentitystr = Newtonsoft.Json.JsonConvert.SerializeObject(new torneTo.Web.Common.JobIdentity { JobId = jobId, WatcherJobId = watcherJobId });
                    // Both JobManager ids are stored under the client GUID so CancelJob can delete
                    // them knowing only clientJobGuid; JobWatcher removes this entry once the work
                    // job ends.
                    torneTo.Web.Common.RedisHelper.SaveInCache(CONST_JOB_WATCHER_ID_PREFIX + clientJobGuid, JobIdentitystr);
                    return Json(new { status = "success", data = eventResult == null ? "" : eventResult.EventResult, jobId = jobId, clientJobGuid = clientJobGuid });
                }
                else if (operationResult.OperationStatus == torneTo.Web.Common.OperationStatusTypes.Failed)
                {
                    torneTo.Web.UI.Models.JobEventResult eventResult = operationResult.Tag as torneTo.Web.UI.Models.JobEventResult;
                    return Json(new { status = "failed", result = eventResult == null ? "" : eventResult.EventResult });
                }
            }
            catch (Exception exception)
            {
                torneTo.Web.Common.DebugLogger.LogError(exception);
                return Json(new { status = "aborted", result = exception.Message });
            }
            torneTo.Web.Common.DebugLogger.LogDebug("JobController.StartJob(): End");
            return Json(new { status = "false", result = "" });
        }  

        /// <summary>
        /// Runs as a JobManager job. It blocks until the work job reaches a state, drops the
        /// cancellation entry, and queues a SendMessageToClientJob: with the status cached by
        /// StartJobProcess when the state is Succeeded, and with Failed for any other state.
        /// </summary>
        public void JobWatcher(string jobId, string accessTokenKey, string clientJobGuid, string operation, string containerId)
        {
            torneTo.Web.Common.DebugLogger.LogDebug("JobController.JobWatcher(): Start");
            torneTo.Web.UI.Utilities.JobStates jobState = torneTo.Web.UI.Utilities.JobStates.NotFound;
            torneTo.Web.Common.DebugLogger.LogInfo("Job watcher start accestoken key set:" + !string.IsNullOrEmpty(accessTokenKey) + " ,JobID: " + jobId + " and operationName:" + operation + " and clientJobGuid:" + clientJobGuid);
            torneTo.Web.Common.DebugLogger.LogInfo("Before GetJobState acces token key set:" + !string.IsNullOrEmpty(accessTokenKey) + " and JobID: " + jobId + " operationName:" + operation + " and clientJobGuid:" + clientJobGuid);
            // Only Succeeded is treated as success below; every other returned state, NotFound
            // included, leads to a Failed notification.
            jobState = torneTo.Web.UI.Utilities.JobManager.WaitWhileSucceeded(jobId);
            torneTo.Web.Common.DebugLogger.LogInfo("accestoken key set:" + !string.IsNullOrEmpty(accessTokenKey) + " ,JobID: " + jobId + " ,operationName:" + operation + " and clientJobGuid:" + clientJobGuid + "and JobState:" + jobState);
            // Removed before the notification is queued, so a CancelJob that arrives after this
            // point finds no ids and replies "failed".
            torneTo.Web.Common.RedisHelper.RemoveFromCache(CONST_JOB_WATCHER_ID_PREFIX + clientJobGuid);
            // Stays empty here, so Send always receives an empty service-operation GUID from this
            // path.
            string serviceOperationJobGuid = string.Empty;
            var result = torneTo.Web.Common.RedisHelper.LoadFromCache(clientJobGuid + CONST_JOB_CONTROLLER_OPERATION_RESULT_MESSAGE);
            if (jobState == torneTo.Web.UI.Utilities.JobStates.Succeeded)
            {
                // If the job succeeded but cached nothing (for example, because data or uri was
                // empty), no message is queued and the browser gets no notification.
                if (!string.IsNullOrEmpty(result))
                {
                    JobMessageResult jobMessageResult = Newtonsoft.Json.JsonConvert.DeserializeObject<JobMessageResult>(result);
                    // The cached status was written with OperationStatusTypes.ToString(), so it
                    // parses back. A job that ran but cached a Failed service reply still reaches
                    // the client as Failed.
                    torneTo.Web.Common.OperationStatusTypes statusTypes = (torneTo.Web.Common.OperationStatusTypes)Enum.Parse(typeof(torneTo.Web.Common.OperationStatusTypes), jobMessageResult.OperationStatus);
                    // Sending is its own JobManager job so its one-second retry loop runs apart
                    // from the watcher.
                    string sendMessageToClientJobId = JobManager.Add(() => SendMessageToClientJob(statusTypes, clientJobGuid, serviceOperationJobGuid,containerId));
                    torneTo.Web.Common.RedisHelper.SaveInCache(CONST_SEND_MESAGETOCLIENT_JOB_ID_PREFIX + clientJobGuid, sendMessageToClientJobId);
                }
            }
            else
            {
                string sendMessageToClientJobId = JobManager.Add(() => SendMessageToClientJob(torneTo.Web.Common.OperationStatusTypes.Failed, clientJobGuid, serviceOperationJobGuid,containerId));
                torneTo.Web.Common.RedisHelper.SaveInCache(CONST_SEND_MESAGETOCLIENT_JOB_ID_PREFIX + clientJobGuid, sendMessageToClientJobId);
            }
            torneTo.Web.Common.DebugLogger.LogDebug("JobController.JobWatcher(): End");
        }

        /// <summary>
        /// Looks up the SignalR connection for clientJobGuid in the per-UI list written by
        /// StartJob. While that connection is marked disconnected in Redis it waits a second and
        /// calls itself again. Otherwise it sets a completion flag and sends success or error.
        /// </summary>
        public void SendMessageToClientJob(torneTo.Web.Common.OperationStatusTypes statusTypes, string clientJobGuid, string serviceOperationJobGuid, string containerId)
        {
            torneTo.Web.Common.DebugLogger.LogDebug("JobController.SendMessageToClientJob(): start");
            IgSignalrUtility signalRClientHub = new IgSignalrUtility();
            // Same key that StartJob builds, so this looks up the list for the current value of
            // GetCurrentUiGuid(true).
            string jobIdAndSignalrClientIdResult = torneTo.Web.Common.RedisHelper.LoadFromCache("jobIdAndSignalrClientIdKey" + this.GetCurrentUiGuid(true));
            var signalrClientId = string.Empty;
            if (jobIdAndSignalrClientIdResult != null)
            {
                var jobSignalrClientIdArray = jobIdAndSignalrClientIdResult.Split(',');
                if (jobSignalrClientIdArray.Length > 0)
                {
                    // Takes the first "guid:clientId" pair that contains the GUID. Example: in
                    // "a1:c9,b2:d7" with GUID b2 it finds "b2:d7", and stripping "b2:" leaves
                    // client id "d7". With no match, signalrClientId stays empty.
                    string jobSignalrClientIdValue = Array.Find(jobSignalrClientIdArray, x => x.Contains(clientJobGuid));
                    if (jobSignalrClientIdValue != null)
                    {
                        signalrClientId = jobSignalrClientIdValue.Replace(clientJobGuid + ":", "");
                    }
                }
            }
            // Each retry happens after a one-second sleep on this thread and adds a nested call,
            // and retries go on for as long as the disconnect key for this client id exists.
            if (torneTo.Web.Common.RedisHelper.KeyExist("disconectedClientIdKeyPrefix" + signalrClientId))
            {
                Thread.Sleep(1000);
                this.SendMessageToClientJob(statusTypes, clientJobGuid, serviceOperationJobGuid,containerId);
                return;
            }
            else
            {
                // Written before sending, with a one-hour expiry, so the key is present even if
                // the SignalR send below throws.
                torneTo.Web.Common.RedisHelper.SaveInCache("jobCompletedKeyAndjobId-" + clientJobGuid, "true", TimeSpan.FromHours(1));
                // Success calls Send with the container id; any other status calls SendError with
                // only the client id and the GUID.
                if (statusTypes == torneTo.Web.Common.OperationStatusTypes.Success)
                {
                    torneTo.Web.Common.DebugLogger.LogDebug("send to signalr clientId:" + signalrClientId + ",clientJobGuid:" + clientJobGuid);
                    signalRClientHub.Send(signalrClientId , clientJobGuid, serviceOperationJobGuid, containerId);
                }
                else
                {
                    torneTo.Web.Common.DebugLogger.LogDebug("sendErro to signalr clientId:" + signalrClientId + ",clientJobGuid:" + clientJobGuid);
                    signalRClientHub.SendError(signalrClientId, clientJobGuid);
                }
            }
            torneTo.Web.Common.DebugLogger.LogDebug("JobController.SendMessageToClientJob(): End");
        }

        /// <summary>
        /// Consumes the cached service result for clientJobGuid and runs the component's AfterJob
        /// on it. When AfterJob's Tag is a JsonResult, its data is serialized into Data and its
        /// Message into Result. Any other path, exceptions included, returns a Failed
        /// JobMessageResult.
        /// </summary>
        public ActionResult AfterJobCompleted(string component, string operation, string clientJobGuid, string serviceOperationJobGuid)
        {
            torneTo.Web.Common.DebugLogger.LogDebug("JobController.AfterJobCompleted(): Start");
            JobMessageResult jobMessageResult;
            string result = string.Empty;
            try
            {
                string accessTokenKey = TokenKey;
                torneTo.Web.Common.DebugLogger.LogInfo("AfterJobCompleted  accestoken key set:" + !string.IsNullOrEmpty(accessTokenKey) + " serviceOperationJobGuid:" + serviceOperationJobGuid + " operationName:" + operation + " and clientJobGuid:" + clientJobGuid);
                // If no result is cached, the deserializer receives null and throws, and the catch
                // leads to the Failed reply below.
                result = torneTo.Web.Common.RedisHelper.LoadFromCache(clientJobGuid + CONST_JOB_CONTROLLER_OPERATION_RESULT_MESSAGE);
                jobMessageResult = Newtonsoft.Json.JsonConvert.DeserializeObject<JobMessageResult>(result);
                // Removed right after reading, so a second call for the same GUID has nothing to
                // consume and returns the Failed reply.
                torneTo.Web.Common.RedisHelper.RemoveFromCache(clientJobGuid + CONST_JOB_CONTROLLER_OPERATION_RESULT_MESSAGE);
                if (jobMessageResult != null)
                {
                    torneTo.Web.UI.Models.IJobManagement jobManagement = torneTo.Web.UI.Models.UIUtility.GetJobManager(component, this.ControllerContext, Url);
                    if (jobManagement != null)
                    {
                        // Client data is also removed once read. If AfterJob's Tag is then not a
                        // JsonResult, both cache entries are already gone and the Failed reply is
                        // returned.
                        var clientData = torneTo.Web.Common.RedisHelper.LoadFromCache(clientJobGuid + CONST_JOB_CONTROLLER_OPERATION_CLIENT_DATA);
                        torneTo.Web.Common.RedisHelper.RemoveFromCache(clientJobGuid + CONST_JOB_CONTROLLER_OPERATION_CLIENT_DATA);
                        torneTo.Web.Common.OperationResult operationResult = jobManagement.AfterJob(jobMessageResult.Data, jobMessageResult.Result, operation, serviceOperationJobGuid, clientData);
                        JsonResult odata = operationResult.Tag as JsonResult;
                        if (odata != null)
                        {
                            var clientResult = Newtonsoft.Json.JsonConvert.SerializeObject(odata.Data);
                            jobMessageResult.Data = clientResult;
                            jobMessageResult.Result = operationResult.Message;
                            return Json(jobMessageResult);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                torneTo.Web.Common.DebugLogger.LogError(exception);
            }
            torneTo.Web.Common.DebugLogger.LogDebug("JobController.AfterJobCompleted(): End");
            // Fallback reply. Data carries whatever raw cached string was read, which is empty
            // when nothing was found or when the lookup itself failed.
            jobMessageResult = new JobMessageResult() { Data = result, Component = component, Operation = operation, OperationStatus = torneTo.Web.Common.OperationStatusTypes.Failed.ToString(), Result = "Failed" };
            return Json(jobMessageResult);
        }

        /// <summary>
        /// Passes the raw cached result JSON to the component's JobError and returns its JsonResult
        /// Tag. Unlike AfterJobCompleted it leaves the cache entry in place. It returns null when
        /// there is no job manager, the Tag is not a JsonResult, or an exception occurs.
        /// </summary>
        public ActionResult JobErrorHandling(string clientJobGuid, string component, string operation)
        {
            torneTo.Web.Common.DebugLogger.LogDebug("JobController.JobErrorHandling(): Start");

            string result = string.Empty;
            try
            {
                string accessTokenKey = TokenKey;
                torneTo.Web.Common.DebugLogger.LogInfo("JobErrorHandling  accestoken key set:" + !string.IsNullOrEmpty(accessTokenKey) + " operationName:" + operation + " and clientJobGuid:" + clientJobGuid);
                result = torneTo.Web.Common.RedisHelper.LoadFromCache(clientJobGuid + CONST_JOB_CONTROLLER_OPERATION_RESULT_MESSAGE);
                torneTo.Web.UI.Models.IJobManagement jobManagement = torneTo.Web.UI.Models.UIUtility.GetJobManager(component, this.ControllerContext, Url);
                if (jobManagement != null)
                {
                    JsonResult odata = jobManagement.JobError(result, operation).Tag as JsonResult;
                    if (odata != null)
                    {
                        return odata;
                    }
                }
            }
            catch (Exception exception)
            {
                torneTo.Web.Common.DebugLogger.LogError(exception);
            }
            torneTo.Web.Common.DebugLogger.LogDebug("JobController.JobErrorHandling(): End");
            return null;
        }

        /// <summary>
        /// Deletes the watcher and the work job recorded for clientJobGuid and replies "success"
        /// when at least one deletion returns true. component and operation do not change the
        /// outcome.
        /// </summary>
        public ActionResult CancelJob(string clientJobGuid, string component, string operation)
        {
            torneTo.Web.Common.DebugLogger.LogDebug("JobController.CancelJob(): Start");
            bool isJobIdSuccess = false;
            bool isJobWatcherIdSucess = false;
            torneTo.Web.Common.JobIdentity jobIdentity=null;
            // The GUID arrives JSON-encoded, so a body value of "\"abc\"" becomes abc; a plain
            // unquoted value fails to deserialize and throws from here, outside any catch.
            clientJobGuid = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(clientJobGuid);
            // Present only between StartJob storing it and JobWatcher removing it once the work
            // job ends, so cancelling a finished job replies "failed".
            string result = torneTo.Web.Common.RedisHelper.LoadFromCache(CONST_JOB_WATCHER_ID_PREFIX + clientJobGuid);
            if (!string.IsNullOrEmpty(result))
            {
                 // Removed before deleting, so a repeated cancel finds nothing even if the
                 // deletions below both returned false.
                 torneTo.Web.Common.RedisHelper.RemoveFromCache(CONST_JOB_WATCHER_ID_PREFIX + clientJobGuid);
                 jobIdentity = Newtonsoft.Json.JsonConvert.DeserializeObject<torneTo.Web.Common.JobIdentity>(result);
            }
            if (jobIdentity != null)
                {
                    // The watcher is deleted before the work job. Each id is deleted only when
                    // present, and the reply depends on either result.
                    if (jobIdentity.WatcherJobId != null)
                        isJobWatcherIdSucess = torneTo.Web.UI.Utilities.JobManager.DeleteJob(jobIdentity.WatcherJobId);
                    if (jobIdentity.JobId !=null)
                        isJobIdSuccess = Utilities.JobManager.DeleteJob(jobIdentity.JobId);
                }
            if(isJobIdSuccess || isJobWatcherIdSucess)
            {
                return Json(new { status = "success", result = "Job/Watcher deleted" });
            }
            return Json(new { status = "failed", result = "Job deletion failed" });
        }

        public ActionResult Index()
        {
            // Lists every task JobManager reports and renders it with the default view.
            var allTasks = Utilities.JobManager.GetAllWebTasks();
            return View(allTasks);
        }

        /// <summary>
        /// True only for Succeeded or Error. NotFound and every other state count as not executed.
        /// </summary>
        public bool CheckJobExecuted(torneTo.Web.UI.Utilities.JobStates jobState)
        {
            return (jobState == torneTo.Web.UI.Utilities.JobStates.Succeeded || jobState == torneTo.Web.UI.Utilities.JobStates.Error);
        }
        /// <summary>
        /// The work job body queued by StartJob. It posts data to uri on the configured service and
        /// caches a JobMessageResult for 24 hours under jobGuid: Success with the response string,
        /// or Failed with a reported service exception or exception message. Nothing is thrown to
        /// JobManager, and empty data or uri caches nothing.
        /// </summary>
        public void StartJobProcess(string data, string uri, string accessTokenKey, string component, string operation, string jobGuid)
        {
            torneTo.Web.Common.DebugLogger.LogDebug("JobController.StartJob():: start");
            //Web call for this operation
            torneTo.Web.Common.OperationResult operationResult = new torneTo.Web.Common.OperationResult(torneTo.Web.Common.OperationStatusTypes.Failed);
            if (!string.IsNullOrEmpty(data) && !string.IsNullOrEmpty(uri))
            {
                try
                {
                    // uri from the job manager is resolved against this base address from
                    // appSettings.
                    var serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(serviceAddress);
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        client.DefaultRequestHeaders.Add("tokenkey", accessTokenKey);
                        // Ten-minute limit per service call; a timeout surfaces as an exception
                        // and is cached as Failed below.
                        client.Timeout = new TimeSpan(0, 10, 0);
                        // The data string goes through CommonUtility.Serialize before being sent
                        // as a UTF-8 JSON body.
                        HttpContent content = new StringContent(torneTo.Web.Common.CommonUtility.Serialize(data), Encoding.UTF8);
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        var response = client.PostAsync(uri, content).Result;//Blocking call!
                        if (response.IsSuccessStatusCode)
                        {
                            // The success body is read as a single string, which becomes Result in
                            // the cached message that AfterJobCompleted later hands to AfterJob.
                            string jobDetails = response.Content.ReadAsAsync<string>().Result;
                            operationResult = new torneTo.Web.Common.OperationResult(torneTo.Web.Common.OperationStatusTypes.Success, jobDetails);
                            var result = Newtonsoft.Json.JsonConvert.SerializeObject(new JobMessageResult { Data = data, Result = jobDetails, OperationStatus = operationResult.OperationStatus.ToString(), Component = component, Operation = operation });
                            torneTo.Web.Common.RedisHelper.SaveInCache(jobGuid + CONST_JOB_CONTROLLER_OPERATION_RESULT_MESSAGE, result, TimeSpan.FromHours(24));
                        }
                        else
                        {
                            // A non-success reply is read as ExceptionDetails. If that yields
                            // null, EnsureSuccessStatusCode throws, and the catch below caches an
                            // error result.
                            mLastExceptionOccured = response.Content.ReadAsAsync<torneTo.Web.Common.ExceptionDetails>().Result;
                            if (mLastExceptionOccured == null)
                            {
                                response.EnsureSuccessStatusCode();
                            }
                            // ReportException turns the service's ExceptionDetails into the
                            // message cached as Result.
                            string exceptionMessage = torneTo.Web.UI.Models.ExceptionHelper.ReportException(mLastExceptionOccured);
                            operationResult = new torneTo.Web.Common.OperationResult(torneTo.Web.Common.OperationStatusTypes.Failed, exceptionMessage);
                            var result = Newtonsoft.Json.JsonConvert.SerializeObject(new JobMessageResult { Data = data, Result = exceptionMessage, OperationStatus = operationResult.OperationStatus.ToString(), Component = component, Operation = operation });
                            torneTo.Web.Common.RedisHelper.SaveInCache(jobGuid + CONST_JOB_CONTROLLER_OPERATION_RESULT_MESSAGE, result, TimeSpan.FromHours(24));
                        }
                    }
                }
                catch (AggregateException ae)
                {
                    // Exceptions are logged and cached as an error result, and JobManager still
                    // sees the job as finished normally.
                    torneTo.Web.Common.DebugLogger.LogError(ae.InnerException == null ? ae : ae.InnerException);
                    torneTo.Web.Common.RedisHelper.SaveInCache(jobGuid + CONST_JOB_CONTROLLER_OPERATION_RESULT_MESSAGE, Newtonsoft.Json.JsonConvert.SerializeObject(new JobMessageResult { Data = data, Result = (ae.InnerException ?? ae).Message, OperationStatus = torneTo.Web.Common.OperationStatusTypes.Failed.ToString(), Component = component, Operation = operation }), TimeSpan.FromHours(24));
                }
                catch (Exception exception)
                {
                    torneTo.Web.Common.DebugLogger.LogError(exception);
                    torneTo.Web.Common.RedisHelper.SaveInCache(jobGuid + CONST_JOB_CONTROLLER_OPERATION_RESULT_MESSAGE, Newtonsoft.Json.JsonConvert.SerializeObject(new JobMessageResult { Data = data, Result = exception.Message, OperationStatus = torneTo.Web.Common.OperationStatusTypes.Failed.ToString(), Component = component, Operation = operation }), TimeSpan.FromHours(24));
                }
            }
            torneTo.Web.Common.DebugLogger.LogDebug("JobController.StartJob():: end");
        }

        /// <summary>
        /// Posts data to uri and reads back a JobIdentity, caching a JobMessageResult for 24 hours
        /// under clientJobGuid whose Result is that identity as JSON. Empty data or uri caches a
        /// Failed "parameters empty" result. Exceptions are logged and cache nothing, and the
        /// method then returns the JobIdentity created at the start with default values.
        /// </summary>
        private async Task<torneTo.Web.Common.JobIdentity> StartJobProcessAtService(string data, string uri, string accessTokenKey, string component, string operation, string clientJobGuid)
        {
            torneTo.Web.Common.DebugLogger.LogDebug("JobController.StartJobProcessAtService():: start");
            torneTo.Web.Common.JobIdentity jobIdentity = new torneTo.Web.Common.JobIdentity();
            torneTo.Web.Common.OperationResult operationResult = new torneTo.Web.Common.OperationResult(torneTo.Web.Common.OperationStatusTypes.Failed);
            if (!string.IsNullOrEmpty(data) && !string.IsNullOrEmpty(uri))
            {
                try
                {
                    var serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(serviceAddress);
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        client.DefaultRequestHeaders.Add("tokenkey", accessTokenKey);
                        client.Timeout = new TimeSpan(0, 10, 0);
                        HttpContent content = new StringContent(torneTo.Web.Common.CommonUtility.Serialize(data), Encoding.UTF8);
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        var response = client.PostAsync(uri, content).Result;//Blocking call!
                        if (response.IsSuccessStatusCode)
                        {
                            // On success the returned identity replaces the empty one made above,
                            // and its JSON is nested as a string inside the cached message.
                            jobIdentity = await response.Content.ReadAsAsync<torneTo.Web.Common.JobIdentity>();
                            operationResult = new torneTo.Web.Common.OperationResult(torneTo.Web.Common.OperationStatusTypes.Success, jobIdentity);
                            var result = Newtonsoft.Json.JsonConvert.SerializeObject(new JobMessageResult { Data = data, Result = Newtonsoft.Json.JsonConvert.SerializeObject(jobIdentity), OperationStatus = operationResult.OperationStatus.ToString(), Component = component, Operation = operation });
                            torneTo.Web.Common.RedisHelper.SaveInCache(clientJobGuid + CONST_JOB_CONTROLLER_OPERATION_RESULT_MESSAGE, result, TimeSpan.FromHours(24));
                        }
                        else
                        {
                            // Same handling as in StartJobProcess: a null ExceptionDetails makes
                            // EnsureSuccessStatusCode throw into the catches below, which only
                            // log.
                            mLastExceptionOccured = response.Content.ReadAsAsync<torneTo.Web.Common.ExceptionDetails>().Result;
                            if (mLastExceptionOccured == null)
                            {
                                response.EnsureSuccessStatusCode();
                            }
                            string exceptionMessage = torneTo.Web.UI.Models.ExceptionHelper.ReportException(mLastExceptionOccured);
                            operationResult = new torneTo.Web.Common.OperationResult(torneTo.Web.Common.OperationStatusTypes.Failed, exceptionMessage);
                            var result = Newtonsoft.Json.JsonConvert.SerializeObject(new JobMessageResult { Data = data, Result = exceptionMessage, OperationStatus = operationResult.OperationStatus.ToString(), Component = component, Operation = operation });
                            torneTo.Web.Common.RedisHelper.SaveInCache(clientJobGuid + CONST_JOB_CONTROLLER_OPERATION_RESULT_MESSAGE, result, TimeSpan.FromHours(24));
                        }
                    }
                }
                catch (AggregateException ae)
                {
                    torneTo.Web.Common.DebugLogger.LogError(ae.InnerException == null ? ae : ae.InnerException);
                }
                catch (Exception exception)
                {
                    torneTo.Web.Common.DebugLogger.LogError(exception);
                }
            }
            else
            {
                operationResult = new torneTo.Web.Common.OperationResult(torneTo.Web.Common.OperationStatusTypes.Failed);
                var result = Newtonsoft.Json.JsonConvert.SerializeObject(new JobMessageResult { Data = data, Result = "parameters empty", OperationStatus = operationResult.OperationStatus.ToString(), Component = component, Operation = operation });
                torneTo.Web.Common.RedisHelper.SaveInCache(clientJobGuid + CONST_JOB_CONTROLLER_OPERATION_RESULT_MESSAGE, result, TimeSpan.FromHours(24));
            }
            torneTo.Web.Common.DebugLogger.LogDebug("JobController.StartJobProcessAtService():: end");
            return jobIdentity;
        }

        /// <summary>
        /// Asks the job service for a job's result by posting serviceJobGuid to its jobresult
        /// endpoint. It returns Success with the string only when the body is non-null. A service
        /// error returns Failed with the reported message. Empty arguments return Failed with
        /// "parameters empty", and exceptions return Failed with no message.
        /// </summary>
        private async Task<torneTo.Web.Common.OperationResult> GetJobResulFromService(string accessTokenKey, string serviceJobGuid)
        {
            torneTo.Web.Common.DebugLogger.LogDebug("JobController.GetJobResulFromService():: start");
            torneTo.Web.Common.OperationResult operationResult = new torneTo.Web.Common.OperationResult(torneTo.Web.Common.OperationStatusTypes.Failed);
            if (!string.IsNullOrEmpty(accessTokenKey) && !string.IsNullOrEmpty(serviceJobGuid))
            {
                try
                {
                    var serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(serviceAddress);
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        client.DefaultRequestHeaders.Add("tokenkey", accessTokenKey);
                        client.Timeout = new TimeSpan(0, 10, 0);
                        // The request URL is absolute, built from the same appSettings address, so
                        // BaseAddress does not change where this request goes.
                        var response = await client.PostAsJsonAsync(serviceAddress + "/Services/JobService.svc/job/jobresult", serviceJobGuid);
                        if (response.IsSuccessStatusCode)
                        {
                            string jobResult = await response.Content.ReadAsAsync<string>();
                            // A successful reply with a null body leaves the initial Failed
                            // result, which has no message.
                            if (jobResult != null)
                            {
                                operationResult = new torneTo.Web.Common.OperationResult(torneTo.Web.Common.OperationStatusTypes.Success, jobResult);
                            }
                        }
                        else
                        {
                            mLastExceptionOccured = response.Content.ReadAsAsync<torneTo.Web.Common.ExceptionDetails>().Result;
                            if (mLastExceptionOccured == null)
                            {
                                torneTo.Web.Common.DebugLogger.LogDebug("JobController.GetJobResulFromService() Exception");
                                response.EnsureSuccessStatusCode();
                            }
                            string exceptionMessage = torneTo.Web.UI.Models.ExceptionHelper.ReportException(mLastExceptionOccured);
                            torneTo.Web.Common.DebugLogger.LogDebug("JobController.GetJobResulFromService() Exception message:" + exceptionMessage);
                            operationResult = new torneTo.Web.Common.OperationResult(torneTo.Web.Common.OperationStatusTypes.Failed, exceptionMessage);
                        }
                    }
                }
                catch (AggregateException ae)
                {
                    torneTo.Web.Common.DebugLogger.LogError(ae.InnerException == null ? ae : ae.InnerException);
                }
                catch (Exception exception)
                {
                    torneTo.Web.Common.DebugLogger.LogError(exception);
                }
            }
            else
            {
                operationResult = new torneTo.Web.Common.OperationResult(torneTo.Web.Common.OperationStatusTypes.Failed, "parameters empty");
            }
            torneTo.Web.Common.DebugLogger.LogDebug("JobController.GetJobResulFromService():: end");
            return operationResult;
        }

        /// <summary>
        /// Posts jobId to the job service's jobstate endpoint and returns the deserialized
        /// JobStates. NotFound is returned when either argument is empty, when the reply is not a
        /// success status, or when an exception is caught and logged.
        /// </summary>
        private async Task<torneTo.Web.UI.Utilities.JobStates> GetJobState(string accessTokenKey, string jobId)
        {
            torneTo.Web.Common.DebugLogger.LogDebug("JobController.GetJobState():: start");
            torneTo.Web.UI.Utilities.JobStates jobStates = torneTo.Web.UI.Utilities.JobStates.NotFound;

            if (!string.IsNullOrEmpty(accessTokenKey) && !string.IsNullOrEmpty(jobId))
            {
                try
                {
                    var serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(serviceAddress);
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        client.DefaultRequestHeaders.Add("tokenkey", accessTokenKey);
                        client.Timeout = new TimeSpan(0, 10, 0);
                        var response = await client.PostAsJsonAsync(serviceAddress + "/Services/JobService.svc/job/jobstate", jobId);
                        if (response.IsSuccessStatusCode)
                        {
                            // The success body must deserialize to a JobStates value; a body that
                            // cannot throws and is caught below, leaving NotFound.
                            jobStates = await response.Content.ReadAsAsync<torneTo.Web.UI.Utilities.JobStates>();
                        }
                    }
                }
                catch (AggregateException ae)
                {
                    torneTo.Web.Common.DebugLogger.LogError(ae.InnerException == null ? ae : ae.InnerException);
                }
                catch (Exception exception)
                {
                    torneTo.Web.Common.DebugLogger.LogError(exception);
                }
            }
            torneTo.Web.Common.DebugLogger.LogDebug("JobController.GetJobState():: end");

            return jobStates;
        }
    }
}
