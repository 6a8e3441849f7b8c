/*
 * Call target: a destination type, a number, recipient IDs and a Parallel flag.
 */
using ProtectorNet.Db.Intercoms;

namespace ProtectorNet.Cameras.Common.Recording
{
    public class Recipient
    {
        public CallDestinationType Type { get; set; }

        public string Number { get; set; }

        public List<int> RecipientIds { get; set; }

        public bool Parallel { get; set; }
    }
}
