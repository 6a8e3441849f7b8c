/*
 * Defines an output action that resolves an output by id and has its panel override it with the
 * chosen RelayOverrideType. Unlike the input and floor actions, it does not build the command
 * itself. Instead it asks the session's UnderlyingSession to produce the command from the mode and
 * a one-element index array, then sends the result. The constructor creates Mode before
 * ParseParameters so the variable exists when values are applied.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Lang;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Linking.PanelCommunicator;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_IO", false)]
    [ActionDescription("OverrideOutput_Name", "OverrideOutput_Description", false)]
    public class OverrideOutputAction : OutputActionBase
    {
        private readonly IPanelCommunicator _panelCommunicator;

        public OverrideOutputAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) :
            base(serviceProvider, customerId, partitionId, parameters)
        {
            _panelCommunicator = serviceProvider.GetRequiredService<IPanelCommunicator>();
            Mode = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<RelayOverrideType>>(serviceProvider);
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return (async context =>
            {
                await ValidateParameters(context);

                var outputId = await OutputId.GetValue(context);

                // A missing output returns an error result before any session is opened.
                if (await FindOutput(context, outputId) is not { } outputSelection)
                    return ActionResult.Error(new Exception("Output Not Found"));

                using var session = await _panelCommunicator.GetSession(context.TenantId, context, outputSelection.PanelMacAddress);

                // The device index is wrapped in an array because OverrideOutput takes a
                // collection of indices; only the selected output is passed here, and the mode is
                // read from the current context.
                session.SendCommand(session.UnderlyingSession.OverrideOutput(await Mode.GetValue(context), new[] { outputSelection.DeviceIndex }));

                return ActionResult.Success();
            });
        }

        public override ActionExpense Expense => ActionExpense.Low;
        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [ParameterPriority(2, true)]
        [ActionDescription("OverrideOutput_Mode_Name", "OverrideOutput_Mode_Description", false)]
        public PrimitiveActionVariable<RelayOverrideType> Mode { get; set; }
    }
}
