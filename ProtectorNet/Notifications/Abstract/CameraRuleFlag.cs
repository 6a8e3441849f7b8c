/*
 * Each member owns one bit (1, 2, 4, 8, 16), so a rule stores any mix as one value; for example,
 * Snapshot | TriggerRecording = 10. Each member also carries a CameraNotification text.
 */
using System;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Notifications.Abstract
{
    [Flags]
    public enum CameraRuleFlag
    {
        [CameraNotification("camera")]
        LiveCamera = 1 << 0,
        [CameraNotification("snapshot")]
        Snapshot = 1 << 1,
        [CameraNotification("ptz")]
        RecallPreset = 1 << 2,
        [CameraNotification("record")]
        TriggerRecording = 1 << 3,
        [CameraNotification("timeline-")]
        ShowOnTimeline = 1 << 4,

    }
}
