/*
 * Keeps a registry of notification sink factories keyed by lowercased sink id and resolves sink
 * lists against it. The RegisterSink overloads for a fixed sink and for a locator function wrap it
 * in a factory and pass it to the factory overload, which throws SinkAlreadyRegisteredException on
 * a repeated id. A fixed sink's factory returns the same instance for every tenant, while a
 * locator's factory calls the function for each request. FindSinks turns ids with "*" and "!"
 * entries into the matching factories.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.NCE
{
    public class CustomNotificationSinkFactory : INotificationSinkFactory
    {
        private readonly Func<Guid, Task<INotificationSink>> _locatorFunc;
        public CustomNotificationSinkFactory(string sinkId, Func<Guid, Task<INotificationSink>> locator)
        {
            _locatorFunc = locator;
            SinkId = sinkId;
        }

        public string SinkId { get; }

        public async Task<INotificationSink> Get(Guid tenantId)
        {
            // The locator runs on every Get, so any per-tenant caching is up to the function.
            return await _locatorFunc.Invoke(tenantId);
        }
    }

    public class GenericNotificationSinkFactory : INotificationSinkFactory
    {
        private readonly INotificationSink _sink;
        public GenericNotificationSinkFactory(string sinkId, INotificationSink sink)
        {
            SinkId = sinkId;
            _sink = sink;
        }

        public string SinkId { get; }

        public Task<INotificationSink> Get(Guid tenantId)
        {
            // The tenant id is ignored; every tenant shares this one sink.
            return Task.FromResult(_sink);
        }
    }

    public class SinkAlreadyRegisteredException : Exception
    {
        public SinkAlreadyRegisteredException(string sinkId) : base("Sink " + sinkId + " already registered")
        {
            SinkId = sinkId;
        }

        public string SinkId { get; }
    }

    public class SinkManager : ISinkManager
    {
        private readonly ConcurrentDictionary<string, INotificationSinkFactory> _sinkFactories = new ConcurrentDictionary<string, INotificationSinkFactory>();

        /// <summary>
        /// Builds a new Dictionary on each access, so changes to it do not reach the registry.
        /// </summary>
        public Dictionary<string, INotificationSinkFactory> SinkFactories =>
            _sinkFactories.ToDictionary(a => a.Key, a => a.Value);

        public bool HasSinks => !_sinkFactories.IsEmpty;

        /// <summary>
        /// From a provided list of sinks returns the concrete sinks
        /// </summary>
        /// <param name="sinks"></param>
        /// <returns></returns>
        public IEnumerable<INotificationSinkFactory> FindSinks(IEnumerable<string> sinks)
        {
            var resultingSinks = new List<string>();
            // Example: with email and sms registered, ["*", "!sms"] first collects email and sms,
            // then the removal pass drops sms, returning only the email factory.
            bool addAll = sinks.Where(a => a == "*").Any();
            if (addAll)
            {
                foreach (string s in _sinkFactories.Keys) resultingSinks.Add(s.ToLower());
            }

            bool remove = false;
            foreach (var sinkId in sinks)
            {
                if (sinkId.StartsWith("!", StringComparison.CurrentCultureIgnoreCase)) remove = true;
                // Entries starting with "*" or "!" are not added as plain ids, so an entry such as
                // "*x" has no effect.
                if (!sinkId.StartsWith("*", StringComparison.CurrentCultureIgnoreCase) && !sinkId.StartsWith("!", StringComparison.CurrentCultureIgnoreCase))
                    resultingSinks.Add(sinkId.ToLower(CultureInfo.CurrentCulture));
            }

            //if remove is true we need to remove the sinks from the results list
            if (remove)
            {
                foreach (var sinkId in sinks)
                    if (sinkId.StartsWith("!", StringComparison.CurrentCultureIgnoreCase))
                        resultingSinks.Remove(sinkId.Substring(1).ToLower(CultureInfo.CurrentCulture));
            }

            // Only registered ids produce factories, so unknown names drop out silently; the query
            // is deferred and reads the registry when enumerated.
            var consumers = _sinkFactories.Where(a => resultingSinks.Contains(a.Key.ToLower())).Select(a => a.Value);

            return consumers;
        }

        public INotificationSinkFactory FindSinkById(string sinkId)
        {
            var sinkIdClean = sinkId.ToLower(CultureInfo.CurrentCulture);
            // Keys are stored lowercased, so lowering the query makes the lookup ignore case.
            return _sinkFactories.Where(a => a.Key == sinkIdClean).Select(a => a.Value).FirstOrDefault();
        }

        public Task RegisterSink(string sinkId, INotificationSink sink)
        {
            var sinkClean = sinkId.ToLower(CultureInfo.CurrentCulture);
            // The id is lowered here and again in the factory overload, which leaves it unchanged.
            return RegisterSink(sinkClean, new GenericNotificationSinkFactory(sinkClean, sink));
        }

        public Task RegisterSink(string sinkId, INotificationSinkFactory sinkFactory)
        {
            var sinkClean = sinkId.ToLower(CultureInfo.CurrentCulture);
            // Checking and then adding is two separate steps, so two registrations racing on the
            // same id can both pass the check; TryAdd then keeps only the first one and the other throws.
            if (_sinkFactories.TryGetValue(sinkClean, out var existingSink))
            {
                throw new SinkAlreadyRegisteredException(sinkClean);
            }

            if (!_sinkFactories.TryAdd(sinkClean, sinkFactory))
            {
                throw new SinkAlreadyRegisteredException(sinkClean);
            }
            return Task.FromResult(true);
        }

        public Task RegisterSink(string sinkId, Func<Guid, Task<INotificationSink>> sink)
        {
            var sinkClean = sinkId.ToLower(CultureInfo.CurrentCulture);
            return RegisterSink(sinkClean, new CustomNotificationSinkFactory(sinkClean, sink));
        }


        public Task RemoveSink(string sinkId)
        {
            var sinkClean = sinkId.ToLower(CultureInfo.CurrentCulture);
            // Removing an id that is not registered does nothing, and a completed task is returned
            // either way.
            _sinkFactories.TryRemove(sinkClean, out _);
            return Task.FromResult(true);
        }
    }
}
