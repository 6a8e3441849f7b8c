/*
 * Defines a panel-level action that plays a chosen sound on a panel addressed by its numeric id
 * rather than through a device lookup. The constructor creates the panel id and sound variables
 * before parsing parameters. At execution the delegate validates the parameters, opens a session
 * for the panel id and returns one of three results. It returns an error when no session comes
 * back, and an error when the panel is not ODM, TDM or PRS. Otherwise it sends a PlaySoundCommand
 * and returns success.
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
    [ActionCategory("Category_Panel", false)]
    [ActionDescription("PlaySound_Name", "PlaySound_Description", false)]
    public class PlaySoundAction : ActionBase, IAction
    {
        private readonly IPanelCommunicator _panelCommunicator;
        public PlaySoundAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) :
            base(serviceProvider, customerId, partitionId, parameters)
        {
            _panelCommunicator = serviceProvider.GetRequiredService<IPanelCommunicator>();
            PanelId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            PanelSound = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<PanelSounds>>(serviceProvider);
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return (async context =>
            {
                await ValidateParameters(context);
                // The panel id is converted from int to uint for this GetSession overload, unlike
                // the door and floor actions, which address the session by MAC address.
                using var session = await _panelCommunicator.GetSession(context.TenantId, context, (uint)await PanelId.GetValue(context));
                // A null session is treated as an offline panel; a using declaration accepts null
                // and disposes nothing in that case.
                if (session != null)
                {
                    // Only these three panel types get the command; any other connected panel
                    // returns the not-supported error without sending anything.
                    if (session.Is().ODM() || session.Is().TDM() || session.Is().PRS())
                    {
                        // The command uses the session's own PanelId rather than the value read
                        // from the PanelId variable.
                        session.SendCommand(new PlaySoundCommand(session.PanelId, await PanelSound.GetValue(context)));
                        return ActionResult.Success();
                    }
                    return ActionResult.Error(ProtectorNet.Lang.Linking.IOElevator_NotSupported_Error);
                }
                return ActionResult.Error("Panel Offline");
            });
        }
        public override ActionExpense Expense => ActionExpense.Low;
        public override bool SupportsFail => true;
        public override bool SupportsTimeout => false;

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [UIHints("foreignkey", "noEngageGateway")]
        [ActionDescription("PlaySound_PanelId_Name", "PlaySound_PanelId_Description", false)]
        [ParameterPriority(1, true)]
        public PrimitiveActionVariable<int> PanelId { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [ActionDescription("PlaySound_PanelSound_Name", "PlaySound_PanelSound_Description", false)]
        [ParameterPriority(2, true)]
        public PrimitiveActionVariable<PanelSounds> PanelSound { get; set; }
    }
}
