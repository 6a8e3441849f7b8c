using System.Reflection;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;

namespace Backend.Tests.WebServer
{
    /// <summary>
    /// The services that every service controller (SydeRo) takes and that the web server does not
    /// register yet (linking, admin activity, privileges), as stand-ins that answer every call with a
    /// completed task or the default; where the web server registers its own, that one is used.
    /// </summary>
    public static class ControllerServices
    {
        public class Nothing : DispatchProxy
        {
            public static T Of<T>() where T : class => Create<T, Nothing>();

            protected override object? Invoke(MethodInfo? method, object?[]? args) =>
                method!.ReturnType == typeof(Task) ? Task.CompletedTask
                : method.ReturnType.IsValueType ? Activator.CreateInstance(method.ReturnType) : null;
        }

        public static WebApplicationFactory<App.WebServer.Program> WithControllerServices(this TestWebServer server) =>
            server.WithWebHostBuilder(builder => builder.ConfigureTestServices(services =>
            {
                services.TryAddSingleton(Nothing.Of<ILinkingManager>());
                services.TryAddSingleton(Nothing.Of<IAdminActivityFactory>());
                services.TryAddSingleton(Nothing.Of<IPrivilegeCache>());
            }));
    }
}
