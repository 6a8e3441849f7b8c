/*
 * Summarises which optional features a panel has by folding a tamper flag and three nullable alarm
 * or buzzer indexes into one PanelFeatures flag set.
 */
using ProtectorNet.StatusManager.Abstract.Enums;

namespace ProtectorNet.Db
{
    public class PanelFeatureView
    {
        public int Id { get; set; }
        public string? PanelMacAddress { get; set; }
        public bool TamperSensorEnabled { get; set; }
        public int? EmergencyAlarmIndex { get; set; }
        public int? ExternalAlarmIndex { get; set; }
        public int? GlobalBuzzerIndex { get; set; }

        /// <summary>
        /// Computed on each read. An index counts as present whenever it is non-null, so index 0
        /// still sets its flag; for example, tamper on, EmergencyAlarmIndex 0 and the others null
        /// gives TapmerSesnor | EmergencyAlarm.
        /// </summary>
        public PanelFeatures FeatureFlags
        {
            get
            {
                PanelFeatures ret = PanelFeatures.None;
                if (TamperSensorEnabled)
                {
                    ret |= PanelFeatures.TamperSensor;
                }

                if (EmergencyAlarmIndex != null)
                {
                    ret |= PanelFeatures.EmergencyAlarm;
                }

                if (GlobalBuzzerIndex != null)
                {
                    ret |= PanelFeatures.GlobalBuzzer;
                }

                if (ExternalAlarmIndex != null)
                {
                    ret |= PanelFeatures.ExternalAlarm;
                }
                return ret;
            }
        }

    }
}
