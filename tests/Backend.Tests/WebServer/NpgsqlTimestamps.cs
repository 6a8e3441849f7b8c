using System.Runtime.CompilerServices;

namespace Backend.Tests.WebServer
{
    /// <summary>
    /// The programs switch Npgsql to its legacy timestamps when they register the database (102
    /// AddPostgresDatabaseOperations), before Npgsql is first used. Npgsql reads the switch once, so a
    /// test that opens a connection before any web server has started would fix it off for the run.
    /// </summary>
    internal static class NpgsqlTimestamps
    {
        [ModuleInitializer]
        internal static void Use() => AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
    }
}
