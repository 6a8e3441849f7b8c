/*
 * Builds, stores and sends panel configuration tables for each tenant. Tables are generated for
 * hardware panels and then sent to live sessions, with flags to send them automatically or force a
 * resend. Stored tables and update state can be cleared per panel or for the whole tenant.
 */
using ProtectorNet.Controllers;
using System;
using System.Threading.Tasks;
using ProtectorNet.Db;

namespace ProtectorNet.ByteTable
{
    public interface IByteTableDirector
    {
        Task<PanelTableVersionInfo> GetLatestTableVersions(Guid tenantId, uint panelId);
        Task GenerateTablesForPanel(Guid tenantId, bool autoSend, bool forceSend, params HardwarePanel[] panels);
        Task SendStoredTables(Guid tenantId, bool forceSend, params IGen1PanelSession[] panels);
        Task ClearStoredTables(Guid tenantId, params uint[] panelIds);
        Task ClearAllStoredTables(Guid tenantId);
        Task ClearUpdatingState(Guid tenantId, uint panelId);
    }
}
