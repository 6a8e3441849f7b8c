/*
 * Holds one changed property of an audited entity: its name, an optional enum type name, and the
 * old and new values as strings, under short JSON keys.
 */
using Newtonsoft.Json;

namespace ProtectorNet.AdminActivity;

public class AdminActivityChange
{
    #region Published_Access
    [JsonProperty("prop")]
    public string Property { get; set; }
    [JsonProperty("enum")]
    public string EnumType { get; set; }
    [JsonProperty("old")]
    public string OriginalValue { get; set; } = null!;
    [JsonProperty("cur")]
    public string NewValue { get; set; } = null!;
    #endregion
}
