/*
 * Locates the firmware file for a device type and loads it into a HexFile. GetEntry turns the enum
 * value into a file name through its Description attribute, joins it under the web server path and
 * the firmware folder from config, reads the whole file into memory and passes the bytes to
 * HexFile.Load. OverrideSelection replaces that path with one fixed file for every type and also
 * bypasses the ignore list.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1;
using System;
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace ProtectorNet.UDPFirmwareUpdater.Hex
{
    public class HexFileManager : IHexFileManager
    {
        private readonly ILogger<HexFileManager> _log;

        private string overridenSelection = null; // For testing purposes

        private readonly HexFileManagerConfig _config;
        private readonly IPathLocator _pathLocator;

        public HexFileManager(ILogger<HexFileManager> log, IPathLocator pathLocator, HexFileManagerConfig config) 
        {
            this._log = log;
            this._config = config;
            this._pathLocator = pathLocator;
        }


        /// <summary>
        /// Only an existing file is accepted; otherwise any earlier override stays in place.
        /// </summary>
        public void OverrideSelection(string fileName)
        {
            if (File.Exists(fileName))
                this.overridenSelection = fileName;
        }

        /// <summary>
        /// Returns null for an ignored type, a type with no file name, or a missing file; only the
        /// first two cases are logged. The file-name lookup runs even with an override set, so the
        /// type must still resolve to a name.
        /// </summary>
        public async Task<HexFile?> GetEntry(FirmwareDeviceType hexFileType)
        {
            if (this.overridenSelection == null && this._config.ToIgnore.Contains(hexFileType)) 
            {
                this._log.LogWarning("Requested firmware type of {0} was requested but is ignored", hexFileType);
                return null;
            }

            var fileName = GetFileNameFromEnum(hexFileType);
            if (string.IsNullOrEmpty(fileName))
            {
                this._log.LogError("Looking for entry for hex file name for type {0} but not found", hexFileType);
                return null;
            }

            var fullPath = this.overridenSelection ?? Path.Combine(this._pathLocator.WebServerPath, this._config.FirmwareFolder, GetFileNameFromEnum(hexFileType));

            if (File.Exists(fullPath))
            {
                var lines = new List<string>();
                using (var fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var ms = new MemoryStream())
                {
                    await fs.CopyToAsync(ms);
                    ms.Position = 0;
                    return await HexFile.Load(fullPath, hexFileType, ms.ToArray());
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when the value is not a named enum member, such as an undefined number cast
        /// to the enum, and throws NotSupportedException when the member has no Description
        /// attribute.
        /// </summary>
        internal string? GetFileNameFromEnum(FirmwareDeviceType hexFile)
        {
            MemberInfo[] memInfo = typeof(FirmwareDeviceType).GetMember(hexFile.ToString());

            if (memInfo.Length < 1)
                return null;

            object[] attributes = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length == 0)
                throw new NotSupportedException("FirmwareDeviceType " + hexFile.ToString() + " does not have Description attribute");

            return ((DescriptionAttribute)attributes[0]).Description;
        }
    }
}
