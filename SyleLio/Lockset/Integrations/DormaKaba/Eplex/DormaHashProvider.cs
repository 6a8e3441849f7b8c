/*
 * Computes SHA-256 fingerprints of what a wireless lock is sent: one card's credential, one door's
 * weekly schedules, its holiday list, and the current date. Each async method opens the tenant's
 * database, finds the first non-deleted door whose ExternalDeviceId equals the lockset id, and
 * builds data through the payload provider. A static helper then turns that data into a
 * fixed-order JSON basis, and Of hashes it. Any exception makes a method return null instead of a
 * hash, and so does a missing door setting or card where the method checks for it.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex;

/// <summary>
/// DormaKaba hash provider. Each hash is the lowercase-hex SHA-256 of the compact JSON basis of
/// the corresponding resolved DTO content.
///
/// Basis encoding: schedules ordered by Number; holidays ordered by StartDate; credential schedule
/// IDs ordered ascending; credential validity times as UTC round-trip "o" strings; holiday dates
/// as round-trip "o" strings.
///
/// Slot independence: each hash is computed only from its own resource's data — credentialHash from
/// credential rows, scheduleHash from schedule windows, holidayHash from holiday dates. Failures
/// yield null.
/// </summary>
public class DormaHashProvider : ILocksetHashProvider
{
    public string Provider => "Dorma";

    /// <summary>
    /// Shared by all async methods; only ComputeTimezoneHashAsync uses _timeProvider, and only
    /// ComputeCredentialHashAsync uses _scheduleResolver.
    /// </summary>
    private readonly ITenantDatabaseLocator _dbLocator;
    private readonly DormaPayloadProvider _payload;
    private readonly DormaScheduleResolver _scheduleResolver;
    private readonly ITimeProvider _timeProvider;

    public DormaHashProvider(
        ITenantDatabaseLocator dbLocator,
        DormaPayloadProvider payload,
        DormaScheduleResolver scheduleResolver,
        ITimeProvider timeProvider)
    {
        _dbLocator = dbLocator;
        _payload = payload;
        _scheduleResolver = scheduleResolver;
        _timeProvider = timeProvider;
    }

    /// <summary>
    /// A door that is missing or has no holiday group still gets a hash, of an empty list, so "no
    /// holidays" has a stable fingerprint rather than null.
    /// </summary>
    public async Task<string?> ComputeHolidayHashAsync(
        Guid tenantId, string locksetExternalId, int integrationConfigId, CancellationToken ct)
    {
        try
        {
            using var db = await _dbLocator.LocateDatabase(tenantId);

            // Resolve door → HolidayTimeZoneGroupId via LocksetIntegrationDoor.ExternalDeviceId == lockset external id
            var door = await db.LocksetIntegrationDoors
                .Where(d => d.ExternalDeviceId == locksetExternalId && d.DeletedOn == null)
                .FirstOrDefaultAsync(ct);

            // The pattern fails both when no door matched and when HolidayTimeZoneGroupId is null,
            // and both cases fall through to the empty list.
            List<LockHolidayDTO> holidays = door?.HolidayTimeZoneGroupId is int htgId
                ? await _payload.BuildHolidaysAsync(db, htgId, ct)
                : new List<LockHolidayDTO>();

            return Holidays(holidays);
        }
        catch { return null; }
    }

    public async Task<string?> ComputeScheduleHashAsync(
        Guid tenantId, string locksetExternalId, int integrationConfigId, CancellationToken ct)
    {
        try
        {
            using var db = await _dbLocator.LocateDatabase(tenantId);

            // Resolve door → DoorTimeZoneId
            var door = await db.LocksetIntegrationDoors
                .Where(d => d.ExternalDeviceId == locksetExternalId && d.DeletedOn == null)
                .FirstOrDefaultAsync(ct);

            int dtzId;
            // Unlike the holiday hash, a door with no DoorTimeZoneId, or no door at all, yields
            // null rather than a hash of an empty schedule list.
            if (door?.DoorTimeZoneId is not int d)
                return null;
            dtzId = d;

            var schedules = await _payload.BuildSchedulesAsync(db, dtzId, door, ct);

            return Schedules(schedules);
        }
        catch { return null; }
    }

    /// <summary>
    /// The hash depends only on the calendar day of the time provider's Now(), so it changes once
    /// per day. No database is opened here, so this method does not await.
    /// </summary>
    public Task<string?> ComputeTimezoneHashAsync(
        Guid tenantId, CancellationToken ct)
    {
        try
        {
            var now = _timeProvider.Now();
            var dateValue = DateTime(now);
            return Task.FromResult<string?>(dateValue);
        }
        catch { return Task.FromResult<string?>(null); }
    }

    /// <summary>
    /// The resulting hash covers the card's credential and the schedule IDs resolved for its user
    /// at this door. So it changes when either the card data or the user's timezone assignments
    /// change.
    /// </summary>
    public async Task<string?> ComputeCredentialHashAsync(
        Guid tenantId, int cardId, string locksetExternalId,
        int integrationConfigId, CancellationToken ct)
    {
        try
        {
            using var db = await _dbLocator.LocateDatabase(tenantId);

            var door = await db.LocksetIntegrationDoors
                .Where(d => d.ExternalDeviceId == locksetExternalId && d.DeletedOn == null)
                .FirstOrDefaultAsync(ct);

            List<LockScheduleDTO> schedules;
            // The credential hash is still computed with no door timezone, by resolving against an
            // empty schedule list.
            if (door?.DoorTimeZoneId is not int dtzId)
            {
                schedules = new List<LockScheduleDTO>();
            }
            else
            {
                schedules = await _payload.BuildSchedulesAsync(db, dtzId, door, ct);
            }

            var card = await db.Cards
                .Include(c => c.User)                          // User direct nav
                    .ThenInclude(u => u.AccessPrivillegeGroups) // APG memberships via User
                .FirstOrDefaultAsync(c => c.Id == cardId && c.DeletedOn == null, ct);

            // A card that is missing, soft-deleted or has no user yields null.
            if (card?.User == null)
                return null;

            // Resolve user APG IDs → assigned UserTimeZone link rows (preserve no-timezone rows)
            int? userTimezoneId = null;
            // With no matching door there are no reader links to inspect, so userTimezoneId stays
            // null.
            if (door != null)
            {
                var userApgIds = card.User.AccessPrivillegeGroups.Select(a => a.AccessPrivilegeGroupId).ToList();
                var links = await db.APGReaderAssignments
                    .Where(a => a.ReaderId == door.InsideReaderId && userApgIds.Contains(a.AccessPrivilegeGroupId))
                    .Select(a => new { a.UserTimeZoneId })
                    .ToListAsync(ct);

                // Any no-timezone link wins: null; otherwise the first assigned timezone
                userTimezoneId = links.Any(a => a.UserTimeZoneId == 0)
                    ? null
                    : links
                        .Where(a => a.UserTimeZoneId != 0)
                        .Select(a => (int?)a.UserTimeZoneId)
                        .FirstOrDefault();
            }

            // Use the same schedule resolver the payload provider uses.
            var scheduleIds = await _scheduleResolver.ResolveAsync(db, card.User, userTimezoneId, schedules, ct);

            var cred = await _payload.BuildSingleCredentialInternalAsync(
                db, cardId, scheduleIds,
                door?.MasterCredentialId, ct);
            // A null credential from the payload provider gives a null hash rather than a hash of
            // empty content.
            return cred == null ? null : Credential(cred);
        }
        catch { return null; }
    }

    // -------------------------------------------------------------------
    // Pure basis-encoding helpers.
    // -------------------------------------------------------------------

    internal static string Credential(LockCredentialDTO cred)
    {
        // The anonymous type's property order fixes the JSON key order. SpecifyKind relabels the
        // kind without shifting the value, so both times always end in Z. Sorting AccessSchedules
        // keeps the hash the same whatever order the IDs arrive in.
        var basis = new
        {
            cred.Id,
            cred.Hex,
            cred.Type,
            ValidFrom = System.DateTime.SpecifyKind(cred.ValidFrom, DateTimeKind.Utc).ToString("o"),
            ValidTo = System.DateTime.SpecifyKind(cred.ValidTo, DateTimeKind.Utc).ToString("o"),
            cred.LockdownAccess,
            Schedules = cred.AccessSchedules.OrderBy(x => x).ToList(),
        };
        return Of(JsonSerializer.Serialize(basis));
    }

    internal static string Schedules(List<LockScheduleDTO> list)
    {
        // An empty list serializes to "[]". OrderBy is stable, so entries with equal Number keep
        // their input order.
        var basis = list
            .OrderBy(x => x.Number)
            .Select(x => new
            {
                x.Number,
                x.StartTotalMinutes,
                x.EndTotalMinutes,
                x.Monday,
                x.Tuesday,
                x.Wednesday,
                x.Thursday,
                x.Friday,
                x.Saturday,
                x.Sunday,
                x.PassageMode
            });
        return Of(JsonSerializer.Serialize(basis));
    }

    internal static string Holidays(List<LockHolidayDTO> list)
    {
        // The "o" format writes Z for Utc, an offset for Local and nothing for Unspecified. Equal
        // instants with a different Kind therefore hash differently.
        var basis = list
            .OrderBy(x => x.StartDate)
            .Select(x => new
            {
                StartDate = x.StartDate.ToString("o"),
                EndDate = x.EndDate.ToString("o")
            });
        return Of(JsonSerializer.Serialize(basis));
    }

    internal static string DateTime(System.DateTime value)
        => Of(value.Date.ToString("yyyy-MM-dd"));

    /// <summary>
    /// The UTF-8 bytes of the input are hashed with SHA-256 and returned as 64 lowercase hex
    /// characters.
    /// </summary>
    internal static string Of(string input)
    {
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(input));
        return Convert.ToHexString(hash).ToLowerInvariant();
    }
}
