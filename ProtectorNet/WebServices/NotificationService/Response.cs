using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.NotificationService;

//     Used to Query the alert recipients.
public class QueryAlertAdmins : GenericPagedRequest<AlertAdmin>
{
    /// <summary>
    /// Optional; null when the caller gives no permission filter.
    /// </summary>
    public string? Permission { get; set; }
}

//     Defines an Administrator that can acknowledge.
public class AlertAdmin
{
    public int Id { get; set; }
    public string? Name { get; set; }
    /// <summary>
    /// Set per administrator, alongside AckSupervisor; the two flags are independent.
    /// </summary>
    public bool AckAlert { get; set; }
    public bool AckSupervisor { get; set; }
}
