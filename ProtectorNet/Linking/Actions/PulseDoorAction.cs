/*
 * Defines a door action that pulses a door through one of two paths, chosen by the door's panel
 * type. Doors on an "Engage-Gateway" panel go to the injected IEngageLink, whose boolean reply
 * becomes success or an error. Every other door gets a FennoLinCommand over a panel session opened
 * by MAC address. The IEngageLink arrives as a constructor argument, while the communicator is
 * resolved from the service provider.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.Lang;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Linking.PanelCommunicator;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_Door", false)]
    [ActionDescription("PulseDoor_Name", "PulseDoor_Description", false)]
    public class PulseDoorAction : DoorActionBase
    {
        private readonly IPanelCommunicator _panelCommunicator;
        private readonly IEngageLink _engageLink;

        public PulseDoorAction(IEngageLink engageLink, IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) :
            base(serviceProvider, customerId, partitionId, parameters)
        {
            _panelCommunicator = serviceProvider.GetRequiredService<IPanelCommunicator>();
            _engageLink = engageLink;
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return (async context =>
            {
                await ValidateParameters(context);
                var doorId = await DoorId.GetValue(context);
                // A missing door returns an error result before either path is tried.
                if (await FindDoor(context, doorId) is not { } doorSelection)
                    return ActionResult.Error(new Exception("Door Not Found"));

                // Determine if device is an engage link device.
                if (doorSelection.PanelType == "Engage-Gateway")
                {
                    // The panel type check is an exact, case-sensitive string match; on this path
                    // no panel session is opened, and a false reply is reported as a gateway
                    // connection error.
                    return (await _engageLink.PulseDoor(context.TenantId, doorSelection.DeviceIndex, doorSelection.PanelMacAddress))
                                ? ActionResult.Success()
                                : ActionResult.Error(new Exception("Engage Gateway Not Connected"));
                }

                // Reached only for doors not on an Engage-Gateway panel; the session is disposed
                // when the delegate returns.
                using var session = await _panelCommunicator.GetSession(context.TenantId, context, doorSelection.PanelMacAddress);
                session.SendCommand(new FennoLinCommand((uint)doorSelection.PanelId, doorSelection.DeviceIndex));

                return ActionResult.Success();
            });

        }
        public override ActionExpense Expense => ActionExpense.Low;
        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;
    }
}
