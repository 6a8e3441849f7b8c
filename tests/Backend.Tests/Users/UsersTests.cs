/*
 * Tests of the web server's user, credential, tag and photo badge endpoints. Most tests start the
 * nested Web helper, which seeds a customer, partition, security level and administrator in the
 * Guid.Empty tenant's database and signs a client in as system administrator. Each test then
 * drives the API over HTTP and checks the JSON responses and the database rows read through a
 * context from Db(). Some tests add administrators with narrower privileges and their own cookies
 * to show what those may and may not do. The collection attribute stops these tests from running
 * in parallel with the other tests of "Status metadata".
 */
using System.Net;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Storage;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.WebAPI;
using Backend.Tests.Status;

namespace Backend.Tests.Users
{
    /// <summary>
    /// The web server's users (/api/Users): cardholders added with a card and a PIN or a photo, a card
    /// another user holds refused, edited, and deleted with their cards; credentials disabled, edited and deleted; photo badge images.
    /// </summary>
    [Collection("Status metadata")]
    public class UsersTests
    {
        /// <summary>
        /// Wraps one SignedInWebServer together with the ids that user payloads need. Factory,
        /// Client and the ids are only set by Start, so instances must come from Start and not from
        /// the constructor.
        /// </summary>
        private sealed class Web : IAsyncDisposable
        {
            private readonly SignedInWebServer _server = new();
            public WebApplicationFactory<App.WebServer.Program> Factory { get; private set; } = null!;
            public HttpClient Client { get; private set; } = null!;
            public int PartitionId { get; private set; }
            public int SecurityLevelId { get; private set; }

            /// <summary>
            /// A customer as the first-run setup makes it, its partition, a security level and the signed-in administrator (id 1);
            /// the embedded vendor build is the one whose features include profile pictures.
            /// </summary>
            public static async Task<Web> Start(bool embedded = false)
            {
                var web = new Web();
                // With embedded set, a derived factory reconfigures test services with the
                // embedded vendor; otherwise the server's own factory is used unchanged.
                web.Factory = embedded ? web._server.Factory.WithWebHostBuilder(host => host.ConfigureTestServices(SignedInWebServer.UseEmbeddedVendor)) : web._server.Factory;
                using (var db = await web.Db())
                {
                    var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer("Customer", "", null, null, null) { ServerAddress = "127.0.0.1", ServerPort = 11000 });
                    var partition = new Partition("Main") { Customer = customer };
                    var level = new SecurityLevel { Name = "Normal", Customer = customer };
                    // The partition, level and administrator are saved in one SaveChangesAsync,
                    // and their ids are read afterwards because EF Core fills database-generated
                    // keys only when saving.
                    db.AddRange(partition, level, new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
                    await db.SaveChangesAsync();
                    (web.PartitionId, web.SecurityLevelId) = (partition.Id, level.Id);
                }
                // The client is created only after seeding, and the system administrator's cookie
                // is added as a default header so that every request it sends is signed in.
                web.Client = web.Factory.CreateClient();
                web.Client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(web.Factory, SignedInWebServer.SysAdmin()));
                return web;
            }

            /// <summary>
            /// All tests use the Guid.Empty tenant; the null-forgiving operator assumes the locator
            /// finds that database. Callers dispose each context they get.
            /// </summary>
            public async Task<MainDatabaseContext> Db() =>
                (await Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))!;

            /// <summary>
            /// Returns the raw response so that refusal tests can read its status and body; cards
            /// is JSON array text, and a null photo sends a null CardHolderImage.
            /// </summary>
            public Task<HttpResponseMessage> Add(string firstName, string lastName, string cards = "[]", string? photo = null) =>
                Client.PostAsync("/api/Users", Json(new JObject
                {
                    ["FirstName"] = firstName, ["LastName"] = lastName, ["SecurityLevelId"] = SecurityLevelId,
                    ["Partitions"] = new JArray(PartitionId), ["Cards"] = JArray.Parse(cards), ["CardHolderImage"] = photo,
                }));

