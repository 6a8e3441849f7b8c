/*
 * Carries one snapshot of a tenant database: when it was read, its product and edition, its size
 * and size limit, and the percentage used.
 */
using System;

namespace ProtectorNet.DbSizeNotifier
{
    public class DatabaseInformation
    {
        public DateTime QueriedOn { get; set; }
        public String Product { get; set; }
        public String Edition { get; set; }
        public bool Express { get; set; }
        public int SizeLimit { get; set; }
        public decimal Size { get; set; }
        public decimal Percent { get; set; }
    }
}
