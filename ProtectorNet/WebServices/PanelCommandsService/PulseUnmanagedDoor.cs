/*
 * Pulse request for unmanaged doors, carrying only the inherited DoorIds list.
 */
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class PulseUnmanagedDoor : AffectDoorsRequestBase
    {
    }
}
