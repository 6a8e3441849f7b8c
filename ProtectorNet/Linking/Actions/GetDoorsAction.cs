/*
 * Lists the doors of a requested type for the action's customer and partition. The DoorType
 * variable is optional and defaults to 7. Each run validates it, reads its value and passes it
 * with the tenant to the linking data manager, then wraps whatever collection comes back in
 * GetDoorsActionResult.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
	[ActionCategory("Category_Door", false)]
	[ActionDescription("GetDoors_Name", "GetDoors_Description", false)]
	public class GetDoorsAction : ActionBase, IAction
	{
		private readonly ILinkingDataManager _linkingDataManager;

		public GetDoorsAction(IServiceProvider serviceProvider, int customerId, int partitionId,
			Dictionary<string, object> parameters)
			: base(serviceProvider, customerId, partitionId, parameters)
		{
			_linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();

			DoorType = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<DoorType>>(serviceProvider);

			ParseParameters(parameters);
		}

		/// <summary>
		/// Unlike the id parameters in the other actions, this one is not Required and has a
		/// non-mandatory priority; its default is written as the integer 7, not as a named DoorType
		/// member.
		/// </summary>
		[SupportsBinding]
		[DefaultValue(7)]
		[ParameterPriority(1, false)]
		[ActionDescription("GetDoors_DoorType_Name", "GetDoors_DoorType_Description", false)]
		public PrimitiveActionVariable<DoorType> DoorType { get; set; }

		protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
		{
			return async context =>
			{
				await ValidateParameters(context, true);

				var doorType = await DoorType.GetValue(context);

				// No check follows. Whatever the manager returns, including an empty collection or
				// null, is reported as success.
				var values = await _linkingDataManager.GetDoors(context.TenantId, CustomerId, PartitionId, doorType);

				return ActionResult.Success(new GetDoorsActionResult
				{
					Result = values
				});
			};
		}

		public override ActionExpense Expense => ActionExpense.Moderate;

		/// <summary>
		/// The run function has no error return path, which matches SupportsFail being false.
		/// </summary>
		public override bool SupportsFail => false;

		public override bool SupportsTimeout => false;
	}

	public class GetDoorsActionResult : IActionResult
	{
		public GetDoorsActionResult(IEnumerable<DoorBase> result)
		{
			this.Result = result;
		}

		public GetDoorsActionResult() { }

		public IEnumerable<DoorBase> Result { get; set; }
	}
}
