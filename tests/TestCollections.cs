// The tests share process-wide state (appSettings that some tests point at a local listener, HttpContext.Current,
// the stand-ins' stores), so they run one at a time. Mono's thread pool grows slowly, and the tests' blocking calls
// (Redis, self-hosted services, the UI's stand-in listener) would starve it: it starts with room for them.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace torneTo.Tests
{
    internal static class TestProcess
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Start() => System.Threading.ThreadPool.SetMinThreads(64, 64);
    }
}
