/*
 * Translates alarm keypad input and access code attributes between the platform's enums and the
 * RENBELIX InteractiveSDK types. Key values cross in both directions through two mirrored switch
 * expressions, while digit text reaches the platform enum only, with FromString handing each
 * character to FromChar. Access code attributes travel one way, from the SDK's per-attribute state
 * objects into a single platform flags value. No state is shared between the methods, so they can
 * be called in any order and from any thread. Every key conversion throws NotImplementedException
 * on input it does not list rather than returning a default.
 */
using System;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace App.RENBELIXServer.SDK;

using AlarmKeypad = ProtectorNet.Alarm.Abstract.Enums.AlarmKeypad;
using AccessCodeAttributes = ProtectorNet.Alarm.Abstract.Enums.AccessCodeAttributes;

/// <summary>
/// Conversions between the platform's alarm keypad and attribute enums and the RENBELIX InteractiveSDK
/// types. These are extension methods, so they are called on the value being converted.
/// </summary>
public static class AlarmKeyPressedExtensions
{
	/// <summary>
	/// Maps each platform key to the SDK key of the same number, one to one. A value outside the
	/// listed cases, including an undefined numeric cast, throws NotImplementedException. A key
	/// added to either enum must be added here and in FromRENBELIX, or the conversion throws at runtime.
	/// </summary>
	public static VirtualKeypadKey ToRENBELIX(this AlarmKeypad key) => key switch
	{
		AlarmKeypad.Key0 => VirtualKeypadKey.Key_0_Short,
		AlarmKeypad.Key1 => VirtualKeypadKey.Key_1_Short,
		AlarmKeypad.Key2 => VirtualKeypadKey.Key_2_Short,
		AlarmKeypad.Key3 => VirtualKeypadKey.Key_3_Short,
		AlarmKeypad.Key4 => VirtualKeypadKey.Key_4_Short,
		AlarmKeypad.Key5 => VirtualKeypadKey.Key_5_Short,
		AlarmKeypad.Key6 => VirtualKeypadKey.Key_6_Short,
		AlarmKeypad.Key7 => VirtualKeypadKey.Key_7_Short,
		AlarmKeypad.Key8 => VirtualKeypadKey.Key_8_Short,
		AlarmKeypad.Key9 => VirtualKeypadKey.Key_9_Short,
		AlarmKeypad.KeyStar => VirtualKeypadKey.Key_Star_Short,
		AlarmKeypad.KeyPound => VirtualKeypadKey.Key_Pound_Short,
		AlarmKeypad.KeyFire => VirtualKeypadKey.Key_Fire_Short,
		AlarmKeypad.KeyAux => VirtualKeypadKey.Key_Aux_Short,
		AlarmKeypad.KeyPanic => VirtualKeypadKey.Key_Panic_Short,
		AlarmKeypad.KeyFunc1 => VirtualKeypadKey.Key_Func1_Short,
		AlarmKeypad.KeyFunc2 => VirtualKeypadKey.Key_Func2_Short,
		AlarmKeypad.KeyFunc3 => VirtualKeypadKey.Key_Func3_Short,
		AlarmKeypad.KeyFunc4 => VirtualKeypadKey.Key_Func4_Short,
		AlarmKeypad.KeyFunc5 => VirtualKeypadKey.Key_Func5_Short,
		AlarmKeypad.KeyArrowR => VirtualKeypadKey.Key_ArrowR_Short,
		AlarmKeypad.KeyArrowL => VirtualKeypadKey.Key_ArrowL_Short,
		AlarmKeypad.KeyArrowLR => VirtualKeypadKey.Key_ArrowLR_Short,
		AlarmKeypad.KeyFireD => VirtualKeypadKey.Key_FireD_Short,
		AlarmKeypad.KeyAuxD => VirtualKeypadKey.Key_AuxD_Short,
		AlarmKeypad.KeyPanicD => VirtualKeypadKey.Key_PanicD_Short,
		AlarmKeypad.KeyFunc15 => VirtualKeypadKey.Key_Func15_Short,
		AlarmKeypad.KeyFunc25 => VirtualKeypadKey.Key_Func25_Short,
		AlarmKeypad.KeyFunc35 => VirtualKeypadKey.Key_Func35_Short,
		AlarmKeypad.KeyFunc45 => VirtualKeypadKey.Key_Func45_Short,
		AlarmKeypad.KeyFireSide => VirtualKeypadKey.Key_FireSide_Short,
		AlarmKeypad.KeyAuxSide => VirtualKeypadKey.Key_AuxSide_Short,
		AlarmKeypad.KeyPanicSide => VirtualKeypadKey.Key_PanicSide_Short,
		AlarmKeypad.Key0Long => VirtualKeypadKey.Key_0_Long,
		AlarmKeypad.Key1Long => VirtualKeypadKey.Key_1_Long,
		AlarmKeypad.Key2Long => VirtualKeypadKey.Key_2_Long,
		AlarmKeypad.Key3Long => VirtualKeypadKey.Key_3_Long,
		AlarmKeypad.Key4Long => VirtualKeypadKey.Key_4_Long,
		AlarmKeypad.Key5Long => VirtualKeypadKey.Key_5_Long,
		AlarmKeypad.Key6Long => VirtualKeypadKey.Key_6_Long,
		AlarmKeypad.Key7Long => VirtualKeypadKey.Key_7_Long,
		AlarmKeypad.Key8Long => VirtualKeypadKey.Key_8_Long,
		AlarmKeypad.Key9Long => VirtualKeypadKey.Key_9_Long,
		AlarmKeypad.KeyStarLong => VirtualKeypadKey.Key_Star_Long,
		AlarmKeypad.KeyPoundLong => VirtualKeypadKey.Key_Pound_Long,
		AlarmKeypad.KeyFireLong => VirtualKeypadKey.Key_Fire_Long,
		AlarmKeypad.KeyAuxLong => VirtualKeypadKey.Key_Aux_Long,
		AlarmKeypad.KeyPanicLong => VirtualKeypadKey.Key_Panic_Long,
		AlarmKeypad.KeyFunc1Long => VirtualKeypadKey.Key_Func1_Long,
		AlarmKeypad.KeyFunc2Long => VirtualKeypadKey.Key_Func2_Long,
		AlarmKeypad.KeyFunc3Long => VirtualKeypadKey.Key_Func3_Long,
		AlarmKeypad.KeyFunc4Long => VirtualKeypadKey.Key_Func4_Long,
		AlarmKeypad.KeyFunc5Long => VirtualKeypadKey.Key_Func5_Long,
		AlarmKeypad.KeyArrowRLong => VirtualKeypadKey.Key_ArrowR_Long,
		AlarmKeypad.KeyArrowLLong => VirtualKeypadKey.Key_ArrowL_Long,
		AlarmKeypad.KeyArrowLRLong => VirtualKeypadKey.Key_ArrowLR_Long,
		AlarmKeypad.KeyFireDLong => VirtualKeypadKey.Key_FireD_Long,
		AlarmKeypad.KeyAuxDLong => VirtualKeypadKey.Key_AuxD_Long,
		AlarmKeypad.KeyPanicDLong => VirtualKeypadKey.Key_PanicD_Long,
		AlarmKeypad.KeyFunc15Long => VirtualKeypadKey.Key_Func15_Long,
		AlarmKeypad.KeyFunc25Long => VirtualKeypadKey.Key_Func25_Long,
		AlarmKeypad.KeyFunc35Long => VirtualKeypadKey.Key_Func35_Long,
		AlarmKeypad.KeyFunc45Long => VirtualKeypadKey.Key_Func45_Long,
		AlarmKeypad.KeyFireSideLong => VirtualKeypadKey.Key_FireSide_Long,
		AlarmKeypad.KeyAuxSideLong => VirtualKeypadKey.Key_AuxSide_Long,
		AlarmKeypad.KeyPanicSideLong => VirtualKeypadKey.Key_PanicSide_Long,
		_ => throw new NotImplementedException($"Not implemented virtual key {key}")
	};
	/// <summary>
	/// Inverse of ToRENBELIX with the same set of keys. A round trip through both methods returns the
	/// starting key for every listed member. Any SDK key not listed throws NotImplementedException
	/// instead of being dropped or mapped to a default.
	/// </summary>
	public static AlarmKeypad FromRENBELIX(this VirtualKeypadKey key) => key switch
	{
		VirtualKeypadKey.Key_0_Short => AlarmKeypad.Key0,
		VirtualKeypadKey.Key_1_Short => AlarmKeypad.Key1,
		VirtualKeypadKey.Key_2_Short => AlarmKeypad.Key2,
		VirtualKeypadKey.Key_3_Short => AlarmKeypad.Key3,
		VirtualKeypadKey.Key_4_Short => AlarmKeypad.Key4,
		VirtualKeypadKey.Key_5_Short => AlarmKeypad.Key5,
		VirtualKeypadKey.Key_6_Short => AlarmKeypad.Key6,
		VirtualKeypadKey.Key_7_Short => AlarmKeypad.Key7,
		VirtualKeypadKey.Key_8_Short => AlarmKeypad.Key8,
		VirtualKeypadKey.Key_9_Short => AlarmKeypad.Key9,
		VirtualKeypadKey.Key_Star_Short => AlarmKeypad.KeyStar,
		VirtualKeypadKey.Key_Pound_Short => AlarmKeypad.KeyPound,
		VirtualKeypadKey.Key_Fire_Short => AlarmKeypad.KeyFire,
		VirtualKeypadKey.Key_Aux_Short => AlarmKeypad.KeyAux,
		VirtualKeypadKey.Key_Panic_Short => AlarmKeypad.KeyPanic,
		VirtualKeypadKey.Key_Func1_Short => AlarmKeypad.KeyFunc1,
		VirtualKeypadKey.Key_Func2_Short => AlarmKeypad.KeyFunc2,
		VirtualKeypadKey.Key_Func3_Short => AlarmKeypad.KeyFunc3,
		VirtualKeypadKey.Key_Func4_Short => AlarmKeypad.KeyFunc4,
		VirtualKeypadKey.Key_Func5_Short => AlarmKeypad.KeyFunc5,
		VirtualKeypadKey.Key_ArrowR_Short => AlarmKeypad.KeyArrowR,
		VirtualKeypadKey.Key_ArrowL_Short => AlarmKeypad.KeyArrowL,
		VirtualKeypadKey.Key_ArrowLR_Short => AlarmKeypad.KeyArrowLR,
		VirtualKeypadKey.Key_FireD_Short => AlarmKeypad.KeyFireD,
		VirtualKeypadKey.Key_AuxD_Short => AlarmKeypad.KeyAuxD,
		VirtualKeypadKey.Key_PanicD_Short => AlarmKeypad.KeyPanicD,
		VirtualKeypadKey.Key_Func15_Short => AlarmKeypad.KeyFunc15,
		VirtualKeypadKey.Key_Func25_Short => AlarmKeypad.KeyFunc25,
		VirtualKeypadKey.Key_Func35_Short => AlarmKeypad.KeyFunc35,
		VirtualKeypadKey.Key_Func45_Short => AlarmKeypad.KeyFunc45,
		VirtualKeypadKey.Key_FireSide_Short => AlarmKeypad.KeyFireSide,
		VirtualKeypadKey.Key_AuxSide_Short => AlarmKeypad.KeyAuxSide,
		VirtualKeypadKey.Key_PanicSide_Short => AlarmKeypad.KeyPanicSide,
		VirtualKeypadKey.Key_0_Long => AlarmKeypad.Key0Long,
		VirtualKeypadKey.Key_1_Long => AlarmKeypad.Key1Long,
		VirtualKeypadKey.Key_2_Long => AlarmKeypad.Key2Long,
		VirtualKeypadKey.Key_3_Long => AlarmKeypad.Key3Long,
		VirtualKeypadKey.Key_4_Long => AlarmKeypad.Key4Long,
		VirtualKeypadKey.Key_5_Long => AlarmKeypad.Key5Long,
		VirtualKeypadKey.Key_6_Long => AlarmKeypad.Key6Long,
		VirtualKeypadKey.Key_7_Long => AlarmKeypad.Key7Long,
		VirtualKeypadKey.Key_8_Long => AlarmKeypad.Key8Long,
		VirtualKeypadKey.Key_9_Long => AlarmKeypad.Key9Long,
		VirtualKeypadKey.Key_Star_Long => AlarmKeypad.KeyStarLong,
		VirtualKeypadKey.Key_Pound_Long => AlarmKeypad.KeyPoundLong,
		VirtualKeypadKey.Key_Fire_Long => AlarmKeypad.KeyFireLong,
		VirtualKeypadKey.Key_Aux_Long => AlarmKeypad.KeyAuxLong,
		VirtualKeypadKey.Key_Panic_Long => AlarmKeypad.KeyPanicLong,
		VirtualKeypadKey.Key_Func1_Long => AlarmKeypad.KeyFunc1Long,
		VirtualKeypadKey.Key_Func2_Long => AlarmKeypad.KeyFunc2Long,
		VirtualKeypadKey.Key_Func3_Long => AlarmKeypad.KeyFunc3Long,
		VirtualKeypadKey.Key_Func4_Long => AlarmKeypad.KeyFunc4Long,
		VirtualKeypadKey.Key_Func5_Long => AlarmKeypad.KeyFunc5Long,
		VirtualKeypadKey.Key_ArrowR_Long => AlarmKeypad.KeyArrowRLong,
		VirtualKeypadKey.Key_ArrowL_Long => AlarmKeypad.KeyArrowLLong,
		VirtualKeypadKey.Key_ArrowLR_Long => AlarmKeypad.KeyArrowLRLong,
		VirtualKeypadKey.Key_FireD_Long => AlarmKeypad.KeyFireDLong,
		VirtualKeypadKey.Key_AuxD_Long => AlarmKeypad.KeyAuxDLong,
		VirtualKeypadKey.Key_PanicD_Long => AlarmKeypad.KeyPanicDLong,
		VirtualKeypadKey.Key_Func15_Long => AlarmKeypad.KeyFunc15Long,
		VirtualKeypadKey.Key_Func25_Long => AlarmKeypad.KeyFunc25Long,
		VirtualKeypadKey.Key_Func35_Long => AlarmKeypad.KeyFunc35Long,
		VirtualKeypadKey.Key_Func45_Long => AlarmKeypad.KeyFunc45Long,
		VirtualKeypadKey.Key_FireSide_Long => AlarmKeypad.KeyFireSideLong,
		VirtualKeypadKey.Key_AuxSide_Long => AlarmKeypad.KeyAuxSideLong,
		VirtualKeypadKey.Key_PanicSide_Long => AlarmKeypad.KeyPanicSideLong,
		_ => throw new NotImplementedException($"Not implemented virtual key {key}")
	};
	/// <summary>
	/// Accepts only the ten ASCII digits and maps each to the short-press key of the same number,
	/// so '7' gives Key7. No character produces a Long, Star, Pound or function key. Any other
	/// character, including '*', '#', a space or a non-ASCII digit, throws NotImplementedException
	/// with the character in the message.
	/// </summary>
	public static AlarmKeypad FromChar(this char key) => key switch
	{
		'1' => AlarmKeypad.Key1,
		'2' => AlarmKeypad.Key2,
		'3' => AlarmKeypad.Key3,
		'4' => AlarmKeypad.Key4,
		'5' => AlarmKeypad.Key5,
		'6' => AlarmKeypad.Key6,
		'7' => AlarmKeypad.Key7,
		'8' => AlarmKeypad.Key8,
		'9' => AlarmKeypad.Key9,
		'0' => AlarmKeypad.Key0,
		_ => throw new NotImplementedException($"Not implemented virtual key {key}")
	};
	/// <summary>
	/// Converts a digit string into keypad keys in the same order as the characters, so "1234"
	/// gives Key1, Key2, Key3, Key4. An empty string gives an empty array. A null string throws
	/// NullReferenceException when its Length is read. A non-digit anywhere throws from FromChar,
	/// so no partial array is ever returned.
	/// </summary>
	public static AlarmKeypad[] FromString(this string keys)
	{
		// The array is sized to the string length because FromChar returns exactly one key per
		// character and never skips one, so every slot gets filled before the method returns.
		var result = new AlarmKeypad[keys.Length];
		// The loop walks UTF-16 code units by index, so each char is converted on its own. A
		// character outside the basic plane arrives as two chars, and the first of them throws.
		for (int i = 0; i < keys.Length; i++)
		{
			// A failure here ends the whole conversion, so "12a" throws at index 2 and the keys
			// already written for '1' and '2' are discarded along with the array.
			result[i] = FromChar(keys[i]);
		}
		// Each element of the returned array is a short-press digit key from Key0 to Key9, because
		// FromChar can return nothing else.
		return result;
	}

