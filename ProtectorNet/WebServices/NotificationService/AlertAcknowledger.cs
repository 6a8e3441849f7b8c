/*
 * Holds administrator, requirement and partition identifiers as plain settable integers.
 */
namespace ProtectorNet.WebServices.NotificationService;

public class AlertAcknowledger
{
    public int AdministratorId { get; set; }

    public int RequirementId { get; set; }

    public int PartitionId { get; set; }
}
