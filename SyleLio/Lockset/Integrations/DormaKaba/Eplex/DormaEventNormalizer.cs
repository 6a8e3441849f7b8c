/*
 * Converts one raw gateway message into zero or one canonical event. Normalize splits the topic
 * into gateway id, lock id and message kind. Ids already set on the raw message win over those
 * from the topic. It picks the event type from the kind before the JSON body is parsed. Each type
 * then fills its own fields from the body, and audit codes are looked up in the static
 * DormaCodeMap. Any exception while reading the body is swallowed. A TransferStatus event is still
 * emitted with whatever fields were set before the failure, and any other type yields no event.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Events;
using System.Text.Json;

namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex
{
    /// <summary>
    /// Normalizes Dorma Eplex "legacy" events (Audit/Status/TransferStatus)
    /// into the platform's canonical taxonomy (door.opened, door.denied,
    /// device.offline, device.online...).
    /// </summary>
    public sealed class DormaEventNormalizer : ILocksetEventNormalizer
    {
        /// <summary>
        /// Scope values passed as Params on the WRONG_TZ denial states: the user form is used by
        /// code 29 and the door form by code 175.
        /// </summary>
        private const string WrongTzScopeUser = "USER_SCHEDULE";
        private const string WrongTzScopeDoor = "DOOR_SCHEDULE";

        /// <summary>
        /// Key this normalizer reports for itself. The events it emits take their key from the raw
        /// message instead.
        /// </summary>
        public IntegrationKey IntegrationKey => IntegrationKey.From("Dorma");

        /// <summary>
        /// Returns an empty collection for a blank payload, a dropped audit code or a connection
        /// body without Online. Otherwise it returns a one-element array.
        /// </summary>
        public IReadOnlyCollection<CanonicalEvent> Normalize(RawIntegrationEvent raw)
        {
            // A missing or blank body yields no event at all, even for Status topics that would
            // otherwise report device.online.
            if (string.IsNullOrWhiteSpace(raw.PayloadJson))
                return Array.Empty<CanonicalEvent>();

            var (topicGateway, topicLock, messageKind)
                = ParseTopic(raw.Topic);

            // Ids on the raw message take precedence, and topic segments only fill the gaps.
            // Example: a raw lock id of null with topic Gateway/G1/Lock/L7/Event/Audit gives L7.
            string? gatewayExt = raw.GatewayExternalId ?? topicGateway;
            string? locksetExt = raw.LocksetExternalId ?? topicLock;

            // The type is fixed here, before the body is read, so a Lock_ID found only in the JSON
            // cannot turn a Status message into DeviceLockset. Without a lock id at this point,
            // Status maps to DeviceConnection.
            var type       = MapKindToType(messageKind, locksetExt);
            var occurredAt = raw.OccurredAt;

            // Defaults.
            var severity    = CanonicalSeverity.Info;
            // These defaults reach the emitted event whenever a branch does not overwrite them,
            // and, for TransferStatus, whenever something inside the try block throws.
            var entityType  = CanonicalEntityType.Gateway;
            string? eventName  = "device.online";
            // Starts as the last topic segment, which is null for a blank topic. The catch block
            // replaces only a null summary.
            string? summary    = messageKind;
            // Zero means no card and is emitted as a null CardId.
            int cardId         = 0;
            var states         = Array.Empty<CanonicalState>();

            try
            {
                // Invalid JSON throws here and lands in the catch, so a TransferStatus event is
                // emitted with all the defaults above and any other type yields no event.
                using var doc = JsonDocument.Parse(raw.PayloadJson);
                var root = doc.RootElement;

                // Some Dorma gateways place Lock_ID inside the JSON body.
                if (locksetExt is null)
                    locksetExt = GetStr(root, "Lock_ID")
                              ?? GetStr(root, "lockId");

                // Prefer the device timestamp if present.
                var tsStr = GetStr(root, "TimeStamp") ?? GetStr(root, "timestamp");
                // DateTime.TryParse uses the current culture. A string carrying an offset or Z is
                // converted to local time, and one without is left Unspecified, which
                // ToUniversalTime at the end treats as this host's local time. An unparseable
                // value keeps raw.OccurredAt.
                if (!string.IsNullOrWhiteSpace(tsStr) &&
                    DateTime.TryParse(tsStr, out var tsLocal))
                    occurredAt = tsLocal;

                // DoorAccess only comes from an Audit kind. Every other outcome of this branch is
                // either a mapped event or a drop.
                if (type == CanonicalEventType.Audit)
                {
                    // Lock reports reading-reader-card: code + credential.
                    var code = GetLong(root, "Event");
                    // GetLong accepts the code as a JSON number or a numeric string. A missing or
                    // non-integer code leaves codeInt null, which drops the message below.
                    int? codeInt = code.HasValue ? (int)code.Value : null;
                    var credId = GetLong(root, "CredentialID");
                    // Only credentials from 1 to int.MaxValue become a card id. Zero, negatives,
                    // larger values or a missing field leave cardId at 0.
                    if (credId.HasValue && credId.Value > 0 && credId.Value <= int.MaxValue)
                        cardId = (int)credId.Value;

                    // There are two drop paths. A code whose entry is null returns an empty
                    // collection, and so does a code absent from the map.
                    if (codeInt.HasValue &&
                        DormaCodeMap.TryGetValue(codeInt.Value, out var mapped))
                    {
                        if (mapped is null)
                            return Array.Empty<CanonicalEvent>(); // informational→drop.

                        (eventName, severity, entityType, states) = mapped.Value;
                        // Severity, entity and states come from the map entry. A missing
                        // credential prints as empty: code 25 without CredentialID gives "code=25
                        // cred=".
                        summary = $"code={codeInt} cred={credId}";
                    }
                    else
                    {
                        // Unknown code → drop instead of creating "unknown.event".
                        return Array.Empty<CanonicalEvent>();
                    }
                }
                else if (type == CanonicalEventType.LocksetTransfer)
                {
                    // PercentDone transfer feedback during firmware updates etc.
                    int pct = root.TryGetProperty("PercentDone", out var p)
                        ? p.GetInt32() : 0;
                    // GetInt32 throws when PercentDone or CommandID is not a whole number that
                    // fits an int. The catch then emits the event with the default name, empty
                    // states and the topic kind as summary, because states is only assigned after
                    // both reads.
                    int commandId = root.TryGetProperty("CommandID", out var c)
                        ? c.GetInt32() : 0;
                    // GetStr gives null for a missing ID or for an object, array or null value.
                    // The fallback keeps the state value a string, possibly empty.
                    string? transferId = GetStr(root, "ID") ?? "";

                    // Event name, severity and entity stay at their defaults (device.online, Info,
                    // Gateway) for transfer progress.
                    summary = $"TransferStatus PercentDone={pct} CommandID={commandId}";
                    states = new[]
                    {
                        new CanonicalState("TransferPercent", pct.ToString()),
                        new CanonicalState("CommandId",       commandId.ToString()),
                        new CanonicalState("ID",              transferId)
                    };
                }
                else if (type == CanonicalEventType.DeviceStatusChanged)
                {
                    // Gateway status: "Online" bool.
                    if (!root.TryGetProperty("Online", out var onlineEl))
                        return Array.Empty<CanonicalEvent>(); // not interesting.

                    // Only a JSON true counts as online. False, a "true" string or a number all
                    // give device.offline, and a body without Online has already returned no
                    // event.
                    eventName = onlineEl.ValueKind == JsonValueKind.True
                        ? "device.online"
                        : "device.offline";
                }
                else if (type == CanonicalEventType.LocksetStatus)
                {
                    // Door lockset status report (periodic). Full snapshot of lock state.
                    eventName = "device.online"; // lock is communicating = online
                    // The snapshot is reported against the gateway entity type, while the lock id
                    // travels in LocksetExternalId.
                    entityType = CanonicalEntityType.Gateway;
                    // Every field is read through GetStr, so numbers keep their raw JSON text and
                    // booleans become "true" or "false". Missing, null, object or array values
                    // become empty strings, so all thirteen states are always present.
                    states = new[]
                    {
                        new CanonicalState("LockFunction",         GetStr(root, "LockFunction") ?? ""),
                        new CanonicalState("IndividualLockdown",   GetStr(root, "IndividualLockdown") ?? ""),
                        new CanonicalState("IndividualPassage",    GetStr(root, "IndividualPassage") ?? ""),
                        new CanonicalState("EmergencyLockdown",    GetStr(root, "EmergencyLockdown") ?? ""),
                        new CanonicalState("EmergencyPassage",     GetStr(root, "EmergencyPassage") ?? ""),
                        new CanonicalState("LockoutState",         GetStr(root, "LockoutState") ?? ""),
                        new CanonicalState("Voltage",              GetStr(root, "Voltage") ?? ""),
                        new CanonicalState("BatteryStatus",        GetStr(root, "BatteryStatus") ?? ""),
                        new CanonicalState("UnlockedManualPassageMode", GetStr(root, "UnlockedManualPassageMode") ?? ""),
                        new CanonicalState("UnlockedPassageModeAccessSchedule", GetStr(root, "UnlockedPassageModeAccessSchedule") ?? ""),
                        new CanonicalState("RemoteUnlockEnabled",  GetStr(root, "RemoteUnlockEnabled") ?? ""),
                        new CanonicalState("CommandID",            GetStr(root, "CommandID") ?? ""),
                        new CanonicalState("CurrentTime",          GetStr(root, "CurrentTime") ?? ""),
                    };
                    // Null values interpolate as empty text. A body holding only Voltage 3.1 gives
                    // "LockFunction= Voltage=3.1 Battery=".
                    summary = $"LockFunction={GetStr(root, "LockFunction")} Voltage={GetStr(root, "Voltage")} Battery={GetStr(root, "BatteryStatus")}";
                }
            }
            catch
            {
                // Swallows every exception from parsing or reading the body. Only TransferStatus
                // is still emitted; assignments made before the throw remain, so it can carry a
                // partly filled result.
                if (type != CanonicalEventType.LocksetTransfer)
                    return Array.Empty<CanonicalEvent>();
                summary ??= "Raw event received";
            }

            // States is copied into a new list for each event, so the arrays built once in
            // DormaCodeMap are not handed out as the event's own collection.
            return new[]
            {
                new CanonicalEvent
                {
                    // IntegrationKey is copied from the raw message, not from this class's
                    // IntegrationKey property.
                    TenantId        = raw.TenantId,
                    IntegrationKey  = raw.IntegrationKey,
                    Type            = type,
                    EventName       = eventName,
                    Severity        = severity,
                    EntityType      = entityType,
                    CardId          = cardId > 0 ? cardId : null,
                    OccurredAt      = occurredAt.ToUniversalTime(),
                    GatewayExternalId = gatewayExt,
                    LocksetExternalId = locksetExt,
                    Summary         = summary,
                    States          = states.ToList(),
                    Raw             = raw
                }
            };
        }

        // ---------------------------------------------------------------
        // Helpers
        // ---------------------------------------------------------------

        private static CanonicalEventType MapKindToType(string kind, string? locksetId = null)
        {
            // Comparisons ignore case. A null kind fails all three checks and falls through to
            // DeviceConnection.
            if (kind?.Equals("Audit", StringComparison.OrdinalIgnoreCase) == true)
                return CanonicalEventType.Audit;
            if (kind?.Equals("TransferStatus", StringComparison.OrdinalIgnoreCase) == true)
                return CanonicalEventType.LocksetTransfer;
            // Status splits on whether a lock id is known at this point. Normalize only passes the
            // id from the raw message or the topic.
            if (kind?.Equals("Status", StringComparison.OrdinalIgnoreCase) == true)
                return string.IsNullOrWhiteSpace(locksetId)
                    ? CanonicalEventType.DeviceStatusChanged          // gateway status
                    : CanonicalEventType.LocksetStatus;             // door lockset status
            // Any other kind, such as Event or a null kind from a blank topic, is treated as a
            // gateway connection message. Such a message only produces an event if its body has an
            // Online property.
            return CanonicalEventType.DeviceStatusChanged;
        }

        /// <summary>
        /// Kind is null for a blank topic or one made only of slashes, and MapKindToType handles
        /// that null.
        /// </summary>
        private static (string? Gateway, string? Lock, string Kind) ParseTopic(string topic)
        {
            if (string.IsNullOrWhiteSpace(topic))
                return (null, null, null!);

            // Topic convention (Eplex-like):
            //   Gateway/{gwId}/Status/              → gateway online/offline
            //   Gateway/{gwId}/Lock/{lockId}/Event/Audit → lock audit event
            //   Gateway/{gwId}/Lock/{lockId}/Event/TransferStatus
            var parts = topic.Split('/', StringSplitOptions.RemoveEmptyEntries);

            string? gw = null;
            string? lk = null;
            // The message kind is always the last non-empty segment. RemoveEmptyEntries makes a
            // trailing slash harmless, so Gateway/G1/Status/ yields Status.
            string messageKind = parts.Length > 0 ? parts[^1] : null;

            // The last segment is never tested as a keyword because no id follows it, which keeps
            // i + 1 in range. A later Gateway or Lock segment overwrites an earlier one. Example:
            // Gateway/G1/Lock/L7/Event/Audit gives (G1, L7, Audit).
            for (int i = 0; i < parts.Length - 1; i++)
            {
                // Keywords match regardless of case, and the id after them keeps its original
                // case.
                if (parts[i].Equals("Gateway", StringComparison.OrdinalIgnoreCase)
                    && i + 1 < parts.Length)
                    gw = parts[i + 1];

                if (parts[i].Equals("Lock", StringComparison.OrdinalIgnoreCase)
                    && i + 1 < parts.Length)
                    lk = parts[i + 1];
            }

            return (gw, lk, messageKind!);
        }

        /// <summary>
        /// Reads a top-level property as text: strings as they are, numbers as their raw JSON text
        /// (3.10 stays 3.10), booleans as lowercase words, and anything else as null.
        /// TryGetProperty throws when the root is not a JSON object, and Normalize's catch absorbs
        /// that.
        /// </summary>
        private static string? GetStr(JsonElement root, string name)
        {
            if (!root.TryGetProperty(name, out var el)) return null;
            return el.ValueKind switch
            {
                JsonValueKind.String  => el.GetString(),
                JsonValueKind.Number  => el.GetRawText(),
                JsonValueKind.True    => "true",
                JsonValueKind.False   => "false",
                _                     => null
            };
        }

        /// <summary>
        /// Accepts an integral JSON number within Int64 range, or a string that long.TryParse can
        /// read with the current culture. Fractions such as 1.5, out-of-range numbers, booleans and
        /// other kinds yield null.
        /// </summary>
        private static long? GetLong(JsonElement root, string name)
        {
            if (!root.TryGetProperty(name, out var el)) return null;
            if (el.ValueKind == JsonValueKind.Number && el.TryGetInt64(out var l)) return l;
            if (el.ValueKind == JsonValueKind.String && long.TryParse(el.GetString(), out var v))
                return v;
            return null;
        }

        /// <summary>Eplex audit codes. Informational codes return null tuples.</summary>
        private static readonly IReadOnlyDictionary<int,
            (string Event, CanonicalSeverity Severity, CanonicalEntityType Entity, CanonicalState[] States)?>
            DormaCodeMap = new Dictionary<int, (string, CanonicalSeverity, CanonicalEntityType, CanonicalState[])?>
            {
                // Keys are the Event codes from audit bodies. A null value drops the message, and
                // codes not listed at all, such as 57 or 85, are dropped the same way. Each
                // non-null entry supplies the event name, severity, entity type and attached
                // states, all built once when the class is initialized.
                [0]  = null, [1]  = ("door.opened", CanonicalSeverity.Warning, CanonicalEntityType.Door, new[] { new CanonicalState("DOOR_LOCK_STATE", "UNLOCKED_BY_KEY") }),
                [2]  = null,
                [3]  = ("door.denied", CanonicalSeverity.Error, CanonicalEntityType.Gateway,
                        new[] { new CanonicalState("READER_STATUS", "TAMPER_TAMPERED") }),
                [4]  = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Door, new[] { new CanonicalState("DOOR_LOCK_STATE", "LOCKED") }),
                [5]  = null,
                [6]  = ("device.low_battery", CanonicalSeverity.Error, CanonicalEntityType.Gateway,
                        new[] { new CanonicalState("SCHLAGE_LOCK_BATTERY_STATUS", "SCHLAGE_LOCK_CRIT_BATTERY") }),
                [7]  = ("device.low_battery", CanonicalSeverity.Warning, CanonicalEntityType.Gateway,
                        new[] { new CanonicalState("SCHLAGE_LOCK_BATTERY_STATUS", "SCHLAGE_LOCK_LOW_BATTERY") }),
                [8]  = null,
                [9]  = null,
                [10] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_TZ_STATE", "SCHEDULE") { Params = new object[] { DoorTimeZoneMode.Unlock, 0 } } }),
                [11] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_TZ_STATE", "SCHEDULE") { Params = new object[] { DoorTimeZoneMode.Card, 0 } } }),
                [12] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_OVERRIDE_STATE", "MANUAL") { Params = new object[] { DoorTimeZoneMode.Unlock } } }),
                [13] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_OVERRIDE_STATE", "RESUMED") }),
                [14] = null,
                [15] = null,
                [16] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_LOCK_STATE", "UNLOCKED") }),
                [17] = null,
                [18] = ("door.denied", CanonicalSeverity.Warning, CanonicalEntityType.Reader, new[] { new CanonicalState("READER_ACCESS_DENIED", "INCORRECT_PIN") }),
                [19] = ("door.denied", CanonicalSeverity.Warning, CanonicalEntityType.Reader, new[] { new CanonicalState("READER_ACCESS_DENIED", "CARD_INVALID") }),
                [20] = null,
                [21] = null,
                [22] = null,
                [23] = null,
                [24] = null,
                [25] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Reader, new[] { new CanonicalState("READER_ACCESS_GRANTED", "ACCESS_GRANTED") }),
                [26] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Reader, new[] { new CanonicalState("READER_ACCESS_GRANTED", "ACCESS_GRANTED") }),
                [27] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Reader, new[] { new CanonicalState("READER_ACCESS_GRANTED", "ACCESS_GRANTED") }),
                [28] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Door, new[] { new CanonicalState("DOOR_LOCK_STATE", "LOCKED") }),
                [29] = ("door.denied", CanonicalSeverity.Warning, CanonicalEntityType.Reader, new CanonicalState[] { new CanonicalState("READER_ACCESS_DENIED", "WRONG_TZ") { Params = new object[] { WrongTzScopeUser } } }),
                [30] = null,
                [31] = null,
                [32] = null,
                [33] = null,
                [34] = null,
                [35] = null,
                [36] = null,
                [37] = null,
                [38] = null,
                [39] = null,
                [40] = null,
                [41] = null,
                [42] = null,
                [43] = null,
                [44] = null,
                [45] = null,
                [46] = null,
                [47] = null,
                [48] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_OVERRIDE_STATE", "MANUAL") { Params = new object[] { DoorTimeZoneMode.Unlock } } }),
                [49] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_OVERRIDE_STATE", "RESUMED") }),
                [50] = ("door.denied", CanonicalSeverity.Error, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_LOCK_STATE", "LOCKED") }),
                [51] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_OVERRIDE_STATE", "RESUMED") }),
                [52] = null,
                [53] = null,
                [54] = null,
                [55] = null,
                [56] = null,
                [58] = null,
                [59] = null,
                [60] = null,
                [61] = null,
                [62] = null,
                [63] = null,
                [64] = null,
                [65] = null,
                [66] = null,
                [67] = null,
                [68] = null,
                [69] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_OVERRIDE_STATE", "MANUAL") { Params = new object[] { DoorTimeZoneMode.Unlock } } }),
                [70] = null,
                [71] = null,
                [72] = null,
                [73] = null,
                [74] = null,
                [75] = null,
                [76] = null,
                [77] = null,
                [78] = null,
                [79] = null,
                [80] = null,
                [81] = null,
                [82] = null,
                [83] = null,
                [84] = null,
                [86] = ("door.denied", CanonicalSeverity.Error, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_OVERRIDE_STATE", "MANUAL") { Params = new object[] { DoorTimeZoneMode.Card } } }),
                [87] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_OVERRIDE_STATE", "MANUAL") { Params = new object[] { DoorTimeZoneMode.Unlock } } }),
                [88] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_OVERRIDE_STATE", "RESUMED") }),
                [89] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_OVERRIDE_STATE", "MANUAL") { Params = new object[] { DoorTimeZoneMode.Unlock } } }),
                [90] = ("door.denied", CanonicalSeverity.Error, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_OVERRIDE_STATE", "MANUAL") { Params = new object[] { DoorTimeZoneMode.Card } } }),
                [91] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_OVERRIDE_STATE", "RESUMED") }),
                [92] = null,
                [93] = null,
                [94] = null,
                [95] = null,
                [96] = null,
                [97] = null,
                [98] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_LOCK_STATE", "UNLOCKED") }),
                [99] = null,
                [100] = null,
                [101] = null,
                [102] = null,
                [103] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_OVERRIDE_STATE", "RESUMED") }),
                [104] = ("door.denied", CanonicalSeverity.Error, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_LOCK_STATE", "LOCKED") }),
                [105] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_OVERRIDE_STATE", "MANUAL") { Params = new object[] { DoorTimeZoneMode.Unlock } } }),
                [106] = null,
                [107] = null,
                [108] = null,
                [109] = null,
                [111] = null,
                [112] = null,
                [113] = null,
                [114] = null,
                [115] = null,
                [116] = null,
                [117] = null,
                [118] = null,
                [120] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_LOCK_STATE", "UNLOCKED_BY_INTERIOR_PUSH_BUTTON") }),
                [121] = null,
                [122] = null,
                [123] = null,
                [124] = null,
                [125] = ("door.opened", CanonicalSeverity.Warning, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_CONTACT_STATE", "HELD_OPEN") }),
                [126] = ("door.opened", CanonicalSeverity.Error, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_CONTACT_STATE", "FORCED_OPEN") }),
                [127] = ("door.opened", CanonicalSeverity.Info, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("DOOR_CONTACT_STATE", "CLOSED") }),
                [171] = null,
                [172] = null,
                [173] = null,
                [175] = ("door.denied", CanonicalSeverity.Warning, CanonicalEntityType.Door, new CanonicalState[] { new CanonicalState("READER_ACCESS_DENIED", "WRONG_TZ") { Params = new object[] { WrongTzScopeDoor } } }),
            };
    }
}
