/*
 * Server-side RPC connection typed by the web-to-alarm and alarm-to-web link interfaces, passing
 * its logger and web link to the base.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Feature;

namespace App.RENBELIXServer
{
    public class RPCService : ServerRpcConnection<IWebToAlarmLink, IAlarmToWebLink>
    {
        public RPCService(ILogger<RPCService> logger, IWebToAlarmLink webLink) : base(logger, webLink)
        {
        }
    }
}
