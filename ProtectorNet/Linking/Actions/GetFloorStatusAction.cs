/*
 * Reads the tracked status of one elevator floor and returns it as an action result. The execution
 * function validates parameters, resolves the floor id and loads the floor through
 * IPanelDataManager. It then finds the elevator's status under the floor's parent panel in
 * IStatusTracker, and gets or adds the floor's child status at a slot derived from its expander
 * and relay indexes. Each lookup that comes back empty ends the run with an error result rather
 * than an exception, and success wraps the entity in GetFloorStatusActionResult.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Db;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;

using ProtectorNet.Controllers;
using System.ComponentModel.DataAnnotations;
using System.Net.Sockets;
using System.Data;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Linking.PanelCommunicator;

namespace ProtectorNet.Linking.Actions
{
    /// <summary>
    /// Copies the floor entity's button, time zone and override values once, at construction.
    /// </summary>
    public class GetFloorStatusActionResult : IActionResult
    {
        public InputStatus? Button { get; set; }

        public FloorTimeZoneMode? TimeZone { get; set; }

        public FloorStatus? Override { get; set; }

        public GetFloorStatusActionResult(FloorStatusEntity result)
        {
            Button = result.Button;
            TimeZone = result.TimeZone;
            Override = result.Override;
        }
    }
    [ActionDescription(ActionsLang.GetFloorStatus_Name, ActionsLang.GetFloorStatus_Description)]
    [ActionCategory(ActionsLang.Category_Floor)]
    public class GetFloorStatusAction : FloorActionBase
    {
        private readonly IPanelDataManager _panelDataManager;
        private readonly IStatusTracker _statusTracker;
        public GetFloorStatusAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _panelDataManager = serviceProvider.GetRequiredService<IPanelDataManager>();
            _statusTracker = serviceProvider.GetRequiredService<IStatusTracker>();

            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {
                await ValidateParameters(context, true);

                var floorId = await FloorId.GetValue(context);

                var floor = await _panelDataManager.FindFloorById(context.TenantId, floorId);

                if (floor == null)
                    return ActionResult.Error(new Exception("Floor Not Found"));

                // The elevator entry is a child of the panel entry keyed by
                // floor.Parent.ParentPanelId, and floor.Parent is dereferenced without a null
                // check.
                var elevatorStatus = _statusTracker.GetChild(context.TenantId, StatusEntityCategory.Panel, floor.Parent.ParentPanelId, StatusEntityCategory.Elevator, floor.ParentlId);

                if (elevatorStatus == null)
                    return ActionResult.Error(new Exception("No Status for Elevator Found"));

                // Slot is (ExpanderIndex - 1) * 8 + (RelayIndex - 1), e.g. expander 2, relay 3
                // gives 8 + 2 = 10, and expander 1, relay 1 gives 0; slots stay distinct only
                // while relay indexes run 1 to 8. GetOrAddChild can create the entry, and the
                // HardwarePanel cast throws if the parent panel is another type.
                var status = elevatorStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.Floor, ((floor.ExpanderIndex - 1) * 8 + (floor.RelayIndex - 1)), ((HardwarePanel)floor.Parent.ParentPanel).PanelModel) as FloorStatusEntity;

                if (status == null)
                    return ActionResult.Error(new Exception("No Status for Floor Found"));

                return ActionResult.Success(new GetFloorStatusActionResult(status));
            };
        }

        public override ActionExpense Expense => ActionExpense.None;

        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;
    }
}
