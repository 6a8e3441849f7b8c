/*
 * A disposable handle to one controller that exposes its id, MAC address, format flag and firmware
 * type. It also gives access to the underlying panel session and sends commands in batches.
 */
namespace ProtectorNet.Linking.PanelCommunicator;

using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using System;

public interface IPanelCommunicatorSession : IAmAPanel, IDisposable
{
    uint PanelId { get; }
    bool IsNewFormat { get; }
    string MacAddress { get; }
    IPanelSession UnderlyingSession { get; }

    FirmwareDeviceType FirmwareDeviceType { get; }

    void SendCommand(params ProtectorNet.Controllers.Gen1.Abstract.ICommand[] commands);
}
