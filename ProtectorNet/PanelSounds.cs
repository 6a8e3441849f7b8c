/*
 * Lists the sounds a panel can play: keypad feedback, door and alarm alerts, doorbells and tunes,
 * each with a display name from its Description attribute. No member has an explicit value, so
 * they number 0 to 26 in declaration order, and inserting or reordering one shifts every value
 * after it.
 */
namespace ProtectorNet;
using System.ComponentModel;
public enum PanelSounds
{
  [Description("Intro Sound")]
  Sound_Intro,
  [Description("Left/Down Key Sound")]
  Sound_Left_Down,
  [Description("Right/Up Key Sound")]
  Sound_Right_Up,
  [Description("Enter Key Sound")]
  Sound_Enter,
  [Description("Escape Key Sound")]
  Sound_Esc,
  [Description("Long Press Key Sound")]
  Sound_Long_Press,
  [Description("Held Open Sound")]
  Sound_HeldOpen,
  [Description("Pre-Held Open Sound")]
  Sound_PreHeldOpen,
  [Description("Forced Open Sound")]
  Sound_ForcedOpen,
  [Description("Cover Open Sound")]
  Sound_CoverOpen,
  [Description("Aux On Sound")]
  Sound_Aux_Relay_On,
  [Description("Aux Off Sound")]
  Sound_Aux_Relay_Off,
  [Description("Input On Sound")]
  Sound_Aux_Input_On,
  [Description("Alarm Status On Sound")]
  Sound_Alarm_Status_On,
  [Description("Alarm Status Off Sound")]
  Sound_Alarm_Status_Off,
  [Description("Fur Elise Quick Sound")]
  Sound_Fur_Elise_Quick,
  [Description("Fur Elise Sound")]
  Sound_Fur_Elise,
  /// <summary>
  /// Doorbell_Sound0 is value 17 and is shown as "Doorbell 1 Sound", because the names count from 0
  /// and the descriptions from 1.
  /// </summary>
  [Description("Doorbell 1 Sound")]
  Doorbell_Sound0,
  [Description("Doorbell 2 Sound")]
  Doorbell_Sound1,
  [Description("Doorbell 3 Sound")]
  Doorbell_Sound2,
  [Description("Doorbell 4 Sound")]
  Doorbell_Sound3,
  [Description("Turkish March Quick")]
  Turkish_March_Quick,
  [Description("Old Macdonald Had a Farm Quick")]
  Old_Macdonald_Had_a_Farm_Quick,
  [Description("Oh Susanna Quick")]
  Oh_Susanna_Quick,
  [Description("Underground Suspense")]
  Underground_Suspense,
  [Description("Car Chase")]
  Car_Chase,
  [Description("Level Clear")]
  Level_Clear
}
