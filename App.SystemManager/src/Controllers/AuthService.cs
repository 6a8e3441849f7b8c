/*
 * Serves the HTTP endpoints for administrator sign-in, sign-out, session status and account
 * management. Login checks credentials through IAuth, and BuildAdminSession then issues a cookie
 * sign-in whose claims carry the name, role, id and language. The management endpoints marked with
 * [Authorize(Roles = "SystemAdmin")] check that role claim. Every read or write of administrator
 * records goes through the injected IAuth, while actions that depend on the session first await
 * GetSession from the base controller. UpdateAdministrator reuses BuildAdminSession to reissue the
 * cookie when callers change their own language.
 */
using App.SystemManager.Lang;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace App.SystemManager.Controllers
{
    public class AuthService : SystemManagerBaseController
    {
        private IAuth _auth;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly IVendorFeatures _vendorFeatures;


        public AuthService(IMultiTenantConfigurationManager multiTenantConfigurationManager, IVendorFeatures vendorFeatures, IAuth auth)
        {
            _auth = auth;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _vendorFeatures = vendorFeatures;
        }

        /// <summary>
        /// Reports session state to the client. SystemAdmin is true only when the session's role
        /// list contains the exact string "SystemAdmin", and a null role list yields false rather
        /// than throwing.
        /// </summary>
        [HttpGet("/api/IsAuthenticated")]
        public async Task<IsAuthenticatedResponse> IsAuthenticated()
        {
            var session = await GetSession();

            return new IsAuthenticatedResponse
            {
                AdminId = session.AdministratorId,
                Authenticated = session.IsAuthenticated,
                MultiTenant = _multiTenantConfigurationManager.MultiTenantMode,
                SystemAdmin = session.Roles == null ? false : session.Roles.Contains("SystemAdmin"),
                Features = _vendorFeatures.FeatureFlags,
                DeploymentType = "Deployed",
            };
        }

        /// <summary>
        /// List administrators of the SystemManager
        /// </summary>
        /// <returns></returns>
        [Authorize(Roles = "SystemAdmin")]
        [HttpGet("/api/Administrators")]
        public GetAdminsResponse QueryAdministrators()
        {
            // Converts every administrator returned by IAuth.List into the Admin response shape.
            return new GetAdminsResponse
            {
                Administrators = Array.ConvertAll(_auth.List().ToArray(), e => new Admin(e))
            };
        }

        [Authorize]
        [HttpGet("/api/Administrators/{Id}")]
        public GetAdminResponse FindAdministrator([FromRoute] string id)
        {
            // Guid.Parse throws FormatException for an id that is not a valid GUID, so a malformed
            // id surfaces as an exception rather than a not-found result.
            return new GetAdminResponse
            {
                Administrator = new Admin(_auth.GetAdmin(Guid.Parse(id)))
            };
        }

        [Authorize]
        [HttpPost("/api/ChangePassword")]
        public async Task<GenericResponse> ChangePassword([FromForm] ChangePassword request)
        {
            var session = await GetSession();

            // The account is resolved from the signed-in user name, so callers can only change
            // their own password. IAuth.ChangePassword receives the current password alongside the
            // new one.
            var admin = _auth.GetAdmin(session.UserName);
            if (admin == null)
                throw new InvalidOperationException(SysManager.AdminInvalid);

            _auth.ChangePassword(admin, request.CurrentPassword, request.NewPassword);

            return new GenericResponse();
        }

        [Authorize(Roles = "SystemAdmin")]
        [HttpPost("/api/Administrators")]
        public GenericResponse AddAdministrator(AddAdministrator request)
        {
            var admin = new Administrator
            {
                Id = Guid.NewGuid(),
                Username = request.Username,
                Enabled = request.Enabled,
                SystemAdmin = request.SystemAdmin,
                Language = request.Language
            };

            // A false result from IAuth.Add is reported as the user name already being taken. The
            // Guid is generated before the call so it can be returned in the response.
            if (!_auth.Add(admin, request.Password))
                throw new ArgumentException(SysManager.UsernameInUse);

            return new GenericResponse { Id = admin.Id.ToString() };
        }

        [Authorize(Roles = "SystemAdmin")]
        [HttpPut("/api/Administrators/{Id}")]
        public async Task<GenericResponse> UpdateAdministrator([FromRoute] Guid id, [FromBody] UpdateAdministrator request)
        {
            var session = await GetSession();

            if (!_auth.Update(id, request))
                throw new ArgumentException(SysManager.AdminInvalid);

            // update the session if the admin language has changed
            if (session.Language != request.Language && session.AdministratorId == id)
            {
                // This runs only when callers edit their own account and the language differs. The
                // cookie is dropped and reissued from the freshly stored record, so the Locality
                // claim carries the new language.
                await HttpContext.SignOutAsync();
                await BuildAdminSession(_auth.GetAdmin(id));
            }

            return new GenericResponse();
        }

        [HttpPost("/auth")]
        public async Task<ActionResult> Login(LoginRequest request)
        {
            // Validate our user and password
            if (!_auth.Authenticate(request.UserName, request.Password))
                return BadRequest();

            // This is reached only after Authenticate succeeds, so the account is looked up by the
            // user name that was just verified.
            var admin = _auth.GetAdmin(request.UserName);

            await BuildAdminSession(admin);

            return Ok();
        }

        [HttpPost("/auth/logout")]
        [Authorize]
        public async Task<ActionResult> Logout()
        {
            // Signs out of the "Cookies" scheme, which is the scheme BuildAdminSession signs in
            // with.
            await HttpContext.SignOutAsync("Cookies");

            // return 200 no matter what, since we're erasing the session data and anon users can view error messages in the response ... (.NET throws)
            return Ok(new { });
        }

        [Authorize(Roles = "SystemAdmin")]
        [HttpDelete("/api/Administrators/{Id}")]
        public GenericResponse DeleteAdministrator([FromRoute] string id)
        {
            var admin = _auth.GetAdmin(id);
            if (admin == null)
                throw new ArgumentException(SysManager.AdminInvalid);

            // Blocks deleting the last enabled system administrator. With two enabled system
            // admins the count is 2 and deletion proceeds; with one it is 1 and the call throws.
            // Disabled or regular accounts skip the count.
            if (admin.Enabled && admin.SystemAdmin && _auth.List().Where(e => e.Enabled && e.SystemAdmin).Count() <= 1)
                throw new InvalidOperationException(SysManager.AdminOnlySysAdmin);

            _auth.Remove(admin);

            return new GenericResponse();
        }
        
        /// <summary>
        /// Builds the claims identity for an administrator and signs it in with the cookie scheme.
        /// The role claim is either "SystemAdmin" or "regular", and a null language falls back to
        /// "en-US" in the Locality claim.
        /// </summary>
        private async Task<ClaimsIdentity> BuildAdminSession(Administrator admin)
        {
            // Create a new claims based identity for our auth user
            var claims = new List<Claim>
            {
                // Add the Username and Auth status to + User.Identity
                new Claim(ClaimTypes.Name, admin.Username),

                // Add the administrator role to our user - we're limiting roles to SystemAdmin, else 'regular'
                new Claim(ClaimTypes.Role, admin.SystemAdmin ? "SystemAdmin" : "regular"),

                // Add the AdminId
                new Claim(ClaimTypes.Sid, admin.Id.ToString()),

                // Add the administrator's locale for new sessions
                new Claim(ClaimTypes.Locality, admin.Language ?? "en-US")
            };
            // A non-empty authentication type marks the identity as authenticated, and "Cookies"
            // matches the scheme used for sign-in and sign-out.
            var claimsIdentity = new ClaimsIdentity(claims, "Cookies");
            
            // sign in
            await HttpContext.SignInAsync("Cookies", new ClaimsPrincipal(claimsIdentity));

            return claimsIdentity;
        }
    }

    /// <summary>
    /// Payload returned by /api/IsAuthenticated. DeploymentType is set to the constant "Deployed"
    /// there.
    /// </summary>
    public class IsAuthenticatedResponse
    {
        public Guid AdminId { get; set; }
        public bool Authenticated { get; set; }
        public bool MultiTenant { get; set; }
        public bool SystemAdmin { get; set; }
        public VendorFeatureFlags Features { get; set; }
        public string DeploymentType { get; set; }
    }
}
