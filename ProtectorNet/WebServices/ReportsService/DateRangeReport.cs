/*
 * Abstract base for reports limited to a time window. It adds required start and stop dates and a
 * time zone name to the paging inherited from ReportBase, plus an IncludeMetadata flag. Validation
 * messages for missing fields come from the Validation resource.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.ReportsService;

public abstract class DateRangeReport : ReportBase
{
    public DateRangeReport()
    {
        // Defaults to the host's standard-time name even during daylight time, for example
        // "Eastern Standard Time" on a Windows host set to US Eastern. ReportQueryModelBinder runs
        // this constructor first, so a supplied TimeZone value replaces the default.
        TimeZone = TimeZoneInfo.Local.StandardName;
    }

    /// <summary>
    /// Nullable so an omitted date stays null and fails the Required check instead of defaulting to
    /// DateTime.MinValue.
    /// </summary>
    [DisplayName("Start Date")]
    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    [Description("Report Start Date")]
    public DateTime? StartDate { get; set; }

    [DisplayName("Stop Date")]
    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    [Description("Report End Date")]
    public DateTime? StopDate { get; set; }

    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    [DisplayName("Time Zone")]
    [Description("Timezone of the Start/End Dates")]
    public string TimeZone { get; set; }

    public bool IncludeMetadata { get; set; }
}
