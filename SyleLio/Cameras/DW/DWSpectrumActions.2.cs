/*
 * Declares the action set for DW Spectrum V1 integrators. It reports its integrator type and adds
 * no other behaviour.
 */
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Utilities;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using System;

namespace ProtectorNet.Cameras.DW
{
    public class DWSpectrumActions
        : ICameraIntegratorActions
    {
        public CameraIntegratorType Type => CameraIntegratorType.DWSpectrumV1;

        public DWSpectrumActions()
        {
        }
    }    
}
