/*
 * Output target exposing its state, queue depth and priority, with asynchronous initialize,
 * execute and shutdown calls.
 */
using ProtectorNet.NCE.Common;
using System.Threading.Tasks;

namespace ProtectorNet.NCE;

public interface INotificationSink
{
    string SinkType { get; }
    bool Disabled { get; }
    bool IsInitialized { get; }
    int QueueDepth { get; }
    int Priority { get; }

    Task Init();
    Task Shutdown(bool finishWork);
    Task Execute(ProcessedNotification notification);

}
