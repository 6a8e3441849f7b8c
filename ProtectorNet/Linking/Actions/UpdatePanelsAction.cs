/*
 * Defines a linking action that regenerates byte tables for every panel in the context's partition
 * and then calls the Engage link update for the tenant. Table generation goes through a factory:
 * the action asks an ITableUpdaterFactory for an ITableUpdater and hands it the panel array.
 * DefaultTableUpdaterFactory is used when no factory is injected. The byte table director resolved
 * in the constructor is passed to the factory on each execution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Extensions.DependencyInjection;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.Server;
using ProtectorNet.ByteTable;
using ProtectorNet.Db;
using ProtectorNet.Locksets.Schlage.Common;

namespace ProtectorNet.Linking.Actions
{
	[ActionCategory(nameof(Lang.Linking.Category_Panel))]
	[ActionDescription(nameof(Lang.Linking.UpdatePanels_Name), nameof(Lang.Linking.UpdatePanels_Description))]
	public class UpdatePanelsAction : ActionBase, IAction
	{
		/// <summary>
		/// ITableUpdater is the point where table generation can be replaced, by supplying a
		/// different updater through the optional factory argument.
		/// </summary>
		public interface ITableUpdater
		{
			Task Update(Guid tenantId, params HardwarePanel[] panels);
		}
		public interface ITableUpdaterFactory
		{
			ITableUpdater Create(IByteTableDirector byteTableDirector);
		}
		public class DefaultTableUpdaterFactory : ITableUpdaterFactory
		{
			private readonly IByteTableDirector _byteTableDirector;
			public DefaultTableUpdaterFactory(IByteTableDirector byteTableDirector)
			{
				_byteTableDirector = byteTableDirector;
			}

			#region Interface Implementation

			public ITableUpdater Create(IByteTableDirector byteTableDirector) => new DefaultTableUpdater(byteTableDirector);

			public class DefaultTableUpdater : ITableUpdater
			{
				private readonly IByteTableDirector _byteTableDirector;
				public DefaultTableUpdater(IByteTableDirector byteTableDirector)
				{
					_byteTableDirector = byteTableDirector;
				}

				#region Interface Implementation

				public async Task Update(Guid tenantId, params HardwarePanel[] panels)
				{
					await Task.Factory.StartNew(async () =>
					{
						await _byteTableDirector.GenerateTablesForPanel(tenantId, true, false, panels);
					});
				}

				#endregion
			}

			#endregion
		}

		#region Constructor

		private readonly IEngageLink _engageLink;
		private readonly IByteTableDirector _byteTableDirector;
		private readonly ILinkingDataManager _linkingDataManager;
		private readonly ITableUpdaterFactory factory;
		/// <summary>
		/// The engage link is a direct constructor argument, and the factory argument is optional.
		/// Both are stored after ParseParameters has run.
		/// </summary>
		public UpdatePanelsAction(IEngageLink engageLink,
								  IServiceProvider serviceProvider,
								  int customerId,
								  int partitionId,
								  Dictionary<string, object>? parameters,
								  ITableUpdaterFactory? factory = null)
			: base(serviceProvider, customerId, partitionId)
		{
			_linkingDataManager 	= serviceProvider.GetRequiredService<ILinkingDataManager>();
			_byteTableDirector 		= serviceProvider.GetRequiredService<IByteTableDirector>();

			ParseParameters(parameters);

			// A null factory falls back to a DefaultTableUpdaterFactory built around the director
			// resolved above.
			this.factory 	= factory ?? new DefaultTableUpdaterFactory(_byteTableDirector);
			_engageLink		= engageLink;
		}

		#endregion

		#region Private Section

		protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction() => async (context) =>
		{
			await ValidateParameters(context);

			// The panels are found from the context alone. An empty partition yields an empty
			// array, and the updater is still called with it.
			IEnumerable<HardwarePanel> panels = await _linkingDataManager.FindPanelsByPartition(context);

			// A new updater is created on every execution rather than being kept on the action.
			var updater = factory.Create(_byteTableDirector);

			await updater.Update(context.TenantId, panels.ToArray());

			// Runs only after the updater call has returned, with 0 passed as its second argument.
			await _engageLink.UpdateEngageLocks(context.TenantId, 0);

			// Success is returned whenever no step throws. Unlike the single-panel actions, there
			// is no offline branch here.
			return ActionResult.Success();
		};

		#endregion

		#region Public Section

		public override ActionExpense Expense => ActionExpense.HIGH;
		public override bool SupportsFail => true;
		public override bool SupportsTimeout => false;


		#endregion
	}
}
