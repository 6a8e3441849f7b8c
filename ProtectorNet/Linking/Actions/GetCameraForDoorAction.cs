/*
 * Returns the camera associated with a door as an action result. After validation it reads DoorId
 * and asks the linking data manager for the camera, passing the tenant from the context and the
 * action's customer and partition. It reports an error when no camera comes back. Otherwise the
 * camera is wrapped in GetCameraForDoorActionResult, which can be built either through its
 * constructor or by setting Result.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VendorOptionalFeatureFilter = Microsoft.FeatureManagement.Mvc.FeatureGateAttribute;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_Door", false)]
    [ActionDescription("GetCameraForDoor_Name", "GetCameraForDoor_Description", false)]
    [VendorOptionalFeatureFilter(VendorFeatureFlags.VOF_CALRANEX_1_0_1_0)]
    public class GetCameraForDoorAction : DoorActionBase
    {
        private readonly ILinkingDataManager _linkingDataManager;

        public GetCameraForDoorAction(IServiceProvider serviceProvider, int customerId, int partitionId,
            Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();

            // Parses into the DoorId created by the base constructor; this action declares no
            // variables of its own.
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {
                
                await ValidateParameters(context, true);

                var doorId = await DoorId.GetValue(context);

                // Unlike the door lookup in DoorCrisisLevelAction, this call passes explicit
                // tenant, customer and partition values rather than the context.
                var camera = await _linkingDataManager.GetCameraForDoor(context.TenantId, CustomerId, PartitionId, doorId);
                if (camera is null)
                    return ActionResult.Error("No Camera Found For Door");


                // Built through the parameterless constructor and an initializer, which is
                // equivalent to passing camera to the other constructor.
                return ActionResult.Success(new GetCameraForDoorActionResult()
                {
                    Result = camera
                });
            };
        }

        public override ActionExpense Expense => ActionExpense.Moderate;

        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;
    }

    public class GetCameraForDoorActionResult : IActionResult
    {
        public GetCameraForDoorActionResult(ICamera result)
        {
            Result = result;
        }
        public GetCameraForDoorActionResult() { }
        public ICamera Result { get; set; }
    }
}