	/// <summary>
	/// Folds the six SDK attribute states into one platform flags value by testing each state on
	/// its own and setting the matching bit only when it equals AttributeAllowed. Any other state
	/// value leaves that bit clear, so an attribute that is not allowed and one in an unknown state
	/// come out the same. For example, Supervisor and OneTimeUse allowed with the rest not allowed
	/// gives Supervisor | OneTimeUse. A null argument throws NullReferenceException on the first
	/// property read.
	/// </summary>
	public static AccessCodeAttributes ToAccessCodeAttributesEnum(this IAccessCodeAttributes val)
	{
		// The result starts with no flag set, so an input with none of the six states allowed
		// returns the empty flags value rather than throwing.
		AccessCodeAttributes result = (AccessCodeAttributes)0;

		// The constant pattern "is X" compares the state with that single enum member. The six
		// checks below repeat the same test, each reading its own property type and setting its
		// own flag.
		if (val.DuressCode is AccessCodeAttributesDuressCodeState.AttributeAllowed) result |= AccessCodeAttributes.DuressCode;
		// The order of these checks does not matter because each one ORs in a separate flag and
		// none reads the result built so far.
		if (val.Supervisor is AccessCodeAttributesSupervisorState.AttributeAllowed) result |= AccessCodeAttributes.Supervisor;
		if (val.BellSquawk is AccessCodeAttributesBellSquawkState.AttributeAllowed) result |= AccessCodeAttributes.BellSquawk;
		if (val.OneTimeUse is AccessCodeAttributesOneTimeUseState.AttributeAllowed) result |= AccessCodeAttributes.OneTimeUse;
		// The SDK property is named RemoteAccessEnabled, but its state type is
		// AccessCodeAttributesRemoteAccessState, not one named after the property as the other
		// five are.
		if (val.RemoteAccessEnabled is AccessCodeAttributesRemoteAccessState.AttributeAllowed) result |= AccessCodeAttributes.RemoteAccessEnabled;
		// A new SDK attribute is not picked up automatically. It needs its own check here, or it
		// never shows up in the returned flags.
		if (val.CanBypassZone is AccessCodeAttributesCanBypassZoneState.AttributeAllowed) result |= AccessCodeAttributes.CanBypassZone;

		// Only the six bits tested above can be set in the returned value, so any other bit
		// defined on the platform enum always comes back clear.
		return result;
	}
}
