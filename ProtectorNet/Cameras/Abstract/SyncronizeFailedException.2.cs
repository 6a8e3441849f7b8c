/*
 * Exception for failed synchronisation whose message is always built by string.Format with the
 * failure code as argument {0}, e.g. code "401" gives "Failed to syncronize with integrator. Error
 * Code: 401".
 */
using System;

namespace ProtectorNet.Cameras.Abstract
{
    public class SyncronizeFailedException : System.Exception
    {
        private const string defaultMessage = "Failed to syncronize with integrator. Error Code: {0}";
        public SyncronizeFailedException(string failureCode)
        : base(string.Format(defaultMessage, failureCode)) { }

        /// <summary>
        /// A custom message needs a {0} placeholder to show the code, and a brace that is not a
        /// valid placeholder makes string.Format throw FormatException while the exception is being
        /// built.
        /// </summary>
        public SyncronizeFailedException(string message, string failureCode)
            : base(string.Format(message, failureCode)) { }

        public SyncronizeFailedException(string failureCode, Exception innerException)
            : base(string.Format(defaultMessage, failureCode), innerException) { }

        public SyncronizeFailedException(string message, string failureCode, Exception innerException)
            : base(string.Format(message, failureCode), innerException) { }
    }
}
