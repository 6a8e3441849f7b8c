/*
 * Carries out camera actions for the Hikvision integrator type. It finds the camera in the
 * tenant's database, builds an HikvisionISAPI client from the camera's integrator record, and
 * makes one device call. The supported actions follow the same order: open the tenant database,
 * load the camera with its integrator by cameraId, throw if the camera is missing, then call the
 * device with the camera's SourceId as the channel. Adding or removing presets and triggering
 * recording throw NotSupportedException.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Cameras.Common.Enums;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Cameras.Hikvision.DTOs;
using ProtectorNet.CommonActors;
using CameraIntegratorType = ProtectorNet.Cameras.Abstract.CameraIntegratorType;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace ProtectorNet.Cameras.Hikvision
{
    public class HikvisionCameraActions : ICameraIntegratorActions
    {
        /// <summary>
        /// Resolves the per-tenant database; each action opens and disposes its own context.
        /// </summary>
        private readonly ITenantDatabaseLocator _databaseLocator;

        public CameraIntegratorType Type => CameraIntegratorType.Hikvision;



        public HikvisionCameraActions(ITenantDatabaseLocator databaseLocator)
        {
            _databaseLocator = databaseLocator;
        }

        public async Task<List<RecordingRange>> GetRecordingRange(Guid tenantId, int cameraIntegratorId, int cameraId, int profileId, string? motionRegions = null)
        {
            using var db = await _databaseLocator.LocateDatabase(tenantId);

            // Include loads the integrator in the same query, so its address and credentials are
            // present when the client is built. The camera is matched on cameraId alone.
            var camera = await db.ThirdPartyCameras.Include(x => x.CameraIntegrator).Where(x => x.Id == cameraId).FirstOrDefaultAsync();



            if (camera == null)
            {
                // A missing camera is reported as a plain Exception naming the tenant id and
                // camera id.
                throw new Exception($"Tenant Id: {tenantId} Camera Id: {cameraId} was not found!");
            }
            // The cast throws InvalidCastException if the stored integrator doesn't implement
            // IThirdPartyCameraIntegrator.
            HikvisionISAPI sapi = new HikvisionISAPI((IThirdPartyCameraIntegrator)camera.CameraIntegrator);
            var res = await sapi.GetRecordingRanges(camera.SourceId);



            // Device times are relabeled as Local without shifting the clock, then sorted by start
            // time. The search behind them covers the past day with at most 100 results.
            return res.MatchList.Items.Select(e => new RecordingRange()
            {
                StartTime = DateTime.SpecifyKind(e.TimeSpan.StartTime, DateTimeKind.Local),
                StopTime = DateTime.SpecifyKind(e.TimeSpan.EndTime, DateTimeKind.Local)
            }).OrderBy(e => e.StartTime).ToList();
        }

        public async Task<SnapshotResponse> GetSnapshot(Guid tenantId, int cameraIntegratorId, int cameraId, DateTime? snapshotTime, int? profileId, AnalyticsType type)
        {
            using var db = await _databaseLocator.LocateDatabase(tenantId);

            var camera = await db.ThirdPartyCameras.Include(x => x.CameraIntegrator).Where(x => x.Id == cameraId).FirstOrDefaultAsync();

            if (camera == null)
            {
                throw new Exception($"Tenant Id: {tenantId} Camera Id: {cameraId} was not found!");
            }

            HikvisionISAPI sapi = new HikvisionISAPI((IThirdPartyCameraIntegrator)camera.CameraIntegrator);

            // Success is set up front; a failed device call throws rather than returning a failed
            // result.
            SnapshotResponse resp = new SnapshotResponse() { Result = CommandResult.Success };

            // The picture comes as bytes; SnapshotResponse carries it as Base64 text.
            var res = await sapi.RetrieveSnapshot(camera.SourceId, DateTime.UtcNow);
            resp.Snapshot = Convert.ToBase64String(res);

            return resp;
        }

        public async Task MoveToPreset(Guid tenantId, int cameraIntegratorId, int cameraId, string presetToken, int? profileId)
        {
            using var db = await _databaseLocator.LocateDatabase(tenantId);

            var camera = await db.ThirdPartyCameras.Include(x => x.CameraIntegrator).Where(x => x.Id == cameraId).FirstOrDefaultAsync();



            if (camera == null)
            {
                throw new Exception($"Tenant Id: {tenantId} Camera Id: {cameraId} was not found!");
            }

            HikvisionISAPI sapi = new HikvisionISAPI((IThirdPartyCameraIntegrator)camera.CameraIntegrator);
            await sapi.GoToPreset(camera.SourceId, presetToken);
        }

        /// <summary>
        /// This method is not async, so the NotSupportedException is thrown at the call itself
        /// rather than through the returned task.
        /// </summary>
        public Task<string> AddPreset(Guid tenantId, int cameraIntegratorId, int cameraId, string presetName, int? profileId)
        {
            throw new NotSupportedException();
        }

        public Task RemovePreset(Guid tenantId, int cameraIntegratorId, int cameraId, string presetToken, int? profileId)
        {
            throw new NotSupportedException();

        }

        /// <summary>
        /// Because this method is async, the NotSupportedException is placed in the returned task
        /// and seen only when the task is awaited.
        /// </summary>
        public async Task TriggerRecording(Guid tenantId, int cameraIntegratorId, int cameraId, int preBuffer, int postBuffer, int? profileId)
        {
            throw new NotSupportedException();
        }

        public async Task UpdatePreset(Guid tenantId, int cameraIntegratorId, int cameraId, string presetToken, string presetName, int? profileId)
        {
            using var db = await _databaseLocator.LocateDatabase(tenantId);

            var camera = await db.ThirdPartyCameras.Include(x => x.CameraIntegrator).Where(x => x.Id == cameraId).FirstOrDefaultAsync();



            if (camera == null)
            {
                throw new Exception($"Tenant Id: {tenantId} Camera Id: {cameraId} was not found!");
            }

            HikvisionISAPI sapi = new HikvisionISAPI((IThirdPartyCameraIntegrator)camera.CameraIntegrator);
            // Renames the preset by writing its id and new name back to the device.
            await sapi.SetPreset(camera.SourceId, presetToken, presetName);
        }
    }
}
