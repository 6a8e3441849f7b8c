/*
 * Response for an input override, echoing the override type beside the affected input IDs grouped
 * under string keys.
 */
using System.Collections.Generic;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.WebServices.PanelCommandsService {
    public class OverrideInputResponse : AffectInputsResponseBase {
        public InputOverrideType OverrideType { get; set; }

        /// <summary>
        /// The base keeps this dictionary reference, not a copy.
        /// </summary>
        public OverrideInputResponse(InputOverrideType overrideType,Dictionary<string, List<int>> inputIds) : base(inputIds) {
            OverrideType = overrideType;
        }
    }
}
