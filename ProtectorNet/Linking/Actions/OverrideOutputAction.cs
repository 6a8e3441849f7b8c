/*
 * Overrides a relay output from a rule. It validates parameters, turns OutputId into a device
 * record through OutputActionBase.FindOutput, and sends the command built by CommandHelper over a
 * session for the output's panel. The override type comes from the Mode parameter.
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
    [ActionDescription(LangKeys.Linking.OverrideOutput_Name, LangKeys.Linking.OverrideOutput_Description)]
    [ActionCategory("Category_IO")]
    public class OverrideOutputAction : OutputActionBase
    {
        private readonly IPanelCommunicator _panelCommunicator;

        public OverrideOutputAction(
             IServiceProvider serviceProvider,
             int customerId, int partitionId,
             Dictionary<string, object> parameters) :
            base(serviceProvider, customerId, partitionId, parameters)
        {
            _panelCommunicator = serviceProvider.GetRequiredService<IPanelCommunicator>();
            // Mode is created here, while OutputId comes from the base constructor, so both exist
            // before ParseParameters runs.
            Mode = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<RelayOverrideType>>(serviceProvider);
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (IActionContext context) =>
            {
                await ValidateParameters(context, throwException: true);
                int outputId = await OutputId.GetValue(context);
                DeviceAssociationInfo outputSelection = await FindOutput(context, outputId);

                // A null record from FindOutput is the only not-found case; the action returns an
                // error without opening a session.
                if (outputSelection == null)
                {
                    return ActionResult.Error(new Exception("Output Not Found"));
                }

                using (IPanelCommunicatorSession session = await _panelCommunicator.GetSession(context.TenantId, context, outputSelection.PanelMacAddress, throwException: true))
                {
                    // Unlike the input and floor actions, this command is built by CommandHelper
                    // from the underlying session rather than constructed directly. No panel id is
                    // passed, and the device index goes through as an int.
                    session.SendCommand(CommandHelper.OverrideOutput(
                        session: session.UnderlyingSession,
                        overrideType: await Mode.GetValue(context),
                        outputIndexs: outputSelection.DeviceIndex));

                    // Returned inside the using block, so the session is disposed after the result
                    // is created.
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
        [ActionDescription(LangKeys.Linking.OverrideOutput_Mode_Name, LangKeys.Linking.OverrideOutput_Mode_Description)]
        public PrimitiveActionVariable<RelayOverrideType> Mode { get; set; }
    }
}
