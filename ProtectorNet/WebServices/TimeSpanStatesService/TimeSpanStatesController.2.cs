/*
 * Maps a type name given in the URL to a StatesResponse built for the matching timezone mode type,
 * so clients can ask for the modes one kind of timespan may take. The name is matched
 * case-insensitively against six known mode types, checked in a fixed order, and the first match
 * returns 200 OK. Any other name falls through to the base class's validation-error helper.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace ProtectorNet.WebServices.TimeSpanStatesService
{
    /// <summary>
    /// Either a cookie session or an API key is accepted as authentication.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescription("Timespan State Service", "Providers helper methods for returning the various modes available for a timespan within a timezone")]
    public class TimeSpanStatesController : SydeRo
    {
        /// <summary>
        /// All dependencies go to the base class unchanged; this controller adds no state of its
        /// own.
        /// </summary>
        public TimeSpanStatesController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
        }

        /// <summary>
        /// The {Type} route segment binds to the type parameter, since route names match regardless
        /// of case.
        /// </summary>
        [HttpGet("/api/TimeSpanStates/{Type}")]
        [SwaggerNotDocumented]
        public async Task<IActionResult> Get([FromRoute] string type)
        {
            // Lowercasing makes "DoorTimeZoneMode" and "DOORTIMEZONEMODE" both match here.
            if (type.ToLower() == "doortimezonemode")
                return new OkObjectResult(new StatesResponse<DoorTimeZoneMode>());
            if (type.ToLower() == "unmanageddoortimezonemode")
                return new OkObjectResult(new StatesResponse<UnmanagedDoorTimeZoneMode>());
            if (type.ToLower() == "floortimezonemode")
                return new OkObjectResult(new StatesResponse<FloorTimeZoneMode>());
            if (type.ToLower() == "usertimezonemode")
                return new OkObjectResult(new StatesResponse<UserTimeZoneMode>());
            if (type.ToLower() == "inputtimezonemode")
                return new OkObjectResult(new StatesResponse<InputTimeZoneMode>());
            if (type.ToLower() == "outputtimezonemode")
                return new OkObjectResult(new StatesResponse<OutputTimeZoneMode>());
            // Only this branch awaits; the error names the Type member so the client can point at
            // the bad field.
            return await ReturnValidationError(type, new ValidationResult[]
            {
                new ValidationResult(Validation.InvalidTypeSpecified, new string[]
                {
                    "Type"
                })
            });
        }
    }
}
