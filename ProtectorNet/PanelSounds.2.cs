/*
 * Declares the PanelSounds enum, whose members name the sounds a panel can play;
 * System.ComponentModel supplies the Description attribute on each member.
 */
using System.ComponentModel;

namespace ProtectorNet
{
    /// <summary>
    /// The numeric values identify each sound and must stay fixed. Description holds the display
    /// name.
    /// </summary>
    public enum PanelSounds
    {
        /// <summary>
        /// Values 0 through 20 have no gaps, so Sound_Intro through Doorbell_Sound3 form one
        /// contiguous range.
        /// </summary>
        [Description("Intro Sound")]
        Sound_Intro = 0,
        [Description("Left/Down Key Sound")]
        Sound_Left_Down = 1,
        [Description("Right/Up Key Sound")]
        Sound_Right_Up = 2,
        [Description("Enter Key Sound")]
        Sound_Enter = 3,
        [Description("Escape Key Sound")]
        Sound_Esc = 4,
        [Description("Long Press Key Sound")]
        Sound_Long_Press = 5,
        [Description("Held Open Sound")]
        Sound_HeldOpen = 6,
        [Description("Pre-Held Open Sound")]
        Sound_PreHeldOpen = 7,
        [Description("Forced Open Sound")]
        Sound_ForcedOpen = 8,
        [Description("Cover Open Sound")]
        Sound_CoverOpen = 9,
        /// <summary>
        /// The display names of both aux relay members leave out Relay, so they read as Aux On and
        /// Aux Off.
        /// </summary>
        [Description("Aux On Sound")]
        Sound_Aux_Relay_On = 10,
        [Description("Aux Off Sound")]
        Sound_Aux_Relay_Off = 11,
        /// <summary>
        /// This display name leaves out Aux and shows only Input On Sound.
        /// </summary>
        [Description("Input On Sound")]
        Sound_Aux_Input_On = 12,
        [Description("Alarm Status On Sound")]
        Sound_Alarm_Status_On = 13,
        [Description("Alarm Status Off Sound")]
        Sound_Alarm_Status_Off = 14,
        [Description("Fur Elise Quick Sound")]
        Sound_Fur_Elise_Quick = 15,
        [Description("Fur Elise Sound")]
        Sound_Fur_Elise = 16,
        /// <summary>
        /// Doorbell names count from 1 while the member suffixes count from 0: Doorbell_Sound0 is
        /// shown as "Doorbell 1 Sound".
        /// </summary>
        [Description("Doorbell 1 Sound")]
        Doorbell_Sound0 = 17,
        [Description("Doorbell 2 Sound")]
        Doorbell_Sound1 = 18,
        [Description("Doorbell 3 Sound")]
        Doorbell_Sound2 = 19,
        [Description("Doorbell 4 Sound")]
        Doorbell_Sound3 = 20,
        /// <summary>
        /// PubAddr jumps to 27, so 21 through 26 have no member; casting one of those integers
        /// gives an enum value with no name and no Description.
        /// </summary>
        [Description("Public Address Sound")]
        PubAddr = 27,
    }
}
