/*
 * Defines the shared types that each vendor integration plugs into. These are trimmed, non-blank
 * string wrappers for external ids and integration keys, and a descriptor that pairs a key with
 * capabilities and with factories that build the vendor's ports from an IServiceProvider. A
 * per-operation context carries tenant, site and device identity along with that descriptor, and
 * its Require methods check that an operation's device ids are present before it runs.
 * LocksetJobChannel is an unbounded in-memory queue of tenant and job id signals that producers
 * write to and a single reader drains.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Lockset.Abstract.Commands;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Abstract.Events;
using ProtectorNet.Lockset.Abstract.Gateways;
using System.Threading.Channels;

namespace ProtectorNet.Lockset.Abstract
{
    public readonly record struct ExternalRef(string Value)
    {
        public override string ToString() => Value;

        /// <summary>
        /// Throws on null, empty or whitespace-only input, and otherwise trims, so " AB12 " becomes
        /// "AB12".
        /// </summary>
        public static ExternalRef From(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException("ExternalRef cannot be empty.", nameof(value));
            return new ExternalRef(value.Trim());
        }

        public static implicit operator string(ExternalRef r) => r.Value;
        /// <summary>
        /// Goes through From, so assigning a blank string to an ExternalRef throws
        /// ArgumentException.
        /// </summary>
        public static implicit operator ExternalRef(string v) => From(v);
    }

    /// <summary>
    /// Only From applies the blank check and the trim, because the positional constructor stores
    /// the value unchanged. There is also no implicit conversion from string.
    /// </summary>
    public readonly record struct IntegrationKey(string Value)
    {
        public override string ToString() => Value;
        public static IntegrationKey From(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException("IntegrationKey cannot be empty.", nameof(value));
            return new IntegrationKey(value.Trim());
        }

        public static implicit operator string(IntegrationKey k) => k.Value;
    }

    public sealed class LocksetIntegrationCapabilities
    {
        public bool RequiresExternalSite { get; init; }
        public bool SupportsGateways { get; init; }
        public bool SupportsFirmware { get; init; }
        /// <summary>
        /// Stays 1 when a descriptor's initializer does not set it.
        /// </summary>
        public int MaxConcurrentLocksetsPerGateway { get; init; } = 1;
    }

    public sealed class LocksetIntegrationContext
    {
        public Guid TenantId { get; set; }
        public int? CustomerId { get; set; }
        public int? PartitionId { get; set; }

        public int? SiteId { get; set; }

        public string? SiteName { get; set; }

        public ExternalRef? GatewayExternalId { get; init; }
        public ExternalRef? LocksetExternalId { get; init; }

        public Guid? CorePanelId { get; init; }
        public Guid? CoreDoorId { get; init; }

        public string? ExternalSiteId { get; set; }

        public int IntegrationConfigId { get; set; }

        public void RequireGateway()
        {
            if (GatewayExternalId == null) throw new InvalidOperationException("GatewayExternalId is required for this operation.");
        }

        public required LocksetIntegrationDescriptor Descriptor { get; set; }
        /// <summary>
        /// Checks the gateway first, so a context missing both ids throws the gateway message.
        /// </summary>
        public void RequireLockset()
        {
            RequireGateway();
            if (LocksetExternalId == null) throw new InvalidOperationException("LocksetExternalId is required for this operation.");
        }

        /// <summary>
        /// Each context gets a new Guid unless the initializer supplies one.
        /// </summary>
        public Guid CorrelationId { get; init; } = Guid.NewGuid();

        public string? ConfigJson { get; set; } = null;

        public required IntegrationKey IntegrationKey { get; init; }

        /// <summary>
        /// Is get-only and created fresh for each context, giving scratch storage for a single
        /// operation.
        /// </summary>
        public IDictionary<string, object> Bag { get; } = new Dictionary<string, object>();

        public required IServiceProvider ServiceProvider { get; init; }
    }

    public sealed class LocksetIntegrationDescriptor
    {
        public required IntegrationKey Key { get; init; }
        public required LocksetIntegrationCapabilities Capabilities { get; init; }

        public required Func<IServiceProvider, ILocksetEventNormalizer> EventNormalizerFactory { get; init; }

        public Func<IServiceProvider, ILocksetConfigPort>? ConfigPortFactory { get; init; }
        public Func<IServiceProvider, ILocksetConfigApplyPort>? ConfigApplyPortFactory { get; init; }

        public Func<IServiceProvider, ILocksetGatewayPort>? GatewayPortFactory { get; init; }

        public Action<IServiceProvider, int>? OnConfigUpdated { get; init; }
    }

    public class LocksetJobChannel
    {
        /// <summary>
        /// SingleReader tells the channel that only one consumer reads at a time. Setting
        /// AllowSynchronousContinuations to false keeps a writer's call from running the reader's
        /// continuation inline on the writer's thread.
        /// </summary>
        private readonly Channel<JobSignal> _channel = Channel.CreateUnbounded<JobSignal>(new UnboundedChannelOptions
        {
            SingleReader = true,
            AllowSynchronousContinuations = false
        });
        public ChannelWriter<JobSignal> Writer => _channel.Writer;

        public ChannelReader<JobSignal> Reader => _channel.Reader;

        /// <summary>
        /// On an unbounded channel, TryWrite fails only after the writer has been completed. Its
        /// result is ignored here, so Enqueue neither blocks nor throws.
        /// </summary>
        public void Enqueue(Guid tenantId, int jobId) => _channel.Writer.TryWrite(new JobSignal(tenantId, jobId));
    }

    public readonly record struct JobSignal(Guid TenantId, int JobId);
}
