/*
 * Shared base for actions that target one input: the constructor resolves ILinkingDataManager and
 * creates the required InputId variable, and FindInput turns an id into a DeviceAssociationInfo,
 * which may be null. Derived classes call ParseParameters in their own constructors, after this
 * one has created InputId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Db;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Controllers;
using ProtectorNet.ACE.Server;
using ActionsLang = ProtectorNet.Lang.LangKeys.Linking;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory(ActionsLang.Category_IO)]
    public abstract class InputActionBase : ActionBase
    {
        private readonly ILinkingDataManager _linkingDataManager;
        public InputActionBase(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();
            InputId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
        }

        [SupportsBinding]
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [ParameterPriority(1)]
        [UIHints(UIHintsAttribute.ForeignKey)]
        [ActionDescription(ActionsLang.InputActionBase_InputId_Name, ActionsLang.InputActionBase_InputId_Description)]
        public PrimitiveActionVariable<int> InputId { get; set; }

        /// <summary>
        /// Virtual, so a derived action can replace the lookup; GetInputStatusAction treats a null
        /// result as input not found.
        /// </summary>
        protected virtual async Task<DeviceAssociationInfo?> FindInput(IActionContext context, int InputId)
        {
            return await _linkingDataManager.FindInput(context, InputId);
        }
    }
}
