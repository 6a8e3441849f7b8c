using System.ComponentModel.DataAnnotations;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.Attributes;
using ProtectorNet.WebAPI.Common.Requests.Descriptors;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    /// <summary>
    /// Request DTO that is used by the <see cref="OverrideUnmanagedDoor"/> api method.
    /// </summary>
    public class OverrideUnmanagedDoor : AffectDoorsRequestBase
    {
        /// <summary>
        /// gets or sets the not null timezoneMode of this request.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public UnmanagedDoorTimeZoneMode TimeZoneMode { get; set; }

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
