/*
 * Puts a door into an override time zone mode, either through an Engage gateway or by sending a
 * command over a panel communicator session. After validating parameters and looking up the door's
 * device association, a door whose PanelType is the exact string Engage-Gateway goes to
 * IEngageLink. Any other door gets a session for its panel MAC address, and the command is picked
 * by whether the session uses the new format and, there, by ResumeOnNextTZ. The session is
 * disposed when the using block ends, including on return.
 */
using ProtectorNet.ACE.Abstract;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Controllers;
using ProtectorNet.Linking.PanelCommunicator;
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Locksets.Schlage.Common;

namespace ProtectorNet.Linking.Actions
{
    [ActionDescription(ActionsLang.OverrideDoor_Name, ActionsLang.OverrideDoor_Description)]
    [ActionCategory(ActionsLang.Category_Door)]
    public class OverrideDoorAction : DoorActionBase
    {
        private readonly ILinkingDataManager _linkingDataManager;
        private readonly IPanelCommunicator _panelCommunicator;
        private readonly IEngageLink _engageLink;
        /// <summary>
        /// IEngageLink arrives as a constructor argument while the other services come from the
        /// service provider; both variables are created before ParseParameters.
        /// </summary>
        public OverrideDoorAction(IEngageLink engageLink, IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();
            _panelCommunicator = serviceProvider.GetRequiredService<IPanelCommunicator>();
            ResumeOnNextTZ = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<bool>>(serviceProvider);
            TimeZoneMode = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<DoorTimeZoneMode>>(serviceProvider);
            _engageLink = engageLink;
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {
                await ValidateParameters(context, true);

                var doorId = await DoorId.GetValue(context);

                var doorSelection = await FindDoor(context, doorId);

                if (doorSelection == null)
                    return ActionResult.Error(new Exception("Door Not Found"));

                // Case-sensitive string comparison; any other spelling falls through to the panel
                // session path.
                if (doorSelection.PanelType == "Engage-Gateway")
                {
                    // This path sends OverrideTypes.Climate with the chosen mode and does not read
                    // ResumeOnNextTZ; any false return is reported as a not-connected error.
                    if (await _engageLink.EngageOverrideDoor(context.TenantId, doorSelection.DeviceIndex, doorSelection.PanelMacAddress, OverrideTypes.Climate, await TimeZoneMode.GetValue(context) ))
                        return ActionResult.Success();
                    return ActionResult.Error(new Exception("Engage Gateway Not Connected"));
                    
                }

                using (IPanelCommunicatorSession session = await _panelCommunicator.GetSession(context.TenantId, context, doorSelection.PanelMacAddress))
                {
                    // New-format commands take the door's PanelId from the association, cast to
                    // uint, while the old-format command uses session.PanelId instead.
                    if (session.IsNewFormat)
                    {
                        //new format panel
                        session.SendCommand(await ResumeOnNextTZ.GetValue(context) ? OverrideDoorCommand.CreateAutoResumeOverrideCommand((uint)doorSelection.PanelId, await TimeZoneMode.GetValue(context), doorSelection.DeviceIndex) : OverrideDoorCommand.CreateEndlessOverrideCommand((uint)doorSelection.PanelId, await TimeZoneMode.GetValue(context), doorSelection.DeviceIndex));
                    }
                    else
                    {
                        // TimeZoneMode and ResumeOnNextTZ are awaited again here, so each command
                        // build reads the variables afresh.
                        session.SendCommand(new OverrideODMDoorCommand(session.PanelId, doorSelection.DeviceIndex, await TimeZoneMode.GetValue(context), await ResumeOnNextTZ.GetValue(context)));
                    }

                    // Success is returned once SendCommand is called; no reply from the panel is
                    // checked in this method.
                    return ActionResult.Success();
                }
            };
        }

        public override ActionExpense Expense => ActionExpense.None;

        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;

        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [SupportsBinding]
        [ParameterPriority(2)]
        [ActionDescription(ActionsLang.OverrideDoor_TimeZoneMode_Name, ActionsLang.OverrideDoor_TimeZoneMode_Description)]
        public PrimitiveActionVariable<DoorTimeZoneMode> TimeZoneMode { get; set; }

        /// <summary>
        /// When true, the new-format path builds an auto-resume override; when false, an endless
        /// one.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [SupportsBinding]
        [ParameterPriority(3, false)]
        [ActionDescription(ActionsLang.OverrideDoor_ResumeOnNextTZ_Name, ActionsLang.OverrideDoor_ResumeOnNextTZ_Description)]
        public PrimitiveActionVariable<bool> ResumeOnNextTZ { get; set; }
    }
}
