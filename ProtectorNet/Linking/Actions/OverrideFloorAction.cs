/*
 * Overrides a floor from a rule; the action is gated behind the Era vendor feature flag. It
 * validates parameters, turns the floor id into a device record, and sends one
 * OverrideFloorCommand over a session for that floor's panel. Unlike the door action, it has no
 * gateway or lockset branch.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.Linking.PanelCommunicator;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
    [ActionDescription(LangKeys.Linking.OverrideFloor_Name, LangKeys.Linking.OverrideFloor_Description)]
    [ActionCategory("Category_Floor")]
    [FeatureGate(VendorFeatureFlags.Elevators)]
    public class OverrideFloorAction : FloorActionBase
    {
        private readonly IPanelCommunicator _panelCommunicator;

        public OverrideFloorAction(
             IServiceProvider serviceProvider,
             int customerId, int partitionId,
             Dictionary<string, object> parameters) :
            base(serviceProvider, customerId, partitionId, parameters)
        {
            _panelCommunicator = serviceProvider.GetRequiredService<IPanelCommunicator>();
            // Both variables are created before ParseParameters runs, so parsing has objects to
            // work on.
            ResumeOnNextTZ = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<bool>>(serviceProvider);
            TimeZoneMode = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<FloorTimeZoneMode>>(serviceProvider);
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (IActionContext context) =>
            {
                await ValidateParameters(context, throwException: true);
                int floorId = await FloorId.GetValue(context);
                DeviceAssociationInfo floorSelection = await FindFloor(context, floorId);

                // An unknown floor returns an error result before any session is opened.
                if (floorSelection == null)
                {
                    return ActionResult.Error(new Exception("Floor Not Found"));
                }

                // The session is chosen by the panel MAC address from the floor record and is
                // disposed when the block exits.
                using (IPanelCommunicatorSession session = await _panelCommunicator.GetSession(context.TenantId, context, floorSelection.PanelMacAddress, throwException: true))
                {
                    // The panel id is cast to uint and the command covers this one floor. Only
                    // the time-zone mode and the resume flag come from the rule's parameters.
                    session.SendCommand(new OverrideFloorCommand(
                        (uint)floorSelection.PanelId,
                        floorSelection.DeviceIndex,
                        numberOfFloors: 1,
                        mode: await TimeZoneMode.GetValue(context),
                        autoResumeOnNextTZ: await ResumeOnNextTZ.GetValue(context)));

                    // Success only means the command was handed to the session; nothing in this
                    // method waits for a reply from the panel.
                    return ActionResult.Success();
                }
            };
        }

        public override ActionExpense Expense => ActionExpense.Medium;

        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;

        [Required(ErrorMessageResourceName = "AttributeRequired",
                  ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [ParameterPriority(2, trackChanges: true)]
        [ActionDescription(LangKeys.Linking.OverrideFloor_TimeZoneMode_Name, LangKeys.Linking.OverrideFloor_TimeZoneMode_Description)]
        public PrimitiveActionVariable<FloorTimeZoneMode> TimeZoneMode { get; set; }

        /// <summary>
        /// Read on every run and passed straight into the floor command.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired",
        ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [ParameterPriority(3)]
        [ActionDescription(LangKeys.Linking.OverrideFloor_ResumeOnNextTZ_Name, LangKeys.Linking.OverrideFloor_ResumeOnNextTZ_Description)]
        public PrimitiveActionVariable<bool> ResumeOnNextTZ { get; set; }
    }
}
