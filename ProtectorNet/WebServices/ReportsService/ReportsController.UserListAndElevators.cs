using System;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using static ProtectorNet.Db.Card;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.CommonActors;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Reports;

namespace ProtectorNet.WebServices.ReportsService;

public partial class ReportsController : SydeRo
{
	[RequiresAccessToAnyPartition(Permissions.Reporting_UserList)]
	[HttpGet("/api/Reports/UserList")]
	[LiceningBlockedGetRequestFilter]
	public async Task<ActionResult<UserListReportResponse>> UserListReport([FromQuery] UserListReport request, [FromQuery] List<OrderBy>? orderBy = null)
	{
		MainDatabaseContext db = await GetDb();
		var session = await GetAdminSession();

		// The include flags and the custom field query are parsed before the query is built,
		// because BuildUserListQuery reads both of them.
		request.IncludeFlags = UserListIncludes.Parse(request?.Include);
		request.CustomFieldQuery = CustomFieldQuery.Parse(request?.CustomField);

		var query = await this.BuildUserListQuery(db, request, session, orderBy);

		// Get list of records and total amount of records (separated into pages for paged results)
		int totalRecords = 0;
		// When OneCardOnly is set, the query is an in-memory sequence and not an EF query, so
		// CountAsync would throw; count it synchronously instead.
		if (request.IncludeFlags.OneCardOnly)
			totalRecords = query.Count(); // Execute the query synchronously
		else
			totalRecords = await query.CountAsync(); // Execute the query asynchronously

		int totalPages = 0;
		// An empty result gives 0 pages, not 1; for example, 51 records at a page size of 25 give
		// Ceiling(2.04) = 3 pages.
		if (totalRecords > 0)
			totalPages = (int)Math.Ceiling((double)totalRecords / request.PageSize);

		// CurrentPage starts at 1, so page 3 with a page size of 25 skips 50 rows and takes 25.
		query = query.Skip((request.CurrentPage - 1) * request.PageSize).Take(request.PageSize);

		List<UserListView> results;

		// When OneCardOnly is set, the cards were already materialised and grouped in memory, so
		// this is a LINQ-to-Objects query and ToListAsync cannot run on it.
		if (request.IncludeFlags.OneCardOnly)
			results = query.ToList(); // Execute the query synchronously
		else
			results = await query.ToListAsync(); // Execute the query asynchronously

		// Handle PIN permissions
		var pinPermission = new PermissionResult(session, Permissions.View_Users_PINs, null);

		// A deny on any of the user's partitions, or on the user, wins over every allow; without a
		// deny, the PIN stays only if there is a global allow, a partition allow or a user allow.
		foreach (var result in results)
		{
			// Check PIN permissions - the user must be filtered out by a deny, or not included via an allow
			if (pinPermission.PartitionDeny.Any(e => result.Partitions.Contains(e)) || pinPermission.ActorDeny.Contains(result.UserId))
			{
				result.PinNumber = Lang.Generic.Unavailable;
				continue;
			}
			else if (!pinPermission.GlobalAllow && !pinPermission.PartitionAllow.Any(e => result.Partitions.Contains(e)) && !pinPermission.ActorAllow.Contains(result.UserId))
			{
				result.PinNumber = Lang.Generic.Unavailable;
				continue;
			}
		}

		return new OkObjectResult(new UserListReportResponse
		{
			TotalPages = totalPages,
			CurrentPage = request.CurrentPage,
			PageSize = request.PageSize,
			Results = results
		});
	}

