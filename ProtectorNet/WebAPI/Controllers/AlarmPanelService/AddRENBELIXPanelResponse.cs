using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebAPI.Controllers.AlarmPanelService;

/// <summary>
/// Echoes the stored RENBELIX fields, including the codes, back to the caller.
/// </summary>
public class AddRENBELIXPanelResponse : GenericAddResponse
{
    public string Name { get; set; }
    public string IntegrationId { get; set; }
    public string IntegrationAccessCode { get; set; }
    public string InstallerCode { get; set; }
    public string MasterCode { get; set; }
}
