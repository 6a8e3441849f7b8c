/*
 * The intercom calls of one recording server as the host handles them: preview, answer and hang
 * up.
 */
using System;
using System.Threading.Tasks;
using ProtectorNet.Cameras.Common.Intercoms;
using ProtectorNet.Db.Intercoms;

namespace ProtectorNet.Cameras.Recording
{
    public interface ICallService
    {
        Task<string?> PreviewCall(AnswerCallRequest request);
        Task<string?> AnswerCall(AnswerCallRequest request);
        Task HangupCall(Guid callId, CallDestinationType destType, int destId);
        bool TryGetCall(Guid callId, out ProtectorNet.Cameras.Common.Recording.ICallSession? session);
    }
}
