/*
 * Creates a visitor pass for an elevator reader for the calling mobile user, limited in uses and
 * dates. The request must pass checks on the user's card, reader permission and credential flags.
 * Any dates are then parsed, and the time between them is checked against the credential's
 * maximum. The new pass is attached to the credential and a notification of the action is sent for
 * the tenant. The database is then saved and the pass identifier is returned.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common;

using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

using ProtectorNet.CacheTools;
using ProtectorNet.Config.Abstract;
using ProtectorNet.WebServices;
using ProtectorNet.Notifications;
using ProtectorNet.CommonActors;
using Microsoft.AspNetCore.Http;

namespace ProtectorNet.WebAPI.UserControllers.UserDoorsService
{
	public partial class UserDoorsService : UserServiceBase
	{

		/// <summary>
		/// Generates a link that can be used to allow a visitor access though a specific reader
		/// </summary>
		/// <param name="request"></param>
		/// <returns> The identifier of the created link </returns>
		[HttpPost("/api/Mobile/Elevator/VisitorPass")]
		[IgnoreLicenseRequestFilter]
		public async Task<ActionResult> GenerateElevatorVisitorLink([FromBody] VisitorLinkRequest request)
		{

			using MainDatabaseContext _db = await GetDb();
			var tenant = await GetTenant();

			var userCard = await GetUserCard(_db);
			if (userCard is null)
				return Unauthorized();

			// A null result, whatever its cause, is reported as a not-found error on ReaderId
			// rather than as unauthorized.
			var readerAssignment = await FindElevatorByUserPermission(userCard, request.ReaderId);
			if (readerAssignment is null)
				return ReturnNotFoundError(nameof(request.ReaderId), request.ReaderId);

			if (!userCard.MobileCredential.HasVisitorAccessLink)
				return Unauthorized();
			
			if (userCard.User.PreventRemoteUnlock)
				return Unauthorized();
			

			// An empty or missing date leaves that end of the pass open; a non-empty one must
			// match the exact day-first format, and the end may not precede the start, or a
			// validation error is returned.
			if ((!string.IsNullOrEmpty(request.StartDate) && !DateTime.TryParseExact(request.StartDate, "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _))
				|| (!string.IsNullOrEmpty(request.EndDate) && !DateTime.TryParseExact(request.EndDate, "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _)))
				return await ReturnValidationError(request, new ValidationResult(Lang.Validation.InvalidDate));
			DateTime? from = null;
			if (!string.IsNullOrEmpty(request.StartDate))
				from = DateTime.ParseExact(request.StartDate, "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

			DateTime? to = null;
			if (!string.IsNullOrEmpty(request.EndDate))
				to = DateTime.ParseExact(request.EndDate, "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

			if (to < from)
				return await ReturnValidationError(request, new ValidationResult(Lang.Validation.InvalidDate));

			float? VisitorPassMaxDuration = userCard.MobileCredential.VisitorPassMaxDuration;
			// Days counts whole days only, so 01/01 00:00 to 04/01 12:00 gives 3 and passes a
			// maximum of 3.
			if (VisitorPassMaxDuration != null && (to == null || from == null || (to - from).Value.Days > VisitorPassMaxDuration))
			{
				return await ReturnValidationError(request,
				   new ValidationResult(string.Format(Lang.Validation.DurationMax,VisitorPassMaxDuration, Lang.PropName.Prop_Days)));
			}

			VisitorAccessLink link = new VisitorAccessLink()
			{
				NumOfUses = request.NumOfUses,
				ExpiresOn = to,
				StartedOn = from,
				Identifier = Guid.NewGuid(),
				ReaderId = readerAssignment.Reader.Id,
				CreatedOn = DateTime.Now
			};

			userCard.MobileCredential.VisitorAccessLinks.Add(link);

			Elevator? elevator = await _db.Elevators.Where(e => e.ReaderId == readerAssignment.ReaderId).FirstOrDefaultAsync();
			var operation = ProtectorNet.Notifications.NotificationHelpers.CreateNotification(
						userCard.CustomerId, readerAssignment.Reader.ParentPanel.PartitionId,
						DateTime.UtcNow, DateTime.Now, "USER_APP_ACTION")
						.AddReader(readerAssignment.Reader)
						.AddUser(userCard.User, userCard)
						.AddPanel(readerAssignment.Reader.ParentPanel)
						.AddElevator(elevator)
						.WithStateVal("CREATED_VISITOR_PASS", request.NumOfUses == -1 ? "Unlimited" : request.NumOfUses);
			await _notificationProcessor.Process(tenant.Id, operation.Finalize());


			// Saving comes after the notification is processed and stores the link added to the
			// credential's collection.
			await _db.SaveChangesAsync();
			return Ok(link.Identifier);
		}
		}
	}
