/*
 * Floor override request that adds a required timezone mode, a required override type and an
 * optional duration in minutes to the inherited FloorIds list.
 */
using System;
using ProtectorNet.Controllers.Gen1.Abstract;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class OverrideFloor : AffectFloorsRequestBase
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Description("Floor TimeZone mode")]
        public FloorTimeZoneMode TimeZoneMode { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Description("Type of override")]
        public OverrideTypes OverrideType { get; set; }

        /// <summary>
        /// Range skips null, so an omitted value passes validation; a given value must lie between
        /// 1 and 9999 inclusive, so 0 or 10000 fails with the AttributeRange message.
        /// </summary>
        [Range(1, 9999, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [Description("Number of minutes until override resumes")]
        public int? Minutes { get; set; }
    }
}
