/*
 * Plays a sound on a control panel from a rule. It validates parameters and opens a session
 * straight from the panel id instead of looking up a device record. It sends a PlaySoundCommand
 * only when the session belongs to one of three panel families. A missing session and an
 * unsupported panel each give their own error.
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
    [ActionDescription(LangKeys.Linking.PlaySound_Name, LangKeys.Linking.PlaySound_Description)]
    [ActionCategory("Category_Panel")]
    public class PlaySoundAction : ActionBase, IAction
    {
        private readonly IPanelCommunicator _panelCommunicator;

        public PlaySoundAction(IServiceProvider serviceProvider,
                                   int customerId,
                                   int partitionId,
                                   Dictionary<string, object> parameters) : base(serviceProvider, customerId, partitionId, parameters)
        {
            _panelCommunicator = serviceProvider.GetRequiredService<IPanelCommunicator>();
            // Both parameter variables are created before ParseParameters runs.
            PanelId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            PanelSound = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<PanelSounds>>(serviceProvider);
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (IActionContext context) =>
            {
                await ValidateParameters(context, true);

                // This GetSession overload takes the panel id cast to uint instead of a MAC
                // address. A using statement on a null session is allowed in C# and simply skips
                // disposal.
                using (IPanelCommunicatorSession session = await _panelCommunicator.GetSession(context.TenantId, context, (uint)await PanelId.GetValue(context), true))
                {
                    // A null session is reported as "Panel Offline".
                    if (session != null)
                    {
                        // Only sessions that pass the ODM, TDM or PRS check get the command. Any
                        // other panel falls out of this block to the not-supported error below.
                        if (session.Is<IPanelCommunicatorSession>().ODM() ||
                            session.Is<IPanelCommunicatorSession>().TDM() ||
                            session.Is<IPanelCommunicatorSession>().PRS())
                        {
                            // The panel id in the command comes from the session, not from the
                            // PanelId parameter.
                            session.SendCommand(new PlaySoundCommand(session.PanelId, await PanelSound.GetValue(context)));

                            return ActionResult.Success();
                        }
                    }
                    else
                    {
                        return ActionResult.Error("Panel Offline");
                    }

                    // Reached only for a live session of an unsupported family. The message is the
                    // localized IOElevator not-supported resource.
                    return ActionResult.Error(ProtectorNet.Lang.Linking.IOElevator_NotSupported_Error);
                }
            };
        }

        public override ActionExpense Expense => ActionExpense.Medium;

        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;

        /// <summary>
        /// The UI hints flag this parameter as a foreign key and add a noEngageGateway hint.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired",
          ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [ParameterPriority(1, trackChanges: true)]
        [UIHints("foreignkey", "noEngageGateway")]
        [ActionDescription(LangKeys.Linking.PlaySound_PanelId_Name, LangKeys.Linking.PlaySound_PanelId_Description)]
        public PrimitiveActionVariable<int> PanelId { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired",
                          ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [ParameterPriority(2, trackChanges: true)]
        [ActionDescription(LangKeys.Linking.PlaySound_PanelSound_Name, LangKeys.Linking.PlaySound_PanelSound_Description)]
        public PrimitiveActionVariable<PanelSounds> PanelSound { get; set; }
    }
}
