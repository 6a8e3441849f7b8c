/*
 * Runs a single StepRunner step inside its own DI scope, so scoped dependencies live only for that
 * one run and are disposed afterwards.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Lockset.IntegrationEngine.Workflow.Execution;

namespace ProtectorNet.Lockset.IntegrationWorker.Jobs;

public sealed class WorkflowRunnerJob(IServiceScopeFactory scopeFactory)
{
    public async Task RunAsync(CancellationToken ct)
    {
        using var scope = scopeFactory.CreateScope();
        var runner = scope.ServiceProvider.GetRequiredService<StepRunner>();

        await runner.RunOneAsync(ct).ConfigureAwait(false);
    }
}
