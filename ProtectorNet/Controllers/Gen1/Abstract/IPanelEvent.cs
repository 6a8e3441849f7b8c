/*
 * Describes an event a panel reports, with its device, type code, time, two raw parameters and
 * session.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;

public interface IPanelEvent
{
    uint DeviceId { get; }
    EventDeviceType DeviceType { get; }
    uint DParam { get; }
    DateTimeOffset EventDate { get; }
    uint EventType { get; }
    uint PanelId { get; set; }
    ushort WParam { get; }

    IPanelSession Session { get;  }
}
