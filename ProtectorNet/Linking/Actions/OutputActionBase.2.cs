/*
 * Shared base for actions that target one output: the constructor resolves ILinkingDataManager and
 * creates the required OutputId variable, and FindOutput maps an output id to a
 * DeviceAssociationInfo that may be null. Derived classes call ParseParameters after this
 * constructor has run, so OutputId already exists then.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Controllers;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory(ActionsLang.Category_IO)]
    public abstract class OutputActionBase : ActionBase
    {
        private readonly ILinkingDataManager _linkingDataManager;
        public OutputActionBase(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();
            OutputId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
        }

        [SupportsBinding]
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [ParameterPriority(1)]
        [UIHints(UIHints.Foreignkey)]
        [ActionDescription(ActionsLang.OutputActionBase_Output_Name, ActionsLang.OutputActionBase_Output_Description)]
        public PrimitiveActionVariable<int> OutputId { get; set; }

        /// <summary>
        /// Only delegates to ILinkingDataManager.FindOutput with the action context; it is virtual
        /// so a derived action can supply another lookup.
        /// </summary>
        protected virtual async Task<DeviceAssociationInfo?> FindOutput(IActionContext context, int outputId)
        {
            return await _linkingDataManager.FindOutput(context, outputId);
        }
    }
}
