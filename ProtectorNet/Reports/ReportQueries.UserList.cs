/*
 * Builds a deferred query for the cardholder list. It starts from the partitions, narrows them to
 * the users the session may view and that are not soft-deleted, and applies the request's user
 * filters. It then expands each user into one row per card that is not deleted. Before the
 * projection it loads two id lists, the visible access groups and the allowed custom fields, which
 * limit what each row shows. The user filters must all be applied before the card step, because
 * that step reads the finished users query. Sort names are mapped to view properties last.
 */
namespace ProtectorNet.Reports
{
    using ProtectorNet.Auth.Abstract;
    using ProtectorNet.Db;
    using ProtectorNet.DateHelpers;
    using ProtectorNet.CommonActors;
    using ProtectorNet.Lang;
    using Microsoft.EntityFrameworkCore;
    using System.Linq.Expressions;
    using LinqKit;

    public partial class ReportQueries : IReportQueries
    {
        /// <summary>
        /// Returns an unexecuted ordered query, except that visible groups, custom fields and, with
        /// OneCardOnly, the cards themselves are read from the database here.
        /// </summary>
        public async Task<IQueryable<UserListView>> BuildUserListQuery(MainDatabaseContext db, UserListReportBase request, IAdminSession session, List<OrderBy> orderBy)
        {
            var partitions = db.Partitions.AsNoTracking();

            // Without a PartitionId every partition is the starting point, so users come from all
            // of them.
            if (request.PartitionId.HasValue)
            {
                partitions = partitions.Where(a => a.Id == request.PartitionId);
            }


            // A user in several partitions can appear once per partition here, which is why the
            // users are made distinct before their cards are taken.
            var users = partitions
                .SelectMany(a => a.Users)
                .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users, Permissions.Reporting_UserList).Select(a => a.User).FilterSoftDeleted();

            if (request.UserSource.HasValue)
            {
                users = users.Where(a => a.UserSource == request.UserSource.Value);
            }

            var includeRecords = new List<string>();

            if (includeRecords.Count > 0)
            {
                foreach (var ir in includeRecords)
                {
                    users = users.Include(ir);
                }

            }


            if (request.AccessGroupId != null)
            {
                // Throws if the group does not exist, is soft-deleted or is not visible to the
                // session, so an unseen group cannot be used to list its members.
                var signedInUserAccessGroup = await db.AccessPrivilegeGroups.FilterSoftDeleted().FilterActorByPermission(session, Permissions.None, Permissions.Reporting_UserList)
                                                .Where(e => e.Id == request.AccessGroupId).FirstOrDefaultAsync();

                if (signedInUserAccessGroup is null)
                    throw new InvalidOperationException(Validation.RequestDenied);

                users = users.Where(a => a.AccessPrivillegeGroups.Any(b => b.AccessPrivilegeGroup.Id == request.AccessGroupId));
            }

            var now = _timeProvider.UtcNow();

            // When both flags are set or both are clear, no state filter is applied. A user
            // expiring exactly at now matches neither branch, since active needs ExpiresOn > now
            // and expired needs ExpiresOn < now.
            if (request.IncludeFlags.IncludeActiveUsers && !request.IncludeFlags.IncludeExpiredUsers)
            {
                users = users.Where(a => a.Disabled == false && (a.ExpiresOn == null || a.ExpiresOn > now) && (a.StartedOn == null || a.StartedOn <= now));
            }
            else if (!request.IncludeFlags.IncludeActiveUsers && request.IncludeFlags.IncludeExpiredUsers)
            {
                // An enabled user with no expiry but a StartedOn after now counts as expired here.
                users = users.Where(a => a.Disabled == true || (a.ExpiresOn != null && a.ExpiresOn < now) || (a.StartedOn != null && a.StartedOn > now));
            }

            // This is combined with the filters above, so OnlyDisabled together with active-only
            // gives no rows.
            if (request.IncludeFlags.OnlyDisabled)
                users = users.Where(a => a.Disabled);

            var accessGroupIds = new List<int>();
            // Stays empty when groups are not requested, so the projection then yields empty
            // AccessGroups lists.
            if (request.IncludeFlags.IncludeAccessGroups)
                accessGroupIds = await db.AccessPrivilegeGroups.FilterSoftDeleted().FilterActorByPermission(session, Permissions.None, Permissions.Reporting_UserList).Select(e => e.Id).ToListAsync();

