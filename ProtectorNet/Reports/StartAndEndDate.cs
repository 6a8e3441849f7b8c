/*
 * Holds one start and one end as plain DateTime values.
 */
using System;

namespace ProtectorNet.Reports
{
    public class StartAndEndDate
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
