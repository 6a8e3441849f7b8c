namespace ProtectorNet.Controllers.Gen1.Abstract
{
    using System.ComponentModel;
    /// <summary>
    /// Reader special action codes. The high bits select the group: 0x00 is on, 0x40 is off, 0x80
    /// is toggle, and 0xa0 is pulse, with the low bits being the zero-based aux output. For
    /// example, 0xa1 pulses output 2. Door, alarm, and special actions fill 0xc0 to 0xff.
    /// </summary>
    public enum ReaderSpecialActionCode
    {
        /// <summary>
        ///     <para lang="en">turn on output</para>
        /// </summary>
        [Description("Activate Aux Output 1")]
        Relay_on_Aux_Out0				   = 0x00,
        /// <summary>
        ///     <para lang="en">turn on output</para>
        /// </summary>
        [Description("Activate Aux Output 2")]
        Relay_on_Aux_Out1				   = 0x01,
        /// <summary>
        ///     <para lang="en">turn on output</para>
        /// </summary>
        [Description("Activate Aux Output 3")]
        Relay_on_Aux_Out2				   = 0x02,
        /// <summary>
        ///     <para lang="en">turn off output</para>
        /// </summary>
        [Description("Deactivate Aux Output 1")]
        Relay_off_Aux_Out0				   = 0x40,
        /// <summary>
        ///     <para lang="en">turn off output</para>
        /// </summary>
        [Description("Deactivate Aux Output 2")]
        Relay_off_Aux_Out1				   = 0x41,
        /// <summary>
        ///     <para lang="en">turn off output</para>
        /// </summary>
        [Description("Deactivate Aux Output 3")]
        Relay_off_Aux_Out2				   = 0x42,
        /// <summary>
        ///     <para lang="en">toggle output</para>
        /// </summary>
        [Description("Toggle Aux Output 1")]
        Relay_toggle_Aux_Out0			   = 0x80,
        /// <summary>
        ///     <para lang="en">toggle output</para>
        /// </summary>
        [Description("Toggle Aux Output 2")]
        Relay_toggle_Aux_Out1			   = 0x81,
        /// <summary>
        ///     <para lang="en">toggle output</para>
        /// </summary>
        [Description("Toggle Aux Output 3")]
        Relay_toggle_Aux_Out2			   = 0x82,
        /// <summary>
        ///     <para lang="en">pulse output</para>
        /// </summary>
        [Description("Pulse Aux Output 1")]
        Relay_pulse_Aux_Out0			   = 0xa0,
        /// <summary>
        ///     <para lang="en">pulse output</para>
        /// </summary>
        [Description("Pulse Aux Output 2")]
        Relay_pulse_Aux_Out1			   = 0xa1,
        /// <summary>
        ///     <para lang="en">pulse output</para>
        /// </summary>
        [Description("Pulse Aux Output 3")]
        Relay_pulse_Aux_Out2			   = 0xa2,
        /// <summary>
        ///     <para lang="en">Turn ON Alarm_Interface</para>
        /// </summary>
        [Description("Activate Alarm Interface (if input disarmed)")]
        Alarm_Interface_TurnOn			   = 0xc0,
        /// <summary>
        ///     <para lang="en">Turn OFF Alarm_Interface</para>
        /// </summary>
        [Description("Deactivate Alarm Interface (if input armed)")]
        Alarm_Interface_TurnOff			   = 0xc1,
        /// <summary>
        ///     <para lang="en">Toggle Alarm_Interface</para>
        /// </summary>
        [Description("Toggle Alarm Interface (regardless of armed state)")]
        Alarm_Interface_Toggle			   = 0xc2,
        /// <summary>
        /// Disengage follows the alarm interface codes at 0xc3.
        /// </summary>
        [Description("Disengage Emergency Alarm")]
        Disengage_Emergency_Alarm          = 0xc3,
        /// <summary>
        ///     <para lang="en">Override the device to Lockdown level. When doors are locked down (ex. on lockdown lockout or forced door alarm) a valid credential cannot unlock the door. Only activete the Schlage control will unlock the door</para>
        /// </summary>
        [Description("Override Lockdown")]
        Door_override_Lockdown			   = 0xd2,
        /// <summary>
        ///     <para lang="en">allow any valid credential presented at the reader to toggle lock/unlock the cloor. Unlock Schedule are ignored and auto lock after grant has no effect</para>
        /// </summary>
        [Description("Override Card")]
        Door_override_Card				   = 0xd3,
        /// <summary>
        ///     <para lang="en">allow any valid pin presented at the reader to toggle lock/unlock the cloor.Unlock Schedule are ignored and auto lock after grant has no effect.</para>
        /// </summary>
        [Description("Override Pin")]
        Door_override_Pin				   = 0xd4,
        /// <summary>
        ///     <para lang="en">allow any valid card or pin presented at the reader to toggle lock/unlock the cloor.Unlock Schedule are ignored and auto lock after grant has no effect.</para>
        /// </summary>
        [Description("Override Card or Pin")]
        Door_override_CardOrPin			   = 0xd5,
        /// <summary>
        ///     <para lang="en">allow any valid card and pin presented at the reader to toggle lock/unlock the cloor.Unlock Schedule are ignored and auto lock after grant has no effect.</para>
        /// </summary>
        [Description("Override Card and Pin")]
        Door_override_CardAndPin		   = 0xd6,
        /// <summary>
        ///     <para lang="en">toggle lock/unlock the cloor.Unlock Schedule are ignored and auto lock after grant has no effect.</para>
        /// </summary>
        [Description("Override Unlock")]
        Door_override_Unlock			   = 0xd7,
        /// <summary>
        ///     <para lang="en">first card in after lockdown override grants access for the unlock schedule time.  Unlock Schedule are used as normal and auto lock applied after grant.</para>
        /// </summary>
        [Description("Override First Card In")]
        Door_override_UnlockWithFirstCardIn = 0xd8,
        /// <summary>
        ///     <para lang="en">Override the device to Lockdown level with auto resume.</para>
        /// </summary>
        [Description("Override Lockdown with Auto-Resume")]
        Door_over_auto_rel_Lockdown = 0xdc,
        /// <summary>
        ///     <para lang="en">allow any valid credential presented at the reader to toggle lock/unlock the cloor with auto resume. Unlock Schedule are ignored and auto lock after grant has no effect</para>
        /// </summary>
        [Description("Override Card with Auto-Resume")]
        Door_over_auto_rel_Card = 0xdd,
        /// <summary>
        ///     <para lang="en">allow any valid pin presented at the reader to toggle lock/unlock the cloor with auto resume.Unlock Schedule are ignored and auto lock after grant has no effect.</para>
        /// </summary>
        [Description("Override Pin with Auto-Resume")]
        Door_over_auto_rel_Pin = 0xde,
        /// <summary>
        ///     <para lang="en">allow any valid card or pin presented at the reader to toggle lock/unlock the cloor with auto resume.Unlock Schedule are ignored and auto lock after grant has no effect.</para>
        /// </summary>
        [Description("Override Card or Pin with Auto-Resume")]
        Door_over_auto_rel_CardOrPin = 0xdf,
        /// <summary>
        ///     <para lang="en">allow any valid card and pin presented at the reader to toggle lock/unlock the cloor with auto resume.Unlock Schedule are ignored and auto lock after grant has no effect.</para>
        /// </summary>
        [Description("Override Card and Pin with Auto-Resume")]
        Door_over_auto_rel_CardAndPin = 0xe0,
        /// <summary>
        ///     <para lang="en">toggle lock/unlock the cloor with auto resume.Unlock Schedule are ignored and auto lock after grant has no effect.</para>
        /// </summary>
        [Description("Override Unlock with Auto-Resume ")]
        Door_over_auto_rel_Unlock = 0xe1,
        /// <summary>
        ///     <para lang="en">first card in after lockdown override grants access for the unlock schedule time.  Unlock Schedule are used as normal and auto lock applied after grant with auto resume.</para>
        /// </summary>
        [Description("Override First Card In with Auto-Resume")]
        Door_over_auto_rel_UnlockWithFirstCardIn = 0xe2,
        /// <summary>
        ///     <para lang="en">cancels LockDown or Unlock Override, resumes Last Schedule default</para>
        /// </summary>
        [Description("Cancel Override")]
        Door_override_cancel			   = 0xe6,
        /// <summary>
        /// Cancel Output Overrides sits next to the door override cancel at 0xe6.
        /// </summary>
        [Description("Cancel Output Overrides")]
        Relay_override_cancel_all		   = 0xe7,
        /// <summary>
        ///     <para lang="en">Override the device to Lockdown level. </para>
        /// </summary>
        [Description("Override Toggle Lockdown")]
        Door_over_toggle_Lockdown		   = 0xeb,
        /// <summary>
        /// Toggle overrides run without gaps from 0xeb to 0xf2. Unlike the plain and auto-resume
        /// ranges, this range includes a dual credential code.
        /// </summary>
        [Description("Override Toggle Card")]
        Door_over_toggle_Card			   = 0xec,
        [Description("Override Toggle Pin")]
        Door_over_toggle_Pin			   = 0xed,
        [Description("Override Toggle Card or Pin")]
        Door_over_toggle_CardOrPin		   = 0xee,
        [Description("Override Toggle Card and Pin")]
        Door_over_toggle_CardAndPin		   = 0xef,
        [Description("Override Toggle Unlock")]
        Door_over_toggle_Unlock			   = 0xf0,
        [Description("Override Toggle First Card In")]
        Door_over_toggle_UnlockWithFirstCardIn = 0xf1,
        [Description("Override Toggle Dual Credential")]
        Door_over_toggle_DualCard = 0xf2,
        /// <summary>
        ///     <para lang="en">unlock Door</para>
        /// </summary>
        FennoLin_All                      = 0xf5,
        /// <summary>
        ///     <para lang="en">unlock Door</para>
        /// </summary>
        Open_Door1                         = 0xf6,
        /// <summary>
        ///     <para lang="en">unlock Door</para>
        /// </summary>
        Open_Door2                         = 0xf7,
        /// <summary>
        /// 0xff is no action, the top of the byte range.
        /// </summary>
        [Description("No Action")]
        Do_nothing						   = 0xff,
    }
}
