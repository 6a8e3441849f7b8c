/*
 * Stores uploaded files on the local disk, in one folder per tenant and upload type as given by
 * the path locator. File names passed in for lookups, deletes and profile picture or map writes
 * are first resolved through GetPathInside, which refuses names that would land outside that
 * folder. Lookups return a /content/Uploads/ style path or a full disk path, depending on the
 * overload. The session overloads forward the session's tenant id.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Storage.Models;

namespace ProtectorNet.Storage;

public class LocalStorage : IFileStorage
{
    private readonly IPathLocator _pathLocator;
    /// <summary>
    /// Prefix for the paths that the session lookup returns; the upload type's folder name and, for
    /// a non-empty tenant, the tenant id are appended to it.
    /// </summary>
    private readonly string relativePath = "/content/Uploads/";

    public LocalStorage(IPathLocator pathLocator)
    {
        _pathLocator = pathLocator;
    }

    public Task DeleteFileAsync(string filePath, IAdminSession session, UploadType uploadtype, string id)
    {
        return DeleteFileAsync(filePath, session.TenantId, uploadtype, id);
    }

    /// <summary>
    /// Resolves id, not filePath, inside the tenant's upload folder and deletes that file if it
    /// exists. A missing folder, a name that escapes the folder or a missing file all end quietly.
    /// Any exception from the delete is swallowed, so callers never see a failure.
    /// </summary>
    public async Task DeleteFileAsync(string filePath, Guid tenantId, UploadType uploadType,
        string id)
    {
        var outputDir = _pathLocator.GetUploadPath(tenantId, uploadType);
        if(Directory.Exists(outputDir) == false) return;
        var outputPath = GetPathInside(outputDir, id);
        if (outputPath is null) return;
        try
        {

            if (File.Exists(outputPath)) System.IO.File.Delete(outputPath);
        }
        catch
        {
           
        }
    }

    /// <summary>
    /// Takes a full disk path, such as one returned by the Guid GetFilePathAsync overload, or a path
    /// relative to the upload folder, such as the one /content/cloud/ is asked for. It reads the
    /// whole file into memory and stamps it with its last write time in UTC ticks, or returns null
    /// when the file is missing or lies outside the upload folder.
    /// </summary>
    public async Task<BlobDto?> GetFileAsync(string filePath)
    {
        filePath = GetPathInside(_pathLocator.UploadPath, filePath);
        if (filePath is null || File.Exists(filePath) == false) return null;

        var bytes = await File.ReadAllBytesAsync(filePath);
        var memoryStream = new MemoryStream(bytes);


        return new()
        {
            Ticks = File.GetLastWriteTimeUtc(filePath).Ticks,
            Content = memoryStream
        };
    }

    /// <summary>
    /// Looks fileName up directly in the tenant's profile picture folder, so userId does not affect
    /// the result. Returns null for a name outside the folder or a missing file.
    /// </summary>
    public Task<long?> GetProfilePictureTicksAsync(Guid tenantId, string userId, string fileName)
    {
        var path = GetPathInside(_pathLocator.GetUploadPath(tenantId, UploadType.UserProfilePicture), fileName);

        return Task.FromResult<long?>(path is null || !File.Exists(path) ? null : File.GetLastWriteTimeUtc(path).Ticks);
    }

    /// <summary>
    /// Builds the returned path from the upload type's folder and the tenant, but checks existence
    /// on disk in the path locator's folder. Upload types not listed get no type folder. Returns
    /// null when the name escapes the folder or no file exists.
    /// </summary>
    public async Task<string?> GetFilePathAsync(IAdminSession session, string id, UploadType uploadType,
        string filePath)
    {
        var returnPath = relativePath;
        if (uploadType == UploadType.UserProfilePicture)
        {
            returnPath = returnPath + "UserProfilePictures/";
        }
        else if (uploadType == UploadType.Map)
        {
            returnPath = returnPath + "Maps/";
        }
        else if (uploadType == UploadType.NotificationSound)
        {
            returnPath = returnPath + "NotificationSounds/";
        }
        else if (uploadType == UploadType.NotificationImage)
        {
            returnPath = returnPath + "NotificationImages/";
            
        }

        
        if (session.TenantId != Guid.Empty)
            returnPath = returnPath + session.TenantId + "//";
        
        var imageDir =
            _pathLocator.GetUploadPath(session.TenantId, uploadType);

        var imagePath = GetPathInside(imageDir, filePath);
        if (imagePath is not null && File.Exists(imagePath)) return returnPath + filePath;

        return null;
    }

    /// <summary>
    /// Same existence check as the session overload, but on success it returns the full disk path,
    /// which suits GetFileAsync rather than a web path.
    /// </summary>
    public async Task<string?> GetFilePathAsync(Guid tenantId, string id, UploadType uploadType,
        string filePath)
    {
        var returnPath = relativePath;
        if (uploadType == UploadType.UserProfilePicture)
        {
            returnPath = returnPath + "UserProfilePictures/";
        }
        else if (uploadType == UploadType.Map)
        {
            returnPath = returnPath + "Maps/";
        }
        else if (uploadType == UploadType.NotificationSound)
        {
            returnPath = returnPath + "NotificationSounds/";
            
        }
        else if (uploadType == UploadType.NotificationImage)
        {
            returnPath = returnPath + "NotificationImages/";
        }

        
        if (tenantId != Guid.Empty)
            returnPath = returnPath + tenantId + "//";
        
        var imageDir =
            _pathLocator.GetUploadPath(tenantId, uploadType);

        var imagePath = GetPathInside(imageDir, filePath);
        if (imagePath is not null && File.Exists(imagePath)) return Path.Combine(imageDir, filePath);

        return null;
    }

    public Task<string> SaveFileAsync(byte[] imageBytes, IAdminSession session, string id, UploadType uploadType,
        string filePath)
    {
        return SaveFileAsync(imageBytes, session.TenantId, id, uploadType, filePath);
    }

    /// <summary>
    /// Creates the upload folder when needed. Profile pictures and maps are written under filePath
    /// and throw ArgumentException when it resolves outside the folder. Notification images are
    /// written as {id}.png. Any other type writes nothing and returns id. File.WriteAllBytesAsync
    /// replaces an existing file of the same name.
    /// </summary>
    public async Task<string> SaveFileAsync(byte[] imageBytes, Guid tenantId, string id,
        UploadType uploadType, string filePath)
    {
        var returnPath = "";
        if (uploadType == UploadType.UserProfilePicture)
        {
            returnPath = relativePath + "/UserProfilePictures/";
        }
        else if (UploadType.Map == uploadType)
        {
            returnPath = relativePath + "/Maps/";
        }
        else if (UploadType.NotificationImage == uploadType)
        {

            returnPath = relativePath + "/NotificationImages/";
        }
        if (tenantId != Guid.Empty)
            returnPath = returnPath + tenantId + "/";
        
        var outputDir =
            _pathLocator.GetUploadPath(tenantId, uploadType);

        if (Directory.Exists(outputDir) == false) Directory.CreateDirectory(outputDir);

        if (uploadType == UploadType.UserProfilePicture)
        {
            var outputPath = GetPathInside(outputDir, filePath) ??
                             throw new ArgumentException("The file name must stay inside the upload folder.", nameof(filePath));
            await File.WriteAllBytesAsync(outputPath, imageBytes);
            return returnPath + filePath;
        }

        if (UploadType.Map == uploadType)
        {
            var outputPath = GetPathInside(outputDir, filePath) ??
                             throw new ArgumentException("The file name must stay inside the upload folder.", nameof(filePath));
            await File.WriteAllBytesAsync(outputPath, imageBytes);
            return returnPath + filePath;
        }
        else if (UploadType.NotificationImage == uploadType)
        {
            if(Directory.Exists(outputDir) == false) Directory.CreateDirectory(outputDir);
            var outputPath = Path.Combine(outputDir, id + ".png");
            await File.WriteAllBytesAsync(outputPath, imageBytes);

            return returnPath + id + ".png";
        }
        else
        {
            return id.ToString();
        }
    }

    /// <summary>
    /// Only notification sounds are written, as {id}.mp3 in the tenant's sound folder, replacing
    /// any existing file. The result is id for every type, whether or not anything was written.
    /// </summary>
    public async Task<string> SaveFileAsync(byte[] file, IAdminSession session, string id, UploadType uploadType)
    {
        if (UploadType.NotificationSound == uploadType) 
        {
            var tenantPath = "";
            if (session.TenantId != Guid.Empty)
                tenantPath = session.TenantId.ToString();
        
            var outputDir =
                _pathLocator.GetUploadPath(session.TenantId, UploadType.NotificationSound);

            if (Directory.Exists(outputDir) == false) Directory.CreateDirectory(outputDir);

            var outputPath = Path.Combine(outputDir, id + ".mp3");
            File.WriteAllBytes(outputPath, file);
        }

        return id;
    }

    /// <summary>
    /// Returns the full path of fileName inside baseDir, or null if it falls outside. A separator
    /// is appended so that a sibling folder with the same leading name does not count as inside.
    /// With baseDir /data/up, a.png gives /data/up/a.png, while ../x.png resolves to /data/x.png
    /// and /data/up2/x.png fails the /data/up/ prefix, so both give null.
    /// </summary>
    private static string? GetPathInside(string baseDir, string fileName)
    {
        var basePath = Path.GetFullPath(baseDir);
        var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
        var baseWithSeparator = Path.EndsInDirectorySeparator(basePath)
            ? basePath
            : basePath + Path.DirectorySeparatorChar;
        return fullPath.StartsWith(baseWithSeparator, StringComparison.Ordinal) ? fullPath : null;
    }
}
