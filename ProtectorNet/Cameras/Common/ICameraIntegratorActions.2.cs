/*
 * Per-integrator operations keyed by Type; GetSnapshot returns a SkiaSharp bitmap for one camera
 * at a given time, scoped to a tenant.
 */
using ProtectorNet.Cameras.Abstract;
using SkiaSharp;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Cameras.Common
{
    public interface ICameraIntegratorActions
    {
        CameraIntegratorType Type { get; }
        Task<SKBitmap> GetSnapshot(Guid tenantId, int cameraIntegratorId, int cameraId, DateTime snapshotTime);
    }
}
