/*
 * Event data for a client login, with its Id, panel Id, MAC address, firmware and bootloader
 * version strings, and the firmware device type.
 */
using ProtectorNet.CommonActors;
using System;

namespace ProtectorNet.UDPFirmwareUpdater.Server
{
    public class ClientLoggedInEventArgs : EventArgs
    {
        public string Id { get; set; }

        public uint PanelId { get; set; }

        public string MacAddress { get; set; }

        public string FirmwareVersion { get; set; }

        public string BootloaderVersion { get; set; }
        public FirmwareDeviceType FirmwareFile { get; set; }
    }
}
