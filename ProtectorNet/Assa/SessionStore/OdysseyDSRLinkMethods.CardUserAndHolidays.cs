/*
 * Builds a controller user from a card or PIN with an optional validity window and sends it
 * through the access-control client. It then stores an OdysseyDSRLink row that ties the returned
 * controller id to the panel, user and card. It can also read day-exception groups and their
 * exceptions from a controller. A task action works per tenant: it sets each preset holiday's date
 * for the current year, saves it, and pushes that holiday to every controller in the holiday's
 * partition.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.CommonActors;
using ProtectorNet.TaskManager;
using ProtectorNet.NCE;
using Credential = ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.Credential;

namespace ProtectorNet.Assa.SessionStore
{
	public partial class OdysseyDSRLinkMethods: IOdysseyDSRLink
	{
		async Task<string> addUser(Card card, ProtectorNet.Db.User user, int dsrId, MainDatabaseContext db, AccessControlInterfaceClient accessControlInterfaceClient, int cardId)
		{

			// Slot 0 always holds the primary credential; slot 1 is filled only for PinPlusCard
			// and otherwise stays null.
			var dsrCredentials = new Credential[2];
			var credential = new Credential()
			{
				facilityCode = 0,
				value = new CredentialValue
				{
					intValueSpecified = false,
					stringValue = card.CredentialType == CredentialType.PinOnly 
						? card.PinNumber.ToString():
					_credentialConverter.ConvertBinaryStringToHex("01" + 
						_credentialConverter.EncryptCredential(
							card.SiteCode, card.CardNumber, card.CardType)),
				},
				format = card.CredentialType == CredentialType.PinOnly
					? CredentialFormat.OSDP_KEYPAD
					: CredentialFormat.FC_50_BIT,
				ordinal = 0
			};

			dsrCredentials[0] = credential;
			if (card.CredentialType == CredentialType.CardAndPin)
			{
				// The PIN becomes a second keypad credential at ordinal 1 alongside the card.
				var dsrSecondaryCredential = new Credential()
				{
					facilityCode = 0,
					value = new CredentialValue
					{
						intValueSpecified = false,
						stringValue = card.PinNumber.ToString()
					},
					format = CredentialFormat.OSDP_KEYPAD,
					ordinal = 1
				};
				dsrCredentials[1] = dsrSecondaryCredential;
			}

			// Start and end are set only when the user has those dates, so a missing date leaves
			// that side of the period unset.
			var daytimePeriod = new DateTimePeriod();
			if (user.StartedOn is not null)
			{
				var startDate = new LocalDate()
				{
					year = user.StartedOn.Value.Year,
					month = user.StartedOn.Value.Month,
					dayOfMonth = user.StartedOn.Value.Day
				};
				// Time parts are copied field by field, for example 14:30:05 gives hour 14, minute
				// 30, second 5.
				var startTime = new LocalTime()
				{
					hour = user.StartedOn.Value.Hour,
					minute = user.StartedOn.Value.Minute,
					second = user.StartedOn.Value.Second,
					millisecond = user.StartedOn.Value.Millisecond,
				};
				daytimePeriod.start = new LocalDateTime()
				{
					localDate = startDate,
					localTime = startTime
				};
			}
			if (user.ExpiresOn is not null)
			{
				var endDate = new LocalDate()
				{
					year = user.ExpiresOn.Value.Year,
					month = user.ExpiresOn.Value.Month,
					dayOfMonth = user.ExpiresOn.Value.Day
				};
				var endTime = new LocalTime()
				{
					hour = user.ExpiresOn.Value.Hour,
					minute = user.ExpiresOn.Value.Minute,
					second = user.ExpiresOn.Value.Second,
					millisecond = user.ExpiresOn.Value.Millisecond,
				};
				daytimePeriod.end= new LocalDateTime()
				{
					localDate = endDate,
					localTime = endTime
				};
			}


			var dsrUser = new ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.User()
			{
				credentials = dsrCredentials,
				validity = daytimePeriod
			};

			try 
			{
				// Each request gets a fresh GUID as its requestId, and the returned value is the
				// controller's user id, stored as DSRDestId.
				var userResponse = await accessControlInterfaceClient.addUserAsync(dsrUser,
					new DsrUUID() { requestId = Guid.NewGuid().ToString() });
				var odysseyDSRLink = new OdysseyDSRLink() 
				{
					DSRDestId = userResponse.@return,
					PanelId = dsrId,
					SourceId = user.Id,
					SourceType = DSRSourceType.User,
					CardId =  cardId,
				};
				// The link row is added only after the controller accepted the user.
				db.OdysseyDSRLink.Add(odysseyDSRLink);
				await db.SaveChangesAsync();
				return userResponse.@return;
			}
			catch(Exception ex) 
			{
				// On any failure the message is logged and null is returned in place of an id.
				_logger.LogError(ex.Message, ex);
				return null;
			}
			

		}

		public async Task GetSchedulesConsole(AccessControlInterfaceClient accessControlInterface)
		{

			// Group ids are fetched first, then the groups, then each group's exceptions by their
			// ids.
			var responses = await accessControlInterface.getDayExceptionGroupIdsAsync();
			var specialResponse = accessControlInterface.findDayExceptionGroups(responses.entity);

			foreach (var group in specialResponse)
			{
				var res = accessControlInterface.findDayExceptions(group.dayExceptionIds);
			}
		}


		/// <summary>
		/// The daily holiday task (UpdateHolidays schedules it per tenant).
		/// </summary>
		public Action<ITaskManagerHandle> UpdateHolidaysToDSR(Guid tenantId)
		{
			return handle => Task.Run(async () =>
			{
				// Each run of the action opens the tenant's database itself.
				using var db = await _databaseLocator.LocateDatabase(tenantId);
				var holidayList = await db.Holidays.FilterSoftDeleted()
															.Where(e => e.PresetHolidayType != null)
															.ToListAsync();

				var currentYear = DateTime.Now.Year.ToString();

				foreach (var item in holidayList)
				{
					var holidayDate = _holidayGenerator.GetHolidayDate(currentYear, item.PresetHolidayType);
					// When the generator returns null, the stored InitialDate is kept and that
					// holiday is still pushed.
					if (holidayDate != null) item.InitialDate = (DateTime)holidayDate;

					await db.SaveChangesAsync();

					// Controllers are chosen by matching PartitionId, and soft-deleted ones are
					// excluded.
					var dsrDevices = await db.AssaDSR.FilterSoftDeleted()
						.Where(e => e.PartitionId == item.PartitionId)
						.ToListAsync();

					foreach (var device in dsrDevices)
					{
						// A new connection and client are created for every device.
						var dsr = GetDSRConnection(tenantId, device.DSRAddress);
						var accessControlClient = dsr.CreateConfiguredAccessControlClient();
						await _dSRSchedulerHelper.AddOrModifyHolidayAndModifyExceptionGroup(db, accessControlClient, device.Id, item);
					}
				}
			}).GetAwaiter().GetResult();
		}

	}
}
