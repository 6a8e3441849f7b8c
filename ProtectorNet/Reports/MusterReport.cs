/*
 * Defines the muster report request and its detailed response. Unlike the activity reports, the
 * base derives from ReportBase directly and has only a start date, an optional site filter and a
 * time zone. Its TimeZone has no default, so Required fails until a caller sets it. Custom fields
 * can be included, and a custom field filter can be given as the CustomField string or as a
 * CustomFieldQuery. The four format classes add nothing, and the response pages MusterReportEntry
 * rows.
 */
using ProtectorNet.Database.SQL;
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.Reports
{
    /// <summary>
    /// Base definition of muster report
    /// </summary>
    public class MusterReportBase : ReportBase
    {
        /// <summary>
        /// Optional site id to filter report by
        /// </summary>
        [DisplayName("Site Id")]
        [Description("Unique site id")]
        public int? SiteId { get; set; }
        /// <summary>
        /// Start of report
        /// </summary>
        [DisplayName("Start Date")]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Description("Report Start Date")]
        public DateTime? StartDate { get; set; }
        /// <summary>
        /// The time zone of the start and end date.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("Time Zone")]
        [Description("Timezone of the Start/End Dates")]
        public string TimeZone { get; set; }
        /// <summary>
        /// Include custom fields in this report
        /// </summary>
        public bool IncludeCustomFields { get; set; }
        /// <summary>
        /// Custom Field Query
        /// </summary>
        [DisplayName("Custom Fields")]
        [Description("Filter muster report by custom field")]
        public string CustomField { get; set; }

        /// <summary>
        /// Sits beside the CustomField string; nothing in this class derives one from the other, so
        /// code reading the filter must check the member it relies on.
        /// </summary>
        public CustomFieldQuery CustomFieldQuery { get; set; }

        /// <summary>
        /// The areas the report covers, as the generator narrowed them to the session's sites.
        /// </summary>
        public List<int> AreaIds { get; set; }

    }
    /// <summary>
    /// muster report all possible formats
    /// </summary>
    public class MusterReport : MusterReportBase
    {
    }
    /// <summary>
    /// muster report in csv format
    /// </summary>
    public class MusterReportCSV : MusterReportBase
    {
    }
    /// <summary>
    /// muster report in html format
    /// </summary>
    public class MusterReportHTML : MusterReportBase
    {
    }
    /// <summary>
    /// muster report in pdf format
    /// </summary>
    public class MusterReportPDF : MusterReportBase
    {
    }
    /// <summary>
    /// Response for muster report including all detailed information
    /// </summary>
    public class MusterReportDetailedResponse : ReportResponse<MusterReportEntry>
    {
    }
}
