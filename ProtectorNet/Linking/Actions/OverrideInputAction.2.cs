/*
 * Defines an input action that resolves an input by id and sends its panel an
 * OverrideIOInputCommand with the mode taken from the Mode variable. InputActionBase supplies the
 * input id and the lookup. The constructor creates Mode before ParseParameters. The execution
 * delegate validates, looks up the input, opens a session by MAC address and sends a single
 * command.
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
    [ActionDescription("OverrideInput_Name", "OverrideInput_Description", false)]
    [ActionCategory("Category_IO", false)]
    public class OverrideInputAction : InputActionBase
    {
        private readonly IPanelCommunicator _panelCommunicator;

        public OverrideInputAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) :
            base(serviceProvider, customerId, partitionId, parameters)
        {
            _panelCommunicator = serviceProvider.GetRequiredService<IPanelCommunicator>();
            Mode = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<InputOverrideType>>(serviceProvider);
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return (async context =>
            {
                await ValidateParameters(context);

                var inputId = await InputId.GetValue(context);

                // A missing input yields an error result, and no panel session is opened.
                if (await FindInput(context, inputId) is not { } inputSelection)
                    return ActionResult.Error(new Exception("Input Not Found"));

                using var session = await _panelCommunicator.GetSession(context.TenantId, context, inputSelection.PanelMacAddress);
                // Sessions that report PRSDoor shift the device index by 64; for example,
                // DeviceIndex 3 becomes 67 on such a session and stays 3 on any other.
                var baseIndex = session.Is().PRSDoor() ? 64 : 0;
                // The shifted index is cast to byte, so in an unchecked context a sum above 255
                // keeps only its low eight bits; the mode is read from the context while the
                // command is being built.
                session.SendCommand(new OverrideIOInputCommand((uint)inputSelection.PanelId, await Mode.GetValue(context), (byte)(inputSelection.DeviceIndex + baseIndex)));

                return ActionResult.Success();
            });
        }

        public override ActionExpense Expense => ActionExpense.Low;
        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [ParameterPriority(2, true)]
        [ActionDescription("OverrideInput_Mode_Name", "OverrideInput_Mode_Description", false)]
        public PrimitiveActionVariable<InputOverrideType> Mode { get; set; }
    }
}
