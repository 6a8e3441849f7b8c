/*
 * Defines a door action that resumes a door, routed by panel type in the same way as the pulse
 * action. Engage-Gateway doors are resumed through IEngageLink, whose boolean reply maps to
 * success or a connection error. Other doors get a command over a panel session opened by MAC
 * address, and the session's IsNewFormat flag decides which command type is built.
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
    [ActionDescription("ResumeDoor_Name", "ResumeDoor_Description", false)]
    public class ResumeDoorAction : DoorActionBase
    {
        private readonly IPanelCommunicator _panelCommunicator;
        private readonly IEngageLink _engageLink;

        public ResumeDoorAction(IEngageLink engageLink, IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) :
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
                // Unlike the pulse action, the not-found error uses the localized
                // Error_DoorNotFoundFormat with the door id filled in.
                if (await FindDoor(context, doorId) is not { } doorSelection)
                    return ActionResult.Error(new Exception(string.Format(ProtectorNet.Lang.Linking.Error_DoorNotFoundFormat, doorId)));

                // Determine if device is an engage link device.
                if (doorSelection.PanelType == "Engage-Gateway")
                {
                    // Only Engage-Gateway panels take this branch, and it returns before any panel
                    // session is opened.
                    var response = (await _engageLink.ResumeDoor(context.TenantId, doorSelection.DeviceIndex, doorSelection.PanelMacAddress));
                    return (response) ? ActionResult.Success() : ActionResult.Error(new Exception("Engage Gateway Not Connected"));
                }

                using var session = await _panelCommunicator.GetSession(context.TenantId, context, doorSelection.PanelMacAddress);
                // When IsNewFormat is true the resume command comes from the OverrideDoorCommand
                // factory; otherwise an OverrideODMDoorCommand is built from the same panel id and
                // device index.
                if (session.IsNewFormat)
                    session.SendCommand(OverrideDoorCommand.CreateResumeCommand((uint)doorSelection.PanelId, doorSelection.DeviceIndex));
                else
                    session.SendCommand(new OverrideODMDoorCommand((uint)doorSelection.PanelId, doorSelection.DeviceIndex));

                return ActionResult.Success();
            });
        }
        public override ActionExpense Expense => ActionExpense.Low;
        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;
    }
}
