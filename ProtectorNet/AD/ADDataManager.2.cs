/*
 * Synchronizes Active Directory users and groups into the main database. AddOrUpdateUsers walks
 * directory search results and creates or refreshes local users through CreateUser and UpdateUser.
 * It then maps disabled accounts and memberOf groups onto access privilege groups and partitions,
 * saving in batches. UpdateUser derives card and pin credentials through HandlePin and
 * HandleCardImport, which evict tenant cache entries keyed by site code and card number.
 * UpdateGroupsUsers reconciles one directory group's member paths with current memberships and
 * passes unknown users back into AddOrUpdateUsers. Bulk deletes and conflict marking go through
 * IDatabaseOperations on the context's connection, and events go through an IADManager resolved
 * from a fresh service scope.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.DirectoryServices;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using Microsoft.Extensions.Logging;
using ProtectorNet.Database.SQL;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.AD.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.CacheTools;
using ProtectorNet.DateHelpers;
using ProtectorNet.Utilities;

namespace ProtectorNet.AD
{
    /// <summary>
    /// Every public method works on the MainDatabaseContext the caller passes in. The class holds
    /// only readonly services, so when changes are saved depends on each call, not on state kept
    /// between calls.
    /// </summary>
    public class ADDataManager : IADDataManager
    {
        /// <summary>
        /// Key in the parsed field dictionary. When its value reads "true" in any letter case, the
        /// user is treated as removed from the directory.
        /// </summary>
        private const string FieldDeleted = "isdeleted";

        /// <summary>
        /// Lower-case keys into the dictionary built by ADHelpers.Parse. The name, email and path
        /// values are copied onto the local user record.
        /// </summary>
        private const string USER_FIRST_NAME_FIELD = "givenname";
        private const string USER_LAST_NAME_FIELD = "sn";
        private const string USER_EMAIL_FIELD = "mail";
        private const string USER_PATH_FIELD = "distinguishedname";
        /// <summary>
        /// Read straight from DirectoryEntry.Properties, not from the parsed fields. Each value is
        /// a group distinguished name that is matched against AccessPrivilegeGroup.LDAPPath.
        /// </summary>
        private const string USER_MEMBER_OF_FIELD = "memberOf";
        private const string USER_PATH_FOR_GROUP_FIELD = "member";
        /// <summary>
        /// Cast to the UserAccountControl flags enum. Only the ACCOUNTDISABLE bit is inspected.
        /// </summary>
        private const string USER_UAC_FIELD = "useraccountcontrol";

        /// <summary>
        /// Keys that UpdateGroup reads from the field dictionary it is handed for a directory
        /// group.
        /// </summary>
        private const string GROUP_PATH_FIELD = "distinguishedname";
        private const string GROUP_DESCRIPTION_FIELD = "description";

        /// <summary>
        /// objectguid holds the raw bytes that become a user's LDAPId Guid. accountexpires drives
        /// User.ExpiresOn in UpdateUser.
        /// </summary>
        private const string FIELD_GUID = "objectguid";
        private const string FIELD_EXPIRES = "accountexpires";

        /// <summary>
        /// AddOrUpdateUsers calls SaveChangesAsync after this many users have been fully processed.
        /// Users skipped with continue do not advance the count.
        /// </summary>
        private const int MaxRecordsBeforeSaving = 500;

        private readonly IPanelChangeTracker _changeTracker;
        private readonly IDatabaseOperations _dbOperations;
        private readonly ITenantCacheClient _cacheClient;
        private readonly ILogger<ADDataManager> _log;
        private readonly IRealtimeNotificationReporter _realtimeNotificationReporter;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ITimeProvider _timeProvider;

        public ADDataManager(ILogger<ADDataManager> log, ITimeProvider timeProvider, IDatabaseOperations dbOperations, IRealtimeNotificationReporter realtimeNotificationReporter, IPanelChangeTracker changeTracker, IServiceScopeFactory serviceScopeFactory, ITenantCacheClient cacheClient)
        {
            _log = log;
            _changeTracker = changeTracker;
            _realtimeNotificationReporter = realtimeNotificationReporter;
            _serviceScopeFactory = serviceScopeFactory;
            _dbOperations = dbOperations;
            _timeProvider = timeProvider;
            _cacheClient = cacheClient;
        }

        /// <summary>
        /// Loads the user's live cards (DeletedOn null) from the given context and raises the
        /// disabled event with them. IADManager is resolved from a new scope, and that scope is
        /// disposed after the synchronous raise returns.
        /// </summary>
        private async Task RaiseUserDisabled(MainDatabaseContext db, int userId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var adManager = scope.ServiceProvider.GetRequiredService<IADManager>();
                var cards = await db.Cards.Where(a => a.DeletedOn == null && a.UserId == userId).ToListAsync();
                adManager.RaiseUserDisabled(new UserDisabledEventArgs(cards));
            }
        }

        /// <summary>
        /// Each tuple holds the directory objectguid, its search result, and an optional local user
        /// that is already loaded. Ids in alreadyProcessed are skipped. Any exception is logged and
        /// rethrown, so only the batches already saved persist.
        /// </summary>
        public async Task AddOrUpdateUsers(MainDatabaseContext db, ADConfiguration configuration, List<Tuple<Guid, SearchResult, User>> users, List<UserDescriptionField> customFields, List<Guid> alreadyProcessed)
        {
            // Example: 1,200 processed users save at 500 and at 1,000, and the last 200 are saved
            // by the final SaveChangesAsync after the loop.
            int countUntilSave = 0;

            try
            {
                foreach (var user in users)
                {
                    var inGroups = new List<int>();

                    // Lets callers process one id once across several calls by passing the same
                    // list. This method never adds to the list itself.
                    if (alreadyProcessed.Contains(user.Item1))
                        continue;

                    _log.LogDebug("Adding/Updating User {0}", user.Item1 );

                    DirectoryEntry de = null;
                    // A preloaded user avoids a query. Otherwise the lookup by LDAPId loads
                    // memberships, cards, partitions and custom field values, which later steps
                    // rely on.
                    var dbUser = user.Item3 ?? await FindDBUserById(db, user.Item1);

                    try
                    {
                        // GetDirectoryEntry can throw when the object has gone from the directory.
                        // The catch treats that as a deletion.
                        de = user.Item2.GetDirectoryEntry();
                    }
                    catch (Exception ex)
                    {
                        // A known local user is soft-removed through RemoveUsers. An unknown one
                        // is only logged, and no row is created.
                        if (dbUser != null)
                        {
                            await RemoveUsers(db, new List<Guid> { dbUser.LDAPId.Value });
                            _log.LogError($"Error retreiving AD Entry for {user.Item1}. This may be caused by user being deleted. Marking user as deleted", ex);
                        }
                        else
                        {
                            _log.LogError($"Error retreiving AD Entry for {user.Item1}. This may be caused by user being deleted. User does not existing locally and will be ignored", ex);
                        }
                        continue;
                    }
                    

                    // Disposes the directory entry at the end of this iteration, including the
                    // later continue paths.
                    using var deOwner = de;
                    // Parsed fields come from both the entry and the search result. All later
                    // field lookups use this dictionary's lower-case keys.
                    var fields = ADHelpers.Parse(de, user.Item2, _log);
                    
                    // Checked before any user is created, so a deleted directory object never gets
                    // a new local row.
                    if (fields.Keys.Contains(FieldDeleted) && string.Equals(fields[FieldDeleted].ToString(), "true", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _log.LogWarning("User {0} will not be processed as user has been deleted", user.Item1);
                        if (dbUser != null && dbUser.LDAPId != null)
                        {
                            await RemoveUsers(db, new List<Guid> { dbUser.LDAPId.Value });
                        }
                        continue;
                    }

                    // A new user is tied to the first customer row and to that customer's security
                    // level with the lowest Level. FirstAsync throws when no customer exists.
                    if (dbUser == null)
                    {
                        _log.LogDebug("User not found in DB. Creating User");
                        var customer = await db.Customers.Include("SecurityLevels").FirstAsync();
                        var sl = customer.SecurityLevels.OrderBy(a => a.Level).FirstOrDefault();
                        // CreateUser only sets names, email, ids, source and path. UpdateUser
                        // below then fills credentials, custom fields and expiry on the same
                        // object.
                        dbUser = CreateUser(db, configuration, de, user.Item1, fields, dbUser, customer, sl, customFields);
                        db.Users.Add(dbUser);
                    }
                    else
                    {
                        _log.LogDebug("User found in DB. Updating User");
                    }
                    // Runs for both new and existing users. Its false result means the entry
                    // reported deletion.
                    var updated = UpdateUser(db, configuration, de, fields, dbUser, customFields);

                    // Ids of the LDAP-sourced groups the user already belongs to, collected after
                    // UpdateUser. The memberOf query below excludes these ids, so existing
                    // memberships are not added again.
                    inGroups = dbUser.AccessPrivillegeGroups.Select(a => a.AccessPrivilegeGroup).Where(a => a.GroupSource == ObjectSource.LDAP).Select(a => a.Id).ToList();
                    dbUser.LastSync = _timeProvider.UtcNow();

                    // Removal goes through IDatabaseOperations by LDAPId, separately from the
                    // tracked entity, and the loop moves on without counting toward a save.
                    if (updated == false)
                    {
                        await RemoveUsers(db, new List<Guid> { dbUser.LDAPId.Value });
                        continue;
                    }

                    if (fields.Keys.Contains(USER_UAC_FIELD))
                    {
                        // The parsed value must be a boxed int for this unboxing cast. Only the
                        // disable bit changes Disabled.
                        UserAccountControl uac = (UserAccountControl)(int)fields[USER_UAC_FIELD];
                        if ((uac & UserAccountControl.ACCOUNTDISABLE) == UserAccountControl.ACCOUNTDISABLE)
                        {
                            dbUser.Disabled = true;
                            // Raised on every sync pass that sees the bit set, not only when the
                            // state changes, with the user's live cards at that moment.
                            await RaiseUserDisabled(db, dbUser.Id);
                        }
                        else
                        {
                            dbUser.Disabled = false;
                        }
                    }

                    // Membership comes from the entry's memberOf values. Groups the user has left
                    // are not removed here; UpdateGroupsUsers handles removals.
                    foreach (string oMember in de.Properties[USER_MEMBER_OF_FIELD])
                    {
                        // One directory path can map to several access privilege groups, for
                        // example one per partition. Each is linked unless it is deleted, not
                        // LDAP-sourced or already held.
                        var apgs = await db.AccessPrivilegeGroups.Include(a => a.Partition).Where(a => a.DeletedOn == null && a.LDAPPath == oMember && a.GroupSource == ObjectSource.LDAP && !inGroups.Contains(a.Id)).ToListAsync();
                        foreach (var group in apgs)
                        {
                            // A user must belong to a group's partition as well as the group, so
                            // the partition link is added first when missing.
                            if (!dbUser.Partitions.Any(e => e.PartitionId == group.Partition.Id))
                            {
                                dbUser.Partitions.Add(new UserPartitions()
                                {
                                    PartitionId = group.PartitionId,
                                    UserId = dbUser.Id
                                });
                                _log.LogDebug("Adding user {0} to partition {1}", dbUser.FirstName + " " + dbUser.LastName, group.Partition.Name);
                            }
                            // This check guards against adding the same group twice when several
                            // memberOf paths resolve to it within this loop.
                            if (!dbUser.AccessPrivillegeGroups.Any(e => e.AccessPrivilegeGroupId == group.Id))
                            {
                                dbUser.AccessPrivillegeGroups.Add(new AccessPrivilegeGroupUsers()
                                {
                                    AccessPrivilegeGroupId = group.Id,
                                    UserId = dbUser.Id
                                });
                                _log.LogDebug("Adding user {0} to APG {1}", dbUser.FirstName + " " + dbUser.LastName, group.Name);
                            }
                        }
                    }

                    // Only users that reach this point count toward the batch save.
                    countUntilSave++;
                    if (countUntilSave >= MaxRecordsBeforeSaving)
                    {
                        await db.SaveChangesAsync();
                        countUntilSave = 0;
                    }
                }
            }
            catch (Exception e)
            {
                // Logged with the exception object and rethrown. The trailing SaveChangesAsync is
                // then skipped, so tracked changes since the last batch are not written.
                _log.LogError(e, "Error Updating user");
                throw;
            }

            // Writes the final partial batch, or everything when fewer than MaxRecordsBeforeSaving
            // users were processed.
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Matches on LDAPId and includes soft-deleted rows, so a removed user can be found again
        /// and revived by UpdateUser.
        /// </summary>
        private async Task<User> FindDBUserById(MainDatabaseContext db, Guid id)
        {
            return await db.Users.Include(a => a.AccessPrivillegeGroups).ThenInclude(a => a.AccessPrivilegeGroup).Include("Cards").Include("Partitions").Include("CustomFieldValues")
                .Where(a => a.LDAPId == id)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Same eager loading as FindDBUserById, matched on distinguished name instead of Guid.
        /// </summary>
        private async Task<User> FindDBUserByPath(MainDatabaseContext db, string path)
        {
            return await db.Users.Include(a => a.AccessPrivillegeGroups).ThenInclude(a => a.AccessPrivilegeGroup).Include("Cards").Include("Partitions").Include("CustomFieldValues")
                .Where(a => a.LDAPPath == path)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Unlike the single lookups, this one excludes soft-deleted users. Several live rows can
        /// share one path, and UpdateGroupsUsers resolves that case.
        /// </summary>
        private async Task<List<User>> FindDBUsersByPath(MainDatabaseContext db, List<string> paths)
        {
            return await db.Users.Include(a => a.AccessPrivillegeGroups).ThenInclude(a => a.AccessPrivilegeGroup).Include("Cards").Include("Partitions").Include("CustomFieldValues")
                .Where(a => paths.Contains(a.LDAPPath) && a.DeletedOn == null)
                .ToListAsync();
        }

        /// <summary>
        /// Copies directory values onto an existing or new user and returns false only when the
        /// deleted flag reads "true". Nothing is saved here; all changes stay tracked on the
        /// context.
        /// </summary>
        private bool UpdateUser(MainDatabaseContext db, ADConfiguration configuration, DirectoryEntry de, Dictionary<string, object> fields, User user, List<UserDescriptionField> customFields)
        {
            _log.LogDebug("Updating LDAP User {0} to DB User {1}", user.LDAPId, user.Id);

            // When the deleted flag is absent or not "true", DeletedOn is cleared, which revives a
            // previously removed user that reappears in the directory.
            if (fields.Keys.Contains(FieldDeleted))
            {
                if (string.Equals(fields[FieldDeleted].ToString(), "true", StringComparison.CurrentCultureIgnoreCase))
                {
                    _log.LogWarning("User {0} has been deleted from LDAP Server, Removing from DB", user.LDAPId);
                    return false;
                }
                else
                {
                    user.DeletedOn = null;
                }
            }
            else
            {
                if (user.DeletedOn != null)
                {
                    user.DeletedOn = null;
                }
            }

            // Names pass through Sanitize before storing. A missing attribute leaves the stored
            // value unchanged.
            if (fields.Keys.Contains(USER_FIRST_NAME_FIELD))
            {
                _log.LogDebug("{0} Field Found for user {1}. Updating Field", USER_FIRST_NAME_FIELD, user.LDAPId);
                user.FirstName = fields[USER_FIRST_NAME_FIELD].ToString().Sanitize();
            }
            if (fields.Keys.Contains(USER_LAST_NAME_FIELD))
            {
                _log.LogDebug("{0} Field Found for user {1}. Updating Field", USER_LAST_NAME_FIELD, user.LDAPId);
                user.LastName = fields[USER_LAST_NAME_FIELD].ToString().Sanitize();
            }
            // An email is stored only when EmailAddressAttribute accepts it, so an invalid address
            // keeps the previous value rather than clearing it.
            if (fields.Keys.Contains(USER_EMAIL_FIELD) && new EmailAddressAttribute().IsValid(fields[USER_EMAIL_FIELD]))
            {
                _log.LogDebug("{0} Field Found for user {1}. Updating field", USER_EMAIL_FIELD, user.LDAPId);
                user.Email = fields[USER_EMAIL_FIELD].ToString();
            }
            // Keeps LDAPPath current after a move or rename in the directory. UpdateGroupsUsers
            // and FindDBUserByPath match users on this path.
            if (fields.Keys.Contains(USER_PATH_FIELD))
            {
                _log.LogDebug("{0} Field Found for user {1}. Updating Field", USER_PATH_FIELD, user.LDAPId);
                user.LDAPPath = fields[USER_PATH_FIELD].ToString();
            }

            // Live LDAP-sourced cards whose LDAPFieldId no longer names any configured credential
            // item are soft-deleted, for example after an administrator removes a field mapping.
            var invalidPins = user.Cards.Where(a => a.DeletedOn == null && a.LDAPFieldId != null && a.CardSource == ObjectSource.LDAP && !configuration.LDAPCredentialConfigurationItems.Select(b => b.Id).Contains(a.LDAPFieldId.Value)).ToList();
            _log.LogInformation("Found {0} cards/pins that are mapped to a deleted LDAP Credential Configuration Field. These will be deleted", invalidPins.Count);

            foreach (var pin in invalidPins)
                pin.DeletedOn = _timeProvider.UtcNow();

            if (configuration.LDAPCredentialConfigurationItems.Count > 0)
            {
                _log.LogInformation("Found {0} LDAP Credential Fields to process for user {1}", configuration.LDAPCredentialConfigurationItems.Count, user.LDAPId);
                foreach (var credentialConfig in configuration.LDAPCredentialConfigurationItems)
                {
                    // At most one card per credential item is expected. Live cards are preferred, and a
                    // soft-deleted card can be found and reused when no live one exists.
                    var existing = user.Cards.Where(a => a.LDAPFieldId == credentialConfig.Id).OrderBy(a => a.DeletedOn == null ? 0 : 1).FirstOrDefault();
                    // Each credential item is either a pin or a card number. Items of any other
                    // type leave the user's cards untouched.
                    if (credentialConfig.CredentialType == LDAPCredentialType.Pin)
                    {
                        HandlePin(credentialConfig, user, de, existing);
                    }
                    if (credentialConfig.CredentialType == LDAPCredentialType.CardNumber)
                    {
                        HandleCardImport(configuration, credentialConfig, user, de, existing);
                    }
                }
            }
            else
            {
                _log.LogInformation("No LDAP Credential fields were found for user {0}. Skipping", user.LDAPId);
            }

            // For each configured custom field, the mapped attribute name is lower-cased before
            // lookup to match the parsed keys. A null attribute value is stored as a null Value.
            if (customFields != null && customFields.Count > 0)
            {
                foreach (var customField in customFields)
                {
                    _log.LogInformation("Custom Field {0} has changed on user {1}", customField.Name, user.LDAPId);
                    var existingCustomField = user.CustomFieldValues.Where(a => a.DescriptionFieldId == customField.Id).FirstOrDefault();
                    // When the attribute is missing from the directory entry, an existing stored
                    // value is removed from the user's collection. When present, it is
                    // overwritten.
                    if (existingCustomField != null)
                    {
                        if (fields.Keys.Contains(customField.MappedToLDAPField.ToLower()))
                            existingCustomField.Value = fields[customField.MappedToLDAPField.ToLower()] != null ? fields[customField.MappedToLDAPField.ToLower()].ToString() : null;
                        else
                            user.CustomFieldValues.Remove(existingCustomField);
                    }
                    else if (existingCustomField == null && fields.Keys.Contains(customField.MappedToLDAPField.ToLower()))
                    {
                        user.CustomFieldValues.Add(new UserDescriptionFieldValue()
                        {
                            UserId = user.Id,
                            DescriptionFieldId = customField.Id,
                            Value = fields[customField.MappedToLDAPField.ToLower()] != null ? fields[customField.MappedToLDAPField.ToLower()].ToString() : null
                        });
                    }
                }
            }
            else
                _log.LogInformation("No Custom Fields fields were found for user {0}. Skipping", user.LDAPId);

            // A missing key leaves ExpiresOn unchanged, while a present but null value clears it.
            if (fields.Keys.Contains(FIELD_EXPIRES))
            {
                _log.LogDebug("{0} Field Found for user {1}. Updating Field", FIELD_EXPIRES, user.LDAPId);

                if (fields[FIELD_EXPIRES] == null)
                {
                    user.ExpiresOn = null;
                }
                else
                {
                    var expiresCount = Convert.ToInt64(fields[FIELD_EXPIRES]);
                    // Both zero and Int64.MaxValue are treated as no expiry.
                    if (expiresCount == 0 || expiresCount == Int64.MaxValue)
                    {
                        user.ExpiresOn = null;
                    }
                    else
                    {
                        // FromFileTime turns the Windows file time into local time. One day is
                        // then subtracted before the value is stored.
                        var dt = DateTime.FromFileTime(expiresCount).AddDays(-1);
                        // Very old or tiny file-time values are clamped up to the fixed floor, so
                        // ExpiresOn never goes below it.
                        if (dt < new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc))
                            dt = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        user.ExpiresOn = dt;
                    }
                }
            }
            // Reached for every entry not flagged as deleted, whatever happened to individual
            // fields or credentials.
            return true;
        }

        /// <summary>
        /// Keeps one pin-type card per pin credential item. The pin is the first value of the
        /// configured attribute and must parse as an int.
        /// </summary>
        private void HandlePin(LDAPCredentialConfigurationItem credentialConfig, User user, DirectoryEntry de, Card existing)
        {
            _log.LogInformation("Attempting to import pin for user {0}", user.LDAPId);
            if (existing == null)
            {
                int pin;
                // Parse failure with no existing card only logs, so no card is created.
                if (de.Properties[credentialConfig.PinField.ToLower()] != null && de.Properties[credentialConfig.PinField.ToLower()].Count > 0 && int.TryParse(de.Properties[credentialConfig.PinField.ToLower()][0].ToString(), out pin))
                {
                    _log.LogDebug("No existing entry exists for pin for user {0}. Creating new pin for config entry {1}", user.LDAPId, credentialConfig.Id);
                    Card card = new Card(user.CustomerId, pin)
                    { 
                        CardSource = ObjectSource.LDAP,
                        LDAPFieldId = credentialConfig.Id
                    };
                    user.Cards.Add(card);
                }
                else
                {
                    _log.LogWarning("Parsing of Pin entry in field {0} for user {1} failed.", credentialConfig.PinField, user.LDAPId);
                }
            }
            else
            {
                // A positive SiteCode marks a site-code card. It is soft-deleted and replaced by a
                // new pin card, rather than turned into one.
                if (existing.SiteCode > 0)
                {
                    _log.LogDebug("Entry exists for user {0} and config entry {1} but is a non-pin entry. Attempting to delete and recreate", user.LDAPId, credentialConfig.Id);
                    existing.DeletedOn = _timeProvider.UtcNow();
                    
                    int pin;
                    if (de.Properties[credentialConfig.PinField.ToLower()] != null && de.Properties[credentialConfig.PinField.ToLower()].Count > 0 && int.TryParse(de.Properties[credentialConfig.PinField.ToLower()][0].ToString(), out pin))
                    {
                        Card card = new Card(user.CustomerId, pin)
                        {
                            CardSource = ObjectSource.LDAP,
                            LDAPFieldId = credentialConfig.Id
                        };
                        user.Cards.Add(card);
                    }
                    else
                    {
                        _log.LogWarning("Parsing of Pin entry in field {0} for user {1} failed.", credentialConfig.PinField, user.LDAPId);
                    }
                }
                else
                {
                    // Pin cards keep the pin in both PinNumber and CardNumber. An update also
                    // revives a soft-deleted card that was reused.
                    _log.LogDebug("Pin entry exists for user {0} and config entry {1} attempting to update", user.LDAPId, credentialConfig.Id);
                    int pin;
                    if (de.Properties[credentialConfig.PinField.ToLower()] != null && de.Properties[credentialConfig.PinField.ToLower()].Count > 0 && int.TryParse(de.Properties[credentialConfig.PinField.ToLower()][0].ToString(), out pin))
                    {
                        existing.PinNumber = pin;
                        existing.CardNumber = pin;
                        existing.DeletedOn = null;
                    }
                    else
                    {
                        _log.LogWarning("Parsing of Pin entry in field {0} for user {1} failed.", credentialConfig.PinField, user.LDAPId);
                        // A parse failure soft-deletes the pin card. ??= keeps the original
                        // deletion time if it was already deleted.
                        existing.DeletedOn ??= _timeProvider.UtcNow();
                    }
                }
            }
        }

        /// <summary>
        /// Works out a site code, card number and pin with one of three methods, then creates,
        /// updates or deletes the card for this credential item. It evicts the matching tenant
        /// cache keys.
        /// </summary>
        private void HandleCardImport(ADConfiguration configuration, LDAPCredentialConfigurationItem credentialConfig, User user, DirectoryEntry de, Card existing)
        {
            // Zero in any of these means "not found". The validity check below rejects site code 0
            // and card number 0, and pin 0 triggers reuse or generation.
            int siteCode = 0;
            uint cardNumber = 0;
            int pinNumber = 0;

            _log.LogInformation("Processing card number import for user {0} using field configuration {1} and method {2}", user.LDAPId, credentialConfig.Id, credentialConfig.CredentialMethod);

            if (credentialConfig.CredentialMethod == LDAPCredentialMethod.FixedSiteCode)
            {
                // Requires FixedSiteCode to hold a value; reading Value throws otherwise. Only the
                // card number and optional pin come from the directory.
                siteCode = credentialConfig.FixedSiteCode.Value;
                _log.LogDebug("Used Fixed Site Code Mode with value {0}", siteCode);

                if (de.Properties[credentialConfig.CardField.ToLower()] != null && de.Properties[credentialConfig.CardField.ToLower()].Count > 0 && uint.TryParse(de.Properties[credentialConfig.CardField.ToLower()][0].ToString(), out cardNumber))
                {
                    // The pin attribute is optional. An empty PinField or an unparsable value
                    // gives pin 0, which leads to reuse or generation later.
                    if (!string.IsNullOrEmpty(credentialConfig.PinField) && de.Properties[credentialConfig.PinField.ToLower()] != null && de.Properties[credentialConfig.PinField.ToLower()].Count > 0 && int.TryParse(de.Properties[credentialConfig.PinField.ToLower()][0].ToString(), out pinNumber))
                    {
                        _log.LogDebug("Successfully processed card entry of {0}-{1} for user {2} with pin {3}", siteCode, cardNumber, user.LDAPId, pinNumber);
                    }
                    else
                    {
                        pinNumber = 0;
                        _log.LogDebug("Successfully processed card entry of {0}-{1} for user {2} with automatic pin {3}", siteCode, cardNumber, user.LDAPId, pinNumber);
                    }
                }
                else
                {
                    cardNumber = 0;
                    pinNumber = 0;
                }
            }
            else if (credentialConfig.CredentialMethod == LDAPCredentialMethod.SeparateFields)
            {
                // Site, card and pin each come from their own attribute. A missing attribute
                // yields null, which TryParse rejects.
                var siteField = de.Properties[credentialConfig.SiteCodeField.ToLower()] != null && de.Properties[credentialConfig.SiteCodeField.ToLower()].Count > 0 ? de.Properties[credentialConfig.SiteCodeField.ToLower()][0].ToString() : null;
                var cardField = de.Properties[credentialConfig.CardField.ToLower()] != null && de.Properties[credentialConfig.CardField.ToLower()].Count > 0 ? de.Properties[credentialConfig.CardField.ToLower()][0].ToString() : null;
                var pinField = credentialConfig.PinField != null && de.Properties[credentialConfig.PinField.ToLower()] != null && de.Properties[credentialConfig.PinField.ToLower()].Count > 0 ? de.Properties[credentialConfig.PinField.ToLower()][0].ToString() : null;

                // Both site and card must parse, while the pin may fail and fall back to 0.
                if (int.TryParse(siteField, out siteCode) && uint.TryParse(cardField, out cardNumber))
                {
                    if (!string.IsNullOrEmpty(credentialConfig.PinField))
                    {
                        if (!int.TryParse(pinField, out pinNumber))
                            pinNumber = 0;
                    }
                    else
                    {
                        pinNumber = 0;
                    }
                }
                else
                {
                    // On failure the existing card is soft-deleted here. The validity check below
                    // then runs again and also evicts its cache entry.
                    siteCode = 0;
                    pinNumber = 0;
                    cardNumber = 0;
                    if (existing != null)
                        existing.DeletedOn = _timeProvider.UtcNow();
                }
            }
            else if (credentialConfig.CredentialMethod == LDAPCredentialMethod.SingleField)
            {
                // One attribute holds comma-separated values. Example: "12,34567" gives site 12
                // and card 34567 with pin 0, and "12,34567,4321" adds pin 4321.
                var fieldValue = de.Properties[credentialConfig.CardField.ToLower()] != null && de.Properties[credentialConfig.CardField.ToLower()].Count > 0 ? de.Properties[credentialConfig.CardField.ToLower()][0].ToString() : null;
                _log.LogDebug("Using Single Field {0} with value {1} for user {2}", credentialConfig.CardField, fieldValue, user.LDAPId);
                if (fieldValue != null)
                {
                    // int and uint TryParse accept leading and trailing spaces, so "12, 34567"
                    // still parses. Parts after the third are ignored.
                    var splitter = fieldValue.Split(',');

                    if (splitter.Length == 1)
                    {
                        _log.LogWarning("Only a single entry found in field {0} unable to proceed", credentialConfig.CardField);
                        siteCode = 0;
                        pinNumber = 0;
                        cardNumber = 0;
                    }
                    else if (splitter.Length == 2)
                    {
                        // If either part fails to parse, both values reset to 0, which fails
                        // validation below.
                        _log.LogWarning("Two entries found in field {0} attempting to import sitecode and card number", credentialConfig.CardField);
                        pinNumber = 0;
                        if (int.TryParse(splitter[0], out siteCode) && uint.TryParse(splitter[1], out cardNumber))
                        {
                        }
                        else
                        {
                            cardNumber = 0;
                            siteCode = 0;
                        }
                    }
                    else if (splitter.Length >= 3)
                    {
                        // All three parts must parse. A bad pin here zeroes the site and card too,
                        // unlike SeparateFields, where only the pin falls back.
                        _log.LogWarning("Three entries found in field {0} attempting to import sitecode, card number and pin", credentialConfig.CardField);
                        if (int.TryParse(splitter[0], out siteCode) && uint.TryParse(splitter[1], out cardNumber) && int.TryParse(splitter[2], out pinNumber))
                        {
                        }
                        else
                        {
                            pinNumber = 0;
                            cardNumber = 0;
                            siteCode = 0;
                        }
                    }
                }
                else
                {
                    siteCode = 0;
                    cardNumber = 0;
                    pinNumber = 0;
                }
            }
            else
            {
                // An unrecognized method returns before any change, so the existing card and cache
                // stay as they are.
                return;
            }

            // Valid credentials need a site code from 1 to 65535 and a nonzero card number.
            // Example: site 0 or 70000 with card 5 fails.
            if (!(siteCode > 0 && cardNumber != 0 && siteCode <= ushort.MaxValue && cardNumber <= uint.MaxValue))
            {
                _log.LogWarning("Failed to build credential for user {0}, Calculated values of {1}-{2} are not valid", user.LDAPId, siteCode, cardNumber);

                if (existing != null)
                {
                    existing.DeletedOn = _timeProvider.UtcNow();
                    // The eviction key is built from the existing card's stored values, before any
                    // change, so the old entry is dropped.
                    _cacheClient.Remove(configuration.TenantId, $"Comm::Card::{existing.SiteCode}::{existing.UnsignedCardNumber}");
                }
            }
            else
            {
                // A pin counts as absent at 0 or above nine digits. Reusing the previous pin keeps
                // it stable across syncs when the directory lacks one.
                if (pinNumber == 0 || pinNumber > 999999999)
                {
                    // The previous pin is reused only when the existing card belongs to a user
                    // with the same LDAPId. Otherwise a random pin is drawn.
                    if (existing != null && existing.User.LDAPId == user.LDAPId)
                    {
                        _log.LogWarning("Pin Number not found or invalid for card {0}-{1} on user {2} but previous pin exists, using previous entry. (Existing value {3})", siteCode, cardNumber, user.LDAPId, existing.PinNumber);
                        pinNumber = existing.PinNumber;
                    }
                    else
                    {
                        _log.LogWarning("Pin Number not found or invalid for card {0}-{1} on user {2} generating random pin.", siteCode, cardNumber, user.LDAPId, pinNumber);

                        // LDAPAutoGeneratedPinSize from 4 to 9 selects the largest value of that
                        // digit count. Any other size keeps the four-digit default.
                        int pinMax = 9999;
                        switch (configuration.LDAPAutoGeneratedPinSize)
                        {
                            case 4:
                                pinMax = 9999;
                                break;
                            case 5:
                                pinMax = 99999;
                                break;
                            case 6:
                                pinMax = 999999;
                                break;
                            case 7:
                                pinMax = 9999999;
                                break;
                            case 8:
                                pinMax = 99999999;
                                break;
                            case 9:
                                pinMax = 999999999;
                                break;
                        }
                        // The upper bound of GetInt32 is exclusive and the lower bound is 1000.
                        // Example: size 6 gives pins from 1000 to 999998.
                        pinNumber = RandomNumberGenerator.GetInt32(1000, pinMax);
                    }
                }
                // New cards carry the credential item id in LDAPFieldId so later syncs find them
                // through UpdateUser's lookup.
                if (existing == null)
                {
                    _log.LogDebug("No existing card record for {0}-{1} on user {2} found. Creating new record", siteCode, cardNumber, user.LDAPId);
                    var card = new Card(user.CustomerId, siteCode, cardNumber, pinNumber, null)
                    {
                        CardSource = ObjectSource.LDAP,
                        LDAPFieldId = credentialConfig.Id
                    };
                    user.Cards.Add(card);
                }
                else
                {
                    // SiteCode 0 marks a pin-type card. It is soft-deleted and replaced, the
                    // mirror of HandlePin's replacement.
                    if (existing.SiteCode == 0)
                    {
                        _log.LogWarning("Existing card record for {0}-{1} on user {2} found but is the wrong type of credential, deleting and recreating", siteCode, cardNumber, user.LDAPId);
                        existing.DeletedOn = _timeProvider.UtcNow();
                        var card = new Card(user.CustomerId, siteCode, cardNumber, pinNumber, null)
                        {
                            CardSource = ObjectSource.LDAP,
                            LDAPFieldId = credentialConfig.Id
                        };
                        user.Cards.Add(card);
                    }
                    else
                    {
                        _log.LogDebug("Existing card record for {0}-{1} on user {2} found. Updating record", siteCode, cardNumber, user.LDAPId);
                        // The old key is evicted before SiteCode and UnsignedCardNumber are
                        // overwritten, because it is built from them.
                        _cacheClient.Remove(configuration.TenantId, $"Comm::Card::{existing.SiteCode}::{existing.UnsignedCardNumber}");
                        existing.UnsignedCardNumber = cardNumber;
                        existing.SiteCode = siteCode;
                        existing.PinNumber = pinNumber;
                        existing.DeletedOn = null;
                    }
                }

                // Also evicts the key for the new values, so a cached entry for that site and card
                // is not served in place of the database row.
                _cacheClient.Remove(configuration.TenantId, $"Comm::Card::{siteCode}::{cardNumber}");
            }
        }

        /// <summary>
        /// Builds an unsaved LDAP-sourced user. Missing names fall back to the localized NotSet
        /// text. The caller adds it to the context and runs UpdateUser.
        /// </summary>
        private User CreateUser(MainDatabaseContext db, ADConfiguration configuration, DirectoryEntry de, Guid id, Dictionary<string, object> fields, User user, Customer customer, SecurityLevel sl, List<UserDescriptionField> customFields)
        {
            _log.LogDebug("Creating Database User for LDAP User {0}", id);
            user = new User(customer.Id, fields.ContainsKey(USER_FIRST_NAME_FIELD) ? fields[USER_FIRST_NAME_FIELD].ToString().Sanitize() : ProtectorNet.Lang.Generic.NotSet, fields.ContainsKey(USER_LAST_NAME_FIELD) ? fields[USER_LAST_NAME_FIELD].ToString().Sanitize() : ProtectorNet.Lang.Generic.NotSet);
            if (fields.ContainsKey(USER_EMAIL_FIELD) && new EmailAddressAttribute().IsValid(fields[USER_EMAIL_FIELD]))
                user.Email = fields[USER_EMAIL_FIELD].ToString();
            user.SecurityLevelId = sl.Id;
            user.LDAPId = id;
            user.UserSource = ObjectSource.LDAP;
            // Read without a key check, so the parsed fields must contain distinguishedname or the
            // dictionary lookup throws.
            user.LDAPPath = fields[USER_PATH_FIELD].ToString();
            return user;
        }

        /// <summary>
        /// Removes LDAP users by directory Guid and then triggers change tracking on each partition
        /// they belonged to. An empty list only logs.
        /// </summary>
        public async Task RemoveUsers(MainDatabaseContext db, List<Guid> ids)
        {
            _log.LogInformation("Removing {0} LDAP users from DB", ids.Count);
            if (ids.Count > 0)
            {
                // Partition ids are read before the delete call, so they reflect memberships as
                // they stood beforehand. Distinct triggers each partition once.
                var partitions = await db.Users.Where(a => a.UserSource == ObjectSource.LDAP && ids.Contains(a.LDAPId.Value)).SelectMany(a => a.Partitions).Select(a => a.PartitionId).Distinct().ToListAsync();
                await _dbOperations.DeleteUsersByLdapId(db.Database.GetDbConnection(), _timeProvider.UtcNow(), ids);

                foreach (var partitionId in partitions)
                    db.TriggerChangeTracker(partitionId);
            }
        }


        /// <summary>
        /// Returns null when there is no customer row or when LDAPFQDN is null or empty.
        /// SingleOrDefaultAsync throws if more than one customer exists.
        /// </summary>
        public async Task<ADConfiguration> GetConfiguration(MainDatabaseContext db)
        {
            // Loads the credential configuration items that UpdateUser and HandleCardImport
            // iterate.
            var customer = await db.Customers.Include("LDAPCredentialConfigurationItems").SingleOrDefaultAsync();
            if (customer == null)
                return null;

            if (!string.IsNullOrEmpty(customer.LDAPFQDN))
            {
                var groups = await db.AccessPrivilegeGroups.Where(a => a.LDAPId != null && a.LDAPPath != null && a.DeletedOn == null).ToListAsync();
                _log.LogInformation("{0} groups found to monitor", groups.Count);

                // Every live group that has an LDAPId and path is monitored. Both Name and
                // FullName carry the group's stored name.
                return new ADConfiguration(customer, groups.Select(a => new ADGroupInfo() { FullName = a.Name, Name = a.Name, Id = a.LDAPId.Value, Path = a.LDAPPath }).ToList());
            }
            else
            {
                _log.LogWarning("LDAP FQDN is null. Configuration will not be returned");
            }
            return null;
        }

        /// <summary>
        /// Delegates to IDatabaseOperations for the given customer. The context's change tracker
        /// does not see these changes.
        /// </summary>
        public async Task ClearCache(MainDatabaseContext db, int customerId)
        {
            await _dbOperations.DeleteAllLDAPUsersAndAPGAssociates(db.Database.GetDbConnection(), customerId);
        }

        /// <summary>
        /// Refreshes LastSync, path and description on every live access privilege group linked to
        /// the directory group id, then saves once.
        /// </summary>
        public async Task UpdateGroup(MainDatabaseContext db, Guid id, SearchResult searchResult, Dictionary<string, object> fields)
        {
            _log.LogInformation("Attempting to update Group {0}", id);

            // Groups are filtered to DeletedOn null here, and the loop below checks DeletedOn
            // again.
            var groups = await db.AccessPrivilegeGroups.Where(a => a.LDAPId == id && a.DeletedOn == null).ToListAsync();
            if (groups.Count == 0)
            {
                _log.LogWarning("Group {0} could not be updated, no matching group found", id);
                return;
            }

            foreach (var group in groups)
            {
                if (group.DeletedOn != null)
                {
                    _log.LogWarning("Group {0} could not be updated, group was previously deleted on {1}", id, group.DeletedOn);
                    return;
                }

                group.LastSync = _timeProvider.UtcNow();

                if (fields.Keys.Contains(GROUP_PATH_FIELD))
                    group.LDAPPath = fields[GROUP_PATH_FIELD].ToString();

                // A null description clears the stored one. Otherwise each of ^ & * < > + = ; \ ~
                // becomes a space, for example "A&B" becomes "A B".
                if (fields.Keys.Contains(GROUP_DESCRIPTION_FIELD))
                    group.Description = fields[GROUP_DESCRIPTION_FIELD] != null ? fields[GROUP_DESCRIPTION_FIELD].ToString().Replace("^", " ", StringComparison.CurrentCultureIgnoreCase).Replace("&", " ", StringComparison.CurrentCultureIgnoreCase).Replace("*", " ", StringComparison.CurrentCultureIgnoreCase).Replace("<", " ", StringComparison.CurrentCultureIgnoreCase).Replace(">", " ", StringComparison.CurrentCultureIgnoreCase).Replace("+", " ", StringComparison.CurrentCultureIgnoreCase).Replace("=", " ", StringComparison.CurrentCultureIgnoreCase).Replace(";", " ", StringComparison.CurrentCultureIgnoreCase).Replace("\\", " ", StringComparison.CurrentCultureIgnoreCase).Replace("~", " ", StringComparison.CurrentCultureIgnoreCase) : null;
            }
            // One save covers all groups matched by the id.
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Soft-deletes each live group linked to the directory id and removes its user memberships
        /// through IDatabaseOperations.
        /// </summary>
        public async Task RemoveGroup(MainDatabaseContext db, Guid id, SearchResult searchResult, Dictionary<string, object> fields)
        {
            _log.LogInformation("Attempting to remove Group {0}", id);

            var groups = await db.AccessPrivilegeGroups.Where(a => a.LDAPId == id && a.DeletedOn == null).ToListAsync();
            if (groups.Count == 0)
            {
                _log.LogWarning("Group {0} could not be updated, no matching group found", id);
                return;
            }

            foreach (var group in groups)
            {
                if (group.DeletedOn != null)
                {
                    _log.LogWarning("Group {0} could not be updated, group was previously deleted on {1}", id, group.DeletedOn);
                    continue;
                }

                group.LastSync = _timeProvider.UtcNow();
                // Both stamps come from separate UtcNow calls, and they are persisted only by the
                // SaveChangesAsync after the loop.
                group.DeletedOn = _timeProvider.UtcNow();

                // The membership removal goes through the raw connection per group, separately
                // from the tracked DeletedOn change.
                await _dbOperations.DeleteUsersFromAPGByAPGId(db.Database.GetDbConnection(), group.Id);
            }

            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Marks user conflicts before card conflicts. It then raises one conflict event and sends
        /// each customer the same total count from LDAPConflicts.
        /// </summary>
        public async Task MarkConflictedRecords(MainDatabaseContext db)
        {
            await _dbOperations.UpdateUsersWithLdapConflicts(db.Database.GetDbConnection());
            await _dbOperations.UpdateCardsWithLdapConflicts(db.Database.GetDbConnection());

            // A total over all rows, not a per-customer count, even though a message goes to each
            // customer.
            var conflictCount = await db.LDAPConflicts.CountAsync();
            var customerIds = await db.Customers.Select(a => a.Id).ToListAsync();

            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var adManager = scope.ServiceProvider.GetRequiredService<IADManager>();
                adManager.RaiseUserConflict(new UserConflictEventArgs() { Count = conflictCount });
                foreach (var customerId in customerIds)
                {
                    await _realtimeNotificationReporter.LDAPConflictMessage(customerId, conflictCount);
                }
            }
        }

        /// <summary>
        /// Stamps LastLDAPSync on every customer row. When no date is passed, the time provider's
        /// Now is used, and one save follows.
        /// </summary>
        public async Task UpdateLastSync(MainDatabaseContext db, DateTime? date = null)
        {
            var customers = await db.Customers.ToListAsync();
            foreach (var customer in customers)
            {
                customer.LastLDAPSync = date ?? _timeProvider.Now();
            }
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Forwards the ids to IDatabaseOperations. With no ids, an empty array is passed.
        /// </summary>
        public async Task RemoveAllGroupsUsers(MainDatabaseContext db, params Guid[] ids)
        {
            await _dbOperations.DeletUsersFromGroupsByGroupLdapId(db.Database.GetDbConnection(), ids);
        }

        /// <summary>
        /// Reconciles the members of one directory group, identified by objectguid, with the
        /// distinguished names in userPaths. Locally unknown paths are created through
        /// AddOrUpdateUsers, and their Guids are returned.
        /// </summary>
        public async Task<List<Guid>> UpdateGroupsUsers(Guid tenantId, MainDatabaseContext db, ADConfiguration configuration, Guid id, SearchResult searchResult, List<string> userPaths, List<UserDescriptionField> customFields)
        {
            var toDelete = new List<Guid>();
            
            _log.LogInformation("Attempting to Update Group Users {0} with {1} Users", id, userPaths.Count);
            var apgs = await db.AccessPrivilegeGroups.Include("Partition").Where(a => a.LDAPId == id && a.DeletedOn == null).ToListAsync();
            
            // Members of any group with this LDAPId whose path is no longer in userPaths. These
            // are the users who left the directory group.
            var currentUsers = await db.AccessPrivilegeGroups.SelectMany(apg => apg.Users, (apg, u) => new { apg, u }).Where(a => a.apg.LDAPId == id && a.u.User.LDAPPath != null && !userPaths.Contains(a.u.User.LDAPPath) && a.u.User.DeletedOn == null).Select(a => a.u.UserId).ToListAsync();
            
            // Leavers are removed from every matching access privilege group, and only when both
            // lists are non-empty.
            if (currentUsers.Count > 0 && apgs.Count > 0)
                await _dbOperations.DeleteUsersFromAPGByAPGIdAndUserId(db.Database.GetDbConnection(), currentUsers, apgs.Select(a => a.Id));

            // Each live partition of a leaving user is marked changed for the tenant. The query is
            // enumerated while each mark is awaited.
            var partitions = db.Users.SelectMany(user => user.Partitions, (user, partition) => new { user, partition }).Where(a => currentUsers.Contains(a.user.Id) && a.partition.Partition.DeletedOn == null).Select(a => a.partition.Partition);
            foreach (var partition in partitions)
                await _changeTracker.MarkAsChanged(tenantId, partition);

            // Paths still members after the removal step. Only paths outside this list are linked
            // below, which keeps memberships from being duplicated.
            var existingPaths = await db.AccessPrivilegeGroups.SelectMany(apg => apg.Users, (apg, u) => new { apg, u }).Where(a => a.apg.LDAPId == id && a.u.User.LDAPPath != null && a.u.User.DeletedOn == null).Select(a => a.u.User.LDAPPath).ToListAsync();

            var newPaths = userPaths.Where(a => !existingPaths.Contains(a)).ToList();
            // Loads the live local users for the new paths. Several rows can share one path.
            var existingUsers = await FindDBUsersByPath(db, newPaths);

            var updated = new List<Tuple<Guid, SearchResult, User>>();
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var adManager = scope.ServiceProvider.GetRequiredService<IADManager>();
                foreach (var newUserPath in newPaths)
                {
                    var usersAlreadyFound = existingUsers.Where(a => a.LDAPPath == newUserPath).ToList();
                    User existingUser = null;
                    SearchResult sr = null;
                    // When several live users share a path, the directory lookup's objectguid
                    // decides which one to keep. The others are soft-deleted.
                    if (usersAlreadyFound.Count > 1)
                    {
                        var searchResultForMulti = await adManager.FindUser(configuration, newUserPath);
                        if (searchResultForMulti != null)
                        foreach (var user in usersAlreadyFound)
                        {
                            // objectguid comes back as a byte array, and the Guid built from it is
                            // compared with each candidate's LDAPId.
                            if (user.LDAPId != new Guid((Byte[])searchResultForMulti.Properties[FIELD_GUID][0]))
                                user.DeletedOn = _timeProvider.UtcNow();
                            else
                            {
                                existingUser = user;
                                sr = searchResultForMulti;
                            }
                        }
                    }
                    else if (usersAlreadyFound.Count == 1)
                    {
                        // A single match is used directly, and the directory lookup only supplies
                        // data for UpdateUser.
                        existingUser = usersAlreadyFound.First();
                        sr = await adManager.FindUser(configuration, newUserPath);
                    }

                    if (existingUser != null)
                    {
                        // The user is linked to every access privilege group for this directory
                        // group, and a missing partition link is added too.
                        foreach (var apg in apgs)
                        {
                            apg.Users.Add(new AccessPrivilegeGroupUsers()
                            {
                                AccessPrivilegeGroup = apg,
                                User = existingUser
                            });
                            _log.LogDebug("Updating user {0} to APG {1}", existingUser.FirstName + " " + existingUser.LastName, apg.Name);
                            if (!existingUser.Partitions.Where(a => a.PartitionId == apg.PartitionId).Any())
                            {
                                existingUser.Partitions.Add(new UserPartitions()
                                {
                                    PartitionId = apg.PartitionId,
                                    UserId = existingUser.Id
                                });
                                _log.LogDebug("Updating user {0} to partition {1}", existingUser.FirstName + " " + existingUser.LastName, apg.Partition.Name);
                            }
                        }

                        // Refreshes fields and credentials from the directory when it returned the
                        // entry. The result of UpdateUser is not checked here.
                        if (sr != null)
                            UpdateUser(db, configuration, sr.GetDirectoryEntry(), ADHelpers.Parse(sr), existingUser, customFields);
                    }
                    else
                    {
                        // A path with no live local user is looked up in the directory. Found
                        // entries are queued with a null user, so AddOrUpdateUsers looks up or
                        // creates by Guid.
                        sr = await adManager.FindUser(configuration, newUserPath);
                        if (sr != null)
                        {
                            var id2 = new Guid((Byte[])sr.Properties[FIELD_GUID][0]);
                            toDelete.Add(id2);
                            updated.Add(new Tuple<Guid, SearchResult, User>(id2, sr, existingUser));
                        }
                    }
                }
            }

            // Queued users go through the full add or update path with a fresh alreadyProcessed
            // list. That call saves itself, and the following save covers the membership changes
            // made here.
            if (updated.Count > 0)
                await AddOrUpdateUsers(db, configuration, updated, customFields, new List<Guid>());
            await db.SaveChangesAsync();
            return toDelete;
        }

        /// <summary>
        /// Finds LDAP users with no access privilege group and raises a disabled event for each. It
        /// then deletes those users, their cards and any LDAP cards left without a user, in that
        /// order.
        /// </summary>
        public async Task CleanupUsersWithNoApg(MainDatabaseContext db)
        {
            var userIds = await _dbOperations.SelectLdapUsersWithNoAPG(db.Database.GetDbConnection());

            // Must run before the deletes, because RaiseUserDisabled queries each user's live
            // cards through the context.
            foreach (var userId in userIds)
                await RaiseUserDisabled(db, userId);

            // Deletes users who still have no group at this point, so it can cover more ids than
            // were selected above.
            await _dbOperations.DeleteLdapUsersWithNoAPG(db.Database.GetDbConnection());

            // Deletes cards only for the ids selected earlier, and is skipped when none were
            // found.
            if (userIds.Any())
                await _dbOperations.DeleteCardsByUserIds(db.Database.GetDbConnection(), userIds);

            // Runs last to catch LDAP cards whose user no longer exists, including those orphaned
            // by the deletes above.
            await _dbOperations.DeleteLdapCardsWithNoUsers(db.Database.GetDbConnection());
        }
    }
}
