/*
 * Carries a gateway as reported by the integration partner, with its identity, site, online and
 * connection state, join and programming readiness, time zone and free-form metadata.
 */
using System.Collections.Generic;

namespace ProtectorNet.Lockset.Abstract.Gateways;

public class ExternalGatewayDto
{
    /// <summary>
    /// GatewayExt ID (uniqueidentifier) unique ID provided by the third party Integration partner
    /// </summary>
    public string ExternalKey { get; set; }

    public string SiteId { get; set; }

    /// <summary>
    /// ExternalId and Name default to empty strings, while ExternalKey, SiteId, Metadata and
    /// TimeZoneId stay null until assigned.
    /// </summary>
    public string ExternalId { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public bool IsOnline { get; set; }

    public bool IsConnected { get; set; }
    public bool JoinOn { get; set; }
    public bool ReadyToProgram { get; set; }
    public bool Installed { get; set; }
    public Dictionary<string, object> Metadata { get; set; }
    public string TimeZoneId { get; set; }
}
