/*
 * Base for relay requests: a settable list of relay ids, empty unless the request supplies one.
 */
using ProtectorNet.Lang;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public abstract class AffectRelaysRequestBase
    {
        public List<int> RelayIds { get; set; } = new List<int>();
    }
}
