/*
 * A stored record that is sent to recording servers as configuration: its id, its config type, when
 * it last changed, and how it serializes itself for a server session.
 */
using System;
using ProtectorNet.Cameras.Abstract.Enums;

namespace ProtectorNet.Cameras.Abstract.Recording
{
    public interface IConfigEntry
    {
        int Id { get; }
        ConfigType ConfigType { get; }
        DateTime LastUpdated { get; }
        string Serialize(IRecordingSession session);
    }
}
