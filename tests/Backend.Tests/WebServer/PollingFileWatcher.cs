using System.Runtime.CompilerServices;

namespace Backend.Tests.WebServer
{
    /// <summary>
    /// Each web server a test starts watches its settings files for changes. With inotify, one
    /// watcher each, the hosts of a whole test run (and of other runs on the machine) reach the user's
    /// limit of 128 instances and the next start fails; polling watchers take none.
    /// </summary>
    internal static class PollingFileWatcher
    {
        [ModuleInitializer]
        internal static void Use() => Environment.SetEnvironmentVariable("DOTNET_USE_POLLING_FILE_WATCHER", "1");
    }
}
