/*
 * Event data for a client disconnect, with its Id, panel Id, success flag and stated reason.
 */
using System;

namespace ProtectorNet.UDPFirmwareUpdater.Server
{
    public class ClientDisconnectedEventArgs : EventArgs
    {
        public string Id { get; set; }
        public uint PanelId { get; set; }
        public bool WasSuccessful { get; set; }
        public string DisconnectReason { get; set; }
    }
}
