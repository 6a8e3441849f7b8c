/*
 * Reads the camera a DW Spectrum action is for: the third-party camera of the given id under the given integrator,
 * not deleted, with its integrator; null when there is none.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Db;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Cameras.DW
{
    public static class DatabaseUtilities
    {
        public static async Task<IntegratedCamera> GetCameraAsync(MainDatabaseContext db, int cameraIntegratorId, int cameraId)
        {
            var camera = await db.ThirdPartyCameras
                .Include(e => e.CameraIntegrator)
                .FirstOrDefaultAsync(e => e.Id == cameraId && e.CameraIntegratorId == cameraIntegratorId && e.DeletedOn == null);
            if (camera?.CameraIntegrator is not IThirdPartyCameraIntegrator integrator)
                return null;

            return new IntegratedCamera
            {
                Camera = camera,
                Integrator = integrator,
                ServiceUrl = DWSpectrumAPI.RootUri(integrator),
                TimeZone = integrator.TimeZone
            };
        }
    }
}
