/*
 * Holds firmware file settings: a folder name that defaults to "firmware", and a collection of
 * FirmwareDeviceType values named ToIgnore that starts empty.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.LiveFirmwareUpdate;
using ProtectorNet.DateHelpers;
using System.Buffers;
using System.Collections.Generic;

namespace ProtectorNet.Controllers.Gen1
{
    public class HexFileManagerConfig
    {
        public string FirmwareFolder { get; set; } = "firmware";
        public IEnumerable<FirmwareDeviceType> ToIgnore { get; } = new List<FirmwareDeviceType>();
    }
}
