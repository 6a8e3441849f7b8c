/*
 * Imports a posted batch of cardholder records. It reads the admin session and narrows the
 * requested access groups to those the session may use. Before writing anything, it checks the
 * license user limit against the whole batch. Records are then either merged by case-insensitive
 * first and last name or handled one at a time. Each resulting user goes through _AddUserToDb and
 * model validation, is saved with its own SaveChangesAsync call, and is passed to the DSR link.
 * Successful RecordIds and failures with their ValidationResult are collected in one
 * ImportUsersResponse.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Email;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Obsidian;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
	public partial class UsersController
	{
		[SkipValidation]
		[RequiresAccessToAnyPartition(Permissions.View_Users | Permissions.Edit_Users)]
		[HttpPost("/api/Users/$batch")]
		public async Task<ActionResult<ImportUsersResponse>> ImportUsers([FromBody] ImportUsers request)
		{
			using var db = await GetDb();

			var session = await GetAdminSession();

			ImportUsersResponse response = new();
			List<AccessPrivilegeGroup> CardholdersAccessGroups = new ();

			var requestUsers = request.UserRecords;
			// Model-state errors end the request before any database reads, so no record is
			// processed.
			ActionResult validationError = null;
			if (!ValidateModelState(out validationError))
				return (ActionResult<ImportUsersResponse>)validationError;

			var customerdb = await db.Customers.AsNoTracking().FirstAsync(a => a.Id == session.CustomerId);
			var validationResults = new Dictionary<string, ValidationResult>();

			// Gathers every access group id named by any record, so the permitted groups can be
			// loaded with one query instead of one per record.
			var accessGroupsSelected = requestUsers.SelectMany(a => a.AccessGroups).Distinct().ToList();
			// Keeps only groups the session may view or edit, that are not soft-deleted and that
			// do not come from a partition; later steps use this list to decide which ids a user
			// may keep.
			CardholdersAccessGroups = await db.AccessPrivilegeGroups
				.AsNoTracking()
				.FilterActorByPermission(session, Permissions.View_Users, Permissions.Edit_Users)
				.FilterSoftDeleted()
				.Where(a => accessGroupsSelected.Contains(a.Id) && a.GroupSource != ObjectSource.Partition)
				.ToListAsync();
			var license = await _licenseDirector.GetLicense(session.TenantId, customerdb);
			var currentUsers = await db.Users.AsNoTracking()
				.FilterSoftDeleted()
				.ToListAsync();
			// Counts every record in the request, including ones later merged or rejected. For
			// example, with 95 active users, 10 records and a limit of 100, the whole batch is
			// refused.
			if ((currentUsers.Count + requestUsers.Count) > license.NumberOfUsers)
				return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.ImportUserLimitExceed, requestUsers.Count, license.NumberOfUsers)));

			if (request.ConflictStrategy == ProtectorNet.WebAPI.Controllers.UsersService.ImportUsers.UserConflictStrategy.Name)
			{
				// Groups records by lower-cased first and last name, so "Ann Lee" and "ANN LEE"
				// become one user.
				var groupedRequest = request.UserRecords.GroupBy(e => (e.FirstName.ToLowerInvariant(), e.LastName.ToLowerInvariant())).ToList();
				foreach (var eachGroup in groupedRequest)
				{
					// The last record is chosen only when TakeLastUserInfo is set and the group
					// has more than one record; otherwise the first record supplies the user's
					// fields.
					var selectedUser = request.TakeLastUserInfo && eachGroup.Count() > 1 ? eachGroup.Last() : eachGroup.First();
					// Access groups and cards are unioned across every record in the group, so no
					// record's assignments are lost in the merge.
					var userAccessGroups = eachGroup.SelectMany(e => e.AccessGroups).Distinct().ToList();
					var userCards = eachGroup.SelectMany(e => e.Cards).Distinct().ToList();
					// Rejects the group when no record names any access group.
					if (userAccessGroups == null || userAccessGroups.Count() == 0)
					{
						response.Failed.Add(selectedUser.RecordId, new ValidationResult(Validation.UserRequiresAPG, new[] { "APGs" }));
						continue;
					}

					// Requested ids outside the permitted list are dropped here, and the
					// partitions are derived from the groups that remain.
					selectedUser.Partitions = CardholdersAccessGroups.Where(a => userAccessGroups.Contains(a.Id)).Select(b => b.PartitionId).Distinct().ToList();
					selectedUser.AccessGroups = CardholdersAccessGroups.Where(a => userAccessGroups.Contains(a.Id)).Select(b => b.Id).Distinct().ToList();

					if (selectedUser.Notes is not null)
					{
						// Stores the plain note text as a one-element JSON array of Note objects
						// with class "h5".
						var notes = new List<Note>() { new Note() { Value = selectedUser.Notes, Class = "h5" } };
						selectedUser.Notes = JsonConvert.SerializeObject(notes);
					}

					// Adds only cards not already on the chosen record, so its own cards are not
					// duplicated.
					selectedUser.Cards.AddRange(userCards.Except(selectedUser.Cards).ToList());

					ValidationContext validationContext = new(selectedUser);

					// The user is staged for the database before model validation runs. Both
					// results must pass before the save.
					var dbResult = await _AddUserToDb(selectedUser, db);
					var validationResult = new List<ValidationResult>();
					validationResult.AddRange(selectedUser.Validate(validationContext));
					if (dbResult.ValidationResult == ValidationResult.Success && !validationResult.Where(a => a != ValidationResult.Success).Any())
					{
						try
						{
							// Saving per record means a failure here affects only this group;
							// users saved earlier stay committed.
							await db.SaveChangesAsync();
							// All of the group's RecordIds are reported as successful when more
							// than one record was merged. Otherwise only the chosen record's id
							// is listed.
							if (eachGroup.Count() > 1) response.Successfull.AddRange(eachGroup.Select(e => e.RecordId));
							else response.Successfull.Add(selectedUser.RecordId);
							var dsrResult = await _odysseyDSRLink.AddUserToDSR(session.TenantId, dbResult.User);
						}
						catch (ValidationException ex)
						{
							response.Failed.Add(selectedUser.RecordId, ex.ValidationResult);
						}
						catch (Exception ex)
						{
							response.Failed.Add(selectedUser.RecordId, new ValidationResult(ex.Message));
						}
					}
					else
					{
						// Reports the first model-validation result when there is one; otherwise
						// it reports the result from _AddUserToDb.
						if (validationResult.Count > 0) response.Failed.Add(selectedUser.RecordId, validationResult.First());
						else response.Failed.Add(selectedUser.RecordId, dbResult.ValidationResult);
					}
					db.ChangeTracker.Clear();
				}
				// Returns the response directly, which ASP.NET Core sends as a 200 result.
				return response;
			}
			else
			{
				foreach (var user in requestUsers)
				{
					if (user.AccessGroups == null || user.AccessGroups.Count() == 0)
					{
						response.Failed.Add(user.RecordId, new ValidationResult(Validation.UserRequiresAPG, new[] { "APGs" }));
						continue;
					}
					// Same filtering as in the merge branch, applied to each record's own access
					// groups.
					user.Partitions = CardholdersAccessGroups.Where(a => user.AccessGroups.Contains(a.Id)).Select(b => b.PartitionId).Distinct().ToList();
					user.AccessGroups = CardholdersAccessGroups.Where(a => user.AccessGroups.Contains(a.Id)).Select(b => b.Id).Distinct().ToList();

					if (user.Notes is not null)
					{
						var notes = new List<Note>() { new Note() { Value = user.Notes, Class = "h5" } };
						user.Notes = JsonConvert.SerializeObject(notes);
					}

					ValidationContext validationContext = new(user);

					AddUserToDBResult dbResult = await _AddUserToDb(user, db);
					var validationResult = new List<ValidationResult>();
					validationResult.AddRange(user.Validate(validationContext));
					if (dbResult.ValidationResult == ValidationResult.Success && !validationResult.Where(a => a != ValidationResult.Success).Any())
					{
						try
						{
							await db.SaveChangesAsync();
							response.Successfull.Add(user.RecordId);
							var dsrResult = await _odysseyDSRLink.AddUserToDSR(session.TenantId, dbResult.User);
						}
						catch (ValidationException ex)
						{
							response.Failed.Add(user.RecordId, ex.ValidationResult);
						}
						catch (Exception ex)
						{
							response.Failed.Add(user.RecordId, new ValidationResult(ex.Message));
						}
					}
					else
					{
						if (validationResult.Count > 0) response.Failed.Add(user.RecordId, validationResult.First());
						else response.Failed.Add(user.RecordId, dbResult.ValidationResult);
					}
					db.ChangeTracker.Clear();
				}
				// Always returns 200, even when every record failed; callers must inspect Failed.
				return new OkObjectResult(response);
			}
		}
	}
}
