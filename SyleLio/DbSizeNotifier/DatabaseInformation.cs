/*
 * One size snapshot of a tenant database: product, edition, size limit, size and percent used,
 * stamped with the UTC time it was queried.
 */
using System;

namespace ProtectorNet.DbSizeNotifier
{
    public class DatabaseInformation
    {
        public DateTime QueriedOn { get; set; }
        public string Product { get; set; }
        public string Edition { get; set; }
        public bool Express { get; set; }
        public int SizeLimit { get; set; }
        public decimal Size { get; set; }
        public decimal Percent { get; set; }
    }
}
