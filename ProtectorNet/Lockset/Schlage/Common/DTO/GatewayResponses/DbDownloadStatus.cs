/*
 * Names the states of a database download. Each EnumMember value gives its wire string, so
 * InProgress is written as inProgress, while the numeric values run from 0 for Pending to 5 for
 * Canceled.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    public enum DbDownloadStatus
    {
        [EnumMember(Value = "pending")]
        Pending,
        [EnumMember(Value = "inProgress")]
        InProgress,
        [EnumMember(Value = "suspended")]
        Suspended,
        [EnumMember(Value = "failed")]
        Failed,
        [EnumMember(Value = "completed")]
        Completed,
        [EnumMember(Value = "canceled")]
        Canceled,
        /// <summary>
        /// No download known for the lock; never sent by the gateway.
        /// </summary>
        none,

        // The names the lock database director uses for the same states.
        Empty = Pending,
        Complete = Completed,
        Cancelled = Canceled
    }
}
