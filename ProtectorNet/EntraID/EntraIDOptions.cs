/*
 * The "EntraID" settings: where the sign-in authority and Microsoft Graph are reached. Both are empty by default,
 * and then each cloud's own addresses (EntraCloudEndpoints.For) are used; set, they point every cloud at one
 * other service (a stand-in on this machine: stubs/GraphStandIn).
 */
namespace ProtectorNet.EntraID;

public class EntraIDOptions
{
    public const string Section = "EntraID";

    /// <summary>The authority host that issues the tokens, for example https://127.0.0.1:11034/ (https only).</summary>
    public string OverrideAuthorityHost { get; set; }
    /// <summary>The Graph host (and port) that the requests and the token scope name, for example 127.0.0.1:11034.</summary>
    public string OverrideGraphHost     { get; set; }
}
