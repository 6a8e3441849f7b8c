/*
 * A plain data holder for one alarm panel's name, numeric id, panel type and online flag.
 */
using ProtectorNet.Alarm.Abstract.Enums;

namespace ProtectorNet.WebAPI.Controllers.AlarmServerService
{
    public class AlarmPanelInfo
    {
        public string Name { get; set; }
        public int Id { get; set; }
        public AlarmPanelType Type { get; set; }
        public bool Online { get; set; }
    }
}