	private async Task<IQueryable<UserListView>> BuildUserListQuery(MainDatabaseContext db, UserListReportBase request, IAdminSession session, List<OrderBy>? orderBy)
	{
		// If requested, include access privilege groups
		List<string> includes = new();


		// If filtering by a user description field - find the ID of that user description field
		List<Db.UserDescriptionField> customFields = new List<Db.UserDescriptionField>();

		// Get the query for the list by partition, page size, and page number
		var partQuery = db.Partitions.AsNoTracking();

		if (request.PartitionId.HasValue)
			partQuery = partQuery.Where(a => a.Id == request.PartitionId!.Value);

		// Get users from partition
		var userQuery = partQuery
			.SelectMany(a => a.Users)
			.FilterActorByPermission(session, e => e.PartitionId, e => e.UserId,
				Permissions.View_Users, Permissions.Reporting_UserList) // Access groups should not allow you to escalate your privileges
			.Select(a => a.User).FilterSoftDeleted();

		// Filter user source
		if (request.UserSource != null)
			userQuery = userQuery.Where(a => a.UserSource == request.UserSource.Value);

		// Include user properties
		foreach (var include in includes)
			userQuery = userQuery.Include(include);

		// PERMISSION CHECK: The access group must be accessible to the actor
		if (request.AccessGroupId.HasValue)
		{
			// The group must be visible to the session under the report permissions; otherwise the
			// request is refused rather than filtering by a group the admin cannot see.
			var accessPrivilegeGroup = await db.AccessPrivilegeGroups.FilterSoftDeleted()
				.FilterActorByPermission(session,
					default(Permissions), Permissions.Reporting_UserList) // Access groups should not allow you to escalate your privileges
				.Where(e => e.Id == request.AccessGroupId).FirstOrDefaultAsync();

			if (accessPrivilegeGroup == null)
				throw new InvalidOperationException(Lang.Validation.RequestDenied);

			userQuery = userQuery.Where(a => a.AccessPrivillegeGroups.Where(b => b.AccessPrivilegeGroup.Id == request.AccessGroupId).Any());
		}


		// Filter active & expired users
		var now = _timeProvider.UtcNow();
		// When both flags are set, or neither is, no status filter is applied and all users are
		// returned. A user whose ExpiresOn equals now passes neither branch.
		if (request.IncludeFlags.IncludeActiveUsers && !request.IncludeFlags.IncludeExpiredUsers)
			userQuery = userQuery.Where(a => !a.Disabled && (a.ExpiresOn == null || a.ExpiresOn > now) && (a.StartedOn == null || a.StartedOn <= now));
		else if (!request.IncludeFlags.IncludeActiveUsers && request.IncludeFlags.IncludeExpiredUsers)
			userQuery = userQuery.Where(a => a.Disabled || (a.ExpiresOn != null && a.ExpiresOn < now) || (a.StartedOn != null && a.StartedOn > now));

		// Filter disabled users only
		if (request.IncludeFlags.OnlyDisabled)
			userQuery = userQuery.Where(a => a.Disabled);

		// PERMISSION CHECK: fetch the accessible access groups
		List<int> accessGroupIds = new List<int>();

		if (request.IncludeFlags.IncludeAccessGroups)
		{
			// Only groups the session can view are listed, so the access group names in each row
			// exclude hidden groups.
			accessGroupIds = await db.AccessPrivilegeGroups.FilterSoftDeleted()
				.FilterActorByPermission(session,
					default(Permissions), Permissions.Reporting_UserList) // Access groups should not allow you to escalate your privileges
				.Select(e => e.Id).ToListAsync();
		}

		// PERMISSION CHECK: fetch the accessible custom fields
		List<int> customFieldIds = new List<int>();

		if (request.IncludeFlags.IncludeCustomFields)
		{
			// The custom field values shown in each row are limited to these field ids.
			customFieldIds = await db.UserDescriptionFields.FilterSoftDeleted()
				.FilterGlobalByPermission(session,
					Permissions.View_CustomFields, Permissions.Reporting_UserList)
				.Select(e => e.Id).ToListAsync();
		}

		// The custom field filter is applied before the projection because it works on the user
		// entities.
		BuildCustomFieldFilter(ref userQuery, request.CustomFieldQuery);

		// NOTE: Cards must be mapped to include the card number, and also any other fields we are including in the distinct query
		var cardPreFinalQuery = !request.IncludeFlags.OneCardOnly

		? userQuery.Distinct().SelectMany(a => a.Cards)
			.Where(a => a.DeletedOn == null)
		: userQuery.Distinct().SelectMany(a => a.Cards)
			.Include(e => e.User)
			.ThenInclude(e => e.AccessPrivillegeGroups)
			.ThenInclude(e => e.AccessPrivilegeGroup)
			.Include(e => e.User)
			.ThenInclude(e => e.CustomFieldValues)
			.ThenInclude(e => e.DescriptionField)
			.Include(a => a.User)
			.ThenInclude(e => e.SecurityLevel)
			.Include(a => a.User)
			.ThenInclude(e => e.Partitions)
			.Where(a => a.DeletedOn == null)
			.ToList().AsQueryable()
			.GroupBy(a => a.User.Id).Select(x => x.FirstOrDefault());

		var finalQuery = cardPreFinalQuery
			.Select(card => new UserListView
			{
				FirstName = card.User.FirstName,
				LastName = card.User.LastName,
				CrisisLevel = card.User.SecurityLevel == null ? null : card.User.SecurityLevel.Name,
				StartWorkingDate = card.User.StartedOn,
				LastWorkingDate = card.User.ExpiresOn,
				IsMaster = card.User.IsMaster,
				IsSupervisor = card.User.IsSupervisor,
				IsSecurity = card.User.IsSecurity,
				CanTripleSwipe = card.User.CanTripleSwipe,
				CanDisengageEmergencyAlarm = card.User.CanDisengageEmergencyAlarm,
				AutoOpenerEnabled = card.User.HandicapOpener,
				FirstCardInEnabled = card.User.FirstCardInEnabled,
				UserId = card.User.Id,
				UserDisabled = card.User.Disabled,
				CardDisabled = card.Disabled,
				AccessGroups = card.User.AccessPrivillegeGroups
					.Select(a => a.AccessPrivilegeGroup)
					.Where(a => accessGroupIds.Contains(a.Id) && request.IncludeFlags.IncludeAccessGroups && a.DeletedOn == null)
					.Select(a => a.Name)
					.OrderBy(a => a).ToList(),
				CustomFields = card.User.CustomFieldValues.Where(a => customFieldIds.Contains(a.DescriptionFieldId))
					.Select(cf => new UserListView.CustomFieldData
					{
						Name = cf.DescriptionField.Name,
						Value = cf.Value
					}),
				SiteCode = card.SiteCode,
				SignedCardNumber = card.CredentialType == default && !session.IsSysAdmin ? 0 : card.CardNumber,
				PinNumber = (session.IsSysAdmin) ? card.PinNumber.ToString().Trim() : "#######",

				// Include partitions so we can tell what partition this is in
				Partitions = card.User.Partitions.Select(e => e.PartitionId)
			});
		// With no order given, sort by first name, last name, then card number, so that paging
		// stays stable between requests.
		if (orderBy == null)
			orderBy = new List<OrderBy> { new OrderBy { Column = "FirstName" }, new OrderBy { Column = "LastName" }, new OrderBy { Column = "CardNumber" } };

		orderBy = orderBy.Select(e =>
		{
			// The view has no CardNumber column, so a request sorting by card number is mapped to
			// the SignedCardNumber property of the view.
			e.Column = e.Column == "CardNumber" ? "SignedCardNumber" : e.Column;
			return e;
		}).ToList();
		return this.HandleOrderBy(finalQuery, orderBy);
	}

