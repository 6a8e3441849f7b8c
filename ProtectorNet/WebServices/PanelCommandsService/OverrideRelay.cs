/*
 * Relay override request that adds a required RelayOverrideType to the RelayIds list inherited
 * from AffectRelaysRequestBase.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class OverrideRelay : AffectRelaysRequestBase
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public RelayOverrideType OverrideType { get; set; }
    }
}
