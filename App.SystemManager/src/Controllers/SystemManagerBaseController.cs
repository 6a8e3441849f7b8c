/*
 * Turns the current request's user into a SystemManagerSession that derived controllers get
 * through GetSession. For an authenticated user it reads roles, id, name and language from claims;
 * otherwise it returns a bare unauthenticated session.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.WebAPI.Common;

namespace App.SystemManager.Controllers {
    [Produces("application/json")]
    [ApiController]
    public class SystemManagerBaseController : ControllerBase {
        /// <summary>
        /// Returns an already completed task; a missing user or identity counts as not
        /// authenticated.
        /// </summary>
        protected Task<SystemManagerSession> GetSession() {
            SystemManagerSession session;
            if (User?.Identity is not null && User.Identity.IsAuthenticated) {
                session = SystemManagerSession.FromClaims(User);
            }
            else {
                session = SystemManagerSession.NotAuthenticated();
            }
            return Task.FromResult(session);
        }
    }

    public class SystemManagerSession {
        public bool IsAuthenticated { get; set; }

        public IEnumerable<String> Roles { get; set; }

        public Guid AdministratorId { get; set; }

        public String UserName { get; set; }

        public String Language { get; set; }


        /// <summary>
        /// Only IsAuthenticated is set, so Roles, UserName and Language stay null and
        /// AdministratorId is Guid.Empty.
        /// </summary>
        public static SystemManagerSession NotAuthenticated() {
            return new SystemManagerSession { IsAuthenticated = false };
        }

        /// <summary>
        /// Roles come from one role claim split on commas, e.g. "SystemAdmin,Auditor" gives two
        /// roles; the id comes from the Sid claim and the language from the Locality claim.
        /// </summary>
        public static SystemManagerSession FromClaims(ClaimsPrincipal claimsPrincipal) {
            return new SystemManagerSession {
                IsAuthenticated = claimsPrincipal.Identity.IsAuthenticated,
                Roles = claimsPrincipal.GetClaimString(ClaimTypes.Role).Split(','),
                AdministratorId = claimsPrincipal.GetClaimGuid(ClaimTypes.Sid),
                UserName = claimsPrincipal.GetClaimString(ClaimTypes.Name),
                Language = claimsPrincipal.GetClaimString(ClaimTypes.Locality)
            };
        }
    }

}
