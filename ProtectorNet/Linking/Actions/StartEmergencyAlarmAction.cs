/*
 * Defines a linking action that sends one emergency-alarm start command to a panel. The
 * constructor resolves the panel communicator, creates the panel id and action code variables, and
 * then parses the parameter dictionary. The execution function validates the parameters, reads
 * both values from the context, opens a panel session and sends the command. When no session is
 * returned, the action ends with an error result and sends nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

using Microsoft.Extensions.DependencyInjection;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Linking.PanelCommunicator;

namespace ProtectorNet.Linking.Actions
{
	[ActionCategory(nameof(Lang.Linking.Category_Panel))]
	[ActionDescription(nameof(Lang.Linking.StartEmergencyAlarm_Name), nameof(Lang.Linking.StartEmergencyAlarm_Description))]
	public class StartEmergencyAlarmAction : ActionBase, IAction
	{

		#region Constructor

		/// <summary>
		/// Resolved once with GetRequiredService, so construction throws if no IPanelCommunicator
		/// is registered.
		/// </summary>
		private readonly IPanelCommunicator _panelCommunicator;
		public StartEmergencyAlarmAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object>? parameters)
			: base(serviceProvider, customerId, partitionId, parameters)
		{
			_panelCommunicator = serviceProvider.GetRequiredService<IPanelCommunicator>();

			// Both variables are created before ParseParameters is called, so neither property is
			// null when the parameters are parsed.
			PanelId			 = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
			ActionCode		 = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<InputActionCodeOld>>(serviceProvider);

			ParseParameters(parameters);
		}

		#endregion



		#region Private Section

		protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction() => async (context) =>
		{
			// Validation comes before the session is opened, so the panel is not contacted until
			// the parameters have been checked.
			await ValidateParameters(context);

			// The int panel id is cast to uint; in an unchecked context a negative id wraps, so -1
			// becomes 4294967295. The using declaration disposes the session on both return paths.
			using var session = await _panelCommunicator.GetSession(context.TenantId, context, (uint)await PanelId.GetValue(context));

			if (session != null)
			{
				// The command takes session.PanelId rather than the configured id, and the action
				// code is read from the context only at send time.
				session.SendCommand(new ICommand[]{
					new StartEmergencyIxroViamand(session.PanelId, await ActionCode.GetValue(context))
				});

				return ActionResult.Success();
			}
			else
			{
				return ActionResult.Error("Panel Offline");
			}
		};

		#endregion



		#region Public Section

		/// <summary>
		/// ActionBase overrides: the action reports a high expense and supports failing but not
		/// timing out.
		/// </summary>
		public override ActionExpense Expense => ActionExpense.HIGH;
		public override bool SupportsFail => true;
		public override bool SupportsTimeout => false;



		[Required(ErrorMessageResourceName="AttributeRequired", ErrorMessageResourceType=typeof(Lang.Validation)), ParameterPriority(1), SupportsBinding, ActionDescription(nameof(Lang.Linking.StartEmergencyAlarm_Panel_Name), nameof(Lang.Linking.StartEmergencyAlarm_Panel_Description)), UIHints(UIHintsAttribute.ForeignKey, UIHintsAttribute.NoEngageGateway)]
		public PrimitiveActionVariable<int> PanelId { get; set; }



		[Required(ErrorMessageResourceName="AttributeRequired", ErrorMessageResourceType=typeof(Lang.Validation)), ParameterPriority(2), SupportsBinding, ActionDescription(nameof(Lang.Linking.StartEmergencyAlarm_ActionCode_Name), nameof(Lang.Linking.StartEmergencyAlarm_ActionCode_Description))]
		public PrimitiveActionVariable<InputActionCodeOld> ActionCode { get; set; }

		#endregion
	}
}
