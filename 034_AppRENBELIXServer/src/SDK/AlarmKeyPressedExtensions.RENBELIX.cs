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
	/// Maps each platform key to the SDK key of the same name, one to one. A value outside the
	/// listed cases, including an undefined numeric cast, throws NotImplementedException. A key
	/// added to either enum must be added here and in FromRENBELIX, or the conversion throws at runtime.
	/// </summary>
	public static VirtualKeypadKey ToRENBELIX(this AlarmKeypad key) => key switch
	{
		AlarmKeypad.Key0 => VirtualKeypadKey.Key0,
		AlarmKeypad.Key1 => VirtualKeypadKey.Key1,
		AlarmKeypad.Key2 => VirtualKeypadKey.Key2,
		AlarmKeypad.Key3 => VirtualKeypadKey.Key3,
		AlarmKeypad.Key4 => VirtualKeypadKey.Key4,
		AlarmKeypad.Key5 => VirtualKeypadKey.Key5,
		AlarmKeypad.Key6 => VirtualKeypadKey.Key6,
		AlarmKeypad.Key7 => VirtualKeypadKey.Key7,
		AlarmKeypad.Key8 => VirtualKeypadKey.Key8,
		AlarmKeypad.Key9 => VirtualKeypadKey.Key9,
		AlarmKeypad.KeyFire => VirtualKeypadKey.KeyFire,
		AlarmKeypad.KeyAux1 => VirtualKeypadKey.KeyAux1,
		AlarmKeypad.KeyAux2 => VirtualKeypadKey.KeyAux2,
		AlarmKeypad.KeyPanic => VirtualKeypadKey.KeyPanic,
		AlarmKeypad.KeyStar => VirtualKeypadKey.KeyStar,
		AlarmKeypad.KeyPound => VirtualKeypadKey.KeyPound,
		AlarmKeypad.KeyArmAway => VirtualKeypadKey.KeyArmAway,
		AlarmKeypad.KeyArmStay => VirtualKeypadKey.KeyArmStay,
		AlarmKeypad.KeyChime => VirtualKeypadKey.KeyChime,
		AlarmKeypad.KeyCopy => VirtualKeypadKey.KeyCopy,
		AlarmKeypad.KeyFunction => VirtualKeypadKey.KeyFunction,
		AlarmKeypad.KeyAux3 => VirtualKeypadKey.KeyAux3,
		AlarmKeypad.KeyAux4 => VirtualKeypadKey.KeyAux4,
		AlarmKeypad.KeyReady => VirtualKeypadKey.KeyReady,
		AlarmKeypad.KeyPanelSwipe => VirtualKeypadKey.KeyPanelSwipe,
		AlarmKeypad.KeyBackTab => VirtualKeypadKey.KeyBackTab,
		AlarmKeypad.KeyArrowLeft => VirtualKeypadKey.KeyArrowLeft,
		AlarmKeypad.KeyArrowRight => VirtualKeypadKey.KeyArrowRight,
		AlarmKeypad.KeyArrowUp => VirtualKeypadKey.KeyArrowUp,
		AlarmKeypad.KeyArrowDown => VirtualKeypadKey.KeyArrowDown,
		AlarmKeypad.KeyArmNight => VirtualKeypadKey.KeyArmNight,
		AlarmKeypad.KeyGlobalArm => VirtualKeypadKey.KeyGlobalArm,
		AlarmKeypad.KeyQuickExit => VirtualKeypadKey.KeyQuickExit,
		AlarmKeypad.KeyVolumeIncrease => VirtualKeypadKey.KeyVolumeIncrease,
		AlarmKeypad.KeyVolumeDecrease => VirtualKeypadKey.KeyVolumeDecrease,
		AlarmKeypad.KeyBrightnessIncrease => VirtualKeypadKey.KeyBrightnessIncrease,
		AlarmKeypad.KeyBrightnessDecrease => VirtualKeypadKey.KeyBrightnessDecrease,
		AlarmKeypad.KeyShutdown => VirtualKeypadKey.KeyShutdown,
		AlarmKeypad.KeyLanguage => VirtualKeypadKey.KeyLanguage,
		AlarmKeypad.KeyMinimize => VirtualKeypadKey.KeyMinimize,
		AlarmKeypad.KeyShowTrace => VirtualKeypadKey.KeyShowTrace,
		AlarmKeypad.KeyHideTrace => VirtualKeypadKey.KeyHideTrace,
		AlarmKeypad.KeyF1 => VirtualKeypadKey.KeyF1,
		AlarmKeypad.KeyF2 => VirtualKeypadKey.KeyF2,
		AlarmKeypad.KeyF3 => VirtualKeypadKey.KeyF3,
		AlarmKeypad.KeyF4 => VirtualKeypadKey.KeyF4,
		AlarmKeypad.KeyEsc => VirtualKeypadKey.KeyEsc,
		AlarmKeypad.KeySelectNextPartition => VirtualKeypadKey.KeySelectNextPartition,
		AlarmKeypad.KeySelectPreviousPartition => VirtualKeypadKey.KeySelectPreviousPartition,
		AlarmKeypad.KeyTaskManager => VirtualKeypadKey.KeyTaskManager,
		AlarmKeypad.KeyF5 => VirtualKeypadKey.KeyF5,
		AlarmKeypad.KeyF6 => VirtualKeypadKey.KeyF6,
		AlarmKeypad.KeyF7 => VirtualKeypadKey.KeyF7,
		AlarmKeypad.KeyF8 => VirtualKeypadKey.KeyF8,
		AlarmKeypad.KeyF9 => VirtualKeypadKey.KeyF9,
		AlarmKeypad.KeyF10 => VirtualKeypadKey.KeyF10,
		AlarmKeypad.KeyF11 => VirtualKeypadKey.KeyF11,
		AlarmKeypad.KeyF12 => VirtualKeypadKey.KeyF12,
		AlarmKeypad.KeyHome => VirtualKeypadKey.KeyHome,
		AlarmKeypad.KeyEnd => VirtualKeypadKey.KeyEnd,
		AlarmKeypad.KeyPageUp => VirtualKeypadKey.KeyPageUp,
		AlarmKeypad.KeyPageDown => VirtualKeypadKey.KeyPageDown,
		AlarmKeypad.KeyTab => VirtualKeypadKey.KeyTab,
		AlarmKeypad.KeyEnter => VirtualKeypadKey.KeyEnter,
		AlarmKeypad.KeyBackspace => VirtualKeypadKey.KeyBackspace,
		AlarmKeypad.KeyDelete => VirtualKeypadKey.KeyDelete,
		_ => throw new NotImplementedException($"Not implemented virtual key {key}")
	};
	/// <summary>
	/// Inverse of ToRENBELIX with the same set of keys. A round trip through both methods returns the
	/// starting key for every listed member. Any SDK key not listed throws NotImplementedException
	/// instead of being dropped or mapped to a default.
	/// </summary>
	public static AlarmKeypad FromRENBELIX(this VirtualKeypadKey key) => key switch
	{
		VirtualKeypadKey.Key0 => AlarmKeypad.Key0,
		VirtualKeypadKey.Key1 => AlarmKeypad.Key1,
		VirtualKeypadKey.Key2 => AlarmKeypad.Key2,
		VirtualKeypadKey.Key3 => AlarmKeypad.Key3,
		VirtualKeypadKey.Key4 => AlarmKeypad.Key4,
		VirtualKeypadKey.Key5 => AlarmKeypad.Key5,
		VirtualKeypadKey.Key6 => AlarmKeypad.Key6,
		VirtualKeypadKey.Key7 => AlarmKeypad.Key7,
		VirtualKeypadKey.Key8 => AlarmKeypad.Key8,
		VirtualKeypadKey.Key9 => AlarmKeypad.Key9,
		VirtualKeypadKey.KeyFire => AlarmKeypad.KeyFire,
		VirtualKeypadKey.KeyAux1 => AlarmKeypad.KeyAux1,
		VirtualKeypadKey.KeyAux2 => AlarmKeypad.KeyAux2,
		VirtualKeypadKey.KeyPanic => AlarmKeypad.KeyPanic,
		VirtualKeypadKey.KeyStar => AlarmKeypad.KeyStar,
		VirtualKeypadKey.KeyPound => AlarmKeypad.KeyPound,
		VirtualKeypadKey.KeyArmAway => AlarmKeypad.KeyArmAway,
		VirtualKeypadKey.KeyArmStay => AlarmKeypad.KeyArmStay,
		VirtualKeypadKey.KeyChime => AlarmKeypad.KeyChime,
		VirtualKeypadKey.KeyCopy => AlarmKeypad.KeyCopy,
		VirtualKeypadKey.KeyFunction => AlarmKeypad.KeyFunction,
		VirtualKeypadKey.KeyAux3 => AlarmKeypad.KeyAux3,
		VirtualKeypadKey.KeyAux4 => AlarmKeypad.KeyAux4,
		VirtualKeypadKey.KeyReady => AlarmKeypad.KeyReady,
		VirtualKeypadKey.KeyPanelSwipe => AlarmKeypad.KeyPanelSwipe,
		VirtualKeypadKey.KeyBackTab => AlarmKeypad.KeyBackTab,
		VirtualKeypadKey.KeyArrowLeft => AlarmKeypad.KeyArrowLeft,
		VirtualKeypadKey.KeyArrowRight => AlarmKeypad.KeyArrowRight,
		VirtualKeypadKey.KeyArrowUp => AlarmKeypad.KeyArrowUp,
		VirtualKeypadKey.KeyArrowDown => AlarmKeypad.KeyArrowDown,
		VirtualKeypadKey.KeyArmNight => AlarmKeypad.KeyArmNight,
		VirtualKeypadKey.KeyGlobalArm => AlarmKeypad.KeyGlobalArm,
		VirtualKeypadKey.KeyQuickExit => AlarmKeypad.KeyQuickExit,
		VirtualKeypadKey.KeyVolumeIncrease => AlarmKeypad.KeyVolumeIncrease,
		VirtualKeypadKey.KeyVolumeDecrease => AlarmKeypad.KeyVolumeDecrease,
		VirtualKeypadKey.KeyBrightnessIncrease => AlarmKeypad.KeyBrightnessIncrease,
		VirtualKeypadKey.KeyBrightnessDecrease => AlarmKeypad.KeyBrightnessDecrease,
		VirtualKeypadKey.KeyShutdown => AlarmKeypad.KeyShutdown,
		VirtualKeypadKey.KeyLanguage => AlarmKeypad.KeyLanguage,
		VirtualKeypadKey.KeyMinimize => AlarmKeypad.KeyMinimize,
		VirtualKeypadKey.KeyShowTrace => AlarmKeypad.KeyShowTrace,
		VirtualKeypadKey.KeyHideTrace => AlarmKeypad.KeyHideTrace,
		VirtualKeypadKey.KeyF1 => AlarmKeypad.KeyF1,
		VirtualKeypadKey.KeyF2 => AlarmKeypad.KeyF2,
		VirtualKeypadKey.KeyF3 => AlarmKeypad.KeyF3,
		VirtualKeypadKey.KeyF4 => AlarmKeypad.KeyF4,
		VirtualKeypadKey.KeyEsc => AlarmKeypad.KeyEsc,
		VirtualKeypadKey.KeySelectNextPartition => AlarmKeypad.KeySelectNextPartition,
		VirtualKeypadKey.KeySelectPreviousPartition => AlarmKeypad.KeySelectPreviousPartition,
		VirtualKeypadKey.KeyTaskManager => AlarmKeypad.KeyTaskManager,
		VirtualKeypadKey.KeyF5 => AlarmKeypad.KeyF5,
		VirtualKeypadKey.KeyF6 => AlarmKeypad.KeyF6,
		VirtualKeypadKey.KeyF7 => AlarmKeypad.KeyF7,
		VirtualKeypadKey.KeyF8 => AlarmKeypad.KeyF8,
		VirtualKeypadKey.KeyF9 => AlarmKeypad.KeyF9,
		VirtualKeypadKey.KeyF10 => AlarmKeypad.KeyF10,
		VirtualKeypadKey.KeyF11 => AlarmKeypad.KeyF11,
		VirtualKeypadKey.KeyF12 => AlarmKeypad.KeyF12,
		VirtualKeypadKey.KeyHome => AlarmKeypad.KeyHome,
		VirtualKeypadKey.KeyEnd => AlarmKeypad.KeyEnd,
		VirtualKeypadKey.KeyPageUp => AlarmKeypad.KeyPageUp,
		VirtualKeypadKey.KeyPageDown => AlarmKeypad.KeyPageDown,
		VirtualKeypadKey.KeyTab => AlarmKeypad.KeyTab,
		VirtualKeypadKey.KeyEnter => AlarmKeypad.KeyEnter,
		VirtualKeypadKey.KeyBackspace => AlarmKeypad.KeyBackspace,
		VirtualKeypadKey.KeyDelete => AlarmKeypad.KeyDelete,
		_ => throw new NotImplementedException($"Not implemented virtual key {key}")
	};
	/// <summary>
	/// Only the ten ASCII digits are accepted. Star, pound and letters throw, so a code containing
	/// them cannot be built through this path.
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
	public static AlarmKeypad[] FromString(this string keys)
	{
		// The result has one key per character and keeps the input order, so "1234" becomes [Key1,
		// Key2, Key3, Key4]. An empty string yields an empty array.
		var result = new AlarmKeypad[keys.Length];
		for (int i = 0; i < keys.Length; i++)
		{
			// Any character other than an ASCII digit throws from FromChar, so a string such as
			// "12a4" fails at the third character and returns no partial array.
			result[i] = FromChar(keys[i]);
		}
		return result;
	}

	/// <summary>
	/// Collapses the SDK's per-attribute state objects into one flags value. The argument is
	/// dereferenced without a check, so a null argument throws NullReferenceException.
	/// </summary>
	public static AccessCodeAttributes ToAccessCodeAttributesEnum(this IAccessCodeAttributes val)
	{
		// Start from None so that each attribute is added independently by OR; the checks can run
		// in any order without changing the outcome.
		AccessCodeAttributes result = AccessCodeAttributes.None;

		// A flag is set only when its state is exactly AttributeAllowed; every other state of the
		// six is treated as absent, so the result can be None.
		if (val.DuressCode is AccessCodeAttributesDuressCodeState.AttributeAllowed) result |= AccessCodeAttributes.DuressCode;
		if (val.Supervisor is AccessCodeAttributesSupervisorState.AttributeAllowed) result |= AccessCodeAttributes.Supervisor;
		if (val.BellSquawk is AccessCodeAttributesBellSquawkState.AttributeAllowed) result |= AccessCodeAttributes.BellSquawk;
		if (val.OneTimeUse is AccessCodeAttributesOneTimeUseState.AttributeAllowed) result |= AccessCodeAttributes.OneTimeUse;
		if (val.RemoteAccessEnabled is AccessCodeAttributesRemoteAccessState.AttributeAllowed) result |= AccessCodeAttributes.RemoteAccessEnabled;
		if (val.CanBypassZone is AccessCodeAttributesCanBypassZoneState.AttributeAllowed) result |= AccessCodeAttributes.CanBypassZone;

		return result;
	}
}
