/*
 * Delete-gateway workflow recipe bound to one integration key, so a host can pick the recipe that
 * matches the context's integration.
 */
namespace ProtectorNet.Lockset.Abstract.Recipes;

/// <summary>
/// Sağlayıcıya özel <see cref="IDeleteGatewayRecipe"/> işaretleyicisi:
/// <c>BuildSteps</c> çağrılmadan önce <see cref="LocksetIntegrationContext.IntegrationKey"/> değerinin atanmış olması zorunludur.
/// </summary>
public interface IDeleteGatewayRecipe : ILocksetWorkflowRecipe
{
    IntegrationKey IntegrationKey { get; }
}
