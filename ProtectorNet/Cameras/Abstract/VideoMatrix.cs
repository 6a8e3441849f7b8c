/*
 * Lists grid layouts whose values equal the cameras per grid, e.g. FourCameras = 4 for 2x2, with
 * Auto as 0.
 */
using System.ComponentModel;

namespace ProtectorNet.Cameras.Abstract
{
    public enum VideoMatrix
    {
        [Description("Automatic")]
        Auto = 0,
        [Description("1x1")]
        SingleCamera = 1,
        [Description("2x2")]
        FourCameras = 4,
        [Description("3x3")]
        NineCameras = 9,
        [Description("4x4")]
        SixteenCameras = 16
    }
}
