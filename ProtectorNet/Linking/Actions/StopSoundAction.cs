/*
 * Defines a linking action that sends a stop-sound command to one panel. Construction resolves the
 * panel communicator, creates the panel id variable and parses the parameters. Execution validates
 * them, opens a session for the panel id and sends the command only when the session passes one of
 * four PanelModelHelpers checks. Sessions that fail the checks yield a not-supported error, and a
 * null session yields "Panel Offline".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

using Microsoft.Extensions.DependencyInjection;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Linking.PanelCommunicator;

namespace ProtectorNet.Linking.Actions
{
	[ActionCategory(nameof(Lang.Linking.Category_Panel))]
	[ActionDescription(nameof(Lang.Linking.StopSound_Name), nameof(Lang.Linking.StopSound_Description))]
	public class StopSoundAction : ActionBase, IAction
	{

		#region Construction

		private readonly IPanelCommunicator _panelCommunicator;
		public StopSoundAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object>? parameters)
			: base(serviceProvider, customerId, partitionId, parameters)
		{
			_panelCommunicator = serviceProvider.GetRequiredService<IPanelCommunicator>();

			PanelId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);

			ParseParameters(parameters);
		}

		#endregion



		#region Private Section

		protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction() => async (context) =>
		{
			await ValidateParameters(context);

			// The int panel id is cast to uint for the lookup, so in an unchecked context -1
			// becomes 4294967295. The session is disposed on every exit path.
			using var session = await _panelCommunicator.GetSession(context.TenantId, context, (uint)await PanelId.GetValue(context));

			if (session != null)
			{
				// These are the same four checks as StopReaderAction. Is(session) is called once
				// per check, and evaluation stops at the first true.
				if (PanelModelHelpers.ODM(PanelModelHelpers.Is(session)) || PanelModelHelpers.TDM(PanelModelHelpers.Is(session)) || PanelModelHelpers.ELEV64(PanelModelHelpers.Is(session)) || PanelModelHelpers.PRS(PanelModelHelpers.Is(session)))
				{
					session.SendCommand(new ICommand[]{
						new StopSoundCommand(session.PanelId)
					});

					return ActionResult.Success();
				}

				// No command is sent on this path, although the session was opened and is still
				// disposed.
				return ActionResult.Error(Lang.Linking.IOElevator_NotSupported_Error);
			}

			return ActionResult.Error("Panel Offline");
		};

		#endregion


		#region Public Section

		public override ActionExpense Expense => ActionExpense.HIGH;
		public override bool SupportsFail => true;
		public override bool SupportsTimeout => false;



		[Required(ErrorMessageResourceName="AttributeRequired", ErrorMessageResourceType=typeof(Lang.Validation)), ParameterPriority(1), SupportsBinding, ActionDescription(nameof(Lang.Linking.StopSound_PanelId_Name), nameof(Lang.Linking.StopSound_PanelId_Description)), UIHints(UIHintsAttribute.ForeignKey, UIHintsAttribute.NoEngageGateway)]
		public PrimitiveActionVariable<int> PanelId { get; set; }

		#endregion
	}
}
