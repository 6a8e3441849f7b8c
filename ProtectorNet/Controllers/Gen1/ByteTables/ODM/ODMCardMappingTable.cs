/*
 * Holds one card-mapping record for this panel series: incoming and outgoing site codes and card
 * numbers, a bit count, a mapping flag and a sort position.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using ProtectorNet.ByteTable;
using ProtectorNet.Db;

namespace ProtectorNet.Controllers.Gen1.ByteTables.ODM
{
    public class ODMCardMappingTable : IValidatableObject
    {
        public CardMappingFlag MappingFlag { get; set; }

        public UInt32 SiteCodeIn { get; set; }

        public UInt32 SiteCodeOut { get; set; }

        public int NumOfBits { get; set; }

        public UInt32 CardNumberIn { get; set; }

        public UInt32 CardNumberOut { get; set; }

        public int SortOrder { get; set; }

        /// <summary>
        /// Always returns an empty list, so each record passes validation on its own.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            return results;
        }
    }
}
