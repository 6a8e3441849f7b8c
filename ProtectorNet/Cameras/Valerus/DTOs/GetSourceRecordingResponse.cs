/*
 * Holds one recorded time range from Valerus with its stream address and credentials; the action
 * code reads only the start and end times.
 */
using System;

namespace ProtectorNet.Cameras.Valerus.DTOs
{
    public class GetSourceRecordingResponse
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Uri { get; set; }
        public ValerusCredentials Credentials { get; set; }
    }

    public class ValerusCredentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
