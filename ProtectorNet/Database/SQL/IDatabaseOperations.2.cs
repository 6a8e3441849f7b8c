/*
 * Declares the asynchronous SQL data-access operations used across the program: deletions,
 * configuration and status reports, access-group validity checks, action-plan (ACE) lookups, web
 * push, LDAP cleanup, panel table loads, notification storage, anti-passback user positions and
 * purging. Every member takes a connection supplied by the caller, so opening, closing and any
 * transaction around a group of calls belong to the caller. Most members accept IDbConnection, but
 * a few require a concrete DbConnection. Several members come as overload pairs that differ only
 * in how the target rows are identified.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using ProtectorNet.MultiTenant.Database;
using Dapper;
using Db = ProtectorNet.Db;
using ProtectorNet.NCE.Alerts;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;


namespace ProtectorNet.Database.SQL
{
    public interface IDatabaseOperations
    {
        /// <summary>
        /// Unlike the other members, this one receives a connection string as well as the open
        /// connection, along with the user name as a plain string.
        /// </summary>
        Task GrantSMUserDatabasePermissions(IDbConnection connection, string smUser, string connectionString);
        Task DeleteUsersFromAPGByAPGIdAndUserId(IDbConnection connection, IEnumerable<int> userIds, IEnumerable<int> groupIds);
        Task DeleteUsersFromAPGByAPGId(IDbConnection connection, int accessGroupId);
        Task DeletUsersFromGroupsByGroupLdapId(IDbConnection connection, IEnumerable<Guid> ldapIds);
        /// <summary>
        /// The deletion date comes from the caller rather than being taken inside the operation, so
        /// callers control the timestamp used for every id in the batch.
        /// </summary>
        Task DeleteUsersByLdapId(IDbConnection connection, DateTime deleteDate, IEnumerable<Guid> ldapIds);
        Task DeleteUserFromPartition(IDbConnection connection, int userId, int partitionId);
        /// <summary>
        /// The six map-object deletions below are one per device kind, each keyed by a single
        /// device id, so removing a device means calling the one that matches its kind.
        /// </summary>
        Task DeleteMapObjectsByInput(IDbConnection connection, int inputId);
        Task DeleteMapObjectsByOutput(IDbConnection connection, int outputId);
        Task DeleteMapObjectsByDoor(IDbConnection connection, int doorId);
        Task DeleteMapObjectsByFloor(IDbConnection connection, int floorId);
        Task DeleteMapObjectsByArea(IDbConnection connection, int areaId);
        Task DeleteMapObjectsByCamera(IDbConnection connection, int cameraId);

        #region Configuration Dump Queries

        /// <summary>
        /// The four status queries filter by a set of site ids and return one entry type per device
        /// kind.
        /// </summary>
        Task<IEnumerable<AuxInputOverviewEntry>> QueryAuxInputStatusEntries(IDbConnection connection, IEnumerable<int> siteIds);
        Task<IEnumerable<AuxOutputOverviewEntry>> QueryAuxOutputStatusEntries(IDbConnection connection, IEnumerable<int> siteIds);
        Task<IEnumerable<FloorOverviewEntry>> QueryFloorStatusEntries(IDbConnection connection, IEnumerable<int> siteIds);
        Task<IEnumerable<DoorOverviewEntry>> QueryDoorStatusEntries(IDbConnection connection, IEnumerable<int> siteIds);

        #endregion
        #region Validity checks

        /// <summary>
        /// The validity checks return collections of APGConflict rather than a flag, so a caller
        /// gets the conflict details; newAPGId names the group being proposed for the floor or
        /// reader.
        /// </summary>
        Task<IEnumerable<APGConflict>> QueryFloorToAPGValidityCheck(IDbConnection connection, int floorId, int newAPGId);
        Task<IEnumerable<APGConflict>> QueryReaderToAPGValidityCheck(IDbConnection connection, int readerId, int newAPGId);
        Task<IEnumerable<APGConflict>> QueryNewAPGValidityCheck(IDbConnection connection, IEnumerable<int> users, IEnumerable<int> readers, IEnumerable<int> floors);
        Task<IEnumerable<APGConflict>> QueryAPGToUserValidityCheck(IDbConnection connection, int userId, IEnumerable<int> readers, IEnumerable<int> floors);

        /// <summary>
        /// Both bounds are int, but the result is long.
        /// </summary>
        Task<long> QueryUnusedPin(IDbConnection connection, int minVal, int maxVal);
        /// <summary>
        /// The uint result matches the cardNum type taken by QueryCard, so a returned value can be
        /// passed straight back into a card lookup with the same siteCode.
        /// </summary>
        Task<uint> QueryUnusedCard(IDbConnection connection, int siteCode, int minVal, int maxVal);

        Task DeleteAccessPrivilegeGroupUsers(IDbConnection connection, int accessGroupId);

        Task<IEnumerable<MusterReportEntry>> QueryMuster(IDbConnection connection, DateTime startTime, IEnumerable<int> areaIds, int customFieldId);
        Task<IEnumerable<ElevatorConfigurationEntry>> QueryElevatorConfiguration(IDbConnection connection, IEnumerable<int> partitionIds);
        Task<IEnumerable<DoorConfigurationEntry>> QueryDoorConfiguration(IDbConnection connection, IEnumerable<int> partitionIds);
        Task<IEnumerable<InputConfigurationEntry>> QueryInputConfiguration(IDbConnection connection, IEnumerable<int> partitionIds);
        Task<IEnumerable<OutputConfigurationEntry>> QueryOutputConfiguration(IDbConnection connection, IEnumerable<int> partitionIds);
        /// <summary>
        /// The nullable result lets the operation report that no backup date is available for the
        /// named database.
        /// </summary>
        Task<DateTime?> QueryLastDatabaseBackup(IDbConnection connection, string dbName);
        /// <summary>
        /// This overload limits tracking to the given in and out reader ids; the overload below
        /// takes no reader lists. allowOvernight is passed to both.
        /// </summary>
        Task<IEnumerable<UserTimeTrackingSqlEntry>> UserTimeTracking(IDbConnection connection, DateTime startTime, DateTime endTime,
                                                                                                IEnumerable<int> inReaderIds, IEnumerable<int> outReaderIds, bool allowOvernight);
        Task<IEnumerable<UserTimeTrackingSqlEntry>> UserTimeTracking(IDbConnection connection, DateTime startTime, DateTime endTime, bool allowOvernight);

        Task<int> QueryNotificationCount(IDbConnection connection);
        Task<int> QueryAdminLogCount(IDbConnection connection);
        #endregion

        #region  ACE QUERIES
        /// <summary>
        /// Each ACE_Find lookup is scoped by partition as well as by device id, so the same device
        /// id queried under a different partition is a separate lookup.
        /// </summary>
        Task<DeviceAssociationInfo> ACE_FindDoor(IDbConnection connection, int partitionId, int doorId);
        Task<DeviceAssociationInfo> ACE_FindFloor(IDbConnection connection, int partitionId, int floorId);
        Task<DeviceAssociationInfo> ACE_FindInput(IDbConnection connection, int partitionId, int inputId);
        Task<DeviceAssociationInfo> ACE_FindOutput(IDbConnection connection, int partitionId, int outputId);
        Task<DeviceAssociationInfo> ACE_FindReader(IDbConnection connection, int partitionId, int readerId);

        Task<Db.SecurityLevel> ACE_FindCrisisLevel(IDbConnection connection, int id);
        /// <summary>
        /// Requires a concrete DbConnection, not IDbConnection, unlike most members here.
        /// </summary>
        Task<IEnumerable<int>> QueryAlertRecipients(DbConnection dbConnection, int ruleId);

        /// <summary>
        /// This overload selects triggers by partition and trigger type alone; the next one also
        /// narrows by site, panel and device ids.
        /// </summary>
        Task<IEnumerable<Db.ActionPlanTrigger>> ACE_QueryTriggers(IDbConnection connection, int partitionId, ACETriggerType deviceType);
        Task<IEnumerable<Db.ActionPlanTrigger>> ACE_QueryTriggers(IDbConnection connection, int partitionId, int siteId, int panelId, int deviceId, ACETriggerType deviceType);
        /// <summary>
        /// Takes a List rather than IEnumerable for the partitions, together with a
        /// system-administrator flag.
        /// </summary>
        Task<IEnumerable<Db.ActionPlanTrigger>> ACE_QueryLoginTriggers(IDbConnection connection, bool sysAdmin, List<int> partitionIds);
        
        Task<Db.ActionPlan> ACE_QueryActionPlan(IDbConnection connection, int id);
        Task<Db.Customer> ACE_QueryCustomerByPartition(IDbConnection connection, int partitionId);

        Task<bool> ACE_AddUserToGroup(IDbConnection connection, int userId, int groupId);
        /// <summary>
        /// The caller picks T at the call site, while the update and add methods below take the
        /// value as object, so reading a variable back depends on the caller choosing a matching T.
        /// </summary>
        Task<T> ACE_GetGlobalVariable<T>(IDbConnection connection, int partitionId, string key);
        Task ACE_UpdateGlobalVariable(IDbConnection connection, int partitionId, string key, object obj);
        Task ACE_AddGlobalVariable(IDbConnection connection, int partitionId, string key, object obj);
        Task ACE_DeleteGlobalVariable(IDbConnection connection, int partitionId, string key);
        /// <summary>
        /// Returns a bool instead of throwing to report the outcome, so callers must check it.
        /// </summary>
        Task<bool> ACE_UpdateCustomField(IDbConnection connection, int userId, int customFieldId, string value);
        Task<string> ACE_GetCustomField(IDbConnection connection, int userId, int customFieldId);

        Task<bool> ACE_DeleteUserFromGroup(IDbConnection connection, int userId, int groupId);

        #endregion
        #region WebPush Queries

        /// <summary>
        /// Subscriptions can be fetched for one administrator within a partition or for the whole
        /// partition; QueryWebPushAdministrators returns only administrator ids.
        /// </summary>
        Task<IEnumerable<Db.AdministratorPushSubscription>> QueryPushSubscriptionsByAdministrator(IDbConnection connection, int partitionId, int adminId);
        Task<IEnumerable<Db.AdministratorPushSubscription>> QueryPushSubscriptions(IDbConnection connection, int partitionId);
        Task<IEnumerable<int>> QueryWebPushAdministrators(IDbConnection connection, int partitionId);

        Task<Db.AdministratorPushSubscription> QueryPushSubscription(IDbConnection connection, int subscriptionId);

        /// <summary>
        /// Takes the administrator id as well as the subscription id.
        /// </summary>
        Task DeletePushSubscription(IDbConnection connection, int adminId, int subscriptionId);
        #endregion

        Task<IEnumerable<MonitoredDoorWithPanelConfig>> QueryMonitoredDoorsForPanel(IDbConnection connection, int panelId);

        #region LDAP
        /// <summary>
        /// Returns the ids that the matching delete below targets, so a caller can act on them, for
        /// example with DeleteCardsByUserIds, before the users are removed.
        /// </summary>
        Task<IEnumerable<int>> SelectLdapUsersWithNoAPG(IDbConnection connection);
        Task DeleteLdapUsersWithNoAPG(IDbConnection connection);
        Task DeleteLdapUsersWithNoGroups(IDbConnection connection);
        Task DeleteCardsByUserIds(IDbConnection connection, IEnumerable<int> userIds);
        Task UpdateUsersWithLdapConflicts(IDbConnection connection);
        Task UpdateCardsWithLdapConflicts(IDbConnection connection);
        /// <summary>
        /// Returns a Dapper GridReader over several result sets. The caller must read the sets in
        /// the order the query produces them and dispose the reader before issuing another command
        /// on the same connection.
        /// </summary>
        Task<SqlMapper.GridReader> QueryODMPanelTables(IDbConnection connection, int panelId);
        #endregion
        #region ODM SQL

        /// <summary>
        /// Like the other GridReader loads, this is keyed by panel id and follows the same
        /// read-in-order and dispose rules.
        /// </summary>
        Task<SqlMapper.GridReader> QueryODMIOPanelTables(IDbConnection connection, int panelId);
        Task<SqlMapper.GridReader> QueryODMElevatorPanelTables(IDbConnection connection, int panelId);
        #endregion

        #region PRS SQL

        /// <summary>
        /// Returns the same kind of multi-result reader, one method per panel kind: IO, elevator
        /// and door.
        /// </summary>
        Task<SqlMapper.GridReader> QueryPRSIOPanelTables(IDbConnection connection, int panelId);
        Task<SqlMapper.GridReader> QueryPRSElevatorPanelTables(IDbConnection connection, int panelId);
        Task<SqlMapper.GridReader> QueryPRSDoorPanelTables(IDbConnection connection, int panelId);

        #endregion
        #region Notification service storage methods
        /// <summary>
        /// Its int result matches the notificationId parameter of the per-kind inserts below, so a
        /// caller linking detail rows to a stored notification inserts this row first on the same
        /// connection.
        /// </summary>
        Task<int> InsertStoredNotification(IDbConnection connection, DateTime utcTime, DateTime localTime, DateTime? expiresOn, DateTime storedOn, string stateType, string stateVal, int partitionId, int customerId, bool requiresAck);
        Task InsertCameraNotification(IDbConnection connection, int notificationId, string cameraDevice, string cameraTime);
        Task InsertDoorNotification(IDbConnection connection, int notificationId, int actorId);
        Task InsertPanelNotification(IDbConnection connection, int notificationId, int actorId);
        Task InsertFloorNotification(IDbConnection connection, int notificationId, int actorId);
        Task InsertElevatorNotification(IDbConnection connection, int notificationId, int actorId);
        Task InsertInputNotification(IDbConnection connection, int notificationId, int actorId);
        Task InsertOutputNotification(IDbConnection connection, int notificationId, int actorId);
        Task InsertActionPlanNotification(IDbConnection connection, int notificationId, int actorId);
        Task InsertCardNotification(IDbConnection connection, int notificationId, int actorId);
        Task InsertReaderNotification(IDbConnection connection, int notificationId, int actorId);
        Task InsertUserNotification(IDbConnection connection, int notificationId, int actorId);
        Task InsertAreaNotification(IDbConnection connection, int notificationId, int actorId);
        /// <summary>
        /// Stores free text instead of an actor id, unlike the other detail inserts.
        /// </summary>
        Task InsertMessageNotification(IDbConnection connection, int notificationId, string message);
        /// <summary>
        /// Takes its own nullable expiry alongside the alert rule.
        /// </summary>
        Task InsertAlertNotification(IDbConnection connection, int notificationId, IAlertRule alertRule, DateTime? expiresOn);
        Task InsertAlarmPartitionNotification(IDbConnection connection, int notificationId, int actorId);
        Task InsertAlarmZoneNotification(IDbConnection connection, int notificationId, int actorId);
        Task DeleteAlertRequirement(IDbConnection connection, int requirementId);
        #endregion
        #region ldap
        /// <summary>
        /// Scoped to a whole customer rather than to individual users or groups.
        /// </summary>
        Task DeleteAllLDAPUsersAndAPGAssociates(IDbConnection connection, int customerId);
        #endregion
        #region version query
        Task<string> QueryDatabaseVersion(IDbConnection connection);
        Task<string> QueryDatabaseEdition(IDbConnection connection);
        /// <summary>
        /// The size is returned as decimal.
        /// </summary>
        Task<decimal> QueryDatabaseSize(IDbConnection connection);
        #endregion
        #region APB user positions
        /// <summary>
        /// Fetches positions for the given users within a single site.
        /// </summary>
        Task<IEnumerable<Db.APBUserPosition>> QueryAPBUserPositionInSite(IDbConnection connection, int siteId, IEnumerable<int> userIds);
        /// <summary>
        /// The expiry is passed separately from the position object and may be null.
        /// </summary>
        Task InsertAPBUserPosition(IDbConnection connection, Db.APBUserPosition position, DateTime? expiryTime);
        Task UpdateAPBUserPosition(IDbConnection connection, Db.APBUserPosition position);
        Task DeleteAPBUserPosition(IDbConnection connection, Db.APBUserPosition position);
        /// <summary>
        /// This overload identifies the row by user and site ids; the one above takes the position
        /// object, and the three below widen the scope to a user, a customer or a site.
        /// </summary>
        Task DeleteAPBUserPosition(IDbConnection connection, int userId, int siteId);
        Task DeleteAPBUserPositionByUser(IDbConnection connection, int userId);
        Task DeleteAPBUserPositionByCustomer(IDbConnection connection, int customerId);
        Task DeleteAPBUserPositionBySite(IDbConnection connection, int siteId);
        
        #endregion
        #region ODM POC

        /// <summary>
        /// One camera lookup per device kind, each returning a CameraDeviceReturn.
        /// </summary>
        Task<CameraDeviceReturn> QueryCameraForDoor(IDbConnection connection, int doorId);
        Task<CameraDeviceReturn> QueryCameraForElevator(IDbConnection connection, int elevatorId);
        Task<CameraDeviceReturn> QueryCameraForFloor(IDbConnection connection, int floorId);
        Task<CameraDeviceReturn> QueryCameraForReader(IDbConnection connection, int readerId);

        /// <summary>
        /// includeUser defaults to false. Because C# optional values are compiled into each call
        /// site, changing the default only affects callers once they are rebuilt.
        /// </summary>
        Task<Db.Card> QueryCard(IDbConnection connection, int siteCode, uint cardNum, int partitionId, bool includeUser = false);
        Task<Db.Area> QueryAreaBySite(IDbConnection connection, int siteId, int areaNum);
        Task<Db.DoorBase> QueryDoorByPanel(IDbConnection connection, int panelId, int indexOnPanel);
        Task<Db.Customer> QueryCustomer(IDbConnection connection, int customerId);
        Task<Db.HardwarePanel> QueryPanel(IDbConnection connection, int panelId);
        Task<Db.Administrator> QueryAdministrator(IDbConnection connection, int adminId);
        Task<IEnumerable<Db.Administrator>> QueryAdminsitratorsByPartition(IDbConnection connection, int partitionId);
        /// <summary>
        /// Takes the number of panels supported and returns panel ids.
        /// </summary>
        Task<IEnumerable<int>> QueryLicensedPanels(IDbConnection connection, int numOfPanelsSupported);
        Task UpdateAESKey(IDbConnection connection, int panelId, string key);
        /// <summary>
        /// Records a connection in one call: connect time, firmware version, a firmware-out-of-date
        /// flag and the IP address.
        /// </summary>
        Task UpdatePanelConnectionInfo(IDbConnection connection, int panelId, DateTime connectTime, string firmwareVersion, bool firmwareOutOfDate, string ipAddress);
        Task<Db.Site> QuerySite(IDbConnection connection, int siteId);
        Task<IEnumerable<Db.Card>> QueryCards(IDbConnection connection, int userId);
        Task<Db.User> QueryUser(IDbConnection connection, int userId);
        Task<string> QueryCrisisLevelName(IDbConnection connection, int panelId, int level);
        /// <summary>
        /// includeDeleted decides whether deleted panels can match the MAC address.
        /// </summary>
        Task<Db.HardwarePanel> QueryPanelWithMac(IDbConnection connection, string macAddress, bool includeDeleted);
        /// <summary>
        /// Floors and elevators (see QueryElevator) are located by the same panel, expander index
        /// and relay index triplet.
        /// </summary>
        Task<Db.Floor> QueryFloor(IDbConnection connection, int panelId, int expanderIndex, int relayIndex);
        Task<Db.PanelRelayConfiguration> QueryPanelOutput(IDbConnection connection, int panelId, int indexOnPanel);
        Task<Db.PanelInputConfiguration> QueryPanelInput(IDbConnection connection, int panelId, int indexOnPanel);
        Task<Db.Elevator> QueryElevatorByReader(IDbConnection connection, int panelId, int readerId);
        Task<Db.Elevator> QueryElevator(IDbConnection connection, int panelId, int expanderIndex, int relayIndex);
        Task<Db.DoorBase> QueryDoorByReader(IDbConnection connection, int panelId, int readerId);
        Task<Db.Reader> QueryReader(IDbConnection connection, int readerId);
        Task<Db.DoorBase> QueryMonitoredDoorForInput(IDbConnection connection, int inputId);

        /// <summary>
        /// These three alert queries require a concrete DbConnection; the count variant also
        /// narrows by a set of partitions.
        /// </summary>
        Task<IEnumerable<long>> QueryUnacknowledgedAlerts(DbConnection dbConnection, int administratorId);
        Task<int> QueryUnacknowledgedAlertsCount(DbConnection dbConnection, int administratorId, IEnumerable<int> partitions);
        Task<IEnumerable<AlertAcknowledger>> QueryAlertAcknowledgersList(DbConnection connection, long notificationId);

        #endregion

        /// <summary>
        /// Also takes a concrete DbConnection, unlike the neighbouring purge methods.
        /// </summary>
        Task DeleteLdapCardsWithNoUsers(DbConnection dbConnection);

        /// <summary>
        /// Holiday and OTR purges take a cutoff date supplied by the caller.
        /// </summary>
        Task PurgeOldHolidays(IDbConnection connection, DateTime date);

        Task PurgeOldOTRs(IDbConnection connection, DateTime date);

        /// <summary>
        /// Three ways to pick notification ids for removal: older than a cutoff date, by their
        /// expires-on value, or by a count; each returns the ids as long.
        /// </summary>
        Task<IEnumerable<long>> QueryNotificationsByAge(IDbConnection connection, DateTime cutoffDate);

        Task<IEnumerable<long>> QueryNotificationsByExpiresOn(IDbConnection connection);
        Task<IEnumerable<long>> QueryNotificationsByCutoff(IDbConnection connection, long count);
        /// <summary>
        /// Purges admin activity directly by cutoff date instead of returning ids first.
        /// </summary>
        Task PurgeAdminActivityByAge(IDbConnection connection, DateTime cutoffDate);
    }
}
