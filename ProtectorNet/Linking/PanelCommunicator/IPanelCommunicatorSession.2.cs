/*
 * A panel session that exposes the panel's id, MAC address, format flag, firmware device type and
 * underlying panel session. SendCommand accepts one or more commands, and the session is
 * IDisposable, so callers should dispose it.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Linking.PanelCommunicator
{
    public interface IPanelCommunicatorSession : IAmAPanel, IDisposable
    {    
        uint PanelId { get; }
        bool IsNewFormat { get; }
        string MacAddress { get; }
        IPanelSession UnderlyingSession { get; }
        FirmwareDeviceType FirmwareDeviceType { get; }
        void SendCommand(params ICommand[] commands);
    }
}
