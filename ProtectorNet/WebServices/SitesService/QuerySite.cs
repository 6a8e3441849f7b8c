/*
 * Request model for querying sites, extending the generic paged request with an optional partition
 * id.
 */
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.SitesService;

public class QuerySite : GenericPagedRequest<Site>
{
    public int? PartitionId { get; set; }

    public QuerySite()
    { }
}
