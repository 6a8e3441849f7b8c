/*
 * View row whose nullable input indexes are turned into a DoorFeatures bit set by FeatureFlags;
 * StatusId and ParentPanelId are carried but not used in the flags.
 */
using ProtectorNet.StatusManager.Abstract.Enums;

namespace ProtectorNet.Db
{
    public class DoorFeatureView
    {
        public int Id { get; set; }
        public int ParentPanelId { get; set; }
        public string StatusId { get; set; }
        public int? DoorContactIndex { get; set; }
        public int? AutoOpenerIndex { get; set; }
        public int? RexIndex { get; set; }
        public int? MotionIndex { get; set; }
        public int? OpenerRTEIndex { get; set; }
        public int? OpenerREXIndex { get; set; }
        public int? MantrapIndex { get; set; }
        public int? ExternalAlarmIndex { get; set; }
        public DoorFeatures FeatureFlags
        {
            get
            {
                // Starts with no flags and adds one per non-null index; only null is tested, so
                // index 0 still counts. Example: DoorContactIndex 2, RexIndex 0, rest null gives
                // DoorContact | Rex. MotionIndex sets the PIR flag.
                DoorFeatures flags = 0x0;
                if (DoorContactIndex!=null)  flags |= DoorFeatures.DoorContact;
                if (AutoOpenerIndex != null) flags |= DoorFeatures.AutoOpener;
                if (RexIndex != null) flags |= DoorFeatures.REX;
                if (MotionIndex != null) flags |= DoorFeatures.Motion;
                if (OpenerREXIndex != null) flags |= DoorFeatures.OpenerREX;
                if (OpenerRTEIndex != null) flags |= DoorFeatures.OpenerRTE;
                if (MantrapIndex != null) flags |= DoorFeatures.Mantrap;
                if (ExternalAlarmIndex!=null) flags |= DoorFeatures.AlarmControl;
                return flags;
            }
        }
    }
}
