/*
 * Extends the generic paged request over sites with an optional partition identifier.
 */
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.SitesService
{
    public class QuerySite : GenericPagedRequest<ProtectorNet.Db.Site>
    {
        public int? PartitionId { get; set; }
    }
}
