using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI.Common.Attributes;
using ProtectorNet.WebAPI.Common.Requests.Descriptors;

namespace ProtectorNet.WebServices.PanelCommandsService {
    /// <summary>
    /// Request DTO that is used by the <see cref="ps.OverrideFloor"/> api method.
    /// </summary>
    public class OverrideFloor : AffectFloorsRequestBase {
        /// <summary>
        /// gets or sets the floor timezoneMode of this request.
        /// </summary>
        [Description("Floor TimeZone mode")]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public FloorTimeZoneMode TimeZoneMode { get; set; }

        /// <summary>
        /// gets or sets the not null override type of this request.
        /// </summary>
        [Description("Type of override")]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public OverrideTypes OverrideType { get; set; }


        /// <summary>
        /// gets or sets the minutes of this request.
        /// </summary>
        [Description("Number of minutes until override resumes")]
        public int? Minutes { get; set; }

    }
}
