/*
 * Exception type for backup format errors, with the usual message, inner-exception and
 * serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace ProtectorNet.Backups.Backup
{
    [Serializable]
    public class BackupFormatException : Exception
    {
        protected BackupFormatException()
            : base()
        { }

        public BackupFormatException(string message)
            : base(message)
        { }

        public BackupFormatException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Lets the [Serializable] exception be rebuilt from SerializationInfo.
        /// </summary>
        public BackupFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
