/*
 * Runs an endless loop that serves the injected IEngageWebServerLink over JSON-RPC on a local
 * named pipe called "EngageWebServer". On Windows it builds one pipe ACL before the loop. Each
 * pass then creates a new server instance, waits for a client and attaches a JsonRpc session to it
 * before it listens again.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Lockset.Schlage.Common;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading.Tasks;

namespace ProtectorNet.Locksets.Schlage.WebServer
{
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
            // Pipe ACLs exist on Windows only; elsewhere the pipe is a local socket without them.
            PipeSecurity pipeSecurity = null;
            if (System.OperatingSystem.IsWindows())
            {
                // The security identifier for authenticated users, built without a domain SID.
                var everyone = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                pipeSecurity = new PipeSecurity();
                using (var serviceIdentity = WindowsIdentity.GetCurrent())
                {
                    // The process's own account gets full control; the identity is disposed once
                    // its SID has been read.
                    pipeSecurity.AddAccessRule(new PipeAccessRule(serviceIdentity.User, PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
                }
                // Authenticated users may read and write but not change the pipe's ACL.
                pipeSecurity.AddAccessRule(new PipeAccessRule(everyone, PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));
            }

            while (true)
            {
                _logger.LogInformation("Trying to connect to Schlage WebSever RPC");
                // MaxAllowedServerInstances lets each pass open a new instance while earlier
                // instances still serve their clients.
                var pipeServer = System.OperatingSystem.IsWindows()
                    ? NamedPipeServerStreamAcl.Create("EngageWebServer",
                        PipeDirection.InOut,
                        NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Byte,
                        PipeOptions.Asynchronous,
                        0, 0, pipeSecurity)
                    : new NamedPipeServerStream("EngageWebServer",
                        PipeDirection.InOut,
                        NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Byte,
                        PipeOptions.Asynchronous);

                // The loop has no exit, so the returned task ends only if an exception escapes.
                await pipeServer.WaitForConnectionAsync();
                // Attach starts listening at once, so the session runs on its own while the loop
                // goes back to wait for the next client.
                var jsonRpc = StreamJsonRpc.JsonRpc.Attach(pipeServer, _webserver);
                _logger.LogInformation("Successfull Connect to Schlage WebSever RPC");
                pipeServer = null;
                jsonRpc = null;
            }
        }
    }
}
