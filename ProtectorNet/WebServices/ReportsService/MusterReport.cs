/*
 * Defines the muster report request and a paged response of MusterReportEntry. The base derives
 * from ReportBase rather than DateRangeReport, so it has a required start date but no stop date.
 * Its time zone is required but gets no default value.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Database.SQL;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.ReportsService;

public class MusterReportBase : ReportBase
{
    /// <summary>
    /// Nullable, so the site filter may be omitted.
    /// </summary>
    [DisplayName("Site Id")]
    [Description("Unique site id")]
    public int? SiteId { get; set; }

    [DisplayName("Start Date")]
    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    [Description("Report Start Date")]
    public DateTime? StartDate { get; set; }

    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    [DisplayName("Time Zone")]
    [Description("Timezone of the Start/End Dates")]
    public string TimeZone { get; set; }

    /// <summary>
    /// ReportQueryModelBinder has no case for CustomField or CustomFieldQuery, so neither is filled
    /// from query values.
    /// </summary>
    [DisplayName("Custom Fields")]
    [Description("Filter muster report by custom field")]
    public string CustomField { get; set; }
    public CustomFieldQuery CustomFieldQuery { get; set; }
}

public class MusterReport : MusterReportBase
{
}

public class MusterReportCSV : MusterReportBase
{
}

public class MusterReportHTML : MusterReportBase
{
}

public class MusterReportDetailedResponse : ReportResponse<MusterReportEntry>
{
}
