using System.Collections.Generic;

namespace ProtectorNet.WebServices.PanelCommandsService {
    /// <summary>
    /// Response DTO that is returned by the <see cref="ps.ResumeDoor"/> api method.
    /// </summary>
    public class ResumeDoorResponse : AffectDoorsResponseBase {
        /// <summary>
        /// Passes the per-panel door map to the base unchanged. The map is stored by reference, not
        /// copied.
        /// </summary>
        public ResumeDoorResponse(Dictionary<string, List<int>> doorsByPanel) : base(doorsByPanel) {
        }
    }
}
