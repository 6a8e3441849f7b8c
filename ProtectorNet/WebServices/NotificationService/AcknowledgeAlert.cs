/*
 * Acknowledgement body whose Message is Required, so data-annotation validation fails when it is
 * null or empty.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.NotificationService;

public class AcknowledgeAlert
{
    [Description("Required acknowledgement message")]
    [Required]
    public string? Message { get; set; }
}
