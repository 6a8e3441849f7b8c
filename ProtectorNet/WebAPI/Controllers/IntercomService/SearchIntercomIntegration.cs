/*
 * Declares the request body of /api/IntercomIntegrations/Search: the online recording server that
 * searches, and the address, credentials and integration type of the device it looks for.
 */
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Intercoms.Abstract;

namespace ProtectorNet.WebAPI.Controllers.IntercomService;

public class SearchIntercomIntegration
{
    [Required]
    public int RecordingServerId { get; set; }

    [Required]
    public string Address { get; set; }

    public string? Username { get; set; }

    public string? Password { get; set; }

    [Required]
    public IntercomIntegrationType Type { get; set; }
}
