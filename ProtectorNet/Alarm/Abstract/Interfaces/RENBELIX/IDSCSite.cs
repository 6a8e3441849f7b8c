/*
 * A RENBELIX site, which holds a single settable integer PartitionId.
 */
namespace ProtectorNet.Alarm.Abstract.Interfaces.RENBELIX;

public interface IDSCSite
{
    public int PartitionId { get; set; }
}
