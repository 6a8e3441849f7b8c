/*
 * Site detail model whose Panels collection holds panel ids and starts as an empty list rather
 * than null.
 */
using System.Collections.Generic;

namespace ProtectorNet.WebServices.SitesService;

public class SiteDefinition
{
    public int Id { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public int PartitionId { get; set; }

    public IEnumerable<int> Panels { get; set; } = new List<int>();
}
