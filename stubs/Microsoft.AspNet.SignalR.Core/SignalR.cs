// Stands in for the ASP.NET SignalR server (Microsoft.AspNet.SignalR.Core). Plain stand-in with no transport:
// MapSignalR registers the hub path; a hub context's Clients proxies record each client-method call
// (hub, method, arguments) in the outbox of every connection it targets, where a transport would pick it up.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR.Infrastructure;

namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub : IDisposable
    {
        /// <summary>
        /// SignalR's Hub gives the connection id through Context.ConnectionId. This stub has a
        /// settable ConnectionId of its own and no Context, Clients or Groups.
        /// </summary>
        public string ConnectionId { get; set; }
        public void Dispose() { }
    }

    public class HubConfiguration { public bool EnableDetailedErrors { get; set; } }

    public interface IConfigurationManager
    {
        TimeSpan ConnectionTimeout { get; set; }
        TimeSpan DisconnectTimeout { get; set; }
        TimeSpan? KeepAlive { get; set; }
    }

    public class DefaultConfigurationManager : IConfigurationManager
    {
        public TimeSpan ConnectionTimeout { get; set; } = TimeSpan.FromSeconds(110);
        public TimeSpan DisconnectTimeout { get; set; } = TimeSpan.FromSeconds(30);
        public TimeSpan? KeepAlive { get; set; } = TimeSpan.FromSeconds(10);
    }

    public interface IHubContext { IHubConnectionContext<dynamic> Clients { get; } }

    public static class GlobalHost
    {
        public static IConfigurationManager Configuration { get; } = new DefaultConfigurationManager();
        public static IConnectionManager ConnectionManager { get; } = new ConnectionManager();
    }
}

namespace Microsoft.AspNet.SignalR.Hubs
{
    public interface IHubConnectionContext<T>
    {
        T All { get; }
        T Client(string connectionId);
        T Clients(IList<string> connectionIds);
    }

    /// <summary>One client-method call as sent to a connection.</summary>
    public class ClientMessage
    {
        public string Hub { get; set; }
        public string Method { get; set; }
        public object[] Args { get; set; }
    }
}

namespace Microsoft.AspNet.SignalR.Infrastructure
{
    public interface IConnectionManager { IHubContext GetHubContext<T>() where T : Hub; }

    public class ConnectionManager : IConnectionManager
    {
        /// <summary>Messages waiting per connection id; "All" sends to every connection known here.</summary>
        public static readonly ConcurrentDictionary<string, ConcurrentQueue<ClientMessage>> Outbox = new ConcurrentDictionary<string, ConcurrentQueue<ClientMessage>>();

        /// <summary>
        /// The hub name here is always the class name. SignalR uses a HubName attribute first when
        /// one is present.
        /// </summary>
        public IHubContext GetHubContext<T>() where T : Hub { return new HubContext(typeof(T).Name); }

        private class HubContext : IHubContext
        {
            public HubContext(string hub) { Clients = new Connections(hub); }
            public IHubConnectionContext<dynamic> Clients { get; }
        }

        private class Connections : IHubConnectionContext<object>
        {
            private readonly string hub;
            public Connections(string hub) { this.hub = hub; }
            /// <summary>
            /// All reaches only ids that already have a queue in Outbox, which are those sent to
            /// before by id. SignalR's All reaches every connected client.
            /// </summary>
            public object All => new ClientProxy(hub, () => Outbox.Keys.ToList());
            public object Client(string connectionId) => new ClientProxy(hub, () => new[] { connectionId });
            public object Clients(IList<string> connectionIds) => new ClientProxy(hub, () => connectionIds);
        }

        private class ClientProxy : DynamicObject
        {
            private readonly string hub; private readonly Func<IEnumerable<string>> targets;
            public ClientProxy(string hub, Func<IEnumerable<string>> targets) { this.hub = hub; this.targets = targets; }
            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                foreach (var id in targets().Where(i => i != null))
                    Outbox.GetOrAdd(id, _ => new ConcurrentQueue<ClientMessage>()).Enqueue(new ClientMessage { Hub = hub, Method = binder.Name, Args = args });
                result = System.Threading.Tasks.Task.FromResult(0);
                return true;
            }
        }
    }
}

namespace Owin
{
    public static class OwinExtensions
    {
        public static IAppBuilder MapSignalR(this IAppBuilder builder, string path, HubConfiguration configuration)
        { builder.Properties["signalr.path"] = path; return builder.Use(configuration); }
    }
}
