using System.Collections.Generic;
using System.ComponentModel;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.WebServices.PanelCommandsService
{
	/// <summary>
	/// Response DTO that is returned by the <see cref="ps.OverrideFloor"/> method.
	/// </summary>
	public class OverrideFloorResponse : AffectFloorsResponseBase
	{
        /// <summary>
        /// gets or sets the timeZone mode.
        /// </summary>
        [Description("Floor timeZone mode")]
        public FloorTimeZoneMode TimeZoneMode { get; set; }

        /// <summary>
        /// gets or sets the override type.
        /// </summary>
        [Description("Type of override")]
        public OverrideTypes OverrideType { get; set; }

        /// <summary>
        /// The base stores the floor map first, then both echoed values are set. The request's
        /// Minutes value is not carried into this response. Argument order is type, mode, then map;
        /// swapping the enum arguments would not compile because they are different types.
        /// </summary>
        public OverrideFloorResponse(OverrideTypes overrideType, FloorTimeZoneMode timeZoneMode, Dictionary<string, List<int>> floorsByPanel) : base(floorsByPanel) {
            OverrideType = overrideType;
            TimeZoneMode = timeZoneMode;
        }
	}
}
