/*
 * Base for input results: the response status plus input id lists keyed by panel string, which the
 * constructor replaces with the caller's dictionary, null included.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using System.Collections.Generic;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public abstract class AffectInputsResponseBase
    {
        public ResponseStatus ResponseStatus { get; set; }

        public Dictionary<string, List<int>> InputIds { get; set; } = new Dictionary<string, List<int>>();

        public AffectInputsResponseBase(Dictionary<string, List<int>> inputIds)
        {
            InputIds = inputIds;
        }
    }
}
