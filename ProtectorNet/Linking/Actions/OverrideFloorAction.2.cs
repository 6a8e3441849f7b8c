/*
 * Defines a floor action that looks up a floor by id and sends that floor's panel an override
 * command. FloorActionBase supplies the floor id variable and the lookup. The constructor resolves
 * the panel communicator, creates the two extra action variables and then parses the incoming
 * parameters. BuildExecutionFunction returns a delegate that validates the parameters, resolves
 * the floor and opens a session addressed by the panel's MAC address. It then sends one
 * OverrideFloorCommand with the time-zone mode and resume flag read from the context.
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
    [ActionDescription("OverrideFloor_Name", "OverrideFloor_Description", false)]
    [ActionCategory("Category_Floor", false)]
    [FeatureGate(VendorFeatureFlags.ODMActionsEnabled)]
    public class OverrideFloorAction : FloorActionBase
    {
        private readonly IPanelCommunicator _panelCommunicator;

        public OverrideFloorAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) :
            base(serviceProvider, customerId, partitionId, parameters)
        {
            _panelCommunicator = serviceProvider.GetRequiredService<IPanelCommunicator>();
            // Both variables are created before ParseParameters runs, so every variable this class
            // adds already exists when the parameters dictionary is applied.
            ResumeOnNextTZ = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<bool>>(serviceProvider);
            TimeZoneMode = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<FloorTimeZoneMode>>(serviceProvider);
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return (async context =>
            {
                await ValidateParameters(context);

                var floorId = await FloorId.GetValue(context);

                // A null lookup result fails the pattern, so a missing floor returns an error
                // result instead of throwing, and no session is opened.
                if (await FindFloor(context, floorId) is not { } floorSelection)
                    return ActionResult.Error(new Exception("Floor Not Found"));

                // The using declaration disposes the session when the delegate returns, after the
                // command has been sent.
                using var session = await _panelCommunicator.GetSession(context.TenantId, context, floorSelection.PanelMacAddress);
                // The third argument is fixed at 1; both variables are awaited against the current
                // context, so bound values are resolved on each execution.
                session.SendCommand(new OverrideFloorCommand((uint)floorSelection.PanelId, floorSelection.DeviceIndex, 1,
                    await TimeZoneMode.GetValue(context), await ResumeOnNextTZ.GetValue(context)));

                return ActionResult.Success();
            });
        }

        public override ActionExpense Expense => ActionExpense.Low;
        public override bool SupportsFail => true;
        public override bool SupportsTimeout => false;

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [ParameterPriority(3, false)]
        [ActionDescription("OverrideFloor_ResumeOnNextTZ_Name", "OverrideFloor_ResumeOnNextTZ_Description", false)]
        public PrimitiveActionVariable<bool> ResumeOnNextTZ { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [ParameterPriority(2, true)]
        [ActionDescription("OverrideFloor_TimeZoneMode_Name", "OverrideFloor_TimeZoneMode_Description", false)]
        public PrimitiveActionVariable<FloorTimeZoneMode> TimeZoneMode { get; set; }
    }
}
