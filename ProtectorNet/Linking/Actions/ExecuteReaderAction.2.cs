/*
 * Applies a reader behavior override to one reader. Each run validates the parameters, looks up
 * the reader by ReaderId and opens a panel session using the reader's panel MAC address. Only ODM,
 * TDM and PRS panels receive a ReaderBehaviorOverrideCommand, built from the reader's device index
 * and the bound Action value. A missing reader, a null session and any other panel kind each
 * produce an error result.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.Linking.PanelCommunicator;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
    /// <summary>
    /// Action to execute a reader behavior override
    /// </summary>
    [ActionCategory("Category_Reader", false)]
    [ActionDescription("ExecuteReader_Name", "ExecuteReader_Description", false)]
    public class ExecuteReaderAction : ActionBase, IAction
    {
        private readonly ILinkingDataManager _linkingDataManager;
        private readonly IPanelCommunicator _panelCommunicator;

        public ExecuteReaderAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();
            _panelCommunicator = serviceProvider.GetRequiredService<IPanelCommunicator>();

            ReaderId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            // Both variables are created before ParseParameters so the parameter dictionary can
            // populate them.
            Action = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<ReaderBehaviorOverrides>>(serviceProvider);

            ParseParameters(parameters);
        }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [UIHints("foreignkey")]
        [ActionDescription("ExecuteReader_ReaderId_Name", "ExecuteReader_ReaderId_Description", false)]
        [ParameterPriority(1, true)]
        public PrimitiveActionVariable<int> ReaderId { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [UIHints("foreignkey")]
        [ActionDescription("ExecuteReader_Action_Name", "ExecuteReader_Action_Description", false)]
        [ParameterPriority(2, true)]
        public PrimitiveActionVariable<ReaderBehaviorOverrides> Action { get; set; }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {
                await ValidateParameters(context, true);

                // The ! only silences a nullable warning; it adds no runtime check on context.
                var reader = await _linkingDataManager.FindReader(context, await ReaderId.GetValue(context!));

                if (reader == null)
                    return ActionResult.Error(string.Format(Lang.Linking.Error_ReaderNotFoundFormat, await ReaderId.GetValue(context)));

                // using var keeps the session alive to the end of the lambda, covering every
                // return below; the null case is handled in the else branch.
                using var session = await _panelCommunicator.GetSession(context.TenantId, context, reader.PanelMacAddress, true);

                if (session != null)
                {
                    // Any other panel kind falls through to the not-supported error after the if
                    // block.
                    if (session.Is().ODM() ||
                        session.Is().TDM() ||
                        session.Is().PRS())
                    {
                        // DeviceIndex is narrowed to byte, so an index above 255 would wrap. The
                        // Action value is read only after the panel type check passes.
                        session.SendCommand(new ReaderBehaviorOverrideCommand(session.PanelId, (byte)reader.DeviceIndex, await Action.GetValue(context), false));

                        return ActionResult.Success();
                    }
                }
                else
                {
                    // Unlike the other errors, this literal is not taken from the language
                    // resources.
                    return ActionResult.Error("Panel Offline");
                }

                // Reuses the IO/elevator not-supported message for reader panels of an unsupported
                // kind.
                return ActionResult.Error(Lang.Linking.IOElevator_NotSupported_Error);
            };
        }

        public override ActionExpense Expense => ActionExpense.Cheap;

        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;
    }
}
