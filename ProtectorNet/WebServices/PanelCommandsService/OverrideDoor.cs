/*
 * Door override request that adds a required DoorTimeZoneMode, a required override type and an
 * optional duration in minutes to the inherited DoorIds list.
 */
using System;
using ProtectorNet.Controllers.Gen1.Abstract;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class OverrideDoor : AffectDoorsRequestBase
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public DoorTimeZoneMode TimeZoneMode { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public OverrideTypes OverrideType { get; set; }

        /// <summary>
        /// Null passes validation because Range skips it; a given value must lie between 1 and
        /// 9999, so 0 fails and 9999 passes.
        /// </summary>
        [Range(1, 9999, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        public int? Minutes { get; set; }
    }
}
