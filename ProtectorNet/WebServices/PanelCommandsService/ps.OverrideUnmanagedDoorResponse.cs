using System.Collections.Generic;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.WebServices.PanelCommandsService {
    /// <summary>
    /// Response DTO that is returned by the <see cref="ps.OverrideUnmanagedDoor"/> api method.
    /// </summary>
    public class OverrideUnmanagedDoorResponse : AffectDoorsResponseBase {
        /// <summary>
        /// gets or sets the timeZone mode.
        /// </summary>
        public UnmanagedDoorTimeZoneMode TimeZoneMode { get; set; }

        /// <summary>
        /// gets or sets the override type.
        /// </summary>
        public OverrideTypes OverrideType { get; set; }

        /// <summary>
        /// constructor.
        /// </summary>
        public OverrideUnmanagedDoorResponse(OverrideTypes overrideType, UnmanagedDoorTimeZoneMode timeZoneMode, 
            Dictionary<string, List<int>> doorsByPanel) : base(doorsByPanel) {
            // Mirrors the managed-door response but uses the unmanaged time zone mode type.
            // Assignment order does not matter, because both setters are plain auto-properties.
            // Minutes from the request is not echoed back.
            TimeZoneMode = timeZoneMode;
            OverrideType = overrideType;
        }
    }
}
