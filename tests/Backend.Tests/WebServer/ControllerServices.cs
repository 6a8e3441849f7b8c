using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using Backend.Tests.Status;

namespace Backend.Tests.WebServer
{
    /// <summary>
    /// The services that every service controller (SydeRo) takes and that the web server does not
    /// register yet (linking, admin activity, privileges), as stand-ins that answer every call with a
    /// completed task or the default; where the web server registers its own, that one is used.
    /// </summary>
    public static class ControllerServices
    {
        public static WebApplicationFactory<App.WebServer.Program> WithControllerServices(this TestWebServer server) =>
            server.WithWebHostBuilder(builder => builder.ConfigureTestServices(services =>
            {
                services.TryAddSingleton(Unjoined<ILinkingManager>.Create());
                services.TryAddSingleton(Unjoined<IAdminActivityFactory>.Create());
                services.TryAddSingleton(Unjoined<IPrivilegeCache>.Create());
            }));
    }
}
