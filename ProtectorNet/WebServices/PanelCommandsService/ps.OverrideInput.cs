using System.ComponentModel.DataAnnotations;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI.Common.Attributes;
using ProtectorNet.WebAPI.Common.Requests.Descriptors;

namespace ProtectorNet.WebServices.PanelCommandsService {
    /// <summary>
    /// Request DTO that is used by the <see cref="ps.OverrideInput"/> api method.
    /// </summary>
    public class OverrideInput : AffectInputsRequestBase {
        /// <summary>
        /// gets or sets the not null override type of this request.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public InputOverrideType OverrideType { get; set; }
    }
}
