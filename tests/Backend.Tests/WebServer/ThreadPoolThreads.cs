using System.Runtime.CompilerServices;

namespace Backend.Tests.WebServer
{
    /// <summary>
    /// The tests share one process, in which many web servers run at once, and the program blocks
    /// pool threads on tasks in places. The pool then adds threads about one a second and queued
    /// work (timer callbacks, socket reads) waits for seconds: a stand-in's heartbeat can come later
    /// than the comm server's time limit. With more threads at hand from the start it does not.
    /// </summary>
    internal static class ThreadPoolThreads
    {
        [ModuleInitializer]
        internal static void Raise() => ThreadPool.SetMinThreads(256, 256);
    }
}
