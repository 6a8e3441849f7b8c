using System.Collections.Generic;

namespace ProtectorNet.WebServices.PanelsService
{
    /// <summary>
    /// The associations of a panel's inputs and outputs (GET /api/Panels/{id}/Associations).
    /// </summary>
    public class QueryPanelAssociationsResponse
    {
        public List<PanelAssociationView> Results { get; set; }
    }
}
