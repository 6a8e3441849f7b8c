/*
 * Declares the user activity report requests: a date-range request that can add custom-field
 * columns and filter on one custom field, given both as raw text in CustomField and as a parsed
 * CustomFieldQuery, with empty subclasses for each output format.
 */
using ProtectorNet.Lang;
using System.ComponentModel;
using System.Net.NetworkInformation;

namespace ProtectorNet.Reports
{
    public class UserActivityReportBase: DateRangeReport
    {
        public bool IncludeCustomFields { get; set; }
        [DisplayName("Custom Fields")]
        [Description("Filter muster report by custom field")]
        public string CustomField { get; set; }
        public CustomFieldQuery CustomFieldQuery { get; set; }
    }

    public class UserActivityReport : UserActivityReportBase
    {

    }

    public class UserActivityReportCSV : UserActivityReportBase
    {

    }

    public class UserActivityReportHTML : UserActivityReportBase
    {

    }

    public class UserActivityReportPDF : UserActivityReportBase
    {

    }
}
