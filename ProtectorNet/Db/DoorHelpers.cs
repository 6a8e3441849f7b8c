/*
 * Checks and stages a new door on a door panel, together with its inside reader and, when enabled,
 * an outside reader. Names, ports, time zones, holiday groups and OSDP addresses are checked
 * against the panel's loaded collections and against the database. Any broken rule throws a
 * ValidationErrorException naming the request field at fault. Entities are only added to the
 * context; the method never calls SaveChanges. For Aperio panel models the method also overwrites
 * the request's InsideReaderIndexOnPanel.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;

using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.Db
{
    
    
    public static class DoorHelpers
    {
        
        public static async Task<Door> AddDoor(HttpRequest req, IAdminSession session, MainDatabaseContext db, Customer customer, IPanelModel panelModel, DoorPanel parentPanel, IAddDoor request)
        {
            // Door names must be unique among non-deleted doors of the same customer and site,
            // compared case-insensitively by lowering both sides, so "Lobby" collides with
            // "LOBBY".
            if(await db.AllDoors.Where(t => t is Door).AnyAsync(a => 
                a.CustomerId == customer.Id && 
                a.ParentPanel.SiteId == parentPanel.SiteId && 
                a.DeletedOn == default &&
                a.Name.ToLower() == request.Name.ToLower()))
            {
                throw new ValidationErrorException(new ValidationResult(Validation.NameInUse, new[] { nameof(IAddDoor.Name) }));
            }

            // Indexes at or above NumOfDoorsSupported are rejected, because ports are zero-based.
            if (request.IndexOnPanel >= panelModel.NumOfDoorsSupported)
            {
                throw new ValidationErrorException(new ValidationResult(Validation.DoorExceedMaximumPorts, new[] { nameof(IAddDoor.IndexOnPanel) }));
            }
            else if (parentPanel.Doors != null && parentPanel.Doors.Where(t => t is Door).Any(a => !a.DeletedOn.HasValue && a.IndexOnPanel == request.IndexOnPanel))
            {
                // The message shows a one-based port, so an IndexOnPanel of 0 is reported as port
                // 1. This in-memory check is skipped when the panel's Doors collection is null.
                throw new ValidationErrorException(new ValidationResult(string.Format(Validation.DoorPortInUse, request.IndexOnPanel + 1), new[] { nameof(IAddDoor.IndexOnPanel) }));
            }

            // An inside reader port is required unless the panel is Aperio. Because this is an
            // if/else-if chain, only the first matching condition raises an error.
            if (!request.InsideReaderIndexOnPanel.HasValue && parentPanel.IsNot().Aperio())
            {
                throw new ValidationErrorException(new ValidationResult(Validation.ReaderPortRequired, new[] { nameof(IAddDoor.InsideReaderIndexOnPanel) }));
            }
            else if (parentPanel.Readers != null && parentPanel.Readers.Any(a => !a.DeletedOn.HasValue && a.IndexOnPanel == request.InsideReaderIndexOnPanel))
            {
                // Only non-deleted readers already on the panel count as occupying a port.
                throw new ValidationErrorException(new ValidationResult(string.Format(Validation.ReaderPortInUse, request.InsideReaderIndexOnPanel + 1), new[] { nameof(IAddDoor.InsideReaderIndexOnPanel) }));
            }
            else if (request.OutsideReaderEnabled && parentPanel.Readers != null && parentPanel.Readers.Any(a => !a.DeletedOn.HasValue && a.IndexOnPanel == request.OutsideReaderIndexOnPanel))
            {
                // The outside reader port is checked only when the request enables an outside
                // reader.
                throw new ValidationErrorException(new ValidationResult(string.Format(Validation.ReaderPortInUse, request.OutsideReaderIndexOnPanel + 1), new[] { nameof(IAddDoor.OutsideReaderIndexOnPanel) }));
            }

            // The site's area numbered 0 becomes both the inside and outside area. If no such area
            // exists, FirstOrDefaultAsync yields null and the door gets no areas.
            var bothArea = await db.Areas.Where(a => a.SiteId == parentPanel.SiteId && a.AreaNumber == 0).FirstOrDefaultAsync();

            // These names are matched exactly, and case-sensitively, against panelModel.Name
            // further down.
            var aperioSupportedPanel = new[] { "POE-Aperio-2D", "POE-Aperio-4D", "POE-Aperio-8D" };

            #region Add Door
            // Repeats the door-port check against the database. This catches conflicts the
            // in-memory check missed, for example when parentPanel.Doors was null.
            if (await db.Panels.FilterSoftDeleted().Where(a => a.Id == request.ParentPanelId).Where(t => t is DoorPanel).SelectMany(a => a.Doors).FilterSoftDeleted().Where(t => t is Door).AnyAsync(a => a.IndexOnPanel == request.IndexOnPanel))
            {
                throw new ValidationErrorException(new ValidationResult(string.Format(Validation.DoorPortInUse, request.IndexOnPanel + 1), new[] { nameof(IAddDoor.IndexOnPanel) }));
            }
            // The door time zone must pass the session's permission filter for adding or editing
            // doors, must not be soft-deleted, and must share the panel's partition. Otherwise the
            // lookup yields null.
            var dtz = await db.DoorTimeZones.FilterActorByPermission(session, Permissions.Add_Doors, Permissions.Edit_Doors).FilterSoftDeleted().Where(a => a.Id == request.DoorTimeZoneId && a.PartitionId == parentPanel.PartitionId).FirstOrDefaultAsync();

            if (dtz == null)
            {
                throw new ValidationErrorException(new ValidationResult(Validation.DoorTimeZoneNotFound, new[] { nameof(IAddDoor.DoorTimeZoneId) }));
            }

            // The holiday door group is looked up under the same rules, with its own add
            // permission.
            var hdg = await db.HolidayDoorGroups.FilterActorByPermission(session, Permissions.Add_Door_Holiday_Groups, Permissions.Edit_Doors).FilterSoftDeleted().Where(a => a.Id == request.HolidayTimeZoneGroupId && a.PartitionId == parentPanel.PartitionId).FirstOrDefaultAsync();

            if (hdg == null)
            {
                throw new ValidationErrorException(new ValidationResult(Validation.HolidayGroupNotFound, new[] { nameof(IAddDoor.HolidayTimeZoneGroupId) }));
            }

            // The door takes its customer from the parent panel, not from the customer argument.
            Door door = new Door(parentPanel.Customer, parentPanel, dtz, hdg, request.Name, request.Description, request.IndexOnPanel.Value, request.AperioAddress)
            {
                InsideArea = bothArea,
                OutsideArea = bothArea
            };
            db.AllDoors.Add(door);

            // On the listed Aperio models the inside reader is forced onto the door's own port.
            // For example, a door at index 2 gets its inside reader at index 2, whatever the
            // request asked for. Because the request object itself is changed, every later check
            // and the Reader constructor see the new index.
            if(aperioSupportedPanel.Contains(panelModel.Name))
            {
                request.InsideReaderIndexOnPanel = door.IndexOnPanel;
                door.AperioAddress = request.AperioAddress;
            }
            #endregion

            #region Add Reader
            // The inside reader port is checked against the database after the Aperio override, so
            // the overridden index is the one tested.
            if (await db.Panels.FilterSoftDeleted().Where(a => a.Id == request.ParentPanelId).Where(t => t is DoorPanel).SelectMany(a => a.Readers).FilterSoftDeleted().AnyAsync(a => a.IndexOnPanel == request.InsideReaderIndexOnPanel))
            {
                throw new ValidationErrorException(new ValidationResult(string.Format(Validation.ReaderPortInUse, request.InsideReaderIndexOnPanel + 1), new[] { nameof(IAddDoor.InsideReaderIndexOnPanel) }));
            }
            else if (request.InsideReaderIndexOnPanel >= panelModel.NumOfReadersSupported)
            {
                // Reader ports are zero-based like door ports, so an index equal to
                // NumOfReadersSupported is already out of range.
                throw new ValidationErrorException(new ValidationResult(Validation.ReaderExceedMaximumPort, new[] { nameof(IAddDoor.InsideReaderIndexOnPanel) }));
            }
            Reader insideReader = new Reader(door.Customer, (DoorPanel)door.ParentPanel, request.InsideReaderName, request.InsideReaderDescription, request.InsideReaderIndexOnPanel.Value);
            // An OSDP address is applied only when the panel supports OSDP and the request
            // supplies one. In any other case the requested address is ignored. Duplicates are
            // looked for among the panel's loaded, non-deleted readers.
            if (parentPanel.Has().SupportForOSDP() && request.InsideReaderOSDPAddress.HasValue)
            {
                var dupAddress = parentPanel.Readers.FirstOrDefault(a => !a.DeletedOn.HasValue && a.OSDPAddress == request.InsideReaderOSDPAddress.Value);
                if (dupAddress != null)
                {
                    throw new ValidationErrorException(new ValidationResult(string.Format(Validation.OSDPAddressInUse, request.InsideReaderOSDPAddress.Value, dupAddress.Name), new[] { nameof(IAddDoor.InsideReaderOSDPAddress) }));
                }
                insideReader.OSDPAddress = request.InsideReaderOSDPAddress.Value;
            }
            db.Readers.Add(insideReader);
            door.InsideReader = insideReader;

            // This query runs against the database, so the inside reader just added to the context
            // is not counted. Reader names share the door-name scope: same customer, same site,
            // not deleted, case-insensitive.
            if (await db.Readers.AnyAsync(a => a.CustomerId == customer.Id && a.ParentPanel.SiteId == parentPanel.SiteId && a.DeletedOn == default && a.Name.ToLower() == request.InsideReaderName.ToLower()))
            {
                throw new ValidationErrorException(new ValidationResult(Validation.ReaderNameInUse, new[] { nameof(IAddDoor.InsideReaderName) }));
            }

            // The outside reader goes through its own checks: port bound, the Aperio firmware
            // types, motion settings, port occupancy and name uniqueness. Each failure throws
            // before the reader is created.
            if (request.OutsideReaderEnabled)
            {
                if (request.OutsideReaderIndexOnPanel >= panelModel.NumOfReadersSupported)
                {
                    throw new ValidationErrorException(new ValidationResult(Validation.ReaderExceedMaximumPort, new[] { nameof(IAddDoor.OutsideReaderIndexOnPanel) }));
                }
                else if (panelModel.FirmwareDeviceType == FirmwareDeviceType.APERIO4 || panelModel.FirmwareDeviceType == FirmwareDeviceType.APERIO8 || panelModel.FirmwareDeviceType == FirmwareDeviceType.APERIO2)
                {
                    throw new ValidationErrorException(new ValidationResult(Validation.AperioSingleReaderOnly, new[] { nameof(IAddDoor.OutsideReaderEnabled) }));
                }
                else if (parentPanel.IntegratedMotionEnabled && parentPanel.IsNot().PRS())
                {
                    throw new ValidationErrorException(new ValidationResult(Validation.SingleReaderWithMotion, new[] { nameof(IAddDoor.OutsideReaderEnabled) }));
                }

                if (await db.Panels.FilterSoftDeleted().Where(a => a.Id == request.ParentPanelId).Where(t => t is DoorPanel).SelectMany(a => a.Readers).FilterSoftDeleted().AnyAsync(a => a.IndexOnPanel == request.OutsideReaderIndexOnPanel))
                {
                    throw new ValidationErrorException(new ValidationResult(string.Format(Validation.ReaderPortInUse, request.OutsideReaderIndexOnPanel + 1), new[] { nameof(IAddDoor.OutsideReaderIndexOnPanel) }));
                }

                if (await db.Readers.AnyAsync(a => a.CustomerId == customer.Id && a.ParentPanel.SiteId == parentPanel.SiteId && a.DeletedOn == default && a.Name.ToLower() == request.OutsideReaderName.ToLower()))
                {
                    throw new ValidationErrorException(new ValidationResult(Validation.ReaderNameInUse, new[] { nameof(IAddDoor.OutsideReaderName) }));
                }

                Reader outsideReader = new Reader(door.Customer, (DoorPanel)door.ParentPanel, request.OutsideReaderName, request.OutsideReaderDescription, request.OutsideReaderIndexOnPanel.Value);
                // OSDP handling for the outside reader mirrors the inside reader's.
                if (parentPanel.Has().SupportForOSDP() && request.OutsideReaderOSDPAddress.HasValue)
                {
                    var dupAddress = parentPanel.Readers.FirstOrDefault(a => !a.DeletedOn.HasValue && a.OSDPAddress == request.OutsideReaderOSDPAddress.Value);
                    if (dupAddress != null)
                    {
                        throw new ValidationErrorException(new ValidationResult(string.Format(Validation.OSDPAddressInUse, request.OutsideReaderOSDPAddress.Value, dupAddress.Name), new[] { nameof(IAddDoor.OutsideReaderOSDPAddress) }));
                    }
                    outsideReader.OSDPAddress = request.OutsideReaderOSDPAddress.Value;
                }
                db.Readers.Add(outsideReader);
                door.OutsideReader = outsideReader;
            }
            #endregion

            // The returned door carries its readers and areas. Persisting them depends on a later
            // save of the same context.
            return door;
        }
    }
}
