/*
 * Declares Listen, which takes a tenant, an async predicate over a panel session, panel event and
 * DeviceTriggerBase, and an int timeout, and yields a DeviceTriggerBase. The Send overloads have
 * parameter lists matching the panel-event Trigger methods of ILinkingManager for inputs, outputs,
 * doors, floors, readers and panels.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Linking.Triggers;

namespace ProtectorNet.ACE.Server
{
    public interface ISubscribedTriggerManager
    {
        /// <summary>
        /// The compare function returns Task&lt;bool&gt;, so the predicate may itself await, and
        /// the signature states no unit for the timeout.
        /// </summary>
        Task<DeviceTriggerBase> Listen(Guid tenantId, Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> compareFunc, int timeout);

        Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, InputTriggers status);
        Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, OutputTriggers status);
        Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, DoorTriggers status);
        Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, FloorTriggers status);
        /// <summary>
        /// Reader sends come in door and elevator forms, and user and card default to null in both.
        /// </summary>
        Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, DoorBase door, IActor device, ReaderTriggers status, User user = null, Card card = null);
        Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, Elevator elevator, IActor device, ReaderTriggers status, User user = null, Card card = null);
        Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, PanelTriggers status);
    }
}
