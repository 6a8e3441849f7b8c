/*
 * Builds the input and output status records returned by the status service, one per
 * IOStatusDevice row. Each builder derives the index the status tracker uses for the point from
 * the panel type and the row's IndexOnPanel. It then looks up the tracked child entity under the
 * panel given by ParentId and merges its health and state with the row's stored fields and the
 * panel's login state. Finally it translates the stored Function name: types in PRS_TYPES and the
 * two named POE models store current usage names, while other types store old names that are
 * mapped to current ones.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.StatusService
{
    /// <summary>
    /// Status services. Retrieve status of devices
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public partial class StatusService : ProtectorNet.WebServices.SydeRo
    {
        private async Task<IOStatusRecord> GetInputStatusRecord(HCCustomSession session, IOStatusDevice row)
        {
            // The tracker index is IndexOnPanel shifted by type. For example, IndexOnPanel 3
            // becomes 67 on a PRS door type, stays 3 on a PRS or IO type and becomes 2 on any
            // other type. Door types are tested first, so they take the +64 even if they also
            // appear in another list.
            int index = row.IndexOnPanel;
            if (PanelModelHelpers.PRS_DOOR_TYPES.Contains(row.Type))
                index += 64;
            else if (!PanelModelHelpers.PRS_TYPES.Contains(row.Type) && !PanelModelHelpers.IO_TYPES.Contains(row.Type))
                index--;

            // The cast yields null when no child is tracked at that index or the child is not an
            // InputStatusEntity; the record then reports Health Unknown and a null State.
            var entity = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Panel, row.ParentId, StatusEntityCategory.Input, index) as InputStatusEntity;

            // StatusId is built from the adjusted tracker index, while IndexOnPanel keeps the
            // row's raw value, so the two can differ.
            var record = new IOStatusRecord
            {
                Id = row.Id,
                Name = row.Name,
                Category = row.Category,
                Type = PanelStatusEntity.MapPanelModel(row.Type).ToString(),
                StatusId = $"{row.Identifier}::Input::{index}",
                IndexOnPanel = row.IndexOnPanel,
                Online = await _panelStateManager.IsLoggedIn(row.Identifier),
                Health = entity?.GetHealthSummary(true) ?? HealthStatus.Unknown,
                State = entity?.States.ToDictionary(e => e.Key, e => e.Value.Value),
                DoorIndex = row.DoorIndex,
                AssociatedDoor = row.AssociatedDoor,
                PartitionId = row.PartitionId,
                ParentId = row.ParentId
            };

            // Types matching here store current IOInputUsage names. A name that fails to parse
            // leaves Function unset, as does an unparsable old name in the other branch.
            if (PanelModelHelpers.PRS_TYPES.Contains(row.Type) || row.Type == "POE-IO-64" || row.Type == "POE-Elevator-64")
            {
                if (Enum.TryParse(row.Function, out IOInputUsage usage))
                    record.Function = usage.ToString();
            }
            else if (Enum.TryParse(row.Function, out IOInputUsageOld oldUsage))
            {
                // Older models store IOInputUsageOld names, which are mapped to the current names.
                // Fire_Alarm (the emergency alarm) is written as the literal "Emergency_Alarm". Any unmapped old
                // value passes through under its old name.
                record.Function = oldUsage switch
                {
                    IOInputUsageOld.Aux_In => IOInputUsage.Aux_In.ToString(),
                    IOInputUsageOld.Request_to_Exit => IOInputUsage.Door_Request_to_Exit.ToString(),
                    IOInputUsageOld.Fire_Alarm => "Emergency_Alarm",
                    IOInputUsageOld.Door_Contact => IOInputUsage.Door_Contact.ToString(),
                    _ => oldUsage.ToString()
                };
            }

            return record;
        }

        /// <summary>
        /// Mirrors the input builder, but with relay usage enums and a simpler index rule.
        /// </summary>
        private async Task<IOStatusRecord> GetOutputStatusRecord(HCCustomSession session, IOStatusDevice row)
        {
            // Outputs only get the +64 shift for PRS door types and are never decremented:
            // IndexOnPanel 3 gives 67 on a door type and 3 on every other type.
            int index = row.IndexOnPanel + (PanelModelHelpers.PRS_DOOR_TYPES.Contains(row.Type) ? 64 : 0);

            // As for inputs, a missing entity or one that is not an OutputStatusEntity leaves
            // Health Unknown and State null.
            var entity = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Panel, row.ParentId, StatusEntityCategory.Output, index) as OutputStatusEntity;

            var record = new IOStatusRecord
            {
                Id = row.Id,
                Name = row.Name,
                Category = row.Category,
                Type = PanelStatusEntity.MapPanelModel(row.Type).ToString(),
                StatusId = $"{row.Identifier}::Output::{index}",
                IndexOnPanel = row.IndexOnPanel,
                Online = await _panelStateManager.IsLoggedIn(row.Identifier),
                Health = entity?.GetHealthSummary(true) ?? HealthStatus.Unknown,
                State = entity?.States.ToDictionary(e => e.Key, e => e.Value.Value),
                DoorIndex = row.DoorIndex,
                AssociatedDoor = row.AssociatedDoor,
                PartitionId = row.PartitionId,
                ParentId = row.ParentId
            };

            // This is the same type test as for inputs, here choosing between IORelayUsage and
            // IORelayUsageOld names; a failed parse leaves Function unset.
            if (PanelModelHelpers.PRS_TYPES.Contains(row.Type) || row.Type == "POE-IO-64" || row.Type == "POE-Elevator-64")
            {
                if (Enum.TryParse(row.Function, out IORelayUsage usage))
                    record.Function = usage.ToString();
            }
            else if (Enum.TryParse(row.Function, out IORelayUsageOld oldUsage))
            {
                // Only the alarm interface, the strike and the buzzer are mapped. Any other old relay usage keeps its
                // old name.
                record.Function = oldUsage switch
                {
                    IORelayUsageOld.Alarm_Interface => IORelayUsage.Alarm_Controller_Interface.ToString(),
                    IORelayUsageOld.Door_Strike => IORelayUsage.Door_Strike.ToString(),
                    IORelayUsageOld.External_Buzzer => IORelayUsage.Door_External_Buzzer.ToString(),
                    _ => oldUsage.ToString()
                };
            }

            return record;
        }
    }
}
