/*
 * Holds one door's index and whether its strike and opener bits are set.
 */
namespace ProtectorNet.Controllers
{
    public class DoorRelayState
    {
        public uint DoorIndex { get; set; }

        public bool Strike { get; set; }

        public bool Opener { get; set; }
    }
}
