/*
 * Door access modes numbered 0 to 8; each selectable one carries a display name and three colour
 * strings through MappedToColor.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.CommonActors;
using System.ComponentModel;
public enum DoorTimeZoneMode {
  [MappedToColor("#ab0000", "#ee0000", "#FFF")]
  [Description("Lockdown")]
  Lockdown = 0,
  [MappedToColor("#ffe400", "#FFEB33", "#000")]
  [Description("Card Only")]
  Card = 1,
  [MappedToColor("#007eff", "#3399FF", "#FFF")]
  [Description("Pin Only")]
  Pin = 2,
  [MappedToColor("#43a1b9", "#68B5C8", "#FFF")]
  [Description("Card or Pin")]
  CardOrPin = 3,
  [MappedToColor("#7600ad", "#A300F0", "#FFF")]
  [Description("Card and Pin")]
  CardAndPin = 4,
  [MappedToColor("#0e7b00", "#1AC800", "#FFF")]
  [Description("Unlock")]
  Unlock = 5,
  [MappedToColor("#1eff00", "#4DFF33", "#000")]
  [Description("First Credential In")]
  UnlockWithFirstCardIn = 6,

  [MappedToColor("#565656", "#787878", "#FFF")]
  [Description("Dual Credential")]
  DualCard = 7,

  /// <summary>
  /// Unknown has no Description or colour and is marked not selectable, so value 8 still has a name
  /// but stays out of the choices.
  /// </summary>
  [IsSelectable(false)]
  Unknown = 8,

  [Description("Free")]
  Free = 9,
  [Description("Not Controlled")]
  NotControlained = 10,
  [Description("Secure Entry")]
  SecureEntry = 11,
  [Description("Secure Exit")]
  SecureExit = 12,
  [Description("Free for AST")]
  FreeForAST = 13,

}
