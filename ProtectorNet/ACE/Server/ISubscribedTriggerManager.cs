/*
 * Lets code wait for a particular panel-device event. Listen takes a predicate over the session,
 * the event and the trigger, and completes with the first trigger the predicate accepts. The Send
 * overloads take the same parameters as the linking manager's input, output, door, floor, reader
 * and panel methods.
 */
namespace ProtectorNet.ACE.Server;

using ProtectorNet.ACE.Triggers;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Linking.Triggers;
using System.Threading.Tasks;

public interface ISubscribedTriggerManager
{
    /// <summary>
    /// Establishes a listen predicate and returns the first trigger that is detected to satisfy the listening prediate
    /// </summary>
    /// <param name="timeout">Timeout value in milliseconds</param>
    Task<DeviceTriggerBase> Listen(Guid tenantId, Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> compareFunc, int timeout);

    Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, InputTriggers status);
    Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, OutputTriggers status);
    Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, DoorTriggers status);
    Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, FloorTriggers status);
    /// <summary>
    /// The reader overloads mirror the linking manager's door and elevator variants, with user and
    /// card optional.
    /// </summary>
    Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, DoorBase door, IActor device, ReaderTriggers status, User? user = null, Card? card = null);
    Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, Elevator elevator, IActor device, ReaderTriggers status, User? user = null, Card? card = null);
    Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, PanelTriggers status);
}
