/*
 * Describes one mesh device, linked to its parent by Guid and node number, with signal strength
 * and optional decibel text.
 */
using System;

namespace ProtectorNet.Lockset.Abstract.Gateways;

public class GatewayTopologyDto
{
    public Guid ExternalId { get; set; }
    public Guid ParentExternalId { get; set; }

    public int DeviceType { get; set; }
    public int Node { get; set; }
    public int ParentNode { get; set; }

    public int SignalStrength { get; set; }
    public string? Decibels { get; set; }
}
