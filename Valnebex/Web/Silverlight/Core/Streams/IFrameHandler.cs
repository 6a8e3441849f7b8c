using System.Collections.Generic;
using Valnebex.Web.Silverlight.Core.DomainModel;

namespace Valnebex.Web.Silverlight.Core.Streams
{
    /// <summary>
    /// Describes an object, that handles all events,
    /// regarding the media streams
    /// </summary>
    public interface IFrameHandler
    {
        /// <summary>
        /// Gets the list of context ids for this handler to listen
        /// </summary>
        /// <returns>Enumeration of context ids</returns>
        IEnumerable<ulong> GetContextIds();

        /// <summary>
        /// Handles the event, fired on the end of the file
        /// </summary>
        /// <param name="nContextId">Id of the media stream, that initiates of the event</param>
        void OnEventEndOfFile(ulong nContextId);

        /// <summary>
        /// Handles the event, fired on the end of the chunk
        /// </summary>
        /// <param name="nContextId">Id of the media stream, that initiates of the event</param>
        void OnEventEndOfPlaybackChunk(ulong nContextId);

        /// <summary>
        /// Handles the event, fired on the end of the stream
        /// </summary>
        /// <param name="nContextId">Id of the media stream, that initiates of the event</param>
        void OnEventEndOfStream(ulong nContextId);

        /// <summary>
        /// Handles the event of the absence of the playback data
        /// </summary>
        /// <param name="nContextId">Id of the media stream, that initiates of the event</param>
        void OnEventNoPlaybackRecord(ulong nContextId);

        /// <summary>
        /// Handles the event of unsupported media format
        /// </summary>
        /// <param name="nContextId">Id of the media stream, that initiates of the event</param>
        void OnEventUnsupportedResolution(ulong nContextId);

        /// <summary>
        /// Handles the event of unsupported media format
        /// </summary>
        /// <param name="nContextId">Id of the media stream, that initiates of the event</param>
        void OnEventUnsupportedFormat(ulong nContextId);

        /// <summary>
        /// Handles the event of unauthorized attempt to perform an action
        /// </summary>
        /// <param name="nContextId">Id of the media stream, that initiates of the event</param>
        void OnEventUnauthorizedAction(ulong nContextId);

        /// <summary>
        /// Handles the event of a new frame for a video stream
        /// </summary>
        /// <param name="aFrameBytes">Frame content</param>
        /// <param name="format">Frame format</param>
        /// <param name="timeStamp">Time stamp of the frame</param>
        /// <param name="width">Width of the frame</param>
        /// <param name="height">Height of the frame</param>
        void HandleNewVideoFrame(byte[] aFrameBytes, VideoFormat format, ulong timeStamp, int width, int height);

        /// <summary>
        /// Handles the event of a new frame for a audio stream
        /// </summary>
        /// <param name="aFrameBytes">Frame content</param>
        /// <param name="sampleRate">Frame format</param>
        /// <param name="timeStamp">Time stamp of the frame</param>
        void HandleNewAudioFrame(byte[] aFrameBytes, int sampleRate, ulong timeStamp);
    }
}
