/*
 * Wraps the card-mapping records for one panel. It makes sure there is at least one record, checks
 * capacity, and gives the order in which the formatter writes the records.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.ByteTable;
using ProtectorNet.Db;
using ProtectorNet.Licensing.Abstract;

namespace ProtectorNet.Controllers.Gen1.ByteTables.PRS
{
    public class PRSCardMappingTableCollection : TableCollection<PRSCardMappingTable>
    {
        public PRSCardMappingTableCollection(uint panelId, IEnumerable<PRSCardMappingTable> data) : base(data)
        {
            // An empty input gets one all-zero record with flag None, so the table always has at
            // least one 16-byte entry to send.
            if (data.Count() == 0)
            {
                this.Data.Add(new PRSCardMappingTable()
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

            // The capacity limit is 100 records, which at 16 bytes each is 1600 bytes and spans
            // parts of 7 sectors.
            results.Add(this.ValidateMaxCapacity(100));

            results.AddRange(base.Validate(validationContext));
            return results;
        }

        public override IOrderedEnumerable<PRSCardMappingTable> AsOrdered()
        {
            // OrderBy is stable, so records that share a SortOrder keep their input order.
            return this.OrderBy(e => e.SortOrder);
        }
    }
}
