/*
 * Describes a renderer that turns an integrator and its cameras into an array of strings,
 * reporting its output kind and a cap on cameras per matrix.
 */
using ProtectorNet.Cameras.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.Cameras.Abstract
{
    public interface ICameraDisplayRenderer
    {
        RendererOutputType RendererType { get; }
        int MaxCamerasPerMatrix { get; }
        string[] RenderIntegratorsByType(ICameraIntegrator integrator, IEnumerable<ICamera> cameras);
    }
}
