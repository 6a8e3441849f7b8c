/*
 * Overrides a reader's behaviour on its panel with the chosen ReaderBehaviorOverrides value. Each
 * run validates the bound ReaderId and Action, looks the reader up, and opens a session by the
 * reader's panel MAC address. It then sends the override if the panel type accepts it. The run
 * fails in three cases: an unknown reader, no session, or a panel outside the three types it
 * checks.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Linking.PanelCommunicator;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.NetworkingHeleprs;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.TaskManager;
using ProtectorNet.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
    [ProtectorNet.ACE.Abstract.ActionCategory("Category_Reader", false), ProtectorNet.ACE.Abstract.ActionDescription("ExecuteReader_Name", "ExecuteReader_Description", false)]
    public class ExecuteReaderAction : ProtectorNet.ACE.Abstract.ActionBase, ProtectorNet.ACE.Abstract.IAction
    {
        private readonly ProtectorNet.ACE.Server.ILinkingDataManager _linkingDataManager;
        private readonly ProtectorNet.Linking.PanelCommunicator.IPanelCommunicator _panelCommunicator;

        public ExecuteReaderAction(System.IServiceProvider serviceProvider, int customerId, int partitionId, System.Collections.Generic.Dictionary<string, object> parameters)
           : base(serviceProvider, customerId, partitionId, parameters)
        {
            _linkingDataManager = serviceProvider.GetRequiredService<ProtectorNet.ACE.Server.ILinkingDataManager>();
            _panelCommunicator = serviceProvider.GetRequiredService<ProtectorNet.Linking.PanelCommunicator.IPanelCommunicator>();

            ReaderId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            // Both variables are created before ParseParameters, so the rule parameters have
            // somewhere to bind.
            Action = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<ReaderBehaviorOverrides>>(serviceProvider);

            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (IActionContext context) =>
            {
                await ValidateParameters(context);

                // The lookup happens before any session is opened, so an unknown reader id never
                // reaches a panel.
                var reader = await _linkingDataManager.FindReader(context, await ReaderId.GetValue(context));

                if (reader == null)
                    return ActionResult.Error(string.Format(ProtectorNet.Lang.Linking.Error_ReaderNotFoundFormat, await ReaderId.GetValue(context)));

                // Disposed at the end of the block on every return path, including the error
                // returns inside it.
                using (var session = await _panelCommunicator.GetSession(context.TenantId, context, reader.PanelMacAddress, true))
                {
                    if (session != null)
                    {
                        // Only ODM, TDM and PRS sessions get the command. Any other type falls
                        // through to the not-supported error after this block.
                        if (session.Is().ODM() || session.Is().TDM() || session.Is().PRS())
                        {
                            // The reader's DeviceIndex is narrowed to byte for the command, and
                            // SendCommand is not awaited.
                            session.SendCommand(new ReaderBehaviorOverrideCommand(session.PanelId, (byte)reader.DeviceIndex, await Action.GetValue(context), false));

                            return ActionResult.Success();
                        }
                    }
                    else
                    {
                        // No session was returned for the reader's panel.
                        return ActionResult.Error("Panel Offline");
                    }


                    // Reached only when a session exists but its panel type is none of the three
                    // checked above.
                    return ActionResult.Error(ProtectorNet.Lang.Linking.IOElevator_NotSupported_Error);
                }
            };
        }

        public override ActionExpense Expense => global::ProtectorNet.ACE.Abstract.ActionExpense.Instant;

        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), SupportsBinding, UIHints("foreignkey"), ActionDescription("ExecuteReader_ReaderId_Name", "ExecuteReader_ReaderId_Description")]
        [ParameterPriority(1)]
        public PrimitiveActionVariable<int> ReaderId { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), SupportsBinding, UIHints("foreignkey"), ActionDescription("ExecuteReader_Action_Name", "ExecuteReader_Action_Description")]
        [ParameterPriority(2)]
        public PrimitiveActionVariable<ReaderBehaviorOverrides> Action { get; set; }
    }
}
