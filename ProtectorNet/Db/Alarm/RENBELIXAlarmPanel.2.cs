/*
 * Extends the alarm panel with three extra model-bindable string settings for one panel type; the
 * installer and master codes are each capped at six characters.
 */
using ProtectorNet.APIKeyHelpers;
using ProtectorNet.Alarm.Abstract.RENBELIXInterfaces;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using ModelBinderAttribute = ProtectorNet.ModelBinder.SupportsModelBindingAttribute;

namespace ProtectorNet.Db.Alarm
{
    public class RENBELIXAlarmPanel : AlarmPanel, IDSCAlarmPanel
    {
        /// <summary>
        /// Unlike the two codes below, no length limit is set on this value.
        /// </summary>
        [DataMember]
        [ModelBinder]
        public string? IntegrationAccessCode { get; set; }

        [DataMember]
        [ModelBinder]
        [MaxLength(6)]
        public string? InstallerCode { get; set; }

        [DataMember]
        [ModelBinder]
        [MaxLength(6)]
        public string? MasterCode { get; set; }
    }

}
