/*
 * Puts one door into a crisis level by sending its panel a new per-door security level array,
 * followed by an override or a resume for that door. The door id comes from DoorActionBase and the
 * crisis level id from this class. Both are looked up before any session is opened, and if either
 * is missing the action returns an error result. Which override command is used depends on whether
 * the session reports the new format.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Linking.PanelCommunicator;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.NetworkingHeleprs;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.TaskManager;
using ProtectorNet.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
    [ActionDescription("DoorCrisisLevel_Name", "DoorCrisisLevel_Description", false)]
    public class DoorCrisisLevelAction : DoorActionBase
    {
        private readonly ProtectorNet.ACE.Server.ILinkingDataManager _linkingDataManager;
        private readonly ProtectorNet.Linking.PanelCommunicator.IPanelCommunicator _panelCommunicator;

        public DoorCrisisLevelAction(
            System.IServiceProvider serviceProvider, int customerId, int partitionId, System.Collections.Generic.Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _linkingDataManager = serviceProvider.GetRequiredService<ProtectorNet.ACE.Server.ILinkingDataManager>();
            _panelCommunicator = serviceProvider.GetRequiredService<ProtectorNet.Linking.PanelCommunicator.IPanelCommunicator>();

            // Created before ParseParameters, so this variable and the inherited DoorId can both
            // be bound.
            CrisisLevelId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);

            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction() =>
            async (IActionContext context) =>
            {
                await ValidateParameters(context);

                var crisisLevel = await _linkingDataManager.FindCrisisLevel(context, await CrisisLevelId.GetValue(context));

                if (crisisLevel == null)
                    return ActionResult.Error(new Exception(string.Format(ProtectorNet.Lang.Linking.Error_CrisisLevelNotFoundFormat, await CrisisLevelId.GetValue(context))));

                var door = await _linkingDataManager.FindDoor(context, await DoorId.GetValue(context));

                if (door == null)
                    return ActionResult.Error(new Exception(string.Format(ProtectorNet.Lang.Linking.Error_DoorNotFoundFormat, await DoorId.GetValue(context))));

                // Holds one slot per door index from 0 to 7, and every slot except the target
                // door's keeps 255.
                uint[] doorSelection = new uint[] { 255, 255, 255, 255, 255, 255, 255, 255 };

                // For a door at DeviceIndex 2 with level 3, the array becomes
                // {255,255,3,255,255,255,255,255}. The level is cast to byte, so only its low
                // eight bits are stored. A DeviceIndex outside 0 to 7 throws
                // IndexOutOfRangeException.
                doorSelection[door.DeviceIndex] = (byte)crisisLevel.Level;

                // Opened by the door's panel MAC address and disposed when the block ends.
                using (var session = await _panelCommunicator.GetSession(context.TenantId, context, door.PanelMacAddress, true))
                {
                    // The level array is always sent before the override or resume command.
                    session.SendCommand(new HeresYourNewDoorSecurityLevelsCommand(session.PanelId, doorSelection));

                    // The branches below test the bound CrisisLevelId value itself, not the
                    // looked-up level. A value above 1 overrides the door to the level's
                    // DoorState, and 0 or 1 sends a resume.
                    var crisisVal = await CrisisLevelId.GetValue(context);

                    // New-format sessions get the endless override or resume built over an array
                    // of door indexes. Other sessions get the single-door OverrideODMDoorCommand,
                    // and its two-argument form is the resume case.
                    if (session.IsNewFormat)
                    {
                        if (crisisVal > 1)
                            session.SendCommand(OverrideDoorCommand.CreateEndlessOverrideCommand(session.PanelId, crisisLevel.DoorState, new int[] { door.DeviceIndex }));
                        else
                            session.SendCommand(OverrideDoorCommand.CreateResumeCommand(session.PanelId, new int[] { door.DeviceIndex }));
                    }
                    else
                    {
                        if (crisisVal > 1)
                            session.SendCommand(new OverrideODMDoorCommand(session.PanelId, door.DeviceIndex, crisisLevel.DoorState, false));
                        else
                            session.SendCommand(new OverrideODMDoorCommand(session.PanelId, door.DeviceIndex));
                    }

                    return ActionResult.Success();
                }
            };

        public override ActionExpense Expense => global::ProtectorNet.ACE.Abstract.ActionExpense.Instant;

        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;

        [SupportsBinding, Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), ActionDescription("DoorCrisisLevel_CrisisLevelId_Name", "DoorCrisisLevel_CrisisLevelId_Description")]
        [ParameterPriority(1)]
        [UIHints("foreignkey")]
        public PrimitiveActionVariable<int> CrisisLevelId { get; set; }
    }
}
