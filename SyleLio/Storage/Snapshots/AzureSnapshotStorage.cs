/*
 * Stores snapshot images as PNG blobs in a single Azure Blob Storage container. Camera thumbnails
 * go under Snapshots/{tenant}/Thumbnails and all other snapshot types under
 * Snapshots/{tenant}/Notification. Missing configuration does not stop construction: the container
 * client stays null, and every operation then throws through GetContainerClient.
 */
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Microsoft.Extensions.Logging;
using ProtectorNet.Config.Abstract;

namespace ProtectorNet.Storage.Snapshots;

public class AzureSnapshotStorage : ISnapshotStorage
{
    private readonly BlobContainerClient? _containerClient;
    private readonly ILogger<AzureSnapshotStorage> _logger;

    public AzureSnapshotStorage(CloudOptions cloudOptions, ILogger<AzureSnapshotStorage> logger)
    {
        _logger = logger;

        if (string.IsNullOrEmpty(cloudOptions.AzureStorageConnectionString) ||
            string.IsNullOrEmpty(cloudOptions.AzureStorageContainer))
        {
            _logger.LogError(
                "AzureStorageConnectionString or AzureStorageContainer is not configured. Snapshot storage is unavailable.");
            return;
        }

        _containerClient = new BlobServiceClient(cloudOptions.AzureStorageConnectionString)
            .GetBlobContainerClient(cloudOptions.AzureStorageContainer);
    }

    public async Task SaveAsync(Guid tenantId, SnapshotKey key, byte[] data)
    {
        var options = new BlobUploadOptions
        {
            HttpHeaders = new BlobHttpHeaders { ContentType = "image/png" }
        };

        var blobClient = GetContainerClient().GetBlobClient(GetBlobName(tenantId, key));
        await blobClient.UploadAsync(new BinaryData(data), options);
    }

    public async Task<byte[]?> ReadAsync(Guid tenantId, SnapshotKey key,
        CancellationToken cancellationToken = default)
    {
        // Only a missing blob maps to null; any other request failure propagates to the caller.
        try
        {
            var response = await GetContainerClient()
                .GetBlobClient(GetBlobName(tenantId, key))
                .DownloadContentAsync(cancellationToken);
            return response.Value.Content.ToArray();
        }
        catch (RequestFailedException ex) when (ex.ErrorCode == BlobErrorCode.BlobNotFound)
        {
            return null;
        }
    }

    /// <summary>
    /// DeleteIfExistsAsync makes deleting an absent snapshot a no-op rather than an error.
    /// </summary>
    public async Task DeleteAsync(Guid tenantId, SnapshotKey key) =>
        await GetContainerClient().GetBlobClient(GetBlobName(tenantId, key)).DeleteIfExistsAsync();

    /// <summary>
    /// Sums the reported lengths of every blob under the tenant's Snapshots prefix, thumbnails and
    /// notification snapshots alike, and counts a blob with no length as zero. Each call pages
    /// through the whole listing.
    /// </summary>
    public async Task<long> GetTenantUsageAsync(Guid tenantId, CancellationToken cancellationToken = default)
    {
        long total = 0;
        await foreach (var blob in GetContainerClient().GetBlobsAsync(
                           prefix: $"Snapshots/{tenantId}/", cancellationToken: cancellationToken))
            total += blob.Properties.ContentLength ?? 0;
        return total;
    }

    private BlobContainerClient GetContainerClient() => _containerClient ??
                                                        throw new InvalidOperationException(
                                                            "Azure snapshot storage is not configured. Set Cloud:AzureStorageConnectionString and Cloud:AzureStorageContainer.");

    /// <summary>
    /// A CameraThumbnail key with id 42 for tenant T gives Snapshots/T/Thumbnails/42.png; any other
    /// type goes to the Notification folder.
    /// </summary>
    private static string GetBlobName(Guid tenantId, SnapshotKey key) => key.Type switch
    {
        SnapshotType.CameraThumbnail => $"Snapshots/{tenantId}/Thumbnails/{key.Id}.png",
        _ => $"Snapshots/{tenantId}/Notification/{key.Id}.png"
    };
}
