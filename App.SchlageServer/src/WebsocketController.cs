/*
 * Lets lock gateways fetch a session password over HTTPS and then open a WebSocket with it.
 * GeneratePassword base64-decodes a serial from the request body, finds the owning tenant
 * (refreshing the tenant cache once if needed) and the gateway record, then either registers a new
 * GatewaySession with a fresh password or returns the password of the one already registered.
 * Connection reads scheme-prefixed base64 credentials from the Authorization header, finds the
 * session registered under that serial, checks the password and hands the accepted socket to it.
 * The websocket manager is the shared state between the two endpoints, so a gateway must request
 * credentials before its socket request can succeed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Text;
using ProtectorNet;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.Config.Common;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Lockset.Schlage;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Lockset.Schlage.Middleware;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using System.Net.WebSockets;
using System.Net.Http;

using ISchlageGatewayServer = ProtectorNet.Lockset.Schlage.Middleware.ISchlageGatewayServer;

namespace App.SchlageServer.Controllers
{
    public class WebsocketController : BaseController
    {
        private readonly Microsoft.Extensions.Logging.ILogger<WebsocketController> _logger;
        private readonly Microsoft.Extensions.Logging.ILogger<GatewaySession> _sessionLogger;
        private readonly ITenantDatabaseLocator _databaseLocator;

        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;

        /// <summary>
        /// The converter, gateway server, scope factory and session logger are used only to
        /// construct GatewaySession instances.
        /// </summary>
        private readonly ICredentialConverter _converter;
        /// <summary>
        /// Registry of sessions keyed by the unstripped gateway serial; GeneratePassword adds to it
        /// and both endpoints look sessions up in it.
        /// </summary>
        private readonly IWebsocketManager _manager;

        private readonly ISchlageGatewayServer _schlageGatewayServer;
        /// <summary>
        /// When ConnectionLocked reports true, both endpoints return without setting a status or
        /// writing a body.
        /// </summary>
        private readonly IEngageGatewayLink _gatewayLink;

        private readonly IServiceScopeFactory _serviceScopeFactory;

        public WebsocketController(IEngageGatewayLink gatewayLink, Microsoft.Extensions.Logging.ILogger<GatewaySession> sessionLogger, Microsoft.Extensions.Logging.ILogger<WebsocketController> logger, ISchlageGatewayServer schlageGatewayServer, ITenantDatabaseLocator databaseLocator, IMultiTenantConfigurationManager multiTenantConfigurationManager, ICredentialConverter converter, IWebsocketManager manager, IServiceScopeFactory serviceScopeFactory)
        {
            _logger = logger;
            _databaseLocator = databaseLocator;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _converter = converter;
            _manager = manager;
            _schlageGatewayServer = schlageGatewayServer;
            _serviceScopeFactory = serviceScopeFactory;
            _sessionLogger = sessionLogger;
            _gatewayLink = gatewayLink;
        }

        [HttpPost("engage/newCredentials")]
        public async Task GeneratePassword()
        {
            // Plain-HTTP requests end with no status set and an empty body, unlike the 400 used
            // for malformed base64.
            if (!HttpContext.Request.IsHttps)
            {
                // Keeps only the text after the last colon, so an IPv4-mapped IPv6 remote address
                // is logged in its IPv4 form.
                var ip = HttpContext.Connection.RemoteIpAddress?.ToString().Split(":").Last();
                _logger.LogWarning($"Gateway credentials request rejected - HTTP not HTTPS from {ip}");
                return;
            }

            var encryptedBody = await new StreamReader(Request.Body).ReadToEndAsync();
            string base64DecodedBytes;
            try
            {
                // The body is only base64-decoded here; no decryption step is applied.
                base64DecodedBytes = Encoding.UTF8.GetString(Convert.FromBase64String(encryptedBody));
            }
            catch (FormatException)
            {
                Response.StatusCode = 400;
                return;
            }
            // The serial is the text before the first colon, e.g. "0012AB:xyz" gives "0012AB";
            // with no colon the whole decoded string is used.
            var serialNumber = base64DecodedBytes.ToString().Split(':')[0];

            _logger.LogInformation($"Gateway:{serialNumber} Requesting New Credentials at Port {HttpContext.Connection.LocalPort.ToString()} ");

            if (await _gatewayLink.ConnectionLocked())
            {
                _logger.LogWarning("Gateways are Disconnected");
                return;
            }

            // Tenant lookup strips leading zeros ("0012AB" becomes "12AB"), while the database
            // query and session key below use the serial unchanged.
            var tenant = _multiTenantConfigurationManager.GetTenantConfigByMAC(serialNumber.TrimStart('0'));
            if (tenant == null)
            {
                // Tenant wasn't found in cached data, refresh
                _logger.LogWarning($"Tenant not found, refreshing config for: {serialNumber}");
                // A single cache reload; a second miss ends the request with an empty response.
                await _multiTenantConfigurationManager.Refresh(null);
                tenant = _multiTenantConfigurationManager.GetTenantConfigByMAC(serialNumber.TrimStart('0'));
            }

            if (tenant == null)
            {
                _logger.LogWarning("Tenant still not found after refresh for: " + serialNumber);
                return;
            }

            using var db = await _databaseLocator.LocateDatabase(tenant.Id);

            // A soft-deleted or unknown gateway leaves this null, and then nothing is written to
            // the response.
            var gateway = db.SchlageGateways.FilterSoftDeleted().Where(e => e.SerialNumberLong == serialNumber).FirstOrDefault();


            // 32 hex digits with no hyphens, which base64-encode to a 44-character password.
            var buf = Guid.NewGuid().ToString("N");
            var base64EncodedPassword = Convert.ToBase64String(Encoding.UTF8.GetBytes(buf));

            Response.ContentType = "text/html; charset=utf-8";

            // Check if there is an active gateway session, if not create one with the new password and send it
            var gwSession = _manager.GetAllSockets().FirstOrDefault(s => s.Key == serialNumber).Value;
            if (gateway != null)
            {
                if (gwSession == null)
                {
                    // The session keeps the tenant id, serial, password and gateway record; later
                    // socket requests are matched against it by serial.
                    var newSession = new GatewaySession(tenant.Id, _converter, _gatewayLink, _serviceScopeFactory, _sessionLogger, _manager, _schlageGatewayServer, serialNumber, base64EncodedPassword, gateway);
                    var serialID = _manager.AddSocket(newSession, serialNumber);


                    // Character count equals byte count because base64 output is ASCII.
                    Response.ContentLength = base64EncodedPassword.Length;
                    await Response.WriteAsync(base64EncodedPassword);
                    return;
                }

                // A gateway under timeout gets 401 until CheckIfTimeoutIsDone reports that the
                // timeout has ended.
                if (gwSession._timeout) // Timeout in effect for this gateway
                {
                    if (!await gwSession.CheckIfTimeoutIsDone())
                    {
                        _logger.LogWarning("Gateway Timeout In Effect");
                        Response.StatusCode = 401;
                        return;
                    }
                }
                // Previous session found and time out is not in effect, return the stored credentials as before
                Response.ContentLength = gwSession.GetPassword().Length;
                await Response.WriteAsync(gwSession.GetPassword());
            }
        }

        [HttpGet("/engage_wss")]
        [HttpGet("server")]
        public async Task Connection()
        {
            if (HttpContext.WebSockets.IsWebSocketRequest && HttpContext.Request.IsHttps)
            {
                // Expects a form like "<scheme> <base64>"; a header without a space gives one part
                // and a 401.
                var authParts = HttpContext.Request.Headers["Authorization"].ToString().Split(" ");
                if (authParts.Length < 2)
                {
                    Response.StatusCode = 401;
                    return;
                }
                var EncodedCredentials = authParts[1];

                // FromBase64String throws FormatException on malformed input, and this method does
                // not catch it.
                var base64DecodedCredentials = Encoding.UTF8.GetString(Convert.FromBase64String(EncodedCredentials));

                // extract gateway serial number and password
                var credentialParts = base64DecodedCredentials.ToString().Split(":");
                if (credentialParts.Length < 2)
                {
                    Response.StatusCode = 401;
                    return;
                }
                var gwSerialNum = credentialParts[0];
                var gwPassword = credentialParts[1];

                _logger.LogInformation("Gateway WebSocket Request with Serial Number : " + gwSerialNum);

                if (await _gatewayLink.ConnectionLocked())
                {
                    _logger.LogWarning("Gateways are Disconnected");
                    return;
                }
                // Only serials registered by GeneratePassword are found; an unknown serial returns
                // without accepting the socket.
                var gwSession = _manager.GetAllSockets().FirstOrDefault(s => s.Key == gwSerialNum).Value;
                if (gwSession == null)
                {
                    _logger.LogWarning("Gateway Session Not Found");

                    return;
                }
                if (gwSession._timeout) // Timeout in effect for this gateway
                {
                    if (!await gwSession.CheckIfTimeoutIsDone())
                    {
                        // If there is a timeout, we need to complete the teardown of the socket
                        var webSocket_ = await HttpContext.WebSockets.AcceptWebSocketAsync(HttpContext.WebSockets.WebSocketRequestedProtocols[0].ToString());

                        _logger.LogWarning("Gateway Timeout In Effect");
                        return;
                    }
                }

                // Exact, case-sensitive comparison with the password stored when the session was
                // created.
                if (gwSession.GetPassword() != gwPassword)
                {
                    _logger.LogWarning("Wrong Password");

                    return;
                }

                var webSocket = await HttpContext.WebSockets.AcceptWebSocketAsync(HttpContext.WebSockets.WebSocketRequestedProtocols[0].ToString());

                // Start is awaited, so this request stays open for the life of the socket and the
                // log line below marks its closure.
                await gwSession.Start(webSocket);

                _logger.LogInformation("Gateway " + gwSerialNum + ": Connection Closed");

                return;
            }
            else
            {
                // Requests that are not WebSocket upgrades, or that arrive without HTTPS, get 401.
                Response.StatusCode = 401;
            }
        }
    }
}
