/*
 * Automation step that fetches a JPEG snapshot from a camera, either at a chosen time or, when no
 * time is bound, with a null time. After validating the parameters it resolves the camera, chooses
 * the integrator's action implementation and picks a profile. It then requests the snapshot and
 * decodes the returned base64 text into bytes. The image is returned as a file result named after
 * the camera and time, and a missing or empty snapshot becomes an error result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.ContentWrappers;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Db;
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.Cameras.Recording.Actions
{
    [ActionCategory("Category_Camera")]
    [ActionDescription("RetrieveSnapshot_Name", "RetrieveSnapshot_Description")]
    public class RetrieveSnapshotAction : CameraActionBase
    {
        private readonly ICameraActionFactory _cameraActionFactory;

        public override ActionExpense Expense => ActionExpense.Low;
       

        public override bool SupportsFail => true;

       
        public override bool SupportsSuccess => true;

       
        public override bool SupportsTimeout => true;

        [SupportsBinding]
        [ParameterPriority(2, false)]
        [ActionDescription("RetrieveSnapshot_Time_Name", "RetrieveSnapshot_Time_Description")]
        public PrimitiveActionVariable<DateTime> Time { get; set; }

        public RetrieveSnapshotAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) 
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _cameraActionFactory = serviceProvider.GetRequiredService<ICameraActionFactory>();

            Time = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<DateTime>>(serviceProvider);
            
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (IActionContext context) =>
            {
                await ValidateParameters(context, true);
                var cameraId = await CameraId.GetValue(context);
                var camera = await FindCamera(context, cameraId);
                // An unbound or default Time comes back as DateTime.MinValue, which becomes null
                // so the request carries no time.
                DateTime? time = null;
                var timeV = await Time.GetValue(context);

                if (timeV != DateTime.MinValue)
                    time = timeV;

                if (camera == null)
                    return ActionResult.Error(new Exception("Camera Not Found"));

                var actions = _cameraActionFactory.GetActions(camera.CameraIntegrator.IntegratorType);
                int profileId = 0;
                // Only local cameras supply a profile: their PrimaryProfileId, or 0 when it is
                // unset; any other camera type also uses 0.
                if (camera is LocalCamera localCamera)
                {
                    if (localCamera.ParentCameraId.HasValue)
                        cameraId = localCamera.ParentCameraId.Value;

                    profileId = localCamera.PrimaryProfileId ?? 0;
                }

                var snapshot = await actions.GetSnapshot(context.TenantId, camera.CameraIntegratorId, cameraId, time, profileId, Cameras.Common.Enums.AnalyticsType.None);

                // Both a null result and a zero-length snapshot string give an error, so an empty
                // image is never returned as success.
                if(snapshot == null || snapshot.Snapshot.Length == 0)
                    return ActionResult.Error(new Exception("Empty Snapshot Received"));

               // The file name is the camera name, a dash and the time as yyyyMMddTHHmmss; with no
               // requested time it uses the current local time in the same format, for example
               // Lobby-…T143005.jpg.
               return ActionResult.Success(new RetrieveSnapshotActionResult
                {
                    Content = new FileContentWrapper(Convert.FromBase64String(snapshot.Snapshot), $"{camera.Name}-{time?.ToString("yyyyMMddTHHmmss") ?? DateTime.Now.ToString("yyyyMMddTHHmmss")}.jpg", "image/jpeg")
                });
            };
        }
    }

    /// <summary>
    /// Result payload for a successful snapshot, carrying the decoded image as file content.
    /// </summary>
    public class RetrieveSnapshotActionResult : IActionResult
    {
        public IContentWrapper Content { get; set; }        
    }
}
