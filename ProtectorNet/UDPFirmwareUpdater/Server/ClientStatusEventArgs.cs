/*
 * Event data reporting a client's firmware update progress: its Id, panel Id, current UpdateStage,
 * overall progress and a message. Status is not stored but worked out from the stage each time it
 * is read.
 */
using ProtectorNet.Controllers.Gen1.Status;
using System;

namespace ProtectorNet.UDPFirmwareUpdater.Server
{
    public class ClientStatusEventArgs : EventArgs
    {
        public string Id { get; set; }
        public uint PanelId { get; set; }
        public UDPFirmwareUpdateServer.UpdateStage Stage { get; set; }
        public double OverallProgress { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// LoggedIn maps to Erasing, both Erased and UpdatingFirmware map to Uploading, VerifyCRC
        /// maps to CRC and Restart maps to Restart. Unknown and any stage not listed give Inactive.
        /// </summary>
        public FirmwareUpdateStatus Status
        {
            get
            {
                switch (Stage)
                {
                    case UDPFirmwareUpdateServer.UpdateStage.Unknown:
                        return FirmwareUpdateStatus.Inactive;
                    case UDPFirmwareUpdateServer.UpdateStage.LoggedIn:
                        return FirmwareUpdateStatus.Erasing;
                    case UDPFirmwareUpdateServer.UpdateStage.Erased:
                        return FirmwareUpdateStatus.Uploading;
                    case UDPFirmwareUpdateServer.UpdateStage.UpdatingFirmware:
                        return FirmwareUpdateStatus.Uploading;
                    case UDPFirmwareUpdateServer.UpdateStage.VerifyCRC:
                        return FirmwareUpdateStatus.CRC;
                    case UDPFirmwareUpdateServer.UpdateStage.Restart:
                        return FirmwareUpdateStatus.Restart;
                    default:
                        return FirmwareUpdateStatus.Inactive;
                }
            }
        }

    }
}
