/*
 * Defines a floor action that resolves a floor by id and sends its panel a ResumeFloorCommand over
 * a session opened by MAC address. It adds no variables of its own, so the constructor only
 * resolves the communicator and parses parameters. FloorActionBase supplies the floor id and the
 * lookup. The class is gated on the Elevators flag, whereas the override floor action uses
 * ODMActionsEnabled.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Lang;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Linking.PanelCommunicator;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.Linking.Actions
{
    [ActionDescription("ResumeFloor_Name", "ResumeFloor_Description", false)]
    [ActionCategory("Category_Floor", false)]
    [FeatureGate(VendorFeatureFlags.Elevators)]
    public class ResumeFloorAction : FloorActionBase
    {
        private readonly IPanelCommunicator _panelCommunicator;

        public ResumeFloorAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) :
            base(serviceProvider, customerId, partitionId, parameters)
        {
            _panelCommunicator = serviceProvider.GetRequiredService<IPanelCommunicator>();
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return (async context =>
            {
                await ValidateParameters(context);

                var floorId = await FloorId.GetValue(context);

                // A missing floor returns an error built from the localized
                // Error_FloorNotFoundFormat with the floor id, and no session is opened.
                if (await FindFloor(context, floorId) is not { } floorSelection)
                    return ActionResult.Error(new Exception(string.Format(ProtectorNet.Lang.Linking.Error_FloorNotFoundFormat, floorId)));

                using var session = await _panelCommunicator.GetSession(context.TenantId, context, floorSelection.PanelMacAddress);
                // The third argument is the same fixed 1 that the override floor action passes.
                session.SendCommand(new ResumeFloorCommand((uint)floorSelection.PanelId, floorSelection.DeviceIndex, 1));

                return ActionResult.Success();
            });
        }

        public override ActionExpense Expense => ActionExpense.Low;
        public override bool SupportsFail => true;
        public override bool SupportsTimeout => false;
    }
}
