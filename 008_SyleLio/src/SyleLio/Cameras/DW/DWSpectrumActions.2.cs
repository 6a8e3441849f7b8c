using SyleLio.Cameras.Abstract;
using SyleLio.Cameras.Common;
using SyleLio.Utilities;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using System;

namespace SyleLio.Cameras.DW
{
    /// <summary>
    /// Declares the DWSpectrumV1 integrator type and adds no actions of its own.
    /// </summary>
    public class DWSpectrumActions
        : ICameraIntegratorActions
    {
        public CameraIntegratorType Type => CameraIntegratorType.DWSpectrumV1;

        public DWSpectrumActions()
        {
        }
    }    
}