	/// <summary>
	/// Master takes precedence over Supervisor, and Supervisor over Security; a user with none of
	/// these flags is Standard.
	/// </summary>
	private string GetUserListClassification(UserListView record)
	{
		if (record.IsMaster)
			return Lang.SystemWide.Master;
		else if (record.IsSupervisor)
			return Lang.SystemWide.Supervisor;
		else if (record.IsSecurity)
			return Lang.SystemWide.Security;
		else
			return Lang.SystemWide.Standard;
	}


	[RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
	[HttpGet("/api/Reports/DeviceConfiguration/Elevators")]
	[LiceningBlockedGetRequestFilter]
	[FeatureGate(VendorFeatureFlags.Elevators)]
	public async Task<ActionResult<ElevatorConfigurationResponse>> ElevatorConfig([FromQuery] ElevatorConfigurationReport request, [FromQuery] int[] partitionIds)
	{
		MainDatabaseContext db = await GetDb();
		var session = await GetAdminSession();

		// Get the list of valid partitions
		var validPartitions = await db.Partitions.FilterPartitionByPermission(session,
					Permissions.Reporting_Configuration, null)
				.Where(a => partitionIds.Contains(a.Id)).ToListAsync();

		// If none of the requested partitions is visible to the session, a validation error is
		// returned instead of an empty report.
		if (validPartitions == null || validPartitions.Count == 0)
			return await ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Lang.Validation.PartitionRequired) });

		// The raw configuration rows cover whole partitions, so rows for elevators the session
		// cannot access are dropped below.
		var results = await _databaseOperations.QueryElevatorConfiguration(db.Database.GetDbConnection(),
			validPartitions.Select(a => a.Id).ToArray());

		// search for elevators which are accessible to this actor
		var validElevators = await db.Elevators.FilterSoftDeleted()
			.FilterActorByPermission(session,
				e => e.ParentPanel.PartitionId, e => e.Id, Permissions.View_Elevators, Permissions.Reporting_Configuration)
			.Select(e => e.Id).ToListAsync();

		// Rows are sorted by site, then elevator, then floor number.
		return new OkObjectResult(new ElevatorConfigurationResponse
		{
			Results = results
				.Where(e => validElevators.Contains(e.ElevatorId))
				.OrderBy(a => a.SiteName).ThenBy(a => a.ElevatorName).ThenBy(a => a.FloorNumber).ToList()
		});
	}
}
