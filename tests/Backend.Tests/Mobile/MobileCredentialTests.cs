using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Stubs.PanelStandIn;
using ProtectorNet.Stubs.StidStandIn;
using Backend.Tests.Notifications;
using Backend.Tests.Status;
using static Backend.Tests.HardwareConfiguration.PanelsTests;

namespace Backend.Tests.Mobile
{
    /// <summary>
    /// Mobile credentials (/api/Users/{id}/MobileCredential) and the phone app's API (025 UserControllers, /api/Mobile):
    /// enrolment and its e-mail, the phone's registration and tokens ("user-refresh", "user-access"), its doors and their
    /// opening at the stand-in panel; STid Mobile ID virtual cards (/api/stid) at the stand-in portal (stubs/StidStandIn).
    /// </summary>
    [Collection("Status metadata")]
    public class MobileCredentialTests
    {
        /// <summary>
        /// The per-test host, which owns the signed-in server and the SMTP catcher and disposes
        /// both. Factory, Client, UserId and CommPort are set only inside Start, so a Web is usable
        /// only once Start has returned it.
        /// </summary>
        private sealed class Web : IAsyncDisposable
        {
            private readonly SignedInWebServer _server = new();
            public SmtpCatcher Smtp { get; } = new();
            public WebApplicationFactory<App.WebServer.Program> Factory { get; private set; } = null!;
            public HttpClient Client { get; private set; } = null!;
            public int UserId { get; private set; }
            public int CommPort { get; private set; }

