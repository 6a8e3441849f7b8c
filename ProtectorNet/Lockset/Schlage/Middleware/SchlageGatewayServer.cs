/*
 * Runs a named-pipe JSON-RPC bridge. Each loop pass accepts one inbound connection on the
 * GatewayServer pipe and then opens an outbound connection to the EngageWebServer pipe. Inbound
 * requests are dispatched to the injected gateway link, and the outbound stream becomes a typed
 * proxy stored in WebServer. Start loops with no exit unless an await throws, and it hands each
 * connection pair to a handler without awaiting it. The CA bytes are only stored and returned
 * through setCa and getCa.
 */
using ProtectorNet.Lockset.Schlage.Common;
using StreamJsonRpc;
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO.Pipes;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.Lockset.Schlage.Middleware
{
    public class SchlageGatewayServer : ISchlageGatewayServer
    {
        public IEngageWebServerLink WebServer { get; protected set; }
        private readonly IEngageGatewayLink _gatewayLink;
        /// <summary>
        /// Raw CA certificate bytes, null until setCa is called.
        /// </summary>
        byte[] _caCertificate;

        private readonly ILogger<SchlageGatewayServer> _logger;
        public SchlageGatewayServer(IEngageGatewayLink gatewayLink, ILogger<SchlageGatewayServer> logger)
        {
            _gatewayLink = gatewayLink;
            _caCertificate = null;
            _logger = logger;
        }

        public void setCa(byte[] caData)
        {
            _caCertificate = caData;
        }

        public byte[] getCa()
        {
            return _caCertificate;
        }

        public async Task Start()
        {
            // Passed to each handler; because of the pre-increment, the first connection gets 1.
            int clientId = 0;
            // Pipe ACLs exist on Windows only; elsewhere the pipe is a local socket without them.
            PipeSecurity ps = null;
            if (OperatingSystem.IsWindows())
            {
                // Grants any authenticated user the listed read, write, attribute and
                // instance-creation rights; no other rule is added to the pipe security.
                var Idf = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                ps = new PipeSecurity();
                PipeAccessRule par = new PipeAccessRule(Idf, PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.CreateNewInstance | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadPermissions, AccessControlType.Allow);
                ps.AddAccessRule(par);
            }
            while (true)
            {
                _logger.LogInformation("Trying To Connect to Schlage RPC");
                // A fresh server instance is created on each pass, and MaxAllowedServerInstances
                // lets earlier connections stay open while the next one is awaited.
                var serverStream = OperatingSystem.IsWindows()
                    ? NamedPipeServerStreamAcl.Create("GatewayServer", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, ps)
                    : new NamedPipeServerStream("GatewayServer", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                var clientStream = new NamedPipeClientStream(".", "EngageWebServer", PipeDirection.InOut, PipeOptions.Asynchronous);
                // The inbound client is awaited first, then the outbound connect; with no timeout,
                // the loop waits here until EngageWebServer is listening.
                await serverStream.WaitForConnectionAsync();
                await clientStream.ConnectAsync();
                // Not awaited, so the handler runs on its own while the loop goes back to accept
                // another client.
                var rpcWork = this.RespondToRpcRequestsAsync(serverStream, clientStream, ++clientId);
            }
        }

        public async Task RespondToRpcRequestsAsync(Stream stream, Stream clientStream, int clientId)
        {
            // Requests arriving on the inbound stream invoke the matching methods on _gatewayLink.
            var jsonRpc = JsonRpc.Attach(stream, _gatewayLink);
            // Each new connection replaces WebServer, so it always refers to the proxy of the most
            // recent outbound pipe.
            WebServer = JsonRpc.Attach<IEngageWebServerLink>(clientStream);
            _logger.LogInformation("Schlage RPC Connected");
            // Completes when the inbound RPC connection closes or fails.
            await jsonRpc.Completion;
            _logger.LogInformation("Schlage RPC Connectection Closed");
        }
    }
}
