// Mono 6.8 can crash (SIGSEGV in mono_assembly_load_reference) when test threads resolve the same assembly
// references at once: the test process loads every assembly beside it, with its types, on one thread first.

namespace torneTo.Tests
{
    internal static class AssemblyPreload
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Start()
        {
            string folder = System.IO.Path.GetDirectoryName(typeof(AssemblyPreload).Assembly.Location);
            foreach (string path in System.IO.Directory.GetFiles(folder, "*.dll"))
            {
                try { System.Reflection.Assembly.Load(System.Reflection.AssemblyName.GetAssemblyName(path)).GetTypes(); }
                catch (System.Exception) { }
            }
        }
    }
}
