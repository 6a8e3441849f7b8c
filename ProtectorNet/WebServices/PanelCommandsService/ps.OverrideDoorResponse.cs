using System.Collections.Generic;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    /// <summary>
    /// Response DTO that is returned by the <see cref="ps.OverrideDoor"/> api method.
    /// </summary>
    public class OverrideDoorResponse : AffectDoorsResponseBase
    {
        /// <summary>
        /// gets or sets the timeZone mode.
        /// </summary>
        public DoorTimeZoneMode TimeZoneMode { get; set; }

        /// <summary>
        /// gets or sets the override type.
        /// </summary>
        public OverrideTypes OverrideType { get; set; }

        /// <summary>
        /// constructor.
        /// </summary>
        public OverrideDoorResponse(OverrideTypes overrideType, DoorTimeZoneMode timeZoneMode, Dictionary<string, List<int>> doorsByPanel) : base(doorsByPanel) {
            // Echoes the request's override type and door time zone mode. Minutes from the request
            // has no counterpart here. The base has already stored the door map by reference
            // before these assignments run.
            OverrideType = overrideType;
            TimeZoneMode = timeZoneMode;
        }
    }
}
