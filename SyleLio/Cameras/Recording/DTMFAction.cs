/*
 * Event payload holding a tone code that CallSession compares against the end of its dialled
 * tones, plus optional door and elevator ids and a delay.
 */
using ProtectorNet.Cameras.Common.Recording;

namespace ProtectorNet.Cameras.Recording
{
    public class DTMFAction : EventArgs
    {
        public string Code { get; set; }

        public int? DoorId { get; set; }

        public int? ElevatorId { get; set; }

        public int Delay { get; set; }
    }
}
