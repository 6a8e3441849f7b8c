/*
 * Defines a linking action that overrides the behaviour of one reader on its panel. Execution
 * validates the parameters and looks up the reader record by the configured reader id. It then
 * opens a session using the reader's panel MAC address rather than a numeric panel id. The command
 * is sent only when the session passes one of four PanelModelHelpers checks. Other panels get a
 * not-supported error, and a missing session gets "Panel Offline".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

using Microsoft.Extensions.DependencyInjection;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Linking.PanelCommunicator;

namespace ProtectorNet.Linking.Actions
{
	[ActionCategory(nameof(Lang.Linking.Category_Reader))]
	[ActionDescription(nameof(Lang.Linking.StopReader_Name), nameof(Lang.Linking.StopReader_Description))]
	public class StopReaderAction : ActionBase, IAction
	{
		#region Constructor

		private readonly ILinkingDataManager _linkingDataManager;
		private readonly IPanelCommunicator _panelCommunicator;
		public StopReaderAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object>? parameters)
			: base(serviceProvider, customerId, partitionId, parameters)
		{
			_linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();
			_panelCommunicator = serviceProvider.GetRequiredService<IPanelCommunicator>();

			ReaderId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);

			ParseParameters(parameters);
		}

		#endregion


		#region Private Section

		protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction() => async (context) =>
		{
			await ValidateParameters(context);

			// ReaderId.GetValue is awaited here and again in the error message below, so the value
			// is resolved from the context twice on the not-found path.
			var reader = await _linkingDataManager.FindReader(context, await ReaderId.GetValue(context));

			// A missing reader ends the action with an error before any panel session is opened.
			if (reader == null)
				return ActionResult.Error(string.Format(Lang.Linking.Error_ReaderNotFoundFormat, await ReaderId.GetValue(context)));

			using var session = await _panelCommunicator.GetSession(context.TenantId, context, reader.PanelMacAddress);

			if (session != null)
			{
				// Each check calls PanelModelHelpers.Is(session) again, and the first true check
				// short-circuits the rest.
				if (PanelModelHelpers.ODM(PanelModelHelpers.Is(session)) || PanelModelHelpers.TDM(PanelModelHelpers.Is(session)) || PanelModelHelpers.ELEV64(PanelModelHelpers.Is(session)) || PanelModelHelpers.PRS(PanelModelHelpers.Is(session)))
				{
					// DeviceIndex is cast to a byte, so an index of 257 would be sent as 1. The
					// third argument passes true as the override flag.
					session.SendCommand(new ICommand[]{
						new ReaderBehaviorOverrideCommand(session.PanelId, (byte)reader.DeviceIndex, true)
					});

					return ActionResult.Success();
				}

				// Returned when a session exists but none of the four checks pass; no command is
				// sent on this path.
				return ActionResult.Error(Lang.Linking.IOElevator_NotSupported_Error);
			}

			return ActionResult.Error("Panel Offline");
		};
		#endregion

		#region Public Section

		public override ActionExpense Expense => ActionExpense.HIGH;
		public override bool SupportsFail => true;
		public override bool SupportsTimeout => false;



		[Required(ErrorMessageResourceName="AttributeRequired", ErrorMessageResourceType=typeof(Lang.Validation)), ParameterPriority(1), SupportsBinding, ActionDescription(nameof(Lang.Linking.StopReader_ReaderId_Name), nameof(Lang.Linking.StopReader_ReaderId_Description)), UIHints(UIHintsAttribute.ForeignKey)]
		public PrimitiveActionVariable<int> ReaderId { get; set; }

		#endregion
	}
}
