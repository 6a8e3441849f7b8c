/*
 * Resume request for doors, whose only input is the inherited DoorIds list.
 */
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class ResumeDoor : AffectDoorsRequestBase
    {
    }
}
