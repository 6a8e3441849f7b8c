/*
 * Tracks, per tenant, whether firmware updates are enabled by a time-based password and for how
 * long. It also keeps which time step was last accepted and how many wrong passwords have been
 * entered. All state sits in one dictionary guarded by one lock, and every public method takes
 * that lock. Reads go through GetLiveState, which clears an expiry or lockout once its time has
 * passed. Whether a code is right is decided by the caller, which reports the outcome through
 * Enable, Extend or RecordFailedAttempt.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.Controllers.Gen1.CommServer;

/// <summary>
/// Per tenant state of the time based password that enables firmware updates.
/// </summary>
/// <remarks>
/// State is kept in memory, so it is lost when the instance restarts and the password must be typed in
/// again. Methods take the tenant explicitly rather than resolving it from scope.
/// </remarks>
public class FirmwareUpdateUnlock
{
    /// <summary>
    /// The source of the current time for every expiry and lockout comparison.
    /// </summary>
    private readonly ITimeProvider _timeProvider;
    private readonly object _lock = new();
    private readonly Dictionary<Guid, TenantState> _states = new();

    /// <summary>
    /// How long a successful password keeps updates enabled.
    /// </summary>
    public static TimeSpan Period { get; } = TimeSpan.FromHours(1);

    /// <summary>
    /// The most updates may ever be enabled by one password, however often it is extended.
    /// </summary>
    public static TimeSpan MaxPeriod { get; } = TimeSpan.FromHours(3);

    /// <summary>
    /// Failed attempts, per tenant, before entering passwords for that tenant is briefly refused.
    /// </summary>
    public static int MaxFailedAttempts { get; } = 5;

    /// <summary>
    /// How long a tenant is refused passwords once it has run out of failed attempts.
    /// </summary>
    public static TimeSpan LockoutPeriod { get; } = TimeSpan.FromMinutes(15);

    /// <summary>
    /// A null field means not set: no window open, no lockout, or no step accepted yet.
    /// </summary>
    private class TenantState
    {
        public DateTime? EnabledUtc { get; set; }
        public DateTime? ExpiresUtc { get; set; }
        public int FailedAttempts { get; set; }
        public DateTime? LockedOutUntilUtc { get; set; }

        /// <summary>
        /// The most recent time step a password was accepted for.
        /// </summary>
        public long? LastTimeStep { get; set; }
    }

    public FirmwareUpdateUnlock(ITimeProvider timeProvider)
    {
        _timeProvider = timeProvider;
    }

    /// <summary>
    /// When the tenant's updates stop being enabled, or null if they are not.
    /// </summary>
    public DateTime? GetExpiry(Guid tenantId)
    {
        lock (_lock)
        {
            return GetLiveState(tenantId)?.ExpiresUtc;
        }
    }

    public bool IsActive(Guid tenantId) => GetExpiry(tenantId).HasValue;

    /// <summary>
    /// Whether a valid password would still add time - not merely whether there is a window open, because
    /// a window that has reached the most that one password may ever buy adds nothing.
    /// </summary>
    public bool CanExtend(Guid tenantId)
    {
        lock (_lock)
        {
            var state = GetLiveState(tenantId);

            // Example: a window enabled at 10:00 and extended to 13:00 has its cap at 10:00 plus 3
            // hours, which is 13:00, so no more time can be bought and this returns false.
            return state?.ExpiresUtc is DateTime expiresUtc && expiresUtc < state.EnabledUtc + MaxPeriod;
        }
    }

    /// <summary>
    /// When the tenant's password entry is unlocked again, while a lockout is in effect.
    /// </summary>
    public DateTime? GetLockoutEnd(Guid tenantId)
    {
        lock (_lock)
        {
            return GetLiveState(tenantId)?.LockedOutUntilUtc;
        }
    }

    public int GetAttemptsLeft(Guid tenantId)
    {
        lock (_lock)
        {
            // A lockout resets the count to 0, so this reports the full 5 again once a lockout
            // starts.
            return MaxFailedAttempts - (GetLiveState(tenantId)?.FailedAttempts ?? 0);
        }
    }

    /// <summary>
    /// Whether a time step is one a password may not be accepted for again: anything at or before the
    /// latest accepted one is used.
    /// </summary>
    public bool IsCodeUsed(Guid tenantId, long timeStep)
    {
        lock (_lock)
        {
            var last = GetLiveState(tenantId)?.LastTimeStep;

            // Refuses the accepted step and every earlier one; after step 100, both 100 and 99
            // count as used.
            return last.HasValue && timeStep <= last.Value;
        }
    }

    /// <summary>
    /// Enables the tenant's updates for <see cref="Period"/> from now, restarting the clock rather than
    /// adding to whatever is left.
    /// </summary>
    public DateTime Enable(Guid tenantId, long timeStep)
    {
        lock (_lock)
        {
            var state = GetOrCreateState(tenantId);

            // Starting from now also moves the cap that Extend and CanExtend measure from
            // EnabledUtc. Enabled at 10:00, the window expires at 11:00 and is capped at 13:00.
            state.EnabledUtc = _timeProvider.UtcNow();
            state.ExpiresUtc = state.EnabledUtc + Period;
            state.LastTimeStep = timeStep;
            // A correct password clears earlier failures, but an active lockout is left in place.
            state.FailedAttempts = 0;

            return state.ExpiresUtc.Value;
        }
    }

    /// <summary>
    /// Adds another <see cref="Period"/> onto a window that is still open, up to <see cref="MaxPeriod"/>
    /// from the password that opened it.
    /// </summary>
    public DateTime? Extend(Guid tenantId)
    {
        lock (_lock)
        {
            var state = GetLiveState(tenantId);

            // A lapsed or disabled window is not reopened; null tells the caller that nothing was
            // added.
            if (state?.ExpiresUtc is null)
                return null;

            // EnabledUtc is set whenever ExpiresUtc is, because Enable sets both together. With
            // the window enabled at 10:00, the expiry goes from 11:00 to 12:00, then to 13:00, and
            // then stays at 13:00, since 14:00 is past the cap.
            var cap = state.EnabledUtc!.Value + MaxPeriod;
            var expires = state.ExpiresUtc.Value + Period;

            state.ExpiresUtc = expires < cap ? expires : cap;

            return state.ExpiresUtc;
        }
    }

    public bool Disable(Guid tenantId)
    {
        lock (_lock)
        {
            var state = GetLiveState(tenantId);

            if (state?.ExpiresUtc is null)
                return false;

            // Only the expiry is cleared; the last accepted time step stays, so the same code
            // still cannot reopen the window.
            state.ExpiresUtc = null;

            return true;
        }
    }

    /// <summary>
    /// Records a wrong password. Returns true once the tenant has exhausted its attempts and has been
    /// locked out for <see cref="LockoutPeriod"/>.
    /// </summary>
    public bool RecordFailedAttempt(Guid tenantId)
    {
        lock (_lock)
        {
            var state = GetOrCreateState(tenantId);

            // The fifth wrong password reaches MaxFailedAttempts: the counter goes back to 0 and a
            // 15-minute lockout starts from now.
            if (++state.FailedAttempts < MaxFailedAttempts)
                return false;

            state.FailedAttempts = 0;
            state.LockedOutUntilUtc = _timeProvider.UtcNow() + LockoutPeriod;

            return true;
        }
    }

    /// <summary>
    /// The tenant's state, with anything lapsing since it was last looked at forgotten. Callers hold
    /// the lock.
    /// </summary>
    private TenantState GetLiveState(Guid tenantId)
    {
        if (!_states.TryGetValue(tenantId, out var state))
            return null;

        var now = _timeProvider.UtcNow();

        // Lifted comparisons are false when the value is null, so fields that are not set are left
        // as they are.
        if (state.ExpiresUtc <= now)
            state.ExpiresUtc = null;

        if (state.LockedOutUntilUtc <= now)
            state.LockedOutUntilUtc = null;

        return state;
    }

    /// <summary>
    /// Callers hold the lock.
    /// </summary>
    private TenantState GetOrCreateState(Guid tenantId)
    {
        var state = GetLiveState(tenantId);

        if (state is null)
        {
            state = new TenantState();
            // State is created only on a write; reads for an unknown tenant return null without
            // adding an entry.
            _states[tenantId] = state;
        }

        return state;
    }
}
