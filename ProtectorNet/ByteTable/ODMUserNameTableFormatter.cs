/*
 * The user name table of an ODM panel. Its rows are the panel's user rows, which carry no name
 * (ODMUserTable has card, PIN and schedules only), and the protocol has no server packet for a
 * name table, so it formats to no packets; the full update leaves this table out.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;

namespace ProtectorNet.ByteTable
{
    public class ODMUserNameTableFormatter : TableFormatter<ODMUserTable, ODMUserTableCollection>
    {
        public ODMUserNameTableFormatter(uint panelId) : base(panelId)
        {
        }

        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ODMUserTableCollection data)
        {
        }

        public override IEnumerable<TablePacket> GetTablePackets() => Packets;
    }
}
