/*
 * Request used to preview or answer a call: the call ID, a destination type and ID, and an offer
 * string.
 */
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Db.Intercoms;

namespace ProtectorNet.Cameras.Common.Intercoms
{
    public class AnswerCallRequest
    {
        public Guid CallId { get; set; }

        public CallDestinationType Type { get; set; }

        public int DestId { get; set; }

        public string Offer { get; set; }
    }
}
