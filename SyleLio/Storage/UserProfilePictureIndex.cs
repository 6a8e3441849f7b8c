/*
 * Keeps, per tenant, an in-memory map from profile picture blob name to last modified time, filled
 * by listing the tenant's blobs in the cloud. The first read for a tenant starts a listing. Later
 * reads answer from the known map while a refresh runs every 15 minutes, or 1 minute after a
 * failed listing. Only one listing runs per tenant at a time, and readers share its task. Saves
 * and deletes change the map at once and are also replayed onto a listing that was running, so
 * that listing cannot undo them.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.Storage;

public class UserProfilePictureIndex
{
    // List the cloud blobs from scratch every so often.
    private static readonly TimeSpan RefreshInterval = TimeSpan.FromMinutes(15);
    private static readonly TimeSpan FailedListingRetryInterval = TimeSpan.FromMinutes(1);

    private readonly ICloudStorageService _cloudStorageService;
    private readonly ITimeProvider _timeProvider;
    private readonly ILogger<UserProfilePictureIndex> _logger;
    private readonly ConcurrentDictionary<Guid, TenantPictures> _tenants = new();

    public UserProfilePictureIndex(ICloudStorageService cloudStorageService, ITimeProvider timeProvider,
        ILogger<UserProfilePictureIndex> logger)
    {
        _cloudStorageService = cloudStorageService;
        _timeProvider = timeProvider;
        _logger = logger;
    }

    /// <summary>
    /// With tenant T, user u1 and file p.png the result is Uploads/UserProfilePictures/T/u1/p.png,
    /// which is also the key used in the pictures map.
    /// </summary>
    public static string GetBlobName(Guid tenantId, string userId, string fileName) =>
        GetTenantPrefix(tenantId) + userId + "/" + fileName;

    /// <summary>
    /// Gets the last modified time for the blob in the server's knowledge first. If not available, lists
    /// the tenant's profile pictures, replacing the tenant's existing knowledge after the listing.
    /// </summary>
    public async Task<DateTimeOffset?> GetLastModifiedAsync(Guid tenantId, string blobName)
    {
        // GetPicturesStartingListing returns null only before a first listing has finished, and in
        // that case the listing task is always set, so there is always a task to await.
        var pictures = GetPicturesStartingListing(tenantId, out var listing) ??
                       await listing;
        return pictures.TryGetValue(blobName, out var lastModified) ? lastModified : null;
    }

    public bool TryGetLoadedLastModified(Guid tenantId, string blobName, out DateTimeOffset? lastModified)
    {
        // Never waits. If nothing is loaded yet, a listing is still started so that a later call
        // can succeed.
        var pictures = GetPicturesStartingListing(tenantId, out _);

        if (pictures is null)
        {
            lastModified = null;
            return false;
        }

        lastModified = pictures.TryGetValue(blobName, out var pictureLastModified) ? pictureLastModified : null;
        return true;
    }

    public void SetPicture(Guid tenantId, string blobName)
    {
        // Locally set the last modified time to approximately the upcoming cloud LMT. 
        var lastModified = new DateTimeOffset(_timeProvider.UtcNow().Ticks, TimeSpan.Zero);

        ApplyChange(tenantId, pictures => pictures[blobName] = lastModified);
    }

    public void RemovePictures(Guid tenantId, string blobPrefix) => ApplyChange(
        tenantId,
        pictures =>
        {
            // ConcurrentDictionary.Keys returns a snapshot, so removing entries inside this loop
            // does not disturb the enumeration. The prefix is compared ordinally, like the map's
            // keys.
            foreach (var blobName in pictures.Keys.Where(blobName => blobName.StartsWith(blobPrefix, StringComparison.Ordinal)))
                pictures.TryRemove(blobName, out _);
        });

    private static string GetTenantPrefix(Guid tenantId) => $"Uploads/UserProfilePictures/{tenantId}/";

    /// <summary>
    /// If the server does not know all the profile pictures for the given tenant, start a cloud
    /// blob listing if none has been started yet. Returns the picture state currently known and, when
    /// it is not available, a task that will replace it.
    /// </summary>
    private ConcurrentDictionary<string, DateTimeOffset>? GetPicturesStartingListing(Guid tenantId,
        out Task<ConcurrentDictionary<string, DateTimeOffset>> listing)
    {
        var tenant = _tenants.GetOrAdd(tenantId, _ => new TenantPictures());

        lock (tenant)
        {
            // A listing starts only when none is running and either nothing is loaded yet or
            // RefreshDue has passed. Otherwise concurrent callers reuse the running listing or the
            // known map.
            if (tenant.Listing is null && (tenant.Pictures is null || _timeProvider.UtcNow() >= tenant.RefreshDue))
                tenant.Listing = ListTenantAsync(tenantId, tenant);

            listing = tenant.Listing;
            return tenant.Pictures;
        }
    }

    /// <summary>
    /// Run a mutation to the tenant's pictures dictionary if one has been loaded, and remember the
    /// change around the end of a listing so that a listing, started before the change, cannot replace it.
    /// </summary>
    private void ApplyChange(Guid tenantId,  Action<ConcurrentDictionary<string, DateTimeOffset>> change)
    {
        // No tenant entry means nothing has been listed yet: there is nothing to update.
        if (!_tenants.TryGetValue(tenantId, out var tenant)) return;

        lock (tenant)
        {
            // The change is applied to the current map so readers see it at once. It is also
            // queued so it can be replayed onto a listing that may have read the cloud before the
            // change.
            if (tenant.Pictures is not null) change(tenant.Pictures);
            if (tenant.Listing is not null) tenant.ChangesDuringListing.Add(change);
        }
    }

    /// <summary>
    /// Replace the tenant's pictures dictionary with a fresh listing. <see cref="ApplyChange"/> calls that
    /// arrive during listing are replayed onto the fresh listing just before replacement.
    /// </summary>
    private async Task<ConcurrentDictionary<string, DateTimeOffset>> ListTenantAsync(Guid tenantId, TenantPictures tenant)
    {
        // Return to the caller first, so that the listing task is stored before this method clears it.
        await Task.Yield();

        ConcurrentDictionary<string, DateTimeOffset>? listed = null;
        var refreshAfter = RefreshInterval;

        try
        {
            var blobs = await _cloudStorageService.ListBlobsAsync(GetTenantPrefix(tenantId));
            listed = new ConcurrentDictionary<string, DateTimeOffset>(blobs, StringComparer.Ordinal);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "Failed to list user profile pictures for tenant {TenantId}, retrying in {RetryInterval}",
                tenantId, FailedListingRetryInterval);
            refreshAfter = FailedListingRetryInterval;
        }

        // The thread that called GetPicturesStartingListing can re-enter this lock, which is why
        // the earlier yield matters. Without it, a listing that finished synchronously would clear
        // Listing here before the caller stored the task.
        lock (tenant)
        {
            if (listed is not null)
            {
                // Replaying and swapping under the same lock as ApplyChange means no change can
                // fall between the replay and the new map becoming visible.
                foreach (var change in tenant.ChangesDuringListing) change(listed);
                tenant.Pictures = listed;
            }
            else
                // Listing failed: keep the known pictures, or start with an empty dictionary if none are known yet.
                tenant.Pictures ??= new ConcurrentDictionary<string, DateTimeOffset>(StringComparer.Ordinal);

            tenant.ChangesDuringListing.Clear();
            // The refresh interval is counted from the end of the listing, not from its start;
            // after a failure it is the shorter retry interval.
            tenant.RefreshDue = _timeProvider.UtcNow() + refreshAfter;
            tenant.Listing = null;

            return tenant.Pictures;
        }
    }

    /// <remarks>A tenant's state is read and updated under the tenant instance lock; the pictures
    /// dictionary is replaced at the end of each successful listing.</remarks>
    private sealed class TenantPictures
    {
        /// <summary>
        /// The blobs the server knows for the tenant: those found under the tenant's prefix by the last
        /// listing, plus the local changes made since.
        /// </summary>
        public ConcurrentDictionary<string, DateTimeOffset>? Pictures { get; set; }

        /// <summary>
        /// The time after which the next read starts a new listing. It is compared with
        /// ITimeProvider.UtcNow() and only matters once Pictures is set.
        /// </summary>
        public DateTime RefreshDue { get; set; }

        /// <summary>
        /// The task awaiting an ongoing listing if any.
        /// </summary>
        public Task<ConcurrentDictionary<string, DateTimeOffset>>? Listing { get; set; }

        /// <summary>
        /// The changes made while a listing is in progress, replayed onto the fresh listing before it
        /// replaces the current pictures dictionary.
        /// </summary>
        public List<Action<ConcurrentDictionary<string, DateTimeOffset>>> ChangesDuringListing { get; } = new();
    }
}
