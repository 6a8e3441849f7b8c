/*
 * One stored table as the send step reads it back: the version it was generated at (the field is
 * spelled Verison by its callers) and its packets, in the order they go to the panel.
 */
using ProtectorNet.Controllers;
using System.Collections.Generic;

namespace ProtectorNet.ByteTable
{
    public class ByteTableData
    {
        public uint Verison { get; set; }

        public List<TablePacket> Packets { get; } = new List<TablePacket>();
    }
}
