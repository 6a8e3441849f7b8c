/*
 * Forces a panel offline for a number of minutes, trying a live panel session first and an Engage
 * gateway second. The constructor binds PanelId and DisconnectionTime from the rule parameters.
 * Each run validates them and asks the panel communicator for a session by panel id. Only when no
 * session comes back does it check whether the id belongs to an Engage gateway. If neither path
 * applies, the action fails with a Panel Offline error.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Lang;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Linking.PanelCommunicator;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.NetworkingHeleprs;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.TaskManager;
using ProtectorNet.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_Panel", false), ActionDescription("DisconnectPanel_Name", "DisconnectPanel_Description", false)]
    public class DisconnectPanelAction : ProtectorNet.ACE.Abstract.ActionBase, ProtectorNet.ACE.Abstract.IAction
    {
        private readonly ProtectorNet.Linking.PanelCommunicator.IPanelCommunicator _panelCommunicator;
        /// <summary>
        /// Handles the gateway path when no panel session is returned for the id.
        /// </summary>
        private readonly ProtectorNet.Locksets.Schlage.Common.IEngageLink _engageLink;

        /// <summary>
        /// Serves both as the starting value of DisconnectionTime and as its declared default, and
        /// lies inside that property's 1 to 255 range.
        /// </summary>
        const int Default_Disconnection_Time = 1;

        public DisconnectPanelAction(
            ProtectorNet.Locksets.Schlage.Common.IEngageLink engageLink,
            System.IServiceProvider serviceProvider, int customerId, int partitionId, System.Collections.Generic.Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _panelCommunicator = serviceProvider.GetRequiredService<ProtectorNet.Linking.PanelCommunicator.IPanelCommunicator>();

            PanelId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            DisconnectionTime = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider, Default_Disconnection_Time);
            _engageLink = engageLink;
            // Runs after both variables exist, so the parameters can bind into them.
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (IActionContext context) =>
            {
                await ValidateParameters(context);

                // The panel id is cast to uint for the lookup. The using block disposes the
                // session even when a result is returned from inside it.
                using (var session = await _panelCommunicator.GetSession(context.TenantId, context, (uint)await PanelId.GetValue(context), false))
                    if (session != null)
                    {
                        // The minutes are cast to byte, and the 1 to 255 range keeps that cast
                        // exact, so 30 sends 30. SendCommand is not awaited, so success is
                        // reported once the command is handed to the session.
                        session.SendCommand(new ForcedLogoutCommand(session.PanelId, (byte)await DisconnectionTime.GetValue(context)));

                        return ActionResult.Success();
                    }
                    else if (await _engageLink.CheckIfPanelIsEngageGateway(context.TenantId, (uint)await PanelId.GetValue(context)))
                    {
                        // The gateway receives the time as a full int rather than the byte form
                        // sent to panels.
                        await _engageLink.DisconnectEngageGateway(context.TenantId, (uint)(await PanelId.GetValue(context)), await DisconnectionTime.GetValue(context));

                        return ActionResult.Success();
                    }
                    else
                    {
                        // Neither a panel session nor a gateway matched the id.
                        return ActionResult.Error("Panel Offline");
                    }
            };
        }

        public override ActionExpense Expense => ActionExpense.Instant;

        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), SupportsBinding, UIHints("foreignkey"), ActionDescription("DisconnectPanel_PanelId_Name", "DisconnectPanel_PanelId_Description"), ParameterPriority(1)]
        public PrimitiveActionVariable<int> PanelId { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), SupportsBinding, UIHints("minutes"), Range(1, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation)), ActionDescription("DisconnectPanel_DisconnectionTime_Name", "DisconnectPanel_DisconnectionTime_Description"), DefaultValue(Default_Disconnection_Time), ParameterPriority(2)]
        public PrimitiveActionVariable<int> DisconnectionTime { get; set; }
    }
}
