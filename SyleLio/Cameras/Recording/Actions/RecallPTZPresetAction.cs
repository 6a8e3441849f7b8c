/*
 * Automation step that moves a pan-tilt-zoom camera to a named preset. The constructor creates the
 * optional PresetId variable and then parses the stored parameters. At run time the step validates
 * the parameters, reads the camera id and preset, and resolves the camera through the base class.
 * It then picks the camera-action implementation for the camera's integrator type and asks it to
 * move.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Cameras.Common;
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.Cameras.Recording.Actions
{
    [ActionCategory("Category_Camera")]
    [ActionDescription("RecallPTZPreset_Name", "RecallPTZPreset_Description")]
    public class RecallPTZPresetAction : CameraActionBase
    {
        private readonly ICameraActionFactory _cameraActionFactory;

        public override ActionExpense Expense => ActionExpense.Low;
        

        public override bool SupportsFail => true;

        
        public override bool SupportsSuccess => true;

        
        public override bool SupportsTimeout => true;

        [SupportsBinding]
        [ParameterPriority(2, false)]
        [ActionDescription("RecallPTZPreset_PresetId_Name", "RecallPTZPreset_PresetId_Description")]
        public StringActionVariable PresetId { get; set; }

        public RecallPTZPresetAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) 
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _cameraActionFactory = serviceProvider.GetRequiredService<ICameraActionFactory>();

            PresetId = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);
            
            // Must come after PresetId is created, or the preset value would have no variable to
            // fill.
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (IActionContext context) =>
            {
                // Validation runs before any value is read, so a missing required CameraId stops
                // the step here.
                await ValidateParameters(context, true);
                var cameraId = await CameraId.GetValue(context);
                var camera = await FindCamera(context, cameraId);
                var preset = await PresetId.GetValue(context);

                // The preset is read before this check, so a failing preset binding surfaces even
                // when the camera is missing.
                if (camera == null)
                    return ActionResult.Error(new Exception("Camera Not Found"));

                // The implementation depends on the integrator type, so cameras from different
                // integrators get different move logic.
                var actions = _cameraActionFactory.GetActions(camera.CameraIntegrator.IntegratorType);
                // The resolved camera's own Id and integrator id are passed, not the raw bound
                // value.
                await actions.MoveToPreset(context.TenantId, camera.CameraIntegratorId, camera.Id, preset, 0);
                return ActionResult.Success();
            };
        }
    }
}
