/*
 * Builds the report query for the user list, starting from all partitions or the one requested and
 * narrowing to users the session may list, then by source, access group, active, expired or
 * disabled state and the custom field query. The permitted access group ids and custom field ids
 * are loaded first, so each projected row shows only those groups and fields. The user set is made
 * distinct, projected to UsersView rows and passed to HandleOrderBy, with a default order when the
 * caller gives none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;

namespace ProtectorNet.Reports
{
	public partial class ReportQueries : IReportQueries
	{
		public async Task<IQueryable<UsersView>> BuildUsersQuery(MainDatabaseContext db, UserListReportBase request, IAdminSession session, List<OrderBy> orderBy)
		{
			var includes = new List<string>();
			var customFields = new List<UserDescriptionField>();

			var partitionBaseQuery = db.Partitions.AsNoTracking();

			if (request.PartitionId != null)
				partitionBaseQuery = partitionBaseQuery.Where(a => a.Id == request.PartitionId);

			// Users are reached through their partitions, so a user in two partitions appears
			// twice here; the Distinct below removes these repeats.
			var userBaseQuery = partitionBaseQuery.SelectMany(a => a.Users)
				.FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users, Permissions.Reporting_UserList)
				.Select(a => a.User).FilterSoftDeleted();

			if (request.UserSource != null)
				userBaseQuery = userBaseQuery.Where(a => (int)a.UserSource == (int)request.UserSource);

			if (includes.Count > 0)
				foreach (var include in includes)
					userBaseQuery = userBaseQuery.Include(include);

			if (request.AccessGroupId != null)
			{
				// The group is looked up with the same soft-delete and permission filters, so a
				// missing, deleted or unpermitted id throws RequestDenied instead of returning an
				// empty report.
				var accessGroup = await db.AccessPrivilegeGroups
					.FilterSoftDeleted()
					.FilterActorByPermission(session, default(Permissions), Permissions.Reporting_UserList)
					.FirstOrDefaultAsync(e => e.Id == request.AccessGroupId);

				if (accessGroup == null)
					throw new InvalidOperationException(Validation.RequestDenied);

				userBaseQuery = userBaseQuery.Where(a =>
					a.AccessPrivillegeGroups.Any(b => b.AccessPrivilegeGroup.Id == request.AccessGroupId)
				);
			}

			var now = _timeProvider.UtcNow();
			// Only one flag set alone narrows the set; with both flags or neither, users in every
			// state pass this step.
			if (request.IncludeFlags.IncludeActiveUsers && !request.IncludeFlags.IncludeExpiredUsers)
				userBaseQuery = userBaseQuery.Where(a => !a.Disabled
				                                         && (a.ExpiresOn == null || a.ExpiresOn > now)
				                                         && (a.StartedOn == null || a.StartedOn <= now));
			else if (!request.IncludeFlags.IncludeActiveUsers && request.IncludeFlags.IncludeExpiredUsers)
				userBaseQuery = userBaseQuery.Where(a => (a.Disabled
				                                          || (a.ExpiresOn != null && a.ExpiresOn < now))
				                                         || (a.StartedOn != null && a.StartedOn > now));

			// This runs after the state filter, so OnlyDisabled together with only active users
			// gives no rows, because the active filter requires Disabled to be false.
			if (request.IncludeFlags.OnlyDisabled)
				userBaseQuery = userBaseQuery.Where(a => a.Disabled);

			var accessGroupIds = new List<int>();
			// The list stays empty when the flag is off, and the projection also checks the flag,
			// so each row's AccessGroups comes out empty.
			if (request.IncludeFlags.IncludeAccessGroups)
				accessGroupIds = await db.AccessPrivilegeGroups
					.FilterSoftDeleted()
					.FilterActorByPermission(session, default(Permissions), Permissions.Reporting_UserList)
					.Select(e => e.Id).ToListAsync();

			var customFieldIds = new List<int>();
			if (request.IncludeFlags.IncludeCustomFields)
			{
				var customFieldsQuery = db.UserDescriptionFields.FilterSoftDeleted()
					.FilterCustomFieldsByPartition(session, Permissions.View_CustomFields, Permissions.Reporting_UserList);

				// Global fields, whose PartitionId is null, are kept alongside the requested
				// partition's fields.
				if (request.PartitionId != null)
					customFieldsQuery = customFieldsQuery.Where(a => a.PartitionId == null || a.PartitionId == request.PartitionId);

				customFieldIds = await customFieldsQuery.Select(e => e.Id).ToListAsync();
			}

			userBaseQuery = await BuildCustomFieldFilter(db, userBaseQuery, request.CustomFieldQuery);

			userBaseQuery = userBaseQuery.Distinct();
			var sqlCommand = userBaseQuery.ToQueryString();

			// A custom field value is kept only when its field id is permitted and the field is
			// global or belongs to one of the user's own partitions; for example, a value of a
			// field in partition 3 is dropped for a user who is only in partition 5.
			var query = userBaseQuery.Select(user => new UsersView
			{
				FirstName = user.FirstName,
				LastName = user.LastName,
				Email = user.Email,
				CrisisLevel = user.SecurityLevel.Name,
				StartWorkingDate = user.StartedOn,
				LastWorkingDate = user.ExpiresOn,
				IsMaster = user.IsMaster,
				IsSupervisor = user.IsSupervisor,
				IsSecurity = user.IsSecurity,
				CanTripleSwipe = user.CanTripleSwipe,
				CanDisengageEmergencyAlarm = user.CanDisengageEmergencyAlarm,
				AutoOpenerEnabled = user.HandicapOpener,
				FirstCardInEnabled = user.FirstCardInEnabled,
				UserId = user.Id,
				UserDisabled = user.Disabled,
				AccessGroups = user.AccessPrivillegeGroups.Select(b => b.AccessPrivilegeGroup)
					.Where(a =>
						accessGroupIds.Contains(a.Id)
						&& request.IncludeFlags.IncludeAccessGroups
						&& a.DeletedOn == null
					).Select(a => a.Name).OrderBy(a => a).ToList(),
				CustomFields = user.CustomFieldValues
					.Where(cf => customFieldIds.Contains(cf.DescriptionFieldId))
					.Where(cf => cf.DescriptionField.PartitionId == null
					             || user.Partitions.Select(e => e.PartitionId).Contains(cf.DescriptionField.PartitionId.GetValueOrDefault()))
					.Select(cf => new HasCustomFields.CustomFieldData
					{
						Name = cf.DescriptionField.Name,
						Value = cf.Value,
						PartitionId = cf.DescriptionField.PartitionId
					}),
				Partitions = user.Partitions.Select(e => e.PartitionId),
				UserSource = user.UserSource
			});

			if (orderBy == null)
			{
				// The default sort is first name, then last name, then card number.
				orderBy = new List<OrderBy>
				{
					new OrderBy { Column = "FirstName" },
					new OrderBy { Column = "LastName" },
					new OrderBy { Column = "CardNumber" }
				};
			}

			// The OrderBy objects are changed in place, so any of the caller's entries with Column
			// "CardNumber" also read "SignedCardNumber" afterwards.
			orderBy = orderBy.Select(e =>
			{
				e.Column = e.Column == "CardNumber" ? "SignedCardNumber" : e.Column;
				return e;
			}).ToList();

			return HandleOrderBy(query, orderBy);
		}
	}
}
