/*
 * Describes one panel's table update. State is read-only here, so SetGenerating, SetProcessing,
 * SetSending, SetComplete and Cancel are the only ways this interface offers to change it, and
 * each works asynchronously. ForceSend is the only settable member.
 */
using System;
using System.Threading.Tasks;

namespace ProtectorNet.ByteTable
{
    internal interface IPanelUpdateContext
    {
        int PanelId { get; }
        string MacAddress { get; }
        bool FirmwareUpToDate { get; set; }
        bool ForceSend { get; set; } 
        PanelUpdateState State { get; }
        PanelUpdatePriority Priority { get; }
        DateTime LastUpdate { get; }
        bool UpdateTimeExpired { get; }
        bool CanUpdate { get; }
        bool CanSend { get; }
        Task SetComplete();
        Task SetGenerating();
        Task SetProcessing();
        Task SetSending();
        Task Cancel();
    }

    public enum PanelUpdatePriority
    {
        /// <summary>
        /// The explicit values 0 and 1 make High compare greater than Low.
        /// </summary>
        Low = 0,
        High = 1
    }

    // General life cycle of an update
    public enum PanelUpdateState
    {
        Idle,
        GeneratingTables,
        ProcessingTables,
        SendingTables,
        Cancelled
    }
} 
