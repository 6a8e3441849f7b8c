/*
 * Holds the state of one connected first-generation panel: memory and bootloader details, firmware
 * update manager, status entity, status timer, expander debouncer and per-table version numbers.
 * It takes in received packet types and sends commands, either singly or chained, with an optional
 * priority. It is disposable and cloneable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;

namespace ProtectorNet.Controllers
{
    public interface IGen1PanelSession : IPanelSession, IAmAPanel, IDisposable, ICloneable
    {
        bool MRamInstalled { get; set; }
        DateTime BootloaderVersion { get; set; }
        LiveFirmwareUpdate.IHexUpdateManager FirmwareUpdateManager { get; set; }
        PanelStatusEntity Status { get; set; }
        PanelStatusTimer StatusTimer { get; }
        ExpanderStatusDebouncer ExpanderDebouncer { get; }

        Task ReceivedPacket(PanelPacketType packetType);
        Task Send(IGen1Command command, bool isPriority = false);
        Task ChainedSend(bool isPriority, params IGen1Command[] commands);

        Dictionary<int, uint> TableVersions { get; set; }



    }
}
