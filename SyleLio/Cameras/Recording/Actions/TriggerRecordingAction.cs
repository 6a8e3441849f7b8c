/*
 * Automation step that makes a camera record, with a buffer before and after the trigger. The
 * constructor creates the PreBuffer and PostBuffer variables and then parses the stored
 * parameters. At run time the step validates the parameters and reads the camera id and both
 * buffers. It resolves the camera, picks the integrator's action implementation and a profile, and
 * asks that implementation to start the recording.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Db;
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.Cameras.Recording.Actions
{
    [ActionCategory("Category_Camera")]
    [ActionDescription("TriggerRecording_Name", "TriggerRecording_Description")]
    public class TriggerRecordingAction : CameraActionBase
    {
        private readonly ICameraActionFactory _cameraActionFactory;

        public override ActionExpense Expense => ActionExpense.Low;
        

        public override bool SupportsFail => true;

        
        public override bool SupportsSuccess => true;

        
        public override bool SupportsTimeout => true;

        [SupportsBinding]
        [ParameterPriority(2, false)]
        [UIHints("seconds")]
        [ActionDescription("TriggerRecording_PreBuffer_Name", "TriggerRecording_PreBuffer_Description")]
        public PrimitiveActionVariable<int> PreBuffer { get; set; }

        [SupportsBinding]
        [ParameterPriority(3, false)]
        [UIHints("seconds")]
        [ActionDescription("TriggerRecording_PostBuffer_Name", "TriggerRecording_PostBuffer_Description")]
        public PrimitiveActionVariable<int> PostBuffer { get; set; }

        public TriggerRecordingAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) 
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _cameraActionFactory = serviceProvider.GetRequiredService<ICameraActionFactory>();

            PreBuffer = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            // Both buffers must exist before ParseParameters runs below, or their stored values
            // would be lost.
            PostBuffer = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);

            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (IActionContext context) =>
            {
                await ValidateParameters(context, true);
                var cameraId = await CameraId.GetValue(context);
                var camera = await FindCamera(context, cameraId);
                // Both buffers are read before the null camera check, so binding errors surface
                // even for a missing camera.
                var preBuffer = await PreBuffer.GetValue(context);
                var postBuffer = await PostBuffer.GetValue(context);

                if (camera == null)
                    return ActionResult.Error(new Exception("Camera Not Found"));

                var actions = _cameraActionFactory.GetActions(camera.CameraIntegrator.IntegratorType);
                // Only a local camera sets the profile: its PrimaryProfileId, or 0 when unset;
                // other camera types record with profile 0.
                int profileId = 0;
                if (camera is LocalCamera localCamera)
                {
                    if (localCamera.ParentCameraId.HasValue)
                        cameraId = localCamera.ParentCameraId.Value;

                    profileId = localCamera.PrimaryProfileId ?? 0;
                }
                // The buffers are forwarded in seconds, together with the camera id (the parent's for a
                // local camera that has one) and integrator id.
                await actions.TriggerRecording(context.TenantId, camera.CameraIntegratorId, cameraId, preBuffer, postBuffer, profileId);
                return ActionResult.Success();
            };
        }
    }
}
