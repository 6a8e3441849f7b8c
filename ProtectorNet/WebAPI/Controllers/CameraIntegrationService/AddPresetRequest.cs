/*
 * Holds the bound request body, and ASP.NET Core model validation checks the attributes on Name
 * and records any failures in the model state.
 */
using System.ComponentModel.DataAnnotations;
using CommonValidators;
using ProtectorNet.Lang;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService;

public class AddPresetRequest
{
    [Required]
    [StringLength(64, MinimumLength = 2, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
    [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',')]
    public string Name { get; set; }

    /// <summary>
    /// Nullable, so an omitted profile binds as null rather than zero.
    /// </summary>
    public int? ProfileId { get; set; }
}
