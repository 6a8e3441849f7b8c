/*
 * Runs the program's SQL Server reads and writes through Dapper on a connection the caller
 * supplies. Most methods take statement text from a member of SQL and bind values as named
 * parameters from an anonymous object, while the later methods carry inline statements with quoted
 * identifiers. Id lists reach the database in three forms: formatted into the text with
 * string.Format, joined into one text parameter, or expanded by Dapper from a list parameter. Each
 * statement's placeholders must match the form its method sends. The panel download methods join
 * many statements into one batch that is read back in order, and the class holds no instance
 * state.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Database;
using ProtectorNet.Db;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Alerts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace ProtectorNet.Database.SQL.MSSQL
{
	/// <summary>
	/// Implements IDatabaseOperations for SQL Server using Dapper over the caller's open
	/// connection. No method opens, closes or disposes the connection, and none starts a
	/// transaction, so a caller that needs several calls to succeed or fail together must provide
	/// the transaction itself.
	/// </summary>
	public class MSSQLDatabaseOperations : IDatabaseOperations
	{
		public async Task GrantSMUserDatabasePermissions(IDbConnection connection, string smUser, string connectionString)
		{
			// The System Manager account is a Windows or SQL login; grantsmuserpermissions makes it a
			// user of this database with the rights the System Manager needs.
			await connection.ExecuteAsync(SQL.grantsmuserpermissions, new { smuser = smUser });
		}

		/// <summary>
		/// A null list makes string.Join throw ArgumentNullException before any SQL runs. An empty
		/// list leaves its placeholder as empty text, so for users [3,8] and no groups, {0} becomes
		/// "3,8" and {1} becomes "".
		/// </summary>
		public async Task DeleteUsersFromAPGByAPGIdAndUserId(IDbConnection connection, IEnumerable<int> userIds, IEnumerable<int> groupIds)
		{
			var sql = SQL.deleteusersfromapgbyapgidanduserid;
			// Both id lists are joined into comma-separated text and placed into the statement's
			// {0} (users) and {1} (groups) placeholders. For example [3,8] becomes "3,8".
			await connection.ExecuteAsync(string.Format(sql, string.Join(",", userIds), string.Join(",", groupIds)));
		}

		/// <summary>
		/// ExecuteAsync reports how many rows were affected, but that count is not returned.
		/// Clearing a group that has no members, or an id that does not exist, therefore finishes
		/// without any error.
		/// </summary>
		public async Task DeleteUsersFromAPGByAPGId(IDbConnection connection, int accessGroupId)
		{
			var sql = SQL.deleteusersfromapgbyapgid;
			await connection.ExecuteAsync(sql, new { apgid = accessGroupId });
		}

		/// <summary>
		/// Guid.ToString() gives the 36-character hyphenated lower-case form, so every quoted item
		/// has the same shape. An empty list leaves the placeholder as empty text.
		/// </summary>
		public async Task DeletUsersFromGroupsByGroupLdapId(IDbConnection connection, IEnumerable<Guid> ldapIds)
		{
			var sql = SQL.deleteusersfromgroupsbyldapid;
			// Each Guid is wrapped in single quotes so the statement receives a list of string
			// literals, such as 'a…','b…'.
			await connection.ExecuteAsync(string.Format(sql, string.Join(",", ldapIds.Select(a => "'" + a.ToString() + "'"))));
		}

		public async Task DeleteUsersByLdapId(IDbConnection connection, DateTime deleteDate, IEnumerable<Guid> ldapIds)
		{
			var deleteUsersSQL = SQL.deleteusersbyldapid;
			// Users are deleted first, then their cards, using the same date and the same quoted
			// id list.
			await connection.ExecuteAsync(string.Format(deleteUsersSQL, deleteDate, string.Join(",", ldapIds.Select(a => "'" + a.ToString() + "'"))), new { deletedate = deleteDate });

			// The card statement runs only after the user statement has completed. If the first
			// call throws, no cards are touched.
			var deleteCardsSQL = SQL.deletecardsbyldapid;
			await connection.ExecuteAsync(string.Format(deleteCardsSQL, deleteDate, string.Join(",", ldapIds.Select(a => "'" + a.ToString() + "'"))), new { deletedate = deleteDate });
		}

		/// <summary>
		/// Both ids are bound, so only this one user's link to this one partition is targeted.
		/// Other partitions of the user are left alone.
		/// </summary>
		public async Task DeleteUserFromPartition(IDbConnection connection, int userId, int partitionId)
		{
			var sql = SQL.deleteuserfrompartition;
			await connection.ExecuteAsync(sql, new { userid = userId, partitionid = partitionId });
		}

		public async Task DeleteMapObjectsByInput(IDbConnection connection, int inputId)
		{
			var sql = SQL.deletemapobjectsbyinput;
			await connection.ExecuteAsync(sql, new { id = inputId });
		}

		public async Task DeleteMapObjectsByArea(IDbConnection connection, int areaId)
		{
			var sql = SQL.deletemapobjectsbyarea;
			await connection.ExecuteAsync(sql, new { id = areaId });
		}

		public async Task DeleteMapObjectsByCamera(IDbConnection connection, int cameraId)
		{
			var sql = SQL.deletemapobjectsbycamera;
			await connection.ExecuteAsync(sql, new { id = cameraId });
		}

		public async Task DeleteMapObjectsByOutput(IDbConnection connection, int outputId)
		{
			var sql = SQL.deletemapobjectsbyoutput;
			await connection.ExecuteAsync(sql, new { id = outputId });
		}

		public async Task DeleteMapObjectsByDoor(IDbConnection connection, int doorId)
		{
			var sql = SQL.deletemapobjectsbydoor;
			await connection.ExecuteAsync(sql, new { id = doorId });
		}

		public async Task DeleteMapObjectsByFloor(IDbConnection connection, int floorId)
		{
			var sql = SQL.deletemapobjectsbyfloor;
			await connection.ExecuteAsync(sql, new { id = floorId });
		}

		/// <summary>
		/// Draws random PINs and asks the database whether each one is taken. It stops at the first
		/// free PIN and returns 0 after 1000 taken draws.
		/// </summary>
		public async Task<long> QueryUnusedPin(IDbConnection connection, int minVal, int maxVal)
		{
			// The loop makes at most 1000 database round trips. On a nearly full range, almost all
			// of these may run before the method gives up.
			for (var attempt = 0; attempt < 1000; attempt++)
			{
				// RandomNumberGenerator.GetInt32 excludes its upper bound, so maxVal itself is
				// never returned. When minVal is not below maxVal, every attempt tries minVal.
				var pin = minVal < maxVal ? RandomNumberGenerator.GetInt32(minVal, maxVal) : minVal;
				// QueryFirstOrDefault<int> yields 0 when the statement returns no row, so an empty
				// result counts as free in the same way as an explicit 0. Any other first value
				// counts as taken, and a new number is drawn.
				var inUse = await connection.QueryFirstOrDefaultAsync<int>(SQL.qfindunusedpin, new { pin });
				if (inUse == 0)
					return pin;
			}

			return 0;
		}

		/// <summary>
		/// Works like QueryUnusedPin, but the card number is checked within a site code. It returns
		/// 0 after 1000 attempts that all hit a card already in use.
		/// </summary>
		public async Task<uint> QueryUnusedCard(IDbConnection connection, int siteCode, int minVal, int maxVal)
		{
			// The card number is drawn in the same way as the PIN. Because the range's upper bound
			// is exclusive, a range of 100 to 101 can only ever yield 100.
			for (var attempt = 0; attempt < 1000; attempt++)
			{
				var cardNum = minVal < maxVal ? RandomNumberGenerator.GetInt32(minVal, maxVal) : minVal;
				// Site code and card number are checked together. For example, card 500 already
				// used under site code 12 still counts as free under site code 13.
				var inUse = await connection.QueryFirstOrDefaultAsync<int>(SQL.qfindunusedcard, new { sitecode = siteCode, cardnumber = cardNum });
				if (inUse == 0)
					return (uint)cardNum;
			}

			return 0;
		}

		public async Task DeleteAccessPrivilegeGroupUsers(IDbConnection connection, int accessGroupId)
		{
			var sql = SQL.deleteaccessprivilegegroupusers;
			await connection.ExecuteAsync(sql, new { apgid = accessGroupId });
		}

		/// <summary>
		/// This method and the three configuration queries after it share one pattern. The
		/// partition ids are joined into placeholder {0} and the statement runs with no bound
		/// parameters, so [1,2] is written as "1,2" and an empty list leaves {0} empty.
		/// </summary>
		public async Task<IEnumerable<ElevatorConfigurationEntry>> QueryElevatorConfiguration(IDbConnection connection, IEnumerable<int> partitionIds)
		{
			var sql = SQL.velevatorconfiguration;
			return await connection.QueryAsync<ElevatorConfigurationEntry>(string.Format(sql, string.Join(",", partitionIds)));
		}

		public async Task<IEnumerable<DoorConfigurationEntry>> QueryDoorConfiguration(IDbConnection connection, IEnumerable<int> partitionIds)
		{
			var sql = SQL.vdoorconfiguration;
			return await connection.QueryAsync<DoorConfigurationEntry>(string.Format(sql, string.Join(",", partitionIds)));
		}

		public async Task<IEnumerable<InputConfigurationEntry>> QueryInputConfiguration(IDbConnection connection, IEnumerable<int> partitionIds)
		{
			var sql = SQL.vinputconfiguration;
			return await connection.QueryAsync<InputConfigurationEntry>(string.Format(sql, string.Join(",", partitionIds)));
		}

		public async Task<IEnumerable<OutputConfigurationEntry>> QueryOutputConfiguration(IDbConnection connection, IEnumerable<int> partitionIds)
		{
			var sql = SQL.voutputconfiguration;
			return await connection.QueryAsync<OutputConfigurationEntry>(string.Format(sql, string.Join(",", partitionIds)));
		}

		/// <summary>
		/// All three values are formatted into the statement text, and nothing is bound. The area
		/// ids fill {1}, for example [4,9] as "4,9", and customFieldId fills {2} as plain decimal
		/// text. The DateTime's clock value is written as it stands, with no conversion between
		/// time zones.
		/// </summary>
		public async Task<IEnumerable<MusterReportEntry>> QueryMuster(IDbConnection connection, DateTime startTime, IEnumerable<int> areaIds, int customFieldId)
		{
			var sql = SQL.vmusterreport;
			// The start time is written as ISO text with milliseconds and no offset. For example
			// 2:05:09.5 PM on a given day is written as yyyy-MM-ddT14:05:09.500.
			return await connection.QueryAsync<MusterReportEntry>(string.Format(sql, startTime.ToString("yyyy-MM-ddTHH:mm:ss.fff"), string.Join(",", areaIds), customFieldId));
		}

		/// <summary>
		/// Because the target type is a nullable DateTime, a database with no row returns null
		/// rather than DateTime.MinValue.
		/// </summary>
		public async Task<DateTime?> QueryLastDatabaseBackup(IDbConnection connection, string dbName)
		{
			return await connection.QueryFirstOrDefaultAsync<DateTime?>(SQL.QueryLastDatabaseBackup, new { dbname = dbName });
		}

		/// <summary>
		/// When both reader lists are empty, each parameter becomes ",,". allowOvernight is bound
		/// as a bool, together with the start and end times.
		/// </summary>
		public async Task<IEnumerable<UserTimeTrackingSqlEntry>> UserTimeTracking(IDbConnection connection, DateTime startTime, DateTime endTime, IEnumerable<int> inReaderIds, IEnumerable<int> outReaderIds, bool allowOvernight)
		{
			var sql = SQL.rusertimetracking;
			// Both reader lists are wrapped in leading and trailing commas, so every id has a
			// delimiter on each side. For example [3,7] becomes ",3,7,".
			return await connection.QueryAsync<UserTimeTrackingSqlEntry>(sql, new { starttime = startTime, endtime = endTime, inreaderids = "," + string.Join(",", inReaderIds) + ",", outreaderids = "," + string.Join(",", outReaderIds) + ",", allowovernight = allowOvernight });
		}

		/// <summary>
		/// This overload uses a separate statement that receives no reader parameters at all, only
		/// the time range and the overnight flag.
		/// </summary>
		public async Task<IEnumerable<UserTimeTrackingSqlEntry>> UserTimeTracking(IDbConnection connection, DateTime startTime, DateTime endTime, bool allowOvernight)
		{
			var sql = SQL.rusertimetracking_noreaders;
			return await connection.QueryAsync<UserTimeTrackingSqlEntry>(sql, new { starttime = startTime, endtime = endTime, allowovernight = allowOvernight });
		}

		/// <summary>
		/// The administrator id and the partition id are both bound. Only the statement decides how
		/// they combine.
		/// </summary>
		public async Task<IEnumerable<AdministratorPushSubscription>> QueryPushSubscriptionsByAdministrator(IDbConnection connection, int partitionId, int adminId)
		{
			var sql = SQL.querypushsubscriptionsbyadministrator;
			return await connection.QueryAsync<AdministratorPushSubscription>(sql, new { adminid = adminId, partitionid = partitionId });
		}

		public async Task<IEnumerable<AdministratorPushSubscription>> QueryPushSubscriptions(IDbConnection connection, int partitionId)
		{
			var sql = SQL.querypushsubscriptions;
			return await connection.QueryAsync<AdministratorPushSubscription>(sql, new { partitionid = partitionId });
		}

		public async Task<IEnumerable<int>> QueryWebPushAdministrators(IDbConnection connection, int partitionId)
		{
			var sql = SQL.querywebpushadministrators;
			return await connection.QueryAsync<int>(sql, new { partitionid = partitionId });
		}

		/// <summary>
		/// Returns null when no subscription has the given id, because the first-or-default query
		/// maps a missing row to the type's default value.
		/// </summary>
		public async Task<AdministratorPushSubscription> QueryPushSubscription(IDbConnection connection, int subscriptionId)
		{
			var sql = SQL.querypushsubscription;
			return await connection.QueryFirstOrDefaultAsync<AdministratorPushSubscription>(sql, new { id = subscriptionId });
		}

		public async Task DeletePushSubscription(IDbConnection connection, int adminId, int subscriptionId)
		{
			var sql = SQL.deletepushsubscription;
			await connection.ExecuteAsync(sql, new { id = subscriptionId });
		}

		/// <summary>
		/// Only the customer id is bound, so the statement's scope is set entirely by its text and
		/// that one value.
		/// </summary>
		public async Task DeleteAllLDAPUsersAndAPGAssociates(IDbConnection connection, int customerId)
		{
			var sql = SQL.sremoveallldapusersandapgassociations;
			await connection.ExecuteAsync(sql, new { customerid = customerId });
		}

		/// <summary>
		/// No parameters are sent, so this statement acts on every matching row in the database
		/// rather than on one customer.
		/// </summary>
		public async Task DeleteLdapUsersWithNoGroups(IDbConnection connection)
		{
			var sql = SQL.ccleanupldapuserswithnogroups;
			await connection.ExecuteAsync(sql);
		}

		/// <summary>
		/// The select and the delete below use separate statements on separate calls. Rows may
		/// change between the two calls unless the caller holds a transaction across both.
		/// </summary>
		public async Task<IEnumerable<int>> SelectLdapUsersWithNoAPG(IDbConnection connection)
		{
			var sql = SQL.selectldapuserswithnoapg;
			return await connection.QueryAsync<int>(sql);
		}

		public async Task DeleteLdapUsersWithNoAPG(IDbConnection connection)
		{
			var sql = SQL.deleteldapuserswithnoapg;
			await connection.ExecuteAsync(sql);
		}

		public async Task DeleteCardsByUserIds(IDbConnection connection, IEnumerable<int> userIds)
		{
			var sql = SQL.deletecardsbyuserid;
			// All user ids are sent as one text parameter, such as "4,9", not as separate values.
			await connection.ExecuteAsync(sql, new { ids = string.Join(",", userIds) });
		}

		/// <summary>
		/// Neither conflict-flagging method takes parameters. They can run in either order, since
		/// neither one reads the other's result here.
		/// </summary>
		public async Task UpdateUsersWithLdapConflicts(IDbConnection connection)
		{
			var sql = SQL.sflaguserswithconflicts;
			await connection.ExecuteAsync(sql);
		}

		public async Task UpdateCardsWithLdapConflicts(IDbConnection connection)
		{
			var sql = SQL.sflagcardswithconflicts;
			await connection.ExecuteAsync(sql);
		}

		public async Task<Dapper.SqlMapper.GridReader> QueryODMPanelTables(IDbConnection connection, int panelId)
		{
			// The order of these statements sets the order of the result sets in the returned
			// GridReader. The caller must read the grids in exactly this order, so any reordering
			// here has to be made there too.
			var sql = String.Join(Environment.NewLine,
				SQL.dtgetdoorholidaytimezoneconfig,
				SQL.dtgetdoortimezoneconfig,
				SQL.dtgetuserholidaytimezoneconfig,
				SQL.dtgetusertimezoneconfig,
				SQL.dtgetdoorholidaygroupconfig,
				SQL.dtgetuserholidaygroupconfig,
				SQL.dtgetioconfig,
				SQL.dtgetreaderconfig,
				SQL.dtgetdoorconfig,
				SQL.dtgetuserconfig.Replace("@PanelId", panelId.ToString()).Replace("@SupportsActions", "0"),
				SQL.dtgetdoorotrtimezoneconfig,
				SQL.dtgetpanelconfig);
			// Passes a command timeout of 0, which SqlClient treats as no timeout. Because the
			// GridReader stays tied to the open connection, the caller must read every grid and
			// dispose the reader before using the connection again.
			return await connection.QueryMultipleAsync(sql, new { panelId = panelId, type = 0 }, null, 0);
		}

		/// <summary>
		/// The IO batch has eight statements, ending with the panel configuration. None of them has
		/// values written into its text, so panel id and type 0 reach every statement only as bound
		/// parameters.
		/// </summary>
		public async Task<Dapper.SqlMapper.GridReader> QueryODMIOPanelTables(IDbConnection connection, int panelId)
		{
			var sql = String.Join(Environment.NewLine,
				SQL.dtgetioinputholidaytimezone,
				SQL.dtgetiooutputholidaytimezone,
				SQL.dtgetioinputconfig,
				SQL.dtgetiorelayconfig,
				SQL.dtgetinputtimezoneconfig,
				SQL.dtgetoutputtimezoneconfig,
				SQL.dtgetioholidaygroupconfig,
				SQL.dtgetpanelconfig
				);

			// A command timeout of 0 is used here as well, so a slow batch waits for as long as
			// the server takes.
			return await connection.QueryMultipleAsync(sql, new { panelId = panelId, type = 0 }, null, 0);
		}
		/// <summary>
		/// The elevator batch has nine statements. Its first, the elevator user statement, gets the
		/// panel id and SupportsActions 0 written into its text, and its last returns the panel
		/// configuration.
		/// </summary>
		public async Task<Dapper.SqlMapper.GridReader> QueryODMElevatorPanelTables(IDbConnection connection, int panelId)
		{
			var sql = String.Join(Environment.NewLine,
				SQL.dtgetelevatoruserconfig.Replace("@PanelId", panelId.ToString()).Replace("@SupportsActions", "0"),
				SQL.dtgetelevatorusertimezoneconfig,
				SQL.dtgetelevatoruserholidaygroupconfig,
				SQL.dtgetelevatoruserholidaytimezoneconfig,
				SQL.dtgetfloortimezoneconfig,
				SQL.dtgetfloorholidaygroupconfig,
				SQL.dtgetfloorholidaytimezoneconfig,
				SQL.dtgetfloorotrtimezoneconfig,
				SQL.dtgetpanelconfig);

			return await connection.QueryMultipleAsync(sql, new { panelId = panelId, type = 0 }, null, 0);
		}

		/// <summary>
		/// The batch has ten statements, and the panel configuration comes seventh, not last as in
		/// the ODM IO batch. A reader of this grid set must therefore take the panel grid after the
		/// two time zone grids.
		/// </summary>
		public async Task<Dapper.SqlMapper.GridReader> QueryPRSIOPanelTables(IDbConnection connection, int panelId)
		{
			var sql = String.Join(Environment.NewLine,
				SQL.dtgetioinputholidaytimezone,
				SQL.dtgetiooutputholidaytimezone,
				SQL.dtgetprsioinputconfig,
				SQL.dtgetprsiorelayconfig,
				SQL.dtgetinputtimezoneconfig,
				SQL.dtgetoutputtimezoneconfig,
				SQL.dtgetpanelconfig,
				SQL.dtgetumanageddoorconfig,
				SQL.dtgetprsinputholidaygroupconfig,
				SQL.dtgetprsoutputholidaygroupconfig
				);

			return await connection.QueryMultipleAsync(sql, new { panelId = panelId, type = 0 }, null, 0);
		}

		/// <summary>
		/// The batch has nineteen statements, with the elevator user statement first, carrying
		/// SupportsActions 1 in its text, and the user panel actions last. A grid added or removed
		/// here shifts the position of every later grid the caller reads.
		/// </summary>
		public async Task<Dapper.SqlMapper.GridReader> QueryPRSElevatorPanelTables(IDbConnection connection, int panelId)
		{
			var sql = String.Join(Environment.NewLine,
				SQL.dtgetelevatoruserconfig.Replace("@PanelId", panelId.ToString()).Replace("@SupportsActions", "1"),
				SQL.dtgetelevatorusertimezoneconfig,
				SQL.dtgetelevatoruserholidaygroupconfig,
				SQL.dtgetelevatoruserholidaytimezoneconfig,
				SQL.dtgetioinputholidaytimezone,
				SQL.dtgetiooutputholidaytimezone,
				SQL.dtgetprsioinputconfig,
				SQL.dtgetprsiorelayconfig,
				SQL.dtgetinputtimezoneconfig,
				SQL.dtgetoutputtimezoneconfig,
				SQL.dtgetfloortimezoneconfig,
				SQL.dtgetfloorholidaytimezoneconfig,
				SQL.dtgetfloorotrtimezoneconfig,
				SQL.dtgetpanelconfig,
				SQL.dtgetreaderconfig,
				SQL.dtgetprsinputholidaygroupconfig,
				SQL.dtgetprsoutputholidaygroupconfig,
				SQL.dtgetfloorholidaygroupconfig,
				SQL.dtgetuserpanelactions);

			// type is 1 here and 0 in the ODM builders. This value is sent as a bound parameter to
			// every statement in the batch.
			return await connection.QueryMultipleAsync(sql, new { panelId = panelId, type = 1 }, null, 0);
		}

		/// <summary>
		/// The batch has twenty statements. The user statement comes tenth with SupportsActions 1
		/// written in, and the user panel actions come last. The panel configuration is the fifth
		/// grid here, while it is the twelfth grid in the ODM door batch.
		/// </summary>
		public async Task<Dapper.SqlMapper.GridReader> QueryPRSDoorPanelTables(IDbConnection connection, int panelId)
		{
			var sql = String.Join(Environment.NewLine,
				SQL.dtgetdoorholidaytimezoneconfig,
				SQL.dtgetdoortimezoneconfig,
				SQL.dtgetinputtimezoneconfig,
				SQL.dtgetoutputtimezoneconfig,
				SQL.dtgetpanelconfig,
				SQL.dtgetdoorotrtimezoneconfig,
				SQL.dtgetuserholidaytimezoneconfig,
				SQL.dtgetusertimezoneconfig,
				SQL.dtgetuserholidaygroupconfig, 
				SQL.dtgetuserconfig.Replace("@PanelId", panelId.ToString()).Replace("@SupportsActions", "1"),
				SQL.dtgetprsioinputconfig,
				SQL.dtgetprsiorelayconfig,
				SQL.dtgetreaderconfig,
				SQL.dtgetdoorconfig,
				SQL.dtgetioinputholidaytimezone,
				SQL.dtgetiooutputholidaytimezone,
				SQL.dtgetprsdoorholidaygroupconfig,
				SQL.dtgetprsinputholidaygroupconfig,
				SQL.dtgetprsoutputholidaygroupconfig,
				SQL.dtgetuserpanelactions);

			return await connection.QueryMultipleAsync(sql, new { panelId = panelId, type = 1 }, null, 0);
		}

		/// <summary>
		/// The returned long is the first column of the first row the statement yields, or 0 when
		/// it yields none. A null expiresOn is bound as a database null.
		/// </summary>
		public async Task<long> InsertStoredNotification(IDbConnection connection, DateTime utcTime, DateTime localTime, DateTime? expiresOn, DateTime storedOn, string stateType, string stateVal, int partitionId, int customerId, bool requiresAck, Guid uniqueId)
		{
			var sql = SQL.insertstorednotification;
			// reportingday is the UTC calendar date of the event, not the local one. For example,
			// 23:30 local time at UTC-5 is 04:30 UTC, so the event is filed under the following
			// day.
			return await connection.QueryFirstOrDefaultAsync<long>(sql, new { utctime = utcTime, localtime = localTime, expireson = expiresOn, storedon = storedOn, reportingday = utcTime.Date, statetype = stateType, stateval = stateVal, partitionid = partitionId, customerid = customerId, requiresack = requiresAck, uniqueid = uniqueId }, null, 0);
		}

		/// <summary>
		/// cameraTime is bound as text and is not parsed here, so whatever string the caller passes
		/// is what gets stored.
		/// </summary>
		public async Task InsertCameraNotification(IDbConnection connection, long notificationId, string cameraDevice, string cameraTime, bool hasSnapshot)
		{
			var sql = SQL.insertcameranotification;
			await connection.ExecuteAsync(sql, new { id = notificationId, cameradevice = cameraDevice, cameratime = cameraTime, hassnapshot = hasSnapshot }, null, 0);
		}

		public async Task InsertDoorNotification(IDbConnection connection, long notificationId, int actorId)
		{
			var sql = SQL.insertdoornotification;
			await connection.ExecuteAsync(sql, new { id = notificationId, actorid = actorId }, null, 0);
		}

		public async Task InsertPanelNotification(IDbConnection connection, long notificationId, int actorId)
		{
			var sql = SQL.insertpanelnotification;
			await connection.ExecuteAsync(sql, new { id = notificationId, actorid = actorId }, null, 0);
		}

		public async Task InsertFloorNotification(IDbConnection connection, long notificationId, int actorId)
		{
			var sql = SQL.insertfloornotification;
			await connection.ExecuteAsync(sql, new { id = notificationId, actorid = actorId }, null, 0);
		}

		public async Task InsertElevatorNotification(IDbConnection connection, long notificationId, int actorId)
		{
			var sql = SQL.insertelevatornotification;
			await connection.ExecuteAsync(sql, new { id = notificationId, actorid = actorId }, null, 0);
		}

		public async Task InsertInputNotification(IDbConnection connection, long notificationId, int actorId)
		{
			var sql = SQL.insertinputnotification;
			await connection.ExecuteAsync(sql, new { id = notificationId, actorid = actorId }, null, 0);
		}

		public async Task InsertOutputNotification(IDbConnection connection, long notificationId, int actorId)
		{
			var sql = SQL.insertoutputnotification;
			await connection.ExecuteAsync(sql, new { id = notificationId, actorid = actorId }, null, 0);
		}

		public async Task InsertActionPlanNotification(IDbConnection connection, long notificationId, int actorId)
		{
			var sql = SQL.insertactionplannotification;
			await connection.ExecuteAsync(sql, new { id = notificationId, actorid = actorId }, null, 0);
		}

		public async Task InsertCardNotification(IDbConnection connection, long notificationId, int actorId)
		{
			var sql = SQL.insertcardnotification;
			await connection.ExecuteAsync(sql, new { id = notificationId, actorid = actorId }, null, 0);
		}

		public async Task InsertReaderNotification(IDbConnection connection, long notificationId, int actorId)
		{
			var sql = SQL.insertreadernotification;
			await connection.ExecuteAsync(sql, new { id = notificationId, actorid = actorId }, null, 0);
		}

		public async Task InsertUserNotification(IDbConnection connection, long notificationId, int actorId)
		{
			var sql = SQL.insertusernotification;
			await connection.ExecuteAsync(sql, new { id = notificationId, actorid = actorId }, null, 0);
		}

		public async Task InsertAreaNotification(IDbConnection connection, long notificationId, int actorId)
		{
			var sql = SQL.insertareanotification;
			await connection.ExecuteAsync(sql, new { id = notificationId, actorid = actorId }, null, 0);
		}

		/// <summary>
		/// The message is bound as a string parameter, so its content is never written into the
		/// statement text.
		/// </summary>
		public async Task InsertMessageNotification(IDbConnection connection, long notificationId, string message)
		{
			var sql = SQL.insertmessagenotification;
			await connection.ExecuteAsync(sql, new { id = notificationId, message = message }, null, 0);
		}

		public async Task InsertAlertNotification(IDbConnection connection, long notificationId, CommonActors.IAlertRule alertRule, DateTime? expiresOn)
		{
			var sql = SQL.insertalertnotification;
			// RuleId must hold a decimal integer string, because int.Parse throws a
			// FormatException otherwise. The notification row is always stored with permission
			// "*".
			await connection.ExecuteAsync(sql, new { id = notificationId, rule = int.Parse(alertRule.RuleId), expireson = expiresOn, permission = "*" }, null, 0);

			// Requirements are inserted one at a time after the alert row. If one insert fails,
			// the rows written before it remain unless the caller's transaction rolls them back.
			foreach (var requirement in alertRule.Requirements)
			{
				// The requirement statement is fetched again on every pass, and it is sent without
				// a timeout argument, so the connection's default command timeout applies. This
				// differs from the alert row above.
				sql = SQL.insertalertrequirement;
				// Priority is sent as its underlying integer. When Requirements is empty, only the
				// alert row is written.
				await connection.ExecuteAsync(sql, new { notiId = notificationId, adminId = requirement.AdministratorId, rgId = requirement.RuleGroupId, permission = requirement.Permission, priority = (int)requirement.Priority });
			}
		}

		public async Task InsertAlarmPartitionNotification(IDbConnection connection, long notificationId, int actorId)
		{
			var sql = SQL.insertalarmpartitionnotification;
			await connection.ExecuteAsync(sql, new { id = notificationId, actorid = actorId }, null, 0);
		}

		public async Task InsertAlarmZoneNotification(IDbConnection connection, long notificationId, int actorId)
		{
			var sql = SQL.insertalarmzonenotification;
			await connection.ExecuteAsync(sql, new { id = notificationId, actorid = actorId }, null, 0);
		}

		/// <summary>
		/// Removes one requirement row by its own id. The alert notification it belongs to is not
		/// touched by this call.
		/// </summary>
		public async Task DeleteAlertRequirement(IDbConnection connection, int requirementId)
		{
			var sql = SQL.deletealertrequirement;
			await connection.ExecuteAsync(sql, new { id = requirementId });
		}

		/// <summary>
		/// Both the version query and the edition query return null when the statement yields no
		/// row.
		/// </summary>
		public async Task<string> QueryDatabaseVersion(IDbConnection connection)
		{
			var sql = SQL.QueryDatabaseVersion;
			return await connection.QueryFirstOrDefaultAsync<string>(sql);
		}

		public async Task<string> QueryDatabaseEdition(IDbConnection connection)
		{
			return await connection.QueryFirstOrDefaultAsync<string>(SQL.QueryDatabaseEdition);
		}

		public async Task<decimal> QueryDatabaseSize(IDbConnection connection)
		{
			// The database name is placed into the statement text in place of @DbName.
			var sql = SQL.QueryDatabaseSize.Replace("@DbName", connection.Database);
			// A statement with no row yields 0 here, and 0 becomes 0.00. Math.Round on a decimal
			// rounds a midpoint to the even digit, so a size of 2.345 MB is returned as 2.34.
			var size = await connection.QueryFirstOrDefaultAsync<decimal>(sql);
			// Divides twice by 1024 and rounds to two decimals. For example, 5,767,168 becomes
			// 5.50.
			return Math.Round(size / 1024 / 1024, 2);
		}

		public async Task InsertAPBUserPosition(IDbConnection connection, APBUserPosition position, DateTime? expiryTime)
		{
			var sql = SQL.InsertAPBUserPosition;
			await connection.ExecuteAsync(sql, new { userid = position.UserId, areaid = position.AreaId, customerid = position.CustomerId, expiryTime, siteid = position.SiteId, updatedat = position.UpdatedOn, areanumber = position.AreaNumber });
		}

		public async Task UpdateAPBUserPosition(IDbConnection connection, APBUserPosition position)
		{
			var sql = SQL.UpdateAPBUserPosition;
			await connection.ExecuteAsync(sql, new { userid = position.UserId, currentareaid = position.SiteId, areaid = position.AreaId, areanumber = position.AreaNumber, siteid = position.SiteId, updatedat = position.UpdatedOn, expiresAt = position.ExpiresOn });
		}

		public async Task DeleteAPBUserPosition(IDbConnection connection, APBUserPosition position)
		{
			// Matches on the position's UserId and SiteId only.
			await DeleteAPBUserPosition(connection, position.UserId, position.SiteId);
		}

		/// <summary>
		/// Both ids are bound, so one user's position in one site is targeted. Positions of the
		/// same user in other sites stay.
		/// </summary>
		public async Task DeleteAPBUserPosition(IDbConnection connection, int userId, int siteId)
		{
			var sql = SQL.DeleteAPBUserPosition;
			await connection.ExecuteAsync(sql, new { userid = userId, siteid = siteId });
		}

		/// <summary>
		/// DeleteAPBUserPositionByUser, ByCustomer and BySite each bind a single id. This lets a
		/// caller clear one user's, one customer's or one site's positions.
		/// </summary>
		public async Task DeleteAPBUserPositionByUser(IDbConnection connection, int userId)
		{
			var sql = SQL.DeleteAPBUserPositionByUser;
			await connection.ExecuteAsync(sql, new { userId = userId });
		}

		public async Task DeleteAPBUserPositionByCustomer(IDbConnection connection, int customerId)
		{
			var sql = SQL.DeleteAPBUserPositionByCustomer;
			await connection.ExecuteAsync(sql, new { customerid = customerId });
		}

		public async Task DeleteAPBUserPositionBySite(IDbConnection connection, int siteId)
		{
			var sql = SQL.DeleteAPBUserPositionBySite;
			await connection.ExecuteAsync(sql, new { siteid = siteId });
		}

		/// <summary>
		/// The user ids are formatted into placeholder {0}, while the site id is bound. Ids [2,5]
		/// become "2,5", and an empty list leaves {0} empty.
		/// </summary>
		public async Task<IEnumerable<APBUserPosition>> QueryAPBUserPositionInSite(IDbConnection connection, int siteId, IEnumerable<int> userIds)
		{
			var sql = string.Format(SQL.QueryAPBUserPositionInSite, string.Join(",", userIds));
			return await connection.QueryAsync<APBUserPosition>(sql, new { siteid = siteId });
		}

		/// <summary>
		/// Each QueryCameraFor lookup returns null when nothing is linked. When several rows match,
		/// it takes the first one the statement returns.
		/// </summary>
		public async Task<CameraDeviceReturn> QueryCameraForDoor(IDbConnection connection, int doorId)
		{
			var sql = SQL.QueryCameraForDoor;
			return await connection.QueryFirstOrDefaultAsync<CameraDeviceReturn>(sql, new { id = doorId });
		}

		public async Task<CameraDeviceReturn> QueryCameraForElevator(IDbConnection connection, int elevatorId)
		{
			var sql = SQL.QueryCameraForElevator;
			return await connection.QueryFirstOrDefaultAsync<CameraDeviceReturn>(sql, new { id = elevatorId });
		}

		public async Task<CameraDeviceReturn> QueryCameraForFloor(IDbConnection connection, int floorId)
		{
			var sql = SQL.QueryCameraForFloor;
			return await connection.QueryFirstOrDefaultAsync<CameraDeviceReturn>(sql, new { id = floorId });
		}

		public async Task<CameraDeviceReturn> QueryCameraForReader(IDbConnection connection, int readerId)
		{
			var sql = SQL.QueryCameraForReader;
			return await connection.QueryFirstOrDefaultAsync<CameraDeviceReturn>(sql, new { readerId = readerId });
		}

		public async Task<Card> QueryCard(IDbConnection connection, int siteCode, uint cardNum, int partitionId, bool includeUser = false)
		{
			var sql = SQL.QueryCard;
			// Card numbers above int.MaxValue become negative when cast to int. For example
			// 4294967295 is sent as -1. includeUser is not used by this query.
			return await connection.QueryFirstOrDefaultAsync<Card>(sql, new { sitecode = siteCode, cardnumber = (int)cardNum, partitionid = partitionId });
		}

		/// <summary>
		/// The area is found by its number within one site, so the same area number in another site
		/// is not matched.
		/// </summary>
		public async Task<Area> QueryAreaBySite(IDbConnection connection, int siteId, int areaNum)
		{
			var sql = SQL.QueryAreaBySite;
			return await connection.QueryFirstOrDefaultAsync<Area>(sql, new { areanumber = areaNum, siteid = siteId });
		}

		/// <summary>
		/// The panel id is bound under the name controllerId, together with the door's index on
		/// that panel.
		/// </summary>
		public async Task<DoorBase> QueryDoorByPanel(IDbConnection connection, int panelId, int indexOnPanel)
		{
			var sql = SQL.QueryDoor;
			return await connection.QueryFirstOrDefaultAsync<DoorBase>(sql, new { controllerId = panelId, indexonpanel = indexOnPanel });
		}

		/// <summary>
		/// Customer, panel, site and user lookups all return null for an id with no row.
		/// </summary>
		public async Task<Customer> QueryCustomer(IDbConnection connection, int customerId)
		{
			var sql = SQL.QueryCustomer;
			return await connection.QueryFirstOrDefaultAsync<Customer>(sql, new { id = customerId });
		}

		public async Task<HardwarePanel> QueryPanel(IDbConnection connection, int panelId)
		{
			var sql = SQL.QueryPanel;
			return await connection.QueryFirstOrDefaultAsync<HardwarePanel>(sql, new { panelId = panelId });
		}

		public async Task<HardwarePanel> QueryPanelWithMac(IDbConnection connection, string macAddress, bool includeDeleted)
		{
			var sql = includeDeleted ? SQL.QueryPanelWithMacIncludeDeleted : SQL.QueryPanelWithMac;
			// The MAC address is lower-cased before the lookup, so the match ignores the caller's
			// letter case.
			return await connection.QueryFirstOrDefaultAsync<HardwarePanel>(sql, new { macaddress = macAddress.ToLower() });
		}

		public async Task<Site> QuerySite(IDbConnection connection, int siteId)
		{
			var sql = SQL.QuerySite;
			return await connection.QueryFirstOrDefaultAsync<Site>(sql, new { siteid = siteId });
		}

		/// <summary>
		/// Returns every card the statement finds for the user. A user with no cards gives an empty
		/// sequence, not null.
		/// </summary>
		public async Task<IEnumerable<Card>> QueryCards(IDbConnection connection, int userId)
		{
			var sql = SQL.QueryCards;
			return await connection.QueryAsync<Card>(sql, new { userId = userId });
		}

		public async Task<IEnumerable<int>> QueryLicensedPanels(IDbConnection connection, int numOfPanelsSupported)
		{
			var sql = SQL.QueryLicensedPanels;
			return await connection.QueryAsync<int>(sql, new { count = numOfPanelsSupported });
		}

		public async Task UpdateAESKey(IDbConnection connection, int panelId, string key)
		{
			var sql = SQL.UpdatePanelAESKey;
			await connection.ExecuteAsync(sql, new { key = key, id = panelId});
		}

		public async Task UpdatePanelConnectionInfo(IDbConnection connection, int panelId, DateTime connectTime, string firmwareVersion, bool firmwareOutOfDate, string ipAddress)
		{
			var sql = SQL.UpdatePanelConnectionInfo;
			// ToUniversalTime treats Unspecified and Local values as local time and converts them.
			// A Utc value is passed through unchanged.
			await connection.ExecuteAsync(sql, new { firmwareversion = firmwareVersion, lastconnecttime = connectTime.ToUniversalTime(), firmwareoutofdate = firmwareOutOfDate, lastipaddress = ipAddress, id = panelId});
		}

		public async Task<User> QueryUser(IDbConnection connection, int userId)
		{
			var sql = SQL.QueryUser;
			return await connection.QueryFirstOrDefaultAsync<User>(sql, new { userId = userId });
		}

		public async Task<string> QueryCrisisLevelName(IDbConnection connection, int panelId, int level)
		{
			var sql = SQL.QueryCrisisLevelName;
			// QuerySingleOrDefault throws if the query returns more than one row. The First
			// variants used elsewhere take the first row instead.
			return await connection.QuerySingleOrDefaultAsync<string>(sql, new { panelId = panelId, level = level });
		}

		/// <summary>
		/// A floor is located by three values together: its panel, its expander index and its relay
		/// index. Like the other single-or-default lookups below, it gives null when no row
		/// matches.
		/// </summary>
		public async Task<Floor> QueryFloor(IDbConnection connection, int panelId, int expanderIndex, int relayIndex)
		{
			var sql = SQL.QueryFloor;
			return await connection.QuerySingleOrDefaultAsync<Floor>(sql, new { panelid = panelId, expanderindex = expanderIndex, relayindex = relayIndex });
		}

		public async Task<PanelRelayConfiguration> QueryPanelOutput(IDbConnection connection, int panelId, int indexOnPanel)
		{
			var sql = SQL.QueryPanelOutput;
			return await connection.QuerySingleOrDefaultAsync<PanelRelayConfiguration>(sql, new { index = indexOnPanel, panelId = panelId });
		}

		public async Task<PanelInputConfiguration> QueryPanelInput(IDbConnection connection, int panelId, int indexOnPanel)
		{
			var sql = SQL.QueryPanelInput;
			return await connection.QuerySingleOrDefaultAsync<PanelInputConfiguration>(sql, new { index = indexOnPanel, panelId = panelId });
		}

		/// <summary>
		/// Finds the elevator served by a reader on a given panel. Two matching rows make the call
		/// throw instead of picking one.
		/// </summary>
		public async Task<Elevator> QueryElevatorByReader(IDbConnection connection, int panelId, int readerId)
		{
			var sql = SQL.QueryElevatorByReader;
			return await connection.QuerySingleOrDefaultAsync<Elevator>(sql, new { panelId = panelId, readerId = readerId });
		}

		public async Task<Elevator> QueryElevator(IDbConnection connection, int panelId, int expanderIndex, int relayIndex)
		{
			var sql = SQL.QueryElevator;
			return await connection.QuerySingleOrDefaultAsync<Elevator>(sql, new { panelid = panelId, expanderindex = expanderIndex, relayindex = relayIndex });
		}

		public async Task<DoorBase> QueryDoorByReader(IDbConnection connection, int panelId, int readerId)
		{
			var sql = SQL.QueryDoorByReader;
			return await connection.QuerySingleOrDefaultAsync<DoorBase>(sql, new { readerid = readerId, controllerId = panelId });
		}

		public async Task<Reader> QueryReader(IDbConnection connection, int readerId)
		{
			var sql = SQL.QueryReader;
			return await connection.QuerySingleOrDefaultAsync<Reader>(sql, new { readerId = readerId });
		}

		public async Task<DoorBase> QueryMonitoredDoorForInput(IDbConnection connection, int inputId)
		{
			var sql = SQL.QueryMonitoredDoorByInput;
			return await connection.QuerySingleOrDefaultAsync<DoorBase>(sql, new { input = inputId });
		}

		/// <summary>
		/// Returns all monitored doors of the panel, including the panel configuration that the
		/// result type carries.
		/// </summary>
		public async Task<IEnumerable<MonitoredDoorWithPanelConfig>> QueryMonitoredDoorsForPanel(IDbConnection connection, int panelId)
		{
			var sql = SQL.QueryMonitoredDoorsForPanel;
			return await connection.QueryAsync<MonitoredDoorWithPanelConfig>(sql, new { panelId  = panelId });
		}

		public async Task<bool> ACE_UpdateCustomField(IDbConnection connection, int userId, int customFieldId, string value)
		{
			var sql = SQL.ace_updatecustomfield;
			var result = await connection.ExecuteAsync(sql, new { id = customFieldId, userid = userId, field = value });
			// Returns true when at least one row changed. A user or field that does not exist
			// gives false rather than an exception.
			return result > 0;
		}

		/// <summary>
		/// Returns null when the user has no value for the field. Two matching rows make the call
		/// throw.
		/// </summary>
		public async Task<string> ACE_GetCustomField(IDbConnection connection, int userId, int customFieldId)
		{
			var sql = SQL.ace_querycustomfield;
			return await connection.QuerySingleOrDefaultAsync<string>(sql, new { id = customFieldId, userid = userId });
		}

		/// <summary>
		/// True means at least one membership row was removed. False means the user was not in the
		/// group, or an id did not match.
		/// </summary>
		public async Task<bool> ACE_DeleteUserFromGroup(IDbConnection connection, int userId, int groupId)
		{
			var sql = SQL.ace_deleteuserfromgroup;
			var result = await connection.ExecuteAsync(sql, new { groupid = groupId, userid = userId });
			return result > 0;
		}

		/// <summary>
		/// When no row matches, the result is default(T): 0 for int, null for string.
		/// </summary>
		public async Task<T> ACE_GetGlobalVariable<T>(IDbConnection connection, int partitionId, string key)
		{
			var sql = SQL.ace_queryglobalvariable;
			return await connection.QueryFirstOrDefaultAsync<T>(sql, new { partitionid = partitionId, keyname = key });
		}

		public async Task ACE_UpdateGlobalVariable(IDbConnection connection, int partitionId, string key, object obj)
		{
			var sql = SQL.ace_updateglobalvariable;
			// obj.ToString() formats numbers and dates with the current culture. A null obj throws
			// a NullReferenceException before any SQL runs.
			await connection.ExecuteAsync(sql, new { partitionid = partitionId, keyname = key, val = obj.ToString() });
		}

		/// <summary>
		/// This uses the same ToString conversion as the update, so adding and then updating with
		/// equal objects stores the same text.
		/// </summary>
		public async Task ACE_AddGlobalVariable(IDbConnection connection, int partitionId, string key, object obj)
		{
			var sql = SQL.ace_insertglobalvariable;
			await connection.ExecuteAsync(sql, new { partitionid = partitionId, keyname = key, val = obj.ToString() });
		}

		public async Task ACE_DeleteGlobalVariable(IDbConnection connection, int partitionId, string key)
		{
			var sql = SQL.ace_deleteglobalvariable;
			await connection.ExecuteAsync(sql, new { partitionid = partitionId, keyname = key });
		}

		public async Task<DeviceAssociationInfo> ACE_FindDoor(IDbConnection connection, int partitionId, int doorId)
		{
			var sql = SQL.ace_querydoor;
			return await connection.QueryFirstOrDefaultAsync<DeviceAssociationInfo>(sql, new { id = doorId, p = partitionId });
		}

		public async Task<DeviceAssociationInfo> ACE_FindFloor(IDbConnection connection, int partitionId, int floorId)
		{
			var sql = SQL.ace_queryfloor;
			return await connection.QueryFirstOrDefaultAsync<DeviceAssociationInfo>(sql, new { id = floorId, p = partitionId });
		}

		public async Task<DeviceAssociationInfo> ACE_FindInput(IDbConnection connection, int partitionId, int inputId)
		{
			var sql = SQL.ace_queryinput;
			return await connection.QueryFirstOrDefaultAsync<DeviceAssociationInfo>(sql, new { id = inputId, p = partitionId });
		}

		public async Task<DeviceAssociationInfo> ACE_FindOutput(IDbConnection connection, int partitionId, int outputId)
		{
			var sql = SQL.ace_queryoutput;
			return await connection.QueryFirstOrDefaultAsync<DeviceAssociationInfo>(sql, new { id = outputId, p = partitionId });
		}

		public async Task<DeviceAssociationInfo> ACE_FindReader(IDbConnection connection, int partitionId, int readerId)
		{
			var sql = SQL.ace_queryreader;
			return await connection.QueryFirstOrDefaultAsync<DeviceAssociationInfo>(sql, new { id = readerId, p = partitionId });
		}

		/// <summary>
		/// The crisis level is found by id alone, with no partition in the query.
		/// </summary>
		public async Task<SecurityLevel> ACE_FindCrisisLevel(IDbConnection connection, int id)
		{
			var sql = SQL.ace_querycrisislevel;
			return await connection.QueryFirstOrDefaultAsync<SecurityLevel>(sql, new { id = id });
		}

		public async Task<IEnumerable<ActionPlanTrigger>> ACE_QueryTriggers(IDbConnection connection, int partitionId, ACETriggerType deviceType)
		{
			var sql = SQL.ace_querytriggers;
			// The parse round trip gives the enum's underlying integer. This is the same result as
			// casting deviceType directly.
			return await connection.QueryAsync<ActionPlanTrigger>(sql, new { p = partitionId, datatype = (int)Enum.Parse(typeof(ACETriggerType), deviceType.ToString()) });
		}

		/// <summary>
		/// The device is identified by site, panel and device id together, and the trigger type is
		/// reduced to its integer as in the partition-wide overload.
		/// </summary>
		public async Task<IEnumerable<ActionPlanTrigger>> ACE_QueryTriggers(IDbConnection connection, int partitionId, int siteId, int panelId, int deviceId, ACETriggerType deviceType)
		{
			var sql = SQL.ace_querytriggersbydevice;
			return await connection.QueryAsync<ActionPlanTrigger>(sql, new { p = partitionId, site = siteId, panel = panelId, id = deviceId, datatype = (int)Enum.Parse(typeof(ACETriggerType), deviceType.ToString()) });
		}

		public async Task<IEnumerable<ActionPlanTrigger>> ACE_QueryLoginTriggers(IDbConnection connection, bool sysAdmin, List<int> partitionIds)
		{
			var sql = SQL.ace_querylogintriggers;

			// A missing or empty list is replaced with a single 0, so the partitions parameter
			// always carries at least one value.
			if (partitionIds == null || partitionIds.Count == 0)
				partitionIds = new List<int> { 0 };

			// sysAdmin is sent as 1 or 0. Dapper expands the partitions list into one parameter
			// per item, so [3,4] becomes two bound values.
			return await connection.QueryAsync<ActionPlanTrigger>(sql, new { datatype = (int)ACETriggerType.Login, sysAdmin = sysAdmin ? 1 : 0, partitions = partitionIds });
		}

		/// <summary>
		/// The action plan and the customer-by-partition lookups both return null when their id has
		/// no row.
		/// </summary>
		public async Task<ActionPlan> ACE_QueryActionPlan(IDbConnection connection, int id)
		{
			var sql = SQL.ace_queryactionplan;
			return await connection.QueryFirstOrDefaultAsync<ActionPlan>(sql, new { id = id });
		}

		public async Task<Customer> ACE_QueryCustomerByPartition(IDbConnection connection, int partitionId)
		{
			var sql = SQL.ace_querycustomerbypartition;
			return await connection.QueryFirstOrDefaultAsync<Customer>(sql, new { id = partitionId });
		}

		/// <summary>
		/// True means at least one row was inserted. When the statement adds nothing, the method
		/// returns false rather than throwing.
		/// </summary>
		public async Task<bool> ACE_AddUserToGroup(IDbConnection connection, int userId, int groupId)
		{
			var sql = SQL.ace_addusertogroup;
			var result = await connection.ExecuteAsync(sql, new { groupid = groupId, userid = userId });
			return result > 0;
		}

		/// <summary>
		/// Both count queries return 0 when the statement yields no row.
		/// </summary>
		public async Task<int> QueryNotificationCount(IDbConnection connection)
		{
			var sql = SQL.querynotificationcount;
			return await connection.QuerySingleOrDefaultAsync<int>(sql);
		}

		public async Task<int> QueryAdminLogCount(IDbConnection connection)
		{
			var sql = SQL.queryadminlogcount;
			return await connection.QuerySingleOrDefaultAsync<int>(sql);
		}

		/// <summary>
		/// Floor or reader id and the new group id are formatted into {0} and {1} as plain decimal
		/// text. Nothing is bound.
		/// </summary>
		public async Task<IEnumerable<APGConflict>> QueryFloorToAPGValidityCheck(IDbConnection connection, int floorId, int newAPGId)
		{
			var sql = SQL.sassignfloortoapgvaliditycheck;
			return await connection.QueryAsync<APGConflict>(string.Format(sql, floorId, newAPGId));
		}

		public async Task<IEnumerable<APGConflict>> QueryReaderToAPGValidityCheck(IDbConnection connection, int readerId, int newAPGId)
		{
			var sql = SQL.sassignreadertoapgvaliditycheck;
			return await connection.QueryAsync<APGConflict>(string.Format(sql, readerId, newAPGId));
		}

		public async Task<IEnumerable<APGConflict>> QueryNewAPGValidityCheck(IDbConnection connection, IEnumerable<int> users, IEnumerable<int> readers, IEnumerable<int> floors)
		{
			// An empty or null list is written as the literal text null. The format arguments are
			// ordered users, floors, readers, and that order must match the statement's
			// placeholders.
			var readerIdsFormatted = readers == null || !readers.Any() ? "null" : (string.Join(",", readers ?? new List<int>()));
			var floorIdsFormatted = floors == null || !floors.Any() ? "null" : (string.Join(",", floors ?? new List<int>()));
			var usersFormatted = users != null && users.Any() ? (string.Join(",", users)) : "null";
			var sql = SQL.snewapgvaliditycheck;

			// For example, users [5], no floors and readers [2,3] fill the three placeholders with
			// "5", "null" and "2,3".
			return await connection.QueryAsync<APGConflict>(string.Format(sql, usersFormatted, floorIdsFormatted, readerIdsFormatted));
		}

		public async Task<IEnumerable<APGConflict>> QueryAPGToUserValidityCheck(IDbConnection connection, int userId, IEnumerable<int> readers, IEnumerable<int> floors)
		{
			// For example, user 7 with readers [1] and a null floor list gives the arguments 7,
			// "1" and "null".
			var readerIdsFormatted = readers == null || !readers.Any() ? "null" : (string.Join(",", readers ?? new List<int>()));
			var floorIdsFormatted = floors == null || !floors.Any() ? "null" : (string.Join(",", floors ?? new List<int>()));
			var sql = SQL.sassignapgtouservaliditycheck;
			// Here the arguments are ordered userId, readers, floors, which differs from
			// QueryNewAPGValidityCheck.
			return await connection.QueryAsync<APGConflict>(string.Format(sql, userId, readerIdsFormatted, floorIdsFormatted));
		}

		/// <summary>
		/// Returns null when no administrator has the id.
		/// </summary>
		public async Task<Administrator> QueryAdministrator(IDbConnection connection, int adminId)
		{
			var sql = SQL.queryadministrator;
			return await connection.QueryFirstOrDefaultAsync<Administrator>(sql, new { id = adminId });
		}

		public async Task<IEnumerable<Administrator>> QueryAdminsitratorsByPartition(IDbConnection connection, int partitionId)
		{
			var sql = SQL.queryadministratorsbypartition;
			// The global permission list is joined into placeholder {0} and the partition id goes
			// into {1}.
			return await connection.QueryAsync<Administrator>(string.Format(sql, string.Join(",", PermissionConstants.GlobalPermissions), partitionId));
		}

		/// <summary>
		/// The alert queries take DbConnection rather than IDbConnection. Dapper's extensions work
		/// on both, and the parameters are bound as usual.
		/// </summary>
		public async Task<IEnumerable<int>> QueryAlertRecipients(DbConnection connection, int ruleId)
		{
			var sql = SQL.vAlertRecipients;
			return await connection.QueryAsync<int>(sql, new { ruleId = ruleId });
		}

		public async Task<IEnumerable<long>> QueryUnacknowledgedAlerts(DbConnection connection, int administratorId)
		{
			var sql = SQL.vUnacknowledgedAlerts;
			return await connection.QueryAsync<long>(sql, new { administratorId = administratorId });
		}

		public async Task<int> QueryUnacknowledgedAlertsCount(DbConnection connection, int administratorId, IEnumerable<int> partitionIds)
		{
			var sql = SQL.vUnacknowledgedAlertsCount;
			// QuerySingleAsync throws if the statement returns no row or more than one row.
			return await connection.QuerySingleAsync<int>(sql, new { administratorId = administratorId, partitionIds = partitionIds });
		}

		/// <summary>
		/// Lists every acknowledger the statement returns for one notification. If there are none,
		/// the result is an empty sequence.
		/// </summary>
		public async Task<IEnumerable<AlertAcknowledger>> QueryAlertAcknowledgersList(DbConnection connection, long notificationId)
		{
			var sql = SQL.vAlertAcknowledgersList;
			return await connection.QueryAsync<AlertAcknowledger>(sql, new { notificationId = notificationId });
		}

		/// <summary>
		/// No parameters are sent, so every card the statement matches is removed in one call.
		/// </summary>
		public async Task DeleteLdapCardsWithNoUsers(DbConnection connection)
		{
			var sql = SQL.cCleanupLDAPCardsWithNoUsers;
			await connection.ExecuteAsync(sql);
		}

		public async Task<IEnumerable<AuxInputOverviewEntry>> QueryAuxInputStatusEntries(IDbConnection connection, IEnumerable<int> siteIds)
		{
			// Returns an empty list without a round trip when no sites are given. This also keeps
			// an empty list out of the formatted statement.
			if (siteIds == null || siteIds.Count() == 0)
				return new List<AuxInputOverviewEntry>();

			// The ids are joined with the char ',', so [4,6] becomes "4,6". siteIds is enumerated
			// twice: once by Count above and once by Join.
			var sql = string.Format(SQL.queryauxinputstatusitems, string.Join(',', siteIds));
			return await connection.QueryAsync<AuxInputOverviewEntry>(sql);
		}

		public async Task<IEnumerable<AuxOutputOverviewEntry>> QueryAuxOutputStatusEntries(IDbConnection connection, IEnumerable<int> siteIds)
		{
			if (siteIds == null || siteIds.Count() == 0)
				return new List<AuxOutputOverviewEntry>();

			var sql = string.Format(SQL.queryauxoutputstatusitems, string.Join(',', siteIds));
			return await connection.QueryAsync<AuxOutputOverviewEntry>(sql);
		}

		public async Task<IEnumerable<FloorOverviewEntry>> QueryFloorStatusEntries(IDbConnection connection, IEnumerable<int> siteIds)
		{
			if (siteIds == null || siteIds.Count() == 0)
				return new List<FloorOverviewEntry>();

			var sql = string.Format(SQL.queryfloorstatusitems, string.Join(',', siteIds));
			return await connection.QueryAsync<FloorOverviewEntry>(sql);
		}

		public async Task<IEnumerable<DoorOverviewEntry>> QueryDoorStatusEntries(IDbConnection connection, IEnumerable<int> siteIds)
		{
			if (siteIds == null || siteIds.Count() == 0)
				return new List<DoorOverviewEntry>();

			var sql = string.Format(SQL.querydoorstatusitems, string.Join(',', siteIds));
			return await connection.QueryAsync<DoorOverviewEntry>(sql);
		}

		/// <summary>
		/// Holidays are compared against the bound cutoff date. The statement decides whether the
		/// boundary day itself is kept or removed.
		/// </summary>
		public async Task PurgeOldHolidays(IDbConnection connection, DateTime date)
		{
			var sql = SQL.purgeoldholidays;
			await connection.ExecuteAsync(sql, new { date = date });
		}

		public async Task PurgeOldOTRs(IDbConnection connection, DateTime date)
		{
			var sql = SQL.purgeolddoorotrs;
			// Door overrides are purged before floor overrides, in two separate statements with
			// the same cutoff date.
			await connection.ExecuteAsync(sql, new { date = date });

			sql = SQL.purgeoldfloorotrs;
			await connection.ExecuteAsync(sql, new { date = date });
		}

		/// <summary>
		/// Returns only the ids of notifications older than the cutoff, so the caller can delete or
		/// archive them in its own steps.
		/// </summary>
		public async Task<IEnumerable<long>> QueryNotificationsByAge(IDbConnection connection, DateTime cutoffDate)
		{
			var sql = SQL.querynotificationsbyage;
			return await connection.QueryAsync<long>(sql, new { date = cutoffDate });
		}

		public async Task<IEnumerable<long>> QueryNotificationsByExpiresOn(IDbConnection connection)
		{
			var sql = SQL.querynotificationsbyexpireson;
			// Notifications are compared against the current UTC time, so stored expiry values are
			// expected to be in UTC.
			return await connection.QueryAsync<long>(sql, new { date = DateTime.UtcNow });
		}

		public async Task<IEnumerable<long>> QueryNotificationsByCutoff(IDbConnection connection, long count)
		{
			var sql = SQL.querynotificationbatchbyage;
			return await connection.QueryAsync<long>(sql, new { count });
		}

		/// <summary>
		/// Deletes administrator activity older than the bound cutoff. Nothing is returned.
		/// </summary>
		public async Task PurgeAdminActivityByAge(IDbConnection connection, DateTime cutoffDate)
		{
			var sql = SQL.purgeadminactivity;
			await connection.ExecuteAsync(sql, new { date = cutoffDate });
		}
	
		/// <summary>
		/// Links a stored notification to the actor of one kind: one row keyed by the notification
		/// id in the table of that kind, the actor in the named column.
		/// </summary>
		private static Task InsertActorNotification<T>(IDbConnection connection, string table, string actorColumn, long notificationId, T actorId)
			=> connection.ExecuteAsync($"INSERT INTO \"{table}\" (\"NotificationId\", \"{actorColumn}\") VALUES (@id, @actorid)", new { id = notificationId, actorid = actorId }, null, 0);

		/// <summary>
		/// Each one-line insert below gives InsertActorNotification a fixed table and column name.
		/// The names in the statement text come only from these constants, and the actor id stays a
		/// bound parameter.
		/// </summary>
		public Task InsertAdministratorNotification(IDbConnection connection, long notificationId, int actorId) => InsertActorNotification(connection, "AdministratorNotification", "AdministratorId", notificationId, actorId);
		public Task InsertAlarmPanelNotification(IDbConnection connection, long notificationId, int actorId) => InsertActorNotification(connection, "AlarmPanelNotification", "AlarmPanelId", notificationId, actorId);
		public Task InsertAlarmServerNotification(IDbConnection connection, long notificationId, int actorId) => InsertActorNotification(connection, "AlarmServerNotification", "AlarmServerId", notificationId, actorId);
		public Task InsertApartmentNotification(IDbConnection connection, long notificationId, int actorId) => InsertActorNotification(connection, "ApartmentNotification", "ApartmentId", notificationId, actorId);
		public Task InsertCameraIntegratorNotification(IDbConnection connection, long notificationId, int actorId) => InsertActorNotification(connection, "CameraIntegratorNotification", "CameraIntegratorId", notificationId, actorId);
		public Task InsertCameraProfileNotification(IDbConnection connection, long notificationId, int actorId) => InsertActorNotification(connection, "CameraProfileNotification", "CameraProfileId", notificationId, actorId);
		public Task InsertIntercomNotification(IDbConnection connection, long notificationId, int actorId) => InsertActorNotification(connection, "IntercomNotification", "IntercomId", notificationId, actorId);
		public Task InsertRecordingStorageNotification(IDbConnection connection, long notificationId, int actorId) => InsertActorNotification(connection, "RecordingStorageNotification", "RecordingStorageId", notificationId, actorId);
		/// <summary>
		/// Here T is Guid, so the call id is bound as a uniqueidentifier instead of an int. The
		/// statement shape stays the same.
		/// </summary>
		public Task InsertCallNotification(IDbConnection connection, long notificationId, Guid actorId) => InsertActorNotification(connection, "CallNotification", "CallId", notificationId, actorId);

		/// <summary>
		/// This overload takes a numeric camera id and writes HasSnapshot together with it. The
		/// earlier overload takes a camera device string and a camera time instead.
		/// </summary>
		public Task InsertCameraNotification(IDbConnection connection, long notificationId, int actorId, bool hasSnapshot)
			=> connection.ExecuteAsync("INSERT INTO \"CameraNotification\" (\"NotificationId\", \"CameraId\", \"HasSnapshot\") VALUES (@id, @actorid, @hassnapshot)", new { id = notificationId, actorid = actorId, hassnapshot = hasSnapshot }, null, 0);

		/// <summary>
		/// The motion regions are 18 rows of a cell grid, comma-separated, each a 64-bit mask of the
		/// cells with motion; they are stored in Y0 to Y17, a missing row as 0.
		/// </summary>
		private static object MotionRow(long notificationId, int ruleId, string regions)
		{
			// RemoveEmptyEntries drops empty items, so "1,,2" gives [1,2], and 2 moves into Y1.
			// long.Parse throws FormatException on any non-numeric item. A null or empty string
			// gives no rows at all.
			var rows = (regions ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToArray();
			// The id and the rule id are added first. The loop then adds y0 to y17, so the
			// parameter names line up with MotionValues and with the SET list of the update.
			var p = new DynamicParameters(new { id = notificationId, ruleid = ruleId });
			// Only the first 18 rows are used. For "5,7", y0 = 5 and y1 = 7, and y2 to y17 are 0.
			// A 19th row would be ignored.
			for (var y = 0; y < 18; y++)
				p.Add("y" + y, y < rows.Length ? rows[y] : 0L);
			return p;
		}

		private const string MotionColumns = "\"Y0\", \"Y1\", \"Y2\", \"Y3\", \"Y4\", \"Y5\", \"Y6\", \"Y7\", \"Y8\", \"Y9\", \"Y10\", \"Y11\", \"Y12\", \"Y13\", \"Y14\", \"Y15\", \"Y16\", \"Y17\"";
		private const string MotionValues = "@y0, @y1, @y2, @y3, @y4, @y5, @y6, @y7, @y8, @y9, @y10, @y11, @y12, @y13, @y14, @y15, @y16, @y17";

		/// <summary>
		/// The notification id, the rule id and all 18 row masks are written in one insert.
		/// </summary>
		public Task InsertCameraMotionNotification(IDbConnection connection, long notificationId, int ruleId, string motionRegions)
			=> connection.ExecuteAsync($"INSERT INTO \"CameraMotionNotification\" (\"NotificationId\", \"RuleId\", {MotionColumns}) VALUES (@id, @ruleid, {MotionValues})", MotionRow(notificationId, ruleId, motionRegions), null, 0);

		public Task UpdateCameraMotionNotification(IDbConnection connection, long notificationId, int ruleId, string regions)
			=> connection.ExecuteAsync($"UPDATE \"CameraMotionNotification\" SET \"RuleId\" = @ruleid, {string.Join(", ", Enumerable.Range(0, 18).Select(y => $"\"Y{y}\" = @y{y}"))} WHERE \"NotificationId\" = @id", MotionRow(notificationId, ruleId, regions), null, 0);

		/// <summary>
		/// This form runs the reader-based query first and filters by user afterwards, in memory.
		/// </summary>
		public async Task<IEnumerable<UserTimeTrackingSqlEntry>> UserTimeTracking(IDbConnection connection, DateTime startTime, DateTime endTime, IEnumerable<int> inReaderIds, IEnumerable<int> outReaderIds, IEnumerable<int> userIds, bool allowOvernight)
		{
			var rows = await UserTimeTracking(connection, startTime, endTime, inReaderIds, outReaderIds, allowOvernight);
			// A null or empty user list returns every row. Otherwise only rows whose UserId
			// appears in the list are kept, and the list is scanned again for each row.
			return userIds == null || !userIds.Any() ? rows : rows.Where(a => userIds.Contains(a.UserId));
		}

		/// <summary>
		/// The trigger type is cast straight to its integer, and all columns of every trigger of
		/// that type are returned, across all partitions.
		/// </summary>
		public Task<IEnumerable<ActionPlanTrigger>> ACE_QueryTriggers(IDbConnection connection, ACETriggerType deviceType)
			=> connection.QueryAsync<ActionPlanTrigger>("SELECT * FROM \"ActionPlanTriggers\" WHERE \"TriggerType\" = @datatype", new { datatype = (int)deviceType });

		/// <summary>
		/// Selects the Key column itself, so the result equals key when a row exists for that
		/// partition and default(T) when none does.
		/// </summary>
		public Task<T> ACE_GetGlobalVariableKey<T>(IDbConnection connection, int partitionId, string key)
			=> connection.QueryFirstOrDefaultAsync<T>("SELECT \"Key\" FROM \"AceVariables\" WHERE \"PartitionId\" = @partitionid AND \"Key\" = @keyname", new { partitionid = partitionId, keyname = key });

		/// <summary>
		/// A card is inactive when it has not been swiped since the date (or never was).
		/// </summary>
		private const string InactiveCards = "\"DeletedOn\" IS NULL AND (\"LastCardSwiped\" IS NULL OR \"LastCardSwiped\" < @date)";

		/// <summary>
		/// With a cutoff date, a card last swiped one day before it is returned, and so is a card
		/// never swiped. A card swiped after the cutoff, or already deleted, is not returned.
		/// </summary>
		public Task<IEnumerable<Card>> QueryInactiveCards(IDbConnection connection, DateTime date)
			=> connection.QueryAsync<Card>($"SELECT * FROM \"Cards\" WHERE {InactiveCards}", new { date });

		/// <summary>
		/// Cards are marked deleted with the current UTC time rather than removed. Since marked
		/// cards fail the DeletedOn IS NULL test, a second run with the same date skips them.
		/// </summary>
		public Task PurgeInactiveCards(IDbConnection connection, DateTime date)
			=> connection.ExecuteAsync($"UPDATE \"Cards\" SET \"DeletedOn\" = @now WHERE {InactiveCards}", new { date, now = DateTime.UtcNow });

		/// <summary>
		/// ExpiresOn is compared with the current UTC time, so a snapshot expiring exactly now is
		/// not yet returned.
		/// </summary>
		public Task<IEnumerable<Guid>> QueryExpiredSnapshots(IDbConnection connection)
			=> connection.QueryAsync<Guid>("SELECT \"NotificationId\" FROM \"CameraSnapshots\" WHERE \"ExpiresOn\" < @now", new { now = DateTime.UtcNow });

		/// <summary>
		/// The scan time is stored as given, with no conversion. An unknown card id changes no row
		/// and raises no error.
		/// </summary>
		public Task UpdateLastAccessGranted(IDbConnection connection, int id, DateTime timeOfScan)
			=> connection.ExecuteAsync("UPDATE \"Cards\" SET \"LastAccessGranted\" = @time WHERE \"Id\" = @id", new { id, time = timeOfScan });

		public Task UpdateLastCardSwiped(IDbConnection connection, int id, DateTime timeOfScan)
			=> connection.ExecuteAsync("UPDATE \"Cards\" SET \"LastCardSwiped\" = @time WHERE \"Id\" = @id", new { id, time = timeOfScan });

		/// <summary>
		/// Returns null when the administrator does not exist, is deleted, or has no token.
		/// </summary>
		public Task<string?> QueryPushTokenForAdmin(IDbConnection connection, int adminId)
			=> connection.QueryFirstOrDefaultAsync<string?>("SELECT \"PushToken\" FROM \"Administrators\" WHERE \"Id\" = @id AND \"DeletedOn\" IS NULL", new { id = adminId });

		/// <summary>
		/// The partition is used only to find its customer, so the tokens of that customer's
		/// administrators in every partition are returned, not only in this one.
		/// </summary>
		public Task<IEnumerable<string?>> QueryPushTokensForAllAdmins(IDbConnection connection, int partitionId)
			=> connection.QueryAsync<string?>("SELECT a.\"PushToken\" FROM \"Administrators\" a JOIN \"Partitions\" p ON p.\"CustomerId\" = a.\"CustomerId\" WHERE p.\"Id\" = @partitionid AND a.\"DeletedOn\" IS NULL AND a.\"PushToken\" IS NOT NULL", new { partitionid = partitionId });

		/// <summary>
		/// Groups that share a reader with another group: for one group, the others on any of its
		/// readers that share a user with it; for a partition, every group of it that shares a reader with another of it.
		/// </summary>
		public Task<IEnumerable<APGConflict>> QueryUpdateAPGConflictCheck(IDbConnection connection, int apgId)
			=> connection.QueryAsync<APGConflict>("SELECT DISTINCT g.\"Id\", g.\"Name\", g.\"StartedOn\", g.\"ExpiresOn\", g.\"HolidayTimeZoneGroupId\" FROM \"APGReaderAssignments\" a JOIN \"APGReaderAssignments\" b ON b.\"ReaderId\" = a.\"ReaderId\" AND b.\"AccessPrivilegeGroupId\" <> a.\"AccessPrivilegeGroupId\" JOIN \"AccessPrivilegeGroups\" g ON g.\"Id\" = b.\"AccessPrivilegeGroupId\" WHERE a.\"AccessPrivilegeGroupId\" = @apgid AND g.\"DeletedOn\" IS NULL AND EXISTS (SELECT 1 FROM \"AccessPrivilegeGroupUsers\" gu JOIN \"AccessPrivilegeGroupUsers\" mu ON mu.\"User_Id\" = gu.\"User_Id\" WHERE gu.\"AccessPrivilegeGroup_Id\" = g.\"Id\" AND mu.\"AccessPrivilegeGroup_Id\" = @apgid)", new { apgid = apgId });

		/// <summary>
		/// The group and the other group must share a reader, be in the same partition and not be
		/// deleted. Unlike the single-group check, no shared user is required. DISTINCT lists a
		/// group once even if it shares several readers, and only Id and Name are filled.
		/// </summary>
		public Task<IEnumerable<APGConflict>> QueryPartitionAPGConflicts(IDbConnection connection, int partitionId)
			=> connection.QueryAsync<APGConflict>("SELECT DISTINCT g.\"Id\", g.\"Name\" FROM \"AccessPrivilegeGroups\" g JOIN \"APGReaderAssignments\" a ON a.\"AccessPrivilegeGroupId\" = g.\"Id\" JOIN \"APGReaderAssignments\" b ON b.\"ReaderId\" = a.\"ReaderId\" AND b.\"AccessPrivilegeGroupId\" <> g.\"Id\" JOIN \"AccessPrivilegeGroups\" o ON o.\"Id\" = b.\"AccessPrivilegeGroupId\" AND o.\"PartitionId\" = g.\"PartitionId\" AND o.\"DeletedOn\" IS NULL WHERE g.\"PartitionId\" = @partitionid AND g.\"DeletedOn\" IS NULL", new { partitionid = partitionId });

		/// <summary>
		/// Like the site-code form, with the card number checked against the cards of users in the
		/// given partitions only.
		/// </summary>
		public async Task<uint> QueryUnusedCard(IDbConnection connection, List<int> partitionIds, int siteCode, int minVal, int maxVal)
		{
			// Same draw loop as the other overloads: at most 1000 attempts, then 0.
			for (var attempt = 0; attempt < 1000; attempt++)
			{
				var cardNum = minVal < maxVal ? RandomNumberGenerator.GetInt32(minVal, maxVal) : minVal;
				// Only cards that are not deleted and whose user belongs to one of the partitions
				// count. Dapper expands @partitionids into one parameter per id, so a card taken
				// only in another partition counts as free.
				var inUse = await connection.QueryFirstOrDefaultAsync<int>("SELECT count(*) FROM \"Cards\" c JOIN \"UserPartitions\" up ON up.\"User_Id\" = c.\"UserId\" WHERE c.\"DeletedOn\" IS NULL AND c.\"SiteCode\" = @sitecode AND c.\"CardNumber\" = @cardnumber AND up.\"Partition_Id\" IN @partitionids", new { sitecode = siteCode, cardnumber = cardNum, partitionids = partitionIds });
				if (inUse == 0)
					return (uint)cardNum;
			}
			return 0;
		}

		/// <summary>
		/// One row per card and panel: the user's record as the panel's user table holds it, with
		/// the time zone and holiday group indexes (numbered within the partition, as the byte
		/// tables number them) of each reader slot 1-8 and floor slot 1-64 the card's groups reach.
		/// </summary>
		private static string TempUserSql(string filter)
		{
			// Gives each time zone or holiday group that is not deleted an index by Id within its
			// partition. For example, ids 10, 14 and 20 get 1, 2 and 3. Deleting 14 then renumbers
			// 20 to 2.
			const string numbered = "(SELECT t.\"Id\", CAST(row_number() OVER (PARTITION BY t.\"PartitionId\" ORDER BY t.\"Id\") AS int) AS idx FROM \"{0}\" t WHERE t.\"DeletedOn\" IS NULL)";
			var slots = new List<string>();
			// Reader slots are zero-based on the panel, while the columns are one-based, so
			// IndexOnPanel 0 fills TimeZoneReader1. When several groups reach one slot, min keeps
			// the lowest index and earliest start, and max keeps the latest expiry.
			for (var n = 1; n <= 8; n++)
				slots.Add($"min(CASE WHEN x.kind = 0 AND x.slot = {n - 1} THEN tz.idx END) AS \"TimeZoneReader{n}\", min(CASE WHEN x.kind = 0 AND x.slot = {n - 1} THEN hg.idx END) AS \"UserHolidayGroupReader{n}\", min(CASE WHEN x.kind = 0 AND x.slot = {n - 1} THEN g.\"StartedOn\" END) AS \"Reader{n}StartedOn\", max(CASE WHEN x.kind = 0 AND x.slot = {n - 1} THEN g.\"ExpiresOn\" END) AS \"Reader{n}ExpiresOn\"");
			// A floor's slot is computed as (ExpanderIndex - 1) * 8 + RelayIndex, so expander 2,
			// relay 3 gives 11 and fills TimeZoneFloor11. Only slots 1 to 64 become columns, and
			// any other slot value drops out.
			for (var n = 1; n <= 64; n++)
				slots.Add($"min(CASE WHEN x.kind = 1 AND x.slot = {n} THEN tz.idx END) AS \"TimeZoneFloor{n}\", min(CASE WHEN x.kind = 1 AND x.slot = {n} THEN hg.idx END) AS \"UserHolidayGroupFloor{n}\"");
			// UnsignedCardNumber masks to 32 bits, so a stored -1 becomes 4294967295, the reverse
			// of the int cast in QueryCard. Deleted or disabled groups, users and cards are joined
			// out. Missing time zones, holiday groups and levels stay null, and a missing level
			// becomes 0. Null @starttime or @endtime falls back to the user's own dates. The
			// filter may use the aliases p, u, c, g, s and x.
			return "SELECT p.\"Id\" AS \"PanelId\", u.\"Id\" AS \"UserId\", p.\"PanelModel\", s.\"TimeZone\" AS \"SiteTimeZone\", (CAST(c.\"CardNumber\" AS bigint) & 4294967295) AS \"UnsignedCardNumber\", c.\"SiteCode\", c.\"PinNumber\" AS \"UserPinNumber\", coalesce(sl.\"Level\", 0) AS \"SecurityLevel\", u.\"IsMaster\", u.\"IsSupervisor\", u.\"IsSecurity\", u.\"FirstCardInEnabled\", u.\"HandicapOpener\", u.\"CanTripleSwipe\", u.\"CanDisengageEmergencyAlarm\", CAST(CASE WHEN u.\"IsTemporary\" = 1 THEN 0 ELSE 1 END AS bit) AS \"IsExistingUser\", coalesce(@starttime, u.\"StartedOn\") AS \"StartedOn\", coalesce(@endtime, u.\"ExpiresOn\") AS \"ExpiresOn\", "
				+ string.Join(", ", slots)
				+ " FROM (SELECT 0 AS kind, r.\"ParentPanelId\" AS panel, r.\"IndexOnPanel\" AS slot, a.\"AccessPrivilegeGroupId\" AS apg, a.\"UserTimeZoneId\" AS tzid FROM \"APGReaderAssignments\" a JOIN \"Readers\" r ON r.\"Id\" = a.\"ReaderId\" AND r.\"DeletedOn\" IS NULL"
				+ " UNION ALL SELECT 1, e.\"ParentPanelId\", (f.\"ExpanderIndex\" - 1) * 8 + f.\"RelayIndex\", a.\"AccessPrivilegeGroupId\", a.\"UserTimeZoneId\" FROM \"APGFloorAssignments\" a JOIN \"Floors\" f ON f.\"Id\" = a.\"FloorId\" AND f.\"DeletedOn\" IS NULL JOIN \"Elevators\" e ON e.\"Id\" = f.\"ParentlId\" AND e.\"DeletedOn\" IS NULL) x"
				+ " JOIN \"HardwarePanels\" p ON p.\"Id\" = x.panel AND p.\"DeletedOn\" IS NULL JOIN \"Sites\" s ON s.\"Id\" = p.\"SiteId\""
				+ " JOIN \"AccessPrivilegeGroups\" g ON g.\"Id\" = x.apg AND g.\"DeletedOn\" IS NULL AND g.\"Disabled\" = 0 JOIN \"AccessPrivilegeGroupUsers\" gu ON gu.\"AccessPrivilegeGroup_Id\" = g.\"Id\""
				+ " JOIN \"Users\" u ON u.\"Id\" = gu.\"User_Id\" AND u.\"DeletedOn\" IS NULL AND u.\"Disabled\" = 0 JOIN \"Cards\" c ON c.\"UserId\" = u.\"Id\" AND c.\"DeletedOn\" IS NULL AND c.\"Disabled\" = 0"
				+ " LEFT JOIN " + string.Format(numbered, "UserTimeZones") + " tz ON tz.\"Id\" = x.tzid LEFT JOIN " + string.Format(numbered, "HolidayUserGroups") + " hg ON hg.\"Id\" = g.\"HolidayTimeZoneGroupId\" LEFT JOIN \"SecurityLevels\" sl ON sl.\"Id\" = u.\"SecurityLevelId\""
				+ " WHERE " + filter
				+ " GROUP BY p.\"Id\", p.\"PanelModel\", s.\"TimeZone\", u.\"Id\", c.\"Id\", c.\"CardNumber\", c.\"SiteCode\", c.\"PinNumber\", sl.\"Level\" ORDER BY p.\"Id\", c.\"SiteCode\", c.\"CardNumber\"";
		}

		/// <summary>
		/// Returns one row for each panel and each enabled card of the user that a group reaches. A
		/// user with no enabled card or no assignment gives no rows. The start and end times, when
		/// given, replace the user's own dates.
		/// </summary>
		public Task<IEnumerable<TempUserEntry>> QueryTempUser(IDbConnection connection, int userId, DateTime? startTime = null, DateTime? endTime = null)
			=> connection.QueryAsync<TempUserEntry>(TempUserSql("u.\"Id\" = @userid"), new { userid = userId, starttime = startTime, endtime = endTime });

		/// <summary>
		/// The cards of the panel whose PIN another card of the same customer also holds.
		/// </summary>
		public Task<IEnumerable<TempUserEntry>> QueryDuplicatePINUsers(IDbConnection connection, int panelId)
			=> connection.QueryAsync<TempUserEntry>(TempUserSql("p.\"Id\" = @panelid AND EXISTS (SELECT 1 FROM \"Cards\" o WHERE o.\"Id\" <> c.\"Id\" AND o.\"DeletedOn\" IS NULL AND o.\"CustomerId\" = c.\"CustomerId\" AND o.\"PinNumber\" = c.\"PinNumber\")"), new { panelid = panelId, starttime = (DateTime?)null, endtime = (DateTime?)null });
}
}
