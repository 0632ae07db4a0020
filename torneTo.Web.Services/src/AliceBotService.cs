/*
 * Exposes one service operation that passes a JSON backlog payload to a repository built over a
 * persistence server and returns the repository's string reply. Any exception is logged and caught
 * here, so callers get an empty string instead of the exception.
 */
using torneTo.BAL.Repositories;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using System;

namespace torneTo.Web.Services
{
    /// <summary>
    /// This service is provided for aliceBot team
    /// </summary>
    [ErrorBehavior(EnforceFaultContract = false, ErrorHandlerType = typeof(ErrorHandler))]
    public class AliceBotService : IAliceBotService
    {
        public string PublishBacklogWorkItems(string publishBacklogJsonData)
        {
            DebugLogger.LogStart("AliceBotService", "PublishBacklogWorkItems");
            // This stays empty when any step below throws, and that empty value is what the caller
            // receives on failure.
            var publishBacklogWorkItemsResponse = string.Empty;
            try
            {
                IPersistenceServer persistServer = BALCommon.GetPersistenceServer(workspaceType: null, providerIdentifier: null);
                AliceBotRepository _publishBacklogProvider = new AliceBotRepository(persistServer, FileType.AliceBot.ToString());
                publishBacklogWorkItemsResponse = _publishBacklogProvider.PublishBacklogWorkItems(publishBacklogJsonData);
            }
            catch(Exception error)
            {
                // Logs the inner exception when one exists, otherwise the caught exception itself.
                DebugLogger.LogError(error.InnerException ?? error);
                DebugLogger.LogEnd("AliceBotService", "PublishBacklogWorkItems");
            }
            DebugLogger.LogEnd("AliceBotService", "PublishBacklogWorkItems");
            return publishBacklogWorkItemsResponse;
        }
    }
}
