/*
 * Sets one door on a panel to a chosen crisis level. At run time it validates the bound parameters
 * and resolves the crisis level and then the door through the linking data manager, returning an
 * error result if either is missing. It then opens a panel session by the door's MAC address and
 * sends the new security level for that door. It follows with a door override or resume command,
 * whose form depends on whether the session uses the new command format.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Linking.PanelCommunicator;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
    [ActionDescription("DoorCrisisLevel_Name", "DoorCrisisLevel_Description", false)]
    public class DoorCrisisLevelAction : DoorActionBase
    {
        /// <summary>
        /// Resolved again here because the base class keeps its own manager field private.
        /// </summary>
        private readonly ILinkingDataManager _linkingDataManager;
        private readonly IPanelCommunicator _panelCommunicator;

        public DoorCrisisLevelAction(IServiceProvider serviceProvider, int customerId, int partitionId,
            Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();
            _panelCommunicator = serviceProvider.GetRequiredService<IPanelCommunicator>();

            CrisisLevelId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);

            // Runs after CrisisLevelId is created, so both it and the inherited DoorId can be
            // filled from the parameters.
            ParseParameters(parameters);
        }

        [SupportsBinding]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ParameterPriority(1, true)]
        [UIHints("foreignkey")]
        [ActionDescription("DoorCrisisLevel_CrisisLevelId_Name", "DoorCrisisLevel_CrisisLevelId_Description", false)]
        public PrimitiveActionVariable<int> CrisisLevelId { get; set; }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {
                await ValidateParameters(context, true);

                // The crisis level is looked up before the door, so a missing level is reported
                // even when the door is also missing.
                var crisisLevel = await _linkingDataManager.FindCrisisLevel(context, await CrisisLevelId.GetValue(context));
                if (crisisLevel == null)
                    return ActionResult.Error(new Exception(string.Format(Lang.Linking.Error_CrisisLevelNotFoundFormat, await CrisisLevelId.GetValue(context))));

                var door = await _linkingDataManager.FindDoor(context, await DoorId.GetValue(context));
                if (door == null)
                    return ActionResult.Error(new Exception(string.Format(Lang.Linking.Error_DoorNotFoundFormat, await DoorId.GetValue(context))));

                // There is one slot per device index. Only the target door's slot is overwritten
                // below, and the other seven keep 255.
                var doorSelection = new uint[] { 255, 255, 255, 255, 255, 255, 255, 255 };

                // DeviceIndex must be 0 to 7 or this throws IndexOutOfRangeException. Level is
                // cast to byte first, so values above 255 wrap. For example, DeviceIndex 2 and
                // Level 3 give {255, 255, 3, 255, 255, 255, 255, 255}.
                doorSelection[door.DeviceIndex] = (byte)crisisLevel.Level;
                using (var session = await _panelCommunicator.GetSession(context.TenantId, context, door.PanelMacAddress, true))
                {

                    session.SendCommand(new HeresYourNewDoorSecurityLevelsCommand(session.PanelId, doorSelection));

                    // The branches below test the configured CrisisLevelId value, not
                    // crisisLevel.Level. An id of 2 or more sends an override with the level's
                    // DoorState, and an id of 0 or 1 sends the resume form.
                    var crisisVal = await CrisisLevelId.GetValue(context);
                    // New-format panels take the multi-door OverrideDoorCommand with a one-element
                    // index array; older panels take OverrideODMDoorCommand for a single index.
                    if (session.IsNewFormat)
                    {
                        if (crisisVal > 1)
                            session.SendCommand(OverrideDoorCommand.CreateEndlessOverrideCommand(session.PanelId, crisisLevel.DoorState,
                                new[] { door.DeviceIndex }));
                        else
                            session.SendCommand(OverrideDoorCommand.CreateResumeCommand(session.PanelId, new[] { door.DeviceIndex }));
                    }
                    else
                    {
                        // The four-argument overload carries the DoorState; the two-argument
                        // overload serves the resume case.
                        if (crisisVal > 1)
                            session.SendCommand(new OverrideODMDoorCommand(session.PanelId, door.DeviceIndex, crisisLevel.DoorState, false));
                        else
                            session.SendCommand(new OverrideODMDoorCommand(session.PanelId, door.DeviceIndex));

                    }

                    // Success means the commands were handed to the session; no panel reply is
                    // checked here.
                    return ActionResult.Success();
                }
            };
        }

        public override ActionExpense Expense => ActionExpense.Cheap;

        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;
    }
}
