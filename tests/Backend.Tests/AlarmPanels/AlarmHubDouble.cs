using System.Collections.Concurrent;
using System.Text.Json;
using ProtectorNet.Security;
using Microsoft.AspNetCore.SignalR;

namespace Backend.Tests.AlarmPanels
{
    /// <summary>
    /// Plays the web server's /rt/alarmHub for the bridge until the web side is joined: accepts a new bridge at
    /// once (Authorize with a secret encrypted for its key), checks its Login (all refused while RefuseLogin is set),
    /// keeps the id of a bridge that asks again after a refused login, answers GetAlarmPanel from Panels and records
    /// every event the bridge sends, acknowledging it, and the keypad's display lines.
    /// </summary>
    public class AlarmHubDouble : Hub
    {
        /// <summary>
        /// Login compares what WebKey decrypts from the bridge's hash against this value.
        /// </summary>
        public const string Secret = "bridge-secret";
        /// <summary>
        /// A single key pair for the whole run; it is static because SignalR builds a new hub
        /// object for each call.
        /// </summary>
        public static readonly PKICrypto WebKey = new();
        /// <summary>
        /// Keyed by integration id; values may be any object and are serialized to JSON only when a
        /// bridge reads them.
        /// </summary>
        public static readonly ConcurrentDictionary<string, object> Panels = new();
        /// <summary>
        /// Kept in arrival order; Json is the serialized message, except for UpdateKeypadText,
        /// where it is the raw text.
        /// </summary>
        public static readonly ConcurrentQueue<(string Method, string Json)> Received = new();
        /// <summary>
        /// Ids of bridges that called NewRENBELIXServer with a nonzero id; these get no Authorize.
        /// </summary>
        public static readonly ConcurrentQueue<int> AskedAgain = new();
        /// <summary>
        /// Volatile so a value set by a test thread is seen by hub calls running on other threads.
        /// </summary>
        public static volatile bool RefuseLogin;

        public async Task<bool> NewRENBELIXServer(int id, string publicKey)
        {
            // A nonzero id is only recorded; id 0 is the one case that gets an answer.
            if (id != 0)
                AskedAgain.Enqueue(id);
            else
                await Clients.Caller.SendAsync("Authorize", 1, WebKey.EncodePublicKey(), WebKey.Encrypt(publicKey, Secret));
            // Both branches report success.
            return true;
        }

        /// <summary>
        /// Evaluated left to right with short-circuiting, so nothing is decrypted while RefuseLogin
        /// is set; id 2 with a correct hash is still refused.
        /// </summary>
        public bool Login(int id, string publicKey, string hash) => !RefuseLogin && id == 1 && WebKey.Decrypt(hash) == Secret;

        /// <summary>
        /// An unknown integration id yields an empty string, not null or an error.
        /// </summary>
        public string GetAlarmPanel(string integrationId) => Panels.TryGetValue(integrationId, out var panel) ? JsonSerializer.Serialize(panel) : "";

        public Task PanelConnected(Guid eventId, Guid tenantId, int alarmPanelId, int partitionId, int customerId, string integrationId) => Record(eventId, nameof(PanelConnected), integrationId);
        public Task PanelDisconnected(Guid eventId, Guid tenantId, int alarmPanelId, int partitionId, int customerId, string integrationId) => Record(eventId, nameof(PanelDisconnected), integrationId);
        public Task UpdatePanelStatus(Guid eventId, Guid tenantId, int alarmPanelId, int partitionId, string integrationId, JsonElement message) => Record(eventId, nameof(UpdatePanelStatus), message);
        /// <summary>
        /// Of all the event methods, only partition status returns a value, true after recording
        /// and acknowledging.
        /// </summary>
        public async Task<bool> UpdatePartitionStatus(Guid eventId, Guid tenantId, int alarmPanelId, int partitionId, string integrationId, JsonElement message) { await Record(eventId, nameof(UpdatePartitionStatus), message); return true; }
        public Task UpdateZoneStatus(Guid eventId, Guid tenantId, int alarmPanelId, int partitionId, string integrationId, JsonElement message) => Record(eventId, nameof(UpdateZoneStatus), message);
        public Task ProcessEvent(Guid eventId, Guid tenantId, int hcPartitionId, int customerId, string integrationId, JsonElement message) => Record(eventId, nameof(ProcessEvent), message);
        public Task TriggerAlarmPanel(Guid eventId, Guid tenantId, int alarmPanelId, string integrationId, JsonElement message) => Record(eventId, nameof(TriggerAlarmPanel), message);
        public Task TriggerAlarmPartition(Guid eventId, Guid tenantId, int alarmPanelId, string integrationId, JsonElement message) => Record(eventId, nameof(TriggerAlarmPartition), message);
        public Task TriggerAlarmZone(Guid eventId, Guid tenantId, int alarmPanelId, string integrationId, JsonElement message) => Record(eventId, nameof(TriggerAlarmZone), message);
        public Task SyncPanel(Guid eventId, string integrationId, JsonElement syncPanel) => Record(eventId, nameof(SyncPanel), syncPanel);
        /// <summary>
        /// Keypad text is queued as it came, with no serialization and no SendAck.
        /// </summary>
        public void UpdateKeypadText(Guid tenantId, int alarmPanelId, string keypadText) => Received.Enqueue((nameof(UpdateKeypadText), keypadText));

        private async Task Record(Guid eventId, string method, object message)
        {
            // Queued before the acknowledgement, so a test that sees SendAck already finds the
            // entry here.
            Received.Enqueue((method, JsonSerializer.Serialize(message)));
            await Clients.Caller.SendAsync("SendAck", eventId);
        }
    }
}
