/*
 * Keeps gateway sessions in a thread-safe map keyed by gateway serial number. AddSocket stores a
 * session, and GetAllSockets returns the live map itself, so every caller sees and can change the
 * same entries.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.Lockset.Schlage
{
    public interface IWebsocketManager
    {
        ConcurrentDictionary<string, Middleware.GatewaySession> GetAllSockets();
        string AddSocket(Middleware.GatewaySession gatewaySession, string serialNumber);
    }
}

namespace ProtectorNet.Lockset.Schlage.Middleware
{
    public class WebSocketServerConnectionManager : IWebsocketManager
    {
        /// <summary>
        /// Registered as a singleton, so there is one shared map for the whole application.
        /// </summary>
        private ConcurrentDictionary<string, GatewaySession> _webSessions;
        private ILogger<WebSocketServerConnectionManager> _logger;
        public WebSocketServerConnectionManager(ILogger<WebSocketServerConnectionManager> logger)
        {
            _webSessions = new ConcurrentDictionary<string, GatewaySession>();
            _logger = logger;
        }
        public ConcurrentDictionary<string, GatewaySession> GetAllSockets()
        {
            return _webSessions;
        }

        public string AddSocket(GatewaySession gatewaySession, string serialNumber)
        {
            string newSerialNumber = serialNumber;
            // If the serial is already present, TryAdd keeps the existing session and drops the
            // new one; the serial is returned either way.
            _webSessions.TryAdd(newSerialNumber, gatewaySession);
            _logger.LogInformation("Connection Added with Gateway Serial #: " + serialNumber);

            return serialNumber;
        }
    }
}
