using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Db;
using ProtectorNet.Db.SQL;
using ProtectorNet.Lang;
using ProtectorNet.WebServices;
using ProtectorNet.WebServices.DTOs;
using ProtectorNet.WebServices.Exceptions;
using ProtectorNet.WebServices.Extensions;
using ProtectorNet.WebServices.Helpers;
using ProtectorNet.WebServices.Helpers.TransportProtocol;
using ProtectorNet.WebServices.Middleware.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.WebServices.DTOs.Software;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using ProtectorNet.Notifications;
using static ProtectorNet.Db.PinnedMessage;

namespace ProtectorNet.WebServices.PanelsService;

#region Controller
partial class PanelsController
{
    /// <summary>
    /// Gets all available monitored door inputs for a panel that can presently be monitored.
    /// </summary>
    /// <param name="panelId"></param>
    /// <param name="request"></param>
    /// <returns>Http Response Message</returns>
    [HttpPost("{panelId}/GetAvailableMonitoredDoorInputs")]
    [SwaggerCodeProperty((int)ApiCodes.Hardware.GetAvailableMonitoredDoorInputs, true)]
    public async Task<ActionResult<GetAvailableMonitoredDoorInputsResponse>> GetAvailableMonitoredDoorInputs(int panelId,
        [FromBody] GetAvailableMonitoredDoorInputs request)
    {
        using MainDatabaseContext ctx = await GetDb();
        // Lists door inputs that can be monitored now and pins alerts for them. It also pins
        // timeout alerts and ends OnDevice configurations after 20 minutes.
        HCCustomSession adminSession = await GetAdminSession();

        var q = ctx.Sites.FilterSoftDeleted().SelectMany(a => a.Panels!.FilterActorByPermission(adminSession, Permissions.View_Panels));
        var panel = await q.FirstOrDefaultAsync(a => a.Id == panelId);

        if (panel == null)
            return new NotFoundResult();

        // Panels that cannot be configured, and panels with no live input configurations, both get
        // an empty response instead of an error.
        if (panel is not ConfigurablePanel configurablePanel)
            return new GetAvailableMonitoredDoorInputsResponse();

        // Can't do this with configedInputs unfortunately, so we have an extra query.
        var configedInputs = await ctx.PanelInputConfigurations.FilterSoftDeleted().Where(a => a.ConfiguredPanel!.Id == configurablePanel.Id).ToListAsync();

        if (configedInputs.Count <= 0)
            return new GetAvailableMonitoredDoorInputsResponse();

        var availableDoorContacts = new List<AvailableMonitoredDoorContacts>();
        var usedInputs = new List<int?>();
        var limboPinnedMessages = new List<PinnedMessage>();
        var configTimeoutMessages = new List<PinnedMessage>();

        foreach (var input in configedInputs)
        {
            // Free up in case some panel resets the old config that was sending timeout messages.
            ctx.PinnedMessages.RemoveRange(
                ctx.PinnedMessages.FilterSoftDeleted().Where(a =>
                    a.ForwardingGroup == configurablePanel.Id &&
                    a.Key == $"Configuration timeout|{input.InputNumber}")
                );
            // Old timeout messages for each input are deleted and saved on every pass, before the
            // input is examined. A timeout that is still current is then added again below, so it
            // is not duplicated.
            ctx.SaveChanges();

            // Inputs without a door are never offered, but their old timeout messages are still
            // cleared above.
            if (input.Door == null)
                continue;

            if (input.CurrentStatus!.Value == PanelInputConfiguration.Status.OnDevice)
            {
                if (input.LastTransmissionAttemptAt.HasValue)
                {
                    // For example, an attempt 21 minutes ago moves the input to Done; one 19
                    // minutes ago stays OnDevice. Either way the input is not listed.
                    if ((DateTime.UtcNow - input.LastTransmissionAttemptAt.Value).TotalMinutes > 20)
                    {
                        // Technically done, but we'll clean it up anyway.
                        input.LastSync = DateTime.UtcNow;
                        input.CurrentStatus = PanelInputConfiguration.Status.Done;
                        ctx.Update(input);
                    }

                    continue; // Hide for backwards compatibility
                }
            } else {
                // Config Sync Timeout Message. Let's just resend it.
                if (input.CurrentStatus == PanelInputConfiguration.Status.Timeout) {
                    var syncMessage = new PinnedMessage
                    {
                        Type = (int)MessageType.Error,
                        Priority = Priority.Attention,
                        ForwardingGroup = configurablePanel.Id,
                        Text = $"{ctx.LangFind("PanelInputTimeout1", adminSession)} {input.InputNumber} {ctx.LangFind("PanelInputTimeout2", adminSession)} {input.LastTransmissionAttemptAt}",
                        ResolveTo = ActionResolved,
                        Key = $"Configuration timeout|{input.InputNumber}"
                    };

                    configTimeoutMessages.Add(syncMessage);
                    continue;
                }

                continue;// No theoretical possiblity of capture for latest inputs.
            }


            //  Prevents us from sending two configurations for one input, or from having a 
            //  Config selectable from both the input list, and the pending list.
            usedInputs.Add(input.InputNumber);

            // Create a pinned message that monitors this input, in case the job errors in any
            // point, if not it'll be autoremoved when forwarding a valid monitoring event.
            var message = new PinnedMessage
            {
                Type = (int)MessageType.UnconfiguredInput,
                Priority = Priority.Attention,
                ForwardingGroup = configurablePanel.Id,
                Text = $"{ctx.LangFind("PanelInputNotMonitored1", adminSession)} {input.Door.Name} {ctx.LangFind("PanelInputNotMonitored2", adminSession)} {input.InputNumber}",
                ResolveTo = ActionResolved,
                Key = input.InputNumber.ToString()
            };

            // With AutoAccept the input goes straight to ReadyForSend. The status change is saved
            // by the Update loop below.
            if (request.AutoAccept)
                input.CurrentStatus = PanelInputConfiguration.Status.ReadyForSend;

            limboPinnedMessages.Add(message);

            // The GUIDs link each listed contact to its pinned message and configuration. They are
            // read before saving, so these records' GUIDs are expected to exist at construction.
            availableDoorContacts.Add(new AvailableMonitoredDoorContacts
            {
                PinnedMessageGuid = message.RecordGuid,
                PanelInputConfigurationGuid = input.RecordGuid,
                InputNumber = input.InputNumber!.Value,
                MonitoredDoorName = input.Door.Name,
            });
        }

        // grab all the limbomessages, create pinned messages, and save first
        foreach (var msg in limboPinnedMessages)
            ctx.PinnedMessages.Add(msg);

        // ..second, update all the inputs
        foreach (var input in configedInputs)
            ctx.PanelInputConfigurations.Update(input);

        foreach (var msg in configTimeoutMessages)
            ctx.PinnedMessages.Add(msg);

        // One save adds the not-monitored messages and the timeout messages and updates every
        // configuration, including ones that were skipped.
        ctx.SaveChanges();

        // Inputs are listed by input number, highest first.
        var monitoredResponse = new GetAvailableMonitoredDoorInputsResponse
        {
            Available = availableDoorContacts.OrderByDescending(ip => ip.InputNumber).ToList()
        };

        return Ok(monitoredResponse);
    }
}
#endregion
