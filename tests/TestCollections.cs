// Mono's thread pool grows slowly, and the tests' blocking calls (Redis, the services, the UI's stand-in listener)
// would starve it: the test process starts it with room for them.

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
