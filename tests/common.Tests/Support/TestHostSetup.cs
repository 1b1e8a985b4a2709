using System.Threading;

namespace System.Runtime.CompilerServices
{
    /// <summary>Marks a method the compiler calls when the module loads (declared here: net48 lacks it).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace common.Tests.Support
{
    internal static class TestHostSetup
    {
        /// <summary>
        /// The library blocks thread-pool threads while it waits (serial readers, polling channels), and the tests run
        /// in parallel; Mono's pool grows slowly and not at all while the CPU is busy, so it starts with enough threads.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void GrowThreadPool()
        {
            ThreadPool.SetMinThreads(64, 64);
        }
    }
}
