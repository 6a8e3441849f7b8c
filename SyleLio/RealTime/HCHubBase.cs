/*
 * Lets SignalR hubs turn the caller's claims into an admin session and look up the caller's live
 * connection record in the shared session store.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.WebServices;

namespace ProtectorNet.RealTime
{
    public abstract class HCHubBase : Hub
    {
        protected readonly IRealtimeSessionStore _sessionStore;
        protected readonly IHttpContextAccessor _httpContextAccessor;
        protected readonly IPrivilegeCache _privilegeCache;

        public HCHubBase(IRealtimeSessionStore sessionStore, IHttpContextAccessor httpContextAccessor, IPrivilegeCache privilegeCache)
        {
            _sessionStore = sessionStore;
            _httpContextAccessor = httpContextAccessor;
            _privilegeCache = privilegeCache;
        }

        public IAdminSession GetSession()
        {

            // Unauthenticated callers get null, which derived hub methods treat as a reason to do
            // nothing.
            if (Context.User?.Identity != null && Context.User.Identity.IsAuthenticated)
                return HCCustomSession.FromClaims(Context.User, _httpContextAccessor?.HttpContext?.Request, _privilegeCache);
            else
                return null;
        }

        public IRealtimeConnection GetConnection()
        {
            var session = GetSession();
            if (session == null)
                return null;

            // The store is keyed by tenant and user name, so the session found here holds every
            // connection of that user; the current connection id then picks out this one.
            if (!_sessionStore.TryGetSession(session.TenantId, session.UserName, out var s))
                return null;

            if (s.TryGetConnection(Context.ConnectionId, out var cn))
                return cn;

            return null;
        }
    }

}
