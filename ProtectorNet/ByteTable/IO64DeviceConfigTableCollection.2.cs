/*
 * Keeps a list of device config entries, rejects more than eight of them during validation and
 * orders them by device address.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    public class IO64DeviceConfigTableCollection : TableCollection<IO64DeviceConfigTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var ret = new List<ValidationResult>();

            // Nine entries give one error formatted with 8 and 9, while eight or fewer give none,
            // so an empty collection passes.
            if (this.Count > 8)
                ret.Add(new ValidationResult(string.Format(ByteTables.Device_MaximumConfigEntries, 8, Count))) ;
          
            return ret;
        }

        public override IOrderedEnumerable<IO64DeviceConfigTable> AsOrdered()
        {
            // OrderBy is a stable sort, so entries that share an address keep their insertion
            // order.
            return this.OrderBy(a => a.DeviceAddress);
        }

        public IO64DeviceConfigTableCollection()
        {
        }
        public IO64DeviceConfigTableCollection(IEnumerable<IO64DeviceConfigTable> data) : base(data)
        {
        }
    }
}
