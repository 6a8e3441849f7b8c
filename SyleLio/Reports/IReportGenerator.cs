/*
 * Declares the single contract through which callers request every report, for any building object
 * or activity it covers, plus the scheduled-email hooks. Most report families come in four forms
 * that take the same arguments: a typed response object, CSV as bytes, HTML as a string, and PDF
 * as bytes. The caller supplies the database context, the admin session and a request object on
 * every call, so the generator holds no context of its own between calls. Filters such as
 * partition ids, selected item ids, notification types and sort order travel as separate arguments
 * beside the request rather than inside it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;

namespace ProtectorNet.Reports;

/// <summary>
/// Implementations must supply every member below. Default parameter values written here are the
/// ones a caller gets when calling through this interface type, whatever defaults an implementing
/// class declares.
/// </summary>
public interface IReportGenerator
{
    /// <summary>
    /// Takes one stored email schedule and reports success as a bool. What counts as failure is
    /// decided by the implementation, so callers should check the result rather than assume
    /// delivery.
    /// </summary>
    public Task<bool> EmailHelper(ReportEmailSetting settings);
    /// <summary>
    /// Works on the same ReportEmailSetting type as EmailHelper, so a scheduler can pass one
    /// setting object to both calls. The bool result is the only outcome signal the contract gives.
    /// </summary>
    public Task<bool> SetNextTimeForEmail(ReportEmailSetting settings);

    #region NotificationReport
    /// <summary>
    /// The typed form returns a generic ReportResponse of NotificationHistory rows. The CSV, HTML
    /// and PDF forms below take exactly the same arguments, so one set of filters can produce any
    /// output format.
    /// </summary>
    public Task<ReportResponse<NotificationHistory>> NotificationReport(NotificationReportBase request, IAdminSession session, MainDatabaseContext db,
        int[] partitionIds, List<string> notificationTypes, List<OrderBy> orderBy, bool includeDeleted);
    public Task<byte[]> NotificationReportCSV(NotificationReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<string> notificationTypes, List<OrderBy> orderBy, bool includeDeleted);
    public Task<string> NotificationReportHTML(NotificationReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<string> notificationTypes, List<OrderBy> orderBy, bool includeDeleted);
    public Task<byte[]> NotificationReportPDF(NotificationReportBase request, IAdminSession session, MainDatabaseContext db,
        int[] partitionIds, List<string> notificationTypes, List<OrderBy> orderBy, bool includeDeleted);
    #endregion

    #region AdministrativeReport
    /// <summary>
    /// This family puts the database context first and takes partition ids as a List of int rather
    /// than an int array. It also filters by administrators, by users and by a free-text filter
    /// string, and it has its own response type.
    /// </summary>
    public Task<AdministrativeReportResponse> AdministrativeReport(MainDatabaseContext db, AdministrativeReportBase request, IAdminSession session, List<int> selectedAdministrators,
        List<int> selectedUsers, List<int> partitionIds, string filter, List<OrderBy> orderBy);
    public Task<byte[]> AdministrativeReportCSV(MainDatabaseContext db, AdministrativeReportBase request, IAdminSession session, List<int> selectedAdministrators,
        List<int> selectedUsers, List<int> partitionIds, string filter, List<OrderBy> orderBy);
    public Task<string> AdministrativeReportHTML(MainDatabaseContext db, AdministrativeReportBase request, IAdminSession session, List<int> selectedAdministrators,
        List<int> selectedUsers, List<int> partitionIds, string filter, List<OrderBy> orderBy);
    public Task<byte[]> AdministrativeReportPDF(MainDatabaseContext db, AdministrativeReportBase request, IAdminSession session, List<int> selectedAdministrators,
        List<int> selectedUsers, List<int> partitionIds, string filter, List<OrderBy> orderBy);
    #endregion

    #region ActionPlanActivity
    /// <summary>
    /// notificationTypes defaults to null and includeDeleted to false here, so a call that leaves
    /// both out uses those values in all four forms.
    /// </summary>
    public Task<DoorActivityReportResponse> ActionPlanActivity(ActionPlanActivityReportBase request, IAdminSession session, MainDatabaseContext db, List<int> selectedActionPlans,
        int[] partitionIds, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false);
    public Task<byte[]> ActionPlanActivityCSV(ActionPlanActivityReportBase request, IAdminSession session, MainDatabaseContext db, List<int> selectedActionPlans,
        int[] partitionIds, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false);
    public Task<string> ActionPlanActivityHTML(ActionPlanActivityReportBase request, IAdminSession session, MainDatabaseContext db, List<int> selectedActionPlans,
        int[] partitionIds, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false);
    public Task<byte[]> ActionPlanActivityPDF(ActionPlanActivityReportBase request, IAdminSession session, MainDatabaseContext db, List<int> selectedActionPlans,
        int[] partitionIds, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false);
    #endregion

    #region OutputActivity
    /// <summary>
    /// Here partition ids come before the selected outputs, the reverse of ActionPlanActivity,
    /// which puts selected action plans first. Positional calls must follow each family's own
    /// order.
    /// </summary>
    public Task<OutputActivityReportResponse> OutputActivity(OutputActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<int> selectedOutputs, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false);
    public Task<byte[]> OutputActivityCSV(OutputActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<int> selectedOutputs, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false);
    public Task<string> OutputActivityHTML(OutputActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<int> selectedOutputs, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false);
    public Task<byte[]> OutputActivityPDF(OutputActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<int> selectedOutputs, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false);
    #endregion

    #region InputActivity
    /// <summary>
    /// Same argument shape as OutputActivity, with selected inputs in place of selected outputs and
    /// its own response type.
    /// </summary>
    public Task<InputActivityReportResponse> InputActivity(InputActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<int> selectedInputs, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false);
    public Task<byte[]> InputActivityCSV(InputActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<int> selectedInputs, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false);
    public Task<string> InputActivityHTML(InputActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<int> selectedInputs, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false);
    public Task<byte[]> InputActivityPDF(InputActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<int> selectedInputs, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false);
    #endregion

    #region FloorActivity
    /// <summary>
    /// Same argument shape as InputActivity, with selected floors and a FloorActivityReportResponse
    /// result.
    /// </summary>
    public Task<FloorActivityReportResponse> FloorActivity(FloorActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<int> selectedFloors, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false);
    public Task<byte[]> FloorActivityCSV(FloorActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<int> selectedFloors, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false);
    public Task<string> FloorActivityHTML(FloorActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<int> selectedFloors, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false);
    public Task<byte[]> FloorActivityPDF(FloorActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<int> selectedFloors, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false);
    #endregion

    #region ElevatorActivity
    /// <summary>
    /// The partition argument is named partitions rather than partitionIds, which matters to
    /// callers using named arguments. Elevator ids take the place of floor ids.
    /// </summary>
    public Task<FloorActivityReportResponse> ElevatorActivity(ElevatorActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitions,
        List<int> selectedElevators, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false);
    public Task<byte[]> ElevatorActivityCSV(ElevatorActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitions,
        List<int> selectedElevators, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false);
    public Task<string> ElevatorActivityHTML(ElevatorActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitions,
        List<int> selectedElevators, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false);
    public Task<byte[]> ElevatorActivityPDF(ElevatorActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitions,
        List<int> selectedElevators, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false);
    #endregion

    #region DoorActivity
    /// <summary>
    /// Unlike the activity families above, notificationTypes has no default in any of the four door
    /// forms, so every call must pass it, even if only null. Only includeDeleted stays optional.
    /// </summary>
    public Task<DoorActivityReportResponse> DoorActivity(DoorActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitions,
        List<int> selectedDoors, List<OrderBy> orderBy, List<string> notificationTypes, bool includeDeleted = false);
    public Task<byte[]> DoorActivityCSV(DoorActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitions,
        List<int> selectedDoors, List<OrderBy> orderBy, List<string> notificationTypes, bool includeDeleted = false);
    public Task<string> DoorActivityHTML(DoorActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitions,
        List<int> selectedDoors, List<OrderBy> orderBy, List<string> notificationTypes, bool includeDeleted = false);
    public Task<byte[]> DoorActivityPDF(DoorActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitions,
        List<int> selectedDoors, List<OrderBy> orderBy, List<string> notificationTypes, bool includeDeleted = false);
    #endregion

    #region UserActivity
    /// <summary>
    /// Like DoorActivity, this requires notificationTypes explicitly. The selected ids are user
    /// ids, and the partition argument is named partitionIds.
    /// </summary>
    public Task<UserActivityReportResponse> UserActivity(UserActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<int> selectedUsers, List<OrderBy> orderBy, List<string> notificationTypes, bool includeDeleted = false);
    public Task<byte[]> UserActivityCSV(UserActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<int> selectedUsers, List<OrderBy> orderBy, List<string> notificationTypes, bool includeDeleted = false);
    public Task<string> UserActivityHTML(UserActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<int> selectedUsers, List<OrderBy> orderBy, List<string> notificationTypes, bool includeDeleted = false);
    public Task<byte[]> UserActivityPDF(UserActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<int> selectedUsers, List<OrderBy> orderBy, List<string> notificationTypes, bool includeDeleted = false);
    #endregion

    #region RENBELIXAlarmActivity
    /// <summary>
    /// Takes both partitions and selectedAlarmPartitions, two separate id sets. notificationTypes
    /// must be passed, and includeDeleted defaults to false.
    /// </summary>
    public Task<RENBELIXAlarmActivityReportResponse> RENBELIXAlarmActivity(RENBELIXAlarmActivityReportBase request, IAdminSession session, MainDatabaseContext db,
        int[] partitions, List<int> selectedAlarmPartitions, List<OrderBy> orderBy, List<string> notificationTypes, bool includeDeleted = false);
    public Task<byte[]> RENBELIXAlarmActivityCSV(RENBELIXAlarmActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitions,
        List<int> selectedAlarmPartitions, List<OrderBy> orderBy, List<string> notificationTypes, bool includeDeleted = false);
    public Task<string> RENBELIXAlarmActivityHTML(RENBELIXAlarmActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitions,
        List<int> selectedAlarmPartitions, List<OrderBy> orderBy, List<string> notificationTypes, bool includeDeleted = false);
    public Task<byte[]> RENBELIXAlarmActivityPDF(RENBELIXAlarmActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitions,
        List<int> selectedAlarmPartitions, List<OrderBy> orderBy, List<string> notificationTypes, bool includeDeleted = false);
    #endregion

    #region CameraActivity
    /// <summary>
    /// The request is a plain DateRangeReport rather than a family-specific base type. None of the
    /// parameters have defaults. Besides the usual filters, each of the four forms requires a
    /// motion region string, a list of labels and a float label confidence, and the typed form
    /// returns AccessHistory rows.
    /// </summary>
    public Task<ReportResponse<AccessHistory>> CameraActivity(DateRangeReport request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<int> selectedCameras, List<OrderBy> orderBy, List<string> notificationTypes, bool includeDeleted,
        string motionRegion, List<string> labels, float labelConfidence);
    public Task<byte[]> CameraActivityCSV(DateRangeReport request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<int> selectedCameras, List<OrderBy> orderBy, List<string> notificationTypes, bool includeDeleted,
        string motionRegion, List<string> labels, float labelConfidence);
    public Task<string> CameraActivityHTML(DateRangeReport request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<int> selectedCameras, List<OrderBy> orderBy, List<string> notificationTypes, bool includeDeleted,
        string motionRegion, List<string> labels, float labelConfidence);
    public Task<byte[]> CameraActivityPDF(DateRangeReport request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
        List<int> selectedCameras, List<OrderBy> orderBy, List<string> notificationTypes, bool includeDeleted,
        string motionRegion, List<string> labels, float labelConfidence);
    #endregion

    #region Muster
    /// <summary>
    /// Muster takes the context first and the session last. Its only filter is a list of area ids,
    /// with no partition, sort or deleted-record arguments.
    /// </summary>
    public Task<MusterReportDetailedResponse> Muster(MainDatabaseContext db, MusterReportBase request, List<int> areaIds, IAdminSession session);
    public Task<byte[]> MusterCSV(MainDatabaseContext db, MusterReportBase request, List<int> areaIds, IAdminSession session);
    public Task<string> MusterHTML(MainDatabaseContext db, MusterReportBase request, List<int> areaIds, IAdminSession session);
    public Task<byte[]> MusterPDF(MainDatabaseContext db, MusterReportBase request, List<int> areaIds, IAdminSession session);
    #endregion

    #region AlertHistoryReport

    /// <summary>
    /// The alert history region declares only the CSV, HTML and PDF forms. Each takes just the
    /// request, session, context and partition ids, with no sort or type filters.
    /// </summary>
    public Task<byte[]> AlertHistoryCSV(AlertHistoryReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds);
    public Task<string> AlertHistoryHTML(AlertHistoryReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds);
    public Task<byte[]> AlertHistoryPDF(AlertHistoryReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds);
    #endregion

    #region HealthHistoryReport
    /// <summary>
    /// Health history takes no partition argument; it is narrowed by a list of type strings and
    /// sorted by orderBy. Its typed form returns HealthHistory rows.
    /// </summary>
    public Task<ReportResponse<HealthHistory>> HealthHistory(HealthHistoryReportBase request, IAdminSession session, MainDatabaseContext db,
        List<string> types, List<OrderBy> orderBy);

    public Task<byte[]> HealthHistoryCSV(HealthHistoryReportBase request, IAdminSession session, MainDatabaseContext db,
        List<string> types, List<OrderBy> orderBy);

    public Task<string> HealthHistoryHTML(HealthHistoryReportBase request, IAdminSession session, MainDatabaseContext db,
        List<string> types, List<OrderBy> orderBy);

    public Task<byte[]> HealthHistoryPDF(HealthHistoryReportBase request, IAdminSession session, MainDatabaseContext db,
        List<string> types, List<OrderBy> orderBy);
    #endregion

    #region UserTimeTrackingReport
    /// <summary>
    /// Time tracking pairs reader id lists: inReaderIds and outReaderIds name the readers whose
    /// events count as entering and leaving. Only CSV and HTML forms are declared, and the argument
    /// order starts with context, then session, then request.
    /// </summary>
    public Task<byte[]> UserTimeTrackingCSV(MainDatabaseContext db, IAdminSession session, UserTimeTrackingReportBase request,
        List<int> inReaderIds, List<int> outReaderIds);

    public Task<string> UserTimeTrackingHTML(MainDatabaseContext db, IAdminSession session, UserTimeTrackingReportBase request,
        List<int> inReaderIds, List<int> outReaderIds);
    #endregion
}
