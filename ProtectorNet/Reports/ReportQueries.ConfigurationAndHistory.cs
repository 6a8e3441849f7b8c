/*
 * Renders access-control configuration reports as HTML table rows and builds paged,
 * permission-filtered event-history queries for action plans and outputs. The four Generate
 * methods follow one pattern: get the page shell from GetHTMLWrapper, append a header row, then
 * one row per item, and swap the built rows in for the [[[CONTENT]]] marker. A sub-header row is
 * added whenever an item's site name differs from the previous item's, so callers must pass items
 * already ordered by site. The history methods narrow the caller's selection to ids the session
 * may see, then hand paging, dates and the AccessHistory projection to ReportHelpers.BuildQuery.
 */
using ProtectorNet.Db;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.Database.SQL;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.NCE;
using ProtectorNet.Notifications.Abstract;
using System.Text;
using System.Net;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Reports
{
    public partial class ReportQueries : IReportQueries
    {
        /// <summary>
        /// Builds the panel network table; for any panel whose ConnectionMode is not Static, the
        /// four address cells show the localized Auto text instead of the stored values.
        /// </summary>
        public string GeneratePanelNetworkConfigurationHtmlContent<T>(string reportName, params PanelNetworkConfigurationItem[] configItems)
        {
            // The wrapper must contain the [[[CONTENT]]] marker; if it does not, the final Replace
            // returns it unchanged and none of the rows built below appear.
            var htmlWrapper = GetHTMLWrapper(reportName, null, null);

            var sb = new StringBuilder();

            sb.Append("<tr class='header'>");
            sb.Append("<th class='left'>" + Reporting.Column_Panel + "</td>");
            sb.Append("<th class='left'>" + Reporting.Column_PanelModel + "</td>");
            sb.Append("<th class='left'>" + Reporting.Column_ConnectionMode + "</td>");
            sb.Append("<th class='left'>" + Reporting.Column_IPAddress + "</td>");
            sb.Append("<th class='left'>" + Reporting.Column_Subnet + "</td>");
            sb.Append("<th class='left'>" + Reporting.Column_Gateway + "</td>");
            sb.Append("<th class='left'>" + Reporting.Column_DNS + "</td>");
            sb.Append("</tr>");

            // Both start null, so leading items whose SiteName and PartitionName are both null get
            // no sub-header; the first item with either name non-null opens a group.
            string sitename = null;
            string partitionName = null;
            foreach (var item in configItems)
            {
                // Only adjacent items are compared, so unsorted input such as sites A, B, A
                // produces three sub-headers and splits site A into two groups.
                if (item.SiteName != sitename || item.PartitionName != partitionName)
                {
                    sb.Append("<tr class='sub-header'>");
                    sb.Append("<td colspan='7'>");
                    // The label joins site and partition names, and a change of either starts a
                    // new sub-header.
                    sb.Append(EncodeReportCell(item.SiteName + " - " + item.PartitionName));
                    sb.Append("</td>");
                    sb.Append("</tr>");
                    sitename = item.SiteName;
                    partitionName = item.PartitionName;
                }

                sb.Append("<tr>");
                sb.Append("<td>" + EncodeReportCell(item.PanelName) + "</td>");
                sb.Append("<td>" + EncodeReportCell(item.PanelModel) + "</td>");
                // The enum is shown by its member name through ToString, not by a localized label.
                sb.Append("<td>" + EncodeReportCell(item.ConnectionMode.ToString()) + "</td>");
                // Example: a Static panel shows its stored IPAddress here; a panel in any other
                // mode shows Generic.Auto in this and the next three cells, whatever values are
                // stored.
                sb.Append("<td>" + EncodeReportCell(item.ConnectionMode == TCPConnectionMode.Static ? item.IPAddress : ProtectorNet.Lang.Generic.Auto) + "</td>");
                sb.Append("<td>" + EncodeReportCell(item.ConnectionMode == TCPConnectionMode.Static ? item.SubnetMask : ProtectorNet.Lang.Generic.Auto) + "</td>");
                sb.Append("<td>" + EncodeReportCell(item.ConnectionMode == TCPConnectionMode.Static ? item.Gateway : ProtectorNet.Lang.Generic.Auto) + "</td>");
                sb.Append("<td>" + EncodeReportCell(item.ConnectionMode == TCPConnectionMode.Static ? item.DNSServer : ProtectorNet.Lang.Generic.Auto) + "</td>");
                sb.Append("</tr>");
            }

            // The marker is matched ignoring case under the current culture, and every occurrence
            // is replaced with the same rows.
            return htmlWrapper.Replace("[[[CONTENT]]]", sb.ToString(), StringComparison.CurrentCultureIgnoreCase);          

        }

        /// <summary>
        /// Converts any value to text and HTML-encodes it so stored names cannot inject markup;
        /// Convert.ToString turns null into an empty string, and for example "A&amp;B" becomes
        /// "A&amp;amp;B".
        /// </summary>
        private static string EncodeReportCell(object value)
        {
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }

        /// <summary>
        /// Loads raw output rows for the given partitions, fills in each row's usage text, then
        /// keeps only rows whose panel the session may view with output-configuration support.
        /// </summary>
        public async Task<IEnumerable<OutputConfigurationEntry>> BuildOutputConfigurationQuery(IAdminSession session, MainDatabaseContext db, IEnumerable<Partition> validPartitions)
        {
            // Runs on the context's own database connection, passing only the partition ids.
            var results = await _databaseOperations.QueryOutputConfiguration(
                db.Database.GetDbConnection(), 
                validPartitions.Select(a => a.Id).ToArray());

            // Permitted panel ids are materialized in memory so the filter below can run over the
            // already loaded rows.
            var validPanels = await db.Panels.FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Panels, Permissions.Reporting_Configuration).Select(e => e.Id).ToListAsync();

            // Every row is converted, including rows the permission filter later drops; the stored
            // numeric value is cast to IORelayUsage and replaced by that enum's description text.
            foreach(var item in results)
                item.OutputUsage = ((IORelayUsage)item.OutputUsageVal).GetDescriptionForEnum<IORelayUsage>();

            // The Where is deferred, so the filter runs each time the caller enumerates the
            // result; List.Contains makes it a linear scan of validPanels per row.
            return results.Where(e => validPanels.Contains(e.PanelId));
        }

        /// <summary>
        /// Builds the output table; TimeZone and HolidayGroup are shown only for rows whose
        /// PanelType is exactly "IORelayConfiguration".
        /// </summary>
        public string GenerateOutputConfigurationHtmlContent<T>(string reportName, params OutputConfigurationEntry[] configItems)
        {
            var htmlWrapper = GetHTMLWrapper(reportName, null, null);

            var sb = new StringBuilder();

            sb.Append("<tr class='header'>");
            sb.Append("<th class='left'>" + Reporting.Column_Panel + "</th>");
            sb.Append("<th class='left'>" + Reporting.Column_Output + "</th>");
            sb.Append("<th class='left'>" + Reporting.Column_Usage + "</th>");
            sb.Append("<th class='left'>" + Reporting.Column_TimeZone + "</th>");
            sb.Append("<th class='left'>" + Reporting.Column_HolidayGroup + "</th>");
            sb.Append("<th class='left'>" + Reporting.Column_Protected + "</th>");
            sb.Append("</tr>");

            string? sitename = null;
            foreach (var item in configItems)
            {
                if (item.SiteName != sitename)
                {
                    sb.Append("<tr class='sub-header'>");
                    sb.Append("<td colspan='6'>");
                    sb.Append(EncodeReportCell(item.SiteName));
                    sb.Append("</td>");
                    sb.Append("</tr>");
                    sitename = item.SiteName;
                }

                sb.Append("<tr>");
                sb.Append("<td>" + EncodeReportCell(item.PanelName) + "</td>");
                sb.Append("<td>" + EncodeReportCell(item.OutputName) + "</td>");
                sb.Append("<td>" + EncodeReportCell(item.OutputUsage) + "</td>");
                // Any other PanelType value, including null, shows the localized NotApplicable
                // text in this cell and the next one.
                sb.Append("<td>" + EncodeReportCell(item.PanelType != "IORelayConfiguration" ? ProtectorNet.Lang.Generic.NotApplicable : item.TimeZone) + "</td>");
                sb.Append("<td>" + EncodeReportCell(item.PanelType != "IORelayConfiguration" ? ProtectorNet.Lang.Generic.NotApplicable : item.HolidayGroup) + "</td>");
                // Only an explicit true gives Yes; null and false both give No. This cell holds
                // the localized Yes/No text directly, without EncodeReportCell.
                sb.Append("<td>" + (item.Protected.HasValue && item.Protected != false ? Generic.Yes: Generic.No) + "</td>");
                sb.Append("</tr>");
            }
            return htmlWrapper.Replace("[[[CONTENT]]]", sb.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Builds the input table; TimeZone and HolidayGroup are shown only when PanelType is
        /// exactly "IOInputConfiguration", and the last column lists the affected outputs.
        /// </summary>
        public string GenerateInputConfigurationHtmlContent<T>(string reportName, params InputConfigurationEntry[] configItems)
        {
            var htmlWrapper = GetHTMLWrapper(reportName, null, null);

            var sb = new StringBuilder();

            sb.Append("<tr class='header'>");
            sb.Append("<th class='left'>" + Reporting.Column_Panel + "</th>");
            sb.Append("<th class='left'>" + Reporting.Column_Input + "</th>");
            sb.Append("<th class='left'>" + Reporting.Column_Usage + "</th>");
            sb.Append("<th class='left'>" + Reporting.Column_TimeZone + "</th>");
            sb.Append("<th class='left'>" + Reporting.Column_HolidayGroup + "</th>");
            sb.Append("<th class='left'>" + Reporting.Column_Action + "</th>");
            sb.Append("<th class='left'>" + Reporting.Column_AffectedOutputs + "</th>");
            sb.Append("</tr>");

            string? sitename = null;
            foreach (var item in configItems)
            {
                if (item.SiteName != sitename)
                {
                    sb.Append("<tr class='sub-header'>");
                    sb.Append("<td colspan='7'>");
                    sb.Append(EncodeReportCell(item.SiteName));
                    sb.Append("</td>");
                    sb.Append("</tr>");
                    sitename = item.SiteName;
                }

                sb.Append("<tr>");
                sb.Append("<td>" + EncodeReportCell(item.PanelName) + "</td>");
                sb.Append("<td>" + EncodeReportCell(item.InputName) + "</td>");
                sb.Append("<td>" + EncodeReportCell(item.InputUsage) + "</td>");
                // Any other PanelType value shows NotApplicable here and in the HolidayGroup cell.
                sb.Append("<td>" + EncodeReportCell(item.PanelType != "IOInputConfiguration" ? ProtectorNet.Lang.Generic.NotApplicable : item.TimeZone) + "</td>");
                sb.Append("<td>" + EncodeReportCell(item.PanelType != "IOInputConfiguration" ? ProtectorNet.Lang.Generic.NotApplicable : item.HolidayGroup) + "</td>");
                sb.Append("<td>" + EncodeReportCell(item.InputActionCode) + "</td>");
                // Names are joined with a bare comma, for example ["Out1","Out2"] becomes
                // "Out1,Out2"; an empty list gives an empty cell, and a null TargetNames makes
                // string.Join throw.
                sb.Append("<td>" + EncodeReportCell(string.Join(",",item.TargetNames)) + "</td>");                
                sb.Append("</tr>");
            }
            return htmlWrapper.Replace("[[[CONTENT]]]", sb.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Builds the door table; every cell is copied from the entry and encoded, with no
        /// substitution by panel type or connection mode.
        /// </summary>
        public string GenerateDoorConfigurationHtmlContent<T>(string reportName, params DoorConfigurationEntry[] configItems)
        {
            var htmlWrapper = GetHTMLWrapper(reportName, null, null);

            var sb = new StringBuilder();

            sb.Append("<tr class='header'>");
            sb.Append("<th class='left'>" + Reporting.Column_Door + "</th>");
            sb.Append("<th class='left'>" + Reporting.Column_TimeZone + "</th>");
            sb.Append("<th class='left'>" + Reporting.Column_HolidayGroup + "</th>");
            sb.Append("<th class='left'>" + Reporting.Column_Reader1 + "</th>");
            sb.Append("<th class='left'>" + Reporting.Column_Reader2 + "</th>");
            sb.Append("<th class='left'>" + Reporting.Column_AssociatedPanel + "</th>");
            sb.Append("</tr>");

            string? sitename = null;
            foreach (var item in configItems)
            {
                if (item.SiteName != sitename)
                {
                    sb.Append("<tr class='sub-header'>");
                    sb.Append("<td colspan='6'>");
                    sb.Append(EncodeReportCell(item.SiteName));
                    sb.Append("</td>");
                    sb.Append("</tr>");
                    sitename = item.SiteName;
                }

                sb.Append("<tr>");
                sb.Append("<td>" + EncodeReportCell(item.DoorName) + "</td>");
                sb.Append("<td>" + EncodeReportCell(item.DoorTimeZone) + "</td>");
                sb.Append("<td>" + EncodeReportCell(item.DoorHolidayGroup) + "</td>");
                sb.Append("<td>" + EncodeReportCell(item.InsideReaderName) + "</td>");
                sb.Append("<td>" + EncodeReportCell(item.OutsideReaderName) + "</td>");
                sb.Append("<td>" + EncodeReportCell(item.PanelName) + "</td>");
                sb.Append("</tr>");
            }
            return htmlWrapper.Replace("[[[CONTENT]]]", sb.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Returns one page of action-plan history events as AccessHistory rows, limited to action
        /// plans and partitions the session holds ActionPlanActivity permission for.
        /// </summary>
        public async Task<ReportResponse<AccessHistory>> BuildActionPlanHistoryQuery(ActionPlanActivityReportBase request, IAdminSession session, MainDatabaseContext db,
            List<int> selectedActionPlans, int[] partitionIds, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false)
        {

            var notTypes = notificationTypes ?? StateEnumerator.GetNotificationTypes().Where(e => e.Actors.Contains("ACTIONPLAN")).Select(e => e.Id).ToList();

            // Collects ids of non-deleted action plans across all partitions that the session may
            // see; the caller's selection is intersected with this list below.
            var possibleActionPlans =
                await db.Partitions.SelectMany(a => a.ActionPlans)
                .FilterSoftDeleted().FilterActorByPermission(session, Permissions.Edit_ActionPlans, Permissions.View_ActionPlans)
                .Select(a => a.Id).ToListAsync();

            // Partitions the session may report on; passed as PartitionIds next to the caller's
            // partitionIds argument.
            var possiblePartitions =
                await db.Partitions.FilterPartitionByPermission(session, Permissions.View_ActionPlans)
                .Select(a => a.Id).ToListAsync();
            
            // A null or empty selectedActionPlans means every permitted plan; otherwise the
            // permitted and selected ids are intersected, for example permitted [1,2,3] and
            // selected [2,9] give [2]. notificationTypes is passed exactly as received, including
            // null. The projection uses the stored MessageNotification text when present and
            // otherwise builds the message with ConvertToOldMessageSync in the session's language.
            // ActionPlanId falls back to 0 when no action-plan notification is linked.
            var query = await ReportHelpers.BuildQuery<AccessHistory>(
                session, _notificationMetadataProcessor, _ruleMetadataManager, partitionIds, db, 
                new ReportOptions(possibleActionPlans.Where(a => selectedActionPlans == null || selectedActionPlans.Count == 0 || selectedActionPlans.Contains(a)).ToList(), notificationTypes, orderBy)
                {
                    // StartDate reads request.StartDate.Value, so a null start date throws
                    // InvalidOperationException before the query is built; the end date may stay
                    // null.
                    PartitionIds = possiblePartitions,
                    DeviceType = ReportDeviceType.ActionPlans,
                    StartDate = request.StartDate.Value,
                    EndDate = request.StopDate,
                    TimeZone = request.TimeZone,
                    ApplyMetaData = request.IncludeMetadata,
                    CurrentPage = request.CurrentPage,
                    PageSize = request.PageSize,
                    IncludeDeletedRecords = includeDeleted,
                    StartAndEndDates = request.StartAndEndDates,
                    SkipCount = request.SkipCount
                },
                selector: (a) => new AccessHistory()
                {
                    EventDescription = Enums.ResourceManager.GetString("StateId_" + a.StateType),
                    CustomerId = session.CustomerId,
                    CameraAssociationDevice = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationDevice : null,
                    CameraAssociationTime = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationTime : null,
                    HasSnapshot = a.CameraNotificationAssociation != null && a.CameraNotificationAssociation.HasSnapshot ? true : (a.CameraNotification != null && a.CameraNotification.HasSnapshot),
                    Id = a.Id,
                    LocalTime = a.LocalTime,
                    Message = (a.MessageNotification != null) ? a.MessageNotification.Message : _messageGenerator.ConvertToOldMessageSync(session.TenantId, a, session.Language),
                    PartitionId = a.PartitionId,
                    NotificiationIdentifier = a.StateType,
                    UtcTime = a.UtcTime,
                    ActionPlanId = a.ActionPlanNotification != null ? a.ActionPlanNotification.ActionPlanId : 0,
                    ActionPlanName = a.ActionPlanNotification != null && a.ActionPlanNotification.ActionPlan != null ? a.ActionPlanNotification.ActionPlan.Name : null,
                    Metadata = a.Metadata,
                    StateValues = a.StateVal
                }
            );

            // The ReportResponse from BuildQuery is returned as is, with paging and count handling
            // left to that helper.
            return query;
        }


        /// <summary>
        /// Returns one page of output history events enriched with card, panel, reader, site and
        /// user details, limited to outputs on panels the session may view with output-history
        /// support.
        /// </summary>
        public async Task<ReportResponse<AccessHistory>> BuildOutputHistoryQuery(OutputActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds, List<int> selectedOutputs, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false)
        {

            var notTypes = notificationTypes != null && notificationTypes.Count > 0 ? notificationTypes : StateEnumerator.GetNotificationTypes().Where(e => e.Actors.Contains("OUTPUT")).Select(e => e.Id).ToList();

            // Relay configuration item ids reachable through non-deleted sites and non-deleted
            // panels that pass the permission filter.
            var possibleOutputs = await db.Sites.FilterSoftDeleted().SelectMany(p => p.Panels).FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.View_Panels, Permissions.Reporting_IO)
                .SelectMany(p => p.RelayConfigurationItems)
                .Select(e => e.Id).ToListAsync();

            // One partition id is taken per permitted output through its parent panel, so the list
            // holds repeats when a partition has several outputs.
            var possiblePartitions = await db.Panels.FilterSoftDeleted().SelectMany(p => p.RelayConfigurationItems)
               .FilterActorByPermission(session, p => p.ParentPanel.PartitionId, e => e.Id, Permissions.View_Panels, Permissions.Reporting_IO)
               .Select(a => a.ParentPanel.PartitionId).ToListAsync();

            // Unlike the action-plan method, an empty selectedOutputs produces an empty id list
            // rather than all outputs, and a null list throws when the filter runs.
            var query = await ReportHelpers.BuildQuery<AccessHistory>(session, _notificationMetadataProcessor, _ruleMetadataManager, partitionIds, db,
                new ReportOptions(possibleOutputs.Where(a => selectedOutputs.Contains(a)).ToList(), notificationTypes, orderBy)
                {
                    // Projection rules: CardNumber is decimal text except for WiegandMobileID
                    // cards, which use hexadecimal (255 becomes "FF"). iCLASSSEOS cards get null
                    // for both CardNumber and SiteCode. Ids fall back to 0 and names to null when
                    // the related notification or entity is absent. Message is always built by
                    // ConvertToOldMessageSync and is never read from a stored message.
                    PartitionIds = possiblePartitions,
                    DeviceType = ReportDeviceType.Outputs,
                    StartDate = request.StartDate.Value,
                    EndDate = request.StopDate,
                    TimeZone = request.TimeZone,
                    ApplyMetaData = request.IncludeMetadata,
                    CurrentPage = request.CurrentPage,
                    PageSize = request.PageSize,
                    IncludeDeletedRecords = includeDeleted,
                    StartAndEndDates = request.StartAndEndDates,
                    SkipCount = request.SkipCount
                },
                selector: (a) => new AccessHistory()
                {
                    EventDescription = Enums.ResourceManager.GetString("StateId_" + a.StateType),
                    CustomerId = session.CustomerId,
                    CameraAssociationDevice = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationDevice : null,
                    CameraAssociationTime = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationTime : null,
                    HasSnapshot = (a.CameraNotificationAssociation != null && a.CameraNotificationAssociation.HasSnapshot) ? true : (a.CameraNotification != null && a.CameraNotification.HasSnapshot),
                    CardNumber = a.CardNotification != null && a.CardNotification.Card != null && a.CardNotification.Card.CredentialType != CredentialType.PinOnly ?
                        (a.CardNotification.Card.CredentialType != CredentialType.Csn ? a.CardNotification.Card.CardNumber.ToString() : a.CardNotification.Card.CardNumber.ToString("X")) : null,
                    OutputId = a.OutputNotification != null ? a.OutputNotification.OutputId : 0,
                    OutputName = (a.OutputNotification != null && a.OutputNotification.Output != null) ? a.OutputNotification.Output.Name : null,
                    Id = a.Id,
                    LocalTime = a.LocalTime,
                    Message = _messageGenerator.ConvertToOldMessageSync(session.TenantId, a, session.Language),
                    PanelId = a.PanelNotification != null ? a.PanelNotification.PanelId : 0,
                    PanelName = (a.PanelNotification != null && a.PanelNotification.Panel != null) ? a.PanelNotification.Panel.Name : null,
                    PartitionId = a.PartitionId,
                    NotificiationIdentifier = a.StateType,
                    ReaderId = a.ReaderNotification != null ? a.ReaderNotification.ReaderId : 0,
                    ReaderName = (a.ReaderNotification != null && a.ReaderNotification.Reader != null) ? a.ReaderNotification.Reader.Name : null,
                    SiteName = (a.PanelNotification != null && a.PanelNotification.Panel != null && a.PanelNotification.Panel.Site != null) ? a.PanelNotification.Panel.Site.Name : null,
                    SiteCode = a.CardNotification != null && a.CardNotification.Card != null && a.CardNotification.Card.CredentialType != CredentialType.PinOnly ? a.CardNotification.Card.SiteCode.ToString(): null,
                    Title = null,
                    UserId = a.UserNotification != null ? a.UserNotification.UserId : 0,
                    UserName = (a.UserNotification != null && a.UserNotification.User != null) ? a.UserNotification.User.Name : null,
                    UtcTime = a.UtcTime,
                    Metadata = a.Metadata,
                    StateValues = a.StateVal
                }
            );

            // Returned unchanged; the caller receives whatever paging data BuildQuery produced.
            return query;
        }

    }
}
