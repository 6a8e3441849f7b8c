/*
 * Loads firmware images from one folder, fixed at construction, and caches them by file name. Get
 * maps a device type to its defined file name, and GetFile takes an override file name after
 * checking that it is a bare name; both go through Load. Load returns a cached image while
 * IsCurrent accepts it for the file on disk; otherwise it reads the file again under a single
 * lock. A file that has vanished drops its cached image, and a file that changes during the read
 * is refused rather than cached.
 */
using System;
using System.IO;
using System.Threading;
using System.Reflection;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;

namespace ProtectorNet.Controllers.Gen1.Firmware;

/// <summary>
/// Reads panel firmware from the firmware folder. An image is cached and read again once its file
/// has changed.
/// </summary>
public class FirmwareStore
{
    /// <summary>
    /// Keyed by bare file name, which is enough because Folder never changes after construction.
    /// </summary>
    private readonly ConcurrentDictionary<string, FirmwareImage> _cache = new();
    /// <summary>
    /// A single lock for all files, so at most one read from disk runs at a time.
    /// </summary>
    private readonly SemaphoreSlim _loadLock = new(1);
    private readonly ILogger<FirmwareStore> _log;

    public string Folder { get; }

    public FirmwareStore(ILogger<FirmwareStore> log, IPathLocator pathLocator, HexFileManagerConfig config)
    {
        _log = log;
        Folder = ResolveFolder(pathLocator, config);

        if (Directory.Exists(Folder))
            _log.LogInformation("Reading panel firmware from {Folder}", Folder);
        else
            _log.LogWarning("Panel firmware folder {Folder} does not exist; firmware updates will fail until it is created", Folder);
    }

    /// <summary>
    /// The file name of a device type's firmware, or null where none is defined for it.
    /// </summary>
    public static string GetFileName(FirmwareDeviceType type, FirmwareFileFormat format)
    {
        // The name comes from a Description attribute on the enum member; a member without one has
        // no file.
        var description = typeof(FirmwareDeviceType).GetField(type.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description;

        if (string.IsNullOrEmpty(description))
            return null;

        // Hex swaps the extension, so 'X.prbin' becomes 'X.hex'; every other format uses the
        // description unchanged.
        return format == FirmwareFileFormat.Hex ? Path.ChangeExtension(description, ".hex") : description;
    }

    /// <summary>
    /// The panel's own firmware for a device type.
    /// </summary>
    public Task<FirmwareImage> Get(FirmwareDeviceType type, FirmwareFileFormat format)
    {
        var fileName = GetFileName(type, format)
            ?? throw new FileNotFoundException($"No firmware file is defined for {type}");

        return Load(fileName);
    }

    /// <summary>
    /// A firmware named by an operator override. The name is only ever that of a file in the firmware
    /// folder - never a path into anywhere else - so nothing obtained this way can read outside it.
    /// </summary>
    public Task<FirmwareImage> GetFile(string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName) || fileName.IndexOfAny(new[] { '/', '\\' }) >= 0 || fileName != Path.GetFileName(fileName))
            throw new FileNotFoundException($"'{fileName}' is not a file name in the firmware folder");

        return Load(fileName);
    }

    private async Task<FirmwareImage> Load(string fileName)
    {
        var path = Path.Combine(Folder, fileName);
        var file = new FileInfo(path);

        // Fast path taken without the lock; IsCurrent decides from the file's state whether the
        // cached image can still be used.
        if (_cache.TryGetValue(fileName, out var cached) && cached.IsCurrent(file))
            return cached;

        await _loadLock.WaitAsync();

        try
        {
            // Refreshed because the file may have changed while waiting for the lock, and this
            // check then catches an image another caller has already reloaded.
            file.Refresh();

            if (_cache.TryGetValue(fileName, out cached) && cached.IsCurrent(file))
                return cached;

            if (!file.Exists)
            {
                if (_cache.TryRemove(fileName, out _))
                    _log.LogWarning("Firmware file {Path} was removed; dropped the cached image", path);

                throw new FileNotFoundException($"Firmware file {fileName} not found", path);
            }

            var data = await File.ReadAllBytesAsync(path);
            // A second FileInfo taken after the read. If the length or write time differs from
            // before, the bytes may mix two versions of the file, so nothing is cached.
            var after = new FileInfo(path);

            if (!after.Exists || after.Length != data.Length || after.LastWriteTimeUtc != file.LastWriteTimeUtc)
                throw new IOException($"Firmware file {path} changed while it was being read");

            var image = new FirmwareImage(path, data, file.LastWriteTimeUtc);

            _cache[fileName] = image;

            // At this point cached holds the image being replaced, if there was one, so the log
            // shows the old and new hashes side by side.
            _log.LogInformation("Loaded firmware {Path}: {Size} bytes, written {LastWriteTimeUtc:u}, SHA-256 {Sha256} (previous {PreviousSha256})", path, data.Length, image.LastWriteTimeUtc, image.Sha256, cached?.Sha256 ?? "none");

            return image;
        }
        finally
        {
            // Released in finally, so a missing or changing file does not leave every later load
            // waiting.
            _loadLock.Release();
        }
    }

    /// <summary>
    /// The configured firmware folder, under the web server path unless it is given as an absolute path.
    /// </summary>
    private static string ResolveFolder(IPathLocator pathLocator, HexFileManagerConfig config)
        => Path.Combine(pathLocator.WebServerPath, config.FirmwareFolder);
}
