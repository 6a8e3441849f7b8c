/*
 * A partition index plus its raw state values as string name-value pairs.
 */
namespace ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs
{

    public class PartitionState
    {
        public Dictionary<string, string> States { get; set; }

        public uint PartitionIndex { get; set; }
    }
}
