/*
 * Serves the web-server link over a local named pipe using JSON-RPC, one client at a time. Each
 * connection routes incoming RPC calls to the IEngageWebServerLink methods. When a connection
 * ends, the link is told on a background task and a new pipe instance is opened. StartWebSever
 * loops forever and does not return normally.
 */
using ProtectorNet.Lockset.Schlage.Common;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using StreamJsonRpc;

namespace ProtectorNet.Locksets.Schlage.WebServer;

public class EngageWebServerConnectionStarter : IEngageServerConnectionStarter
{
    private readonly IEngageWebServerLink _webserver;
    private readonly ILogger<EngageWebServerConnectionStarter> _logger;

    public EngageWebServerConnectionStarter(IEngageWebServerLink webserver, ILogger<EngageWebServerConnectionStarter> logger)
    {
        _webserver = webserver;
        _logger = logger;
    }

    public async Task StartWebSever()
    {
        // Any authenticated Windows account gets a rule through this identity.
        var identity = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
        var security = new PipeSecurity();
        // Only the current process user gets CreateNewInstance, so other authenticated users can
        // read and write but cannot create an instance of this pipe name.
        security.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.ReadWrite | PipeAccessRights.CreateNewInstance, System.Security.AccessControl.AccessControlType.Allow));
        security.AddAccessRule(new PipeAccessRule(identity, PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));
        while (true)
        {
            _logger.LogInformation("Trying to connect to Schlage WebSever RPC As WebServer");
            // Passing -1 as the instance limit allows unlimited instances, and buffer sizes of 0
            // take the system defaults.
            NamedPipeServerStream pipe = NamedPipeServerStreamAcl.Create("EngageWebServer", PipeDirection.InOut, -1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, security, HandleInheritability.None, 0);

            // There is no cancellation token, so this waits until a client connects.
            await pipe.WaitForConnectionAsync();
            // Attach starts listening at once and dispatches each request to the matching method
            // on _webserver.
            var rpc = JsonRpc.Attach(pipe, _webserver);
            _logger.LogInformation("Successfull Connect to Schlage WebSever RPC As WebServer");
            await rpc.Completion;
            _logger.LogInformation("Schlage WebSever RPC connection Lost From WebServer");
            // The link is told without awaiting, so the loop can reopen the pipe before
            // EngageLinkConnectionEnded finishes.
            _ = Task.Run(() => _webserver.EngageLinkConnectionEnded());
        }
    }
}
