/*
 * Request to set software inputs to a true or false State, applied to the inherited InputIds list.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class SetSoftwareInput : AffectInputsRequestBase
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public bool State { get; set; }
    }
}
