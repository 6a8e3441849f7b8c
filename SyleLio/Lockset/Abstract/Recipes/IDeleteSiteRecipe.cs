/*
 * Delete-site workflow recipe tied to one integration key.
 */
namespace ProtectorNet.Lockset.Abstract.Recipes;

/// <summary>
/// Sağlayıcıya özel <see cref="IDeleteSiteRecipe"/> tarifi. <c>BuildSteps</c> çağrılmadan önce ctx.IntegrationKey alanı atanmalıdır.
/// </summary>
public interface IDeleteSiteRecipe : ILocksetWorkflowRecipe
{
    IntegrationKey IntegrationKey { get; }
}
