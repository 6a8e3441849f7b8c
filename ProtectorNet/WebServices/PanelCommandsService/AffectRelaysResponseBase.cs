/*
 * Base for relay results: the response status plus relay id lists keyed by panel string. The
 * get-only dictionary can be replaced only by the constructor.
 */
using System.Collections.Generic;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public abstract class AffectRelaysResponseBase
    {
        public ResponseStatus ResponseStatus { get; set; }

        public Dictionary<string, List<int>> RelayIds { get; } = new Dictionary<string, List<int>>();

        public AffectRelaysResponseBase(Dictionary<string,List<int>> relayIds)
        {
        RelayIds = relayIds;
        }

    }
}
