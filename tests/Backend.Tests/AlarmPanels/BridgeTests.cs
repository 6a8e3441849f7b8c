/*
 * Runs the alarm-panel bridge end to end in one process. A SignalR hub on a loopback port takes
 * the web server's place, the bridge host is built by its own Program against that hub and a free
 * UDP port, and two panel simulators talk to that port. BridgeFixture starts these in a fixed
 * order: hub, bridge, authorization, then panels, then a wait until both panels are reported.
 * xUnit shares that one fixture across every BridgeTests test. The tests act through
 * IWebToAlarmLink and check the simulators' state and the hub calls recorded in the static
 * AlarmHubDouble.Received, which keeps growing from test to test.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using App.RENBELIXServer.SDK;
using App.RENBELIXServer.SignalR;
using App.RENBELIXServer.WebToRENBELIX;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Triggers;
using ProtectorNet.Config.Common;
using ProtectorNet.Security;
using RENBELIXPanelSimulator;

namespace Backend.Tests.AlarmPanels
{
    /// <summary>The bridge as its Program builds it, between a hub double on loopback and two panel simulators.</summary>
    public class BridgeFixture : IAsyncLifetime
    {
        /// <summary>
        /// The hub application; its real address is only known once it has started, because it
        /// binds to port 0.
        /// </summary>
        public WebApplication Hub;
        public IHost Bridge;
        /// <summary>
        /// Built with the same codes the hub's record for it holds, so commands sent with that
        /// record's master code succeed.
        /// </summary>
        public PanelSimulator Panel;
        /// <summary>
        /// Built with code 9999 while the hub's record for it says 1234, so commands the bridge
        /// sends under the record's code are refused.
        /// </summary>
        public PanelSimulator PanelWithOtherCode;

        public async Task InitializeAsync()
        {
            var hubBuilder = WebApplication.CreateBuilder();
            // Port 0 lets the operating system pick a free port, so several runs can share the
            // machine.
            hubBuilder.WebHost.UseUrls("http://127.0.0.1:0");
            hubBuilder.Services.AddSignalR();
            Hub = hubBuilder.Build();
            Hub.MapHub<AlarmHubDouble>("/rt/alarmHub");
            await Hub.StartAsync();
            // The chosen port is read back from the server's address feature, and the bridge is
            // pointed at that address.
            string hubAddress = Hub.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();

            // Both integration ids are registered before the bridge starts. Both records carry
            // master code 1234 and access code 12345678; the second simulator's 9999 is what
            // ArmWithACodeThePanelDoesNotKnowIsRefused relies on.
            foreach (string id in new[] { "100000000001", "100000000002" })
                AlarmHubDouble.Panels[id] = new { Id = 7, IntegrationId = id, Name = "Panel " + id, PartitionId = 1, CustomerId = 1, TimeZone = "UTC", IntegrationAccessCode = "12345678", InstallerCode = "5555", MasterCode = "1234" };

            // Deletes the bridge's database file and any file sharing its name prefix, so no panel
            // or session from an earlier run is loaded.
            string servicePath = new DeployedPathLocator().RENBELIXServicePath;
            Directory.CreateDirectory(servicePath);
            foreach (string file in Directory.GetFiles(servicePath, "renbelix.db*"))
                File.Delete(file);
            int udpPort = FreeUdpPort();
            // These arguments override the configuration keys named in them: the hub to connect
            // to, the UDP port the panels use, and a port-0 HTTP listener so the bridge's own web
            // endpoint cannot clash.
            Bridge = App.RENBELIXServer.Program.CreateHostBuilder(new[] { "--ServerOptions:ServerAddress=" + hubAddress, "--RENBELIXServerSettings:Port=" + udpPort, "--urls=http://127.0.0.1:0" }).Build();
            await Bridge.StartAsync();
            var client = Bridge.Services.GetRequiredService<WebServerSignalRClient>();
            // The SignalR client is resolved from the bridge's container and started here. The
            // fixture then polls its Authorized flag before any panel is started.
            await client.StartAsync(CancellationToken.None);
            // A panel that identifies before the hub has authorized the bridge is not looked up and its session ends.
            await Until(() => client.Authorized);

            // Both simulators send to the one bridge endpoint and are told apart by their
            // integration ids.
            var bridgeEndpoint = new IPEndPoint(IPAddress.Loopback, udpPort);
            Panel = new PanelSimulator(bridgeEndpoint, "100000000001", "12345678", "1234");
            PanelWithOtherCode = new PanelSimulator(bridgeEndpoint, "100000000002", "12345678", "9999");
            Panel.Start();
            PanelWithOtherCode.Start();
            // A panel takes commands once its session has read the panel and its partitions, after which it is reported online.
            await Until(() => Received("TriggerAlarmPanel").Count() >= 2);
        }

        /// <summary>
        /// Returns the JSON payloads of every recorded call with that method name, including calls
        /// made by earlier tests.
        /// </summary>
        public static IEnumerable<string> Received(string method) => AlarmHubDouble.Received.Where(e => e.Method == method).Select(e => e.Json);

        /// <summary>
        /// Polls the condition up to 600 times, 100 ms apart, for about 60 seconds. It then asserts
        /// the condition once more, so a timeout fails the test rather than returning quietly.
        /// </summary>
        public static async Task Until(Func<bool> condition)
        {
            for (int i = 0; i < 600 && !condition(); i++)
                await Task.Delay(100);
            Assert.True(condition());
        }

        /// <summary>
        /// Binds a loopback UDP socket to port 0, reads the port the system assigned and releases
        /// it when the socket is disposed, so the bridge can bind it next.
        /// </summary>
        private static int FreeUdpPort()
        {
            using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
        }

        /// <summary>
        /// Tears down in reverse order of start: the panels first, then the bridge, then the hub.
        /// </summary>
        public async Task DisposeAsync()
        {
            Panel.Dispose();
            PanelWithOtherCode.Dispose();
            await Bridge.StopAsync();
            await Hub.StopAsync();
        }
    }

    public class BridgeTests : IClassFixture<BridgeFixture>
    {
        private readonly BridgeFixture _fixture;

        public BridgeTests(BridgeFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task ArmFromTheWebReachesThePanelAndItsAlarmReachesTheWebInOrder()
        {
            var link = _fixture.Bridge.Services.GetRequiredService<IWebToAlarmLink>();

            // The assertion right after the await expects the simulator to hold the new state
            // already, so this call is expected to finish only after the panel has applied the
            // arm.
            await link.ArmPartitionAsync("100000000001", 1, AlarmArmState.Away);
            Assert.Equal(PartitionArmedState.AwayArmed, _fixture.Panel.Partitions[1].Armed);
            // A partition armed away with no entry delay reports the away state, as its trigger does.
            Assert.Equal(AlarmArmState.Away, PartitionArmedState.ArmedAwayInstant.FromRENBELIX());

            // Calls recorded before this point belong to setup or other tests; only those after
            // this index are examined.
            int before = AlarmHubDouble.Received.Count;
            // Opening zone 1 while the partition is armed away is what produces the burglary alarm
            // waited for next.
            _fixture.Panel.SetZone(1, true);
            await BridgeFixture.Until(() => AlarmHubDouble.Received.Skip(before).Any(e => e.Method == "ProcessEvent" && e.Json.Contains("Burglary")));
            var sent = AlarmHubDouble.Received.Skip(before).Select(e => e.Method).ToList();
            // Compares the first occurrence of each method among the new calls: the zone's status
            // must reach the hub before its alarm trigger.
            Assert.True(sent.IndexOf("UpdateZoneStatus") < sent.IndexOf("TriggerAlarmZone"));
            Assert.Contains(BridgeFixture.Received("ProcessEvent"), e => e.Contains("IN_ALARM:Burglary"));
            // The partition's alarm state fires the Alarm trigger, as its alarm sources do, not the trigger of its arm state.
            var armTriggers = new[] { AlarmPartitionTriggers.StayArm, AlarmPartitionTriggers.AwayArm, AlarmPartitionTriggers.Disarm }.Select(t => (int)t);
            // A local function, so each poll parses the payloads recorded so far. It keeps only
            // partition triggers whose alarmTypes is an array and whose triggerType is Alarm or an
            // arm trigger.
            IEnumerable<int> AlarmTriggers() => AlarmHubDouble.Received.Skip(before).Where(e => e.Method == "TriggerAlarmPartition")
                .Select(e => JsonDocument.Parse(e.Json).RootElement)
                .Where(t => t.GetProperty("alarmTypes").ValueKind == JsonValueKind.Array)
                .Select(t => t.GetProperty("triggerType").GetInt32())
                .Where(t => t == (int)AlarmPartitionTriggers.Alarm || armTriggers.Contains(t));
            await BridgeFixture.Until(() => AlarmTriggers().Count() >= 2);
            // Every trigger kept must be Alarm. For example, if the kept list were [Alarm,
            // AwayArm], the arm-state trigger would fail the test.
            Assert.All(AlarmTriggers(), t => Assert.Equal((int)AlarmPartitionTriggers.Alarm, t));
        }

        [Fact]
        public async Task ABridgeWhoseLoginIsRefusedAsksAgainUnderItsIdAndLogsInWhenReauthorized()
        {
            var client = _fixture.Bridge.Services.GetRequiredService<WebServerSignalRClient>();
            // A static flag on the hub double. It is cleared again below because the fixture, and
            // this flag, are shared with the other tests.
            AlarmHubDouble.RefuseLogin = true;

            await client.Relogin();

            Assert.False(client.Authorized);
            // Waits until the hub has been asked again under id 1, the id the test then
            // authorizes.
            await BridgeFixture.Until(() => AlarmHubDouble.AskedAgain.Contains(1));
            AlarmHubDouble.RefuseLogin = false;
            // As the web server's Reauthenticate answers it: the same id, a new secret for its key.
            var hub = _fixture.Hub.Services.GetRequiredService<IHubContext<AlarmHubDouble>>();
            // Sends id 1, the web key's public part, and the secret encrypted for the bridge's own
            // public key. The test ends once the client reports authorized again, leaving the
            // bridge usable for the other tests.
            await hub.Clients.All.SendAsync("Authorize", 1, AlarmHubDouble.WebKey.EncodePublicKey(), AlarmHubDouble.WebKey.Encrypt(_fixture.Bridge.Services.GetRequiredService<PKICrypto>().EncodePublicKey(), AlarmHubDouble.Secret));
            await BridgeFixture.Until(() => client.Authorized);
        }

        [Fact]
        public async Task ACodeAndAwayTypedOnTheVirtualKeypadArmThePanelWhoseDisplayReachesTheWebAndTheCodeDisarmsIt()
        {
            var link = _fixture.Bridge.Services.GetRequiredService<IWebToAlarmLink>();
            // Closes zone 1 and disarms first, so this test starts from a disarmed, quiet
            // partition even after the alarm test has run.
            _fixture.Panel.SetZone(1, false);
            await link.DisarmPartitionAsync("100000000001", 1);

            // FromString turns the code into keypad keys; KeyFunc2 after the code is the away key
            // this test expects to arm the partition.
            foreach (var key in "1234".FromString().Append(AlarmKeypad.KeyFunc2))
                await link.KeyPressed("100000000001", 1, key);

            // Checked right after the key presses, without waiting, so the last press is expected
            // to be applied by the time its call returns.
            Assert.Equal(PartitionArmedState.AwayArmed, _fixture.Panel.Partitions[1].Armed);
            await BridgeFixture.Until(() => BridgeFixture.Received("UpdateKeypadText").Contains("Armed Away"));
            // Entering the code alone while armed disarms the partition.
            foreach (var key in "1234".FromString())
                await link.KeyPressed("100000000001", 1, key);
            Assert.Equal(PartitionArmedState.Disarmed, _fixture.Panel.Partitions[1].Armed);
        }

        [Fact]
        public async Task AnAccessCodeProgrammedOnTheVirtualKeypadReachesTheWebWhenProgrammingEnds()
        {
            var link = _fixture.Bridge.Services.GetRequiredService<IWebToAlarmLink>();
            int before = AlarmHubDouble.Received.Count;

            // * 5 and the master code, code 02, its value 5678, then # to end programming.
            foreach (var key in new[] { AlarmKeypad.KeyStar, AlarmKeypad.Key5 }.Concat("1234025678".FromString()).Append(AlarmKeypad.KeyPound))
                await link.KeyPressed("100000000001", 1, key);

            // Waits for a panel sync naming the programmed code, User 02, among the calls made
            // after this test began.
            await BridgeFixture.Until(() => AlarmHubDouble.Received.Skip(before).Any(e => e.Method == "SyncPanel" && e.Json.Contains("User 02")));
            // Checked without polling: the access-code event is expected to be recorded before the
            // sync the test waited for.
            Assert.Contains(AlarmHubDouble.Received.Skip(before), e => e.Method == "ProcessEvent" && e.Json.Contains("ACCESSCODE"));
        }

        [Fact]
        public async Task ANewMasterCodeFromTheWebIsWrittenToThePanelsCodeThatHeldTheOldOne()
        {
            var link = _fixture.Bridge.Services.GetRequiredService<IWebToAlarmLink>();

            await link.UpdateMasterCode("100000000001", "4321");

            // Codes[1] is the simulator's slot that held the old master code.
            Assert.Equal("4321", _fixture.Panel.Codes[1].Value);
            // Restores 1234 because the other tests send or type that code on the same shared
            // panel.
            await link.UpdateMasterCode("100000000001", "1234");
            Assert.Equal("1234", _fixture.Panel.Codes[1].Value);
        }

        [Fact]
        public async Task ArmWithACodeThePanelDoesNotKnowIsRefused()
        {
            var link = _fixture.Bridge.Services.GetRequiredService<IWebToAlarmLink>();


            // ThrowsAsync matches the exact type Exception, not a subclass, and returns it so its
            // message can be checked.
            var refused = await Assert.ThrowsAsync<Exception>(() => link.ArmPartitionAsync("100000000002", 1, AlarmArmState.Away));

            Assert.Contains("InvalidUserCredentials", refused.Message);
            // The refused command must leave the panel's partition unchanged.
            Assert.Equal(PartitionArmedState.Disarmed, _fixture.PanelWithOtherCode.Partitions[1].Armed);
        }
    }
}
