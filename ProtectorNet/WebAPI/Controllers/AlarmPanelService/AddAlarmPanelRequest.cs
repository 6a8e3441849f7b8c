/*
 * Common fields for adding an alarm panel: display name, panel type and owning site id; the
 * RENBELIX request adds credentials on top.
 */
using ProtectorNet.Alarm.Abstract.Enums;

namespace ProtectorNet.WebAPI.Controllers.AlarmPanelService;

public class AddAlarmPanelRequest
{
    public string Name { get; set; }
    public AlarmPanelType Type { get; set; }
    public int SiteId { get; set; }
}
