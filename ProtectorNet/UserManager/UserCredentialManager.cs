/*
 * Creates and updates access-control users and their credentials within one customer's database,
 * checking each change against the signed-in session. The constructor builds that session from the
 * current HTTP request, and most methods use it to limit which partitions, users, cards and access
 * groups they can see or change. The methods add users, cards, PIN-only credentials, access groups
 * and custom field values to a passed-in database context, returning a validation result. Most of
 * them leave saving to the caller. The mobile paths are the exception: they save the card
 * themselves, and one also sends an enrollment email over SMTP with MailKit, built as a MimeKit
 * message.
 */
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MimeKit;
using MimeKit.Utils;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Db.Visitor;
using ProtectorNet.DateHelpers;
using ProtectorNet.EmailConfig;
using ProtectorNet.Lang;
using ProtectorNet.Licensing;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Mobile;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebServices;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.IO;
using ProtectorNet.Auth;
using System.Data;

namespace ProtectorNet.UserManager
{
    /// <summary>
    /// Implements IUserManager. The permission-filtered methods rely on the session captured when
    /// this instance is built, so each instance belongs to one request's user. AddCardForUser,
    /// EnrollMobileCredentialAsync and the PIN helpers instead take the session as a parameter.
    /// </summary>
    public class UserCredentialManager : IUserManager
    {
        /// <summary>
        /// Used only by GetUserById to open a scope and resolve the tenant database locator for the
        /// requested tenant.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly IDatabaseOperations _databaseOperations;
        private readonly ITimeProvider _timeProvider;
        private readonly IPathLocator _pathLocator;
        private readonly IDatabaseOperations _dbOperations;
        private readonly IAdminActivityFactory _adminActivityFactory;
        private readonly ILinkingManager _linkingManager;
        private readonly IEmailConfigManager _emailConfigManager;
        private readonly IMobileCredentialHelper _mobileHelper;
        private readonly ILicenseDirector _licenseDirector;
        private readonly ITempUserManager _tempUserManager;
        private readonly IPrivilegeCache _privilegeCache;
        private readonly AuthOptions _authOptions;
        private readonly WebServerOptions _webServerOptions;
        /// <summary>
        /// Either built from the request's claims or a not-authenticated placeholder; never null
        /// after construction.
        /// </summary>
        private readonly HCCustomSession _session;
        /// <summary>
        /// Null when there is no current HttpContext. The mobile branch of AddUserCredentialAsync
        /// reads Scheme and PathBase from it.
        /// </summary>
        private readonly HttpRequest _httpRequest;
        /// <summary>
        /// The request's Referer header as a string, used as the enrollment link's server address
        /// when the customer has no WebAddress configured.
        /// </summary>
        private readonly string _webAddress;

        public UserCredentialManager(
            IServiceScopeFactory serviceScopeFactory,
            IDatabaseOperations databaseOperations,
            ITimeProvider timeProvider,
            IPathLocator pathLocator,
            IDatabaseOperations dbOperations,
            IAdminActivityFactory adminActivityFactory,
            ILinkingManager linkingManager,
            IHttpContextAccessor httpContextAccessor,
            IEmailConfigManager emailConfigManager,
            IPrivilegeCache privilegeCache,
            IMobileCredentialHelper mobileCredentialHelper,
            AuthOptions authenticationOptions,
            WebServerOptions webServerOptions
        )
        {
            _serviceScopeFactory = serviceScopeFactory;
            _databaseOperations = databaseOperations;
            _timeProvider = timeProvider;
            _authOptions = authenticationOptions;
            _webServerOptions = webServerOptions;
            _pathLocator = pathLocator;
            _dbOperations = dbOperations;
            _adminActivityFactory = adminActivityFactory;
            _linkingManager = linkingManager;
            _emailConfigManager = emailConfigManager;
            _mobileHelper = mobileCredentialHelper;

            // HttpContext can be null outside a request, so every access below uses
            // null-conditional operators.
            var ctx = httpContextAccessor.HttpContext;

            _httpRequest = ctx?.Request;

            var header = ctx?.Request.GetTypedHeaders();
            _webAddress = header?.Referer?.ToString();

            // Only cookie or API-key identities produce a real session; any other authenticated
            // scheme, or an anonymous request, gets the not-authenticated session.
            if (ctx?.User?.Identity != null && ctx.User.Identity.IsAuthenticated
                && (ctx?.User.Identity.AuthenticationType == "Cookies" || ctx.User.Identity.AuthenticationType == "apikey"))
                _session = HCCustomSession.FromClaims(ctx.User, ctx.Request, privilegeCache);
            else
                _session = HCCustomSession.NotAuthenticated();
        }

