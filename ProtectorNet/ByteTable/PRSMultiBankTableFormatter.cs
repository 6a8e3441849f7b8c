/*
 * Declares the base shape for PRS table formatters that span several banks: each subclass must
 * supply both the byte population from a data collection and the packets that are produced from
 * it.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace ProtectorNet.ByteTable
{
    public abstract class PRSMultiBankTableFormatter<T, CT> : TableFormatter<T, CT>
    {
        public PRSMultiBankTableFormatter(uint panelId) : base(panelId)
        {
        }

        public abstract override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, CT data);

        public abstract override IEnumerable<TablePacket> GetTablePackets();
    }
}
