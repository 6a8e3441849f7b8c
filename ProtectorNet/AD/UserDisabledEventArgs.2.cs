/*
 * Event data carrying a list of Card records to be disabled.
 */
using ProtectorNet.Db;

namespace ProtectorNet.AD
{
    public class UserDisabledEventArgs : EventArgs
    {
        public UserDisabledEventArgs(List<Card> toDisable)
        {
            ToDisable = toDisable;
        }

        public List<Card> ToDisable { get; set; }
    }
}
