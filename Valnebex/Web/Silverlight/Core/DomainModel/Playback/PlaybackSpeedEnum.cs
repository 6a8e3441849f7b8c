using System;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Playback
{
    /// <summary>
    /// Describes a speed, the playback is played with.
    /// 25 means 1/4 of normal speed, 50 - 1/2 of normal,
    /// 100- normal speed, 200 - double speed, etc.
    /// </summary>
    public enum PlaybackSpeedEnum
    {
        /// <summary>
        /// Quater of normal speed
        /// </summary>
        Forward1_4 = 25,

        /// <summary>
        /// Half of normal speed
        /// </summary>
        Forward1_2 = 50,

        /// <summary>
        /// Normal speed
        /// </summary>
        Forward1 = 100,

        /// <summary>
        /// Double speed
        /// </summary>
        Forward2 = 200,

        /// <summary>
        /// 5 times faster than normal
        /// </summary>
        Forward5 = 500,

        /// <summary>
        /// 10 times faster than normal
        /// </summary>
        Forward10 = 1000,

        /// <summary>
        /// 50 times faster than normal
        /// </summary>
        Forward50 = 5000,   

        /// <summary>
        /// 100 times faster than normal
        /// </summary>
        Forward100 = 10000,

        /// <summary>
        /// Backward quater of normal speed
        /// </summary>
        Backward1_4 = -25,

        /// <summary>
        /// Backward half of normal speed
        /// </summary>
        Backward1_2 = -50,

        /// <summary>
        /// Backward normal speed
        /// </summary>
        Backward1 = -100,

        /// <summary>
        /// Backward double speed
        /// </summary>
        Backward2 = -200,

        /// <summary>
        /// Backward 5 times faster than normal
        /// </summary>
        Backward5 = -500,

        /// <summary>
        /// Backward 10 times faster than normal
        /// </summary>
        Backward10 = -1000,

        /// <summary>
        /// Backward 50 times faster than normal
        /// </summary>
        Backward50 = -5000,   

        /// <summary>
        /// Backward 100 times faster than normal
        /// </summary>
        Backward100 = -10000
    }
}
