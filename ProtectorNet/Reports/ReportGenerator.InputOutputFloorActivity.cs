/*
 * Turns access-history query results into report output for output, input, floor and elevator
 * activity. Each export method does the same steps. It lets _reportQueries normalize the request
 * dates and resolves the requested time zone. It then forces page 1 with an unlimited page size so
 * the paged history query returns every matching row. Last, it passes those rows, a header array
 * and an index-aligned array of column expressions to the CSV, HTML or PDF builder. The Send*Email
 * methods copy a generic date-range request into the report-specific type, build the chosen
 * attachment, name it and mail it, turning any exception into false.
 */
using System.Linq.Expressions;
using Newtonsoft.Json;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Data;
using ProtectorNet.Data.Helpers;
using ProtectorNet.Db;

namespace ProtectorNet.Reports;

public partial class ReportGenerator : IReportGenerator
{
    /// <summary>
    /// Builds the whole output-activity report as one HTML string. It mutates the caller's request:
    /// dates are corrected and paging is overwritten, so the same request object should not be
    /// reused for a paged view afterwards.
    /// </summary>
    public async Task<string> OutputActivityHTML(OutputActivityReportBase request, IAdminSession session, MainDatabaseContext db,
        int[] partitionIds, List<int> selectedOutputs, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false)
    {
        // Runs before any date is read, because the StartDate.Value and StopDate.Value reads
        // further down throw if either date is still null after this call.
        _reportQueries.CorrectParameterDates(request);
        var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
        // Page 1 with PageSize int.MaxValue makes the paged query put every matching row on a
        // single page, which the export needs instead of one screenful.
        request.CurrentPage = 1;
        request.PageSize = int.MaxValue;
        // The history query applies partition, selected-output, notification-type and deleted-row
        // filters plus ordering, and returns a paged result whose Results feed the table.
        var baseQuery = await _reportQueries.BuildOutputHistoryQuery(request, session, db, partitionIds, selectedOutputs, orderBy, notificationTypes, includeDeleted);

        // The range shown in the header is the stored UTC range converted into the requested zone.
        // SpecifyKind(Utc) keeps the value's Kind consistent with the TimeZoneInfo.Utc source,
        // which ConvertTime checks. For example, with a zone at UTC-5, a stop date of 14:00 UTC
        // prints as 09:00.
        return _reportQueries.GenerateHtmlContent($"{Lang.Reporting.Title_OutputActivity}",
            TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(request.StartDate.Value, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo),
            TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(request.StopDate.Value, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo), tzInfo,
            baseQuery.Results,
            new[]
            {
                Lang.Reporting.Column_Time, Lang.Reporting.Column_Panel, Lang.Reporting.Column_Output,
                Lang.Reporting.Column_Message
            }, 
            new Expression<Func<AccessHistory, string>>[]
            {
                a => Data.Helpers.DateHelpers.ToAdminDateTimeFormat(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo), session),
                a => a.PanelName,
                a => a.OutputName,
                a => a.Message
            });
    }

    /// <summary>
    /// Produces the output-activity PDF as bytes by sending the same rows and columns as the HTML
    /// version to the table builder. Here the range dates are passed to ConvertTime without
    /// SpecifyKind, so their existing Kind is used as is.
    /// </summary>
    public async Task<byte[]> OutputActivityPDF(OutputActivityReportBase request, IAdminSession session, MainDatabaseContext db,
        int[] partitionIds, List<int> selectedOutputs, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false)
    {
        _reportQueries.CorrectParameterDates(request);
        var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
        request.CurrentPage = 1;
        request.PageSize = int.MaxValue;
        var baseQuery = await _reportQueries.BuildOutputHistoryQuery(request, session, db, partitionIds, selectedOutputs, orderBy, notificationTypes, includeDeleted);
        // Headers and expressions are matched by index, so both arrays must keep the same length
        // and order. Each row's Time cell converts UtcTime into the report zone and then formats
        // it with the session's admin date format.
        return _reportQueries.GenerateTable($"{Lang.Reporting.Title_OutputActivity}",
            TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
            TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo), tzInfo,
            baseQuery.Results,
            new[] { Lang.Reporting.Column_Time, Lang.Reporting.Column_Panel, Lang.Reporting.Column_Output, Lang.Reporting.Column_Message },
            new Expression<Func<AccessHistory, string>>[]
            {
                a => Data.Helpers.DateHelpers.ToAdminDateTimeFormat(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo), session),
                a => a.PanelName,
                a => a.OutputName,
                a => a.Message
            });
    }

    /// <summary>
    /// Builds an output-activity report in the chosen format and e-mails it to the session's admin,
    /// with ccAdmins as extra recipients. It returns true once the mail call completes and false
    /// when the copied request is null or any step throws.
    /// </summary>
    public async Task<bool> SendOutputActivityEmail(DateRangeReport request, IAdminSession session, MainDatabaseContext db,
        int[] partitionIds, List<int> selectedOutputs, List<OrderBy> orderBy, string reportName,  List<string> notificationTypes = null, bool includeDeleted = false,  ReportAttachementType attachmentType = ReportAttachementType.Csv, List<string> ccAdmins = null)
    {
        try
        {
            // A JSON serialize/deserialize round trip copies the DateRangeReport into an
            // OutputActivityReportBase by matching property names. Properties that exist only on
            // the target type keep their defaults.
            var reportBase = JsonConvert.DeserializeObject<OutputActivityReportBase>(JsonConvert.SerializeObject(request));
            // Deserializing the JSON text "null" gives null, so a null request ends here without a
            // report.
            if (reportBase == null)  return false;
            // CSV and PDF are matched explicitly, and every other attachment type falls through to
            // HTML.
            if(attachmentType == ReportAttachementType.Csv)
            {
                var csv = await OutputActivityCSV(reportBase, session, db, partitionIds, selectedOutputs, orderBy, notificationTypes, includeDeleted);
                // The file name is built from the original request and the session's date format
                // and 24-hour setting, not from the copied reportBase.
                var fileName = await _reportQueries.GenerateFileName(Lang.Reporting.File_OutputActivity, "csv", request, session.DateFormat, session.MilitaryTime);
                await SendEmailCSV(session.TenantId, session.Email, csv, fileName, reportName, ccAdmins);
            } else if(attachmentType == ReportAttachementType.Pdf)
            {
                var pdf = await OutputActivityPDF(reportBase, session, db, partitionIds, selectedOutputs, orderBy, notificationTypes, includeDeleted);
                var fileName = await _reportQueries.GenerateFileName(Lang.Reporting.File_OutputActivity, "pdf", request, session.DateFormat, session.MilitaryTime);
                await SendEmailPDF(session.TenantId, session.Email, pdf, fileName, reportName, ccAdmins);
            }
            else
            {
                // The HTML string is mailed through SendEmailHtml, while CSV and PDF go out as
                // byte arrays through their own send methods.
                var htmlContent = await OutputActivityHTML(reportBase, session, db, partitionIds, selectedOutputs, orderBy, notificationTypes, includeDeleted);
                var fileName = await _reportQueries.GenerateFileName(Lang.Reporting.File_OutputActivity, "html", request, session.DateFormat, session.MilitaryTime);
                await SendEmailHtml(session.TenantId, session.Email, htmlContent, fileName, reportName, ccAdmins);
            }

            return true;
        }
        catch (Exception ex)
        {
            // Failures from the query, the builders or the mail send end up here. Only the message
            // is written to the console, and the caller just sees false.
            Console.WriteLine(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Returns one page of input activity for on-screen display. Unlike the export methods it keeps
    /// the caller's CurrentPage and PageSize, so the query pages normally.
    /// </summary>
    public async Task<InputActivityReportResponse> InputActivity(InputActivityReportBase request, IAdminSession session,
        MainDatabaseContext db, int[] partitionIds, List<int> selectedInputs, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false)
    {
        _reportQueries.CorrectParameterDates(request);
        var baseQuery = await _reportQueries.BuildInputHistoryQuery(request, session, db, partitionIds, selectedInputs, orderBy, notificationTypes, includeDeleted);
        // CurrentPage and PageSize are echoed from the request, and TotalPages comes from the
        // query result.
        return new InputActivityReportResponse
        {
            TotalPages = baseQuery.TotalPages,
            CurrentPage = request.CurrentPage,
            PageSize = request.PageSize,
            Results = baseQuery.Results
        };
    }

    /// <summary>
    /// Exports every matching input-activity row as CSV bytes. Only the header labels and the
    /// column expressions are passed, with no title or date range.
    /// </summary>
    public async Task<byte[]> InputActivityCSV(InputActivityReportBase request, IAdminSession session, MainDatabaseContext db,
        int[] partitionIds, List<int> selectedInputs, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false)
    {
        _reportQueries.CorrectParameterDates(request);
        var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
        request.CurrentPage = 1;
        request.PageSize = int.MaxValue;
        var baseQuery = await _reportQueries.BuildInputHistoryQuery(request, session, db, partitionIds, selectedInputs, orderBy, notificationTypes, includeDeleted);
        // The four expressions line up with the four headers: converted time, panel, input name
        // and message.
        return _reportQueries.GenerateCSVContent(baseQuery.Results, new[]
        {
            Lang.Reporting.Column_Time, Lang.Reporting.Column_Panel, Lang.Reporting.Column_Input, Lang.Reporting.Column_Message
        }, new Expression<Func<AccessHistory, string>>[]
        {
            a => Data.Helpers.DateHelpers.ToAdminDateTimeFormat(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo), session),
            a => a.PanelName,
            a => a.InputName,
            a => a.Message
        });
    }

    /// <summary>
    /// Builds the input-activity PDF table, titled with the requested range converted from UTC into
    /// the report zone.
    /// </summary>
    public async Task<byte[]> InputActivityPDF(InputActivityReportBase request, IAdminSession session, MainDatabaseContext db,
        int[] partitionIds, List<int> selectedInputs, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false)
    {
        _reportQueries.CorrectParameterDates(request);
        var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
        request.CurrentPage = 1;
        request.PageSize = int.MaxValue;
        var baseQuery = await _reportQueries.BuildInputHistoryQuery(request, session, db, partitionIds, selectedInputs, orderBy, notificationTypes, includeDeleted);
        return _reportQueries.GenerateTable($"{Lang.Reporting.Title_InputActivity}",
            TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
            TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo), tzInfo,
            baseQuery.Results,
            new[] { Lang.Reporting.Column_Time, Lang.Reporting.Column_Panel, Lang.Reporting.Column_Input, Lang.Reporting.Column_Message },
            new Expression<Func<AccessHistory, string>>[]
            {
                a => Data.Helpers.DateHelpers.ToAdminDateTimeFormat(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo), session),
                a => a.PanelName,
                a => a.InputName,
                a => a.Message
            });
    }

    /// <summary>
    /// Builds the input-activity report as an HTML string, using the same rows and columns as the
    /// CSV and PDF versions.
    /// </summary>
    public async Task<string> InputActivityHTML(InputActivityReportBase request, IAdminSession session, MainDatabaseContext db,
        int[] partitionIds, List<int> selectedInputs, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false)
    {
        _reportQueries.CorrectParameterDates(request);
        var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
        request.CurrentPage = 1;
        request.PageSize = int.MaxValue;
        var results = await _reportQueries.BuildInputHistoryQuery(request, session, db, partitionIds, selectedInputs, orderBy, notificationTypes, includeDeleted);
        var htmlContent = _reportQueries.GenerateHtmlContent($"{Lang.Reporting.Title_InputActivity}",
            TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(request.StartDate.Value, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo),
            TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(request.StopDate.Value, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo), tzInfo,
            results.Results,
            new[]
            {
                Lang.Reporting.Column_Time, Lang.Reporting.Column_Panel, Lang.Reporting.Column_Input,
                Lang.Reporting.Column_Message
            }, new Expression<Func<AccessHistory, string>>[]
            {
                a => Data.Helpers.DateHelpers.ToAdminDateTimeFormat(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo), session),
                a => a.PanelName,
                a => a.InputName,
                a => a.Message
            });
        return htmlContent;
    }

    /// <summary>
    /// Input-activity counterpart of SendOutputActivityEmail, with the same format selection, file
    /// naming and failure handling: false on a null copy or on any exception.
    /// </summary>
    public async Task<bool> SendInputActivityEmail(DateRangeReport request, IAdminSession session, MainDatabaseContext db,
        int[] partitionIds, List<int> selectedInputs, List<OrderBy> orderBy, string reportName, List<string> notificationTypes = null, bool includeDeleted = false, ReportAttachementType attachmentType = ReportAttachementType.Csv, List<string> ccAdmins = null)
    {
        try
        {
            // Copies the generic request into InputActivityReportBase through JSON, so only
            // properties with matching names carry over.
            var reportBase = JsonConvert.DeserializeObject<InputActivityReportBase>(JsonConvert.SerializeObject(request));
            if (reportBase == null)  return false;
            if (attachmentType == ReportAttachementType.Csv)
            {
                var csv = await InputActivityCSV(reportBase, session, db, partitionIds, selectedInputs, orderBy, notificationTypes, includeDeleted);
                var fileName = await _reportQueries.GenerateFileName(Lang.Reporting.File_InputActivity, "csv", request, session.DateFormat, session.MilitaryTime);
                await SendEmailCSV(session.TenantId, session.Email, csv, fileName, reportName, ccAdmins);
            } else if (attachmentType == ReportAttachementType.Pdf)
            {
                var pdf = await InputActivityPDF(reportBase, session, db, partitionIds, selectedInputs, orderBy, notificationTypes, includeDeleted);
                var fileName = await _reportQueries.GenerateFileName(Lang.Reporting.File_InputActivity, "pdf", request, session.DateFormat, session.MilitaryTime);
                await SendEmailPDF(session.TenantId, session.Email, pdf, fileName, reportName, ccAdmins);
            }else
            {
                var htmlContent = await InputActivityHTML(reportBase, session, db, partitionIds, selectedInputs, orderBy, notificationTypes, includeDeleted);
                var fileName = await _reportQueries.GenerateFileName(Lang.Reporting.File_InputActivity, "html", request, session.DateFormat, session.MilitaryTime);
                await SendEmailHtml(session.TenantId, session.Email, htmlContent, fileName, reportName, ccAdmins);
            }

            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Returns one page of floor activity for display, with the caller's own paging values.
    /// </summary>
    public async Task<FloorActivityReportResponse> FloorActivity(FloorActivityReportBase request, IAdminSession session, MainDatabaseContext db,
        int[] partitionIds, List<int> selectedFloors, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false)
    {
        _reportQueries.CorrectParameterDates(request);
        var results = await _reportQueries.BuildFloorActivityQuery(request, session, db, partitionIds, selectedFloors, orderBy, notificationTypes, includeDeleted);
        return new FloorActivityReportResponse
        {
            TotalPages = results.TotalPages,
            CurrentPage = request.CurrentPage,
            PageSize = request.PageSize,
            Results = results.Results
        };
    }

    /// <summary>
    /// Exports every matching floor-activity row as CSV, with separate columns for site, elevator,
    /// floor, user and card.
    /// </summary>
    public async Task<byte[]> FloorActivityCSV(FloorActivityReportBase request, IAdminSession session, MainDatabaseContext db,
        int[] partitionIds, List<int> selectedFloors, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false)
    {
        _reportQueries.CorrectParameterDates(request);
        var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
        request.CurrentPage = 1;
        request.PageSize = int.MaxValue;
        var results = await _reportQueries.BuildFloorActivityQuery(request, session, db, partitionIds, selectedFloors, orderBy, notificationTypes, includeDeleted);
        // The card cell joins site code and card number with a dash, for example SiteCode 12 and
        // CardNumber 345 give "12-345". When CardNumber is null the cell is null rather than
        // "12-".
        return _reportQueries.GenerateCSVContent(results.Results, new[]
        {
            Lang.Reporting.Column_Time, Lang.Reporting.Column_Site, Lang.Reporting.Column_Elevator, Lang.Reporting.Column_Floor,
            Lang.Reporting.Column_User, Lang.Reporting.Column_CardNumber, Lang.Reporting.Column_Message
        }, new Expression<Func<AccessHistory, string>>[]
        {
            a => Data.Helpers.DateHelpers.ToAdminDateTimeFormat(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo), session),
            a => a.SiteName, a => a.Elevatorname, a => a.Floorname, a => a.UserName, a => a.CardNumber != null ? $"{a.SiteCode}-{a.CardNumber}" : null, 
            a => a.Message
        });
    }

    /// <summary>
    /// Builds the floor-activity report as HTML, using the same seven columns as the CSV export.
    /// </summary>
    public async Task<string> FloorActivityHTML(FloorActivityReportBase request, IAdminSession session, MainDatabaseContext db,
        int[] partitionIds, List<int> selectedFloors, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false)
    {
        _reportQueries.CorrectParameterDates(request);
        var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
        request.CurrentPage = 1;
        request.PageSize = int.MaxValue;
        var results = await _reportQueries.BuildFloorActivityQuery(request, session, db, partitionIds, selectedFloors, orderBy, notificationTypes, includeDeleted);
        var htmlContent = _reportQueries.GenerateHtmlContent($"{Lang.Reporting.Title_FloorActivity}",
            TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(request.StartDate.Value, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo),
            TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(request.StopDate.Value, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo), tzInfo,
            results.Results,
            new[]
            {
                Lang.Reporting.Column_Time, Lang.Reporting.Column_Site, Lang.Reporting.Column_Elevator, Lang.Reporting.Column_Floor,
                Lang.Reporting.Column_User, Lang.Reporting.Column_CardNumber, Lang.Reporting.Column_Message
            }, new Expression<Func<AccessHistory, string>>[]
            {
                a => Data.Helpers.DateHelpers.ToAdminDateTimeFormat(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo), session),
                    a => a.SiteName, a => a.Elevatorname, a => a.Floorname, a => a.UserName, a => a.CardNumber != null ? $"{a.SiteCode}-{a.CardNumber}" : null, 
                    a => a.Message
            });
        return htmlContent;
    }
    
    /// <summary>
    /// Builds the floor-activity PDF with five columns instead of seven, folding related values
    /// into single cells.
    /// </summary>
    public async Task<byte[]> FloorActivityPDF(FloorActivityReportBase request, IAdminSession session, MainDatabaseContext db,
        int[] partitionIds, List<int> selectedFloors, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false)
    {
        _reportQueries.CorrectParameterDates(request);
        var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
        request.CurrentPage = 1;
        request.PageSize = int.MaxValue;
        var results = await _reportQueries.BuildFloorActivityQuery(request, session, db, partitionIds, selectedFloors, orderBy, notificationTypes, includeDeleted);
        // The Elevator cell holds "Elevatorname::Floorname" and the User cell holds
        // "UserName::card". A null card interpolates as empty text, so a user with no card prints
        // as "Name::".
        var output = _reportQueries.GenerateTable($"{Lang.Reporting.Title_FloorActivity}", 
            TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo), 
            TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo),
            tzInfo,
            results.Results,
            new[] { Lang.Reporting.Column_Time, Lang.Reporting.Column_Site, Lang.Reporting.Column_Elevator, Lang.Reporting.Column_User, Lang.Reporting.Column_Message },
            new Expression<Func<AccessHistory, string>>[]
            {
                a => Data.Helpers.DateHelpers.ToAdminDateTimeFormat(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo), session),
                a => a.SiteName, a => $"{a.Elevatorname}::{a.Floorname}", 
                a => $"{a.UserName}::{(a.CardNumber != null ? $"{a.SiteCode}-{a.CardNumber}" : null)}",
                a => a.Message
            });
        return output;
    }

    /// <summary>
    /// Floor-activity counterpart of the other e-mail methods. It builds the attachment in the
    /// chosen format, mails it, and returns false if anything throws.
    /// </summary>
    public async Task<bool> SendFloorActivityEmail(DateRangeReport request, IAdminSession session, MainDatabaseContext db,
        int[] partitionIds, List<int> selectedFloors, List<OrderBy> orderBy, string reportName, List<string> notificationTypes = null, bool includeDeleted = false, ReportAttachementType attachmentType = ReportAttachementType.Csv, List<string> ccAdmins = null)
    {
        try
        {
            var reportBase = JsonConvert.DeserializeObject<FloorActivityReportBase>(JsonConvert.SerializeObject(request));
            // When the copied request is null, this method returns false without building or
            // sending anything.
            if (reportBase == null) return false;
            if (attachmentType == ReportAttachementType.Csv)
            {
                var csv = await FloorActivityCSV(reportBase, session, db, partitionIds, selectedFloors, orderBy,notificationTypes, includeDeleted);
                var fileName = await _reportQueries.GenerateFileName(Lang.Reporting.File_FloorActivity, "csv", request, session.DateFormat, session.MilitaryTime);
                await SendEmailCSV(session.TenantId, session.Email, csv, fileName, reportName, ccAdmins);
            } else if (attachmentType == ReportAttachementType.Pdf)
            {
                var pdf = await FloorActivityPDF(reportBase, session, db, partitionIds, selectedFloors, orderBy, notificationTypes, includeDeleted);
                var fileName = await _reportQueries.GenerateFileName(Lang.Reporting.File_FloorActivity, "pdf", request, session.DateFormat, session.MilitaryTime);
                await SendEmailPDF(session.TenantId, session.Email, pdf, fileName, reportName, ccAdmins);
            }
            else
            {
                var htmlContent = await FloorActivityHTML(reportBase, session, db, partitionIds, selectedFloors, orderBy, notificationTypes, includeDeleted);
                var fileName = await _reportQueries.GenerateFileName(Lang.Reporting.File_FloorActivity, "html", request, session.DateFormat, session.MilitaryTime);
                await SendEmailHtml(session.TenantId, session.Email, htmlContent, fileName, reportName, ccAdmins);
            }

            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Returns one page of elevator activity, wrapped in the same response type that the floor
    /// report uses.
    /// </summary>
    public async Task<FloorActivityReportResponse> ElevatorActivity(ElevatorActivityReportBase request, IAdminSession session,
        MainDatabaseContext db, int[] partitions, List<int> selectedElevators, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false)
    {
        _reportQueries.CorrectParameterDates(request);
        var resp = await _reportQueries.BuildElevatorActivityQuery(request, session, db, partitions, selectedElevators, orderBy, notificationTypes, includeDeleted);
        // Here CurrentPage and PageSize are taken from the query result instead of the request,
        // unlike the input and floor paging methods.
        return new FloorActivityReportResponse
        {
            TotalPages = resp.TotalPages,
            CurrentPage = resp.CurrentPage,
            PageSize = resp.PageSize,
            Results = resp.Results
        };
    }
}
