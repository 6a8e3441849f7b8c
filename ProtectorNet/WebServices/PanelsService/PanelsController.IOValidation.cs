/*
 * Checks panel input and relay settings before they are saved and builds a copy of a discovered
 * unknown panel that is ready to add. Errors are gathered as ValidationResult items in lists that
 * are returned, and nothing is thrown for rule failures. ValidatePOEIO and ValidatePRS first apply
 * panel-wide counts and then per-input and per-relay rules. POE inputs pass their comma-separated
 * output list to ValidateAuxInput. PRS inputs send up to three actions through ValidateAction,
 * which unpacks byte-packed targets with GetOutputIndexs and checks each one with
 * ValidateTargetOutput. No state is shared, and each call builds its own list.
 */
using LinqKit;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FeatureManagement;
using Microsoft.Net.Http.Headers;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices.ElevatorsService;
using ProtectorNet.WebServices.SitesService;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Web;
using Protector = ProtectorNet.Db.HardwarePanel;
using ProtectorNet.ModelBinder;
using Newtonsoft.Json;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.DateHelpers;
using System.Linq.Dynamic.Core;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.WebServices.PanelsService
{
	[Authorize(AuthenticationSchemes = $"{CookieAuthenticationDefaults.AuthenticationScheme}," + "apikey,odysseykey")]
	public partial class PanelsController : SydeRo
	{
		/// <summary>
		/// Validation for panel IOs
		/// </summary>
		/// <param name="inputs">Input configurations</param>
		/// <param name="relays">Relay configurations</param>
		/// <returns></returns>
		private IEnumerable<ValidationResult> ValidatePOEIO(IEnumerable<IOInputConfiguration> inputs, IEnumerable<IORelayConfiguration> relays)
		{
			var results = new List<ValidationResult>();

			// Inputs are compared by their raw InputUsageVal, and two or more External inputs add
			// one error in total rather than one for each extra input.
			if (inputs.Where(a => a.InputUsageVal == (int)IOInputUsage.External_Alarm_Status).Count() > 1)
				results.Add(new ValidationResult(string.Format(Lang.Validation.MultipleExternalAlarm)));

			// On this path any elevator input is rejected outright, whatever the panel type.
			if (inputs.Where(a => a.InputUsageVal == (int)IOInputUsage.Elevator_Button).Any())
				results.Add(new ValidationResult(string.Format(Lang.Validation.NoElevatorOnIO)));

			//Only one 'alarm' relay
			if (relays.Where(a => a.RelayUsageVal == (int)IORelayUsage.Alarm_Controller_Interface).Count() > 1)
				results.Add(new ValidationResult(string.Format(Lang.Validation.MultipleAlarmInterface)));

			foreach (IOInputConfiguration input in inputs)
			{
				// Validate(null) runs the item's own rules without a validation context, and only
				// results other than Success are kept.
				results.AddRange(input.Validate(null).Where(a => a != ValidationResult.Success));

				// A holiday group without a time zone is an error naming the input, while a time
				// zone alone or neither passes.
				if (!input.TimeZoneId.HasValue && input.HolidayGroupId.HasValue)
					results.Add(new ValidationResult(string.Format(Lang.Validation.IORequiresHolidayGroup, input.Name)));

				// The shared results list is passed in, so ValidateAuxInput appends its errors
				// directly instead of returning them.
				ValidateAuxInput(relays, input, results);
			}

			foreach (IORelayConfiguration relay in relays)
			{
				results.AddRange(relay.Validate(null).Where(a => a != ValidationResult.Success));

				if (!relay.TimeZoneId.HasValue && relay.HolidayGroupId.HasValue)
					results.Add(new ValidationResult(string.Format(Lang.Validation.IORequiresHolidayGroup, relay.Name)));

				// A null ResetValue counts as false, so only an Output relay that has both a time
				// zone and ResetValue set to true is flagged.
				if (relay.RelayUsage == IORelayUsage.Aux_Out && relay.TimeZoneId.HasValue && relay.ResetValue.GetValueOrDefault())
					results.Add(new ValidationResult(string.Format(Lang.Validation.IONoInitialStateWithTimeZone, relay.Name)));
			}

			// An empty list means every check passed.
			return results;
		}

		/// <summary>
		/// Applies the same count and pairing checks as ValidatePOEIO, but compares enum
		/// properties. It adds per-door limits on relay usages and checks input actions instead of
		/// a targeted-output string.
		/// </summary>
		private IEnumerable<ValidationResult> ValidatePRS(HardwarePanel panel, IEnumerable<PRSInputConfiguration> inputs, IEnumerable<IORelayConfiguration> relays)
		{
			var results = new List<ValidationResult>();

			if (inputs.Where(a => a.InputUsage == IOInputUsage.External_Alarm_Status).Count() > 1)
				results.Add(new ValidationResult(string.Format(Lang.Validation.MultipleExternalAlarm)));

			// Elevator inputs are allowed only when panel.Is().Elevator() is true.
			if (!panel.Is().Elevator() &&
				inputs.Where(a => a.InputUsage == IOInputUsage.Elevator_Button).Any())
				results.Add(new ValidationResult(string.Format(Lang.Validation.NoElevatorOnIO)));

			//Only one 'alarm' relay
			if (relays.Where(a => a.RelayUsage == IORelayUsage.Alarm_Controller_Interface).Count() > 1)
				results.Add(new ValidationResult(string.Format(Lang.Validation.MultipleAlarmInterface)));

			foreach (var input in inputs)
			{
				results.AddRange(input.Validate(null).Where(a => a != ValidationResult.Success));

				if (!input.TimeZoneId.HasValue && input.HolidayGroupId.HasValue)
					results.Add(new ValidationResult(string.Format(Lang.Validation.IORequiresHolidayGroup, input.Name)));

				// An input can carry a direct action plus separate on and off actions, and each
				// one present is validated on its own, so one input can add errors from all three.
				if (input.ActionType != null)
					results.AddRange(ValidateAction(relays, input, input.ActionType.Value, input.Param1, input.Param2, input.Target));

				if (input.OnAction != null)
					results.AddRange(ValidateAction(relays, input, input.OnAction.ActionType, input.OnAction.Param1, input.OnAction.Param2, input.OnAction.Target));

				if (input.OffAction != null)
					results.AddRange(ValidateAction(relays, input, input.OffAction.ActionType, input.OffAction.Param1, input.OffAction.Param2, input.OffAction.Target));

			}

			foreach (var relay in relays)
			{
				results.AddRange(relay.Validate(null).Where(a => a != ValidationResult.Success));

				if (!relay.TimeZoneId.HasValue && relay.HolidayGroupId.HasValue)
					results.Add(new ValidationResult(string.Format(Lang.Validation.IORequiresHolidayGroup, relay.Name)));

				if (relay.RelayUsage == IORelayUsage.Aux_Out && relay.TimeZoneId.HasValue && relay.ResetValue.GetValueOrDefault())
					results.Add(new ValidationResult(string.Format(Lang.Validation.IONoInitialStateWithTimeZone, relay.Name)));

				// Each DoorLockout relay looks for another one on the same DoorIndex with a
				// different IndexOnPanel. Because both relays of a pair find each other, the same
				// message is added once for each relay.
				if (relay.RelayUsage == IORelayUsage.DoorLockout && relays.Any(e => e.DoorIndex == relay.DoorIndex &&
						e.RelayUsage == IORelayUsage.DoorLockout &&
						e.IndexOnPanel != relay.IndexOnPanel))
					results.Add(new ValidationResult(string.Format(Lang.Validation.OneOutputTypePerDoor, IORelayUsage.DoorLockout.ToString())));

				// Counter relays are allowed two per door, since the error fires only when more
				// than one other counter shares the door. For example, counters at indexes 4, 5
				// and 6 on door 1 each see two others, so three errors are added.
				if (relay.RelayUsage == IORelayUsage.Counter &&
				relays.Where(e => e.DoorIndex == relay.DoorIndex &&
						e.RelayUsage == IORelayUsage.Counter &&
						e.IndexOnPanel != relay.IndexOnPanel).Count() > 1)
					results.Add(new ValidationResult(string.Format(Lang.Validation.TwoOutputTypePerDoor, IORelayUsage.Counter.ToString())));

				// LatchForgot is limited to one per door, and the pairwise matching works as for
				// DoorLockout.
				if (relay.RelayUsage == IORelayUsage.LatchForgot &&
				relays.Any(e => e.DoorIndex == relay.DoorIndex &&
				   e.RelayUsage == IORelayUsage.LatchForgot &&
				   e.IndexOnPanel != relay.IndexOnPanel))
					results.Add(new ValidationResult(string.Format(Lang.Validation.OneOutputTypePerDoor, IORelayUsage.LatchForgot.ToString())));
			}

			return results;
		}


		/// <summary>
		/// Validation for the outputs targeted by an auxiliary input
		/// </summary>
		/// <param name="relays">Relay configurations</param>
		/// <param name="input">Input configuration</param>
		/// <param name="results">List receiving the validation errors</param>
		private void ValidateAuxInput(IEnumerable<IORelayConfiguration> relays, IOInputConfiguration input, List<ValidationResult> results)
		{
			// Inputs whose action code is ACEInput or NotUsed skip all target checks.
			if (input.InputActionCode == InputActionCode.Do_Nothing || input.InputActionCode == InputActionCode.Do_Nothing2)
				return;

			// TargetedOutputs is a comma-separated list of relay indexes such as "3,7". Null,
			// empty or the literal "undefined" gives no targets, and an entry that is not an
			// integer is read as -1 and reported as an invalid target.
			var outputs = string.IsNullOrEmpty(input.TargetedOutputs) || input.TargetedOutputs == "undefined" ? Array.Empty<int>() :
				input.TargetedOutputs.Split(",").Select(a => int.TryParse(a, out var parsed) ? parsed : -1).ToArray();

			// validate outputs
			if (outputs.Length == 0)
				results.Add(new ValidationResult(string.Format(Lang.Validation.AuxInputRequiresOutput, input.Name)));
			else if (outputs.Length > 5)
				results.Add(new ValidationResult(string.Format(Lang.Validation.AuxInputOutputsExceeded, input.Name)));
			else
			{
				// Checks each listed index in turn: it must be from 0 to 63, match a relay's
				// IndexOnPanel, have usage Output and not be protected. A failing index adds one
				// error and the loop moves to the next index.
				foreach (var outputIndex in outputs)
				{
					// An index outside 0 to 63 is reported without looking up a relay.
					if (outputIndex > 63 || outputIndex < 0)
					{
						results.Add(new ValidationResult(string.Format(Lang.Validation.AuxInputInvalidTarget, input.Name, outputIndex)));
						continue;
					}

					// validate target is relay
					var target = relays.Where(a => a.IndexOnPanel == outputIndex).FirstOrDefault();
					// The index is in range, but no relay on the panel has that IndexOnPanel.
					if (target == null)
					{
						results.Add(new ValidationResult(string.Format(Lang.Validation.AuxInputInvalidTarget, input.Name, outputIndex)));
						continue;
					}

					// validate target is output
					if (target.RelayUsage != IORelayUsage.Aux_Out)
					{
						// The message names the relay rather than the index, because a matching
						// relay was found.
						results.Add(new ValidationResult(string.Format(Lang.Validation.AuxInputInvalidTargetNotOutput, input.Name, target.Name)));
						continue;
					}

					// validate target is not protected
					if (target.Protected.GetValueOrDefault())
						results.Add(new ValidationResult(string.Format(Lang.Validation.AuxInputInvalidTargetProtected, input.Name, target.Name)));
				}
			}
		}

		/// <summary>
		/// Perform validation checks on a panel action and return a list of validation errors.
		/// Relays connected through input actions must be standard outputs and are not protected.
		/// </summary>
		/// <param name="relays">The list of relays on the panel.</param>
		/// <param name="input">The PRS input configuration to validate.</param>
		/// <param name="actionCode">The input action code.</param>
		/// <param name="param1">The optional input action parameter.</param>
		/// <param name="param2">The optional input action parameter.</param>
		/// <param name="target">The optional input action target.</param>
		/// <returns>A list of validation errors.</returns>
		private IEnumerable<ValidationResult> ValidateAction(
			IEnumerable<IORelayConfiguration> relays,
			PRSInputConfiguration input,
			PanelActionCode actionCode,
			int? param1,
			int? param2,
			int? target)
		{
			List<ValidationResult> results = new List<ValidationResult>();

			// Single-relay actions read only target, while the multiple-output actions also
			// unpack indexes from param1 and param2. Any other code returns an empty list.
			switch (actionCode)
			{
				case PanelActionCode.Relay_Toggle:
				case PanelActionCode.Relay_Turn_On:
				case PanelActionCode.Relay_Turn_Off:
				case PanelActionCode.Relay_Pulse_High:
					// A missing target adds one error with an empty index and returns at once,
					// skipping the relay lookup.
					if (!target.HasValue)
					{
						results.Add(new ValidationResult(string.Format(Lang.Validation.AuxInputInvalidTarget, input.Name, "")));
						return results;
					}
					results.AddRange(ValidateTargetOutput(relays, input, target.Value));
					break;
				case PanelActionCode.Relay_Toggle_Multi:
				case PanelActionCode.Relay_Turn_Off_Multi:
				case PanelActionCode.Relay_Turn_On_Multi:
					// Up to five indexes can come back: target plus the high and low bytes of each
					// parameter.
					List<int> targets = GetOutputIndexs(param1, param2, target);
					foreach (var outputIndex in targets)
					{
						results.AddRange(ValidateTargetOutput(relays, input, outputIndex));
					}
					break;
				default:
					// All other actions do not require a target output.
					break;
			}
			return results;
		}

		/// <summary>
		/// Validate the target output of a PanelActionCode by checking that it is a standard output and not protected.
		/// </summary>
		/// <param name="relays">The configuration of the relays on the panel.</param>
		/// <param name="input">The input configuration of the PRS input.</param>
		/// <param name="outputIndex">The target output from the PRS input.</param>
		/// <returns>A list of validation errors. If there are no errors, the list is empty.</returns>
		private IEnumerable<ValidationResult> ValidateTargetOutput(
			IEnumerable<IORelayConfiguration> relays,
			PRSInputConfiguration input,
			int outputIndex)
		{
			List<ValidationResult> results = new List<ValidationResult>();

			// All Protector relay indexes must be between 0 and 63.
			int relayIndex = outputIndex >= 64 ? outputIndex - 64 : outputIndex;

			// Target relay does not exist on panel.
			var target = relays.FirstOrDefault(e => e.IndexOnPanel == relayIndex);
			// When no relay matches, one error is added and the protection check is skipped.
			if (target == null)
			{
				results.Add(new ValidationResult(string.Format(Lang.Validation.AuxInputInvalidTarget, input.Name, relayIndex)));
				return results;
			}

			// Target relay is not a standard output.
			if (target.RelayUsage != IORelayUsage.Aux_Out)
			{
				results.Add(new ValidationResult(string.Format(Lang.Validation.AuxInputInvalidTargetNotOutput, input.Name, target.Name)));
				return results;
			}

			// Target relay is protected.
			if (target.Protected.GetValueOrDefault())
				results.Add(new ValidationResult(string.Format(Lang.Validation.AuxInputInvalidTargetProtected, input.Name, target.Name)));

			return results;
		}

		/// <summary>
		/// Each parameter packs two indexes, one in its high byte and one in its low byte. For
		/// example, target 9 with param1 0x0305 (773) gives hi 3 and lo 5, so the result is [9, 3,
		/// 5].
		/// </summary>
		private List<int> GetOutputIndexs(int? param1, int? param2, int? target)
		{
			List<int> targets = new();
			if (target.HasValue)
				targets.Add(target.Value);

			if (param1.HasValue)
			{
				int hi = param1.Value >> 8;
				targets.Add(hi);
				// Subtracting hi shifted left by 8 leaves the low eight bits for non-negative
				// values, so 773 minus 768 gives 5.
				int lo = param1.Value - (hi << 8);
				targets.Add(lo);
			}

			if (param2.HasValue)
			{
				int hi = param2.Value >> 8;
				targets.Add(hi);
				int lo = param2.Value - (hi << 8);
				targets.Add(lo);
			}

			// Entries equal to 0xFF are dropped, but zero bytes are kept and are then checked as
			// relay 0.
			return targets.Where(e => e != 0xFF).ToList();
		}
	}
}
