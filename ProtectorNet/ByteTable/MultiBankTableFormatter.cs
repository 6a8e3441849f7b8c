/*
 * Declares an abstract TableFormatter subclass that hands the panel id to the base constructor. It
 * re-declares PopulateDataArray and GetTablePackets as abstract, so every concrete subclass must
 * supply both the data-array fill from tenant, customer, site time zone and CT data, and the
 * packet sequence.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.Controllers;
using ProtectorNet.ByteTable;
using ProtectorNet.Controllers.Gen1.Abstract;
using Db = ProtectorNet.Db;

namespace ProtectorNet.ByteTable
{
    public abstract class MultiBankTableFormatter<T,CT> : ProtectorNet.ByteTable.TableFormatter<T,CT>
    {
        public MultiBankTableFormatter(uint panelId):base(panelId)
        {
        }
        public override abstract void PopulateDataArray(Guid tenantId, Db.Customer customer, TimeZoneInfo siteTimeZone, CT data);
        public override abstract IEnumerable<ProtectorNet.Controllers.TablePacket> GetTablePackets();
    }
}
