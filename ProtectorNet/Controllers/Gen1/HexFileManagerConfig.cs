/*
 * Settings for firmware file handling: the folder name, which defaults to "firmware", and the
 * device types to ignore.
 */
using ProtectorNet.CommonActors;
using System.Collections.Generic;

namespace ProtectorNet.Controllers.Gen1
{
    public class HexFileManagerConfig
    {
        public string FirmwareFolder { get; set; } = "firmware";
        public IEnumerable<FirmwareDeviceType> ToIgnore { get; } = new List<FirmwareDeviceType>();
    }
}
