/*
 * Recording schedule modes, each tagged with three display colors through MappedToColor.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Cameras.Abstract.Enums
{
    public enum RecordingScheduleMode
    {
        [MappedToColor("#ab0000", "#ee0000", "#FFF")]
        Never,
        [MappedToColor("#ffe400", "#FFEB33", "#000")]
        Motion,
        [MappedToColor("#0e7b00", "#1AC800", "#FFF")]
        Always
    }
}
