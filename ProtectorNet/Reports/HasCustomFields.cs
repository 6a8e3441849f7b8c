/*
 * Base for report rows that carry custom fields: each is a name and a text value, optionally tied
 * to a partition id.
 */
using System.Collections.Generic;

namespace ProtectorNet.Reports

{
    public class HasCustomFields
    {
        public IEnumerable<CustomFieldData> CustomFields { get; set; }

        public class CustomFieldData
        {
            public string Name { get; set; }
            public string Value { get; set; }
            public int? PartitionId { get; set; }
        }
    }
}
