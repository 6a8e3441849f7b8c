/*
 * The vendor cloud's wire form (E-Plex REST, JSON): One device of a gateway's mesh, linked to its parent by id and node.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;

public sealed class GatewayTopologyItemDTO
{
    public Guid Id { get; set; }
    public Guid ParentId { get; set; }
    public int DeviceType { get; set; }
    public int Node { get; set; }
    public int ParentNode { get; set; }
    public int SignalStrength { get; set; }
    public string Decibels { get; set; }
}
