/*
 * Pushes messages from server code to browser clients over SignalR. Each instance fetches the
 * IgSignalrHub context from the global connection manager. Every method then invokes a named
 * client-side function on one connection, on a list of connections, or on all connected clients.
 */
#region

using System.Collections.Generic;
using System.Web.Mvc;
using torneTo.Web.UI.Hubs;
using Microsoft.AspNet.SignalR;

#endregion

namespace torneTo.Web.UI.Models.SignalR.Utilities
{
    public class IgSignalrUtility
    {
        public IgSignalrUtility()
        {
            HubContext = GlobalHost.ConnectionManager.GetHubContext<IgSignalrHub>();
        }

        private IHubContext HubContext { get; set; }

        public void Send(string clientId, string clientJobGuid, string serviceOperationJobGuid, string containerId)
        {
            // Client methods are dispatched dynamically, so the method name is not checked at
            // compile time and is sent to the client exactly as written.
            HubContext.Clients.Client(clientId).sendMessageToClient(clientJobGuid, serviceOperationJobGuid, containerId);
        }

        public void SendError(string clientId, string clientJobGuid)
        {
            HubContext.Clients.Client(clientId).sendErrorMessageToClient(clientJobGuid);
        }

        public void SendBaselineInfo(string clientId, JsonResult result)
        {
            HubContext.Clients.Client(clientId).sendBaselineInfoToClient(result);
        }

        public void SendSmartDocsInfo(string clientId, JsonResult result)
        {
            HubContext.Clients.Client(clientId).sendSmartDocsInfoToClient(result);
        }

        public void NotifyToAllClients(Common.Notification notification)
        {
            HubContext.Clients.All.notifyToClient(notification);
        }

        public void NotifyToClient(List<string> clientIds, Common.Notification notification)
        {
            HubContext.Clients.Clients(clientIds).notifyToClient(notification);
        }

        public void SendAliceGptStream(string clientId, string result, string streamId, string tokenUsed, string tokenLimit)
        {
            // The client id is passed both as the target connection and as the first argument of
            // the client call.
            HubContext.Clients.Client(clientId).sendAliceGptStream(clientId, result, streamId, tokenUsed, tokenLimit);
        }
    }
}
