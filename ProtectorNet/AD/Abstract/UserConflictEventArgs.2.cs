/*
 * Event data for a user conflict, carrying only a count.
 */
namespace ProtectorNet.AD.Abstract
{
    public class UserConflictEventArgs : EventArgs
    {
        public UserConflictEventArgs()
        { 
        }

        public int Count { get; set; }
    }
}
