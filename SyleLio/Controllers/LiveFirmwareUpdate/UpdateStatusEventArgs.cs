/*
 * Carries one progress report for a panel's firmware update: the session, the raw update step and
 * a percentage, with a status derived from the step on every read instead of being stored.
 */
using System;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1;

namespace ProtectorNet.Controllers.LiveFirmwareUpdate
{
    /// <summary>
    /// Progress event for a panel's firmware update; Status maps the update step to the reported
    /// status.
    /// </summary>
    public class UpdateStatusEventArgs : EventArgs
    {
        public IGen1PanelSession Session { get; set; }
        /// <summary>
        /// Status has no backing field, so setting Stage later changes what Status returns next.
        /// </summary>
        public HexUpdateStep Stage { get; set; }
        /// <summary>
        /// No range is enforced here; whatever value the producer sets is passed through.
        /// </summary>
        public double Percent { get; set; }
        public FirmwareUpdateStatus Status
        {
            get
            {
                // For example, Program_Flash reads back as Uploading and Switch_App as Restart.
                switch (Stage)
                {
                    case HexUpdateStep.Idle:
                        return ProtectorNet.Controllers.Gen1.Status.FirmwareUpdateStatus.Inactive;
                    case HexUpdateStep.Erase_Flash:
                        return ProtectorNet.Controllers.Gen1.Status.FirmwareUpdateStatus.Erasing;
                    case HexUpdateStep.Program_Flash:
                        return ProtectorNet.Controllers.Gen1.Status.FirmwareUpdateStatus.Uploading;
                    case HexUpdateStep.Read_CRC:
                        return ProtectorNet.Controllers.Gen1.Status.FirmwareUpdateStatus.CRC;
                    case HexUpdateStep.Switch_App:
                        return ProtectorNet.Controllers.Gen1.Status.FirmwareUpdateStatus.Restart;
                    // Any step not listed is reported as Inactive.
                    default:
                        return ProtectorNet.Controllers.Gen1.Status.FirmwareUpdateStatus.Inactive;
                }
            }
        }
    }
}
