using System.ComponentModel.DataAnnotations;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI.Common.Attributes;
using ProtectorNet.WebAPI.Common.Requests.Descriptors;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    /// <summary>
    /// Request DTO that is used by the <see cref="ps.OverrideDoor"/> api method.
    /// </summary>
    public class OverrideDoor : AffectDoorsRequestBase
    {
        /// <summary>
        /// gets or sets the not null timezoneMode of this request.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public DoorTimeZoneMode TimeZoneMode { get; set; }

        /// <summary>
        /// gets or sets the not null override type of this request.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public OverrideTypes OverrideType { get; set; }


        /// <summary>
        /// gets or sets the minutes of this request.
        /// </summary>
        public int? Minutes { get; set; }
    }
}
