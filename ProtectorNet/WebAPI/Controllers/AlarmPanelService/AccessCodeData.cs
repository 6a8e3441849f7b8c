/*
 * Holds the shapes of alarm-panel access codes (index, name, value, length, partitions, attribute
 * flags), a paged query and an equality comparer. The comparer matches codes on index, name and
 * value together, and hashes the index combined with the value read as a number.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using System.Collections.Generic;

namespace ProtectorNet.WebAPI.Controllers.AlarmPanelService
{
    internal class AccessCodeEqualityComparer : IEqualityComparer<AccessCodeData>
    {
        public bool Equals(AccessCodeData b1, AccessCodeData b2)
        {
            // Two nulls compare equal; a single null never matches a non-null code.
            if (b2 == null && b1 == null)
                return true;
            else if (b1 == null || b2 == null)
                return false;
            else if (b1.SystemIndex == b2.SystemIndex && b1.Name == b2.Name && b1.Value == b2.Value)
                return true;

            return false;
        }

        public int GetHashCode(AccessCodeData bx)
        {
            // Value must parse as a uint or this throws, so a blank or non-numeric value cannot be
            // hashed; equal codes share one Value string, so their hashes agree. Example: index 3,
            // value "5" gives 3 XOR 5 = 6.
            return (bx.SystemIndex ^ uint.Parse(bx.Value)).GetHashCode();
        }
    }
    public class AccessCodeAttributesVals
    {
        public bool DuressCode { get; set; }
        public bool Supervisor { get; set; }
        public bool BellSquawk { get; set; }
        public bool OneTimeUse { get; set; }
        public bool RemoteAccessEnabled { get; set; }
        public bool CanBypassZone { get; set; }
    }

    public class AccessCodeData
    {
        public AccessCodeAttributesVals Attributes { get; set; }
        public uint AccessCodeLength { get; set; }
        public uint SystemIndex { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public List<uint> Partitions { get; set; }
    }

    /// <summary>
    /// <inheritdoc />
    /// </summary>
    public class AccessCodeQueryParam : GenericPagedRequest<AccessCodeData>
    {
        public int? PartitionId { get; set; }
        public int PanelId { get; set; }
        public uint PartitionIndex { get; set; }
        public uint AccessCodeIndex { get; set; }        
    }

    
}
