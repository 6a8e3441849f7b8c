/*
 * Adds two nullable filters, partition and notification types, to a generic paged request whose
 * item type is the alert view.
 */
using System.ComponentModel;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.NotificationService;

public class QueryActiveAlerts : GenericPagedRequest<AlertNotificationView>
{
    [Description("Optional filter by Partition")]
    public int? PartitionId { get; set; }

    [Description("Optional filter by Notification Types")]
    public List<string>? NotificationTypes { get; set; }
}
