using System;
using System.IO;
using AzureDevOpsStandIn;

namespace torneTo.Tests.Vso
{
    /// <summary>Points the Azure DevOps stand-in at a store folder of this test run (unless one is set) and names the sample.</summary>
    internal static class VsoStandIn
    {
        internal static readonly Uri Collection = new Uri("http://127.0.0.1/tfs/DefaultCollection/");
        internal const string Project = HostStore.SampleProject, Token = "alice-token";

        internal static HostStore Store
        {
            get
            {
                if (Environment.GetEnvironmentVariable(HostStore.FolderSetting) == null)
                    Environment.SetEnvironmentVariable(HostStore.FolderSetting, Path.Combine(Path.GetTempPath(), "azdo-standin-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id));
                return HostStore.Current;
            }
        }

        /// <summary>Whether the work item is one of the sample's own: other tests of the run add theirs to the same store, dated now.</summary>
        internal static bool InSample(int id)
        {
            var item = Store.GetWorkItem(id);
            return item != null && item.Revisions[0].ChangedDate < HostStore.SampleStart.AddDays(30);
        }
    }
}
