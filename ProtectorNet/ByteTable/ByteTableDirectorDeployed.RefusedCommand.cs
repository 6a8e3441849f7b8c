/*
 * Handles a panel's refusal of a command: it looks up the panel and then its site by the session's
 * tenant, logs the refusal and sends one refused-command notification to that panel. If either
 * lookup fails, nothing is logged or sent. A null command still produces a notification, using
 * Null_Ack as its packet type.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using ProtectorNet.Lang;
using System.Text.Json;
using ProtectorNet.Controllers;
using ProtectorNet.Auth;
using ProtectorNet.Controllers.Gen1.Abstract;

using Microsoft.Extensions.Logging;
using ProtectorNet.Config;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.CacheTools;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.MultiTenant;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.Db;

using ProtectorNet.CommonActors;

// supress the warning about async methods lacking await calls.
#pragma warning disable CS1998

namespace ProtectorNet.ByteTable
{
    public partial class ByteTableDirectorDeployed : IByteTableDirector
    {

        private async Task HandleRefusedCommand(IGen1PanelSession panel, IGen1Command command, CommandDeniedReason reason)
        {
            var panelInfo = await _panelDataManager.FindPanel(panel.TenantId, (int)panel.PanelId);
            // A missing panel ends the handling silently, with no log entry and no notification.
            if (panelInfo == null)
                return;

            // The site is found through the panel record's SiteId, so the panel lookup must come
            // first.
            var siteInfo = await _panelDataManager.FindSite(panel.TenantId, panelInfo.SiteId);
            if (siteInfo == null)
                return;

            // The name keeps only the text after the last dot of the full type name, e.g.
            // "A.B.Foo" gives "Foo". It is used only in the log message.
            var commandName = command != null
                ? command.GetType().ToString().Split('.').Last()
                : "Unknown";

            _log.LogError("Handling Refused Command from Panel {0}:{1} of type {2} for {3}. Sending Notification", panel.PanelId, panelInfo.Name, commandName, reason);

            // The command's CommandIdentifier is cast directly to ServerPacketType to name the
            // refused command.
            if (command != null)
            {
                //notification for single command
                await _notificationManager.SendNotifications(panel, panelInfo,
                        _notificationFactory.CommServerNotifications.CreatePanelCommandRefusedNotification(siteInfo, panelInfo, (ServerPacketType)command.CommandIdentifier, reason).Finalize()
                    );
            }
            else
            {
                await _notificationManager.SendNotifications(
                    panel, 
                    panelInfo,
                    _notificationFactory.CommServerNotifications.CreatePanelCommandRefusedNotification(siteInfo, panelInfo, ServerPacketType.Null_Ack, reason).Finalize()
                  );
            }
        }
    }
}
