/*
 * Serves two dashboard endpoints on a controller derived from SydeRo, both starting from the admin
 * session and tenant database obtained through the base class. QueryStatistic returns one count
 * chosen by the route's StatisticType, with each case applying its own permission filter, while
 * OnlinePanels asks the panel state manager instead of the database. SummaryReport builds one
 * notification query for the chosen time window and parses a SummaryDataset from each dataset
 * query parameter. It narrows that query per dataset with LinqKit predicates and buckets the
 * loaded rows by elapsed time into the fixed-size lists of a SummaryReportResponse.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.WebServices;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.WebAPI.Common.DTOs;
using LinqKit;

namespace ProtectorNet.WebAPI.Controllers.DashboardService
{
	[Authorize(AuthenticationSchemes = "Cookies,apikey")]
	public class DashboardWidgetService : SydeRo
	{
		/// <summary>
		/// Used only by the OnlinePanels statistic, to count connected panels for the session's
		/// tenant.
		/// </summary>
		private readonly IPanelStateManager _panelStateManager;

		public DashboardWidgetService(
			IMultiTenantConfigurationManager multiTenantConfigurationManager, 
			ITenantDatabaseLocator dbLocator,
			ILinkingManager linkingManager, 
			IAdminActivityFactory adminActivityFactory, 
			IPrivilegeCache privilegeCache,
			IPanelStateManager panelStateManager
		) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
		{
			this._panelStateManager = panelStateManager;
		}

		[HttpGet("/api/Dashboards/Statistics/{Type}")]
		public async Task<IActionResult> QueryStatistic([FromRoute] StatisticType type)
		{
			var session = await this.GetAdminSession();
			var db = await this.GetDb();
			// Stays 0 for any StatisticType value the switch does not list, so such a request
			// still succeeds with a count of zero.
			var result = 0;
			switch (type)
			{
				case StatisticType.UserCount:
					// Users are reached through each partition's membership rows, so permission is
					// checked per partition; Distinct makes a user who belongs to three visible
					// partitions count once, not three times.
					result = await db.Partitions
						.FilterSoftDeleted()
						.SelectMany(e => e.Users)
						.FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users)
						.Select(e => e.User)
						.FilterSoftDeleted()
						.Distinct()
						.CountAsync();
					break;
				case StatisticType.PartitionCount:
					result = (await session.GetPartitions()).Count();
					break;
				case StatisticType.PanelCount:
					result = await db.Panels
						.FilterSoftDeleted()
						.FilterActorByPermission(session, Permissions.View_Panels)
						.CountAsync();
					break;
				case StatisticType.DoorCount:
					result = await db.Doors
						.FilterSoftDeleted()
						.FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View_Doors)
						.CountAsync();
					break;
				case StatisticType.ElevatorCount:
					result = await db.Elevators
						.FilterSoftDeleted()
						.FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.View_Elevators)
						.CountAsync();
					break;
				case StatisticType.ActionPlanCount:
					result = await db.ActionPlans
						.FilterSoftDeleted()
						.FilterActorByPermission(session, Permissions.View_ActionPlans)
						.CountAsync();
					break;
				case StatisticType.CameraCount:
					result = await db.Cameras
						.FilterActorByPermission(session, Permissions.View_Cameras)
						.CountAsync();
					break;
				case StatisticType.OnlinePanels:
					// Comes from the panel state manager for the session's tenant rather than from
					// a database query.
					result = (await _panelStateManager.Connected(session.TenantId)).Count();
					break;
			}
			return Ok(new GenericFindResponse<int>(result));
		}

		[HttpGet("/api/Reports/Summary")]
		public async Task<IActionResult> SummaryReport(
			[FromQuery] SummaryTimescale timescale,
			[FromQuery] string timeZone
		)
		{
			var session = await this.GetAdminSession();
			var db = await this.GetDb();
			var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(timeZone);
			// Captured once so every dataset buckets its rows against the same reference instant;
			// the window start below reads the clock again.
			var now = DateTime.UtcNow;
			// The switch has no default arm, so a timescale value outside these five throws
			// SwitchExpressionException before any query runs.
			var time = timescale switch
			{
				SummaryTimescale.Hourly => DateTime.UtcNow.AddHours(-1),
				SummaryTimescale.Daily => DateTime.UtcNow.AddHours(-24),
				SummaryTimescale.Weekly => DateTime.UtcNow.AddHours(-24 * 7),
				SummaryTimescale.Monthly => DateTime.UtcNow.AddMonths(-1),
				SummaryTimescale.Yearly => DateTime.UtcNow.AddYears(-1)
			};
			// Partition ids the admin may view notifications for are loaded first, so the
			// notification query can test membership against a plain list.
			var possiblePartitions = await db.Partitions
				.FilterSoftDeleted()
				.FilterPartitionByPermission(session, Permissions.PanelNotificationView)
				.Select(e => e.Id)
				.ToListAsync();
			// Base query shared by all datasets: visible partitions, the session's customer, and
			// rows strictly newer than the window start. It is not executed here; each dataset
			// adds its own filter and runs it.
			var query = db.StoredNotifications
				.Include(e => e.DoorNotification)
				.Where(e => possiblePartitions.Contains(e.PartitionId)
					&& e.CustomerId == session.CustomerId
					&& e.UtcTime > time);
			// Keys such as dataset0 and Dataset1 match case-insensitively and are ordered by the
			// number after the seven-letter prefix, so dataset10 follows dataset2; a key like
			// datasetA makes int.Parse throw. Only the first value of each key is used, with its
			// first and last character removed before parsing.
			var datasets = Request
				.Query
				.Where(e => e.Key.ToLower().StartsWith("dataset"))
				.OrderBy(e => int.Parse(e.Key.Substring(7)))
				.Select(e => SummaryDataset.Parse(e.Value.First()[1..^1]))
				.ToList();
			// Bucket count per timescale, which is also the length of every row list in the
			// response.
			var scales = new Dictionary<SummaryTimescale, int>
			{
				{ SummaryTimescale.Hourly, 60 },
				{ SummaryTimescale.Daily, 24 },
				{ SummaryTimescale.Weekly, 7 },
				{ SummaryTimescale.Monthly, 30 },
				{ SummaryTimescale.Yearly, 12 }
			};

			var result = new SummaryReportResponse(datasets.Count, scales[timescale]);
			for (var n = 0; n < datasets.Count; n++)
			{
				// Starts as always-true so a dataset with no partition, device or notification
				// filter matches the whole base query.
				var expression = PredicateBuilder.New<StoredNotification>(true);
				var summary = datasets.ElementAt(n);
				// Filter partitions
				if (summary.Partitions.Count > 0)
					expression = expression.And(e => summary.Partitions.Contains(e.PartitionId));
				// Filter devices
				var devicePr = PredicateBuilder.New<StoredNotification>(false);
				// Device clauses start from false and are ORed, so a notification matches if it
				// belongs to any listed id of any listed type. Type names not in the switch add
				// nothing, so a dataset whose only device key is unknown matches no rows.
				foreach (var deviceType in summary.Devices.Keys)
				{
					switch (deviceType)
					{
						case "Door":
							var doorIds = summary.Devices[deviceType].ToArray();
							devicePr = devicePr.Or(e => e.DoorNotification != null && doorIds.Contains(e.DoorNotification.DoorId));
							break;
						case "User":
							var userIds = summary.Devices[deviceType].ToArray();
							devicePr = devicePr.Or(e => e.UserNotification != null && userIds.Contains(e.UserNotification.UserId));
							break;
						case "Panel":
							var panelIds = summary.Devices[deviceType].ToArray();
							devicePr = devicePr.Or(e => e.PanelNotification != null && panelIds.Contains(e.PanelNotification.PanelId));
							break;
						
						case "Elevator":
							var elevatorIds = summary.Devices[deviceType].ToArray();
							devicePr = devicePr.Or(e => e.ElevatorNotification != null && elevatorIds.Contains(e.ElevatorNotification.ElevatorId));
							break;
						case "Floor":
							var floorIds = summary.Devices[deviceType].ToArray();
							devicePr = devicePr.Or(e => e.FloorNotification != null && floorIds.Contains(e.FloorNotification.FloorId));
							break;
						case "Reader":
							var readerIds = summary.Devices[deviceType].ToArray();
							devicePr = devicePr.Or(e => e.ReaderNotification != null && readerIds.Contains(e.ReaderNotification.ReaderId));
							break;
						case "ActionPlan":
							var actionPlanId = summary.Devices[deviceType].ToArray();
							devicePr = devicePr.Or(e => e.ActionPlanNotification != null && actionPlanId.Contains(e.ActionPlanNotification.ActionPlanId));
							break;
						case "Input":
							var inputIds = summary.Devices[deviceType].ToArray();
							devicePr = devicePr.Or(e => e.InputNotification != null && inputIds.Contains(e.InputNotification.InputId));
							break;
						case "Output":
							var outputIds = summary.Devices[deviceType].ToArray();
							devicePr = devicePr.Or(e => e.OutputNotification != null && outputIds.Contains(e.OutputNotification.OutputId));
							break;
						case "AlarmPanel":
							var alarmIds = summary.Devices[deviceType].ToArray();
							devicePr = devicePr.Or(e => e.AlarmPanelNotification != null && alarmIds.Contains(e.AlarmPanelNotification.AlarmPanelId));
							break;
						case "AlarmPartition":
							var alarmPartitionIds = summary.Devices[deviceType].ToArray();
							devicePr = devicePr.Or(e => e.AlarmPartitionNotification != null && alarmPartitionIds.Contains(e.AlarmPartitionNotification.AlarmPartitionId));
							break;
						case "AlarmZone":
							var alarmZoneIds = summary.Devices[deviceType].ToArray();
							devicePr = devicePr.Or(e => e.AlarmZoneNotification != null && alarmZoneIds.Contains(e.AlarmZoneNotification.AlarmZoneId));
							break;
					}
				}
				// Applied only when device keys exist, because ANDing the bare false predicate
				// would remove every row.
				if (summary.Devices.Count > 0) expression = expression.And(devicePr);

				// Filter notifications
				var notPr = PredicateBuilder.New<StoredNotification>(false);
				// Each notification type ORs in one clause per state value, matched as a prefix of
				// StateVal, or, when no values were given, any state of that type. Each foreach
				// iteration gives its lambda its own value.
				foreach (var notType in summary.Notifications.Keys)
				{
					var stateVals = summary.Notifications[notType];
					if (stateVals.Count > 0)
					{
						foreach (var value in stateVals)
						{
							notPr = notPr.Or(e => e.StateType == notType && e.StateVal.StartsWith(value));
						}
					}
					else
					{
						notPr = notPr.Or(e => e.StateType == notType);
					}
				}
				if (summary.Notifications.Count > 0) expression = expression.And(notPr);

				// One database round trip per dataset; the grouping below runs in memory on the
				// loaded rows.
				var final = await query.Where(expression).ToListAsync();
				// Keys count whole elapsed units back from now, so key 0 is the most recent unit.
				// Yearly uses 30-day blocks: a row 95 days old gets key 3, and one 365 days old
				// gets key 12, whose row falls outside the range.
				var groupQuery = timescale switch
				{
					SummaryTimescale.Hourly => final.GroupBy(e => Math.Floor((now - e.UtcTime).TotalMinutes)),
					SummaryTimescale.Daily => final.GroupBy(e => Math.Floor((now - e.UtcTime).TotalHours)),
					SummaryTimescale.Weekly => final.GroupBy(e => Math.Floor((now - e.UtcTime).TotalDays)),
					SummaryTimescale.Monthly => final.GroupBy(e => Math.Floor((now - e.UtcTime).TotalDays)),
					SummaryTimescale.Yearly => final.GroupBy(e => Math.Floor((now - e.UtcTime).TotalDays / 30)),
					_ => throw new NotImplementedException(nameof(timescale)),
				};
				var datasetResult = groupQuery
					.Select(e => new { Key = e.Key, Count = e.Count() })
					.OrderBy(e => e.Key)
					.ToDictionary(k => k.Key, k => k.Count);
				foreach (var data in datasetResult)
				{
					var dataset = result.Results.ElementAt(n);
					var key = (int)data.Key;
					// For Hourly only, keys at or below -60 are moved up by 60 before the row is
					// computed.
					if (key <= -60 && timescale == SummaryTimescale.Hourly) key += 60;
					// Rows run oldest to newest: with Daily, a notification 2.5 hours old has key
					// 2 and lands in row 24 - 2 - 1 = 21, while key 0 fills row 23.
					var row = scales[timescale] - key - 1;
					// Keys outside the row range are dropped. For example, a Monthly window can
					// reach 31 days, which produces key 30 against rows 0 to 29.
					if (row >= 0 && row < dataset.Count) dataset[row] = data.Value;
				}
			}
			// Datasets keep their request order in Results, and buckets with no notifications stay
			// 0.
			return Ok(result);
		}
	}
}
