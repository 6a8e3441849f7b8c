/*
 * Supplies the common base for door-targeted actions: it resolves the linking data manager from
 * the service provider and creates the DoorId variable that derived actions fill and read. The
 * constructor does not call ParseParameters itself; the derived actions shown call it after this
 * constructor has run, so DoorId already exists when the parameters are parsed into it.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_Door", false)]
    public abstract class DoorActionBase : ActionBase, IAction
    {
        private readonly ILinkingDataManager _linkingDataManager;

        public DoorActionBase(IServiceProvider serviceProvider, int customerId, int partitionId,
            Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();

            // Starts unbound; it gets its value when a derived constructor runs ParseParameters,
            // and is read on each run through GetValue(context).
            DoorId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
        }

        [SupportsBinding]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ParameterPriority(1, true)]
        [UIHints("foreignkey")]
        [ActionDescription("DoorActionBase_DoorId_Name", "DoorActionBase_DoorId_Description", false)]
        public PrimitiveActionVariable<int> DoorId { get; set; }
        /// <summary>
        /// Forwards straight to the linking data manager. DoorCrisisLevelAction calls the manager
        /// directly instead of this method, so overriding it does not change that action.
        /// </summary>
        protected virtual async Task<DeviceAssociationInfo> FindDoor(IActionContext context, int doorId)
        {
            return await _linkingDataManager.FindDoor(context, doorId);
        }
    }
}
