/*
 * Checks the input and relay settings of two kinds of panel and collects each problem found as a
 * ValidationResult. ValidatePOEIO and ValidatePRS first apply rules that span the whole list, such
 * as how many items share one usage. They then run each item's own Validate and the rules for
 * single items. On the first path, aux inputs go through ValidateAuxInput, which parses a
 * comma-separated target list. On the PRS path, input actions go through ValidateAction, which
 * uses GetOutputIndexs and ValidateTargetOutput to resolve and check the outputs they name. No
 * state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Cache;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Email;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.MultiTenant.Database.SQL;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.PanelChangeTracker.Abstract;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.RealTime;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.TaskManager;
using ProtectorNet.Database;
using ProtectorNet.Database.SQL.Abstract;
using ProtectorNet.WebAPI.Common.EndpintsNCE;
using ProtectorNet.ModelBinder;
using ProtectorNet.Lang;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.WebAPI.Common;
using System.Security.Claims;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.MultiTenant.Abstract;

namespace ProtectorNet.WebServices.PanelsService
{
    public partial class PanelsController: SydeRo
    {
        /// <summary>
        /// Returns an empty list when nothing fails. Inputs are matched on the raw InputUsageVal
        /// integer here, while the per-relay loop uses the RelayUsage enum.
        /// </summary>
        IEnumerable<ValidationResult> ValidatePOEIO(IEnumerable<IOInputConfiguration> inputs, IEnumerable<IORelayConfiguration> relays)
        {
            var answer = new List<ValidationResult>();

            // At most one sound-alarm input is allowed. Two or more add a single error, not one
            // per extra input.
            if (inputs.Where(a => a.InputUsageVal == (int)IOInputUsage.SoundAlarm).Count() > 1)
                answer.Add(new ValidationResult(string.Format(Validation.MultipleExternalAlarm)));

            // Elevator usage is rejected here whatever the panel type, unlike in ValidatePRS.
            if (inputs.Where(a => a.InputUsageVal == (int)IOInputUsage.Elevator).Any())
                answer.Add(new ValidationResult(string.Format(Validation.NoElevatorOnIO)));

            if (relays.Where(a => a.RelayUsageVal == (int)IORelayUsage.SoundAlarm).Count() > 1)
                answer.Add(new ValidationResult(string.Format(Validation.MultipleAlarmInterface)));

            foreach(var input in inputs)
            {
                // Validate(null) runs the item's own attribute-style checks. Success entries are
                // dropped so that only real errors reach the caller.
                answer.AddRange(input.Validate(null).Where(a => a != ValidationResult.Success));

                // A holiday group without a time zone is an error. The message names the item.
                if (input.TimeZoneId == null && input.HolidayGroupId != null)
                    answer.Add(new ValidationResult(string.Format(Validation.IORequiresHolidayGroup, input.Name)));

                if(input.InputUsage == IOInputUsage.AuxInput)
                {
                    ValidateAuxInput(relays, input, answer);
                }
            }

            foreach(var relay in relays)
            {
                answer.AddRange(relay.Validate(null).Where(a => a != ValidationResult.Success));

                if (relay.TimeZoneId == null && relay.HolidayGroupId != null)
                    answer.Add(new ValidationResult(string.Format(Validation.IORequiresHolidayGroup, relay.Name)));

                // An aux output that has a time zone must not also set ResetValue.
                if(relay.RelayUsage == IORelayUsage.AuxOutput && relay.TimeZoneId != null && relay.ResetValue == true)
                {
                    answer.Add(new ValidationResult(string.Format(Validation.IONoInitialStateWithTimeZone, relay.Name)));
                }

            }

            return answer;
        }

        /// <summary>
        /// Has the same structure as ValidatePOEIO, plus action checks for each input and limits on
        /// relays for each door.
        /// </summary>
        IEnumerable<ValidationResult> ValidatePRS(HardwarePanel panel, IEnumerable<PRSInputConfiguration> inputs, IEnumerable<IORelayConfiguration> relays)
        {
            var answer = new List<ValidationResult>();

            if (inputs.Where(a => a.InputUsage == IOInputUsage.SoundAlarm).Count() > 1)
                answer.Add(new ValidationResult(string.Format(Validation.MultipleExternalAlarm)));

            // Elevator inputs are allowed only when panel.Is().Elevator() holds.
            if (!panel.Is().Elevator() && inputs.Where(a => a.InputUsage == IOInputUsage.Elevator).Any())
                answer.Add(new ValidationResult(string.Format(Validation.NoElevatorOnIO)));

            if (relays.Where(a => a.RelayUsage == IORelayUsage.SoundAlarm).Count() > 1)
                answer.Add(new ValidationResult(string.Format(Validation.MultipleAlarmInterface)));

            foreach (var input in inputs)
            {
                answer.AddRange(input.Validate(null).Where(a => a != ValidationResult.Success));

                if (input.TimeZoneId == null && input.HolidayGroupId != null)
                    answer.Add(new ValidationResult(string.Format(Validation.IORequiresHolidayGroup, input.Name)));

                // An input can carry up to three actions: its own ActionType with Param1, Param2
                // and Target, plus optional OnAction and OffAction. Each one is checked the same
                // way through ValidateAction.
                if (input.ActionType != null)
                    answer.AddRange(ValidateAction(relays, input, input.ActionType.Value, input.Param1, input.Param2, input.Target));

                if (input.OnAction != null)
                    answer.AddRange(ValidateAction(relays, input, input.OnAction.ActionType, input.OnAction.Param1, input.OnAction.Param2, input.OnAction.Target));

                if (input.OffAction != null)
                    answer.AddRange(ValidateAction(relays, input, input.OffAction.ActionType, input.OffAction.Param1, input.OffAction.Param2, input.OffAction.Target));

            }

            foreach (var relay in relays)
            {
                answer.AddRange(relay.Validate(null).Where(a => a != ValidationResult.Success));

                if (relay.TimeZoneId == null && relay.HolidayGroupId != null)
                    answer.Add(new ValidationResult(string.Format(Validation.IORequiresHolidayGroup, relay.Name)));
                
                if(relay.RelayUsage == IORelayUsage.AuxOutput && relay.TimeZoneId != null && relay.ResetValue == true)
                {
                    answer.Add(new ValidationResult(string.Format(Validation.IONoInitialStateWithTimeZone, relay.Name)));
                }

                // Only one UnlockInLockMode relay is allowed per door. Each offending relay adds
                // its own error, so two on one door give two identical messages.
                if(relay.RelayUsage == IORelayUsage.UnlockInLockMode)
                {
                    if(relays.Any(e => e.DoorIndex == relay.DoorIndex && e.RelayUsage == IORelayUsage.UnlockInLockMode && e.IndexOnPanel != relay.IndexOnPanel))
                        answer.Add(new ValidationResult(string.Format(Validation.OneOutputTypePerDoor, IORelayUsage.UnlockInLockMode.ToString())));
                }

                // Two UnlockInAccessMode relays per door are allowed, because the count leaves out
                // the relay itself. Example: three on door 2 each see two others, 2 > 1, so each
                // of the three adds an error.
                if(relay.RelayUsage == IORelayUsage.UnlockInAccessMode)
                {
                    if(relays.Count(e => e.DoorIndex == relay.DoorIndex && e.RelayUsage == IORelayUsage.UnlockInAccessMode && e.IndexOnPanel != relay.IndexOnPanel) > 1)
                        answer.Add(new ValidationResult(string.Format(Validation.TwoOutputTypePerDoor, IORelayUsage.UnlockInAccessMode.ToString())));
                }

                // HallLight follows the same one-per-door rule as UnlockInLockMode.
                if(relay.RelayUsage == IORelayUsage.HallLight)
                {
                    if(relays.Any(e => e.DoorIndex == relay.DoorIndex && e.RelayUsage == IORelayUsage.HallLight && e.IndexOnPanel != relay.IndexOnPanel))
                        answer.Add(new ValidationResult(string.Format(Validation.OneOutputTypePerDoor, IORelayUsage.HallLight.ToString())));
                }


            }

            return answer;
        }

        /// <summary>
        /// Appends to results instead of returning a list. Inputs whose action code is none or the
        /// raw value 255 are skipped.
        /// </summary>
        void ValidateAuxInput(IEnumerable<IORelayConfiguration> relays, IOInputConfiguration input, List<ValidationResult> results)
        {

            if (input.InputUsage == IOInputUsage.AuxInput && input.InputActionCode != InputActionCode.none && (int)input.InputActionCode != 255)
            {
                // TargetedOutputs is a comma-separated index list, e.g. "3,7". The literal
                // "undefined" counts as empty. Any other non-numeric entry is read as -1 and
                // reported as an invalid target.
                var outputIndexs = string.IsNullOrEmpty(input.TargetedOutputs) || input.TargetedOutputs == "undefined" ? Array.Empty<int>() : input.TargetedOutputs.Split(',').Select(a => int.TryParse(a, out var parsed) ? parsed : -1).ToArray();

                // A valid list has between one and five targets.
                if (outputIndexs.Length == 0)
                    results.Add(new ValidationResult(string.Format(Validation.AuxInputRequiresOutput, input.Name)));
                else if (outputIndexs.Length > 5)
                    results.Add(new ValidationResult(string.Format(Validation.AuxInputOutputsExceeded, input.Name)));
                else
                {
                    foreach (var outputIndex in outputIndexs)
                    {
                        // An entry out of range, including the -1 from a failed parse, gets this
                        // error. Unless some relay has that index, the lookup below adds a second
                        // invalid-target error for it.
                        if (outputIndex > 63 || outputIndex < 0)
                            results.Add(new ValidationResult(string.Format(Validation.AuxInputInvalidTarget, input.Name, outputIndex)));

                        // The first relay with a matching IndexOnPanel is the target. It must
                        // exist, be an aux output and not be Protected. These are checked in that
                        // order, so each target reports at most one lookup failure.
                        var relay = relays.Where(a => a.IndexOnPanel == outputIndex).FirstOrDefault();

                        if (relay == null)
                            results.Add(new ValidationResult(string.Format(Validation.AuxInputInvalidTarget, input.Name, outputIndex)));
                        else if(relay.RelayUsage != IORelayUsage.AuxOutput)
                            results.Add(new ValidationResult(string.Format(Validation.AuxInputInvalidTargetNotOutput, input.Name, relay.Name)));
                        else if(relay.Protected == true)
                            results.Add(new ValidationResult(string.Format(Validation.AuxInputInvalidTargetProtected, input.Name, relay.Name)));
                    }
                }

            }

        }

        /// <summary>
        /// Action codes outside the two groups below need no output check and add no errors.
        /// </summary>
        IEnumerable<ValidationResult> ValidateAction(IEnumerable<IORelayConfiguration> relays, PRSInputConfiguration input, PanelActionCode actionCode, int? param1, int? param2, int? target)
        {
            var results = new List<ValidationResult>();

            switch (actionCode)
            {
                case PanelActionCode.TriggerRelay:
                case PanelActionCode.ToggleRelay:
                case PanelActionCode.SetRelayOnStart:
                case PanelActionCode.SetRelayOnEnd:
                case PanelActionCode.PulseRelay:
                case PanelActionCode.ReadyRead:
                case PanelActionCode.ReadyWrite:
                    // A single-target action needs a target. A missing one is reported with an
                    // empty index, and checking of this action stops.
                    if(target == null)
                    {
                        results.Add(new ValidationResult(string.Format(Validation.AuxInputInvalidTarget, input.Name, ""))); 
                        return results;
                    }
                    results.AddRange(ValidateTargetOutput(relays, input, target.Value));
                    break;

                case PanelActionCode.RelayScheduleOnOff:
                case PanelActionCode.ActuateRelayOnOff:
                case PanelActionCode.CustomOutputCode:    
                    // Multi-output actions can name outputs in target and in both params, and each
                    // resolved index is checked.
                    var outputIndexs = GetOutputIndexs(param1, param2, target);

                    foreach(var outputIndex in outputIndexs)
                        results.AddRange(ValidateTargetOutput(relays, input, outputIndex));
                    break;

                default: 
                    break;
            }

            return results;
        }

        IEnumerable<ValidationResult> ValidateTargetOutput(IEnumerable<IORelayConfiguration> relays, PRSInputConfiguration input, int outputIndex)
        {
            var results = new List<ValidationResult>();
            // Indexes of 64 and above map back into the relay range by subtracting 64, so 70
            // checks relay 6. The error reports the mapped index.
            int relayIndex = outputIndex >= 64 ? outputIndex - 64 : outputIndex;
            var relay = relays.FirstOrDefault(e => e.IndexOnPanel == relayIndex);

            if (relay == null)
            {
                results.Add(new ValidationResult(string.Format(Validation.AuxInputInvalidTarget, input.Name, relayIndex)));
                return results;
            }
            else
            {

                // Unlike ValidateAuxInput, this does not check relay usage, only existence and
                // Protected.
                if(relay.Protected == true)
                    results.Add(new ValidationResult(string.Format(Validation.AuxInputInvalidTargetProtected, input.Name, relay.Name)));

                return results;
            }

        }

        /// <summary>
        /// Each param packs two output indexes as a high byte and a low byte. Example: param1 = 773
        /// (0x0305) gives 773 &gt;&gt; 8 = 3 and 773 - (3 &lt;&lt; 8) = 5, so outputs 3 and 5, with
        /// target added first when it is set.
        /// </summary>
        List<int> GetOutputIndexs(int? param1, int? param2, int? target)
        {
            var dummy = new List<int>();

            if(target != null)
                dummy.Add(target.Value);

            if(param1 != null)
            {
                var msb = (int)(param1.Value >> 8);
                dummy.Add(msb);
                dummy.Add(param1.Value - (msb << 8));
            }

            if(param2 != null)
            {
                var msb = (int)(param2.Value >> 8);
                dummy.Add(msb);
                dummy.Add(param2.Value - (msb << 8));
            }

            

            // 255 marks an empty slot, whether it comes from target or from any byte, and is
            // removed. Example: param2 = 255 splits into 0 and 255, leaving only 0.
            return dummy.Where(e => e != 255).ToList();
        }

    }

}
