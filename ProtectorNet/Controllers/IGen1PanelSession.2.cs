/*
 * A Gen1 panel connection that is also a panel, disposable and cloneable. It carries settable
 * status, MRAM and firmware update manager properties, takes received packet types, and sends
 * either one command or a chain of commands.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.LiveFirmwareUpdate;
using ProtectorNet.Controllers;

namespace ProtectorNet.Controllers
{
    public interface IGen1PanelSession : IPanelSession, IAmAPanel, IDisposable, ICloneable
    {
        bool MRamInstalled { get; set; }

        IHexUpdateManager FirmwareUpdateManager { get; set; }

        PanelStatusEntity Status { get; set; }

        PanelStatusTimer StatusTimer { get; }

        Task ReceivedPacket(PanelPacketType packetType);

        Task Send(IGen1Command command);

        Task ChainedSend(params IGen1Command[] commands);
    }
}
