/*
 * Gives door actions a shared DoorId parameter and a door lookup through the linking data manager.
 * It does not call ParseParameters itself. Its constructor runs before the derived constructor
 * body, so DoorId already exists when a subclass creates its own variables and then calls
 * ParseParameters.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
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
    [ActionCategory("Category_Door", false)]
    public abstract class DoorActionBase : ProtectorNet.ACE.Abstract.ActionBase, ProtectorNet.ACE.Abstract.IAction
    {
        /// <summary>
        /// Protected, so subclasses can query doors through the same manager.
        /// </summary>
        protected readonly ProtectorNet.ACE.Server.ILinkingDataManager doorDataManager;

        public DoorActionBase(System.IServiceProvider serviceProvider, int customerId, int partitionId, System.Collections.Generic.Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            doorDataManager = serviceProvider.GetRequiredService<ProtectorNet.ACE.Server.ILinkingDataManager>();

            DoorId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
        }

        [SupportsBinding, Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), ActionDescription("DoorActionBase_DoorId_Name", "DoorActionBase_DoorId_Description")]
        [ParameterPriority(1)]
        [UIHints("foreignkey")]
        public PrimitiveActionVariable<int> DoorId { get; set; }
        /// <summary>
        /// Virtual, so a subclass can change how a door is resolved. By default it passes the id
        /// straight to the manager.
        /// </summary>
        protected virtual async Task<ProtectorNet.ACE.Abstract.DeviceAssociationInfo> FindDoor(ProtectorNet.ACE.Abstract.IActionContext context, int doorId) =>
          await doorDataManager.FindDoor(context, doorId);
    }
}
