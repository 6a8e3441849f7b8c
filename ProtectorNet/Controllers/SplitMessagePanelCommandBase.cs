/*
 * Holds the reply state shared by the update commands: the last bank and sector numbers reported,
 * plus a nack flag and its reason.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public abstract class SplitMessagePanelCommandBase
    {
        public uint LastBankNumber { get; protected set; }
        public uint LastSectorNumber { get; protected set; }

        public bool NackReceived { get; protected set; }
        
        public NackReasonCode? NackCode { get; protected set; }
    }
}
