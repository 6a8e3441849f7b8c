/*
 * Event data carrying only the string Id of the client that connected.
 */
using System;

namespace ProtectorNet.UDPFirmwareUpdater.Server
{
    public class ClientConnectedEventArgs : EventArgs
    {
        public string Id { get; set; }                       
    }
}
