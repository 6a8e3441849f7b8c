/*
 * Hook run when a door grants access. It receives the tenant, door id and panel event, and returns
 * a bool.
 */
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Alarm.Abstract
{
    public interface IAlarmLinking
    {
        /// <summary>
        /// Method called when a door is granted access
        /// </summary>
        Task<bool> OnAccessGranted(Guid tenantId, Int32 doorId, IPanelEvent panelEvent);
    }
}