            var customFieldIds = new List<int>();
            if (request.IncludeFlags.IncludeCustomFields)
            {
                var customFieldsQuery = db.UserDescriptionFields.FilterSoftDeleted().FilterCustomFieldsByPartition(session, Permissions.View_CustomFields, Permissions.Reporting_UserList);

                // Fields with a null PartitionId are global and stay in the list alongside the
                // requested partition's own fields.
                if (request.PartitionId != null)
                    customFieldsQuery = customFieldsQuery.Where(a => a.PartitionId == null || a.PartitionId == request.PartitionId);

                customFieldIds = await customFieldsQuery.Select(e => e.Id).ToListAsync();
            }


            // The users query is replaced by whatever the custom-field filter returns for the
            // request's criteria.
            users = await BuildCustomFieldFilter(db, users, request.CustomFieldQuery);

            // With OneCardOnly, the cards and their holders' groups, fields and security level are
            // loaded into memory. They are then grouped by user id so that only the first card of
            // each user is kept.
            var cards = !request.IncludeFlags.OneCardOnly ?
                 users.Distinct()
                .SelectMany(a => a.Cards)
                .Where(a => a.DeletedOn == null) :
               users.Distinct()
                   .SelectMany(a => a.Cards)
                   .Include(e => e.User)
                   .ThenInclude(e => e.AccessPrivillegeGroups)
                   .ThenInclude(e => e.AccessPrivilegeGroup)
                   .Include(e => e.User)
                   .ThenInclude(e => e.CustomFieldValues)
                   .ThenInclude(e => e.DescriptionField)
                   .Include(e => e.User)
                   .ThenInclude(e => e.SecurityLevel)
                   .Include(e => e.User)
                   .ThenInclude(e => e.Partitions)
                   .Where(a => a.DeletedOn == null)
                   .ToList()
                   .AsQueryable()
                   .GroupBy(a => a.User.Id)
                   .Select(x => x.FirstOrDefault());


            // A custom field is shown only if it is global or belongs to one of the holder's
            // partitions. When CredentialType is 0, SignedCardNumber is 0.
            var qResult = cards.Select(card => new UserListView()
            {
                FirstName = card.User.FirstName,
                LastName = card.User.LastName,
                Email = card.User.Email,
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
                AccessGroups = card.User.AccessPrivillegeGroups.Select(a => a.AccessPrivilegeGroup).Where(a => accessGroupIds.Contains(a.Id) && request.IncludeFlags.IncludeAccessGroups && a.DeletedOn == null).Select(a => a.Name).OrderBy(a => a).ToList(),
                CustomFields = card.User.CustomFieldValues.Where(a => customFieldIds.Contains(a.DescriptionFieldId)).Where(a => a.DescriptionField.PartitionId == null || card.User.Partitions.Select(e => e.PartitionId).Contains(a.DescriptionField.PartitionId.GetValueOrDefault())).Select(cf => new HasCustomFields.CustomFieldData() { Name = cf.DescriptionField.Name, Value = cf.Value, PartitionId = cf.DescriptionField.PartitionId }),
                credentialType = card.CredentialType,
                SiteCode = card.SiteCode,
                SignedCardNumber = card.CredentialType == 0 ? 0 : card.CardNumber,
                PinNumber = card.PinNumber.ToString().Trim(),
                Partitions = card.User.Partitions.Select(e => e.PartitionId),
                UserSource = card.User.UserSource,
            });

            // Used only when orderBy is null. An empty list is kept as it is.
            if (orderBy == null)
                orderBy = new List<OrderBy>() { new OrderBy() { Column = "FirstName" }, new OrderBy() { Column = "LastName" }, new OrderBy() { Column = "CardNumber" } };

            orderBy = orderBy.Select(e =>
         {
             // The view has no CardNumber property, so that name is mapped to SignedCardNumber.
             // The OrderBy objects that were passed in are changed directly.
             e.Column = e.Column == "CardNumber" ? "SignedCardNumber" : e.Column;
             return e;
         }).ToList();

            return HandleOrderBy<UserListView>(qResult, orderBy);
        }
    }
}
