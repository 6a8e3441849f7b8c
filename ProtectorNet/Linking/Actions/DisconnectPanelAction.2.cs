/*
 * Implements an automation action that disconnects a panel for a configured time. Execution
 * validates the parameters, then asks the panel communicator for a session and sends a forced
 * logout command through it. If no session is returned, the engage link is asked whether the panel
 * is an engage gateway, and if so the gateway is disconnected there instead. Otherwise the action
 * reports the panel as offline.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.Linking.PanelCommunicator;
using ProtectorNet.Locksets.Schlage.Common;
using ForcedLogoutCommand = ProtectorNet.Controllers.ForcedLogoutCommand;

namespace ProtectorNet.Linking.Actions;

[ActionCategory("Category_Panel")]
[ActionDescription("DisconnectPanel_Name", "DisconnectPanel_Description")]
public class DisconnectPanelAction : ActionBase
{
    /// <summary>
    /// Initial value given to DisconnectionTime when the parameters leave it unset; the
    /// DefaultValue attribute on that property uses the same constant.
    /// </summary>
    private const int Default_Disconnection_Time = 1;

    private readonly IPanelCommunicator _panelCommunicator;
    private readonly IEngageLink _engageLink;

    public DisconnectPanelAction(IEngageLink engageLink, IServiceProvider serviceProvider, int customerId,
        int partitionId, Dictionary<string, object> parameters) : base(serviceProvider, customerId, partitionId,
        parameters)
    {
        _panelCommunicator = serviceProvider.GetRequiredService<IPanelCommunicator>();
        // Both variables are created here before ParseParameters runs, so parsed values can
        // replace the defaults.
        PanelId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
        DisconnectionTime =
            ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider,
                Default_Disconnection_Time);
        _engageLink = engageLink;

        // Must come after the variables above exist.
        ParseParameters(parameters);
    }

    protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
    {
        return async context =>
        {
            await ValidateParameters(context);
            
            using IPanelCommunicatorSession? session 
                = await _panelCommunicator.GetSession(context.TenantId, context, (uint)await PanelId.GetValue(context));
            
            if (session is not null)
            {
                // The declared Range of 1 to 255 fits within a byte, so an in-range time such as 5
                // passes through the cast unchanged.
                session.SendCommand(new ForcedLogoutCommand(session.PanelId, (byte)await DisconnectionTime.GetValue(context)));

                return ActionResult.Success();
            }

            // Reached only when no session was returned. PanelId is read again here rather than
            // reusing the earlier read.
            if (await _engageLink.CheckIfPanelIsEngageGateway(context.TenantId, (uint)await PanelId.GetValue(context)))
            {
                await _engageLink.DisconnectEngageGateway(context.TenantId, (uint)await PanelId.GetValue(context), await DisconnectionTime.GetValue(context));

                return ActionResult.Success();
            }
            // Neither path could reach the panel, so the action ends with an error result.
            return ActionResult.Error("Panel Offline");
        };
    }

    public override ActionExpense Expense => ActionExpense.Minimal;
    public override bool SupportsFail => true;
    public override bool SupportsTimeout => false;

    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
        ErrorMessageResourceType = typeof(Validation)), SupportsBinding, UIHints("foreignkey")]
    [ActionDescription("DisconnectPanel_PanelId_Name", "DisconnectPanel_PanelId_Description"), ParameterPriority(1)]
    public PrimitiveActionVariable<int> PanelId { get; set; }

    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
        ErrorMessageResourceType = typeof(Validation)), SupportsBinding, UIHints("minutes"),
     Range(1, 255, ErrorMessageResourceName = nameof(Validation.AttributeRange),
         ErrorMessageResourceType = typeof(Validation))]
    [ActionDescription("DisconnectPanel_DisconnectionTime_Name", "DisconnectPanel_DisconnectionTime_Description"),
     DefaultValue(Default_Disconnection_Time), ParameterPriority(2)]
    public PrimitiveActionVariable<int> DisconnectionTime { get; set; }
}
