/*
 * Overrides a panel input from a rule. It validates parameters, turns the input id into a device
 * record, and sends one OverrideIOInputCommand with the chosen InputOverrideType over a session
 * for that panel. The input id and FindInput come from InputActionBase; this class adds only the
 * Mode parameter.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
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
    [ActionDescription(LangKeys.Linking.OverrideInput_Name, LangKeys.Linking.OverrideInput_Description)]
    [ActionCategory("Category_IO")]
    public class OverrideInputAction : InputActionBase
    {
        private readonly IPanelCommunicator _panelCommunicator;

        public OverrideInputAction(
             IServiceProvider serviceProvider,
             int customerId, int partitionId,
             Dictionary<string, object> parameters) :
            base(serviceProvider, customerId, partitionId, parameters)
        {
            _panelCommunicator = serviceProvider.GetRequiredService<IPanelCommunicator>();
            // Created before ParseParameters runs, so the Mode value has a variable to be parsed
            // into.
            Mode = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<InputOverrideType>>(serviceProvider);
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (IActionContext context) =>
            {
                await ValidateParameters(context, throwException: true);
                int inputId = await InputId.GetValue(context);
                DeviceAssociationInfo inputSelection = await FindInput(context, inputId);

                // An unknown input ends the run with an error, and no session is opened.
                if (inputSelection == null)
                {
                    return ActionResult.Error(new Exception("Input Not Found"));
                }

                // The session is keyed by the input's panel MAC address and is disposed after the
                // command is sent.
                using (IPanelCommunicatorSession session = await _panelCommunicator.GetSession(context.TenantId, context, inputSelection.PanelMacAddress, throwException: true))
                {
                    // The device index is narrowed to a byte. In C#'s default unchecked context
                    // only the low 8 bits survive, so an index of 257 would be sent as 1.
                    session.SendCommand(new OverrideIOInputCommand(
                        (uint)inputSelection.PanelId,
                        overrideType: await Mode.GetValue(context),
                        inputIndex: (byte)inputSelection.DeviceIndex));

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
        [ActionDescription(LangKeys.Linking.OverrideInput_Mode_Name, LangKeys.Linking.OverrideInput_Mode_Description)]
        public PrimitiveActionVariable<InputOverrideType> Mode { get; set; }
    }
}
