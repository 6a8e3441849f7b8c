using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using ProtectorNet.Config.Abstract;

namespace Backend.Tests.WebServer
{
    /// <summary>
    /// The web server as its Program starts it, on a PostgreSQL database of its own on the server of
    /// BACKEND_TEST_DB (default the local server .ci/run starts). Its start creates and migrates that
    /// database; the server that made up the name drops it when disposed. The path locator finds no
    /// installed settings file under the test host, so the provider the file would give is set here.
    /// </summary>
    public sealed class TestWebServer : WebApplicationFactory<App.WebServer.Program>
    {
        public static readonly string Server = Environment.GetEnvironmentVariable("BACKEND_TEST_DB")
            ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";

        private readonly bool _ownsDatabase;

        public string Database { get; }

        public TestWebServer() : this("backend_web_" + Guid.NewGuid().ToString("N")[..12])
        {
            _ownsDatabase = true;
        }

        /// <summary>
        /// A later start on the database of another server (which drops it).
        /// </summary>
        public TestWebServer(string database)
        {
            Database = database;
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder
                .ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string?>
                {
                    ["ConnectionStrings:MainDatabaseContext"] = new NpgsqlConnectionStringBuilder(Server) { Database = Database }.ToString()
                }))
                .ConfigureTestServices(services =>
                {
                    services.AddSingleton(new WebServerOptions { DatabaseProvider = DatabaseProviderType.Postgre });
                });
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!disposing || !_ownsDatabase)
                return;
            NpgsqlConnection.ClearAllPools();
            using var conn = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(Server) { Database = "postgres" }.ToString());
            conn.Open();
            using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{Database}\" WITH (FORCE)", conn);
            drop.ExecuteNonQuery();
        }
    }
}
