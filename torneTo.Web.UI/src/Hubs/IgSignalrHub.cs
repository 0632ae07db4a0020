using Microsoft.AspNet.SignalR;

namespace torneTo.Web.UI.Hubs
{
    /// <summary>
    /// The hub that the pages connect to (at /Models/signalr); the server pushes job results, errors,
    /// notifications and streamed answers to them through IgSignalrUtility.
    /// </summary>
    public class IgSignalrHub : Hub
    {
    }
}
