/*
 * Wraps one blob container behind the cloud storage interface, covering uploads, downloads,
 * deletes, existence checks and prefix listings. The constructor reads the connection string and
 * container name once. If either is missing, or client creation fails, the container client stays
 * null, and most methods then log and return an empty or failed result instead of throwing.
 * Filtering depends on patterns inside blob names, such as a user id followed by "-1.png".
 * Failures on a single blob are logged and skipped, so one bad item does not stop a listing.
 */
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Microsoft.Extensions.Logging;
using ProtectorNet.Config.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Storage.Models;


namespace ProtectorNet.Storage
{
    public class AzureStorageService : ICloudStorageService
    {
        private readonly CloudOptions _cloudOptions;
        private readonly ITimeProvider _timeProvider;
        private readonly ILogger<ICloudStorageService> _logger;
        private string _containerName;
        private BlobServiceClient _blobServiceClient;
        /// <summary>
        /// Null until initialization succeeds; every blob operation goes through this client.
        /// </summary>
        private BlobContainerClient _containerClient;

        public AzureStorageService(CloudOptions cloudOptions, ITimeProvider timeProvider, ILogger<AzureStorageService> logger)
        {
            _timeProvider = timeProvider;
            _cloudOptions = cloudOptions;
            _logger = logger;
            InitializeClients(_cloudOptions);
        }
        /// <summary>
        /// Lists blobs under the given prefix, which covers the whole container when fileName is
        /// null. Keeps the names that contain the text produced by mapId.ToString(); other blobs
        /// are logged as errors and skipped. A failure while listing returns an empty list and
        /// discards any names already collected.
        /// </summary>
        public async Task<List<string>> CheckMapPhotosAsync(string fileName, int mapId)
        {
            var fileNameList = new List<string>();

            try
            {
                await foreach (var blobItem in _containerClient.GetBlobsAsync(prefix: fileName ?? ""))
                {
                    var blobClient = _containerClient.GetBlobClient(blobItem.Name);
                    try
                    {
                        // Existence is checked again for each item even though the listing just
                        // returned it; a blob removed in between is logged as a warning and
                        // skipped.
                        var result = await blobClient.ExistsAsync();
                        if (result)
                        {
                            if (blobClient.Name.Contains(mapId.ToString()))
                            {
                                fileNameList.Add(blobClient.Name);
                            }
                            else
                            {
                                _logger.LogError("Blob {BlobName} does not match mapId: {MapId}, skipping.", blobItem.Name, mapId);
                            }
                        }
                        else
                        {
                            _logger.LogWarning("Blob {BlobName} does not exist in container.", blobItem.Name);
                        }
                    }
                    catch (RequestFailedException ex)
                    {
                        _logger.LogError(ex, "Error occurred while processing blob {BlobName}.", blobItem.Name);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Unexpected error occurred while processing blob {BlobName}.", blobItem.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An error occurred while listing blobs for mapId {MapId}.", mapId);
                return new List<string>();
            }

            return fileNameList;
        }


        /// <summary>
        /// Sorts each blob under the prefix by name: a name containing "{userId}-1.png" becomes
        /// accessoryImage, "{userId}-2.png" becomes accessory2Image, and any other name becomes
        /// cardHolderImage. With userId 42, "x/42-2.png" gives accessory2Image. Each match is added
        /// as its own one-entry dictionary, so list order follows listing order.
        /// </summary>
        public async Task<List<Dictionary<string, string>>> CheckUserProfilePhotoAsync(string fileName, int userId)
        {
            var filePathList = new List<Dictionary<string, string>>();

            if (_containerClient == null)
            {
                _logger.LogError("ContainerClient is null. Blob container is not initialized.");
                return filePathList;
            }

            try
            {
                await foreach (var blobItem in _containerClient.GetBlobsAsync(prefix: fileName ?? ""))
                {
                    var blobClient = _containerClient.GetBlobClient(blobItem.Name);

                    try
                    {

                        var result = await blobClient.ExistsAsync();
                        if (result)
                        {
                            if (blobClient.Name.Contains($"{userId}-1.png"))
                            {
                                filePathList.Add(new Dictionary<string, string>
                                {
                                    { "accessoryImage" ,blobClient.Name}
                                });
                            }
                            else if (blobClient.Name.Contains($"{userId}-2.png"))
                            {
                                filePathList.Add(new Dictionary<string, string>
                                {
                                    { "accessory2Image" ,blobClient.Name}
                                });
                            }
                            else
                            {
                                // Every other name under the prefix falls into this bucket,
                                // including unrelated ones.
                                filePathList.Add(new Dictionary<string, string>
                                {
                                    { "cardHolderImage" ,blobClient.Name}
                                });
                            }
                        }
                        else
                        {
                            _logger.LogWarning("Blob {BlobName} does not exist in the container.", blobItem.Name);
                        }
                    }
                    catch (RequestFailedException ex)
                    {
                        _logger.LogError(ex, "Error occurred while processing blob {BlobName} for userId {UserId}.", blobItem.Name, userId);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Unexpected error occurred while processing blob {BlobName} for userId {UserId}.", blobItem.Name, userId);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An error occurred while listing blobs for userId {UserId}.", userId);
                return new List<Dictionary<string, string>>();
            }

            return filePathList;
        }
        /// <summary>
        /// Deletes every blob whose name starts with fileName, not only an exact match, and returns
        /// true when at least one was deleted. A failed delete is logged and the loop moves on, so
        /// a partial delete can still return true.
        /// </summary>
        public async Task<bool> DeletePhotoAsync(string fileName)
        {
            if (
                _containerClient == null)
            {
                _logger.LogError("ContainerClient is null. Blob container is not initialized.");
                return false;
            }
            var isDeleted = false;
            var deletionFailed = false;

            // Errors from the listing itself are not caught here and propagate to the caller.
            await foreach (var blobItem in _containerClient.GetBlobsAsync(prefix: fileName))
            {
                var blobClient = _containerClient.GetBlobClient(blobItem.Name);

                try
                {
                    var result = await blobClient.ExistsAsync();
                    if (result)
                    {
                        await blobClient.DeleteIfExistsAsync();
                        isDeleted = true;
                    }
                }
                catch (RequestFailedException ex)
                {
                    deletionFailed = true;
                    _logger.LogError("Error deleting file " + fileName + ": " + ex.Message);
                }
            }
            if (deletionFailed)
            {
                _logger.LogError("Error deleting file " + fileName);
            }
            return isDeleted;
        }

        /// <summary>
        /// Overwrites any blob with the same name and returns "content/cloud/" plus the name, for
        /// example "content/cloud/a.png". Null means the container is not set up or the upload
        /// failed. The stream is read but not disposed here.
        /// </summary>
        public async Task<string> UploadFileAsync(string fileName, Stream photoStream)
        {
            if (_containerClient == null)
            {
                _logger.LogError("ContainerClient is null. Blob container is not initialized.");
                return null;
            }
            var blobClient = _containerClient.GetBlobClient(fileName);

            try
            {
               var result = await blobClient.UploadAsync(photoStream, overwrite: true);
                return await Task.FromResult("content/cloud/" + fileName);
            }
            catch (RequestFailedException ex)
            {
                _logger.LogError(ex, "Request failed while uploading photo for file: {FileName}", fileName);
                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unexpected error occurred while uploading photo for file: {FileName}", fileName);
                return null;
            }
        }

        /// <summary>
        /// Has three outcomes: an empty DTO when no container client exists, null when the blob is
        /// missing, and a filled DTO otherwise. Any other request failure propagates.
        /// </summary>
        public async Task<BlobDto> DownloadFileAsync(string fileName)
        {

            var blobDto = new BlobDto();
            if (_containerClient == null)
            {
                _logger.LogError("ContainerClient is null. Blob container is not initialized.");
                return blobDto;
            }
            try
            {
                var file = _containerClient.GetBlobClient(fileName);
                var properties = await file.GetPropertiesAsync();
                // Only names containing "Notification" get an ETag and a last-modified time in UTC
                // ticks; for other names these fields are left unset.
                if (fileName.Contains("Notification"))
                {
                    blobDto.ETag = properties.Value.ETag.ToString();
                    blobDto.Ticks = properties.Value.LastModified.UtcDateTime.Ticks;
                }
                // The returned stream reads the blob on demand and is not disposed here, so
                // whoever uses the DTO owns it.
                blobDto.Content = await file.OpenReadAsync();
                blobDto.Name = fileName;
                blobDto.ContentType = properties.Value.ContentType;

                return blobDto;
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == BlobErrorCode.BlobNotFound)
            {
                _logger.LogWarning("Blob {BlobName} not found", fileName);
                return null;
            }
        }



        /// <summary>
        /// Maps each blob name under the prefix to its last-modified time. Names are compared
        /// ordinally, so names that differ only by case stay separate. A missing timestamp becomes
        /// DateTimeOffset.MinValue, which sorts as the oldest. Errors while listing propagate.
        /// </summary>
        public async Task<Dictionary<string, DateTimeOffset>> ListBlobsAsync(string prefix)
        {
            var blobs = new Dictionary<string, DateTimeOffset>(StringComparer.Ordinal);
            if (_containerClient == null)
            {
                _logger.LogError("ContainerClient is null. Blob container is not initialized.");
                return blobs;
            }

            // Requests no metadata and no deleted or snapshot states, so the listing returns only
            // current blobs with their basic properties.
            await foreach (var blobItem in _containerClient.GetBlobsAsync(traits: BlobTraits.None,
             states: BlobStates.None, prefix: prefix))
            {
                // Uses indexer assignment rather than Add, so a repeated name overwrites its entry
                // instead of throwing.
                blobs[blobItem.Name] = blobItem.Properties.LastModified ?? DateTimeOffset.MinValue;
            }

            return blobs;
        }

        #region Private

        /// <summary>
        /// Runs once, from the constructor. Every failure is logged at information level and
        /// swallowed, so construction completes and the clients simply stay null; the null checks
        /// in the public methods rely on this.
        /// </summary>
        private void InitializeClients(CloudOptions cloudOptions)
        {
            try
            {
                // Both settings are required; an empty container name or connection string skips
                // client creation entirely.
                if (string.IsNullOrEmpty(cloudOptions.AzureStorageContainer) || string.IsNullOrEmpty(cloudOptions.AzureStorageConnectionString))
                {
                    _logger.LogInformation("One or more required properties in CloudOptions are missing. " +
                        "Please check the configuration fort Cloud Storage.");

                    return;
                }

                _logger.LogInformation("Initializing BlobServiceClient and BlobContainerClient with provided cloud options.");

                _containerName = cloudOptions.AzureStorageContainer;

                _blobServiceClient = new BlobServiceClient(cloudOptions.AzureStorageConnectionString);
                // Getting the container client does not contact the service, so a wrong container
                // name only shows up on the first blob call.
                _containerClient = _blobServiceClient.GetBlobContainerClient(cloudOptions.AzureStorageContainer);

                _logger.LogInformation("Successfully initialized BlobServiceClient and BlobContainerClient for container: {ContainerName}", _containerName);

            }
            catch (ArgumentNullException ex)
            {
                _logger.LogInformation(ex, "Error: The cloud options or one of its properties is null. " +
                    "Please check the provided configuration.");
            }
            catch (RequestFailedException ex)
            {
                _logger.LogInformation(ex, "Error: Failed to initialize BlobServiceClient or BlobContainerClient. " +
                    "Please verify the connection string and container name.");
            }
            catch (Exception ex)
            {
                _logger.LogInformation(ex, "Unexpected error occurred while initializing BlobServiceClient and BlobContainerClient.");
            }
        }

        /// <summary>
        /// Checks an exact name, unlike the prefix-based methods. Returns the blob name when it
        /// exists, and null when it is absent or any step throws; every error is logged rather than
        /// rethrown.
        /// </summary>
        public async Task<string> CheckFileExistAsync(string fileName)
        {
            try
            {
                var blobClient = _containerClient.GetBlobClient(fileName);
                try
                {
                    var result = await blobClient.ExistsAsync();
                    if (result)
                    {
                        return blobClient.Name;
                    }
                    else
                    {
                        _logger.LogWarning("Blob {BlobName} does not exist in container.", fileName);
                    }
                }
                catch (RequestFailedException ex)
                {
                    _logger.LogError(ex, "Error occurred while processing blob {BlobName}.", fileName);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Unexpected error occurred while processing blob {BlobName}.", fileName);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An error occurred while listing blobs");
            }
            return null;
        }

        #endregion
    }
}
