/*
 * Holds the body for a lock settings update, serialized with System.Text.Json under the fixed
 * camelCase names in the attributes, so renaming a property does not change the wire format.
 */
using System.Text.Json.Serialization;

namespace ProtectorNet.Lockset.Abstract.Models;

public sealed class UpdateLockSettingsRequest
{
    /// <summary>
    /// CommandID defaults to 20 and is sent with every request unless a caller overwrites it.
    /// </summary>
    [JsonPropertyName("commandID")] public int CommandID { get; set; } = 20;
    [JsonPropertyName("doorName")] public string DoorName { get; set; }
    [JsonPropertyName("functionType")] public int FunctionType { get; set; }
    [JsonPropertyName("unlockTime")] public int UnlockTime { get; set; }
    [JsonPropertyName("tamperCount")] public int TamperCount { get; set; }
    [JsonPropertyName("shuntTimer")] public int ShuntTimer { get; set; }
    [JsonPropertyName("manualPassageDuration")] public int ManualPassageDuration { get; set; }
    [JsonPropertyName("doorHeldOpenTime")] public int DoorHeldOpenTime { get; set; }
}
