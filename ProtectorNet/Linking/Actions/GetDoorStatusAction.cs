/*
 * Reports the status of one door. It loads the door record by id for the tenant and works out the
 * device id that the status tracker uses for that door. It then fetches the door's child status
 * entity under its parent panel. A missing door, or a missing or differently typed status entity,
 * yields an error result; otherwise the status is wrapped in GetDoorStatusActionResult.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MultiTenant;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VendorOptionalFeatureFilter = Microsoft.FeatureManagement.Mvc.FeatureGateAttribute;
using ProtectorNet.CommonActors;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_Door", false)]
    [ActionDescription("GetDoorStatus_Name", "GetDoorStatus_Description", false)]
    [VendorOptionalFeatureFilter(VendorFeatureFlags.VOF_CALRANEX_1_0_1_0)]
    public class GetDoorStatusAction : DoorActionBase
    {
        private readonly IPanelDataManager _panelDataManager;
        /// <summary>
        /// Status is read from the tracker, so no panel session is opened here.
        /// </summary>
        private readonly IStatusTracker _statusTracker;

		public GetDoorStatusAction(IServiceProvider serviceProvider, int customerId, int partitionId,
            Dictionary<string, object> parameters)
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

                var doorId = await DoorId.GetValue(context);

                var door = await _panelDataManager.FindDoorById(context.TenantId, doorId);
                if (door == null)
                    return ActionResult.Error("No Door Found");

                // The default key is the door's database id, which is replaced in two cases below.
                var id = door.Id;
                // A panel index, when present, is used for every door type except PhysicalItem,
                // and it wins even for a LockupItem. A LockupItem without an index uses Id + 64,
                // so Id 3 becomes 67. A PhysicalItem, or any door without an index that is not a
                // lockup, keeps its plain Id.
                if (door.IndexOnPanel.HasValue && !(door.DoorType == CommonActors.DoorType.PhysicalItem))
                    id = door.IndexOnPanel.Value;                    
                else if (door.DoorType == (CommonActors.DoorType.LockupItem)) 
                    id = door.Id + 64; //lockups device Ids are offset by 64
                
                // The entity is looked up under the door's parent panel. The as cast yields null
                // if the child is not a DoorStatusEntity, which lands in the same error as a
                // missing entry.
                var status = _statusTracker.GetChild(context.TenantId, StatusEntityCategory.Panel, door.ParentPanelId, StatusEntityCategory.Door, id) as DoorStatusEntity;
                if(status == null)
                {
                    return ActionResult.Error("No Status Found for Door " + door.Name);
                }

				return ActionResult.Success(new GetDoorStatusActionResult(status));
            };
        }

        public override ActionExpense Expense => ActionExpense.Moderate;

        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;
    }
}
