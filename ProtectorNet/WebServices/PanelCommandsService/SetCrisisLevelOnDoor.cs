/*
 * Request to set a crisis level on the inherited DoorIds, where CrisisLevel must lie between 0 and
 * 15 inclusive, so 16 fails validation.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.WebAPI.Common;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class SetCrisisLevelOnDoor : AffectDoorsRequestBase
    {
        [Range(0, 15, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        public int CrisisLevel { get; set; }
    }
}
