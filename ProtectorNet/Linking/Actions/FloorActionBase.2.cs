/*
 * Supplies the common base for floor-targeted actions, in the same way as the door base. It
 * resolves the linking data manager and creates the FloorId variable, and it leaves
 * ParseParameters to the derived constructor so that FloorId exists before the parameters fill it.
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
    [ActionCategory("Category_Floor", false)]
    public abstract class FloorActionBase : ActionBase, IAction
    {
        private readonly ILinkingDataManager _linkingDataManager;

        public FloorActionBase(IServiceProvider serviceProvider, int customerId, int partitionId,
            Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();

            // Starts unbound and is read on each run through GetValue(context) once parameters are
            // parsed.
            FloorId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
        }

        [SupportsBinding]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ParameterPriority(1, true)]
        [UIHints("foreignkey")]
        [ActionDescription("FloorActionBase_FloorId_Name", "FloorActionBase_FloorId_Description", false)]
        public PrimitiveActionVariable<int> FloorId { get; set; }

        /// <summary>
        /// The parameter FloorId shadows the FloorId property, so inside this method the name
        /// refers to the int argument, not the action variable. That value is forwarded unchanged
        /// to the linking data manager.
        /// </summary>
        protected virtual async Task<DeviceAssociationInfo> FindFloor(IActionContext context, int FloorId)
        {
            return await _linkingDataManager.FindFloor(context, FloorId);
        }
    }
}
