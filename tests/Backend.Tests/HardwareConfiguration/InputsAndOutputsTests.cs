/*
 * Seeds an installed I/O panel directly in the database with one input and one relay of each of
 * two usages, then reads /api/Inputs and /api/Outputs over HTTP. Only the Aux_In input and the
 * Aux_Out relay are expected, each carrying the panel's name as parentName, which shows both
 * listings filter by usage.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using Backend.Tests.Status;

namespace Backend.Tests.HardwareConfiguration
{
    /// <summary>
    /// The web server's inputs and outputs (/api/Inputs, /api/Outputs): the aux inputs and aux
    /// outputs of an I/O panel's site, each named with its panel; door inputs and relays are not listed.
    /// </summary>
    [Collection("Status metadata")]
    public class InputsAndOutputsTests
    {
        [Fact]
        public async Task OnlyTheAuxInputsAndAuxOutputsAreListedWithTheirPanel()
        {
            await using var web = new SignedInWebServer();
            var model = await web.Factory.Services.GetRequiredService<IPanelModelManager>().FindPanelModel("POE-IO-64");
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                // This customer is created without InTrial, unlike the customers made by the other
                // tests' helpers.
                var customer = new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 };
                var partition = new Partition("Partition") { Customer = customer };
                var site = new Site("Plant", "", TimeZoneInfo.Utc.StandardName) { Partition = partition, Customer = customer };
                db!.Sites.Add(site);
                db.Administrators.Add(new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
                // Saved first so site.Id is set before the panel constructor takes it.
                await db.SaveChangesAsync();
                var panel = new IOPanel(customer, partition, model, site.Id, "Plant IO", "", "0012F3000002", 0, 1) { Installed = true };
                // Each pair puts an item the listing should show beside one it should leave out:
                // Smoke and Siren are aux, while Gate contact and Gate strike serve a door.
                panel.InputConfigurationItems.Add(new IOInputConfiguration { Name = "Smoke", IndexOnPanel = 1, InputUsage = IOInputUsage.Aux_In, Customer = customer });
                panel.InputConfigurationItems.Add(new IOInputConfiguration { Name = "Gate contact", IndexOnPanel = 2, InputUsage = IOInputUsage.Door_Contact, Customer = customer });
                panel.RelayConfigurationItems.Add(new IORelayConfiguration { Name = "Siren", IndexOnPanel = 1, RelayUsage = IORelayUsage.Aux_Out, Customer = customer });
                panel.RelayConfigurationItems.Add(new IORelayConfiguration { Name = "Gate strike", IndexOnPanel = 2, RelayUsage = IORelayUsage.Door_Strike, Customer = customer });
                db.Panels.Add(panel);
                await db.SaveChangesAsync();
            }
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            var inputs = await client.GetAsync("/api/Inputs");
            var outputs = await client.GetAsync("/api/Outputs");

            Assert.True(inputs.StatusCode == HttpStatusCode.OK, await inputs.Content.ReadAsStringAsync());
            Assert.True(outputs.StatusCode == HttpStatusCode.OK, await outputs.Content.ReadAsStringAsync());
            // Assert.Single fails if the door contact or door strike also appears, and it returns
            // the one entry for the field checks below.
            var input = Assert.Single(JObject.Parse(await inputs.Content.ReadAsStringAsync())["results"]!);
            var output = Assert.Single(JObject.Parse(await outputs.Content.ReadAsStringAsync())["results"]!);
            Assert.Equal(("Smoke", "Plant IO"), ((string)input["name"]!, (string)input["parentName"]!));
            Assert.Equal(("Siren", "Plant IO"), ((string)output["name"]!, (string)output["parentName"]!));
            // The software-inputs option set to false lists the aux inputs as without it.
            var notSoftware = await client.GetAsync("/api/Inputs?OnlySoftwareInputs=false");
            Assert.Equal("Smoke", (string)Assert.Single(JObject.Parse(await notSoftware.Content.ReadAsStringAsync())["results"]!)["name"]!);
        }
    }
}
