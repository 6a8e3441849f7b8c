/*
 * Exercises the assistant end to end through a StandInPortal. The first test starts a real Kestrel
 * listener so the portal's tool call can reach the web server's own API. It then links the server
 * with a key the portal issued, waits for the hub to authorize, asks a question and polls the
 * portal until a reply naming its tool appears. It then calls OpenAIHandler.MethodHandler directly
 * to add a one-time door schedule. The other two tests check the OpenAI-SignInKey header against
 * IOpenAISignInKeyStore and which streamed replies reach a second administrator's hub connection.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Obsidian;
using ProtectorNet.Obsidian.Features;
using ProtectorNet.Obsidian.Features.OpenAI;
using ProtectorNet.Obsidian.Features.OpenAI.DTO;
using ProtectorNet.Controllers.Gen1.Abstract;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Stubs.ObsidianPortalStandIn;
using Backend.Tests.HardwareConfiguration;
using Backend.Tests.Status;

namespace Backend.Tests.Cloud.OpenAI
{
    /// <summary>
    /// The AI assistant (/api/openai, 036 OpenAIServer and OpenAIHandler) against the portal stand-in: a question goes to
    /// the portal, whose tool call comes back over the hub and is run against the web server's own API with the
    /// administrator's sign-in key (scheme "odysseykey"); the tool's answer goes back to the portal, which replies with it.
    /// </summary>
    [Collection("Status metadata")]
    public class AssistantTests
    {
        /// <summary>The main vendor build with the Online flag (the hub) and the OpenAI flag (the assistant), which neither build has.</summary>
        private sealed class AssistantVendorFeatures : VendorSpecific.VendorFeatures
        {
            /// <summary>
            /// The OR keeps every flag the base build reports and adds these two, so only Online
            /// and OpenAI change.
            /// </summary>
            public override VendorFeatureFlags FeatureFlags => base.FeatureFlags | VendorFeatureFlags.Online | VendorFeatureFlags.OpenAI;
        }

        /// <summary>The customer in its trial, its partition with a door time zone and holiday group, and administrator 1.</summary>
        private static async Task AddCustomer(IServiceProvider services, string webAddress)
        {
            // Every call in these tests uses the tenant Guid.Empty; the null-forgiving db! assumes
            // the locator finds its database.
            using var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            // WebAddress is where tool calls are sent back to. The first test passes its Kestrel
            // address, and the key test passes an empty string because it sends its own requests.
            var customer = SignedInWebServer.InTrial(services, new Customer("Northwind", "", null, null, null) { ServerAddress = "127.0.0.1", WebAddress = webAddress });
            var partition = new Partition("Partition") { Customer = customer };
            db!.Partitions.Add(partition);
            db.DoorTimeZones.Add(new DoorTimeZone("Card always", "") { Partition = partition });
            db.HolidayDoorGroups.Add(new HolidayDoorGroup("No holidays", "") { Partition = partition });
            // This is the administrator the tests address as 1 when they call the handler and the
            // key store.
            db.Administrators.Add(new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer, Language = "en-US" });
            // One save commits the customer, the partition, its time zone, its holiday group and
            // the administrator together.
            await db.SaveChangesAsync();
        }

        [Fact]
        public async Task AQuestionAboutDoorsIsAnsweredWithTheDoorsItsToolCallListed()
        {
            // portal.Address is the address the portal listens on; it is handed to the server
            // through ObsidianConfig below.
            using var portal = new StandInPortal(0);
            await using var web = new SignedInWebServer();
            // Port 0 lets the system pick a free port for Kestrel; the port actually bound is read
            // back after the server starts.
            var factory = web.Factory.WithWebHostBuilder(b => b
                .ConfigureAppConfiguration((_, c) => c.AddInMemoryCollection(new Dictionary<string, string?> { ["Kestrel:Endpoints:Http:Url"] = "http://127.0.0.1:0" }))
                .ConfigureTestServices(s =>
                {
                    // These singletons are registered after the web server's own, so resolving
                    // them returns these: the portal override and the feature flags.
                    s.AddSingleton(new ObsidianConfig { OverridePortalAddress = portal.Address });
                    s.AddSingleton<IVendorFeatures>(new AssistantVendorFeatures());
                }));
            // The tool calls come back to the customer's web address: a real listening server.
            factory.UseKestrel();
            // StartServer must run before reading IServerAddressesFeature, because the bound
            // address exists only once Kestrel is listening.
            factory.StartServer();
            var address = factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
            // The customer is added after the server starts, because its web address is the
            // Kestrel address just read.
            await AddCustomer(factory.Services, address);
            var store = factory.Services.GetRequiredService<LinkCredentialStore>();
            var hub = factory.Services.GetRequiredService<ObsidianSignalRClientV2>();
            using var client = factory.CreateClient();
            // The SysAdmin cookie signs every request from this client in as administrator 1.
            client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(factory, SignedInWebServer.SysAdmin()));
            using var portalClient = new HttpClient { BaseAddress = new Uri(portal.Address) };
            try
            {
                // This is the first partition in /api/Partitions, the one AddCustomer made; its id
                // is needed for the site.
                var partitionId = (int)JsonNode.Parse(await client.GetStringAsync("/api/Partitions"))!["results"]![0]!["id"]!;
                var site = await client.PostAsync("/api/Sites", PanelsTests.Json($"{{\"Name\":\"Head office\",\"TimeZone\":\"{TimeZoneInfo.Utc.StandardName}\",\"PartitionId\":{partitionId}}}"));
                // TwoDoorPanel creates a panel with two doors; the door count is checked below
                // before the assistant is asked about them.
                var panel = await client.PostAsync("/api/Panels", PanelsTests.TwoDoorPanel((int)JsonNode.Parse(await site.Content.ReadAsStringAsync())!["id"]!, "00A0C8000029"));
                Assert.True(panel.IsSuccessStatusCode, await panel.Content.ReadAsStringAsync());
                // These are the door names in the order /api/Doors lists them on its first page;
                // the expected reply is built from this order.
                var doors = JsonNode.Parse(await client.GetStringAsync("/api/Doors?pageNumber=1&perPage=25"))!["results"]!.AsArray().Select(d => d!["name"]!.ToString()).ToList();
                Assert.Equal(2, doors.Count);

                // The portal issues a link key at /standin/linkkeys; posting it to /api/ServerLink
                // links this server to that portal.
                var key = (await (await portalClient.PostAsync("/standin/linkkeys", null)).Content.ReadFromJsonAsync<JsonObject>())!["LinkKey"]!.ToString();
                Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/ServerLink", new { LinkKey = key })).StatusCode);
                // Polls every 100 ms for up to 60 seconds until the hub has logged in. Tool calls
                // travel over the hub, so asking earlier could leave the portal no way to reach
                // the server.
                var until = DateTime.UtcNow.AddSeconds(60);
                while (!hub.Authorized && DateTime.UtcNow < until)
                    await Task.Delay(100);
                Assert.True(hub.Authorized);

                // The question goes to the server, which forwards it to the portal; the answer is
                // looked for at the portal, not in this response.
                var asked = await client.PostAsJsonAsync("/api/openai/responses/message", new { Message = "Which doors are there?", AddNewThread = true });
                Assert.True(asked.IsSuccessStatusCode, await asked.Content.ReadAsStringAsync());
                JsonNode? answered = null;
                until = DateTime.UtcNow.AddSeconds(60);
                while (answered == null && DateTime.UtcNow < until)
                {
                    // The portal records every response it handled. One without a Reply is still
                    // waiting for its tool result, so the loop keeps polling until an entry
                    // carries a Reply.
                    answered = (await portalClient.GetFromJsonAsync<JsonArray>("/standin/openai/responses"))!.FirstOrDefault(r => r!["Reply"] != null);
                    if (answered == null)
                        await Task.Delay(100);
                }
                Assert.NotNull(answered);
                Assert.Equal("list_doors", answered!["Tool"]!.ToString());
                // The portal builds its reply from the tool's result. With doors named A and B,
                // the expected text is "There are 2 doors: A, B." in the order /api/Doors listed
                // them.
                Assert.Equal($"There are 2 doors: {string.Join(", ", doors)}.", answered["Reply"]!.ToString());

                // A one-time schedule asked for by door name is added to that door.
                var handler = factory.Services.GetServices<IObsidianFeature>().OfType<OpenAIHandler>().Single();
                // The schedule runs from 08:00 to 10:00 UTC on the day after the test runs.
                var start = DateTime.UtcNow.Date.AddDays(1).AddHours(8);
                // The handler is called as if the portal had delivered a tool call for tenant
                // Guid.Empty and administrator 1. The door is named in upper case, so the check
                // below passes only if the handler matches door names regardless of case.
                await handler.MethodHandler(Guid.Empty, 1, new OpenAIMethodResponse
                {
                    FunctionName = "add_one_time_door_schedule",
                    CallId = "call-otr",
                    FunctionArguments = new JsonObject
                    {
                        ["Name"] = "Cleaners",
                        ["Items"] = new JsonArray(new JsonObject { ["Door"] = doors[0].ToUpperInvariant(), ["TimeZoneId"] = (int)DoorTimeZoneMode.Unlock }),
                        ["Dates"] = new JsonArray(new JsonObject { ["StartTime"] = start.ToString("o"), ["EndTime"] = start.AddHours(2).ToString("o") })
                    }.ToJsonString()
                });
                // A new database context reads what the handler saved. The schedule's Door holds
                // the stored name, which is compared in its original case.
                using (var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
                    Assert.Contains(doors[0], db!.DoorOneTimeRunTimeZones.Where(e => e.Name == "Cleaners").Select(e => e.Door.Name).ToList());
            }
            finally
            {
                // Linking writes credentials to KeyPath; saving null clears them, so later tests
                // in this collection start unlinked.
                if (File.Exists(store.KeyPath))
                    await store.Save(null);
            }
        }

        [Fact]
        public async Task TheSignInKeySignsInOnlyAsTheKeyTheStoreHoldsForTheAdministrator()
        {
            await using var web = new SignedInWebServer();
            // No web address is given, since this test sends its requests itself and nothing calls
            // back.
            await AddCustomer(web.Factory.Services, "");
            var keys = web.Factory.Services.GetRequiredService<IOpenAISignInKeyStore>();
            using var client = web.Factory.CreateClient();
            // The request carries only the OpenAI-SignInKey header and no cookie, so its status
            // shows whether the key alone signs in.
            async Task<HttpStatusCode> Doors(string signInKey)
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, "/api/Doors?pageNumber=1&perPage=25");
                request.Headers.Add("OpenAI-SignInKey", signInKey);
                return (await client.SendAsync(request)).StatusCode;
            }

            // No key made for administrator 1 yet, then one that is not the key made.
            Assert.Equal(HttpStatusCode.Unauthorized, await Doors(Guid.NewGuid() + "--1"));
            // TryAddOpenAISigningKey makes a key for tenant Guid.Empty and administrator 1, and
            // GetOpenAISigningKey returns that key.
            keys.TryAddOpenAISigningKey(Guid.Empty, 1);
            var key = keys.GetOpenAISigningKey(Guid.Empty, 1);
            // A random key of the same shape still fails once a real key exists, so only the key
            // the store holds is accepted.
            Assert.Equal(HttpStatusCode.Unauthorized, await Doors(Guid.NewGuid() + "--1"));
            Assert.Equal(HttpStatusCode.OK, await Doors(key));
            // A new conversation makes a new key: the old one no longer signs in.
            keys.TryAddOpenAISigningKey(Guid.Empty, 1);
            // The second TryAddOpenAISigningKey replaced the stored key, so the first one is now
            // refused.
            Assert.Equal(HttpStatusCode.Unauthorized, await Doors(key));
        }

        [Fact]
        public async Task AnAssistantReplyReachesOnlyTheAdministratorItIsFor()
        {
            await using var web = new SignedInWebServer();
            // No portal is configured here; replies are handed to the handler directly, and only
            // the OpenAI feature flag is needed.
            var factory = web.Factory.WithWebHostBuilder(b => b.ConfigureTestServices(s => s.AddSingleton<IVendorFeatures>(new AssistantVendorFeatures())));
            // Administrator 2 of the same tenant, in a browser of their own.
            var other = SignedInWebServer.SysAdmin();
            // The Name and AdministratorId claims of the SysAdmin principal are swapped, so its
            // cookie signs in as administrator 2 of the same tenant.
            other.RemoveClaim(other.FindFirst(ClaimTypes.Name)!);
            other.RemoveClaim(other.FindFirst("AdministratorId")!);
            other.AddClaims([new Claim(ClaimTypes.Name, "other"), new Claim("AdministratorId", "2")]);
            await using var hub = new HubConnectionBuilder()
                .WithUrl(new Uri(factory.Server.BaseAddress, "rt/notificationHub"), options =>
                {
                    // Long polling uses plain HTTP requests, which the in-memory handler from
                    // factory.Server can carry.
                    options.Transports = HttpTransportType.LongPolling;
                    options.HttpMessageHandlerFactory = _ => factory.Server.CreateHandler();
                    options.Headers["Cookie"] = SignedInWebServer.CookieOf(factory, other);
                })
                .Build();
            // received collects every reply this connection gets; own completes only when a reply
            // for administrator 2 arrives.
            var received = new List<string>();
            // RunContinuationsAsynchronously keeps the awaiting test from resuming inline on the
            // hub's callback.
            var own = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            hub.On<JsonObject>("openai", e => { received.Add(e["streamResponse"]!.ToString()); if ((int)e["administratorId"]! == 2) own.TrySetResult(); });
            await hub.StartAsync();

            var handler = factory.Services.GetServices<IObsidianFeature>().OfType<OpenAIHandler>().Single();
            // The reply for administrator 1 is sent first. After administrator 2's reply arrives,
            // the assertion expects that to be the only message received.
            await handler.ProcessOpenAIResponse(Guid.Empty, 1, new OpenAIStreamResponse { Message = "For administrator 1", MessageType = "Message", ResponseId = "r1" });
            await handler.ProcessOpenAIResponse(Guid.Empty, 2, new OpenAIStreamResponse { Message = "For administrator 2", MessageType = "Message", ResponseId = "r2" });
            // WaitAsync throws TimeoutException if administrator 2's reply does not arrive within
            // 60 seconds.
            await own.Task.WaitAsync(TimeSpan.FromSeconds(60));
            Assert.Equal(new[] { "For administrator 2" }, received);
        }
    }
}
