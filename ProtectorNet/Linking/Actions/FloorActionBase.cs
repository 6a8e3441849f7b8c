/*
 * Gives floor actions a shared FloorId parameter and a floor lookup through the linking data
 * manager. Like the door base, it leaves ParseParameters to subclasses. They call it after
 * creating their own variables, so FloorId, created here first, is bound as well.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.NetworkingHeleprs;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.TaskManager;
using ProtectorNet.Utilities;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_Floor", false)]
    public abstract class FloorActionBase : ProtectorNet.ACE.Abstract.ActionBase, ProtectorNet.ACE.Abstract.IAction
    {
        /// <summary>
        /// Private, so subclasses reach floors only through FindFloor.
        /// </summary>
        private readonly ProtectorNet.ACE.Server.ILinkingDataManager _linkingDataManager;

        public FloorActionBase(System.IServiceProvider serviceProvider, int customerId, int partitionId, System.Collections.Generic.Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _linkingDataManager = serviceProvider.GetRequiredService<ProtectorNet.ACE.Server.ILinkingDataManager>();

            FloorId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
        }

        [SupportsBinding, Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), ActionDescription("FloorActionBase_FloorId_Name", "FloorActionBase_FloorId_Description")]
        [ParameterPriority(1)]
        [UIHints("foreignkey")]
        public PrimitiveActionVariable<int> FloorId { get; set; }

        /// <summary>
        /// Virtual, so a subclass can change how a floor is resolved. The parameter hides the
        /// FloorId property, so the int passed in is what gets looked up, not the bound variable.
        /// </summary>
        protected virtual async Task<DeviceAssociationInfo> FindFloor(IActionContext context, int FloorId) =>
           await _linkingDataManager.FindFloor(context, FloorId);

    }
}
