using System;

namespace ProtectorNet.WebAPI.UserControllers.VisitorDoorService
{
    /// <summary>
    /// Plain settable data holder with no validation, so nothing here ties Valid to the other
    /// fields being filled in; callers decide what the rest means on failure.
    /// </summary>
    public class VisitorDetails
    {
        /// <summary>
        /// True if we authenticated the username//password
        /// </summary>
        public bool Valid { get; set; }

        /// <summary>
        /// EmailAddress or Cardholder Id username
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// Reader has no default and may stay null.
        /// </summary>
        public string Reader { get; set; }

        /// <summary>
        /// When this key expires.
        /// </summary>
        public DateTime? ExpiresOn { get; set; }

        /// <summary>
        /// How many uses do we let this token actually use
        /// </summary>
        public int Uses { get; set; }
    }
}
