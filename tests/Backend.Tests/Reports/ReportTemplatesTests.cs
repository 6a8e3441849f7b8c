/*
 * Seeds a customer and its administrator directly into the tenant database, then drives the report
 * settings template endpoints with a signed-in HTTP client. One template is saved for the
 * DoorActivity report and listed back under that report only. A second save under the same name in
 * another letter case is refused. The template is then renamed with a body that carries only the
 * name, and the last read shows the stored settings outlived the rename.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using Backend.Tests.Status;

namespace Backend.Tests.Reports
{
    /// <summary>
    /// Saved report settings (/api/ReportsSettingsTemplates) of the signed-in administrator.
    /// </summary>
    public class ReportTemplatesTests
    {
        [Fact]
        public async Task SavedTemplateIsListedForItsReportAndItsNameIsNotTakenTwice()
        {
            await using var web = new SignedInWebServer();
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer("Customer", "", new byte[16], new byte[16], new byte[16]) { ServerAddress = "127.0.0.1", ServerPort = 11000 });
                db!.Customers.Add(customer);
                // Saving here gives the customer its generated Id, which the administrator below
                // takes through CustomerId rather than through a navigation property.
                await db.SaveChangesAsync();
                db.Administrators.Add(new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { CustomerId = customer.Id });
                await db.SaveChangesAsync();
            }
            using var client = web.Factory.CreateClient();
            // The session cookie of SignedInWebServer goes with every request of this client, so
            // each call runs as the signed-in administrator.
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);
            StringContent Template(string name) => new("{\"Name\":\"" + name + "\",\"ReportName\":\"DoorActivity\",\"Settings\":{\"selectedDoors\":[3]}}",
                Encoding.UTF8, "application/json");

            var added = await client.PostAsync("/api/ReportsSettingsTemplates", Template("Mornings"));
            Assert.Equal(HttpStatusCode.OK, added.StatusCode);

            var listed = Assert.Single((JArray)JObject.Parse(await client.GetStringAsync("/api/ReportsSettingsTemplates/DoorActivity"))["results"]!);
            Assert.Equal("Mornings", (string)listed["name"]!);
            // Settings were posted as a JSON object but come back as a string, so it is parsed a
            // second time to reach selectedDoors, whose first entry is the 3 that was sent.
            Assert.Equal(3, (int)JObject.Parse((string)listed["settings"]!)["selectedDoors"]![0]!);
            Assert.Empty((JArray)JObject.Parse(await client.GetStringAsync("/api/ReportsSettingsTemplates/UserActivity"))["results"]!);

            // Mornings and mornings differ only in case, and the second save is still refused, so
            // the name check ignores case at least for this pair.
            var again = await client.PostAsync("/api/ReportsSettingsTemplates", Template("mornings"));
            Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
            Assert.Contains(ProtectorNet.Lang.Validation.NameInUse, await again.Content.ReadAsStringAsync());

            // A rename alone keeps the stored settings.
            var id = (int)JObject.Parse(await added.Content.ReadAsStringAsync())["id"]!;
            var renamed = await client.PutAsync($"/api/ReportsSettingsTemplates/{id}", new StringContent("{\"Name\":\"Early mornings\"}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.OK, renamed.StatusCode);
            var relisted = Assert.Single((JArray)JObject.Parse(await client.GetStringAsync("/api/ReportsSettingsTemplates/DoorActivity"))["results"]!);
            Assert.Equal("Early mornings", (string)relisted["name"]!);
            Assert.Equal(3, (int)JObject.Parse((string)relisted["settings"]!)["selectedDoors"]![0]!);
        }
    }
}
