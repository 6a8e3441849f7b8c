/*
 * Finds firmware images and loads them as HexFile objects. GetEntry picks an image by panel type
 * from the FirmwareStore in PrBin format, or reads the override path from disk if one has been
 * set. GetFile picks an image by file name. A missing or unreadable image is logged and returns
 * null, so callers handle absence without exception handling.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Firmware;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.UDPFirmwareUpdater.Hex
{
    public class HexFileManager : IHexFileManager
    {
        private readonly ILogger<HexFileManager> _log;
        /// <summary>
        /// Holds a path only if the file existed when OverrideSelection was called. Once set, every
        /// GetEntry call reads that file whatever type is requested.
        /// </summary>
        private string overridenSelection = null; //for testing on dev
        private readonly HexFileManagerConfig _config;
        private readonly FirmwareStore _firmwareStore;

        public HexFileManager(ILogger<HexFileManager> log, FirmwareStore firmwareStore, HexFileManagerConfig config)
        {
            this._log = log;
            this._config = config;
            this._firmwareStore = firmwareStore;
        }

        /// <summary>
        /// A path that does not exist is ignored and leaves any earlier override in place.
        /// </summary>
        public void OverrideSelection(string fileName)
        {
            if (File.Exists(fileName))
                overridenSelection = fileName;
        }

        /// <summary>
        /// Returns the PrBin firmware file for the panel type from the FirmwareStore, or the
        /// overriding file when one is set. Returns null, rather than throwing, when there is no
        /// usable file or the firmware type is ignored.
        /// </summary>
        /// <param name="hexFileType">Target firmware type</param>
        /// <returns>Firmware file to distribute, or null</returns>
        public async Task<HexFile> GetEntry(FirmwareDeviceType hexFileType)
        {
            // The ignore list only applies when no override is set.
            if (overridenSelection == null && _config.ToIgnore.Contains(hexFileType))
            {
                _log.LogWarning("Requested firmware type of {0} was requested but is ignored", hexFileType);
                return null;
            }

            try
            {
                // An override is read straight from disk.
                if (overridenSelection != null)
                    return await HexFile.Load(overridenSelection, hexFileType, await File.ReadAllBytesAsync(overridenSelection));

                var image = await this._firmwareStore.Get(hexFileType, FirmwareFileFormat.PrBin);
                return await HexFile.Load(image.FullPath, hexFileType, image.Data);
            }
            catch (FileNotFoundException ex)
            {
                _log.LogWarning("No firmware file for {Type} in {Folder}: {Message}", hexFileType, this._firmwareStore.Folder, ex.Message);
                return null;
            }
            catch (IOException ex)
            {
                _log.LogError(ex, "Failed to read the firmware file for {Type}", hexFileType);
                return null;
            }
        }

        /// <summary>
        /// Returns the named firmware file from the FirmwareStore, or null when it is missing
        /// or cannot be read.
        /// </summary>
        /// <param name="fileName">Firmware file name, no path</param>
        /// <param name="fileType">Firmware type the controller expects this to be</param>
        /// <returns>Firmware file to distribute, or null</returns>
        public async Task<HexFile> GetFile(string fileName, FirmwareDeviceType fileType)
        {
            try
            {
                var image = await this._firmwareStore.GetFile(fileName);
                _log.LogInformation("Using override firmware file {Path} for a {Type} panel, SHA-256 {Sha256}", image.FullPath, fileType, image.Sha256);
                return await HexFile.Load(image.FullPath, fileType, image.Data);
            }
            catch (FileNotFoundException ex)
            {
                _log.LogWarning("No firmware file {FileName} in {Folder}: {Message}", fileName, this._firmwareStore.Folder, ex.Message);
                return null;
            }
            catch (IOException ex)
            {
                _log.LogError(ex, "Failed to read the firmware file {FileName}", fileName);
                return null;
            }
        }
    }
}
