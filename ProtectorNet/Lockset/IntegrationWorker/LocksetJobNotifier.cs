/*
 * Sends progress or error updates about a lock device to the realtime notification reporter, keyed
 * by tenant, customer, partition and MAC address, and never lets a failure reach the caller.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Lockset.Abstract;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.Lockset.IntegrationWorker;

public sealed class LocksetJobNotifier : ILocksetJobNotifier
{
    private readonly IRealtimeNotificationReporter _reporter;
    private readonly ILogger<LocksetJobNotifier> _logger;

    public LocksetJobNotifier(
        IRealtimeNotificationReporter reporter,
        ILogger<LocksetJobNotifier> logger)
    {
        _reporter = reporter;
        _logger = logger;
    }

    public async Task NotifyAsync(
        Guid tenantId,
        int customerId,
        int partitionId,
        string deviceId,
        string macAddress,
        string message,
        bool isError,
        bool isComplete,
        CancellationToken ct = default)
    {
        try
        {
            // deviceId is not sent to the reporter; it is used only in the log messages below.
            await _reporter.TableUpdateStatus(tenantId, customerId, partitionId, macAddress, message, isError, isComplete);
        }
        catch (OperationCanceledException ex)
        {
            _logger.LogWarning(ex, "Lockset notification cancelled for device {DeviceId} (MAC: {MacAddress}).", deviceId, macAddress);
        }
        catch (Exception ex)
        {
            // Any other failure is logged with the full payload so the lost notification can be
            // traced; it is not retried.
            _logger.LogError(ex,
                "Failed to send Lockset notification for device {DeviceId} (MAC: {MacAddress}), Tenant: {TenantId}, Customer: {CustomerId}, Partition: {PartitionId}. " +
                "Message: '{Message}', IsError: {IsError}, IsComplete: {IsComplete}.",
                deviceId, macAddress, tenantId, customerId, partitionId, message, isError, isComplete);
        }
    }
}
