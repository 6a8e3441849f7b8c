/*
 * The kind of progress message the hub sends during a lockset update.
 */
namespace ProtectorNet.Kaba.DTO.Events;

public enum KabaMessageType
{
    UpdateAssignment,
    DeleteAssignment
}
