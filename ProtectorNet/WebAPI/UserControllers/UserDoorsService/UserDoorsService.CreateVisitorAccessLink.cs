/*
 * Creates a time-limited visitor pass for one reader on behalf of the calling mobile user. It
 * resolves the caller's card and picks the reader by one of two paths, checks the credential's
 * visitor-pass right, then parses and limits the dates. The new link is attached to the caller's
 * mobile credential and an audit notification is processed before SaveChangesAsync persists the
 * pass.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Notifications;
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.UserControllers.UserDoorsService
{
	public partial class UserDoorsService : UserServiceBase
	{

		[ProtectorNet.WebServices.IgnoreLicenseRequestFilter]
		[HttpPost("/api/Mobile/VisitorPass")]
		public async Task<ActionResult> GenerateVisitorLink([FromBody] VisitorLinkRequest request)
		{
			using MainDatabaseContext db = await GetDb();

			var tenant = await GetTenant();

			var userCard = await GetUserCard(db);

			if (userCard == null) { return Unauthorized(); }

			if (userCard.User.PreventRemoteUnlock)
			{
				return Unauthorized();
			}

			Reader reader;
			HardwarePanel panel;

			if (userCard.User.IsMaster)
			{
				// Master users look the reader up directly, skipping the permission lookup and the
				// per-door DisableVisitorPass check; soft-deleted readers are filtered out.
				reader = await db.Readers.Include(e => e.ParentPanel).Where(e => e.Id == request.ReaderId).FilterSoftDeleted().FirstOrDefaultAsync();
				if (reader == null) { return ReturnNotFoundError(nameof(request.ReaderId), request.ReaderId); }
				panel = reader.ParentPanel;
			}
			else
			{
				var userReader = await FindReaderByUserPermission(userCard, request.ReaderId);
				if (userReader == null)
				{
					return ReturnNotFoundError(nameof(request.ReaderId), request.ReaderId);
				}

				// If any door uses this reader as its inside or outside reader and has visitor
				// passes disabled, the request is refused.
				if (db.Doors.Where(d => d.InsideReaderId == request.ReaderId || d.OutsideReaderId == request.ReaderId).Any(d => d.DisableVisitorPass == true))
				{
					return Unauthorized();
				}

				reader = userReader;
				panel = reader.ParentPanel;
			}

			if (!userCard.MobileCredential.HasVisitorAccessLink)
			{
				return Unauthorized();
			}

			if (String.IsNullOrEmpty(request.StartDate) || String.IsNullOrEmpty(request.EndDate))
			{
				return await ReturnValidationError(request, new ValidationResult[]
				{
					new ValidationResult(Validation.InvalidDate)
				});
			}

			// Both strings must match the exact day/month/year 24-hour pattern, and the end may not
			// precede the start; otherwise a validation error is returned.
			if (!DateTime.TryParseExact(request.StartDate, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedStart)
				|| !DateTime.TryParseExact(request.EndDate, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedEnd)
				|| parsedEnd < parsedStart)
			{
				return await ReturnValidationError(request, new ValidationResult[]
				{
					new ValidationResult(Validation.InvalidDate)
				});
			}
			DateTime? startDate = parsedStart;
			DateTime? endDate = parsedEnd;
			var userConfigumVisitorLinkDuration = userCard.MobileCredential.VisitorPassMaxDuration;

			if(userConfigumVisitorLinkDuration.HasValue)
			{
				// TimeSpan.Days counts whole days only, so with a maximum of 2, a span of 2 days
				// 23 hours gives 2 and passes, while 3 days 1 minute gives 3 and fails.
				if ((endDate - startDate).Value.Days > userConfigumVisitorLinkDuration)
				{
					return await ReturnValidationError(request, new ValidationResult[]
					{
						new ValidationResult(string.Format(Validation.DurationMax, userConfigumVisitorLinkDuration, PropName.Prop_Days))
					});
				}
			}

			var link = new VisitorAccessLink()
			{
				NumOfUses = request.NumOfUses,
				ExpiresOn = endDate,
				StartedOn = startDate,
				Identifier = Guid.NewGuid(),
				ReaderId = reader.Id,
				CreatedOn = DateTime.UtcNow
			};

			// The link is tracked through the credential's collection and is written only by
			// SaveChangesAsync below.
			userCard.MobileCredential.VisitorAccessLinks.Add(link);

			// Takes the first door using this reader on either side; it is null when no door
			// references the reader.
			var door = await db.Doors.Where(e => e.InsideReaderId == reader.Id || e.OutsideReaderId == reader.Id).FirstOrDefaultAsync();

			var createNotification = NotificationHelpers.CreateNotification(
				userCard.CustomerId,
				panel.PartitionId,
				DateTime.UtcNow,
				DateTime.Now, "USER_APP_ACTION"
				)
				.AddReader(reader)
				.AddUser(userCard.User, userCard)
				.AddPanel(panel)
				.AddDoor(door)
				.WithStateVal(
					request.NumOfUses == -1 ? "CREATED_UNLIMITED_VISITOR_PASS" : "CREATED_VISITOR_PASS",
					request.NumOfUses
				);

			await _notificationProcessor.Process(tenant.Id, createNotification.Finalize());

			await db.SaveChangesAsync();

			return Ok(link.Identifier);
		}
	}
}
