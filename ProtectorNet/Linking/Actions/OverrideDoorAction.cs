/*
 * Overrides a door's lock state from a rule. After validating parameters, it turns the door id
 * into a device record and branches on the record's panel type. Engage gateway doors go through
 * the Engage link. Assa locksets go through the DSR access point link after a second lookup. Every
 * other door goes through a panel communicator session, which picks the command format. The
 * time-zone mode drives all three paths, but the resume flag is read only on the panel path.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Linking.PanelCommunicator;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.Locksets.SolriRex.Common.DTO;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
    [ActionDescription(LangKeys.Linking.OverrideDoor_Name, LangKeys.Linking.OverrideDoor_Description)]
    [ActionCategory("Category_Door")]
    public class OverrideDoorAction : DoorActionBase
    {
        private readonly ILinkingDataManager _linkingDataManager;
        private readonly IPanelCommunicator _panelCommunicator;
        /// <summary>
        /// Both links are injected through the constructor. The data manager and the panel
        /// communicator are taken from the service provider.
        /// </summary>
        private readonly IEngageLink _engageLink;
        private readonly IDSRAccessPointLink _dsrAccessPointLink;

        public OverrideDoorAction(IEngageLink engageLink,
                                  IServiceProvider serviceProvider,
                                  IDSRAccessPointLink dsrAccessPointLink,
                                  int customerId, int partitionId,
                                  Dictionary<string, object> parameters) :
            base(serviceProvider, customerId, partitionId, parameters)
        {
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();
            _panelCommunicator = serviceProvider.GetRequiredService<IPanelCommunicator>();
            // The parameter variables are created before ParseParameters runs, so parsing has
            // objects to work on.
            ResumeOnNextTZ = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<bool>>(serviceProvider);
            TimeZoneMode = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<DoorTimeZoneMode>>(serviceProvider);
            _engageLink = engageLink;
            _dsrAccessPointLink = dsrAccessPointLink;
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (IActionContext context) =>
            {
                // Runs before any lookup or command, so nothing reaches a device until the
                // parameters have been checked.
                await ValidateParameters(context, throwException: true);
                int doorId = await DoorId.GetValue(context);
                DeviceAssociationInfo doorSelection = await FindDoor(context, doorId);
                if (doorSelection == null)
                {
                    return ActionResult.Error(new Exception("Door Not Found"));
                }
                else
                if (doorSelection.PanelType == "Engage-Gateway")
                {
                    // Engage doors always get OverrideTypes.Schedule together with the time-zone
                    // mode, and ResumeOnNextTZ is not passed. A false return is reported as a
                    // disconnected gateway.
                    if (await _engageLink.EngageOverrideDoor(context.TenantId, doorSelection.DeviceIndex, doorSelection.PanelMacAddress, OverrideTypes.Schedule, await TimeZoneMode.GetValue(context)))
                    {
                        return ActionResult.Success();
                    }

                    return ActionResult.Error(new Exception("Engage Gateway Not Connected"));
                }
                else
                if (doorSelection.PanelType == "Assa-Lockset")
                {
                    // The access point is looked up again by tenant and door id instead of being
                    // taken from doorSelection. A door the first lookup found can therefore still
                    // end with "Door Not Found" here.
                    var dsrAccessPoint = await _linkingDataManager.FindDSRAccessPoint(context.TenantId, doorId);
                    if (dsrAccessPoint == null)
                    {
                        return ActionResult.Error(new Exception("Door Not Found"));
                    }

                    var mode = await TimeZoneMode.GetValue(context);
                    // Example mapping: Lockdown gives AssaLockControl.Secure, Unlock gives
                    // NormalUnlocked, and any other mode value falls back to Normal.
                    var lockControl = mode switch
                    {
                        DoorTimeZoneMode.Lockdown => AssaLockControl.Secure,
                        DoorTimeZoneMode.Unlock => AssaLockControl.NormalUnlocked,
                        _ => AssaLockControl.Normal
                    };

                    // The branch returns Success once this awaited call completes; no result from
                    // the call is read.
                    await _dsrAccessPointLink.LockControl(context.TenantId, dsrAccessPoint, lockControl);
                    return ActionResult.Success();
                }
                else
                {
                    // The session is opened for the door's panel MAC address. The using block
                    // disposes it after the command is sent and the result is built.
                    using (IPanelCommunicatorSession session = await _panelCommunicator.GetSession(context.TenantId, context, doorSelection.PanelMacAddress, throwException: true))
                    {
                        // IsNewFormat chooses the OverrideDoorCommand builders, which take the
                        // panel id from the door record. Otherwise the ODM command is used, which
                        // takes the panel id from the session.
                        if (session.IsNewFormat)
                        {
                            ICommand command;
                            // True chooses the auto-resume builder and false the endless one. Both
                            // get the same panel id, time-zone mode and device index.
                            if (await ResumeOnNextTZ.GetValue(context))
                            {
                                command = OverrideDoorCommand.CreateAutoResumeOverrideCommand((uint)doorSelection.PanelId, await TimeZoneMode.GetValue(context), doorSelection.DeviceIndex);
                            }
                            else
                            {
                                command = OverrideDoorCommand.CreateEndlessOverrideCommand((uint)doorSelection.PanelId, await TimeZoneMode.GetValue(context), doorSelection.DeviceIndex);
                            }

                            session.SendCommand(command);
                        }
                        else
                        {
                            // In this format the resume flag is carried inside a single command
                            // instead of choosing between two builders.
                            session.SendCommand(new OverrideODMDoorCommand(session.PanelId, doorSelection.DeviceIndex, await TimeZoneMode.GetValue(context), await ResumeOnNextTZ.GetValue(context)));
                        }

                        return ActionResult.Success();
                    }
                }
            };
        }

        public override ActionExpense Expense => ActionExpense.Medium;

        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;

        [Required(ErrorMessageResourceName = "AttributeRequired",
                  ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [ParameterPriority(2, trackChanges: true)]
        [ActionDescription(LangKeys.Linking.OverrideDoor_TimeZoneMode_Name, LangKeys.Linking.OverrideDoor_TimeZoneMode_Description)]
        public PrimitiveActionVariable<DoorTimeZoneMode> TimeZoneMode { get; set; }

        /// <summary>
        /// Required like the mode, but read only on the control-panel path, never for Engage or
        /// Assa doors.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired",
        ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [ParameterPriority(3)]
        [ActionDescription(LangKeys.Linking.OverrideDoor_ResumeOnNextTZ_Name, LangKeys.Linking.OverrideDoor_ResumeOnNextTZ_Description)]
        public PrimitiveActionVariable<bool> ResumeOnNextTZ { get; set; }
    }
}
