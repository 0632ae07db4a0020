// Stands in for Microsoft.WindowsAzure.ServiceRuntime. Plain stand-in: the program does not run as an Azure
// role here, so there is no role environment (IsAvailable is false) and no role host calls RoleEntryPoint.
using System;

namespace Microsoft.WindowsAzure.ServiceRuntime
{
    public abstract class RoleEntryPoint
    {
        public virtual bool OnStart() { return true; }
        public virtual void Run() { }
        public virtual void OnStop() { }
    }

    public class RoleInstance { public string Id { get; internal set; } }

    public static class RoleEnvironment
    {
        public static bool IsAvailable => false;
        public static bool IsEmulated => false;
        public static RoleInstance CurrentRoleInstance { get { throw new InvalidOperationException("There is no Azure role environment on this server."); } }
    }
}
