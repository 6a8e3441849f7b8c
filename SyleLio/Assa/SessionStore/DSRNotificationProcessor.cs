/*
 * Polls every gateway of one tenant for new log entries, door by door, and turns each entry into
 * notifications, status-tracker updates and last-access stamps for cardholders. GetNewLogs opens
 * the tenant database and fetches each door's logs over the gateway's access-control client. It
 * hands them to LogsProcessing, which sends alarm-family entries to RunAlarmLogs and all others to
 * RunLogs. Both map a log code to notifications, using GetCard and ProcessInvalidCard to resolve
 * the credential in the entry's data. PostProcessing then attaches a camera link where the door
 * has one and submits each notification. The same database context and status-tracker entries are
 * shared by every step of one pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Database.SQL;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Locksets.SolriRex;
using ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.Assa.SessionStore
{
	/// <summary>
	/// Holds no per-pass state of its own; everything a pass needs comes from the injected services
	/// and the database context passed down from GetNewLogs.
	/// </summary>
	public class DSRNotificationProcessor : IDSRNotificationProcessor
	{
		/// <summary>
		/// Supplies the per-gateway connection that builds the access-control client used to pull
		/// logs.
		/// </summary>
		protected readonly IOdysseyDSRLink _odysseyDSRLink;
		/// <summary>
		/// Writes the door's status back after its logs are processed, given the panel's status
		/// entry.
		/// </summary>
		protected readonly IDSRAccessPointLink _dsrAccessPointLink;
		private readonly ITenantDatabaseLocator _databaseLocator;
		private readonly INotificationProcessor _notificationProcessor;
		private readonly ILogger<DSRNotificationProcessor> _logger;
		private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
		/// <summary>
		/// Turns raw credential strings into card number and site code, and binary strings into
		/// hex.
		/// </summary>
		private readonly ICredentialConverter _stringConverter;
		/// <summary>
		/// Shared in-memory status tree: panel entries keyed by ParentPanelId, with door children
		/// keyed by door Id.
		/// </summary>
		private readonly IStatusTracker _statusTracker;
		private readonly ITimeProvider _timeProvider;
		/// <summary>
		/// Used both for last-access and last-swipe stamps on cards and for finding a camera linked
		/// to a door.
		/// </summary>
		private readonly IPanelDataManager _panelDataManager;
		private readonly IDeviceFeatureCache _featureCache;

		/// <summary>
		/// All collaborators arrive through dependency injection; the constructor only stores them.
		/// </summary>
		public DSRNotificationProcessor(IOdysseyDSRLink odysseyDSRLink
			, IDSRAccessPointLink dsrAccessPointLink
			, ITenantDatabaseLocator databaseLocator
			, INotificationProcessor notificationProcessor
			, ILogger<DSRNotificationProcessor> logger
			, IMultiTenantConfigurationManager multiTenantConfigurationManager
			, ICredentialConverter stringConverter
			, IStatusTracker statusTracker
			, ITimeProvider timeProvider
			, IPanelDataManager panelDataManager
			, IDeviceFeatureCache featureCache)
		{
			this._odysseyDSRLink = odysseyDSRLink;
			this._dsrAccessPointLink = dsrAccessPointLink;
			this._databaseLocator = databaseLocator;
			this._notificationProcessor = notificationProcessor;
			this._logger = logger;
			this._multiTenantConfigurationManager = multiTenantConfigurationManager;
			_stringConverter = stringConverter;
			_statusTracker = statusTracker;
			this._timeProvider = timeProvider;
			_panelDataManager = panelDataManager;
			this._featureCache = featureCache;
		}

		/// <summary>
		/// Returns a status string instead of throwing: "Events Added" when the loop finishes, or
		/// the exception message when any step fails.
		/// </summary>
		public async Task<string> GetNewLogs(Guid tenantId)
		{
			// The context is disposed when the method returns, so every method below that receives
			// db must finish before then; all of them are awaited inside this scope.
			using var db = await this._databaseLocator.LocateDatabase(tenantId);
			try
			{

				// Soft-deleted gateways are excluded before any connection is attempted.
				var dsrs = await db.AssaDSR.FilterSoftDeleted().ToListAsync();
				foreach (var assaDSR in dsrs)
				{
					if (!assaDSR.ShowEvents) continue;
					// A gateway with no connection for this tenant and address is skipped, and the
					// loop moves on to the next one.
					var connection = _odysseyDSRLink.GetDSRConnection(tenantId, assaDSR.DSRAddress);
					if (connection is null)
					{
						continue;
					}
					// A client that cannot be built also only skips this gateway.
					var accessControlClient = connection.CreateConfiguredAccessControlClient();

					if (accessControlClient is null)
					{
						continue;
					}

					// ParentPanel.Site is loaded because LogsProcessing needs the site's time zone
					// and ProcessInvalidCard reads the site's card formats. InsideReader is loaded
					// so notifications can name the reader.
					var accessPoints = await db.DSRAccessPoint
							.Include(e => e.ParentPanel).ThenInclude(e => e.Site)
							.Include(e => e.InsideReader)
							.Where(e => e.ParentPanelId == assaDSR.Id)
							.FilterSoftDeleted()
							.ToListAsync()
						;

					foreach (var door in accessPoints)
					{
						// Doors with ShowEvents off are never polled, so their logs are not
						// fetched or processed here.
						if (!door.ShowEvents)
						{
							continue;
						}
						// Logs are requested per door by its access-point id, one call per door.
						var logs = await accessControlClient.getNewLogsAsync(door.AccesPointId);
						var logEntries = logs.logEntry;

						await LogsProcessing(logEntries, door, db, tenantId);
						// Get does not create an entry. It finds one only if RunLogs or
						// RunAlarmLogs, now or on an earlier pass, added the panel entry through
						// GetOrAdd. That is why the door status update comes after LogsProcessing.
						var dsrStatus = _statusTracker.Get(tenantId, StatusEntityCategory.Panel, door.ParentPanelId); ;
						if (dsrStatus != null)
						{
							var lockStatus = await _dsrAccessPointLink.AddUpdateDoorStatus(tenantId, dsrStatus, door);
						}
					}
				}
				return "Events Added";
			}
			catch (Exception ex)
			{
				// An exception from any gateway or door ends the whole pass, so later gateways
				// wait until the next call.
				_logger.LogError(ex.Message, ex);
				return ex.Message.ToString();
			}
		}

		/// <summary>
		/// Every entry is converted with the time zone of the door's site, found by its standard
		/// name.
		/// </summary>
		public async Task LogsProcessing(LogEntry[] logs, DSRAccessPoint door, MainDatabaseContext db, Guid tenantId)
		{
			var timeZone =
				SystemTimeZoneHelper.FindTimeZoneByStandardName(door.ParentPanel.Site.TimeZone);

			foreach (var log in logs)
			{
				var type = log.origin.logOriginType;
				var originId = log.origin.originId;
				var family = log.family;


				var code = log.code;
				// The gateway timestamp is marked Unspecified so that
				// TimeZoneInfo.ConvertTimeToUtc treats it as time in the given zone. With Kind Utc
				// or Local and a different zone, that call throws.
				var time = DateTime.SpecifyKind(log.timeStamp, DateTimeKind.Unspecified);
				var logdata = log.logData;
				// Entries are handled one at a time and in order. Each handler catches its own
				// exceptions, so a failing entry does not stop the rest of the array.
				if (family == LogFamily.ALARM) await RunAlarmLogs(door, time, code, logdata, db, tenantId, timeZone);
				else await RunLogs(door, time, code, logdata, db, tenantId, timeZone);

			}
		}

		/// <summary>
		/// Handles non-alarm log codes. It gets or creates the status entries, resolves the card,
		/// builds zero or more notifications for the code and submits them through PostProcessing.
		/// </summary>
		public async Task RunLogs(DSRAccessPoint door, DateTime time, LogCode code, LogData[] logData, MainDatabaseContext db, Guid tenantId, TimeZoneInfo timeZone)
		{
			try
			{
				// The factory runs only when no panel entry exists yet. It seeds the entry from
				// the door's parent panel as a DSR panel type.
				var dsrStatus = (IStatusEntity)_statusTracker.GetOrAdd(tenantId, StatusEntityCategory.Panel, door.ParentPanelId,
					e => new PanelStatusEntity(tenantId, (uint)door.ParentPanelId, door.ParentPanel.PanelMacAddress, Controllers.Gen1.Status.Enums.PanelEntityType.AssaDSR, door.ParentPanel.PartitionId, door.ParentPanel.SiteId, _timeProvider, _featureCache, null));

				// The `as` cast yields null if the child is some other type. Each state update
				// below is guarded by a null check for this reason.
				var locksetStatus = dsrStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, door.Id, Controllers.Gen1.Status.Enums.DoorEntityType.AssaLockset.ToString()) as DoorStatusEntity;

				// Local to UTC and back: utctime is stored on the notification, and _localTime is
				// the same instant expressed in the site zone.
				var utctime = TimeZoneInfo.ConvertTimeToUtc(time, timeZone);
				var _localTime = TimeZoneInfo.ConvertTimeFromUtc(utctime, timeZone);

				// A factory rather than one shared object, so every notification added below is a
				// fresh context carrying the same customer, partition, times, panel and door.
				Func<CreateNotificationContext> notificationCreator =
					() => NotificationHelpers.CreateNotification(door.ParentPanel.CustomerId, door.ParentPanel.PartitionId, utctime,
							_localTime)
						.AddPanel(door.ParentPanel)
						.AddDoor(door);


				var notifications = new List<CreateNotificationContext>();
				// Null when the entry has no userId or no linked card. Cases that need a
				// cardholder check for null before using it.
				var card = await GetCard(logData, db);
				switch (code)
				{
					case LogCode.A301:
						notifications.Add(notificationCreator()
							.WithStateType("DOOR_LOCK_STATE")
							.WithStateVal("UNLOCKED"));
						// The granted and swiped stamps are written only when a card resolved; the
						// unlock notification is sent either way.
						if (card is not null)
						{
							await _panelDataManager.LastAccessGranted(tenantId, card.Id, utctime);
							await _panelDataManager.LastCardSwiped(tenantId, card.Id, utctime);
						}
						break;
					// Three outcomes. A card credential gives CARD_INVALID with site code, card
					// number and card type. A PIN gives INCORRECT_PIN with the PIN value. If no
					// credential could be read, INCORRECT_PIN is sent with 0.
					case LogCode.A302:
						var invalidResult = await ProcessInvalidCard(logData, db, door);
						if (invalidResult is not null && invalidResult.CredentialType != CredentialType.PinOnly)
							notifications.Add(notificationCreator()
								.WithStateType("READER_ACCESS_DENIED")
								.WithStateVal("CARD_INVALID",
									invalidResult.SiteCode, invalidResult.CardNumber, (int)invalidResult.CardType)
								.AddUser(card?.User, card)
								.AddReader(door.InsideReader));
						else if (invalidResult is not null && invalidResult.CredentialType == CredentialType.PinOnly)
							notifications.Add(notificationCreator()
					.WithStateType("READER_ACCESS_DENIED")
					.WithStateVal("INCORRECT_PIN",
						invalidResult.CardNumber)
					.AddReader(door.InsideReader));
						else notifications.Add(notificationCreator()
							.WithStateType("READER_ACCESS_DENIED")
							.WithStateVal("INCORRECT_PIN",
								0)
							.AddReader(door.InsideReader));
						if (card is not null)
						{
							await _panelDataManager.LastCardSwiped(tenantId, card.Id, utctime);

						}
						break;
					case LogCode.A304:
					// Both codes share one branch, and nothing is sent unless a card resolved.
					case LogCode.A2A:
						if (card is not null) notifications.Add(notificationCreator()
							.WithStateType("READER_ACCESS_DENIED")
							.WithStateVal("WRONG_TZ")
							.AddUser(card.User, card)
							.AddReader(door.InsideReader));
						break;
					case LogCode.A2DEF:
						if (card is not null) notifications.Add(notificationCreator()
							.WithStateType("READER_ACCESS_DENIED")
							.WithStateVal("INVALID_LAST_WORK_DATE")
							.AddUser(card.User, card)
							.AddReader(door.InsideReader));
						break;
					case LogCode.A220010:
						// A null DisableForcedOpen counts as enabled; only an explicit true
						// suppresses the notification.
						if (door.DisableForcedOpen == null || !door.DisableForcedOpen.Value)
							notifications.Add(notificationCreator()
								.WithStateType("DOOR_CONTACT_STATE")
								.WithStateVal("FORCED_OPEN"));
						break;
					case LogCode.A220020:
						if (door.DisableHeldOpen == null || !door.DisableHeldOpen.Value)
							notifications.Add(notificationCreator()
								.WithStateType("DOOR_CONTACT_STATE")
								.WithStateVal("HELD_OPEN"));
						break;
					case LogCode.A226:
						// Battery notifications are dropped for access points of type
						// "SxPx_Powered", compared as an exact string.
						if (door.AccessPointType != "SxPx_Powered")
							notifications.Add(notificationCreator()
							.WithStateType("Assa_LOCK_BATTERY_STATUS")
							.WithStateVal("ASSA_LOCK_LOW_BATTERY"));
						break;
					case LogCode.A229:
						if (door.AccessPointType != "SxPx_Powered")
							notifications.Add(notificationCreator()
							.WithStateType("Assa_LOCK_BATTERY_STATUS")
							.WithStateVal("ASSA_LOCK_DEPLETED_BATTERY"));
						break;
					case LogCode.IO60:
						notifications.Add(notificationCreator()
							.WithStateType("READER_STATUS")
							.WithStateVal("TAMPER_TAMPERED")
							.AddReader(door.InsideReader));
						break;
					case LogCode.A20A:
					// The UAPM swipe notification needs a card, but the LOCKED notification is
					// always added.
					case LogCode.A212:
						if (card is not null)
							notifications.Add(notificationCreator()
							.WithStateType("READER_UAPM_SWIPE")
							.WithStateVal(
								"UAPM_SWIPE_ACTIVATED_BY_USER")
							.AddUser(card.User, card)
							.AddReader(door.InsideReader));
						notifications.Add(notificationCreator()
							.WithStateType("DOOR_LOCK_STATE")
							.WithStateVal("LOCKED"));
						if (locksetStatus is not null)
						{
							// The override is set to Cleared before RESUMED is added. A repeat of
							// this code therefore finds it already Cleared and sends no second
							// RESUMED.
							if (locksetStatus.Override != OverrideType.NoOverride)
							{
								locksetStatus.UpdateState("Override", OverrideType.NoOverride);
								notifications.Add(notificationCreator()
									.WithStateType("DOOR_OVERRIDE_STATE")
									.WithStateVal("RESUMED"));
							}
						}
						break;
					case LogCode.A211:
						if (locksetStatus is not null)
						{
							// The tracker first records the schedule mode and Online override. The
							// notifications after it carry the same mode, so the tracked state and
							// the message agree.
							locksetStatus.UpdateState("TimeZone", DoorTimeZoneMode.Lockdown);
							locksetStatus.UpdateState("Override", OverrideType.OverriddenUntilResume);
						}
						notifications.Add(notificationCreator()
												.WithStateType("DOOR_LOCK_STATE")
												.WithStateVal("LOCKED"));
						notifications.Add(notificationCreator()
							.WithStateType("DOOR_OVERRIDE_STATE")
							.WithStateVal("MANUAL",
								DoorTimeZoneMode.Lockdown));
						break;
					case LogCode.A20F:
						if (card is not null)
							notifications.Add(notificationCreator()
							.WithStateType("READER_UAPM_SWIPE")
							.WithStateVal(
								"UAPM_SWIPE_ACTIVATED_BY_USER")
							.AddUser(card.User, card)
							.AddReader(door.InsideReader));
						notifications.Add(notificationCreator()
							.WithStateType("DOOR_LOCK_STATE")
							.WithStateVal("UNLOCKED"));
						if (locksetStatus is not null)
						{
							// Same clear-once rule as the locking branch above, here paired with
							// UNLOCKED.
							if (locksetStatus.Override != OverrideType.NoOverride)
							{
								locksetStatus.UpdateState("Override", OverrideType.NoOverride);
								notifications.Add(notificationCreator()
									.WithStateType("DOOR_OVERRIDE_STATE")
									.WithStateVal("RESUMED"));

							}
						}
						break;
					case LogCode.IO70:
						notifications.Add(notificationCreator()
							.WithStateType("DOOR_CONTACT_STATE")
							.WithStateVal("OPEN"));
						break;
					case LogCode.IO71:
						notifications.Add(notificationCreator()
							.WithStateType("DOOR_CONTACT_STATE")
							.WithStateVal("CLOSED"));
						break;
					case LogCode.A20E:
						if (locksetStatus is not null)
						{
							locksetStatus.UpdateState("TimeZone", DoorTimeZoneMode.Unlock);
							locksetStatus.UpdateState("Override", OverrideType.OverriddenUntilResume);
						}

						notifications.Add(notificationCreator()
							.WithStateType("DOOR_LOCK_STATE")
							.WithStateVal("UNLOCKED"));
						notifications.Add(notificationCreator()
							.WithStateType("DOOR_OVERRIDE_STATE")
							.WithStateVal("MANUAL",
								DoorTimeZoneMode.Unlock));
						break;
					case LogCode.A224:
						if (card is not null)
						{
							notifications.Add(notificationCreator()
							.WithStateType("READER_ACCESS_DENIED")
							.WithStateVal("READER_LOCKDOWN")
							.AddUser(card.User, card)
							.AddReader(door.InsideReader));
						}
						
						break;
					case LogCode.A20B:
						if (locksetStatus is not null)
						{
							locksetStatus.UpdateState("TimeZone", DoorTimeZoneMode.Card);
							locksetStatus.UpdateState("Override", OverrideType.OverriddenUntilResume);
						}

						notifications.Add(notificationCreator()
							.WithStateType("DOOR_LOCK_STATE")
							.WithStateVal("LOCKED"));
						notifications.Add(notificationCreator()
							.WithStateType("DOOR_OVERRIDE_STATE")
							.WithStateVal("MANUAL",
								DoorTimeZoneMode.Card));
						break;
					// Resets the tracked mode to NormalSchedule and sends a DOOR_LOCK_STATE of
					// RESUMED rather than a lock value.
					case LogCode.A215:
						if (locksetStatus is not null)
						{
							locksetStatus.UpdateState("TimeZone", DoorTimeZoneMode.Card);
							locksetStatus.UpdateState("Override", OverrideType.OverriddenUntilResume);
						}

						notifications.Add(notificationCreator()
							.WithStateType("DOOR_LOCK_STATE")
							.WithStateVal("RESUMED"));
						break;
					case LogCode.A2F0:
						if (card is not null)
						{
							notifications.Add(notificationCreator()
							.WithStateType("READER_ACCESS_DENIED")
							.WithStateVal("INVALID_LAST_WORK_DATE")
							.AddUser(card.User, card)
							.AddReader(door.InsideReader));
						}
						break;
					// In this handler online and offline are sent as DOOR_STATUS. RunAlarmLogs
					// sends the same codes as PANEL_STATUS.
					case LogCode.A230:
						notifications.Add(notificationCreator()
							.WithStateType("DOOR_STATUS")
							.WithStateVal("ONLINE"));
						break;
					case LogCode.A231:
						notifications.Add(notificationCreator()
							.WithStateType("DOOR_STATUS")
							.WithStateVal("OFFLINE"));
						break;
					// Unlisted codes produce an empty list, and PostProcessing then sends nothing.
					default:
						break;
				}
				await PostProcessing(notifications, tenantId);
			}
			catch (Exception ex)
			{
				// Logged and swallowed so LogsProcessing can go on to the next entry.
				_logger.LogError(ex.Message, ex);
			}
		}

		/// <summary>
		/// Handles alarm-family entries. The setup matches RunLogs, but it has its own code table.
		/// </summary>
		public async Task RunAlarmLogs(DSRAccessPoint door, DateTime time, LogCode code, LogData[] logData, MainDatabaseContext db, Guid tenantId, TimeZoneInfo timeZone)
		{
			try
			{
				var dsrStatus = (IStatusEntity)_statusTracker.GetOrAdd(tenantId, StatusEntityCategory.Panel, door.ParentPanelId,
					e => new PanelStatusEntity(tenantId, (uint)door.ParentPanelId, door.ParentPanel.PanelMacAddress, Controllers.Gen1.Status.Enums.PanelEntityType.AssaDSR, door.ParentPanel.PartitionId, door.ParentPanel.SiteId, _timeProvider, _featureCache, null));

				var locksetStatus = dsrStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, door.Id, Controllers.Gen1.Status.Enums.DoorEntityType.AssaLockset.ToString()) as DoorStatusEntity;

				var utctime = TimeZoneInfo.ConvertTimeToUtc(time, timeZone);
				var _localTime = TimeZoneInfo.ConvertTimeFromUtc(utctime, timeZone);

				Func<CreateNotificationContext> notificationCreator =
						() => NotificationHelpers.CreateNotification(door.ParentPanel.CustomerId, door.ParentPanel.PartitionId, utctime,
								_localTime)
							.AddPanel(door.ParentPanel)
							.AddDoor(door);


				var notifications = new List<CreateNotificationContext>();
				var card = await GetCard(logData, db);
				switch (code)
				{
					case LogCode.A220010:
						if (door.DisableForcedOpen == null || !door.DisableForcedOpen.Value)
							notifications.Add(notificationCreator()
								.WithStateType("DOOR_CONTACT_STATE")
								.WithStateVal("FORCED_OPEN"));
						break;
					case LogCode.A220020:
						if (door.DisableHeldOpen == null || !door.DisableHeldOpen.Value)
							notifications.Add(notificationCreator()
								.WithStateType("DOOR_CONTACT_STATE")
								.WithStateVal("HELD_OPEN"));
						break;
					case LogCode.IO72:
						notifications.Add(notificationCreator()
							.WithStateType("DOOR_CONTACT_STATE")
							.WithStateVal("OPEN"));
						break;
					// Alarm-family online and offline are reported as PANEL_STATUS.
					case LogCode.A230:
						notifications.Add(notificationCreator()
							.WithStateType("PANEL_STATUS")
							.WithStateVal("ONLINE"));
						break;
					case LogCode.A231:
						notifications.Add(notificationCreator()
							.WithStateType("PANEL_STATUS")
							.WithStateVal("OFFLINE"));
						break;
					case LogCode.USER_ACCESS_APPROVED:
						notifications.Add(notificationCreator()
							.WithStateType("DOOR_LOCK_STATE")
							.WithStateVal("LOCKED"));
						break;
					// Here the last-access stamp uses utctime directly, and the granted
					// notification is sent only when a card resolved.
					case LogCode.A22B:
						if (card is not null)
						{
							await _panelDataManager.LastAccessGranted(tenantId, card.Id, utctime);
							notifications.Add(notificationCreator()
							.WithStateType("READER_ACCESS_GRANTED")
							.WithStateVal("ACCESS_GRANTED")
							.AddUser(card.User, card)
							.AddReader(door.InsideReader));
						}
						break;
					case LogCode.A254:
						if (door.DisableHeldOpen == null || !door.DisableHeldOpen.Value)
							notifications.Add(notificationCreator()
								.WithStateType("DOOR_CONTACT_STATE")
								.WithStateVal("HELD_OPEN"));
						break;
					case LogCode.IO70:
						notifications.Add(notificationCreator()
							.WithStateType("DOOR_CONTACT_STATE")
							.WithStateVal("OPEN"));
						break;
					case LogCode.A302:
						// When the credential cannot be read (null result), this handler adds no
						// notification.
						var invalidResult = await ProcessInvalidCard(logData, db, door);
						if (invalidResult is not null && invalidResult.CredentialType != CredentialType.PinOnly)
							notifications.Add(notificationCreator()
								.WithStateType("READER_ACCESS_DENIED")
								.WithStateVal("CARD_INVALID",
									invalidResult.SiteCode, invalidResult.CardNumber, (int)invalidResult.CardType)
								.AddUser(card?.User, card)
								.AddReader(door.InsideReader));
						else if (invalidResult is not null && invalidResult.CredentialType == CredentialType.PinOnly)
							notifications.Add(notificationCreator()
								.WithStateType("READER_ACCESS_DENIED")
								.WithStateVal("INCORRECT_PIN",
									invalidResult.CardNumber)
								.AddReader(door.InsideReader));
						break;
					default:
						break;
				}
				await PostProcessing(notifications, tenantId);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex.Message, ex);
			}
		}

		/// <summary>
		/// Returns null when any of the three credential entries is missing or the converter cannot
		/// give a site code. A non-numeric bit count makes int.Parse throw, and the caller's catch
		/// handles that.
		/// </summary>
		public async Task<InvalidCardResult> ProcessInvalidCard(LogData[] logData, MainDatabaseContext db, DSRAccessPoint door)
		{
			var primaryCredential = logData.Where(e => e.name == "primaryCredential").FirstOrDefault();
			var primaryCredentialBits = logData.Where(e => e.name == "primaryCredentialBits").FirstOrDefault();
			var primaryCredentialType = logData.Where(e => e.name == "primaryCredentialType").FirstOrDefault();
			// All three entries must be present; one missing one is enough to return null.
			if (!(primaryCredential is not null && primaryCredentialBits is not null && primaryCredentialType is not null))
				return null;

			string credentialString = primaryCredential.value.stringValue;
			int cardLength = int.Parse(primaryCredentialBits.value.stringValue);


			credentialString = AssaCredentialString(credentialString, cardLength);
			// PIN entries skip card-format detection. The credential string is parsed as a uint
			// and returned as the card number with site code 0.
			if (primaryCredentialType.value.stringValue == "FIELDTYPE_PIN")
			{
				
				return new InvalidCardResult
				{
					CredentialType = CredentialType.PinOnly,
					SiteCode = 0,
					CardNumber = uint.Parse(credentialString)
				};
			}

			// HIDStandard is the fallback for any bit length not listed below, and for a 35-bit
			// credential whose format is not XceedID.
			CardType cardType = CardType.HIDStandard;
			// The panel's own formats are used when OverrideSitesCardFormats is set; otherwise the
			// site's formats apply. The same choice is made for each width.
			CardFormat32Bit _32bit = door.ParentPanel.OverrideSitesCardFormats ? door.ParentPanel.CardFormat32Bit : door.ParentPanel.Site.CardFormat32Bit;
			CardFormat34Bit _34bit = door.ParentPanel.OverrideSitesCardFormats ? door.ParentPanel.CardFormat34Bit : door.ParentPanel.Site.CardFormat34Bit;
			CardFormat35Bit _35bit = door.ParentPanel.OverrideSitesCardFormats ? door.ParentPanel.CardFormat35Bit : door.ParentPanel.Site.CardFormat35Bit;
			CardFormat36Bit _36bit = door.ParentPanel.OverrideSitesCardFormats ? door.ParentPanel.CardFormat36Bit : door.ParentPanel.Site.CardFormat36Bit;
			CardFormat37Bit _37bit = door.ParentPanel.OverrideSitesCardFormats ? door.ParentPanel.CardFormat37Bit : door.ParentPanel.Site.CardFormat37Bit;
			// Worked case: 34 bits on a panel whose chosen 34-bit format is HIDC10001 gives
			// HIDC10001; any other 34-bit format gives HID.
			if (cardLength == 26) cardType = CardType.HIDStandard;
			else if (cardLength == 32)
			{
				if (_32bit == CardFormat32Bit.Kantech) cardType = CardType.Kantech;
				else if (_32bit == CardFormat32Bit.CSN) cardType = CardType.CSN;
				else cardType = CardType.CSNType2;
			}

			else if (cardLength == 34)
			{
				if (_34bit == CardFormat34Bit.HIDC10001) cardType = CardType.HIDC10001;
				else cardType = CardType.HID;
			}

			else if (cardLength == 35)
			{
				if (_35bit == CardFormat35Bit.XceedID) cardType = CardType.XceedID35;
			}

			else if (cardLength == 36)
			{
				if (_36bit == CardFormat36Bit.Continental) cardType = CardType.Continental;
				else cardType = CardType.KeyscanIndala;
			}

			else if (cardLength == 37)
			{
				if (_37bit == CardFormat37Bit.Interlogix) cardType = CardType.Interlogix;
				else cardType = CardType.XceedID37;
			}

			else if (cardLength == 40 || cardLength == 41) { cardType = CardType.Valnebex; }
			else if (cardLength == 42) cardType = CardType.Valnebex;
			else if (cardLength == 50) cardType = CardType.NORLETO;

			// Item1 is read as the card number and Item2 as the site code. An Item2 of -1 is
			// treated as a failed conversion.
			var siteCodeCardNumber = _stringConverter.ConvertCredentialString(credentialString, cardType);
			if (siteCodeCardNumber.Item2 == -1)
			{
				return null;
			}

			return new InvalidCardResult
			{
				CredentialType = CredentialType.CardAndPin,
				CardType = cardType,
				SiteCode = siteCodeCardNumber.Item2,
				CardNumber = siteCodeCardNumber.Item1
			};
		}

		/// <summary>
		/// Lengths under 32 bits are returned unchanged. Longer ones are converted from hex to
		/// binary, have leading characters removed and are converted back to hex.
		/// </summary>
		public string AssaCredentialString(string credentialString, int length)
		{
			if (length < 32) return credentialString;
			else
			{
				// Convert.ToInt64 with base 16 throws on a non-hex string or on a value above
				// long.MaxValue, and that exception reaches the caller's catch.
				var bits = Convert.ToString(Convert.ToInt64(credentialString, 16), 2);
				bits = bits.StartsWith("0") ? bits.Substring(2) : bits.Substring(1);
				return _stringConverter.ConvertBinaryStringToHex(bits);
			}
		}

		/// <summary>
		/// Maps the gateway's userId to a card in two lookups: first the Underlined-source link row
		/// whose DSRDestId matches, then that row's CardId, with the user loaded.
		/// </summary>
		public async Task<Card> GetCard(LogData[] logData, MainDatabaseContext db)
		{
			// Only the first "userId" entry is used; entries with other names are ignored.
			var userLogData = logData.Where(e => e.name == "userId").FirstOrDefault();
			if (userLogData is not null)
			{
				string dsrUserId = userLogData.value.stringValue;
				var odysseyLinkObject = await db.OdysseyDSRLink.Where(e =>
						e.DSRDestId == dsrUserId && e.SourceType == DSRSourceType.User)
					.FirstOrDefaultAsync();
				// A link row without a CardId ends the lookup just as a missing row does.
				if (odysseyLinkObject is null || odysseyLinkObject.CardId is null) return null;
				var card = await
					db.Cards
						.Include(e => e.User)
						.Where(e => e.Id == odysseyLinkObject.CardId)
						.FirstOrDefaultAsync();
				if (card is null) return null;
				return card;
			}
			return null;
		}

		/// <summary>
		/// Adds a camera link to a notification whose door has a camera. Notifications without a
		/// door, or whose door has no camera, are left unchanged.
		/// </summary>
		private async Task SetCameraAssociationIfApplicableAsync(Guid tenantId, CreateNotificationContext notification)
		{
			var doorId = notification.GetRelatedDoorId();
			if (!doorId.HasValue)
				return;

			var cameraDevice =
				await this._panelDataManager.HasCameraForDoor(tenantId, doorId.Value);
			if (cameraDevice == null)
				return;

			try
			{
				// The camera's own time zone, found by standard name, sets the timestamp passed
				// with the link, formatted to milliseconds with no offset.
				var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(cameraDevice.TimeZone);
				var integratorTime = TimeZoneInfo.ConvertTime(notification.UtcTime, TimeZoneInfo.Utc, tzInfo);
				notification.AddCamera(cameraDevice, integratorTime.ToString("yyyy-MM-ddTHH:mm:ss.fff"));
			}
			catch (Exception e)
			{
				// A time-zone or link failure is only logged, and the notification is still
				// submitted without the camera.
				this._logger.LogError(e, "Failed to build camera assocation to notification");
			}
		}

		/// <summary>
		/// Submits notifications in list order, one at a time.
		/// </summary>
		public async Task PostProcessing(List<CreateNotificationContext> notifications, Guid tenantId)
		{
			foreach (var notification in notifications)
			{
				if (notification == null)
					continue;

				// The camera is attached before Finalize is called, so the finalized notification
				// includes it.
				await this.SetCameraAssociationIfApplicableAsync(tenantId, notification);
				await _notificationProcessor.Process(tenantId, notification.Finalize());

			}
		}

	}
}
