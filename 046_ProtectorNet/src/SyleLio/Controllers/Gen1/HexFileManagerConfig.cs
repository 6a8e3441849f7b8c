using Microsoft.Extensions.Logging;
using SyleLio.CommonActors;
using SyleLio.Controllers.Gen1.Abstract;
using SyleLio.Controllers.Gen1.Status;
using SyleLio.Controllers.LiveFirmwareUpdate;
using SyleLio.DateHelpers;
using System.Buffers;
using System.Collections.Generic;

namespace SyleLio.Controllers.Gen1
{
    public class HexFileManagerConfig
    {
        public string FirmwareFolder { get; set; } = "firmware";
        /// <summary>
        /// Device types listed here are meant to be skipped by firmware handling.
        /// </summary>
        public IEnumerable<FirmwareDeviceType> ToIgnore { get; } = new List<FirmwareDeviceType>();
    }
}
