/*
 * Stores snapshot PNGs on local disk, with one {id}.png file per key. Camera thumbnails go under
 * CameraSnapshotsPath/{tenant} and every other type under SnapshotsPath/{tenant}.
 */
using System.IO;
using ProtectorNet.Config.Abstract;

namespace ProtectorNet.Storage.Snapshots;

public class LocalSnapshotStorage : ISnapshotStorage
{
    private readonly IPathLocator _pathLocator;

    public LocalSnapshotStorage(IPathLocator pathLocator)
    {
        _pathLocator = pathLocator;
    }

    /// <summary>
    /// Creates the tenant folder on first save; an existing file with the same id is replaced.
    /// </summary>
    public async Task SaveAsync(Guid tenantId, SnapshotKey key, byte[] data)
    {
        var directory = GetDirectory(tenantId, key.Type);
        if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
        await File.WriteAllBytesAsync(GetPath(tenantId, key), data);
    }

    public async Task<byte[]?> ReadAsync(Guid tenantId, SnapshotKey key,
        CancellationToken cancellationToken = default)
    {
        var path = GetPath(tenantId, key);
        if (!File.Exists(path)) return null;

        return await File.ReadAllBytesAsync(path, cancellationToken);
    }

    public Task DeleteAsync(Guid tenantId, SnapshotKey key)
    {
        var path = GetPath(tenantId, key);
        if (File.Exists(path)) File.Delete(path);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Adds up the sizes of the .png files directly inside both tenant folders. Subfolders are not
    /// searched, and a missing folder counts as zero.
    /// </summary>
    public Task<long> GetTenantUsageAsync(Guid tenantId, CancellationToken cancellationToken = default)
    {
        long total = 0;
        var directories = new[]
        {
            Path.Combine(_pathLocator.SnapshotsPath, tenantId.ToString()),
            Path.Combine(_pathLocator.CameraSnapshotsPath, tenantId.ToString())
        };

        foreach (var directory in directories)
        {
            if (!Directory.Exists(directory)) continue;

            var info = new DirectoryInfo(directory);
            foreach (var file in info.EnumerateFiles("*.png"))
                total += file.Length;
        }

        return Task.FromResult(total);
    }

    /// <summary>
    /// A CameraThumbnail key for tenant T resolves to CameraSnapshotsPath/T; every other type
    /// resolves to SnapshotsPath/T.
    /// </summary>
    private string GetDirectory(Guid tenantId, SnapshotType type) => type switch
    {
        SnapshotType.CameraThumbnail => Path.Combine(_pathLocator.CameraSnapshotsPath, tenantId.ToString()),
        _ => Path.Combine(_pathLocator.SnapshotsPath, tenantId.ToString())
    };

    private string GetPath(Guid tenantId, SnapshotKey key) =>
        Path.Combine(GetDirectory(tenantId, key.Type), key.Id + ".png");
}
