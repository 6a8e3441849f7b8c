/*
 * Thrown when synchronizing with an integrator fails. Every constructor substitutes the failure
 * code into {0}, either of the default text or of a caller-supplied format.
 */
using System;

namespace ProtectorNet.Cameras.Abstract
{
    public class SyncronizeFailedException : Exception
    {
        private const string defaultMessage = "Failed to syncronize with integrator. Error Code: {0}";

        public SyncronizeFailedException(string failureCode) : base(string.Format(defaultMessage, failureCode)) { }

        /// <summary>
        /// The message must be a valid format string: an unmatched brace makes string.Format throw
        /// FormatException before the exception is built.
        /// </summary>
        public SyncronizeFailedException(string message, string failureCode) : base(string.Format(message, failureCode)) { }

        public SyncronizeFailedException(string failureCode, Exception innerException) : base(string.Format(defaultMessage, failureCode), innerException) { }

        public SyncronizeFailedException(string message, string failureCode, Exception innerException) : base(string.Format(message, failureCode), innerException) { }
    }
}
