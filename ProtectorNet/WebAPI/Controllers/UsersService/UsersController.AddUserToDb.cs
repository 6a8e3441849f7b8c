/*
 * Validates an add-user request and builds a new User with its partitions, access groups, custom
 * field values, cards and mobile credentials inside the given database context. Each check returns
 * a result with a null user and a ValidationResult naming the problem, and later steps run only
 * when earlier ones pass. The User is added to the context early, and the partition links, group
 * links, field values and cards attach to it through navigation properties. Administrator activity
 * entries are created as each link is made. The context is saved only at the very end, and only
 * when doSave is true.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using ProtectorNet.ACE;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Db;
using ProtectorNet.Email;
using ProtectorNet.Kaba;
using ProtectorNet.Licensing;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.TaskManager;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Text.RegularExpressions;

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    public partial class UsersController : SydeRo
    {
        /// <summary>
        /// Returns the new User with ValidationResult.Success, or null with the first validation
        /// error found. With doSave false, nothing is written and the caller must save the context
        /// itself.
        /// </summary>
        private async Task<AddUserToDBResult> _AddUserToDb(AddUser request, MainDatabaseContext db, bool doSave = true)
        {
            var session = await GetAdminSession();
            // The null-or-empty check must come first, because the partition and access group
            // queries below call Contains on this list.
            if (request.Partitions == null || request.Partitions.Count == 0)
                return new(null, new(Lang.Validation.UserRequiresPartitions, new[] { "Partitions" }));

            // FirstAsync throws if the session's customer row is missing. The value read here is
            // passed to AddCardForUser for every card.
            var secureManualPin = await db.Customers.AsNoTracking().
                Where(a => a.Id == session.CustomerId).Select(a => a.SecureManualPin).FirstAsync();

            // A disabled level or one belonging to another customer gives null, which is reported
            // against SecurityLevelId.
            SecurityLevel? securityLevel = await db.SecurityLevels
                .AsNoTracking()
                .BindCustomer(session.CustomerId)
                .Where(a => a.Disabled == false && a.Id == request.SecurityLevelId)
                .FirstOrDefaultAsync();

            if (securityLevel == null)
                return new(null, new ValidationResult(Lang.Validation.CrisisLevelNotFound, new[] { nameof(request.SecurityLevelId) }));

            var record = new User(
                session.CustomerId,
                request.FirstName,
                request.LastName)
            {
                IsMaster = session.IsSysAdmin ? request.IsMaster : false,
                IsSecurity = request.IsSecurity,
                IsSupervisor = request.IsSupervisor,
                HandicapOpener = request.HandicapOpener,
                FirstCardInEnabled = request.FirstCardInEnabled,
                CanDisengageEmergencyAlarm = request.CanDisengageEmergencyAlarm,
                CanTripleSwipe = request.CanTripleSwipe,
                StartedOn = request.StartedOn,
                ExpiresOn = request.ExpiresOn,
                SecurityLevelId = securityLevel.Id,
                UserSource = request.UserSource,
                AlternateId1 = request.AlternateId1,
                AlternateId2 = request.AlternateId2,
                Email = request.Email,
                Notes = request.Notes,
                PrivacyOverride = request.PrivacyOverride,
                AllowBackgroundBLE = request.AllowBackgroundBLE,

                CreatedBy = session.AdministratorId,
                CreatedOn = _timeProvider.UtcNow()
            };

            // Each tag is looked up with its own synchronous query (tags carry no customer).
            foreach (var tagId in request.Tags)
            {
                var tag = db.Tags
                    .SingleOrDefault(t => t.Id == tagId);
                if (tag == null)
                    return new(null, new ValidationResult($"Tag {tagId} not found", new[] { nameof(request.Tags) }));
                record.Tags.Add(tag);
            }

            // The record is tracked before any links are built, so the entities attached through
            // its navigation properties are inserted together with it.
            db.Users.Add(record);

            // Partitions load in one query. Ids the administrator cannot add or edit in, and
            // soft-deleted ids, are left out, so the loop below reports them as missing.
            var partitions = await db.Partitions
                .AsNoTracking()
                .FilterPartitionByPermission(session, Permissions.Add_Users)
                .FilterSoftDeleted()
                .Where(a => request.Partitions.Contains(a.Id))
                .ToListAsync();

            // Ids are checked in request order and the first missing one is reported. For example,
            // with a request of [3, 7] and no AddEdit right on 7, the error names 7.
            foreach (var pId in request.Partitions)
            {
                var partition = partitions.FirstOrDefault(x => x.Id == pId);
                if (partition == null)
                    return new(null, new(string.Format(Lang.Validation.PartitionRequiredId, pId)));

                record.Partitions.Add(new UserPartitions()
                {
                    User = record,
                    PartitionId = partition.Id
                });

                _adminActivityFactory.Create(db, partition, ActivityType.Added, record);
            }

            // The includes are required because the conflict checks below read readers, floors and
            // the group's partition from these untracked objects. A group must also belong to one
            // of the requested partitions.
            var accessGroups = await db.AccessPrivilegeGroups
                .AsNoTracking()
                .Include(a => a.Partition)
                .Include(a => a.ReadersAssigned).ThenInclude(e => e.Reader)
                .Include(a => a.FloorsAssigned).ThenInclude(e => e.Floor)
                .FilterActorByPermission(session, Permissions.Manage_Access_Privilege_Group_Membership, Permissions.Add_Users)
                .FilterSoftDeleted()
                .Where(a => request.AccessGroups.Contains(a.Id) && request.Partitions.Contains(a.PartitionId))
                .ToListAsync();

            foreach (var apgId in request.AccessGroups)
            {
                // A group filtered out by permission, deletion or partition is reported by its
                // requested id.
                var accessGroup = accessGroups.FirstOrDefault(x => x.Id == apgId);
                if (accessGroup == null)
                    return new(null, new(string.Format(Lang.Validation.APGRequiredId, apgId)));

                var readerIds = accessGroup.ReadersAssigned.Select(e => e.ReaderId).ToList();
                var floorIds = accessGroup.FloorsAssigned.Select(e => e.FloorId).ToList();

                // This is never null here: the query only returns groups whose partition is in the
                // request, and the partition loop has already confirmed that every requested
                // partition was loaded.
                var currentPartition = partitions.FirstOrDefault(x => x.Id == accessGroup.PartitionId);

                // Each requested group is compared with every other requested group.
                // duplicateReaders and duplicateFloors are lazy sequences, so they are evaluated
                // again each time they are used.
                foreach (var existingAPG in accessGroups.Where(a => a.Id != apgId))
                {
                    var duplicateReaders = existingAPG.ReadersAssigned.Where(e => readerIds.Contains(e.ReaderId)).Select(e => e.Reader.Id);
                    var duplicateFloors = existingAPG.FloorsAssigned.Where(e => floorIds.Contains(e.FloorId)).Select(e => e.Floor.Id);

                    // The strict branch runs unless the group's partition merges conflicts and the
                    // group has no start or expiry date. In the merge case, overlaps are judged in
                    // the else branch instead.
                    if (!(currentPartition.MergeAPGConflicts && !accessGroup.StartedOn.HasValue && !accessGroup.ExpiresOn.HasValue))
                    {
                        // This collects every requested group holding a shared reader or floor,
                        // including the current group and existingAPG. For example, if groups A
                        // and B both hold reader 10, the list is [A, B].
                        var conflictingGroups = accessGroups
                            .Where(a => a.ReadersAssigned.Any(r => duplicateReaders.Contains(r.ReaderId)) || a.FloorsAssigned.Any(f => duplicateFloors.Contains(f.FloorId)))
                            .ToList();

                        // Shared readers or floors trigger this message only under a merging
                        // partition with a dated group.
                        if (accessGroup.Partition.MergeAPGConflicts && (accessGroup.StartedOn.HasValue || accessGroup.ExpiresOn.HasValue) && (duplicateReaders.Any() || duplicateFloors.Any()))
                            return new(null, new(string.Format(Lang.Validation.APGExpiryConflictEdit, string.Join(",", conflictingGroups.Select(a => a.Name)))));

                        // Any remaining overlap fails, naming the groups from the list above, such
                        // as "A, B".
                        if (conflictingGroups.Any())
                            return new(null, new(string.Format(Lang.Validation.APGGroupConflict, string.Join(", ", conflictingGroups.Select(a => a.Name)))));
                    }
                    else if (duplicateReaders.Count() > 0 || duplicateFloors.Count() > 0)
                    {
                        if ((existingAPG.StartedOn.HasValue || existingAPG.ExpiresOn.HasValue))
                            return new(null, new(string.Format(Lang.Validation.APGExpiryConflict, string.Join(", ", new[] { existingAPG.Name, accessGroup.Name }))));

                        if (existingAPG.HolidayTimeZoneGroupId != accessGroup.HolidayTimeZoneGroupId)
                            return new(null, new(string.Format(Lang.Validation.APGHolidayConflict, string.Join(", ", new[] { existingAPG.Name, accessGroup.Name }))));
                    }
                }

                _adminActivityFactory.Create(db, accessGroup, ActivityType.Added, record);

                record.AccessPrivillegeGroups.Add(new()
                {
                    User = record,
                    AccessPrivilegeGroupId = accessGroup.Id,
                });
            }

            // Names are lowercased so the mandatory-field check matches request names without
            // regard to case.
            var customNames = request.CustomFields.Select(e => e.Name.ToLower()).ToArray();

            // This builds a query without running it. It matches fields that apply to all
            // partitions (null PartitionId) or to one of the requested partitions.
            var userDescriptionFields = db.UserDescriptionFields
                .AsNoTracking()
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .Where(a => a.PartitionId == null || request.Partitions.Contains(a.PartitionId!.GetValueOrDefault()));

            // Boolean fields are exempt from being present. Every other missing mandatory field is
            // collected, so a single error lists them all, and each error key gets the "cf_"
            // prefix.
            var mandatoryFields = await userDescriptionFields
                .Where(a =>
                    a.Mandatory && a.Type != UserDescriptionType.Checkbox &&
                    !customNames.Contains(a.Name.ToLower()))
                .Select(e => e.Name)
                .ToListAsync();

            if (mandatoryFields.Count > 0)
                return new(null, new(
                    string.Format(Lang.Validation.CustomFieldMandatory, string.Join(", ", mandatoryFields)),
                    mandatoryFields.Select(e => "cf_" + e).ToArray()
                    ));

            foreach (var cf in request.CustomFields)
            {
                // Each custom field in the request is looked up with its own query, matching the
                // name without regard to case. The field options are loaded for the combo check.
                var field = await db.UserDescriptionFields
                    .AsNoTracking()
                    .Include("FieldOptions")
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .Where(a => (a.PartitionId == null || request.Partitions.Contains(a.PartitionId!.GetValueOrDefault())))
                    .Where(a => a.Name.ToLower() == cf.Name.ToLower())
                    .FirstOrDefaultAsync();

                if (field == null)
                    return new(null, new(string.Format(Lang.Validation.InvalidCustomField, cf.Name)));

                // A mandatory field that is present but empty fails here, which the name-based
                // check above cannot catch.
                if (field.Mandatory && string.IsNullOrEmpty(cf.Value))
                    return new(null, new(string.Format(Lang.Validation.CustomFieldMandatory, cf.Name), new[] { "cf_" + cf.Name }));

                // Regex.Match succeeds if the pattern matches anywhere in the value, unless
                // FormatString anchors it.
                if (field.Type == UserDescriptionType.String && !string.IsNullOrEmpty(field.FormatString) && cf.Value != null)
                    if (!Regex.Match(cf.Value, field.FormatString).Success)
                        return new(null, new(string.Format(Lang.Validation.CustomFieldFormat, field.Name, field.FormatString), new[] { "cf_" + cf.Name }));

                // A value that parses as an integer must equal the Id of one of the field's
                // options. For example, "5" fails when the options are 2 and 3.
                if (field.Type == UserDescriptionType.Dropdown)
                    if (int.TryParse(cf.Value, out var fieldId) && field.FieldOptions.FirstOrDefault(e => e.Id == fieldId) == null)
                        return new(null, new (string.Format(Lang.Validation.CustomFieldValidOption, field.Name), new[] { "cf_" + cf.Name }));
                
                var existing = new UserDescriptionFieldValue()
                {
                    User = record,
                    Value = cf.Value,
                    DescriptionFieldId = field.Id
                };
                db.UserDescriptionFieldValues.Add(existing);
            }

            // Cards are made distinct with CardComparer before processing, so duplicates are
            // removed before any card is created.
            foreach (var cf in request.Cards.Distinct(new CardComparer()))
            {
                if (cf.CredentialType is CredentialType.KabaCredential or CredentialType.KabaMobileCredential)
                {
                    var credentialRequest = new AddCredentialRequest()
                    {
                        Name = cf.Name,
                        CredentialType = cf.CredentialType,
                        SiteCode = cf.SiteCode,
                        CardNumber = cf.CardNumber,
                        PinNumber = cf.PinNumber,
                        IsMobileCred = cf.IsMobileCred,
                        CardType = cf.CardType,
                        KabaCredentialRFID = cf.KabaCredentialRFID,
                        KabaMobileCredential = cf.KabaMobileCredential
                    };
                    // Validation may rewrite CardNumber on credentialRequest, so the value is
                    // copied back to the request card before that card is created.
                    var kabaCred = HandleKabaCredentialValidation(credentialRequest, session.TenantId, record);

                    if (!string.IsNullOrEmpty(kabaCred.ErrorMessage))
                        return new(null, new(kabaCred.ErrorMessage));

                    cf.CardNumber = credentialRequest.CardNumber;
                }

                // The customer's secureManualPin value read at the start is applied to every card.
                // A failed validation stops the whole add.
                var response = await AddCardForUser(db, session, record, cf.Name, secureManualPin, cf.SiteCode, cf.CardNumber, cf.PinNumber, cf.CredentialType, false, false, cf.CardType);

                if (response.ValidationResult != ValidationResult.Success)
                    return new(null, response.ValidationResult);

                // The Kaba credential is registered only after the card exists, because the
                // handler needs the created card. A null response object counts as failure.
                if (cf.CredentialType is ProtectorNet.CommonActors.CredentialType.KabaCredential or ProtectorNet.CommonActors.CredentialType.KabaMobileCredential)
                {
                    var kabaResponse = await _kabaHandler.HandleKabaCredential(response.Card!, session.TenantId, record);
                    if (kabaResponse.ResponseObject == null)
                        return new(null, new(kabaResponse.ErrorMessage));

                    response.Card.KabaCredentialId = kabaResponse.ResponseObject;
                    // Only the Kaba type is switched to Mobile; KabaMobile keeps the card type set
                    // by AddCardForUser.
                    if(cf.CredentialType == CredentialType.KabaCredential)
                        response.Card.CardType = CardType.CredentialID_Mobile;
                }

                // The audit fields are updated once per card, so the values left are those from
                // the last card.
                record.UpdatedBy = session.AdministratorId;
                record.UpdatedOn = _timeProvider.UtcNow();

                _adminActivityFactory.Create(db, record, ActivityType.Added, response.Card!);
            }

            // Mobile credentials are enrolled after all cards, using the current HTTP request. No
            // result is checked here.
            foreach (var cf in request.MobileCredentials)
            {
                await _mobileCredentialHelper.EnrollMobileCredential(db, session, Request,
                record, cf.Name, cf.HasVisitorAccessLink, cf.PinNumber, null);
            }

            // SaveLinked records the user's Created activity before the single SaveChangesAsync
            // writes every pending change in one call.
            if (doSave)
            {
                await _adminActivityFactory.SaveLinked(db, record, ActivityType.Added);
                await db.SaveChangesAsync();
            }

            return new(record, ValidationResult.Success);
        }
    }
}
