/*
 * Internal view of one panel's table update, identified by id and MAC, with state, priority and
 * last update time. The asynchronous setters correspond to the PanelUpdateState stages, along with
 * completion and cancellation.
 */
using ProtectorNet.Controllers;

namespace ProtectorNet.ByteTable
{
    internal interface IPanelUpdateContext
    {
        int PanelId { get; }

        string MacAddress { get; }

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
}
