namespace ProtectorNet.WebAPI.Controllers.AlarmPanelService;

/// <summary>
/// RENBELIX-specific credentials added on top of the common panel fields.
/// </summary>
public class AddRENBELIXAlarmPanelRequest : AddAlarmPanelRequest
{
    public string IntegrationId { get; set; }
    public string IntegrationAccessCode { get; set; }
    public string InstallerCode { get; set; }
    public string MasterCode { get; set; }
}
