/*
 * Resume request for floors, whose only input is the FloorIds list from AffectFloorsRequestBase.
 */
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class ResumeFloor : AffectFloorsRequestBase
    {    
    }
}
