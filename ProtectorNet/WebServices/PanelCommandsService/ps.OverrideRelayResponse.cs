/*
 * Response for a relay override, echoing the override type beside the affected relay IDs grouped
 * under string keys.
 */
using System.Collections.Generic;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.WebServices.PanelCommandsService {
    public class OverrideRelayResponse : AffectRelaysResponseBase {
        public RelayOverrideType OverrideType { get; set; }

        /// <summary>
        /// The base swaps its empty default for this reference; null leaves RelayIds null.
        /// </summary>
        public OverrideRelayResponse(RelayOverrideType overrideType,Dictionary<string, List<int>> relayIds) : base(relayIds) {
            OverrideType = overrideType;
        }
    }
}
