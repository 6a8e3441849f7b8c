/*
 * Declares the request body for adding an intercom SIP host, with the validation each field gets
 * during ASP.NET Core model binding.
 */
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;

namespace ProtectorNet.WebAPI.Controllers.IntercomService;

public class AddSIPHostRequest
{
    [Required]
    public string Address { get; set; }

    [Required]
    public string Transport { get; set; }

    [Required]
    [Range(1, 65535)]
    public int Port { get; set; }

    [Required]
    public string Username { get; set; }

    [Required]
    public string Password { get; set; }

    [StringLength(64, ErrorMessageResourceType = typeof(Validation),
        ErrorMessageResourceName = nameof(Validation.AttributeStringLength))]
    [RegularExpression(@"^[A-Za-z0-9+._-]*$", ErrorMessageResourceType = typeof(Validation),
        ErrorMessageResourceName = nameof(Validation.FieldInvalidCharacters))]
    public string CallerId { get; set; }

    [Required]
    public bool Register { get; set; }
}
