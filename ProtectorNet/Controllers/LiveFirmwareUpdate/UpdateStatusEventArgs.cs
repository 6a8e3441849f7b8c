/*
 * Carries the progress of one panel's firmware update (session, current step and percentage) and
 * maps the step to a FirmwareUpdateStatus through Status. Steps with no case of their own fall
 * back to Inactive, the same result as Idle.
 */
using System;
using ProtectorNet.Controllers.Gen1.Status;

namespace ProtectorNet.Controllers.LiveFirmwareUpdate
{
   public class UpdateStatusEventArgs:EventArgs
    {
        public IGen1PanelSession Session { get; set; }
        public HexUpdateStep Stage { get; set; }
        public double Percent { get; set; }
        public FirmwareUpdateStatus Status
        {
            get
            {
                switch (this.Stage)
                {
                    case HexUpdateStep.Idle:
                        return FirmwareUpdateStatus.Inactive;
                    case HexUpdateStep.Erase_Flash:
                        return FirmwareUpdateStatus.Erasing;
                    case HexUpdateStep.Program_Flash:
                        return FirmwareUpdateStatus.Uploading;
                    case HexUpdateStep.Read_CRC:
                        return FirmwareUpdateStatus.CRC;
                    case HexUpdateStep.Switch_App:
                        return FirmwareUpdateStatus.Restart;
                }
                return FirmwareUpdateStatus.Inactive;
            }
        }
    }
}
