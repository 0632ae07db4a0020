/*
 * Fetches the work item project of a client's working project and wraps it in an OperationResult,
 * logging debug traces and the time taken. A null client or a missing working project gives a
 * Failed result, and any exception is logged and returned inside a Failed result instead of being
 * thrown.
 */
using System;
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    internal sealed class TFSUtility
    {
        public static OperationResult GetTfsWiWorkingProject(ITFSClient tfsClient, string accessTokenKey = null)
        {
            DebugLogger.LogDebug("TFSUtility.GetTfsWiWorkingProject::Start");
            var oldTime = DateTime.Now.Ticks;
            OperationResult result = null;
            try
            {
                IWIProject wiProject = null;
                // Only logs; the branch below makes the real decision.
                if (tfsClient != null && tfsClient.WorkingProject == null)
                {
                    DebugLogger.LogDebug("tfsClient.WorkingProject is null");
                }
                if (tfsClient != null && tfsClient.WorkingProject != null)
                {
                    wiProject = tfsClient.Project;
                    // A null project still yields a Success result that carries null, so callers
                    // must check the payload as well as the status.
                    if (wiProject == null)
                    {
                        DebugLogger.LogDebug("wiProject = tfsClient.WIManager.GetProject() is null");
                    }

                    result = new OperationResult(OperationStatusTypes.Success, wiProject);
                }
                else
                {
                    result = new OperationResult(OperationStatusTypes.Failed, "Unable to get working project");
                    DebugLogger.LogDebug("Unable to get working project");
                }
            }
            catch (Exception err)
            {
                PersistenceUtility.Log(LogLevel.Error, err);
                result = new OperationResult(OperationStatusTypes.Failed, null, err);
                DebugLogger.LogDebug("Exception" + err.Message);
            }
            // Elapsed time comes from DateTime.Now ticks; only the minutes, seconds and
            // milliseconds parts are printed, so a run of 1 h 2 min 3 s shows as 2 mins 3 secs.
            var newTime = DateTime.Now.Ticks - oldTime;
            var elapsedSpan = new TimeSpan(newTime);
            DebugLogger.LogInfo("Time taken to GetTfsWiWorkingProject is: " + elapsedSpan.Minutes + " mins " + elapsedSpan.Seconds + " secs " + elapsedSpan.Milliseconds + " millisec.");
            DebugLogger.LogDebug("TFSUtility.GetTfsWiWorkingProject::End");
            return result;
        }

    }
}
