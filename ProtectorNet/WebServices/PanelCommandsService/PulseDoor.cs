/*
 * Pulse request for doors, whose only input is the DoorIds list from AffectDoorsRequestBase.
 */
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class PulseDoor : AffectDoorsRequestBase
    {
    }
}
