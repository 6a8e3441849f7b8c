/*
 * Maps a route segment naming a schedule mode to its enum type and returns that enum's selectable
 * states, built by StatesResponse<T>, in a 200 result. Each comparison lowercases the segment, so
 * the match ignores case. An unknown name falls through to a validation error on the Type field.
 * The controller holds no state; its constructor only hands dependencies to the base class.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common;
using Validation = ProtectorNet.Lang.Validation;

namespace ProtectorNet.WebServices.TimeSpanStatesService {
  /// <summary>
  /// Provides the selectable states of the time span modes
  /// </summary>
  [Authorize( AuthenticationSchemes = "Cookies,apikey,odysseykey" )]
  public class TimeSpanStatesController : SydeRo {
    /// <summary>
    /// Constructor
    /// </summary>
    public TimeSpanStatesController( IMultiTenantConfigurationManager multiTenantConfigurationManager,
      ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory,
      IPrivilegeCache privilegeCache ) :
      base( multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache ) {
    }

    /// <summary>
    /// Returns the list of states for the given mode type
    /// </summary>
    /// <response code="200">{List of states}</response>
    [HttpGet("/api/TimeSpanStates/{type}")]
    [SwaggerNotDocumented]
    public async Task<IActionResult> Get( [FromRoute] string type ) {
      // Example: /api/TimeSpanStates/DoorTimeZoneMode lowercases to doortimezonemode and returns
      // the DoorTimeZoneMode states.
      if( type.ToLower() == "doortimezonemode" ) {
        return new OkObjectResult( new StatesResponse<DoorTimeZoneMode>() );
      }

      if( type.ToLower() == "unmanageddoortimezonemode" ) {
        return new OkObjectResult( new StatesResponse<UnmanagedDoorTimeZoneMode>() );
      }

      // The names are tested one after another, and the first match returns. A new mode needs its
      // own branch above the fallback.
      if ( type.ToLower() == "floortimezonemode" ) {
        return new OkObjectResult( new StatesResponse<FloorTimeZoneMode>() );
      }

      if ( type.ToLower() == "usertimezonemode" ) {
        return new OkObjectResult( new StatesResponse<UserTimeZoneMode>() );
      }

      if( type.ToLower() == "inputtimezonemode" ) {
        return new OkObjectResult( new StatesResponse<InputTimeZoneMode>() );
      }

      if( type.ToLower() == "outputtimezonemode" ) {
        return new OkObjectResult( new StatesResponse<OutputTimeZoneMode>() );
      }

      // The route name recordingtimezonemode maps to RecordingScheduleMode, not to an enum with
      // the same name.
      if( type.ToLower() == "recordingtimezonemode" ) {
        return new OkObjectResult( new StatesResponse<RecordingScheduleMode>() );
      }

      // Reached only when no branch matched. The raw segment is passed on, and the error names the
      // Type member.
      return await ReturnValidationError( type, new[] {
        new ValidationResult( Validation.InvalidTypeSpecified, new[] { "Type" } ),
      } );
    }
  }
}