        /// <summary>
        /// Loads one non-deleted user from the given tenant's database, with customer, access
        /// groups, partitions, cards, custom field values, reader panel actions and visit links.
        /// Throws KeyNotFoundException when no such user exists.
        /// </summary>
        public async Task<User?> GetUserById(Guid tenantId, int userId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                // The context is disposed on return, so the user comes back with its collections
                // already loaded and no open context behind it.
                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    var query = db.Users
                        .Where(u => u.Id == userId)
                        .Include(u => u.Customer)
                        .Include(u => u.AccessPrivillegeGroups)
                        .Include(u => u.Partitions)
                        .FilterSoftDeleted();

                    // SingleOrDefaultAsync throws if more than one row matches the id, instead of
                    // picking one.
                    var user = await query
                        .SingleOrDefaultAsync();

                    if (user == null)
                    {
                        throw new KeyNotFoundException($"Cannot find a user with id {userId}");
                    }

                    // The results of these queries are thrown away. Loading the rows into the same
                    // tracking context is what fills the matching navigation collections on the
                    // user returned below.
                    db.Cards.FilterSoftDeleted()
                        .Where(c => c.UserId == userId)
                        .Include(c => c.LDAPField)
                        .Include(c => c.Customer)
                        .Include(c => c.MobileCredential)
                        .ToList();

                    db.UserDescriptionFieldValues.Where(c => c.UserId == userId)
                        .Include(u => u.DescriptionField)
                        .ToList();

                    db.UserReaderPanelActions.Where(c => c.UserId == userId)
                        .Include(u => u.PanelAction)
                            .ThenInclude(p => p.ParentPanel)
                        .Include(u => u.Reader)
                        .ToList();

                    // Visit attendee and host rows are loaded the same way, so the user's visit
                    // links are filled in.
                    db.VisitAttendees.Where(v => v.UserId == userId).ToList();
                    db.VisitHosts.Where(v => v.UserId == userId).ToList();

                    return user;
                }
            }
        }

        /// <summary>
        /// Adds one credential to a user visible to the session. Mobile credentials go to the
        /// mobile helper; every other type goes through AddCardForUser, is saved, and then raises
        /// an update trigger for each of the user's partitions. Returns null when the user is not
        /// found or validation fails.
        /// </summary>
        public async Task<Card?> AddUserCredentialAsync(MainDatabaseContext db,
            int userId,
            string name,
            CredentialType credentialType,
            int siteCode,
            uint cardNum,
            int? pinNum,
            CardType cardType,
            bool sendEnrollmentEmail)
        {
            // FirstAsync throws if the session's customer row is missing. The flag decides whether
            // a PIN-only PIN must also avoid nearby values.
            var secureManualPin = await db.Customers.Where(a => a.Id == _session.CustomerId)
                .Select(a => a.SecureManualPin).FirstAsync();

            var customer = await db.Customers.Where(a => a.Id == _session.CustomerId)
                .FirstOrDefaultAsync();

            // I have to use the user entity(instead of queryable) for mobile enrollment
            var user = await db.Partitions
                .BindCustomer(_session.CustomerId)
                .FilterSoftDeleted()
                .SelectMany(a => a.Users)
                .Include(a => a.User)
                    .ThenInclude(a => a.Partitions)
                .FilterActorByPermission(_session, e => e.PartitionId, e => e.UserId, Permissions.View_Users)
                .Select(a => a.User)
                .FilterSoftDeleted()
                .Where(a => a.Id == userId)
                .FirstOrDefaultAsync();

            // Null covers a user that does not exist, is soft-deleted, or sits only in partitions
            // where the session lacks View_Users.
            if (user == null)
                return null;

            if (credentialType == CredentialType.MobileCredential)
            {
                // Built from the request scheme, the customer's ServerAddress, the configured web
                // server port and the request path base, ending with a slash.
                var webAddr = $"{_httpRequest.Scheme}://{customer.ServerAddress}:{_webServerOptions.Port}{_httpRequest.PathBase}/";

                return await _mobileHelper.EnrollMobileCredentialAsync(db, _session, user, webAddr, name, false, pinNum, sendEnrollmentEmail);
            }

            var result = await AddCardForUser(
                db,
                _session,
                user,
                name,
                secureManualPin,
                siteCode,
                cardNum,
                pinNum,
                credentialType,
                false,
                cardType: cardType);

            // Any validation failure is reduced to null, so callers of this method do not get the
            // error message.
            if (result.ValidationResult != ValidationResult.Success)
                return null;

            // Saving before the triggers gives the new card its database Id, which is passed to
            // each trigger.
            await db.SaveChangesAsync();

            // Fires once per partition the user belongs to, with the reason "CredentialAdd".
            foreach (var part in user.Partitions)
            {
                await _linkingManager.TriggerDbUser(_session.TenantId, _session, db, user.CustomerId, part.PartitionId, user, UserDbTriggers.Updated, "CredentialAdd", result.Card.Id);
            }

            return result.Card;
        }

        /// <summary>
        /// Builds a new user for the session's customer, in at least one partition. Returns the
        /// unsaved user, or a validation result naming the first problem.
        /// </summary>
        public async Task<AddUserToDBResult> CreateUser(MainDatabaseContext db, AddUser userInfo)
        {
            // A user without partitions is rejected before any query runs.
            if (userInfo.Partitions == null || userInfo.Partitions.Count == 0)
                return new AddUserToDBResult(null, new ValidationResult(Validation.UserRequiresPartitions, new string[] { nameof(userInfo.Partitions) }));

            var secureManualPin = await db.Customers.AsNoTracking().Where(a => a.Id == _session.CustomerId)
                .Select(a => a.SecureManualPin).FirstAsync();

            // The security level must belong to the session's customer and not be disabled;
            // otherwise the result points at SecurityLevelId.
            var securityLevel = await db.SecurityLevels.AsNoTracking()
                .BindCustomer(_session.CustomerId)
                .Where(a => a.Disabled == false && a.Id == userInfo.SecurityLevelId)
                .FirstOrDefaultAsync();

            if (securityLevel == null)
                return new AddUserToDBResult(null, new ValidationResult(Validation.CrisisLevelNotFound, new string[] { nameof(userInfo.SecurityLevelId) }));

            // IsMaster is copied from the input only for a system administrator; for anyone else
            // it is forced to false.
            var user = new User(_session.CustomerId, userInfo.FirstName, userInfo.LastName)
            {
                IsMaster = _session.IsSysAdmin ? userInfo.IsMaster : false,
                IsSecurity = userInfo.IsSecurity,
                IsSupervisor = userInfo.IsSupervisor,
                HandicapOpener = userInfo.HandicapOpener,
                FirstCardInEnabled = userInfo.FirstCardInEnabled,
                CanDisengageEmergencyAlarm = userInfo.CanDisengageEmergencyAlarm,
                CanTripleSwipe = userInfo.CanTripleSwipe,
                StartedOn = userInfo.StartedOn,
                ExpiresOn = userInfo.ExpiresOn,
                SecurityLevelId = securityLevel.Id,
                UserSource = userInfo.UserSource,
                AlternateId1 = userInfo.AlternateId1,
                AlternateId2 = userInfo.AlternateId2,
                Email = userInfo.Email,
                Notes = userInfo.Notes,
                IsTemporary = userInfo.IsTemporary,
                SendDisabled = userInfo.SendDisabled
            };

            // The user is added to the context before the partitions are checked, so it stays
            // tracked even when a later partition check returns an error.
            db.Users.Add(user);

            // Add partitions that need to get found in database
            var partitionsSelected = await db.Partitions
                .AsNoTracking()
                .FilterPartitionByPermission(_session, Permissions.Manage_Users_Credentials)
                .FilterSoftDeleted()    // Cannot add a new user to a deleted partition (Soft deleted)
                .Where(a => userInfo.Partitions.Contains(a.Id))
                .ToListAsync();

            // Each requested id must appear in the filtered list: not soft-deleted, and
            // Manage_Users_Credentials granted to the session. The first id that fails stops the
            // loop with PartitionRequiredId.
            foreach (var partitionId in userInfo.Partitions)
            {
                var record = partitionsSelected.Where(a => a.Id == partitionId).FirstOrDefault();
                if (record == null)
                    return new AddUserToDBResult(null, new ValidationResult(string.Format(Validation.PartitionRequiredId, partitionId)));

                // The link row refers to the user object rather than an id, because the user has
                // no key until the caller saves.
                user.Partitions.Add(new UserPartitions() { User = user, PartitionId = record.Id });

                // Records one admin activity entry per partition the user is added to.
                _adminActivityFactory.Create(db, record, ActivityType.Added, user);
            };

            return new AddUserToDBResult(user, ValidationResult.Success);
        }

        /// <summary>
        /// Adds the listed credentials to a user after removing duplicates. Stops at the first
        /// credential that fails validation; cards added before it remain in the context.
        /// </summary>
        public async Task<AddUserToDBResult> AddCardToUser(MainDatabaseContext db, User user, List<AddCardViewModel> cardViewModel)
        {
            var secureManualPin = await db.Customers.AsNoTracking().Where(a => a.Id == _session.CustomerId)
                .Select(a => a.SecureManualPin).FirstAsync();

            // CardComparer decides what counts as a duplicate. For example, two entries with site
            // code 10 and card number 5 collapse to one, while two PIN-only entries with no PIN
            // are both kept.
            foreach (var newCard in cardViewModel.Distinct(new CardComparer()))
            {
                var valResult = await AddCardForUser(
                    db,
                    _session,
                    user,
                    newCard.Name,
                    secureManualPin,
                    newCard.SiteCode,
                    newCard.CardNumber,
                    newCard.PinNumber,
                    newCard.CredentialType,
                    false,
                    cardType: newCard.CardType);

                // Only the validation result is returned on failure; the user is not included in
                // the result.
                if (valResult.ValidationResult != ValidationResult.Success)
                    return new AddUserToDBResult(null, valResult.ValidationResult);

                // Each card added successfully gets its own admin activity entry, tied to the
                // user.
                _adminActivityFactory.Create(db, user, ActivityType.Added, valResult.Card);
            };

            return new AddUserToDBResult(user, ValidationResult.Success);
        }

        /// <summary>
        /// Links access privilege groups to a user after checking that none of them clash over
        /// shared readers or floors. Groups must be non-deleted, visible to the session with
        /// Manage_Users_Credentials, and belong to one of the listed partitions.
        /// </summary>
        public async Task<AddUserToDBResult> AddAPGToUser(MainDatabaseContext db, User user, List<int> partitions, List<int> accessGroups)
        {
            var partitionsSelected = await db.Partitions
                .AsNoTracking()
                .FilterPartitionByPermission(_session, Permissions.Manage_Users_Credentials)
                .FilterSoftDeleted()    // Cannot add a new APG to a deleted partition (Soft deleted)
                .Where(a => partitions.Contains(a.Id))
                .ToListAsync();

            // Readers and floors are loaded with each group because the conflict checks below
            // compare the assigned reader and floor ids between groups.
            var accessGroupsSelected = await db.AccessPrivilegeGroups
                .AsNoTracking()
                .Include(a => a.Partition)
                .Include(a => a.ReadersAssigned)
                    .ThenInclude(e => e.Reader)
                .Include(a => a.FloorsAssigned)
                    .ThenInclude(e => e.Floor)
                .FilterActorByPermission(_session, e => e.PartitionId, e => e.Id, Permissions.None, Permissions.Manage_Users_Credentials)
                .FilterSoftDeleted()    // Cannot add an APG that is deleted
                .Where(a => accessGroups.Contains(a.Id) && partitions.Contains(a.PartitionId))
                .ToListAsync();

            // Requested ids are checked in order; the first one missing from the filtered list
            // returns APGRequiredId.
            foreach (var accessGroupId in accessGroups)
            {
                var record = accessGroupsSelected.Where(a => a.Id == accessGroupId).FirstOrDefault();
                if (record == null)
                    return new AddUserToDBResult(null, new ValidationResult(string.Format(Validation.APGRequiredId, accessGroupId)));

                // Reader and floor ids of the group being added; overlaps with any other selected
                // group count as duplicates.
                var readerIds = record.ReadersAssigned.Select(e => e.ReaderId).ToList();
                var floorIds = record.FloorsAssigned.Select(e => e.FloorId).ToList();
                var partition = partitionsSelected.FirstOrDefault(e => e.Id == record.PartitionId);

                // Compares the group against every other requested group. When the partition
                // merges conflicts and this group has no start or expiry date, an overlap only
                // fails if the other group has a date (APGExpiryConflict) or a different holiday
                // time zone group (APGHolidayConflict). Otherwise the overlap is merged.
                foreach (var apg in accessGroupsSelected.Where(e => e.Id != accessGroupId))
                {
                    var duplicateReaders = apg.ReadersAssigned.Where(e => readerIds.Contains(e.ReaderId)).Select(e => e.Reader.Id);
                    var duplicateFloors = apg.FloorsAssigned.Where(e => floorIds.Contains(e.FloorId)).Select(e => e.Floor.Id);

                    // This branch runs when the partition does not merge conflicts, or when this
                    // group has a start or expiry date. Example: groups A with readers 1 and 2 and
                    // B with readers 2 and 3 in a non-merging partition give reader 2 as
                    // duplicate, and A fails with APGGroupConflict naming B.
                    if (!partition.MergeAPGConflicts || record.StartedOn.HasValue || record.ExpiresOn.HasValue)
                    { // Need to check to see if we need to merge or gap fill

                        // Collects every other selected group that shares any duplicate reader or
                        // floor, so the error can name all of them.
                        var conflictAPG = accessGroupsSelected
                        .Where(e =>
                            e.Id != accessGroupId &&
                            (e.ReadersAssigned.Any(f => duplicateReaders.Contains(f.ReaderId)) ||
                            e.FloorsAssigned.Any(f => duplicateFloors.Contains(f.FloorId))))
                        .ToList();

                        // In a merging partition, a dated group that overlaps with another gets
                        // the expiry-specific message instead of the general group conflict.
                        if (record.Partition.MergeAPGConflicts &&
                            (record.StartedOn.HasValue || record.ExpiresOn.HasValue)
                            && (duplicateReaders.Any() || duplicateFloors.Any()))
                            return new AddUserToDBResult(null, new ValidationResult(string.Format(Validation.APGExpiryConflictEdit, string.Join(",", conflictAPG.Select(a => a.Name)))));

                        // Conflicting landing, returned as error
                        if (conflictAPG.Any())
                            return new AddUserToDBResult(null, new ValidationResult(string.Format(Validation.APGGroupConflict, string.Join(", ", conflictAPG.Select(a => a.Name)))));
                    }
                    else if (duplicateReaders.Count() > 0 || duplicateFloors.Count() > 0)
                    {
                        // Conflicting APG's, returned as error.
                        if (apg.StartedOn.HasValue || apg.ExpiresOn.HasValue)
                            return new AddUserToDBResult(null, new ValidationResult(string.Format(Validation.APGExpiryConflict, string.Join(", ", new[] { apg.Name, record.Name }))));

                        // One is a temp APG with holiday assignment and one isn't, this is conflicting
                        if (apg.HolidayTimeZoneGroupId != record.HolidayTimeZoneGroupId)
                            return new AddUserToDBResult(null, new ValidationResult(string.Format(Validation.APGHolidayConflict, string.Join(", ", new[] { apg.Name, record.Name }))));
                    }
                }

                // Reached only when no overlap check has returned, so the activity entry and link
                // row are written only for groups that passed.
                _adminActivityFactory.Create(db, record, ActivityType.Added, user);

                // Like the partitions in CreateUser, the link refers to the user object so it
                // works for a user that is not yet saved.
                user.AccessPrivillegeGroups.Add(new AccessPrivilegeGroupUsers { User = user, AccessPrivilegeGroupId = record.Id });
            };

            return new AddUserToDBResult(user, ValidationResult.Success);
        }

        /// <summary>
        /// Validates submitted custom field values against the customer's field definitions,
        /// matching names without regard to case, and adds one value row per submitted field.
        /// </summary>
        public async Task<AddUserToDBResult> AddCustomFieldToUser(MainDatabaseContext db, User user, List<CustomFieldViewModel> customFields)
        {
            // Lower-cased names make the mandatory check below case-insensitive. For example, a
            // submitted "Badge" satisfies a field defined as "badge".
            var customNames = customFields.Select(e => e.Name.ToLower()).ToArray();

            // Finds mandatory fields, other than checkboxes, that were not submitted at all. A
            // checkbox is never reported here even when mandatory.
            var missing = await db.UserDescriptionFields
                .AsNoTracking()
                .BindCustomer(_session.CustomerId)
                .FilterSoftDeleted()
                .Where(a =>
                    a.Mandatory &&
                    a.Type != UserDescriptionType.Checkbox &&
                    !customNames.Contains(a.Name.ToLower()))
                .Select(e => e.Name)
                .ToListAsync();

            // Every missing name is reported together, and each error key gets a "cf_" prefix so
            // it can be matched to the field on the form.
            if (missing.Count > 0)
            {
                return new AddUserToDBResult(null, new ValidationResult(
                     string.Format(Validation.CustomFieldMandatory, string.Join(", ", missing)),
                     missing.Select(e => "cf_" + e).ToArray()
                 ));
            }

            // Fields are checked one by one; the first failure returns and leaves earlier value
            // rows already added to the context.
            foreach (var cf in customFields)
            {
                int fieldId;
                UserDescriptionField cfRecord;

                // Re-queries the definition for each field, with its options, using the same
                // customer and soft-delete filters as the mandatory check.
                cfRecord = await db.UserDescriptionFields
                    .AsNoTracking()
                    .Include("FieldOptions")
                    .BindCustomer(_session.CustomerId)
                    .FilterSoftDeleted()
                    .Where(a => a.Name.ToLower() == cf.Name.ToLower())
                    .FirstOrDefaultAsync();

                // A name with no matching definition is rejected as an invalid custom field.
                if (cfRecord == null)
                    return new AddUserToDBResult(null, new ValidationResult(string.Format(Validation.InvalidCustomField, cf.Name)));

                // Missing or mandatory field
                if (cfRecord.Mandatory && string.IsNullOrEmpty(cf.Value))
                    return new AddUserToDBResult(null, new ValidationResult(string.Format(Validation.CustomFieldMandatory, cf.Name), new string[] { "cf_" + cf.Name }));

                // Field required format
                if (cfRecord.Type == UserDescriptionType.String && !string.IsNullOrEmpty(cfRecord.FormatString))
                    if (cf.Value != null && !Regex.Match(cf.Value, cfRecord.FormatString).Success)
                        return new AddUserToDBResult(null, new ValidationResult(string.Format(Validation.CustomFieldFormat, cfRecord.Name, cfRecord.FormatString), new string[] { "cf_" + cf.Name }));

                // Field is a dropdown with custom options, validate options list
                if (cfRecord.Type == UserDescriptionType.Dropdown && int.TryParse(cf.Value, out fieldId))
                    if (cfRecord.FieldOptions.FirstOrDefault(e => e.Id == fieldId) == null)
                        return new AddUserToDBResult(null, new ValidationResult(string.Format(Validation.CustomFieldValidOption, cfRecord.Name), new string[] { "cf_" + cf.Name }));

                // The value is stored as the submitted string, for dropdowns too. A dropdown value
                // that is not a whole number skips the option check above.
                var valField = new UserDescriptionFieldValue
                {
                    User = user,
                    Value = cf.Value,
                    DescriptionFieldId = cfRecord.Id
                };

                db.UserDescriptionFieldValues.Add(valField);
            }

            return new AddUserToDBResult(user, ValidationResult.Success);
        }

        /// <summary>
        /// Creates a disabled mobile card for the user, saves it, emails an enrollment link and
        /// saves again. Returns null when the customer has no email configuration, but the card has
        /// already been saved by then.
        /// </summary>
        public async Task<CredentialInfo> EnrollMobileCredentialAsync(MainDatabaseContext db, IAdminSession session, User user, string name, bool hasVisitorAccessLink, int? pinNumber)
        {
            // Mobile cards share one configured site code. The card number is the first unused one
            // from 1 to 999999999 across the user's partitions. Without a given PIN,
            // RandomNumberGenerator.GetInt32 picks one from 1 to 999999998, because its upper
            // bound is exclusive.
            var card = new Card()
            {
                Name = name,
                CredentialType = CredentialType.MobileCredential,
                SiteCode = _authOptions.MobileCredentialSiteCode,
                CardNumber = (int)await _dbOperations.QueryUnusedCard(
                    db.Database.GetDbConnection(),
                    user.Partitions.Select(e => e.PartitionId).ToList(),
                    _authOptions.MobileCredentialSiteCode,
                    1,
                    999999999),
                PinNumber = pinNumber ?? RandomNumberGenerator.GetInt32(1, 999999999),
                User = user,
                AssignedOn = DateTime.UtcNow,
                CustomerId = session.CustomerId,
                MobileCredential = new MobileCredential()
                {
                    RegistrationKey = Guid.NewGuid().ToString("N"),
                    RegistrationExpiry = DateTime.UtcNow.AddDays(7),
                    CreatedOn = DateTime.UtcNow,
                    HasVisitorAccessLink = hasVisitorAccessLink
                },
                Disabled = true
            };

            // Loaded for its WebAddress, used in the email link; FirstAsync throws if the customer
            // is missing.
            var customer = await db.Customers.Where(e => e.Id == session.CustomerId).FirstAsync();

            user.Cards.Add(card);

            _adminActivityFactory.Create(db, user, ActivityType.Added, card);

            // Saved before any email work, so the card exists even if sending fails.
            await db.SaveChangesAsync();

            // Without an email configuration no message can be sent, and the method returns null.
            var emailConfig = await _emailConfigManager.GetEmailConfiguration(session.TenantId, session.CustomerId);
            if (emailConfig == null)
                return null;

            var hasVisitorAccess = card.MobileCredential.HasVisitorAccessLink ? 0 : 1;

            // The customer's configured web address takes priority; the request's Referer is the
            // fallback.
            var webAddress = customer.WebAddress;

            if (string.IsNullOrEmpty(webAddress))
                webAddress = _webAddress;

            // SecureSocketOptions.Auto lets MailKit choose TLS from the port and server
            // capabilities. Authentication is skipped when no password is configured.
            using (var client = new SmtpClient())
            {
                await client.ConnectAsync(emailConfig.HostAddress, emailConfig.HostPort, SecureSocketOptions.Auto);

                if (!string.IsNullOrEmpty(emailConfig.Password))
                    await client.AuthenticateAsync(emailConfig.Username, emailConfig.Password);

                await client.SendAsync(CreateEnrollMailMessage(user, card, emailConfig.ReplyAddress, card.MobileCredential.HasVisitorAccessLink ? 0 : 1, webAddress));

                await client.DisconnectAsync(true);
            }

            // The second save writes any changes made to tracked entities after the first save.
            await db.SaveChangesAsync();

            // Summarises the saved card for the caller, including its unsigned card number.
            CredentialInfo credential = new CredentialInfo()
            {
                Name = card.Name,
                Id = card.Id,
                CardNumber = card.UnsignedCardNumber,
                SiteCode = card.SiteCode,
                PinNumber = card.PinNumber,
                Type = card.CredentialType,
            };

            return credential;
        }

        /// <summary>
        /// Card-and-PIN credentials get a random PIN with no uniqueness check, from 1 to 999999998.
        /// </summary>
        private async Task<int> GenerateRandomCardAndPinPinNumber()
        {
            return RandomNumberGenerator.GetInt32(1, 999999999);
        }

        /// <summary>
        /// Picks a PIN-only PIN of the configured length that also passes the nearby-PIN check.
        /// Returns 0 after 1000 rejected candidates, which AddCardForUser reports as
        /// NoPINsAvailable.
        /// </summary>
        private async Task<int> GenerateRandomPinOnlyPinNumber(MainDatabaseContext db, User user, IAdminSession session)
        {
            // For a length of 4, min is 10^3 = 1000 and max is 10^4 - 1 = 9999.
            var min = (int)Math.Pow(10, _authOptions.PINGenerationLength - 1);
            var max = (int)Math.Pow(10, _authOptions.PINGenerationLength) - 1;

            // Each attempt asks the database for an unused PIN in the range, then runs the
            // stricter check below on it.
            for (int n = 0; n < 1000; n++)
            {
                var pin = (int)await _databaseOperations.QueryUnusedPin(
                    db.Database.GetDbConnection(), min, max);

                var result = await EnsurePinOnlySelectionIsSecure(db, user, session, pin);
                if (result == ValidationResult.Success)
                    return pin;
            }

            return 0;
        }

        /// <summary>
        /// Rejects a PIN-only PIN when an active PIN-only card in scope already uses the PIN or one
        /// of a set of nearby values. Scope means sharing a partition with the user, or anywhere in
        /// the customer, depending on UniquePINByPartition.
        /// </summary>
        private async Task<ValidationResult> EnsurePinOnlySelectionIsSecure(MainDatabaseContext db, User user, IAdminSession session, int pinNumber)
        {
            var excludePins = new List<int>();
            // Values within this distance of the PIN, above or below, are excluded.
            var offsetProtection = 3;

            // For each digit value, the offsets to add to that digit when building single-digit
            // variants of the PIN. For every entry the result stays between 0 and 9.
            var guardDefinitions = new Dictionary<int, List<int>>()
            {
                {1, new List<int>() {1, 3}},
                {2, new List<int>() {-1, 1, 3}},
                {3, new List<int>() {-1, 3}},
                {4, new List<int>() {1, -3, 3}},
                {5, new List<int>() {1, -3, 3, -1}},
                {6, new List<int>() {-3, 3, -1}},
                {7, new List<int>() {-3, -1}},
                {8, new List<int>() {-3, -1, 1}},
                {9, new List<int>() {-3, -1}},
                {0, new List<int>() {8}}
            };

            // The PIN is padded to at least three digits, so 25 becomes "025".
            var pinString = pinNumber.ToString("D3");

            // Allow +- offsetProtection away from a digit, only if this is a PIN only card.
            for (int i = (offsetProtection * -1); i <= offsetProtection; i++)
                if (i != 0) excludePins.Add(i + pinNumber);

            // Set rules for "NO PIN" PIN selection. We don't want PIN's close to sitecode card#-PIN combos.
            for (var i = 0; i < pinString.Length; i++)
            {
                // Worked example for 25: the offsets give 22, 23, 24, 26, 27 and 28. The digit 0
                // with offset 8 gives 825, the digit 2 gives 015, 035 and 055, and the digit 5
                // gives 026, 022, 028 and 024, read as numbers.
                var c = pinString[i]; var val = Convert.ToInt16(c.ToString());

                // Each variant swaps exactly one digit, so the variants always keep the length of
                // the padded string.
                foreach (int guard in guardDefinitions[val])
                    excludePins.Add(Convert.ToInt32(pinString.Remove(i, 1).Insert(i, (val + guard).ToString())));
            }

            int[] finalExcludes = excludePins.Where(a => a > 0).Distinct().OrderBy(a => a).ToArray();

            // Per-partition mode loads the matching PIN-only cards, then checks in memory whether
            // any card's owner shares a partition with this user.
            if (_authOptions.UniquePINByPartition)
            {
                var userPartitions = user.Partitions.Select(e => e.PartitionId);

                // The database query filters by customer, non-deleted, site code 0 and the
                // excluded or exact PIN; the partition overlap is checked after loading.
                var existingPIN = (await db.Cards.Include(a => a.User).ThenInclude(a => a.Partitions).Where(
                    e => e.CustomerId == session.CustomerId &&
                    e.DeletedOn == null &&
                    e.SiteCode == 0 &&
                    (excludePins.Contains(e.PinNumber) ||
                    e.PinNumber == pinNumber)).ToListAsync()).Any(e => e.User.Partitions.Select(f => f.PartitionId).Any(f => userPartitions.Contains(f)));

                if (existingPIN)
                    return new ValidationResult(Validation.PINNotAvailable, new string[] { nameof(Card.PinNumber) });
            }
            else
            {
                // Customer-wide mode counts only PIN-only cards that are assigned to a user.
                if (db.Cards.Where(
                    a => a.CustomerId == session.CustomerId &&
                    a.DeletedOn == null &&
                    a.SiteCode == 0 &&
                    a.UserId != null &&
                    (excludePins.Contains(a.PinNumber) ||
                        a.PinNumber == pinNumber)).Any())
                    return new ValidationResult(Validation.PINNotAvailable, new string[] { nameof(Card.PinNumber) });
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Like EnsurePinOnlySelectionIsSecure but checks only the exact PIN. Used for PIN-only
        /// credentials when the customer does not require secure manual PINs.
        /// </summary>
        private async Task<ValidationResult> EnsurePinIsUniqueForPinOnlyRecords(MainDatabaseContext db, User user, IAdminSession session, int pinNumber)
        {
            if (_authOptions.UniquePINByPartition)
            {
                var userPartitions = user.Partitions.Select(e => e.PartitionId);

                var existingPIN = (await db.Cards.Include(a => a.User).ThenInclude(a => a.Partitions).Where(
                    e => e.CustomerId == session.CustomerId &&
                    e.DeletedOn == null &&
                    e.SiteCode == 0 &&
                    e.PinNumber == pinNumber).ToListAsync()).Any(e => e.User.Partitions.Select(f => f.PartitionId).Any(f => userPartitions.Contains(f)));

                if (existingPIN)
                    return new ValidationResult(Validation.PINNotAvailable, new string[] { nameof(Card.PinNumber) });
            }
            else
            {
                if (await db.Cards.Where(
                    a => a.CustomerId == session.CustomerId &&
                    a.DeletedOn == null &&
                    a.SiteCode == 0 &&
                    a.UserId != null &&
                        a.PinNumber == pinNumber).AnyAsync())
                    return new ValidationResult(Validation.PINNotAvailable, new string[] { nameof(Card.PinNumber) });
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Validates one credential and either adds a new card to the context, reuses an unassigned
        /// existing card, or reports the card as already taken. Nothing is saved here; callers save
        /// when the result is successful.
        /// </summary>
        public async Task<AddCardForUserResult> AddCardForUser(
            MainDatabaseContext db,
            IAdminSession session,
            User user,
            string name,
            bool secureManualPin,
            int siteCode,
            uint cardNumber,
            int? pinNumber,
            CredentialType? type,
            bool modifyOnlyCredAction,
            bool isMobileCred = false,
            CardType cardType = CardType.HIDStandard,
            CredentialAction credentialAction = CredentialAction.NONE)
        {
            // Checks run in this order, and the first failure returns a result with no card.
            if (user == null)
                return new AddCardForUserResult(
                    new ValidationResult(Validation.UserNotFound),
                    null);

            if (siteCode < 0)
                return new AddCardForUserResult(
                    new ValidationResult(Validation.InvalidSiteCode, new string[] { nameof(Card.SiteCode) }),
                    null);

            if (cardNumber < 0)
                return new AddCardForUserResult(
                    new ValidationResult(Validation.InvalidCard, new string[] { nameof(Card.CardNumber) }),
                    null);

            // Site code 0 marks a PIN-only credential, so it cannot carry a card number.
            if (siteCode == 0 && cardNumber != 0)
                return new AddCardForUserResult(
                    new ValidationResult(Validation.PINOnlyWithCard, new string[] { nameof(Card.SiteCode), nameof(Card.CardNumber) }),
                    null);

            // QR settings are loaded only for QR credentials; for other types qr stays null.
            var qr = type == CredentialType.QRCode
                ? (await db.GetQRSettings(session.CustomerId))
                : null;

            if (qr != null && !qr.IsConfigured)
                return new AddCardForUserResult(
                    new ValidationResult(Validation.QRSiteCodeNotConfigured, new string[] { nameof(Card.SiteCode) }),
                    null);

            // Site code 0 with card number 0 is the PIN-only case, which decides how a PIN is
            // validated or generated.
            var onlyPinNumberSelection = siteCode == 0 && cardNumber == 0;
            var pinNumberResult = 0;
            // A given PIN must be positive. PIN-only PINs are checked for uniqueness, and also for
            // nearby values when the customer requires secure manual PINs; card-and-PIN PINs are
            // not checked.
            if (pinNumber != null)
            {
                pinNumberResult = pinNumber.Value;
                if (pinNumberResult <= 0)
                {
                    return new AddCardForUserResult(
                        new ValidationResult(Validation.InvalidPIN, new string[] { nameof(Card.PinNumber) }),
                        null);
                }

                ValidationResult pinValidationResult = null;

                if (onlyPinNumberSelection && secureManualPin)
                    pinValidationResult = await EnsurePinOnlySelectionIsSecure(db, user, session, pinNumberResult);
                else if (onlyPinNumberSelection)
                    pinValidationResult = await EnsurePinIsUniqueForPinOnlyRecords(db, user, session, pinNumberResult);
                else
                    pinValidationResult = ValidationResult.Success;

                if (pinValidationResult != ValidationResult.Success)
                {
                    return new AddCardForUserResult(
                        pinValidationResult, null);
                }
            }
            else
            {
                // Select a random pin number if none was entered.

                if (onlyPinNumberSelection)
                    pinNumberResult = await GenerateRandomPinOnlyPinNumber(db, user, session);
                else
                    pinNumberResult = await GenerateRandomCardAndPinPinNumber();

                // Zero comes only from the PIN-only generator giving up after its attempts.
                if (pinNumberResult == 0)
                {
                    return new AddCardForUserResult(
                        new ValidationResult(Validation.NoPINsAvailable, new string[] { nameof(Card.PinNumber) }),
                        null);
                }
            }

            // A QR credential always takes the site code from the QR settings, replacing the one
            // passed in.
            if (type == CredentialType.QRCode)
                siteCode = qr.SiteCode.Value;

            // A card number of 0 with a real site code asks for the next unused number: within the
            // QR range for QR codes, or 1 to 9999999 otherwise, across the user's partitions.
            if (siteCode != 0 && cardNumber == 0)
            {
                if (type == CredentialType.QRCode)
                {
                    cardNumber = await _databaseOperations.QueryUnusedCard(
                        db.Database.GetDbConnection(),
                        user.Partitions.Select(e => e.PartitionId).ToList(),
                        siteCode,
                        qr.CardNumberMin,
                        qr.CardNumberMax);
                }
                else
                {
                    cardNumber = await _databaseOperations.QueryUnusedCard(
                        db.Database.GetDbConnection(),
                        user.Partitions.Select(e => e.PartitionId).ToList(),
                        siteCode,
                        1,
                        9999999);
                }
            }

            // PIN-only credentials never reuse an existing record; a new disabled card is added
            // each time.
            if (siteCode == 0 && cardNumber == 0)
            {
                var newCard = new Card(session.CustomerId, pinNumberResult);
                newCard.User = user;
                newCard.Name = name;
                newCard.CredentialAction = credentialAction;
                newCard.Disabled = true;

                db.Cards.Add(newCard);

                return new AddCardForUserResult(ValidationResult.Success, newCard);
            }

            // Looks for an active card with the same site code and number for this customer.
            var card = await db.Cards.Include(e => e.User).Where(a => a.SiteCode == siteCode && a.CardNumber == (int)cardNumber && a.DeletedOn == null && a.CustomerId == session.CustomerId).FirstOrDefaultAsync();

            // If the database has none, cards added to this context but not yet saved are checked.
            // This catches a repeat within one AddCardToUser batch.
            if (card == null)
                card = db.Cards.Local.Where(a => a.SiteCode == siteCode && a.CardNumber == (int)cardNumber && a.DeletedOn == null && a.CustomerId == session.CustomerId).FirstOrDefault();

            // An existing card is reused only when it has no owner. When its owner is
            // soft-deleted, it is marked deleted and replaced; when its owner is active, an error
            // is returned.
            if (card != null)
            {
                if (card.Deleted)
                {
                    card = new Card(session.CustomerId, siteCode, cardNumber, pinNumberResult, type);
                    card.User = user;
                    card.Name = name;
                    card.CardType = cardType;
                    card.CredentialAction = credentialAction;
                    db.Cards.Add(card);

                    return new AddCardForUserResult(ValidationResult.Success, card);
                }
                else
                {
                    // The owner's partitions are filtered by the session's permission. That
                    // decides whether the error may show the owner's name.
                    if (card.User != null)
                    {
                        var userPartitions = card.User.Partitions.AsQueryable().FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Manage_Users_Credentials);
                        // The session cannot manage any of the owner's partitions, so the message
                        // leaves out the owner's name.
                        if (userPartitions.Count() == 0 && !card.User.DeletedOn.HasValue)
                        {
                            return new AddCardForUserResult(
                                            new ValidationResult(string.Format(Validation.CardAlreadyAssignedNoName, siteCode, cardNumber),
                                                new string[] { nameof(Card.CardNumber), nameof(Card.SiteCode) }),
                                            null);
                        }

                        if (userPartitions.Count() > 0 && !card.User.DeletedOn.HasValue)
                        {
                            return new AddCardForUserResult(
                                new ValidationResult(string.Format(Validation.CardAlreadyAssigned, siteCode, cardNumber, card.User.FirstName, card.User.LastName),
                                    new string[] { nameof(Card.CardNumber), nameof(Card.SiteCode) }),
                                null);
                        }
                        else
                        {
                            // Reached only when the current owner is soft-deleted: the old card
                            // gets a deletion time and a fresh card is added for this user.
                            card.DeletedOn = _timeProvider.UtcNow();
                            card = new Card(session.CustomerId, siteCode, cardNumber, pinNumberResult, type);
                            card.User = user;
                            card.Name = name;
                            card.CardType = cardType;
                            card.CredentialAction = credentialAction;
                            db.Cards.Add(card);

                            return new AddCardForUserResult(ValidationResult.Success, card);
                        }
                    }

                    // An unowned active card is taken over in place. It gets the new user, PIN and
                    // name, while its card type and credential action are left as they were.
                    card.User = user;
                    card.PinNumber = pinNumberResult;
                    card.Name = name;

                    return new AddCardForUserResult(ValidationResult.Success, card);
                }
            }

            // No card with this site code and number exists, so a new enabled card is added with
            // the requested type and action.
            card = new Card(session.CustomerId, siteCode, cardNumber, pinNumberResult, type);
            card.User = user;
            card.Name = name;
            card.CardType = cardType;
            card.CredentialAction = credentialAction;
            db.Cards.Add(card);

            return new AddCardForUserResult(ValidationResult.Success, card);
        }
        /// <summary>
        /// Equality used by AddCardToUser to drop repeated credentials from one request. Cards
        /// match on site code and card number when the site code is not 0; PIN-only entries match
        /// on a non-null PIN. Entries with site code 60000 and card number 0 are never treated as
        /// equal.
        /// </summary>
        public class CardComparer : IEqualityComparer<AddCardViewModel>
        {
            public bool Equals(AddCardViewModel x, AddCardViewModel y)
            {
                if (x.SiteCode == 60000 && y.SiteCode == 60000 && x.CardNumber == 0 && y.CardNumber == 0)
                    return false;

                // Check if card is the same
                return (x.SiteCode != 0 && x.SiteCode == y.SiteCode && x.CardNumber == y.CardNumber)
                    // Check if both cards are Pin-Only then check their pin number
                    || (
                        x.SiteCode == 0 && y.SiteCode == 0 && x.PinNumber == y.PinNumber && x.PinNumber != null
                    );
            }

            /// <summary>
            /// base.GetHashCode() is the comparer's own hash, so every item gets the same value and
            /// Distinct falls back to Equals for each pair.
            /// </summary>
            public int GetHashCode(AddCardViewModel obj)
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// Builds the enrollment email: a plain-text body, and an HTML body made by filling the
        /// template's placeholders and embedding image files as linked resources.
        /// </summary>
        public MimeMessage CreateEnrollMailMessage(User user, Card card, string from, int hasVisitorAccessPermission, string uri)
        {
            var message = new MimeMessage();
            var builder = new BodyBuilder();
            // The plain-text part only holds the formatted subject line.
            builder.TextBody = string.Format(Emails.MobileEnrollment_Subject, Vendor.ProductName);

            // The registration key is used unless it is empty, in which case the access token id
            // goes in the link instead.
            var regKey = (card.MobileCredential.RegistrationKey != string.Empty ?
                card.MobileCredential.RegistrationKey : card.MobileCredential.AccessTokenId);

            // The query string carries the key, the visitor-access flag and the server address.
            var url = Vendor.MobileCredentialLink + "?key=" + regKey + "&visitorAccess=" + hasVisitorAccessPermission + "&serverAddress=" + uri;

            // Each "#name#" token in the template is replaced with a localized string or a product
            // detail; the year comes from local time.
            var htmlEmail = Vendor.MobileCredentialEmail;
            htmlEmail = htmlEmail.Replace("#credentialEnrollment#", Emails.CredentialEnrollment);
            htmlEmail = htmlEmail.Replace("#credentialEnrollmentHeadline#", Emails.CredentialEnrollmentHeadline);
            htmlEmail = htmlEmail.Replace("#whatnext#", Emails.WhatsNext);
            htmlEmail = htmlEmail.Replace("#followSteps#", Emails.FollowTheSteps);
            htmlEmail = htmlEmail.Replace("#installMessage#", Emails.InstallMessage);
            htmlEmail = htmlEmail.Replace("#buttonMessage#", Emails.ButtonMessage);
            htmlEmail = htmlEmail.Replace("#enroll#", Emails.Enroll);
            htmlEmail = htmlEmail.Replace("#connectWithUs#", Emails.ConnectWithUs);
            htmlEmail = htmlEmail.Replace("#appname#", Vendor.MobileAppName);
            htmlEmail = htmlEmail.Replace("#username#", user.DisplayName);
            htmlEmail = htmlEmail.Replace("#appstorelink#", Vendor.AppStoreLink);
            htmlEmail = htmlEmail.Replace("#playstorelink#", Vendor.PlayStoreLink);

            htmlEmail = htmlEmail.Replace("#url#", url);
            htmlEmail = htmlEmail.Replace("#year#", DateTime.Now.Year.ToString());
            htmlEmail = htmlEmail.Replace("#companyname#", " " + Vendor.CompanyName + " ");
            htmlEmail = htmlEmail.Replace("#allRightsReserved#", Emails.AllRightsReserved + " ");
            htmlEmail = htmlEmail.Replace("#companyaddress#", Vendor.CompanyAddress);
            htmlEmail = htmlEmail.Replace("#companyphonenumber#", Vendor.CompanyPhoneNumber);
            htmlEmail = htmlEmail.Replace("#companyemail#", Vendor.CompanyEmail);
            htmlEmail = htmlEmail.Replace("#appname#", Vendor.MobileAppName);
            htmlEmail = htmlEmail.Replace("#companyWebsite#", Vendor.Website);
            htmlEmail = htmlEmail.Replace("#linkedinlink#", Vendor.linkedinlink);
            htmlEmail = htmlEmail.Replace("#instagramlink#", Vendor.Instagramlink);

            // The images are read from an "images" folder under the email asset path; a missing
            // file would fail when it is added as a linked resource.
            var newPath = Path.Combine(_pathLocator.HcKeyEmailAssetPath, "images");
            var pathEmail = newPath + "/mail.png";
            var mailAssest = builder.LinkedResources.Add(pathEmail);
            // Each image gets a freshly generated Content-ID, and that id replaces the matching
            // "{:name}" token so the HTML can refer to the embedded part.
            mailAssest.ContentId = MimeUtils.GenerateMessageId();
            htmlEmail = htmlEmail.Replace("{:email}", mailAssest.ContentId);

            var pathWebsite = newPath + "/website.png";
            var websiteAssest = builder.LinkedResources.Add(pathWebsite);
            websiteAssest.ContentId = MimeUtils.GenerateMessageId();
            htmlEmail = htmlEmail.Replace("{:website}", websiteAssest.ContentId);

            var pathLinkedIn = newPath + "/linkedin.png";
            var linkedInAssest = builder.LinkedResources.Add(pathLinkedIn);
            linkedInAssest.ContentId = MimeUtils.GenerateMessageId();
            htmlEmail = htmlEmail.Replace("{:linkedin}", linkedInAssest.ContentId);

            var pathInsta = newPath + "/instagram.png";
            var instaAssest = builder.LinkedResources.Add(pathInsta);
            instaAssest.ContentId = MimeUtils.GenerateMessageId();
            htmlEmail = htmlEmail.Replace("{:Instagram}", instaAssest.ContentId);

            var pathImageAppstore = newPath + "/App-Store.png";
            var appStoreAssest = builder.LinkedResources.Add(pathImageAppstore);
            appStoreAssest.ContentId = MimeUtils.GenerateMessageId();
            htmlEmail = htmlEmail.Replace("{:appStoreImage}", appStoreAssest.ContentId);

            var pathImageGooglePlay = newPath + "/Google-play.png";
            var playStoreAssest = builder.LinkedResources.Add(pathImageGooglePlay);
            playStoreAssest.ContentId = MimeUtils.GenerateMessageId();
            htmlEmail = htmlEmail.Replace("{:playStoreImage}", playStoreAssest.ContentId);

            var pathImageHeader = newPath + "/header-mobileApp.jpg";
            var hcHeaderAsset = builder.LinkedResources.Add(pathImageHeader);
            hcHeaderAsset.ContentId = MimeUtils.GenerateMessageId();
            htmlEmail = htmlEmail.Replace("{:hcHeader}", hcHeaderAsset.ContentId);

            var pathImageFooter = newPath + "/logo-footer.png";
            var footerAssest = builder.LinkedResources.Add(pathImageFooter);
            footerAssest.ContentId = MimeUtils.GenerateMessageId();
            htmlEmail = htmlEmail.Replace("{:logo-footer}", footerAssest.ContentId);

            var pathImageLogo = newPath + "/logo.png";
            var logoAssest = builder.LinkedResources.Add(pathImageLogo);
            logoAssest.ContentId = MimeUtils.GenerateMessageId();
            htmlEmail = htmlEmail.Replace("{:logo}", logoAssest.ContentId);

            // The display names are empty, so only the user's email and the configured reply
            // address appear on the message.
            message.To.Add(new MailboxAddress("", user.Email));
            message.Subject = string.Format(Emails.MobileEnrollment_Subject, Vendor.ProductName);
            message.From.Add(new MailboxAddress("", from));
            builder.HtmlBody = htmlEmail;
            message.Body = builder.ToMessageBody();

            return message;
        }
    }
}
