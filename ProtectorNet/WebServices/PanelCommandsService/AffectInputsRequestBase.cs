/*
 * Base for input requests: a settable list of input ids, empty unless the request supplies one.
 */
using ProtectorNet.Lang;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public abstract class AffectInputsRequestBase
    {
        public List<int> InputIds { get; set; } = new List<int>();
    }
}
