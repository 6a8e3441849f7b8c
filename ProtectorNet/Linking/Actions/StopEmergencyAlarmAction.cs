/*
 * Defines a linking action that takes a panel out of emergency alarm mode. Construction follows
 * the same order as the start action: it resolves the panel communicator, creates the panel id
 * variable and parses the parameters. The command it sends carries only the session's panel id.
 * When no session is returned, the result is the "Panel Offline" error.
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
	[ActionDescription(nameof(Lang.Linking.StopEmergencyAlarm_Name), nameof(Lang.Linking.StopEmergencyAlarm_Description))]
	public class StopEmergencyAlarmAction : ActionBase, IAction
	{

		#region Constructor

		private readonly IPanelCommunicator _panelCommunicator;
		public StopEmergencyAlarmAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object>? parameters)
			: base(serviceProvider, customerId, partitionId, parameters)
		{
			// Throws at construction if IPanelCommunicator is not registered in the service
			// provider.
			_panelCommunicator = serviceProvider.GetRequiredService<IPanelCommunicator>();

			PanelId				= ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);

			ParseParameters(parameters);
		}

		#endregion



		#region Public Section

		[Required(ErrorMessageResourceName="AttributeRequired", ErrorMessageResourceType=typeof(Lang.Validation)), ParameterPriority(1), SupportsBinding, ActionDescription(nameof(Lang.Linking.StopEmergencyAlarm_Panel_Name), nameof(Lang.Linking.StopEmergencyAlarm_Panel_Description)), UIHints(UIHintsAttribute.ForeignKey, UIHintsAttribute.NoEngageGateway)]
		public PrimitiveActionVariable<int> PanelId { get; set; }



		public override ActionExpense Expense => ActionExpense.HIGH;
		public override bool SupportsFail => true;
		public override bool SupportsTimeout => false;



		protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction() => async (context) =>
		{
			await ValidateParameters(context);

			// PanelId is an int cast to uint for the lookup, so in an unchecked context -1 becomes
			// 4294967295. The session is disposed when the lambda exits on either branch.
			using var session = await _panelCommunicator.GetSession(context.TenantId, context, (uint)await PanelId.GetValue(context));

			if (session != null)
			{
				// Only the panel id is sent; unlike the start action, there is no action code
				// parameter.
				session.SendCommand(new ICommand[]{
					new StopEmergencyAlarmModeCommand(session.PanelId)
				});

				return ActionResult.Success();
			}
			else
			{
				return ActionResult.Error("Panel Offline");
			}
		};

		#endregion
	}
}
