/*
 * Relay override result that echoes the requested override type and passes the relay id lists,
 * keyed by panel string, to AffectRelaysResponseBase.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class OverrideRelayResponse : AffectRelaysResponseBase
    {
        public RelayOverrideType OverrideType { get; set; }

        public OverrideRelayResponse(RelayOverrideType overrideType, Dictionary<string, List<int>> relayIds)
            : base(relayIds)
        {
            OverrideType = overrideType;
        }
    }
}
