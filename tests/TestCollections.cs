// Mono's thread pool grows slowly, and the tests' blocking calls (Redis, the services, the UI's stand-in listener)
// would starve it: the test process starts it with room for them.
// The UI's HtmlSanitizer (AngleSharp) registers the Windows build of CodePagesEncodingProvider, whose code page 0
// calls kernel32 and throws under Mono; Mono's HttpListener (the tests' self-hosted services and stand-in listener)
// asks for code page 0 when it reads a request, fails and never answers. The test process answers code page 0
// first, as Mono does without providers.

[assembly: torneTo.Tests.NoRequestContextLeftAttribute]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace torneTo.Tests
{
    /// <summary>
    /// A request context (HttpContext.Current, one per thread) that a test leaves on its pool thread is not the next
    /// test's: each test starts and ends on its thread with none.
    /// </summary>
    internal sealed class NoRequestContextLeftAttribute : Xunit.Sdk.BeforeAfterTestAttribute
    {
        public override void Before(System.Reflection.MethodInfo methodUnderTest) => System.Web.HttpContext.Current = null;
        public override void After(System.Reflection.MethodInfo methodUnderTest) => System.Web.HttpContext.Current = null;
    }

    internal static class TestProcess
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Start()
        {
            System.Threading.ThreadPool.SetMinThreads(64, 64);
            System.Text.Encoding.RegisterProvider(new DefaultCodePage());
            // The program reads its configuration state once a process: the test process reads its own (none) before a
            // UI test puts the UI's settings beside it, so that every order of the tests runs in the same state.
            _ = torneTo.Web.Common.CommonUtility.ConfigurationState;
            // Every test works on this run's own Azure DevOps stand-in store, whichever test reaches the stand-in first,
            // freshly seeded: a folder left by an earlier process of the same id is removed.
            if (System.Environment.GetEnvironmentVariable(AzureDevOpsStandIn.HostStore.FolderSetting) == null)
            {
                string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "azdo-standin-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);
                if (System.IO.Directory.Exists(folder)) System.IO.Directory.Delete(folder, true);
                System.Environment.SetEnvironmentVariable(AzureDevOpsStandIn.HostStore.FolderSetting, folder);
            }
            // And on its own MongoDB database: the store's work item ids, reviews' among them, start again with each run, and
            // an earlier run's documents of a review of the same id (its responses) were this run's.
            if (System.Environment.GetEnvironmentVariable("MONGODB_DBNAME") == null)
                System.Environment.SetEnvironmentVariable("MONGODB_DBNAME", "torneToTests" + System.Guid.NewGuid().ToString("N"));
        }

        private sealed class DefaultCodePage : System.Text.EncodingProvider
        {
            public override System.Text.Encoding GetEncoding(int codepage) => codepage == 0 ? System.Text.Encoding.Default : null;
            public override System.Text.Encoding GetEncoding(string name) => null;
        }
    }
}
