using ProtectorNet.Health.Abstract;

namespace ProtectorNet.Reports
{
    /// <summary>
    /// Base definition of health history report
    /// </summary>
    public class HealthHistoryReportBase : DateRangeReport
    {
        /// <summary>
        /// Server Status
        /// </summary>
        public HealthStatus? Status { get; set; }
    }

    /// <summary>
    /// Health history report all possible formats
    /// </summary>
    public class HealthHistoryReport : HealthHistoryReportBase
    {
    }

    /// <summary>
    /// Health history report in csv format
    /// </summary>
    public class HealthHistoryReportCSV : HealthHistoryReportBase
    {
    }

    /// <summary>
    /// Health history report in html format
    /// </summary>
    public class HealthHistoryReportHTML : HealthHistoryReportBase
    {
    }

    /// <summary>
    /// Health history report in pdf format
    /// </summary>
    public class HealthHistoryReportPDF : HealthHistoryReportBase
    {
    }
}
