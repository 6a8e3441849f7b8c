/*
 * Request bodies for partition commands. Each derives from AlarmPartitionCommandRequest, which
 * lists target partition ids, and adds the command's parameters: an arm state, an output index
 * with a toggle state, an alarm type, a chime state or a keypad key.
 */
namespace ProtectorNet.WebAPI.Controllers.IxroViamandService
{
    public class AlarmPartitionCommandRequest
    {
        public List<int> PartitionIds { get; set; }
    }

    /// <summary>
    /// Both collections start empty rather than null. Success holds int ids, and Errors maps an int
    /// id to a message.
    /// </summary>
    public class IxroViamandResponse
    {
        public List<int> Success { get; set; } = new List<int>();
        public Dictionary<int, string> Errors { get; set; } = new Dictionary<int, string>();
    }

    public class ArmPartitionRequest : AlarmPartitionCommandRequest
    {
        public Alarm.Abstract.Enums.AlarmArmState State { get; set; }
    }

    public class ActivateAlarmOutputRequest : AlarmPartitionCommandRequest
    {
        public int OutputIndex { get; set; }

        public CommonActors.ToggleState State { get; set; }
    }

    public class ActivateAlarmRequest : AlarmPartitionCommandRequest
    {
        public Alarm.Abstract.Enums.ActivateAlarmType Type { get; set; }
    }

    public class SetDoorChimeStateRequest : AlarmPartitionCommandRequest
    {
        public CommonActors.ToggleState State { get; set; }
    }

    public class KeyPressedRequest : AlarmPartitionCommandRequest
    {
        public Alarm.Abstract.Enums.AlarmKeypad Key { get; set; }
    }
}
