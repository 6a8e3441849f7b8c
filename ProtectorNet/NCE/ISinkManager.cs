/*
 * Registry of sink factories keyed by sink id; a sink is registered directly, as a factory or as a
 * per-tenant async delegate, and is found singly or by a list of ids.
 */
using System;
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

		Task RegisterSink(string sinkId, INotificationSink sink);

		Task RegisterSink(string sinkId, INotificationSinkFactory sinkFactory);

        Task RegisterSink(string sinkId, Func<Guid, Task<INotificationSink>> sink);

        Task RemoveSink(string sinkId);
	}
}
