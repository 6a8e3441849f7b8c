/*
 * Request holding one required integer priority, with its validation message looked up in the
 * Validation resource type.
 */
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.NotificationService;

public class UpdateNotificationRulePriority
{
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
    public int Priority { get; set; }
}