            /// <summary>
            /// A customer in its trial with its SMTP server (the catcher) and STid key, its partition with a site, and a master user
            /// with an e-mail address; the comm server on a free port.
            /// </summary>
            public static async Task<Web> Start(string stidAddress = null, string stidKey = null)
            {
                var web = new Web();
                // Binding to port 0 makes the OS pick a free loopback port. Its number is read and
                // the listener stopped at once, so the comm server can bind the same port.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                web.CommPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                // These in-memory values override the host's configuration. The comm server
                // listens on the reserved port, and the portal's API, OAuth and token addresses
                // are built from stidAddress. When stidAddress is null they are only the suffixes,
                // for example "/api".
                web.Factory = web._server.Factory.WithWebHostBuilder(b => b.ConfigureAppConfiguration((_, c) => c.AddInMemoryCollection(new Dictionary<string, string?>
                {
                    ["Gen1Controllers:Communication:TCP:ListenPort"] = web.CommPort.ToString(),
                    ["STid:APIAddress"] = stidAddress + "/api", ["STid:OAuthAPIAddress"] = stidAddress + "/api", ["STid:OAuthTokenAddress"] = stidAddress + "/token",
                })));
                int partitionId, levelId;
                using (var db = await web.Db())
                {
                    var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer("Customer", "", null, null, null)
                    {
                        ServerAddress = "127.0.0.1", ServerPort = web.CommPort, StidAccessToken = stidKey,
                        EmailConfiguration = new EmailConfiguration { Name = "Mail", HostAddress = "127.0.0.1", HostPort = web.Smtp.Port, ReplyAddress = "doors@example.com" },
                    });
                    var partition = new Partition("Main") { Customer = customer };
                    var level = new SecurityLevel { Name = "Normal", Customer = customer };
                    // The partition and security level are saved so their ids can be kept for the
                    // user-creation request. The door time zone and holiday group are seeded only
                    // as part of the partition.
                    db.AddRange(partition, level, new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer },
                        new DoorTimeZone("Card always", "") { Partition = partition }, new HolidayDoorGroup("No holidays", "") { Partition = partition });
                    await db.SaveChangesAsync();
                    (partitionId, levelId) = (partition.Id, level.Id);
                }
                web.Client = web.Factory.CreateClient();
                web.Client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(web.Factory, SignedInWebServer.SysAdmin()));
                // The user is created through the API as a master user of the seeded partition and
                // level, with the address the enrolment mail is later awaited at. Ok fails the
                // test on any status other than 200.
                web.UserId = (int)JObject.Parse(await Ok(await web.Client.PostAsync("/api/Users", Json(
                    $"{{\"FirstName\":\"Bob\",\"LastName\":\"Stone\",\"Email\":\"bob@example.com\",\"IsMaster\":true,\"SecurityLevelId\":{levelId},\"Partitions\":[{partitionId}]}}"))))["id"]!;
                return web;
            }

            /// <summary>
            /// Each call opens a new tenant context that the caller must dispose. The
            /// null-forgiving operator assumes the locator finds the database.
            /// </summary>
            public async Task<MainDatabaseContext> Db() =>
                (await Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))!;

            /// <summary>The user's phone credential enrolled from the browser (which sends its address as the referrer): its card id and registration key.</summary>
            public async Task<(int CardId, string Key)> Enrol()
            {
                // Visitor access links are enabled on the credential here; the visitor-pass tests
                // depend on this.
                var enrol = new HttpRequestMessage(HttpMethod.Post, $"/api/Users/{UserId}/MobileCredential") { Content = Json("{\"Name\":\"Bob's phone\",\"HasVisitorAccessLink\":true}") };
                enrol.Headers.Referrer = new Uri("http://127.0.0.1/");
                var cardId = (int)JObject.Parse(await Ok(await Client.SendAsync(enrol)))["id"]!;
                // The registration key is fetched by card id in a second request and read from the
                // data field.
                var key = (string)JObject.Parse(await Ok(await Client.GetAsync($"/api/Users/{UserId}/MobileCredential/{cardId}/RegistrationToken")))["data"]!;
                return (cardId, key);
            }

            /// <summary>
            /// Registration goes through a fresh client with neither the administrator cookie nor a
            /// bearer token, so only the key and device details are sent. The first test expects
            /// this device id to be stored on the credential.
            /// </summary>
            public Task<HttpResponseMessage> Register(string key) => Factory.CreateClient().PostAsync("/api/Mobile/Register",
                Json($"{{\"RegistrationToken\":\"{key}\",\"DeviceId\":\"313fa1bbf06ac232\",\"DeviceType\":\"iPhone\",\"Language\":\"English\"}}"));

            /// <summary>The phone app's client with its bearer token.</summary>
            public HttpClient Phone(string token)
            {
                var phone = Factory.CreateClient();
                phone.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                return phone;
            }

            /// <summary>The phone enrolled and registered, with the tokens of its first /api/Mobile/Auth.</summary>
            public async Task<(string Access, string Refresh)> SignedInPhone()
            {
                // Register returns a refresh token. Posting to Auth with that token as bearer
                // returns an access token and a new refresh token, so both returned tokens come
                // from Auth and not from Register.
                var refresh = (string)JObject.Parse(await Ok(await Register((await Enrol()).Key)))["refreshToken"]!;
                var tokens = JObject.Parse(await Ok(await Phone(refresh).PostAsync("/api/Mobile/Auth", null)));
                return ((string)tokens["accessToken"]!, (string)tokens["refreshToken"]!);
            }

            /// <summary>
            /// The catcher is closed first, then the web server.
            /// </summary>
            public async ValueTask DisposeAsync()
            {
                Smtp.Dispose();
                await _server.DisposeAsync();
            }
        }

        /// <summary>
        /// Returns the body of a 200 response. On any other status it fails the test with the
        /// numeric status and the body, so errors from the server show in the assertion message.
        /// </summary>
        private static async Task<string> Ok(HttpResponseMessage response)
        {
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, $"{(int)response.StatusCode} {body}");
            return body;
        }

        [Fact]
        public async Task AnEnrolledPhoneCredentialIsMailedToTheUserAndItsKeyRegistersOnePhone()
        {
            await using var web = await Web.Start();
            var (cardId, key) = await web.Enrol();

            // The catcher's wait yields the messages for that recipient and subject. Assert.Single
            // requires exactly one, which is parsed as MIME to read its HTML body.
            var mail = MimeKit.MimeMessage.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Assert.Single(await web.Smtp.WaitFor("bob@example.com", "Mobile Enrollment")))));
            Assert.Contains(key, mail.HtmlBody);
            Assert.Contains("refreshToken", await Ok(await web.Register(key)));
            // Registering a second time with the same key gives 404, so a key registers one phone
            // only.
            Assert.Equal(HttpStatusCode.NotFound, (await web.Register(key)).StatusCode);
            using var db = await web.Db();
            Assert.Equal("313fa1bbf06ac232", (await db.MobileCredentials.SingleAsync(a => a.CardId == cardId)).DeviceId);
        }

        [Fact]
        public async Task ARefreshedTokenReplacesTheOldOneWhichIsThenRefused()
        {
            await using var web = await Web.Start();
            var (access, refresh) = await web.SignedInPhone();

            // Refresh issues a new refresh token; after that the old one is refused at Auth while
            // the new one is accepted.
            var renewed = (string)JObject.Parse(await Ok(await web.Phone(refresh).PostAsync("/api/Mobile/Refresh", null)))["refreshToken"]!;
            Assert.Equal(HttpStatusCode.Unauthorized, (await web.Phone(refresh).PostAsync("/api/Mobile/Auth", null)).StatusCode);
            Assert.Contains("accessToken", await Ok(await web.Phone(renewed).PostAsync("/api/Mobile/Auth", null)));
            // The access token is an access token only: it does not renew tokens.
            Assert.Equal(HttpStatusCode.Unauthorized, (await web.Phone(access).PostAsync("/api/Mobile/Refresh", null)).StatusCode);
        }

        [Fact]
        public async Task AnExpiredAccessTokenIsRefused()
        {
            await using var web = await Web.Start();
            var (access, _) = await web.SignedInPhone();
            // This first request proves the real access token works, so the later 401 can only
            // come from the token's lifetime.
            await Ok(await web.Phone(access).GetAsync("/api/Mobile/Doors"));
            using var db = await web.Db();
            var credential = await db.MobileCredentials.Include(a => a.Card).SingleAsync();
            // The phone's current token id, signed with the customer's key, but expired ten minutes ago.
            var key = await web.Factory.Services.GetRequiredService<ISigningKeyStore>().GetSigningKey(Guid.Empty, credential.Card.CustomerId);
            // The token is built by hand with the live token id, the audience, the issuer and the
            // customer's signing key, so only its times differ from a real one. It was issued 11
            // minutes ago and expired 10 minutes ago, a lifetime of one minute.
            var expired = new JwtSecurityTokenHandler().CreateEncodedJwt(new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity([new Claim("cid", credential.CardId.ToString()), new Claim("tkid", credential.AccessTokenId)]),
                Audience = "user-access", Issuer = web.Factory.Services.GetRequiredService<AuthOptions>().Issuer,
                IssuedAt = DateTime.UtcNow.AddMinutes(-11), NotBefore = DateTime.UtcNow.AddMinutes(-11), Expires = DateTime.UtcNow.AddMinutes(-10),
                SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256),
            });

            Assert.Equal(HttpStatusCode.Unauthorized, (await web.Phone(expired).GetAsync("/api/Mobile/Doors")).StatusCode);
        }

        /// <summary>A two-door panel of a new site, logged in as the stand-in panel, and its last reader.</summary>
        private static async Task<(StandInPanel Panel, Reader Reader, StringWriter Log)> ConnectedPanel(Web web)
        {
            int partitionId;
            // The trial seeding created exactly one partition, which SingleAsync relies on.
            using (var db = await web.Db()) partitionId = (await db.Partitions.SingleAsync()).Id;
            var siteId = (int)JObject.Parse(await Ok(await web.Client.PostAsync("/api/Sites", Json($"{{\"Name\":\"Head office\",\"TimeZone\":\"UTC\",\"PartitionId\":{partitionId}}}"))))["id"]!;
            var panelId = (int)JObject.Parse(await Ok(await web.Client.PostAsync("/api/Panels", TwoDoorPanel(siteId, "0050C2000028"))))["id"]!;
            Reader reader;
            using (var db = await web.Db())
            {
                (await db.Panels.SingleAsync(a => a.Id == panelId)).AesKey = "0123456789ABCDEF0123456789ABCDEF";
                await db.SaveChangesAsync();
                reader = await db.Readers.OrderBy(a => a.IndexOnPanel).LastAsync(a => a.ParentPanelId == panelId);
            }
            var log = new StringWriter();
            var panel = new StandInPanel(new StandInOptions
            {
                Port = web.CommPort, Mac = "0050C2000028", PanelId = (uint)panelId, AesKey = "0123456789ABCDEF0123456789ABCDEF",
                Tables = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N")),
            }, TextWriter.Synchronized(log));
            await panel.ConnectAsync();
            _ = panel.RunAsync();
            await WaitFor(() => panel.LoggedIn, () => "the stand-in is logged in\n" + log);
            return (panel, reader, log);
        }

        [Fact]
        public async Task ThePhoneListsItsDoorsAndOpeningOnePulsesItAtTheStandInPanel()
        {
            await using var web = await Web.Start();
            var (panel, reader, log) = await ConnectedPanel(web);
            using var standIn = panel;
            var (access, _) = await web.SignedInPhone();

            var doors = JArray.Parse(await Ok(await web.Phone(access).GetAsync("/api/Mobile/Doors")));
            // Each listed door carries its readers, so they are flattened to check that the
            // panel's last reader is among them.
            Assert.Contains(reader.Id, doors.SelectMany(a => a["readers"]!).Select(a => (int)a["id"]!));
            await Ok(await web.Phone(access).PostAsync($"/api/Mobile/Doors/Pulse/{reader.Id}", null));
            await WaitFor(() => panel.PulsedDoors.Contains(reader.IndexOnPanel), () => "the reader's door is pulsed\n" + log);
            // A partition's doors are listed to a master user of that partition only: moved to another one, Bob gets none of them.
            using var db = await web.Db();
            var user = await db.Users.Include(a => a.Partitions).SingleAsync(a => a.Id == web.UserId);
            var partitionId = user.Partitions.Single().PartitionId;
            Assert.Contains(reader.Id, JArray.Parse(await Ok(await web.Phone(access).GetAsync($"/api/Mobile/Doors/{partitionId}"))).SelectMany(a => a["readers"]!).Select(a => (int)a["id"]!));
            // Every existing partition link of the user is removed and a single link to a new
            // partition is added, leaving no link to the original one.
            db.RemoveRange(user.Partitions);
            db.Add(new UserPartitions { User = user, Partition = new Partition("Annex") { CustomerId = user.CustomerId } });
            await db.SaveChangesAsync();
            Assert.Empty(JArray.Parse(await Ok(await web.Phone(access).GetAsync($"/api/Mobile/Doors/{partitionId}"))));
        }

        [Fact]
        public async Task AVisitorPassFromThePhoneOpensTheDoorForTheVisitorAsOftenAsItAllows()
        {
            await using var web = await Web.Start();
            var (panel, reader, log) = await ConnectedPanel(web);
            using var standIn = panel;
            var (access, _) = await web.SignedInPhone();
            // Formats the current UTC time shifted by the given hours as day/month/year with a
            // 24-hour clock, independent of culture. At(-1) is an hour ago and At(24) a day ahead.
            string At(int hours) => DateTime.UtcNow.AddHours(hours).ToString("dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

            // The response is a JSON string holding the pass code. Calling ToString on the parsed
            // value gives the code without quotes.
            var pass = JToken.Parse(await Ok(await web.Phone(access).PostAsync("/api/Mobile/VisitorPass",
                Json($"{{\"ReaderId\":{reader.Id},\"StartDate\":\"{At(-1)}\",\"EndDate\":\"{At(24)}\",\"NumOfUses\":1}}")))).ToString();
            // The visitor's client has neither a cookie nor a bearer token and reaches the pass by
            // its code alone.
            var visitor = web.Factory.CreateClient();
            Assert.True((bool)JObject.Parse(await Ok(await visitor.GetAsync($"/api/Mobile/VisitorPass/{pass}")))["valid"]!);
            await Ok(await visitor.PostAsync($"/api/Mobile/VisitorPass/{pass}", null));
            await WaitFor(() => panel.PulsedDoors.Contains(reader.IndexOnPanel), () => "the reader's door is pulsed\n" + log);
            // With NumOfUses 1, the single use was spent by the opening above, so a second opening
            // gives 404.
            Assert.Equal(HttpStatusCode.NotFound, (await visitor.PostAsync($"/api/Mobile/VisitorPass/{pass}", null)).StatusCode);
            // An end date before the start date is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await web.Phone(access).PostAsync("/api/Mobile/VisitorPass",
                Json($"{{\"ReaderId\":{reader.Id},\"StartDate\":\"{At(24)}\",\"EndDate\":\"{At(-1)}\",\"NumOfUses\":1}}"))).StatusCode);
            // A start date in yyyy-MM-dd form instead of the day/month/year form is refused with
            // 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await web.Phone(access).PostAsync("/api/Mobile/VisitorPass",
                Json($"{{\"ReaderId\":{reader.Id},\"StartDate\":\"{DateTime.UtcNow:yyyy-MM-dd}\",\"EndDate\":\"{At(24)}\",\"NumOfUses\":1}}"))).StatusCode);
        }

        [Fact]
        public async Task TheAdministratorEditsTheCredentialAndItsVisitorPassButNotToFewerThanNoUses()
        {
            await using var web = await Web.Start();
            int partitionId;
            using (var db = await web.Db()) partitionId = (await db.Partitions.SingleAsync()).Id;
            var siteId = (int)JObject.Parse(await Ok(await web.Client.PostAsync("/api/Sites", Json($"{{\"Name\":\"Head office\",\"TimeZone\":\"UTC\",\"PartitionId\":{partitionId}}}"))))["id"]!;
            // This panel is only created, never connected; the test needs only one of its reader
            // ids. Its MAC differs from the one used by ConnectedPanel.
            var panelId = (int)JObject.Parse(await Ok(await web.Client.PostAsync("/api/Panels", TwoDoorPanel(siteId, "0050C2000029"))))["id"]!;
            var (access, _) = await web.SignedInPhone();
            int readerId, cardId;
            using (var db = await web.Db())
                (readerId, cardId) = ((await db.Readers.FirstAsync(a => a.ParentPanelId == panelId)).Id, (await db.MobileCredentials.SingleAsync()).CardId);
            var until = DateTime.UtcNow.AddHours(5).ToString("dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            // The start and end are the same moment five hours ahead, and the request is still
            // accepted.
            await Ok(await web.Phone(access).PostAsync("/api/Mobile/VisitorPass", Json($"{{\"ReaderId\":{readerId},\"StartDate\":\"{until}\",\"EndDate\":\"{until}\",\"NumOfUses\":1}}")));
            // The pass id is taken from the administrator's listing of the user's passes, where it
            // is the first and only entry.
            var passId = (int)JObject.Parse(await Ok(await web.Client.GetAsync($"/api/Users/{web.UserId}/VisitorPasses")))["results"]![0]!["id"]!;

            // Edits are sent as name and value string pairs. VisitorPassMaxDuration "3" is read
            // back as the float 3.
            await Ok(await web.Client.PutAsync($"/api/Users/{web.UserId}/MobileCredential/{cardId}",
                Json("{\"Properties\":[{\"Name\":\"Name\",\"Value\":\"Bob's work phone\"},{\"Name\":\"VisitorPassMaxDuration\",\"Value\":\"3\"}]}")));
            await Ok(await web.Client.PutAsync($"/api/Users/{web.UserId}/VisitorPass/{passId}", Json("{\"Properties\":[{\"Name\":\"NumOfUses\",\"Value\":\"4\"}]}")));
            // A use count of -3 gives 400 and leaves the earlier value of 4 in place, which the
            // final check confirms.
            Assert.Equal(HttpStatusCode.BadRequest,
                (await web.Client.PutAsync($"/api/Users/{web.UserId}/VisitorPass/{passId}", Json("{\"Properties\":[{\"Name\":\"NumOfUses\",\"Value\":\"-3\"}]}"))).StatusCode);
            using var after = await web.Db();
            var credential = await after.MobileCredentials.Include(a => a.Card).Include(a => a.VisitorAccessLinks).SingleAsync();
            Assert.Equal(("Bob's work phone", 3f, 4), (credential.Card.Name, credential.VisitorPassMaxDuration, credential.VisitorAccessLinks.Single().NumOfUses));
        }

        [Fact]
        public async Task ThePhonesBleDeviceIdGetsItsWaveLynxCredentialAndAnotherIdIsRefused()
        {
            await using var web = await Web.Start();
            var (access, _) = await web.SignedInPhone();

            // The BLE device id is a JSON string and is unwrapped the same way as the pass code.
            var deviceId = JToken.Parse(await Ok(await web.Phone(access).GetAsync("/api/Mobile/BLE/DeviceId"))).ToString();
            // A device id other than the one issued to this phone is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await web.Phone(access).GetAsync("/api/Mobile/BLE/Credentials/0000000000000000")).StatusCode);
            var credential = JObject.Parse(await Ok(await web.Phone(access).GetAsync($"/api/Mobile/BLE/Credentials/{deviceId}")));
            Assert.NotEmpty((string)credential["credentialPayloadHEX"]!);
            Assert.NotEmpty((string)credential["diversifiedKeyHEX"]!);
            using var db = await web.Db();
            // Fetching the BLE credential changes the card's credential type, which is checked in
            // the database.
            Assert.Equal(CredentialType.WLMobileCredential, (await db.MobileCredentials.Include(a => a.Card).SingleAsync()).Card.CredentialType);
        }

        [Fact]
        public async Task ThePhonesPushTokenIsKeptUntilItIsDeleted()
        {
            await using var web = await Web.Start();
            var (access, _) = await web.SignedInPhone();

            await Ok(await web.Phone(access).PostAsync("/api/Mobile/Push", Json("{\"Token\":\"fcm-1\",\"VoipToken\":\"voip-1\"}")));
            using (var db = await web.Db())
            {
                var credential = await db.MobileCredentials.SingleAsync();
                Assert.Equal(("fcm-1", "voip-1"), (credential.PushToken, credential.VoipToken));
            }
            // Deleting the push registration clears both tokens.
            await Ok(await web.Phone(access).DeleteAsync("/api/Mobile/Push"));
            using (var db = await web.Db())
            {
                var credential = await db.MobileCredentials.SingleAsync();
                // The explicit type arguments let the two null literals form a tuple of strings.
                Assert.Equal<(string, string)>((null, null), (credential.PushToken, credential.VoipToken));
            }
        }

        [Fact]
        public async Task ThePhoneHasNoElevatorsInTheTrialThenTheLiftFloorsItsEnabledGroupsGrant()
        {
            await using var web = await Web.Start();
            var (access, _) = await web.SignedInPhone();

            // No elevator exists yet, so the list starts empty.
            Assert.Empty(JArray.Parse(await Ok(await web.Phone(access).GetAsync("/api/Mobile/Elevators"))));
            // Bob, no longer a master user, is granted the lobby of a lift with a reader through an enabled group: the phone
            // lists that lift with that floor, in all and in its partition, and calls it; with the group disabled, none.
            using var db = await web.Db();
            var user = await db.Users.Include(a => a.Customer).SingleAsync(a => a.Id == web.UserId);
            var partition = await db.Partitions.SingleAsync();
            var site = new Site("Tower", "", TimeZoneInfo.Utc.StandardName) { Partition = partition, Customer = user.Customer };
            var holidays = new HolidayUserGroup(1, "Holidays") { Partition = partition };
            db.AddRange(site, holidays);
            // The site and holiday group are saved first because the panel takes site.Id and the
            // group takes holidays.Id as plain ids, which exist only after saving.
            await db.SaveChangesAsync();
            var model = await web.Factory.Services.GetRequiredService<IPanelModelManager>().FindPanelModel("POE-Elevator-64");
            // The panel is marked installed and built from the panel model found by name.
            var panel = new ElevatorPanel(user.Customer, partition, model, site.Id, "Lifts", "", "0012F3000001", 0, 1) { Installed = true };
            var lift = new Elevator(user.Customer, panel, "Lift A", "") { Reader = new Reader(user.Customer, panel, "Lift A reader", "", 1) };
            var floor = new Floor
            {
                Name = "Lobby", FloorNumber = 1, ExpanderIndex = 1, RelayIndex = 1, Parent = lift, Customer = user.Customer,
                FloorTimeZone = new FloorTimeZone("Card always") { Partition = partition }, HolidayTimeZoneGroup = new HolidayFloorGroup("Holidays") { Partition = partition },
            };
            var group = new AccessPrivilegeGroup { Name = "Lift users", Partition = partition, HolidayTimeZoneGroupId = holidays.Id };
            // The floor is granted to the group through an assignment with its own user time zone,
            // and the user is granted through group membership.
            db.AddRange(floor, new AccessPrivilegeGroupUsers { AccessPrivilegeGroup = group, User = user },
                new APGFloorAssignment { AccessPrivilegeGroup = group, Floor = floor, UserTimeZone = new UserTimeZone("Office hours") { Partition = partition } });
            // Clearing IsMaster leaves the group as the user's only source of elevators.
            user.IsMaster = false;
            await db.SaveChangesAsync();
            var listed = Assert.Single(JArray.Parse(await Ok(await web.Phone(access).GetAsync("/api/Mobile/Elevators"))));
            Assert.Equal((lift.Id, floor.Id), ((int)listed["id"]!, (int)Assert.Single(listed["floors"]!)["floorId"]!));
            Assert.Equal(lift.Id, (int)Assert.Single(JArray.Parse(await Ok(await web.Phone(access).GetAsync($"/api/Mobile/Elevators/{partition.Id}"))))["id"]!);
            // Calling the lift goes through its reader's id, not the elevator's id.
            await Ok(await web.Phone(access).PostAsync($"/api/Mobile/Elevators/Pulse/{lift.Reader.Id}", null));
            // The group entity is still tracked by this context, so setting the flag and saving
            // disables it.
            group.Disabled = true;
            await db.SaveChangesAsync();
            Assert.Empty(JArray.Parse(await Ok(await web.Phone(access).GetAsync("/api/Mobile/Elevators"))));
            Assert.Empty(JArray.Parse(await Ok(await web.Phone(access).GetAsync($"/api/Mobile/Elevators/{partition.Id}"))));
        }

        [Fact]
        public async Task ACallNoRecordingServerHoldsIsUnknownToThePhone()
        {
            await using var web = await Web.Start();
            var (access, _) = await web.SignedInPhone();

            // A random call id is not held anywhere, so the response is 404 and its body names
            // callId.
            var unknown = await web.Phone(access).GetAsync($"/api/Mobile/Calls/{Guid.NewGuid()}");
            Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
            Assert.Contains("callId", await unknown.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AnStidVirtualCardIsAddedAtThePortalAndDeletedWithTheCredential()
        {
            using var portal = new StandInStid(0, ["stid-key"]);
            await using var web = await Web.Start(portal.Address, "stid-key");

            var added = JObject.Parse(await Ok(await web.Client.PostAsync($"/api/stid/addCard/{web.UserId}",
                Json("{\"Name\":\"Bob's badge\",\"CardNumber\":\"12345\",\"ConfigurationId\":1,\"StidSiteId\":1,\"Transferable\":\"yes\"}"))));
            var card = Assert.Single(portal.Cards);
            Assert.Equal(("bob@example.com", "3039", "Sent"), (card.Email, card.PrivateorStidId, card.Status));

            // DeleteAsync cannot send a body, so a request message carries the site code and the
            // card number the add returned.
            await Ok(await web.Client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, $"/api/Users/{web.UserId}/Credentials")
            {
                Content = Json($"{{\"SiteCode\":1,\"CardNumber\":{(int)added["credential"]!["cardNumber"]!}}}"),
            }));
            // Deleting the user's credential also removes the card from the portal.
            Assert.Empty(portal.Cards);
        }

        [Fact]
        public async Task AnStidKeyThePortalRefusesGivesItsError()
        {
            using var portal = new StandInStid(0, ["stid-key"]);
            // The host's key differs from the one the portal accepts, so the portal refuses its
            // calls.
            await using var web = await Web.Start(portal.Address, "another-key");

            var refused = await web.Client.GetAsync("/api/stid/sites");
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            // The portal's refusal is returned as 400, and the body names the failing call and the
            // status the portal gave.
            Assert.Contains("GetSiteListV1: 401", await refused.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Polls the condition every 200 ms for up to 60 seconds. The message is built only on
        /// timeout, so a log captured in it shows what happened up to that moment.
        /// </summary>
        private static async Task WaitFor(Func<bool> condition, Func<string> what)
        {
            var until = DateTime.UtcNow.AddSeconds(60);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "timed out waiting until " + what());
                await Task.Delay(200);
            }
        }
    }
}
