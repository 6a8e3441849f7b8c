/*
 * Converts arm states between the alarm system's enum and the RENBELIX partition enum, one method per
 * direction.
 */
using ProtectorNet.Alarm.Abstract.Enums;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace App.RENBELIXServer.SDK;
public static class AlarmArmStateExtensions
{
	/// <summary>
	/// Each listed alarm state maps to exactly one partition state; any other value throws
	/// NotImplementedException.
	/// </summary>
	public static PartitionArmedState ToRENBELIX(this AlarmArmState state) => state
		switch
	{
		AlarmArmState.Disarmed => PartitionArmedState.PartitionDisarmed,
		AlarmArmState.ArmedInstant => PartitionArmedState.AwayArmed,
		AlarmArmState.ArmedStay => PartitionArmedState.StayArmed,
		AlarmArmState.ArmedActive => PartitionArmedState.StayInstantArmed,
		_ => throw new NotImplementedException($"Not implemented {nameof(AlarmArmState)} {state}"),
	};

	/// <summary>
	/// Several partition states collapse onto one alarm state, and unlisted ones return null; every
	/// state ToRENBELIX produces maps back to its source, e.g. ArmedActive to StayInstantArmed and back.
	/// </summary>
	public static AlarmArmState? FromRENBELIX(this PartitionArmedState state) => state
		switch
	{
		PartitionArmedState.PartitionDisarmed => AlarmArmState.Disarmed,
		PartitionArmedState.AwayArmed or
		PartitionArmedState.AwayInstantArmed or
		PartitionArmedState.AwayArmedMaximumProtectionInstant => AlarmArmState.ArmedInstant,
		PartitionArmedState.StayArmed or
		PartitionArmedState.StayArmedMaximumProtection or
		PartitionArmedState.StayInstantArmedMaximumProtection => AlarmArmState.ArmedStay,
		PartitionArmedState.StayInstantArmed => AlarmArmState.ArmedActive,
		_ => null,
	};
}
