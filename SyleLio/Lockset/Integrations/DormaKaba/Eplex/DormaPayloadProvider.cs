/*
 * Assembles the full settings object for one lock from a tenant database, and can also build a
 * single card credential on demand. The full path finds the lockset device and its door, fills
 * fixed door timing, then builds schedules, holidays and credentials in that order, normalises the
 * result and checks the credential list. Schedules must come before credentials because each
 * non-master user's grants are mapped onto the schedule numbers just built. Every card becomes a
 * hex string through ToCredentialHex, and a card that cannot be encoded is dropped without failing
 * the build. The tenant-id entry points create and dispose the database context, while the
 * Internal variants leave that to their caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors.CardFormats;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex
{
    /// <summary>
    /// Holds only injected collaborators and no per-build state, so each call works solely from its
    /// arguments and the database it reads.
    /// </summary>
    public sealed class DormaPayloadProvider
    {
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly ILogger<DormaPayloadProvider> _logger;
        /// <summary>
        /// Used only for non-master users, and only when the door has at least one schedule, to
        /// turn a user's grants into schedule numbers.
        /// </summary>
        private readonly DormaScheduleResolver _scheduleResolver;
        private readonly CardConverter _cardConverter;

        public DormaPayloadProvider(
            ITenantDatabaseLocator dbLocator,
            ILogger<DormaPayloadProvider> logger,
            DormaScheduleResolver scheduleResolver,
            CardConverter cardConverter)
        {
            _dbLocator = dbLocator;
            _logger = logger;
            _scheduleResolver = scheduleResolver;
            _cardConverter = cardConverter;
        }

        /// <summary>
        /// Encodes a card's number into its raw access-control credential bytes using the tenant's
        /// configured CardFormat, then returns them as an uppercase 16-char hex string (zero-padded).
        /// Returns null if the format is unregistered or not encodable; the caller is expected to skip
        /// the credential.
        /// </summary>
        public string ToCredentialHex(Card card)
        {
            try
            {
                var raw = _cardConverter.Encode(card.CardType, (uint)card.SiteCode, card.CardNumber, out _);
                if (raw == null)
                {
                    _logger.LogWarning(
                        "Card format {CardType} is not encodable; skipping credential. CardId={CardId}",
                        card.CardType, card.Id);
                    return null;
                }
                // BitConverter.ToString joins byte pairs with dashes, e.g. bytes 1A 2B 3C give
                // "1A-2B-3C", then "1A2B3C", then "00000000001A2B3C"; PadLeft never truncates, so
                // more than eight bytes give a longer string.
                return BitConverter.ToString(raw).Replace("-", "").PadLeft(16, '0');
            }
            catch (ArgumentException ex)
            {
                // Only ArgumentException is caught here; any other exception from Encode
                // propagates and aborts the whole payload build.
                _logger.LogWarning(ex,
                    "Card format {CardType} is not registered; skipping credential. CardId={CardId}",
                    card.CardType, card.Id);
                return null;
            }
        }

        public async Task<LockSettingsDTO> BuildFullPayloadAsync(
            Guid tenantId,
            string locksetExternalId,
            int integrationConfigId,
            CancellationToken ct)
        {
            // The context is disposed in the finally block whether the build returns or throws, so
            // it never outlives this call.
            var db = await _dbLocator.LocateDatabase(tenantId);
            try
            {
                // Along this path credential validation is always on; only direct callers of the
                // Internal method can switch it off.
                return await BuildFullPayloadInternalAsync(db, locksetExternalId, integrationConfigId, ct, validateCredentials: true);
            }
            finally
            {
                db?.Dispose();
            }
        }

        /// <summary>
        /// Builds the full DTO using an already-resolved tenant DB.
        /// When <paramref name="validateCredentials"/> is false, the credential list is not validated.
        /// </summary>
        public async Task<LockSettingsDTO> BuildFullPayloadInternalAsync(
            MainDatabaseContext db,
            string locksetExternalId,
            int integrationConfigId,
            CancellationToken ct,
            bool validateCredentials = true)
        {
            // 1. Device + Door metadata from the synced projection, with its hardware panel.
            var device = await db.LocksetIntegrationDevices
                .FirstOrDefaultAsync(d => d.IntegrationConfigId == integrationConfigId
                                       && d.ExternalEntityId == locksetExternalId
                                       && d.EntityType == "Lockset"
                                       && d.DeletedOn == null, ct);
            // Only a live Lockset entry under this integration config counts; without it nothing
            // can be built, so the method throws instead of returning a partial payload.
            if (device == null)
                throw new InvalidOperationException($"Lockset device not found: {locksetExternalId}");

            // The door is matched on the external device id alone and may be missing; later steps
            // then treat it as having no schedules, holidays, master card or reader assignments.
            // ParentPanel is loaded because the credential step reads its PartitionId.
            var door = await db.Set<LocksetIntegrationDoor>()
                .Include(d => d.ParentPanel)
                .Include(d => d.MasterCredential).ThenInclude(c => c.User) // nullable: door has no master credential assigned
                .FirstOrDefaultAsync(d => d.ExternalDeviceId == locksetExternalId
                                       && d.DeletedOn == null, ct);

            // DoorName falls back from the door name to the device display name to the literal
            // "Lock"; the timing values are the same constants for every door and are not read
            // from the database.
            var dto = new LockSettingsDTO
            {
                DoorName = door?.Name ?? device.DisplayName ?? "Lock",
                FunctionType = FunctionTypes.EntryLock,
                UnlockTime = 5,
                TamperCount = 9,
                ShuntTimer = 90,
                ManualPassageDuration = 0,
                DoorHeldOpenTime = 60,
            };

            // 2. Schedules — one DoorTimeSpan-driven call. Skipped when the door has no time zone.
            if (door?.DoorTimeZoneId is { } dtzId)
                dto.LockSchedules = await BuildSchedulesAsync(db, dtzId, door, ct);

            // 3. Holidays — one HolidayTimeZoneGroup-driven call.
            if (door?.HolidayTimeZoneGroupId is { } htgId)
                dto.LockHolidays = await BuildHolidaysAsync(db, htgId, ct);

            // 4. Credentials — master card first, then every active user card.
            dto.LockCredentials = await BuildCredentialsAsync(db, door, dto.LockSchedules, ct);

            // 5. Normalisation + validation
            DormaRules.Normalize(dto);
            // Validation runs after Normalize so it judges the list as it will be sent; a failure
            // throws, so no payload with a rejected credential list is ever returned.
            if (validateCredentials)
            {
                var (valid, error) = DormaRules.ValidateCredentials(dto.LockCredentials);
                if (!valid)
                    throw new InvalidOperationException($"E-Plex credential validation error: {error}");
            }

            return dto;
        }

        // ---------- Holidays ----------

        /// <summary>
        /// Builds up to 32 full-day holiday entries for the given holiday group.
        /// Recurring holidays are projected onto the current year.
        /// </summary>
        public async Task<List<LockHolidayDTO>> BuildHolidaysAsync(
            MainDatabaseContext db,
            int holidayGroupId,
            CancellationToken ct)
        {
            var now = DateTime.UtcNow;

            // The cutoff uses the UTC date: a one-off holiday is kept only when it falls today or
            // later, a recurring one whatever its original year. Ordering by InitialDate happens
            // before Take(32), so recurring holidays are ranked by their original date, not the
            // projected one.
            var holidays = await db.Holidays
                .FilterSoftDeleted()
                .Where(h => (h.WillReoccur || h.InitialDate.Date >= now.Date) &&
                            h.HolidayDoorGroups.Any(g => g.DoorGroupId == holidayGroupId))
                .OrderBy(h => h.InitialDate)
                .Take(32)
                .ToListAsync(ct);

            var result = new List<LockHolidayDTO>();

            foreach (var holiday in holidays)
            {
                // For recurring holidays project the event date onto the current year.
                DateTime date;
                if (holiday.WillReoccur)
                {
                    var year = DateTime.Now.Year;
                    // Clamping the day keeps the constructor valid when the month is shorter in
                    // the current year: day 29 of month 2 becomes day 28 in a year whose second
                    // month has 28 days.
                    var day = Math.Min(holiday.InitialDate.Day, DateTime.DaysInMonth(year, holiday.InitialDate.Month));
                    date = new DateTime(year, holiday.InitialDate.Month, day);
                }
                else
                {
                    date = holiday.InitialDate;
                }

                // Each holiday covers one whole day in UTC, from midnight to one tick before the
                // next midnight; any time of day in InitialDate is discarded by .Date.
                result.Add(new LockHolidayDTO
                {
                    StartDate = new DateTimeOffset(date.Date, TimeSpan.Zero),
                    EndDate = new DateTimeOffset(date.Date.AddDays(1).AddTicks(-1), TimeSpan.Zero)
                });

                if (result.Count >= 32) break;
            }

            return result;
        }

        // ---------- Credentials ----------

        private sealed record AccessBitmaskRow(int AccessPrivilegeGroupId, int UserTimeZoneId);

        /// <summary>
        /// Builds up to 10,000 credential entries for the given door.
        /// Always includes the master card (type=5 Temporary Master) and all active cards.
        /// Masters (IsMaster || IsSupervisor) get Type=0 with [16] (master all-day).
        /// Non-masters get Type=2 with schedule numbers from ScheduleResolver.
        /// </summary>
        public async Task<List<LockCredentialDTO>> BuildCredentialsAsync(
            MainDatabaseContext db,
            LocksetIntegrationDoor door,
            List<LockScheduleDTO> lockSchedules,
            CancellationToken ct)
        {
            // Pre-resolve the door's reader bitmasks once.
            var doorBitmasks = new List<AccessBitmaskRow>();
            int partitionId = 0;
            bool hasApgs = false;
            // With no door, partitionId and hasApgs keep their defaults and the user filter below
            // is skipped, so every active master or supervisor is included and every other user is
            // dropped in the loop.
            if (door is not null)
            {
                // Only the inside reader's assignments count, and those of disabled groups are
                // ignored. One group can appear in several rows with different time zones.
                doorBitmasks = (await db.APGReaderAssignments
                    .Where(a => a.ReaderId == door.InsideReaderId
                             && !a.AccessPrivilegeGroup.Disabled)
                    .Select(a => new { a.AccessPrivilegeGroupId, a.UserTimeZoneId })
                    .ToListAsync(ct))
                    .Select(a => new AccessBitmaskRow(a.AccessPrivilegeGroupId, a.UserTimeZoneId))
                    .ToList();

                hasApgs = doorBitmasks.Any();
                partitionId = door.ParentPanel.PartitionId;
            }

            // Cards are filtered at load time to live, enabled ones, so user.Cards in the loop
            // never holds deleted or disabled cards. Users must be enabled and either never expire
            // or expire after the current UTC time.
            var usersQuery = db.Users
                .Include(u => u.Cards.Where(c => c.DeletedOn == null && !c.Disabled))
                .Include(u => u.AccessPrivillegeGroups)
                .FilterSoftDeleted()
                .Where(u => !u.Disabled && (!u.ExpiresOn.HasValue || u.ExpiresOn.Value > DateTime.UtcNow));

            // Tenant-wide query could return users from other partitions.
            if (door is not null)
            {
                // A user is kept when flagged IsMaster and a member of the door panel's partition,
                // or when sharing at least one group with the door's inside reader. Supervisors
                // who are not IsMaster reach the list only through a shared group.
                var apgIds = doorBitmasks.Select(a => a.AccessPrivilegeGroupId).Distinct().ToList();
                usersQuery = usersQuery.Where(u =>
                    (u.IsMaster && u.Partitions.Any(p => p.PartitionId == partitionId))
                    || (hasApgs && u.AccessPrivillegeGroups.Any(ap => apgIds.Contains(ap.AccessPrivilegeGroupId))));
            }

            var users = await usersQuery.ToListAsync(ct);

            var credentials = new List<LockCredentialDTO>();
            // Holds card ids already emitted, so the master card is not repeated when its owner
            // also appears in the user list.
            var addedCardIds = new HashSet<int>();

            // Master card first: Type=5 (Temporary Master) with AccessSchedules=[16] = "all-day / no schedule"
            // and lockdown access.
            var masterCard = door?.MasterCredential;
            // An unencodable master card is left out and the build goes on with user cards.
            // Without a user, ValidFrom falls back to DateTime.MinValue and ValidTo to the fixed
            // far-future value.
            var masterHex = masterCard is not null ? ToCredentialHex(masterCard) : null;
            if (masterCard is not null && masterHex is not null)
            {
                credentials.Add(new LockCredentialDTO
                {
                    Id = masterCard.Id,
                    Hex = masterHex,
                    Type = 5, // temporary master
                    ValidFrom = masterCard.User?.StartedOn ?? DateTime.MinValue,
                    ValidTo = masterCard.User?.ExpiresOn ?? new DateTime(2099, 12, 31, 23, 59, 59, DateTimeKind.Utc),
                    LockdownAccess = true,
                    AccessSchedules = new List<int> { 16 }
                });
                addedCardIds.Add(masterCard.Id);
            }

            foreach (var user in users)
            {
                // Supervisors are treated as masters here: all their cards get Type 0 and schedule
                // 16, whatever the door's groups or schedules.
                var isMaster = user.IsMaster || user.IsSupervisor;
                List<int> accessScheduleNumbers;

                if (isMaster)
                {
                    accessScheduleNumbers = new List<int> { 16 };
                }
                else
                {
                    // A non-master is omitted (logged) when the door has no APG enrolment.
                    if (!hasApgs)
                    {
                        _logger.LogDebug("Door has no APGs — skipping non-privileged credential. UserId={Id}", user.Id);
                        continue;
                    }

                    // Filter doorBitmasks to only this user's APGs.
                    var userApgIds = user.AccessPrivillegeGroups
                        .Select(a => a.AccessPrivilegeGroupId)
                        .ToList();

                    // Example: door rows (group 4, zone 3), (group 4, zone 0) and (group 9, zone
                    // 7) leave zones 3 and 0 for a user in group 4, and since 0 is present no zone
                    // is selected. A user only in group 9 gets zone 7, and a user with no matching
                    // row gets null from FirstOrDefault.
                    var userBitmasks = doorBitmasks
                        .Where(a => userApgIds.Contains(a.AccessPrivilegeGroupId))
                        .ToList();

                    // A time zone of 0 grants access at all times, so then no time zone is selected;
                    // otherwise the first one is used.
                    var selectedTimeZoneId = !userBitmasks.Any(a => a.UserTimeZoneId == 0)
                        ? userBitmasks.Select(a => (int?)a.UserTimeZoneId).FirstOrDefault()
                        : null;

                    // Convert user's UserTimeSpans into schedule numbers that the door passage
                    // scheduler (lock controller) can recognise by shape-matching.
                    if (!lockSchedules.Any())
                    {
                        // With no door schedules the credential is still issued, only with an
                        // empty schedule list, unlike a null from the resolver below, which drops
                        // the user entirely.
                        accessScheduleNumbers = new List<int>();
                    }
                    else
                    {
                        // The resolver receives the selected zone, which may be null, and the
                        // schedules just built; a null result means none of this user's cards are
                        // added.
                        var resolved = await _scheduleResolver.ResolveAsync(db, user, selectedTimeZoneId, lockSchedules, ct);
                        if (resolved is null)
                        {
                            _logger.LogDebug("User has no schedule access — skipping credential. UserId={UserId}", user.Id);
                            continue;
                        }
                        accessScheduleNumbers = resolved;
                    }
                }

                foreach (var card in user.Cards)
                {
                    if (addedCardIds.Contains(card.Id)) continue; // master card already added

                    // The cap counts the master card too, so there are at most 10,000 entries in
                    // all. This break only leaves the card loop; the check after the loop stops
                    // the user loop.
                    if (credentials.Count >= 10000) break;

                    var hex = ToCredentialHex(card);
                    if (hex is null) continue;

                    // Every card of one user shares the same AccessSchedules list instance.
                    credentials.Add(new LockCredentialDTO
                    {
                        Id = card.Id,
                        Hex = hex,
                        Type = isMaster ? 0 : 2,
                        ValidFrom = user.StartedOn ?? DateTime.MinValue,
                        ValidTo = user.ExpiresOn ?? new DateTime(2099, 12, 31, 23, 59, 59, DateTimeKind.Utc),
                        // Security users keep their access through lockdown.
                        LockdownAccess = user.IsSecurity,
                        AccessSchedules = accessScheduleNumbers
                    });
                    addedCardIds.Add(card.Id);
                }

                if (credentials.Count >= 10000) break;
            }

            return credentials;
        }

        // ---------- Schedules ----------

        /// <summary>
        /// Builds up to 15 schedules for an E-Plex door from its per-day DoorTimeSpan blocks (minute grid).
        /// LockAll blocks are taken as they are; every other block is reduced to the parts of it that a
        /// user grant (UserTimeSpan of a time zone assigned to the door's inside reader) covers in full.
        /// Rows with the same window and PassageMode are combined into one schedule with the days set.
        /// </summary>
        public async Task<List<LockScheduleDTO>> BuildSchedulesAsync(
            MainDatabaseContext db,
            int doorTimeZoneId,
            LocksetIntegrationDoor door,
            CancellationToken ct)
        {
            // Blocks with state 0 are excluded. Times become minutes since midnight, e.g. 08:30
            // gives 510, and EndMin is the last minute of the block, treated as inclusive below.
            var spans = await db.DoorTimeSpans.Where(s => s.TimeZoneId == doorTimeZoneId
                                                   && s.DeletedOn == null
                                                   && s.TimeSpanStateVal != 0)
                .Select(s => new
                {
                    DayOfWeek = (DayOfWeek)s.DayOfWeekVal,
                    StartMin = s.StartTime.Hour * 60 + s.StartTime.Minute,
                    EndMin = s.StopTime.Hour * 60 + s.StopTime.Minute,
                    TimeSpanState = (DoorTimeZoneMode)s.TimeSpanStateVal
                })
                .ToListAsync(ct);

            // This diagnostic logging runs at Information level on every build, once per door
            // block, and later once per grant and once per schedule.
            foreach (var s in spans)
                _logger.LogInformation("DoorSpan | Day={Day} | {Start}-{End} | Mode={Mode}", s.DayOfWeek, s.StartMin, s.EndMin, s.TimeSpanState);

            // A door time zone without active blocks yields no schedules, which in turn gives
            // non-master credentials an empty schedule list.
            if (!spans.Any())
                return new List<LockScheduleDTO>();

            // User grant windows (UserTimeSpan minute grid) per day; union over the door's APG assignments.
            var userGrants = new Dictionary<DayOfWeek, List<(int StartMin, int EndMin)>>();
            if (door is not null)
            {
                _logger.LogInformation("Door InsideReaderId={ReaderId} ExternalDeviceId={DevId}", door.InsideReaderId, door.ExternalDeviceId);
                // Zone 0 is excluded and only spans with state 1 count as grants. Grants from all
                // zones are pooled per day, so the result is the union for the whole door, not the
                // grants of any single user.
                var userTimeZoneIds = await db.APGReaderAssignments
                    .Where(a => a.ReaderId == door.InsideReaderId && a.UserTimeZoneId != 0 && !a.AccessPrivilegeGroup.Disabled)
                    .Select(a => a.UserTimeZoneId).Distinct().ToListAsync(ct);
                if (userTimeZoneIds.Any())
                {
                    var tzSpans = await db.UserTimeSpans.FilterSoftDeleted()
                        .Where(s => userTimeZoneIds.Contains(s.TimeZoneId) && s.TimeSpanStateVal == (int)UserTimeZoneMode.Allowed)
                        .Select(s => new
                        {
                            DayOfWeek = (DayOfWeek)s.DayOfWeekVal,
                            StartMin = s.StartTime.Hour * 60 + s.StartTime.Minute,
                            EndMin = s.StopTime.Hour * 60 + s.StopTime.Minute
                        })
                        .ToListAsync(ct);
                    foreach (var t in tzSpans)
                    {
                        if (!userGrants.ContainsKey(t.DayOfWeek)) userGrants[t.DayOfWeek] = new List<(int, int)>();
                        userGrants[t.DayOfWeek].Add((t.StartMin, t.EndMin));
                    }
                }
                foreach (var kvp in userGrants)
                    foreach (var x in kvp.Value)
                        _logger.LogInformation("UserSpan | Day={Day} | {Start}-{End}", kvp.Key, x.StartMin, x.EndMin);
            }

            // Rows (window, PassageMode, day); the window end is exclusive.
            var rows = new List<(int StartMin, int EndMin, PassageModes PassageMode, DayOfWeek DayOfWeek)>();
            foreach (var seg in spans)
            {
                var mode = DormaRules.ToPassageMode(seg.TimeSpanState);
                // LockAll blocks do not depend on user grants and are kept whole; adding one turns
                // the inclusive end into the exclusive end the rows use, so 0-1439 becomes 0-1440.
                if (seg.TimeSpanState == DoorTimeZoneMode.Lockdown)
                {
                    rows.Add((seg.StartMin, seg.EndMin + 1, mode, seg.DayOfWeek));
                    continue;
                }
                // Any other block on a day without a grant is dropped completely.
                if (!userGrants.TryGetValue(seg.DayOfWeek, out var grants) || !grants.Any()) continue;
                // Each grant is clipped to the block, and its start and exclusive end become cut
                // points. A grant that does not overlap the block gives s greater than e and adds
                // nothing.
                var boundaries = new SortedSet<int>();
                foreach (var (gs, ge) in grants)
                {
                    var s = Math.Max(gs, seg.StartMin);
                    var e = Math.Min(ge, seg.EndMin);
                    if (s > e) continue;
                    boundaries.Add(s);
                    boundaries.Add(e + 1);
                }
                if (!boundaries.Any()) continue;
                var pts = boundaries.ToList();
                // Example: block 480-1020 with grants 420-720 and 780-1080 gives cut points 480,
                // 721, 780 and 1021. Pieces 480-720 and 780-1020 lie inside a grant and become
                // rows 480-721 and 780-1021, while the gap 721-779 lies in no grant and is
                // skipped.
                for (int i = 0; i < pts.Count - 1; i++)
                {
                    var segStart = pts[i];
                    var segEndInclusive = pts[i + 1] - 1;
                    if (segStart > segEndInclusive) continue;
                    // Each piece must fit inside a single grant. Overlapping grants 480-600 and
                    // 540-720 on block 480-720 give cut points 480, 540, 601 and 721, so three
                    // adjacent rows result and they stay separate schedules.
                    if (!grants.Any(g => g.StartMin <= segStart && g.EndMin >= segEndInclusive)) continue;
                    rows.Add((segStart, pts[i + 1], mode, seg.DayOfWeek));
                }
            }

            // 15-schedule cap.
            const int maxSchedules = 15;
            // The grouping ignores the day, so the same window and mode on several days become one
            // schedule with several day flags. Ordering by start, then end, fixes which number
            // each window gets.
            var buckets = rows
                .GroupBy(r => new { r.StartMin, r.EndMin, r.PassageMode })
                .OrderBy(g => g.Key.StartMin)
                .ThenBy(g => g.Key.EndMin)
                .ToList();

            var schedules = new List<LockScheduleDTO>();
            int scheduleNumber = 1;
            foreach (var bucket in buckets)
            {
                // Buckets after the fifteenth are dropped together with all the days they carried;
                // the numbers kept run from 1 upward without gaps.
                if (scheduleNumber > maxSchedules) break;
                var s = new LockScheduleDTO
                {
                    Number = scheduleNumber++,
                    StartTotalMinutes = bucket.Key.StartMin,
                    EndTotalMinutes = bucket.Key.EndMin,
                    PassageMode = bucket.Key.PassageMode
                };
                foreach (var row in bucket)
                    DormaRules.SetDayFlag(s, row.DayOfWeek);
                schedules.Add(s);
            }

            foreach (var s in schedules)
                _logger.LogInformation("Schedule #{Number} | {Start}-{End} | PassageMode={Mode} | Mon={Mon} Tue={Tue} Wed={Wed} Thu={Thu} Fri={Fri} Sat={Sat} Sun={Sun}",
                    s.Number, s.StartTotalMinutes, s.EndTotalMinutes, s.PassageMode, s.Monday, s.Tuesday, s.Wednesday, s.Thursday, s.Friday, s.Saturday, s.Sunday);

            return schedules;
        }

        public async Task<LockCredentialDTO> BuildSingleCredentialAsync(
            Guid tenantId,
            int cardId,
            List<int> accessScheduleNumbers,
            CancellationToken ct)
        {
            var db = await _dbLocator.LocateDatabase(tenantId);
            try
            {
                // No master credential id is passed, so this path never produces Type 5; the
                // door's master card gets Type 0 or 2 from its owner's flags.
                return await BuildSingleCredentialInternalAsync(db, cardId, accessScheduleNumbers, null, ct);
            }
            finally
            {
                db?.Dispose();
            }
        }

        /// <summary>
        /// Builds the credential for one card. Returns null when the card or its user is missing,
        /// disabled or expired, when a standard credential has no schedules, or when the card
        /// cannot be encoded.
        /// </summary>
        public async Task<LockCredentialDTO> BuildSingleCredentialInternalAsync(
            MainDatabaseContext db,
            int cardId,
            List<int> accessScheduleNumbers,
            int? masterCredentialId,
            CancellationToken ct)
        {
            // The card must be live and enabled; a card whose user is missing is treated like a
            // missing card.
            var card = await db.Cards
                .Include(c => c.User)
                .FirstOrDefaultAsync(c => c.Id == cardId && c.DeletedOn == null && !c.Disabled, ct);
            if (card == null || card.User == null)
                return null;

            var user = card.User;
            if (user.Disabled)
                return null;
            // Expiry is compared in UTC, and a user expiring exactly now counts as expired, in
            // line with the strict greater-than in the full build's user filter.
            if (user.ExpiresOn.HasValue && user.ExpiresOn.Value <= DateTime.UtcNow)
                return null;

            // 5 = temporary master, 0 = master, 2 = standard
            int type;
            // The master-credential match wins over the user's flags, so a supervisor's card that
            // is also the master credential becomes Type 5.
            if (masterCredentialId.HasValue && card.Id == masterCredentialId.Value)
                type = 5;
            else if (user.IsMaster || user.IsSupervisor)
                type = 0;
            else
                type = 2;

            // Only standard credentials need schedules; Types 0 and 5 ignore the supplied list and
            // get schedule 16.
            if (type == 2 && (accessScheduleNumbers == null || !accessScheduleNumbers.Any()))
                return null;

            var hex = ToCredentialHex(card);
            if (hex == null)
                return null;

            // Lockdown access goes to the temporary master and to security users, so a Type 0
            // master without IsSecurity does not get it, the same rule as in the full build.
            return new LockCredentialDTO
            {
                Id = card.Id,
                Hex = hex,
                Type = type,
                ValidFrom = user.StartedOn ?? DateTime.MinValue,
                ValidTo = user.ExpiresOn ?? new DateTime(2099, 12, 31, 23, 59, 59, DateTimeKind.Utc),
                LockdownAccess = type == 5 || user.IsSecurity,
                AccessSchedules = type != 2 ? new List<int> { 16 } : accessScheduleNumbers
            };
        }
    }
}
