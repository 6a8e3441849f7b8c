/*
 * Declares the asynchronous data-access contract that services in the access control system call
 * to read and change stored state. The caller always passes in the connection, so the caller owns
 * its lifetime: it opens it, shares it across several calls or a transaction, and disposes of it.
 * Results come back as Tasks of domain types or of id sequences. Many operations pair up: a query
 * returns ids or rows, and a matching insert, delete or purge acts on the same kind of key. For
 * example, InsertStoredNotification returns the long id that the per-actor notification inserts
 * take.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.ACE.Abstract;
using Dapper;

using System;
using System.Threading.Tasks;
using System.Data;
using System.Collections.Generic;
using System.Data.Common;

namespace ProtectorNet.Database.SQL
{
    /// <summary>
    /// Every member is asynchronous and takes the connection as its first argument. An
    /// implementation can therefore run any mix of these calls on one connection or transaction
    /// that the caller supplies, without opening its own.
    /// </summary>
    public interface IDatabaseOperations
    {
        /// <summary>
        /// Takes both an open connection and a connection string for the database user being
        /// granted permissions.
        /// </summary>
        Task GrantSMUserDatabasePermissions(IDbConnection connection, string smUser, string connectionString);

        #region Deletion Operations

        /// <summary>
        /// Takes two id sequences, users and groups, in a single call, rather than one user and one
        /// group per call.
        /// </summary>
        Task DeleteUsersFromAPGByAPGIdAndUserId( IDbConnection connection, IEnumerable<int> userIds, IEnumerable<int> groupIds );
        Task DeleteUsersFromAPGByAPGId( IDbConnection connection, int accessGroupId );
        Task DeletUsersFromGroupsByGroupLdapId( IDbConnection connection, IEnumerable<Guid> ldapIds );
        /// <summary>
        /// The caller supplies the deletion date, so one call can stamp every LDAP id in the batch
        /// with the same time.
        /// </summary>
        Task DeleteUsersByLdapId(IDbConnection connection, DateTime deleteDate, IEnumerable<Guid> ldapIds);
        Task DeleteUserFromPartition(IDbConnection connection, int userId, int partitionId);
        Task DeleteMapObjectsByInput(IDbConnection connection, int inputId);
        Task DeleteMapObjectsByOutput(IDbConnection connection, int outputId);
        Task DeleteMapObjectsByDoor(IDbConnection connection, int doorId);
        Task DeleteMapObjectsByFloor(IDbConnection connection, int floorId);
        Task DeleteMapObjectsByArea(IDbConnection connection, int areaId);
        Task DeleteMapObjectsByCamera(IDbConnection connection, int cameraId);

        #endregion

        #region Query Operations

        /// <summary>
        /// The four status queries take a set of site ids. One call can therefore cover many sites,
        /// and each returns one overview entry type per device kind.
        /// </summary>
        Task<IEnumerable<AuxInputOverviewEntry>> QueryAuxInputStatusEntries(IDbConnection connection, IEnumerable<int> siteIds);
        Task<IEnumerable<AuxOutputOverviewEntry>> QueryAuxOutputStatusEntries(IDbConnection connection, IEnumerable<int> siteIds);
        Task<IEnumerable<FloorOverviewEntry>> QueryFloorStatusEntries(IDbConnection connection, IEnumerable<int> siteIds);
        Task<IEnumerable<DoorOverviewEntry>> QueryDoorStatusEntries(IDbConnection connection, IEnumerable<int> siteIds);
        /// <summary>
        /// All of the access group validity checks return APGConflict rows. A caller can treat the
        /// result of any of them the same way, whether it is adding a floor, a reader, a user or a
        /// whole new group.
        /// </summary>
        Task<IEnumerable<APGConflict>> QueryFloorToAPGValidityCheck( IDbConnection connection, int floorId, int newAPGId );
        Task<IEnumerable<APGConflict>> QueryReaderToAPGValidityCheck( IDbConnection connection, int readerId, int newAPGId );
        /// <summary>
        /// Checks a prospective group from raw user, reader and floor id lists, so it needs no
        /// saved group id.
        /// </summary>
        Task<IEnumerable<APGConflict>> QueryNewAPGValidityCheck( IDbConnection connection, IEnumerable<int> users, IEnumerable<int> readers, IEnumerable<int> floors );
        Task<IEnumerable<APGConflict>> QueryAPGToUserValidityCheck( IDbConnection connection, int userId, IEnumerable<int> readers, IEnumerable<int> floors );
        /// <summary>
        /// Takes only the group id, so the check works from what is already stored for that group.
        /// </summary>
        Task<IEnumerable<APGConflict>> QueryUpdateAPGConflictCheck( IDbConnection connection, int apgId );
        Task<IEnumerable<APGConflict>> QueryPartitionAPGConflicts( IDbConnection connection, int partitionId );
        /// <summary>
        /// The range comes in as int bounds, but the result is a long.
        /// </summary>
        Task<long> QueryUnusedPin(IDbConnection connection, int minVal, int maxVal);
        /// <summary>
        /// Takes a list of partitions and a site code as well as the range, and returns the card
        /// number as uint. This is the same type QueryCard takes for cardNum, so the result can go
        /// straight into a lookup.
        /// </summary>
        Task<uint> QueryUnusedCard(IDbConnection connection, List<int> partitionIds, int siteCode, int minVal, int maxVal);
        Task DeleteAccessPrivilegeGroupUsers(IDbConnection connection, int accessGroupId);
        Task<IEnumerable<MusterReportEntry>> QueryMuster(IDbConnection connection, DateTime startTime, IEnumerable<int> areaIds, int customFieldId );
        Task<IEnumerable<ElevatorConfigurationEntry>> QueryElevatorConfiguration(IDbConnection connection, IEnumerable<int> partitionIds);
        Task<IEnumerable<DoorConfigurationEntry>> QueryDoorConfiguration(IDbConnection connection, IEnumerable<int> partitionIds);
        Task<IEnumerable<InputConfigurationEntry>> QueryInputConfiguration(IDbConnection connection, IEnumerable<int> partitionIds);
        Task<IEnumerable<OutputConfigurationEntry>> QueryOutputConfiguration(IDbConnection connection, IEnumerable<int> partitionIds);
        /// <summary>
        /// Returns a nullable DateTime, so callers must handle null, and not only a date value, for
        /// the named database.
        /// </summary>
        Task<DateTime?> QueryLastDatabaseBackup(IDbConnection connection, string dbName);
        /// <summary>
        /// This overload takes separate in and out reader sets and keeps the rows of the given
        /// users. The overloads below take the in and out reader sets alone, or no readers at all, as
        /// the time tracking report calls them. All take allowOvernight and return the same entry type.
        /// </summary>
        Task<IEnumerable<UserTimeTrackingSqlEntry>> UserTimeTracking(IDbConnection connection, DateTime startTime, DateTime endTime, IEnumerable<int> inReaderIds, IEnumerable<int> outReaderIds, IEnumerable<int> userIds, bool allowOvernight );
        Task<IEnumerable<UserTimeTrackingSqlEntry>> UserTimeTracking(IDbConnection connection, DateTime startTime, DateTime endTime, IEnumerable<int> inReaderIds, IEnumerable<int> outReaderIds, bool allowOvernight );
        Task<IEnumerable<UserTimeTrackingSqlEntry>> UserTimeTracking(IDbConnection connection, DateTime startTime, DateTime endTime, bool allowOvernight);
        Task<int> QueryNotificationCount(IDbConnection connection);
        Task<int> QueryAdminLogCount(IDbConnection connection);

        #endregion

        #region ProtACE
        #region Startup Queries

        /// <summary>
        /// These ACE lookups key each device by partition plus device id. Unlike the Query lookups
        /// further down, their return types carry no nullable annotation.
        /// </summary>
        Task<DeviceAssociationInfo> ACE_FindDoor(IDbConnection connection, int partitionId, int doorId);
        Task<DeviceAssociationInfo> ACE_FindFloor(IDbConnection connection, int partitionId, int floorId);
        Task<DeviceAssociationInfo> ACE_FindInput(IDbConnection connection, int partitionId, int inputId);
        Task<DeviceAssociationInfo> ACE_FindOutput(IDbConnection connection, int partitionId, int outputId);
        Task<DeviceAssociationInfo> ACE_FindReader(IDbConnection connection, int partitionId, int readerId);
        Task<SecurityLevel> ACE_FindCrisisLevel(IDbConnection connection, int id);
        /// <summary>
        /// Takes the concrete DbConnection rather than IDbConnection, so a caller holding only an
        /// IDbConnection must cast it. QueryUnacknowledgedAlerts, QueryAlertAcknowledgersList and
        /// DeleteLdapCardsWithNoUsers follow the same rule.
        /// </summary>
        Task<IEnumerable<int>> QueryAlertRecipients(DbConnection dbConnection, int ruleId);

        #endregion

        #region ACE Data Queries

        /// <summary>
        /// Three overloads narrow trigger lookup by scope. This one uses partition and trigger
        /// type. The next uses partition, site, panel and device. The third uses trigger type
        /// alone, with no partition.
        /// </summary>
        Task<IEnumerable<ActionPlanTrigger>> ACE_QueryTriggers(IDbConnection connection, int partitionId, ACETriggerType deviceType);
        Task<IEnumerable<ActionPlanTrigger>> ACE_QueryTriggers(IDbConnection connection, int partitionId, int siteId, int panelId, int deviceId, ACETriggerType deviceType);
        Task<IEnumerable<ActionPlanTrigger>> ACE_QueryTriggers(IDbConnection connection, ACETriggerType deviceType);
        /// <summary>
        /// The sysAdmin flag is passed next to a list of partitions, so a caller states both the
        /// admin's role and their partition scope.
        /// </summary>
        Task<IEnumerable<ActionPlanTrigger>> ACE_QueryLoginTriggers(IDbConnection connection, bool sysAdmin, List<int> partitionIds);
        Task<ActionPlan> ACE_QueryActionPlan(IDbConnection connection, int id);
        Task<Customer> ACE_QueryCustomerByPartition(IDbConnection connection, int partitionId);
        Task<bool> ACE_AddUserToGroup(IDbConnection connection, int userId, int groupId);
        /// <summary>
        /// Global variables are keyed by partition plus a string key. The caller chooses the result
        /// type T here, while the update and add calls below accept any object as the value.
        /// </summary>
        Task<T> ACE_GetGlobalVariable<T>(IDbConnection connection, int partitionId, string key);
        Task<T> ACE_GetGlobalVariableKey<T>(IDbConnection connection, int partitionId, string key);
        Task ACE_UpdateGlobalVariable(IDbConnection connection, int partitionId, string key, object obj);
        Task ACE_AddGlobalVariable(IDbConnection connection, int partitionId, string key, object obj);
        Task ACE_DeleteGlobalVariable(IDbConnection connection, int partitionId, string key);
        Task<bool> ACE_UpdateCustomField(IDbConnection connection, int userId, int customFieldId, string value);
        Task<string> ACE_GetCustomField(IDbConnection connection, int userId, int customFieldId);
        Task<bool> ACE_DeleteUserFromGroup(IDbConnection connection, int userId, int groupId);

        #endregion

        #endregion


        #region Push Notification

        /// <summary>
        /// Subscriptions can be listed for one administrator within a partition, or for a whole
        /// partition by the call below. A single subscription can be fetched by its own id alone.
        /// </summary>
        Task<IEnumerable<AdministratorPushSubscription>> QueryPushSubscriptionsByAdministrator(IDbConnection connection, int partitionId, int adminId);
        Task<IEnumerable<AdministratorPushSubscription>> QueryPushSubscriptions(IDbConnection connection, int partitionId);
        Task<IEnumerable<int>> QueryWebPushAdministrators(IDbConnection connection, int partitionId);
        Task<AdministratorPushSubscription> QueryPushSubscription(IDbConnection connection, int subscriptionId);
        /// <summary>
        /// Deletion takes the administrator id together with the subscription id, rather than the
        /// subscription id alone.
        /// </summary>
        Task DeletePushSubscription(IDbConnection connection, int adminId, int subscriptionId);
        Task<IEnumerable<MonitoredDoorWithPanelConfig>> QueryMonitoredDoorsForPanel(IDbConnection connection, int panelId);
        
        #endregion


        #region ODMPanel

        /// <summary>
        /// Returns user ids of the same kind DeleteCardsByUserIds takes. A caller can therefore
        /// remove cards for these users before calling DeleteLdapUsersWithNoAPG.
        /// </summary>
        Task<IEnumerable<int>> SelectLdapUsersWithNoAPG(IDbConnection connection);
        Task DeleteLdapUsersWithNoAPG(IDbConnection connection);
        Task DeleteLdapUsersWithNoGroups(IDbConnection connection);
        Task DeleteCardsByUserIds(IDbConnection connection, IEnumerable<int> userIds);
        Task UpdateUsersWithLdapConflicts(IDbConnection connection);
        Task UpdateCardsWithLdapConflicts(IDbConnection connection);
        /// <summary>
        /// Returns a Dapper GridReader. Its result sets must be read in the order they were
        /// returned, and the connection must stay open until reading is done and the reader is
        /// disposed.
        /// </summary>
        Task<SqlMapper.GridReader> QueryODMPanelTables(IDbConnection connection, int panelId);
        Task<SqlMapper.GridReader> QueryODMIOPanelTables(IDbConnection connection, int panelId);
        Task<SqlMapper.GridReader> QueryODMElevatorPanelTables(IDbConnection connection, int panelId);

        #endregion

        #region PRSPanel

        Task<SqlMapper.GridReader> QueryPRSIOPanelTables(IDbConnection connection, int panelId);
        Task<SqlMapper.GridReader> QueryPRSElevatorPanelTables(IDbConnection connection, int panelId);
        Task<SqlMapper.GridReader> QueryPRSDoorPanelTables(IDbConnection connection, int panelId);

        #endregion

        #region CommonActors

        #region Database Queries

        #region Notification Database Queries
        /// <summary>
        /// Takes both UTC and local times, an optional expiry and a unique Guid. The returned long
        /// is the notificationId passed to one of the per-actor inserts that follow.
        /// </summary>
        Task<long> InsertStoredNotification(IDbConnection connection, DateTime utcTime, DateTime localTime, DateTime? expiresOn, DateTime storedOn, string stateType, string stateVal, int partitionId, int customerId, bool requiresAck, Guid uniqueId);
        Task InsertCameraNotification(IDbConnection connection, long notificationId, string cameraDevice, string cameraTime, bool hasSnapshot);
        Task InsertDoorNotification(IDbConnection connection, long notificationId, int actorId);
        Task InsertPanelNotification(IDbConnection connection, long notificationId, int actorId);
        Task InsertFloorNotification(IDbConnection connection, long notificationId, int actorId);
        Task InsertElevatorNotification(IDbConnection connection, long notificationId, int actorId);
        Task InsertInputNotification(IDbConnection connection, long notificationId, int actorId);
        Task InsertOutputNotification(IDbConnection connection, long notificationId, int actorId);
        Task InsertActionPlanNotification(IDbConnection connection, long notificationId, int actorId);
        Task InsertCardNotification(IDbConnection connection, long notificationId, int actorId);
        Task InsertReaderNotification(IDbConnection connection, long notificationId, int actorId);
        Task InsertUserNotification(IDbConnection connection, long notificationId, int actorId);
        Task InsertAreaNotification(IDbConnection connection, long notificationId, int actorId);
        Task InsertMessageNotification(IDbConnection connection, long notificationId, string message);
        /// <summary>
        /// Takes the alert rule object itself and its own optional expiry, rather than an actor id.
        /// </summary>
        Task InsertAlertNotification(IDbConnection connection, long notificationId, IAlertRule alertRule, DateTime? expiresOn);
        Task InsertAlarmPanelNotification(IDbConnection connection, long notificationId, int actorId);
        Task InsertAlarmServerNotification(IDbConnection connection, long notificationId, int actorId);
        Task InsertAlarmPartitionNotification(IDbConnection connection, long notificationId, int actorId);
        Task InsertAlarmZoneNotification(IDbConnection connection, long notificationId, int actorId);
        Task InsertCameraIntegratorNotification(IDbConnection connection, long notificationId, int actorId);
        /// <summary>
        /// Overloads the camera insert above. It takes a numeric actor id here, where the earlier
        /// overload takes a device string and a camera time.
        /// </summary>
        Task InsertCameraNotification(IDbConnection connection, long notificationId, int actorId, bool hasSnapshot);
        Task InsertCameraProfileNotification(IDbConnection connection, long notificationId, int actorId);
        /// <summary>
        /// Motion notifications have both an insert and an update keyed by notificationId and
        /// ruleId, so regions can be changed after the first insert.
        /// </summary>
        Task InsertCameraMotionNotification(IDbConnection connection, long notificationId, int ruleId, string motionRegions);
        Task UpdateCameraMotionNotification(IDbConnection connection, long notificationId, int ruleId, string regions);
        Task InsertRecordingStorageNotification(IDbConnection connection, long notificationId, int actorId);
        Task InsertIntercomNotification(IDbConnection connection, long notificationId, int actorId);
        Task InsertApartmentNotification(IDbConnection connection, long notificationId, int actorId);
        Task InsertAdministratorNotification(IDbConnection connection, long notificationId, int actorId);
        /// <summary>
        /// The only per-actor insert whose actor id is a Guid rather than an int.
        /// </summary>
        Task InsertCallNotification(IDbConnection connection, long notificationId, Guid actorId);
        #endregion

        #region Utility Queries
        Task DeleteAlertRequirement(IDbConnection connection, int requirementId);
        Task DeleteAllLDAPUsersAndAPGAssociates(IDbConnection connection, int customerId);
        Task<string> QueryDatabaseVersion(IDbConnection connection);
        Task<string> QueryDatabaseEdition(IDbConnection connection);
        Task<decimal> QueryDatabaseSize(IDbConnection connection);
        /// <summary>
        /// Anti-passback positions are queried per site for a set of users. The deletes below
        /// remove them by position, user and site, user alone, customer or site.
        /// </summary>
        Task<IEnumerable<APBUserPosition>> QueryAPBUserPositionInSite(IDbConnection connection, int siteId, IEnumerable<int> userIds);
        /// <summary>
        /// The expiry time is nullable, so a position can be stored with no expiry.
        /// </summary>
        Task InsertAPBUserPosition(IDbConnection connection, APBUserPosition position, DateTime? expiryTime);
        Task UpdateAPBUserPosition(IDbConnection connection, APBUserPosition position);
        Task DeleteAPBUserPosition(IDbConnection connection, APBUserPosition position);
        Task DeleteAPBUserPosition(IDbConnection connection, int userId, int siteId);
        Task DeleteAPBUserPositionByUser(IDbConnection connection, int userId);
        Task DeleteAPBUserPositionByCustomer(IDbConnection connection, int customerId);
        Task DeleteAPBUserPositionBySite(IDbConnection connection, int siteId);
        #endregion

        #endregion



        #region Common Actors Query Entries

        #region Doors
        Task<CameraDeviceReturn> QueryCameraForDoor(IDbConnection connection, int doorId);
        #endregion

        #region Elevators
        Task<CameraDeviceReturn> QueryCameraForElevator(IDbConnection connection, int elevatorId);
        #endregion

        #region Floors
        Task<CameraDeviceReturn> QueryCameraForFloor(IDbConnection connection, int floorId);
        #endregion

        #region Readers
        Task<CameraDeviceReturn> QueryCameraForReader(IDbConnection connection, int readerId);
        #endregion

        #region Core Devices

        #region Card

        /// <summary>
        /// includeUser defaults to false, so callers get the card without its user unless they ask.
        /// The nullable result must be checked when no card matches the site code, number and
        /// partition.
        /// </summary>
        Task<Card?> QueryCard(IDbConnection connection, int siteCode, uint cardNum, int partitionId, bool includeUser = false);
        #endregion

        #region Area

        Task<Area?> QueryAreaBySite(IDbConnection connection, int siteId, int areaNum);
        #endregion

        #region DoorBase

        Task<DoorBase?> QueryDoorByPanel(IDbConnection connection, int panelId, int indexOnPanel);
        #endregion

        #region Customer

        Task<Customer?> QueryCustomer(IDbConnection connection, int customerId);
        #endregion

        #region HardwarePanel

        Task<HardwarePanel?> QueryPanel(IDbConnection connection, int panelId);
        #endregion

        #region Administrator

        Task<Administrator?> QueryAdministrator(IDbConnection connection, int adminId);
        /// <summary>
        /// Both the task result and the sequence are nullable, so callers must handle a null list
        /// as well as an empty one. QueryCards and QueryUnacknowledgedAlerts return the same shape.
        /// </summary>
        Task<IEnumerable<Administrator>?> QueryAdminsitratorsByPartition(IDbConnection connection, int partitionId);
        #endregion

        #region Panel

        /// <summary>
        /// Takes the number of panels supported and returns panel ids.
        /// </summary>
        Task<IEnumerable<int>> QueryLicensedPanels(IDbConnection connection, int numOfPanelsSupported);
        Task UpdateAESKey(IDbConnection connection, int panelId, string key);
        /// <summary>
        /// The IP address is nullable, so connection info can be recorded without one.
        /// </summary>
        Task UpdatePanelConnectionInfo(IDbConnection connection, int panelId, DateTime connectTime, string firmwareVersion, bool firmwareOutOfDate, string? ipAddress);
        #endregion

        #region Site
        Task<Site?> QuerySite(IDbConnection connection, int siteId);
        #endregion

        #region User and Card

        Task<IEnumerable<Card>?> QueryCards(IDbConnection connection, int userId);
        Task<User?> QueryUser(IDbConnection connection, int userId);
        #endregion

        #region Panels, Floors, Elevators, Outputs
        Task<string?> QueryCrisisLevelName(IDbConnection connection, int panelId, int level);
        /// <summary>
        /// Looks a panel up by MAC address. includeDeleted lets the caller choose whether deleted
        /// panels count as a match.
        /// </summary>
        Task<HardwarePanel?> QueryPanelWithMac(IDbConnection connection, string macAddress, bool includeDeleted);

        #region Elevators
        /// <summary>
        /// Floors, elevators and panel outputs are located by panel plus indexes on that panel, not
        /// by their own ids.
        /// </summary>
        Task<Floor?> QueryFloor(IDbConnection connection, int panelId, int expanderIndex, int relayIndex);

        Task<PanelRelayConfiguration?> QueryPanelOutput(IDbConnection connection, int panelId, int indexOnPanel);
        #endregion

        #region Inputs
        Task<PanelInputConfiguration?> QueryPanelInput(IDbConnection connection, int panelId, int indexOnPanel);
        #endregion
        #endregion

        #region Elevators
        /// <summary>
        /// Takes both the panel id and the reader id, as does QueryDoorByReader below.
        /// </summary>
        Task<Elevator?> QueryElevatorByReader(IDbConnection connection, int panelId, int readerId);

        Task<Elevator?> QueryElevator(IDbConnection connection, int panelId, int expanderIndex, int relayIndex);
        #endregion
        #region Readers
        Task<DoorBase?> QueryDoorByReader(IDbConnection connection, int panelId, int readerId);

        Task<Reader?> QueryReader(IDbConnection connection, int readerId);

        #endregion
        #region Doors

        Task<DoorBase?> QueryMonitoredDoorForInput(IDbConnection connection, int inputId);
        #endregion
        #region Alert

        Task<IEnumerable<long>?> QueryUnacknowledgedAlerts(DbConnection dbConnection, int administratorId);
        /// <summary>
        /// Takes a set of partitions in addition to the administrator, while the list query above
        /// takes only the administrator.
        /// </summary>
        Task<int> QueryUnacknowledgedAlertsCount(DbConnection dbConnection, int administratorId, IEnumerable<int> partitions);
        Task<IEnumerable<AlertAcknowledger>?> QueryAlertAcknowledgersList(DbConnection connection, long notificationId);
        #endregion

        #endregion
        #endregion

        #region Data Purge Operations


        #region Card Specific Operations

        Task DeleteLdapCardsWithNoUsers(DbConnection dbConnection);
        Task PurgeOldHolidays(IDbConnection connection, DateTime date);
        Task PurgeOldOTRs(IDbConnection connection, DateTime date);
        #endregion

        #region Data Purge Operations

        /// <summary>
        /// The three notification queries return long ids, the same type as
        /// InsertStoredNotification returns. They select by age cutoff, by stored expiry, or by a
        /// count.
        /// </summary>
        Task<IEnumerable<long>> QueryNotificationsByAge(IDbConnection connection, DateTime cutoffDate);
        Task<IEnumerable<long>> QueryNotificationsByExpiresOn(IDbConnection connection);
        Task<IEnumerable<long>> QueryNotificationsByCutoff(IDbConnection connection, long count);
        Task PurgeAdminActivityByAge(IDbConnection connection, DateTime cutoffDate);
        /// <summary>
        /// Snapshots are identified by Guid, unlike notifications.
        /// </summary>
        Task<IEnumerable<Guid>> QueryExpiredSnapshots(IDbConnection connection);
        #endregion


        #endregion

        #region Temp User Processing 

        /// <summary>
        /// Both bounds default to null, so a caller may pass no time window, a start only, an end
        /// only, or both.
        /// </summary>
        Task<IEnumerable<TempUserEntry>> QueryTempUser(IDbConnection connection, int userId, DateTime? startTime = null, DateTime? endTime = null);

        #endregion

        #region Card and User Operations
        /// <summary>
        /// Both updates take an id and the scan time supplied by the caller, so one scan can stamp
        /// both with the same value.
        /// </summary>
        Task UpdateLastAccessGranted(IDbConnection connection, int id, DateTime timeOfScan);
        Task UpdateLastCardSwiped(IDbConnection connection, int id, DateTime timeOfScan);
        #endregion

        #region Card Specific Operations

        /// <summary>
        /// QueryInactiveCards takes the same date parameter. A caller can therefore list the cards
        /// first and then purge with the same date so both cover the same set.
        /// </summary>
        Task PurgeInactiveCards(IDbConnection connection, DateTime date);
        Task<IEnumerable<Card>> QueryInactiveCards(IDbConnection connection, DateTime date);
        #endregion

        #region Temp User Processing
        Task<IEnumerable<TempUserEntry>> QueryDuplicatePINUsers(IDbConnection connection, int panelId);
        #endregion


        #region Mobile Admin Based Management

        Task<string?> QueryPushTokenForAdmin(IDbConnection connection, int adminId);
        /// <summary>
        /// The element type is nullable, so the sequence may hold null entries alongside tokens,
        /// and callers must skip them.
        /// </summary>
        Task<IEnumerable<string?>> QueryPushTokensForAllAdmins(IDbConnection connection, int partitionId);
        #endregion

        #endregion
    }

}
