/*
 * One named workflow step. It reports which resource it writes to so the right lock can be taken,
 * then executes against the shared context.
 */
using ProtectorNet.Lockset.Abstract.Models;

namespace ProtectorNet.Lockset.Abstract;

public interface ILocksetIntegrationStep
{
    string Name { get; }

    /// <summary>
    /// Bu step'in hangi kaynağa yazdığı bilgisi (write-ownership).
    /// MultiLocksetScheduler her step'ten önce bu değeri okur ve uygun mutex'i alır.
    /// </summary>
    ExecutionScope GetScope(LocksetIntegrationContext ctx);

    Task<StepResult> ExecuteAsync(LocksetIntegrationContext ctx, CancellationToken ct);
}
