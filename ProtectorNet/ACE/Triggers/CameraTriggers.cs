/*
 * Camera states come in on/off pairs for connectivity, motion and recording, each using one bit.
 */
namespace ProtectorNet.ACE.Triggers;


/// <summary>
///  Camera dependencies
/// </summary>
public enum CameraTriggers : int
{
	Online = 0x01,
	Offline = 0x02,
    MotionOn = 0x04,
    MotionOff = 0x08,
    Recording = 0x10,
    NotRecording = 0x20
}
