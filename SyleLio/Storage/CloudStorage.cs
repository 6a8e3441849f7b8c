/*
 * Stores uploaded files as cloud blobs through the cloud storage service, keyed by tenant and
 * upload type. Maps, notification images and notification sounds are checked or uploaded directly
 * under fixed Uploads/ blob paths. Profile pictures also go through the shared
 * UserProfilePictureIndex: saves and deletes update it, and existence and timestamp queries read
 * it instead of asking the cloud for each blob. The session overloads only pass the session's
 * tenant id on to the Guid overloads.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Storage.Models;

namespace ProtectorNet.Storage;

public class CloudStorage : IFileStorage
{
    private readonly ICloudStorageService _cloudStorageService;
    /// <summary>
    /// Shared per-tenant cache of profile picture blob names and last modified times, which must be
    /// kept in step with every profile picture upload and delete made here.
    /// </summary>
    private readonly UserProfilePictureIndex _profilePictureIndex;
    private readonly ILogger<IFileStorage> _logger;

    public CloudStorage(ICloudStorageService cloudStorageService, UserProfilePictureIndex profilePictureIndex, ILogger<IFileStorage> logger)
    {
        _cloudStorageService = cloudStorageService;
        _profilePictureIndex = profilePictureIndex;
        _logger = logger;
    }

    public Task DeleteFileAsync(string filePath, IAdminSession session, UploadType uploadType, string id)
    {
        return DeleteFileAsync(filePath, session.TenantId, uploadType, id);
    }

    /// <summary>
    /// The index is only changed after the delete call returns, so a delete that throws leaves it
    /// unchanged. RemovePictures matches by ordinal prefix, so a filePath such as
    /// Uploads/UserProfilePictures/{tenant}/{user}/ would drop every picture of that user from the
    /// index.
    /// </summary>
    public async Task DeleteFileAsync(string filePath, Guid tenantId, UploadType uploadType, string id)
    {
        await _cloudStorageService.DeletePhotoAsync(filePath);

        if (uploadType == UploadType.UserProfilePicture)
            _profilePictureIndex.RemovePictures(tenantId, filePath);
    }

    /// <summary>
    /// Answers from the index alone, without waiting. Before the tenant's first listing completes
    /// it returns null and starts a listing in the background. It also returns null when the blob
    /// is known to be absent.
    /// </summary>
    public Task<long?> GetProfilePictureTicksAsync(Guid tenantId, string userId, string fileName)
    {
        var blobName = UserProfilePictureIndex.GetBlobName(tenantId, userId, fileName);

        return Task.FromResult(_profilePictureIndex.TryGetLoadedLastModified(tenantId, blobName, out var lastModified)
            ? lastModified?.UtcTicks
            : null);
    }

    public async Task<BlobDto> GetFileAsync(string path)
    {
        return await _cloudStorageService.DownloadFileAsync(path);
    }

    /// <summary>
    /// Returns a /content/cloud/ path for an existing profile picture or map, or null when the file
    /// does not exist.
    /// </summary>
    public async Task<string?> GetFilePathAsync(IAdminSession session, string id, UploadType uploadType, string filePath)
    {
        var relativePath = "/content/cloud/";
        var cloudPath = "";
        if (uploadType == UploadType.UserProfilePicture)
        {
            cloudPath = UserProfilePictureIndex.GetBlobName(session.TenantId, id, filePath);

            // The server maintains a listing of all profile pictures for each tenant from the cloud,
            // so only do this path check in the following case when listing result is not available.
            var lastModified = await _profilePictureIndex.GetLastModifiedAsync(session.TenantId, cloudPath);
            // The first call for a tenant awaits a full listing. Later calls use the known
            // pictures, even while a refresh is running.
            if (lastModified is null) return null;

            return relativePath + cloudPath;
        }

        if (UploadType.Map == uploadType) cloudPath = $"Uploads/Maps/{session.TenantId}/{filePath}";

        var cloudFilePath = await _cloudStorageService.CheckFileExistAsync(cloudPath);
        if (cloudFilePath != null)
        {
            return relativePath + cloudFilePath;
        }

        return null;
    }

    /// <summary>
    /// Same lookup as the session overload, but the result is the bare blob name, or the path given
    /// by the cloud service, without the /content/cloud/ prefix.
    /// </summary>
    public async Task<string?> GetFilePathAsync(Guid tenantId, string id, UploadType uploadType, string filePath)
    {
        var relativePath = "/content/cloud/";
        var cloudPath = "";
        if (uploadType == UploadType.UserProfilePicture)
        {
            cloudPath = UserProfilePictureIndex.GetBlobName(tenantId, id, filePath);

            // The server maintains a listing of all profile pictures for each tenant from the cloud,
            // so only do this path check in the following case when listing result is not available.
            var lastModified = await _profilePictureIndex.GetLastModifiedAsync(tenantId, cloudPath);
            if (lastModified is null) return null;

            return cloudPath;
        }

        if (UploadType.Map == uploadType) cloudPath = $"Uploads/Maps/{tenantId}/{filePath}";

        var cloudFilePath = await _cloudStorageService.CheckFileExistAsync(cloudPath);
        if (cloudFilePath != null)
        {

            return cloudFilePath;
        }

        return null;
    }

    public Task<string?> SaveFileAsync(byte[] imageBytes, IAdminSession session, string id, UploadType uploadType,
        string filePath)
    {
        return SaveFileAsync(imageBytes, session.TenantId, id, uploadType, filePath);
    }

    /// <summary>
    /// The blob name depends on the type. Notification images go to
    /// Uploads/NotificationImages/{tenant}/{id}.png, maps under the given filePath, and profile
    /// pictures to GetBlobName(tenant, id, filePath). Images and maps return the service path with
    /// a content/cloud/ prefix, profile pictures return it without a prefix, and any other type
    /// uploads nothing and returns null.
    /// </summary>
    public async Task<string?> SaveFileAsync(byte[] imageBytes, Guid tenantId, string id, UploadType uploadType,
        string filePath)
    {
        if (UploadType.NotificationImage == uploadType)
        {
            using (var memoryStream = new MemoryStream(imageBytes))
            {
                var path =
                    await _cloudStorageService.UploadFileAsync(
                        $"Uploads/NotificationImages/{tenantId}/{id}" + ".png", memoryStream);
                return "content/cloud/" + path;
            }
        }

        if (UploadType.Map == uploadType)
        {
            using (var memoryStream = new MemoryStream(imageBytes))
            {
                var path =
                    await _cloudStorageService.UploadFileAsync(
                        $"Uploads/Maps/{tenantId}/{filePath}",
                        memoryStream);
                return "content/cloud/" + path;
            }
        }

        if (uploadType == UploadType.UserProfilePicture)
        {
            using (var memoryStream = new MemoryStream(imageBytes))
            {
                var path =
                    await _cloudStorageService.UploadFileAsync(
                        UserProfilePictureIndex.GetBlobName(tenantId, id, filePath),
                        memoryStream);

                // The index is updated only when the upload reported a path. The entry keeps the
                // current local time as its last modified time until the next listing replaces it.
                if (path is not null) _profilePictureIndex.SetPicture(tenantId, UserProfilePictureIndex.GetBlobName(tenantId, id, filePath));

                return path;
            }
        }

        return null;
    }

    /// <summary>
    /// Only notification sounds are handled, stored as
    /// Uploads/NotificationSounds/{tenant}/{id}.mp3. Every other type returns null without
    /// uploading.
    /// </summary>
    public async Task<string?> SaveFileAsync(byte[] file, IAdminSession session, string id, UploadType uploadType)
    {
        switch (uploadType)
        {
            case UploadType.NotificationSound:
                using (var memoryStream = new MemoryStream(file))
                {
                    var filePath =
                        await _cloudStorageService.UploadFileAsync(
                            $"Uploads/NotificationSounds/{session.TenantId}/{id}" + ".mp3",
                            memoryStream);
                    return "content/cloud/" + filePath;
                }
            default:
                return null;
        }
    }

}
