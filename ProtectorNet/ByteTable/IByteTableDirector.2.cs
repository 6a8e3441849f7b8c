/*
 * Declares asynchronous table operations scoped by tenant, with panels given as uint ids,
 * HardwarePanel objects or live sessions. Generation can send immediately when autoSend is true;
 * otherwise stored tables are sent or cleared later.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Db;

namespace ProtectorNet.ByteTable
{
    public interface IByteTableDirector
    {
        Task<PanelTableVersionInfo> GetLatestTableVersions(Guid tenantId, uint panelId);

        Task GenerateTablesForPanel(Guid tenantId, bool autoSend, params HardwarePanel[] panels);

        Task SendStoredTables(Guid tenantId, params IGen1PanelSession[] panels);

        Task ClearStoredTables(Guid tenantId, params uint[] panelIds);

        Task ClearAllStoredTables(Guid tenantId);

        Task ClearUpdatingState(Guid tenantId, uint panelId);
    }
}
