/*
 * Declares the time-zone schedule report requests: a shared base that adds nothing to paging, and
 * empty subclasses per output format (plain, CSV, HTML, PDF) that differ only by type.
 */
namespace ProtectorNet.Reports
{
    public class TimezoneConfigurationReportBase: ReportBase { }

    public class TimeZoneConfigurationReport : TimezoneConfigurationReportBase
    {

    }

    public class TimeZoneConfigurationReportCSV : TimezoneConfigurationReportBase
    {

    }

    public class TimeZoneConfigurationReportHTML : TimezoneConfigurationReportBase
    {

    }

    public class TimeZoneConfigurationReportPDF : TimezoneConfigurationReportBase
    {

    }
}
