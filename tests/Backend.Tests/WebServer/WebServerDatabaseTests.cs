using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;

namespace Backend.Tests.WebServer
{
    /// <summary>
    /// The web server's start creates and migrates its tenant's database (Startup's UpdateDatabase)
    /// and gives a customer there with no e-mail templates the default set (Seed).
    /// </summary>
    // The web server makes the status tracker, whose metadata cache loads once per process.
    [Collection("Status metadata")]
    public class WebServerDatabaseTests
    {
        [Fact]
        public async Task ItsStartCreatesAndMigratesTheTenantDatabase()
        {
            using var server = new TestWebServer();

            // The server has started: the migrator finds its new database up to date.
            var migrator = server.Services.GetRequiredService<IDatabaseMigrator>();
            Assert.Equal(MigrationMode.UpToDate, await migrator.PerformMigration(Guid.Empty));
        }

        [Fact]
        public async Task TheNextStartGivesACustomerWithoutTemplatesTheDefaults()
        {
            using var first = new TestWebServer();
            int customerId;
            using (var db = await first.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var customer = new Customer { Name = "Northwind", ServerAddress = "127.0.0.1" };
                db!.Customers.Add(customer);
                await db.SaveChangesAsync();
                customerId = customer.Id;
            }

            using var next = new TestWebServer(first.Database);
            using var after = await next.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var templates = await after!.EmailTemplates.Where(t => t.CustomerId == customerId).ToListAsync();

            Assert.Equal(9, templates.Count);
            Assert.Contains(templates, t => t.Name == "Invitation-attendee" && t.FileName == "Invitation-attendee.html");
        }
    }
}
