/*
 * Registry of delivery sinks keyed by lower-cased id, each stored as a factory that yields the
 * sink for a tenant. A fixed sink is wrapped so every tenant gets the same instance, while a
 * locator function is called anew on each Get. Lookups accept the same * and ! syntax as rule
 * notification types. Registration refuses an id that is already present, regardless of case.
 */
using System.Collections.Concurrent;

namespace ProtectorNet.NCE;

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
        // Runs the locator on every call; nothing is cached here.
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

    public Task<INotificationSink> Get(Guid tenantId) => Task.FromResult<INotificationSink>(_sink);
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
    /// Returns a copy, so callers can enumerate or change it without affecting registrations.
    /// </summary>
    public Dictionary<string, INotificationSinkFactory> SinkFactories => _sinkFactories.ToDictionary(a => a.Key, a => a.Value);

    public bool HasSinks => !_sinkFactories.IsEmpty;

    /// <summary>
    /// The wildcard adds every registered id, plain names are added as given, and !names are
    /// removed afterwards; names with no registration are dropped by the final filter. With email
    /// and sms registered, [*, !email] yields sms and [sms, fax] yields sms. The result is a
    /// deferred query over the live dictionary.
    /// </summary>
    public IEnumerable<INotificationSinkFactory> FindSinks(IEnumerable<string> sinks)
    {
        // Handle the wildcard and exclude match
        List<string> resultingSinks = new List<string>();
        bool hasWildcard = sinks.Where(a => a == "*").Any();
        if (hasWildcard)
        {
            foreach (string sf in _sinkFactories.Keys)
                resultingSinks.Add(sf.ToLower());
        }

        bool hasExclusion = false;
        foreach (string sink in sinks)
        {
            if (sink.StartsWith("!", StringComparison.CurrentCultureIgnoreCase))
                hasExclusion = true;

            if (!sink.StartsWith("*", StringComparison.CurrentCultureIgnoreCase) &&
                !sink.StartsWith("!", StringComparison.CurrentCultureIgnoreCase))
                resultingSinks.Add(sink.ToLower());
        }

        // Strip out all exceptions
        if (hasExclusion)
        {
            foreach (string sink in sinks)
                if (sink.StartsWith("!", StringComparison.CurrentCultureIgnoreCase))
                    resultingSinks.Remove(sink.Substring(1).ToLower());
        }

        IEnumerable<INotificationSinkFactory> whereSinks = _sinkFactories
            .Where(a => resultingSinks.Contains(a.Key.ToLower()))
            .Select(a => a.Value);

        return whereSinks;
    }

    /// <summary>
    /// Returns null when no sink with that id, in any case, is registered.
    /// </summary>
    public INotificationSinkFactory? FindSinkById(string sinkId)
    {
        string sinkIdClean = sinkId.ToLower();
        return _sinkFactories.Where(a => a.Key == sinkIdClean).Select(a => a.Value).FirstOrDefault();
    }

    public Task RegisterSink(string sinkId, INotificationSink sink)
    {
        string sinkIdClean = sinkId.ToLower();
        return RegisterSink(sinkIdClean, new GenericNotificationSinkFactory(sinkIdClean, sink));
    }

    public Task RegisterSink(string sinkId, INotificationSinkFactory sinkFactory)
    {
        string sinkIdClean = sinkId.ToLower();

        // Throws SinkAlreadyRegisteredException instead of replacing; RemoveSink must run first to
        // swap a sink.
        if (_sinkFactories.TryGetValue(sinkIdClean, out INotificationSinkFactory? _))
            throw new SinkAlreadyRegisteredException(sinkIdClean);

        if (!_sinkFactories.TryAdd(sinkIdClean, sinkFactory))
            throw new SinkAlreadyRegisteredException(sinkIdClean);

        return Task.FromResult(true);
    }

    public Task RegisterSink(string sinkId, Func<Guid, Task<INotificationSink>> sink)
    {
        string sinkIdClean = sinkId.ToLower();
        return RegisterSink(sinkIdClean, new CustomNotificationSinkFactory(sinkIdClean, sink));
    }

    public Task RemoveSink(string sinkId)
    {
        string sinkIdClean = sinkId.ToLower();
        // Removing an unknown id is a no-op.
        _sinkFactories.TryRemove(sinkIdClean, out INotificationSinkFactory? _);
        return Task.FromResult(true);
    }
}
