/*
 * Automation action that finds a software input by id, opens a session to the panel that owns it,
 * and sends a command setting the input to the chosen on or off state. The constructor creates the
 * two bindable variables before ParseParameters fills them from the parameter dictionary. At run
 * time the input id and state are read from the action context, and the device index is adjusted
 * for ODM series panels before the command is built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Linking.PanelCommunicator;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;

namespace ProtectorNet.Controllers.Gen1.Actions
{
    [ActionDescription("SetSoftwareInputState_Name", "SetSoftwareInputState_Description", false)]
    [ActionCategory("Category_IO", false)]
    public class SetSoftwareInputStateAction : Linking.Actions.InputActionBase
    {
        #region Fields

        private readonly IPanelCommunicator _panelCommunicator;

        #endregion Fields

        #region Constructors

        public SetSoftwareInputStateAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) : base(serviceProvider, customerId, partitionId, parameters)
        {
            // GetRequiredService throws when no panel communicator is registered, so construction
            // fails here rather than at run time.
            _panelCommunicator = serviceProvider.GetRequiredService<IPanelCommunicator>();
            InputId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            State = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<bool>>(serviceProvider);

            // Must come after the variables are created, because parsing assigns values into
            // InputId and State.
            ParseParameters(parameters);
        }

        #endregion Constructors

        #region Instance Properties

        public override ActionExpense Expense => ActionExpense.Low;

        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;

        #region SetSoftwareInputStateAction Parameters

        /// <summary>
        /// Input id to change
        /// </summary>
        [SupportsBinding]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ParameterPriority(1)]
        [UIHints("foreignkey", "swInput")]
        [ActionDescription("InputActionBase_InputId_Name", "InputActionBase_InputId_Description", false)]
        public PrimitiveActionVariable<int> InputId { get; set; }

        /// <summary>
        /// new state for input.
        /// </summary>
        [ActionDescription("SetSoftwareInputState_State_Name", "SetSoftwareInputState_State_Description", false)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [ParameterPriority(2)]
        public PrimitiveActionVariable<bool> State { get; set; }

        #endregion

        #endregion Instance Properties

        #region Instance Methods

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (context) =>
            {
                await this.ValidateParameters(context, true);

                var inputId = await this.InputId.GetValue(context);

                var inputSelection = await this.FindInput(context, inputId);

                // A failed lookup ends the action with an error result before any panel session is
                // opened.
                if (inputSelection == null)
                    return ActionResult.Error(new Exception("Input Not Found"));

                // The session is found by the input's panel MAC address. The using block disposes
                // it after the command is sent, or if sending throws.
                using (var panelSession = await _panelCommunicator.GetSession(context.TenantId, context, inputSelection.PanelMacAddress))
                {
                    int CommandIndex = inputSelection.DeviceIndex;

                    // ODM series panels take an index one lower: device index 5 becomes command
                    // index 4, while other series keep 5.
                    if (panelSession.Is().ODMSeries())
                        CommandIndex--;

                    panelSession.SendCommand(new SetSoftwareInputCommand(panelSession.PanelId, CommandIndex, await this.State.GetValue(context)));

                    return ActionResult.Success();
                }
            };
        }

        #endregion Instance Methods
    }
}
