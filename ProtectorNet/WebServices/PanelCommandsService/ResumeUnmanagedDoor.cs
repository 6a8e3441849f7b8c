/*
 * Resume request for unmanaged doors, whose only input is the inherited DoorIds list.
 */
using ProtectorNet.WebAPI.Common;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class ResumeUnmanagedDoor : AffectDoorsRequestBase
    {
    }
}
