/*
 * Event snapshots passed to actions when alarm servers, camera integrators, cameras, intercoms,
 * alerts or web requests fire. The constructors copy identifying details from the session and
 * event at creation time. They stamp StartedOn with the UTC clock and fill OccurredOn from the
 * event or a clock fallback. AlertTrigger and the body parts of WebTrigger are left for the caller
 * to fill.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Alarm.Abstract.SignalR;
using ProtectorNet.Alarm.Abstract.Triggers;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.CommonActors;

namespace ProtectorNet.ACE.Triggers
{
    public class AlarmServerTrigger : IActionResult
    {
        /// <summary>
        /// session must be non-null; a null notification makes OccurredOn fall back to local
        /// DateTime.Now, while StartedOn is always UTC, so the two can differ by the server's
        /// offset.
        /// </summary>
        public AlarmServerTrigger(IDSCSession session, AlarmServerTriggers trigger, IProcessableNotification notification)
        {
            AlarmServerId = session.RENBELIXServerId;
            AlarmServerName = session.Name;
            DeviceType = ACETriggerType.AlarmServer;
            StartedOn = DateTime.UtcNow;
            OccurredOn = notification?.OccuredOnLocal ?? DateTime.Now;
            TriggerType = trigger;
        }

        public int AlarmServerId { get; set; }
        public string AlarmServerName { get; set; }
        public ACETriggerType DeviceType { get; set; }
        public DateTime StartedOn { get; set; }
        public DateTime OccurredOn { get; set; }
        public AlarmServerTriggers TriggerType { get; set; }
    }

    /// <summary>
    /// Has no constructor; every field stays at its default until the caller sets it.
    /// </summary>
    public class AlertTrigger
    {
        public AlertTriggers TriggerType { get; set; }

        public int AdminId { get; set; }
        public string AdminFirstName { get; set; }
        public string AdminLastName { get; set; }

        public string Message { get; set; }
        
        public long NotificationId { get; set; }
        public string NotificationStateType { get; set; }
        public string NotificationStateVal { get; set; }
        public DateTime NotificationTime { get; set; }
        public string Notification { get; set; }
    }

    public class CameraIntegratorTrigger : IActionResult
    {
        /// <summary>
        /// Same rules as AlarmServerTrigger: session is required, and notification may be null, in
        /// which case OccurredOn is the local clock time.
        /// </summary>
        public CameraIntegratorTrigger(IRecordingSession session, CameraIntegratorTriggers trigger, IProcessableNotification notification)
        {
            CameraIntegratorId = session.Id;
            CameraIntegratorName = session.Name;
            DeviceType = ACETriggerType.CameraIntegrator;
            StartedOn = DateTime.UtcNow;
            OccurredOn = notification?.OccuredOnLocal ?? DateTime.Now;
            TriggerType = trigger;
        }

        public int CameraIntegratorId { get; set; }
        public string CameraIntegratorName { get; set; }
        public ACETriggerType DeviceType { get; set; }
        public DateTime StartedOn { get; set; }
        public DateTime OccurredOn { get; set; }
        public CameraIntegratorTriggers TriggerType { get; set; }
    }

    public class CameraTrigger : IActionResult
    {
        /// <summary>
        /// session, camera and notification are all dereferenced, so each must be non-null here.
        /// </summary>
        public CameraTrigger(IRecordingSession session, Db.Camera camera, CameraTriggers trigger, IProcessableNotification notification)
        {
            CameraIntegratorId = session.Id;
            CameraIntegratorName = session.Name;

            CameraId = camera.Id;
            CameraName = camera.Name;

            DeviceType = ACETriggerType.CameraIntegrator;
            StartedOn = DateTime.UtcNow;
            OccurredOn = notification.OccuredOnLocal;
            TriggerType = trigger;
        }

        public int CameraIntegratorId { get; set; }
        public string CameraIntegratorName { get; set; }

        public int CameraId { get; set; }
        public string CameraName { get; set; }

        public ACETriggerType DeviceType { get; set; }
        public DateTime StartedOn { get; set; }
        public DateTime OccurredOn { get; set; }
        public CameraTriggers TriggerType { get; set; }
    }

    public class IntercomTrigger
    {
        /// <summary>
        /// Only session is required; a null callSession yields a null DeviceName and DTMFTones,
        /// IntercomId 0, Guid.Empty for CallId and empty strings for the other call fields.
        /// </summary>
        public IntercomTrigger(IRecordingSession session, IntercomTriggers triggerType, ICallSession callSession)
        {
            CameraIntegratorId = session.Id;
            CameraIntegratorName = session.Name;
            DeviceType = ACETriggerType.Intercom;

            DeviceName = callSession?.SourceName;
            StartedOn = DateTime.UtcNow;
            // CallAnswer uses the answer time, CallOutbound the call time, and every other trigger
            // type the current UTC time, which is also the fallback when the session or its time
            // is missing; unlike the other triggers, this fallback is UTC rather than local.
            OccurredOn = triggerType switch
            {
                IntercomTriggers.CallAnswer => callSession?.AnswerTime ?? DateTime.UtcNow,
                IntercomTriggers.CallOutbound => callSession?.CallTime ?? DateTime.UtcNow,
                _ => DateTime.UtcNow
            };

            TriggerType = triggerType;
            IntercomId = callSession?.SourceId ?? 0;

            CallId = callSession?.CallId ?? Guid.Empty;
            CallExtension = callSession?.Extension.ToString() ?? "";

            DTMFTones = callSession?.DTMFTones;
            // DTMFTone is the last key pressed, so "123#" gives "#"; null or empty DTMFTones gives
            // an empty string.
            DTMFTone = !string.IsNullOrEmpty(DTMFTones)
                ? DTMFTones.Substring(DTMFTones.Length - 1)
                : string.Empty;

            CallDestType = callSession?.DestinationType.ToString() ?? string.Empty;
            // DestinationId may be absent, and then CallDestId is empty rather than null.
            CallDestId = callSession?.DestinationId?.ToString() ?? string.Empty;
        }

        public int CameraIntegratorId { get; set; }
        public string CameraIntegratorName { get; set; }

        public ACETriggerType DeviceType { get; set; }

        public string DeviceName { get; set; }
        public DateTime StartedOn { get; set; }
        public DateTime OccurredOn { get; set; }
        public IntercomTriggers TriggerType { get; set; }
        public int IntercomId { get; set; }

        public Guid CallId { get; set; }
        public string CallExtension { get; set; }
        public string DTMFTones { get; set; }
        public string DTMFTone { get; set; }
        public string CallDestType { get; set; }
        public string CallDestId { get; set; }
    }

    public class WebTrigger
    {
        /// <summary>
        /// Only partition, route and method are set here; Body, Form, Headers and QueryParams stay
        /// null until the caller assigns them.
        /// </summary>
        public WebTrigger(int partitionId, string route, HttpRequestType method)
        {
            PartitionId = partitionId;
            Route = route;
            Method = method;
        }

        public int PartitionId { get; set; }
        public string Route { get; set; }
        public HttpRequestType Method { get; set; }

        public ContentWrappers.IContentWrapper Body { get; set; }
        public Dictionary<string, object> Form { get; set; }
        public Dictionary<string, object> Headers { get; set; }
        public Dictionary<string, object> QueryParams { get; set; }
    }
}
