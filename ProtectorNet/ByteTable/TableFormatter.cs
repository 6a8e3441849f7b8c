/*
 * Base of every byte-table formatter: turns one table's collection (CT, rows of T) into the
 * TablePacket pieces that are stored as files and sent to the panel (PanelId addresses them).
 * PrepareAsync runs first where a formatter needs more than the rows (the panel config formatters
 * read the licensed card formats); PopulateDataArray then writes the rows into the table image,
 * and GetTablePackets cuts the image into packets, collected in Packets.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.ByteTable
{
    public abstract class TableFormatter<T, CT>
    {
        protected TableFormatter(uint panelId)
        {
            PanelId = panelId;
        }

        public uint PanelId { get; }

        public List<TablePacket> Packets { get; } = new List<TablePacket>();

        /// <summary>
        /// Nothing to prepare by default.
        /// </summary>
        public virtual Task PrepareAsync(Guid tenantId, Customer customer) => Task.CompletedTask;

        public abstract void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, CT data);

        public abstract IEnumerable<TablePacket> GetTablePackets();
    }
}
