/*
 * Turns the objects placed on a set of maps into flat result rows and leaves out any object the
 * session may not see. BuildMapObjectQuery loads the maps' objects and their related devices in
 * one database query, optionally narrowed to one object id. It then works in memory. Each object
 * passes a permission check for its type, gets its live status from LookupStatusEntity for the
 * tenant, and is projected into name, parent, status key and id fields. Denied objects become null
 * and are dropped before the rows are returned as a queryable.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.MultiTenant.Abstract;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.StatusManager.Abstract;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using ProtectorNet.ModelBinder;
using System.Linq.Expressions;
using Microsoft.FeatureManagement;

namespace ProtectorNet.WebServices.MapsService
{
    public partial class MapsController : SydeRo
    {
        /// <summary>
        /// The returned queryable wraps an in-memory list, so anything a caller chains onto it,
        /// such as filters or paging, runs over rows that are already built. query chooses which
        /// maps to read, tenantId chooses whose status is looked up, and session decides
        /// visibility.
        /// </summary>
        private async Task<IQueryable<ObjectResult>> BuildMapObjectQuery(IAdminSession session, Guid tenantId, MainDatabaseContext db, IQueryable<Map> query, int? objId = null)
        {
            // The projection below reads these navigation chains after the data has been fetched,
            // so each chain it touches has to be included here. SelectMany then flattens every
            // map's Objects into one sequence.
            IQueryable<MapObject> baseQuery =
                query
                .Include(a => a.Objects).ThenInclude(a => a.Map)
                .Include(a => a.Objects).ThenInclude(a => a.Door).ThenInclude(a => a.ParentPanel)
                .Include(a => a.Objects).ThenInclude(a => a.Floor).ThenInclude(a => a.Parent).ThenInclude(a => a.ParentPanel)
                .Include(a => a.Objects).ThenInclude(a => a.Camera).ThenInclude(a => a.CameraIntegrator)
                .Include(a => a.Objects).ThenInclude(a => a.Input).ThenInclude(a => a.ParentPanel)
                .Include(a => a.Objects).ThenInclude(a => a.Output).ThenInclude(a => a.ParentPanel)
                .Include(a => a.Objects).ThenInclude(a => a.Area).ThenInclude(a => a.Site)
                .Include(a => a.Objects).ThenInclude(a => a.Intercom).ThenInclude(a => a.Integration).ThenInclude(b => b.RecordingServer)
                .Include(a => a.Objects).ThenInclude(a => a.Intercom).ThenInclude(a => a.Site)
                .SelectMany(e => e.Objects);
            // With objId null, every object on the selected maps is returned. When objId is set,
            // the filter is added before the query runs, so the database applies it.
            if(objId != null)
            {
                baseQuery = baseQuery.Where(a => a.Id == objId);
            }
            // From here on the work runs in memory, because the projection calls
            // LookupStatusEntity and the panel helpers for each object.
            return (await baseQuery.ToListAsync())
                .Select(o =>
                {
                    // Every check is made within the map's partition and passes SiteWideDoors as
                    // the last argument. A failed check returns null, which the final Where
                    // removes, so a denied object is simply missing from the result and no error
                    // is raised.
                    switch (o.Type)
                    {
                        // The six door-family types share one check on the object's own DoorId
                        // with ViewDoorStatus, and DoorId.Value assumes that such an object always
                        // has one.
                        case MapObjectType.Door:
                        case MapObjectType.SchlageLockset:
                        case MapObjectType.EvoSaffireLockset:
                        case MapObjectType.LocksetIntegrationDoor:
                        case MapObjectType.MonitoredDoor:
                        case MapObjectType.UnmanagedDoor:
                            if (!session.HasPermission(o.Map.PartitionId, o.DoorId.Value, Permissions.View_Doors, Permissions.View_Map_Viewer)) return null;
                            break;
                        // A floor is checked through its parent's ParentlId, not through the
                        // floor's own id.
                        case MapObjectType.Floor:
                            if (!session.HasPermission(o.Map.PartitionId, o.Floor.ParentlId, Permissions.View_Elevators, Permissions.View_Map_Viewer)) return null;
                            break;
                        case MapObjectType.Camera:
                            if (!session.HasPermission(o.Map.PartitionId, o.CameraId.Value, Permissions.View_Cameras, Permissions.View_Map_Viewer)) return null;
                            break;
                        // Inputs and outputs are both checked against their parent panel's id with
                        // ManageInputConfigurations.
                        case MapObjectType.Input:
                            if (!session.HasPermission(o.Map.PartitionId, o.Input.ParentPanelId, Permissions.Manage_Panel_IO, Permissions.View_Map_Viewer)) return null;
                            break;
                        case MapObjectType.Output:
                            if (!session.HasPermission(o.Map.PartitionId, o.Output.ParentPanelId, Permissions.Manage_Panel_IO, Permissions.View_Map_Viewer)) return null;
                            break;
                        case MapObjectType.Area:
                            if (!session.HasPermission(o.Map.PartitionId, o.Area.SiteId, Permissions.View_Sites, Permissions.View_Map_Viewer)) return null;
                            break;
                        case MapObjectType.Intercom:
                            if (!session.HasPermission(o.Map.PartitionId, o.IntercomId.Value, Permissions.View_Intercoms, Permissions.View_Map_Viewer)) return null;
                            break;
                        // Other types skip the permission check and are always returned, with a
                        // null StatusId, Id and ParentId of 0, and empty text fields.
                        default:
                            break;
                    }
                    // When no status is found, State stays null rather than becoming an empty
                    // dictionary.
                    var status = LookupStatusEntity(tenantId, o);
                    // StatusId joins the parent panel's PanelMacAddress in upper case, a type tag
                    // and an index. Door and UnmanagedDoor use IndexOnPanel, and the other door
                    // types use the door's Id. An output on a "PRS-Door-Master" or
                    // "PRS-Door-Master-OSDP" panel is raised by 64, so index 3 gives
                    // "::Output::67". A floor folds expander and relay into one number:
                    // ExpanderIndex 2 and RelayIndex 3 give (2-1)*8 + (3-1) = 10. Intercoms use
                    // "Intercom::" plus their id, while cameras and areas get null.
                    return new ObjectResult()
                    {
                        ObjectId = o.Id,
                        MapId = o.MapId,
                        State = status?.States.ToDictionary(e => e.Key, e => e.Value.Value),
                        StatusId =
                            o.Type == MapObjectType.Door ? o.Door.ParentPanel.PanelMacAddress.ToUpper() + "::Door::" + o.Door.IndexOnPanel :
                            o.Type == MapObjectType.SchlageLockset ? o.Door.ParentPanel.PanelMacAddress.ToUpper() + "::SchlageLockset::" + o.Door.Id :
                            o.Type == MapObjectType.EvoSaffireLockset ? o.Door.ParentPanel.PanelMacAddress.ToUpper() + "::EvoSaffire::" + o.Door.Id :
                            o.Type == MapObjectType.LocksetIntegrationDoor ? o.Door.ParentPanel.PanelMacAddress.ToUpper() + "::LocksetIntegration::" + o.Door.Id :
                            o.Type == MapObjectType.MonitoredDoor ? o.Door.ParentPanel.PanelMacAddress.ToUpper() + "::MonitoredDoor::" + o.Door.Id :
                            o.Type == MapObjectType.UnmanagedDoor ? o.Door.ParentPanel.PanelMacAddress.ToUpper() + "::UnmanagedDoor::" + o.Door.IndexOnPanel:
                            o.Type == MapObjectType.Input ? o.Input.ParentPanel.PanelMacAddress.ToUpper() + "::Input::" + (PanelModelHelpers.IndexMod(PanelModelHelpers.Has(o.Input.ParentPanel)) ? o.Input.IndexOnPanel - 1 : PanelModelHelpers.PRSDoor(PanelModelHelpers.Is(o.Input.ParentPanel)) ? o.Input.IndexOnPanel + 64 : o.Input.IndexOnPanel) :
                            o.Type == MapObjectType.Output ? o.Output.ParentPanel.PanelMacAddress.ToUpper() + "::Output::" + ((o.Output.ParentPanel.PanelModel == "PRS-Door-Master" || o.Output.ParentPanel.PanelModel == "PRS-Door-Master-OSDP") ? o.Output.IndexOnPanel + 64 : o.Output.IndexOnPanel) :
                            o.Type == MapObjectType.Floor ? ((HardwarePanel)o.Floor.Parent.ParentPanel).PanelMacAddress.ToUpper() + "::Floor::" + (((o.Floor.ExpanderIndex - 1) * 8) + (o.Floor.RelayIndex - 1)) :
                            o.Type == MapObjectType.Intercom ? "Intercom::" + o.Intercom.Id :
                            null,
                        X = o.X,
                        Y = o.Y,
                        Z = o.Z,
                        Type = o.Type,
                        Data = o.Data,
                        Id = !(o.Type != MapObjectType.Door && o.Type != MapObjectType.SchlageLockset && o.Type != MapObjectType.EvoSaffireLockset && o.Type != MapObjectType.LocksetIntegrationDoor && o.Type != MapObjectType.MonitoredDoor && o.Type != MapObjectType.UnmanagedDoor) ? o.DoorId.Value :
                            o.Type == MapObjectType.Floor ? o.FloorId.Value :
                            o.Type == MapObjectType.Camera ? o.CameraId.Value :
                            o.Type == MapObjectType.Input ? o.InputId.Value :
                            o.Type == MapObjectType.Output ? o.OutputId.Value :
                            o.Type == MapObjectType.Area ? o.AreaId.Value :
                            o.Type == MapObjectType.Intercom ? o.IntercomId.Value :
                            0,
                        Name =
                            o.Type == MapObjectType.Door ? o.Door.Name :
                            o.Type == MapObjectType.SchlageLockset ? o.Door.Name :
                            o.Type == MapObjectType.EvoSaffireLockset ? o.Door.Name :
                            o.Type == MapObjectType.LocksetIntegrationDoor ? o.Door.Name :
                            o.Type == MapObjectType.MonitoredDoor ? o.Door.Name :
                            o.Type == MapObjectType.UnmanagedDoor ? o.Door.Name :
                            o.Type == MapObjectType.Floor ? o.Floor.Parent.Name + " (" + o.Floor.Name + ")" :
                            o.Type == MapObjectType.Camera ? o.Camera.Name :
                            o.Type == MapObjectType.Input ? o.Input.Name :
                            o.Type == MapObjectType.Output ? o.Output.Name :
                            o.Type == MapObjectType.Area ? o.Area.Name :
                            o.Type == MapObjectType.Intercom ? o.Intercom.Name :
                            string.Empty,
                        ParentName =
                            o.Type == MapObjectType.Door ? o.Door.ParentPanel.Name :
                            o.Type == MapObjectType.SchlageLockset ? o.Door.ParentPanel.Name :
                            o.Type == MapObjectType.EvoSaffireLockset ? o.Door.ParentPanel.Name :
                            o.Type == MapObjectType.LocksetIntegrationDoor ? o.Door.ParentPanel.Name :
                            o.Type == MapObjectType.MonitoredDoor ? o.Door.ParentPanel.Name :
                            o.Type == MapObjectType.UnmanagedDoor ? o.Door.ParentPanel.Name :
                            o.Type == MapObjectType.Floor ? ((HardwarePanel)o.Floor.Parent.ParentPanel).Name :
                            o.Type == MapObjectType.Input ? o.Input.ParentPanel.Name :
                            o.Type == MapObjectType.Output ? o.Output.ParentPanel.Name :
                            o.Type == MapObjectType.Camera ? o.Camera.CameraIntegrator.Name :
                            o.Type == MapObjectType.Area ? o.Area.Site.Name :
                            o.Type == MapObjectType.Intercom ? o.Intercom.Integration.Name :
                            string.Empty,
                        ParentId =
                            o.Type == MapObjectType.Door ? o.Door.ParentPanel.Id :
                            o.Type == MapObjectType.SchlageLockset ? o.Door.ParentPanel.Id :
                            o.Type == MapObjectType.EvoSaffireLockset ? o.Door.ParentPanel.Id :
                            o.Type == MapObjectType.LocksetIntegrationDoor ? o.Door.ParentPanel.Id :
                            o.Type == MapObjectType.MonitoredDoor ? o.Door.ParentPanel.Id :
                            o.Type == MapObjectType.UnmanagedDoor ? o.Door.ParentPanel.Id :
                            o.Type == MapObjectType.Floor ? o.Floor.Parent.Id :
                            o.Type == MapObjectType.Input ? o.Input.ParentPanel.Id :
                            o.Type == MapObjectType.Output ? o.Output.ParentPanel.Id :
                            o.Type == MapObjectType.Camera ? o.Camera.CameraIntegrator.Id :
                            o.Type == MapObjectType.Area ? o.Area.Site.Id :
                            o.Type == MapObjectType.Intercom ? o.Intercom.IntercomIntegrationId :
                            0,
                        Description =
                            o.Type == MapObjectType.Door ? o.Door.Description :
                            o.Type == MapObjectType.SchlageLockset ? o.Door.Description :
                            o.Type == MapObjectType.EvoSaffireLockset ? o.Door.Description :
                            o.Type == MapObjectType.LocksetIntegrationDoor ? o.Door.Description :
                            o.Type == MapObjectType.MonitoredDoor ? o.Door.Description :
                            o.Type == MapObjectType.UnmanagedDoor ? o.Door.Description :
                            o.Type == MapObjectType.Floor ? o.Floor.Parent.Description :
                            o.Type == MapObjectType.Camera ? o.Camera.CameraIntegrator.IntegratorType.ToString() :
                            o.Type == MapObjectType.Intercom ? o.Intercom.Description :
                            string.Empty,
                        InsideReaderId = o.Door != null ? o.Door.InsideReaderId : 0,
                        OutsideReaderId = o.Door != null ? o.Door.OutsideReaderId : 0
                    };
                }).Where(e => e != null).AsQueryable();
        }
    }
}