            /// <summary>
            /// Fails with the response body as the message unless the add returned OK, then returns
            /// the new user's id from the body.
            /// </summary>
            public async Task<int> Added(string firstName, string lastName, string cards = "[]", string? photo = null)
            {
                var added = await Add(firstName, lastName, cards, photo);
                var body = await added.Content.ReadAsStringAsync();
                Assert.True(added.StatusCode == HttpStatusCode.OK, body);
                return (int)JObject.Parse(body)["id"]!;
            }

            /// <summary>
            /// Returns the last names of /api/Users results in the order the server sends them.
            /// </summary>
            public async Task<string[]> Listed()
            {
                var listed = await Client.GetAsync("/api/Users");
                var body = await listed.Content.ReadAsStringAsync();
                Assert.True(listed.StatusCode == HttpStatusCode.OK, body);
                return JObject.Parse(body)["results"]!.Select(a => (string)a["lastName"]!).ToArray();
            }

            /// <summary>
            /// The client is disposed before the server that created it; the client may still be
            /// null if Start never finished.
            /// </summary>
            public ValueTask DisposeAsync()
            {
                Client?.Dispose();
                return _server.DisposeAsync();
            }
        }

        /// <summary>
        /// Serializes any JToken as a UTF-8 body with content type application/json.
        /// </summary>
        private static StringContent Json(JToken body) => new(body.ToString(), Encoding.UTF8, "application/json");

        [Fact]
        public async Task AUserIsAddedWithACardAndAPinAndListed()
        {
            await using var web = await Web.Start();

            // The card is site code 12, card number 4512, PIN 1234, stored as one card row for the
            // user.
            var id = await web.Added("Ann", "Lee", "[{\"SiteCode\":12,\"CardNumber\":4512,\"PinNumber\":1234}]");

            Assert.Equal(new[] { "Lee" }, await web.Listed());
            var found = await web.Client.GetAsync($"/api/Users/{id}");
            Assert.Equal("Ann", (string)JObject.Parse(await found.Content.ReadAsStringAsync())["result"]!["firstName"]!);
            using var db = await web.Db();
            // Reads the row straight from the database to confirm all three numbers were kept.
            var card = await db.Cards.SingleAsync(a => a.UserId == id);
            Assert.Equal((12, 4512, 1234), (card.SiteCode, card.CardNumber, card.PinNumber));
            var vip = JObject.Parse(await (await web.Client.PostAsync("/api/Tags", Json(JObject.Parse("{\"Name\":\"VIP\",\"Type\":\"Users\"}")))).Content.ReadAsStringAsync());
            var night = JObject.Parse(await (await web.Client.PostAsync("/api/Tags", Json(JObject.Parse("{\"Name\":\"Night\",\"Type\":\"Users\"}")))).Content.ReadAsStringAsync());
            // After VIP is assigned, only Night should be left among the unassigned user tags.
            await web.Client.PutAsync($"/api/Users/{id}/Tags/{vip["id"]}", null);
            var unassigned = await (await web.Client.GetAsync($"/api/Users/{id}/Tags/Unassigned")).Content.ReadAsStringAsync();
            // If the response has no results array, the raw body takes the place of the names, so
            // a failed assertion shows what came back.
            Assert.Equal("Night", string.Join(",", JObject.Parse(unassigned)["results"]?.Select(a => (string)a["name"]!) ?? new[] { unassigned }));
            // A tag edited with its own name keeps it, a user tag may take a door tag's name, and another user tag's name is refused.
            StringContent Named(string name) => Json(JObject.Parse($"{{\"Properties\":[{{\"Name\":\"Name\",\"Value\":\"{name}\"}}]}}"));
            var kept = await web.Client.PutAsync($"/api/Tags/{vip["id"]}", Named("VIP"));
            Assert.True(kept.StatusCode == HttpStatusCode.OK, await kept.Content.ReadAsStringAsync());
            await web.Client.PostAsync("/api/Tags", Json(JObject.Parse("{\"Name\":\"Lobby\",\"Type\":\"Doors\"}")));
            // Lobby exists as a door tag, so a user tag may take that name.
            var renamed = await web.Client.PutAsync($"/api/Tags/{vip["id"]}", Named("Lobby"));
            Assert.True(renamed.StatusCode == HttpStatusCode.OK, await renamed.Content.ReadAsStringAsync());
            // Night is another user tag, so renaming VIP to Night is refused.
            Assert.Equal(HttpStatusCode.BadRequest, (await web.Client.PutAsync($"/api/Tags/{vip["id"]}", Named("Night"))).StatusCode);
            // A deleted tag's deletion is logged.
            var deleted = await web.Client.DeleteAsync($"/api/Tags/{night["id"]}");
            Assert.True(deleted.StatusCode == HttpStatusCode.OK, await deleted.Content.ReadAsStringAsync());
            // The deletion must leave an activity row with target type Tag, Night's id and
            // ActivityType Deleted; the context opened earlier in the test runs this as a fresh
            // query.
            Assert.True(await db.AdministrativeActivity.AnyAsync(a => a.TargetType == nameof(Tag) && a.TargetId == (int)night["id"]! && a.ActivityType == ProtectorNet.CommonActors.ActivityType.Deleted));
        }

        [Fact]
        public async Task ACardAnotherUserHoldsIsRefusedWithItsHolder()
        {
            await using var web = await Web.Start();
            await web.Added("Ann", "Lee", "[{\"SiteCode\":12,\"CardNumber\":4512,\"PinNumber\":1234}]");

            // The same site code and card number with a different PIN is still refused, since the
            // card itself is taken.
            var refused = await web.Add("Bob", "Ray", "[{\"SiteCode\":12,\"CardNumber\":4512,\"PinNumber\":4321}]");

            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            // The quotes are part of the match, so the message must appear as a JSON string in the
            // body.
            Assert.Contains("\"Card already assigned.\"", await refused.Content.ReadAsStringAsync());
            // The refused user is not saved, so only Lee is listed.
            Assert.Equal(new[] { "Lee" }, await web.Listed());
        }

        [Fact]
        public async Task APinOnlyCredentialIsAddedAndItsPinRefusedToAnother()
        {
            await using var web = await Web.Start();
            // Site code 0 and card number 0 make a PIN-only credential.
            var id = await web.Added("Ann", "Lee", "[{\"SiteCode\":0,\"CardNumber\":0,\"PinNumber\":5678}]");

            var refused = await web.Add("Bob", "Ray", "[{\"SiteCode\":0,\"CardNumber\":0,\"PinNumber\":5678}]");

            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            // The refusal here is about the PIN, since both credentials share card 0 and only the
            // PIN tells them apart.
            Assert.Contains("PIN already associated with another credential.", await refused.Content.ReadAsStringAsync());
            using var db = await web.Db();
            var card = await db.Cards.SingleAsync();
            // Exactly one card row exists, the first user's, marked PinOnly.
            Assert.Equal((id, true, 0, 5678), (card.UserId, card.PinOnly, card.SiteCode, card.PinNumber));
        }

        [Fact]
        public async Task AUserIsEdited()
        {
            await using var web = await Web.Start();
            var id = await web.Added("Ann", "Lee");

            // An edit sends a Properties list of name/value pairs; only LastName changes here.
            var edited = await web.Client.PutAsync($"/api/Users/{id}", Json(JObject.Parse("{\"Properties\":[{\"Name\":\"LastName\",\"Value\":\"Smith\"}]}")));

            Assert.True(edited.StatusCode == HttpStatusCode.OK, await edited.Content.ReadAsStringAsync());
            Assert.Equal(new[] { "Smith" }, await web.Listed());
            using (var db = await web.Db())
            {
                // Adds a custom field named Badge for the customer, which must match four digits.
                db.Add(new UserDescriptionField((await db.Partitions.SingleAsync()).CustomerId, "Badge") { FormatString = "^[0-9]{4}$" });
                await db.SaveChangesAsync();
            }
            // Custom fields are addressed with a "Custom_" prefix before the field name; "ab"
            // fails the four-digit pattern.
            var badge = await web.Client.PutAsync($"/api/Users/{id}", Json(JObject.Parse("{\"Properties\":[{\"Name\":\"Custom_Badge\",\"Value\":\"ab\"}]}")));
            Assert.Contains("Custom field, 'Badge', must contain ^[0-9]{4}$.", await badge.Content.ReadAsStringAsync());
            // An administrator who may manage the users' reader actions of the partition, and not edit its users, sends a reader
            // action by its lowercase name, as the rest of the update reads it.
            int operatorId;
            using (var db = await web.Db())
            {
                // This administrator is created without the flag the seeded administrator has, and
                // gets no stored privileges.
                var operatorAdmin = new Administrator("Otto", "Operator", "operator", "operator@example.com", false) { Customer = await db.Customers.SingleAsync() };
                db.Add(operatorAdmin);
                await db.SaveChangesAsync();
                operatorId = operatorAdmin.Id;
            }
            // The privilege cache is filled directly with only Manage_Users_Actions on the test
            // partition, for the Guid.Empty tenant, so no database privilege rows are needed.
            web.Factory.Services.GetRequiredService<IPrivilegeCache>().AddOrUpdatePrivileges(Guid.Empty, operatorId, false, [],
                [Privilege.PartitionAllow(Permissions.Manage_Users_Actions, (Administrator)null!, web.PartitionId)]);
            using var operatorClient = web.Factory.CreateClient();
            // The cookie's claims carry the regular role, the tenant, the new administrator's id,
            // customer 1 and a language.
            operatorClient.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(web.Factory, new ClaimsIdentity(
            [
                new Claim(ClaimTypes.Name, "operator"), new Claim(ClaimTypes.Role, "regular"), new Claim("TenantId", Guid.Empty.ToString()),
                new Claim("AdministratorId", operatorId.ToString()), new Claim("CustomerId", "1"), new Claim("Language", "en-US"),
            ], CookieAuthenticationDefaults.AuthenticationScheme)));
            // "rpa_1" is the lowercase form of a reader action property with an empty value; this
            // administrator may not edit other fields, so this must be taken as a reader action to
            // succeed.
            var action = await operatorClient.PutAsync($"/api/Users/{id}", Json(JObject.Parse("{\"Properties\":[{\"Name\":\"rpa_1\",\"Value\":\"\"}]}")));
            Assert.True(action.StatusCode == HttpStatusCode.OK, await action.Content.ReadAsStringAsync());
            // A door-master reader whose user holds a chain of two actions, each with its own row, is sent two actions: the
            // first is linked to the second row's action.
            UserReaderPanelAction head, next;
            using (var db = await web.Db())
            {
                var customer = await db.Customers.SingleAsync();
                var partition = await db.Partitions.SingleAsync();
                // The panel model is PRS-Door-Master, with its own site in the same partition.
                var panel = new DoorPanel { Name = "Lobby", PanelMacAddress = "001122334455", PanelModel = "PRS-Door-Master", Customer = customer, Partition = partition,
                    Site = new Site("HQ", "", "UTC") { Customer = customer, Partition = partition } };
                var reader = new Reader { Name = "Front", IndexOnPanel = 0, ParentPanel = panel, Customer = customer };
                // Two extra panel actions are saved first so that panel action ids no longer line
                // up with user reader action ids, which the check further down relies on.
                db.AddRange(reader, new PanelAction { ParentPanel = panel }, new PanelAction { ParentPanel = panel });
                await db.SaveChangesAsync();
                // Head and next are saved one at a time, so that next's panel action id exists
                // before head is linked to it.
                head = new UserReaderPanelAction { UserId = id, Reader = reader, PanelAction = new PanelAction { ParentPanel = panel } };
                db.Add(head);
                await db.SaveChangesAsync();
                next = new UserReaderPanelAction { UserId = id, Reader = reader, PanelAction = new PanelAction { ParentPanel = panel } };
                db.Add(next);
                await db.SaveChangesAsync();
                // Head's action is linked to next's panel action id, forming the chain.
                head.PanelAction.LinkedActionIndex = next.PanelActionId;
                await db.SaveChangesAsync();
            }
            // The property name carries the reader id in uppercase, and the value is a JSON array
            // of two actions whose Param1 values are 1 and 2.
            var chain = await web.Client.PutAsync($"/api/Users/{id}", Json(new JObject { ["Properties"] = new JArray(new JObject
            {
                ["Name"] = $"RPA_{head.ReaderId}", ["Value"] = "[{\"Param1\":1},{\"Param1\":2}]",
            }) }));
            Assert.True(chain.StatusCode == HttpStatusCode.OK, await chain.Content.ReadAsStringAsync());
            using (var db = await web.Db())
            {
                // Confirms the two ids differ, so the next check can tell a link to the panel
                // action apart from a link to the user reader action row.
                Assert.NotEqual(next.Id, next.PanelActionId);
                // After the update, the row at head's panel action id must still link to next's
                // panel action id.
                Assert.Equal(next.PanelActionId, (await db.PanelActions.SingleAsync(a => a.Id == head.PanelActionId)).LinkedActionIndex);
            }
        }

        [Fact]
        public async Task APhotoIsStoredWithTheUserAndReadBackAndGoesWithTheUser()
        {
            // The embedded vendor build is used because its features include profile pictures.
            await using var web = await Web.Start(embedded: true);
            // Decoding and encoding again throws at once if the embedded text is not valid base64.
            var png = Convert.ToBase64String(Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
            var id = await web.Added("Ann", "Lee", photo: "data:image/png;base64," + png);

            var found = JObject.Parse(await (await web.Client.GetAsync($"/api/Users/{id}")).Content.ReadAsStringAsync());
            // The user's image is reported as a path ending in UserProfilePictures/{id}.png.
            Assert.EndsWith($"/UserProfilePictures/{id}.png", (string)found["result"]!["cardHolderImage"]!);
            var storage = web.Factory.Services.GetRequiredService<IFileStorage>();
            // The file is looked up in storage under the Guid.Empty tenant, with the user id as
            // key and the profile-picture upload type.
            var path = await storage.GetFilePathAsync(Guid.Empty, id.ToString(), ProtectorNet.Config.Abstract.UploadType.UserProfilePicture, $"{id}.png");
            Assert.True(File.Exists(path));
            // The same picture is served under /content/cloud with the image/png media type.
            var fetched = await web.Client.GetAsync($"/content/cloud/UserProfilePictures/{id}.png");
            Assert.Equal("image/png", fetched.Content.Headers.ContentType?.MediaType);

            var deleted = await web.Client.DeleteAsync($"/api/Users/{id}");

            Assert.True(deleted.StatusCode == HttpStatusCode.OK, await deleted.Content.ReadAsStringAsync());
            Assert.Empty(await web.Listed());
            using var db = await web.Db();
            // The user row stays in the database with DeletedOn set, while the list no longer
            // shows it.
            Assert.NotNull((await db.Users.SingleAsync(a => a.Id == id)).DeletedOn);
            // Deleting the user also removes the stored picture, so it can no longer be fetched.
            Assert.False(File.Exists(path));
            Assert.Equal(HttpStatusCode.NotFound, (await web.Client.GetAsync($"/content/cloud/UserProfilePictures/{id}.png")).StatusCode);
        }

        [Fact]
        public async Task AnAddedUserFlagsItsPartitionForItsPanelsAndIsLogged()
        {
            // This test uses PanelsTests' helpers rather than Web, because it needs a site with a
            // real panel in the partition.
            await using var server = new SignedInWebServer();
            var (partitionId, siteId) = await HardwareConfiguration.PanelsTests.AddSite(server);
            using var client = HardwareConfiguration.PanelsTests.Client(server);
            // Adds a two-door panel with MAC 0012F3000020 at the site.
            Assert.True((await client.PostAsync("/api/Panels", HardwareConfiguration.PanelsTests.TwoDoorPanel(siteId, "0012F3000020"))).IsSuccessStatusCode);
            int levelId, customerId;
            using (var db = (await server.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))!)
            {
                var level = new SecurityLevel { Name = "Normal", Customer = await db.Customers.SingleAsync() };
                db.Add(level);
                await db.SaveChangesAsync();
                (levelId, customerId) = (level.Id, level.Customer.Id);
            }
            var tracker = server.Factory.Services.GetRequiredService<IPanelChangeTracker>();
            // Pending changes are cleared first, so that a pending change afterwards can only come
            // from the user add.
            await tracker.ClearChanges(Guid.Empty, customerId, partitionId);

            var added = await client.PostAsync("/api/Users", Json(JObject.Parse($"{{\"FirstName\":\"Ann\",\"LastName\":\"Lee\",\"SecurityLevelId\":{levelId},\"Partitions\":[{partitionId}]}}")));

            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            var id = (int)JObject.Parse(await added.Content.ReadAsStringAsync())["id"]!;
            // Adding a user to the partition must mark the partition as having changes pending for
            // its panels.
            Assert.True(await tracker.ChangesPending(Guid.Empty, partitionId));
            using var after = (await server.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))!;
            // The add must also leave an administrative activity row of type Added for the new
            // user's id.
            Assert.True(await after.AdministrativeActivity.AnyAsync(a => a.TargetId == id && a.ActivityType == ProtectorNet.CommonActors.ActivityType.Added));
        }

        [Fact]
        public async Task ACredentialIsDisabledAndEnabledAgain()
        {
            await using var web = await Web.Start();
            var id = await web.Added("Ann", "Lee", "[{\"SiteCode\":12,\"CardNumber\":4512,\"PinNumber\":1234}]");

            // Credentials are addressed in the path by site code and card number.
            var disabled = await web.Client.PostAsync($"/api/Users/{id}/Credentials/12/4512/Disable", null);

            Assert.True(disabled.StatusCode == HttpStatusCode.OK, await disabled.Content.ReadAsStringAsync());
            // A new context is opened for each check, so each reads the state the server has
            // committed.
            using (var db = await web.Db()) Assert.True((await db.Cards.SingleAsync()).Disabled);
            var enabled = await web.Client.PostAsync($"/api/Users/{id}/Credentials/12/4512/Enable", null);
            Assert.True(enabled.StatusCode == HttpStatusCode.OK, await enabled.Content.ReadAsStringAsync());
            using (var db = await web.Db()) Assert.False((await db.Cards.SingleAsync()).Disabled);
            // An unknown card number, 9999, answers NotFound.
            Assert.Equal(HttpStatusCode.NotFound, (await web.Client.PostAsync($"/api/Users/{id}/Credentials/12/9999/Disable", null)).StatusCode);
        }

        [Fact]
        public async Task ACredentialsPinIsEditedByReplacingTheCard()
        {
            await using var web = await Web.Start();
            var id = await web.Added("Ann", "Lee", "[{\"SiteCode\":12,\"CardNumber\":4512,\"PinNumber\":1234}]");
            int cardId;
            // The card's id is read from the database, since the add response gives only the user
            // id.
            using (var db = await web.Db()) cardId = (await db.Cards.SingleAsync()).Id;

            // The credential edit changes only PinNumber, to 2468.
            var edited = await web.Client.PutAsync($"/api/Users/{id}/Credentials/{cardId}", Json(JObject.Parse("{\"Properties\":[{\"Name\":\"PinNumber\",\"Value\":\"2468\"}]}")));

            Assert.True(edited.StatusCode == HttpStatusCode.OK, await edited.Content.ReadAsStringAsync());
            using var after = await web.Db();
            // Exactly one card has no DeletedOn; it keeps site 12 and card 4512 with the new PIN.
            var live = await after.Cards.SingleAsync(a => a.DeletedOn == null);
            Assert.Equal((12, 4512, 2468), (live.SiteCode, live.CardNumber, live.PinNumber));
            // The live card has a new id, so the edit replaced the row instead of updating it.
            Assert.NotEqual(cardId, live.Id);
        }

        [Fact]
        public async Task ACredentialIsDeleted()
        {
            await using var web = await Web.Start();
            var id = await web.Added("Ann", "Lee", "[{\"SiteCode\":12,\"CardNumber\":4512,\"PinNumber\":1234}]");

            // HttpClient.DeleteAsync sends no body, so the request is built by hand to carry the
            // site code and card number.
            var deleted = await web.Client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, $"/api/Users/{id}/Credentials")
                { Content = Json(JObject.Parse("{\"SiteCode\":12,\"CardNumber\":4512}")) });

            Assert.True(deleted.StatusCode == HttpStatusCode.OK, await deleted.Content.ReadAsStringAsync());
            using var after = await web.Db();
            // The card row stays in the database with DeletedOn set.
            Assert.NotNull((await after.Cards.SingleAsync()).DeletedOn);
        }

        [Fact]
        public async Task ABadgeImageIsStoredOnceServedAndKeptWhileATemplateUsesIt()
        {
            await using var web = await Web.Start();
            // The image is posted for the test partition as a PNG data URL.
            var image = Json(new JObject { ["Name"] = "Logo", ["PartitionId"] = web.PartitionId,
                ["Src"] = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==" });

            // An administrator who may only view the images adds none.
            using var asViewer = web.Factory.CreateClient();
            using (var db = await web.Db())
            {
                // The viewer belongs to the partition's customer and has no administrator flag.
                var viewer = new Administrator("Vic", "Viewer", "viewer", "viewer@example.com", false) { CustomerId = (await db.Partitions.SingleAsync(e => e.Id == web.PartitionId)).CustomerId, Language = "en-US" };
                db.Add(viewer);
                await db.SaveChangesAsync();
                // The viewer's only privilege is View_TemplateImages on the test partition.
                db.Add(Privilege.PartitionAllow(Permissions.View_TemplateImages, viewer, web.PartitionId));
                await db.SaveChangesAsync();
                using var scope = web.Factory.Services.CreateScope();
                // The viewer's cookie comes from a session built by BuildAdminSession over a
                // DefaultHttpContext whose services come from a new scope.
                asViewer.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(web.Factory, await new DefaultHttpContext { RequestServices = scope.ServiceProvider }
                    .BuildAdminSession(db, scope.ServiceProvider.GetRequiredService<IPrivilegeCache>(), Guid.Empty, viewer)));
            }
            // Adding an image as a viewer answers NotFound rather than succeeding.
            Assert.Equal(HttpStatusCode.NotFound, (await asViewer.PostAsync("/api/PBImages", image)).StatusCode);

            var added = JObject.Parse(await (await web.Client.PostAsync("/api/PBImages", image)).Content.ReadAsStringAsync());
            // Posting the same image a second time returns the first image's id, so it is stored
            // only once.
            var again = JObject.Parse(await (await web.Client.PostAsync("/api/PBImages", image)).Content.ReadAsStringAsync());

            // The message field holds the path the image is served from.
            var src = (string)added["message"]!;
            Assert.StartsWith("/api/PhotoBadge/Image/", src);
            Assert.Equal((int)added["id"]!, (int)again["id"]!);
            var served = await web.Client.GetAsync(src);
            // The served bytes must begin with the PNG file signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, (await served.Content.ReadAsByteArrayAsync()).Take(4).ToArray());
            // The template refers to the image by an absolute localhost URL built from the served
            // path.
            var template = await web.Client.PostAsync("/api/PBTemplates", Json(JObject.Parse($$"""
                {"Name":"Staff","Description":"Staff badge","PartitionId":{{web.PartitionId}},"FrontOrBack":"Front","Portrait":true,
                 "Images":[{"Src":"http://localhost{{src}}","Filter":"NotBarcode NotQRCode"}],"Texts":[{"Value":"FirstName","DynamicText":true}]}
                """)));
            Assert.True(template.StatusCode == HttpStatusCode.OK, await template.Content.ReadAsStringAsync());
            // An image a template uses cannot be deleted: the request answers BadRequest with the
            // reason in the body.
            var inUse = await web.Client.DeleteAsync($"/api/PBImages/{added["id"]}");
            Assert.Equal(HttpStatusCode.BadRequest, inUse.StatusCode);
            Assert.Contains("Cannot Delete Image That Is Currently In Use By a Template", await inUse.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AUserIsAddedWithAMobileCredential()
        {
            await using var web = await Web.Start();

            // A mobile credential is sent in its own list with a name and a PIN, and with no card
            // numbers.
            var added = await web.Client.PostAsync("/api/Users", Json(new JObject
            {
                ["FirstName"] = "Ann", ["LastName"] = "Lee", ["SecurityLevelId"] = web.SecurityLevelId, ["Partitions"] = new JArray(web.PartitionId),
                ["MobileCredentials"] = JArray.Parse("[{\"Name\":\"Phone\",\"PinNumber\":4321}]"),
            }));

            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            using var db = await web.Db();
            var card = await db.Cards.Include(a => a.MobileCredential).SingleAsync();
            Assert.Equal(("Phone", ProtectorNet.CommonActors.CredentialType.MobileCredential, 4321), (card.Name, card.CredentialType, card.PinNumber));
            // Saving a mobile credential gives it a non-empty registration key.
            Assert.False(string.IsNullOrEmpty(card.MobileCredential.RegistrationKey));
        }
    

        [Fact]
        public async Task TwoRecordsAreImportedIntoAnAccessGroupAndARecordWithoutOneFails()
        {
            await using var web = await Web.Start();
            int groupId;
            using (var db = await web.Db())
            {
                var partition = await db.Partitions.SingleAsync(a => a.Id == web.PartitionId);
                // The access group needs a holiday group, so one is saved first and its id used.
                var holidays = new HolidayUserGroup(0, "Holidays") { Partition = partition };
                db.Add(holidays);
                await db.SaveChangesAsync();
                var group = new AccessPrivilegeGroup { Name = "Staff", Partition = partition, HolidayTimeZoneGroupId = holidays.Id };
                db.Add(group);
                await db.SaveChangesAsync();
                groupId = group.Id;
            }
            // Row builds one import record, keyed by RecordId, with optional access group ids.
            JObject Row(string id, string first, string last, params int[] groups) => new()
            {
                ["RecordId"] = id, ["FirstName"] = first, ["LastName"] = last, ["SecurityLevelId"] = web.SecurityLevelId,
                ["Partitions"] = new JArray(web.PartitionId), ["AccessGroups"] = new JArray(groups),
            };

            // The import is posted to "$batch" with all records in UserRecords.
            var imported = await web.Client.PostAsync("/api/Users/$batch", Json(new JObject
            {
                ["UserRecords"] = new JArray(Row("r1", "Ann", "Lee", groupId), Row("r2", "Bob", "Ray", groupId), Row("r3", "Cid", "Moe")),
            }));

            var body = JObject.Parse(await imported.Content.ReadAsStringAsync());
            // Successful record ids come back in the "successfull" list, in order.
            Assert.Equal(new[] { "r1", "r2" }, body["successfull"]!.Select(a => (string)a!).ToArray());
            // Failed records are the property names of the "failed" object; r3 has no access group
            // and fails.
            Assert.Equal(new[] { "r3" }, ((JObject)body["failed"]!).Properties().Select(a => a.Name).ToArray());
            // Only the two successful records were saved as users.
            Assert.Equal(new[] { "Lee", "Ray" }, await web.Listed());

            // A record refused after it was staged (a custom field the customer lacks) is not saved with the next record.
            var refused = Row("r4", "Dan", "Fox", groupId);
            // No Badge field exists for this customer in this test, so r4 fails after staging.
            refused["CustomFields"] = JArray.Parse("[{\"Name\":\"Badge\",\"Value\":\"1234\"}]");
            var second = JObject.Parse(await (await web.Client.PostAsync("/api/Users/$batch", Json(new JObject
            {
                ["UserRecords"] = new JArray(refused, Row("r5", "Eve", "Gay", groupId)),
            }))).Content.ReadAsStringAsync());
            // r5 is saved even though r4, earlier in the same batch, was refused.
            Assert.Equal(new[] { "r5" }, second["successfull"]!.Select(a => (string)a!).ToArray());
            Assert.Equal(new[] { "r4" }, ((JObject)second["failed"]!).Properties().Select(a => a.Name).ToArray());
            // The listing is sorted before comparing, since the test does not depend on server
            // order, and r4's Fox never appears.
            Assert.Equal(new[] { "Gay", "Lee", "Ray" }, (await web.Listed()).OrderBy(a => a).ToArray());
        }
    }
}
