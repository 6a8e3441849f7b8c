/*
 * Maps an EntraIDCloud value to that cloud's sign-in authority host and Microsoft Graph addresses.
 * For is the only way to create an instance, and both Graph strings come from a single host name.
 */
using System;
using Azure.Identity;
using ProtectorNet.Db.EntraID;

namespace ProtectorNet.EntraID;

public sealed class EntraCloudEndpoints
{
    private EntraCloudEndpoints(Uri authorityHost, string graphHost)
    {
        AuthorityHost = authorityHost;
        GraphBaseUrl = $"https://{graphHost}/v1.0";
        GraphScope = $"https://{graphHost}/.default";
    }

    public Uri        AuthorityHost { get; }
    public string     GraphBaseUrl  { get; }
    public string     GraphScope    { get; }

    /// <summary>
    /// USGovernmentDoD uses the same authority host as USGovernment, and only its Graph host differs. An
    /// unlisted enum value throws ArgumentOutOfRangeException.
    /// </summary>
    public static EntraCloudEndpoints For(EntraIDCloud cloud) => cloud switch
    {
        EntraIDCloud.Public          => new(AzureAuthorityHosts.AzurePublicCloud,  "graph.microsoft.com"),
        EntraIDCloud.USGovernment    => new(AzureAuthorityHosts.AzureGovernment,   "graph.microsoft.us"),
        EntraIDCloud.USGovernmentDoD => new(AzureAuthorityHosts.AzureGovernment,   "dod-graph.microsoft.us"),
        _ => throw new ArgumentOutOfRangeException(nameof(cloud), cloud, null)
    };

    /// <summary>
    /// The cloud's addresses, with the authority host and the Graph host of the settings in their place where set.
    /// </summary>
    public static EntraCloudEndpoints For(EntraIDCloud cloud, EntraIDOptions options)
    {
        var endpoints = For(cloud);
        if (string.IsNullOrEmpty(options?.OverrideAuthorityHost) && string.IsNullOrEmpty(options?.OverrideGraphHost))
            return endpoints;
        return new(string.IsNullOrEmpty(options.OverrideAuthorityHost) ? endpoints.AuthorityHost : new Uri(options.OverrideAuthorityHost),
            string.IsNullOrEmpty(options.OverrideGraphHost) ? new Uri(endpoints.GraphBaseUrl).Authority : options.OverrideGraphHost);
    }
}
