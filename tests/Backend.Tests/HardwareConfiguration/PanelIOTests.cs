/*
 * Writes a panel's I/O configuration over HTTP and confirms it in the tenant database. The I/O
 * panel test seeds its panel directly, clears the change tracker, then sends the same body twice
 * with only the targeted output changed, so the refused and accepted cases differ in a single
 * field. The two-door test adds its panel through the API and edits one generated input by its
 * database id. Both tests check the UpdatedIO activity against the panel's id.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.PanelChangeTracker;
using Backend.Tests.Status;
using static Backend.Tests.HardwareConfiguration.PanelsTests;

namespace Backend.Tests.HardwareConfiguration
{
    /// <summary>
    /// A panel's I/O configuration through the web server: an I/O panel's inputs and relays (PUT /api/Panels/{id}/IO)
    /// and a two-door panel's (PUT /api/Panels/{id}/ODMIO, then its relays and associations listed), each change logged and its partition's pending changes
    /// stored; an aux input aimed at a door strike refused with its message.
    /// </summary>
    [Collection("Status metadata")]
    public class PanelIOTests
    {
        /// <summary>
        /// The first PUT aims the input at relay 2, a door strike, and must fail with a message
        /// naming the input and the relay; the second aims it at relay 1, an aux output, and must
        /// be stored.
        /// </summary>
        [Fact]
        public async Task AnIOPanelsAuxInputIsAimedAtItsOutputAndAnInputAimedAtADoorStrikeIsRefused()
        {
            await using var web = new SignedInWebServer();
            var (partitionId, siteId) = await AddSite(web);
            int panelId;
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                // The partition is loaded with its customer so that the panel and its items are
                // created under the same customer as the partition.
                var partition = await db!.Partitions.Include(a => a.Customer).SingleAsync(a => a.Id == partitionId);
                var model = await web.Factory.Services.GetRequiredService<IPanelModelManager>().FindPanelModel("POE-IO-64");
                var panel = new IOPanel(partition.Customer, partition, model, siteId, "Plant IO", "", "0012F3000020", 0, 1) { Installed = true };
                // Input 1 starts disabled, so the Aux_In usage stored at the end can only come
                // from the request.
                panel.InputConfigurationItems.Add(new IOInputConfiguration { Name = "Input 1", IndexOnPanel = 1, InputUsage = IOInputUsage.Disable, Customer = partition.Customer });
                panel.RelayConfigurationItems.Add(new IORelayConfiguration { Name = "Output 1", IndexOnPanel = 1, RelayUsage = IORelayUsage.Aux_Out, Customer = partition.Customer });
                panel.RelayConfigurationItems.Add(new IORelayConfiguration { Name = "Gate strike", IndexOnPanel = 2, RelayUsage = IORelayUsage.Door_Strike, Customer = partition.Customer });
                db.Panels.Add(panel);
                await db.SaveChangesAsync();
                panelId = panel.Id;
            }
            // Cleared so the PendingChanges flag checked at the end comes from the I/O update.
            await web.Factory.Services.GetRequiredService<IPanelChangeTracker>().ClearChanges(Guid.Empty, 1, partitionId);
            using var client = Client(web);
            // Builds the full I/O body with enum values sent as their integers; target becomes the
            // TargetedOutputs string, and both relays with their usages are sent in every body.
            StringContent IO(string target) => Json(
                $"{{\"Inputs\":[{{\"IndexOnPanel\":1,\"Name\":\"Smoke\",\"InputUsageVal\":{(int)IOInputUsage.Aux_In},\"InputActionCodeVal\":{(int)InputActionCode.Relay_Turn_On},\"TargetedOutputs\":\"{target}\"}}]," +
                $"\"Relays\":[{{\"IndexOnPanel\":1,\"Name\":\"Siren\",\"RelayUsageVal\":{(int)IORelayUsage.Aux_Out}}},{{\"IndexOnPanel\":2,\"Name\":\"Gate strike\",\"RelayUsageVal\":{(int)IORelayUsage.Door_Strike}}}]}}");

            // Sent before the accepted update; the status and message checks below are what show
            // it was turned down.
            var refused = await client.PutAsync($"/api/Panels/{panelId}/IO", IO("2"));
            var updated = await client.PutAsync($"/api/Panels/{panelId}/IO", IO("1"));

            Assert.True(refused.StatusCode == HttpStatusCode.BadRequest, await refused.Content.ReadAsStringAsync());
            // The expected text is formatted from the validation resource with the input's name
            // first and the relay's name second.
            Assert.Contains(string.Format(ProtectorNet.Lang.Validation.AuxInputInvalidTargetNotOutput, "Smoke", "Gate strike"), await refused.Content.ReadAsStringAsync());
            Assert.True(updated.StatusCode == HttpStatusCode.OK, await updated.Content.ReadAsStringAsync());
            using var after = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var input = await after!.Set<IOInputConfiguration>().SingleAsync(a => a.ParentPanelId == panelId);
            // TargetedOutputs is stored as the same string that was sent.
            Assert.Equal(("Smoke", IOInputUsage.Aux_In, "1"), (input.Name, input.InputUsage, input.TargetedOutputs));
            // IndexOnPanel picks relay 1 out of the panel's two relays; its new name comes from
            // the accepted PUT.
            Assert.Equal("Siren", (await after.Set<IORelayConfiguration>().SingleAsync(a => a.ParentPanelId == panelId && a.IndexOnPanel == 1)).Name);
            Assert.True(await after.AdministrativeActivity.AnyAsync(a => a.TargetId == panelId && a.ActivityType == ActivityType.UpdatedIO));
            // The partition's pending changes are stored, as /api/Partitions lists them.
            Assert.True((await after.Partitions.SingleAsync(a => a.Id == partitionId)).PendingChanges);
        }

        /// <summary>
        /// Adds a two-door panel through the API and gives one of its generated inputs another
        /// usage through the ODMIO route, sending only that input and an empty relay list.
        /// </summary>
        [Fact]
        public async Task ATwoDoorPanelsInputIsGivenAnotherUsage()
        {
            await using var web = new SignedInWebServer();
            var (_, siteId) = await AddSite(web);
            using var client = Client(web);
            var panelId = (int)JObject.Parse(await (await client.PostAsync("/api/Panels", TwoDoorPanel(siteId, "0012F3000021"))).Content.ReadAsStringAsync())["id"]!;
            int inputId;
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
                inputId = (await db!.Set<ODMInputConfiguration>().Where(a => a.ParentPanelId == panelId && a.IndexOnPanel > 0 && a.DefaultInputUsageVal != 0).OrderBy(a => a.IndexOnPanel).FirstAsync()).Id;

            // On this route inputs are addressed by their database Id, whereas the I/O panel route
            // sends IndexOnPanel.
            var updated = await client.PutAsync($"/api/Panels/{panelId}/ODMIO", Json(
                $"{{\"Inputs\":[{{\"Id\":{inputId},\"Name\":\"Exit button\",\"InputUsageVal\":{(int)IOInputUsage.Door_Request_to_Exit},\"InputActionCodeVal\":255}}],\"Relays\":[]}}"));

            Assert.True(updated.StatusCode == HttpStatusCode.OK, await updated.Content.ReadAsStringAsync());
            using var after = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var input = await after!.Set<ODMInputConfiguration>().SingleAsync(a => a.Id == inputId);
            Assert.Equal(("Exit button", IOInputUsage.Door_Request_to_Exit), (input.Name, input.InputUsage));
            Assert.True(await after.AdministrativeActivity.AnyAsync(a => a.TargetId == panelId && a.ActivityType == ActivityType.UpdatedIO));
            // Its relays are listed, and it has no action-plan triggers or maps on its inputs and outputs yet.
            var relays = await client.GetAsync($"/api/Panels/{panelId}/Relays");
            Assert.True(relays.StatusCode == HttpStatusCode.OK, await relays.Content.ReadAsStringAsync());
            Assert.NotEmpty(JObject.Parse(await relays.Content.ReadAsStringAsync())["results"]!);
            var associations = await client.GetAsync($"/api/Panels/{panelId}/Associations");
            Assert.True(associations.StatusCode == HttpStatusCode.OK, await associations.Content.ReadAsStringAsync());
            Assert.Empty(JObject.Parse(await associations.Content.ReadAsStringAsync())["results"]!);
        }
    }
}
