/*
 * Answers the users-listing routes by building one deferred Entity Framework query over the
 * partition-to-user links of the caller's customer, then narrowing it step by step. The steps are
 * partition and scope limits, a permission check, mobile credentials, advanced field filters,
 * custom-field search, access-group membership and free-text or card-number lookup. The admin
 * session read at the start supplies the customer, the partition scope and the permissions that
 * every later step relies on. Nothing runs against the database until one of the three projections
 * is handed to DefaultPagedResponse, except the lookups for custom-field definitions and access
 * groups.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.CommonActors;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Auth.Abstract;
using LinqKit;
using ProtectorNet.WebAPI.Common;
using System.Linq.Expressions;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Obsidian;
using ProtectorNet.Lang;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    #pragma warning disable IDE1006
    public partial class UsersController : SydeRo
    #pragma warning restore IDE1006
    {
        #region Query
        [HttpGet]
        [Route("/api/Users")]
        [Route("/api/Users/ByPrivilege/{permission}")]
        [Route("/api/Partitions/{partitionId}/Users")]
        [Route("/api/Partitions/{partitionId}/Users/ByPrivilege/{permission}")]
        [ProducesResponseType(200)]
        public async Task<ActionResult<GenericPagedResponse<User>>> QueryUsers(Permissions? permission, [FromRoute] int? partitionId, [FromQuery] QueryUsers request)
        {
            // The context stays open until the paged result is built, because every filter below
            // only composes the query and the data is read inside DefaultPagedResponse.
            using (MainDatabaseContext db = await GetDb())
            {
                var session = await GetAdminSession();
                // A partition id in the route wins, and the query-string PartitionId is used only
                // when the route has none.
                if (!partitionId.HasValue) partitionId = request.PartitionId;
                // Starts from partition membership rows rather than from users, so a user in two
                // partitions appears twice here. Soft-deleted users, soft-deleted partitions and
                // other customers' users are excluded.
                var partitionUsers = db.Partitions.SelectMany(e => e.Users).Where(e => e.User.DeletedOn == null && e.Partition.DeletedOn == null && e.User.CustomerId == session.CustomerId);
                if (partitionId.HasValue)
                    partitionUsers = partitionUsers.Where(e => e.PartitionId == partitionId);
                // An empty partition scope means the session is not limited to particular
                // partitions, so no scope filter is added.
                if (session.PartitionScope.Count() > 0)
                {
                    var scoped = session.PartitionScope;
                    partitionUsers = partitionUsers.Where(e => scoped.Contains(e.PartitionId));
                }
                // FilterActorByPermission gets selectors for the partition id and the user id
                // along with Permissions.Users and the requested permission. Projecting to User
                // and then calling Distinct collapses the duplicates left over from
                // multi-partition membership.
                var users = partitionUsers.FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users, permission).Select(e => e.User).Distinct();

                // Only cards that are neither deleted nor disabled and that have a WiFi or
                // Bluetooth mobile credential type count.
                if (request.WithMobileCred)
                    users = users.Where(e => e.Cards.Any(f => f.DeletedOn == null && !f.Disabled && (f.CredentialType == CredentialType.MobileCredential || f.CredentialType == CredentialType.WLMobileCredential)));
                if (request.AdvFilter != null && request.AdvFilter.Length > 0)
                {
                    // Loads the custom field definitions visible to the session for the requested
                    // permission. Each one becomes its own filter key below.
                    var customFields = await db.UserDescriptionFields.Include(e => e.FieldOptions).FilterCustomFieldsByPartition(session, Permissions.View_CustomFields, permission).Where(e => e.DeletedOn == null).ToListAsync().ConfigureAwait(false);
                    // Maps a filter field name to a function that extends the predicate built so
                    // far. If the predicate has not been started, the function starts it with this
                    // test. Otherwise it joins the test with And or Or as the condition says. Eq
                    // compares for equality and any other operator tests for a substring. For
                    // example, if CardNumber Eq "123" starts the predicate and Tags Contains "vip"
                    // follows with Or, the result is Cards.Any(CardNumber == "123") ||
                    // Tags.Any(Name contains "vip").
                    Dictionary<string, Func<ExpressionStarter<User>, FilterCondition, FilterOperator, string, Expression<Func<User, bool>>>> filterMap = new Dictionary<string, Func<ExpressionStarter<User>, FilterCondition, FilterOperator, string, Expression<Func<User, bool>>>>() {
                        { "CardName", (query, cond, op, value) => {
                            return query.IsStarted ? cond == FilterCondition.And ? query.And(e => e.Cards.Any(f => op == FilterOperator.EQ ? f.Name == value : f.Name.Contains(value))) : query.Or(e => e.Cards.Any(f => op == FilterOperator.EQ ? f.Name == value : f.Name.Contains(value))) : (Expression<Func<User, bool>>)PredicateBuilder.New<User>(e => e.Cards.Any(f => op == FilterOperator.EQ ? f.Name == value : f.Name.Contains(value)));
                        }},
                        { "CardNumber", (query, cond, op, value) => {
                            return query.IsStarted  ? cond == FilterCondition.And ?  query.And(e => e.Cards.Any(f => op == FilterOperator.EQ ? f.CardNumber.ToString() == value : f.CardNumber.ToString().Contains(value))) : query.Or(e => e.Cards.Any(f => op == FilterOperator.EQ ? f.CardNumber.ToString() == value : f.CardNumber.ToString().Contains(value))) : (Expression<Func<User, bool>>)PredicateBuilder.New<User>(e => e.Cards.Any(f => op == FilterOperator.EQ ? f.CardNumber.ToString() == value : f.CardNumber.ToString().Contains(value)));
                        }},
                        { "SiteCode", (query, cond, op, value) => {
                            // The site code is compared as text, so Contains with "12" matches
                            // site codes 12, 123 and 512.
                            return query.IsStarted  ? cond == FilterCondition.And ?  query.And(e => e.Cards.Any(f => op == FilterOperator.EQ ? f.SiteCode.ToString() == value : f.SiteCode.ToString().Contains(value))) : query.Or(e => e.Cards.Any(f => op == FilterOperator.EQ ? f.SiteCode.ToString()  == value : f.SiteCode.ToString().Contains(value))) : (Expression<Func<User, bool>>)PredicateBuilder.New<User>(e => e.Cards.Any(f => op == FilterOperator.EQ ? f.SiteCode.ToString()  == value : f.SiteCode.ToString().Contains(value)));
                        }},
                        { "PIN", (query, cond, op, value) => {
                            return query.IsStarted  ? cond == FilterCondition.And ?  query.And(e => e.Cards.Any(f => op == FilterOperator.EQ ? f.PinNumber.ToString() == value : f.PinNumber.ToString().Contains(value))) : query.Or(e => e.Cards.Any(f => op == FilterOperator.EQ ? f.PinNumber.ToString() == value : f.PinNumber.ToString().Contains(value))) : (Expression<Func<User, bool>>)PredicateBuilder.New<User>(e => e.Cards.Any(f => op == FilterOperator.EQ ? f.PinNumber.ToString() == value : f.PinNumber.ToString().Contains(value)));
                        }},
                        { "AccessGroup", (query, cond, op, value) => {
                            // Matches on the group name reached through the user's access-group
                            // links, not on the group id.
                            return query.IsStarted  ? cond == FilterCondition.And ?  query.And(e => e.AccessPrivillegeGroups.Any(f => op == FilterOperator.EQ ? f.AccessPrivilegeGroup.Name == value : f.AccessPrivilegeGroup.Name.Contains(value))) : query.Or(e => e.AccessPrivillegeGroups.Any(f => op == FilterOperator.EQ ? f.AccessPrivilegeGroup.Name == value : f.AccessPrivilegeGroup.Name.Contains(value))) : (Expression<Func<User, bool>>)PredicateBuilder.New<User>(e => e.AccessPrivillegeGroups.Any(f => op == FilterOperator.EQ ? f.AccessPrivilegeGroup.Name == value : f.AccessPrivilegeGroup.Name.Contains(value)));
                        }},
                        { "Partition", (query, cond, op, value) => {
                            return query.IsStarted  ? cond == FilterCondition.And ?  query.And(e => e.Partitions.Any(f => op == FilterOperator.EQ ? f.Partition.Name == value : f.Partition.Name.Contains(value))) : query.Or(e => e.Partitions.Any(e => op == FilterOperator.EQ ? e.Partition.Name == value : e.Partition.Name.Contains(value))) : (Expression<Func<User, bool>>)PredicateBuilder.New<User>(e => e.Partitions.Any(e => op == FilterOperator.EQ ? e.Partition.Name == value : e.Partition.Name.Contains(value)));
                        }},
                        { "Tags", (query, cond, op, value) => {
                            return query.IsStarted  ? cond == FilterCondition.And ?  query.And(e => e.Tags.Any(f => op == FilterOperator.EQ ? f.Name == value : f.Name.Contains(value))) : query.Or(e => e.Tags.Any( e => op == FilterOperator.EQ ? e.Name == value : e.Name.Contains(value))) : (Expression<Func<User, bool>>)PredicateBuilder.New<User>(e => e.Tags.Any( e => op == FilterOperator.EQ ? e.Name == value : e.Name.Contains(value)));
                        } }
                    };
                    // Each visible custom field adds a key of the form CF followed by its id, such
                    // as CF7. Because the foreach variable is fresh on each pass, every closure
                    // keeps its own field's id.
                    foreach (var cf in customFields)
                    {
                        filterMap.Add($"CF{cf.Id}", (query, cond, op, value) => {
                            // The DescriptionFieldId test keeps a value stored for another custom
                            // field from matching. Contains compares against the lowercased stored
                            // value.
                            return query.IsStarted  ? cond == FilterCondition.And ?  query.And(e => e.CustomFieldValues.Any(f => f.DescriptionFieldId == cf.Id && (op == FilterOperator.EQ ? f.Value == value : f.Value.ToLower().Contains(value))) ) : query.Or(e => e.CustomFieldValues.Any(f => f.DescriptionFieldId == cf.Id && (op == FilterOperator.EQ ? f.Value == value : f.Value.ToLower().Contains(value))) ): (Expression<Func<User, bool>>)PredicateBuilder.New<User>(e => e.CustomFieldValues.Any(f => f.DescriptionFieldId == cf.Id && (op == FilterOperator.EQ ? f.Value == value : f.Value.ToLower().Contains(value))) );
                        });
                    }
                    // AsExpandable lets LinqKit inline the ExpressionStarter predicates so Entity
                    // Framework can translate the combined filter.
                    users = users.AsExpandable().Where(request.AdvFilter.Filter(filterMap));
                }

                // This search applies only when both the field name and the value are given. If
                // either is missing, the step is skipped.
                if (!string.IsNullOrEmpty(request.CustomField) && !string.IsNullOrEmpty(request.CustomValue))
                {
                    // Finds the first non-deleted field definition whose name matches
                    // case-insensitively, with its options loaded for the fixed-list case.
                    var field = await db.UserDescriptionFields.Where(e => e.DeletedOn == null).Include("FieldOptions").FirstOrDefaultAsync(e => e.Name.ToLower() == request.CustomField.ToLower());
                    if (field == null)
                    {
                        // An unknown field name returns a validation error naming CustomField
                        // instead of an empty page.
                        return await ReturnValidationError(request, new ValidationResult(Validation.CustomFieldNotFound, new[] { "CustomField" })); 
                    }
                    var value = request.CustomValue.ToLower();
                    // For fixed-list fields, the stored value is compared with option ids as text,
                    // so the search text is first matched against the option labels. For example,
                    // given options 3 "Red", 4 "Dark red" and 5 "Blue", the value "red" selects
                    // "3" and "4", and users storing either id match.
                    if (field.Type == UserDescriptionType.Dropdown)
                    {
                        // FieldOptions is already in memory from the Include. The options sequence
                        // is evaluated when the users query is translated, then used as a list of
                        // values.
                        var options = field.FieldOptions.Where(e => e.Name.ToLower().Contains(value)).Select(e => e.Id.ToString());
                        users = users.Where(e => e.CustomFieldValues.Where(f => f.DescriptionFieldId == field.Id && options.Contains(f.Value)).FirstOrDefault() != null);
                    }
                    else
                    {
                        // Free-form fields match when the lowercased stored value contains the
                        // lowercased search text.
                        users = users.Where(e => e.CustomFieldValues.Where(f => f.DescriptionFieldId == field.Id && f.Value.ToLower().Contains(value)).FirstOrDefault() != null);
                    }
                }
                if (!string.IsNullOrEmpty(request.AccessPrivilegeGroups))
                {
                    // The name test is a substring match, and only the user ids of the first
                    // matching non-deleted group are used. The result is null when no group name
                    // matches.
                    var accessGroupsUsers = await db.AccessPrivilegeGroups.FilterSoftDeleted().Where(e => e.Name.Contains(request.AccessPrivilegeGroups)).Select(e => e.Users.Select(f => f.UserId)).FirstOrDefaultAsync();
                    if (accessGroupsUsers == null)
                    {
                        return await ReturnValidationError(request, new ValidationResult("Access Privlege Group Not Found"));
                    }
                    // Keeps only users whose id is in that group's member list.
                    users = users.Where(e => accessGroupsUsers.Contains(e.Id));
                }
                // Free-text Filter and CardNumber exclude each other. When Filter is present,
                // CardNumber is ignored.
                if (!string.IsNullOrEmpty(request.Filter))
                {
                    users = users.OptionalFilter(request.Filter);
                }
                else if (!string.IsNullOrEmpty(request.CardNumber))
                {
                    uint cardNum;
                    int siteCode;
                    // "4512" gives one part, while "12-4512" gives site code 12 and card 4512.
                    // With more than one dash, only the first two parts are read.
                    var cardNumberParts = request.CardNumber.Split('-');
                    if (cardNumberParts.Length < 2)
                    {
                        // A single number matches a non-deleted card whose card number or site
                        // code equals it. Text that does not parse as a number adds no filter.
                        if (uint.TryParse(cardNumberParts[0], out cardNum))
                        {
                            // The parsed uint is cast to int before it is compared with
                            // CardNumber.
                            users = users.Where(a => a.Cards.Where(b => (b.CardNumber == (int)cardNum || b.SiteCode == cardNum) && b.DeletedOn == null).Any());
                        }
                    }
                    else
                    {
                        // Both parts must parse, or no card filter is added and the query is left
                        // as it was.
                        if (uint.TryParse(cardNumberParts[1], out cardNum) && int.TryParse(cardNumberParts[0], out siteCode))
                        {
                            users = users.Where(a => a.Cards.Where(b => b.SiteCode == siteCode && (b.CardNumber == (int)cardNum) && b.DeletedOn == null).Any());
                        }
                    }
                }

                // A permission other than Users returns only names and ids in a UserWrapper.
                if (permission.HasValue && permission.Value != Permissions.View_Users)
                {
                    var usersWrapper = users.Select(qs => new UserWrapper
                    {
                        FirstName = qs.FirstName,
                        LastName = qs.LastName,
                        Id = qs.Id,
                        CustomerId = qs.CustomerId,
                    });
                    // Every branch uses FirstName and then LastName as its default ordering and
                    // returns the paged result as 200 OK.
                    return new OkObjectResult(await this.DefaultPagedResponse(usersWrapper, request,
                            new OrderByDefinition(OrderByDirection.Ascending, "FirstName"),
                            new OrderByDefinition(OrderByDirection.Ascending, "LastName")).ConfigureAwait(false));
                }

                // IncludeCustomFields returns a UserInfo per user with flags, dates and security
                // level. Its custom fields are only those whose definition has AppearsInUsersPage
                // set, given as name and value pairs.
                if (request.IncludeCustomFields)
                {
                    var usersResult = users.Select(qs => new UserInfo
                        {
                            Id = qs.Id,
                            FirstName = qs.FirstName,
                            LastName = qs.LastName,
                            StartedOn = qs.StartedOn,
                            ExpiresOn = qs.ExpiresOn,
                            IsMaster = qs.IsMaster,
                            IsSupervisor = qs.IsSupervisor,
                            IsSecurity = qs.IsSecurity,
                            FirstCardInEnabled = qs.FirstCardInEnabled,
                            HandicapOpener = qs.HandicapOpener,
                            CanTripleSwipe = qs.CanTripleSwipe,
                            CanDisengageEmergencyAlarm = qs.CanDisengageEmergencyAlarm,
                            SecurityLevelId = qs.SecurityLevelId,
                            UserSource = qs.UserSource,
                            Disabled = qs.Disabled,
                            CanPreventRemoteUnlock = qs.PreventRemoteUnlock,
                            CustomFields = qs.CustomFieldValues.Where(e => e.DescriptionField.AppearsInUsersPage).Select(e => new CustomFieldInfo
                            {
                                Name = e.DescriptionField.Name,
                                Value = e.Value
                            }),
                            IsTemporary = qs.IsTemporary
                        });
                    return new OkObjectResult(await this.DefaultPagedResponse(usersResult, request,
                        new OrderByDefinition(OrderByDirection.Ascending, "FirstName"),
                        new OrderByDefinition(OrderByDirection.Ascending, "LastName")).ConfigureAwait(false));
                }
                else
                {
                    // Without custom fields, the full User entities are paged and returned.
                    return new OkObjectResult(await this.DefaultPagedResponse(users, request,
                        new OrderByDefinition(OrderByDirection.Ascending, "FirstName"),
                        new OrderByDefinition(OrderByDirection.Ascending, "LastName")).ConfigureAwait(false));
                }
            }
        }
        #endregion
    }
}
