/*
 * Each test starts a SignedInWebServer; most run the first-run setup through FirstRun to make
 * customer 1 and administrator 1. They then call the customer, server, e-mail, database and push
 * subscription endpoints with the SysAdmin cookie. Ok asserts a 200 and parses the body with
 * Newtonsoft, and Field reads a property whatever its letter case. Request bodies are hand-written
 * JSON strings sent as application/json.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.EmailConfig;
using Backend.Tests.HardwareConfiguration;
using Backend.Tests.Notifications;
using Backend.Tests.Status;

namespace Backend.Tests.CustomerSettings
{
    /// <summary>
    /// Customer settings beyond the first run (/api/Customer, its e-mail settings and templates),
    /// database housekeeping (/api/Database) and web push subscriptions, on a customer made by the
    /// first-run setup.
    /// </summary>
    // The web server's start loads the status metadata cache, which loads once per process.
    [Collection("Status metadata")]
    public class CustomerSettingsTests
    {
        private static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

        /// <summary>
        /// The first-run setup's customer (Id 1) and administrator (Id 1), the session of SysAdmin().
        /// </summary>
        private static async Task<HttpClient> FirstRun(WebApplicationFactory<App.WebServer.Program> factory)
        {
            // The setup request goes out without a cookie; the cookie is added only after setup
            // succeeds.
            var client = factory.CreateClient();
            var setup = await client.PostAsync("/api/Customer", Json(
                "{\"Name\":\"Northwind\",\"ServerAddress\":\"127.0.0.1\",\"FirstName\":\"Ann\",\"LastName\":\"Lee\",\"Username\":\"annlee\"," +
                "\"EmailAddress\":\"ann@example.com\",\"Password\":\"Secret#2024\",\"PasswordConfirmation\":\"Secret#2024\",\"TimeZone\":\"UTC\"," +
                "\"Language\":\"en-US\",\"EmailEnableSSL\":false}"));
            // The response body is the assertion message, so a failed setup shows the server's
            // reason.
            Assert.True(setup.StatusCode == HttpStatusCode.OK, await setup.Content.ReadAsStringAsync());
            client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(factory, SignedInWebServer.SysAdmin()));
            return client;
        }

        private static async Task<JToken> Ok(Task<HttpResponseMessage> request)
        {
            var response = await request;
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            // An empty body, as from a PUT that returns nothing, becomes a JSON null instead of a
            // parse error.
            return body.Length == 0 ? JValue.CreateNull() : JToken.Parse(body);
        }

        /// <summary>
        /// The cast fails if the token is not an object. The case-insensitive lookup lets the tests
        /// name properties such as SMTPServerAddress without knowing the casing the API writes.
        /// </summary>
        private static JToken? Field(JToken token, string name) => ((JObject)token).GetValue(name, StringComparison.OrdinalIgnoreCase);

        [Fact]
        public async Task SettingsAreChangedAndReadBack()
        {
            await using var web = new SignedInWebServer();
            using var client = await FirstRun(web.Factory);

            // Each setting is a Name/Value pair; SnapshotSpaceLimit is sent as a JSON number and
            // reads back as 1000.
            await Ok(client.PutAsync("/api/Customer/1", Json(
                "{\"Properties\":[{\"Name\":\"DealerName\",\"Value\":\"Acme Security\"},{\"Name\":\"SnapshotSpaceLimit\",\"Value\":1000}," +
                "{\"Name\":\"StidAccessToken\",\"Value\":\"client-id::client-secret\"}]}")));

            var settings = await Ok(client.GetAsync("/api/Customer"));
            Assert.Equal("Northwind", (string)settings["name"]!);
            Assert.Equal("Acme Security", (string)settings["dealerName"]!);
            Assert.Equal(1000, (long)settings["snapshotSpaceLimit"]!);
            // stidAccessToken reads back as true: the settings report that a token is set, not the
            // token itself.
            Assert.True((bool)settings["stidAccessToken"]!);
        }

        [Fact]
        public async Task TheHostnameIsToldOnlyBeforeTheFirstRunTheEulaAndSoftwareVersionAfterIt()
        {
            await using var web = new SignedInWebServer();
            using (var anonymous = web.Factory.CreateClient())
            {
                // Before the first run an anonymous client may read the hostname, and the
                // interfaces it lists include 127.0.0.1.
                var host = await Ok(anonymous.GetAsync("/api/Server/Hostname"));
                Assert.Contains(host["interfaces"]!, e => (string)e["ipAddress"]! == "127.0.0.1");
            }
            using var client = await FirstRun(web.Factory);

            // After the first run the hostname endpoint answers 404, even to a signed-in client.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/Server/Hostname")).StatusCode);
            // The EULA returned is the Vendor.EULA resource string itself.
            Assert.Equal(ProtectorNet.Lang.Vendor.EULA, (string)(await Ok(client.GetAsync("/api/Server/EULA")))!);
            var version = await Ok(client.GetAsync("/api/Customer/SoftwareVersion"));
            // No newer version is reported, and the current version is a non-empty string.
            Assert.False((bool)version["newerAvailable"]!);
            Assert.False(string.IsNullOrEmpty((string?)version["currentVersion"]));
        }

        [Fact]
        public async Task TheSystemOverviewListsASitesPanelWithItsDoors()
        {
            await using var web = new SignedInWebServer();
            // AddSite returns a pair whose second item is the new site's id.
            var (_, siteId) = await PanelsTests.AddSite(web);
            using var client = PanelsTests.Client(web);
            await Ok(client.PostAsync("/api/Panels", PanelsTests.TwoDoorPanel(siteId, "0012F3000020")));

            // The overview has exactly one site node, and that site has exactly one panel node.
            var site = Assert.Single((await Ok(client.GetAsync("/api/system/overview")))["status"]!["nodes"]!);
            var panel = Assert.Single(site["nodes"]!);
            Assert.Equal(("Panel", "Front entrance", false), ((string)panel["type"]!, (string)panel["name"]!, (bool)panel["online"]!));
            // Door status ids combine the panel's serial, "Door" and the door's index, so the two
            // doors of panel 0012F3000020 are 0 and 1.
            Assert.Equal(["0012F3000020::Door::0", "0012F3000020::Door::1"], panel["nodes"]!.Select(e => (string)e["statusId"]!));
        }

        [Fact]
        public async Task AnEmailTemplateIsEditedAndReadBack()
        {
            await using var web = new SignedInWebServer();
            using var client = await FirstRun(web.Factory);

            // Nine templates are listed for the Visit type, among them Invitation-attendee, whose
            // id is used below.
            var templates = (JArray)await Ok(client.GetAsync("/api/Customer/Email/Templates?type=Visit"));
            Assert.Equal(9, templates.Count);
            var invitation = (int)templates.Single(t => (string)t["name"]! == "Invitation-attendee")["id"]!;
            // The POST makes a named save of the template and returns that save's id, which the
            // PUT then edits by Id.
            var save = (int)(await Ok(client.PostAsync($"/api/Customer/Email/Templates/{invitation}",
                Json("{\"Name\":\"Spring\",\"Subject\":\"Welcome\",\"Body\":\"See you on [DATE].\"}"))))["id"]!;
            await Ok(client.PutAsync($"/api/Customer/Email/Templates/{invitation}",
                Json($"{{\"Id\":{save},\"Name\":\"Spring\",\"Subject\":\"Welcome to Northwind\",\"Body\":\"See you on [DATE] at [TIME].\"}}")));

            var template = (await Ok(client.GetAsync($"/api/Customer/Email/Templates/{invitation}")))["result"]!;
            // The template read back points at the save by currentSaveId and shows the edited
            // subject and body.
            Assert.Equal(save, (int)template["currentSaveId"]!);
            Assert.Equal("Welcome to Northwind", (string)template["subject"]!);
            Assert.Equal("See you on [DATE] at [TIME].", (string)template["body"]!);
        }

        [Fact]
        public async Task TheEmailSettingsSendATestMessage()
        {
            await using var web = new SignedInWebServer();
            using var client = await FirstRun(web.Factory);
            // SmtpCatcher listens on a local port; the settings below point the server at it, with
            // SSL off.
            using var smtp = new SmtpCatcher();

            var sent = await Ok(client.PutAsync("/api/Customer/Email", Json(
                $"{{\"HostAddress\":\"127.0.0.1\",\"HostPort\":{smtp.Port},\"ReplyAddress\":\"alerts@example.com\",\"EnableSSL\":false,\"SendTestEmail\":true}}")));

            Assert.True((bool)sent["testEmailSent"]!);
            Assert.Equal(["alerts@example.com"], (await smtp.Message.WaitAsync(TimeSpan.FromSeconds(60))).Recipients);
            // The host address is stored on the customer and read back through Field's
            // case-insensitive lookup.
            Assert.Equal("127.0.0.1", (string)Field(await Ok(client.GetAsync("/api/Customer")), "SMTPServerAddress")!);
        }

        [Fact]
        public async Task AnEmptyServerNameWithoutAPortIsRefusedAndWithOneTakesTheEmailSettingsAway()
        {
            await using var web = new SignedInWebServer();
            using var client = await FirstRun(web.Factory);
            await Ok(client.PutAsync("/api/Customer/Email", Json("{\"HostAddress\":\"127.0.0.1\",\"HostPort\":25,\"ReplyAddress\":\"alerts@example.com\"}")));
            // The settings outgoing mail is sent with, as an alert e-mail reads them.
            var emailConfig = web.Factory.Services.GetRequiredService<IEmailConfigManager>();
            // IEmailConfigManager reads the settings for tenant Guid.Empty and customer 1, the
            // same place alert e-mails take them from.
            Assert.Equal("127.0.0.1", (await emailConfig.GetEmailConfiguration(Guid.Empty, 1)).HostAddress);

            // Without HostPort the request fails the port's range check of 1 to 65535, even though
            // the host is empty.
            var refused = await client.PutAsync("/api/Customer/Email", Json("{\"HostAddress\":\"\",\"ReplyAddress\":\"alerts@example.com\",\"SendTestEmail\":true}"));
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Contains("The field Host port must be between 1 and 65535.", await refused.Content.ReadAsStringAsync());
            // An empty host with a valid port is accepted. It removes the e-mail settings, so no
            // test message is sent.
            var cleared = await Ok(client.PutAsync("/api/Customer/Email", Json("{\"HostAddress\":\"\",\"HostPort\":25,\"ReplyAddress\":\"alerts@example.com\",\"SendTestEmail\":true}")));

            Assert.False((bool)cleared["testEmailSent"]!);
            Assert.Null((string?)Field(await Ok(client.GetAsync("/api/Customer")), "SMTPServerAddress"));
            // With the settings removed, the config manager returns null.
            Assert.Null(await emailConfig.GetEmailConfiguration(Guid.Empty, 1));
        }

        [Fact]
        public async Task TheDatabaseHousekeepingCountsAndPurgesNotifications()
        {
            await using var web = new SignedInWebServer();
            using var client = await FirstRun(web.Factory);

            // On a fresh first run the database exists and holds no notification records.
            Assert.True((bool)(await Ok(client.GetAsync("/api/Database")))["exists"]!);
            Assert.Equal(0, (int)(await Ok(client.GetAsync("/api/Database/Notifications")))["records"]!);
            // HttpRequestMessage is used because the purge reads its AgeInDays from the body of a
            // DELETE; 0 purges at any age.
            await Ok(client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, "/api/Database/Notifications") { Content = Json("{\"AgeInDays\":0}") }));
        }

        [Fact]
        public async Task ABrowserSubscribesToWebPushWithTheCustomersVapidKey()
        {
            await using var web = new SignedInWebServer();
            // UseEmbeddedVendor is added to the test services before the first run, and the VAPID
            // key checked below is expected to be present with it.
            var factory = web.Factory.WithWebHostBuilder(host => host.ConfigureTestServices(SignedInWebServer.UseEmbeddedVendor));
            using var client = await FirstRun(factory);

            Assert.False(string.IsNullOrEmpty((string?)Field(await Ok(client.GetAsync("/api/AuthDetails")), "VKey")));
            // The new subscription's id comes back and is the only one listed below, along with
            // its device name.
            var id = (int)(await Ok(client.PostAsync("/api/PushSubscriptions", Json(
                "{\"Device\":\"Firefox\",\"Endpoint\":\"http://127.0.0.1:11040/push/1\",\"PublicKey\":\"BPk1\",\"AuthSecret\":\"s3cret\"}"))))["id"]!;

            var listed = (JArray)(await Ok(client.GetAsync("/api/PushSubscriptions")))["results"]!;
            Assert.Equal(id, (int)Assert.Single(listed)["id"]!);
            Assert.Equal("Firefox", (string)listed[0]["device"]!);
        }
    }
}
