/*
 * Changes the camera preset stored on one camera association of an elevator, and declares the
 * request and response shapes for door and elevator camera associations. The action opens a
 * database context and gets the admin session. It then finds the elevator through non-deleted
 * elevator panels, filtered by the session's permissions, and looks for the association among that
 * elevator's loaded associations. It writes the preset and saves. A missing elevator gives
 * not-found, and a missing association gives a validation error.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
   public partial class CameraAssociationService : SydeRo
   {
      // POST /api/Elevators/{elevatorId}/Cameras/{id}/Preset/{cameraPreset}
      [RequiresAccessToAnyPartition(Permissions.Manage_Elevator_Cameras)] // Anyone who can remvoe a feed can delete an association
      [HttpPost("/api/Elevators/{ElevatorId}/Cameras/{Id}/Preset/{CameraPreset}")]
      public async Task<ActionResult<UpdateElevatorAssociationPresetResponse>> UpdateElevatorAssociation([FromRoute] int id, [FromRoute] int elevatorId, [FromRoute] string cameraPreset)
      {
         // The context is disposed when the action returns, so SaveChangesAsync must run inside
         // this block while the association is still tracked.
         using (MainDatabaseContext ctx = await GetDb())
         {
            HCCustomSession s = await GetAdminSession();

            // Elevators are reached only through panels that are ElevatorPanel and not
            // soft-deleted, so an elevator on a deleted panel is not found even when its own row
            // is not deleted. The permission filter uses the same flags as the attribute above.
            Elevator? elevator = await ctx.Panels
               .Where(a => a is ElevatorPanel)
               .Select(a => (ElevatorPanel)a)
               .FilterSoftDeleted()
               .SelectMany(a => a.Elevators)
               .FilterSoftDeleted()
               .FilterDevicesByPermission<Elevator, ElevatorPanel>(s, Permissions.Manage_Elevator_Cameras)
               .Where(a => a.Id == elevatorId)
               .Include(nameof(Elevator.Associations))
               .FirstOrDefaultAsync();

            // The result is also null when the elevator is soft-deleted or outside the operator's
            // permissions, so all three cases answer not-found the same way.
            if (elevator == null)
               return new NotFoundObjectResult(elevatorId);

            // Searches in memory the associations loaded by the Include above. An association id
            // that belongs to another elevator gives null here.
            CameraAssociation? association = elevator.Associations.Where(a => a.Id == id).FirstOrDefault();
            // Both ElevatorId and Id are named as failing members, because it is the pair that did
            // not match.
            if (association == null)
               return await ReturnValidationError(id, new ValidationResult(Lang.Validation.CameraNoAssociation, new[] { $"{nameof(UpdateElevatorAssociationPresetResponse.ElevatorId)}", $"{nameof(UpdateElevatorAssociationPresetResponse.Id)}" }));

            // The route string is stored as given, and changing the tracked entity is what lets
            // SaveChangesAsync write it.
            association.CameraPreset = cameraPreset;

            await ctx.SaveChangesAsync();

            // The response echoes the route values rather than reading the row back.
            return new OkObjectResult(new UpdateElevatorAssociationPresetResponse 
                                                       {
                                                          CameraPreset = cameraPreset,
                                                          Id = id,
                                                          ElevatorId = elevatorId,
                                                       });
         }
      }
   }

   /// <summary>
   /// Adds the elevator id to the generic delete result.
   /// </summary>
   public class RemoveElevatorAssociationResponse : GenericDeleteResponse
   {
      /// <summary>
      /// Elevator 
      /// </summary>
      public int ElevatorId { get; set; }
   }

   public class RemoveDoorAssociationResponse : GenericDeleteResponse
   {
      /// <summary>
      /// Door identity
      /// </summary>
      public int DoorId { get; set; }
   }

   public class AddDoorAssociation
   {
      /// <summary>
      /// Set to true if assocation is primary (and show up on screen)
      /// </summary>
      public bool IsPrimary { get; set; }

      /// <summary>
      /// Camera preset to use.
      /// </summary>
      public string CameraPreset { get; set; }
   }

   public class AddDoorAssociationResponse : GenericAddResponse
   {
      public int DoorId { get; set; }
   }

   /// <summary>
   /// Id comes from GenericAddResponse, and the action above fills it with the association id.
   /// </summary>
   public class UpdateElevatorAssociationPresetResponse : GenericAddResponse
   {
      public int ElevatorId { get; set; }

      public string CameraPreset { get; set; }
   }

   public class UpdateDoorAssociationPresetResponse : GenericAddResponse
   {
      public int DoorId { get; set; }

      public string CameraPreset { get; set; }
   }

   public class AddElevatorAssociation
   {
      /// <summary>
      /// Set to true if assocation is primary (and show up on screen)
      /// </summary>
      public bool IsPrimary { get; set; }

      /// <summary>
      /// Camera preset to use.
      /// </summary>
      public string CameraPreset { get; set; }
   }
   public class AddElevatorAssociationResponse : GenericAddResponse
   {
      /// <summary>
      /// Elevator the camera now is associated with
      /// </summary>
      public int ElevatorId { get; set; }
   }

   public class CameraAssocationResponse
   {
      /// <summary>
      /// Elevator/Door/Staff
      /// </summary>
      public string DeviceType { get; set; }

      /// <summary>
      /// Device identity
      /// </summary>
      public int DeviceId { get; set; }

      /// <summary>
      /// True if the cameras will be presented in MCC.
      /// </summary>
      public bool IsPrimary { get; set; }

      /// <summary>
      /// PTZ Preset
      /// </summary>
      public string Preset { get; set; }

      /// <summary>
      /// Name of the device being associated.
      /// This is needed as a frontend convenience because devices the operator doesn't have permission for will filtered out of per-device lookups
      /// </summary>
      public string DeviceName { get; set; }
   }
}
