/*
 * Shared base for rule-engine actions that target a relay output. It owns the OutputId parameter
 * and turns that id into a device record through the linking data manager. Subclasses read
 * OutputId, call FindOutput, and then build the panel command themselves.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE;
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
    [ActionCategory("Category_IO")]
    public abstract class OutputActionBase : ActionBase, IAction
    {
        private readonly ILinkingDataManager _linkingDataManager;

        public OutputActionBase(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) :
            base(serviceProvider, customerId, partitionId, parameters)
        {
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();

            // Created in the base constructor, so the variable already exists by the time a
            // subclass constructor calls ParseParameters.
            OutputId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
        }

        [SupportsBinding]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ParameterPriority(1, trackChanges: true)]
        [UIHints("foreignkey")]
        [ActionDescription(LangKeys.Linking.OutputActionBase_Output_Name, LangKeys.Linking.OutputActionBase_Output_Description)]
        public PrimitiveActionVariable<int> OutputId { get; set; }

        /// <summary>
        /// Whatever the data manager returns, including null, is passed back unchanged. Callers
        /// such as OverrideOutputAction treat null as "Output Not Found".
        /// </summary>
        protected virtual async Task<DeviceAssociationInfo> FindOutput(IActionContext context, int outputId)
        {
            return await _linkingDataManager.FindOutput(context, outputId);
        }
    }
}
