/*
 * Tracks one intercom call from the incoming ring, through answer and keypad tones, to hangup,
 * keeping its state, timings and the recipients being rung. The constructor starts the call as
 * Ringing, and the On* handlers then move it along: OnAnswer only from Ringing, OnDTMFTone only
 * while Active, and OnHangup ends it as Completed or Cancelled. Keypad actions must be added with
 * RegisterDTMFCode before the tones arrive. Each tone is appended to DTMFTones, and every
 * registered action whose code ends that running string is raised through OnDTMFAction.
 */
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Cameras.Recording.Services;

namespace ProtectorNet.Cameras.Recording
{
    public class CallSession : ICallSession
    {
        /// <summary>
        /// Identity, source, destination, state and timing have protected setters, so outside code
        /// can change them only through the On* handlers.
        /// </summary>
        public Guid CallId { get; protected set; }
        public string Extension { get; protected set; }
        public int? ApartmentId { get; set; }
        public string ApartmentName { get; set; }

        public CallSourceType SourceType { get; protected set; }
        public int SourceId { get; protected set; }
        public string SourceName { get; set; }
        public bool SourceSupportsVideo { get; set; }

        public CallDestinationType? DestinationType { get; protected set; }
        public string DestinationId { get; protected set; }

        public CallState State { get; protected set; }
        public DateTime CallTime { get; protected set; }
        public DateTime? AnswerTime { get; protected set; }
        public TimeSpan? Duration { get; protected set; }

        public List<Recipient> RingingRecipients { get; set; } = new();

        public string DTMFTones { get; set; }

        /// <summary>
        /// Raised with this session as the sender, once for each registered action whose code
        /// matches after a tone.
        /// </summary>
        public event EventHandler<DTMFAction> OnDTMFAction;

        private List<DTMFAction> _dtmfActions = new();

        /// <summary>
        /// DTMFTones starts as an empty string so that the first tone can be appended to it without
        /// a null check.
        /// </summary>
        public CallSession(CallIncomingBody body)
        {
            CallId = body.CallId;
            SourceType = body.SourceType;
            SourceId = body.SourceId;
            Extension = body.Extension;
            State = CallState.Ringing;
            CallTime = DateTime.UtcNow;
            DTMFTones = string.Empty;
            SourceSupportsVideo = body.SupportsVideo;
        }

        /// <summary>
        /// Only a Ringing call can be answered; any other state throws and changes nothing.
        /// </summary>
        public void OnAnswer(CallAnswerBody body)
        {
            if (State != CallState.Ringing)
                throw new InvalidOperationException($"Cannot answer a call that is not ringing. Current state: {State}");

            State = CallState.Active;
            AnswerTime = DateTime.UtcNow;
            DestinationType = body.DestType;
            DestinationId = body.Number;
        }

        /// <summary>
        /// The tone string is never cleared, so each check looks at everything dialled so far: with
        /// "12" already held, adding "3" gives "123", and an action with code "23" fires. Every
        /// action that matches fires, and an action registered twice fires twice.
        /// </summary>
        public void OnDTMFTone(CallDTMFToneBody body)
        {
            if (State != CallState.Active)
                throw new InvalidOperationException($"Cannot send DTMF tone when call is not active. Current state: {State}");

            DTMFTones += body.Tone;

            foreach (var act in _dtmfActions)
            {
                if (DTMFTones.EndsWith(act.Code))
                    OnDTMFAction?.Invoke(this, act);
            }
        }

        /// <summary>
        /// Sets Ringing whatever the previous state was. Only an explicit false for Parallel clears
        /// the earlier recipients, so a sequential ring replaces the list while a parallel one adds
        /// to it.
        /// </summary>
        public void OnRinging(CallRingingBody body, List<int> ids)
        {
            State = CallState.Ringing;
            if (body.Parallel == false)
                RingingRecipients.Clear();

            RingingRecipients.Add(new Recipient
            {
                Type = body.DestType,
                Number = body.Number,
                Parallel = body.Parallel,
                RecipientIds = ids
            });
        }

        /// <summary>
        /// An Active call ends as Completed; any other state ends as Cancelled. Duration is set
        /// only when the call was answered.
        /// </summary>
        public void OnHangup(CallHangupBody body)
        {
            State = State == CallState.Active
                ? CallState.Completed
                : CallState.Cancelled;

            if (AnswerTime.HasValue)
                Duration = DateTime.UtcNow - AnswerTime.Value;
        }

        /// <summary>
        /// No duplicate check is done, and actions are matched in the order they were registered.
        /// </summary>
        public void RegisterDTMFCode(DTMFAction action)
            => _dtmfActions.Add(action);
    }
}
