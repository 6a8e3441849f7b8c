using System;

namespace Valnebex.Web.Silverlight.Core.Streams.Video
{
    /// <summary>
    /// States of a playback stream.
    /// </summary>
    internal enum PlaybackStreamState
    {
        /// <summary>
        /// A playback stream is playing.
        /// </summary>
        Playing,

        /// <summary>
        /// A playback stream is paused.
        /// </summary>
        Paused
    }

    /// <summary>
    /// Describes a service, that manages playback streams.
    /// </summary>
    public interface IPlaybackManager
    {
        /// <summary>
        /// Requests to change playback speed.
        /// </summary>
        /// <param name="nPlayStep">Step. If <paramref name="nPlayStep"/> equels 0,
        /// then playback moves to next frame, otherwise to the frame, that is 
        /// <paramref name="nPlayStep"/> milliseconds away from current frame.</param>
        /// <param name="nPlaySpeed">Speed. If equels 100, then standard speed.
        /// If 0, then nothing will happen. If more then 100, spped  0f movement will
        /// be faster, and slower otherwise.</param>
        /// <returns>True if the request is success, false otherwise.</returns>
        bool RequestChangePlaybackSpeed(Int32 nPlayStep, UInt32 nPlaySpeed);

        /// <summary>
        /// Requests to pause playing.
        /// </summary>
        /// <returns>True if the request is success, false otherwise.</returns>
        bool RequestPausePlayback();
    }
}
