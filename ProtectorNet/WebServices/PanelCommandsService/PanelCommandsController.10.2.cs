/*
 * Queues pulse-door commands for up to four door channels of one site. Each enabled channel is
 * checked for a host port, its doors are loaded and kept only when their panel belongs to the
 * site, and they are grouped by panel serial while each channel's panel IP is mapped to its host
 * port. Then, per panel, a session is created, the pulse command is generated, and it is enqueued
 * only when both the routing host port and the caller's IP match that map. The response is the
 * same Accepted result whatever was queued.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Auth.Abstract.Webapi;
using ProtectorNet.CryptoTools;
using ProtectorNet.Db;
using ProtectorNet.DeviceCommands;
using ProtectorNet.Email;
using ProtectorNet.Health;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Notifications.MessageGenerator;
using ProtectorNet.NotificationsConfig;
using ProtectorNet.Queue;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Mail;
using ProtectorNet.TaskManager;
using BRARENEX.Util;
using static BRARENEX.Util.Utils;
using ProtectorNet.Controllers.Gen1;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.CommonActors;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescription("Panel Commands Service", "Provides the ability to issue commands directly to a panel")]
    public class PanelCommandsController : SydeRo
    {
        /// <summary>
        /// This API is used to toggle the pulse setting on a specific door channel. This setting controls the duration that a door remains open in solenoid mode or locked in motor mode when activated. The impact of this setting is to temporarily override the normal open/close settings configured on the accepting door channel. The pulse setting will NOT permanently modify or change the normal operating mode that is configured on the accepting point..<br /><br /><strong>Dependencies</strong><br />There are no dependencies for authentication details for this service.<br /><br /><strong>Authentication Support</strong><br /><table class="table table-bordered"><thead><tr><th style="width:50%;">Service</th><th>Authentication Required?</th></tr></thead><tbody><tr><td style="text-align: left">Authentication</td><td>None</td></tr></tbody></table>
        /// </summary>
        [HttpPost("pulse-door")]
        [ProducesResponseType(StatusCodes.Status202Accepted)]
        public async Task<ActionResult<PulseDoorResponse>> PulseDoor(PulseDoor request, [Bind, Ignore] int? siteId)
        {
            // Every enabled channel is checked before returning, and a single message covers any
            // number of channels missing a host port.
            bool passedValidation = true;
            if (request.ch1 && string.IsNullOrEmpty(request.host_port))
                passedValidation = false;
            if (request.ch2 && string.IsNullOrEmpty(request.host_port_ch2))
                passedValidation = false;
            if (request.ch3 && string.IsNullOrEmpty(request.host_port_ch3))
                passedValidation = false;
            if (request.ch4 && string.IsNullOrEmpty(request.host_port_ch4))
                passedValidation = false;
            if (!passedValidation)
                return BadRequest("Host ports must be provided for all channels used");
            using var db = new MainDatabaseContext();
            // The serial set is the site filter for all four channels: a door whose panel serial
            // is not in it is dropped from that channel's list.
            IQueryable<HardwarePanel> hardwarePanels = db.HardwarePanels.Where(x => x.SiteId == siteId);
            HashSet<string> sitePanelSerials = hardwarePanels.Select(x => x.Serial).ToHashSet();
            Dictionary<string, List<Door>> panelToDoorsWithStrike = new Dictionary<string, List<Door>>();
            Dictionary<string, string> ipToHosts = new Dictionary<string, string>();
            // Each channel calls GetDoorList with a different flag argument, but its doors go into
            // the same per-serial map, so one panel can collect doors from several channels.
            if (request.ch1)
            {
                var ch1Doors = (await request.GetDoorList()).Where(d => d.HardwarePanel != null && sitePanelSerials.Contains(d.HardwarePanel.Serial)).ToList();
                // A channel with no matching doors ends the whole request, even if other channels
                // found doors; nothing has been sent yet because sending happens only after all
                // channels are read.
                if (!ch1Doors.Any())
                    return NotFound("Could not find doors with the specified ch1 settings");
                foreach(var d in ch1Doors)
                {
                    if(!panelToDoorsWithStrike.TryGetValue(d.HardwarePanel.Serial, out var doorList))
                    {
                        panelToDoorsWithStrike.Add(d.HardwarePanel.Serial, new List<Door> { d});
                    }
                    else
                    {
                        doorList.Add(d);
                    }
                }
                // TryAdd keeps the first entry for an IP. If ch1 and ch2 both name IP A with hosts
                // h1 and h2, the map holds A to h1, so h2 never appears as a value and a panel
                // routed to h2 is skipped later.
                if (!string.IsNullOrEmpty(request.panel_ip))
                    ipToHosts.TryAdd(request.panel_ip, request.host_port);
            }
            if (request.ch2)
            {
                var ch2Doors = (await request.GetDoorList(false, true, false, false)).Where(d => d.HardwarePanel != null && sitePanelSerials.Contains(d.HardwarePanel.Serial)).ToList();
                if (!ch2Doors.Any())
                    return NotFound("Could not find doors with the specified ch2 settings");
                foreach (var d in ch2Doors)
                {
                    if (!panelToDoorsWithStrike.TryGetValue(d.HardwarePanel.Serial, out var doorList))
                    {
                        panelToDoorsWithStrike.Add(d.HardwarePanel.Serial, new List<Door> { d });
                    }
                    else
                    {
                        doorList.Add(d);
                    }
                }
                if (!string.IsNullOrEmpty(request.panel_ip_ch2))
                    ipToHosts.TryAdd(request.panel_ip_ch2, request.host_port_ch2);
            }
            if (request.ch3)
            {
                var ch3Doors = (await request.GetDoorList(false, false, true, false)).Where(d => d.HardwarePanel != null && sitePanelSerials.Contains(d.HardwarePanel.Serial)).ToList();
                if (!ch3Doors.Any())
                    return NotFound("Could not find doors with the specified ch3 settings");
                foreach (var d in ch3Doors)
                {
                    if (!panelToDoorsWithStrike.TryGetValue(d.HardwarePanel.Serial, out var doorList))
                    {
                        panelToDoorsWithStrike.Add(d.HardwarePanel.Serial, new List<Door> { d });
                    }
                    else
                    {
                        doorList.Add(d);
                    }
                }
                if (!string.IsNullOrEmpty(request.panel_ip_ch3))
                    ipToHosts.TryAdd(request.panel_ip_ch3, request.host_port_ch3);
            }
            if (request.ch4)
            {
                var ch4Doors = (await request.GetDoorList(false, false, false, true)).Where(d => d.HardwarePanel != null && sitePanelSerials.Contains(d.HardwarePanel.Serial)).ToList();
                if (!ch4Doors.Any())
                    return NotFound("Could not find doors with the specified ch4 settings");
                foreach (var d in ch4Doors)
                {
                    if (!panelToDoorsWithStrike.TryGetValue(d.HardwarePanel.Serial, out var doorList))
                    {
                        panelToDoorsWithStrike.Add(d.HardwarePanel.Serial, new List<Door> { d });
                    }
                    else
                    {
                        doorList.Add(d);
                    }
                }
                if (!string.IsNullOrEmpty(request.panel_ip_ch4))
                    ipToHosts.TryAdd(request.panel_ip_ch4, request.host_port_ch4);
            }

            foreach (var panelSerialAndDoorStrikes in panelToDoorsWithStrike)
            {
                var customSession = await ProtectorNet.Auth.Abstract.Models.HCCustomSession.CreateViaSerial("", HttpContext, panelSerialAndDoorStrikes.Key);
                if (customSession != null)
                {
                    // A door returned by two channels is in the list twice; DistinctBy keeps one
                    // door per digital input id, so a door with input 5 from ch1 and ch2 is sent
                    // once.
                    var SPActionResult = await request.PulseDoorCommandXmlGenerator.GeneratePulseDoorCommandXml("1", panelSerialAndDoorStrikes.Value.DistinctBy(d => d.HardwarePanelsHardwareDigitalInputId).ToList(), "", customSession, panelSerialAndDoorStrikes.Key);
                    if (SPActionResult.IsSuccessfull)
                    {
                        // The panel is skipped without error unless its routing host port equals a
                        // host port taken from an enabled channel that had a panel IP.
                        if (SPActionResult.SPRoutingInfo?.HostPort == null || !ipToHosts.ContainsValue(SPActionResult.SPRoutingInfo.HostPort))
                            continue;
                        string host = SPActionResult.SPRoutingInfo.HostPort;
                        // The caller's remote address must equal one of the request's panel IPs;
                        // the host port mapped to that IP is then passed as myHost, while the
                        // command itself goes to the routing host.
                        string myIp = HttpContext.Connection.RemoteIpAddress?.ToString();
                        if (myIp == null || !ipToHosts.TryGetValue(myIp, out var myHost) || myHost == null)
                            continue;
                        bool enqueued = await PanelCommandProcessor.Enqueue(host,
                            SPActionResult.responseContractContainer.FirstResponseContractMessagesContainingCardholdersOrCredentials,
                            customSession,
                            myHost,
                            $"Unable to send command to {host}. The request will stay in the queue",
                            $"Command has been sent to {host}, cancelling the temporary queue item for that service provider",
                            $"Unable to cancel queue item for {host}. The panel may have already sent the command and attempting to cancel may create errors");
                        // The second message set is queued only after the first enqueue succeeds,
                        // so a failed first enqueue leaves the second unsent for that panel.
                        if (enqueued)
                            await PanelCommandProcessor.Enqueue(
                               SPActionResult.responseContractContainer.SecondResponseContractMessagesContainingCardholdersOrCredentials,
                               $"Unable to send command to {host}. The request will stay in the queue",
                               $"Command has been sent to {host}",
                               null,
                               true);
                    }
                }
            }
            // Success is reported even when every panel was skipped or no command was enqueued, so
            // Accepted does not confirm that anything was queued.
            var response = new PulseDoorResponse { Success = true, Result = "Pulse Commands Queued" };
            return Accepted(response);
        }
    }
}
