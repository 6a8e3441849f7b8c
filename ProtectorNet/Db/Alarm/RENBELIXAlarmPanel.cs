/*
 * Adds three bindable code strings to AlarmPanel; InstallerCode and MasterCode are capped at six
 * characters by MaxLength, while IntegrationAccessCode has no length limit.
 */
using ProtectorNet.Alarm.Abstract.RENBELIXInterfaces;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ProtectorNet.Db.Alarm
{
    public class RENBELIXAlarmPanel : AlarmPanel, IDSCAlarmPanel
    {
        [DataMember]
        [SupportsModelBinding]
        public string IntegrationAccessCode { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [MaxLength(6)]
        public string InstallerCode { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [MaxLength(6)]
        public string MasterCode { get; set; }
    }
}
