using System.Collections.Generic;

namespace ProtectorNet.WebServices.PanelCommandsService {
    /// <summary>
    /// Response DTO that is returned by the <see cref="ps.SetCrisisLevelOnDoor"/> api method.
    /// </summary>
    public class SetCrisisLevelOnDoorResponse : AffectDoorsResponseBase {
        /// <summary>
        /// Echoes the requested level. The request limits it to 0 through 15, but nothing here
        /// re-checks the value.
        /// </summary>
        public int CrisisLevel { get; set; }

        /// <summary>
        /// The level is copied, and the door map is stored by reference in the base.
        /// </summary>
        public SetCrisisLevelOnDoorResponse(int crisisLevel, Dictionary<string, List<int>> doorsByPanel) : base(doorsByPanel) {
            CrisisLevel = crisisLevel;
        }
    }
}
