/*
 * A progress message of a bulk permission call, sent by the hub: whether the item succeeded, its kind,
 * its place in the batch and the batch's offset, the total, the item itself and a ready text.
 */
using ProtectorNet.Kaba.DTO.Permissions;

namespace ProtectorNet.Kaba.DTO.Events;

public class KabaUpdateEvent
{
    public bool IsSuccess { get; set; }
    public KabaMessageType MessageType { get; set; }
    public int Offset { get; set; }
    public int ItemNumber { get; set; }
    public int TotalItems { get; set; }
    public KabaBulkCredentialItem Item { get; set; }
    public string DefaultMessage { get; set; }
}
