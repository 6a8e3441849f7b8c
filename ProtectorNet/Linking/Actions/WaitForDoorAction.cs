/*
 * Defines a wait action that completes when a door trigger matches its settings. Construction
 * creates the door state flags and a door id variable, then parses the parameters. The filter
 * built by FilterFunction accepts only DoorTrigger targets that pass the base class's common
 * checks for partition, site, device and allowed drift. The target's trigger type must also be
 * fully contained in the selected State flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

using Microsoft.Extensions.DependencyInjection;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Linking.Triggers;
namespace ProtectorNet.Linking.Actions
{
	[ActionCategory(nameof(Lang.Linking.Category_Triggers))]
	[ActionDescription(nameof(Lang.Linking.WaitForDoor_Name), nameof(Lang.Linking.WaitForDoor_Description))]
	public class WaitForDoorAction : WaitForTriggerActionBase, IAction
	{
		#region Constructor

		public WaitForDoorAction(IServiceProvider serviceProvider,int customerId, int partitionId, Dictionary<string, object>? parameters)
			: base(serviceProvider, customerId, partitionId, parameters)
		{
			State = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<DoorTriggers>>(serviceProvider);
			// DoorId is created with 0 as a constructor argument, and it is the only parameter
			// here without Required.
			DoorId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider, 0);

			this.ParseParameters(parameters);
		}

		#endregion


		#region Private Section

		/// <summary>
		/// Site, door id, drift and state are read from the context on each call, so bound values
		/// are evaluated per event.
		/// </summary>
		protected override Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> FilterFunction(IActionContext context) => async (IPanelSession session, IPanelEvent panelEvent, DeviceTriggerBase target) =>
		{
			// Non-door targets are rejected before any variable is read.
			if (!(target is DoorTrigger))
				return false;

			var partId   = context.PartitionId;
			var siteId   = await base.SiteId.GetValue(context);
			var deviceId = await DoorId.GetValue(context);

			// The partition comes straight from the context, while the site comes from the base
			// class's SiteId variable.
			if (base.ExecuteCommonChecks(session, panelEvent, target, partId, siteId, deviceId, await AllowedDrift.GetValue(context)))
				if ((await State.GetValue(context) & ((DoorTrigger)target).TriggerType) == ((DoorTrigger)target).TriggerType)
					return true;

			return false;
		};

		#endregion

		#region Public Section


		public override ACETriggerType TriggerType => ACETriggerType.Door;

		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation)), ParameterPriority(6), SupportsBinding, ActionDescription(nameof(Lang.Linking.WaitForDoor_State_Name), nameof(Lang.Linking.WaitForDoor_State_Description)), UIHints(UIHintsAttribute.Flag)]
		public PrimitiveActionVariable<DoorTriggers> State { get; set; }



		[ParameterPriority(5), SupportsBinding, ActionDescription(nameof(Lang.Linking.WaitForDoor_DoorId_Name), nameof(Lang.Linking.WaitForDoor_DoorId_Description)), UIHints(UIHintsAttribute.ForeignKey, UIHintsAttribute.Any)]
		public PrimitiveActionVariable<int> DoorId { get; set; }
		#endregion
	}
}
