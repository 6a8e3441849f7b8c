/*
 * Maps directory search results onto access-control users, credentials, groups and partitions in a
 * database context owned by the caller. AddOrUpdateUsers drives the per-user path: it fetches and
 * parses the directory entry, creates or restores the user, and calls UpdateUser, which copies
 * profile fields and hands each credential configuration item to HandlePin or HandleCardImport;
 * disabled state and memberOf groups follow. Group methods soft-delete, rename and reconcile
 * access privilege groups, and pass members not yet in the database back into AddOrUpdateUsers.
 * Tracked changes are saved with SaveChangesAsync, while bulk deletions run through
 * IDatabaseOperations directly on the context's connection. Events go through an IADManager
 * resolved from a fresh scope each time.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.AD;
using ProtectorNet.AD.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Database;
using ProtectorNet.Database.SQL;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Utilities;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.DirectoryServices;
using System.Security.Cryptography;

namespace ProtectorNet.AD
{
    /// <summary>
    /// Keeps no per-sync state of its own: every public method takes the database context as an
    /// argument, and the caller owns that context and any changes it still holds.
    /// </summary>
    public class ADDataManager : IADDataManager
    {
        /// <summary>
        /// These are keys looked up in the dictionary built by ADHelpers.Parse, compared as exact
        /// strings; memberOf is instead read straight from the DirectoryEntry properties. A value
        /// of true under isdeleted makes the user be soft-deleted rather than updated.
        /// </summary>
        private const string FieldDeleted = "isdeleted";
        private const string USER_FIRST_NAME_FIELD = "givenname";
        private const string USER_LAST_NAME_FIELD = "sn";
        private const string USER_EMAIL_FIELD = "mail";
        private const string USER_PATH_FIELD = "distinguishedname";
        private const string USER_MEMBER_OF_FIELD = "memberOf";
        private const string USER_PATH_FOR_GROUP_FIELD = "member";
        /// <summary>
        /// Read as an Int32 in AddOrUpdateUsers and tested for the ACCOUNTDISABLE bit.
        /// </summary>
        private const string USER_UAC_FIELD = "useraccountcontrol";
        private const string GROUP_PATH_FIELD = "distinguishedname";
        private const string GROUP_DESCRIPTION_FIELD = "description";
        /// <summary>
        /// The raw objectguid bytes become the Guid stored as User.LDAPId and used to match
        /// database users to directory objects.
        /// </summary>
        private const string FIELD_GUID = "objectguid";
        /// <summary>
        /// A Windows FILETIME count; UpdateUser treats 0 and long.MaxValue as no expiry.
        /// </summary>
        private const string FIELD_EXPIRES = "accountexpires";

        /// <summary>
        /// AddOrUpdateUsers calls SaveChangesAsync after every 500 processed users and once more at
        /// the end. If an exception occurs partway, the earlier batches have already been sent to
        /// the database and the final save is skipped.
        /// </summary>
        private const int MaxRecordsBeforeSaving = 500; // limit the amount of data stored in memory

        /// <summary>
        /// _changeTracker flags partitions whose membership changed. _dbOperations runs bulk SQL on
        /// the context's own connection, outside EF change tracking. _cacheClient holds per-tenant
        /// cached card entries keyed by site code and card number.
        /// </summary>
        private readonly IPanelChangeTracker _changeTracker;
        private readonly IDatabaseOperations _dbOperations;
        private readonly ITenantCacheClient _cacheClient;
        private readonly ILogger<ADDataManager> _log;
        private readonly IRealtimeNotificationReporter _realtimeNotificationReporter;
        /// <summary>
        /// Used to resolve IADManager in a short-lived scope each time an event must be raised or a
        /// user looked up in the directory.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ITimeProvider _timeProvider;
        public ADDataManager(ILogger<ADDataManager> log
            , ITimeProvider timeProvider
            , IDatabaseOperations dbOperations
            , IRealtimeNotificationReporter realtimeNotificationReporter
            , IPanelChangeTracker changeTracker
            , IServiceScopeFactory serviceScopeFactory
            ,   ITenantCacheClient cacheClient)
        {
            _log = log;
            _changeTracker = changeTracker;
            _realtimeNotificationReporter = realtimeNotificationReporter;
            _serviceScopeFactory = serviceScopeFactory;
            _dbOperations = dbOperations;
            _timeProvider = timeProvider;
            _cacheClient = cacheClient;
        }
        #region Private Helpers

        #region db lookups
        /// <summary>
        /// Loads the user's cards that are not soft-deleted and raises the disabled event with them
        /// and the tenant id; the scope is disposed when the method returns. The cards are read
        /// from the database at call time, so callers must raise the event before deleting cards,
        /// as CleanupUsersWithNoApg does.
        /// </summary>
        private async Task RaiseUserDisabled(ProtectorNet.Db.MainDatabaseContext db, int userId, Guid tenantId)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var adManager = scope.ServiceProvider.GetRequiredService<IADManager>();
            var cards = await db.Cards.Where(a => !a.DeletedOn.HasValue && a.UserId == userId).ToListAsync();
            adManager.RaiseUserDisabled(new UserDisabledEventArgs(cards, tenantId));
        }
        /// <summary>
        /// Matches on the directory Guid without filtering DeletedOn, so a soft-deleted user can be
        /// returned; UpdateUser then clears DeletedOn unless the entry is flagged deleted.
        /// Memberships, cards, partitions and custom field values are included because UpdateUser
        /// and the memberOf loop read and change them.
        /// </summary>
        public async Task<User?> FindDBUserById(ProtectorNet.Db.MainDatabaseContext db, Guid id)
        {
            return await db.Users.Include(a => a.AccessPrivillegeGroups).ThenInclude(a => a.AccessPrivilegeGroup).Include("Cards").Include("Partitions").Include("CustomFieldValues").Where(a => a.LDAPId == id).FirstOrDefaultAsync();
        }
        /// <summary>
        /// Same shape as FindDBUserById but keyed on the stored distinguished name; it returns the
        /// first match only, deleted or not.
        /// </summary>
        private async Task<User?> FindDBUserByPath(ProtectorNet.Db.MainDatabaseContext db, string path)
        {
            return await db.Users.Include(a => a.AccessPrivillegeGroups).ThenInclude(a => a.AccessPrivilegeGroup).Include("Cards").Include("Partitions").Include("CustomFieldValues").Where(a => a.LDAPPath == path).FirstOrDefaultAsync();
        }
        /// <summary>
        /// Returns every non-deleted user whose path is in the list. Several users can share one
        /// path, and UpdateGroupsUsers resolves that against the directory. An empty list yields an
        /// empty result.
        /// </summary>
        private async Task<List<User>> FindDBUsersByPath(ProtectorNet.Db.MainDatabaseContext db, List<string> paths)
        {
            return await db.Users.Where(a => paths.Contains(a.LDAPPath) && a.DeletedOn == null).Include(a => a.AccessPrivillegeGroups).ThenInclude(a => a.AccessPrivilegeGroup).Include("Cards").Include("Partitions").Include("CustomFieldValues").ToListAsync();
        }
        #endregion

        #region Base Updates
        /// <summary>
        /// Copies directory values onto a tracked user and its credentials without saving. Returns
        /// false, having changed nothing, only when isdeleted is true; callers then soft-delete the
        /// user through RemoveUsers. A missing or false isdeleted always clears DeletedOn, so a
        /// user that reappears in the directory is restored.
        /// </summary>
        private bool UpdateUser(ProtectorNet.Db.MainDatabaseContext db, ADConfiguration configuration, DirectoryEntry de, Dictionary<string, object> fields, User user, List<UserDescriptionField> customFields)
        {
            // Appending the directory Guid keeps log lines distinct for users who share a name.
            var humanName = $"{user.FirstName} {user.LastName} {user.LDAPId}";
            _log.LogInformation("Updating LDAP User {userName} User Id: {user.Id}", humanName, user.Id);
            if (fields.Keys.Contains(FieldDeleted))
            {
                if (fields[FieldDeleted].ToString().Equals("true", StringComparison.CurrentCultureIgnoreCase))
                {
                    _log.LogWarning("User {0} has been deleted from LDAP Server, Removing from DB", user.LDAPId);
                    return false;
                }
                else
                {
                    if (user.DeletedOn != null) _log.LogInformation("Undeleting User {0} from the database", humanName);

                    user.DeletedOn = null;
                }
            }
            else
            {
                if (user.DeletedOn != null)
                {
                    _log.LogInformation("Undeleting User {0} from the database", humanName);
                    user.DeletedOn = null;
                }
            }
            // Sync fields definitions:
            if (fields.Keys.Contains(USER_FIRST_NAME_FIELD))
            {
                if (user.FirstName != fields[USER_FIRST_NAME_FIELD].ToString().Sanitize()) _log.LogInformation("{0} Field Found for user {1}. Updating Field from {2} to {3}", USER_FIRST_NAME_FIELD, humanName, user.FirstName, fields[USER_FIRST_NAME_FIELD].ToString().Sanitize());

                user.FirstName = fields[USER_FIRST_NAME_FIELD].ToString().Sanitize();
            }
            if (fields.Keys.Contains(USER_LAST_NAME_FIELD))
            {
                if (user.LastName != fields[USER_LAST_NAME_FIELD].ToString().Sanitize()) _log.LogInformation("{0} Field Found for user {1}. Updating Field from {2} to {3}", USER_LAST_NAME_FIELD, humanName, user.LastName, fields[USER_LAST_NAME_FIELD].ToString().Sanitize());

                user.LastName = fields[USER_LAST_NAME_FIELD].ToString().Sanitize();
            }
            // An email is copied only when it passes EmailAddressAttribute validation. An invalid
            // or absent value leaves the stored email as it was; it is never cleared here.
            if (fields.Keys.Contains(USER_EMAIL_FIELD) && new EmailAddressAttribute().IsValid(fields[USER_EMAIL_FIELD]))
            {
                if (user.Email != fields[USER_EMAIL_FIELD].ToString()) _log.LogInformation("{0} Field Found for user {1}. Updating field from {2} to {3}", USER_EMAIL_FIELD, humanName, user.Email, fields[USER_EMAIL_FIELD].ToString());
                user.Email = fields[USER_EMAIL_FIELD].ToString();
            }
            // The path is trimmed before storing. Group reconciliation later matches users by
            // exact path string, so stray whitespace would stop a match.
            if (fields.Keys.Contains(USER_PATH_FIELD))
            {
                if (user.LDAPPath != fields[USER_PATH_FIELD].ToString().Trim()) _log.LogInformation("{0} Field Found for user {1}. Updating Field from {2} to {3}", USER_PATH_FIELD, humanName, user.LDAPPath, fields[USER_PATH_FIELD].ToString().Trim());

                user.LDAPPath = fields[USER_PATH_FIELD].ToString().Trim();
            }

            // Soft-deletes directory-sourced cards whose credential configuration item no longer
            // exists, so removing an item retires the cards it created on the next sync. Cards
            // with no LDAPFieldId or another source are never touched here.
            var removed = user.Cards.Where(a => !a.DeletedOn.HasValue && a.LDAPFieldId != null && a.CardSource == ObjectSource.LDAP && !configuration.LDAPCredentialConfigurationItems.Select(b => b.Id).Contains(a.LDAPFieldId.Value)).ToList();
            foreach (var card in removed)
            {
                _log.LogInformation("Removing card {0} from {1} that was mapped to a deleted LDAP Credential Configuration Field.", card.Name, humanName);
                card.DeletedOn = _timeProvider.UtcNow();
            }

            // When the configuration has no credential items, the pass above has already
            // soft-deleted every directory-sourced card that has an LDAPFieldId, because none of
            // their ids can be found.
            if (configuration.LDAPCredentialConfigurationItems.Count > 0)
            {
                foreach (var credentialConfig in configuration.LDAPCredentialConfigurationItems)
                {
                    // The card is matched only by configuration item id, and an active card is
                    // preferred, but a card soft-deleted earlier can be picked when no active one
                    // exists. HandleCardImport's update branch then revives it by clearing DeletedOn.
                    var existing = user.Cards.Where(a => a.LDAPFieldId == credentialConfig.Id).OrderBy(a => a.DeletedOn.HasValue).FirstOrDefault();
                    if (credentialConfig.CredentialType == LDAPCredentialType.Pin)
                    {
                        HandlePin(credentialConfig, user, de, existing);
                    }
                    else if (credentialConfig.CredentialType == LDAPCredentialType.Card)
                    {
                        HandleCardImport(configuration, credentialConfig, user, de, existing);
                    }
                }
            }
            else
            {
                _log.LogDebug("No LDAP Credential fields were found for user {0}. Skipping", humanName);
            }

            // Each mapped field name is lowercased before lookup, so it matches only a lowercase
            // key in fields. A value present in the directory overwrites or adds the stored value.
            // A value absent from the directory removes the stored row from the user's collection,
            // and an absent value with no stored row does nothing.
            if (customFields != null && customFields.Count > 0)
            {
                foreach (var customField in customFields)
                {
                    var ldapField = customField.MappedToLDAPField.ToLower();
                    var value = fields.ContainsKey(ldapField) ? fields[ldapField].ToString() : null;
                    var existingField = user.CustomFieldValues.Where(a => a.DescriptionFieldId == customField.Id).FirstOrDefault();
                    if (existingField != null)
                    {
                        if (fields.Keys.Contains(ldapField))
                        {
                            if (existingField.Value != fields[ldapField]?.ToString()) _log.LogInformation("Custom Field {0} has changed on user {1} from {2} to {3}", customField.Name, humanName, existingField.Value, value);
                            existingField.Value = value;
                        }
                        else
                        {
                            _log.LogInformation("Custom Field {0} has been removed from user {1}", customField, humanName);
                            user.CustomFieldValues.Remove(existingField);
                        }
                    }
                    else if (existingField == null && fields.Keys.Contains(customField.MappedToLDAPField.ToLower()))
                    {
                        _log.LogInformation("Custom Field {0} has been added to user {1} with value {2}", customField, humanName, value);
                        user.CustomFieldValues.Add(new Db.UserDescriptionFieldValue()
                        {
                            UserId = user.Id,
                            DescriptionFieldId = customField.Id,
                            Value = value
                        });
                    }
                }
            }
            else _log.LogDebug("No Custom Fields fields were found for user {0}. Skipping", humanName);

            // Process accountexpires field

            if (fields.Keys.Contains(FIELD_EXPIRES))
            {
                // A null attribute, 0 or long.MaxValue all clear ExpiresOn, so the user has no
                // expiry.
                _log.LogDebug("{0} Field Found for user {1}. Updating Field", FIELD_EXPIRES, humanName);
                if (fields[FIELD_EXPIRES] == null)
                {
                    user.ExpiresOn = null;
                }
                else
                {
                    var expires = Convert.ToInt64(fields[FIELD_EXPIRES]);
                    if (expires == 0 || expires == long.MaxValue)
                    {
                        user.ExpiresOn = null;
                    }
                    else
                    {
                        // DateTime.FromFileTime turns the 100-nanosecond FILETIME count into local
                        // time. Subtracting one day makes a value that converts to midnight at the
                        // start of a day yield midnight at the start of the previous day. A result
                        // below the fixed floor in the next line is raised to that floor.
                        var newExpireOn = DateTime.FromFileTime(expires);
                        newExpireOn = newExpireOn.AddDays(-1); // fix to ensure users only expire at midnight not just before
                        if (newExpireOn < new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc)) newExpireOn = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc); // Fix for invalid data kept by MS/Active directory
                        if (newExpireOn != user.ExpiresOn) _log.LogInformation("Updating ExpiresOn for User {0} from {1} to {2}", user.Name, user.ExpiresOn, newExpireOn);
                        user.ExpiresOn = newExpireOn;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the first value of the configured pin attribute and accepts it only if it parses
        /// as an Int32: "1234" gives 1234, "12a4" gives nothing. The code treats a card with site
        /// code 0 as a pin. With no existing record a pin card is added. An existing record with a
        /// site code above 0 is soft-deleted and replaced. An existing pin record gets both
        /// PinNumber and CardNumber set to the parsed value and is revived. A parse failure logs a
        /// warning and soft-deletes an existing pin record.
        /// </summary>
        private void HandlePin(LDAPCredentialConfigurationItem credentialConfig, User user, DirectoryEntry de, Card? existing)
        {
            _log.LogInformation("Attempting to import pin for user {0}", user.LDAPId);
            if (existing == null)
            {
                if (de.Properties[credentialConfig.PinField.ToLower()] != null && de.Properties[credentialConfig.PinField.ToLower()].Count > 0 && Int32.TryParse(de.Properties[credentialConfig.PinField.ToLower()][0].ToString(), out var p))
                {
                    _log.LogInformation("No existing entry exists for pin for user {0}. Creating new pin for config entry {1}", user.LDAPId, credentialConfig.Id);
                    var newCard = new Card(user.CustomerId, p)
                    {
                        CardSource = ObjectSource.LDAP,
                        LDAPFieldId = credentialConfig.Id
                    };
                    user.Cards.Add(newCard);
                }
                else
                {
                    _log.LogWarning("Parsing of Pin entry in field {0} for user {1} failed.", credentialConfig.PinField, user.LDAPId);
                }

            }
            else if (existing.SiteCode > 0)
            {
                // The old record is soft-deleted before parsing. If the new value then fails to
                // parse, the user is left with no credential for this configuration item.
                _log.LogInformation("Entry exists for user {0} and config entry {1} but is a non-pin entry. Attempting to delete and recreate", user.LDAPId, credentialConfig.Id);
                existing.DeletedOn = _timeProvider.UtcNow();
                if (de.Properties[credentialConfig.PinField.ToLower()] != null && de.Properties[credentialConfig.PinField.ToLower()].Count > 0 && Int32.TryParse(de.Properties[credentialConfig.PinField.ToLower()][0].ToString(), out var p))
                {
                    var newCard = new Card(user.CustomerId, p)
                    {
                        CardSource = ObjectSource.LDAP,
                        LDAPFieldId = credentialConfig.Id
                    };
                    user.Cards.Add(newCard);
                }
                else
                {
                    _log.LogWarning("Parsing of Pin entry in field {0} for user {1} failed.", credentialConfig.PinField, user.LDAPId);
                }

            }
            else
            {
                _log.LogInformation("Pin entry exists for user {0} and config entry {1} attempting to update", user.LDAPId, credentialConfig.Id);
                if (de.Properties[credentialConfig.PinField.ToLower()] != null && de.Properties[credentialConfig.PinField.ToLower()].Count > 0 && Int32.TryParse(de.Properties[credentialConfig.PinField.ToLower()][0].ToString(), out var p))
                {
                    existing.PinNumber = p;
                    existing.CardNumber = p;
                    existing.DeletedOn = null;
                }
                else
                {
                    _log.LogWarning("Parsing of Pin entry in field {0} for user {1} failed.", credentialConfig.PinField, user.LDAPId);
                    existing.DeletedOn ??= _timeProvider.UtcNow();
                }
            }
        }

        /// <summary>
        /// Derives site code, card number and pin according to the item's CredentialMethod, with 0
        /// meaning not found for all three. The values then pass one shared check, a missing pin is
        /// reused or generated, and the card is created, replaced or updated. Nothing is saved
        /// here; the caller's SaveChangesAsync persists the tracked changes.
        /// </summary>
        private void HandleCardImport(ADConfiguration configuration, LDAPCredentialConfigurationItem credentialConfig, User user, DirectoryEntry de, Card? existing)
        {
            int siteCode = 0;
            uint cardNumber = 0;
            var pin = 0;
            _log.LogInformation("Processing card number import for user {0} using field configuration {1} and method {2}", user.LDAPId, credentialConfig.Id, credentialConfig.CredentialMethod);
            // The site code always comes from configuration, and only the card number is read, as
            // a UInt32. The pin is taken from the pin attribute when one is configured and parses.
            // Otherwise it stays 0, so a pin is reused or generated further down.
            if (credentialConfig.CredentialMethod == LDAPCredentialMethod.FixedSiteCode) //use fixed site code and configured field for card numeber
            {
                siteCode = credentialConfig.FixedSiteCode.Value;
                _log.LogDebug("Used Fixed Site Code Mode with value {0}", siteCode);
                if (de.Properties[credentialConfig.CardField.ToLower()] != null && de.Properties[credentialConfig.CardField.ToLower()].Count > 0 && UInt32.TryParse(de.Properties[credentialConfig.CardField.ToLower()][0].ToString(), out cardNumber))
                {
                    if (!string.IsNullOrEmpty(credentialConfig.PinField) && de.Properties[credentialConfig.PinField.ToLower()] != null && de.Properties[credentialConfig.PinField.ToLower()].Count > 0 && Int32.TryParse(de.Properties[credentialConfig.PinField.ToLower()][0].ToString(), out pin))
                    {
                        _log.LogDebug("Successfully processed card entry of {0}-{1} for user {2} with pin {3}", siteCode, cardNumber, user.LDAPId, pin);
                    }
                    else // generate pin
                    {
                        pin = 0;
                        _log.LogDebug("Successfully processed card entry of {0}-{1} for user {2} with automatic pin {3}", siteCode, cardNumber, user.LDAPId, pin);
                    }
                }
                else
                {
                    cardNumber = 0;
                    pin = 0;
                }

            }
            else if (credentialConfig.CredentialMethod == LDAPCredentialMethod.ImportMultipleField) // use seperate fields for card number and site code
            {
                // Each value is the first entry of its own attribute, or null when absent.
                // TryParse returns false for null, which sends a missing site code or card number
                // to the failure branch.
                var foundSiteCode = de.Properties[credentialConfig.SiteCodeField.ToLower()] != null && de.Properties[credentialConfig.SiteCodeField.ToLower()].Count > 0 ? de.Properties[credentialConfig.SiteCodeField.ToLower()][0].ToString() : null;
                var foundCardNumber = de.Properties[credentialConfig.CardField.ToLower()] != null && de.Properties[credentialConfig.CardField.ToLower()].Count > 0 ? de.Properties[credentialConfig.CardField.ToLower()][0].ToString() : null;
                var foundPin = credentialConfig.PinField != null && de.Properties[credentialConfig.PinField.ToLower()] != null && de.Properties[credentialConfig.PinField.ToLower()].Count > 0 ? de.Properties[credentialConfig.PinField.ToLower()][0].ToString() : null;

                if (Int32.TryParse(foundSiteCode, out siteCode) && UInt32.TryParse(foundCardNumber, out cardNumber))
                {
                    if (!string.IsNullOrEmpty(credentialConfig.PinField))
                    {
                        if (!Int32.TryParse(foundPin, out pin)) pin = 0;
                    }
                    else
                    {
                        pin = 0;
                    }

                }
                else
                {
                    siteCode = 0;
                    pin = 0;
                    cardNumber = 0;
                    // The existing card is soft-deleted straight away here. The shared validation
                    // after these branches would do the same for zero values.
                    if (existing != null)
                    {
                        _log.LogInformation("Deleting card {0} from user {1} {2}, cannot parse site code and card number.", existing.Name, user.Name, user.LDAPId);
                        existing.DeletedOn = _timeProvider.UtcNow();
                    }
                }
            }
            else if (credentialConfig.CredentialMethod == LDAPCredentialMethod.ImportSingleField) //use a single field with all required data
            {
                // Expects a comma-separated site code, card number and optional pin. "12,34567"
                // gives site 12, card 34567 and pin 0; "12,34567,4321" also gives pin 4321; any
                // parts after the third are ignored. Int32.TryParse accepts surrounding spaces, so
                // "12, 34567" parses too.
                var foundData = de.Properties[credentialConfig.CardField.ToLower()] != null && de.Properties[credentialConfig.CardField.ToLower()].Count > 0 ? de.Properties[credentialConfig.CardField.ToLower()][0].ToString() : null;
                _log.LogDebug("Using Single Field {0} with value {1} for user {2}", credentialConfig.CardField, foundData, user.LDAPId);
                if (foundData != null)
                {
                    var split = foundData.Split(',');
                    // A value with no comma cannot carry both a site code and a card number, so
                    // every value stays 0 and the card is rejected below.
                    if (split.Length == 1)
                    {
                        _log.LogWarning("Only a single entry found in field {0} unable to proceed", credentialConfig.CardField);
                        siteCode = 0;
                        pin = 0;
                        cardNumber = 0;
                    }
                    else if (split.Length == 2)
                    {
                        _log.LogDebug("Two entries found in field {0} attempting to import sitecode and card number", credentialConfig.CardField);
                        pin = 0;
                        if (Int32.TryParse(split[0], out siteCode) && UInt32.TryParse(split[1], out cardNumber))
                        {
                        }
                        else
                        {
                            cardNumber = 0;
                            siteCode = 0;
                        }
                    }
                    else if (split.Length >= 3)
                    {
                        _log.LogDebug("Three entries found in field {0} attempting to import sitecode, card number and pin", credentialConfig.CardField);
                        if (Int32.TryParse(split[0], out siteCode) && UInt32.TryParse(split[1], out cardNumber) && Int32.TryParse(split[2], out pin))
                        {

                        }
                        else
                        {
                            pin = 0;
                            cardNumber = 0;
                            siteCode = 0;
                        }

                    }
                }
                else
                {
                    siteCode = 0;
                    cardNumber = 0;
                    pin = 0;
                }

            }
            else
            {
                // An unrecognised method returns before validation and leaves any existing card
                // unchanged.
                return;
            }

            // Accepts only a site code from 1 to 65535 and a non-zero card number. Anything else
            // soft-deletes the existing card for this item and stops, so a credential whose
            // directory value was cleared is retired. For example "70000,5" is rejected because
            // 70000 is outside the UInt16 range.
            if (!(siteCode > 0 && cardNumber != 0 && siteCode <= UInt16.MaxValue && cardNumber <= UInt32.MaxValue)) //card is either wrong site code or non valid value, mark as deleted/incompatible
            {
                _log.LogWarning("Failed to build credential for user {0}, Calculated values of {1}-{2} are not valid", user.LDAPId, siteCode, cardNumber);
                if (existing != null)
                {
                    existing.DeletedOn = _timeProvider.UtcNow();
                    _cacheClient.Remove(configuration.TenantId, $"Comm::Card::{existing.SiteCode}::{existing.UnsignedCardNumber}");
                }
                return;
            }

            // A pin of 0 means none was read. When the existing card belongs to the same directory
            // user, its stored pin is kept, so the pin stays the same across syncs. Otherwise a
            // new one is drawn.
            if (pin == 0 || pin > 999999999)
            {
                if (existing != null && existing.User.LDAPId == user.LDAPId)
                {
                    _log.LogDebug("Pin Number not found or invalid for card {0}-{1} on user {2} but previous pin exists, using previous entry. (Existing value {3})", siteCode, cardNumber, user.LDAPId, existing.PinNumber);
                    pin = existing.PinNumber;
                }
                else
                {
                    _log.LogDebug("Pin Number not found or invalid for card {0}-{1} on user {2} generating random pin.", siteCode, cardNumber, user.LDAPId, pin);

                    // LDAPAutoGeneratedPinSize selects the upper bound, and sizes outside 4 to 9
                    // fall back to 9999. RandomNumberGenerator.GetInt32 excludes its upper bound,
                    // so size 6 draws from 1000 to 999998 and size 4 from 1000 to 9998.
                    int max = 9999;
                    switch (configuration.LDAPAutoGeneratedPinSize)
                    {
                        case 4: max = 9999; break;
                        case 5: max = 99999; break;
                        case 6: max = 999999; break;
                        case 7: max = 9999999; break;
                        case 8: max = 99999999; break;
                        case 9: max = 999999999; break;
                    }

                    // We generate Pin numbers not starting with 0.
                    pin = RandomNumberGenerator.GetInt32(1000, max);
                }
            }

            // A record with site code 0 is a pin, so it is soft-deleted and replaced by a new
            // card. Any other existing card is updated in place, and clearing DeletedOn revives a
            // card that an earlier sync soft-deleted.
            if (existing == null)
            {
                _log.LogInformation("No existing card record for {0}-{1} on user {2} found. Creating new record", siteCode, cardNumber, user.LDAPId);
                user.Cards.Add(new Card(user.CustomerId, siteCode, cardNumber, pin)
                {
                    CardSource = ObjectSource.LDAP,
                    LDAPFieldId = credentialConfig.Id
                });
            }
            else if (existing.SiteCode == 0)
            {
                _log.LogWarning("Existing card record for {0}-{1} on user {2} found but is the wrong type of credential, deleting and recreating", siteCode, cardNumber, user.LDAPId);
                existing.DeletedOn = _timeProvider.UtcNow();
                user.Cards.Add(new Card(user.CustomerId, siteCode, cardNumber, pin)
                {
                    CardSource = ObjectSource.LDAP,
                    LDAPFieldId = credentialConfig.Id
                });
            }
            else
            {
                _log.LogInformation("Existing card record for {0}-{1} on user {2} found. Updating record", siteCode, cardNumber, user.LDAPId);
                _cacheClient.Remove(configuration.TenantId, $"Comm::Card::{existing.SiteCode}::{existing.UnsignedCardNumber}");
                existing.UnsignedCardNumber = cardNumber;
                existing.SiteCode = siteCode;
                existing.PinNumber = pin;
                existing.DeletedOn = null;
            }
            // Evicts the tenant's cached entry for the resulting site code and card number, so the
            // next lookup of that card is not served from the cache.
            _cacheClient.Remove(configuration.TenantId, $"Comm::Card::{siteCode}::{cardNumber}");
        }

        /// <summary>
        /// Builds a new directory-sourced user with the security level chosen by the caller, and
        /// uses Generic.NotSet for a missing first or last name. The user is not added to the
        /// context here. AddOrUpdateUsers adds it and then runs UpdateUser, which trims the path
        /// and imports credentials and custom fields. fields must contain distinguishedname,
        /// because it is read without a key check and a missing key throws KeyNotFoundException.
        /// </summary>
        private User CreateUser(ProtectorNet.Db.MainDatabaseContext db, ADConfiguration configuration, DirectoryEntry de, Guid id, Dictionary<string, object> fields, User user, Customer customer, SecurityLevel sl, List<UserDescriptionField> customFields)
        {
            user = new User(customer.Id, fields.ContainsKey(USER_FIRST_NAME_FIELD) ? fields[USER_FIRST_NAME_FIELD].ToString().Sanitize() : Generic.NotSet
                       , fields.ContainsKey(USER_LAST_NAME_FIELD) ? fields[USER_LAST_NAME_FIELD].ToString().Sanitize() : Generic.NotSet);
            _log.LogInformation("Creating Database User {0} for LDAP User {1}", user.Name, id);
            if (fields.ContainsKey(USER_EMAIL_FIELD) && new EmailAddressAttribute().IsValid(fields[USER_EMAIL_FIELD])) user.Email = fields[USER_EMAIL_FIELD].ToString();
            user.SecurityLevelId = sl.Id;

            user.LDAPId = id;
            user.UserSource = ObjectSource.LDAP;
            user.LDAPPath = fields[USER_PATH_FIELD].ToString();

            return user;
        }
        #endregion

        #region Exposed Public Methods
        /// <summary>
        /// Each tuple holds the directory Guid, its search result and an optional preloaded
        /// database user, and Guids in alreadyProcessed are skipped. For each user the method gets
        /// the DirectoryEntry and parses it, then soft-deletes the user if flagged deleted.
        /// Otherwise it creates the user if missing, updates fields and credentials, stamps
        /// LastSync, applies the disabled flag and adds group memberships. Any exception is logged
        /// and rethrown.
        /// </summary>
        public async Task AddOrUpdateUsers(ProtectorNet.Db.MainDatabaseContext db, ADConfiguration configuration, List<Tuple<Guid, SearchResult, ProtectorNet.Db.User?>> users, List<UserDescriptionField> customFields, List<Guid> alreadyProcessed)
        {
            int localCount = 0;
            try
            {
                // FirstAsync throws when no customer row exists. The security level with the
                // lowest Level is the one given to newly created users.
                var customer = await db.Customers.Include("SecurityLevels").FirstAsync();
                var sl = customer.SecurityLevels.OrderBy(a => a.Level).FirstOrDefault();
                foreach (var ldapUser in users)
                {
                    List<int> inGroups;
                    if (alreadyProcessed.Contains(ldapUser.Item1)) continue;
                    DirectoryEntry? de = null;
                    var existing = ldapUser.Item3;
                    // A user preloaded in the tuple saves a query; otherwise the user is looked up
                    // by Guid, soft-deleted ones included.
                    var user = existing ?? await FindDBUserById(db, ldapUser.Item1);
                    _log.LogDebug("Adding or Updating LDAP User {0}, DB User {1}", ldapUser.Item1, user?.Name ?? "<Not In DB>");
                    try
                    {
                        // A failure here is treated as the object having left the directory: a
                        // known user is soft-deleted and an unknown one is skipped.
                        de = ldapUser.Item2.GetDirectoryEntry();
                    }
                    catch (Exception ex)
                    {
                        de?.Dispose();
                        if (user != null)
                        {
                            await RemoveUsers(db, new List<Guid>() { user.LDAPId.Value });
                            _log.LogError(ex, $"Error retreiving AD Entry for {ldapUser.Item1}. This may be caused by user being deleted. Marking user as deleted");
                        }
                        else
                        {
                            _log.LogError(ex, $"Error retreiving AD Entry for {ldapUser.Item1}. This may be caused by user being deleted. User does not existing locally and will be ignored");
                        }
                        continue;
                    }
                    var fields = ADHelpers.Parse(de, ldapUser.Item2, _log);
                    inGroups = new List<int>();

                    // A deleted directory object is never created locally. An existing user is
                    // soft-deleted, and the loop moves on without updating any fields.
                    if (fields.Keys.Contains(FieldDeleted) && fields[FieldDeleted].ToString().Equals("true", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _log.LogWarning("User {0} will not be processed as user has been deleted", ldapUser.Item1);
                        if (user != null && user.LDAPId.HasValue) await RemoveUsers(db, new List<Guid>() { user.LDAPId.Value });
                        de.Dispose();
                        continue;
                    }


                    if (user == null)
                    {
                        user = CreateUser(db, configuration, de, ldapUser.Item1, fields, user, customer, sl, customFields);
                        db.Users.Add(user);
                    }

                    var canContinue = UpdateUser(db, configuration, de, fields, user, customFields);
                    // inGroups snapshots the user's current directory-sourced APG ids before the
                    // memberOf loop, so those groups are filtered out of each query. It is not
                    // refreshed as memberships are added; the Any checks in the loop cover the
                    // rest.
                    inGroups = user.AccessPrivillegeGroups.Select(a => a.AccessPrivilegeGroup).Where(a => a.GroupSource == ObjectSource.LDAP).Select(a => a.Id).ToList();
                    user.LastSync = _timeProvider.UtcNow();



                    if (!canContinue)
                    {
                        await RemoveUsers(db, new List<Guid>() { user.LDAPId.Value });
                        de.Dispose();
                        continue;
                    }

                    if (fields.Keys.Contains(USER_UAC_FIELD))
                    {
                        // The disable flag is the ACCOUNTDISABLE bit of userAccountControl: 514
                        // has that bit set and 512 does not, so 514 disables the user. The
                        // disabled event is raised on every sync while the account stays disabled,
                        // not only when the state changes.
                        var uac = (UserAccountControl)(Int32)fields[USER_UAC_FIELD];
                        if (((uac) & UserAccountControl.ACCOUNTDISABLE) == UserAccountControl.ACCOUNTDISABLE)//LDAP User Disabled
                        {
                            if (!user.Disabled) _log.LogInformation("Disabling User {0} as LDAP user has been disabled.", user.Name);
                            user.Disabled = true;
                            await RaiseUserDisabled(db, user.Id, configuration.TenantId);
                        }
                        else
                        {
                            if (user.Disabled) _log.LogInformation("Enabling User {0} as LDAP user has been enabled.", user.Name);
                            user.Disabled = false;
                        }
                    }

                    // For each group distinguished name in memberOf, one query finds the
                    // non-deleted, directory-sourced APGs with that exact path. The user gains
                    // each group's partition and membership if missing. Memberships are only added
                    // here; UpdateGroupsUsers removes them when a group's member list no longer
                    // contains the user.
                    foreach (string oMember in (IEnumerable)de.Properties[USER_MEMBER_OF_FIELD])
                    {
                        var groups = await db.AccessPrivilegeGroups.Include(a => a.Partition).Where(a =>
                          a.DeletedOn == null
                          && a.LDAPPath == oMember
                          && a.GroupSource == ObjectSource.LDAP
                          && !inGroups.Contains(a.Id)
                          ).ToListAsync();
                        foreach (var group in groups)
                        {
                            if (!user.Partitions.Any(e => e.PartitionId == group.Partition.Id))
                            {
                                user.Partitions.Add(new UserPartitions
                                {
                                    PartitionId = group.PartitionId,
                                    UserId = user.Id
                                });
                                _log.LogInformation("Adding user {0} to partition {1}", user.FirstName + " " + user.LastName, group.Partition.Name);
                            }
                            if (!user.AccessPrivillegeGroups.Any(e => e.AccessPrivilegeGroupId == group.Id))
                            {
                                user.AccessPrivillegeGroups.Add(new AccessPrivilegeGroupUsers
                                {
                                    AccessPrivilegeGroupId = group.Id,
                                    UserId = user.Id
                                });
                                _log.LogInformation("Adding user {0} to APG {1}", user.FirstName + " " + user.LastName, group.Name);
                            }
                        }
                    }
                    // Only users that reach this point count toward the batch limit; skipped,
                    // failed and deleted users do not.
                    localCount++;
                    if (localCount >= MaxRecordsBeforeSaving)
                    {
                        await db.SaveChangesAsync();
                        localCount = 0;
                    }
                    de.Dispose();

                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error Updating user");
                throw;
            }
            await db.SaveChangesAsync();
        }
        /// <summary>
        /// Soft-deletes the directory-sourced users with the given Guids that are not already
        /// deleted, together with their active cards. It then triggers the change tracker for every
        /// partition they belonged to. Nothing is saved here, so callers rely on a later
        /// SaveChangesAsync. An empty list only logs.
        /// </summary>
        public async Task RemoveUsers(ProtectorNet.Db.MainDatabaseContext db, List<Guid> ids)
        {
            _log.LogInformation("Removing {0} LDAP users from DB", ids.Count);
            _log.LogDebug("LDAP Users being removed: {0}", string.Join(", ", ids.Select(e => e.ToString())));
            if (ids.Count > 0)
            {
                // Partition ids are gathered before the soft delete and without a DeletedOn
                // filter, so the partitions of users already deleted are triggered as well.
                var partitions = await db.Users.Where(a => a.UserSource == ObjectSource.LDAP && ids.Contains(a.LDAPId.Value)).SelectMany(a => a.Partitions).Select(a => a.PartitionId).Distinct().ToListAsync();
                var users = await db.Users.Include(a => a.Cards).Where(e => e.DeletedOn == null && e.UserSource == ObjectSource.LDAP && e.LDAPId.HasValue && ids.Contains(e.LDAPId.Value)).ToListAsync();
                foreach (var user in users)
                {
                    user.DoSoftDelete();
                    foreach (var card in user.Cards.Where(e => !e.DeletedOn.HasValue)) card.DoSoftDelete();
                }
                foreach (var partitionId in partitions) db.TriggerChangeTracker(partitionId);
            }
        }

        /// <summary>
        /// SingleOrDefaultAsync throws if more than one customer row exists and returns null when
        /// there is none. A configuration is returned only when at least one enabled domain or a
        /// customer-level FQDN exists. Every non-deleted APG with both a directory Guid and a path
        /// is passed on as a group to monitor, with its name used for both Name and FullName.
        /// </summary>
        public async Task<ADConfiguration?> GetConfiguration(ProtectorNet.Db.MainDatabaseContext db)
        {
            var customer = await db.Customers.Include("LDAPCredentialConfigurationItems").Include("LDAPDomainConfigurations").SingleOrDefaultAsync();
            if (customer == null) return null;
            bool hasDomains = customer.LDAPDomainConfigurations != null && customer.LDAPDomainConfigurations.Any(a => a.Enabled);
            if (!hasDomains && String.IsNullOrEmpty(customer.LDAPFQDN))
            {
                _log.LogWarning("No LDAP domains configured. Configuration will not be returned");
                return null;
            }
            var groups = await db.AccessPrivilegeGroups.Where(a => a.LDAPId != null && a.LDAPPath != null && a.DeletedOn == null).ToListAsync();
            _log.LogDebug("{0} groups found to monitor", groups.Count);
            return new ADConfiguration(
                customer,
                groups.Select(a => new ADGroupInfo() { FullName = a.Name, Name = a.Name, Id = a.LDAPId.Value, Path = a.LDAPPath }).ToList());
        }
        /// <summary>
        /// Delegates a bulk delete of the customer's directory users and their APG links to SQL on
        /// the context's connection, outside the change tracker.
        /// </summary>
        public async Task ClearCache(Db.MainDatabaseContext db, int customerId)
        {
            await _dbOperations.DeleteAllLDAPUsersAndAPGAssociates(db.Database.GetDbConnection(), customerId);
        }
        /// <summary>
        /// Conflict flags on users and cards are updated by SQL first, so the count read afterwards
        /// includes them. The same total, not a per-customer count, is raised as one event and sent
        /// to every customer.
        /// </summary>
        public async Task MarkConflictedRecords(Db.MainDatabaseContext db)
        {
            await _dbOperations.UpdateUsersWithLdapConflicts(db.Database.GetDbConnection());
            await _dbOperations.UpdateCardsWithLdapConflicts(db.Database.GetDbConnection());
            var conflictCount = await db.LDAPConflicts.CountAsync();
            var customerIds = await db.Customers.Select(a => a.Id).ToListAsync();
            using var scope = _serviceScopeFactory.CreateScope();
            var adManager = scope.ServiceProvider.GetRequiredService<IADManager>();
            adManager.RaiseUserConflict(new UserConflictEventArgs() { Count = conflictCount });
            foreach (var customerId in customerIds)
            {
                await _realtimeNotificationReporter.LDAPConflictMessage(customerId, conflictCount);
            }
        }
        /// <summary>
        /// Stamps every customer with the supplied date or, when none is given, the time provider's
        /// Now(), and saves immediately.
        /// </summary>
        public async Task UpdateLastSync(Db.MainDatabaseContext db, DateTime? date = null)
        {
            var customers = await db.Customers.ToListAsync();
            foreach (var customer in customers)
            {
                customer.LastLDAPSync = date ?? _timeProvider.Now();
            }
            await db.SaveChangesAsync();
        }
        /// <summary>
        /// Ids of zero or below and unknown ids are ignored silently. Otherwise the domain's
        /// LastSync is set to the UTC time and saved at once.
        /// </summary>
        public async Task UpdateDomainLastSync(Db.MainDatabaseContext db, int domainConfigurationId)
        {
            if (domainConfigurationId <= 0) return;
            var row = await db.LDAPDomainConfigurations.FirstOrDefaultAsync(d => d.Id == domainConfigurationId);
            if (row != null)
            {
                row.LastSync = _timeProvider.UtcNow();
                await db.SaveChangesAsync();
            }
        }
        /// <summary>
        /// Removes all user links for groups with the given directory Guids in one SQL call.
        /// </summary>
        public async Task RemoveAllGroupsUsers(Db.MainDatabaseContext db, params Guid[] ids)
        {
            _log.LogDebug("RemoveAllGroupUsers Ids = {0}", string.Join(", ", ids.Select(e => e.ToString())));
            await _dbOperations.DeletUsersFromGroupsByGroupLdapId(db.Database.GetDbConnection(), ids);
        }
        #endregion
        #endregion

        /// <summary>
        /// Soft-deletes every non-deleted APG linked to the directory Guid, stamping LastSync and
        /// DeletedOn. The member links of each group are deleted by SQL on the connection as the
        /// loop runs, ahead of the SaveChangesAsync that persists the soft delete.
        /// </summary>
        public async Task RemoveGroup(ProtectorNet.Db.MainDatabaseContext db, Guid id, SearchResult searchResult, Dictionary<string, object> fields)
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
                group.DeletedOn = _timeProvider.UtcNow();
                await _dbOperations.DeleteUsersFromAPGByAPGId(db.Database.GetDbConnection(), group.Id);
            }
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Updates LastSync, path and description of each non-deleted APG with the directory Guid,
        /// then saves once. The description is copied with each of ^ &amp; * &lt; &gt; + = ;
        /// backslash and ~ replaced by a space, so "R&amp;D;Lab" becomes "R D Lab". A null
        /// description stays null.
        /// </summary>
        public async Task UpdateGroup(ProtectorNet.Db.MainDatabaseContext db, Guid id, SearchResult searchResult, Dictionary<string, object> fields)
        {
            _log.LogInformation("Attempting to update Group {0}", id);
            var groups = await db.AccessPrivilegeGroups.Where(a => a.LDAPId == id && a.DeletedOn == null).ToListAsync();
            if (groups.Count == 0)
            {
                _log.LogWarning("Group {0} could not be updated, no matching APG found", id);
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
                if (fields.Keys.Contains(GROUP_PATH_FIELD)) group.LDAPPath = fields[GROUP_PATH_FIELD].ToString();
                if (fields.Keys.Contains(GROUP_DESCRIPTION_FIELD)) group.Description = fields[GROUP_DESCRIPTION_FIELD]?.ToString().Replace("^", " ", StringComparison.CurrentCultureIgnoreCase).Replace("&", " ", StringComparison.CurrentCultureIgnoreCase).Replace("*", " ", StringComparison.CurrentCultureIgnoreCase).Replace("<", " ", StringComparison.CurrentCultureIgnoreCase).Replace(">", " ", StringComparison.CurrentCultureIgnoreCase).Replace("+", " ", StringComparison.CurrentCultureIgnoreCase).Replace("=", " ", StringComparison.CurrentCultureIgnoreCase).Replace(";", " ", StringComparison.CurrentCultureIgnoreCase).Replace("\\", " ", StringComparison.CurrentCultureIgnoreCase).Replace("~", " ",StringComparison.CurrentCultureIgnoreCase);
            }
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Reconciles the members of the APGs linked to one directory group with userPaths, the
        /// distinguished names the directory lists as its members. Users no longer listed are
        /// unlinked by SQL and their partitions marked changed. Listed paths that are not yet
        /// linked are matched to database users and added; otherwise they are looked up in the
        /// directory and passed to AddOrUpdateUsers. Returns the Guids queued for AddOrUpdateUsers
        /// and saves before returning.
        /// </summary>
        public async Task<List<Guid>> UpdateGroupsUsers(Guid tenantId, Db.MainDatabaseContext db, ADConfiguration configuration, ADDomainInfo domain, Guid id, SearchResult searchResult, List<string> userPaths, List<UserDescriptionField> customFields)
        {
            var toDelete = new List<Guid>();
            var groups = await db.AccessPrivilegeGroups.Include("Partition").Where(a => a.LDAPId == id && a.DeletedOn == null).ToListAsync();
            // failedDeletes holds the ids of non-deleted members whose path is no longer in
            // userPaths. Members with no stored path are left alone.
            var failedDeletes = await db.AccessPrivilegeGroups.SelectMany(apg => apg.Users.Select(u => new { apg, u })).Where(a => a.apg.LDAPId == id && a.u.User.LDAPPath != null && !userPaths.Contains(a.u.User.LDAPPath) && a.u.User.DeletedOn == null).Select(a => a.u.UserId).ToListAsync();
            if (failedDeletes.Count > 0 && groups.Count > 0)
            {
                _log.LogInformation("Removing users {0} from APGs {1}", String.Join(", ", failedDeletes), string.Join(", ", groups));
                await _dbOperations.DeleteUsersFromAPGByAPGIdAndUserId(db.Database.GetDbConnection(), failedDeletes, groups.Select(a => a.Id));
            }

            // Every non-deleted partition of each unlinked user is marked changed for the tenant,
            // not only the partitions of this group.
            foreach (var partition in db.Users.SelectMany(user => user.Partitions, (user, partition) => new { user, partition }).Where(c => failedDeletes.Contains(c.user.Id) && c.partition.Partition.DeletedOn == null).Select(c => c.partition.Partition).ToList())
            {
                await _changeTracker.MarkAsChanged(tenantId, partition);
            }

            // existingPaths is read after the SQL unlink and matches APGs by directory Guid
            // whether or not they are deleted. newPaths are the listed paths with no current link,
            // so the membership add below does not check for an existing link.
            var existingPaths = await db.AccessPrivilegeGroups
                .SelectMany(a => a.Users, (apg, user) => new { apg, user })
                .Where(c => c.apg.LDAPId == id && c.user.User.LDAPPath != null && c.user.User.DeletedOn == null)
                .Select(c => c.user.User.LDAPPath).ToListAsync();
            var newPaths = userPaths.Where(a => !existingPaths.Contains(a)).ToList();
            var found = await FindDBUsersByPath(db, newPaths);
            var toBeProcessed = new List<Tuple<Guid, SearchResult, ProtectorNet.Db.User?>>();
            using var scope = _serviceScopeFactory.CreateScope();
            var adManager = scope.ServiceProvider.GetRequiredService<IADManager>();
            foreach (var newUserPath in newPaths)
            {
                var records = found.Where(a => a.LDAPPath == newUserPath).ToList();
                User? dbUser = null;
                SearchResult? foundRecord = null;
                if (records.Count > 1) //some kind of duplicate record condition exists, get the correct version, reset everything else
                {
                    // The directory object at this path decides which record survives. The record
                    // whose LDAPId equals its objectguid is kept, and every other record sharing
                    // the path is soft-deleted. With two records at one path, Guids A and B, and
                    // the directory reporting B, only B stays active.
                    var matchedSearch = await adManager.FindUser(domain.ConnectionString, newUserPath);
                    if (matchedSearch == null) continue;
                    foreach (var record in records)
                    {
                        if (record.LDAPId != new Guid((byte[])matchedSearch.Properties[FIELD_GUID][0])) //duplicate records, delete
                        {
                            record.DeletedOn = _timeProvider.UtcNow();
                            continue;
                        }
                        dbUser = record;
                        foundRecord = matchedSearch;
                    }
                }
                else if (records.Count == 1)
                {
                    dbUser = records.First();
                    foundRecord = await adManager.FindUser(domain.ConnectionString, newUserPath);
                }
                // A matched user is linked to every APG of the group, and to each APG's partition
                // if missing, then refreshed from its directory entry, when found, through
                // UpdateUser. The entry is disposed when the using block ends.
                if (dbUser != null)
                {
                    foreach (var apg in groups)
                    {
                        apg.Users.Add(new AccessPrivilegeGroupUsers { AccessPrivilegeGroup = apg, User = dbUser });
                        _log.LogInformation("Adding User {0} {1} to APG {2}", dbUser.FirstName + " " + dbUser.LastName, dbUser.LDAPId, apg.Name);
                        if (!dbUser.Partitions.Where(a => a.PartitionId == apg.PartitionId).Any())
                        {
                            dbUser.Partitions.Add(new UserPartitions
                            {
                                PartitionId = apg.PartitionId,
                                UserId = dbUser.Id
                            });
                            _log.LogInformation("Adding User {0} {1} to partition {2}", dbUser.FirstName + " " + dbUser.LastName, dbUser.LDAPId, apg.Partition.Name);
                        }
                    }
                    if (foundRecord != null)
                    {
                        using (var de = foundRecord.GetDirectoryEntry())
                        {
                            UpdateUser(db, configuration, de, ADHelpers.Parse(foundRecord), dbUser, customFields);
                        }
                    }
                }
                else
                {
                    // A path with no database user is looked up in the directory. If it is found,
                    // its Guid is returned to the caller and it is queued, so AddOrUpdateUsers
                    // creates the user and adds memberships from its memberOf values. A path the
                    // directory cannot find is skipped.
                    var toBeAddedRecord = await adManager.FindUser(domain.ConnectionString, newUserPath);
                    if (toBeAddedRecord != null)
                    {
                        var ldapId = new Guid((byte[])toBeAddedRecord.Properties[FIELD_GUID][0]);
                        toDelete.Add(ldapId);
                        toBeProcessed.Add(new Tuple<Guid, SearchResult, ProtectorNet.Db.User?>(ldapId, toBeAddedRecord, dbUser));
                    }
                }
            }
            // Queued users are processed with an empty alreadyProcessed list, and AddOrUpdateUsers
            // saves its own changes. The save that follows persists the links and soft deletes
            // made above.
            if (toBeProcessed.Count > 0) await AddOrUpdateUsers(db, configuration, toBeProcessed, customFields, new List<Guid>());
            await db.SaveChangesAsync();
            return toDelete;
        }

        /// <summary>
        /// Finds directory users with no APG and raises the disabled event for each while their
        /// cards are still in the database. It then deletes those users and their cards by SQL.
        /// Finally, active cards of soft-deleted directory users are listed for logging and removed
        /// by DeleteLdapCardsWithNoUsers.
        /// </summary>
        public async Task CleanupUsersWithNoApg(Db.MainDatabaseContext db, Guid tenantId)
        {
            var userIds = await _dbOperations.SelectLdapUsersWithNoAPG(db.Database.GetDbConnection());
            if (userIds.Count() > 0) _log.LogInformation("Cleaning up LDAP Users that no longer belong to any APGs, Users: {0}", string.Join(", ", userIds));
            foreach (var userId in userIds) await RaiseUserDisabled(db, userId, tenantId);

            await _dbOperations.DeleteLdapUsersWithNoAPG(db.Database.GetDbConnection());

            if (userIds.Any()) await _dbOperations.DeleteCardsByUserIds(db.Database.GetDbConnection(), userIds);

            // The card ids are used only for the log line; the deletion below is a separate SQL
            // call that does not take them.
            var cards = await db.Cards.Where(e => e.User.UserSource == ObjectSource.LDAP && e.User.DeletedOn.HasValue && !e.DeletedOn.HasValue).Select(e => e.Id).ToListAsync();
            if (cards.Count() > 0) _log.LogInformation("Cleaning up cards that belong to deleted LDAP users, Cards: {0}", string.Join(", ", cards));
            await _dbOperations.DeleteLdapCardsWithNoUsers(db.Database.GetDbConnection());
        }
    }
}
