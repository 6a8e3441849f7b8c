/*
 * Turns a stored workflow instance into the recipe to run and a context for that run. The recipe
 * is picked by name from all registered ILocksetWorkflowRecipe services, and the context is built
 * from a new DI scope's service provider.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Recipes;
using ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Execution;

public sealed class DefaultRecipeResolver : IRecipeResolver
{
    private readonly IEnumerable<ILocksetWorkflowRecipe> _recipes;
    private readonly ILocksetIntegrationContextFactory _ctxFactory;
    private readonly IServiceScopeFactory _scopeFactory;

    public DefaultRecipeResolver(
        IEnumerable<ILocksetWorkflowRecipe> recipes,
        ILocksetIntegrationContextFactory ctxFactory,
        IServiceScopeFactory scopeFactory)
    {
        _recipes = recipes;
        _ctxFactory = ctxFactory;
        _scopeFactory = scopeFactory;
    }

    public Task<(ILocksetWorkflowRecipe Recipe, LocksetIntegrationContext Context)> ResolveAsync(
        WorkflowInstance instance, CancellationToken ct)
    {
        // The name match is exact and case-sensitive. With no match, First throws
        // InvalidOperationException, and when names repeat the first registered recipe is used.
        var recipe = _recipes.First(r => r.Name == instance.RecipeName);
        
        var scope = _scopeFactory.CreateScope();
        var services = scope.ServiceProvider;

        var ctx = _ctxFactory.CreateFromInstance(services, instance);
        
        // Nothing here is awaited, so the result comes back as a completed task.
        return Task.FromResult((recipe, ctx));
    }
}
