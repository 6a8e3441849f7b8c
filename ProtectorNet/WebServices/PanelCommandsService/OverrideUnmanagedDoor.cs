/*
 * Override request for unmanaged doors, shaped like OverrideDoor but typed with
 * UnmanagedDoorTimeZoneMode, plus an override type and optional minutes.
 */
using System;
using ProtectorNet.Controllers.Gen1.Abstract;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class OverrideUnmanagedDoor : AffectDoorsRequestBase
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public UnmanagedDoorTimeZoneMode TimeZoneMode { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public OverrideTypes OverrideType { get; set; }

        /// <summary>
        /// Null passes validation because Range skips it; a given value must lie between 1 and
        /// 9999, so 0 or 10000 fails with AttributeRange.
        /// </summary>
        [Range(1, 9999, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        public int? Minutes { get; set; }
    }
}
