/*
 * Holds the administrator, requirement and partition ids of one row.
 */
namespace ProtectorNet.Database.SQL;

public class AlertAcknowledger
{
    public int AdministratorId { get; set; }
    public int RequirementId { get; set; }
    public int PartitionId { get; set; }
}
