/*
 * Holds the card-mapping records for one panel. It adds a placeholder when none are given, checks
 * capacity, and orders the records for the formatter.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.ByteTable;
using ProtectorNet.Db;
using ProtectorNet.Licensing.Abstract;

namespace ProtectorNet.Controllers.Gen1.ByteTables.ODM
{
    public class ODMCardMappingTableCollection : TableCollection<ODMCardMappingTable>
    {
        public ODMCardMappingTableCollection(uint panelId, IEnumerable<ODMCardMappingTable> data) : base(data)
        {
            // With no input records, one zeroed record with flag None is added, so the formatter
            // always writes at least one 16-byte entry.
            if (data.Count() == 0)
            {
                this.Data.Add(new ODMCardMappingTable()
                {
                    MappingFlag = CardMappingFlag.None,
                    SiteCodeIn = 0,
                    SiteCodeOut = 0,
                    NumOfBits = 0,
                    CardNumberIn = 0,
                    CardNumberOut = 0,
                    SortOrder = 0
                });
            }
        }

        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            // The capacity check is given 100 records, which is 1600 bytes at 16 bytes per record.
            results.Add(this.ValidateMaxCapacity(100));

            results.AddRange(base.Validate(validationContext));

            return results;
        }

        public override IOrderedEnumerable<ODMCardMappingTable> AsOrdered()
        {
            // Sorts by SortOrder ascending; OrderBy is stable, so equal SortOrder values keep
            // their input order.
            return this.OrderBy(e => e.SortOrder);
        }
    }
}
