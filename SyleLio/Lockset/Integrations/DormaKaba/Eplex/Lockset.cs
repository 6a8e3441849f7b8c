/*
 * Registers the Dorma lock integration with the dependency container and provides a descriptor
 * whose factories resolve the integration's ports from the service provider they are given.
 * DormaRules prepares a lock's settings. It renumbers schedules from 1, cuts holidays and
 * credentials to fixed limits, and checks credentials for a single master, unique values and ID
 * length. It also maps database door modes and battery integers to the integration's enums.
 * DormaScheduleResolver reads a user's active time spans through the EF Core context and returns
 * the numbers of the lock schedules those spans fully cover.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Commands;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Abstract.Events;
using ProtectorNet.Lockset.Abstract.Gateways;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Htpp;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.StatusManager.Abstract;
using System.Linq;

namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex
{
    public sealed class DormaRegistration : ILocksetIntegrationRegistration
    {
        /// <summary>
        /// Key, Descriptor.Key and the key passed to MarkAllOffline are each built from the same
        /// literal, so renaming one means renaming all three.
        /// </summary>
        public IntegrationKey Key { get; } = IntegrationKey.From("Dorma");

        public LocksetIntegrationDescriptor Descriptor { get; } = new()
        {
            Key = IntegrationKey.From("Dorma"),
            Capabilities = new LocksetIntegrationCapabilities { RequiresExternalSite = true, SupportsGateways = true, MaxConcurrentLocksetsPerGateway = 5 },

            EventNormalizerFactory = sp => sp.GetRequiredService<ILocksetEventNormalizer>(),
            ConfigPortFactory = sp => sp.GetRequiredService<ILocksetConfigPort>(),
            GatewayPortFactory = sp => sp.GetRequiredService<ILocksetGatewayPort>(),
            ConfigApplyPortFactory = sp => sp.GetRequiredService<ILocksetConfigApplyPort>(),

            OnConfigUpdated = (sp, configId) =>
            {
                // A config update invalidates the session for that configId only, but then marks
                // every lockset of this integration offline, not just those of the changed
                // configuration.
                sp.GetRequiredService<DormaSessionManager>().Invalidate(configId);
                sp.GetRequiredService<LocksetIntegrationStatusStore>().MarkAllOffline(IntegrationKey.From("Dorma"));
            }
        };

        /// <summary>
        /// The factories in Descriptor only resolve services, so every port they ask for must be
        /// registered here or resolution throws.
        /// </summary>
        public void AddServices(IServiceCollection services)
        {
            services.AddSingleton<ILocksetEventNormalizer, DormaEventNormalizer>();
            services.AddSingleton<DormaStatusRequester>();
            // IStatusRequester is forwarded to the DormaStatusRequester singleton, so both service
            // types resolve to the same instance rather than two.
            services.AddSingleton<IStatusRequester>(sp => sp.GetRequiredService<DormaStatusRequester>());

            services.AddScoped<ILocksetConfigPort, DormaConfigPort>();
            services.AddScoped<ILocksetGatewayPort, DormaGatewayPort>();
            services.AddScoped<ILocksetConfigApplyPort, DormaConfigApplyPort>();
            services.AddScoped<ILocksetHashProvider, DormaHashProvider>();

            services.AddSingleton<DormaHttpClient>();
            services.AddSingleton<DormaSessionManager>();
            services.AddSingleton<IDormaEventSourceFactory, DormaEventSourceFactory>();

            services.AddSingleton<IIntegrationDoorCommandPort, ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.DormaDoorCommandPort>();

            services.AddScoped<DormaHashProvider>();
        }
    }

    public static class DormaRules
    {
        /// <summary>
        /// Normalize truncates to MaxCredentials while ValidateCredentials rejects any list above
        /// it, so both must keep using this one constant.
        /// </summary>
        public const int MaxCredentials = 10000;
        public const int MaxScheduleCount = 15;
        public const int Schedule24x7 = 16;
        public const int MaxHolidays = 32;
        public const long ForbiddenMasterId = 12345678L;

        /// <summary>
        /// Mutates the DTO in place. Three schedules numbered 4, 9, 2 become 1, 2, 3 in list order,
        /// and 40 holidays shrink to the first 32. Take keeps the earliest entries, so later ones
        /// are dropped without any error.
        /// </summary>
        public static void Normalize(LockSettingsDTO dto)
        {
            if (dto.LockSchedules.Count > MaxScheduleCount)
                dto.LockSchedules = dto.LockSchedules.Take(MaxScheduleCount).ToList();

            // Number değerlerini 1'den başlayarak sırala
            for (int i = 0; i < dto.LockSchedules.Count; i++)
                dto.LockSchedules[i].Number = i + 1;

            // Holiday limiti
            if (dto.LockHolidays.Count > MaxHolidays)
                dto.LockHolidays = dto.LockHolidays.Take(MaxHolidays).ToList();

            // Credential limiti
            if (dto.LockCredentials.Count > MaxCredentials)
                dto.LockCredentials = dto.LockCredentials.Take(MaxCredentials).ToList();
        }

        /// <summary>
        /// Returns at the first rule that fails, in this order: count, master count, master ID,
        /// duplicate IDs, duplicate hex, ID length. An empty list fails the master check. IDs 7 and
        /// 7 alongside one type 5 master give the uniqueness error.
        /// </summary>
        public static (bool ok, string? error) ValidateCredentials(IReadOnlyList<LockCredentialDTO> credentials)
        {
            if (credentials.Count > MaxCredentials)
                return (false, $"Maximum {MaxCredentials} credentials are supported. Received: {credentials.Count}");

            var masters = credentials.Where(c => c.Type == 5).ToList();
            if (masters.Count == 0)
                return (false, "Each lockset must have exactly one Master (type=5) credential.");
            if (masters.Count > 1)
                return (false, $"Only one Master is allowed. Found: {masters.Count}");
            if (masters[0].Id == ForbiddenMasterId)
                return (false, $"Master ID {ForbiddenMasterId} cannot be used.");

            // ID unique
            if (credentials.Select(c => c.Id).Distinct().Count() != credentials.Count)
                return (false, "Credential IDs must be unique.");

            // Hex unique (case-insensitive)
            if (credentials.Select(c => c.Hex).Distinct(StringComparer.OrdinalIgnoreCase).Count() != credentials.Count)
                return (false, "Credential HEX values must be unique.");

            // ID max 8 haneli
            foreach (var c in credentials)
                if (c.Id.ToString().Length > 8) return (false, $"Credential ID can be at most 8 digits. ID: {c.Id}");

            return (true, null);
        }

        /// <summary>Main DB DoorTimeZoneMode → Dorma PassageModes dönüşümü.</summary>
        public static PassageModes ToPassageMode(DoorTimeZoneMode state) => state switch
        {
            DoorTimeZoneMode.Unlock => PassageModes.Auto,
            DoorTimeZoneMode.UnlockWithFirstCardIn => PassageModes.FirstAuthorizedPassage,
            _ => PassageModes.None
        };

        /// <summary>Dorma battery int → <see cref="BatteryStatus"/> (SyleLio.Controllers).</summary>
        public static BatteryStatus ToBatteryStatus(int battery) => battery switch
        {
            1 => BatteryStatus.Low,
            2 => BatteryStatus.Normal,
            3 => BatteryStatus.Full,
            _ => BatteryStatus.Unknown
        };

        /// <summary>
        /// Gives minutes since midnight and drops seconds, so 09:30:45 becomes 570.
        /// </summary>
        public static int ToMinutes(DateTime dt) => dt.Hour * 60 + dt.Minute;

        /// <summary>
        /// Only ever sets a flag to true and never clears the others, so repeated calls add days to
        /// the same schedule.
        /// </summary>
        public static void SetDayFlag(LockScheduleDTO dto, DayOfWeek day)
        {
            if (day == DayOfWeek.Sunday) dto.Sunday = true;
            else if (day == DayOfWeek.Monday) dto.Monday = true;
            else if (day == DayOfWeek.Tuesday) dto.Tuesday = true;
            else if (day == DayOfWeek.Wednesday) dto.Wednesday = true;
            else if (day == DayOfWeek.Thursday) dto.Thursday = true;
            else if (day == DayOfWeek.Friday) dto.Friday = true;
            else if (day == DayOfWeek.Saturday) dto.Saturday = true;
        }
    }

    public sealed class DormaScheduleResolver
    {
        /// <summary>
        /// An empty schedule list returns null before the master or supervisor check runs. A
        /// missing or zero time zone returns every schedule number in list order, unsorted.
        /// Otherwise matches come back sorted, and the result is null when nothing matches or the
        /// user has no active spans.
        /// </summary>
        public async Task<List<int>?> ResolveAsync(
            MainDatabaseContext db,
            User user,
            int? userTimeZoneId,
            List<LockScheduleDTO> lockSchedules,
            CancellationToken ct)
        {
            if (!lockSchedules.Any()) return null;

            if (user.IsMaster || user.IsSupervisor)
                return new List<int>();                                                //sınırsız erişim

            if (userTimeZoneId == null || userTimeZoneId == 0)
                return lockSchedules.Select(s => s.Number).ToList();                  //her zaman buluyorsun

            // Soft-deleted and inactive spans are filtered out, and times become minutes inside
            // the query, the same way ToMinutes computes them.
            var userSpans = await db.UserTimeSpans
                .FilterSoftDeleted()
                .Where(s => s.TimeZoneId == userTimeZoneId.Value && s.TimeSpanStateVal == (int)UserTimeZoneMode.Allowed)
                .Select(s => new
                {
                    DayOfWeek = (DayOfWeek)s.DayOfWeekVal,
                    StartMin = s.StartTime.Hour * 60 + s.StartTime.Minute,
                    EndMin = s.StopTime.Hour * 60 + s.StopTime.Minute
                })
                .ToListAsync(ct);

            if (!userSpans.Any()) return null;

            var matched = new List<int>();
            foreach (var schedule in lockSchedules)
            {
                var scheduleDays = GetActiveDays(schedule);
                // One span must cover the whole schedule on one of the schedule's days, because
                // spans are not joined together. A span from 08:00 to 18:00 (480–1080) covers
                // 09:00–17:00 (540–1020) but not 07:00–12:00.
                bool covers = userSpans.Any(us =>
                    scheduleDays.Contains(us.DayOfWeek) &&
                    us.StartMin <= schedule.StartTotalMinutes &&
                    us.EndMin >= schedule.EndTotalMinutes - 1);   // 23:59 = 24:00-1

                if (covers) matched.Add(schedule.Number);
            }

            return matched.Any() ? matched.OrderBy(x => x).ToList() : null;
        }

        /// <summary>
        /// Days are listed from Monday through Sunday. A schedule with no flags yields an empty
        /// list, which no span can match.
        /// </summary>
        private static List<DayOfWeek> GetActiveDays(LockScheduleDTO schedule)
        {
            var days = new List<DayOfWeek>();
            if (schedule.Monday) days.Add(DayOfWeek.Monday);
            if (schedule.Tuesday) days.Add(DayOfWeek.Tuesday);
            if (schedule.Wednesday) days.Add(DayOfWeek.Wednesday);
            if (schedule.Thursday) days.Add(DayOfWeek.Thursday);
            if (schedule.Friday) days.Add(DayOfWeek.Friday);
            if (schedule.Saturday) days.Add(DayOfWeek.Saturday);
            if (schedule.Sunday) days.Add(DayOfWeek.Sunday);
            return days;
        }
    }
}
