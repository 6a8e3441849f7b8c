using System.Collections.Generic;

namespace ProtectorNet.WebServices.PanelCommandsService
{    /// <summary>
     /// Response DTO that is returned by the <see cref="ps.ResumeFloor"/> api method.
     /// </summary>
    public class ResumeFloorResponse : AffectFloorsResponseBase
    {
        /// <summary>
        /// Passes the per-panel floor map to the base, which stores the same instance, so later
        /// changes to it show in the response.
        /// </summary>
        public ResumeFloorResponse(Dictionary<string, List<int>> floorsByPanel) : base(floorsByPanel)
        {
        }
    }
}
