/*
 * Declares the report service contract. Query builders take the database context, the admin
 * session, and partition or item filters. They return an uncomposed query, an already built list,
 * or a ReportResponse. Renderers then turn the rows into CSV bytes, HTML strings or PDF bytes.
 * Generic renderers take column headers plus one expression per column that maps a row to text.
 * PDF output passes a MigraDoc Document by reference through the header, body and footer steps
 * before GeneratePDFStream turns it into bytes.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using System.Linq;
using ProtectorNet.Database.SQL;
using MigraDoc.DocumentObjectModel;
using System.Collections.Generic;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.Reports
{
    public interface IReportQueries
    {
		/// <summary>
		/// Unlike most builders, this one takes notification types as a required parameter, and
		/// includeDeleted has no default here.
		/// </summary>
		Task<ReportResponse<NotificationHistory>> BuildNotificationQuery(NotificationReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds, List<string> notificationTypes, List<OrderBy> orderBy, bool includeDeleted);
        /// <summary>
        /// The result is still a query, so callers can compose more operators, such as
        /// HandleOrderBy, before it is enumerated.
        /// </summary>
        Task<IQueryable<AdministrativeActivity>> BuildAdminReportQuery(MainDatabaseContext db, AdministrativeReportBase request, IAdminSession session, List<int> selectedAdministrators, List<int> selectedUsers, List<int> partitionIds, string filter, List<OrderBy> orderBy);
        Task<IQueryable<UserListView>> BuildUserListQuery(MainDatabaseContext db, UserListReportBase request, IAdminSession session, List<OrderBy> orderBy);
        Task<IQueryable<UsersView>> BuildUsersQuery(MainDatabaseContext db, UserListReportBase request, IAdminSession session, List<OrderBy> orderBy);
		/// <summary>
		/// Overloads for the two user record shapes produced by BuildUserListQuery and
		/// BuildUsersQuery.
		/// </summary>
		string GetUserListClassification(UserListView record);
		string GetUserListClassification(UsersView record);

		/// <summary>
		/// T appears in no parameter, so it can never be inferred and callers must name it
		/// explicitly; the same holds for every other generic HtmlContent method here.
		/// </summary>
		string GenerateElevatorConfigurationHtmlContent<T>(string reportName, params ElevatorConfigurationEntry[] configItems);
		/// <summary>
		/// Returns a list rather than a query, unlike the list and activity builders.
		/// </summary>
		Task<List<APGDeviceConfigurationItem>> BuildAPGDeviceConfigurationQuery(MainDatabaseContext db, List<int> validPartIds, IAdminSession session);
		string GenerateAPGDeviceConfigurationHtmlContent<T>(string reportName, params APGDeviceConfigurationItem[] configItems);
		/// <summary>
		/// tzType chooses which schedule kind is reported; GetReportName maps the same enum to a
		/// report title.
		/// </summary>
		Task<List<TimeZoneConfigurationItem>> BuildTimeZoneConfigurationQuery(MainDatabaseContext db, TimeZoneType tzType, IAdminSession session, List<int> validPartIds);
		string GenerateTimeZoneConfigurationItemHtmlContent<T>(string reportName, bool byWeek, params TimeZoneConfigurationItem[] configItems);
		string GetReportName(TimeZoneType type);
		/// <summary>
		/// The only builder whose result type is already ordered.
		/// </summary>
		Task<IOrderedQueryable<PanelNetworkConfigurationItem>> BuildPanelNetworkConfigurationQuery(IAdminSession session, MainDatabaseContext db, List<int> validPartIds);
		string GeneratePanelNetworkConfigurationHtmlContent<T>(string reportName, params PanelNetworkConfigurationItem[] configItems);
		/// <summary>
		/// Takes Partition entities rather than ids, as does the input builder below.
		/// </summary>
		Task<IEnumerable<OutputConfigurationEntry>> BuildOutputConfigurationQuery(IAdminSession session, MainDatabaseContext db, IEnumerable<Partition> validPartitions);
		string GenerateOutputConfigurationHtmlContent<T>(string reportName, params OutputConfigurationEntry[] configItems);
		Task<IEnumerable<InputConfigurationEntry>> BuildInputConfigurationQuery(IAdminSession session, MainDatabaseContext db, IEnumerable<Partition> validPartitions);
		string GenerateInputConfigurationHtmlContent<T>(string reportName, params InputConfigurationEntry[] configItems);
		string GenerateDoorConfigurationHtmlContent<T>(string reportName, params DoorConfigurationEntry[] configItems);

		/// <summary>
		/// notificationTypes defaults to null and includeDeleted to false; the door, user and RENBELIX
		/// alarm builders below make notificationTypes required.
		/// </summary>
		Task<ReportResponse<AccessHistory>> BuildActionPlanHistoryQuery(ActionPlanActivityReportBase request, IAdminSession session, MainDatabaseContext db, List<int> selectedActionPlans, int[] partitionIds, List<OrderBy> orderBy, List<string> notificationTypes = default, bool includeDeleted = false);
		Task<ReportResponse<AccessHistory>> BuildOutputHistoryQuery(OutputActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds, List<int> selectedOutputs, List<OrderBy> orderBy, List<string> notificationTypes = default, bool includeDeleted = false);
		Task<ReportResponse<AccessHistory>> BuildInputHistoryQuery(InputActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds, List<int> selectedInputs, List<OrderBy> orderBy, List<string> notificationTypes = default, bool includeDeleted = false);
		Task<ReportResponse<AccessHistory>> BuildFloorActivityQuery(FloorActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds, List<int> selectedFloors, List<OrderBy> orderBy, List<string> notificationTypes = default, bool includeDeleted = false);
		Task<ReportResponse<AccessHistory>> BuildElevatorActivityQuery(ElevatorActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitions, List<int> selectedElevators, List<OrderBy> orderBy, List<string> notificationTypes = default, bool includeDeleted = false);
		Task<ReportResponse<AccessHistory>> BuildDoorActivityQuery(DoorActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitions, List<int> selectedDoors, List<OrderBy> orderBy, List<string> notificationTypes, bool includeDeleted = false);
		Task<ReportResponse<AccessHistory>> BuildUserActivityQuery(UserActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds, List<int> selectedUsers, List<OrderBy> orderBy, List<string> notificationTypes, bool includeDeleted = false);
		Task<ReportResponse<AccessHistory>> BuildRENBELIXAlarmActivityQuery(RENBELIXAlarmActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitions, List<int> selectedAlarmPartitions, List<OrderBy> orderBy, List<string> notificationTypes, bool includeDeleted = false);
		/// <summary>
		/// Takes the general DateRangeReport rather than a camera-specific request type, plus
		/// motion region, label and label confidence filters, all required.
		/// </summary>
		Task<ReportResponse<AccessHistory>> BuildCameraActivityQuery(DateRangeReport request, IAdminSession session,
            MainDatabaseContext db, int[] partitions, List<int> selectedCameras, List<OrderBy> orderBy,
            List<string> notificationTypes, bool includeDeleted,
            string motionRegion, List<string> labels, float labelConfidence);
         /// <summary>
         /// Filters by area ids instead of partitions and takes no ordering list.
         /// </summary>
         Task<ReportResponse<MusterReportEntry>> BuildMusterQuery(MusterReportBase request, IAdminSession session, MainDatabaseContext db, List<int> areaIds);

		/// <summary>
		/// Checks the in and out reader lists, which are the same two lists BuildUserTrackingQuery
		/// takes.
		/// </summary>
		ValidationResult ValidateTimeTrackingReaders(List<int> inReaders, List<int> outReaders);
		Task<IEnumerable<UserTimeTrackingSqlEntry>> BuildUserTrackingQuery(IAdminSession session, MainDatabaseContext db, UserTimeTrackingReportBase request, List<int> inReaderIds, List<int> outReaderIds, List<int> userIds);
		string GenerateUserTimeTrackingHtmlContent(string reportName, params UserTimeTrackingEntry[] configItems);

        Task<ReportResponse<AlertHistory>> BuildAlertHistoryQuery(AlertHistoryReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds);
        /// <summary>
        /// Asynchronous, unlike the non-alert generators; it takes the time zone, the date format
        /// and the 24-hour flag for rendering times.
        /// </summary>
        Task<string> GenerateAlertHistoryHtmlContent<T>(string reportName, TimeZoneInfo tzInfo, string dateFormat, bool militaryTime, params AlertHistory[] configItems);

        Task<ReportResponse<HealthHistory>> BuildHealthHistoryQuery(HealthHistoryReportBase request, IAdminSession session, MainDatabaseContext db, List<HealthIssueType> healthTypes, List<OrderBy> orderBy);
        Task<string> GenerateHealthHistoryHtmlContent<T>(string reportName, TimeZoneInfo tzInfo, string dateFormat, bool militaryTime, params HealthHistory[] issues);

        /// <summary>
        /// startTime and timeZone are optional; the overload below takes its dates from a
        /// DateRangeReport instead.
        /// </summary>
        Task<string> GenerateFileName(string reportName, string extension, string dateFormat, bool militaryTime, DateTime? startTime = null, string timeZone = null);
        Task<string> GenerateFileName(string reportName, string extension, DateRangeReport dateRange, string dateFormat, bool militaryTime);

        /// <summary>
        /// Both date methods return void, so any correction is made on the settings object passed
        /// in.
        /// </summary>
        void CorrectParamaterDates(MusterReportBase reportSettings);
        void CorrectParameterDates(DateRangeReport reportSettings);

        /// <summary>
        /// Returns an IQueryable, so the ordering composes with a builder's query before it runs.
        /// </summary>
        IQueryable<T> HandleOrderBy<T>(IQueryable<T> baseQuery, List<OrderBy> orderBy);

        /// <summary>
        /// rowData is positional, with one expression per entry in columns.
        /// </summary>
        byte[] GenerateCSVContent<T>(IEnumerable<T> query, string[] columns, params System.Linq.Expressions.Expression<Func<T, string>>[] rowData);
        string GenerateHtmlContent<T>(string reportName, DateTime? startDate, DateTime? stopDate, TimeZoneInfo timeZone, IEnumerable<T> query, string[] columns, params System.Linq.Expressions.Expression<Func<T, string>>[] rowData);
        /// <summary>
        /// Its parameters are those of GeneratePDFHeader plus the query and rowData of
        /// GeneratePDFBody, and it returns bytes as GeneratePDFStream does.
        /// </summary>
        byte[] GenerateTable<T>(string reportName, DateTime? startDate, DateTime? stopDate, TimeZoneInfo timeZone, IEnumerable<T> query, string[] columns, params System.Linq.Expressions.Expression<Func<T, string>>[] rowData);
        /// <summary>
        /// The Document is passed by ref, so this step can replace the caller's Document instead of
        /// only changing it.
        /// </summary>
        void GeneratePDFHeader(string reportName, DateTime? startDate, DateTime? stopDate, TimeZoneInfo timeZone, string[] columns, ref Document document);
        void GeneratePDFBody<T>(IEnumerable<T> query, ref Document document, params System.Linq.Expressions.Expression<Func<T, string>>[] rowData);
        void GeneratePDFFooter(ref Document document);
        /// <summary>
        /// Takes the Document by value as the final step after the by-ref header, body and footer
        /// calls.
        /// </summary>
        byte[] GeneratePDFStream(Document document);
    }
}
