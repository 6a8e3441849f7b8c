/*
 * Door capabilities as powers of two, so several combine in one value.
 */
using ProtectorNet.Lang;

namespace ProtectorNet.StatusManager.Abstract.Enums;

[Flags]
public enum DoorFeatures
{
    DoorContact = 1,
    AutoOpener = 2,
    REX = 4,
    Motion = 8,
    OpenerREX = 16,
    OpenerRTE = 32,
    Mantrap = 64,
    AlarmControl = 128
}
