/*
 * Registry of sink factories keyed by sink id, with lookup by one id or by a list of ids, and
 * removal.
 */
using ProtectorNet.CommonActors;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.NCE
{
    public interface ISinkManager
    {
        Dictionary<string, INotificationSinkFactory> SinkFactories { get; }
        bool HasSinks { get; }
        IEnumerable<INotificationSinkFactory> FindSinks(IEnumerable<string> sinks);
        INotificationSinkFactory FindSinkById(string sinkId);
        /// <summary>
        /// The three overloads accept a ready sink, a factory, or an asynchronous function that
        /// builds a sink for a tenant id.
        /// </summary>
        Task RegisterSink(string sinkId, INotificationSink sink);
        Task RegisterSink(string sinkId, INotificationSinkFactory sinkFactory);
        Task RegisterSink(string sinkId, Func<Guid, Task<INotificationSink>> sink);
        Task RemoveSink(string sinkId);
    }
}
