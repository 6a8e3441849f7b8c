/*
 * Input override request that adds a required InputOverrideType to the InputIds list inherited
 * from AffectInputsRequestBase.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class OverrideInput : AffectInputsRequestBase
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public InputOverrideType OverrideType { get; set; }
    }
}
