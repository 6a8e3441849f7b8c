/*
 * One live video peer link: the recording server and its session id.
 */
using System;

namespace ProtectorNet.RealTime.Abstract
{
    public class WebRTCConnection
    {
        public int RecordingServerId { get; set; }
        public Guid SessionId { get; set; }
    }
}
