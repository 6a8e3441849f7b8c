using System.Text;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using Backend.Tests.Status;

namespace Backend.Tests.Schedules
{
    /// <summary>
    /// What the schedule tests start from: a customer with one partition and the signed-in administrator
    /// (id 1, whom the activity log names), and a signed-in client of the web server.
    /// </summary>
    internal static class Schedule
    {
        public static async Task<int> AddPartition(SignedInWebServer web)
        {
            using var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
            var partition = new Partition("Partition") { Customer = customer };
            db.Partitions.Add(partition);
            db.Administrators.Add(new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
            await db.SaveChangesAsync();
            return partition.Id;
        }

        public static HttpClient Client(SignedInWebServer web)
        {
            var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);
            return client;
        }

        public static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");
    }
}
