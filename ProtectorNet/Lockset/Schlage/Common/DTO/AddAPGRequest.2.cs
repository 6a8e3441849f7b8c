/*
 * Holds the inputs for adding an APG to a device: ids, device serial number, DeleteAll flag and
 * credential action.
 */
using System;

using ProtectorNet.CommonActors;
using ProtectorNet.DTO;

namespace ProtectorNet.Lockset.Schlage.Common.DTO
{
    public class AddAPGRequest
    {
        public int APGId { get; set; }
        public int TimeZoneId { get; set; }
        public string DeviceSerialNumber { get; set; }
        public int DeleteAll { get; set; }
        public EngageCredentialAction Action { get; set; }
    }
}
