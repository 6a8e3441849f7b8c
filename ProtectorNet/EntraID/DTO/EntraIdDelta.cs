/*
 * One entry of a group's members@delta list from Graph: the member's id, and "@removed" when the
 * member left the group.
 */
using Newtonsoft.Json;

namespace ProtectorNet.EntraID.DTO;

public class EntraIdDelta
{
    [JsonProperty("@odata.type")]
    public string ODataType { get; set; }
    [JsonProperty("id")]
    public string Id { get; set; }
    [JsonProperty("@removed")]
    public object Removed { get; set; }
}
