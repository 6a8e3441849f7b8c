/*
 * Base for floor requests: a settable list of floor ids, empty unless the request supplies one.
 */
using ProtectorNet.Lang;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public abstract class AffectFloorsRequestBase
    {
        public List<int> FloorIds { get; set; } = new List<int>();
    }
}
