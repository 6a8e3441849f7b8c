namespace Valnebex.Web.Silverlight.Core.DomainModel.PTZ
{
    /// <summary>
    /// Describes a PTZ command that can be sent to the camera.
    /// ptz_cmd_e in SDK
    /// </summary>
    public enum PtzCommandEnum : ulong
    {
        /// <summary>
        /// Pan left.
        /// </summary>
        PanLeft = 1000,
        
        /// <summary>
        /// Pan right.
        /// </summary>
        PanRight = 1001,
        
        /// <summary>
        /// Tilt up.
        /// </summary>
        TiltUp = 1002,
        
        /// <summary>
        /// Tilt down.
        /// </summary>
        TiltDown = 1003,
        
        /// <summary>
        /// Pan left and tilt up.
        /// </summary>
        PanLeftTiltUp = 1004,
        
        /// <summary>
        /// Pan left and tilt down.
        /// </summary>
        PanLeftTiltDown = 1005,
        
        /// <summary>
        /// Pan right and tilt up.
        /// </summary>
        PanRightTiltUp = 1006,
        
        /// <summary>
        /// Pan right and tilt down.
        /// </summary>
        PanRightTiltDown = 1007,
        
        /// <summary>
        /// Automatic pan.
        /// </summary>
        AutoPan = 1008,
        
        /// <summary>
        /// Automatic iris.
        /// </summary>
        AutoIris = 1009,
        
        /// <summary>
        /// Zoom in.
        /// </summary>
        ZoomIn = 1010,
        
        /// <summary>
        /// Zoom out.
        /// </summary>
        ZoomOut = 1011,
        
        /// <summary>
        /// Focus near.
        /// </summary>
        FocusNear = 1012,
        
        /// <summary>
        /// Focus far.
        /// </summary>
        FocusFar = 1013,
        
        /// <summary>
        /// Iris open.
        /// </summary>
        IrisOpen = 1014,
        
        /// <summary>
        /// Iris closed.
        /// </summary>
        IrisClose = 1015,
        
        /// <summary>
        /// Set preset.
        /// </summary>
        SetPreset = 1016,
        
        /// <summary>
        /// Move to preset.
        /// </summary>
        MoveToPreset = 1017,
        
        /// <summary>
        /// Stop immediately.
        /// </summary>
        StopAll = 1019,
        
        /// <summary>
        /// Speed of automatic pan.
        /// </summary>
        AutoPanSpeed = 1062,
        
        /// <summary>
        /// Turn auxiliary device on/off.
        /// </summary>
        SetAux = 1065,
        
        /// <summary>
        /// Lens move speed.
        /// </summary>
        LensSpeed = 1066,
        
        /// <summary>
        /// Pan left from zoom in.
        /// </summary>
        PanLeftZoomIn = 1067,
        
        /// <summary>
        /// Pan left from zoom out.
        /// </summary>
        PanLeftZoomOut = 1068,
        
        /// <summary>
        /// Pan right from zoom in.
        /// </summary>
        PanRightZoomIn = 1069,
        
        /// <summary>
        /// Pan right from zoom out.
        /// </summary>
        PanRightZoomOut = 1070,
        
        /// <summary>
        /// Tilt up from zoom in.
        /// </summary>
        TiltUpZoomIn = 1071,
        
        /// <summary>
        /// Tilt up from zoom out.
        /// </summary>
        TiltUpZoomOut = 1072,
        
        /// <summary>
        /// Tilt down from zoom in.
        /// </summary>
        TiltDownZoomIn = 1073,
        
        /// <summary>
        /// Tilt down from zoom out.
        /// </summary>
        TiltDownZoomOut = 1074,
        
        /// <summary>
        /// Pan left tilt up from zoom in.
        /// </summary>
        PanLeftTiltUpZoomIn = 1075,
        
        /// <summary>
        /// Pan left tilt up from zoom out.
        /// </summary>
        PanLeftTiltUpZoomOut = 1076,
        
        /// <summary>
        /// Pan left tilt down from zoom in.
        /// </summary>
        PanLeftTiltDownZoomIn = 1077,
        
        /// <summary>
        /// Pan left tilt down from zoom out.
        /// </summary>
        PanLeftTiltDownZoomOut = 1078,
        
        /// <summary>
        /// Pan right tilt up from zoom in.
        /// </summary>
        PanRightTiltUpZoomIn = 1079,
        
        /// <summary>
        /// Pan right tilt up from zoom out.
        /// </summary>
        PanRightTiltUpZoomOut = 1080,
        
        /// <summary>
        /// Pan right tilt down from zoom in.
        /// </summary>
        PanRightTiltDownZoomIn = 1081,
        
        /// <summary>
        /// Pan right tilt down from zoom out.
        /// </summary>
        PanRightTiltDownZoomOut = 1082,

        /// <summary>
        /// Gets PTZ absolute position
        /// </summary>
        GetAbsolutePosition = 1083,

        /// <summary>
        /// Sets PTZ absolute position
        /// </summary>
        SetAbsolutePosition = 1084,
        
        /// <summary>
        /// Mask value.
        /// </summary>
        PtzReserved = 0xFFFFFFFF
    }
}
