/*
 * Carries a saved report's schedule settings: its name, type, attachment format, length, send
 * frequency and time zone, the last and next send times, a disable flag and optional timer state.
 */
using ProtectorNet.CommonActors;
using System;

namespace ProtectorNet.Reports
{
    public class GetReportSettingsDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public ReportAttachementType AttachementType { get; set; }
        public ReportType Type { get; set; }
        public ReportLength ReportLength { get; set; }
        public DateTime? LastEmailSent { get; set; }
        public DateTime? NextDate { get; set; }
        public ReportEmailFrequency Frequency { get; set; }
        public bool Disable { get; set; }
        public string Timezone { get; set; }
        public bool? TimerActivated { get; set; }
        public double? TimerMs { get; set; }
    }
}
